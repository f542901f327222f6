/*
 * Extracts guard tour alarm details from the GuardTourDetails section of a P2000Message XML
 * string: a version number, the tour and station names and a numeric subtype. This runs after the
 * AlarmMessage base constructor has processed the same input. ToString appends these values to the
 * base dump, omitting names that were absent.
 */
using System;
using System.Xml;
using System.Xml.Serialization;


namespace Talrator.EvraBex.Server.SDKDriver
{
    public class GuardTourAlarm : AlarmMessage
    {
        public int guardTourAlarmVersion;

        public String tourName;
        public String stationName;

        public int guardTourAlarmSubtype;
        public GuardTourAlarm(string XML, string timezoneId): base(XML, timezoneId)
        {
            // Reads from its own XmlDocument with external resolution turned off; each lookup is
            // independent, so any subset of the four elements may be present.
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(XML);

            XmlNode dataNode = doc.SelectSingleNode("P2000Message/MessageDetails/GuardTourDetails/GuardTourAlarmVersion");
            if (dataNode != null) int.TryParse(dataNode.InnerText, out guardTourAlarmVersion);

            dataNode = doc.SelectSingleNode("P2000Message/MessageDetails/GuardTourDetails/TourName");
            if (dataNode != null) tourName = dataNode.InnerText;

            dataNode = doc.SelectSingleNode("P2000Message/MessageDetails/GuardTourDetails/StationName");
            if (dataNode != null) stationName = dataNode.InnerText;

            dataNode = doc.SelectSingleNode("P2000Message/MessageDetails/GuardTourDetails/GuardTourAlarmSubtype");
            // A subtype that is missing or not an integer stays 0, which ToString prints like any
            // real value.
            if (dataNode != null) int.TryParse(dataNode.InnerText, out guardTourAlarmSubtype);
        }

        public override string ToString()
        {
            String s = base.ToString();
            s += ("GuardTourAlarm:\n");
            s += (String.Format("  guardTourAlarmVersion: {0}\n", guardTourAlarmVersion));
            if (tourName != null) s += (String.Format("  tourName: {0}\n", tourName));
            if (stationName != null) s += (String.Format("  stationName: {0}\n", stationName));
            s += (String.Format("  guardTourAlarmSubtype: {0}\n", guardTourAlarmSubtype));
            return s;
        }
    }
}
