/*
 * Mixes two mono inputs into one stereo output. Audio that arrives on LeftChannel and RightChannel
 * is written into a separate circular buffer for each side. On each timer tick, the mixer reads
 * one frame's worth of bytes from both buffers and interleaves the samples. It then sends the
 * result as one two-channel frame. The receive handlers and TimerTick all take the base class's
 * Sync lock, so buffer writes never overlap a tick's reads.
 */
using System;

namespace Ozeki.Media
{
	/// <summary>
	/// Mixes left channel samples with right channel samples.
	/// </summary>
	public class StereoMixer : TimerBasedMediaHandler
	{
		CircularBufferStream _leftBuffer, _rightBuffer; 
		GenericAudioReceiver _leftChannel, _rightChannel;
		AudioFormat _format;
		AudioFormat _outFormat;

		#region Constructor

		/// <summary>
		/// StereoMixer initialization with default AudioFormat
		/// </summary>
		public StereoMixer()
			: this(new AudioFormat())
		{
			
		}

		/// <summary>
		/// StereoMixer initialization with a user defined format
		/// </summary>
		public StereoMixer(AudioFormat format)
		{
			_format = format;

			// The output format copies the input format, except that the channel count is fixed at
			// 2.
			_outFormat = new AudioFormat(
				format.SampleRate, 
				2, 
				format.BitRate, 
				format.PacketizationTime, 
				format.AudioCodecType, 
				ExAudioFormat.GetAudioCodecBitrate(format), "");

			int byteSize = _format.GetByteSize();
			
			_leftChannel = new GenericAudioReceiver(format);
			_rightChannel = new GenericAudioReceiver(format);

			// Each side buffers up to 500 frames of _format.GetByteSize() bytes before the timer
			// has to drain it.
			_leftBuffer = new CircularBufferStream(byteSize * 500);
			_rightBuffer = new CircularBufferStream(byteSize * 500);
			
			_leftChannel.DataReceived += _leftChannel_DataReceived;
			_rightChannel.DataReceived += _rightChannel_DataReceived;
			startTimer();
		}

		#endregion

		#region Properties

		public IAudioReceiver LeftChannel
		{
			get { return _leftChannel; }
		}

		public IAudioReceiver RightChannel
		{
			get { return _rightChannel; }
		}

		#endregion

		#region MediaSender Members

		public override AudioFormat GetAudioFormat()
		{
			// Returns the stereo output format, or a default AudioFormat if none was built.
			if (_outFormat != default(AudioFormat))
				return _outFormat;
			return new AudioFormat();
		}

		#endregion

		#region Methods

		protected override void TimerTick(uint timeStamp)
		{
			// Both arrays are the same size, so the left and right sample arrays have equal length
			// for Interleave.
			byte[] leftBufferBytes = new byte[_format.GetByteSize()];
			byte[] rightBufferBytes = new byte[_format.GetByteSize()];

			lock (Sync)
			{
				_leftBuffer.Read(leftBufferBytes, 0, leftBufferBytes.Length);
				_rightBuffer.Read(rightBufferBytes, 0, rightBufferBytes.Length);

				short[] left = Ozeki.Common.Converters.ToShortArray(leftBufferBytes);
				short[] right = Ozeki.Common.Converters.ToShortArray(rightBufferBytes);

				byte[] bytes = Ozeki.Common.Converters.ToByteArray(Interleave(left, right));
				
				SendMediaData(new AudioData(_outFormat, bytes, timeStamp));
			}
		}

		/// <summary>
		/// Releases all resource used by this <see cref="StereoMixer"/> object.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// The timer is stopped before the receivers and buffers are disposed, so no tick reads
			// from a disposed buffer.
			stopTimer();

			_leftChannel.DataReceived -= _leftChannel_DataReceived;
			_rightChannel.DataReceived -= _rightChannel_DataReceived;

			((IDisposable)LeftChannel).Dispose();
			((IDisposable)RightChannel).Dispose();

			_leftChannel.Dispose();
			_rightChannel.Dispose();
			_leftBuffer.Dispose();
			_rightBuffer.Dispose();
			base.Dispose(disposing);
		}

		#endregion
	
		#region Private methods

		void _leftChannel_DataReceived(object sender, AudioData e)
		{
			lock (Sync)
			{
				_leftBuffer.Write(e.Data, 0, e.Data.Length);
			}
		}
		
		void _rightChannel_DataReceived(object sender, AudioData e)
		{
			lock(Sync)
			{
				_rightBuffer.Write(e.Data, 0, e.Data.Length);
			}
		}

		/// <summary>
		/// Alternates the samples into left-right pairs, indexing right by left's length. For
		/// example, left [a,b] and right [c,d] give [a,c,b,d].
		/// </summary>
		short[] Interleave(short[] left, short[] right)
		{
			var output = new short[left.Length * 2];
			for (int i = 0; i < left.Length; i++)
			{
				output[i * 2] = left[i];
				output[i * 2 + 1] = right[i];
			}
			return output;
		}

		#endregion
	}
}
