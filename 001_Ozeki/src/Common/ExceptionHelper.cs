/*
 * Turns numeric error codes from three enums into formatted exceptions. The static constructor
 * fills one dictionary that maps an int code to a message template. Each Throw method casts its
 * enum value to int and formats the template with the supplied arguments through GetMessage. It
 * then throws the matching VoIPException, MediaException or LicenseException. A code with no
 * template makes the Throw method return without throwing, so the caller carries on past the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki.Common {
    public class ExceptionHelper {
        /// <summary>
        /// All three enums share this one int-keyed dictionary, and Dictionary.Add throws on a
        /// repeated key. If two members across VoIPExceptions, MediaExceptions and
        /// LicenseExceptions had the same numeric value, the type initializer would throw, and
        /// every later use of ExceptionHelper would raise TypeInitializationException.
        /// </summary>
        static ExceptionHelper() {
            _exceptionMessages = new Dictionary<int, string>();

            _exceptionMessages.Add((int)VoIPExceptions.EmptyLocalAddress, "Local\u00A0address\u00A0cannot\u00A0be\u00A0null.");
            _exceptionMessages.Add((int)VoIPExceptions.InvalidMinPortValue, "The\u00A0minPort\u00A0cannot\u00A0be\u00A0higher\u00A0than\u00A0the\u00A0maxPort.");
            _exceptionMessages.Add((int)VoIPExceptions.CannotCreateLogFile, "Log\u00A0file\u00A0can\u00A0not\u00A0be\u00A0created\u00A0on\u00A0the\u00A0entered\u00A0file\u00A0path.");
            _exceptionMessages.Add((int)VoIPExceptions.InvalidDsHost, "Invalid\u00A0domainServerHost\u00A0value.");
            _exceptionMessages.Add((int)VoIPExceptions.InvalidDsPort, "The\u00A0value\u00A0of\u00A0the\u00A0domainServerPort\u00A0has\u00A0to\u00A0be\u00A0between\u00A00\u00A0and\u00A065535.");
            // Takes two arguments, the port and then the network interface. With 5060 and eth0 it
            // gives Can't get sip port 5060 on network interface (eth0).
            _exceptionMessages.Add((int)VoIPExceptions.CannotRetrieveSipPort, "Can't\u00A0get\u00A0sip\u00A0port\u00A0{0} on\u00A0network\u00A0interface\u00A0({1}).");
            _exceptionMessages.Add((int)VoIPExceptions.CallWithoutRegistration, "Line\u00A0must\u00A0be\u00A0registered!");
            _exceptionMessages.Add((int)VoIPExceptions.InvalidNativeLibraries, "Could\u00A0not\u00A0load\u00A0native\u00A0dependencies.");
            _exceptionMessages.Add((int)VoIPExceptions.MissingOzVcdLibrary, "Could\u00A0not\u00A0load\u00A0{0}.");
            // Takes one argument, shown inside the parentheses.
            _exceptionMessages.Add((int)VoIPExceptions.TransportCreationError_ProtocolError, "Cannot\u00A0create\u00A0SIP\u00A0transport:\u00A0Not\u00A0supported\u00A0protocol\u00A0({0}).");
            _exceptionMessages.Add((int)VoIPExceptions.TransportCreationError_ListenerCreationError, "Cannot\u00A0create\u00A0SIP\u00A0transport:\u00A0Invalid\u00A0local\u00A0address\u00A0or\u00A0all\u00A0ports\u00A0are\u00A0busy.");
            _exceptionMessages.Add((int)VoIPExceptions.TransportCreationError_ListenerStartError, "Cannot\u00A0create\u00A0SIP\u00A0transport:\u00A0Invalid\u00A0local\u00A0address\u00A0or\u00A0port\u00A0cannot\u00A0be\u00A0created.");
            _exceptionMessages.Add((int)VoIPExceptions.TransportCreationError_RemoteEndPointCreationError, "Cannot\u00A0create\u00A0SIP\u00A0transport:\u00A0Invalid\u00A0remote\u00A0address.");
            // Takes one argument, placed after channel. Without it, string.Format fails and the
            // literal {0} stays in the message.
            _exceptionMessages.Add((int)VoIPExceptions.PortIsBusy, "Could\u00A0not\u00A0allocate\u00A0media\u00A0channel\u00A0{0}.\u00A0All\u00A0ports\u00A0are\u00A0busy.");
            _exceptionMessages.Add((int)VoIPExceptions.CallWithoutInnerLine, "Please\u00A0use\u00A0inner\u00A0phone\u00A0line\u00A0creation\u00A0method.");
            _exceptionMessages.Add((int)VoIPExceptions.InvalidExpirationTime, "Invalid ExpirationTime value, must be greater than 0.");
            _exceptionMessages.Add((int)VoIPExceptions.CreateCallWithoutInnerLine, "Please\u00A0use\u00A0inner\u00A0call\u00A0creation\u00A0method.");
            _exceptionMessages.Add((int)VoIPExceptions.InvalidUsername, "Username must not contain spaces.");
            _exceptionMessages.Add((int)VoIPExceptions.PortIsNotBusy, "Could\u00A0not\u00A0allocate\u00A0media\u00A0channel.\u00A0Invalid local address {0}.");
            _exceptionMessages.Add((int)VoIPExceptions.ZeroKeepAliveTimeout, "Invalid outbound proxy\u00A0value.");
            _exceptionMessages.Add((int)VoIPExceptions.KeepAliveTimeoutError, "Keep-alive interval must be greater than 5 seconds.");
            _exceptionMessages.Add((int)VoIPExceptions.RemoteHostUnreachableError, "Cannot connect to remote host. Check SIP account domain/outbound proxy settings.");
            _exceptionMessages.Add((int)VoIPExceptions.ServerShouldBeStarted, "The server must be started before retrieving services.");
            _exceptionMessages.Add((int)VoIPExceptions.CannotCreateDirectIpPhoneLine, "Cannot create direct IP phone line. The SIP port is already in use.");

            // Media codes follow; each template is looked up by the MediaExceptions value cast to
            // int.
            _exceptionMessages.Add((int)MediaExceptions.PlaybackDeviceNotStarted, "The\u00A0playback\u00A0device\u00A0has\u00A0not\u00A0been\u00A0initialized.");
            _exceptionMessages.Add((int)MediaExceptions.RecordingDeviceNotStarted, "The\u00A0recording\u00A0device\u00A0has\u00A0not\u00A0been\u00A0initialized.");
            _exceptionMessages.Add((int)MediaExceptions.VADCreationError, "VADDetector\u00A0creation\u00A0failed.");
            _exceptionMessages.Add((int)MediaExceptions.VADDisposedError, "VADDetector\u00A0already\u00A0disposed.");
            _exceptionMessages.Add((int)MediaExceptions.InvalidPCMDataForVAD, "PCM\u00A0data\u00A0length\u00A0must\u00A0be\u00A0equal\u00A0160.");
            _exceptionMessages.Add((int)MediaExceptions.UnexpectedErrorVAD, "Unexpected\u00A0error\u00A0occurred.");
            _exceptionMessages.Add((int)MediaExceptions.AECreationError, "Acoustic Echo Canceller creation\u00A0failed.");
            _exceptionMessages.Add((int)MediaExceptions.AEDisposedError, "Acoustic Echo Canceller already disposed.");
            _exceptionMessages.Add((int)MediaExceptions.SPPCreationError, "Preprocessor creation failed.");
            _exceptionMessages.Add((int)MediaExceptions.SPPDisposedError, "SPP\u00A0is\u00A0disposed.");
            _exceptionMessages.Add((int)MediaExceptions.SourceDestinationFormatErrorSource, "Source\u00A0MediaFormat\u00A0is\u00A0null.");
            _exceptionMessages.Add((int)MediaExceptions.SourceDestinationFormatErrorDestination, "Destination\u00A0MediaFormat\u00A0is\u00A0null.");
            _exceptionMessages.Add((int)MediaExceptions.NullSourceError, "Source\u00A0cannot\u00A0be\u00A0null.");
            _exceptionMessages.Add((int)MediaExceptions.NullDestinationError, "Destination\u00A0cannot\u00A0be\u00A0null.");
            // Takes two arguments, the source type and then the destination type.
            _exceptionMessages.Add((int)MediaExceptions.Connect2HandlersError, "Cannot\u00A0connect\u00A0media\u00A0handlers.\u00A0(Source\u00A0type:\u00A0{0},\u00A0Destination\u00A0type:\u00A0{1})");
            _exceptionMessages.Add((int)MediaExceptions.InvalidRotateAngle, "Invalid\u00A0value.\u00A0RotateAngle\u00A0value\u00A0must\u00A0be\u00A00,\u00A090,\u00A0180\u00A0or\u00A0270.");
            // Takes one argument, the path that was not found.
            _exceptionMessages.Add((int)MediaExceptions.WaveFormatInvalidFilePath, "File\u00A0not\u00A0found.\u00A0Path: {0}");
            _exceptionMessages.Add((int)MediaExceptions.WaveFormatInvalidFileFormat, "Unsupported\u00A0file\u00A0format.");
            _exceptionMessages.Add((int)MediaExceptions.VideoFormatNotSupported, "The\u00A0selected\u00A0resolution\u00A0and\u00A0frame\u00A0rate\u00A0is\u00A0not\u00A0supported\u00A0for\u00A0the\u00A0selected\u00A0video\u00A0capturing\u00A0device.");
            _exceptionMessages.Add((int)MediaExceptions.NoCapturingDevice, "No\u00A0capturing\u00A0device\u00A0selected.");
            _exceptionMessages.Add((int)MediaExceptions.DirectShowFilterGraph_ControlNull, "Control\u00A0is\u00A0null.");
            _exceptionMessages.Add((int)MediaExceptions.DirectShowFilterGraph_NotInitialized, "Could\u00A0not\u00A0initialize\u00A0camera.");
            _exceptionMessages.Add((int)MediaExceptions.UnsupportedBitsPerSample, "Bits\u00A0per\u00A0sample\u00A0must\u00A0be\u00A08\u00A0or\u00A016.");
            _exceptionMessages.Add((int)MediaExceptions.MediaFormatIsNull, "MediaFormat\u00A0is\u00A0null.");
            _exceptionMessages.Add((int)MediaExceptions.WaveFormatIsNull, "WaveFormat\u00A0is\u00A0null.");

            // License codes follow. LicenseCallError and LicenseLineError each take one argument,
            // the number the license permits.
            _exceptionMessages.Add((int)LicenseExceptions.DuplicatedLicenseError, "License\u00A0is\u00A0already\u00A0set.");
            _exceptionMessages.Add((int)LicenseExceptions.EmptyUserIdError, "User\u00A0id\u00A0cannot\u00A0be\u00A0empty.");
            _exceptionMessages.Add((int)LicenseExceptions.EmptyLicenseKeyError, "License\u00A0key\u00A0cannot\u00A0be\u00A0empty.");
            _exceptionMessages.Add((int)LicenseExceptions.InvalidLicenseError, "User\u00A0name\u00A0or\u00A0license\u00A0key\u00A0is\u00A0not\u00A0valid.");
            // With the argument 2 this reads Your VoIP SDK license does not allow more than 2
            // parallel call(s). with the non-breaking spaces kept.
            _exceptionMessages.Add((int)LicenseExceptions.LicenseCallError, "Your\u00A0VoIP\u00A0SDK\u00A0license\u00A0does\u00A0not\u00A0allow\u00A0more\u00A0than\u00A0{0}\u00A0parallel\u00A0call(s).");
            _exceptionMessages.Add((int)LicenseExceptions.ExpiredLicenseError, "VoIP\u00A0SDK\u00A0trial\u00A0period\u00A0has\u00A0expired.");
            _exceptionMessages.Add((int)LicenseExceptions.LicenseLineError, "Your\u00A0VoIP\u00A0SDK\u00A0license\u00A0does\u00A0not\u00A0allow\u00A0more\u00A0than\u00A0{0}\u00A0phone\u00A0line(s).");
        }

        /// <summary>
        /// params lets callers pass template arguments inline. An unknown code returns silently
        /// instead of throwing.
        /// </summary>
        public static void ThrowVoIPException(VoIPExceptions ex, params object[] args) {
            string messageToThrow = GetMessage((int)ex, args);
            if (messageToThrow == null)
                return;
            throw new VoIPException((int)ex, messageToThrow);
        }

        /// <summary>
        /// Same pattern as ThrowVoIPException, but the inner exception is always null.
        /// </summary>
        public static void ThrowMediaException(MediaExceptions ex, params object[] args) {
            string messageToThrow = GetMessage((int)ex, args);
            if (messageToThrow == null)
                return;
            throw new MediaException((int)ex, messageToThrow, null);
        }

        /// <summary>
        /// Same pattern for license codes; LicenseException sets the inner exception to null
        /// itself.
        /// </summary>
        public static void ThrowLicenseException(LicenseExceptions ex, params object[] args) {
            string messageToThrow = GetMessage((int)ex, args);
            if (messageToThrow == null)
                return;
            throw new LicenseException((int)ex, messageToThrow);
        }

        /// <summary>
        /// Returns null only for unknown codes. Otherwise it returns the formatted text or, if
        /// formatting fails, the unformatted template.
        /// </summary>
        protected static string GetMessage(int exNum, params object[] args) {
            if (!_exceptionMessages.Keys.Contains(exNum)) {
                return null;
            }
            string message = _exceptionMessages[exNum];
            try {
                // A template with more placeholders than arguments, such as LicenseLineError
                // called with no args, makes string.Format throw FormatException. That is
                // swallowed and the template is returned with its literal {0}. Extra arguments are
                // ignored.
                message = string.Format(message, args);
            } catch {
                //don't throw exception
            }
            return message;
        }

        /// <summary>
        /// Written only by the static constructor and only read afterwards; being static, it is
        /// shared by all callers.
        /// </summary>
        private static Dictionary<int, string> _exceptionMessages;
    }
}
