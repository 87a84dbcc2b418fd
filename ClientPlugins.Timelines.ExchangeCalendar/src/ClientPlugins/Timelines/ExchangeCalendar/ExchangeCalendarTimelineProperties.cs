namespace ClientPlugins.Timelines.ExchangeCalendar
{
    /// <summary>
    /// The keys under which a calendar timeline keeps its settings in its Properties.
    /// </summary>
    public static class ExchangeCalendarTimelineProperties
    {
        public const string Color = "Color";
        public const string AccessToken = "AccessToken";
        public const string SerializedTokenCache = "SerializedTokenCache";
        public const string ValidUntilUtc = "ValidUntilUtc";
        public const string SerializedTokenCacheFormat = "SerializedTokenCacheFormat";
        public const string ExchangeCalendarId = "ExchangeCalendarId";
        public const string SelectedCalendars = "SelectedCalendars";
    }
}
