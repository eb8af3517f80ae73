/*
 * Runs one action per task while listening to the session's state changes; a subclass handler
 * calls OnFinished when the change it waits for arrives, which detaches the handler and raises
 * Finished at most once.
 */
using System;

namespace Ozeki.VoIP
{
	internal abstract class AbstractSessionTask
	{
		System.Action _action;

		bool _started;

		bool _finished;

		public event EventHandler Finished;

		protected IStatefulSession Session { get; private set; }

		public TaskType Type { get; private set; }

		public string Params { get; protected set; }

		object _sync;


		protected AbstractSessionTask(IStatefulSession session, TaskType type, System.Action action)
		{
			_sync = new object();

			Type = type;

			Session = session;

			_action = action;

			Params = string.Empty;
		}

		public void Execute()
		{
			lock (_sync)
			{
				if (_started)
				{
					return;
				}

				// With no session the action never runs and the task finishes at once.
				if (Session == null)
				{
					OnFinished();
					return;
				}

				// Subscribes before the action runs, so a state change raised during the action is
				// still seen.
				Session.SessionStateChanged += Session_SessionStateChanged;

				ExecuteAction();

				_started = true;
			}
		}

		protected void ExecuteAction()
		{
			_action();
		}

		protected void OnFinished()
		{
			lock (_sync)
			{
				if (_finished)
				{
					return;
				}

				_finished = true;

				if (Session != null)
				{
					Session.SessionStateChanged -= Session_SessionStateChanged;
				}
			}

			var h = Finished;
			if (h != null)
			{
				h(this, null);
			}
		}

		protected abstract void Session_SessionStateChanged(object sender, SessionStateChangeEventArgs e);

		/// <summary>
		/// Only detaches the state handler; it neither sets _finished nor raises Finished.
		/// </summary>
		internal void Close()
		{
			lock (_sync)
			{
				if (_finished)
				{
					return;
				}

				Session.SessionStateChanged -= Session_SessionStateChanged;
			}
		}
	}
}
