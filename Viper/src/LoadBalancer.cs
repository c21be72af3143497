using System.Collections.Generic;
using System.Configuration;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Threading;
using System.Collections.Concurrent;
using System.Timers;
using System.ServiceModel;



namespace Viper
{
    /// <summary>
    /// Basic Load Balancer class that contains collection of ServerUrls.
    /// </summary>
    public class LoadBalancer
    {
        private List<ServerUrl> _urls = null;
        private Dictionary<int, string> _accountServerMappings = null;
        private int _nextIndex = 0;
        private System.Timers.Timer _timer = null; 

        public LoadBalancer()
        {
            _urls = new List<ServerUrl>();
            _accountServerMappings = new Dictionary<int, string>();
            LoadUrls();
            // The refresh interval is the "refreshTime" setting, in milliseconds, and reloads
            // repeat on that interval.
            _timer = new System.Timers.Timer(Convert.ToInt32(ConfigurationManager.AppSettings["refreshTime"]));
            _timer.Elapsed += new ElapsedEventHandler(_timer_Elapsed);
            _timer.Enabled = true;
            _timer.Start();           
        }

        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            LoadUrls();
        }

        private void LoadUrls()
        {
            // The message and the sleep disagree; the actual delay is five seconds, taken on every
            // load, including the first one in the constructor.
            Console.WriteLine("refreshing in 3 seconds...");
            Thread.Sleep(5000);
            // This clear runs before the guarded clear further down, under the same lock.
            lock (_accountServerMappings) _accountServerMappings.Clear();
            try
            {
                // The database connection string is read from viperlbcon.exe.config in the current
                // directory, not from this process's own configuration.
                Configuration appConfDB = ConfigurationManager.OpenExeConfiguration(Environment.CurrentDirectory +
                                                                                  "\\viperlbcon.exe");
                String dbCon = appConfDB.ConnectionStrings.ConnectionStrings["conStr"].ConnectionString;
                SqlDataReader reader = null;

                try
                {
                    // _urls stays locked while it is refilled, so GetNextUrl never sees a list
                    // that is only partly loaded; a failed load leaves it empty or partial.
                    Monitor.Enter(_urls);
                    _urls.Clear();
                    reader = cADO._Instance.ExecReader("sel_urls", dbCon);
                    while (reader.Read())
                    {
                        _urls.Add(new ServerUrl(reader.GetInt32(0), reader.GetString(1)));
                    }
                    cADO._Instance.Clear(reader);
                    Monitor.Exit(_urls);

                    Monitor.Enter(_accountServerMappings);
                    _accountServerMappings.Clear();
                    reader = cADO._Instance.ExecReader("sel_accountServers", dbCon);
                    while (reader.Read())
                    {
                        // Add throws on a duplicate account id, which abandons the rest of the
                        // load and lands in the catch below.
                        _accountServerMappings.Add(reader.GetInt32(0), reader.GetString(1));
                    }
                    cADO._Instance.Clear(reader);
                    Monitor.Exit(_accountServerMappings);

                }
                catch (Exception e)
                {
                    // Closes the reader the failed step left open and releases whichever lock it
                    // was holding so that GetNextUrl cannot block forever.
                    cADO._Instance.Clear(reader);
                    if (Monitor.IsEntered(_urls))
                    {
                        Monitor.Exit(_urls);
                    }
                    if (Monitor.IsEntered(_accountServerMappings))
                    {
                        Monitor.Exit(_accountServerMappings);
                    }
                    EventLogger._Instance.WriteEntry("Error loading data from database.",
                                                       System.Diagnostics.EventLogEntryType.Error);
                }
            }
            catch (Exception e)
            {
                EventLogger._Instance.WriteEntry("Error reading configuration file.",
                                                   System.Diagnostics.EventLogEntryType.Error);
            }
        }

        public string GetNextUrl(int accountId)
        {


            String retVal = String.Empty;
            bool hardWired;
            // Accounts with a fixed server in the mapping take that server and never move the
            // rotation. The mapping is read under its lock, as a reload clears and refills it.
            lock (_accountServerMappings)
            {
                hardWired = _accountServerMappings.TryGetValue(accountId, out retVal);
            }
            if (hardWired)
            {
                    try
                    {
                        // Fixed assignments are logged with url id 0 and type HARDWIRED.
                        cADO._Instance.SetParameter("@urlId", SqlDbType.Int, 0);
                        cADO._Instance.SetParameter("@url", SqlDbType.VarChar, retVal);
                        cADO._Instance.SetParameter("@accountId", SqlDbType.Int, accountId);
                        cADO._Instance.SetParameter("@timeOfActivity", SqlDbType.DateTime, DateTime.Now);
                        cADO._Instance.SetParameter("@urlType", SqlDbType.Int, (int) UrlType.HARDWIRED);

                        cADO._Instance.ExecProc("ins_LoadBalancerLog", ConfigurationManager.ConnectionStrings["conStr"].ConnectionString);
                    }
                    catch (Exception ex)
                    {
                        EventLogger._Instance.WriteEntry("Error inserting load balancer logging info for hard-wired url. AccountId: " + accountId + " Url: " + retVal,
                                                                  System.Diagnostics.EventLogEntryType.Error);
                    }
                }
            else
            {
                                lock (_urls)
                {
                // The index is copied before it advances so the log records the server that was
                // actually handed out; it is taken round the list, which a reload may have shortened.
                int i = _nextIndex % _urls.Count;
                retVal = _urls[i]._Url;
                // Moves the index round the list; with 3 servers the index runs 0, 1, 2, 0. An
                // empty list (no server loaded) makes the modulo above throw, and the lock is released.
                _nextIndex = (i+1) % _urls.Count;
                try
                {
                    cADO._Instance.SetParameter("@urlId", SqlDbType.Int, _urls[i]._UrlId);
                    cADO._Instance.SetParameter("@url", SqlDbType.VarChar, retVal);
                    cADO._Instance.SetParameter("@accountId", SqlDbType.Int, accountId);
                    cADO._Instance.SetParameter("@timeOfActivity", SqlDbType.DateTime, DateTime.Now);
                    cADO._Instance.SetParameter("@urlType", SqlDbType.Int, (int)UrlType.NORMAL);
                    cADO._Instance.ExecProc("ins_LoadBalancerLog", ConfigurationManager.ConnectionStrings["conStr"].ConnectionString);
                }
                catch (Exception ex)
                {
                    EventLogger._Instance.WriteEntry("Error inserting load balancer logging info for normal (cycled) url. AccountId: " + accountId + " UrlId: " + _urls[i]._UrlId,
                                                  System.Diagnostics.EventLogEntryType.Error);
                }
                }
            }

            
            return retVal;
        }
    }




    /// <summary>
    /// Represents a single entity on the web that handles processing model runs.
    /// </summary>
    public class ServerUrl
    {
        private int _urlId = 0;
        private String _url = String.Empty;

        public ServerUrl(int id, String url)
        {
            _urlId = id;
            _url = url;
        }

        public int _UrlId { get { return _urlId; } set { _urlId = value; } }

        public String _Url { get { return _url; } set { _url = value; } }

    }
}
