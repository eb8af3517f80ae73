using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// A contact's phone number.
    /// </summary>
    [OzA_NiceTypeName("Phone number")]
    [DataContract(Namespace = "Ozeki", Name = "OzContactDetail_PhoneNumber")]
    public class OzContactDetail_PhoneNumber : OzContactDetail
    {
    }
}
