using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// An address book's entry for a contact, under the contact's name.
    /// </summary>
    [DataContract(Namespace = "Ozeki", Name = "OzContactDialer")]
    public class OzContactDialer : OzManagedItemWithName
    {
        [DataMember]
        public OzContact Contact { get; private set; }

        public OzContactDialer(OzContact contact)
        {
            Contact = contact;
            Name = contact.Name;
        }
    }
}
