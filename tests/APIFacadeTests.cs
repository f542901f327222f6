using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using P2000Server;
using Talrator.EvraBex.Server.SDKDriver;
using Xunit;
using static Talrator.EvraBex.Server.SDKDriver.JCIP2000Commands;

namespace Talrator.EvraBex.Tests
{
    /// <summary>The P2000 stand-in serving the shipped site, and an APIFacade connected to it.</summary>
    public class P2000Connection : IDisposable
    {
        public const int RpcPort = 42200, RmsPort = 42300;
        public const string User = "vxdriver", Password = "P2000-stand-in";
        /// <summary>
        /// Test data is looked up beside the test assembly, so the data folder has to be in the
        /// output directory.
        /// </summary>
        public static readonly string DataDir = Path.Combine(Path.GetDirectoryName(typeof(APIFacadeTests).Assembly.Location), "data");
        /// <summary>
        /// Field initializers run in order before the constructor body, so the server is up before
        /// Connect is called.
        /// </summary>
        public readonly P2000RpcServer Server = new P2000RpcServer(P2000Site.Load(Path.Combine(DataDir, "site.xml")), "127.0.0.1", RpcPort);
        public readonly APIFacade Facade = new APIFacade(new TestLog(), "UTC");
        /// <summary>
        /// Only events whose DataType is Event are queued. An event that no test takes stays queued
        /// and is what the next TryTake returns.
        /// </summary>
        public readonly BlockingCollection<APIFacade.APIEvent> Events = new BlockingCollection<APIFacade.APIEvent>();
        public readonly bool Connected;

        public P2000Connection()
        {
            // The handler is attached before Connect, so an event that arrives as soon as the
            // connection is up is not missed.
            Facade.EventNotifier += (sender, e) => { if (e.DataType == PelcoDataType.Event) Events.Add(e); };
            Connected = Facade.Connect("127.0.0.1", RpcPort, RmsPort, User, Password);
        }

        public void Dispose()
        {
            // The facade disconnects before the server it talks to is stopped.
            Facade.Disconnect();
            Server.Dispose();
        }
    }

    public class APIFacadeTests : IClassFixture<P2000Connection>
    {
        static readonly Guid MainCampus = new Guid("9613dd72-f0d1-4a06-b872-c2e28d3a06dc"), LobbyPanel = new Guid("201fafa1-46b1-4ec9-ae00-9f4417a0adcb");
        static readonly Guid FrontEntrance = new Guid("ac63d10b-2de1-40e2-9fc0-40ca438a14bf"), ServerRoom = new Guid("8933f2b4-5e1f-470e-a4c0-241c6278dc70");
        static readonly Guid LoadingDock = new Guid("c9a25c1e-34ef-4b64-9f7e-0bd2b055e1e6"), ServerRoomContact = new Guid("0c71fde7-87a7-4f80-b552-52b04059425e");
        static readonly Guid LobbySiren = new Guid("c59b5ff4-02d5-4883-abd9-aa5c3968e0b8"), ServerRoomStrobe = new Guid("7a638a55-d6be-403c-a9c1-c07c2948c755");
        static readonly Guid FrontEntranceAlarm = new Guid("54e770bf-1ea5-405c-9ffa-c797c619cdec"), Lockdown = new Guid("771d4c9e-824a-45fe-b9af-0556d6864531");
        static readonly Guid JohnSmith = new Guid("5f4e1b4d-2005-4c59-b2f0-ca9b96a59a80"), MariaGarcia = new Guid("20ea7ed4-67ad-453f-8cfe-cc5e2183a256");

        readonly P2000Connection _p2000;
        readonly APIFacade _facade;

        public APIFacadeTests(P2000Connection p2000)
        {
            _p2000 = p2000;
            _facade = p2000.Facade;
            // Every test depends on the shared connection; checking here makes each test fail at
            // once if Connect failed.
            Assert.True(p2000.Connected);
        }

