using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// A note about a contact.
    /// </summary>
    [OzA_NiceTypeName("Description")]
    [DataContract(Namespace = "Ozeki", Name = "OzContactDetail_Description")]
    public class OzContactDetail_Description : OzContactDetail
    {
    }
}
