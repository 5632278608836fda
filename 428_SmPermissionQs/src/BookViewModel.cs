/*
 * A checkable list item with three string fields. Its IsChecked setter raises PropertyChanged only
 * when the value really changes, so bound views and listeners refresh only then.
 */
using System.ComponentModel;

namespace SmPermissionQs
{
    public class BookViewModel : INotifyPropertyChanged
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
                // Returning on an equal value keeps listeners from recomputing and rebinding when
                // nothing changed.
                if (value == _isChecked) return;
                _isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }
        public string ma_qs { get; set; }
        public string ten_qs { get; set; }
        public string ten_qs2 { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
    }
}
