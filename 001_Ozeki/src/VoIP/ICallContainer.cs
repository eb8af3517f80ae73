/*
 * Exposes the current session calls and raises CallAdded and CallRemoved as the set changes.
 */
namespace Ozeki.VoIP
{
    using System;
    using System.Collections.Generic;
    using Ozeki.Media;

    public interface ICallContainer
    {
        IEnumerable<ISessionCall> Calls { get; }

        event EventHandler<VoIPEventArgs<ISessionCall>> CallAdded;

        event EventHandler<VoIPEventArgs<ISessionCall>> CallRemoved;
    }
}
