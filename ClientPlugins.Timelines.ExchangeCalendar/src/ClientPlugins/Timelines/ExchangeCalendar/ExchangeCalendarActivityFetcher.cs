/*
 * Supplies a timeline's calendar activities for a range of day numbers by calling the Exchange
 * calendar importer once per day and returning all of them sorted by end time. Each enumeration
 * casts the timeline to ExchangeCalendarTimeline and first copies any stored access token into the
 * shared credentials. It also reads the day start shift from a fresh settings snapshot, so the
 * importer sees the current sign-in and day boundaries.
 */
using System.Diagnostics.CodeAnalysis;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.ManicTimeGrammar;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.ExchangeCalendar;
#pragma warning disable CA1416

[SuppressMessage("Interoperability", "CA1416:This call site is reachable on all platforms.",
    Justification = "Plugin known to only execute on Windows")]
public class ExchangeCalendarActivityFetcher : IActivityFetcher
{
    private readonly ITimelineEntityFactory _timelineEntityFactory;
    /// <summary>
    /// Shared credentials object; Enumerate updates its global state from a timeline's stored token
    /// before any importer call.
    /// </summary>
    private readonly Office365Credentials _credentials;
    private readonly Office365CalendarService _office365CalendarService;
    private readonly IPE _iIpe;
    private readonly GlobalAppSettings _globalAppSettings;

    public ExchangeCalendarActivityFetcher(
        ITimelineEntityFactory timelineEntityFactory,
        Office365Credentials credentials,
        Office365CalendarService office365CalendarService,
        IPE iIpe,
        GlobalAppSettings globalAppSettings)
    {
        _timelineEntityFactory = timelineEntityFactory;
        _credentials = credentials;
        _office365CalendarService = office365CalendarService;
        _iIpe = iIpe;
        _globalAppSettings = globalAppSettings;
    }

    /// <summary>
    /// Each Enumerate call queries the calendars once for every day of the range, and the query text
    /// and node behaviour do not change the result.
    /// </summary>
    public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query,
        DefaultNodeBehavior defaultNodeBehavior)
    {
        Func<Finkit.ManicTime.Plugins.Groups.Group> getNewGroup = () => _timelineEntityFactory.Create<Finkit.ManicTime.Plugins.Groups.Group>(timeline);
        Func<Activity> getNewActivity = () => _timelineEntityFactory.Create<Activity>(timeline);

        // A timeline of any other type throws InvalidCastException; because this is an iterator,
        // that happens on the first MoveNext, not when Enumerate is called.
        var exchangeTimeline = (ExchangeCalendarTimeline)timeline;
        if (exchangeTimeline.AccessToken != null)
            _credentials.SetGlobalCredentialsFromTimelineOptions(exchangeTimeline);

        // The importer builds one day at a time: all-day items span the day it is given.
        var dayStartShift = _globalAppSettings.GetSnapshot().GetDayStartShift();
        var activities = new List<Activity>();
        // Both ends are inclusive, so startDate 5 and endDate 7 make three importer calls, and a
        // startDate greater than endDate yields nothing. Every day is fetched before the first
        // activity is returned.
        for (var date = startDate; date <= endDate; date++)
            activities.AddRange(ExchangeCalendarImporter.GetEvents(exchangeTimeline, getNewGroup, getNewActivity,
                date.AsStartDateTime(dayStartShift), date.AsEndDateTime(dayStartShift),
                _office365CalendarService, _iIpe.Decrypt, dayStartShift));

        // OrderBy is stable, so activities with equal end times keep the order of the days they
        // came from.
        foreach (var activity in activities.OrderBy(a => a.EndTime))
            yield return activity;
    }
}
