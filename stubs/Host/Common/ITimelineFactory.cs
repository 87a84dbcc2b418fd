// Stand-in for the host's timeline factory: a new timeline of a registered type.
using Finkit.ManicTime.Plugins.Timelines;

namespace Finkit.ManicTime.Common
{
    public interface ITimelineFactory
    {
        Timeline Create(string timelineTypeName, string path);
    }
}
