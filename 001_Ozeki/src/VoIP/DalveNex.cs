/*
 * Sends DTMF digits as RTP events, builds local call objects, turns SIP INVITE responses and SDP
 * direction attributes into call and hold states, and picks a local address and NAT setting for a
 * media channel. RTPEventSender keeps a map of active signals that a timer updates and sends
 * again, all under one lock. CallStateManager guards state transitions, queues each accepted
 * change and delivers the queue in order through CallStateChanged. CallStateHelper and
 * HoldStateHelper only compute results; applying them is left to the caller.
 */
using Ozeki.Common;
using Ozeki.Media;
using Ozeki.Network;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

namespace Ozeki.VoIP
{
	/// <summary>
	/// Sends DTMF events on a media channel. StartDtmf sends the first packet and starts the timer.
	/// Each tick sends every active signal again with a longer duration. StopDtmf sends the end
	/// packet. The closed flag is read outside the lock as a fast exit and read again inside,
	/// because Close can run between the two reads.
	/// </summary>
	internal class RTPEventSender
	{
		public RTPEventSender(int packetizationTime)
		{
			// Each tick adds this amount to every active signal's duration, and a new signal
			// starts at it.
			this._signalDuration = 160;
			this._volume = 10;
			this._sync = new object();
			this._outgoingEvents = new Dictionary<int, int>();
			this.InitTimer(packetizationTime);
		}

		private void InitTimer(int packetizationTime)
		{
			this._packetSendTimer = new MediaTimer(packetizationTime);
			this._packetSendTimer.Tick += this.PacketTimer_Elapsed;
		}

		/// <summary>
		/// Returns false if the sender is closed, no channel is set yet, or the signal is already
		/// active. Only the first signal of a burst resets the clock, sends a packet at once and
		/// starts the timer. For example, Start(5) with nothing active stores 5→160, sends at once
		/// and starts ticking. A later Start(7) only stores 7→160, and the next tick includes it.
		/// </summary>
		public bool StartDtmf(int signal)
		{
			if (this.closed == 1)
			{
				return false;
			}
			lock (this._sync)
			{
				if (this.closed == 1)
				{
					return false;
				}
				if (this._mediaChannel == null)
				{
					return false;
				}
				if (this._outgoingEvents == null)
				{
					this._outgoingEvents = new Dictionary<int, int>();
				}
				if (this._outgoingEvents.ContainsKey(signal))
				{
					return false;
				}
				// True when this is the first active signal, so it is the one that starts the
				// burst.
				bool flag2 = this._outgoingEvents.Count == 0;
				this._outgoingEvents.Add(signal, this._signalDuration);
				if (flag2)
				{
					// A new time base is made for each burst. Ticks advance it, and SendSignal
					// reads its timestamps.
					this.timeMapper = new TimeMapper(1000, 0U);
					InternalDtmfSignal internalDtmfSignal = new InternalDtmfSignal(signal, false, this._volume, this._signalDuration);
					byte[] data = internalDtmfSignal.Encode();
					this.SendSignal(data);
					if (this._packetSendTimer == null)
					{
						this.InitTimer(20);
					}
					this._packetSendTimer.Start();
				}
				return true;
			}
		}

		/// <summary>
		/// Returns the duration built up for the signal, or 0 if it is closed or was never started.
		/// The timer keeps running, and the next tick that finds the map empty stops it. Example:
		/// Start, then two ticks, gives 160→320→480, so Stop returns 480.
		/// </summary>
		public int StopDtmf(int signal)
		{
			if (this.closed == 1)
			{
				return 0;
			}
			lock (this._sync)
			{
				if (this.closed == 1)
				{
					return 0;
				}
				if (!this._outgoingEvents.ContainsKey(signal))
				{
					return 0;
				}
				// The end packet reports the full duration built up, not the per-tick step.
				int num = this._outgoingEvents[signal];
				this._outgoingEvents.Remove(signal);
				InternalDtmfSignal internalDtmfSignal = new InternalDtmfSignal(signal, true, this._volume, num);
				byte[] data = internalDtmfSignal.Encode();
				// The end marker is sent three times, so the peer still gets it if one or two
				// copies are lost.
				this.SendSignal(data);
				this.SendSignal(data);
				this.SendSignal(data);
				return num;
			}
		}

