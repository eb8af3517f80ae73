#pragma warning disable 1591

namespace Ozeki.Platform.Ext.Android {

	public partial class Resource {

		public partial class Raw {
			public const int beep = 0x7f070000;
		}
	}
}
#pragma warning restore 1591
