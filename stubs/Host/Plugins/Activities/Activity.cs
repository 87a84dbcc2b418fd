// Stand-in for the host's timeline entities: an activity with its group, and the single-group kind.
using Finkit.ManicTime.Plugins.Groups;

namespace Finkit.ManicTime.Plugins.Activities
{
    public class Activity
    {
        public string SourceId { get; set; }
        public string DisplayName { get; set; }
        public string TooltipDescription { get; set; }
        public string DetailsDescription { get; set; }
        public Group Group { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public bool IsActive { get; set; } = true;
    }

    public class SingleGroupActivity : Activity
    {
    }
}
