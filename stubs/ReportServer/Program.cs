// Stand-in for the game's report server: command line
//   ReportServer [--address 127.0.0.1] [--port 8888] [--version 1.0] [--url http://localhost:8888/download]
// Runs until Ctrl-C (SIGINT) or SIGTERM.
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace ReportStub
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string address = "127.0.0.1", port = "8888", version = "1.0", url = "http://localhost:8888/download";
            for (int i = 0; i < args.Length; i++) {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                switch (args[i]) {
                    case "--address": address = value; i++; break;
                    case "--port": port = value; i++; break;
                    case "--version": version = value; i++; break;
                    case "--url": url = value; i++; break;
                    default:
                        Console.Error.WriteLine("usage: ReportServer [--address A] [--port P] [--version V] [--url U]");
                        return 2;
                }
                if (value == null) {
                    Console.Error.WriteLine("missing value for " + args[i - 1]);
                    return 2;
                }
            }

            var done = new ManualResetEventSlim();
            Action<PosixSignalContext> stop = c => { c.Cancel = true; done.Set(); };
            using var onInt = PosixSignalRegistration.Create(PosixSignal.SIGINT, stop);
            using var onTerm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, stop);
            using (var server = new ReportServer("http://" + address + ":" + port + "/", version, url)) {
                server.Start();
                Console.WriteLine("report server on " + server.Prefix + " (version " + version + ", url " + url + ")");
                done.Wait();
            }
            return 0;
        }
    }
}
