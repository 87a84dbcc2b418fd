// Stand-in for the host's global application settings: a fixed set of values and the data folder,
// read through snapshots; plain, called members only.
namespace Finkit.ManicTime.Shared.AppSettings
{
    public interface IGlobalAppSettingsSnapshot
    {
        T Get<T>(string key);

        string DataDir();
    }

    public class GlobalAppSettings : IGlobalAppSettingsSnapshot
    {
        private readonly string _dataDir;
        private readonly IReadOnlyDictionary<string, object?> _values;

        public GlobalAppSettings(string dataDir, IReadOnlyDictionary<string, object?>? values = null)
        {
            _dataDir = dataDir;
            _values = values ?? new Dictionary<string, object?>();
        }

        public IGlobalAppSettingsSnapshot GetSnapshot() => this;

        /// <summary>The stand-in's settings never change, so the subscriber is never called again.</summary>
        public IDisposable SafeSubscribe(Action<IGlobalAppSettingsSnapshot> onChanged) => new Subscription();

        public T Get<T>(string key) => _values.TryGetValue(key, out var value) ? (T)value! : default!;

        public string DataDir() => _dataDir;

        private sealed class Subscription : IDisposable
        {
            public void Dispose()
            {
            }
        }
    }
}
