/*
 * Code-behind for the wizard page view. Its constructor only loads the page's XAML markup.
 */
using Finkit.ManicTime.Client.Main.Views;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard;

public partial class AddOutlookCalendarSourceTimelineView : ViewControl
{
    public AddOutlookCalendarSourceTimelineView()
    {
        InitializeComponent();
    }
}
