/*
 * Decodes the fields shared by every real-time data message: history type and group, local
 * timestamp, and the panel, terminal, point and badge that produced the event. The constructor
 * runs after the MessageDecode base constructor and reads each optional element under
 * P2000Message/MessageDetails into a public field. BadgeData, ElevatorData and TimeOverrideData
 * extend it and parse the same XML again for their own elements. ToString appends a field listing
 * to the base class output, and the subclasses append theirs after it.
 */
using System;
using System.Xml;

namespace Talrator.EvraBex.Server.SDKDriver
{
    public class RealTimeDataMessage : MessageDecode
    {
        /// <summary>
        /// Values are explicit where the numbering skips: Panel is 1 and the members count up to
        /// AudioVisual at 10, OutputPoint restarts at 12, IntrusionKeypad ends at 17, and
        /// IntrusionDevice is 19. A HistoryGroup of 11 or 18 still parses and prints as the bare
        /// number.
        /// </summary>
        public enum HistoryGroups { Panel = 1, AccessDeny, AccessGrant, AssistedAccess, Elevator, InputPoint, Host, GuardTour, Area, AudioVisual, OutputPoint = 12, 
                                                Terminal, IntrusionArea, IntrusionZone, IntrusionAnnunciator, IntrusionKeypad, IntrusionDevice = 19 }

        public int messageVersion;
        public BaseMessage.HistoryTypes historyType;
        public string historyTypeName;
        public HistoryGroups historyGroup;
        public string historyGroupName;
        public DateTime localTimestamp;
        public int panelID;
        public Guid panelGuid;
        public string panelName;
        public int terminalID;
        public Guid terminalGuid;
        public int terminalIndex;
        public string terminalName;
        public int pointID;
        public Guid pointGuid;
        public int pointNumber;
        public string pointName;
        public int badgeNumber;
        public string facilityCode;
        public Guid badgeGuid;
        public string eventName;
        public int securityLevel;
        public Guid RTLDataGuid;

        public RealTimeDataMessage(string XML, string TimezoneId) : base(XML, TimezoneId)
        {
            var xml = new XmlDocument();
            xml.XmlResolver = null;
            xml.LoadXml(XML);
            XmlNode xmlNode = null;

            xmlNode = xml.SelectSingleNode("P2000Message/MessageDetails/MessageVersion");
            if (xmlNode != null)
                int.TryParse(xmlNode.InnerText, out this.messageVersion);

            xmlNode = xml.SelectSingleNode("P2000Message/MessageDetails/HistoryType");
            if (xmlNode != null)
                Enum.TryParse<BaseMessage.HistoryTypes>(xmlNode.InnerText, out this.historyType);

            xmlNode = xml.SelectSingleNode("P2000Message/MessageDetails/HistoryTypeName");
            if (xmlNode != null)
                this.historyTypeName = xmlNode.InnerText;

            xmlNode = xml.SelectSingleNode("P2000Message/MessageDetails/HistoryGroup");
            if (xmlNode != null)
                Enum.TryParse<HistoryGroups>(xmlNode.InnerText, out this.historyGroup);

            xmlNode = xml.SelectSingleNode("P2000Message/MessageDetails/HistoryGroupName");
            if (xmlNode != null)
                this.historyGroupName = xmlNode.InnerText;

            xmlNode = xml.SelectSingleNode("P2000Message/MessageDetails/LocalTimestamp");
            if (xmlNode != null)
            {
                // DateTime.TryParse uses the server's current culture, so the timestamp text must
                // be in a format that culture accepts; on failure the field becomes
                // DateTime.MinValue.
                DateTime.TryParse(xmlNode.InnerText, out this.localTimestamp);
                // The parsed value goes through BaseMessage.ToUTC with the message's TimezoneId
                // and then ToLocalTime, so the stored value is in the server's own time zone. This
                // step also runs when parsing failed, so MinValue is converted too.
                this.localTimestamp = BaseMessage.ToUTC(this.localTimestamp, TimezoneId).ToLocalTime();
            }

            xmlNode = xml.SelectSingleNode("P2000Message/MessageDetails/PanelID");
            if (xmlNode != null)
                int.TryParse(xmlNode.InnerText, out this.panelID);

            xmlNode = xml.SelectSingleNode("P2000Message/MessageDetails/PanelGuid");
            if (xmlNode != null)
                Guid.TryParse(xmlNode.InnerText, out this.panelGuid);

            xmlNode = xml.SelectSingleNode("P2000Message/MessageDetails/PanelName");
            if (xmlNode != null)
                this.panelName = xmlNode.InnerText;

            xmlNode = xml.SelectSingleNode("P2000Message/MessageDetails/TerminalID");
            if (xmlNode != null)
                int.TryParse(xmlNode.InnerText, out this.terminalID);

            xmlNode = xml.SelectSingleNode("P2000Message/MessageDetails/TerminalGuid");
            if (xmlNode != null)
                Guid.TryParse(xmlNode.InnerText, out this.terminalGuid);

            xmlNode = xml.SelectSingleNode("P2000Message/MessageDetails/TerminalIndex");
            if (xmlNode != null)
                int.TryParse(xmlNode.InnerText, out this.terminalIndex);

            xmlNode = xml.SelectSingleNode("P2000Message/MessageDetails/TerminalName");
            if (xmlNode != null)
                this.terminalName = xmlNode.InnerText;

            xmlNode = xml.SelectSingleNode("P2000Message/MessageDetails/PointID");
            if (xmlNode != null)
                int.TryParse(xmlNode.InnerText, out this.pointID);

            xmlNode = xml.SelectSingleNode("P2000Message/MessageDetails/PointGuid");
            if (xmlNode != null)
                Guid.TryParse(xmlNode.InnerText, out this.pointGuid);

            xmlNode = xml.SelectSingleNode("P2000Message/MessageDetails/PointNumber");
            if (xmlNode != null)
                int.TryParse(xmlNode.InnerText, out this.pointNumber);

            xmlNode = xml.SelectSingleNode("P2000Message/MessageDetails/PointName");
            if (xmlNode != null)
                this.pointName = xmlNode.InnerText;

            xmlNode = xml.SelectSingleNode("P2000Message/MessageDetails/BadgeNumber");
            // BadgeNumber is parsed as a 32-bit int, so a value above 2147483647 or one with
            // non-digit characters fails and leaves 0.
            if (xmlNode != null)
                int.TryParse(xmlNode.InnerText, out this.badgeNumber);

            xmlNode = xml.SelectSingleNode("P2000Message/MessageDetails/FacilityCode");
            // FacilityCode is kept as text, so leading zeros such as "007" are preserved.
            if (xmlNode != null)
                this.facilityCode = xmlNode.InnerText;

            xmlNode = xml.SelectSingleNode("P2000Message/MessageDetails/BadgeGuid");
            if (xmlNode != null)
                Guid.TryParse(xmlNode.InnerText, out this.badgeGuid);

            xmlNode = xml.SelectSingleNode("P2000Message/MessageDetails/EventName");
            if (xmlNode != null)
                this.eventName = xmlNode.InnerText;

            xmlNode = xml.SelectSingleNode("P2000Message/MessageDetails/SecurityLevel");
            if (xmlNode != null)
                int.TryParse(xmlNode.InnerText, out this.securityLevel);

            xmlNode = xml.SelectSingleNode("P2000Message/MessageDetails/RTLDataGuid");
            if (xmlNode != null)
                Guid.TryParse(xmlNode.InnerText, out this.RTLDataGuid);
        }

