using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard;

/// <summary>
/// The add / edit page of an Outlook calendar timeline: the Outlook calendar folders it shows and
/// whether event categories become groups.
/// </summary>
public class AddOutlookCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
{
    private readonly ITimelineFactory timelineFactory;
    private List<OutlookCalendarFolder> calendarFolders = new();
    private bool useCategories = true;
    private Exception error;

    public AddOutlookCalendarSourceTimelineViewModel(ITimelineFactory timelineFactory)
    {
        this.timelineFactory = timelineFactory;
        Name = Translation.Current["ManicTime.Plugin.OutlookCalendar.Name"];
    }

    public List<OutlookCalendarFolder> CalendarFolders
    {
        get => calendarFolders;
        set
        {
            calendarFolders = value;
            OnPropertyChanged(nameof(CalendarFolders));
        }
    }

    public bool UseCategories
    {
        get => useCategories;
        set
        {
            useCategories = value;
            OnPropertyChanged(nameof(UseCategories));
        }
    }

    /// <summary>
    /// Setting an error also shows it, as the other calendar wizards do.
    /// </summary>
    public Exception Error
    {
        get => error;
        set
        {
            error = value;
            OnPropertyChanged(nameof(Error));
            ViewHelper.ShowError(WindowHost, error);
        }
    }

    /// <summary>
    /// Lists Outlook's calendar folders; those an edited timeline shows come ticked.
    /// </summary>
    public override void OnViewLoaded(bool isReloaded)
    {
        base.OnViewLoaded(isReloaded);
        var editedTimeline = (OutlookCalendarTimeline)State.EditedTimeline;
        if (editedTimeline != null)
            UseCategories = editedTimeline.UseCategories;

        try
        {
            var folders = OutlookCalendarImporter.GetAllCalendarFolders();
            if (editedTimeline != null)
                folders.ForEach(f => f.IsChecked = editedTimeline.OutlookCalendars.Any(c => c.OutlookCalendarId == f.Id));
            CalendarFolders = folders;
        }
        catch (Exception e)
        {
            Error = e;
        }
    }

    /// <summary>
    /// Creates the timeline through the registered factory, or updates the edited one, with the
    /// ticked folders, each coloured by its name as the importer colours categories.
    /// </summary>
    public override Task<bool> CanMoveToNextPage()
    {
        var timeline = (OutlookCalendarTimeline)State.EditedTimeline;
        if (timeline == null)
        {
            timeline = (OutlookCalendarTimeline)timelineFactory.Create(OutlookCalendarPlugin.TimelineTypeName, "OutlookCalendar");
            timeline.SourceTypeName = OutlookCalendarPlugin.SourceTypeName;
        }

        timeline.OutlookCalendars = CalendarFolders.Where(f => f.IsChecked)
            .Select(f => new OutlookCalendar { Name = f.Name, OutlookCalendarId = f.Id, Color = RandomColorGenerator.GetRandomColor(f.Name) })
            .ToList();
        timeline.UseCategories = UseCategories;

        if (State.EditedTimeline == null)
            State.AddTimeline(timeline);
        else
            State.UpdateTimeline(timeline);

        return Task.FromResult(true);
    }

    public override WizardModel<TimelineEditorWizardState> GetNextPage() => null;

    public override bool IsLastPage => true;
}
