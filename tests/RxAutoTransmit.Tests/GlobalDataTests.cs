/*
 * Exercises GlobalData's static helpers in-process. It covers password and text encoding round
 * trips, decoding overpunched amounts against a lookup table, and the SQL text builders. It also
 * covers padding, date and file helpers, loading config from the working folder, and DataTable
 * lookups. Service codes are read from the SqlServerStandIn database that a Pharmacy starts, and
 * mail is sent to an SMTP listener run inside the test. Sharing its collection name with RuleTests
 * keeps xUnit from running these tests at the same time as those, since both touch the same
 * statics.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using GlobalData;
using Xunit;

namespace RxAutoTransmit.Tests
{
    /// <summary>GlobalData's public calls (J7), in one class since ClsConfig.ConfigList and the working folder are shared.</summary>
    [Collection("Shared statics of GlobalData and HLS.BLL")]
    public class GlobalDataTests
    {
        /// <summary>
        /// Builds the Type/Code/TransmitCode table that Formatamount is handed. For each digit 0 to
        /// 9 there is one Amount_Format row and one Amount_Format_Negative row, whose TransmitCode
        /// is the character that replaces that digit in the last place of an amount.
        /// </summary>
        static DataTable AmountFormats()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("Type");
            dt.Columns.Add("Code");
            dt.Columns.Add("TransmitCode");
            for (int i = 0; i < 10; i++)
            {
                // Indexing the strings by the digit gives, for i = 1, the pair A (positive) and J
                // (negative); for i = 0 it gives { and }.
                dt.Rows.Add("Amount_Format", i.ToString(), "{ABCDEFGHI"[i].ToString());
                dt.Rows.Add("Amount_Format_Negative", i.ToString(), "}JKLMNOPQR"[i].ToString());
            }
            return dt;
        }

        [Fact]
        public void EncryptionRoundTripsAndOverpunchAmounts()
        {
            string connection = "Data Source=127.0.0.1,14330;Initial Catalog=RxAuto;User ID=sa;Password=x;Encrypt=False;";
            // The encoded text must differ from the input yet decode back to it exactly, including
            // the semicolons, equals signs and commas of a connection string.
            Assert.Equal(connection, ClsGeneral.DecodePassword(ClsGeneral.EncodePassword(connection)));
            Assert.NotEqual(connection, ClsGeneral.EncodePassword(connection));
            Assert.Equal("O'Brien 12", ClsGeneral.Decrypt(ClsGeneral.Encrypt("O'Brien 12")));
            DataTable formats = AmountFormats();
            // 125{ ends in {, the positive 0, so its digits are 1250; with two implied decimals
            // that reads 12.50.
            Assert.Equal(12.50m, Convert.ToDecimal(ClsGeneral.Formatamount("125{", "", formats, false)));
            // J is the negative 1, so 32J becomes -321 and then -3.21.
            Assert.Equal(-3.21m, Convert.ToDecimal(ClsGeneral.Formatamount("32J", "", formats, false)));
            // A short amount still works: 5{ is 50, or 0.50, and { alone is 0.
            Assert.Equal(0.50m, Convert.ToDecimal(ClsGeneral.Formatamount("5{", "", formats, false)));
            Assert.Equal(0m, Convert.ToDecimal(ClsGeneral.Formatamount("{", "", formats, false)));
            // Passing true returns the amount formatted as currency rather than as a plain number,
            // and empty input gives empty output.
            Assert.Contains("$", ClsGeneral.Formatamount("125{", "", formats, true));
            Assert.Equal("", ClsGeneral.Formatamount("", "", formats, false));
        }

        [Fact]
        public void QueryBuildersQuoteTextAndLeaveNumbers()
        {
            // Columns and values come in triples of name, value and a numeric flag. With "false"
            // the value is quoted and its apostrophe doubled; with "true" it is written bare.
            Assert.Equal("Insert into rx_user (LastName,usertype) values('O''Brien',2)", ClsGeneral.ReturnInsertQuery("rx_user", "LastName", "O'Brien", "false", "usertype", "2", "true"));
            // The where text is used exactly as given, and the update carries a rowlock hint.
            Assert.Equal("Update rx_user with (rowlock) Set LastName = 'O''Brien',status = 1 Where (RecordId = 4)", ClsGeneral.ReturnUpdateQuery("rx_user", "(RecordId = 4)", "LastName", "O'Brien", "false", "status", "1", "true"));
            // In DropDownList mode each condition gets the prefix and a trailing space, and
            // conditions are joined by the given word. City, whose value is 0, is left out of the
            // result.
            Assert.Equal("p.Name = 'O''Brien' and p.Status = 1 ", ClsGeneral.GetQuery("DropDownList", "p.", "and", "Name", "O'Brien", "false", "Status", "1", "true", "City", "0", "false"));
            // ListBox mode turns the value into an IN list as written, without quoting.
            Assert.Equal("p.State IN (1,2) ", ClsGeneral.GetQuery("ListBox", "p.", "and", "State", "(1,2)", "false"));
            Assert.Contains("ToUserID = 12 ", ClsGeneral.GetUserQuery("Who Saw Me", "12"));
            // The report name matches with or without spaces and in any case, and a user ID that
            // is not a plain number becomes 0.
            Assert.Contains("ToUserID = 0 ", ClsGeneral.GetUserQuery("WHOSAWME", "12; drop table rx_user"));
            // An unknown report name yields an empty string.
            Assert.Equal("", ClsGeneral.GetUserQuery("other", "12"));
        }

        [Fact]
        public void TextHelpersAndDates()
        {
            // With a width of 8, the break goes after "one two ", the last separator that fits,
            // and the rest moves to a new line.
            Assert.Equal("one two " + Environment.NewLine + "three", ClsGeneral.InsertNewLine(8, "one two three", " ", true));
            // With false, the existing line break is replaced by the separator instead of breaks
            // being added.
            Assert.Equal("a b", ClsGeneral.InsertNewLine(8, "a" + Environment.NewLine + "b", " ", false));
            Assert.Equal("007", ClsGeneral.AddStringToLeft("7", 3, "0"));
            // The input is trimmed before padding on the right, and text longer than the width is
            // cut to it.
            Assert.Equal("ab  ", ClsGeneral.AddStringToRight(" ab ", 4, " "));
            Assert.Equal("abc", ClsGeneral.AddStringToRight("abcdef", 3, " "));
            // Apostrophes, commas and periods are dropped while the space stays.
            Assert.Equal("OBrien Jr", ClsGeneral.RemoveSpecialCharac("O'Brien, Jr."));
            // Surrounding spaces are ignored and the result has two decimal places.
            Assert.Equal("12.50", ClsGeneral.FormatDecimal(" 12.5 "));
            Assert.True(ClsGeneral.IsNumeric("-12.5"));
            Assert.False(ClsGeneral.IsNumeric("12a"));
            // IsValidDate wants month/day/year with slashes and a real calendar day. 2024 is a
            // leap year, so 29 February passes and 30 February fails. A dashed ISO date fails here
            // but passes IsValidateDate.
            Assert.True(ClsGeneral.IsValidDate("02/29/2024"));
            Assert.False(ClsGeneral.IsValidDate("02/30/2024"));
            Assert.False(ClsGeneral.IsValidDate("2024-02-01"));
            Assert.True(ClsGeneral.IsValidateDate("2024-02-01"));
            Assert.False(ClsGeneral.IsValidateDate("someday"));
        }

        [Fact]
        public void FilesConfigAndDataFields()
        {
            string dir = Directory.CreateTempSubdirectory("gd").FullName;
            ClsGeneral.WriteFile(dir, "log.txt", "first");
            ClsGeneral.WriteFile(dir, "log.txt", "second");
            // Two writes to the same file must leave both entries, in order, each followed by " |
            // ", so WriteFile appends.
            string log = ClsGeneral.ReadFile(dir + "\\log.txt");
            Assert.True(log.IndexOf("first | ") < log.IndexOf("second | "));
            File.WriteAllText(Path.Combine(dir, "rsiwcomm.cfg"), "PORT=1\r\nDataPath=claims\r\n");
            // With a key, ReadFile finds the line starting with it regardless of case and returns
            // its value upper-cased, so DataPath=claims gives CLAIMS. A missing file gives an
            // empty string.
            Assert.Equal("CLAIMS", ClsGeneral.ReadFile(Path.Combine(dir, "rsiwcomm.cfg"), "DATAPATH="));
            Assert.Equal("", ClsGeneral.ReadFile(Path.Combine(dir, "none.cfg"), "DATAPATH="));

            DataTable dt = new DataTable();
            dt.Columns.Add("Type");
            dt.Columns.Add("Code");
            dt.Rows.Add("State", DBNull.Value);
            dt.Rows.Add("Zone", " 7 ");
            // GetDataField trims the cell at the given row, and a DBNull cell reads as empty.
            // SearchDataField does the same for the first row matching a filter expression, and
            // returns empty when none matches.
            Assert.Equal("7", ClsGeneral.GetDataField(dt, "Code", 1));
            Assert.Equal("", ClsGeneral.GetDataField(dt, "Code", 0));
            Assert.Equal("7", ClsGeneral.SearchDataField(dt, "Code", "Type = 'Zone'"));
            Assert.Equal("", ClsGeneral.SearchDataField(dt, "Code", "Type = 'None'"));
            // This overload returns the given default both when the key matches no row and when
            // the matching row's column is DBNull.
            Assert.Equal("none", GlobalVariables.SearchDataField(dt, "Type", "State", "Code", "none"));
            Assert.Equal("7", GlobalVariables.SearchDataField(dt, "Type", "Zone", "Code", "none"));
            Assert.Equal("none", GlobalVariables.SearchDataField(dt, "Type", "Other", "Code", "none"));

            string cwd = Directory.GetCurrentDirectory();
            try
            {
                // On Unix the backslashes make "C:\BelmeRix\advrxconfig.txt" a single relative
                // file name, so switching into the temp folder points ConfigReadFile at it, as the
                // results before and after writing the file show. The finally block restores the
                // directory for later tests.
                Directory.SetCurrentDirectory(dir);
                Assert.False(ClsConfig.ConfigReadFile());
                // Of these four lines, only DBConfig and Port have a name, the |#| separator and a
                // non-blank value, so ConfigList ends with two entries keyed in upper case.
                File.WriteAllText("C:\\BelmeRix\\advrxconfig.txt", "DBConfig|#|abc\nnothing here\nEmpty|#| \nPort|#|14330\n");
                Assert.True(ClsConfig.ConfigReadFile());
                Assert.Equal(2, ClsConfig.ConfigList.Count);
                Assert.Equal("abc", ClsConfig.ConfigList["DBCONFIG"]);
            }
            finally
            {
                Directory.SetCurrentDirectory(cwd);
            }
        }

        [Fact]
        public async Task ServiceCodesFromTheDatabase()
        {
            using (Pharmacy ph = new Pharmacy())
            {
                // ConfigList is assigned directly with the encoded connection string of this
                // Pharmacy's database, so GlobalData's database calls reach the fresh database.
                ClsConfig.ConfigList = new Hashtable { { "DBCONFIG", ClsGeneral.EncodePassword(ph.ConnectionString) } };
                // Each level is split into the ServiceLevel codes that sum to it, in the order the
                // call returns them: 7 gives 1, 4 and 2, and 24 gives 16 and 8. Non-numeric input
                // gives null.
                Assert.Equal(new object[] { "1", "4", "2" }, ClsGeneral.GetServiceCodes("7").ToArray());
                Assert.Equal(new object[] { "16", "8" }, ClsGeneral.GetServiceCodes("24").ToArray());
                Assert.Null(ClsGeneral.GetServiceCodes("x"));
                ph.Exec("delete from ss_master where Type = 'ServiceLevel' and Code = '2'");
                // With code 2 deleted, 6 can only be partly covered. The call runs on a task raced
                // against a 10 second delay, so a call that never returns fails the test instead
                // of hanging it; the expected result is just 4.
                Task<ArrayList> unmatched = Task.Run(() => ClsGeneral.GetServiceCodes("6"));
                Assert.Same(unmatched, await Task.WhenAny(unmatched, Task.Delay(10000)));
                Assert.Equal(new object[] { "4" }, (await unmatched).ToArray());
            }
        }

        [Fact]
        public async Task SendMyMailDeliversToTheSmtpServer()
        {
            // Port 0 lets the system pick a free port, which is read back and passed to
            // SendMyMail.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // A minimal SMTP server: it greets with 220 and answers 250 to each command. After
            // DATA it sends 354, gathers the message up to the lone dot, replies 250 and stops,
            // returning every line it read.
            Task<string> server = Task.Run(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                using (StreamReader reader = new StreamReader(client.GetStream()))
                using (StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" })
                {
                    string received = "", line;
                    writer.WriteLine("220 test");
                    while ((line = reader.ReadLine()) != null)
                    {
                        received += line + "\n";
                        if (line.StartsWith("DATA"))
                        {
                            writer.WriteLine("354 go on");
                            while ((line = reader.ReadLine()) != ".")
                                received += line + "\n";
                        }
                        writer.WriteLine("250 ok");
                        if (line == ".")
                            break;
                    }
                    return received;
                }
            });
            // The first argument holds two addresses split on the semicolon, and the fifth
            // argument adds one more. The test checks a RCPT TO for the second To address and for
            // the extra one, plus the subject and the body.
            Assert.True(ClsGeneral.SendMyMail("rph@pharmacy.test;owner@pharmacy.test", "auto@pharmacy.test", "Refills", "", "audit@pharmacy.test", "3 claims paid", false, "pw", "127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port.ToString(), "false"));
            string mail = await server;
            listener.Stop();
            Assert.Contains("RCPT TO:<owner@pharmacy.test>", mail);
            Assert.Contains("RCPT TO:<audit@pharmacy.test>", mail);
            Assert.Contains("Subject: Refills", mail);
            Assert.Contains("3 claims paid", mail);
        }
    }
}
