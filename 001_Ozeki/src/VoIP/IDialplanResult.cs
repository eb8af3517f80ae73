/*
 * A routing decision whose Type tells callers which kind of result they hold.
 */
namespace Ozeki.VoIP
{
    using System;

    public interface IDialplanResult
    {
        RoutingResultType Type { get; }
    }
}
