/*
 * Edits one allocation entry in the dmpbvv table, together with its detail lines in dmpb1vv, in
 * the add, copy, edit or view mode given by StartUp.currentAction. On load, add mode takes an
 * empty clone of the shared StartUp.DsTrans. The other modes copy it, filter the detail view to
 * the selected header's stt_rec and fill the fields from oldRow. The header panel and the detail
 * grid both bind to the default view of dsTmp.Tables[1], which the key handlers grow and shrink.
 * On OK, checkValid runs first, then the stored rows for the key are deleted and the header and
 * detail lines are inserted again, after which the voucher list is reloaded and the form closes.
 */
#pragma warning disable 1591

namespace ZCGLDMKCVV {
    using System.Data;
    using JalroTra;
    using SmDefine;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using LorlaNor;
    using LordeVik;
    using SmErrorLib;
    using Infragistics.Windows.DataPresenter;
    using Infragistics.Windows.DataPresenter.Events;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Animation;

    public partial class FrmCapNhat : JalroTra.Form {

        /// <summary>
        /// True only when the shared StartUp action is View; the value is read live from StartUp,
        /// so it follows any later change of mode.
        /// </summary>
        public static bool IsViewMode {
            get { return StartUp.currentAction == ActionTask.View; }
        }

        string g_so_the_ts = string.Empty;
        public bool isCloseForm = false;
        string tempYtcp = "0";
        string tempLoai_pb = "0";
        /// <summary>
        /// Last accepted value of txtkieu_kc, restored whenever the box receives text other than 1
        /// or 2.
        /// </summary>
        string tempKc_ck = "0";
        /// <summary>
        /// Language flag resource looked up in Form_Loaded; its Value is true when the interface
        /// language code is "V".
        /// </summary>
        JalroTra.CodeValueBindingObject Voucher_Lan0;

        /// <summary>
        /// Working copy of StartUp.DsTrans: Tables[0] holds header rows and Tables[1] holds detail
        /// lines, and every save and grid edit goes through it.
        /// </summary>
        public DataSet dsTmp;
        /// <summary>
        /// Selected header row in copy, edit and view modes; in edit mode the save writes into this
        /// same row.
        /// </summary>
        public DataRow oldRow;

        public FrmCapNhat() {
            this.InitializeComponent();
            LorlaNor.SysFunc.LoadIcon(this);
            this.BindingSysObj = JalroTra.StartupBase.SysObj;
        }

        /// <summary>
        /// Load data cho các control chọn mã, tìm kiếm
        /// </summary>
        private void LoadForm() {
            // The text limit of the name box comes from the SQL column length of ten_bt, so a name
            // that fits the box also fits the column.
            System.Data.DataTable dataTable = LordeVik.ListFunc.GetSqlTableFieldList(JalroTra.StartupBase.SysObj, StartUp.SqlTableName);
            this.txtten_bt.MaxLength = LordeVik.ListFunc.GetLengthColumn(dataTable, "ten_bt");
        }

        /// <summary>
        /// Tạo câu lệnh lấy số thứ tự tiếp theo trong năm
        /// </summary>
        /// <returns></returns>
        private static System.Data.SqlClient.SqlCommand CreateNextSttCommand() {
            // When the year has no rows, max(stt) is NULL, the scalar comes back as DBNull and
            // callers start numbering at "1".
            System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("select max(stt) + 1 from dmpbvv where nam = @nam");
            cmd.Parameters.AddWithValue("@nam", StartUp.g_nam);
            return cmd;
        }

