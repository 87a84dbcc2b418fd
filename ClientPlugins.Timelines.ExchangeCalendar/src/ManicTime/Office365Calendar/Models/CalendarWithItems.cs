namespace ManicTime.Office365Calendar.Models
{
    /// <summary>
    /// A calendar together with its items for one requested range.
    /// </summary>
    public class CalendarWithItems
    {
        public Office365CalendarData CalendarData { get; }

        public CalendarItem[] Items { get; }

        public CalendarWithItems(Office365CalendarData calendarData, CalendarItem[] items)
        {
            CalendarData = calendarData;
            Items = items;
        }
    }
}
