/*
 * Wraps a remote server's command interface and an inbound RMS-XML listener into one object.
 * Connect stores the host, both ports and the credentials, starts the listener on the RMS port
 * (skipped when that port is -1), and then asks the server for its version. The connection counts
 * as made only if both steps succeed. Every command method passes the stored username and
 * password, plus the commandResponse delegate that POSTs a command string to the RPC port, to a
 * static method of a JCIP2000Commands type. Connection changes and XML messages from the listener
 * become APIEvent objects raised through EventNotifier.
 */
using Talrator.EvraBex.Common.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using System.Drawing;

namespace Talrator.EvraBex.Server.SDKDriver
{
    public class APIFacade
    {
        /// <summary>
        /// Public and handed to the SerialConnectionManager in the constructor, so both write to
        /// the same log.
        /// </summary>
        public LogHelper _logger;
        /// <summary>
        /// Empty until Connect runs. It is read later by the command delegate's URL, by
        /// getConnectionString and by each data event's source name.
        /// </summary>
        private string _host = "";
        /// <summary>
        /// Written only by Connect and Disconnect. IsConnected does not read it and asks the
        /// channel instead.
        /// </summary>
        private bool _connected;
        private string _username = "";
        /// <summary>
        /// Kept so every command can be built with it, and masked wherever the delegate logs a
        /// command.
        /// </summary>
        private string _password = "";

        /// <summary>
        /// Created once in the constructor. Its connection and data events are the only source of
        /// APIEvents.
        /// </summary>
        private SerialConnectionManager _commsChannel;
        /// <summary>
        /// Passed to JCIP2000Messages.Parse with each incoming XML message, so the parser can
        /// interpret the message's timestamps.
        /// </summary>
        private string TimeZoneID;

        /// <summary>
        /// Port of the HTTP endpoint that commandResponse posts to.
        /// </summary>
        private int _rpcPort;
        /// <summary>
        /// Port the RMS-XML listener binds to. The value -1 makes Connect skip starting the
        /// listener.
        /// </summary>
        private int _rmsPort;

        /// <summary>
        /// Public and shared by every command method, so assigning another delegate here changes
        /// how all commands reach the server.
        /// </summary>
        public JCIP2000Commands.SendCommand commandResponse;

        /// <summary>
        /// Subscribes to the channel's events before any Connect call, so events raised while the
        /// listener starts are already forwarded.
        /// </summary>
        public APIFacade(LogHelper logger, string TimeZoneID)
        {
            _logger = logger;
            this.TimeZoneID = TimeZoneID;

            _commsChannel = new SerialConnectionManager(_logger);
            _commsChannel.ConnectionEventNotifier += new EventHandler<PelcoConnectionEvent>(_commsChannel_ConnectionEventNotifier);
            _commsChannel.DataEventNotifier += new EventHandler<PelcoDataEvent>(_commsChannel_DataEventNotifier);

            _connected = false;

            // Builds one HTTP POST per command, with the command text as the body, and returns the
            // whole response body as a string.
            commandResponse = delegate(string Command)
            {
                // The null check avoids calling Replace on a null command. The empty-password
                // check matters because string.Replace throws on an empty search value. With
                // password "s3cret", "<pw>s3cret</pw>" is logged as "<pw>********</pw>".
                string loggedCommand = (Command == null || string.IsNullOrEmpty(_password)) ? Command : Command.Replace(_password, "********");
                _logger.LogDiagnostic("Sending command [{0}] to http://{1}:{2}", loggedCommand, _host, _rpcPort);
                WebRequest request = WebRequest.Create("http://" + _host + ":" + _rpcPort);
                request.Method = "POST";
                // ASCII encoding turns any non-ASCII character into '?'. ContentLength is set from
                // the byte count, not the string length, and must be set before the request stream
                // is opened.
                byte[] commandBytes = System.Text.Encoding.ASCII.GetBytes(Command);
                request.ContentLength = commandBytes.Length;

                // The body is written and the stream closed before GetResponse, which sends the
                // request.
                using (var requestStream = request.GetRequestStream())
                {
                    requestStream.Write(commandBytes, 0, commandBytes.Length);
                }

                string response = null;
                // GetResponse throws WebException for failed connections and error status codes.
                // Nothing here catches it, so it reaches the caller of the command method, and
                // Connect catches it there.
                using (WebResponse resp = request.GetResponse())
                {
                    using (Stream dataStream = resp.GetResponseStream())
                    {
                        // StreamReader decodes the reply as UTF-8 by default, even though the
                        // request was sent as ASCII.
                        using (StreamReader reader = new StreamReader(dataStream))
                        {
                            response = reader.ReadToEnd();
                        }
                    }
                }
                _logger.LogDiagnostic("Response [{0}]", response != null ? response : "<null>");
                return response;
            };
        }

