using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// A contact's Facebook account.
    /// </summary>
    [OzA_NiceTypeName("Facebook")]
    [DataContract(Namespace = "Ozeki", Name = "OzContactDetail_Facebook")]
    public class OzContactDetail_Facebook : OzContactDetail
    {
    }
}
