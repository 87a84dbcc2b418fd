/*
 * Converts Google Calendar events in a time range into activities, with one group per calendar.
 * The service call runs synchronously, then each calendar becomes a group carrying its color,
 * title and id. That calendar's events are filtered and mapped to activities attached to the
 * group. Timed events are clipped to the requested range, while all-day events span all of it.
 */
using System.Drawing;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Reporting.ActivityReport;

// ReSharper disable once CheckNamespace
namespace ClientPlugins.Timelines.GoogleCalendar;

public class GoogleCalendarImporter(GoogleCalendarService googleCalendarService, GlobalAppSettings globalAppSettings)
{
    public Activity[] GetEvents(string timelineKey, Func<Group> createGroup, Func<Activity> createActivity,
        string[] calendarIds, DateTime from, DateTime to)
    {
        // Blocking on .Result makes the method synchronous, so the caller waits until every
        // calendar has been fetched.
        return googleCalendarService.GetCalendarEvents(timelineKey, from, to, calendarIds).Result
            .SelectMany(calendar =>
            {
                Group group = createGroup();

                group.Color = calendar.Color;
                group.DisplayKey = group.DisplayName = calendar.Title;
                group.SourceId = calendar.Id;

                // The day start shift is read from a settings snapshot for each calendar and then
                // used to shift both range ends in the filter below.
                Finkit.ManicTime.Shared.Time.DayStartShift dayStartShift = globalAppSettings
                    .GetSnapshot()
                    .GetDayStartShift();

                // All-day events always pass. A timed event passes only if its converted start is
                // no later than the shifted start of from and its converted end is no earlier than
                // the shifted start of to.
                return calendar.CalendarEvents
                    .Where(calendarEvent => calendarEvent.IsAllDay
                                            || !(calendarEvent.StartTime.DateTime.FromUnshiftedDateTime() >
                                                 from.AsStartDate(dayStartShift)) && !(
                                                calendarEvent.EndTime.DateTime.FromUnshiftedDateTime() <
                                                to.AsStartDate(dayStartShift)))
                    .Select(calendarEvent =>
                    {
                        Activity activity = createActivity();

                        // The id joins the group id and the event id with an underscore, so it is
                        // built from both the calendar group and the event.
                        activity.SourceId = $"{group.GroupId}_{calendarEvent.Id}";

                        // For example, summary "Standup" with location "Room 4" gives "Standup
                        // (Room 4)". An empty or null location adds nothing.
                        activity.DisplayName = calendarEvent.Summary + (string.IsNullOrEmpty(calendarEvent.Location)
                            ? ""
                            : $" ({calendarEvent.Location})");
                        activity.TooltipDescription = activity.DisplayName.GetPluginTooltipDescription(calendarEvent.Description);
                        activity.DetailsDescription = activity.DisplayName.GetPluginDetailsDescription(calendarEvent.Description);
                        activity.Group = group;

                        if (!calendarEvent.IsAllDay)
                        {
                            // Clamps the event to the range. With from 09:00 and an event running
                            // 08:00 to 10:00, the start becomes 09:00.
                            activity.StartTime = from > calendarEvent.StartTime.DateTime
                                ? from
                                : calendarEvent.StartTime.DateTime;
                            activity.EndTime = to < calendarEvent.EndTime.DateTime
                                ? to
                                : calendarEvent.EndTime.DateTime;
                        }
                        else
                        {
                            // All-day events cover the whole requested range and are marked
                            // inactive.
                            activity.StartTime = from;
                            activity.IsActive = false;
                            activity.EndTime = to;
                        }

                        return activity;
                    });
            }).ToArray();
    }
}
