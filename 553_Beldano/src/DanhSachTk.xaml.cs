/*
 * A window that lists accounts from the v_dmtkhptt200 view in a grid with check boxes and returns
 * the chosen accounts as a comma-separated string. Checking an account through a check box click,
 * the space key or the preset strAccounts string also sets every account below it through tk_me
 * links and recomputes the state of each account above it. The string is read from the view model
 * when the window closes; cancel first restores the earlier string.
 */
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using DalnoLio;
using SmErrorLib;
using LorlaNor;
using SysLib;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Beldano
{
    /// <summary>
    /// Interaction logic for DanhSachTk.xaml
    /// </summary>
    public partial class DanhSachTk : Form
    {
        /// <summary>
        /// Same list the view model wraps, so state set here shows in the bound grids.
        /// </summary>
        List<AccountViewModel> Accounts = null;
        /// <summary>
        /// Read in Loaded to preselect accounts, and overwritten with the result when the window
        /// closes.
        /// </summary>
        public string strAccounts = string.Empty;

        string[] arrAccount = null;

        public DanhSachTk()
        {
            InitializeComponent();
            DisplayLanguage = StartupBase.M_LAN;
            this.LoadIcon();

            LoadData();

            // Filtering is turned on at background priority, after layout, and any failure is
            // ignored.
            Dispatcher.BeginInvoke(DispatcherPriority.Background,new System.Action(() =>
              {
                  try
                  {
                      GrdDsTk.FieldSettings.AllowRecordFiltering = true;
                  }
                  catch (System.Exception) { }
              }));
        }

        private void DanhSachTk_Loaded(object sender, RoutedEventArgs e)
        {
            if (strAccounts.Trim() != string.Empty)
            {
                // Entries are trimmed before matching, so "111, 131" selects 111 and 131; entries
                // with no matching account are skipped.
                arrAccount = strAccounts.Trim().Split(',');
                for (int i = 0; i < arrAccount.Count(); i++)
                {
                    bool check = false;
                    for (int id = 0; id < Accounts.Count && !check; id++)
                    {
                        if (Accounts[id].tk.Trim() == arrAccount[i].Trim())
                        {
                            Accounts[id].IsChecked = true;
                            IsChecked_Tk_con(Accounts[id].tk, true);
                            IsChecked_Tk_me(Accounts[id].tk_me);
                            check = true;
                        }
                    }
                }
            }
            if (GrdDsTk.Records.Count > 0)
            {
                GrdDsTk.ActiveRecord = GrdDsTk.Records[0] as DataRecord;
                GrdDsTk.Focus();
            }

            // Under language V the ten_tk2 column is hidden, otherwise ten_tk.
            GrdDsTk.FieldLayouts[0].Fields[StartupBase.M_LAN.Equals("V") ? "ten_tk2" : "ten_tk"].Visibility = System.Windows.Visibility.Collapsed;
        }

        private void LoadData()
        {
            try
            {
                DataTable dt = new DataTable();
                SqlCommand cm = new SqlCommand("select * from v_dmtkhptt200 order by so_hieu_tk");
                dt = StartupBase.SysObj.ExcuteReader(cm).Tables[0];
                Accounts = dt.AsEnumerable().Select(v =>new AccountViewModel()
                {
                    tk =  v.Field<string>("so_hieu_tk"),
                    tk_tmp =  v.Field<string>("tk_tmp"),
                    tk_me = v.Field<string>("tk_me"),
                    ten_tk = v.Field<string>("ten_tk"),
                    ten_tk2 = v.Field<string>("ten_tk2")
                }
                ).ToList();
                var viewModel = new CommunityViewModel(Accounts);
                GrdDsTk.DataContext = viewModel;
                Grd111.DataContext = viewModel;
            }
            catch (System.Exception ex) { ErrorLog.CatchMessage(ex); }
        }

        private void GrdDsTk_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            int index = -1;
            if (Keyboard.IsKeyDown(Key.Space))
            {
                // The account is found by the active record's data item, so a sorted grid still
                // toggles it.
                index = Accounts.IndexOf((GrdDsTk.ActiveRecord as DataRecord).DataItem as AccountViewModel);
                // A null (mixed) state becomes false; otherwise the state is flipped, then the
                // change is pushed down and up like a click.
                Accounts[index].IsChecked = (Accounts[index].IsChecked == null) ? false : !Accounts[index].IsChecked;
                
                IsChecked_Tk_con(Accounts[index].tk, Accounts[index].IsChecked);

                IsChecked_Tk_me(Accounts[index].tk_me);
            }
        }

        private void DanhSachTk_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The result the window hands back is whatever strAccounts_N holds at close, including
            // after the cancel handler's restore.
            strAccounts = ((CommunityViewModel)GrdDsTk.DataContext).strAccounts_N;            
        }

        private void Form_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+A and Ctrl+U check and uncheck every account directly, without the cascade,
            // since every account is set anyway.
            if (Keyboard.IsKeyDown(Key.A) && Keyboard.Modifiers == ModifierKeys.Control)
            {
                foreach (AccountViewModel acctvm in this.Accounts)
                {
                    acctvm.IsChecked = true;
                }
            }
            if (Keyboard.IsKeyDown(Key.U) && Keyboard.Modifiers == ModifierKeys.Control)
            {
                foreach (AccountViewModel acctvm in this.Accounts)
                {
                    acctvm.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Walks down the tk_me links: every account whose tk_me equals tk gets ischecked, then the
        /// same runs from that account, so a whole branch is set. The inner loop stops at the first
        /// account with that tk.
        /// </summary>
        private void IsChecked_Tk_con(string tk, bool? ischecked)
        {
            List<AccountViewModel> lst = Accounts.Where(p => p.tk_me == tk).ToList();
            if (lst.Count > 0)
            {
                bool flag;
                foreach (AccountViewModel acct in lst)
                {
                    flag = false;
                    for (int i = 0; i < Accounts.Count && !flag; i++)
                    {
                        if (Accounts[i].tk == acct.tk)
                        {
                            Accounts[i].IsChecked = ischecked;
                            flag = true;
                        }
                    }
                    IsChecked_Tk_con(acct.tk, ischecked);
                }
            }
        }

        /// <summary>
        /// Walks up: counts how many accounts directly under the account whose tk equals tk_me are
        /// checked, sets that account false for none, true for all and null otherwise, then repeats
        /// from its own tk_me until no account matches. With three below and two checked, it
        /// becomes null.
        /// </summary>
        private void IsChecked_Tk_me(string tk_me)
        {
            List<AccountViewModel> parent = Accounts.Where(p => p.tk == tk_me).ToList();            
            List<AccountViewModel> lst;
            int demta = 0;
            bool flag = false;
            if (parent.Count > 0)
            {
                lst = Accounts.Where(p => p.tk_me == parent[0].tk).ToList();                
                foreach(AccountViewModel acct in lst)
                {
                    if (acct.IsChecked == true)
                        demta++;
                }
                for (int i = 0; i < Accounts.Count && !flag; i++)
                {
                    if (Accounts[i].tk == parent[0].tk)
                    {
                        if (demta == 0) Accounts[i].IsChecked = false;
                        else if (demta == lst.Count) Accounts[i].IsChecked = true;
                        else Accounts[i].IsChecked = null;

                        flag = true;
                    }
                }
                IsChecked_Tk_me(parent[0].tk_me);
            }              
        }

        private void chkSelect_Click(object sender, RoutedEventArgs e)
        {
            CheckBox chkSelect = sender as CheckBox;
            // The row's own state is not set here; only the accounts below and above it are
            // updated from the check box value.
            if (chkSelect.Tag == null) return;
            string tk = chkSelect.Tag.ToString();
            List<AccountViewModel> lst = Accounts.Where(p => p.tk == tk).ToList();
            IsChecked_Tk_con(tk, (bool)chkSelect.IsChecked);
            IsChecked_Tk_me(lst[0].tk_me);          
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            this.Close();            
        }

        private void ConfirmGV_OnCancel(object sender, RoutedEventArgs e)
        {            
            ((CommunityViewModel)GrdDsTk.DataContext).strAccounts_N = ((CommunityViewModel)GrdDsTk.DataContext).strAccounts_O;
            this.Close();
        }
    }
}
