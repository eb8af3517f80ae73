/*
 * Disposition types a message body may have, from extension to alert.
 */
namespace Ozeki.VoIP
{
    internal enum DispType
    {
        Extension,
        Render,
        Session,
        Icon,
        Alert
    }
}
