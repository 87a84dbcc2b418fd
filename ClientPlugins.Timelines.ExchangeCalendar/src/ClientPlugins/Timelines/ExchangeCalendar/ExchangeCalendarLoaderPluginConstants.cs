/*
 * Holds the shared registration key strings for the Exchange calendar source and timeline types.
 */
namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarLoaderPluginConstants
    {
        public const string SourceTypeName = "ManicTime/ExchangeCalendar";
        
        public const string TimelineTypeName = "ManicTime/ExchangeCalendar";
    }
}
