/*
 * Holds one account row for a selection grid: its code, indented code, parent code and two names,
 * plus a three-state check flag. Changes to the flag are announced through PropertyChanged.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace COSXLSX.WELMEBEX
{
    public class AccountViewModel : INotifyPropertyChanged
    {
        private bool? _isChecked = false;

        // statndard ViewModel stuff for INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }

        public bool? IsChecked
        {
            get { return _isChecked; }
            set
            {
                // Equal values return early, so re-setting the same state raises no event and
                // listeners are not triggered again.
                if (value == _isChecked) return;
                _isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }
        public string tk { get; set; }
        public string tk_tmp { get; set; }
        public string tk_me { get; set; }
        public string ten_tk { get; set; }
        public string ten_tk2 { get; set; }
    }
}
