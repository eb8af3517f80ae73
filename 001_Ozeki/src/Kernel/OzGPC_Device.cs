using System;

namespace Ozeki
{
    /// <summary>
    /// The test page of a connection: its name, its test controls (GetTestGPC) and the log of its
    /// events.
    /// </summary>
    public class OzGPC_Device : OzGPC_List
    {
        readonly OzGPC_TextArea _events = new OzGPC_TextArea("Events", "", "", 10, 80);

        public OzC ControlledDevice { get; }

        public OzGPC_Device(OzC controlledDevice)
        {
            ControlledDevice = controlledDevice;
            Add<OzGPC_SectionTitle>(new OzGPC_Label(controlledDevice.Name));
            var test = GetTestGPC();
            if (test != null)
                Add(test);
            Add(_events);
        }

        /// <summary>
        /// The controls with which the user tries the device.
        /// </summary>
        public virtual OzGPC GetTestGPC()
        {
            return null;
        }

        public void AppendEvent(string text)
        {
            _events.AppendLine(OzDateTime.Now.ToString("HH:mm:ss") + " " + text);
        }
    }
}
