/*
 * Holds application-wide state in static members of GlobalVariables, so every form or service in
 * the process reads and writes the same values: pharmacy details, the keys of the current patient,
 * prescriber, drug and insurance, printer names, refresh and mode flags, and cached DataTables.
 * Most members are properties over a backing field, and many of those backing fields are public
 * too, so writing either one changes the same value. Two helpers, GetDataField and
 * SearchDataField, read one trimmed value from a table, either by row index or through a
 * single-column filter. Nothing here resets or locks any value, so each stays as last written
 * until a caller overwrites it. The enums after the class name stored codes, some numbered by
 * position, some explicitly and some as bit values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace GlobalData
{
    /// <summary>
    /// Every member is static, so the class is never instantiated for its state; one copy of each
    /// value exists per application domain.
    /// </summary>
    public class GlobalVariables
    {
        #region---Properties---
        public static string AutoRefillLog = "AutoRefillService";
        /// <summary>
        /// Fields declared without an initializer, such as this one and the pharmacy fields below,
        /// start as null rather than empty, so callers that call string methods on them must check
        /// for null before the value is assigned.
        /// </summary>
        public static string PHNPI;
        /// <summary>
        /// The bool flags in this block start false and are only ever changed by callers; nothing
        /// in this class clears them after use.
        /// </summary>
        public static bool SureScriptNotifyShown = false;
        public static bool IsWebTransmission = false;
        public static string RelayHealthUrl = "";
        public static bool IsAddButton = false;
        /// <summary>
        /// The four refresh flags have no reader or writer here; they carry a signal between
        /// whichever code sets them and whichever code reads them.
        /// </summary>
        public static bool IsDrugToRefresh = false;
        public static bool IsPatientToRefresh = false;
        public static bool IsPrescriberToRefresh = false;
        public static bool IsInsuranceToRefresh = false;
        /// <summary>
        /// These pharmacy strings are separate fields from the PharmacyName, PharmacyCode and
        /// PharmacyRID properties further down, so setting one does not fill the others.
        /// </summary>
        public static string PharmacyAddress;
        public static string PharmacyPhone;
        public static string PharmacyNCPDP;
        public static string PhPhone;
        public static string PhFax;
        public static string PhCity;
        public static string PhState;
        public static string PhStateName;
        public static string PhZip;
        public static string PhAddress;
        public static string SelectAllRecords = "";

        private static string _PharmacyInfo;
        /// <summary>
        /// The setter passes the value straight through, so null is stored as given.
        /// </summary>
        public static string PharmacyInfo
        {
            get { return GlobalVariables._PharmacyInfo; }
            set { GlobalVariables._PharmacyInfo = value; }
        }

        private static string _StateName;
        /// <summary>
        /// Reads and writes the private _StateName field; PhStateName above is a different field
        /// and is not kept in step with this one.
        /// </summary>
        public static string SateName
        {
            get { return GlobalVariables._StateName; }
            set { GlobalVariables._StateName = value; }
        }

        /// <summary>
        /// Initialised once, when the class is first touched, to the full date and time at that
        /// moment; the field is public, so assigning it directly has the same effect as the setter.
        /// </summary>
        public static DateTime _CurrentDate = DateTime.Now;
        public static DateTime CurrentDate
        {
            get
            {
                // The date part comes from the stored value and the time part from the live clock,
                // so the result keeps moving within the day that was stored. For example, if the
                // stored value is some day at 09:00:00 and the clock reads 14:30:05, the getter
                // returns that stored day at 14:30:05. Milliseconds are dropped, and the DateTime
                // constructor used here gives the result an Unspecified Kind.
                return new DateTime(_CurrentDate.Year, _CurrentDate.Month,
               _CurrentDate.Day, DateTime.Now.Hour, DateTime.Now.Minute,
               DateTime.Now.Second);
            }
            // Only the date part of the assigned value is used by the getter; any time of day
            // passed in is ignored on read.
            set { _CurrentDate = value; }
        }

        /// <summary>
        /// Static field initializers run in the order they appear, so this copy takes the startup
        /// value of _CurrentDate. After that the two fields are independent, and setting
        /// CurrentDate does not change CurrentDateTime.
        /// </summary>
        public static DateTime _CurrentDateTime = _CurrentDate;
        public static DateTime CurrentDateTime
        {
            get
            {
                // Uses the same day-from-field, time-from-clock rule as CurrentDate, but with its
                // own stored day.
                return new DateTime(_CurrentDateTime.Year, _CurrentDateTime.Month,
               _CurrentDateTime.Day, DateTime.Now.Hour, DateTime.Now.Minute,
               DateTime.Now.Second);
            }
            set { _CurrentDateTime = value; }
        }
        #endregion

        #region---Dispense Status For Transfer---
        private static long _iRecord;
        /// <summary>
        /// Starts at 0 until a caller sets it.
        /// </summary>
        public static long iRecord
        {
            get { return GlobalVariables._iRecord; }
            set { GlobalVariables._iRecord = value; }
        }

        public static string RxID;
        private static bool _IsBackup;

        public static bool IsBackup
        {
            get { return GlobalVariables._IsBackup; }
            set { GlobalVariables._IsBackup = value; }
        }

        /// <summary>
        /// The two transfer flags are plain stored booleans; the checkbox behaviour in their
        /// summaries lives in whichever caller sets them, not here.
        /// </summary>
        private static bool _RXAddNewRecordFlag;
        /// <summary>
        /// Set flag inside transfer checkbox click event to call add details from transfer from
        /// </summary>
        public static bool RXAddNewRecordFlag
        {
            get { return GlobalVariables._RXAddNewRecordFlag; }
            set { GlobalVariables._RXAddNewRecordFlag = value; }
        }

        private static bool _RXAddTransferInfoFlag = false;
        /// <summary>
        /// Set flag inside transfer checkbox click event to call add details from transfer from
        /// </summary>
        public static bool RXAddTransferInfoFlag
        {
            get { return GlobalVariables._RXAddTransferInfoFlag; }
            set { GlobalVariables._RXAddTransferInfoFlag = value; }
        }


        /// <summary>
        /// TransferId and TransferRxId start as empty strings, while Rph, TransferOneorMore and the
        /// pharmacy properties below start as null.
        /// </summary>
        private static string _TransferId = "";
        public static string TransferId
        {
            get { return GlobalVariables._TransferId; }
            set { GlobalVariables._TransferId = value; }
        }


        private static string _TransferRxId = "";
        public static string TransferRxId
        {
            get { return GlobalVariables._TransferRxId; }
            set { GlobalVariables._TransferRxId = value; }
        }

        private static string _Rph;
        public static string Rph
        {
            get { return GlobalVariables._Rph; }
            set { GlobalVariables._Rph = value; }
        }

        private static string _TransferOneorMore;
        /// <summary>
        /// Stored as a string, not as the TransferOneorMoreStatus or TransferRefills enums, so
        /// nothing here limits it to One or More.
        /// </summary>
        public static string TransferOneorMore
        {
            get { return GlobalVariables._TransferOneorMore; }
            set { GlobalVariables._TransferOneorMore = value; }
        }

        private static string _PharmacyRID;
        public static string PharmacyRID
        {
            get { return GlobalVariables._PharmacyRID; }
            set { GlobalVariables._PharmacyRID = value; }
        }

        private static string _PharmacyName;
        public static string PharmacyName
        {
            get { return GlobalVariables._PharmacyName; }
            set { GlobalVariables._PharmacyName = value; }
        }

        private static string _PharmacyCode;
        public static string PharmacyCode
        {
            get { return GlobalVariables._PharmacyCode; }
            set { GlobalVariables._PharmacyCode = value; }
        }

        private static bool _FlagOpenLoginFromAdminSetup = false;
        public static bool FlagOpenLoginFromAdminSetup
        {
            get { return GlobalVariables._FlagOpenLoginFromAdminSetup; }
            set { GlobalVariables._FlagOpenLoginFromAdminSetup = value; }
        }

        private static string _TechId;
        public static string TechId
        {
            get { return GlobalVariables._TechId; }
            set { GlobalVariables._TechId = value; }
        }

        private static string _TechName;
        public static string TechName
        {
            get { return GlobalVariables._TechName; }
            set { GlobalVariables._TechName = value; }
        }

        /// <summary>
        /// Although the name reads like a flag, this is a DateTime; until it is assigned it holds
        /// default(DateTime), which is DateTime.MinValue.
        /// </summary>
        public static DateTime IsRxInactive;
        #endregion

        #region---ProfileWorkstatus---
        /// <summary>
        /// This is a string, not the ProfileWorkStatus enum declared below, so nothing here
        /// restricts it to that enum's names.
        /// </summary>
        private static string _Profileworkstatus = string.Empty;
        /// <summary>
        /// Set the static property
        /// </summary>
        ///
        public static string Profileworkstatus
        {
            get { return GlobalVariables._Profileworkstatus; }
            set { GlobalVariables._Profileworkstatus = value; }
        }
        #endregion

        /// <summary>
        /// The backing field is public, so code can bypass RphRecId and write _RphRecId directly;
        /// both paths store the same value.
        /// </summary>
        public static string _RphRecId;
        public static string RphRecId
        {
            get { return GlobalVariables._RphRecId; }
            set { GlobalVariables._RphRecId = value; }
        }

        /// <summary>
        /// Defaults to 0, which is also the index of the first grid row, so a zero value alone does
        /// not show whether a row was ever chosen.
        /// </summary>
        public static int _GrdRowIndex;
        public static int GrdRowIndex
        {
            get { return GlobalVariables._GrdRowIndex; }
            set { GlobalVariables._GrdRowIndex = value; }
        }

        public static string DefaultPrinterTray;
        public static string LabelPrinterTray;
        public static string MarPrinterTray;
        public static bool IsDisStatusChange = false;
        public static bool Isdeptadded = false;
        public static bool IsOneClickAdded = false;
        public static bool IsOpenedFromRx = false;
        public static bool IsInsPlanOpenedFromRx = false;

        #region---PQC Printer---
        /// <summary>
        /// The printer and port names in this region start as null and are only filled by callers;
        /// they are stored as plain strings with no check that the device exists.
        /// </summary>
        public static string _DefaultPrinter;
        public static string DefaultPrinter
        {
            get { return GlobalVariables._DefaultPrinter; }
            set { GlobalVariables._DefaultPrinter = value; }
        }

        public static string _FaxMachine;
        public static string FaxMachine
        {
            get { return GlobalVariables._FaxMachine; }
            set { GlobalVariables._FaxMachine = value; }
        }

        public static string _RxLabelPrinter;
        public static string RxLabelPrinter
        {
            get { return GlobalVariables._RxLabelPrinter; }
            set { GlobalVariables._RxLabelPrinter = value; }
        }

        public static string _POSPrinter;
        public static string POSPrinter
        {
            get { return GlobalVariables._POSPrinter; }
            set { GlobalVariables._POSPrinter = value; }
        }

        public static string _RxMARPrinter;
        public static string RxMARPrinter
        {
            get { return GlobalVariables._RxMARPrinter; }
            set { GlobalVariables._RxMARPrinter = value; }
        }

        public static string _LineDisplayPort;
        public static string LineDisplayPort
        {
            get { return GlobalVariables._LineDisplayPort; }
            set { GlobalVariables._LineDisplayPort = value; }
        }
        
        #endregion 

        #region---Common fields---

        /// <summary>
        /// From here to the end of the region the backing fields start as empty strings, so an
        /// unset key reads as "" rather than null.
        /// </summary>
        public static string _NHName = "";
        public static string NHName
        {
            get { return GlobalVariables._NHName; }
            set { GlobalVariables._NHName = value; }
        }

        /// <summary>
        /// Nullable, so null means no due date has been set; it is the only nullable date in the
        /// class.
        /// </summary>
        public static DateTime? _due_date;
        public static DateTime? due_date
        {
            get { return GlobalVariables._due_date; }
            set { GlobalVariables._due_date = value; }
        }

        public static string _FamilyID = "";
        public static string FamilyID
        {
            get { return GlobalVariables._FamilyID; }
            set { GlobalVariables._FamilyID = value; }
        }

        public static string _PageName = "";
        public static string PageName
        {
            get { return GlobalVariables._PageName; }
            set { GlobalVariables._PageName = value; }
        }

        public static string _FamilyMemberRID = "";
        public static string FamilyMemberRID
        {
            get { return GlobalVariables._FamilyMemberRID; }
            set { GlobalVariables._FamilyMemberRID = value; }
        }

        /// <summary>
        /// WarningCode1, WarningCode11, WarningCode2 and WarningCode3 are four independent values;
        /// WarningCode11 is not tied to WarningCode1 by any code here.
        /// </summary>
        public static string _WarningCode1 = "";
        public static string WarningCode1
        {
            get { return GlobalVariables._WarningCode1; }
            set { GlobalVariables._WarningCode1 = value; }
        }

        public static string _WarningCode11 = "";
        public static string WarningCode11
        {
            get { return GlobalVariables._WarningCode11; }
            set { GlobalVariables._WarningCode11 = value; }
        }

        public static string _WarningCode2 = "";
        public static string WarningCode2
        {
            get { return GlobalVariables._WarningCode2; }
            set { GlobalVariables._WarningCode2 = value; }
        }

        public static string _WarningCode3 = "";
        public static string WarningCode3
        {
            get { return GlobalVariables._WarningCode3; }
            set { GlobalVariables._WarningCode3 = value; }
        }

        public static string _SignCode1 = "";
        public static string SignCode1
        {
            get { return GlobalVariables._SignCode1; }
            set { GlobalVariables._SignCode1 = value; }
        }

        public static string _NursingHomeId = "";
        public static string NursingHomeId
        {
            get { return GlobalVariables._NursingHomeId; }
            set { GlobalVariables._NursingHomeId = value; }
        }

        public static string _SignCode2 = "";
        public static string SignCode2
        {
            get { return GlobalVariables._SignCode2; }
            set { GlobalVariables._SignCode2 = value; }
        }

        public static string _SignCode3 = "";
        public static string SignCode3
        {
            get { return GlobalVariables._SignCode3; }
            set { GlobalVariables._SignCode3 = value; }
        }

        public static string _DigCode1 = "";
        public static string DigCode1
        {
            get { return GlobalVariables._DigCode1; }
            set { GlobalVariables._DigCode1 = value; }
        }

        public static string _DigCode2 = "";
        public static string DigCode2
        {
            get { return GlobalVariables._DigCode2; }
            set { GlobalVariables._DigCode2 = value; }
        }

        public static string _DigCode3 = "";
        public static string DigCode3
        {
            get { return GlobalVariables._DigCode3; }
            set { GlobalVariables._DigCode3 = value; }
        }

        /// <summary>
        /// PatientRID, PrescriberRID and DrugRID each have a separately stored _2 field below;
        /// setting one does not change the other.
        /// </summary>
        public static string _PatientRID = "";
        public static string PatientRID
        {
            get { return GlobalVariables._PatientRID; }
            set { GlobalVariables._PatientRID = value; }
        }

        public static string _PatientName = "";
        public static string PatientName
        {
            get { return GlobalVariables._PatientName; }
            set { GlobalVariables._PatientName = value; }
        }

        public static string _PatientRxID = "";
        public static string PatientRxID
        {
            get { return GlobalVariables._PatientRxID; }
            set { GlobalVariables._PatientRxID = value; }
        }

        public static string _PrescriberRID = "";
        public static string PrescriberRID
        {
            get { return GlobalVariables._PrescriberRID; }
            set { GlobalVariables._PrescriberRID = value; }
        }

        public static string _RefPrescriberRID = "";
        public static string RefPrescriberRID
        {
            get { return GlobalVariables._RefPrescriberRID; }
            set { GlobalVariables._RefPrescriberRID = value; }
        }

        /// <summary>
        /// Unlike the property-backed keys above, these fields have no initializer and so start as
        /// null.
        /// </summary>
        public static string PrescriberRID_2;
        public static string PatientRID_2;
        public static string DrugRID_2;
        public static string InsPlanRID;
        public static string Prescriber_Name;
        public static string Patient_Name;
        public static string Drug_Name;
        public static string LastPatientSaved;
        public static string Sig_2;
        public static bool IsScannedSaved;

        /// <summary>
        /// The boolean flags around here start false and stay as set until a caller changes them.
        /// </summary>
        public static bool IsDrugImported = false;

        public static string _DrugRID = "";
        public static string DrugRID
        {
            get { return GlobalVariables._DrugRID; }
            set { GlobalVariables._DrugRID = value; }
        }

        /// <summary>
        /// Private backing field, so VendorID and DriverID can only be changed through their
        /// properties, unlike the public backing fields around them.
        /// </summary>
        private static string _VendorID = "";
        public static string VendorID
        {
            get { return GlobalVariables._VendorID; }
            set { GlobalVariables._VendorID = value; }
        }

        private static string _DriverID = "";
        public static string DriverID
        {
            get { return GlobalVariables._DriverID; }
            set { GlobalVariables._DriverID = value; }
        }
        
        public static string _InsuranceRID = "";
        public static string InsuranceRID
        {
            get { return GlobalVariables._InsuranceRID; }
            set { GlobalVariables._InsuranceRID = value; }
        }

        public static string _InsurancePlanRID = "";
        public static string InsurancePlanRID
        {
            get { return GlobalVariables._InsurancePlanRID; }
            set { GlobalVariables._InsurancePlanRID = value; }
        }

        #endregion 

        #region---RX Sting Parsing---
        /// <summary>
        /// The parsed Rx values in this region start empty and keep the last parse until
        /// overwritten, so a new parse that fills only some of them leaves older values in the
        /// rest.
        /// </summary>
        public static string _RxNo = "";
        public static string RxNo
        {
            get { return GlobalVariables._RxNo; }
            set { GlobalVariables._RxNo = value; }
        }

        public static string _FacilityCode = "";
        public static string FacilityCode
        {
            get { return GlobalVariables._FacilityCode; }
            set { GlobalVariables._FacilityCode = value; }
        }

        public static string _eZmarFacilityCode = "";
        public static string eZmarFacilityCode
        {
            get { return GlobalVariables._eZmarFacilityCode; }
            set { GlobalVariables._eZmarFacilityCode = value; }
        }

        public static string _eZmarPatientId = "";
        public static string eZmarPatientId
        {
            get { return GlobalVariables._eZmarPatientId; }
            set { GlobalVariables._eZmarPatientId = value; }
        }
        #endregion 

        #region---Refill Rx string parsing---
        /// <summary>
        /// RefillRxNo and CheckedRx are stored separately from RxNo above; none of them updates
        /// another.
        /// </summary>
        public static string _RefillRxNo = "";
        public static string RefillRxNo
        {
            get { return GlobalVariables._RefillRxNo; }
            set { GlobalVariables._RefillRxNo = value; }
        }

        public static string _CheckedRx = "";
        public static string CheckedRx
        {
            get { return GlobalVariables._CheckedRx; }
            set { GlobalVariables._CheckedRx = value; }
        }
        #endregion 

        #region---Intigration ing flags---
        /// <summary>
        /// The integration flags start false; each is a property over a public field, so either can
        /// be used to set it.
        /// </summary>
        public static bool _IntigrationFlagForEducationMsg = false;
        public static bool IntigrationFlagForEducationMsg
        {
            get { return GlobalVariables._IntigrationFlagForEducationMsg; }
            set { GlobalVariables._IntigrationFlagForEducationMsg = value; }
        }

        public static bool ControlRemoved = false;

        public static bool _IntigrationFlagForCompDetails = false;
        public static bool IntigrationFlagForCompDetails
        {
            get { return GlobalVariables._IntigrationFlagForCompDetails; }
            set { GlobalVariables._IntigrationFlagForCompDetails = value; }
        }

        public static bool _IntigrationFlagForRefill = false;
        public static bool IntigrationFlagForRefill
        {
            get { return GlobalVariables._IntigrationFlagForRefill; }
            set { GlobalVariables._IntigrationFlagForRefill = value; }
        }

        public static bool InsPlanEdit = false;

        /// <summary>
        /// PMPDay is kept as a string, so any numeric use needs parsing by the caller.
        /// </summary>
        public static string PMPSystem = "";
        public static string PMPDay = "";
        #endregion 

        /// <summary>
        /// DtRxCachedData and IsRxDataLoaded are separate members; nothing here sets the flag when
        /// the table is assigned, so callers must keep the two consistent.
        /// </summary>
        public static DataTable DtRxCachedData;
        public static bool IsRxDataLoaded = false;

        #region---Records Properties---
        /// <summary>
        /// These tables are null until a caller loads them; each holds a shared reference, so rows
        /// changed through one reader are seen by every other reader of the same field.
        /// </summary>
        public static DataTable DtRxData;

        //Records loaded in demand
        public static DataTable DtDrugWithNDCWithQTY;
        /// <summary>
        /// The active and inactive NDC tables are separate fields with no link between them in this
        /// class.
        /// </summary>
        public static DataTable DtDrugWithNDC;
        public static DataTable DtDrugWithNDC_Inactive;
        
        public static DataTable DtPresciber;
        public static DataTable DtPatientFamily;
        public static DataTable DtPatient;
        public static DataTable DtSearchPatient;
        public static DataTable DtInsplan;
        #endregion 

        #region---Join Data Table Applicable--
        
        /// <summary>
        /// Function to get the value from a field in the datatable.
        /// </summary>
        /// <param name="Dt">DataTable on which the function has to be applied.</param>
        /// <param name="Field">Field name whose value is to be fetched.</param>
        /// <param name="rowindex">Row index where the value is to be fetched.</param>
        /// <returns>
        ///     A string variable containing the value of the field mentioned in the function.
        ///     ALERT: If value is not found, String.Empty is returned.
        /// </returns>
        /// 
        public static string GetDataField(DataTable Dt, string Field, int rowindex)
        {
            // A null table or one with no rows returns an empty string without looking at rowindex
            // or Field.
            if (Dt != null && Dt.Rows.Count > 0)
            {
                // The DataRow indexer returns DBNull.Value for a database null, and DBNull's
                // ToString is empty, so such a cell also comes back as "". A rowindex past the
                // last row or a Field that is not a column makes the indexer throw rather than
                // return empty. Any other value is converted with ToString and trimmed, so " 12 "
                // becomes "12".
                return Dt.Rows[rowindex][Field] == null ?
                       string.Empty :
                       Dt.Rows[rowindex][Field].ToString().Trim();
            }
            else
                return string.Empty;
        }
        /// <summary>
        /// Function to get the value from a field in the datatable.
        /// </summary>
        /// <param name="Dt">DataTable on which the function has to be applied.</param>
        /// <param name="FieldFor">Field name that is to be filtered.</param>
        /// <param name="FValue">Value for the filter field.</param>
        /// <param name="FSearch">Field name whose value is to be searched.</param>
        /// <returns>A string variable containing the value of the field mentioned in the function.</returns>
        /// ALERT: If value is not found, String.Empty is returned.
        public static string SearchDataField(DataTable Dt, string FieldFor, string FValue, string FSearch, string DefaultValue)
        {
            if (Dt != null && Dt.Rows.Count > 0)
            {
                DataRow[] d;
                // FieldFor.GetType() is always System.String, so this asks whether the filter
                // column holds strings. FieldFor must name an existing column, because Columns
                // returns null for an unknown name and reading DataType then throws. For a string
                // column, the value is quoted with apostrophes doubled, so FValue O'Brien gives
                // the filter Name='O''Brien', and a null FValue becomes ''. For any other column
                // type the value is inserted unquoted, so FValue 42 gives RID=42, and a blank or
                // whitespace FValue skips the search and ends in DefaultValue.
                if (Dt.Columns[FieldFor].DataType.Equals(FieldFor.GetType()))
                    d = Dt.Select(FieldFor + "='" + (FValue ?? string.Empty).Replace("'", "''") + "'");
                else
                    d = string.IsNullOrWhiteSpace(FValue) ? null : Dt.Select(FieldFor + "=" + FValue);


                // Only the first matching row is read, even if Select finds several; FSearch must
                // be a column of the table or the indexer throws.
                if (d != null && d.Length != 0)
                {
                    // A database null in the cell comes back as DefaultValue.
                    return d[0][FSearch] == DBNull.Value ? DefaultValue :
                           d[0][FSearch].ToString().Trim();
                }
                else
                {
                    // No match, and the skipped search for a blank non-string value, both return
                    // the caller's DefaultValue instead of an empty string.
                    return DefaultValue;
                }
            }
            else
                return DefaultValue;
        }

        #endregion 

        #region---HardDisk Id Reading---
        /// <summary>
        /// These identification strings start empty and stay empty unless a caller fills them.
        /// </summary>
        public static string harddiskid = "";
        public static string ApplicationUniqueID = "";
        public static string ComputerName = "";
        #endregion 

        #region---TxType---

        /// <summary>
        /// Nested in GlobalVariables, so it is written GlobalVariables.TransferRefills; it is a
        /// different type from the top-level TransferOneorMoreStatus with the same members, and
        /// moving between the two needs a cast.
        /// </summary>
        public enum TransferRefills
        {
            One, More
        }
        #endregion

        #region---Properties---
        /// <summary>
        /// The path properties in this region are plain strings; nothing here checks that a folder
        /// exists or ends with a separator.
        /// </summary>
        public static string _SaveScanRxPath = "";

        public static string SaveScanRxPath
        {
            get { return GlobalVariables._SaveScanRxPath; }
            set { GlobalVariables._SaveScanRxPath = value; }
        }

        public static string _BarcodededRxPath = "";
        public static string BarcodededRxPath
        {
            get { return GlobalVariables._BarcodededRxPath; }
            set { GlobalVariables._BarcodededRxPath = value; }
        }

        public static string _DrugImagePath = "";
        public static string DrugImagePath
        {
            get { return GlobalVariables._DrugImagePath; }
            set { GlobalVariables._DrugImagePath = value; }
        }

        public static string _EnterP = "";
        public static string EnterP
        {
            get { return GlobalVariables._EnterP; }
            set { GlobalVariables._EnterP = value; }
        }

        public static string _EnterPrescriber = "";
        public static string EnterPrescriber
        {
            get { return GlobalVariables._EnterPrescriber; }
            set { GlobalVariables._EnterPrescriber = value; }
        }

        public static string _EnterDrug = "";
        public static string EnterDrug
        {
            get { return GlobalVariables._EnterDrug; }
            set { GlobalVariables._EnterDrug = value; }
        }

        /// <summary>
        /// These flags and strings start false or empty and are filled by callers; the two web
        /// service values are held as ordinary strings for as long as the process runs.
        /// </summary>
        public static bool IsNursingHomeActive = false;
        public static bool IsSureScriptActive = false;
        public static bool IsNursingHoneElectronicMAR = false;
        public static string GARLADORWebServiceUsername = "";
        public static string GARLADORWebServicePassword = "";
        #endregion 

        #region---Enum---
        /// <summary>
        /// Numbers are explicit from 0 to 15, so each tag keeps its value if members are reordered;
        /// casting an int such as 12 gives Drug.
        /// </summary>
        public enum GridTag : int
        {
            Patient = 0,
            Family = 1,
            Insurance = 2,
            Insuranceplan = 3,
            WarningCode1 = 4,
            WarningCode2 = 5,
            WarningCode3 = 6,
            DigCode1 = 7,
            DigCode2 = 8,
            DigCode3 = 9,
            Perscriber = 10,
            RefPrescriber = 11,
            Drug = 12,
            RxProcess = 13,
            Employer = 14,
            PatientDig = 15
        }

        #endregion 

        #region---For Saving The EligiRequest Instance

        /// <summary>
        /// The eligibility request, its ID and the response are three separate strings, so storing
        /// a new request does not clear the previous response.
        /// </summary>
        private static string _EligibilityRequest = "";
        public static string EligibilityRequest
        {
            get { return GlobalVariables._EligibilityRequest; }
            set { GlobalVariables._EligibilityRequest = value; }
        }

        private static string _EligibilityRequestID = "";
        public static string EligibilityRequestID
        {
            get { return GlobalVariables._EligibilityRequestID; }
            set { GlobalVariables._EligibilityRequestID = value; }
        }

        private static string _EligibilityResponse = "";
        public static string EligibilityResponse
        {
            get { return GlobalVariables._EligibilityResponse; }
            set { GlobalVariables._EligibilityResponse = value; }
        }
        #endregion

        #region---RxOpenModeFrom Rx List---
        //It can be 0/1/2
        public static string RxOpenMode = "0";
        #endregion 

        #region---Database Auto BackUp---
        /// <summary>
        /// The interval is kept as text in milliseconds, so 1800000 ms is 30 minutes.
        /// </summary>
        private static string _TimeInterval = "1800000";
        /// <summary>
        /// Kept as text, so a caller must parse it to a number before use, and a value that is not
        /// numeric is accepted here without complaint.
        /// </summary>
        public static string TimeInterval
        {
            get { return GlobalVariables._TimeInterval; }
            set { GlobalVariables._TimeInterval = value; }
        }

        private static string _DataBaseBackupPath = "";
        /// <summary>
        /// Starts empty; nothing here supplies a default folder.
        /// </summary>
        public static string DataBaseBackupPath
        {
            get { return GlobalVariables._DataBaseBackupPath; }
            set { GlobalVariables._DataBaseBackupPath = value; }
        }
        #endregion 
    }

    #region---Enums---

    /// <summary>
    /// The enums below without explicit numbers take values by position from 0, so inserting a
    /// member in the middle shifts every later value and changes how stored integers map back.
    /// </summary>
    public enum ErrorCode { Code, Message }
    public enum SortBy { Default, CompanyName, DateModified }
    /// <summary>
    /// Draft follows Deleted = 2 and so is 3; the rest keep counting, which puts WrongData at 8.
    /// </summary>
    public enum Status { Inactive = 0, Active = 1, Deleted = 2, Draft, Platinum, Gold, Silver, InvalidPhone, WrongData }
    public enum SearchType { business, productservice, brands, category }
    /// <summary>
    /// No is 0 and Yes is 1, so casting to int gives the usual false/true numbers; ChargeAccount
    /// below follows the same order.
    /// </summary>
    public enum YesOrNo { No, Yes }
    public enum UnitOfMeasure 
    { 
        /// <summary>
        /// Each is 0 and suppository is 16; the numbers are positional only, so keep new units at
        /// the end if these values are stored.
        /// </summary>
        Each, Capsul, CC, Gram, ML, Ointment, Tablet, Teaspoonful,Tablespoonful,Drop,Cream,Puff,Spray,Vial,Ampule,injection,suppository
    }

    public enum FileType { Logo, Image, Video , Ico}
    public enum Permission { Admin, Reports, Settings, Category, User, Post_Suggestion, Manage_Suggestion, Add_Business, Manage_Business, Manage_Leads, Add_Leads, CRM_Inbound, CRM_Outbound, Manage_Links }
    public enum Result { Success, Failure, AlreayExists, UserInvalid }
    /// <summary>
    /// January starts at 1, so the values match calendar month numbers, and (Month)12 is December.
    /// </summary>
    public enum Month { January = 1, February, March, April, May, June, July, August, September, October, November, December }
    public enum UserType { Business_Owner, Customer, Admin }
    public enum DisplayType { Web, Email, SMS }

    public enum TransactionCode { Select, Purchase, Payment }

    /// <summary>
    /// Values run by position from Patient = 0 to DrugWithNDC = 13.
    /// </summary>
    public enum CacheType
    {
        Patient,
        Prescriber,
        Drug,
        Family,
        Insurance,
        Dig,
        RxNo,
        DeliveryDriver,
        Vendor,
        Master,
        NursingHome,
        Pharmacy,
        User,
        DrugWithNDC
    };

    /// <summary>
    /// Each value is a distinct power of two, so sections can be combined into one integer with
    /// bitwise OR and tested with AND. For example, Rx_Processing | Reports is 1 + 16 = 17. Without
    /// a Flags attribute, ToString on such a combined value prints the number 17 rather than the
    /// member names.
    /// </summary>
    public enum Sections
    {
        Rx_Processing = 1,
        File_Menu_Edit = 2,
        File_Menu_ReadOnly = 4,
        Rx_Profile = 8,
        Reports = 16,
        Billing_Processing = 32,
        Inventory = 64,
        Accounts_Recievable = 128,
        Administration = 256,
        Miscellanious = 512,
        User_Management = 1024
    };

    /// <summary>
    /// Also single-bit values, from 1 up to 134217728, which is 2 to the 27th, so any set of
    /// preferences fits in one 32-bit int and is tested with bitwise AND; adding more bits soon
    /// needs a wider type than int.
    /// </summary>
    public enum Preferences
    {
        QCard = 1,
        MouseHover = 2,
        MiniProfile = 4,
        Default_Zero_For_Refills = 8,
        Transmitt_Claim_Without_Prompting = 16,
        Action_On_Response_Screen_For_Label_Update_Section = 32,
        Action_On_Response_Screen_Print_Label_and_continue_Next_Process = 64,
        Action_On_Response_Screen_Claim_is_Rejected = 128,
        Mouse_Action_For_Duplicate_Print = 256,
        Default_For_Charge_Copay = 512,
        Check_Drug_Interactions = 1024,
        Check_Therapeutic_Duplication = 2048,
        Auto_Select_Previous_Patient = 4096,
        Auto_Select_Previous_Prescriber = 8192,
        Defaut_Address_Info_In_Patient_File = 16384,
        Defaut_Address_Info_In_Prescriber_File = 32768,
        Prompt_For_Control_Triplicate_Dont_Prompt = 65536,
        Prompt_For_Control_Triplicate_For_Control_Drug = 131072,
        Prompt_For_Control_Triplicate_For_All_Drug = 262144,
        Auto_Select_When_One_Match_Found_For_Search = 524288,
        Display_Total_In_MinProfile = 1048576,
        Show_Auto_Genric_BrandLinks_Always = 2097152,
        Show_Auto_Genric_BrandLinks_When_Manual_Link = 4194304,
        Show_Auto_Genric_BrandLinks_Never = 8388608,
        Mouse_ActionFor_RxNumber_on_RxProfile = 16777216,
        Mouse_Action_For_Drug_on_RxProfile = 33554432,
        Mouse_Action_For_Days_on_RxProfile = 67108864,
        Mouse_Action_For_Prescriber_on_RxProfile = 134217728,
    }

    /// <summary>
    /// Select is 0, so an unset value of this type reads as Select.
    /// </summary>
    public enum BillingMode
    {
        Select,
        PaperBilling,
        ElectronicBilling
    }

    /// <summary>
    /// Every value is explicit, so stored numbers keep their meaning if the list is reordered. No
    /// member has the value 41, so casting 41 yields an unnamed value whose ToString is "41";
    /// Profession_Code is 42.
    /// </summary>
    public enum MasterType
    {
        Allergies = 0,
        AMA_Speciality_Code = 1,
        Basis_Of_Cost = 2,
        Calculate_Days_Supply_from_Sig_Code_By = 3,
        Drug_ID_Qualifier = 4,
        Control_Class = 5,
        DAW = 6,
        Default_Rx_Origin_Code = 7,
        DepEig = 8,
        Diagnosis_Code = 9,
        Diagnosis_Code_Qualifier = 10,
        Compound_Dispensing_Unit_Form_Indicator = 11,
        Dispense_Using = 12,
        Dispensing_Unit = 13,
        Dispense_Status = 14,
        Dosage_From_Description_Code = 15,
        Drug_Class = 16,
        Drug_Education_Message_with_Label = 17,
        DUR_Refill_Action = 18,
        Fax_Print_Multiple_Refill_Request_On = 19,
        MAR_Form = 20,
        Other_Form = 21,
        I340B_Plan_Type = 22,
        Indicate_Refills_Due = 23,
        Label_Language = 24,
        Level_Of_Effort = 25,
        Location_Code = 26,
        Medicaid_Trasmission = 27,
        Months_Name = 28,
        Multiple_Claim_Transmittals = 29,
        NCPDP_Version = 30,
        OP_ID_Qualifier = 31,
        OP_Coverage_Type = 32,
        OP_Amt_Paid_Qualifier = 33,
        Other_CovCode = 34,
        P340B_Patient = 35,
        Patient_ID_Qualifier = 36,
        PA_Status = 37,
        Patient_Type = 38,
        Prior_Auth_Type = 39,
        Prescriber_ID_to_Transmit = 40,
        Profession_Code = 42,
        Provider_ID_Qualifier = 43,
        Professions_For_Service_Code = 44,
        Reason_For_Service_Code = 45,
        Refills_Expire_In = 46,
        Relation = 47,
        Route_of_Adminstration = 48,
        Result_For_Service_Code = 49,
        Rx_Origin = 50,
        Rx_Override = 51,
        Rx_Status = 52,
        Social_Security = 53,
        Third_Party_Transmission = 54,
        Version = 55,
        Warning_Code = 56,
        Sig_Code = 57,
        Price_Code = 58,
        State = 59,
        IntermediateAuthType = 60,
        CompoundType = 61,
        PharmacyServiceType = 62,
        LevelOfService = 63,
        Prescriber_ID_Qualifier = 64,
        PrescriberIDQualifier = 65,
        BillingEntityType = 66,
        CouponType = 67,
        Measurement_Dimension = 68,
        Measurement_Unit = 69,
        Additional_Documentation_Type_ID = 70,
        Request_Status = 71,
        Length_of_Need_Qualifier = 72,
        Gender = 73,
        Marital_Status = 74,
        Billing_Type = 75,
        OP_Patient_Res_Amt_Qualifier = 76,
        Benifit_Stage_Qualifier = 77
    }

    /// <summary>
    /// The explicit numbers 0 to 6 let a status read back from storage be cast directly, so 5
    /// becomes Delivered.
    /// </summary>
    public enum DispenseStatus
    {
        Waiting_to_be_filled = 0, 
        Waiting_to_be_picked_up = 1, 
        Waiting_to_be_delivered = 2, 
        Picked_up = 3, 
        Out_Of_Delivery = 4, 
        Delivered = 5, 
        Unable_to_Deliver = 6
    };

    /// <summary>
    /// Select is 0, the default for an unset value.
    /// </summary>
    public enum ReferenceQualifier { Select, RX_Billing, Service_Billing };

    /// <summary>
    /// None is 0, Primary 1 and the second plan 2.
    /// </summary>
    public enum PlanType { None, Primary, Secondry };

    /// <summary>
    /// Edit is 0 through Transfer at 4, by position.
    /// </summary>
    public enum ProfileWorkStatus { Edit, Refill, PrintLabel, Fax, Transfer };

    /// <summary>
    /// Paid_Cash is 0 and Rejected is 5, by position.
    /// </summary>
    public enum RxStatus { Paid_Cash, UnBilled, Hold, Transmitted, Paid_By_Ins, Rejected};

    /// <summary>
    /// Rx is the only member and has the value 0.
    /// </summary>
    public enum FormTypeforPrint{ Rx};

    public enum ChargeAccount { No, Yes };

    /// <summary>
    /// Select is 0 and Regular is 1, so the C classes are shifted by one from their suffix: C1 is
    /// 2, C2 is 3 and C6 is 7.
    /// </summary>
    public enum DrugClass { Select, Regular, C1, C2, C3, C4, C5, C6 };

    /// <summary>
    /// Same member names and values as GlobalVariables.TransferRefills, but a separate type, so
    /// values do not convert between the two without a cast.
    /// </summary>
    public enum TransferOneorMoreStatus
    {
        One, More
    }

    /// <summary>
    /// In is 0 and Out is 1.
    /// </summary>
    public enum TransferStatus 
    {
        In, Out
    }

    #endregion
}
