/*
 * Loads Google Calendar events for day-view timelines on a background work item and reports each
 * timeline's result separately through the supplied callback. For each timeline, it casts the
 * timeline to GoogleCalendarTimeline and asks GoogleCalendarImporter for events in the requested
 * local time range. It passes factories that create groups and activities bound to that timeline.
 * A failure on one timeline reports a null result with its exception and the loop moves on to the
 * next timeline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Helpers;

#nullable enable
#pragma warning disable

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarDayViewLoader : IDayViewLoader
    {
        private readonly ITimelineEntityFactory _timelineEntityFactory;

        private readonly GoogleCalendarImporter _googleCalendarImporter;

        public GoogleCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, GoogleCalendarImporter googleCalendarImporter)
        {
            _timelineEntityFactory = timelineEntityFactory;
            _googleCalendarImporter = googleCalendarImporter;
        }

        public void BeginLoad(
           
            Dictionary<Timeline, object> timelinesWithTimestamps, 
            DateTime fromLocalTime, 
            DateTime toLocalTime, 
            Action<Dictionary<Timeline, DayViewLoadResult>, Exception?> onLoadComplete)
        {
            // The callback runs on the worker thread, and BeginLoad returns before any result is
            // delivered.
            ThreadHelper.QueueUserWorkItem(() =>
            {
                try
                {
                    foreach (var timeline in timelinesWithTimestamps.Keys)
                    {
                        try
                        {
                            // A one-entry dictionary per timeline means the callback fires once
                            // per timeline; the timestamp values of the input dictionary are never
                            // read.
                            onLoadComplete(new[] { timeline }.ToDictionary(
                                a => a,
                                a =>
                                {
                                    var googleCalendarTimeline = (GoogleCalendarTimeline)a;

                                    // Only the imported events vary; the folder list is always
                                    // empty and the third argument is null.
                                    return new DayViewLoadResult(_googleCalendarImporter.GetEvents(
                                            googleCalendarTimeline.TimelineKey,
                                            () => _timelineEntityFactory.Create<Group>(timeline),
                                            () => _timelineEntityFactory.Create<Activity>(timeline),
                                            googleCalendarTimeline.CalendarsToShow,
                                            fromLocalTime,
                                            toLocalTime),
                                        new Folder[] { },
                                        null);
                                }),
                                null);

                        }
                        catch (Exception ex)
                        {
                            // A failed cast or an importer exception lands here, so the caller
                            // still gets an entry for that timeline.
                            onLoadComplete(new[] { timeline }.ToDictionary(
                                a => a,
                                a => (DayViewLoadResult)null),
                                ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Reached if enumeration or an error callback throws; every timeline is
                    // reported null, even ones already delivered.
                    onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(
                            a => a,
                            a => (DayViewLoadResult)null),
                        ex);
                }
            });
        }
    }
}
