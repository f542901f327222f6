/*
 * Wraps one VXSystem connection for an access control integration. It logs in, registers the
 * integration as an access controller device, defines and raises situations, looks up events,
 * cameras and PTZ presets, and keeps the link alive. InitConnection stores the login details and
 * opens the connection. RegisterAccessControlDevice then sets _integrationId, which
 * RegisterSituation3Beeps, InitEventListening and SendAlarm use as the source device, so it must
 * run before them. InitEventListening subscribes the caller's event delegate and starts the
 * keep-alive thread, which rebuilds the connection through Reconnect when Refresh fails. Device
 * changes are serialised on _vxSystemLock, and Dispose stops the loop and releases the connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Talrator.EvraBex.Common.Utilities;
using CPPCli;
using Newtonsoft.Json;
using System.Reflection;

namespace Talrator.EvraBex.Server.PelcoDriver
{
    public class PelcoAPIFacade : IDisposable
    {
        /// <summary>
        /// Marker placed in the Type of every situation RegisterSituation creates.
        /// UnregisterSituations deletes by searching for it, so situations made under a different
        /// value would no longer be matched.
        /// </summary>
        public static string Company = "JCIP2000";

        LogHelper _logger;
        /// <summary>
        /// Becomes true only after a successful login, and false when login or log path setup
        /// fails. Reconnect reads it to decide whether to resubscribe to events.
        /// </summary>
        bool _connectedOK = false;
        public bool ConnectedOK
        {
            get { return _connectedOK; }
            set { _connectedOK = value; }
        }

        /// <summary>
        /// Handed to both connection.SystemEvent and SubscribeToEventsByType in InitEventListening.
        /// The private setter fixes it once the constructor has run.
        /// </summary>
        public VXSystem.EventDelegate SystemEvents { get; private set; }

        /// <summary>
        /// Null before InitConnection, after a failed log path setup or login, and after Dispose.
        /// KeepAlive treats null as a reason to reconnect.
        /// </summary>
        VXSystem connection;

        /// <summary>
        /// The vendor and model pair is stamped on devices that AddAccessControlDevice creates.
        /// DeleteAllAccessControllers and RegisterAccessControlDevice use the pair to tell this
        /// integration's controllers from others.
        /// </summary>
        const string _hardwareVendor = "JCI";
        const string _hardwareModel = "P2000";
        /// <summary>
        /// Created in the constructor but started only by InitEventListening, once a connection and
        /// subscriptions exist.
        /// </summary>
        Thread KeepAliveThread;
        string LogPath = "C:\\";

        /// <summary>
        /// Cleared only by Dispose, which is what ends the KeepAlive loop.
        /// </summary>
        bool StayConnected = true;

        public PelcoAPIFacade(LogHelper logger, VXSystem.EventDelegate eventDelegate, string logFolder)
        {
            _logger = logger;
            SystemEvents = eventDelegate;
            LogPath = logFolder;
            KeepAliveThread = new Thread(KeepAlive);
        }

        /// <summary>
        /// Runs on KeepAliveThread. Each pass sleeps first, so the first check comes five seconds
        /// after start. A null connection, left by an earlier failed login, is retried. Otherwise
        /// Refresh acts as the health check.
        /// </summary>
        public void KeepAlive()
        {
            while (StayConnected)
            {
                try
                {
                    Thread.Sleep(5000);

                    if (connection == null)
                    {
                        Reconnect();
                    }
                    else
                    {
                        // Any result other than Success, including a login that no longer holds,
                        // leads to a full rebuild instead of a retry on the same object.
                        CPPCli.Results.Value refreshResult = connection.Refresh();
                        if (refreshResult != CPPCli.Results.Value.Success)
                        {
                            Reconnect();
                        }
                    }
                }
                catch
                {
                    // On any exception the loop reconnects and goes on, unless Dispose has cleared
                    // StayConnected (its Abort lands here too). A reconnect that throws again is
                    // retried on the next pass.
                    if (StayConnected)
                    {
                        try
                        {
                            Reconnect();
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError("PelcoAPIFacade.KeepAlive: {0}", ex.Message);
                        }
                    }
                }
            }
        }

        private void Reconnect()
        {
            _logger.LogDiagnostic("PelcoAPIFacade.Reconnect -> Restarting Connection.");

            // Disposing and clearing the connection first forces InitConnection to build a new
            // one, instead of returning NotConnected.
            if (connection != null) connection.Dispose();
            connection = null;

            // Uses the parameters stored by the last InitConnection call, so Reconnect needs
            // InitConnection to have run at least once.
            InitConnection(_server, _port, _user, _pass, _useSSL, _licenseKey);
            // The new connection gets the event subscriptions of the old one.
            if (ConnectedOK) InitEventListening();
        }

        /// <summary>
        /// Login details kept for Reconnect. They are overwritten on every InitConnection call,
        /// even one that returns NotConnected without using them.
        /// </summary>
        string _server;
        int _port;
        string _user;
        string _pass;
        bool _useSSL;

        string _licenseKey;

        /// <summary>
        /// Guards reads and changes of the device list. DeleteAllAccessControllers,
        /// AddAccessControlDevice, DeleteAccessControlDevice and RegisterAccessControlDevice take
        /// it. RegisterAccessControlDevice calls AddAccessControlDevice while holding it, which
        /// works because a C# lock can be re-entered by the same thread.
        /// </summary>
        object _vxSystemLock = new object();

        /// <summary>
        /// Builds and logs in a new VXSystem only when none exists. It returns the login result on
        /// success, or the failing SetLogPath or Login code after disposing the half-made
        /// connection. For example, a wrong password returns the Login failure code and leaves
        /// connection null, and KeepAlive then retries every five seconds.
        /// </summary>
        public CPPCli.Results.Value InitConnection(string server, int port, string user, string pass, bool useSSL, string licenseKey)
        {
            _server = server;
            _port = port;
            _user = user;
            _pass = pass;
            _useSSL = useSSL;
            _licenseKey = licenseKey;

            _logger.LogDiagnostic("PelcoAPIFacade.InitConnection");
            if (connection == null)
            {
                connection = new VXSystem(server, port, useSSL, licenseKey);

                // The library's log path is set again for each new VXSystem, before login. If it
                // fails, the login is never attempted.
                CPPCli.Results.Value setLogResult = CPPCli.VxGlobal.SetLogPath(LogPath);
                if (setLogResult == CPPCli.Results.Value.Success)
                {
                    CPPCli.Results.Value loginResult = connection.Login(user, pass);
                    // SuccessRightsChanged is counted as a successful login along with Success.
                    if (loginResult == CPPCli.Results.Value.Success || loginResult == CPPCli.Results.Value.SuccessRightsChanged)
                    {
                        ConnectedOK = true;
                        return loginResult;
                    }
                    else
                    {
                        _logger.LogDiagnostic("PelcoAPIFacade.InitConnection -> Failed to login.");
                        ConnectedOK = false;
                        connection.Dispose();
                        connection = null;
                        return loginResult;
                    }
                }
                else
                {
                    _logger.LogDiagnostic("PelcoAPIFacade.InitConnection -> Failed to setup log path.");
                    ConnectedOK = false;
                    connection.Dispose();
                    connection = null;
                    return setLogResult;
                }
            }

            // Reached only when a connection already exists. That connection is kept as it is,
            // without a new login, and NotConnected is returned.
            return CPPCli.Results.Value.NotConnected;
        }

        /// <summary>
        /// Needs a live connection. Any exception from subscribing is logged, and the keep-alive
        /// thread is still started afterwards.
        /// </summary>
        public void InitEventListening()
        {
            try
            {
                connection.SystemEvent += SystemEvents;
                // Only situations whose SourceDeviceId equals _integrationId are subscribed. Until
                // RegisterAccessControlDevice has set it, _integrationId is empty, so only
                // situations with an empty source id would match.
                var situations = connection.GetSituations().Where(x => x.SourceDeviceId == _integrationId).ToList();
                connection.SubscribeToEventsByType(SystemEvents, situations);
            }
            catch (Exception ex)
            {
                _logger.LogError("InitEventListening. {0}", ex.ToString());
            }

            // The connection is set up: from here the keep-alive loop watches it. After a
            // reconnect the loop is already running.
            if (!KeepAliveThread.IsAlive) KeepAliveThread.Start();

        }

        /// <summary>
        /// Deletes every situation whose Type contains Company. For example, "external/" + Company
        /// + "/X", as built by RegisterSituation, matches. If a delete throws, the loop stops, and
        /// the situations not yet reached are kept.
        /// </summary>
        public void UnregisterSituations()
        {
            try
            {
                List<CPPCli.Situation> situations = connection.GetSituations();
                foreach (CPPCli.Situation situation in situations)
                {
                    if (situation.Type.Contains(PelcoAPIFacade.Company))
                    {
                        connection.DeleteSituation(situation);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning("UnregisterSituations Ex: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Fixed audible settings: sound on, loop delay 10 and play count 3. The source device is
        /// _integrationId, so RegisterAccessControlDevice must have run first.
        /// </summary>
        public bool RegisterSituation3Beeps(string Name, string EventType, ServerSettings.AlarmSeverities Severity, bool IsACKNeeded)
        {
            return RegisterSituation(Name, _integrationId, EventType, Severity, IsACKNeeded, true, 10, 3);
        }

        public bool RegisterSituation(string Name,
            string SourceDeviceID,
            string SituationType,
            ServerSettings.AlarmSeverities Severity,
            bool IsACKNeeded,
            bool UseAudible,
            int AudibleDelay,
            int AudiblePlayCount)
        {
            // Severity is passed as the enum's integer value. AutoAcknowledge is chosen from
            // IsACKNeeded. Type becomes "external/" + Company + "/" + SituationType, which is the
            // prefix SendAlarm checks for and the marker UnregisterSituations searches for.
            CPPCli.NewSituation jciSit = new CPPCli.NewSituation()
            {
                IsAckNeeded = IsACKNeeded,

                AudiblePlayCount = AudiblePlayCount,
                AudibleLoopDelay = AudibleDelay,
                ShouldAudiblyNotify = UseAudible,
                AutoAcknowledge = IsACKNeeded ? -1 : 0,
                ShouldExpandBanner = true,
                ShouldLog = true,
                Name = Name,
                ShouldNotify = true,
                Severity = (int)Severity,
                SourceDeviceId = SourceDeviceID,
                Type = string.Format("external/{0}/{1}", PelcoAPIFacade.Company, SituationType)
            };

            CPPCli.Results.Value result = connection.AddSituation(jciSit);
            if (result != CPPCli.Results.Value.Success)
            {
                _logger.LogWarning("PelcoAPIFacade.RegisterSituation: Name: {0}, SourceDeviceID: {1}, SituationType: {2} - Result: {3}", jciSit.Name, jciSit.SourceDeviceId, jciSit.Type, result.ToString());
            }
            // Any result other than Success gives false, after the warning above.
            return result == CPPCli.Results.Value.Success;
        }

        /// <summary>
        /// Set only by RegisterAccessControlDevice to the registered controller's device Id. It
        /// stays empty until then.
        /// </summary>
        string _integrationId = "";

        //This function is called by a dynamic device to inject an event to the core.  This event then triggers a situation to appear
        //on the monitoring application(s) if the event meets the conditions of a previoulsy defined situation.
        public bool SendAlarm(string GeneratorDeviceID, string SituationType, string SourceDeviceID, System.DateTime timestampLocal, List<KeyValuePair<string, string>> propertyList)
        {
            // Any year before 2000 is replaced by the local time now. The warning logs both
            // values.
            if (timestampLocal.Year < 2000)
            {
                _logger.LogWarning("PelcoAPIFacade.SendAlarm: {0}, {1}, {2}, Detected incorrect time: {3}. Using Local: {4}", GeneratorDeviceID, SituationType, SourceDeviceID, timestampLocal.ToString("s"), System.DateTime.Now.ToString("s"));
                timestampLocal = System.DateTime.Now;
            }

            CPPCli.NewEvent vxEvent = new NewEvent()
            {
                //Generates an event with the given properties. The event is created using the given device ID, situation type, source device ID, and a time.
                GeneratorDeviceId = GeneratorDeviceID,
                SituationType = SituationType,
                SourceDeviceId = SourceDeviceID,
                Time = timestampLocal,
            };
            // Overwrites the SourceDeviceID taken from the arguments. That argument then appears
            // only in the log line below.
            vxEvent.SourceDeviceId = _integrationId;

            //Check properties before Sending the event to VxCore.
            List<KeyValuePair<string, string>> newPropertyList = new List<KeyValuePair<string, string>>();
            Dictionary<string, string> extraProperties = new Dictionary<string, string>();

            // Property routing: keys starting "access_" always pass through as they are. For
            // external situations, keys without any underscore also pass. Everything else is
            // collected for "_data". For example, with situation "external/a/b", "access_card" and
            // "door" are kept, while "door_name" is moved.
            bool isExternalSituation = SituationType.StartsWith("external/");
            foreach (var kvp in propertyList)
            {
                if (kvp.Key.StartsWith("access_"))
                    newPropertyList.Add(kvp);
                else if (isExternalSituation && !kvp.Key.Contains("_"))
                    newPropertyList.Add(kvp);
                else
                    extraProperties[kvp.Key] = kvp.Value;
            }

            // Leftover properties are sent as one JSON object under the key "_data". Because the
            // dictionary indexer is used, a key repeated in propertyList keeps its last value.
            if (extraProperties.Count > 0)
            {
                string outputResult = JsonConvert.SerializeObject(extraProperties);

                KeyValuePair<string, string> jciKVP = new KeyValuePair<string, string>("_data", outputResult);
                newPropertyList.Add(jciKVP);
            }

            // When no properties remain, Properties is left untouched on the event instead of
            // being set to an empty list.
            if (newPropertyList.Count > 0)
            {
                vxEvent.Properties = newPropertyList;
            }

            CPPCli.Results.Value result = connection.InjectEvent(vxEvent);
            _logger.LogDiagnostic("PelcoAPIFacade.InjectEvent: {0}, {1}, {2}, {3}. Result: {4}", GeneratorDeviceID, SituationType, SourceDeviceID, timestampLocal.ToString("s"), result.ToString());
            return result == CPPCli.Results.Value.Success;
        }

        /// <summary>
        /// Searches a ten-minute window centred on alarmDateTime, so an alarm at 10:00 searches
        /// 09:55 to 10:05. It returns the first event whose generator id is connectionString + "#"
        /// + the guid, or null.
        /// </summary>
        public CPPCli.Event GetAlarm(string connectionString, string SituationType, System.DateTime alarmDateTime, System.Guid AlarmGuid)
        {
            var events = connection.SearchEvents(
                SituationType,
                alarmDateTime.AddMinutes(-5),
                alarmDateTime.AddMinutes(5),
                0,
                int.MaxValue
            );

            return events.Where(x => x.GeneratorDeviceId == string.Format("{0}#{1}", connectionString, AlarmGuid)).FirstOrDefault();
        }

        /// <summary>
        /// Same search as GetAlarm, but the generator id has "S_" before the guid. The two methods
        /// therefore never match each other's events.
        /// </summary>
        public CPPCli.Event GetAlarmSecure(string connectionString, string SituationType, System.DateTime alarmDateTime, System.Guid AlarmGuid)
        {
            var events = connection.SearchEvents(
                SituationType,
                alarmDateTime.AddMinutes(-5),
                alarmDateTime.AddMinutes(5),
                0,
                int.MaxValue
            );

            return events.Where(x => x.GeneratorDeviceId == string.Format("{0}#S_{1}", connectionString, AlarmGuid)).FirstOrDefault();
        }


        /// <summary>
        /// Returns null when there is no connection or the call throws, which callers can tell
        /// apart from an empty list.
        /// </summary>
        public List<CPPCli.Device> GetCameras()
        {
            try
            {
                if (connection != null)
                {
                    return connection.GetDevices();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("GetCameras Exception: {0}", ex.ToString());
            }
            return null;
        }

        public List<CPPCli.DataSource> GetDataSources()
        {
            try
            {
                if (connection != null)
                {
                    return connection.GetDataSources();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("GetDataSources Exception: {0}", ex.ToString());
            }
            return null;
        }


        /// <summary>
        /// Looks the id up among data sources, not devices. It returns null when the list is
        /// unavailable or no Id matches.
        /// </summary>
        private CPPCli.DataSource GetCamera(string cameraId)
        {
            CPPCli.DataSource retVal = null;

            var dataSources = GetDataSources();
            if (dataSources != null)
            {
                try
                {
                    retVal = dataSources.Find(x => x.Id == cameraId);
                }
                catch
                {
                    _logger.LogDiagnostic("Camera " + cameraId + " not found");
                }
            }

            return retVal;
        }



        /// <summary>
        /// Returns how many controllers were deleted. Only access controllers whose vendor and
        /// model both match the constants are tried, and failed deletes are logged but not counted.
        /// It returns -1 when there is no connection or any call throws.
        /// </summary>
        public int DeleteAllAccessControllers()
        {
            lock (_vxSystemLock)
            {
                if (connection != null)
                {
                    try
                    {
                        var deviceList = connection.GetDevices().Where(x => x.Type == CPPCli.Device.Types.AccessController).ToList();

                        if (deviceList != null)
                        {
                            int devicesDeleted = 0;
                            foreach (CPPCli.Device device in deviceList)
                            {
                                if (device != null && device.Model == _hardwareModel && device.Vendor == _hardwareVendor)
                                {
                                    Results.Value deleteResult = connection.DeleteDevice(device);
                                    _logger.LogInfo("Delete Device {0} - {1}: {2}", device.Name, device.Ip, deleteResult.ToString());
                                    if (deleteResult == CPPCli.Results.Value.Success)
                                        devicesDeleted++;
                                }
                            }
                            return devicesDeleted;
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("Delete Device Exception: {0}", ex.ToString());
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// The device version is the executing assembly's version. The result is NotConnected when
        /// there is no connection and AddDevice is never called.
        /// </summary>
        private Results.Value AddAccessControlDevice(string deviceName, string ip, int port, CPPCli.Device.Types type = CPPCli.Device.Types.AccessController)
        {
            Results.Value retVal = CPPCli.Results.Value.NotConnected;

            CPPCli.NewDevice device = new CPPCli.NewDevice
            {
                Name = deviceName,
                Vendor = _hardwareVendor,
                Model = _hardwareModel,
                Version = Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                ShouldAutoCommission = true,
                Type = type,
                Port = port,
                Ip = ip
            };

            lock (_vxSystemLock)
            {
                if (connection != null)
                {
                    retVal = connection.AddDevice(device);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Deletes the first access controller at the given IP, whatever its vendor. It does
        /// nothing when none is found, and exceptions are swallowed.
        /// </summary>
        public void DeleteAccessControlDevice(string ip)
        {
            lock (_vxSystemLock)
            {
                if (connection != null)
                {
                    CPPCli.Device device = null;
                    try
                    {
                        List<Device> devices = connection.GetDevices();
                        if (devices != null)
                        {
                            device = devices.Find(x => x.Ip == ip && x.Type == CPPCli.Device.Types.AccessController);
                            if (device != null)
                            {
                                Results.Value deleteResult = connection.DeleteDevice(device);
                                _logger.LogInfo("Delete AccessController Device {0}: {1}", ip, deleteResult.ToString());
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Makes sure exactly one controller of this integration exists at ip and stores its Id in
        /// _integrationId. A matching controller is reused, a foreign controller at that IP is
        /// replaced, and a missing one is added.
        /// </summary>
        public void RegisterAccessControlDevice(string deviceName, string ip, int port)
        {
            lock (_vxSystemLock)
            {
                if (connection != null)
                {
                    CPPCli.Device device = null;
                    try
                    {
                        List<Device> devices = connection.GetDevices();
                        if (devices != null)
                        {
                            device = devices.Find(x => x.Ip == ip && x.Type == CPPCli.Device.Types.AccessController);
                            // A controller at the same IP with another vendor or model is deleted.
                            // Clearing device makes the code below add a fresh one.
                            if (device != null && (device.Vendor != _hardwareVendor || device.Model != _hardwareModel))
                            {
                                Results.Value deleteResult = connection.DeleteDevice(device);
                                _logger.LogInfo("Delete AccessController Device {0}: {1}", ip, deleteResult.ToString());
                                device = null;
                            }
                        }
                    }
                    catch { }

                    // After a successful add, the list is read again, because AddDevice returns
                    // only a result code and the new Id has to come from the device list.
                    if (device == null)
                    {
                        Results.Value deviceAdded = AddAccessControlDevice(deviceName, ip, port, Device.Types.AccessController);
                        if (deviceAdded == CPPCli.Results.Value.Success)
                        {
                            try
                            {
                                List<Device> devices = connection.GetDevices();
                                if (devices != null)
                                {
                                    device = devices.Find(x => x.Ip == ip && x.Type == CPPCli.Device.Types.AccessController);
                                }
                            }
                            catch (Exception ex)
                            {
                                _logger.LogError("Exception in GetDevices: " + ex.Message);
                            }

                            if (device != null)
                            {
                                _integrationId = device.Id;
                                _logger.LogDiagnostic("Integration registered with Vx: " + device.Name + " : " + device.Id);
                            }
                            else
                            {
                                _logger.LogError(" ERROR: unable to retrieve integrationId from core after registration.");
                            }
                        }
                        else
                        {
                            _logger.LogError(" Failed to register Integration with Vx, return from AddDevice: " + deviceAdded.ToString());
                        }
                    }
                    else
                    {
                        // The existing controller is reused. Version, name and port are assigned
                        // on the returned device object only where they differ.
                        _integrationId = device.Id;
                        string thisVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                        if (device.Version != thisVersion)
                        {
                            device.Version = thisVersion;
                        }
                        if (device.Name != deviceName)
                        {
                            device.Name = deviceName;
                        }
                        if (device.Port != port)
                        {
                            device.Port = port;
                        }
                        _logger.LogDiagnostic(" Integration already registered with Vx: " + device.Name + " : " + device.Id);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when the camera, its PTZ controller or the preset read is unavailable, with
        /// the reason logged.
        /// </summary>
        public List<CPPCli.Preset> GetCameraPresets(string cameraId)
        {
            try
            {
                _logger.LogDiagnostic("GetPresets for Camera " + cameraId);
                CPPCli.PtzController PTZ = GetPTZController(cameraId);
                if (PTZ != null)
                {
                    return PTZ.Presets;
                }
                else
                {
                    _logger.LogDiagnostic("No PTZController for camera " + cameraId);
                }
            }
            catch (Exception e)
            {
                _logger.LogDiagnostic("Exception, Unable to get Presets for camera " + cameraId + ", Ex: " + e.ToString());
            }
            return null;
        }

        public bool SendGotoPreset(string cameraId, string presetStr)
        {
            bool retVal = false;
            CPPCli.Results.Value result = CPPCli.Results.Value.Failure;

            try
            {
                _logger.LogDiagnostic("GotoPreset " + presetStr + " Camera " + cameraId);
                CPPCli.PtzController PTZ = GetPTZController(cameraId);
                if (PTZ != null)
                {
                    var presets = PTZ.Presets;
                    // Takes the first preset whose Name is exactly equal, so the match is
                    // case-sensitive. On a miss, every available name is logged to help with the
                    // lookup.
                    CPPCli.Preset preset = presets.Find(x => x.Name == presetStr);
                    if (preset != null)
                    {
                        result = PTZ.TriggerPreset(preset);
                    }
                    else
                    {
                        _logger.LogDiagnostic("Unable to find preset " + presetStr);
                        _logger.LogDiagnostic("Available presets:");
                        foreach (var item in presets)
                        {
                            _logger.LogDiagnostic("   " + item.Name);

                        }
                    }
                }
                else
                {
                    _logger.LogDiagnostic("No PTZController for camera " + cameraId + " Unable to call Preset " + presetStr);
                }
            }
            catch
            {
                _logger.LogDiagnostic("Exception, Unable to call Preset " + presetStr + " on camera " + cameraId);
            }

            // True only when TriggerPreset returned Success. A missing controller, a missing
            // preset or an exception all leave result at Failure.
            if (result == CPPCli.Results.Value.Success)
            {
                retVal = true;
            }
            return retVal;
        }

        /// <summary>
        /// Goes through GetCamera, which reads the data source list, and returns that data source's
        /// PTZController or null.
        /// </summary>
        private CPPCli.PtzController GetPTZController(string cameraId)
        {
            CPPCli.PtzController PTZ = null;

            try
            {
                var Camera = GetCamera(cameraId);
                if (Camera != null)
                {
                    PTZ = Camera.PTZController;
                }
            }
            catch
            {
                _logger.LogDiagnostic("Unable to get PTZController for " + cameraId);
            }

            return PTZ;
        }

        /// <summary>
        /// StayConnected is cleared before Abort so that the loop's catch block does not reconnect.
        /// The connection is disposed after the thread is stopped.
        /// </summary>
        public void Dispose()
        {
            StayConnected = false;
            KeepAliveThread.Abort();

            _logger.LogDiagnostic("PelcoAPIFacade.Dispose");
            if (connection != null)
            {
                connection.Dispose();
            }

            connection = null;
        }
    }
}
