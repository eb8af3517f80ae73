/*
 * Holds the pluggable call manager hooks: call filter, extension status checker, transfer filter
 * and call logger. The constructor installs a status checker that returns null and a logger that
 * discards entries, and the other two hooks start null.
 */
using Ozeki.Common;

namespace Ozeki.VoIP
{
    internal class CallManagerExtensions : ICallManagerExtensions
    {
        private ICallFilter _callFilter;
        public ICallFilter CallFilter
        {
            get { return _callFilter; }
            set 
            {
                // The filter is stored only when the license type equals the enum's default value.
                // Any other license type throws LicenseException 30007 and keeps the previous
                // filter.
                if (LicenseManager.Instance.LicenseType == default(ProductLicenseType))
                {
                    _callFilter = value;
                    return;
                }

                throw new LicenseException(30007, "Call filter can be set only with the activated verision of the VoIP SIP SDK."); 
            }
        }

        public IExtensionStatusChecker ExtensionStatusChecker
        {
            get;
            set;
        }

        public ITransferFilter TransferFilter
        {
            get;
            set;
        }

        public ICallLogger CallLogger
        {
            get;
            set;
        }

        public CallManagerExtensions()
        {
            ExtensionStatusChecker = new DefaultExtensionStatusChecker();
            CallLogger = new DebugLogger();
        }
    }
}
