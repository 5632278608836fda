/*
 * Keeps a voucher's detail lines and header totals in step, and handles the grid and header-field
 * keys and focus events. All of it works on one shared dataset: Tables[0] is the header and
 * Tables[1] the detail lines, linked by the stt_rec of the header's first DefaultView row. New
 * lines come from NewRowCt, which F4, Ctrl+N and the delete path use, and that path is skipped in
 * e-invoice mode. Edits from F5 and deletes from F8 end in UpdateTotal, which writes detail sums
 * back into the header's t_* fields.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Data.SqlClient;

using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;

using SmVoucherLib;
using SmDefine;
using LorlaNor;
using SmErrorLib;
using JalroTra;
using JalroTra.ControlLib;

namespace ZCINCTPXV
{
    public partial class FrmINCTPXE : FormTrans
    {
        #region Hàm không có giao diện
        /// <summary>
        /// Adds up columnname over the rows of datatable that belong to the current voucher's
        /// stt_rec. The sum is passed through its string form into a decimal, and sum stays 0 if
        /// that parse fails.
        /// </summary>
        private decimal SumFunction(DataTable datatable, string columnname, int km)
        {
            decimal sum = 0;
            decimal? totalrecords = datatable.AsEnumerable().
                Where(b => b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).
                Sum(b => (decimal?)b[columnname]);
            if (totalrecords != null)
                decimal.TryParse(totalrecords.ToString(), out sum);
            return sum;
        }
        /// <summary>
        /// Rebuilds the header totals (t_so_luong, t_tien_nt, t_tien_nt2, t_tien, t_tien2) from the
        /// current voucher's detail rows. It does nothing in View mode, and any exception is logged
        /// instead of being thrown.
        /// </summary>
        private void UpdateTotal()
        {
            try
            {
                if (currActionTask == ActionTask.View) return;
                // Committing first removes rows marked Deleted, whose fields can't be read by the
                // LINQ sums below. It also resets every detail row's RowState to Unchanged.
                StartUpTrans.DsTrans.Tables[1].AcceptChanges();

                decimal c = 0;
                // With no matching rows Compute returns DBNull, whose text is empty, so TryParse
                // fails and c is set to 0. Quantities 2 and 3 give 5.
                decimal.TryParse(StartUpTrans.DsTrans.Tables[1].Compute("sum(so_luong)", "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'").ToString(), out c);
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_so_luong"] = c;

                decimal tien_nt = 0, tien = 0, tien_nt2 = 0, tien2 = 0;
                decimal? totalrecords = StartUpTrans.DsTrans.Tables[1].AsEnumerable().
                    Where(b => b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).
                    Sum(x => x.Field<decimal?>("tien_nt"));
                if (totalrecords != null)
                    decimal.TryParse(totalrecords.ToString(), out tien_nt);
                totalrecords = StartUpTrans.DsTrans.Tables[1].AsEnumerable().
                 Where(b => b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).
                 Sum(x => x.Field<decimal?>("tien_nt2"));
                if (totalrecords != null)
                    decimal.TryParse(totalrecords.ToString(), out tien_nt2);
                // Foreign-currency totals are rounded after summing. They use M_ROUND_NT when the
                // voucher currency differs from the base currency M_ma_nt0, and M_ROUND otherwise.
                if (!txtma_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                {
                    tien_nt = SysFunc.Round(tien_nt, StartUpTrans.M_ROUND_NT);
                    tien_nt2 = SysFunc.Round(tien_nt2, StartUpTrans.M_ROUND_NT);
                }
                else
                {
                    tien_nt = SysFunc.Round(tien_nt, StartUpTrans.M_ROUND);
                    tien_nt2 = SysFunc.Round(tien_nt2, StartUpTrans.M_ROUND);
                }
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt"]=tien_nt;
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt2"]=tien_nt2;
                totalrecords = StartUpTrans.DsTrans.Tables[1].AsEnumerable().
                    Where(b => b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).
                    Sum(x => x.Field<decimal?>("tien"));
                if (totalrecords != null)
                    decimal.TryParse(totalrecords.ToString(), out tien);
                // Base-currency totals always use M_ROUND, whatever the voucher currency.
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien"] = SysFunc.Round(tien, StartUpTrans.M_ROUND);

                totalrecords = StartUpTrans.DsTrans.Tables[1].AsEnumerable().
                 Where(b => b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).
                 Sum(x => x.Field<decimal?>("tien2"));
                if (totalrecords != null)
                    decimal.TryParse(totalrecords.ToString(), out tien2);
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien2"] = SysFunc.Round(tien2, StartUpTrans.M_ROUND);
            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); }
        }

        /// <summary>
        /// Has the shape of a grid event handler, but the F8 path also calls it directly with
        /// nulls. In e-invoice mode it adds nothing and returns false.
        /// </summary>
        private bool GrdCt_AddNewRecord(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            if (!IsEInvoice)
                return NewRowCt();
            return false;
        }

        //là chứng từ hoá đơn điện tử (quy trình chèn nhanh) hay không?
        private bool IsFastEinvoice(string ma_dvcs)
        {
            // Runs before RowResult is read below.
            txtMa_qs.SearchInit();

            if (StartUp.M_SD_HDDT.Trim().Equals("1"))  //có sử dụng hóa đơn điện tử
            {
                string select = @"SELECT dich_vu_hddt FROM tkhddt WHERE ma_kn = (SELECT ma_kn FROM tkhddtdv WHERE ma_dvcs = @ma_dvcs)";
                SqlCommand cmd = new SqlCommand(select);
                cmd.Parameters.AddWithValue("@ma_dvcs", (object)ma_dvcs ?? DBNull.Value);
                DataTable dt = Sql.ExcuteReader(cmd).Tables[0];
                // A unit with no e-invoice configuration row is not treated as fast.
                if (dt.Rows.Count == 0) return false;

                // Returns true only when the configured service is "4" and the chosen series row
                // has is_hddt equal to 1. Every other case returns false.
                if (dt.Rows[0]["dich_vu_hddt"].ToString().Equals("4"))  // check quy trinh tu dong, chen nhanh
                    if (txtMa_qs.RowResult != null && (int)GetSd_hddt_yn(txtMa_qs.RowResult["is_hddt"]) == 1) return true;
                    else return false;  //quy trinh chen nhan
                else return false;
            }
            else
                return false;
        }

        /// <summary>
        /// Returns a boxed int, 0 or 1, which the caller unboxes with an (int) cast. Null gives 0,
        /// DBNull gives 0 because its text is empty, and " 1 " gives 1 after trimming.
        /// </summary>
        private object GetSd_hddt_yn(object is_hddt)
        {

            if (is_hddt == null) return 0;
            else if (is_hddt.ToString().Trim() == "1")
                return 1;
            else return 0;
        }

        /// <summary>
        /// Appends a blank detail line to the current voucher and returns whether it was added.
        /// Errors are logged and return false.
        /// </summary>
        private bool NewRowCt()
        {
            try
            {
                if (IsFastEinvoice(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"].ToString()))
                {
                    // Counts the detail view's rows plus the new one. With a limit of 10 and 10
                    // rows already, 11 > 10, so the line is refused.
                    int firstCount = StartUpTrans.DsTrans.Tables[1].DefaultView.Count + 1;
                    if (firstCount > StartUp.M_LIMIT_HDDT_CT)
                    {
                        ExMessageBox.Show(8015, StartupBase.SysObj,
                            "Số dòng chi tiết hóa đơn không được lớn hơn khai báo!");
                        return false;
                    }
                }

                DataRow newrow = StartUpTrans.DsTrans.Tables[1].NewRow();
                newrow["stt_rec"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];
                int stt_rec0 = 1;
                // Max compares the strings, not numbers. Zero padding to three digits keeps that
                // order the same as numeric order up to 999. With no rows Max returns null.
                string maxTT = StartUpTrans.DsTrans.Tables[1].AsEnumerable().
                       Where(b => b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).
                       Max(x => x.Field<string>("stt_rec0"));
                if (maxTT != null)
                {
                    // Example: existing "001" and "007" give max "007", then 8, then "008". A
                    // non-numeric max parses as 0 and so gives "001". No rows leaves stt_rec0 at
                    // 1, giving "001".
                    int.TryParse(maxTT.ToString(), out stt_rec0);
                    stt_rec0++;
                }
                newrow["stt_rec0"] = string.Format("{0:000}", stt_rec0);
                newrow["ma_ct"] = StartUpTrans.Ma_ct;
                // Falls back to today's date when the voucher date box is empty.
                newrow["ngay_ct"] = txtNgay_ct.Value == null ? DateTime.Now.Date : txtNgay_ct.Value;
                // Every quantity, price and amount column starts at zero instead of DBNull.
                newrow["so_luong"] = 0;
                newrow["gia_nt"] = 0;
                newrow["gia"] = 0;
                newrow["tien_nt"] = 0;
                newrow["tien"] = 0;
                newrow["ton13"] = 0;
                newrow["gia_nt2"] = 0;
                newrow["tien_nt2"] = 0;
                newrow["gia2"] = 0;
                newrow["tien2"] = 0;
                FreeCodeFieldLib.CarryFreeCodeFields(StartupBase.SysObj, StartUpTrans.Ma_ct, StartUpTrans.DsTrans.Tables[1].DefaultView,
                    newrow, 1);
                // Adding the row last is what lets callers make the grid's final record the active
                // one.
                StartUpTrans.DsTrans.Tables[1].Rows.Add(newrow);

                return true;
            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); return false; }
        }
        #endregion

        #region evnet nguyên thủy
        /// <summary>
        /// Runs at Background priority, so the grid finishes handling the delete before focus moves
        /// to the Save button.
        /// </summary>
        private void GrdCt_RecordDelete(object sender, Infragistics.Windows.DataPresenter.Events.RecordsDeletedEventArgs e)
        {
            Dispatcher.BeginInvoke(
            DispatcherPriority.Background,
            new Action(
                () => {
                    (((FrameworkElement)Toolbar).FindName("btnSave") as ToolBarButton).Focus();
                }));
        }

        private void GrdCt_KeyDown(object sender, KeyEventArgs e)
        {
            // Key shortcuts only act while the form is editing.
            if (!IsInEditMode.Value) return;
            // Ctrl+N is off in e-invoice mode, like F4. The line cap inside NewRowCt is its other
            // limit. Focus goes to the last record even when no line was added.
            if (!IsEInvoice && Keyboard.IsKeyDown(Key.N) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                NewRowCt();
                // The new or last line is entered at its ma_vt cell.
                GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                GrdCt.ActiveCell = (GrdCt.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).Cells["ma_vt"];
            }
        }
        /// <summary>
        /// F4 adds a line, F5 picks a receipt price for the active line's item, and F8 deletes the
        /// active line. None of them act outside edit mode or in e-invoice mode.
        /// </summary>
        private void GrdCt_KeyUp(object sender, KeyEventArgs e)
        {
            if (!IsInEditMode.Value) return;
            if (IsEInvoice) return;
            switch (e.Key)
            {
                case Key.F4:
                    {
                        GrdCt.ExecuteCommand(DataPresenterCommands.StartEditMode);
                        // If the focused element is an autocomplete box, its value must pass
                        // CheckLostFocus before a line is added. Otherwise the key does nothing
                        // more.
                        if (Keyboard.FocusedElement.GetType().Name.Equals("TextBoxAutoComplete"))
                        {
                            AutoCompleteTextBox AcTxt = (Keyboard.FocusedElement as TextBoxAutoComplete).ParentControl;
                            if (!AcTxt.CheckLostFocus())
                                return;
                        }
                        NewRowCt();
                        GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                        GrdCt.ActiveCell = (GrdCt.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).Cells["ma_vt"];
                    }
                    break;
                case Key.F5:
                    {
                        // Each nested check (data record, cell presenter, host editor) must pass,
                        // or F5 silently does nothing.
                        if (GrdCt.ActiveRecord != null && GrdCt.ActiveRecord.RecordType == Infragistics.Windows.DataPresenter.RecordType.DataRecord)
                        {
                            CellValuePresenter CellPres = CellValuePresenter.FromCell((GrdCt.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).Cells["ma_vt"]);
                            if (CellPres != null)
                            {
                                ControlHostEditor CurrentEditor = CellPres.Editor as ControlHostEditor;
                                if (CurrentEditor != null)
                                {
                                    AutoCompleteTextBox AcTxt = ControlFunction.GetAutoCompleteControl(CurrentEditor);
                                    if (string.IsNullOrEmpty(AcTxt.Text.Trim()))
                                    {
                                        ExMessageBox.Show(1340, StartupBase.SysObj,
                                            "Chưa nhập mã vật tư!");
                                        break;
                                    }
                                    if (AcTxt != null)
                                    {
                                        if (AcTxt.CheckLostFocus())
                                        {
                                            // The date goes as yyyyMMdd text, or as an empty
                                            // string when no voucher date is set.
                                            string ma_ngay = txtNgay_ct.Value == null ? "" : string.Format("{0:yyyyMMdd}", txtNgay_ct.dValue);
                                            string ma_vt = (GrdCt.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).Cells["ma_vt"].Value.ToString().Trim();
                                            string ma_vv = (GrdCt.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).Cells["ma_vv_i"].Value.ToString().Trim();
                                            string ma_kho = txtMa_kho_x.Text.Trim();
                                            // The lookup is keyed by date, item, the issue
                                            // warehouse from txtMa_kho_x, and the line's ma_vv_i.
                                            DataTable dvNewView = StartUp.GetGiaPN(ma_ngay, ma_vt, ma_kho, ma_vv);
                                            if (dvNewView.Rows.Count > 0)
                                            {
                                                FrmINCTPXE_PN f = new FrmINCTPXE_PN(dvNewView, GrdCt.ActiveRecord, Voucher_Ma_nt0);
                                                f.ShowDialog();
                                                // Totals and stock are refreshed only when the
                                                // dialog is confirmed.
                                                if (f.isOk)
                                                {
                                                    // When the chosen line's gia_ton is "1" or "4",
                                                    // price editing is switched on both in the checkbox
                                                    // and in the bound flag.
                                                    if ((GrdCt.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).Cells["gia_ton"].Value.ToString().Equals("1") || (GrdCt.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).Cells["gia_ton"].Value.ToString().Equals("4"))
                                                    {
                                                        ChkSuaGia.IsChecked = true;
                                                        IsCheckedSua_gia.Value = true;
                                                    }
                                                    UpdateTotal();
                                                    UpdateTonKho();
                                                }
                                            }
                                            else
                                            {
                                                ExMessageBox.Show(1345, StartupBase.SysObj,
                                                    "Không có phiếu nhập cho vật tư này!");
                                            }
                                        }
                                        else
                                        {
                                            ExMessageBox.Show(1350, StartupBase.SysObj,
                                                    "Không có phiếu nhập cho vật tư này!");
                                        }
                                    }
                                    else { }
                                }
                                else { }
                            }
                            else { }
                        }
                        else { }
                    }
                    break;
                case Key.F8:
                    // The confirmation defaults to No, and answering No leaves the grid unchanged.
                    if (ExMessageBox.Show(1355, StartupBase.SysObj, "Có xoá dòng ghi hiện thời không?", "Thông báo", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                    {
                        break;
                    }
                    Infragistics.Windows.DataPresenter.DataRecord rcc = (GrdCt.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord);
                    if (rcc != null)
                    {
                        int previousindex = 0;
                        int fieldindex = 0;
                        Cell CurCell = GrdCt.ActiveCell;
                        previousindex = rcc.Index;
                        if (rcc.Index == 0)
                        {
                            // Deleting the only line first adds a blank line, so the grid is never
                            // left with no rows.
                            if (GrdCt.Records.Count == 1) { GrdCt_AddNewRecord(null, null); }
                        }
                        else if (rcc.Index == GrdCt.Records.Count - 1)
                        {
                            previousindex = rcc.Index - 1;
                        }
                        // Uses field index 0 when no cell is active.
                        fieldindex = GrdCt.ActiveCell == null ? 0 : GrdCt.ActiveCell.Field.Index;
                        // Pending cell edits are dropped before the row leaves the table.
                        GrdCt.ExecuteCommand(Infragistics.Windows.DataPresenter.DataPresenterCommands.EndEditModeAndDiscardChanges);
                        if (fieldindex >= 0)
                        {
                            // The row is taken from the record's own data item, whatever the
                            // view's order.
                            StartUpTrans.DsTrans.Tables[1].Rows.Remove((rcc.DataItem as DataRowView).Row);
                            StartUpTrans.DsTrans.Tables[1].AcceptChanges();
                            // Focus moves to the last remaining record, and the header totals are
                            // then recomputed.
                            if (GrdCt.Records.Count > 0)
                                GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];

                            UpdateTotal();
                        }
                    }
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Language strings come from the shared StartUp lookup.
        /// </summary>
        public override string GetLanguageString(string code, string language)
        {
            return StartUp.GetLanguageString(code, language);
        }

        private void FormMain_EditModeEnded(object sender, string menuItemName, RoutedEventArgs e)
        {
            #region UpdateTon
            // After an edit ends, field visibility is refreshed and the base-currency flag is set
            // from whether the voucher currency equals M_ma_nt0.
            IsVisibilityFieldsXamDataGridBySua_Tien();
            Voucher_Ma_nt0.Value =txtma_nt.Text.Trim() == StartUpTrans.M_ma_nt0;
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            // Stock is refreshed for every menu action except Save.
            if (!menuItemName.Equals("btnSave"))
            {
                UpdateTonKho();
            }
            #endregion
        }

        private void txtTy_gia_GotFocus(object sender, RoutedEventArgs e)
        {
            // For a base-currency voucher the exchange rate is not edited. Tab navigation on GrNT
            // is set to Continue so focus can leave the group, and a simulated Return press then
            // follows.
            if (Voucher_Ma_nt0.Value)
            {
                KeyboardNavigation.SetTabNavigation(GrNT, KeyboardNavigationMode.Continue);
                WinAPISenkey.SenKey(ModifierKeys.None, Key.Return);
            }
        }

        private   void txtMa_qs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!IsInEditMode.Value)
                return;

            // If the lookup returned no row, the series is fetched by its typed code. If there is
            // still no row, nothing changes.
            if (txtMa_qs.RowResult == null) txtMa_qs.RowResult = StartUp.GetDmqsInfo(txtMa_qs.Text.Trim());
            DataRow row = txtMa_qs.RowResult;
            if (row == null)
                return;

            qs_hddt = 0;

            // is_hddt text that doesn't parse leaves qs_hddt at 0.
            int.TryParse(row["is_hddt"].ToString(), out qs_hddt);

            // Runs after qs_hddt is set, so the grid fields are reloaded with the new series kind.
            LoadCtGridField();

            // Focus moves after the current focus change completes. E-invoice series (is_hddt 1)
            // go to the invoice-number field, and all others go to the first grid row.
            Dispatcher.BeginInvoke(DispatcherPriority.Background,
              new Action(() =>
              {
                  if (qs_hddt == 1)
                  {
                      txtHDon8bdt.TabItem();
                  }
                  else
                  {

                      XamGridEditor.TabFirstRow(GrdCt);
                  }
              }));
        }

        private void txtghi_chu_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Outside edit mode neither branch runs. The else belongs to the Alt+Enter check, so
            // plain Enter is the other branch.
            if (IsInEditMode.Value)
                if (Keyboard.IsKeyDown(Key.Return) && (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt)))
                {
                    System.Windows.Controls.TextBox txtBox = (sender as System.Windows.Controls.TextBox);
                    // Replaces any selection with a line break. The caret is then moved past the
                    // inserted text.
                    txtBox.SelectedText = Environment.NewLine;
                    txtBox.SelectionStart = txtBox.SelectionStart + Environment.NewLine.Length;
                    txtBox.SelectionLength = 0;
                    e.Handled = true;
                }

                else
                    if (Keyboard.IsKeyDown(Key.Return))
                {
                    (((FrameworkElement)Toolbar).FindName("btnSave") as ToolBarButton).Focus();
                    e.Handled = true;
                }

        }

        private void txtHan_tt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter jumps to the Save button, whether or not the form is editing.
            if (Keyboard.IsKeyDown(Key.Return))
            {
                (((FrameworkElement)Toolbar).FindName("btnSave") as ToolBarButton).Focus();
                e.Handled = true;
            }
        }


        private void txtNgay_ct_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty date is replaced with the current time before any checks.
            if (txtNgay_ct.Value == DBNull.Value) txtNgay_ct.Value = DateTime.Now;
            if (txtNgay_ct.IsFocusWithin) return;

            if (currActionTask == ActionTask.Append || currActionTask == ActionTask.Insert || currActionTask == ActionTask.Edit)
            {
				// The document date is copied to the issue date only when the document date is set
				// and either M_ngay_lct is "0" or the issue date is still the default DateTime.
				// For example, with M_ngay_lct "0" it is always copied once a document date
				// exists.
				if(!(!StartUpTrans.M_ngay_lct.Equals("0") && txtngay_lct.dValue != new DateTime()
                    || txtNgay_ct.dValue == new DateTime()))
                {
                    txtngay_lct.Value = txtNgay_ct.dValue.Date;
                }
            }
        }

        private void txtngay_lct_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtngay_lct.IsFocusWithin) return;
            if (currActionTask == ActionTask.Append || currActionTask == ActionTask.Insert || currActionTask == ActionTask.Edit)
            {
                // A different issue date only shows a warning. It does not undo or block the
                // entry.
                if (!txtNgay_ct.dValue.Date.Equals(txtngay_lct.dValue.Date))
                {
                    ExMessageBox.Show(1360, StartupBase.SysObj,
                    "Ngày lập chứng từ khác với ngày hạch toán!");
                }
            }
        }
    }
}
