/*
 * Event arguments carrying a list of per-extension SIP backup records.
 */
using System.Collections.Generic;
using System;

namespace Ozeki.VoIP
{
    public class SIPBackupInfo : EventArgs
    {
        public List<SIPExtensionBackupInfo> Extensions { get; set; }
    }
}
