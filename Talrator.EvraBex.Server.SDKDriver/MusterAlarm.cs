/*
 * Builds a muster alarm from a message XML string. The base constructor parses it first, then this
 * constructor reloads it and reads a version, a zone name and a hardware status from
 * MusterDetails. ToString appends all three below the base text in the order they were parsed.
 */
using System;
using System.Xml;
using System.Xml.Serialization;


namespace Talrator.EvraBex.Server.SDKDriver
{
    /// <summary>
    /// Muster alarm for a zone, with a raw hardware status code.
    /// </summary>
    public class MusterAlarm : AlarmMessage
    {
        public int musterAlarmVersion;

        public String zoneName;

        /// <summary>
        /// Kept as the raw int from the message; no decoding of its meaning happens here.
        /// </summary>
        public int hardwareStatus;

        public MusterAlarm(string XML, string timezoneId): base(XML, timezoneId)
        {
            XmlDocument doc = new XmlDocument();
            // No resolver, so LoadXml fetches no external entities or DTDs.
            doc.XmlResolver = null;
            doc.LoadXml(XML);

            // A missing or non-numeric version leaves 0.
            XmlNode dataNode = doc.SelectSingleNode("P2000Message/MessageDetails/MusterDetails/MusterAlarmVersion");
            if (dataNode != null) int.TryParse(dataNode.InnerText, out musterAlarmVersion);

            dataNode = doc.SelectSingleNode("P2000Message/MessageDetails/MusterDetails/ZoneName");
            // Left null if absent; ToString prints this line anyway, with an empty value.
            if (dataNode != null) zoneName = dataNode.InnerText;

            dataNode = doc.SelectSingleNode("P2000Message/MessageDetails/MusterDetails/HardwareStatus");
            // Non-numeric status leaves 0.
            if (dataNode != null) int.TryParse(dataNode.InnerText, out hardwareStatus);
        }

        public override string ToString()
        {
            String s = base.ToString();
            s += ("MusterAlarm:\n");
            s += (String.Format("  musterAlarmVersion: {0}\n", musterAlarmVersion));
            s += (String.Format("  zoneName: {0}\n", zoneName));
            s += (String.Format("  hardwareStatus: {0}\n", hardwareStatus));
            return s;
        }
    }
}
