using System;

namespace Ozeki
{
    /// <summary>
    /// The program's icon in the platform's tray: it tells the user of new messages, and a click
    /// on it asks for the GUI.
    /// </summary>
    public interface IOzTrayIcon
    {
        event EventHandler OnClick;

        void ShowMessage(OzMessage message);
    }
}
