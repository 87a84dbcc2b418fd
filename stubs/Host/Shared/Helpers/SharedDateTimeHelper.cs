// Stand-in for the host's date formatting.
using System.Globalization;

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class SharedDateTimeHelper
    {
        public static string FormatIso8601(DateTimeOffset dateTime) => dateTime.ToString("o", CultureInfo.InvariantCulture);
    }
}
