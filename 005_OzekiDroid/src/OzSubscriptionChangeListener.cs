using System;

using Android.Telephony;

using Ozeki;

namespace Ozeki.Droid
{
    ///<summary>
    ///Implements the updates of the telephone subscription change.
    ///</summary>
    public class OzSubscriptionChangeListener : SubscriptionManager.OnSubscriptionsChangedListener
    {
        ///<summary>
        ///Subscription change event
        ///</summary>
        public event EventHandler OnSubscriptionChanged;

        ///<summary>
        ///Inherits the interface and implements it with the change event.
        ///</summary>
        public override void OnSubscriptionsChanged()
        {
            CallOnSubscriptionChanged();
        }

        /// <summary>
        /// With no subscribers the change is dropped silently.
        /// </summary>
        private void CallOnSubscriptionChanged()
        {
            if (OnSubscriptionChanged != null)
                OnSubscriptionChanged(this, EventArgs.Empty);
        }
    }
}
