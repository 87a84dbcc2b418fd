// Stand-in for the host's UriParserHelper: an absolute address to a Uri, or null.
namespace Finkit.ManicTime.Shared.Helpers
{
    public static class UriParserHelper
    {
        public static Uri? TryParse(string? text)
        {
            return Uri.TryCreate(text, UriKind.Absolute, out var uri) ? uri : null;
        }
    }
}
