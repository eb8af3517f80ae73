/*
 * Base class for audio senders driven by a periodic MediaTimer. On every tick it advances a
 * TimeMapper by the packetization time and passes the resulting timestamp to the subclass's
 * TimerTick. startTimer must run before the first tick, because it is where the TimeMapper is
 * created. Sync guards starting and stopping, and subclasses use it to guard their own state. The
 * packetization time defaults to 20.
 */
using System;

namespace Ozeki.Media
{
	/// <summary>
	/// A helper class providing a base class for classes sending data based on a timer.
	/// </summary>
	public abstract class TimerBasedMediaHandler : AudioSender
	{
		readonly Ozeki.Common.MediaTimer _timer;
		TimeMapper timeMapper;
		protected object Sync { get; private set; } 
		protected uint PacketizationTime { get; private set; }

		abstract protected void TimerTick(uint timeStamp);

		/// <summary>
		/// TimerBasedMediaHandler initialization
		/// </summary>
		protected TimerBasedMediaHandler() : this(20)
		{
		}

		/// <summary>
		/// TimerBasedMediaHandler initialization
		/// </summary>
		protected TimerBasedMediaHandler(uint packetizationTime)
		{
			PacketizationTime = packetizationTime;
			_timer = new Ozeki.Common.MediaTimer((int)PacketizationTime);
			_timer.Tick += InternalTimerTick;
			Sync = new object();
		}

		void InternalTimerTick(object sender, EventArgs e)
		{
			// Each tick advances external time by PacketizationTime, so with the default of 20
			// each tick adds 20.
			timeMapper.IncrementExternalTime((int)PacketizationTime);
			TimerTick(timeMapper.SystemTime);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					// Teardown errors are swallowed, so base.Dispose still runs.
					if (_timer != null)
					{
						_timer.Stop();
						_timer.Tick -= InternalTimerTick;
						_timer.Dispose();
					}
				}
				catch {}
			}
			base.Dispose(disposing);
		}

		protected void startTimer()
		{
			lock (Sync)
			{
				if (_timer == null) return;
				// A new TimeMapper is made only when the timer is not already running, so a
				// repeated startTimer call leaves the timestamps alone.
				if (!_timer.IsStarted)
				{
					timeMapper = new TimeMapper(1000);
					_timer.Start();
				}
			}
		}

		protected void stopTimer()
		{
			lock (Sync)
			{
				if (_timer == null) return;
				if (_timer.IsStarted)
				{
					_timer.Stop();
				}
			}
		}
	}
}
