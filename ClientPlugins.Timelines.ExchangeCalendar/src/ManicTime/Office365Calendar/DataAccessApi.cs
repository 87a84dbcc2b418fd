using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using ManicTime.Office365Calendar.Models;

namespace ManicTime.Office365Calendar
{
    /// <summary>
    /// Reads the signed-in account's calendars, their items and its time zone from the Graph REST
    /// API with the given bearer token. The API address is taken from the environment variable
    /// named by <see cref="BaseAddressVariable"/> when it is set.
    /// </summary>
    public class DataAccessApi
    {
        public const string BaseAddressVariable = "GRAPH_BASE_ADDRESS";
        private const string DefaultBaseAddress = "https://graph.microsoft.com/v1.0/";

        private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

        private readonly HttpClient httpClient = new()
        {
            BaseAddress = new Uri(Environment.GetEnvironmentVariable(BaseAddressVariable) ?? DefaultBaseAddress)
        };

        public async Task<Office365CalendarData[]> GetCalendars(string accessToken)
        {
            var calendars = await GetPages<Office365CalendarData>(accessToken, "me/calendars").ToArrayAsync().ConfigureAwait(false);
            // The API sends an empty colour for a calendar that has none of its own.
            foreach (var calendar in calendars.Where(c => c.Color == ""))
                calendar.Color = null;
            return calendars;
        }

        /// <summary>
        /// The items of one calendar that overlap the range, recurring ones expanded to their
        /// occurrences; times come in UTC.
        /// </summary>
        public IAsyncEnumerable<CalendarItem> GetCalendarItemsForCalendar(string accessToken, string calendarId, DateTime from, DateTime to)
        {
            return GetPages<CalendarItem>(accessToken, FormattableString.Invariant(
                $"me/calendars/{Uri.EscapeDataString(calendarId)}/calendarView?startDateTime={from:yyyy-MM-ddTHH:mm:ss}&endDateTime={to:yyyy-MM-ddTHH:mm:ss}"));
        }

        public Task<Office365TimeZone> GetCalendarTimeZoneSetting(string accessToken)
        {
            return Get<Office365TimeZone>(accessToken, "me/mailboxSettings/timeZone");
        }

        /// <summary>
        /// Follows the next-page links until the last page.
        /// </summary>
        private async IAsyncEnumerable<T> GetPages<T>(string accessToken, string address)
        {
            while (address != null)
            {
                var page = await Get<Page<T>>(accessToken, address).ConfigureAwait(false);
                foreach (var item in page.Value)
                    yield return item;
                address = page.NextLink;
            }
        }

        private async Task<T> Get<T>(string accessToken, string address)
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, address);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            using var response = await httpClient.SendAsync(request).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadFromJsonAsync<T>(JsonOptions).ConfigureAwait(false);
        }

        private class Page<T>
        {
            public T[] Value { get; set; }

            [JsonPropertyName("@odata.nextLink")]
            public string NextLink { get; set; }
        }
    }
}
