// Stand-in for the host's document content type names.
namespace ManicTime.Api.Web
{
    public static class TargetContentTypes
    {
        public const string Uri = "URL";
        public const string Website = "Website";
        public const string File = "File";
    }
}
