// Stand-in for the JCI P2000 server's RMS-XML event output: sends one event file to the driver's
// rms port over its own TCP connection, as the P2000 does for each message, and reads the answer
// ("HTTP/1.1 200 OK" and an empty line; the driver keeps the connection open).
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace P2000Server
{
    public static class P2000EventSender
    {
        public static string Send(string host, int port, string eventFilePath)
        {
            byte[] message = File.ReadAllBytes(eventFilePath);
            using (TcpClient client = new TcpClient(host, port))
            {
                client.ReceiveTimeout = 10000;
                NetworkStream stream = client.GetStream();
                stream.Write(message, 0, message.Length);
                StringBuilder answer = new StringBuilder();
                byte[] buffer = new byte[1024];
                int read;
                while (!Ended(answer.ToString()) && (read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    answer.Append(Encoding.ASCII.GetString(buffer, 0, read));
                return answer.ToString();
            }
        }

        static bool Ended(string answer)
        {
            return answer.EndsWith("\r\r") || answer.EndsWith("\n\n") || answer.EndsWith("\r\n\r\n");
        }
    }
}
