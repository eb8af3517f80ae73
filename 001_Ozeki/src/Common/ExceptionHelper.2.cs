/*
 * Maps numeric error codes to message templates and turns a code plus optional format arguments
 * into a thrown SDK exception. The static constructor fills one shared table. Each Throw method
 * casts its enum value to int, asks GetMessage for the formatted text, and throws the matching
 * exception type carrying that same code. Codes are grouped by thousands, with the 20000 and 30000
 * ranges marked for media and licensing. A code with no table entry produces no exception at all,
 * and the Throw call simply returns to its caller.
 */
namespace Ozeki.Common
{
    using System;
    using System.Linq;
    using System.Collections.Generic;

	public class ExceptionHelper
	{
		/// <summary>
		/// Filled once by the static constructor and only read afterwards. Its keys are the integer
		/// values of the enum members the Throw methods receive.
		/// </summary>
		static private Dictionary<int, string> _exceptionMessages;

		static ExceptionHelper()
		{
			_exceptionMessages = new Dictionary<int, string>();
			_exceptionMessages.Add(10000, "Local\u00A0address\u00A0cannot\u00A0be\u00A0null.");
			_exceptionMessages.Add(10001, "The\u00A0minPort\u00A0cannot\u00A0be\u00A0higher\u00A0than\u00A0the\u00A0maxPort.");
			_exceptionMessages.Add(10002, "Log\u00A0file\u00A0can\u00A0not\u00A0be\u00A0created\u00A0on\u00A0the\u00A0entered\u00A0file\u00A0path.");
			_exceptionMessages.Add(10003, "Invalid\u00A0domainServerHost\u00A0value.");
			_exceptionMessages.Add(10004, "The\u00A0value\u00A0of\u00A0the\u00A0domainServerPort\u00A0has\u00A0to\u00A0be\u00A0between\u00A00\u00A0and\u00A065535.");
			// A template containing {0} or {1} expects that many arguments from the Throw call.
			// Here the first slot takes the port and the second the network interface.
			_exceptionMessages.Add(10005, "Can't\u00A0get\u00A0sip\u00A0port\u00A0{0} on\u00A0network\u00A0interface\u00A0({1}).");
			_exceptionMessages.Add(10006, "Line\u00A0must\u00A0be\u00A0registered!");
			_exceptionMessages.Add(10007, "Could\u00A0not\u00A0load\u00A0native\u00A0dependencies.");
			_exceptionMessages.Add(10008, "Could\u00A0not\u00A0load\u00A0{0}.");
			_exceptionMessages.Add(10009, "Cannot\u00A0create\u00A0SIP\u00A0transport:\u00A0Not\u00A0supported\u00A0protocol\u00A0({0}).");
			_exceptionMessages.Add(10010, "Cannot\u00A0create\u00A0SIP\u00A0transport:\u00A0Invalid\u00A0local\u00A0address\u00A0or\u00A0all\u00A0ports\u00A0are\u00A0busy.");
			_exceptionMessages.Add(10011, "Cannot\u00A0create\u00A0SIP\u00A0transport:\u00A0Invalid\u00A0local\u00A0address\u00A0or\u00A0port\u00A0cannot\u00A0be\u00A0created.");
			_exceptionMessages.Add(10012, "Cannot\u00A0create\u00A0SIP\u00A0transport:\u00A0Invalid\u00A0remote\u00A0address.");
			_exceptionMessages.Add(10013, "Could\u00A0not\u00A0allocate\u00A0media\u00A0channel\u00A0{0}.\u00A0All\u00A0ports\u00A0are\u00A0busy.");
			_exceptionMessages.Add(10014, "Please\u00A0use\u00A0inner\u00A0phone\u00A0line\u00A0creation\u00A0method.");
			_exceptionMessages.Add(10015, "Invalid ExpirationTime value, must be greater than 0.");
			_exceptionMessages.Add(10016, "Please\u00A0use\u00A0inner\u00A0call\u00A0creation\u00A0method.");
			_exceptionMessages.Add(10017, "Username must not contain spaces.");
			_exceptionMessages.Add(10018, "Could\u00A0not\u00A0allocate\u00A0media\u00A0channel.\u00A0Invalid local address {0}.");
			_exceptionMessages.Add(10019, "Invalid outbound proxy\u00A0value.");
			_exceptionMessages.Add(10020, "Keep-alive interval must be greater than 5 seconds.");
			_exceptionMessages.Add(10021, "Cannot connect to remote host. Check SIP account domain/outbound proxy settings.");
			_exceptionMessages.Add(10022, "The server must be started before retrieving services.");
			_exceptionMessages.Add(10023, "Cannot create direct IP phone line. The SIP port is already in use.");

			// 20000..29999 Media
			_exceptionMessages.Add(20000, "The\u00A0playback\u00A0device\u00A0has\u00A0not\u00A0been\u00A0initialized.");
			_exceptionMessages.Add(20001, "The\u00A0recording\u00A0device\u00A0has\u00A0not\u00A0been\u00A0initialized.");
			_exceptionMessages.Add(20002, "VADDetector\u00A0creation\u00A0failed.");
			_exceptionMessages.Add(20003, "VADDetector\u00A0already\u00A0disposed.");
			_exceptionMessages.Add(20004, "PCM\u00A0data\u00A0length\u00A0must\u00A0be\u00A0equal\u00A0160.");
			_exceptionMessages.Add(20005, "Unexpected\u00A0error\u00A0occurred.");
			_exceptionMessages.Add(20006, "Acoustic Echo Canceller creation\u00A0failed.");
			_exceptionMessages.Add(20007, "Acoustic Echo Canceller already disposed.");
			// There is no entry for 20008, so a Throw call with that value finds no message and
			// returns without throwing.
			_exceptionMessages.Add(20009, "Preprocessor creation failed.");
			_exceptionMessages.Add(20010, "SPP\u00A0is\u00A0disposed.");
			_exceptionMessages.Add(20011, "Source\u00A0MediaFormat\u00A0is\u00A0null.");
			_exceptionMessages.Add(20012, "Destination\u00A0MediaFormat\u00A0is\u00A0null.");
			_exceptionMessages.Add(20013, "Source\u00A0cannot\u00A0be\u00A0null.");
			_exceptionMessages.Add(20014, "Destination\u00A0cannot\u00A0be\u00A0null.");
			_exceptionMessages.Add(20015, "Cannot\u00A0connect\u00A0media\u00A0handlers.\u00A0(Source\u00A0type:\u00A0{0},\u00A0Destination\u00A0type:\u00A0{1})");
			_exceptionMessages.Add(20016, "Invalid\u00A0value.\u00A0RotateAngle\u00A0value\u00A0must\u00A0be\u00A00,\u00A090,\u00A0180\u00A0or\u00A0270.");
			_exceptionMessages.Add(20017, "File\u00A0not\u00A0found.\u00A0Path: {0}");
			_exceptionMessages.Add(20018, "Unsupported\u00A0file\u00A0format.");
			_exceptionMessages.Add(20019, "The\u00A0selected\u00A0resolution\u00A0and\u00A0frame\u00A0rate\u00A0is\u00A0not\u00A0supported\u00A0for\u00A0the\u00A0selected\u00A0video\u00A0capturing\u00A0device.");
			_exceptionMessages.Add(20020, "No\u00A0capturing\u00A0device\u00A0selected.");
			_exceptionMessages.Add(20021, "Control\u00A0is\u00A0null.");
			_exceptionMessages.Add(20022, "Could\u00A0not\u00A0initialize\u00A0camera.");
			_exceptionMessages.Add(20023, "Bits\u00A0per\u00A0sample\u00A0must\u00A0be\u00A08\u00A0or\u00A016.");
			_exceptionMessages.Add(20024, "MediaFormat\u00A0is\u00A0null.");
			_exceptionMessages.Add(20025, "WaveFormat\u00A0is\u00A0null.");

			// 30000..39999 License
			_exceptionMessages.Add(30000, "License\u00A0is\u00A0already\u00A0set.");
			_exceptionMessages.Add(30001, "User\u00A0id\u00A0cannot\u00A0be\u00A0empty.");
			_exceptionMessages.Add(30002, "License\u00A0key\u00A0cannot\u00A0be\u00A0empty.");
			_exceptionMessages.Add(30003, "User\u00A0name\u00A0or\u00A0license\u00A0key\u00A0is\u00A0not\u00A0valid.");
			_exceptionMessages.Add(30004, "Your\u00A0VoIP\u00A0SDK\u00A0license\u00A0does\u00A0not\u00A0allow\u00A0more\u00A0than\u00A0{0}\u00A0parallel\u00A0call(s).");
			_exceptionMessages.Add(30005, "VoIP\u00A0SDK\u00A0trial\u00A0period\u00A0has\u00A0expired.");
			_exceptionMessages.Add(30006, "Your\u00A0VoIP\u00A0SDK\u00A0license\u00A0does\u00A0not\u00A0allow\u00A0more\u00A0than\u00A0{0}\u00A0phone\u00A0line(s).");
		}

