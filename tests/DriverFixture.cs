using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using log4net;
using log4net.Appender;
using P2000Server;
using Talrator.EvraBex.Common.Utilities;
using Talrator.EvraBex.Server.DriverService;
using Xunit;

namespace Talrator.EvraBex.Tests
{
    [CollectionDefinition("Driver")]
    public class DriverCollection : ICollectionFixture<DriverFixture> { }

    /// <summary>
    /// The driver started as Program starts it, with the shipped ServerConfig.xml and log4net.config,
    /// against the P2000 stand-in (in-process, its shipped site) and the VideoXpert stand-in.
    /// </summary>
    public class DriverFixture : IDisposable
    {
        public const string Connection = "127.0.0.1:41016";
        public readonly P2000Site Site = P2000Site.Load("data/site.xml");
        public readonly PelcoDriverServiceHelper Helper;
        readonly P2000RpcServer _p2000;
        readonly MemoryAppender _log = new MemoryAppender();

        public DriverFixture()
        {
            _p2000 = new P2000RpcServer(Site, "127.0.0.1", 41023);
            ILog log = Logger.Create();
            ((log4net.Repository.Hierarchy.Hierarchy)log.Logger.Repository).Root.AddAppender(_log);
            Helper = new PelcoDriverServiceHelper(log, false);
            if (!Helper.Start())
            {
                throw new InvalidOperationException("The driver did not start:\n" + string.Join("\n", LogLines()));
            }
        }

        /// <summary>Sends an event file as the P2000 does; answers the driver's reply.</summary>
        public string Send(string eventFile)
        {
            return P2000EventSender.Send("127.0.0.1", 41016, Path.Combine("data", "events", eventFile));
        }

        public List<string> LogLines()
        {
            return _log.GetEvents().Select(e => e.RenderedMessage).ToList();
        }

        /// <summary>The VX stand-in's injected events: one line each, tab-separated.</summary>
        public static List<string[]> VxEvents(int port = 41080)
        {
            using (var web = new WebClient())
            {
                return web.DownloadString("http://127.0.0.1:" + port + "/events").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(l => l.Split('\t')).ToList();
            }
        }

        /// <summary>The first VX event with this generator id, waited for up to 10 s; null when none comes.</summary>
        public string[] WaitForVxEvent(string generatorId)
        {
            string[] found = null;
            WaitUntil(() => (found = VxEvents().FirstOrDefault(e => e[0] == generatorId)) != null);
            return found;
        }

        public static bool WaitUntil(Func<bool> condition, int seconds = 10)
        {
            for (var end = DateTime.UtcNow.AddSeconds(seconds); DateTime.UtcNow < end; Thread.Sleep(100))
            {
                if (condition()) return true;
            }
            return condition();
        }

        /// <summary>A call to the ACS server through the IPC server, as VideoXpert makes it.</summary>
        public string Acs(string methodAndQuery)
        {
            using (var web = new WebClient())
            {
                return web.DownloadString("http://127.0.0.1:41100/" + methodAndQuery);
            }
        }

        public void Dispose()
        {
            Helper.Stop();
            _p2000.Dispose();
        }
    }
}
