// A stand-in for Microsoft SQL Server, not SQL Server itself: a TDS listener that runs
// the program's T-SQL on SQLite, for tests and development on machines without SQL Server.
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;

namespace SqlServerStandIn;

static class Program
{
    static int Main(string[] args)
    {
        int port = 0;
        string db = null;
        var scripts = new List<string>();
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            switch (args[i])
            {
                case "--port": port = int.Parse(args[i + 1]); break;
                case "--db": db = args[i + 1]; break;
                case "--script": scripts.Add(args[i + 1]); break;
                default: db = null; i = args.Length; break;
            }
        }
        if (port <= 0 || db == null || args.Length % 2 != 0)
        {
            Console.Error.WriteLine("usage: SqlServerStandIn --port N --db FILE [--script FILE]...");
            return 2;
        }
        bool fresh = !File.Exists(db);
        var engine = new Engine(db);
        if (fresh)
        {
            foreach (var file in scripts)
            {
                int n = 0;
                foreach (var batch in SplitGo(File.ReadAllText(file)))
                {
                    n++;
                    try { engine.RunBatch(batch, null, new List<Result>()); }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine($"{file}: batch {n}: {e.Message}");
                        engine.Close();
                        File.Delete(db);
                        return 1;
                    }
                }
            }
        }
        // Serve until killed: SIGTERM and Ctrl-C end the process at once (SQLite commits each statement).
        using var term = PosixSignalRegistration.Create(PosixSignal.SIGTERM, _ => Environment.Exit(0));
        using var intr = PosixSignalRegistration.Create(PosixSignal.SIGINT, _ => Environment.Exit(0));
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine($"listening on 127.0.0.1:{port}");
        Console.Out.Flush();
        while (true)
        {
            var client = listener.AcceptTcpClient();
            client.NoDelay = true;
            new Thread(() => new Tds(client, engine).Run()) { IsBackground = true }.Start();
        }
    }

    // T-SQL batches: split on lines holding only GO.
    static IEnumerable<string> SplitGo(string text)
    {
        var sb = new StringBuilder();
        foreach (var line in text.Split('\n'))
        {
            // Only a line holding exactly GO ends a batch. Unlike sqlcmd, a repeat count such as
            // GO 5 is not recognised, so that line stays inside the batch text.
            if (line.Trim().Equals("GO", StringComparison.OrdinalIgnoreCase)) { yield return sb.ToString(); sb.Clear(); }
            else sb.Append(line).Append('\n');
        }
        yield return sb.ToString();
    }
}
