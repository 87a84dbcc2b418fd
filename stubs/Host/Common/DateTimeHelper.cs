// Stand-in for the host's date helper: the calendar day (its midnight) of an unshifted clock time.
namespace Finkit.ManicTime.Common
{
    public static class DateTimeHelper
    {
        public static DateTime FromUnshiftedDateTime(this DateTime dateTime) => dateTime.Date;
    }
}
