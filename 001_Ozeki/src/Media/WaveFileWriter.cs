using System;
using System.IO;

namespace Ozeki.Media
{
    /// <summary>
    /// This class writes WAVE format files (.wav), that can be read on a computer and played back.
    /// </summary>
    public class WaveFileWriter : WaveFileStream
    {
        /// <summary>
        /// WaveFileWriter constructor for audio recording.
        /// </summary>
        /// <param name="format">Waveform parameters.<see cref="WaveFormat"/> </param>
        /// <param name="stream">Output stream, see more <see cref="Stream"/> </param>
        public WaveFileWriter(WaveFormat format, Stream stream)
            : base(stream)
        {
            this.Format = format;
        }

        /// <summary>
        /// WaveFileWriter constructor for audio recording.
        /// </summary>
        /// <param name="format">Waveform parameters.<see cref="WaveFormat"/></param>
        /// <param name="path">Exact path for file recording.</param>
        public WaveFileWriter(WaveFormat format, String path) :
            base(File.Create(path))
        {
            this.Format = format;
        }

        /// <summary>
        /// Puts waveform data into the stream using proper structure.
        /// </summary>
        public void SetWaveHeader()
        {
            // Assumes the first 44 bytes of the stream hold this header and overwrites them. Audio
            // has to be written after them. One second of 8000 Hz mono 16-bit audio gives a length
            // of 16044, so dataSize is 16000.
            int dataSize = (int)(Stream.Length - 44);
            Format.CbSize = (short)dataSize;
            BinaryWriter bw = new BinaryWriter(Stream);
            bw.BaseStream.Position = 0;
            bw.Write(new char[] { 'R', 'I', 'F', 'F' });
            // The RIFF size counts everything after its own 8 bytes: the data plus 36 header
            // bytes.
            bw.Write(dataSize + 36);
            bw.Write(new char[] { 'W', 'A', 'V', 'E', 'f', 'm', 't', ' ' });
            // Writes an fmt chunk length of 16 and format tag 1, which is PCM.
            bw.Write(16);
            bw.Write((short)1);
            bw.Write(Format.Channels);
            bw.Write(Format.SampleRate);
            // The byte rate here is 8000 × (16 × 1 / 8) = 16000. The next value, the block align,
            // would be 2.
            bw.Write(Format.SampleRate * (Format.BitsPerSample * Format.Channels / 8));
            bw.Write((short)(Format.BitsPerSample * Format.Channels / 8));
            bw.Write(Format.BitsPerSample);
            bw.Write(new char[] { 'd', 'a', 't', 'a' });
            bw.Write(dataSize);
            // The position is left at byte 44, the end of the header.
            bw.Flush();
        }
        /// <summary>
        /// Closes the file stream and sets current position to the beginning of the file.
        /// </summary>
        public override void Close()
        {
            try
            {
                // The header is written only on a writable stream. Errors are swallowed so that
                // the stream is still closed.
                if (CanWrite)
                    SetWaveHeader();
            }
            catch
            { }
            base.Close();
        }
    }
}
