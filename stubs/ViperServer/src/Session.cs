// Stand-in for the Viper search server: one client connection (see SearchServer.cs).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using RemoteCommandHelper;
using RemotingTypes;

namespace ViperServerStandIn
{
    internal class Session : IServerLogin, IServerSearch, IServerCaptcha, IServerPublish, IEndPoint
    {
        private class Search
        {
            public MasterDocument Document;
            public ManualResetEvent Stopped = new ManualResetEvent(false);
        }

        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(MasterDocument));
        private static readonly Random Random = new Random();
        private readonly SearchServer _server;
        private readonly object _proxy;
        private readonly Dictionary<string, Search> _searches = new Dictionary<string, Search>();
        private string _accountFolder;
        // The one picture out on this connection (null when none), set once its code is entered,
        // and the number of searches waiting for it; all under _captchaLock.
        private readonly object _captchaLock = new object();
        private ManualResetEvent _captchaSolved;
        private string _captchaID, _captchaCode;
        private int _captchaWaiting;

        public Session(SearchServer server, object proxy)
        {
            _server = server;
            _proxy = proxy;
        }

        /// <summary>
        /// Answers with the account's type and id and the documents whose search had not finished
        /// when its last connection dropped (null when there are none).
        /// </summary>
        public void Login(string sUserName, string sPassword)
        {
            object[] account = _server.FindAccount(sUserName, sPassword);
            if (account == null)
            {
                ((IClientLogin)_proxy).ReportLoginResult(false, null, UserAccountType.Standard, "Unknown user name or wrong password.", 0);
                return;
            }
            _accountFolder = Path.Combine(_server.DataFolder, account[1].ToString());
            Directory.CreateDirectory(_accountFolder);
            List<MasterDocument> unfinished = new List<MasterDocument>();
            foreach (string file in Directory.GetFiles(_accountFolder, "*.xml"))
                using (Stream stream = File.OpenRead(file))
                    unfinished.Add((MasterDocument)Serializer.Deserialize(stream));
            ((IClientLogin)_proxy).ReportLoginResult(true, unfinished.Count == 0 ? null : unfinished.ToArray(), (UserAccountType)account[0], "", (int)account[1]);
        }

        public void StartSearch(MasterDocument Document)
        {
            if (_accountFolder == null)
                return;
            using (Stream stream = File.Create(SavedPath(Document.Guid)))
                Serializer.Serialize(stream, Document);
            Search search = new Search { Document = Document };
            lock (_searches)
                _searches[Document.Guid] = search;
            new Thread(() => Run(search)) { IsBackground = true }.Start();
        }

        public void StopSearch(string sMasterDocumentID)
        {
            Search search;
            lock (_searches)
                if (!_searches.TryGetValue(sMasterDocumentID, out search))
                    return;
            search.Stopped.Set();
            File.Delete(SavedPath(sMasterDocumentID));
        }

        /// <summary>
        /// The right code lets every search waiting for it go on; a wrong one gets a new picture.
        /// </summary>
        public void ReplyCaptcha(string CaptchaID, string Value)
        {
            lock (_captchaLock)
            {
                if (_captchaSolved == null || CaptchaID != _captchaID)
                    return;
                if (string.Equals(Value, _captchaCode, StringComparison.OrdinalIgnoreCase))
                {
                    _captchaSolved.Set();
                    _captchaSolved = null;
                    _captchaWaiting = 0;
                }
                else
                    RequestCaptcha();
            }
        }

        /// <summary>
        /// The client went away: its searches stop, and their documents stay saved for the next login.
        /// </summary>
        public void Disconnected(object Connection, bool bGraceful)
        {
            StopAll();
        }

        public void Close()
        {
            CInvokeManager.RemoveConnection(_proxy);
            StopAll();
        }

        private void StopAll()
        {
            _server.Forget(this);
            lock (_searches)
                foreach (Search search in _searches.Values)
                    search.Stopped.Set();
        }

        private string SavedPath(string guid)
        {
            return Path.Combine(_accountFolder, guid + ".xml");
        }

        /// <summary>
        /// Waits for the code of the connection's one picture, asking for a picture when none is out:
        /// the client shows one at a time. False when the search is stopped or the time runs out first.
        /// </summary>
        private bool WaitForCaptcha(Search search)
        {
            ManualResetEvent solved;
            lock (_captchaLock)
            {
                if (_captchaSolved == null)
                {
                    _captchaSolved = new ManualResetEvent(false);
                    RequestCaptcha();
                }
                solved = _captchaSolved;
                _captchaWaiting++;
            }
            if (WaitHandle.WaitAny(new WaitHandle[] { search.Stopped, solved }, TimeSpan.FromMinutes(_server.CaptchaMinutes)) == 1)
                return true;
            lock (_captchaLock)
                if (_captchaSolved == solved && --_captchaWaiting == 0)
                    _captchaSolved = null;
            return false;
        }

        private void RequestCaptcha()
        {
            const string letters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            char[] code = new char[5];
            lock (Random)
                for (int i = 0; i < code.Length; i++)
                    code[i] = letters[Random.Next(letters.Length)];
            _captchaCode = new string(code);
            _captchaID = Guid.NewGuid().ToString();
            MemoryStream image = new MemoryStream();
            using (Bitmap bitmap = new Bitmap(160, 50))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            using (Font font = new Font(FontFamily.GenericMonospace, 24, FontStyle.Bold))
            {
                graphics.Clear(Color.WhiteSmoke);
                graphics.DrawString(_captchaCode, font, Brushes.DarkBlue, 8, 6);
                bitmap.Save(image, ImageFormat.Png);
            }
            ((IClientSearch)_proxy).CaptchaRequest(_captchaID, image.ToArray(), _server.CaptchaMinutes);
        }

        /// <summary>
        /// Compares the master document with each corpus document in turn, reporting stages,
        /// found documents and statistics, then the end of the search.
        /// </summary>
        private void Run(Search search)
        {
            IClientSearch client = (IClientSearch)_proxy;
            string id = search.Document.Guid;
            try
            {
                if (_server.Captcha)
                {
                    client.SearchStage(id, "Waiting for the code in the picture");
                    if (!WaitForCaptcha(search))
                        return;
                }
                client.SearchStage(id, "Searching sources");
                List<FoundDocumentInformation> corpus = _server.ReadCorpus();
                for (int i = 0; i < corpus.Count; i++)
                {
                    if (search.Stopped.WaitOne(_server.DocumentDelay))
                        return;
                    if (i == corpus.Count / 2)
                        client.SearchStage(id, "Comparing documents");
                    if (Matcher.Compare(search.Document.Text, corpus[i], _server.RunWords, _server.AdjustedRunWords))
                        client.DocumentFound(id, corpus[i]);
                    client.Statistics(id, new SearchStatistics { DocumentsTotal = corpus.Count, DocumentsProcessed = i + 1 });
                }
                client.SearchFinished(id);
                File.Delete(SavedPath(id));
            }
            catch (Exception)
            {
                // The connection went away meanwhile.
            }
        }
    }
}
