/*
 * Connects a timeline to a Google account with read-only calendar access and fetches its calendar
 * list and events. Each public fetch first authorizes through the Google OAuth broker, using the
 * timeline key as the user id so tokens are kept per timeline in a file store, and then builds a
 * fresh CalendarService. Event fetches load the color table once and reuse it on later calls.
 * Calendar list entries become list items with WPF brushes built from their background color.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using ManicTime.GoogleCalendar;
using System.Windows.Media;
using ColorHelper = Finkit.ManicTime.Shared.Helpers.ColorHelper;

namespace ClientPlugins.Timelines.GoogleCalendar;

public class GoogleCalendarService
{
    /// <summary>The registered timeline type, which is also the timeline's source type.</summary>
    public const string TimelineSourceTypeName = GoogleCalendarPlugin.TimelineTypeName;
    public const string TimelinePath = "GoogleCalendar";

    /// <summary>
    /// Token store rooted at keyPath; passing true makes keyPath a full path rather than a folder
    /// name under the user's application data directory.
    /// </summary>
    private readonly FileDataStore dataStore;
    private readonly string clientSecret;
    private readonly string clientId;

    /// <summary>
    /// Filled lazily on the first event fetch and reloaded on each fetch while it is null; a caller
    /// may set it beforehand to skip that request.
    /// </summary>
    public IDictionary<string, ColorDefinition> CalendarColors { get; set; }

    public GoogleCalendarService(string keyPath)
    {
        clientSecret = GoogleCalendarPluginServiceConfigurator.Base64Decode(Keys.CLIENT_SECRET);
        clientId = GoogleCalendarPluginServiceConfigurator.Base64Decode(Keys.CLIENT_ID);

        dataStore = new FileDataStore(keyPath, true);
    }


    public async Task<UserCredential> GetCredentialsAsync(string timelineKey,CancellationToken cancellationToken)
    {
        try
        {
            var secrets = new ClientSecrets
            {
                ClientId = clientId,
                ClientSecret = clientSecret
            };

            string[] scopes = { CalendarService.Scope.CalendarReadonly };

            // Returns the token stored for timelineKey when one exists, otherwise starts the
            // interactive consent flow and saves the result in dataStore.
            var credentials = await GoogleWebAuthorizationBroker.AuthorizeAsync(
                clientSecrets: secrets,
                scopes: scopes,
                user: timelineKey,
                taskCancellationToken: cancellationToken,
                dataStore: dataStore).ConfigureAwait(false);

            return credentials;
        }
        catch (System.ArgumentException)
        {
            // An ArgumentException from authorization is rethrown as a plain exception with a
            // fixed message.
            throw new("JSON format Error");
        }
    }

    public async Task<CalendarEventGroup[]> GetCalendarEvents(string timelineKey, DateTime from, DateTime to, string[] calendarIds)
    {
        if (CalendarColors == null)
        {
            await FillColors(timelineKey);
        }

        // Credentials are requested again here, reusing the token that FillColors has just stored
        // for the same key.
        var calendarService = await GetCalendarService(timelineKey).ConfigureAwait(false);

        return await GoogleApiService.GetCalendarEventsAsync(calendarService, from, to, calendarIds, CalendarColors).ConfigureAwait(false);
    }


    public async Task<GoogleCalendarListItem[]> GetCalendarList(string timelineKey)
    {
        var calendarService = await GetCalendarService(timelineKey).ConfigureAwait(false);

        var calendarList = await GoogleApiService.GetCalendarListAsync(calendarService);

        // Every entry starts unchecked.
        return calendarList.Items.Select(ToCalendarListItem).ToArray();
    }

    private async Task FillColors(string timelineKey)
    {
        var calendarService = await GetCalendarService(timelineKey).ConfigureAwait(false);

        CalendarColors = await GoogleApiService.GetColorsAsync(calendarService);
    }

    private async Task<CalendarService> GetCalendarService(string timelineKey)
    {
        var userCredential = await GetCredentialsAsync(timelineKey, CancellationToken.None);

        // A new service is built on each call; only the tokens in dataStore and CalendarColors
        // persist between calls.
        return new CalendarService(new BaseClientService.Initializer
        {
            HttpClientInitializer = userCredential,
            ApplicationName = "ManicTime.Google.Calendar"
        });
    }

    private GoogleCalendarListItem ToCalendarListItem(CalendarListEntry item)
    {
        return new GoogleCalendarListItem
        {
            IsChecked = false,
            Summary = item.Summary,
            Id = item.Id,
            Description = item.Description,
            BackgroundColor = new SolidColorBrush(GetColor(ColorHelper.ToArgb(item.BackgroundColor)))
        };
    }

    private Color GetColor(int value)
    {
        // value is packed ARGB, e.g. 0xFF3366CC gives A=255, R=0x33, G=0x66, B=0xCC, which are
        // copied into a WPF Color.
        var color = System.Drawing.Color.FromArgb(value);
        
        return Color.FromArgb(color.A, color.R, color.G, color.B);
    }
}
