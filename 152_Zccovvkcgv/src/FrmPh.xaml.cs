/*
 * Edits one DataRowView, taken from the form's DataContext, in a dialog, and fills or checks its
 * so_ct and account fields. On load it sets the ma_qs lookup filter and, depending on
 * StartUp.currActionTask, picks a ma_qs and generates so_ct through GetNewSoct. On OK, CheckValid
 * runs ordered checks: it parses so_ct against the database format in CheckSoct, queries for
 * duplicate so_ct in CheckSoct_Trung, and looks for a matching tk_no/tk_co pair in the browse
 * grid. It then writes So_ct_num into the row and sets IsOk. So_ct_format and So_ct_num are shared
 * state, rewritten by both GetNewSoct and CheckSoct.
 */
using System.Linq;

namespace Zccovvkcgv {
    public partial class FrmPh {
        public System.Data.DataRowView[] Rows { get; set; }
        /// <summary>
        /// Composite format string read from the first column of the so_ct query; both GetNewSoct
        /// and CheckSoct overwrite it.
        /// </summary>
        public string So_ct_format { get; set; }
        /// <summary>
        /// Numeric part of so_ct as last produced by GetNewSoct or parsed by CheckSoct; the OK
        /// handler copies it into the row's so_ct_num column.
        /// </summary>
        public double So_ct_num { get; set; }
        /// <summary>
        /// Database length of the so_ct field, used both as the text box MaxLength and as the
        /// left-padding width for so_ct.
        /// </summary>
        public int So_ct_length { get; set; }
        /// <summary>
        /// Set to true only on the OK path, after CheckValid has passed.
        /// </summary>
        public bool IsOk = false;
        /// <summary>
        /// Row bound to the form, assigned in Form_Loaded; the tk_no and tk_co lost-focus handlers
        /// write account names into it, so they must not run before it is set.
        /// </summary>
        private System.Data.DataRowView dataitem = null;
        private JalroTra.EditModeBindingObject FormInEditMode;
        public FrmPh() {
            InitializeComponent();
            FormInEditMode = (JalroTra.EditModeBindingObject)FindResource("IsInEditMode");
            // The chained assignment gives MaxLength and So_ct_length the same field length.
            txtso_ct.MaxLength = So_ct_length = JalroTra.StartupBase.SysObj.GetDatabaseFieldLength("so_ct");
            // Fields are editable for every task except View.
            FormInEditMode.IsEditMode = StartUp.currActionTask != SmDefine.ActionTask.View;
            IsCancel = StartUp.currActionTask != SmDefine.ActionTask.View;
            txtNgay_ct.Value = StartUp.Ngay_ct2;
            // M_LAN "V" shows the ten_kc column; any other value shows ten_kc2.
            if (JalroTra.StartupBase.M_LAN == "V") cbPp_kc.DisplayMemberPath = "ten_kc"; else cbPp_kc.DisplayMemberPath = "ten_kc2";
            cbPp_kc.ItemsSource = StartUp.tblppkc.DefaultView;
        }
        /// <summary>
        /// Looks up v_dmqs rows matching the filter set in Form_Loaded. With exactly one match it
        /// fills ma_qs, generates so_ct for it and moves focus to so_ct. With zero or several
        /// matches it leaves focus on ma_qs so the user can choose.
        /// </summary>
        public void Auto_MaQs() {
            string SqlString = "select * from v_dmqs where ";
            SqlString += txtMa_qs.Filter;
            System.Data.SqlClient.SqlCommand SqlCommand = new System.Data.SqlClient.SqlCommand(SqlString);
            System.Data.DataSet TableDataSet = JalroTra.Sql.ExcuteReader(SqlCommand);
            if (TableDataSet.Tables[0].Rows.Count == 1) {
                txtMa_qs.Text = TableDataSet.Tables[0].Rows[0]["ma_qs"].ToString();
                txtso_ct.Text = GetNewSoct(txtMa_qs.Text);
                txtso_ct.Focus();
            } else txtMa_qs.IsFocus = true;
        }
        private void Form_Loaded(object sender, System.Windows.RoutedEventArgs e) {
            dataitem = DataContext as System.Data.DataRowView;
            // View gets a close-only button and never receives the ma_qs filter.
            if (StartUp.currActionTask == SmDefine.ActionTask.View) GrdOkCancel.ButtonType = 1; // was ConfirmGridView.enButtonType.CloseButton
            else txtMa_qs.Filter = "(ma_cts like '%PK7%' and status = 1 AND (((EXISTS (SELECT * FROM dmuserqs WHERE [user_id] = " + StartUp.M_User_Id + ")" +
                                        "AND EXISTS (SELECT * FROM dmuserqs WHERE v_dmqs.ma_qs = dmuserqs.ma_qs AND [user_id] = " + StartUp.M_User_Id + "))" +
                                        "OR NOT EXISTS (SELECT * FROM dmuserqs WHERE [user_id] =  " + StartUp.M_User_Id + ") OR NOT EXISTS(SELECT 1 FROM dmuserqs WHERE v_dmqs.ma_qs = ma_qs)) "+
                                        "AND  ngay_qs1 <= '" + StartUp.Ngay_ct1.ToString("yyyyMMdd") + "'))";
            // Background priority defers this block until after the current load work, so the
            // lookups and text boxes are ready when it runs.
            Dispatcher.BeginInvoke(new System.Action(() => {
                switch (StartUp.currActionTask) {
                    case SmDefine.ActionTask.Add: Auto_MaQs(); break;
                    // Copy keeps the copied ma_qs but always gets a freshly generated so_ct.
                    case SmDefine.ActionTask.Copy: txtso_ct.Text = GetNewSoct(txtMa_qs.Text); break;
                }
                // Each handler is called directly with null event args, which they never read.
                // This fills the name labels and the row's name columns from the accounts loaded
                // with the row.
                txttk_no.SearchInit(); this.txttk_no_PreviewLostFocus(this.txttk_no, null);
                txttk_co.SearchInit(); txttk_co_PreviewLostFocus(txttk_co, null);
                txttk_dt.SearchInit(); txttk_dt_PreviewLostFocus(txttk_dt, null);
            }), System.Windows.Threading.DispatcherPriority.Background);
            if (StartUp.currActionTask == SmDefine.ActionTask.Copy || StartUp.currActionTask == SmDefine.ActionTask.Edit) txtNgay_ct.Focus();
            // Runs immediately, before the deferred block, for any task other than View and Edit
            // when no ma_qs row is resolved yet.
            if (StartUp.currActionTask != SmDefine.ActionTask.View && StartUp.currActionTask != SmDefine.ActionTask.Edit && (txtMa_qs.RowResult == null)) {
                Auto_MaQs();
            }

        }
        private void ConfirmGridView_OnOk(object sender, System.Windows.RoutedEventArgs e) {
            if (StartUp.currActionTask == SmDefine.ActionTask.View) {
                this.Close();
                return;
            }
            if (!CheckValid()) {
                return;
            }
            // So_ct_num here is the value parsed by CheckSoct during CheckValid.
            dataitem = DataContext as System.Data.DataRowView;
            dataitem["so_ct_num"] = So_ct_num;
            IsOk = true;
            IsCancel = false;
            this.Close();
        }
        /// <summary>
        /// Returns 0 when the ma_qs chkso_ct setting is "0" or no other row has this so_ct. It
        /// returns 1 when the setting is "1" and a duplicate exists, so the caller asks for
        /// confirmation. It returns 2 when the setting is "2" and a duplicate exists, so the caller
        /// refuses.
        /// </summary>
        private int CheckSoct_Trung(string so_ct) {
            SmVoucherLib.FormTrans owner = Owner as SmVoucherLib.FormTrans;
            dataitem = DataContext as System.Data.DataRowView;
            string stt_rec = dataitem["stt_rec"].ToString().Trim();
            txtMa_qs.SearchInit();
            string chkcode = txtMa_qs.RowResult["chkso_ct"].ToString();
            string SqlCommand = "select so_ct from dmgvkcph where so_ct=@so_ct AND ma_qs = @ma_qs";
            // A non-empty stt_rec excludes the row being edited, so it does not count as its own
            // duplicate; a new row with empty stt_rec is compared against all rows.
            if (stt_rec != "") SqlCommand = SqlCommand + " AND stt_rec != @stt_rec";
            System.Data.SqlClient.SqlCommand SqlCommand1 = new System.Data.SqlClient.SqlCommand(SqlCommand);
            SqlCommand1.Parameters.AddWithValue("@so_ct", so_ct);
            SqlCommand1.Parameters.AddWithValue("@ma_qs", txtMa_qs.Text);
            if (stt_rec != "") SqlCommand1.Parameters.AddWithValue("@stt_rec", stt_rec);
            System.Data.DataSet TableDataSet = JalroTra.Sql.ExcuteReader(SqlCommand1);
            if (chkcode.Equals("0")) return 0;
            else if (chkcode.Equals("1") && TableDataSet.Tables[0].Rows.Count >= 1) {
                return 1;
            } else if (chkcode.Equals("2") && TableDataSet.Tables[0].Rows.Count >= 1) {
                return 2;
            }
            return 0;
        }
        /// <summary>
        /// Checks run in order, and the first failure shows its message, focuses the offending
        /// field and returns false. The so_ct format check comes before the duplicate query, and
        /// both come before the account-pair check.
        /// </summary>
        private bool CheckValid() {
            if (!txtMa_qs.CheckLostFocus()) {
                JalroTra.ExMessageBox.Show(2, "Chưa vào quyển chứng từ!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                txtMa_qs.IsFocus = true;
                return false;
            }
            if (txtso_ct.Text.Trim() == "") {
                JalroTra.ExMessageBox.Show(4, "Chưa vào số chứng từ!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                txtso_ct.Focus();
                return false;
            }
            if (this.txtTen_bt.Text.Trim() == "") {
                JalroTra.ExMessageBox.Show(6, "Chưa vào tên bút toán!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                this.txtTen_bt.Focus();
                return false;
            }
            if (!this.txttk_no.CheckLostFocus()) {
                JalroTra.ExMessageBox.Show(8, "Chưa vào tài khoản nợ!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                txttk_no.IsFocus = true;
                return false;
            }
            if (!this.txttk_co.CheckLostFocus()) {
                JalroTra.ExMessageBox.Show(14, "Chưa vào tài khoản có!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                txttk_co.IsFocus = true;
                return false;
            }

            if (!CheckSoct()) {
                JalroTra.ExMessageBox.Show(136, "Số chứng từ không hợp lệ!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                txtso_ct.Focus();
                return false;
            }
            // CheckSoct_Trung is called separately here and below, so the duplicate query runs
            // twice.
            if (CheckSoct_Trung(txtso_ct.Text) == 1) {
                if (JalroTra.ExMessageBox.Show(699, "Số chứng từ đã tồn tại. Có lưu chứng từ này không?",
                    System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.No) == System.Windows.MessageBoxResult.No) {
                    txtso_ct.Focus();
                    return false;
                }
            }
            if (CheckSoct_Trung(txtso_ct.Text) == 2) {
                JalroTra.ExMessageBox.Show(6949, "Số chứng từ đã tồn tại!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    txtso_ct.Focus();
                return false;
            }
            // A false result stops the save with no message from this method.
            if (!StartUp.CheckTk(txttk_no.Text.Trim(), txttk_co.Text.Trim())) return false;

            System.Data.DataView dataView = StartUp.oBrowse.frmBrw.oBrowse.DataSource as System.Data.DataView;

            // Collects rows in the browse view that have the same tk_no/tk_co pair, compared after
            // trimming.
            System.Data.DataRowView[] currRows = dataView.Cast<System.Data.DataRowView>().Where(x => x["tk_no"].ToString().Trim() == txttk_no.Text.Trim() &&
            x["tk_co"].ToString().Trim() == txttk_co.Text.Trim()).ToArray();

            if (currRows.Length > 0) {
                System.Data.DataRowView item = ((Infragistics.Windows.DataPresenter.DataRecord)StartUp.oBrowse.frmBrw.oBrowse.ActiveRecord).DataItem as System.Data.DataRowView;

                // When editing, a match on the row being edited is allowed, so saving it with
                // unchanged accounts passes. Adding or copying with an existing pair is rejected.
                if (StartUp.currActionTask != SmDefine.ActionTask.Edit || !currRows.Any(x => x == item)) {
                    JalroTra.ExMessageBox.Show(16, "Bút toán này đã có!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    txttk_no.IsFocus = true;
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Generates so_ct only when the field is empty and focus is not moving to the OK button.
        /// </summary>
        private void txtMa_qs_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e) {
            if (e.NewFocus != GrdOkCancel.pnlButton.btnOk) {
                if (txtso_ct.Text.Trim() == "") txtso_ct.Text = GetNewSoct(txtMa_qs.Text);
            }
        }
        /// <summary>
        /// With option M_AUTO_SOCT equal to 1 it reads transform and so_ct + 1 from dmqs; any other
        /// value calls GetNewSoct. Column 0 is the format and column 1 the number. For example,
        /// format "A{0:000}" with number 7 gives "A007", and padding to length 10 gives six leading
        /// spaces. It returns "" when there is no row or the number is null.
        /// </summary>
        public string GetNewSoct(string ma_qs) {
            string ls_SQL;
            // A non-numeric option value makes Convert.ToInt16 throw, which is not caught here.
            int iSo_ct = System.Convert.ToInt16(JalroTra.StartupBase.SysObj.GetOption("M_AUTO_SOCT").ToString());
            switch (iSo_ct) {
                case 1:
                    ls_SQL = "SELECT transform, so_ct + 1 as so_ct FROM dmqs WHERE ma_qs = @ma_qs";
                    break;
                default:
                    ls_SQL = ls_SQL = "EXEC  [GetNewSoct] @ma_qs";
                    break;
            }

            System.Data.SqlClient.SqlCommand cmdCT = new System.Data.SqlClient.SqlCommand(ls_SQL);
            cmdCT.Parameters.AddWithValue("@ma_qs", ma_qs.Trim());
            System.Data.DataTable tblCT = JalroTra.Sql.ExcuteReader(cmdCT).Tables[0];
            if (tblCT.Rows.Count > 0) {
                System.Data.DataRow rowCT = tblCT.Rows[0];
                if ((rowCT[1] != null) && (rowCT[1] != System.DBNull.Value)) {
                    this.So_ct_format = rowCT[0].ToString();
                    string a = rowCT[1].ToString();
                    So_ct_num = System.Convert.ToDouble(a);

                    string b = string.Format(this.So_ct_format, So_ct_num);
                    b = b.Trim().PadLeft(So_ct_length);

                    return b;
                }
            }
            return "";

        }
        /// <summary>
        /// Clears the label when no account is resolved. Otherwise it writes both ten_tk and
        /// ten_tk2 into the row whatever the display language.
        /// </summary>
        private void txttk_co_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e) {
            if (txttk_co.RowResult == null) {
                tblTentk_co.Text = "";
                return;
            }
            if (JalroTra.StartupBase.M_LAN == "V") tblTentk_co.Text = txttk_co.RowResult["ten_tk"].ToString();
            else tblTentk_co.Text = txttk_co.RowResult["ten_tk2"].ToString();
            dataitem["ten_tk_co"] = txttk_co.RowResult["ten_tk"].ToString();
            dataitem["ten_tk_co2"] = txttk_co.RowResult["ten_tk2"].ToString();
        }
        private void txttk_no_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e) {
            if (txttk_no.RowResult == null) tbltentk_no.Text = "";
            else {
                if (JalroTra.StartupBase.M_LAN == "V") tbltentk_no.Text = txttk_no.RowResult["ten_tk"].ToString();
                else tbltentk_no.Text = txttk_no.RowResult["ten_tk2"].ToString();
                dataitem["ten_tk_no"] = txttk_no.RowResult["ten_tk"].ToString();
                dataitem["ten_tk_no2"] = txttk_no.RowResult["ten_tk2"].ToString();
            }
        }
        /// <summary>
        /// Unlike the tk_no and tk_co handlers, this one only updates the label and writes nothing
        /// into the row.
        /// </summary>
        private void txttk_dt_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e) {
            if (txttk_dt.RowResult == null) tblTentk_dt.Text = "";
            else {
                if (JalroTra.StartupBase.M_LAN == "V") tblTentk_dt.Text = txttk_dt.RowResult["ten_tk"].ToString();
                else tblTentk_dt.Text = txttk_dt.RowResult["ten_tk2"].ToString();
            }
        }
        private void txtso_ct_LostFocus(object sender, System.Windows.RoutedEventArgs e) {
            CheckSoct();
        }
        /// <summary>
        /// Reverses the format to recover the number from the typed so_ct. The text before '{' is
        /// the prefix and the text after '}' is the suffix; both are stripped and the rest is
        /// converted to double. Example: format "A{0:000}B" with so_ct "A012B" gives prefix "A",
        /// suffix "B", remainder "012", and So_ct_num 12. It returns true without parsing when the
        /// query yields no row or a null number.
        /// </summary>
        private bool CheckSoct() {
            string ma_qs = txtMa_qs.Text.Trim();
            string so_ct = txtso_ct.Text.Trim();
            // Pads the text box in place, while the local so_ct keeps the trimmed text used for
            // parsing.
            txtso_ct.Text = txtso_ct.Text.Trim().PadLeft(So_ct_length);
            string ls_SQL;
            int iSo_ct = System.Convert.ToInt16(JalroTra.StartupBase.SysObj.GetOption("M_AUTO_SOCT").ToString());
            switch (iSo_ct) {
                case 1:
                    ls_SQL = "SELECT transform, so_ct + 1 as so_ct FROM dmqs WHERE ma_qs = @ma_qs";
                    break;
                default:
                    ls_SQL = ls_SQL = "EXEC  [GetNewSoct] @ma_qs";
                    break;
            }

            System.Data.SqlClient.SqlCommand cmdCT = new System.Data.SqlClient.SqlCommand(ls_SQL);
            cmdCT.Parameters.AddWithValue("@ma_qs", ma_qs.Trim());
            System.Data.DataTable tblCT = JalroTra.Sql.ExcuteReader(cmdCT).Tables[0];
            if (tblCT.Rows.Count > 0) {
                System.Data.DataRow rowCT = tblCT.Rows[0];
                if ((rowCT[1] != null) && (rowCT[1] != System.DBNull.Value)) {

                    try {
                        So_ct_format = rowCT[0].ToString().Trim();
                        // A format with no '{' gives -1, so Substring throws and the catch returns
                        // false.
                        int pos_firt = So_ct_format.IndexOf('{');
                        string strFirt = So_ct_format.Substring(0, pos_firt);
                        int pos_last = So_ct_format.IndexOf('}');
                        string strLast = "";
                        // When there is no '}', pos_last is -1 and the whole format becomes the
                        // suffix.
                        if (pos_last + 1 <= So_ct_format.Length) strLast = So_ct_format.Substring(pos_last + 1, So_ct_format.Length - pos_last - 1);
                        else return false;

                        string a = so_ct;
                        if (strFirt != "") {
                            if (so_ct.StartsWith(strFirt)) a = a.Substring(strFirt.Length); else return false;
                        }
                        if (strLast != "") {
                            // The length test keeps at least one character left after the suffix
                            // is removed.
                            if (so_ct.EndsWith(strLast) && a.Length > strLast.Length) a = a.Substring(0, a.Length - strLast.Length); else return false;
                        }

                        // A remainder that is not numeric throws, and the catch turns that into
                        // false.
                        So_ct_num = System.Convert.ToDouble(a);
                    }
                    catch (System.Exception) { return false; }

                }
            }
            return true;
        }
    }
}
