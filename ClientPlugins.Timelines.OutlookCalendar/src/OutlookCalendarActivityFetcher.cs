/*
 * Lists activities for an Outlook calendar timeline one day at a time, newest day first. For each
 * day in the range it builds that day's window from the global day start shift. It then asks
 * OutlookCalendarImporter for the events in that window, passing factories that create groups and
 * activities tied to the timeline. Each day's events are yielded latest end time first.
 * OutlookCalendarFolder holds a folder's name, id and checked flag.
 */
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Shared.ManicTimeGrammar;
using Finkit.ManicTime.Shared.Time;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarActivityFetcher : IActivityFetcher
    {
        private readonly Finkit.ManicTime.Plugins.ITimelineEntityFactory timelineEntityFactory;
        private readonly Finkit.ManicTime.Shared.AppSettings.GlobalAppSettings globalAppSettings;

        public OutlookCalendarActivityFetcher(Finkit.ManicTime.Plugins.ITimelineEntityFactory timelineEntityFactory, Finkit.ManicTime.Shared.AppSettings.GlobalAppSettings globalAppSettings)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.globalAppSettings = globalAppSettings;
        }

        /// <summary>
        /// As an iterator, nothing here runs until the result is first enumerated, including the
        /// cast and the settings read; a timeline that is not an OutlookCalendarTimeline then
        /// throws InvalidCastException.
        /// </summary>
        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, DefaultNodeBehavior defaultNodeBehavior)
        {
            var outlookCalendarTimeline = (OutlookCalendarTimeline) timeline;
            var dayStartShift = globalAppSettings.GetSnapshot(null, false).GetDayStartShift();
            // Counts down so output runs newest day first: startDate 3 and endDate 5 query days 5,
            // 4 and 3, and a startDate above endDate yields nothing.
            for (int date = endDate; date >= startDate; date--)
            {
                foreach (var activity in OutlookCalendarImporter.GetEvents(outlookCalendarTimeline.OutlookCalendars,
                             outlookCalendarTimeline.UseCategories,
                             () => timelineEntityFactory.Create<Finkit.ManicTime.Plugins.Groups.Group>(outlookCalendarTimeline),
                             () => timelineEntityFactory.Create<Finkit.ManicTime.Plugins.Activities.Activity>(outlookCalendarTimeline),
                             date.AsStartDateTime((TimeSpan)dayStartShift),
                             date.AsEndDateTime((TimeSpan)dayStartShift),
                             (TimeSpan)dayStartShift)
                         .OrderByDescending(a => a.EndTime))
                {
                    yield return activity;
                }
            }
        }
    }
    public class OutlookCalendarFolder
    {
        public string Name { get; set; }
        public string Id { get; set; }
        /// <summary>Whether the add / edit wizard has the folder ticked.</summary>
        public bool IsChecked { get; set; }
    }
}
