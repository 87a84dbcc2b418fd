// Stand-in for the host's day helpers. A date is a day number (days since DateTime.MinValue); with a day
// start shift s, day D runs from D + s up to its last tick before D + 1 + s, so both ends of a day's
// range belong to that day.
namespace Finkit.ManicTime.Common
{
    public static class WindowsDayStartShiftHelper
    {
        public static DateTime AsStartDateTime(this int date, TimeSpan dayStartShift) =>
            DateTime.MinValue.AddDays(date).Add(dayStartShift);

        public static DateTime AsEndDateTime(this int date, TimeSpan dayStartShift) =>
            AsStartDateTime(date + 1, dayStartShift).AddTicks(-1);

        /// <summary>The day (its midnight) that a local time belongs to under the shift.</summary>
        public static DateTime AsStartDate(this DateTime localTime, TimeSpan dayStartShift) =>
            localTime.Subtract(dayStartShift).Date;
    }
}