		/// <summary>
		/// Must be called before StartDtmf, which refuses while no channel is set. It is taken
		/// under the lock so a tick never sees a channel paired with the wrong payload type.
		/// </summary>
		public void UpdateChannels(IMediaChannel mediaChannel, int remotePayloadType)
		{
			lock (this._sync)
			{
				this._mediaChannel = mediaChannel;
				this._remotePayloadType = remotePayloadType;
			}
		}

		/// <summary>
		/// Interlocked.Exchange lets the body run only once. The sender closes the media channel
		/// itself, and it nulls the timer, which stops any tick that is still running.
		/// </summary>
		public void Close()
		{
			lock (this._sync)
			{
				if (Interlocked.Exchange(ref this.closed, 1) == 0)
				{
					if (this._mediaChannel != null)
					{
						this._mediaChannel.Close();
					}
					if (this._outgoingEvents != null)
					{
						this._outgoingEvents.Clear();
					}
					if (this._packetSendTimer != null)
					{
						this._packetSendTimer.Stop();
						this._packetSendTimer.Tick -= this.PacketTimer_Elapsed;
						this._packetSendTimer.Dispose();
						this._packetSendTimer = null;
					}
				}
			}
		}

		/// <summary>
		/// Callers already hold the lock. The timestamp needs timeMapper, which StartDtmf creates
		/// before any event can be active, so StopDtmf and ticks only get here after that.
		/// </summary>
		private void SendSignal(byte[] data)
		{
			if (this._mediaChannel == null)
			{
				return;
			}
			AudioData dtmfSignalPacket = new AudioData(new AudioFormat(), data, this.timeMapper.SystemTime);
			this._mediaChannel.SendRTPEvent(this._remotePayloadType, dtmfSignalPacket);
		}

		/// <summary>
		/// Moves the clock forward one timer period. It then either stops the timer when no signal
		/// is active, or joins the updated packets of all active signals into a single send.
		/// </summary>
		private void PacketTimer_Elapsed(object sender, EventArgs e)
		{
			lock (this._sync)
			{
				if (this._packetSendTimer == null)
				{
					return;
				}
				this.timeMapper.IncrementExternalTime(this._packetSendTimer.Period);
				if (this._outgoingEvents.Count == 0)
				{
					this._packetSendTimer.Stop();
				}
				else
				{
					// The starting capacity assumes four bytes per encoded signal; the list grows
					// if Encode returns more.
					List<byte> list = new List<byte>(this._outgoingEvents.Count * 4);
					// The keys are copied first so the dictionary is not changed while it is being
					// enumerated.
					List<int> list2 = new List<int>();
					foreach (KeyValuePair<int, int> keyValuePair in this._outgoingEvents)
					{
						list2.Add(keyValuePair.Key);
					}
					foreach (int num in list2)
					{
						this._outgoingEvents[num] += this._signalDuration;
						InternalDtmfSignal internalDtmfSignal = new InternalDtmfSignal(num, false, this._volume, this._outgoingEvents[num]);
						byte[] collection = internalDtmfSignal.Encode();
						list.AddRange(collection);
					}
					this.SendSignal(list.ToArray());
				}
			}
		}

		private IMediaChannel _mediaChannel;

		private TimeMapper timeMapper;

		private MediaTimer _packetSendTimer;

		/// <summary>
		/// Maps each active signal to its total duration so far.
		/// </summary>
		private Dictionary<int, int> _outgoingEvents;

		private int _volume;

		private int _signalDuration;

		private int _remotePayloadType;

		private object _sync;

		/// <summary>
		/// 0 while open and 1 after Close. It is an int so Interlocked can swap it.
		/// </summary>
		private int closed;
	}

