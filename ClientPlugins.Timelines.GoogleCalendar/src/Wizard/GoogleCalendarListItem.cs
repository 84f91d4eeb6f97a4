using System.ComponentModel;
using System.Windows.Media;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard;

/// <summary>A calendar of the wizard's list, checked where the timeline shows it.</summary>
public class GoogleCalendarListItem : INotifyPropertyChanged
{
    private bool _isChecked;
    public bool IsChecked
    {
        get
        {
            return _isChecked;
        }
        set
        {
            if (_isChecked == value)
                return;
            _isChecked = value;
            PropertyChanged(this, new PropertyChangedEventArgs(nameof(IsChecked)));
        }
    }

    public string Id { get; set; } = "";

    public string? Summary { get; set; }

    public string? Description { get; set; }

    public SolidColorBrush? BackgroundColor { get; set; }

    public event PropertyChangedEventHandler PropertyChanged = (s, e) => { };
}
