/*
 * Reads an alarm's audio-video dry contact details from a P2000Message XML string into integer
 * fields: a version number plus channel and site ids. This happens after the AlarmMessage base
 * constructor runs on the same XML and zone id, and ToString appends the values to the base text.
 */
using System;
using System.Xml;
using System.Xml.Serialization;


namespace Talrator.EvraBex.Server.SDKDriver
{
    public class AVDryContactAlarm : AlarmMessage
    {
        public int AVDryContactAlarmVersion;
        public int AVChannelID;
        public int AVSiteID;

        public AVDryContactAlarm(string XML, string timezoneId): base(XML, timezoneId)
        {
            // Loads its own copy of the XML with no XmlResolver, so external DTDs and entities are
            // not fetched; text that is not well-formed XML throws out of the constructor.
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(XML);

            XmlNode dataNode = doc.SelectSingleNode("P2000Message/MessageDetails/AVDetails/AVDryContactAlarmVersion");
            if (dataNode != null) int.TryParse(dataNode.InnerText, out AVDryContactAlarmVersion);

            dataNode = doc.SelectSingleNode("P2000Message/MessageDetails/AVDetails/AVChannelID");
            if (dataNode != null) int.TryParse(dataNode.InnerText, out AVChannelID);

            dataNode = doc.SelectSingleNode("P2000Message/MessageDetails/AVDetails/AVSiteID");
            if (dataNode != null) int.TryParse(dataNode.InnerText, out AVSiteID);
        }

        public override string ToString()
        {
            String s = base.ToString();
            s += ("AVDryContactAlarm:\n");
            s += (String.Format("  AVDryContactAlarmVersion: {0}\n", AVDryContactAlarmVersion));
            s += (String.Format("  AVChannelID: {0}\n", AVChannelID));
            s += (String.Format("  AVSiteID: {0}\n", AVSiteID));
            return s;
        }
    }
}
