using System;
using System.Net;

// It represents a potential point of network connectivity

namespace Ozeki.Network
{
    /// <summary>
    /// One address at which this client may be reached, with the ICE type, base, foundation and
    /// priority used to rank and pair it.
    /// </summary>
    internal class Candidate
    {
        #region Properties
        //    <foundation>Used to group candidates into “similar” sets. Optional. This element SHOULD be included. 
        //            All types of candidates (srflx, host, prflx, relay) have a foundation.
        internal string Foundation { get; set; }

        internal CandidateType Type { get; set; }

        //    <connection-address>IPv4 or IPv6 address. Mandatory. 
        //            This element MUST be included.  Private IP Address
        internal IPEndPoint Base { get; set; }

        //    <port>Port for candidate. Mandatory. This element MUST be included. Private Port
        //    <cand-type>Type of candidate. Mandatory. This element MUST be included. 
        //            Based on the type, a different set of additional fields 
        //            is mandatory.  If rel is the candidate type, then the next two additional fields 
        //            MUST be present indicating the raddr (remote address) and rport:
        //    <rel-addr>The address in the related candidate.  Mandatory, but only if the type is rel; should not be present otherwise.
        //    <rel-port>The port in the related candidate. Mandatory, but only if the type is rel; should not be present otherwise.
        public IPEndPoint TransportAddress { get; set; } //  Public Address, don't copy to attributes

        //    <priority>Priority of the candidate. Mandatory. This element MUST be included. 
        //            The format is defined in the next section below.
        internal int Priority { get; set; }

        //    <component-id>Identifies the media stream component (for example, RTP (1) 
        //            or RTCP (2)). Mandatory. This element MUST be included.
        internal int ComponentId { get; set; }

        // Extra properties: Self
        public int RefreshTimer { get; set; }

        public uint LifeTime { get; set; }

        public bool IsDefault { get; set; }
        #endregion

        #region Constructors
        public Candidate()
        {
            LifeTime = 0;
            RefreshTimer = 0;
            ComponentId = 1; // RTP media stream component
        }
        #endregion

        #region Methods
        /// <summary>
        /// Type preference is shifted by 2^14 and the constant 65535 by 2^8, so the middle term is
        /// the same for every candidate. Example: a type value of 2 with component 1 gives 16384*2
        /// + 256*65535 + 255 = 16,809,983. Host, relay and the other types are ordered only by
        /// their enum values.
        /// </summary>
        internal void ComputePriority()
        {
            const int typePref2 = 65535; /* 16bit: 0 TO 65,535 = 2^16 - 1 = 65535 */

            int typePref1 = (int)Type; /* 8bit: 0 TO 255 */

            Priority = (int)Math.Pow(2, 14) * typePref1 +
                       (int)Math.Pow(2, 8) * typePref2 +
                       (int)Math.Pow(2, 0) * (256 - ComponentId);
        }

        public override string ToString()
        {
            IPEndPoint calc = new IPEndPoint(IPAddress.Any, 0);
            if (TransportAddress != null) calc = TransportAddress;
            return string.Format("{0}:{1} ({2}) #{3}", calc.Address, calc.Port, Type, Priority);
        }

        /// <summary>
        /// Expects space-separated tokens: foundation, component, transport, priority, address,
        /// port, "typ", type. Fewer than eight tokens throws, and extra tokens are ignored.
        /// </summary>
        internal static Candidate ParseSDPAttributeValue(string value)
        {
            const string candString = "candidate";
            Candidate candidate = new Candidate();
            string[] attrSplit = value.Split(' ');
            int parsedInteger;
            if (attrSplit.Length < 8) throw new Exception("Invalid attribute: " + candString);

            candidate.Foundation = attrSplit[0];

            if (!int.TryParse(attrSplit[1], out parsedInteger)) throw new Exception("Error in candidate attribute: Invalid Component ID");
            candidate.ComponentId = parsedInteger;

            // Transport Protocol is ignored beacuse ICE over TCP is not supported

            //    <priority>Priority of the candidate. Mandatory. This element MUST be included. 
            //            The format is defined in the next section below.
            if (!int.TryParse(attrSplit[3], out parsedInteger)) throw new Exception("Error in candidate attribute: Invalid Priority");
            candidate.Priority = parsedInteger;

            // Parsing Connection-address
            IPAddress ip;
            if (!IPAddress.TryParse(attrSplit[4], out ip)) throw new Exception("Error in candidate attribute: Invalid Connection Address");

            // Parsing Port number
            if (!int.TryParse(attrSplit[5], out parsedInteger)) throw new Exception("Error in candidate attribute: Invalid Priority");
            // The address and port were already checked by TryParse above, so these Parse calls
            // cannot fail.
            candidate.TransportAddress = new IPEndPoint(IPAddress.Parse(attrSplit[4]), int.Parse(attrSplit[5]));

            // Checking if the next token is TYPE preference
            if (attrSplit[6] != "typ") throw new Exception("Error in candidate attribute: Missing 'typ'");

            candidate.Type = CandidateTypeFromString(attrSplit[7]);

            return candidate;
        }

        private static CandidateType CandidateTypeFromString(string str)
        {
            switch (str)
            {
                case "host":
                    return CandidateType.Host;
                case "prflx":
                    return CandidateType.PeerReflexive;
                case "relay":
                    return CandidateType.Relay;
                case "srflx":
                    return CandidateType.ServerReflexive;
                default:
                    throw new Exception("Invalid Candidate type");
            }
        }

        /// <summary>
        /// The inverse of CandidateTypeFromString; any new CandidateType must be added to both
        /// switches.
        /// </summary>
        private static string CandidateTypeToString(CandidateType type)
        {
            switch (type)
            {
                case CandidateType.Host:
                    return "host";
                case CandidateType.PeerReflexive:
                    return "prflx";
                case CandidateType.Relay:
                    return "relay";
                case CandidateType.ServerReflexive:
                    return "srflx";
                default:
                    throw new Exception("Invalid candidate type.");
            }
        }


        #endregion
    }
}