        /// <summary>
        /// Uses the RMS listener port, not the RPC port, in the same format as
        /// APIEvent.EventSourceName: host "srv" and port 5000 give "srv:5000".
        /// </summary>
        public string getConnectionString()
        {
            return String.Format("{0}:{1}", _host, _rmsPort);
        }

        /// <summary>
        /// Builds an event only when someone subscribes. XML that is null or lacks "P2000Message"
        /// is still raised, as an APIEvent with only its default field values.
        /// </summary>
        private void _commsChannel_DataEventNotifier(object sender, PelcoDataEvent e)
        {
            if (EventNotifier != null)
            {
                APIEvent Event = new APIEvent();
                // Contains is an ordinal, case-sensitive match, so "p2000message" would not be
                // parsed.
                if (e.XML != null && e.XML.Contains("P2000Message"))
                {
                    JCIP2000Messages message = JCIP2000Messages.Parse(e.XML, TimeZoneID);
                    Event.OriginalMessage = message;
                    Event.EventSourceName = String.Format("{0}:{1}", _host, _rmsPort);
                    // Receipt time is the fallback. It is kept unless the parsed message is a
                    // MessageDecode that carries its own timestamp.
                    Event.TimeUTC = DateTime.UtcNow;
                    if (message.message is MessageDecode)
                    {
                        // The timestamp the message reports in local time replaces the receipt
                        // time, converted with DateTime.ToUniversalTime.
                        Event.TimeUTC = (message.message as MessageDecode).timestampInLocalTime.ToUniversalTime();
                    }
                    Event.DataType = PelcoDataType.Event;
                    // Each test compares exact types, so a subclass of AlarmMessage does not match
                    // the AlarmMessage branch. A message type missing from the chain keeps the
                    // empty Description.
                    if (message.messageType == typeof(FireAlarm))               Event.Description = "New Fire PelcoCommands.Alarm";
                    else if (message.messageType == typeof(MusterAlarm))        Event.Description = "New Muster PelcoCommands.Alarm";
                    else if (message.messageType == typeof(LoopTamperAlarm))    Event.Description = "New Loop Tamper PelcoCommands.Alarm";
                    else if (message.messageType == typeof(IntrusionAlarm))     Event.Description = "New Intrusion PelcoCommands.Alarm";
                    else if (message.messageType == typeof(InputPointAlarm))    Event.Description = "New PelcoCommands.Input Point PelcoCommands.Alarm";
                    else if (message.messageType == typeof(GuardTourAlarm))     Event.Description = "New Guard Tour PelcoCommands.Alarm";
                    else if (message.messageType == typeof(AVVideoLossAlarm))   Event.Description = "New A/V Video Loss PelcoCommands.Alarm";
                    else if (message.messageType == typeof(AVSystemsAlarm))     Event.Description = "New A/V System PelcoCommands.Alarm";
                    else if (message.messageType == typeof(AVMotionAlarm))      Event.Description = "New A/V Motion PelcoCommands.Alarm";
                    else if (message.messageType == typeof(AVDryContactAlarm))  Event.Description = "New A/V Dry Contact PelcoCommands.Alarm";
                    else if (message.messageType == typeof(AVBehaviorAlarm))    Event.Description = "New A/V Behavior PelcoCommands.Alarm";
                    else if (message.messageType == typeof(AreaAlarm))          Event.Description = "New Area PelcoCommands.Alarm";
                    else if (message.messageType == typeof(AlarmMessage))       Event.Description = "New PelcoCommands.Alarm";
                    else if (message.messageType == typeof(AuditMessage))       Event.Description = "New Audit Message";
                    else if (message.messageType == typeof(BadgeData))          Event.Description = "New PelcoCommands.Badge Data";
                    else if (message.messageType == typeof(ElevatorData))       Event.Description = "New Elevator Data";
                    else if (message.messageType == typeof(TimeOverrideData))   Event.Description = "New Time Override Data";
                    else if (message.messageType == typeof(RealTimeDataMessage)) Event.Description = "New Real Time Data Message";
                }
                // Subscribers run synchronously on whatever thread raised the channel's data
                // event.
                EventNotifier(this, Event);
            }
        }

