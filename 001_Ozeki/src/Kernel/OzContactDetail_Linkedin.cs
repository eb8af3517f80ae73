using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// A contact's LinkedIn account.
    /// </summary>
    [OzA_NiceTypeName("LinkedIn")]
    [DataContract(Namespace = "Ozeki", Name = "OzContactDetail_Linkedin")]
    public class OzContactDetail_Linkedin : OzContactDetail
    {
    }
}
