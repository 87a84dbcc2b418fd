using System.Windows.Media;

namespace ManicTime.GoogleCalendar;

/// <summary>A calendar as the wizard lists it; IsChecked is its choice.</summary>
public class GoogleCalendarListItem
{
    public bool IsChecked { get; set; }
    public string Summary { get; set; }
    public string Id { get; set; }
    public string Description { get; set; }
    public SolidColorBrush BackgroundColor { get; set; }
}
