/*
 * Connects a set of access-control panels to a video system and keeps the alarms on both sides in
 * step. Start loads ServerConfig.xml and connects to the video side through PelcoAPIFacade. It
 * then starts an AccessControlIPCServer backed by ACSServer, builds the situation lookup tables,
 * starts the panel manager and registers the enabled situations before it begins listening for
 * video events. Each panel event goes to _panelManager_EventNotifier, which finds the configured
 * situation for the message type, acknowledges or raises the matching video alarms through
 * SendAlarm, and moves linked cameras to their presets at the end. Acknowledgements made on the
 * video side come back through the callback given to PelcoAPIFacade, which splits the '#'-joined
 * alarm id and calls AlarmUpdate on the panel connection whose getConnectionString() equals the
 * id's first part. Stop disposes what Start created and then ends logging.
 */
using CPPCli;
using Pelco.AccessControlIPC;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Talrator.EvraBex.Common.Utilities;
using Talrator.EvraBex.Server.PelcoDriver;
using Talrator.EvraBex.Server.SDKDriver;


namespace Talrator.EvraBex.Server.DriverService
{
    /// <summary>
    /// Holds the connections and lookup state shared by Start, the event handler, the helpers and
    /// Stop. The handler and GetBadgeDataFromBadge read fields that only Start fills in, so they
    /// expect a Start that has succeeded.
    /// </summary>
    public class PelcoDriverServiceHelper
    {

        /// <summary>
        /// Created in the constructor as a LogHelperLog4Net. Stop casts it back to that type to
        /// call StopLogging, so it has to stay that concrete type.
        /// </summary>
        private LogHelper _logger;
        TalratorRegistrySettings _registryHelper;
        /// <summary>
        /// Public field. Start sets it from JCIP2000Manager.GetInstance and Stop sets it back to
        /// null. The video acknowledgement callback and GetBadgeDataFromBadge both search its
        /// Connections for the connection whose connection string matches.
        /// </summary>
        public JCIP2000Manager _panelManager;
        /// <summary>
        /// Created again on each Start and set to null by Stop. For that reason SendAlarm and the
        /// preset loop at the end of the event handler check it for null before they use it.
        /// </summary>
        PelcoAPIFacade _PelcoSystem;
        /// <summary>
        /// Disposed and recreated on each successful video connection in Start. Stop disposes it
        /// last, after the panel manager and the video facade.
        /// </summary>
        private AccessControlIPCServer _accessControlIPCServer;
        /// <summary>
        /// Created next to the IPC server, which wraps it. Start calls GetAccessPointListProcess on
        /// it once the panels are running, and the real-time data branch calls UpdateACPState on
        /// it.
        /// </summary>
        private ACSServer _acsServer;

        /// <summary>
        /// Reloaded from ServerConfig.xml on every Start. It supplies the connection parameters,
        /// the situation list, the input point links and the camera lists for each terminal.
        /// </summary>
        private ServerSettings _settings;

        public bool ConnectToPelco = true;

        /// <summary>
        /// Top-level situations keyed by EventType, for example 'Fire Alarm'. Start rebuilds it. It
        /// is empty until then, so GetSituation returns null for every type before the first Start.
        /// </summary>
        Dictionary<String, ServerSettings.Situations> _situationByTypeHash = new Dictionary<String, ServerSettings.Situations>();

        /// <summary>
        /// Sub-situations keyed by the parent EventType, an underscore and the sub-situation ID,
        /// for example 'Badge Data_5'. Start stores only IDs that are defined in
        /// BaseMessage.HistoryTypes.
        /// </summary>
        Dictionary<String, ServerSettings.Situations> _situationBySubTypeHash = new Dictionary<String, ServerSettings.Situations>();

        /// <summary>
        /// One cached result of a badge lookup. GetBadgeDataFromBadge returns it while it is fresh.
        /// Callers read only UserId, which has the form connection string#cardholder guid.
        /// </summary>
        private class BadgeCache
        {
            /// <summary>
            /// Time of the lookup in UTC. An entry counts as fresh while this is less than six
            /// hours before DateTime.UtcNow.
            /// </summary>
            public DateTime TimestampUTC { get; set; }
            public Guid CardHolderGuid { get; set; }
            public string CardHolder { get; set; }
            public string UserId { get; set; }
        }
        /// <summary>
        /// Key is connection string, site name and badge number joined with '#'. Entries are
        /// overwritten when refreshed and never removed.
        /// </summary>
        private Dictionary<string, BadgeCache> _badgeCache = new Dictionary<string, BadgeCache>();


        /// <summary>
        /// Sets up logging and the registry settings helper only; no connection is made until Start
        /// runs. The logToConsole flag goes to LogHelperLog4Net unchanged.
        /// </summary>
        public PelcoDriverServiceHelper(log4net.ILog logger, bool logToConsole = false)
        {
            _logger = new LogHelperLog4Net(logger, logToConsole);
            this._registryHelper = new TalratorRegistrySettings(true, _logger, "Talrator", "PelcoDriver");
        }