        public string Host()
        {
            return _host;
        }

        /// <summary>
        /// Returns the RPC port; the RMS port is only exposed through getConnectionString.
        /// </summary>
        public int Port()
        {
            return _rpcPort;
        }

        /// <summary>
        /// Payload of EventNotifier. It carries status changes (DataType Status) and parsed
        /// listener messages (DataType Event).
        /// </summary>
        public class APIEvent : EventArgs
        {
            public PelcoDataType DataType;
            public DateTime TimeUTC;
            public string Description = "";
            public Dictionary<string, string> Paramters;
            /// <summary>
            /// Set only for messages that contained "P2000Message"; null for status events and
            /// other data.
            /// </summary>
            public JCIP2000Messages OriginalMessage;

            public string EventSourceName = "";
            public APIEvent() { }
            /// <summary>
            /// Formats TimeUTC with the sortable "s" pattern (yyyy-MM-ddTHH:mm:ss) and appends the
            /// raw XML only when a parsed message is attached.
            /// </summary>
            public override string ToString()
            {
                string nonXMLString = String.Format("Description: {0}, TimeUTC: {1}", Description, TimeUTC.ToString("s"));
                if (OriginalMessage != null)
                {
                    nonXMLString += String.Format(", Message: {0}", OriginalMessage.originalXML);
                }
                return nonXMLString;
            }
        }

        public string response = "";
        /// <summary>
        /// Raised both by the channel's connection events and by its data events.
        /// </summary>
        public event EventHandler<APIEvent> EventNotifier;

        /// <summary>
        /// Status events get no timestamp or source name, so TimeUTC stays at DateTime's default
        /// value.
        /// </summary>
        private void _commsChannel_ConnectionEventNotifier(object sender, PelcoConnectionEvent e)
        {
            if (EventNotifier != null)
            {
                APIEvent Event = new APIEvent();
                Event.DataType = PelcoDataType.Status;
                Event.Description = e.Connected ? "Connected" : "Disconnected";
                EventNotifier(this, Event);
            }
        }

        /// <summary>
        /// Filled when Connect fails, either from the version reply's fault text or from an
        /// exception message. A later successful Connect does not clear it.
        /// </summary>
        public string ErrorMessage
        {
            set;
            get;
        }

        /// <summary>
        /// Returns true only when the listener started (or was skipped for port -1) and the server
        /// reported a non-zero major version. Every failure path calls Disconnect.
        /// </summary>
        public bool Connect(string host, int rpc, int rms, string username, string password)
        {
            try
            {
                this._host = host;
                this._rpcPort = rpc;
                this._rmsPort = rms;
                this._username = username;
                this._password = password;

                LogVerbose("Start RMS-XML Listener on Port: {0}", _rmsPort);
                // The || short-circuits, so an RMS port of -1 counts as success without calling
                // InitListener.
                _connected = _rmsPort == -1 || _commsChannel.InitListener(_rmsPort);

                // The first request to the RPC endpoint with the new credentials. It runs even
                // when the listener failed, and a network error here jumps to the catch block.
                JCIP2000Commands.P2000 ServerVersionInfo = JCIP2000Commands.P2000.P2000GetVersion(_username, _password, commandResponse);
                // A listener that failed to start keeps the connection failed.
                if (_connected && ServerVersionInfo.MajorVersion != 0)
                {
                    _connected = true;
                }
                else
                {
                    ErrorMessage = ServerVersionInfo.FaultMessage;
                    _connected = false;
                    // Closes the listener that may have started above, so a failed Connect leaves
                    // no port bound.
                    Disconnect();
                }

                if (!_connected)
                {
                    // Written through LogError, which logs at warning level.
                    LogError("RMS-XML Listender {0} failed with Error Code: ", _rmsPort);
                }

                return _connected;
            }
            catch (Exception ex)
            {
                // Catches failures from InitListener, from the HTTP round-trip and from parsing
                // the version reply. All of them end in a false return.
                ErrorMessage = ex.Message;
                LogError("Connect Exception: {0}", ex.Message);
                Disconnect();
            }
            return false;
        }

