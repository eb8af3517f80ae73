/*
 * Wraps the platform's default Bluetooth adapter and tolerates its absence: with no adapter it
 * reports disabled and lists no devices. Bonded devices are turned into OzBluetoothDevice objects
 * by an address lookup that receives this wrapper.
 */
namespace Ozeki.Droid {
	using System.Collections.Generic;
	using Android.Bluetooth;
	
	using Ozeki;
	
	public class OzBluetoothAdapter
    {
        private BluetoothAdapter _adapter;

        /// <summary>
        /// The platform default adapter is null on hardware without Bluetooth, but a wrapper is
        /// still returned, so callers never receive null here.
        /// </summary>
        public static OzBluetoothAdapter GetDefaultAdapter()
        {
            return new OzBluetoothAdapter(BluetoothAdapter.DefaultAdapter);
        }

        private OzBluetoothAdapter(BluetoothAdapter adapter)
        {
            this._adapter = adapter;
        }

        /// <summary>
        /// Hands out the raw platform adapter as an object, which may be null.
        /// </summary>
        public object AndroidAdapterObject
        {
            get
            {
                return _adapter;
            }
        }

        public bool IsEnabled
        {
            get
            {
                if (this._adapter == null)
                {
                    return false;
                }
                return this._adapter.IsEnabled;
            }
        }

        public List<OzBluetoothDevice> ListBondedDevices()
        {
            List<OzBluetoothDevice> list = new List<OzBluetoothDevice>();
            // With no adapter the result is an empty list, not null.
            if (this._adapter == null)
            {
                return list;
            }
            foreach (BluetoothDevice device in this._adapter.BondedDevices)
            {
                OzBluetoothDevice newDevice = OzBluetoothDevice.GetDeviceByAddress(this, device.Address);
                // Devices whose lookup returns null are skipped, so the result can be shorter than
                // the bonded set.
                if (newDevice != null)
			    {
				    list.Add(newDevice);
			    }
            }
            return list;
        }
    }
}
