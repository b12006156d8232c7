// ClaimsSwitch: a stand-in for the claims switch (the web claims gateway and the RSI comm program
// rsiwcomm.exe) used on machines that have no switch. It is NOT the real switch: it answers NCPDP D.0 B1
// requests by a few fixed rules (NCPDP Telecommunication Standard D.0).
//   ClaimsSwitch --http   serve POSTed requests on http://127.0.0.1:PORT/
//   ClaimsSwitch --rsi    answer <name>.REQ files in the DATAPATH folder of rsiwcomm.cfg with <name>.RSP
// Settings come from claimsswitch.cfg (KEY=VALUE) in the working folder; paid claims are remembered in
// claimsswitch.paid there, so duplicates are answered alike across runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

/// <summary>
/// Settings from claimsswitch.cfg are read once before either mode starts. HTTP mode answers each
/// POST body as one request until the process is stopped. RSI mode polls a folder and handles each
/// .REQ file in turn: it renames the file to .WRK, writes the answer to .RSP.TMP, moves that to
/// .RSP and deletes the .WRK; it exits once IdleSeconds pass with no work. For each request, Answer
/// checks the 56-character header and splits the rest on group separators. It puts the first
/// group's segments in front of each later transaction and passes each one to AnswerOne, while
/// holding both a process lock and a FileShare.None handle on the paid history. AnswerOne rejects a
/// transaction for missing fields, a BIN outside COVER, or DUR codes that the DUR rules require but
/// the request lacks. It returns the stored pricing for an rx/fill pair that was already paid, and
/// otherwise appends a new paid record whose copay is capped at the amount due.
/// </summary>
static class Program
{
    const char Seg = '\x1E', Grp = '\x1D', Fld = '\x1C';
    const string PaidFile = "claimsswitch.paid";
    static readonly UTF8Encoding Utf8 = new UTF8Encoding(false);

    static int Port = 18080, IdleSeconds = 15;
    static long Copay;
    static readonly HashSet<string> Covered = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    static readonly List<KeyValuePair<string, string>> DurRules = new List<KeyValuePair<string, string>>();

    static int Main(string[] args)
    {
        try { ReadSettings(); }
        catch (Exception ex) { Console.Error.WriteLine("claimsswitch.cfg: " + ex.Message); return 2; }
        string mode = args.Length > 0 ? args[0].ToLowerInvariant() : "";
        if (mode == "--http") return RunHttp();
        if (mode == "--rsi") return RunRsi();
        Console.Error.WriteLine("usage: ClaimsSwitch --http | --rsi");
        return 2;
    }

