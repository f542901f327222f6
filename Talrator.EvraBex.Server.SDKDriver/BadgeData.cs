/*
 * Turns a real-time badge event message into typed cardholder and interlock fields. The base
 * RealTimeDataMessage constructor fills the common panel, terminal and badge fields first. This
 * constructor then parses the same XML string again and reads the badge-specific elements under
 * P2000Message/MessageDetails. Every element is optional: a missing one leaves its field at the
 * default (0, null, Guid.Empty or Undefined), and ToString appends these fields after the base
 * class output.
 */
using System;
using System.Xml;

namespace Talrator.EvraBex.Server.SDKDriver
{
    public class BadgeData : RealTimeDataMessage
    {
        /// <summary>
        /// Undefined is 0, so it is also the value kept when Direction is missing or fails to
        /// parse; In is 1 and Out is 2.
        /// </summary>
        public enum BadgeDirection { Undefined = 0, In, Out }

        public BadgeDirection direction;
        public bool isBadgeTrace;
        public int issueLevel;
        public int cardHolderID;
        public Guid cardHolderGuid;
        public string cardHolderFirstName;
        public string cardHolderLastName;
        public int cardHolderEmployeeID;
        public int actionInterlockD1;
        public float actionInterlockValue1;
        public int actionInterlockD2;
        public float actionInterlockValue2;

        public BadgeData(string XML, string TimezoneId) : base(XML, TimezoneId)
        {
            var xml = new XmlDocument();
            // Clearing the resolver stops the parser from fetching external DTDs or entities
            // referenced by the message text.
            xml.XmlResolver = null;
            // LoadXml throws XmlException on malformed text, and nothing here catches it, so the
            // exception reaches whoever constructs the object.
            xml.LoadXml(XML);

            XmlNode xmlNode = xml.SelectSingleNode("P2000Message/MessageDetails/Direction");
            if (xmlNode != null)
                Enum.TryParse<BadgeDirection>(xmlNode.InnerText, out this.direction);

            xmlNode = xml.SelectSingleNode("P2000Message/MessageDetails/BadgeTrace");
            if (xmlNode != null)
                this.isBadgeTrace = xmlNode.InnerText.Equals("1");

            xmlNode = xml.SelectSingleNode("P2000Message/MessageDetails/IssueLevel");
            if (xmlNode != null)
                int.TryParse(xmlNode.InnerText, out this.issueLevel);

            xmlNode = xml.SelectSingleNode("P2000Message/MessageDetails/CardholderID");
            if (xmlNode != null)
                int.TryParse(xmlNode.InnerText, out this.cardHolderID);

            xmlNode = xml.SelectSingleNode("P2000Message/MessageDetails/CardholderGuid");
            if (xmlNode != null)
                Guid.TryParse(xmlNode.InnerText, out this.cardHolderGuid);

            xmlNode = xml.SelectSingleNode("P2000Message/MessageDetails/CardholderFirstName");
            if (xmlNode != null)
                this.cardHolderFirstName = xmlNode.InnerText;

            xmlNode = xml.SelectSingleNode("P2000Message/MessageDetails/CardholderLastName");
            if (xmlNode != null)
                this.cardHolderLastName = xmlNode.InnerText;

            xmlNode = xml.SelectSingleNode("P2000Message/MessageDetails/CardholderEmployeeID");
            if (xmlNode != null)
                int.TryParse(xmlNode.InnerText, out this.cardHolderEmployeeID);

            xmlNode = xml.SelectSingleNode("P2000Message/MessageDetails/ActionInterlockID1");
            if (xmlNode != null)
                int.TryParse(xmlNode.InnerText, out this.actionInterlockD1);

            xmlNode = xml.SelectSingleNode("P2000Message/MessageDetails/ActionInterlockValue1");
            if (xmlNode != null)
                float.TryParse(xmlNode.InnerText, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out this.actionInterlockValue1);

            xmlNode = xml.SelectSingleNode("P2000Message/MessageDetails/ActionInterlockID2");
            if (xmlNode != null)
                int.TryParse(xmlNode.InnerText, out this.actionInterlockD2);

            xmlNode = xml.SelectSingleNode("P2000Message/MessageDetails/ActionInterlockValue2");
            if (xmlNode != null)
                float.TryParse(xmlNode.InnerText, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out this.actionInterlockValue2);

        }

        public override string ToString()
        {
            string s = base.ToString();

            s += "BadgeData:\n";
            s += $"  direction: {this.direction}\n";
            s += $"  isBadgeTrace: {this.isBadgeTrace}\n";
            s += $"  issueLevel: {this.issueLevel}\n";
            s += $"  cardHolderID: {this.cardHolderID}\n";
            s += $"  cardHolderGuid: {this.cardHolderGuid}\n";
            // Strings are printed only when their element was present, while numeric, enum and
            // Guid fields are always printed, even at their defaults.
            if (this.cardHolderFirstName != null)
                s += $"  cardHolderFirstName: {this.cardHolderFirstName}\n";
            if (this.cardHolderLastName != null)
                s += $"  cardHolderLastName: {this.cardHolderLastName}\n";
            s += $"  cardHolderEmployeeID: {this.cardHolderEmployeeID}\n";
            s += $"  actionInterlockD1: {this.actionInterlockD1}\n";
            s += $"  actionInterlockValue1: {this.actionInterlockValue1}\n";
            s += $"  actionInterlockD2: {this.actionInterlockD2}\n";
            s += $"  actionInterlockValue2: {this.actionInterlockValue2}\n";
            return s;
        }
    }

}
