// Stand-in for the host's help topic names.
namespace Finkit.ManicTime.Client.Views
{
    public static class WebTopics
    {
        public const string HelpAddExchangeTimeline = "HelpAddExchangeTimeline";
        public const string HelpAddGoogleTimeline = "HelpAddGoogleTimeline";
        public const string AuthenticationIssues = "AuthenticationIssues";
    }
}
