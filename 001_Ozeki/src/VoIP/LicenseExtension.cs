/*
 * Acts as an internal PBX extension that places outgoing server calls for an owner and attaches a
 * handler that plays a notice on them: a demo notice, a license-limit notice or rejection, or an
 * expiry notice. The handler comes from the call-limit config, either custom speech text or a WAV
 * file, with a fallback to speech of a fixed text. Handlers sit in a concurrent set until they
 * raise Completed, which keeps them referenced while the call runs. The message and incoming-call
 * callbacks do nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    internal class LicenseExtension : IExtension
    {
        IPBXLocalCallFactory pbxCallFactory;
        ConcurrentHashSet<ILicenseCallHandler> callHandlers;

        public LicenseExtension(IPBXLocalCallFactory pbxCallFactory)
        {
            Account = new Account("LicenseExtension", "LicenseExtension", "");
            this.pbxCallFactory = pbxCallFactory;
            callHandlers = new ConcurrentHashSet<ILicenseCallHandler>();
        }

        /// <summary>
        /// Set only by CreateDemoCall, from the owner's ID; it stays null until a demo call has
        /// been created.
        /// </summary>
        public string ExtensionID { get; private set;}

        /// <summary>
        /// Gets the type of the extension.
        /// </summary>
        /// <value>Extension type.</value>
        public string Type
        {
            get
            {
                return "LicenseExtension";
            }
        }

        public Account Account { get; private set; }

        public void OnMessageReceived(Message message)
        { }

        public void OnCalled(IPBXCall call, IncomingCallParams callParams)
        { }

        public ISessionCall CreateDemoCall(IExtensionBase owner, DialParameters dialParams)
        {
            ExtensionID = owner.ExtensionID;
            return CreateCallHandler(owner, "Thank you for using Ozeki VoIP SDK for more information please contact us at info@sdk-vendor.example", dialParams);
        }

        public ISessionCall CreateLicenseLimitCall(ICallLimitConfigurator config, ISessionCall call, IExtensionBase owner, DialParameters dialParams)
        {

            // In RejectCall mode the server call is still created, but a RejectCallHandler refuses
            // the original caller instead of playing anything.
            if (config.MaxCallLimitMode == CallLimitMode.RejectCall)
            {
                var extCaller = pbxCallFactory.CreateOutgoingServerCall(owner, dialParams, true);
                RejectCallHandler rejectCallHandler = new RejectCallHandler(extCaller, call);
                AddCallHandler(rejectCallHandler);
                return extCaller;
            }

            // The other limit modes pass the config on, so custom speech text or a WAV file can
            // replace the default text.
            return CreateCallHandler(owner, "The license limit for Ozeki VoIP SDK has been reached. Please contact us at info@sdk-vendor.example", dialParams, config);
        }

        public ISessionCall CreateLicenseExpiredCall(IExtensionBase owner, DialParameters dialParams)
        {
            return CreateCallHandler(owner, "Ozeki VoIP SDK license has expired. Please contact us at info@sdk-vendor.example", dialParams);
        }

        ISessionCall CreateCallHandler(IExtensionBase owner, string text, DialParameters dialParams, ICallLimitConfigurator config = null)
        {
            // The server call is created first, because the handler needs it to subscribe to its
            // state changes.
            var extCaller = pbxCallFactory.CreateOutgoingServerCall(owner, dialParams, true);
            // The handler may be null (no TTS and no WAV file); then there is nothing to keep.
            ILicenseCallHandler callHandler = CreateCallHandler(extCaller, text, config);
            if (callHandler != null)
                AddCallHandler(callHandler);

            return extCaller;

        }

        ILicenseCallHandler CreateCallHandler(ICall pbxCall, string text, ICallLimitConfigurator config)
        {

            ILicenseCallHandler callHandler = null;

            // The config is null for demo and expiry calls, so only the fixed-text speech fallback
            // below applies to them.
            if (config != null)
            {
                switch (config.MaxCallLimitMode)
                {
                    case CallLimitMode.CustomTextToSpeech:
                        // Custom speech needs non-null text, Windows, and a discovered TTS
                        // factory; if any is missing the fallback below is tried.
                        if (config.CustomSpeechText != null &&
                            OzCommonWindows.IsRunningOnWindows() &&
                            TTSCallHandlerFactory.Instance != null)
                        {
                            callHandler = TTSCallHandlerFactory.Instance.GetTTSHandler(pbxCall, config.CustomSpeechText);
                        }
                        break;
                    case CallLimitMode.WavFile:
                        // A null or empty path skips the WAV option and falls through to the
                        // default.
                        if(!String.IsNullOrEmpty(config.CustomWavFilePath))
                        {
                            try
                            {
                                // Ownership of the opened stream passes to the handler. If opening
                                // fails or the handler throws, the exception is swallowed and the
                                // speech fallback is tried.
                                var wavFileStream = File.OpenRead(config.CustomWavFilePath);
                                callHandler = new CallWavHandler(pbxCall, wavFileStream);
                            }
                            catch
                            {
                            }
                        }
                        break;
                }
            }


            // The fallback applies when no custom handler was built for any reason. It still
            // yields null off Windows or without a factory, leaving the call with no handler.
            if (callHandler == null && OzCommonWindows.IsRunningOnWindows() && TTSCallHandlerFactory.Instance != null)
            {
                callHandler = TTSCallHandlerFactory.Instance.GetTTSHandler(pbxCall, text);
            }

            return callHandler;
        }

        void AddCallHandler(ILicenseCallHandler callHandler)
        {
            // The handler stays in the set until its Completed event removes it.
            callHandlers.TryAdd(callHandler);
            callHandler.Completed += delegate
            {
                callHandlers.TryRemove(callHandler);
            };
        }
    }
}
