/*
 * Wraps the account list for the grid and keeps two derived values in step with each account's
 * IsChecked: a combined state for all accounts and a comma-separated string of checked accounts.
 * Each account's change event raises AllAccountsAreChecked and strAccounts_N, and the view model's
 * own handler rebuilds strAccounts_N when that name is raised.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Beldano
{
    public class CommunityViewModel : INotifyPropertyChanged
    {
        private List<AccountViewModel> _Accounts;
        private string _strAccounts_N = "";
        private string _strAccounts_O = "";

        public CommunityViewModel(List<AccountViewModel> accounts)
        {
            this.Accounts = accounts;
            foreach (AccountViewModel account in accounts)
                account.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == "IsChecked")
                    {
                        this.OnPropertyChanged("AllAccountsAreChecked");
                        this.OnPropertyChanged("strAccounts_N");
                    }
                };

            // This handler is added before any binding can subscribe, and handlers run in that
            // order, so the string is rebuilt before other listeners read it; the strAccounts_N
            // setter raises nothing, so assigning it here does not loop.
            this.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == "strAccounts_N")
                {                    
                    string stravg = "";
                    strAccounts_N = "";
                    for (int i = 0; i < Accounts.Count; i++)
                    {
                        if (Accounts[i].IsChecked == true)
                        {
                            stravg = GetStringAccount(Accounts[i]);
                            if (stravg != "")
                                strAccounts_N = strAccounts_N + ", " + stravg.Trim();
                        }
                    }
                    // Each entry was added with a leading comma, so dropping the first character
                    // turns ", 111, 131" into "111, 131".
                    if (strAccounts_N != string.Empty)
                        strAccounts_N = strAccounts_N.Substring(1).Trim();
                }
            };
        }

        private void DanhSachTk_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }

        /// <summary>
        /// Returns the account's tk, or an empty string when the account whose tk equals this one's
        /// tk_me is checked; with 111 checked and 1111 (tk_me 111) checked, only 111 is listed.
        /// </summary>
        private string GetStringAccount(AccountViewModel Account)
        {
            string tk = Account.tk;
            List<AccountViewModel> lst = Accounts.Where(p => p.tk == Account.tk_me).ToList();
            if (lst.Count > 0)
            {
                if (lst[0].IsChecked == true) tk = "";
            }
            return tk;
        }

        public string strAccounts_O
        {
            get { return _strAccounts_O;}
            set {_strAccounts_O = value;}
        }

        public string strAccounts_N
        {
            get { return _strAccounts_N; }
            set { _strAccounts_N = value; }
        }

        public List<AccountViewModel> Accounts
        {
            get { return _Accounts; }
            set
            {
                if (value == _Accounts) return;
                _Accounts = value;
                OnPropertyChanged(nameof(Accounts));
            }
        }

        /// <summary>
        /// Gives the first account's state when every account matches it, null when any differs,
        /// and null for an empty list.
        /// </summary>
        public bool? AllAccountsAreChecked
        {
            get
            {
                bool? check = null;                
                for (int i = 0; i < Accounts.Count; i++)
                {                   
                    if (i == 0)
                    {
                        check = Accounts[0].IsChecked;
                    }
                    else
                    {
                        if (check != Accounts[i].IsChecked)
                        {
                            check = null;
                            break;
                        }                        
                    }
                }               
                return check;
            }
            set
            {
                // A null value is ignored; true or false is pushed to every account.
                if (value == null) return;

                foreach (var account in Accounts)
                    account.IsChecked = value;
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
