/*
 * Wraps HLS.BLL.DB.Execute with the program's queries for claim transmissions, the Rx transmission
 * queue and coordination of benefits rows. Every call goes through Run, which first sets the
 * static HLS.BLL.DB.ConnectionString from the config, replacing any connection string another
 * caller set there. Each statement runs on its own connection, with no transaction spanning
 * several calls, so a failure part way through COBProcess leaves the earlier deletes and inserts
 * applied. Inserts that need their new key end their batch with select scope_identity() and read
 * it from the first row.
 */
using System.Collections;
using System.Data;
using HLS.BLL;

namespace GlobalData
{
    /// <summary>
    /// The program's data access, on the connection string of the config (key DBConfig). The SQL
    /// runs through HLS.BLL.DB.
    /// </summary>
    public class DB
    {
        private static DataTable Run(CommandType type, string text, params string[] nameValuePairs)
        {
            // The connection string is read from the config and passed through
            // ClsGeneral.DecodePassword on every call, so a config change takes effect on the next
            // query.
            HLS.BLL.DB.ConnectionString = ClsGeneral.DecodePassword(ClsConfig.ConfigList["DBCONFIG"].ToString());
            return HLS.BLL.DB.Execute(type, text, nameValuePairs);
        }

        /// <summary>
        /// Turns a blank optional value into NULL and trims the rest: "  42 " gives "42", while "
        /// " and null give null.
        /// </summary>
        private static string Value(string text)
        {
            return string.IsNullOrWhiteSpace(text) ? null : text.Trim();
        }

        public static DataTable GetData(string query)
        {
            return Run(CommandType.Text, query);
        }

        public static DataTable GetData(string procedure, params string[] nameValuePairs)
        {
            return Run(CommandType.StoredProcedure, procedure, nameValuePairs);
        }

        /// <summary>
        /// Gives an empty table when no rxv_process row has that RecordID, so callers must check
        /// the row count before reading row 0.
        /// </summary>
        public static DataTable GetDataByRxID(string rxId)
        {
            return Run(CommandType.Text, "select PatientID, PName, InsurancePlanID InsuranceplanID, RxPrintID from rxv_process where RecordID = @RxID", "@RxID", rxId);
        }

        /// <summary>Stores a new claim transmission row (recordId 0) and returns its RecordID.</summary>
        public static string RXP_Insert_ClaimTranmission(int recordId, string transactionCode, string patientId, string insurancePlanId, string rxId, string rxCount, string reversedRxId, string request, string originalRequest, string response, string patientName, string userId)
        {
            // The three flags always start at 0. Only PatientID, InsurancePlanID and ReversedRxID
            // go through Value, so a blank there is stored as NULL, while the other texts are
            // stored exactly as given.
            DataTable dt = Run(CommandType.Text, "insert into Rx_ClaimTransmission (TransactionCode, PatientID, InsurancePlanID, RxID, RxCount, ReversedRxID, ClaimRequest, OriginalRequest, ClaimResponse, PatientName, CreatedBy, IsClaimAccepted, IsPartialFill, IsReversed) values (@TransactionCode, @PatientID, @InsurancePlanID, @RxID, @RxCount, @ReversedRxID, @ClaimRequest, @OriginalRequest, @ClaimResponse, @PatientName, @CreatedBy, 0, 0, 0); select scope_identity() RecordID",
                "@TransactionCode", transactionCode, "@PatientID", Value(patientId), "@InsurancePlanID", Value(insurancePlanId), "@RxID", rxId, "@RxCount", rxCount, "@ReversedRxID", Value(reversedRxId),
                "@ClaimRequest", request, "@OriginalRequest", originalRequest, "@ClaimResponse", response, "@PatientName", patientName, "@CreatedBy", userId);
            // scope_identity() is the key just inserted by this batch, returned as text, for
            // example "1234".
            return dt.Rows[0]["RecordID"].ToString();
        }

        /// <summary>Stores the switch's response on the claim row; the caller has doubled its apostrophes.</summary>
        public void RXP_Update_ClaimTranmission(string claimId, string response)
        {
            // Undoes the doubling because the text is sent as a parameter and not spliced into
            // SQL: "O''Brien" is stored as "O'Brien". The response must not be null.
            Run(CommandType.Text, "update Rx_ClaimTransmission set ClaimResponse = @ClaimResponse where RecordID = @RecordID", "@ClaimResponse", response.Replace("''", "'"), "@RecordID", claimId);
        }

        /// <summary>Records the claim and its status on the Rx's transmission row (transmissionId "0": the row of the Rx), adding the row when the Rx has none.</summary>
        public static void UpdateClaimTransID(RxTransmission transmission, string transmissionId)
        {
            // With transmissionId "0", every row of the Rx is updated, and a new row is inserted
            // only when the Rx has none. Example: ID "0", RxID "77" with no row, so the update
            // touches nothing and the insert adds one. With ID "15", only row 15 is updated and
            // the insert is skipped.
            Run(CommandType.Text, "update Rx_Transmission set ClaimTransID = @ClaimTransID, Status = @Status where (@ID = '0' and RxID = @RxID) or RecordID = @ID; insert into Rx_Transmission (RxID, Status, ClaimTransID, CreatedBy) select @RxID, @Status, @ClaimTransID, @CreatedBy where @ID = '0' and not exists (select RecordID from Rx_Transmission where RxID = @RxID)",
                "@ClaimTransID", transmission.ClaimTransID, "@Status", transmission.Status, "@ID", transmissionId, "@RxID", transmission.RxID, "@CreatedBy", transmission.CreatedBy);
        }

