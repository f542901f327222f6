/*
 * Exercises PelcoAPIFacade against a local server that also serves an operator console over HTTP,
 * giving each test its own port so tests never share a session. NewFacade builds each facade,
 * records it for Dispose and routes every delivered event into _received under a lock, and Connect
 * also asserts that InitConnection answers Success. Tests then register access controllers, send
 * alarms and look them up again, read data sources and presets, and call the console through
 * Operator to acknowledge alarms and watch the resulting events. Each test instance owns its log
 * folder, its TestLog and its event list, and Dispose ends every facade before it deletes the
 * folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using CPPCli;
using Talrator.EvraBex.Common.Utilities;
using Talrator.EvraBex.Server.PelcoDriver;
using Xunit;

namespace Talrator.EvraBex.Tests
{
    /// <summary>
    /// PelcoAPIFacade against the CPPCli stand-in; every facade gets its own port (42000-42099),
    /// on which the stand-in's operator console listens.
    /// </summary>
    public class PelcoAPIFacadeTests : IDisposable
    {
        const string AcsIp = "127.0.0.1";
        /// <summary>
        /// The full situation type; the SendAlarm theory sets it against the bare "Fire Alarm" to
        /// show that the two are routed differently.
        /// </summary>
        const string FireType = "external/JCIP2000/Fire Alarm";
        /// <summary>
        /// A new Guid per test instance keeps log folders apart; the constructor creates the folder
        /// because InitConnection answers Failure when its log folder does not exist.
        /// </summary>
        readonly string _logFolder = Path.Combine(Path.GetTempPath(), "PelcoAPIFacadeTests-" + Guid.NewGuid());
        readonly TestLog _log = new TestLog();
        /// <summary>
        /// Written from the facade's event delegate, which can run off the test thread, so every
        /// access locks the list.
        /// </summary>
        readonly List<Event> _received = new List<Event>();
        readonly List<PelcoAPIFacade> _facades = new List<PelcoAPIFacade>();

        public PelcoAPIFacadeTests()
        {
            Directory.CreateDirectory(_logFolder);
        }

        public void Dispose()
        {
            // Facades are disposed first, so their connections end before the log folder they were
            // handed is deleted.
            _facades.ForEach(x => x.Dispose());
            Directory.Delete(_logFolder, true);
        }

        PelcoAPIFacade NewFacade(string logFolder = null)
        {
            // A null logFolder falls back to the shared folder; the lock matches the locks used
            // wherever the list is read.
            var facade = new PelcoAPIFacade(_log, e => { lock (_received) _received.Add(e); }, logFolder ?? _logFolder);
            _facades.Add(facade);
            return facade;
        }

        PelcoAPIFacade Connect(int port)
        {
            var facade = NewFacade();
            Assert.Equal(Results.Value.Success, facade.InitConnection("127.0.0.1", port, "admin", "pass", false, "<VX_INTEGRATION_KEY_PLACEHOLDER>"));
            return facade;
        }

        static string Operator(int port, string call)
        {
            // WebClient raises WebException on a non-success status, which the tests use to detect
            // a 404 answer or a console that no longer listens.
            using (var web = new WebClient())
                return web.DownloadString(string.Format("http://127.0.0.1:{0}/{1}", port, call));
        }

        static List<KeyValuePair<string, string>> Props(params string[] keyValues)
        {
            // Pairs consecutive strings, and because Length / 2 truncates, an odd last element is
            // dropped: ("a", "1", "b") yields only a=1.
            return Enumerable.Range(0, keyValues.Length / 2).Select(i => new KeyValuePair<string, string>(keyValues[2 * i], keyValues[2 * i + 1])).ToList();
        }

        [Fact]
        public void InitConnectionNeedsAnExistingLogFolderAndConnectsOnce()
        {
            // This subfolder is never created, so the connection must fail and ConnectedOK must
            // stay false.
            var noFolder = NewFacade(Path.Combine(_logFolder, "missing"));
            Assert.Equal(Results.Value.Failure, noFolder.InitConnection("127.0.0.1", 42000, "admin", "pass", false, "key"));
            Assert.False(noFolder.ConnectedOK);

            var facade = Connect(42001);
            Assert.True(facade.ConnectedOK);
            // A second InitConnection on a live facade answers NotConnected rather than Success,
            // so a facade connects only once.
            Assert.Equal(Results.Value.NotConnected, facade.InitConnection("127.0.0.1", 42001, "admin", "pass", false, "key"));
        }

        [Fact]
        public void RegisterAccessControlDeviceAddsItOnceAndUpdatesItAfterwards()
        {
            var facade = Connect(42002);
            facade.RegisterAccessControlDevice("ACS one", AcsIp, 8080);
            // Registering the same IP again updates the existing device instead of adding one, so
            // exactly one device remains with the newer name and port.
            facade.RegisterAccessControlDevice("ACS renamed", AcsIp, 8081);

            var device = Assert.Single(facade.GetCameras());
            Assert.Equal(Device.Types.AccessController, device.Type);
            // Vendor and model are fixed; the name and port come from the latest registration.
            Assert.Equal(new[] { "JCI", "P2000", "ACS renamed", "8081" }, new[] { device.Vendor, device.Model, device.Name, device.Port.ToString() });
        }

        [Fact]
        public void DeleteCallsRemoveTheRegisteredAccessControllers()
        {
            var facade = Connect(42003);
            facade.RegisterAccessControlDevice("ACS A", "127.0.0.1", 8080);
            facade.RegisterAccessControlDevice("ACS B", "127.0.0.2", 8080);
            facade.RegisterAccessControlDevice("ACS C", "127.0.0.3", 8080);

            // Deletion is keyed by IP address, and the remaining devices keep their order.
            facade.DeleteAccessControlDevice("127.0.0.2");
            Assert.Equal(new[] { "ACS A", "ACS C" }, facade.GetCameras().Select(x => x.Name));
            // The return value is the number of controllers removed.
            Assert.Equal(2, facade.DeleteAllAccessControllers());
            Assert.Empty(facade.GetCameras());
        }

        /// <summary>
        /// Props send access_door=D1, door=Main and card_no=123; with the full type, door stays a
        /// property of its own, while with the bare type only access_door stays and both door and
        /// card_no move into the _data JSON.
        /// </summary>
        [Theory]
        [InlineData(42004, FireType, "access_door=D1|door=Main|_data={\"card_no\":\"123\"}")]
        [InlineData(42005, "Fire Alarm", "access_door=D1|_data={\"door\":\"Main\",\"card_no\":\"123\"}")]
        public void SendAlarmRoutesPropertiesIntoData(int port, string situationType, string expected)
        {
            var facade = Connect(port);
            facade.RegisterAccessControlDevice("ACS", AcsIp, 8080);
            var guid = Guid.NewGuid();

            // A time before 2000 is replaced by the current time.
            Assert.True(facade.SendAlarm("conn#" + guid, situationType, "ignored", new DateTime(1990, 1, 1), Props("access_door", "D1", "door", "Main", "card_no", "123")));

            // GetAlarm matches the part before '#', the type and the guid; DateTime.Now finds the
            // event only because the early send time was replaced by the current time.
            var vxEvent = facade.GetAlarm("conn", situationType, DateTime.Now, guid);
            Assert.Equal(expected, string.Join("|", vxEvent.Properties.Select(x => x.Key + "=" + x.Value)));
            // The alarm's source is the access controller registered above.
            Assert.Equal(facade.GetCameras().Single().Id, vxEvent.SourceDeviceId);
        }

        [Fact]
        public void GetAlarmAndGetAlarmSecureFindTheirEventWithinFiveMinutes()
        {
            var facade = Connect(42006);
            var guid = Guid.NewGuid();
            var time = new DateTime(2024, 5, 1, 10, 0, 0);
            facade.SendAlarm("conn#" + guid, FireType, "src", time, Props("access_door", "D1"));
            // The "S_" before the guid marks the event that GetAlarmSecure finds, while GetAlarm
            // finds the plain one from the same guid.
            facade.SendAlarm("conn#S_" + guid, FireType, "src", time, Props("access_door", "D1"));

            // Four minutes after the send time falls inside the window, and the next line shows
            // that four minutes before does too; six minutes after falls outside it.
            Assert.Equal("conn#" + guid, facade.GetAlarm("conn", FireType, time.AddMinutes(4), guid).GeneratorDeviceId);
            Assert.Equal("conn#S_" + guid, facade.GetAlarmSecure("conn", FireType, time.AddMinutes(-4), guid).GeneratorDeviceId);
            Assert.Null(facade.GetAlarm("conn", FireType, time.AddMinutes(6), guid));
            // A different type or a different text before '#' finds nothing.
            Assert.Null(facade.GetAlarm("conn", "external/JCIP2000/Muster Alarm", time, guid));
            Assert.Null(facade.GetAlarm("other", FireType, time, guid));

            // The driver acknowledges the alarm when a panel operator handled it.
            Assert.Equal(Results.Value.Success, facade.GetAlarm("conn", FireType, time, guid).Acknowledge());
            // The acknowledgement changes only the plain event; the secure event with the same
            // guid stays Unacknowledged.
            Assert.Equal(Event.AckStates.Acknowledged, facade.GetAlarm("conn", FireType, time, guid).AckState);
            Assert.Equal(Event.AckStates.Unacknowledged, facade.GetAlarmSecure("conn", FireType, time, guid).AckState);
        }

        [Fact]
        public void DataSourcesAndPresetsComeFromTheDataFile()
        {
            var facade = Connect(42007);
            // Read from the working directory; First throws unless the file holds at least one
            // data source with presets and one without.
            var file = XDocument.Load("VxDataSources.xml").Root.Elements("DataSource").ToList();
            var ptz = file.First(x => x.Elements("Preset").Any());
            var fixedCamera = file.First(x => !x.Elements("Preset").Any());

            // Ids come back in the same order as the file lists them.
            Assert.Equal(file.Select(x => (string)x.Attribute("Id")), facade.GetDataSources().Select(x => x.Id));
            Assert.Equal(ptz.Elements("Preset").Select(x => (string)x.Attribute("Name")), facade.GetCameraPresets((string)ptz.Attribute("Id")).Select(x => x.Name));
            // A camera without presets answers null rather than an empty list, and so does an
            // unknown camera.
            Assert.Null(facade.GetCameraPresets((string)fixedCamera.Attribute("Id")));
            Assert.Null(facade.GetCameraPresets("no-such-camera"));
        }

        /// <summary>
        /// Only the first case, Main Door on cam-lobby, expects true; the other cases pair a camera
        /// with a preset that does not succeed or use an unknown camera.
        /// </summary>
        [Theory]
        [InlineData(42010, "cam-lobby", "Main Door", true)]
        [InlineData(42011, "cam-lobby", "Dock Door", false)]
        [InlineData(42012, "cam-hall", "Home", false)]
        [InlineData(42013, "no-such-camera", "Home", false)]
        public void SendGotoPresetNeedsThatPresetOnThatCamera(int port, string cameraId, string preset, bool expected)
        {
            var facade = Connect(port);
            Assert.Equal(expected, facade.SendGotoPreset(cameraId, preset));
        }

        [Fact]
        public void OperatorAckOnTheConsoleReachesTheEventDelegateForRegisteredSituationsOnly()
        {
            var facade = Connect(42020);
            facade.RegisterAccessControlDevice("ACS", AcsIp, 8080);
            facade.RegisterSituation3Beeps("Fire", "Fire Alarm", ServerSettings.AlarmSeverities.Critical, true);
            facade.RegisterSituation3Beeps("Muster", "Muster Alarm", ServerSettings.AlarmSeverities.High, true);
            // Clears both registrations, so after Fire alone is registered again, Muster is an
            // unregistered situation.
            facade.UnregisterSituations();
            Assert.True(facade.RegisterSituation3Beeps("Fire", "Fire Alarm", ServerSettings.AlarmSeverities.Critical, true));
            // Listening starts after the situations are registered and before any alarm is sent.
            facade.InitEventListening();

            var fire = "conn#" + Guid.NewGuid();
            var muster = "conn#" + Guid.NewGuid();
            facade.SendAlarm(fire, FireType, "src", DateTime.Now, Props("access_door", "D1"));
            facade.SendAlarm(muster, "external/JCIP2000/Muster Alarm", "src", DateTime.Now, Props("access_door", "D1"));
            // The console lists each event as its id, a tab and its type.
            Assert.Contains(fire + "\t" + FireType, Operator(42020, "events"));

            Operator(42020, "ack?id=" + Uri.EscapeDataString(fire));
            // Muster is acknowledged on the console too, yet no event for it may reach the
            // delegate.
            Operator(42020, "ack?id=" + Uri.EscapeDataString(muster));

            var received = Assert.Single(_received);
            Assert.Equal(fire, received.GeneratorDeviceId);
            Assert.Equal(Event.AckStates.Acknowledged, received.AckState);
            Assert.Contains("\tAcknowledged", Operator(42020, "events"));
            // A repeated ack of the same id answers NotFound, which WebClient raises as a
            // WebException carrying the HttpWebResponse.
            var notFound = Assert.Throws<WebException>(() => Operator(42020, "ack?id=" + Uri.EscapeDataString(fire)));
            Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)notFound.Response).StatusCode);
        }

        [Fact]
        public void AfterTheCoreDropsTheSessionTheNewOneStillDeliversOperatorAcks()
        {
            var facade = Connect(42022);
            facade.RegisterAccessControlDevice("ACS", AcsIp, 8080);
            facade.RegisterSituation3Beeps("Fire", "Fire Alarm", ServerSettings.AlarmSeverities.Critical, true);
            facade.InitEventListening();

            ((VXSystem)typeof(PelcoAPIFacade).GetField("connection", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(facade)).Dispose();
            // Waits for the facade to log a reconnect, locking Lines because the log is written
            // from other threads.
            Assert.True(DriverFixture.WaitUntil(() => { lock (_log.Lines) return _log.Lines.Any(l => l.Contains("Reconnect")); }, 8));
            // The console answers again only once the new session is up.
            Assert.True(DriverFixture.WaitUntil(() => { try { return Operator(42022, "events") != null; } catch (WebException) { return false; } }));
            Thread.Sleep(500);

            var fire = "conn#" + Guid.NewGuid();
            facade.SendAlarm(fire, FireType, "src", DateTime.Now, Props("access_door", "D1"));
            Operator(42022, "ack?id=" + Uri.EscapeDataString(fire));
            // Exactly one event arrives, through the new session.
            Assert.Equal(fire, Assert.Single(_received).GeneratorDeviceId);
        }

        [Fact]
        public void KeepAliveReconnectsAMissingConnectionAndDisposeEndsIt()
        {
            var logFolder = Path.Combine(_logFolder, "later");
            var facade = NewFacade(logFolder);
            // The log folder does not exist yet, so this first attempt fails; it is created
            // afterwards, and the listening started next has to connect on its own.
            Assert.Equal(Results.Value.Failure, facade.InitConnection("127.0.0.1", 42021, "admin", "pass", false, "key"));
            Directory.CreateDirectory(logFolder);
            facade.InitEventListening();

            // GetCameras turns non-null once the keep-alive has connected.
            Assert.True(DriverFixture.WaitUntil(() => facade.GetCameras() != null, 8));
            Operator(42021, "events");

            // Refresh answers Success on the live connection: no further reconnect.
            Thread.Sleep(5500);
            // After more than five seconds there is still exactly one "Reconnect" line.
            Assert.Single(_log.Lines, l => l.Contains("Reconnect"));

            facade.Dispose();
            Thread.Sleep(200);
            // After Dispose the facade answers null, and its console port no longer accepts
            // requests.
            Assert.Null(facade.GetCameras());
            Assert.Throws<WebException>(() => Operator(42021, "events"));
        }
    }
}
