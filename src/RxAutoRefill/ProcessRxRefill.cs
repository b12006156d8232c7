/*
 * Runs unattended claim transmission for queued refill prescriptions. AutomaticTransmission walks
 * the auto-transmission queue and screens each row against patient, drug price, insurance, expiry,
 * transfer and prescriber rules. Rows that fail a screen get status 2 and a reason. Passing rows
 * go through TransmitRx to SingleClaimTransmissionProcess, which builds the claim, sends it via
 * TransmitCBPRequest and WaitingState, then records COB data on acceptance or DUR codes on
 * rejection. For transmitters other than the two named web ones, rsiwcomm.exe and its rsiwcomm.cfg
 * are started, rewritten or killed as needed. Instance fields share the Rx_Master table, billing
 * object, user id and parsed response between these calls.
 */
namespace RxAutoRefill
{
    using HLS.BLL;
    using HLS.ClaimProcess;
    using System;
    using System.Collections;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;

    /// <summary>
    /// Instance fields are reused across calls, so one instance handles one queue pass at a time.
    /// The lookup helpers below read DTRxMaster, and only AutomaticTransmission loads it, so that
    /// method has to run on an instance before the helpers can translate any codes.
    /// </summary>
    internal class ProcessRxRefill
    {
        /// <summary>
        /// Upper bound, in seconds, for the wait loop in WaitingState; 0x23 is 35.
        /// </summary>
        private int waitTimeSeconds = 0x23;
        /// <summary>
        /// Last claim request built by SingleClaimTransmissionProcess; it is handed to InsertCOB so
        /// the request can be parsed alongside the response.
        /// </summary>
        private string Request = "";
        private RxTransmission ObjRxTransmission;
        /// <summary>
        /// Created fresh for each send in SingleClaimTransmissionProcess. InsertDurCodes and
        /// InsertCOB create one only if this is still null, so they normally reuse the object from
        /// the latest send.
        /// </summary>
        private ClaimBillingProcess CBP;
        /// <summary>
        /// Filled by WaitingState only when its rx id argument is a comma-separated list; single-rx
        /// sends leave it unchanged.
        /// </summary>
        public Hashtable rxHash;
        /// <summary>
        /// Plan id read from rxv_process after each response and passed to IsResponseAccepted and
        /// COB processing, where it is placed inside an IN (...) clause as raw text.
        /// </summary>
        private string PatientInsPlanID = "";
        private DateTime StartTime;
        private System.Data.DataTable TempDt;
        /// <summary>
        /// Scratch state of COBProcessing: the count of existing non-rejected, non-reversed COB
        /// rows for the rx, and the coverage type derived from that count.
        /// </summary>
        private int totalInsalreadytransmitted = 0;
        private string covtype = "";
        /// <summary>
        /// Written only by GetResponsibility and read by COBProcessing; the comma lists in
        /// _ResAmount and _ResQualifier are parallel, so entries at the same position belong
        /// together.
        /// </summary>
        private string _ResAmount = "";
        private string _ResQualifier = "";
        private RxCob objCob;
        private RxCobDetail objCobDetail;
        private ArrayList arrResp;
        private ArrayList arrRequest;
        private RxTransmission objTransmissionLog;
        /// <summary>
        /// Whole Rx_Master table, loaded once per instance by AutomaticTransmission. SearchField,
        /// Formatamount and GetCoverageType translate transmit codes and descriptions into record
        /// ids through it.
        /// </summary>
        private System.Data.DataTable DTRxMaster;
        /// <summary>
        /// Set while one queue row is being processed; every path through the loop clears it again
        /// before the next row.
        /// </summary>
        private bool IsTransmissionLocked = false;
        /// <summary>
        /// Result of a kill-and-retransmit in RefreshRSISetting; null means no rsiwcomm.exe process
        /// was found, so no resend happened.
        /// </summary>
        private bool? RSIRetransmitResult = null;
        /// <summary>
        /// Written as CreatedBy in every log and transaction insert; stays -1 until
        /// AutomaticTransmission receives the caller's user id.
        /// </summary>
        private string AutoMaticUserID = "-1";

