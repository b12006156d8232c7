/*
 * Describes the NCPDP layouts as classes: NcpdpSegment gives a class its AM segment id, and
 * NcpdpField gives each property either a two-character field id or a fixed width in a header.
 * ClaimBillingProcess writes and parses every segment by reflecting over these attributes, so
 * adding a property with an attribute is enough to send and read that field. Properties are
 * handled in declaration order, which sets both the header layout and the order of fields on the
 * wire. The request classes use ids 01, 03, 04, 07, 08 and 11, and the response classes use 20 to
 * 24.
 */
using System;

namespace HLS.ClaimProcess
{
    /// <summary>A claim field: its two-character NCPDP id in a segment, or its width in a fixed header.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class NcpdpField : Attribute
    {
        /// <summary>
        /// Only one of Id and Width is set, depending on the constructor used. Segment fields are
        /// matched by Id and header fields are cut by Width, so the other value stays null or 0.
        /// </summary>
        public string Id;
        public int Width;
        public NcpdpField(string id) { Id = id; }
        public NcpdpField(int width) { Width = width; }
    }

    /// <summary>The segment id (AMxx) a class stands for.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class NcpdpSegment : Attribute
    {
        /// <summary>
        /// Matched against the characters after "AM", so "AM07" maps to "07".
        /// </summary>
        public string Id;
        public NcpdpSegment(string id) { Id = id; }
    }

    /// <summary>
    /// Written and read as fixed-width text in this declaration order; the widths add up to 56
    /// characters.
    /// </summary>
    public class TransactionHeader
    {
        [NcpdpField(6)] public string BIN { get; set; }
        [NcpdpField(2)] public string VERSION { get; set; }
        [NcpdpField(2)] public string TRANSACTIONCODE { get; set; }
        [NcpdpField(10)] public string PROCESSORCONTROLNUMBER { get; set; }
        /// <summary>
        /// One character wide; GenerateRequest fills it with the number of Rx ids.
        /// </summary>
        [NcpdpField(1)] public string TRANSACTIONCOUNT { get; set; }
        [NcpdpField(2)] public string SERVICEPROVIDERIDQUALIFIER { get; set; }
        [NcpdpField(15)] public string SERVICEPROVIDERID { get; set; }
        [NcpdpField(8)] public string DATEOFSERVICE { get; set; }
        [NcpdpField(10)] public string SOFTWAREVENDORCERTIFICATIONID { get; set; }
    }

    /// <summary>
    /// Written once per request, from the first Rx.
    /// </summary>
    [NcpdpSegment("01")]
    public class Patient
    {
        [NcpdpField("CX")] public string PATIENTIDQUALIFIER { get; set; }
        [NcpdpField("CY")] public string PATIENTID { get; set; }
        [NcpdpField("C4")] public string DATEOFBIRTH { get; set; }
        [NcpdpField("C5")] public string PATIENTGENDERCODE { get; set; }
        [NcpdpField("CA")] public string PATIENTFIRSTNAME { get; set; }
        [NcpdpField("CB")] public string PATIENTLASTNAME { get; set; }
    }

    [NcpdpSegment("04")]
    public class Insurance
    {
        [NcpdpField("C2")] public string CARDHOLDERID { get; set; }
        [NcpdpField("C1")] public string GROUPID { get; set; }
        [NcpdpField("C3")] public string PERSONCODE { get; set; }
        [NcpdpField("C6")] public string PATIENTRELATIONSHIPCODE { get; set; }
    }

    /// <summary>
    /// One per Rx, inside its own transaction group.
    /// </summary>
    [NcpdpSegment("07")]
    public class Claim
    {
        [NcpdpField("EM")] public string PRESCRIPTIONSERVICEREFERENCENUMBERQUALIFIER { get; set; }
        [NcpdpField("D2")] public string PRESCRIPTIONSERVICEREFERENCENUMBER { get; set; }
        [NcpdpField("E1")] public string PRODUCTSERVICEIDQUALIFIER { get; set; }
        [NcpdpField("D7")] public string PRODUCTSERVICEID { get; set; }
        [NcpdpField("E7")] public string QUANTITYDISPENSED { get; set; }
        [NcpdpField("D3")] public string FILLNUMBER { get; set; }
        [NcpdpField("D5")] public string DAYSSUPPLY { get; set; }
        [NcpdpField("D6")] public string COMPOUNDCODE { get; set; }
        [NcpdpField("D8")] public string DISPENSEASWRITTEN { get; set; }
        [NcpdpField("DE")] public string DATEPRESCRIPTIONWRITTEN { get; set; }
        [NcpdpField("DF")] public string NUMBEROFREFILLSAUTHORIZED { get; set; }
        [NcpdpField("DJ")] public string PRESCRIPTIONORIGINCODE { get; set; }
    }

    [NcpdpSegment("03")]
    public class Prescriber
    {
        [NcpdpField("EZ")] public string PRESCRIBERIDQUALIFIER { get; set; }
        [NcpdpField("DB")] public string PRESCRIBERID { get; set; }
    }

    /// <summary>
    /// Every amount here is already overpunched text.
    /// </summary>
    [NcpdpSegment("11")]
    public class Pricing
    {
        [NcpdpField("D9")] public string INGREDIENTCOSTSUBMITTED { get; set; }
        [NcpdpField("DC")] public string DISPENSINGFEESUBMITTED { get; set; }
        [NcpdpField("DQ")] public string USUALANDCUSTOMARYCHARGE { get; set; }
        [NcpdpField("DU")] public string GROSSAMOUNTDUE { get; set; }
        [NcpdpField("DN")] public string BASISOFCOSTDETERMINATION { get; set; }
    }

