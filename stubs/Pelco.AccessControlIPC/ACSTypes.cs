// Stand-in for the Pelco Access Control IPC library: the ACS types that ACSServer names.
using System.Collections.Generic;

namespace Pelco.AccessControlIPC.ACSTypes
{
    public enum ACSAccessPointStatus { LOCKED, UNLOCKED, JAMMED, FAULT }
    public enum AccessPointDevice { DOOR }
    public enum ACSAlarmState { No, Yes }
    public enum AlarmType { ALARM }
    public enum ACSSystemStatus { Normal }

    public class ACSAccessPoint
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public AccessPointDevice DeviceType { get; set; }
        public ACSAccessPointStatus Status { get; set; }
        public List<string> AssociatedCameras { get; set; }
    }

    public class ACSAlarm
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public AlarmType Type { get; set; }
        public bool Controllable { get; set; }
        public ACSAlarmState State { get; set; }
    }

    public class ACSIcon
    {
        public string Id { get; set; }
        public string State { get; set; }
        public byte[] IconImage { get; set; }
    }

    public class ACSSystem
    {
        public string Manufacturer { get; set; }
        public string ProductName { get; set; }
        public string Description { get; set; }
        public ACSSystemStatus Status { get; set; }
        public bool SupportsSetStatus { get; set; }
    }

    public class ACSUser
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
