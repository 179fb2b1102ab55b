/*
 * Hosts .NET Remoting objects over one TCP channel held in static state. Start registers a TCP
 * channel on a port with binary formatters. Marshal publishes a new instance of a type under a
 * URI, and Stop unregisters the channel so Start can run again. All three take the same lock.
 */
using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;

using Zendarel.Exceptions;

namespace Zendarel.Remoting
{
	/// <summary>
	/// TCP 服务端集合对象。此对象只能由专家级开发者使用。
	/// </summary>
	public static class TcpServerPro
	{
		#region 字段

		/// <summary>
		/// 用于锁定的线程同步对象。
		/// </summary>
		private static object _syncObj;

		/// <summary>
		/// TCP 远程服务器端通道。
		/// </summary>
		private static IChannel _remoteServerChannel;

		#endregion 字段

		#region 构造

		/// <summary>
		/// 初始化 TcpServerPro 类。
		/// </summary>
		static TcpServerPro()
		{
			_syncObj = new object();
			_remoteServerChannel = null;
		}

		#endregion 构造

		#region 公开接口

		/// <summary>
		/// 指定远程对象代理的统一资源标识 (URI)，将指定的对象类型封装至远程对象引用中。
		/// </summary>
		/// <typeparam name="T">远程对象引用的类型。</typeparam>
		/// <param name="objectUri">远程对象代理的统一资源标识。</param>
		public static void Marshal<T>( string objectUri )
			where T : MarshalByRefObject, new()
		{
			lock( _syncObj )
			{
				T obj = new T();
				// Each call publishes one fresh instance, and calls to this URI go to that object.
				RemotingServices.Marshal(obj, objectUri, typeof(T));
			}
		}

		/// <summary>
		/// 启动 TCP 通道端口。
		/// </summary>
		/// <param name="port">端口号。</param>
		/// <param name="enableSecurity">是否启用安全认证。</param>
		/// <exception cref="ZendarelRemotingException">已存在正在运行的远程 TCP 通道。</exception>
		public static void Start( int port, bool enableSecurity )
		{
			lock( _syncObj )
			{
				// Only the channel started by this class is checked here, so a second Start
				// without Stop throws.
				if( _remoteServerChannel != null )
				{
					throw new ZendarelRemotingException( "Zendarel.Remoting.TcpServerPro.Start( int, bool ) 失败 - “已存在正在运行的远程 TCP 通道”。" );
				}
				// If a channel named "tcp", the default name of a TcpChannel, is already
				// registered elsewhere in the process, Start returns without error and leaves the
				// field null. A later Stop would then throw.
				if( ChannelServices.GetChannel( "tcp" ) != null )
				{
					return;
				}
				BinaryServerFormatterSinkProvider serverFormatter = new BinaryServerFormatterSinkProvider();
				BinaryClientFormatterSinkProvider clientFormatter = new BinaryClientFormatterSinkProvider();
				// Low limits the server formatter to deserializing the types used for basic
				// remoting calls.
				serverFormatter.TypeFilterLevel = TypeFilterLevel.Low;

				IDictionary tcpProperties = new Hashtable();
				tcpProperties["port"] = port;

				_remoteServerChannel = new TcpChannel( tcpProperties, clientFormatter, serverFormatter );
				// The flag is passed as RegisterChannel's ensureSecurity argument.
				ChannelServices.RegisterChannel( _remoteServerChannel, enableSecurity );
			}
		}

		/// <summary>
		/// 停止 TCP 通道端口服务。
		/// </summary>
		/// <exception cref="ZendarelRemotingException">不存在正在运行的远程 TCP 通道。</exception>
		public static void Stop()
		{
			lock( _syncObj )
			{
				if( _remoteServerChannel == null )
				{
					throw new ZendarelRemotingException( "Zendarel.Remoting.TcpServerPro.Stop() 失败 - “不存在正在运行的远程 TCP 通道”。" );
				}
				ChannelServices.UnregisterChannel( _remoteServerChannel );
				_remoteServerChannel = null;
			}
		}

		#endregion 公开接口
	}
}