        /// <summary>
        /// Closes the listener channel and clears the flag. Commands can still be sent afterwards,
        /// because the host and credentials are kept.
        /// </summary>
        public void Disconnect()
        {
            if (_commsChannel != null)
            {
                LogVerbose("Logging out from Server...");
                _commsChannel.CloseComms();
                _connected = false;
            }
        }

        public bool IsConnected()
        {
            // Reports the channel's own state, not the flag Connect set. When the RMS port was -1
            // and no listener was started, the two can differ.
            return _commsChannel.CheckConnected();
        }

        /// <summary>
        /// Issues one partition request, then one panel-list request per partition, then one
        /// components request per panel. Two partitions with three panels each make 1 + 2 + 6 = 9
        /// requests, and any exception ends the walk with no partial tree returned.
        /// </summary>
        public JCIP2000Commands.DeviceTree getDeviceTree()
        {
            JCIP2000Commands.DeviceTree DT = new JCIP2000Commands.DeviceTree();

            DT.DeviceTreePartitions = PartitionGetList().ConvertAll(instance => new JCIP2000Commands.DeviceTree.DeviceTreePartition(instance));

            foreach (JCIP2000Commands.DeviceTree.DeviceTreePartition partition in DT.DeviceTreePartitions)
            {
                partition.Panels = PanelGetList(partition.Partition.PartitionGuid).ConvertAll(
                    instance => new JCIP2000Commands.DeviceTree.DeviceTreePanel(instance));

                foreach (JCIP2000Commands.DeviceTree.DeviceTreePanel panel in partition.Panels)
                {
                    panel.Components = PanelGetComponents(panel.Panel.ItemGuid, partition.Partition.PartitionGuid);
                }
            }
            return DT;
        }

        /// <summary>
        /// A null PartitionGuid is passed through unchanged to the command builder.
        /// </summary>
        public List<JCIP2000Commands.Alarm> AlarmGetList(Guid? PartitionGuid)
        {
            return JCIP2000Commands.Alarm.AlarmGetList(_username, _password, PartitionGuid, commandResponse);
        }

        /// <summary>
        /// The name-based overloads here and below send the name and let the server resolve it,
        /// instead of a GUID.
        /// </summary>
        public List<JCIP2000Commands.Alarm> AlarmGetList(string PartitionName)
        {
            return JCIP2000Commands.Alarm.AlarmGetList(_username, _password, PartitionName, commandResponse);
        }

        public JCIP2000Commands.Alarm.AlarmStates AlarmGetState(Guid AlarmGuid)
        {
            return JCIP2000Commands.Alarm.AlarmGetState(_username, _password, AlarmGuid, commandResponse);
        }

        /// <summary>
        /// The optional response text defaults to empty and is passed with the new state.
        /// </summary>
        public bool AlarmUpdate(Guid AlarmGuid, JCIP2000Commands.Alarm.AlarmStates AlarmState, string response = "")
        {
            return JCIP2000Commands.Alarm.AlarmUpdate(_username, _password, AlarmGuid, AlarmState, response, commandResponse);
        }

        public bool AlarmUpdateItemState(Guid AlarmGuid, JCIP2000Commands.Alarm.ItemStates ItemState)
        {
            return JCIP2000Commands.Alarm.AlarmUpdateItemState(_username, _password, AlarmGuid, ItemState, commandResponse);
        }

        public string AlarmCreate(Guid alarmType, Guid PartitionGuid)
        {
            return JCIP2000Commands.Alarm.AlarmCreate(_username, _password, alarmType, PartitionGuid, commandResponse);
        }

        public JCIP2000Commands.Badge BadgeGetInfoDetailed(string BadgeNumber, string SiteName)
        {
            return JCIP2000Commands.Badge.BadgeGetInfoDetailed(_username, _password, BadgeNumber, SiteName, commandResponse);
        }

        public List<JCIP2000Commands.CardHolder> GetCardHolders(Guid? PartitionGuid)
        {
            return JCIP2000Commands.CardHolder.CardHolderGetList(_username, _password, PartitionGuid, commandResponse);
        }

        public string CardholderGetBadgeList(Guid cardholderGuid, Guid PartitionGuid)
        {
            return JCIP2000Commands.CardHolder.CardholderGetBadgeList(_username, _password, cardholderGuid, PartitionGuid, commandResponse);
        }

