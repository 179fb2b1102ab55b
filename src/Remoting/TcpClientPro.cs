using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using System.Security.Permissions;

namespace Zendarel.Remoting
{
    public class TcpClientPro<T> where T : class
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TcpClientPro(string ip, int port, string objectUri, bool enableSecurity, int timeout = 10000)
        {
            m_ClientInstance = default(T);
            BinaryServerFormatterSinkProvider ServerProv = new BinaryServerFormatterSinkProvider();
            BinaryClientFormatterSinkProvider ClientProv = new BinaryClientFormatterSinkProvider();

            //设置服务器端格式化器将如何将参数传递给反序列化的方法――级别分为【Full、Low】
            ServerProv.TypeFilterLevel = TypeFilterLevel.Low;//限制可反序列化的类型

            System.Collections.IDictionary Props = new Hashtable();
            Props["port"] = 0;//此属性为零时表示操作系统自动为此通道分配可用的端口号
            Props["typeFilterLevel"] = TypeFilterLevel.Low;
            Props["timeout"] = timeout;

            // An already registered "tcp" channel is reused as it is, so the timeout,
            // enableSecurity and sink settings of this call take effect only when this instance is
            // the one that registers the channel.
            IChannel channel = ChannelServices.GetChannel("tcp");
            if (channel == null)
            {
                channel = new TcpChannel(Props, ClientProv, ServerProv);
                ChannelServices.RegisterChannel(channel, enableSecurity);
            }

            // GetObject only builds a proxy and does not contact the server, so a wrong address or
            // URI first shows up on the first member call made through Local.
            m_ClientInstance = (T)Activator.GetObject(typeof(T), string.Format("tcp://{0}:{1}/{2}", ip, port, objectUri));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TcpClientPro(string endPoint, string objectUri, bool enableSecurity, int timeout = 10000)
        {
            m_ClientInstance = default(T);
            BinaryServerFormatterSinkProvider ServerProv = new BinaryServerFormatterSinkProvider();
            BinaryClientFormatterSinkProvider ClientProv = new BinaryClientFormatterSinkProvider();

            //设置服务器端格式化器将如何将参数传递给反序列化的方法――级别分为【Full、Low】
            ServerProv.TypeFilterLevel = TypeFilterLevel.Low;//限制可反序列化的类型

            System.Collections.IDictionary Props = new Hashtable();
            Props["port"] = 0;//此属性为零时表示操作系统自动为此通道分配可用的端口号
            Props["typeFilterLevel"] = TypeFilterLevel.Low;
            Props["timeout"] = timeout;

            IChannel channel = ChannelServices.GetChannel("tcp");
            if (channel == null)
            {
                channel = new TcpChannel(Props, ClientProv, ServerProv);
                ChannelServices.RegisterChannel(channel, enableSecurity);
            }

            m_ClientInstance = (T)Activator.GetObject(typeof(T), string.Format("tcp://{0}/{1}", endPoint, objectUri));
        }

        T m_ClientInstance;
        public T Local
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_ClientInstance; }
        }
    }
}
