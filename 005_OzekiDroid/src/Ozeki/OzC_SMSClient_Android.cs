/*
 * Implements an SMS client connection that sends messages through the Android device. Its
 * read-only SIM properties read the Sim and SIMAddress held in the connection's AndroidSMSConfig
 * each time they are accessed, for the details view. Connecting builds a new protocol stack with
 * one OzP_SMSAndroid level configured from that AndroidSMSConfig, connects it, and reports the
 * result through the client's connected or disconnected callbacks. Disconnecting detaches from the
 * stack, disposes it and clears ProtocolStack, so the next connect starts from a fresh stack.
 * Config must be an OzConf_C_SMSClient_Android for every member here that reads it.
 */
using System;

namespace Ozeki
{
    namespace Droid
    {
        /// <summary>
        /// The KnownType attributes register the client and its config type with the data contract
        /// serializer.
        /// </summary>
        [OzA_NiceTypeName("SMS Android", ShortName = "SMS Android")]
        [OzA_Icon("OzSMSClient_Android.png", Mini16x16 = "OzSMSClient_AndroidMini.svg")]
        [System.Runtime.Serialization.DataContract(Name = "OzC_SMSClient_Android", Namespace = "Ozeki.Android")]
        [OzA_FormHeader(DescriptionLabel = "Android SMS")]
        [OzA_Description("It allows to send sms messages through the android device.")]
        [System.Runtime.Serialization.KnownTypeAttribute(typeof(OzConf_C_SMSClient_Android))]
        [System.Runtime.Serialization.KnownTypeAttribute(typeof(OzC_SMSClient_Android))]
        public class OzC_SMSClient_Android : OzC_SMSClient, IOzSMSNetConnection, IOzMonitored
        {
            #region SIM information

            /// <summary>
            ///  Gets the mobile country code (MCC) provides the country of the subscriber, for example, 310 for the United States
            ///   
            /// </summary>
            [OzA_Details_ControlTable(Name = "Country Code", Label = "Country Code", Section = "SIM Card")]
            public string Country
            {
                get
                {
                    // Like the other SIM properties, this reads through ConfigOfConnection on
                    // every call, so it shows the SIM object currently stored in the protocol
                    // config.
                    return ConfigOfConnection.AndroidSMSConfig.Sim.MobileCountryCode;
                }
            }

            /// <summary>
            /// Gets the identifier for the home service provider.
            /// </summary>
            [OzA_Details_ControlTable(Name = "Home Service Provider", Label = "Home Service Provider", Section = "SIM Card")]
            public string HomeServiceProvider
            {
                get
                {
                    return ConfigOfConnection.AndroidSMSConfig.Sim.HomeServiceProvider;
                }
            }

            /// <summary>
            /// Gets a value that indicats whether the telephony service is using roaming.
            /// </summary>
            [OzA_Details_ControlTable(Name = "Roaming", Label = "Roaming", Section = "SIM Card")]
            public bool IsInRoaming
            {
                get
                {
                    return ConfigOfConnection.AndroidSMSConfig.Sim.IsRoaming;
                }
            }

            /// <summary>
            /// Gets the name of the network operator for a GSM phone. (SPN and PLMN)
            /// </summary>
            [OzA_Details_ControlTable(Name = "Current Service Provider", Label = "Current Service Provider", Section = "SIM Card")]
            public string CurrentServiceProvider
            {
                get
                {
                    return ConfigOfConnection.AndroidSMSConfig.Sim.ActualServiceProvider;
                }
            }

            /// <summary>
            /// Gets the state of the SIM card.
            /// </summary>
            [OzA_Details_ControlTable(Name = "SIM state", Label = "Sim state", Section = "SIM Card", Type = typeof(OzGPC_LabelEnum))]
            public OzSIMCardState State
            {
                get
                {
                    return ConfigOfConnection.AndroidSMSConfig.Sim.State;
                }
            }

