/*
 * Represents one account row in a check-list: a tri-state IsChecked flag that notifies listeners
 * through INotifyPropertyChanged, plus plain text fields that raise no change events.
 */
using System.ComponentModel;

namespace GLSO33
{
    public class AccountViewModel : INotifyPropertyChanged
    {
        private bool? _isChecked = false;

        public bool? IsChecked
        {
            get { return _isChecked; }
            set
            {
                // Assigning the same value returns early, so listeners such as CommunityViewModel
                // are told only of real changes.
                if (value == _isChecked)
                    return;
                _isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }

        public string tk { get; set; }

        public string tk_tmp { get; set; }

        public string tk_me { get; set; }

        public string ten_tk { get; set; }

        public string ten_tk2 { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
    }
}
