using System;
using System.Data;
using System.IO;
using System.Linq;
using System.ServiceModel;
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
            int logged = File.ReadAllText(_servers.DataFile).Split(new[] { "<LoadBalancerLog>" }, StringSplitOptions.None).Length - 1;

            string[] handedOut = { balancer.GetNextUrl(1), balancer.GetNextUrl(2), balancer.GetNextUrl(3), balancer.GetNextUrl(1), balancer.GetNextUrl(1) };

            Assert.Equal(new[] { "127.0.0.1:15001", "127.0.0.1:15002", "127.0.0.1:15003", "127.0.0.1:15003", "127.0.0.1:15001" }, handedOut);
            DataRow[] rows = LogRows().Skip(logged).ToArray();
            Assert.Equal(new[] { "1", "2", "0", "3", "1" }, rows.Select(r => (string)r["urlId"]));
            Assert.Equal(handedOut, rows.Select(r => (string)r["url"]));
            Assert.Equal(new[] { "1", "2", "3", "1", "1" }, rows.Select(r => (string)r["accountId"]));
            Assert.Equal(new[] { "0", "0", "1", "0", "0" }, rows.Select(r => (string)r["urlType"]));
        }

        [Fact]
        public void FetchUrlAnswersTheAccountStatusOverNetTcp()
        {
            Assert.Matches(@"^1;valid;127\.0\.0\.1:1500[123]$", FetchUrl("student", "student"));
            Assert.Matches(@"^2;invalid;127\.0\.0\.1:1500[123]$", FetchUrl("expired", "expired"));
            Assert.Equal("3;valid;127.0.0.1:15003", FetchUrl("plus", "plus"));
            Assert.Equal("0;notfound;none", FetchUrl("student", "wrong"));
        }

        [Fact]
        public void WithTheDatabaseStoppedFetchUrlAndTheLoadReportErrors()
        {
            FetchUrl("student", "student");
            _servers.StopDatabase();
            try
            {
                Assert.Equal("0;dberror_accountid;none", FetchUrl("student", "student"));
                new LoadBalancer();
                string[] entries = Directory.GetFiles(Path.Combine(ServersFixture.Folder, "eventlog"), "*", SearchOption.AllDirectories);
                Assert.Contains(entries, f => File.ReadAllText(f).Contains("Error loading data from database."));
            }
            finally
            {
                _servers.StartDatabase();
            }
        }
    }
}
