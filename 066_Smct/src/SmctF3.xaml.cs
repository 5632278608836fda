/*
 * A WPF dialog that edits one voucher-type record, held as row 0 of the DataTable set as its
 * DataContext. On load it fills the status combo, the lookup filter, the m_sl_ct0 text box and the
 * barcode grid, all from ma_ct of that row. OK validates the fields, writes status and m_sl_ct0
 * back into the row, and sets bIsOK, which ShowDialog returns. The options button edits a copy of
 * Dmctct in a SmctOption dialog, then copies the edits back and saves each row to the database.
 * F4, F8 and Ctrl+N add and remove rows in the shared StartUp.dsBarcode table that the grid shows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Input;
using LorlaNor;
using SmErrorLib;
using JalroTra;
using COSXLSX.COYTCPSD0;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using System.Windows.Controls;

namespace Smct {
    public partial class SmctF3 : FormList {
        /// <summary>
        /// Set to true only by a successful OK; ShowDialog returns it after the window closes, so
        /// Cancel or Close leaves it false.
        /// </summary>
        public bool bIsOK;
        public bool ShowDialog() {
            base.ShowDialog();
            return bIsOK;
        }
        /// <summary>
        /// Must be assigned before the options button is used, since btnOption_Click copies it and
        /// writes back into its rows by index.
        /// </summary>
        DataTable _dtDmctct = null;
        public DataTable Dmctct {
            get { return _dtDmctct; }
            set { _dtDmctct = value;}
        }
        /// <summary>
        /// Backed by IsEditModeProperty, which defaults to false. The Loaded handler reads it to
        /// decide grid editability and starting focus, and the grid key handlers refuse to add or
        /// delete rows when it is false.
        /// </summary>
        public bool IsEditMode {
            get { return (bool)this.GetValue(IsEditModeProperty); }
            set{this.SetValue(IsEditModeProperty,value);}
        }
        public static readonly DependencyProperty IsEditModeProperty =
            DependencyProperty.Register("IsEditMode", typeof(bool), typeof(SmctF3), new UIPropertyMetadata(false));

        /// <summary>
        /// Replaced in the Loaded handler by the table behind the sorted status view, whose row
        /// count decides whether the combo stays enabled.
        /// </summary>
        DataTable dtStatus = new DataTable();
        public SmctF3() {
            InitializeComponent();

            // Shows ten_post when M_LAN is "V" and ten_post2 otherwise; txtMa_nt_PreviewLostFocus
            // makes the same choice for the currency name.
            cboStatus.DisplayMemberPath = StartupBase.M_LAN.Equals("V") ? "ten_post" : "ten_post2";
        }

        private void OkCancelButton_OnOk(object sender, RoutedEventArgs e) {
            if (CheckValid()) {

                // DataContext must be a DataTable with at least one row; only row 0 is read or
                // written.
                DataTable dt1 = this.DataContext as DataTable;
                object objStatus = cboStatus.SelectedItem;
                // With no selection, the row keeps its previous ma_post.
                if (objStatus != null) {
                    dt1.Rows[0]["ma_post"] = (objStatus as DataRowView).Row["ma_post"];
                }

                //Chỉ lưu so_ct0 nếu nó là kiểu so_ct 
                if (txtM_So_ct0.Text.Trim() == "") {
                    // -1 marks "no value". The Loaded handler turns -1 back into an empty text
                    // box, so a blank field survives a round trip. For example, typing " 12 "
                    // stores "12" in both m_sl_ct0 and m_sl_ct0_view, while an empty field stores
                    // -1 and DBNull.
                    dt1.Rows[0]["m_sl_ct0"] = -1;
                    dt1.Rows[0]["m_sl_ct0_view"] = DBNull.Value;
                }
                else {
                    dt1.Rows[0]["m_sl_ct0"] = dt1.Rows[0]["m_sl_ct0_view"] = txtM_So_ct0.Text.Trim();
                }
                
                // Reached only after CheckValid passes; otherwise the dialog stays open with focus
                // on the failing field.
                bIsOK = true;
                IsCancel = false;
                this.Close();
            }
        }

        /// <summary>
        /// Each check is gated on bOk, so only the first failing field shows its message and
        /// receives focus. The checks run in order: name, currency present, then the currency
        /// lookup's own CheckLostFocus test.
        /// </summary>
        bool CheckValid() {
            bool bOk = true;
            if (bOk && txtTen_ct.Text == "") {
                ExMessageBox.Show(220, StartupBase.SysObj, "Chưa vào tên c.từ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                bOk = false;
                txtTen_ct.Focus();
            }
            if (bOk && txtMa_nt.Text.Trim() == "") {
                ExMessageBox.Show(225, StartupBase.SysObj, "Chưa vào ngoại tệ ngầm định!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                bOk = false;
                txtMa_nt.IsFocus = true;
            }
            if (bOk && !txtMa_nt.CheckLostFocus()) {
                ExMessageBox.Show(230, StartupBase.SysObj, "Ngoại tệ ngầm định không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                bOk = false;
                txtMa_nt.IsFocus = true;
            }

            return bOk;
        }

        private void txtMa_gd_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e) {
            // RowResult is the lookup's matched row; with no match the label is cleared rather
            // than left showing an older name.
            if (txtMa_gd.RowResult == null) {
                lblTen_gd.Text = "";
                return;
            }
            lblTen_gd.Text = txtMa_gd.RowResult["ten_gd"].ToString();
        }

        private void OkCancelButton_OnCancel(object sender, RoutedEventArgs e) {
            // Leaves IsCancel at whatever the Loaded handler set, which is IsEditMode, while
            // btnClose_Click forces it to false.
            this.Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e) {
            IsCancel = false;
            this.Close();
        }

        // KHÔNG BIẾT tại sao dùng hàm loaded của windows lại không thể sử dụng các hàm liên quan  đến CSDL
        // tại sự kiện LOADED phải sử dụng page Loaded thì mới sử dụng được...>=> 23.7.2014
        private void this_Loaded(object sender, RoutedEventArgs e) {
            // The barcode page starts hidden. The first query returns two result sets: posts for
            // this ma_ct (Tables[0]) and rows of dmloaihdthue with a non-empty ma_ct_qs
            // (Tables[1]).
            pageBarcodeInfo.Visibility = System.Windows.Visibility.Collapsed;
            DataTable dt1 = this.DataContext as DataTable;
            SqlCommand cmd = new SqlCommand("SELECT ma_post, ten_post, ten_post2 FROM DmPost WHERE ma_ct = @mact; select ma_ct_qs from dmloaihdthue where ISNULL(ma_ct_qs,'') not like ''");
            // ma_ct is passed as an 8-character char parameter.
            cmd.Parameters.Add("@mact", SqlDbType.Char, 8).Value = dt1.Rows[0]["ma_ct"];
            DataSet ds = StartupBase.SysObj.ExcuteReader(cmd);
            this.dtStatus = ds.Tables[0];
            this.cboStatus.DataContext = this.dtStatus;

            // ItemsSource is then replaced by GetPostInfo's rows for this ma_ct, sorted by
            // ma_post. This overrides the DataContext set just above as the combo's item source,
            // and it is the view whose indexes SelectedIndex refers to below.
            DataView dvStatus = StartupBase.SysObj.GetPostInfo(dt1.Rows[0]["ma_ct"].ToString()).DefaultView.ToTable().AsEnumerable().OrderBy(x => x.Field<string>("ma_post")).AsDataView();
            this.cboStatus.ItemsSource = dvStatus;


            this.dtStatus = dvStatus.Table;
            // Only when option M_QL_HD is "1". The filter is a substring match, so a trimmed ma_ct
            // of "AB" matches a ma_ct_qs of "AB,CD" and also one of "ABC"; any match disables
            // txtM_dmqs.
            if (StartupBase.SysObj.GetOption("M_QL_HD").ToString().Equals("1"))
            {
                DataTable dt = ds.Tables[1];
                DataRow[] foundRows;
                // Đưa điều kiện lọc data vào chuỗi.
                // Lọc các ma_ct_qs = ma_ct được chọn
                foundRows = dt.Select("ma_ct_qs LIKE '%" + dt1.Rows[0]["ma_ct"].ToString().Trim() + "%'");
                // Nếu tìm được ít nhất 1 hàng thì thực hiện thao
                if(foundRows.Length > 0)
                {
                    // Disable Routing.
                    txtM_dmqs.IsEnabled = false;
                }
            }

            // The saved ma_post, trimmed, used below to preselect the matching entry in the combo.
            string temp = dt1.Rows[0]["ma_post"].ToString().Trim();
            // Restricts the txtMa_gd lookup to rows with the same ma_ct as the record.
            txtMa_gd.Filter = string.Format("ma_ct = '{0}'", dt1.Rows[0]["ma_ct"]);
            // Reverses the -1 sentinel written by the OK handler.
            if (dt1.Rows[0]["m_sl_ct0"].ToString() == "-1") {
                txtM_So_ct0.Text = "";
            } else {
                txtM_So_ct0.Text = dt1.Rows[0]["m_sl_ct0"].ToString();
            }
            // With zero or one status, the combo is locked; one status is preselected, and with
            // zero nothing is selected, so OK keeps ma_post unchanged.
            if (this.dtStatus.Rows.Count <= 1) {
                if (this.dtStatus.Rows.Count == 1) {
                    this.cboStatus.SelectedIndex = 0;
                }
                this.cboStatus.IsEnabled = false;
            }
            else {
                // Compares trimmed values and does not stop at the first hit, so the last matching
                // index wins; if nothing matches, nothing is selected.
                for (int i = 0; i < dvStatus.Count; i++) {
                    if (dvStatus[i]["ma_post"].ToString().Trim() == temp) {
                        this.cboStatus.SelectedIndex = i;
                    }
                }
            }

            //Load barcode
            cmd = new SqlCommand("select * from dmctct2 where ma_ct=@mact ORDER BY stt");
            // The barcode rows go into the static StartUp.dsBarcode, ordered by stt. AddNewRow and
            // the F8 handler change that same table, and the grid reflects their changes through
            // its DefaultView.
            cmd.Parameters.Add("@mact", SqlDbType.Char, 8).Value = dt1.Rows[0]["ma_ct"];
            StartUp.dsBarcode = StartupBase.SysObj.ExcuteReader(cmd);
            this.Grd.DataSource = StartUp.dsBarcode.Tables[0].DefaultView;

            // Depends on the grid having built its first field layout from the data source just
            // assigned.
            foreach (Field fld in this.Grd.FieldLayouts[0].Fields) {
                fld.Settings.AllowEdit = IsEditMode;
            }

            // In edit mode focus starts on the name field; in view mode it starts on the close
            // button.
            IsCancel = IsEditMode;
            if (IsEditMode)
                txtTen_ct.Focus();
            else
                btnClose.Focus();
        }
        private void btnOption_Click(object sender, RoutedEventArgs e) {
            // Copy makes a separate table, so edits in the options dialog reach Dmctct only if
            // that dialog returns true.
            DataTable dtSource = this.Dmctct.Copy();
            SmctOption dmctOption = new SmctOption();
            ((DataPresenterBase)dmctOption.DataView).DataSource = dtSource.DefaultView;
            dmctOption.Title = LorlaNor.SysFunc.Cat_Dau(dmctOption.Title);
            dmctOption.IsEditMode = IsEditMode;
            // Puts the first cell of the first record in focus when there are records.
            if (((DataPresenterBase)dmctOption.DataView).Records.Count > 0) {
                ((DataPresenterBase)dmctOption.DataView).ActiveCell = (((DataPresenterBase)dmctOption.DataView).Records[0] as DataRecord).Cells[0];
            }
            ((DataPresenterBase)dmctOption.DataView).Focus();
            if (dmctOption.ShowDialog() == false) {
                return;
            }

            string s, ma_dm, ma_ct, caption, caption2;
            decimal order, order2, width, carry;
            bool status, status2, status3, status4, status5;
            DataTable dt1 = this.DataContext as DataTable;
            ma_ct = dt1.Rows[0]["ma_ct"].ToString();
            // Rows are matched by index, which holds because the copy keeps Dmctct's row order and
            // count. The decimal and bool casts throw if any of those columns holds DBNull.
            for (int i = 0; i < dtSource.Rows.Count; ++i) {
               
                Dmctct.Rows[i]["ma_dm"] = ma_dm = dtSource.Rows[i]["ma_dm"].ToString();
                Dmctct.Rows[i]["caption"] = caption = dtSource.Rows[i]["caption"].ToString();
                Dmctct.Rows[i]["caption2"] = caption2 = dtSource.Rows[i]["caption2"].ToString();
                Dmctct.Rows[i]["order"] = order = (decimal)dtSource.Rows[i]["order"];
                Dmctct.Rows[i]["order2"] = order2 = (decimal)dtSource.Rows[i]["order2"];
                Dmctct.Rows[i]["width"] = width = (decimal)dtSource.Rows[i]["width"];
                Dmctct.Rows[i]["carry"] = carry = (decimal)dtSource.Rows[i]["carry"];
                Dmctct.Rows[i]["status"] = status = (bool)dtSource.Rows[i]["status"];
                Dmctct.Rows[i]["status2"] = status2 = (bool)dtSource.Rows[i]["status2"];
                Dmctct.Rows[i]["status3"] = status3 = (bool)dtSource.Rows[i]["status3"];
                Dmctct.Rows[i]["status4"] = status4 = (bool)dtSource.Rows[i]["status4"];
                Dmctct.Rows[i]["status5"] = status5 = (bool)dtSource.Rows[i]["status5"];
                
                // One UPDATE per row, keyed by ma_ct and the untrimmed ma_dm, writing every
                // editable column whether or not it changed.
                s = "UPDATE dmctct SET [order]=@order, width=@width, carry=@carry, [status]=@status, [status2]=@status2, [status3]=@status3, [status4]=@status4, [status5]=@status5, [caption] = @caption, [caption2] = @caption2,[order2]=@order2 WHERE ma_ct=@mact AND ma_dm=@madm";
                SqlCommand cmd = new SqlCommand(s);
                cmd.Parameters.AddWithValue("@order", order);
                cmd.Parameters.AddWithValue("@width", width);
                cmd.Parameters.AddWithValue("@carry", carry);
                cmd.Parameters.AddWithValue("@status", status);
                cmd.Parameters.AddWithValue("@status2", status2);
                cmd.Parameters.AddWithValue("@status3", status3);
                cmd.Parameters.AddWithValue("@status4", status4);
                cmd.Parameters.AddWithValue("@status5", status5);
                cmd.Parameters.AddWithValue("@caption", caption);
                cmd.Parameters.AddWithValue("@caption2", caption2);
                cmd.Parameters.AddWithValue("@order2", order2);
                cmd.Parameters.AddWithValue("@mact", ma_ct);
                cmd.Parameters.AddWithValue("@madm", ma_dm);
                StartupBase.SysObj.ExcuteNonQuery(cmd);
                
                //Check xem enabled_status có bằng 3 không. Nếu bằng 3 thì lưu thông tin vào DMCT
                if(dtSource.Rows[i]["enabledstatus"].ToString().Trim() == "3")
                {
                    // When enabledstatus is 3, status3 is also written as 1 or 0 into the Dmct
                    // column named by the trimmed ma_dm. Any "]" in the name is doubled so it
                    // stays inside the bracketed identifier, and the in-memory record row gets the
                    // same value.
                    ma_dm = ma_dm.Trim();
                    s = string.Format("UPDATE Dmct SET [{0}] = {1} WHERE ma_ct = @mact", ma_dm.Replace("]", "]]"), status3 ? "1" : "0");
                    cmd = new SqlCommand(s);
                    cmd.Parameters.AddWithValue("@mact", ma_ct);
                    StartupBase.SysObj.ExcuteNonQuery(cmd);
                    dt1.Rows[0][ma_dm] = (status3 ? 1: 0); 	
                }
                //Check xem enabled_status có bằng 4 không. Nếu bằng 4 thì lưu thông tin vào DMCT
                if (dtSource.Rows[i]["enabledstatus"].ToString().Trim() == "4") {
                    // The same as the status3 branch, but for enabledstatus 4, using status4.
                    ma_dm = ma_dm.Trim();
                    s = string.Format("UPDATE Dmct SET [{0}] = {1} WHERE ma_ct = @mact", ma_dm.Replace("]", "]]"), status4 ? "1" : "0");
                    cmd = new SqlCommand(s);
                    cmd.Parameters.AddWithValue("@mact", ma_ct);
                    StartupBase.SysObj.ExcuteNonQuery(cmd);
                    dt1.Rows[0][ma_dm] = (status4 ? 1 : 0);
                }
                //Check xem enabled_status có bằng 5 không. Nếu bằng 5 thì lưu thông tin vào DMCT
                if (dtSource.Rows[i]["enabledstatus"].ToString().Trim() == "5") {
                    // The same again for enabledstatus 5, using status5, with the command executed
                    // through Sql rather than StartupBase.SysObj.
                    ma_dm = ma_dm.Trim();
                    s = string.Format("UPDATE Dmct SET [{0}] = {1} WHERE ma_ct = @mact", ma_dm.Replace("]", "]]"), status5 ? "1" : "0");
                    cmd = new SqlCommand(s);
                    cmd.Parameters.AddWithValue("@mact", ma_ct);
                    Sql.ExcuteNonQuery(cmd);
                    dt1.Rows[0][ma_dm] = (status5 ? 1 : 0);
                }


            }

            // Runs once, after all rows are saved.
            StartupBase.SysObj.UpdateFreeCodeInfo();
        }

        protected override bool IsEnterToPassObject(object sender) {
            // Masked text boxes always return true here; every other control is left to the base
            // form's rule.
            if (sender is CustomMaskedTextBox) {
                return true;
            }
            return base.IsEnterToPassObject(sender);
        }
        private void txtMa_nt_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e) {
            if (txtMa_nt.RowResult == null) {
                lblTen_nt.Text = "";
                return;
            }
            if (StartupBase.M_LAN.Equals("V")) {
                lblTen_nt.Text = txtMa_nt.RowResult["ten_nt"].ToString();
            }
            else {
                lblTen_nt.Text = txtMa_nt.RowResult["ten_nt2"].ToString();
            }
        }

        #region Helper
        private void AddNewRow() {
            try {
                // Only text_box and ky_tu are set to empty strings; other columns keep the table's
                // defaults.
                DataRow dr = StartUp.dsBarcode.Tables[0].NewRow();
                dr["text_box"] = ""; // Temp . String values 
                dr["ky_tu"] = "";
                StartUp.dsBarcode.Tables[0].Rows.Add(dr);
            }
            catch (Exception exception) {
                // Any failure is logged and the row is not added.
                ErrorLog.CatchMessage(exception);
            }
        }
        #endregion

        private void Grd_EditModeEnded(object sender, EditModeEndedEventArgs e) {
        }

        #region Grd Action
        private void Grd_KeyUp(object sender, KeyEventArgs e) {
            switch (e.Key) {
                // When the grid already has records, a new row is added only if the active record
                // exists and its text_box is non-empty. An empty grid can always receive a first
                // row, in edit mode only.
                case Key.F4: // Add New Row
                    if (Grd.Records.Count > 0) {
                        DataRecord drActive = Grd.ActiveRecord as DataRecord;
                        if ((drActive == null || drActive.Cells["text_box"].Value == null || drActive.Cells["text_box"].Value.ToString() == "")) {
                            return;
                        }
                    }

                    if (!IsEditMode) return;


                    AddNewRow();
                    // The new row is last, so the last record is activated and editing starts in
                    // its text_box cell.
                    Grd.ActiveRecord = Grd.Records[Grd.Records.Count - 1];   // focus row moi~
                    Grd.ActiveCell = (Grd.ActiveRecord as DataRecord).Cells["text_box"];  // focus cell dau tien 
                    break;
                case Key.F8: // Delete a Row
                    {
                        // Deletion asks for confirmation, and No is the default button.
                        if (!IsEditMode) return;

                        // Delete Focus row -> N.B have to Change 2 Datasource (visual=> editable) 
                        if (ExMessageBox.Show(240, StartupBase.SysObj, "Có chắc chắn xóa không?", "Ledger Suite 11 .NET", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                            return;
                        DataRecord drActive = Grd.ActiveRecord as DataRecord;
                        if (drActive != null) {
                            int curCellIndex = 0;

                            // Deleting the first record adds a blank row at the end first.
                            // Deleting the last of several moves the active cell to the previous
                            // record's first cell, so focus does not stay on the removed row.
                            if (drActive.Index == 0) {
                                AddNewRow(); // Add a new Row first and then delete
                            }
                            else {
                                if (drActive.Index == Grd.Records.Count - 1) {
                                    Grd.ActiveCell = (Grd.Records[drActive.Index - 1] as DataRecord).Cells[0];
                                }
                            }
                            curCellIndex = Grd.ActiveCell == null ? 0 : Grd.ActiveCell.Field.Index;

                            // Pending edits are discarded before the underlying DataRow is removed
                            // from StartUp.dsBarcode.
                            Grd.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);   // clear input
                            if (curCellIndex >= 0) {
                                //1. Change visual datasource, for displaying by index 
                                StartUp.dsBarcode.Tables[0].Rows.Remove((drActive.DataItem as DataRowView).Row); // Bind with Grid.ItemSource
                                // AcceptChanges commits the removal in the table, so the row
                                // leaves it entirely rather than remaining as a deleted row.
                                StartUp.dsBarcode.Tables[0].AcceptChanges();

                                //2. Change the editable, wait  until Save

                                if (Grd.Records.Count > 0)  // select prev row
                                    Grd.ActiveRecord = Grd.Records[Grd.Records.Count - 1];
                            }
                        }
                        break;
                    }
            }
        }
        private void Grd_KeyDown(object sender, KeyEventArgs e) {
            // Ctrl+N applies the same add rule as F4. Unlike F4, it needs an active record with
            // non-empty text_box even when the grid is empty, and it does not move into a cell.
            if (Keyboard.IsKeyDown(Key.N))
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    // Add New Row
                    DataRecord drActive = Grd.ActiveRecord as DataRecord;
                    if ((drActive == null || drActive.Cells["text_box"].Value == null || drActive.Cells["text_box"].Value.ToString() == "")) return;

                    if (!IsEditMode) return;

                    AddNewRow();
                    Grd.ActiveRecord = Grd.Records[Grd.Records.Count - 1];   // focus row moi~
                }
        }
        #endregion

        private void txtM_So_ct0_GotFocus(object sender, RoutedEventArgs e) {
            // SelectAll is posted at Background priority, so it runs after the focus change has
            // been handled instead of during the GotFocus event.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() => {
                this.txtM_So_ct0.SelectAll();
            }));
        }

        private void cboStatus_LostFocus(object sender, RoutedEventArgs e) {
        }
    }
}