        /// <summary>
        /// Returns true only when the executable exists at the fixed path; any exception from the
        /// file check yields false instead of propagating.
        /// </summary>
        public static bool WinRarExistance()
        {
            try
            {
                if (File.Exists(@"C:\Program Files (x86)\WinRAR\WinRAR.exe"))
                {
                    return true;
                }
                if (File.Exists(@"C:\Program Files (x86)\WinRAR\WinRAR.exe"))
                {
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Processes the whole auto-transmission queue once. Setup failures, such as an invalid
        /// transmitter setting, throw into the outer catch, which logs and writes one failure line
        /// to Rx_DailyActivityLog. Failures on a single row are only counted and never stop the
        /// loop. Each queue row names its own table in the tablename column, so status and remark
        /// updates go back to whichever queue table the row came from.
        /// </summary>
        public void AutomaticTransmission(string Userid, string RSIDirectoryPath, string RSIInternalSetting, string ActiveTransmission)
        {
            try
            {
                int successcount;
                int failcount;
                System.Data.DataTable dtresult;
                System.Data.DataTable dtnewresult;
                int i;
                
                // A blank path skips directory creation; a failure to create the directory is
                // logged and the run continues.
                if (RSIDirectoryPath != "")
                {
                    try
                    {
                        if (!Directory.Exists(RSIDirectoryPath))
                        {
                            Directory.CreateDirectory(RSIDirectoryPath);
                        }
                    }
                    catch (Exception ex)
                    {
                        GlobalData.Errorlog.WriteError("TalraRix", "RefillActions", ex.Message, ex);
                    }
                }
                successcount = 0;
                failcount = 0;
                // RSIUpdateSetting runs first so that a changed configuration is written, and a
                // running rsiwcomm.exe killed, before RSISetting looks for a running process or
                // starts one. Its return value is not checked.
                RSIUpdateSetting(RSIInternalSetting, ActiveTransmission);
                AutoMaticUserID = Userid;
                // For the two web transmitters RSISetting returns true without any process check,
                // so only rsiwcomm-based runs can stop here.
                if (!RSISetting(RSIDirectoryPath, RSIInternalSetting, ActiveTransmission))
                {
                    throw new Exception("Invalid RSI setting..!!");
                }


                // Each queue row carries RecordID (the rx), AutoID (the queue row itself),
                // tablename, and the flags tested below.
                dtresult = GlobalData.DB.GetData("rxp_GetAutoTransmissionData", "@ID", "1");
                // Rx_Master is cached on the instance; later runs on the same object reuse the
                // first copy.
                if (DTRxMaster == null)
                    DTRxMaster = GlobalData.DB.GetData("Select * from  Rx_Master");

                dtnewresult = new System.Data.DataTable();
                // i is advanced inside the body, not in the for header. Every branch that finishes
                // a row must add one to i, count a failure or success, and clear
                // IsTransmissionLocked; a new rejection branch that misses the increment would
                // process the same row forever.
                for (i = 0; i <= (dtresult.Rows.Count - 1); )
                {
                    try
                    {
                        // Every path below clears the flag before the next iteration, so within
                        // one pass this test does not block a row.
                        if (!IsTransmissionLocked)
                        {
                            IsTransmissionLocked = true;
                            try
                            {
                                // Rows whose patient is flagged suspended fail. This check and
                                // each one after it sits in its own try with an empty catch, so a
                                // query error skips only that check and the row moves on to the
                                // next one.
                                dtnewresult = GlobalData.DB.GetData("select Recordid from rx_patient where isnull(suspended,0)=1 and Recordid in (select patientid from rx_process where recordid = " + dtresult.Rows[i]["RecordID"].ToString() + ")");
                                if (dtnewresult.Rows.Count > 0)
                                {
                                    GlobalData.DB.GetData("Update " + dtresult.Rows[i]["tablename"].ToString() + " set status = 2,Remarks = 'Auto Transmit Failed. Since patient is suspended.' where recordid = " + dtresult.Rows[i]["AutoID"].ToString());
                                    i = i + 1;
                                    failcount = failcount + 1;
                                    IsTransmissionLocked = false;
                                    continue;
                                }
                            }
                            catch
                            {
                            }
                            try
                            {
                                // Drug price screening. Both values come through isnull(...,'0'),
                                // so a missing AWP or acquisition cost reads as 0 and fails the >
                                // 0 tests rather than the numeric tests. Example: cost 10.00 with
                                // AWP 10.00 passes the first four tests and fails the equality
                                // test; cost 8.50 with AWP 12.00 passes all five. If the rx or
                                // drug row is not found, no test runs and the row continues.
                                var d1 = GlobalData.DB.GetData("select DrugId from rx_process where rxid='" + dtresult.Rows[i]["RecordID"].ToString() + "'");
                                if (d1.Rows.Count > 0)
                                {
                                    var d1val = d1.Rows[0]["DrugId"].ToString().Trim();
                                    var d2 = GlobalData.DB.GetData("select isnull(drug_awp,'0') AWP,isnull(Acquisition_Cost,'0') DrugAcqCost, Active_drug from Rx_drug where recordid=" + d1val + "");
                                    if (d2.Rows.Count > 0)
                                    {
                                        if (!GlobalData.ClsGeneral.IsNumeric(d2.Rows[0]["DrugAcqCost"].ToString().Trim()))
                                        {
                                            GlobalData.DB.GetData("Update " + dtresult.Rows[i]["tablename"].ToString() + " set status = 2,Remarks = 'Auto Transmit Failed. Since Invalid Drug Acq Cost.' where recordid = " + dtresult.Rows[i]["AutoID"].ToString());
                                            i = i + 1;
                                            failcount = failcount + 1;
                                            IsTransmissionLocked = false;
                                            continue;
                                        }
                                        if (!GlobalData.ClsGeneral.IsNumeric(d2.Rows[0]["AWP"].ToString().Trim()))
                                        {
                                            GlobalData.DB.GetData("Update " + dtresult.Rows[i]["tablename"].ToString() + " set status = 2,Remarks = 'Auto Transmit Failed. Since Invalid Drug AWP.' where recordid = " + dtresult.Rows[i]["AutoID"].ToString());
                                            i = i + 1;
                                            failcount = failcount + 1;
                                            IsTransmissionLocked = false;
                                            continue;
                                        }
                                        if (Convert.ToDouble(d2.Rows[0]["DrugAcqCost"].ToString().Trim()) <= 0)
                                        {
                                            GlobalData.DB.GetData("Update " + dtresult.Rows[i]["tablename"].ToString() + " set status = 2,Remarks = 'Auto Transmit Failed. Since Invalid Drug Acq Cost.' where recordid = " + dtresult.Rows[i]["AutoID"].ToString());
                                            i = i + 1;
                                            failcount = failcount + 1;
                                            IsTransmissionLocked = false;
                                            continue;
                                        }
                                        if (Convert.ToDouble(d2.Rows[0]["AWP"].ToString().Trim()) <= 0)
                                        {
                                            GlobalData.DB.GetData("Update " + dtresult.Rows[i]["tablename"].ToString() + " set status = 2,Remarks = 'Auto Transmit Failed. Since Invalid Drug AWP.' where recordid = " + dtresult.Rows[i]["AutoID"].ToString());
                                            i = i + 1;
                                            failcount = failcount + 1;
                                            IsTransmissionLocked = false;
                                            continue;
                                        }
                                        if (Convert.ToDouble(d2.Rows[0]["DrugAcqCost"].ToString().Trim()) == Convert.ToDouble(d2.Rows[0]["AWP"].ToString().Trim()))
                                        {
                                            GlobalData.DB.GetData("Update " + dtresult.Rows[i]["tablename"].ToString() + " set status = 2,Remarks = 'Auto Transmit Failed. Since Acq cost and AWP should not be same.' where recordid = " + dtresult.Rows[i]["AutoID"].ToString());
                                            i = i + 1;
                                            failcount = failcount + 1;
                                            IsTransmissionLocked = false;
                                            continue;
                                        }
                                    }
                                }
                            }
                            catch
                            {
                            }

                            // Insurance correction: when the rx's plan has no active row (Status
                            // 1), or its Primaryplan is 'None', the patient's active primary plan
                            // replaces it. The change is recorded in ttransactions, the AI history
                            // table and the AIAction flag. If the patient has no active primary
                            // plan, nothing changes and the row continues with its current plan.
                            try
                            {
                                string rxid = dtresult.Rows[i]["RecordID"].ToString().Trim();
                                bool primaryval = false;
                                dtnewresult = GlobalData.DB.GetData("select plan_id from rx_insuranceplan where Status =1 and recordid in (select Insuranceplanid from rx_process where recordid='" + rxid + "') ");
                                if ((dtnewresult.Rows.Count <= 0))
                                    primaryval = true;
                                else
                                {
                                    dtnewresult = GlobalData.DB.GetData("select plan_id from rx_insuranceplan where Primaryplan='None' and recordid in (select Insuranceplanid from rx_process where recordid='" + rxid + "') ");
                                    if ((dtnewresult.Rows.Count > 0))
                                        primaryval = true;
                                }
                                if (primaryval)
                                {
                                    try
                                    {
                                        dtnewresult = GlobalData.DB.GetData("select RecordID from rx_insuranceplan where Status =1 and Primaryplan='Primary Plan' and PatientID in (select PatientID from rx_process where recordid='" + rxid + "') ");
                                        if (dtnewresult.Rows.Count > 0)
                                        {
                                            // If several active primary plans exist, the first row
                                            // returned is used.
                                            GlobalData.DB.GetData("UPDATE rx_process set InsurancePlanId='" + dtnewresult.Rows[0]["RecordID"].ToString().Trim() + "' where recordid='" + rxid + "' ");
                                            GlobalData.DB.GetData("Insert into ttransactions (TransID,RefID,[Desc],CreatedDate,CreatedBy,RPHID)values(2,'" + rxid + "','Active Primary Insurance Picked by AI.',getdate(),'" + AutoMaticUserID + "','" + AutoMaticUserID + "') ");
                                            AITransactionHistory(rxid, "", "Insurance_Change_Validator", "Active Primary Insurance Picked by AI.", "", "");
                                            GlobalData.DB.GetData("update rx_process set AIAction=1,AIActionDate=GETDATE() where recordid='" + rxid + "'");
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                            catch
                            {
                            }
                            try
                            {
                                // A blank or unparseable expiry date skips this test. Only dates
                                // are compared, so an rx expiring today still passes and one that
                                // expired yesterday fails.
                                if (GlobalData.ClsGeneral.IsValidateDate(dtresult.Rows[i]["Refill_Exp_Date"].ToString().Trim()))
                                {
                                    if (Convert.ToDateTime(dtresult.Rows[i]["Refill_Exp_Date"].ToString().Trim()).Date < DateTime.Now.Date)
                                    {
                                        GlobalData.DB.GetData("Update " + dtresult.Rows[i]["tablename"].ToString() + " set status = 2,Remarks = 'Auto Transmit Failed. Since Rx# expired.' where recordid = " + dtresult.Rows[i]["AutoID"].ToString());
                                        IsTransmissionLocked = false;
                                        i = i + 1;
                                        failcount = failcount + 1;
                                        continue;
                                    }
                                }
                            }
                            catch
                            {
                            }
                            try
                            {
                                dtnewresult = GlobalData.DB.GetData("select IsTransferOut from rx_process where isnull(IsTransferOut,0)=1 and recordid = " + dtresult.Rows[i]["RecordID"].ToString());
                                if (dtnewresult.Rows.Count > 0)
                                {
                                    GlobalData.DB.GetData("Update " + dtresult.Rows[i]["tablename"].ToString() + " set status = 2,Remarks = 'Auto Transmit Failed. Since Rx# is transfer out.' where recordid = " + dtresult.Rows[i]["AutoID"].ToString());
                                    IsTransmissionLocked = false;
                                    i = i + 1;
                                    failcount = failcount + 1;
                                    continue;
                                }
                            }
                            catch
                            {
                            }
                            try
                            {
                                // The row passes only when the rx's prescriber has
                                // Active_Presciber = 1; an rx whose prescriber row is not found
                                // also fails here.
                                dtnewresult = GlobalData.DB.GetData("select Status from rx_prescriber where ISNULL(Active_Presciber,0)=1 and Recordid in (select prescriberid from rx_process where recordid = " + dtresult.Rows[i]["RecordID"].ToString() + ")");
                                if (dtnewresult.Rows.Count <= 0)
                                {
                                    GlobalData.DB.GetData("Update " + dtresult.Rows[i]["tablename"].ToString() + " set status = 2,Remarks = 'Auto Transmit Failed. Since prescriber is in-active.' where recordid = " + dtresult.Rows[i]["AutoID"].ToString());
                                    i = i + 1;
                                    failcount = failcount + 1;
                                    IsTransmissionLocked = false;
                                    continue;
                                }
                            }
                            catch
                            {
                            }
                            // Set only when TransmitRx reports true; it decides whether the row is
                            // counted as a success or a failure in the common tail.
                            bool IsTransmitted = false;
                            // The next three branches write a failure remark but do not continue;
                            // they fall through to the common tail, where IsTransmitted is still
                            // false, so the row is counted as failed and i advances there.
                            if (dtresult.Rows[i]["DrugAutoTransmit"].ToString().Trim() == "0")
                            {
                                try
                                {
                                    // Single quotes are stripped from the NDC before it is
                                    // embedded in the quoted remark text.
                                    GlobalData.DB.GetData("Update " + dtresult.Rows[i]["tablename"].ToString() + " set status = 2,Remarks = 'Auto Transmit Failed. Since NDC [ " + dtresult.Rows[i]["Ndc_ProductID"].ToString().Replace("'", "").Trim() + " ] is not allowed for Auto Transmit in Drug Master' where recordid = " + dtresult.Rows[i]["AutoID"].ToString());
                                }
                                catch
                                {
                                }

                            }
                            else if (dtresult.Rows[i]["Status"].ToString().Trim() == "0")
                            {
                                try
                                {
                                    GlobalData.DB.GetData("Update " + dtresult.Rows[i]["tablename"].ToString() + " set status = 2,Remarks = 'Auto Transmit Failed.Since Rx# is in-active.' where recordid = " + dtresult.Rows[i]["AutoID"].ToString());
                                }
                                catch
                                {
                                }
                            }
                            else if (dtresult.Rows[i]["DaysForTransmit"].ToString().Trim() == "0" || dtresult.Rows[i]["DaysForTransmit"].ToString().Trim() == "")
                            {
                                // A DaysForTransmit of 0 or blank fails the row.
                                GlobalData.DB.GetData("Update " + dtresult.Rows[i]["tablename"].ToString() + " set status = 2,Remarks = 'Auto Transmit Failed. Since T Days is 0' where recordid = " + dtresult.Rows[i]["AutoID"].ToString());
                            }
                            else
                            {
                                // When the setting disallows inactive NDCs and the drug is
                                // inactive, GetLastPurchasedDrug gets one chance to switch the rx
                                // to a purchased, active drug in the same GCN_SEQNO group; only a
                                // false result fails the row.
                                if (dtresult.Rows[i]["AutoTransInactiveNDC"].ToString().Trim() == "0" && dtresult.Rows[i]["Active_Drug"].ToString().Trim() == "0")
                                {
                                    try
                                    {
                                        if (!GetLastPurchasedDrug(dtresult.Rows[i]["RecordID"].ToString().Trim()))
                                        {
                                            GlobalData.DB.GetData("Update " + dtresult.Rows[i]["tablename"].ToString() + " set status = 2,Remarks = 'Auto Transmit Failed. Since Auto Transmit is not allowed in setting for In-Active NDC.' where recordid = " + dtresult.Rows[i]["AutoID"].ToString());
                                            i = i + 1;
                                            failcount = failcount + 1;
                                            IsTransmissionLocked = false;
                                            continue;
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                                // Rows with rxstatus 6 are moved to rxstatus 7 before sending,
                                // with fill_date set to today, DiscardAfterDate to today plus 60
                                // days and due_date to today plus the rx's [days], all written as
                                // mm/dd/yyyy text (style 101).
                                if (dtresult.Rows[i]["rxstatus"].ToString() == "6")
                                {
                                    GlobalData.DB.GetData("update rx_process set fill_date = convert(varchar(50),getdate(),101),DiscardAfterDate = convert(varchar(50),  DATEADD(day,60,getdate()),101), due_date = convert(varchar(50),dateadd( day,[days],getdate()),101), rxstatus = 7 where recordid=" + dtresult.Rows[i]["RecordID"].ToString());
                                }
                                bool IsDurRejAIValidator = false;
                                // TransmitRx returns true once a response has been processed,
                                // whether the payer accepted or rejected the claim, so status 4 is
                                // written after either outcome. IsDurRejAIValidator comes back
                                // true only when a rejection carried DUR reason codes that were
                                // stored.
                                if (TransmitRx(dtresult.Rows[i]["RecordID"].ToString(), dtresult.Rows[i]["AutoID"].ToString(), dtresult.Rows[i]["tablename"].ToString(), ActiveTransmission, ref IsDurRejAIValidator))
                                {
                                    IsTransmitted = true;
                                    GlobalData.DB.GetData("update RX_Process set AlbenorUpload=0 where RecordID='" + dtresult.Rows[i]["RecordID"].ToString() + "'");
                                    GlobalData.DB.GetData("Update " + dtresult.Rows[i]["tablename"].ToString() + " set status = 4,Remarks = '' where recordid = " + dtresult.Rows[i]["AutoID"].ToString());
                                }
                                // After DUR codes are stored, the update is logged as AI-made and
                                // the claim is sent once more. The second call resets the flag,
                                // and even if it returns true again no third send follows.
                                if (IsDurRejAIValidator)
                                {
                                    GlobalData.DB.GetData("Insert into ttransactions (TransID,RefID,[Desc],CreatedDate,CreatedBy,RPHID)values(2,'" + dtresult.Rows[i]["RecordID"].ToString() + "','DUR Codes updated by AI.',getdate(),'" + AutoMaticUserID + "','" + AutoMaticUserID + "') ");
                                    AITransactionHistory(dtresult.Rows[i]["RecordID"].ToString(), "", "DUR_Rejection_Validator", "DUR Codes updated by AI.", "", "");
                                    GlobalData.DB.GetData("update rx_process set AIAction=1,AIActionDate=GETDATE() where recordid='" + dtresult.Rows[i]["RecordID"].ToString() + "'");

                                    if (TransmitRx(dtresult.Rows[i]["RecordID"].ToString(), dtresult.Rows[i]["AutoID"].ToString(), dtresult.Rows[i]["tablename"].ToString(), ActiveTransmission, ref IsDurRejAIValidator))
                                    {
                                        IsTransmitted = true;
                                        GlobalData.DB.GetData("update RX_Process set AlbenorUpload=0 where RecordID='" + dtresult.Rows[i]["RecordID"].ToString() + "'");
                                        GlobalData.DB.GetData("Update " + dtresult.Rows[i]["tablename"].ToString() + " set status = 4,Remarks = '' where recordid = " + dtresult.Rows[i]["AutoID"].ToString());
                                    }
                                }
                            }
                            // Common tail for rows that reached the transmit stage or one of the
                            // three non-continuing failure branches.
                            IsTransmissionLocked = false;
                            if (IsTransmitted)
                                successcount = successcount + 1;
                            else
                                failcount = failcount + 1;
                            i = i + 1;
                        }
                    }
                    catch (Exception ex)
                    {
                        // An unexpected error in a row still advances i and counts a failure, so
                        // one bad row cannot stall the loop.
                        IsTransmissionLocked = false;
                        i = i + 1;
                        GlobalData.Errorlog.WriteError("TalraRix", "TransmitRx", ex.Message, ex);
                        failcount = failcount + 1;
                    }
                }
                // Totals are written only when the queue had rows; an empty queue leaves no daily
                // log entry.
                if (dtresult.Rows.Count > 0)
                {
                    GlobalData.DB.GetData("insert into Rx_DailyActivityLog(LogType,Description) values('" + GlobalData.GlobalVariables.AutoRefillLog + "','Total Auto Transmission Rx# Success : " + successcount.ToString() + " ')");
                    GlobalData.DB.GetData("insert into Rx_DailyActivityLog(LogType,Description) values('" + GlobalData.GlobalVariables.AutoRefillLog + "','Total Auto Transmission Rx# Failed : " + failcount.ToString() + " ')");
                }

            }
            catch (Exception ex)
            {
                GlobalData.Errorlog.WriteError("TalraRix", "AutomaticTransmission", ex.Message, ex);
                // Single quotes are stripped from the message before it is embedded in the SQL
                // text.
                GlobalData.DB.GetData("insert into Rx_DailyActivityLog(LogType,Description) values('" + GlobalData.GlobalVariables.AutoRefillLog + "','Auto Transmission Rx# Failed : " + ex.Message.ToString().Replace("'", "").Trim() + " ')");
            }
        }
        /// <summary>
        /// Tries to swap the rx's drug for the most recently purchased active drug that shares its
        /// GCN_SEQNO. Candidates must be active and have a Purchased inventory row. They are
        /// ordered by latest purchase date, then by larger absolute quantity on hand, then by name.
        /// Returns true only when the swap is written to rx_process; every other outcome, including
        /// query errors, returns false.
        /// </summary>
        bool GetLastPurchasedDrug(string RxID)
        {
            try
            {
                string currentbrand = "";
                string currentdrugid = "0";
                // No process row for the rx leaves nothing to compare against, so the method
                // returns false.
                System.Data.DataTable dtck = GlobalData.DB.GetData("select DrugId,Drug_Name from Rxv_Process_New where rxid='" + RxID + "'");
                if (dtck.Rows.Count > 0)
                {
                    currentbrand = dtck.Rows[0]["Drug_Name"].ToString().ToUpper().Trim();
                    currentdrugid = dtck.Rows[0]["DrugId"].ToString().Trim();
                }
                else
                    return false;

                string acqsql = "";
                acqsql = "select * from (Select cast(RecordId as varchar(50)) as RecordId,case isnull(FormulaName,'') when '' then Drug_Name else isnull(FormulaName,'') end DrugName, dbo.formatndc(NDC_ProductID) NDC,case IsNull(Generic_Drug, '0')  when '1' then 'GEN'  else 'BR' end AS 'Type',NDC_ProductID,   cast(convert(money, isnull(Pkg_Size, '0')) as decimal(10, 2)) 'Size', IsNull(Control_Class, '0') Control_Class, case IsNull(Control_Class, '0')  when 'NULL' then 'Regular'  when '0' then 'Regular'  when '1' then 'Regular'  when '2' then 'C1' when '3' then 'C2'  when '4' then 'C3' when '5' then 'C4'  when '6' then 'C5'  when '7' then 'C6' end AS 'Class', convert(varchar(50), case isnumeric(Drug_AWP) when 0 then convert(money, 0) else convert(money, Drug_AWP) end)  AWP, isnull(replace(convert(varchar(20), convert(datetime, AWPUpdatedDate), 101), '01/01/1900', ''), '') AWPDate,  replace(Isnull(Qty_In_Hand, 0), '.00', '') as 'Qty',  case IsNull(Active_Drug, '0')  when '1' then 'Y'  else 'N'  end AS 'Active', (select top 1 convert(datetime, convert(varchar(20), PurchaseDate, 101)) from rx_inventoryupdate where [type] = 'Purchased' and drugid = RX_Drug.recordid order by PurchaseDate desc) as 'LastPurchase' FROM dbo.RX_Drug where Active_Drug = '1'   and recordid in (Select recordid from  rx_drug where isnull(GCN_SEQNO,'')!='' and isnull(GCN_SEQNO,'')  in (Select isnull(GCN_SEQNO, '0') from rx_drug where recordid = '" + currentdrugid + "')  and IsNull(Active_Drug,'0')= 1) )abc where LastPurchase !='' order by LastPurchase desc, convert(money, abs(Isnull(Qty, 0))) desc,DrugName asc";

                System.Data.DataTable dtacqsql = GlobalData.DB.GetData(acqsql);
                if (dtacqsql.Rows.Count > 0)
                {
                    try
                    {
                        string lastpurchasedate = "";
                        bool brandzero = false;
                        bool genericdrug = false;
                        // genericdrug becomes true when the current drug row has Generic_Drug 0 or
                        // null. In every other case brandzero is set, and the name test below
                        // decides.
                        System.Data.DataTable dtbranddrug = GlobalData.DB.GetData("select RecordID from rx_drug where ISNULL(Generic_Drug,0)=0 and RecordID='" + currentdrugid + "'");
                        if (dtbranddrug.Rows.Count > 0)
                            genericdrug = true;
                        else
                            brandzero = true;

                        // A bad or missing date leaves lastpurchasedate blank; it is used only in
                        // the history remark.
                        try
                        {
                            lastpurchasedate = Convert.ToDateTime(dtacqsql.Rows[0]["LastPurchase"].ToString().ToUpper().Trim()).ToString("MM/dd/yyyy");
                        }
                        catch
                        {
                        }
                        string changedrug = dtacqsql.Rows[0]["DrugName"].ToString().ToUpper().Trim();
                        // Name test: the first three characters of the current and candidate names
                        // must match. Example: ALPHA 10MG and ALPINE 5MG share ALP and are
                        // swapped, while ALPHA and BETA are not. A name shorter than three
                        // characters makes Substring throw, and the catch turns that into false.
                        if (brandzero)
                        {
                            string currbrand = currentbrand.Substring(0, 3);
                            string changebrand = changedrug.Substring(0, 3);
                            if (currbrand == changebrand)
                                genericdrug = true;
                        }

                        // The change is written to ttransactions, the AI history (prescribed and
                        // changed names plus the last purchase date) and rx_process.DrugID, in
                        // that order. A failure partway through leaves the earlier rows written.
                        if (genericdrug)
                        {
                            GlobalData.DB.GetData("Insert into ttransactions (TransID,RefID,[Desc],CreatedDate,CreatedBy,RPHID)values(2,'" + RxID + "','Last Purchased NDC Picked by AI',getdate(),'" + AutoMaticUserID + "','" + AutoMaticUserID + "') ");
                            AITransactionHistory(RxID, "", "NDC_Change_Validator", "Last Purchased NDC Picked by AI. \r\nPrescribed Drug : " + currentbrand + " \r\nChanged Drug : " + changedrug + " [LP : " + lastpurchasedate + "] ", "", "");
                            string drugid = dtacqsql.Rows[0]["RecordId"].ToString().Trim();
                            GlobalData.DB.GetData("update rx_process set AIAction=1,AIActionDate=GETDATE(),DrugID='" + drugid + "' where recordid='" + RxID + "'");
                            return true;
                        }


                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
            return false;
        }
        /// <summary>
        /// Appends one row to Rx_AITransactionHistory. Every text argument has its single quotes
        /// doubled, and ActionName and Remark are stored in upper case. Errors are swallowed, so a
        /// logging failure never fails the caller.
        /// </summary>
        void AITransactionHistory(string RxID, string MsgID, string ActionName, string Remark, string AIRequest, string AIResponse)
        {
            try
            {
                GlobalData.DB.GetData("insert into Rx_AITransactionHistory(MsgID,RxID,ActionName,Remark,AIRequest,AIResponse,CreatedDate,CreatedBy)  values('" + MsgID.Replace("'", "''").Trim() + "','" + RxID.Replace("'", "''").Trim() + "','" + ActionName.Replace("'", "''").ToUpper().Trim() + "','" + Remark.Replace("'", "''").ToUpper().Trim() + "','" + AIRequest.Replace("'", "''").Trim() + "','" + AIResponse.Replace("'", "''").Trim() + "',GETDATE(),'" + AutoMaticUserID + "')");
            }
            catch
            {
            }
        }


        /// <summary>
        /// Keeps rsiwcomm.cfg in the working directory in step with the setting passed in. When the
        /// trimmed, case-insensitive texts differ, any running rsiwcomm.exe is killed before the
        /// file is overwritten. A blank setting never rewrites the file. Returns false only when an
        /// exception escapes, such as a file read or write failure; the two web transmitters return
        /// true at once.
        /// </summary>
        public bool RSIUpdateSetting(string RSISetting, string ActiveTransmission)
        {
            try
            {
                if (ActiveTransmission.ToLower() == "RelayHealth".ToLower())
                    return true;
                else if (ActiveTransmission.ToLower() == "RxLinc".ToLower())
                    return true;

                string currdata = "";
                if (File.Exists("rsiwcomm.cfg"))
                {
                    StreamReader mysr = new StreamReader("rsiwcomm.cfg");
                    currdata = mysr.ReadToEnd();
                    mysr.Close();
                }
                if (RSISetting != "" && currdata.ToLower().Trim() != RSISetting.ToLower().Trim())
                {
                    // Processes whose MainModule cannot be read, for example because access is
                    // denied, throw and are skipped by the inner catch.
                    Process[] mylocalByName = Process.GetProcesses();
                    foreach (Process p in mylocalByName)
                    {
                        try
                        {
                            if (p.MainModule.ModuleName.ToLower() == "rsiwcomm.exe")
                            {
                                p.Kill();
                            }
                        }
                        catch
                        {
                        }
                    }
                    StreamWriter sw = new StreamWriter("rsiwcomm.cfg", false);
                    // The setting is upper-cased first, so the two-character escapes \r\n in the
                    // text become \R\N and are then replaced with real line breaks. Example:
                    // DataPath=C:\x\r\nMode=1 is written as DATAPATH=C:\X and MODE=1 on two lines.
                    sw.WriteLine(RSISetting.ToUpper().Trim().Replace("\\R\\N", Environment.NewLine));
                    sw.Close();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Creates rsiwcomm.cfg only when it is missing and the setting is non-blank, using the
        /// same upper-case and line-break rule as RSIUpdateSetting. An existing file is left alone.
        /// Returns false only on a write failure.
        /// </summary>
        private static bool RSIConfigSetting(string RSISetting)
        {
            try
            {
                if (RSISetting != "" && !File.Exists("rsiwcomm.cfg"))
                {
                    StreamWriter sw = new StreamWriter("rsiwcomm.cfg", false);
                    sw.WriteLine(RSISetting.ToUpper().Trim().Replace("\\R\\N", Environment.NewLine));
                    sw.Close();
                    return true;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Makes sure an rsiwcomm.exe is running before an rsiwcomm-based run. Returns true if any
        /// readable process module name contains rsiwcomm. Otherwise it starts the exe from
        /// RSIDirectoryPath, after creating a missing config. Returns false when the path is blank,
        /// the exe is absent, the config write fails or the start throws. It does not wait for the
        /// started process to become ready.
        /// </summary>
        public bool RSISetting(string RSIDirectoryPath, string RSIInternalSetting, string ActiveTransmission)
        {
            if (ActiveTransmission.ToLower() == "RelayHealth".ToLower())
                return true;
            else if (ActiveTransmission.ToLower() == "RxLinc".ToLower())
                return true;
            else
            {
                Process diagnosticProc;
                Process[] mylocalByName = Process.GetProcesses();
                foreach (Process p in mylocalByName)
                {
                    try
                    {
                        if (p.MainModule.ModuleName.ToLower() == "rsiwcomm.exe")
                        {
                            return true;
                        }
                        if (p.MainModule.ModuleName.ToLower().Contains("rsiwcomm"))
                        {
                            return true;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                try
                {
                    if (RSIDirectoryPath != "")
                    {
                        try
                        {
                            if (File.Exists(RSIDirectoryPath + @"\rsiwcomm.exe") && RSIConfigSetting(RSIInternalSetting))
                            {
                                diagnosticProc = new Process();
                                diagnosticProc.StartInfo.FileName = RSIDirectoryPath + @"\rsiwcomm.exe";
                                diagnosticProc.StartInfo.UseShellExecute = false;
                                diagnosticProc.Start();
                                return true;
                            }
                        }
                        catch (Exception)
                        {
                            return false;
                        }
                    }
                    return false;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Turns any exception from SingleClaimTransmissionProcess into false after logging. That
        /// method's own catch has already written status 5 and the error text to the queue row
        /// before rethrowing.
        /// </summary>
        public bool TransmitRx(string RxID, string AutoID, string TableName, string ActiveTransmitter, ref bool IsDURRej)
        {
            try
            {
                try
                {
                    return SingleClaimTransmissionProcess(RxID, AutoID, TableName, ActiveTransmitter, ref IsDURRej);

                }
                catch (Exception ex)
                {
                    GlobalData.Errorlog.WriteError("IxvoNex", "TransmitRx", ex.Message, ex);
                    return false;
                }
            }
            catch (Exception ex)
            {
                GlobalData.Errorlog.WriteError("TalraRix", "TransmitRx", ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// Sends one request and stores the raw response against each claim-transmission record.
        /// For non-web transmitters it first reads DATAPATH from rsiwcomm.cfg, falls back to
        /// C:\HLS, and creates that folder; the send itself is the same call in both branches.
        /// Error responses ($hlserror$ or Refresh RSI) are returned without being stored. On an
        /// exception, an empty response becomes $hlserror$ plus the message, so callers still see
        /// an error.
        /// </summary>
        public string TransmitCBPRequest(ClaimBillingProcess CBP, string Request, string ID, string rx_id, string ActiveTransmitter)
        {
            string resp = "";
            string Datapath = "";
            try
            {
                if (ActiveTransmitter.ToLower() != "RelayHealth".ToLower() && ActiveTransmitter.ToLower() != "RxLinc".ToLower())
                {
                    Datapath = GlobalData.ClsGeneral.ReadFile("rsiwcomm.cfg", "DATAPATH=");
                    if (Datapath.Trim() == "")
                    {
                        Datapath = @"C:\HLS";
                    }
                    if (!Directory.Exists(Datapath))
                    {
                        Directory.CreateDirectory(Datapath);
                    }
                    resp = CBP.TransmitRequest(Request, ActiveTransmitter, GlobalData.GlobalVariables.IsWebTransmission, rx_id, "", false);
                }
                else
                {
                    resp = CBP.TransmitRequest(Request, ActiveTransmitter, GlobalData.GlobalVariables.IsWebTransmission, rx_id, "", false);
                }
                if (resp.ToLower().Contains("$hlserror$") || resp.Contains("Refresh RSI"))
                {
                    return resp;
                }

                // The removal also applies to the returned value, so callers parse the cleaned
                // text.
                resp = resp.Replace("Ã", "");
                // ID may be a comma list of claim-transmission ids. Each non-blank, non-zero id
                // gets the response with single quotes doubled. Example: 101,,0,102 updates 101
                // and 102 only.
                if (ID.Contains(","))
                {
                    foreach (string split in ID.Split(Convert.ToChar(",")))
                    {
                        if (split.Trim() != string.Empty && split.Trim() != "0")
                        {
                            new GlobalData.DB().RXP_Update_ClaimTranmission(split, resp.Contains("'") ? resp.Replace("'", "''") : resp);
                        }
                    }

                }
                else
                {
                    new GlobalData.DB().RXP_Update_ClaimTranmission(ID, resp.Contains("'") ? resp.Replace("'", "''") : resp);
                }
            }
            catch (Exception ex)
            {
                GlobalData.Errorlog.WriteError("IxvoNex", "TransmitCBPRequest", ex.Message, ex);
                if (resp == "")
                    resp = "$hlserror$" + ex.Message;
            }
            return resp;
        }

        /// <summary>
        /// Returns true when the file exists but cannot be opened for exclusive read-write access;
        /// any failure to open counts as locked, not only a sharing conflict. A missing file
        /// returns false, and a successful open is closed at once in finally.
        /// </summary>
        public bool IsFileLocked(string filename)
        {
            FileStream fs = null;
            try
            {
                if (!File.Exists(filename))

                    return false;
                FileInfo file = new FileInfo(filename);

                fs = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch
            {
                return true;
            }
            finally
            {
                if (fs != null)

                    fs.Close();
            }
            return false;
        }


        /// <summary>
        /// Sends the request and returns the response upper-cased with &lt;1D&gt; removed; for
        /// comma-separated rx ids it also splits the response into rxHash. The response is fetched
        /// once, before the loop. A non-empty result returns on the first pass, while an empty one
        /// keeps the loop running until waitTimeSeconds (35 s) pass and then returns the empty
        /// string. Exceptions are logged and whatever response was obtained is returned.
        /// </summary>
        public string WaitingState(string ClaimRequest, string ClaimRequestID, string rxid, ClaimBillingProcess CBP, string ActiveTransmitter)
        {
            string resp = "";
            try
            {
                resp = TransmitCBPRequest(CBP, ClaimRequest, ClaimRequestID, rxid, ActiveTransmitter);
                StartTime = System.DateTime.Now;
                while (true)
                {
                    if (resp != "")
                    {
                        resp = resp.ToUpper().Replace("<1D>", "");
                        if (rxid.Contains(",") && resp != "")
                            rxHash = CBP.GetSpecificRxArray(rxid, resp);
                        return resp;
                    }
                    else if ((DateTime.Now - StartTime).TotalSeconds > waitTimeSeconds)
                        return resp;
                }
            }
            catch (Exception ex)
            {
                HLS.BLL.Errorlog.WriteError("ProcessRxRefill", "WaitingState", ex.Message, ex, "1", GlobalData.GlobalVariables.PharmacyName, GlobalData.GlobalVariables.ComputerName);

            }
            return resp;
        }

        /// <summary>
        /// Transmits one rx and records the outcome. Returns true after any processed response,
        /// accepted or rejected, and false when an error response reaches the second error check.
        /// The deliberate throws below first remove the rx from the transmit queue and log a
        /// ttransactions row; the catch then writes status 5 to the caller's queue row and
        /// rethrows. IsDURRej is cleared on entry and set only on the rejection path.
        /// </summary>
        public bool SingleClaimTransmissionProcess(string RxId, string AutoID, string TableName, string ActiveTransmitter, ref bool IsDURRej)
        {
            try
            {
                IsDURRej = false;
                // Transaction 47 is logged before any validation, so every attempt leaves a start
                // entry even when request generation fails.
                GlobalData.DB.GetData(" Insert into ttransactions (TransID,RefID,[Desc],CreatedDate,CreatedBy)values(47,'" + RxId + "','Auto Transmission Started',getdate(),'" + AutoMaticUserID + "') ");
                System.Data.DataTable dt;
                string patid = "";
                string patname = "";
                string insplanid = "";
                string rxprintid = "";
                string resp = "";
                string strclaimtransid = "";

                string reversedRxID = RxId;

                string[] arrRxid = { RxId };
                // Local object, separate from the field of the same name; it carries the status
                // and claim id written by UpdateClaimTransID.
                RxTransmission ObjRxTransmission = new RxTransmission();
                // A fresh billing object for each send, built from the decoded DB config;
                // InsertDurCodes and InsertCOB reuse it through the CBP field.
                CBP = new ClaimBillingProcess(BillingType.Unknown, GlobalData.ClsGeneral.DecodePassword(GlobalData.ClsConfig.ConfigList["DBConfig".ToUpper()].ToString()));
                Request = CBP.GenerateRequest(arrRxid, false);
                // Any request text containing error, in any case, is treated as a failed build,
                // not only text carrying the $hlserror$ marker.
                if (Request.ToLower().Contains("$hlserror$") || Request.ToLower().Contains("error"))
                {
                    GlobalData.DB.GetData("Rx_RemoveFromTransmitQ", "@RxId", RxId);
                    GlobalData.DB.GetData(" Insert into ttransactions (TransID,RefID,[Desc],CreatedDate,CreatedBy)values(48,'" + RxId + "','Auto Transmission Error-Invalid Request',getdate(),'" + AutoMaticUserID + "') ");
                    throw new Exception(Request.ToLower().Replace("$hlserror$", "").Replace("error", "").Replace(":", ""));
                }
                foreach (string key in arrRxid)
                {
                    dt = GlobalData.DB.GetDataByRxID(key);
                    if (dt.Rows.Count > 0)
                    {
                        patid = dt.Rows[0]["PatientID"].ToString();
                        patname = dt.Rows[0]["PName"].ToString();
                        insplanid = dt.Rows[0]["InsuranceplanID"].ToString();
                        rxprintid = dt.Rows[0]["RxPrintID"].ToString();
                    }
                    // An rx that already has a non-reversed accepted claim is refused here, and
                    // the message sends the user to edit mode or the COB queue.
                    System.Data.DataTable Dt1 = GlobalData.DB.GetData("select count(*) Total from Rx_acceptedClaimTransmission where rxid= " + key + " and isnull(isreversed,0) !=1");
                    if (Convert.ToInt32(GlobalData.ClsGeneral.GetDataField(Dt1, "Total", 0)) > 0)
                    {
                        GlobalData.DB.GetData(" Insert into ttransactions (TransID,RefID,[Desc],CreatedDate,CreatedBy)values(48,'" + RxId + "','Auto Transmission Error-COB not allowed',getdate(),'" + AutoMaticUserID + "') ");
                        GlobalData.DB.GetData("Rx_RemoveFromTransmitQ", "@RxId", RxId);
                        throw new Exception("COB Transmission for RX# " + rxprintid + " can transmitted either from RX Edit Mode or COB Queue..!!");
                    }
                    // Each inserted claim-transmission id is appended with a comma. With the
                    // single rx here, id 5012 gives 5012, and the trim below leaves 5012, which
                    // later SQL uses directly in recordid = clauses.
                    strclaimtransid += GlobalData.DB.RXP_Insert_ClaimTranmission(0, CBP.TransactionHeader.TRANSACTIONCODE, patid, insplanid, key, arrRxid.Length.ToString(), reversedRxID, Request, Request, null, patname, AutoMaticUserID) + ",";
                }

                if (strclaimtransid.Length > 0)
                    strclaimtransid = strclaimtransid.Remove(strclaimtransid.Length - 1, 1);
                resp = WaitingState(Request, strclaimtransid, RxId, CBP, ActiveTransmitter);

                // An empty response, as after the wait timeout, becomes an error so it takes the
                // error path below.
                if (resp.Trim() == "")
                    resp = "$hlserror$ No Response";


                // For the web transmitters the error is logged and thrown. For rsiwcomm-based
                // sends, RefreshRSISetting kills rsiwcomm.exe and calls TransmitRx again, which
                // re-enters this method; if a process was found, that resend's result is returned
                // here. If none was found, RSIRetransmitResult stays null and execution continues,
                // and a response carrying $hlserror$ is then logged as invalid settings and
                // returns false without throwing.
                if (resp.ToLower().Contains("$hlserror$") || resp.Contains("Refresh RSI"))
                {
                    if (ActiveTransmitter.ToLower() == "RelayHealth".ToLower() || ActiveTransmitter.ToLower() == "RxLinc".ToLower())
                    {
                        GlobalData.DB.GetData(" Insert into ttransactions (TransID,RefID,[Desc],CreatedDate,CreatedBy) values(48,'" + RxId + "','Auto Transmission Error-" + resp.ToLower().Replace("$hlserror$", "").Replace("'", "''") + "',getdate(),'" + AutoMaticUserID + "') ");
                        GlobalData.DB.GetData("Rx_RemoveFromTransmitQ", "@RxId", RxId);
                        throw new Exception(resp.ToLower().Replace("$hlserror$", ""));
                    }
                    else if (!RefreshRSISetting(RxId, AutoID, TableName, ActiveTransmitter, ref IsDURRej))
                    {
                        GlobalData.DB.GetData(" Insert into ttransactions (TransID,RefID,[Desc],CreatedDate,CreatedBy) values(48,'" + RxId + "','Auto Transmission Error-Invalid settings',getdate(),'" + AutoMaticUserID + "') ");
                        GlobalData.DB.GetData("Rx_RemoveFromTransmitQ", "@RxId", RxId);
                        throw new Exception("Invalid Claim Transmission Setting found..!!\r\nPlease ask for your administrator help..!!");

                    }
                    else if (RSIRetransmitResult != null)
                        return RSIRetransmitResult.Value;
                }

                if (resp != "")
                {
                    if (resp.ToLower().Contains("$hlserror$"))
                    {
                        if (ActiveTransmitter.ToLower() == "RelayHealth".ToLower() || ActiveTransmitter.ToLower() == "RxLinc".ToLower())
                        {
                            GlobalData.DB.GetData(" Insert into ttransactions (TransID,RefID,[Desc],CreatedDate,CreatedBy)values(48,'" + RxId + "','Auto Transmission Error-" + resp.ToLower().Replace("$hlserror$", "").Replace("'", "''") + "',getdate(),'" + AutoMaticUserID + "') ");
                            GlobalData.DB.GetData("Rx_RemoveFromTransmitQ", "@RxId", RxId);
                        }
                        else
                        {
                            resp = "";
                            GlobalData.DB.GetData(" Insert into ttransactions (TransID,RefID,[Desc],CreatedDate,CreatedBy)values(48,'" + RxId + "','Auto Transmission Error-Invalid Claim settings',getdate(),'" + AutoMaticUserID + "') ");
                            GlobalData.DB.GetData("Rx_RemoveFromTransmitQ", "@RxId", RxId);
                        }
                        return false;
                    }
                    // The rx's current plan id is passed to IsResponseAccepted and, on acceptance,
                    // on to COB processing.
                    PatientInsPlanID = GlobalData.ClsGeneral.GetDataField(GlobalData.DB.GetData("select InsurancePlanId from rxv_process where recordid = " + RxId + "" ?? ""), "InsurancePlanId", 0);
                    // Acceptance path: marks the claim accepted, queues the rx for verification,
                    // sets IsVerified 3 on the queue and process rows and clears IsAutomation for
                    // status-6 automation rows. It then records COB data unless the claim is a
                    // partial fill, stores the claim id with status 2 and passes the rx to
                    // Rxp_NonCashRxToPQ.
                    if (CBP.IsResponseAccepted(resp, "B1", RxId, false, PatientInsPlanID))
                    {
                        // strclaimtransid holds a single id at this point, so it fits the =
                        // clause.
                        GlobalData.DB.GetData("update Rx_ClaimTransmission set IsClaimAccepted=1 where recordid=" + strclaimtransid);
                        try
                        {
                            // A failure to queue for verification is ignored; the remaining
                            // updates still run.
                            GlobalData.DB.GetData("Rxp_SendRxToVerificationQ", "@RxID", RxId);

                        }
                        catch
                        {
                        }
                        GlobalData.DB.GetData("update Rx_VerificationQueue set IsVerified=3 where isnull(IsVerified,0) = 1 and RxID='" + RxId + "'");
                        GlobalData.DB.GetData("update rx_process set IsVerified=3 where RecordID = '" + RxId + "' ");
                        GlobalData.DB.GetData("update rx_process set IsAutomation='0' where IsAutomation='1' and rxstatus='6' and RecordID = '" + RxId + "' ");
                        ObjRxTransmission.Status = "2";
                        PatientInsPlanID = GlobalData.ClsGeneral.GetDataField(GlobalData.DB.GetData("select InsurancePlanId from rxv_process where recordid = " + RxId + "" ?? ""), "InsurancePlanId", 0);
                        System.Data.DataTable Dt3 = GlobalData.DB.GetData("Select * from rx_claimtransmission where recordid =" + strclaimtransid);
                        // Partial fills skip COB recording; the other acceptance steps still run.
                        if (GlobalData.ClsGeneral.GetDataField(Dt3, "IsPartialFill", 0) != "1")
                        {
                            // IsDeleteExisting true selects GlobalData.DB.COBProcess rather than
                            // ProcessCOB inside COBProcessing.
                            InsertCOB(RxId, strclaimtransid, PatientInsPlanID, resp, "0", Request, true);
                        }
                        ObjRxTransmission.RxID = RxId;
                        ObjRxTransmission.ClaimTransID = strclaimtransid;
                        ObjRxTransmission.CreatedBy = AutoMaticUserID;
                        GlobalData.DB.UpdateClaimTransID(ObjRxTransmission, "0");
                        GlobalData.DB.GetData("Rxp_NonCashRxToPQ", "@RxID", RxId, "@UserID", AutoMaticUserID);

                    }
                    else
                    {
                        // Rejection path: DUR reason codes from the response are stored and
                        // reported through IsDURRej, which lets AutomaticTransmission send once
                        // more; the claim id is recorded with status 4.
                        IsDURRej = InsertDurCodes(RxId, resp, true);
                        ObjRxTransmission.Status = "4";
                        ObjRxTransmission.RxID = RxId;
                        ObjRxTransmission.ClaimTransID = strclaimtransid;
                        ObjRxTransmission.CreatedBy = AutoMaticUserID;
                        GlobalData.DB.UpdateClaimTransID(ObjRxTransmission, "0");

                    }
                    resp = "";
                }
                return true;
            }
            catch (Exception ex)
            {
                // Shared by the deliberate throws and unexpected failures: the queue row gets
                // status 5 and the message with quotes doubled, then the exception goes to
                // TransmitRx, which logs it and returns false. AutomaticTransmission does not
                // overwrite this status afterwards.
                GlobalData.DB.GetData("Update " + TableName + " set status = 5,Remarks = '" + ex.Message.Replace("'", "''") + "' where recordid = " + AutoID);
                HLS.BLL.Errorlog.WriteError("ProcessRxRefill", "SingleClaimTransmissionProcess", ex.Message, ex, "1", GlobalData.GlobalVariables.PharmacyName, GlobalData.GlobalVariables.ComputerName);
                throw ex;
            }

        }

        /// <summary>
        /// Finds a value in the parsed response list by reflection. Objects whose runtime type name
        /// contains classname, ignoring case, are searched in list order for a public property
        /// named fieldname, skipping names with an underscore. The first such property decides the
        /// result: a non-empty value comes back with the prefix and without \r\n and &lt;1D&gt;,
        /// while an empty or null value returns empty without looking at later objects. Returns
        /// empty when nothing matches and null on an exception.
        /// </summary>
        public string GetFieldResponse(ArrayList MyArr, string classname, string fieldname, string prefix)
        {
            try
            {
                object fileobj;
                string strval = "";
                PropertyInfo[] pinfo;
                foreach (object obj in MyArr)
                {
                    if (obj.GetType().ToString().Trim().ToLower().Contains(classname.Trim().ToLower()))
                    {
                        fileobj = Activator.CreateInstance(obj.GetType());
                        pinfo = obj.GetType().GetProperties();
                        foreach (PropertyInfo p in pinfo)
                        {
                            strval = "";
                            if (!p.Name.Contains("_") && p.Name.Trim().ToLower() == fieldname.Trim().ToLower())
                            {

                                strval = p.GetValue(obj, null) == null ? string.Empty : p.GetValue(obj, null).ToString().Trim();
                                if (!String.IsNullOrEmpty(strval))
                                {

                                    return prefix + strval.Replace("\r\n", "").Replace("<1D>", "");
                                }
                                else return "";
                            }
                        }
                    }
                }
                return "";
            }
            catch (Exception ex)
            {
                GlobalData.Errorlog.WriteError("IxvoNex", "GetFieldResponse", ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Looks up a value in a code table. Rows whose TypeName column equals TypeValue are
        /// scanned; for each whose FieldToSearch matches FieldValue, ignoring case, the
        /// fieldtosearch column is taken, so the last matching row wins. A blank FieldValue returns
        /// empty without a lookup, no match returns empty, a hit returns Prefix plus the value, and
        /// an error such as a null table returns null. Example: [type]='Reason_For_Service_Code'
        /// with TransmitCode X1 returns that row's RecordID.
        /// </summary>
        public string SearchField(System.Data.DataTable DtSource, string TypeName, string TypeValue, string FieldToSearch, string FieldValue, string fieldtosearch, string Prefix)
        {
            try
            {
                if (FieldValue.Trim() == "")
                    return "";

                string FieldToResult = "";
                System.Data.DataRow[] dr = DtSource.Select(TypeName + "='" + TypeValue.Trim().ToLower() + "'");
                foreach (System.Data.DataRow r in dr)
                {
                    if ((r[FieldToSearch] == null ? "" : r[FieldToSearch].ToString().Trim().ToLower()) == FieldValue.Trim().ToLower())
                    {
                        FieldToResult = (r[fieldtosearch] == null ? "" : r[fieldtosearch].ToString().Trim());
                    }
                }
                return FieldToResult.Trim() == "" ? "" : Prefix + FieldToResult.Trim();
            }
            catch (Exception ex)
            {
                GlobalData.Errorlog.WriteError("IxvoNex", "SearchField", ex.Message + " type:" + TypeName + "," + FieldToSearch, ex);
                return null;
            }
        }

        /// <summary>
        /// Delegates to ClsGeneral.Formatamount with the cached Rx_Master table and returns null on
        /// an exception; GetResponsibility tests IsNumeric on the result before using it.
        /// </summary>
        public string Formatamount(string str, string prefix, bool ShowDollerSign)
        {
            try
            {
                return GlobalData.ClsGeneral.Formatamount(str, prefix, DTRxMaster, ShowDollerSign);
            }
            catch (Exception ex)
            {
                GlobalData.Errorlog.WriteError("IxvoNex", "Formatamount", ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Stores up to ten DUR reason-for-service codes from a claim response. getstring splits
        /// the comma list from the DUR segment, each code is mapped to its Rx_Master RecordID, and
        /// each mapped code is inserted through RXP_InsertDurResponseAutoTrans. Returns true if at
        /// least one code was inserted. Example: codes A,B where only A exists in Rx_Master inserts
        /// one row and returns true; a field of 0 or blank inserts nothing and returns false.
        /// </summary>
        public bool InsertDurCodes(string RxId, string claimResponse, bool deleteexisting)
        {
            if (CBP == null)
                CBP = new ClaimBillingProcess(BillingType.Unknown, GlobalData.ClsGeneral.DecodePassword(GlobalData.ClsConfig.ConfigList["DBConfig".ToUpper()].ToString()));
            bool IsTransmit = false;
            ArrayList RxResp = CBP.ExtactResponse(claimResponse);
            string strdurresponse = "";
            string strdurdata = "";
            strdurresponse = GetFieldResponse(RxResp, "Response_DUR_PPS", "REASONFORSERVICECODE", "");
            if (strdurresponse != "" && strdurresponse != "0")
            {
                // Positions past the end of the list give empty strings, which SearchField returns
                // as empty, so no insert happens for them; codes after the tenth are not read.
                for (int i = 0; i < 10; i++)
                {
                    strdurdata = SearchField(DTRxMaster, "[type]", "Reason_For_Service_Code", "TransmitCode", getstring(strdurresponse, i, ","), "RecordID", "");
                    if (strdurdata != "" && strdurdata != "0")
                    {
                        IsTransmit = true;
                        GlobalData.DB.GetData("RXP_InsertDurResponseAutoTrans", "@RxID", RxId, "@DurReasonForServiceCode", strdurdata);
                    }
                }
            }
            return IsTransmit;
        }

        /// <summary>
        /// Returns the item at index in a sep-separated list after turning each #_V_S_# into a
        /// comma, so that marker also counts as a separator. Example: A#_V_S_#B,C with index 1
        /// gives B, and index 5 gives empty. A blank input returns empty; an exception, such as a
        /// null string or a multi-character sep, is logged and returns null.
        /// </summary>
        public string getstring(string str, int index, string sep)
        {
            try
            {
                if (str.Trim() == "")
                    return "";

                str = str.Replace("#_V_S_#", ",");
                string[] strarr = str.Split(Convert.ToChar(sep));

                if (strarr.Length > index)
                    return strarr[index] == null ? "" : strarr[index].ToString();

                return "";
            }
            catch (Exception ex)
            {
                GlobalData.Errorlog.WriteError("IxvoNex", "getstring", ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Parses the response and the request with the billing object into the arrResp and
        /// arrRequest fields and hands them to COBProcessing. Any exception is logged and not
        /// rethrown, so a COB failure does not fail the transmission.
        /// </summary>
        public void InsertCOB(string RxId, string ClaimTransmitID, string PatientInsPlanID, string Response, string IsCOB, string Request, bool IsDeleteExisting)
        {
            try
            {
                if (CBP == null)
                    CBP = new ClaimBillingProcess(BillingType.Unknown, GlobalData.ClsGeneral.DecodePassword(GlobalData.ClsConfig.ConfigList["DBConfig".ToUpper()].ToString()));
                arrResp = CBP.ExtactResponse(Response);
                arrRequest = CBP.ExtactRequest(Request);
                COBProcessing(RxId, ClaimTransmitID, PatientInsPlanID, arrResp, IsCOB, arrRequest, IsDeleteExisting);
            }
            catch (Exception ex)
            {
                GlobalData.Errorlog.WriteError("IxvoNex", "InsertCOB", ex.Message, ex);
            }
        }

        /// <summary>
        /// Maps the number of COB rows already on the rx to a coverage-type transmit code and
        /// returns the matching Rx_Master RecordID. Counts 0 through 8 become codes 01 through 09,
        /// so an rx with one existing non-rejected, non-reversed COB row gets 02. Any other count
        /// returns 0 without a lookup, and an exception returns null.
        /// </summary>
        public string GetCoverageType(int code)
        {
            string retcode = "";
            try
            {
                switch (Convert.ToInt32(code))
                {
                    case 0:
                        retcode = "01";
                        break;
                    case 1:
                        retcode = "02";
                        break;
                    case 2:
                        retcode = "03";
                        break;
                    case 3:
                        retcode = "04";
                        break;
                    case 4:
                        retcode = "05";
                        break;
                    case 5:
                        retcode = "06";
                        break;
                    case 6:
                        retcode = "07";
                        break;
                    case 7:
                        retcode = "08";
                        break;
                    case 8:
                        retcode = "09";
                        break;
                    default:
                        break;
                }
                if (retcode == "")
                    return "0";

                return GlobalData.ClsGeneral.SearchDataField(DTRxMaster, "RecordId", "type='OP_Coverage_Type' and  TransmitCode= '" + retcode + "'");
            }
            catch (Exception ex)
            {
                GlobalData.Errorlog.WriteError("IxvoNex", "GetCoverageType", ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Builds two parallel comma lists in _ResQualifier and _ResAmount from the pricing
        /// segment. For each amount field below that is numeric and above zero, the Rx_Master
        /// qualifier RecordID (matched by the field name in Description) and the formatted amount
        /// are appended, in the order the fields appear here. Both fields are cleared first, so a
        /// response with nothing positive leaves them empty unless the patient pay fallback
        /// applies.
        /// </summary>
        public void GetResponsibility(ArrayList MyArr)
        {
            string ResAmount = "";
            string ResQualifier = "";
            this._ResAmount = "";
            this._ResQualifier = "";

            #region

            //AMOUNTATTRIBUTEDTOSALESTAX
            string AMOUNTATTRIBUTEDTOSALESTAX = Formatamount(GetFieldResponse(MyArr, "ResponsePricing", "AMOUNTATTRIBUTEDTOSALESTAX", ""), "", false);
            if (GlobalData.ClsGeneral.IsNumeric(AMOUNTATTRIBUTEDTOSALESTAX) && Convert.ToDecimal(AMOUNTATTRIBUTEDTOSALESTAX) > 0)
            {
                // If Rx_Master has no qualifier for the description, an empty entry is still
                // appended, which keeps the qualifier and amount positions aligned.
                ResQualifier += SearchField(DTRxMaster, "[type]", "OP_Patient_Res_Amt_Qualifier", "Description", "AMOUNTATTRIBUTEDTOSALESTAX", "RecordID", "") + ",";
                ResAmount += AMOUNTATTRIBUTEDTOSALESTAX + ",";
            }

            //AMOUNTAPPLIEDTOPERIODICDEDUCTIBLE
            string AMOUNTAPPLIEDTOPERIODICDEDUCTIBLE = Formatamount(GetFieldResponse(MyArr, "ResponsePricing", "AMOUNTAPPLIEDTOPERIODICDEDUCTIBLE", ""), "", false);
            if (GlobalData.ClsGeneral.IsNumeric(AMOUNTAPPLIEDTOPERIODICDEDUCTIBLE) && Convert.ToDecimal(AMOUNTAPPLIEDTOPERIODICDEDUCTIBLE) > 0)
            {
                ResQualifier += SearchField(DTRxMaster, "[type]", "OP_Patient_Res_Amt_Qualifier", "Description", "AMOUNTAPPLIEDTOPERIODICDEDUCTIBLE", "RecordID", "") + ",";
                ResAmount += AMOUNTAPPLIEDTOPERIODICDEDUCTIBLE + ",";
            }

            //AMOUNTOFCOPAY
            string AMOUNTOFCOPAY = Formatamount(GetFieldResponse(MyArr, "ResponsePricing", "AMOUNTOFCOPAY", ""), "", false);
            if (GlobalData.ClsGeneral.IsNumeric(AMOUNTOFCOPAY) && Convert.ToDecimal(AMOUNTOFCOPAY) > 0)
            {
                ResQualifier += SearchField(DTRxMaster, "[type]", "OP_Patient_Res_Amt_Qualifier", "Description", "AMOUNTOFCOPAY", "RecordID", "") + ",";
                ResAmount += AMOUNTOFCOPAY + ",";
            }

            //AMOUNTEXCEEDINGPERIODICBENEFITMAXIMUM
            string AMOUNTEXCEEDINGPERIODICBENEFITMAXIMUM = Formatamount(GetFieldResponse(MyArr, "ResponsePricing", "AMOUNTEXCEEDINGPERIODICBENEFITMAXIMUM", ""), "", false);
            if (GlobalData.ClsGeneral.IsNumeric(AMOUNTEXCEEDINGPERIODICBENEFITMAXIMUM) && Convert.ToDecimal(AMOUNTEXCEEDINGPERIODICBENEFITMAXIMUM) > 0)
            {
                ResQualifier += SearchField(DTRxMaster, "[type]", "OP_Patient_Res_Amt_Qualifier", "Description", "AMOUNTEXCEEDINGPERIODICBENEFITMAXIMUM", "RecordID", "") + ",";
                ResAmount += AMOUNTEXCEEDINGPERIODICBENEFITMAXIMUM + ",";
            }

            //AMOUNTATTRIBUTEDTOPROCESSORFEE
            string AMOUNTATTRIBUTEDTOPROCESSORFEE = Formatamount(GetFieldResponse(MyArr, "ResponsePricing", "AMOUNTATTRIBUTEDTOPROCESSORFEE", ""), "", false);
            if (GlobalData.ClsGeneral.IsNumeric(AMOUNTATTRIBUTEDTOPROCESSORFEE) && Convert.ToDecimal(AMOUNTATTRIBUTEDTOPROCESSORFEE) > 0)
            {
                ResQualifier += SearchField(DTRxMaster, "[type]", "OP_Patient_Res_Amt_Qualifier", "Description", "AMOUNTATTRIBUTEDTOPROCESSORFEE", "RecordID", "") + ",";
                ResAmount += AMOUNTATTRIBUTEDTOPROCESSORFEE + ",";
            }

            //AMOUNTOFCOINSURANCE
            string AMOUNTOFCOINSURANCE = Formatamount(GetFieldResponse(MyArr, "ResponsePricing", "AMOUNTOFCOINSURANCE", ""), "", false);
            if (GlobalData.ClsGeneral.IsNumeric(AMOUNTOFCOINSURANCE) && Convert.ToDecimal(AMOUNTOFCOINSURANCE) > 0)
            {
                ResQualifier += SearchField(DTRxMaster, "[type]", "OP_Patient_Res_Amt_Qualifier", "Description", "AMOUNTOFCOINSURANCE", "RecordID", "") + ",";
                ResAmount += AMOUNTOFCOINSURANCE + ",";
            }

            //HEALTHPLANFUNDEDASSISTANCEAMOUNT
            string HEALTHPLANFUNDEDASSISTANCEAMOUNT = Formatamount(GetFieldResponse(MyArr, "ResponsePricing", "HEALTHPLANFUNDEDASSISTANCEAMOUNT", ""), "", false);
            if (GlobalData.ClsGeneral.IsNumeric(HEALTHPLANFUNDEDASSISTANCEAMOUNT) && Convert.ToDecimal(HEALTHPLANFUNDEDASSISTANCEAMOUNT) > 0)
            {
                ResQualifier += SearchField(DTRxMaster, "[type]", "OP_Patient_Res_Amt_Qualifier", "Description", "HEALTHPLANFUNDEDASSISTANCEAMOUNT", "RecordID", "") + ",";
                ResAmount += HEALTHPLANFUNDEDASSISTANCEAMOUNT + ",";
            }

            //AMOUNTATTRIBUTEDTOPROVIDERNETWORKSELECTION
            string AMOUNTATTRIBUTEDTOPROVIDERNETWORKSELECTION = Formatamount(GetFieldResponse(MyArr, "ResponsePricing", "AMOUNTATTRIBUTEDTOPROVIDERNETWORKSELECTION", ""), "", false);
            if (GlobalData.ClsGeneral.IsNumeric(AMOUNTATTRIBUTEDTOPROVIDERNETWORKSELECTION) && Convert.ToDecimal(AMOUNTATTRIBUTEDTOPROVIDERNETWORKSELECTION) > 0)
            {
                ResQualifier += SearchField(DTRxMaster, "[type]", "OP_Patient_Res_Amt_Qualifier", "Description", "AMOUNTATTRIBUTEDTOPROVIDERNETWORKSELECTION", "RecordID", "") + ",";
                ResAmount += AMOUNTATTRIBUTEDTOPROVIDERNETWORKSELECTION + ",";
            }


            //AMOUNTATTRIBUTEDTOPRODUCTSELECTIONBRAND
            string AMOUNTATTRIBUTEDTOPRODUCTSELECTIONBRAND = Formatamount(GetFieldResponse(MyArr, "ResponsePricing", "AMOUNTATTRIBUTEDTOPRODUCTSELECTIONBRANDDRUG", ""), "", false);
            // The response field read here is the BRANDDRUG name, and the same name is the
            // Description used for the qualifier lookup.
            if (GlobalData.ClsGeneral.IsNumeric(AMOUNTATTRIBUTEDTOPRODUCTSELECTIONBRAND) && Convert.ToDecimal(AMOUNTATTRIBUTEDTOPRODUCTSELECTIONBRAND) > 0)
            {
                ResQualifier += SearchField(DTRxMaster, "[type]", "OP_Patient_Res_Amt_Qualifier", "Description", "AMOUNTATTRIBUTEDTOPRODUCTSELECTIONBRANDDRUG", "RecordID", "") + ",";
                ResAmount += AMOUNTATTRIBUTEDTOPRODUCTSELECTIONBRAND + ",";
            }

            //AMOUNTATTRIBUTEDTOPRODUCTSELECTIONNONPREFERREDFORMULARYSELECTION
            string AMOUNTATTRIBUTEDTOPRODUCTSELECTIONNONPREFERREDFORMULARYSELECTION = Formatamount(GetFieldResponse(MyArr, "ResponsePricing", "AMOUNTATTRIBUTEDTOPRODUCTSELECTIONNONPREFERREDFORMULARYSELECTION", ""), "", false);
            if (GlobalData.ClsGeneral.IsNumeric(AMOUNTATTRIBUTEDTOPRODUCTSELECTIONNONPREFERREDFORMULARYSELECTION) && Convert.ToDecimal(AMOUNTATTRIBUTEDTOPRODUCTSELECTIONNONPREFERREDFORMULARYSELECTION) > 0)
            {
                ResQualifier += SearchField(DTRxMaster, "[type]", "OP_Patient_Res_Amt_Qualifier", "Description", "AMOUNTATTRIBUTEDTOPRODUCTSELECTIONNONPREFERREDFORMULARYSELECTION", "RecordID", "") + ",";
                ResAmount += AMOUNTATTRIBUTEDTOPRODUCTSELECTIONNONPREFERREDFORMULARYSELECTION + ",";
            }

            //AMOUNTATTRIBUTEDTOPRODUCTSELECTIONBRANDNONPREFERREDFORMULARYSELECTION
            string AMOUNTATTRIBUTEDTOPRODUCTSELECTIONBRANDNONPREFERREDFORMULARYSELECTION = Formatamount(GetFieldResponse(MyArr, "ResponsePricing", "AMOUNTATTRIBUTEDTOPRODUCTSELECTIONBRANDNONPREFERREDFORMULARYSELECTION", ""), "", false);
            if (GlobalData.ClsGeneral.IsNumeric(AMOUNTATTRIBUTEDTOPRODUCTSELECTIONBRANDNONPREFERREDFORMULARYSELECTION) && Convert.ToDecimal(AMOUNTATTRIBUTEDTOPRODUCTSELECTIONBRANDNONPREFERREDFORMULARYSELECTION) > 0)
            {
                ResQualifier += SearchField(DTRxMaster, "[type]", "OP_Patient_Res_Amt_Qualifier", "Description", "AMOUNTATTRIBUTEDTOPRODUCTSELECTIONBRANDNONPREFERREDFORMULARYSELECTION", "RecordID", "") + ",";
                ResAmount += AMOUNTATTRIBUTEDTOPRODUCTSELECTIONBRANDNONPREFERREDFORMULARYSELECTION + ",";
            }

            //AMOUNTATTRIBUTEDTOCOVERAGEGAP
            string AMOUNTATTRIBUTEDTOCOVERAGEGAP = Formatamount(GetFieldResponse(MyArr, "ResponsePricing", "AMOUNTATTRIBUTEDTOCOVERAGEGAP", ""), "", false);
            if (GlobalData.ClsGeneral.IsNumeric(AMOUNTATTRIBUTEDTOCOVERAGEGAP) && Convert.ToDecimal(AMOUNTATTRIBUTEDTOCOVERAGEGAP) > 0)
            {
                ResQualifier += SearchField(DTRxMaster, "[type]", "OP_Patient_Res_Amt_Qualifier", "Description", "AMOUNTATTRIBUTEDTOCOVERAGEGAP", "RecordID", "") + ",";
                ResAmount += AMOUNTATTRIBUTEDTOCOVERAGEGAP + ",";
            }

            #endregion
            //PATIENTPAYAMOUNT
            string PATIENTPAYAMOUNT = Formatamount(GetFieldResponse(MyArr, "ResponsePricing", "PATIENTPAYAMOUNT", ""), "", false);
            // PATIENTPAYAMOUNT is only a fallback: if no amount above was positive, the pair
            // becomes its qualifier and amount alone. Example: copay 5.00 and coinsurance 2.00
            // give qualifiers q1,q2 and amounts 5.00,2.00 and ignore a patient pay of 7.00; a
            // response with only a patient pay of 7.00 gives its qualifier and 7.00.
            string tmpPatientqual = "";
            if (GlobalData.ClsGeneral.IsNumeric(PATIENTPAYAMOUNT) && Convert.ToDecimal(PATIENTPAYAMOUNT) > 0)
            {
                tmpPatientqual = SearchField(DTRxMaster, "[type]", "OP_Patient_Res_Amt_Qualifier", "Description", "PATIENTPAYAMOUNT", "RecordID", "");
            }

            // Each list loses its trailing comma. Both lists are appended together above, so they
            // hold the same number of entries.
            if (ResQualifier.Length > 0)
                ResQualifier = ResQualifier.Remove(ResQualifier.Length - 1, 1);
            else
            {
                if (tmpPatientqual != "")
                {
                    ResQualifier = tmpPatientqual;
                    ResAmount = PATIENTPAYAMOUNT;
                }
            }
            if (ResAmount.Length > 0)
                ResAmount = ResAmount.Remove(ResAmount.Length - 1, 1);
            else
            {
                if (tmpPatientqual != "")
                {
                    ResQualifier = tmpPatientqual;
                    ResAmount = PATIENTPAYAMOUNT;
                }
            }
            this._ResAmount = ResAmount.Trim();
            this._ResQualifier = ResQualifier.Trim();
        }

        /// <summary>
        /// Builds one RxCob with five RxCobDetail rows from the parsed response and saves it. DUR
        /// reason codes are stored first, as in InsertDurCodes. The coverage type comes from how
        /// many non-rejected, non-reversed COB rows the rx already has, and the payer id is the
        /// plan's BIN. Money fields pass through Formatamount; when the plan's insurer has
        /// OverrideCopayToRetailPrice set, paid amounts are zeroed and the copay becomes a retail
        /// price from a SQL function.
        /// </summary>
        public void COBProcessing(string RxId, string ClaimTransmitID, string PatientInsPlanID, ArrayList arrResp, string IsCOB, ArrayList arrRequest, bool IsDeleteExisting)
        {
            string strdurresponse = "";
            string strdurdata = "";
            strdurresponse = GetFieldResponse(arrResp, "Response_DUR_PPS", "REASONFORSERVICECODE", "");
            if (strdurresponse != "" && strdurresponse != "0")
            {
                for (int i = 0; i < 10; i++)
                {
                    strdurdata = SearchField(DTRxMaster, "[type]", "Reason_For_Service_Code", "TransmitCode", getstring(strdurresponse, i, ","), "RecordID", "");
                    if (strdurdata != "" && strdurdata != "0")
                    {
                        GlobalData.DB.GetData("RXP_InsertDurResponseAutoTrans", "@RxID", RxId, "@DurReasonForServiceCode", strdurdata);
                    }
                }
            }
            TempDt = GlobalData.DB.GetData("Select count(recordid) from rx_cob where  isnull(IsRejected,0) = 0 and isnull(isreversed,0) = 0 and  rxid = '" + RxId + "'");
            // The count is read by column position because the query gives the column no alias.
            totalInsalreadytransmitted = Convert.ToInt32(TempDt.Rows[0][0]);
            covtype = GetCoverageType(totalInsalreadytransmitted);
            objCob = new RxCob();
            objCob.RxID = RxId.ToString();
            objCob.InsurancePlanId = PatientInsPlanID;
            objCob.ClaimTransmitID = ClaimTransmitID;
            objCob.InternalControlNo = GetFieldResponse(arrResp, "ResponseStatus", "INTERNALCONTROLNUMBER", "");
            objCob.IsReversed = "0";
            objCob.OP_Coverage_Type = covtype;
            objCob.OP_Id_Qualifier = "893";
            // PatientInsPlanID goes inside IN (...) as raw text, so it must be a numeric id or a
            // list of ids; a blank value breaks the query, and the exception ends COBProcessing
            // inside InsertCOB's catch.
            TempDt = GlobalData.DB.GetData("select plan_bin,isnull(OverrideCopayToRetailPrice,0) OverrideCopayToRetailPrice  from rx_insurance where recordid in (select convert(bigint, plan_id)  from rx_insuranceplan where recordid in (" + PatientInsPlanID + "))");
            objCob.OP_Id = GlobalData.ClsGeneral.GetDataField(TempDt, "plan_bin", 0);
            objCob.Status = "1";
            objCob.IsClaimAcceptedUpdated = "1";
            objCob.IsCob = IsCOB;
            objCob.CreatedBy = AutoMaticUserID;
            objCob.AuthorizationNo = GetFieldResponse(arrResp, "ResponseStatus", "AUTHORIZATIONNUMBER", "");
            // Class names match by substring, so Pricing fields come from the first parsed object
            // whose type name contains Pricing, which can include ResponsePricing.
            objCob.Fees = Formatamount(GetFieldResponse(arrResp, "Pricing", "DISPENSINGFEEPAID", ""), "", false);
            objCob.Cost = Formatamount(GetFieldResponse(arrResp, "Pricing", "INGREDIENTCOSTPAID", ""), "", false);
            objCob.Copay = Formatamount(GetFieldResponse(arrResp, "ResponsePricing", "PATIENTPAYAMOUNT", ""), "", false);
            objCob.ApprovedByInsAmt = Formatamount(GetFieldResponse(arrResp, "ResponsePricing", "TOTALAMOUNTPAID", ""), "", false);
            objCob.ReimbBasis = GetFieldResponse(arrResp, "ResponsePricing", "BASISOFREIMBURSEMENTDETERMINATION", "");

            // Must run before the detail loop, which reads the _ResQualifier and _ResAmount lists
            // it sets.
            GetResponsibility(arrResp);
            try
            {
                // With the override on, the copay stays 0.00 if the retail-price query returns no
                // row, and a query error after the zeroing keeps the 0.00 values.
                if (GlobalData.ClsGeneral.GetDataField(TempDt, "OverrideCopayToRetailPrice", 0) == "1")
                {
                    objCob.Fees = "0.00";
                    objCob.Cost = "0.00";
                    objCob.Copay = "0.00";
                    objCob.ApprovedByInsAmt = "0.00";
                    System.Data.DataTable dt = HLS.BLL.DB.GetData("select dbo.fn_GetRetailPriceForKare(" + RxId.ToString() + ") Copay");
                    if (dt.Rows.Count > 0)
                    {
                        objCob.Copay = dt.Rows[0]["Copay"].ToString().Trim();
                    }
                }
            }
            catch
            {
            }

            // Row 0 holds the paid amount and the copay, with qualifiers looked up by transmit
            // codes 07 and 06. Rows 1 to 4 take entries 0 to 3 of the responsibility lists, so at
            // most four responsibility amounts are kept. Example: lists q1,q2 and 5.00,2.00 fill
            // rows 1 and 2, and rows 3 and 4 get empty values. Benefit stage, benefit amount and
            // reject code use list entry i for row i.
            objCob.arrCOBDetail = new RxCobDetail[5];
            for (int i = 0; i < 5; i++)
            {
                objCobDetail = new RxCobDetail();
                objCobDetail.RxID = objCob.RxID;

                if (i == 0)
                {
                    objCobDetail.AmtPaidQualifier = SearchField(DTRxMaster, "[type]", "OP_Amt_Paid_Qualifier", "TransmitCode", "07", "RecordID", "");
                    objCobDetail.OPAmountPaid = objCob.ApprovedByInsAmt;
                    objCobDetail.OPResponsibilityAmtQuali = SearchField(DTRxMaster, "[type]", "OP_Patient_Res_Amt_Qualifier", "TransmitCode", "06", "RecordID", "");
                    objCobDetail.OPResponsibilityAmt = objCob.Copay;

                }
                else
                {
                    objCobDetail.OPResponsibilityAmtQuali = getstring(this._ResQualifier, i - 1, ",");
                    objCobDetail.OPResponsibilityAmt = getstring(this._ResAmount, i - 1, ",");

                }
                objCobDetail.BenifitStageQualifier = SearchField(DTRxMaster, "[type]", "Benifit_Stage_Qualifier", "TransmitCode", getstring(GetFieldResponse(arrResp, "ResponsePricing", "BENEFITSTAGEQUALIFIER", ""), i, ","), "RecordID", "");
                objCobDetail.BenifitStageAmt = Formatamount(getstring(GetFieldResponse(arrResp, "ResponsePricing", "BENEFITSTAGEAMOUNT", ""), i, ","), "", false);
                objCobDetail.OPRejectCode = getstring(GetFieldResponse(arrResp, "ResponseStatus", "REJECTCODE", ""), i, ",");
                objCobDetail.Status = "1";
                objCob.arrCOBDetail[i] = objCobDetail;
            }
            if (objCob.arrCOBDetail.Length != 0)
            {
                // Row 0's paid-amount qualifier ends as 898, replacing the value looked up in the
                // loop.
                objCob.arrCOBDetail[0].AmtPaidQualifier = "898";
                objCob.arrCOBDetail[0].OPAmountPaid = objCob.ApprovedByInsAmt;
            }
            ArrayList arrCOB = new ArrayList();
            arrCOB.Add(objCob);
            // SingleClaimTransmissionProcess passes true, so its COB rows go through
            // GlobalData.DB.COBProcess.
            if (IsDeleteExisting)
            {
                GlobalData.DB.COBProcess(AutoMaticUserID, arrCOB, RxId);
            }
            else
            {
                GlobalData.DB.ProcessCOB(AutoMaticUserID, arrCOB, RxId);
            }
        }

        /// <summary>
        /// For rsiwcomm-based sends, kills every running rsiwcomm.exe and retransmits the rx
        /// through TransmitRx after each kill, keeping the last result in RSIRetransmitResult.
        /// Returns true when the scan completes, including when no process was found and the result
        /// stays null. Returns false when a kill fails. For the web transmitters it returns true
        /// without doing anything.
        /// </summary>
        public bool RefreshRSISetting(string Rxid, string autoid, string TableName, string ActiveTransmission, ref bool IsDURRej)
        {
            if (ActiveTransmission.ToLower() == "RelayHealth".ToLower())
                return true;
            else if (ActiveTransmission.ToLower() == "RxLinc".ToLower())
                return true;
            else
            {
                // Cleared first so the caller cannot pick up a result left over from an earlier
                // rx.
                RSIRetransmitResult = null;
                Process[] mylocalByName = Process.GetProcesses();
                try
                {
                    foreach (Process p in mylocalByName)
                    {
                        try
                        {
                            if (p.MainModule.ModuleName.ToLower() == "rsiwcomm.exe")
                            {
                                try
                                {
                                    p.Kill();
                                    // This re-enters SingleClaimTransmissionProcess, which can
                                    // come back here if the resend also fails; each level kills
                                    // only the processes running at that moment.
                                    RSIRetransmitResult = TransmitRx(Rxid, autoid, TableName, ActiveTransmission, ref IsDURRej);
                                }
                                catch (Exception ex)
                                {
                                    GlobalData.Errorlog.WriteError("IxvoNex", "RefreshRSISetting", ex.Message, ex);
                                    return false;
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    GlobalData.Errorlog.WriteError("IxvoNex", "RefreshRSISetting", ex.Message, ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// Inserts a transmission log row with status 1 for the rx and returns the insert's result,
        /// or 0 if the insert threw.
        /// </summary>
        private string AddtoTransmissionQueue(string RxID, string PatientName, string Drug)
        {
            string result;
            try
            {
                objTransmissionLog = new RxTransmission();
                objTransmissionLog.RxID = RxID;
                objTransmissionLog.PatientName = PatientName;
                objTransmissionLog.DrugName = Drug;
                objTransmissionLog.Status = "1";
                objTransmissionLog.CreatedBy = AutoMaticUserID;
                result = GlobalData.DB.Insert_RxTransmission(objTransmissionLog);
            }
            catch (Exception ex)
            {
                GlobalData.Errorlog.WriteError("IxvoNex", "AddtoTransmissionQueue", ex.Message, ex);
                result = "0";
            }
            return result;
        }

    }
}
