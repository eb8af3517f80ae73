using System;

namespace Ozeki
{
    /// <summary>
    /// A device that tells whether its charger is connected.
    /// </summary>
    public interface IOzCharger
    {
        bool State { get; }
        event EventHandler<OzPowerChangeArgs> OnChargerStateChanged;
    }
}