        /// <summary>
        /// Để load data lần đầu và load control có giá trị một lần khi vào form
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Form_Loaded(object sender, RoutedEventArgs e) {
            LoadForm();
            switch (StartUp.currentAction) {
            case SmDefine.ActionTask.Add:
                // Add mode reads the next free stt for the year and sets default values; dsTmp is
                // an empty clone, so no detail filter applies and new lines stay visible without a
                // key.
                object maxStt = JalroTra.StartupBase.SysObj.ExcuteScalar(CreateNextSttCommand());
                this.txtstt.Text = maxStt == DBNull.Value ? "1" : maxStt.ToString();
                this.txtloai_pb.Text = "0";
                this.txtkieu_kc.Text = "1";
                this.txtma_dvcs.Text = StartUp.ma_dvcs; ;
                this.txtma_dvcs.SearchInit();
                // Called directly with null arguments so that the unit's name label is filled at
                // once, not only after the box loses focus.
                this.txtma_dvcs_PreviewLostFocus(null, null);
                this.dsTmp = StartUp.DsTrans.Clone();
                this.txtstt.IsFocus = true;
                break;
            case SmDefine.ActionTask.Copy:
                maxStt = JalroTra.StartupBase.SysObj.
                    ExcuteScalar(CreateNextSttCommand());
                // Copy keeps the old row's fields and detail lines but takes a fresh stt; the save
                // then gives it a new stt_rec, because only Edit reuses the old key.
                Initialize(maxStt == DBNull.Value ? "1" : maxStt.ToString());
                this.txtstt.IsFocus = true;
                break;
            case SmDefine.ActionTask.View:
                Initialize(this.oldRow["stt"].ToString());
                // View hides the OK action and puts focus on Cancel, so Enter or Escape simply
                // leaves the form.
                GridOkCancel.ButtonType = 0;
                LorlaNor.SysFunc.FindChild<Button>(GridOkCancel, "btnCancel").Focus();
                break;
            case SmDefine.ActionTask.Edit:
                Initialize(this.oldRow["stt"].ToString());
                txtstt.IsFocus = true;
                break;
            }
            Voucher_Lan0 = (JalroTra.CodeValueBindingObject)this.FindResource("Voucher_Lan0");
            Voucher_Lan0.Value = StartupBase.M_LAN.Equals("V");
            GrdCt.Lan = JalroTra.StartupBase.M_LAN;

            this.LanguageProvider.Language = StartupBase.M_LAN;

            // Every listed case has assigned dsTmp by this point; the header panel and the grid
            // share one view, so a filter set in Initialize applies to both.
            this.gridLayout20.DataContext = dsTmp.Tables[1].DefaultView;
            this.GrdCt.DataSource = dsTmp.Tables[1].DefaultView;
            if (StartUp.currentAction == SmDefine.ActionTask.View) this.txtkieu_kc.IsReadOnly = true;
        }

        private void Initialize(string stt) {
            // Unlike Add, this is a full copy including data; the RowFilter limits the detail view
            // to lines whose stt_rec matches the selected header.
            this.dsTmp = StartUp.DsTrans.Copy();
            this.dsTmp.Tables[1].DefaultView.RowFilter = "stt_rec = " + this.oldRow["stt_rec"].ToString();

            this.txtstt.Text = stt;
            this.txtten_bt.Text = this.oldRow["ten_bt"].ToString();
            this.txttk.Text = this.oldRow["tk"].ToString();
            this.txtloai_pb.Text = this.oldRow["loai_pb"].ToString();
            this.txtkieu_kc.Text = this.oldRow["kieu_kc"].ToString();
            this.txtma_dvcs.Text = this.oldRow["ma_dvcs"].ToString();
            // SearchInit runs before the lost-focus handlers so that RowResult is loaded when they
            // build the name labels.
            this.txttk.SearchInit();
            this.txtma_dvcs.SearchInit();
            this.txttk_PreviewLostFocus(null, null);
            this.txtma_dvcs_PreviewLostFocus(null, null);
        }

