/*
 * Pulls system-level audio-video alarm details from a P2000Message XML string: three integers
 * under AVDetails plus an optional description text. They are parsed after the AlarmMessage base
 * constructor has run on the same XML and zone id, and ToString extends the base dump with these
 * values.
 */
using System;
using System.Xml;
using System.Xml.Serialization;


namespace Talrator.EvraBex.Server.SDKDriver
{
    public class AVSystemsAlarm : AlarmMessage
    {
        public int AVSystemAlarmVersion;
        public int AVSystemID;
        public int AVSiteID;
        public string alarmDescription;

        public AVSystemsAlarm(string XML, string timezoneId): base(XML, timezoneId)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(XML);

            XmlNode dataNode = doc.SelectSingleNode("P2000Message/MessageDetails/AVDetails/AVSystemAlarmVersion");
            if (dataNode != null) int.TryParse(dataNode.InnerText, out AVSystemAlarmVersion);

            dataNode = doc.SelectSingleNode("P2000Message/MessageDetails/AVDetails/AVSystemID");
            if (dataNode != null) int.TryParse(dataNode.InnerText, out AVSystemID);

            dataNode = doc.SelectSingleNode("P2000Message/MessageDetails/AVDetails/AVSiteID");
            if (dataNode != null) int.TryParse(dataNode.InnerText, out AVSiteID);

            // InnerText of an empty element is an empty string, not null, so the description line
            // still prints; only a missing element keeps the field null.
            dataNode = doc.SelectSingleNode("P2000Message/MessageDetails/AVDetails/AlarmDescription");
            if (dataNode != null) alarmDescription = dataNode.InnerText;
        }

        public override string ToString()
        {
            String s = base.ToString();
            s += ("AVSystemsAlarm:\n");
            s += (String.Format("  AVSystemAlarmVersion: {0}\n", AVSystemAlarmVersion));
            s += (String.Format("  AVSystemID: {0}\n", AVSystemID));
            s += (String.Format("  AVSiteID: {0}\n", AVSiteID));
            // Integer fields always print, as 0 when absent, while the description line is skipped
            // when its element was missing.
            if (alarmDescription != null) s += (String.Format("  alarmDescription: {0}\n", alarmDescription));
            return s;
        }
    }
}
