/*
 * Recalculates a detail row after the user finishes editing one of its cells, choosing the
 * formulas by the edited field's name. GrdCt_EditModeEnded reads the edited record's DataRowView
 * and CellCollection, writes the derived prices, amounts, discounts and tax values back into the
 * row, then calls Sum_ALL so the voucher totals match. Editing sua_gia also recomputes the
 * form-level ChkAllSuaGia flag and queues updateAllCheckbox, which sets the grid header's
 * select-all checkbox to match the rows. The IsInternalSetSua_gia and isDetail flags are raised
 * just before those programmatic checkbox changes. Deleting records only moves to the next tab.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using DalnoLio;
using DalnoLio.ControlLib;
using SmVcLib4;
using LorlaNor;
using SmErrorLib;
using SmReport4;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Data;
using System.Data.OleDb;
using System.Windows.Threading;
using Infragistics.Windows.Controls;
using Infragistics.Windows.OutlookBar;
using System.Xml.Serialization;
using SmWeb;
using InvtLib;
using SysLib;
namespace POCTPNB
{
    /// <summary>
    /// Interaction logic for FrmPoctpnb.xaml
    /// </summary>
    public partial class FrmPoctpnb : FormTrans
    {
        /// <summary>
        /// Runs when a cell leaves edit mode. It does nothing unless IsInEditMode is true, an
        /// active cell exists and the record's data item is a DataRowView that is not deleted. Any
        /// exception, including one from a calculator it calls, is logged through
        /// ErrorLog.CatchMessage and not rethrown to the grid.
        /// </summary>
        private void GrdCt_EditModeEnded(Object sender, EditModeEndedEventArgs e)
        {
            try
            {
                DataGridView _grdct = sender as DataGridView;
                if (!IsInEditMode.Value)
                    return;

                if (_grdct.ActiveCell == null)
                    return;
                // Records whose data item is not a DataRowView, such as non-data rows, carry no
                // fields to recalculate and end the handler here.
                DataRowView _rowView = e.Cell.Record.DataItem as DataRowView;
                if (_rowView == null || _rowView.Row.RowState == DataRowState.Deleted) return;
                var _record = e.Cell.Record;
                DataRowView xx = _record.DataItem as DataRowView;
                if (_grdct.ActiveCell != null && xx.Row.RowState != DataRowState.Deleted)
                {

                    // Writes through cs set values on the record's cells, while writes through xx
                    // go straight to the DataRow columns. Both forms are used below.
                    CellCollection cs = e.Cell.Record.Cells;

                    switch (e.Cell.Field.Name)
                    {
                        // An empty item code returns at once. A changed item code goes to
                        // OnMa_vt_Changed. When the item was not changed and IsEditMode is true,
                        // the warehouse cell's lookup is re-run and checked instead.
                        case "ma_vt": //======================================================================================
                            if (e.Editor.Value == null) return;
                            AutoCompleteTextBox _txtMa_vt = ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
                            if (_txtMa_vt.IsDataChanged)
                            {
                                OnMa_vt_Changed(e.Cell, _txtMa_vt);
                            }
                            else if (IsEditMode)
                            {
                                // The warehouse editor is reached through the ma_kho_i cell's
                                // presenter, because the edited editor belongs to ma_vt.
                                var _celV = CellValuePresenter.FromCell(e.Cell.Record.Cells["ma_kho_i"]);
                                var _txtMa_kho = ControlFunction.GetAutoCompleteControl(_celV.Editor as ControlHostEditor);
                                if (_txtMa_kho != null)
                                {
                                    _txtMa_kho.SearchInit();
                                    CheckDmfixDmkho(_txtMa_kho);
                                }
                            }
                            break;
                        case "dvt": //======================================================================================
                            if (e.Editor.Value == null) return;
                            UpdateTonKho(e.Cell.Record);
                            break;
                        // Sets the stock account in two steps. The item's tk_vt is copied first,
                        // and only when the item's sua_tk_vt reads "0". Then a nonblank tk_dl on
                        // the chosen warehouse overwrites it, so the warehouse value wins whenever
                        // both apply.
                        case "ma_kho_i": //======================================================================================
                            if (e.Editor.Value == null) return;
                            var celVt = CellValuePresenter.FromCell(cs["ma_vt"]);
                            var txtMavt = ControlFunction.GetAutoCompleteControl(celVt.Editor as ControlHostEditor);
                            if (txtMavt != null)
                            {
                                txtMavt.SearchInit();
                                if (txtMavt.RowResult != null)
                                {
                                    // The test is on the text form, so a DBNull sua_tk_vt, which
                                    // turns into an empty string, does not match "0" and leaves
                                    // tk_vt unchanged.
                                    if (txtMavt.RowResult["sua_tk_vt"].ToString().Equals("0")) cs["tk_vt"].Value = txtMavt.RowResult["tk_vt"];
                                }
                            }

                            AutoCompleteTextBox _txtKho = ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
                            if (_txtKho != null)
                            {
                                _txtKho.SearchInit();
                                if (_txtKho.RowResult != null)
                                {
                                    // Both the DBNull check and the trimmed-empty check must pass,
                                    // so a blank tk_dl never clears an account already set from
                                    // the item.
                                    if (_txtKho.RowResult["tk_dl"] != DBNull.Value && !string.IsNullOrEmpty(_txtKho.RowResult["tk_dl"].ToString().Trim()))
                                    {
                                        cs["tk_vt"].Value = _txtKho.RowResult["tk_dl"];
                                    }
                                }
                            }
                            // Stock on hand is refreshed after the warehouse change, since the
                            // balance depends on which warehouse the row uses.
                            UpdateTonKho(e.Cell.Record);
                            break;
                        // Has its own try/catch, so a failure in this branch is logged without
                        // leaving the outer handler through an exception.
                        case "so_luong":
                            try
                            {
                                // A cleared quantity is stored as 0 in the cell. The new quantity
                                // itself is read from the NumericTextBox's nValue.
                                if (e.Editor.Value == DBNull.Value) cs["so_luong"].Value = 0;
                                decimal _slnew = 0;
                                _slnew = (e.Editor as NumericTextBox).nValue;
                                // A zero quantity is rejected only when the item lookup already
                                // has a result and its gia_ton marks the NTXT costing method. With
                                // no lookup result the search is initialized and no warning is
                                // shown. The zero stays in the cell either way, and the
                                // recalculation below still runs.
                                if (_slnew == 0)
                                {

                                    var _celVt = CellValuePresenter.FromCell(cs["ma_vt"]);
                                    AutoCompleteTextBox _txtMavt = ControlFunction.GetAutoCompleteControl(_celVt.Editor as ControlHostEditor);
                                    if (_txtMavt.RowResult == null) _txtMavt.SearchInit();
                                    else
                                    {
                                        if (GiaVT.IsNTXT(_txtMavt.RowResult["gia_ton"]))
                                        {
                                            ExMessageBox.Show(580, "Vật tư tính tồn theo phương pháp NTXT không được nhập số lượng = 0!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            // Re-activating the quantity cell and restarting edit
                                            // mode is queued at Background priority, so it runs
                                            // after the current edit-end event has finished.
                                            this.Dispatcher.BeginInvoke(new Action(() =>
                                            {
                                                cs["so_luong"].IsActive = true;
                                                _grdct.ExecuteCommand(DataPresenterCommands.StartEditMode);
                                            }), DispatcherPriority.Background);
                                        }
                                    }
                                }


                                // The row's amounts are recalculated first, then the environmental
                                // tax and import tax, and Sum_ALL runs last so the totals reflect
                                // the finished row.
                                if (e.Cell.IsDataChanged)
                                {
                                    CellChangedCalculator.So_luong_Changed(cs);
                                    CalThueBvmt(_record.DataItem as DataRowView);
                                    CellNkChangedCalculator.Ts_nk_Changed(cs);
                                    Sum_ALL();
                                }
                            }
                            catch (Exception ex1)
                            {
                                ErrorLog.CatchMessage(ex1);
                            }
                            break;
                        // A cleared foreign unit price becomes 0 before Gia_nt0_Changed runs.
                        case "gia_nt0":
                            if (e.Editor.Value == DBNull.Value) cs["gia_nt0"].Value = 0;
                            if (e.Cell.IsDataChanged)
                            {
                                CellChangedCalculator.Gia_nt0_Changed(cs);
                                CellNkChangedCalculator.Ts_nk_Changed(cs);
                                Sum_ALL();
                            }
                            break;
                        // Derives the base-currency amount tien0 from the foreign amount. When the
                        // voucher currency cbMa_nt matches Sys.Option.M_MA_NT0, tien0 is the
                        // rounded tien_nt0. Otherwise tien0 is tien_nt0 × txtTy_gia, so 100 at a
                        // rate of 23000 gives 2,300,000. If that product is zero, tien0 is left as
                        // it was.
                        case "tien_nt0":
                            if (e.Editor.Value == DBNull.Value) cs["tien_nt0"].Value = 0;
                            if (e.Cell.IsDataChanged)
                            {
                                bool isGia_nt0_changed = true;
                                decimal _tien_nt0new;
                                decimal _ty_gia, _gia1, _so_luong;

                                _tien_nt0new = (e.Editor as NumericTextBox).nValue;
                                _gia1 = Sys.Data.ToDec(cs["gia_nt0"].Value);
                                _so_luong = Sys.Data.ToDec(cs["so_luong"].Value);
                                _ty_gia = txtTy_gia.nValue;

                                if (cbMa_nt.Text == Sys.Option.M_MA_NT0)
                                    cs["tien0"].Value = SysFunc.Round(Sys.Data.ToDec(cs["tien_nt0"].Value), StartUpTrans.M_ROUND);
                                else
                                {
                                    if (_tien_nt0new * _ty_gia != 0) cs["tien0"].Value = SysFunc.Round(_tien_nt0new * _ty_gia, StartUpTrans.M_ROUND);
                                }


                                // A missing unit price is back-derived from the amount: tien_nt0
                                // 150 over quantity 3 gives gia_nt0 50, and at a rate of 2 this
                                // makes gia0 100. With a zero quantity, gia_nt0 stays 0.
                                if (_gia1 == 0)
                                {
                                    isGia_nt0_changed = false;
                                    if (_so_luong != 0) _gia1 = SysFunc.Round(_tien_nt0new / _so_luong, StartUpTrans.M_ROUND_GIA_NT);
                                    cs["gia_nt0"].Value = _gia1;
                                    cs["gia0"].Value = (cbMa_nt.Text == StartupBase.M_MA_NT0 ? _gia1 : SysFunc.Round(_gia1 * _ty_gia, StartUpTrans.M_ROUND));

                                }
                                // The flag is false when the price was just derived from the
                                // amount and true when a price was already there.
                                CellChangedCalculator.Gia_nt0_Changed(cs, isGia_nt0_changed);
                                CellNkChangedCalculator.Ts_nk_Changed(cs);
                                Sum_ALL();
                            }
                            break;
                        case "ts_nk":
                            if (e.Cell.IsDataChanged)
                            {
                                CellNkChangedCalculator.Ts_nk_Changed(cs);
                                Sum_ALL();
                            }
                            break;
                        // Recomputes the special tax db on the import value: db = (tien1 + nk) ×
                        // ts_db / 100. For tien1 1000, nk 100 and ts_db 10, db is 110. The unit
                        // costs and tien2 are then rebuilt from the row's columns.
                        case "nk":
                            if (e.Cell.IsDataChanged)
                            {
                                decimal so_luong = Sys.Data.ToDec(xx["so_luong"]);
                                decimal tien_sau_ck = Sys.Data.ToDec(xx["tien_sau_ck"]);
                                decimal gia_gom_pthq = Sys.Data.ToDec(xx["gia_gom_pthq"]);
                                decimal pthq = Sys.Data.ToDec(xx["pthq"]);
                                decimal tien0 = Sys.Data.ToDec(xx["tien0"]);
                                decimal tien1 = Sys.Data.ToDec(xx["tien1"]);
                                decimal nk = Sys.Data.ToDec(xx["nk"]);
                                decimal ts_db = Sys.Data.ToDec(xx["ts_db"]);
                                decimal db = Sys.Data.ToDec(xx["db"]);
                                decimal thue_bvmt = Sys.Data.ToDec(xx["thue_bvmt"]);

                                db = SysFunc.Round((tien1 + nk) * ts_db / 100, StartUpTrans.M_ROUND);
                                cs["db"].Value = db;

                                decimal gia;
                                gia = 0;
                                decimal cp = Sys.Data.ToDec(xx["cp"]);
                                decimal ck_nt = Sys.Data.ToDec(xx["ck_nt"]);
                                decimal ck = Sys.Data.ToDec(xx["ck"]);

                                // A zero quantity would divide by zero, so both unit costs fall
                                // back to gia_gom_pthq. Otherwise gia = (tien_sau_ck + pthq + db +
                                // nk + thue_bvmt + cp) / so_luong. For 1000 + 0 + 110 + 100 + 0 +
                                // 40 over 10 units, gia is 125.
                                if (so_luong == 0)
                                {
                                    xx["gia2"] = xx["gia"] = gia_gom_pthq;
                                }
                                else
                                {
                                    // gia2 adds only the per-unit taxes (nk + db + thue_bvmt) to
                                    // gia_gom_pthq. It leaves out cp, which gia includes.
                                    xx["gia2"] = gia_gom_pthq + SysFunc.Round((nk + db + thue_bvmt) / so_luong, StartUpTrans.M_ROUND_GIA);
                                    xx["gia"] = SysFunc.Round((tien_sau_ck + pthq + db + nk + thue_bvmt + cp) / so_luong, StartUpTrans.M_ROUND_GIA);
                                }

                                // tien2 totals the after-discount amount plus duties and taxes. cp
                                // is part of gia but not of tien2.
                                cs["tien2"].Value = tien_sau_ck + pthq + db + nk + thue_bvmt;
                                Sum_ALL();
                            }
                            break;
                        // The rate change is handed to Ts_db_Changed, then the totals are
                        // refreshed.
                        case "ts_db":

                            if (e.Cell.IsDataChanged)
                            {
                                CellNkChangedCalculator.Ts_db_Changed(cs);
                                Sum_ALL();
                            }
                            break;
                        // Same as the nk branch except that db is not recomputed. The value the
                        // user typed into db is used as it stands for the unit costs and tien2.
                        case "db":
                            if (e.Cell.IsDataChanged)
                            {
                                decimal so_luong = Sys.Data.ToDec(xx["so_luong"]);
                                decimal tien_sau_ck = Sys.Data.ToDec(xx["tien_sau_ck"]);
                                decimal gia0 = Sys.Data.ToDec(xx["gia0"]);
                                decimal gia_gom_pthq = Sys.Data.ToDec(xx["gia_gom_pthq"]);
                                decimal pthq = Sys.Data.ToDec(xx["pthq"]);
                                decimal tien0 = Sys.Data.ToDec(xx["tien0"]);
                                decimal tien1 = Sys.Data.ToDec(xx["tien1"]);
                                decimal nk = Sys.Data.ToDec(xx["nk"]);
                                decimal db = Sys.Data.ToDec(xx["db"]);
                                decimal thue_bvmt = Sys.Data.ToDec(xx["thue_bvmt"]);

                                decimal gia;
                                gia = 0;
                                decimal cp = Sys.Data.ToDec(xx["cp"]);
                                decimal ck_nt = Sys.Data.ToDec(xx["ck_nt"]);
                                decimal ck = Sys.Data.ToDec(xx["ck"]);

                                if (so_luong == 0)
                                {
                                    xx["gia2"] = xx["gia"] = gia_gom_pthq;
                                }
                                else
                                {
                                    xx["gia2"] = gia_gom_pthq + SysFunc.Round((nk + db + thue_bvmt) / so_luong, StartUpTrans.M_ROUND_GIA);
                                    xx["gia"] = SysFunc.Round((tien_sau_ck + pthq + db + nk + thue_bvmt + cp) / so_luong, StartUpTrans.M_ROUND_GIA);
                                }

                                cs["tien2"].Value = tien_sau_ck + pthq + db + nk + thue_bvmt;
                                Sum_ALL();
                            }
                            break;
                        // A cleared base-currency price becomes 0 before Gia0_Changed runs.
                        case "gia0":
                            if (e.Editor.Value == DBNull.Value) cs["gia0"].Value = 0;
                            if (e.Cell.IsDataChanged)
                            {
                                CellChangedCalculator.Gia0_Changed(cs);
                                Sum_ALL();
                            }
                            break;
                        // A direct edit of tien0 rebuilds tien_sau_ck = tien0 − ck and tien2 from
                        // it. The unit costs gia and gia2 are not recomputed here.
                        case "tien0":
                            if (e.Cell.IsDataChanged)
                            {
                                decimal tien0 = Sys.Data.ToDec(cs["tien0"].Value); //tien0
                                decimal nk = Sys.Data.ToDec(cs["nk"].Value);   //nk
                                decimal db = Sys.Data.ToDec(cs["db"].Value);   //db
                                decimal ck = Sys.Data.ToDec(cs["ck"].Value);   //ck
                                decimal pthq = Sys.Data.ToDec(xx["pthq"]);
                                decimal thue_bvmt = Sys.Data.ToDec(xx["thue_bvmt"]);


                                cs["tien_sau_ck"].Value = tien0 - ck;
                                cs["tien2"].Value = tien0 - ck + pthq + db + nk + thue_bvmt;

                                Sum_ALL();
                            }
                            break;
                        // Edits to the import unit price cascade through the amounts. Each result
                        // is written to the cell and to the local variable, so the next step uses
                        // the new value. For gia1 20 and quantity 50, tien1 is 1000. At ts_nk 10,
                        // nk is 100. At ts_db 10, db is (1000 + 100) × 10% = 110.
                        case "gia1":
                            if (e.Editor.Value == DBNull.Value) cs["gia1"].Value = 0;
                            if (e.Cell.IsDataChanged)
                            {
                                decimal so_luong = Sys.Data.ToDec(xx["so_luong"]);
                                decimal gia1 = (e.Editor as NumericTextBox).nValue;
                                decimal gia_gom_pthq = Sys.Data.ToDec(xx["gia_gom_pthq"]);
                                decimal pthq = Sys.Data.ToDec(xx["pthq"]);
                                decimal gia0 = Sys.Data.ToDec(xx["gia0"]);
                                decimal tien0 = Sys.Data.ToDec(xx["tien0"]);
                                decimal tien1 = Sys.Data.ToDec(xx["tien1"]);
                                decimal ts_nk = Sys.Data.ToDec(xx["ts_nk"]);
                                decimal nk = Sys.Data.ToDec(xx["nk"]);
                                decimal ts_db = Sys.Data.ToDec(xx["ts_db"]);
                                decimal db = Sys.Data.ToDec(xx["db"]);
                                decimal thue_bvmt = Sys.Data.ToDec(xx["thue_bvmt"]);
                                decimal ck = Sys.Data.ToDec(xx["ck"]);
                                decimal cp = Sys.Data.ToDec(xx["cp"]);
                                decimal tien_sau_ck = Sys.Data.ToDec(xx["tien_sau_ck"]);

                                cs["tien1"].Value = tien1 = SysFunc.Round(gia1 * so_luong, StartUpTrans.M_ROUND);
                                cs["nk"].Value = nk = SysFunc.Round(tien1 * ts_nk / 100, StartUpTrans.M_ROUND);
                                cs["db"].Value = db = SysFunc.Round((tien1 + nk) * ts_db / 100, StartUpTrans.M_ROUND);

                                if (so_luong == 0)
                                {
                                    xx["gia2"] = xx["gia"] = gia_gom_pthq;
                                }
                                else
                                {
                                    xx["gia2"] = gia_gom_pthq + SysFunc.Round((nk + db + thue_bvmt) / so_luong, StartUpTrans.M_ROUND_GIA);
                                    xx["gia"] = SysFunc.Round((tien_sau_ck + pthq + db + nk + thue_bvmt + cp) / so_luong, StartUpTrans.M_ROUND_GIA);

                                }

                                // Here tien2 starts from tien0 − ck rather than the stored
                                // tien_sau_ck column.
                                cs["tien2"].Value = tien0 - ck + pthq + db + nk + thue_bvmt;

                                Sum_ALL();
                            }
                            break;
                        // An edited import amount recomputes nk and db from it. The unit price
                        // gia1 is back-filled only when it is zero, sua_gia is 1 and the quantity
                        // is nonzero. For example, tien1 1000 over 50 units gives gia1 20.
                        case "tien1":
                            if (e.Cell.IsDataChanged)
                            {
                                decimal so_luong = Sys.Data.ToDec(xx["so_luong"]);
                                decimal tien1 = (e.Editor as NumericTextBox).nValue;
                                decimal tien_sau_ck = Sys.Data.ToDec(xx["tien_sau_ck"]);
                                decimal gia1 = Sys.Data.ToDec(xx["gia1"]);

                                decimal gia_gom_pthq = Sys.Data.ToDec(xx["gia_gom_pthq"]);
                                decimal pthq = Sys.Data.ToDec(xx["pthq"]);
                                decimal ts_nk = Sys.Data.ToDec(xx["ts_nk"]);
                                decimal nk = Sys.Data.ToDec(xx["nk"]);
                                decimal ts_db = Sys.Data.ToDec(xx["ts_db"]);
                                decimal db = Sys.Data.ToDec(xx["db"]);
                                decimal thue_bvmt = Sys.Data.ToDec(xx["thue_bvmt"]);
                                decimal cp = Sys.Data.ToDec(xx["cp"]);
                                decimal sua_gia = Sys.Data.ToDec(xx["sua_gia"]);
                                decimal _ty_gia = txtTy_gia.nValue;

                                if (gia1 == 0 && sua_gia == 1 && so_luong != 0) cs["gia1"].Value = gia1 = SysFunc.Round(tien1 / so_luong, StartUpTrans.M_ROUND_GIA);
                                cs["nk"].Value = nk = SysFunc.Round(tien1 * ts_nk / 100, StartUpTrans.M_ROUND);
                                cs["db"].Value = db = SysFunc.Round((tien1 + nk) * ts_db / 100, StartUpTrans.M_ROUND);

                                if (so_luong == 0)
                                {
                                    xx["gia2"] = xx["gia"] = gia_gom_pthq;
                                }
                                else
                                {
                                    xx["gia2"] = gia_gom_pthq + SysFunc.Round((nk + db + thue_bvmt) / so_luong, StartUpTrans.M_ROUND_GIA);
                                    xx["gia"] = SysFunc.Round((tien_sau_ck + pthq + db + nk + thue_bvmt + cp) / so_luong, StartUpTrans.M_ROUND_GIA);

                                }

                                cs["tien2"].Value = tien_sau_ck + pthq + db + nk + thue_bvmt;

                                Sum_ALL();
                            }
                            break;
                        case "loai_hd":
                            break;
                        // Changing ma_vv_i refreshes stock, then asks get_matd4 for a ma_td4_i
                        // based on the voucher code, item and ma_vv_i. The text "FALSE" means
                        // there is no value, and the current ma_td4_i is kept.
                        case "ma_vv_i":
                            if (e.Cell.IsDataChanged)
                            {
                                UpdateTonKho(e.Cell.Record);

                                var _ma_td4 = StartUpTrans.get_matd4(StartupBase.Ma_ct, cs["ma_vt"].Value.ToString().Trim(), cs["ma_vv_i"].Value.ToString().Trim());
                                if (!_ma_td4.Equals("FALSE"))
                                    cs["ma_td4_i"].Value = _ma_td4;


                            }
                            break;

                        // After OnSua_Gia handles the row, ChkAllSuaGia is set to whether every
                        // row in the detail table's default view has sua_gia equal to 1. An empty
                        // view counts as all set. IsInternalSetSua_gia is true only while that
                        // assignment runs.
                        case "sua_gia":
                            
                            if (e.Cell.IsDataChanged)
                            {
                                OnSua_Gia(xx);
                                IsInternalSetSua_gia = true;
                                ChkAllSuaGia.Value =StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>().All(x => (Sys.Data.ToInt(x["sua_gia"]) == 1)) ;
                                IsInternalSetSua_gia = false;
                                // The header checkbox sync is queued at Background priority, so it
                                // runs after this event returns.
                                base.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { updateAllCheckbox(sender); }));
                                Sum_ALL();
                            }

                            
                            break;
                        // A change in the discount rate is recalculated through Tien_nt0_Changed,
                        // not through a discount-specific calculator.
                        case "tl_ck": //======================================================================================
                            if (e.Cell.IsDataChanged)
                            {
                                CellChangedCalculator.Tien_nt0_Changed(cs);
                                Sum_ALL();
                            }
                            break;
                        // The exchange rate here comes from the first row of the master table's
                        // default view, not from txtTy_gia. tien_sau_ck_nt is always tien_nt0 −
                        // ck_nt.
                        case "ck_nt":
                            if (!e.Cell.IsDataChanged) return;

                            DataRowView masterRow = StartUpTrans.DsTrans.Tables[0].DefaultView[0];

                            decimal _ty_gia_ct = Sys.Data.ToDec(masterRow["ty_gia"]);
                            decimal _tien_sau_ck_nt, _tien_nt0 = Sys.Data.ToDec(cs["tien_nt0"].Value), _tien0 = Sys.Data.ToDec(cs["tien0"].Value);
                            decimal _ck_nt = (e.Editor as NumericTextBox).nValue;
                            _tien_sau_ck_nt = _tien_nt0 - _ck_nt;
                            cs["tien_sau_ck_nt"].Value = _tien_sau_ck_nt;
                            // In the base currency, the foreign discount and amount are copied
                            // over rounded, so ck = ck_nt and tien_sau_ck = tien_nt0 − ck_nt.
                            if (cbMa_nt.Text == StartupBase.M_MA_NT0)
                            {
                                cs["ck"].Value = SysFunc.Round(_ck_nt, StartUpTrans.M_ROUND);
                                cs["tien_sau_ck"].Value = SysFunc.Round(_tien_nt0 - _ck_nt, StartUpTrans.M_ROUND);
                            }
                            else
                            {
                                decimal _ck = Sys.Data.ToDec(cs["ck"].Value);
                                // In a foreign currency, an existing ck is kept only when
                                // ChkSuaTien is checked and ck is nonzero. Otherwise ck = ck_nt ×
                                // rate, so 5 at 23000 gives 115000, and tien_sau_ck = tien0 − ck.
                                if (!ChkSuaTien.IsChecked.Value || _ck == 0) _ck = SysFunc.Round(_ck_nt * _ty_gia_ct, StartUpTrans.M_ROUND);
                                cs["ck"].Value = _ck;
                                cs["tien_sau_ck"].Value = _tien0 - _ck;
                            }
                            CellChangedCalculator.Ck_Changed(cs);
                            Sum_ALL();
                            break;
                        // A discount typed in the base currency sets tien_sau_ck = tien0 − ck
                        // using the editor's value. Foreign-currency columns are left as they are
                        // before Ck_Changed and the totals run.
                        case "ck": //======================================================================================
                            if (!e.Cell.IsDataChanged) return;
                            decimal _tien_sau_ck_, _tien0a, _cka;
                            _tien0a = Sys.Data.ToDec(cs["tien0"].Value);
                            _cka = (e.Editor as NumericTextBox).nValue;
                            _tien_sau_ck_ = _tien0a - _cka;
                            cs["tien_sau_ck"].Value = _tien_sau_ck_;
                            CellChangedCalculator.Ck_Changed(cs);
                            Sum_ALL();
                            break;
                        // A change to the environmental tax reuses the unit-cost and tien2
                        // formulas of the nk branch. The zero-quantity fallback to gia_gom_pthq
                        // applies here too.
                        case "thue_bvmt":
                            if (e.Cell.IsDataChanged)
                            {
                                decimal so_luong = Sys.Data.ToDec(xx["so_luong"]);
                                decimal tien_sau_ck = Sys.Data.ToDec(xx["tien_sau_ck"]);
                                decimal gia_gom_pthq = Sys.Data.ToDec(xx["gia_gom_pthq"]);
                                decimal pthq = Sys.Data.ToDec(xx["pthq"]);
                                decimal nk = Sys.Data.ToDec(xx["nk"]);
                                decimal db = Sys.Data.ToDec(xx["db"]);
                                decimal thue_bvmt = Sys.Data.ToDec(xx["thue_bvmt"]);
                                decimal cp = Sys.Data.ToDec(xx["cp"]);

                                if (so_luong == 0)
                                {
                                    xx["gia2"] = xx["gia"] = gia_gom_pthq;
                                }
                                else
                                {
                                    xx["gia2"] = gia_gom_pthq + SysFunc.Round((nk + db + thue_bvmt) / so_luong, StartUpTrans.M_ROUND_GIA);
                                    xx["gia"] = SysFunc.Round((tien_sau_ck + pthq + db + nk + thue_bvmt + cp) / so_luong, StartUpTrans.M_ROUND_GIA);
                                }
                                cs["tien2"].Value = tien_sau_ck + pthq + db + nk + thue_bvmt;

                                Sum_ALL();

                            }

                                break;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Sets the sua_gia header checkbox in the GrdCtNK grid so that it is checked exactly when
        /// every top-level data record has sua_gia equal to 1. With no data records, All is true
        /// and the box becomes checked. isDetail is raised only when the checkbox actually changes,
        /// and this method does not reset it.
        /// </summary>
        public void updateAllCheckbox(object sender)
        {
            DataGridView grid = sender as DataGridView;
            // Any other grid, or a header whose presenters or checkbox cannot be found, ends the
            // method without changes.
            if (grid == null || grid.Name != "GrdCtNK") return;
            var labelPresenters = FindVisualChildren<LabelPresenter>(grid);
            if (labelPresenters == null) return;

            var lbl = labelPresenters.FirstOrDefault(x => x.Field.Name == "sua_gia");
            if (lbl == null) return;

            // Tìm XamCheckEditor bên trong nó
            var chk = FindChild<XamCheckEditor>(lbl, "sua_gia_ChkSelectAll");
            if (chk == null) return;
            // Filtering on RecordType.DataRecord keeps the cast to DataRecord below from yielding
            // null for records of other types.
            if (grid.Records.Cast<Record>().Where(x=>x.RecordType==RecordType.DataRecord).All(x =>
            {
                var row = x as DataRecord;
                if (Sys.Data.ToDec(row.Cells["sua_gia"].Value) == 1)
                    return true;
                else
                    return false;
                
            }))
            {
                // The checkbox is assigned only when its state differs, so an unchanged state
                // leaves isDetail alone and triggers no change.
                if (chk.IsChecked != true)
                {
                    isDetail = true;
                    chk.IsChecked = true;
                }
            }
            else
            {
                if (chk.IsChecked != false)
                {
                    isDetail = true;
                    chk.IsChecked = false;
                }
            }
        }
        /// <summary>
        /// After records are deleted, focus moves to the next tab. The deleted records in the event
        /// arguments are not read.
        /// </summary>
        private void GrdCt_RecordDelete(object sender, Infragistics.Windows.DataPresenter.Events.RecordsDeletedEventArgs e)
        {
            MoveNextTab();
        }
    }

}
