using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// A managed item that the user sees under a name.
    /// </summary>
    [DataContract(Namespace = "Ozeki", Name = "OzManagedItemWithName")]
    public class OzManagedItemWithName : OzManagedItem
    {
        [DataMember]
        public string Name { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
