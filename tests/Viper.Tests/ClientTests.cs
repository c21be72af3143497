/*
 * Runs the Windows Forms client in-process against the load balancer, search server and database
 * that ServersFixture starts, and against a WCF host from StandInBalancer or raw TCP listeners
 * where a test needs a server to misbehave. UI keeps the test thread pumping window messages,
 * reaches private fields and handlers by reflection, and closes the modal dialogs the client
 * opens, recording their titles. The tests share the static Settings and Globals, which the
 * ClientTests constructor resets before each test. A scan needs a logged-in MainForm first:
 * ShowMainForm logs in, then Scan or ScanAndWait puts the documents into the settings and starts
 * the scan.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;
using RemotingTypes;
using Viper;
using ViperClient;
using ViperClient.SearchManagement;
using Xunit;

namespace Viper.Tests
{
    /// <summary>
    /// Drives the client's windows on the test's thread: pumps messages, reads private members, and
    /// answers the modal dialogs the client opens.
    /// </summary>
    static class UI
    {
        /// <summary>
        /// Polls done about every 20 ms and calls DoEvents between polls, so the client's window
        /// messages and posted callbacks run on this thread while the test waits.
        /// </summary>
        public static void Pump(Func<bool> done, int seconds = 30)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            // Checked once more after the loop, so a timeout fails the test here and does not hang
            // it, while a condition that came true at the very end still passes.
            Assert.True(done());
        }

        public static T Get<T>(object o, string field)
        {
            // The field must be declared on the runtime type itself, because private fields of
            // base classes are not found this way; a wrong name gives a null FieldInfo and a
            // NullReferenceException.
            return (T)o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        public static object Call(object o, string method, params object[] args)
        {
            try
            {
                // Public and non-public methods are both found, so handlers such as
                // buttonCancel_Click can be called directly; an overloaded name makes GetMethod
                // throw AmbiguousMatchException.
                return o.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(o, args);
            }
            catch (TargetInvocationException e)
            {
                // Unwraps the reflection wrapper and keeps the original stack, so
                // Assert.Throws<UserException> sees the client's own exception type.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                // Capture(...).Throw() always throws; this statement only satisfies C#'s rule that
                // every path must return or throw.
                throw;
            }
        }

        /// <summary>
        /// Runs action; each modal window it opens is handed to answer, which closes it. Returns the
        /// windows' titles.
        /// </summary>
        public static List<string> Answering(Action action, Action<Form> answer)
        {
            List<string> seen = new List<string>();
            // A Forms timer ticks on this thread and only while messages are pumped, either by
            // Pump or by the message loop that ShowDialog runs, so a dialog is answered even while
            // action is blocked inside it.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // Copied to an array first, because answer closes forms and that changes OpenForms
                // during the loop.
                foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                    if (form.Modal && form.Visible)
                    {
                        // A dialog that answer leaves open is recorded again on every tick, about
                        // every 100 ms, so callers use Contains rather than an exact list in that
                        // case.
                        seen.Add(form.Text);
                        answer(form);
                    }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                // After this no dialog is answered any more, including one opened later by the
                // client.
                timer.Dispose();
            }
            return seen;
        }

        public static void Close(Form form)
        {
            // On a modal form, setting DialogResult ends ShowDialog with Cancel.
            form.DialogResult = DialogResult.Cancel;
        }

        public static MasterDocument Essay(string name)
        {
            string path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "essays", name);
            // A fresh Guid on every call makes two calls for the same file separate searches,
            // since the client keys its searches by this Guid.
            return new MasterDocument { Guid = Guid.NewGuid().ToString(), Name = name, Path = path, Text = System.IO.File.ReadAllText(path) };
        }
    }

    /// <summary>
    /// A load balancer that hands out the answer the test sets.
    /// </summary>
    public class StandInBalancer : IServer
    {
        public const string Address = "net.tcp://127.0.0.1:18524/Viper";
        /// <summary>
        /// Static because ServiceHost(typeof(...)) creates its own service instances, so the answer
        /// has to be held per type; the host is opened once and then kept for the rest of the run.
        /// </summary>
        private static string _answer;
        private static ServiceHost _host;

        public string FetchUrl(string username, string password)
        {
            // The credentials are ignored; every caller gets the last answer set.
            return _answer;
        }

        public static void Answer(string answer)
        {
            _answer = answer;
            // Only the first call opens the host; later calls just change the answer.
            if (_host == null)
            {
                _host = new ServiceHost(typeof(StandInBalancer));
                _host.AddServiceEndpoint(typeof(IServer), new NetTcpBinding(SecurityMode.None, false), Address);
                _host.Open();
            }
        }
    }

    /// <summary>
    /// Shares one ServersFixture with LoadBalancerTests; xUnit runs the tests of a collection one
    /// at a time, which these need because they change static Settings, Globals and the shared
    /// servers.
    /// </summary>
    [Collection("Servers")]
    public class ClientTests
    {
        private readonly ServersFixture _servers;

        /// <summary>
        /// xUnit builds a new instance for each test, so these resets run before every test and
        /// remembered documents, session restore or a live connection from one test do not leak
        /// into the next.
        /// </summary>
        public ClientTests(ServersFixture servers)
        {
            _servers = servers;
            Settings.Connection.ServerName = ServersFixture.LbAddress;
            Settings.Search.MasterDocuments = null;
            Settings.Search.RestoreSession = false;
            Globals.RemotingConnection = null;
        }

        private static void Remember(string user, string password)
        {
            Settings.Connection.RememberCredentials = true;
            Settings.Connection.UserName = user;
            Settings.Connection.Password = password;
        }

        /// <summary>
        /// Shows the main window, which logs in with the remembered credentials.
        /// </summary>
        private static MainForm ShowMainForm(string user)
        {
            // Each test account uses its user name as its password.
            Remember(user, user);
            MainForm main = new MainForm();
            main.Show();
            // Login is complete only when a connection exists and the user name matches, so a
            // connection left from an earlier user does not count.
            UI.Pump(() => Globals.RemotingConnection != null && Globals._UserName == user);
            return main;
        }

        private static void Scan(MainForm main, params MasterDocument[] documents)
        {
            // StartScan takes its documents from the settings and not from arguments.
            Settings.Search.MasterDocuments = documents;
            UI.Call(main, "StartScan");
        }

        private static void ScanAndWait(MainForm main, params MasterDocument[] documents)
        {
            Scan(main, documents);
            // Waits for every search to report finished and also for the window title, because the
            // title can change after the searches finish.
            UI.Pump(() => Searches(main).Values.Cast<SearchData>().All(s => s.IsFinished) && main.Text == "Viper - Finished");
        }

        private static Hashtable Searches(MainForm main)
        {
            // Searches is keyed by each MasterDocument's Guid, as the lookups in
            // StopCurrentThenStopAllEndTheSearches use it.
            return UI.Get<SearchManager>(UI.Get<PaneMainView>(main, "m_Pane"), "m_SearchManager").Searches;
        }

        private static string[] Found(SearchData search)
        {
            // The table is locked while its keys are copied, because a running search can still be
            // adding to it; sorting makes the assertions independent of Hashtable order.
            lock (search.Documents)
                return search.Documents.Keys.Cast<string>().OrderBy(u => u).ToArray();
        }

        [Fact]
        public void LoginTakesTheAccountIntoTheSettings()
        {
            Remember("plus", "plus");
            LoginForm login = new LoginForm(true);
            login.Show();
            // With remembered credentials and true passed to the constructor, the form logs in by
            // itself and ends with OK; the test only pumps until then.
            UI.Pump(() => login.DialogResult == DialogResult.OK);

            // Account 3 is the Plus account; LoadBalancerTests shows the balancer handing this
            // account the same id.
            Assert.Equal(3, Settings.AccountID);
            Assert.Equal(UserAccountType.Plus, Settings.AccountType);
            Assert.Equal("plus", Globals._UserName);
            Assert.False(login._IsSubscriptionInvalid);
        }

        [Fact]
        public void LoginErrorsAreToldToTheUser()
        {
            LoginForm login = new LoginForm(false);
            login.Show();
            UI.Get<TextBox>(login, "textBoxLogin").Text = "student";
            UI.Get<TextBox>(login, "textBoxPassword").Text = "wrong";
            UserException notFound = Assert.Throws<UserException>(() => UI.Call(login, "LoginToBackendServices"));
            Assert.Equal("Your username and password details were not found. Please try again.", notFound._UserMessage);

            // Nothing listens on this port, so the connection itself fails.
            UI.Get<TextBox>(login, "textBoxServer").Text = "net.tcp://127.0.0.1:18599/Viper";
            UserException unreachable = Assert.Throws<UserException>(() => UI.Call(login, "LoginToBackendServices"));
            Assert.StartsWith("Apologies - Communication cannot be established with the Viper Service.", unreachable._UserMessage);

            // An http address gives a different message than a net.tcp address that cannot be
            // reached.
            UI.Get<TextBox>(login, "textBoxServer").Text = "http://127.0.0.1:18523/Viper";
            Assert.StartsWith("The server address appears to be invalid.", Assert.Throws<UserException>(() => UI.Call(login, "LoginToBackendServices"))._UserMessage);
            // The balancer answers with a valid status, and the client then reports the server
            // part of that answer as malformed.
            StandInBalancer.Answer("1;valid;search.example:16001");
            UI.Get<TextBox>(login, "textBoxServer").Text = StandInBalancer.Address;
            Assert.StartsWith("Apologies - Communication cannot be established with the Viper Server due to a malformed server address.", Assert.Throws<UserException>(() => UI.Call(login, "LoginToBackendServices"))._UserMessage);
            login.Close();
        }

        /// <summary>
        /// A login form whose load balancer hands out the search server listening on server.
        /// </summary>
        private static LoginForm LoginFormFor(out TcpListener server)
        {
            // Port 0 lets the system choose a free port, which is read back from LocalEndpoint and
            // put into the balancer's answer.
            server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            // The answer has the form "account id;status;host:port", as
            // FetchUrlAnswersTheAccountStatusOverNetTcp shows the real balancer returning.
            StandInBalancer.Answer("1;valid;127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port);
            LoginForm login = new LoginForm(false);
            login.Show();
            UI.Get<TextBox>(login, "textBoxServer").Text = StandInBalancer.Address;
            return login;
        }

        [Fact]
        public void CancelWhileTheServerHoldsBackItsVersionAnswerRestoresTheFormAtOnceAndClosesTheSocket()
        {
            TcpListener silent;
            LoginForm login = LoginFormFor(out silent);
            // The call returns before the login has finished, so the test can then accept the
            // client's socket.
            UI.Call(login, "LoginToBackendServices");
            Socket server = silent.AcceptSocket();
            // The client has sent its 4-byte request, and the listener never answers it.
            UI.Pump(() => server.Available == 4);
            // The one-byte answer comes only after 5 seconds. A cancel that waited for it would
            // break the 2-second check below, and by then the socket should be closed, so a failed
            // Send is ignored.
            ThreadPool.QueueUserWorkItem(_ => { Thread.Sleep(5000); try { server.Send(new byte[] { 1 }); } catch (Exception) { } });

            DateTime clicked = DateTime.Now;
            UI.Call(login, "buttonCancel_Click", null, EventArgs.Empty);
            Assert.True(DateTime.Now - clicked < TimeSpan.FromSeconds(2));
            Assert.True(UI.Get<Button>(login, "buttonLogin").Visible);
            // The timeout makes the Receive calls fail rather than block if the client keeps the
            // socket open.
            server.ReceiveTimeout = 3000;
            // The 4 unread request bytes come first; the next Receive returning 0 means the client
            // closed the connection in an orderly way.
            Assert.Equal(4, server.Receive(new byte[8]));
            Assert.Equal(0, server.Receive(new byte[8]));
            login.Close();
            silent.Stop();
        }

        [Fact]
        public void AConnectionLostWhileLoggingInIsToldOnTheWindowsThread()
        {
            TcpListener dropping;
            LoginForm login = LoginFormFor(out dropping);
            List<string> told = new List<string>();
            // This makes any control touched from another thread throw, so the message would fail
            // the test if it were shown off the window's thread; the setting is static, so the
            // finally block turns it off again.
            Control.CheckForIllegalCrossThreadCalls = true;
            try
            {
                UI.Answering(() =>
                {
                    UI.Call(login, "LoginToBackendServices");
                    Socket server = dropping.AcceptSocket();
                    // The listener reads the request, answers with one byte, waits for the
                    // client's next bytes and then drops the connection in the middle of the
                    // login.
                    server.Receive(new byte[4]);
                    server.Send(new byte[] { 1 });
                    UI.Pump(() => server.Available > 0);
                    server.Close();
                    // Pumping inside Answering lets the timer close the "Connection lost" dialog
                    // and record its title, which ends this wait.
                    UI.Pump(() => told.Contains("Connection lost"));
                }, form => { told.Add(form.Text); UI.Close(form); });
            }
            finally
            {
                Control.CheckForIllegalCrossThreadCalls = false;
                dropping.Stop();
            }
            Assert.True(UI.Get<Button>(login, "buttonLogin").Visible);
            login.Close();
        }

        [Fact]
        public void AnInvalidSubscriptionLogsInButBlocksTheScan()
        {
            Remember("expired", "expired");
            MainForm main = new MainForm();
            // Every dialog except the connecting one is closed; the connecting one shows up
            // repeatedly in told but is left alone.
            List<string> told = UI.Answering(() => { main.Show(); UI.Pump(() => Globals._UserName == "expired"); }, form =>
            {
                if (form.Text != "Viper - connecting to server...")
                    UI.Close(form);
            });

            Assert.Contains("Subscription", told);
            Assert.False(UI.Get<ToolStripMenuItem>(main, "m_ScanItem").Enabled);
            main.Close();
        }

        [Fact]
        public void AScanListsTheFoundDocumentsOfEachTabAndFinishes()
        {
            MainForm main = ShowMainForm("student");
            ScanAndWait(main, UI.Essay("plagiarism.txt"), UI.Essay("bees.txt"));

            // Sorting by name puts bees.txt first, so searches[0] belongs to bees.txt and
            // searches[1] to plagiarism.txt.
            SearchData[] searches = Searches(main).Values.Cast<SearchData>().OrderBy(s => s.MasterDocument.Name).ToArray();
            Assert.Equal(new[] { "local:uploads/2019/essay-on-pollinators.txt" }, Found(searches[0]));
            Assert.Equal(new[] { "http://blog.example.org/study-habits", "http://encyclopedia.example.org/wiki/Plagiarism" }, Found(searches[1]));
            Assert.All(searches, s => Assert.Equal("Search finished", s.StatusText));
            PaneMainView pane = UI.Get<PaneMainView>(main, "m_Pane");
            XPTable.Models.RowCollection rows = UI.Get<XPTable.Models.TableModel>(pane, "FoundDocsTableModel").Rows;
            // The table shows only the documents of the active tab: first the two plagiarism.txt
            // results, then after the second task entry is activated, the single bees.txt result.
            Assert.Equal(2, rows.Count);
            UI.Get<XPExplorerBar.ViperTaskPane>(pane, "MasterTasks").Expandos[1].SetActive();
            Assert.Equal("local:uploads/2019/essay-on-pollinators.txt", ((FoundDocumentInformation)rows.Cast<XPTable.Models.Row>().Single().Tag).URL);
            main.Close();
        }

        [Fact]
        public void TheDocumentFormTakesTheChosenCategory()
        {
            NewMasterDocumentForm form = new NewMasterDocumentForm("essay.txt");
            form.Show();
            ComboBox categories = UI.Get<ComboBox>(form, "comboCategories");
            Assert.Equal(Enum.GetNames(typeof(DocumentCategory)), categories.Items.Cast<string>());
            Assert.False(UI.Get<Button>(form, "buttonDone").Enabled);

            categories.SelectedIndex = 2;
            UI.Get<Button>(form, "buttonDone").PerformClick();
            Assert.Equal(DocumentCategory.Report, form.Category);
            Assert.Equal(DialogResult.OK, form.DialogResult);
            form.Close();
        }

        [Fact]
        public void CheckedRowsColourTheirPassagesAndSideBySideMarksThePairForPlusAccountsOnly()
        {
            MainForm main = ShowMainForm("student");
            PaneMainView pane = UI.Get<PaneMainView>(main, "m_Pane");
            ScanAndWait(main, UI.Essay("plagiarism.txt"));

            XPTable.Models.RowCollection rows = UI.Get<XPTable.Models.TableModel>(pane, "FoundDocsTableModel").Rows;
            foreach (XPTable.Models.Row row in rows)
                row.Cells[0].Checked = true;
            // Setting Checked in code is followed by one direct call to the handler, so the
            // colours are worked out for all rows at once.
            UI.Call(pane, "FoundDocsTable_CellCheckChanged", null, null);
            XPTable.Models.Row blog = rows.Cast<XPTable.Models.Row>().Single(r => ((FoundDocumentInformation)r.Tag).URL.Contains("blog"));
            XPTable.Models.Row encyclopedia = rows.Cast<XPTable.Models.Row>().Single(r => r != blog);
            // Checked rows get their colour from HSB hue 0 for the blog row and hue 100 for the
            // encyclopedia row, each at saturation 150 and brightness 255.
            Assert.Equal(TTRider.UI.HSBColor.FromHSB(new TTRider.UI.HSBColor(0, 150, 255)), blog.BackColor);
            Assert.Equal(TTRider.UI.HSBColor.FromHSB(new TTRider.UI.HSBColor(100, 150, 255)), encyclopedia.BackColor);
            ArrayList coloured = UI.Get<ArrayList>(UI.Get<ResultViewer>(pane, "MasterDocumentResultViewer"), "m_Areas");
            Assert.Equal(5, coloured.Count);
            Assert.Equal(encyclopedia.BackColor, ((CommonAreasSummarizer.ColoredArea)coloured[0]).Color);

            Settings.AccountType = UserAccountType.Standard;
            ScanAndWait(main, UI.Essay("bees.txt"));
            // After the bees.txt scan the table holds that tab's rows; cell 4 of the first row is
            // the side-by-side button.
            XPTable.Models.Cell compare = rows[0].Cells[4];
            Assert.Equal(new[] { "Access Denied" }, UI.Answering(() => UI.Call(pane, "FoundDocsTable_CellButtonClicked", null, new XPTable.Events.CellButtonEventArgs(compare)), UI.Close));
            Assert.False(UI.Get<Panel>(pane, "panelSplitDocumentView").Visible);

            Settings.AccountType = UserAccountType.Plus;
            UI.Call(pane, "FoundDocsTable_CellButtonClicked", null, new XPTable.Events.CellButtonEventArgs(compare));
            Assert.True(UI.Get<Panel>(pane, "panelSplitDocumentView").Visible);
            ResultViewer master = UI.Get<ResultViewer>(pane, "SplitResultViewerMaster"), found = UI.Get<ResultViewer>(pane, "SplitResultViewerFound");
            FoundDocumentInformation source = (FoundDocumentInformation)rows[0].Tag;
            CommonArea clicked = (CommonArea)source.MasterCommonAreas[0];
            // Each m_Lines entry starts with the text offset of its line, so the last line
            // starting at or before the area is the line that contains it.
            int[] line = UI.Get<List<int[]>>(master, "m_Lines").Last(l => l[0] <= clicked.Start);
            // The click lands 5 px in from the viewer's edge: x = 5 + (area start − line start) ×
            // char width, and y = 5 + line index × line height; for example, a line starting at
            // 40, an area at 52 and a width of 7 give x = 89.
            UI.Call(master, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1,
                (int)(5 + (clicked.Start - line[0]) * UI.Get<float>(master, "m_CharWidth")), 5 + UI.Get<List<int[]>>(master, "m_Lines").IndexOf(line) * UI.Get<int>(master, "m_LineHeight"), 0));
            // Clicking the first passage in the master view marks the found document's first
            // common area in the other view.
            Assert.Same(source.FoundCommonAreas[0], UI.Get<CommonArea>(found, "m_Marked"));
            main.Close();
        }

        [Fact]
        public void StopCurrentThenStopAllEndTheSearches()
        {
            // A slow search server keeps the searches running while the stop links are clicked;
            // the value goes back to 10 in finally because the fixture is shared.
            _servers.Search.DocumentDelay = 1000;
            try
            {
                MainForm main = ShowMainForm("student");
                PaneMainView pane = UI.Get<PaneMainView>(main, "m_Pane");
                MasterDocument first = UI.Essay("plagiarism.txt"), second = UI.Essay("bees.txt");
                Scan(main, first, second);
                // Stop this affects only the current search, which here is the first document's.
                UI.Call(pane, "linkLabelStopThis_LinkClicked", null, null);
                Assert.Equal("Search stopped", ((SearchData)Searches(main)[first.Guid]).StatusText);
                Assert.False(((SearchData)Searches(main)[second.Guid]).IsFinished);

                UI.Call(pane, "linkLabelStop_LinkClicked", null, null);
                Assert.Equal("Search stopped", ((SearchData)Searches(main)[second.Guid]).StatusText);
                Assert.Equal("Viper - Finished", main.Text);
                main.Close();
            }
            finally
            {
                _servers.Search.DocumentDelay = 10;
            }
        }

        private string CaptchaCode(string guid)
        {
            // Reads the search server's private sessions and returns the captcha code of the
            // session holding the search with this Guid, or null if none holds it.
            foreach (object session in UI.Get<IList>(_servers.Search, "_sessions"))
                if (UI.Get<IDictionary>(session, "_searches").Contains(guid))
                    return UI.Get<string>(session, "_captchaCode");
            return null;
        }

        [Fact]
        public void ACaptchaAnsweredLetsAllWaitingSearchesGoOnAndCancelStopsAll()
        {
            _servers.Search.Captcha = true;
            _servers.Search.CaptchaMinutes = 3;
            try
            {
                MainForm main = ShowMainForm("student");
                MasterDocument first = UI.Essay("plagiarism.txt"), second = UI.Essay("bees.txt");
                // One dialog answered with the first document's code lets both searches go on, so
                // exactly one prompt is recorded.
                List<string> asked = UI.Answering(() => ScanAndWait(main, first, second), form =>
                {
                    UI.Get<TextBox>(form, "m_Code").Text = CaptchaCode(first.Guid);
                    form.DialogResult = DialogResult.OK;
                });
                Assert.Equal(new[] { "Viper - please enter the code" }, asked);
                Assert.All(Searches(main).Values.Cast<SearchData>(), s => Assert.Equal("Search finished", s.StatusText));
                Assert.All(Searches(main).Values.Cast<SearchData>(), s => Assert.NotEmpty(Found(s)));

                // This time the prompt is cancelled; the client then shows "Search stopped" and
                // every search is stopped.
                asked = UI.Answering(() => ScanAndWait(main, UI.Essay("plagiarism.txt"), UI.Essay("bees.txt")), UI.Close);
                Assert.Equal(new[] { "Viper - please enter the code", "Search stopped" }, asked);
                Assert.All(Searches(main).Values.Cast<SearchData>(), s => Assert.Equal("Search stopped", s.StatusText));
                main.Close();
            }
            finally
            {
                _servers.Search.Captcha = false;
            }
        }

        [Fact]
        public void AfterTheConnectionIsLostTheNextLoginRestoresTheUnfinishedDocuments()
        {
            _servers.Search.DocumentDelay = 1000;
            MainForm main = ShowMainForm("student");
            MasterDocument document = UI.Essay("plagiarism.txt");
            List<string> told = UI.Answering(() =>
            {
                Scan(main, document);
                UI.Pump(() => ((SearchData)Searches(main)[document.Guid]).StatusText == "Searching sources");
                // Stopping the search server drops the client's connection while the search is
                // still running.
                _servers.Search.Stop();
                // Both conditions are needed: the client clears its connection and also ends the
                // interrupted search.
                UI.Pump(() => Globals.RemotingConnection == null && ((SearchData)Searches(main)[document.Guid]).IsFinished);
            }, UI.Close);
            Assert.Contains("Connection lost", told);
            Assert.Equal("Search interrupted: the connection with the server was lost", ((SearchData)Searches(main)[document.Guid]).StatusText);

            _servers.StartSearchServer();
            // Logging in again restores the unfinished document under its original Guid, and its
            // search then runs to the end.
            UI.Call(main, "Login");
            Assert.Equal(document.Guid, Searches(main).Values.Cast<SearchData>().Single().MasterDocument.Guid);
            UI.Pump(() => ((SearchData)Searches(main)[document.Guid]).IsFinished);
            Assert.Equal("Search finished", ((SearchData)Searches(main)[document.Guid]).StatusText);
            main.Close();
        }
    }
}
