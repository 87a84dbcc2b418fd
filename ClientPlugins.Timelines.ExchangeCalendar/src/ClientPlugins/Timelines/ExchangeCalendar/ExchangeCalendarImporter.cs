/*
 * Turns Exchange or Office 365 calendar items into Activity objects for one date range. GetEvents
 * chooses the source: a username and password in the timeline properties take the legacy Exchange
 * service, otherwise an access token takes the Office 365 service, and a timeline with neither
 * throws. Each path asks for one extra day on both sides of the range and passes the items to its
 * own GetActivities overload. Each overload groups the items, drops all-day items that do not
 * start at the shifted range start, and sets activity times within the range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Exchange365WS;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Reporting.ActivityReport;
using Finkit.ManicTime.Shared.TimeProviders;
using ManicTime.Office365Calendar;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public static class ExchangeCalendarImporter
    {
        /// <summary>
        /// The credential check runs first, so a timeline with both a password and an access token
        /// uses the legacy path. Both stored properties are cast to string, and the password is
        /// decrypted through the passed delegate before the call.
        /// </summary>
        public static Activity[] GetEvents(
            ExchangeCalendarTimeline timeline, 
            Func<Group> getNewGroup,
            Func<Activity> getNewActivity,
            DateTime from,
            DateTime to,
            Office365CalendarService office365CalendarService,
            Func<string, string> decryptPassword,
            TimeSpan dayStartShift)
        {
            if (timeline.Properties.TryGetValue(TimelineDataPropertyNames.Password, out var passwordObj) &&
                timeline.Properties.TryGetValue(TimelineDataPropertyNames.Username, out var username))
            {
                // The widened window is narrowed again by the all-day filter and the time handling
                // in the legacy GetActivities overload.
                var exchangeItems = LegacyApi.ExchangeCalendarService.GetCalendarItems((string)username, decryptPassword((string)passwordObj), from.AddDays(-1), to.AddDays(1));
                return GetActivities(getNewActivity, getNewGroup, exchangeItems.ToArray(), from, to, dayStartShift);
            }

            if (timeline.AccessToken is not null)
            {
                // Both the calendar items and the mailbox timezone are waited on synchronously
                // before any activity is built.
                var calendarWithItems = office365CalendarService.GetSelectedCalendarsWithItems(from.AddDays(-1), to.AddDays(1), timeline).ToArrayAsync().Result;
                var timezone = office365CalendarService.GetTimezoneSetting(timeline).Result;

                return GetActivities(
                    getNewActivity,
                    getNewGroup,
                    calendarWithItems,
                    from,
                    to,
                    dayStartShift,
                    timezone,
                    timeline.SelectedCalendars.IsNullOrEmpty());
            }
            
            throw new Exception("Neither passwordObj nor AccessToken existed for Exchange source.");
        }

        /// <summary>
        /// Office 365 overload: the timezone id must name a system timezone, or
        /// FindSystemTimeZoneById throws before any item is read.
        /// </summary>
        static Activity[] GetActivities(
            Func<Activity> getNewActivity,
            Func<Group> getNewGroup,
            ManicTime.Office365Calendar.Models.CalendarWithItems[] calendarWithItems, 
            DateTime from,
            DateTime to,
            TimeSpan dayStartShift,
            ManicTime.Office365Calendar.Models.Office365TimeZone timezone,
            bool onlyCalendarView)
        {
            var activities = new List<Activity>();

            var timezoneInfo = TimeZoneInfo.FindSystemTimeZoneById(timezone.TimeZone);

            var i = 0;
            while (i < calendarWithItems.Length)
            {
                var calendar = calendarWithItems[i];
                // A new group is built for each calendar, so in the fixed mode several groups
                // share the "Calendar" SourceId.
                var group = onlyCalendarView
                    ? getNewGroup().Construct()
                    : getNewGroup().WithCustomCalendarName(calendar.CalendarData.Name, calendar.CalendarData.Color);

                var items = calendar.Items;

                var j = 0;
                while (j < items.Length)
                {
                    var item = items[j];
                    
                    //date ranges are inclusive of start date so the end date of one day matches the start of the next, getting duplicate appointments
                    if (item.IsAllDay && from.GetShiftedTime(dayStartShift) != item.Start.DateTime)
                    {
                        j++;
                        continue;
                    }

                    // The times are computed in the mailbox timezone against the shifted range.
                    // The result is only used for timed items.
                    var times = ManicTime.Office365Calendar.CalendarItemService.GetTimes(
                        item, 
                        timezoneInfo,
                        from.GetShiftedTime(dayStartShift),
                        to.GetShiftedTime(dayStartShift));
                         

                    //gets dates in user's preferred timezone, which might be different to the timezone the event was created in
                    if (!item.IsAllDay)
                    {
                        // A null result means the timed item gets no times for this range, so it
                        // is skipped.
                        if (times == null)
                        {
                            j++;
                            continue;
                        }
                    }

                    var activity = getNewActivity();

                    activity.SourceId = item.Id;

                    // Subject, then location in brackets, then categories. For example, "Standup"
                    // in "Room 4" with categories Blue and Work becomes "Standup (Room 4) - Blue,
                    // Work."
                    activity.DisplayName = item.Subject + 
                        (string.IsNullOrEmpty(item.Location?.DisplayName) ? "" : $" ({item.Location.DisplayName})") + 
                        (item.Categories != null && item.Categories.Count > 0 ? " - " + string.Join(", ", item.Categories) + "." : "");

                    activity.Group = group;

                    // The details and tooltip get the plain subject as their description, without
                    // location or categories.
                    string description = item.Subject;

                    activity.DetailsDescription =
                        activity.DisplayName.GetPluginDetailsDescription(description);

                    activity.TooltipDescription =
                        activity.DisplayName.GetPluginTooltipDescription(description);

                    if (item.IsAllDay)
                    {
                        // An all-day item covers the whole unshifted requested range and is marked
                        // inactive.
                        activity.StartTime = from;
                        activity.IsActive = false;

                        activity.EndTime = to;
                    }
                    else
                    {
                        activity.StartTime = times.StartTime;
                        activity.EndTime = times.EndTime;
                    }

                    activities.Add(activity);

                    j++;
                }

                i++;
            }

            return activities.ToArray();
        }

        /// <summary>
        /// Fixed group for calendar-view mode. It has the same default color as the other two
        /// builders, and its display key is copied from its name.
        /// </summary>
        static Group Construct(this Group group)
        {
            group.DisplayName = "Calendar";
            group.DisplayKey = group.DisplayName;
            group.Color = ColorHelper.RgbValuesToColor(255, 112, 166);
            group.SourceId = "Calendar";
            return group;
        }

        /// <summary>
        /// The calendar name serves as both display name and SourceId, so two calendars with the
        /// same name share a SourceId. A null color falls back to the default color.
        /// </summary>
        static Group WithCustomCalendarName(this Group group, string name, string color)
        {
            group.DisplayName = name;
            group.DisplayKey = group.DisplayName;
            group.Color = color != null
                ? ColorHelper.ToRgb(color)
                : ColorHelper.RgbValuesToColor(255, 112, 166);
            group.SourceId = name;
            return group;
        }

        /// <summary>
        /// Legacy overload: all items share one "Outlook" group, and item times are converted with
        /// ToClockLocalTime before being compared or clipped.
        /// </summary>
        static Activity[] GetActivities(
            Func<Activity> getNewActivity,
            Func<Group> getNewGroup,
            CalendarItemType[] items,
            DateTime from,
            DateTime to,
            TimeSpan dayStartShift)
        {
            var activities = new List<Activity>();
            var group = getNewGroup();

            group.Color = ColorHelper.RgbValuesToColor(255, 112, 166);

            group.DisplayName = "Outlook";
            // As in the other builders, the display key is copied from the name just set.
            group.DisplayKey = group.DisplayName;
            group.SourceId = "Outlook";
            
            var i = 0;
            while (i < items.Length)
            {
                CalendarItemType item = items[i];
                // This is the same all-day filter as the Office 365 path. The item's start, in
                // local clock time, must exactly equal the shifted range start.
                if (item.IsAllDayEvent)
                {
                    //date ranges are inclusive of start date so the end date of one day matches the start of the next, getting duplicate appointments
                    if (from.GetShiftedTime(dayStartShift) != item.Start.ToClockLocalTime())
                    {
                        i++;
                        continue;
                    }
                }

                var activity = getNewActivity();

                // The Exchange item id becomes the activity's SourceId.
                activity.SourceId = item.ItemId.Id;

                activity.DisplayName = item.Subject + 
                    (string.IsNullOrEmpty(item.Location)
                        ? ""
                        : $" ({item.Location})") + (item.Categories != null && item.Categories.Length > 0
                        ? $" - {string.Join(", ", item.Categories)}."
                        : "");

                activity.Group = group;

                string description = item.Subject;
                
                activity.DetailsDescription =
                    activity.DisplayName.GetPluginDetailsDescription(description);

                activity.TooltipDescription =
                    activity.DisplayName.GetPluginTooltipDescription(description);

                if (item.IsAllDayEvent)
                {
                    activity.StartTime = from;
                    activity.IsActive = false;

                    activity.EndTime = to;
                }
                else
                {
                    // Timed items are clipped to the range. For example, an item from 08:00 to
                    // 10:00 with the range starting at 09:00 gets start 09:00 and end 10:00.
                    activity.StartTime = from > item.Start.ToClockLocalTime()
                        ? from
                        : item.Start.ToClockLocalTime();

                    activity.EndTime = to < item.End.ToClockLocalTime()
                        ? to
                        : item.End.ToClockLocalTime();
                }

                activities.Add(activity);

                i++;
            }

            return activities.ToArray();
        }
    }
}
