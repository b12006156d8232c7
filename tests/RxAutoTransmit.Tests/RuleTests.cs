/*
 * Checks the branches a transmission run takes before and after a claim. Eleven queued Rx each
 * break one queue rule, and a refill substitutes plan and NDC when the Rx's own are no longer
 * usable. ClaimBillingProcess parses and judges claim messages when called directly. The first two
 * tests run the built program against a Pharmacy, while the last needs no database. Sharing a
 * collection with GlobalDataTests keeps these tests from running alongside its changes to shared
 * statics.
 */
using System;
using System.Collections;
using System.Data;
using HLS.ClaimProcess;
using Xunit;

namespace RxAutoTransmit.Tests
{
    /// <summary>The rules and branches the transmission run rests on.</summary>
    [Collection("Shared statics of GlobalData and HLS.BLL")]
    public class RuleTests
    {
        [Fact]
        public void QueueChecksMarkRowsFailed()
        {
            using (Pharmacy ph = new Pharmacy())
            {
                ph.Seed();
                // Patient 2 is suspended and prescriber 2 is inactive, serving the first and
                // seventh changes.
                ph.Exec("insert into rx_patient (FirstName, LastName, Suspended) values ('Sam', 'Held', 1); insert into rx_prescriber (NPI, Active_Presciber) values ('1999999999', 0)");
                // Drugs 2 to 6 each break one drug rule: no acquisition cost, no AWP, cost equal
                // to AWP, AutoTransmit off, and inactive.
                ph.Exec("insert into Rx_Drug (Drug_Name, NDC_ProductID, Drug_AWP, Acquisition_Cost, Active_Drug, AutoTransmit) values ('NO COST', '00000000002', 2, 0, 1, 1), ('NO AWP', '00000000003', 0, 1, 1, 1), ('SAME', '00000000004', 2, 2, 1, 1), ('HELD', '00000000005', 2, 1, 1, 0), ('GONE', '00000000006', 2, 1, 0, 1)");
                // Plan 2 points at an insurance row with no BIN.
                ph.Exec("insert into rx_insurance (Plan_Name) values ('No BIN'); insert into rx_insuranceplan (Plan_ID, PatientID, CardholderID, Status, PrimaryPlan) values (2, 1, 'ZX9', 1, 'Primary Plan')");
                // With inactive NDCs disallowed, drug 6 fails instead of being sent.
                ph.Exec("update RX_Miscellaneous set AutoTransInactiveNDC = 0");
                // changes[i] is applied to the i-th new Rx, and remarks[i] is the text its queue
                // row must carry.
                string[] changes =
                {
                    "PatientID = 2", "DrugID = 2", "DrugID = 3", "DrugID = 4", "DiscardAfterDate = dateadd(day, -1, getdate())", "IsTransferOut = 1",
                    "PrescriberID = 2", "DrugID = 5", "Status = 0", "DrugID = 6", "InsurancePlanID = 2"
                };
                string[] remarks =
                {
                    "patient is suspended.", "Invalid Drug Acq Cost.", "Invalid Drug AWP.", "Acq cost and AWP should not be same.", "Rx# expired.", "Rx# is transfer out.",
                    "prescriber is in-active.", "NDC [ 00000000005 ] is not allowed for Auto Transmit in Drug Master", "Rx# is in-active.", "not allowed in setting for In-Active NDC.", "no active insurance plan with a bin"
                };
                // Removing Seed's queue row leaves only these eleven, so queue rows in RecordID
                // order line up with the arrays.
                ph.Exec("delete from Rx_AutoTransmitQueue");
                foreach (string change in changes)
                    ph.Exec("update rx_process set " + change + " where RecordID = " + ph.AddRx());
                ph.Run();
                DataTable queue = ph.Query("select Status, Remarks from Rx_AutoTransmitQueue order by RecordID");
                for (int i = 0; i < changes.Length; i++)
                {
                    // Every failure sets Status 2 except the plan without a BIN, which gets 5.
                    Assert.Equal(i == changes.Length - 1 ? "5" : "2", queue.Rows[i]["Status"]);
                    Assert.Contains(remarks[i], queue.Rows[i]["Remarks"].ToString());
                }
                // None of the eleven may reach the switch, and the totals line counts all of them
                // as failed.
                Assert.Equal("0", ph.Value("select count(*) from Rx_ClaimTransmission"));
                Assert.Contains("Failed : 11", ph.Value("select Description from Rx_DailyActivityLog where Description like 'Total%Failed%'"));

                // With zero transmit days, a newly queued Rx fails with its own remark.
                ph.Exec("update RX_Miscellaneous set DaysForTransmit = 0");
                string rx = ph.AddRx();
                ph.Run();
                Assert.Equal("Auto Transmit Failed. Since T Days is 0", ph.Value("select Remarks from Rx_AutoTransmitQueue where RxID = " + rx));
            }
        }

