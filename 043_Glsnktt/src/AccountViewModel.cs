/*
 * Holds per-account checkbox rows and a parent model that folds their check states into one
 * tri-state value. An AccountViewModel raises PropertyChanged only when IsChecked really changes.
 * CommunityViewModel subscribes to each row given to its constructor and re-announces
 * AllAccountsAreChecked whenever a row's IsChecked changes, so a bound "select all" box follows
 * the rows. Setting AllAccountsAreChecked pushes the value down to every row, and each changed row
 * then notifies the parent in turn.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Glsnktt
{
    public class AccountViewModel : INotifyPropertyChanged
    {

        /// <summary>
        /// Starts as false rather than null, so a new row counts as unchecked in the aggregate.
        /// </summary>
        private Nullable<bool> _isChecked = false;

        public Nullable<bool> IsChecked
        {
            get { return _isChecked; }
            set
            {
                // An equal value, including null over null, returns early, so no event fires and
                // the parent does not recompute.
                if (value == _isChecked) return;

                _isChecked = value;
                this.OnPropertyChanged("IsChecked");
            }
        }

        private string _Account;

        /// <summary>
        /// This and the other string properties are plain storage and raise no PropertyChanged.
        /// </summary>
        public string tk
        {
            get { return _Account; }
            set { _Account = value; }
        }

        private string _Account_tmp;

        public string tk_tmp
        {
            get { return _Account_tmp; }
            set { _Account_tmp = value; }
        }

        private string _Account_hd;

        public string tk_me
        {
            get { return _Account_hd; }
            set { _Account_hd = value; }
        }

        private string _Ten_Account;

        public string ten_tk
        {
            get { return _Ten_Account; }
            set { _Ten_Account = value; }
        }

        private string _Ten_Account2;

        public string ten_tk2
        {
            get { return _Ten_Account2; }
            set { _Ten_Account2 = value; }
        }

        #region (Implement) INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The null check skips raising the event when nothing has subscribed.
        /// </summary>
        private void OnPropertyChanged(string prop)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }

        #endregion
    }

    public class CommunityViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Only rows in the list passed here are subscribed; rows added to it later, or a list
        /// assigned through Accounts afterwards, are not hooked.
        /// </summary>
        public CommunityViewModel(List<AccountViewModel> accounts)
        {
            this.Accounts = accounts;


            foreach (AccountViewModel c in accounts)
                c.PropertyChanged +=
                    delegate(object sender, PropertyChangedEventArgs e)
                    {
                        // Changes to any other row property are ignored by the aggregate.
                        if (e.PropertyName == "IsChecked") OnPropertyChanged("AllAccountsAreChecked");
                    };
        }

        private List<AccountViewModel> _Accounts;

        public List<AccountViewModel> Accounts
        {
            get { return this._Accounts; }

            set
            {
                if (value == _Accounts) return;

                _Accounts = value;
                this.OnPropertyChanged("Accounts");
            }
        }

        /// <summary>
        /// Returns the shared state when all rows agree, otherwise null: rows true, true give true;
        /// true, false give null; an empty list gives null because the loop never runs.
        /// </summary>
        public Nullable<bool> AllAccountsAreChecked
        {
            get
            {
                Nullable<bool> checkedState = null;

                for (int i = 0; i < Accounts.Count; i++)
                {
                    if (i == 0)
                    {
                        checkedState = Accounts[0].IsChecked;
                        continue;
                    }

                    if (checkedState != Accounts[i].IsChecked)
                    {
                        checkedState = null;
                        break;
                    }
                }

                return checkedState;
            }
            set
            {
                // A null from a three-state checkbox is ignored, so reaching the indeterminate
                // state changes no rows.
                if (value == null) return;

                // Each row that changes raises its own event, so the parent announces
                // AllAccountsAreChecked once per changed row.
                foreach (AccountViewModel c in Accounts) c.IsChecked = value.Value;
            }
        }

        #region (Implement) INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string prop)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }

        #endregion
    }
}
