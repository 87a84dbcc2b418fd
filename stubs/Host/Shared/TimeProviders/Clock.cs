// Stand-in for the host's clock: the system's date.
namespace Finkit.ManicTime.Shared.TimeProviders
{
    public class Clock
    {
        public static Clock System { get; } = new();

        public DateTime DateTimeToday() => DateTime.Today;
    }
}
