// Stand-in for the host's names of the stored credential properties of a timeline.
namespace Finkit.ManicTime.Shared.Helpers
{
    public static class TimelineDataPropertyNames
    {
        public const string Username = "Username";
        public const string Password = "Password";
    }
}