	/// <summary>
	/// Each call gets a new media session made for its SRTP mode, and the call is returned inside a
	/// LocalCallWrapper.
	/// </summary>
	public class LocalCallFactory : ILocalCallFactory
	{
		public LocalCallFactory(DependencyContainer container)
		{
			this._idFactory = container.Resolve<IIDFactory>();
			this._mediaSessionFactory = container.Resolve<IMediaSessionFactory>();
		}

		/// <summary>
		/// A null callID gets a new one. This changes the caller's DialParameters: a missing SRTP
		/// mode becomes None, and an empty caller ID becomes the owner's extension ID.
		/// </summary>
		public AbstractLocalCall CreateOutgoingCall(DialParameters dialParams, IExtensionBase owner, string callID = null)
		{
			callID = (callID ?? this._idFactory.CreateCallID());
			if (dialParams.SRTPMode == null)
			{
				dialParams.SRTPMode = new Nullable<SRTPMode>(SRTPMode.None);
			}
			if (string.IsNullOrEmpty(dialParams.DialInfo.CallerID))
			{
				ExDialInfo.SetCallerID(dialParams.DialInfo, owner.ExtensionID);
			}
			IMediaSession mediaSession = this._mediaSessionFactory.CreateMediaSession(dialParams.SRTPMode.Value);
			return new LocalCallWrapper(LocalCall.CreateOutgoing(owner, callID, dialParams, mediaSession));
		}

		/// <summary>
		/// Always makes a new call ID. Unlike an outgoing call, it does not fill in the caller ID.
		/// </summary>
		public AbstractLocalCall CreateIncomingCall(DialParameters dialParams, IExtensionBase owner, bool sendRinging)
		{
			string callID = this._idFactory.CreateCallID();
			if (dialParams.SRTPMode == null)
			{
				dialParams.SRTPMode = new Nullable<SRTPMode>(SRTPMode.None);
			}
			IMediaSession mediaSession = this._mediaSessionFactory.CreateMediaSession(dialParams.SRTPMode.Value);
			return new LocalCallWrapper(LocalCall.CreateIncoming(owner, callID, dialParams, sendRinging, mediaSession));
		}

		/// <summary>
		/// Keeps the SIP call's own Call-ID. Media types are the SDP's active types, or an empty
		/// list when there is no SDP.
		/// </summary>
		public AbstractLocalCall CreateIncomingCall(SIPCall sipCall, IExtensionBase owner, SRTPMode srtpMode, bool sendRinging)
		{
			DialParameters dialParameters = new DialParameters(sipCall.DialInfo);
			dialParameters.MediaTypes = new List<MediaType>();
			if (sipCall.MediaDescription != null)
			{
				dialParameters.MediaTypes = sipCall.MediaDescription.ActiveMediaTypes;
			}
			dialParameters.SRTPMode = new Nullable<SRTPMode>(srtpMode);
			return new LocalCallWrapper(LocalCall.CreateIncoming(owner, sipCall.CallID, dialParameters, sendRinging, this._mediaSessionFactory.CreateMediaSession(srtpMode)));
		}

		private IIDFactory _idFactory;

		private IMediaSessionFactory _mediaSessionFactory;
	}

	public class CallStateHelperResult
	{
		public CallState? CallState { get; set; }

		public CallError? CallError { get; set; }

		public string ReasonPhrase { get; set; }

		public bool NoStateChange { get; set; } = false;
	}

	/// <summary>
	/// Turns an INVITE response into a requested state, an error, or no change. The caller applies
	/// the result.
	/// </summary>
	public class CallStateHelper
	{
		/// <summary>
		/// Sorts by status class: below 200, 2xx, 3xx, and everything from 400 up.
		/// </summary>
		public static CallStateHelperResult OnInviteResponseReceived(InviteResponseArgs args)
		{
			int statusCode = args.StatusCode;
			if (statusCode < 200)
			{
				return CallStateHelper.ProvisionalResponse(args);
			}
			if (statusCode < 300)
			{
				return CallStateHelper.SuccesfulResponse(args);
			}
			if (statusCode < 400)
			{
				return CallStateHelper.Redirection(args);
			}
			return CallStateHelper.Failure(args);
		}

