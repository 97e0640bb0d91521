using System.ComponentModel;

namespace FindDuplicates
{
    /// <summary>
    /// An item of the sort popup: its title and whether it is the chosen one.
    /// </summary>
    public class SortPopupItemBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private bool _isChecked;

        public string Title { get; }

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked != value)
                {
                    _isChecked = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsChecked)));
                }
            }
        }

        internal SortPopupItemBase(string title, bool isChecked)
        {
            Title = title;
            _isChecked = isChecked;
        }
    }
}
