/*
 * Creates a client-side proxy for a .NET Remoting object of type T that is reached over HTTP. Each
 * constructor makes sure a channel named "http" is registered, building one with binary formatter
 * sinks if none exists. It then asks Activator.GetObject for a proxy at a URL built from its
 * arguments. The proxy is stored once and returned through Local; the two constructors differ only
 * in how the host part of the URL is formed.
 */
namespace Zendarel.Remoting
{
    ///<summary>
    ///提供支持安全HTTP的远程对象客户端
    ///</summary>
    ///<typeparam name="T">远程对象类型</typeparam>
    public class HttpClient<T> where T : class
    {
        /// <summary>
        /// The proxy returned by Activator.GetObject, cast to T. It is set once per constructor and
        /// not changed afterwards.
        /// </summary>
        private T m_Local;

        ///<summary>
        ///初始化类的新实例
        ///</summary>
        ///<param name="ip">IP</param>
        ///<param name="port">端口</param>
        ///<param name="objectUri">远程对象的URI</param>
        ///<param name="enableSecurity">是否启用安全</param>
        ///<param name="timeout">超时时间</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public HttpClient(string ip, int port, string objectUri, bool enableSecurity, int timeout = 10000)
        {
            m_Local = null;

            // Binary formatter sinks on both sides: the client sink formats outgoing calls and the
            // server sink handles incoming messages on this channel.
            System.Runtime.Remoting.Channels.BinaryServerFormatterSinkProvider serverProv = new System.Runtime.Remoting.Channels.BinaryServerFormatterSinkProvider();
            System.Runtime.Remoting.Channels.BinaryClientFormatterSinkProvider clientProv = new System.Runtime.Remoting.Channels.BinaryClientFormatterSinkProvider();
            // The type filter level is set both on the server sink provider and in the channel
            // properties below.
            serverProv.TypeFilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Low;

            System.Collections.IDictionary properties = new System.Collections.Hashtable();
            properties["priority"] = 0;
            properties["typeFilterLevel"] = System.Runtime.Serialization.Formatters.TypeFilterLevel.Low;
            properties["timeout"] = timeout;
            // The registered channel is shared. A later client reuses the first one registered, so
            // in that case its timeout, properties and enableSecurity are not applied.
            System.Runtime.Remoting.Channels.IChannel channel = System.Runtime.Remoting.Channels.ChannelServices.GetChannel("http");
            if (channel == null)
            {
                channel = new System.Runtime.Remoting.Channels.Http.HttpChannel(properties, clientProv, serverProv);
                // RegisterChannel throws if a channel with the same name is already registered,
                // which the null check above avoids.
                System.Runtime.Remoting.Channels.ChannelServices.RegisterChannel(channel, enableSecurity);
            }

            m_Local = (T)System.Activator.GetObject(typeof(T), string.Format("http://{0}:{1}/{2}", ip, port, objectUri));
        }

        ///<summary>
        ///初始化类的新实例
        ///</summary>
        ///<param name="endPoint">终结点</param>
        ///<param name="objectUri">远程对象的URI</param>
        ///<param name="enableSecurity">是否启用安全</param>
        ///<param name="timeout">超时时间</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public HttpClient(string endPoint, string objectUri, bool enableSecurity, int timeout = 10000)
        {
            m_Local = null;

            System.Runtime.Remoting.Channels.BinaryServerFormatterSinkProvider serverProv = new System.Runtime.Remoting.Channels.BinaryServerFormatterSinkProvider();
            System.Runtime.Remoting.Channels.BinaryClientFormatterSinkProvider clientProv = new System.Runtime.Remoting.Channels.BinaryClientFormatterSinkProvider();
            serverProv.TypeFilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Low;

            System.Collections.IDictionary properties = new System.Collections.Hashtable();
            properties["priority"] = 0;
            properties["typeFilterLevel"] = System.Runtime.Serialization.Formatters.TypeFilterLevel.Low;
            properties["timeout"] = timeout;
            System.Runtime.Remoting.Channels.IChannel channel = System.Runtime.Remoting.Channels.ChannelServices.GetChannel("http");
            if (channel == null)
            {
                channel = new System.Runtime.Remoting.Channels.Http.HttpChannel(properties, clientProv, serverProv);
                System.Runtime.Remoting.Channels.ChannelServices.RegisterChannel(channel, enableSecurity);
            }

            m_Local = (T)System.Activator.GetObject(typeof(T), string.Format("http://{0}/{1}", endPoint, objectUri));
        }

        ///<summary>
        ///获取本地代理
        ///</summary>
        public T Local
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return m_Local;
            }
        }
    }
}