		/// <summary>
		/// Any code below 200 that is not 181 or 182 gives Ringing, or RingingWithEarlyMedia when
		/// an SDP body is present. For example, 183 with SDP gives early media, and 100 without SDP
		/// gives Ringing.
		/// </summary>
		private static CallStateHelperResult ProvisionalResponse(InviteResponseArgs args)
		{
			CallStateHelperResult callStateHelperResult = new CallStateHelperResult();
			int statusCode = args.StatusCode;
			if (statusCode == 182)
			{
				callStateHelperResult.CallState = new Nullable<CallState>(CallState.Queued);
				return callStateHelperResult;
			}
			if (statusCode == 181)
			{
				callStateHelperResult.CallState = new Nullable<CallState>(CallState.Forwarding);
				return callStateHelperResult;
			}
			if (args.MediaDescription != null)
			{
				callStateHelperResult.CallState = new Nullable<CallState>(CallState.RingingWithEarlyMedia);
				return callStateHelperResult;
			}
			callStateHelperResult.CallState = new Nullable<CallState>(CallState.Ringing);
			return callStateHelperResult;
		}

		/// <summary>
		/// An empty result: no state, no error, and NoStateChange false.
		/// </summary>
		private static CallStateHelperResult SuccesfulResponse(InviteResponseArgs args)
		{
			return new CallStateHelperResult();
		}

		/// <summary>
		/// A redirect without a Contact is treated as BadRequest. With a Contact, it gives
		/// Forwarded and a reason built from that contact's user and address.
		/// </summary>
		private static CallStateHelperResult Redirection(InviteResponseArgs args)
		{
			if (args.Contact == null)
			{
				return new CallStateHelperResult
				{
					CallError = new Nullable<CallError>(CallError.BadRequest)
				};
			}
			return new CallStateHelperResult
			{
				CallState = new Nullable<CallState>(CallState.Forwarded),
				ReasonPhrase = string.Format("Forwarded to: {0}@{1}", args.Contact.UserName, args.Contact.Address)
			};
		}

		/// <summary>
		/// A mid-dialog failure that does not end the dialog leaves the call as it is. 487 gives
		/// Cancelled and 486 gives Busy. Any other code is cast to CallError when the enum defines
		/// that number, so members whose values match status codes map directly. Undefined codes
		/// fall back to BadRequest.
		/// </summary>
		private static CallStateHelperResult Failure(InviteResponseArgs args)
		{
			CallStateHelperResult callStateHelperResult = new CallStateHelperResult();
			int statusCode = args.StatusCode;
			if (args.IsMidDialogResponse && !ResponseCodeHelper.IsMidDialogTerminateResponse(args.StatusCode))
			{
				callStateHelperResult.NoStateChange = true;
				return callStateHelperResult;
			}
			if (statusCode == 487)
			{
				callStateHelperResult.CallState = new Nullable<CallState>(CallState.Cancelled);
				return callStateHelperResult;
			}
			if (statusCode == 486)
			{
				callStateHelperResult.CallState = new Nullable<CallState>(CallState.Busy);
				return callStateHelperResult;
			}
			CallError callError = VoIP.CallError.BadRequest;
			if (Enum.IsDefined(typeof(CallError), statusCode))
			{
				callError = (CallError)statusCode;
			}
			callStateHelperResult.CallError = new Nullable<CallError>(callError);
			return callStateHelperResult;
		}
	}

	/// <summary>
	/// Holds the current call state and delivers state changes as events. Property setters raise
	/// PropertyChanged at once, while CallStateChanged args go through a queue first.
	/// </summary>
	public class CallStateManager : INotifyPropertyChanged
	{
		public CallState CallState
		{
			get
			{
				return this.callState;
			}
			private set
			{
				this.callState = value;
				this.OnPropertyChanged("CallState");
			}
		}

