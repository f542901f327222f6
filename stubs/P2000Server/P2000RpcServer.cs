// Stand-in for the JCI P2000 server's XML-RPC interface: answers each methodCall (HTTP POST) that
// the driver's JCIP2000Commands sends, from and to the in-memory P2000Site. Every call carries the
// user name and password first; a wrong pair, an unknown item or a bad parameter gets a fault with
// a faultString. Lists are arrays of structs, single items structs, commands an i4 of 1. Each call
// is printed with its parameters, never the password. "...ByName" methods name the item and its
// partition instead of giving the item's guid.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;

namespace P2000Server
{
    public class P2000RpcServer : IDisposable
    {
        /// <summary>Reply text that is already XML-RPC markup.</summary>
        class Xml { public string Text; public Xml(string text) { Text = text; } }

        /// <summary>The parameters after user name and password, read in order.</summary>
        class Call
        {
            public bool ByName;
            public List<string> Args;
            public Guid? LastPartition;
            int _next;
            public string Next()
            {
                if (_next >= Args.Count) throw new P2000Fault(6, "Missing parameter");
                return Args[_next++];
            }
            public int Int() { return int.Parse(Next(), CultureInfo.InvariantCulture); }
            public DateTime Time()
            {
                DateTime t = DateTime.Parse(Next(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                return t.Kind == DateTimeKind.Utc ? t.ToLocalTime() : t;
            }
        }

        private readonly P2000Site _site;
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, Func<Call, object>> _methods;

        public P2000RpcServer(P2000Site site, string ip, int port)
        {
            _site = site;
            _methods = Methods();
            _listener.Prefixes.Add(string.Format("http://{0}:{1}/", ip, port));
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                try
                {
                    HttpListenerContext context = _listener.GetContext();
                    string request = new StreamReader(context.Request.InputStream).ReadToEnd();
                    byte[] reply = Encoding.UTF8.GetBytes(Handle(request));
                    context.Response.ContentType = "text/xml";
                    context.Response.ContentLength64 = reply.Length;
                    context.Response.OutputStream.Write(reply, 0, reply.Length);
                    context.Response.Close();
                }
                catch (Exception) { }
            }
        }

        private string Handle(string request)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(request);
                string method = doc.SelectSingleNode("methodCall/methodName").InnerText;
                // A dateTime.iso8601 value has the compact XML-RPC form; Call.Time reads it as local time.
                List<string> args = doc.SelectNodes("methodCall/params/param/value").Cast<XmlNode>().Select(v => v.SelectSingleNode("dateTime.iso8601") == null ? v.InnerText
                    : DateTime.ParseExact(v.InnerText, "yyyyMMdd'T'HH:mm:ss", CultureInfo.InvariantCulture).ToString("o")).ToList();
                Console.WriteLine("{0:HH:mm:ss} {1}({2})", DateTime.Now, method, string.Join(", ", args.Where((a, i) => i != 1).Select(a => "\"" + a + "\"")));
                lock (_site)
                {
                    if (args.Count < 2 || args[0] != _site.User || args[1] != _site.Password) throw new P2000Fault(1, "Invalid user name or password");
                    _site.RunDue(DateTime.Now);
                    Func<Call, object> handler;
                    if (!_methods.TryGetValue(method.Replace("ByName", ""), out handler)) throw new P2000Fault(2, "Unknown method " + method);
                    return "<?xml version=\"1.0\"?><methodResponse><params><param><value>" + V(handler(new Call { ByName = method.Contains("ByName"), Args = args.Skip(2).ToList() }))
                        + "</value></param></params></methodResponse>";
                }
            }
            catch (Exception e)
            {
                P2000Fault fault = e as P2000Fault ?? new P2000Fault(7, "Bad request: " + e.Message);
                Console.WriteLine("  fault {0}: {1}", fault.Code, fault.Message);
                return "<?xml version=\"1.0\"?><methodResponse><fault><value>" + V(S("faultCode", fault.Code, "faultString", fault.Message)) + "</value></fault></methodResponse>";
            }
        }

        #region Reply values

        private static string V(object v)
        {
            if (v is Xml) return ((Xml)v).Text;
            if (v is int) return "<i4>" + v + "</i4>";
            if (v is bool) return "<boolean>" + ((bool)v ? "1" : "0") + "</boolean>";
            if (v is DateTime) return "<dateTime.iso8601>" + ((DateTime)v).ToString("s") + "</dateTime.iso8601>";
            return "<string>" + SecurityElement.Escape(Convert.ToString(v)) + "</string>";
        }

