/*
 * Reads Office 365 calendars, their items in a date range and the calendar time zone through the
 * data access API, using the access token held in the shared credentials. The public methods that
 * take a timeline start with UpdateTokenIfNecessary. It re-authenticates or refreshes silently
 * when the token is close to expiry, and when a timeline is passed it copies the new token state
 * onto that timeline and saves it. GetSelectedCalendarsWithItems then keeps the timeline's
 * selected calendars, or the default calendars, and streams each one with its items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Client.Main.Logic;
using Finkit.ManicTime.Client.Timelines.Messaging;
using Finkit.ManicTime.Shared.Helpers;
using ManicTime.Office365Calendar;
using ManicTime.Office365Calendar.Models;

namespace  ClientPlugins.Timelines.ExchangeCalendar
{
    public class Office365CalendarService
    {
        private readonly Office365Authentication authentication;
        /// <summary>
        /// Its access token, expiry and token cache are read for every request and for the expiry
        /// check.
        /// </summary>
        private readonly Office365Credentials globCredentials;
        private readonly TimelinesMessageClient timelinesMessageClient;
        private readonly DataAccessApi dataAccessApi;

        public Office365CalendarService(
            Office365Credentials globCredentials,
            Office365Authentication authentication,
            TimelinesMessageClient timelinesMessageClient,
            DataAccessApi dataAccessApi)
        {
            this.globCredentials = globCredentials;
            this.authentication = authentication;
            this.timelinesMessageClient = timelinesMessageClient;
            this.dataAccessApi = dataAccessApi;
        }

        public async IAsyncEnumerable<CalendarWithItems> GetSelectedCalendarsWithItems(DateTime from, DateTime to, ExchangeCalendarTimeline? timeline = null)
        {
            await UpdateTokenIfNecessary(timeline).ConfigureAwait(false);

            var calendars = await dataAccessApi.GetCalendars(globCredentials.AccessToken).ConfigureAwait(false);

            var selectedCalendarIds = timeline?.SelectedCalendars;

            // With no timeline or an empty selection, only calendars flagged IsDefault are kept. A
            // selected id that is not among the fetched calendars is skipped.
            var filteredCalendars = !selectedCalendarIds.IsNullOrEmpty()
                ? calendars.Where(calendar => selectedCalendarIds!.Contains(calendar.Id)).ToList()
                : calendars.Where(calendar => calendar.IsDefault).ToList();

            foreach (var calendar in filteredCalendars)
            {
                // All items of a calendar are gathered into an array before the calendar is
                // yielded, so a consumer receives each calendar only with its complete item list.
                yield return new CalendarWithItems(
                    calendar,
                    await GetCalendarItems(calendar.Id, from, to).ToArrayAsync()
                );
            }

            // Passes the API's items through unchanged, reading the shared access token when the
            // enumeration starts.
            async IAsyncEnumerable<CalendarItem> GetCalendarItems(string calendarId, DateTime fromDate, DateTime toDate)
            {
                await foreach (var item in dataAccessApi.GetCalendarItemsForCalendar(
                                   globCredentials.AccessToken, calendarId, fromDate, toDate).ConfigureAwait(false))
                {
                    yield return item;
                }
            }
        }

        public async Task<Office365CalendarData[]> GetCalendars(ExchangeCalendarTimeline? timeline = null)
        {
            await UpdateTokenIfNecessary(timeline).ConfigureAwait(false);

            return await dataAccessApi.GetCalendars(globCredentials.AccessToken).ConfigureAwait(false);
        }

        public async Task<Office365CalendarViewModelItem[]> GetCalendarViewModelItems()
        {
            var calendars = await GetCalendars().ConfigureAwait(false);

            // Every entry starts unchecked. A calendar with a null or empty color gets the default
            // Office 365 calendar color.
            return calendars.Select(
                calendar => new Office365CalendarViewModelItem
                {
                    Id = calendar.Id
                    , Name = calendar.Name
                    , IsChecked = false
                    , CalendarColor = ClientColorHelper.FromArgb(
                        calendar.Color.IsNullOrEmpty()
                            ? Office365DefaultCalendarColor.Get()
                            : calendar.Color.ToArgb())
                }
            ).ToArray();
        }

        public async Task<Office365TimeZone> GetTimezoneSetting(ExchangeCalendarTimeline? timeline = null)
        {
            await UpdateTokenIfNecessary(timeline).ConfigureAwait(false);

            return await dataAccessApi.GetCalendarTimeZoneSetting(globCredentials.AccessToken).ConfigureAwait(false);
        }

        private async Task UpdateTokenIfNecessary(ExchangeCalendarTimeline? timeline,
            CancellationToken cancelToken = default)
        {
            // The token counts as expired five minutes early. For example, if ValidUntil is 12:03
            // UTC and it is now 12:00 UTC, then 12:03 is earlier than 12:05, so a refresh happens.
            if (globCredentials.ValidUntil < DateTime.UtcNow.Add(TimeSpan.FromMinutes(5)))
            {
                // Without a serialized token cache, full authentication runs. Otherwise a silent
                // refresh is attempted.
                if (globCredentials.SerializedTokenCache is null)
                {
                    await authentication
                        .AuthenticateAsync(cancelToken)
                        .ConfigureAwait(false);
                }
                else
                {
                    await authentication.RefreshTokenSilentlyAsync(false, cancelToken).ConfigureAwait(false);
                }

                // The timeline is written only when a refresh actually took place, so unchanged
                // tokens cause no save.
                if (timeline is not null)
                {
                    UpdateTimelineAboutToken(timeline);
                }
            }
        }

        private void UpdateTimelineAboutToken(ExchangeCalendarTimeline timeline)
        {
            timeline.AccessToken = globCredentials.AccessToken;
            timeline.ValidUntilUtc =
                Finkit.ManicTime.Shared.Helpers.SharedDateTimeHelper.FormatIso8601(globCredentials.ValidUntil);
            // Each element of the token cache is cast to int to match the timeline's storage type.
            timeline.SerializedTokenCache = globCredentials.SerializedTokenCache.Select(x => (int) x).ToArray();
            timeline.SerializedTokenCacheFormat = globCredentials.SerializedTokenCacheFormat;
            // Blocks on the save and keeps the returned timestamp on the timeline object.
            timeline.Timestamp = timelinesMessageClient.SaveTimeline(timeline, CancellationToken.None).Result.Timestamp;
        }
    }
}
