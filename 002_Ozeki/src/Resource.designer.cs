#pragma warning disable 1591

namespace Ozeki.Platform.Ext.Android {

	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.1.0.5")]
	public partial class Resource {

		public partial class Boolean {
			public const int isTablet = 0x7f020000;
		}

		public partial class Drawable {
			public const int OzCubeNotificationIcon = 0x7f030000;
		}

		public partial class Mipmap {
			public const int OzCubeIcon = 0x7f040000;
			public const int square = 0x7f040001;
		}

		public partial class String {
			public const int app_name = 0x7f050000;
		}
	}
}
#pragma warning restore 1591