        /// <summary>
        /// Returns a System.Drawing Image built from the server reply.
        /// </summary>
        public Image GetCardHolderImage(Guid CardHolderGuid)
        {
            return JCIP2000Commands.CardHolder.CardHolderGetImage(_username, _password, CardHolderGuid, commandResponse);
        }

        public bool DoorDeleteScheduled(int ScheduledID)
        {
            return JCIP2000Commands.Door.DoorDeleteScheduled(_username, _password, ScheduledID, commandResponse);
        }

        public bool DoorEnable(Guid TerminalGuid, bool Enable)
        {
            return JCIP2000Commands.Door.DoorEnable(_username, _password, TerminalGuid, Enable, commandResponse);
        }

        public List<JCIP2000Commands.Door.DoorAlarmInput> DoorGetAlarmInputs(Guid TerminalGuid)
        {
            return JCIP2000Commands.Door.DoorGetAlarmInputs(_username, _password, TerminalGuid, commandResponse);
        }

        public List<JCIP2000Commands.Door.DoorAlarmInput> DoorGetAlarmInputs(string TerminalName, string PartitionName)
        {
            return JCIP2000Commands.Door.DoorGetAlarmInputs(_username, _password, TerminalName, PartitionName, commandResponse);
        }

        public List<JCIP2000Commands.Door> DoorGetList(Guid PartitionGuid)
        {
            return JCIP2000Commands.Door.DoorGetList(_username, _password, PartitionGuid, commandResponse);
        }

        public List<JCIP2000Commands.Door> DoorGetList(string PartitionName)
        {
            return JCIP2000Commands.Door.DoorGetList(_username, _password, PartitionName, commandResponse);
        }

        public List<JCIP2000Commands.Door.DoorScheduledAction> DoorGetScheduled(Guid TerminalGuid)
        {
            return JCIP2000Commands.Door.DoorGetScheduled(_username, _password, TerminalGuid, commandResponse);
        }

        public List<JCIP2000Commands.Door.DoorScheduledAction> DoorGetScheduled(string TerminalName, string PartitionName)
        {
            return JCIP2000Commands.Door.DoorGetScheduled(_username, _password, TerminalName, PartitionName, commandResponse);
        }

        /// <summary>
        /// Keys are the scheduled actions and values the door each action belongs to.
        /// </summary>
        public Dictionary<JCIP2000Commands.Door.DoorScheduledAction.ScheduledAction, JCIP2000Commands.Door> DoorGetAllScheduled(Guid PartitionGuid)
        {
            return JCIP2000Commands.Door.DoorGetAllScheduled(_username, _password, PartitionGuid, commandResponse);
        }

        public Dictionary<JCIP2000Commands.Door.DoorScheduledAction.ScheduledAction, JCIP2000Commands.Door> DoorGetAllScheduled(string PartitionName)
        {
            return JCIP2000Commands.Door.DoorGetAllScheduled(_username, _password, PartitionName, commandResponse);
        }

        public JCIP2000Commands.Door.DoorSecurityLevel DoorGetSecurityLevel(Guid DoorGuid)
        {
            return JCIP2000Commands.Door.DoorGetSecurityLevel(_username, _password, DoorGuid, commandResponse);
        }

        public JCIP2000Commands.Door.DoorSecurityLevel DoorGetSecurityLevel(string DoorName, string PartitionName)
        {
            return JCIP2000Commands.Door.DoorGetSecurityLevel(_username, _password, DoorName, PartitionName, commandResponse);
        }

        public JCIP2000Commands.Door.DoorStatus DoorGetStatus(Guid TerminalGuid)
        {
            return JCIP2000Commands.Door.DoorGetStatus(_username, _password, TerminalGuid, commandResponse);
        }

        public JCIP2000Commands.Door.DoorStatus DoorGetStatus(string TerminalName, string PartitionName)
        {
            return JCIP2000Commands.Door.DoorGetStatus(_username, _password, TerminalName, PartitionName, commandResponse);
        }

        public bool DoorLock(Guid TerminalGuid)
        {
            return JCIP2000Commands.Door.DoorLock(_username, _password, TerminalGuid, commandResponse);
        }

        public bool DoorLock(string TerminalName, string PartitionName)
        {
            return JCIP2000Commands.Door.DoorLock(_username, _password, TerminalName, PartitionName, commandResponse);
        }

