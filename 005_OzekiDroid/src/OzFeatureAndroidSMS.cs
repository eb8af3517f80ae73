using System.Linq;
using Android.Content.PM;
using Android.Telephony;
using Ozeki.Droid;

namespace Ozeki.Droid
{        
	///<summary>
	///SMS Feature to extend the SMS communications with an Android interface
	///</summary>
	[OzA_NiceTypeName("Android SMS")]
	public class OzFeatureAndroidSMS : OzFeature
	{
		private static object _sync = new object(); 		
		private static OzFeatureAndroidSMS _instance;
       
		/// <summary>
		/// Registers the one-SMS-connection-per-SIM constraint when the feature is initialized.
		/// </summary>
		protected override void DoInitialize()
		{		           
            OzConnectionManager.Instance.AddConstraint(new OzConstraint_SIMCard());
		}

		///<summary>
		///Inherits the internal method for extension purposes.
		///</summary>
		protected override void DoRegisterTypes()
		{
			OzTypeSelector_Reg<OzC_SMSClient>.RegisterType(typeof(OzC_SMSClient_Android));
		}

		///<summary>
		///Singleton instancing of the object
		///</summary>
		public static OzFeatureAndroidSMS Instance
		{
			get 
			{ 
				// Double-checked locking creates only one instance even under concurrent first
				// access.
				if (_instance == null)
				{
					lock (_sync)
					{
						if (_instance == null)
						{
							_instance = new OzFeatureAndroidSMS();
						}
					}
				}     

				return _instance; 
			}
		}

		protected OzFeatureAndroidSMS()
		{
		}
        
        protected override OzFeature[] DoGetDependencies()
        {
            // The general SMS feature has to be present before this Android extension.
            return new OzFeature[]{ Ozeki.OzFeatureSMS.Instance };
        }

		#region OzFeature Members
		///<summary>
		///Enables the usage of the adapter and connects it.
		///</summary>
		protected override void DoStart()
		{
			base.DoStart();

			foreach (OzAndroidSIMCard sim in OzAndroidSIMCardResolver.GetActiveSimCards())
			{
				if (sim == null)
					continue;
				
				// The SIM is matched by reference equality, and SingleOrDefault throws if two
				// connections match the same SIM.
				OzC c = OzConnectionManager.Instance.Select().Query().SingleOrDefault<OzC>(x => x is OzC_SMSClient_Android && (x as OzC_SMSClient_Android).ConfigOfConnection.AndroidSMSConfig.Sim == sim);

				if (c == null)
				{
					c = sim.CreateSMSClient();

					// Added as protected, so the user can edit the automatically created
					// connection but cannot delete it.
					OzConnectionManager.Instance.AddProtectedModifiableItem(c);   
				}

				// Existing connections are reconnected as well as newly created ones.
				c.Connect();
			}
		}

		///<summary>
		///Implements the Stop function of the SMS feature
		///</summary>
		protected override void DoStop()
		{
			base.DoStop();
            
			// Only Android SMS connections are disconnected; the connections themselves stay
			// registered.
			foreach (OzC c in OzConnectionManager.Instance.Select().Query().Where(x => x is OzC_SMSClient_Android))
			{
				c.Disconnect("");
			}
		}
		#endregion
	}
}
