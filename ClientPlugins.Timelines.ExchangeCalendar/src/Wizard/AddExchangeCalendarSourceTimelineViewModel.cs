/*
 * Wizard page that sets up a calendar timeline backed by Office 365. It signs in, fetches the
 * user's calendars and lets the user tick some of them. On Next it writes the title, update
 * interval, color, token data and selected calendar ids into a new or edited timeline in the
 * wizard state. When editing, OnViewLoaded restores the saved fields and starts a silent sign-in;
 * for a new timeline the user starts sign-in through TestConnectionCommand.
 * ConnectAndRetrieveCalendars fills CalendarList, which TryAddingTimelines later reads, and
 * OnCancel can stop a running attempt through the shared cancellationTokenSource.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard
{
	/// <summary>
	/// Single page of the timeline editor wizard; IsLastPage is true, so passing CanMoveToNextPage
	/// finishes the wizard.
	/// </summary>
	public class AddExchangeCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
	{
		private readonly ITimelineFactory timelineFactory;
		private readonly Office365Authentication authentication;
		private readonly Office365Credentials credentials;
		private readonly Office365CalendarService office365CalendarService;
		/// <summary>
		/// True only for the automatic first connection of an edited timeline; it is passed negated
		/// as shouldAuthenticate, and any failure resets it so a manual retry passes true.
		/// </summary>
		private bool shouldCheckSoftAuthentication;
		private DelegateCommand testConnectionCommand;
		private string updateInterval;
		private string title;
		private bool connectionStatusVisible;
		private bool isAuthSuccess;
		private Exception error;
		private bool noCalendarsSelectedMessageVisible;
		private string connectionErrorHelpTopic;
		private bool calendarListVisible;
		private Office365CalendarViewModelItem[] calendarList;
		/// <summary>
		/// Non-null only while ConnectAndRetrieveCalendars runs, because its finally block clears
		/// it; OnCancel uses that null check to know whether an attempt is in progress.
		/// </summary>
		private CancellationTokenSource cancellationTokenSource;

		public DelegateCommand TestConnectionCommand
		{
			get => testConnectionCommand;
			set => testConnectionCommand = value;
		}

		public string UpdateInterval
		{
			get => updateInterval;
			set
			{
				if (updateInterval == value)
					return;

				updateInterval = value;
				OnPropertyChanged(nameof(UpdateInterval));
			}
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
			get => connectionStatusVisible;
			set
			{
				if (connectionStatusVisible == value)
					return;

				connectionStatusVisible = value;
				OnPropertyChanged(nameof(ConnectionStatusVisible));
			}
		}

		public bool IsAuthSuccess
		{
			get => isAuthSuccess;
			set
			{
				if (isAuthSuccess == value)
					return;

				isAuthSuccess = value;
				OnPropertyChanged(nameof(IsAuthSuccess));
			}
		}

		public Exception Error
		{
			get => error;
			set
			{
				if (error == value)
					return;

				error = value;
				OnPropertyChanged(nameof(Error));
			}
		}

		public bool NoCalendarsSelectedMessageVisible
		{
			get => noCalendarsSelectedMessageVisible;
			set
			{
				if (noCalendarsSelectedMessageVisible == value)
					return;

				noCalendarsSelectedMessageVisible = value;
				OnPropertyChanged(nameof(NoCalendarsSelectedMessageVisible));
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

		public Office365CalendarViewModelItem[] CalendarList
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

		public AddExchangeCalendarSourceTimelineViewModel(ITimelineFactory timelineFactory, Office365Credentials credentials,
			Office365Authentication authentication, Office365CalendarService office365CalendarService)
		{
			this.timelineFactory = timelineFactory;
			this.credentials = credentials;
			this.authentication = authentication;
			this.office365CalendarService = office365CalendarService;

			Name = Translation.Current[TranslationKeys.ExchangeCalendar];
			Title = Translation.Current[TranslationKeys.ExchangeCalendar];

			// The interval is kept as text for binding and is checked only when moving on, in
			// CanMoveToNextPageInternal.
			UpdateInterval = TranslationKeys.DefaultUpdateInterval;
			HelpTopic = WebTopics.HelpAddExchangeTimeline;
			IsAuthSuccess = false;

			TestConnectionCommand = new DelegateCommand(ConnectAndRetrieveCalendars) { CanExecute = true };
			ConnectionErrorHelpTopic = WebTopics.AuthenticationIssues;
		}

		public override void OnViewLoaded(bool isReloaded)
		{
			base.OnViewLoaded(isReloaded);

			if (State.EditedTimeline != null)
			{
				var timeline = (ExchangeCalendarTimeline)State.EditedTimeline;

				Title = string.IsNullOrEmpty(State.EditedTimeline.DisplayName)
					? Translation.Current[TranslationKeys.ExchangeCalendar]
					: State.EditedTimeline.DisplayName;

				var interval = State.EditedTimeline.UpdateInterval;
				// The saved interval is shown as seconds in invariant culture, so a 5 minute
				// interval becomes "300", which int.TryParse later reads back.
				UpdateInterval = interval.TotalSeconds.ToString(System.Globalization.CultureInfo.InvariantCulture);

				// Stored credentials are copied into the shared Office365Credentials only when the
				// timeline holds an access token; otherwise the current global credentials stay as
				// they are.
				if (timeline.AccessToken != null)
					credentials.SetGlobalCredentialsFromTimelineOptions(timeline);

				shouldCheckSoftAuthentication = true;
				// ConnectAndRetrieveCalendars returns to this caller at its first await, so the
				// command is disabled while the attempt runs; the catch block enables it again on
				// failure.
				ConnectAndRetrieveCalendars();
				TestConnectionCommand.CanExecute = false;
			}
		}

		/// <summary>
		/// Being async void, it must catch every exception itself, since no caller can observe
		/// them. ConfigureAwait(false) lets code after the awaits run off the UI thread, which is
		/// why the catch block sets CanExecute through the dispatcher.
		/// </summary>
		private async void ConnectAndRetrieveCalendars()
		{
			try
			{
				Error = null;

				ConnectionStatusVisible = false;
				NoCalendarsSelectedMessageVisible = false;

				IsRefreshing = true;

				// A new source is created for each attempt so that OnCancel cancels only the token
				// of the current refresh.
				cancellationTokenSource = new CancellationTokenSource();

				ShowCancelButton = true;

				await authentication.RefreshTokenSilentlyAsync(shouldAuthenticate: !shouldCheckSoftAuthentication, cancellationTokenSource.Token).ConfigureAwait(false);

				await GetCalendars()
					.ConfigureAwait(false);

				// Reached only if both the token refresh and the calendar fetch finished without
				// throwing.
				IsAuthSuccess = true;
			}
			catch (Exception exception)
			{
				Error = exception;
				ConnectionStatusVisible = true;
				shouldCheckSoftAuthentication = false;
				Application.Current.Dispatcher.Invoke(() => TestConnectionCommand.CanExecute = true);
				ApplicationLog.WriteError(exception);
				CalendarListVisible = false;
				IsAuthSuccess = false;
			}
			finally
			{
				ShowCancelButton = false;
				IsRefreshing = false;
				cancellationTokenSource = null;
			}
		}

		/// <summary>
		/// Replaces CalendarList with the fetched calendars and, for an edited timeline, ticks
		/// those whose Id is in SelectedCalendars. For example, with saved ids {a, c} and fetched
		/// calendars a and b, only a is ticked, and c is dropped on the next save.
		/// </summary>
		private async Task GetCalendars()
		{
			var editedTimeline = (ExchangeCalendarTimeline)State.EditedTimeline;
			CalendarList = await office365CalendarService.GetCalendarViewModelItems();

			if (editedTimeline != null)
			{
				if (editedTimeline.SelectedCalendars != null)
					CalendarList.Each(item =>
					{
						if (editedTimeline.SelectedCalendars.Contains(item.Id))
							item.IsChecked = true;
					});
			}

			CalendarListVisible = true;
		}

		public override Task<bool> CanMoveToNextPage()
		{
			// Workaround for method being executed on a diffrent thread
			return Task.Run(() => CanMoveToNextPageInternal());
		}

		/// <summary>
		/// Runs on the UI thread through the dispatcher because it changes bound properties and may
		/// show a message box. A non-numeric interval such as "abc" is replaced with the default
		/// before saving. On failure the connection status panel is shown unless the cause was the
		/// no-calendars message, which has its own indicator.
		/// </summary>
		private bool CanMoveToNextPageInternal()
		{
			return Application.Current.Dispatcher.Invoke(() =>
			{
				if (string.IsNullOrEmpty(UpdateInterval) || !int.TryParse(UpdateInterval, out _))
				{
					UpdateInterval = TranslationKeys.DefaultUpdateInterval;
				}

				if (!TryAddingTimelines())
				{
					ConnectionStatusVisible = !NoCalendarsSelectedMessageVisible;
					return false;
				}

				return true;
			});
		}

		private int GetColor()
		{
			// Edited timelines keep their color, and new ones get a fixed RGB default.
			return State.EditedTimeline != null
				? ((ExchangeCalendarTimeline)State.EditedTimeline).Color
				: ColorHelper.RgbValuesToColor(95, 161, 78);
		}

		/// <summary>
		/// Fields are written straight onto the edited timeline object before the calendar check.
		/// If that check fails, those changes stay on the object, but State.UpdateTimeline is not
		/// called.
		/// </summary>
		private bool TryAddingTimelines()
		{
			try
			{
				ExchangeCalendarTimeline timeline;
				if (State.EditedTimeline == null)
				{
					timeline = (ExchangeCalendarTimeline)timelineFactory.Create(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, ExchangeCalendarLoaderPluginConstants.TimelineTypeName);
					timeline.SourceTypeName = ExchangeCalendarLoaderPluginConstants.SourceTypeName;
				}
				else
					timeline = (ExchangeCalendarTimeline)State.EditedTimeline;

				timeline.DisplayName = string.IsNullOrEmpty(Title)
					? Translation.Current[TranslationKeys.PlannedTimelineName]
					: Title;

				// An empty value falls back to the default seconds. Otherwise the value must parse
				// as int, which CanMoveToNextPageInternal has ensured; for example "600" gives 10
				// minutes.
				timeline.UpdateInterval = TimeSpan.FromSeconds(string.IsNullOrEmpty(UpdateInterval)
					? TranslationKeys.DefaultUpdateIntervalSeconds
					: int.Parse(UpdateInterval));

				timeline.Color = GetColor();
				timeline.SerializedTokenCacheFormat = credentials.SerializedTokenCacheFormat;

				timeline.ValidUntilUtc = SharedDateTimeHelper.FormatIso8601(credentials.ValidUntilUtc);

				if (credentials.SerializedTokenCache != null)
					timeline.SerializedTokenCache = credentials.SerializedTokenCache.Select(d => (int)d).ToArray();

				timeline.AccessToken = credentials.AccessToken;
				// Removes any old entries under the credentials' user and token keys, so the token
				// data is held only in the typed fields set above.
				timeline.Properties.TryRemove(Office365Credentials.UserPropertyKey, out _);
				timeline.Properties.TryRemove(Office365Credentials.TokenPropertyKey, out _);
				timeline.SourceAddress = "";

				// CalendarList is null until a connection succeeds, and it is treated as empty
				// here so the no-calendars message is shown instead of a NullReferenceException.
				var checkedItems = (CalendarList ?? new Office365CalendarViewModelItem[0]).Where(c => c.IsChecked).ToArray();

				if (checkedItems.Any() == false)
				{
					ViewHelper.ShowMessage(Application.Current.MainWindow,
						Translation.Current[TranslationKeys.NoCalendarSelected],
						Translation.Current[TranslationKeys.SelectCalendars],
						MessageButtons.Ok);

					NoCalendarsSelectedMessageVisible = true;
					return false;
				}

				NoCalendarsSelectedMessageVisible = false;
				// Only the ids of the ticked calendars are stored, replacing any earlier
				// selection.
				timeline.SelectedCalendars = checkedItems.Select(c => c.Id).ToArray();

				if (State.EditedTimeline == null)
					State.AddTimeline(timeline);
				else
					State.UpdateTimeline(timeline);
			}
			catch (Exception exception)
			{
				// Any failure while building the timeline marks authentication as failed and
				// exposes the exception through Error for the view.
				IsAuthSuccess = false;
				Error = exception;
				return false;
			}

			return true;
		}

		public override WizardModel<TimelineEditorWizardState> GetNextPage()
		{
			return null;
		}

		public override bool IsLastPage => true;

		/// <summary>
		/// Acts only while a connection attempt is running: it cancels the token given to
		/// RefreshTokenSilentlyAsync and closes the wizard as cancelled. With no attempt running,
		/// it does nothing.
		/// </summary>
		protected override void OnCancel()
		{
			if (cancellationTokenSource != null)
			{
				cancellationTokenSource.Cancel();
				cancellationTokenSource.Dispose();
				base.OnCloseRequested(MessageButtons.Cancel);
			}
		}
	}
}
