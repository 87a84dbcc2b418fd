/*
 * Loads part "002" through PartHost and checks what it registers, the day view and fetch output
 * printed by Program.Run, per-timeline failure reporting of its day-view loader, and the wizard's
 * handling of a listing error. All tests share one content folder. A static initializer prepares
 * it once, before any host is built. The initializer starts the calendar server on a free loopback
 * port, sets GOOGLE_CALENDAR_API_URL to it, and writes the two token files. Each test then builds
 * its own host over that folder.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using ClientPlugins.Timelines.GoogleCalendar;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Google;
using HostProgram;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Tests;

/// <summary>
/// The Google calendar part (002) as the host program loads it, against the calendar API stand-in server on a free
/// 127.0.0.1 port, with stored tokens in its content folder standing in for the sign-in: the server accepts the one
/// of timeline key "work" and refuses the one of "refused". Times of the data file are local.
/// </summary>
public class GoogleCalendarTests
{
    private const string Type = GoogleCalendarPlugin.TimelineTypeName;
    /// <summary>
    /// Reading ContentDir runs Prepare once per test process. Every test reads it in its PartHost
    /// constructor, so the server and the environment variable are in place before the first part
    /// is loaded.
    /// </summary>
    private static readonly string ContentDir = Prepare();

    private static string Prepare()
    {
        // Port 0 lets the operating system pick a free port. The listener is stopped right after
        // reading the port, so the server can bind it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        GoogleCalendarServer.Program.Start(port, Path.Combine(AppContext.BaseDirectory, "google-calendar-data.json"));
        Environment.SetEnvironmentVariable("GOOGLE_CALENDAR_API_URL", $"http://127.0.0.1:{port}/calendar/v3/");

        var dir = Directory.CreateTempSubdirectory("google-calendar-").FullName;
        var token = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "google-token.json"));
        // The file names end in the timeline keys "work" and "refused". The refused copy differs
        // only in its access token text, so the server's answer is the only thing that changes
        // between the two timelines.
        File.WriteAllText(Path.Combine(dir, "Google.Apis.Auth.OAuth2.Responses.TokenResponse-work"), token);
        File.WriteAllText(Path.Combine(dir, "Google.Apis.Auth.OAuth2.Responses.TokenResponse-refused"),
            token.Replace("stand-in-access-token", "refused-token"));
        return dir;
    }

    /// <summary>
    /// CallerFilePath resolves data files beside this source file, while the server data and token
    /// come from the output directory.
    /// </summary>
    private static string Data(string name, [CallerFilePath] string source = "") =>
        Path.Combine(Path.GetDirectoryName(source)!, name);

    /// <summary>
    /// Joins with Environment.NewLine so the expected text can be compared with Program.Run's
    /// multi-line output.
    /// </summary>
    private static string Lines(params string[] lines) => string.Join(Environment.NewLine, lines);

    [Fact]
    public void Loads_and_registers_timeline_type_factories_fetcher_source_type_wizard_and_day_view_loader()
    {
        var host = new PartHost("002", ContentDir);
        var timelines = host.Services.GetRequiredService<TimelineTypeRegistry>();
        var sources = host.Services.GetRequiredService<SourceTypeRegistry>();

        Assert.True(timelines.TimelineTypes[Type].AllowMultipleInstances);
        Assert.IsType<GoogleCalendarTimeline>(timelines.TimelineFactories[Type]());
        Assert.IsType<SingleGroupActivity>(timelines.EntityFactories[Type]());
        Assert.True(sources.SourceTypes.ContainsKey(Type));
        Assert.IsType<GoogleCalendarActivityFetcher>(sources.ActivityFetchers[Type]);
        Assert.IsType<GoogleCalendarDayViewLoader>(sources.DayViewLoaders[Type]);
        Assert.IsType<AddGoogleCalendarTimelineViewModel>(sources.AddTimelineViewModelFactories[Type]());
    }

    /// <summary>
    /// A group per chosen calendar with its colour; the all-day event spans the day, inactive; the event crossing
    /// midnight is clipped to the day; events of other days are left out.
    /// </summary>
    [Fact]
    public void Day_view_shows_the_days_events_of_the_chosen_calendars_grouped_with_their_colours()
    {
        var host = new PartHost("002", ContentDir);

        // Work's events come before Home's. Night deploy starts at 23:00 and runs past midnight,
        // so on this day it ends at 23:59.
        Assert.Equal(Lines(
                "dayview 2026-12-14: 4 activities",
                "2026-12-14 10:00 - 2026-12-14 11:00  [Work #7BD148]  Planning (Room 2)",
                "2026-12-14 00:00 - 2026-12-14 23:59  [Work #7BD148]  Release day  (all-day/inactive)",
                "2026-12-14 23:00 - 2026-12-14 23:59  [Work #7BD148]  Night deploy",
                "2026-12-14 18:00 - 2026-12-14 19:00  [Home #FA573C]  Gym"),
            Program.Run(host, $"dayview {Data("GoogleTimeline.json")} 2026-12-14"));
    }

    [Fact]
    public void Fetch_returns_each_days_events_newest_day_first_latest_end_first()
    {
        var host = new PartHost("002", ContentDir);

        // Night deploy is split at midnight: 23:00-23:59 on the 14th and 00:00-01:00 on the 15th.
        // On the 14th the all-day event and Night deploy both end at 23:59, and the all-day event
        // is listed first.
        Assert.Equal(Lines(
                "fetch 2026-12-13..2026-12-15: 8 activities",
                "2026-12-15 00:00 - 2026-12-15 23:59  [Home #FA573C]  Holiday  (all-day/inactive)",
                "2026-12-15 08:00 - 2026-12-15 08:30  [Home #FA573C]  Dentist",
                "2026-12-15 00:00 - 2026-12-15 01:00  [Work #7BD148]  Night deploy",
                "2026-12-14 00:00 - 2026-12-14 23:59  [Work #7BD148]  Release day  (all-day/inactive)",
                "2026-12-14 23:00 - 2026-12-14 23:59  [Work #7BD148]  Night deploy",
                "2026-12-14 18:00 - 2026-12-14 19:00  [Home #FA573C]  Gym",
                "2026-12-14 10:00 - 2026-12-14 11:00  [Work #7BD148]  Planning (Room 2)",
                "2026-12-13 15:00 - 2026-12-13 16:00  [Work #7BD148]  Review"),
            Program.Run(host, $"fetch {Data("GoogleTimeline.json")} 2026-12-13 2026-12-15"));
    }

    [Fact]
    public void A_timeline_whose_token_the_server_refuses_is_reported_failed_alone()
    {
        var host = new PartHost("002", ContentDir);
        var work = CalendarCommands.ReadTimeline(host, Data("GoogleTimeline.json"));
        var refused = CalendarCommands.ReadTimeline(host, Data("GoogleTimelineRefused.json"));
        // The callback may run on other threads, hence a concurrent dictionary. The countdown of 2
        // needs one callback per timeline.
        var reports = new ConcurrentDictionary<Timeline, (DayViewLoadResult Result, Exception Error)>();
        var done = new CountdownEvent(2);

        host.Services.GetRequiredService<SourceTypeRegistry>().DayViewLoaders[Type].BeginLoad(
            new Dictionary<Timeline, object> { [work] = 0L, [refused] = 0L },
            new DateTime(2026, 12, 14), new DateTime(2026, 12, 15).AddTicks(-1),
            (results, error) =>
            {
                foreach (var result in results)
                    reports[result.Key] = (result.Value, error);
                done.Signal();
            });

        // A false result means at least one timeline was never reported within 60 seconds.
        Assert.True(done.Wait(TimeSpan.FromSeconds(60)));
        Assert.Null(reports[work].Error);
        Assert.Equal(4, reports[work].Result.Activities.Length);
        Assert.Null(reports[refused].Result);
        // GetBaseException unwraps any exception around the server's 401.
        Assert.Equal(HttpStatusCode.Unauthorized, Assert.IsType<GoogleApiException>(reports[refused].Error.GetBaseException()).HttpStatusCode);
        // The command-line path prints the same failure as an "error:" line instead of throwing.
        Assert.StartsWith("error: GoogleApiException:", Program.Run(host, $"dayview {Data("GoogleTimelineRefused.json")} 2026-12-14"));
    }

    /// <summary>
    /// The wizard, editing a timeline whose calendars cannot be listed: the page shows the error instead of losing it.
    /// </summary>
    [Fact]
    public void Wizard_shows_the_error_when_an_edited_timelines_calendars_cannot_be_listed()
    {
        var host = new PartHost("002", ContentDir);
        var wizard = (AddGoogleCalendarTimelineViewModel)host.Services.GetRequiredService<SourceTypeRegistry>().AddTimelineViewModelFactories[Type]();
        // EditedTimeline is set before OnViewLoaded, so loading lists calendars with the refused
        // token.
        wizard.State = new TimelineEditorWizardState { EditedTimeline = CalendarCommands.ReadTimeline(host, Data("GoogleTimelineRefused.json")) };

        wizard.OnViewLoaded(false);
        // Error is set later than OnViewLoaded returns, so it is polled every 50 ms for up to 30
        // seconds.
        var deadline = DateTime.UtcNow.AddSeconds(30);
        while (wizard.Error == null && DateTime.UtcNow < deadline)
            Thread.Sleep(50);
        // Unlike the day view, the wizard keeps the GoogleApiException itself, not wrapped.
        Assert.Equal(HttpStatusCode.Unauthorized, Assert.IsType<GoogleApiException>(wizard.Error).HttpStatusCode);
        Assert.False(wizard.ConnectionSuccessful);
    }
}
