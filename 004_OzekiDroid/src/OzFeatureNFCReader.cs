/*
 * Provides the NFC reader feature as a lazily created singleton. When it starts, it checks the
 * Android NFC service for a default adapter. Only when an adapter exists does it make sure exactly
 * one OzC_NFCReaderAndroid connection is registered, adding a new protected connection if none is
 * found.
 */
using Android.Content;
using Android.Nfc;
using System.Linq;

namespace Ozeki.Droid
{
    /// <summary>
    /// A Feature for polling NFC cards.
    /// </summary>
    [OzA_NiceTypeName("NFC reader")]
    public class OzFeatureNFCReader : OzFeature
    {
        private static readonly object _sync = new object();

        private static OzFeatureNFCReader _instance;

        /// <summary>
        /// Makes it possible to reach the NFC Feature.
        /// </summary>
        public static OzFeatureNFCReader Instance
        {
            get
            {
                if (_instance != null)
                    return _instance;

                lock (_sync)
                {
                    // The field is checked again under the lock, so concurrent first calls still
                    // produce a single instance.
                    if (_instance != null)
                        return _instance;

                    _instance = new OzFeatureNFCReader();
                    return _instance;
                }
            }
        }

        protected OzFeatureNFCReader()
            : base() { }

        protected override void DoStart()
        {
            base.DoStart();

            // On a device with no NFC adapter, DefaultAdapter is null and the method returns
            // before any connection is looked up or created.
            if (((NfcManager)OzFrameworkAndroid.AndroidExecutionContext.GetSystemService(Context.NfcService)).DefaultAdapter == null)
                return;

            // SingleOrDefault throws if two or more NFC reader connections are already registered.
            OzC conn = OzConnectionManager.Instance.Select().Query().SingleOrDefault(x => x is OzC_NFCReaderAndroid);
            if (conn == null)
            {
                conn = new OzC_NFCReaderAndroid();
                // The connection is added as a protected item only when the lookup found none.
                OzConnectionManager.Instance.AddProtectedItem(conn);
            }
        }
    }
}
