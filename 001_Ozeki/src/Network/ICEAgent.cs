using System.Collections.Generic;

// "An ICE agent is the entity that will run the ICE protocol.
// Both the client and server are ICE agents.
// This can be compared to a SIP user agent, which is something that 
// will run the SIP protocol.

namespace Ozeki.Network
{
    /// <summary>
    /// State of one ICE agent: its candidates, its controlling or controlled role, and whether the
    /// peer supports ICE.
    /// </summary>
    class ICEAgent
    {
        internal List<Candidate> Candidates { get; set; }
        internal bool IsICESupported { get; set; }
        internal ICERole Role { get; set; } // Controlling vs Controlled
        internal ICEImplementation Implementation { get; set; }

        //Note that agents may not have been able to successfully connect through a pair designated by their peer. 
        //This can happen because an agent might not have been able to discover all candidate pairs due to its 
        //usage of consent to send.

        internal bool IceMismatch { get; set; } // Non-ICE -> ICE: assuming using default address and port 

        public ICEAgent()
        {
            Candidates = new List<Candidate>();
        }
    }
}
