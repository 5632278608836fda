/*
 * Holds one account row for a checkable grid: five string fields loaded from data and a
 * three-state IsChecked that raises PropertyChanged, which CommunityViewModel listens to.
 */
using System.ComponentModel;

namespace Beldano
{
    public class AccountViewModel : INotifyPropertyChanged
    {
        private bool? _isChecked = false;

        public bool? IsChecked
        {
            get { return _isChecked;}
            set
            {
                // Skipping equal values means repeated cascades raise no extra change events.
                if (value == _isChecked) return;
                _isChecked = value;
                OnPropertyChanged(nameof(IsChecked));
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
