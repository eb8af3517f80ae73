using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Another piece of a contact's data.
    /// </summary>
    [OzA_NiceTypeName("Other")]
    [DataContract(Namespace = "Ozeki", Name = "OzContactDetail_Other")]
    public class OzContactDetail_Other : OzContactDetail
    {
    }
}
