/*
 * Turns an audit record in P2000Message XML into public fields describing who did what, to which
 * configured item, and when. Two nested enums give the action and item-type codes, each filled by
 * Enum.TryParse from element text that may hold a member name or a number. The base MessageDecode
 * constructor runs first with the same XML and zone id. This constructor then loads its own
 * XmlDocument and reads each element independently. ToString adds only a few of these values to
 * the base text.
 */
using System;
using System.Xml;
using System.Xml.Serialization;


namespace Talrator.EvraBex.Server.SDKDriver
{
    public class AuditMessage : MessageDecode
    {
        public string operatorName;
        public int messageVersion;
        public DateTime auditLocalTime;
        public DateTime auditUTCTimestamp;

        public string username;
        public AuditAction action;
        public AuditItemTypes auditItemType;
        public string actionName;
        public int itemID;
        public string auditItemName;
        public Guid auditGuid;

        /// <summary>
        /// Members without an explicit value take the previous value plus one, so Exec is 0, Logon
        /// 1 and so on up to Demuster at 19; inserting a member shifts every later implicit value
        /// up to the next explicit one.
        /// </summary>
        public enum AuditAction
        {
            Exec = 0,
            Logon,
            Logoff,
            Add,
            Edit,
            Delete,
            Print,
            Download,
            Set,
            Reset,            
            Lock,
            Unlock,
            TimedOverride,
            LockAll,
            UnlockAll,
            Update,
            WriteFlash,
            StartMuster,
            StopMuster,
            Demuster,
            /// <summary>
            /// Pinned to 21, which leaves 20 without a member; StartMusterDrill then becomes 22,
            /// and 23 and 24 stay unused before PrintGroup. A numeric text such as 20 is still
            /// accepted by Enum.TryParse and stored as an undefined value.
            /// </summary>
            ZoneReady = 21,
            StartMusterDrill,

            PrintGroup = 25,
            RemoveBadge = 26,

            ExpandZone = 27,

            EnablePrint = 28,
            DisablePrint = 29,

            /* new audit messages 26apr11 */
            SaveData = 30,
            Pulse = 31,
            Enable = 32,
            Clear = 33,
            Disable = 34,
            Force = 35,
            Calibrate = 36,
            Uncalibrate = 37,
            SetInUse = 38,
            SetAvailable = 39,
            ManualTrigger = 40,
            StoreDefault = 41,
            SecurityLevel = 42,
            LoginInvalid = 43,
            LogonDisabled = 44,
            FDABackup = 45,
            FDAViolation = 46,
            FDAChecksumCalc = 47,
            RedundancyFailover = 48,
            RedundancyOffline = 49,
            RedundancyOnline = 50,
            RedundancyMirron = 51,
            RedundancyMonitor = 52,
            RedundancyAdminstrate = 53,
            RedundancyReboot = 54,
            RedundancyConfigExport = 55,
            RedundancyConfigImport = 56,
            DownloadFirmware = 57,
            VerifyFirmware = 58,
            ApplyFirmware = 59,
            EraseDatabase = 60,
            Reboot = 61,
            ResyncIn = 62,
            ResyncOut = 63,
            ResyncUndefined = 64,
            Suppress = 65,
            EmergencyDisable = 66,

            // Pro-x ONLY
            IntrusionAreaArm = 67,
            IntrusionAreaForcedArm = 68,
            IntrusionAreaDisarm = 69,
            IntrusionZoneBypassOn = 70,
            IntrusionZoneBypassOff = 71,
            IntrusionZoneReset = 72,
            IntrusionzoneResetAck = 73,
            IntrusionAnnunciatorActivate = 74,
            IntrusionAnnunciatorDeactivate = 75,

            Lockout = 76,

            // Fire ONLY
            FireZoneDisable = 77,
            FireZoneEnable = 78,
            FireDetectorDisable = 79,
            FireDetectorEnable = 80,
            FireModuleDisable = 81,
            FireModuleEnable = 82,
            FireModuleActivate = 83,
            FireModuleDeactivate = 84

        }

