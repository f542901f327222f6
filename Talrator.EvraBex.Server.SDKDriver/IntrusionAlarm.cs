/*
 * Reads an intrusion alarm's version and numeric subtype from the IntrusionDetails section of a
 * P2000Message XML string, after the AlarmMessage base constructor has run on the same XML and
 * zone id. ToString adds both values to the base text.
 */
using System;
using System.Xml;
using System.Xml.Serialization;


namespace Talrator.EvraBex.Server.SDKDriver
{
    public class IntrusionAlarm : AlarmMessage
    {
        public int intrusionAlarmVersion;
        public int intrusionAlarmSubType;

        public IntrusionAlarm(string XML, string timezoneId): base(XML, timezoneId)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(XML);

            XmlNode dataNode = doc.SelectSingleNode("P2000Message/MessageDetails/IntrusionDetails/IntrusionAlarmVersion");
            if (dataNode != null) int.TryParse(dataNode.InnerText, out intrusionAlarmVersion);

            dataNode = doc.SelectSingleNode("P2000Message/MessageDetails/IntrusionDetails/IntrusionAlarmSubtype");
            // The element is spelled IntrusionAlarmSubtype in the XML; a missing or non-integer
            // value leaves the field at 0.
            if (dataNode != null) int.TryParse(dataNode.InnerText, out intrusionAlarmSubType);
        }

        public override string ToString()
        {
            String s = base.ToString();
            s += ("IntrusionAlarm:\n");
            s += (String.Format("  intrusionAlarmVersion: {0}\n", intrusionAlarmVersion));
            s += (String.Format("  intrusionAlarmSubType: {0}\n", intrusionAlarmSubType));
            return s;
        }
    }
}
