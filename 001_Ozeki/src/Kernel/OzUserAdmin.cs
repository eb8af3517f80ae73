using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// The GUI's administrator. Only the MD5 hash of the password is kept, in the saved
    /// configuration "Admin user".
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "Ozeki", Name = "OzUserAdmin")]
    public class OzUserAdmin : OzConf
    {
        public const string ConfigurationName = "Admin user";

        public static OzUserAdmin Instance
        {
            get
            {
                bool saved;
                return OzConfigManager.Instance.Select<OzUserAdmin>(ConfigurationName, out saved);
            }
        }

        [DataMember]
        public string UserName { get; set; } = "admin";

        public new string Name
        {
            get { return UserName; }
        }

        /// <summary>
        /// The MD5 hash of the password, as the login form compares it.
        /// </summary>
        [DataMember]
        public string PasswordOnForm { get; set; }

        public OzUserAdmin() : base(ConfigurationName)
        {
        }

        public static void UpdateAdminPassword(string password)
        {
            var admin = Instance;
            admin.PasswordOnForm = password.md5();
            OzConfigManager.Instance.Save(admin);
        }
    }
}
