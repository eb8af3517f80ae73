/*
 * Derives SDP communication modes (sendonly, recvonly, sendrecv, inactive) for offer/answer
 * negotiation and hold. AnswerUnicast mirrors a single offered mode. AnswerRemoteCommunicationMode
 * combines the remote offer with the local side's current mode. LocalHold and LocalUnhold give the
 * mode to offer when this side puts a call on hold or resumes it.
 */
namespace Ozeki.Media
{
    public static class CommunicationModeHelper
    {
        /// <summary>
        /// Answers a mode by swapping the two directions. SendOnly and ReceiveOnly trade places,
        /// SendReceive and Inactive are kept, and any other value gives Unknown.
        /// </summary>
        public static CommunicationMode AnswerUnicast(this CommunicationMode cm)
        {
            if (cm == CommunicationMode.SendOnly)
            {
                return CommunicationMode.ReceiveOnly;
            }
            else if (cm == CommunicationMode.ReceiveOnly)
            {
                return CommunicationMode.SendOnly;
            }
            else if (cm == CommunicationMode.SendReceive)
            {
                return CommunicationMode.SendReceive;
            }
            else if (cm == CommunicationMode.Inactive)
            {
                return CommunicationMode.Inactive;
            }

            return CommunicationMode.Unknown;
        }

        /// <summary>
        /// Local hold never asks to receive. A channel that is only sending keeps sending, and a
        /// channel where both sides send and receive becomes SendOnly.
        /// </summary>
        public static CommunicationMode LocalHold(CommunicationMode localCM, CommunicationMode remoteCM)
        {
            if (localCM == CommunicationMode.SendOnly)
            {
                return CommunicationMode.SendOnly;
            }
            else if (localCM == CommunicationMode.SendReceive && remoteCM == CommunicationMode.SendReceive)
            {
                return CommunicationMode.SendOnly;
            }
            else
            {
                // Every other pair goes Inactive. For example, local ReceiveOnly, or local
                // SendReceive against a remote SendOnly, stops the stream entirely.
                return CommunicationMode.Inactive;
            }
        }

        public static CommunicationMode LocalUnhold(CommunicationMode localCM, CommunicationMode remoteCM)
        {
            // Neither argument is read, so resuming always offers SendReceive.
            return CommunicationMode.SendReceive;
        }
        
        /// <summary>
        /// The answer can only allow what both the remote offer and the current local mode permit.
        /// For example, remote Inactive with local SendReceive answers ReceiveOnly.
        /// </summary>
        public static CommunicationMode AnswerRemoteCommunicationMode(CommunicationMode remoteCM, CommunicationMode localCM)
        {
            // new local media description is based on remote media description.
            if (remoteCM == CommunicationMode.Inactive)
            {
                if (localCM == CommunicationMode.SendReceive)
                {
                    return CommunicationMode.ReceiveOnly;
                }
                else if (localCM == CommunicationMode.SendOnly)
                {
                    return CommunicationMode.Inactive;
                }
                else if (localCM == CommunicationMode.ReceiveOnly)
                {
                    return CommunicationMode.ReceiveOnly;
                }
                else if (localCM == CommunicationMode.Inactive)
                {
                    return CommunicationMode.Inactive;
                }
            }
            else if (remoteCM == CommunicationMode.SendReceive)
            {
                if (localCM == CommunicationMode.SendReceive)
                {
                    return CommunicationMode.SendReceive;
                }
                else if (localCM == CommunicationMode.Inactive)
                {
                    // The remote side will send and receive, but this side was not receiving, so
                    // the answer is to send only.
                    return CommunicationMode.SendOnly;
                }
                else if (localCM == CommunicationMode.ReceiveOnly)
                {
                    return CommunicationMode.SendReceive;
                }
                else if (localCM == CommunicationMode.SendOnly)
                {
                    return CommunicationMode.SendOnly;
                }
            }
            else if (remoteCM == CommunicationMode.SendOnly)
            {
                if (localCM == CommunicationMode.SendReceive)
                {
                    return CommunicationMode.ReceiveOnly;
                }
                else if (localCM == CommunicationMode.ReceiveOnly)
                {
                    return CommunicationMode.ReceiveOnly;
                }
                else if (localCM == CommunicationMode.Inactive)
                {
                    return CommunicationMode.Inactive;
                }
                else if (localCM == CommunicationMode.SendOnly)
                {
                    return CommunicationMode.Inactive;
                }
            }
            else if (remoteCM == CommunicationMode.ReceiveOnly)
            {
                // A remote that only receives can only be sent to. This answers SendOnly for every
                // local mode except Inactive, including Unknown.
                if (localCM == CommunicationMode.Inactive)
                {
                    return CommunicationMode.Inactive;
                }
                
                return CommunicationMode.SendOnly;
            }

            // Reached for a remote mode outside the four handled cases. It is also reached when
            // the local mode matches none of the inner branches, for example remote Inactive with
            // local Unknown.
            return CommunicationMode.SendReceive;
        }
    }
}
