/*
 * Keeps one process-wide manager that opens a connection per configured panel and relays panel
 * events to its own subscribers. GetInstance creates the shared instance on first use. InitPanels
 * then connects each configured panel and stores it under its connection string, which
 * GetConnection uses as the lookup key. Events from each connection pass through
 * Connection_EventNotifier before reaching EventNotifier, and Dispose disconnects and drops every
 * stored connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Talrator.EvraBex.Common.Utilities;

namespace Talrator.EvraBex.Server.SDKDriver
{
    public class JCIP2000Manager : IDisposable
    {
        private LogHelper _logger;

        /// <summary>
        /// The constructor sets this field itself, so GetInstance only has to construct the manager
        /// and then return this field.
        /// </summary>
        private static JCIP2000Manager Instance;
        private ServerSettings serverSettings;
        public Dictionary<string, APIFacade> Connections = new Dictionary<string, APIFacade>();

        public event EventHandler<APIFacade.APIEvent> EventNotifier;

        private JCIP2000Manager(LogHelper logger, ServerSettings serverSettings)
        {
            _logger = logger;
            Instance = this;
            this.serverSettings = serverSettings;
        }

        /// <summary>
        /// The arguments are used only on the first call; later calls return the existing instance
        /// with its original logger and settings.
        /// </summary>
        public static JCIP2000Manager GetInstance(LogHelper logger, ServerSettings serverSettings)
        {
            if (Instance == null)
            {
                JCIP2000Manager p = new JCIP2000Manager(logger, serverSettings);
            }
            return Instance;
        }

        public bool InitPanels()
        {
            _logger.LogDiagnostic("JCIP2000Manager.InitPanels");
            foreach (ServerSettings.JCIP2000SystemSettings p in serverSettings.JCIP2000Systems)
            {
                APIFacade connection = new APIFacade(_logger, p.TimeZoneID);
                string password = AESEncryption.DecryptBase64(p.JCIP2000Password, "AES_KEY_PLACEHOLDER");
                // In mode 1 the decrypted password is sent as Base64 of its UTF-8 bytes, so "ab"
                // becomes "YWI=".
                if (p.PasswordMode == 1)
                {
                    var bytes = System.Text.Encoding.UTF8.GetBytes(password);
                    password = System.Convert.ToBase64String(bytes);
                }
                connection.Connect(p.JCIP2000IP, p.JCIP2000RPCPort, p.JCIP2000Port, p.JCIP2000User, password);
                connection.EventNotifier += Connection_EventNotifier;

                // A second panel with the same connection string is logged and disconnected, and
                // the later panels are still connected.
                if (Connections.ContainsKey(connection.getConnectionString()))
                {
                    _logger.LogWarning("JCIP2000Manager.InitPanels: {0} is configured twice", connection.getConnectionString());
                    connection.Disconnect();
                    continue;
                }
                Connections.Add(connection.getConnectionString(), connection);
            }

            // Returns true whatever number of panels were added or skipped.
            return true;
        }

        private void Connection_EventNotifier(object sender, APIFacade.APIEvent e)
        {
            // When there are no subscribers, events are dropped without being logged.
            if (EventNotifier != null)
            {
                _logger.LogDiagnostic("Event: {0}", e.ToString());
                // Only panel messages (Event) are forwarded, and connection status events are ignored.
                switch (e.DataType)
                {
                    case PelcoDataType.Event:
                        EventNotifier(sender, e);
                        break;
                }
            }
        }

        public APIFacade GetConnection(string panelId)
        {
            // Single throws InvalidOperationException when no key equals panelId, and keys are
            // compared by exact ordinal string equality.
            return Connections.Single(x => x.Key == (panelId)).Value;
        }

        public void Dispose()
        {
            _logger.LogDiagnostic("PelcoManager.Dispose");
            // Instance stays set after disposal, so GetInstance keeps returning this manager with
            // an empty dictionary.
            foreach (var p in Connections)
            {
                p.Value.Disconnect();
            }
            Connections.Clear();
        }
    }
}
