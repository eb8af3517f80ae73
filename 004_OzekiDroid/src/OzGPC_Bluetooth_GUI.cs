/*
 * Builds a form page for connecting to the first bonded Bluetooth device, showing the data it
 * receives and sending typed text to it. The constructor lays out the widgets and then calls
 * RefreshDevice, which picks a device and attaches its state and data handlers. Device state
 * events set the toggle button's label and whether it is enabled. Incoming bytes are appended to
 * the Input area, and Send transmits the Output area's text only while the device is connected.
 */
namespace Ozeki.Droid {
	using System.Text;
	using System.Collections.Generic;
	
	using Ozeki;
	
	public class OzGPC_Bluetooth_GUI : OzGPC_List
    {
        /// <summary>
        /// Horizontal row that holds the connect toggle next to the Refresh button.
        /// </summary>
        OzGPC_List button_list;
        OzGPC_TextArea input;
        OzGPC_TextArea output;
        OzBluetoothAdapter adapter;
        /// <summary>
        /// Stays null until RefreshDevice finds a bonded device, and is replaced on each refresh
        /// that finds one.
        /// </summary>
        OzBluetoothDevice device;
        /// <summary>
        /// Single toggle whose label switches between Connect and Disconnect as the device reports
        /// its state.
        /// </summary>
        OzGPC_Button button;
        OzGPC_Label statusLabel;
        OzGPC_Button refresh_button;

        public OzGPC_Bluetooth_GUI()
        {
            this.ColumnWidth = "180px";
            this.Add_Title("Bluetooth tester", "auto", "auto");
            this.Add(new OzGPC_FormOpen());
            refresh_button = new OzGPC_Button("Refresh");
            refresh_button.JS.OnClick += this.Refresh_button_OnClick;
            statusLabel = new OzGPC_Label();
            button = new OzGPC_Button();
            button_list = new OzGPC_List();

            button_list.Orientation = OzListItemType.Horizontal;

            button_list.Add(button);
            button_list.Add(refresh_button);

            // Starts disabled, and only RefreshDevice enables it once a device is assigned.
            button.Enabled = false;
            button.JS.OnClick += this.Button_OnClick;

            this.Add(statusLabel);
            this.Add(button_list);
            this.Add(new OzGPC_Label("Data from bluetooth device"));
            input = new OzGPC_TextArea("Input", "", "", 10, 80);
            this.Add(input);
            this.Add(new OzGPC_Label("Data to send"));
            output = new OzGPC_TextArea("Output", "", "", 10, 80);
            this.Add(output);
            OzGPC_Submit submit = new OzGPC_Submit("Send");
            submit.JS.OnClick += this.Submit_OnSubmit;
            this.Add(submit);
            this.Add(new OzGPC_FormClose());

            button.Label = "Connect";
            // Runs last so that the status label and toggle button it updates already exist.
            this.RefreshDevice();
        }

        private void Refresh_button_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            this.RefreshDevice();
        }

        private void RefreshDevice()
        {
            this.input.Clear();
            this.output.Clear();
            this.input.Refresh();
            this.output.Refresh();
            // An open connection to the old device is closed before another device is chosen.
            if (this.device != null && this.device.IsConnected)
            {
                this.device.Disconnect();
            }
            // Handlers of the previous device are detached before it is replaced.
            if (this.device != null)
            {
                this.device.OnStateChanged -= this.Device_OnSateChanged;
                this.device.OnDataReceived -= this.Device_OnDataReceived;
            }
            this.adapter = OzBluetoothAdapter.GetDefaultAdapter();
            List<OzBluetoothDevice> list = this.adapter.ListBondedDevices();
            if (list.Count > 0)
            {
                // Only the first bonded device is used: with three paired devices, list[0] is
                // taken.
                this.device = list[0];
                this.statusLabel.Text = "RemoteDevice is available";
                this.button.Enabled = true;
                this.device.OnStateChanged += this.Device_OnSateChanged;
                this.device.OnDataReceived += this.Device_OnDataReceived;
            }
            else
            {
                // With no bonded devices, the field keeps the previous device, but its handlers
                // were detached above and the button is disabled.
                this.button.Enabled = false;
                this.statusLabel.Text = "There is no available device";
            }
            this.statusLabel.Refresh();
            this.button.Refresh();
        }

        private void Device_OnDataReceived(object sender, OzBluetoothDataArgs e)
        {
            // Each received chunk is decoded with the platform default encoding and appended as
            // its own line.
            string msg = Encoding.Default.GetString(e.Data);
            this.input.AppendLine(msg);
            this.input.Refresh();
        }

        private void Device_OnSateChanged(object sender, OzBluetoothArgs e)
        {
            OzConnectionState state = e.ConnectionState;
            // Transitional states disable the toggle so that a second click cannot overlap a
            // connect or disconnect already in progress.
            if (OzConnectionState.Connecting == state || OzConnectionState.Disconnecting == state)
            {
                this.button.Enabled = false;
            }
            else
            {
                string label = string.Empty;
                switch (state)
                {
                    case (OzConnectionState.Connected):
                        label = "Disconnect";
                        break;
                    case (OzConnectionState.Disconnected):
                        label = "Connect";
                        break;
                    // Any other state still re-enables the button, but with an empty label.
                    default:
                        break;
                }
                this.button.Enabled = true;
                this.button.Label = label;
            }
            this.button.Refresh();
            // The status shows the enum name, for example "Connected".
            this.statusLabel.Text = state.ToString();
            this.statusLabel.Refresh();
        }

        private void Button_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            // The button is disabled at once and is re-enabled only by the state-change handler
            // once a non-transitional state arrives.
            this.button.Enabled = false;
            this.button.Refresh();
            if (this.device.IsConnected)
            {
                this.device.Disconnect();
            }
            else
            {
                this.device.Connect();
            }
        }

        private void Submit_OnSubmit(object sender, OzAjaxUpdateArgs e)
        {
            // The text is encoded even when nothing will be sent, and the Output area is not
            // cleared after sending.
            byte[] msg = Encoding.Default.GetBytes(this.output.Value);
            if (this.device != null && this.device.IsConnected)
            {
                this.device.Send(msg);
            }
        }

        private void CallOnDataFromVirtDev(OzManagedItem data)
        {

        }

        public void SendDataToVirtDev(OzManagedItem data)
        {

        }
    }
}
