using System;
using System.IO;
using Ozeki.Common;

namespace Ozeki.Media
{
	/// <summary>
	/// A helper class providing a base class for classes sending data based on a timer.
	/// </summary>
	public abstract class TimerBasedMediaStreamHandler : MediaStreamSender
	{
		Ozeki.Common.MediaTimer _timer;
		TimeMapper timeMapper;
		abstract protected void TimerTick(uint timeStamp);

		/// <summary>
		/// Saves the packetization time to the "Interval" property.
		/// </summary>
		protected uint Interval { get; private set; }

		protected TimerBasedMediaStreamHandler(uint packetizationTime)
		{
			Init(packetizationTime);
		}

		protected TimerBasedMediaStreamHandler(string filePath) : this(filePath, 20)
		{

		}

		protected TimerBasedMediaStreamHandler(string filePath, uint packetizationTime) : base(filePath)
		{
			Init(packetizationTime);
		}

		protected TimerBasedMediaStreamHandler(Stream stream) : this(stream, 20)
		{
		
		}

		protected TimerBasedMediaStreamHandler(Stream stream, uint packetizationTime) : base(stream)
		{
			Init(packetizationTime);
		}

		void Init(uint packetizationTime)
		{
			Interval = packetizationTime;
			// Init runs only from constructors, so this branch only matters if Init is ever called
			// a second time.
			if (_timer != null)
			{
				_timer.Dispose();
			}
			_timer = new MediaTimer((int)packetizationTime);
			_timer.Tick += InternalTimerTick;
		}

		/// <summary>
		/// Handles the timer tick and passes the current timestamp on.
		/// </summary>
		void InternalTimerTick(object sender, EventArgs e)
		{
			// The mapper is created in Start, so ticks depend on Start having run first.
			timeMapper.IncrementExternalTime((int)Interval);
			TimerTick(timeMapper.SystemTime);
		}

		/// <summary>
		/// Starts the handling of media from a stream.
		/// </summary>
		public override void Start()
		{
			lock (Sync)
			{
				base.Start();
				// The base stream is started before the timer, so the first tick sees a started
				// stream. The time mapper is reset on every restart.
				if (_timer != null && !_timer.IsStarted)
				{
					timeMapper = new TimeMapper(1000);
					_timer.Start();
				}
			}
		}

		/// <summary>
		/// Stops the handling of media from a stream.
		/// </summary>
		public override void Stop()
		{
			lock (Sync)
			{
				if (_timer != null)
				{
					// The timer is stopped before the base stream, so no tick reads a stream that
					// has been stopped.
					_timer.Stop();
				}
				base.Stop();
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Errors from the timer during disposal are ignored, so base disposal always runs.
				try
				{
					if (_timer != null)
					{
						_timer.Stop();
						_timer.Tick -= InternalTimerTick;
						_timer.Dispose();
					}
				}
				catch { }
			}
			base.Dispose(disposing);
		}
	}
}
