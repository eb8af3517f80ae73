/*
 * A stateful upper session that can switch between call parties.
 */
namespace Ozeki.VoIP
{
    internal interface IRelaySession : IUpperSession, IStatefulSession
    {
        void SwitchParties(CallParty callParty);
    }
}