        public bool DoorLockScheduled(Guid TerminalGuid, DateTime ScheduledTime)
        {
            return JCIP2000Commands.Door.DoorLockScheduled(_username, _password, TerminalGuid, ScheduledTime, commandResponse);
        }

        public bool DoorLockScheduled(string TerminalName, string PartitionName, DateTime ScheduledTime)
        {
            return JCIP2000Commands.Door.DoorLockScheduled(_username, _password, TerminalName, PartitionName, ScheduledTime, commandResponse);
        }

        public bool DoorSetSecurityLevel(Guid TerminalGuid, int SecurityLevel)
        {
            return JCIP2000Commands.Door.DoorSetSecurityLevel(_username, _password, TerminalGuid, SecurityLevel, commandResponse);
        }

        public bool DoorSetSecurityLevel(string TerminalName, string PartitionName, int SecurityLevel)
        {
            return JCIP2000Commands.Door.DoorSetSecurityLevel(_username, _password, TerminalName, PartitionName, SecurityLevel, commandResponse);
        }

        public bool DoorSetSecurityLevelColor(Guid TerminalGuid, JCIP2000Commands.Door.DoorSecurityLevel.SecurityStatus SecurityLevelColor)
        {
            return JCIP2000Commands.Door.DoorSetSecurityLevelColor(_username, _password, TerminalGuid, SecurityLevelColor, commandResponse);
        }

        public bool DoorSetSecurityLevelColor(string TerminalName, string PartitionName, JCIP2000Commands.Door.DoorSecurityLevel.SecurityStatus SecurityLevelColor)
        {
            return JCIP2000Commands.Door.DoorSetSecurityLevelColor(_username, _password, TerminalName, PartitionName, SecurityLevelColor, commandResponse);
        }

        public bool DoorTimedUnlock(Guid TerminalGuid, int Time)
        {
            return JCIP2000Commands.Door.DoorTimedUnlock(_username, _password, TerminalGuid, Time, commandResponse);
        }

        public bool DoorTimedUnlock(string TerminalName, string PartitionName, int Time)
        {
            return JCIP2000Commands.Door.DoorTimedUnlock(_username, _password, TerminalName, PartitionName, Time, commandResponse);
        }

        public bool DoorTimedUnlockScheduled(Guid TerminalGuid, int Time, DateTime ScheduledTime)
        {
            return JCIP2000Commands.Door.DoorTimedUnlockScheduled(_username, _password, TerminalGuid, Time, ScheduledTime, commandResponse);
        }

        public bool DoorTimedUnlockScheduled(string TerminalName, string PartitionName, int Time, DateTime ScheduledTime)
        {
            return JCIP2000Commands.Door.DoorTimedUnlockScheduled(_username, _password, TerminalName, PartitionName, Time, ScheduledTime, commandResponse);
        }

        public bool DoorUnlock(Guid TerminalGuid)
        {
            return JCIP2000Commands.Door.DoorUnlock(_username, _password, TerminalGuid, commandResponse);
        }

        public bool DoorUnlock(string TerminalName, string PartitionName)
        {
            return JCIP2000Commands.Door.DoorUnlock(_username, _password, TerminalName, PartitionName, commandResponse);
        }

        public bool DoorUnlockScheduled(Guid TerminalGuid, DateTime ScheduledTime)
        {
            return JCIP2000Commands.Door.DoorUnlockScheduled(_username, _password, TerminalGuid, ScheduledTime, commandResponse);
        }

        public bool DoorUnlockScheduled(string TerminalName, string PartitionName, DateTime ScheduledTime)
        {
            return JCIP2000Commands.Door.DoorUnlockScheduled(_username, _password, TerminalName, PartitionName, ScheduledTime, commandResponse);
        }

        /// <summary>
        /// The flag chooses between unlocking and locking every door in the partition with one
        /// command.
        /// </summary>
        public bool DoorUnlockAll(bool Unlock, Guid PartitionGuid)
        {
            return JCIP2000Commands.Door.DoorUnlockAll(_username, _password, Unlock, PartitionGuid, commandResponse);
        }

        public bool DoorUnlockAll(bool Unlock, string PartitionName)
        {
            return JCIP2000Commands.Door.DoorUnlockAll(_username, _password, Unlock, PartitionName, commandResponse);
        }

        public bool EventDeleteScheduled(int ScheduledID)
        {
            return JCIP2000Commands.Event.EventDeleteScheduled(_username, _password, ScheduledID, commandResponse);
        }

