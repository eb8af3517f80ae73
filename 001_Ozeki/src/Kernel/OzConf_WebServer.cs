using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// The web GUI server's settings.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "Ozeki", Name = "OzConf_WebServer")]
    public class OzConf_WebServer : OzConf
    {
        public const string ConfigurationName = "Webserver config";

        [DataMember]
        public int HttpPort { get; set; } = 9509;

        /// <summary>
        /// The HTTPS certificate; none until one is made.
        /// </summary>
        public OzCertificate Certificate { get; set; }

        public OzConf_WebServer() : base(ConfigurationName)
        {
        }
    }
}
