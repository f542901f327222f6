/*
 * Builds a loop tamper alarm from a message XML string. The base constructor parses the shared
 * fields first. This constructor then loads the same string into a separate XmlDocument and reads
 * three integers and one flag from LoopTamperDetails. Any field whose element is missing or
 * unparsable keeps its default of 0 or false, and ToString appends all four below the base text.
 */
using System;
using System.Xml;
using System.Xml.Serialization;


namespace Talrator.EvraBex.Server.SDKDriver
{
    /// <summary>
    /// Loop tamper alarm from LoopTamperDetails.
    /// </summary>
    public class LoopTamperAlarm : AlarmMessage
    {
        public int loopTamperAlarmVersion;
        public int loopID;
        public int loopNumber;
        /// <summary>
        /// Flag that is true only when TamperAlarm holds exactly "1".
        /// </summary>
        public bool isTamperAlarm;

        public LoopTamperAlarm(string XML, string timezoneId): base(XML, timezoneId)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            // LoadXml throws XmlException on malformed input, so construction fails instead of
            // producing an object with default fields.
            doc.LoadXml(XML);

            XmlNode dataNode = doc.SelectSingleNode("P2000Message/MessageDetails/LoopTamperDetails/LoopTamperAlarmVersion");
            if (dataNode != null) int.TryParse(dataNode.InnerText, out loopTamperAlarmVersion);

            // LoopID and LoopNumber are read separately and both kept. A failed parse of either
            // leaves 0, so a LoopNumber of "A3" gives 0.
            dataNode = doc.SelectSingleNode("P2000Message/MessageDetails/LoopTamperDetails/LoopID");
            if (dataNode != null) int.TryParse(dataNode.InnerText, out loopID);

            dataNode = doc.SelectSingleNode("P2000Message/MessageDetails/LoopTamperDetails/LoopNumber");
            if (dataNode != null) int.TryParse(dataNode.InnerText, out loopNumber);

            dataNode = doc.SelectSingleNode("P2000Message/MessageDetails/LoopTamperDetails/TamperAlarm");
            // Any other text, or a missing element, leaves false.
            if (dataNode != null) isTamperAlarm = dataNode.InnerText.Equals("1");
        }

        public override string ToString()
        {
            String s = base.ToString();
            s += ("LoopTamperAlarm:\n");
            s += (String.Format("  loopTamperAlarmVersion: {0}\n", loopTamperAlarmVersion));
            // Prints loopNumber before loopID, the reverse of the parse order.
            s += (String.Format("  loopNumber: {0}\n", loopNumber));
            s += (String.Format("  loopID: {0}\n", loopID));
            s += (String.Format("  isTamperAlarm: {0}\n", isTamperAlarm));
            return s;
        }
    }
}
