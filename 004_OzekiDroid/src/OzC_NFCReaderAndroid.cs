/*
 * Turns Android NFC tag detections into Ozeki chat messages and a stored list of tags.
 * PerformConnect attaches the handler to a broadcast receiver registered for the OZ_NFC_READ
 * action, and PerformDisconnect detaches and unregisters it. For each detected tag, the handler
 * reads the tag ID and every technology it recognises, and fills a matching sub-object for each
 * one. It then sends the tag's text to the engine, and also to subscribers when that power exists,
 * and finally records the tag in the item manager that backs the test form. Init runs both on
 * construction and after deserialization, so the receiver and the manager exist before any
 * connect.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Android.App;
using Android.Content;
using Android.Nfc;
using Android.Nfc.Tech;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Ozeki;

namespace Ozeki.Droid
{
    /// <summary>
    /// Android NFC Reader. Use it to detect nearby NFC tags. Whenever Android detects an NFC tag nearby, OZEKI will receive its details.
    /// </summary>
    [OzA_FormHeader(DescriptionLabel = "Use your Android NFC reader.")]
    [OzA_Description("Use your Android NFC reader.")]
    [OzA_NiceTypeName("NFC reader")]
    [OzA_Icon("NfcControllerCircuitSymbol.svg", Mini16x16 = "NfcControllerTypeIcon.svg")]
    [DataContract(Name="OzCNFCReader", Namespace = "Ozeki.Android")]
    public class OzC_NFCReaderAndroid : OzC_Chat, IOzTestFormProvider
    {
        /// <summary>
        /// Intent action the receiver is filtered on in PerformConnect; broadcasts that carry any
        /// other action never reach the handler.
        /// </summary>
        public const string NFCACTIONSTR = "OZ_NFC_READ";

        /// <summary>
        /// Created in Init; the same instance is registered on connect and unregistered on
        /// disconnect.
        /// </summary>
        private OzNFCBroadcastReceiver _receiver;
        private OzItemManager<OzNFCTag> _detectedTags;
        /// <summary>
        /// Admin view of _detectedTags built once in Init, so the test form shows the tags stored
        /// by the handler.
        /// </summary>
        private OzGPC _testNfcGPC;

        /// <summary>
        /// Creates a generated unique name for a managed type.
        /// </summary>
        /// <param name="t">The type of the managed object.</param>
        /// <returns>A nice type name.</returns>
        public override string CreateName(Type t)
        {
            return OzManagedItem_NameMaker.CreateNameByType(t, this);
        }

        /// <summary>
        /// Runs once per broadcast tag read, with e.Item holding the Android Tag that was detected.
        /// </summary>
        void _receiver_OnNFCReadOccured(object sender, OzEventArgs<Tag> e)
        {
            OzNFCTag detectedTag = new OzNFCTag();

            Tag eTag = e.Item;

            //Examine the interfaces the NFC tag supports:
            IEnumerable<string> simplifiedClassNames = eTag.GetTechList().Select(x => x.Split('.').Last());

            // The ID becomes dash-separated hex, so bytes 04 A2 1F give "04-A2-1F". Tech names
            // have already lost their package prefix, so "android.nfc.tech.NfcA" becomes "NfcA",
            // which is the form the switch cases compare against.
            detectedTag.ID = BitConverter.ToString(eTag.GetId());
            detectedTag.TechList = string.Join(", ", simplifiedClassNames);

            //Go through the names, call corresponding static method with the same name.
            //This will get back us the Tag proper from the intent tag returned:
            foreach (string tagInterfaceType in simplifiedClassNames)
            {
                //These nested switch blocs represent all techs which are accessible by android.nfc.

                switch (tagInterfaceType)
                {
                    // Names with no case here are skipped without error. A tag reporting several
                    // technologies fills several sub-objects, one per matching case.
                    case "NfcA":
                        NfcA nfcA = NfcA.Get(eTag);
                        detectedTag.NfcA = new OzNfcA();

                        // Two uppercase hex digits with a prefix, so a SAK of 8 is shown as
                        // "0x08".
                        detectedTag.NfcA.SAK = "0x" + nfcA.Sak.ToString("X2");

                        // The ATQA bytes are reversed and joined without dashes, so bytes {0x44,
                        // 0x00} are shown as "0x0044".
                        byte[] atqAReversed = nfcA.GetAtqa().Reverse().ToArray();
                        detectedTag.NfcA.ATQA = "0x" + BitConverter.ToString(atqAReversed).Replace("-", "");
                        break;

                    case "NfcB":
                        NfcB nfcB = NfcB.Get(eTag);
                        detectedTag.NfcB = new OzNfcB();

                        detectedTag.NfcB.MaxTransceiveLength = nfcB.MaxTransceiveLength;
                        // These byte arrays are stored as dash-separated hex strings, unlike the
                        // SAK and ATQA, which are prefixed and undashed.
                        detectedTag.NfcB.ProtocolInfo = BitConverter.ToString(nfcB.GetProtocolInfo());
                        detectedTag.NfcB.ApplicationData = BitConverter.ToString(nfcB.GetApplicationData());
                        break;

                    case "NfcF":
                        NfcF nfcF = NfcF.Get(eTag);
                        detectedTag.NfcF = new OzNfcF();

                        detectedTag.NfcF.MaxTransceiveLength = nfcF.MaxTransceiveLength;
                        detectedTag.NfcF.SystemCode = BitConverter.ToString(nfcF.GetSystemCode());
                        detectedTag.NfcF.Manufacturer = BitConverter.ToString(nfcF.GetManufacturer());
                        break;

                    case "NfcV":
                        NfcV nfcV = NfcV.Get(eTag);
                        detectedTag.NfcV = new OzNfcV();

                        // DsfId and ResponseFlags are stored with their default ToString, so they
                        // read as decimal numbers rather than hex.
                        detectedTag.NfcV.DsfId = nfcV.DsfId.ToString();
                        detectedTag.NfcV.ResponseFlags = nfcV.ResponseFlags.ToString();
                        detectedTag.NfcV.MaxTransceiveLength = nfcV.MaxTransceiveLength;
                        break;

                    case "IsoDep":
                        IsoDep isoDep = IsoDep.Get(eTag);
                        detectedTag.IsoDep = new OzIsoDep();
                        // Unlike the other technologies, IsoDep keeps MaxTransceiveLength as a
                        // string.
                        detectedTag.IsoDep.MaxTransceiveLength = isoDep.MaxTransceiveLength.ToString();
                        detectedTag.IsoDep.HiLayerResponse = BitConverter.ToString(isoDep.GetHiLayerResponse());
                        detectedTag.IsoDep.HistoricalBytes = BitConverter.ToString(isoDep.GetHistoricalBytes());
                        detectedTag.IsoDep.IsExtendedLengthApduSupported = isoDep.IsExtendedLengthApduSupported;
                        break;

                    case "MifareClassic":
                        MifareClassic mifareClassic = MifareClassic.Get(eTag);
                        detectedTag.MifareClassic = new OzMifareClassic();

                        detectedTag.MifareClassic.MaxTransceiveLength = mifareClassic.MaxTransceiveLength;
                        detectedTag.MifareClassic.BlockCount = mifareClassic.BlockCount;
                        detectedTag.MifareClassic.SectorCount = mifareClassic.SectorCount;
                        detectedTag.MifareClassic.Size = mifareClassic.Size;
                        // The Type enum is stored by its member name.
                        detectedTag.MifareClassic.Type = mifareClassic.Type.ToString();
                        break;

                    case "MifareUltralight":
                        MifareUltralight mifareUltralight = MifareUltralight.Get(eTag);
                        detectedTag.MifareUltralight = new OzMifareUltralight();

                        detectedTag.MifareUltralight.MaxTransceiveLength = mifareUltralight.MaxTransceiveLength;
                        detectedTag.MifareUltralight.Type = mifareUltralight.Type.ToString();
                        break;

                    case "Ndef":
                        Ndef ndef = Ndef.Get(eTag);
                        detectedTag.Ndef = new OzNdef();

                        detectedTag.Ndef.MaxSize = ndef.MaxSize;
                        detectedTag.Ndef.IsWritable = ndef.IsWritable;
                        // Ndef already reports its type as a string, so it is copied unchanged.
                        detectedTag.Ndef.Type = ndef.Type;
                        break;
                }
            }

            // The text goes to the engine first, then to subscribers only when the power is
            // present. Storing comes last, so an exception while sending would leave the tag
            // unrecorded.
            Out_ToEngine(detectedTag.ToString());

            if (PowerHost.HasPower<OzPowerSubscribers>())
            {
                PowerHost.GetPower<OzPowerSubscribers>().SubscriptionManager.Out_ToSubscribers(detectedTag.ToString());
            }

            //Store what we have found:
            _detectedTags.AddOrUpdate(detectedTag);
        }

        /// <summary>
        /// Returns the view built in Init rather than creating a new one on each call.
        /// </summary>
        public override OzGPC GetTestGPC()
        {
            return _testNfcGPC;
        }


        /// <summary>
        /// NFC Reader start listening for NFC tags.
        /// </summary>
        protected override void PerformConnect()
        {
            // The filter matches only NFCACTIONSTR, so the receiver ignores every other broadcast.
            IntentFilter nfcIntentFilter = new IntentFilter();
            nfcIntentFilter.AddAction(NFCACTIONSTR);

            // The handler is attached before the receiver is registered, so any broadcast that is
            // delivered already has a subscriber.
            _receiver.OnNFCReadOccured += new EventHandler<OzEventArgs<Tag>>(_receiver_OnNFCReadOccured);
            OzFrameworkAndroid.RegisterBroadcastReceiver(_receiver, nfcIntentFilter);

            CallOnConnected();
        }

        /// <summary>
        /// NFC reader stop listening for NFC tags.
        /// </summary>
        protected override void PerformDisconnect()
        {
            // Unsubscribing with a fresh delegate instance works because delegates compare equal
            // when their target and method match.
            _receiver.OnNFCReadOccured -= new EventHandler<OzEventArgs<Tag>>(_receiver_OnNFCReadOccured);
            OzFrameworkAndroid.UnregisterBroadcastReceiver(_receiver);

            CallOnDisconnected();
        }

        /// <summary>
        /// Creates the default powers for the object.
        /// </summary>
        /// A power can be used to change the native behavior of the object.
        protected override void CreatePowers()
        {
            base.CreatePowers();

            // This is the power that the HasPower checks in the tag handler and in GetTabs look
            // for.
            CreatePower(typeof(OzPowerSubscribers));
        }

        /// <summary>
        /// Provides additional tabs on Monitor.
        /// </summary>
        /// <returns>Additional monitor tabs.</returns>
        /// <param name="r">HTTP request parameters.</param>
        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            List<OzProvidedTabPage> tabs = base.GetTabs(r);
            if (PowerHost.HasPower<OzPowerSubscribers>())
            {
                // The Subscribers tab appears only while the subscribers power exists.
                tabs.Add(new OzProvidedTabPage("Subscribers", PowerHost.GetPower<OzPowerSubscribers>().SubscriptionManager.Admin(), "events.svg"));
            }
            return tabs;
        }

        /// <summary>
        /// Empty constructor, default inicializator of Android NFC Reader.
        /// </summary>
        public OzC_NFCReaderAndroid()
        {
            // Init creates the receiver, the tag manager and the test view that every other member
            // relies on.
            Init();
        }

        public override void OnDeserializedByOzF2()
        {
            // Objects restored by OzF2 come through this hook, so Init recreates the fields, which
            // carry no DataMember attribute. It runs before the base call so the fields exist
            // during base handling.
            Init();
            base.OnDeserializedByOzF2();
        }

        void Init()
        {
            // Calling Init again replaces the receiver and discards any tags stored earlier.
            _receiver = new OzNFCBroadcastReceiver();
            _detectedTags = new OzItemManager<OzNFCTag>();
            _testNfcGPC = _detectedTags.Admin();
        }
    }
}
