// Stand-in for the Pelco Access Control IPC library: the interface that ACSServer implements.
using System.Collections.Generic;
using Pelco.AccessControlIPC.ACSTypes;

namespace Pelco.AccessControlIPC.Interfaces
{
    public interface IACSServer
    {
        bool AckAlarm(string alarmId);
        List<ACSAccessPoint> GetAccessPointList();
        bool SetSystemStatus(ACSSystemStatus status);
        ACSAlarm GetAlarm(string Id);
        List<ACSAlarm> GetAlarmList();
        ACSIcon GetIcon(string Id);
        List<ACSIcon> GetIconList();
        ACSSystem GetSystem();
        ACSUser GetUser(string Id);
        List<ACSUser> GetUserList();
        bool SetAccessPointState(ACSAccessPoint condition);
        bool SetAlarmState(string alarmId, ACSAlarmState state);
        byte[] GetUserImage(string imageId);
    }
}