        [Fact]
        public void VersionPartitionsPanelsComponentsTerminalsAndDeviceTree()
        {
            // Queries are made both by guid and by partition or panel name, and the two forms must
            // give the same items; Lobby Panel holds 2 terminals, 3 inputs and 2 outputs.
            Assert.Equal(3, _facade.P2000GetVersion(P2000Connection.User, P2000Connection.Password).MajorVersion);
            Assert.Equal(new[] { "Main Campus", "Warehouse" }, _facade.PartitionGetList().Select(p => p.PartitionName));
            Assert.Equal("CK721-A", _facade.PanelGetList(MainCampus).Single().ItemModel);
            Assert.Equal(LobbyPanel, _facade.PanelGetList("Main Campus").Single().ItemGuid);
            var components = _facade.PanelGetComponents(LobbyPanel, MainCampus);
            Assert.Equal(new[] { 2, 3, 2 }, new[] { components.Terminals.Count, components.Inputs.Count, components.Outputs.Count });
            Assert.Equal("Front Entrance", _facade.PanelGetComponents("Lobby Panel", "Main Campus").Inputs[0].TerminalName);
            Assert.True(_facade.TerminalGetList(MainCampus).All(t => t.IsReaderTerminal && t.PanelName == "Lobby Panel"));
            var tree = _facade.getDeviceTree();
            Assert.Equal(new[] { "Lobby Panel", "Warehouse Panel" }, tree.DeviceTreePartitions.Select(p => p.Panels.Single().Panel.ItemName));
            Assert.Equal("Loading Dock", tree.DeviceTreePartitions[1].Panels[0].Components.Terminals.Single().ItemName);
        }

        [Fact]
        public void ConnectFailsWithAWrongPasswordOrABusyRmsPort()
        {
            var facade = new APIFacade(new TestLog(), "UTC");
            // RmsPort + 1 keeps this facade off the fixture's event port, so the wrong password is
            // the only reason left for the failure.
            Assert.False(facade.Connect("127.0.0.1", P2000Connection.RpcPort, P2000Connection.RmsPort + 1, P2000Connection.User, "wrong"));
            Assert.Equal("Invalid user name or password", facade.ErrorMessage);
            // The fixture's facade listens on the rms port: no events could reach this one.
            Assert.False(new APIFacade(new TestLog(), "UTC").Connect("127.0.0.1", P2000Connection.RpcPort, P2000Connection.RmsPort, P2000Connection.User, P2000Connection.Password));
        }

        [Fact]
        public void Alarms()
        {
            // Casting null to Guid? picks the guid overload, since a bare null would fit the
            // partition-name overload as well; null lists every partition's alarms, 13 in the
            // site.
            Assert.Equal(13, _facade.AlarmGetList((Guid?)null).Count);
            var alarm = _facade.AlarmGetList(MainCampus).Single(a => a.ItemGuid == FrontEntranceAlarm);
            Assert.Equal(new object[] { Alarm.AlarmStates.Pending, Alarm.AlarmTypes.PanelInputPoint, true }, new object[] { alarm.AlarmState, alarm.AlarmType, alarm.IsAlarmAckRequired });
            Assert.Equal(_facade.AlarmGetList(MainCampus).Count, _facade.AlarmGetList("Main Campus").Count);
            // The alarm is acknowledged with a note, then its item state is set to Secure, which
            // reads back as item state 0.
            Assert.True(_facade.AlarmUpdate(FrontEntranceAlarm, Alarm.AlarmStates.Ack, "by test"));
            Assert.Equal(Alarm.AlarmStates.Ack, _facade.AlarmGetState(FrontEntranceAlarm));
            Assert.True(_facade.AlarmUpdateItemState(FrontEntranceAlarm, Alarm.ItemStates.Secure));
            Assert.Equal(0, (int)_facade.AlarmGetList(MainCampus).Single(a => a.ItemGuid == FrontEntranceAlarm).AlarmItemState);
            // An unknown guid gives false from AlarmUpdate and state 0 from AlarmGetState, not an
            // exception.
            Assert.False(_facade.AlarmUpdate(Guid.NewGuid(), Alarm.AlarmStates.Ack));
            Assert.Equal(0, (int)_facade.AlarmGetState(Guid.NewGuid()));

            // AlarmCreate returns the raw reply, which holds a <string> value; the new alarm is
            // pending in Main Campus and is found by the name Test, so Single fails if more than
            // one is created.
            Assert.Contains("<string>", _facade.AlarmCreate(alarm.AlarmTypeGuid, MainCampus));
            Assert.Equal(Alarm.AlarmStates.Pending, _facade.AlarmGetList("Main Campus").Single(a => a.ItemName == "Test").AlarmState);
        }

