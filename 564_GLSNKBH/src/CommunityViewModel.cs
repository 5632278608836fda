/*
 * Aggregates a list of AccountViewModel items into a three-state "all checked" value, as a
 * select-all checkbox needs. The constructor subscribes to each item's IsChecked notifications and
 * re-raises them as AllAccountsAreChecked, so the aggregate refreshes whenever any item toggles.
 */
namespace GLSNKBH {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    public class CommunityViewModel : INotifyPropertyChanged {
        public CommunityViewModel(List<AccountViewModel> accounts) {
            this.Accounts = accounts;

            // Only the list passed here is subscribed. It must not be null, because enumerating
            // null throws.
            foreach (AccountViewModel m in accounts)
                m.PropertyChanged += delegate (object sender, PropertyChangedEventArgs e) {
                    if (e.PropertyName == "IsChecked") this.OnPropertyChanged("AllAccountsAreChecked");
                };
        }
        private List<AccountViewModel> _Accounts;

        public List<AccountViewModel> Accounts {
            get { return _Accounts; }
            set {
                if (value == _Accounts) return;
                _Accounts = value;
                this.OnPropertyChanged("Accounts");
            }
        }

        public Nullable<bool> AllAccountsAreChecked {
            get {
                Nullable<bool> returnValue = null;
                // Returns the first item's value if every item matches it, otherwise null. For
                // [true, true, false] the third item differs, so the result is null; an empty list
                // also gives null.
                for (int i = 0; i < this.Accounts.Count; i++) {
                    if (i == 0) {
                        returnValue = this.Accounts[0].IsChecked;
                        continue;
                    }

                    if (returnValue != this.Accounts[i].IsChecked) {
                        returnValue = null;
                        break;
                    }
                }

                return returnValue;
            }
            set {
                // Null stands for the mixed state and cannot be pushed down to the items, so it is
                // ignored. True or false is written to every item.
                if (value == null) return;
                foreach (AccountViewModel mi in this.Accounts) mi.IsChecked = value.Value;
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string prop) {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }

        #endregion
    }
}
