using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// A person of an address book: name, main e-mail address and phone number, group, picture
    /// (a path under the data folder) and further details.
    /// </summary>
    [DataContract(Namespace = "Ozeki", Name = "OzContact")]
    public class OzContact : OzManagedItemWithName
    {
        [DataMember]
        List<OzContactDetail> _details = new List<OzContactDetail>();

        [DataMember]
        public string Email { get; set; }

        [DataMember]
        public string PhoneNumber { get; set; }

        [DataMember]
        public string Group { get; set; }

        [DataMember]
        public string PicturePath { get; set; }

        public void Add(OzContactDetail detail)
        {
            lock (_details)
                _details.Add(detail);
        }

        public OzItemSelector<OzContactDetail> Select()
        {
            lock (_details)
                return new OzItemSelector<OzContactDetail>(_details);
        }

        public List<OzManagedItem> GetItems()
        {
            lock (_details)
                return _details.Cast<OzManagedItem>().ToList();
        }
    }
}
