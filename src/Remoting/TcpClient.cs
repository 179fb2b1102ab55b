using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;

namespace Zendarel.Remoting
{
    /// <summary>
    /// Tcp 客户端
    /// </summary>
    public class TcpClient<T> where T : class
    {
        private T local;

        public TcpClient(string ip, int port, string objectUri, bool enableSecurity)
        {
            // Reusing an existing "tcp" channel keeps one registration per AppDomain.
            var channel = ChannelServices.GetChannel("tcp");
            if (channel == null)
            {
                // A default TcpChannel is named "tcp", so the lookup above finds it on later
                // calls.
                channel = new TcpChannel();
                ChannelServices.RegisterChannel(channel, enableSecurity);
            }
            // Making the proxy does not contact the server; connection errors appear on the first
            // remote call.
            this.local = (T)Activator.GetObject(typeof(T), String.Format("tcp://{0}:{1}/{2}", ip, port, objectUri));
        }

        public TcpClient(string endPoint, string objectUri, bool enableSecurity)
        {
            var channel = ChannelServices.GetChannel("tcp");
            if (channel == null)
            {
                channel = new TcpChannel();
                ChannelServices.RegisterChannel(channel, enableSecurity);
            }
            // The endpoint is used as given, so it must include the port if one is needed.
            this.local = (T)Activator.GetObject(typeof(T), String.Format("tcp://{0}/{1}", endPoint, objectUri));
        }

        public T Local
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return local; }
        }
    }
}
