// Stand-in for the host's reading of the day start shift (the time of day a day begins) from the settings.
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Time;

namespace Finkit.ManicTime.Common
{
    public static class DayStartShiftAppSettingsExtensions
    {
        public const string DayStartShiftKey = "dayStartShift";

        public static DayStartShift GetDayStartShift(this IGlobalAppSettingsSnapshot snapshot) =>
            new(snapshot.Get<TimeSpan?>(DayStartShiftKey) ?? TimeSpan.Zero);
    }
}
