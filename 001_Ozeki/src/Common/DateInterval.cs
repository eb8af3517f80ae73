using System;
using System.Globalization;

namespace Ozeki.Common
{
    /// <summary>
    /// A first and a latest date; its text form is the two dates' ticks separated by ';'.
    /// </summary>
    internal class DateInterval
    {
        public DateTime InitialDate { get; set; }

        public DateTime CurrentDate { get; set; }

        /// <summary>
        /// CurrentDate minus InitialDate; negative if the current date is earlier.
        /// </summary>
        public TimeSpan Interval
        {
            get { return CurrentDate - InitialDate; }
        }

        public override string ToString()
        {
            return InitialDate.Ticks.ToString(CultureInfo.InvariantCulture) + ";" + CurrentDate.Ticks.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads the form written by ToString; false for anything else.
        /// </summary>
        public static bool TryParse(string text, out DateInterval interval)
        {
            interval = null;
            if (string.IsNullOrEmpty(text))
                return false;
            var parts = text.Split(';');
            long initial, current;
            if (parts.Length != 2
                || !long.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out initial)
                || !long.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out current)
                || initial < DateTime.MinValue.Ticks || initial > DateTime.MaxValue.Ticks
                || current < DateTime.MinValue.Ticks || current > DateTime.MaxValue.Ticks)
                return false;
            interval = new DateInterval { InitialDate = new DateTime(initial), CurrentDate = new DateTime(current) };
            return true;
        }
    }
}
