/*
 * Tests part "003" through one PartHost shared by the whole class, whose content folder lies under
 * the temp path. OutlookGroups is also tested directly, without the host. With no Outlook present,
 * the day view and fetch end in an ArgumentNullException for parameter 'type', and the wizard's
 * load ends in an InvalidOperationException. The tests assert these as the expected outcome,
 * alongside the registrations, the reading of OutlookTimeline.json, group lookup and the colour
 * range.
 */
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using ClientPlugins.Timelines.OutlookCalendar;
using ClientPlugins.Timelines.OutlookCalendar.Wizard;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Helpers;
using HostProgram;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Tests;

/// <summary>
/// Outlook calendar part (003) as the host program loads it, with the two-calendar timeline of
/// OutlookTimeline.json. No Outlook runs here, so its day view and fetch end in their error paths.
/// </summary>
public class OutlookCalendarTests
{
    /// <summary>
    /// One host serves every test here, so all tests see the same service instances.
    /// </summary>
    private static readonly PartHost Host = new("003", Path.Combine(Path.GetTempPath(), "host-content", "003"));

    private static string Settings([CallerFilePath] string file = "") => Path.Combine(Path.GetDirectoryName(file)!, "OutlookTimeline.json");

    [Fact]
    public void LoadingRegistersTheTimelineTypeAndWhatServesIt()
    {
        var timelines = Host.Services.GetRequiredService<TimelineTypeRegistry>();
        var sources = Host.Services.GetRequiredService<SourceTypeRegistry>();
        var name = OutlookCalendarPlugin.TimelineTypeName;

        Assert.True(timelines.TimelineTypes[name].AllowMultipleInstances);
        var timeline = Assert.IsType<OutlookCalendarTimeline>(timelines.TimelineFactories[name]());
        // DisplayName comes back as the key text itself.
        Assert.Equal("ManicTime.Plugin.OutlookCalendar.Name", timeline.DisplayName);
        Assert.IsType<SingleGroupActivity>(timelines.EntityFactories[name]());
        // Assert.Same shows that the registries hold the very instances the container resolves,
        // keyed by SourceTypeName.
        Assert.Same(Host.Services.GetRequiredService<OutlookCalendarActivityFetcher>(), sources.ActivityFetchers[OutlookCalendarPlugin.SourceTypeName]);
        Assert.Same(Host.Services.GetRequiredService<OutlookCalendarDayViewLoader>(), sources.DayViewLoaders[OutlookCalendarPlugin.SourceTypeName]);
        Assert.NotNull(sources.SourceTypes[OutlookCalendarPlugin.SourceTypeName]);

        // The settings file's properties read back as the part's types.
        var read = (OutlookCalendarTimeline)CalendarCommands.ReadTimeline(Host, Settings());
        Assert.Equal(["Calendar", "Team"], read.OutlookCalendars.Select(c => c.Name));
        Assert.Null(read.OutlookCalendars[0].OutlookCalendarId);
        Assert.True(read.UseCategories);
    }

    [Fact]
    public void GroupsMatchTheFirstCategoryElseTheDefaultGroup()
    {
        var groups = new OutlookGroups();
        // With no groups and no default yet, GetGroup throws exactly Exception.
        Assert.Throws<Exception>(() => groups.GetGroup("Work"));

        var work = new Group { DisplayName = "Work" };
        groups.Add(work);
        // The second SetDefaultGroup replaces the first, and the default is enumerated after the
        // added groups.
        groups.SetDefaultGroup(new Group { DisplayName = "First calendar" });
        var calendar = new Group { DisplayName = "Calendar" };
        groups.SetDefaultGroup(calendar);

        Assert.Equal([work, calendar], groups);
        // Only the first comma-separated entry, trimmed, is matched: " Work , Travel" gives
        // "Work".
        Assert.Same(work, groups.GetGroup(" Work , Travel"));
        // Lowercase "work" falls to the default, so matching is case-sensitive.
        Assert.Same(calendar, groups.GetGroup("work"));
        Assert.Same(calendar, groups.GetGroup(""));
        Assert.Same(calendar, groups.GetGroup(null));
    }

