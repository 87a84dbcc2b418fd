// Stand-in for the host's names of shared timeline properties.
namespace Finkit.ManicTime.Common.Models
{
    public static class TimelineProperty
    {
        public const string OutlookPrimaryUserId = "OutlookPrimaryUserId";
        public const string OutlookPrimaryAccount = "OutlookPrimaryAccount";
    }
}
