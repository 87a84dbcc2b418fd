/*
 * Registers the Outlook calendar plugin with the host and defines the timeline that stores the
 * chosen calendars and the grouping mode. The plugin constructor wires the timeline type, the
 * timeline and entity factories, the activity fetcher, the source type, the day view loader and
 * the wizard factory under one type name. The service configurator registers the loader, fetcher
 * and wizard view model that the constructor takes. OutlookCalendarTimeline keeps its settings in
 * the timeline's Properties bag, where GetEvents' calendar list and grouping flag can come from.
 */
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ClientPlugins.Timelines.OutlookCalendar.Wizard;
using ManicTime;
using Microsoft.Extensions.DependencyInjection;

namespace ClientPlugins.Timelines.OutlookCalendar;

[Plugin]
public class OutlookCalendarPlugin
{
    /// <summary>
    /// The source type and the timeline type share this one string, and every registration below is
    /// keyed by it.
    /// </summary>
    public const string SourceTypeName = "ManicTime/OutlookCalendar";
    public const string TimelineTypeName = "ManicTime/OutlookCalendar";

    private const string PluginNameResourceKey = "ManicTime.Plugin.OutlookCalendar.Name";

    /// <summary>
    /// Registers the timeline type, its factories, the activity fetcher, the source type and the day
    /// view loader with the host.
    /// Also registers the add / edit wizard page of the source type.
    /// </summary>
    public OutlookCalendarPlugin(
        ITranslator translator,
        ITimelineTypeRegistry timelineTypeRegistry,
        ISourceTypeRegistry sourceTypeRegistry,
        PluginContext pluginContext,
        OutlookCalendarDayViewLoader loader,
        OutlookCalendarActivityFetcher activityFetcher,
        Func<AddOutlookCalendarSourceTimelineViewModel> createAddOutlookCalendarSourceTimelineViewModel)
    {
        // The name lambda resolves the translation when it is called. Allowing multiple instances
        // lets a user add several Outlook timelines, each with its own calendars.
        var timelineType = new TimelineType(
            pluginContext.Spec,
            TimelineTypeName,
            () => translator.GetTranslation(PluginNameResourceKey)).WithAllowMultipleInstances();

        timelineTypeRegistry.RegisterTimeline(timelineType);

        // Each new timeline gets TimelineTypeName as both its type and generic type, and takes its
        // default display name from the timeline type.
        timelineTypeRegistry.RegisterTimelineFactory(
            TimelineTypeName,
            () => new OutlookCalendarTimeline(
                timelineType,
                TimelineTypeName,
                TimelineTypeName,
                t => t.TimelineType.GetDefaultDisplayName()));

        // The importer gives each activity exactly one group.
        timelineTypeRegistry.RegisterTimelineEntityFactory(TimelineTypeName, () => new SingleGroupActivity());

        sourceTypeRegistry.RegisterActivityFetcher(SourceTypeName, activityFetcher);

        sourceTypeRegistry.RegisterSourceType(new SourceType(
            SourceTypeName,
            () => translator.GetTranslation(PluginNameResourceKey),
            1));

        sourceTypeRegistry.RegisterDayViewLoader(SourceTypeName, loader);
        sourceTypeRegistry.RegisterAddTimelineViewModelFactory(SourceTypeName, createAddOutlookCalendarSourceTimelineViewModel);
    }
}

/// <summary>
/// Registers the loader and fetcher as singletons, so one instance is shared for the app's
/// lifetime.
/// The wizard page is transient: each wizard gets a new one.
/// </summary>
public class OutlookCalendarPluginServiceConfigurator : IServiceConfigurator
{
    public void ConfigureServices(IServiceCollection services)
    {
        services.AddSingleton<OutlookCalendarDayViewLoader>();
        services.AddSingleton<OutlookCalendarActivityFetcher>();
        services.AddTransient<AddOutlookCalendarSourceTimelineViewModel>();
    }
}

public class OutlookCalendarTimeline : Timeline
{
    /// <summary>
    /// Stored in Properties under "OutlookCalendars". When it is absent, the getter writes an empty
    /// list through the setter and returns that list.
    /// </summary>
    public List<OutlookCalendar> OutlookCalendars
    {
        get => GetPropertyValueOrDefault<List<OutlookCalendar>>("OutlookCalendars") ??
               (OutlookCalendars = new List<OutlookCalendar>());
        set => Properties["OutlookCalendars"] = value;
    }

    public bool UseCategories
    {
        // When unset, this defaults to true and the default is written back, so grouping by
        // Outlook categories is the initial mode.
        get => GetPropertyValueOrDefault<bool?>("UseCategories") ?? (UseCategories = true);
        set => Properties["UseCategories"] = value;
    }

    public OutlookCalendarTimeline(
        TimelineType timelineType,
        string typeName,
        string genericTypeName,
        Func<Timeline, string> getDefaultDisplayName) :
        base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
    {
    }
}
