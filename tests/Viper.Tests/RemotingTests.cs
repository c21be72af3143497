/*
 * Tests two-way calls over a loopback TCP socket pair that CInvokeManager links to proxies made by
 * CProxyFactory. Calls on the client proxy reach the server-side Peer. That Peer records each call
 * and answers through the server proxy, and the client Peer records the answer. xUnit builds a new
 * instance for every test, so each test gets its own connected pair. Tests wait on a Peer's event
 * before comparing the recorded lists.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using RemoteCommandHelper;
using RemotingTypes;
using Xunit;

namespace Viper.Tests
{
    public class RemotingTests
    {
        /// <summary>
        /// Records the calls it receives; answers a login when it is given the proxy to answer through.
        /// </summary>
        class Peer : IServerLogin, IClientLogin, IEndPoint
        {
            /// <summary>
            /// Only the server Peer gets this value, so Login answers there and the client Peer
            /// just records.
            /// </summary>
            public object AnswerThrough;
            public readonly List<string> Calls = new List<string>();
            /// <summary>
            /// Each Record sets the event, and each WaitOne takes one signal, so tests wait on the
            /// side that is called last.
            /// </summary>
            public readonly AutoResetEvent Called = new AutoResetEvent(false);

            void Record(string call)
            {
                // The lock stops two Record calls at the same time from corrupting the list.
                lock (Calls)
                    Calls.Add(call);
                // The event is set after the entry is added, so a woken waiter always finds it.
                Called.Set();
            }

            public void Login(string sUserName, string sPassword)
            {
                Record("Login " + sUserName + " " + sPassword);
                if (AnswerThrough != null)
                    ((IClientLogin)AnswerThrough).ReportLoginResult(true, new[] { new MasterDocument { Name = "essay.txt" } }, UserAccountType.Plus, "", 7);
            }

            public void ReportLoginResult(bool bOk, MasterDocument[] RestoredDocuments, UserAccountType Type, string sMessage, int accountId)
            {
                // Reads only the first document, so the answer sent by Login records as "Result
                // True essay.txt Plus 7".
                Record("Result " + bOk + " " + RestoredDocuments[0].Name + " " + Type + " " + accountId);
            }

            public void Disconnected(object Connection, bool bGraceful)
            {
                Record("Disconnected " + bGraceful);
            }
        }

        readonly Peer _client = new Peer(), _server = new Peer();
        /// <summary>
        /// Calls on this proxy arrive at the server Peer. It implements both listed interfaces,
        /// which the first test checks.
        /// </summary>
        readonly object _clientProxy = CProxyFactory.CreateProxy(new[] { typeof(IServerLogin), typeof(IServerPublish) });
        readonly object _serverProxy = CProxyFactory.CreateProxy(new[] { typeof(IClientLogin) });

        public RemotingTests()
        {
            // Port 0 lets the system pick a free port. The listener exists only to produce one
            // connected socket pair.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Socket clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            clientSocket.Connect(listener.LocalEndpoint);
            Socket serverSocket = listener.AcceptSocket();
            listener.Stop();
            // This is set before the connection is registered, so any Login that arrives can
            // already answer.
            _server.AnswerThrough = _serverProxy;
            CInvokeManager.AddConnection(clientSocket, _clientProxy, _client, false);
            CInvokeManager.AddConnection(serverSocket, _serverProxy, _server, false);
        }

        [Fact]
        public void ACallReachesThePeerWithItsArgumentsAndTheAnswerComesBack()
        {
            Assert.True(_clientProxy is IServerPublish);
            ((IServerLogin)_clientProxy).Login("student", "secret");

            // The server records Login before it answers, so once the client is signalled both
            // lists are complete.
            Assert.True(_client.Called.WaitOne(5000));
            Assert.Equal(new[] { "Login student secret" }, _server.Calls);
            Assert.Equal(new[] { "Result True essay.txt Plus 7" }, _client.Calls);
        }

        [Fact]
        public void APeerThatClosesGivesDisconnectedOnlyOnTheOtherSide()
        {
            // Only the server side is removed. The client sees a graceful disconnect, and later
            // calls through the removed proxy throw.
            CInvokeManager.RemoveConnection(_serverProxy);

            Assert.True(_client.Called.WaitOne(5000));
            Assert.Equal(new[] { "Disconnected True" }, _client.Calls);
            Assert.Empty(_server.Calls);
            Assert.Throws<SocketException>(() => ((IClientLogin)_serverProxy).ReportLoginResult(false, null, UserAccountType.Standard, "", 0));
        }

        [Fact]
        public void ARemovedReceiverGetsNothing()
        {
            Peer added = new Peer();
            // The added Peer has no AnswerThrough, so no answer comes back, and the test waits on
            // it rather than on the client.
            CInvokeManager.AddReceiver(_serverProxy, added);
            CInvokeManager.RemoveReceiver(_serverProxy, _server);

            ((IServerLogin)_clientProxy).Login("student", "secret");

            Assert.True(added.Called.WaitOne(5000));
            Assert.Equal(new[] { "Login student secret" }, added.Calls);
            Assert.Empty(_server.Calls);
        }
    }
}