		public string ReasonOfState
		{
			get
			{
				return this.reasonOfState;
			}
			private set
			{
				this.reasonOfState = value;
				this.OnPropertyChanged("ReasonOfState");
			}
		}

		public bool IsAnswered
		{
			get
			{
				return this.isAnswered;
			}
			private set
			{
				this.isAnswered = value;
				this.OnPropertyChanged("IsAnswered");
			}
		}

		public CallError CallError { get; private set; }

		public CallState PrevState { get; private set; }

		public CallStateManager(ILog logger)
		{
			this._logger = logger;
			this._callStateQueue = new ConcurrentQueue<CallStateChangedArgs>();
		}

		/// <summary>
		/// Changes the state without queueing or raising CallStateChanged, though PropertyChanged
		/// still fires. Its only guard stops an ended call from going back to ringing or in-call.
		/// </summary>
		internal void SetSilentState(CallState newCallState, string reason)
		{
			if (this.CallState.IsCallEnded() && (newCallState.IsRinging() || newCallState.IsInCall()))
			{
				return;
			}
			this.PrevState = this.CallState;
			this.CallState = newCallState;
			this.ReasonOfState = reason;
		}

		/// <summary>
		/// Ignores a change to the same state, a return from ended to ringing or in-call, and a
		/// move back to setup or ringing once the call is in call or ended. The first entry into an
		/// in-call state queues Answered before it. For example, Ringing→InCall queues
		/// Ringing→Answered and then Answered→InCall.
		/// </summary>
		public virtual void SetState(CallState newCallState, int statusCode, string reason, bool raiseEvent = true)
		{
			if (newCallState == this.CallState)
			{
				return;
			}
			if (this.CallState.IsCallEnded() && (newCallState.IsRinging() || newCallState.IsInCall()))
			{
				return;
			}
			if ((newCallState.IsInSetupCall() || newCallState.IsRinging()) && (this.CallState.IsInCall() || this.CallState.IsCallEnded()))
			{
				return;
			}
			if (!this.IsAnswered && this.CallState != CallState.Answered && newCallState.IsInCall())
			{
				// Set before the recursive call, so that call cannot insert Answered a second
				// time.
				this.IsAnswered = true;
				// Queued without draining. The outer call's OnCallStateChanged then delivers both
				// entries in order.
				this.SetState(CallState.Answered, statusCode, reason, false);
			}
			LogManager.LogWithCode(this._logger, 70005, new object[]
			{
				this.CallState,
				newCallState
			});
			this.PrevState = this.CallState;
			this.CallState = newCallState;
			this.ReasonOfState = reason;
			this._callStateQueue.Enqueue(new CallStateChangedArgs(this.PrevState, newCallState, statusCode, reason, VoIP.CallError.NoError));
			// With raiseEvent false, the entry stays queued until something calls
			// OnCallStateChanged.
			if (!raiseEvent)
			{
				return;
			}
			this.OnCallStateChanged();
		}

		/// <summary>
		/// Only the first error is recorded; later calls do nothing. It goes through AddCallState,
		/// so SetState's transition guards do not apply.
		/// </summary>
		public virtual void SetCallError(CallError callError, int statusCode, string reason, bool raiseEvent = true)
		{
			if (this.errorAdded)
			{
				return;
			}
			this.errorAdded = true;
			this.AddCallState(CallState.Error, statusCode, reason, callError);
			if (!raiseEvent)
			{
				return;
			}
			this.OnCallStateChanged();
		}

		private void AddCallState(CallState newState, int statusCode, string reason, CallError error = VoIP.CallError.NoError)
		{
			this.PrevState = this.CallState;
			this.CallState = newState;
			this.ReasonOfState = reason;
			this.CallError = error;
			this._callStateQueue.Enqueue(new CallStateChangedArgs(this.PrevState, newState, statusCode, reason, error));
		}

