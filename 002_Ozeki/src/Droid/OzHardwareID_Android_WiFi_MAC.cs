/*
 * Supplies a hardware identifier built from the MAC address of the first wireless interface that
 * the network interface manager reports, formatted as uppercase hex pairs joined by hyphens. The
 * string is computed on the first request and cached in _mac.
 */
using Android.Content;
using Android.Net;
using Android.Net.Wifi;
using Android.OS;
using System.Linq;

namespace Ozeki.Droid
{
    public class OzHardwareID_Android_WiFi_MAC : OzHardwareID
    {
        public override OzHardwareIDLetter BetuKod { get { return OzHardwareIDLetter.MAC; } protected set { } }

        private string _mac = string.Empty;

        /// <summary>
        /// When no wireless interface exists, _mac stays empty, so the next GetHardwareIDString
        /// call searches again.
        /// </summary>
        private void Init()
        {
            var intf = OzNetworkInterfaceManager.Instance.Select().Query().FirstOrDefault(x => x.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Wireless80211);

            if (intf == null)
            {
                _mac = string.Empty;
                return;
            }

            var sw = new System.IO.StringWriter();

            var bytes = intf.PhysicalAddress.GetAddressBytes();
            for (int i = 0; i < bytes.Length; i++)
            {
                // Example: bytes 0A,1B,2C give "0A-1B-2C"; no hyphen follows the last byte.
                sw.Write("{0}", bytes[i].ToString("X2"));
                if (i != bytes.Length - 1)
                {
                    sw.Write("-");
                }
            }

            _mac = sw.GetStringBuilder().ToString();
        }

        public override string GetHardwareIDString()
        {
            if (string.IsNullOrEmpty(_mac))
            {
                Init();
            }
            return _mac;
        }
    }
}
