/*
 * Turns the XML text of panel messages into typed records through a chain of classes: BaseMessage
 * reads the MessageBase section, MessageDecode adds the MessageDecode section, AlarmMessage adds
 * alarm fields, and AreaAlarm and AVBehaviorAlarm add their nested details. Each constructor runs
 * its base constructor first, then loads the same string into its own XmlDocument and reads its
 * fields by absolute XPath, so the levels share no parse state. Numbers, enums and dates are read
 * with TryParse-style calls, so bad or missing values leave defaults, while malformed XML or a
 * malformed Guid throws. Panel-local times go through the static ToUTC helper and then
 * ToLocalTime, so they end up in the server's local time. Each ToString calls its base version and
 * appends its own labelled section, building one multi-line dump per message.
 */
using System;
using System.Xml;

namespace Talrator.EvraBex.Server.SDKDriver
{
    /// <summary>
    /// Parses the MessageBase section shared by all panel messages. Each subclass parses the same
    /// XML again for its own section.
    /// </summary>
    public class BaseMessage
    {
        /// <summary>
        /// Enum.TryParse accepts either a member name, matched case-sensitively, or any decimal
        /// number. The text "5" therefore parses to an unnamed value that ToString prints as 5. A
        /// missing element leaves 0, which has no member either.
        /// </summary>
        public enum MessageType
        {
            /// <summary>
            /// These numbers must match the MessageType values the panel sends, because parsing
            /// maps the numeric text straight onto them.
            /// </summary>
            AlarmMessage = 3,
            /// <summary>
            /// The panel must send these as decimal text, for example "28673", because that is the
            /// form the numeric parse reads.
            /// </summary>
            RealTimeDataMessage = 28673,
            AuditMessage = 28675,
        }

