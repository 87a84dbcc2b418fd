/*
 * Loads Outlook calendar events for the day view on a worker thread. BeginLoad returns at once.
 * The queued work fetches each timeline's events for the whole requested range through
 * OutlookCalendarImporter and reports them through onLoadComplete, one timeline per call. The
 * callback can therefore run several times, and it does not run on the caller's thread.
 */
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarDayViewLoader : IDayViewLoader
    {
        private readonly Finkit.ManicTime.Plugins.ITimelineEntityFactory timelineEntityFactory;
        private readonly Finkit.ManicTime.Shared.AppSettings.GlobalAppSettings globalAppSettings;

        public OutlookCalendarDayViewLoader(Finkit.ManicTime.Plugins.ITimelineEntityFactory timelineEntityFactory, Finkit.ManicTime.Shared.AppSettings.GlobalAppSettings globalAppSettings)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.globalAppSettings = globalAppSettings;
        }

        public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            ThreadHelper.QueueUserWorkItem(() =>
            {
                try
                {
                    foreach (var timeline in timelinesWithTimestamps.Keys)
                    {
                        // A failure is logged and reported as a null result with its exception,
                        // and the loop goes on to the next timeline. If onLoadComplete itself
                        // throws in the success call, that exception also lands here, so the
                        // callback is then called a second time for the same timeline.
                        try
                        {
                            var outlookCalendarTimeline = (OutlookCalendarTimeline) timeline;
                            // The day start shift is read fresh for each timeline, and the result
                            // carries an empty folder list.
                            onLoadComplete(new[] { timeline }.ToDictionary(a => a, a =>
                                new DayViewLoadResult(OutlookCalendarImporter.GetEvents(
                                        outlookCalendarTimeline.OutlookCalendars,
                                        outlookCalendarTimeline.UseCategories,
                                        () => timelineEntityFactory.Create<Finkit.ManicTime.Plugins.Groups.Group>(outlookCalendarTimeline),
                                        () => timelineEntityFactory.Create<Finkit.ManicTime.Plugins.Activities.Activity>(outlookCalendarTimeline),
                                        fromLocalTime,
                                        toLocalTime,
                                        (TimeSpan)globalAppSettings.GetSnapshot(null, false).GetDayStartShift()), Array.Empty<Finkit.ManicTime.Plugins.Folders.Folder>(), null)), null);
                        }
                        catch (Exception e)
                        {
                            ApplicationLog.WriteError(e);
                            onLoadComplete(new[] { timeline }.ToDictionary(a => a, a => (DayViewLoadResult) null), e);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Reached only when something outside the per-timeline block fails. Every
                    // timeline is then reported with a null result, including any already
                    // reported.
                    ApplicationLog.WriteError(e);
                    onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(a => a, a => (DayViewLoadResult) null), e);
                }
            });
        }
    }
}
