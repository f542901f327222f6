/*
 * Reads an audio-video motion alarm's version, channel id and site id from a P2000Message XML
 * string into integer fields, once the AlarmMessage base constructor has run on the same input,
 * and appends them to the base text in ToString.
 */
using System;
using System.Xml;
using System.Xml.Serialization;


namespace Talrator.EvraBex.Server.SDKDriver
{
    public class AVMotionAlarm : AlarmMessage
    {
        public int AVMotionAlarmVersion;
        public int AVChannelID;
        public int AVSiteID;

        public AVMotionAlarm(string XML, string timezoneId): base(XML, timezoneId)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(XML);

            // Paths are relative to the document, so the root element must be P2000Message; an
            // absent node leaves the field at 0, and text that int.TryParse rejects also sets it
            // to 0.
            XmlNode dataNode = doc.SelectSingleNode("P2000Message/MessageDetails/AVDetails/AVMotionAlarmVersion");
            if (dataNode != null) int.TryParse(dataNode.InnerText, out AVMotionAlarmVersion);

            dataNode = doc.SelectSingleNode("P2000Message/MessageDetails/AVDetails/AVChannelID");
            if (dataNode != null) int.TryParse(dataNode.InnerText, out AVChannelID);

            dataNode = doc.SelectSingleNode("P2000Message/MessageDetails/AVDetails/AVSiteID");
            if (dataNode != null) int.TryParse(dataNode.InnerText, out AVSiteID);
        }

        public override string ToString()
        {
            String s = base.ToString();
            s += ("AVMotionAlarm:\n");
            s += (String.Format("  AVMotionAlarmVersion: {0}\n", AVMotionAlarmVersion));
            s += (String.Format("  AVChannelID: {0}\n", AVChannelID));
            s += (String.Format("  AVSiteID: {0}\n", AVSiteID));
            return s;
        }
    }
}
