/*
 * Runs the filter window for the report and its account-picking dialog. On load, FrmFilter fills
 * its account boxes from the StartUp statics. OK validates the dates, stores them as system
 * variables, hides the window and calls StartUp.CallReport. Each account button opens a DanhSachTk
 * tree, whose tri-state check boxes turn into a comma list when the dialog closes; that list goes
 * back into the text box and StartUp. Closing the filter saves both lists. F3 opens an editable
 * grid whose row edits are written straight back through a stored procedure.
 */
#region
using JalroTra;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Serialization;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using SmErrorLib;
using LorlaNor.SM.FormBrowse;
using SmReport;
#endregion
namespace Glso32
{
    public partial class FrmFilter : FormFilter
    {
        /// <summary>
        /// Passed to CallReport to choose between the _CALL and _FILTER procedures.
        /// </summary>
        public bool isFirstLoad = true;

        /// <summary>
        /// Static, so the F3 browse window outlives the key handler that opened it.
        /// </summary>
        private static FormBrowse oBrowseF3;
        #region --Constructor--
        public FrmFilter()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
            DisplayLanguage = StartupBase.M_LAN;
        }
        /// <summary>
        /// Account boxes are filled from the shared statics, so a value chosen in an earlier dialog
        /// shows up again here.
        /// </summary>
        private void FrmFilter_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            txttk_no.Text = StartUp.M_TK_NO;
            txttk_co.Text = StartUp.M_TK_CO;
            this.GridSearch.SysObj = StartupBase.SysObj;
            this.GridSearch.tableList = StartUp.TableList;
            txtngay_ct1.Focus();
        }
        #endregion
        /// <summary>
        /// Nothing happens until every date check passes. The dates are saved as
        /// M_ngay_ct1/M_ngay_ct2 before the report runs.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                BindingSysObj.SetSysvar("M_ngay_ct1", txtngay_ct1.dValue);
                BindingSysObj.SetSysvar("M_ngay_ct2", txtngay_ct2.dValue);

                // Converts the template's text, so a value that is not numeric throws here.
                int mau_bc = Convert.ToInt16(cbmau_bc.Value.ToString());

                // The window is hidden before the report runs, not closed, so its Closed handler
                // (which saves the accounts) only fires later.
                Hide();
                StartUp.CallReport(isFirstLoad, txtngay_ct1.Value, txtngay_ct2.Value, GetCondition(), GetCondition2(), mau_bc);
            }
        }

        /// <summary>
        /// Uses txttk_co for tk and txttk_no for tk_du. GetCondition2 swaps the two boxes.
        /// </summary>
        public string GetCondition()
        {
            string sql = ConditionTk(this.txttk_co.Text, "tk");
            sql += ConditionTk(this.txttk_no.Text, "tk_du");
            return sql;
        }
        public string GetCondition2()
        {
            string sql = ConditionTk(this.txttk_no.Text, "tk");
            sql += ConditionTk(this.txttk_co.Text, "tk_du");
            return sql;
        }

        /// <summary>
        /// Turns a comma list into OR-ed prefix matches. For example, "111, 131" with typetk "tk"
        /// gives " and (tk like '111%' or tk like '131%')". Split returns at least one element, so
        /// empty text gives " and (tk like '%')". Each part is trimmed and its quotes are doubled.
        /// </summary>
        private string ConditionTk(string strtk, string typetk)
        {
            string sql = "";
            string[] strArr = strtk.Split(',');
            if (strArr.Count()>0)
            {
                sql = " and (";
                for (int i = 0; i < strArr.Count(); i++)
                {
                    if (i == 0) sql += typetk + " like '" + strArr[i].Trim().Replace("'", "''") + "%'";
                    else
                    {
                        sql += " or " + typetk + " like '" + strArr[i].Trim().Replace("'", "''") + "%'";                        
                    }
                }
                sql += ")";

            }
            // A non-blank txtma_dvcs adds a prefix match on ma_dvcs, using the untrimmed text.
            if(!string.IsNullOrEmpty(txtma_dvcs.Text.Trim()))
            {
                sql += " AND ma_dvcs LIKE '" + txtma_dvcs.Text.Replace("'", "''") + "%'";                
            }
            return sql;
        }

        /// <summary>
        /// The checks run in order and stop at the first failure. Each failure shows its message,
        /// moves focus to the bad field and leaves ok false, so the later checks are skipped. The
        /// casts in the last check are reached only after both values have passed.
        /// </summary>
        private bool CheckValid()
        {
            bool ok = true;

            if (ok && (txtngay_ct1.Value == null || txtngay_ct1.Value.ToString() == ""))
            {
                ExMessageBox.Show(2085, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                ok = false; txtngay_ct1.Focus();
            }
            else if (ok && (!txtngay_ct1.IsValueValid))
            {
                ExMessageBox.Show(2090, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                ok = false; txtngay_ct1.Focus(); txtngay_ct1.SelectAll();
            }


            if (ok && (txtngay_ct2.Value == null || txtngay_ct2.Value.ToString() == ""))
            {
                ExMessageBox.Show(2100, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                ok = false; txtngay_ct2.Focus();
            }
            else if (ok && (!txtngay_ct2.IsValueValid))
            {
                ExMessageBox.Show(2105, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                ok = false; txtngay_ct2.Focus(); txtngay_ct2.SelectAll();
            }

            // The range may be a single day, because equal dates pass.
            if (ok && ((DateTime)txtngay_ct1.Value > (DateTime)txtngay_ct2.Value))
            {
                ExMessageBox.Show(2110, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                ok = false; txtngay_ct1.Focus(); txtngay_ct1.SelectAll();
            }
            return ok;
        }
       
        /// <summary>
        /// Kept as fields so each Closed handler can read strAccounts from its dialog after it
        /// closes.
        /// </summary>
        private DanhSachTk oDsTk_no = null;
        private DanhSachTk oDsTk_co = null;
        /// <summary>
        /// Seeds the dialog with the current box text, then blocks until the user closes it.
        /// </summary>
        private void btndstk_no_Click(object sender, RoutedEventArgs e)
        {
            this.oDsTk_no = new DanhSachTk();
            this.oDsTk_no.strAccounts = this.txttk_no.Text.Trim();
            this.oDsTk_no.Closed += new EventHandler(this.oDsTk_no_Closed);
            this.oDsTk_no.ShowDialog();
        }

        /// <summary>
        /// Reads the list rebuilt by DanhSachTk_Closing and stores it in the box and in StartUp, so
        /// it is saved when the filter closes.
        /// </summary>
        private void oDsTk_no_Closed(object sender, EventArgs e)
        {
            this.txttk_no.Text = this.oDsTk_no.strAccounts;
            StartUp.M_TK_NO = this.oDsTk_no.strAccounts;
        }

        private void btndstk_co_Click(object sender, RoutedEventArgs e)
        {
            this.oDsTk_co = new DanhSachTk();
            this.oDsTk_co.strAccounts = this.txttk_co.Text.Trim();
            this.oDsTk_co.Closed += new EventHandler(this.oDsTk_co_Closed);
            this.oDsTk_co.ShowDialog();
        }

        private void oDsTk_co_Closed(object sender, EventArgs e)
        {
            this.txttk_co.Text = this.oDsTk_co.strAccounts;
            StartUp.M_TK_CO = this.oDsTk_co.strAccounts;
        }
        /// <summary>
        /// Saves whatever the statics hold at close, which is the lists from the last dialogs, not
        /// edits typed straight into the boxes.
        /// </summary>
        private void frmGlso32_Closed(object sender, EventArgs e)
        {
            StartUp.UpdateTk_No_Co(StartUp.M_TK_NO, StartUp.M_TK_CO);
        }

        /// <summary>
        /// F3 loads the _F3 procedure's rows for StartUp.ma_nkc into an editable browse grid. Its
        /// captions are Vietnamese only when M_LAN is "V".
        /// </summary>
        private void frmGlso32_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F3)
            {
                string store_proc = StartUp.CommandInfo["store_proc"].ToString();
                SqlCommand cm = new SqlCommand("Exec @store @ma_nkc");
                cm.Parameters.Add("@store", SqlDbType.VarChar).Value = store_proc + "_F3";
                cm.Parameters.Add("@ma_nkc", SqlDbType.VarChar).Value = StartUp.ma_nkc;

                System.Data.DataSet dset = StartupBase.SysObj.ExcuteReader(cm);

                // Each entry is column:header:width. The trailing E marks tk_no and tk_co as the
                // editable columns.
                string screenMapping = "ma_nkc:H=Mã NKC:100;tk_no:H=Tk nợ:100:E;tk_co:H=Tk có:100:E";
                if (StartupBase.M_LAN != "V")
                    screenMapping = "ma_nkc:H=Code:100;tk_no:H=Debit acct.:100:E;tk_co:H=Credit acct.:100:E";

                oBrowseF3 = new FormBrowse(StartupBase.SysObj, dset.Tables[0].DefaultView, screenMapping);
                
                oBrowseF3.Esc += new FormBrowse.GridKeyUp_Esc(oBrowseF3_Esc);
                // Every committed row edit is written to the database at once through
                // oBrowse_RecordUpdated.
                oBrowseF3.frmBrw.oBrowse.RecordUpdated += new EventHandler<RecordUpdatedEventArgs>(oBrowse_RecordUpdated);
                oBrowseF3.frmBrw.oBrowse.FieldSettings.AllowEdit = true;
                oBrowseF3.frmBrw.Title = (StartupBase.M_LAN.Equals("V") ? "Sua cach tinh" : "Edit formula");
                oBrowseF3.frmBrw.LanguageID = "GLSO32_F3";
                oBrowseF3.ShowDialog();
            }
        }

        /// <summary>
        /// Sends the edited row's three cells to the _F3_Update procedure. Cell values are turned
        /// to strings, so each cell needs a value.
        /// </summary>
        void oBrowse_RecordUpdated(object sender, RecordUpdatedEventArgs e)
        {
            string ma_nkc = e.Record.Cells["ma_nkc"].Value.ToString();
            string tk_no = e.Record.Cells["tk_no"].Value.ToString();
            string tk_co = e.Record.Cells["tk_co"].Value.ToString();
            string store_proc = StartUp.CommandInfo["store_proc"].ToString();

            SqlCommand cm = new SqlCommand("Exec @store @ma_nkc, @tk_no, @tk_co");
            cm.Parameters.Add("@store", SqlDbType.VarChar).Value = store_proc + "_F3_Update";
            cm.Parameters.Add("@ma_nkc", SqlDbType.VarChar).Value = ma_nkc;
            cm.Parameters.Add("@tk_no", SqlDbType.VarChar).Value = tk_no;
            cm.Parameters.Add("@tk_co", SqlDbType.VarChar).Value = tk_co;
            StartupBase.SysObj.ExcuteNonQuery(cm);
        }

        /// <summary>
        /// Esc closes the browse window that raised the event.
        /// </summary>
        void oBrowseF3_Esc(object sender, EventArgs e)
        {
            FormBrowse fm = sender as FormBrowse;
            fm.frmBrw.Close();
        }
    }


    public partial class DanhSachTk : JalroTra.Form
    {

        #region Begin - Khai báo

        /// <summary>
        /// Flat list of every account, in tk order. Parent links go through tk_me, and IsChecked is
        /// tri-state, with null meaning some but not all children are checked.
        /// </summary>
        private List<AccountViewModel> Accounts = null;

        /// <summary>
        /// Input and output of the dialog. The caller sets the current list before showing it, and
        /// Closing replaces it with the checked selection.
        /// </summary>
        public string strAccounts = string.Empty;
        string[] arrAccount = null;

        #endregion End - Khai báo 

        #region Begin - Constructor

        public DanhSachTk()
        {
            InitializeComponent();
            DisplayLanguage = JalroTra.StartupBase.M_LAN;
            LorlaNor.SysFunc.LoadIcon(this);
            LoadData();
        }
        #endregion End - Constructor

        #region Begin - Event Handler
        /// <summary>
        /// Checks each account named in strAccounts, cascades the check down to its descendants and
        /// recomputes its ancestors. Names with no matching tk are ignored. Then the first row gets
        /// focus, and the name column for the other language is hidden.
        /// </summary>
        private void DanhSachTk_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (strAccounts.Trim() != String.Empty)
            {
                arrAccount = strAccounts.Trim().Split(',');
                for (int i = 0; i < arrAccount.Count(); i++)
                {
                    bool found = false;
                    for (int j = 0; j < Accounts.Count && !found; j++)
                        if (Accounts[j].tk.Trim() == arrAccount[i].Trim())
                        {
                            Accounts[j].IsChecked = true;
                            this.IsChecked_Tk_con(Accounts[j].tk, true);
                            this.IsChecked_Tk_me(Accounts[j].tk_me);
                            found = true;
                        }
                }
            }
            if (GrdDsTk.Records.Count > 0)
            {
                GrdDsTk.ActiveRecord = GrdDsTk.Records[0] as DataRecord;
                GrdDsTk.Focus();
            }

            object bien = StartupBase.SysObj.GetOption("M_LAN");
            if (bien.Equals("V"))
                GrdDsTk.FieldLayouts[0].Fields["ten_tk2"].Visibility = System.Windows.Visibility.Collapsed;
            else
                GrdDsTk.FieldLayouts[0].Fields["ten_tk"].Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Loads the account view into Accounts and binds the grid through CommunityViewModel. A
        /// failure is logged and leaves Accounts null.
        /// </summary>
        private void LoadData()
        {
            try
            {
               
                DataTable tbAccounts = new DataTable();
                SqlCommand cm = new SqlCommand("select * from v_GLSO31_DMTK order by tk");
                tbAccounts = StartupBase.SysObj.ExcuteReader(cm).Tables[0];

                Accounts = tbAccounts
                    .AsEnumerable()
                    .Select(v => new AccountViewModel()
                    {
                        tk = v.Field<string>("tk"),
                        tk_tmp = v.Field<string>("tk_tmp"),
                        tk_me = v.Field<string>("tk_me"),
                        ten_tk = v.Field<string>("ten_tk"),
                        ten_tk2 = v.Field<string>("ten_tk2")
                    })
                    .ToList();
                GrdDsTk.DataContext = new CommunityViewModel(Accounts);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Space on the active row flips its check and cascades it like a click. The grid row index
        /// is used directly as an Accounts index, so both lists must keep the same order.
        /// </summary>
        private void GrdDsTk_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            int parentIndex = -1;
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.Space))
            {
                parentIndex = this.GrdDsTk.ActiveRecord.Index;
                // A partly checked (null) row becomes unchecked, and any other value is negated.
                Accounts[parentIndex].IsChecked = Accounts[parentIndex].IsChecked == null
                   ? false
                   : !Accounts[parentIndex].IsChecked;
                this.IsChecked_Tk_con(Accounts[parentIndex].tk, Accounts[parentIndex].IsChecked);
                this.IsChecked_Tk_me(Accounts[parentIndex].tk_me);
            }
        }

        /// <summary>
        /// Rebuilds strAccounts from the checked rows, skipping each one whose parent is also
        /// checked. Every entry is added as ", x", so the leading comma is removed at the end. For
        /// example, A and B give ", A, B", which becomes "A, B".
        /// </summary>
        private void DanhSachTk_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            string strAccount = "";
            strAccounts = "";
            for (int i = 0; i < Accounts.Count; i++)
            {
                if (Accounts[i].IsChecked == true)
                {

                    strAccount = GetStringAccount(Accounts[i]);

                    if (strAccount != "")
                        strAccounts = strAccounts + ", " + strAccount.Trim();
                }
            }
            if (strAccounts != string.Empty)
                strAccounts = (strAccounts.Substring(1).Trim());
        }

        /// <summary>
        /// Ctrl+A checks every account and Ctrl+U clears every account. Parents need no recompute
        /// because all rows end up with the same value.
        /// </summary>
        private void Form_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            AccountViewModel account;
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.A)
                && System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control)
            {
                foreach (var item in Accounts)
                {
                    account = item;
                    account.IsChecked = true;
                }
            }
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.U)
                && System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control)
            {
                foreach (var item in Accounts)
                {
                    account = item;
                    account.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Sets every descendant of tk to ischecked, going depth-first through tk_me links.
        /// </summary>
        private void IsChecked_Tk_con(String tk, bool? ischecked)
        {
            List<AccountViewModel> concac = Accounts.Where(p => p.tk_me == tk).ToList();
            if (concac.Count > 0)
            {
                foreach (AccountViewModel item in concac)
                {
                    bool found = false;
                    for (int j = 0; j < Accounts.Count && !found; j++)
                        if (Accounts[j].tk == item.tk)
                        {
                            Accounts[j].IsChecked = ischecked;
                            found = true;
                        }
                    this.IsChecked_Tk_con(item.tk, ischecked);
                }
            }
        }

        /// <summary>
        /// Sets the parent to false when no children are checked, true when all are, and null
        /// otherwise, then repeats for the grandparent up to the root. For example, 2 of 3 children
        /// checked gives null.
        /// </summary>
        private void IsChecked_Tk_me(String tk_me)
        {
            List<AccountViewModel> parent = Accounts.Where(p => p.tk == tk_me).ToList();
            int countCheck = 0;
            List<AccountViewModel> concac;
            bool found = false;
            if (parent.Count > 0)
            {
                concac = Accounts.Where(p => p.tk_me == parent[0].tk).ToList();
                foreach (AccountViewModel item in concac)
                {
                    if (item.IsChecked == true) countCheck += 1;
                }
                for (int j = 0; j < Accounts.Count && !found; j++)
                    if (Accounts[j].tk == parent[0].tk)
                    {
                        if (countCheck == 0) Accounts[j].IsChecked = false;
                        else if (countCheck == (concac.Count)) Accounts[j].IsChecked = true;
                        else Accounts[j].IsChecked = null;
                        found = true;
                    }
                this.IsChecked_Tk_me(parent[0].tk_me);
            }

        }

        /// <summary>
        /// The check box Tag holds the row's tk. Its new value cascades down, and then the
        /// ancestors are recomputed.
        /// </summary>
        private void chkSelect_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.Controls.CheckBox sender1 = sender as System.Windows.Controls.CheckBox;
            string tk = sender1.Tag.ToString();
            List<AccountViewModel> accounting = Accounts.Where(p => p.tk == tk).ToList();
            this.IsChecked_Tk_con(tk, sender1.IsChecked.Value);
            this.IsChecked_Tk_me(accounting[0].tk_me);
        }
        /// <summary>
        /// Returns tk, or an empty string when its parent is fully checked, so a fully checked
        /// branch is listed only by its top account.
        /// </summary>
        private string GetStringAccount(AccountViewModel Account)
        {
            string strGetAccount = Account.tk;
            List<AccountViewModel> accounting = Accounts.Where(p => p.tk == Account.tk_me).ToList();
            if (accounting.Count > 0)
            {
                if (accounting[0].IsChecked == true) strGetAccount = "";
            }
            return strGetAccount;
        }
        #endregion End - Event Handler
    }
}