		/// <summary>
		/// Takes one entry, raises the event and calls itself until the queue is empty, so the
		/// recursion is as deep as the queue is long. A handler that queues more changes has them
		/// delivered in the same pass.
		/// </summary>
		public void OnCallStateChanged()
		{
			CallStateChangedArgs callStateChangedArgs;
			this._callStateQueue.TryDequeue(out callStateChangedArgs);
			if (callStateChangedArgs == null)
			{
				return;
			}
			LogManager.LogWithCode(this._logger, 70006, new object[]
			{
				callStateChangedArgs.State
			});
			EventHandler<CallStateChangedArgs> callStateChanged = this.CallStateChanged;
			if (callStateChanged != null)
			{
				callStateChanged(this, callStateChangedArgs);
			}
			this.OnCallStateChanged();
		}

		public event EventHandler<CallStateChangedArgs> CallStateChanged;

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(string propertyName)
		{
			PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
			if (propertyChanged != null)
			{
				propertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		private ILog _logger;

		private ConcurrentQueue<CallStateChangedArgs> _callStateQueue;

		private bool errorAdded;

		private CallState callState;

		private string reasonOfState;

		private bool isAnswered;
	}

	public class HoldStateParams
	{
		public CallState CallState { get; private set; }

		public string ReasonPhrase { get; private set; }

		public HoldStateParams(CallState callState, string reason)
		{
			this.CallState = callState;
			this.ReasonPhrase = reason;
		}
	}

	/// <summary>
	/// Works out the hold state and reason from the local and remote SDP directions and the current
	/// state. When both sides are SendReceive, every method returns InCall.
	/// </summary>
	public class HoldStateHelper
	{
		/// <summary>
		/// From InCall or ringing, a local SendOnly or Inactive gives LocalHeld. From RemoteHeld,
		/// local SendOnly with remote Inactive gives InactiveHeld. States other than InCall,
		/// ringing and the three held states fall back to InCall.
		/// </summary>
		public static HoldStateParams GetHoldStateLocalOffer(CommunicationMode localCM, CommunicationMode remoteCM, CallState callState)
		{
			if (localCM == CommunicationMode.SendReceive && remoteCM == CommunicationMode.SendReceive)
			{
				return new HoldStateParams(CallState.InCall, HoldStateHelper.inCallReason);
			}
			if (callState == CallState.InCall || callState.IsRinging())
			{
				if (localCM == CommunicationMode.SendOnly || localCM == CommunicationMode.Inactive)
				{
					return new HoldStateParams(CallState.LocalHeld, HoldStateHelper.localHoldReason);
				}
				if (localCM == CommunicationMode.ReceiveOnly)
				{
					return new HoldStateParams(CallState.InCall, HoldStateHelper.inCallReason);
				}
			}
			if (callState == CallState.LocalHeld)
			{
				if (localCM == CommunicationMode.SendReceive && (remoteCM == CommunicationMode.SendOnly || remoteCM == CommunicationMode.Inactive))
				{
					return new HoldStateParams(CallState.RemoteHeld, HoldStateHelper.remoteHoldReason);
				}
				return new HoldStateParams(CallState.LocalHeld, HoldStateHelper.localHoldReason);
			}
			else if (callState == CallState.RemoteHeld)
			{
				if ((localCM == CommunicationMode.SendOnly || localCM == CommunicationMode.Inactive) && (remoteCM == CommunicationMode.Inactive || remoteCM == CommunicationMode.SendOnly))
				{
					return new HoldStateParams(CallState.InactiveHeld, HoldStateHelper.inactiveHoldReason);
				}
				if ((localCM == CommunicationMode.SendOnly || localCM == CommunicationMode.Inactive) && (remoteCM == CommunicationMode.ReceiveOnly || remoteCM == CommunicationMode.SendReceive))
				{
					return new HoldStateParams(CallState.LocalHeld, HoldStateHelper.localHoldReason);
				}
				return new HoldStateParams(CallState.RemoteHeld, HoldStateHelper.remoteHoldReason);
			}
			else
			{
				if (callState == CallState.InactiveHeld)
				{
					if (localCM == CommunicationMode.SendReceive)
					{
						return new HoldStateParams(CallState.RemoteHeld, HoldStateHelper.remoteHoldReason);
					}
					return new HoldStateParams(CallState.InactiveHeld, HoldStateHelper.inactiveHoldReason);
				}
				return new HoldStateParams(CallState.InCall, HoldStateHelper.inCallReason);
			}
		}

		/// <summary>
		/// From InCall or ringing, any remote direction except ReceiveOnly gives RemoteHeld. From
		/// LocalHeld, a remote SendOnly or Inactive becomes InactiveHeld. From InactiveHeld, a
		/// remote SendReceive drops to LocalHeld.
		/// </summary>
		public static HoldStateParams GetHoldStateRemoteOffer(CommunicationMode localCM, CommunicationMode remoteCM, CallState callState)
		{
			if (remoteCM == CommunicationMode.SendReceive && localCM == CommunicationMode.SendReceive)
			{
				return new HoldStateParams(CallState.InCall, HoldStateHelper.inCallReason);
			}
			if (callState == CallState.InCall || callState.IsRinging())
			{
				if (remoteCM == CommunicationMode.ReceiveOnly)
				{
					return new HoldStateParams(CallState.InCall, HoldStateHelper.inCallReason);
				}
				return new HoldStateParams(CallState.RemoteHeld, HoldStateHelper.remoteHoldReason);
			}
			else if (callState == CallState.LocalHeld)
			{
				if (remoteCM == CommunicationMode.SendReceive)
				{
					return new HoldStateParams(CallState.LocalHeld, HoldStateHelper.localHoldReason);
				}
				if (remoteCM == CommunicationMode.ReceiveOnly)
				{
					return new HoldStateParams(CallState.LocalHeld, HoldStateHelper.localHoldReason);
				}
				return new HoldStateParams(CallState.InactiveHeld, HoldStateHelper.inactiveHoldReason);
			}
			else
			{
				if (callState == CallState.RemoteHeld)
				{
					if (remoteCM == CommunicationMode.SendReceive)
					{
						return new HoldStateParams(CallState.InCall, HoldStateHelper.inCallReason);
					}
					return new HoldStateParams(CallState.RemoteHeld, HoldStateHelper.remoteHoldReason);
				}
				else
				{
					if (callState == CallState.InactiveHeld)
					{
						if (remoteCM == CommunicationMode.SendReceive)
						{
							return new HoldStateParams(CallState.LocalHeld, HoldStateHelper.localHoldReason);
						}
						return new HoldStateParams(CallState.InactiveHeld, HoldStateHelper.inactiveHoldReason);
					}
					return new HoldStateParams(CallState.InCall, "In call");
				}
			}
		}

		/// <summary>
		/// A remote Inactive comes first: it gives RemoteHeld if we can still receive, otherwise
		/// InactiveHeld. Later checks never see a remote Inactive. For example, InCall with local
		/// SendReceive and remote SendOnly matches none of the held branches and gives InCall.
		/// </summary>
		public static HoldStateParams GetHoldState(CommunicationMode localCM, CommunicationMode remoteCM, CallState callState)
		{
			if (remoteCM == CommunicationMode.Inactive)
			{
				if (localCM == CommunicationMode.ReceiveOnly)
				{
					return new HoldStateParams(CallState.RemoteHeld, HoldStateHelper.remoteHoldReason);
				}
				if (localCM == CommunicationMode.SendReceive)
				{
					return new HoldStateParams(CallState.RemoteHeld, HoldStateHelper.remoteHoldReason);
				}
				return new HoldStateParams(CallState.InactiveHeld, HoldStateHelper.inactiveHoldReason);
			}
			else
			{
				if (remoteCM == CommunicationMode.SendOnly && callState == CallState.LocalHeld)
				{
					return new HoldStateParams(CallState.InactiveHeld, HoldStateHelper.inactiveHoldReason);
				}
				if (callState == CallState.InactiveHeld)
				{
					if (remoteCM == CommunicationMode.SendReceive && localCM == CommunicationMode.SendReceive)
					{
						return new HoldStateParams(CallState.InCall, HoldStateHelper.inCallReason);
					}
					if (remoteCM == CommunicationMode.SendReceive)
					{
						return new HoldStateParams(CallState.LocalHeld, HoldStateHelper.localHoldReason);
					}
					if (remoteCM != CommunicationMode.Inactive)
					{
						return new HoldStateParams(CallState.RemoteHeld, HoldStateHelper.remoteHoldReason);
					}
				}
				if ((localCM == CommunicationMode.ReceiveOnly || localCM == CommunicationMode.Inactive) && (remoteCM == CommunicationMode.SendOnly || remoteCM == CommunicationMode.Inactive))
				{
					return new HoldStateParams(CallState.RemoteHeld, HoldStateHelper.remoteHoldReason);
				}
				if (localCM == CommunicationMode.SendOnly)
				{
					return new HoldStateParams(CallState.LocalHeld, HoldStateHelper.localHoldReason);
				}
				return new HoldStateParams(CallState.InCall, HoldStateHelper.inCallReason);
			}
		}

		/// <summary>
		/// Reason phrases for HoldStateParams.ReasonPhrase.
		/// </summary>
		private static string localHoldReason = "Locally on hold";

		private static string remoteHoldReason = "Remotely on hold";

		private static string inactiveHoldReason = "Mutually on hold";

		private static string inCallReason = "Connected";
	}

	public class LocalChannelHelper
	{
		/// <summary>
		/// Uses the media offer's address first, then the local endpoint of the SIP transport, then
		/// loopback.
		/// </summary>
		public static string DetectLocalAddress(SIPCallBasicInfo sipCallInfo, MediaDescription mediaOffer)
		{
			string text = null;
			if (mediaOffer != null)
			{
				text = mediaOffer.GetLocalAddressToConnection();
			}
			if (text != null)
			{
				return text;
			}
			string text2 = ((sipCallInfo != null) ? sipCallInfo.TransportInfo.LocalEndPoint.Address.ToString() : null);
			if (text2 != null)
			{
				return text2;
			}
			return "127.0.0.1";
		}

		/// <summary>
		/// A null config gives no traversal, and a config with AutoDetect off is returned as it is.
		/// If the local or remote address does not parse, the result is no traversal. When the
		/// channel address parses, the local address is compared with it instead of the remote one.
		/// The same subnet gives no traversal; otherwise the given config is returned.
		/// </summary>
		public static INatConfiguration DetectNatConfiguration(string localAddress, string otherPartyRemoteAddress, string channelAddress, INatConfiguration natConfig)
		{
			if (natConfig == null)
			{
				return new NatConfiguration(NatTraversalMethod.None);
			}
			if (!natConfig.AutoDetect)
			{
				return natConfig;
			}
			System.Net.IPAddress ipaddress = null;
			if (channelAddress != null)
			{
				System.Net.IPAddress.TryParse(channelAddress, out ipaddress);
			}
			System.Net.IPAddress ip;
			System.Net.IPAddress.TryParse(localAddress, out ip);
			System.Net.IPAddress ip2;
			System.Net.IPAddress.TryParse(otherPartyRemoteAddress, out ip2);
			if (ip == null || ip2 == null)
			{
				return new NatConfiguration(NatTraversalMethod.None);
			}
			if (ipaddress != null)
			{
				if (ip.IsInSameSubnet(ipaddress, null))
				{
					return new NatConfiguration(NatTraversalMethod.None);
				}
				return natConfig;
			}
			else
			{
				if (ip.IsInSameSubnet(ip2, null))
				{
					return new NatConfiguration(NatTraversalMethod.None);
				}
				return natConfig;
			}
		}
	}
}
