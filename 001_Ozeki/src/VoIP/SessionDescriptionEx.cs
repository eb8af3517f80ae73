/*
 * Sets each channel's communication mode in a remote description to the unicast answer of the
 * local channel at the same index.
 */
using Ozeki.Media;

namespace Ozeki.VoIP
{
    public static class SessionDescriptionEx
    {
        public static void Answer(this MediaDescription remoteMediaDescription, MediaDescription mediaDescription)
        {
            // Modifies remoteMediaDescription in place and needs it to have at least as many
            // channels as mediaDescription, matched by position.
            for (int i = 0; i < mediaDescription.MediaChannels.Count; ++i)
            {
                var localChannelDesc = mediaDescription.MediaChannels[i];
                remoteMediaDescription.MediaChannels[i].CommunicationMode
                    = CommunicationModeHelper.AnswerUnicast(localChannelDesc.CommunicationMode);
            }
        }
    }
}
