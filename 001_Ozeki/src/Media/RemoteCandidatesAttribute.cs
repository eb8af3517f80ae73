/*
 * Wraps the "remote-candidates" attribute and keeps its value text as given; instances come from
 * SDPICEAttributeFactory.CreateRemoteCandidates.
 */
namespace Ozeki.Media
{
    public class RemoteCandidatesAttribute : SDPAttribute
    {
        public RemoteCandidatesAttribute() : base()
        {

        }

        public RemoteCandidatesAttribute(string val)
            : base(SDPAttributeType.RemoteCandidates, "remote-candidates", val)
        {

        }
    }
}
