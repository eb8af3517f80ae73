using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// The settings of one protocol level.
    /// </summary>
    [DataContract(Namespace = "Ozeki", Name = "OzConf_P")]
    public class OzConf_P
    {
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Whether the level logs what it sends and receives.
        /// </summary>
        [DataMember]
        public virtual bool CanLogCommunication { get; set; }

        public OzConf_P()
        {
            Name = GetType().Name;
        }
    }
}
