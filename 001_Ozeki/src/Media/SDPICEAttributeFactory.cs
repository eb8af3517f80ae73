/*
 * Builds the ICE-related attributes for SDPAttributeFactory.CreateSDPAttribute, with one method
 * per attribute name. Values are stored as given, without parsing, so none of these methods
 * rejects its input.
 */
namespace Ozeki.Media
{
    public class SDPICEAttributeFactory
    {
        public static CandidateAttribute CreateCandidate(string val)
        {
            return new CandidateAttribute(val);
        }

        public static RemoteCandidatesAttribute CreateRemoteCandidates(string val)
        {
            return new RemoteCandidatesAttribute(val);
        }

        public static SDPAttribute CreateIceLite()
        {
            // ice-lite and ice-mismatch are flags with a null value, so they print as
            // "a=ice-lite\r\n".
            return new SDPAttribute(SDPAttributeType.IceLite, "ice-lite");
        }

        public static SDPAttribute CreateIceMismatch()
        {
            return new SDPAttribute(SDPAttributeType.IceMismatch, "ice-mismatch");
        }

        public static SDPAttribute CreateIcePwd(string val)
        {
            return new SDPAttribute(SDPAttributeType.IcePwd, "ice-pwd", val);
        }

        public static SDPAttribute CreateIceUfrag(string val)
        {
            return new SDPAttribute(SDPAttributeType.IceUfrag, "ice-ufrag", val);
        }

        public static IceOptionsAttribute CreateIceOptions(string val)
        {
            return new IceOptionsAttribute(val);
        }
    }
}
