using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// The settings of a connection.
    /// </summary>
    [DataContract(Namespace = "Ozeki", Name = "OzConf_C")]
    public class OzConf_C
    {
        [DataMember]
        [OzA_Form("ConnectOnStartup", typeof(OzGPC_CheckBox), Label = "Connect on startup")]
        public virtual bool ConnectOnStartup { get; set; }
    }
}
