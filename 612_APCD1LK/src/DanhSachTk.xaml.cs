/*
 * Shows the chart of accounts from v_GLSO31_DMTK as a checkable tree in GrdDsTk and returns the
 * chosen codes as a comma-separated string in strAccounts. Accounts form a hierarchy through
 * tk_me, the parent code. Checking an account checks or clears all its descendants
 * (IsChecked_Tk_con), then recomputes each ancestor as true, false or null for partly checked
 * (IsChecked_Tk_me). The caller sets strAccounts after construction and before the window loads,
 * since DanhSachTk_Loaded pre-checks from it. Closing rewrites strAccounts from the check states.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace APCD1LK
{
    /// <summary>
    /// Interaction logic for DanhSachTk.xaml
    /// </summary>
    public partial class DanhSachTk : JalroTra.Form
    {
        /// <summary>
        /// Loaded once in the constructor and shared by every handler; the grid binds to this same
        /// list, so changing IsChecked here updates the rows.
        /// </summary>
        List<AccountViewModel> Accounts = null;
        public string strAccounts = string.Empty;
        string[] arrAccount = null;
        public DanhSachTk()
        {
            InitializeComponent();
            this.DisplayLanguage = JalroTra.StartupBase.M_LAN;
            LorlaNor.SysFunc.LoadIcon(this);
            LoadData();
        }

        private void DanhSachTk_Loaded(object sender, RoutedEventArgs e)
        {
            if (strAccounts.Trim() != string.Empty)
            {
                // Each part is trimmed before comparing, so "111, 112" matches the codes 111 and
                // 112.
                arrAccount = strAccounts.Trim().Split(',');
                for (int i = 0; i < arrAccount.Count(); i++)
                {
                    bool bReturn = false;
                    for (int j = 0; j < Accounts.Count && !bReturn; j++)
                    {
                        if (Accounts[j].tk.Trim() == arrAccount[i].Trim())
                        {
                            Accounts[j].IsChecked = true;
                            // Descendants are set first so the parent recomputation that follows
                            // counts their new states.
                            IsChecked_Tk_con(Accounts[j].tk, true);
                            IsChecked_Tk_me(Accounts[j].tk_me);
                            bReturn = true;
                        }
                    }
                }
            }
            if (GrdDsTk.Records.Count > 0)
            {
                GrdDsTk.ActiveRecord = GrdDsTk.Records[0] as Infragistics.Windows.DataPresenter.DataRecord;
                GrdDsTk.Focus();
            }
            // Hides the name column of the other language: with M_LAN "V", ten_tk2 is hidden and
            // ten_tk stays visible.
            GrdDsTk.FieldLayouts[0].Fields[JalroTra.StartupBase.M_LAN.Equals("V") ? "ten_tk2" : "ten_tk"].Visibility = System.Windows.Visibility.Collapsed;
        }

        private void LoadData()
        {
            try
            {
                DataTable dt = new DataTable();
                SqlCommand cmd = new SqlCommand("select * from v_GLSO31_DMTK order by tk");
                dt = JalroTra.StartupBase.SysObj.ExcuteReader(cmd).Tables[0];
                Accounts = (from v in dt.AsEnumerable()
                            select new AccountViewModel
                            {
                                tk = v.Field<string>("tk"),
                                tk_tmp = v.Field<string>("tk_tmp"),
                                tk_me = v.Field<string>("tk_me"),
                                ten_tk = v.Field<string>("ten_tk"),
                                ten_tk2 = v.Field<string>("ten_tk2"),
                            }).ToList();

                // Errors while querying or mapping are logged and leave Accounts null.
                GrdDsTk.DataContext = new CommunityViewModel(Accounts);
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        private void GrdDsTk_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            int rowIndex = -1;
            if (Keyboard.IsKeyDown(Key.Space))
            {
                // The active record's index is used directly as an Accounts index, so this is
                // correct only while grid rows stay in list order.
                rowIndex = GrdDsTk.ActiveRecord.Index;
                // A partly checked (null) row becomes false, true becomes false, and false becomes
                // true.
                Accounts[rowIndex].IsChecked = Accounts[rowIndex].IsChecked == null ? false : !(bool)Accounts[rowIndex].IsChecked;
                IsChecked_Tk_con(Accounts[rowIndex].tk, Accounts[rowIndex].IsChecked);
                IsChecked_Tk_me(Accounts[rowIndex].tk_me);
            }
        }

        /// <summary>
        /// Builds ", a, b" and then drops the leading comma. GetStringAccount skips accounts whose
        /// immediate parent is fully checked. For example, if 11 and both of its children 111 and
        /// 112 are checked, only "11" is written.
        /// </summary>
        private void DanhSachTk_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            string strTk = "";
            strAccounts = "";
            for (int i = 0; i < Accounts.Count; i++)
            {
                if (Accounts[i].IsChecked == true)
                {
                    strTk = GetStringAccount(Accounts[i]);
                    if (strTk!="")  strAccounts += ", " + strTk.Trim();
                }
            }
            if (strAccounts != string.Empty) strAccounts = strAccounts.Substring(1).Trim();
        }

        private void Form_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+A and Ctrl+U set every account directly, so no cascading through the tree is
            // needed.
            if (Keyboard.IsKeyDown(Key.A) && (Keyboard.Modifiers == ModifierKeys.Control))
            {
                foreach (AccountViewModel item in Accounts)
                {
                    item.IsChecked = true;
                }
            }

            if (Keyboard.IsKeyDown(Key.U) && (Keyboard.Modifiers == ModifierKeys.Control))
            {
                foreach (AccountViewModel item in Accounts)
                {
                    item.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Depth-first: every account whose tk_me equals tk gets ischecked, and its own children
        /// are handled by recursion. The account tk itself is not changed.
        /// </summary>
        private void IsChecked_Tk_con(string tk, bool? ischecked)
        {
            List<AccountViewModel> child = Accounts.Where(p => p.tk_me == tk).ToList();
            if (child.Count > 0)
            {
                foreach (AccountViewModel item in child)
                {
                    bool bReturn = false;
                    for (int i = 0; i < Accounts.Count && !bReturn; i++)
                    {
                        if (Accounts[i].tk == item.tk)
                        {
                            Accounts[i].IsChecked = ischecked;
                            bReturn = true;
                        }
                    }
                    IsChecked_Tk_con(item.tk, ischecked);
                }
            }
        }

        /// <summary>
        /// Counts only children that are exactly true. The parent becomes false for 0 of them, true
        /// when all are true, and null otherwise. For example, 2 of 3 checked gives null. The
        /// method then recurses upward and stops when no account has tk equal to tk_me.
        /// </summary>
        private void IsChecked_Tk_me(string tk_me)
        {
            List<AccountViewModel> parent = Accounts.Where(p => p.tk == tk_me).ToList();
            if (parent.Count > 0)
            {
                List<AccountViewModel> child = Accounts.Where(p => p.tk_me == parent[0].tk).ToList();
                int parentIsChecked = 0;
                foreach (AccountViewModel item in child)
                {
                    if (item.IsChecked == true) parentIsChecked++;
                }

                bool bReturn = false;
                for (int i = 0; i < Accounts.Count && !bReturn; i++)
                {
                    if (Accounts[i].tk == parent[0].tk)
                    {
                        if(parentIsChecked == 0) Accounts[i].IsChecked = false;
                        else if(parentIsChecked == child.Count) Accounts[i].IsChecked = true;
                        else Accounts[i].IsChecked = null;
                        bReturn = true;
                    }
                }

                IsChecked_Tk_me(parent[0].tk_me);
            }
        }

        private void chkSelect_Click(object sender, RoutedEventArgs e)
        {
            CheckBox chk = sender as CheckBox;
            // The checkbox Tag carries the account code; untagged checkboxes are ignored.
            if (chk.Tag == null) return;
            string tk = chk.Tag.ToString();
            List<AccountViewModel> current = Accounts.Where(p => p.tk == tk).ToList();
            IsChecked_Tk_con(tk, chk.IsChecked.Value);
            // Assumes the tagged code exists in Accounts, because current[0] is read without a
            // count check.
            IsChecked_Tk_me(current[0].tk_me);
        }

        /// <summary>
        /// Returns "" when the immediate parent is fully checked, so the parent's code represents
        /// the whole branch.
        /// </summary>
        private string GetStringAccount(AccountViewModel Account)
        {
            string strAccount = Account.tk;
            List<AccountViewModel> parent = Accounts.Where(p => p.tk == Account.tk_me).ToList();
            if (parent.Count > 0)
            {
                if (parent[0].IsChecked == true)
                    strAccount = "";
            }
            return strAccount;
        }
    }
}
