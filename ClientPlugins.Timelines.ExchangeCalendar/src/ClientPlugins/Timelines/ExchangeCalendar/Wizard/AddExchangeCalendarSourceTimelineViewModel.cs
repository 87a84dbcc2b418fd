/*
 * Runs the last page of a timeline wizard. The page signs in to a calendar account, lists its
 * calendars and writes the chosen ones into a new or edited ExchangeCalendarTimeline. When an
 * existing timeline is edited, OnViewLoaded fills the fields from it and starts TestConnection at
 * once; otherwise the user starts it through TestConnectionCommand. TestConnection refreshes the
 * token and then loads the calendar list through UpdateCalendars. CanMoveToNextPage runs
 * CanMoveCore on the UI dispatcher, and CanMoveCore calls SaveTimeline, which copies title,
 * interval, color, token data and checked calendar ids into the wizard state. TestConnection and
 * OnCancel share the cancellation token source.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Models;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard
{
	public class AddExchangeCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
	{
		private readonly ITimelineFactory _timelineFactory;
		private readonly Office365Authentication _office365Authentication;
		private readonly Office365Credentials _office365Credentials;
		private readonly Office365CalendarService _office365CalendarService;

		private string _updateInterval;
		private string _title;
		private bool _connectionStatusVisible;
		private bool _isAuthSuccess;
		private Exception _error;
		private bool _noCalendarsSelectedMessageVisible;
		private string _connectionErrorHelpTopic;
		private bool _calendarListVisible;
		private Office365CalendarViewModelItem[] _calendarList;
		/// <summary>
		/// Non-null only while TestConnection is running; OnCancel checks it to choose between
		/// aborting the refresh and closing the wizard.
		/// </summary>
		private CancellationTokenSource _cancellationTokenSource;

		public DelegateCommand TestConnectionCommand { get; set; }
		public string UpdateInterval
		{
			get { return _updateInterval; }
			set
			{
				if (_updateInterval == value)
					return;
				_updateInterval = value;
				OnPropertyChanged("UpdateInterval");
			}
		}

		public string Title
		{
			get { return _title; }
			set
			{
				if (_title == value)
					return;
				_title = value;
				OnPropertyChanged("Title");
			}
		}

		public bool ConnectionStatusVisible
		{
			get { return _connectionStatusVisible; }
			set
			{
				if (_connectionStatusVisible == value)
					return;
				_connectionStatusVisible = value;
				OnPropertyChanged("ConnectionStatusVisible");
			}
		}

		/// <summary>
		/// Set only when an existing timeline is being edited; its negation is the first argument
		/// passed to RefreshTokenSilentlyAsync.
		/// </summary>
		private bool _wasWizard;

		public bool IsAuthSuccess
		{
			get { return _isAuthSuccess; }
			set
			{
				if (_isAuthSuccess == value)
					return;
				_isAuthSuccess = value;
				OnPropertyChanged("IsAuthSuccess");
			}
		}

		public Exception Error
		{
			get { return _error; }
			set
			{
				if (_error == value)
					return;
				_error = value;
				OnPropertyChanged("Error");
			}
		}

		public bool NoCalendarsSelectedMessageVisible
		{
			get { return _noCalendarsSelectedMessageVisible; }
			set
			{
				if (_noCalendarsSelectedMessageVisible == value)
					return;
				_noCalendarsSelectedMessageVisible = value;
				OnPropertyChanged("NoCalendarsSelectedMessageVisible");
			}
		}

		public string ConnectionErrorHelpTopic
		{
			get { return _connectionErrorHelpTopic; }
			set
			{
				if (_connectionErrorHelpTopic == value)
					return;
				_connectionErrorHelpTopic = value;
				OnPropertyChanged("ConnectionErrorHelpTopic");
			}
		}

		public bool CalendarListVisible
		{
			get { return _calendarListVisible; }
			set
			{
				if (_calendarListVisible == value)
					return;
				_calendarListVisible = value;
				OnPropertyChanged("CalendarListVisible");
			}
		}

		public Office365CalendarViewModelItem[] CalendarList
		{
			get { return _calendarList; }
			set
			{
				if (_calendarList == value)
					return;
				_calendarList = value;
				OnPropertyChanged("CalendarList");
			}
		}

		public AddExchangeCalendarSourceTimelineViewModel(ITimelineFactory timelineFactory, Office365Credentials credentials, Office365Authentication authentication, Office365CalendarService office365CalendarService)
		{
			_timelineFactory = timelineFactory;
			_office365Credentials = credentials;
			_office365Authentication = authentication;
			_office365CalendarService = office365CalendarService;
			Name = Translation.Current["AddExchangeTimeline.Name"];
			Title = Translation.Current["AddExchangeTimeline.Name"];
			// The interval is kept as a string of whole seconds, so "300" is five minutes;
			// CanMoveCore and SaveTimeline fall back to the same value.
			UpdateInterval = "300";
			HelpTopic = WebTopics.HelpAddExchangeTimeline;
			IsAuthSuccess = false;
			TestConnectionCommand = new DelegateCommand(TestConnection)
			{
				CanExecute = true
			};
			ConnectionErrorHelpTopic = WebTopics.AuthenticationIssues;
		}

		public override void OnViewLoaded(bool isReloaded)
		{
			base.OnViewLoaded(isReloaded);

			if (State.EditedTimeline != null)
			{
				// The edited timeline must be an ExchangeCalendarTimeline, or this cast throws.
				var editedTimeline = (ExchangeCalendarTimeline)State.EditedTimeline;
				Title = string.IsNullOrEmpty(State.EditedTimeline.DisplayName)
					? Translation.Current["AddExchangeCalendarSourceTimeline.DefaultTimelineDisplayName"]
					: State.EditedTimeline.DisplayName;
				var interval = State.EditedTimeline.UpdateInterval;
				var seconds = interval.TotalSeconds;
				// TotalSeconds is a double, so 600 seconds becomes "600", but 90.5 seconds becomes
				// "90.5", which later fails int.TryParse and is reset to "300".
				UpdateInterval = seconds.ToString(System.Globalization.CultureInfo.InvariantCulture);
				// The shared credentials are overwritten only when the timeline has a stored
				// token; otherwise the credentials already held stay in place.
				if (editedTimeline.AccessToken != null)
					_office365Credentials.SetGlobalCredentialsFromTimelineOptions(editedTimeline);

				_wasWizard = true;

				// TestConnection is async void, so it returns at its first await and the next line
				// disables the command while the test is still running; only the failure path
				// enables it again.
				TestConnection();

				TestConnectionCommand.CanExecute = false;
			}
		}

		private async void TestConnection()
		{
			// Clears the previous attempt's error and messages before a new attempt starts.
			Error = null;
			ConnectionStatusVisible = false;
			NoCalendarsSelectedMessageVisible = false;
			try
			{
				IsRefreshing = true;
				ShowCancelButton = true;
				// A fresh source for each attempt; finally sets it back to null, so OnCancel
				// closes the wizard once no refresh is pending.
				_cancellationTokenSource = new CancellationTokenSource();
				// ConfigureAwait(false) lets the rest of this method run off the UI thread, which
				// is why the command is re-enabled below through the dispatcher.
				await _office365Authentication.RefreshTokenSilentlyAsync(!_wasWizard, _cancellationTokenSource.Token).ConfigureAwait(false);

				await UpdateCalendars().ConfigureAwait(false);
				IsAuthSuccess = true;
			}
			catch (Exception ex)
			{
				// Every failure ends here, including a cancellation from OnCancel: the error is
				// shown, the list is hidden and the auth flag is cleared.
				Error = ex;
				ConnectionStatusVisible = true;
				IsAuthSuccess = false;
				ApplicationLog.WriteError(ex);
				CalendarListVisible = false;
				Application.Current.Dispatcher.Invoke(new Func<bool>(EnableTestConnectionCommand));
			}
			finally
			{
				ShowCancelButton = false;
				IsRefreshing = false;
				_cancellationTokenSource = null;
			}
		}

		public override Task<bool> CanMoveToNextPage()
		{
			// Task.Run keeps the caller from waiting synchronously, while Dispatcher.Invoke blocks
			// that pool thread until CanMoveCore has run on the UI thread, where SaveTimeline may
			// show a message box.
			return Task.Run(new Func<bool>(CanMoveOnDispatcher));
		}

		private bool CanMoveOnDispatcher()
		{
			return Application.Current.Dispatcher.Invoke(new Func<bool>(CanMoveCore));
		}

		private bool CanMoveCore()
		{
			// Normalizes the interval before SaveTimeline calls int.Parse on it; for example, ""
			// or "abc" becomes "300".
			if (string.IsNullOrEmpty(UpdateInterval) || !int.TryParse(UpdateInterval, out _))
				UpdateInterval = "300";

			if (SaveTimeline())
				return true;

			// A failure caused by an empty selection shows its own message; any other failure
			// shows the connection status instead.
			ConnectionStatusVisible = !NoCalendarsSelectedMessageVisible;
			return false;
		}

		private bool SaveTimeline()
		{
			try
			{
				ExchangeCalendarTimeline timeline;
				if (State.EditedTimeline == null)
				{
					// A new timeline is created only when adding; an edited one is changed in
					// place.
					timeline = (ExchangeCalendarTimeline)_timelineFactory.Create(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, "ExchangeCalendar");
					timeline.SourceTypeName = ExchangeCalendarLoaderPluginConstants.SourceTypeName;
				}
				else
					timeline = (ExchangeCalendarTimeline)State.EditedTimeline;

				timeline.DisplayName = !string.IsNullOrEmpty(Title)
					? Title
					: Translation.Current["AddTimeline.Name"];
				timeline.UpdateInterval = TimeSpan.FromSeconds(string.IsNullOrEmpty(UpdateInterval) ? 300 : int.Parse(UpdateInterval));

				timeline.Color = GetTimelineColor();
				((ConcurrentDictionary<string, object>)timeline.Properties).TryRemove(TimelineProperty.OutlookPrimaryUserId, out _);
				((ConcurrentDictionary<string, object>)timeline.Properties).TryRemove(TimelineProperty.OutlookPrimaryAccount, out _);
				timeline.AccessToken = _office365Credentials.AccessToken;
				timeline.ValidUntilUtc = SharedDateTimeHelper.FormatIso8601(_office365Credentials.ValidUntil);
				timeline.SerializedTokenCacheFormat = _office365Credentials.SerializedTokenCacheFormat;

				if (_office365Credentials.SerializedTokenCache != null)
					timeline.SerializedTokenCache = _office365Credentials.SerializedTokenCache.Select(d => (int)d).ToArray();
				timeline.SourceAddress = "";
				// CalendarList is null if no connection succeeded; Where then throws
				// ArgumentNullException, and the catch turns it into Error.
				var checkedCalendars = CalendarList.Where(d => d.IsChecked).ToArray();

				// The fields above are already written, so an edited timeline keeps those changes
				// even when this branch returns false.
				if (!checkedCalendars.Any())
				{
					ViewHelper.ShowMessage(Application.Current.MainWindow,
						Translation.Current["AddExchangeCalendarSourceTimeline.Warning.EmptyCalendarsSelection.Message"],
						Translation.Current["AddExchangeCalendarSourceTimeline.Warning.EmptyCalendarsSelection.Title"],
						MessageButtons.Ok);
					NoCalendarsSelectedMessageVisible = true;
					return false;
				}

				NoCalendarsSelectedMessageVisible = false;
				timeline.SelectedCalendars = checkedCalendars.Select(d => d.Id).ToArray();

				// The wizard state is told to add or update, matching how the timeline was
				// obtained.
				if (State.EditedTimeline == null)
					State.AddTimeline(timeline);
				else
					State.UpdateTimeline(timeline);

				return true;
			}
			catch (Exception ex)
			{
				IsAuthSuccess = false;
				Error = ex;
			}

			return false;
		}

		private async Task UpdateCalendars()
		{
			var editedTimeline = (ExchangeCalendarTimeline)State.EditedTimeline;
			// Replaces the list with fresh items, then re-checks those whose Id is among the
			// timeline's stored selection.
			CalendarList = await _office365CalendarService.GetCalendarViewModelItems();

			if (editedTimeline != null && editedTimeline.SelectedCalendars != null)
			{
				CalendarList.Each(d =>
				{
					if (editedTimeline.SelectedCalendars.Contains(d.Id))
						d.IsChecked = true;
				});
			}
			CalendarListVisible = true;
		}

		private int GetTimelineColor()
		{
			// An edited timeline keeps its own color; a new one gets RGB 57, 181, 74.
			if (State.EditedTimeline != null)
				return ((ExchangeCalendarTimeline)State.EditedTimeline).Color;

			return ColorHelper.RgbValuesToColor(57, 181, 74);
		}

		/// <summary>
		/// Returns a bool only so it fits Func&lt;bool&gt; for Dispatcher.Invoke.
		/// </summary>
		private bool EnableTestConnectionCommand()
		{
			TestConnectionCommand.CanExecute = true;
			return true;
		}

		public override WizardModel<TimelineEditorWizardState> GetNextPage()
		{
			return null;
		}

		public override bool IsLastPage
		{
			get { return true; }
		}

		/// <summary>
		/// Cancel during a refresh only aborts that attempt and leaves the page open; a second
		/// Cancel, or one with no refresh pending, closes the wizard.
		/// </summary>
		protected override void OnCancel()
		{
			if (_cancellationTokenSource != null)
			{
				_cancellationTokenSource.Cancel();
				_cancellationTokenSource.Dispose();
				_cancellationTokenSource = null;
			}
			else
			{
				OnCloseRequested(MessageButtons.Cancel);
			}
		}
	}
}
