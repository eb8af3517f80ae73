using System;
using System.Collections.Generic;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Runs the request tasks of one call one after the other: a queued task starts only when the
    /// task before it has finished. A running task is kept in the call's request container under
    /// the ID its Init gives, so responses can be matched to it.
    /// </summary>
    public class CallRequestScheduler
    {
        private readonly Queue<ICallRequestTask> _queue;
        private readonly CallRequestTaskContainer _container;
        private readonly object _sync;
        private readonly ILog _logger;
        private ICallRequestTask _current;
        private bool _closed;

        /// <summary>
        /// Raised when a task becomes the running one, before it starts.
        /// </summary>
        public event EventHandler<GenericEventArgs<ICallRequestTask>> NextRequest;

        /// <summary>
        /// Raised when the running task has finished.
        /// </summary>
        public event EventHandler<GenericEventArgs<ICallRequestTask>> RequestFinished;

        public CallRequestScheduler(string loggerName, CallRequestTaskContainer container)
        {
            _queue = new Queue<ICallRequestTask>();
            _container = container;
            _sync = new object();
            _logger = LogManager.GetLogger(loggerName + ".Scheduler");
        }

        public void EnqueueRequest(ICallRequestTask task)
        {
            lock (_sync)
            {
                if (_closed)
                    return;
                _queue.Enqueue(task);
            }
        }

        /// <summary>
        /// Starts the next queued task if none is running. True when a task runs after the call
        /// (an earlier one, or the one started now); false when the queue is empty or the started
        /// task failed to start.
        /// </summary>
        public bool TryStartNextRequest()
        {
            ICallRequestTask task;
            lock (_sync)
            {
                if (_closed)
                    return false;
                if (_current != null)
                    return true;
                if (_queue.Count == 0)
                    return false;

                task = _queue.Dequeue();
                _current = task;
                task.RequestID = task.Init();
                if (task.RequestID != null)
                    _container.Add(task.RequestID, task);
                task.Finished += Task_Finished;
            }

            OnNextRequest(task);

            if (task.Start())
                return true;

            // A task that could not start is dropped so the queue does not stall.
            FinishTask(task);
            return false;
        }

        /// <summary>
        /// Drops the queued tasks; the running one is no longer followed.
        /// </summary>
        public void Close()
        {
            lock (_sync)
            {
                _closed = true;
                _queue.Clear();
                if (_current != null)
                {
                    _current.Finished -= Task_Finished;
                    _current = null;
                }
            }
        }

        private void Task_Finished(object sender, EventArgs e)
        {
            FinishTask((ICallRequestTask)sender);
            TryStartNextRequest();
        }

        private void FinishTask(ICallRequestTask task)
        {
            lock (_sync)
            {
                task.Finished -= Task_Finished;
                if (task.RequestID != null)
                    _container.RemoveRequest(task.RequestID);
                if (_current == task)
                    _current = null;
            }

            LogManager.LogWithCode(_logger, 0, new object[] { "Request finished: " + task.Type });
            var handler = RequestFinished;
            if (handler != null)
                handler(this, new GenericEventArgs<ICallRequestTask>(task));
        }

        private void OnNextRequest(ICallRequestTask task)
        {
            var handler = NextRequest;
            if (handler != null)
                handler(this, new GenericEventArgs<ICallRequestTask>(task));
        }
    }
}
