// Stand-in for Microsoft SQL Server: see TdsServer.cs.
using System;
using System.IO;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        /// <summary>
        /// SqlServer.exe [port] [data file]: listens on 127.0.0.1 (port 14330 and viper.xml beside the
        /// program when not given) until it is stopped.
        /// </summary>
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 14330;
            string dataFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "viper.xml");
            new TdsServer(port, dataFile).Start();
            Console.WriteLine("SQL Server stand-in on 127.0.0.1:" + port + ", data in " + dataFile);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
