/*
 * Data-contract enum, so Unknown, Audio and Video serialize by member name under the Ozeki.Media
 * namespace.
 */
using System.Runtime.Serialization;

namespace Ozeki.Media
{
  [DataContract(Name = "CodecMediaType", Namespace = "Ozeki.Media")]
  public enum CodecMediaType
  {
    [EnumMember] Unknown,
    [EnumMember] Audio,
    [EnumMember] Video,
  }
}
