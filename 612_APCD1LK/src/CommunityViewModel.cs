/*
 * Combines a list of AccountViewModel items into one tri-state "all checked" value for a
 * select-all control. The constructor subscribes to each item's change event, so any IsChecked
 * change re-announces AllAccountsAreChecked. The getter derives the value from the items, and the
 * setter pushes true or false down to every item, which in turn fires those same notifications.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace APCD1LK
{
    public class CommunityViewModel:INotifyPropertyChanged
    {
        public CommunityViewModel(List<AccountViewModel> accounts)
        {
            this.Accounts = accounts;

            // Only the items in the list passed here are subscribed; a list assigned later through
            // Accounts gets no handlers.
            foreach (AccountViewModel ci in accounts)
                ci.PropertyChanged += delegate(object sender, PropertyChangedEventArgs e)
                {
                    if (e.PropertyName == "IsChecked")
                        OnPropertyChanged("AllAccountsAreChecked");
                };
            

        }

        private List<AccountViewModel> _Accounts;
        public List<AccountViewModel> Accounts
        {
            get { return _Accounts; }
            set
            {
                if (value == _Accounts) return;
                _Accounts = value;

                this.OnPropertyChanged("Accounts");
            }
        }

        public Nullable<Boolean> AllAccountsAreChecked
        {
            get
            {
                Nullable<Boolean> result = default(Nullable<Boolean>);

                // Example: [true, true] gives true, [true, false] turns null at the second item
                // and stops, and an empty list stays null.
                for (int i = 0; i < Accounts.Count; ++i)
                {
                    if (i == 0)
                        result = Accounts[0].IsChecked;
                    else if (result != Accounts[i].IsChecked)
                    {
                        result = default(Nullable<Boolean>);
                        break;
                    }
                }

                return result;
            }
            set
            {
                // A null coming from the view (undetermined) is ignored, so every item keeps its
                // own state.
                if (value.HasValue == false)
                    return;

                // Each assignment that changes an item raises that item's event, so the handler
                // from the constructor re-announces the combined value once per changed item.
                foreach (AccountViewModel ci in Accounts)
                    ci.IsChecked = value.Value;
            }
        }
        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(String prop)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
        #endregion
    }
}
