using System;
using System.Threading;

namespace Ozeki.Media
{
    /// <summary>
    /// Thread-safe runner around IAudioDataConverter.
    /// </summary>
    public class SyncAudioDataConverter : IAudioDataConverter
    {
        /// <summary>
        /// Used to disposing audio resources.
        /// </summary>
        private int disposed;

        /// <summary>
        /// One lock per wrapper. Only Convert is serialized; the property getters read the wrapped
        /// converter without it.
        /// </summary>
        private object sync;
        private IAudioDataConverter dataConverter;

        /// <summary>
        /// Constructor for thread-safe context-switching data converter.
        /// </summary>
        /// <param name="dataConverter">Any synchronous data converter.</param>
        public SyncAudioDataConverter(IAudioDataConverter dataConverter)
        {
            sync = new object();
            this.dataConverter = dataConverter;
        }

        /// <summary>
        /// Finalizes an instance of the SyncAudioDataConverter.
        /// This destructor will run only if the Dispose method does not get called.
        /// </summary>
        ~SyncAudioDataConverter()
        {
            // Dispose(false) takes the same path as Dispose(true), so the wrapped converter is
            // disposed here too.
            Dispose(false);
        }

        /// <summary>
        /// Gets the type of conversion specified by this converter.
        /// </summary>
        public AudioConverterType Type
        {
            get { return dataConverter.Type; }
        }

        /// <summary>
        /// Gets the input format.
        /// </summary>
        public WaveFormat InputFormat
        {
            get { return dataConverter.InputFormat; }
        }

        /// <summary>
        /// Gets the output format.
        /// </summary>
        public WaveFormat OutputFormat
        {
            get { return dataConverter.OutputFormat; }
        }

        /// <summary>
        /// Gets a value indicating whether the object is disposed.
        /// </summary>
        public bool Disposed { get { return dataConverter.Disposed; } }

        /// <summary>
        /// Converts an input data into output.
        /// </summary>
        /// <param name="data">The data to convert.</param>
        /// <returns>Array of converted data. Could be empty array.</returns>
        public byte[] Convert(byte[] data)
        {
            lock (sync)
            {
                return dataConverter.Convert(data);
            }
        }

        /// <summary>
        /// Releases the audio resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The actual dispose logic.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // The exchange lets only the first of repeated or concurrent calls dispose the wrapped
            // converter. Disposed reports the wrapped converter's own state, not this flag.
            if (Interlocked.Exchange(ref disposed, 1) != 0)
                return;
            lock (sync)
            {
                dataConverter.Dispose();
            }
        }
    }
}
