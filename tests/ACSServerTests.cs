using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using P2000Server;
using Pelco.AccessControlIPC.ACSTypes;
using Xunit;

namespace Talrator.EvraBex.Tests
{
    /// <summary>The ACS server's answers to VideoXpert through the IPC server, computed from the P2000 stand-in's site.</summary>
    [Collection("Driver")]
    public class ACSServerTests
    {
        /// <summary>
        /// Guids of site items the tests address. The fixture and its site outlive a single test,
        /// so every test here that changes a door or an alarm leaves it at door code 0 or alarm
        /// state 4 before it ends.
        /// </summary>
        const string FrontEntrance = "ac63d10b-2de1-40e2-9fc0-40ca438a14bf", ServerRoom = "8933f2b4-5e1f-470e-a4c0-241c6278dc70";
        const string Maria = "20ea7ed4-67ad-453f-8cfe-cc5e2183a256";
        readonly DriverFixture _driver;

        public ACSServerTests(DriverFixture driver)
        {
            _driver = driver;
        }

        /// <summary>
        /// Escaping matters: an unescaped '#' would start the URL's fragment and cut the guid off
        /// the query value.
        /// </summary>
        static string Id(string guid) { return Uri.EscapeDataString(DriverFixture.Connection + "#" + guid); }

        /// <summary>
        /// The answer is read as T; a JSON null body, as for an unknown icon or a refused id, comes
        /// back as null.
        /// </summary>
        T Acs<T>(string methodAndQuery) { return JsonConvert.DeserializeObject<T>(_driver.Acs(methodAndQuery)); }

        /// <summary>
        /// Reads the door straight from the site, with none of the refresh lag that AccessPoint
        /// has; First throws if the guid is not in the site.
        /// </summary>
        SiteTerminal Door(string guid) { return _driver.Site.Terminals.First(t => t.Guid == new Guid(guid)); }

        SiteAlarm Alarm(string guid) { return _driver.Site.Alarms.First(a => a.Guid == new Guid(guid)); }

        /// <summary>
        /// IACSServer has no call for a single access point, so the whole list is fetched and
        /// searched for the prefixed id.
        /// </summary>
        ACSAccessPoint AccessPoint(string guid)
        {
            return Acs<List<ACSAccessPoint>>("GetAccessPointList").First(a => a.Id == DriverFixture.Connection + "#" + guid);
        }

        /// <summary>Each call starts a background refresh when none runs, so a later call shows the site's state.</summary>
        ACSAccessPointStatus RefreshedStatus(string guid, ACSAccessPointStatus expected)
        {
            // The result of WaitUntil is not checked; the status is read once more so that a
            // timeout shows up in the caller's Assert.Equal as the stale status rather than as a
            // bare false.
            DriverFixture.WaitUntil(() => AccessPoint(guid).Status == expected);
            return AccessPoint(guid).Status;
        }

        [Fact]
        public void AccessPointListHoldsTheSitesDoorsWithStatesAndCameras()
        {
            var list = Acs<List<ACSAccessPoint>>("GetAccessPointList");
            // Names are sorted before comparing, so the order of the list itself is not checked.
            Assert.Equal(new[] { "Front Entrance", "Loading Dock", "Server Room" }, list.Select(a => a.Name).OrderBy(n => n));
            var front = list.First(a => a.Name == "Front Entrance");
            Assert.Equal(DriverFixture.Connection + "#" + FrontEntrance, front.Id);
            Assert.Equal(ACSAccessPointStatus.LOCKED, front.Status);
            Assert.Equal(new[] { "cam-lobby", "cam-hall" }, front.AssociatedCameras);
            Assert.Equal(ACSAccessPointStatus.UNLOCKED, list.First(a => a.Name == "Loading Dock").Status);
            Assert.Empty(list.First(a => a.Name == "Server Room").AssociatedCameras);
        }

