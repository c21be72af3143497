using System;
using System.Configuration;
using System.Data;

namespace Viper
{
    /// <summary>
    /// The load-balancer service: checks the account and hands out the search server to use.
    /// </summary>
    public class LoadBalancerServer : IServer
    {
        // One LoadBalancer serves all sessions.
        private static LoadBalancer _loadBalancer = null;
        private static object _lock = new object();

        /// <summary>
        /// Returns "accountId;status;url"; the url is "none" when no server is handed out.
        /// </summary>
        public string FetchUrl(string username, string password)
        {
            // Only the creation is locked: cADO gives each thread its own connection, and
            // LoadBalancer locks its own lists.
            lock (_lock)
            {
                if (_loadBalancer == null)
                {
                    _loadBalancer = new LoadBalancer();
                }
            }
            String conStr = ConfigurationManager.ConnectionStrings["conStr"].ConnectionString;
            int accountId = 0;
            try
            {
                cADO._Instance.SetParameter("@username", SqlDbType.VarChar, username);
                cADO._Instance.SetParameter("@password", SqlDbType.VarChar, password);
                accountId = cADO._Instance.GetIntValue("sel_accountId", conStr);
            }
            catch (Exception ex)
            {
                return accountId + ";dberror_accountid;none";
            }
            if (accountId == 0)
            {
                return accountId + ";notfound;none";
            }

            String status;
            try
            {
                cADO._Instance.SetParameter("@accountId", SqlDbType.Int, accountId);
                status = cADO._Instance.GetIntValue("sel_accountValidity", conStr) == 1 ? "valid" : "invalid";
            }
            catch (Exception ex)
            {
                return accountId + ";dberror_accountvalidity;none";
            }
            return accountId + ";" + status + ";" + _loadBalancer.GetNextUrl(accountId);
        }
    }
}
