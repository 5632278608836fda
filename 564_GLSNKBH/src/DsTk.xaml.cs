/*
 * Lets the user tick accounts in a tree and hands the selection back as a comma-separated string.
 * LoadData fills Accounts from v_GLSO31_DMTK and binds it to the grid; tk_me links each account to
 * its parent's tk. On load, the codes in strAccounts are checked. Every check change made through
 * Space or the checkbox goes down to all descendants and then up through the ancestors, which
 * become true, false or partial (null). When the window closes, strAccounts is rebuilt so that a
 * fully checked subtree is listed only by its top-most account.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LorlaNor;
using JalroTra;

namespace GLSNKBH
{
    public partial class DsTk : Form
    {
        #region Property
        /// <summary>
        /// Shared by every handler; all tree walks search it by tk, and the Space handler indexes
        /// it with the grid's active record index.
        /// </summary>
        private List<AccountViewModel> Accounts = null;
        /// <summary>
        /// In and out: the caller's comma-separated codes are read on Loaded, and the field is
        /// overwritten with the ", "-joined result on Closing.
        /// </summary>
        public string strAccounts = string.Empty;
        private string[] arrAccount = null;
        #endregion
        #region Init
        public DsTk()
        {
            InitializeComponent();

            // ten_tk2 is shown only when M_LAN is "E", ten_tk only when it is "V"; any other value
            // hides both name columns.
            GrdDsTk.FieldLayouts[0].Fields["ten_tk2"].Visibility = StartupBase.M_LAN.Equals("E")    ?    Visibility.Visible    :    Visibility.Collapsed;
            GrdDsTk.FieldLayouts[0].Fields["ten_tk"].Visibility = StartupBase.M_LAN.Equals("V")    ?    Visibility.Visible    :    Visibility.Collapsed;
            DisplayLanguage = JalroTra.StartupBase.M_LAN;

            LorlaNor.SysFunc.LoadIcon(this);

            this.Loaded += DsTk_Loaded;
            this.Closing += DsTk_Closing;
            // Runs in the constructor so that Accounts exists before DsTk_Loaded reads it.
            LoadData();   
        }

        /// <summary>
        /// Each code in strAccounts is trimmed and matched to the first account with the same
        /// trimmed tk; unknown codes are skipped. A match checks the account, cascades to its
        /// descendants and recomputes its ancestors.
        /// </summary>
        private void DsTk_Loaded(object sender, RoutedEventArgs e)
        {
            if (strAccounts.Trim() != string.Empty)
            {
                arrAccount = strAccounts.Trim().Split(',');
                bool isFound;
                for (int i = 0; i < arrAccount.Count(); i++)
                {
                    isFound = false;
                    for (int j = 0; j < Accounts.Count && !isFound; j++)
                    {
                        if (Accounts[j].tk.Trim() == arrAccount[i].Trim())
                        {
                            // Update IsChecked
                            Accounts[j].IsChecked = true;
                            IsChecked_Tk_con(Accounts[j].tk, true);
                            IsChecked_Tk_me(Accounts[j].tk_me);
                            isFound = true;
                        }
                    }
                }
            }
            // Điều kiện Focus đến dòng đầu tiên và đi vào grid
             if (GrdDsTk.Records.Count > 0)
             {
                // Makes the first row active and focuses the grid so keyboard input starts there.
                GrdDsTk.ActiveRecord = GrdDsTk.Records[0] as Infragistics.Windows.DataPresenter.DataRecord;

                 // Đi vào trong Grid
                 GrdDsTk.Focus();
             }
        }

        /// <summary>
        /// Danh sach tai khoan
        /// </summary>
        private void LoadData()
        {
            try
            {
                DataTable dt = new DataTable();
                SqlCommand cmd = new SqlCommand("select * from v_GLSO31_DMTK order by tk");
                // Only the first table of the result is used.
                dt = StartupBase.SysObj.ExcuteReader(cmd).Tables[0];
                Accounts = (from DataRow v in dt.AsEnumerable()
                            select new AccountViewModel()
                            {
                                tk = v.Field<string>("tk"),
                                tk_tmp = v.Field<string>("tk_tmp"),
                                tk_me = v.Field<string>("tk_me"),
                                ten_tk = v.Field<string>("ten_tk"),
                                ten_tk2 = v.Field<string>("ten_tk2")
                            }).ToList();
                this.GrdDsTk.DataContext = new CommunityViewModel(Accounts);
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
                // On failure the error is logged and the list is left empty, so later loops do
                // nothing; no DataContext is set.
                Accounts = new List<AccountViewModel>();
            }
        }
        #endregion

        #region Function
        /// <summary>
        /// Space toggles the active row and propagates the change the same way a checkbox click
        /// does.
        /// </summary>
        private void GrdDsTk_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            int intIndex = -1;
            if (Keyboard.IsKeyDown(Key.Space) && GrdDsTk.ActiveRecord != null)
            {
                intIndex = GrdDsTk.ActiveRecord.Index;
                // true becomes false, false becomes true, and partial (null) becomes false.
                Accounts[intIndex].IsChecked = Accounts[intIndex].IsChecked.HasValue ? !Accounts[intIndex].IsChecked : false;
                IsChecked_Tk_con(Accounts[intIndex].tk, Accounts[intIndex].IsChecked);
                IsChecked_Tk_me(Accounts[intIndex].tk_me);
            }
        }

        /// <summary>
        /// Collects checked accounts only; partial (null) ones are left out. For example, with 111
        /// and its children 1111 and 1112 all checked, only "111" is kept.
        /// </summary>
        private void DsTk_Closing(object sender, CancelEventArgs e)
        {
            string strAccount = "";
            strAccounts = "";
            for (int i = 0; i < Accounts.Count; i++)
            {
                if (Accounts[i].IsChecked != null && (bool)Accounts[i].IsChecked)
                {
                    strAccount = GetStringAccount(Accounts[i]);
                    if (strAccount != "")
                        strAccounts += ", " + strAccount.Trim();
                }
            }
            // Substring(1) drops the leading comma and Trim the space, so ", 111, 112" becomes
            // "111, 112".
            if(strAccounts != string.Empty)
                strAccounts = strAccounts.Substring(1).Trim();
        }
        /// <summary>
        /// Ctrl+A and Ctrl+U set every account directly; no tree propagation is needed because all
        /// accounts get the same value.
        /// </summary>
        private void Form_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.A) && Keyboard.Modifiers == ModifierKeys.Control)
            {
                foreach (AccountViewModel item in Accounts)
                {
                    item.IsChecked = true;
                }
            }
            if (Keyboard.IsKeyDown(Key.U) && Keyboard.Modifiers == ModifierKeys.Control)
            {
                foreach (AccountViewModel item in Accounts)
                {
                    item.IsChecked = false;
                }
            }
        }
        /// <summary>
        /// Set IsChecked cho tài khoản
        /// </summary>
        /// <param name="tk"></param>
        private void IsChecked_Tk_con(string tk, bool? ischecked)
        {
            // Sets every account whose tk_me equals tk, then recurses into each of them, so the
            // whole subtree below tk takes the given value; the recursion stops at accounts with
            // no children.
            List<AccountViewModel> lstChild = Accounts.Where(p => (p.tk_me == tk)).ToList();
            if (lstChild.Count > 0)
            {
                bool isComplete;
                foreach (AccountViewModel item in lstChild)
                {
                    isComplete = false;
                    for (int i = 0; i < Accounts.Count && !isComplete; i++)
                    {
                        if (Accounts[i].tk == item.tk)
                        {
                            Accounts[i].IsChecked = ischecked;
                            isComplete = true;
                        }
                    }
                    // goi lai cho tai khoan chi tiet hon
                    IsChecked_Tk_con(item.tk, ischecked);
                }
            }
        }
        /// <summary>
        /// Tim cac node cha khi checkbox thay doi
        /// </summary>
        /// <param name="tk_me"></param>
        private void IsChecked_Tk_me(string tk_me)
        {
            // Counts the parent's children whose value is true, treating partial ones as
            // unchecked. None gives false, all gives true, and anything else gives null; for
            // example, 2 of 3 checked gives null. It then recurses upward and stops when no
            // account has the code tk_me.
            List<AccountViewModel> parent = Accounts.Where(p => (p.tk == tk_me)).ToList();
            List<AccountViewModel> lstChild;
            int intCount = 0;
            bool isComplete = false;
            if (parent.Count > 0)
            {
                lstChild = Accounts.Where(p => (p.tk_me == parent[0].tk)).ToList();
                foreach (AccountViewModel item in lstChild)
                {
                    if (item.IsChecked.GetValueOrDefault())
                        intCount++;
                }

                for (int i = 0; i < Accounts.Count && !isComplete; i++)
                {
                    if (Accounts[i].tk == parent[0].tk)
                    {
                        if (intCount == 0)
                            Accounts[i].IsChecked = false;
                        else if (intCount == lstChild.Count)
                            Accounts[i].IsChecked = true;
                        else
                            Accounts[i].IsChecked = null;

                        isComplete = true;
                    }
                }
                IsChecked_Tk_me(parent[0].tk_me);
            }
        }

        /// <summary>
        /// Tag holds the account code. The clicked account's own value is not set here; only its
        /// descendants and ancestors are updated from chk.IsChecked, and list[0] requires the code
        /// to exist in Accounts.
        /// </summary>
        private void chkSelect_Click(object sender, RoutedEventArgs e)
        {
            CheckBox chk = sender as CheckBox;
            string tk = chk.Tag.ToString();
            List<AccountViewModel> list = Accounts.Where(p => (p.tk == tk)).ToList();
            // Row chiep
            IsChecked_Tk_con(tk, chk.IsChecked.Value);//set giá trị cho tk dc chiếu
            // Row cha
            IsChecked_Tk_me(list[0].tk_me);
        }

        /// <summary>
        /// Returns the account's code, or "" when its parent is fully checked, because the parent's
        /// code already covers it.
        /// </summary>
        private string GetStringAccount(AccountViewModel Account)
        {
            string strAnn = Account.tk;
            List<AccountViewModel> list = Accounts.Where(p => (p.tk == Account.tk_me)).ToList();
            if (list.Count > 0)
            {
                if (list[0].IsChecked.GetValueOrDefault())
                    strAnn = "";
            }
            return strAnn;
        }
        #endregion
    }
}