        [Theory]
        [InlineData(0, ACSAccessPointStatus.LOCKED)]
        [InlineData(5, ACSAccessPointStatus.UNLOCKED)]
        [InlineData(8, ACSAccessPointStatus.UNLOCKED)]
        [InlineData(2, ACSAccessPointStatus.FAULT)]
        [InlineData(1, ACSAccessPointStatus.FAULT)]
        [InlineData(6, ACSAccessPointStatus.FAULT)]
        [InlineData(7, ACSAccessPointStatus.FAULT)]
        public void DoorStatusCodeMapsToAccessPointState(int code, ACSAccessPointStatus expected)
        {
            // The rows map door codes 0 to LOCKED, 5 and 8 to UNLOCKED, and 1, 2, 6 and 7 to
            // FAULT; the status is polled because the access point list shows the site's change
            // only after a refresh.
            _driver.Site.SetDoor(Door(ServerRoom), code);
            try
            {
                Assert.Equal(expected, RefreshedStatus(ServerRoom, expected));
            }
            finally
            {
                // Waiting for LOCKED as well keeps the next test from starting while a refresh
                // could still report this row's status.
                _driver.Site.SetDoor(Door(ServerRoom), 0);
                RefreshedStatus(ServerRoom, ACSAccessPointStatus.LOCKED);
            }
        }

        [Fact]
        public void UnlockOpensTheDoorAndItIsLockedAgainAfterTheDelay()
        {
            // The clock starts before the request, so the measured 1.9 seconds include the call
            // itself. The Status query value is what the IPC server turns into the ACSAccessPoint
            // argument, and the door must read 5 as soon as the call returns.
            var clock = Stopwatch.StartNew();
            Assert.True(Acs<bool>("SetAccessPointState?Id=" + Id(ServerRoom) + "&Status=UNLOCKED"));
            Assert.Equal(5, Door(ServerRoom).Status);
            Assert.True(DriverFixture.WaitUntil(() => Door(ServerRoom).Status == 0));
            Assert.True(clock.Elapsed.TotalSeconds >= 1.9, "relocked after " + clock.Elapsed);
        }

        [Fact]
        public void LockLocksTheDoor()
        {
            // Code 5 maps to UNLOCKED, so the lock has a change to make and the check on code 0
            // proves the call did it.
            _driver.Site.SetDoor(Door(FrontEntrance), 5);
            Assert.True(Acs<bool>("SetAccessPointState?Id=" + Id(FrontEntrance) + "&Status=LOCKED"));
            Assert.Equal(0, Door(FrontEntrance).Status);
        }

        [Fact]
        public void AlarmListHoldsTheSitesAlarms()
        {
            var list = Acs<List<ACSAlarm>>("GetAlarmList");
            // Both sides are sorted, so each site alarm must appear exactly as often under its
            // prefixed guid, in any order.
            Assert.Equal(_driver.Site.Alarms.Select(a => DriverFixture.Connection + "#" + a.Guid).OrderBy(i => i), list.Select(a => a.Id).OrderBy(i => i));
            var comms = list.First(a => a.Name == "Comms Loss");
            Assert.Equal(ACSAlarmState.No, comms.State);
            Assert.True(comms.Controllable);
            Assert.False(list.First(a => a.Name == "Lobby Camera Video Loss").Controllable);
        }

        [Theory]
        [InlineData(1, ACSAlarmState.Yes)]
        [InlineData(2, ACSAlarmState.Yes)]
        [InlineData(3, ACSAlarmState.No)]
        [InlineData(4, ACSAlarmState.Yes)]
        public void AlarmStateMapsToYesOrNo(int state, ACSAlarmState expected)
        {
            // Site states 1, 2 and 4 read as Yes and 3 as No. GetAlarm is given the guid with an
            // S_ prefix and the answer keeps it; the list is checked too, so both calls must
            // agree.
            const string area = "af9a5972-c976-4d15-b5a6-73937e306f56";
            Alarm(area).State = state;
            try
            {
                var alarm = Acs<ACSAlarm>("GetAlarm?Id=" + Id("S_" + area));
                Assert.Equal(DriverFixture.Connection + "#S_" + area, alarm.Id);
                Assert.Equal("Server Room Area", alarm.Name);
                Assert.Equal(expected, alarm.State);
                Assert.Equal(expected, Acs<List<ACSAlarm>>("GetAlarmList").First(a => a.Name == "Server Room Area").State);
            }
            finally
            {
                Alarm(area).State = 4;
            }
        }

