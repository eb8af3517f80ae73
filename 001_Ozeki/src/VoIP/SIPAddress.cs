/*
 * Mutable SIP address: scheme type, user, display name, host, port and an ordered list of
 * parameters. Host and port are always set through SetHostPort, which the constructor and the
 * Address setter share. Equals compares user, host, port, parameters, display name and scheme
 * type, while the hash uses only some of those fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki.VoIP
{
	public class SIPAddress
	{
		#region Properties

		public string UriScheme { get; set; }

		public AddrSpecType AddrSpecType { get; set; }

		public string UserName { get; set; }

		public string DisplayName { get; set; }

		public string Host { get; set; }


		public int Port { get; set; }

		public List<SIPParam> Parameters { get; set; }

		/// <summary>
		/// Returns 'host:port' only when a port was parsed from input; otherwise it returns the
		/// bare host, even though Port reads 5060.
		/// </summary>
		public string Address
		{
			get
			{
				if (_portSet)
				{
					return string.Format("{0}:{1}", Host, Port);
				}
				else
				{
					return Host;
				}
			}
			set
			{
				SetHostPort(value);
			}
		}

		#endregion

		#region Constructors

		public SIPAddress()
		{
		}

		public SIPAddress(string userName, string address)
			: this(AddrSpecType.Sip, null, userName, address)
		{
		}

		public SIPAddress(string displayName, string userName, string address)
			: this(AddrSpecType.Sip, displayName, userName, address)
		{
		}

		public SIPAddress(AddrSpecType addrSpecType, string displayName, string userName, string address)
		{
			AddrSpecType = addrSpecType;
			DisplayName = displayName;
			UserName = userName;
			Parameters = new List<SIPParam>();

			// A null address raises ArgumentException. AddrSpecType must be set before this point,
			// because SetHostPort branches on it.
			if (address == null) throw new ArgumentException("Parameter 'address' cannot be null.");
			SetHostPort(address);

			UriScheme = AddrSpec.GetUriScheme(addrSpecType, address);
		}

		public void SetHostPort(string address)
		{
			// For absolute URIs, the part after the first ':' (or the whole string if there is
			// none) becomes both Host and UserName, and Port is left as it was: 'x:y' gives Host
			// 'y'.
			if (AddrSpecType == AddrSpecType.AbsoluteUri)
			{
				var _tmp = address.Split(':');
				if (_tmp.Length > 1)
				{
					Host = _tmp[1];
					UserName = Host;
					return;
				}
				else
				{
					Host = _tmp[0];
					UserName = Host;
					return;
				}

			}

			Host = address;
			// 5060 is the fallback port. 'host:5080' gives Host 'host' and Port 5080 and marks the
			// port as set, while 'host:abc' gives Host 'host' and Port 5060.
			Port = 5060;

			var split = address.Split(':');
			if (split.Length > 1)
			{
				Host = split[0];
				int port;
				if (int.TryParse(split[split.Length - 1], out port))
				{
					Port = port;
					_portSet = true;
				}
			}
		}

		private bool _portSet;

		#endregion

		#region Methods

		/// <summary>
		/// Returns the param with the given name. If the param appears more than once, only the first will be returned.
		/// </summary>
		/// <param name="paramName"></param>
		/// <returns></returns>
		public string GetParam(string paramName)
		{
			var compName = paramName.ToLower();

			foreach (var param in Parameters)
			{
				if (param.Name.ToLower() == compName)
				{
					return param.Value;
				}
			}

			return null;
		}


		/// <summary>
		/// Returns all params with the given name.
		/// </summary>
		/// <param name="paramName"></param>
		/// <returns></returns>
		public List<string> GetParams(string paramName)
		{
			var compName = paramName.ToLower();
			// Names match without regard to case, values keep the order of the list, and no match
			// gives an empty list, not null.
			var selectedParams = Parameters.FindAll(x => x.Name.ToLower() == compName);
			if (selectedParams.Count > 0)
				return selectedParams.Select(sipParam => sipParam.Value).ToList();
			else
				return new List<string>();
		}

		public static SIPAddress Create(string uri)
		{
			string _uri;
			AddrSpecType _addrSpecType;
			// The scheme prefix is matched without regard to case and then removed. A string with
			// neither sip: nor sips: keeps its full text and is parsed as an absolute URI.
			if (uri.ToLower().StartsWith("sips:"))
			{
				_addrSpecType = VoIP.AddrSpecType.Sips;
				_uri = uri.Substring(5);
			}
			else if (uri.ToLower().StartsWith("sip:"))
			{
				_addrSpecType = VoIP.AddrSpecType.Sip;
				_uri = uri.Substring(4);
			}
			else
			{
				_addrSpecType = VoIP.AddrSpecType.AbsoluteUri;
				_uri = uri;
			}

			string _user = null;
			string _addr;
			string[] split = _uri.Split('@');
			if (split.Length == 1)
			{
				_addr = split[0];
			}
			else if (split.Length == 2)
			{
				_user = split[0];
				_addr = split[1];
			}
			else
			{
				// More than one '@' makes the URI unreadable, and null is returned. With no '@',
				// the user stays null.
				return null;
			}

			return new SIPAddress(_addrSpecType, null, _user, _addr);
		}

		public SIPAddress Clone()
		{
			// Passing Address instead of Host keeps the information on whether a port was parsed.
			// Parameters are copied as new SIPParam objects, so the clone's list can be changed
			// without touching this one.
			SIPAddress number = new SIPAddress(AddrSpecType, DisplayName, UserName, Address);
			foreach (SIPParam param in Parameters)
				number.Parameters.Add(new SIPParam(param.Name, param.Value));
			return number;
		}

		public bool PartiallyEquals(SIPAddress other)
		{
			if (other == null) return false;
			if (UserName != other.UserName) return false;
			if (Host != other.Host) return false;
			if (Port != other.Port) return false;
			return true;
		}

		public string GetFormattedString()
		{
			if (AddrSpecType == AddrSpecType.AbsoluteUri)
			{
				return string.Format("{0}:{1}", UriScheme, Address);
			}

			return string.Format("{0} <{1}:{2}@{3}>", DisplayName, AddrSpecType, UserName, Address);
		}

		public override bool Equals(object obj)
		{
			var compareTo = obj as SIPAddress;
			if (compareTo == null) return false;

			if (!PartiallyEquals(compareTo)) return false;
			if (!Parameters.StructuralEquality(compareTo.Parameters)) return false;

			if (DisplayName != compareTo.DisplayName) return false;
			if (AddrSpecType != compareTo.AddrSpecType) return false;
			return true;
		}

		public override int GetHashCode()
		{
			// Uses only fields that Equals also compares, so equal addresses get equal hashes; a
			// null user adds 0.
			var retVal = 0;
			if (UserName != null) retVal += UserName.GetHashCode();
			return AddrSpecType.GetHashCode() + retVal + Host.GetHashCode() + Port.GetHashCode();
		}

		public override string ToString()
		{
			if (AddrSpecType == AddrSpecType.AbsoluteUri)
			{
				return string.Format("{0}:{1}", UriScheme, Address);
			}

			if (UserName == null)
				return string.Format("{0} <{1}:{2}>", DisplayName, AddrSpecType, Address);

			return string.Format("{0} <{1}:{2}@{3}>", DisplayName, AddrSpecType, UserName, Address);
		}

		public void AddOrUpdateParam(string name, string value)
		{
			// Names match without regard to case. The first match is updated in place and keeps
			// its original spelling; if there is no match, a new parameter is added at the end.
			var nameLower = name.ToLower();

			var found = false;
			foreach (var param in Parameters)
			{
				if (param.Name.ToLower() == nameLower)
				{
					param.Value = value;
					found = true;
					break;
				}
			}

			if (found) return;
			Parameters.Add(new SIPParam(name, value));
		}

		#endregion
	}
}
