using System;
using System.Configuration;
using System.Diagnostics;

namespace Viper
{
    /// <summary>
    /// A singleton Event Log logger class.
    /// </summary>
    public class EventLogger
    {
        private EventLog _log = null;

        private EventLogger()
        {
            // Creating an event source usually needs administrative rights; the "log" setting
            // supplies both the source and the log name.
            if (!EventLog.SourceExists(ConfigurationManager.AppSettings["log"]))
            {
                EventLog.CreateEventSource(ConfigurationManager.AppSettings["log"], ConfigurationManager.AppSettings["log"]);
            }
            _log = new EventLog();
            _log.Source = ConfigurationManager.AppSettings["log"];
        }

        public void WriteEntry(String message, System.Diagnostics.EventLogEntryType type)
        {
            _log.WriteEntry(message, type);
        }

        static EventLogger _instance = null;
        static object _lock = new object();

        public static EventLogger _Instance
        {
            get
            {
                // Lazy creation is locked, so that threads logging their first error together
                // create the event source once.
                lock (_lock)
                {
                    if (_instance == null)
                    {
                        _instance = new EventLogger();
                    }
                }
                return _instance;
            }
        }


    }
}
