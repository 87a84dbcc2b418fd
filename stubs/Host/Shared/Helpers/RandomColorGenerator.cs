// Stand-in for the host's colour picker: the same name always gets the same colour (0xRRGGBB).
namespace Finkit.ManicTime.Shared.Helpers
{
    public static class RandomColorGenerator
    {
        public static int GetRandomColor(string name)
        {
            var hash = 2166136261;
            foreach (var c in name)
                hash = (hash ^ c) * 16777619;
            return (int)(hash & 0xFFFFFF);
        }
    }
}
