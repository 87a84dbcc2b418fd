// Stand-in for the host's object extensions.
namespace Finkit.ManicTime.Shared
{
    public static class ObjectExtensions
    {
        public static bool IsAnyOf<T>(this T value, params T[] values) => values.Contains(value);

        public static bool IsNull<T>(this T? value) where T : class => value is null;

        public static bool IsNotNull<T>(this T? value) where T : class => value is not null;
    }
}
