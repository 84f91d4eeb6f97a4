using System.ComponentModel;
using System.Windows.Media;

namespace ClientPlugins.Timelines.ExchangeCalendar;

/// <summary>A calendar of the wizard's list, checked where the timeline shows it.</summary>
public class Office365CalendarViewModelItem : INotifyPropertyChanged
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

    public string Name { get; set; } = "";

    public Color CalendarColor { get; set; }

    public event PropertyChangedEventHandler PropertyChanged = (s, e) => { };
}
