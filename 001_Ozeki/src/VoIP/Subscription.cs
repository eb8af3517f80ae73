using System;
using System.Threading;
using System.Timers;
using Ozeki.Common;
using Ozeki.Network;
using Timer = System.Timers.Timer;

namespace Ozeki.VoIP {
	/// <summary>
	/// Holds the common representation of a SIP Subscription.
	/// </summary>
	public class Subscription : IDisposable {
		/// <summary>
		/// EventID value meaning "no id parameter". GetEventID returns it when the Event header
		/// carries no parseable "id", and SubscriptionID treats it as matching any id.
		/// </summary>
		internal const int DefaultEventID = 0;
		internal const int DefaultExpires = 30;
		private Timer _refreshTimer;
		/// <summary>
		/// Seconds before expiry at which a UAC-side refresh fires.
		/// </summary>
		private int _refreshBefore = 10;
		private bool _needRefresh;
		/// <summary>
		/// Highest NOTIFY CSeq accepted so far. Later notifies must carry a strictly greater value.
		/// </summary>
		private int _lastNotifyCSeq;

		private object _sync;

		private ILog _logger;

		private bool _unsubscribing;


		/// <summary>
		/// The unique identifier of the subscription. It is used on the GUI layer and in the <see cref="SubscriptionContainer"/>.
		/// </summary>
		public string ID { get; private set; }

		/// <summary>
		/// The <see cref="DialogID"/> of the subscription assigned by the stack.
		/// </summary>
		public DialogID DialogID { get; set; }

		/// <summary>
		/// An optional field of a <see cref="Subscription"/> that is unique for the subscribing <see cref="UserAgent"/> among the same <see cref="Subscription"/>s.
		/// </summary>
		public int EventID { get; internal set; }

		/// <summary>
		/// The type of the event the subscription subscribes to (e.g. "presence").
		/// </summary>
		public string EventType { get; private set; }

		/// <summary>
		/// Current state of the subscription.
		/// </summary>
		public SubscriptionState State { get; private set; }

		/// <summary>
		/// Reason why the <see cref="Subscription"/> has terminated.
		/// </summary>
		public TerminationReason? TerminationReason { get; private set; }

		/// <summary>
		/// Side of the subscription (can be UAC or UAS).
		/// </summary>
		public SIPDialogSide Side { get; private set; }
		/// <summary>
		/// IUserAgent owner of the subscription.
		/// </summary>
		public IUserAgentInstance Owner { get; private set; }
		/// <summary>
		/// SIP account of the subscriber.
		/// </summary>
		public SIPAddress Account { get; private set; }
		/// <summary>
		/// The contact URI of the participating account which subscribed.
		/// </summary>
		public SIPAddress ContactAddress { get; private set; }
		/// <summary>
		/// Transport information of the current <see cref="Subscription"/>.
		/// </summary>
		public TransportInfo TransportInfo { get; private set; }
		/// <summary>
		/// Phone number (URI) of the presentity.
		/// </summary>
		public string PhoneNumber { get; private set; }
		public int Expires { get; private set; }

		/// <summary>
		/// Gets the interval (in seconds) of the refresh timer.
		/// </summary>
		protected int ExpiresTimerInterval {
			// A UAS waits out the full period. A UAC fires _refreshBefore seconds early so its
			// refresh goes out before the subscription lapses. Example: Expires 30 gives 30 s for
			// a UAS and 20 s for a UAC.
			get {
				if (Side == SIPDialogSide.UAS) {
					return Expires;
				}

				return Expires - _refreshBefore;
			}
		}

		public event EventHandler RefreshTimerElapsed;
		
		
		public event EventHandler<EventPackage> NotificationReceived;
		
		
		/// <summary>
		/// For subscription-notify type events there is an exchange of NOTIFY messages. 
		/// This method informs subscribed listeners that an event package is "ready" to send.
		/// </summary>
		public event EventHandler<EventPackage> NotificationSendIndication;

		/// <summary>
		/// Called when a subscription changes status, opt. with reason.
		/// </summary>
		public event EventHandler<SubscriptionStateChangeEventArgs> StateChanged;

		/// <summary>
		/// Creates a new instance of a Subcription object. A subscription is used to receive notifies from a notifier.
		/// </summary>
		public Subscription(IUserAgentInstance owner, string id, DialogID dialogID, SIPAddress account,
			SIPAddress contact, TransportInfo transport, string eventType, SIPDialogSide side,
			int expires = DefaultExpires, int eventId = DefaultEventID, bool refresh = true, string phoneNumber = "") {

			Owner = owner;
			ID = id;
			DialogID = dialogID;
			EventID = eventId;
			Account = account;
			ContactAddress = contact;
			EventType = eventType;
			Expires = expires;
			TransportInfo = transport;
			State = SubscriptionState.Initialized;
			Side = side;
			PhoneNumber = phoneNumber;
			_needRefresh = refresh;

			_logger = LogManager.GetLogger(string.Format("SIP.Subscription.{0}", SIPLogSource.GetCompactCallID(id)));
			LogManager.LogWithCode(_logger, 38000, Account, eventType, side, expires, eventId, refresh);

			// Only the local copy changes here; the Expires property already holds the caller's
			// value. The substituted 30 reaches SetExpires below.
			if (expires == 0)
				expires = DefaultExpires;

			_refreshTimer = new Timer();
			// Uses the Expires property set above, so the side and expiry must be assigned before
			// this point.
			if (ExpiresTimerInterval <= 0)
				Expires = DefaultExpires;
			_refreshTimer.Interval = ExpiresTimerInterval * 1000;
			_refreshTimer.Elapsed += RefreshTimer_Elapsed;

			_sync = new object();

			// Must run after _sync is created, because SetExpires locks on it.
			SetExpires(expires);
		}

