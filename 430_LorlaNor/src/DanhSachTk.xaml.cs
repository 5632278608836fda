using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SmErrorLib;
using JalroTra;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Controls;
using Infragistics.Windows.Helpers;
using Smdmlog;
using System.Windows.Controls.Primitives;

namespace LorlaNor
{
    /// <summary>
    /// Interaction logic for DanhSachTk.xaml
    /// </summary>
    public partial class DanhSachTk : Form
    {
        List<AccountViewModel> Accounts;
        public string strAccounts = string.Empty;
        string[] arrAccount;
        public DanhSachTk()
        {
            InitializeComponent();
            LoadData();
        }

        #region Event

        #region Form

        private void DanhSachTk_Loaded(object sender, RoutedEventArgs e)
        {
            if (strAccounts.Trim() != string.Empty)
            {
                // Preselects the codes passed in before the form shows; each code is matched after
                // trimming, so "111, 112" works, and a code with no matching account is ignored.
                arrAccount = strAccounts.Trim().Split(',');
                for (int i = 0; i < arrAccount.Count(); i++)
                {
                    bool check = false;
                    for (int id = 0; id < Accounts.Count && !check; id++)
                    {
                        if (Accounts[id].tk.Trim() == arrAccount[i].Trim())
                        {
                            Accounts[id].IsChecked = true;
                            // Ticks the whole subtree first, then walks up so every ancestor is
                            // recomputed as checked, unchecked or partial.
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

            // Only one name column is shown: when the language is "V" the second name is hidden,
            // otherwise the first.
            GrdDsTk.FieldLayouts[0].Fields[StartupBase.M_LAN.Equals("V") ? "ten_tk2" : "ten_tk"].Visibility = System.Windows.Visibility.Collapsed;

        }

        private void LoadData()
        {
            #region Try - Catch

            try
            {
                #region Data

                SqlCommand sqlInv = new SqlCommand("select * from v_GLSO31_DMTK order by tk");
                DataTable dtbInv = Sql.ExcuteReader(sqlInv).Tables[0];
                Accounts = dtbInv.AsEnumerable()
                .Select(v => new AccountViewModel
                {
                    tk = v.Field<String>("tk"),
                    tk_tmp = v.Field<String>("tk_tmp"),
                    tk_me = v.Field<String>("tk_me"),
                    ten_tk = v.Field<String>("ten_tk"),
                    ten_tk2 = v.Field<String>("ten_tk2")
                })
                .ToList();
                // The grid binds to Accounts through this wrapper, so the same AccountViewModel
                // objects are edited by the handlers below.
                GrdDsTk.DataContext = new CommunityViewModel(Accounts);

                #endregion
            }
            catch (Exception message)
            {
                ErrorLog.CatchMessage(message);
            }
            #endregion
        }

        #endregion

        #region grdMain

        private void GrdDsTk_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            int index = -1;
            if (Keyboard.IsKeyDown(Key.Space))
            {
                index = Accounts.IndexOf((GrdDsTk.ActiveRecord as DataRecord).DataItem as AccountViewModel);
                // A partial (null) state counts as checked here, so Space turns a partial parent
                // into unchecked.
                Accounts[index].IsChecked = !(Accounts[index].IsChecked ?? true);
                IsChecked_Tk_con(Accounts[index].tk, Accounts[index].IsChecked);
                IsChecked_Tk_me(Accounts[index].tk_me);
            }
        }

        private void DanhSachTk_Closing(object sender, CancelEventArgs e)
        {
            string strAccout = "";
            strAccounts = "";
            for (int i = 0; i < Accounts.Count; i++)
            {
                // A parent in the partial state is not exported; only fully checked rows are
                // considered.
                if (Accounts[i].IsChecked == true && Accounts[i].IsChecked != null)
                {
                    strAccout = GetStringAccount(Accounts[i]);
                    if (strAccout != "")
                    {
                        // Builds ", a, b"; the leading comma is removed below, so "111, 112" comes
                        // out.
                        strAccounts = strAccounts + ", " + strAccout.Trim();
                    }
                }
            }
            if (strAccounts != string.Empty)
            {
                // Substring(1) drops the first comma and Trim drops the space after it.
                strAccounts = strAccounts.Substring(1).Trim();
            }
        }

        #endregion

        #region Form
        private void Form_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.A) && Keyboard.Modifiers == ModifierKeys.Control)
            {
                // Select all and clear all set every row directly, so parent and child states stay
                // consistent without recomputation.
                foreach (AccountViewModel acc in Accounts)
                {
                    acc.IsChecked = true;
                }
            }

            if (Keyboard.IsKeyDown(Key.U) && Keyboard.Modifiers == ModifierKeys.Control)
            {
                foreach (AccountViewModel acc in Accounts)
                {
                    acc.IsChecked = false;
                }
            }

        }
        #endregion

