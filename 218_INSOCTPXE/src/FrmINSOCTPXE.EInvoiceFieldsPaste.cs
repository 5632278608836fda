/*
 * Handles the events of a form whose header row is the first row of
 * StartUpTrans.DsTrans.Tables[0].DefaultView and whose detail lines live in Tables[1] and are
 * shown in GrdCt. A selection dialog can replace all detail lines, and focus handlers fill empty
 * text boxes from the txtMa_kho_x, txtMa_kho_n and txtOng_ba values. Selected grid rows can be
 * deleted or copied. Pasting runs in three stages that share the dsdm cache:
 * OnPrepairPasteValuesIn checks the codes and loads matching dmvt rows into it, OnPastingLine
 * reads it for each line, and OnCompletedPasteValuesIn clears it.
 */
using System;
using System.Windows.Controls;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using JalroTra.ControlLib;
using SmVoucherLib;
using static JalroTra.Sys;
using Smdmdoc;
using System.Windows.Input;
using System.Windows;
using System.Data;
using System.Collections.Generic;
using System.Data.SqlClient;
using Infragistics.Windows.Helpers;
using Infragistics.Windows.Editors;
using LordeVik;
using System.Windows.Threading;
using System.Linq;
using LorlaNor;

namespace INSOCTPXE
{
    public partial class FrmINSOCTPXE : FormTrans
    {
        /// <summary>
        /// Replaces every visible detail line with the rows picked in FrmINSOCTPXE_LocPN. The
        /// header currency and rates come from the first tbPH row. Nothing happens for e-invoices,
        /// outside edit mode, when the button lacks focus, or when the dialog is not confirmed.
        /// </summary>
        private void BtnChonPn_Click(object sender, RoutedEventArgs e)
        {
            if (IsEInvoice)
                return;
            if (IsInEditMode.Value && BtnChonPn.IsFocused)
            {
                string ngay_ct = txtNgay_ct.Value == null ? "" : string.Format("{0:yyyyMMdd}", txtNgay_ct.dValue);
                // so_ct_loc_pn carries the previous filter into the dialog; it is replaced only by
                // a non-empty value returned from it.
                FrmINSOCTPXE_LocPN frm = new FrmINSOCTPXE_LocPN() { so_ct = so_ct_loc_pn };
                frm.ShowDialog();

                if (frm.isOk)
                {
                    if (!string.IsNullOrEmpty(frm.so_ct))
                        so_ct_loc_pn = frm.so_ct;
                    if (frm.tbPH != null && frm.tbPH.Rows.Count > 0)
                    {
                        // ma_nt and loai_tg are set before the currency lookup is refreshed.
                        // ty_giaf and ty_gia are written afterwards, so the dialog's rates are
                        // what stay in the row whatever the refresh sets.
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"] = frm.tbPH.Rows[0]["ma_nt"];
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["loai_tg"] = frm.tbPH.Rows[0]["loai_tg"];
                        txtma_nt.SearchInit();
                        txtma_nt_PreviewLostFocus(null, null);
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_giaf"] = frm.tbPH.Rows[0]["ty_giaf"];
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"] = frm.tbPH.Rows[0]["ty_gia"];
                    }
                    if (frm.tbCT != null && frm.tbCT.Rows.Count > 0)
                    {
                        // The count is captured once and DefaultView[0] is removed that many
                        // times, because each removal shrinks the view. For example, three visible
                        // lines give three removals of index 0. Rows hidden by the view's filter
                        // stay in the table.
                        for (int i = StartUpTrans.DsTrans.Tables[1].DefaultView.Count, j = 0; j < i; j++)
                        {
                            StartUpTrans.DsTrans.Tables[1].Rows.Remove(StartUpTrans.DsTrans.Tables[1].DefaultView[0].Row);
                        }
                        // Commits the removals before new rows are added, so the table holds only
                        // the imported lines as pending additions.
                        StartUpTrans.DsTrans.Tables[1].AcceptChanges();

                        for (int i = 0; i < frm.tbCT.Rows.Count; i++)
                        {
                            DataRow currentRow = StartUpTrans.DsTrans.Tables[1].NewRow();
                            currentRow["stt_rec"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];
                            // Line numbers follow the dialog order starting at 0, formatted
                            // through Var.M_FORMAT_STT_REC0.
                            currentRow["stt_rec0"]=string.Format(Var.M_FORMAT_STT_REC0, i);

                            currentRow["ma_ct"] = StartUpTrans.Ma_ct;
                            // An empty date box falls back to today's date.
                            currentRow["ngay_ct"] = txtNgay_ct.Value == null ? DateTime.Now.Date : (txtNgay_ct.dValue.Date);
                            currentRow["ma_vt"] = frm.tbCT.Rows[i]["ma_vt"];
                            // tk_vt and ma_nx_i both start from the row's tk_vt0. Each can then be
                            // overridden by a non-blank tk_dl from the txtMa_kho_x or txtMa_kho_n
                            // lookup row.
                            currentRow["tk_vt"] = frm.tbCT.Rows[i]["tk_vt0"];

                            currentRow["ma_nx_i"] = frm.tbCT.Rows[i]["tk_vt0"];
                            currentRow["dmvt_dvt"] = frm.tbCT.Rows[i]["dmvt_dvt"];
                            currentRow["dmvt_dvt_hai"] = frm.tbCT.Rows[i]["dmvt_dvt_hai"];

                            // SearchInit runs only while the box has text but no resolved
                            // RowResult, so it repeats per row only until the lookup succeeds.
                            if (txtMa_kho_x.RowResult == null && !string.IsNullOrEmpty(txtMa_kho_x.Text.Trim()))
                            {
                                txtMa_kho_x.SearchInit();
                            }
                            if (txtMa_kho_x.RowResult != null)
                            {
                                if ((txtMa_kho_x.RowResult["tk_dl"] != System.DBNull.Value) && !String.IsNullOrEmpty(txtMa_kho_x.RowResult["tk_dl"].ToString().Trim()))
                                {
                                    currentRow["tk_vt"] = txtMa_kho_x.RowResult["tk_dl"];
                                }
                            }
                            if (txtMa_kho_n.RowResult == null && !string.IsNullOrEmpty(txtMa_kho_n.Text.Trim()))
                            {
                                txtMa_kho_n.SearchInit();
                            }
                            if (txtMa_kho_n.RowResult != null)
                            {
                                if ((txtMa_kho_n.RowResult["tk_dl"] != System.DBNull.Value) && !String.IsNullOrEmpty(txtMa_kho_n.RowResult["tk_dl"].ToString().Trim()))
                                {
                                    currentRow["ma_nx_i"] = txtMa_kho_n.RowResult["tk_dl"];
                                }
                            }

                            currentRow["ten_vt"] = frm.tbCT.Rows[i]["ten_vt"];
                            currentRow["ten_vt2"] = frm.tbCT.Rows[i]["ten_vt2"];
                            currentRow["dvt"] = frm.tbCT.Rows[i]["dvt"];
                            currentRow["vt_ton_kho"] = frm.tbCT.Rows[i]["vt_ton_kho"];
                            currentRow["gia_ton"] = frm.tbCT.Rows[i]["gia_ton"];
                            currentRow["so_luong"] = frm.tbCT.Rows[i]["so_luong"];

                            currentRow["gia_nt"] = frm.tbCT.Rows[i]["gia_nt"];
                            currentRow["tien_nt"] = frm.tbCT.Rows[i]["tien_nt"];
                            currentRow["gia"] = frm.tbCT.Rows[i]["gia"];
                            currentRow["tien"] = frm.tbCT.Rows[i]["tien"];
                            currentRow["ma_vv_i"] = frm.tbCT.Rows[i]["ma_vv_i"];
                            // stt_rec_pn and stt_rec0pn keep the source row's stt_rec and stt_rec0
                            // on each new line.
                            currentRow["stt_rec_pn"] = frm.tbCT.Rows[i]["stt_rec"];
                            currentRow["stt_rec0pn"] = frm.tbCT.Rows[i]["stt_rec0"];

                            currentRow["lot_nbr"] = frm.tbCT.Rows[i]["lot_nbr"];
                            currentRow["han_sd_lot"] = frm.tbCT.Rows[i]["han_sd_lot"];

                            StartUpTrans.DsTrans.Tables[1].Rows.Add(currentRow);
                        }                     
                    }
                    // Totals and stock figures are recomputed after any confirmed dialog, even
                    // when no lines were replaced.
                    UpdateTotal();
                    UpdateTonKho();
                }
            }
       }
        private void TabInfo_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            int selectTab = TabInfo.SelectedIndex;
            switch (selectTab)
            {
                case 1:
                    // Background priority queues the focus change until the tab switch has been
                    // processed, so the new tab's content can receive it.
                    Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { txtso_lenhdd.Focus(); }));
                    break;
                default:
                    break;
            }
        }

        private void txtphuong_tien_lenhdd_LostFocus(object sender, RoutedEventArgs e)
        {

            // Leaving this field moves focus to the toolbar's btnSave, queued at Background
            // priority so it runs after the current focus change completes.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { ((this.Toolbar.FindName("btnSave") as ToolBarButton)).Focus(); }));

        }

        /// <summary>
        /// Ctrl+Up and Ctrl+Down move the active record through MoveUp or MoveDown. Modifiers must
        /// equal Control exactly, so Ctrl+Shift does nothing. Nothing is moved outside edit mode.
        /// </summary>
        private void GrdCt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!IsInEditMode.Value)
                return;

            switch (e.Key)
            {
                case Key.Up:
                    if (Keyboard.Modifiers == ModifierKeys.Control)
                        MoveUp((DataRecord)GrdCt.ActiveRecord);
                    break;
                case Key.Down:
                    if (Keyboard.Modifiers == ModifierKeys.Control)
                        MoveDown((DataRecord)GrdCt.ActiveRecord);
                    break;
            }
        }

        private void GrdCt_EditModeEnded_1(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            // Only edits that end in the ma_vt column are passed on to GrdCt_EditModeEnded.
            switch (e.Cell.Field.Name)
            {
                case "ma_vt":
                    GrdCt_EditModeEnded(sender, e);
                    break;
            }
        }

        private void txtnvc_lenhdd_GotFocus(object sender, RoutedEventArgs e)
        {
            // An empty or whitespace-only field is filled with txtOng_ba's text, but only in edit
            // mode and not for e-invoices. Existing text is never overwritten.
            if (!IsEInvoice)
                if (IsEditMode)
                    if (String.IsNullOrEmpty(txtnvc_lenhdd.Text.Trim()))
                        txtnvc_lenhdd.Text = txtOng_ba.Text;
        }

        private void txthd_tenkhoxuat_GotFocus(object sender, RoutedEventArgs e)
        {
            if (IsEInvoice || !IsEditMode)
                return;
            if (!string.IsNullOrEmpty(txthd_tenkhoxuat.Text.Trim()))
                return;
            if (txtMa_kho_x.RowResult == null) return;

            // dia_chi is preferred. When it is blank, ten_kho or ten_kho2 is used depending on
            // StartupBase.IsVie. For example, a blank dia_chi with IsVie true fills the box with
            // ten_kho.
            string tenKho = txtMa_kho_x.RowResult["dia_chi"].ToString().Trim();
            if (tenKho == "")
                tenKho = JalroTra.StartupBase.IsVie ? txtMa_kho_x.RowResult["ten_kho"].ToString() : txtMa_kho_x.RowResult["ten_kho2"].ToString();

            txthd_tenkhoxuat.Text = tenKho;
        }

        private void txthd_tenkhonhap_GotFocus(object sender, RoutedEventArgs e)
        {
            if (IsEInvoice || !IsEditMode)
                return;
            if (!string.IsNullOrEmpty(txthd_tenkhonhap.Text.Trim()))
                return;
            if (txtMa_kho_n.RowResult == null) return;

            // Same rule as the txthd_tenkhoxuat handler, applied to the txtMa_kho_n lookup row.
            string tenKho = txtMa_kho_n.RowResult["dia_chi"].ToString().Trim();
            if (tenKho == "")
                tenKho = JalroTra.StartupBase.IsVie ? txtMa_kho_n.RowResult["ten_kho"].ToString() : txtMa_kho_n.RowResult["ten_kho2"].ToString();

            txthd_tenkhonhap.Text = tenKho;
        }

        private void txthd_tenkhonhap_LostFocus(object sender, RoutedEventArgs e)
        {
            // Focus moves to btnSave after leaving this field, queued at Background priority.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { ((this.Toolbar.FindName("btnSave") as ToolBarButton)).Focus(); }));

        }

        private void txtsd_hddt_yn_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty value becomes "0" in edit mode. The check does not trim, so a value of
            // spaces is left as it is.
            if (IsEditMode)
                if (String.IsNullOrEmpty(txtsd_hddt_yn.Text))
                    txtsd_hddt_yn.Text = "0";
        }

        private void btnPhatHanh_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnHuyHDDT_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Sums a nullable decimal column over the rows whose stt_rec equals the current header's
        /// stt_rec. Null cells are skipped and no matches give 0. For example, values 10, null and
        /// 5 give 15. The total is turned into a string and parsed back into the result.
        /// </summary>
        private decimal SumFunction(DataTable datatable, string columnname, int km)
        {
            decimal somucam = 0;
            var sumnct = datatable.AsEnumerable().Where(b => b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).Sum(x => x.Field<decimal?>(columnname));
            if (sumnct != null)
                decimal.TryParse(sumnct.ToString(), out somucam);

            return somucam;
        }

        private void FormMain_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Keyboard.IsKeyDown reads the live key state, so Ctrl+F3 or Ctrl+F8 fire no matter
            // which key raised the event. Ctrl+F3 only calls UpdateQlHD(3).
            if ((Keyboard.IsKeyDown(Key.F3)) && ((Keyboard.IsKeyDown(Key.LeftCtrl)) || (Keyboard.IsKeyDown(Key.RightCtrl))))
            {
                UpdateQlHD(3);
            }
            else if ((Keyboard.IsKeyDown(Key.F8)) && ((Keyboard.IsKeyDown(Key.LeftCtrl)) || (Keyboard.IsKeyDown(Key.RightCtrl))))
            {
                // The id is read before UpdateQlHD(8) and before the header row is removed,
                // because it is still needed afterwards to find the matching detail rows.
                string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                var bol = UpdateQlHD(8);
                if (bol)
                {
                    StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString());
                    StartUpTrans.DsTrans.Tables[0].Rows.RemoveAt(iRow);
                    if (StartUpTrans.DsTrans.Tables[1].Rows.Count > 0)
                    {
                        // All detail rows with the removed header's stt_rec are dropped, so no
                        // orphaned lines remain in Tables[1].
                        DataRow[] PXUG = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + stt_rec + "'");
                        foreach (DataRow pxug in PXUG)
                        {
                            StartUpTrans.DsTrans.Tables[1].Rows.Remove(pxug);
                        }
                    }
                    if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                    {
                        txtNgay_ct.Text = "";
                        // Steps back one position when the removed row was the last one. For
                        // example, with three rows and iRow 2, two remain, so iRow becomes 1. With
                        // no rows left, no record is filtered in.
                        iRow = iRow > StartUpTrans.DsTrans.Tables[0].Rows.Count - 1 ? iRow - 1 : iRow;
                        StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                    }
                }
            }
        }
        private void txtdia_chi_kho_xuatTT68_GotFocus(object sender, RoutedEventArgs e)
        {
            // Copies the trimmed dia_chi of the txtMa_kho_x row into an empty field. Unlike
            // txthd_tenkhoxuat, there is no fallback to ten_kho.
            if (!IsEInvoice)
                if (IsEditMode)
                    if (String.IsNullOrEmpty(txtdia_chi_kho_xuatTT68.Text.Trim()) && txtMa_kho_x.RowResult != null)
                        txtdia_chi_kho_xuatTT68.Text = txtMa_kho_x.RowResult["dia_chi"].ToString().Trim();
        }

        private void txtnvc_lenhddTT68_GotFocus(object sender, RoutedEventArgs e)
        {
            // Same fill rule as txtnvc_lenhdd, using txtOng_ba's text.
            if (!IsEInvoice)
                if (IsEditMode)
                    if (String.IsNullOrEmpty(txtnvc_lenhddTT68.Text.Trim()))
                        txtnvc_lenhddTT68.Text = txtOng_ba.Text;

        }

        private void txttblten_nguoi_nhan_hangTT68_GotFocus(object sender, RoutedEventArgs e)
        {
            // An empty recipient field takes txtOng_ba's text under the same edit-mode and
            // non-e-invoice conditions.
            if (!IsEInvoice)
                if (IsEditMode)
                    if (String.IsNullOrEmpty(txttblten_nguoi_nhan_hangTT68.Text.Trim()))
                        txttblten_nguoi_nhan_hangTT68.Text = txtOng_ba.Text;

        }

        private void txtdia_chi_kho_nhapTT68_GotFocus(object sender, RoutedEventArgs e)
        {
            // Same as the txtdia_chi_kho_xuatTT68 handler, using the txtMa_kho_n row.
            if (!IsEInvoice)
                if (IsEditMode)
                    if (String.IsNullOrEmpty(txtdia_chi_kho_nhapTT68.Text.Trim()) && txtMa_kho_n.RowResult != null)
                        txtdia_chi_kho_nhapTT68.Text = txtMa_kho_n.RowResult["dia_chi"].ToString().Trim();
        }

        private void txttblmst_nguoi_xuat_hangTT8_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void txtma_gd_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The code is resolved on leaving the box in edit mode. A blank or unresolved code
            // leaves txtten_gd untouched. Otherwise ten_gd is shown when M_LAN is "V" and ten_gd2
            // in all other cases.
            if (IsInEditMode.Value)
            {
                txtma_gd.SearchInit();
                if (txtma_gd.RowResult == null || String.IsNullOrEmpty(txtma_gd.Text.Trim()))
                    return;
                txtten_gd.Text = StartUpTrans.M_LAN.Equals("V") ? txtma_gd.RowResult["ten_gd"].ToString().Trim() : txtma_gd.RowResult["ten_gd2"].ToString().Trim();
            }
        }

        private void btnDinhkem_Click(object sender, RoutedEventArgs e)
        {
            DataRowView drView = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            string stt_rec = drView["stt_rec"].ToString();
            // When Doc.GetFiles returns null, the header is left unchanged.
            Doc doc = Doc.GetFiles(stt_rec, StartUpTrans.Ma_ct);
            if (doc == null)
                return;

            string doc_ids = drView["doc_ids"].ToString().Trim();
            string doc_fns = drView["doc_files"].ToString().Trim();

            // New ids and file names are appended to the existing lists with the same Doc.Concat
            // call, which keeps doc_ids and doc_files in step.
            doc_ids = Doc.Concat(doc_ids, doc.Doc_Ids);
            doc_fns = Doc.Concat(doc_fns, doc.Doc_FileNames);

            drView["doc_ids"] = doc_ids;
            drView["doc_files"] = doc_fns;
        }

        /// <summary>
        /// Acts only on a real grid, in edit mode, not for e-invoices, and with at least one
        /// selected record. "DEL" and "COPY" are dispatched with ma_vt as the column; any other
        /// action is ignored.
        /// </summary>
        protected override void OnMultiRecordAction(JalroTra.BasicGridView grd, string action)
        {
            if (grd == null)
                return;
            if (!IsInEditMode.Value || IsEInvoice)
                return;
            Infragistics.Windows.DataPresenter.DataRecord[] reccords = grd.GetSelectedRecords().Cast<Infragistics.Windows.DataPresenter.DataRecord>().ToArray();

            if (reccords.Length == 0)
                return;

            switch (action)
            {
                case "DEL":
                    DelMultiRecord(reccords, grd as JalroTra.DataGridView, "ma_vt");
                    break;
                case "COPY":
                    CopyMultiRecord(reccords, grd as JalroTra.DataGridView, "ma_vt");
                    break;
            }
        }

        private void DelMultiRecord(Infragistics.Windows.DataPresenter.DataRecord[] reccords, JalroTra.DataGridView grd, string activecolumn)
        {
            if (reccords.Length == 0)
                return;
            // The user must answer Yes; the default button is No, and No aborts without changing
            // anything.
            if (ExMessageBox.Show(1073, "Có xoá những dòng ghi đã đánh dấu?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                return;

            // Discards any cell edit in progress so it is not committed into a row that is about
            // to be removed.
            grd.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);

            // The position of the active record, or of the first selected one when none is active,
            // is kept so a record near it can be reselected afterwards.
            Infragistics.Windows.DataPresenter.DataRecord curr = grd.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
            if (curr == null)
                curr = reccords[0] as Infragistics.Windows.DataPresenter.DataRecord;

            int c = curr.Index;

            DataView dataview = grd.DataSource as DataView;
            DataTable datatable = dataview.Table;

            // The DataRows are collected into a list before any removal, so removing rows does not
            // disturb the records being read.
            List<DataRow> rowsToRemove = reccords.Select(r => ((DataRowView)r.DataItem).Row).ToList();
            foreach (DataRow row in rowsToRemove)
                datatable.Rows.Remove(row);

            // AcceptChanges commits every pending change in the table, not only these removals.
            datatable.AcceptChanges();

            UpdateTotal();

            if (grd.Records.Count == 0)
                return;

            // Clamps the saved position to the last remaining record. For example, with five
            // records, c at 4 and two deleted, c becomes 2.
            if (c >= grd.Records.Count)
                c = grd.Records.Count - 1;

            grd.ActiveRecord = grd.Records[c];
        }

        private void CopyMultiRecord(Infragistics.Windows.DataPresenter.DataRecord[] records, JalroTra.DataGridView grd, string activecolumn)
        {
            // Copies the records through CopyRecord, then recomputes the totals.
            CopyRecord(records, grd, activecolumn);
            UpdateTotal();
        }

        private void OnMa_vt_Changed(Cell cell, AutoCompleteTextBox txt)
        {
            // Does nothing while the box has no resolved lookup row.
            if (txt.RowResult == null)
                return;

            OnMa_vt_Changed(cell, txt.RowResult);
        }

        /// <summary>
        /// Fills a detail record from a dmvt lookup row. tk_vt and ma_nx_i both take vt's tk_vt,
        /// then a non-blank tk_dl from txtMa_kho_x or txtMa_kho_n overrides them, the same rule
        /// BtnChonPn_Click uses.
        /// </summary>
        private void OnMa_vt_Changed(Cell cell, DataRow vt)
        {
            Infragistics.Windows.DataPresenter.DataRecord record = cell.Record;
            
            record.Cells["vt_ton_kho"].Value = vt["vt_ton_kho"];
            record.Cells["gia_ton"].Value = vt["gia_ton"];
            record.Cells["ten_vt"].Value = vt["ten_vt"];
            record.Cells["ten_vt2"].Value = vt["ten_vt2"];
            record.Cells["dvt"].Value = vt["dvt"];
            record.Cells["ma_nx_i"].Value = vt["tk_vt"];
            record.Cells["tk_vt"].Value = vt["tk_vt"];

            if (txtMa_kho_x.RowResult == null && !string.IsNullOrEmpty(txtMa_kho_x.Text.Trim()))
            {
                txtMa_kho_x.SearchInit();
            }
            if (txtMa_kho_x.RowResult != null)
            {
                if ((txtMa_kho_x.RowResult["tk_dl"] != System.DBNull.Value) && !String.IsNullOrEmpty(txtMa_kho_x.RowResult["tk_dl"].ToString().Trim()))
                {
                    record.Cells["tk_vt"].Value = txtMa_kho_x.RowResult["tk_dl"];
                }
            }
            if (txtMa_kho_n.RowResult == null && !string.IsNullOrEmpty(txtMa_kho_n.Text.Trim()))
            {
                txtMa_kho_n.SearchInit();
            }
            if (txtMa_kho_n.RowResult != null)
            {
                if ((txtMa_kho_n.RowResult["tk_dl"] != System.DBNull.Value) && !String.IsNullOrEmpty(txtMa_kho_n.RowResult["tk_dl"].ToString().Trim()))
                    record.Cells["ma_nx_i"].Value = txtMa_kho_n.RowResult["tk_dl"];
            }

            DataRowView drView = record.DataItem as DataRowView;
            drView["sua_tk_vt"] = vt["sua_tk_vt"];

            record.Cells["dmvt_dvt"].Value = vt["dvt"];
            record.Cells["dmvt_dvt_hai"].Value = vt["dvt_hai"];
 
            // The IsReadOnly bindings of the tk_vt and ma_nx_i editors are refreshed after the row
            // changes so they re-evaluate their read-only state.
            CellValuePresenter valuePresenter = CellValuePresenter.FromCell(record.Cells["tk_vt"]);
            ControlFunction.RefreshSingleBinding(valuePresenter, AutoCompleteTextBox.IsReadOnlyProperty);
            valuePresenter = CellValuePresenter.FromCell(record.Cells["ma_nx_i"]);
            ControlFunction.RefreshSingleBinding(valuePresenter, AutoCompleteTextBox.IsReadOnlyProperty);

            FieldCollection fieldCollection = cell.DataPresenter.FieldLayouts[0].Fields;
            // ma_td4_i is filled only when both ma_vv_i and ma_td4_i exist in the first field
            // layout. A result of "FALSE" leaves the current value in place.
            if (fieldCollection.Any(x => x.Name == "ma_vv_i") && fieldCollection.Any(x => x.Name == "ma_td4_i"))
            {
                string matd4 = StartUpTrans.get_matd4(StartUpTrans.Ma_ct, record.Cells["ma_vt"].Value.ToString().Trim(), record.Cells["ma_vv_i"].Value.ToString().Trim());
                if (!matd4.Equals("FALSE"))
                    record.Cells["ma_td4_i"].Value = matd4;
            }
            // Stock is recomputed for this record, and then IsSua_tk_no is reset to false after
            // every code change.
            UpdateTonKho(record);
            IsSua_tk_no.Value = false;
        }

        protected override void OnPrepairPasteValuesIn(CellMatrix cells)
        {
            if (!IsEditMode)
                return;
            // Pasted codes are checked before any line is written: ma_vt against dmvt with its
            // status and loai_vt filter, and tk_vt and ma_nx_i against dmtk.
            cells.AddErrorCode("ma_vt", CodeChecker.CheckNotExist("dmvt", "ma_vt", cells.GetCodeValues("ma_vt"), "status = 1 AND loai_vt NOT IN ('71', '81')"));
            cells.AddErrorCode("tk_vt", CodeChecker.CheckNotExist("dmtk", "tk", cells.GetCodeValues("tk_vt"), "loai_tk = 1 AND ISNULL(trang_thai_sd, 1) = 1"));
            cells.AddErrorCode("ma_nx_i", CodeChecker.CheckNotExist("dmtk", "tk", cells.GetCodeValues("ma_nx_i"), "loai_tk = 1 AND ISNULL(trang_thai_sd, 1) = 1"));
            base.OnPrepairPasteValuesIn(cells);


            if (cells.HasError)
                return;
            // Loads the dmvt rows with the same filter the check used, so OnPastingLine finds
            // accepted codes in dsdm without querying per line. Nothing is loaded when a check
            // fails.
            dsdm.Clear();
            dsdm.Load("dmvt", "ma_vt", cells.GetCodeValues("ma_vt"), "status = 1 AND loai_vt NOT IN ('71', '81')");
        }

        protected override void OnCompletedPasteValuesIn(CellMatrix cells)
        {
            // Clears the cached dmvt rows so they do not outlive the paste.
            if (dsdm == null)
                return;
            dsdm.Clear();
            base.OnCompletedPasteValuesIn(cells);
        }

        protected override void OnPastingLine(PasteLineArgs e)
        {
            // Outside edit mode the line is marked handled, so nothing is written.
            if (!IsEditMode)
            {
                e.Handled = true;
                return;
            }

            DataGridView grd = e.DataGrid as DataGridView;
            if (grd == null)
                return;

            int index = e.RecordIndex;
            DataRecord record = null;

            // A line index beyond the existing records makes a new record. If none can be created,
            // the method returns without marking the line handled.
            if (index < grd.Records.Count)
                record = grd.Records[index] as DataRecord;
            else
            {
                record = grd.NewRecord();
                if (record == null)
                    return;
            }

            foreach (DataPastedValue pv in e.Values)
            {
                // AllowEdit is nullable, so only an explicit false skips the field; an unset
                // setting still allows pasting.
                if (pv.Field.Settings.AllowEdit == false) continue;
                Cell cell = record.Cells[pv.Field];
                if (cell == null)
                    continue;
                // Values run in pasted order, so a dvt is checked against the units a ma_vt
                // earlier on the same line has already set.
                if (!CanPaste(record, pv.Field.Name, pv.Value))
                    continue;
                if (!AllowPaste(cell))
                    continue;

                cell.Value = pv.Value;

                DataRowView[] result = null;
                switch (pv.Field.Name)
                {
                    case "ma_vt":
                        result = dsdm.FindRows("dmvt", "ma_vt", pv.Value.ToString());
                        // A ma_vt that is not in the cache keeps the pasted value without its
                        // dependent fields.
                        if (result.Length == 0)
                            break;
                        OnMa_vt_Changed(cell, result[0].Row);
                        break;
                }
            }
            e.Handled = true;
            base.OnPastingLine(e);
            // After the base handling, the record is recalculated from the pasted values.
            CalculateRecocordOnPasted(e, record);
        }

        private bool CanPaste(DataRecord rec, string colname, object value)
        {
            // A pasted dvt is accepted only when it matches, after trimming, either dmvt_dvt or
            // dmvt_dvt_hai of the record. For example, with "kg" and "bao", the value " kg " is
            // pasted and "g" is skipped. All other columns are accepted.
            switch (colname)
            {
                case "dvt":
                    string dvt = value.ToString().Trim();
                    string dvt1 = rec.Cells["dmvt_dvt"].Value.ToString().Trim();
                    string dvt2 = rec.Cells["dmvt_dvt_hai"].Value.ToString().Trim();
                    if (dvt1 == dvt) return true;
                    if (dvt2 == dvt) return true;
                    return false;

                default:
                    return true;
            }
        }

        private bool AllowPaste(Cell cell)
        {
            return true;
        }
    }
}
