/*
 * Runs the built driver executable as a separate mono process from a temporary copy of the test
 * output folder. ServerConfig.xml in the copy is rewritten to its own ports so it cannot collide
 * with the fixture's driver on the 41xxx ports. Each test starts a P2000RpcServer on the copy's
 * RPC port and then starts the driver, either in console mode or under mono-service. It sends one
 * fire alarm to the driver's event port, waits for that alarm on the VX event list served on the
 * copy's VX port, then stops the driver and checks the shutdown lines. The service tests find the
 * PID in the lock file and stop it with kill, and cleanup kills any survivor and deletes the copy.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using P2000Server;
using Xunit;

namespace Talrator.EvraBex.Tests
{
    /// <summary>
    /// The driver program run as a user runs it, as a child process from a copy of its folder with its own
    /// ports: in a console (`-console`) and as a service under mono-service. One class, so one after the other.
    /// </summary>
    public class DriverProcessTests
    {
        /// <summary>
        /// This is the executable name that CopyDriver copies and that mono or mono-service starts
        /// from the copy.
        /// </summary>
        const string Exe = "Talrator.EvraBex.Server.DriverService.exe";

        [Fact]
        public void ConsoleModeRelaysAnAlarmAndStopsOnEnter()
        {
            // The ports are VX, ACS, RPC and event, distinct per test, so the three tests and the
            // fixture never share a port.
            string dir = CopyDriver(43080, 43100, 43023, 43016);
            var output = new StringBuilder();
            // Output arrives on pool threads from both streams, so reads and appends lock the same
            // builder.
            Func<string> text = () => { lock (output) return output.ToString(); };
            var p = new Process { StartInfo = new ProcessStartInfo("mono", Exe + " -console")
                { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true } };
            // One handler collects stdout and stderr in arrival order. At end of stream e.Data is
            // null, which AppendLine turns into an empty line.
            DataReceivedEventHandler collect = (s, e) => { lock (output) output.AppendLine(e.Data); };
            p.OutputDataReceived += collect;
            p.ErrorDataReceived += collect;
            // The using wraps the try, so the finally block cleans up the process and folder
            // before the panel server on the copy's RPC port is disposed.
            using (new P2000RpcServer(P2000Site.Load("data/site.xml"), "127.0.0.1", 43023))
            try
            {
                p.Start();
                // Asynchronous reading can only begin after Start, and it must begin before the
                // waits below or nothing is collected.
                p.BeginOutputReadLine();
                p.BeginErrorReadLine();
                // The driver gets up to 60 s to print its prompt, which shows startup is done. On
                // timeout, the collected output becomes the failure message.
                Assert.True(DriverFixture.WaitUntil(() => text().Contains("Press Enter to exit..."), 60), text());
                AssertAlarmReachesVx(43016, 43080);

                // An empty line on stdin is the Enter that the prompt waits for.
                p.StandardInput.WriteLine();
                Assert.True(p.WaitForExit(30000), "still running after Enter:\n" + text());
                // The timed wait can return before the redirected output is drained. This untimed
                // call also waits for the asynchronous readers, so text() is complete.
                p.WaitForExit();
                Assert.True(p.ExitCode == 0, "exit code " + p.ExitCode + ":\n" + text());
                // The shutdown must log a stop line for each of the three managers.
                foreach (string line in new[] { "Stop JCI P2000 Panel Manager", "Stop VideoXpert Manager", "Stop ACS IPC Server" })
                {
                    Assert.Contains(line, text());
                }
            }
            finally
            {
                // This also runs when an assertion failed, so no driver is left running from the
                // copy that is deleted next.
                if (!p.HasExited) p.Kill();
                p.Dispose();
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void ServiceModeUnderMonoServiceRelaysAnAlarmAndStopsOnSigterm()
        {
            // mono-service writes its lock file inside the copy, and the driver's log is read from
            // Log/PelcoDriver.log in the same copy.
            string dir = CopyDriver(43180, 43200, 43123, 43116), lockFile = Path.Combine(dir, "driver.lock"), log = Path.Combine(dir, "Log", "PelcoDriver.log");
            int pid = 0;
            using (new P2000RpcServer(P2000Site.Load("data/site.xml"), "127.0.0.1", 43123))
            try
            {
                // Only the launch is checked here. The driver keeps running in the background and
                // is found through the lock file.
                Assert.Equal(0, Run("mono-service", $"-l:{lockFile} -d:{dir} {Path.Combine(dir, Exe)}"));
                // The lock file holds the service PID as text, and the wait retries until the file
                // exists and parses.
                Assert.True(DriverFixture.WaitUntil(() => File.Exists(lockFile) && int.TryParse(File.ReadAllText(lockFile).Trim(), out pid)), "no lock file");
                // ReadShared is used because the driver keeps the log open while writing, and
                // "Start Pelco Event Listening" marks startup as done.
                Assert.True(DriverFixture.WaitUntil(() => ReadShared(log).Contains("Start Pelco Event Listening"), 60), ReadShared(log));
                AssertAlarmReachesVx(43116, 43180);

                // kill with no signal option sends SIGTERM.
                Assert.Equal(0, Run("kill", pid.ToString()));
                Assert.True(DriverFixture.WaitUntil(() => !Alive(pid), 30), "still running after SIGTERM");
                Assert.Contains("Stopping PelcoDriverService Service", ReadShared(log));
                Assert.Contains("Stop ACS IPC Server", ReadShared(log));
            }
            finally
            {
                // pid stays 0 when no lock file appeared, and then there is nothing to kill.
                if (pid != 0 && Alive(pid)) Process.GetProcessById(pid).Kill();
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void ServiceModeRetriesAFailedStartUntilStopped()
        {
            string dir = CopyDriver(43280, 43300, 43223, 43216), lockFile = Path.Combine(dir, "driver.lock"), log = Path.Combine(dir, "Log", "PelcoDriver.log");
            int pid = 0;
            // Taking 43300 first, which is the port CopyDriver gives the ACS server, makes every
            // driver start fail.
            var acsPortTaken = new TcpListener(IPAddress.Parse("127.0.0.1"), 43300);
            acsPortTaken.Start();
            using (new P2000RpcServer(P2000Site.Load("data/site.xml"), "127.0.0.1", 43223))
            try
            {
                Assert.Equal(0, Run("mono-service", $"-l:{lockFile} -d:{dir} {Path.Combine(dir, Exe)}"));
                Assert.True(DriverFixture.WaitUntil(() => File.Exists(lockFile) && int.TryParse(File.ReadAllText(lockFile).Trim(), out pid)), "no lock file");
                // The ACS server cannot bind its port: each start fails and is tried again 5 s later.
                Assert.True(DriverFixture.WaitUntil(() => Regex.Matches(ReadShared(log), "Start Exception").Count >= 2, 30), ReadShared(log));

                Assert.Equal(0, Run("kill", pid.ToString()));
                Assert.True(DriverFixture.WaitUntil(() => !Alive(pid), 30), "still running after SIGTERM");
                string text = ReadShared(log);
                // Only the log after the stop message is searched: a retry must not start another
                // worker thread once stopping has begun. If the stop line is missing, IndexOf
                // gives -1 and Substring throws, which also fails the test.
                Assert.DoesNotContain("Starting Worker Thread", text.Substring(text.IndexOf("Stopping PelcoDriverService Service")));
            }
            finally
            {
                acsPortTaken.Stop();
                if (pid != 0 && Alive(pid)) Process.GetProcessById(pid).Kill();
                Directory.Delete(dir, true);
            }
        }

        /// <summary>Copies the driver and what it needs to a temp folder; ServerConfig.xml gets the given ports.</summary>
        static string CopyDriver(int vx, int acs, int rpc, int rms)
        {
            // The source is the folder of the test assembly, where the driver's files must sit.
            // Each copy goes to a new GUID-named temp folder.
            string src = Path.GetDirectoryName(typeof(DriverProcessTests).Assembly.Location), dir = Path.Combine(Path.GetTempPath(), "driver-process-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "Resources"));
            // Copies every DLL, the JPGs under Resources and the four named files. A named file
            // that is missing makes File.Copy throw.
            var files = Directory.GetFiles(src, "*.dll").Concat(Directory.GetFiles(Path.Combine(src, "Resources"), "*.jpg"))
                .Concat(new[] { Exe, Exe + ".config", "log4net.config", "VxDataSources.xml" }.Select(f => Path.Combine(src, f)));
            foreach (string file in files)
            {
                // Cutting off src and the leading '/' gives the relative path, so src +
                // "/Resources/a.jpg" becomes "Resources/a.jpg" under dir. This assumes a Unix
                // separator.
                File.Copy(file, Path.Combine(dir, file.Substring(src.Length).TrimStart('/')));
            }
            // The first three replacements match only whole element values such as ">41080<".
            // 41016 is replaced wherever it appears, not just as a whole value.
            File.WriteAllText(Path.Combine(dir, "ServerConfig.xml"), File.ReadAllText(Path.Combine(src, "ServerConfig.xml"))
                .Replace(">41080<", $">{vx}<").Replace(">41100<", $">{acs}<").Replace(">41023<", $">{rpc}<").Replace("41016", rms.ToString()));
            return dir;
        }

        /// <summary>Sends the fire alarm to the driver's rms port; it shows on that driver's VX console, generated under that port.</summary>
        static void AssertAlarmReachesVx(int rms, int vx)
        {
            // The event file path is relative to the test's working directory, not to the copy.
            P2000EventSender.Send("127.0.0.1", rms, "data/events/alarm-fire.xml");
            Assert.True(DriverFixture.WaitUntil(() => DriverFixture.VxEvents(vx)
                .Any(e => e[0].StartsWith($"127.0.0.1:{rms}#") && e[1] == "external/JCIP2000/Fire Alarm")), "no Fire Alarm on the VX console");
        }

        static int Run(string file, string args)
        {
            // Starts the program directly without a shell and blocks until it exits, returning its
            // exit code.
            using (var p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false }))
            {
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        /// <summary>
        /// A PID counts as alive while /proc holds its directory, which relies on a Linux /proc.
        /// </summary>
        static bool Alive(int pid) => Directory.Exists("/proc/" + pid);

        static string ReadShared(string path)
        {
            if (!File.Exists(path)) return "";
            // FileShare.ReadWrite lets this read succeed while the driver's logger still has the
            // file open for writing. A missing file reads as empty, so the waits keep polling.
            using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
