// Stand-in for the host's application settings: named values and the data folder, read through snapshots.
using System.Collections.Concurrent;
using System.Text.Json;

namespace Finkit.ManicTime.Shared.AppSettings
{
    public class GlobalAppSettings
    {
        private readonly string dataDir;
        private readonly ConcurrentDictionary<string, object> values = new();
        private readonly List<Action<IGlobalAppSettingsSnapshot>> subscribers = new();

        public GlobalAppSettings(string dataDir) => this.dataDir = dataDir;

        public IGlobalAppSettingsSnapshot GetSnapshot(string? prefix = null, bool reload = false) =>
            new Snapshot(dataDir, new Dictionary<string, object>(values));

        /// <summary>Sets a value and hands the new snapshot to the subscribers.</summary>
        public void Set(string key, object value)
        {
            values[key] = value;
            foreach (var subscriber in subscribers.ToArray())
                subscriber(GetSnapshot());
        }

        public IDisposable SafeSubscribe(Action<IGlobalAppSettingsSnapshot> onChanged)
        {
            subscribers.Add(onChanged);
            return new Subscription(() => subscribers.Remove(onChanged));
        }

        private sealed class Subscription(Action unsubscribe) : IDisposable
        {
            public void Dispose() => unsubscribe();
        }

        private sealed class Snapshot(string dataDir, Dictionary<string, object> values) : IGlobalAppSettingsSnapshot
        {
            public T Get<T>(string key) =>
                values.TryGetValue(key, out var value) ? value is JsonElement json ? json.Deserialize<T>() : (T)value : default;

            public string DataDir() => dataDir;
        }
    }

    public interface IGlobalAppSettingsSnapshot
    {
        T Get<T>(string key);

        string DataDir();
    }
}