        [Theory]
        [InlineData("No", 3)]
        [InlineData("Yes", 2)]
        public void SetAlarmStateSendsTheMappedState(string state, int siteState)
        {
            // The alarm starts at 4 so both rows show a change: No is sent as site state 3 and Yes
            // as 2. Here the bare guid is passed, unlike GetAlarm and AckAlarm, which take it with
            // S_.
            const string dryContact = "bc31cb75-b9f9-448a-a478-c268f46866d9";
            Alarm(dryContact).State = 4;
            try
            {
                Assert.True(Acs<bool>("SetAlarmState?alarmId=" + Id(dryContact) + "&state=" + state));
                Assert.Equal(siteState, Alarm(dryContact).State);
            }
            finally
            {
                Alarm(dryContact).State = 4;
            }
        }

        [Fact]
        public void AckAlarmAcknowledgesTheSitesAlarm()
        {
            // Acknowledging moves the site alarm from 4 to 3 and stores the driver's fixed
            // response text on it.
            const string motion = "bf055359-487d-462d-96ec-8a3b93feee01";
            Alarm(motion).State = 4;
            try
            {
                Assert.True(Acs<bool>("AckAlarm?alarmId=" + Id("S_" + motion)));
                Assert.Equal(3, Alarm(motion).State);
                Assert.Equal("by Pelco VideoXpert Integration driver via ACV", Alarm(motion).Response);
            }
            finally
            {
                Alarm(motion).State = 4;
            }
        }

        [Fact]
        public void UserListHoldsTheCardholdersAndGetUserOne()
        {
            var list = Acs<List<ACSUser>>("GetUserList");
            Assert.Equal(new[] { "John Smith", "Maria Garcia", "Wei Chen" }, list.Select(u => u.Name).OrderBy(n => n));
            var maria = Acs<ACSUser>("GetUser?Id=" + Id(Maria));
            Assert.Equal(DriverFixture.Connection + "#" + Maria, maria.Id);
            Assert.Equal("Maria Garcia", maria.Name);
        }

        [Fact]
        public void UserImageIsAJpegThatFitsIn320x240()
        {
            // Json.NET carries a byte array as base64, so Acs<byte[]> yields the image bytes; the
            // picture must be a JPEG of exactly 320 by 240.
            using (var image = Image.FromStream(new MemoryStream(Acs<byte[]>("GetUserImage?imageId=" + Id(Maria)))))
            {
                Assert.Equal(ImageFormat.Jpeg, image.RawFormat);
                Assert.Equal(new Size(320, 240), image.Size);
            }
        }

        [Fact]
        public void IconsSystemAndSetSystemStatus()
        {
            // Icons come in a fixed order, AlarmOn then AlarmOff, each with its state and a
            // non-empty image; an id outside the list gives null. SetSystemStatus answers false,
            // matching SupportsSetStatus.
            var icons = Acs<List<ACSIcon>>("GetIconList");
            Assert.Equal(new[] { "AlarmOn:Yes", "AlarmOff:No" }, icons.Select(i => i.Id + ":" + i.State));
            Assert.All(icons, i => Assert.NotEmpty(i.IconImage));
            Assert.Equal("No", Acs<ACSIcon>("GetIcon?Id=AlarmOff").State);
            Assert.Null(Acs<ACSIcon>("GetIcon?Id=AlarmBlink"));
            var system = Acs<ACSSystem>("GetSystem");
            Assert.Equal("JCIP2000", system.Manufacturer);
            Assert.False(system.SupportsSetStatus);
            Assert.False(Acs<bool>("SetSystemStatus?status=Normal"));
        }

        [Theory]
        [InlineData("AckAlarm?alarmId={0}", "false")]
        [InlineData("SetAlarmState?alarmId={0}&state=No", "false")]
        [InlineData("SetAccessPointState?Id={0}&Status=LOCKED", "false")]
        [InlineData("GetAlarm?Id={0}", "null")]
        [InlineData("GetUserImage?imageId={0}", "null")]
        public void IdWithoutHashOrUnknownConnectionIsRefused(string call, string answer)
        {
            // The raw body is compared, so 'false' and 'null' are the JSON for a refused call. The
            // first id has no '#' at all; the second has one but names a connection other than the
            // fixture's.
            Assert.Equal(answer, _driver.Acs(string.Format(call, Uri.EscapeDataString(Maria))));
            Assert.Equal(answer, _driver.Acs(string.Format(call, Uri.EscapeDataString("127.0.0.1:1#" + Maria))));
        }
    }
}
