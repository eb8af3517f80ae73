/*
 * Links the media of two relay call legs to each other and to outside audio and video senders and
 * receivers through one private MediaConnector. ConnectCalls cross-wires each leg's receivers to
 * the other leg's senders. The connect and disconnect methods add or remove outside endpoints per
 * CallParty, and all audio paths also pass through a shared ThirdPartyAudioSenderReceiver. Dispose
 * releases the connector and the links it holds.
 */
using Ozeki.Media;

namespace Ozeki.VoIP
{
    internal class RelayConnector : ISessionMediaConnector
    {
        private RelayCall relayCaller;
        private RelayCall relayCallee;
        private MediaConnector mediaConnector;
        private ThirdPartyAudioSenderReceiver thirdPartyAudioSenderReceiver;

        public bool ConnectAudioReceiver(CallParty side, IAudioReceiver receiver)
        {
            switch (side)
            {
                case CallParty.Caller:
                    // A receiver already linked to the callee leg is now hearing both legs, so it
                    // is also linked to the third-party object; for example, Callee then Caller
                    // ends with three links.
                    mediaConnector.Connect(relayCaller.AudioReceiver, receiver);
                    if (mediaConnector.IsConnected(relayCallee.AudioReceiver, receiver))
                    {
                        mediaConnector.Connect(thirdPartyAudioSenderReceiver, receiver);
                    }
                    break;
                case CallParty.Callee:
                    mediaConnector.Connect(relayCallee.AudioReceiver, receiver);
                    if (mediaConnector.IsConnected(relayCaller.AudioReceiver, receiver))
                    {
                        mediaConnector.Connect(thirdPartyAudioSenderReceiver, receiver);
                    }
                    break;
                case CallParty.All:
                    mediaConnector.Connect(relayCaller.AudioReceiver, receiver);
                    mediaConnector.Connect(relayCallee.AudioReceiver, receiver);
                    mediaConnector.Connect(thirdPartyAudioSenderReceiver, receiver);
                    break;
            }

            // The result is false whatever links were made.
            return false;
        }

        public bool DisconnectAudioReceiver(CallParty side, IAudioReceiver receiver)
        {
            // The third-party link is removed first, whatever the side.
            mediaConnector.Disconnect(thirdPartyAudioSenderReceiver, receiver);
            switch (side)
            {
                case CallParty.Caller:
                    mediaConnector.Disconnect(relayCaller.AudioReceiver, receiver);
                    break;
                case CallParty.Callee:
                    mediaConnector.Disconnect(relayCallee.AudioReceiver, receiver);
                    break;
                case CallParty.All:
                    mediaConnector.Disconnect(relayCaller.AudioReceiver, receiver);
                    mediaConnector.Disconnect(relayCallee.AudioReceiver, receiver);
                    break;
            }

            return false;
        }

        public bool ConnectAudioSender(CallParty side, IAudioSender sender)
        {
            // Every sender is also fed into the third-party object, for any side value.
            mediaConnector.Connect(sender, thirdPartyAudioSenderReceiver);
            switch (side)
            {
                case CallParty.Callee:
                    return mediaConnector.Connect(sender, relayCallee.AudioSender);
                case CallParty.Caller:
                    return mediaConnector.Connect(sender, relayCaller.AudioSender);
                case CallParty.All:
                    mediaConnector.Connect(sender, relayCaller.AudioSender);
                    // For All, only the callee connect result is returned; the caller connect
                    // result is discarded.
                    return mediaConnector.Connect(sender, relayCallee.AudioSender);
                default:
                    return false;
            }
        }

        public bool DisconnectAudioSender(CallParty side, IAudioSender sender)
        {
            mediaConnector.Disconnect(sender, thirdPartyAudioSenderReceiver);
            switch (side)
            {
                case CallParty.Callee:
                    return mediaConnector.Disconnect(sender, relayCallee.AudioSender);
                case CallParty.Caller:
                    return mediaConnector.Disconnect(sender, relayCaller.AudioSender);
                case CallParty.All:
                    // Because of short-circuit &&, the caller link is only disconnected when the
                    // callee disconnect returns true.
                    return mediaConnector.Disconnect(sender, relayCallee.AudioSender) &&
                           mediaConnector.Disconnect(sender, relayCaller.AudioSender);
                default:
                    return false;
            }
        }

        public bool ConnectVideoReceiver(CallParty side, IVideoReceiver receiver)
        {
            switch (side)
            {
                case CallParty.Caller:
                    // Video is crossed here: the Caller side takes frames from the callee leg's
                    // video receiver, and the Callee side from the caller leg's.
                    return mediaConnector.Connect(relayCallee.VideoReceiver, receiver);
                case CallParty.Callee:
                    return mediaConnector.Connect(relayCaller.VideoReceiver, receiver);
                case CallParty.All:
                    // Video cannot be connected for both sides at once, although disconnecting
                    // both sides is allowed below.
                    throw new System.NotSupportedException();
                default:
                    return false;
            }
        }

        public bool DisconnectVideoReceiver(CallParty side, IVideoReceiver receiver)
        {
            switch (side)
            {
                case CallParty.Caller:
                    return mediaConnector.Disconnect(relayCallee.VideoReceiver, receiver);
                case CallParty.Callee:
                    return mediaConnector.Disconnect(relayCaller.VideoReceiver, receiver);
                case CallParty.All:
                    return mediaConnector.Disconnect(relayCallee.VideoReceiver, receiver) &&
                           mediaConnector.Disconnect(relayCaller.VideoReceiver, receiver);
                default:
                    return false;
            }
        }

        public RelayConnector(RelayCall relayCaller, RelayCall relayCallee)
        {
            this.relayCaller = relayCaller;
            this.relayCallee = relayCallee;
            thirdPartyAudioSenderReceiver = new ThirdPartyAudioSenderReceiver();
            mediaConnector = new MediaConnector();
        }

        /// <summary>
        /// Wires each leg's audio and video receiver into the other leg's sender, so each party
        /// sends what the other receives.
        /// </summary>
        internal void ConnectCalls()
        {
            mediaConnector.Connect(relayCallee.AudioReceiver, relayCaller.AudioSender);
            mediaConnector.Connect(relayCaller.AudioReceiver, relayCallee.AudioSender);
            mediaConnector.Connect(relayCallee.VideoReceiver, relayCaller.VideoSender);
            mediaConnector.Connect(relayCaller.VideoReceiver, relayCallee.VideoSender);
        }

        internal void Dispose()
        {
            mediaConnector.Dispose();
        }
    }
}
