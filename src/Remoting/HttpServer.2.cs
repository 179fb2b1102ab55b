using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using Zendarel.Exceptions;

namespace Zendarel.Remoting
{
    /// <summary>
    /// Server encapsulation of a remote server publishing marshalled objects.
    /// </summary>
    public static class HttpServer
    {
        /// <summary>
        /// The lock is created in the static constructor, so every method can lock before its first
        /// use.
        /// </summary>
        private static readonly object _lock;

        private static IChannel _channel;

        /// <summary>
        /// Create an instance of the remote object and publish it.
        /// </summary>
        /// <typeparam name="T">Type of remote object.</typeparam>
        /// <param name="objectUri">URI of remote object from client end.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Marshal<T>(string objectUri) where T : MarshalByRefObject, new()
        {
            lock (_lock)
            {
                // The instance is created here and published as one object under objectUri, so
                // every client shares it.
                T instance = Activator.CreateInstance<T>();
                RemotingServices.Marshal(instance, objectUri, typeof (T));
            }
        }

        /// <summary>
        /// Start to serve on specified remote port.
        /// </summary>
        /// <param name="port">Remote port to bind.</param>
        /// <param name="enableSecurity">Enable or disable framework security.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Start(int port, bool enableSecurity)
        {
            lock (_lock)
            {
                // A second Start on this class throws instead of silently rebinding.
                if (_channel != null) //服务已经开启过
                    throw new ZendarelRemotingException("发生错误:已经开始服务.");
                // TcpChannel registers under the name "tcp" by default. If any such channel
                // exists, Start returns without setting _channel, and a later Stop then throws.
                if (ChannelServices.GetChannel("tcp") != null) //信道已经占用
                    return;
                BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();
                BinaryClientFormatterSinkProvider clientProvider = new BinaryClientFormatterSinkProvider();
                // The Low filter level limits which types the binary formatter will deserialize
                // from incoming calls.
                serverProvider.TypeFilterLevel = TypeFilterLevel.Low;
                IDictionary properties = new Hashtable();
                // Only the port is set, so the channel keeps its default name "tcp".
                properties["port"] = port;
                _channel = new TcpChannel(properties, clientProvider, serverProvider);
                ChannelServices.RegisterChannel(_channel, enableSecurity);
            }
        }

        /// <summary>
        /// Stop service.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Stop()
        {
            lock (_lock)
            {
                if (_channel == null) //服务尚未开始
                    throw new ZendarelRemotingException("发生错误:结束服务时尚未开始服务.");
                // The channel is unregistered first, then cleared, so Start can run again
                // afterwards.
                ChannelServices.UnregisterChannel(_channel);
                _channel = null;
            }
        }

        static HttpServer()
        {
            _lock = new object();
            _channel = null;
        }
    }
}
