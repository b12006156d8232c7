/*
 * Runs one pass of automatic prescription transmission as a console program. It reads the config,
 * then picks a pharmacist record id to act under: a pharmacist who logged in today, or else the
 * entry for today's weekday in the schedule. Next it loads pharmacy location and web transmission
 * settings into GlobalData.GlobalVariables and recalculates due dates in rx_process. Last, it
 * calls ProcessRxRefill.AutomaticTransmission only when AutoTransmit is "1" and a pharmacist id
 * was found. Each outcome goes to Rx_DailyActivityLog, and the globals must be set before the
 * transmission call.
 */
using RxAutoRefill;
using System;
using System.Data;

namespace RxAutoTransmit
{
    class Program
    {
        static void Main(string[] args)
        {
            // Created before the config check but used only in the auto-transmit branch further
            // down.
            ProcessRxRefill RefillProcess = new ProcessRxRefill();
            // Every later step runs only when ConfigReadFile returns true; otherwise the program
            // just writes a text log entry and ends.
            if (GlobalData.ClsConfig.ConfigReadFile() == false)
            {
                GlobalData.Errorlog.TextLog("Missing config file : c:\\advancedrx\\dbconfig.txt");
            }
            else
            {
                // Every Rx_DailyActivityLog insert below uses this value as its LogType.
                GlobalData.GlobalVariables.AutoRefillLog = "AutoTransmitService";

                #region Set Automatic User
                // "0" marks that no pharmacist was found; the checks at the auto-transmit step
                // test for this exact string.
                GlobalData.GlobalVariables.RphRecId = "0";

                // Converting both dates through varchar style 101 (mm/dd/yyyy) drops the time, so
                // a login at 08:15 today matches today. Because of the ORDER BY, the first
                // matching pharmacist by last name is used.
                DataTable RphLogin = GlobalData.DB.GetData("select RecordId,userid,(LastName +','+ FirstName + ' : ' + Rph_Initials) as 'UserName'  from rx_user where usertype = 2 and status = 1 and  convert(datetime,convert(varchar(20),lastlogin,101))=convert(datetime,convert(varchar(20),getdate(),101))   and UserID not in ('Admin','AUTO') order by LastName asc");
                if (RphLogin.Rows.Count > 0)
                {
                    GlobalData.GlobalVariables.RphRecId = RphLogin.Rows[0]["RecordId"].ToString().Trim();
                }
                else
                {
                    // Used only when nobody qualifying logged in today.
                    DataTable dt = GlobalData.DB.GetData("select * from Rx_RphSchedule");
                    // If the schedule table is empty, RphRecId stays "0", and the "RPH Schedule is
                    // not set" entry is logged later.
                    if (dt.Rows.Count > 0)
                    {
                        // Matches the Days column against the English weekday name, for example
                        // "Tuesday".
                        DataRow[] dr = dt.Select(" Days='" + DateTime.Now.DayOfWeek.ToString().Trim() + "'");
                        if (dr.Length > 0)
                        {
                            GlobalData.GlobalVariables.RphRecId = dr[0]["RphID"].ToString().Trim();
                        }
                        else
                        {
                            // When the schedule has rows but none for today, the run logs this,
                            // starts "ShutDown -r" (a Windows restart) and returns before any
                            // settings are loaded or anything is transmitted.
                            GlobalData.DB.GetData("insert into Rx_DailyActivityLog(LogType,Description) values('" + GlobalData.GlobalVariables.AutoRefillLog + "','Running of Auto Transmit Service is Not Allowed for " + DateTime.Now.DayOfWeek.ToString().Trim() + " in Setting')");
                            System.Diagnostics.Process.Start("ShutDown", "-r");
                            return;
                        }
                    }

                }
                #endregion

                // Any exception while loading location settings is swallowed, and the run goes on
                // with whatever globals were set by then.
                try
                {
                    #region LocationSetting 
                    // Only the first row among pharmacies whose status is not 2 is used.
                    DataTable dttemp = GlobalData.DB.GetData("select  isnull(IsLockAdvrx,0) IsLockAdvrx,p.RecordID,[Name] PharmacyName,p.NPI phnpi , p.Address phaddress,isnull(m.description,'') state,isnull(m.Code,'') phstate,isnull(p.city,'') phcity ,EzMarFacilityID,p.Name,zip,(p.Address + ' , ' + p.City + '  , ' + isnull(m.Code,'') + '-' + P.Zip) as Address,p.Phone PhPhone,p.Fax PhFax ,p.NCPDP,'Ph #  '+dbo.FormatPhoneNumber(p.Phone)+'   Fax #  '+dbo.FormatPhoneNumber(p.Fax) as 'Phone' from rx_pharmacy p left join rx_master m on m.recordid = p.state where p.status != 2");
                    if (dttemp.Rows.Count > 0)
                    {
                        GlobalData.GlobalVariables.PharmacyRID = dttemp.Rows[0]["RecordID"].ToString();
                        GlobalData.GlobalVariables.PHNPI = dttemp.Rows[0]["phnpi"].ToString();
                        GlobalData.GlobalVariables.PharmacyName = dttemp.Rows[0]["Name"].ToString().ToUpper();
                        GlobalData.GlobalVariables.PharmacyCode = dttemp.Rows[0]["EzMarFacilityID"].ToString();
                        // Collapses runs of two to five CRLFs into one, replaces double spaces
                        // with one and trims. For example, "12 Main St\r\n\r\n , Town" becomes "12
                        // Main St\r\n , Town".
                        GlobalData.GlobalVariables.PharmacyAddress = dttemp.Rows[0]["Address"].ToString().Replace("\r\n\r\n\r\n\r\n\r\n", "\r\n").Replace("\r\n\r\n\r\n\r\n", "\r\n")
                           .Replace("\r\n\r\n\r\n", "\r\n").Replace("\r\n\r\n", "\r\n").Replace("  ", " ").Trim();
                        GlobalData.GlobalVariables.PharmacyNCPDP = dttemp.Rows[0]["NCPDP"].ToString();
                        GlobalData.GlobalVariables.PharmacyPhone = dttemp.Rows[0]["Phone"].ToString();
                        GlobalData.GlobalVariables.PhPhone = dttemp.Rows[0]["PhPhone"].ToString();
                        GlobalData.GlobalVariables.PhFax = dttemp.Rows[0]["PhFax"].ToString();
                        GlobalData.GlobalVariables.PhZip = dttemp.Rows[0]["zip"].ToString();
                        GlobalData.GlobalVariables.PhState = dttemp.Rows[0]["PhState"].ToString();
                        GlobalData.GlobalVariables.PhStateName = dttemp.Rows[0]["state"].ToString();
                        GlobalData.GlobalVariables.PhCity = dttemp.Rows[0]["PhCity"].ToString();
                        GlobalData.GlobalVariables.PhAddress = dttemp.Rows[0]["PhAddress"].ToString().Replace("\r\n\r\n\r\n\r\n\r\n", "\r\n").Replace("\r\n\r\n\r\n\r\n", "\r\n")
                            .Replace("\r\n\r\n\r\n", "\r\n").Replace("\r\n\r\n", "\r\n").Replace("  ", " ").Trim();
                    }

                    try
                    {
                        // Defaults are set first, so they remain if the query returns no rows or
                        // throws, because the catch below swallows the error.
                        GlobalData.GlobalVariables.IsWebTransmission = false;
                        GlobalData.GlobalVariables.RelayHealthUrl = "https://www.claims-gateway.example/eClaimRequest.aspx";
                        DataTable dwebtr = GlobalData.DB.GetData("select IsWebTransmission,RelayHealthUrl from rx_pharmacy where status != 2");
                        if (dwebtr.Rows.Count > 0)
                        {
                            // Only the exact text "1" turns web transmission on; any other value
                            // leaves it false.
                            if (dwebtr.Rows[0]["IsWebTransmission"].ToString().Trim() == "1")
                                GlobalData.GlobalVariables.IsWebTransmission = true;
                            // Whenever a row exists, the stored value replaces the default, even
                            // when that value is blank.
                            GlobalData.GlobalVariables.RelayHealthUrl = dwebtr.Rows[0]["RelayHealthUrl"].ToString().Trim();
                        }
                    }
                    catch
                    {
                    }
                    #endregion LocationSetting
                }
                catch
                {
                }


                #region DueDate Change
                // Runs on every launch, whatever the AutoTransmit setting. It sets due_date to
                // fill_date plus [days] wherever the date parts differ; for example, a fill on
                // 03/01 with 30 days gives 03/31.
                GlobalData.DB.GetData("update rx_process set due_date = convert(varchar(50),dateadd( day,[days],fill_date),101) where convert(varchar(50),due_date,101)!= convert(varchar(50),dateadd( day,[days],fill_date),101)");
                #endregion DueDate Change 

                #region Check Auto Transmit Option
                // The isnull wrappers make missing flags read as 0 and missing text read as an
                // empty string, so the string comparisons below still work.
                DataTable dtschedule = GlobalData.DB.GetData("Select  isnull(IsAutoFaxRefReq,0) IsAutoFaxRefReq ,isnull(IsAutoSureScriptRefReq,0) IsAutoSureScriptRefReq , isnull(AutoRefill,0) AutoRefill,isnull(AutoTransmit,0) AutoTransmit,isnull(AutoRefillUserID,0) AutoRefillUserID, RSIFilePath,RSISetting , isnull(FaxSetting,0) as 'FaxSetting',isnull(ActiveTransmission,'') ActiveTransmission, isnull(RelayHealthConfigURL,'') RelayHealthConfigURL, isnull(RelayHealthConfigSetting,'') RelayHealthConfigSetting from RX_Miscellaneous");
                if (dtschedule.Rows.Count > 0)
                {
                    // Both a "1" setting and a found pharmacist are required before transmitting.
                    if (dtschedule.Rows[0]["AutoTransmit"].ToString() == "1" && GlobalData.GlobalVariables.RphRecId != "0")
                    {
                        try
                        {
                            Console.WriteLine(" Rx# AutoTransmission Started on " + DateTime.Now + "....Please Do not Close Window");
                            GlobalData.DB.GetData("insert into Rx_DailyActivityLog(LogType,Description) values('" + GlobalData.GlobalVariables.AutoRefillLog + "','Auto Transmission Started')");
                            // RSISetting is upper-cased before the replace, so a literal "\r\n"
                            // typed in the column, now "\R\N", becomes a real newline.
                            RefillProcess.AutomaticTransmission(GlobalData.GlobalVariables.RphRecId, dtschedule.Rows[0]["RSIFilePath"].ToString(), dtschedule.Rows[0]["RSISetting"].ToString().ToUpper().Trim().Replace("\\R\\N", Environment.NewLine), dtschedule.Rows[0]["ActiveTransmission"].ToString().Trim());
                            GlobalData.DB.GetData("insert into Rx_DailyActivityLog(LogType,Description) values('" + GlobalData.GlobalVariables.AutoRefillLog + "','Auto Transmission End')");
                            Console.WriteLine("Rx# AutoTransmission Ended on " + DateTime.Now + "....Please Do not Close Window");
                            Console.WriteLine("");
                            Console.WriteLine("");
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Rx# AutoTransmission Error Occured on " + DateTime.Now + ": " + ex.Message);
                            // On an exception, the "Auto Transmission End" log entry is skipped
                            // and the error is logged instead.
                            GlobalData.Errorlog.WriteError("ProcessRxRefill", "AutomaticTransmission", ex.Message, ex);
                        }
                    }
                    else if (dtschedule.Rows[0]["AutoTransmit"].ToString() != "1")
                    {
                        // This branch is checked first, so when both conditions fail only the
                        // disabled-setting message is logged.
                        GlobalData.DB.GetData("insert into Rx_DailyActivityLog(LogType,Description) values('" + GlobalData.GlobalVariables.AutoRefillLog + "','Auto Transmit is not allowed in setting')");
                    }
                    else if (GlobalData.GlobalVariables.RphRecId == "0")
                    {
                        // Reached only when AutoTransmit is "1" and neither today's logins nor the
                        // schedule gave a pharmacist.
                        GlobalData.DB.GetData("insert into Rx_DailyActivityLog(LogType,Description) values('" + GlobalData.GlobalVariables.AutoRefillLog + "','RPH Schedule is not set for Running of Auto Transmit')");
                    }

                }
                #endregion Check Auto Transmit Option
            }
        }
    }
}