        /// <summary>
        /// These codes are fixed by the panel protocol and mix hex and decimal literals. Change a
        /// value only to match the panel.
        /// </summary>
        public enum HistoryTypes
        {
            Reader_Up = 0x1,
            Reader_Down = 0x5,
            Code_Image_Download_Success = 0x8,
            Code_Image_Download_Fail = 0x9,
            System_Facility_Code_Error = 0xa,
            System_Event_Activated = 0xb,
            System_Event_Deactivated = 0xc,
            Unlock_All_Doors = 0xf,
            Lock_All_Doors = 0x10,
            /// <summary>
            /// These decimal entries fit the hex run around them: 17, 18 and 19 are 0x11, 0x12 and
            /// 0x13, so the codes from 0xf to 0x16 have no gap.
            /// </summary>
            Output_Set = 17,
            Output_Reset = 18,
            Reader_Locked = 19,
            Reader_Unlocked = 0x14,
            Reader_Held_Open = 0x15,
            Reader_Forced_Open = 0x16,
            Reader_Valid_And_Unauthorized = 0x17,
            /// <summary>
            /// Codes 0x21 through 0x32 form an unbroken run. The decimal entries 40 and 50 below
            /// are 0x28 and 0x32.
            /// </summary>
            Invalid_Card = 0x21,
            Anti_Passback_On = 0x22,
            Invalid_Reader = 0x23,
            Invalid_InX_Status = 0x24,
            Invalid_Card_Timezone = 0x25,
            Invalid_Pin = 0x26,
            Invalid_Issue_Level = 0x27,
            Host_Deny = 40,
            Invalid_Security_Level = 0x29,
            Invalid_Reader_Timezone = 0x2a,
            Timed_Override_Expire = 0x2b,
            Invalid_Event = 0x2c,
            Invalid_Event_Privilege = 0x2d,
            Biometric_Mismatch = 0x2e,
            Deny_Door_Open = 0x2f,
            Elevator_Invalid_Floor = 0x30,
            Elevator_Invalid_Timezone = 0x31,
            Elevator_Invalid_Card = 50,
            Host_Grant = 0x41,
            Executive_Privilege = 0x43,
            Local_Grant = 0x44,
            Timed_Override_Enabled = 0x45,
            /// <summary>
            /// 70 is 0x46 and the later 80 is 0x50, so each decimal entry sits between its hex
            /// neighbours. 0x42 has no member.
            /// </summary>
            Timed_Override_Disabled = 70,
            Timed_Override_Enabled_Host = 0x47,
            Timed_Override_Disabled_Host = 0x48,
            User_Event_Activated = 0x49,
            User_Event_Deactivated = 0x4a,
            Soft_InXIt = 0x4b,
            Assisted_Access = 0x4c,
            Assisted_Access_Host = 0x4d,
            Manual_Reader = 0x4e,
            Elevator = 0x4f,
            Reader_Egress = 80,
            Duress_Grant = 0x51,
            Duress_Grant_Host = 0x52,
            Input_Set = 0x60,
            Input_Reset = 0x61,
            D620_Tamper_Set = 0x63,
            /// <summary>
            /// 100 is 0x64 and 110 further down is 0x6e, which keeps the run from 0x63 to 0x76
            /// unbroken.
            /// </summary>
            D620_Tamper_Reset = 100,
            Door_Open = 0x65,
            Duress = 0x66,
            Pin_Retry = 0x67,
            Forced_Door = 0x68,
            Card_Parity = 0x69,
            Card_Low_Battery = 0x6a,
            D620_AC_Power_Set = 0x6b,
            D620_AC_Power_Reset = 0x6c,
            D620_Low_Battery_Set = 0x6d,
            D620_Low_Battery_Reset = 110,
            Reader_Low_Battery_Set = 0x6f,
            Reader_Low_Battery_Reset = 0x70,
            Reader_AC_Set = 0x71,
            Reader_AC_Reset = 0x72,
            Reader_Tamper_Set = 0x73,
            Reader_Tamper_Reset = 0x74,
            Input_Open = 0x75,
            Input_Short = 0x76,
            Calibrated = 0x7b,
            Input_Suppressed = 0x7d,
            Node_Up = 0xe0,
            Switch = 0xe1,
            Converter_Tamper_Set = 0xe2,
            Converter_Tamper_Reset = 0xe3,
            Node_Down = 0xe4,
            Host_Grant_In = 0x10a,
            Host_Grant_Out = 0x10b,
            Host_Duress_Grant_In = 0x10c,
            Host_Duress_Grant_Out = 0x10d,
            Input_Terminal_Up = 0x124,
            Output_Terminal_Up = 0x125,
            Input_Terminal_Down = 0x126,
            Output_Terminal_Down = 0x127,
            Node_Up_Duplicate = 0x5001,
            Reader_Terminal_Unknown = 0x5002,
            Input_Terminal_Unknown = 0x5003,
            Output_Terminal_Unknown = 0x5004,
            Node_Disconnected = 0x5005,
            Node_Misconfigured = 0x5006,
            Node_Flash_Reset = 0x5007,
            Reader_Override = 0x5008,
            Reader_Lockout = 0x5009,
            Reader_Cleared = 0x500a,
            Reader_Motor_Fault = 0x500b,
            Reader_Remote_Entry = 0x500c,
            Reader_Key_Bypass = 0x500d,
            Reader_Lost_Data = 0x500e,
            Reader_Exit_Request = 0x500f,
            Reader_Low_Battery = 0x5010,
            /// <summary>
            /// No member has 0x5011, so a value of 20497 cast to this enum prints as the number
            /// rather than a name.
            /// </summary>
            Reader_Config_Updated = 0x5012,
            Reader_Firmware_Updated = 0x5013,
            Panel_Firmware_Updated = 0x5014,
            Panel_Login_Success = 0x5015,
            Panel_Login_Failed = 0x5016,
            Panel_Badge_DB_Full = 0x5017,
            Panel_Msg_Buffer_Overflow = 0x5018,
            Panel_Msg_Buffer_Cleared = 0x5019,
            Panel_Fault_Msg = 0x501a,
            Panel_Firmware_Upgrade_Init = 0x501b,
            Panel_Firmware_Upgrade_Failed = 0x501c,
            Badge_No_Override_Priv = 0x501d,
            Timed_Override_Time_Invalid = 0x501e,
            Reader_Status_Input_Fault = 0x501f,
            Input_History_Set = 0x5060,
            Input_History_Reset = 0x5061,
            Input_History_Open = 0x5075,
            Input_History_Short = 0x5076,
            Input_History_Suppressed = 0x5077,
            Event_Triggered = 0x6001,
            Event_Triggered_Manual = 0x6002,
            Guard_Tour_Duress = 0x7001,
            Guard_Tour_Start = 0x7002,
            Guard_Tour_Running = 0x7003,
            Guard_Tour_Early = 0x7004,
            Guard_Tour_Late = 0x7005,
            Guard_Tour_Out_Of_Order = 0x7006,
            Guard_Tour_Stopped = 0x7007,
            Guard_Tour_Restarted = 0x7008,
            Guard_Tour_Aborted = 0x7009,
            Guard_Tour_Completed = 0x700a,
            Guard_Tour_Late_Timer = 0x700b,
            Guard_Tour_Terminated = 0x700c,
            Area_Reader_Out = 0x8001,
            Area_Reader_In = 0x8002,
            Area_Input_Out = 0x8003,
            Area_Input_In = 0x8004,
            Area_Manual_Out = 0x8005,
            Area_Manual_In = 0x8006,
            AV_Motion = 0x9001,
            AV_Behavior = 0x9002,
            AV_Video_Loss = 0x9003,
            AV_Dry_Contact = 0x9004,
            AV_System = 0x9005,
            Intr_Device_Normal = 0xa001,
            Intr_Device_Fault = 0xa002,
            Intr_Device_Down = 0xa003,
            Intr_Zone_Normal = 0xa010,
            Intr_Zone_Open = 0xa011,
            Intr_Zone_Bypassed = 0xa012,
            Intr_Zone_Open_Bypassed = 0xa013,
            Intr_Zone_Tamper = 0xa014,
            Intr_Zone_Tamper_Open = 0xa015,
            Intr_Zone_Tamper_Bypassed = 0xa016,
            Intr_Zone_Tamper_Bypassed_Open = 0xa017,
            Intr_Zone_Alarm = 0xa018,
            Intr_Zone_Alarm_Open = 0xa019,
            Intr_Area_Disarmed_Nobypass_Sealed = 0xa020,
            Intr_Area_Disarmed_Nobypass_Unsealed = 0xa021,
            Intr_Area_Disarmed_Bypassed_Sealed = 0xa022,
            Intr_Area_Disarmed_Bypassed_Unsealed = 0xa023,
            Intr_Area_Armed_Nobypass_Sealed = 0xa024,
            Intr_Area_Armed_Nobypass_Unsealed = 0xa025,
            Intr_Area_Armed_Bypassed_Sealed = 0xa026,
            Intr_Area_Armed_Bypassed_Unsealed = 0xa027,
            Intr_Area_Alarm_Disarmed_Nobypass_Sealed = 0xa028,
            Intr_Area_Alarm_Disarmed_Nobypass_Unsealed = 0xa029,
            Intr_Area_Alarm_Disarmed_Bypassed_Sealed = 0xa02a,
            Intr_Area_Alarm_Disarmed_Bypassed_Unsealed = 0xa02b,
            Intr_Area_Alarm_Armed_Nobypass_Sealed = 0xa02c,
            Intr_Area_Alarm_Armed_Nobypass_Unsealed = 0xa02d,
            Intr_Area_Alarm_Armed_Bypassed_Sealed = 0xa02e,
            Intr_Area_Alarm_Armed_Bypassed_Unsealed = 0xa02f,
            Intr_Annunciator_Deactivated = 0xa040,
            Intr_Annunciator_Activated = 0xa041,
            Intrusion_Up = 0xa050,
            Intrusion_Down = 0xa051,
            Fire_Alarm_Up = 0xa150,
            Fire_Alarm_Down = 0xa151,
            Otis_Elevator_Device_Up = 0xa200,
            Otis_Elevator_Device_Down = 0xa201,
        }