    [Fact]
    public void OutlookColoursMapFromZeroToTwentyFive()
    {
        // Valid indexes run from 0 to 25 inclusive. -1 and 26 both throw
        // ArgumentOutOfRangeException.
        Assert.Equal(0xB2B9EA, OutlookGroups.MapOutlookColorToColor(0));
        Assert.Equal(0xE7E664, OutlookGroups.MapOutlookColorToColor(25));
        Assert.Throws<ArgumentOutOfRangeException>(() => OutlookGroups.MapOutlookColorToColor(-1));
        Assert.Throws<ArgumentOutOfRangeException>(() => OutlookGroups.MapOutlookColorToColor(26));
    }

    [Fact]
    public void DayViewReportsEachTimelinesFailureOnItsOwn()
    {
        var loader = Host.Services.GetRequiredService<SourceTypeRegistry>().DayViewLoaders[OutlookCalendarPlugin.SourceTypeName];
        var first = CalendarCommands.ReadTimeline(Host, Settings());
        var second = CalendarCommands.ReadTimeline(Host, Settings());
        // Take blocks until each callback has added its report. There is no timeout.
        var reports = new BlockingCollection<(Dictionary<Timeline, DayViewLoadResult> Results, Exception Error)>();
        var day = CalendarCommands.DayNumber("2026-12-15");

        loader.BeginLoad(new Dictionary<Timeline, object> { [first] = 0L, [second] = 0L },
            day.AsStartDateTime(TimeSpan.Zero), day.AsEndDateTime(TimeSpan.Zero), (results, error) => reports.Add((results, error)));

        var reported = new[] { reports.Take(), reports.Take() };
        // One callback per timeline, in the dictionary's order, each with a single entry.
        Assert.Equal([first, second], reported.Select(r => Assert.Single(r.Results).Key));
        Assert.All(reported, r => Assert.Null(r.Results.Values.Single()));
        Assert.All(reported, r => Assert.IsType<ArgumentNullException>(r.Error));

        // Through the host program: the error is printed and the program goes on.
        Assert.Equal("error: ArgumentNullException: Value cannot be null. (Parameter 'type')", Program.Run(Host, $"dayview {Settings()} 2026-12-15"));
        // After an error the host still answers: "next" is not a command, so it prints "unknown
        // command".
        Assert.StartsWith("unknown command", Program.Run(Host, "next"));
    }

    [Fact]
    public void FetchReportsItsError()
    {
        Assert.Equal("error: ArgumentNullException: Value cannot be null. (Parameter 'type')", Program.Run(Host, $"fetch {Settings()} 2026-12-14 2026-12-15"));
    }

    [Fact]
    public async Task WizardReportsMissingOutlook_AndSavesTheTickedFoldersAsTheNewTimeline()
    {
        var create = Host.Services.GetRequiredService<SourceTypeRegistry>().AddTimelineViewModelFactories[OutlookCalendarPlugin.SourceTypeName];
        var wizard = (AddOutlookCalendarSourceTimelineViewModel)create();
        // A new State with no EditedTimeline makes this a new timeline.
        wizard.State = new TimelineEditorWizardState();

        wizard.OnViewLoaded(false);
        // The error is already set when OnViewLoaded returns, so no polling is needed.
        Assert.Equal("Unable to find Outlook. Is Outlook really installed?", Assert.IsType<InvalidOperationException>(wizard.Error).Message);

        // Only "Team" is ticked, so "Calendar" must be left out of the saved timeline.
        wizard.CalendarFolders = [new() { Name = "Calendar", Id = "a" }, new() { Name = "Team", Id = "b", IsChecked = true }];
        wizard.UseCategories = false;
        // CanMoveToNextPage returns true and adds the built timeline to State.AddedTimelines.
        Assert.True(await wizard.CanMoveToNextPage());

        var timeline = Assert.IsType<OutlookCalendarTimeline>(Assert.Single(wizard.State.AddedTimelines));
        Assert.Equal(OutlookCalendarPlugin.SourceTypeName, timeline.SourceTypeName);
        var calendar = Assert.Single(timeline.OutlookCalendars);
        // The expected colour is recomputed from the name "Team" and must equal the saved one.
        Assert.Equal(("Team", "b", RandomColorGenerator.GetRandomColor("Team")), (calendar.Name, calendar.OutlookCalendarId, calendar.Color));
        Assert.False(timeline.UseCategories);
    }
}