    static void ReadSettings()
    {
        if (!File.Exists("claimsswitch.cfg")) return;
        foreach (string raw in File.ReadAllLines("claimsswitch.cfg"))
        {
            int eq = raw.IndexOf('=');
            if (eq <= 0) continue;
            string key = raw.Substring(0, eq).Trim().ToUpperInvariant(), val = raw.Substring(eq + 1).Trim();
            if (key == "PORT") Port = int.Parse(val);
            else if (key == "IDLE") IdleSeconds = int.Parse(val);
            else if (key == "COPAY") Copay = ParseMoney(val);
            else if (key == "COVER")
                foreach (string bin in val.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                    Covered.Add(bin);
            else if (key == "DUR")
                foreach (string pair in val.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                {
                    string[] p = pair.Split(':');
                    if (p.Length == 2) DurRules.Add(new KeyValuePair<string, string>(Ndc(p[0]), p[1].Trim().ToUpperInvariant()));
                }
        }
    }

    // ---- HTTP mode: one POST body = one request, the 200 body = the answer ----
    static int RunHttp()
    {
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
        listener.Start();
        Console.WriteLine("listening on 127.0.0.1:" + Port);
        Console.Out.Flush();
        while (true)
        {
            HttpListenerContext ctx = listener.GetContext();
            try
            {
                string request;
                using (var reader = new StreamReader(ctx.Request.InputStream, Utf8)) request = reader.ReadToEnd();
                byte[] body = Utf8.GetBytes(Answer(request));
                ctx.Response.StatusCode = 200;
                ctx.Response.ContentType = "text/plain; charset=utf-8";
                ctx.Response.ContentLength64 = body.Length;
                ctx.Response.OutputStream.Write(body, 0, body.Length);
            }
            catch (Exception ex) { Console.Error.WriteLine("http: " + ex.Message); }
            finally { try { ctx.Response.Close(); } catch { } }
        }
    }

    // ---- RSI mode: the rsiwcomm.exe file exchange ----
    static int RunRsi()
    {
        string dir = @"C:\HLS"; // the program's own default when DATAPATH is missing
        if (File.Exists("rsiwcomm.cfg"))
            foreach (string line in File.ReadAllLines("rsiwcomm.cfg"))
                if (line.TrimStart().StartsWith("DATAPATH=", StringComparison.OrdinalIgnoreCase) && line.Trim().Length > 9)
                    dir = line.Trim().Substring(9).Trim();
        dir = Path.GetFullPath(dir);
        Directory.CreateDirectory(dir);
        Console.WriteLine("rsi: watching " + dir);
        Console.Out.Flush();
        DateTime last = DateTime.UtcNow;
        while ((DateTime.UtcNow - last).TotalSeconds < IdleSeconds)
        {
            foreach (string req in Directory.GetFiles(dir))
            {
                if (!req.EndsWith(".REQ", StringComparison.OrdinalIgnoreCase)) continue;
                string stem = req.Substring(0, req.Length - 4), wrk = stem + ".WRK";
                try { File.Move(req, wrk); }
                catch { continue; } // another process claimed it
                last = DateTime.UtcNow;
                string answer;
                try { answer = Answer(File.ReadAllText(wrk)); }
                catch (Exception ex) { Console.Error.WriteLine("rsi: " + ex.Message); answer = Answer(""); }
                File.WriteAllText(stem + ".RSP.TMP", answer, Utf8);
                File.Move(stem + ".RSP.TMP", stem + ".RSP", true);
                File.Delete(wrk);
                last = DateTime.UtcNow;
            }
            Thread.Sleep(100);
        }
        Console.WriteLine("rsi: idle " + IdleSeconds + " s, exiting");
        return 0;
    }

    // ---- The answer ----
    class Segment { public string Id; public List<KeyValuePair<string, string>> Fields = new List<KeyValuePair<string, string>>(); }

    static List<Segment> ParseSegments(string text)
    {
        var list = new List<Segment>();
        foreach (string s in text.Split(Seg))
        {
            Segment seg = null;
            foreach (string piece in s.Split(Fld))
            {
                if (piece.Length < 2) continue;
                if (seg == null)
                {
                    if (!piece.StartsWith("AM") || piece.Length < 4) break;
                    seg = new Segment { Id = piece.Substring(2, 2) };
                }
                else seg.Fields.Add(new KeyValuePair<string, string>(piece.Substring(0, 2), piece.Substring(2).Trim()));
            }
            if (seg != null) list.Add(seg);
        }
        return list;
    }

    static List<string> All(List<Segment> segs, string id, string field) =>
        segs.Where(s => s.Id == id).SelectMany(s => s.Fields).Where(f => f.Key == field).Select(f => f.Value).ToList();

    static string One(List<Segment> segs, string id, string field) =>
        All(segs, id, field).FirstOrDefault(v => v != "") ?? "";

    static string Fix(string s, int width) => (s ?? "").PadRight(width).Substring(0, width);

    static string Out(string id, params string[] fields) =>
        Seg.ToString() + Fld + "AM" + id + string.Concat(fields.Select(f => Fld + f));

    static readonly object Gate = new object();

    static string Answer(string request)
    {
        request = request ?? "";
        bool ok = request.Length >= 56 && request.Substring(6, 2) == "D0" && char.IsDigit(request[20]);
        string head = request.PadRight(56);
        string tcode = head.Substring(8, 2), qual = head.Substring(21, 2), spid = head.Substring(23, 15), dos = head.Substring(38, 8);
        if (!ok) return "D0" + Fix(tcode, 2) + "0R" + qual + spid + dos;

        string bin = head.Substring(0, 6).Trim();
        string[] groups = request.Substring(56).Split(Grp);
        List<Segment> common = ParseSegments(groups[0]);
        var sb = new StringBuilder();
        int count = 0;
        lock (Gate)
        {
            using (FileStream paid = OpenPaidHistory())
            {
                var history = new List<string>();
                var reader = new StreamReader(paid, Utf8);
                string line;
                while ((line = reader.ReadLine()) != null) if (line.Trim() != "") history.Add(line);
                for (int i = 1; i < groups.Length; i++)
                {
                    List<Segment> tx = ParseSegments(groups[i]);
                    if (tx.Count == 0) continue;
                    tx.InsertRange(0, common);
                    sb.Append(Grp).Append(AnswerOne(bin, tx, history, paid));
                    count++;
                }
            }
        }
        return "D0" + tcode + (char)('0' + Math.Min(count, 9)) + "A" + qual + spid + dos + sb;
    }

    static string AnswerOne(string bin, List<Segment> tx, List<string> history, FileStream paid)
    {
        string rx = One(tx, "07", "D2"), fill = One(tx, "07", "D3"), ndc = Ndc(One(tx, "07", "D7"));
        string claim = Out("22", "EM1", "D2" + rx);

        var rejects = new List<string>();
        if (One(tx, "04", "C2") == "") rejects.Add("07");
        if (ndc == "") rejects.Add("21");
        if (One(tx, "03", "DB") == "") rejects.Add("25");
        if (rejects.Count == 0 && !Covered.Contains(bin)) rejects.Add("65");
        List<string> durMissing = new List<string>();
        if (rejects.Count == 0)
        {
            List<string> given = All(tx, "08", "E4").Select(v => v.ToUpperInvariant()).ToList();
            durMissing = DurRules.Where(r => r.Key == ndc && !given.Contains(r.Value)).Select(r => r.Value).Distinct().ToList();
            if (durMissing.Count > 0) rejects.Add("88");
        }
        if (rejects.Count > 0)
        {
            string reply = Out("20", "F4REJECTED")
                + Out("21", new[] { "ANR", "FA" + rejects.Count }.Concat(rejects.Select(r => "FB" + r)).ToArray())
                + claim;
            if (durMissing.Count > 0)
                reply += Out("24", durMissing.Select(c => "E4" + c).Concat(durMissing.Select(c => "FS1")).ToArray());
            return reply;
        }

        // paid history line: rx|fill|auth|icn|F5|F6|F7|F9 (amounts in cents)
        string[] before = history.Select(h => h.Split('|')).FirstOrDefault(h => h.Length >= 8 && h[0] == rx && h[1] == fill);
        if (before != null)
            return Out("20", "F4DUPLICATE OF PAID CLAIM") + Out("21", "AND", "F3" + before[2], "A7" + before[3]) + claim
                + Pricing(long.Parse(before[4]), long.Parse(before[5]), long.Parse(before[6]), long.Parse(before[7]));

        long due = ParseMoney(One(tx, "11", "DU"));
        long patientPay = Math.Max(0, Math.Min(Copay, due));
        long ingredient = ParseMoney(One(tx, "11", "D9")), fee = ParseMoney(One(tx, "11", "DC"));
        int n = history.Count + 1;
        DateTime now = DateTime.Now;
        string auth = "AU" + now.ToString("yyMMddHHmmss") + n.ToString("D4");
        string icn = now.ToString("yyyyMMddHHmmssfff") + n.ToString("D6");
        string record = string.Join("|", rx, fill, auth, icn, patientPay, ingredient, fee, due - patientPay);
        history.Add(record);
        byte[] bytes = Utf8.GetBytes(record + "\n");
        paid.Seek(0, SeekOrigin.End);
        paid.Write(bytes, 0, bytes.Length);
        paid.Flush();
        return Out("20", "F4PAID") + Out("21", "ANP", "F3" + auth, "A7" + icn) + claim
            + Pricing(patientPay, ingredient, fee, due - patientPay);
    }

    static string Pricing(long f5, long f6, long f7, long f9) =>
        Out("23", "F5" + Money(f5), "F6" + Money(f6), "F7" + Money(f7), "F9" + Money(f9), "FM01",
            "FI" + Money(f5), "MV02", "MW" + Money(f9));

    // The paid history is shared by every copy of the stand-in in this folder: hold it locked while answering.
    static FileStream OpenPaidHistory()
    {
        for (int tries = 0; ; tries++)
        {
            try { return new FileStream(PaidFile, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None); }
            catch (IOException) when (tries < 100) { Thread.Sleep(50); }
        }
    }

    static string Ndc(string s) => (s ?? "").Replace("-", "").Trim();

    // ---- Money: signed overpunch, two implied decimals (125{ = 12.50, 32J = -3.21) ----
    const string Positive = "{ABCDEFGHI", Negative = "}JKLMNOPQR";

    static long ParseMoney(string s)
    {
        s = (s ?? "").Trim();
        if (s == "") return 0;
        if (s.Contains('.')) return (long)Math.Round(decimal.Parse(s, System.Globalization.CultureInfo.InvariantCulture) * 100);
        char last = char.ToUpperInvariant(s[s.Length - 1]);
        string lead = s.Substring(0, s.Length - 1);
        int p = Positive.IndexOf(last), n = Negative.IndexOf(last);
        long value;
        if (p >= 0) return long.TryParse(lead + p, out value) ? value : 0;
        if (n >= 0) return long.TryParse(lead + n, out value) ? -value : 0;
        return long.TryParse(s, out value) ? value : 0;
    }

    static string Money(long cents)
    {
        string digits = Math.Abs(cents).ToString();
        int d = digits[digits.Length - 1] - '0';
        return digits.Substring(0, digits.Length - 1) + (cents < 0 ? Negative[d] : Positive[d]);
    }
}
