using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// A GPS receiver's connection: each fix is told to the kernel's listeners (OnGPSDataReceived)
    /// and sent as a text message to the engine and the subscribers.
    /// </summary>
    [DataContract(Namespace = "Ozeki", Name = "OzC_GPSBase")]
    public class OzC_GPSBase : OzC_Chat
    {
        public event EventHandler<OzGPSDataArgs> OnGPSDataReceived;

        protected override void CreateDefaultConfig()
        {
            Config = new OzConf_C_MeasureDevice();
        }

        /// <summary>
        /// Sealed so that the receiver's own setup step (PerformInitLoadedOrCreated3) is the one
        /// subclasses extend.
        /// </summary>
        protected sealed override void PerformInitLoadedOrCreated(OzCreateAction createAction)
        {
            PerformInitLoadedOrCreated3(createAction);
        }

        protected virtual void PerformInitLoadedOrCreated3(OzCreateAction createAction)
        {
        }

        protected override void CreatePowers()
        {
            base.CreatePowers();
            CreatePower(typeof(OzPowerSubscribers));
        }

        /// <summary>
        /// Provides additional tabs on Monitor.
        /// </summary>
        /// <returns>Additional monitor tabs.</returns>
        /// <param name="r">HTTP request parameters.</param>
        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            List<OzProvidedTabPage> tabs = base.GetTabs(r);
            if (PowerHost.HasPower<OzPowerSubscribers>())
            {
                tabs.Add(new OzProvidedTabPage("Subscribers", PowerHost.GetPower<OzPowerSubscribers>().SubscriptionManager.Admin(), "events.svg"));
            }
            return tabs;
        }

        protected void CallGPSDataReceived(OzGPSData data)
        {
            OnGPSDataReceived.Raise(this, new OzGPSDataArgs(data));
        }

        protected void SendGPSData(string text)
        {
            Out_ToEngine(text);
            if (PowerHost.HasPower<OzPowerSubscribers>())
                PowerHost.GetPower<OzPowerSubscribers>().SubscriptionManager.Out_ToSubscribers(text);
        }
    }
}