        public List<JCIP2000Commands.Event> EventGetAllScheduled(Guid PartitionGuid)
        {
            return JCIP2000Commands.Event.EventGetAllScheduled(_username, _password, PartitionGuid, commandResponse);
        }

        public List<JCIP2000Commands.Event> EventGetAllScheduled(string PartitionName)
        {
            return JCIP2000Commands.Event.EventGetAllScheduled(_username, _password, PartitionName, commandResponse);
        }

        public bool EventTrigger(Guid EventGuid)
        {
            return JCIP2000Commands.Event.EventTrigger(_username, _password, EventGuid, commandResponse);
        }

        public bool EventTrigger(string EventName, string PartitionName)
        {
            return JCIP2000Commands.Event.EventTrigger(_username, _password, EventName, PartitionName, commandResponse);
        }

        public bool EventTriggerScheduled(string EventName, string PartitionName, DateTime ScheduledTime)
        {
            return JCIP2000Commands.Event.EventTriggerScheduled(_username, _password, EventName, PartitionName, ScheduledTime, commandResponse);
        }

        public bool EventTriggerScheduled(Guid EventGuid, DateTime ScheduledTime)
        {
            return JCIP2000Commands.Event.EventTriggerScheduled(_username, _password, EventGuid, ScheduledTime, commandResponse);
        }

        /// <summary>
        /// Registers a heartbeat item under ItemName with the given interval; HeartBeatDelete
        /// removes it by the same name.
        /// </summary>
        public bool HeartBeatAdd(string ItemName, int Interval)
        {
            return JCIP2000Commands.HeartBeat.HeartBeatAdd(_username, _password, ItemName, Interval, commandResponse);
        }

        public bool HeartBeatDelete(string ItemName)
        {
            return JCIP2000Commands.HeartBeat.HeartBeatDelete(_username, _password, ItemName, commandResponse);
        }

        public List<JCIP2000Commands.Input> InputGetList(Guid PartitionGuid)
        {
            return JCIP2000Commands.Input.InputGetList(_username, _password, PartitionGuid, commandResponse);
        }

        public JCIP2000Commands.Input.InputStatus InputGetStatus(Guid InputGuid)
        {
            return JCIP2000Commands.Input.InputGetStatus(_username, _password, InputGuid, commandResponse);
        }

        public JCIP2000Commands.Input.InputStatus InputGetStatus(string InputName, string PartitionName)
        {
            return JCIP2000Commands.Input.InputGetStatus(_username, _password, InputName, PartitionName, commandResponse);
        }

        public List<JCIP2000Commands.Output> OutputGetList(Guid PartitionGuid)
        {
            return JCIP2000Commands.Output.OutputGetList(_username, _password, PartitionGuid, commandResponse);
        }

        public List<JCIP2000Commands.Output> OutputGetList(string PartitionName)
        {
            return JCIP2000Commands.Output.OutputGetList(_username, _password, PartitionName, commandResponse);
        }

        public List<JCIP2000Commands.Output.ScheduledAction> OutputGetScheduled(Guid OutputGuid)
        {
            return JCIP2000Commands.Output.OutputGetScheduled(_username, _password, OutputGuid, commandResponse);
        }

        public List<JCIP2000Commands.Output.ScheduledAction> OutputGetScheduled(string OutputName, string PartitionName)
        {
            return JCIP2000Commands.Output.OutputGetScheduled(_username, _password, OutputName, PartitionName, commandResponse);
        }

        public List<JCIP2000Commands.Output.OutputStatus> OutputGetStatus(Guid OutputGuid)
        {
            return JCIP2000Commands.Output.OutputGetStatus(_username, _password, OutputGuid, commandResponse);
        }

        public List<JCIP2000Commands.Output.OutputStatus> OutputGetStatus(string OutputName, string PartitionName)
        {
            return JCIP2000Commands.Output.OutputGetStatus(_username, _password, OutputName, PartitionName, commandResponse);
        }

        public bool OutputSet(Guid OutputGuid, JCIP2000Commands.Output.ScheduledAction.OutputPointActions Action)
        {
            return JCIP2000Commands.Output.OutputSet(_username, _password, OutputGuid, Action, commandResponse);
        }

