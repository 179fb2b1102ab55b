/*
 * Starts each remoting server on a free loopback port, calls a Counter through the matching
 * client, and uses the returned counts to tell whether calls share one server object. The TCP
 * tests then check that Stop closes the port. Counter returns 1, 2, 3 and so on for each instance.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Xunit;
using Zendarel.Remoting;
using Zendarel.Tests.Foundation;

namespace Zendarel.Tests.Remoting
{
    public class Counter : MarshalByRefObject
    {
        /// <summary>
        /// The count lives on the instance, so a shared object keeps counting and a new one starts
        /// again at 1.
        /// </summary>
        private int calls;

        public int Next() { return ++calls; }
    }

    // The channel registry is process-wide: these tests run one after another, each server started
    // before its clients and stopped at the end.
    [CollectionDefinition("Remoting", DisableParallelization = true)]
    public class RemotingCollection { }

    [Collection("Remoting")]
    public class RemotingTests
    {
        /// <summary>
        /// Singleton mode sends both calls to one object, so the second returns 2; the other mode
        /// gives each call a new object, so it returns 1.
        /// </summary>
        [Theory]
        [InlineData(true, 2)]
        [InlineData(false, 1)]
        public void TcpServerServesEachModeAndStopClosesThePort(bool singleton, int second)
        {
            int port = PageServer.FreePort();
            // Putting the mode in the URI gives the two theory cases different registered names.
            string uri = "counter" + singleton;
            TcpServer.Register<Counter>(uri, singleton);
            TcpServer.Start(port, false);
            try
            {
                var client = new TcpClient<Counter>("127.0.0.1", port, uri, false);
                Assert.Equal(1, client.Local.Next());
                Assert.Equal(second, client.Local.Next());
            }
            finally
            {
                TcpServer.Stop();
            }
            // Connecting after Stop must throw SocketException, which shows the listener was
            // closed.
            Assert.Throws<SocketException>(() => new System.Net.Sockets.TcpClient().Connect(IPAddress.Loopback, port));
        }

        [Fact]
        public void TcpServerProSharesOneInstanceWithTwoClientsAndStopClosesThePort()
        {
            int port = PageServer.FreePort();
            TcpServerPro.Marshal<Counter>("pro");
            TcpServerPro.Start(port, false);
            try
            {
                // The two clients use separate constructors, host and port apart and "host:port"
                // together; the second call returning 2 shows both reach one instance.
                Assert.Equal(1, new TcpClientPro<Counter>("127.0.0.1", port, "pro", false).Local.Next());
                Assert.Equal(2, new TcpClientPro<Counter>("127.0.0.1:" + port, "pro", false).Local.Next());
            }
            finally
            {
                TcpServerPro.Stop();
            }
            Assert.Throws<SocketException>(() => new System.Net.Sockets.TcpClient().Connect(IPAddress.Loopback, port));
        }

        [Fact]
        public void HttpServerAnswersAnHttpClient()
        {
            int port = PageServer.FreePort();
            HttpServer.Marshal<Counter>("http");
            HttpServer.Start(port, false);
            try
            {
                // Mono's HTTP channel serves at most 2 binary calls per client process (README, Platform notes).
                Assert.Equal(1, new HttpClient<Counter>("127.0.0.1", port, "http", false).Local.Next());
            }
            finally
            {
                HttpServer.Stop();
            }
        }
    }
}
