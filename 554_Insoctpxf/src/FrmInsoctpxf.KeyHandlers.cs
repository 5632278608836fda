/*
 * Handles keyboard and focus events for a voucher entry form. The header is the first row of the
 * default view of DsTrans table 0, and the detail lines are the rows of table 1 shown in GrdCt.
 * Grid keys add, copy, delete and reorder detail lines and open a picker of receipt prices, while
 * field handlers keep header columns such as invoice book, serial, document number and dates in
 * step as focus moves. Most handlers return at once outside edit mode, and several defer focus or
 * text changes through Dispatcher.BeginInvoke so they run after WPF finishes the current focus
 * change. Separate routines cancel an electronic invoice by re-saving the voucher with status 3
 * after a login dialog, run invoice allocation, and run the Ctrl+F3 and Ctrl+F8 actions through
 * UpdateQlHD.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using System.Windows.Input;
using System.Data;
using SmDefine;
using JalroTra;
using SmVoucherLib;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using SmErrorLib;
using ArapLib;
using JalroTra.ControlLib;
using FrmLogin = CALMEVIA.FrmLogin;

namespace Insoctpxf
{
    public partial class FrmInsoctpxf : FormTrans
    {
        /// <summary>
        /// Grid key handler: F4 adds or copies lines, F5 picks a price from receipts for the active
        /// item, and F8 deletes lines. It does nothing outside edit mode or when IsEInvoice is set.
        /// </summary>
        private void GrdCt_KeyUp(object sender, KeyEventArgs e)
        {
            if (!IsInEditMode.Value || IsEInvoice)
                return;
            switch (e.Key)
            {
                case Key.F4:
                    GrdCt.ExecuteCommand(DataPresenterCommands.StartEditMode);
                    // Starting edit mode lets the cell's autocomplete box take focus. If
                    // CheckLostFocus then rejects its text, no line is added and the bad entry
                    // stays to be corrected.
                    if (Keyboard.FocusedElement.GetType().Name.Equals("TextBoxAutoComplete"))
                    {
                        AutoCompleteTextBox txt = (Keyboard.FocusedElement as TextBoxAutoComplete).ParentControl;
                        if (!txt.CheckLostFocus())
                            return;
                    }
                    // Plain F4 appends a blank line. Ctrl+F4 inserts a blank line through
                    // InsertRecord when nothing is selected, otherwise it copies every selected
                    // record through CopyMultiRecord; both target the ma_vt column.
                    switch (Keyboard.Modifiers)
                    {
                        case ModifierKeys.None:
                            NewRowCt();
                            // The new line is taken to be the last record, which is where
                            // NewRowCt's row is expected to land, and the cursor is put in its
                            // ma_vt cell.
                            GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                            GrdCt.ActiveCell = (GrdCt.ActiveRecord as DataRecord).Cells["ma_vt"];
                            break;
                        case ModifierKeys.Control:
                            DataRecord[] r = GrdCt.GetSelectedRecords().Cast<DataRecord>().ToArray();
                            if (r.Length == 0)
                                InsertRecord((Action)(() => NewRowCt()), GrdCt, "ma_vt");
                            else
                                CopyMultiRecord(r, GrdCt, "ma_vt");
                            break;
                    }
                    break;
                case Key.F5:
                    if (GrdCt.ActiveRecord != null)
                    {
                        // F5 works only on the active record's ma_vt cell, and only when that cell
                        // is hosted by a ControlHostEditor, from which the autocomplete textbox is
                        // taken.
                        CellValuePresenter cvpMa_vt = CellValuePresenter.FromCell((GrdCt.ActiveRecord as DataRecord).Cells["ma_vt"]);    //Cell Hiện tại
                        if (cvpMa_vt != null)
                        {
                            ControlHostEditor editorMa_vt = cvpMa_vt.Editor as ControlHostEditor;   //Nếu là editor
                            if (editorMa_vt != null)
                            {
                                AutoCompleteTextBox txtMa_vt = ControlFunction.GetAutoCompleteControl(editorMa_vt);
                                if (string.IsNullOrEmpty(txtMa_vt.Text.Trim()))
                                {
                                    ExMessageBox.Show(1135, "Chưa nhập mã vật tư!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    return;
                                }
                                if (txtMa_vt != null)
                                {
                                    // Khi autocomplete hàng hóa gõ hết mã cần tìm không chặn được text changed
                                    if (txtMa_vt.CheckLostFocus())
                                    {
                                        #region Tìm trong phiếu nhập những mã hàng mà số lượng còn lại >0

                                        // The voucher date is formatted as yyyyMMdd, so 5 March
                                        // 2024 gives "20240305". An unset date gives an empty
                                        // string, which is passed to GetGiaPN with the item,
                                        // warehouse and customer codes.
                                        string ngay_pn = txtNgay_ct.Value == null ? "" : string.Format("{0:yyyyMMdd}", txtNgay_ct.dValue);

                                        string ma_vt = (GrdCt.ActiveRecord as DataRecord).Cells["ma_vt"].Value.ToString();
                                        string ma_kho = (GrdCt.ActiveRecord as DataRecord).Cells["ma_kho_i"].Value.ToString();
                                        DataTable dtGia_pn = StartUp.GetGiaPN(ngay_pn, ma_vt, ma_kho, txtMa_kh.Text);

                                        // A non-empty result opens the FrmInsoctpxf_PN dialog on
                                        // the active record. Unless that dialog is cancelled, the
                                        // header flag px_gia_dd is set to 1; totals are
                                        // recalculated either way.
                                        if (dtGia_pn.Rows.Count > 0)
                                        {

                                            FrmInsoctpxf_PN f = new FrmInsoctpxf_PN(dtGia_pn, GrdCt.ActiveRecord, Voucher_Ma_nt0);
                                            f.ShowDialog();
                                            if (!f.IsCancel)
                                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["px_gia_dd"] = 1;
                                            UpdateTotal();
                                        }
                                        else
                                        {
                                            // A returned table with no columns shows no message.
                                            // Only a table that has columns but no rows reports
                                            // that no receipt was found.
                                            if (dtGia_pn.Columns.Count != 0)   //DataTable rỗng
                                               ExMessageBox.Show(1140, "Không tìm thấy phiếu nhập cho vật tư này!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        }


                                        #endregion Tìm trong phiếu nhập những mã hàng mà số lượng còn lại >0
                                    }
                                    else
                                    {
                                        // The same not-found message is shown when the typed item
                                        // code does not pass CheckLostFocus.
                                        ExMessageBox.Show(1140, "Không tìm thấy phiếu nhập cho vật tư này!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    }
                                }
                            }
                        }
                    }
                    break;
                case Key.F8:
                    // F8 deletes the selected records, or the active record when nothing is
                    // selected. It first asks a Yes/No question whose default answer is No.
                    Record[] r8 = GrdCt.GetSelectedRecords();
                    if (r8.Length == 0)
                    {
                        if (ExMessageBox.Show(1150, "Có xoá dòng ghi hiện thời không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                            return;
                    }
                    else if (ExMessageBox.Show(1073, "Có xoá những dòng ghi đã đánh dấu?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                        return;

                    DataRecord dr8 = GrdCt.ActiveRecord as DataRecord;
                    if (dr8 == null && r8.Length != 0)
                        dr8 = r8[0] as DataRecord;
                    if (dr8 != null)
                    {
                        // inOfRowDel is the index to reselect after deletion. When the only line
                        // is deleted, GrdCt_AddNewRecord first adds a blank line so the grid keeps
                        // a row. When the last line is deleted, the target moves up one, so
                        // deleting index 4 of 5 records reselects index 3.
                        int inOfRowDel = 0;
                        int focusIndex = 0;
                        Cell oldpos = GrdCt.ActiveCell;
                        inOfRowDel = dr8.Index;
                        if (dr8.Index == 0)
                        {
                            if (GrdCt.Records.Count == 1)
                                GrdCt_AddNewRecord(null, null);
                        }
                        else if (dr8.Index == GrdCt.Records.Count - 1)
                        {
                            inOfRowDel = dr8.Index - 1;
                        }
                        focusIndex = GrdCt.ActiveCell == null ? 0 : GrdCt.ActiveCell.Field.Index;
                        // Pending edits in the current cell are discarded before the underlying
                        // rows are removed from table 1.
                        GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
                        if (focusIndex >= 0)
                        {
                            if (r8.Length == 0)
                                StartUpTrans.DsTrans.Tables[1].Rows.Remove((dr8.DataItem as DataRowView).Row);
                            else
                            {
                                foreach (DataRecord rd in r8)
                                {
                                    StartUpTrans.DsTrans.Tables[1].Rows.Remove((rd.DataItem as DataRowView).Row);
                                }
                            }
                            // AcceptChanges commits the removals, so the table keeps no rows
                            // marked as deleted.
                            StartUpTrans.DsTrans.Tables[1].AcceptChanges();
                            // The target index is clamped to the last record. For example,
                            // deleting three marked lines from six with inOfRowDel at 4 leaves
                            // three records, so index 2 is selected.
                            if (GrdCt.Records.Count > 0)
                                GrdCt.ActiveRecord = GrdCt.Records[inOfRowDel > GrdCt.Records.Count - 1 ? GrdCt.Records.Count - 1 : inOfRowDel];
                            UpdateTotal();
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        public override string GetLanguageString(string code, string language)
        {
            return StartUp.GetLanguageString(code, language);
        }

        /// <summary>
        /// Copies tk_cn from the chosen tax account row into the header column tk_thue_co_cn. When
        /// that value is "0", the second customer code is cleared, and the IsTabStop binding of
        /// txtMa_kh2 is refreshed so it is evaluated again against the new value.
        /// </summary>
        private void txtTk_thue_co_ValueChanged()
        {
            if (txtTk_thue_co.RowResult != null)
            {
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tk_thue_co_cn"] = txtTk_thue_co.RowResult["tk_cn"].ToString();
                if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tk_thue_co_cn"].ToString().Trim().Equals("0"))
                    txtMa_kh2.Text = "";
                ControlFunction.RefreshSingleBinding(txtMa_kh2, Control.IsTabStopProperty);
            }
        }

        /// <summary>
        /// After edit mode ends, field visibility is reset and Voucher_Ma_nt0 is recomputed. Its
        /// Value is true when the header currency equals the system base currency M_MA_NT0, and its
        /// Text holds the header currency code.
        /// </summary>
        private void FormMain_EditModeEnded(object sender, string menuItemName, RoutedEventArgs e)
        {
            IsVisibilityFieldsXamDataGridBySua_Tien();
            Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(JalroTra.Sys.Option.M_MA_NT0);
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
        }

        /// <summary>
        /// In the base currency the exchange rate field is passed over. Tab navigation on GrNT is
        /// set to Continue so that the simulated Tab key can move focus out of that group.
        /// </summary>
        private void txtTy_gia_GotFocus(object sender, RoutedEventArgs e)
        {
            if (Voucher_Ma_nt0.Value)
            {
                KeyboardNavigation.SetTabNavigation(GrNT, KeyboardNavigationMode.Continue);
                Win32.SendKey(ModifierKeys.None, Key.Tab);
            }

        }

        /// <summary>
        /// The tax-edit check box also sets the tax-account edit flag. Focus then goes to the tax
        /// amount when the box is checked, or to the due date when it is cleared.
        /// </summary>
        private void ChkSuaThue_Click(object sender, RoutedEventArgs e)
        {
            IsCheckedSua_Thue.Value = (bool)ChkSuaThue.IsChecked;
            IsCheckedSua_tkthue.Value = IsCheckedSua_Thue.Value;
            if ((bool)ChkSuaThue.IsChecked)
            {
                txtT_thue_nt.Focus();
            }
            else
            {
                txtHan_tt.Focus();
            }

        }

        /// <summary>
        /// Fills txtSoDuKH with the customer balance from ArFuncLib.GetSdkh13, using the header's
        /// ma_kh and ma_nx and the voucher code.
        /// </summary>
        private void LoadDataDu13()
        {
            txtSoDuKH.Value = ArFuncLib.GetSdkh13(StartupBase.SysObj, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh"].ToString(), StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nx"].ToString(), StartUpTrans.Ma_ct);
        }

        /// <summary>
        /// When the invoice book field loses focus, copies the chosen book's settings into the
        /// header row. It stops outside edit mode, when tinh_trang_hddt is anything other than "0",
        /// or when no book row is chosen.
        /// </summary>
        private void txtMa_qs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            DataRowView rowT1 = StartUpTrans.DsTrans.Tables[0].DefaultView[0];

            DataRow rowTxt = txtMa_qs.RowResult;

            if (!IsInEditMode.Value)
                return;
            if (rowT1["tinh_trang_hddt"].ToString().Trim() != "0")
                return;
            if (rowTxt == null)
                return;

            #region Gán lại các giá trị của quyển số

            // sd_hddt_yn becomes 1 only when the book's is_hddt is "1". For any other book, the
            // invoice exchange rate, the handling flag and the adjustment note are reset.
            rowT1["sd_hddt_yn"] = GetSd_hddt_yn(rowTxt["is_hddt"]);
            if (rowT1["sd_hddt_yn"].ToString().Trim() == "0")
            {
                rowT1["ty_gia_hd"] = 0;
                rowT1["xu_ly_hddt"] = 0;
                rowT1["gc_dc_hddt"] = string.Empty;
            }
            #endregion Gán lại các giá trị của quyển số

            rowT1["so_seri"] = txtMa_qs.RowResult["so_seri"].ToString().Trim();


            // The block below is skipped when focus is moving to a toolbar button, so clicking a
            // toolbar command does not rewrite these fields. It also needs a non-empty ma_qs.
            if (e.NewFocus == null || !e.NewFocus.GetType().Equals(typeof(ToolBarButton)))
                if (!string.IsNullOrEmpty((rowT1["ma_qs"].ToString())))
                {
                    rowT1["mau_hddt"] = txtMa_qs.RowResult["mau_hd"].ToString();
                    rowT1["so_seri_hddt"] = txtMa_qs.RowResult["so_seri"].ToString();

                    if ((string.IsNullOrEmpty(rowT1["so_seri"].ToString().Trim())) && (txtMa_qs.RowResult != null))
                        txtSo_seri.Text = txtMa_qs.RowResult["so_seri"].ToString();

                    // kh_mau_hd is taken from the book when it is empty or when ChkThueDauRa is
                    // checked. If the book has no kh_mau_hd, its mau_hd is used instead.
                    if (((string.IsNullOrEmpty(rowT1["kh_mau_hd"].ToString().Trim())) || (ChkThueDauRa.IsChecked == true)) && (txtMa_qs.RowResult != null))
                    {
                        txtkh_mau_hd.Text = txtMa_qs.RowResult["kh_mau_hd"].ToString();
                        if (string.IsNullOrEmpty(txtkh_mau_hd.Text.Trim()))
                            txtkh_mau_hd.Text = txtMa_qs.RowResult["mau_hd"].ToString();
                    }

                    // Since && binds tighter than ||, this condition is true when so_ct is empty,
                    // or when IsNd51 is set and the book field's data has changed.
                    if (string.IsNullOrEmpty(rowT1["so_ct"].ToString().Trim()) || (IsNd51) && txtMa_qs.IsDataChanged)
                    {
                        // so_cttmp and ma_qstmp remember the number last generated and the book it
                        // came from. GetNewSoct is called only when no number is remembered, when
                        // the book differs, or when IsNd51 is set; otherwise the remembered number
                        // is restored.
                        if (string.IsNullOrEmpty(rowT1["so_cttmp"].ToString().Trim())
                            || !rowT1["ma_qs"].ToString().Trim().Equals(rowT1["ma_qstmp"].ToString().Trim()) || IsNd51)
                        {
                            txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, txtMa_qs.Text);
                            rowT1["so_cttmp"] = txtSo_ct.Text;
                            rowT1["ma_qstmp"] = txtMa_qs.Text;
                        }
                        else txtSo_ct.Text = rowT1["so_cttmp"].ToString().Trim(); // Nhớ lần trước để lui
                    }

                    if ((int)GetSd_hddt_yn(txtMa_qs.RowResult["is_hddt"]) == 1)
                    {
                        rowT1["mau_hddt"] = txtMa_qs.RowResult["mau_hd"].ToString();
                        rowT1["so_seri_hddt"] = txtMa_qs.RowResult["so_seri"].ToString();
                        // so_ct_hddt is so_ct trimmed and then left-padded with spaces to the
                        // database length of so_ct. For example, "123" with a length of 12 becomes
                        // nine spaces followed by "123".
                        rowT1["so_ct_hddt"] = rowT1["so_ct"].ToString().Trim().PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_ct"), ' ');
                    }
                    else
                    {
                        rowT1["mau_hddt"] = string.Empty;
                        rowT1["so_seri_hddt"] = string.Empty;
                        rowT1["so_ct_hddt"] = string.Empty;
                    }
                }
            // ma_file is copied whenever the book has one, even when focus went to a toolbar
            // button.
            if (!string.IsNullOrEmpty(rowTxt["ma_file"].ToString()))
                rowT1["ma_file"] = rowTxt["ma_file"].ToString();


        }

        /// <summary>
        /// Returns a boxed int: 1 only when is_hddt trims to "1", and 0 for null or any other
        /// value. This is why the (int) cast at its caller always succeeds.
        /// </summary>
        private object GetSd_hddt_yn(object is_hddt)
        {
            if (is_hddt == null)
                return 0;
            else if (is_hddt.ToString().Trim() == "1")
                return 1;
            else return 0;
        }

        private void txtghi_chu_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The key state is read through Keyboard.IsKeyDown rather than e.Key. Alt+Enter
            // inserts a line break at the caret and places the caret after it.
            if (IsInEditMode.Value)
                if (Keyboard.IsKeyDown(Key.Return) && (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt)))
                {
                    TextBox txt = sender as TextBox;
                    txt.SelectedText = Environment.NewLine;
                    txt.SelectionStart = txt.SelectionStart + Environment.NewLine.Length;
                    txt.SelectionLength = 0;
                    e.Handled = true;
                }
                else if (Keyboard.IsKeyDown(Key.Return) || Keyboard.IsKeyDown(Key.Tab))
                {
                    (Toolbar.FindName("btnSave") as ToolBarButton).Focus();
                    e.Handled = true;
                }
        }

        private void txtNgay_ct_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty voucher date is replaced with the current date and time before the date
            // copy below.
            if (txtNgay_ct.Value == DBNull.Value)
                txtNgay_ct.Value = DateTime.Now;
            // Acts only once focus has fully left the editor and only in Add or Edit.
            // ngay_lct follows ngay_ct when M_ngay_lct is "0" or ngay_lct is empty.
            if (!txtNgay_ct.IsFocusWithin)
                if (currActionTask == ActionTask.Add || currActionTask == ActionTask.Edit)
                    if ((StartUpTrans.M_ngay_lct.Equals("0") || txtngay_lct.dValue == DateTime.MinValue) && txtNgay_ct.dValue != DateTime.MinValue)
                        txtngay_lct.Value = txtNgay_ct.dValue.Date;
        }

        /// <summary>
        /// After focus fully leaves the date field in Add or Edit, a message is shown if the
        /// voucher date and the posting date differ.
        /// </summary>
        private void txtngay_lct_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!txtngay_lct.IsFocusWithin)
                if (currActionTask == ActionTask.Add || currActionTask == ActionTask.Edit)
                    if (txtNgay_ct.dValue.Date != txtngay_lct.dValue.Date) ExMessageBox.Show(1155, "Ngày lập chứng từ khác với ngày hạch toán!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        private void txtHan_tt_GotFocus(object sender, RoutedEventArgs e)
        {
            txtHan_tt.SelectAll();
        }

        private void txtSo_seri_GotFocus(object sender, RoutedEventArgs e)
        {
            // Deferred to background priority so it runs after the textbox's own focus handling.
            // Padding spaces in the serial are trimmed and the caret goes to the end, unless the
            // field is read-only.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                if (!txtSo_seri.IsReadOnly)
                {
                    txtSo_seri.Text = txtSo_seri.Text.Trim();
                    txtSo_seri.CaretIndex = txtSo_seri.Text.Length;
                }
            }));
        }

        #region Huỷ hóa đơn điện tử
        /// <summary>
        /// Cancels the electronic invoice. When the book and date fields exist, CheckQS is run
        /// first; results 1 and 2 show the start-date and permission messages and stop the
        /// cancellation.
        /// </summary>
        private void V_HuyHD()
        {
            try
            {
                bool check = false;
                if (C_QS != null && C_NgayHT != null)
                {
                    int ck = SmVoucherLib.StartUpTrans.CheckQS(C_QS.Text, C_NgayHT.dValue.ToString("yyyyMMdd"), Convert.ToInt16(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString()));
                    if (ck == 1)
                    {
                        ExMessageBox.Show(235, "Ngày bắt đầu sử dụng quyển sổ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        check = true;
                    }
                    else if (ck == 2)
                    {
                        ExMessageBox.Show(240, "Quyền sử dụng quyển sổ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        check = true;
                    }
                }

                if (!check)
                {
                    // Only a successful login continues. The header status is set to 3, and a
                    // one-row copy of the header is saved to the table named by m_phdbf, keyed by
                    // stt_rec.
                    FrmLogin f = new FrmLogin();
                    f.ShowDialog();
                    if (f.IsLogined)
                    {
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["status"] = 3;
                        DataTable tb = StartUpTrans.DsTrans.Tables[0].Clone();
                        tb.Rows.Add(StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row.ItemArray);

                        if (!DataProvider.UpdateDataTable(StartupBase.SysObj, StartUpTrans.DmctInfo["m_phdbf"].ToString(), "stt_rec", tb, "stt_rec;row_id"))
                        {
                            ExMessageBox.Show(245, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }
                        // Each detail line first receives the header's ngay_ct and so_ct and the
                        // voucher code, then is copied and saved through UpdateCtTable for this
                        // stt_rec. A failed save returns before posting.
                        DataTable tbct = StartUpTrans.DsTrans.Tables[1].Clone();
                        foreach (DataRowView row in StartUpTrans.DsTrans.Tables[1].DefaultView)
                        {
                            row["ngay_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
                            row["so_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"];
                            row["ma_ct"] = StartUpTrans.Ma_ct;
                            tbct.Rows.Add(row.Row.ItemArray);
                        }

                        if (!DataProvider.UpdateCtTable(StartupBase.SysObj, StartUpTrans.DmctInfo["m_ctdbf"].ToString(), tbct, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()))
                        {
                            ExMessageBox.Show(245, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }

                        // stt_rec is captured in a local before Post runs on a new thread. That
                        // thread sets the shared field postStt_rec and then calls Post; the log
                        // entry is written without waiting for it.
                        string _stt_rec1 = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                        System.Threading.ThreadStart newPos = delegate { postStt_rec = _stt_rec1; Post(); };
                        new System.Threading.Thread(newPos).Start();
                        WritePhLog(ActionTask.Edit, "V_HuyHD");
                    }
                }
            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); }
            // Runs after success, failure, an early return of the cancel check, or a caught
            // exception, so the issue button always reflects the current status.
            LoadButtonPhatHanh();
        }
        #endregion Huỷ hóa đơn điện tử

        private void txtGhi_chu_LostFocus(object sender, RoutedEventArgs e)
        {
            // Applies only to an electronic invoice whose currency is the base currency, when the
            // base currency code does not contain "VND". In that case the electronic invoice tab
            // is opened and the invoice exchange rate gets focus.
            if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"].ToString().Trim() == "1")
                if (!JalroTra.Sys.Option.M_MA_NT0.Contains("VND"))
                    if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim().ToUpper() == JalroTra.Sys.Option.M_MA_NT0)
                    {
                        TabInfo.SelectedItem = tabHDDT;

                        // The focus move is deferred so it runs after the tab switch has loaded
                        // its content.
                        Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                        {
                            txtTy_gia_hd.SelectAll();
                            txtTy_gia_hd.Focus();
                        }));
                    }
        }

        private void txtGhi_chu_PreviewKeyDown_1(object sender, KeyEventArgs e)
        {
            if (!IsInEditMode.Value)
                return;
            // Enter or Tab moves focus to Save. The move is deferred so it runs after the key's
            // own handling, and the key itself is not marked handled.
            if ((e.Key == Key.Return || e.Key == Key.Tab))
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    (Toolbar.FindName("btnSave") as ToolBarButton).Focus();
                }));
            }
        }

        /// <summary>
        /// Allocation to invoices needs a voucher that is saved and not being edited, with status
        /// "2".
        /// </summary>
        private void btnSoHD_Click(object sender, RoutedEventArgs e)
        {
            if (IsEditMode)
            {
                ExMessageBox.Show(775, "Phải lưu chứng từ rồi mới phân bổ cho các hóa đơn!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["status"].ToString() != "2")
            {
                ExMessageBox.Show(780, "Phải ghi vào sổ cái rồi mới phân bổ cho các hđ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
            object ngay_ct = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];

            PbInfo pbinfo = new PbInfo(ngay_ct, ngay_ct, "", "", "");
            pbinfo.TitleView = "Phan bo";

            // The command's parameter string is split on ';' and given to Apttpb as its procedure
            // list before Pb_tt runs for this stt_rec.
            string[] parameters = StartUpTrans.CommandInfo["parameter"].ToString().Split(new char[] { ';' });
            Apttpb.StartUp.Procedure = parameters;
            new Apttpb.StartUp().Pb_tt(stt_rec, pbinfo);


            // Deferred to background priority, then reads so_ct_tt for this stt_rec from the
            // header table to refresh the label. The label is blank when no row is returned.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("SELECT so_ct_tt FROM " + StartUpTrans.DmctInfo["m_phdbf"].ToString() + " WHERE stt_rec = @Stt_rec");
                cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar, 50).Value = stt_rec;
                DataSet ds = Sql.ExcuteReader(cmd);
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    lblSo_ct_tt.Text = ds.Tables[0].Rows[0][0].ToString();
                else
                    lblSo_ct_tt.Text = "";
            }), DispatcherPriority.Background);

        }

        private void txtsd_hddt_yn_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty e-invoice flag is stored as "0".
            if (string.IsNullOrEmpty(txtsd_hddt_yn.Text))
                txtsd_hddt_yn.Text = "0";
        }

        private void GrdCt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!IsInEditMode.Value)
                return;
            switch (e.Key)
            {
                // Ctrl+Up and Ctrl+Down move the active detail line up or down. The key is not
                // marked handled.
                case Key.Up: 
                    if (Keyboard.Modifiers == ModifierKeys.Control) MoveUp(GrdCt.ActiveRecord as DataRecord);
                    break;
                case Key.Down: 
                    if (Keyboard.Modifiers == ModifierKeys.Control) MoveDown(GrdCt.ActiveRecord as DataRecord); 
                    break;
                default:
                    break;
            }
        }

        private void FormMain_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+F3 runs UpdateQlHD(3). Ctrl+F8 runs UpdateQlHD(8) and, when it succeeds,
            // removes the current voucher from the local tables.
            if (Keyboard.IsKeyDown(Key.F3) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                UpdateQlHD(3);
            }
            else if (Keyboard.IsKeyDown(Key.F8) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                #region F8 Huỷ
                // The current stt_rec is saved before the header row is removed, because the
                // detail rows are then matched against it.
                string stt_recCur = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                if (UpdateQlHD(8))
                {
                    StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString());
                    StartUpTrans.DsTrans.Tables[0].Rows.RemoveAt(iRow);
                    if (StartUpTrans.DsTrans.Tables[1].Rows.Count > 0)
                    {
                        // Detail rows with the same stt_rec are removed. Single quotes are doubled
                        // so the value is valid inside the Select filter string.
                        DataRow[] drTK = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + stt_recCur.Replace("'", "''") + "'");
                        foreach (DataRow rdTK in drTK)
                            StartUpTrans.DsTrans.Tables[1].Rows.Remove(rdTK);
                    }

                    if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                    {
                        txtNgay_ct.Text = "";
                        // iRow steps back one when it is now past the end. For example, removing
                        // the last of three vouchers at index 2 leaves two rows, so the filter
                        // moves to index 1.
                        iRow = iRow > StartUpTrans.DsTrans.Tables[0].Rows.Count - 1 ? iRow - 1 : iRow;
                        StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                    }
                }
                #endregion
            }

        }  
    }
}
