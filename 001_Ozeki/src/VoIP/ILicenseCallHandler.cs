/*
 * Raises a single Completed event when its work is done.
 */
namespace Ozeki.VoIP
{
    using System;

    public interface ILicenseCallHandler
    {
        event EventHandler<EventArgs> Completed;
    }
}
