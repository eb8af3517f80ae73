/*
 * Installs the Android implementations of the platform helpers when the program initializer is
 * created, and writes event logs to logcat. The remaining lifecycle overrides do nothing.
 */
namespace Ozeki.Droid
{
	public class OzProgramInitializer_Android : ProgramInit
	{
        public static void TakeOver()
		{
			SetInstance (new OzProgramInitializer_Android());
		}
        
        /// <summary>
        /// OzNetworkInfo_Android.TakeOver runs before OzNetworkInfo.Instance is used, so the
        /// subscription goes to the Android implementation.
        /// </summary>
        private OzProgramInitializer_Android()
        {
            OzFileManager_Android.TakeOver(); 
            OzHardwareIDHelper_Android.TakeOver(); 
            OzDeviceDescriptionHelper_Android.TakeOver();
            OzNetworkInfo_Android.TakeOver(); 
            OzBootloader_Android.TakeOver();

            OzNetworkInfo.Instance.subscribeToNetworkChangedOnAndroid(OzNetworkWatcher_Android.Watcher);
        }

		public override void Cleanup()
		{
		}

		public override void EntryPointReached(string[] args, OzKernel applicationKernel)
		{
		}

		public override void InnerMain(string[] args, OzKernel applicationKernel)
		{
		}

        public override void ParseSpecificCommandLineParameters(string[] args)
		{
		}

		/// <summary>
		/// Writes to logcat at info level under the tag "OZEKI".
		/// </summary>
		public override void WriteEventLog(string log)
		{
                Android.Util.Log.Info("OZEKI", log);
        }
	}
}
