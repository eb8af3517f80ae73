using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// A named configuration that the config manager keeps and saves.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "Ozeki", Name = "OzConf")]
    public class OzConf
    {
        [DataMember]
        public string Name { get; set; }

        public OzConf(string name)
        {
            Name = name;
        }

        protected virtual string GetCaption()
        {
            return Name;
        }

        public override string ToString()
        {
            return GetCaption();
        }
    }
}
