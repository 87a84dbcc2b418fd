using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins;

// ReSharper disable once CheckNamespace
namespace ClientPlugins.Timelines.GoogleCalendar;

[Plugin]
public class GoogleCalendarPlugin
{
    /// <summary>
    /// Source and timeline type names share one value; both identify this plugin to the host.
    /// </summary>
    public const string SourceTypeName = "ManicTime/GoogleCalendar";
    public const string TimelineTypeName = "ManicTime/GoogleCalendar";
    private const string PluginGroupingTranslation = "ManicTime.Plugin.GoogleCalendar.Name";
    
    // ReSharper disable once UnusedMember.Local
    private GoogleCalendarTimeline CreateGoogleCalendarTimeline(TimelineType timelineType)
    {
        return new GoogleCalendarTimeline(timelineType, "Google Calendar",
            "Separate timeline for Google Calendar events",
            p => p.TimelineType.GetDefaultDisplayName());
    }
}
