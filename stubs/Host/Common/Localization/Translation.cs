// Stand-in for the host's current translation table; a key without a translation reads as itself.
namespace Finkit.ManicTime.Common.Localization
{
    public class Translation
    {
        public static Translation Current { get; set; } = new();

        public Dictionary<string, string> Texts { get; } = new();

        public string this[string key] => Texts.GetValueOrDefault(key, key);
    }
}
