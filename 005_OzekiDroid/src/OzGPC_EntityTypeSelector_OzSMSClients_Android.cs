/*
 * Offers the SMPP and Android SMS client types as choices on a sending-method selector form,
 * registered before the base class adds its own.
 */
using Ozeki.Common;

namespace Ozeki.Droid
{
    [OzA_FormHeader(DescriptionLabel =
        "Please select the SMS sending method you prefer.")]
    public class OzGPC_EntityTypeSelector_OzSMSClients_Android : OzTypeSelectorWithIcon
    {
        protected override void RegisterChildTypes()
        {
            RegisterChildEntityType(typeof (OzC_SMSClient_SMPP));
            RegisterChildEntityType(typeof (OzC_SMSClient_Android));
            base.RegisterChildTypes();
        }
    }
}
