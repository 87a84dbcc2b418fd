/*
 * Holds one chosen calendar's display name, color and Outlook folder id. A null id makes the
 * importer read the default calendar folder.
 */
namespace ClientPlugins.Timelines.OutlookCalendar;

public class OutlookCalendar
{
    public string? Name { get; set; }
    public int Color { get; set; }
    public string? OutlookCalendarId { get; set; }
}
