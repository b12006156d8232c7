/*
 * Runs the built RxAutoTransmit program end to end, one test for each job. Every test makes a
 * Pharmacy with its own database and folder, seeds rows through SqlClient, and starts the
 * ClaimsSwitch program where claims must be answered. It then runs RxAutoTransmit once as a
 * separate process and reads the tables, log and files left behind. Several tests run the program
 * more than once, changing rows between runs to reach a different branch.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace RxAutoTransmit.Tests
{
    /// <summary>One test a job, each running the built program on data put in through SqlClient.</summary>
    public class JobTests
    {
        [Fact]
        public void J1_MissingConfigIsLoggedAndNothingElseHappens()
        {
            // Without the config file, the program must only log the fact and write nothing to the
            // activity log.
            using (Pharmacy ph = new Pharmacy(withConfig: false))
            {
                ph.Run();
                Assert.Contains("Missing config file", ph.Log);
                Assert.Equal("0", ph.Value("select count(*) from Rx_DailyActivityLog"));
            }
        }

        [Fact]
        public void J2_PharmacistLoggedInTodayOrScheduledElseRestartRequested()
        {
            using (Pharmacy ph = new Pharmacy())
            {
                ph.Seed().StartSwitch("COVER=610014");
                // Every seeded user's last login is moved three days back and an AUTO user logged
                // in today is added. CreatedBy must still come from the schedule row for today's
                // weekday, RphID 7, so that login does not count as a pharmacist's.
                ph.Exec("update rx_user set lastlogin = dateadd(day, -3, getdate()); insert into rx_user (UserID, LastName, FirstName, Rph_Initials, usertype, status, lastlogin) values ('AUTO', 'Auto', 'A', 'AA', 2, 1, getdate())");
                // DayOfWeek is written as its name, such as Monday; the last stage's 'Someday'
                // shows that a name other than today's does not match.
                ph.Exec("insert into Rx_RphSchedule (Days, RphID) values ('" + DateTime.Now.DayOfWeek + "', 7)");
                ph.Run();
                Assert.Equal("7", ph.Value("select CreatedBy from ttransactions where TransID = 47"));

                // The seeded pharmacist logging in today, plus the queue row reset to Status 1,
                // makes the next run send the Rx again. The newest row must then show CreatedBy 1,
                // not the scheduled 7, so today's login takes precedence over the schedule.
                ph.Exec("update rx_user set lastlogin = getdate() where UserID = 'JSMITH'; update Rx_AutoTransmitQueue set Status = 1");
                ph.Run();
                Assert.Equal("1", ph.Value("select CreatedBy from ttransactions where TransID = 47 order by RecordID desc"));

                // With no login and no schedule for today, the run must stop. It logs the refusal,
                // requests a restart, and leaves Due_Date at its old value, showing the Rx was not
                // touched.
                ph.Exec("update rx_user set lastlogin = dateadd(day, -3, getdate()); update Rx_RphSchedule set Days = 'Someday'; update rx_process set Due_Date = '2020-01-01'");
                ph.Run();
                Assert.Equal("Running of Auto Transmit Service is Not Allowed for " + DateTime.Now.DayOfWeek + " in Setting", ph.Value("select Description from Rx_DailyActivityLog order by RecordID desc"));
                // The restart request is expected in shutdown-requests.log in the working folder,
                // since Run puts stubs/bin ahead of the system commands on PATH.
                Assert.Contains("ShutDown -r", ph.Text("shutdown-requests.log"));
                Assert.StartsWith("2020-01-01", ph.Value("select Due_Date from rx_process"));
            }
        }

        [Fact]
        public void J3_PharmacyNpiIsTheServiceProviderAndWebClaimsGoToItsUrl()
        {
            using (Pharmacy ph = new Pharmacy())
            {
                // The closed pharmacy (Status 2) is inserted first, so it has the lower record and
                // an empty URL; the claim must still use the active pharmacy.
                ph.Exec("insert into rx_pharmacy (Name, NPI, Status, IsWebTransmission, RelayHealthUrl) values ('Closed', '9999999999', 2, 0, '')");
                ph.Seed().StartSwitch("COVER=610014");
                ph.Run();
                string request = ph.Value("select ClaimRequest from Rx_ClaimTransmission");
                // The NPI sits at offset 23 of the request, padded to 15 characters. The offset
                // counts 6 for the BIN 610014, 2 for 00, 2 for B1, 10 for the padded PCN, 1, then
                // 2, as in the request parsed in RuleTests.
                Assert.Equal("1234567893     ", request.Substring(23, 15));
                // The response begins with a header carrying the same NPI, so the switch behind
                // the active pharmacy's URL answered.
                Assert.StartsWith("D0B11A011234567893", ph.Value("select ClaimResponse from Rx_ClaimTransmission"));
            }
        }

        [Fact]
        public void J4_DueDateBecomesFillDatePlusDays()
        {
            using (Pharmacy ph = new Pharmacy())
            {
                ph.Seed();
                // With AutoTransmit off no claim is sent, yet Due_Date is still recomputed: 10
                // January 2026 plus 30 days is 9 February 2026.
                ph.Exec("update rx_process set Fill_Date = '2026-01-10', Due_Date = '2026-01-10', [Days] = 30; update RX_Miscellaneous set AutoTransmit = 0");
                ph.Run();
                Assert.StartsWith("2026-02-09", ph.Value("select Due_Date from rx_process"));
            }
        }

        [Fact]
        public void J5_TransmissionNeedsTheSettingAndAPharmacist()
        {
            using (Pharmacy ph = new Pharmacy())
            {
                ph.Seed();
                ph.Exec("update RX_Miscellaneous set AutoTransmit = 0");
                ph.Run();
                // With the setting off, the refusal is the only activity row.
                Assert.Equal("Auto Transmit is not allowed in setting", ph.Value("select Description from Rx_DailyActivityLog"));

                // Turning the setting on, with the pharmacist's last login yesterday and no
                // schedule rows, reaches the schedule check. Clearing the log first lets Value
                // read just the new message.
                ph.Exec("update RX_Miscellaneous set AutoTransmit = 1; update rx_user set lastlogin = dateadd(day, -1, getdate()); delete from Rx_DailyActivityLog");
                ph.Run();
                Assert.Equal("RPH Schedule is not set for Running of Auto Transmit", ph.Value("select Description from Rx_DailyActivityLog"));
                // The queue row keeps Status 1, since the run stopped before taking it.
                Assert.Equal("1", ph.Value("select Status from Rx_AutoTransmitQueue"));
            }
        }

        [Theory]
        [InlineData("RelayHealth")]
        [InlineData("")]
        public void J6_PaidClaimIsRecorded(string transmitter)
        {
            using (Pharmacy ph = new Pharmacy())
            {
                // COVER names the BIN of the seeded plan, and the 5.00 copay is what rx_cob must
                // end up holding.
                ph.Seed().StartSwitch("COVER=610014\nCOPAY=5.00");
                // An empty transmitter with web transmission off sends the claim through the RSI
                // script that StartSwitch writes, while the named transmitter with it on sends it
                // over HTTP. Both must record the same paid claim.
                ph.Exec("update RX_Miscellaneous set ActiveTransmission = '" + transmitter + "'; update rx_pharmacy set IsWebTransmission = " + (transmitter == "" ? 0 : 1));
                ph.Run();
                Assert.Equal("4", ph.Value("select Status from Rx_AutoTransmitQueue"));
                Assert.Equal("1", ph.Value("select IsClaimAccepted from Rx_ClaimTransmission"));
                Assert.Equal("3", ph.Value("select IsVerified from Rx_VerificationQueue where RxID = 1"));
                Assert.Equal("2", ph.Value("select Status from Rx_Transmission where RxID = 1"));
                Assert.Equal("1", ph.Value("select count(*) from Rx_PrintQueue where RxID = 1"));
                DataRow cob = ph.Query("select * from rx_cob where RxID = 1").Rows[0];
                Assert.Equal(5m, Convert.ToDecimal(cob["Copay"]));
                Assert.Equal(71.5m, Convert.ToDecimal(cob["ApprovedByInsAmt"]));
                Assert.Equal("610014", cob["OP_Id"]);
                // rx_cob holds the Rx_Master RecordID of the coverage type whose TransmitCode is
                // 01, not the code itself; the copay qualifier below is looked up the same way.
                Assert.Equal(ph.Value("select RecordID from Rx_Master where Type = 'OP_Coverage_Type' and TransmitCode = '01'"), cob["OP_Coverage_Type"]);
                Assert.Equal(71.5m, Convert.ToDecimal(ph.Value("select BenifitStageAmt from rx_cobdetail where AmtPaidQualifier = '898'")));
                string copayQualifier = ph.Value("select RecordID from Rx_Master where Type = 'OP_Patient_Res_Amt_Qualifier' and TransmitCode = '05'");
                Assert.Equal(5m, Convert.ToDecimal(ph.Value("select OPResponsibilityAmt from rx_cobdetail where OPResponsibilityAmtQuali = '" + copayQualifier + "'")));
                Assert.Contains("Total Auto Transmission Rx# Success : 1", ph.Value("select Description from Rx_DailyActivityLog where Description like 'Total%Success%'"));
            }
        }

        [Fact]
        public void J6_RejectedDurRetriedAndSilentSwitch()
        {
            using (Pharmacy ph = new Pharmacy())
            {
                // DUR pairs the NDC of the drug inserted below with the code DD, which the retried
                // request must echo as E4DD.
                ph.Seed().StartSwitch("COVER=610014\nDUR=00002322730:DD");
                // Rx 1 is moved to plan 2, whose BIN 999999 is not the COVER value, and is
                // expected to end rejected with FB65 in its response.
                ph.Exec("insert into rx_insurance (Plan_BIN) values ('999999'); insert into rx_insuranceplan (Plan_ID, PatientID, CardholderID, Status, PrimaryPlan) values (2, 1, 'ZX1', 1, 'Primary Plan'); update rx_process set InsurancePlanID = 2");
                ph.Exec("insert into Rx_Drug (Drug_Name, NDC_ProductID, Drug_AWP, Acquisition_Cost, Active_Drug, AutoTransmit) values ('WARFARIN 5MG TAB', '00002322730', 1.2, 0.8, 1, 1)");
                string dur = ph.AddRx();
                // The second Rx uses the new drug on plan 1. Its first response carries reject 88,
                // and the program must send a second request carrying E4DD, E5M0 and E61G that is
                // accepted, leaving two claim rows.
                ph.Exec("update rx_process set DrugID = 2, InsurancePlanID = 1 where RecordID = " + dur);
                ph.Run();
                Assert.Equal("4", ph.Value("select Status from Rx_Transmission where RxID = 1"));
                // FB marks a reject code field, as the parser test in RuleTests shows for FB88.
                Assert.Contains("\u001cFB65", ph.Value("select ClaimResponse from Rx_ClaimTransmission where RxID = 1"));
                DataTable claims = ph.Query("select ClaimRequest, ClaimResponse, IsClaimAccepted from Rx_ClaimTransmission where RxID = " + dur + " order by RecordID");
                Assert.Equal(2, claims.Rows.Count);
                Assert.Contains("\u001cFB88", claims.Rows[0]["ClaimResponse"].ToString());
                Assert.Contains("\u001cE4DD\u001cE5M0\u001cE61G", claims.Rows[1]["ClaimRequest"].ToString());
                Assert.Equal("1", claims.Rows[1]["IsClaimAccepted"]);
                Assert.Equal("4", ph.Value("select Status from Rx_AutoTransmitQueue where RxID = " + dur));

                // The URL is pointed at port 1 on loopback, where the test expects no listener, so
                // the next Rx fails to connect. Its queue row must get Status 5 with the refusal
                // in Remarks.
                ph.Exec("update rx_pharmacy set RelayHealthUrl = 'http://127.0.0.1:1/claims'");
                string silent = ph.AddRx();
                ph.Run();
                DataRow row = ph.Query("select Status, Remarks from Rx_AutoTransmitQueue where RxID = " + silent).Rows[0];
                Assert.Equal("5", row["Status"]);
                Assert.Contains("refused", row["Remarks"].ToString());
            }
        }

        [Fact]
        public void J6_RsiClaimRetransmittedAfterTheHungCommProgramIsRestarted()
        {
            using (Pharmacy ph = new Pharmacy())
            {
                ph.Seed().StartSwitch("COVER=610014");
                // Both settings send this run down the RSI path, and rsiwcomm.cfg gives the same
                // DATAPATH value that Seed stores in RSISetting.
                ph.Exec("update RX_Miscellaneous set ActiveTransmission = ''; update rx_pharmacy set IsWebTransmission = 0");
                File.WriteAllText(Path.Combine(ph.Dir, "rsiwcomm.cfg"), "DATAPATH=CLAIMS\n");
                string hung = Path.Combine(ph.Dir, "hung", "rsiwcomm.exe");
                Directory.CreateDirectory(Path.GetDirectoryName(hung));
                // Copying sleep under the comm program's file name gives a running process with
                // that name that does nothing for 300 seconds.
                File.Copy("/bin/sleep", hung);
                // A comm program that never answers; once the program kills it, the stand-in takes its place.
                using (Process comm = Process.Start(hung, "300"))
                {
                    // This task waits for the program to end the hung process, then runs the
                    // script from StartSwitch in the working folder for the retransmission.
                    Task.Run(() =>
                    {
                        comm.WaitForExit();
                        Process.Start(new ProcessStartInfo(Path.Combine(ph.Dir, "RSI\\rsiwcomm.exe")) { WorkingDirectory = ph.Dir }).WaitForExit();
                    });
                    ph.Run();
                    // If the program never killed it, the sleeping process is stopped here so it
                    // does not outlive the test.
                    if (!comm.HasExited)
                        comm.Kill();
                }
                // Two claim rows are expected: the first sent while the hung process ran, and the
                // second, accepted, after the restart.
                Assert.Equal("2", ph.Value("select count(*) from Rx_ClaimTransmission"));
                Assert.Equal("1", ph.Value("select IsClaimAccepted from Rx_ClaimTransmission order by RecordID desc"));
                Assert.Equal("4", ph.Value("select Status from Rx_AutoTransmitQueue"));
                Assert.Contains("Success : 1", ph.Value("select Description from Rx_DailyActivityLog where Description like 'Total%Success%'"));
            }
        }
    }
}
