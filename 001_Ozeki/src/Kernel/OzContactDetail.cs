using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// One piece of a contact's data (a number, an address, a group ...): its value, and a comment
    /// such as the kind of number.
    /// </summary>
    [DataContract(Namespace = "Ozeki", Name = "OzContactDetail")]
    public class OzContactDetail : OzManagedItemWithName
    {
        [DataMember]
        public string DataValue { get; set; }

        [DataMember]
        public string Comment { get; set; }
    }
}
