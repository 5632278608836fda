/*
 * Validates and acts on the voucher the form currently shows, whose header is the first
 * DefaultView row of StartUpTrans.DsTrans.Tables[0] and whose detail lines are the filtered
 * DefaultView of Tables[1]. CheckValue walks the header fields and then each detail row, shows a
 * message for the first problem it finds and moves focus to the field at fault. The action
 * handlers for search, browse, cancel, void and delete change the shared FormTrans.currActionTask
 * and iRow and re-filter both views by stt_rec. They then refresh the screen through
 * IsVisibilityFieldsXamDataGrid and LoadButtonPhatHanh. Outside Add mode, that refresh runs
 * UpdateTonKho, which refills each detail row's ton13 column from InFuncLib.GetListTon13VV.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Threading;

using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Controls;
using JalroTra;


using SmErrorLib;
using SmVoucherLib;
using SmReport;
using LordeVik;
using SmDefine;
using LorlaNor;
using System.Data.SqlClient;
using InvtLib;
using System.Windows.Markup;


using MessageBox = System.Windows.MessageBox;

namespace ZCINCTPXV
{
    /// <summary>
    /// Interaction logic for FrmINCTPXE.xaml
    /// </summary>
    public partial class FrmINCTPXE : FormTrans
    {
        #region Function

        /// <summary>
        /// Returns true without checking anything when IsSequenceSave is set or the form is not in
        /// edit mode. The header checks form one else-if chain, so at most one header message
        /// appears. The detail-row loop runs even when a header check has already failed, and it
        /// returns false as soon as it finds a bad row.
        /// </summary>
        private bool CheckValue()
        {
            bool check = true;

            if (!IsSequenceSave)
            {
                if (IsInEditMode.Value)
                {
                    // Commits any cell still being edited in the grid, so the detail DataView
                    // holds the typed values before they are read.
                    GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);

                    // When focus sits in an autocomplete textbox, its parent's lost-focus lookup
                    // runs first. If that lookup rejects the value, the method returns false and
                    // shows no message of its own.
                    if (System.Windows.Input.Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
                        if (System.Windows.Input.Keyboard.FocusedElement as TextBoxAutoComplete != null)
                            if ((System.Windows.Input.Keyboard.FocusedElement as TextBoxAutoComplete).ParentControl != null)
                                if (!(System.Windows.Input.Keyboard.FocusedElement as TextBoxAutoComplete).ParentControl.CheckLostFocus()) return false;

                    // Header values are read from DefaultView[0], which is the voucher row left
                    // visible by the stt_rec row filter.
                    if (String.IsNullOrEmpty(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kho"].ToString()))
                    {
                        ExMessageBox.Show(1225, StartupBase.SysObj, "Chưa có mã kho xuất!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        check = false;
                        txtMa_kho_x.IsFocus = true;
                    }
                    else if (String.IsNullOrEmpty(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_khon"].ToString()))
                    {
                        ExMessageBox.Show(1230, StartupBase.SysObj, "Chưa có mã kho nhập!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        check = false;
                        txtMa_kho_n.IsFocus = true;
                    }
                    else
                        if (txtNgay_ct.dValue == default(DateTime))
                        {
                            ExMessageBox.Show(1235, StartupBase.SysObj, "Chưa vào ngày hạch toán!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            txtNgay_ct.Focus();
                            check = false;
                        }
                        else
                            if (StartUp.M_NGAY_BAT_DAU != null && !(txtNgay_ct.IsValueValid && !(txtNgay_ct.dValue < StartUp.M_NGAY_BAT_DAU) && !(txtNgay_ct.dValue > StartUp.M_NGAY_KET_THUC)))
                            {
                                ExMessageBox.Show(1024, StartupBase.SysObj, "Ngày hạch toán không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                check = false;
                                txtNgay_ct.Focus();
                            }
                            else
                                if (check && StartUp.M_NGAY_BAT_DAU != null && !(txtNgay_ct.IsValueValid && !(txtNgay_ct.dValue < StartUp.M_NGAY_BAT_DAU) && !(txtNgay_ct.dValue > StartUp.M_NGAY_KET_THUC)))
                                {
                                    ExMessageBox.Show(1024, StartupBase.SysObj, "Ngày hạch toán không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    check = false;
                                    txtNgay_ct.Focus();
                                }
                                else
                                    if (String.IsNullOrEmpty(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs"].ToString()))
                                    {
                                        ExMessageBox.Show(1240, StartupBase.SysObj, "Chưa vào ký hiệu!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        check = false;
                                        txtMa_qs.IsFocus = true;
                                    }
                                    else
                                        if (SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.Count == 0)
                                        {
                                            ExMessageBox.Show(1245, StartupBase.SysObj, "Chưa vào chi tiết vật tư, không lưu được!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            check = false;
                                            NewRowCt();

                                            GrdCt.ActiveCell = ((GrdCt.Records[0] as DataRecord).Cells["ma_vt"]);
                                            GrdCt.Focus();
                                        }

                    // i is used as the grid record index. The loop therefore relies on
                    // GrdCt.Records being in the same order as Tables[1].DefaultView.
                    if (SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                    {
                        int i = 0;
                        foreach (System.Data.DataRowView row in SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView)
                        {
                            // An empty item code stops validation. The ma_vt cell is made active
                            // and an F2 key press is sent to the focused grid.
                            if (String.IsNullOrEmpty(row.Row["ma_vt"].ToString().Trim()))
                            {
                                GrdCt.ActiveCell = ((GrdCt.Records[i] as DataRecord).Cells["ma_vt"]);
                                GrdCt.Focus();
                                WinAPISenkey.SenKey(ModifierKeys.None, Key.F2);
                                return false;
                            }
                            else
                            {
                                // Rows with gia_ton equal to 3 only need a non-zero quantity. All
                                // other rows need tk_vt, ma_nx_i, ma_vv_i and ma_vv2_i, checked in
                                // that order. int.Parse and decimal.Parse throw when the value is
                                // empty or DBNull, and that exception leaves CheckValue.
                                if (int.Parse(row["gia_ton"].ToString()) == 3)
                                {
                                    if (decimal.Parse(row["so_luong"].ToString()) == 0)
                                    {
                                        ExMessageBox.Show(1250, StartupBase.SysObj, "Vật tư tính tồn kho theo phương pháp NTXT không được nhập số lượng = 0!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        GrdCt.ActiveCell = ((GrdCt.Records[i] as DataRecord).Cells["so_luong"]);
                                        // Focus is posted at Background priority rather than set
                                        // at once, so it runs after the current input and message
                                        // handling has finished.
                                        Dispatcher.BeginInvoke(
                                            System.Windows.Threading.DispatcherPriority.Background,
                                            new Action(delegate()
                                            {
                                                GrdCt.Focus();
                                            }
                                            )
                                        );
                                        return false;
                                    }
                                }
                                else
                                {
                                    if (String.IsNullOrEmpty(row.Row["tk_vt"].ToString().Trim()))
                                    {
                                        GrdCt.ActiveCell = ((GrdCt.Records[i] as DataRecord).Cells["tk_vt"]);
                                        GrdCt.Focus();
                                        WinAPISenkey.SenKey(ModifierKeys.None, Key.F2);
                                        return false;
                                    }
                                    if (String.IsNullOrEmpty(row.Row["ma_nx_i"].ToString().Trim()))
                                    {
                                        GrdCt.ActiveCell = ((GrdCt.Records[i] as DataRecord).Cells["ma_nx_i"]);
                                        GrdCt.Focus();
                                        WinAPISenkey.SenKey(ModifierKeys.None, Key.F2);
                                        return false;
                                    }
                                    if (String.IsNullOrEmpty(row.Row["ma_vv_i"].ToString().Trim()))
                                    {
                                        GrdCt.ActiveCell = ((GrdCt.Records[i] as DataRecord).Cells["ma_vv_i"]);
                                        GrdCt.Focus();
                                        WinAPISenkey.SenKey(ModifierKeys.None, Key.F2);
                                        return false;
                                    }
                                    if (String.IsNullOrEmpty(row.Row["ma_vv2_i"].ToString().Trim()))
                                    {
                                        GrdCt.ActiveCell = ((GrdCt.Records[i] as DataRecord).Cells["ma_vv2_i"]);
                                        GrdCt.Focus();
                                        WinAPISenkey.SenKey(ModifierKeys.None, Key.F2);
                                        return false;
                                    }
                                }
                            }

                            i++;
                        }
                    }

                    // Runs only when every earlier check passed. It repeats the ma_qs lookup and
                    // fails when the lookup finds no row or its lost-focus check rejects the
                    // value.
                    if (check)
                    {
                        txtMa_qs.SearchInit();
                        if (txtMa_qs.RowResult == null || !txtMa_qs.CheckLostFocus())
                        {
                            ExMessageBox.Show(4745, "Quyển sổ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            
                            txtMa_qs.IsFocus = true;
                            check = false;
                        }
                    }

                    // IsNd51 chooses how the document number is checked. Without it, the number
                    // range comes from the transform, so_ct1 and so_ct2 columns of
                    // Tables[0].Rows[iRow], and ParseDecimal turns missing values into 0.
                    if (!IsNd51)
                    {
                        if (String.IsNullOrEmpty(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"].ToString().Trim()) && check)
                        {
                            ExMessageBox.Show(1275, StartupBase.SysObj, "Chưa vào số chứng từ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            check = false;
                            txtSo_ct.Focus();
                        }

                        if (check && !CheckSo_ct(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[iRow]["transform"].ToString(), ParseDecimal(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[iRow]["so_ct1"], 0), ParseDecimal(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[iRow]["so_ct2"], 0), txtSo_ct.Text.Trim()))
                        {
                            ExMessageBox.Show(1280, StartupBase.SysObj, "Hóa đơn không thuộc quyển chứng từ hiện hành!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            check = false;
                        }
                    }
                    else
                    {
                        // In IsNd51 mode, the range is read from the lookup's RowResult. RowResult
                        // is non-null here whenever check is still true, because the earlier ma_qs
                        // check already failed when it was null.
                        if (check)
                            txtMa_qs.SearchInit();

                        if (check && String.IsNullOrEmpty(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"].ToString().Trim()))
                        {
                            ExMessageBox.Show(1295, StartupBase.SysObj, "Chưa vào số hóa đơn!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            // A new number from GetNewSoct is put into txtSo_ct, but check still
                            // becomes false. The user sees the proposed number and has to save
                            // again.
                            txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, txtMa_qs.Text);
                            check = false;
                        }
                        else if (check && !CheckSo_ct(txtMa_qs.RowResult["transform"].ToString(), Convert.ToDecimal(txtMa_qs.RowResult["so_ct1"].ToString()), Convert.ToDecimal(txtMa_qs.RowResult["so_ct2"].ToString()), txtSo_ct.Text.Trim()))
                        {
                            ExMessageBox.Show(1300, StartupBase.SysObj, "Hóa đơn không thuộc ký hiệu hóa đơn hiện hành!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, txtMa_qs.Text);
                            check = false;
                        }

                        // IsNd51 vouchers allow at most ten detail lines: ten lines pass and
                        // eleven fail.
                        if (SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 10 && check)
                        {
                            ExMessageBox.Show(1315, StartupBase.SysObj, "Số dòng chi tiết không được nhiều hơn 10 dòng!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            check = false;
                        }
                    }

                }

            }

            return check;
        }

        /// <summary>
        /// When obj is null, the default's own text is parsed, so the default comes back. When
        /// obj's text does not parse, including DBNull's empty string, TryParse sets result to
        /// zero. For example, ParseDecimal("abc", 5) returns 0. Parsing uses the current culture.
        /// </summary>
        public static decimal ParseDecimal(object obj, decimal defaultvalue)
        {
            decimal result = defaultvalue;
            decimal.TryParse(obj != null ? obj.ToString() : defaultvalue.ToString(), out result);
            return result;
        }

        /// <summary>
        /// Works like ParseDecimal: null gives the default, and text that does not parse gives zero
        /// through TryParse.
        /// </summary>
        public int ParseInt(object obj, int defaultvalue)
        {
            int result = defaultvalue;
            int.TryParse(obj != null ? obj.ToString() : defaultvalue.ToString(), out result);
            return result;
        }

        /// <summary>
        /// Builds three parallel semicolon lists with one entry for each detail row whose
        /// vt_ton_kho is 1. The warehouse entry is always the header's ma_kho, repeated once per
        /// row. For example, rows A (flag 1), B (flag 0) and C (flag 1) give "K;K", "A;C" and
        /// "VA;VC", and B's ton13 is cleared to DBNull.
        /// </summary>
        private void UpdateTonKho()
        {
            string ld_list_makho = "";
            string ld_list_mavt = "";
            string ld_list_mavv = "";

            for (int i = 0; i < SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.Count; i++)
            {
                if (ParseInt(SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView[i]["vt_ton_kho"], 0) == 1)
                {
                    ld_list_makho = ld_list_makho + ";" + SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kho"].ToString().Trim();
                    ld_list_mavt = ld_list_mavt + ";" + SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ma_vt"].ToString().Trim();
                    ld_list_mavv = ld_list_mavv + ";" + SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ma_vv_i"].ToString().Trim();
                }
                else
                    SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ton13"] = DBNull.Value;
            }
            // Each flagged row adds a separator to all three lists, so they are empty or non-empty
            // together. This tests whether any row was flagged.
            if (!String.IsNullOrEmpty(ld_list_makho) && !String.IsNullOrEmpty(ld_list_mavt) && !String.IsNullOrEmpty(ld_list_mavv))
            {
                // Drops the leading separator that the concatenation loop adds before the first
                // entry.
                ld_list_makho = ld_list_makho.Substring(1);
                ld_list_mavt = ld_list_mavt.Substring(1);
                ld_list_mavv = ld_list_mavv.Substring(1);
                DataTable l_table = InFuncLib.GetListTon13VV(StartupBase.SysObj, ld_list_makho, ld_list_mavt, ld_list_mavv);
                if (l_table != null)
                {
                    // This second pass covers every detail row, not only the flagged ones. A row
                    // cleared to DBNull above gets 0 here unless the result table has a matching
                    // entry.
                    for (int i = 0; i < SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.Count; i++)
                    {
                        // LIKE with a literal value and no wildcards acts as an equality test on
                        // warehouse, item and ma_vv. The first matching row supplies ton13, and no
                        // match sets it to 0.
                        DataRow[] t_aRow = l_table.Select("ma_kho LIKE '" + SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kho"].ToString().Trim() + "' AND ma_vt LIKE '" + SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ma_vt"].ToString().Trim() + "' AND ma_vv LIKE '" + SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ma_vv_i"].ToString().Trim() + "'");
                        if (t_aRow.Length > 0) 
                        {
                            SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ton13"] = t_aRow[0]["ton13"];
                        }
                        else
                            SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ton13"] = 0;
                    }
                }
            }
            // Marks the ton13 writes as unchanged so they do not show as pending edits. This also
            // accepts any other pending changes in Tables[1].
            SmVoucherLib.StartUpTrans.DsTrans.Tables[1].AcceptChanges();
        }


        #endregion

        #region Action

        /// <summary>
        /// Marks the task as Search and opens the find dialog modally. When the dialog closes, the
        /// Closed handler refreshes the grid fields for whichever voucher it left selected, and the
        /// button state is reloaded afterwards. Any exception is logged and not rethrown.
        /// </summary>
        private void V_Tim()
        {
            try
            {
                FormTrans.currActionTask = SmDefine.ActionTask.Search;
                
                
                FrmTim findBrowse = new FrmTim(StartupBase.SysObj, SmVoucherLib.StartUpTrans.filterId, SmVoucherLib.StartUpTrans.filterView);
                findBrowse.Closed += _FrmTim3_Closed;
                findBrowse.ShowDialog();
                LoadButtonPhatHanh();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            
        }

        private void _FrmTim3_Closed(object sender, EventArgs e)
        {
            // Reads the currency of the voucher now at DefaultView[0] after the dialog's
            // filtering.
            IsVisibilityFieldsXamDataGrid(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
        }

        /// <summary>
        /// Opens a browse window over every voucher header except Tables[0] row 0, with the detail
        /// view alongside. Choosing a record re-filters both views to that voucher.
        /// </summary>
        private void V_Xem()
        {
            FormTrans.currActionTask = SmDefine.ActionTask.Search;

            string sql;

            // The browse command is picked by language: "Vbrowse2" when M_LAN is "V", otherwise
            // "Ebrowse2". Its text has the form "query|columns" and is split on the bar.
            if (!SmVoucherLib.StartUpTrans.M_LAN.Equals("V"))
                sql = SmVoucherLib.StartUpTrans.CommandInfo["Ebrowse2"].ToString().Split('|')[0];
            else
                sql = SmVoucherLib.StartUpTrans.CommandInfo["Vbrowse2"].ToString().Split('|')[0];

            string colListView;
            if (!SmVoucherLib.StartUpTrans.M_LAN.Equals("V"))
                colListView = SmVoucherLib.StartUpTrans.CommandInfo["Ebrowse2"].ToString().Split('|')[1];
            else
                colListView = SmVoucherLib.StartUpTrans.CommandInfo["Vbrowse2"].ToString().Split('|')[1];

            // A copy of the table is browsed with its first row removed. Row positions in the
            // browse are therefore one less than in Tables[0].
            DataTable tab = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Copy();
            tab.Rows.RemoveAt(0);
            SmVoucherLib.FormView FormView1 = new SmVoucherLib.FormView(StartupBase.SysObj, tab.DefaultView, SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView, sql, colListView, "stt_rec");

            FormView1.frmBrw.Title = StartUp.M_Tilte;
            FormView1.ListFieldSum = "t_tien_nt;t_tien";

            /*
             * Them FreeCode
             */
            FreeCodeFieldLib.InitFreeCodeField(StartupBase.SysObj, FormView1.frmBrw.oBrowseCt, SmVoucherLib.StartUpTrans.Ma_ct, 1);

            FormView1.frmBrw.LanguageID = "INCTPXV_6";
            FormView1.ShowDialog();
            // When nothing is selected, the current filter and iRow stay as they were.
            if (FormView1.DataGrid.ActiveRecord != null)
            {
                System.Data.DataView Row1 = FormView1.DataGrid.DataSource as System.Data.DataView;
                DataRecord Row2 = FormView1.DataGrid.ActiveRecord as DataRecord;
                System.Data.DataRowView Row = Row2.DataItem as System.Data.DataRowView;
                string st = Row["stt_rec"].ToString();
                // Maps the browse position back to Tables[0] by adding one. For example, picking
                // the first browse row (r1 = 0) makes iRow 1. This relies on the copied view
                // keeping the table's row order.
                int r1 = ((System.Collections.IList)Row1).IndexOf(Row);
                iRow = r1 + 1;
                // Both views are filtered to the chosen stt_rec, so DefaultView[0] of the header
                // and the detail view show that voucher.
                SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + st + "'";
                SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + st + "'";
                IsVisibilityFieldsXamDataGrid(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
            }
            LoadButtonPhatHanh();
        }

        /// <summary>
        /// Leaves edit mode and undoes the current task. Edit restores the snapshot held in
        /// DsVitual. Add and Save delete the unsaved voucher and return to iOldRow. The book number
        /// display, so_ct_loc_pn and the task are then reset.
        /// </summary>
        private void V_Huy()
        {
            IsInEditMode.Value = false;
            switch (FormTrans.currActionTask)
            {
                case SmDefine.ActionTask.Edit:
                    string st = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                    // The edited detail lines for this stt_rec are removed before the snapshot's
                    // lines are merged back. Otherwise the merge would mix the snapshot's lines
                    // with the edited ones.
                    if (SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                    {
                        DataRow[] foundRows = SmVoucherLib.StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + st + "'");
                        foreach (DataRow r in foundRows)
                        {
                            SmVoucherLib.StartUpTrans.DsTrans.Tables[1].Rows.Remove(r);
                        }
                    }
                    // The header is restored by overwriting the ItemArray of Tables[0].Rows[iRow].
                    // iRow must still point at the voucher being edited.
                    SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[iRow].ItemArray = DsVitual.Tables[0].Rows[0].ItemArray;
                    SmVoucherLib.StartUpTrans.DsTrans.Tables[1].Merge(DsVitual.Tables[1]);
                    IsVisibilityFieldsXamDataGrid(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
                    break;
                case SmDefine.ActionTask.Add:
                case SmDefine.ActionTask.Save:
                    // V_Xoa keeps the Add or Save task, because it only switches to Delete from No
                    // or Search. That task is passed on to DeleteVoucher.
                    V_Xoa();
                    if (SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                    {
                        iRow = iOldRow;
                        StartUp.DataFilter(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                    }
                    break;
            }
            LoadButtonPhatHanh();
            StartUp.UpdateQSHD(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs"].ToString(), IsNd51);
            so_ct_loc_pn = string.Empty;

            FormTrans.currActionTask = SmDefine.ActionTask.No;

        }

        /// <summary>
        /// Voids the current voucher. First, when both controls exist, CheckQS tests the book, the
        /// date as yyyyMMdd and the user id. A result of 1 or 2 shows a message and sets success,
        /// which stops the void. Any other result goes on to a login prompt.
        /// </summary>
        private void V_HuyHD()
        {
            try
            {
                bool success = false;
                if (C_QS != null && C_NgayHT != null)
                {
                    int l_qs = SmVoucherLib.StartUpTrans.CheckQS(C_QS.Text, C_NgayHT.dValue.ToString("yyyyMMdd"), (int)Convert.ToInt16(SmVoucherLib.FormTrans.SysO.UserInfo.Rows[0]["user_id"].ToString()));
                    if (l_qs == 1)
                    {
                        ExMessageBox.Show(1320, SmVoucherLib.FormTrans.SysO, "Ngày bắt đầu sử dụng ký hiệu hóa đơn không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        success = true;
                    }
                    else
                        if (l_qs == 2)
                        {
                            ExMessageBox.Show(1325, SmVoucherLib.FormTrans.SysO, "Quyền sử dụng ký hiệu hóa đơn không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            success = true;
                        }
                }
                if (!success)
                {
                    FrmLogin dg = new FrmLogin();
                    dg.ShowDialog();
                    // Only a successful login continues. Closing or failing the login leaves the
                    // voucher unchanged.
                    if (dg.IsLogined == true)
                    {
                        // Status 3 is written into the header row, and a one-row clone of the
                        // header is saved through UpdateDataTable. That call is keyed on stt_rec,
                        // and the target table name comes from DmctInfo["m_phdbf"].
                        SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["status"] = 3;

                        DataTable tables = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Clone();
                        tables.Rows.Add(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row.ItemArray);

                        SmVoucherLib.DataProvider.UpdateDataTable(StartupBase.SysObj, SmVoucherLib.StartUpTrans.DmctInfo["m_phdbf"].ToString(), "stt_rec", tables, "stt_rec;row_id");

                        DataTable dt2 = SmVoucherLib.StartUpTrans.DsTrans.Tables[1].Clone();
                        // Each detail line receives the header's ngay_ct and so_ct and the voucher
                        // type before it is copied into dt2. These values are written into the
                        // dataset's own rows as well.
                        foreach (System.Data.DataRowView drv in SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView)
                        {
                            drv["ngay_ct"] = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
                            drv["so_ct"] = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"];
                            drv["ma_ct"] = SmVoucherLib.StartUpTrans.Ma_ct;
                            dt2.Rows.Add(drv.Row.ItemArray);
                        }
                        // If the detail save fails, a message is shown and the method returns.
                        // That skips both the posting thread and the LoadButtonPhatHanh call after
                        // the try block.
                        if (!SmVoucherLib.DataProvider.UpdateCtTable(StartupBase.SysObj, SmVoucherLib.StartUpTrans.DmctInfo["m_ctdbf"].ToString(), dt2, SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()))
                        {
                            ExMessageBox.Show(1330, StartupBase.SysObj, "Lưu không thành công, kiểm tra lại dữ liệu!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }

                        // stt_rec is captured in a local before the thread starts, so the thread
                        // posts this voucher even if the view moves on. The shared postStt_rec
                        // field is set on that background thread just before Post runs.
                        string _stt_rec1 = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                        new Thread(delegate() { postStt_rec = _stt_rec1; Post(); }).Start();


                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            LoadButtonPhatHanh();
        }

        /// <summary>
        /// Does nothing when the current header has no stt_rec.
        /// </summary>
        private void V_Xoa()
        {
            if (String.IsNullOrEmpty(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim())) return;

            if (FormTrans.currActionTask == SmDefine.ActionTask.No || FormTrans.currActionTask == SmDefine.ActionTask.Search)
                FormTrans.currActionTask = SmDefine.ActionTask.Delete;


            try
            {
                string st = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                
                // Runs before the database delete, while the voucher is still the current one.
                SmVoucherLib.StartUpTrans.UpdateTkSd13(1, 0);
                
                StartUp.DeleteVoucher(st, txtMa_qs.Text, FormTrans.currActionTask, IsNd51);

                // Both views are switched to the stt_rec of Tables[0] row 0 before Rows[iRow] is
                // removed, so no view stays filtered on the row being deleted. iRow must be the
                // index of the voucher being deleted.
                SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";
                SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";
                SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.RemoveAt(iRow);

                if (SmVoucherLib.StartUpTrans.DsTrans.Tables[1].Rows.Count > 0)
                {
                    DataRow[] foundRows = SmVoucherLib.StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + st + "'");
                    foreach (DataRow r in foundRows)
                    {
                        SmVoucherLib.StartUpTrans.DsTrans.Tables[1].Rows.Remove(r);
                    }
                }

                /*
                 * update khi xóa, sau khi xóa thì bòm chứng từ hiện tại sẽ lên
                 */
                if (SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                {
                    // Moves back one position only when the deleted row was the last one. For
                    // example, with five rows and iRow 4, four rows remain and iRow becomes 3;
                    // with iRow 2, it stays 2.
                    iRow = (iRow > (SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Count - 1) ? (iRow - 1) : iRow);
                    StartUp.DataFilter(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                }

                LoadGiaPX();

                LoadButtonPhatHanh();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            // Runs even after an exception, so the task always ends as No.
            FormTrans.currActionTask = SmDefine.ActionTask.No;

        }

        /// <summary>
        /// Refreshes the detail grid for the current voucher. Stock balances are reloaded except in
        /// Add mode, then currency, amount-edit and price-edit settings are applied and the grid
        /// fields are reloaded.
        /// </summary>
        void IsVisibilityFieldsXamDataGrid(string ma_nt)
        {
            if (FormTrans.currActionTask != SmDefine.ActionTask.Add)
            {
                UpdateTonKho();
            }
            IsVisibilityFieldsXamDataGridByMa_NT(ma_nt);
            IsVisibilityFieldsXamDataGridBySua_Tien();
            IsVisibilityFieldsXamDataGridBySua_Gia();

            LoadCtGridField();
        }

        void IsVisibilityFieldsXamDataGridByMa_NT(string ma_nt)
        {
            // The currency is taken from the header row's ma_nt. ChangeLanguage runs after the
            // binding.
            binding_ma_nt1(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim());

            ChangeLanguage();
        }

        void IsVisibilityFieldsXamDataGridBySua_Tien()
        {
            // Copies the checkbox state into the shared IsCheckedSua_tien value. The cast needs
            // IsChecked to be true or false; null would throw.
            IsCheckedSua_tien.Value = (bool)Chksua_tien.IsChecked;
        }

        void IsVisibilityFieldsXamDataGridBySua_Gia()
        {
            // Copies the price-edit checkbox state into IsCheckedSua_gia, and the same non-null
            // requirement applies to the cast.
            IsCheckedSua_gia.Value = (bool)ChkSuaGia.IsChecked;
        }

        #endregion

    }
}
