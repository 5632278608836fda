/*
 * Holds one account row for a checkable list. Only IsChecked raises PropertyChanged; the string
 * fields are plain storage with no notification, so bound views are not refreshed if those fields
 * change after binding.
 */
namespace GLSNKBH {
    using System;
    using System.ComponentModel;

    public class AccountViewModel : INotifyPropertyChanged {

        private Nullable<bool> _isChecked = false;
        public Nullable<bool> IsChecked {
            get { return _isChecked; }
            set {
                // Equal values, null to null included, return early, so listeners such as
                // CommunityViewModel hear only about real changes.
                if (value == _isChecked) return;
                _isChecked = value;
                this.OnPropertyChanged("IsChecked");
            }
        }

        private string _tk;
        public string tk { get => _tk; set => _tk = value; }

        private string _tk_tmp;
        public string tk_tmp { get => _tk_tmp; set => _tk_tmp = value; }

        private string _tk_me;
        public string tk_me { get => _tk_me; set => _tk_me = value; }

        private string _ten_tk;
        public string ten_tk { get => _ten_tk; set => _ten_tk = value; }

        private string _ten_tk2;
        public string ten_tk2 { get => _ten_tk2; set => _ten_tk2 = value; }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string prop) {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }

        #endregion
    }
}
