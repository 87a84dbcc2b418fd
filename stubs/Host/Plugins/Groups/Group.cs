// Stand-in for the host's activity group.
namespace Finkit.ManicTime.Plugins.Groups
{
    public class Group
    {
        public long GroupId { get; set; }
        public string SourceId { get; set; }
        public string DisplayName { get; set; }
        public string DisplayKey { get; set; }
        /// <summary>0xRRGGBB.</summary>
        public int Color { get; set; }
    }
}
