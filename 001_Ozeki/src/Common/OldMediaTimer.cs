/*
 * Fans two shared periodic clocks, one at 20 ms and one at 30 ms, out to any number of timer
 * instances. The static constructor starts one long-running worker per period. Each worker creates
 * its media timer, whose Tick only signals an event, then loops waiting on that event and calling
 * every registered instance's handler with the instance as sender. Start puts an instance's
 * current Tick delegate into the dictionary for its period, Stop removes it from both
 * dictionaries, and setting Period moves it between them.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.ConstrainedExecution;
using System.Threading;
using System.Threading.Tasks;

namespace Ozeki.Common
{
    public sealed class OldMediaTimer : IDisposable
    {
        private static IMediaTimer ms20MediaTimer;
        private static readonly ManualResetEventSlim Ms20ManulResetEventSlim;
        private static readonly Task ms20WorkerTask;
        private bool disposed;
        private static readonly ConcurrentDictionaryEx<OldMediaTimer, EventHandler> Ms20AllEventHandler;
        private static IMediaTimer ms30MediaTimer;
        private static readonly ManualResetEventSlim Ms30ManulResetEventSlim;
        private static readonly Task ms30WorkerTask;
        private static readonly ConcurrentDictionaryEx<OldMediaTimer, EventHandler> ms30AllEventHandler;
        private int period;

        static OldMediaTimer()
        {
            Ms20ManulResetEventSlim = new ManualResetEventSlim();
            Ms20AllEventHandler = new ConcurrentDictionaryEx<OldMediaTimer, EventHandler>();
            // The media timer is created and started inside the worker task, so class
            // initialization returns without waiting for that setup.
            ms20WorkerTask = Task.Factory.StartNew(() =>
            {
                ms20MediaTimer = MediaTimerFactoryWrapper.Instance.Create();
                ms20MediaTimer.Period = 20;
                ms20MediaTimer.Tick += m20MediaTimer_Tick;
                ms20MediaTimer.Start();

                while (true)
                {
                    Ms20ManulResetEventSlim.Wait();
                    // Resetting right after the wait means ticks that arrive while handlers run
                    // set the event again, giving exactly one more pass, so several ticks during a
                    // slow pass merge into one.
                    Ms20ManulResetEventSlim.Reset();
                    foreach (var eventHandlerPair in Ms20AllEventHandler)
                    {
                        var eventHandler = eventHandlerPair.Value;
                        // Each handler's exception is swallowed so one failing subscriber cannot
                        // end the loop or skip later subscribers on this tick.
                        try
                        {
                            if (eventHandler != null) eventHandler.Invoke(eventHandlerPair.Key, EventArgs.Empty);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }, TaskCreationOptions.LongRunning);

            Ms30ManulResetEventSlim = new ManualResetEventSlim();
            ms30AllEventHandler = new ConcurrentDictionaryEx<OldMediaTimer, EventHandler>();
            ms30WorkerTask = Task.Factory.StartNew(() =>
            {
                ms30MediaTimer = MediaTimerFactoryWrapper.Instance.Create();
                ms30MediaTimer.Period = 30;
                ms30MediaTimer.Tick += m30MediaTimer_Tick;
                ms30MediaTimer.Start();

                while (true)
                {
                    Ms30ManulResetEventSlim.Wait();
                    Ms30ManulResetEventSlim.Reset();
                    foreach (var eventHandlerPair in ms30AllEventHandler)
                    {
                        var eventHandler = eventHandlerPair.Value;
                        try
                        {
                            if (eventHandler != null) eventHandler.Invoke(eventHandlerPair.Key, EventArgs.Empty);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Runs on the media timer's callback and only signals the worker, so handler work stays
        /// off the timer.
        /// </summary>
        private static void m20MediaTimer_Tick(object sender, EventArgs e)
        {
            Ms20ManulResetEventSlim.Set();
        }

        private static void m30MediaTimer_Tick(object sender, EventArgs e)
        {
            Ms30ManulResetEventSlim.Set();
        }

        /// <summary>
        /// The Period setter validates the value, so anything other than 20 or 30 throws here; the
        /// instance gets no ticks until Start.
        /// </summary>
        public OldMediaTimer(Int32 period = 20)
        {
            this.Period = period;
        }

        ~OldMediaTimer()
        {
            this.Dispose(false);
        }

        private event EventHandler tick;

        /// <summary>
        /// The dictionaries hold the tick delegate as it was at registration, so handlers added
        /// after Start fire only once Start is called again or Period is set.
        /// </summary>
        public event EventHandler Tick
        {
            add { this.tick += value; }
            remove { this.tick -= value; }
        }

        public Boolean IsStarted { get; private set; }

        public Int32 Period
        {
            get { return this.period; }
            set
            {
                // A valid period set while started re-registers the instance under that period at
                // once.
                if (value == 20 || value == 30)
                {
                    this.period = value;
                    if (this.IsStarted) this.SetEventHandler();
                }
                else
                    throw new Exception("Media timer only support 20 or 30 ms period.");
            }
        }

        public void Start()
        {
            this.IsStarted = true;
            this.SetEventHandler();
        }

        /// <summary>
        /// Removes from both dictionaries whatever the period, so a stopped instance is no longer
        /// called on later passes.
        /// </summary>
        public void Stop()
        {
            if (!this.IsStarted) return;
            this.IsStarted = false;
            Ms20AllEventHandler.TryRemove(this);
            ms30AllEventHandler.TryRemove(this);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag makes repeated Dispose calls, or a later finalizer call, do nothing
        /// after the first Stop.
        /// </summary>
        private void Dispose(Boolean p)
        {
            if (this.disposed) return;
            this.Stop();
            this.disposed = true;
        }

        /// <summary>
        /// Removing from both dictionaries before adding keeps the instance in exactly one of them
        /// and replaces any older delegate with the current one; a null tick is stored as null and
        /// skipped by the worker.
        /// </summary>
        private void SetEventHandler()
        {
            if (this.period == 20)
            {
                ms30AllEventHandler.TryRemove(this);
                Ms20AllEventHandler.TryRemove(this);
                Ms20AllEventHandler.TryAdd(this, this.tick);
            }
            else
            {
                Ms20AllEventHandler.TryRemove(this);
                ms30AllEventHandler.TryRemove(this);
                ms30AllEventHandler.TryAdd(this, this.tick);
            }
        }
    }
}