        [Fact]
        public void CardholdersAndBadges()
        {
            // A null partition lists all three cardholders; CardHolderGetList called directly with
            // the facade's commandResponse must give the same two Main Campus names in the same
            // order as the facade.
            Assert.Equal(3, _facade.GetCardHolders(null).Count);
            Assert.Equal(new[] { "Smith", "Garcia" }, _facade.GetCardHolders(MainCampus).Select(c => c.CardHolderLastName));
            Assert.Equal(new[] { "Smith", "Garcia" }, CardHolder.CardHolderGetList(P2000Connection.User, P2000Connection.Password, "Main Campus", _facade.commandResponse).Select(c => c.CardHolderLastName));
            // A badge is looked up by number and site name; under a site that does not hold it,
            // the answer is still an object, with an empty cardholder guid.
            var badge = _facade.BadgeGetInfoDetailed("2001", "HQ");
            Assert.Equal(new object[] { 2001, "Maria", MariaGarcia }, new object[] { badge.BadgeNumber, badge.CardholderFirstName, badge.CardholderGuid });
            Assert.Equal(Guid.Empty, _facade.BadgeGetInfoDetailed("2001", "Elsewhere").CardholderGuid);
            // The badge list is the raw reply, in which each badge number is an i4 integer element
            // as in XML-RPC.
            string badges = _facade.CardholderGetBadgeList(JohnSmith, MainCampus);
            Assert.True(badges.Contains("<i4>1001</i4>") && badges.Contains("<i4>1002</i4>"));
            // Maria's photo is 640 pixels wide and is disposed after the check; John has no photo,
            // which gives null.
            using (var photo = _facade.GetCardHolderImage(MariaGarcia)) Assert.Equal(640, photo.Width);
            Assert.Null(_facade.GetCardHolderImage(JohnSmith));
        }

        [Fact]
        public void Doors()
        {
            Assert.Equal(new[] { FrontEntrance, ServerRoom }, _facade.DoorGetList(MainCampus).Select(d => d.ItemGuid));
            Assert.Equal("Lobby Panel", _facade.DoorGetList("Main Campus")[0].PanelName);
            // The door changes made here stay in the shared site: Unlocked, then Locked, Unlocked
            // again for a timed unlock, and Disabled after DoorEnable with false.
            Assert.True(_facade.DoorUnlock(FrontEntrance));
            Assert.Equal(Door.DoorStatus.DoorStatusCodes.Unlocked, _facade.DoorGetStatus(FrontEntrance).Status);
            Assert.True(_facade.DoorLock("Front Entrance", "Main Campus"));
            Assert.Equal(Door.DoorStatus.DoorStatusCodes.Locked, _facade.DoorGetStatus("Front Entrance", "Main Campus").Status);
            Assert.True(_facade.DoorTimedUnlock(ServerRoom, 60) && _facade.DoorGetStatus(ServerRoom).Status == Door.DoorStatus.DoorStatusCodes.Unlocked);
            Assert.True(_facade.DoorEnable(ServerRoom, false) && _facade.DoorGetStatus(ServerRoom).Status == Door.DoorStatus.DoorStatusCodes.Disabled);
            // DoorUnlockAll with false on the Warehouse partition leaves Loading Dock reading
            // Locked.
            Assert.True(_facade.DoorUnlockAll(false, "Warehouse") && _facade.DoorGetStatus(LoadingDock).Status == Door.DoorStatus.DoorStatusCodes.Locked);
            Assert.False(_facade.DoorLock(Guid.NewGuid()));

            // Schedule times are compared through the 's' format, which stops at whole seconds, so
            // the fraction of a second in DateTime.Now does not have to survive the round trip.
            DateTime when = DateTime.Now.AddHours(1);
            Assert.True(_facade.DoorLockScheduled(ServerRoom, when));
            var scheduled = _facade.DoorGetScheduled("Server Room", "Main Campus").Single();
            Assert.Equal(new object[] { Door.DoorScheduledAction.ScheduledAction.Lock, when.ToString("s") }, new object[] { scheduled.Action, scheduled.ScheduledTime.ToString("s") });
            Assert.True(_facade.DoorTimedUnlockScheduled(FrontEntrance, 30, when));
            Assert.Equal(30, _facade.DoorGetScheduled(FrontEntrance).Single(s => s.Action == Door.DoorScheduledAction.ScheduledAction.TimedOverrideUnlock).DoorTimedOverride);
            // DoorGetAllScheduled is looked up by action; its Lock entry must be the Server Room
            // schedule made above.
            Assert.Equal(ServerRoom, _facade.DoorGetAllScheduled(MainCampus)[Door.DoorScheduledAction.ScheduledAction.Lock].ItemGuid);
            // Deleting by id empties the Server Room's schedule, and a second delete of the same
            // id answers false.
            Assert.True(_facade.DoorDeleteScheduled(scheduled.ScheduledID));
            Assert.Empty(_facade.DoorGetScheduled(ServerRoom));
            Assert.False(_facade.DoorDeleteScheduled(scheduled.ScheduledID));

            // Front Entrance starts at Green; setting the colour Red reads back as status value 5,
            // and setting level 2 reads back as Blue.
            Assert.Equal(Door.DoorSecurityLevel.SecurityStatus.Green, _facade.DoorGetSecurityLevel(FrontEntrance).Status);
            Assert.True(_facade.DoorSetSecurityLevelColor("Front Entrance", "Main Campus", Door.DoorSecurityLevel.SecurityStatus.Red));
            Assert.Equal(5, _facade.DoorGetSecurityLevel("Front Entrance", "Main Campus").ItemStatusValue);
            Assert.True(_facade.DoorSetSecurityLevel(FrontEntrance, 2));
            Assert.Equal(Door.DoorSecurityLevel.SecurityStatus.Blue, _facade.DoorGetSecurityLevel(FrontEntrance).Status);
            Assert.Equal(new[] { "Door Forced Open", "Request To Exit" }, _facade.DoorGetAlarmInputs(FrontEntrance).Select(a => a.AlarmName));
            Assert.Equal("Server Room Door Contact", _facade.DoorGetAlarmInputs("Server Room", "Main Campus").Single().ItemName);
        }

