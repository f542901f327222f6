// Stand-in for the JCI P2000 server program.
//   mono P2000Server.exe [site.xml] [port]                 serves XML-RPC on 127.0.0.1 (default: the
//                                                          shipped data/site.xml, port 41023) until
//                                                          Enter, Ctrl-C or SIGTERM
//   mono P2000Server.exe send <host> <port> <event file>   sends one RMS-XML event file to the driver
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace P2000Server
{
    public static class Program
    {
        [DllImport("libc")] static extern int tcgetpgrp(int fd);
        [DllImport("libc")] static extern int getpgrp();

        public static int Main(string[] args)
        {
            try
            {
                if (args.Length > 0 && args[0] == "send")
                {
                    if (args.Length != 4) throw new ArgumentException("usage: P2000Server.exe send <host> <port> <event file>");
                    Console.WriteLine(P2000EventSender.Send(args[1], int.Parse(args[2]), args[3]).Trim());
                    return 0;
                }
                string siteFile = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "site.xml");
                int port = args.Length > 1 ? int.Parse(args[1]) : 41023;
                P2000Site site = P2000Site.Load(siteFile);
                using (new P2000RpcServer(site, "127.0.0.1", port))
                {
                    Console.WriteLine("P2000 stand-in: site {0} from {1}, XML-RPC on http://127.0.0.1:{2}/ ; Enter or Ctrl-C stops it", site.SiteName, siteFile, port);
                    ManualResetEvent stop = new ManualResetEvent(false);
                    // Only a server in the foreground reads Enter and catches Ctrl-C: touching a terminal
                    // that another process group owns (started with &) would stop this process. Stdin at
                    // its end leaves it serving; in the background SIGINT or SIGTERM ends it.
                    if (InForeground())
                    {
                        Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                        new Thread(() => { if (Console.ReadLine() != null) stop.Set(); }) { IsBackground = true }.Start();
                    }
                    stop.WaitOne();
                }
                Console.WriteLine("P2000 stand-in stopped");
                // Exit at once, though the thread reading stdin is still waiting.
                Environment.Exit(0);
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
        }

        /// <summary>
        /// False when stdin is a terminal whose foreground process group is not this one's.
        /// </summary>
        static bool InForeground()
        {
            try { return Console.IsInputRedirected || tcgetpgrp(0) == getpgrp(); }
            catch (Exception) { return true; }
        }
    }
}
