using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Talrator.EvraBex.Common.Utilities
{
    /// <summary>
    /// The driver's settings, kept in ServerConfig.xml beside the service and read with
    /// XmlSerializer.
    /// </summary>
    [Serializable]
    public class ServerSettings
    {
        public enum AlarmSeverities { Critical = 1, High, Medium, Low, Info };

        public String PelcoIP = "127.0.0.1";
        public int PelcoPort = 443;
        public String PelcoUser = "";
        /// <summary>Base64 AES value, see AESEncryption.DecryptBase64.</summary>
        public String PelcoPass = "";
        public bool PelcoUseSSL = false;

        public String ACS_IP = "127.0.0.1";
        public int ACS_Port = 41100;
        public bool ACS_UseSSL = false;

        /// <summary>Seconds after an unlock from VideoXpert until the door is locked again; 0 keeps it unlocked.</summary>
        public int DoorLockDelay = 0;

        public List<JCIP2000SystemSettings> JCIP2000Systems = new List<JCIP2000SystemSettings>();

        public Situations[] SituationsEnabled;

        public List<InputPointAlarmLink> InputPointAlarmLinks = new List<InputPointAlarmLink>();

        public List<PelcoCamera> PelcoCameras = new List<PelcoCamera>();

        public class JCIP2000SystemSettings
        {
            public String JCIP2000IP = "127.0.0.1";
            public int JCIP2000RPCPort = 41023;
            /// <summary>The RMS-XML port the driver listens on for this panel's messages.</summary>
            public int JCIP2000Port = 41016;
            public String JCIP2000User = "";
            /// <summary>Base64 AES value, see AESEncryption.DecryptBase64.</summary>
            public String JCIP2000Password = "";
            /// <summary>1 sends the password as Base64 of its UTF-8 bytes.</summary>
            public int PasswordMode = 0;
            public String TimeZoneID = "UTC";
        }

        public class Situations
        {
            public int ID;
            public String Name;
            public String DeviceName;
            public String EventType;
            public int Severity;
            public bool isACKNeeded;
            public bool isEnabled;
            /// <summary>A VideoXpert situation type used instead of the driver's own.</summary>
            public String SystemSituationOverride;
            public List<Situations> SubSituations;

            public Situations()
            {
            }

            public Situations(int id, String name, String deviceName, String eventType, int severity, bool isACKNeeded, bool isEnabled)
            {
                ID = id;
                Name = name;
                DeviceName = deviceName;
                EventType = eventType;
                Severity = severity;
                this.isACKNeeded = isACKNeeded;
                this.isEnabled = isEnabled;
            }

            /// <summary>
            /// The VideoXpert situation type this situation's alarms are injected under.
            /// </summary>
            [XmlIgnore]
            public String SituationType
            {
                get { return String.IsNullOrEmpty(SystemSituationOverride) ? "external/JCIP2000/" + EventType : SystemSituationOverride; }
            }
        }

        /// <summary>Alarms of this input point's terminal go to the given VideoXpert situation type.</summary>
        public class InputPointAlarmLink
        {
            public String PointGuid;
            public String EventType;
        }

        /// <summary>A camera linked to a terminal of one panel connection ("host:rms port").</summary>
        public class PelcoCamera
        {
            public String ConnectionString;
            public String PointGuid;
            public String CameraId;
            public String CameraName;
            /// <summary>When set, the camera goes to this preset on an alarm of the terminal.</summary>
            public String PresetName;
        }

        /// <summary>
        /// The cameras linked to a terminal, or null when none is.
        /// </summary>
        public List<PelcoCamera> GetCameraList(string connectionString, string pointGuid)
        {
            var cameras = PelcoCameras.Where(x => x.ConnectionString == connectionString && String.Equals(x.PointGuid, pointGuid, StringComparison.OrdinalIgnoreCase)).ToList();
            return cameras.Count > 0 ? cameras : null;
        }

        /// <summary>
        /// A missing or unreadable file is logged and gives the defaults.
        /// </summary>
        public static ServerSettings Load(string filePath, LogHelper logger)
        {
            try
            {
                using (TextReader reader = new StreamReader(filePath))
                {
                    return (ServerSettings)new XmlSerializer(typeof(ServerSettings)).Deserialize(reader);
                }
            }
            catch (Exception e)
            {
                logger.LogError("Unable to load settings from {0}, using defaults: {1}", filePath, e.Message);
            }
            return new ServerSettings();
        }
    }
}
