/*
 * Registers the Google Calendar timeline and its source type with the host at construction. Both
 * share one type name and one translated display name. The timeline side gets a type, a factory
 * and a single-group entity factory. The source side gets the activity fetcher, the source type
 * with its help topic, the add-timeline view model factory and the day view loader.
 */
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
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
    /// The source type and the timeline type use the same string, which is how each source
    /// registration below is keyed to this timeline.
    /// </summary>
    public const string SourceTypeName = "ManicTime/GoogleCalendar";
    public const string TimelineTypeName = "ManicTime/GoogleCalendar";
    private const string PluginGroupingTranslation = "ManicTime.Plugin.GoogleCalendar.Name";

    public GoogleCalendarPlugin(
        ITranslator translator,
        ITimelineTypeRegistry timelineTypeRegistry,
        ISourceTypeRegistry sourceTypeRegistry,
        Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager.PluginContext pluginContext,
        GoogleCalendarDayViewLoader loader,
        Func<AddGoogleCalendarTimelineViewModel> createAddGoogleCalendarTimelineViewModel,
        GoogleCalendarActivityFetcher googleCalendarActivityFetcher)
    {
        // Multiple instances are allowed so several accounts can each have their own calendar
        // timeline.
        var timelineType = new TimelineType(
            pluginContext.Spec,
            TimelineTypeName,
            () => translator.GetTranslation(PluginGroupingTranslation)).WithAllowMultipleInstances();

        timelineTypeRegistry.RegisterTimeline(timelineType);
        // Every call of the factory builds a new timeline object tied to the single timeline type
        // registered above.
        timelineTypeRegistry.RegisterTimelineFactory(TimelineTypeName, () => CreateGoogleCalendarTimeline(timelineType));

        // The importer gives each activity exactly one group, its calendar.
        timelineTypeRegistry.RegisterTimelineEntityFactory(TimelineTypeName, () => new SingleGroupActivity());

        // Fetching activities for this source goes through the injected fetcher, which the service
        // configurator registers as a singleton.
        sourceTypeRegistry.RegisterActivityFetcher(SourceTypeName, googleCalendarActivityFetcher);
        sourceTypeRegistry.RegisterSourceType(new SourceType(
                SourceTypeName,
                () => translator.GetTranslation(PluginGroupingTranslation),
                1)
            .WithHelpTopic(WebTopics.HelpAddGoogleTimeline));
        sourceTypeRegistry.RegisterAddTimelineViewModelFactory(SourceTypeName, createAddGoogleCalendarTimelineViewModel);
        sourceTypeRegistry.RegisterDayViewLoader(SourceTypeName, loader);
    }

    private GoogleCalendarTimeline CreateGoogleCalendarTimeline(TimelineType timelineType)
    {
        // The name and description are fixed English strings. The display name comes from the
        // timeline type's default display name, so it follows the translated grouping name.
        return new GoogleCalendarTimeline(timelineType, "Google Calendar",
            "Separate timeline for Google Calendar events",
            p => p.TimelineType.GetDefaultDisplayName());
    }
}
