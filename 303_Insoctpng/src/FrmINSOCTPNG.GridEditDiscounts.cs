/*
 * Event handlers and calculations for a voucher form's detail grid GrdCt and its tax grid GrdCtgt.
 * They all work on the shared DataSet SmVoucherLib.StartUpTrans.DsTrans: the first row of
 * Tables[0]'s view is the record that the detail rows of Tables[1] and the tax rows of Tables[2]
 * attach to through stt_rec. When a detail cell leaves edit mode, the code dispatches on the
 * column name and refreshes lookups, stock or amounts. TinhCk recomputes one line's discount and
 * prices, UpdateAllGiaSauck reprices every line from the discounts already stored, and Tinh1hdthue
 * turns the discounted totals into tax figures. New tax rows draw their stt_rec0 from the same
 * sequence as detail rows.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using System.Windows.Controls;

using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;

using System.Data;


using JalroTra;
using JalroTra.ControlLib;
using static JalroTra.Sys;
using SmErrorLib;
using LorlaNor;
using SmVoucherLib;
using SysLib;

namespace Insoctpng
{
    /// <summary>
    /// Interaction logic for FrmInSoCtpng.xaml
    /// </summary>
    public partial class FrmInsoctpng : SmVoucherLib.FormTrans
    {
        /// <summary>
        /// Adds one tax row to Tables[2] with zeroed amounts, returning true on success and false
        /// after logging any exception.
        /// </summary>
        bool NewRowCtGt()
        {
            DataRow drct;
            int maxnewct, maxnewctgt, maxnew;
            string str, strvt;

            try
            {
                // The row is built from the Tables[2] schema and linked by stt_rec to the first
                // row of Tables[0]'s view.
                drct = SmVoucherLib.StartUpTrans.DsTrans.Tables[2].NewRow();
                drct["stt_rec"] = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];
                maxnewct = 0;
                maxnewctgt = 0;
                maxnew = 0;
                // The query scans Tables[1] itself, but it runs only while GrdCt shows records.
                // Max compares the values as strings and returns null when no row matches, which
                // the null check handles.
                if (GrdCt.Records.Count > 0)
                {
                    str = SmVoucherLib.StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(c => c.RowState != DataRowState.Deleted && c.Field<string>("stt_rec") == SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).Max(x => x.Field<string>("stt_rec0"));
                    // TryParse sets maxnewct to 0 when the text is not numeric, so that table then
                    // adds nothing to the sequence.
                    if (str != null) int.TryParse(str.ToString(), out maxnewct);
                }

                if (GrdCtgt.Records.Count > 0)
                {
                    strvt = SmVoucherLib.StartUpTrans.DsTrans.Tables[2].AsEnumerable().Where(d => d.RowState != DataRowState.Deleted && d.Field<string>("stt_rec") == SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).Max(y => y.Field<string>("stt_rec0"));
                    if (strvt != null) int.TryParse(strvt.ToString(), out maxnewctgt);

                    // A new tax row takes tk_du from the last tax row in the view. The first tax
                    // row takes ma_nx from Tables[0] instead.
                    drct["tk_du"] = SmVoucherLib.StartUpTrans.DsTrans.Tables[2].DefaultView[SmVoucherLib.StartUpTrans.DsTrans.Tables[2].DefaultView.Count - 1]["tk_du"];
                }
                else
                    drct["tk_du"] = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nx"];

                // Both tables share one numbering: if detail rows reach "3" and tax rows reach
                // "5", maxnew becomes 6, which is then formatted with M_FORMAT_STT_REC0.
                maxnew = maxnewct >= maxnewctgt ? maxnewct : maxnewctgt;
                maxnew = maxnew + 1;
                drct["stt_rec0"] = string.Format(JalroTra.Sys.Var.M_FORMAT_STT_REC0, maxnew);

                drct["ma_ct"] = SmVoucherLib.StartUpTrans.Ma_ct;
                drct["ma_ms"] = StartUp.M_MA_MS;
                drct["ngay_ct"] = gbRcpt.txtNgay_ct.Value;
                drct["so_luong"] = 0;
                drct["gia_nt"] = 0;
                drct["gia"] = 0;
                drct["t_tien_nt"] = 0;
                drct["t_tien"] = 0;
                drct["thue_suat"] = 0;
                drct["t_thue_nt"] = 0;
                drct["t_thue"] = 0;
                // ma_vv and ma_phi come from the first visible detail row, and are empty strings
                // when there are no detail rows.
                drct["ma_vv"] = SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0 ? SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView[0]["ma_vv_i"].ToString() : "";
                drct["ma_phi"] = SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0 ? SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView[0]["ma_phi_i"].ToString() : "";

                // Runs before Rows.Add, so the carried values are already in drct when it joins
                // the table, and the view passed in does not yet contain drct.
                SmVoucherLib.FreeCodeFieldLib.CarryFreeCodeFields(StartupBase.SysObj, SmVoucherLib.StartUpTrans.Ma_ct, SmVoucherLib.StartUpTrans.DsTrans.Tables[2].DefaultView, drct, 2);
                SmVoucherLib.StartUpTrans.DsTrans.Tables[2].Rows.Add(drct);

                return true;
            }
            catch (Exception ex)
            {
                // If the failure happens before Rows.Add, no row is added.
                ErrorLog.CatchMessage(ex);
                return false;
            }
        }
        /// <summary>
        /// Ignores the outcome of NewRowCt and always reports true.
        /// </summary>
        bool GrdCt_AddNewRecord(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            NewRowCt();
            return true;
        }
        /// <summary>
        /// Null yields defaultvalue, because that value's own string is parsed. Non-numeric text
        /// yields 0, since TryParse writes 0 to i when it fails.
        /// </summary>
        public int ParseInt(object obj, int defaultvalue)
        {
            int i = defaultvalue;
            int.TryParse(obj != null ? obj.ToString() : defaultvalue.ToString(), out i);
            return i;
        }
        /// <summary>
        /// Runs when a GrdCt cell leaves edit mode and reacts according to which column was edited.
        /// Exceptions are logged and not rethrown.
        /// </summary>
        void GrdCt_EditModeEnded(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            try
            {
                // Nothing happens outside form edit mode, when no cell is active, or when the row
                // is already deleted.
                if (!IsInEditMode.Value) return;
                Infragistics.Windows.DataPresenter.DataRecord dt = e.Cell.Record;
                DataRowView dtrowview = dt.DataItem as DataRowView;
                if (GrdCt.ActiveCell == null) return;
                if (dtrowview.Row.RowState == DataRowState.Deleted) return;
                Infragistics.Windows.DataPresenter.CellCollection cells = e.Cell.Record.Cells;
                // Cleared on every edit. Only a changed so_luong that goes through the amount
                // recalculation below sets it back to true.
                IsTienChange.Value = false;
                switch (e.Cell.Field.Name)
                {
                    case "ma_vt":
                        // A null value leaves only when the cell itself is unchanged, so clearing
                        // a previously filled item still goes on.
                        if (e.Editor.Value == null) if (!e.Cell.IsDataChanged) return;
                        AutoCompleteTextBox ACIVt = ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
                        if (ACIVt.IsDataChanged)
                        {
                            OnMa_vt_Changed(e.Cell, ACIVt);
                        }
                        else
                        {
                            // When the item lookup reports no change, the warehouse lookup on the
                            // same row is reinitialised and checked again.
                            if (IsEditMode)
                            {
                                var cell = CellValuePresenter.FromCell(cells["ma_kho_i"]);
                                var editor = cell.Editor as ControlHostEditor;
                                var acKho = ControlFunction.GetAutoCompleteControl(editor);
                                if (acKho != null)
                                {
                                    acKho.SearchInit();
                                    CheckDmfixDmkho(acKho);
                                }
                            }
                        }
                        break;
                    case "dvt":
                        if (e.Editor.Value == null) return;
                        // A change of unit only refreshes the stock figure.
                        UpdateTonKho(e.Cell.Record);
                        break;
                    case "ma_kho_i":
                        if (e.Editor.Value == null) return;
                        var cellvt = CellValuePresenter.FromCell(cells["ma_vt"]);
                        var editorvt = cellvt.Editor as ControlHostEditor;
                        var acvt = ControlFunction.GetAutoCompleteControl(editorvt);
                        // The item's tk_vt is written only when its sua_tk_vt is "0". A non-blank
                        // tk_dl on the selected warehouse then overwrites tk_vt, so the warehouse
                        // account wins whenever both apply.
                        if (acvt != null)
                        {
                            acvt.SearchInit();
                            if (acvt.RowResult != null)
                            {
                                if (acvt.RowResult["sua_tk_vt"].ToString().Equals("0")) cells["tk_vt"].Value = acvt.RowResult["tk_vt"];
                            }
                        }
                        AutoCompleteTextBox ACkho = ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
                        if (ACkho != null)
                        {
                            ACkho.SearchInit();
                            if (ACkho.RowResult != null)
                            {
                                if (ACkho.RowResult["tk_dl"] != DBNull.Value && !string.IsNullOrEmpty(ACkho.RowResult["tk_dl"].ToString().Trim()))
                                {
                                    cells["tk_vt"].Value = ACkho.RowResult["tk_dl"];
                                }
                            }
                        }
                        // Stock is refreshed after the account updates, whichever path was taken.
                        UpdateTonKho(e.Cell.Record);
                        break;
                    case "so_luong":

                        try
                        {
                            // This if governs only the next assignment; every line below it runs
                            // on each so_luong edit.
                            if (e.Editor.Value == DBNull.Value)
                                cells["so_luong"].Value = 0;
                                var nud = (e.Editor as NumericTextBox).nValue;
                                // A quantity of 0 is checked against the item's gia_ton. If the
                                // item lookup has no result yet, it is only initialised, and no
                                // check is made on this pass.
                                if (nud == 0)
                                {
                                    var cellvtso1 = CellValuePresenter.FromCell(cells["ma_vt"]);
                                    var editorvtso1 = cellvtso1.Editor as ControlHostEditor;
                                    var acvtso1 = ControlFunction.GetAutoCompleteControl(editorvtso1);
                                    if (acvtso1.RowResult == null)
                                    {
                                        acvtso1.SearchInit();
                                    }
                                    else
                                    {
                                        if (acvtso1.RowResult["gia_ton"].ToString().Trim().Equals("3"))//NTXT
                                        {
                                            ExMessageBox.Show(625, JalroTra.StartupBase.SysObj, "Vật tư tính tồn theo phương pháp NTXT không được nhập số lượng = 0!");

                                            // Put off to Background priority so the cell goes back
                                            // into edit mode after the current edit-end handling
                                            // has finished.
                                            Dispatcher.BeginInvoke(new Action(() =>
                                            {
                                                cells["so_luong"].IsActive = true;
                                                GrdCt.ExecuteCommand(DataPresenterCommands.StartEditMode);
                                            }), System.Windows.Threading.DispatcherPriority.Background);

                                        }
                                    }
                                }
                               
                                
                            // Amounts are rebuilt only when the value actually changed.
                            // Unparseable gia_nt0 or gia0 counts as 0.
                            if (e.Cell.IsDataChanged)
                            {
                                decimal nutien, nugia;
                                nutien = 0; nugia = 0;
                                decimal.TryParse(dtrowview["gia_nt0"].ToString(), out nutien);
                                decimal.TryParse(dtrowview["gia0"].ToString(), out nugia);
                               
                                // In the currency M_ma_nt0, the local amount equals the foreign
                                // one. For example, gia_nt0 12.5 times quantity 4 gives tien_nt0
                                // 50, and tien0 is also 50.
                                if (gbRcpt.cbMa_nt.Text == SmVoucherLib.StartUpTrans.M_ma_nt0)
                                {
                                    // A zero product leaves the existing amounts untouched rather
                                    // than writing 0.
                                    if (nutien * nud != 0)
                                    {
                                        dtrowview["tien_nt0"] = SysFunc.Round(nutien * nud, SmVoucherLib.StartUpTrans.M_ROUND_NT);
                                        dtrowview["tien0"] = dtrowview["tien_nt0"];
                                    }
                                    
                                }
                                else
                                {
                                    // In another currency, the foreign and local amounts come from
                                    // their own prices and use their own rounding. Each is written
                                    // only when its product is non-zero.
                                    if (nutien * nud != 0)
                                    {
                                        dtrowview["tien_nt0"] = SysFunc.Round(nutien * nud, SmVoucherLib.StartUpTrans.M_ROUND_NT);
                                    }
                                    if (nugia * nud != 0)
                                    {
                                        dtrowview["tien0"] = SysFunc.Round(nugia * nud, SmVoucherLib.StartUpTrans.M_ROUND);
                                    }
 
                                }
                                // The discount is recomputed on the new amount before Sum_ALL
                                // totals the voucher.
                                TinhCk(cells);
                                Sum_ALL();
                                IsTienChange.Value = true;
                            }
                        }
                        catch (Exception ex1)
                        {
                            ErrorLog.CatchMessage(ex1);
                        }

                        break;
                    // A new discount rate changes this line's discount and prices, and then the
                    // discount total.
                    case "tl_ck":
                        if (e.Cell.IsDataChanged)
                        {
                            TinhCk(cells);
                            UpdateTotalCk();
                        }
                        break;
                    case "ma_vv_i":
                        if (e.Cell.IsDataChanged)
                        {
                            UpdateTonKho(e.Cell.Record);

                            var fieldcoll = e.Cell.DataPresenter.FieldLayouts[0].Fields;
                            // The td4 code is looked up only when the grid layout has both
                            // columns. A returned "FALSE" leaves ma_td4_i as it was.
                            if (fieldcoll.Any(x => x.Name == "ma_vv_i") && fieldcoll.Any(x => x.Name == "ma_td4_i"))
                            {
                                string matd4 = StartUpTrans.get_matd4(SmVoucherLib.StartUpTrans.Ma_ct, cells["ma_vt"].Value.ToString().Trim(), cells["ma_vv_i"].Value.ToString().Trim());
                                if(!matd4.Equals("FALSE")) cells["ma_td4_i"].Value = matd4;
                                
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Recomputes one detail row's discount, discounted amount and unit prices from tl_ck, the
        /// pre-discount amounts tien_nt0/tien0, the costs cp_nt/cp and the quantity.
        /// </summary>
        void TinhCk(Infragistics.Windows.DataPresenter.CellCollection cells)
        {
            DataRowView dtrowview = cells.Record.DataItem as DataRowView;
            decimal tlck = Data.ToDec(cells["tl_ck"].Value);
            DataRowView drcha = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            decimal nty_gia = Data.ToDec(drcha["ty_gia"]);
            decimal ntien = Data.ToDec(dtrowview["tien_nt0"]);
            decimal tien = Data.ToDec(dtrowview["tien0"]);
            decimal ncp = Data.ToDec(dtrowview["cp_nt"]);
            decimal cp = Data.ToDec(dtrowview["cp"]);
            decimal n = Data.ToDec(cells["so_luong"].Value);
            decimal ngia = Data.ToDec(dtrowview["gia_nt0"]);
            decimal giia = Data.ToDec(dtrowview["gia0"]);
            decimal ck = Data.ToDec(dtrowview["ck"]);
            // For example, tien_nt0 1,000,000 with tl_ck 5 gives ck_nt 50,000.
            decimal nck = SysFunc.Round((ntien * tlck) / 100, SmVoucherLib.StartUpTrans.M_ROUND_NT);
            dtrowview["ck_nt"] = nck;
            dtrowview["tien_sau_ck_nt"] = ntien - nck;
            // A zero quantity skips the per-unit spread, which avoids dividing by zero. With
            // quantity 10, gia_nt0 100,000 and cp_nt 0, gia_sau_ck_nt is 100,000 − 5,000 = 95,000,
            // and gia_nt is 100,000 + (0 − 50,000)/10 = 95,000.
            if (n == 0)
            {
                dtrowview["gia_sau_ck_nt"] = ngia;
                dtrowview["gia_nt"] = ngia;
            }
            else
            {
                dtrowview["gia_sau_ck_nt"] = ngia - SysFunc.Round(nck / n, SmVoucherLib.StartUpTrans.M_ROUND_GIA_NT);
                dtrowview["gia_nt"] = ngia + SysFunc.Round((ncp - nck) / n, SmVoucherLib.StartUpTrans.M_ROUND_GIA_NT);
            }

            // In the currency M_ma_nt0, the local discount and prices are the foreign values
            // re-rounded with the local precisions.
            if (gbRcpt.cbMa_nt.Text == SmVoucherLib.StartUpTrans.M_ma_nt0)
            {
                dtrowview["ck"] = SysFunc.Round(nck, SmVoucherLib.StartUpTrans.M_ROUND);
                dtrowview["tien_sau_ck"] = SysFunc.Round(ntien - nck, SmVoucherLib.StartUpTrans.M_ROUND);
                dtrowview["gia_sau_ck"] = SysFunc.Round(Data.ToDec(dtrowview["gia_sau_ck_nt"]), SmVoucherLib.StartUpTrans.M_ROUND_GIA);
                dtrowview["gia"] = SysFunc.Round(Data.ToDec(dtrowview["gia_nt"]), SmVoucherLib.StartUpTrans.M_ROUND_GIA);
            }
            else
            {
                // In another currency, the discount is converted at ty_gia from the first row of
                // Tables[0]. For example, 50 at a rate of 23,000 gives 1,150,000 before M_ROUND.
                ck = SysFunc.Round(nck * nty_gia, SmVoucherLib.StartUpTrans.M_ROUND);
                // A conversion that rounds to 0 keeps the ck already stored on the row.
                if (ck == 0) ck = Data.ToDec(dtrowview["ck"]);
                dtrowview["ck"] = ck;
                dtrowview["tien_sau_ck"] = tien - ck;
                if (n == 0)
                {
                    dtrowview["gia_sau_ck"] = giia;
                    dtrowview["gia"] = giia;
                }
                else
                {
                    dtrowview["gia_sau_ck"] = giia - SysFunc.Round(ck / n, SmVoucherLib.StartUpTrans.M_ROUND_GIA);
                    dtrowview["gia"] = giia + SysFunc.Round((cp - ck) / n, SmVoucherLib.StartUpTrans.M_ROUND_GIA);
                }
            }
            dtrowview["tien"] = tien + cp - ck;
            // The foreign line total is the pre-discount amount plus the cost cp_nt, minus the new
            // discount nck.
            dtrowview["tien_nt"] = ntien + ncp - nck;
        }
        /// <summary>
        /// Reprices every detail row from the ck_nt and ck already stored, without recomputing the
        /// discounts. It acts only in edit mode with the discount option checked.
        /// </summary>
        void UpdateAllGiaSauck()
        {
            if (!IsInEditMode.Value) return;
            if (!IsCheckedCo_ck.Value) return;
            // Each row uses the same per-unit spread as TinhCk: the discount is subtracted from
            // the price, and cost minus discount is spread over the quantity. A zero quantity
            // keeps the base price.
            foreach (DataRowView dtrowview in SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView)
            {
                DataRowView drcha = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                decimal nty_gia = Data.ToDec(drcha["ty_gia"]);
                decimal ntien = Data.ToDec(dtrowview["tien_nt0"]);
                decimal tien = Data.ToDec(dtrowview["tien0"]);
                decimal ncp = Data.ToDec(dtrowview["cp_nt"]);
                decimal cp = Data.ToDec(dtrowview["cp"]);
                decimal n = Data.ToDec(dtrowview["so_luong"]);
                decimal ngia = Data.ToDec(dtrowview["gia_nt0"]);
                decimal giia = Data.ToDec(dtrowview["gia0"]);
                decimal ck = Data.ToDec(dtrowview["ck"]);
                decimal nck = Data.ToDec(dtrowview["ck_nt"]);
                if (n == 0)
                {
                    dtrowview["gia_sau_ck_nt"] = ngia;
                    dtrowview["gia_nt"] = ngia;
                }
                else
                {
                    dtrowview["gia_sau_ck_nt"] = ngia - SysFunc.Round(nck / n, SmVoucherLib.StartUpTrans.M_ROUND_GIA_NT);
                    dtrowview["gia_nt"] = ngia + SysFunc.Round((ncp - nck) / n, SmVoucherLib.StartUpTrans.M_ROUND_GIA_NT);
                }
                // In the currency M_ma_nt0, the local prices copy the foreign ones with
                // M_ROUND_GIA. In other currencies they come from gia0 and the stored ck.
                if (gbRcpt.cbMa_nt.Text == SmVoucherLib.StartUpTrans.M_ma_nt0)
                {
                    dtrowview["gia_sau_ck"] = SysFunc.Round(Data.ToDec(dtrowview["gia_sau_ck_nt"]), SmVoucherLib.StartUpTrans.M_ROUND_GIA);
                    dtrowview["gia"] = SysFunc.Round(Data.ToDec(dtrowview["gia_nt"]), SmVoucherLib.StartUpTrans.M_ROUND_GIA);
                }
                else
                {
                    if (n == 0)
                    {
                        dtrowview["gia_sau_ck"] = giia;
                        dtrowview["gia"] = giia;
                    }
                    else
                    {
                        dtrowview["gia_sau_ck"] = giia - SysFunc.Round(ck / n, SmVoucherLib.StartUpTrans.M_ROUND_GIA);
                        dtrowview["gia"] = giia + SysFunc.Round((cp - ck) / n, SmVoucherLib.StartUpTrans.M_ROUND_GIA);
                    }
                }
                dtrowview["tien"] = tien + cp - ck;
                dtrowview["tien_nt"] = ntien + ncp - nck;

            }
        }
        /// <summary>
        /// Turns the discounted totals and cost totals on the first row of Tables[0] into tax and
        /// payable totals.
        /// </summary>
        void Tinh1hdthue()
        {
            // Leaves without changes only when the option for several tax invoices is off and the
            // option for editing the tax amount is on.
            if (!IsCheckedNhieu_hdThue.Value&& ChkSuaTienThue.IsChecked.Value)
                return;
            DataRowView drcha = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            decimal t_tien_nt, t_tien, t_cp_nt, t_cp, t_tien_nt_i, t_tien_i, thue_suat;
            decimal thue_nt = 0;
            decimal thue = 0;
            t_tien_nt = Data.ToDec(drcha["t_tien_sau_ck_nt"]);
            t_tien = Data.ToDec(drcha["t_tien_sau_ck"]);

            t_cp_nt = Data.ToDec(drcha["t_cp_nt"]);
            t_cp = Data.ToDec(drcha["t_cp"]);
            // Taxable base = total after discount + cost. For example, 1,000,000 + 0 at thue_suat
            // 10 gives tax 100,000 and payable 1,100,000.
            t_tien_nt_i = SysFunc.Round(t_tien_nt + t_cp_nt, SmVoucherLib.StartUpTrans.M_ROUND_NT);
            t_tien_i = SysFunc.Round(t_tien + t_cp, SmVoucherLib.StartUpTrans.M_ROUND);
            // With exactly one tax row, that row's rate is used, and the row receives the base,
            // tax and payable figures.
            if (GrdCtgt.Records.Count == 1)
            {
                var drVThue = GrdCtgt.Records[0] as DataRecord;
            
                        DataRowView dtrowviewCtgt = drVThue.DataItem as DataRowView;
                        thue_suat = ParseDecimal(drVThue.Cells["thue_suat"].Value, 0);
                        thue_nt = SysFunc.Round((thue_suat * t_tien_nt_i) / 100, SmVoucherLib.StartUpTrans.M_ROUND_NT);
                        thue = SysFunc.Round((thue_suat * t_tien_i) / 100, SmVoucherLib.StartUpTrans.M_ROUND);

                        dtrowviewCtgt["t_tien_nt"] = t_tien_nt_i;
                        dtrowviewCtgt["t_tien"] = t_tien_i;
                        dtrowviewCtgt["t_thue_nt"] = thue_nt;
                        dtrowviewCtgt["t_thue"] = thue;

                        dtrowviewCtgt["t_tt_nt"] = thue_nt + t_tien_nt_i;
                        dtrowviewCtgt["t_tt"] = thue + t_tien_i;
            }
            else
            {
                // With zero tax rows, or more than one, the rate comes from thue_suathd on the
                // first row of Tables[0], and no tax row is written.
                thue_suat = ParseDecimal(drcha["thue_suathd"], 0);
                thue_nt = SysFunc.Round((thue_suat * t_tien_nt_i) / 100, SmVoucherLib.StartUpTrans.M_ROUND_NT);
                thue = SysFunc.Round((thue_suat * t_tien_i) / 100, SmVoucherLib.StartUpTrans.M_ROUND);
            }
            // The totals on the first row of Tables[0] are overwritten in both cases.
            drcha["t_thue"] = thue;
            drcha["t_thue_nt"] = thue_nt;
            drcha["t_tt"] = t_tien_i + thue;
            drcha["t_tt_nt"] = t_tien_nt_i + thue_nt;

        }
    
        /// <summary>
        /// Runs after records are deleted from GrdCt.
        /// </summary>
        private void GrdCt_RecordDelete(object sender, Infragistics.Windows.DataPresenter.Events.RecordsDeletedEventArgs e)
        {
            // When ChkSuanhieu_hdthue is checked, the keystroke Alt+2 is sent instead of moving
            // focus.
            if (ChkSuanhieu_hdthue.IsChecked.Value)
                JalroTra.ControlLib.WinAPISenkey.SenKey(ModifierKeys.Alt, Key.D2);
            else
            {

                // Put off to ApplicationIdle so the first tab is selected and txtMa_Tc gets focus
                // after the grid has finished handling the deletion.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new Action(() =>
                    {
                        TabInfo.SelectedIndex = 0;
                        txtMa_Tc.IsFocus = true;
                    }));
            }
        }
    }
}
