// Stand-in for the host's day start shift: how far after midnight a day begins.
namespace Finkit.ManicTime.Shared.Time
{
    public readonly record struct DayStartShift(TimeSpan Shift)
    {
        public static implicit operator TimeSpan(DayStartShift dayStartShift) => dayStartShift.Shift;
    }
}
