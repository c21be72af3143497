/*
 * Hosts LoadBalancerServer through WCF as the IServer service at the address in the lbAddress
 * setting, then sleeps the main thread forever so that the process and the open host stay alive.
 */
using System;
using System.Configuration;
using System.ServiceModel;
using System.Threading;
using Viper;

namespace viperlbcon
{
    /// <summary>
    /// Console host of the load-balancer service.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            string address = ConfigurationManager.AppSettings["lbAddress"];
            ServiceHost host = new ServiceHost(typeof(LoadBalancerServer));
            // The false argument turns reliable sessions off for this TCP binding.
            host.AddServiceEndpoint(typeof(IServer), new NetTcpBinding(SecurityMode.None, false), address);
            host.Open();
            Console.WriteLine("Viper load balancer listening on " + address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
