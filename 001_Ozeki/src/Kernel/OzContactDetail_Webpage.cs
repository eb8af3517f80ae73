using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// A contact's web page.
    /// </summary>
    [OzA_NiceTypeName("Web page")]
    [DataContract(Namespace = "Ozeki", Name = "OzContactDetail_Webpage")]
    public class OzContactDetail_Webpage : OzContactDetail
    {
    }
}
