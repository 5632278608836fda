/*
 * Holds account rows for a checkbox list and derives a tri-state "all checked" value from them.
 * Each AccountViewModel raises PropertyChanged only when its IsChecked actually changes.
 * CommunityViewModel listens to every account passed to its constructor and reports
 * AllAccountsAreChecked as changed whenever any of them raises IsChecked, so a bound header
 * checkbox re-reads the getter. Writing true or false to AllAccountsAreChecked pushes that value
 * into every account, which in turn fires those change events.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace TT133gltctmTSCDTTT
{
    public class CommunityViewModel : INotifyPropertyChanged
    {
        private List<AccountViewModel> _Accounts;

        public CommunityViewModel(List<AccountViewModel> accounts)
        {
            this.Accounts = accounts;
            foreach (AccountViewModel Accounts in accounts)
            {
                // Only the accounts in the constructor's list are subscribed, and the handler
                // ignores other property names.
                Accounts.PropertyChanged += delegate(object sender, PropertyChangedEventArgs e)
                {
                    if (e.PropertyName == "IsChecked")
                        this.OnPropertyChanged("AllAccountsAreChecked");
                };
            }
        }

        public List<AccountViewModel> Accounts
        {
            get { return this._Accounts; }
            set
            {
                if (value != this._Accounts)
                {
                    this._Accounts = value;
                    this.OnPropertyChanged("Accounts");
                }
            }
        }

        public bool? AllAccountsAreChecked
        {
            get
            {

                bool? value = null;

                // The first account sets the candidate value and any later mismatch yields null.
                // Example: true, true, false gives null; true, true gives true; an empty list
                // gives null.
                for (int i = 0; i < Accounts.Count; i++)
                {
                    if (i == 0)
                    {
                        value = Accounts[0].IsChecked;
                    }
                    else
                    {
                        if (value != Accounts[i].IsChecked)
                        {
                            value = null;
                            break;
                        }
                    }

                }
                return value;
            }

            set
            {
                // Null is the indeterminate state, which cannot be applied to the accounts, so it
                // is ignored.
                if (!value.HasValue)
                    return;

                foreach (AccountViewModel Account in this.Accounts)

                    Account.IsChecked = value.Value;
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string prop)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
        #endregion
    }


    public class AccountViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts unchecked; null stands for a partly checked state.
        /// </summary>
        private bool? _isChecked = false;

        public bool? IsChecked
        {
            get { return _isChecked; }
            set
            {
                // Skipping equal values keeps redundant notifications from firing.
                if (value == this._isChecked)
                    return;
                this._isChecked = value;
                this.OnPropertyChanged("IsChecked");
            }
        }

        public string tk { get; set; }
        public string tk_tmp { get; set; }
        public string tk_me { get; set; }
        public string ten_tk { get; set; }
        public string ten_tk2 { get; set; }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string prop)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
        #endregion
    }
}
