/*
 * Wizard page model for adding or editing a Google Calendar timeline. When adding, the user runs
 * AuthorizeCommand, which gets an OAuth credential for a newly generated timeline key and then
 * loads that key's calendar list. When editing, the list is loaded when the view loads, using the
 * existing timeline's key, and the timeline's saved calendars are pre-checked. CanMoveToNextPage
 * runs on the UI dispatcher: it builds a new timeline or reuses the edited one, stores the checked
 * calendar ids on it, and adds or updates it in the wizard state. Authorize, RefreshConnection and
 * OnCancel share the credential and cancellation token source fields.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
    public class AddGoogleCalendarTimelineViewModel
        : WizardModel<TimelineEditorWizardState>
    {
	    private readonly ITimelineFactory timelineFactory;
	    private readonly GoogleCalendarService googleCalendarService;
	    private DelegateCommand authorizeCommand;
	    public DelegateCommand AuthorizeCommand
	    {
		    get { return this.authorizeCommand; }
		    private set { this.authorizeCommand = value; }
	    }
	    private string title;
	    /// <summary>
	    /// Generated once per instance and used both to request credentials and calendars and as
	    /// the new timeline's key, so what was authorized matches the timeline created later.
	    /// </summary>
	    private readonly string timelineKey = Guid.NewGuid().ToString();

	    public string Title
	    {
		    get { return this.title; }
		    set
		    {
			    if (this.title == value) return;
			    this.title = value;
			    this.OnPropertyChanged("cl-gcals45s4");
		    }
	    }

		private bool connectionStatusVisible;

	    public bool ConnectionStatusVisible
	    {
		    get { return this.connectionStatusVisible; }
		    set
		    {
			    if (this.connectionStatusVisible == value) return;
			    this.connectionStatusVisible = value;
			    this.OnPropertyChanged("cl-gcals3v16");
			    this.OnPropertyChanged("cl-gcals45s4");
		    }
	    }

		private Exception error;

	    public Exception Error
	    {
		    get { return this.error; }
		    set
		    {
			    if (this.error == value) return;
			    this.error = value;
				// Each assignment of a different value opens an error dialog through the window
				// host before bindings are notified.
				ViewHelper.ShowError(this.WindowHost, this.error);
				this.OnPropertyChanged("cl-gcals3v14");
		    }
	    }

		private GoogleCalendarListItem[] calendarList;

	    public GoogleCalendarListItem[] CalendarList
	    {
		    get { return this.calendarList; }
		    set
		    {
			    if (this.calendarList == value) return;
			    this.calendarList = value;
			    this.OnPropertyChanged("cl-gcals427u");
		    }
	    }

		private bool calendarListVisible;

	    public bool CalendarListVisible
	    {
		    get { return this.calendarListVisible; }
		    set
		    {
			    if (this.calendarListVisible == value) return;
			    this.calendarListVisible = value;
			    this.OnPropertyChanged("cl-gcals427t");
		    }
	    }

		private string connectionErrorHelpTopic;
	    private Google.Apis.Auth.OAuth2.UserCredential credential;

	    public string ConnectionErrorHelpTopic
	    {
		    get { return this.connectionErrorHelpTopic; }
		    set
		    {
			    if (this.connectionErrorHelpTopic == value) return;
			    this.connectionErrorHelpTopic = value;
			    this.OnPropertyChanged("cl-gcals427h");
		    }
	    }

		/// <summary>
		/// False when neither an edited timeline nor a credential exists, otherwise true only when
		/// no error is recorded; for example, edit mode with no credential and a null Error gives
		/// true.
		/// </summary>
		public bool ConnectionSuccessful => this.State.EditedTimeline == null && this.credential == null ? false : this.Error == null;
		/// <summary>
		/// Set only while Authorize awaits RefreshConnection, so OnCancel can cancel that request.
		/// </summary>
		private CancellationTokenSource connectionRefreshCancellationTokenSource;

        public AddGoogleCalendarTimelineViewModel(ITimelineFactory timelineFactory, GoogleCalendarService googleCalendarService)
        {
            this.timelineFactory = timelineFactory;
            this.googleCalendarService = googleCalendarService;
            this.Name = Translation.Current["add-google-timeline"];
            this.Title = Translation.Current["add-google-timeline"];
            this.HelpTopic = WebTopics.HelpAddGoogleTimeline;
            this.AuthorizeCommand = new DelegateCommand(this.Authorize);
            this.ConnectionErrorHelpTopic = WebTopics.AuthenticationIssues;
        }

        public override async void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);

            var editMode = this.State.EditedTimeline != null;
            if (editMode)
            {
                this.Title = string.IsNullOrEmpty(this.State.EditedTimeline.DisplayName)
                            ? Translation.Current["cl-gcals45lg"]
                            : this.State.EditedTimeline.DisplayName;
                // OnViewLoaded is async void, so load failures are routed to Error instead of
                // escaping to the dispatcher.
                try
                {
                    await this.RefreshCalendars();
                }
                catch (Exception ex)
                {
                    this.Error = ex;
                }
            }
            // In edit mode authorization is disabled, so calendars always come from the edited
            // timeline's key.
            this.AuthorizeCommand.CanExecute = !editMode;
        }

        private async void Authorize()
        {
            // The outer finally resets the busy flags and drops the token source whatever the
            // outcome, so a later OnCancel finds null and does nothing.
            try
            {
                try
                {
                    this.IsRefreshing = true;
                    this.connectionRefreshCancellationTokenSource = new CancellationTokenSource();
                    this.ShowCancelButton = true;
                    await this.RefreshConnection(this.connectionRefreshCancellationTokenSource.Token);
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception ex)
                {
                    // Clearing the credential makes CanMoveToNextPage refuse to create a new
                    // timeline.
                    this.credential = null;
                    this.Error = ex;
                }
            }
            finally
            {
                this.ShowCancelButton = false;
                this.IsRefreshing = false;
                this.connectionRefreshCancellationTokenSource = null;
            }

            try
            {
                // The list is refreshed even after failed or cancelled authorization, and its own
                // failure is reported separately.
                await this.RefreshCalendars();
            }
            catch (Exception ex)
            {
                this.Error = ex;
            }
            this.OnPropertyChanged("cl-gcals4363");
            this.ConnectionStatusVisible = true;
        }

        private async System.Threading.Tasks.Task RefreshCalendars()
        {
	        // Null when adding; the cast assumes an edited timeline is always a
	        // GoogleCalendarTimeline.
	        var editedGCal = (GoogleCalendarTimeline)this.State.EditedTimeline;
	        if (editedGCal == null)
	        {
		        this.CalendarList = await this.googleCalendarService.GetCalendarList(this.timelineKey);
	        }
			else
	        {
				this.CalendarList = await this.googleCalendarService.GetCalendarList(editedGCal.TimelineKey);
				// Saved ids that no longer appear in the fetched list are simply not matched.
				if (editedGCal.CalendarsToShow != null)
				{
					this.CalendarList.Each(gCal =>
					{
						if (editedGCal.CalendarsToShow.Contains(gCal.Id)) gCal.IsChecked = true;
					});
				}
			}
	        this.CalendarListVisible = true;
        }

        public override async System.Threading.Tasks.Task<bool> CanMoveToNextPage()
        {
            // StartNew moves to a pool thread and Dispatcher.Invoke returns to the UI thread, so
            // property changes and state updates happen there.
            return await System.Threading.Tasks.Task.Factory.StartNew(() => System.Windows.Application.Current.Dispatcher.Invoke(

	            () =>
	            {
		            this.ConnectionStatusVisible = false;

		            GoogleCalendarTimeline timeline;
		            if (this.State.EditedTimeline == null)
		            {
			            // A new timeline needs a credential from Authorize.
			            if (this.credential == null) return false;
			            timeline = (GoogleCalendarTimeline)this.timelineFactory.Create(GoogleCalendarPlugin.TimelineTypeName, "cl-gcals3t9c");
			            timeline.TimelineKey = this.timelineKey;
			            timeline.SourceAddress = "";
			            timeline.SourceTypeName = GoogleCalendarPlugin.SourceTypeName;
		            }
		            else
		            {
						timeline = (GoogleCalendarTimeline)this.State.EditedTimeline;
		            }

		            // An empty title falls back to the translated prompt text.
		            timeline.DisplayName = string.IsNullOrEmpty(this.Title) ? Translation.Current["enter-name"] : this.Title;
		            timeline.UpdateInterval = TimeSpan.FromMinutes(5);
		            // A null list counts as empty; for example, three calendars with one checked
		            // give a one-element array.
		            var selectedCalendars = (this.CalendarList ?? new GoogleCalendarListItem[0]).Where(x => x.IsChecked).ToArray();
		            // With nothing selected the page stays open and shows an error.
		            if (!selectedCalendars.Any())
		            {
			            this.Error = new ArgumentException("cl-gcals427v");
			            this.ConnectionStatusVisible = true;
			            return false;
		            }
		            timeline.CalendarsToShow = selectedCalendars.Select(x => x.Id).ToArray();

		            // The edited timeline was modified in place above, but UpdateTimeline is still
		            // called so the state records the change.
		            if (this.State.EditedTimeline == null)
		            {
			            this.State.AddTimeline(timeline);
		            }
		            else
		            {
			            this.State.UpdateTimeline(timeline);
		            }
		            return true;
	            }));
        }

	    public override WizardModel<TimelineEditorWizardState> GetNextPage()
	    {
			// Returning null together with IsLastPage being true makes this the wizard's final
			// page.
			return null;
	    }

	    public override bool IsLastPage => true;

	    protected override void OnCancel()
        {
            // Only acts while authorization is pending: it cancels the credential request and
            // closes the wizard with Cancel.
            if (this.connectionRefreshCancellationTokenSource != null)
            {
                this.connectionRefreshCancellationTokenSource.Cancel();
				this.connectionRefreshCancellationTokenSource.Dispose();
                this.OnCloseRequested(MessageButtons.Cancel);
            }
        }

	    private async System.Threading.Tasks.Task<bool> RefreshConnection(System.Threading.CancellationToken cancellationToken)
	    {
			// The credential is stored in the field that CanMoveToNextPage and
			// ConnectionSuccessful read.
			this.credential = await this.googleCalendarService.GetCredentialsAsync(this.timelineKey, cancellationToken);
        	return this.credential != null;
	    }
    }
}
