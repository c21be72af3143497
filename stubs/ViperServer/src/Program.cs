// Stand-in for the Viper search server: see SearchServer.cs.
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;

namespace ViperServerStandIn
{
    /// <summary>
    /// Builds a SearchServer from the application's config settings, starts its loopback listeners,
    /// prints the ports and sleeps forever, since its accept threads are background threads.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Listens on 127.0.0.1 at each of the ports its settings list, until it is stopped.
        /// </summary>
        public static void Main(string[] args)
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            SearchServer server = new SearchServer
            {
                Ports = ConfigurationManager.AppSettings["ports"].Split(',').Select(int.Parse).ToArray(),
                MinimumVersion = int.Parse(ConfigurationManager.AppSettings["minimumVersion"]),
                AccountsFile = Path.Combine(folder, ConfigurationManager.AppSettings["accountsFile"]),
                CorpusFolder = Path.Combine(folder, ConfigurationManager.AppSettings["corpusFolder"]),
                DataFolder = Path.Combine(folder, ConfigurationManager.AppSettings["dataFolder"]),
                RunWords = int.Parse(ConfigurationManager.AppSettings["runWords"]),
                AdjustedRunWords = int.Parse(ConfigurationManager.AppSettings["adjustedRunWords"]),
                Captcha = bool.Parse(ConfigurationManager.AppSettings["captcha"]),
                CaptchaMinutes = int.Parse(ConfigurationManager.AppSettings["captchaMinutes"]),
                DocumentDelay = int.Parse(ConfigurationManager.AppSettings["documentDelay"])
            };
            server.Start();
            Console.WriteLine("Search server stand-in on 127.0.0.1, ports " + string.Join(", ", server.Ports));
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