        /// <summary>
        /// These values are single bits, so one key can be a combination of categories.
        /// Enum.TryParse accepts a combined number such as "3" as Panel|Alarm.
        /// </summary>
        public enum HistoryFilterKey
        {
            /// <summary>
            /// A missing HistoryFilterKey element, or text that fails to parse, leaves this value.
            /// TryParse writes 0 on failure.
            /// </summary>
            Unknown = 0,
            Panel = 1,
            Alarm = 2,
            AccessDeny = 0x04,
            AccessGrant = 0x08,
            Host = 0x10,
            GuardTour = 0x20,
            Elevator = 0x40,
            Cabinet = 0x80,
            Area = 0x100,
            Mustering = 0x200,
            AudioVideo = 0x400,
            Intercom = 0x800,
            /// <summary>
            /// No member has 0x1000. The enum has no Flags attribute, so a combined value such as 3
            /// prints as "3" and not as a list of names. Enum.TryParse also accepts comma-separated
            /// names such as "Panel, Alarm" and ORs them together.
            /// </summary>
            Audit = 0x2000
        }

        public int baseVersion;
        public MessageType type;
        /// <summary>
        /// Private, so outside code can read this value only through the ToString output.
        /// </summary>
        int subType;               
        public string siteName;
        public string partitionName;      
        /// <summary>
        /// Not included in ToString, along with queryString, historyFilterKey and
        /// historyFilterName.
        /// </summary>
        public bool isPublic;  
        public string itemName;
        public string queryString;
        public HistoryFilterKey historyFilterKey;
        public string historyFilterName;
        /// <summary>
        /// Despite the name, nothing converts this value. Its Kind depends on the text, as
        /// described where it is parsed.
        /// </summary>
        public DateTime timeStampUTC;

        /// <summary>
        /// Treats the time as wall-clock time in the given Windows zone and returns it in UTC. If
        /// the zone id is unknown or null, or the time is invalid in that zone (for example inside
        /// a daylight-saving gap), the input is returned unchanged rather than throwing.
        /// </summary>
        public static DateTime ToUTC(DateTime time, string TimeZoneID)
        {
            // For example, with the zone id "Eastern Standard Time", 10:00 on a January date
            // becomes 15:00 UTC. An hour that occurs twice when clocks fall back is treated as
            // standard time.
            try
            {
                // Specifying Unspecified is required because ConvertTimeToUtc throws when a
                // Local-kind time is paired with a zone other than the machine's own.
                return TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(time, DateTimeKind.Unspecified), TimeZoneInfo.FindSystemTimeZoneById(TimeZoneID));
            }
            catch (Exception)
            { }
            // The failed value keeps its original Kind. Callers that then call ToLocalTime on an
            // Unspecified value have it treated as UTC, so with an unknown zone id, 10:00 panel
            // time shows as 11:00 on a UTC+1 server.
            return time;
        }