        [Fact]
        public void Events()
        {
            // The Lobby Siren reading FastFlash afterwards is the test's evidence that triggering
            // Lockdown ran its actions on the site.
            Assert.True(_facade.EventTrigger("Lockdown", "Main Campus"));
            Assert.Equal("FastFlash", _facade.OutputGetStatus(LobbySiren).Single().ItemStatusText);
            DateTime when = DateTime.Now.AddHours(2);
            // Two schedules at the same time, Lockdown by guid and Open Dock by partition name;
            // the Main Campus one is then picked out by its time to the second.
            Assert.True(_facade.EventTriggerScheduled(Lockdown, when));
            Assert.True(_facade.EventTriggerScheduled("Open Dock", "Warehouse", when));
            var scheduled = _facade.EventGetAllScheduled(MainCampus).Single(e => e.ScheduledTime.ToString("s") == when.ToString("s"));
            Assert.Equal("Lockdown", scheduled.ItemName);
            Assert.Equal("Open Dock", _facade.EventGetAllScheduled("Warehouse").Single().ItemName);
            // After the delete, no Main Campus schedule may keep the deleted id.
            Assert.True(_facade.EventDeleteScheduled(scheduled.ScheduledID));
            Assert.DoesNotContain(_facade.EventGetAllScheduled(MainCampus), e => e.ScheduledID == scheduled.ScheduledID);
            Assert.False(_facade.EventTrigger(Guid.NewGuid()));
        }

        [Fact]
        public void HeartBeat()
        {
            // A heartbeat is deleted by its name; a second delete finds none and answers false.
            Assert.True(_facade.HeartBeatAdd("VX driver", 30));
            Assert.True(_facade.HeartBeatDelete("VX driver"));
            Assert.False(_facade.HeartBeatDelete("VX driver"));
        }

        [Fact]
        public void Inputs()
        {
            // Main Campus has three inputs. An unknown guid gives a status whose ItemGuid is
            // empty, not null.
            Assert.Equal(3, _facade.InputGetList(MainCampus).Count);
            var status = _facade.InputGetStatus(ServerRoomContact);
            Assert.Equal(new object[] { Input.InputStatus.InputStatusCodes.Set, "Set" }, new object[] { status.ItemStatus, status.ItemStatusText });
            Assert.Equal(Input.InputStatus.InputStatusCodes.Open, _facade.InputGetStatus("Warehouse Motion Sensor", "Warehouse").ItemStatus);
            Assert.Equal(Guid.Empty, _facade.InputGetStatus(Guid.NewGuid()).ItemGuid);
        }

