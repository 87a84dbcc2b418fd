using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.ManicTimeGrammar;
using Finkit.ManicTime.Shared.Time;
using ManicTime.GoogleCalendar;

#nullable enable
#pragma warning disable

namespace ClientPlugins.Timelines.GoogleCalendar
{
    /// <summary>
    /// Pages through a timeline's Google Calendar events one day at a time.
    /// </summary>
    public class GoogleCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory _timelineEntityFactory;

        private readonly GoogleCalendarImporter _googleCalendarImporter;

        private readonly GlobalAppSettings _globalAppSettings;

        public GoogleCalendarActivityFetcher(
            ITimelineEntityFactory timelineEntityFactory,
            GoogleCalendarImporter googleCalendarImporter,
            GlobalAppSettings globalAppSettings)
        {
            _timelineEntityFactory = timelineEntityFactory;
            _googleCalendarImporter = googleCalendarImporter;
            _globalAppSettings = globalAppSettings;
        }

        /// <summary>
        /// This is a lazy iterator. The day-start shift is read and each day's events are fetched
        /// only as the caller enumerates.
        /// </summary>
        public IEnumerable<Activity> Enumerate(
            Timeline timeline,
            int startDate,
            int endDate,
            string query,
            DefaultNodeBehavior defaultNodeBehavior)
        {
            // The shift is read once per enumeration, so every day in the range uses the same day
            // boundaries.
            var dayStartShift = _globalAppSettings.GetSnapshot().GetDayStartShift();

            // Walks the days from endDate back to startDate, so the newest day comes first.
            // Nothing is yielded when startDate is greater than endDate.
            for (var date = endDate; date >= startDate; date--)
            {
                var googleCalendarEvents = _googleCalendarImporter.GetEvents(
                    ((GoogleCalendarTimeline) timeline).TimelineKey,
                    () => _timelineEntityFactory.Create<Group>(timeline),
                    () => _timelineEntityFactory.Create<Activity>(timeline),
                    ((GoogleCalendarTimeline) timeline).CalendarsToShow,
                    date.AsStartDateTime(dayStartShift),
                    date.AsEndDateTime(dayStartShift));

                // Within a day, activities are ordered by end time, latest first, to match the day
                // order.
                foreach (var googleCalendarEvent in googleCalendarEvents.OrderByDescending(a=>a.EndTime))
                {
                    yield return googleCalendarEvent;
                }
            }
        }
    }
}
