namespace Zendarel.Remoting
{
    using System;
    using System.Collections;
    using System.Runtime.Remoting;
    using System.Runtime.Remoting.Channels;
    using System.Runtime.Remoting.Channels.Http;
    using System.Runtime.Serialization.Formatters;
    using Zendarel.Exceptions;

    /// <summary>
    /// Hosts remoting objects over one HTTP channel registered for the whole process.
    /// </summary>
    public static class HttpServer
    {
        #region Atributos

        /// <summary>
        /// Objeto usado para poder controlar o lock
        /// </summary>
        private static Object objLock = new Object();

        /// <summary>
        /// Canal HTTP onde o servidor ira funcionar
        /// </summary>
        private static IChannel canal = null;

        #endregion

        #region Metodos

        /// <summary>
        /// Registra um objeto para ficar disponivel no servidor. Deve ser chamado antes de Start().
        /// </summary>
        /// <typeparam name="T">Tipo de objeto remoto</typeparam>
        /// <param name="objectUri">Nome do objeto que o cliente devera usar</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void Marshal<T>(String objectUri) where T : MarshalByRefObject, new()
        {
            lock (objLock)
            {
                T obj = new T();

                // Each call creates one instance and publishes it under objectUri at once, so
                // every client shares that same object.
                RemotingServices.Marshal(obj, objectUri, typeof(T));
            }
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
                // A second Start from this class throws; Stop has to run first.
                if (canal != null)
                {
                    throw new ZendarelRemotingException("Canal HTTP Ja Inicializado");
                }

                // If another channel named "http" is already registered, this returns without
                // registering. canal then stays null, so a later Stop throws.
                if (ChannelServices.GetChannel("http") != null)
                {
                    return;
                }

                BinaryServerFormatterSinkProvider provedor =
                    new BinaryServerFormatterSinkProvider();

                BinaryClientFormatterSinkProvider provedorCliente =
                    new BinaryClientFormatterSinkProvider();

                // Low limits which types the server deserializes from incoming messages.
                provedor.TypeFilterLevel = TypeFilterLevel.Low;

                IDictionary props = new Hashtable();

                // Only the port is set, so the channel keeps its default name "http", which is the
                // name checked above.
                props["port"] = port;

                canal = new HttpChannel(props, provedorCliente, provedor);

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
                    throw new ZendarelRemotingException("Canal HTTP Nao Esta Inicializado");
                }

                ChannelServices.UnregisterChannel(canal);
                // Cleared so that Start can run again.
                canal = null;
            }
        }

        #endregion
    }
}