        /// <summary>A struct of name, value pairs.</summary>
        private static Xml S(params object[] members)
        {
            StringBuilder sb = new StringBuilder("<struct>");
            for (int i = 0; i < members.Length; i += 2) sb.AppendFormat("<member><name>{0}</name><value>{1}</value></member>", members[i], V(members[i + 1]));
            return new Xml(sb.Append("</struct>").ToString());
        }

        private static Xml A(IEnumerable<Xml> items)
        {
            return new Xml("<array><data>" + string.Concat(items.Select(x => "<value>" + x.Text + "</value>")) + "</data></array>");
        }

        /// <summary>The members every site item has, then the given ones.</summary>
        private Xml Item(SiteItem x, params object[] more)
        {
            return S(new object[] { "ItemName", x.Name, "ItemGuid", x.Guid, "PartitionName", _site.PartitionName(x.Partition), "PartitionGuid", x.Partition, "Public", x.Public }.Concat(more).ToArray());
        }

        private SiteTerminal TerminalOf(Guid terminal) { return _site.ByGuid(_site.Terminals, terminal.ToString()); }
        private SitePanel PanelOf(Guid panel) { return _site.ByGuid(_site.Panels, panel.ToString()); }

        private Xml Door(SiteTerminal t) { return Item(t, "PanelName", PanelOf(t.Panel).Name, "PanelGuid", t.Panel); }
        private Xml Terminal(SiteTerminal t)
        {
            return Item(t, "InputTerminal", t.InputTerminal, "OutputTerminal", t.OutputTerminal, "ReaderTerminal", t.ReaderTerminal, "PanelName", PanelOf(t.Panel).Name, "PanelGuid", t.Panel);
        }
        private Xml Input(SiteInput i)
        {
            SiteTerminal t = TerminalOf(i.Terminal);
            return Item(i, "TerminalName", t.Name, "TerminalGuid", t.Guid, "PanelName", PanelOf(t.Panel).Name, "PanelGuid", t.Panel, "SupportsSuppression", i.SupportsSuppression);
        }
        private Xml Output(SiteOutput o)
        {
            SiteTerminal t = TerminalOf(o.Terminal);
            return Item(o, "TerminalName", t.Name, "TerminalGuid", t.Guid, "PanelName", PanelOf(t.Panel).Name, "PanelGuid", t.Panel);
        }
        private Xml Alarm(SiteAlarm a)
        {
            return Item(a, "AlarmInstruction", a.Instruction, "AlarmType", a.Type, "AlarmTypeID", a.TypeID, "AlarmTypeGuid", a.TypeGuid, "AlarmCategory", a.Category,
                "AlarmPriority", a.Priority, "AlarmEscalationLevel", a.Escalation, "AlarmState", a.State, "AlarmStateTime", a.StateTime, "AlarmItemState", a.ItemState,
                "AlarmItemStateTime", a.StatusTime, "AlarmCompletionItemState", a.CompletionItemState, "AlarmAckRequired", a.AckRequired, "AlarmResponseRequired", a.ResponseRequired);
        }
        private Xml Cardholder(SiteCardholder c, params object[] more)
        {
            return S(new object[] { "PartitionName", _site.PartitionName(c.Partition), "PartitionGuid", c.Partition, "Public", c.Public, "CardholderDatabaseID", c.DatabaseID,
                "CardholderFirstName", c.FirstName, "CardholderMiddleName", c.MiddleName, "CardholderLastName", c.LastName, "CardholderGuid", c.Guid }.Concat(more).ToArray());
        }
        private Xml Badge(SiteCardholder c, SiteBadge b) { return Cardholder(c, "BadgeNumber", b.Number, "FacilityCode", b.FacilityCode, "IssueLevel", b.IssueLevel); }

        #endregion

        #region Parameters

        /// <summary>The item named by guid, or by name and partition for a ...ByName method.</summary>
        private T ItemArg<T>(Call c, List<T> items) where T : SiteItem
        {
            if (!c.ByName) return _site.ByGuid(items, c.Next());
            string name = c.Next(), partition = c.Next();
            c.LastPartition = _site.PartitionFilter(partition, true);
            return _site.ByName(items, name, partition);
        }

        private SiteTerminal DoorArg(Call c) { return ItemArg(c, _site.Doors); }

