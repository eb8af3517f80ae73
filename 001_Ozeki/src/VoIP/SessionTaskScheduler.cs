using System;
using System.Collections.Generic;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Runs the tasks of one PBX session (re-INVITEs, holds, transfers) one at a time: a task
    /// waits in the queue until the one before it has finished.
    /// </summary>
    internal class SessionTaskScheduler : ISessionTaskScheduler
    {
        private readonly Queue<AbstractSessionTask> _queue;
        private readonly object _sync;
        private readonly ILog _logger;
        private AbstractSessionTask _current;

        public SessionTaskScheduler(string sessionID)
        {
            _queue = new Queue<AbstractSessionTask>();
            _sync = new object();
            _logger = LogManager.GetLogger(Constants.Logger_PBX_Session + "." + sessionID + ".Tasks");
        }

        /// <summary>
        /// Queues the task, and executes it at once when no other task runs.
        /// </summary>
        public bool TryExecute(AbstractSessionTask task)
        {
            lock (_sync)
            {
                task.Finished += Task_Finished;
                _queue.Enqueue(task);
                if (_current != null)
                    return true;
            }

            ExecuteNextTask();
            return true;
        }

        /// <summary>
        /// Drops the running task and the queued ones.
        /// </summary>
        public void Reset()
        {
            lock (_sync)
            {
                if (_current != null)
                {
                    _current.Finished -= Task_Finished;
                    _current.Close();
                    _current = null;
                }

                foreach (var task in _queue)
                    task.Finished -= Task_Finished;
                _queue.Clear();
            }
        }

        /// <summary>
        /// Leaves the running task (finished, or its action failed) and executes the next queued
        /// one.
        /// </summary>
        public void ExecuteNextTask()
        {
            AbstractSessionTask next;
            lock (_sync)
            {
                if (_current != null)
                {
                    _current.Finished -= Task_Finished;
                    _current.Close();
                }

                _current = _queue.Count > 0 ? _queue.Dequeue() : null;
                next = _current;
            }

            if (next == null)
                return;

            LogManager.LogWithCode(_logger, 0, new object[] { "Executing task: " + next.Type + " " + next.Params });
            next.Execute();
        }

        private void Task_Finished(object sender, EventArgs e)
        {
            lock (_sync)
            {
                if (sender != _current)
                    return;
            }

            ExecuteNextTask();
        }
    }
}
