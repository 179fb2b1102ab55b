using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Zendarel.Tests.Foundation
{
    /// <summary>
    /// An HTTP server on 127.0.0.1 at a free port that answers each request with the bytes the given
    /// function makes of its path; closed on Dispose, after which the port refuses connections.
    /// </summary>
    sealed class PageServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        volatile bool closed;
        public readonly string Url = "http://127.0.0.1:" + FreePort() + "/";

        public PageServer(Func<string, byte[]> page)
        {
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext context = listener.GetContext();
                        byte[] body = page(context.Request.Url.AbsolutePath);
                        context.Response.ContentLength64 = body.Length;
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                }
                catch (Exception) when (closed)
                {
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>A port on 127.0.0.1 that no one listens on.</summary>
        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            closed = true;
            listener.Close();
        }
    }
}
