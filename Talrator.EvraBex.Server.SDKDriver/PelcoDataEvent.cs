/*
 * Event arguments carrying received data; XML stays null until set, which APIFacade checks.
 */
using System;

namespace Talrator.EvraBex.Server.SDKDriver
{
    public class PelcoDataEvent : EventArgs
    {
        public PelcoDataType DataType;
        public string DeviceAddress = "";
        public string XML;
        public PelcoDataEvent()
        {

        }
    }
}
