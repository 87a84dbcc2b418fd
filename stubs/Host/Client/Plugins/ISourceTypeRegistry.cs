// Stand-in for the host's registry of source types and what serves them (fetchers, day view loaders, wizards).
using Finkit.ManicTime.Client.Views.DayView;

namespace Finkit.ManicTime.Client.Plugins
{
    public interface ISourceTypeRegistry
    {
        void RegisterSourceType(SourceType sourceType);
        void RegisterActivityFetcher(string sourceTypeName, IActivityFetcher activityFetcher);
        void RegisterDayViewLoader(string sourceTypeName, IDayViewLoader dayViewLoader);
        void RegisterAddTimelineViewModelFactory(string sourceTypeName, Func<object> createViewModel);
    }
}
