using System;
using System.Runtime.Serialization;

namespace Ozeki.Droid
{
    /// <summary>
    /// What the kernel service shows in its notification and sends to its clients: the GUI's
    /// address and the admin's login.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "Ozeki", Name = "OzConf_AndroidService")]
    public class OzConf_AndroidService
    {
        [DataMember]
        public string URL { get; set; }

        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public string DefaultPassword { get; set; }

        public OzConf_AndroidService(string url, string userName, string defaultPassword)
        {
            URL = url;
            UserName = userName;
            DefaultPassword = defaultPassword;
        }
    }
}
