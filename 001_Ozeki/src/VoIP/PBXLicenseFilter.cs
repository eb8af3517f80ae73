/*
 * Filters incoming and outgoing PBX calls, replacing them with license-notice calls when the
 * license is expired, when a trial is due a periodic demo call, or when the concurrent limit is
 * reached, checked in that order. Call counting runs through CallStateChanged: a call entering the
 * in-call state is added once to countedSIPCalls and raises both counters, and ending removes it
 * and unsubscribes. These counts drive the demo and limit decisions.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    internal class PBXLicenseFilter : IPBXLicenseFilter
    {
        /// <summary>
        /// One generator is shared by every filter instance.
        /// </summary>
        static Random random = new Random();

        LicenseExtension licenseExtension;
        ConcurrentHashSet<CallSession> sessions;
        LicenseManagement licenseManagement;

        SessionFactory sessionFactory;

        /// <summary>
        /// Total calls that ever reached the in-call state; it is never decremented.
        /// </summary>
        int callCounter;
        /// <summary>
        /// Calls currently counted as in a call.
        /// </summary>
        int currentCallCounter;
        ConcurrentHashSet<ISessionCall> countedSIPCalls;

        ICallLimitConfigurator licenseConfigurator;

        /// <summary>
        /// Total-counter value at which the next demo call is injected.
        /// </summary>
        int nextDemoPhoneCall;

		public PBXLicenseFilter(IPBXLocalCallFactory pbxCallFactory, ICallLimitConfigurator licenseConfig, SessionFactory sessionFactory)
        {
            licenseExtension = new LicenseExtension(pbxCallFactory);
            licenseConfigurator = licenseConfig;
            this.sessionFactory = sessionFactory;
            sessions = new ConcurrentHashSet<CallSession>();
            countedSIPCalls = new ConcurrentHashSet<ISessionCall>();
            licenseManagement = LicenseManagement.Instance;
        }

        public ISessionCall FilterIncomingCall(ISessionCall call)
        {

            // For an incoming call, a license call, if made, is bridged to the original in a
            // forced peer-to-peer session, and the null return tells the caller the filter has
            // taken over the call.
            var licCall = CreateLicenseExtensionCall(call, new DialParameters(call.DialInfo));

            if (licCall != null)
            {                                
                // Both legs are subscribed so each is counted.
                SubscribeCallEvents(call);
                var session = CreateSession(call, licCall);
                session.Start();
                SubscribeCallEvents(licCall);
                return null;
            }

            SubscribeCallEvents(call);
            return call;
        }

        public ISessionCall FilterOutgoingCall(ISessionCall call, DialParameters dialParams)
        {

            var licCall = CreateLicenseExtensionCall(call, dialParams);

            // For an outgoing call the license call is returned in its place, and only that call
            // is subscribed.
            if (licCall == null)
            {
                SubscribeCallEvents(call);
                return call;
            }

            SubscribeCallEvents(licCall);
            return licCall;
        }

        ISessionCall CreateLicenseExtensionCall(ISessionCall call, DialParameters dialParams)
        {

            ISessionCall licCall = null;

            // Expiry is checked before demo, and demo before the license limit.
            if (IsExpired())
            {
                licCall = licenseExtension.CreateLicenseExpiredCall(call.Owner, dialParams);
            }
            else if (IsDemoPhoneCall())
            {
                licCall = licenseExtension.CreateDemoCall(call.Owner, dialParams);
            }
            else if (IsLicenseLimit())
            {
                licCall = licenseExtension.CreateLicenseLimitCall(licenseConfigurator, call, call.Owner, dialParams);
            }

            return licCall;
        }

        CallSession CreateSession(ISessionCall caller, ISessionCall callee)
        {
            var session = sessionFactory.CreateSession(caller, callee, SessionMode.ForceP2P);
            // Each session is kept in the set until it reports that it has ended.
            sessions.TryAdd(session);

            session.SessionStateChanged += (sender, e) =>
            {
                if (e.SessionState.IsSessionEnded())
                {
                    sessions.TryRemove(session);
                }
            };

            return session;
        }

        void SubscribeCallEvents(ISessionCall call)
        {
            // Calls already ended are never subscribed, so their handler cannot linger.
            if (call.CallState.IsCallEnded())
                return;

            call.CallStateChanged += CallStateChanged;
        }


        void CallStateChanged(object sender, CallStateChangedArgs e)
        {
            var call = (ISessionCall) sender;

            // TryAdd counts each call once, even if it reports the in-call state more than once.
            if (e.State.IsInCall() && countedSIPCalls.TryAdd(call))
            {
                Interlocked.Increment(ref callCounter);
                Interlocked.Increment(ref currentCallCounter);
            }

            // Only counted calls lower the current counter and are unsubscribed here.
            if (e.State.IsCallEnded() && countedSIPCalls.TryRemove(call))
            {
                Interlocked.Decrement(ref currentCallCounter);
                call.CallStateChanged -= CallStateChanged;
            }
        }

        bool IsDemoPhoneCall()
        {
            if (licenseManagement.LicenseState != LicenseState.Trial)
                return false;

            // The first eight calls are never demo calls.
            if (callCounter < 8)
                return false;

            // At each multiple of 8 a target in the range counter to counter+7 is drawn, e.g.
            // counter 16 and a draw of 3 give 19; a draw of 0 makes the current check a demo.
            if (callCounter % 8 == 0)
            {
                int randomDive = callCounter + random.Next(8);
                Interlocked.Exchange(ref nextDemoPhoneCall, randomDive);
            }

            if (nextDemoPhoneCall == callCounter)
            {
                return true;
            }

            return false;
        }

        bool IsLicenseLimit()
        {
            // Counted calls are compared with twice the licensed maximum, e.g. a maximum of 2
            // reaches the limit at 4 counted calls; a maximum of -1 turns the check off.
            return licenseManagement.Legitimacy.MaxConcurrentCall*2 <= countedSIPCalls.Count && 
                    licenseManagement.Legitimacy.MaxConcurrentCall != -1;
        }

        bool IsExpired()
        {
            return licenseManagement.LicenseState == LicenseState.Expired;
        }
    }
}
