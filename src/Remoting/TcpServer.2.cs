using System;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using Zendarel.Exceptions;

namespace Zendarel.Remoting
{
    /// <summary>
    /// Server encapsulation of tcp remote server.
    /// </summary>
    public static class TcpServer
    {
        private static readonly object _lock;

        private static IChannel _channel;

        /// <summary>
        /// Register remote object.
        /// </summary>
        /// <typeparam name="T">Type of remote object.</typeparam>
        /// <param name="objectUri">URI of remote object from client end.</param>
        /// <param name="singletonMode">Indicate whether remote object should stay in singleton mode on server end.</param>
        /// <exception cref="ZendarelRemotingException">An exception thrown with message from it.</exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Register<T>(string objectUri, bool singletonMode) where T : MarshalByRefObject, new()
        {
            lock (_lock)
            {
                // Singleton serves every call from one instance, while SingleCall builds a new
                // instance per call. The registration is not undone by Stop.
                RemotingConfiguration.RegisterWellKnownServiceType(typeof (T), objectUri,
                    singletonMode ? WellKnownObjectMode.Singleton : WellKnownObjectMode.SingleCall);
            }
        }

        /// <summary>
        /// Register remote object.
        /// </summary>
        /// <typeparam name="T">Type of remote object.</typeparam>
        /// <param name="objectUri">URI of remote object from client end.</param>
        /// <exception cref="ZendarelRemotingException">An exception thrown with message from it.</exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Register<T>(string objectUri) where T : MarshalByRefObject, new()
        {
            // Singleton mode is the default.
            Register<T>(objectUri, true);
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
                // Starting twice throws, so each Start must be paired with one Stop.
                if (_channel != null) //服务已经开启过
                    throw new ZendarelRemotingException("发生错误:已经开始服务.");
                // HttpServer also registers under the name "tcp", so only one of the two classes
                // can start. The second returns silently and leaves _channel null.
                if (ChannelServices.GetChannel("tcp") != null) //信道已经占用
                    return;
                // This constructor uses the default formatters with no type filter setting, unlike
                // HttpServer.
                _channel = new TcpChannel(port);
                ChannelServices.RegisterChannel(_channel, enableSecurity); //启用server检测机制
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
                // The channel is unregistered before _channel is cleared, so a failed unregister
                // leaves the server marked as started.
                ChannelServices.UnregisterChannel(_channel);
                _channel = null;
            }
        }

        /// <summary>
        /// Create the lock and reset the channel.
        /// </summary>
        static TcpServer()
        {
            _lock = new object();
            _channel = null;
        }
    }
}
