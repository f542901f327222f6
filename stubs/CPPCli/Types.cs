// Stand-in for the VideoXpert .NET SDK (namespace CPPCli): the value types that PelcoAPIFacade and
// PelcoDriverServiceHelper use. Only the members they call.
using System;
using System.Collections.Generic;
using System.IO;

namespace CPPCli
{
    public static class Results
    {
        public enum Value { Success, SuccessRightsChanged, NotConnected, Failure, cannotRemoveAccessControlDevice }
    }

    public static class VxGlobal
    {
        public static Results.Value SetLogPath(string path)
        {
            return Directory.Exists(path) ? Results.Value.Success : Results.Value.Failure;
        }
    }

    public class NewSituation
    {
        public bool IsAckNeeded { get; set; }
        public int AudiblePlayCount { get; set; }
        public int AudibleLoopDelay { get; set; }
        public bool ShouldAudiblyNotify { get; set; }
        public int AutoAcknowledge { get; set; }
        public bool ShouldExpandBanner { get; set; }
        public bool ShouldLog { get; set; }
        public string Name { get; set; }
        public bool ShouldNotify { get; set; }
        public int Severity { get; set; }
        public string SourceDeviceId { get; set; }
        public string Type { get; set; }
    }

    public class Situation
    {
        public string Type { get; internal set; }
        public string SourceDeviceId { get; internal set; }
    }

    public class NewEvent
    {
        public string GeneratorDeviceId { get; set; }
        public string SituationType { get; set; }
        public string SourceDeviceId { get; set; }
        public DateTime Time { get; set; }
        public List<KeyValuePair<string, string>> Properties { get; set; }
    }

    public class Event
    {
        public enum AckStates { Unacknowledged, Acknowledged, NoAckNeeded }

        public string GeneratorDeviceId { get; internal set; }
        public string SituationType { get; internal set; }
        public string SourceDeviceId { get; internal set; }
        public DateTime Time { get; internal set; }
        public List<KeyValuePair<string, string>> Properties { get; internal set; }
        public AckStates AckState { get; internal set; }

        public Results.Value Acknowledge()
        {
            AckState = AckStates.Acknowledged;
            return Results.Value.Success;
        }
    }

    public class NewDevice
    {
        public string Name { get; set; }
        public string Vendor { get; set; }
        public string Model { get; set; }
        public string Version { get; set; }
        public bool ShouldAutoCommission { get; set; }
        public Device.Types Type { get; set; }
        public int Port { get; set; }
        public string Ip { get; set; }
    }

    public class Device
    {
        public enum Types { AccessController }

        public string Id { get; internal set; }
        public string Name { get; set; }
        public string Vendor { get; internal set; }
        public string Model { get; internal set; }
        public string Version { get; set; }
        public Types Type { get; internal set; }
        public int Port { get; set; }
        public string Ip { get; internal set; }
    }

    public class DataSource
    {
        public string Id { get; internal set; }
        public string Name { get; internal set; }
        public PtzController PTZController { get; internal set; }
    }

    public class Preset
    {
        public string Name { get; internal set; }
    }

    public class PtzController
    {
        internal string CameraName;
        public List<Preset> Presets { get; internal set; }

        public Results.Value TriggerPreset(Preset preset)
        {
            if (!Presets.Contains(preset))
                return Results.Value.Failure;
            Console.WriteLine("VX stand-in: camera '{0}' moves to preset '{1}'", CameraName, preset.Name);
            return Results.Value.Success;
        }
    }
}
