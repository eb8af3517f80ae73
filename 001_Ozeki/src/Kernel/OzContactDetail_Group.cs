using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// A contact's group.
    /// </summary>
    [OzA_NiceTypeName("Group")]
    [DataContract(Namespace = "Ozeki", Name = "OzContactDetail_Group")]
    public class OzContactDetail_Group : OzContactDetail
    {
    }
}
