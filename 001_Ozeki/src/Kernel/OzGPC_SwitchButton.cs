using System;

namespace Ozeki
{
    /// <summary>
    /// An on/off switch.
    /// </summary>
    public class OzGPC_SwitchButton : OzGPC
    {
        public bool IsChecked { get; set; }

        public event EventHandler<OzAjaxUpdateArgs> OnSwitchOn;
        public event EventHandler<OzAjaxUpdateArgs> OnSwitchOff;

        /// <summary>
        /// The user turned the switch on or off.
        /// </summary>
        internal void Switch(bool on)
        {
            IsChecked = on;
            (on ? OnSwitchOn : OnSwitchOff).Raise(this, new OzAjaxUpdateArgs());
        }
    }
}
