using System;
using System.IO;

namespace Ozeki.Media
{
	/// <summary>
	/// Provides basic MediaReceiver functionality to make easy recording to .wav files.
	/// </summary>
	public class WaveStreamRecorder : MediaStreamReceiver
	{
		AudioFormat audioFormat;

		#region Constructor
		
		/// <summary>
		/// WaveStreamRecorder initialization
		/// </summary>
		/// <param name="filePath">File to record to</param>
		public WaveStreamRecorder(string filePath) : this(filePath,new WaveFormat())
		{

		}

		public WaveStreamRecorder(string filePath, WaveFormat waveFormat)
			: this(File.Create(filePath), waveFormat)
		{
		}

		public WaveStreamRecorder(Stream stream) : this(stream, new WaveFormat())
		{
		}

		public WaveStreamRecorder(Stream stream, WaveFormat waveFormat)
			: base(stream)
		{
			// Incoming audio is accepted only in the recorder's wave format, with 20 ms packets.
			audioFormat = WaveFormatEx.AsVoIPMediaFormat(waveFormat, 20);
			// The writer wraps the caller's stream. Closing through the writer is therefore what
			// finishes the file.
			Stream = new WaveFileWriter(waveFormat, stream);
			// The audio goes after the 44 bytes that SetWaveHeader writes on Stop.
			Stream.Position = 44;
			SetReceiveFormats(new[] { audioFormat });
		}

		#endregion

		#region MediaReceiver Members

		/// <summary>
		/// Stops recording
		/// </summary>
		public override void Stop()
		{
			lock (Sync)
			{
				// A second Stop is a no-op, so the header is written only once.
				if (!IsStreaming)
					return;
				
				var writer = Stream as WaveFileWriter;
				if (writer != null)
				{
					// The header is written on Stop because the data length is only known once
					// recording ends. Without this the file keeps header sizes that do not match
					// its data.
					writer.SetWaveHeader();
				}
				base.Stop();
			}
		}

		protected override void OnDataReceived(object sender, AudioData data)
		{
			lock (Sync)
			{
				// Data that arrives while the recorder is stopped is dropped, and subscribers are
				// not notified of it.
				if (!IsStreaming || Stream == null)
					return;
				Stream.Write(data.Data, 0, data.Data.Length);
				// Each packet is flushed at once, so an abrupt end loses at most the header
				// update.
				Stream.Flush();
			}
			// Subscribers are raised outside the lock, so a slow handler does not block recording.
			var handler = DataReceived;
			if (handler != null) handler(this, new AudioDataReceivedArgs(data));
		}

		public event EventHandler<AudioDataReceivedArgs> DataReceived;
		#endregion
	}
}
