// Stand-in for the host application's wizard (WPF): the page models, the state that they edit, the view base and the
// help topics. The wizard itself, which shows the pages, is the host's and isn't here.
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Finkit.ManicTime.Client.Main.Views
{
    using Finkit.ManicTime.Plugins.Timelines;

    public enum MessageButtons
    {
        Ok,
        Cancel,
    }

    /// <summary>The timelines that a timeline wizard adds or changes.</summary>
    public class TimelineEditorWizardState
    {
        public Timeline? EditedTimeline { get; set; }

        public List<Timeline> AddedTimelines { get; } = [];

        public List<Timeline> UpdatedTimelines { get; } = [];

        public void AddTimeline(Timeline timeline) => AddedTimelines.Add(timeline);

        public void UpdateTimeline(Timeline timeline) => UpdatedTimelines.Add(timeline);
    }

    /// <summary>A page of a wizard.</summary>
    public abstract class WizardModel<TState> : INotifyPropertyChanged where TState : class
    {
        private bool isRefreshing;
        private bool showCancelButton;

        public event PropertyChangedEventHandler? PropertyChanged;

        public event Action<MessageButtons>? CloseRequested;

        public string? Name { get; set; }

        public string? HelpTopic { get; set; }

        public TState State { get; set; } = null!;

        public Window? WindowHost { get; set; }

        public bool IsRefreshing
        {
            get => isRefreshing;
            set
            {
                isRefreshing = value;
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }

        public bool ShowCancelButton
        {
            get => showCancelButton;
            set
            {
                showCancelButton = value;
                OnPropertyChanged(nameof(ShowCancelButton));
            }
        }

        public abstract bool IsLastPage { get; }

        public virtual void OnViewLoaded(bool isReloaded)
        {
        }

        public abstract Task<bool> CanMoveToNextPage();

        public abstract WizardModel<TState>? GetNextPage();

        protected virtual void OnCancel()
        {
        }

        protected void OnCloseRequested(MessageButtons result) => CloseRequested?.Invoke(result);

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public class ViewControl : UserControl
    {
    }

    public static class ViewHelper
    {
        public static void ShowError(Window? owner, Exception? error)
        {
            if (error != null)
                MessageBox.Show(owner!, error.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public static void ShowMessage(Window owner, string message, string caption, MessageButtons buttons) =>
            MessageBox.Show(owner, message, caption, buttons == MessageButtons.Ok ? MessageBoxButton.OK : MessageBoxButton.OKCancel);
    }
}

namespace Finkit.ManicTime.Common.Core
{
    public class DelegateCommand : ICommand
    {
        private readonly Action execute;
        private bool canExecute = true;

        public DelegateCommand(Action execute) => this.execute = execute;

        public event EventHandler? CanExecuteChanged;

        public bool CanExecute
        {
            get => canExecute;
            set
            {
                canExecute = value;
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        bool ICommand.CanExecute(object? parameter) => CanExecute;

        public void Execute(object? parameter) => execute();
    }
}

namespace Finkit.ManicTime.Client.Views
{
    public static class WebTopics
    {
        public const string HelpAddGoogleTimeline = "help/add-google-calendar-timeline";

        public const string HelpAddExchangeTimeline = "help/add-exchange-calendar-timeline";

        public const string AuthenticationIssues = "help/authentication-issues";
    }
}
