/*
 * Drives the single wizard page that connects a Google Calendar timeline. For a new timeline,
 * Authorize gets an OAuth credential under a freshly generated key and loads that account's
 * calendar list; on finishing, a timeline is created for the checked calendars and added to the
 * wizard state. For an existing timeline, OnViewLoaded loads the list under the timeline's own key
 * and pre-checks the calendars it already shows. The fields credential, CalendarList and Error are
 * written by Authorize and OnViewLoaded and read later by ConnectionSuccessful and the finish
 * check, which runs on a background task that hands its work back to the UI dispatcher.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using ClientPlugins.Timelines.GoogleCalendar.Properties;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Shared.Helpers;
using Google.Apis.Auth.OAuth2;
using ManicTime.GoogleCalendar;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
    public class AddGoogleCalendarTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
        private readonly ITimelineFactory timelineFactory;
        /// <summary>
        /// Generated once per page; the same key is passed to GetCredentialsAsync, to
        /// GetCalendarList and stored as the new timeline's TimelineKey, so all three refer to one
        /// authorization.
        /// </summary>
        private readonly string newTimelineKey = Guid.NewGuid().ToString();
        private readonly GoogleCalendarService googleCalendarService;
        private DelegateCommand authorizeCommand;
        private string title;
        private bool connectionStatusVisible;
        private UserCredential credential;
        private Exception error;
        private GoogleCalendarListItem[] calendarList;
        private bool calendarListVisible;
        private string connectionErrorHelpTopic;
        /// <summary>
        /// Non-null only while Authorize is awaiting the credential; OnCancel relies on that to
        /// tell whether there is anything to cancel.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        public AddGoogleCalendarTimelineViewModel(ITimelineFactory timelineFactory, GoogleCalendarService googleCalendarService)
        {
            this.timelineFactory = timelineFactory;
            this.googleCalendarService = googleCalendarService;
            Name = Translation.Current[Resources.TimelineType_GoogleCalendar_DisplayName];
            Title = Translation.Current[Resources.TimelineType_GoogleCalendar_DisplayName];
            HelpTopic = WebTopics.HelpAddGoogleTimeline;
            AuthorizeCommand = new DelegateCommand(Authorize);

            ConnectionErrorHelpTopic = WebTopics.AuthenticationIssues;
        }

        public DelegateCommand AuthorizeCommand
        {
            get => authorizeCommand;
            private set { authorizeCommand = value; }
        }

        public string Title
        {
            get => title;
            set
            {
                if (title == value)
                    return;

                title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public bool ConnectionStatusVisible
        {
            get { return connectionStatusVisible; }
            set
            {
                if (connectionStatusVisible == value)
                    return;

                connectionStatusVisible = value;
                OnPropertyChanged(nameof(ConnectionStatusVisible));
                // ConnectionSuccessful is derived, so it is raised here as well so that bindings
                // re-read it whenever the status panel is shown or hidden.
                OnPropertyChanged(nameof(ConnectionSuccessful));
            }
        }

        public Exception Error
        {
            get
            {
                return error;
            }
            set
            {
                if (error == value)
                    return;

                error = value;
                OnPropertyChanged(nameof(ConnectionSuccessful));
                // The comparison is by reference, so each new exception object is always shown,
                // while a null assignment after a successful retry also reaches ShowError.
                ViewHelper.ShowError(WindowHost, error);
            }
        }

        public GoogleCalendarListItem[] CalendarList
        {
            get => calendarList;
            set
            {
                if (calendarList == value)
                    return;

                calendarList = value;
                OnPropertyChanged(nameof(CalendarList));
            }
        }

        public bool CalendarListVisible
        {
            get => calendarListVisible;
            set
            {
                if (calendarListVisible == value)
                    return;

                calendarListVisible = value;
                OnPropertyChanged(nameof(CalendarListVisible));
            }
        }

        public string ConnectionErrorHelpTopic
        {
            get => connectionErrorHelpTopic;
            set
            {
                if (connectionErrorHelpTopic == value)
                    return;

                connectionErrorHelpTopic = value;
                OnPropertyChanged(nameof(ConnectionErrorHelpTopic));
            }
        }

        public bool ConnectionSuccessful
        {
            get
            {
                // An edited timeline counts as connected without a new credential, while a new one
                // needs the credential from Authorize; in both cases any Error makes the result
                // false.
                if (State.EditedTimeline == null && credential == null)
                    return false;

                return Error == null;
            }
        }

        /// <summary>
        /// async void because this overrides a synchronous hook, so a failure of LoadCalendarList
        /// is caught here and becomes the Error shown to the user.
        /// </summary>
        public override async void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);
            var isNewTimeline = State.EditedTimeline == null;

            if (isNewTimeline == false)
            {
                Title = String.IsNullOrEmpty(State.EditedTimeline.DisplayName)
                    ? Translation.Current[Resources.Wizard_NewTimeline_DefaultName]
                    : State.EditedTimeline.DisplayName;

                try
                {
                    await LoadCalendarList();
                }
                catch (Exception e)
                {
                    Error = e;
                }
            }

            // Only new timelines may authorize; an existing timeline keeps its key and loads its
            // list directly above.
            AuthorizeCommand.CanExecute = isNewTimeline;
        }

        private async void Authorize()
        {
            // Both flags stay on while the user is asked for consent; the finally block turns them
            // off on success, cancel or failure.
            IsRefreshing = true;
            ShowCancelButton = true;

            try
            {
                // Created before AuthorizeInternal reads its Token; OnCancel may dispose and clear
                // it during the await, so the finally block clears it again in every case.
                cancellationTokenSource = new CancellationTokenSource();

                await AuthorizeInternal();
                // A retry that succeeds clears the error of the attempt before it.
                Error = null;
            }
            catch (OperationCanceledException) { }
            catch (Exception e)
            {
                // Dropping the credential makes ConnectionSuccessful and the finish check treat a
                // failed attempt the same as no attempt.
                credential = null;
                Error = e;
            }
            finally
            {
                ShowCancelButton = false;
                IsRefreshing = false;
                cancellationTokenSource = null;
            }

            // Runs only once authorization gave a credential: without one, loading the list would
            // ask for consent again. Any failure becomes the Error shown to the user.
            try
            {
                if (credential != null)
                    await LoadCalendarList();
            }
            catch (Exception e)
            {
                Error = e;
            }

            // Raised although the value is unchanged, so the bound help link is refreshed as the
            // status panel appears.
            OnPropertyChanged(nameof(ConnectionErrorHelpTopic));
            ConnectionStatusVisible = true;
        }

        /// <summary>
        /// The work runs on a thread-pool task that then blocks on the dispatcher; the result
        /// decides whether the wizard may finish, as this is its last page.
        /// </summary>
        public override async Task<bool> CanMoveToNextPage() => await Task.Factory.StartNew(CanMoveToNextPageSafely);

        private async Task<bool> AuthorizeInternal()
        {
            credential = await googleCalendarService.GetCredentialsAsync(newTimelineKey, cancellationTokenSource.Token);

            // Authorize ignores this result and checks the credential field instead.
            return credential != null;
        }

        private async Task LoadCalendarList()
        {
            // A null EditedTimeline stays null through the cast and selects the new-timeline key
            // below.
            var editedTimeline = (GoogleCalendarTimeline) State.EditedTimeline;

            if (editedTimeline == null)
                CalendarList =
                    await googleCalendarService.GetCalendarList(newTimelineKey);
            else
                CalendarList =
                    await googleCalendarService.GetCalendarList(editedTimeline.TimelineKey);

            // Example: CalendarsToShow holds ids "a" and "c" and the list has a, b, c; a and c end
            // checked and b unchecked.
            if (editedTimeline != null
                && editedTimeline.CalendarsToShow != null)
                CalendarList.Each(u => u.IsChecked = editedTimeline.CalendarsToShow.Contains(u.Id));

            // The list panel appears only when the service returned a list.
            CalendarListVisible = CalendarList != null;
        }

        /// <summary>
        /// No further page exists, so passing CanMoveToNextPage finishes the wizard.
        /// </summary>
        public override WizardModel<TimelineEditorWizardState> GetNextPage() => null;

        public override bool IsLastPage => true;

        protected override void OnCancel()
        {
            if (cancellationTokenSource != null)
            {
                cancellationTokenSource.Cancel();
                cancellationTokenSource.Dispose();
                cancellationTokenSource = null;
                // Closing is requested only when an authorization was pending; otherwise this
                // override does nothing.
                OnCloseRequested(MessageButtons.Cancel);
            }
        }

        private bool CanMoveToNextPageInternal()
        {
            // Hides the previous status so that only a problem from this attempt shows; it is
            // turned back on below when no calendar is checked.
            ConnectionStatusVisible = false;

            GoogleCalendarTimeline timeline;
            if (State.EditedTimeline == null)
            {
                // Without a credential no timeline can be created; this returns false without
                // setting an Error.
                if (credential == null)
                    return false;

                timeline = (GoogleCalendarTimeline)
                    timelineFactory.Create(GoogleCalendarService.TimelineSourceTypeName, GoogleCalendarService.TimelinePath);

                // The new timeline is tied to the key used during authorization, so later syncs
                // use the same credential.
                timeline.SourceAddress = String.Empty;
                timeline.TimelineKey = newTimelineKey;
                timeline.SourceTypeName = GoogleCalendarService.TimelineSourceTypeName;
            }
            else
                timeline = (GoogleCalendarTimeline) State.EditedTimeline;

            timeline.DisplayName = String.IsNullOrEmpty(Title)
                ? Translation.Current[Resources.Wizard_NewTimeline_DefaultName]
                : Title;

            // Set on both new and edited timelines, overwriting any earlier interval.
            timeline.UpdateInterval = TimeSpan.FromMinutes(5);

            // No list was loaded when loading failed; that counts as no calendar checked.
            var calendars = CalendarList?.Where(u => u.IsChecked).ToArray() ?? [];

            if (calendars.Any() == false)
            {
                // A new exception each time, so the Error setter never skips it and the message is
                // shown on every failed attempt.
                Error = new ArgumentException("You should select at least one calendar.");

                ConnectionStatusVisible = true;

                return false;
            }

            timeline.CalendarsToShow = calendars
                .Select(u => u.Id)
                .ToArray();

            // A new timeline is added to the wizard state; an edited one, already known to it, is
            // updated in place.
            if (State.EditedTimeline == null)
                State.AddTimeline(timeline);
            else
                State.UpdateTimeline(timeline);

            return true;
        }

        private bool CanMoveToNextPageSafely()
        {
            // Invoke blocks the background task until the UI thread has run the check, which sets
            // bound properties and may show an error window.
            return Application.Current.Dispatcher.Invoke(
                () => CanMoveToNextPageInternal());
        }
    }
}
