/*
 * Runs the Exchange calendar part (001) through PartHost and Program.Run against a local HTTP
 * server that answers from calendar-data.json. The static initializer picks a free loopback port,
 * stores its address in the DataAccessApi.BaseAddressVariable environment variable and starts the
 * server. Every command then builds a new PartHost after that. Expected lines follow the host's
 * Print format.
 */
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using ClientPlugins.Timelines.ExchangeCalendar;
using HostProgram;
using ManicTime.Office365Calendar;
using Xunit;

namespace Tests;

/// <summary>
/// Part 001 as the host program loads it, against the Graph stand-in (stubs/GraphServer) started here on a
/// free 127.0.0.1 port with its calendar-data.json: account time zone UTC+1, Work (default), Home, Birthdays.
/// </summary>
public class ExchangeCalendarTests
{
    static readonly HttpListener Server = StartServer();

    static HttpListener StartServer()
    {
        // Port 0 lets the system choose a free port; the probe is stopped at once so that the
        // HttpListener can bind the same port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        // Set before the server starts and before any PartHost in this class is created.
        Environment.SetEnvironmentVariable(DataAccessApi.BaseAddressVariable, $"http://127.0.0.1:{port}/v1.0/");
        return GraphServer.GraphServer.Start(port, Path.Combine(AppContext.BaseDirectory, "calendar-data.json"));
    }

    static string Run(string command)
    {
        // Reading Server here forces the static initializer to run, so the variable is set and the
        // server is listening before the part loads.
        Assert.True(Server.IsListening);
        // Each command loads the part from scratch, while the content folder under the temp path
        // stays the same across commands and test runs.
        return Program.Run(new PartHost("001", Path.Combine(Path.GetTempPath(), "host-content-001-tests")), command);
    }

    /// <summary>
    /// CallerFilePath gives this source file's compile-time path, so timeline settings files are
    /// read from beside the source, whereas calendar-data.json comes from the build output folder.
    /// </summary>
    static string Data(string file, [CallerFilePath] string source = "") => Path.Combine(Path.GetDirectoryName(source)!, file);

    [Fact]
    public void RegistersTimelineTypeSourceTypeLoaderAndFetcher()
    {
        var host = new PartHost("001", Path.GetTempPath());
        // HostServices registers each registry instance under both its concrete type and its
        // interface, so these lookups see what the part registered through the interfaces.
        var timelineTypes = (TimelineTypeRegistry)host.Services.GetService(typeof(TimelineTypeRegistry))!;
        var sourceTypes = (SourceTypeRegistry)host.Services.GetService(typeof(SourceTypeRegistry))!;
        const string name = ExchangeCalendarLoaderPluginConstants.SourceTypeName;

        Assert.True(timelineTypes.TimelineTypes[name].AllowMultipleInstances);
        Assert.IsType<ExchangeCalendarTimeline>(timelineTypes.TimelineFactories[name]());
        Assert.IsType<ExchangeCalendarDayViewLoader>(sourceTypes.DayViewLoaders[name]);
        Assert.IsType<ExchangeCalendarActivityFetcher>(sourceTypes.ActivityFetchers[name]);
        Assert.True(sourceTypes.AddTimelineViewModelFactories.ContainsKey(name));
        // Icon32Path is taken as relative to the part's assembly folder; if the file is missing,
        // the path becomes the assertion message.
        var icon = Path.Combine(Path.GetDirectoryName(typeof(ExchangeCalendarPlugin).Assembly.Location)!, sourceTypes.SourceTypes[name].Icon32Path);
        Assert.True(File.Exists(icon), icon);
    }

