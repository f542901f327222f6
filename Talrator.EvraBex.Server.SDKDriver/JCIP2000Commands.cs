/*
 * Turns calls for the server's alarm, badge, cardholder, door, event, heartbeat, input, output,
 * panel, partition and terminal commands into XML-RPC methodCall text, and turns the
 * methodResponse text that comes back into plain objects, booleans or counts. Each command method
 * follows the same path: it puts Username, Password and its arguments into an array in positional
 * order, then serialises them with one of three builders. GenerateXMLForCommand sends every value
 * as a string, GenerateCommandObjects tags values by runtime type, and GenerateCommand sends a
 * final i4. The method then passes the text to the caller's SendCommand delegate, which does the
 * transport and returns the reply. Finally ReadBooleanResponse, ReadStringResponse or a per-type
 * parser reads the reply by walking params, array, struct and member nodes and matching member
 * names. No state survives between calls, and only CardHolderGetList without a count makes two
 * round trips, count first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Drawing;

namespace Talrator.EvraBex.Server.SDKDriver
{
    /// <summary>
    /// Holds the shared request builders and reply readers as private statics, and every class
    /// below is nested inside it, which is what lets them call these private members directly.
    /// Every command method takes Username and Password as its first two arguments and the
    /// SendCommand callback as its last. No static field exists here, so calls do not depend on
    /// each other and can be made in any order.
    /// </summary>
    public class JCIP2000Commands
    {
        /// <summary>
        /// Builds an XML-RPC methodCall in which every parameter is sent as an untyped value, which
        /// XML-RPC reads as a string. Each parameter is escaped for XML. The command name is
        /// inserted as given, so it must be a plain method name with no markup characters.
        /// </summary>
        private static string GenerateXMLForCommand(string Command, string[] Params)
        {
            // Starts empty, so a zero-length Params array leaves it empty and the request carries
            // an empty params element with no entries at all.
            string parameters = "";
            // Parameters are sent in array order, and the server matches them by position, so the
            // order callers build Params in is part of the protocol.
            for (int i=0; i<Params.Length; i++){
                // Escaping turns characters such as & and < into entities, so a password like
                // "a<b" cannot break the request XML.
                parameters += string.Format("<param><value>{0}</value></param>", System.Security.SecurityElement.Escape(Params[i]));
            }
            // With Command "DoorLock" and Params {"u","p","x"}, the result is a single line: the
            // XML declaration, methodName DoorLock, then three param elements holding u, p and x
            // in that order. No whitespace or line breaks are added between elements.
            return string.Format("<?xml version=\"1.0\"?><methodCall><methodName>{0}</methodName><params>{1}</params></methodCall>", Command, parameters);
        }
        /// <summary>
        /// Builds a methodCall with typed values chosen by each parameter's runtime type. Int32,
        /// Boolean, Double and DateTime get their XML-RPC type tags. Anything else, including Guid
        /// and enum names already turned into text, is sent as an escaped string.
        /// </summary>
        private static string GenerateCommandObjects(string Command, object[] Params)
        {
            //<i4> int32
            //<boolean> TRUE/FALSE
            //<double> float64
            //<dateTime.iso8601> ISO8601 format date/time
            string parameters = "";
            // Enums must be cast to int or converted to text before they reach this method. A
            // boxed enum is not Int32, so it would fall through to the string branch and be sent
            // as its name.
            foreach (var param in Params)
            {
                // The type tests are exact. A long, short or float does not match any branch and
                // is sent as a string.
                if (param is Int32)
                {
                    // Int32 values reach this branch only when boxed as int. For example, the
                    // ItemStates value Ignore, once cast to int, is written as <i4>-1</i4>.
                    parameters += string.Format("<param><value><i4>{0}</i4></value></param>", param.ToString());
                }
                else if (param is Boolean)
                {
                    // Boolean.ToString puts the text True or False inside the tag. The door
                    // methods that carry flags pass 1 or 0 as ints instead, so their flags go
                    // through the i4 branch above.
                    parameters += string.Format("<param><value><boolean>{0}</boolean></value></param>", param.ToString());
                }
                else if (param is Double)
                {
                    // The text comes from double.ToString with the thread's current culture, so
                    // the decimal separator written here follows that culture's settings.
                    parameters += string.Format("<param><value><double>{0}</double></value></param>", param.ToString());
                }
                else if (param is DateTime)
                {
                    // The compact yyyyMMddTHH:mm:ss form, the one the door status reply is parsed
                    // with.
                    parameters += string.Format("<param><value><dateTime.iso8601>{0}</dateTime.iso8601></value></param>", ((DateTime)param).ToString("yyyyMMdd\\THH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));
                }
                else
                {
                    // String
                    parameters += string.Format("<param><value>{0}</value></param>", System.Security.SecurityElement.Escape(param.ToString()));
                }
            }
            // The result has the same shape as the output of GenerateXMLForCommand, and only the
            // markup inside each value differs. A null element in Params matches none of the type
            // tests and reaches param.ToString() in the string branch, which throws
            // NullReferenceException. Callers therefore need an empty string where they have no
            // text.
            return string.Format("<?xml version=\"1.0\"?><methodCall><methodName>{0}</methodName><params>{1}</params></methodCall>", Command, parameters);
        }

        /// <summary>
        /// Returns the raw reply XML unchanged, so callers of string-returning commands get the
        /// whole methodResponse document, not an extracted value.
        /// </summary>
        private static string ReadStringResponse(string Response)
        {
            return Response;
        }

        /// <summary>
        /// Success means the reply carries an i4 as its first return value. The number itself is
        /// never read, so 0 and 1 both count as true. A fault reply, or a result of any other type,
        /// gives false. Malformed XML throws from LoadXml instead of returning false.
        /// </summary>
        private static bool ReadBooleanResponse(string Response)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, DTDs and external entities in the reply are not fetched while the
            // XML loads.
            doc.XmlResolver = null;
            // LoadXml needs the whole reply as one well-formed document. An empty string or a
            // truncated reply throws XmlException here, before the success check runs, so callers
            // see an exception and not a false return.
            doc.LoadXml(Response);
            // The path is relative to the document node, so the reply root must be methodResponse.
            if (doc.SelectSingleNode("methodResponse/params/param/value/i4") != null) return true;
            else return false;
        }

        //----------------------- ALARM ----------------------------------
        public class Alarm
        {
            /// <summary>
            /// Holds one alarm as read from an AlarmGetList reply. ParseAlarmList fills these
            /// public fields by matching struct member names, and a field whose member is absent
            /// from the reply keeps its default: null for strings, Guid.Empty, 0, false or
            /// DateTime.MinValue.
            /// </summary>
            public string ItemName;
            public Guid ItemGuid;
            public Guid PartitionGuid;
            public string PartitionName;
            /// <summary>
            /// Set to true only when the Public member's text is exactly "1". The texts "0", "true"
            /// and an empty value all give false.
            /// </summary>
            public Boolean IsPublic;
            public string AlarmInstruction;
            public AlarmTypes AlarmType;
            /// <summary>
            /// Read with int.TryParse, so text that is not an integer leaves 0 here. It is parsed
            /// separately from AlarmType, which has its own member, and nothing checks that the two
            /// agree.
            /// </summary>
            public int AlarmTypeID;
            public Guid AlarmTypeGuid;
            public string AlarmCategory;
            public int AlarmPriority;
            public int AlarmEscalationLevel;
            public AlarmStates AlarmState;
            /// <summary>
            /// Parsed with DateTime.TryParse in the current culture. Text that does not parse is
            /// stored as DateTime.MinValue, because TryParse assigns its out argument even when it
            /// fails.
            /// </summary>
            public DateTime AlarmStateTime;
            public AlarmStates AlarmItemState;
            public DateTime AlarmItemStateTime;
            public AlarmStates AlarmCompletionItemState;
            public Boolean IsAlarmAckRequired;
            public Boolean IsAlarmResponseRequired;

            /// <summary>
            /// Numbering starts at 1, so an AlarmStates field that was never set, or whose text
            /// failed to parse, holds 0, which is none of the named states.
            /// </summary>
            public enum AlarmStates { Completed = 1, Responding = 2, Ack = 3, Pending = 4 };
            /// <summary>
            /// Enum.TryParse accepts either a member name such as "LoopTamper" or its number as
            /// text such as "9". A number outside 1 to 17, for example "99", still parses and
            /// yields an unnamed value, not a failure.
            /// </summary>
            public enum AlarmTypes { Generic = 1, PanelInputPoint = 2, Area = 3, Guardtour = 4, MusterRunning = 5, MusterZoneStatus = 6, MusterWhenDisabled = 7, MusterAborted = 8, LoopTamper = 9, Event=10, G3Event = 11, AvMotion=12, AvBehavior = 13, AvVideoloss = 14, AvDrycontact = 15, AvSystem = 16, IntrusionZone = 17 };

            /// <summary>
            /// A null PartitionGuid is sent as an empty string. Otherwise the nullable's ToString
            /// gives the plain guid text.
            /// </summary>
            public static List<Alarm> AlarmGetList(string Username, string Password, Guid? PartitionGuid, SendCommand Callback) 
            {
                // A plain Guid argument binds to the string-returning overload further down,
                // because an exact Guid match beats the conversion to Guid?. Pass a Guid?
                // variable, or cast, to get a parsed list. A literal null argument is ambiguous
                // between this overload and the string one, so it needs a cast such as
                // (Guid?)null.
                string[] Params = { Username, Password, PartitionGuid != null ? PartitionGuid.ToString() : "" };
                // All three values go out as untyped strings, so the guid travels in its
                // hyphenated 36-character text form.
                string Command = GenerateXMLForCommand("AlarmGetList", Params);
                // The callback does the transport synchronously, and this method continues only
                // once it returns the reply text. Any exception the callback throws passes
                // straight to the caller, because nothing here catches it.
                string ResponseText = Callback(Command);
                return ParseAlarmList(ResponseText);
            }

            /// <summary>
            /// This overload calls the ByName command with PartitionName as given. A null name goes
            /// through SecurityElement.Escape, which returns null for null, so the value element is
            /// sent empty.
            /// </summary>
            public static List<Alarm> AlarmGetList(string Username, string Password, string PartitionName, SendCommand Callback)
            {
                string[] Params = { Username, Password, PartitionName };
                string Command = GenerateXMLForCommand("AlarmGetListByName", Params);
                string ResponseText = Callback(Command);
                return ParseAlarmList(ResponseText);
            }
            
            /// <summary>
            /// Reads an XML-RPC array of structs and returns one Alarm per array element. Member
            /// names that are not recognised are skipped, and an empty array gives an empty list,
            /// not null.
            /// </summary>
            private static List<Alarm> ParseAlarmList(string response)
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(response);
                // Each match is one element of the array returned as the param value. If the reply
                // carries a struct instead of an array, or is a fault reply with no params
                // element, nothing matches and the method returns an empty list.
                XmlNodeList Alarms = doc.SelectNodes("methodResponse/params/param/value/array/data/value");
                List<Alarm> AlarmList = new List<Alarm>();
                if (Alarms != null)
                {
                    // Elements are processed in reply order and each one adds exactly one Alarm,
                    // so a list index matches the element's position in the reply array.
                    foreach (XmlNode Alarm in Alarms)
                    {
                        // A new object is created per element, so no field value carries over from
                        // one alarm to the next.
                        Alarm P = new Alarm();
                        // If an element holds more than one struct, their members are merged into
                        // the same object, and the later value wins.
                        XmlNodeList Members = Alarm.SelectNodes("struct");
                        if (Members != null)
                        {
                            foreach (XmlNode Member in Members)
                            {
                                // Only the direct member children of each struct are read. A
                                // member nested inside a deeper struct is not visited.
                                XmlNodeList props = Member.SelectNodes("member");
                                if (props != null)
                                {
                                    foreach (XmlNode prop in props)
                                    {
                                        XmlNode name = prop.SelectSingleNode("name");
                                        XmlNode value = prop.SelectSingleNode("value");
                                        // A member that lacks either a name element or a value
                                        // element is skipped, and the parse does not fail.
                                        if (name != null && value != null)
                                        {
                                            // Names are compared exactly and with case, so a
                                            // member called "itemname" falls through every branch
                                            // and is ignored. InnerText of a value includes the
                                            // text of any type tag inside it, so
                                            // <value><string>x</string></value> and
                                            // <value>x</value> both read as x.
                                            if (name.InnerText == "ItemName")
                                            {
                                                P.ItemName = value.InnerText;
                                            }
                                            else if (name.InnerText == "ItemGuid")
                                            {
                                                // An empty string maps to Guid.Empty. Any other text
                                                // that is not a guid makes the Guid constructor
                                                // throw a FormatException, which aborts the whole
                                                // list.
                                                P.ItemGuid = value.InnerText != "" ? new Guid(value.InnerText) : new Guid();
                                            }
                                            else if (name.InnerText == "PartitionGuid")
                                            {
                                                P.PartitionGuid = value.InnerText != "" ? new Guid(value.InnerText) : new Guid();
                                            }
                                            else if (name.InnerText == "PartitionName")
                                            {
                                                P.PartitionName = value.InnerText;
                                            }
                                            else if (name.InnerText == "Public") P.IsPublic = (value.InnerText == "1");
                                            else if (name.InnerText == "AlarmInstruction") P.AlarmInstruction = value.InnerText;
                                            else if (name.InnerText == "AlarmType") Enum.TryParse<AlarmTypes>(value.InnerText, out P.AlarmType);
                                            else if (name.InnerText == "AlarmTypeID") int.TryParse(value.InnerText, out P.AlarmTypeID);
                                            else if (name.InnerText == "AlarmTypeGuid")
                                            {
                                                P.AlarmTypeGuid = value.InnerText != "" ? new Guid(value.InnerText) : new Guid();
                                            }
                                            else if (name.InnerText == "AlarmCategory") P.AlarmCategory = value.InnerText;
                                            else if (name.InnerText == "AlarmPriority") int.TryParse(value.InnerText, out P.AlarmPriority);
                                            else if (name.InnerText == "AlarmEscalationLevel") int.TryParse(value.InnerText, out P.AlarmEscalationLevel);
                                            else if (name.InnerText == "AlarmState") Enum.TryParse<AlarmStates>(value.InnerText, out P.AlarmState);
                                            else if (name.InnerText == "AlarmStateTime") DateTime.TryParse(value.InnerText, out P.AlarmStateTime);
                                            else if (name.InnerText == "AlarmItemState") Enum.TryParse<AlarmStates>(value.InnerText, out P.AlarmItemState);
                                            else if (name.InnerText == "AlarmItemStateTime") DateTime.TryParse(value.InnerText, out P.AlarmItemStateTime);
                                            else if (name.InnerText == "AlarmCompletionItemState") Enum.TryParse<AlarmStates>(value.InnerText, out P.AlarmCompletionItemState);
                                            else if (name.InnerText == "AlarmAckRequired") P.IsAlarmAckRequired = (value.InnerText == "1");
                                            else if (name.InnerText == "AlarmResponseRequired") P.IsAlarmResponseRequired = (value.InnerText == "1");
                                        }
                                    }
                                }
                            }
                        }
                        // The Alarm is added even when no member matched. An array element holding
                        // an empty struct therefore still yields an Alarm with every field at its
                        // default.
                        AlarmList.Add(P);
                    }
                }
                return AlarmList;
            }

            /// <summary>
            /// The state comes back as an i4. A fault reply, or a number that does not parse,
            /// gives 0, which is none of the named states.
            /// </summary>
            public static AlarmStates AlarmGetState(string Username, string Password, Guid AlarmGuid, SendCommand Callback)
            {
                // The guid goes through ToString, which gives the hyphenated form, and is sent as
                // an untyped string like the credentials.
                string[] Params = { Username, Password, AlarmGuid.ToString() };
                string Command = GenerateXMLForCommand("AlarmGetState", Params);
                string ResponseText = Callback(Command);
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(ResponseText);
                // Starting at 0 keeps a reply without an i4 distinct from Completed, whose value
                // is 1.
                AlarmStates State = 0;
                // Only an i4 tag matches this path. A state sent under an int tag or as a plain
                // string is not found, and the method returns 0.
                XmlNode StateNode = doc.SelectSingleNode("methodResponse/params/param/value/i4");
                // TryParse turns digit text such as "3" into Ack. A number outside 1 to 4, such as
                // "7", still parses and is returned as an unnamed value.
                if (StateNode != null) Enum.TryParse<AlarmStates>(StateNode.InnerText, out State);
                return State;
            }
            /// <summary>
            /// The alarm guid goes as a string and the state as its i4 number. For example, Ack is
            /// sent as 3.
            /// </summary>
            public static bool AlarmUpdate(string Username, string Password, Guid AlarmGuid, AlarmStates AlarmState, string Response, SendCommand Callback)
            {
                // AlarmGuid is boxed as a Guid, so it falls through to the string branch as its
                // hyphenated text. The cast to int matters, because a boxed AlarmStates would go
                // out as its name. A null Response throws in GenerateCommandObjects, so pass an
                // empty string when there is no response text.
                object[] Params = { Username, Password, AlarmGuid, (int)AlarmState, Response };
                string Command = GenerateCommandObjects("AlarmUpdate", Params);
                string ResponseText = Callback(Command);
                return ReadBooleanResponse(ResponseText);
            }
            public static string AlarmCreate(string Username, string Password, Guid AlarmType, Guid PartitionGuid, SendCommand Callback)
            {
                // Holds fourteen positional values. The two guids go out as strings through the
                // fallback branch, the five ints 0, 10, 1, 0 and 0 go as i4, and the remaining
                // seven texts go as escaped strings. Only AlarmType and PartitionGuid change
                // between calls, and the rest are written here as constants.
                object[] Params = { Username, Password, AlarmType, PartitionGuid, 0, "Test", "Description", "", 10, "", "", 1, 0, 0 };
                string Command = GenerateCommandObjects("AlarmCreate", Params);
                string ResponseText = Callback(Command);
                // Returns the whole methodResponse text, so callers must pull any returned value
                // out of the XML themselves.
                return ReadStringResponse(ResponseText);
            }
            /// <summary>
            /// Unlike the overload taking Guid?, this one returns the raw reply text and does not
            /// build Alarm objects.
            /// </summary>
            public static string AlarmGetList(string Username, string Password, Guid PartitionGuid, SendCommand Callback)
            {
                // The partition guid goes through GenerateCommandObjects, which sends it as a
                // plain string through the fallback branch. The request text is therefore the same
                // as the one the Guid? overload sends for a non-null guid.
                object[] Params = { Username, Password, PartitionGuid };
                string Command = GenerateCommandObjects("AlarmGetList", Params);
                string ResponseText = Callback(Command);
                return ReadStringResponse(ResponseText);
            }
            /// <summary>
            /// The item state goes as its i4 number, so Ignore is sent as -1.
            /// </summary>
            public static Boolean AlarmUpdateItemState(string Username, string Password, Guid AlarmGuid, ItemStates ItemState, SendCommand Callback)
            {
                object[] Params = { Username, Password, AlarmGuid.ToString(), (int)ItemState };
                string Command = GenerateCommandObjects("AlarmUpdateItemState", Params);
                string ResponseText = Callback(Command);
                return ReadBooleanResponse(ResponseText);
            }

            /// <summary>
            /// Unlike AlarmStates, this enum starts at -1, so its default value 0 is the named
            /// member Secure.
            /// </summary>
            public enum ItemStates { Ignore = -1, Secure = 0, Alarm = 1 }
        }

        //----------------------- BADGE ----------------------------------
        public class Badge
        {
            public class AccessGroups
            {
                /// <summary>
                /// ParseBadge never fills AccessGroupList, so instances of this class come only
                /// from code that builds and assigns them itself.
                /// </summary>
                public string AccessGroupName;
                public Guid AccessGroupGuid;
                public Guid TimezoneGuid;
                public string TimezoneName;
                public DateTime StartDate;
                public DateTime VoidDate;
            }

            /// <summary>
            /// Holds one badge and its cardholder. ParseBadge fills PartitionName, PartitionGuid,
            /// IsPublic, CardholderDatabaseID, BadgeNumber, the three cardholder names and
            /// CardholderGuid. Every other field keeps its default after parsing.
            /// </summary>
            public Guid PartitionGuid;
            public string PartitionName;
            public Boolean IsPublic;
            public int CardholderDatabaseID;
            public DateTime StartTimestamp;
            public DateTime ExpireTimestamp;
            /// <summary>
            /// Parsed as a 32-bit int, so the text "0042" is stored as 42, and a number above
            /// 2147483647 fails to parse and gives 0.
            /// </summary>
            public int BadgeNumber;
            public string FacilityCode;
            public int IssueLevel;
            public string Purpose;
            public string Reason;

            public int SecurityLevel;
            public bool IsDisabled;
            public bool IsTrace;
            public string EventPriveledge;
            public bool HasExecutivePriv;
            public bool HasOverride;

            public string CardholderFirstName;
            public string CardholderMiddleName;
            public string CardholderLastName;
            public Guid CardholderGuid;

            public int PINCode;
            public string Description;
            public Boolean UseEnterpriseRights;
            public int GuardTourPriority;
            public bool FlagA;
            public bool FlagB;
            public bool FlagC;

            /// <summary>
            /// Stays null after ParseBadge, because no reply member maps to it. Check it for null
            /// before enumerating.
            /// </summary>
            public List<Badge.AccessGroups> AccessGroupList;

            /// <summary>
            /// The badge number travels as a string here, although the parsed Badge holds it as an
            /// int.
            /// </summary>
            public static Badge BadgeGetInfoDetailed(string Username, string Password, string BadgeNumber,string SiteName, SendCommand Callback)
            {
                // Sends four strings in order: user, password, badge number and site name. Each
                // one goes through the string branch and is escaped.
                object[] Params = { Username, Password, BadgeNumber, SiteName };
                string Command = GenerateCommandObjects("BadgeGetInfoDetailed", Params);
                string ResponseText = Callback(Command);
                return ParseBadge(ResponseText);
            }


            /// <summary>
            /// Folds every top-level struct in the reply into a single Badge, with later members
            /// overwriting earlier ones. A reply with no struct still returns an empty Badge, not
            /// null.
            /// </summary>
            public static Badge ParseBadge(string response)
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(response);
                XmlNodeList CardHolders = doc.SelectNodes("methodResponse/params/param/value/struct");
                if (CardHolders != null)
                {
                    // The Badge is created once, outside the loop, so the members of every struct
                    // land on the same object instead of producing several badges.
                    Badge p = new Badge();
                    foreach (XmlNode CardHolder in CardHolders)
                    {
                        XmlNodeList props = CardHolder.SelectNodes("member");
                        if (props != null)
                        {
                            foreach (XmlNode prop in props) 
                            {
                                XmlNode name = prop.SelectSingleNode("name");
                                XmlNode value = prop.SelectSingleNode("value");
                                if (name != null && value != null)
                                {
                                    if (name.InnerText == "PartitionName") 
                                    {
                                        p.PartitionName = value.InnerText;
                                    }
                                    else if (name.InnerText == "PartitionGuid")
                                    {
                                        p.PartitionGuid = value.InnerText != "" ? new Guid(value.InnerText) : new Guid();
                                    }
                                    else if (name.InnerText == "Public")
                                    {
                                        p.IsPublic = (value.InnerText == "1");
                                    }
                                    else if (name.InnerText == "CardholderDatabaseID")
                                    {
                                        int id = 0;
                                        // Text that is not a number, or an empty value, leaves the
                                        // field at 0.
                                        int.TryParse(value.InnerText, out id);
                                        p.CardholderDatabaseID = id;
                                    }
                                    else if (name.InnerText == "BadgeNumber")
                                    {
                                        int id = 0;
                                        int.TryParse(value.InnerText, out id);
                                        p.BadgeNumber = id;
                                    }
                                    else if (name.InnerText == "CardholderFirstName")
                                    {
                                        p.CardholderFirstName = value.InnerText;
                                    }
                                    else if (name.InnerText == "CardholderMiddleName")
                                    {
                                        p.CardholderMiddleName = value.InnerText;
                                    }
                                    else if (name.InnerText == "CardholderLastName")
                                    {
                                        p.CardholderLastName = value.InnerText;
                                    }
                                    else if (name.InnerText == "CardholderGuid")
                                    {
                                        p.CardholderGuid = value.InnerText != "" ? new Guid(value.InnerText) : new Guid();
                                    }
                                }
                            }
                        }
                    }
                    return p;
                }
                return null;
            }

        }

        //----------------------- CARDHOLDER -----------------------------
        public class CardHolder
        {
            /// <summary>
            /// Holds one cardholder row from a CardholderGetList reply. The field names use
            /// CardHolder casing, while the reply members that ParseCardHolderList matches use
            /// Cardholder, so the two spellings must be kept as they are.
            /// </summary>
            public Guid PartitionGuid;
            public string PartitionName;
            public bool IsPublic;
            public string CardHolderFirstName;
            public string CardHolderMiddleName;
            public string CardHolderLastName;
            public Guid CardHolderGuid;


            /// <summary>
            /// A null PartitionGuid is sent as an empty string, the same way AlarmGetList does.
            /// </summary>
            public static int CardHolderGetListCount(string Username, string Password, Guid? PartitionGuid, string NameFilter, string LastNameFilter, SendCommand Callback)
            {
                // Sends five strings: user, password, partition, first-name filter and last-name
                // filter. The filters go exactly as given, and CardHolderGetList passes "*" for
                // both.
                string[] Params = { Username, Password, PartitionGuid != null ? PartitionGuid.ToString() : "", NameFilter, LastNameFilter };
                string Command = GenerateXMLForCommand("CardholderGetListCount", Params);
                string ResponseText = Callback(Command);
                return ParseCardHolderCount(ResponseText);
            }

            public static int CardHolderGetListCount(string Username, string Password, string PartitionName, string NameFilter, string LastNameFilter, SendCommand Callback)
            {
                string[] Params = { Username, Password, PartitionName, NameFilter, LastNameFilter };
                // The name variant calls CardholderGetListCountByName, and its count is read in
                // the same way.
                string Command = GenerateXMLForCommand("CardholderGetListCountByName", Params);
                string ResponseText = Callback(Command);
                return ParseCardHolderCount(ResponseText);
            }

            /// <summary>
            /// Returns the first i4 found inside the reply struct, or -1 when the reply has none.
            /// -1 also covers a fault reply. If the i4 text does not parse, the result is 0.
            /// </summary>
            public static int ParseCardHolderCount(string response)
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(response);
                // This path passes over members whose value is a string, so the count does not
                // need to be the first member of the struct.
                XmlNode CardHolderCount = doc.SelectSingleNode("methodResponse/params/param/value/struct/member/value/i4");
                // -1 marks a reply with no count in it, while a real count of zero comes back as
                // 0.
                int count = -1;
                if (CardHolderCount != null)
                {
                    // TryParse always assigns its out argument, so a failed parse overwrites the
                    // -1 with 0.
                    int.TryParse(CardHolderCount.InnerText, out count);
                }
                return count; 
            }
            /// <summary>
            /// Like GenerateXMLForCommand, except that the last parameter is sent as an unescaped
            /// i4. Params must hold at least one element, because an empty array makes the
            /// last-index access throw.
            /// </summary>
            static string GenerateCommand(string Command, string[] Params)
            {
                string parameters = "";
                // The loop stops one element before the end. For six elements, indices 0 to 4
                // become escaped strings and index 5 is kept for the i4.
                for (int i = 0; i < Params.Length-1; i++)
                {
                    parameters += string.Format("<param><value>{0}</value></param>", System.Security.SecurityElement.Escape(Params[i]));
                }
                // The last element must be integer text. Only the elements before it are
                // XML-escaped.
                parameters += string.Format("<param><value><i4>{0}</i4></value></param>", Params[Params.Length-1]);
                return string.Format("<?xml version=\"1.0\"?><methodCall><methodName>{0}</methodName><params>{1}</params></methodCall>", Command, parameters);

            }


            /// <summary>
            /// Makes two round trips: it asks for the count first, then requests that many records
            /// with "*" name filters. A failed count arrives here as -1 and is sent as the record
            /// count.
            /// </summary>
            public static List<CardHolder> CardHolderGetList(string Username, string Password, Guid? PartitionGuid, SendCommand Callback)
            {
                // The count request runs first, as a separate round trip through the same
                // callback. Its result is turned into text so that GenerateCommand can place it as
                // the closing i4. With a count of 25, the request ends with <i4>25</i4>, and a
                // null partition is sent as an empty string.
                string[] Params = { Username, Password, PartitionGuid != null ? PartitionGuid.ToString() : "", "*", "*", CardHolderGetListCount(Username, Password, PartitionGuid, "*", "*", Callback).ToString() };
                string Command = GenerateCommand("CardholderGetList", Params);
                string ResponseText = Callback(Command);
                return ParseCardHolderList(ResponseText);
            }

            public static List<CardHolder> CardHolderGetList(string Username, string Password, Guid PartitionGuid, string NameFilter, string LastNameFilter, int Count, SendCommand Callback)
            {
                // The caller supplies Count and both filters, so this overload needs only one
                // round trip. Count.ToString gives digits such as "50" for the final i4.
                string[] Params = { Username, Password, PartitionGuid.ToString(), NameFilter, LastNameFilter, Count.ToString() };
                string Command = GenerateCommand("CardholderGetList", Params);
                string ResponseText = Callback(Command);
                return ParseCardHolderList(ResponseText);
            }

            public static List<CardHolder> CardHolderGetList(string Username, string Password, string PartitionName, SendCommand Callback)
            {
                // Uses the same two-step flow as the Guid? overload, but with the ByName count and
                // list commands and the partition name.
                string[] Params = { Username, Password, PartitionName, "*", "*", CardHolderGetListCount(Username, Password, PartitionName, "*", "*", Callback).ToString() };
                string Command = GenerateCommand("CardholderGetListByName", Params);
                string ResponseText = Callback(Command);
                return ParseCardHolderList(ResponseText);
            }

            public static List<CardHolder> CardHolderGetList(string Username, string Password, string PartitionName, string NameFilter, string LastNameFilter, int Count, SendCommand Callback)
            {
                string[] Params = { Username, Password, PartitionName, NameFilter, LastNameFilter, Count.ToString() };
                string Command = GenerateCommand("CardholderGetListByName", Params);
                string ResponseText = Callback(Command);
                return ParseCardHolderList(ResponseText);
            }

            /// <summary>
            /// Every parameter here is a string, so GenerateCommandObjects sends each one as an
            /// escaped string value. The raw reply is returned without parsing.
            /// </summary>
            public static string CardholderGetBadgeList(string Username, string Password, Guid cardholderGuid, Guid partitionGuid, SendCommand Callback)
            {
                // A string array converts to the object[] parameter through array covariance, so
                // every element is a string at run time and takes the fallback branch.
                string[] Params = { Username, Password, cardholderGuid.ToString(), partitionGuid.ToString() };
                string Command = GenerateCommandObjects("CardholderGetBadgeList", Params);
                return Callback(Command);
            }


            /// <summary>
            /// Same array-of-structs layout and rules as ParseAlarmList.
            /// </summary>
            public static List<CardHolder> ParseCardHolderList(string response)
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(response);
                XmlNodeList CardHolders = doc.SelectNodes("methodResponse/params/param/value/array/data/value");
                List<CardHolder> CardHolderList = new List<CardHolder>();
                if (CardHolders != null)
                {
                    foreach (XmlNode CardHolder in CardHolders)
                    {
                        CardHolder P = new CardHolder();
                        XmlNodeList Members = CardHolder.SelectNodes("struct");
                        if (Members != null)
                        {
                            foreach (XmlNode Member in Members)
                            {
                                XmlNodeList props = Member.SelectNodes("member");
                                if (props != null)
                                {
                                    foreach (XmlNode prop in props)
                                    {
                                        XmlNode name = prop.SelectSingleNode("name");
                                        XmlNode value = prop.SelectSingleNode("value");
                                        if (name != null && value != null)
                                        {
                                            if (name.InnerText == "PartitionName")
                                            {
                                                P.PartitionName = value.InnerText;
                                            }
                                            else if (name.InnerText == "PartitionGuid")
                                            {
                                                P.PartitionGuid = value.InnerText != "" ? new Guid(value.InnerText) : new Guid();
                                            }
                                            else if (name.InnerText == "Public")
                                            {
                                                P.IsPublic = (value.InnerText == "1");
                                            }
                                            else if (name.InnerText == "CardholderFirstName")
                                            {
                                                P.CardHolderFirstName = value.InnerText;
                                            }
                                            else if (name.InnerText == "CardholderMiddleName")
                                            {
                                                P.CardHolderMiddleName = value.InnerText;
                                            }
                                            else if (name.InnerText == "CardholderLastName")
                                            {
                                                P.CardHolderLastName = value.InnerText;
                                            }
                                            else if (name.InnerText == "CardholderGuid")
                                            {
                                                P.CardHolderGuid = value.InnerText != "" ? new Guid(value.InnerText) : new Guid();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        CardHolderList.Add(P);
                    }
                }
                return CardHolderList;
            }

            /// <summary>
            /// Returns null when the reply's first struct member has an empty value. Base64 text
            /// that is not valid throws a FormatException, and bytes that are not an image throw
            /// from Image.FromStream.
            /// </summary>
            public static Image CardHolderGetImage(string Username, string Password, Guid CardHolderGuid, SendCommand Callback)
            {
                // Sends three strings: user, password and the cardholder guid in hyphenated form.
                string[] Params = { Username, Password, CardHolderGuid.ToString() };
                string Command = GenerateXMLForCommand("CardholderGetImage", Params);
                string ResponseText = Callback(Command);
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(ResponseText);
                Image bmp = null;
                // Reads the value of the reply struct's first member as the Base64 text, and does
                // not check that member's name.
                XmlNode Base64EncodedImage = doc.SelectSingleNode("methodResponse/params/param/value/struct/member/value");
                if (Base64EncodedImage != null && Base64EncodedImage.InnerText != "")
                {
                    // Convert.FromBase64String skips whitespace such as line breaks, so Base64
                    // text wrapped over several lines decodes the same as one long line.
                    byte[] ImageData = Convert.FromBase64String(Base64EncodedImage.InnerText);
                    // The stream is left open on purpose, because GDI+ images read from their
                    // source stream for as long as the Image lives.
                    System.IO.MemoryStream ms = new System.IO.MemoryStream(ImageData);
                    // Image.FromStream works out the format from the bytes themselves, so the
                    // reply needs no separate type hint.
                    bmp = Image.FromStream(ms);
                }
                return bmp;
            }
        }

        //----------------------- DOOR -----------------------------------
        public class Door
        {
            /// <summary>
            /// Holds one door from a DoorGetList reply, linked to its partition and panel.
            /// ParseDoorList fills it by member name, and ParseDoorAllScheduled reuses that parser.
            /// </summary>
            public string ItemName;
            public Guid ItemGuid;
            public string PartitionName;
            public Guid PartitionGuid;
            public Boolean IsPublic;
            public string PanelName;
            public Guid PanelGuid;

            public class DoorAlarmInput
            {
                /// <summary>
                /// Holds one alarm input of a door, read by ParseDoorAlarmInputs. InputNumber falls
                /// back to 0 when its text is not an integer.
                /// </summary>
                public string AlarmName;
                public int InputNumber;
                public string ItemName;
                public Guid ItemGuid;
                public string PartitionName;
                public Guid PartitionGuid;
                public Boolean IsPublic;
            }
            public class DoorScheduledAction
            {
                /// <summary>
                /// Values 0 to 12 map to the server's scheduled action codes. An unparsed Action
                /// field reads as Lock (0).
                /// </summary>
                public enum ScheduledAction { Lock = 0, Unlock = 1, TimedOverrideLock = 2, TimedOverrideUnlock = 3, Disable = 4, Enable = 5, SetCtrlSecurityClear = 6, SetCtrlSecurityGreen = 7, SetSecurityGreen = 8, SetSecurityBlue = 9, SetSecurityYellow = 10, SetSecurityOrange = 11, SetSecurityRed = 12 };
                /// <summary>
                /// Read from the Action member with Enum.TryParse, so "Unlock" and "1" both give
                /// Unlock, while "unlock" fails because the match is case-sensitive.
                /// </summary>
                public ScheduledAction Action;
                public string ItemName;
                public Guid ItemGuid;
                /// <summary>
                /// An int, the same type that DoorDeleteScheduled takes as its ScheduledID
                /// argument.
                /// </summary>
                public int ScheduledID;
                public DateTime ScheduledTime;
                public int DoorTimedOverride;
            }
            public class DoorSecurityLevel
            {
                /// <summary>
                /// Clear is 0, so an unset Status reads as Clear, not Unknown.
                /// </summary>
                public enum SecurityStatus { Clear = 0, Green = 1, Blue = 2, Yellow = 3, Orange = 4, Red = 5, Unknown = 6 }
                public string ItemName;
                public Guid ItemGuid;
                /// <summary>
                /// Holds the numeric level, kept apart from Status, which comes from the ItemStatus
                /// member. The two are parsed independently and nothing checks that they agree.
                /// </summary>
                public int ItemStatusValue;
                public SecurityStatus Status; 
            }
            public class DoorStatus
            {
                /// <summary>
                /// The codes are not contiguous, so 3 and 4 parse to undefined enum values rather
                /// than failing.
                /// </summary>
                public enum DoorStatusCodes { Locked = 0, Down = 1, Unknown = 2 , Unlocked=5 ,Disabled=6 , Override=7 , Lockout=8  };
                public string ItemName;
                public Guid ItemGuid;
                /// <summary>
                /// Parsed only from an i4 child of the value. ParseInputStatus, ParseOutputStatus
                /// and ParseDoorSecurityLevel read their status from the value text instead.
                /// </summary>
                public DoorStatusCodes Status;
                public string ItemStatusText;
                public DateTime ItemStatusTime;
            }

            public static Boolean DoorDeleteScheduled(string Username, string Password, int ScheduledID, SendCommand Callback)
            {
                // ScheduledID is boxed as an Int32 and so goes out as an i4, while user and
                // password go as strings.
                object[] Params = { Username, Password, ScheduledID };
                string Command = GenerateCommandObjects("DoorDeleteScheduled", Params);
                string ResponseText = Callback(Command);
                return ReadBooleanResponse(ResponseText);
            }

            public static Boolean DoorEnable(string Username, string Password, Guid TerminalGuid, Boolean Enable, SendCommand Callback)
            {
                // The flag goes as an i4 of 1 or 0, not as an XML-RPC boolean.
                object[] Params = { Username, Password, TerminalGuid, Enable?1:0 };
                string Command = GenerateCommandObjects("DoorEnable", Params);
                string ResponseText = Callback(Command);
                return ReadBooleanResponse(ResponseText);
            }

            public static List<DoorAlarmInput> DoorGetAlarmInputs(string Username, string Password, Guid TerminalGuid, SendCommand Callback)
            {
                // Sends the terminal guid as a hyphenated string, after the credentials.
                string[] Params = { Username, Password, TerminalGuid.ToString() };
                string Command = GenerateXMLForCommand("DoorGetAlarmInputs", Params);
                string ResponseText = Callback(Command);
                return ParseDoorAlarmInputs(ResponseText);
            }

            public static List<DoorAlarmInput> DoorGetAlarmInputs(string Username, string Password, string TerminalName, string PartitionName, SendCommand Callback)
            {
                string[] Params = { Username, Password, TerminalName, PartitionName };
                // The name variant finds the door by terminal name within a partition name, sent
                // as two strings in that order.
                string Command = GenerateXMLForCommand("DoorGetAlarmInputsByName", Params);
                string ResponseText = Callback(Command);
                return ParseDoorAlarmInputs(ResponseText);
            }

            /// <summary>
            /// Turns an array of structs into one DoorAlarmInput per element, with the same rules
            /// as ParseAlarmList. Unknown members are ignored, absent members leave defaults, and a
            /// fault reply gives an empty list.
            /// </summary>
            private static List<DoorAlarmInput> ParseDoorAlarmInputs(string response)
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(response);
                XmlNodeList DoorInputs = doc.SelectNodes("methodResponse/params/param/value/array/data/value");
                List<DoorAlarmInput> DoorAlarmInputList = new List<DoorAlarmInput>();
                if (DoorInputs != null)
                {
                    foreach (XmlNode DoorInput in DoorInputs)
                    {
                        DoorAlarmInput P = new DoorAlarmInput();
                        XmlNodeList Members = DoorInput.SelectNodes("struct");
                        if (Members != null)
                        {
                            foreach (XmlNode Member in Members)
                            {
                                XmlNodeList props = Member.SelectNodes("member");
                                if (props != null)
                                {
                                    foreach (XmlNode prop in props)
                                    {
                                        XmlNode name = prop.SelectSingleNode("name");
                                        XmlNode value = prop.SelectSingleNode("value");
                                        if (name != null && value != null)
                                        {
                                            if (name.InnerText == "AlarmName")
                                            {
                                                P.AlarmName = value.InnerText;
                                            }
                                            else if (name.InnerText == "InputNumber")
                                            {
                                                // TryParse writes straight into the field, so text
                                                // such as "4" gives 4 and anything that does not
                                                // parse gives 0.
                                                int.TryParse(value.InnerText, out P.InputNumber);
                                            }
                                            else if (name.InnerText == "ItemName")
                                            {
                                                P.ItemName = value.InnerText;
                                            }
                                            else if (name.InnerText == "ItemGuid")
                                            {
                                                P.ItemGuid = value.InnerText != "" ? new Guid(value.InnerText) : new Guid();
                                            }
                                            else if (name.InnerText == "PartitionName")
                                            {
                                                P.PartitionName = value.InnerText;
                                            }
                                            else if (name.InnerText == "PartitionGuid")
                                            {
                                                P.PartitionGuid = value.InnerText != "" ? new Guid(value.InnerText) : new Guid();
                                            }
                                            else if (name.InnerText == "Public")
                                            {
                                                P.IsPublic = (value.InnerText == "1");
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        DoorAlarmInputList.Add(P);
                    }
                }
                return DoorAlarmInputList;
            }

            public static List<Door> DoorGetList(string Username, string Password, Guid PartitionGuid, SendCommand Callback)
            {
                // Sends three untyped strings. The partition guid is not nullable here, unlike in
                // AlarmGetList, so every call names a partition.
                string[] Params = { Username, Password, PartitionGuid.ToString()};
                string Command = GenerateXMLForCommand("DoorGetList", Params);
                string ResponseText = Callback(Command);
                return ParseDoorList(ResponseText);
            }
            public static List<Door> DoorGetList(string Username, string Password, string PartitionName, SendCommand Callback)
            {
                // A null PartitionName is sent as an empty string.
                string[] Params = { Username, Password, PartitionName != null ? PartitionName : "" };
                string Command = GenerateXMLForCommand("DoorGetListByName", Params);
                string ResponseText = Callback(Command);
                return ParseDoorList(ResponseText);
            }

            
            /// <summary>
            /// Builds one Door per array element using the same member-name walk as the other list
            /// parsers, and ignores any member that is not one of the seven door fields.
            /// ParseDoorAllScheduled also runs it on a schedule reply, where it picks out only the
            /// members shaped like door fields.
            /// </summary>
            private static List<Door> ParseDoorList(string response)
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(response);
                XmlNodeList Doors = doc.SelectNodes("methodResponse/params/param/value/array/data/value");
                List<Door> DoorList = new List<Door>();
                if (Doors != null)
                {
                    foreach (XmlNode Door in Doors)
                    {
                        Door P = new Door();
                        XmlNodeList Members = Door.SelectNodes("struct");
                        if (Members != null)
                        {
                            foreach (XmlNode Member in Members)
                            {
                                XmlNodeList props = Member.SelectNodes("member");
                                if (props != null)
                                {
                                    foreach (XmlNode prop in props)
                                    {
                                        XmlNode name = prop.SelectSingleNode("name");
                                        XmlNode value = prop.SelectSingleNode("value");
                                        if (name != null && value != null)
                                        {
                                            if (name.InnerText == "ItemName") 
                                            {
                                                P.ItemName = value.InnerText;
                                            }
                                            else if (name.InnerText == "ItemGuid")
                                            {
                                                P.ItemGuid = value.InnerText != "" ? new Guid(value.InnerText) : new Guid();
                                            }
                                            else if (name.InnerText == "PartitionName")
                                            {
                                                P.PartitionName = value.InnerText;
                                            }
                                            else if (name.InnerText == "PartitionGuid") 
                                            {
                                                P.PartitionGuid = value.InnerText != "" ? new Guid(value.InnerText) : new Guid();
                                            }
                                            else if (name.InnerText == "Public")
                                            {
                                                P.IsPublic = (value.InnerText == "1");
                                            }
                                            else if (name.InnerText == "PanelName")
                                            {
                                                P.PanelName = value.InnerText;
                                            }
                                            else if (name.InnerText == "PanelGuid") 
                                            {
                                                P.PanelGuid = value.InnerText != "" ? new Guid(value.InnerText) : new Guid();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        DoorList.Add(P);
                    }
                }
                return DoorList;
            }
            /// <summary>
            /// Fetches the scheduled actions of one door by terminal guid and returns them in reply
            /// order.
            /// </summary>
            public static List<DoorScheduledAction> DoorGetScheduled(string Username, string Password, Guid TerminalGuid, SendCommand Callback) 
            {
                string[] Params = { Username, Password, TerminalGuid.ToString() };
                string Command = GenerateXMLForCommand("DoorGetScheduled", Params);
                string ResponseText = Callback(Command);
                return ParseDoorScheduled(ResponseText);
            }

            /// <summary>
            /// The name variant of DoorGetScheduled, and its reply goes through the same parser.
            /// </summary>
            public static List<DoorScheduledAction> DoorGetScheduled(string Username, string Password, string TerminalName, string PartitionName, SendCommand Callback)
            {
                string[] Params = { Username, Password, TerminalName, PartitionName };
                string Command = GenerateXMLForCommand("DoorGetScheduledByName", Params);
                string ResponseText = Callback(Command);
                return ParseDoorScheduled(ResponseText);
            }

            
            /// <summary>
            /// Reads scheduled door actions with the same array-of-structs rules. ScheduledTime is
            /// parsed in the current culture.
            /// </summary>
            private static List<DoorScheduledAction> ParseDoorScheduled(string response)
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(response);
                XmlNodeList Doors = doc.SelectNodes("methodResponse/params/param/value/array/data/value");
                List<DoorScheduledAction> DoorList = new List<DoorScheduledAction>();
                if (Doors != null)
                {
                    foreach (XmlNode Door in Doors)
                    {
                        DoorScheduledAction P = new DoorScheduledAction();
                        XmlNodeList Members = Door.SelectNodes("struct");
                        if (Members != null)
                        {
                            foreach (XmlNode Member in Members)
                            {
                                XmlNodeList props = Member.SelectNodes("member");
                                if (props != null)
                                {
                                    foreach (XmlNode prop in props)
                                    {
                                        XmlNode name = prop.SelectSingleNode("name");
                                        XmlNode value = prop.SelectSingleNode("value");
                                        if (name != null && value != null)
                                        {
                                            if (name.InnerText == "Action") 
                                            {
                                                Enum.TryParse<DoorScheduledAction.ScheduledAction>(value.InnerText, out P.Action);
                                            }
                                            else if (name.InnerText == "ItemName")
                                            {
                                                P.ItemName = value.InnerText;
                                            }
                                            else if (name.InnerText == "ItemGuid")
                                            {
                                                P.ItemGuid = value.InnerText != "" ? new Guid(value.InnerText) : new Guid();
                                            }
                                            else if (name.InnerText == "ScheduledID")
                                            {
                                                int.TryParse(value.InnerText, out P.ScheduledID);
                                            }
                                            else if (name.InnerText == "ScheduledTime")
                                            {
                                                // Text that does not parse leaves DateTime.MinValue
                                                // in the field, because TryParse assigns its out
                                                // argument either way.
                                                DateTime.TryParse(value.InnerText, out P.ScheduledTime);
                                            }
                                            else if (name.InnerText == "DoorTimedOverride")
                                            {
                                                int.TryParse(value.InnerText, out P.DoorTimedOverride);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        DoorList.Add(P);
                    }
                }
                return DoorList;
            }
            /// <summary>
            /// Asks for the schedules of every door in a partition and folds them into a dictionary
            /// keyed by scheduled action, through ParseDoorAllScheduled.
            /// </summary>
            public static Dictionary<DoorScheduledAction.ScheduledAction, Door> DoorGetAllScheduled(string Username, string Password, Guid PartitionGuid, SendCommand Callback) 
            {
                string[] Params = { Username, Password, PartitionGuid.ToString() };
                string Command = GenerateXMLForCommand("DoorGetAllScheduled", Params);
                string ResponseText = Callback(Command);
                return ParseDoorAllScheduled(ResponseText);
            }

            /// <summary>
            /// The name variant, which parses the reply the same way.
            /// </summary>
            public static Dictionary<DoorScheduledAction.ScheduledAction, Door> DoorGetAllScheduled(string Username, string Password, string PartitionName, SendCommand Callback)
            {
                string[] Params = { Username, Password, PartitionName };
                string Command = GenerateXMLForCommand("DoorGetAllScheduledByName", Params);
                string ResponseText = Callback(Command);
                return ParseDoorAllScheduled(ResponseText);
            }
            
            /// <summary>
            /// Each array element holds a scheduled action and the members of its door, so the
            /// reply is read by both list parsers. A later element with the same action replaces
            /// an earlier one.
            /// </summary>
            private static Dictionary<DoorScheduledAction.ScheduledAction, Door> ParseDoorAllScheduled(string response)
            {
                // Both parsers read the same reply and walk the same array elements, and each one
                // reads only the members it knows.
                List<DoorScheduledAction> Actions = ParseDoorScheduled(response);
                List<Door> Doors = ParseDoorList(response);
                Dictionary<DoorScheduledAction.ScheduledAction, Door> DoorList = new Dictionary<DoorScheduledAction.ScheduledAction, Door>();
                for (int i = 0; i < Actions.Count; i++)
                {
                    // Actions and Doors always have the same length, because each parser adds one
                    // object per matched array element. Index i therefore pairs an element's
                    // action with the door fields from that same element.
                    DoorList[Actions[i].Action] = Doors[i];
                }
                return DoorList;
            }
            public static DoorSecurityLevel DoorGetSecurityLevel(string Username, string Password, Guid DoorGuid, SendCommand Callback)
            {
                // Sends the door guid as a hyphenated string after the credentials.
                string[] Params = { Username, Password, DoorGuid.ToString() };
                string Command = GenerateXMLForCommand("DoorGetSecurityLevel", Params);
                string ResponseText = Callback(Command);
                return ParseDoorSecurityLevel(ResponseText);
            }

            public static DoorSecurityLevel DoorGetSecurityLevel(string Username, string Password, string DoorName, string PartitionName, SendCommand Callback)
            {
                string[] Params = { Username, Password, DoorName, PartitionName };
                string Command = GenerateXMLForCommand("DoorGetSecurityLevelByName", Params);
                string ResponseText = Callback(Command);
                return ParseDoorSecurityLevel(ResponseText);
            }
            
            /// <summary>
            /// Expects a single struct, like ParseDoorStatus. ItemStatusValue is the level number
            /// and ItemStatus the colour, by name or number.
            /// </summary>
            private static DoorSecurityLevel ParseDoorSecurityLevel(string response)
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(response);
                // Only structs directly under the param value match. A fault reply matches nothing
                // and returns a DoorSecurityLevel with every field at its default, which reads as
                // Clear.
                XmlNodeList Doors = doc.SelectNodes("methodResponse/params/param/value/struct");
                // Created before the loop, so any number of structs, including none, produce
                // exactly one result object.
                DoorSecurityLevel Door = new DoorSecurityLevel();
                if (Doors != null)
                {
                    foreach (XmlNode _Door in Doors)
                    {
                        XmlNodeList props = _Door.SelectNodes("member");
                        if (props != null)
                        {
                            foreach (XmlNode prop in props)
                            {
                                XmlNode name = prop.SelectSingleNode("name");
                                XmlNode value = prop.SelectSingleNode("value");
                                if (name != null && value != null)
                                {
                                    if (name.InnerText == "ItemGuid")
                                    {
                                        Door.ItemGuid = value.InnerText != "" ? new Guid(value.InnerText) : new Guid();
                                    }
                                    else if (name.InnerText == "ItemName")
                                    {
                                        Door.ItemName = value.InnerText;
                                    }
                                    else if (name.InnerText == "ItemStatusValue")
                                    {
                                        int.TryParse(value.InnerText, out Door.ItemStatusValue);
                                    }
                                    else if (name.InnerText == "ItemStatus")
                                    {
                                        // The match is case-sensitive: "Green" or "1" gives Green,
                                        // but "green" fails and leaves Clear (0).
                                        Enum.TryParse<DoorSecurityLevel.SecurityStatus>(value.InnerText, out Door.Status);
                                    }
                                }
                            }
                        }
                    }
                }
                return Door;
            }
            /// <summary>
            /// Reads one door's status by terminal guid. ParseDoorStatus sets out what the reply
            /// has to contain.
            /// </summary>
            public static DoorStatus DoorGetStatus(string Username, string Password, Guid TerminalGuid, SendCommand Callback) 
            {
                string[] Params = { Username, Password, TerminalGuid.ToString() };
                string Command = GenerateXMLForCommand("DoorGetStatus", Params);
                string ResponseText = Callback(Command);
                return ParseDoorStatus(ResponseText);
            }

            public static DoorStatus DoorGetStatus(string Username, string Password, string TerminalName, string PartitionName, SendCommand Callback)
            {
                string[] Params = { Username, Password, TerminalName, PartitionName };
                string Command = GenerateXMLForCommand("DoorGetStatusByName", Params);
                string ResponseText = Callback(Command);
                return ParseDoorStatus(ResponseText);
            }
            
            /// <summary>
            /// Expects a single struct. The door guid here has no empty-text guard, so an empty or
            /// malformed ItemGuid throws.
            /// </summary>
            private static DoorStatus ParseDoorStatus(string response)
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(response);
                XmlNodeList Doors = doc.SelectNodes("methodResponse/params/param/value/struct");
                DoorStatus Door = new DoorStatus();
                if (Doors != null)
                {
                    foreach (XmlNode _Door in Doors)
                    {
                        XmlNodeList props = _Door.SelectNodes("member");
                        if (props != null)
                        {
                            foreach (XmlNode prop in props)
                            {
                                XmlNode name = prop.SelectSingleNode("name");
                                XmlNode value = prop.SelectSingleNode("value");
                                if (name != null && value != null)
                                {
                                    if (name.InnerText == "ItemGuid")
                                    {
                                        Door.ItemGuid = new Guid(value.InnerText);
                                    }
                                    else if (name.InnerText == "ItemName")
                                    {
                                        Door.ItemName = value.InnerText;
                                    }
                                    else if (name.InnerText == "ItemStatus")
                                    {
                                        // The status has to come from an i4 child. If the value
                                        // has no i4 element, value becomes null and the next line
                                        // throws.
                                        value = prop.SelectSingleNode("value/i4");
                                        // For example, <i4>5</i4> gives Unlocked and <i4>8</i4>
                                        // gives Lockout.
                                        Enum.TryParse<DoorStatus.DoorStatusCodes>(value.InnerText, out Door.Status);
                                    }
                                    else if (name.InnerText == "ItemStatusText")
                                    {
                                        Door.ItemStatusText = value.InnerText;
                                    }
                                    else if (name.InnerText == "ItemStatusTime")
                                    {
                                        // Like ItemStatus, the time must sit in a typed child,
                                        // here dateTime.iso8601. Without that child, value is null
                                        // and the next statement throws NullReferenceException.
                                        value = prop.SelectSingleNode("value/dateTime.iso8601");
                                        // Reads the compact XML-RPC form, for example a value
                                        // shaped like yyyyMMddTHH:mm:ss. AssumeUniversal treats it
                                        // as UTC and returns it converted to local time. On
                                        // mismatch the field stays at DateTime.MinValue.
                                        DateTime.TryParseExact(value.InnerText, "yyyyMMdd\\THH:mm:ss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out Door.ItemStatusTime);
                                    }
                                }
                            }
                        }
                    }
                }
                return Door;
            }
            /// <summary>
            /// Locks one door by terminal guid. The result is true when the reply's first value is
            /// an i4, as ReadBooleanResponse decides.
            /// </summary>
            public static Boolean DoorLock(string Username, string Password, Guid TerminalGuid, SendCommand Callback) 
            {
                // Uses the all-string builder, so the guid is sent as text, as in the other guid
                // overloads.
                string[] Params = { Username, Password, TerminalGuid.ToString() };
                string Command = GenerateXMLForCommand("DoorLock", Params);
                string ResponseText = Callback(Command);
                return ReadBooleanResponse(ResponseText);
            }
            /// <summary>
            /// The name variant of DoorLock, which finds the door by terminal and partition names.
            /// </summary>
            public static Boolean DoorLock(string Username, string Password, string TerminalName, string PartitionName, SendCommand Callback)
            {
                string[] Params = { Username, Password, TerminalName, PartitionName };
                string Command = GenerateXMLForCommand("DoorLockByName", Params);
                string ResponseText = Callback(Command);
                return ReadBooleanResponse(ResponseText);
            }
            /// <summary>
            /// Schedules a lock. ScheduledTime is sent as a dateTime.iso8601 value in the compact
            /// yyyyMMddTHH:mm:ss form, taken from the DateTime as given, with no time-zone
            /// conversion and no offset.
            /// </summary>
            public static Boolean DoorLockScheduled(string Username, string Password, Guid TerminalGuid, DateTime ScheduledTime, SendCommand Callback)
            {
                // TerminalGuid is boxed as a Guid and so falls through to the string branch. Only
                // ScheduledTime gets a typed tag.
                object[] Params = { Username, Password, TerminalGuid, ScheduledTime };
                string Command = GenerateCommandObjects("DoorLockScheduled", Params);
                string ResponseText = Callback(Command);
                return ReadBooleanResponse(ResponseText);
            }
            public static Boolean DoorLockScheduled(string Username, string Password, string TerminalName, string PartitionName, DateTime ScheduledTime, SendCommand Callback)
            {
                // Sends five values, and only the last one, the time, is typed.
                object[] Params = { Username, Password, TerminalName, PartitionName, ScheduledTime };
                string Command = GenerateCommandObjects("DoorLockByNameScheduled", Params);
                string ResponseText = Callback(Command);
                return ReadBooleanResponse(ResponseText);
            }
            /// <summary>
            /// Sets a door's numeric security level. The level is passed through without any range
            /// check, so any int reaches the server.
            /// </summary>
            public static Boolean DoorSetSecurityLevel(string Username, string Password, Guid TerminalGuid, int SecurityLevel, SendCommand Callback)
            {
                // The terminal guid goes as a string and the level as an i4.
                object[] Params = { Username, Password, TerminalGuid.ToString(), SecurityLevel };
                string Command = GenerateCommandObjects("DoorSetSecurityLevel", Params);
                string ResponseText = Callback(Command);
                return ReadBooleanResponse(ResponseText);
            }

            public static Boolean DoorSetSecurityLevel(string Username, string Password, string TerminalName, string PartitionName, int SecurityLevel, SendCommand Callback)
            {
                // In the name variant the level is still an i4, and it sits last, after the two
                // names.
                object[] Params = { Username, Password, TerminalName, PartitionName, SecurityLevel };
                string Command = GenerateCommandObjects("DoorSetSecurityLevelByName", Params);
                string ResponseText = Callback(Command);
                return ReadBooleanResponse(ResponseText);
            }

            /// <summary>
            /// Sets a door's security level by colour instead of by number, and the colour goes out
            /// as text.
            /// </summary>
            public static Boolean DoorSetSecurityLevelColor(string Username, string Password, Guid TerminalGuid, DoorSecurityLevel.SecurityStatus SecurityLevelColor, SendCommand Callback)
            {
                // The color goes as its enum name with the original case, for example "Green".
                object[] Params = { Username, Password, TerminalGuid.ToString(), SecurityLevelColor.ToString() };
                string Command = GenerateCommandObjects("DoorSetSecurityLevelColor", Params);
                string ResponseText = Callback(Command);
                return ReadBooleanResponse(ResponseText);
            }
            public static Boolean DoorSetSecurityLevelColor(string Username, string Password, string TerminalName, string PartitionName, DoorSecurityLevel.SecurityStatus SecurityLevelColor, SendCommand Callback)
            {
                // The by-name variant sends the color name in lower case, for example "green".
                object[] Params = { Username, Password, TerminalName, PartitionName, Enum.GetName(typeof(DoorSecurityLevel.SecurityStatus),SecurityLevelColor).ToLower() };
                string Command = GenerateCommandObjects("DoorSetSecurityLevelColorByName", Params);
                string ResponseText = Callback(Command);
                return ReadBooleanResponse(ResponseText);
            }

            /// <summary>
            /// Unlocks one door for the given Time. GenerateCommandObjects tags the guid as a
            /// string and Time as an i4.
            /// </summary>
            public static Boolean DoorTimedUnlock(string Username, string Password, Guid TerminalGuid, int Time, SendCommand Callback)
            {
                // Time goes as an i4. Its unit is set by the server.
                object[] Params = { Username, Password, TerminalGuid, Time };
                string Command = GenerateCommandObjects("DoorTimedUnlock", Params);
                string ResponseText = Callback(Command);
                return ReadBooleanResponse(ResponseText);
            }

            public static Boolean DoorTimedUnlock(string Username, string Password, string TerminalName, string PartitionName, int Time, SendCommand Callback)
            {
                object[] Params = { Username, Password, TerminalName, PartitionName, Time };
                string Command = GenerateCommandObjects("DoorTimedUnlockByName", Params);
                string ResponseText = Callback(Command);
                return ReadBooleanResponse(ResponseText);
            }

            /// <summary>
            /// Schedules a timed unlock. After the guid, Time goes as an i4 and then ScheduledTime
            /// as a dateTime.iso8601 value, in that order.
            /// </summary>
            public static Boolean DoorTimedUnlockScheduled(string Username, string Password, Guid TerminalGuid, int Time, DateTime ScheduledTime, SendCommand Callback)
            {
                object[] Params = { Username, Password, TerminalGuid, Time, ScheduledTime };
                string Command = GenerateCommandObjects("DoorTimedUnlockScheduled", Params);
                string ResponseText = Callback(Command);
                return ReadBooleanResponse(ResponseText);
            }

            public static Boolean DoorTimedUnlockScheduled(string Username, string Password, string TerminalName, string PartitionName, int Time, DateTime ScheduledTime, SendCommand Callback)
            {
                // Sends six values: four strings, then the i4 time, then the date.
                object[] Params = { Username, Password, TerminalName, PartitionName, Time, ScheduledTime };
                string Command = GenerateCommandObjects("DoorTimedUnlockByNameScheduled", Params);
                string ResponseText = Callback(Command);
                return ReadBooleanResponse(ResponseText);
            }

            /// <summary>
            /// Unlocks one door by terminal guid.
            /// </summary>
            public static Boolean DoorUnlock(string Username, string Password, Guid TerminalGuid, SendCommand Callback)
            {
                // This overload uses the typed builder, unlike DoorLock, but a boxed Guid still
                // goes out as its text, so the request has the same shape as an all-string one.
                object[] Params = { Username, Password, TerminalGuid };
                string Command = GenerateCommandObjects("DoorUnlock", Params);
                string ResponseText = Callback(Command);
                return ReadBooleanResponse(ResponseText);
            }

            public static Boolean DoorUnlock(string Username, string Password, string TerminalName, string PartitionName, SendCommand Callback)
            {
                object[] Params = { Username, Password, TerminalName, PartitionName };
                string Command = GenerateCommandObjects("DoorUnlockByName", Params);
                string ResponseText = Callback(Command);
                return ReadBooleanResponse(ResponseText);
            }

            /// <summary>
            /// Schedules an unlock at ScheduledTime, which is sent without any time-zone
            /// conversion.
            /// </summary>
            public static Boolean DoorUnlockScheduled(string Username, string Password, Guid TerminalGuid, DateTime ScheduledTime, SendCommand Callback)
            {
                object[] Params = { Username, Password, TerminalGuid, ScheduledTime };
                string Command = GenerateCommandObjects("DoorUnlockScheduled", Params);
                string ResponseText = Callback(Command);
                return ReadBooleanResponse(ResponseText);
            }

            public static Boolean DoorUnlockScheduled(string Username, string Password, string TerminalName, string PartitionName, DateTime ScheduledTime, SendCommand Callback)
            {
                object[] Params = { Username, Password, TerminalName, PartitionName, ScheduledTime };
                string Command = GenerateCommandObjects("DoorUnlockByNameScheduled", Params);
                string ResponseText = Callback(Command);
                return ReadBooleanResponse(ResponseText);
            }

            /// <summary>
            /// Sends one request for a whole partition, not one request per door.
            /// </summary>
            public static Boolean DoorUnlockAll(string Username, string Password, Boolean Unlock, Guid PartitionGuid, SendCommand Callback)
            {
                // Unlock is sent as an i4 of 1 or 0, and it comes before the partition.
                object[] Params = { Username, Password, Unlock?1:0, PartitionGuid };
                string Command = GenerateCommandObjects("DoorUnlockAll", Params);
                string ResponseText = Callback(Command);
                return ReadBooleanResponse(ResponseText);
            }

            public static Boolean DoorUnlockAll(string Username, string Password, Boolean Unlock, string PartitionName, SendCommand Callback)
            {
                // Keeps the same order as the guid overload, with the flag before the partition
                // name.
                object[] Params = { Username, Password, Unlock?1:0, PartitionName };
                string Command = GenerateCommandObjects("DoorUnlockAllByName", Params);
                string ResponseText = Callback(Command);
                return ReadBooleanResponse(ResponseText);
            }

        }
        //----------------------- EVENT ----------------------------------
        public class Event
        {
            /// <summary>
            /// Has only one named value, 0, so any Action text that fails to parse also reads as
            /// Trigger.
            /// </summary>
            public enum EventAction { Trigger = 0};

            public EventAction ScheduledAction;
            public string ItemName;
            public Guid ItemGuid;
            public string PartitionName;
            public Guid PartitionGuid;
            public Boolean IsPublic;
            /// <summary>
            /// An int, the same type that EventDeleteScheduled takes as its ScheduledID argument.
            /// </summary>
            public int ScheduledID;
            public DateTime ScheduledTime;

            /// <summary>
            /// Removes one scheduled event by id, and the id goes as an i4.
            /// </summary>
            public static Boolean EventDeleteScheduled(string Username, string Password, int ScheduledID, SendCommand Callback)
            {
                object[] Params = { Username, Password, ScheduledID };
                string Command = GenerateCommandObjects("EventDeleteScheduled", Params);
                string ResponseText = Callback(Command);
                return ReadBooleanResponse(ResponseText);
            }
            /// <summary>
            /// Lists the scheduled events of a partition, identified by its guid.
            /// </summary>
            public static List<Event> EventGetAllScheduled(string Username, string Password, Guid PartitionGuid, SendCommand Callback)
            {
                string[] Params = { Username, Password, PartitionGuid.ToString() };
                string Command = GenerateXMLForCommand("EventGetAllScheduled", Params);
                string ResponseText = Callback(Command);
                return ParseEventScheduled(ResponseText);
            }
            public static List<Event> EventGetAllScheduled(string Username, string Password, string PartitionName, SendCommand Callback)
            {
                string[] Params = { Username, Password, PartitionName };
                string Command = GenerateXMLForCommand("EventGetAllScheduledByName", Params);
                string ResponseText = Callback(Command);
                return ParseEventScheduled(ResponseText);
            }

            /// <summary>
            /// Same array-of-structs rules as ParseDoorScheduled. ScheduledTime is parsed in the
            /// current culture.
            /// </summary>
            private static List<Event> ParseEventScheduled(string response)
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(response);
                XmlNodeList Events = doc.SelectNodes("methodResponse/params/param/value/array/data/value");
                List<Event> EventList = new List<Event>();
                if (Events != null)
                {
                    foreach (XmlNode Event in Events)
                    {
                        Event P = new Event();
                        XmlNodeList Members = Event.SelectNodes("struct");
                        if (Members != null)
                        {
                            foreach (XmlNode Member in Members)
                            {
                                XmlNodeList props = Member.SelectNodes("member");
                                if (props != null)
                                {
                                    foreach (XmlNode prop in props)
                                    {
                                        XmlNode name = prop.SelectSingleNode("name");
                                        XmlNode value = prop.SelectSingleNode("value");
                                        if (name != null && value != null)
                                        {
                                            // Action accepts "Trigger" or "0". Any other number,
                                            // such as "2", parses to an unnamed value instead of
                                            // failing.
                                            if (name.InnerText == "Action") Enum.TryParse<EventAction>(value.InnerText, out P.ScheduledAction);
                                            else if (name.InnerText == "ItemName") P.ItemName = value.InnerText;
                                            else if (name.InnerText == "ItemGuid")
                                            {
                                                P.ItemGuid = value.InnerText != "" ? new Guid(value.InnerText) : new Guid();
                                            }
                                            else if (name.InnerText == "PartitionName") P.PartitionName = value.InnerText;
                                            else if (name.InnerText == "PartitionGuid")
                                            {
                                                P.PartitionGuid = value.InnerText != "" ? new Guid(value.InnerText) : new Guid();
                                            }
                                            else if (name.InnerText == "Public") P.IsPublic = (value.InnerText == "1");
                                            else if (name.InnerText == "ScheduledID") int.TryParse(value.InnerText, out P.ScheduledID);
                                            else if (name.InnerText == "ScheduledTime") DateTime.TryParse(value.InnerText, out P.ScheduledTime);
                                        }
                                    }
                                }
                            }
                        }
                        EventList.Add(P);
                    }
                }
                return EventList;
            }
            /// <summary>
            /// Triggers an event at once, by guid, and all three values are sent as strings.
            /// </summary>
            public static Boolean EventTrigger(string Username, string Password, Guid EventGuid, SendCommand Callback)
            {
                string[] Params = { Username, Password, EventGuid.ToString() };
                string Command = GenerateXMLForCommand("EventTrigger", Params);
                string ResponseText = Callback(Command);
                return ReadBooleanResponse(ResponseText);
            }

            public static Boolean EventTrigger(string Username, string Password, string EventName, string PartitionName, SendCommand Callback)
            {
                string[] Params = { Username, Password, EventName, PartitionName };
                string Command = GenerateXMLForCommand("EventTriggerByName", Params);
                string ResponseText = Callback(Command);
                return ReadBooleanResponse(ResponseText);
            }

            public static Boolean EventTriggerScheduled(string Username, string Password, string EventName, string PartitionName, DateTime ScheduledTime, SendCommand Callback)
            {
                // The scheduled time goes as a plain string in "o" format, not as a
                // dateTime.iso8601 value.
                string[] Params = { Username, Password, EventName, PartitionName, ScheduledTime.ToString("o") };
                string Command = GenerateXMLForCommand("EventTriggerByNameScheduled", Params);
                string ResponseText = Callback(Command);
                return ReadBooleanResponse(ResponseText);
            }

            public static Boolean EventTriggerScheduled(string Username, string Password, Guid EventGuid, DateTime ScheduledTime, SendCommand Callback)
            {
                // Uses the same "o" formatting as the name variant, with four strings in all.
                string[] Params = { Username, Password, EventGuid.ToString(), ScheduledTime.ToString("o") };
                string Command = GenerateXMLForCommand("EventTriggerScheduled", Params);
                string ResponseText = Callback(Command);
                return ReadBooleanResponse(ResponseText);
            }

    }
    //----------------------- HEARTBEAT ------------------------------
    public class HeartBeat
    {
        /// <summary>
        /// HeartBeat sits inside JCIP2000Commands, which is why it can call the private builders
        /// and ReadBooleanResponse. This method adds a heartbeat entry for ItemName.
        /// </summary>
        public static Boolean HeartBeatAdd(string Username, string Password, string ItemName, int Interval, SendCommand Callback)
        {
            // The interval goes as an i4.
            object[] Params = { Username, Password, ItemName, Interval };
            string Command = GenerateCommandObjects("HeartBeatAdd", Params);
            string ResponseText = Callback(Command);
            return ReadBooleanResponse(ResponseText);

        }
        /// <summary>
        /// Removes the entry by the same ItemName that was used to add it, and every value is sent
        /// as a string.
        /// </summary>
        public static Boolean HeartBeatDelete(string Username, string Password, string ItemName, SendCommand Callback)
        {
            object[] Params = { Username, Password, ItemName };
            string Command = GenerateCommandObjects("HeartBeatDelete", Params);
            string ResponseText = Callback(Command);
            return ReadBooleanResponse(ResponseText);

        }
    }
        //----------------------- INPUT ----------------------------------
    public class Input
    {
        /// <summary>
        /// Holds one input point as read by InputGetList or by ParsePanelComponents. Both parsers
        /// fill the same ten fields with the same rules.
        /// </summary>
        public string ItemName;
        public Guid ItemGuid;
        public string PartitionName;
        public Guid PartitionGuid;
        public Boolean IsPublic;
        public string TerminalName;
        public Guid TerminalGuid;
        public string PanelName;
        public Guid PanelGuid;
        public Boolean SupportsSuppression;

        public class InputStatus
        {
            /// <summary>
            /// Secure is 0, so an unset status reads as Secure. Disabled is -1.
            /// </summary>
            public enum InputStatusCodes { Disabled = -1, Secure = 0, Set = 1, Short = 2, Open = 3, Suppressed = 4, Unknown = 5 };

            public string ItemName;
            public Guid ItemGuid;
            /// <summary>
            /// Parsed from the value text, so "-1" gives Disabled, and "Open" or "3" gives Open.
            /// </summary>
            public InputStatusCodes ItemStatus;
            public string ItemStatusText;
            public DateTime ItemStatusTime;
        }

        /// <summary>
        /// Parses inline with the same array-of-structs rules used by the other list parsers.
        /// </summary>
        public static List<Input> InputGetList(string Username, string Password, Guid PartitionGuid, SendCommand Callback)
        {
            // Sends three strings: user, password and the partition guid.
            string[] Params = { Username, Password, PartitionGuid.ToString() };
            string Command = GenerateXMLForCommand("InputGetList", Params);
            string ResponseText = Callback(Command);
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(ResponseText);
            // A fault reply has no array, so nothing matches and the method returns an empty list.
            XmlNodeList Inputs = doc.SelectNodes("methodResponse/params/param/value/array/data/value");
            List<Input> InputList = new List<Input>();
            if (Inputs != null)
            {
                foreach (XmlNode Input in Inputs)
                {
                    Input P = new Input();
                    XmlNodeList Members = Input.SelectNodes("struct");
                    if (Members != null)
                    {
                        foreach (XmlNode Member in Members)
                        {
                            XmlNodeList props = Member.SelectNodes("member");
                            if (props != null)
                            {
                                foreach (XmlNode prop in props)
                                {
                                    XmlNode name = prop.SelectSingleNode("name");
                                    XmlNode value = prop.SelectSingleNode("value");
                                    if (name != null && value != null)
                                    {
                                        if (name.InnerText == "ItemName") 
                                        {
                                            P.ItemName = value.InnerText;
                                        }
                                        else if (name.InnerText == "ItemGuid")
                                        {
                                            P.ItemGuid = value.InnerText != "" ? new Guid(value.InnerText) : new Guid();
                                        }
                                        else if (name.InnerText == "PartitionName")
                                        {
                                            P.PartitionName = value.InnerText;
                                        }
                                        else if (name.InnerText == "PartitionGuid")
                                        {
                                            P.PartitionGuid = value.InnerText != "" ? new Guid(value.InnerText) : new Guid();
                                        }
                                        else if (name.InnerText == "Public")
                                        {
                                            P.IsPublic = (value.InnerText == "1");
                                        }
                                        else if (name.InnerText == "TerminalName")
                                        {
                                            P.TerminalName = value.InnerText;
                                        }
                                        else if (name.InnerText == "TerminalGuid")
                                        {
                                            P.TerminalGuid = value.InnerText != "" ? new Guid(value.InnerText) : new Guid();
                                        }
                                        else if (name.InnerText == "PanelName")
                                        {
                                            P.PanelName = value.InnerText;
                                        }
                                        else if (name.InnerText == "PanelGuid")
                                        {
                                            P.PanelGuid = value.InnerText != "" ? new Guid(value.InnerText) : new Guid();
                                        }
                                        else if (name.InnerText == "SupportsSuppression") P.SupportsSuppression = (value.InnerText == "1");
                                    }
                                }
                            }
                        }
                    }
                    InputList.Add(P);
                }
            }
            return InputList;
        }
        
        /// <summary>
        /// Reads one input's status by guid, and ParseInputStatus turns the reply into one
        /// InputStatus.
        /// </summary>
        public static InputStatus InputGetStatus(string Username, string Password, Guid InputGuid, SendCommand Callback) 
        {
            string[] Params = { Username, Password, InputGuid.ToString() };
            string Command = GenerateXMLForCommand("InputGetStatus", Params);
            string ResponseText = Callback(Command);
            return ParseInputStatus(ResponseText);
        }

        public static InputStatus InputGetStatus(string Username, string Password, string InputName, string PartitionName, SendCommand Callback)
        {
            string[] Params = { Username, Password, InputName, PartitionName };
            string Command = GenerateXMLForCommand("InputGetStatusByName", Params);
            string ResponseText = Callback(Command);
            return ParseInputStatus(ResponseText);
        }
        
            /// <summary>
            /// Expects a single struct. Unlike ParseDoorStatus, the status and the time are read
            /// from the value text, as ParseOutputStatus reads them.
            /// </summary>
            private static InputStatus ParseInputStatus(string response)
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(response);
                // Every direct struct is merged into the single InputStatus, so a later member
                // with the same name wins.
                XmlNodeList Inputs = doc.SelectNodes("methodResponse/params/param/value/struct");
                InputStatus Input = new InputStatus();
                if (Inputs != null)
                {
                    foreach (XmlNode _Input in Inputs)
                    {
                        XmlNodeList props = _Input.SelectNodes("member");
                        if (props != null)
                        {
                            foreach (XmlNode prop in props)
                            {
                                XmlNode name = prop.SelectSingleNode("name");
                                XmlNode value = prop.SelectSingleNode("value");
                                if (name != null && value != null)
                                {
                                    if (name.InnerText == "ItemGuid")
                                    {
                                        Input.ItemGuid = value.InnerText != "" ? new Guid(value.InnerText) : new Guid();
                                    }
                                    else if (name.InnerText == "ItemName") Input.ItemName = value.InnerText;
                                    else if (name.InnerText == "ItemStatus") Enum.TryParse<InputStatus.InputStatusCodes>(value.InnerText, out Input.ItemStatus);
                                    else if (name.InnerText == "ItemStatusText") Input.ItemStatusText = value.InnerText;
                                    else if (name.InnerText == "ItemStatusTime") DateTime.TryParse(value.InnerText, out Input.ItemStatusTime);
                                }
                            }
                        }
                    }
                }
                return Input;
            }
        }
        //----------------------- OUTPUT ---------------------------------
        public class Output
        {
            public class ScheduledAction
            {
                /// <summary>
                /// The names here are what OutputSet sends as text, for example "SlowFlash", so
                /// renaming a member changes the request.
                /// </summary>
                public enum OutputPointActions { Reset = 0, Set = 1, SlowFlash = 2, FastFlash = 3, Preset = 4 };

                /// <summary>
                /// Filled from the Action member. The match is case-sensitive, so "Set" parses but
                /// "set" leaves Reset (0).
                /// </summary>
                public OutputPointActions Action;
                public string ItemName;
                public Guid ItemGuid;
                public int ScheduledID;
                public DateTime ScheduledTime;
                /// <summary>
                /// An int taken from the ScheduledDuration member, and 0 when that member is absent
                /// or not numeric.
                /// </summary>
                public int ScheduledDuration;
            }

            public class OutputStatus
            {
                /// <summary>
                /// Reset is 0, so an OutputStatus whose status was never parsed reads as Reset, not
                /// Unknown.
                /// </summary>
                public enum ItemStatusCodes { Reset = 0, Set = 1, Unknown = 2 };

                public string ItemName;
                public Guid ItemGuid;
                public ItemStatusCodes ItemStatus;
                public string ItemStatusText;
                public DateTime ItemStatusTime;

            }

            /// <summary>
            /// Holds one output point, filled by ParseOutputList or ParsePanelComponents with the
            /// same nine fields.
            /// </summary>
            public string ItemName;
            public Guid ItemGuid;
            public string PartitionName;
            public Guid PartitionGuid;
            public Boolean IsPublic;
            public string TerminalName;
            public Guid TerminalGuid;
            public string PanelName;
            public Guid PanelGuid;

            /// <summary>
            /// Lists the outputs of a partition, identified by its guid.
            /// </summary>
            public static List<Output> OutputGetList(string Username, string Password, Guid PartitionGuid, SendCommand Callback)
            {
                string[] Params = { Username, Password, PartitionGuid.ToString()  };
                string Command = GenerateXMLForCommand("OutputGetList", Params);
                string ResponseText = Callback(Command);
                return ParseOutputList(ResponseText);
            }

            public static List<Output> OutputGetList(string Username, string Password, string PartitionName, SendCommand Callback)
            {
                string[] Params = { Username, Password, PartitionName };
                string Command = GenerateXMLForCommand("OutputGetListByName", Params);
                string ResponseText = Callback(Command);
                return ParseOutputList(ResponseText);
            }
            
            /// <summary>
            /// Unlike the other list parsers, this one does not check name and value for null.
            /// Every member must contain both a name and a value element, or a
            /// NullReferenceException is thrown.
            /// </summary>
            private static List<Output> ParseOutputList(string response)
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(response);
                XmlNodeList Outputs = doc.SelectNodes("methodResponse/params/param/value/array/data/value");
                List<Output> OutputList = new List<Output>();
                if (Outputs != null)
                {
                    foreach (XmlNode Output in Outputs)
                    {
                        Output P = new Output();
                        XmlNodeList Members = Output.SelectNodes("struct");
                        if (Members != null)
                        {
                            foreach (XmlNode Member in Members)
                            {
                                XmlNodeList props = Member.SelectNodes("member");
                                if (props != null)
                                {
                                    foreach (XmlNode prop in props)
                                    {
                                        XmlNode name = prop.SelectSingleNode("name");
                                        XmlNode value = prop.SelectSingleNode("value");
                                        if (name.InnerText == "ItemName") 
                                        {
                                            P.ItemName = value.InnerText;
                                        }
                                        else if (name.InnerText == "ItemGuid")
                                        {
                                            P.ItemGuid = value.InnerText != "" ? new Guid(value.InnerText) : new Guid();
                                        }
                                        else if (name.InnerText == "PartitionName")
                                        {
                                            P.PartitionName = value.InnerText;
                                        }
                                        else if (name.InnerText == "PartitionGuid")
                                        {
                                            P.PartitionGuid = value.InnerText != "" ? new Guid(value.InnerText) : new Guid();
                                        }
                                        else if (name.InnerText == "Public") P.IsPublic=(value.InnerText=="1");
                                        else if(name.InnerText == "TerminalName") 
                                        {
                                            P.TerminalName = value.InnerText;
                                        }
                                        else if (name.InnerText == "TerminalGuid")
                                        {
                                            P.TerminalGuid = value.InnerText != "" ? new Guid(value.InnerText) : new Guid();
                                        }
                                        else if (name.InnerText == "PanelName") 
                                        {
                                            P.PanelName = value.InnerText;
                                        }
                                        else if (name.InnerText == "PanelGuid")
                                        {
                                            P.PanelGuid = value.InnerText != "" ? new Guid(value.InnerText) : new Guid();
                                        }
                                    }
                                }
                            }
                        }
                        OutputList.Add(P);
                    }
                }
                return OutputList;
            }
            /// <summary>
            /// Lists the scheduled actions of one output, identified by its guid.
            /// </summary>
            public static List<ScheduledAction> OutputGetScheduled(string Username, string Password, Guid OutputGuid, SendCommand Callback) 
            {
                string[] Params = { Username, Password, OutputGuid.ToString() };
                string Command = GenerateXMLForCommand("OutputGetScheduled", Params);
                string ResponseText = Callback(Command);
                return ParseOutputScheduled(ResponseText);
            }

            public static List<ScheduledAction> OutputGetScheduled(string Username, string Password, string OutputName, string PartitionName, SendCommand Callback)
            {
                string[] Params = { Username, Password, OutputName, PartitionName };
                string Command = GenerateXMLForCommand("OutputGetScheduledByName", Params);
                string ResponseText = Callback(Command);
                return ParseOutputScheduled(ResponseText);
            }
            
            /// <summary>
            /// Same precondition as ParseOutputList: each member needs both name and value. Times
            /// are parsed in the current culture.
            /// </summary>
            private static List<ScheduledAction> ParseOutputScheduled(string response)
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(response);
                XmlNodeList Outputs = doc.SelectNodes("methodResponse/params/param/value/array/data/value");
                List<ScheduledAction> OutputList = new List<ScheduledAction>();
                if (Outputs != null)
                {
                    foreach (XmlNode Output in Outputs)
                    {
                        ScheduledAction P = new ScheduledAction();
                        XmlNodeList Members = Output.SelectNodes("struct");
                        if (Members != null)
                        {
                            foreach (XmlNode Member in Members)
                            {
                                XmlNodeList props = Member.SelectNodes("member");
                                if (props != null)
                                {
                                    foreach (XmlNode prop in props)
                                    {
                                        XmlNode name = prop.SelectSingleNode("name");
                                        XmlNode value = prop.SelectSingleNode("value");
                                        // Action accepts names such as "FastFlash" or numbers such
                                        // as "3".
                                        if (name.InnerText == "Action") Enum.TryParse<ScheduledAction.OutputPointActions>(value.InnerText, out P.Action);
                                        else if (name.InnerText == "ItemName") 
                                        {
                                            P.ItemName = value.InnerText;
                                        }
                                        else if (name.InnerText == "ItemGuid")
                                        {
                                            P.ItemGuid = value.InnerText != "" ? new Guid(value.InnerText) : new Guid();
                                        }
                                        else if (name.InnerText == "ScheduledID") int.TryParse(value.InnerText, out P.ScheduledID);
                                        else if (name.InnerText == "ScheduledTime") DateTime.TryParse(value.InnerText, out P.ScheduledTime);
                                        else if (name.InnerText == "ScheduledDuration") int.TryParse(value.InnerText, out P.ScheduledDuration);
                                    }
                                }
                            }
                        }
                        OutputList.Add(P);
                    }
                }
                return OutputList;
            }
            /// <summary>
            /// Returns a list, not a single object, because ParseOutputStatus reads an array. A
            /// reply holding one struct without an array gives an empty list.
            /// </summary>
            public static List<OutputStatus> OutputGetStatus(string Username, string Password, Guid OutputGuid, SendCommand Callback) 
            {
                string[] Params = { Username, Password, OutputGuid.ToString() };
                string Command = GenerateXMLForCommand("OutputGetStatus", Params);
                string ResponseText = Callback(Command);
                return ParseOutputStatus(ResponseText);
            }

            public static List<OutputStatus> OutputGetStatus(string Username, string Password, string OutputName, string PartitionName, SendCommand Callback)
            {
                string[] Params = { Username, Password, OutputName, PartitionName };
                string Command = GenerateXMLForCommand("OutputGetStatusByName", Params);
                string ResponseText = Callback(Command);
                return ParseOutputStatus(ResponseText);
            }
            
            /// <summary>
            /// Turns an array of structs into OutputStatus objects, one per element. It takes
            /// ItemStatus and ItemStatusTime from the value text, whereas ParseDoorStatus needs
            /// typed children.
            /// </summary>
            private static List<OutputStatus> ParseOutputStatus(string response)
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(response);
                XmlNodeList Outputs = doc.SelectNodes("methodResponse/params/param/value/array/data/value");
                List<OutputStatus> OutputStatusList = new List<OutputStatus>();
                if (Outputs != null)
                {
                    foreach (XmlNode Output in Outputs)
                    {
                        OutputStatus P = new OutputStatus();
                        XmlNodeList Members = Output.SelectNodes("struct");
                        if (Members != null)
                        {
                            foreach (XmlNode Member in Members)
                            {
                                XmlNodeList props = Member.SelectNodes("member");
                                if (props != null)
                                {
                                    foreach (XmlNode prop in props)
                                    {
                                        XmlNode name = prop.SelectSingleNode("name");
                                        XmlNode value = prop.SelectSingleNode("value");
                                        if (name != null && value != null)
                                        {
                                            if (name.InnerText == "ItemName")
                                            {
                                                P.ItemName = value.InnerText;
                                            }
                                            else if (name.InnerText == "ItemGuid")
                                            {
                                                P.ItemGuid = value.InnerText != "" ? new Guid(value.InnerText) : new Guid();
                                            }
                                            else if (name.InnerText == "ItemStatus")
                                            {
                                                // For example, "Set" or "1" gives Set, and text that
                                                // fails leaves Reset.
                                                Enum.TryParse<OutputStatus.ItemStatusCodes>(value.InnerText, out P.ItemStatus);
                                            }
                                            else if (name.InnerText == "ItemStatusText")
                                            {
                                                P.ItemStatusText = value.InnerText;
                                            }
                                            else if (name.InnerText == "ItemStatusTime")
                                            {
                                                DateTime.TryParse(value.InnerText, out P.ItemStatusTime);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        OutputStatusList.Add(P);
                    }
                }
                return OutputStatusList;
            }
            public static Boolean OutputSet(string Username, string Password, Guid OutputGuid, ScheduledAction.OutputPointActions Action, SendCommand Callback) 
            {
                // The action goes as its enum name, not its number.
                string[] Params = { Username, Password, OutputGuid.ToString(), Action.ToString() };
                // OutputSet uses the all-string builder, so "SlowFlash" is sent as exactly that
                // word.
                string Command = GenerateXMLForCommand("OutputSet", Params);
                string ResponseText = Callback(Command);
                return ReadBooleanResponse(ResponseText);
            }
            public static Boolean OutputSet(string Username, string Password, string OutputName, string PartitionName, ScheduledAction.OutputPointActions Action, SendCommand Callback)
            {
                string[] Params = { Username, Password, OutputName, PartitionName, Action.ToString() };
                string Command = GenerateXMLForCommand("OutputSetByName", Params);
                string ResponseText = Callback(Command);
                return ReadBooleanResponse(ResponseText);
            }
            /// <summary>
            /// Schedules an output action. The action goes as its name and ScheduledTime as a
            /// dateTime.iso8601 value.
            /// </summary>
            public static Boolean OutputSetScheduled(string Username, string Password, Guid OutputGuid, ScheduledAction.OutputPointActions Action, DateTime ScheduledTime, SendCommand Callback)
            {
                object[] Params = { Username, Password, OutputGuid.ToString(), Action.ToString(), ScheduledTime };
                string Command = GenerateCommandObjects("OutputSetScheduled", Params);
                string ResponseText = Callback(Command);
                return ReadBooleanResponse(ResponseText);
            }

            public static Boolean OutputSetScheduled(string Username, string Password, string OutputName, string PartitionName, ScheduledAction.OutputPointActions Action, DateTime ScheduledTime, SendCommand Callback)
            {
                object[] Params = { Username, Password, OutputName, PartitionName, Action.ToString(), ScheduledTime };
                string Command = GenerateCommandObjects("OutputSetByNameScheduled", Params);
                string ResponseText = Callback(Command);
                return ReadBooleanResponse(ResponseText);
            }
            public static Boolean OutputSetForDuration(string Username, string Password, Guid OutputGuid, ScheduledAction.OutputPointActions Action, int Duration, SendCommand Callback) 
            {
                // In this method the duration goes as an i4.
                object[] Params = { Username, Password, OutputGuid.ToString(), Action.ToString(), Duration };
                string Command = GenerateCommandObjects("OutputSetForDuration", Params);
                string ResponseText = Callback(Command);
                return ReadBooleanResponse(ResponseText);
            }

            public static Boolean OutputSetForDuration(string Username, string Password, string OutputName, string PartitionName, ScheduledAction.OutputPointActions Action, int Duration, SendCommand Callback)
            {
                // Duration is the last value and goes as an i4.
                object[] Params = { Username, Password, OutputName, PartitionName, Action.ToString(), Duration };
                string Command = GenerateCommandObjects("OutputSetForDurationByName", Params);
                string ResponseText = Callback(Command);
                return ReadBooleanResponse(ResponseText);
            }
            public static Boolean OutputSetForDurationScheduled(string Username, string Password, Guid OutputGuid, ScheduledAction.OutputPointActions Action, int Duration, DateTime ScheduledTime, SendCommand Callback)
            {
                // In the scheduled variants the duration goes as a string, while the time goes as
                // a dateTime.iso8601 value.
                object[] Params = { Username, Password, OutputGuid.ToString(), Action.ToString(), Duration.ToString(), ScheduledTime };
                string Command = GenerateCommandObjects("OutputSetForDurationScheduled", Params);
                string ResponseText = Callback(Command);
                return ReadBooleanResponse(ResponseText);
            }

            public static Boolean OutputSetForDurationScheduled(string Username, string Password, string OutputName, string PartitionName, ScheduledAction.OutputPointActions Action, int Duration, DateTime ScheduledTime, SendCommand Callback)
            {
                // Sends seven values. Duration is turned into text before boxing, so the string
                // branch handles it, and only the time is typed.
                object[] Params = { Username, Password, OutputName, PartitionName, Action.ToString(), Duration.ToString(), ScheduledTime };
                string Command = GenerateCommandObjects("OutputSetForDurationByNameScheduled", Params);
                string ResponseText = Callback(Command);
                return ReadBooleanResponse(ResponseText);
            }
        }
        //----------------------- P2000 ----------------------------------

        public class P2000
        {
            /// <summary>
            /// Both version numbers stay 0 until P2000GetVersion reads them from i4 members of the
            /// reply struct.
            /// </summary>
            public int MajorVersion;
            public int MinorVersion;
            /// <summary>
            /// Returns an object in every case. After a fault, FaultMessage is set and both version
            /// numbers stay 0, because the fault reply has no params struct.
            /// </summary>
            public static P2000 P2000GetVersion(string Username, string Password, SendCommand Callback) 
            {
                // Created first, so the fault message can be stored on it before the reply is
                // parsed for versions.
                P2000 P2000Version = new P2000();
                string[] Params = { Username, Password };
                string Command = GenerateXMLForCommand("P2000GetVersion", Params);
                string ResponseText = Callback(Command);
                // A plain substring test: any reply text containing "<fault>" is treated as a
                // fault.
                if (ResponseText.Contains("<fault>"))
                {
                    // ReadFaultMessage parses the reply on its own, and the version parse below
                    // runs whether or not a fault was found.
                    P2000Version.ReadFaultMessage(ResponseText);
                }
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                // This load has no guard, so a reply that is not well-formed throws here, even
                // though ReadFaultMessage swallowed the same error.
                doc.LoadXml(ResponseText);
                XmlNodeList versions = doc.SelectNodes("methodResponse/params/param/value/struct");
                if (versions != null && versions.Count>0)
                {
                    foreach (XmlNode version in versions)
                    {
                        XmlNodeList props = version.SelectNodes("member");
                        if (props != null)
                        {
                            foreach (XmlNode prop in props)
                            {
                                XmlNode name = prop.SelectSingleNode("name");
                                // Only i4 values are read. A version sent with another type leaves
                                // the field at 0.
                                XmlNode value = prop.SelectSingleNode("value/i4");
                                if (name != null && value != null)
                                {
                                    if (name.InnerText == "MajorVersion")
                                    {
                                        // TryParse assigns the field directly, so "12" gives 12
                                        // and unparsable text gives 0.
                                        int.TryParse(value.InnerText, out P2000Version.MajorVersion);
                                    }
                                    else if (name.InnerText == "MinorVersion")
                                    {
                                        int.TryParse(value.InnerText, out P2000Version.MinorVersion);
                                    }

                                }
                            }
                        }
                    }
                }
                return P2000Version;
            }
            /// <summary>
            /// Fills FaultMessage from faultString in the first fault struct. Any parse error is
            /// swallowed and leaves the message empty.
            /// </summary>
            private void ReadFaultMessage(string xml)
            {
                try
                {
                    // Reset at the start, so a second call on the same object does not keep an
                    // older message.
                    FaultMessage = "";
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.LoadXml(xml);
                    // Fault replies carry a struct under methodResponse/fault/value, and only the
                    // first such struct is read.
                    XmlNodeList error = doc.SelectNodes("methodResponse/fault/value/struct");
                    if (error != null && error.Count > 0)
                    {
                        foreach (XmlNode prop in error[0].SelectNodes("member"))
                        {
                            XmlNode name = prop.SelectSingleNode("name");
                            XmlNode stringvalue = prop.SelectSingleNode("value");
                            if (name != null && stringvalue != null)
                            {
                                if (name.InnerText == "faultString")
                                {
                                    // A later faultString member in the same struct would
                                    // overwrite this value.
                                    FaultMessage = stringvalue.InnerText;
                                }
                            }
                        }
                    }
                }
                catch (Exception) { }
            }

            /// <summary>
            /// Starts empty, and ReadFaultMessage only assigns strings taken from InnerText, so
            /// code in this class never leaves it null.
            /// </summary>
            public string FaultMessage = "";
        }
        //----------------------- PANEL ----------------------------------
        public class Panel
        {
            /// <summary>
            /// Lists are created up front, so callers get empty lists, never null, when a component
            /// group is missing.
            /// </summary>
            public class Components
            {
                public List<Terminal> Terminals = new List<Terminal>();
                public List<Input> Inputs = new List<Input>();
                public List<Output> Outputs = new List<Output>();
            }

            /// <summary>
            /// Holds one panel as read by ParsePanels, with ItemModel kept as the raw model text.
            /// </summary>
            public string ItemName;
            public Guid ItemGuid;
            public string ItemModel;
            public string PartitionName;
            public Guid PartitionGuid;
            public Boolean IsPublic;

            /// <summary>
            /// Needs both the panel guid and its partition guid, sent as two strings in that order.
            /// </summary>
            public static Components PanelGetComponents(string Username, string Password, Guid PanelGuid, Guid PartitionGuid, SendCommand Callback)
            {
                string[] Params = { Username, Password, PanelGuid.ToString(), PartitionGuid.ToString() };
                string Command = GenerateXMLForCommand("PanelGetComponents", Params);
                string ResponseText = Callback(Command);
                return ParsePanelComponents(ResponseText);
            }

            public static Components PanelGetComponents(string Username, string Password, string PanelName, string PartitionName, SendCommand Callback)
            {
                string[] Params = { Username, Password, PanelName, PartitionName };
                string Command = GenerateXMLForCommand("PanelGetComponentsByName", Params);
                string ResponseText = Callback(Command);
                return ParsePanelComponents(ResponseText);
            }
            
            /// <summary>
            /// Sorts the struct members by name into Inputs, Outputs and Terminals, and ignores
            /// other names. A member with no name element throws a NullReferenceException.
            /// </summary>
            private static Components ParsePanelComponents(string response)
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(response);
                // Each direct struct maps group names, Inputs, Outputs or Terminals, to arrays of
                // item structs. Members with any other name are passed over.
                XmlNodeList Components = doc.SelectNodes("methodResponse/params/param/value/struct");
                Components p = new Components();
                if (Components != null)
                {
                    foreach (XmlNode Component in Components)
                    {
                        XmlNodeList comps = Component.SelectNodes("member");
                        if (comps != null)
                        {
                            foreach (XmlNode comp in comps) 
                            {
                                XmlNode compName = comp.SelectSingleNode("name");
                                if (compName.InnerText == "Inputs")
                                {
                                    // Each match becomes one Input. A group whose value is not an
                                    // array yields no items instead of an error.
                                    XmlNodeList Inputs = comp.SelectNodes("value/array/data/value");
                                    foreach (XmlNode Input in Inputs)
                                    {

                                        Input I = new Input();
                                        // The "struct/member" path flattens all structs of an
                                        // element into one object.
                                        XmlNodeList Members = Input.SelectNodes("struct/member");
                                        if (Members != null)
                                        {
                                            foreach (XmlNode prop in Members)
                                            {
                                                XmlNode name = prop.SelectSingleNode("name");
                                                XmlNode value = prop.SelectSingleNode("value");
                                                if (name != null && value != null)
                                                {
                                                    if (name.InnerText == "ItemName") 
                                                    {
                                                        I.ItemName = value.InnerText;
                                                    }
                                                    else if (name.InnerText == "ItemGuid")
                                                    {
                                                        I.ItemGuid = value.InnerText != "" ? new Guid(value.InnerText) : new Guid();
                                                    }
                                                    else if (name.InnerText == "PartitionName")
                                                    {
                                                        I.PartitionName = value.InnerText;
                                                    }
                                                    else if (name.InnerText == "PartitionGuid")
                                                    {
                                                        I.PartitionGuid = value.InnerText != "" ? new Guid(value.InnerText) : new Guid();
                                                    }
                                                    else if (name.InnerText == "Public")
                                                    {
                                                        I.IsPublic = (value.InnerText == "1");
                                                    }
                                                    else if (name.InnerText == "TerminalName")
                                                    {
                                                        I.TerminalName = value.InnerText;
                                                    }
                                                    else if (name.InnerText == "TerminalGuid")
                                                    {
                                                        I.TerminalGuid = (value.InnerText != "") ? new Guid(value.InnerText) : new Guid();
                                                    }
                                                    else if (name.InnerText == "PanelName")
                                                    {
                                                        I.PanelName = value.InnerText;
                                                    }
                                                    else if (name.InnerText == "PanelGuid")
                                                    {
                                                        I.PanelGuid = (value.InnerText != "") ? new Guid(value.InnerText) : new Guid();
                                                    }
                                                    else if(name.InnerText == "SupportsSuppression") I.SupportsSuppression = (value.InnerText == "1");
                                                }
                                            }
                                        }
                                        // Added even when no field matched, so the Inputs count
                                        // equals the length of the array.
                                        p.Inputs.Add(I);

                                    }
                                }
                                else if (compName.InnerText == "Outputs")
                                {
                                    XmlNodeList Outputs = comp.SelectNodes("value/array/data/value");
                                    foreach (XmlNode Output in Outputs)
                                    {

                                        Output O = new Output();
                                        XmlNodeList Members = Output.SelectNodes("struct/member");
                                        if (Members != null)
                                        {
                                            foreach (XmlNode prop in Members)
                                            {
                                                XmlNode name = prop.SelectSingleNode("name");
                                                XmlNode value = prop.SelectSingleNode("value");
                                                if (name != null && value != null)
                                                {
                                                    if (name.InnerText == "ItemName") 
                                                    {
                                                        O.ItemName = value.InnerText;
                                                    }
                                                    else if (name.InnerText == "ItemGuid")
                                                    {
                                                        O.ItemGuid = value.InnerText != "" ? new Guid(value.InnerText) : new Guid();
                                                    }
                                                    else if (name.InnerText == "PartitionName")
                                                    {
                                                        O.PartitionName = value.InnerText;
                                                    }
                                                    else if (name.InnerText == "PartitionGuid")
                                                    {
                                                        O.PartitionGuid = value.InnerText != "" ? new Guid(value.InnerText) : new Guid();
                                                    }
                                                    else if (name.InnerText == "Public") O.IsPublic = (value.InnerText == "1");
                                                    else if (name.InnerText == "TerminalName") O.TerminalName = value.InnerText;
                                                    else if (name.InnerText == "TerminalGuid")
                                                    {
                                                        O.TerminalGuid = value.InnerText != "" ? new Guid(value.InnerText) : new Guid();
                                                    }
                                                    else if (name.InnerText == "PanelName") O.PanelName = value.InnerText;
                                                    else if (name.InnerText == "PanelGuid")
                                                    {
                                                        O.PanelGuid = value.InnerText != "" ? new Guid(value.InnerText) : new Guid();
                                                    }
                                                }
                                            }
                                        }
                                        p.Outputs.Add(O);

                                    }
                                }
                                else if (compName.InnerText == "Terminals")
                                {
                                    // Terminals are read with the same three flag members as
                                    // TerminalGetList, and each flag is true only for "1".
                                    XmlNodeList Terminals = comp.SelectNodes("value/array/data/value");
                                    foreach (XmlNode Terminal in Terminals)
                                    {

                                        Terminal T = new Terminal();
                                        XmlNodeList Members = Terminal.SelectNodes("struct/member");
                                        if (Members != null)
                                        {
                                            foreach (XmlNode prop in Members)
                                            {
                                                XmlNode name = prop.SelectSingleNode("name");
                                                XmlNode value = prop.SelectSingleNode("value");
                                                if (name != null && value != null)
                                                {
                                                    if (name.InnerText == "ItemName")
                                                    {
                                                        T.ItemName = value.InnerText;
                                                    }
                                                    else if (name.InnerText == "ItemGuid")
                                                    {
                                                        T.ItemGuid = value.InnerText != "" ? new Guid(value.InnerText) : new Guid();
                                                    }
                                                    else if (name.InnerText == "PartitionName")
                                                    {
                                                        T.PartitionName = value.InnerText;
                                                    }
                                                    else if (name.InnerText == "PartitionGuid")
                                                    {
                                                        T.PartitionGuid = value.InnerText != "" ? new Guid(value.InnerText) : new Guid();
                                                    }
                                                    else if (name.InnerText == "Public")
                                                    {
                                                        T.IsPublic = (value.InnerText == "1");
                                                    }
                                                    else if (name.InnerText == "InputTerminal")
                                                    {
                                                        T.IsInputTerminal = (value.InnerText == "1");
                                                    }
                                                    else if (name.InnerText == "OutputTerminal")
                                                    {
                                                        T.IsOutputTerminal = (value.InnerText == "1");
                                                    }
                                                    else if (name.InnerText == "ReaderTerminal")
                                                    {
                                                        T.IsReaderTerminal = (value.InnerText == "1");
                                                    }
                                                    else if (name.InnerText == "PanelName")
                                                    {
                                                        T.PanelName = value.InnerText;
                                                    }
                                                    else if (name.InnerText == "PanelGuid")
                                                    {
                                                        T.PanelGuid = value.InnerText != "" ? new Guid(value.InnerText) : new Guid();
                                                    }
                                                }
                                            }
                                        }
                                        p.Terminals.Add(T);

                                    }
                                }
                            }
                        }
                    }
                }
                // Returns the Components object even for a fault reply, with three empty lists.
                return p;
            }
            /// <summary>
            /// Lists the panels of a partition, identified by its guid.
            /// </summary>
            public static List<Panel> PanelGetList(string Username, string Password, Guid PartitionGuid, SendCommand Callback) 
            {
                string[] Params = { Username, Password,PartitionGuid.ToString() };
                string Command = GenerateXMLForCommand("PanelGetList", Params);
                string ResponseText = Callback(Command);
                return ParsePanels(ResponseText);
            }

            public static List<Panel> PanelGetList(string Username, string Password, string PartitionName, SendCommand Callback)
            {
                string[] Params = { Username, Password,PartitionName  };
                string Command = GenerateXMLForCommand("PanelGetListByName", Params);
                string ResponseText = Callback(Command);
                return ParsePanels(ResponseText);
            }
            
            /// <summary>
            /// Uses the same array-of-structs walk as the other list parsers and fills six Panel
            /// fields from each element.
            /// </summary>
            private static List<Panel> ParsePanels(string response)
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(response);
                XmlNodeList Panels = doc.SelectNodes("methodResponse/params/param/value/array/data/value");
                List<Panel> PanelList = new List<Panel>();
                if (Panels != null)
                {
                    foreach (XmlNode Panel in Panels)
                    {
                        Panel P = new Panel();
                        XmlNodeList Members = Panel.SelectNodes("struct");
                        if (Members != null)
                        {
                            foreach (XmlNode Member in Members)
                            {
                                XmlNodeList props = Member.SelectNodes("member");
                                if (props != null)
                                {
                                    foreach (XmlNode prop in props)
                                    {
                                        XmlNode name = prop.SelectSingleNode("name");
                                        XmlNode value = prop.SelectSingleNode("value");
                                        if (name != null && value != null)
                                        {
                                            if (name.InnerText == "ItemName") P.ItemName = value.InnerText;
                                            else if (name.InnerText == "ItemGuid")
                                            {
                                                P.ItemGuid = value.InnerText != "" ? new Guid(value.InnerText) : new Guid();
                                            }
                                            else if (name.InnerText == "ItemModel") P.ItemModel = value.InnerText;
                                            else if (name.InnerText == "PartitionName") P.PartitionName = value.InnerText;
                                            else if (name.InnerText == "PartitionGuid")
                                            {
                                                P.PartitionGuid = value.InnerText != "" ? new Guid(value.InnerText) : new Guid();
                                            }
                                            else if (name.InnerText == "Public") P.IsPublic = (value.InnerText == "1");
                                        }
                                    }
                                }
                            }
                        }
                        PanelList.Add(P);
                    }
                }
                return PanelList;
            }
        }

        //----------------------- PARTITION ------------------------------
        public class Partition
        {
            /// <summary>
            /// Holds one partition, and PartitionGetList fills only these two fields.
            /// </summary>
            public string PartitionName;
            public Guid PartitionGuid;

            public static List<Partition> PartitionGetList(string Username, string Password, SendCommand Callback) 
            {
                // Only the two credential values are sent, so the request carries no partition
                // filter.
                string[] Params = { Username, Password };
                string Command = GenerateXMLForCommand("PartitionGetList", Params);
                string ResponseText = Callback(Command);
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(ResponseText);
                XmlNodeList Partitions = doc.SelectNodes("methodResponse/params/param/value/array/data/value");
                List<Partition> PartitionList = new List<Partition>();
                if (Partitions != null)
                {
                    foreach (XmlNode Partition in Partitions){
                        Partition p = new Partition();
                        XmlNodeList Members = Partition.SelectNodes("struct");
                        if (Members != null)
                        {
                            foreach (XmlNode Member in Members){
                                XmlNodeList props = Member.SelectNodes("member");
                                if (props != null)
                                {
                                    foreach (XmlNode prop in props){
                                        XmlNode name = prop.SelectSingleNode("name");
                                        XmlNode value = prop.SelectSingleNode("value");
                                        if (name != null && value != null)
                                        {
                                            if (name.InnerText == "PartitionName") p.PartitionName = value.InnerText;
                                            else if (name.InnerText == "PartitionGuid") p.PartitionGuid = value.InnerText != "" ? new Guid(value.InnerText) : new Guid();
                                        }
                                    }
                                }
                            }
                        }
                        PartitionList.Add(p);
                    }
                }
                return PartitionList;
            }
        }
        //----------------------- TERMINAL -------------------------------
        public class Terminal
        {
            /// <summary>
            /// Holds one terminal. The three Is...Terminal flags are set independently, so one
            /// terminal can be marked as more than one kind.
            /// </summary>
            public string ItemName;
            public Guid ItemGuid;
            public string PartitionName;
            public Guid PartitionGuid;
            public Boolean IsPublic;
            public Boolean IsInputTerminal;
            public Boolean IsOutputTerminal;
            public Boolean IsReaderTerminal;
            public string PanelName;
            public Guid PanelGuid;

            /// <summary>
            /// Lists the terminals of a partition by guid, parsing inline with the same member-name
            /// rules as the shared list parsers.
            /// </summary>
            public static List<Terminal> TerminalGetList(string Username, string Password, Guid PartitionGuid, SendCommand Callback) 
            {
                string[] Params = { Username, Password,PartitionGuid.ToString() };
                string Command = GenerateXMLForCommand("TerminalGetList", Params);
                string ResponseText = Callback(Command);
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(ResponseText);
                XmlNodeList Terminals = doc.SelectNodes("methodResponse/params/param/value/array/data/value");
                List<Terminal> TerminalList = new List<Terminal>();
                if (Terminals != null)
                {
                    foreach (XmlNode Terminal in Terminals){
                        Terminal p = new Terminal();
                        XmlNodeList Members = Terminal.SelectNodes("struct");
                        if (Members != null)
                        {
                            foreach (XmlNode Member in Members){
                                XmlNodeList props = Member.SelectNodes("member");
                                if (props != null)
                                {
                                    foreach (XmlNode prop in props){
                                        XmlNode name = prop.SelectSingleNode("name");
                                        XmlNode value = prop.SelectSingleNode("value");
                                        if (name != null && value != null)
                                        {
                                            if (name.InnerText == "ItemName") p.ItemName = value.InnerText;
                                            else if (name.InnerText == "ItemGuid")
                                            {
                                                p.ItemGuid = value.InnerText != "" ? new Guid(value.InnerText) : new Guid();
                                            }
                                            else if (name.InnerText == "PartitionName") p.PartitionName = value.InnerText;
                                            else if (name.InnerText == "PartitionGuid")
                                            {
                                                p.PartitionGuid = value.InnerText != "" ? new Guid(value.InnerText) : new Guid();
                                            }
                                            else if (name.InnerText == "Public") p.IsPublic = (value.InnerText == "1");
                                            else if(name.InnerText == "InputTerminal") p.IsInputTerminal = (value.InnerText=="1");
                                            else if(name.InnerText == "OutputTerminal") p.IsOutputTerminal = (value.InnerText=="1");
                                            else if(name.InnerText == "ReaderTerminal") p.IsReaderTerminal=(value.InnerText=="1");
                                            else if(name.InnerText == "PanelName") p.PanelName = value.InnerText;
                                            else if (name.InnerText == "PanelGuid")
                                            {
                                                p.PanelGuid = value.InnerText != "" ? new Guid(value.InnerText) : new Guid();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        TerminalList.Add(p);
                    }
                }
                return TerminalList;
            }
        }

        //------DEVICE TREE----------------//
        public class DeviceTree
        {
            /// <summary>
            /// These lists start as null. Nothing here fills them.
            /// </summary>
            public List<DeviceTreePartition> DeviceTreePartitions;
            public class DeviceTreePartition
            {
                /// <summary>
                /// Pairs a Partition with its panels. The constructor sets only Partition, so
                /// Panels stays null until something assigns it.
                /// </summary>
                public Partition Partition;
                public List<DeviceTreePanel> Panels;

                public DeviceTreePartition(Partition partition)
                {
                    Partition = partition;
                }
            }
            public class DeviceTreePanel
            {
                /// <summary>
                /// Pairs a Panel with its components. Components stays null until assigned, for
                /// example with the result of PanelGetComponents.
                /// </summary>
                public Panel Panel;
                public Panel.Components Components;

                public DeviceTreePanel(Panel panel)
                {
                    Panel = panel;
                }
            }


        }

        /// <summary>
        /// Receives the full methodCall XML and must return the raw reply text. Every parser
        /// expects the reply to have a methodResponse root and to be well-formed, or LoadXml
        /// throws.
        /// </summary>
        public delegate string SendCommand(string Command);


}




}
