/*
 * Sets the keep-alive mode and interval, each returning a success flag, and can be closed.
 */
namespace Ozeki.VoIP
{
    public interface IKeepAliveManager
    {
        bool SetKeepAliveMode(KeepAliveMode mode);
        bool SetKeepAliveInterval(int value);
        void Close();
    }
}
