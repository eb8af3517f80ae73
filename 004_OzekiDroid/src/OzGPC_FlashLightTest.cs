/*
 * Builds a test panel for a flashlight connection, with a switch for steady light and a button
 * plus a seconds picker for blinking. One timer drives both modes: switching on arms it as a
 * five-minute auto-off, while the button arms it to toggle the light every period. Each mode
 * change first detaches both timer handlers and stops the timer, so only one mode runs at a time.
 * _cameraFlashLightOn mirrors the last command sent, and the blink handler reads it to choose the
 * next toggle.
 */
using System.Collections.Generic;
using System.Timers;

namespace Ozeki.Droid
{
    public class OzGPC_FlashLightTest : OzGPC_List
    {
        private OzGPC_Button _button;
        private bool _cameraFlashLightOn;
        private OzGPC_SwitchButton _switch;
        private OzGPC_NumberPickerInt _picker;
        public OzC_Flashlight ControlledDevice { get; protected set; }

		/// <summary>
		/// System.Timers.Timer raises Elapsed on a thread-pool thread, so Flashing and On_Elapsed
		/// run outside the request that started them.
		/// </summary>
		private Timer Tick = new Timer();

		protected override List<OzHtmlHead> HeadElements()
		{
			List<OzHtmlHead> ret = base.HeadElements();

			ret.Add(new OzHtmlHead_CSS("FlashLight.css"));

			return ret;
		}

		public OzGPC_FlashLightTest(OzC_Flashlight flash)
        {
            ControlledDevice = flash;
            OzGPC_List items = new OzGPC_List();
            items.CSS.Box.Position = BoxPosition.Center;
            items.CSSUpdate();
            OzGPC_Image flashLight = new OzGPC_Image("flashlight.svg");
            flashLight.CSS.Box.Height = "270px";
            flashLight.CSSUpdate();
            _switch = new OzGPC_SwitchButton();
            _switch.AddClass("FlashLight");
            _switch.IsChecked = false;
		    _switch.OnSwitchOff += _switch_OnSwitchOff;
            _switch.OnSwitchOn += _switch_OnSwitchOn;
            OzGPC_List flashingList = new OzGPC_List { Orientation = OzListItemType.Horizontal, ItemDistance = "5px" };
			flashingList.CSS.Box.MarginRight = "auto";
			flashingList.CSS.Box.MarginLeft = "auto";
            flashingList.CSSUpdate();
            _button = new OzGPC_Button("Flashing");
            _button.JS.OnClick += Flash_OnClick;
            _picker = new OzGPC_NumberPickerInt {NumberType = NumberPickerType.All, MinValue = 1, MaxValue = 999, Value = 1};
            _picker.CSS.Box.Width = "45px";
            _picker.CSSUpdate();
            OzGPC_Label toolTipGPC = new OzGPC_Label("Here you can set the flash delay in seconds. If set, please click 'Flashing' to try it out.");
            OzGPC_Image toolTipIcon = new OzGPC_Image("question.svg");
            toolTipIcon.AddClass("FlashToolTip");
            OzGPCEx_ToolTip.AddToolTip(toolTipIcon, toolTipGPC);
            flashingList.AddItems(_picker, _button, toolTipIcon);
            items.AddItems(flashLight, _switch, flashingList);
            Add<OzGPC_SectionTitle>(flash.GetNameGPC());
            Add_Label(this, "Turn On/Off your phone's flashlight. You can also flash it by specifying the delay.", "auto", "auto");
            Add(items);
        }
        private void _switch_OnSwitchOn(object sender, OzAjaxUpdateArgs e)
		{
            TimerUnSubscribe();
            Tick.Elapsed += On_Elapsed;
			// 300000 ms is five minutes; after that, On_Elapsed turns the light off and unchecks
			// the switch.
			Tick.Interval = 300000;
			Tick.Start();
			LightOn();
		}
		
		private void _switch_OnSwitchOff(object sender, OzAjaxUpdateArgs e)
		{
            TimerUnSubscribe();
            LightOff();
        }
		
		private void Flash_OnClick(object sender, OzAjaxUpdateArgs e)
		{
			if (ControlledDevice != null)
			{
                if(ControlledDevice.ConnectionState == OzConnectionState.CONNECTED )
                { 
                    // The picker allows 1 to 999 seconds; for example, 2 gives a 2000 ms period,
                    // so the light stays on for 2 s and off for 2 s.
                    double totalSec = _picker.Value;
				    if (totalSec > 0)
				    {
                        TimerUnSubscribe();
                        Tick.Elapsed += Flashing;
					    Tick.Interval = totalSec * 1000;
					    Tick.Start();
					    LightOn();
				    }
				    return;
                }
				// Reached only when the device exists but is not connected; a missing device does
				// nothing at all.
				OzLogger.Log(ControlledDevice.LogSource, LogLevel.ERROR, "Unable to get values, camera is not connected.");
            }
        }
        private void TimerUnSubscribe()
        {
            Tick.Elapsed -= On_Elapsed;
			Tick.Elapsed -= Flashing;
			Tick.Stop();
        }
        private void Flashing(object sender, ElapsedEventArgs e)
		{
            // Toggles from the last commanded state rather than querying the device.
            if (_cameraFlashLightOn)
            { 
                LightOff();
            }
            else
            { 
                LightOn();
            }
        }

		private void On_Elapsed(object sender, ElapsedEventArgs e)
		{
			LightOff();
			// Refresh pushes the unchecked state to the page, because this change came from the
			// timer rather than from the user.
			_switch.IsChecked = false;
			_switch.Refresh();
			Tick.Elapsed -= On_Elapsed;
			Tick.Stop();
        }

		private void LightOff()
		{
			if (ControlledDevice == null)
			{
				return;
			}
			ControlledDevice.LightOff();
            // The flag is set only after the device call returns, so a throwing call leaves it
            // unchanged.
            _cameraFlashLightOn = false;
        }

		private void LightOn()
		{
			if (ControlledDevice == null)
			{
				return;
			}
			ControlledDevice.LightOn();
            _cameraFlashLightOn = true;
        }

		public override void Dispose()
		{
			if (IsDisposed) { return; }

			lock (SYNC)
			{
				// Checked again inside the lock so that concurrent calls dispose only once; the
				// timer is stopped and detached before disposal so that no tick reaches a released
				// control.
				if (IsDisposed) { return; }

				if (Tick != null)
				{
            		TimerUnSubscribe();
					Tick.Dispose();
					Tick = null;
				}
				if (_picker != null) { _picker.Dispose(); _picker = null; }
				if (_button != null)
				{
					if (_button.JS != null) { _button.JS.OnClick -= Flash_OnClick; }
					_button.Dispose(); _button = null;
				}
				if (_switch != null) { _switch.OnSwitchOff -= _switch_OnSwitchOff; _switch.OnSwitchOn -= _switch_OnSwitchOn; _switch.Dispose(); _switch = null; }
				base.Dispose();
			}
		}
	}
}
