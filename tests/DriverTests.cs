/*
 * Exercises the one driver that the shared "Driver" fixture starts. Each test sends a panel event
 * file to the driver's event port, then polls the VX event list over HTTP until an event with the
 * expected generator id appears, and checks its situation type, properties and JSON "_data".
 * Generator ids are the panel connection, a "#" and the alarm or message GUID. Some tests count
 * log lines to prove side effects such as camera presets and cached badge lookups, query the ACS
 * server through the fixture, or change the fixture's Site directly. Because all tests share one
 * driver, one log and one event list, counts are compared with a starting value and events are
 * found by id, never by position.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Pelco.AccessControlIPC.ACSTypes;
using Xunit;

namespace Talrator.EvraBex.Tests
{
    /// <summary>Panel messages sent as the P2000 sends them, and VX acknowledgements, through the running driver.</summary>
    [Collection("Driver")]
    public class DriverTests
    {
        const string C = DriverFixture.Connection + "#";
        /// <summary>
        /// These GUIDs come from the input-point event file and are also the text replaced when
        /// that file is rewritten below.
        /// </summary>
        const string InputAlarm = "54e770bf-1ea5-405c-9ffa-c797c619cdec", FrontEntrance = "ac63d10b-2de1-40e2-9fc0-40ca438a14bf";
        readonly DriverFixture _driver;

        public DriverTests(DriverFixture driver)
        {
            _driver = driver;
        }

        /// <summary>Sends the file and answers the one VX event with that generator id.</summary>
        string[] SendAndWait(string eventFile, string generatorId)
        {
            // The driver answers each event with an HTTP status line, and anything other than 200
            // OK fails before the wait.
            Assert.Equal("HTTP/1.1 200 OK", _driver.Send(eventFile).Trim());
            // WaitForVxEvent gives null after 10 s when nothing arrives, and the next line turns
            // that into a failure.
            var vx = _driver.WaitForVxEvent(generatorId);
            Assert.NotNull(vx);
            return vx;
        }

        static void Has(string[] vx, params string[] properties)
        {
            // Each property must equal a whole tab-separated field of the event, such as
            // "Site=HQ".
            foreach (var p in properties) Assert.Contains(p, vx);
        }

        static void HasData(string[] vx, string key, string value)
        {
            // The serializer builds the quoted key and value, so quoting matches the driver's
            // JSON, and the pair is searched for as text in the first field that starts with
            // "_data=".
            Assert.Contains(JsonConvert.SerializeObject(key) + ":" + JsonConvert.SerializeObject(value), vx.First(p => p.StartsWith("_data=")));
        }

        /// <summary>
        /// This counts matching lines over the whole run, so tests compare counts before and after
        /// rather than absolute values.
        /// </summary>
        int Count(string text) { return _driver.LogLines().Count(l => l.Contains(text)); }

        /// <summary>
        /// Each row gives the event file, the situation type suffix, the alarm GUID and one detail
        /// property the event must carry.
        /// </summary>
        [Theory]
        [InlineData("alarm-fire.xml", "Fire Alarm", "cde38208-bcf1-4c13-b042-4a1cda437425", "Alarm Type=FireAlarmZone")]
        [InlineData("alarm-muster.xml", "Muster Alarm", "b8b410b0-53f3-46b0-9948-f5bbf2ea2c5a", "Alarm Type=MusterRunning")]
        [InlineData("alarm-loop-tamper.xml", "Loop Tamper Alarm", "fa54fe8f-c738-4310-b598-19ac020aded7", "Alarm Type=LoopTamper")]
        [InlineData("alarm-intrusion.xml", "Intrusion Alarm", "1af596a2-786b-46bc-86ff-0c0b1c30629a", "Alarm Type=IntrusionZone")]
        [InlineData("alarm-guard-tour.xml", "Guard Tour Alarm", "26f87346-ffb4-4884-be09-6dacc51ca6f5", "Alarm Type=GuardTour")]
        [InlineData("alarm-av-video-loss.xml", "AV Video Loss Alarm", "f1ae6f2b-639b-4745-a179-00f839396355", "Alarm Type=AVVideoLoss")]
        [InlineData("alarm-av-system.xml", "AV System Alarm", "784e3ac4-416c-4862-b9ef-b4fc79b19f87", "Alarm Type=AVSystem")]
        [InlineData("alarm-av-motion.xml", "AV Motion Alarm", "bf055359-487d-462d-96ec-8a3b93feee01", "Alarm Type=AVMotion")]
        [InlineData("alarm-av-dry-contact.xml", "AV Dry Contact Alarm", "bc31cb75-b9f9-448a-a478-c268f46866d9", "Alarm Type=AVDryContact")]
        [InlineData("alarm-area.xml", "Area Alarm", "af9a5972-c976-4d15-b5a6-73937e306f56", "Area Name=Server Room Area")]
        [InlineData("alarm-generic.xml", "Alarm", "0c3fdb92-180d-4c0a-aa11-ff5fcd0c05f5", "Alarm Type=Generic")]
        public void EachAlarmKindBecomesOneVxEventOfItsSituationType(string eventFile, string type, string alarmGuid, string detail)
        {
            var vx = SendAndWait(eventFile, C + alarmGuid);
            Assert.Equal("external/JCIP2000/" + type, vx[1]);
            Has(vx, "Type=" + type, "Site=HQ", detail);
            HasData(vx, "alarm_id", C + alarmGuid);
            // Single over the whole list checks that no second event was raised under this id.
            Assert.Single(DriverFixture.VxEvents(), e => e[0] == C + alarmGuid);
        }

        [Fact]
        public void InputPointAlarmOnTheLinkedTerminalIsAcknowledgedFromThePanelAndSecured()
        {
            // A starting count is needed because earlier tests may already have logged the same
            // preset line.
            int presets = Count("GotoPreset Main Door Camera cam-lobby");
            var vx = SendAndWait("alarm-input-point.xml", C + InputAlarm);
            // The terminal's link replaces the default "Input Point Alarm" type with its own
            // situation type, as the unlinked case at the end shows.
            Assert.Equal("external/JCIP2000/Front Entrance Input", vx[1]);
            Has(vx, "access_point_id=" + C + FrontEntrance, "access_point_name=Front Entrance", "Unacknowledged");
            HasData(vx, "device_id", C + FrontEntrance);
            // The linked cameras are listed in order as data_source_id and data_source_id_1.
            HasData(vx, "data_source_id", "cam-lobby");
            HasData(vx, "data_source_id_1", "cam-hall");
            // The preset move is logged asynchronously, so the count is polled, and no "Unable to
            // find preset" line may have appeared.
            Assert.True(DriverFixture.WaitUntil(() => Count("GotoPreset Main Door Camera cam-lobby") > presets));
            Assert.Equal(0, Count("Unable to find preset"));

            // A panel operator's acknowledgement acknowledges the VX event.
            _driver.Send("alarm-input-point-acknowledged.xml");
            // Field 3 of an event holds its acknowledgement state, and First throws if the event
            // is gone.
            Assert.True(DriverFixture.WaitUntil(() => DriverFixture.VxEvents().First(e => e[0] == C + InputAlarm)[3] == "Acknowledged"));

            // Back to Secure, already acknowledged: the #S_ copy goes out under the link's situation type
            // (the link applies to the secure situation too) and is acknowledged at once.
            var secure = SendAndWait("alarm-input-point-secure.xml", C + "S_" + InputAlarm);
            Assert.Equal("external/JCIP2000/Front Entrance Input", secure[1]);
            Assert.Contains("Type=Input Point Alarm Secure", secure);
            Assert.True(DriverFixture.WaitUntil(() => DriverFixture.VxEvents().First(e => e[0] == C + "S_" + InputAlarm)[3] == "Acknowledged"));
            // The secure copy is a separate event, and the original id must still occur exactly
            // once.
            Assert.Single(DriverFixture.VxEvents(), e => e[0] == C + InputAlarm);

            // An input point alarm of a terminal with no link keeps its own situation type and no access point.
            string other = Guid.NewGuid().ToString(), file = Path.GetTempFileName();
            // The copy gets a new alarm GUID and another terminal's GUID and name, and that
            // terminal has no link.
            File.WriteAllText(file, File.ReadAllText("data/events/alarm-input-point.xml").Replace(InputAlarm, other)
                .Replace(FrontEntrance, "8933f2b4-5e1f-470e-a4c0-241c6278dc70").Replace(">Front Entrance<", ">Server Room<"));
            var unlinked = SendAndWait(file, C + other);
            File.Delete(file);
            Assert.Equal("external/JCIP2000/Input Point Alarm", unlinked[1]);
            // Without a link, no access_point fields are added.
            Assert.DoesNotContain(unlinked, p => p.StartsWith("access_point"));
        }

        [Fact]
        public void BadgeDataCarriesUserIdAndBadgeLookupsAreCached()
        {
            // Badge data carries user_id as the connection-prefixed GUID of the badge's user.
            HasData(SendAndWait("badge.xml", C + "76052c69-13e4-4435-a5e3-703fdeff06b7"), "user_id", C + "20ea7ed4-67ad-453f-8cfe-cc5e2183a256");

            // Elevator and time-override data share badge 1001 on site HQ: one BadgeGetInfoDetailed for both.
            int asked = Count("BadgeGetInfoDetailed");
            var elevator = SendAndWait("elevator.xml", C + "791c07c4-962c-4642-98a9-ef93360a7c52");
            // The second message must be answered from the badge lookup the first one made, and
            // counting from asked leaves out lookups logged by earlier sends.
            var timeOverride = SendAndWait("time-override.xml", C + "9a54eb1d-42fe-4494-996f-8cabce4e467b");
            string john = C + "5f4e1b4d-2005-4c59-b2f0-ca9b96a59a80";
            HasData(elevator, "user_id", john);
            HasData(timeOverride, "user_id", john);
            Assert.Equal(1, Count("BadgeGetInfoDetailed") - asked);
        }

        [Fact]
        public void AuditMessageBecomesAVxEvent()
        {
            var vx = SendAndWait("audit.xml", C + "bc7d90c4-e72c-452b-88ba-85bd5b6b7503");
            Assert.Equal("external/JCIP2000/Audit Message", vx[1]);
            // The audit's action and message details pass through as event properties.
            Has(vx, "Action=Unlock", "Message Details=Front Entrance unlocked by Panel Operator Jones - Unlock");
        }

        [Fact]
        public void RealTimeDataTakesItsSubSituationAndRefreshesTheAccessPointState()
        {
            const string dock = "c9a25c1e-34ef-4b64-9f7e-0bd2b055e1e6";
            // Each call reads the access point list as JSON from the ACS server and picks the dock
            // door by its connection-prefixed id.
            Func<ACSAccessPointStatus> status = () => JsonConvert.DeserializeObject<ACSAccessPoint[]>(_driver.Acs("GetAccessPointList")).First(a => a.Id == C + dock).Status;
            var door = _driver.Site.Terminals.First(t => t.Guid == new Guid(dock));
            // The door is set to state 0 on the panel before the event. After the refresh it must
            // read as LOCKED, and the finally block sets it back to 5, which reads as UNLOCKED.
            _driver.Site.SetDoor(door, 0);
            try
            {
                var vx = SendAndWait("real-time-data.xml", C + "3d868b3b-c18a-4723-88d4-ea0b149e3b47");
                Assert.Equal("external/JCIP2000/Reader Forced Open", vx[1]);
                Assert.Contains("Type=Reader Forced Open", vx);
                // The refresh asks the door's status; the list's first answer is the cache as that refresh left it.
                Func<int> at = () => _driver.LogLines().FindIndex(l => l.StartsWith("ACSServer.UpdateACPState(" + DriverFixture.Connection + ", " + dock));
                // Waits for the UpdateACPState line for this door and then a later "Response ["
                // line that names it.
                Assert.True(DriverFixture.WaitUntil(() => at() >= 0 && _driver.LogLines().Skip(at()).Any(l => l.StartsWith("Response [") && l.Contains(dock))));
                // The short pause gives the driver time to store the answer before the list is
                // read.
                System.Threading.Thread.Sleep(200);
                Assert.Equal(ACSAccessPointStatus.LOCKED, status());
            }
            finally
            {
                _driver.Site.SetDoor(door, 5);
                // Restores the shared site for the other tests, and the wait's result is ignored,
                // so cleanup never fails the test.
                DriverFixture.WaitUntil(() => status() == ACSAccessPointStatus.UNLOCKED);
            }
        }

        [Fact]
        public void MessageOfADisabledSituationSendsNothing()
        {
            // The driver still answers 200 OK when the situation is disabled.
            Assert.Equal("HTTP/1.1 200 OK", _driver.Send("alarm-av-behavior.xml").Trim());
            // The skip line names the situation type and the event time taken from the event file.
            Assert.True(DriverFixture.WaitUntil(() => Count("SendAlarm Skipping: external/JCIP2000/AV Behavior Alarm at 2025-03-14T09:24:00 - Situation Disabled") > 0));
            Assert.DoesNotContain(DriverFixture.VxEvents(), e => e[0] == C + "901526e4-0003-42a1-a675-565543dd7764");
        }

        [Fact]
        public void VxOperatorAcknowledgementAcknowledgesThePanelAlarm()
        {
            const string loopTamper = "fa54fe8f-c738-4310-b598-19ac020aded7";
            // The alarm object lives in the fixture's Site, so the test sees its State change
            // directly.
            var alarm = _driver.Site.Alarms.First(a => a.Guid == new Guid(loopTamper));
            _driver.Send("alarm-loop-tamper.xml");
            Assert.NotNull(_driver.WaitForVxEvent(C + loopTamper));
            // Before acknowledgement the panel holds the alarm at state 4, and the VX
            // acknowledgement must move it to 3.
            Assert.Equal(4, alarm.State);
            using (var web = new WebClient())
            {
                // The ack request goes to the VX port with the generator id escaped for the query
                // string.
                web.DownloadString("http://127.0.0.1:41080/ack?id=" + Uri.EscapeDataString(C + loopTamper));
            }
            Assert.True(DriverFixture.WaitUntil(() => alarm.State == 3));
        }
    }
}
