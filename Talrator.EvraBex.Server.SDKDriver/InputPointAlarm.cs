/*
 * Decodes an input point alarm from the InputDetails section of a P2000Message XML string. It
 * records which panel, terminal and point raised the alarm, their ids, Guids and names, and the
 * point's previous and current state. The AlarmMessage base constructor runs first on the same XML
 * and zone id. This constructor then reads each element separately, so absent ones keep their
 * defaults. ToString appends every value to the base text, skipping only names that were missing.
 */
using System;
using System.Xml;
using System.Xml.Serialization;


namespace Talrator.EvraBex.Server.SDKDriver
{
    public class InputPointAlarm : AlarmMessage
    {
        public int inputPointAlarmVersion;
        public bool IsPointStateChange;

        public int panelID;
        public Guid panelGuid;
        public String panelName;
        public int terminalID;
        public Guid terminalGuid;
        public int terminalIndex;
        public String terminalName;
        public Guid pointGuid;
        public int pointNumber;
        public String pointName;

        /// <summary>
        /// Both states use the AlarmState enum nested in AlarmMessage and are filled by
        /// Enum.TryParse, so a name or number that does not parse leaves the enum's zero value.
        /// </summary>
        public AlarmMessage.AlarmState prevPointState;
        public AlarmMessage.AlarmState pointState;

        public InputPointAlarm(string XML, string timezoneId) : base(XML, timezoneId)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(XML);

            XmlNode dataNode = doc.SelectSingleNode("P2000Message/MessageDetails/InputDetails/InputPointAlarmVersion");
            if (dataNode != null) int.TryParse(dataNode.InnerText, out inputPointAlarmVersion);

            dataNode = doc.SelectSingleNode("P2000Message/MessageDetails/InputDetails/PointStateChange");
            // Only the exact text 1 sets the flag; 0, true, an empty element or 1 with surrounding
            // spaces all give false, as does a missing element.
            if (dataNode != null) IsPointStateChange = dataNode.InnerText.Equals("1");

            dataNode = doc.SelectSingleNode("P2000Message/MessageDetails/InputDetails/PanelID");
            if (dataNode != null) int.TryParse(dataNode.InnerText, out panelID);

            dataNode = doc.SelectSingleNode("P2000Message/MessageDetails/InputDetails/PanelGuid");
            // The Guid constructor throws FormatException on malformed or empty text, so a bad
            // PanelGuid aborts construction; a missing element leaves Guid.Empty.
            if (dataNode != null) panelGuid = new Guid(dataNode.InnerText);

            dataNode = doc.SelectSingleNode("P2000Message/MessageDetails/InputDetails/PanelName");
            if (dataNode != null) panelName = dataNode.InnerText;

            dataNode = doc.SelectSingleNode("P2000Message/MessageDetails/InputDetails/TerminalID");
            if (dataNode != null) int.TryParse(dataNode.InnerText, out terminalID);

            dataNode = doc.SelectSingleNode("P2000Message/MessageDetails/InputDetails/TerminalGuid");
            // Same rule as PanelGuid: bad text throws, absence leaves Guid.Empty.
            if (dataNode != null) terminalGuid = new Guid(dataNode.InnerText);

            dataNode = doc.SelectSingleNode("P2000Message/MessageDetails/InputDetails/TerminalIndex");
            if (dataNode != null) int.TryParse(dataNode.InnerText, out terminalIndex);

            dataNode = doc.SelectSingleNode("P2000Message/MessageDetails/InputDetails/TerminalName");
            if (dataNode != null) terminalName = dataNode.InnerText;

            dataNode = doc.SelectSingleNode("P2000Message/MessageDetails/InputDetails/PointGuid");
            if (dataNode != null) pointGuid = new Guid(dataNode.InnerText);

            dataNode = doc.SelectSingleNode("P2000Message/MessageDetails/InputDetails/PointNumber");
            if (dataNode != null) int.TryParse(dataNode.InnerText, out pointNumber);

            dataNode = doc.SelectSingleNode("P2000Message/MessageDetails/InputDetails/PointName");
            if (dataNode != null) pointName = dataNode.InnerText;

            dataNode = doc.SelectSingleNode("P2000Message/MessageDetails/InputDetails/PrevPointState");
            if (dataNode != null) Enum.TryParse(dataNode.InnerText, out prevPointState);

            dataNode = doc.SelectSingleNode("P2000Message/MessageDetails/InputDetails/PointState");
            // PrevPointState and PointState are parsed independently, so one can succeed while the
            // other falls back to zero.
            if (dataNode != null) Enum.TryParse(dataNode.InnerText, out pointState);
        }

        public override string ToString()
        {
            String s = base.ToString();
            s += ("InputPointAlarm:\n");
            s += (String.Format("  inputPointAlarmVersion: {0}\n", inputPointAlarmVersion));
            // The bool, integer and Guid fields always print, so 0 or Guid.Empty in the output may
            // stand for a missing element rather than a real value.
            s += (String.Format("  IsPointStateChange: {0}\n", IsPointStateChange));
            s += (String.Format("  panelID: {0}\n", panelID));
            s += (String.Format("  panelGuid: {0}\n", panelGuid));
            if (panelName != null) s += (String.Format("  panelName: {0}\n", panelName));
            s += (String.Format("  terminalID: {0}\n", terminalID));
            s += (String.Format("  terminalGuid: {0}\n", terminalGuid));
            s += (String.Format("  terminalIndex: {0}\n", terminalIndex));
            if (terminalName != null) s += (String.Format("  terminalName: {0}\n", terminalName));
            s += (String.Format("  pointGuid: {0}\n", pointGuid));
            s += (String.Format("  pointNumber: {0}\n", pointNumber));
            if (pointName != null) s += (String.Format("  pointName: {0}\n", pointName));
            s += (String.Format("  prevPointState: {0}\n", prevPointState));
            s += (String.Format("  pointState: {0}\n", pointState));
            return s;
        }
    }
}
