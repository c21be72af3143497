/*
 * Wraps a WCF NetTcp channel to the load balancer's IServer service. The constructor stores the
 * address, OpenChannel builds the binding, factory and channel, FetchUrl makes the single call,
 * and CloseChannel tears both down. The calls must come in that order, because FetchUrl and
 * CloseChannel use the _service and _cf fields that OpenChannel sets. Each expected failure is
 * rethrown as a BusinessException whose user text quotes the lbUrl app setting. A faulted channel
 * raises a message box only while the client is marked connected.
 */
using System;
using System.Configuration;
using Viper;
using System.ServiceModel.Channels;
using System.Windows.Forms;
using System.ServiceModel;
using System.Xml;

namespace ViperClient
{
    public class LoadBalancerServerClient
    {
        // Use a WCF NetTcp channel for the data stream
        private NetTcpBinding _tcpChannelStack;

        // Service reference
        private Viper.IServer _service;

        // Channel Factory
        private ChannelFactory<Viper.IServer> _cf;

        // The load balancer's endpoint address
        private string _endPointAddress = string.Empty;

        // Bool IsConnected
        private bool _isConnected = false;

        // Bool IsErrorHandled
        private bool _isErrorHandled = false;

        public LoadBalancerServerClient(string endPointAddress)
        {
            _endPointAddress = endPointAddress;
        }

        public void OpenChannel()
        {
            // Security is off, and the second constructor argument disables reliable sessions.
            // Send and receive timeouts of 24 hours let one call or an idle channel run a long
            // time, while opening must succeed within 15 seconds.
            _tcpChannelStack = new NetTcpBinding(SecurityMode.None, false);
            _tcpChannelStack.SendTimeout = new TimeSpan(24, 0, 0);
            _tcpChannelStack.ReceiveTimeout = new TimeSpan(24, 0, 0);

            _tcpChannelStack.OpenTimeout = new TimeSpan(0, 0, 15);
            _tcpChannelStack.MaxConnections = 100;
            _tcpChannelStack.CloseTimeout = new TimeSpan(0, 0, 25);

            // 5242880 bytes is 5 × 1024 × 1024, or 5 MB. In buffered transfer WCF requires
            // MaxBufferSize to equal MaxReceivedMessageSize, so the two are kept the same. Reader
            // quotas are raised to their maxima so large XML payloads are not cut by the default
            // limits.
            _tcpChannelStack.MaxReceivedMessageSize = 5242880;
            _tcpChannelStack.MaxBufferSize = 5242880;
            _tcpChannelStack.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;

            try
            {
                // The factory is kept in _cf so CloseChannel can abort it, while the Faulted
                // handler is attached to the channel itself. EndpointAddress raises
                // UriFormatException for a malformed server string, which the first catch turns
                // into a user message.
                _cf = new ChannelFactory<IServer>(_tcpChannelStack, new EndpointAddress(_endPointAddress));
                _service = _cf.CreateChannel();
                ((IChannel)_service).Faulted += new EventHandler(LoadBalancerServerClient_Faulted);
            }
            catch (Exception ufe) when (ufe is UriFormatException || ufe is ArgumentException)
            {
                string productionUrl = ConfigurationManager.AppSettings["lbUrl"];
                throw new BusinessException("LoadBalancerClient.OpenChannel()." + ufe.GetType().Name, ufe, "The server address appears to be invalid.\n\nPlease ensure the value of the 'Server' textbox is set to: '" + productionUrl + "' and try again.");
            }
            catch (System.Net.Sockets.SocketException se)
            {
                // Mono's channel connects as it is created; elsewhere this fails in FetchUrl as a CommunicationException.
                string productionUrl = ConfigurationManager.AppSettings["lbUrl"];
                throw new BusinessException("LoadBalancerClient.OpenChannel().SocketException", se, "Apologies - Communication cannot be established with the Viper Service.\n\nPlease ensure the value of the 'Server' textbox is set to: '" + productionUrl + "' and try again later.");
            }
        }

        private void LoadBalancerServerClient_Faulted(object sender, EventArgs e)
        {
            // Reports only while _isConnected is set, then clears it, so a second Faulted event on
            // the same client shows no further box.
            if (_isConnected)
            {
                MessageBox.Show("Apologies - Communication with the Viper Service has been interrupted. Please try again later.", "Viper Communication Error");
                _isConnected = false;
                _isErrorHandled = true;
            }
        }

        public void CloseChannel()
        {
            // Close waits up to the 25-second CloseTimeout. If it times out or the channel has
            // faulted, Abort drops the channel at once instead.
            try
            {
                ((IChannel)_service).Close();
            }
            catch (TimeoutException)
            {
                ((IChannel)_service).Abort();
            }
            catch (CommunicationException)
            {
                ((IChannel)_service).Abort();
            }
            // The channel is closed or aborted by now, so the factory has nothing left to flush.
            _cf.Abort();
        }

        /// <summary>
        /// Returns the raw reply string from the service. LoginToBackendServices splits it on ';'
        /// and expects a status in the second field and an ip:port pair in the third.
        /// </summary>
        public string FetchUrl(string username, string password)
        {
            string serviceUrlAndUserStatus = string.Empty;

            // Each failure aborts the channel before rethrowing, because the caller skips
            // CloseChannel once FetchUrl throws. ServerTooBusyException is a
            // CommunicationException, so its catch must stay above the general one to keep its own
            // message.
            try
            {
                serviceUrlAndUserStatus = _service.FetchUrl(username, password);

            }
            catch (ServerTooBusyException stbe)
            {
                ((IChannel)_service).Abort();
                string productionUrl = ConfigurationManager.AppSettings["lbUrl"];
                throw new BusinessException("LoadBalancerServerClient.FetchUrl()", stbe, "Apologies - Communication cannot be established with the Viper Service due to a high level of requests.\n\nPlease ensure the value of the 'Server' textbox is set to: '" + productionUrl + "' and try again later.");
            }
            catch (TimeoutException timedOutException)
            {
                ((IChannel)_service).Abort();
                string productionUrl = ConfigurationManager.AppSettings["lbUrl"];
                throw new BusinessException("LoadBalancerServerClient.FetchUrl()", timedOutException, "Apologies - Communication cannot be established with the Viper Service.\n\nPlease ensure the value of the 'Server' textbox is set to: '" + productionUrl + "' and try again later.");
            }
            catch (CommunicationException communicationException)
            {
                ((IChannel)_service).Abort();
                string productionUrl = ConfigurationManager.AppSettings["lbUrl"];
                throw new BusinessException("LoadBalancerServerClient.FetchUrl()", communicationException, "Apologies - Communication cannot be established with the Viper Service.\n\nPlease ensure the value of the 'Server' textbox is set to: '" + productionUrl + "' and try again later.");
            }

            return serviceUrlAndUserStatus;
        }
    }
}