    [Fact]
    public void DayViewOfSelectedCalendars_GroupedPerCalendar_InAccountTimeZone_Clipped()
    {
        // Print writes each colour as Color & 0xFFFFFF in six hex digits, dropping any alpha byte,
        // and marks activities whose IsActive is false with "(all-day/inactive)".
        var lines = Run($"dayview {Data("ExchangeTimeline.json")} 2026-12-15").Split(Environment.NewLine);

        Assert.Equal(
        [
            "dayview 2026-12-15: 5 activities",
            // 08:00-09:00 UTC; categories and location in the name
            "2026-12-15 09:00 - 2026-12-15 10:00  [Work #4F9BD9]  Team meeting (Room 4) - Blue.",
            // 22:00-01:00 UTC crosses midnight: clipped to the day
            "2026-12-15 23:00 - 2026-12-15 23:59  [Work #4F9BD9]  Release night",
            "2026-12-15 00:00 - 2026-12-15 23:59  [Work #4F9BD9]  Conference  (all-day/inactive)",
            // 23:30 UTC the day before
            "2026-12-15 00:30 - 2026-12-15 01:30  [Work #4F9BD9]  Early call",
            // a calendar without a colour of its own
            "2026-12-15 16:00 - 2026-12-15 16:45  [Home #FF70A6]  Dentist (Dr. Lee)",
        ], lines);
    }

    [Fact]
    public void DayViewWithoutSelection_ShowsDefaultCalendarsInOneGroup()
    {
        var output = Run($"dayview {Data("ExchangeTimelineDefault.json")} 2026-12-15");

        Assert.StartsWith("dayview 2026-12-15: 4 activities", output);
        // Splitting on the group label and subtracting one counts its occurrences; four means
        // every activity sits in that one group.
        Assert.Equal(4, output.Split("[Calendar #FF70A6]").Length - 1);
        Assert.DoesNotContain("Dentist", output);
        Assert.DoesNotContain("birthday", output);
    }

    [Fact]
    public void DayViewIsTheSameUnderCulturesWithOtherTimeSeparatorsAndCalendars()
    {
        // The shown host code prints through FormattableString.Invariant and parses days in the
        // invariant culture. So a difference between runs would come from the part: fi-FI uses a
        // period as its time separator, and th-TH defaults to the Thai Buddhist calendar.
        var command = $"dayview {Data("ExchangeTimeline.json")} 2026-12-15";
        var saved = CultureInfo.CurrentCulture;
        try
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            var invariant = Run(command);
            foreach (var culture in new[] { "fi-FI", "th-TH" })
            {
                CultureInfo.CurrentCulture = new CultureInfo(culture);
                Assert.Equal(invariant, Run(command));
            }
        }
        finally
        {
            // Restored in finally, so a failing assertion does not leave another culture on this
            // thread for later tests.
            CultureInfo.CurrentCulture = saved;
        }
    }

    [Fact]
    public void FetchOfRange_AscendingEndTime_EachDayItsOwnAllDayItems()
    {
        var lines = Run($"fetch {Data("ExchangeTimeline.json")} 2026-12-15 2026-12-16").Split(Environment.NewLine);

        Assert.Equal("fetch 2026-12-15..2026-12-16: 7 activities", lines[0]);
        // Each line starts "yyyy-MM-dd HH:mm - yyyy-MM-dd HH:mm": the start takes 16 characters
        // and " - " three more, so the end time is the 16 characters from index 19. In this
        // fixed-width form, ordinal order is time order.
        var ends = lines.Skip(1).Select(l => l.Substring(19, 16)).ToArray();
        Assert.Equal(ends.Order(StringComparer.Ordinal), ends);
        // This is the second half of Release night: 22:00 to 01:00 UTC is 23:00 to 02:00 at UTC+1,
        // so on the 16th it starts at midnight.
        Assert.Contains("2026-12-16 00:00 - 2026-12-16 02:00  [Work #4F9BD9]  Release night", lines);
        Assert.Contains("2026-12-16 00:00 - 2026-12-16 23:59  [Home #FF70A6]  Holiday  (all-day/inactive)", lines);
        // Conference appears only on the 15th, so an all-day item is not repeated on the following
        // day.
        Assert.DoesNotContain(lines, l => l.StartsWith("2026-12-16") && l.Contains("Conference"));
    }

    [Fact]
    public void RefusedToken_IsReportedThroughTheLoadersErrorCallback()
    {
        // DayView turns a non-null loader error into "error: " plus Describe, which gives the
        // innermost exception's type name and message, here an HTTP 401 from the server.
        Assert.Equal("error: HttpRequestException: Response status code does not indicate success: 401 (Unauthorized).",
            Run($"dayview {Data("ExchangeTimelineRefused.json")} 2026-12-15"));
    }
}
