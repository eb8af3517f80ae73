using Ozeki.Common;
using System;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Object of this type containes the services to extend the behavior of the call manager
    /// </summary>
    class CallManagerExtensions: ICallManagerExtensions
    {
        private ICallFilter _callFilter;

        /// <summary>
        /// Get or set the call filter
        /// </summary>
        public ICallFilter CallFilter 
        { 
            get { return _callFilter; } 
            set 
            {
                if (LicenseManager.Instance.LicenseType != LicenseType.Full)
                    throw new LicenseException(30007, 
                        "Call filter can be set only with the activated verision of the VoIP SIP SDK."); 
                _callFilter = value;
            }
        }

        /// <summary>
        /// Get or set the extension status checker
        /// </summary>
        public IExtensionStatusChecker ExtensionStatusChecker {get; set;}

        public ITransferFilter TransferFilter {get; set;}

        /// <summary>
        /// Get or set the log object to be used
        /// </summary>
        public ICallLogger CallLogger { get; set; }

        public CallManagerExtensions()
        {
            this.ExtensionStatusChecker = new DefaultExtensionStatusChecker();
            this.CallLogger = new DebugLogger();
        } 
    }

    class DefaultExtensionStatusChecker: IExtensionStatusChecker
    {
        public ExtensionStatusResult CheckStatus(RouteInfo routeParams)
        {
            return null;
        }
    }
}
