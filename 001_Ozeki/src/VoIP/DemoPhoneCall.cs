/*
 * Plays an in-memory wave stream into a call once the call is in progress, and hands every chunk
 * it sends to the wrapper's own media manager as received audio. Playback starts from a call-state
 * change and ends either when the stream stops or when the call ends. Both of these paths lead to
 * one cleanup that disposes the player, connector and sender. Two integer flags, swapped
 * atomically, make the start and the cleanup run at most once each.
 */
using System;
using Ozeki.Media;
using Ozeki.VoIP;
using System.IO;
using System.Threading;

namespace Ozeki.VoIP
{
    partial class DemoPhoneCall : LocalCallWrapper
    {       
        private WaveStreamPlayback playback;
        private PhoneCallAudioSender callSender;
        private MediaConnector connector;

        /// <summary>
        /// Stands in for the inner call's media manager; both overriding properties return it.
        /// </summary>
        private DemoMediaManager demoMediaManager;

        // 0 = not started, 1 = started (prevents double playback)
        private int streamingStarted;

        // 0 = not cleaned up, 1 = cleaned up (prevents double Dispose)
        private int cleanedUp;

        private static readonly byte[] data;

        public DemoPhoneCall(AbstractLocalCall phoneCall) : base(phoneCall)
        {
            demoMediaManager = new DemoMediaManager(phoneCall.InternalMediaManager);
        }

        /// <summary>
        /// The empty setters discard any assignment, so the wrapper manager stays in place.
        /// </summary>
        public override AbstractCallMediaManager InternalMediaManager { get => demoMediaManager; protected set { } }
        public override ICallMediaManager Media { get => demoMediaManager; protected set { } }

        private void playback_Stopped(object sender, EventArgs e)
        {
            try
            {
                // Errors are swallowed here so that CleanUp still runs after a failed detach.
                callSender.Detach();              
                demoMediaManager.SetDemoPlayed();
            }
            catch { }
            CleanUp();
        }

        protected override void OnCallStateChanged(CallStateChangedArgs e)
        {
            if (e.State.IsInCall())
            {
                StartStreaming();
            }
            else if (e.State.IsCallEnded())
            {
                CleanUp();
            }
            // The base handler runs after streaming has started or cleanup has run.
            base.OnCallStateChanged(e);
        }

        private void OnMediaDataReceived2(AudioData audioData)
        {
            // Audio sent into the call is also fed back into the media manager as received data.
            InternalMediaManager.ReceiveMediaData(audioData, 0);
        }

        private void StartStreaming()
        {
            // Exchange returns the old value, so only the first caller sees 0 and goes on.
            if (Interlocked.Exchange(ref streamingStarted, 1) != 0)
            {
                return;
            }
            try
            {
                this.playback = new WaveStreamPlayback(new MemoryStream(data));
                callSender = new PhoneCallAudioSender();
                callSender.AttachToCall(InnerCall);
                connector = new MediaConnector();
                connector.Connect(this.playback, this.callSender);
                this.playback.Stopped += playback_Stopped;
                this.playback.MediaDataSent += (sender, e) =>
                {
                    OnMediaDataReceived2(e);
                };
                this.playback.Start();
            }
            catch
            {
                // A failed start marks the demo as played, the same as a normal stop.
                demoMediaManager.SetDemoPlayed();
            }
        }

        private void CleanUp()
        {
            // Stream stop and call end can both reach this, and only the first one disposes.
            if (Interlocked.Exchange(ref cleanedUp, 1) != 0)
            {
                return;
            }
            try
            {
                if (this.playback != null)
                {
                    this.playback.Dispose();
                    this.playback = null;
                }
                if (connector != null)
                {
                    connector.Dispose();
                    connector = null;
                }
                if (callSender != null)
                {
                    callSender.Dispose();
                    callSender = null;
                }
            }
            catch (Exception)
            {
            }
        }
    }

}
