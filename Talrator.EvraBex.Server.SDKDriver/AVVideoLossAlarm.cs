/*
 * Builds a video-loss alarm from one message XML string. The base constructor runs first on the
 * same string. This constructor then loads the string again into its own XmlDocument and reads
 * three integers from the AVDetails block. ToString appends those values under a type header after
 * the base text.
 */
using System;
using System.Xml;
using System.Xml.Serialization;


namespace Talrator.EvraBex.Server.SDKDriver
{
    /// <summary>
    /// Video loss on an AV channel; same AVDetails layout as the motion and dry contact alarms.
    /// </summary>
    public class AVVideoLossAlarm : AlarmMessage
    {
        public int AVVideoLossAlarmVersion;
        public int AVChannelID;
        public int AVSiteID;

        public AVVideoLossAlarm(string XML, string timezoneId): base(XML, timezoneId)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, LoadXml does not fetch any external DTD or entity that the message
            // names.
            doc.XmlResolver = null;
            doc.LoadXml(XML);

            XmlNode dataNode = doc.SelectSingleNode("P2000Message/MessageDetails/AVDetails/AVVideoLossAlarmVersion");
            // Missing or non-numeric values leave 0.
            if (dataNode != null) int.TryParse(dataNode.InnerText, out AVVideoLossAlarmVersion);

            dataNode = doc.SelectSingleNode("P2000Message/MessageDetails/AVDetails/AVChannelID");
            if (dataNode != null) int.TryParse(dataNode.InnerText, out AVChannelID);

            dataNode = doc.SelectSingleNode("P2000Message/MessageDetails/AVDetails/AVSiteID");
            if (dataNode != null) int.TryParse(dataNode.InnerText, out AVSiteID);
        }

        /// <summary>
        /// Each line has a two-space indent and ends in a newline, so the block stacks neatly under
        /// the base text.
        /// </summary>
        public override string ToString()
        {
            String s = base.ToString();
            s += ("AVVideoLossAlarm:\n");
            s += (String.Format("  AVVideoLossAlarmVersion: {0}\n", AVVideoLossAlarmVersion));
            s += (String.Format("  AVChannelID: {0}\n", AVChannelID));
            s += (String.Format("  AVSiteID: {0}\n", AVSiteID));
            return s;
        }
    }
}
