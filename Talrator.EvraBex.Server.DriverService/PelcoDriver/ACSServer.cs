/*
 * Exposes the access-control panel connections held by the panel manager through an access-control
 * server interface: doors become access points, alarms and card holders are listed and changed,
 * card-holder photos are served, and two fixed alarm icons are offered. Doors, alarms and users
 * get Ids of the form "connectionString#guid", and alarm Ids may carry an "S_" prefix before the
 * guid. Any method that acts on one item splits its Id at '#' and picks the connection whose
 * connection string equals the first part. Access points come from a cache that a background
 * thread rebuilds and UpdateACPState patches, both under a lock on the cache dictionary. Unlocking
 * a door can schedule a relock after DoorLockDelay seconds, and photos are shrunk to fit 320x240,
 * stored as JPEG and cached for 60 minutes.
 */
using Talrator.EvraBex.Common.Utilities;
using Talrator.EvraBex.Server.DriverService;
using Talrator.EvraBex.Server.SDKDriver;
using static Talrator.EvraBex.Server.SDKDriver.JCIP2000Commands;
using Pelco.AccessControlIPC.ACSTypes;
using Pelco.AccessControlIPC.Interfaces;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static Talrator.EvraBex.Server.SDKDriver.JCIP2000Commands.Alarm;
using static Talrator.EvraBex.Server.SDKDriver.JCIP2000Commands.Door.DoorStatus;

namespace Talrator.EvraBex.Server.PelcoDriver
{
    /// <summary>
    /// Holds no panel connections of its own; every query goes to the panel manager's Connections
    /// on the helper passed in, so results track whatever connections exist at the time of the
    /// call.
    /// </summary>
    class ACSServer : IACSServer
    {
        private LogHelper _logger;
        private PelcoDriverServiceHelper pelcoDriverServiceHelper;
        private List<ACSIcon> iconList;
        private ServerSettings _serverSettings;

        /// <summary>
        /// GetAccessPointList starts a new rebuild thread only when none has been created yet or
        /// the last one has finished.
        /// </summary>
        private Thread _getACPListThread;

        /// <summary>
        /// Keyed by the composite "connectionString#guid" Id. GetAccessPointList reads it,
        /// GetAccessPointListProcess rebuilds it and UpdateACPState patches it, each inside a lock
        /// on this dictionary.
        /// </summary>
        private Dictionary<string, ACSAccessPoint> _accessPointListCache = new Dictionary<string, ACSAccessPoint>();

        /// <summary>
        /// Keyed by the exact image Id passed to GetUserImage; each entry holds JPEG bytes and the
        /// time they were stored.
        /// </summary>
        private Dictionary<string, UserImageCacheItem> _userImageCache = new Dictionary<string, UserImageCacheItem>();

        public ACSServer(PelcoDriverServiceHelper pelcoDriverServiceHelper, ServerSettings serverSettings, LogHelper logger)
        {
            //Set Pelco Driver Service Object

            this.pelcoDriverServiceHelper = pelcoDriverServiceHelper;
            _logger = logger;
            _serverSettings = serverSettings;

            //Setup icons
            iconList = new List<ACSIcon>();

            // Image.FromFile resolves these paths against the process working directory and throws
            // if a file is missing, so construction fails without both icon files.
            Image img;
            //On Light
            img = Image.FromFile(@"Resources/alarmON.jpg");
            using (MemoryStream ms = new MemoryStream())
            {
                // RawFormat writes the bytes back in the file's own encoding, so each icon keeps
                // its source format.
                img.Save(ms, img.RawFormat);
                // State is the enum name as a string, so the icon pairs with alarms by the name of
                // their ACSAlarmState value.
                iconList.Add(new ACSIcon() { Id = "AlarmOn", State = ACSAlarmState.Yes.ToString(), IconImage = ms.ToArray() });
            }
            // Disposing the Image releases the file handle that FromFile keeps open; the icon
            // bytes were already copied into the list.
            img.Dispose();

            //Off Light
            img = Image.FromFile(@"Resources/alarmOFF.jpg");
            using (MemoryStream ms = new MemoryStream())
            {
                img.Save(ms, img.RawFormat);
                iconList.Add(new ACSIcon() { Id = "AlarmOff", State = ACSAlarmState.No.ToString(), IconImage = ms.ToArray() });
            }
            img.Dispose();
        }