        /// <summary>
        /// Every element is optional. A missing element or text that does not parse leaves the
        /// field at its default (0, null, false or DateTime.MinValue) and does not throw. Malformed
        /// XML does throw from LoadXml.
        /// </summary>
        protected BaseMessage(string XML, string TimezoneId)
        {
            // The XPath paths below start at the document, so the root element must be named
            // P2000Message and must have no namespace. Otherwise every lookup returns null and
            // every field stays at its default without an error.
            XmlDocument doc = new XmlDocument();
            // With a null resolver, external DTDs and entities are not fetched while the panel XML
            // loads.
            doc.XmlResolver = null;
            doc.LoadXml(XML);

            // int.TryParse uses the current culture and allows surrounding whitespace and a sign,
            // so " 7 " reads as 7. On failure it writes 0 into the field.
            XmlNode node = doc.SelectSingleNode("P2000Message/MessageBase/BaseVersion");
            if (node != null)
                int.TryParse(node.InnerText, out this.baseVersion);

            // If the element appears more than once, SelectSingleNode returns the first in
            // document order. This holds for every lookup in the file.
            node = doc.SelectSingleNode("P2000Message/MessageBase/MessageType");
            if (node != null)
                Enum.TryParse<MessageType>(node.InnerText, out this.type);

            // Stored as a plain int with no enum, and printed only by ToString.
            node = doc.SelectSingleNode("P2000Message/MessageBase/MessageSubType");
            if (node != null)
                int.TryParse(node.InnerText, out this.subType);

            // InnerText of an empty element is "", not null. A present but empty SiteName
            // therefore differs from a missing one, which leaves null.
            node = doc.SelectSingleNode("P2000Message/MessageBase/SiteName");
            if (node != null)
                this.siteName = node.InnerText;

            node = doc.SelectSingleNode("P2000Message/MessageBase/PartitionName");
            if (node != null)
                this.partitionName = node.InnerText;

            node = doc.SelectSingleNode("P2000Message/MessageBase/Public");
            if (node != null)
            {

                // Only the exact text "1" counts as true, so "true" or " 1" reads as false.
                this.isPublic = node.InnerText.Equals("1");

            }

            node = doc.SelectSingleNode("P2000Message/MessageBase/ItemName");
            if (node != null)
                this.itemName = node.InnerText;

            // InnerText joins the text of all descendant nodes, so nested markup inside this
            // element is flattened into one string.
            node = doc.SelectSingleNode("P2000Message/MessageBase/QueryString");
            if (node != null)
                this.queryString = node.InnerText;

            node = doc.SelectSingleNode("P2000Message/MessageBase/HistoryFilterKey");
            if (node != null)
                Enum.TryParse<HistoryFilterKey>(node.InnerText, out this.historyFilterKey);

            node = doc.SelectSingleNode("P2000Message/MessageBase/HistoryFilterName");
            if (node != null)
                this.historyFilterName = node.InnerText;

            // DateTime.TryParse uses the current culture. Text with a trailing "Z" or an offset is
            // moved to server local time with Kind Local, while text without one stays Unspecified
            // and unconverted.
            node = doc.SelectSingleNode("P2000Message/MessageBase/TimeStampUTC");
            if (node != null)
                DateTime.TryParse(node.InnerText, out this.timeStampUTC);
        }