        [Fact]
        public void Outputs()
        {
            Assert.Equal(new[] { "Lobby Siren", "Server Room Strobe" }, _facade.OutputGetList(MainCampus).Select(o => o.ItemName));
            Assert.Equal("Dock Beacon", _facade.OutputGetList("Warehouse").Single().ItemName);
            // Set and Reset are checked through ItemStatus, the timed SlowFlash through its status
            // text.
            Assert.True(_facade.OutputSet(ServerRoomStrobe, Output.ScheduledAction.OutputPointActions.Set));
            Assert.Equal(Output.OutputStatus.ItemStatusCodes.Set, _facade.OutputGetStatus(ServerRoomStrobe).Single().ItemStatus);
            Assert.True(_facade.OutputSet("Server Room Strobe", "Main Campus", Output.ScheduledAction.OutputPointActions.Reset));
            Assert.Equal(Output.OutputStatus.ItemStatusCodes.Reset, _facade.OutputGetStatus("Server Room Strobe", "Main Campus").Single().ItemStatus);
            Assert.True(_facade.OutputSetForDuration(ServerRoomStrobe, Output.ScheduledAction.OutputPointActions.SlowFlash, 60));
            Assert.Equal("SlowFlash", _facade.OutputGetStatus(ServerRoomStrobe).Single().ItemStatusText);

            DateTime when = DateTime.Now.AddHours(1);
            // Scheduled actions come back in the order they were made, with duration 0 for the
            // plain set and 45 for the timed one.
            Assert.True(_facade.OutputSetScheduled("Server Room Strobe", "Main Campus", Output.ScheduledAction.OutputPointActions.FastFlash, when));
            Assert.True(_facade.OutputSetForDurationScheduled(ServerRoomStrobe, Output.ScheduledAction.OutputPointActions.Set, 45, when));
            var scheduled = _facade.OutputGetScheduled(ServerRoomStrobe);
            Assert.Equal(new[] { "FastFlash/0", "Set/45" }, scheduled.Select(s => s.Action + "/" + s.ScheduledDuration));
            Assert.Equal(when.ToString("s"), _facade.OutputGetScheduled("Server Room Strobe", "Main Campus")[0].ScheduledTime.ToString("s"));
            // The output's name is looked up in the wrong partition and not found, so OutputSet
            // answers false.
            Assert.False(_facade.OutputSet("Server Room Strobe", "Warehouse", Output.ScheduledAction.OutputPointActions.Set));
        }

