/*
 * Keeps a lock-guarded list of the sender/receiver pairs it has joined, so that Dispose can take
 * them apart later. Connect asks the sender to accept the receiver and records the pair only if
 * the sender agrees. Disconnect asks the sender to drop the receiver and removes the record. Audio
 * receivers are also told of each change, but only after the lock is released. Dispose works on a
 * copy of the list and routes each pair to the matching typed Disconnect.
 */
using System;
using System.Collections.Generic;
using Ozeki.Common;

namespace Ozeki.Media
{
    /// <summary>
    /// Connects senders to receivers, so that what a sender sends reaches the receiver. Dispose
    /// undoes every connection made through this connector.
    /// </summary>
    public class MediaConnector : IDisposable
    {
        private readonly object _sync = new object();
        /// <summary>
        /// Audio and video pairs share one list by storing both sides as object; Dispose tells them
        /// apart again with type tests.
        /// </summary>
        private readonly List<OzTuple<object, object>> _connections = new List<OzTuple<object, object>>();

        /// <summary>
        /// False if either side is null or they are already connected.
        /// </summary>
        public bool Connect(IAudioSender sender, IAudioReceiver receiver)
        {
            if (sender == null || receiver == null)
                return false;
            lock (_sync)
            {
                // The sender decides whether the pair is new; when it refuses, nothing is added to
                // the list.
                if (!sender.ConnectReceiver(receiver))
                    return false;
                _connections.Add(new OzTuple<object, object>(sender, receiver));
            }
            // This runs outside the lock, so the receiver's handler never executes while _sync is
            // held.
            receiver.SenderConnected(sender);
            return true;
        }

        /// <summary>
        /// False if they were not connected.
        /// </summary>
        public bool Disconnect(IAudioSender sender, IAudioReceiver receiver)
        {
            if (sender == null || receiver == null)
                return false;
            lock (_sync)
            {
                if (!sender.DisconnectReceiver(receiver))
                    return false;
                _connections.Remove(new OzTuple<object, object>(sender, receiver));
            }
            receiver.SenderDisconnected(sender);
            return true;
        }

        public bool IsConnected(IAudioSender sender, IAudioReceiver receiver)
        {
            // Asks the sender directly rather than the list, so this also reports connections made
            // without this connector.
            return sender != null && receiver != null && sender.IsReceiverConnected(receiver);
        }

        /// <summary>
        /// Unlike the audio overload, the video receiver is not notified of the new sender.
        /// </summary>
        public bool Connect(IVideoSender sender, IVideoReceiver receiver)
        {
            if (sender == null || receiver == null)
                return false;
            lock (_sync)
            {
                if (!sender.ConnectReceiver(receiver))
                    return false;
                _connections.Add(new OzTuple<object, object>(sender, receiver));
            }
            return true;
        }

        public bool Disconnect(IVideoSender sender, IVideoReceiver receiver)
        {
            if (sender == null || receiver == null)
                return false;
            lock (_sync)
            {
                if (!sender.DisconnectReceiver(receiver))
                    return false;
                _connections.Remove(new OzTuple<object, object>(sender, receiver));
            }
            return true;
        }

        public bool IsConnected(IVideoSender sender, IVideoReceiver receiver)
        {
            return sender != null && receiver != null && sender.IsReceiverConnected(receiver);
        }

        public void Dispose()
        {
            List<OzTuple<object, object>> connections;
            lock (_sync)
            {
                // The copy is needed because each Disconnect call below removes entries from
                // _connections, and enumerating the live list would fail once it changes.
                connections = new List<OzTuple<object, object>>(_connections);
            }
            foreach (var connection in connections)
            {
                var audioSender = connection.Item1 as IAudioSender;
                var audioReceiver = connection.Item2 as IAudioReceiver;
                // A pair whose objects implement both the audio and video interfaces is
                // disconnected as audio only, because the continue skips the video check.
                if (audioSender != null && audioReceiver != null)
                {
                    Disconnect(audioSender, audioReceiver);
                    continue;
                }
                var videoSender = connection.Item1 as IVideoSender;
                var videoReceiver = connection.Item2 as IVideoReceiver;
                if (videoSender != null && videoReceiver != null)
                    Disconnect(videoSender, videoReceiver);
            }
        }
    }
}
