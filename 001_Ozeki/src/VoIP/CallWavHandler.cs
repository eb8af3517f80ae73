/*
 * Plays a wave stream into a call. The constructor connects the playback to an audio sender
 * attached to the call and subscribes to call and playback events. A ringing call is answered, the
 * in-call state starts playback, and either a call end or a playback stop leads to one completion
 * that cleans up and raises Completed. A playback stop also hangs up the call first.
 */
using System;
using System.IO;
using System.Threading;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    internal class CallWavHandler : ILicenseCallHandler
    {
        PhoneCallAudioSender audioSender;
        MediaConnector mediaConnector;
        WaveStreamPlayback waveStreamPlayback;
        ICall call;

        /// <summary>
        /// Stays 0 until completion; the atomic swap lets the completion body run once even when
        /// both the call-ended and playback-stopped paths reach it, possibly on different threads.
        /// </summary>
        int completed;

        public CallWavHandler(ICall call, Stream stream)
        {
            audioSender = new PhoneCallAudioSender();
            audioSender.AttachToCall(call);
            waveStreamPlayback = new WaveStreamPlayback(stream);
            mediaConnector = new MediaConnector();
            mediaConnector.Connect(waveStreamPlayback, audioSender);

            this.call = call;
            this.call.CallStateChanged += CallStateChanged;
            waveStreamPlayback.Stopped += WaveStreamPlaybackStopped;
        }

        public event EventHandler<EventArgs> Completed;

        void CallStateChanged(object sender, CallStateChangedArgs e)
        {
            if (e.State.IsRinging())
            {
                call.Answer();
            }
            else if (e.State.IsInCall())
            {
                waveStreamPlayback.Start();
            }
            else if (e.State.IsCallEnded())
            {
                OnCompleted();
            }
        }

        void WaveStreamPlaybackStopped(object sender, EventArgs e)
        {
            // The call is hung up before completing, so the far end is released once the message
            // has finished.
            call.HangUp();
            OnCompleted();
        }

        void OnCompleted()
        {
            if (Interlocked.Exchange(ref completed, 1) != 0)
                return;

            CleanUp();

            var handler = Completed;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        void CleanUp()
        {
            // Detaches from the call and disposes the playback and connector; the Stopped handler
            // is not removed here.
            call.CallStateChanged -= CallStateChanged;
            waveStreamPlayback.Dispose();
            mediaConnector.Dispose();
        }
    }
}
