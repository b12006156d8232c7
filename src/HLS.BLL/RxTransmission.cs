/*
 * Holds the plain data that GlobalData.DB writes to the transmission queue and the coordination of
 * benefits tables. Every value, including amounts and flags, is a string; DB turns most blank
 * values into NULL before storing them. An RxCob carries its own detail rows, and DB writes these
 * with the key of the rx_cob row it has just inserted.
 */
namespace HLS.BLL
{
    /// <summary>An Rx's row in the transmission queue.</summary>
    public class RxTransmission
    {
        public string RxID { get; set; }
        public string PatientName { get; set; }
        public string DrugName { get; set; }
        public string Status { get; set; }
        public string CreatedBy { get; set; }
        /// <summary>
        /// Written by DB.UpdateClaimTransID, not by DB.Insert_RxTransmission.
        /// </summary>
        public string ClaimTransID { get; set; }
    }

    /// <summary>A paid claim's coordination of benefits row (rx_cob).</summary>
    public class RxCob
    {
        public string RxID { get; set; }
        public string InsurancePlanId { get; set; }
        public string ClaimTransmitID { get; set; }
        public string InternalControlNo { get; set; }
        public string IsReversed { get; set; }
        public string OP_Coverage_Type { get; set; }
        public string OP_Id_Qualifier { get; set; }
        public string OP_Id { get; set; }
        public string Status { get; set; }
        public string IsClaimAcceptedUpdated { get; set; }
        public string IsCob { get; set; }
        public string CreatedBy { get; set; }
        public string AuthorizationNo { get; set; }
        public string Fees { get; set; }
        public string Cost { get; set; }
        public string Copay { get; set; }
        public string ApprovedByInsAmt { get; set; }
        public string ReimbBasis { get; set; }
        /// <summary>
        /// DB.ProcessCOB treats null as no details.
        /// </summary>
        public RxCobDetail[] arrCOBDetail { get; set; }
    }

    /// <summary>One other-payer amount of an rx_cob row (rx_cobdetail).</summary>
    public class RxCobDetail
    {
        public string RxID { get; set; }
        public string AmtPaidQualifier { get; set; }
        public string OPAmountPaid { get; set; }
        public string OPResponsibilityAmtQuali { get; set; }
        public string OPResponsibilityAmt { get; set; }
        public string BenifitStageQualifier { get; set; }
        public string BenifitStageAmt { get; set; }
        public string OPRejectCode { get; set; }
        public string Status { get; set; }
    }
}
