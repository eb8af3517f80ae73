/*
 * Refreshes the public addresses of the listened endpoints through the resolver. This happens once
 * on a background task when NAT is switched on or the endpoint list changes, and periodically on a
 * timer whose interval follows the configured query interval in seconds.
 */
namespace Ozeki.VoIP
{
    using System.Linq;
    using System.Timers;

    public class PublicAddressContainer
    {
        private Ozeki.Network.IPublicAddressResolver _publicAddressResolver;
        private IConfigurator _config;
        private System.Timers.Timer _timer;

        public PublicAddressContainer(Ozeki.Common.DependencyContainer container)
        {
            _publicAddressResolver = container.Resolve<Ozeki.Network.IPublicAddressResolver>();
            _config = container.Resolve<IConfigurator>();
            _config.PropertyChanged += Config_PropertyChanged;
            _timer = new System.Timers.Timer();
            _timer.Elapsed += Timer_Elapsed;
            // Converts seconds to milliseconds, so 30 becomes 30000. The timer is not started
            // here; it starts only when a NatConfiguration change turns NAT on.
            _timer.Interval = _config.NatQueryInterval * 1000;
        }

        private void Config_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Lower-casing makes the match case-insensitive for these three property names.
            switch (e.PropertyName.ToLower())
            {
                case "natqueryinterval":
                    _timer.Interval = _config.NatQueryInterval * 1000;
                    break;
                case "natconfiguration":
                    if (_config.NatConfiguration.UseNat)
                    {
                        StartQueryNewThread();
                        _timer.Start();
                    }
                    else
                    {
                        _timer.Stop();
                    }
                    break;
                case "listenedendpoints":
                    StartQueryNewThread();
                    break;
            }
        }

        /// <summary>
        /// Elapsed fires on a thread-pool thread, so periodic queries can coincide with ones
        /// started by StartQueryNewThread; the resolver's lock runs them one after another.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            StartQuery();
        }

        private void StartQueryNewThread()
        {
            System.Threading.Tasks.Task.Factory.StartNew(StartQuery);
        }

        private void StartQuery()
        {
            var localAddresses = _config.ListenedEndpoints.Select(address => address.Address).ToList();
            _publicAddressResolver.QueryPublicAddresses(localAddresses, _config.NatConfiguration);
        }
    }
}
