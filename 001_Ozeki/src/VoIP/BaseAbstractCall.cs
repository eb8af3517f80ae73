/*
 * Holds the state and SIP method managers that every call shares and raises the call-level events.
 * CallState, CallError, ReasonOfState and IsAnswered are read straight from CallStateManager, so a
 * subclass must assign that manager before any of them is read, or the getter throws. The managers
 * for INVITE, BYE, CANCEL, INFO, REFER and in-dialog messages, and the current media description,
 * are set only by subclasses. The On methods turn notifications into events.
 */
namespace Ozeki.VoIP
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// Because the class derives from System.EventArgs, a call instance can itself be passed where
    /// event data is expected. It also implements INotifyPropertyChanged through OnPropertyChanged
    /// below.
    /// </summary>
    public abstract class BaseAbstractCall : System.EventArgs, ISessionCall, IBaseCall, IOzBaseCall, INotifyPropertyChanged
    {
        protected BaseAbstractCall()
        {
        }

        public virtual CallState CallState
        {
            get
            {
                return this.CallStateManager.CallState;
            }
        }

        public virtual CallError CallError
        {
            get
            {
                return this.CallStateManager.CallError;
            }
        }

        public virtual string ReasonOfState
        {
            get
            {
                return this.CallStateManager.ReasonOfState;
            }
        }

        public virtual string CallID { get; protected set; }

        public virtual bool IsAnswered
        {
            get
            {
                return this.CallStateManager.IsAnswered;
            }
        }

        public virtual DialInfo DialInfo { get; protected set; }

        public virtual bool IsIncoming { get; protected set; }

        public event EventHandler<CallStateChangedArgs> InternalCallStateChanged;

        public event EventHandler<CallStateChangedArgs> CallStateChanged;

        public event EventHandler<RedirectionInfo> Redirected;

        public event EventHandler<DiversionInfo> Forwarding;

        public virtual IExtensionBase Owner { get; set; }

        public virtual string CallerIDAsCaller { get; protected set; }

        public virtual CallStateManager CallStateManager { get; protected set; }

        public virtual IInviteManager Invite { get; protected set; }

        public virtual IByeManager Bye { get; protected set; }

        public virtual ICancelManager Cancel { get; protected set; }

        public virtual IInfoManager Info { get; protected set; }

        public virtual IReferManager Transfer { get; protected set; }

        public virtual IInDialogInstantMessageManager Message { get; protected set; }

        public virtual Ozeki.Media.MediaDescription MediaDescription { get; protected set; }

        public abstract bool Start();

        public abstract UserSIPInfo GetSIPInfo();

        /// <summary>
        /// A null argument is ignored and the stored description stays as it was. Any non-null
        /// description replaces it whole.
        /// </summary>
        public virtual void UpdateMediaDescription(Ozeki.Media.MediaDescription mediaDescription)
        {
            if (mediaDescription == null)
            {
                return;
            }
            this.MediaDescription = mediaDescription;
        }

        /// <summary>
        /// InternalCallStateChanged is raised first and CallStateChanged second, with the same args
        /// object, so internal subscribers always see a transition before public ones. Each
        /// delegate is copied before its null check.
        /// </summary>
        protected virtual void OnCallStateChanged(CallStateChangedArgs args)
        {
            EventHandler<CallStateChangedArgs> internalCallStateChanged = this.InternalCallStateChanged;
            if (internalCallStateChanged != null)
            {
                internalCallStateChanged(this, args);
            }
            EventHandler<CallStateChangedArgs> callStateChanged = this.CallStateChanged;
            if (callStateChanged != null)
            {
                callStateChanged(this, args);
            }
        }

        /// <summary>
        /// The redirection data is forwarded as the event argument itself, as OnForwarding does
        /// with diversion data, and nothing is stored on the call.
        /// </summary>
        public virtual void OnRedirected(RedirectionInfo args)
        {
            EventHandler<RedirectionInfo> redirected = this.Redirected;
            if (redirected != null)
            {
                redirected(this, args);
            }
        }

        public virtual void OnForwarding(DiversionInfo diversionInfo)
        {
            EventHandler<DiversionInfo> forwarding = this.Forwarding;
            if (forwarding != null)
            {
                forwarding(this, diversionInfo);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The given name is sent to PropertyChanged subscribers unchanged and is not checked
        /// against real properties.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
