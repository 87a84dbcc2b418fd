// Stand-in for the host's wizard page view model and the timeline editor's wizard state (plain, no UI).
using System.ComponentModel;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Plugins.Timelines;

namespace Finkit.ManicTime.Client.Views
{
    public abstract class WizardModel<TState> : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; set; }
        public string HelpTopic { get; set; }
        public TState State { get; set; }
        public bool IsRefreshing { get; set; }
        public bool ShowCancelButton { get; set; }
        /// <summary>The window the wizard is shown in.</summary>
        public object WindowHost { get; set; }

        public abstract bool IsLastPage { get; }

        public abstract WizardModel<TState> GetNextPage();

        public virtual void OnViewLoaded(bool isReloaded)
        {
        }

        public virtual Task<bool> CanMoveToNextPage() => Task.FromResult(true);

        protected virtual void OnCancel() => OnCloseRequested(MessageButtons.Cancel);

        /// <summary>Asks the host to close the wizard; nothing shows one here.</summary>
        protected void OnCloseRequested(MessageButtons result)
        {
        }

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public class TimelineEditorWizardState
    {
        public Timeline EditedTimeline { get; set; }
        public List<Timeline> AddedTimelines { get; } = new();

        public void AddTimeline(Timeline timeline) => AddedTimelines.Add(timeline);

        public void UpdateTimeline(Timeline timeline) => EditedTimeline = timeline;
    }
}