        /// <summary>
        /// Each recorded file must decode to the listed message type; the three input-point files
        /// are one alarm's pending, acknowledged and secure messages, used again in the next test.
        /// </summary>
        [Theory]
        [InlineData("alarm-fire.xml", typeof(FireAlarm))]
        [InlineData("alarm-muster.xml", typeof(MusterAlarm))]
        [InlineData("alarm-loop-tamper.xml", typeof(LoopTamperAlarm))]
        [InlineData("alarm-intrusion.xml", typeof(IntrusionAlarm))]
        [InlineData("alarm-input-point.xml", typeof(InputPointAlarm))]
        [InlineData("alarm-input-point-acknowledged.xml", typeof(InputPointAlarm))]
        [InlineData("alarm-input-point-secure.xml", typeof(InputPointAlarm))]
        [InlineData("alarm-guard-tour.xml", typeof(GuardTourAlarm))]
        [InlineData("alarm-av-video-loss.xml", typeof(AVVideoLossAlarm))]
        [InlineData("alarm-av-system.xml", typeof(AVSystemsAlarm))]
        [InlineData("alarm-av-motion.xml", typeof(AVMotionAlarm))]
        [InlineData("alarm-av-dry-contact.xml", typeof(AVDryContactAlarm))]
        [InlineData("alarm-av-behavior.xml", typeof(AVBehaviorAlarm))]
        [InlineData("alarm-area.xml", typeof(AreaAlarm))]
        [InlineData("alarm-generic.xml", typeof(AlarmMessage))]
        [InlineData("audit.xml", typeof(AuditMessage))]
        [InlineData("badge.xml", typeof(BadgeData))]
        [InlineData("elevator.xml", typeof(ElevatorData))]
        [InlineData("time-override.xml", typeof(TimeOverrideData))]
        [InlineData("real-time-data.xml", typeof(RealTimeDataMessage))]
        public void EventFileRaisesEventNotifier(string file, Type messageType)
        {
            // The RMS port answers each message with an HTTP 200 status line, and the decoded
            // event must reach the fixture's queue within 10000 ms.
            Assert.StartsWith("HTTP/1.1 200 OK", P2000EventSender.Send("127.0.0.1", P2000Connection.RmsPort, Path.Combine(P2000Connection.DataDir, "events", file)));
            APIFacade.APIEvent e;
            Assert.True(_p2000.Events.TryTake(out e, 10000));
            Assert.Equal(messageType, e.OriginalMessage.messageType);
            var message = (MessageDecode)e.OriginalMessage.message;
            // All files are recorded at the HQ site on one day; TimeUTC must be the message's
            // local timestamp converted to UTC and marked as UTC.
            Assert.Equal("HQ", message.siteName);
            Assert.Equal(new DateTime(2025, 3, 14), message.timestampInLocalTime.ToUniversalTime().Date);
            Assert.Equal(new object[] { DateTimeKind.Utc, message.timestampInLocalTime.ToUniversalTime() }, new object[] { e.TimeUTC.Kind, e.TimeUTC });
            // An alarm message must name an alarm known to the facade under the same guid; in
            // real-time data with a badge number other than 0, the badge must resolve to a
            // cardholder.
            if (message is AlarmMessage)
                Assert.Equal(message.itemName, _facade.AlarmGetList((Guid?)null).Single(a => a.ItemGuid == ((AlarmMessage)message).alarmGuid).ItemName);
            else if (message is RealTimeDataMessage && ((RealTimeDataMessage)message).badgeNumber != 0)
                Assert.NotEqual(Guid.Empty, _facade.BadgeGetInfoDetailed(((RealTimeDataMessage)message).badgeNumber.ToString(), message.siteName).CardholderGuid);
        }

        [Fact]
        public void InputPointAlarmFollowUpsCarryTheOperatorAndTheSecureState()
        {
            // Sends one file and returns the next queued event; the cast throws if that event is
            // not an input-point alarm.
            InputPointAlarm Send(string file)
            {
                P2000EventSender.Send("127.0.0.1", P2000Connection.RmsPort, Path.Combine(P2000Connection.DataDir, "events", file));
                APIFacade.APIEvent e;
                Assert.True(_p2000.Events.TryTake(out e, 10000));
                return (InputPointAlarm)e.OriginalMessage.message;
            }
            var alarm = Send("alarm-input-point.xml");
            // The files follow one alarm: pending and in alarm at Front Entrance, then
            // acknowledged by the panel operator, then secure, with the secure condition time
            // between 0 and 5 minutes after the first.
            Assert.Equal(new object[] { FrontEntrance, "Front Entrance", AlarmMessage.AlarmState.Pending, AlarmMessage.ConditionState.Alarm },
                new object[] { alarm.terminalGuid, alarm.terminalName, alarm.alarmState, alarm.conditionState });
            var acknowledged = Send("alarm-input-point-acknowledged.xml");
            Assert.Equal(new object[] { alarm.alarmGuid, AlarmMessage.AlarmState.Acknowledge, "Panel Operator Jones" },
                new object[] { acknowledged.alarmGuid, acknowledged.alarmState, acknowledged.operatorName });
            var secure = Send("alarm-input-point-secure.xml");
            Assert.Equal(new object[] { alarm.alarmGuid, AlarmMessage.ConditionState.Secure }, new object[] { secure.alarmGuid, secure.conditionState });
            Assert.InRange((secure.conditionTimestampLocal - alarm.conditionTimestampLocal).TotalMinutes, 0, 5);
        }

        static string EventFile(string file)
        {
            // Returns a recorded event as text, for tests that send or parse it themselves.
            return File.ReadAllText(Path.Combine(P2000Connection.DataDir, "events", file));
        }

