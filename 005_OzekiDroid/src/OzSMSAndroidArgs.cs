using System;

namespace Ozeki.Droid
{
    ///<summary>
    ///Custom event args for SMS
    ///</summary>
    public class OzSMSAndroidArgs : EventArgs
    {
        ///<summary>
        ///State of the Android message
        ///</summary>
        public readonly OzSMSAndroid_MessageState State;

        ///<summary>
        /// ID of the message
        ///</summary>
        public readonly string SMSID;

        ///<summary>
        /// Connection ID of the message
        ///</summary>
        public readonly string ConnectionID;

        ///<summary>
        /// Constructor of the event argument
        ///</summary>
        public OzSMSAndroidArgs(OzSMSAndroid_MessageState state, string smsId, string connId)            
        {
            // The three values are fixed once created, so handlers can share the args safely.
            State = state;
            SMSID = smsId;
            this.ConnectionID = connId;
        }
    }
}
