using System;

using Android.Telephony;
using Android.Content.Res;
using Android.App;

using Ozeki;

namespace Ozeki.Droid
{
    ///<summary>
    ///Structure for handling mobile signal emission change
    ///</summary>
    public class OzPhoneStateChangeListener : PhoneStateListener
    {      
        ///<summary>
        ///Invoked when there is a service state change. The signal strength may have been unchanged.
        ///</summary>
        public event EventHandler<OzEventArgs<ServiceState>> OnStateChanged;        

        ///<summary>
        ///Possibility of overriding the service change of the inherited class
        ///</summary>
        public override void OnServiceStateChanged(ServiceState serviceState)
        {
            CallOnStateChanged(serviceState);
        }

        /// <summary>
        /// With no subscribers the change is dropped silently.
        /// </summary>
        private void CallOnStateChanged(ServiceState state)
        {
            if (OnStateChanged != null)
                OnStateChanged(this, new OzEventArgs<ServiceState>(state));
        }        
    }
}
