/*
 * Event arguments for a connection change; the parameterless constructor leaves Connected true and
 * ConnectionString empty.
 */
using System;

namespace Talrator.EvraBex.Server.SDKDriver
{
    public class PelcoConnectionEvent : EventArgs
    {
        public string ConnectionString = "";
        public bool Connected = true;
        public PelcoConnectionEvent()
        {

        }
        public PelcoConnectionEvent(string connectionAddress, bool connected)
        {
            ConnectionString = connectionAddress;
            Connected = connected;
        }
    }
}
