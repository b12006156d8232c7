/*
 * Gives each test its own pharmacy: a temp working folder and a SqlServerStandIn process on a free
 * port, loading db/schema.sql into a new rx.db. Unless asked otherwise, it also writes the config
 * file holding the encoded connection string that the program reads. Seed and AddRx insert linked
 * rows, StartSwitch writes the switch settings and RSI script and then starts the HTTP switch, and
 * Run launches the built program in the folder. Query, Value and Exec open a new connection per
 * call. Dispose kills the started processes and deletes the folder, so instances belong in a using
 * block.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace RxAutoTransmit.Tests
{
    /// <summary>
    /// A working folder with the SQL Server stand-in on a new database, the config that points at
    /// it, and the built program run there as the start command runs it.
    /// </summary>
    public sealed class Pharmacy : IDisposable
    {
        /// <summary>
        /// Walks up from the test binaries to the folder holding RxAutoTransmit.slnx; the program,
        /// the stubs and the schema are found from there.
        /// </summary>
        public static readonly string Root = FindRoot();
        /// <summary>
        /// The base directory ends in a separator, which is trimmed so that Parent is the
        /// configuration folder. For example, .../bin/Release/net10.0/ gives Release, so the
        /// program and stubs load from the same configuration as the tests.
        /// </summary>
        static readonly string Config = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd('/')).Parent.Name;
        public readonly string Dir = Directory.CreateTempSubdirectory("rxauto").FullName;
        public readonly string ConnectionString;
        /// <summary>
        /// Chosen at construction, so Seed can write the switch URL before StartSwitch launches the
        /// switch on that port.
        /// </summary>
        public int SwitchPort = FreePort();
        Process sql, claimsSwitch;

        public Pharmacy(bool withConfig = true)
        {
            int port = FreePort();
            ConnectionString = "Data Source=127.0.0.1," + port + ";Initial Catalog=RxAuto;User ID=sa;Password=x;Encrypt=False;";
            sql = Start("stubs/SqlServerStandIn", "SqlServerStandIn", "--port " + port + " --db rx.db --script \"" + Path.Combine(Root, "db/schema.sql") + "\"");
            // On Unix the backslashes keep this a single file name inside Dir, the folder the
            // program runs in; J1 passes withConfig false to leave it out.
            if (withConfig)
                File.WriteAllText(Path.Combine(Dir, "C:\\BelmeRix\\advrxconfig.txt"), "DBConfig|#|" + GlobalData.ClsGeneral.EncodePassword(ConnectionString) + "\n");
        }

        static string FindRoot()
        {
            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "RxAutoTransmit.slnx")))
                dir = Path.GetDirectoryName(dir);
            return dir;
        }

        static int FreePort()
        {
            // Binding port 0 makes the system pick an unused port, which is read and then released
            // for a started process to bind.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        static string Dll(string project, string name)
        {
            // Gives Root/project/bin/Config/net10.0/name.dll.
            return Path.Combine(Root, project, "bin", Config, "net10.0", name + ".dll");
        }

        Process Start(string project, string name, string args)
        {
            ProcessStartInfo info = new ProcessStartInfo("dotnet", "\"" + Dll(project, name) + "\" " + args) { WorkingDirectory = Dir, RedirectStandardOutput = true };
            Process p = Process.Start(info);
            string line;
            // Lines are skipped until one starts with listening, so the caller continues only once
            // the process accepts connections. If output ends first, the process is treated as
            // failed.
            while ((line = p.StandardOutput.ReadLine()) != null && !line.StartsWith("listening")) { }
            if (line == null)
                throw new InvalidOperationException(name + " did not start");
            return p;
        }

        /// <summary>Starts the claims switch stand-in over HTTP; RSI runs start it through rsiwcomm.exe.</summary>
        public void StartSwitch(string settings)
        {
            // Test-specific settings are appended after the port and IDLE lines, one per line, as
            // the caller passes them separated by \n.
            File.WriteAllText(Path.Combine(Dir, "claimsswitch.cfg"), "PORT=" + SwitchPort + "\nIDLE=5\n" + settings + "\n");
            // The RSI comm program is a shell script under the file name RSI\rsiwcomm.exe,
            // matching RSIFilePath RSI in Seed, and it runs ClaimsSwitch in --rsi mode.
            File.WriteAllText(Path.Combine(Dir, "RSI\\rsiwcomm.exe"), "#!/bin/sh\nexec dotnet \"" + Dll("stubs/ClaimsSwitch", "ClaimsSwitch") + "\" --rsi\n");
            // Its mode bits are set so the script can be launched as a program.
            File.SetUnixFileMode(Path.Combine(Dir, "RSI\\rsiwcomm.exe"), (UnixFileMode)0x1ED);
            claimsSwitch = Start("stubs/ClaimsSwitch", "ClaimsSwitch", "--http");
        }

        /// <summary>Runs RxAutoTransmit once, with stubs/bin first on PATH; returns what it printed.</summary>
        public string Run()
        {
            ProcessStartInfo info = new ProcessStartInfo("dotnet", "\"" + Dll("src/RxAutoTransmit", "RxAutoTransmit") + "\"") { WorkingDirectory = Dir, RedirectStandardOutput = true };
            info.Environment["PATH"] = Path.Combine(Root, "stubs/bin") + ":" + Environment.GetEnvironmentVariable("PATH");
            using (Process p = Process.Start(info))
            {
                // All output is read before waiting, so a full pipe cannot stall the program. A
                // run still going after 150 seconds has its whole process tree killed.
                string output = p.StandardOutput.ReadToEndAsync().Result;
                if (!p.WaitForExit(150000))
                    p.Kill(true);
                return output;
            }
        }

        public string Text(string name)
        {
            string path = Path.Combine(Dir, name);
            // A missing file reads as empty, so assertions on it fail instead of throwing.
            return System.IO.File.Exists(path) ? System.IO.File.ReadAllText(path) : "";
        }

        /// <summary>
        /// The program's error log, under the same single-file naming as the config file.
        /// </summary>
        public string Log => Text("C:\\BelmeRix\\ErrorLog.txt");

        public DataTable Query(string sql)
        {
            DataTable dt = new DataTable();
            using (SqlConnection con = new SqlConnection(ConnectionString))
                new SqlDataAdapter(sql, con).Fill(dt);
            return dt;
        }

        public string Value(string sql)
        {
            DataTable dt = Query(sql);
            // Returns null when there is no row; a DBNull cell becomes an empty string.
            return dt.Rows.Count == 0 ? null : dt.Rows[0][0].ToString();
        }

        public void Exec(string sql)
        {
            Query(sql);
        }

        /// <summary>
        /// A pharmacy whose pharmacist logged in today, sending claims to the switch stand-in over the
        /// web, and Rx 1 (drug 1, patient 1, plan 1) queued for auto transmission.
        /// </summary>
        public Pharmacy Seed()
        {
            Exec("insert into rx_user (UserID, LastName, FirstName, Rph_Initials, usertype, status, lastlogin) values ('JSMITH', 'Smith', 'John', 'JS', 2, 1, getdate())");
            // Its URL uses SwitchPort, so web claims reach the HTTP switch once StartSwitch runs;
            // NPI 1234567893 is what the claims tests look for.
            Exec("insert into rx_pharmacy (Name, NPI, Address, City, Zip, Status, IsWebTransmission, RelayHealthUrl) values ('Main Street Pharmacy', '1234567893', '12 Main St', 'Albany', '12207', 1, 1, 'http://127.0.0.1:" + SwitchPort + "/claims')");
            // RSIFilePath and RSISetting match the script name and DATAPATH that StartSwitch and
            // the RSI test write.
            Exec("insert into RX_Miscellaneous (AutoTransmit, RSIFilePath, RSISetting, ActiveTransmission, DaysForTransmit, AutoTransInactiveNDC) values (1, 'RSI', 'DATAPATH=CLAIMS', 'RelayHealth', 3, 1)");
            Exec("insert into rx_patient (FirstName, LastName, DOB, Gender, Suspended) values ('Mary', 'Jones', '1956-04-12', 2, 0)");
            Exec("insert into rx_prescriber (FirstName, LastName, NPI, Status, Active_Presciber) values ('Alan', 'Grant', '1588667638', 1, 1)");
            Exec("insert into Rx_Drug (Drug_Name, NDC_ProductID, Drug_AWP, Acquisition_Cost, Active_Drug, Generic_Drug, Pkg_Size, GCN_SEQNO, AutoTransmit) values ('ATORVASTATIN 20MG TAB', '00093005001', 2.5, 1.9, 1, 1, 90, '029967', 1)");
            // The BIN 610014 is the value the tests give the switch in COVER.
            Exec("insert into rx_insurance (Plan_Name, Plan_BIN, Plan_PCN, OverrideCopayToRetailPrice) values ('Sample Plan', '610014', 'PCS', 0)");
            // Links patient 1 to insurance 1 as the primary plan.
            Exec("insert into rx_insuranceplan (Plan_ID, PatientID, CardholderID, GroupID, PersonCode, Relationship, Status, PrimaryPlan) values (1, 1, 'ZX1234567', 'GRP01', '01', '1', 1, 'Primary Plan')");
            AddRx();
            return this;
        }

        /// <summary>Adds an Rx of patient 1 with drug 1 and plan 1 (RxID = its RecordID), queued; returns its RecordID.</summary>
        public string AddRx()
        {
            // The insert and select scope_identity() run in one batch, so the new RecordID comes
            // back as the first value.
            string id = Value("insert into rx_process (PatientID, DrugID, InsurancePlanID, PrescriberID, Qty, RefillNo, Refills, DAW, Written_Date, Dispensing_Fee, Price, Fill_Date, Due_Date, [Days], DiscardAfterDate, Status, RxStatus, IsTransferOut) "
                + "values (1, 1, 1, 1, 30, 0, 5, '0', getdate(), 1.5, 90, getdate(), getdate(), 30, dateadd(day, 365, getdate()), 1, 1, 0); select scope_identity()");
            // RxID is set to the RecordID, and a queue row with Status 1 is added for the program
            // to pick up.
            Exec("update rx_process set RxID = RecordID where RecordID = " + id + "; insert into Rx_AutoTransmitQueue (RxID, Status) values (" + id + ", 1)");
            return id;
        }

        public void Dispose()
        {
            // Either process is null when it was never started.
            foreach (Process p in new[] { sql, claimsSwitch })
                if (p != null && !p.HasExited)
                    p.Kill(true);
            // The pause gives killed processes a moment to release files; any failure to delete
            // the folder is ignored.
            Thread.Sleep(100);
            try { Directory.Delete(Dir, true); } catch { }
        }
    }
}
