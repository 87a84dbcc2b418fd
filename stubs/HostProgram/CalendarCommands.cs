// Stand-in for the host's calendar views: the day view and the activity fetch of one timeline, read from a
// timeline settings file:
//   { "timelineType": "<registered type>", "timelineKey": "<optional>", "properties": { ... },
//     "appSettings": { "dayStartShift": "04:00:00" } }
using System.Globalization;
using System.Text.Json;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.ManicTimeGrammar;
using Microsoft.Extensions.DependencyInjection;

namespace HostProgram;

public static class CalendarCommands
{
    /// <summary>Creates the timeline with the factory registered for the file's type and sets the file's properties and settings.</summary>
    public static Timeline ReadTimeline(PartHost host, string file)
    {
        using var json = JsonDocument.Parse(File.ReadAllText(file));
        var root = json.RootElement;
        var typeName = root.GetProperty("timelineType").GetString()!;
        var timeline = host.Services.GetRequiredService<ITimelineFactory>().Create(typeName, file);
        timeline.SourceTypeName ??= typeName;
        if (root.TryGetProperty("timelineKey", out var key))
            timeline.TimelineKey = key.GetString();
        if (root.TryGetProperty("properties", out var properties))
            foreach (var property in properties.EnumerateObject())
                timeline.Properties[property.Name] = property.Value.ValueKind == JsonValueKind.String ? property.Value.GetString()! : property.Value.Clone();
        if (root.TryGetProperty("appSettings", out var settings))
            foreach (var setting in settings.EnumerateObject())
                host.Services.GetRequiredService<GlobalAppSettings>().Set(setting.Name, setting.Value.Clone());
        return timeline;
    }

    public static string DayView(PartHost host, string file, string day)
    {
        var timeline = ReadTimeline(host, file);
        var loader = host.Services.GetRequiredService<SourceTypeRegistry>().DayViewLoaders[timeline.SourceTypeName];
        var date = DayNumber(day);
        var shift = DayStartShift(host);
        var done = new TaskCompletionSource<(Dictionary<Timeline, DayViewLoadResult> Results, Exception Error)>();
        loader.BeginLoad(new Dictionary<Timeline, object> { [timeline] = timeline.Timestamp },
            date.AsStartDateTime(shift), date.AsEndDateTime(shift), (results, error) => done.TrySetResult((results, error)));
        if (!done.Task.Wait(TimeSpan.FromSeconds(60)))
            return "error: the day view loader did not answer";
        var (results, error) = done.Task.Result;
        return error != null ? "error: " + Describe(error) : Print($"dayview {day}", results[timeline].Activities);
    }

    public static string Fetch(PartHost host, string file, string from, string to)
    {
        var timeline = ReadTimeline(host, file);
        var fetcher = host.Services.GetRequiredService<SourceTypeRegistry>().ActivityFetchers[timeline.SourceTypeName];
        try
        {
            return Print($"fetch {from}..{to}", fetcher.Enumerate(timeline, DayNumber(from), DayNumber(to), "", DefaultNodeBehavior.Default).ToArray());
        }
        catch (Exception exception)
        {
            return "error: " + Describe(exception);
        }
    }

    /// <summary>The host's day number: days since DateTime.MinValue.</summary>
    public static int DayNumber(string day) =>
        (int)(DateTime.ParseExact(day, "yyyy-MM-dd", CultureInfo.InvariantCulture).Ticks / TimeSpan.TicksPerDay);

    public static TimeSpan DayStartShift(PartHost host) =>
        host.Services.GetRequiredService<GlobalAppSettings>().GetSnapshot().GetDayStartShift();

    public static string Describe(Exception exception)
    {
        var inner = exception.GetBaseException();
        return $"{inner.GetType().Name}: {inner.Message}";
    }

    private static string Print(string title, Activity[] activities) =>
        string.Join(Environment.NewLine, activities.Select(a => FormattableString.Invariant(
                $"{a.StartTime:yyyy-MM-dd HH:mm} - {a.EndTime:yyyy-MM-dd HH:mm}  [{a.Group?.DisplayName} #{a.Group?.Color & 0xFFFFFF:X6}]  {a.DisplayName}{(a.IsActive ? "" : "  (all-day/inactive)")}"))
            .Prepend($"{title}: {activities.Length} activities"));
}
