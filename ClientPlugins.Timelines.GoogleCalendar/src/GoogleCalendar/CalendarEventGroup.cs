namespace ManicTime.GoogleCalendar;

/// <summary>One calendar's events for a range, with the calendar's title and colour (ARGB).</summary>
public class CalendarEventGroup
{
    public string Id { get; set; }
    public string Title { get; set; }
    public int Color { get; set; }
    public CalendarEvent[] CalendarEvents { get; set; }
}

public class CalendarEvent
{
    public string Id { get; set; }
    public string Summary { get; set; }
    public string Location { get; set; }
    public string Description { get; set; }
    public bool IsAllDay { get; set; }
    public DateTimeOffset StartTime { get; set; }
    public DateTimeOffset EndTime { get; set; }
}
