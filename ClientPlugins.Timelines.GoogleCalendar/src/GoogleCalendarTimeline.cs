/*
 * Exposes two timeline settings as typed properties kept in the inherited Properties store, with
 * each getter and setter using the same string key.
 */
using System;
using Finkit.ManicTime.Plugins.Timelines;
namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarTimeline : Timeline
    {
        public int GroupColor
        {
            get { return GetPropertyValueOrDefault<int>("GroupColor"); }
            set { Properties["GroupColor"] = value; }
        }

        /// <summary>
        /// The getter and setter must share the key "CalendarsToShow", or a saved list would not be
        /// read back.
        /// </summary>
        public string[] CalendarsToShow
        {
            get { return GetPropertyValueOrDefault<string[]>("CalendarsToShow"); }
            set { Properties["CalendarsToShow"] = value; }
        }

        public GoogleCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
            : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
        {
        }
    }
}