        /// <summary>
        /// Accepts either "conn#guid" or "conn#S_guid"; "S_" is removed before the guid is parsed.
        /// A guid part that is not a valid Guid makes new Guid throw, and this method does not
        /// catch that.
        /// </summary>
        public bool AckAlarm(string alarmId)
        {
            _logger.LogDiagnostic("ACSServer.AckAlarm({0})", alarmId);

            //Loop through available connections for matching tag
            string[] IdSplit = alarmId.Split('#');
            // An Id with no '#' splits into one part and falls through to the warning; only the
            // first two parts are used.
            if (IdSplit.Length > 1)
            {
                // Searches the connections by their connection string rather than by dictionary
                // key; the first match wins.
                APIFacade connection = pelcoDriverServiceHelper._panelManager.Connections.Values
                            .Where(x => x.getConnectionString() == IdSplit[0])
                            .FirstOrDefault();
                if (connection != null)
                {
                    return connection.AlarmUpdate(new Guid(IdSplit[1].Replace("S_", "")), AlarmStates.Ack, "by Pelco VideoXpert Integration driver via ACV");
                }
            }

            _logger.LogWarning("ACSServer.AckAlarm({0}) - ID not found", alarmId);
            return false;
        }

        /// <summary>
        /// Returns at once with whatever the cache holds, without waiting for the rebuild it may
        /// start. The very first call can therefore return an empty list, and later calls see the
        /// results of earlier rebuilds.
        /// </summary>
        public List<ACSAccessPoint> GetAccessPointList()
        {
            _logger.LogDiagnostic("ACSServer.GetAccessPointList()");
            if (_getACPListThread == null || !_getACPListThread.IsAlive)
            {
                _getACPListThread = new Thread(GetAccessPointListProcess);
                _getACPListThread.Start();
            }

            lock (_accessPointListCache)
            {
                // ToList builds a new list inside the lock, so the caller can enumerate it while a
                // rebuild changes the dictionary.
                return _accessPointListCache.Values.ToList();
            }
        }

        /// <summary>
        /// The requested status is never sent to a panel; the call only logs and returns false, in
        /// line with GetSystem reporting SupportsSetStatus = false.
        /// </summary>
        public bool SetSystemStatus(ACSSystemStatus status)
        {
            //Not supported
            _logger.LogWarning("ACSServer.SetAccessPointState({0}) - Not implemented..!", status.ToString());
            return false;
        }


