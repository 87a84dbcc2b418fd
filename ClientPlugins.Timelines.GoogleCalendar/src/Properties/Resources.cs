namespace ClientPlugins.Timelines.GoogleCalendar.Properties;

/// <summary>The part's strings, looked up through the host's translation.</summary>
internal static class Resources
{
    internal static string TimelineType_GoogleCalendar_DisplayName => "Google Calendar";
    internal static string Wizard_NewTimeline_DefaultName => "Google Calendar";
}
