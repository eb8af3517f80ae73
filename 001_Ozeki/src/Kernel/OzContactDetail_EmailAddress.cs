using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// A contact's e-mail address.
    /// </summary>
    [OzA_NiceTypeName("E-mail address")]
    [DataContract(Namespace = "Ozeki", Name = "OzContactDetail_EmailAddress")]
    public class OzContactDetail_EmailAddress : OzContactDetail
    {
    }
}
