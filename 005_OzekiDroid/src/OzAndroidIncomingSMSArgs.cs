using System;
using Android.Content;

using Ozeki;
using Ozeki.Droid;

namespace Ozeki.Droid
{
    /// <summary>
    /// Event arguments that carry an incoming SMS
    /// </summary>
    public class OzAndroidIncomingSMSArgs : EventArgs
    {
        /// <summary>
        /// The incoming sms
        /// </summary>
        public OzMessage IncomingSMS { get; private set; }

        ///<summary>
        /// Constructor of the event arguments
        ///</summary>
        public OzAndroidIncomingSMSArgs(OzMessage env)            
        {
            // Holds the assembled message with the sender address and the concatenated body.
            IncomingSMS = env;
        }
    }    
}
