/*
 * Reads the elevator type, ID, name, floor and floor name from a real-time data message, on top of
 * the fields RealTimeDataMessage has already parsed, and adds them to the ToString output; missing
 * elements keep their defaults.
 */
using System;
using System.Xml;

namespace Talrator.EvraBex.Server.SDKDriver
{
    public class ElevatorData : RealTimeDataMessage
    {
        /// <summary>
        /// No member has the value 0, so a missing or unparseable ElevatorType leaves the field at
        /// 0, and ToString prints "0" instead of a name.
        /// </summary>
        public enum ElevatorType { Elevator = 1, Cabinet = 2 }

        public ElevatorType elevatorType;
        public int elevatorID;
        public string elevatorName;
        public int elevatorFloor;
        public string elevatorFloorName;

        public ElevatorData(string XML, string timezoneId) : base(XML, timezoneId)
        {
            var xml = new XmlDocument();
            xml.XmlResolver = null;
            xml.LoadXml(XML);

            XmlNode xmlNode = xml.SelectSingleNode("P2000Message/MessageDetails/ElevatorType");
            // Numeric text is accepted as well, so "2" yields Cabinet.
            if (xmlNode != null)
                Enum.TryParse<ElevatorType>(xmlNode.InnerText, out this.elevatorType);

            xmlNode = xml.SelectSingleNode("P2000Message/MessageDetails/ElevatorID");
            if (xmlNode != null)
                int.TryParse(xmlNode.InnerText, out this.elevatorID);

            xmlNode = xml.SelectSingleNode("P2000Message/MessageDetails/ElevatorName");
            if (xmlNode != null)
                this.elevatorName = xmlNode.InnerText;

            xmlNode = xml.SelectSingleNode("P2000Message/MessageDetails/ElevatorFloor");
            if (xmlNode != null)
                int.TryParse(xmlNode.InnerText, out this.elevatorFloor);

            xmlNode = xml.SelectSingleNode("P2000Message/MessageDetails/ElevatorFloorName");
            if (xmlNode != null)
                this.elevatorFloorName = xmlNode.InnerText;
        }

        public override string ToString()
        {
            string s = base.ToString();

            s += "ElevatorData:\n";
            s += $"  elevatorType: {this.elevatorType}\n";
            s += $"  elevatorID: {this.elevatorID}\n";
            // Name fields are skipped when their element was absent; an element that is present
            // but empty prints as an empty value.
            if (this.elevatorName != null)
                s += $"  elevatorName: {this.elevatorName}\n";
            s += $"  elevatorFloor: {this.elevatorFloor}\n";
            if (this.elevatorFloorName != null)
                s += $"  elevatorFloorName: {this.elevatorFloorName}\n";

            return s;
        }

    }
}
