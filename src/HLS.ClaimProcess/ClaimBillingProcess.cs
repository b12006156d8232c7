/*
 * Builds NCPDP D.0 claim requests from the rows of rxp_GetClaimData, sends them over HTTP or as a
 * file for a comm program, and parses the answers back into segment objects. Writing and reading
 * are both driven by reflection over the NcpdpSegment and NcpdpField attributes in Segments.cs, so
 * a segment's layout lives only on its class. The usual order is construct, GenerateRequest,
 * TransmitRequest, then GetSpecificRxArray and IsResponseAccepted on the answer. The constructor
 * sets the static HLS.BLL.DB.ConnectionString, which GlobalData.DB also overwrites on each of its
 * calls.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using GlobalData;

namespace HLS.ClaimProcess
{
    public enum BillingType
    {
        Unknown
    }

    /// <summary>
    /// Writes NCPDP D.0 B1 claim requests from the database, sends them to the claims switch (web
    /// gateway or the RSI comm program's data folder) and reads its responses.
    /// </summary>
    public class ClaimBillingProcess
    {
        /// <summary>
        /// Control characters: each segment starts with the segment separator, each transaction
        /// group with the group separator, and each field with the field separator.
        /// </summary>
        private const char SegmentSeparator = '\u001e';
        private const char GroupSeparator = '\u001d';
        private const char FieldSeparator = '\u001c';
        /// <summary>
        /// Joins the values of a field that appears more than once in one parsed segment.
        /// </summary>
        private const string RepeatMarker = "#_V_S_#";
        /// <summary>
        /// Used both as the HTTP timeout and as the time the file exchange waits for a response.
        /// </summary>
        private const int WaitSeconds = 35;

        public BillingType BillingType;
        /// <summary>
        /// Replaced by GenerateRequest with the header built from the first Rx, so callers can read
        /// its BIN and PCN afterwards.
        /// </summary>
        public TransactionHeader TransactionHeader = new TransactionHeader();

        public ClaimBillingProcess(BillingType billingType, string connectionString)
        {
            BillingType = billingType;
            HLS.BLL.DB.ConnectionString = connectionString;
        }

        /// <summary>
        /// The B1 request for the given Rx (one transaction each), or $hlserror$ and the reason when
        /// it cannot be written. isCOB is the caller's COB flag: these are primary claims.
        /// </summary>
        public string GenerateRequest(string[] rxIds, bool isCOB)
        {
            StringBuilder body = new StringBuilder();
            // An error on any Rx returns at once and discards the part already written.
            foreach (string rxId in rxIds)
            {
                DataTable dt = HLS.BLL.DB.GetData("rxp_GetClaimData", "@RxID", rxId);
                if (dt.Rows.Count == 0)
                    return "$hlserror$Rx# " + rxId + " not found";
                // The plan's status must be exactly "1", and its BIN must not be blank.
                if (ClsGeneral.GetDataField(dt, "PlanStatus", 0) != "1" || ClsGeneral.GetDataField(dt, "Plan_BIN", 0) == "")
                    return "$hlserror$No active insurance plan with a BIN for Rx# " + ClsGeneral.GetDataField(dt, "RxID", 0);
                if (ClsGeneral.GetDataField(dt, "NDC_ProductID", 0) == "")
                    return "$hlserror$No NDC for Rx# " + ClsGeneral.GetDataField(dt, "RxID", 0);
                // The header, patient and insurance segments are written once, from the first Rx;
                // each later Rx adds only its own claim group under them.
                if (body.Length == 0)
                {
                    TransactionHeader = new TransactionHeader
                    {
                        BIN = ClsGeneral.GetDataField(dt, "Plan_BIN", 0), VERSION = "D0", TRANSACTIONCODE = "B1", PROCESSORCONTROLNUMBER = ClsGeneral.GetDataField(dt, "Plan_PCN", 0),
                        TRANSACTIONCOUNT = rxIds.Length.ToString(), SERVICEPROVIDERIDQUALIFIER = "01", SERVICEPROVIDERID = GlobalVariables.PHNPI,
                        DATEOFSERVICE = DateTime.Now.ToString("yyyyMMdd"), SOFTWAREVENDORCERTIFICATIONID = ""
                    };
                    body.Append(WriteHeader(TransactionHeader));
                    body.Append(WriteSegment(new Patient { PATIENTIDQUALIFIER = "99", PATIENTID = ClsGeneral.GetDataField(dt, "PatientID", 0), DATEOFBIRTH = Date(dt, "DOB"), PATIENTGENDERCODE = ClsGeneral.GetDataField(dt, "Gender", 0), PATIENTFIRSTNAME = ClsGeneral.GetDataField(dt, "PatFirstName", 0), PATIENTLASTNAME = ClsGeneral.GetDataField(dt, "PatLastName", 0) }));
                    body.Append(WriteSegment(new Insurance { CARDHOLDERID = ClsGeneral.GetDataField(dt, "CardholderID", 0), GROUPID = ClsGeneral.GetDataField(dt, "GroupID", 0), PERSONCODE = ClsGeneral.GetDataField(dt, "PersonCode", 0), PATIENTRELATIONSHIPCODE = ClsGeneral.GetDataField(dt, "Relationship", 0) }));
                }
                // Unreadable or blank numbers count as 0. Example: Qty 30 and AWP 1.2345 give
                // 37.035, which rounds half to even to 37.04.
                decimal qty = Number(dt, "Qty"), ingredient = Math.Round(qty * Number(dt, "Drug_AWP"), 2), fee = Number(dt, "Dispensing_Fee");
                // A blank Price falls back to ingredient plus fee; a non-blank Price that cannot
                // be parsed gives 0.
                decimal usual = ClsGeneral.GetDataField(dt, "Price", 0) == "" ? ingredient + fee : Number(dt, "Price");
                body.Append(GroupSeparator);
                // QUANTITYDISPENSED carries three implied decimals with no point, so 30 gives
                // "30000" and 2.5 gives "2500". A blank fill number or DAW is sent as "0".
                body.Append(WriteSegment(new Claim
                {
                    PRESCRIPTIONSERVICEREFERENCENUMBERQUALIFIER = "1", PRESCRIPTIONSERVICEREFERENCENUMBER = ClsGeneral.GetDataField(dt, "RxID", 0), PRODUCTSERVICEIDQUALIFIER = "03", PRODUCTSERVICEID = ClsGeneral.GetDataField(dt, "NDC_ProductID", 0),
                    QUANTITYDISPENSED = Math.Round(qty * 1000).ToString("0"), FILLNUMBER = ClsGeneral.GetDataField(dt, "RefillNo", 0) == "" ? "0" : ClsGeneral.GetDataField(dt, "RefillNo", 0), DAYSSUPPLY = ClsGeneral.GetDataField(dt, "Days", 0), COMPOUNDCODE = "1",
                    DISPENSEASWRITTEN = ClsGeneral.GetDataField(dt, "DAW", 0) == "" ? "0" : ClsGeneral.GetDataField(dt, "DAW", 0), DATEPRESCRIPTIONWRITTEN = Date(dt, "Written_Date"), NUMBEROFREFILLSAUTHORIZED = ClsGeneral.GetDataField(dt, "Refills", 0), PRESCRIPTIONORIGINCODE = "1"
                }));
                body.Append(WriteSegment(new Prescriber { PRESCRIBERIDQUALIFIER = "01", PRESCRIBERID = ClsGeneral.GetDataField(dt, "PrescriberNPI", 0) }));
                body.Append(WriteSegment(new Pricing { INGREDIENTCOSTSUBMITTED = Overpunch(ingredient), DISPENSINGFEESUBMITTED = Overpunch(fee), USUALANDCUSTOMARYCHARGE = Overpunch(usual), GROSSAMOUNTDUE = Overpunch(ingredient + fee), BASISOFCOSTDETERMINATION = "01" }));
                // The DUR segment is built by hand because its fields repeat once per row with a
                // counter (7E1, 7E2 and so on). Unlike WriteSegment, it also writes empty codes
                // with their ids.
                DataTable dur = HLS.BLL.DB.GetData("rxp_GetClaimDur", "@RxID", rxId);
                if (dur.Rows.Count > 0)
                {
                    StringBuilder segment = new StringBuilder().Append(SegmentSeparator).Append(FieldSeparator).Append("AM08");
                    for (int i = 0; i < dur.Rows.Count; i++)
                        segment.Append(FieldSeparator).Append("7E").Append(i + 1).Append(FieldSeparator).Append("E4").Append(ClsGeneral.GetDataField(dur, "ReasonForServiceCode", i))
                            .Append(FieldSeparator).Append("E5").Append(ClsGeneral.GetDataField(dur, "ProfessionalServiceCode", i)).Append(FieldSeparator).Append("E6").Append(ClsGeneral.GetDataField(dur, "ResultOfServiceCode", i));
                    body.Append(segment);
                }
            }
            // An empty rxIds array gives "".
            return body.ToString();
        }

        /// <summary>
        /// Sends the request: over HTTP to GlobalVariables.RelayHealthUrl for web transmission (or the
        /// RelayHealth and RxLinc transmitters), else as a file for the RSI comm program. Returns the
        /// response, "" when the comm program gave none in time, or $hlserror$ and the reason.
        /// </summary>
        public string TransmitRequest(string request, string activeTransmitter, bool isWebTransmission, string rxId, string claimId, bool isReversal)
        {
            // A null transmitter is treated as "", and the comparison ignores case.
            string transmitter = (activeTransmitter ?? "").ToLower();
            try
            {
                if (isWebTransmission || transmitter == "relayhealth" || transmitter == "rxlinc")
                {
                    using (HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(WaitSeconds) })
                    {
                        // .Result blocks. Failures arrive wrapped in an AggregateException, which
                        // is why the catch reports the inner exception.
                        HttpResponseMessage answer = client.PostAsync(GlobalVariables.RelayHealthUrl, new StringContent(request, Encoding.UTF8, "text/plain")).Result;
                        // A status outside 2xx becomes, for example, "$hlserror$Claims gateway
                        // answered 503 Service Unavailable".
                        if (!answer.IsSuccessStatusCode)
                            return "$hlserror$Claims gateway answered " + (int)answer.StatusCode + " " + answer.ReasonPhrase;
                        return answer.Content.ReadAsStringAsync().Result;
                    }
                }
                // Reads the DATAPATH= setting from rsiwcomm.cfg; a blank value falls back to
                // C:\HLS.
                string datapath = ClsGeneral.ReadFile("rsiwcomm.cfg", "DATAPATH=");
                if (datapath.Trim() == "")
                    datapath = @"C:\HLS";
                Directory.CreateDirectory(datapath);
                // The Rx id plus the current ticks gives each call its own base name for .REQ and
                // .RSP.
                string name = Path.Combine(datapath, rxId + "_" + DateTime.Now.Ticks);
                // The file is written as .TMP and then renamed, so a .REQ file appears only once
                // it is complete.
                File.WriteAllText(name + ".TMP", request);
                File.Move(name + ".TMP", name + ".REQ");
                DateTime start = DateTime.Now;
                // Checks every 100 ms, for up to 35 s, for a .RSP file with the same base name,
                // then reads and deletes it.
                while ((DateTime.Now - start).TotalSeconds < WaitSeconds)
                {
                    if (File.Exists(name + ".RSP"))
                    {
                        string response = File.ReadAllText(name + ".RSP");
                        File.Delete(name + ".RSP");
                        return response;
                    }
                    Thread.Sleep(100);
                }
                // The unanswered request is removed, and "" signals that no response came in time.
                File.Delete(name + ".REQ");
                return "";
            }
            catch (Exception ex)
            {
                return "$hlserror$" + (ex.InnerException ?? ex).Message;
            }
        }

        /// <summary>Each Rx id, in the order given, with its transaction's part of a response to several.</summary>
        public Hashtable GetSpecificRxArray(string rxIds, string response)
        {
            Hashtable parts = new Hashtable();
            // Group 0 is the response header plus anything before the first transaction; groups 1
            // onward are the transactions in order.
            string[] groups = response.Split(GroupSeparator);
            string[] ids = rxIds.Split(',').Select(id => id.Trim()).Where(id => id != "").ToArray();
            // Ids are paired with transactions by position, and each part is prefixed with the
            // header so that ExtactResponse can parse it alone. Example: "101, 102" with H·T1·T2
            // gives 101 → H·T1 and 102 → H·T2. Ids beyond the number of transactions are left out,
            // and a repeated id keeps its last part.
            for (int i = 0; i < ids.Length && i + 1 < groups.Length; i++)
                parts[ids[i]] = groups[0] + GroupSeparator + groups[i + 1];
            return parts;
        }

        /// <summary>True when the transaction was paid (P) or is a duplicate of a paid claim (D).</summary>
        public bool IsResponseAccepted(string response, string transactionCode, string rxId, bool isCOB, string insurancePlanId)
        {
            // Only the first AM21 segment is read, so a response with no status segment, or a null
            // response, gives false.
            ResponseStatus status = ExtactResponse(response).OfType<ResponseStatus>().FirstOrDefault();
            string code = status == null ? "" : (status.TRANSACTIONRESPONSESTATUS ?? "").Trim().ToUpper();
            return code == "P" || code == "D";
        }

        public ArrayList ExtactResponse(string response)
        {
            return Extract(response, typeof(ResponseHeader));
        }

        public ArrayList ExtactRequest(string request)
        {
            return Extract(request, typeof(TransactionHeader));
        }

        /// <summary>One object per segment, the fixed header first; a repeating field's values joined by #_V_S_#.</summary>
        private static ArrayList Extract(string text, Type headerType)
        {
            ArrayList segments = new ArrayList();
            // Group separators become segment separators, so all segments parse in one pass and
            // parts[0] is the fixed-width header.
            string[] parts = (text ?? "").Replace(GroupSeparator, SegmentSeparator).Split(SegmentSeparator);
            object header = Activator.CreateInstance(headerType);
            int position = 0;
            // Header fields are cut at a running offset by their widths; when the header is short,
            // the fields past its end get "".
            foreach (PropertyInfo p in Fields(headerType))
            {
                int width = p.GetCustomAttribute<NcpdpField>().Width;
                p.SetValue(header, position < parts[0].Length ? parts[0].Substring(position, Math.Min(width, parts[0].Length - position)).Trim() : "");
                position += width;
            }
            segments.Add(header);
            foreach (string part in parts.Skip(1))
            {
                // Dropping pieces shorter than 2 removes the empty piece before the first field
                // separator, so fields[0] is the segment id, such as "AM21".
                string[] fields = part.Split(FieldSeparator).Where(f => f.Length >= 2).ToArray();
                if (fields.Length == 0 || !fields[0].StartsWith("AM"))
                    continue;
                // The segment class is found by its NcpdpSegment id in this assembly; segments
                // with no matching class are skipped.
                Type type = typeof(ClaimBillingProcess).Assembly.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<NcpdpSegment>()?.Id == fields[0].Substring(2).Trim());
                if (type == null)
                    continue;
                object segment = Activator.CreateInstance(type);
                foreach (string field in fields.Skip(1))
                {
                    // The first two characters name the field and the rest is its value; unknown
                    // ids are skipped.
                    PropertyInfo p = Fields(type).FirstOrDefault(f => f.GetCustomAttribute<NcpdpField>().Id == field.Substring(0, 2));
                    if (p == null)
                        continue;
                    string value = (string)p.GetValue(segment);
                    // A repeat is appended with the marker: E4 "AA" then "BB" gives "AA#_V_S_#BB".
                    p.SetValue(segment, value == null ? field.Substring(2) : value + RepeatMarker + field.Substring(2));
                }
                segments.Add(segment);
            }
            return segments;
        }

        private static PropertyInfo[] Fields(Type type)
        {
            // Sorting by metadata token keeps the order in which the properties are declared,
            // which the fixed-width header and the field order depend on.
            return type.GetProperties().Where(p => p.GetCustomAttribute<NcpdpField>() != null).OrderBy(p => p.MetadataToken).ToArray();
        }

        private static string WriteHeader(TransactionHeader header)
        {
            StringBuilder text = new StringBuilder();
            foreach (PropertyInfo p in Fields(typeof(TransactionHeader)))
            {
                // Each value is padded to its width through ClsGeneral.AddStringToRight and joined
                // with no separator, so Extract finds each field only by the same widths.
                text.Append(ClsGeneral.AddStringToRight((string)p.GetValue(header) ?? "", p.GetCustomAttribute<NcpdpField>().Width, " "));
            }
            return text.ToString();
        }

        private static string WriteSegment(object segment)
        {
            // Blank and null fields are left out entirely. Example: a Prescriber with "01" and
            // "123" gives RS FS "AM03" FS "EZ01" FS "DB123".
            StringBuilder text = new StringBuilder().Append(SegmentSeparator).Append(FieldSeparator).Append("AM").Append(segment.GetType().GetCustomAttribute<NcpdpSegment>().Id);
            foreach (PropertyInfo p in Fields(segment.GetType()))
            {
                string value = ((string)p.GetValue(segment) ?? "").Trim();
                if (value != "")
                    text.Append(FieldSeparator).Append(p.GetCustomAttribute<NcpdpField>().Id).Append(value);
            }
            return text.ToString();
        }

        /// <summary>A money amount in signed overpunch with two implied decimals: 12.50 is 125{, -3.21 is 32J.</summary>
        public static string Overpunch(decimal amount)
        {
            // Works in whole cents, then replaces the last digit with a letter from a table,
            // positive or negative: 37.04 gives "3704", and the 4 becomes 'D', so "370D". Zero
            // gives "{". There is no zero padding, so 0.05 gives "E".
            string digits = Math.Round(Math.Abs(amount) * 100).ToString("0");
            int last = digits[digits.Length - 1] - '0';
            return digits.Substring(0, digits.Length - 1) + (amount < 0 ? "}JKLMNOPQR" : "{ABCDEFGHI")[last];
        }

        /// <summary>
        /// Parsing uses the current culture; a blank or unparseable value gives 0.
        /// </summary>
        private static decimal Number(DataTable dt, string column)
        {
            decimal value;
            return decimal.TryParse(ClsGeneral.GetDataField(dt, column, 0), out value) ? value : 0;
        }

        /// <summary>
        /// An unparseable or blank date gives "", which WriteSegment then leaves out.
        /// </summary>
        private static string Date(DataTable dt, string column)
        {
            DateTime value;
            return DateTime.TryParse(ClsGeneral.GetDataField(dt, column, 0), out value) ? value.ToString("yyyyMMdd") : "";
        }
    }
}