        public bool OutputSet(string OutputName, string PartitionName, JCIP2000Commands.Output.ScheduledAction.OutputPointActions Action)
        {
            return JCIP2000Commands.Output.OutputSet(_username, _password, OutputName, PartitionName, Action, commandResponse);
        }

        public bool OutputSetScheduled(Guid OutputGuid, JCIP2000Commands.Output.ScheduledAction.OutputPointActions Action, DateTime ScheduledTime)
        {
            return JCIP2000Commands.Output.OutputSetScheduled(_username, _password, OutputGuid, Action, ScheduledTime, commandResponse);
        }

        public bool OutputSetScheduled(string OutputName, string PartitionName, 
            JCIP2000Commands.Output.ScheduledAction.OutputPointActions Action, DateTime ScheduledTime)
        {
            return JCIP2000Commands.Output.OutputSetScheduled (_username, _password, OutputName, PartitionName, Action, ScheduledTime, commandResponse);
        }

        public bool OutputSetForDuration(Guid OutputGuid,
            JCIP2000Commands.Output.ScheduledAction.OutputPointActions Action, int Duration)
        {
            return JCIP2000Commands.Output.OutputSetForDuration(_username, _password, OutputGuid, Action, Duration, commandResponse);
        }

        public bool OutputSetForDuration(string OutputName, string PartitionName,
            JCIP2000Commands.Output.ScheduledAction.OutputPointActions Action, int Duration)
        {
            return JCIP2000Commands.Output.OutputSetForDuration(_username, _password, OutputName, PartitionName, Action, Duration, commandResponse);
        }

        public bool OutputSetForDurationScheduled(Guid OutputGuid, 
            JCIP2000Commands.Output.ScheduledAction.OutputPointActions Action, int Duration, DateTime ScheduledTime)
        {
            return JCIP2000Commands.Output.OutputSetForDurationScheduled(_username, _password, OutputGuid, Action, Duration, ScheduledTime, commandResponse);
        }

        public bool OutputSetForDurationScheduled(string OutputName, string PartitionName, 
            JCIP2000Commands.Output.ScheduledAction.OutputPointActions Action, int Duration, DateTime ScheduledTime)
        {
            return JCIP2000Commands.Output.OutputSetForDurationScheduled(_username, _password, OutputName, PartitionName, Action, Duration, ScheduledTime, commandResponse);
        }

        /// <summary>
        /// Uses the credentials passed in, not the stored ones, so other credentials can be tried.
        /// The host and port still come from the last Connect.
        /// </summary>
        public JCIP2000Commands.P2000 P2000GetVersion(string Username, string Password)
        {
            return JCIP2000Commands.P2000.P2000GetVersion(Username, Password, commandResponse);
        }

        public JCIP2000Commands.Panel.Components PanelGetComponents(Guid PanelGuid, Guid PartitionGuid)
        {
            return JCIP2000Commands.Panel.PanelGetComponents (_username, _password, PanelGuid, PartitionGuid, commandResponse);
        }

        public JCIP2000Commands.Panel.Components PanelGetComponents(string PanelName, string PartitionName)
        {
            return JCIP2000Commands.Panel.PanelGetComponents(_username, _password, PanelName, PartitionName, commandResponse);
        }

        public List<JCIP2000Commands.Panel> PanelGetList(Guid PartitionGuid)
        {
            return JCIP2000Commands.Panel.PanelGetList(_username, _password, PartitionGuid, commandResponse);
        }

        public List<JCIP2000Commands.Panel> PanelGetList(string PartitionName)
        {
            return JCIP2000Commands.Panel.PanelGetList(_username, _password, PartitionName, commandResponse);
        }

        /// <summary>
        /// The only list call without a partition argument. getDeviceTree starts from it.
        /// </summary>
        public List<JCIP2000Commands.Partition> PartitionGetList()
        {
            return JCIP2000Commands.Partition.PartitionGetList(_username, _password, commandResponse);
        }

        public List<JCIP2000Commands.Terminal> TerminalGetList(Guid PartitionGuid)
        {
            return JCIP2000Commands.Terminal.TerminalGetList(_username, _password, PartitionGuid, commandResponse);
        }

        private void LogVerbose(string format, params object[] args)
        {
            _logger.LogDiagnostic(format, args);
        }

        /// <summary>
        /// Logs at warning level despite its name, and is used for Connect's failures.
        /// </summary>
        private void LogError(string format, params object[] args)
        {
            _logger.LogWarning(format, args);
        }
    }
}
