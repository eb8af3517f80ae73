using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// A contact's Skype name.
    /// </summary>
    [OzA_NiceTypeName("Skype name")]
    [DataContract(Namespace = "Ozeki", Name = "OzContactDetail_SkypeName")]
    public class OzContactDetail_SkypeName : OzContactDetail
    {
    }
}
