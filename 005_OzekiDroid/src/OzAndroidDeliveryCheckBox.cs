/*
 * A form check box that turns itself disabled when the device reports delivery reports as not
 * enabled.
 */
namespace Ozeki.Droid
{
    public class OzAndroidDeliveryCheckBox : OzGPC_CheckBox
    {
        public OzAndroidDeliveryCheckBox()
        {
            if (!OzFrameworkAndroid.IsDeliveryReportsEnabled())
            {
                this.Enabled = false;
            }
        }
    }
}
