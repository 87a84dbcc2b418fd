/*
 * Code-behind for a wizard view whose constructor only loads the XAML-defined layout through
 * InitializeComponent.
 */
using Finkit.ManicTime.Client.Main.Views;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
    public partial class AddGoogleCalendarTimelineView : ViewControl
    {
        public AddGoogleCalendarTimelineView()
        {
            this.InitializeComponent();
        }
    }
}
