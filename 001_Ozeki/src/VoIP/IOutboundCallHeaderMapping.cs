/*
 * Computes the value for one mapping field from an outgoing call's INVITE arguments.
 */
namespace Ozeki.VoIP
{
    public interface IOutboundCallHeaderMapping
    {
        CallHeaderMappingResult GetValue(SIPMappingField field, InviteArgs args);
    }
}
