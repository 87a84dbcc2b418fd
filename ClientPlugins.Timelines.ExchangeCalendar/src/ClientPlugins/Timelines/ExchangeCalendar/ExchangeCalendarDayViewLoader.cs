/*
 * Loads calendar activities for the day view on a background work item, querying the importer once
 * per timeline for the whole requested local time range. Results are collected per timeline and
 * handed to the callback together. The first failure abandons the load and reports every requested
 * timeline with a null result plus the exception. The callback runs on the worker thread, once per
 * BeginLoad, and an empty input completes with an empty dictionary.
 */
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Helpers;
using System.Diagnostics.CodeAnalysis;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;

namespace ClientPlugins.Timelines.ExchangeCalendar;
#pragma warning disable CA1416

[SuppressMessage("Interoperability", "CA1416:This call site is reachable on all platforms.",
    Justification = "Plugin known to only execute on Windows")]
public class ExchangeCalendarDayViewLoader : IDayViewLoader
{
    private readonly ITimelineEntityFactory _timelineEntityFactory;
    private readonly Office365Credentials _credentials;
    private readonly Office365CalendarService _office365CalendarService;
    private readonly IPE _iIpe;
    private readonly GlobalAppSettings _globalAppSettings;

    public ExchangeCalendarDayViewLoader(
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

    public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime,
        Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
    {
        // BeginLoad returns at once; all fetching and the callback happen on the queued work item.
        ThreadHelper.QueueUserWorkItem(() =>
        {
            // Copied once so the loop and the error result use the same set of timelines.
            var timelines = timelinesWithTimestamps.Keys.ToArray();
            var results = new Dictionary<Timeline, DayViewLoadResult>();
            foreach (var timeline in timelines)
            {
                try
                {
                    Func<Finkit.ManicTime.Plugins.Groups.Group> getNewGroup = () => _timelineEntityFactory.Create<Finkit.ManicTime.Plugins.Groups.Group>(timeline);
                    Func<Activity> getNewActivity = () => _timelineEntityFactory.Create<Activity>(timeline);

                    // A saved token is taken into the shared credentials, so a timeline whose token
                    // is still valid loads without a sign-in.
                    var exchangeTimeline = (ExchangeCalendarTimeline)timeline;
                    if (exchangeTimeline.AccessToken != null)
                        _credentials.SetGlobalCredentialsFromTimelineOptions(exchangeTimeline);

                    // Unlike the activity fetcher, this asks for the full range in one call,
                    // passing the day start shift read from a current settings snapshot.
                    var activities = ExchangeCalendarImporter.GetEvents(exchangeTimeline, getNewGroup, getNewActivity,
                        fromLocalTime, toLocalTime, _office365CalendarService, _iIpe.Decrypt,
                        _globalAppSettings.GetSnapshot().GetDayStartShift());

                    // Materialising here means any error raised while the sequence is produced is
                    // caught by the catch below rather than escaping later.
                    var visibleActivities = activities.ToArray();

                    // Keys of the input dictionary are unique, so Add never meets a duplicate.
                    results.Add(timeline, new DayViewLoadResult(visibleActivities, [], null));
                }
                catch (Exception exception)
                {
                    // Results already collected for earlier timelines are discarded; each
                    // requested timeline, including those not yet tried, maps to null.
                    onLoadComplete(timelines.ToDictionary(timeline => timeline, timeline => (DayViewLoadResult)null), exception);
                    return;
                }
            }
            
            // Complete with no error.
            onLoadComplete(results, null);
        });
    }
}
#pragma warning restore CA1416
