using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Provider;
using Ozeki;
using Ozeki.Droid;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The phone's sensors, battery, flashlight, NFC reader and GPS reach the kernel's connections.
    /// A test connects a connection as the GUI's Connect button does.
    /// </summary>
    [Collection("Phone")]
    public class SensorTests
    {
        readonly DevicePhone _phone;

        public SensorTests(DevicePhone phone)
        {
            _phone = phone;
        }

        static T connected<T>() where T : OzC
        {
            var connection = OzConnectionManager.Instance.GetItems().OfType<T>().First();
            connection.Connect();
            Assert.Equal(OzConnectionState.CONNECTED, connection.ConnectionState);
            return connection;
        }

        [Fact]
        public void SensorReadingReachesTheKernel()
        {
            var light = connected<OzC_AndroidSensor_Light>();
            light.Config.RealTimeMeasurementData = true;
            light.Config.AutoMessage = true;
            var mark = _phone.Type("sensor light 120.5");
            _phone.WaitFor($"Message from connection {light.Name}: .*: 120.5 lx$", mark);
            Assert.Equal("120.5 lx", light.Value);
        }

        [Fact]
        public void PluggingTheChargerSendsOnAndUnpluggingOff()
        {
            _phone.Type("battery 50 none");
            var mark = _phone.Type("battery 50 usb");
            _phone.WaitFor(@"from ChargerMonitor\d+ to : on$", mark);
            mark = _phone.Type("battery 50 none");
            _phone.WaitFor(@"from ChargerMonitor\d+ to : off$", mark);
        }

        [Fact]
        public void SubscribersTabSubscribesAndUnsubscribesAnAddress()
        {
            var light = connected<OzC_AndroidSensor_Light>();
            _phone.Type($"config {light.Name} RealTimeMeasurementData true");
            var charger = OzConnectionManager.Instance.GetItems().OfType<OzCCharger>().First();
            _phone.Type("battery 80 none");
            foreach (var name in new[] { charger.Name, light.Name })
            {
                _phone.Type($"form {name} Subscribers");
                _phone.Type("set Address +3630111222");
                _phone.WaitFor(@"^- \+3630111222$", _phone.Type("click Subscribe"));
            }
            var mark = _phone.Type("sensor light 80");
            _phone.WaitFor($@"from {light.Name} to \+3630111222: 80 lx$", mark);
            mark = _phone.Type("battery 80 usb");
            _phone.WaitFor($@"from {charger.Name} to \+3630111222: on$", mark);

            _phone.Type("click Unsubscribe");
            mark = _phone.Type("sensor light 81");
            // The charger's subscriber still gets "off", after whatever the reading sent.
            _phone.Type("battery 80 none");
            Assert.EndsWith("off", _phone.WaitFor(@"to \+3630111222: (81 lx|off)$", mark));
        }

        [Fact]
        public void ChargerAnswersTheBatteryLevel()
        {
            var charger = OzConnectionManager.Instance.GetItems().OfType<OzCCharger>().First();
            _phone.Type("battery 37 none");
            var mark = _phone.Type($"chat {charger.Name} level");
            _phone.WaitFor($"from {charger.Name} to admin: Current Battery level is 37%", mark);
        }

        [Fact]
        public void FlashlightTurnsOnAndOff()
        {
            var flashlight = connected<OzC_Flashlight>();
            var mark = _phone.Type($"chat {flashlight.Name} on");
            _phone.WaitFor("^Torch: on$", mark);
            mark = _phone.Type($"chat {flashlight.Name} off");
            _phone.WaitFor("^Torch: off$", mark);
        }

        [Fact]
        public void NfcTagIsRead()
        {
            var reader = connected<OzC_NFCReaderAndroid>();
            var mark = _phone.Type("nfc 04A1B2C3 hello");
            _phone.WaitFor($"Message from connection {reader.Name}: .*: ID: 04-A1-B2-C3$", mark);
        }

        [Fact]
        public void GpsFixIsSent()
        {
            var gps = connected<OzC_GPSAndroid>();
            var mark = _phone.Type("location 47.4979 19.0402");
            _phone.WaitFor($"Message from connection {gps.Name}: .*: Latitude: 47.497900, Longitude: 19.040200", mark);
        }

        [Fact]
        public void MovementIsDetected()
        {
            var orientation = connected<OzC_OrientationSensorAndroid>();
            _phone.Type("sensor accelerometer 0 0 9.8");
            var mark = _phone.Type("sensor accelerometer 5 5 15");
            _phone.WaitFor($"Message from connection {orientation.Name}: .*: Android device movement detected$", mark);
        }

        [Fact]
        public void AddressBookImportsThePhoneContacts()
        {
            var resolver = Application.Context.ContentResolver;
            var raw = new ContentValues();
            raw.Put(ContactsContract.RawContacts.InterfaceConsts.DisplayNamePrimary, "Ada Lovelace");
            var id = ContentUris.ParseId(resolver.Insert(ContactsContract.RawContacts.ContentUri, raw));
            insert(id, ContactsContract.CommonDataKinds.StructuredName.ContentItemType, "Ada Lovelace", null);
            insert(id, ContactsContract.CommonDataKinds.Phone.ContentItemType, "+3612345678", (int)PhoneDataKind.Mobile);
            insert(id, ContactsContract.CommonDataKinds.StructuredPostal.ContentItemType, "12 St James's Square, London", 1);
            insert(id, ContactsContract.CommonDataKinds.Website.ContentItemType, "https://ada.example", null);

            var book = new OzAddressBook_Android();
            book.Refresh();

            var ada = book.GetItems().Single(e => e.Name == "Ada Lovelace").Contact;
            var phone = ada.Select().Query().OfType<OzContactDetail_PhoneNumber>().Single();
            Assert.Equal("+3612345678", phone.DataValue);
            Assert.Equal("Mobile", phone.Comment);

            // Pushed back to the phone, the contact keeps the details that follow its address parts.
            Assert.True(OzAndroidContactsManager.PushContact(ada));
            book.Refresh();
            var copies = book.GetItems().Where(e => e.Name == "Ada Lovelace").ToList();
            Assert.Equal(2, copies.Count);
            Assert.All(copies, e => Assert.Single(e.Contact.Select().Query().OfType<OzContactDetail_Webpage>()));
        }

        static void insert(long rawContactId, string mimeType, string data1, int? data2)
        {
            var values = new ContentValues();
            values.Put(ContactsContract.Data.InterfaceConsts.RawContactId, rawContactId);
            values.Put(ContactsContract.Data.InterfaceConsts.Mimetype, mimeType);
            values.Put(ContactsContract.Data.InterfaceConsts.Data1, data1);
            if (data2.HasValue)
                values.Put(ContactsContract.Data.InterfaceConsts.Data2, data2.Value);
            Application.Context.ContentResolver.Insert(ContactsContract.Data.ContentUri, values);
        }

        [Fact]
        public void ReadBeforeAnyReadingIsNotAvailable()
        {
            var pressure = connected<OzC_AndroidSensor_Pressure>();
            var mark = _phone.Type($"chat {pressure.Name} read");
            _phone.WaitFor($"from {pressure.Name} to admin: Not Available right now$", mark);
        }

        [Fact]
        public void SensorThePhoneLacksDoesNotConnect()
        {
            var humidity = new OzC_AndroidSensor_RelativeHumidity();
            OzConnectionManager.Instance.AddProtectedModifiableItem(humidity);
            humidity.Connect();
            Assert.Equal(OzConnectionState.DISCONNECTED, humidity.ConnectionState);

            var mark = _phone.Type("sensor relative_humidity 40");
            _phone.WaitFor("^sensor: the phone has no relative_humidity sensor$", mark);
        }

        [Fact]
        public void StartListsTheDeviceConnections()
        {
            var mark = _phone.Type("list");
            foreach (var line in new[] { @"Accelerometer1 \(Accelerometer\)", @"LightSensor1 \(Light Sensor\)", @"OrientationSensor1 \(Orientation sensor\)",
                @"ChargerMonitor1 \(Charger Monitor\): CONNECTED", @"Flashlight1 \(Flashlight\)", @"NFCReader1 \(NFC reader\)", @"GPS1 \(GPS\)" })
                _phone.WaitFor("^" + line, mark);
        }

        [Fact]
        public void AxisReadingIsShownReadAndSentWhereTheConfigAsks()
        {
            var accelerometer = connected<OzC_AndroidSensor_Accelerometer>();
            const string reading = "X=0.1m/s²;Y=9.8m/s²;Z=0.2m/s²;";
            accelerometer.Config.RealTimeMeasurementData = true;
            accelerometer.Config.AutoMessage = false;
            var mark = _phone.Type("sensor accelerometer 0.1 9.8 0.2");
            _phone.Type($"chat {accelerometer.Name} read");
            // The first reading of the accelerometer after the mark is the answer to read, not a message of its own.
            Assert.EndsWith("to admin: " + reading, _phone.WaitFor($"from {accelerometer.Name} to \\w*: X=", mark));

            mark = _phone.Type($"show {accelerometer.Name}");
            _phone.WaitFor("^  Measurement / Y: 9.8 m/s²$", mark);

            accelerometer.Config.AutoMessage = true;
            mark = _phone.Type("sensor accelerometer 0.1 9.8 0.2");
            _phone.WaitFor($"Message from connection {accelerometer.Name}: from {accelerometer.Name} to : {reading}$", mark);
        }

        [Fact]
        public void FlashlightTestFormSwitchesAndBlinks()
        {
            var flashlight = connected<OzC_Flashlight>();
            _phone.Type($"chat {flashlight.Name} off");
            var mark = _phone.Type($"form {flashlight.Name}");
            _phone.WaitFor(@"\[1\] switch: off$", mark);
            mark = _phone.Type("click 1");
            _phone.WaitFor("^Torch: on$", mark);
            mark = _phone.Type("click 1");
            _phone.WaitFor("^Torch: off$", mark);

            mark = _phone.Type("set 2 2");
            _phone.WaitFor(@"\[2\] number: 2 \(1\.\.999\)$", mark);
            mark = _phone.Type("click Flashing");
            try
            {
                _phone.WaitFor("^Torch: on$", mark);
                _phone.WaitFor("^Torch: off$", _phone.Mark, 4000);
            }
            finally
            {
                // Switching on and off ends the blinking.
                _phone.Type("click 1");
                _phone.Type("click 1");
            }
        }

        [Fact]
        public void BluetoothPanelSendsTextToThePairedDevice()
        {
            var panel = new OzGPC_Bluetooth_GUI();
            var controls = all(panel).ToList();
            var button = controls.OfType<OzGPC_Button>().Single(b => b.Label == "Connect");
            var status = controls.OfType<OzGPC_Label>().Single(l => l.Text == "RemoteDevice is available");
            var input = controls.OfType<OzGPC_TextArea>().Single(a => a.Name == "Input");
            var send = controls.OfType<OzGPC_Submit>().Single();

            button.JS.CallOnClick(button);
            Assert.True(SpinWait.SpinUntil(() => button.Label == "Disconnect" && button.Enabled, 5000), status.Text);

            controls.OfType<OzGPC_TextArea>().Single(a => a.Name == "Output").Value = "hello";
            var mark = _phone.Mark;
            send.JS.CallOnClick(send);
            _phone.WaitFor("^Bluetooth Loopback: hello$", mark);
            Assert.True(SpinWait.SpinUntil(() => input.Value == "hello\r\n", 5000), input.Value);

            button.JS.CallOnClick(button);
            Assert.Equal(("Connect", true), (button.Label, button.Enabled));
        }

        static IEnumerable<OzGPC> all(OzGPC gpc)
        {
            return gpc is OzGPC_List list ? list.Items.SelectMany(all).Prepend(gpc) : new[] { gpc };
        }
    }
}
