// Stand-in for the host's registry of timeline types and their timeline and entity factories.
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;

namespace Finkit.ManicTime.Client.ActivityTimelines
{
    public interface ITimelineTypeRegistry
    {
        void RegisterTimeline(TimelineType timelineType);
        void RegisterTimelineFactory(string timelineTypeName, Func<Timeline> createTimeline);
        void RegisterTimelineEntityFactory(string timelineTypeName, Func<Activity> createActivity);
    }
}
