// Stand-in for the host's factory of a timeline's entities (activities, groups).
using Finkit.ManicTime.Plugins.Timelines;

namespace Finkit.ManicTime.Plugins
{
    public interface ITimelineEntityFactory
    {
        T Create<T>(Timeline timeline) where T : class;
    }
}
