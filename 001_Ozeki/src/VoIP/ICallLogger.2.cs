/*
 * Accepts call log entries as LogEventArgs through a single write method.
 */
namespace Ozeki.VoIP
{
    public interface ICallLogger
    {
        void LogWrite(LogEventArgs args);
    }
}
