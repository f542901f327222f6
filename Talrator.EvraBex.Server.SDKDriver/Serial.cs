/*
 * Accepts TCP connections from panels, frames the incoming byte stream into P2000Message packets
 * and raises an event with each packet's XML text. SerialConnectionManager starts a TcpListenerEx
 * and a background thread that accepts clients; each client gets its own read thread and
 * CommsBuffer. The read thread collects bytes until JCIP2000SerialMessage.ParseMessage finds a
 * complete packet, sends a short HTTP-style reply, then hands every complete packet in the buffer
 * to HandlePacket, which raises DataEventNotifier on that same thread. The listener's Active flag
 * is the shared state that keeps the read threads running; stopping the listener ends them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Talrator.EvraBex.Common.Utilities;


namespace Talrator.EvraBex.Server.SDKDriver
{
    /// <summary>
    // Class used to communicate with a panel
    /// </summary>
    public class JCIP2000SerialMessage
    {
        /// <summary>
        /// Event marks a packet framed from the input stream; ParseMessage always sets Event, and
        /// HandlePacket forwards only Event messages.
        /// </summary>
        public enum MESSAGETYPE
        {
            Event,
            Ack
        }

        /// <summary>
        /// The start and end tags frame a packet; their lengths of 14 and 15 characters set the
        /// offsets used by ParseMessage.
        /// </summary>
        public const string PACKET_START = "<P2000Message>";
        public const string PACKET_END = "</P2000Message>";
        /// <summary>
        /// Holds a private copy of the packet bytes, or null when no message has been set.
        /// </summary>
        private byte[] _btaData;

        public MESSAGETYPE MessageType;
        public string ErrorMessage = "";

        public JCIP2000SerialMessage() { }

        public JCIP2000SerialMessage(string message, MESSAGETYPE mType = MESSAGETYPE.Event)
        {
            SetMessage(message);
            MessageType = mType;
        }

        public byte[] GetData()
        {
            return _btaData;
        }

        public int GetDataLength()
        {
            if (_btaData == null)
                return 0;
            else
                return _btaData.Length;
        }

        public void SetMessage(string sData)
        {

            // A null or empty string leaves any previously stored bytes unchanged rather than
            // clearing them; ASCII encoding turns each non-ASCII character into one '?' byte.
            if (!string.IsNullOrEmpty(sData))
            {
                System.Text.ASCIIEncoding enc = new System.Text.ASCIIEncoding();
                byte[] b = enc.GetBytes(sData);
                SetMessage(b, 0, b.Length);
            }
        }

        public void SetMessage(byte[] bytes)
        {
            // Callers must pass a non-null array, because Length is read here before the
            // overload's null check.
            SetMessage(bytes, 0, bytes.Length);
        }

        public void SetMessage(byte[] bytes, int startIndex, int size)
        {
            // Array.Copy throws if startIndex + size runs past the end of bytes, so callers must
            // keep that sum within the array, as ParseMessage does.
            if (bytes != null && bytes.Length >= size)
            {
                // A new array is allocated each time, so later changes to the caller's buffer do
                // not affect the stored packet.
                _btaData = new byte[size];
                Array.Copy(bytes, startIndex, _btaData, 0, size);
            }
            else
                _btaData = null;
        }

        public string GetDataString()
        {
            try
            {
                // Empty or unset data yields an empty string rather than null.
                if (_btaData != null && _btaData.Length > 0)
                {
                    System.Text.ASCIIEncoding enc = new System.Text.ASCIIEncoding();
                    return enc.GetString(_btaData, 0, _btaData.Length);
                }
            }
            catch (Exception)
            {
            }

            return "";
        }


        public override string ToString()
        {
            return Utilities.BytesToStringReport(_btaData, _btaData.Length, true);
        }

        /// <summary>
        /// Frames one packet from the start of a receive buffer and reports how many bytes it
        /// consumed. Returns 0 when maxLength is zero or no start tag exists, and -1 when a start
        /// tag has no end tag yet or the arguments or decoding fail. Otherwise it returns the
        /// offset just past the end tag, so any junk before the start tag counts as consumed.
        /// Example: 3 junk bytes, a start tag at 3, 10 body bytes and an end tag at 27 return 42
        /// and store the 39 packet bytes from offset 3.
        /// </summary>
        public int ParseMessage(byte[] bytes, int maxLength)
        {
            try
            {
                if (bytes != null && maxLength <= bytes.Length)
                {
                    if (maxLength <= 0) return 0;
                    // ASCIIEncoding maps every byte to exactly one character, so the string
                    // indexes from IndexOf equal byte offsets and can be passed to SetMessage
                    // unchanged.
                    string s = new System.Text.ASCIIEncoding().GetString(bytes, 0, maxLength);
                    int startIndex = s.IndexOf(PACKET_START);
                    // If we didn't find a packet start then there is nothing in the buffer for us, return zero bytes consumed
                    if (startIndex == -1) return 0;

                    // Searching from startIndex + 1 keeps the end tag search after the start tag.
                    int endIndex = s.IndexOf(PACKET_END, startIndex + 1);
                    if (endIndex != -1)
                    {
                        SetMessage(bytes, startIndex, endIndex + PACKET_END.Length - startIndex);
                        MessageType = MESSAGETYPE.Event;
                        return endIndex + PACKET_END.Length;
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure the stored message is left as before, the text is kept in
                // ErrorMessage, and -1 is returned.
                ErrorMessage = "DranetiaSerialMessage Parse Error: Exception: " + ex.Message;
            }
            return -1;
        }
    }
    /// <summary>
    /// Cusrom TCP Listener to allow checking connected Status (which is protected for some crazy reason)
    /// </summary>
    public class TcpListenerEx : System.Net.Sockets.TcpListener
    {
        /// <summary>
        /// Binds to the given port on every local IPv4 interface.
        /// </summary>
        public TcpListenerEx(int port) : base(port) { }

        /// <summary>
        /// Exposes the base class's protected Active flag, which is true between Start and Stop;
        /// CheckConnected relies on it.
        /// </summary>
        public bool Active
        {
            get
            {
                return base.Active;
            }
        }
    }

    /// <summary>
    /// Defines a class used to listen for TCP clients and read their data
    /// </summary>
    public class SerialConnectionManager
    {
        // static instance of the connection manager
        private static SerialConnectionManager Instance;
        /// <summary>
        /// Returns the most recently constructed manager, or null if none has been built.
        /// </summary>
        public static SerialConnectionManager GetInstance() { return Instance; }

        // Logging helper
        private LogHelper _logHelper = null;

        // Max IP Serial Buffer
        const int BUFF_SIZE = 1024 * 32;

        private Thread _connectionManagerThread = null;

        // Details for TCP sockets
        private Socket _tcpSocket = null;
        private TcpListenerEx _tcpListener = null;
        private string _ipAddress;
        public event System.EventHandler<PelcoDataEvent> DataEventNotifier;
        public event System.EventHandler<PelcoConnectionEvent> ConnectionEventNotifier;
        private int _reconnectInterval = 30;

        public bool Initialised { get { return _initialised; } }

        // TCP Listening
        private Thread _listenerThread = null;
        /// <summary>
        /// Default port, replaced by the value passed to InitListener.
        /// </summary>
        private int _port = 30001; // port to receive events on.
        private bool _initialised = false;
        /// <summary>
        /// Shared by the accept thread and CloseComms, so every access takes a lock on the list
        /// itself.
        /// </summary>
        private List<Thread> _clientThreads = new List<Thread>();
        private DateTime _lastAliveMessageTime;
        /// <summary>
        /// Storing this in the static Instance means a later construction replaces the instance
        /// that GetInstance returns.
        /// </summary>
        public SerialConnectionManager(LogHelper logger)
        {
            Instance = this;
            _logHelper = logger;
        }

        /// <summary>
        /// IP mode: Just start the TCP Listener
        /// </summary>
        /// <param name="port"></param>
        /// <returns></returns>
        public bool InitListener(int port)
        {
            _port = port;
            // Returns false if the listener could not be opened, in which case Initialised stays
            // false.
            return Init();
        }

        public string GetConnectionString()
        {
            // Used only in log text, and always names localhost, whatever address a client
            // connected from.
            return "localhost:" + _port;
        }

        private enum ConnectedState
        {
            Unknown,
            Connected,
            Disconnected
        }
        private ConnectedState _connectedState = ConnectedState.Unknown;

        private bool Init()
        {
            if (!StartTCPListenerThread()) return false;
            _initialised = true;
            return true;
        }

        /// <summary>
        /// Reports whether the listener is running; read threads poll it and stop once it turns
        /// false, so stopping the listener ends every client connection.
        /// </summary>
        public bool CheckConnected()
        {
            try
            {
                if (_tcpListener != null)
                {
                    if (_tcpListener.Active) return true;
                }
            }
            catch (Exception ex)
            {
                _logHelper.LogError("SerialConnectionManager: CheckConnected Exception: " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Stop the listener and client threads and clean up
        /// </summary>
        public void CloseComms()
        {
            if (_connectionManagerThread != null) _connectionManagerThread.Abort();

            // Stopping the listener first makes CheckConnected false, so read threads leave their
            // loops even apart from the aborts below.
            Disconnect();

            // Locking as ListenForClients does keeps a new thread from being added while the list
            // is aborted and cleared.
            lock (_clientThreads)
            {
                foreach (Thread thd in _clientThreads)
                {
                    if (thd != null && thd.IsAlive)
                        thd.Abort();
                }
                _clientThreads.Clear();
            }

            // After Disconnect has set _tcpListener to null, the accept loop would also end on its
            // next pass.
            if (_listenerThread != null)
                _listenerThread.Abort();
            _initialised = false;
        }
        /// <summary>
        /// Close the socket and listener and clean up
        /// </summary>
        private void Disconnect()
        {
            // The socket is closed only when it reports Connected.
            if (_tcpSocket != null)
            {
                try
                {
                    if (_tcpSocket.Connected)
                    {
                        _tcpSocket.Disconnect(false);
                        _tcpSocket.Close();
                        _tcpSocket = null;
                        _logHelper.LogDiagnostic("SerialConnectionManager.Dispose: Disconnected from Dranetia TCP socket: {0}", GetConnectionString());
                    }
                }
                catch (Exception) { };
            }

            if (_tcpListener != null)
            {
                try
                {
                    // Stop makes a pending AcceptTcpClient throw, and setting the field to null
                    // ends the ListenForClients loop after its next catch.
                    _tcpListener.Stop();
                    _tcpListener = null;
                    _logHelper.LogDiagnostic("SerialConnectionManager.Dispose: Disconnected from Dranetia TCP socket: {0}", GetConnectionString());
                }
                catch (Exception) { };
            }
        }

        private bool StartTCPListenerThread()
        {
            // Setup socket
            try
            {
                _logHelper.LogDiagnostic("SerialConnectionManager.ListenForClients: Opening Socket on Port {0}", _port);
                // A failure to bind, such as a port already in use, is logged and makes Init
                // return false.
                _tcpListener = new TcpListenerEx(_port);
                _tcpListener.Start();
                _logHelper.LogDiagnostic("ListenForClients: Listening on port: {0}", _port);
            }
            catch (Exception e)
            {
                _logHelper.LogError("SerialConnectionManager.Init: Failed to create the socket, the following error happened: {0}", e.Message);
                return false;
            }

            // A new accept thread starts only if none is running; an existing one reads the
            // listener field on each loop and so picks up a replaced listener.
            if (_listenerThread == null || _listenerThread.IsAlive == false)
            {
                _logHelper.LogDiagnostic("SerialConnectionManager.StartTCPListenerThread: Starting TCP Listener Thread..");
                _listenerThread = new Thread(new ThreadStart(ListenForClients));
                // As a background thread it does not keep the process alive.
                _listenerThread.IsBackground = true;
                _listenerThread.Start();
            }

            return true;
        }
        /// <summary>
        /// Wait for a TCP Client to connect, then start the thread
        /// </summary>
        private void ListenForClients()
        {
            while (_tcpListener != null)
            {
                try
                {
                    // Blocks until a client connects; each connection gets its own read thread,
                    // which is started before it is recorded in the list.
                    TcpClient tcpClient = _tcpListener.AcceptTcpClient(); // Will wait for a connection

                    Thread thd = new Thread(ReadDataThread);
                    thd.Start(tcpClient);

                    lock (_clientThreads)
                    {
                        // Clean
                        for (int i = _clientThreads.Count - 1; i >= 0; --i)
                        {
                            // Finished threads are pruned on each new connection so that they do
                            // not accumulate in the list.
                            if (_clientThreads[i].IsAlive == false)
                                _clientThreads.RemoveAt(i);
                        }
                        _clientThreads.Add(thd);
                    }
                    _logHelper.LogDiagnostic("SerialConnectionManager.ReadDataThread: New Connection from: {0}", tcpClient.Client.RemoteEndPoint.ToString());
                }
                catch (Exception)
                {
                    // Errors, including the one raised when the listener is stopped, are retried
                    // after half a second for as long as the listener field is non-null.
                    Thread.Sleep(500);
                }
            }
        }
        /// <summary>
        /// Main data read thread
        /// </summary>
        private void ReadDataThread(object tcpClient)
        {
            TcpClient client = tcpClient as TcpClient;

            // Send back a "Roger that"
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // The reply is "HTTP/1.1 200 OK" followed by an empty line, each ended by a carriage
            // return only; it is sent once per batch of packets.
            sb.Append("HTTP/1.1 200 OK\r");
            sb.Append("\r");
            byte[] arrHTTPResponse = System.Text.Encoding.ASCII.GetBytes(sb.ToString());
            NetworkStream stream = client.GetStream();
            // Each connection keeps its own buffer, so two panels sending at once do not mix bytes.
            CommsBuffer buffer = new CommsBuffer(BUFF_SIZE);
            while (true)
            {
                try
                {
                    if (CheckConnected() == false)
                        break;

                    DateTime start = DateTime.Now;
                    // Waits in 100 ms steps for data; after more than 15 seconds with none, the
                    // connection is closed and the thread ends, so the panel must reconnect.
                    while (CheckConnected() && stream.DataAvailable == false)
                    {
                        if ((System.DateTime.Now - start).TotalSeconds > 15 /*Close and Reconnect*/)
                        {
                            // Close
                            if (stream != null)
                            {
                                stream.Close();
                                client.Close();
                            }

                            return;
                        }
                        Thread.Sleep(100);
                    }
                        
                    // If socket was closed, return
                    if (CheckConnected() == false) break;

                    // Each pass allocates a fresh 32 KB read array; the bytes are added to the
                    // connection's CommsBuffer, which holds partial packets between reads.
                    byte[] myReadBuffer = new byte[BUFF_SIZE];
                    JCIP2000SerialMessage serialMessage = new JCIP2000SerialMessage();

                    int bytesParsed = 0;
                    do
                    {
                        // Blocks until data arrives; returns 0 only when the remote side closes.
                        int bytesRead = stream.Read(myReadBuffer, 0, myReadBuffer.Length);
                        // The panel closed the connection before the packet was complete
                        if (bytesRead == 0)
                        {
                            client.Close();
                            return;
                        }
                        _logHelper.LogDiagnostic("SerialConnectionManager.ReadDataThread: {0} IN: {1}", GetConnectionString(), Utilities.BytesToStringReport(myReadBuffer, bytesRead, true));
                        buffer.AddBytes(myReadBuffer, bytesRead);

                        // Check Message
                        bytesParsed = serialMessage.ParseMessage(buffer.Data, buffer.DataLength);
                    } // No message yet
                    while (bytesParsed <= 0);

                    // Send Response
                    stream.Write(arrHTTPResponse, 0, arrHTTPResponse.Length);

                    // Stored in UTC after every reply.
                    _lastAliveMessageTime = System.DateTime.UtcNow;

                    while (bytesParsed > 0)
                    {
                        // The consumed count, which includes any bytes before the start tag, goes
                        // to RemoveBytes before the packet is handled; this order works because
                        // serialMessage holds its own copy of the packet.
                        buffer.RemoveBytes(bytesParsed, 0);

                        // Process Data
                        HandlePacket(serialMessage);

                        // Check Message; the start of a packet still to come stays in the buffer
                        bytesParsed = serialMessage.ParseMessage(buffer.Data, buffer.DataLength);
                        // A 0 result means no start tag remains, so the leftover bytes are
                        // discarded; -1 ends the loop and keeps a partial packet for the next
                        // read.
                        if (bytesParsed == 0) buffer.ClearBuffer();

                    }

                }
                catch (SocketException)
                {
                    // After a socket error the loop continues, and the next pass stops if the
                    // listener is no longer active.
                    _logHelper.LogInfo("SerialConnectionManager.TCPListener Exiting.");
                }
                catch (ThreadAbortException)
                {
                    _logHelper.LogError("SerialConnectionManager.ReadDataThread Thread Exiting");
                    client.Close();
                    // Disconnect stops the shared listener, so aborting any one read thread makes
                    // CheckConnected false for all the others.
                    Disconnect();
                    break;
                }
                catch (Exception ex)
                {
                    // Other errors are logged, and the loop reads again from the same stream.
                    _logHelper.LogError("SerialConnectionManager.ReadDataThread: Exception: " + ex.ToString());
                }
            }
            client.Close();
        }

        /// <summary>
        /// Runs on the client's read thread, so subscribers are called synchronously, and a slow
        /// handler delays reading from that panel.
        /// </summary>
        private void HandlePacket(JCIP2000SerialMessage dataPacket)
        {
            _logHelper.LogDiagnostic("SerialConnectionManager.HandlePacket: {0} IN: {1}", GetConnectionString(), dataPacket.ToString());

            if (dataPacket.MessageType == JCIP2000SerialMessage.MESSAGETYPE.Event &&
                DataEventNotifier != null)
            {
                PelcoDataEvent pe = new PelcoDataEvent();
                // The address combines _ipAddress with the listening port, not the client's remote
                // endpoint.
                pe.DeviceAddress = string.Format("{0}:{1}", _ipAddress, _port);
                // The packet is decoded as ASCII text, including its P2000Message start and end
                // tags, which is the form JCIP2000Messages.Parse reads.
                pe.XML = dataPacket.GetDataString();
                DataEventNotifier(this, pe);
            }
        }
    }
}
