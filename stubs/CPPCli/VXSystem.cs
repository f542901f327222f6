// Stand-in for the VideoXpert .NET SDK (namespace CPPCli): the connection to a VideoXpert core.
// Devices, situations and injected events are kept in memory by the core at the VXSystem's address
// (server and port), so a new login to it finds what an earlier one left; data sources come from
// VxDataSources.xml beside the program. After Login an operator console serves
// plain HTTP on http://<server>:<port>/ :
//   GET /events            one line per injected event: generator id, situation type, time, ack state,
//                          then its properties as key=value, all tab-separated
//   GET /ack?id=<genId>    acknowledges the first unacknowledged event with that generator id and
//                          raises SystemEvent when its situation type was subscribed
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace CPPCli
{
    public class VXSystem : IDisposable
    {
        public delegate void EventDelegate(Event vxEvent);
        public event EventDelegate SystemEvent;

        /// <summary>What the core at one address keeps for every connection to it.</summary>
        class Core
        {
            public readonly List<Device> Devices = new List<Device>();
            public readonly List<Situation> Situations = new List<Situation>();
            public readonly List<Event> Events = new List<Event>();
            public int NextDeviceId = 1;
        }
        static readonly Dictionary<string, Core> Cores = new Dictionary<string, Core>();

        readonly string _server;
        readonly int _port;
        readonly Core _core;
        readonly object _lock;
        readonly List<Device> _devices;
        readonly List<Situation> _situations;
        readonly List<Event> _events;
        readonly HashSet<string> _subscribedTypes = new HashSet<string>();
        HttpListener _console;
        Thread _consoleThread;
        bool _loggedIn;

        /// <summary>
        /// useSSL and licenseKey are ignored in this stub, unlike the VideoXpert SDK, which
        /// connects over SSL when useSSL is set.
        /// </summary>
        public VXSystem(string server, int port, bool useSSL, string licenseKey)
        {
            _server = server;
            _port = port;
            lock (Cores)
            {
                if (!Cores.TryGetValue(server + ":" + port, out _core))
                    Cores[server + ":" + port] = _core = new Core();
            }
            _lock = _core;
            _devices = _core.Devices;
            _situations = _core.Situations;
            _events = _core.Events;
        }

        /// <summary>
        /// user and pass are ignored in this stub, so any pair logs in, unlike the VideoXpert SDK,
        /// which refuses wrong credentials.
        /// </summary>
        public Results.Value Login(string user, string pass)
        {
            if (_console == null)
            {
                try
                {
                    _console = new HttpListener();
                    _console.Prefixes.Add(string.Format("http://{0}:{1}/", _server, _port));
                    _console.Start();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("VX stand-in: operator console cannot start on {0}:{1}: {2}", _server, _port, ex.Message);
                    _console = null;
                    return Results.Value.Failure;
                }
                _consoleThread = new Thread(ServeConsole) { IsBackground = true };
                _consoleThread.Start(_console);
            }
            _loggedIn = true;
            return Results.Value.Success;
        }

        public Results.Value Refresh()
        {
            return _loggedIn ? Results.Value.Success : Results.Value.NotConnected;
        }

        public void Dispose()
        {
            _loggedIn = false;
            if (_console != null)
            {
                // The console thread ends before the runtime can shut down around it
                _console.Close();
                _consoleThread.Join();
            }
            _console = null;
        }

        public List<Situation> GetSituations()
        {
            lock (_lock) return _situations.ToList();
        }

        public Results.Value AddSituation(NewSituation situation)
        {
            lock (_lock) _situations.Add(new Situation { Type = situation.Type, SourceDeviceId = situation.SourceDeviceId });
            return Results.Value.Success;
        }

        public Results.Value DeleteSituation(Situation situation)
        {
            lock (_lock) return _situations.Remove(situation) ? Results.Value.Success : Results.Value.Failure;
        }

        public void SubscribeToEventsByType(EventDelegate eventDelegate, List<Situation> situations)
        {
            lock (_lock) _subscribedTypes.UnionWith(situations.Select(x => x.Type));
        }

        public Results.Value InjectEvent(NewEvent newEvent)
        {
            var vxEvent = new Event
            {
                GeneratorDeviceId = newEvent.GeneratorDeviceId,
                SituationType = newEvent.SituationType,
                SourceDeviceId = newEvent.SourceDeviceId,
                Time = newEvent.Time,
                Properties = newEvent.Properties ?? new List<KeyValuePair<string, string>>(),
                AckState = Event.AckStates.Unacknowledged
            };
            lock (_lock) _events.Add(vxEvent);
            Console.WriteLine("VX stand-in: event {0} [{1}] from {2} at {3:s}", vxEvent.GeneratorDeviceId, vxEvent.SituationType, vxEvent.SourceDeviceId, vxEvent.Time);
            foreach (var p in vxEvent.Properties)
                Console.WriteLine("    {0} = {1}", p.Key, p.Value);
            return Results.Value.Success;
        }

        public List<Event> SearchEvents(string situationType, DateTime start, DateTime end, int offset, int count)
        {
            lock (_lock)
                return _events.Where(x => x.SituationType == situationType && x.Time >= start && x.Time <= end).Skip(offset).Take(count).ToList();
        }

        public List<Device> GetDevices()
        {
            lock (_lock) return _devices.ToList();
        }

        public Results.Value AddDevice(NewDevice device)
        {
            lock (_lock)
                _devices.Add(new Device
                {
                    Id = "device-" + _core.NextDeviceId++,
                    Name = device.Name,
                    Vendor = device.Vendor,
                    Model = device.Model,
                    Version = device.Version,
                    Type = device.Type,
                    Port = device.Port,
                    Ip = device.Ip
                });
            return Results.Value.Success;
        }

        public Results.Value DeleteDevice(Device device)
        {
            lock (_lock) return _devices.Remove(device) ? Results.Value.Success : Results.Value.Failure;
        }

        public List<DataSource> GetDataSources()
        {
            string file = Path.Combine(Path.GetDirectoryName(typeof(VXSystem).Assembly.Location), "VxDataSources.xml");
            return XDocument.Load(file).Root.Elements("DataSource").Select(x =>
            {
                var presets = x.Elements("Preset").Select(p => new Preset { Name = (string)p.Attribute("Name") }).ToList();
                return new DataSource
                {
                    Id = (string)x.Attribute("Id"),
                    Name = (string)x.Attribute("Name"),
                    PTZController = presets.Count > 0 ? new PtzController { CameraName = (string)x.Attribute("Name"), Presets = presets } : null
                };
            }).ToList();
        }

        void ServeConsole(object listener)
        {
            var console = (HttpListener)listener;
            while (true)
            {
                HttpListenerContext context;
                try { context = console.GetContext(); }
                catch { return; }       // closed by Dispose

                int status = 200;
                string body;
                Event acked = null;
                lock (_lock)
                {
                    if (context.Request.Url.AbsolutePath == "/events")
                    {
                        body = string.Concat(_events.Select(x => string.Format("{0}\t{1}\t{2:s}\t{3}{4}\n", x.GeneratorDeviceId, x.SituationType, x.Time, x.AckState,
                            string.Concat(x.Properties.Select(p => "\t" + p.Key + "=" + p.Value)))));
                    }
                    else if (context.Request.Url.AbsolutePath == "/ack")
                    {
                        acked = _events.FirstOrDefault(x => x.GeneratorDeviceId == context.Request.QueryString["id"] && x.AckState == Event.AckStates.Unacknowledged);
                        if (acked != null)
                            acked.AckState = Event.AckStates.Acknowledged;
                        status = acked != null ? 200 : 404;
                        body = acked != null ? "Acknowledged " + acked.GeneratorDeviceId + "\n" : "No unacknowledged event with that id\n";
                    }
                    else
                    {
                        status = 404;
                        body = "Calls: /events, /ack?id=<generator id>\n";
                    }
                }

                if (acked != null)
                {
                    Console.WriteLine("VX stand-in: operator acknowledged {0}", acked.GeneratorDeviceId);
                    bool subscribed;
                    lock (_lock) subscribed = _subscribedTypes.Contains(acked.SituationType);
                    try
                    {
                        if (subscribed && SystemEvent != null)
                            SystemEvent(acked);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("VX stand-in: SystemEvent handler failed: {0}", ex.Message);
                    }
                }

                byte[] bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                context.Response.ContentType = "text/plain; charset=utf-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }
    }
}
