/*
 * Reports device memory figures on Android through the system activity service. TakeOver must run
 * first: it stores the service statically, then builds and registers the instance, whose
 * constructor already reads total memory through it.
 */
namespace Ozeki
{
	using System.Collections.Generic;

	using Android.App;
	using Android.Content;

	public class OzMemoryInformationProvider_Android : OzMemoryInformationProvider
	{
		static ActivityManager ActivityManager;

		public static void TakeOver(object obj)
		{
			// The argument must be a Context, and the service it yields is shared by every later
			// query.
			ActivityManager = (obj as Context).GetSystemService(Context.ActivityService) as ActivityManager;

			SetInstance(new OzMemoryInformationProvider_Android());
		}

		public OzMemoryInformationProvider_Android()
		{
			Name = string.Empty;
			Capacity = new List<ulong>();
			Speed = new List<uint>();
			MemoryDevices = 0;
			MemoryTypes = new List<OzMemoryInformationProvider.MemoryType>() { OzMemoryInformationProvider.MemoryType.Unknown }; 
			FormFactor = new List<OzMemoryInformationProvider.FormFactor>();

			ActivityManager.MemoryInfo mi = new ActivityManager.MemoryInfo();
			ActivityManager.GetMemoryInfo(mi);
			// TotalMem is in bytes, so 4 GiB becomes 4194304 KiB.
			TotalVisibleMemorySize = (ulong)mi.TotalMem / 1024;
		}

		public override ulong FreePhysicalMemory()
		{
			var mi = new ActivityManager.MemoryInfo();
			ActivityManager.GetMemoryInfo(mi);
            // The available memory in KiB; 3 GiB available gives 3145728.
            return (ulong)mi.AvailMem / 1024;
        }

		public override ulong FreeVirtualMemory()
		{
			// Callers always get 0 here.
			return 0;
        }

		protected override double GetCapacity()
		{
			// If Capacity is still the empty list the constructor set, the sum stays 0 and the
			// result is 0.
			ulong sum = 0;
			foreach (ulong value in Capacity)
			{
				sum += value;
			}

			return System.Math.Round(Convert(sum, ConversionRatio.Base10) / 1024d, 4);
		}
	}
}