        /// <summary>
        /// Refreshes the status of a single door already in the cache; it never adds an entry. Any
        /// exception is logged and swallowed.
        /// </summary>
        public void UpdateACPState(string connectionString, Guid terminalGuid)
        {
            try
            {
                _logger.LogDiagnostic("ACSServer.UpdateACPState({0}, {1})", connectionString, terminalGuid.ToString());

                if (!string.IsNullOrEmpty(connectionString) && pelcoDriverServiceHelper._panelManager.Connections.ContainsKey(connectionString))
                {
                    var status = pelcoDriverServiceHelper._panelManager.Connections[connectionString].DoorGetStatus(terminalGuid);

                    // A null result or Unknown leaves the cached status as it was, whereas a full
                    // rebuild maps Unknown to FAULT.
                    if (status != null && status.Status != DoorStatusCodes.Unknown)
                    {
                        // Builds the same Id format the rebuild uses, so it matches keys of the
                        // form "conn#guid".
                        string Id = string.Format("{0}#{1}", connectionString, terminalGuid.ToString());

                        lock (_accessPointListCache)
                        {
                            if (_accessPointListCache.ContainsKey(Id))
                            {
                                // Changes the Status of the existing cached object in place, so a
                                // list returned earlier by GetAccessPointList that holds this same
                                // object also shows the new status.
                                _accessPointListCache[Id].Status = ACSStatusFromACS(status.Status);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("ACSServer.UpdateACPState(), Exception: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// More than one panel code maps to the same state: Unlocked and Lockout both show as
        /// UNLOCKED, and Locked shows as LOCKED. Any code not listed here shows as FAULT.
        /// </summary>
        private ACSAccessPointStatus ACSStatusFromACS(Door.DoorStatus.DoorStatusCodes status)
        {
            switch (status)
            {
                case Door.DoorStatus.DoorStatusCodes.Locked:
                    return ACSAccessPointStatus.LOCKED;
                case Door.DoorStatus.DoorStatusCodes.Unknown:
                    return ACSAccessPointStatus.FAULT;
                case Door.DoorStatus.DoorStatusCodes.Unlocked:
                    return ACSAccessPointStatus.UNLOCKED;
                case Door.DoorStatus.DoorStatusCodes.Lockout:
                    return ACSAccessPointStatus.UNLOCKED;
                default:
                    return ACSAccessPointStatus.FAULT;
            }
        }

        /// <summary>
        /// removeList starts with every cached key, and each door found removes its Id from it;
        /// whatever remains is deleted at the end. Example: the cache holds A#1 and A#2 and the
        /// panel now reports only A#1, so A#2 is removed. If any call throws, entries already
        /// replaced stay, the removal step is skipped, and stale doors remain until a later run
        /// completes.
        /// </summary>
        public void GetAccessPointListProcess()
        {
            try
            {
                _logger.LogDiagnostic("ACSServer.GetAccessPointListProcess()");
                List<string> removeList = _accessPointListCache.Keys.ToList();

                //Loop through available connections for available devices
                foreach (var connection in pelcoDriverServiceHelper._panelManager.Connections.Values)
                {
                    foreach (var partition in connection.PartitionGetList())
                    {
                        foreach (var accesspoint in connection.TerminalGetList(partition.PartitionGuid))
                        {
                            //Get status
                            Door.DoorStatus status = connection.DoorGetStatus(accesspoint.ItemGuid);
                            // The status is read without taking the lock, and the lock is taken
                            // only to write the entry.
                            ACSAccessPointStatus state = ACSStatusFromACS(status.Status);
                            _logger.LogDiagnostic("ACSServer.GetAccessPointList() {0} - {1} ({2})", accesspoint.ItemName, state.ToString(), status.Status.ToString());

                            //Add to list
                            lock (_accessPointListCache)
                            {
                                string Id = string.Format("{0}#{1}", connection.getConnectionString(), accesspoint.ItemGuid.ToString());
                                removeList.Remove(Id);

                                // Each found door gets a fresh object, which replaces the existing
                                // one under the same key.
                                _accessPointListCache[Id] = new ACSAccessPoint() { 
                                    Name = accesspoint.ItemName, 
                                    Id = Id,
                                    DeviceType = AccessPointDevice.DOOR,
                                    Status = state,
                                    AssociatedCameras = AssociatedCameras(connection.getConnectionString(), accesspoint.ItemGuid.ToString())
                                };
                            }
                        }
                    }
                }

                lock (_accessPointListCache)
                {
                    foreach (string removeItem in removeList)
                    {
                        _accessPointListCache.Remove(removeItem);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("ACSServer.GetAccessPointListProcess(), Exception: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Returns only camera Ids, and returns an empty list rather than null when the settings
        /// have no cameras for this door.
        /// </summary>
        private List<string> AssociatedCameras(string connectionString, string accessPointId)
        {
            List<string> list = new List<string>();
            var cameras = _serverSettings.GetCameraList(connectionString, accessPointId);

            if (cameras != null)
            {
                foreach (var camera in cameras)
                {
                    list.Add(camera.CameraId);
                }
            }

            return list;
        }

        /// <summary>
        /// Looks through the partitions in order and returns the first alarm whose guid matches; it
        /// returns null if the connection or the alarm is not found.
        /// </summary>
        public ACSAlarm GetAlarm(string Id)
        {
            _logger.LogDiagnostic("ACSServer.GetAlarm()");

            string[] IdSplit = Id.Split('#');
            if (IdSplit.Length > 1)
            {
                APIFacade connection = pelcoDriverServiceHelper._panelManager.Connections.Values
                            .Where(x => x.getConnectionString() == IdSplit[0])
                            .FirstOrDefault();
                if (connection != null)
                {
                    //Get Alarm using GUID
                    foreach (var partition in connection.PartitionGetList())
                    {
                        // Keeps the caller's "S_" marker so the returned Id matches the one asked
                        // for. Example: "panelA#S_<guid>" is looked up as "<guid>" and returned as
                        // "panelA#S_<guid>".
                        string alarmPrefix = IdSplit[1].Contains("S_") ? "S_" : "";

                        // Compares against Guid.ToString(), which gives lowercase hyphenated text,
                        // so a guid written in another case or format does not match.
                        Alarm alarm = (from x in connection.AlarmGetList(partition.PartitionGuid) where x.ItemGuid.ToString() == IdSplit[1].Replace("S_", "") select x).FirstOrDefault();
                        if (alarm != null)
                        {
                            // Controllable follows IsAlarmAckRequired, so alarms that need no
                            // acknowledgement are reported as not controllable.
                            ACSAlarm ACSalarm = new ACSAlarm() { Id = string.Format("{0}#{1}{2}", connection.getConnectionString(), alarmPrefix, alarm.ItemGuid.ToString()), Name = alarm.ItemName, Type = AlarmType.ALARM, Controllable = alarm.IsAlarmAckRequired };

                            //State Mapping
                            switch (alarm.AlarmState)
                            {
                                // Only Ack maps to No. Every other alarm state,
                                // including Responding, shows as Yes, which is an active
                                // alarm.
                                case AlarmStates.Ack:
                                    ACSalarm.State = ACSAlarmState.No;
                                    break;
                                case AlarmStates.Pending:
                                    ACSalarm.State = ACSAlarmState.Yes;
                                    break;
                                case AlarmStates.Responding:
                                    ACSalarm.State = ACSAlarmState.Yes;
                                    break;
                                default:
                                    ACSalarm.State = ACSAlarmState.Yes;
                                    break;
                            }

                            return ACSalarm;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Lists every alarm in every partition of every connection. The Ids carry no "S_" prefix,
        /// and the state mapping is the same as in GetAlarm.
        /// </summary>
        public List<ACSAlarm> GetAlarmList()
        {
            _logger.LogDiagnostic("ACSServer.GetAlarmList()");
            List<ACSAlarm> list = new List<ACSAlarm>();

            //Loop through available connections for available devices
            foreach (var connection in pelcoDriverServiceHelper._panelManager.Connections.Values)
            {
                foreach (var partition in connection.PartitionGetList())
                {
                    foreach (var alarm in connection.AlarmGetList(partition.PartitionGuid))
                    {
                        //Add to list
                        ACSAlarm ACSalarm = new ACSAlarm() { Id = string.Format("{0}#{1}", connection.getConnectionString(), alarm.ItemGuid.ToString()), Name = alarm.ItemName, Type = AlarmType.ALARM, Controllable = alarm.IsAlarmAckRequired };

                        //State Mapping
                        switch (alarm.AlarmState)
                        {
                            case AlarmStates.Ack:
                                ACSalarm.State = ACSAlarmState.No;
                                break;
                            case AlarmStates.Pending:
                                ACSalarm.State = ACSAlarmState.Yes;
                                break;
                            case AlarmStates.Responding:
                                ACSalarm.State = ACSAlarmState.Yes;
                                break;
                            default:
                                ACSalarm.State = ACSAlarmState.Yes;
                                break;
                        }

                        list.Add(ACSalarm);
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Only "AlarmOn" and "AlarmOff" exist, and any other Id returns null.
        /// </summary>
        public ACSIcon GetIcon(string Id)
        {
            return iconList.
                Where(x => x.Id == Id).
                FirstOrDefault();
        }

        /// <summary>
        /// Returns the internal list itself, so a caller that changes it also changes what GetIcon
        /// finds.
        /// </summary>
        public List<ACSIcon> GetIconList()
        {
            return iconList;
        }

        /// <summary>
        /// Fixed values built without asking any panel; Status is always Normal.
        /// </summary>
        public ACSSystem GetSystem()
        {
            //Create new ACSSystem object
            return new ACSSystem() { Manufacturer = "JCIP2000", ProductName = "P2000", Description = "JCI P2000 Card Key system.", Status = ACSSystemStatus.Normal, SupportsSetStatus = false };
        }

        /// <summary>
        /// Builds the whole user list across all connections and partitions on every call, then
        /// returns the first user with a matching Id, or null.
        /// </summary>
        public ACSUser GetUser(string Id)
        {
            return GetUserList().
                Where(x => x.Id == Id).
                FirstOrDefault();
        }

        /// <summary>
        /// Names are "First Last"; a null part formats as empty text, which leaves a leading or
        /// trailing space.
        /// </summary>
        public List<ACSUser> GetUserList()
        {
            _logger.LogDiagnostic("ACSServer.GetUserList()");
            List<ACSUser> list = new List<ACSUser>();

            //Loop through available connections for available devices
            foreach (var connection in pelcoDriverServiceHelper._panelManager.Connections.Values)
            {
                foreach (var partition in connection.PartitionGetList())
                {
                    foreach (var user in connection.GetCardHolders(partition.PartitionGuid))
                    {
                        ACSUser ACSuser = new ACSUser()
                        {
                            Id = string.Format("{0}#{1}", connection.getConnectionString(), user.CardHolderGuid.ToString()),
                            Name = string.Format("{0} {1}", user.CardHolderFirstName, user.CardHolderLastName)
                        };

                        list.Add(ACSuser);
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// LOCKED and UNLOCKED return the panel's result directly. Any other status falls through
        /// with ret still false, so it logs a command failure and returns false. The guid part is
        /// parsed as given, with no "S_" removal.
        /// </summary>
        public bool SetAccessPointState(ACSAccessPoint condition)
        {
            _logger.LogDiagnostic("ACSServer.SetAccessPointState({0}, {1})", condition.Id, condition.Status.ToString());

            //Loop through available connections for matching tag
            string[] IdSplit = condition.Id.Split('#');
            if (IdSplit.Length > 1)
            {
                APIFacade connection = pelcoDriverServiceHelper._panelManager.Connections.Values
                            .Where(x => x.getConnectionString() == IdSplit[0])
                            .FirstOrDefault();
                if (connection != null)
                {
                    bool ret = false;
                    switch (condition.Status)
                    {
                        case ACSAccessPointStatus.LOCKED:
                            return connection.DoorLock(new Guid(IdSplit[1]));
                        case ACSAccessPointStatus.UNLOCKED:
                            bool result = connection.DoorUnlock(new Guid(IdSplit[1]));
                            // The relock is scheduled only when the unlock succeeded and a
                            // positive delay is set. Example: with DoorLockDelay = 5 the door is
                            // locked again about 5 seconds later.
                            if (_serverSettings.DoorLockDelay > 0 && result)
                            {
                                // Not awaited, so the caller gets the unlock result immediately
                                // and never learns whether the relock worked.
                                Task.Run(() =>
                                {
                                    LockDoor(connection, new Guid(IdSplit[1]));
                                });
                            }
                            return result;
                        default:
                            break;
                    }

                    if (ret)
                    {
                        _logger.LogDiagnostic("ACSServer.SetAccessPointState() - Success");
                        return true;
                    }
                    else
                    {
                        _logger.LogWarning("ACSServer.SetAccessPointState() - Command Failed");
                        return false;
                    }
                }
            }

            _logger.LogWarning("ACSServer.SetAccessPointState() - Failed");
            return false;
        }


        /// <summary>
        /// DoorLockDelay is in seconds and is converted to milliseconds for the delay. A failed or
        /// throwing DoorLock is only logged, because nothing waits on this method.
        /// </summary>
        private async void LockDoor(APIFacade conn, Guid guid)
        {
            await Task.Delay(_serverSettings.DoorLockDelay * 1000);

            try
            {
                if (!conn.DoorLock(guid))
                {
                    _logger.LogDiagnostic(string.Format("ACSServer.LockDoor(). Failed to lock door {0}", guid));
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(string.Format("ACSServer.LockDoor(APIFacade conn, Guid guid), Exception: {0}", ex));
            }
        }

        /// <summary>
        /// No sends Ack and Yes sends Responding, both with "S_" removed from the guid. Any other
        /// state, or an Id that does not resolve to a connection, returns false.
        /// </summary>
        public bool SetAlarmState(string alarmId, ACSAlarmState state)
        {
            _logger.LogDiagnostic("ACSServer.SetAlarmState({0}, {1})", alarmId, state.ToString());

            //Loop through available connections for matching tag
            string[] IdSplit = alarmId.Split('#');
            if (IdSplit.Length > 1)
            {
                APIFacade connection = pelcoDriverServiceHelper._panelManager.Connections.Values
                            .Where(x => x.getConnectionString() == IdSplit[0])
                            .FirstOrDefault();
                if (connection != null)
                {
                    switch (state)
                    {
                        // No sets Ack and Yes sets Responding. GetAlarm reads
                        // Responding back as Yes, so the state set here matches the state
                        // read back.
                        case ACSAlarmState.No:
                            return connection.AlarmUpdate(new Guid(IdSplit[1].Replace("S_", "")), AlarmStates.Ack, "by Pelco VideoXpert Integration driver via ACV");
                        case ACSAlarmState.Yes:
                            return connection.AlarmUpdate(new Guid(IdSplit[1].Replace("S_", "")), AlarmStates.Responding, "by Pelco VideoXpert Integration driver via ACV");
                        default:
                            break;
                    }
                }
            }

            _logger.LogWarning("ACSServer.SetAlarmState() - Failed");
            return false;
        }


        /// <summary>
        /// Fetches from the panel only when the Id is not cached or its entry is older than 60
        /// minutes, and otherwise serves the cached bytes. If a refresh cannot find a connection,
        /// the stale entry is still returned. If anything throws, the method returns null even when
        /// a cached copy exists.
        /// </summary>
        byte[] IACSServer.GetUserImage(string imageId)
        {
            try
            {
                if (!_userImageCache.ContainsKey(imageId) || _userImageCache[imageId].NeedCacheUpdate())
                {
                    //Loop through available connections for matching tag
                    string[] IdSplit = imageId.Split('#');
                    if (IdSplit.Length > 1)
                    {
                        APIFacade connection = pelcoDriverServiceHelper._panelManager.Connections.Values
                                    .Where(x => x.getConnectionString() == IdSplit[0])
                                    .FirstOrDefault();
                        if (connection != null)
                        {
                            Image img = connection.GetCardHolderImage(new Guid(IdSplit[1].Replace("S_", "")));

                            // Scales the image down to fit in 320x240 and keeps its aspect ratio;
                            // smaller images keep their size but are still re-encoded as JPEG.
                            if (img.Width > 320 || img.Height > 240)
                            {
                                float aspectRatio = (float)img.Width / img.Height;
                                float x = 320f;
                                float y = 240f;

                                // A ratio wider than 4:3 is limited by width and anything else by
                                // height. Example: 640x360 has a ratio of 1.78, which gives
                                // 320x180; 300x400 has a ratio of 0.75, which gives 180x240.
                                if (aspectRatio > (4f / 3f))
                                {
                                    y = (320f / aspectRatio);
                                }
                                else
                                {
                                    x = (240f * aspectRatio);
                                }

                                Image original = img;
                                // The casts to int truncate, so 1000x333 gives a height of 106.56,
                                // which becomes 106.
                                img = ResizeImage(img, (int)x, (int)y);
                                // ResizeImage draws into a new bitmap, so the full-size original
                                // can be disposed once it has been drawn.
                                original.Dispose();
                            }

                            //Add to cache
                            using (MemoryStream ms = new MemoryStream())
                            {
                                img.Save(ms, ImageFormat.Jpeg);
                                _userImageCache[imageId] = new UserImageCacheItem(ms.ToArray());
                            }
                            img.Dispose();
                        }
                    }
                }

                //Return from cache
                if (_userImageCache.ContainsKey(imageId))
                {
                    return _userImageCache[imageId].ImageData;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("ACSServer.GetUserImage(), Exception: {0}", ex.ToString());
            }

            return null;
        }

        /// <summary>
        /// Draws the whole source image into a new bitmap with the source's pixel format and DPI.
        /// </summary>
        private static Bitmap ResizeImage(Image image, int width, int height)
        {
            var destRect = new Rectangle(0, 0, width, height);
            var destImage = new Bitmap(width, height, image.PixelFormat);

            destImage.SetResolution(image.HorizontalResolution, image.VerticalResolution);

            using (var graphics = Graphics.FromImage(destImage))
            {
                // SourceCopy writes the pixels instead of blending them with the blank target.
                graphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

                using (var wrapMode = new ImageAttributes())
                {
                    // TileFlipXY mirrors the edge pixels for sampling beyond the border, which
                    // keeps the bicubic filter from pulling in dark fringes along the edges.
                    wrapMode.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);
                    graphics.DrawImage(image, destRect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, wrapMode);
                }
            }

            return destImage;
        }


        /// <summary>
        /// Pairs the cached JPEG bytes with the UTC time they were stored, which NeedCacheUpdate
        /// uses to expire them.
        /// </summary>
        private class UserImageCacheItem
        {
            public byte[] ImageData { get; set; }
            public DateTime CacheTimeUTC { get; set; }

            public UserImageCacheItem()
            {
                ImageData = null;
                // DateTime.MinValue makes an entry built this way count as expired at once.
                CacheTimeUTC = DateTime.MinValue;
            }

            public UserImageCacheItem(byte[] image)
            {
                ImageData = image;
                CacheTimeUTC = DateTime.UtcNow;
            }

            public bool NeedCacheUpdate()
            {
                // The check is strictly greater than 60 minutes, so an entry is served for a full
                // hour after it was stored.
                return (DateTime.UtcNow - CacheTimeUTC).TotalMinutes > 60;
            }
        }
    }

}