		/// <summary>
		/// The enum value serves both as the dictionary key and as the error code given to the
		/// exception, so the enum numbering must match the keys in the table.
		/// </summary>
		public static void ThrowVoIPException(VoIPExceptions ex, params object[] args)
		{
			string msg = GetMessage((int)ex, args);
			// A null message means the code was not in the table. The method then returns
			// normally, so code after the Throw call keeps running.
			if (msg == null) { return; }

			throw new VoIPException((int)ex, msg);
		}

		public static void ThrowMediaException(MediaExceptions ex, params object[] args)
		{
			string msg = GetMessage((int)ex, args);
			if (msg == null) { return; }

			throw new MediaException((int)ex, msg);
		}

		public static void ThrowLicenseException(LicenseExceptions ex, params object[] args)
		{
			string msg = GetMessage((int)ex, args);
			if (msg == null) { return; }

			throw new LicenseException((int)ex, msg);
		}

		protected static string GetMessage(int exNum, params object[] args)
		{
			// An unknown code yields null rather than an exception, and the Throw methods take
			// that as the signal to skip throwing.
			if (!_exceptionMessages.Keys.Contains(exNum))
			{
				return null;
			}

			string msg = _exceptionMessages[exNum];
			try
			{
				// Formatting fills the placeholders from args and ignores any extra arguments, so
				// templates without braces pass through unchanged. If args has too few items, for
				// example code 10005 called with only a port, string.Format throws
				// FormatException. That exception is swallowed and the raw template, still
				// containing {0} and {1}, is returned instead.
				msg = string.Format(msg, args);
			}
			catch (Exception) { }

			return msg;
		}
	}
}