        [Fact]
        public void AiPicksPrimaryPlanAndLastPurchasedNdcAndRefillsRxStatus6()
        {
            using (Pharmacy ph = new Pharmacy())
            {
                ph.Seed().StartSwitch("COVER=610014");
                // Plan 1 is made inactive, and a new active primary plan, record 2, is added for
                // the same patient.
                ph.Exec("update rx_insuranceplan set Status = 0; insert into rx_insuranceplan (Plan_ID, PatientID, CardholderID, Status, PrimaryPlan) values (1, 1, 'ZX7654321', 1, 'Primary Plan')");
                // Drug 1 becomes inactive and inactive NDCs are disallowed, so the Rx cannot be
                // sent with its own drug.
                ph.Exec("update Rx_Drug set Active_Drug = 0; update RX_Miscellaneous set AutoTransInactiveNDC = 0");
                // Drug 2 shares GCN_SEQNO 029967 with drug 1 and, with the purchase two days ago
                // inserted next, is the last purchased NDC.
                ph.Exec("insert into Rx_Drug (Drug_Name, NDC_ProductID, Drug_AWP, Acquisition_Cost, Active_Drug, Generic_Drug, GCN_SEQNO, AutoTransmit) values ('ATORVASTATIN 20MG TAB GS', '59762015501', 2.4, 1.8, 1, 1, '029967', 1)");
                ph.Exec("insert into rx_inventoryupdate ([Type], DrugID, PurchaseDate) values ('Purchased', 2, dateadd(day, -2, getdate()))");
                // RxStatus 6 with old dates makes this a refill. After the run it must be 7, with
                // Fill_Date today, Due_Date today plus the 30 days and DiscardAfterDate today plus
                // 60.
                ph.Exec("update rx_process set RxStatus = 6, Fill_Date = '2026-01-10', Due_Date = '2026-01-10', [Days] = 30");
                ph.Run();
                DataRow rx = ph.Query("select * from rx_process").Rows[0];
                Assert.Equal("2", rx["InsurancePlanID"].ToString());
                Assert.Equal("2", rx["DrugID"].ToString());
                Assert.Equal("7", rx["RxStatus"].ToString());
                Assert.Equal(DateTime.Today, Convert.ToDateTime(rx["Fill_Date"]).Date);
                Assert.Equal(DateTime.Today.AddDays(30), Convert.ToDateTime(rx["Due_Date"]).Date);
                Assert.Equal(DateTime.Today.AddDays(60), Convert.ToDateTime(rx["DiscardAfterDate"]).Date);
                // One ttransactions row is logged for each pick.
                Assert.Equal("2", ph.Value("select count(*) from ttransactions where [Desc] in ('Active Primary Insurance Picked by AI.', 'Last Purchased NDC Picked by AI')"));
                // D7 is the product field of the claim, as the request parsed below shows, so the
                // new NDC was sent.
                Assert.Contains("\u001cD759762015501", ph.Value("select ClaimRequest from Rx_ClaimTransmission"));
                Assert.Equal("4", ph.Value("select Status from Rx_AutoTransmitQueue"));
            }
        }

        [Fact]
        public void ResponseParserAndAcceptance()
        {
            // Built with BillingType.Unknown and an empty second argument, the object is used here
            // only to parse and judge message text.
            ClaimBillingProcess cbp = new ClaimBillingProcess(BillingType.Unknown, "");
            string header = "D0B11A011234567893     20261213";
            string rejected = header + "\u001e\u001cAM20\u001cF4CALL HELP DESK\u001d\u001e\u001cAM21\u001cANR\u001cFA2\u001cFB88\u001cFB75\u001e\u001cAM24\u001cE4DD";
            ArrayList segments = cbp.ExtactResponse(rejected);
            Assert.Equal(new[] { "ResponseHeader", "ResponseMessage", "ResponseStatus", "Response_DUR_PPS" }, Array.ConvertAll(segments.ToArray(), s => s.GetType().Name));
            ResponseHeader head = (ResponseHeader)segments[0];
            Assert.Equal("1234567893", head.SERVICEPROVIDERID);
            // The header status is the A right after D0B11, yet this claim is judged rejected
            // below because its AN field is R.
            Assert.Equal("A", head.HEADERRESPONSESTATUS);
            // Repeated FB fields are joined with #_V_S_#, so 88 and 75 give 88#_V_S_#75.
            Assert.Equal("88#_V_S_#75", ((ResponseStatus)segments[2]).REJECTCODE);
            Assert.Equal("DD", ((Response_DUR_PPS)segments[3]).REASONFORSERVICECODE);
            Assert.False(cbp.IsResponseAccepted(rejected, "B1", "1", false, "1"));
            // An AN value of P or D counts as accepted, while a header with no status segment does
            // not.
            Assert.True(cbp.IsResponseAccepted(header + "\u001d\u001e\u001cAM21\u001cANP", "B1", "1", false, "1"));
            Assert.True(cbp.IsResponseAccepted(header + "\u001d\u001e\u001cAM21\u001cAND", "B1", "1", false, "1"));
            Assert.False(cbp.IsResponseAccepted(header, "B1", "1", false, "1"));

            // The request header starts with BIN 610014, then 00 and the transaction code B1. C2
            // in AM04 is the cardholder and D7 in AM07 is the product.
            ArrayList request = cbp.ExtactRequest("61001400B1PCS       1011234567893     20261213          \u001e\u001cAM04\u001cC2ZX1234567\u001d\u001e\u001cAM07\u001cD21\u001cD700093005001");
            Assert.Equal("B1", ((TransactionHeader)request[0]).TRANSACTIONCODE);
            Assert.Equal("ZX1234567", ((Insurance)request[1]).CARDHOLDERID);
            Assert.Equal("00093005001", ((HLS.ClaimProcess.Claim)request[2]).PRODUCTSERVICEID);
        }
    }
}
