/*
 * Picks the concrete message class for a raw P2000Message XML string and wraps the result with its
 * runtime Type and the original text. Parse reads MessageBase/MessageType to choose among the
 * alarm, audit and real-time families. Within the alarm and real-time families it probes
 * MessageDetails for a marker element; the first marker found decides the class, and a family with
 * no marker falls back to its base class. The chosen constructor receives the same XML and
 * TimezoneId and parses them itself; the real-time classes each load the document again.
 */
using System;
using System.Xml;

namespace Talrator.EvraBex.Server.SDKDriver
{
    /// <summary>
    /// Result holder: message is the decoded object, messageType is its runtime type, and
    /// originalXML is the exact input string.
    /// </summary>
    public class JCIP2000Messages
    {
        public object message;
        public Type messageType;
        public string originalXML;

        /// <summary>
        /// Returns null when the MessageType value matches none of the handled cases; every other
        /// path returns a filled instance. Exceptions from LoadXml or from the message constructors
        /// are not caught here.
        /// </summary>
        public static JCIP2000Messages Parse(string XML, string TimezoneId)
        {
            JCIP2000Messages ret = new JCIP2000Messages();
            ret.originalXML = XML;

            var xml = new XmlDocument();
            xml.XmlResolver = null;
            xml.LoadXml(XML);

            int messageTypeID;
            // The MessageType element must exist, because InnerText is read straight off the
            // lookup result; text that is not an integer leaves messageTypeID at 0 before the
            // cast.
            int.TryParse(xml.SelectSingleNode("P2000Message/MessageBase/MessageType").InnerText, out messageTypeID);

            switch ((BaseMessage.MessageType)messageTypeID)
            {
                case BaseMessage.MessageType.AlarmMessage:
                    {
                        // The probes run in a fixed order, so a message holding both
                        // AreaAlarmVersion and, for example, AVBehaviorAlarmVersion becomes an
                        // AreaAlarm. New alarm kinds must go before the generic fallback block to
                        // be reached.
                        if (xml.SelectSingleNode("P2000Message/MessageDetails/AreaDetails/AreaAlarmVersion") != null)
                        {
                            AreaAlarm message = new AreaAlarm(XML, TimezoneId);
                            ret.messageType = message.GetType();
                            ret.message = message;
                            return ret;
                        }
                        if (xml.SelectSingleNode("P2000Message/MessageDetails/AVDetails/AVBehaviorAlarmVersion") != null)
                        {
                            AVBehaviorAlarm message = new AVBehaviorAlarm(XML, TimezoneId);
                            ret.messageType = message.GetType();
                            ret.message = message;
                            return ret;
                        }
                        if (xml.SelectSingleNode("P2000Message/MessageDetails/AVDetails/AVDryContactAlarmVersion") != null)
                        {
                            AVDryContactAlarm message = new AVDryContactAlarm(XML, TimezoneId);
                            ret.messageType = message.GetType();
                            ret.message = message;
                            return ret;
                        }
                        if (xml.SelectSingleNode("P2000Message/MessageDetails/AVDetails/AVMotionAlarmVersion") != null)
                        {
                            AVMotionAlarm message = new AVMotionAlarm(XML, TimezoneId);
                            ret.messageType = message.GetType();
                            ret.message = message;
                            return ret;
                        }
                        if (xml.SelectSingleNode("P2000Message/MessageDetails/AVDetails/AVSystemAlarmVersion") != null)
                        {
                            AVSystemsAlarm message = new AVSystemsAlarm(XML, TimezoneId);
                            ret.messageType = message.GetType();
                            ret.message = message;
                            return ret;
                        }
                        if (xml.SelectSingleNode("P2000Message/MessageDetails/AVDetails/AVVideoLossAlarmVersion") != null)
                        {
                            AVVideoLossAlarm message = new AVVideoLossAlarm(XML, TimezoneId);
                            ret.messageType = message.GetType();
                            ret.message = message;
                            return ret;
                        }
                        if (xml.SelectSingleNode("P2000Message/MessageDetails/GuardTourDetails/GuardTourAlarmVersion") != null)
                        {
                            GuardTourAlarm message = new GuardTourAlarm(XML, TimezoneId);
                            ret.messageType = message.GetType();
                            ret.message = message;
                            return ret;
                        }
                        if (xml.SelectSingleNode("P2000Message/MessageDetails/InputDetails/InputPointAlarmVersion") != null)
                        {
                            InputPointAlarm message = new InputPointAlarm(XML, TimezoneId);
                            ret.messageType = message.GetType();
                            ret.message = message;
                            return ret;
                        }
                        if (xml.SelectSingleNode("P2000Message/MessageDetails/IntrusionDetails/IntrusionAlarmVersion") != null)
                        {
                            IntrusionAlarm message = new IntrusionAlarm(XML, TimezoneId);
                            ret.messageType = message.GetType();
                            ret.message = message;
                            return ret;
                        }
                        if (xml.SelectSingleNode("P2000Message/MessageDetails/LoopTamperDetails/LoopTamperAlarmVersion") != null)
                        {
                            LoopTamperAlarm message = new LoopTamperAlarm(XML, TimezoneId);
                            ret.messageType = message.GetType();
                            ret.message = message;
                            return ret;
                        }
                        if (xml.SelectSingleNode("P2000Message/MessageDetails/MusterDetails/MusterAlarmVersion") != null)
                        {
                            MusterAlarm message = new MusterAlarm(XML, TimezoneId);
                            ret.messageType = message.GetType();
                            ret.message = message;
                            return ret;
                        }
                        if (xml.SelectSingleNode("P2000Message/MessageDetails/FireAlarmDetails/FireAlarmVersion") != null)
                        {
                            FireAlarm message = new FireAlarm(XML, TimezoneId);
                            ret.messageType = message.GetType();
                            ret.message = message;
                            return ret;
                        }

                        {
                            // Reached only when no alarm marker matched, giving a plain
                            // AlarmMessage with just the common alarm fields.
                            AlarmMessage message = new AlarmMessage(XML, TimezoneId);
                            ret.messageType = message.GetType();
                            ret.message = message;
                            return ret;
                        }
                    }

                case BaseMessage.MessageType.AuditMessage:
                    {
                        AuditMessage message = new AuditMessage(XML, TimezoneId);
                        ret.messageType = message.GetType();
                        ret.message = message;
                        return ret;
                    }

                case BaseMessage.MessageType.RealTimeDataMessage:
                    {
                        // CardholderID is tested before ElevatorID and TimedOverride, so a
                        // real-time message carrying a cardholder is always decoded as BadgeData,
                        // even if it also has elevator or override elements.
                        if (xml.SelectSingleNode("P2000Message/MessageDetails/CardholderID") != null)
                        {
                            BadgeData message = new BadgeData(XML, TimezoneId);
                            ret.messageType = message.GetType();
                            ret.message = message;
                            return ret;
                        }
                        if (xml.SelectSingleNode("P2000Message/MessageDetails/ElevatorID") != null)
                        {
                            ElevatorData message = new ElevatorData(XML, TimezoneId);
                            ret.messageType = message.GetType();
                            ret.message = message;
                            return ret;
                        }
                        if (xml.SelectSingleNode("P2000Message/MessageDetails/TimedOverride") != null)
                        {
                            TimeOverrideData message = new TimeOverrideData(XML, TimezoneId);
                            ret.messageType = message.GetType();
                            ret.message = message;
                            return ret;
                        }

                        {
                            // With none of the three markers, the message is still returned as a
                            // RealTimeDataMessage carrying the shared panel, terminal and badge
                            // fields.
                            RealTimeDataMessage message = new RealTimeDataMessage(XML, TimezoneId);
                            ret.messageType = message.GetType();
                            ret.message = message;
                            return ret;
                        }
                    }

                default:
                    // Callers must handle a null result for unhandled message types.
                    return null;
            }
        }

        public override string ToString()
        {
            // Relies on messageType being set, which Parse does for every instance it returns.
            var s = $"{this.messageType.ToString()}: ";
            if (this.message != null)
                s += this.message.ToString();
            else
                s += (this.originalXML != null ? this.originalXML : "<none>");
            return s;
        }


    }
}