        public static string Insert_RxTransmission(RxTransmission transmission)
        {
            // ClaimTransID is left empty here; UpdateClaimTransID sets it once a claim exists.
            DataTable dt = Run(CommandType.Text, "insert into Rx_Transmission (RxID, PatientName, DrugName, Status, CreatedBy) values (@RxID, @PatientName, @DrugName, @Status, @CreatedBy); select scope_identity() RecordID",
                "@RxID", transmission.RxID, "@PatientName", transmission.PatientName, "@DrugName", transmission.DrugName, "@Status", transmission.Status, "@CreatedBy", transmission.CreatedBy);
            return dt.Rows[0]["RecordID"].ToString();
        }

        /// <summary>Replaces the Rx's rx_cob rows and their detail rows with the given ones.</summary>
        public static void COBProcess(string userId, ArrayList cobs, string rxId)
        {
            // The detail rows go first so that no rx_cobdetail row is left pointing at a removed
            // rx_cob row.
            Run(CommandType.Text, "delete from rx_cobdetail where RxID = @RxID; delete from rx_cob where RxID = @RxID", "@RxID", rxId);
            ProcessCOB(userId, cobs, rxId);
        }

        /// <summary>Adds the given rx_cob rows and their detail rows for the Rx.</summary>
        public static void ProcessCOB(string userId, ArrayList cobs, string rxId)
        {
            // Each item must be an RxCob, or the cast throws. An empty list writes nothing.
            foreach (RxCob cob in cobs)
            {
                // Every row is rated with the rxId argument, IsRejected is fixed at 0, and
                // CreatedBy falls back to userId when the row's own value is blank.
                DataTable dt = Run(CommandType.Text, "insert into rx_cob (RxID, InsurancePlanId, ClaimTransmitID, InternalControlNo, IsReversed, IsRejected, OP_Coverage_Type, OP_Id_Qualifier, OP_Id, Status, IsClaimAcceptedUpdated, IsCob, CreatedBy, AuthorizationNo, Fees, Cost, Copay, ApprovedByInsAmt, ReimbBasis) values (@RxID, @InsurancePlanId, @ClaimTransmitID, @InternalControlNo, @IsReversed, 0, @OP_Coverage_Type, @OP_Id_Qualifier, @OP_Id, @Status, @IsClaimAcceptedUpdated, @IsCob, @CreatedBy, @AuthorizationNo, @Fees, @Cost, @Copay, @ApprovedByInsAmt, @ReimbBasis); select scope_identity() RecordID",
                    "@RxID", rxId, "@InsurancePlanId", Value(cob.InsurancePlanId), "@ClaimTransmitID", Value(cob.ClaimTransmitID), "@InternalControlNo", Value(cob.InternalControlNo), "@IsReversed", Value(cob.IsReversed),
                    "@OP_Coverage_Type", Value(cob.OP_Coverage_Type), "@OP_Id_Qualifier", Value(cob.OP_Id_Qualifier), "@OP_Id", Value(cob.OP_Id), "@Status", Value(cob.Status), "@IsClaimAcceptedUpdated", Value(cob.IsClaimAcceptedUpdated),
                    "@IsCob", Value(cob.IsCob), "@CreatedBy", Value(cob.CreatedBy) ?? userId, "@AuthorizationNo", Value(cob.AuthorizationNo), "@Fees", Value(cob.Fees), "@Cost", Value(cob.Cost), "@Copay", Value(cob.Copay),
                    "@ApprovedByInsAmt", Value(cob.ApprovedByInsAmt), "@ReimbBasis", Value(cob.ReimbBasis));
                // The new rx_cob key links each of its detail rows through CobID.
                string cobId = dt.Rows[0]["RecordID"].ToString();
                // A null detail array is treated as having no details.
                foreach (RxCobDetail detail in cob.arrCOBDetail ?? new RxCobDetail[0])
                {
                    Run(CommandType.Text, "insert into rx_cobdetail (CobID, RxID, AmtPaidQualifier, OPAmountPaid, OPResponsibilityAmtQuali, OPResponsibilityAmt, BenifitStageQualifier, BenifitStageAmt, OPRejectCode, Status) values (@CobID, @RxID, @AmtPaidQualifier, @OPAmountPaid, @OPResponsibilityAmtQuali, @OPResponsibilityAmt, @BenifitStageQualifier, @BenifitStageAmt, @OPRejectCode, @Status)",
                        "@CobID", cobId, "@RxID", rxId, "@AmtPaidQualifier", Value(detail.AmtPaidQualifier), "@OPAmountPaid", Value(detail.OPAmountPaid), "@OPResponsibilityAmtQuali", Value(detail.OPResponsibilityAmtQuali),
                        "@OPResponsibilityAmt", Value(detail.OPResponsibilityAmt), "@BenifitStageQualifier", Value(detail.BenifitStageQualifier), "@BenifitStageAmt", Value(detail.BenifitStageAmt), "@OPRejectCode", Value(detail.OPRejectCode), "@Status", Value(detail.Status));
                }
            }
        }
    }
}
