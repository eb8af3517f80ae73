using System.Collections.Generic;
using System.Text;

namespace Ozeki.VoIP
{
	/// <summary>
	/// A class that represents the diversion SIP header introduced by RFC 5806.
	/// </summary>
	internal class Diversion : AbstractExtensionHeader
	{
        /// The NameAddress of the diverted target as received.
        public NameAddress NameAddress { get; private set; }
        
        /// The reason of the diversion as received.
        public string Reason { get; private set; }
        
        /// The number of timers the call was diverted to this target. 
        public int Counter { get; private set; }
        
        /// A maximum number of separate diversions this target is allowed to be diverted from the original target.
        public int Limit { get; private set; }
        
        /// The privacy parameter of the diversion.
        public string Privacy { get; private set; }
        
        /// The screen parameter of the diversion.
        public string Screen { get; private set; }
        
        /// Additional parameters.
        public List<GenericParam> Extensions { get; private set; }

        /// <summary>
        /// Counter and Limit start at -1 as absent; parameters then overwrite them.
        /// </summary>
        public Diversion(NameAddress nameAddress, GenericParam[] diversionParams)
			: base("Diversion")
		{
			this.NameAddress = nameAddress;
			this.Counter = -1;
			this.Limit = -1;
			this.Extensions = new List<GenericParam> (0);
			processParams (diversionParams);
        }

        public override Header Clone()
        {
            // Empty parameters are passed so nothing is parsed again; the parsed fields are copied
            // over, and the extension list is cloned rather than shared.
            return new Diversion(this.NameAddress, new GenericParam[0]) 
				{ 
					Reason = this.Reason,
					Counter = this.Counter,
					Limit = this.Limit,
					Privacy = this.Privacy,
					Screen = this.Screen,
					Extensions = SIPClonableUtils.SIPCloneEnum(this.Extensions)
				};
        }

        public override string SIPStringPart()
        {
			StringBuilder ret = new StringBuilder();
			// For example, a reason of "busy" and a counter of 1 give "Diversion:
			// <sip:a@b>;reason=busy;counter=1".
			ret.Append(Name + ": " + NameAddress.SIPStringPart());
			if (!string.IsNullOrEmpty(this.Reason))
				 ret.Append(";reason=" + this.Reason);
			// 0 is written; only negative values count as absent.
			if (this.Counter > -1)
				ret.Append(";counter=" + this.Counter.ToString());
			if (this.Limit > -1)
				ret.Append(";limit=" + this.Limit.ToString());
			if (!string.IsNullOrEmpty(this.Privacy))
				ret.Append(";privacy=" + this.Privacy);
			if (!string.IsNullOrEmpty(this.Screen))
				ret.Append(";screen=" + this.Screen);
			foreach (GenericParam param in this.Extensions)
				ret.Append(";" + param.SIPStringPart());
			return ret.ToString();
        }
		
		private void processParams (GenericParam[] diversionParams)
		{
			foreach (GenericParam param in diversionParams)
				processParam (param);
		}
		
		private void processParam (GenericParam param)
		{
			int asInt1, asInt2;
			// Names are matched case-insensitively; anything not recognised is kept as an
			// extension.
			switch (param.Name.ToLower())
			{
				case "reason":
					this.Reason = param.Value;
					break;
				case "counter":
					// A value that is not an integer is ignored, leaving the previous value or -1.
					if (int.TryParse(param.Value, out asInt1))
						this.Counter = asInt1;
					break;
				case "limit":
					if (int.TryParse (param.Value, out asInt2))
						this.Limit = asInt2;
					break;
				case "privacy":
					this.Privacy = param.Value;
					break;
				case "screen":
					this.Screen = param.Value;
					break;
				default:
					this.Extensions.Add (param);
					break;
			}
		}
	}
}
