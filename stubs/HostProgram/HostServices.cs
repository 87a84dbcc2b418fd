// Stand-in for the host's own services that a part's [Plugin] constructor and loaders ask for: plain
// in-memory registries and factories, the translator, the settings, the timeline store and the password
// protection.
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Timelines.Messaging;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Microsoft.Extensions.DependencyInjection;

namespace HostProgram;

public class TimelineTypeRegistry : ITimelineTypeRegistry
{
    public Dictionary<string, TimelineType> TimelineTypes { get; } = new();
    public Dictionary<string, Func<Timeline>> TimelineFactories { get; } = new();
    public Dictionary<string, Func<Activity>> EntityFactories { get; } = new();

    public void RegisterTimeline(TimelineType timelineType) => TimelineTypes[timelineType.TypeName] = timelineType;

    public void RegisterTimelineFactory(string timelineTypeName, Func<Timeline> createTimeline) => TimelineFactories[timelineTypeName] = createTimeline;

    public void RegisterTimelineEntityFactory(string timelineTypeName, Func<Activity> createActivity) => EntityFactories[timelineTypeName] = createActivity;
}

public class SourceTypeRegistry : ISourceTypeRegistry
{
    public Dictionary<string, SourceType> SourceTypes { get; } = new();
    public Dictionary<string, IActivityFetcher> ActivityFetchers { get; } = new();
    public Dictionary<string, IDayViewLoader> DayViewLoaders { get; } = new();
    public Dictionary<string, Func<object>> AddTimelineViewModelFactories { get; } = new();

    public void RegisterSourceType(SourceType sourceType) => SourceTypes[sourceType.Name] = sourceType;

    public void RegisterActivityFetcher(string sourceTypeName, IActivityFetcher activityFetcher) => ActivityFetchers[sourceTypeName] = activityFetcher;

    public void RegisterDayViewLoader(string sourceTypeName, IDayViewLoader dayViewLoader) => DayViewLoaders[sourceTypeName] = dayViewLoader;

    public void RegisterAddTimelineViewModelFactory(string sourceTypeName, Func<object> createViewModel) => AddTimelineViewModelFactories[sourceTypeName] = createViewModel;
}

/// <summary>Activities come from the factory registered for the timeline's type; each new group gets the next id.</summary>
public class TimelineEntityFactory(TimelineTypeRegistry registry) : ITimelineEntityFactory
{
    private long lastGroupId;

    public T Create<T>(Timeline timeline) where T : class =>
        typeof(T) == typeof(Group)
            ? (T)(object)new Group { GroupId = Interlocked.Increment(ref lastGroupId) }
            : (T)(object)(registry.EntityFactories.GetValueOrDefault(timeline.TimelineType.TypeName)?.Invoke() ?? new Activity());
}

public class TimelineFactory(TimelineTypeRegistry registry) : ITimelineFactory
{
    public Timeline Create(string timelineTypeName, string path) =>
        registry.TimelineFactories.TryGetValue(timelineTypeName, out var create)
            ? create()
            : throw new InvalidOperationException("no timeline factory registered for " + timelineTypeName);
}

/// <summary>Translations are not shipped here: a key reads as itself.</summary>
public class Translator : ITranslator
{
    public string GetTranslation(string key) => key;
}

/// <summary>Passwords in a timeline settings file are stored plain here.</summary>
public class PasswordProtection : IPE
{
    public string Decrypt(string encrypted) => encrypted;
}

public static class HostServices
{
    public static void Add(IServiceCollection services, string contentDir)
    {
        var timelineTypes = new TimelineTypeRegistry();
        services.AddSingleton(timelineTypes);
        services.AddSingleton<ITimelineTypeRegistry>(timelineTypes);
        var sourceTypes = new SourceTypeRegistry();
        services.AddSingleton(sourceTypes);
        services.AddSingleton<ISourceTypeRegistry>(sourceTypes);
        services.AddSingleton<ITimelineEntityFactory>(new TimelineEntityFactory(timelineTypes));
        services.AddSingleton<ITimelineFactory>(new TimelineFactory(timelineTypes));
        services.AddSingleton<ITranslator, Translator>();
        services.AddSingleton<IPE, PasswordProtection>();
        services.AddSingleton(new GlobalAppSettings(contentDir));
        services.AddSingleton<TimelinesMessageClient>();
    }
}
