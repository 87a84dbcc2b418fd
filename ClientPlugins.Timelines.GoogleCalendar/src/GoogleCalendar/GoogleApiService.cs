using System.Globalization;
using Finkit.ManicTime.Shared.Helpers;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;

namespace ManicTime.GoogleCalendar;

/// <summary>
/// The calendar API calls of the part: each call is one request of the given service, sent with its credential.
/// </summary>
public static class GoogleApiService
{
    /// <summary>
    /// One group per calendar id, in the given order, titled and coloured by the calendar's list entry; its
    /// events are those overlapping from-to, recurring ones expanded into single occurrences.
    /// </summary>
    public static async Task<CalendarEventGroup[]> GetCalendarEventsAsync(CalendarService service, DateTime from, DateTime to,
        string[] calendarIds, IDictionary<string, ColorDefinition> calendarColors)
    {
        var groups = new List<CalendarEventGroup>();
        foreach (var calendarId in calendarIds)
        {
            var calendar = await service.CalendarList.Get(calendarId).ExecuteAsync().ConfigureAwait(false);

            var request = service.Events.List(calendarId);
            request.TimeMinDateTimeOffset = from;
            request.TimeMaxDateTimeOffset = to;
            request.SingleEvents = true;
            var events = await request.ExecuteAsync().ConfigureAwait(false);

            groups.Add(new CalendarEventGroup
            {
                Id = calendarId,
                Title = calendar.Summary,
                Color = ColorHelper.ToArgb(calendarColors[calendar.ColorId].Background),
                CalendarEvents = (events.Items ?? []).Select(item => new CalendarEvent
                {
                    Id = item.Id,
                    Summary = item.Summary,
                    Location = item.Location,
                    Description = item.Description,
                    IsAllDay = item.Start.Date != null,
                    StartTime = GetTime(item.Start),
                    EndTime = GetTime(item.End)
                }).ToArray()
            });
        }

        return groups.ToArray();
    }

    public static Task<CalendarList> GetCalendarListAsync(CalendarService service) =>
        service.CalendarList.List().ExecuteAsync();

    /// <summary>The calendar colours by colour id.</summary>
    public static async Task<IDictionary<string, ColorDefinition>> GetColorsAsync(CalendarService service) =>
        (await service.Colors.Get().ExecuteAsync().ConfigureAwait(false)).Calendar;

    /// <summary>An all-day date (yyyy-MM-dd) is taken as local midnight; a timed one in local time.</summary>
    private static DateTimeOffset GetTime(EventDateTime time) => time.Date != null
        ? new DateTimeOffset(DateTime.ParseExact(time.Date, "yyyy-MM-dd", CultureInfo.InvariantCulture))
        : time.DateTimeDateTimeOffset.Value.ToLocalTime();
}
