using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// A browser callback message: what the GUI page sends back to the program, JSON-encoded.
    /// </summary>
    [DataContract(Namespace = "Ozeki", Name = "OzBCM")]
    public class OzBCM
    {
        [DataMember]
        public string Command { get; set; }

        /// <summary>
        /// The decoded message, or null when the text is not one.
        /// </summary>
        public static object Decode(string encoded)
        {
            try
            {
                return OzSerialize.Deserialize<OzBCM>(encoded);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
