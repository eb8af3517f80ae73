/*
 * Checks that the phone's service notification changes its web address with the network. With no
 * network it must show the loopback address, and after switching to wifi any other address. Each
 * wait is given the mark from the command just before it.
 */
using Xunit;

namespace Tests
{
    /// <summary>
    /// The service's notification follows the phone's network.
    /// </summary>
    [Collection("Phone")]
    public class NetworkTests
    {
        readonly DevicePhone _phone;

        public NetworkTests(DevicePhone phone)
        {
            _phone = phone;
        }

        [Fact]
        public void NetworkChangesUpdateTheServiceNotification()
        {
            var mark = _phone.Type("network none");
            _phone.WaitFor(@"^Notification 2: EvreLin \| Username: admin • Password: \S+ \| http://127\.0\.0\.1:", mark);
            mark = _phone.Type("network wifi");
            // The negative lookahead (?!127\.) accepts any address except a loopback one, so the
            // earlier notification cannot match.
            _phone.WaitFor(@"^Notification 2: EvreLin \| Username: admin • Password: \S+ \| http://(?!127\.)", mark);
        }
    }
}
