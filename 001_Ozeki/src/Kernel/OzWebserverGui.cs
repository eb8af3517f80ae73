namespace Ozeki
{
    /// <summary>
    /// The web GUI server's address. The GUI pages are served outside this back end.
    /// </summary>
    public class OzWebserverGui
    {
        static OzWebserverGui _instance;
        static readonly object _sync = new object();

        public static OzWebserverGui Instance
        {
            get
            {
                lock (_sync)
                    return _instance ?? (_instance = new OzWebserverGui());
            }
        }

        public OzConf_WebServer Conf_WebServer { get; }

        OzWebserverGui()
        {
            bool saved;
            Conf_WebServer = OzConfigManager.Instance.Select<OzConf_WebServer>(OzConf_WebServer.ConfigurationName, out saved);
        }

        /// <summary>
        /// The GUI's address as other machines on the network reach it.
        /// </summary>
        public string GetBrowserRemoteURL()
        {
            return $"http://{OzNetworkInfo.Instance.PlatformSpecificDefaultIP()}:{Conf_WebServer.HttpPort}";
        }
    }
}
