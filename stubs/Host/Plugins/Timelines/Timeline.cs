// Stand-in for the host's timeline: its settings live in the Properties dictionary.
using System.Collections.Concurrent;
using System.Text.Json;

namespace Finkit.ManicTime.Plugins.Timelines
{
    public class Timeline
    {
        private readonly Func<Timeline, string> getDefaultDisplayName;
        private string displayName;

        public Timeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
        {
            TimelineType = timelineType;
            this.getDefaultDisplayName = getDefaultDisplayName;
        }

        public TimelineType TimelineType { get; }

        /// <summary>The stored settings; a non-string value read from a settings file is a JsonElement until asked for as a type.</summary>
        public IDictionary<string, object> Properties { get; } = new ConcurrentDictionary<string, object>();

        public string DisplayName
        {
            get => displayName ?? getDefaultDisplayName(this);
            set => displayName = value;
        }

        public string TimelineKey { get; set; }
        public string SourceTypeName { get; set; }
        public string SourceAddress { get; set; }
        public TimeSpan UpdateInterval { get; set; }
        public long Timestamp { get; set; }

        public T GetPropertyValueOrDefault<T>(string key) =>
            Properties.TryGetValue(key, out var value)
                ? value is JsonElement json ? json.Deserialize<T>() : (T)value
                : default;
    }
}
