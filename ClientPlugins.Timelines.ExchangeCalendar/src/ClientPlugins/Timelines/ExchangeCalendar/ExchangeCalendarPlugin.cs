/*
 * Registers the Exchange calendar source with the host once, when the plugin is constructed. It
 * adds the timeline type and its factories, the activity fetcher, the source type description, the
 * add-timeline view model factory and the day view loader. Every registration is keyed by the
 * constants class, whose source and timeline type names are the same string.
 */
using System;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins;

namespace ClientPlugins.Timelines.ExchangeCalendar;

[Plugin]
public class ExchangeCalendarPlugin
{
    /// <summary>
    /// This translation key names both the timeline type and the source type.
    /// </summary>
    const string ExchangeCalendarName = "ManicTime.Plugin.ExchangeCalendar.Name";
    
    public ExchangeCalendarPlugin(
        ITranslator translator, 
        ITimelineTypeRegistry timelineTypeRegistry,
        ISourceTypeRegistry sourceTypeRegistry,
        Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager.PluginContext pluginContext,
        ExchangeCalendarDayViewLoader loader,
        Func<ClientPlugins.Timelines.ExchangeCalendar.Wizard.AddExchangeCalendarSourceTimelineViewModel> createAddExchangeCalendarSourceTimelineViewModel,
        ExchangeCalendarActivityFetcher exchangeCalendarActivityFetcher   
        )
    {
        // WithAllowMultipleInstances lets more than one timeline of this type exist.
        var timelineType = new TimelineType(
            pluginContext.Spec,
            ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
            () => translator.GetTranslation(ExchangeCalendarName)).WithAllowMultipleInstances();
        
        timelineTypeRegistry.RegisterTimeline(timelineType);
        
        timelineTypeRegistry.RegisterTimelineFactory(
            ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
            () => new ExchangeCalendarTimeline(
                timelineType,
                ExchangeCalendarTimeline.Constants.TimelineName,
                ExchangeCalendarTimeline.Constants.TimelineColor,
                (t) => t.TimelineType.GetDefaultDisplayName()));
        
        // The entities of this timeline type are created as SingleGroupActivity instances.
        timelineTypeRegistry.RegisterTimelineEntityFactory(
            ExchangeCalendarLoaderPluginConstants.TimelineTypeName, 
            () => new SingleGroupActivity());
        
        sourceTypeRegistry.RegisterActivityFetcher(ExchangeCalendarLoaderPluginConstants.SourceTypeName, exchangeCalendarActivityFetcher);
        
        sourceTypeRegistry.RegisterSourceType(new SourceType(
            ExchangeCalendarLoaderPluginConstants.SourceTypeName,
            () => translator.GetTranslation(ExchangeCalendarName),
            1)
            .WithHelpTopic(WebTopics.HelpAddExchangeTimeline)
            .WithIcon32Path("ClientPlugins.Timelines.ExchangeCalendar/Plugin.ExchangeCalendar.Icon32.png")
            .WithGetDescription(() => translator.GetTranslation("ManicTime.Plugin.ExchangeCalendar.Description")));
        
        // The delegate itself is registered, so the view model is only created when the host calls
        // it.
        sourceTypeRegistry.RegisterAddTimelineViewModelFactory(ExchangeCalendarLoaderPluginConstants.SourceTypeName, createAddExchangeCalendarSourceTimelineViewModel);
        
        sourceTypeRegistry.RegisterDayViewLoader(ExchangeCalendarLoaderPluginConstants.SourceTypeName, loader);
    }
}
