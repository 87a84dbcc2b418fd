// Stand-in for the host's activity texts: the tooltip and details of an imported activity.
namespace Finkit.ManicTime.Shared.Reporting.ActivityReport
{
    public static class PluginDescriptionExtensions
    {
        public static string GetPluginTooltipDescription(this string displayName, string description) =>
            string.IsNullOrEmpty(description) ? displayName : displayName + Environment.NewLine + description;

        public static string GetPluginDetailsDescription(this string displayName, string description) =>
            GetPluginTooltipDescription(displayName, description);
    }
}
