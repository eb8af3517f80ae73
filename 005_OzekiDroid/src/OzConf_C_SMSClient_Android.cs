using System;
using System.Runtime.Serialization;

namespace Ozeki.Droid
{
    /// <summary>
    /// Class that holds configuration parameters for the Android sms link
    /// </summary>
    [OzA_NiceTypeName("SMS Android config")]
    [DataContract(Name = "OzConf_C_SMSClient_Android", Namespace = "Ozeki.Android")]
    [OzA_FormHeader(DescriptionLabel = "Please provide the Modem settings.")]
    public class OzConf_C_SMSClient_Android : OzConf_C_SMSClient
    {
        private string _telephoneNumber;

        ///<summary>
        ///String description of the connection
        ///</summary>
        [OzA_List("Description")]
        public override string Description
        {
            get 
            {
                // A connection bound to a SIM is described by that SIM's text; otherwise the
                // description is "Android".
                if (AndroidSMSConfig != null && AndroidSMSConfig.Sim != null)
                    return AndroidSMSConfig.Sim.ToString(); 
                return "Android";
            }
        }

        ///<summary>
        ///Android SMS configuration of the connection
        ///</summary>
        [DataMember]
        [OzA_Form("AndroidSMSConfig")]
        public OzConf_P_SMSAndroid AndroidSMSConfig { get; set; }

        ///<summary>
        ///Telephone number of the sim card
        ///</summary>
        [DataMember]
        [OzA_Form("TelephoneNumber", TabPage = "General", GroupBox = "Telephone number", Label = "Telephone number", Description = "Specify the telephone number of this connection.", Visibility = Ozeki.OzVisibility.Visible)]
        public override string TelephoneNumber
        {
            get 
            {
                // Whenever a SIM config exists, the number comes from the SIM even if it is null
                // there.
                if(AndroidSMSConfig != null) //telephone number is written by sim
                    return AndroidSMSConfig.SIMAddress;
                if (!String.IsNullOrEmpty(_telephoneNumber))
                    return _telephoneNumber;
                return "";
            }
            set
            {
                // Writes are ignored while a SIM config exists, so the stored number only matters
                // for connections without a SIM.
                if (AndroidSMSConfig != null) //telephone number is written by sim
                    return;
                else
                _telephoneNumber = value;
            }
        }

        ///<summary>
        ///Allows the editing of the link
        ///</summary>
        [OzA_Form("Overridable", TabPage = "General", GroupBox = "Telephone number", Visibility = Ozeki.OzVisibility.Visible)]
        public override bool Overridable
        {
            // Always false, so the number cannot be overridden from the form.
            get { return false; }
        }

        ///<summary>
        ///Constructor of the object
        ///</summary>
        public OzConf_C_SMSClient_Android()
        {            
        }

        ///<summary>
        ///Constructor of the object by android configuraation
        ///</summary>
        public OzConf_C_SMSClient_Android(OzConf_P_SMSAndroid androidSmsConfig)
        {
            AndroidSMSConfig = androidSmsConfig;
        }
        
        public override bool Equals(object obj)
        {
            // Equal only to the same instance, so distinct configs never match each other.
            return ReferenceEquals(this, obj);
        }
    }
}
