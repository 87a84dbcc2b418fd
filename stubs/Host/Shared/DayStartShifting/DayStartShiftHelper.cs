// Stand-in for the host's shifting of a local time by the day start shift: the shifted time of a day's
// start is that day's midnight.
namespace Finkit.ManicTime.Shared.DayStartShifting
{
    public static class DayStartShiftHelper
    {
        public static DateTime GetShiftedTime(this DateTime localTime, TimeSpan dayStartShift) => localTime.Subtract(dayStartShift);
    }
}