        /// <summary>
        /// Item kinds start at 1, so the zero that a failed Enum.TryParse stores matches no named
        /// member.
        /// </summary>
        public enum AuditItemTypes
        {
            User = 1,
            Badge,
            BadgeLayout,
            BadgeLayoutFields,
            BadgeEncode,
            IDBadge,
            Cardholder,
            Panel,
            Terminal,
            Partition,
            TerminalGroup,
            AccessGroup,
            Holiday,
            Timezone,
            Input,
            InputGroup,
            PanelHoliday,
            AccessTemplate,
            AlarmResponseText,
            AlarmInstruction,
            Company,
            Output,
            OutputGroup,
            Department,
            PanelTimezone,
            SoftAlarms,
            Site,
            Station,
            RealTimeMap,
            IconImageSet,
            UDFConfiguration,
            Event,
            PanelCardEvent,
            AlarmFilter,
            MessageForwarding,
            /// <summary>
            /// Explicit 37 skips 36, since MessageForwarding falls on 35.
            /// </summary>
            MenuPermissionGroup = 37,
            PanelRelay,
            Report,
            MIS,
            ImageRecallFilter,
            Counter,
            ActionInterlock,
            ExternalIP,
            GuardTourDefinition,
            GuardTourStation,
            Loop,
            Elevator,
            ElevatorFloorMask,
            ElevatorFloorGroup,
            ElevatorFloorName,
            Cabinet,
            CabinetDoorGroup,
            CabinetDoorMask,
            CabinetDoorName,
            /* PRO-wall related entries */
            Area,
            Zone,
            AreaLayout,            
            /* PRO108 related entries */
            Connections,
            CCTVServer,
            CCTVSwitch,
            CCTVTour,
            CCTVAlarm,
            CCTVMacro,
            CCTVAuxSystem,
            CCTVMonitor,
            CCTVSequence,
            CCTVCamera,
            CCTVPreset,
            CCTVPattern,
            CCTVAuxCamera,
            EnableCode,
            P900Flag,
            P900Counter,
            P900Event,
            P900Link,
            P900SysParam,
            AutoBadge,
            AirCrewPin,
            P900SeqFile,
            RemoteServer,
            MessageFilter,
            MessageFilterGroup,
            LocalSite,
            Service,
            Application,
            PanelCardFormat,
            Reason,
            SecurityLevelRange,
            ImportFile,
            ImportConsolidation,
            ImportBadgeFormat,
            ImportTCPIP,
            /* new entries for PRO80 */
            Audit,
            AlarmHistory,
            Alarm,
            GenericText,
            MusterHistory,
            GuardTourHistory,
            Transaction,
            Redundancy,
            DataImportMapping,
            DataImportFields,
            IntercomExchange,
            IntercomStation,
            AVSite,
            AVChannel,
            AVMonitor,
            AVPreset,
            AVInputtoCamera,
            /// <summary>
            /// Counting on from 37, AVInputtoCamera lands on 110, so this pin leaves 111 unused.
            /// </summary>
            EnterpriseSite=112,
            EnterpriseParameters,
            AVDryContact,
            AlarmColors,
            BadgeSetup,
            RequestApprover,
            FASCNCCC,
            BadgePurpose,
            AlarmOptions,
            Intrusion,
            AlarmReceiverDevice,
            AlarmCategory,
            MSEAGraphic,
            OSIFacility,
            /// <summary>
            /// OSIFacility falls on 125, so 126 through 172 have no member; later entries run on
            /// from 173 to MercuryTrigger at 196.
            /// </summary>
            MSEAAdMap=173,
            MSEAPartitionMap,
            MifareEncode,
            WebAccessConfig,
            FireAlarm,
            SoftwareUpdate,
            BadgeReason,
            RequiredFields,
            HoursOnSiteZone,
            HIDFacility,
            KoneIPElevator,
            IntercomInterface, 
            IntegrationComponent,
            AssaAbloy,
            BadgeFormat,
            AssaabloyBadgeformat,
            EnumSet,
            EnumValue,
            DisplayName,
            MercuryInputCalibrationTable,
            MercuryCardFormat,
            MercuryFacility,
            MercuryProcedure,
            MercuryTrigger,
        };

