/*
 * Adds the integer TimedOverride value to a real-time data message; JCIP2000Messages.Parse picks
 * this class only when neither CardholderID nor ElevatorID is present, and an unparseable value
 * leaves 0.
 */
using System.Xml;

namespace Talrator.EvraBex.Server.SDKDriver
{
    public class TimeOverrideData : RealTimeDataMessage
    {
        public int timedOverride;

        public TimeOverrideData(string XML, string timezoneId) : base(XML, timezoneId)
        {
            var xml = new XmlDocument();
            xml.XmlResolver = null;
            xml.LoadXml(XML);

            XmlNode xmlNode = xml.SelectSingleNode("P2000Message/MessageDetails/TimedOverride");
            if (xmlNode != null)
                int.TryParse(xmlNode.InnerText, out this.timedOverride);
        }
    }
}
