using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// A contact's Twitter account.
    /// </summary>
    [OzA_NiceTypeName("Twitter")]
    [DataContract(Namespace = "Ozeki", Name = "OzContactDetail_Twitter")]
    public class OzContactDetail_Twitter : OzContactDetail
    {
    }
}
