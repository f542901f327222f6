// Stand-in for the Pelco Access Control IPC library: serves an IACSServer over plain HTTP.
// GET http://ip:port/<MethodName>?<parameter>=<value>... answers the method's result as JSON;
// an ACSAccessPoint parameter is built from the Id and Status query values. useSSL is not used.
using System;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Pelco.AccessControlIPC.ACSTypes;
using Pelco.AccessControlIPC.Interfaces;

namespace Pelco.AccessControlIPC
{
    public class AccessControlIPCServer : IDisposable
    {
        private readonly IACSServer _server;
        private readonly HttpListener _listener = new HttpListener();
        private readonly Thread _thread;

        public AccessControlIPCServer(IACSServer server, string ip, int port, bool useSSL)
        {
            _server = server;
            _listener.Prefixes.Add(string.Format("http://{0}:{1}/", ip, port));
            _listener.Start();
            _thread = new Thread(Listen) { IsBackground = true };
            _thread.Start();
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                try
                {
                    HttpListenerContext context = _listener.GetContext();
                    ThreadPool.QueueUserWorkItem(_ => Serve(context));
                }
                catch (Exception) { return; }       // closed by Dispose
            }
        }

        private void Serve(HttpListenerContext context)
        {
            int code = 200;
            string body;
            MethodInfo method = typeof(IACSServer).GetMethods()
                .FirstOrDefault(m => m.Name == context.Request.Url.AbsolutePath.Trim('/'));
            if (method == null)
            {
                code = 404;
                body = JsonConvert.SerializeObject(new { Error = "Unknown method" });
            }
            else
            {
                try
                {
                    object[] args = method.GetParameters().Select(p => Argument(p, context.Request.QueryString)).ToArray();
                    body = JsonConvert.SerializeObject(method.Invoke(_server, args), new StringEnumConverter());
                }
                catch (Exception ex)
                {
                    code = 500;
                    body = JsonConvert.SerializeObject(new { Error = (ex.InnerException ?? ex).Message });
                }
            }

            byte[] data = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = code;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.Close();
        }

        private static object Argument(ParameterInfo parameter, System.Collections.Specialized.NameValueCollection query)
        {
            if (parameter.ParameterType == typeof(ACSAccessPoint))
                return new ACSAccessPoint() { Id = query["Id"], Status = (ACSAccessPointStatus)Enum.Parse(typeof(ACSAccessPointStatus), query["Status"], true) };
            string value = query[parameter.Name];
            if (parameter.ParameterType.IsEnum)
                return Enum.Parse(parameter.ParameterType, value, true);
            return value;
        }

        public void Dispose()
        {
            _listener.Close();
            // The listener thread ends before the runtime can shut down around it
            _thread.Join();
        }
    }
}
