// Stand-in for the Viper search server, the product's search back end, which is not part of this
// project. It listens on 127.0.0.1, checks the client's version, logs accounts in from its accounts
// file and searches a local corpus folder for the passages a master document shares with each
// corpus document, reporting through the Remoting library as the client expects.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using RemoteCommandHelper;
using RemotingTypes;

namespace ViperServerStandIn
{
    public class SearchServer
    {
        public int[] Ports;
        public int MinimumVersion;
        public string AccountsFile;
        public string CorpusFolder;
        public string DataFolder;
        public int RunWords;
        public int AdjustedRunWords;
        public bool Captcha;
        public int CaptchaMinutes;
        public int DocumentDelay;

        private readonly List<TcpListener> _listeners = new List<TcpListener>();
        private readonly List<Session> _sessions = new List<Session>();

        public void Start()
        {
            foreach (int port in Ports)
            {
                TcpListener listener = new TcpListener(IPAddress.Loopback, port);
                listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                listener.Start();
                _listeners.Add(listener);
                new Thread(() => Accept(listener)) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// Stops listening and drops every connection.
        /// </summary>
        public void Stop()
        {
            foreach (TcpListener listener in _listeners)
                listener.Stop();
            lock (_sessions)
                foreach (Session session in _sessions.ToArray())
                    session.Close();
        }

        internal void Forget(Session session)
        {
            lock (_sessions)
                _sessions.Remove(session);
        }

        private void Accept(TcpListener listener)
        {
            try
            {
                while (true)
                {
                    Socket socket = listener.AcceptSocket();
                    new Thread(() => Serve(socket)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        /// <summary>
        /// Reads the client's version (4 bytes) and answers whether it is recent enough (1 byte);
        /// then serves the connection's calls.
        /// </summary>
        private void Serve(Socket socket)
        {
            try
            {
                byte[] version = new byte[4];
                for (int read = 0, n; read < 4; read += n)
                    if ((n = socket.Receive(version, read, 4 - read, SocketFlags.None)) == 0)
                        return;
                bool accepted = BitConverter.ToInt32(version, 0) >= MinimumVersion;
                socket.Send(BitConverter.GetBytes(accepted));
                if (!accepted)
                {
                    socket.Close();
                    return;
                }
                object proxy = CProxyFactory.CreateProxy(new[] { typeof(IClientLogin), typeof(IClientSearch) });
                Session session = new Session(this, proxy);
                lock (_sessions)
                    _sessions.Add(session);
                CInvokeManager.AddConnection(socket, proxy, session, true);
            }
            catch (SocketException) { }
        }

        /// <summary>
        /// The account's type and id, or null when no account has that name and password.
        /// </summary>
        internal object[] FindAccount(string name, string password)
        {
            DataSet accounts = new DataSet();
            accounts.ReadXml(AccountsFile);
            foreach (DataRow account in accounts.Tables["Account"].Rows)
                if ((string)account["name"] == name && (string)account["password"] == password)
                    return new object[] { Enum.Parse(typeof(UserAccountType), (string)account["type"]), int.Parse((string)account["id"]) };
            return null;
        }

        /// <summary>
        /// The corpus: each file's first line is its URL ("local:" for a document another user
        /// uploaded), the rest its text.
        /// </summary>
        internal List<FoundDocumentInformation> ReadCorpus()
        {
            List<FoundDocumentInformation> corpus = new List<FoundDocumentInformation>();
            string[] files = Directory.GetFiles(CorpusFolder);
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string file in files)
            {
                string content = File.ReadAllText(file);
                int lineEnd = content.IndexOf('\n');
                FoundDocumentInformation document = new FoundDocumentInformation();
                document.URL = content.Substring(0, lineEnd).Trim();
                document.Text = content.Substring(lineEnd + 1);
                document.Type = document.URL.StartsWith("local:") ? SourceType.Local : SourceType.Internet;
                corpus.Add(document);
            }
            return corpus;
        }
    }
}
