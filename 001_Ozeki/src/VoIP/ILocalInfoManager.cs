/*
 * Pairs a session-level info manager with a method that sends INFO data.
 */
namespace Ozeki.VoIP
{
    public interface ILocalInfoManager
    {
        SessionInfoManager Session { get; }

        bool SendInfo(InfoData info);
    }
}
