// Stand-in for the host's timeline store client: saving a timeline hands back the saved timeline with its
// next timestamp.
using Finkit.ManicTime.Plugins.Timelines;

namespace Finkit.ManicTime.Client.Timelines.Messaging
{
    public class TimelinesMessageClient
    {
        public Task<SavedTimeline> SaveTimeline(Timeline timeline, CancellationToken cancellationToken) =>
            Task.FromResult(new SavedTimeline(timeline.Timestamp + 1));
    }

    public record SavedTimeline(long Timestamp);
}