            /// <summary>
            /// Gets the phone number of this connection. 
            /// </summary>
            [OzA_Details_ControlTable(Name = "SIMAddress", Label = "Phone number", Section = "SIM Card")]
            public string SIMAddress
            {
                get
                {
                    // Unlike the other SIM properties, this comes from the config, not from the
                    // SIM object, so it is the value derived at config construction or entered in
                    // the form.
                    return ConfigOfConnection.AndroidSMSConfig.SIMAddress;
                }
            }

            #endregion

            public OzConf_C_SMSClient_Android ConfigOfConnection
            {
                get
                {
                    // A hard cast, so a Config of any other type throws InvalidCastException here.
                    return (OzConf_C_SMSClient_Android)Config;
                }
            }


            #region Connection events

            #region Create default config

            /// <summary>
            /// Installs the config type that ConfigOfConnection and PerformConnect2 cast Config to.
            /// </summary>
            protected override void CreateDefaultConfig()
            {
                OzConf_C_SMSClient_Android newConfig = new OzConf_C_SMSClient_Android();

                Config = newConfig;
            }

            #endregion

            #region Platform dependent

            #region Connect

            /// <summary>
            /// Sealed so subclasses cannot change how the stack is built; they can add work after
            /// connecting through PerformConnect3.
            /// </summary>
            protected sealed override void PerformConnect2()
            {
                ProtocolStack = new OzProtocolStack();

                // Owner
                ProtocolStack.Owner = this;

                // Description
                ProtocolStack.Description = Name;
                // Name is used for both the description and the name of the stack.
                ProtocolStack.Name = Name;

                // Log source
                ProtocolStack.LogSource = LogSource;

                ProtocolStack.UseThread = false;



                //Add protocol level.
                OzConf_P_SMSAndroid andConfig = (Config as OzConf_C_SMSClient_Android).AndroidSMSConfig;


                // Pushes the single protocol level, handing it the same AndroidSMSConfig object
                // that the SIM properties read.
                ProtocolStack.Push(typeof(OzP_SMSAndroid), andConfig);

                //Log source
                ProtocolStack.LogSource = LogSource;

                // Restore original connection ID
                ProtocolStack.ID = ID;

                // Subscribe events
                subscribeEvents();

                // The state is checked after ConnectAndWait returns. Only Disconnected triggers
                // CallOnDisconnected; any other state is reported as connected.
                ProtocolStack.ConnectAndWait();

                if (ProtocolStack.ConnectionState == (byte)OzConnection.State.Disconnected)
                {
                    CallOnDisconnected();
                }
                else
                {
                    CallOnConnected();
                }

                // Runs after the connected or disconnected callback has fired, whichever way the
                // connect attempt ended.
                PerformConnect3();
            }

            /// <summary>
            /// Empty extension point for subclasses; the base class does nothing after connecting.
            /// </summary>
            protected virtual void PerformConnect3() { }

            /// <summary>
            /// Forwards a disconnect raised by the stack to the client's own disconnected callback.
            /// </summary>
            void Connection_OnDisconnected(object sender, OzConnEventArgs e)
            {
                CallOnDisconnected();
            }

            /// <summary>
            /// Forwards a connect raised by the stack to the client's own connected callback.
            /// </summary>
            void Connection_OnConnected(object sender, OzConnEventArgs e)
            {
                CallOnConnected();
            }

            #endregion

            #region Disconnect

            /// <summary>
            /// Returns early when there is no stack, for example before the first connect or after
            /// a previous disconnect.
            /// </summary>
            protected override void PerformDisconnect()
            {
                if (ProtocolStack == null) return;

                ProtocolStack.Disconnect();

                disposeProtocolStack();
            }

            /// <summary>
            /// Handlers are unsubscribed before the stack is disconnected and disposed, so this
            /// client is no longer attached to the stack while it is torn down.
            /// </summary>
            private void disposeProtocolStack()
            {
                if (ProtocolStack == null) return;

                unsubscribeEvents();

                ProtocolStack.Disconnect();

                ProtocolStack.Dispose();

                // Clearing the reference makes later PerformDisconnect calls return early and
                // leaves the next PerformConnect2 to build a new stack.
                ProtocolStack = null;
            }

            #endregion

            #endregion

            #endregion
        }
    }
}
