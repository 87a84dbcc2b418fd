/*
 * Timeline subclass that keeps its calendar source settings in the base class's Properties store
 * instead of fields. Each property reads through GetPropertyValueOrDefault with a key from
 * ExchangeCalendarTimelineProperties and writes by assigning to that same key, so the typed
 * properties and any direct Properties access see one set of values. The nested constants tie the
 * timeline name to the loader plugin's type name and fix a display color.
 */
using System;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Plugins.Timelines;
using ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;
using ClientPlugins.Timelines.ExchangeCalendar.Wizard;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarTimeline : Timeline
    {
        public int Color
        {
            get { return GetPropertyValueOrDefault<int>(ExchangeCalendarTimelineProperties.Color); }
            set { Properties[ExchangeCalendarTimelineProperties.Color] = value; }
        }

        public string AccessToken
        {
            get { return GetPropertyValueOrDefault<string>(ExchangeCalendarTimelineProperties.AccessToken); }
            set { Properties[ExchangeCalendarTimelineProperties.AccessToken] = value; }
        }

        /// <summary>
        /// Held as int[], while Office365Authentication keeps its token cache as byte[], so copying
        /// between the two needs a conversion.
        /// </summary>
        public int[] SerializedTokenCache
        {
            get { return GetPropertyValueOrDefault<int[]>(ExchangeCalendarTimelineProperties.SerializedTokenCache); }
            set { Properties[ExchangeCalendarTimelineProperties.SerializedTokenCache] = value; }
        }

        /// <summary>
        /// Expiry is a string rather than a DateTime, so callers must parse it before comparing.
        /// </summary>
        public string ValidUntilUtc
        {
            get { return GetPropertyValueOrDefault<string>(ExchangeCalendarTimelineProperties.ValidUntilUtc); }
            set { Properties[ExchangeCalendarTimelineProperties.ValidUntilUtc] = value; }
        }

        public string SerializedTokenCacheFormat
        {
            get { return GetPropertyValueOrDefault<string>(ExchangeCalendarTimelineProperties.SerializedTokenCacheFormat); }
            set { Properties[ExchangeCalendarTimelineProperties.SerializedTokenCacheFormat] = value; }
        }

        public string ExchangeCalendarId
        {
            get { return GetPropertyValueOrDefault<string>(ExchangeCalendarTimelineProperties.ExchangeCalendarId); }
            set { Properties[ExchangeCalendarTimelineProperties.ExchangeCalendarId] = value; }
        }

        public string[] SelectedCalendars
        {
            get { return GetPropertyValueOrDefault<string[]>(ExchangeCalendarTimelineProperties.SelectedCalendars); }
            set { Properties[ExchangeCalendarTimelineProperties.SelectedCalendars] = value; }
        }

        public static class Constants
        {
            public const string TimelineName = ExchangeCalendarLoaderPluginConstants.TimelineTypeName;
            /// <summary>
            /// Fixed hex color, separate from the per-timeline int Color setting.
            /// </summary>
            public const string TimelineColor = "#39B54A";
        }

        /// <summary>
        /// Only forwards its arguments to Timeline; all state lives in Properties.
        /// </summary>
        public ExchangeCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName) : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
        {
        }
    }
}
