/*
 * Creates a client-side proxy for a remote object of type T, reached over .NET Remoting's HTTP
 * channel. Each constructor first makes sure an AppDomain-wide channel named "http" is registered,
 * creating one with binary formatters and the given timeout if none exists, and then builds the
 * object's URL either from ip and port or from a ready "host:port" endpoint. The proxy is kept and
 * exposed through Local.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.Collections;
using System.Runtime.Serialization.Formatters;

namespace Zendarel.Remoting
{
    /// <summary>
    /// Http 客户端
    /// </summary>
    public class HttpClient<T> where T : class
    {
        /// <summary>
        /// Proxy returned by Activator.GetObject; calls on it go to the remote object.
        /// </summary>
        private T local;

        public HttpClient(string ip, int port, string objectUri, bool enableSecurity, int timeout = 10000)
        {
            // Binary formatters in both directions replace the HTTP channel's default SOAP
            // formatting.
            BinaryServerFormatterSinkProvider spsp = new BinaryServerFormatterSinkProvider();
            BinaryClientFormatterSinkProvider cfsp = new BinaryClientFormatterSinkProvider();
            spsp.TypeFilterLevel = TypeFilterLevel.Low;
            IDictionary dic = new Hashtable();
            // Port 0 lets the channel listen on any free port for callbacks instead of a fixed
            // one.
            dic["port"] = 0;
            dic["filterLevel"] = TypeFilterLevel.Low;
            // This timeout only takes effect when this constructor is the one that registers the
            // channel; an existing "http" channel keeps its own settings.
            dic["timeout"] = timeout;
            // Channels are registered per AppDomain, so later clients reuse the first registered
            // "http" channel instead of registering a second one.
            IChannel channel = ChannelServices.GetChannel("http");
            if (channel == null)
            {
                // The settings carry no name, so the channel takes the default name "http" and the
                // lookup above finds it next time.
                channel = new HttpChannel(dic, cfsp, spsp);
                ChannelServices.RegisterChannel(channel, enableSecurity);
            }
            this.local = (T)Activator.GetObject(typeof(T), String.Format("http://{0}:{1}/{2}", ip, port, objectUri));
        }

        public HttpClient(string endPoint, string objectUri, bool enableSecurity, int timeout = 10000)
        {
            BinaryServerFormatterSinkProvider spsp = new BinaryServerFormatterSinkProvider();
            BinaryClientFormatterSinkProvider cfsp = new BinaryClientFormatterSinkProvider();
            spsp.TypeFilterLevel = TypeFilterLevel.Low;
            IDictionary dic = new Hashtable();
            dic["port"] = 0;
            dic["filterLevel"] = TypeFilterLevel.Low;
            dic["timeout"] = timeout;
            IChannel channel = ChannelServices.GetChannel("http");
            if (channel == null)
            {
                channel = new HttpChannel(dic, cfsp, spsp);
                ChannelServices.RegisterChannel(channel, enableSecurity);
            }
            // The endpoint is inserted unchanged, so it must already carry the port if one is
            // needed.
            this.local = (T)Activator.GetObject(typeof(T), String.Format("http://{0}/{1}", endPoint, objectUri));
        }

        public T Local
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return local; }
        }
    }
}