		/// <summary>
		/// Sets the new expires value.
		/// </summary>
		internal void SetExpires(int expires) {
			lock (_sync) {
				if (Expires != expires) {
					Expires = expires;
					LogManager.LogWithCode(_logger, 38001, expires);
				}

				// Zero marks an unsubscribe. The timer keeps its current interval, and the next
				// tick terminates the subscription instead of refreshing it.
				if (expires == 0) {
					//it's unsubscribing
					_unsubscribing = true;
					return;
				}

				if (!_needRefresh)
					return;

				// A UAC with Expires 10 or less would get a zero or negative interval, which
				// System.Timers.Timer rejects. Falling back to 30 gives a 20 s interval.
				if (ExpiresTimerInterval <= 0)
					Expires = DefaultExpires;

				_refreshTimer.Interval = ExpiresTimerInterval * 1000;
				// Stop then Start restarts the countdown from the full new interval instead of
				// leaving the old one running.
				_refreshTimer.Stop();
				_refreshTimer.Start();
				LogManager.LogWithCode(_logger, 38003);
			}
		}

		/// <summary>
		/// Sets the new state for subscription.
		/// </summary>
		/// <param name="newState">New and current state.</param>
		/// <param name="reason">Reason (optional) of refusion or termination.</param>
		/// <param name="raiseEvent">Calls <see cref="OnStateChanged"/> if event is true.</param>
		public void SetState(SubscriptionState newState, TerminationReason? reason = null, bool raiseEvent = true) {
			lock (_sync) {
				// Setting the current state again is a no-op and raises no event.
				if (State == newState)
					return;

				LogManager.LogWithCode(_logger, 38002, newState);
				State = newState;
				TerminationReason = reason;

				// Neutral, Pending and Active keep the refresh timer running. Every other state
				// stops it.
				if (State.IsActive()) {
					if (_needRefresh)
						StartRefreshTimer();
				} else {
					StopRefreshTimer();
				}
			}

			// Raised outside the lock, so handlers can call back into this object.
			if (raiseEvent)
				OnStateChanged();
		}

		/// <summary>
		/// Receives a notification.
		/// </summary>
		internal void ReceiveNotification(EventPackage eventPackage, int cSeq) {
			lock (_sync) {
				//we are only accepting notifiers
				if (Side == SIPDialogSide.UAS)
					return;

				//inorder to avoid unchronologic notifications
				if (_lastNotifyCSeq >= cSeq)
					return;

				_lastNotifyCSeq = cSeq;
			}

			//ignore empty notifies
			if (string.IsNullOrEmpty(eventPackage.Body))
				return;

			LogManager.LogWithCode(_logger, 38006, eventPackage.ContentType, eventPackage.Body);
			OnNotificationReceived(eventPackage);
		}

		/// <summary>
		/// Callback method which handles the <see cref="_refreshTimer"/>'s interval's expiring event.
		/// </summary>
		private void RefreshTimer_Elapsed(object sender, ElapsedEventArgs e) {
			lock (_sync) {
				// SetState takes _sync again on the same thread, which Monitor allows. It raises
				// StateChanged while still inside this lock.
				if (_unsubscribing) {
					SetState(SubscriptionState.Terminated);
					return;
				}

				if (!State.IsActive())
					return;
			}

			LogManager.LogWithCode(_logger, 38008);
			// Raised outside the lock so a refresh handler can call SetExpires or SetState.
			OnRefreshTimerElapsed();
		}

		/// <summary>
		/// Gets timer expiring time.
		/// </summary>
		internal int GetRemainingExpires() {
			// Returns the configured period, not the time left on the timer.
			return Expires;
		}

		/// <summary>
		/// Starts the refresh timer.
		/// </summary>
		private void StartRefreshTimer() {
			if (_refreshTimer.Enabled)
				return;

			_refreshTimer.Start();
			LogManager.LogWithCode(_logger, 38004);
		}

		/// <summary>
		/// Stops the refresh timer.
		/// </summary>
		private void StopRefreshTimer() {
			if (!_refreshTimer.Enabled)
				return;

			_refreshTimer.Stop();
			LogManager.LogWithCode(_logger, 38005);
		}

		private void OnRefreshTimerElapsed() {
			// Copying to a local keeps the invocation stable if a handler unsubscribes
			// concurrently.
			var elapsed = RefreshTimerElapsed;
			elapsed?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Raises event when a new notification is received.
		/// </summary>
		/// <param name="eventPackage">Content of the notification.</param>
		private void OnNotificationReceived(EventPackage eventPackage) {
			var received = NotificationReceived;
			received?.Invoke(this, eventPackage);
		}

		/// <summary>
		/// Raises event when the state of the subscription is changed.
		/// </summary>
		public void OnStateChanged() {
			var changed = StateChanged;
			changed?.Invoke(this, new SubscriptionStateChangeEventArgs(State, TerminationReason));
		}

		#region Dispose pattern

		/// <summary>
		/// Disposes the instance of <see cref="Subscription"/>.
		/// </summary>
		public void Dispose(bool disposing) {
			// On the finalizer path the timer is left alone, since it may already be finalized.
			if (disposing) {
				if (_refreshTimer != null) {
					_refreshTimer.Elapsed -= RefreshTimer_Elapsed;
					_refreshTimer.Dispose();
				}
			}

			LogManager.LogWithCode(_logger, 38007);
		}

		public void Dispose() {
			Dispose(true);
		}


		~Subscription() {
			Dispose(false);
			GC.SuppressFinalize(this);
		}

		#endregion

		public void SendNotify(string contentType, string notification) {
			var handler = NotificationSendIndication;
			handler?.Invoke(this, new EventPackage(EventType, contentType, notification));
		}
	}
}