        public override string ToString()
        {
            string s = base.ToString();

            // The header line marks where this class's section begins in the combined text built
            // by the base and derived ToString overrides.
            s += "RealTimeDataMessage:\n";
            s += $"  messageVersion: {this.messageVersion}\n";
            // Underscores in the enum member name are printed as spaces.
            s += $"  historyType: {this.historyType.ToString().Replace("_", " ")}\n";
            if (this.historyTypeName != null)
                s += $"  historyTypeName: {this.historyTypeName}\n";
            s += $"  historyGroup: {this.historyGroup}\n";
            if (this.historyGroupName != null)
                s += $"  historyGroupName: {this.historyGroupName}\n";
            // The timestamp is formatted with the current culture.
            s += $"  localTimestamp: {this.localTimestamp}\n";
            s += $"  panelID: {this.panelID}\n";
            s += $"  panelGuid: {this.panelGuid}\n";
            if (this.panelName != null)
                s += $"  panelName: {this.panelName}\n";
            s += $"  terminalID: {this.terminalID}\n";
            s += $"  terminalGuid: {this.terminalGuid}\n";
            s += $"  terminalIndex: {this.terminalIndex}\n";
            if (this.terminalName != null)
                s += $"  terminalName: {this.terminalName}\n";
            s += $"  pointID: {this.pointID}\n";
            s += $"  pointGuid: {this.pointGuid}\n";
            s += $"  pointNumber: {this.pointNumber}\n";
            if (this.pointName != null)
                s += $"  pointName: {this.pointName}\n";
            s += $"  badgeNumber: {this.badgeNumber}\n";
            if (this.facilityCode != null)
                s += $"  facilityCode: {this.facilityCode}\n";
            s += $"  badgeGuid: {this.badgeGuid}\n";
            if (this.eventName != null)
                s += $"  eventName: {this.eventName}\n";
            s += $"  securityLevel: {this.securityLevel}\n";
            s += $"  RTLDataGuid: {this.RTLDataGuid}\n";

            return s;
        }

    }
    
}
