/*
 * Holds an Office 365 access token, its UTC expiry, the account email and a serialized token
 * cache, filled either through the constructor, from a Microsoft Identity AuthenticationResult, or
 * from values stored on an ExchangeCalendarTimeline. The two setter methods overwrite the current
 * values in place.
 */
using Microsoft.Identity.Client;
using System.Linq;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class Office365Credentials
    {
        internal System.DateTimeOffset ValidUntil { get; private set; }

        internal string AccessToken { get; private set; }

        internal string Email { get; private set; }

        internal byte[] SerializedTokenCache { get; private set; }

        internal string SerializedTokenCacheFormat { get; private set; }

        public Office365Credentials(System.DateTimeOffset validUntilUtc, string accessToken, string email, byte[] serializedTokenCache)
        {
            this.ValidUntil = validUntilUtc;
            this.AccessToken = accessToken;
            this.SerializedTokenCache = serializedTokenCache;
            this.Email = email;
        }

        public Office365Credentials()
        {
        }

        public void SetGlobalCredentials(AuthenticationResult authResult, byte[] serializedTokenCache, string serializedTokenCacheFormat)
        {
            // Converted to UTC so that it compares the same way as the UTC value passed to the
            // constructor.
            this.ValidUntil = authResult.ExpiresOn.ToUniversalTime();
            this.AccessToken = authResult.AccessToken;
            this.Email = authResult.Account.Username;
            this.SerializedTokenCache = serializedTokenCache;
            this.SerializedTokenCacheFormat = serializedTokenCacheFormat;
        }

        public void SetGlobalCredentialsFromTimelineOptions(ExchangeCalendarTimeline timeline)
        {
            try
            {
                // An unparsable stored string falls back to MinValue, so the credentials read as
                // already expired.
                this.ValidUntil = System.DateTimeOffset.Parse(timeline.ValidUntilUtc);
            }
            catch (System.FormatException)
            {
                this.ValidUntil = System.DateTimeOffset.MinValue;
            }
            this.AccessToken = timeline.AccessToken;
            // Each stored element is cast down to a byte to rebuild the cache bytes.
            this.SerializedTokenCache = timeline.SerializedTokenCache.Select(i => (byte)i).ToArray();
            this.SerializedTokenCacheFormat = timeline.SerializedTokenCacheFormat;
        }
    }
}
