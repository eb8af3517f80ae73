/*
 * Type selector that registers the Android camera as a child entity type before running the base
 * registrations.
 */
using Ozeki.VoIP;

namespace Ozeki.Droid
{
    [OzA_FormHeader(DescriptionLabel="Please select the camera type you wish to connect.")]
    public class OzGPC_EntityTypeSelector_AndroidCamera : OzTypeSelectorWithIcon
    {
        protected override void RegisterChildTypes()
        {
            RegisterChildEntityType(typeof(OzC_AndroidCamera));
            base.RegisterChildTypes();
        }
    }
}
