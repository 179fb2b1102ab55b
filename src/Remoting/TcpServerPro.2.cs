/*
 * Hosts remoting objects over a single TCP channel held in static state. Start registers the
 * channel and Stop unregisters it. Marshal publishes a new instance of a type at a URI. All three
 * take the same lock, so the channel field is never checked and changed concurrently.
 */
namespace Zendarel.Remoting
{
	using System;
	using System.Runtime.Remoting;
	using System.Runtime.Remoting.Channels;
	using System.Runtime.Remoting.Channels.Tcp;
	using System.Runtime.Serialization.Formatters;
	using System.Collections;

	using Zendarel.Exceptions;

	/// <summary>
	/// 基于TCP信道的Remoting服务端
	/// </summary>
	public static class TcpServerPro
	{
		private static object syncOp = new object();
		
		private static IChannel serverChannel = null;

		public static void Marshal<T>(string objectUri)
			where T : MarshalByRefObject,new()
		{
			lock (syncOp)
			{
				// Each call publishes a fresh instance at objectUri; nothing here reuses an
				// earlier one.
				T marshalObject = new T();
				RemotingServices.Marshal(marshalObject, objectUri, typeof(T));
			}
		}
		
		/// <param name="port">build server chanle</param>
		public static void Start(int port, bool enableSecurity)
		{
			lock (syncOp)
			{
				if (serverChannel != null)
					throw new ZendarelRemotingException("The server already started.");
				// if we already registered this channel, return
				if (ChannelServices.GetChannel("tcp") != null)
					return;

			    //服务器端
				BinaryServerFormatterSinkProvider serverSider = new BinaryServerFormatterSinkProvider();
				// Low limits which types the binary formatter will deserialize from incoming
				// calls.
				serverSider.TypeFilterLevel = TypeFilterLevel.Low;

				////客户端
			    BinaryClientFormatterSinkProvider clientSider = new BinaryClientFormatterSinkProvider();
			    
				//set tcp properties
				//2. 构造TcpChannel, 并assign监听端口号
				IDictionary props = new Hashtable();
			    props["port"] = port;

			    // The channel gets both a client and a server formatter provider, so it can also
			    // make outgoing calls.
			    serverChannel = new TcpChannel(props, clientSider, serverSider);
				
			    ChannelServices.RegisterChannel(serverChannel, enableSecurity);
			}
		}
		
		public static void Stop()
		{
			lock (syncOp)
			{
				if (serverChannel == null)
					throw new ZendarelRemotingException("The server dosen't start.");
				// Clearing the field afterwards lets Start be called again.
				ChannelServices.UnregisterChannel(serverChannel);
				serverChannel = null;
			}
		}
	}
}
