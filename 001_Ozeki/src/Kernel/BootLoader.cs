/*
 * Runs the kernel's start and stop under one lock and moves BootState through StartInProgress to
 * Started, or through StopInProgress to Stopped. The Requested events fire inside the lock before
 * the kernel call, and OnStartCompleted and OnExecutionHalted fire after the lock is released. A
 * Stop acts only after a Start has reached Started.
 */
using System;

namespace Ozeki
{
    /// <summary>
    /// Starts and stops the application kernel and tells the platform where it is through static
    /// events. A platform installs its own bootloader with SetInstance.
    /// </summary>
    public class BootLoader
    {
        public enum BootLoaderState
        {
            Stopped,
            StartInProgress,
            Started,
            StopInProgress
        }

        /// <summary>
        /// Guards BootState and the kernel hand-off, so a Stop cannot run while a Start is between
        /// its steps.
        /// </summary>
        static readonly object _sync = new object();
        static BootLoader _instance = new BootLoader();
        OzKernel _kernel;

        public static event EventHandler OnStartRequested;
        public static event EventHandler OnStartCompleted;
        public static event EventHandler OnStopRequested;
        public static event EventHandler OnExecutionHalted;

        public static BootLoaderState BootState { get; private set; } = BootLoaderState.Stopped;

        protected static void SetInstance(BootLoader instance)
        {
            _instance = instance;
        }

        internal static void Start(OzKernel kernel)
        {
            lock (_sync)
            {
                BootState = BootLoaderState.StartInProgress;
                OnStartRequested?.Invoke(_instance, EventArgs.Empty);
                // Stop reaches the kernel only through the current instance, so the kernel is kept
                // on whichever instance SetInstance installed.
                _instance._kernel = kernel;
                kernel.Start();
                BootState = BootLoaderState.Started;
            }
            OnStartCompleted?.Invoke(_instance, EventArgs.Empty);
        }

        public static void Stop()
        {
            lock (_sync)
            {
                // A Stop before any Start, or a second Stop, returns without raising any event.
                if (BootState != BootLoaderState.Started)
                    return;
                BootState = BootLoaderState.StopInProgress;
                OnStopRequested?.Invoke(_instance, EventArgs.Empty);
                _instance._kernel.Stop();
                BootState = BootLoaderState.Stopped;
            }
            OnExecutionHalted?.Invoke(_instance, EventArgs.Empty);
        }
    }
}
