/*
 * Builds a fire alarm from a message XML string. After the base constructor parses the same
 * string, this one reloads it and reads two integers from FireAlarmDetails, each left at 0 when
 * absent. ToString appends them below the base text.
 */
using System;
using System.Xml;
using System.Xml.Serialization;


namespace Talrator.EvraBex.Server.SDKDriver
{
    /// <summary>
    /// Fire alarm: version and raw subtype from FireAlarmDetails.
    /// </summary>
    public class FireAlarm : AlarmMessage
    {
        public int fireAlarmVersion;
        public int fireAlarmSubtype;

        public FireAlarm(string XML, string timezoneId): base(XML, timezoneId)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(XML);

            // A non-numeric version also leaves 0, because TryParse writes 0 when it fails.
            XmlNode dataNode = doc.SelectSingleNode("P2000Message/MessageDetails/FireAlarmDetails/FireAlarmVersion");
            if (dataNode != null) int.TryParse(dataNode.InnerText, out fireAlarmVersion);

            dataNode = doc.SelectSingleNode("P2000Message/MessageDetails/FireAlarmDetails/FireAlarmSubtype");
            // Missing or non-numeric subtype leaves 0.
            if (dataNode != null) int.TryParse(dataNode.InnerText, out fireAlarmSubtype);
        }

        public override string ToString()
        {
            String s = base.ToString();
            s += ("FireAlarm:\n");
            s += (String.Format("  fireAlarmVersion: {0}\n", fireAlarmVersion));
            s += (String.Format("  fireAlarmSubtype: {0}\n", fireAlarmSubtype));
            return s;
        }
    }
}
