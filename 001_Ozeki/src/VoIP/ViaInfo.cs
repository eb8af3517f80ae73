/*
 * Holds the sent-by host and port of a Via header. FromViaHeader uses 0 when the port is missing
 * and leaves Parameters empty.
 */
using System.Collections.Generic;

namespace Ozeki.VoIP
{
	public class ViaInfo
	{
		public string SentByAddress { get; internal set; }
		public int SentByPort { get; internal set; }
		public List<SIPParam> Parameters { get; internal set; }

		public ViaInfo()
		{
			Parameters = new List<SIPParam>();
		}
	}

	public static class ExViaInfo
	{
		public static ViaInfo FromViaHeader(Via via)
		{
			var viaInfo = new ViaInfo()
			{
				SentByAddress = via.SentBy.Item1,
				SentByPort = via.SentBy.Item2 ?? 0,
				Parameters = new List<SIPParam>()
			};

			return viaInfo;
		}
	}
}
