using System.Linq;

namespace Ozeki.Media
{
    /// <summary>
    /// Defines known unit by sdp.
    /// </summary>
    public enum TimeUnit
    {
        /// <summary>
        /// None prints the bare number with no unit suffix.
        /// </summary>
        None = 0,
        Day,
        Hour,
        Minute,
        Second
    }

    /// <summary>
    /// Represents a typed time in the sdp packet.
    /// </summary>
    public class TypedTime : ISDPPacketDataPrinter
    {
        /// <summary>
        /// Gets the amount of time units.
        /// </summary>
        public long Amount { get; private set; }

        /// <summary>
        /// Gets the used sdp time unit from <see cref="TimeUnit"/> type.
        /// </summary>
        public TimeUnit Unit { get; private set; }

        public TypedTime(long amount, TimeUnit unit)
        {
            Amount = amount;
            Unit = unit;
        }

        public TypedTime(long amount) : this(amount, TimeUnit.None)
        {
        }

        /// <summary>
        /// Unit letters: 3 Day gives "3d", 2 Hour "2h", 30 Minute "30m". None prints "5". Second
        /// and any undefined value print with "s".
        /// </summary>
        public string PrintSDPData()
        {
            string amount = Amount.ToString();

            switch (Unit)
            {
                case TimeUnit.None:
                    return amount;
                case TimeUnit.Day:
                    return amount + "d";
                case TimeUnit.Hour:
                    return amount + "h";
                case TimeUnit.Minute:
                    return amount + "m";
                default:
                    return amount + "s";
            }
        }
    }
}