        #region chkSelect

        /// <summary>
        /// Applies the state to every descendant, depth first, by matching tk_me against the parent
        /// code.
        /// </summary>
        private void IsChecked_Tk_con(string tk, bool? ischecked)
        {
            List<AccountViewModel> Accounts_con = Accounts.Where(p => p.tk_me == tk).ToList();
            if (Accounts_con.Count > 0)
            {
                foreach (AccountViewModel Account in Accounts_con)
                {
                    bool check = false;
                    for (int j = 0; j < Accounts.Count && !check; j++)
                    {
                        if (Accounts[j].tk == Account.tk)
                        {
                            Accounts[j].IsChecked = ischecked;
                            check = true;
                        }
                    }
                    IsChecked_Tk_con(Account.tk, ischecked);
                }
            }
        }

        /// <summary>
        /// Recomputes a parent from its direct children: none checked gives false, all checked
        /// gives true, otherwise null (partial); then repeats for the grandparent up to the root.
        /// </summary>
        private void IsChecked_Tk_me(string tk_me)
        {
            List<AccountViewModel> parent = Accounts.Where(p => p.tk == tk_me).ToList();
            if (parent.Count > 0)
            {
                List<AccountViewModel> Accounts_con = Accounts.Where(p => p.tk_me == parent[0].tk).ToList();
                int count = 0;
                foreach (AccountViewModel Account in Accounts_con)
                {
                    // Partial children count as not checked, so a parent with one partial child
                    // and nothing else becomes partial.
                    if (Account.IsChecked == true && Account.IsChecked != null)
                    {
                        count++;
                    }
                }
                bool check = false;
                for (int j = 0; j < Accounts.Count && !check; j++)
                {
                    if (Accounts[j].tk == parent[0].tk)
                    {
                        if (count == 0)
                        {
                            Accounts[j].IsChecked = false;
                        }
                        else if (count == Accounts_con.Count)
                        {
                            Accounts[j].IsChecked = true;
                        }
                        else
                        {
                            Accounts[j].IsChecked = null;
                        }
                        check = true;
                    }
                }
                // Recursion stops when tk_me names no loaded account, as at a top-level account.
                IsChecked_Tk_me(parent[0].tk_me);
            }
        }

        private void chkSelect_Click(object sender, RoutedEventArgs e)
        {
            CheckBox check = sender as CheckBox;
            if (check.Tag == null) return;
            string tk = check.Tag.ToString();
            List<AccountViewModel> Account = Accounts.Where(p => p.tk == tk).ToList();
            // The binding has already written the new value to IsChecked, so only the related rows
            // need updating here.
            IsChecked_Tk_con(tk, check.IsChecked.Value);
            IsChecked_Tk_me(Account[0].tk_me);
        }

        private string GetStringAccount(AccountViewModel Account)
        {
            // If the parent is fully checked, the child is left out so that only the highest
            // checked code is returned. With parent 111 and children 1111 and 1112 all ticked, the
            // result is "111".
            string str = Account.tk;
            List<AccountViewModel> parent = Accounts.Where(p => p.tk == Account.tk_me).ToList();
            if (parent.Count > 0)
            {
                if (parent[0].IsChecked == true && parent[0].IsChecked != null)
                {
                    str = "";
                }
            }
            return str;

        }
        #endregion
        #endregion


    }
}
