// Stand-in for the JCI P2000 server's site database: partitions, panels, terminals (doors),
// inputs, outputs, alarms, cardholders with badges and photos, and events, loaded from an XML site
// file (data/site.xml) and kept in memory. The commands of P2000RpcServer change it in place, so
// later queries show the change. Times are the server's local time.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace P2000Server
{
    /// <summary>A fault the server answers with: faultCode and faultString.</summary>
    public class P2000Fault : Exception
    {
        public readonly int Code;
        public P2000Fault(int code, string message) : base(message) { Code = code; }
    }

    public class SitePartition
    {
        [XmlAttribute] public string Name;
        [XmlAttribute] public Guid Guid;
    }

    public class SiteItem
    {
        [XmlAttribute] public string Name;
        [XmlAttribute] public Guid Guid;
        [XmlAttribute] public Guid Partition;
        [XmlAttribute] public bool Public;
        [XmlIgnore] public DateTime StatusTime = DateTime.Now;
    }

    /// <summary>A scheduled door, output or event action; Duration is seconds (0 for none).</summary>
    public class SiteScheduled
    {
        [XmlAttribute] public int ID;
        [XmlAttribute] public int Action;
        [XmlAttribute] public DateTime Time;
        [XmlAttribute] public int Duration;
    }

    public class SitePanel : SiteItem
    {
        [XmlAttribute] public string Model;
    }

    public class SiteAlarmInput
    {
        [XmlAttribute] public string AlarmName;
        [XmlAttribute] public int InputNumber;
        [XmlAttribute] public Guid Input;
    }

    public class SiteTerminal : SiteItem
    {
        [XmlAttribute] public Guid Panel;
        [XmlAttribute] public bool InputTerminal;
        [XmlAttribute] public bool OutputTerminal;
        [XmlAttribute] public bool ReaderTerminal;
        [XmlAttribute] public int Status;
        [XmlAttribute] public int SecurityLevel;
        [XmlElement("AlarmInput")] public List<SiteAlarmInput> AlarmInputs = new List<SiteAlarmInput>();
        [XmlElement("Scheduled")] public List<SiteScheduled> Scheduled = new List<SiteScheduled>();
        [XmlIgnore] public DateTime? RelockAt;
    }

    public class SiteInput : SiteItem
    {
        [XmlAttribute] public Guid Terminal;
        [XmlAttribute] public int Status;
        [XmlAttribute] public bool SupportsSuppression;
    }

    public class SiteOutput : SiteItem
    {
        [XmlAttribute] public Guid Terminal;
        [XmlAttribute] public int Status;
        [XmlAttribute] public string StatusText = "Reset";
        [XmlElement("Scheduled")] public List<SiteScheduled> Scheduled = new List<SiteScheduled>();
        [XmlIgnore] public DateTime? ResetAt;
    }

    public class SiteAlarm : SiteItem
    {
        [XmlAttribute] public int Type;
        [XmlAttribute] public int TypeID;
        [XmlAttribute] public Guid TypeGuid;
        [XmlAttribute] public string Category = "";
        [XmlAttribute] public int Priority;
        [XmlAttribute] public int Escalation;
        [XmlAttribute] public int State;
        [XmlAttribute] public DateTime StateTime;
        [XmlAttribute] public int ItemState;
        [XmlAttribute] public int CompletionItemState;
        [XmlAttribute] public bool AckRequired;
        [XmlAttribute] public bool ResponseRequired;
        [XmlAttribute] public string Instruction = "";
        [XmlIgnore] public string Response = "";
    }

    public class SiteBadge
    {
        [XmlAttribute] public int Number;
        [XmlAttribute] public string FacilityCode = "";
        [XmlAttribute] public int IssueLevel;
    }

    public class SiteCardholder : SiteItem
    {
        [XmlAttribute] public string FirstName = "";
        [XmlAttribute] public string MiddleName = "";
        [XmlAttribute] public string LastName = "";
        [XmlAttribute] public int DatabaseID;
        /// <summary>A JPEG file beside the site file.</summary>
        [XmlAttribute] public string PhotoFile;
        [XmlElement("Badge")] public List<SiteBadge> Badges = new List<SiteBadge>();
        [XmlIgnore] public byte[] Photo;
    }

    /// <summary>An event; triggering it runs OutputAction on Output when one is given.</summary>
    public class SiteEvent : SiteItem
    {
        [XmlAttribute] public Guid Output;
        [XmlAttribute] public string OutputAction = "Set";
        [XmlElement("Scheduled")] public List<SiteScheduled> Scheduled = new List<SiteScheduled>();
        [XmlIgnore] public int TriggerCount;
    }

    [XmlRoot("P2000Site")]
    public class P2000Site
    {
        public static readonly string[] DoorStatusNames = { "Locked", "Down", "Unknown", "", "", "Unlocked", "Disabled", "Override", "Lockout" };
        public static readonly string[] InputStatusNames = { "Disabled", "Secure", "Set", "Short", "Open", "Suppressed", "Unknown" };
        public static readonly string[] SecurityColours = { "Clear", "Green", "Blue", "Yellow", "Orange", "Red", "Unknown" };
        public static readonly string[] OutputActions = { "Reset", "Set", "SlowFlash", "FastFlash", "Preset" };

        [XmlAttribute] public string SiteName;
        [XmlAttribute] public string User;
        [XmlAttribute] public string Password;
        [XmlAttribute] public int MajorVersion;
        [XmlAttribute] public int MinorVersion;
        [XmlArrayItem("Partition")] public List<SitePartition> Partitions = new List<SitePartition>();
        [XmlArrayItem("Panel")] public List<SitePanel> Panels = new List<SitePanel>();
        [XmlArrayItem("Terminal")] public List<SiteTerminal> Terminals = new List<SiteTerminal>();
        [XmlArrayItem("Input")] public List<SiteInput> Inputs = new List<SiteInput>();
        [XmlArrayItem("Output")] public List<SiteOutput> Outputs = new List<SiteOutput>();
        [XmlArrayItem("Alarm")] public List<SiteAlarm> Alarms = new List<SiteAlarm>();
        [XmlArrayItem("Cardholder")] public List<SiteCardholder> Cardholders = new List<SiteCardholder>();
        [XmlArrayItem("Event")] public List<SiteEvent> Events = new List<SiteEvent>();
        [XmlIgnore] public Dictionary<string, int> HeartBeats = new Dictionary<string, int>();
        private int _nextScheduledID;

        public static P2000Site Load(string path)
        {
            P2000Site site;
            using (var file = File.OpenRead(path)) site = (P2000Site)new XmlSerializer(typeof(P2000Site)).Deserialize(file);
            foreach (var c in site.Cardholders.Where(c => c.PhotoFile != null))
                c.Photo = File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), c.PhotoFile));
            site._nextScheduledID = site.AllScheduled().Select(x => x.ID).DefaultIfEmpty(0).Max() + 1;
            return site;
        }

        [XmlIgnore] public List<SiteTerminal> Doors { get { return Terminals.Where(t => t.ReaderTerminal).ToList(); } }

        public string PartitionName(Guid partition)
        {
            var p = Partitions.FirstOrDefault(x => x.Guid == partition);
            return p == null ? "" : p.Name;
        }

        /// <summary>An empty text means every partition (null); otherwise the partition must exist.</summary>
        public Guid? PartitionFilter(string text, bool byName)
        {
            if (text == "") return null;
            var p = Partitions.FirstOrDefault(x => byName ? x.Name == text : SameGuid(x.Guid, text));
            if (p == null) throw new P2000Fault(3, "Unknown partition " + text);
            return p.Guid;
        }

        public static bool InPartition(SiteItem item, Guid? partition) { return partition == null || item.Partition == partition; }

        public T ByGuid<T>(List<T> items, string guid) where T : SiteItem
        {
            var item = items.FirstOrDefault(x => SameGuid(x.Guid, guid));
            if (item == null) throw new P2000Fault(4, string.Format("Unknown {0} {1}", typeof(T).Name.Substring(4).ToLower(), guid));
            return item;
        }

        /// <summary>An empty partition name matches the item in any partition.</summary>
        public T ByName<T>(List<T> items, string name, string partition) where T : SiteItem
        {
            var item = items.FirstOrDefault(x => x.Name == name && (partition == "" || PartitionName(x.Partition) == partition));
            if (item == null) throw new P2000Fault(4, string.Format("Unknown {0} {1} in partition {2}", typeof(T).Name.Substring(4).ToLower(), name, partition));
            return item;
        }

        static bool SameGuid(Guid guid, string text) { Guid g; return Guid.TryParse(text, out g) && g == guid; }

        /// <summary>"*" or an empty filter matches every name; "*" in a filter matches any text.</summary>
        public IEnumerable<SiteCardholder> FindCardholders(Guid? partition, string firstName, string lastName)
        {
            return Cardholders.Where(c => InPartition(c, partition) && Like(c.FirstName, firstName) && Like(c.LastName, lastName));
        }

        static bool Like(string text, string filter)
        {
            return filter == "" || Regex.IsMatch(text, "^" + Regex.Escape(filter).Replace("\\*", ".*") + "$", RegexOptions.IgnoreCase);
        }

        public void SetDoor(SiteTerminal door, int status)
        {
            door.Status = status;
            door.StatusTime = DateTime.Now;
            door.RelockAt = null;
        }

        /// <summary>Reset and Preset reset the output; the other actions set it. A duration resets it afterwards.</summary>
        public void SetOutput(SiteOutput output, int action, int duration)
        {
            output.Status = action == 0 || action == 4 ? 0 : 1;
            output.StatusText = OutputActions[action];
            output.StatusTime = DateTime.Now;
            output.ResetAt = duration > 0 ? DateTime.Now.AddSeconds(duration) : (DateTime?)null;
        }

        public void Trigger(SiteEvent ev)
        {
            ev.TriggerCount++;
            ev.StatusTime = DateTime.Now;
            Console.WriteLine("  event {0} triggered ({1} times)", ev.Name, ev.TriggerCount);
            if (ev.Output != Guid.Empty) SetOutput(ByGuid(Outputs, ev.Output.ToString()), Array.IndexOf(OutputActions, ev.OutputAction), 0);
        }

        public int Schedule(List<SiteScheduled> list, int action, int duration, DateTime time)
        {
            list.Add(new SiteScheduled { ID = _nextScheduledID, Action = action, Duration = duration, Time = time });
            return _nextScheduledID++;
        }

        public void Unschedule(IEnumerable<List<SiteScheduled>> lists, int id)
        {
            if (lists.Sum(list => list.RemoveAll(x => x.ID == id)) == 0) throw new P2000Fault(5, "Unknown scheduled action " + id);
        }

        IEnumerable<SiteScheduled> AllScheduled()
        {
            return Terminals.SelectMany(t => t.Scheduled).Concat(Outputs.SelectMany(o => o.Scheduled)).Concat(Events.SelectMany(e => e.Scheduled));
        }

        static List<SiteScheduled> Due(List<SiteScheduled> list, DateTime now)
        {
            var due = list.Where(x => x.Time <= now).ToList();
            list.RemoveAll(due.Contains);
            return due;
        }

        /// <summary>Runs the scheduled actions whose time has come, and ends timed unlocks and output durations.</summary>
        public void RunDue(DateTime now)
        {
            foreach (var door in Terminals)
            {
                if (door.RelockAt <= now) SetDoor(door, 0);
                foreach (var x in Due(door.Scheduled, now))
                {
                    // Lock, Unlock, TimedOverrideLock, TimedOverrideUnlock, Disable, Enable; then the security levels.
                    if (x.Action <= 5) SetDoor(door, new[] { 0, 5, 0, 5, 6, 0 }[x.Action]);
                    else door.SecurityLevel = x.Action <= 7 ? x.Action - 6 : x.Action - 7;
                    if (x.Action == 3) door.RelockAt = now.AddSeconds(x.Duration);
                }
            }
            foreach (var output in Outputs)
            {
                if (output.ResetAt <= now) SetOutput(output, 0, 0);
                foreach (var x in Due(output.Scheduled, now)) SetOutput(output, x.Action, x.Duration);
            }
            foreach (var ev in Events)
                foreach (var x in Due(ev.Scheduled, now)) Trigger(ev);
        }
    }
}
