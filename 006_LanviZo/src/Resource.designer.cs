#pragma warning disable 1591

namespace LanviZo {
	
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.1.0.5")]
	public partial class Resource {
		
		static Resource() {
			Android.Runtime.ResourceIdManager.UpdateIdValues();
		}

		public partial class Mipmap {
			public const int square = 0x7f040001;
		}

		public partial class String {
			public const int app_name = 0x7f050000;
		}

		public partial class Style {
			public const int AppTheme = 0x7f060000;
		}
	}
}
#pragma warning restore 1591
