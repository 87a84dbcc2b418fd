using System;
using System.Collections.Generic;

namespace ManicTime.Office365Calendar.Models
{
    /// <summary>
    /// One appointment of a calendar view, as Graph returns an event.
    /// </summary>
    public class CalendarItem
    {
        public string Id { get; set; }

        public string Subject { get; set; }

        public bool IsAllDay { get; set; }

        public DateTimeTimeZone Start { get; set; }

        public DateTimeTimeZone End { get; set; }

        public ItemLocation Location { get; set; }

        public List<string> Categories { get; set; }
    }

    /// <summary>
    /// A wall-clock time and the id of the time zone it is given in.
    /// </summary>
    public class DateTimeTimeZone
    {
        public DateTime DateTime { get; set; }

        public string TimeZone { get; set; }
    }

    public class ItemLocation
    {
        public string DisplayName { get; set; }
    }
}
