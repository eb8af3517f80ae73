/*
 * Plays wave audio from a file path or a stream. Every constructor passes its arguments unchanged
 * to AudioStreamPlayback. The only behaviour this class adds is supplying a WaveFileReader as the
 * reader. The protected constructors give subclasses the format-only and explicit-packetization
 * variants.
 */
using System;
using System.IO;

namespace Ozeki.Media
{
	/// <summary>
	/// Provides basic MediaSender functionality to make easy playback of .wav files.
	/// </summary>
	public class WaveStreamPlayback : AudioStreamPlayback
	{
		#region Constructor

		protected WaveStreamPlayback()
		{
		}

		protected WaveStreamPlayback(WaveFormat format, uint packetizationTime) : base(format, packetizationTime)
		{
		}
		
		public WaveStreamPlayback(String audioFilePath)
			: base(audioFilePath)
		{
		}

		public WaveStreamPlayback(String audioFilePath, bool repeat, bool cacheStream)
			: base(audioFilePath, repeat, cacheStream)
		{
		}

		public WaveStreamPlayback(String audioFilePath, bool repeat, bool cacheStream, uint packetizationTime) 
			: base(audioFilePath, repeat, cacheStream, packetizationTime)
		{
		}

		public WaveStreamPlayback(Stream stream)
			: base(stream)
		{
		}

		public WaveStreamPlayback(Stream stream, bool repeat, bool cacheStream)
			: base(stream, repeat, cacheStream)
		{
		}

		protected WaveStreamPlayback(Stream stream, bool repeat, bool cacheStream, uint packetizationTime)
			: base(stream, repeat, cacheStream, packetizationTime)
		{

		}
		#endregion

		/// <summary>
		/// Overrides the base's LoadReader hook so the given stream is read as a wave file through
		/// WaveFileReader.
		/// </summary>
		protected override WaveFileStream LoadReader(Stream stream)
		{
			return new WaveFileReader(stream);
		}
	}
}
