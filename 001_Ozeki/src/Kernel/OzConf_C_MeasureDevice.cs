using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// The settings of a measuring device's connection.
    /// </summary>
    [DataContract(Namespace = "Ozeki", Name = "OzConf_C_MeasureDevice")]
    public class OzConf_C_MeasureDevice : OzConf_C_Chat
    {
    }
}
