// Stand-in for the host's clock conversion: a UTC time as the local clock shows it.
namespace Finkit.ManicTime.Shared.TimeProviders
{
    public static class ClockTimeExtensions
    {
        public static DateTime ToClockLocalTime(this DateTime dateTime) =>
            dateTime.Kind == DateTimeKind.Utc ? dateTime.ToLocalTime() : dateTime;
    }
}