        public AuditMessage(string XML, string TimezoneId) : base(XML, TimezoneId)
        {
            // Assigned before parsing so the record has an identifier even when the XML carries no
            // AuditGuid; a present element overwrites it below.
            auditGuid = Guid.NewGuid();

            // Loads a separate XmlDocument with no XmlResolver, so external entities and DTDs are
            // not fetched; malformed XML throws out of the constructor.
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(XML);
            XmlNode node;

            // The operator name sits under MessageBase while every other audit value is read from
            // MessageDetails; an absent element leaves its field null or 0.
            node = doc.SelectSingleNode("P2000Message/MessageBase/OperatorName");
            if (node != null) operatorName = node.InnerText;
            node = doc.SelectSingleNode("P2000Message/MessageDetails/MessageVersion");
            if (node != null) int.TryParse(node.InnerText, out messageVersion);
            node = doc.SelectSingleNode("P2000Message/MessageDetails/LocalTimestamp");
            if (node != null)
            {
                // If the text cannot be parsed, TryParse stores DateTime.MinValue and that value
                // still goes through the conversion below.
                DateTime.TryParse(node.InnerText, out auditLocalTime);
                // The parsed wall-clock value is handed with the message's zone id to the base
                // class's ToUTC, and the result is turned into this machine's local time by
                // ToLocalTime.
                auditLocalTime = ToUTC(auditLocalTime, TimezoneId).ToLocalTime();
            };
            node = doc.SelectSingleNode("P2000Message/MessageDetails/UTCTimestamp");
            // Stored as DateTime.TryParse returns it, with no zone conversion in this code; a
            // failed parse gives DateTime.MinValue.
            if (node != null) DateTime.TryParse(node.InnerText, out auditUTCTimestamp);

            node = doc.SelectSingleNode("P2000Message/MessageDetails/Username");
            if (node != null) username = node.InnerText;
            node = doc.SelectSingleNode("P2000Message/MessageDetails/Action");
            // Enum.TryParse here is case-sensitive and takes a member name such as Logon or its
            // number such as 1; anything else leaves Exec, the 0 member.
            if (node != null) Enum.TryParse(node.InnerText, out action);
            node = doc.SelectSingleNode("P2000Message/MessageDetails/ItemType");
            if (node != null) Enum.TryParse(node.InnerText, out auditItemType);
            node = doc.SelectSingleNode("P2000Message/MessageDetails/ActionName");
            if (node != null) actionName = node.InnerText;
            node = doc.SelectSingleNode("P2000Message/MessageDetails/ItemID");
            if (node != null) int.TryParse(node.InnerText, out itemID);
            node = doc.SelectSingleNode("P2000Message/MessageDetails/ItemName");
            if (node != null) auditItemName = node.InnerText;
            node = doc.SelectSingleNode("P2000Message/MessageDetails/AuditGuid");
            // Unlike the TryParse calls above, the Guid constructor throws FormatException on text
            // that is not a Guid, including an empty element, so one bad value aborts the whole
            // message.
            if(node != null) auditGuid = new Guid(node.InnerText);
        }

        public override string ToString()
        {
            // Only action, actionName and auditGuid are appended; the other parsed fields do not
            // appear in the text.
            String s = base.ToString();
            s += ("AuditMessage:\n");
            s += (String.Format("  action: {0}\n", action));
            s += (String.Format("  actionName: {0}\n", actionName));
            s += (String.Format("  auditGuid: {0}\n", auditGuid));
            return s;
        }
    }
}