        private void Form_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Escape)
                this.Close();
        }

        private void Form_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            // Closing is cancelled when the active grid cell is in the first column and that cell
            // is empty. isCloseForm then makes GrdCt_RecordDelete close the form once the grid has
            // removed that row.
            if (GrdCt.ActiveCell != null && GrdCt.ActiveCell.Record.Cells[0].IsActive &&
                (GrdCt.ActiveCell.Record.Cells[0].Value == System.DBNull.Value
                || string.IsNullOrEmpty(GrdCt.ActiveCell.Record.Cells[0].Value.ToString()))) {

                GridOkCancel.pnlButton.btnCancel.Focus();
                e.Cancel = true;
                isCloseForm = true;
            }
            else
            {
                e.Cancel = false;
            }
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e) {
            if (StartUp.currentAction == ActionTask.View) { this.Close(); return; }
            //Kiểm tra dữ liệu hợp lệ
            if (!this.checkValid()) return;

            // The stt_rec column length is read from the schema so the generated key can be
            // zero-padded to exactly that width.
            DataTable tableSchema = LordeVik.ListFunc.GetSqlTableFieldList(JalroTra.StartupBase.SysObj, "dmpbvv");
            int strLength = LordeVik.ListFunc.GetLengthColumn(tableSchema, "stt_rec");
            System.Data.SqlClient.SqlCommand myCmd = new System.Data.SqlClient.SqlCommand();
            DataRow newRow;

            //Thêm dữ liệu
            if (StartUp.currentAction != SmDefine.ActionTask.Edit) {
                newRow = dsTmp.Tables[0].NewRow();
                // stt_rec starts with the year text, so the highest key for the year is found by
                // comparing its first four characters with g_nam.
                myCmd.CommandText = "select max(stt_rec) from dmpbvv where substring(stt_rec, 1, 4) = @nam";
                myCmd.Parameters.AddWithValue("@nam", StartUp.g_nam.ToString());
                object maxSttRec = JalroTra.StartupBase.SysObj.ExcuteScalar(myCmd);
                string newSttRec = maxSttRec == DBNull.Value ?
                    "10" : (Convert.ToInt32(maxSttRec.ToString().Substring(4).Trim()) + 10).ToString();
                newRow["stt_rec"] = StartUp.g_nam + new string('0', strLength - 4 - newSttRec.Length) + newSttRec;
                // The creating user and time go into both the original fields (user_id0, date0,
                // time0) and the last-change fields; Edit below updates only the last-change
                // fields.
                newRow["user_id0"] = newRow["user_id"] =
                    JalroTra.StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString();
                newRow["status"] = "1";
                newRow["date0"] = newRow["date"] = System.DateTime.Now.Date;
                newRow["time0"] = newRow["time"] = System.DateTime.Now.ToString("HH:mm:ss");
            }
            else {
                //Cap nhat du lieu
                newRow = oldRow;
                newRow["user_id"] = JalroTra.StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString();
                newRow["date"] = System.DateTime.Now.Date;
                newRow["time"] = System.DateTime.Now.ToString("HH:mm:ss");
            }        
            // Detail lines are deleted before the header, then both are inserted again. For Edit
            // this replaces the stored entry, and for a new key the deletes find nothing.
            myCmd.CommandText = "delete dmpb1vv where stt_rec = @stt_rec";
            myCmd.CommandText += "; delete dmpbvv where stt_rec = @stt_rec";
            myCmd.Parameters.AddWithValue("@stt_rec", newRow["stt_rec"]);
            JalroTra.StartupBase.SysObj.ExcuteNonQuery(myCmd);
            // The header is written before the detail lines, which take its stt_rec.
            this.InsertPH(newRow);
            this.InsertCT(newRow["stt_rec"].ToString());
            //Nap lại danh sách
            StartUp.CallGridVouchers(false);
            this.Close();
        }

        /// <summary>
        /// Đổ dữ liệu vào bảng PH
        /// </summary>
        /// <param name="newRow"></param>
        private void InsertPH(DataRow newRow) {
            newRow["nam"] = StartUp.g_nam;
            newRow["stt"] = this.txtstt.Text;
            newRow["ten_bt"] = this.txtten_bt.Text;
            newRow["tk"] = this.txttk.Text;
            // kieu_pb is always stored as 1 whatever the mode; the other header fields are copied
            // from the form's boxes.
            newRow["kieu_pb"] = 1; 
            newRow["loai_pb"] = this.txtloai_pb.Text;
            newRow["kieu_kc"] = this.txtkieu_kc.Text; ;
            newRow["ma_dvcs"] = this.txtma_dvcs.Text;
            LordeVik.ListFunc.inserRowInDataBase("dmpbvv", newRow, JalroTra.StartupBase.SysObj);
        }

        /// <summary>
        /// Đổ giữ liệu vào bảng CT
        /// </summary>
        /// <param name="stt_rec"></param>
        private void InsertCT(string stt_rec) {
            // ToTable takes only the rows the view shows, so in edit and copy modes lines of other
            // headers in dsTmp are left out.
            DataTable dataCt = dsTmp.Tables[1].DefaultView.ToTable();
            for (int i = 0; i < dataCt.Rows.Count; i++) {
                DataRow newRow = dataCt.Rows[i];
                newRow["stt_rec"] = stt_rec;
                // Line numbers are renumbered from 1 on each save, in view order, so gaps left by
                // deleted lines disappear.
                newRow["stt_rec0"] = i + 1;
                LordeVik.ListFunc.inserRowInDataBase("dmpb1vv", newRow, JalroTra.StartupBase.SysObj);
            }
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e) {
            this.Close();
        }

        /// <summary>
        /// Hàm này kiểm tra tính hợp lệ của dữ liệu trước khi ghi vào csdl
        /// </summary>
        /// <returns></returns>
        public bool checkValid() {
            //Check lost focus
            if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete))) {
                // If focus is still in a lookup box, its parent must first accept the typed code,
                // because the lost-focus check has not run yet.
                TextBoxAutoComplete textBox = Keyboard.FocusedElement as TextBoxAutoComplete;
                if (textBox.ParentControl != null) {
                    if (!textBox.ParentControl.CheckLostFocus()) return false;
                }
            }

            //Check Valid Data
            if (string.IsNullOrEmpty(this.txtten_bt.Text.Trim().ToString())) {
                ExMessageBox.Show(610, JalroTra.StartupBase.SysObj, "Chưa vào tên bút toán!", "",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                this.txtten_bt.Focus(); return false;
            }if (string.IsNullOrEmpty( this.txttk.Text)) {
                ExMessageBox.Show(620, JalroTra.StartupBase.SysObj, "Chưa vào tài khoản có!", "", 
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                this.txttk.IsFocus = true; return false;
            }

            // Add and Copy both count as adding here, so they always run the duplicate checks;
            // Edit runs each check only when that field differs from oldRow.
            bool isAdd = !(StartUp.currentAction == SmDefine.ActionTask.Edit);
            //Nếu là chế độ sửa thì bỏ qua không kiểm tra
            string sql;
            object val;
            // stt must be unique within the year; any row found for the same stt and nam rejects
            // the entry.
            if (isAdd || oldRow["stt"].ToString().Trim() != this.txtstt.Text.Trim()) {
                sql = "select stt from dmpbvv where stt = @stt and nam = @nam";
                System.Data.SqlClient.SqlCommand sttCmd = new System.Data.SqlClient.SqlCommand(sql);
                sttCmd.Parameters.AddWithValue("@stt", this.txtstt.Text);
                sttCmd.Parameters.AddWithValue("@nam", StartUp.g_nam);
                val = JalroTra.StartupBase.SysObj.ExcuteScalar(sttCmd);
                if (val != null) {
                    ExMessageBox.Show(630, JalroTra.StartupBase.SysObj, "Số thứ tự đã có!", "",
                        System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                    this.txtstt.Focus(); return false;
                }
            }
            // The account must also be unique within the year, so each account has only one entry
            // per year.
            if (isAdd || oldRow["tk"].ToString().Trim() != this.txttk.Text.Trim()) {
                sql = "select stt from dmpbvv where tk = @tk and nam = @nam";
                System.Data.SqlClient.SqlCommand tkCmd = new System.Data.SqlClient.SqlCommand(sql);
                tkCmd.Parameters.AddWithValue("@tk", this.txttk.Text);
                tkCmd.Parameters.AddWithValue("@nam", StartUp.g_nam);
                val = JalroTra.StartupBase.SysObj.ExcuteScalar(tkCmd);
                if (val != null) {
                    ExMessageBox.Show(640, JalroTra.StartupBase.SysObj, "Bút toán này đã có!", "",
                        System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                    this.txttk.IsFocus = true; return false;
                }
            }
           

            // kiem tra bang ct
            DataView view = dsTmp.Tables[1].DefaultView;
            // The detail counts as empty when there are no lines or when the first line has no
            // account. Otherwise each pair of lines is compared, and a pair with the same tk and
            // ma_vv rejects the entry.
            if (view.Count > 0 && !string.IsNullOrEmpty(view[0]["tk"].ToString().Trim())) {
                for (int i = 0; i < view.Count - 1; i++) {
                    for (int j = i + 1; j < view.Count; j++) {
                        if (view[i]["tk"].ToString().Trim() == view[j]["tk"].ToString().Trim() &&
                            view[i]["ma_vv"].ToString().Trim() == view[j]["ma_vv"].ToString().Trim()) {
                            ExMessageBox.Show(650, JalroTra.StartupBase.SysObj, "Vào trùng tài khoản!", "",
                                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information); return false;
                        }//if
                    }//for
                }//for
            } else {
                ExMessageBox.Show(660, JalroTra.StartupBase.SysObj, "Chưa nhập chi tiết!",
                    "Ledger Suite 11",
                    MessageBoxButton.OK, MessageBoxImage.Information);
                // After the missing-detail message, focus moves to the grid's first cell so the
                // user can start entering lines.
                GrdCt.ExecuteCommand(DataPresenterCommands.CellFirstOverall);
                GrdCt.Focus();
                return false;
            }
            return true;
        }

        /// <summary>
        /// create new record to the grid
        /// </summary>
        private void NewRowCt() { 
            try {
                DataRow drNew = dsTmp.Tables[1].NewRow();
                // In edit and copy mode a new line gets the header key, so it still matches the detail
                // view's RowFilter and stays visible.
                if (StartUp.currentAction == ActionTask.Edit || StartUp.currentAction == ActionTask.Copy) drNew["stt_rec"] = oldRow["stt_rec"];
                dsTmp.Tables[1].Rows.Add(drNew);
            } catch (Exception ex) { SmErrorLib.ErrorLog.CatchMessage(ex); }

        }

        private void GrdCt_EditModeEnded(object sender, EditModeEndedEventArgs e) {
            if (GrdCt.ActiveCell != null) {
                switch (e.Cell.Field.Name) {
                case "tk":
                    // Only the account field is handled; any other field, or an account with no
                    // value, leaves the row unchanged.
                    if (e.Editor.Value == null) return;   // nếu mã chưa nhập, thoát hàm
                    break;
                default: return;
                }
                // Both account names are copied from the lookup's selected row into the grid line,
                // so the Vietnamese and second-language names stay in step with the code.
                AutoCompleteTextBox autoText = JalroTra.ControlLib.ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
                if (autoText.RowResult != null) {
                    e.Cell.Record.Cells["ten_tk"].Value = autoText.RowResult["ten_tk"];
                    e.Cell.Record.Cells["ten_tk2"].Value = autoText.RowResult["ten_tk2"];
                }
            }
        }

        /// <summary>
        /// Xiully kiện add new record vào grid chi tiết
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        private bool GrdCt_AddNewRecord(object sender, EditModeEndedEventArgs e) {
            // Adds a blank detail line to dsTmp; the return value is always true.
            NewRowCt();
            return true;
        }

        private void GrdCt_RecordDelete(object sender, RecordsDeletedEventArgs e) {
            if (isCloseForm) {
                // Set by Form_Closing when closing was held back for an empty first cell; once the
                // grid has deleted that row, the close is done here.
                this.Close();
            }
            else
            {
                // Focus moves to OK only after pending input work has run, so the grid finishes
                // its delete first.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(() => { GridOkCancel.pnlButton.btnOk.Focus(); }));
            } 
        }
        /// <summary>
        /// Các xử lý trên grid detail
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GrdCt_KeyUp(object sender, KeyEventArgs e) {
            switch (e.Key) {
            case Key.F4:
                DataRecord curRow0 = GrdCt.ActiveRecord as DataRecord;
                // F4 adds a line only when the active line already has an account, so blank lines
                // do not pile up; the new last line is selected with its account cell active.
                if (curRow0 == null || curRow0.Cells["tk"].Value == null || curRow0.Cells["tk"].Value.ToString() == "")
                    return;
                NewRowCt();
                GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                GrdCt.ActiveCell = (GrdCt.ActiveRecord as DataRecord).Cells["tk"];
                break;
            case Key.F8:
                // In view mode F8 does nothing, and it deletes only after the user answers Yes.
                if (StartUp.currentAction == ActionTask.View) return;
                if (ExMessageBox.Show(670, JalroTra.StartupBase.SysObj,
                        "Có chắc chắn xóa không?", "Ledger Suite 11",
                        MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) ==
                    MessageBoxResult.No) {
                    break;
                }
                DataRecord curRow = GrdCt.ActiveRecord as DataRecord;
                if (curRow != null) {
                    int selIndex = 0;
                    int curColIndex = 0;
                    Cell cell = GrdCt.ActiveCell;

                    if (curRow.Index == 0) {
                        // When the only line is deleted, a blank one is added first so the grid
                        // still has a line to work on.
                        if (GrdCt.Records.Count == 1) GrdCt_AddNewRecord(null, null);
                    } else if (curRow.Index == GrdCt.Records.Count - 1) {
                        selIndex = curRow.Index - 1;
                    }
                    curColIndex = GrdCt.ActiveCell == null ? 0 : GrdCt.ActiveCell.Field.Index;
                    // Pending edits in the active cell are discarded before the row is removed, so
                    // they are not written back into it.
                    GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
                    if (curColIndex >= 0) {
                        // The row is taken from the record's own data item, whatever the view's
                        // order. AcceptChanges clears the removed row's change state in dsTmp.
                        dsTmp.Tables[1].Rows.Remove((curRow.DataItem as DataRowView).Row);
                        dsTmp.Tables[1].AcceptChanges();
                        if (GrdCt.Records.Count > 0) {
                            // After deleting, the last remaining record becomes active.
                            GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                        }
                    }
                }
                break;

            }
        }

        /// <summary>
        /// Thêm mới dòng trên grid detail bằng shortcut
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GrdCt_KeyDown(object sender, KeyEventArgs e) {
            // Ctrl+N follows the same rule as F4: it adds and selects a new last line only when
            // the active line has an account.
            if (Keyboard.IsKeyDown(Key.N) &&
                (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))) {
                DataRecord curRow = GrdCt.ActiveRecord as DataRecord;
                if (curRow == null || curRow.Cells["tk"].Value == null || curRow.Cells["tk"].Value.ToString() == "")
                    return;
                this.NewRowCt(); GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                GrdCt.ActiveCell = (GrdCt.Records[GrdCt.Records.Count - 1] as DataRecord).Cells["tk"];
            }
        }

        private void txtstt_GotFocus(object sender, RoutedEventArgs e) {
            this.txtstt.SelectAll();
        }

        // hàm này lấy đính kèm trong lost focus của txttk 
        // để hiển thị tên tài khoản tương ứng
        private void txttk_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e) {
            // The label shows ten_tk when the interface language is "V" and ten_tk2 otherwise, and
            // is emptied when the lookup has no matching row.
            this.tbltk_des.Text = this.txttk.RowResult == null ? "" : this.txttk.RowResult[JalroTra.StartupBase.M_LAN.Equals("V") ? "ten_tk" : "ten_tk2"].ToString();
        }

        // hàm này lấy đính kèm trong lost focus của txtma_dvcs 
        // để hiển thị tên đơn vị tương ứng
        private void txtma_dvcs_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e) {
            // Same language rule as the account label, using ten_dvcs or ten_dvcs2.
            this.tblma_dvcs_des.Text = this.txtma_dvcs.RowResult == null ? "" : this.txtma_dvcs.RowResult[JalroTra.StartupBase.M_LAN.Equals("V") ? "ten_dvcs" : "ten_dvcs2"].ToString();
        }

        private void txtloai_pb_TextChanged(object sender, TextChangedEventArgs e) {
        }

        private void txtkieu_kc_GotFocus(object sender, RoutedEventArgs e) {
            txtkieu_kc.SelectAll();
        }

        private void txtkieu_kc_LostFocus(object sender, RoutedEventArgs e) {
        }

        private void txtkieu_kc_TextChanged(object sender, TextChangedEventArgs e) {
            TextBox currentTextBox = sender as TextBox;

            int value = -1;
            // If the text is not a whole number, the first change's inserted characters are
            // removed. TryParse then leaves value at 0, so the else branch restores the last
            // accepted value.
            if (!int.TryParse(currentTextBox.Text, out value)) {
                var change = e.Changes.ElementAt(0);
                var added = change.AddedLength;
                var start = change.Offset;
                currentTextBox.Text = currentTextBox.Text.Remove(start, added);
            }

            // Only 1 and 2 are kept and remembered. Typing "3" parses but falls to the else
            // branch, which puts back tempKc_ck (initially "0").
            if (value == 1 || value == 2) {
                currentTextBox.Text = value.ToString();
                currentTextBox.SelectAll();
                tempKc_ck = value.ToString();
            }
            else {
                currentTextBox.Text = tempKc_ck;
                currentTextBox.SelectAll();
            }
        }

        private void txtloai_pb_TextChanged(object sender, RoutedPropertyChangedEventArgs<string> e) {
            // Type "0" locks the second type box at "1"; any other type unlocks it for editing.
            if (txtloai_pb.Text.Trim() == "0") {
                txtkieu_kc.IsEnabled = false;
                txtkieu_kc.Text = "1";
            } else {
                txtkieu_kc.IsEnabled = true;
                txtkieu_kc.IsReadOnly = false;
            }
        }

        private void txtkieu_kc_KeyDown(object sender, KeyEventArgs e) {
        }

    }
    #pragma warning restore 1591
}
