namespace Zendarel.Remoting
{
    using System;
    using System.Runtime.Remoting;
    using System.Runtime.Remoting.Channels;
    using System.Runtime.Remoting.Channels.Tcp;
    using Zendarel.Exceptions;

    /// <summary>
    /// Hosts remoting objects over one TCP channel registered for the whole process.
    /// </summary>
    public static class TcpServer
    {
        #region Atributos

        /// <summary>
        /// Objeto usado para poder controlar o lock
        /// </summary>
        private static Object objLock = new Object();

        /// <summary>
        /// Canal TCP onde o servidor ira funcionar
        /// </summary>
        private static IChannel canal = null;

        #endregion

        #region Metodos

        /// <summary>
        /// Registra um objeto para ficar disponivel no servidor TCP. Deve ser chamado antes de Start().
        /// </summary>
        /// <typeparam name="T">Tipo de objeto remoto</typeparam>
        /// <param name="objectUri">Nome do objeto que o cliente devera usar</param>
        /// <param name="singletonMode">Indica se deve ser instanciado como singleton ou nao</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void Register<T>(String objectUri, Boolean singletonMode) where T : MarshalByRefObject, new()
        {
            lock (objLock)
            {
                // Registers the type, not an instance. Singleton shares one server object across
                // all clients, and SingleCall creates a new object for each call.
                RemotingConfiguration.RegisterWellKnownServiceType(
                    typeof(T),
                    objectUri,
                    singletonMode ? WellKnownObjectMode.Singleton : WellKnownObjectMode.SingleCall);
            }
        }

        /// <summary>
        /// Registra um objeto para ficar disponivel no servidor TCP. Deve ser chamado antes de Start().
        /// </summary>
        /// <typeparam name="T">Tipo de objeto remoto</typeparam>
        /// <param name="objectUri">Nome do objeto que o cliente devera usar</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void Register<T>(String objectUri) where T : MarshalByRefObject, new()
        {
            // Defaults to singleton mode.
            Register<T>(objectUri, true);
        }

        /// <summary>
        /// Inicializa o servidor
        /// </summary>
        /// <param name="port">Porta de acesso</param>
        /// <param name="enableSecurity">Indica se habilita a seguranca</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void Start(Int32 port, Boolean enableSecurity)
        {
            lock (objLock)
            {
                // A second Start from this class throws even for the same port; Stop has to run
                // first.
                if (canal != null)
                {
                    throw new ZendarelRemotingException("Canal TCP Ja Inicializado");
                }

                // If another channel named "tcp" is already registered, this returns without
                // registering. canal then stays null, so a later Stop throws.
                if (ChannelServices.GetChannel("tcp") != null)
                {
                    return;
                }

                // Only the port is given, so the channel keeps its default name "tcp", which is
                // the name checked above, and its default binary formatter.
                canal = new TcpChannel(port);

                ChannelServices.RegisterChannel(canal, enableSecurity);
            }
        }

        /// <summary>
        /// Desliga o servidor
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void Stop()
        {
            lock (objLock)
            {
                if (canal == null)
                {
                    throw new ZendarelRemotingException("Canal TCP Nao Esta Inicializado");
                }

                ChannelServices.UnregisterChannel(canal);
                // Cleared so that Start can run again.
                canal = null;
            }
        }

        #endregion
    }
}
