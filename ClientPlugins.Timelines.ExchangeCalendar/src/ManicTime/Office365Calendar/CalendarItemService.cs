using System;
using ManicTime.Office365Calendar.Models;

namespace ManicTime.Office365Calendar
{
    public static class CalendarItemService
    {
        /// <summary>
        /// The item's start and end converted to the given time zone and clipped to the range;
        /// null when the item does not overlap the range.
        /// </summary>
        public static CalendarItemTimes GetTimes(CalendarItem item, TimeZoneInfo timeZone, DateTime from, DateTime to)
        {
            var start = ToTimeZone(item.Start, timeZone);
            var end = ToTimeZone(item.End, timeZone);
            if (end <= from || start >= to)
                return null;

            return new CalendarItemTimes(start < from ? from : start, end > to ? to : end);
        }

        private static DateTime ToTimeZone(DateTimeTimeZone time, TimeZoneInfo timeZone)
        {
            return TimeZoneInfo.ConvertTime(
                DateTime.SpecifyKind(time.DateTime, DateTimeKind.Unspecified),
                TimeZoneInfo.FindSystemTimeZoneById(time.TimeZone),
                timeZone);
        }
    }

    public class CalendarItemTimes
    {
        public DateTime StartTime { get; }

        public DateTime EndTime { get; }

        public CalendarItemTimes(DateTime startTime, DateTime endTime)
        {
            StartTime = startTime;
            EndTime = endTime;
        }
    }
}