        /// <summary>
        /// The "s" format prints yyyy-MM-ddTHH:mm:ss with no zone or Kind marker, so a Local and an
        /// Unspecified value look the same in the dump.
        /// </summary>
        public override string ToString()
        {
            // string.Format writes a null argument as an empty string, so missing text fields show
            // as a bare label here.
            return "BaseMessage:\n" +
                   string.Format("  baseVersion: {0}\n", this.baseVersion) +
                   string.Format("  type: {0}\n", this.type.ToString()) +
                   string.Format("  subtype: {0}\n", this.subType.ToString()) +
                   string.Format("  siteName: {0}\n", this.siteName) +
                   string.Format("  partitionName: {0}\n", this.partitionName) +
                   string.Format("  itemName: {0}\n", this.itemName) +
                   string.Format("  timeStampUTC: {0}\n", this.timeStampUTC.ToString("s"));
        }
    }

    /// <summary>
    /// Adds the MessageDecode section, which holds display text and the panel-local message time.
    /// </summary>
    public class MessageDecode : BaseMessage
    {
        /// <summary>
        /// Assigned only in the MessageDateTime branch below, so it stays DateTime.MinValue when
        /// that element is absent.
        /// </summary>
        public DateTime timestampInLocalTime;
        /// <summary>
        /// These three stay null when their elements are missing, which ToString relies on to skip
        /// their lines.
        /// </summary>
        public string messageTypeText;
        public string messageText;
        public string detailsText;

        /// <summary>
        /// TimezoneId is the panel's Windows zone id and is used to turn panel-local times into
        /// this server's local time.
        /// </summary>
        protected MessageDecode(string XML, string TimezoneId)
            : base(XML, TimezoneId)
        {
            // This second load reads the same string as the base constructor. Each level builds
            // its own document, so parse work grows with the depth of the class chain.
            XmlDocument doc = new XmlDocument();
            // XmlResolver is a property of each XmlDocument instance, so every level has to clear
            // it again.
            doc.XmlResolver = null;
            doc.LoadXml(XML);

            XmlNode node = doc.SelectSingleNode("P2000Message/MessageDecode/MessageDateTime");
            if (node != null)
            {
                // If the text carries a "Z" or an offset, TryParse has already moved it to server
                // local time. ToUTC then strips the Kind and reads that clock value as panel time.
                DateTime.TryParse(node.InnerText, out this.timestampInLocalTime);
                // The panel-local time is converted to UTC and then to the server's local time.
                // For example, 10:00 in a zone at UTC-5 becomes 15:00 UTC, which shows as 16:00 on
                // a server at UTC+1. A parse failure leaves MinValue, and ToLocalTime can then
                // return MinValue or shift it forward.
                timestampInLocalTime = BaseMessage.ToUTC(timestampInLocalTime, TimezoneId).ToLocalTime();

            }

            // Read as raw text with no checks. Present but empty elements become "".
            node = doc.SelectSingleNode("P2000Message/MessageDecode/MessageTypeText");
            if (node != null)
                this.messageTypeText = node.InnerText;

            node = doc.SelectSingleNode("P2000Message/MessageDecode/MessageText");
            if (node != null)
                this.messageText = node.InnerText;

            node = doc.SelectSingleNode("P2000Message/MessageDecode/DetailsText");
            if (node != null)
                this.detailsText = node.InnerText;
        }

        /// <summary>
        /// The base section is written first, so the dump reads from the most general fields to the
        /// most specific.
        /// </summary>
        public override string ToString()
        {
            string output = base.ToString() +
                            "MessageDecode:\n";
            // An element that is present but empty passes this check and prints a label with no
            // value.
            if (this.messageTypeText != null)
                output += string.Format("  messageTypeText: {0}\n", this.messageTypeText);
            if (this.messageText != null)
                output += string.Format("  messageText: {0}\n", this.messageText);
            if (this.detailsText != null)
                output += string.Format("  detailsText: {0}\n", this.detailsText);
            // This line is always written, even when the message had no MessageDateTime.
            output += string.Format("  timestampInLocalTime: {0}\n", this.timestampInLocalTime.ToString("s"));
            return output;
        }
    }


    /// <summary>
    /// Alarm record built from MessageBase alarm fields plus the MessageDetails section. Subclasses
    /// add type-specific details.
    /// </summary>
    public class AlarmMessage : MessageDecode
    {
        /// <summary>
        /// A missing AlarmState element leaves 0, which has no member, so ToString prints 0.
        /// </summary>
        public enum AlarmState
        {
            /// <summary>
            /// The numeric values must match the alarm state codes the panel sends.
            /// </summary>
            Complete = 1,
            Responding = 2,
            Acknowledge = 3,
            Pending = 4,
            /// <summary>
            /// Text such as "6" still parses, giving an unnamed value rather than this catch-all.
            /// </summary>
            Unknown_JCIPStatusEnum = 5
        }

        /// <summary>
        /// The values run from 1 to 24 without gaps. A missing element leaves 0, which ToString
        /// prints as a number. The text "11" reads as MSEAEvent, and member names are accepted too.
        /// </summary>
        public enum AlarmType
        {
            Generic = 1,
            InputPoint = 2,
            Area = 3,
            GuardTour = 4,
            MusterRunning = 5,
            MusterZoneStatus = 6,
            MusterWhenDisabled = 7,
            MusterAborted = 8,
            LoopTamper = 9,
            Event = 10,
            MSEAEvent = 11,
            AVMotion = 12,
            AVBehavior = 13,
            AVVideoLoss = 14,
            AVDryContact = 15,
            AVSystem = 16,
            IntrusionZone = 17,
            FireAlarmZone = 18,
            IntegrationComponent = 19,
            IntercomStation = 20,
            IntrusionArea = 21,
            FireAlarmDetector = 22,
            FireAlarmIOModule = 23,
            FireAlarmDevice = 24,
        }

        /// <summary>
        /// The name "NA" parses as well as "-1", because TryParse accepts names and negative
        /// numbers.
        /// </summary>
        public enum ConditionState
        {
            /// <summary>
            /// NA is -1, so the text "-1" maps to NA, while a missing element leaves the field at
            /// 0, which is Secure.
            /// </summary>
            NA = -1,
            Secure = 0,
            Alarm = 1,
            Short = 2,
            Open = 3,
            Suppressed = 4,
            Unknown_JCIPStatusEnum = 5,
        }

        /// <summary>
        /// The first four fields come from the MessageBase section even though the base class does
        /// not read them.
        /// </summary>
        public string category;
        public int alarmEscalation;
        public int priority;
        public string operatorName;
        public int messageVersion;
        /// <summary>
        /// Guid.Empty when the AlarmGuid element is missing. Being a value type, it cannot be null.
        /// </summary>
        public Guid alarmGuid;
        public int alarmID;
        public AlarmType alarmType;
        public Guid alarmOptionsGuid;
        public string alarmTypeName;
        public int alarmTypeID;
        public Guid alarmTypeGuid;
        /// <summary>
        /// Each boolean here is false both when its element is missing and when it holds anything
        /// other than "1", so false cannot show which case occurred.
        /// </summary>
        public bool isACKRequired;
        public bool isResponseRequired;
        public string instructionText;
        public AlarmState alarmState;
        public string alarmStateName;
        /// <summary>
        /// Holds server local time after the constructor, or MinValue-based output when the text
        /// did not match the exact format.
        /// </summary>
        public DateTime alarmTimestamp;
        public ConditionState conditionState;
        public string conditionStateName;
        public int conditionSequenceNumber;
        /// <summary>
        /// Uses the same enum as conditionState, so a missing element reads as Secure.
        /// </summary>
        public ConditionState conditionCompletionState;
        public string conditionCompletionStateName;
        public DateTime conditionTimestampLocal;
        /// <summary>
        /// Parsed separately from conditionTimestampLocal and never converted, following the same
        /// Kind rules as the base class timeStampUTC.
        /// </summary>
        public DateTime conditionTimestampUTC;
        /// <summary>
        /// Set from the Popup element.
        /// </summary>
        public bool shouldPopup;
        public string description;
        public string alarmSiteName;
        public string alarmResponseText;
        /// <summary>
        /// These three come from the CanAcknowledge, CanRespond and CanComplete elements.
        /// </summary>
        public bool canAck;
        public bool canRespond;
        public bool canComplete;


        /// <summary>
        /// The base constructors run before this body, so MessageBase and MessageDecode fields are
        /// already set. An exception here, for example from a bad Guid, means no object is returned
        /// at all.
        /// </summary>
        public AlarmMessage(string XML, string TimezoneId)
            : base(XML, TimezoneId)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(XML);

            // Read from MessageBase, not MessageDetails, because the panel puts these alarm fields
            // in the shared section.
            XmlNode node = doc.SelectSingleNode("P2000Message/MessageBase/Category");
            if (node != null)
                this.category = node.InnerText;

            // The Escalation element fills alarmEscalation. A non-numeric value gives 0.
            node = doc.SelectSingleNode("P2000Message/MessageBase/Escalation");
            if (node != null)
                int.TryParse(node.InnerText, out this.alarmEscalation);

            node = doc.SelectSingleNode("P2000Message/MessageBase/Priority");
            if (node != null)
                int.TryParse(node.InnerText, out this.priority);

            node = doc.SelectSingleNode("P2000Message/MessageBase/OperatorName");
            if (node != null)
                this.operatorName = node.InnerText;

            // The remaining fields in this constructor come from the MessageDetails section.
            node = doc.SelectSingleNode("P2000Message/MessageDetails/MessageVersion");
            if (node != null)
                int.TryParse(node.InnerText, out this.messageVersion);

            node = doc.SelectSingleNode("P2000Message/MessageDetails/AlarmGuid");
            // Unlike the other fields, a Guid that is not well formed makes new Guid throw, and
            // the whole message fails to build.
            if (node != null)
                this.alarmGuid = new Guid(node.InnerText);

            node = doc.SelectSingleNode("P2000Message/MessageDetails/AlarmID");
            if (node != null)
                int.TryParse(node.InnerText, out this.alarmID);

            // For example, "17" reads as IntrusionZone. Text that fails to parse leaves Generic's
            // neighbour 0, which is unnamed.
            node = doc.SelectSingleNode("P2000Message/MessageDetails/AlarmType");
            if (node != null)
                Enum.TryParse<AlarmType>(node.InnerText, out this.alarmType);

            // The Guid constructor accepts 32 hex digits with or without hyphens, braces or
            // parentheses. An empty element gives "" and throws FormatException.
            node = doc.SelectSingleNode("P2000Message/MessageDetails/AlarmOptionsGuid");
            if (node != null)
                this.alarmOptionsGuid = new Guid(node.InnerText);

            node = doc.SelectSingleNode("P2000Message/MessageDetails/AlarmTypeName");
            if (node != null)
                this.alarmTypeName = node.InnerText;

            // AlarmTypeID is a separate numeric id from the AlarmType enum value read above.
            node = doc.SelectSingleNode("P2000Message/MessageDetails/AlarmTypeID");
            if (node != null)
                int.TryParse(node.InnerText, out this.alarmTypeID);

            node = doc.SelectSingleNode("P2000Message/MessageDetails/AlarmTypeGuid");
            if (node != null)
                this.alarmTypeGuid = new Guid(node.InnerText);

            // "true" or "True" reads as false, because only the exact text "1" is compared.
            node = doc.SelectSingleNode("P2000Message/MessageDetails/AckRequired");
            if (node != null)
            {

                this.isACKRequired = node.InnerText.Equals("1");

            }

            node = doc.SelectSingleNode("P2000Message/MessageDetails/ResponseRequired");
            if (node != null)
            {
                this.isResponseRequired = node.InnerText.Equals("1");

            }

            node = doc.SelectSingleNode("P2000Message/MessageDetails/InstructionText");
            if (node != null)
                this.instructionText = node.InnerText;

            // For example, "3" reads as Acknowledge. Text that fails to parse leaves 0.
            node = doc.SelectSingleNode("P2000Message/MessageDetails/AlarmState");
            if (node != null)
                Enum.TryParse<AlarmState>(node.InnerText, out this.alarmState);

            node = doc.SelectSingleNode("P2000Message/MessageDetails/AlarmStateName");
            if (node != null)
                this.alarmStateName = node.InnerText;

            node = doc.SelectSingleNode("P2000Message/MessageDetails/AlarmTimestamp");
            if (node != null)
            {
                // The exact format needs a literal T and no fraction or offset. For example,
                // "2020-01-02T03:04:05" parses, but a trailing "Z" leaves the field at MinValue
                // before the zone conversion.
                DateTime.TryParseExact(node.InnerText, "yyyy-MM-dd\\THH:mm:ss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out this.alarmTimestamp);
                // The alarm time is stored as server local time, not UTC, despite the conversion
                // step.
                this.alarmTimestamp = BaseMessage.ToUTC(alarmTimestamp, TimezoneId).ToLocalTime();
            }

            // For example, "-1" reads as NA and "1" reads as Alarm.
            node = doc.SelectSingleNode("P2000Message/MessageDetails/ConditionState");
            if (node != null)
                Enum.TryParse<ConditionState>(node.InnerText, out this.conditionState);

            node = doc.SelectSingleNode("P2000Message/MessageDetails/ConditionStateName");
            if (node != null)
                this.conditionStateName = node.InnerText;

            // A non-numeric or missing value leaves 0.
            node = doc.SelectSingleNode("P2000Message/MessageDetails/ConditionSequenceNumber");
            if (node != null)
                int.TryParse(node.InnerText, out this.conditionSequenceNumber);

            // Parsed with the same rules as ConditionState above.
            node = doc.SelectSingleNode("P2000Message/MessageDetails/ConditionCompletionState");
            if (node != null)
                Enum.TryParse<ConditionState>(node.InnerText, out this.conditionCompletionState);

            node = doc.SelectSingleNode("P2000Message/MessageDetails/ConditionCompletionStateName");
            if (node != null)
                this.conditionCompletionStateName = node.InnerText;

            node = doc.SelectSingleNode("P2000Message/MessageDetails/ConditionTimestamp");
            if (node != null)
            {

                // Although the field name ends in Local, the value ends up in the server's local
                // time, not the panel's.
                DateTime.TryParseExact(node.InnerText, "yyyy-MM-dd\\THH:mm:ss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out this.conditionTimestampLocal);
                this.conditionTimestampLocal = BaseMessage.ToUTC(conditionTimestampLocal, TimezoneId).ToLocalTime();
            }

            node = doc.SelectSingleNode("P2000Message/MessageDetails/ConditionTimestampUTC");
            // The UTC variant is read with plain TryParse and no conversion, so it and the
            // converted local value come from separate elements and may disagree.
            if (node != null)
                DateTime.TryParse(node.InnerText, out this.conditionTimestampUTC);

            // The Popup element sets shouldPopup. Only "1" makes it true.
            node = doc.SelectSingleNode("P2000Message/MessageDetails/Popup");
            if (node != null)
            {
                this.shouldPopup = node.InnerText.Equals("1");

            }

            // Text is copied as is. An empty element gives "".
            node = doc.SelectSingleNode("P2000Message/MessageDetails/Description");
            if (node != null)
            {
                this.description = node.InnerText;

            }

            node = doc.SelectSingleNode("P2000Message/MessageDetails/AlarmSiteName");
            if (node != null)
                this.alarmSiteName = node.InnerText;

            node = doc.SelectSingleNode("P2000Message/MessageDetails/AlarmResponseText");
            if (node != null)
                this.alarmResponseText = node.InnerText;

            // The panel's CanAcknowledge element maps to canAck.
            node = doc.SelectSingleNode("P2000Message/MessageDetails/CanAcknowledge");
            if (node != null)
            {
                this.canAck = node.InnerText.Equals("1");

            }

            node = doc.SelectSingleNode("P2000Message/MessageDetails/CanRespond");
            if (node != null)
            {
                this.canRespond = node.InnerText.Equals("1");

            }

            node = doc.SelectSingleNode("P2000Message/MessageDetails/CanComplete");
            if (node != null)
            {
                this.canComplete = node.InnerText.Equals("1");

            }
        }

        /// <summary>
        /// Optional text fields are printed only when present. The numeric, enum and boolean fields
        /// are always printed, even if they hold defaults.
        /// </summary>
        public override string ToString()
        {
            // Process base message
            string output = base.ToString() +
                            "AlarmMessage:\n";
            // messageTypeText was already written by the MessageDecode section above, so it
            // appears in both sections of the dump.
            if (this.messageTypeText != null)
                output += string.Format("  messageTypeText: {0}\n", this.messageTypeText);
            if (this.category != null)
                output += string.Format("  category: {0}\n", this.category);
            // Integer fields are printed unconditionally, so 0 appears both for a real zero and
            // for a missing or unparsable value.
            output += string.Format("  alarmEscalation: {0}\n", this.alarmEscalation);
            output += string.Format("  priority: {0}\n", this.priority);
            if (this.operatorName != null)
                output += string.Format("  operatorName: {0}\n", this.operatorName);
            output += string.Format("  messageVersion: {0}\n", this.messageVersion);
            // A Guid is a value type, so this check is always true and Guid.Empty is printed when
            // the element was missing.
            if (alarmGuid != null)
                output += string.Format("  alarmGuid: {0}\n", this.alarmGuid.ToString());
            // alarmType prints as a member name when defined, or as a number such as 0 otherwise.
            output += string.Format("  alarmID: {0}\n", this.alarmID);
            output += string.Format("  alarmType: {0}\n", this.alarmType);
            // Like alarmGuid, this check on a Guid is always true, so Guid.Empty prints when the
            // element is missing.
            if (alarmOptionsGuid != null)
                output += string.Format("  alarmOptionsGuid: {0}\n", this.alarmOptionsGuid.ToString());
            if (this.alarmTypeName != null)
                output += string.Format("  alarmTypeName: {0}\n", this.alarmTypeName);
            output += string.Format("  alarmTypeID: {0}\n", this.alarmTypeID);
            if (alarmTypeGuid != null)
                output += string.Format("  alarmTypeGuid: {0}\n", this.alarmTypeGuid.ToString());
            // Booleans print as True or False.
            output += string.Format("  isACKRequired: {0}\n", this.isACKRequired);
            output += string.Format("  isResponseRequired: {0}\n", this.isResponseRequired);
            if (this.instructionText != null)
                output += string.Format("  instructionText: {0}\n", this.instructionText);
            output += string.Format("  alarmState: {0}\n", this.alarmState);
            if (this.alarmStateName != null)
                output += string.Format("  alarmStateName: {0}\n", this.alarmStateName);
            // These checks on DateTime are always true, so MinValue prints as 0001-01-01T00:00:00
            // when the element was missing.
            if (alarmTimestamp != null)
                output += string.Format("  alarmTimestamp: {0}\n", this.alarmTimestamp.ToString("s"));
            // Missing condition states print as Secure, since 0 is that member.
            output += string.Format("  conditionState: {0}\n", this.conditionState);
            if (this.conditionStateName != null)
                output += string.Format("  conditionStateName: {0}\n", this.conditionStateName);
            output += string.Format("  conditionSequenceNumber: {0}\n", this.conditionSequenceNumber);
            output += string.Format("  conditionCompletionState: {0}\n", this.conditionCompletionState);
            if (this.conditionCompletionStateName != null)
                output += string.Format("  conditionCompletionStateName: {0}\n", this.conditionCompletionStateName);
            // conditionTimestampLocal is printed under the label conditionTimestamp, and its guard
            // checks alarmTimestamp rather than the condition fields.
            if (alarmTimestamp != null)
                output += string.Format("  conditionTimestamp: {0}\n", this.conditionTimestampLocal.ToString("s"));
            if (alarmTimestamp != null)
                output += string.Format("  conditionTimestampUTC: {0}\n", this.conditionTimestampUTC.ToString("s"));
            // Printed even when no Popup element was present.
            output += string.Format("  shouldPopup: {0}\n", this.shouldPopup);
            if (this.description != null)
                output += string.Format("  description: {0}\n", this.description);
            if (this.alarmSiteName != null)
                output += string.Format("  alarmSiteName: {0}\n", this.alarmSiteName);
            // Only this text field is checked without the "this." prefix. The behaviour is the
            // same as for the others.
            if (alarmResponseText != null)
                output += string.Format("  alarmResponseText: {0}\n", this.alarmResponseText);
            output += string.Format("  canAck: {0}\n", this.canAck);
            output += string.Format("  canRespond: {0}\n", this.canRespond);
            output += string.Format("  canComplete: {0}\n", this.canComplete);
            // The full dump includes both base sections followed by this alarm section.
            return output;
        }
    }

    /// <summary>
    /// Area alarm with the AreaDetails element nested under MessageDetails. Missing values default
    /// as in the base classes.
    /// </summary>
    public class AreaAlarm : AlarmMessage
    {
        /// <summary>
        /// All three come from AreaDetails nested inside MessageDetails. The integers default to 0
        /// and the name to null.
        /// </summary>
        public int areaAlarmVersion;
        public string areaName;
        public int areaAlarmSubtype;

        /// <summary>
        /// The XML is loaded a fourth time here, once per level of the class chain.
        /// </summary>
        public AreaAlarm(string XML, string timezoneId)
            : base(XML,timezoneId)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(XML);

            // Each path reaches one level deeper than in AlarmMessage. If AreaDetails is absent,
            // all three stay at their defaults.
            XmlNode node = doc.SelectSingleNode("P2000Message/MessageDetails/AreaDetails/AreaAlarmVersion");
            if (node != null)
                int.TryParse(node.InnerText, out this.areaAlarmVersion);

            node = doc.SelectSingleNode("P2000Message/MessageDetails/AreaDetails/AreaName");
            if (node != null)
                this.areaName = node.InnerText;

            // A non-numeric subtype leaves 0. It is kept as an int with no enum mapping.
            node = doc.SelectSingleNode("P2000Message/MessageDetails/AreaDetails/AreaAlarmSubtype");
            if (node != null)
                int.TryParse(node.InnerText, out this.areaAlarmSubtype);
        }

        /// <summary>
        /// The area section is appended after the full alarm dump.
        /// </summary>
        public override string ToString()
        {
            // Process base message
            string output = base.ToString() +
                            "AreaAlarm:\n";
            // Printed even when AreaDetails was missing, so 0 appears.
            output += string.Format("  areaAlarmVersion: {0}\n", this.areaAlarmVersion);
            if (this.areaName != null)
                output += string.Format("  areaName: {0}\n", this.areaName);
            output += string.Format("  areaAlarmSubtype: {0}\n", this.areaAlarmSubtype);
            return output;
        }
    }

    /// <summary>
    /// Audio/video behaviour alarm with the AVDetails element nested under MessageDetails. The ids
    /// default to 0 when missing or not numeric.
    /// </summary>
    public class AVBehaviorAlarm : AlarmMessage
    {
        /// <summary>
        /// These public fields start with capitals, unlike the other fields in this file.
        /// </summary>
        public int AVBehaviorAlarmVersion;
        public int AVChannelID;
        public int AVSiteID;

        /// <summary>
        /// Like AreaAlarm, this class loads the XML four times in total, once per level of its
        /// class chain.
        /// </summary>
        public AVBehaviorAlarm(string XML, string timezoneId)
            : base(XML, timezoneId)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(XML);

            // Values are read from AVDetails nested in MessageDetails. If that element is missing,
            // all three stay 0.
            XmlNode node = doc.SelectSingleNode("P2000Message/MessageDetails/AVDetails/AVBehaviorAlarmVersion");
            if (node != null)
                int.TryParse(node.InnerText, out this.AVBehaviorAlarmVersion);
   
            // The channel id is parsed as int, so text outside the int range fails and leaves 0.
            node = doc.SelectSingleNode("P2000Message/MessageDetails/AVDetails/AVChannelID");
            if (node != null)
                int.TryParse(node.InnerText, out this.AVChannelID);

            node = doc.SelectSingleNode("P2000Message/MessageDetails/AVDetails/AVSiteID");
            if (node != null)
                int.TryParse(node.InnerText, out this.AVSiteID);
        }

        /// <summary>
        /// All three integers are always appended after the alarm dump, including when they are 0.
        /// </summary>
        public override string ToString()
        {
            // Process base message
            return base.ToString() +
                   "AVBehaviorAlarm:\n" +
                   string.Format("  AVBehaviorAlarmVersion: {0}\n", this.AVBehaviorAlarmVersion) +
                   string.Format("  AVChannelID: {0}\n", this.AVChannelID) +
                   string.Format("  AVSiteID: {0}\n", this.AVSiteID);
        }
    }
}