        /// <summary>
        /// Returns false when the video connection or the panel start fails, and Stop has already
        /// run by then. An exception is logged, triggers Stop and also returns false.
        /// </summary>
        public bool Start()
        {
            // Every failing path sets this before it leaves the try, so the finally block runs
            // Stop. The one successful return leaves it false, and everything Start created keeps
            // running.
            bool isFailed = false;
            try
            {
                _logger.LogDiagnostic("Starting Worker Thread");

                // Settings are read again on each Start, so a restart picks up changes to
                // ServerConfig.xml.
                _settings = ServerSettings.Load("ServerConfig.xml", _logger);

                // Replaces the enabled situation list with the list that
                // Utilities.SituationsEnabledGenerator returns for it. Both the lookup tables and
                // the registration loop below read only the replaced list.
                _settings.SituationsEnabled = Utilities.SituationsEnabledGenerator(_settings.SituationsEnabled);

                _logger.LogDiagnostic("Connect to Pelco Server");
                // Default log folder: a Log subfolder of the working directory. It is used when no
                // log4net file appender supplies a folder.
                var LogLocation = System.IO.Directory.GetCurrentDirectory() + "\\Log\\";
                // Any failure in this block keeps the default. With no FileAppender the path
                // becomes String.Empty, Directory.GetParent throws ArgumentException, and the
                // empty catch swallows it.
                try
                {
                    // Takes the first FileAppender on the root logger of the default log4net
                    // repository. If the repository is not a Hierarchy the cast throws, and the
                    // catch below handles that too.
                    var fileAppender = ((log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository()).Root.Appenders.OfType<log4net.Appender.FileAppender>().FirstOrDefault();
                    // Parent folder of the log file. For example, a file at C:\App\Log\svc.log
                    // gives C:\App\Log, which PelcoAPIFacade receives as its log location. Unlike
                    // the default path, this one has no trailing backslash.
                    LogLocation = Directory.GetParent((fileAppender != null) ? fileAppender.File : String.Empty).FullName;
                }
                catch (Exception)
                {
                }
                // The callback runs for each alarm update that comes from the video side. It sends
                // acknowledgements back to the panel connection that raised the alarm.
                _PelcoSystem = new PelcoAPIFacade(_logger, (vxEvent) =>
                {
                    this._logger.LogDiagnostic("PelcoDriverServiceHelper Received Alarm Update from VideoXpert: {0}, {1}", vxEvent.GeneratorDeviceId, vxEvent.AckState.ToString());
                    // Only Acknowledged and NoAckNeeded updates are passed on to the panel.
                    // Updates in any other state are logged and nothing more is done.
                    if (vxEvent.AckState == Event.AckStates.Acknowledged || vxEvent.AckState == Event.AckStates.NoAckNeeded)
                    {
                        // The event handler builds ids as source#guid or source#S_guid. For
                        // example, 'conn1#S_G' splits into 'conn1' and 'S_G'. A connection string
                        // that contains '#' would split into more parts, and only its first piece
                        // would be compared below.
                        string[] IdSplit = vxEvent.GeneratorDeviceId.Split('#');
                        // An id with no '#' has no panel part, so the update is ignored.
                        if (IdSplit.Length > 1)
                        {
                            // Looks for the panel connection whose connection string equals the
                            // id's first part. This works only because the event handler puts the
                            // event source name first, and that name has to equal the connection's
                            // getConnectionString().
                            var C = from x in _panelManager.Connections.Values
                                    where x.getConnectionString() == IdSplit[0]
                                    select x;

                            if (C != null)
                            {
                                APIFacade conn = C.FirstOrDefault();
                                // If no connection has that connection string, the acknowledgement
                                // is dropped without a log line.
                                if (conn != null)
                                {
                                    // Secure alarms carry an S_ prefix. Removing it means the
                                    // standard alarm and the secure alarm both acknowledge the
                                    // same panel alarm guid. new Guid throws FormatException if
                                    // the rest is not a guid.
                                    Guid alarmGuid = new Guid(IdSplit[1].Replace("S_", ""));       //Remove S_; Security
                                    this._logger.LogDiagnostic("PelcoDriverServiceHelper Ack Alarm in JCI P2000: {0}", alarmGuid.ToString());
                                    // Acknowledges the panel alarm with the fixed text shown as
                                    // the operator note.
                                    conn.AlarmUpdate(alarmGuid, Talrator.EvraBex.Server.SDKDriver.JCIP2000Commands.Alarm.AlarmStates.Ack, "by Pelco VideoXpert Integration driver");
                                }
                            }
                        }
                    }
                }, LogLocation);

                this._logger.LogDiagnostic("Connect to Pelco {0}:{1}, User: {2}", _settings.PelcoIP, _settings.PelcoPort, _settings.PelcoUser);
                // Connects using the address, port, user and SSL flag from settings. The stored
                // password is decrypted from Base64 by AESEncryption before it is passed in. The
                // result picks the branch of the switch below.
                Results.Value pelcoError = _PelcoSystem.InitConnection(_settings.PelcoIP, _settings.PelcoPort, _settings.PelcoUser, AESEncryption.DecryptBase64(_settings.PelcoPass, "<AES_KEY_PLACEHOLDER>" /*Key*/), _settings.PelcoUseSSL, @"<VX_INTEGRATION_KEY_PLACEHOLDER>");

                // Only the two cases below count as a connection. Any other result is logged and
                // fails Start, and the finally block then runs Stop.
                switch (pelcoError)
                {
                    case Results.Value.Success:
                    case Results.Value.cannotRemoveAccessControlDevice:      // If we are already connected, we get this even if connected with SSL.                 
                        this._logger.LogInfo("Pelco: Connection Success!");
                        // The earlier instance is disposed before a new one is created for the
                        // same ACS_IP and ACS_Port, so a repeated Start does not leave two servers
                        // running.
                        if (_accessControlIPCServer != null) _accessControlIPCServer.Dispose();
                        this._logger.LogDiagnostic("Start ACS IPC Server on {0}, Port: {1}", _settings.ACS_IP, _settings.ACS_Port);
                        // ACSServer gets this helper, the settings and the logger. The IPC server
                        // then wraps it together with the address, port and SSL flag from
                        // settings.
                        _acsServer = new ACSServer(this, _settings, _logger);
                        _accessControlIPCServer = new AccessControlIPCServer(_acsServer, _settings.ACS_IP, _settings.ACS_Port, _settings.ACS_UseSSL);
                        this._logger.LogInfo("ACS Server: Started!");

                        // Both tables are replaced rather than cleared. Situations removed from
                        // the settings since an earlier Start can then no longer be found.
                        _situationByTypeHash = new Dictionary<String, ServerSettings.Situations>();
                        _situationBySubTypeHash = new Dictionary<String, ServerSettings.Situations>();
                        foreach (var S in _settings.SituationsEnabled)      // Load Situation Hash
                        {
                            // Assigned through the indexer, so when two entries share an EventType
                            // the last one in list order wins and no exception is thrown.
                            _situationByTypeHash[S.EventType] = S;
                            if (S.SubSituations != null)
                            {
                                foreach (var SubS in S.SubSituations)
                                {
                                    // A sub-situation whose ID is not a defined
                                    // BaseMessage.HistoryTypes value is never stored, so
                                    // GetSituation can never find it. The registration loop below
                                    // still registers it if it is enabled.
                                    if (Enum.IsDefined(typeof(BaseMessage.HistoryTypes), SubS.ID))
                                    {
                                        // Example: EventType 'Elevator Data' with ID 7 gives
                                        // 'Elevator Data_7'. GetSituation builds the same key for
                                        // an elevator message whose history type converts to 7.
                                        string id = S.EventType + "_" + SubS.ID.ToString();
                                        _situationBySubTypeHash[id] = SubS;

                                    }
                                }
                            }
                        }

                        this._logger.LogDiagnostic("Start Panel Manager");
                        // The panel manager is fetched only after both lookup tables exist. Its
                        // handler is attached before InitPanels, so events raised while the panels
                        // start already find their situations.
                        _panelManager = JCIP2000Manager.GetInstance(this._logger, _settings);
                        _panelManager.EventNotifier += _panelManager_EventNotifier;

                        // If the panels fail to start, isFailed is set before the return. The
                        // finally block then stops the video connection and the IPC server that
                        // were started above.
                        if (!_panelManager.InitPanels())
                        {
                            this._logger.LogError("Pelco Panels Start Error");
                            isFailed = true;
                            return false;
                        }

                        // Runs only once InitPanels has returned true.
                        _acsServer.GetAccessPointListProcess();

                        // Registers this service's ACS address and port as an access control
                        // device on the video side.
                        _PelcoSystem.RegisterAccessControlDevice("JCI P2000 Access Control Service", _settings.ACS_IP, _settings.ACS_Port);
                        // Existing situations are removed first, so after the loop the registered
                        // set is exactly the enabled one.
                        _PelcoSystem.UnregisterSituations();
                        // Event types already registered. This stops a second registration when a
                        // situation and a sub-situation, or two sub-situations, share an
                        // EventType. The first enabled entry in list order supplies the name,
                        // severity and acknowledgement flag.
                        List<string> RegisteredSituations = new List<string>();
                        foreach (var S in _settings.SituationsEnabled)     // Register Enabled Situations
                        {
                            // A disabled situation is not registered, but its sub-situations are
                            // still checked on their own. An enabled sub-situation under a
                            // disabled parent is therefore registered.
                            if (S.isEnabled && !RegisteredSituations.Contains(S.EventType))
                            {
                                // The stored Severity is cast straight to
                                // ServerSettings.AlarmSeverities. The situation is registered
                                // under its Name and EventType.
                                _PelcoSystem.RegisterSituation3Beeps(S.Name, S.EventType, (ServerSettings.AlarmSeverities)S.Severity, S.isACKNeeded);
                                RegisteredSituations.Add(S.EventType);
                            }

                            if (S.SubSituations != null)
                            {
                                foreach (var SubS in S.SubSituations)
                                {
                                    if (SubS.isEnabled && !RegisteredSituations.Contains(SubS.EventType))
                                    {
                                        _PelcoSystem.RegisterSituation3Beeps(SubS.Name, SubS.EventType, (ServerSettings.AlarmSeverities)SubS.Severity, SubS.isACKNeeded);
                                        RegisteredSituations.Add(SubS.EventType);
                                    }
                                }
                            }
                        }
                        this._logger.LogDiagnostic("Start Pelco Event Listening");
                        // Event listening starts only after the access control device and the
                        // situations are registered.
                        _PelcoSystem.InitEventListening();
                        break;
                    default:
                        this._logger.LogError("Pelco System Start Error: " + pelcoError.ToString());
                        isFailed = true;
                        return false;
                }
                // Reached only through the two success cases. isFailed is still false, so the
                // finally block leaves everything running.
                return true;
            }
            catch (Exception e)
            {
                // Any exception fails Start, including one thrown while loading settings, creating
                // the servers or starting the panels. The finally block then runs Stop, and the
                // method falls through to return false.
                isFailed = true;
                this._logger.LogError("Start Exception: {0}", e.ToString());
            }
            finally
            {
                // Stop disposes every component Start has created so far and also ends logging
                // through StopLogging.
                if (isFailed) this.Stop();
            }
            // Reached only after the catch block.
            return false;
        }

        /// <summary>
        /// Tries the sub-situation for the history type first, then the top-level situation.
        /// Example: ('Badge Data', 3) tries 'Badge Data_3'. If that key is absent or its entry is
        /// disabled, it returns the 'Badge Data' entry, or null when that is absent too. With the
        /// default of -1 the key ends in '_-1', which matches only if a sub-situation with that ID
        /// was loaded.
        /// </summary>
        private ServerSettings.Situations GetSituation(string alarmType, Int32 historyType = -1)
        {
            var subType = alarmType + "_" + historyType.ToString();
            if (_situationBySubTypeHash.ContainsKey(subType) && _situationBySubTypeHash[subType].isEnabled)
            {
                return _situationBySubTypeHash[subType];
            }
            else if (_situationByTypeHash.ContainsKey(alarmType))
            {
                // The fallback returns the top-level entry whether it is enabled or not. SendAlarm
                // later skips disabled situations, but the branches can still look up their alarms
                // and acknowledge them.
                return _situationByTypeHash[alarmType];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Handles each panel event by the exact runtime message type. The alarm branches share one
        /// sequence: look up the video alarms, acknowledge, raise, then acknowledge a new secure
        /// alarm. The data and audit branches only raise. Cameras with presets are collected along
        /// the way and moved once at the end.
        /// </summary>
        private void _panelManager_EventNotifier(object sender, APIFacade.APIEvent e)
        {
            // OriginalMessage may be null when logging, but every Event branch below
            // dereferences it.
            string message = string.Format("Recieved Event: Description: {0}, Details:\n{1}", e.Description, e.OriginalMessage == null ? "<none>" : e.OriginalMessage.ToString());
            this._logger.LogDiagnostic(message);
            // Data that is not an event is only logged above.
            if (e.DataType == PelcoDataType.Event)
            {
                // Filled only by the input point branch and the data branches, for cameras that
                // have a preset name. It is used once, after the branch chain.
                List<ServerSettings.PelcoCamera> CamerasToPreset = new List<ServerSettings.PelcoCamera>();
                // Fire alarm. The situation is 'Fire Alarm' and its optional secure counterpart is
                // 'Fire Alarm Secure'. Every later alarm branch repeats these steps with its own
                // names.
                if (e.OriginalMessage.messageType == typeof(FireAlarm))
                {
                    FireAlarm Alarm = (FireAlarm)e.OriginalMessage.message;
                    ServerSettings.Situations Situation = GetSituation("Fire Alarm");   // Not checking History Type for fire alarm
                    // The event is dropped only when there is no 'Fire Alarm' entry at all. A
                    // disabled entry passes this check.
                    if (Situation == null)
                    {
                        this._logger.LogError("PelcoDriverServiceHelper.EventNotifier: No Situation found for Alarm Type: {0}, Event ID: {1}", "Fire Alarm", -1);
                        return;
                    }
                    // The secure counterpart is optional. If it is missing or disabled, no secure
                    // alarm is looked up, raised or acknowledged.
                    ServerSettings.Situations SecureAlarmSituation = GetSituation("Fire Alarm Secure");
                    bool isSecureAlarmEnabled = SecureAlarmSituation != null && SecureAlarmSituation.isEnabled;

                    // Looks for a video alarm already raised for this panel alarm, by source,
                    // situation type, condition timestamp and alarm guid. Null means none has been
                    // raised yet.
                    var eventStand = _PelcoSystem.GetAlarm(e.EventSourceName, Situation.SituationType, Alarm.conditionTimestampLocal, Alarm.alarmGuid);
                    // Not looked up when the secure situation is off. A null eventSecure can
                    // therefore mean disabled as well as not found, and the send test below treats
                    // both the same way.
                    var eventSecure = isSecureAlarmEnabled ? _PelcoSystem.GetAlarmSecure(e.EventSourceName, SecureAlarmSituation.SituationType, Alarm.conditionTimestampLocal, Alarm.alarmGuid) : null;

                    // Acknowledgement runs only once the panel alarm has left Pending and an
                    // operator name is present. When a secure alarm exists, the secure alarm and
                    // the standard alarm are both acknowledged.
                    if (eventSecure != null && Alarm.alarmState != AlarmMessage.AlarmState.Pending && Alarm.operatorName != null && Alarm.operatorName != "")
                    {
                        // Only an unacknowledged alarm is acknowledged. Otherwise the branch only
                        // logs, so replaying the same panel message does not acknowledge twice.
                        if (eventSecure.AckState == Event.AckStates.Unacknowledged)
                        {
                            // The result of Acknowledge is only logged. If it fails, the alarm
                            // stays unacknowledged and the next qualifying message for this panel
                            // alarm tries again.
                            var result = eventSecure.Acknowledge();
                            this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: Acknowledge Secure Alarm {0}: {1}", Alarm.alarmGuid, result.ToString());
                        }
                        else
                        {
                            this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: No Acknowledge Secure Alarm {0}: Already Acked", Alarm.alarmGuid);
                        }

                        // The standard alarm can be absent even when a secure one exists, for
                        // example when the secure alarm was raised in its place. It is then
                        // skipped.
                        if (eventStand != null)
                        {
                            if (eventStand.AckState == Event.AckStates.Unacknowledged)
                            {
                                var result = eventStand.Acknowledge();
                                this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: Acknowledge Alarm {0}: {1}", Alarm.alarmGuid, result.ToString());
                            }
                            else
                            {
                                this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: No Acknowledge Alarm {0}: Already Acked", Alarm.alarmGuid);
                            }
                        }
                    }
                    else if (eventStand != null && Alarm.alarmState != AlarmMessage.AlarmState.Pending && Alarm.operatorName != null && Alarm.operatorName != "")
                    {
                        // Reached when no secure alarm was found but the standard one exists,
                        // under the same panel conditions. Only the standard alarm is
                        // acknowledged.
                        if (eventStand.AckState == Event.AckStates.Unacknowledged)
                        {
                            var result = eventStand.Acknowledge();
                            this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: Acknowledge Alarm {0}: {1}", Alarm.alarmGuid, result.ToString());
                        }
                        else
                        {
                            this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: No Acknowledge Alarm {0}: Already Acked", Alarm.alarmGuid);
                        }
                    }

                    // Sends when there is no video alarm yet and the panel state is Pending, or
                    // when the condition is Secure, a standard alarm exists and no secure alarm
                    // exists yet.
                    if ((eventStand == null && Alarm.alarmState == AlarmMessage.AlarmState.Pending) ||
                        (Alarm.conditionState == AlarmMessage.ConditionState.Secure && eventStand != null && eventSecure == null)) // Send Alarm
                    {
                        // Example: source 'conn1' and alarm guid G give 'conn1#G'. The
                        // acknowledgement callback splits this back into the connection string and
                        // G.
                        string GeneratorDeviceID = e.EventSourceName + "#" + Alarm.alarmGuid;

                        // Moving Secure Alarm to make sure it happens before the alarm
                        if (isSecureAlarmEnabled && Alarm.conditionState == AlarmMessage.ConditionState.Secure && eventSecure == null)
                        {

                            // Taken when the condition is Secure, the secure situation is enabled
                            // and no secure alarm exists. The event is then raised as the secure
                            // situation with id 'conn1#S_G', even if no standard alarm was ever
                            // raised.
                            Situation = SecureAlarmSituation;
                            GeneratorDeviceID = e.EventSourceName + "#S_" + Alarm.alarmGuid;
                        }

                        // 'Type' comes from the situation chosen above, so a secure send carries
                        // the secure situation's name. 'alarm_id' repeats the generator id.
                        List<KeyValuePair<String, String>> propertyList = new List<KeyValuePair<String, String>>
                        {
                            new KeyValuePair<String, String>("Type", Situation.Name),
                            new KeyValuePair<String, String>("Site", Alarm.alarmSiteName),
                            new KeyValuePair<String, String>("Partition", Alarm.partitionName),
                            new KeyValuePair<String, String>("Alarm Type", Alarm.alarmType.ToString()),
                            new KeyValuePair<String, String>("Description", Alarm.description),
                            new KeyValuePair<String, String>("alarm_id", GeneratorDeviceID),
                        };


                        // SendAlarm skips disabled situations. Its result is not checked here, and
                        // the step below runs either way.
                        SendAlarm(GeneratorDeviceID, Situation, "JCI-P2000 External Device", Alarm.conditionTimestampLocal, propertyList);

                        // Runs after raising an alarm for a panel alarm that is already
                        // Acknowledge or Complete. The secure alarm is acknowledged straight away
                        // so it does not stay open for a panel alarm that is already closed.
                        if (
                            Alarm.conditionState == AlarmMessage.ConditionState.Secure &&
                            (Alarm.alarmState == AlarmMessage.AlarmState.Acknowledge || Alarm.alarmState == AlarmMessage.AlarmState.Complete)
                            )
                        {
                            // Auto Disable Secure Alarm
                            eventSecure = isSecureAlarmEnabled ? _PelcoSystem.GetAlarmSecure(e.EventSourceName, SecureAlarmSituation.SituationType, Alarm.conditionTimestampLocal, Alarm.alarmGuid) : null;

                            // Looked up again because the earlier value was null before SendAlarm
                            // ran. If this lookup also returns null, nothing is acknowledged.
                            if (eventSecure != null && eventSecure.AckState == Event.AckStates.Unacknowledged)
                            {
                                var result = eventSecure.Acknowledge();
                                this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: Acknowledge Secure Alarm {0}: {1}", Alarm.alarmGuid, result.ToString());
                            }
                            else if (eventSecure != null)
                            {
                                this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: No Acknowledge Secure Alarm {0}: Already Acked", Alarm.alarmGuid);
                            }
                        }
                    }

                }
                else if (e.OriginalMessage.messageType == typeof(MusterAlarm))
                {
                    // Muster alarm, with 'Muster Alarm' and 'Muster Alarm Secure'. The message is
                    // cast before the situation check.
                    MusterAlarm Alarm = (MusterAlarm)e.OriginalMessage.message;
                    ServerSettings.Situations Situation = GetSituation("Muster Alarm");   // Not checking History Type
                    if (Situation == null)
                    {
                        this._logger.LogError("PelcoDriverServiceHelper.EventNotifier: No Situation found for Alarm Type: {0}, Event ID: {1}", "Muster Alarm", -1);
                        return;
                    }
                    ServerSettings.Situations SecureAlarmSituation = GetSituation("Muster Alarm Secure");
                    bool isSecureAlarmEnabled = SecureAlarmSituation != null && SecureAlarmSituation.isEnabled;

                    // Trace, first message for panel alarm G: state Pending, condition not Secure.
                    // GetAlarm returns null, so the acknowledgement checks are skipped and the
                    // first clause of the send test is true.
                    var eventStand = _PelcoSystem.GetAlarm(e.EventSourceName, Situation.SituationType, Alarm.conditionTimestampLocal, Alarm.alarmGuid);
                    var eventSecure = isSecureAlarmEnabled ? _PelcoSystem.GetAlarmSecure(e.EventSourceName, SecureAlarmSituation.SituationType, Alarm.conditionTimestampLocal, Alarm.alarmGuid) : null;

                    // Trace, operator acknowledges at the panel: state Acknowledge, operator name
                    // set, standard alarm found and unacknowledged. No secure alarm exists, so
                    // this test fails and the standard-only path below acknowledges it.
                    if (eventSecure != null && Alarm.alarmState != AlarmMessage.AlarmState.Pending && Alarm.operatorName != null && Alarm.operatorName != "")
                    {
                        if (eventSecure.AckState == Event.AckStates.Unacknowledged)
                        {
                            var result = eventSecure.Acknowledge();
                            this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: Acknowledge Secure Alarm {0}: {1}", Alarm.alarmGuid, result.ToString());
                        }
                        else
                        {
                            this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: No Acknowledge Secure Alarm {0}: Already Acked", Alarm.alarmGuid);
                        }

                        if (eventStand != null)
                        {
                            if (eventStand.AckState == Event.AckStates.Unacknowledged)
                            {
                                var result = eventStand.Acknowledge();
                                this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: Acknowledge Alarm {0}: {1}", Alarm.alarmGuid, result.ToString());
                            }
                            else
                            {
                                this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: No Acknowledge Alarm {0}: Already Acked", Alarm.alarmGuid);
                            }
                        }
                    }
                    else if (eventStand != null && Alarm.alarmState != AlarmMessage.AlarmState.Pending && Alarm.operatorName != null && Alarm.operatorName != "")
                    {
                        // A Pending message never gets here. An operator name on a pending panel
                        // alarm therefore acknowledges nothing.
                        if (eventStand.AckState == Event.AckStates.Unacknowledged)
                        {
                            var result = eventStand.Acknowledge();
                            this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: Acknowledge Alarm {0}: {1}", Alarm.alarmGuid, result.ToString());
                        }
                        else
                        {
                            this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: No Acknowledge Alarm {0}: Already Acked", Alarm.alarmGuid);
                        }
                    }

                    // Trace, condition back to Secure with state Complete: the standard alarm
                    // exists and no secure one does. The second clause is true, a secure alarm is
                    // raised, and the block after SendAlarm acknowledges it. A later Secure
                    // message finds the secure alarm and sends nothing.
                    if ((eventStand == null && Alarm.alarmState == AlarmMessage.AlarmState.Pending) ||
                        (Alarm.conditionState == AlarmMessage.ConditionState.Secure && eventStand != null && eventSecure == null)) // Send Alarm
                    {
                        string GeneratorDeviceID = e.EventSourceName + "#" + Alarm.alarmGuid;

                        // Moving Secure Alarm to make sure it happens before the alarm
                        if (isSecureAlarmEnabled && Alarm.conditionState == AlarmMessage.ConditionState.Secure && eventSecure == null)
                        {
                            // With the secure situation disabled, this assignment is skipped.
                            // Because eventSecure stays null whenever the secure lookup is off, a
                            // Secure message then sends the standard situation again under the
                            // plain id.
                            Situation = SecureAlarmSituation;
                            GeneratorDeviceID = e.EventSourceName + "#S_" + Alarm.alarmGuid;
                        }

                        List<KeyValuePair<String, String>> propertyList = new List<KeyValuePair<String, String>>
                        {
                            new KeyValuePair<String, String>("Type", Situation.Name),
                            new KeyValuePair<String, String>("Site", Alarm.alarmSiteName),
                            new KeyValuePair<String, String>("Partition", Alarm.partitionName),
                            new KeyValuePair<String, String>("Alarm Type", Alarm.alarmType.ToString()),
                            new KeyValuePair<String, String>("Description", Alarm.description),
                            new KeyValuePair<String, String>("alarm_id", GeneratorDeviceID),
                        };


                        SendAlarm(GeneratorDeviceID, Situation, "JCI-P2000 External Device", Alarm.conditionTimestampLocal, propertyList);

                        // Only the Acknowledge and Complete states lead here. A Secure condition
                        // while the panel alarm is still Pending leaves the new secure alarm
                        // unacknowledged until a later message with an operator name.
                        if (
                            Alarm.conditionState == AlarmMessage.ConditionState.Secure &&
                            (Alarm.alarmState == AlarmMessage.AlarmState.Acknowledge || Alarm.alarmState == AlarmMessage.AlarmState.Complete)
                            )
                        {
                            // Auto Disable Secure Alarm
                            eventSecure = isSecureAlarmEnabled ? _PelcoSystem.GetAlarmSecure(e.EventSourceName, SecureAlarmSituation.SituationType, Alarm.conditionTimestampLocal, Alarm.alarmGuid) : null;

                            // A secure alarm is acknowledged on two paths: the check at the top,
                            // for later messages that carry an operator name, and this one, right
                            // after the alarm is raised.
                            if (eventSecure != null && eventSecure.AckState == Event.AckStates.Unacknowledged)
                            {
                                var result = eventSecure.Acknowledge();
                                this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: Acknowledge Secure Alarm {0}: {1}", Alarm.alarmGuid, result.ToString());
                            }
                            else if (eventSecure != null)
                            {
                                this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: No Acknowledge Secure Alarm {0}: Already Acked", Alarm.alarmGuid);
                            }
                        }
                    }
                }
                else if (e.OriginalMessage.messageType == typeof(LoopTamperAlarm))
                {
                    // Loop tamper alarm, with 'Loop Tamper Alarm' and 'Loop Tamper Alarm Secure',
                    // following the same steps.
                    LoopTamperAlarm Alarm = (LoopTamperAlarm)e.OriginalMessage.message;
                    ServerSettings.Situations Situation = GetSituation("Loop Tamper Alarm");   // Not checking History Type
                    if (Situation == null)
                    {
                        this._logger.LogError("PelcoDriverServiceHelper.EventNotifier: No Situation found for Alarm Type: {0}, Event ID: {1}", "Loop Tamper Alarm", -1);
                        return;
                    }
                    ServerSettings.Situations SecureAlarmSituation = GetSituation("Loop Tamper Alarm Secure");
                    bool isSecureAlarmEnabled = SecureAlarmSituation != null && SecureAlarmSituation.isEnabled;

                    // The two lookups use different situation types, so the standard alarm and the
                    // secure alarm for one panel alarm are found separately and can be in
                    // different acknowledgement states.
                    var eventStand = _PelcoSystem.GetAlarm(e.EventSourceName, Situation.SituationType, Alarm.conditionTimestampLocal, Alarm.alarmGuid);
                    var eventSecure = isSecureAlarmEnabled ? _PelcoSystem.GetAlarmSecure(e.EventSourceName, SecureAlarmSituation.SituationType, Alarm.conditionTimestampLocal, Alarm.alarmGuid) : null;

                    // Example: state Complete, operator 'op', secure alarm already acknowledged,
                    // standard alarm unacknowledged. The secure alarm is only logged as already
                    // acked, and the standard alarm is acknowledged.
                    if (eventSecure != null && Alarm.alarmState != AlarmMessage.AlarmState.Pending && Alarm.operatorName != null && Alarm.operatorName != "")
                    {
                        if (eventSecure.AckState == Event.AckStates.Unacknowledged)
                        {
                            var result = eventSecure.Acknowledge();
                            this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: Acknowledge Secure Alarm {0}: {1}", Alarm.alarmGuid, result.ToString());
                        }
                        else
                        {
                            this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: No Acknowledge Secure Alarm {0}: Already Acked", Alarm.alarmGuid);
                        }

                        if (eventStand != null)
                        {
                            if (eventStand.AckState == Event.AckStates.Unacknowledged)
                            {
                                var result = eventStand.Acknowledge();
                                this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: Acknowledge Alarm {0}: {1}", Alarm.alarmGuid, result.ToString());
                            }
                            else
                            {
                                this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: No Acknowledge Alarm {0}: Already Acked", Alarm.alarmGuid);
                            }
                        }
                    }
                    else if (eventStand != null && Alarm.alarmState != AlarmMessage.AlarmState.Pending && Alarm.operatorName != null && Alarm.operatorName != "")
                    {
                        // Example: secure situation disabled, state Acknowledge, operator name
                        // empty. Neither test passes, so nothing is acknowledged whatever state
                        // the video alarms are in.
                        if (eventStand.AckState == Event.AckStates.Unacknowledged)
                        {
                            var result = eventStand.Acknowledge();
                            this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: Acknowledge Alarm {0}: {1}", Alarm.alarmGuid, result.ToString());
                        }
                        else
                        {
                            this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: No Acknowledge Alarm {0}: Already Acked", Alarm.alarmGuid);
                        }
                    }

                    // Example: state Acknowledge, condition not Secure, standard alarm present.
                    // Both clauses are false and nothing is sent, so later updates for an open
                    // alarm raise no duplicate.
                    if ((eventStand == null && Alarm.alarmState == AlarmMessage.AlarmState.Pending) ||
                        (Alarm.conditionState == AlarmMessage.ConditionState.Secure && eventStand != null && eventSecure == null)) // Send Alarm
                    {
                        string GeneratorDeviceID = e.EventSourceName + "#" + Alarm.alarmGuid;

                        // Moving Secure Alarm to make sure it happens before the alarm
                        if (isSecureAlarmEnabled && Alarm.conditionState == AlarmMessage.ConditionState.Secure && eventSecure == null)
                        {
                            Situation = SecureAlarmSituation;
                            GeneratorDeviceID = e.EventSourceName + "#S_" + Alarm.alarmGuid;
                        }

                        // 'Alarm Type' shows the panel's alarm type through ToString. Site and
                        // Partition are copied from the message.
                        List<KeyValuePair<String, String>> propertyList = new List<KeyValuePair<String, String>>
                        {
                            new KeyValuePair<String, String>("Type", Situation.Name),
                            new KeyValuePair<String, String>("Site", Alarm.alarmSiteName),
                            new KeyValuePair<String, String>("Partition", Alarm.partitionName),
                            new KeyValuePair<String, String>("Alarm Type", Alarm.alarmType.ToString()),
                            new KeyValuePair<String, String>("Description", Alarm.description),
                            new KeyValuePair<String, String>("alarm_id", GeneratorDeviceID),
                        };


                        SendAlarm(GeneratorDeviceID, Situation, "JCI-P2000 External Device", Alarm.conditionTimestampLocal, propertyList);

                        if (
                            Alarm.conditionState == AlarmMessage.ConditionState.Secure &&
                            (Alarm.alarmState == AlarmMessage.AlarmState.Acknowledge || Alarm.alarmState == AlarmMessage.AlarmState.Complete)
                            )
                        {
                            // Auto Disable Secure Alarm
                            eventSecure = isSecureAlarmEnabled ? _PelcoSystem.GetAlarmSecure(e.EventSourceName, SecureAlarmSituation.SituationType, Alarm.conditionTimestampLocal, Alarm.alarmGuid) : null;

                            if (eventSecure != null && eventSecure.AckState == Event.AckStates.Unacknowledged)
                            {
                                var result = eventSecure.Acknowledge();
                                this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: Acknowledge Secure Alarm {0}: {1}", Alarm.alarmGuid, result.ToString());
                            }
                            else if (eventSecure != null)
                            {
                                this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: No Acknowledge Secure Alarm {0}: Already Acked", Alarm.alarmGuid);
                            }
                        }
                    }
                }
                else if (e.OriginalMessage.messageType == typeof(IntrusionAlarm))
                {
                    // Intrusion alarm. The situation is checked before the message is cast, and
                    // the steps match the earlier branches with 'Intrusion Alarm' and 'Intrusion
                    // Alarm Secure'.
                    ServerSettings.Situations Situation = GetSituation("Intrusion Alarm");   // Not checking History Type
                    if (Situation == null)
                    {
                        this._logger.LogError("PelcoDriverServiceHelper.EventNotifier: No Situation found for Alarm Type: {0}, Event ID: {1}", "Intrusion Alarm", -1);
                        return;
                    }
                    ServerSettings.Situations SecureAlarmSituation = GetSituation("Intrusion Alarm Secure");
                    // Set once here and used unchanged through the whole branch, including the
                    // second secure lookup after sending.
                    bool isSecureAlarmEnabled = SecureAlarmSituation != null && SecureAlarmSituation.isEnabled;

                    IntrusionAlarm Alarm = (IntrusionAlarm)e.OriginalMessage.message;

                    // Example: first message already in a Secure condition and Pending state, with
                    // the secure situation enabled. Both lookups return null, the first send
                    // clause is true, and only the secure alarm is raised, with an S_ id.
                    var eventStand = _PelcoSystem.GetAlarm(e.EventSourceName, Situation.SituationType, Alarm.conditionTimestampLocal, Alarm.alarmGuid);
                    var eventSecure = isSecureAlarmEnabled ? _PelcoSystem.GetAlarmSecure(e.EventSourceName, SecureAlarmSituation.SituationType, Alarm.conditionTimestampLocal, Alarm.alarmGuid) : null;

                    // The operator name must be non-null and not equal to the empty string. A name
                    // of spaces only still passes.
                    if (eventSecure != null && Alarm.alarmState != AlarmMessage.AlarmState.Pending && Alarm.operatorName != null && Alarm.operatorName != "")
                    {
                        if (eventSecure.AckState == Event.AckStates.Unacknowledged)
                        {
                            var result = eventSecure.Acknowledge();
                            this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: Acknowledge Secure Alarm {0}: {1}", Alarm.alarmGuid, result.ToString());
                        }
                        else
                        {
                            this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: No Acknowledge Secure Alarm {0}: Already Acked", Alarm.alarmGuid);
                        }

                        // Inside the secure path the standard alarm is optional. When it is null
                        // it is skipped without a log line.
                        if (eventStand != null)
                        {
                            if (eventStand.AckState == Event.AckStates.Unacknowledged)
                            {
                                var result = eventStand.Acknowledge();
                                this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: Acknowledge Alarm {0}: {1}", Alarm.alarmGuid, result.ToString());
                            }
                            else
                            {
                                this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: No Acknowledge Alarm {0}: Already Acked", Alarm.alarmGuid);
                            }
                        }
                    }
                    else if (eventStand != null && Alarm.alarmState != AlarmMessage.AlarmState.Pending && Alarm.operatorName != null && Alarm.operatorName != "")
                    {
                        if (eventStand.AckState == Event.AckStates.Unacknowledged)
                        {
                            var result = eventStand.Acknowledge();
                            this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: Acknowledge Alarm {0}: {1}", Alarm.alarmGuid, result.ToString());
                        }
                        else
                        {
                            this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: No Acknowledge Alarm {0}: Already Acked", Alarm.alarmGuid);
                        }
                    }

                    // Example: state Complete, condition not Secure, no standard alarm found.
                    // Neither clause holds, so a panel alarm first seen after it left Pending is
                    // never raised.
                    if ((eventStand == null && Alarm.alarmState == AlarmMessage.AlarmState.Pending) ||
                        (Alarm.conditionState == AlarmMessage.ConditionState.Secure && eventStand != null && eventSecure == null)) // Send Alarm
                    {
                        // Each message about G sends the standard alarm under the same generator
                        // id, so an alarm sent again on the disabled-secure path carries the id of
                        // the alarm already raised.
                        string GeneratorDeviceID = e.EventSourceName + "#" + Alarm.alarmGuid;

                        // Moving Secure Alarm to make sure it happens before the alarm
                        if (isSecureAlarmEnabled && Alarm.conditionState == AlarmMessage.ConditionState.Secure && eventSecure == null)
                        {
                            Situation = SecureAlarmSituation;
                            GeneratorDeviceID = e.EventSourceName + "#S_" + Alarm.alarmGuid;
                        }

                        List<KeyValuePair<String, String>> propertyList = new List<KeyValuePair<String, String>>
                        {
                            new KeyValuePair<String, String>("Type", Situation.Name),
                            new KeyValuePair<String, String>("Site", Alarm.alarmSiteName),
                            new KeyValuePair<String, String>("Partition", Alarm.partitionName),
                            new KeyValuePair<String, String>("Alarm Type", Alarm.alarmType.ToString()),
                            new KeyValuePair<String, String>("Description", Alarm.description),
                            new KeyValuePair<String, String>("alarm_id", GeneratorDeviceID),
                        };


                        SendAlarm(GeneratorDeviceID, Situation, "JCI-P2000 External Device", Alarm.conditionTimestampLocal, propertyList);

                        if (
                            Alarm.conditionState == AlarmMessage.ConditionState.Secure &&
                            (Alarm.alarmState == AlarmMessage.AlarmState.Acknowledge || Alarm.alarmState == AlarmMessage.AlarmState.Complete)
                            )
                        {
                            // Auto Disable Secure Alarm
                            eventSecure = isSecureAlarmEnabled ? _PelcoSystem.GetAlarmSecure(e.EventSourceName, SecureAlarmSituation.SituationType, Alarm.conditionTimestampLocal, Alarm.alarmGuid) : null;

                            // After sending, acknowledging the secure alarm depends only on the
                            // panel states here, not on whether SendAlarm returned true.
                            if (eventSecure != null && eventSecure.AckState == Event.AckStates.Unacknowledged)
                            {
                                var result = eventSecure.Acknowledge();
                                this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: Acknowledge Secure Alarm {0}: {1}", Alarm.alarmGuid, result.ToString());
                            }
                            else if (eventSecure != null)
                            {
                                this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: No Acknowledge Secure Alarm {0}: Already Acked", Alarm.alarmGuid);
                            }
                        }
                    }
                }
                else if (e.OriginalMessage.messageType == typeof(InputPointAlarm))
                {
                    // Input point alarm, with 'Input Point Alarm' and its secure counterpart.
                    // Either can be overridden per terminal by a link, and camera data comes from
                    // the terminal's camera list.
                    ServerSettings.Situations Situation = GetSituation("Input Point Alarm");   // Not checking History Type
                    if (Situation == null)
                    {
                        this._logger.LogError("PelcoDriverServiceHelper.EventNotifier: No Situation found for Alarm Type: {0}, Event ID: {1}", "Input Point Alarm", -1);
                        return;
                    }
                    ServerSettings.Situations SecureAlarmSituation = GetSituation("Input Point Alarm Secure");
                    // Taken from the settings entry before any copy is made. The copies below keep
                    // isEnabled, so the flag still matches the situation in use.
                    bool isSecureAlarmEnabled = SecureAlarmSituation != null && SecureAlarmSituation.isEnabled;
                    // The situation checks come before the cast in this branch.
                    InputPointAlarm Alarm = (InputPointAlarm)e.OriginalMessage.message;
                    // Alarms of a linked terminal are looked up and sent under the link's situation
                    // type. It is set on copies, so the situations from settings keep their own
                    // for the alarms of other terminals.
                    var link = _settings.InputPointAlarmLinks.Where(x => x.PointGuid.Equals(Alarm.terminalGuid.ToString())).FirstOrDefault();
                    if (link != null)
                    {
                        // SendAlarm uses the copy's override as the situation name only if
                        // access_point_id is among the properties. The terminal block below adds
                        // access_point_id only when terminalGuid is not empty.
                        Situation = new ServerSettings.Situations(Situation.ID, Situation.Name, Situation.DeviceName, Situation.EventType, Situation.Severity, Situation.isACKNeeded, Situation.isEnabled) { SystemSituationOverride = link.EventType };
                        // The secure copy is made only when a secure situation exists. A disabled
                        // one stays disabled and is never used.
                        if (SecureAlarmSituation != null) SecureAlarmSituation = new ServerSettings.Situations(SecureAlarmSituation.ID, SecureAlarmSituation.Name, SecureAlarmSituation.DeviceName, SecureAlarmSituation.EventType, SecureAlarmSituation.Severity, SecureAlarmSituation.isACKNeeded, SecureAlarmSituation.isEnabled) { SystemSituationOverride = link.EventType };
                    }

                    var eventStand = _PelcoSystem.GetAlarm(e.EventSourceName, Situation.SituationType, Alarm.conditionTimestampLocal, Alarm.alarmGuid);
                    var eventSecure = isSecureAlarmEnabled ? _PelcoSystem.GetAlarmSecure(e.EventSourceName, SecureAlarmSituation.SituationType, Alarm.conditionTimestampLocal, Alarm.alarmGuid) : null;

                    // The acknowledgement checks do not depend on the link. They act on whatever
                    // alarms the lookups above found with the possibly overridden situations.
                    if (eventSecure != null && Alarm.alarmState != AlarmMessage.AlarmState.Pending && Alarm.operatorName != null && Alarm.operatorName != "")
                    {
                        if (eventSecure.AckState == Event.AckStates.Unacknowledged)
                        {
                            var result = eventSecure.Acknowledge();
                            this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: Acknowledge Secure Alarm {0}: {1}", Alarm.alarmGuid, result.ToString());
                        }
                        else
                        {
                            this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: No Acknowledge Secure Alarm {0}: Already Acked", Alarm.alarmGuid);
                        }

                        if (eventStand != null)
                        {
                            if (eventStand.AckState == Event.AckStates.Unacknowledged)
                            {
                                var result = eventStand.Acknowledge();
                                this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: Acknowledge Alarm {0}: {1}", Alarm.alarmGuid, result.ToString());
                            }
                            else
                            {
                                this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: No Acknowledge Alarm {0}: Already Acked", Alarm.alarmGuid);
                            }
                        }
                    }
                    else if (eventStand != null && Alarm.alarmState != AlarmMessage.AlarmState.Pending && Alarm.operatorName != null && Alarm.operatorName != "")
                    {
                        if (eventStand.AckState == Event.AckStates.Unacknowledged)
                        {
                            var result = eventStand.Acknowledge();
                            this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: Acknowledge Alarm {0}: {1}", Alarm.alarmGuid, result.ToString());
                        }
                        else
                        {
                            this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: No Acknowledge Alarm {0}: Already Acked", Alarm.alarmGuid);
                        }
                    }

                    // Example: state Pending with the standard alarm already raised. The first
                    // clause is false, and with a condition other than Secure nothing is sent, so
                    // repeated pending messages do not duplicate the alarm.
                    if ((eventStand == null && Alarm.alarmState == AlarmMessage.AlarmState.Pending) ||
                    (Alarm.conditionState == AlarmMessage.ConditionState.Secure && eventStand != null && eventSecure == null)) // Send Alarm
                    {
                        string GeneratorDeviceID = e.EventSourceName + "#" + Alarm.alarmGuid;

                        // Moving Secure Alarm to make sure it happens before the alarm
                        if (isSecureAlarmEnabled && Alarm.conditionState == AlarmMessage.ConditionState.Secure && eventSecure == null)
                        {
                            // When the branch switches to the secure copy, the link's override
                            // comes with it. The secure alarm then also uses the linked situation
                            // name once access_point_id is added.
                            Situation = SecureAlarmSituation;
                            GeneratorDeviceID = e.EventSourceName + "#S_" + Alarm.alarmGuid;
                        }

                        // 'Device' joins the point and terminal names; for example, point 'Door 1'
                        // on terminal 'Panel A' shows as 'Door 1 [Panel A]'. This branch has no
                        // 'Alarm Type' entry.
                        List<KeyValuePair<String, String>> propertyList = new List<KeyValuePair<String, String>>
                        {
                            new KeyValuePair<String, String>("Type", Situation.Name),
                            new KeyValuePair<String, String>("Site", Alarm.alarmSiteName),
                            new KeyValuePair<String, String>("Partition", Alarm.partitionName),
                            new KeyValuePair<String, String>("Device", Alarm.pointName + " [" + Alarm.terminalName + "]"),
                            new KeyValuePair<String, String>("Description", Alarm.description),
                            new KeyValuePair<String, String>("alarm_id", GeneratorDeviceID),
                        };

                        // Terminal properties are added only for a known terminal. With an empty
                        // terminalGuid the alarm carries no device, access point or camera data,
                        // and SendAlarm falls back to the default situation name.
                        if (Alarm.terminalGuid != Guid.Empty)
                        {
                            // In this branch an override is set only by a link, so access_point_id
                            // appears only for linked terminals. Its presence is what lets
                            // SendAlarm keep the override.
                            if (!string.IsNullOrEmpty(Situation.SystemSituationOverride))
                            {
                                propertyList.Add(new KeyValuePair<String, String>("access_point_id", e.EventSourceName + "#" + Alarm.terminalGuid.ToString()));
                                propertyList.Add(new KeyValuePair<String, String>("access_point_name", Alarm.terminalName));
                            }

                            // device_id has the same source#guid form as access_point_id, built
                            // from the same terminal guid.
                            propertyList.Add(new KeyValuePair<String, String>("device_id", e.EventSourceName + "#" + Alarm.terminalGuid.ToString()));
                            propertyList.Add(new KeyValuePair<String, String>("Terminal", Alarm.terminalName));
                            // Camera list from settings for this source and terminal. Null means
                            // no cameras are configured, so no data source properties are added.
                            // The list is fetched again on the next line.
                            if (_settings.GetCameraList(e.EventSourceName, Alarm.terminalGuid.ToString()) != null)
                            {
                                var cameraList = _settings.GetCameraList(e.EventSourceName, Alarm.terminalGuid.ToString());

                                // The first camera uses the plain keys and later cameras get an
                                // index suffix. Example with three cameras: data_source_id and
                                // data_source_name, then data_source_id_1 and data_source_name_1,
                                // then data_source_id_2 and data_source_name_2.
                                for (int i = 0; i < cameraList.Count; i++)
                                {

                                    if (i == 0)
                                    {
                                        propertyList.Add(new KeyValuePair<String, String>("data_source_id", cameraList[i].CameraId));
                                        propertyList.Add(new KeyValuePair<String, String>("data_source_name", cameraList[i].CameraName));
                                    }
                                    else
                                    {
                                        propertyList.Add(new KeyValuePair<String, String>("data_source_id_" + i.ToString(), cameraList[i].CameraId));
                                        propertyList.Add(new KeyValuePair<String, String>("data_source_name_" + i.ToString(), cameraList[i].CameraName));
                                    }

                                    // Cameras with a preset name are queued here and moved at the
                                    // end of the handler, after the alarm has been sent.
                                    if (!string.IsNullOrEmpty(cameraList[i].PresetName))
                                    {
                                        CamerasToPreset.Add(cameraList[i]);
                                    }
                                }
                            }
                        }

                        // The presets were queued before this call, so they are moved even when
                        // SendAlarm skips a disabled situation or returns false.
                        SendAlarm(GeneratorDeviceID, Situation, "JCI-P2000 External Device", Alarm.conditionTimestampLocal, propertyList);

                        if (Alarm.conditionState == AlarmMessage.ConditionState.Secure && (Alarm.alarmState == AlarmMessage.AlarmState.Acknowledge || Alarm.alarmState == AlarmMessage.AlarmState.Complete))
                        {
                            // Auto Disable Secure Alarm
                            eventSecure = isSecureAlarmEnabled ? _PelcoSystem.GetAlarmSecure(e.EventSourceName, SecureAlarmSituation.SituationType, Alarm.conditionTimestampLocal, Alarm.alarmGuid) : null;

                            if (eventSecure != null && eventSecure.AckState == Event.AckStates.Unacknowledged)
                            {
                                var result = eventSecure.Acknowledge();
                                this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: Acknowledge Secure Alarm {0}: {1}", Alarm.alarmGuid, result.ToString());
                            }
                            else if (eventSecure != null)
                            {
                                this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: No Acknowledge Secure Alarm {0}: Already Acked", Alarm.alarmGuid);
                            }
                        }
                    }
                }
                else if (e.OriginalMessage.messageType == typeof(GuardTourAlarm))
                {
                    // Guard tour alarm, with 'Guard Tour Alarm' and 'Guard Tour Alarm Secure'. No
                    // terminal or camera data is added.
                    ServerSettings.Situations Situation = GetSituation("Guard Tour Alarm");   // Not checking History Type
                    if (Situation == null)
                    {
                        this._logger.LogError("PelcoDriverServiceHelper.EventNotifier: No Situation found for Alarm Type: {0}, Event ID: {1}", "Guard Tour Alarm", -1);
                        return;
                    }
                    ServerSettings.Situations SecureAlarmSituation = GetSituation("Guard Tour Alarm Secure");
                    bool isSecureAlarmEnabled = SecureAlarmSituation != null && SecureAlarmSituation.isEnabled;
                    GuardTourAlarm Alarm = (GuardTourAlarm)e.OriginalMessage.message;

                    var eventStand = _PelcoSystem.GetAlarm(e.EventSourceName, Situation.SituationType, Alarm.conditionTimestampLocal, Alarm.alarmGuid);
                    var eventSecure = isSecureAlarmEnabled ? _PelcoSystem.GetAlarmSecure(e.EventSourceName, SecureAlarmSituation.SituationType, Alarm.conditionTimestampLocal, Alarm.alarmGuid) : null;

                    // With the secure situation disabled eventSecure is always null, so every
                    // acknowledgement in this branch goes through the standard-only path below.
                    if (eventSecure != null && Alarm.alarmState != AlarmMessage.AlarmState.Pending && Alarm.operatorName != null && Alarm.operatorName != "")
                    {
                        if (eventSecure.AckState == Event.AckStates.Unacknowledged)
                        {
                            var result = eventSecure.Acknowledge();
                            this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: Acknowledge Secure Alarm {0}: {1}", Alarm.alarmGuid, result.ToString());
                        }
                        else
                        {
                            this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: No Acknowledge Secure Alarm {0}: Already Acked", Alarm.alarmGuid);
                        }

                        if (eventStand != null)
                        {
                            if (eventStand.AckState == Event.AckStates.Unacknowledged)
                            {
                                var result = eventStand.Acknowledge();
                                this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: Acknowledge Alarm {0}: {1}", Alarm.alarmGuid, result.ToString());
                            }
                            else
                            {
                                this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: No Acknowledge Alarm {0}: Already Acked", Alarm.alarmGuid);
                            }
                        }
                    }
                    else if (eventStand != null && Alarm.alarmState != AlarmMessage.AlarmState.Pending && Alarm.operatorName != null && Alarm.operatorName != "")
                    {
                        if (eventStand.AckState == Event.AckStates.Unacknowledged)
                        {
                            var result = eventStand.Acknowledge();
                            this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: Acknowledge Alarm {0}: {1}", Alarm.alarmGuid, result.ToString());
                        }
                        else
                        {
                            this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: No Acknowledge Alarm {0}: Already Acked", Alarm.alarmGuid);
                        }
                    }

                    // Example: condition Secure, state Acknowledge, standard alarm present and
                    // secure alarm already raised. The second clause is false, so nothing is sent.
                    if ((eventStand == null && Alarm.alarmState == AlarmMessage.AlarmState.Pending) ||
                        (Alarm.conditionState == AlarmMessage.ConditionState.Secure && eventStand != null && eventSecure == null)) // Send Alarm
                    {
                        string GeneratorDeviceID = e.EventSourceName + "#" + Alarm.alarmGuid;

                        // Moving Secure Alarm to make sure it happens before the alarm
                        if (isSecureAlarmEnabled && Alarm.conditionState == AlarmMessage.ConditionState.Secure && eventSecure == null)
                        {
                            Situation = SecureAlarmSituation;
                            GeneratorDeviceID = e.EventSourceName + "#S_" + Alarm.alarmGuid;
                        }

                        // Same property set as the fire alarm branch; only the situation differs.
                        List<KeyValuePair<String, String>> propertyList = new List<KeyValuePair<String, String>>
                        {
                            new KeyValuePair<String, String>("Type", Situation.Name),
                            new KeyValuePair<String, String>("Site", Alarm.alarmSiteName),
                            new KeyValuePair<String, String>("Partition", Alarm.partitionName),
                            new KeyValuePair<String, String>("Alarm Type", Alarm.alarmType.ToString()),
                            new KeyValuePair<String, String>("Description", Alarm.description),
                            new KeyValuePair<String, String>("alarm_id", GeneratorDeviceID),
                        };


                        SendAlarm(GeneratorDeviceID, Situation, "JCI-P2000 External Device", Alarm.conditionTimestampLocal, propertyList);

                        if (
                            Alarm.conditionState == AlarmMessage.ConditionState.Secure &&
                            (Alarm.alarmState == AlarmMessage.AlarmState.Acknowledge || Alarm.alarmState == AlarmMessage.AlarmState.Complete)
                            )
                        {
                            // Auto Disable Secure Alarm
                            eventSecure = isSecureAlarmEnabled ? _PelcoSystem.GetAlarmSecure(e.EventSourceName, SecureAlarmSituation.SituationType, Alarm.conditionTimestampLocal, Alarm.alarmGuid) : null;

                            if (eventSecure != null && eventSecure.AckState == Event.AckStates.Unacknowledged)
                            {
                                var result = eventSecure.Acknowledge();
                                this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: Acknowledge Secure Alarm {0}: {1}", Alarm.alarmGuid, result.ToString());
                            }
                            else if (eventSecure != null)
                            {
                                this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: No Acknowledge Secure Alarm {0}: Already Acked", Alarm.alarmGuid);
                            }
                        }
                    }
                }
                else if (e.OriginalMessage.messageType == typeof(AVVideoLossAlarm))
                {
                    // Video loss alarm, with 'AV Video Loss Alarm' and 'AV Video Loss Alarm
                    // Secure', and the same steps and properties as the fire alarm branch.
                    ServerSettings.Situations Situation = GetSituation("AV Video Loss Alarm");   // Not checking History Type
                    if (Situation == null)
                    {
                        this._logger.LogError("PelcoDriverServiceHelper.EventNotifier: No Situation found for Alarm Type: {0}, Event ID: {1}", "AV Video Loss Alarm", -1);
                        return;
                    }
                    ServerSettings.Situations SecureAlarmSituation = GetSituation("AV Video Loss Alarm Secure");
                    bool isSecureAlarmEnabled = SecureAlarmSituation != null && SecureAlarmSituation.isEnabled;
                    AVVideoLossAlarm Alarm = (AVVideoLossAlarm)e.OriginalMessage.message;


                    // conditionTimestampLocal is used both for the lookups and as the timestamp
                    // passed to SendAlarm below.
                    var eventStand = _PelcoSystem.GetAlarm(e.EventSourceName, Situation.SituationType, Alarm.conditionTimestampLocal, Alarm.alarmGuid);
                    var eventSecure = isSecureAlarmEnabled ? _PelcoSystem.GetAlarmSecure(e.EventSourceName, SecureAlarmSituation.SituationType, Alarm.conditionTimestampLocal, Alarm.alarmGuid) : null;

                    // A replayed message with the same state runs these checks again. Alarms that
                    // are already acknowledged only produce the 'Already Acked' log line.
                    if (eventSecure != null && Alarm.alarmState != AlarmMessage.AlarmState.Pending && Alarm.operatorName != null && Alarm.operatorName != "")
                    {
                        if (eventSecure.AckState == Event.AckStates.Unacknowledged)
                        {
                            var result = eventSecure.Acknowledge();
                            this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: Acknowledge Secure Alarm {0}: {1}", Alarm.alarmGuid, result.ToString());
                        }
                        else
                        {
                            this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: No Acknowledge Secure Alarm {0}: Already Acked", Alarm.alarmGuid);
                        }

                        if (eventStand != null)
                        {
                            if (eventStand.AckState == Event.AckStates.Unacknowledged)
                            {
                                var result = eventStand.Acknowledge();
                                this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: Acknowledge Alarm {0}: {1}", Alarm.alarmGuid, result.ToString());
                            }
                            else
                            {
                                this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: No Acknowledge Alarm {0}: Already Acked", Alarm.alarmGuid);
                            }
                        }
                    }
                    else if (eventStand != null && Alarm.alarmState != AlarmMessage.AlarmState.Pending && Alarm.operatorName != null && Alarm.operatorName != "")
                    {
                        if (eventStand.AckState == Event.AckStates.Unacknowledged)
                        {
                            var result = eventStand.Acknowledge();
                            this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: Acknowledge Alarm {0}: {1}", Alarm.alarmGuid, result.ToString());
                        }
                        else
                        {
                            this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: No Acknowledge Alarm {0}: Already Acked", Alarm.alarmGuid);
                        }
                    }

                    // The second clause needs the standard alarm to exist. A Secure condition for
                    // a panel alarm that was never raised and is no longer Pending sends nothing.
                    if ((eventStand == null && Alarm.alarmState == AlarmMessage.AlarmState.Pending) ||
                        (Alarm.conditionState == AlarmMessage.ConditionState.Secure && eventStand != null && eventSecure == null)) // Send Alarm
                    {
                        string GeneratorDeviceID = e.EventSourceName + "#" + Alarm.alarmGuid;

                        // Moving Secure Alarm to make sure it happens before the alarm
                        if (isSecureAlarmEnabled && Alarm.conditionState == AlarmMessage.ConditionState.Secure && eventSecure == null)
                        {
                            Situation = SecureAlarmSituation;
                            GeneratorDeviceID = e.EventSourceName + "#S_" + Alarm.alarmGuid;
                        }

                        List<KeyValuePair<String, String>> propertyList = new List<KeyValuePair<String, String>>
                        {
                            new KeyValuePair<String, String>("Type", Situation.Name),
                            new KeyValuePair<String, String>("Site", Alarm.alarmSiteName),
                            new KeyValuePair<String, String>("Partition", Alarm.partitionName),
                            new KeyValuePair<String, String>("Alarm Type", Alarm.alarmType.ToString()),
                            new KeyValuePair<String, String>("Description", Alarm.description),
                            new KeyValuePair<String, String>("alarm_id", GeneratorDeviceID),
                        };


                        SendAlarm(GeneratorDeviceID, Situation, "JCI-P2000 External Device", Alarm.conditionTimestampLocal, propertyList);

                        if (
                            Alarm.conditionState == AlarmMessage.ConditionState.Secure &&
                            (Alarm.alarmState == AlarmMessage.AlarmState.Acknowledge || Alarm.alarmState == AlarmMessage.AlarmState.Complete)
                            )
                        {
                            // Auto Disable Secure Alarm
                            eventSecure = isSecureAlarmEnabled ? _PelcoSystem.GetAlarmSecure(e.EventSourceName, SecureAlarmSituation.SituationType, Alarm.conditionTimestampLocal, Alarm.alarmGuid) : null;

                            if (eventSecure != null && eventSecure.AckState == Event.AckStates.Unacknowledged)
                            {
                                var result = eventSecure.Acknowledge();
                                this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: Acknowledge Secure Alarm {0}: {1}", Alarm.alarmGuid, result.ToString());
                            }
                            else if (eventSecure != null)
                            {
                                this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: No Acknowledge Secure Alarm {0}: Already Acked", Alarm.alarmGuid);
                            }
                        }
                    }
                }
                else if (e.OriginalMessage.messageType == typeof(AVSystemsAlarm))
                {
                    // System alarm. It is looked up as 'AV System Alarm', singular, while the
                    // message type is AVSystemsAlarm, so the settings must use that exact
                    // EventType.
                    ServerSettings.Situations Situation = GetSituation("AV System Alarm");   // Not checking History Type
                    if (Situation == null)
                    {
                        this._logger.LogError("PelcoDriverServiceHelper.EventNotifier: No Situation found for Alarm Type: {0}, Event ID: {1}", "AV System Alarm", -1);
                        return;
                    }
                    // 'AV System Alarm Secure' is the optional secure counterpart and follows the
                    // same naming.
                    ServerSettings.Situations SecureAlarmSituation = GetSituation("AV System Alarm Secure");
                    bool isSecureAlarmEnabled = SecureAlarmSituation != null && SecureAlarmSituation.isEnabled;
                    AVSystemsAlarm Alarm = (AVSystemsAlarm)e.OriginalMessage.message;

                    var eventStand = _PelcoSystem.GetAlarm(e.EventSourceName, Situation.SituationType, Alarm.conditionTimestampLocal, Alarm.alarmGuid);
                    var eventSecure = isSecureAlarmEnabled ? _PelcoSystem.GetAlarmSecure(e.EventSourceName, SecureAlarmSituation.SituationType, Alarm.conditionTimestampLocal, Alarm.alarmGuid) : null;

                    if (eventSecure != null && Alarm.alarmState != AlarmMessage.AlarmState.Pending && Alarm.operatorName != null && Alarm.operatorName != "")
                    {
                        if (eventSecure.AckState == Event.AckStates.Unacknowledged)
                        {
                            var result = eventSecure.Acknowledge();
                            this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: Acknowledge Secure Alarm {0}: {1}", Alarm.alarmGuid, result.ToString());
                        }
                        else
                        {
                            this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: No Acknowledge Secure Alarm {0}: Already Acked", Alarm.alarmGuid);
                        }

                        if (eventStand != null)
                        {
                            if (eventStand.AckState == Event.AckStates.Unacknowledged)
                            {
                                var result = eventStand.Acknowledge();
                                this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: Acknowledge Alarm {0}: {1}", Alarm.alarmGuid, result.ToString());
                            }
                            else
                            {
                                this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: No Acknowledge Alarm {0}: Already Acked", Alarm.alarmGuid);
                            }
                        }
                    }
                    else if (eventStand != null && Alarm.alarmState != AlarmMessage.AlarmState.Pending && Alarm.operatorName != null && Alarm.operatorName != "")
                    {
                        if (eventStand.AckState == Event.AckStates.Unacknowledged)
                        {
                            var result = eventStand.Acknowledge();
                            this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: Acknowledge Alarm {0}: {1}", Alarm.alarmGuid, result.ToString());
                        }
                        else
                        {
                            this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: No Acknowledge Alarm {0}: Already Acked", Alarm.alarmGuid);
                        }
                    }

                    if ((eventStand == null && Alarm.alarmState == AlarmMessage.AlarmState.Pending) ||
                        (Alarm.conditionState == AlarmMessage.ConditionState.Secure && eventStand != null && eventSecure == null)) // Send Alarm
                    {
                        string GeneratorDeviceID = e.EventSourceName + "#" + Alarm.alarmGuid;

                        // Moving Secure Alarm to make sure it happens before the alarm
                        if (isSecureAlarmEnabled && Alarm.conditionState == AlarmMessage.ConditionState.Secure && eventSecure == null)
                        {
                            Situation = SecureAlarmSituation;
                            GeneratorDeviceID = e.EventSourceName + "#S_" + Alarm.alarmGuid;
                        }

                        List<KeyValuePair<String, String>> propertyList = new List<KeyValuePair<String, String>>
                        {
                            new KeyValuePair<String, String>("Type", Situation.Name),
                            new KeyValuePair<String, String>("Site", Alarm.alarmSiteName),
                            new KeyValuePair<String, String>("Partition", Alarm.partitionName),
                            new KeyValuePair<String, String>("Alarm Type", Alarm.alarmType.ToString()),
                            new KeyValuePair<String, String>("Description", Alarm.description),
                            new KeyValuePair<String, String>("alarm_id", GeneratorDeviceID),
                        };


                        SendAlarm(GeneratorDeviceID, Situation, "JCI-P2000 External Device", Alarm.conditionTimestampLocal, propertyList);

                        if (
                            Alarm.conditionState == AlarmMessage.ConditionState.Secure &&
                            (Alarm.alarmState == AlarmMessage.AlarmState.Acknowledge || Alarm.alarmState == AlarmMessage.AlarmState.Complete)
                            )
                        {
                            // Auto Disable Secure Alarm
                            eventSecure = isSecureAlarmEnabled ? _PelcoSystem.GetAlarmSecure(e.EventSourceName, SecureAlarmSituation.SituationType, Alarm.conditionTimestampLocal, Alarm.alarmGuid) : null;

                            if (eventSecure != null && eventSecure.AckState == Event.AckStates.Unacknowledged)
                            {
                                var result = eventSecure.Acknowledge();
                                this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: Acknowledge Secure Alarm {0}: {1}", Alarm.alarmGuid, result.ToString());
                            }
                            else if (eventSecure != null)
                            {
                                this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: No Acknowledge Secure Alarm {0}: Already Acked", Alarm.alarmGuid);
                            }
                        }
                    }
                }
                else if (e.OriginalMessage.messageType == typeof(AVMotionAlarm))
                {
                    // Motion alarm, with 'AV Motion Alarm' and 'AV Motion Alarm Secure'.
                    ServerSettings.Situations Situation = GetSituation("AV Motion Alarm");   // Not checking History Type
                    if (Situation == null)
                    {
                        this._logger.LogError("PelcoDriverServiceHelper.EventNotifier: No Situation found for Alarm Type: {0}, Event ID: {1}", "AV Motion Alarm", -1);
                        return;
                    }
                    ServerSettings.Situations SecureAlarmSituation = GetSituation("AV Motion Alarm Secure");
                    bool isSecureAlarmEnabled = SecureAlarmSituation != null && SecureAlarmSituation.isEnabled;
                    AVMotionAlarm Alarm = (AVMotionAlarm)e.OriginalMessage.message;

                    var eventStand = _PelcoSystem.GetAlarm(e.EventSourceName, Situation.SituationType, Alarm.conditionTimestampLocal, Alarm.alarmGuid);
                    var eventSecure = isSecureAlarmEnabled ? _PelcoSystem.GetAlarmSecure(e.EventSourceName, SecureAlarmSituation.SituationType, Alarm.conditionTimestampLocal, Alarm.alarmGuid) : null;

                    if (eventSecure != null && Alarm.alarmState != AlarmMessage.AlarmState.Pending && Alarm.operatorName != null && Alarm.operatorName != "")
                    {
                        if (eventSecure.AckState == Event.AckStates.Unacknowledged)
                        {
                            var result = eventSecure.Acknowledge();
                            this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: Acknowledge Secure Alarm {0}: {1}", Alarm.alarmGuid, result.ToString());
                        }
                        else
                        {
                            this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: No Acknowledge Secure Alarm {0}: Already Acked", Alarm.alarmGuid);
                        }

                        if (eventStand != null)
                        {
                            if (eventStand.AckState == Event.AckStates.Unacknowledged)
                            {
                                var result = eventStand.Acknowledge();
                                this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: Acknowledge Alarm {0}: {1}", Alarm.alarmGuid, result.ToString());
                            }
                            else
                            {
                                this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: No Acknowledge Alarm {0}: Already Acked", Alarm.alarmGuid);
                            }
                        }
                    }
                    else if (eventStand != null && Alarm.alarmState != AlarmMessage.AlarmState.Pending && Alarm.operatorName != null && Alarm.operatorName != "")
                    {
                        if (eventStand.AckState == Event.AckStates.Unacknowledged)
                        {
                            var result = eventStand.Acknowledge();
                            this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: Acknowledge Alarm {0}: {1}", Alarm.alarmGuid, result.ToString());
                        }
                        else
                        {
                            this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: No Acknowledge Alarm {0}: Already Acked", Alarm.alarmGuid);
                        }
                    }

                    // The send test reads the lookups made before acknowledging. Example: state
                    // Acknowledge, operator set, Secure condition, standard alarm unacknowledged,
                    // no secure alarm. The standard alarm is acknowledged above, then a secure
                    // alarm is raised here and acknowledged right after.
                    if ((eventStand == null && Alarm.alarmState == AlarmMessage.AlarmState.Pending) ||
                        (Alarm.conditionState == AlarmMessage.ConditionState.Secure && eventStand != null && eventSecure == null)) // Send Alarm
                    {
                        string GeneratorDeviceID = e.EventSourceName + "#" + Alarm.alarmGuid;

                        // Moving Secure Alarm to make sure it happens before the alarm
                        if (isSecureAlarmEnabled && Alarm.conditionState == AlarmMessage.ConditionState.Secure && eventSecure == null)
                        {
                            Situation = SecureAlarmSituation;
                            GeneratorDeviceID = e.EventSourceName + "#S_" + Alarm.alarmGuid;
                        }

                        List<KeyValuePair<String, String>> propertyList = new List<KeyValuePair<String, String>>
                        {
                            new KeyValuePair<String, String>("Type", Situation.Name),
                            new KeyValuePair<String, String>("Site", Alarm.alarmSiteName),
                            new KeyValuePair<String, String>("Partition", Alarm.partitionName),
                            new KeyValuePair<String, String>("Alarm Type", Alarm.alarmType.ToString()),
                            new KeyValuePair<String, String>("Description", Alarm.description),
                            new KeyValuePair<String, String>("alarm_id", GeneratorDeviceID),
                        };


                        SendAlarm(GeneratorDeviceID, Situation, "JCI-P2000 External Device", Alarm.conditionTimestampLocal, propertyList);

                        if (
                            Alarm.conditionState == AlarmMessage.ConditionState.Secure &&
                            (Alarm.alarmState == AlarmMessage.AlarmState.Acknowledge || Alarm.alarmState == AlarmMessage.AlarmState.Complete)
                            )
                        {
                            // Auto Disable Secure Alarm
                            eventSecure = isSecureAlarmEnabled ? _PelcoSystem.GetAlarmSecure(e.EventSourceName, SecureAlarmSituation.SituationType, Alarm.conditionTimestampLocal, Alarm.alarmGuid) : null;

                            if (eventSecure != null && eventSecure.AckState == Event.AckStates.Unacknowledged)
                            {
                                var result = eventSecure.Acknowledge();
                                this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: Acknowledge Secure Alarm {0}: {1}", Alarm.alarmGuid, result.ToString());
                            }
                            else if (eventSecure != null)
                            {
                                this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: No Acknowledge Secure Alarm {0}: Already Acked", Alarm.alarmGuid);
                            }
                        }
                    }
                }
                else if (e.OriginalMessage.messageType == typeof(AVDryContactAlarm))
                {
                    // Dry contact alarm, with 'AV Dry Contact Alarm' and 'AV Dry Contact Alarm
                    // Secure'.
                    ServerSettings.Situations Situation = GetSituation("AV Dry Contact Alarm");   // Not checking History Type
                    if (Situation == null)
                    {
                        this._logger.LogError("PelcoDriverServiceHelper.EventNotifier: No Situation found for Alarm Type: {0}, Event ID: {1}", "AV Dry Contact Alarm", -1);
                        return;
                    }
                    ServerSettings.Situations SecureAlarmSituation = GetSituation("AV Dry Contact Alarm Secure");
                    bool isSecureAlarmEnabled = SecureAlarmSituation != null && SecureAlarmSituation.isEnabled;
                    AVDryContactAlarm Alarm = (AVDryContactAlarm)e.OriginalMessage.message;

                    var eventStand = _PelcoSystem.GetAlarm(e.EventSourceName, Situation.SituationType, Alarm.conditionTimestampLocal, Alarm.alarmGuid);
                    var eventSecure = isSecureAlarmEnabled ? _PelcoSystem.GetAlarmSecure(e.EventSourceName, SecureAlarmSituation.SituationType, Alarm.conditionTimestampLocal, Alarm.alarmGuid) : null;

                    if (eventSecure != null && Alarm.alarmState != AlarmMessage.AlarmState.Pending && Alarm.operatorName != null && Alarm.operatorName != "")
                    {
                        if (eventSecure.AckState == Event.AckStates.Unacknowledged)
                        {
                            var result = eventSecure.Acknowledge();
                            this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: Acknowledge Secure Alarm {0}: {1}", Alarm.alarmGuid, result.ToString());
                        }
                        else
                        {
                            this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: No Acknowledge Secure Alarm {0}: Already Acked", Alarm.alarmGuid);
                        }

                        if (eventStand != null)
                        {
                            if (eventStand.AckState == Event.AckStates.Unacknowledged)
                            {
                                var result = eventStand.Acknowledge();
                                this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: Acknowledge Alarm {0}: {1}", Alarm.alarmGuid, result.ToString());
                            }
                            else
                            {
                                this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: No Acknowledge Alarm {0}: Already Acked", Alarm.alarmGuid);
                            }
                        }
                    }
                    else if (eventStand != null && Alarm.alarmState != AlarmMessage.AlarmState.Pending && Alarm.operatorName != null && Alarm.operatorName != "")
                    {
                        if (eventStand.AckState == Event.AckStates.Unacknowledged)
                        {
                            var result = eventStand.Acknowledge();
                            this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: Acknowledge Alarm {0}: {1}", Alarm.alarmGuid, result.ToString());
                        }
                        else
                        {
                            this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: No Acknowledge Alarm {0}: Already Acked", Alarm.alarmGuid);
                        }
                    }

                    if ((eventStand == null && Alarm.alarmState == AlarmMessage.AlarmState.Pending) ||
                        (Alarm.conditionState == AlarmMessage.ConditionState.Secure && eventStand != null && eventSecure == null)) // Send Alarm
                    {
                        string GeneratorDeviceID = e.EventSourceName + "#" + Alarm.alarmGuid;

                        // Moving Secure Alarm to make sure it happens before the alarm
                        if (isSecureAlarmEnabled && Alarm.conditionState == AlarmMessage.ConditionState.Secure && eventSecure == null)
                        {
                            Situation = SecureAlarmSituation;
                            GeneratorDeviceID = e.EventSourceName + "#S_" + Alarm.alarmGuid;
                        }

                        List<KeyValuePair<String, String>> propertyList = new List<KeyValuePair<String, String>>
                        {
                            new KeyValuePair<String, String>("Type", Situation.Name),
                            new KeyValuePair<String, String>("Site", Alarm.alarmSiteName),
                            new KeyValuePair<String, String>("Partition", Alarm.partitionName),
                            new KeyValuePair<String, String>("Alarm Type", Alarm.alarmType.ToString()),
                            new KeyValuePair<String, String>("Description", Alarm.description),
                            new KeyValuePair<String, String>("alarm_id", GeneratorDeviceID),
                        };


                        SendAlarm(GeneratorDeviceID, Situation, "JCI-P2000 External Device", Alarm.conditionTimestampLocal, propertyList);

                        if (
                            Alarm.conditionState == AlarmMessage.ConditionState.Secure &&
                            (Alarm.alarmState == AlarmMessage.AlarmState.Acknowledge || Alarm.alarmState == AlarmMessage.AlarmState.Complete)
                            )
                        {
                            // Auto Disable Secure Alarm
                            eventSecure = isSecureAlarmEnabled ? _PelcoSystem.GetAlarmSecure(e.EventSourceName, SecureAlarmSituation.SituationType, Alarm.conditionTimestampLocal, Alarm.alarmGuid) : null;

                            if (eventSecure != null && eventSecure.AckState == Event.AckStates.Unacknowledged)
                            {
                                var result = eventSecure.Acknowledge();
                                this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: Acknowledge Secure Alarm {0}: {1}", Alarm.alarmGuid, result.ToString());
                            }
                            else if (eventSecure != null)
                            {
                                this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: No Acknowledge Secure Alarm {0}: Already Acked", Alarm.alarmGuid);
                            }
                        }
                    }
                }
                else if (e.OriginalMessage.messageType == typeof(AVBehaviorAlarm))
                {
                    // Behavior alarm, with 'AV Behavior Alarm' and 'AV Behavior Alarm Secure'.
                    ServerSettings.Situations Situation = GetSituation("AV Behavior Alarm");   // Not checking History Type
                    if (Situation == null)
                    {
                        this._logger.LogError("PelcoDriverServiceHelper.EventNotifier: No Situation found for Alarm Type: {0}, Event ID: {1}", "AV Behavior Alarm", -1);
                        return;
                    }
                    ServerSettings.Situations SecureAlarmSituation = GetSituation("AV Behavior Alarm Secure");
                    bool isSecureAlarmEnabled = SecureAlarmSituation != null && SecureAlarmSituation.isEnabled;
                    AVBehaviorAlarm Alarm = (AVBehaviorAlarm)e.OriginalMessage.message;
                    var eventStand = _PelcoSystem.GetAlarm(e.EventSourceName, Situation.SituationType, Alarm.conditionTimestampLocal, Alarm.alarmGuid);
                    var eventSecure = isSecureAlarmEnabled ? _PelcoSystem.GetAlarmSecure(e.EventSourceName, SecureAlarmSituation.SituationType, Alarm.conditionTimestampLocal, Alarm.alarmGuid) : null;

                    if (eventSecure != null && Alarm.alarmState != AlarmMessage.AlarmState.Pending && Alarm.operatorName != null && Alarm.operatorName != "")
                    {
                        if (eventSecure.AckState == Event.AckStates.Unacknowledged)
                        {
                            var result = eventSecure.Acknowledge();
                            this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: Acknowledge Secure Alarm {0}: {1}", Alarm.alarmGuid, result.ToString());
                        }
                        else
                        {
                            this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: No Acknowledge Secure Alarm {0}: Already Acked", Alarm.alarmGuid);
                        }

                        if (eventStand != null)
                        {
                            if (eventStand.AckState == Event.AckStates.Unacknowledged)
                            {
                                var result = eventStand.Acknowledge();
                                this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: Acknowledge Alarm {0}: {1}", Alarm.alarmGuid, result.ToString());
                            }
                            else
                            {
                                this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: No Acknowledge Alarm {0}: Already Acked", Alarm.alarmGuid);
                            }
                        }
                    }
                    else if (eventStand != null && Alarm.alarmState != AlarmMessage.AlarmState.Pending && Alarm.operatorName != null && Alarm.operatorName != "")
                    {
                        if (eventStand.AckState == Event.AckStates.Unacknowledged)
                        {
                            var result = eventStand.Acknowledge();
                            this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: Acknowledge Alarm {0}: {1}", Alarm.alarmGuid, result.ToString());
                        }
                        else
                        {
                            this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: No Acknowledge Alarm {0}: Already Acked", Alarm.alarmGuid);
                        }
                    }

                    if ((eventStand == null && Alarm.alarmState == AlarmMessage.AlarmState.Pending) ||
                        (Alarm.conditionState == AlarmMessage.ConditionState.Secure && eventStand != null && eventSecure == null)) // Send Alarm
                    {
                        string GeneratorDeviceID = e.EventSourceName + "#" + Alarm.alarmGuid;

                        // Moving Secure Alarm to make sure it happens before the alarm
                        if (isSecureAlarmEnabled && Alarm.conditionState == AlarmMessage.ConditionState.Secure && eventSecure == null)
                        {
                            Situation = SecureAlarmSituation;
                            GeneratorDeviceID = e.EventSourceName + "#S_" + Alarm.alarmGuid;
                        }

                        List<KeyValuePair<String, String>> propertyList = new List<KeyValuePair<String, String>>
                        {
                            new KeyValuePair<String, String>("Type", Situation.Name),
                            new KeyValuePair<String, String>("Site", Alarm.alarmSiteName),
                            new KeyValuePair<String, String>("Partition", Alarm.partitionName),
                            new KeyValuePair<String, String>("Alarm Type", Alarm.alarmType.ToString()),
                            new KeyValuePair<String, String>("Description", Alarm.description),
                            new KeyValuePair<String, String>("alarm_id", GeneratorDeviceID),
                        };


                        SendAlarm(GeneratorDeviceID, Situation, "JCI-P2000 External Device", Alarm.conditionTimestampLocal, propertyList);

                        if (
                            Alarm.conditionState == AlarmMessage.ConditionState.Secure &&
                            (Alarm.alarmState == AlarmMessage.AlarmState.Acknowledge || Alarm.alarmState == AlarmMessage.AlarmState.Complete)
                            )
                        {
                            // Auto Disable Secure Alarm
                            eventSecure = isSecureAlarmEnabled ? _PelcoSystem.GetAlarmSecure(e.EventSourceName, SecureAlarmSituation.SituationType, Alarm.conditionTimestampLocal, Alarm.alarmGuid) : null;

                            if (eventSecure != null && eventSecure.AckState == Event.AckStates.Unacknowledged)
                            {
                                var result = eventSecure.Acknowledge();
                                this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: Acknowledge Secure Alarm {0}: {1}", Alarm.alarmGuid, result.ToString());
                            }
                            else if (eventSecure != null)
                            {
                                this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: No Acknowledge Secure Alarm {0}: Already Acked", Alarm.alarmGuid);
                            }
                        }
                    }
                }
                else if (e.OriginalMessage.messageType == typeof(AreaAlarm))
                {
                    // Area alarm, with 'Area Alarm' and 'Area Alarm Secure'. Its properties carry
                    // 'Area Name' in place of 'Alarm Type'.
                    ServerSettings.Situations Situation = GetSituation("Area Alarm");   // Not checking History Type
                    if (Situation == null)
                    {
                        this._logger.LogError("PelcoDriverServiceHelper.EventNotifier: No Situation found for Alarm Type: {0}, Event ID: {1}", "Area Alarm", -1);
                        return;
                    }
                    ServerSettings.Situations SecureAlarmSituation = GetSituation("Area Alarm Secure");
                    bool isSecureAlarmEnabled = SecureAlarmSituation != null && SecureAlarmSituation.isEnabled;
                    AreaAlarm Alarm = (AreaAlarm)e.OriginalMessage.message;

                    var eventStand = _PelcoSystem.GetAlarm(e.EventSourceName, Situation.SituationType, Alarm.conditionTimestampLocal, Alarm.alarmGuid);
                    var eventSecure = isSecureAlarmEnabled ? _PelcoSystem.GetAlarmSecure(e.EventSourceName, SecureAlarmSituation.SituationType, Alarm.conditionTimestampLocal, Alarm.alarmGuid) : null;

                    if (eventSecure != null && Alarm.alarmState != AlarmMessage.AlarmState.Pending && Alarm.operatorName != null && Alarm.operatorName != "")
                    {
                        if (eventSecure.AckState == Event.AckStates.Unacknowledged)
                        {
                            var result = eventSecure.Acknowledge();
                            this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: Acknowledge Secure Alarm {0}: {1}", Alarm.alarmGuid, result.ToString());
                        }
                        else
                        {
                            this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: No Acknowledge Secure Alarm {0}: Already Acked", Alarm.alarmGuid);
                        }

                        if (eventStand != null)
                        {
                            if (eventStand.AckState == Event.AckStates.Unacknowledged)
                            {
                                var result = eventStand.Acknowledge();
                                this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: Acknowledge Alarm {0}: {1}", Alarm.alarmGuid, result.ToString());
                            }
                            else
                            {
                                this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: No Acknowledge Alarm {0}: Already Acked", Alarm.alarmGuid);
                            }
                        }
                    }
                    else if (eventStand != null && Alarm.alarmState != AlarmMessage.AlarmState.Pending && Alarm.operatorName != null && Alarm.operatorName != "")
                    {
                        if (eventStand.AckState == Event.AckStates.Unacknowledged)
                        {
                            var result = eventStand.Acknowledge();
                            this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: Acknowledge Alarm {0}: {1}", Alarm.alarmGuid, result.ToString());
                        }
                        else
                        {
                            this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: No Acknowledge Alarm {0}: Already Acked", Alarm.alarmGuid);
                        }
                    }

                    // The send rules are the same as in every other alarm branch. Only the
                    // property list below differs.
                    if ((eventStand == null && Alarm.alarmState == AlarmMessage.AlarmState.Pending) ||
                        (Alarm.conditionState == AlarmMessage.ConditionState.Secure && eventStand != null && eventSecure == null)) // Send Alarm
                    {
                        string GeneratorDeviceID = e.EventSourceName + "#" + Alarm.alarmGuid;

                        // Moving Secure Alarm to make sure it happens before the alarm
                        if (isSecureAlarmEnabled && Alarm.conditionState == AlarmMessage.ConditionState.Secure && eventSecure == null)
                        {
                            Situation = SecureAlarmSituation;
                            GeneratorDeviceID = e.EventSourceName + "#S_" + Alarm.alarmGuid;
                        }

                        // 'Area Name' comes from the message's areaName. The other entries match
                        // the other alarm branches.
                        List<KeyValuePair<String, String>> propertyList = new List<KeyValuePair<String, String>>
                        {
                            new KeyValuePair<String, String>("Type", Situation.Name),
                            new KeyValuePair<String, String>("Site", Alarm.alarmSiteName),
                            new KeyValuePair<String, String>("Partition", Alarm.partitionName),
                            new KeyValuePair<String, String>("Area Name", Alarm.areaName),
                            new KeyValuePair<String, String>("Description", Alarm.description),
                            new KeyValuePair<String, String>("alarm_id", GeneratorDeviceID),
                        };

                        SendAlarm(GeneratorDeviceID, Situation, "JCI-P2000 External Device", Alarm.conditionTimestampLocal, propertyList);

                        if (
                            Alarm.conditionState == AlarmMessage.ConditionState.Secure &&
                            (Alarm.alarmState == AlarmMessage.AlarmState.Acknowledge || Alarm.alarmState == AlarmMessage.AlarmState.Complete)
                            )
                        {
                            // Auto Disable Secure Alarm
                            eventSecure = isSecureAlarmEnabled ? _PelcoSystem.GetAlarmSecure(e.EventSourceName, SecureAlarmSituation.SituationType, Alarm.conditionTimestampLocal, Alarm.alarmGuid) : null;

                            if (eventSecure != null && eventSecure.AckState == Event.AckStates.Unacknowledged)
                            {
                                var result = eventSecure.Acknowledge();
                                this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: Acknowledge Secure Alarm {0}: {1}", Alarm.alarmGuid, result.ToString());
                            }
                            else if (eventSecure != null)
                            {
                                this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: No Acknowledge Secure Alarm {0}: Already Acked", Alarm.alarmGuid);
                            }
                        }
                    }
                }
                else if (e.OriginalMessage.messageType == typeof(AlarmMessage))
                {
                    // Default Catch-All
                    ServerSettings.Situations Situation = GetSituation("Alarm");   // Not checking History Type
                    // The types are compared for equality, so only messages whose messageType is
                    // exactly AlarmMessage reach this branch. Without an 'Alarm' entry they are
                    // dropped and an error is logged.
                    if (Situation == null)
                    {
                        this._logger.LogError("PelcoDriverServiceHelper.EventNotifier: No Situation found for Alarm Type: {0}, Event ID: {1}", "Alarm", -1);
                        return;
                    }
                    ServerSettings.Situations SecureAlarmSituation = GetSituation("Alarm Secure");
                    bool isSecureAlarmEnabled = SecureAlarmSituation != null && SecureAlarmSituation.isEnabled;
                    AlarmMessage Alarm = (AlarmMessage)e.OriginalMessage.message;

                    var eventStand = _PelcoSystem.GetAlarm(e.EventSourceName, Situation.SituationType, Alarm.conditionTimestampLocal, Alarm.alarmGuid);
                    var eventSecure = isSecureAlarmEnabled ? _PelcoSystem.GetAlarmSecure(e.EventSourceName, SecureAlarmSituation.SituationType, Alarm.conditionTimestampLocal, Alarm.alarmGuid) : null;

                    if (eventSecure != null && Alarm.alarmState != AlarmMessage.AlarmState.Pending && Alarm.operatorName != null && Alarm.operatorName != "")
                    {
                        if (eventSecure.AckState == Event.AckStates.Unacknowledged)
                        {
                            var result = eventSecure.Acknowledge();
                            this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: Acknowledge Secure Alarm {0}: {1}", Alarm.alarmGuid, result.ToString());
                        }
                        else
                        {
                            this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: No Acknowledge Secure Alarm {0}: Already Acked", Alarm.alarmGuid);
                        }

                        if (eventStand != null)
                        {
                            if (eventStand.AckState == Event.AckStates.Unacknowledged)
                            {
                                var result = eventStand.Acknowledge();
                                this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: Acknowledge Alarm {0}: {1}", Alarm.alarmGuid, result.ToString());
                            }
                            else
                            {
                                this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: No Acknowledge Alarm {0}: Already Acked", Alarm.alarmGuid);
                            }
                        }
                    }
                    else if (eventStand != null && Alarm.alarmState != AlarmMessage.AlarmState.Pending && Alarm.operatorName != null && Alarm.operatorName != "")
                    {
                        if (eventStand.AckState == Event.AckStates.Unacknowledged)
                        {
                            var result = eventStand.Acknowledge();
                            this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: Acknowledge Alarm {0}: {1}", Alarm.alarmGuid, result.ToString());
                        }
                        else
                        {
                            this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: No Acknowledge Alarm {0}: Already Acked", Alarm.alarmGuid);
                        }
                    }

                    // Same send test as the typed branches, here applied to 'Alarm' and 'Alarm
                    // Secure'.
                    if ((eventStand == null && Alarm.alarmState == AlarmMessage.AlarmState.Pending) ||
                        (Alarm.conditionState == AlarmMessage.ConditionState.Secure && eventStand != null && eventSecure == null)) // Send Alarm
                    {
                        string GeneratorDeviceID = e.EventSourceName + "#" + Alarm.alarmGuid;

                        // Moving Secure Alarm to make sure it happens before the alarm
                        if (isSecureAlarmEnabled && Alarm.conditionState == AlarmMessage.ConditionState.Secure && eventSecure == null)
                        {
                            Situation = SecureAlarmSituation;
                            GeneratorDeviceID = e.EventSourceName + "#S_" + Alarm.alarmGuid;
                        }

                        List<KeyValuePair<String, String>> propertyList = new List<KeyValuePair<String, String>>
                        {
                            new KeyValuePair<String, String>("Type", Situation.Name),
                            new KeyValuePair<String, String>("Site", Alarm.alarmSiteName),
                            new KeyValuePair<String, String>("Partition", Alarm.partitionName),
                            new KeyValuePair<String, String>("Alarm Type", Alarm.alarmType.ToString()),
                            new KeyValuePair<String, String>("Description", Alarm.description),
                            new KeyValuePair<String, String>("alarm_id", GeneratorDeviceID),
                        };


                        SendAlarm(GeneratorDeviceID, Situation, "JCI-P2000 External Device", Alarm.conditionTimestampLocal, propertyList);

                        if (
                            Alarm.conditionState == AlarmMessage.ConditionState.Secure && 
                            (Alarm.alarmState == AlarmMessage.AlarmState.Acknowledge || Alarm.alarmState == AlarmMessage.AlarmState.Complete)
                            )
                        {
                            // Auto Disable Secure Alarm
                            eventSecure = isSecureAlarmEnabled ? _PelcoSystem.GetAlarmSecure(e.EventSourceName, SecureAlarmSituation.SituationType, Alarm.conditionTimestampLocal, Alarm.alarmGuid) : null;

                            if (eventSecure != null && eventSecure.AckState == Event.AckStates.Unacknowledged)
                            {
                                var result = eventSecure.Acknowledge();
                                this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: Acknowledge Secure Alarm {0}: {1}", Alarm.alarmGuid, result.ToString());
                            }
                            else if (eventSecure != null)
                            {
                                this._logger.LogDiagnostic("PelcoDriverServiceHelper.EventNotifier: No Acknowledge Secure Alarm {0}: Already Acked", Alarm.alarmGuid);
                            }
                        }
                    }
                }
                else if (e.OriginalMessage.messageType == typeof(AuditMessage))
                {
                    // Audit messages have no acknowledgement or secure handling. Each message with
                    // a non-empty auditGuid is sent as its own event.
                    ServerSettings.Situations Situation = GetSituation("Audit Message");   // Not checking History Type
                    if (Situation == null)
                    {
                        this._logger.LogError("PelcoDriverServiceHelper.EventNotifier: No Situation found for Alarm Type: {0}, Event ID: {1}", "Audit Message", -1);
                        return;
                    }

                    AuditMessage auditMsg = (AuditMessage)e.OriginalMessage.message;
                    // An empty auditGuid means nothing is sent.
                    if (auditMsg.auditGuid != Guid.Empty)
                    {
                        List<KeyValuePair<String, String>> propertyList = new List<KeyValuePair<String, String>>
                        {
                            new KeyValuePair<String, String>("Type", Situation.Name),
                            new KeyValuePair<String, String>("Partition", auditMsg.partitionName),
                            new KeyValuePair<String, String>("Message Details", auditMsg.messageText + " - " + auditMsg.detailsText),
                            new KeyValuePair<String, String>("Site", auditMsg.siteName),
                            new KeyValuePair<String, String>("Action", auditMsg.action.ToString()),
                        };

                        // The generator id is source#auditGuid, and the timestamp is the message's
                        // own local timestamp.
                        SendAlarm(e.EventSourceName + "#" + auditMsg.auditGuid, Situation, "JCI-P2000 External Device", auditMsg.timestampInLocalTime, propertyList);
                    }
                }
                else if (e.OriginalMessage.messageType == typeof(BadgeData))
                {
                    // Badge data. The situation is chosen by history type, so an enabled
                    // sub-situation such as 'Badge Data_<n>' takes precedence over the top-level
                    // entry.
                    BadgeData Alarm = (BadgeData)e.OriginalMessage.message;
                    ServerSettings.Situations Situation = GetSituation("Badge Data", (int)Alarm.historyType);
                    if (Situation == null)
                    {
                        this._logger.LogError("PelcoDriverServiceHelper.EventNotifier: No Situation found for Alarm Type: {0}, Event ID: {1}", "Badge Data", -1);
                        return;
                    }

                    // The cardholder-based id is sent as user_id, in the same source#guid form
                    // that GetBadgeDataFromBadge builds for UserId. The alarm itself is raised
                    // under the record guid below.
                    String GeneratorDeviceID = e.EventSourceName + "#" + Alarm.cardHolderGuid.ToString();

                    // 'History Type' shows the enum name with underscores turned into spaces; for
                    // example, a name A_B appears as 'A B'. 'Card Holder' joins first and last
                    // name with one space.
                    List<KeyValuePair<String, String>> propertyList = new List<KeyValuePair<String, String>>
                    {
                        new KeyValuePair<String, String>("Type", Situation.Name),
                        new KeyValuePair<String, String>("History Type", Alarm.historyType.ToString().Replace('_', ' ')),
                        new KeyValuePair<String, String>("Site (Partition)", Alarm.siteName + "(" + Alarm.partitionName + ")"),
                        new KeyValuePair<String, String>("Terminal", Alarm.terminalName),
                        new KeyValuePair<String, String>("Message Details", Alarm.messageText + " - " + Alarm.detailsText),
                        new KeyValuePair<String, String>("Card Holder", Alarm.cardHolderFirstName + " " + Alarm.cardHolderLastName),
                        new KeyValuePair<String, String>("Badge Number", Alarm.badgeNumber.ToString()),
                        new KeyValuePair<String, String>("user_id", GeneratorDeviceID),
                        new KeyValuePair<String, String>("device_id", e.EventSourceName + "#" + Alarm.terminalGuid.ToString()),
                    };
                    // device_id is already in the list above, so it is present even when
                    // terminalGuid is empty. Only the access point and camera properties depend on
                    // the terminal here.
                    if (Alarm.terminalGuid != Guid.Empty)
                    {
                        // Here SystemSituationOverride comes from the settings entry found by
                        // GetSituation, not from an input point link.
                        if (!string.IsNullOrEmpty(Situation.SystemSituationOverride))
                        {
                            propertyList.Add(new KeyValuePair<String, String>("access_point_id", e.EventSourceName + "#" + Alarm.terminalGuid.ToString()));
                            propertyList.Add(new KeyValuePair<String, String>("access_point_name", Alarm.terminalName));
                        }
                        if (_settings.GetCameraList(e.EventSourceName, Alarm.terminalGuid.ToString()) != null)
                        {
                            var cameraList = _settings.GetCameraList(e.EventSourceName, Alarm.terminalGuid.ToString());

                            for (int i = 0; i < cameraList.Count; i++)
                            {

                                if (i == 0)
                                {
                                    propertyList.Add(new KeyValuePair<String, String>("data_source_id", cameraList[i].CameraId));
                                    propertyList.Add(new KeyValuePair<String, String>("data_source_name", cameraList[i].CameraName));
                                }
                                else
                                {
                                    propertyList.Add(new KeyValuePair<String, String>("data_source_id_" + i.ToString(), cameraList[i].CameraId));
                                    propertyList.Add(new KeyValuePair<String, String>("data_source_name_" + i.ToString(), cameraList[i].CameraName));
                                }

                                if (!string.IsNullOrEmpty(cameraList[i].PresetName))
                                {
                                    CamerasToPreset.Add(cameraList[i]);
                                }
                            }
                        }
                    }
                    // The generator id uses RTLDataGuid, so each badge record becomes a separate
                    // event. No acknowledgement or secure handling applies.
                    SendAlarm(e.EventSourceName + "#" + Alarm.RTLDataGuid, Situation, "JCI-P2000 External Device", Alarm.timestampInLocalTime, propertyList);
                }
                else if (e.OriginalMessage.messageType == typeof(ElevatorData))
                {
                    // Elevator data. The situation is chosen by history type, and terminal, camera
                    // and badge details are added when present.
                    ElevatorData Alarm = (ElevatorData)e.OriginalMessage.message;
                    ServerSettings.Situations Situation = GetSituation("Elevator Data", (int)Alarm.historyType);
                    if (Situation == null)
                    {
                        this._logger.LogError("PelcoDriverServiceHelper.EventNotifier: No Situation found for Alarm Type: {0}, Event ID: {1}", "Elevator Data", -1);
                        return;
                    }
                    List<KeyValuePair<String, String>> propertyList = new List<KeyValuePair<String, String>>
                    {
                        new KeyValuePair<String, String>("Type", Situation.Name),
                        new KeyValuePair<String, String>("History Type", Alarm.historyType.ToString().Replace('_', ' ')),
                        new KeyValuePair<String, String>("Partition", Alarm.partitionName),
                        new KeyValuePair<String, String>("Site", Alarm.siteName),
                        new KeyValuePair<String, String>("Message Details", Alarm.messageText + " - " + Alarm.detailsText),
                        new KeyValuePair<String, String>("Elevator Name", Alarm.elevatorName),
                    };
                    // Unlike the badge branch, device_id and Terminal are added only for a known
                    // terminal.
                    if (Alarm.terminalGuid != Guid.Empty)
                    {
                        if (!string.IsNullOrEmpty(Situation.SystemSituationOverride))
                        {
                            propertyList.Add(new KeyValuePair<String, String>("access_point_id", e.EventSourceName + "#" + Alarm.terminalGuid.ToString()));
                            propertyList.Add(new KeyValuePair<String, String>("access_point_name", Alarm.terminalName));
                        }
                        propertyList.Add(new KeyValuePair<String, String>("device_id", e.EventSourceName + "#" + Alarm.terminalGuid.ToString()));
                        propertyList.Add(new KeyValuePair<String, String>("Terminal", Alarm.terminalName));
                        if (_settings.GetCameraList(e.EventSourceName, Alarm.terminalGuid.ToString()) != null)
                        {
                            var cameraList = _settings.GetCameraList(e.EventSourceName, Alarm.terminalGuid.ToString());

                            for (int i = 0; i < cameraList.Count; i++)
                            {

                                if (i == 0)
                                {
                                    propertyList.Add(new KeyValuePair<String, String>("data_source_id", cameraList[i].CameraId));
                                    propertyList.Add(new KeyValuePair<String, String>("data_source_name", cameraList[i].CameraName));
                                }
                                else
                                {
                                    propertyList.Add(new KeyValuePair<String, String>("data_source_id_" + i.ToString(), cameraList[i].CameraId));
                                    propertyList.Add(new KeyValuePair<String, String>("data_source_name_" + i.ToString(), cameraList[i].CameraName));
                                }

                                if (!string.IsNullOrEmpty(cameraList[i].PresetName))
                                {
                                    CamerasToPreset.Add(cameraList[i]);
                                }
                            }
                        }
                    }
                    // A badge number of zero or less adds nothing. Otherwise the number is always
                    // shown, and user_id is added only when the lookup finds the badge.
                    if (Alarm.badgeNumber > 0)
                    {
                        propertyList.Add(new KeyValuePair<String, String>("Badge Number", Alarm.badgeNumber.ToString()));
                        // Passes the event source name as the connection string, together with the
                        // message's site name. Results are cached for six hours for each source,
                        // site and badge.
                        var badgeData = GetBadgeDataFromBadge(e.EventSourceName, Alarm.siteName, Alarm.badgeNumber);
                        if (badgeData != null)
                        {
                            propertyList.Add(new KeyValuePair<String, String>("user_id", badgeData.UserId));
                        }
                    }


                    SendAlarm(e.EventSourceName + "#" + Alarm.RTLDataGuid, Situation, "JCI-P2000 External Device", Alarm.timestampInLocalTime, propertyList);
                }
                else if (e.OriginalMessage.messageType == typeof(TimeOverrideData))
                {
                    // Time override data. It has the same structure as elevator data, plus a 'Time
                    // Overriden' entry holding the string form of timedOverride.
                    TimeOverrideData Alarm = (TimeOverrideData)e.OriginalMessage.message;
                    ServerSettings.Situations Situation = GetSituation("Time Override Data", (int)Alarm.historyType);
                    if (Situation == null)
                    {
                        this._logger.LogError("PelcoDriverServiceHelper.EventNotifier: No Situation found for Alarm Type: {0}, Event ID: {1}", "Time Override Data", -1);
                        return;
                    }
                    // The terminal, camera and badge steps below match the elevator branch one for
                    // one.
                    List<KeyValuePair<String, String>> propertyList = new List<KeyValuePair<String, String>>
                    {
                        new KeyValuePair<String, String>("Type", Situation.Name),
                        new KeyValuePair<String, String>("History Type", Alarm.historyType.ToString().Replace('_', ' ')),
                        new KeyValuePair<String, String>("Partition", Alarm.partitionName),
                        new KeyValuePair<String, String>("Site", Alarm.siteName),
                        new KeyValuePair<String, String>("Message Details", Alarm.messageText + " - " + Alarm.detailsText),
                        new KeyValuePair<String, String>("Time Overriden", Alarm.timedOverride.ToString()),
                    };
                    if (Alarm.terminalGuid != Guid.Empty)
                    {
                        if (!string.IsNullOrEmpty(Situation.SystemSituationOverride))
                        {
                            propertyList.Add(new KeyValuePair<String, String>("access_point_id", e.EventSourceName + "#" + Alarm.terminalGuid.ToString()));
                            propertyList.Add(new KeyValuePair<String, String>("access_point_name", Alarm.terminalName));
                        }
                        propertyList.Add(new KeyValuePair<String, String>("device_id", e.EventSourceName + "#" + Alarm.terminalGuid.ToString()));
                        propertyList.Add(new KeyValuePair<String, String>("Terminal", Alarm.terminalName));
                        if (_settings.GetCameraList(e.EventSourceName, Alarm.terminalGuid.ToString()) != null)
                        {
                            var cameraList = _settings.GetCameraList(e.EventSourceName, Alarm.terminalGuid.ToString());

                            for (int i = 0; i < cameraList.Count; i++)
                            {

                                if (i == 0)
                                {
                                    propertyList.Add(new KeyValuePair<String, String>("data_source_id", cameraList[i].CameraId));
                                    propertyList.Add(new KeyValuePair<String, String>("data_source_name", cameraList[i].CameraName));
                                }
                                else
                                {
                                    propertyList.Add(new KeyValuePair<String, String>("data_source_id_" + i.ToString(), cameraList[i].CameraId));
                                    propertyList.Add(new KeyValuePair<String, String>("data_source_name_" + i.ToString(), cameraList[i].CameraName));
                                }

                                if (!string.IsNullOrEmpty(cameraList[i].PresetName))
                                {
                                    CamerasToPreset.Add(cameraList[i]);
                                }
                            }
                        }
                    }
                    if (Alarm.badgeNumber > 0)
                    {
                        propertyList.Add(new KeyValuePair<String, String>("Badge Number", Alarm.badgeNumber.ToString()));
                        // A failed lookup is logged inside GetBadgeDataFromBadge and only leaves
                        // out user_id; the event is still sent.
                        var badgeData = GetBadgeDataFromBadge(e.EventSourceName, Alarm.siteName, Alarm.badgeNumber);
                        if (badgeData != null)
                        {
                            propertyList.Add(new KeyValuePair<String, String>("user_id", badgeData.UserId));
                        }
                    }
                    SendAlarm(e.EventSourceName + "#" + Alarm.RTLDataGuid, Situation, "JCI-P2000 External Device", Alarm.timestampInLocalTime, propertyList);
                }
                else if (e.OriginalMessage.messageType == typeof(RealTimeDataMessage))
                {
                    // Real-time data. The situation is chosen by history type, and records with an
                    // empty RTLDataGuid are ignored.
                    RealTimeDataMessage Alarm = (RealTimeDataMessage)e.OriginalMessage.message;
                    ServerSettings.Situations Situation = GetSituation("Real Time Data", (int)Alarm.historyType);
                    if (Situation == null)
                    {
                        this._logger.LogError("PelcoDriverServiceHelper.EventNotifier: No Situation found for Alarm Type: {0}, Event ID: {1}", "Real Time Data", -1);
                        return;
                    }
                    // An empty RTLDataGuid sends nothing and also skips the UpdateACPState call
                    // below.
                    if (Alarm.RTLDataGuid != Guid.Empty)
                    {
                        List<KeyValuePair<String, String>> propertyList = new List<KeyValuePair<String, String>>
                        {
                            new KeyValuePair<String, String>("Type", Situation.Name),
                            new KeyValuePair<String, String>("History Type", Alarm.historyType.ToString().Replace('_', ' ')),
                            new KeyValuePair<String, String>("Partition", Alarm.partitionName),
                            new KeyValuePair<String, String>("Site", Alarm.siteName),
                            new KeyValuePair<String, String>("Message Details", Alarm.messageText + " - " + Alarm.detailsText),                            
                        };
                        if (Alarm.terminalGuid != Guid.Empty)
                        {
                            if (!string.IsNullOrEmpty(Situation.SystemSituationOverride))
                            {
                                propertyList.Add(new KeyValuePair<String, String>("access_point_id", e.EventSourceName + "#" + Alarm.terminalGuid.ToString()));
                                propertyList.Add(new KeyValuePair<String, String>("access_point_name", Alarm.terminalName));
                            }
                            propertyList.Add(new KeyValuePair<String, String>("device_id", e.EventSourceName + "#" + Alarm.terminalGuid.ToString()));
                            propertyList.Add(new KeyValuePair<String, String>("Terminal", Alarm.terminalName));
                            if (_settings.GetCameraList(e.EventSourceName, Alarm.terminalGuid.ToString()) != null)
                            {
                                var cameraList = _settings.GetCameraList(e.EventSourceName, Alarm.terminalGuid.ToString());

                                for (int i = 0; i < cameraList.Count; i++)
                                {

                                    if (i == 0)
                                    {
                                        propertyList.Add(new KeyValuePair<String, String>("data_source_id", cameraList[i].CameraId));
                                        propertyList.Add(new KeyValuePair<String, String>("data_source_name", cameraList[i].CameraName));
                                    }
                                    else
                                    {
                                        propertyList.Add(new KeyValuePair<String, String>("data_source_id_" + i.ToString(), cameraList[i].CameraId));
                                        propertyList.Add(new KeyValuePair<String, String>("data_source_name_" + i.ToString(), cameraList[i].CameraName));
                                    }

                                    if (!string.IsNullOrEmpty(cameraList[i].PresetName))
                                    {
                                        CamerasToPreset.Add(cameraList[i]);
                                    }
                                }
                            }
                        }
                        if (Alarm.badgeNumber > 0)
                        {
                            propertyList.Add(new KeyValuePair<String, String>("Badge Number", Alarm.badgeNumber.ToString()));
                            var badgeData = GetBadgeDataFromBadge(e.EventSourceName, Alarm.siteName, Alarm.badgeNumber);
                            if(badgeData != null) {
                                propertyList.Add(new KeyValuePair<String, String>("user_id", badgeData.UserId));
                            }
                        }
                        SendAlarm(e.EventSourceName + "#" + Alarm.RTLDataGuid, Situation, "JCI-P2000 External Device", Alarm.timestampInLocalTime, propertyList);

                        // Only real-time data with a known terminal calls UpdateACPState on the
                        // ACS server, and only after the send.
                        if (Alarm.terminalGuid != Guid.Empty)
                        {
                            _acsServer.UpdateACPState(e.EventSourceName, Alarm.terminalGuid);
                        }
                    }
                }
                // Presets are moved once per event, after every send in the branch, and only while
                // the video facade exists. A camera queued twice gets two preset calls.
                if (CamerasToPreset.Count() > 0 && _PelcoSystem != null)
                {
                    foreach (var C in CamerasToPreset)
                    {
                        // Moves each queued camera to its named preset, in the order the cameras
                        // were queued.
                        _PelcoSystem.SendGotoPreset(C.CameraId, C.PresetName);
                    }
                }
            }
        }

        /// <summary>
        /// Picks the situation name, skips disabled situations and passes the alarm to the video
        /// facade. It returns the facade's result, or false when there is no facade, the situation
        /// is disabled or an exception is thrown. Exceptions are logged and not rethrown, so the
        /// caller's later steps still run.
        /// </summary>
        private Boolean SendAlarm(string GeneratorDeviceID, ServerSettings.Situations eventSituation, string SourceDeviceID, DateTime timestampLocal, List<KeyValuePair<String, String>> propertyList)
        {
            try
            {
                if (_PelcoSystem != null)
                {
                    // Default name: 'external/', then PelcoAPIFacade.Company, '/' and the
                    // EventType. For example, EventType 'Area Alarm' gives external/{Company}/Area
                    // Alarm.
                    string DefaultSitutationName = $"external/{PelcoAPIFacade.Company}/{eventSituation.EventType}";
                    string SystemSituationName = String.IsNullOrEmpty(eventSituation.SystemSituationOverride) ? DefaultSitutationName : eventSituation.SystemSituationOverride;
                    // An override is kept only when the properties include access_point_id.
                    // Example: a linked input point alarm with an empty terminalGuid has no
                    // access_point_id, so the default name is used even though the override is
                    // set.
                    if (propertyList != null && !string.IsNullOrEmpty(eventSituation.SystemSituationOverride))   // Check access_point_id
                    {
                        Boolean found = false;
                        foreach(KeyValuePair<String, String> Pair in propertyList)
                        {
                            if(Pair.Key == "access_point_id")
                            {
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            SystemSituationName = DefaultSitutationName;
                        }
                    }

                    // The name is chosen before the enabled check, so the skip message can show
                    // the name that would have been used.
                    if (eventSituation.isEnabled)
                    {                   
                        return _PelcoSystem.SendAlarm(GeneratorDeviceID, SystemSituationName, SourceDeviceID, timestampLocal, propertyList);
                    }
                    else
                    {
                        this._logger.LogDiagnostic("SendAlarm Skipping: {0} at {1} - Situation Disabled", SystemSituationName, timestampLocal.ToString("s"));
                    }
                }
            }
            catch (Exception e)
            {
                // Logged at Info level. The method then returns false.
                this._logger.LogInfo("SendAlarm Exception: {0}", e.ToString());
            }

            return false;
        }

        /// <summary>
        /// Returns a fresh cache entry, or else queries the panel connection whose connection
        /// string matches and caches the result. It returns null for an empty argument, a negative
        /// badge number, no matching connection, no result or a failed query.
        /// </summary>
        private BadgeCache GetBadgeDataFromBadge(string connectionString, string siteName, int badgeNumber)
        {
            // A badge number of 0 passes this check. The callers in the event handler call only
            // with positive numbers.
            if(String.IsNullOrEmpty(connectionString) || String.IsNullOrEmpty(siteName) || badgeNumber < 0)
            {
                return null;
            }
            // Key example: source 'conn1', site 'Main' and badge 1234 give 'conn1#Main#1234'.
            if (this._badgeCache.ContainsKey(connectionString + "#" + siteName + "#" + badgeNumber.ToString()))
            {
                // Entries younger than six hours are reused. Example: an entry cached at 08:00 UTC
                // is served for a lookup at 13:59 UTC, while a lookup at 14:01 queries the panel
                // again. An expired entry is replaced only when the new query succeeds.
                if (this._badgeCache[connectionString + "#" + siteName + "#" + badgeNumber.ToString()].TimestampUTC > DateTime.UtcNow.AddHours(-6))
                {
                    return this._badgeCache[connectionString + "#" + siteName + "#" + badgeNumber.ToString()];
                }
            }

            // Reads _panelManager, so Start must have run. This is the same connection-string
            // match that the acknowledgement callback uses.
            var C = from x in _panelManager.Connections.Values
                    where x.getConnectionString() == connectionString
                    select x;

            if (C != null)
            {
                APIFacade conn = C.FirstOrDefault();
                if (conn != null)
                {
                    try
                    {
                        // The badge number is passed as a string together with the site name.
                        var result = conn.BadgeGetInfoDetailed(badgeNumber.ToString(), siteName);
                        if (result != null)
                        {
                            // UserId has the same source#cardholder guid form as user_id in the
                            // badge branch, so events for one cardholder share that value.
                            BadgeCache badgeCache = new BadgeCache {
                                TimestampUTC = DateTime.UtcNow,
                                CardHolderGuid = result.CardholderGuid,
                                CardHolder = result.CardholderFirstName + " " + result.CardholderLastName,
                                UserId = connectionString + "#" + result.CardholderGuid.ToString()
                            };
                            this._badgeCache[connectionString + "#" + siteName + "#" + badgeNumber.ToString()] = badgeCache;
                            return badgeCache;
                        }
                    }
                    catch(Exception e)
                    {
                        // Errors are logged and the method returns null, so the calling branch
                        // still sends its event without user_id.
                        this._logger.LogError("Unable to get badge data for {0}: {1}", badgeNumber, e.ToString());
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Disposes the panel manager, then the video facade, then the IPC server, and sets each
        /// field to null so that a second Stop disposes nothing twice. It always returns true, even
        /// after an exception.
        /// </summary>
        public bool Stop()
        {
            // A single try covers all three disposals, so an exception in one skips the ones after
            // it. The exception is logged at Info level.
            try
            {
                this._logger.LogInfo("Stopping all services...");
                if (_panelManager != null)
                {
                    this._logger.LogInfo("Stop JCI P2000 Panel Manager");
                    _panelManager.Dispose();
                    _panelManager = null;
                }
                if (_PelcoSystem != null)
                {
                    this._logger.LogInfo("Stop VideoXpert Manager");
                    _PelcoSystem.Dispose();
                    _PelcoSystem = null;
                }
                if(_accessControlIPCServer != null)
                {
                    this._logger.LogInfo("Stop ACS IPC Server");
                    _accessControlIPCServer.Dispose();
                    _accessControlIPCServer = null;
                }
            }
            catch (Exception e)
            {
                this._logger.LogInfo("Stop Exception: {0}", e.ToString());
            }
            (this._logger as LogHelperLog4Net).StopLogging();
            // StopLogging runs before this return and outside the try, so logging ends even after
            // an exception during disposal.
            return true;
        }

    }
}
