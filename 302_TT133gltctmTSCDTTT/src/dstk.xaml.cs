/*
 * Shows a tree of accounts in a grid with tri-state checkboxes and returns the chosen accounts as
 * a comma-separated string. LoadData reads the rows once and shares one Accounts list with both
 * the grid's CommunityViewModel and every handler here. Checking an account through the space key
 * or a checkbox click first pushes the state down to all descendants (accounts linked through
 * tk_me), then recomputes each ancestor upward. On closing, strAccounts is rebuilt from the
 * checked accounts, leaving out any whose direct parent is also checked.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Data;
using JalroTra;
using Infragistics.Windows.DataPresenter;
using System.Data.SqlClient;
using SmErrorLib;
using LorlaNor;

namespace TT133gltctmTSCDTTT
{
    /// <summary>
    /// Interaction logic for DsTK.xaml
    /// </summary>
    public partial class DsTk : JalroTra.Form
    {
        #region Declare
        /// <summary>
        /// Assigned only in LoadData, either from the query or as an empty list on failure; the
        /// grid and all handlers work on these same objects.
        /// </summary>
        List<AccountViewModel> Accounts = null;
        public string strAccounts = string.Empty;
        string[] arrAccount = null;
        #endregion

        #region Contructor
        public DsTk()
        {
            InitializeComponent();
            this.DisplayLanguage = StartUp.M_LAN;
            LorlaNor.SysFunc.LoadIcon(this);

            LoadData();           
        }
        #endregion

        #region Events

        private void LoadData()
        {
            try
            {
                DataTable dtAccounts = new DataTable();
                SqlCommand cmd = new SqlCommand(@"select * from v_GLSO31_DMTK order by tk");
                dtAccounts = StartUp.SysObj.ExcuteReader(cmd).Tables[0];
                // Each row becomes an account that starts unchecked, keeping the view's order by
                // tk.
                Accounts = dtAccounts.AsEnumerable().Select
                (
                  v => new AccountViewModel
                  {
                      tk = v.Field<String>("tk"),
                      tk_tmp = v.Field<String>("tk_tmp"),
                      tk_me = v.Field<String>("tk_me"),
                      ten_tk = v.Field<String>("ten_tk"),
                      ten_tk2 = v.Field<String>("ten_tk2"),
                  }
                ).ToList();
                GrdDsTk.DataContext = new CommunityViewModel(Accounts);

            }
            catch (Exception ex)
            {
                // If loading fails the error is logged and Accounts is left empty.
                ErrorLog.CatchMessage(ex);
                Accounts = new List<AccountViewModel>();
            }
        }
        private void GrdDsTk_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            int index = -1;
            if (Keyboard.IsKeyDown(Key.Space))
            {
                // The account is found by the record's data item, so sorting or filtering the grid
                // still ticks the right account.
                index = Accounts.IndexOf((GrdDsTk.ActiveRecord as DataRecord).DataItem as AccountViewModel);
                // Cycles the state: true becomes false, false becomes true, and the partial null
                // state becomes false.
                Accounts[index].IsChecked = Accounts[index].IsChecked.HasValue ? !Accounts[index].IsChecked : false;

                // Children are updated before ancestors so that the parent recount sees the new
                // child states.
                IsChecked_Tk_con(Accounts[index].tk, Accounts[index].IsChecked);
                IsChecked_Tk_me(Accounts[index].tk_me);
            }
        }
        private void DsTk_Closing(object sender, CancelEventArgs e)
        {
            string strAccountTemp = "";
            strAccounts = "";
            // Example: checked 111, 1111 (child of 111) and 112 build ", 111, 112", because 1111
            // is skipped by GetStringAccount.
            for (int i = 0; i < Accounts.Count; i++)
            {
                if (Accounts[i].IsChecked == true)
                {
                    strAccountTemp = GetStringAccount(Accounts[i]);
                    if (strAccountTemp != "")
                        strAccounts = strAccounts + ", " + strAccountTemp.Trim();
                }
            }
            // Substring(1) drops the leading comma and Trim the space after it, giving "111, 112".
            if (strAccounts != string.Empty)
                strAccounts = strAccounts.Substring(1).Trim();
        }
        private void Form_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.A) && Keyboard.Modifiers == ModifierKeys.Control)
            {
                // Every account is set directly, so no parent or child propagation is needed.
                foreach (AccountViewModel Account in Accounts)
                    Account.IsChecked = true;
            }
            if (Keyboard.IsKeyDown(Key.U) && Keyboard.Modifiers == ModifierKeys.Control)
            {
                foreach (AccountViewModel Account in Accounts)
                    Account.IsChecked = false;
            }
        }
        #endregion

        #region Function

        private void IsChecked_Tk_con(string tk, bool? ischecked)
        {
            // Children are the accounts whose tk_me equals tk; recursion stops at accounts that
            // have none.
            List<AccountViewModel> acount1 = Accounts.Where(p => p.tk_me == tk).ToList();
            if (acount1.Count > 0)
            {
                foreach (AccountViewModel Account in acount1)
                {
                    bool Update = false;
                    // Updates the first account with the child's tk, then descends into that
                    // child's own children.
                    for (int i = 0; i < Accounts.Count && !Update; i++)
                    {
                        if (Accounts[i].tk == Account.tk)
                        {
                            Accounts[i].IsChecked = ischecked;
                            Update = true;
                        }
                    }
                    
                    IsChecked_Tk_con(Account.tk, ischecked);
                }
            }           
        }
        private void IsChecked_Tk_me(string tk_me)
        {
            // Only the first account matching tk_me is treated as the parent; when none matches,
            // as at the top level, the climb ends.
            List<AccountViewModel> parent = Accounts.Where(p => p.tk == tk_me).ToList();
            List<AccountViewModel> child = null;
            int ischeckedTrue = 0;
            bool Update = false;

            if (parent.Count > 0)
            {
                child = Accounts.Where(p => p.tk_me == parent[0].tk).ToList();
                foreach (AccountViewModel Account in child)
                    if (Account.IsChecked == true) ischeckedTrue++;
                
                for (int i = 0; i < Accounts.Count && !Update; i++)
                {
                    if (Accounts[i].tk == parent[0].tk)
                    {
                        // Example: 3 children with 0 checked gives false, 3 checked gives true,
                        // and 1 or 2 checked gives null.
                        if (ischeckedTrue == 0)
                            Accounts[i].IsChecked = false;
                        else if (ischeckedTrue == child.Count)
                            Accounts[i].IsChecked = true;
                        else
                            Accounts[i].IsChecked = null;
                        Update = true;
                    }
                }
                
                // Continues with the grandparent so the change reaches the top of the tree.
                IsChecked_Tk_me(parent[0].tk_me);
            }
        }
        

        #endregion

        #region Events
        private void chkSelect_Click(object sender, RoutedEventArgs e)
        {
            CheckBox chk = sender as CheckBox;
            // The checkbox Tag carries the account's tk; after the click its IsChecked holds the
            // new state.
            string tk = chk.Tag.ToString();
            
            List<AccountViewModel> account = Accounts.Where(p => p.tk == tk).ToList();
            IsChecked_Tk_con(tk, chk.IsChecked.Value);
            IsChecked_Tk_me(account[0].tk_me);
        }
        #endregion

        #region Support functions

        private string GetStringAccount(AccountViewModel Account)
        {
            string StrAccount = Account.tk;
            List<AccountViewModel> ParentAccount = Accounts.Where(p => p.tk == (Account.tk_me)).ToList();
            if (ParentAccount.Count > 0)
            {
                // A checked parent already stands for its children, so the child is left out of
                // the result.
                if (ParentAccount[0].IsChecked == true)
                    StrAccount = "";
            }
            return StrAccount;
        }
        #endregion

    }
}