    /// <summary>
    /// GenerateRequest writes AM08 by hand, with one counter and its codes per DUR row. Extract
    /// fills this class from a request, joining the repeats with the marker.
    /// </summary>
    [NcpdpSegment("08")]
    public class DUR_PPS
    {
        [NcpdpField("7E")] public string DURPPSCODECOUNTER { get; set; }
        [NcpdpField("E4")] public string REASONFORSERVICECODE { get; set; }
        [NcpdpField("E5")] public string PROFESSIONALSERVICECODE { get; set; }
        [NcpdpField("E6")] public string RESULTOFSERVICECODE { get; set; }
    }

    /// <summary>
    /// Fixed-width response header of 31 characters: HEADERRESPONSESTATUS sits at offset 5 and
    /// SERVICEPROVIDERID at offsets 8 to 22.
    /// </summary>
    public class ResponseHeader
    {
        [NcpdpField(2)] public string VERSION { get; set; }
        [NcpdpField(2)] public string TRANSACTIONCODE { get; set; }
        [NcpdpField(1)] public string TRANSACTIONCOUNT { get; set; }
        [NcpdpField(1)] public string HEADERRESPONSESTATUS { get; set; }
        [NcpdpField(2)] public string SERVICEPROVIDERIDQUALIFIER { get; set; }
        [NcpdpField(15)] public string SERVICEPROVIDERID { get; set; }
        [NcpdpField(8)] public string DATEOFSERVICE { get; set; }
    }

    [NcpdpSegment("20")]
    public class ResponseMessage
    {
        [NcpdpField("F4")] public string MESSAGE { get; set; }
    }

    /// <summary>
    /// IsResponseAccepted reads AN from the first segment of this type.
    /// </summary>
    [NcpdpSegment("21")]
    public class ResponseStatus
    {
        [NcpdpField("AN")] public string TRANSACTIONRESPONSESTATUS { get; set; }
        [NcpdpField("F3")] public string AUTHORIZATIONNUMBER { get; set; }
        [NcpdpField("FA")] public string REJECTCOUNT { get; set; }
        /// <summary>
        /// Several reject codes in one segment come back joined by the repeat marker.
        /// </summary>
        [NcpdpField("FB")] public string REJECTCODE { get; set; }
        [NcpdpField("A7")] public string INTERNALCONTROLNUMBER { get; set; }
    }

    [NcpdpSegment("22")]
    public class ResponseClaim
    {
        [NcpdpField("EM")] public string PRESCRIPTIONSERVICEREFERENCENUMBERQUALIFIER { get; set; }
        [NcpdpField("D2")] public string PRESCRIPTIONSERVICEREFERENCENUMBER { get; set; }
    }

    /// <summary>
    /// Amounts are kept as the raw response text; nothing here converts overpunch back into
    /// numbers.
    /// </summary>
    [NcpdpSegment("23")]
    public class ResponsePricing
    {
        [NcpdpField("F5")] public string PATIENTPAYAMOUNT { get; set; }
        [NcpdpField("F6")] public string INGREDIENTCOSTPAID { get; set; }
        [NcpdpField("F7")] public string DISPENSINGFEEPAID { get; set; }
        [NcpdpField("F9")] public string TOTALAMOUNTPAID { get; set; }
        [NcpdpField("FM")] public string BASISOFREIMBURSEMENTDETERMINATION { get; set; }
        [NcpdpField("FN")] public string AMOUNTATTRIBUTEDTOSALESTAX { get; set; }
        [NcpdpField("FH")] public string AMOUNTAPPLIEDTOPERIODICDEDUCTIBLE { get; set; }
        [NcpdpField("FI")] public string AMOUNTOFCOPAY { get; set; }
        [NcpdpField("FK")] public string AMOUNTEXCEEDINGPERIODICBENEFITMAXIMUM { get; set; }
        [NcpdpField("NZ")] public string AMOUNTATTRIBUTEDTOPROCESSORFEE { get; set; }
        [NcpdpField("4U")] public string AMOUNTOFCOINSURANCE { get; set; }
        [NcpdpField("UD")] public string HEALTHPLANFUNDEDASSISTANCEAMOUNT { get; set; }
        [NcpdpField("UJ")] public string AMOUNTATTRIBUTEDTOPROVIDERNETWORKSELECTION { get; set; }
        [NcpdpField("UK")] public string AMOUNTATTRIBUTEDTOPRODUCTSELECTIONBRANDDRUG { get; set; }
        [NcpdpField("UM")] public string AMOUNTATTRIBUTEDTOPRODUCTSELECTIONNONPREFERREDFORMULARYSELECTION { get; set; }
        [NcpdpField("UN")] public string AMOUNTATTRIBUTEDTOPRODUCTSELECTIONBRANDNONPREFERREDFORMULARYSELECTION { get; set; }
        [NcpdpField("UP")] public string AMOUNTATTRIBUTEDTOCOVERAGEGAP { get; set; }
        [NcpdpField("MV")] public string BENEFITSTAGEQUALIFIER { get; set; }
        [NcpdpField("MW")] public string BENEFITSTAGEAMOUNT { get; set; }
    }

    /// <summary>
    /// Repeats within one segment are joined by the marker, as in every other parsed segment.
    /// </summary>
    [NcpdpSegment("24")]
    public class Response_DUR_PPS
    {
        [NcpdpField("E4")] public string REASONFORSERVICECODE { get; set; }
        [NcpdpField("FS")] public string CLINICALSIGNIFICANCECODE { get; set; }
    }
}
