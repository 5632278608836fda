/*
 * Wraps a list of AccountViewModel rows and derives one combined check state for a select-all box.
 * Any row's IsChecked change re-raises AllAccountsAreChecked, and setting that property pushes one
 * value into every row.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace GLSO33
{
    public class CommunityViewModel : INotifyPropertyChanged
    {
        private List<AccountViewModel> _Accounts;

        public CommunityViewModel(List<AccountViewModel> accounts)
        {
            Accounts = accounts;
            foreach (AccountViewModel account in accounts)
            {
                // Only rows in the list passed here get handlers; a list assigned later through
                // Accounts is not subscribed.
                account.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == "IsChecked")
                        OnPropertyChanged("AllAccountsAreChecked");
                };
            }
        }

        public List<AccountViewModel> Accounts
        {
            get { return _Accounts; }
            set
            {
                if (value == _Accounts)
                    return;
                _Accounts = value;
                OnPropertyChanged("Accounts");
            }
        }

        public bool? AllAccountsAreChecked
        {
            get
            {
                // Returns the first row's state when every row matches, and null otherwise or for
                // an empty list. For rows true, true, false, state becomes true, then the false
                // row resets it to null and the loop stops.
                bool? state = null;
                for (int i = 0; i < Accounts.Count; i++)
                {
                    if (i == 0)
                    {
                        state = Accounts[0].IsChecked;
                    }
                    else if (state != Accounts[i].IsChecked)
                    {
                        state = null;
                        break;
                    }
                }
                return state;
            }
            set
            {
                // Null, the mixed state, is ignored; setting each row fires its IsChecked event,
                // which re-raises this property.
                if (!value.HasValue)
                    return;
                foreach (AccountViewModel account in Accounts)
                    account.IsChecked = value.Value;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
    }
}
