/*
 * Types the phone's boot command twice, first with the autostart setting off and then with it on,
 * and checks the log lines each boot writes. The setting is switched back off in finally, so later
 * tests see it off.
 */
using Ozeki;
using Ozeki.Droid;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The phone's boot starts the kernel service when the startup setting says so.
    /// </summary>
    [Collection("Phone")]
    public class BootTests
    {
        readonly DevicePhone _phone;

        public BootTests(DevicePhone phone)
        {
            _phone = phone;
        }

        [Fact]
        public void BootStartsTheServiceOnlyWhenStartAfterPhoneBootupIsSet()
        {
            var startup = OzConfigManager.Instance.Select<OzConf_AndroidStartup>(OzConf_AndroidStartup.ConfigurationName, out _);
            var mark = _phone.Type("boot");
            // The mark from Type limits the search to lines written after this command, so a line
            // from an earlier boot cannot match.
            _phone.WaitFor(@"^I/Ozeki_BootCompleted: Autostart is turned off\. EvreLin$", mark);

            startup.StartAfterPhoneBootup = true;
            try
            {
                mark = _phone.Type("boot");
                _phone.WaitFor(@"^I/Ozeki_BootCompleted: Permissions granted, starting service\.\.\. EvreLin$", mark);
                _phone.WaitFor(@"^D/Ozeki_KernelService: OnStartCommand, flags: 0, startId: \d+$", mark);
            }
            finally
            {
                startup.StartAfterPhoneBootup = false;
            }
        }
    }
}