        private Guid? PartitionArg(Call c) { return _site.PartitionFilter(c.Next(), c.ByName); }

        private int OutputActionArg(Call c)
        {
            string action = c.Next();
            int index = Array.IndexOf(P2000Site.OutputActions, action);
            if (index < 0) throw new P2000Fault(6, "Unknown output action " + action);
            return index;
        }

        private int StateArg(Call c, int min, int max)
        {
            int state = c.Int();
            if (state < min || state > max) throw new P2000Fault(6, "Unknown state " + state);
            return state;
        }

        #endregion

        /// <summary>Each method by its name without "ByName".</summary>
        private Dictionary<string, Func<Call, object>> Methods()
        {
            P2000Site s = _site;
            return new Dictionary<string, Func<Call, object>>
            {
                ["P2000GetVersion"] = c => S("MajorVersion", s.MajorVersion, "MinorVersion", s.MinorVersion),
                ["PartitionGetList"] = c => A(s.Partitions.Select(p => S("PartitionName", p.Name, "PartitionGuid", p.Guid))),
                ["PanelGetList"] = c => { var f = PartitionArg(c); return A(s.Panels.Where(x => P2000Site.InPartition(x, f)).Select(p => Item(p, "ItemModel", p.Model))); },
                ["PanelGetComponents"] = c =>
                {
                    var panel = ItemArg(c, s.Panels);
                    var f = c.ByName ? c.LastPartition : PartitionArg(c);
                    var terminals = s.Terminals.Where(t => t.Panel == panel.Guid).ToList();
                    return S("Terminals", A(terminals.Where(t => P2000Site.InPartition(t, f)).Select(Terminal)),
                        "Inputs", A(s.Inputs.Where(i => terminals.Any(t => t.Guid == i.Terminal) && P2000Site.InPartition(i, f)).Select(Input)),
                        "Outputs", A(s.Outputs.Where(o => terminals.Any(t => t.Guid == o.Terminal) && P2000Site.InPartition(o, f)).Select(Output)));
                },
                ["TerminalGetList"] = c => { var f = PartitionArg(c); return A(s.Terminals.Where(x => P2000Site.InPartition(x, f)).Select(Terminal)); },

                ["AlarmGetList"] = c => { var f = PartitionArg(c); return A(s.Alarms.Where(x => P2000Site.InPartition(x, f)).Select(Alarm)); },
                ["AlarmGetState"] = c => ItemArg(c, s.Alarms).State,
                ["AlarmUpdate"] = c =>
                {
                    var a = ItemArg(c, s.Alarms);
                    a.State = StateArg(c, 1, 4);
                    a.StateTime = DateTime.Now;
                    a.Response = c.Next();
                    return 1;
                },
                ["AlarmUpdateItemState"] = c => { var a = ItemArg(c, s.Alarms); a.ItemState = StateArg(c, -1, 1); a.StatusTime = DateTime.Now; return 1; },
                ["AlarmCreate"] = c =>
                {
                    // Type guid, partition, public, name, instruction, category, priority, two unused texts, ack required, response required, escalation.
                    string typeGuid = c.Next();
                    var type = s.Alarms.FirstOrDefault(x => x.TypeGuid.ToString() == typeGuid.ToLower());
                    if (type == null) throw new P2000Fault(4, "Unknown alarm type " + typeGuid);
                    var f = PartitionArg(c);
                    if (f == null) throw new P2000Fault(3, "No partition given");
                    var a = new SiteAlarm { Guid = Guid.NewGuid(), Partition = f.Value, Type = type.Type, TypeID = type.TypeID, TypeGuid = type.TypeGuid, State = 4, StateTime = DateTime.Now, ItemState = 1 };
                    a.Public = c.Int() != 0; a.Name = c.Next(); a.Instruction = c.Next(); a.Category = c.Next(); a.Priority = c.Int(); c.Next(); c.Next();
                    a.AckRequired = c.Int() != 0; a.ResponseRequired = c.Int() != 0; a.Escalation = c.Int();
                    s.Alarms.Add(a);
                    return a.Guid.ToString();
                },

                ["BadgeGetInfoDetailed"] = c =>
                {
                    string number = c.Next(), siteName = c.Next();
                    if (siteName != s.SiteName) throw new P2000Fault(4, "Unknown site " + siteName);
                    var holder = s.Cardholders.FirstOrDefault(x => x.Badges.Any(b => b.Number.ToString() == number));
                    if (holder == null) throw new P2000Fault(4, "Unknown badge " + number);
                    return Badge(holder, holder.Badges.First(b => b.Number.ToString() == number));
                },
                ["CardholderGetListCount"] = c => { var f = PartitionArg(c); return S("Count", s.FindCardholders(f, c.Next(), c.Next()).Count()); },
                ["CardholderGetList"] = c =>
                {
                    var f = PartitionArg(c);
                    string first = c.Next(), last = c.Next();
                    return A(s.FindCardholders(f, first, last).Take(c.Int()).Select(x => Cardholder(x)));
                },
                ["CardholderGetBadgeList"] = c =>
                {
                    var holder = ItemArg(c, s.Cardholders);
                    var f = PartitionArg(c);
                    return A(P2000Site.InPartition(holder, f) ? holder.Badges.Select(b => Badge(holder, b)) : new Xml[0]);
                },
                ["CardholderGetImage"] = c =>
                {
                    var holder = ItemArg(c, s.Cardholders);
                    return S("CardholderImage", holder.Photo == null ? (object)"" : new Xml("<base64>" + Convert.ToBase64String(holder.Photo) + "</base64>"));
                },

                ["DoorGetList"] = c => { var f = PartitionArg(c); return A(s.Doors.Where(x => P2000Site.InPartition(x, f)).Select(Door)); },
                ["DoorGetStatus"] = c =>
                {
                    var t = DoorArg(c);
                    // The driver reads this time in the compact form, as UTC.
                    return S("ItemName", t.Name, "ItemGuid", t.Guid, "ItemStatus", t.Status, "ItemStatusText", P2000Site.DoorStatusNames[t.Status],
                        "ItemStatusTime", new Xml("<dateTime.iso8601>" + t.StatusTime.ToUniversalTime().ToString("yyyyMMdd'T'HH:mm:ss") + "</dateTime.iso8601>"));
                },
                ["DoorLock"] = c => { s.SetDoor(DoorArg(c), 0); return 1; },
                ["DoorUnlock"] = c => { s.SetDoor(DoorArg(c), 5); return 1; },
                ["DoorTimedUnlock"] = c => { var t = DoorArg(c); s.SetDoor(t, 5); t.RelockAt = DateTime.Now.AddSeconds(c.Int()); return 1; },
                ["DoorEnable"] = c => { var t = DoorArg(c); s.SetDoor(t, c.Int() != 0 ? 0 : 6); return 1; },
                ["DoorUnlockAll"] = c =>
                {
                    int status = c.Int() != 0 ? 5 : 0;
                    var f = PartitionArg(c);
                    foreach (var t in s.Doors.Where(x => P2000Site.InPartition(x, f))) s.SetDoor(t, status);
                    return 1;
                },
                ["DoorLockScheduled"] = c => { var t = DoorArg(c); s.Schedule(t.Scheduled, 0, 0, c.Time()); return 1; },
                ["DoorUnlockScheduled"] = c => { var t = DoorArg(c); s.Schedule(t.Scheduled, 1, 0, c.Time()); return 1; },
                ["DoorTimedUnlockScheduled"] = c => { var t = DoorArg(c); int time = c.Int(); s.Schedule(t.Scheduled, 3, time, c.Time()); return 1; },
                ["DoorGetScheduled"] = c =>
                {
                    var t = DoorArg(c);
                    return A(t.Scheduled.Select(x => S("Action", x.Action, "ItemName", t.Name, "ItemGuid", t.Guid, "ScheduledID", x.ID, "ScheduledTime", x.Time, "DoorTimedOverride", x.Duration)));
                },
                ["DoorGetAllScheduled"] = c =>
                {
                    var f = PartitionArg(c);
                    return A(s.Doors.Where(x => P2000Site.InPartition(x, f)).SelectMany(t => t.Scheduled.Select(x => Item(t, "PanelName", PanelOf(t.Panel).Name, "PanelGuid", t.Panel,
                        "Action", x.Action, "ScheduledID", x.ID, "ScheduledTime", x.Time, "DoorTimedOverride", x.Duration))));
                },
                ["DoorDeleteScheduled"] = c => { s.Unschedule(s.Terminals.Select(t => t.Scheduled), c.Int()); return 1; },
                ["DoorGetSecurityLevel"] = c =>
                {
                    var t = DoorArg(c);
                    return S("ItemName", t.Name, "ItemGuid", t.Guid, "ItemStatusValue", t.SecurityLevel, "ItemStatus", P2000Site.SecurityColours[Math.Min(Math.Max(t.SecurityLevel, 0), 6)]);
                },
                ["DoorSetSecurityLevel"] = c => { var t = DoorArg(c); t.SecurityLevel = StateArg(c, 0, 5); return 1; },
                ["DoorSetSecurityLevelColor"] = c =>
                {
                    var t = DoorArg(c);
                    string colour = c.Next();
                    int level = Array.FindIndex(P2000Site.SecurityColours, x => x.Equals(colour, StringComparison.OrdinalIgnoreCase));
                    if (level < 0 || level > 5) throw new P2000Fault(6, "Unknown security level colour " + colour);
                    t.SecurityLevel = level;
                    return 1;
                },
                ["DoorGetAlarmInputs"] = c =>
                {
                    var t = DoorArg(c);
                    return A(t.AlarmInputs.Select(x => Item(s.ByGuid(s.Inputs, x.Input.ToString()), "AlarmName", x.AlarmName, "InputNumber", x.InputNumber)));
                },

                ["EventTrigger"] = c => { s.Trigger(ItemArg(c, s.Events)); return 1; },
                ["EventTriggerScheduled"] = c => { var e = ItemArg(c, s.Events); s.Schedule(e.Scheduled, 0, 0, c.Time()); return 1; },
                ["EventGetAllScheduled"] = c =>
                {
                    var f = PartitionArg(c);
                    return A(s.Events.Where(x => P2000Site.InPartition(x, f)).SelectMany(e => e.Scheduled.Select(x => Item(e, "Action", x.Action, "ScheduledID", x.ID, "ScheduledTime", x.Time))));
                },
                ["EventDeleteScheduled"] = c => { s.Unschedule(s.Events.Select(e => e.Scheduled), c.Int()); return 1; },

                ["HeartBeatAdd"] = c => { string name = c.Next(); s.HeartBeats[name] = c.Int(); return 1; },
                ["HeartBeatDelete"] = c =>
                {
                    string name = c.Next();
                    if (!s.HeartBeats.Remove(name)) throw new P2000Fault(4, "Unknown heartbeat " + name);
                    return 1;
                },

                ["InputGetList"] = c => { var f = PartitionArg(c); return A(s.Inputs.Where(x => P2000Site.InPartition(x, f)).Select(Input)); },
                ["InputGetStatus"] = c =>
                {
                    var i = ItemArg(c, s.Inputs);
                    return S("ItemName", i.Name, "ItemGuid", i.Guid, "ItemStatus", i.Status, "ItemStatusText", P2000Site.InputStatusNames[i.Status + 1], "ItemStatusTime", i.StatusTime);
                },

                ["OutputGetList"] = c => { var f = PartitionArg(c); return A(s.Outputs.Where(x => P2000Site.InPartition(x, f)).Select(Output)); },
                ["OutputGetStatus"] = c =>
                {
                    var o = ItemArg(c, s.Outputs);
                    return A(new[] { S("ItemName", o.Name, "ItemGuid", o.Guid, "ItemStatus", o.Status, "ItemStatusText", o.StatusText, "ItemStatusTime", o.StatusTime) });
                },
                ["OutputGetScheduled"] = c =>
                {
                    var o = ItemArg(c, s.Outputs);
                    return A(o.Scheduled.Select(x => S("Action", x.Action, "ItemName", o.Name, "ItemGuid", o.Guid, "ScheduledID", x.ID, "ScheduledTime", x.Time, "ScheduledDuration", x.Duration)));
                },
                ["OutputSet"] = c => { var o = ItemArg(c, s.Outputs); s.SetOutput(o, OutputActionArg(c), 0); return 1; },
                ["OutputSetForDuration"] = c => { var o = ItemArg(c, s.Outputs); int action = OutputActionArg(c); s.SetOutput(o, action, c.Int()); return 1; },
                ["OutputSetScheduled"] = c => { var o = ItemArg(c, s.Outputs); int action = OutputActionArg(c); s.Schedule(o.Scheduled, action, 0, c.Time()); return 1; },
                ["OutputSetForDurationScheduled"] = c =>
                {
                    var o = ItemArg(c, s.Outputs);
                    int action = OutputActionArg(c), duration = c.Int();
                    s.Schedule(o.Scheduled, action, duration, c.Time());
                    return 1;
                },
            };
        }
    }
}
