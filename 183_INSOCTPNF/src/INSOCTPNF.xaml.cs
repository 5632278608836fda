/*
 * Recalculates the dependent cells of one detail row in the GrdCt grid after the user leaves a
 * cell, choosing the work by the edited column's name. Most money columns come in pairs: a
 * foreign-currency value ending in _nt and a converted value, linked by the rate in txtTy_gia and
 * rounded with the StartUpTrans rounding settings. When cbMa_nt shows the base currency M_MA_NT0,
 * the converted value is copied from the foreign one. Most branches end with UpdateTienThue on the
 * row and then Sum_ALL, so the row's tax is refreshed before totals are rebuilt. Lookup columns
 * read the row's autocomplete editors, and stock refreshes through UpdateTonKho are queued on the
 * dispatcher. Any exception is passed to ErrorLog.CatchMessage instead of escaping the grid event.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using DalnoLio;
using SmErrorLib;
using LorlaNor;
using SmReport4;
using SmVcLib4;
using DalnoLio.ControlLib;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Win32;
using Microsoft.VisualBasic;
using SmDefine;
using System.Windows.Threading;
using System.ComponentModel;
using Infragistics.Windows.Themes;
using System.Linq;
using Infragistics.Windows.DataPresenter.Internal;
using System.Windows.Media.Media3D;
using Infragistics.Windows.Data;
using System.Windows.Controls;

namespace INSOCTPNF
{
    public partial class FrmINSOCTPNF : FormTrans
    {
        #region GrdCt_EditModeEnded
        /// <summary>
        /// Runs when a GrdCt cell leaves edit mode. It only writes to cells of the edited record,
        /// to its DataRowView, or to other form state through the helper methods it calls.
        /// </summary>
        private void GrdCt_EditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            try
            {
                // Exits at once when the form is not editing. Recalculation then happens only
                // while a voucher is being changed, not while one is being viewed.
                if (!IsInEditMode.Value) return;

                // First row of the master table's default view. The thue_nt branch reads the
                // voucher currency from it, and the gia_nt2 branch rereads the same row for its
                // sua_tien flag.
                var oV = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                var record = e.Cell.Record;
                // Null when the record is not bound to a DataRowView, such as a header or summary
                // record. The outer catch then logs the NullReferenceException from the row-state
                // check below.
                var data = record.DataItem as DataRowView;

                // Skips rows already marked Deleted, because reading or writing their values would
                // throw. It also skips the case where the grid has no active cell.
                if (IsEditMode && GrdCt.ActiveCell != null && data.Row.RowState != DataRowState.Deleted)
                {
                    string fieldName = e.Cell.Field.Name;
                    // Each case below handles one column. A return inside a case leaves the
                    // handler without running the totals that the other cases run.
                    switch (fieldName)
                    {
                        case "ma_vt":
                            // An empty item code gives nothing to look up, so the handler stops.
                            if (e.Editor.Value == null)
                                return;

                            // Gets the autocomplete control hosted in the item-code editor. Its
                            // IsDataChanged flag tells a newly picked item apart from the user
                            // simply tabbing through the cell.
                            var cell = DalnoLio.ControlLib.ControlFunction.GetAutoCompleteControl((object)e.Editor as ControlHostEditor);
                            // A new item goes to OnMa_vt_Changed, which receives both the grid
                            // cell and the lookup control.
                            if (cell.IsDataChanged)
                            {
                                OnMa_vt_Changed(e.Cell, cell);
                            }
                            else
                            {
                                if (IsEditMode)
                                {
                                    // The item is unchanged, so only the warehouse lookup in the
                                    // same row is re-run and checked through CheckDmfixDmkho. The
                                    // null check allows for a warehouse cell whose editor is not
                                    // an autocomplete host.
                                    var cellco = DalnoLio.ControlLib.ControlFunction.GetAutoCompleteControl(((ValuePresenter)(CellValuePresenter.FromCell(e.Cell.Record.Cells["ma_kho_i"]))).Editor as ControlHostEditor);
                                    if (cellco != null)
                                    {
                                        cellco.SearchInit();
                                        CheckDmfixDmkho(cellco);
                                    }
                                }
                            }
                            break;

                        case "tien2":
                            // A blank amount becomes 0 so that the tax and total routines read a
                            // number.
                            if (e.Editor.Value == DBNull.Value) e.Cell.Record.Cells["tien2"].Value = 0;

                            UpdateTienThue(e.Cell.Record);
                            Sum_ALL();
                            break;

                        case "tl_ck":
                            if (e.Editor.Value == DBNull.Value) e.Cell.Record.Cells["tl_ck"].Value = 0;
                            // Starts with the rate already stored in the cell. The tk_ck decision
                            // after this block still has a value when the edit did not change
                            // anything.
                            decimal.TryParse(Convert.ToString(e.Cell.Record.Cells["tl_ck"].Value), out decimal tl_ck);
                            // Discount amounts are recomputed only for a real change. Otherwise a
                            // manually typed ck_nt or ck would be overwritten each time the user
                            // passes through the rate cell.
                            if (e.Cell.IsDataChanged)
                            {
                                tl_ck = ((object)e.Editor as NumericTextBox).nValue;
                                decimal.TryParse(e.Cell.Record.Cells["ck_nt"].Value.ToString(), out decimal oldck_nt);
                                decimal.TryParse(e.Cell.Record.Cells["tien_nt2"].Value.ToString(), out decimal tien_nt);
                                decimal.TryParse(e.Cell.Record.Cells["ck"].Value.ToString(), out decimal oldck);
                                decimal.TryParse(e.Cell.Record.Cells["tien2"].Value.ToString(), out decimal tien2);
                                // Discount is the percentage of each amount, rounded separately.
                                // Example: tien_nt2 1,000 and tl_ck 5 give ck_nt 50. tien2
                                // 23,000,000 at the same rate gives ck 1,150,000.
                                e.Cell.Record.Cells["ck_nt"].Value = SysFunc.Round(tien_nt * tl_ck / 100, StartUpTrans.M_ROUND_NT);
                                e.Cell.Record.Cells["ck"].Value = SysFunc.Round(tien2 * tl_ck / 100, StartUpTrans.M_ROUND);
                                // For a base-currency voucher, both sides must hold the same
                                // figure, so ck takes the foreign-side result.
                                if (cbMa_nt.Text == StartupBase.M_MA_NT0)
                                {
                                    e.Cell.Record.Cells["ck"].Value = e.Cell.Record.Cells["ck_nt"].Value;
                                }
                                // A zero rate clears the discount account.
                                if (tl_ck == decimal.Zero) e.Cell.Record.Cells["tk_ck"].Value = "";
                            }
                            // When the cell value did not change, tl_ck holds the rate already in
                            // the cell. tk_ck comes from the row's tk_ck_dmvt only for a nonzero
                            // rate with IsCheckedCo_ck set.
                            if (tl_ck != decimal.Zero && IsCheckedCo_ck.Value)
                                e.Cell.Record.Cells["tk_ck"].Value = (e.Cell.Record.DataItem as DataRowView)["tk_ck_dmvt"];
                            else
                                e.Cell.Record.Cells["tk_ck"].Value = "";

                            UpdateTienThue(e.Cell.Record);
                            Sum_ALL();
                            break;

                        case "ck_nt":
                            if (e.Editor.Value == DBNull.Value) e.Cell.Record.Cells["ck_nt"].Value = 0;
                            // Stays 0 when the edit did not change the value. In that case only
                            // the tax and totals are refreshed.
                            var ck_nt = 0m;
                            if (e.Cell.IsDataChanged)
                            {
                                ck_nt = ((object)e.Editor as NumericTextBox).nValue;
                                decimal.TryParse(e.Cell.Record.Cells["ck"].Value.ToString(), out decimal oldck);
                                var tygia = txtTy_gia.nValue;
                                // Converts the foreign discount at the voucher rate. Example:
                                // ck_nt 50 at rate 23,000 gives ck 1,150,000. A zero product
                                // leaves ck as it was instead of clearing it.
                                if (ck_nt * tygia != decimal.Zero) e.Cell.Record.Cells["ck"].Value = SysFunc.Round(ck_nt * tygia, StartUpTrans.M_ROUND);
                                // The base-currency copy runs after the conversion, so it wins
                                // whatever the rate field holds.
                                if (cbMa_nt.Text == StartupBase.M_MA_NT0) e.Cell.Record.Cells["ck"].Value = e.Cell.Record.Cells["ck_nt"].Value;
                            }
                            UpdateTienThue(e.Cell.Record);
                            Sum_ALL();
                            break;

                        case "so_luong":
                            // A blank quantity becomes 0 before any check or calculation reads it.
                            if (e.Editor.Value == DBNull.Value) e.Cell.Record.Cells["so_luong"].Value = 0;

                            try
                            {
                                // Reads the new quantity from the numeric editor, not from the
                                // cell, so the check below sees exactly what was typed.
                                var soluong = ((object)e.Editor as NumericTextBox).nValue;
                                //Kiểm tra phương pháp NTXT thì không được phép nhập số lượng = 0
                                if (ParseInt(e.Cell.Record.Cells["gia_ton"].Value, 0) == 3)
                                    if (soluong == decimal.Zero)
                                    {
                                        // Warns about a zero quantity for an item whose gia_ton is
                                        // 3. The numeric id is passed to ExMessageBox together
                                        // with the text.
                                        ExMessageBox.Show(1530, "Vật tư tính tồn kho theo phương pháp NTXT không được nhập số lượng = 0!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        // Refocusing is queued at Background priority, so it runs
                                        // after the grid has finished leaving edit mode. Setting
                                        // ActiveCell directly inside this event could be undone by
                                        // the grid.
                                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(
                                        () =>
                                        {
                                            this.GrdCt.ActiveCell = e.Cell.Record.Cells["so_luong"];
                                        }));
                                        // Leaves without recalculating, so the row keeps its old
                                        // amounts until a valid quantity is entered.
                                        return;

                                    }
                                // The _nt2 and 2 columns are read from the grid cells. gia_nt, gia
                                // and tien_nt come straight from the underlying DataRowView, so
                                // both sets of amounts follow the new quantity.
                                if (e.Cell.IsDataChanged)
                                {
                                    decimal.TryParse(data["gia_nt"].ToString(), out decimal oldgia_nt);
                                    decimal.TryParse(e.Cell.Record.Cells["gia_nt2"].Value.ToString(), out decimal gia_nt);
                                    decimal.TryParse(data["gia"].ToString(), out decimal oldgia);
                                    decimal.TryParse(e.Cell.Record.Cells["gia2"].Value.ToString(), out decimal gia);

                                    decimal.TryParse(data["tien_nt"].ToString(), out decimal oldtien_nt);

                                    decimal.TryParse(e.Cell.Record.Cells["tien_nt2"].Value.ToString(), out decimal tien_nt2);
                                    decimal.TryParse(e.Cell.Record.Cells["tien2"].Value.ToString(), out decimal tien2);

                                    var tygia = txtTy_gia.nValue;

                                    // A zero quantity zeroes both prices. The amount products
                                    // below are then zero too, so existing amounts are left
                                    // untouched rather than cleared.
                                    if (soluong == decimal.Zero)
                                    {
                                        e.Cell.Record.Cells["gia_nt2"].Value = 0;
                                        e.Cell.Record.Cells["gia2"].Value = 0;
                                    }
                                    // Amount is quantity times price, rounded per currency.
                                    // Example: 3 units at gia_nt2 12.5 give tien_nt2 37.5, before
                                    // rounding to M_ROUND_NT decimals.
                                    if (soluong * gia_nt != decimal.Zero)
                                    {
                                        e.Cell.Record.Cells["tien_nt2"].Value = SysFunc.Round(soluong * gia_nt, StartUpTrans.M_ROUND_NT);
                                    }
                                    if (soluong * gia != decimal.Zero)
                                    {
                                        e.Cell.Record.Cells["tien2"].Value = SysFunc.Round(soluong * gia, StartUpTrans.M_ROUND);
                                    }
                                    // The same product rule is applied to the DataRowView's own
                                    // gia_nt and tien_nt columns, which are not grid cells here.
                                    if (soluong * oldgia_nt != decimal.Zero)
                                    {
                                        oldtien_nt = SysFunc.Round(soluong * oldgia_nt, StartUpTrans.M_ROUND_NT);
                                        data["tien_nt"] = oldtien_nt;
                                    }
                                    // Like tien_nt, tien is rewritten only when the product is
                                    // nonzero.
                                    if (soluong * oldgia != decimal.Zero)
                                    {
                                        data["tien"] = SysFunc.Round(soluong * oldgia, StartUpTrans.M_ROUND);
                                    }
                                    // For a base-currency voucher, the converted amounts are
                                    // copied from the foreign ones in both the grid cells and the
                                    // row data. Any separately rounded value is replaced.
                                    if (cbMa_nt.Text == StartupBase.M_MA_NT0)
                                    {
                                        e.Cell.Record.Cells["tien2"].Value = e.Cell.Record.Cells["tien_nt2"].Value;
                                        data["tien"] = data["tien_nt"];
                                    }
                                }
                                // Runs only when the quantity check passed. If an exception occurs
                                // before this point, the inner catch logs it and tax and totals
                                // are not refreshed.
                                UpdateTienThue(e.Cell.Record);
                                Sum_ALL();
                            }
                            catch (Exception exce)
                            {
                                // Catches errors in the quantity branch so they are logged here.
                                // The outer handler's catch is not reached for them.
                                ErrorLog.CatchMessage(exce);
                            }
                            break;

                        case "gia_nt2":
                            if (e.Editor.Value == DBNull.Value) e.Cell.Record.Cells["gia_nt2"].Value = 0;
                            // Every derived value below depends on the new foreign price, so
                            // nothing is recomputed unless it really changed.
                            if (e.Cell.IsDataChanged)
                            {
                                var gia_nt2 = ((object)e.Editor as NumericTextBox).nValue;
                                decimal.TryParse(e.Cell.Record.Cells["so_luong"].Value.ToString(), out decimal soluong);
                                decimal.TryParse(e.Cell.Record.Cells["gia2"].Value.ToString(), out decimal gia);

                                decimal.TryParse(e.Cell.Record.Cells["tien_nt2"].Value.ToString(), out decimal tien_nt2);
                                decimal.TryParse(e.Cell.Record.Cells["tien2"].Value.ToString(), out decimal tien2);

                                var tygia = txtTy_gia.nValue;

                                // The foreign amount is rebuilt from quantity and price only when
                                // the master row's sua_tien flag is not "1". With the flag set, a
                                // manually entered tien_nt2 is kept.
                                if (soluong * gia_nt2 != decimal.Zero)
                                {

                                    if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString().Trim() != "1")
                                    {
                                        tien_nt2 = SysFunc.Round(soluong * gia_nt2, StartUpTrans.M_ROUND_NT);

                                        e.Cell.Record.Cells["tien_nt2"].Value = tien_nt2;
                                    }
                                }
                                // The converted price is the foreign price times the rate.
                                // Example: gia_nt2 10 at rate 25 gives gia2 250, rounded to
                                // M_ROUND_GIA.
                                if (tygia * gia_nt2 != decimal.Zero)
                                {
                                    gia = SysFunc.Round(tygia * gia_nt2, StartUpTrans.M_ROUND_GIA);
                                    e.Cell.Record.Cells["gia2"].Value = gia;
                                }
                                // tien2 is built from the converted price, not from tien_nt2 times
                                // the rate. Example: 2 units at gia2 250 give tien2 500.
                                if (soluong * gia != decimal.Zero)
                                {
                                    tien2 = SysFunc.Round(soluong * gia, StartUpTrans.M_ROUND);
                                    e.Cell.Record.Cells["tien2"].Value = tien2;
                                }
                                // In base currency, gia2 and tien2 are overwritten by the foreign
                                // figures. tien_nt2 here is either the recomputed amount or the
                                // cell's existing value when sua_tien is "1".
                                if (cbMa_nt.Text == StartupBase.M_MA_NT0)
                                {
                                    e.Cell.Record.Cells["gia2"].Value = SysFunc.Round(gia_nt2, StartUpTrans.M_ROUND_GIA);
                                    e.Cell.Record.Cells["tien2"].Value = SysFunc.Round(tien_nt2, StartUpTrans.M_ROUND);
                                }
                            }
                            UpdateTienThue(e.Cell.Record);
                            Sum_ALL();
                            break;

                        case "gia2":
                            if (e.Editor.Value == DBNull.Value) e.Cell.Record.Cells["gia2"].Value = 0;
                            if (e.Cell.IsDataChanged)
                            {
                                var gia2 = ((object)e.Editor as NumericTextBox).nValue;
                                decimal.TryParse(e.Cell.Record.Cells["so_luong"].Value.ToString(), out decimal soluong);
                                decimal.TryParse(e.Cell.Record.Cells["tien2"].Value.ToString(), out decimal tien2);
                                // A new converted price changes only tien2. The foreign price and
                                // amount are left as they are. Example: 4 units at 1,500 give
                                // tien2 6,000.
                                if (soluong * gia2 != decimal.Zero)
                                {
                                    e.Cell.Record.Cells["tien2"].Value = SysFunc.Round(soluong * gia2, StartUpTrans.M_ROUND);
                                }
                            }
                            UpdateTienThue(e.Cell.Record);
                            Sum_ALL();
                            break;

                        case "tien_nt2":
                            if (e.Editor.Value == DBNull.Value) e.Cell.Record.Cells["tien_nt2"].Value = 0;
                            if (e.Cell.IsDataChanged)
                            {
                                var tien_nt2 = ((object)e.Editor as NumericTextBox).nValue;
                                decimal.TryParse(e.Cell.Record.Cells["tien2"].Value.ToString(), out decimal tien2);
                                decimal.TryParse(e.Cell.Record.Cells["so_luong"].Value.ToString(), out decimal so_luong);
                                decimal.TryParse(e.Cell.Record.Cells["gia_nt2"].Value.ToString(), out decimal gia_nt2);
                                var rate = txtTy_gia.nValue;
                                // A price is derived from the amount only when no foreign price
                                // exists yet. An existing gia_nt2 is kept, and only tien2 follows
                                // the new amount.
                                if (gia_nt2 == decimal.Zero)
                                {
                                    // Division by quantity is guarded. With so_luong 0, gia_nt2 is
                                    // written back as 0. Example: tien_nt2 100 over 4 units gives
                                    // gia_nt2 25.
                                    if (so_luong != decimal.Zero)
                                        gia_nt2 = SysFunc.Round(tien_nt2 / so_luong, StartUpTrans.M_ROUND_GIA);
                                    e.Cell.Record.Cells["gia_nt2"].Value = gia_nt2;
                                    // The converted price uses the M_ROUND setting, as the code
                                    // shows. Base currency takes the foreign price without
                                    // applying the rate.
                                    e.Cell.Record.Cells["gia2"].Value = cbMa_nt.Text != StartupBase.M_MA_NT0 ? SysFunc.Round(gia_nt2 * rate, StartUpTrans.M_ROUND) : SysFunc.Round(gia_nt2, StartUpTrans.M_ROUND);
                                }
                                // Example: tien_nt2 100 at rate 25 gives tien2 2,500. A zero
                                // product leaves tien2 unchanged.
                                if (tien_nt2 * rate != decimal.Zero) e.Cell.Record.Cells["tien2"].Value = SysFunc.Round(tien_nt2 * rate, StartUpTrans.M_ROUND);

                                // Base currency again overrides the rate result with the foreign
                                // amount.
                                if (cbMa_nt.Text == StartupBase.M_MA_NT0) e.Cell.Record.Cells["tien2"].Value = SysFunc.Round(tien_nt2, StartUpTrans.M_ROUND);

                            }
                            UpdateTienThue(e.Cell.Record);
                            Sum_ALL();
                            break;

                        case "ma_kho_i":
                            // An empty warehouse code stops the handler before any lookup runs.
                            if (e.Editor.Value == null)
                                return;

                            // Re-runs the item lookup of the same row. The account defaults come
                            // from the selected item's record.
                            var ctrl = DalnoLio.ControlLib.ControlFunction.GetAutoCompleteControl(((ValuePresenter)(CellValuePresenter.FromCell(e.Cell.Record.Cells["ma_vt"]))).Editor as ControlHostEditor);
                            if (ctrl != null)
                            {
                                ctrl.SearchInit();
                                if (ctrl.RowResult != null)
                                {
                                    // The item's tk_vt is copied only when that item's sua_tk_vt
                                    // flag is "0".
                                    if (ctrl.RowResult["sua_tk_vt"].ToString().Equals("0"))
                                        e.Cell.Record.Cells["tk_vt"].Value = ctrl.RowResult["tk_vt"];
                                    // dia_chi is optional in the item lookup's result table, so
                                    // the column is checked before it is read.
                                    if (ctrl.RowResult.Table.Columns.Contains("dia_chi"))
                                        e.Cell.Record.Cells["dia_chi_kho"].Value = ctrl.RowResult["dia_chi"];
                                }
                            }
                            // The warehouse lookup runs second, on purpose: a nonblank tk_dl on
                            // the warehouse replaces whatever tk_vt the item step set.
                            var ctrl1 = DalnoLio.ControlLib.ControlFunction.GetAutoCompleteControl((object)e.Editor as ControlHostEditor);
                            if (ctrl1 != null)
                            {
                                ctrl1.SearchInit();
                                if (ctrl1.RowResult != null)
                                {
                                    if (ctrl1.RowResult["tk_dl"] != DBNull.Value && !string.IsNullOrEmpty(ctrl1.RowResult["tk_dl"].ToString().Trim()))
                                    {
                                        e.Cell.Record.Cells["tk_vt"].Value = ctrl1.RowResult["tk_dl"];
                                    }
                                }
                            }
                            // The stock refresh is queued at Background priority, so it runs after
                            // this handler returns and reads the row's final values.
                            Dispatcher.BeginInvoke(new Action(() => { UpdateTonKho(e.Cell.Record); }), DispatcherPriority.Background);


                            break;

                        case "dvt":
                            if (e.Editor.Value == null)
                                return;

                            // A unit change can change the stock figure, so the same deferred
                            // refresh is queued.
                            Dispatcher.BeginInvoke(new Action(() => { UpdateTonKho(e.Cell.Record); }), DispatcherPriority.Background);
                            break;

                        case "tk_km_i":
                            decimal.TryParse(e.Cell.Record.Cells["km_ck"].Value.ToString(), out decimal km_ck);
                            // When km_ck is 1, tk_gv follows the account entered in tk_km_i.
                            if (km_ck == 1)
                            {
                                e.Cell.Record.Cells["tk_gv"].Value = e.Cell.Record.Cells["tk_km_i"].Value;
                            }
                            UpdateTienThue(e.Cell.Record);
                            Sum_ALL();
                            break;

                        case "thue_nt":
                            // Uses the voucher currency stored in the master row, not cbMa_nt. In
                            // base currency, thue is copied from thue_nt.
                            if (oV["ma_nt"].ToString().Trim().Equals(StartupBase.M_MA_NT0.Trim())) e.Cell.Record.Cells["thue"].Value = e.Cell.Record.Cells["thue_nt"].Value;

                            UpdateTienThue(e.Cell.Record);
                            Sum_ALL();
                            break;

                        case "ck":
                            if (e.Editor.Value == DBNull.Value) e.Cell.Record.Cells["ck"].Value = 0;
                            UpdateTienThue(e.Cell.Record);
                            Sum_ALL();
                            break;

                        case "ma_thue_i":
                            if (e.Editor.Value == null)
                                return;
                            var ctrl2 = DalnoLio.ControlLib.ControlFunction.GetAutoCompleteControl((object)e.Editor as ControlHostEditor);
                            var ref_recs = e.Cell.Record.Cells;

                            // Stops when the tax code was not actually changed, so a manually
                            // edited tax account or rate is kept on a plain tab-through.
                            var row = ctrl2.RowResult; if (!ctrl2.IsDataChanged) return;
                            // A changed code with no matching lookup row leaves the tax cells and
                            // totals as they were.
                            if (row != null)
                            {
                                ref_recs["tk_thue_i"].Value = row["tk_thue_co"].ToString().Trim();
                                ref_recs["thue_suati"].Value = row["thue_suat"];
                                ref_recs["loai_tk_thue"].Value = row["loai_tk_co"];
                                UpdateTienThue(e.Cell.Record);
                                Sum_ALL();
                            }
                            break;

                        case "ma_vv_i":
                            if (e.Cell.IsDataChanged)
                            {
                                Dispatcher.BeginInvoke(new Action(() => { UpdateTonKho(e.Cell.Record); }), DispatcherPriority.Background);
                                // Queues the stock refresh, then asks get_matd4 for a code based
                                // on the voucher type, item and ma_vv_i.
                                string matd4 = StartUpTrans.get_matd4(StartupBase.Ma_ct, e.Cell.Record.Cells["ma_vt"].Value.ToString().Trim(), e.Cell.Record.Cells["ma_vv_i"].Value.ToString().Trim());
                                // The string "FALSE" is the no-result answer, and ma_td4_i is then
                                // left as it was.
                                if (!matd4.Equals("FALSE")) e.Cell.Record.Cells["ma_td4_i"].Value = matd4;
                            }
                            break;

                        case "thue":
                            UpdateTienThue(e.Cell.Record);
                            Sum_ALL();
                            break;

                        case "km_ck":
                            if (e.Editor.Value == DBNull.Value) e.Cell.Record.Cells["km_ck"].Value = 0;
                            // Promotion data is rebuilt only when the km_ck lookup reports a real
                            // change.
                            var ctrlKm_ck = DalnoLio.ControlLib.ControlFunction.GetAutoCompleteControl((object)e.Editor as ControlHostEditor);
                            if (ctrlKm_ck.IsDataChanged)
                            {
                                // UpdatePromotionInfo works on the bound DataRowView. It runs
                                // before UpdateTienThue so the tax step sees the updated promotion
                                // values.
                                UpdatePromotionInfo(e.Cell.Record.DataItem as DataRowView);
                                UpdateTienThue(e.Cell.Record);
                                Sum_ALL();
                            }
                            break;

                        case "ma_loai":
                            if (e.Editor.Value == null)
                                return;

                            string feeType = e.Editor.Value.ToString().Trim();
                            // For type "90", the row's quantity, price, discount and tax values
                            // are zeroed, and its unit, tax code and tax account are blanked.
                            if (feeType == "90")
                            {
                                e.Cell.Record.Cells["dvt"].Value = "";
                                e.Cell.Record.Cells["so_luong"].Value = 0;
                                e.Cell.Record.Cells["gia_nt2"].Value = 0;
                                e.Cell.Record.Cells["gia2"].Value = 0;
                                e.Cell.Record.Cells["tl_ck"].Value = 0;
                                e.Cell.Record.Cells["ck_nt"].Value = 0;
                                e.Cell.Record.Cells["ck"].Value = 0;
                                e.Cell.Record.Cells["thue_suati"].Value = 0;
                                e.Cell.Record.Cells["thue_nt"].Value = 0;
                                e.Cell.Record.Cells["thue"].Value = 0;
                                e.Cell.Record.Cells["ma_thue_i"].Value = "";
                                e.Cell.Record.Cells["tk_thue_i"].Value = "";
                            }
                            // Only totals are rebuilt here. UpdateTienThue is not called after the
                            // fields are cleared.
                            Sum_ALL();
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from any branch, including lookups and null row data, are logged here
                // instead of crashing the grid's edit-end event.
                ErrorLog.CatchMessage(ex);
            }
        }
        #endregion
    }
}