        [Fact]
        public void RmsListenerKeepsEachConnectionsPacketsWhole()
        {
            byte[] fire = Encoding.ASCII.GetBytes(EventFile("alarm-fire.xml")), badge = Encoding.ASCII.GetBytes(EventFile("badge.xml")), audit = Encoding.ASCII.GetBytes(EventFile("audit.xml"));
            var types = new List<Type>();
            using (var first = new TcpClient("127.0.0.1", P2000Connection.RmsPort))
            using (var second = new TcpClient("127.0.0.1", P2000Connection.RmsPort))
            {
                // Half a fire alarm from one panel; from the other a whole badge message with half an audit message behind it.
                first.GetStream().Write(fire, 0, fire.Length / 2);
                // The pauses give the listener time to take each partial write as its own read, so
                // it must hold half a packet for one connection while the other connection's data
                // arrives.
                Thread.Sleep(300);
                // One write carries a whole badge message and the first half of the audit message,
                // so one read holds a complete packet followed by a partial one.
                second.GetStream().Write(badge.Concat(audit.Take(audit.Length / 2)).ToArray(), 0, badge.Length + audit.Length / 2);
                Thread.Sleep(300);
                // Second halves start at Length / 2 and take Length - Length / 2 bytes, so odd
                // lengths lose nothing: 1001 bytes split as 500 and 501.
                second.GetStream().Write(audit, audit.Length / 2, audit.Length - audit.Length / 2);
                first.GetStream().Write(fire, fire.Length / 2, fire.Length - fire.Length / 2);
                // Up to three events are taken, each waited for up to 10 s; the connections may
                // finish in either order, so the types are sorted by name before the check.
                APIFacade.APIEvent e;
                while (types.Count < 3 && _p2000.Events.TryTake(out e, 10000)) types.Add(e.OriginalMessage.messageType);
            }
            Assert.Equal(new[] { typeof(AuditMessage), typeof(BadgeData), typeof(FireAlarm) }, types.OrderBy(t => t.Name));

            // A panel that closes its connection in the middle of a packet: its reader stops reading.
            using (var third = new TcpClient("127.0.0.1", P2000Connection.RmsPort))
                third.GetStream().Write(fire, 0, fire.Length / 2);
            // The facade's logger is the fixture's TestLog; the lines holding ' IN: ' are counted
            // under a lock on the list.
            var log = (TestLog)_facade._logger;
            Func<int> reads = () => { lock (log.Lines) return log.Lines.Count(l => l.Contains(" IN: ")); };
            // The first pause lets the listener see the closed connection; after it, the count
            // must not grow during another half second.
            Thread.Sleep(500);
            int before = reads();
            Thread.Sleep(500);
            Assert.Equal(before, reads());
        }

        [Fact]
        public void PanelMessagesReadTheSameUnderAnyCultureAndSkipEmptyGuids()
        {
            // The culture of the test thread is put back in finally, so later tests run under the
            // original one.
            var culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                // A Buddhist-calendar culture reads the panel's years as its own.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("th-TH");
                // Read through the th-TH calendar, the year written in the file would land 543
                // years off; both timestamps must keep the file's own year.
                var fire = (FireAlarm)JCIP2000Messages.Parse(EventFile("alarm-fire.xml"), "UTC").message;
                Assert.Equal(new[] { 2025, 2025 }, new[] { fire.alarmTimestamp.Year, fire.conditionTimestampLocal.Year });

                // A decimal-comma culture, and guid elements left empty.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                // The regex empties both guid elements, so <PanelGuid>x</PanelGuid> becomes
                // <PanelGuid></PanelGuid>, and each must read as Guid.Empty without failing the
                // parse.
                string xml = Regex.Replace(EventFile("badge.xml"), "<(PanelGuid|CardholderGuid)>[^<]*<", "<$1><");
                // Under de-DE the point is a group separator, so a parse that follows the culture
                // would turn the inserted 1.5 into 15.
                var badge = (BadgeData)JCIP2000Messages.Parse(xml.Replace("<SecurityLevel>", "<ActionInterlockValue1>1.5</ActionInterlockValue1><SecurityLevel>"), "UTC").message;
                Assert.Equal(new object[] { 1.5f, Guid.Empty, Guid.Empty, "Maria" }, new object[] { badge.actionInterlockValue1, badge.panelGuid, badge.cardHolderGuid, badge.cardHolderFirstName });
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
