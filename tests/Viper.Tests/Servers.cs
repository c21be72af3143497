using System;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.ServiceModel;
using SqlServerStandIn;
using ViperServerStandIn;
using Xunit;

namespace Viper.Tests
{
    /// <summary>
    /// Runs the SQL Server stand-in on a copy of its sample data, hosts the load-balancer service and
    /// runs the search-server stand-in, all on test ports, with viperlbcon's config in the current
    /// directory pointing at them.
    /// </summary>
    public class ServersFixture : IDisposable
    {
        public const string LbAddress = "net.tcp://127.0.0.1:18523/Viper";
        /// <summary>
        /// The field is static, so every instance in the process shares one folder. The "N" format
        /// drops the dashes from the GUID.
        /// </summary>
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "ViperTests" + Guid.NewGuid().ToString("N"));
        public readonly string DataFile = Path.Combine(Folder, "viper.xml");
        public TdsServer Database;
        public SearchServer Search;
        private ServiceHost _host;

        public ServersFixture()
        {
            Directory.CreateDirectory(Folder);
            // The "local:" prefix makes Mono write event log entries as files under the folder.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(Folder, "eventlog"));
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            File.WriteAllText(DataFile, File.ReadAllText(Path.Combine(bin, "viper.xml")).Replace(":1500", ":1600"));
            File.Copy(Path.Combine(bin, "viperlbcon.exe"), Path.Combine(Folder, "viperlbcon.exe"));
            // The test's own config becomes viperlbcon's config, so a viperlbcon started from the
            // folder reads the test settings.
            File.Copy(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, Path.Combine(Folder, "viperlbcon.exe.config"));
            // This changes the directory for the whole process, which is how relative paths reach
            // the copied files.
            Environment.CurrentDirectory = Folder;
            StartDatabase();
            _host = new ServiceHost(typeof(LoadBalancerServer));
            _host.AddServiceEndpoint(typeof(IServer), new NetTcpBinding(SecurityMode.None, false), LbAddress);
            // The endpoint has no transport security, so clients need a matching NetTcpBinding
            // with SecurityMode.None.
            _host.Open();
            StartSearchServer();
        }

        public void StartSearchServer()
        {
            Search = new SearchServer
            {
                Ports = new[] { 16001, 16002, 16003 },
                MinimumVersion = 100,
                AccountsFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "accounts.xml"),
                CorpusFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "corpus"),
                DataFolder = Path.Combine(Folder, "data"),
                RunWords = 3,
                AdjustedRunWords = 8,
                DocumentDelay = 10
            };
            Search.Start();
        }

        public void StartDatabase()
        {
            // Pools are cleared first so no pooled connection to an earlier database instance gets
            // reused.
            SqlConnection.ClearAllPools();
            Database = new TdsServer(14331, DataFile);
            Database.Start();
            cADO._Instance.Clear();
        }

        public void StopDatabase()
        {
            Database.Stop();
            // Clearing pools after stopping stops later connections from being taken from sockets
            // to the stopped server.
            SqlConnection.ClearAllPools();
        }

        public void Dispose()
        {
            // Abort shuts the host at once instead of waiting for open sessions, as Close would.
            _host.Abort();
            Database.Stop();
            Search.Stop();
        }
    }

    /// <summary>
    /// Test classes marked with Collection("Servers") share one ServersFixture, which is built once
    /// and disposed after they all finish.
    /// </summary>
    [CollectionDefinition("Servers")]
    public class ServersCollection : ICollectionFixture<ServersFixture> { }
}
