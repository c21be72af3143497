/*
 * Tests the load balancer directly through LoadBalancer and over net.tcp through FetchUrl, against
 * the servers and database that ServersFixture starts and shares with ClientTests. The database's
 * contents live in an XML data file, which LogRows reads back to check the rows each hand-out
 * writes. The cADO tests run stored procedures on the shared instance, whose parameters are set
 * before each call. The database-failure test stops the database and then restores the data file
 * and restarts the database in finally.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace Viper.Tests
{
    [Collection("Servers")]
    public class LoadBalancerTests
    {
        private readonly ServersFixture _servers;

        public LoadBalancerTests(ServersFixture servers)
        {
            _servers = servers;
        }

        private static string FetchUrl(string username, string password)
        {
            // A new factory is made for each call and aborted afterwards, so no channel stays open
            // between calls.
            ChannelFactory<IServer> factory = new ChannelFactory<IServer>(new NetTcpBinding(SecurityMode.None, false), ServersFixture.LbAddress);
            try
            {
                return factory.CreateChannel().FetchUrl(username, password);
            }
            finally
            {
                factory.Abort();
            }
        }

        private DataRow[] LogRows()
        {
            DataSet data = new DataSet();
            data.ReadXml(_servers.DataFile);
            return data.Tables["LoadBalancerLog"].Select();
        }

        [Fact]
        public void GetNextUrlRotatesAndKeepsHardWiredServersAndLogsEachHandOut()
        {
            LoadBalancer balancer = new LoadBalancer();
            // Counts the log entries already present, so that only the rows added by this test are
            // compared.
            int logged = File.ReadAllText(_servers.DataFile).Split(new[] { "<LoadBalancerLog>" }, StringSplitOptions.None).Length - 1;

            string[] handedOut = { balancer.GetNextUrl(1), balancer.GetNextUrl(2), balancer.GetNextUrl(3), balancer.GetNextUrl(1), balancer.GetNextUrl(1) };

            // Accounts 1 and 2 take turns through the rotation, while account 3 always gets the
            // third server without moving the rotation on. The fourth hand-out therefore goes to
            // the third server, and the fifth wraps back to the first.
            Assert.Equal(new[] { "127.0.0.1:16001", "127.0.0.1:16002", "127.0.0.1:16003", "127.0.0.1:16003", "127.0.0.1:16001" }, handedOut);
            DataRow[] rows = LogRows().Skip(logged).ToArray();
            // The fixed hand-out to account 3 is logged with urlId 0 and urlType 1; the rotated
            // hand-outs are logged with their server's id and type 0.
            Assert.Equal(new[] { "1", "2", "0", "3", "1" }, rows.Select(r => (string)r["urlId"]));
            Assert.Equal(handedOut, rows.Select(r => (string)r["url"]));
            Assert.Equal(new[] { "1", "2", "3", "1", "1" }, rows.Select(r => (string)r["accountId"]));
            Assert.Equal(new[] { "0", "0", "1", "0", "0" }, rows.Select(r => (string)r["urlType"]));
        }

        [Fact]
        public void FetchUrlAnswersTheAccountStatusOverNetTcp()
        {
            Assert.Matches(@"^1;valid;127\.0\.0\.1:1600[123]$", FetchUrl("student", "student"));
            Assert.Matches(@"^2;invalid;127\.0\.0\.1:1600[123]$", FetchUrl("expired", "expired"));
            Assert.Equal("3;valid;127.0.0.1:16003", FetchUrl("plus", "plus"));
            // A wrong password gives account 0, status "notfound" and no server.
            Assert.Equal("0;notfound;none", FetchUrl("student", "wrong"));
        }

        [Fact]
        public void CadoRunsStoredProceduresAndReportsAnUnknownOne()
        {
            string conStr = System.Configuration.ConfigurationManager.ConnectionStrings["conStr"].ConnectionString;
            cADO._Instance.SetParameter("@urlId", SqlDbType.Int, 2);
            cADO._Instance.SetParameter("@url", SqlDbType.VarChar, "127.0.0.1:16002");
            cADO._Instance.SetParameter("@accountId", SqlDbType.Int, 9);
            cADO._Instance.SetParameter("@timeOfActivity", SqlDbType.DateTime, new DateTime(2026, 1, 2, 3, 4, 5));
            cADO._Instance.SetParameter("@urlType", SqlDbType.Int, 0);
            // Each call gets its full parameter set again just before it runs, which is also why
            // the username is set again after the failing call below.
            Assert.Equal(new[] { 1, 0 }, cADO._Instance.ExecProc("ins_LoadBalancerLog", conStr));
            // The DateTime is stored without a time zone.
            Assert.Equal("2026-01-02T03:04:05", LogRows().Last()["timeOfActivity"]);

            DataTable urls = cADO._Instance.GetDataTable("sel_urls", "Urls", conStr);
            Assert.Equal(new[] { "127.0.0.1:16001", "127.0.0.1:16002", "127.0.0.1:16003" }, urls.Select().Select(r => (string)r["url"]));

            cADO._Instance.SetParameter("@username", SqlDbType.VarChar, "plus");
            Assert.Throws<System.Data.SqlClient.SqlException>(() => cADO._Instance.GetIntValue("sel_unknown", conStr));
            cADO._Instance.SetParameter("@username", SqlDbType.VarChar, "plus");
            cADO._Instance.SetParameter("@password", SqlDbType.NVarChar, "plus");
            Assert.Equal(3, cADO._Instance.GetIntValue("sel_accountId", conStr));

            // Two threads at once, as the reload timer and a request are, each get their own answers.
            Func<string, int[]> accountIds = user => Enumerable.Range(0, 30).Select(i =>
            {
                cADO._Instance.SetParameter("@username", SqlDbType.VarChar, user);
                cADO._Instance.SetParameter("@password", SqlDbType.VarChar, user);
                return cADO._Instance.GetIntValue("sel_accountId", conStr);
            }).ToArray();
            // The plus lookups run on another thread while this thread runs the student lookups;
            // each side must get only its own account id, 3 or 1, all 30 times.
            Task<int[]> plus = Task.Run(() => accountIds("plus"));
            Assert.Equal(Enumerable.Repeat(1, 30), accountIds("student"));
            Assert.Equal(Enumerable.Repeat(3, 30), plus.Result);
        }

        [Fact]
        public void WithTheDatabaseStoppedFetchUrlAndTheLoadReportErrorsAndAReloadWithFewerServersGoesOn()
        {
            // A FetchUrl and two hand-outs before the database stops show that the working state
            // is in place before the failure.
            FetchUrl("student", "student");
            LoadBalancer balancer = new LoadBalancer();
            balancer.GetNextUrl(1);
            balancer.GetNextUrl(1);
            string data = File.ReadAllText(_servers.DataFile);
            _servers.StopDatabase();
            try
            {
                // Without a database the balancer still answers, with account 0 and a
                // "dberror_accountid" status.
                Assert.Equal("0;dberror_accountid;none", FetchUrl("student", "student"));
                UI.Call(balancer, "LoadUrls");
                // A failed reload is written to the event log folder, which the test searches
                // across all subfolders for the message.
                string[] entries = Directory.GetFiles(Path.Combine(ServersFixture.Folder, "eventlog"), "*", SearchOption.AllDirectories);
                Assert.Contains(entries, f => File.ReadAllText(f).Contains("Error loading data from database."));
                Assert.ThrowsAny<Exception>(() => balancer.GetNextUrl(1));

                // The failed hand-out left the list unlocked for the timer's reload, which finds one server.
                File.WriteAllText(_servers.DataFile, Regex.Replace(data, @"<Urls>\s*<urlId>[23]</urlId>.*?</Urls>", "", RegexOptions.Singleline));
                _servers.StartDatabase();
                // The reload runs on another thread with a 20-second limit, so a reload that never
                // finishes fails the test rather than hanging it.
                Assert.True(Task.Run(() => UI.Call(balancer, "LoadUrls")).Wait(20000));
                Assert.Equal("127.0.0.1:16001", balancer.GetNextUrl(1));
            }
            finally
            {
                // The database is stopped before the saved data is written back, then started
                // again on the restored file.
                _servers.StopDatabase();
                File.WriteAllText(_servers.DataFile, data);
                _servers.StartDatabase();
            }
        }
    }
}
