/*
 * Plays a DTMF event as timer-driven audio. Start creates a generator under the Sync lock, sends
 * the first chunk at once and starts the timer. Each TimerTick then sends another chunk, and Stop
 * drops the generator and stops the timer.
 */
using System;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    public sealed class DtmfEventWavePlayer : TimerBasedMediaHandler
    {
        public DtmfEventWavePlayer()
        {
            mediaFormat = WaveFormatEx.AsVoIPMediaFormat(new WaveFormat(), 20);
        }

        protected override void TimerTick(uint systemTime)
        {
            GenerateAndSendDtmf(systemTime);
        }

        public void Start(int dtmfEvent)
        {
            this.Start((DtmfNamedEvents)dtmfEvent);
        }

        public void Start(DtmfNamedEvents dtmfEvent)
        {
            lock (Sync)
            {
                // While a generator exists, a second Start is ignored, so Stop must come first
                // before another event can play.
                if (_generator != null)
                {
                    return;
                }

                _generator = new DtmfGenerator(dtmfEvent);
                GenerateAndSendDtmf((uint)Environment.TickCount);
                startTimer();
            }
        }

        public void Stop()
        {
            lock (Sync)
            {
                _generator = null;
                stopTimer();
            }
        }

        private void GenerateAndSendDtmf(uint systemTime)
        {
            // Each chunk is wrapped with the stored format and the tick time. A null result from
            // the generator sends nothing for that tick.
            byte[] data = _generator.Generate(20, 20);
            if (data == null)
            {
                return;
            }

            this.SendMediaData(new AudioData(mediaFormat, data, systemTime));
        }

        private DtmfGenerator _generator;
        private AudioFormat mediaFormat;

        public override AudioFormat GetAudioFormat()
        {
            if (mediaFormat != null)
            {
                return mediaFormat;
            }

            return WaveFormatEx.AsVoIPMediaFormat(new WaveFormat(), 20);
        }
    }
}
