// Stand-in for the host's shared UI strings.
namespace Finkit.ManicTime.Common.Resources
{
    public static class Resources
    {
        public static string FieldIsRequired => "This field is required.";
    }
}
