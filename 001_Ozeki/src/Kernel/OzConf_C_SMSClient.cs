using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// The settings of an SMS connection: its own telephone number and how it is described.
    /// </summary>
    [DataContract(Namespace = "Ozeki", Name = "OzConf_C_SMSClient")]
    public abstract class OzConf_C_SMSClient : OzConf_C
    {
        public abstract string Description { get; }

        public abstract string TelephoneNumber { get; set; }

        /// <summary>
        /// Whether the telephone number may be overridden.
        /// </summary>
        public abstract bool Overridable { get; }
    }
}
