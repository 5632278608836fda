/*
 * Reacts to the end of a cell edit in the detail grid GrdCt and keeps the edited row's related
 * columns consistent, choosing the work by the name of the edited field. Price and amount edits
 * are recalculated in two parallel sets: gia_nt, tien_nt, gia and tien are written through the
 * row's DataRowView, while gia_nt2, tien_nt2, gia2 and tien2 are written through the grid record's
 * cells. The _nt value is converted to the other column of its pair with the exchange rate in
 * txtTy_gia, and is copied instead when the form's currency equals StartupBase.M_MA_NT0. Most
 * branches then call UpdateTienThue on the record and Sum_ALL, in that order, so totals are summed
 * after tax is recalculated. Lookup fields (item, warehouse, tax code, job) read the row chosen in
 * their autocomplete control and copy accounts and rates from it. Work is done only while
 * IsInEditMode.Value and IsEditMode are true, and exceptions are logged through
 * ErrorLog.CatchMessage rather than rethrown.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Input;
using InvtLib;
using DalnoLio;
using DalnoLio.ControlLib;
using static DalnoLio.Sys;
using ZalsaNex;
using SmErrorLib;
using LorlaNor;
using SmVcLib4;
using SmWeb;

namespace INSOCTPN4
{
    /// <summary>
    /// Interaction logic for FrmINSOCTPN4.xaml
    /// </summary>
    public partial class FrmINSOCTPN4 : FormTrans
    {
        

        /// <summary>
        /// Handles EditModeEnded for GrdCt; e.Cell is the cell just left and e.Editor its editor,
        /// whose Value and nValue hold the committed input read by the branches below.
        /// </summary>
        void GrdCt_EditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            // Any exception thrown in a branch is caught at the end and logged, so the edit still
            // ends; cell writes made before the exception stay in place.
            try
            {
                // Returns before any row is touched when the form is not editing, so programmatic
                // grid changes made outside edit mode cause no recalculation.
                if (!IsInEditMode.Value) return;
                // First row of the default view of the transaction dataset's first table; only the
                // thue_nt branch reads it, for its ma_nt. If that view has no rows, this throws
                // and the outer catch logs it.
                DataRowView rDataChinh = StartUpTrans.DsTrans.Tables[0].DefaultView[0];

                var record = e.Cell.Record;
                // rDataCt is the DataRowView behind the edited record; gia_nt, gia, tien_nt and
                // tien are written to it directly, while the other columns are set through record
                // cells.
                var rDataCt = record.DataItem as DataRowView;

                #region DA || SuaCt

                // Rows marked Deleted and edits with no active cell are ignored, so values are
                // never written into a row that is being removed.
                if (IsEditMode && GrdCt.ActiveCell != null && rDataCt.Row.RowState != DataRowState.Deleted)
                {
                    // Field names with no case below fall out of the switch and nothing is
                    // recalculated for them.
                    switch ((e.Cell.Field as FieldItem).Name)
                    {
                        #region "ma_vt"
                        case "ma_vt":
                            // A null editor value returns from the whole handler, skipping the
                            // item lookup and totals.
                            if (e.Editor.Value == null) return;
                            var txtMa_vt = ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
                            
                            // When the item code changed, all follow-up work is left to
                            // OnMa_vt_Changed, which receives the cell and the autocomplete
                            // control.
                            if (txtMa_vt.IsDataChanged)
                            {
                                OnMa_vt_Changed(e.Cell, txtMa_vt);
                            }
                                
                            else
                            {
                                // When the item code is unchanged, the warehouse cell's
                                // autocomplete is searched again and passed to CheckDmfixDmkho, so
                                // that check runs with a fresh RowResult.
                                if (IsEditMode)
                                {
                                    CellValuePresenter cellPresenter = CellValuePresenter.FromCell(e.Cell.Record.Cells["ma_kho_i"]);
                                    var txtMa_kho = ControlFunction.GetAutoCompleteControl(cellPresenter.Editor as ControlHostEditor);
                                    if (txtMa_kho != null)
                                    {
                                        txtMa_kho.SearchInit();
                                        CheckDmfixDmkho(txtMa_kho);
                                    }
                                }                                
                            }
                            break;
                        #endregion

                       
                        #region "dvt"
                        case "dvt":
                            if (e.Editor.Value == null) return;
                            // A unit change only refreshes the stock figures for the record
                            // through UpdateTonKho; prices and amounts are not recalculated.
                            UpdateTonKho(e.Cell.Record);
                            break;
                        #endregion

                        #region ma_kho_i
                        // A warehouse change first re-reads the item's row, then the warehouse's
                        // row; because the warehouse account is written second, a non-blank tk_dl
                        // overrides the tk_vt taken from the item.
                        case "ma_kho_i":
                            {
                                if (e.Editor.Value == null) return;

                                CellValuePresenter cellPresenter = CellValuePresenter.FromCell(e.Cell.Record.Cells["ma_vt"]);
                                var txtMa_vt0 = ControlFunction.GetAutoCompleteControl(cellPresenter.Editor as ControlHostEditor);
                                if (txtMa_vt0 != null)
                                {
                                    // SearchInit is run before RowResult is read so the lookup
                                    // reflects the item code now in the cell.
                                    txtMa_vt0.SearchInit();
                                    // tk_vt is copied from the item only when its sua_tk_vt is
                                    // "0"; dia_chi_kho is copied only when the lookup table has a
                                    // dia_chi column, so lookups without that column leave it
                                    // untouched.
                                    if (txtMa_vt0.RowResult != null)
                                    {
                                        //Update TK_VT
                                        if (txtMa_vt0.RowResult["sua_tk_vt"].ToString().Equals("0")) e.Cell.Record.Cells["tk_vt"].Value = txtMa_vt0.RowResult["tk_vt"];
                                        //XU LY KHO 2 3
                                        if (txtMa_vt0.RowResult.Table.Columns.Contains("dia_chi")) e.Cell.Record.Cells["dia_chi_kho"].Value = txtMa_vt0.RowResult["dia_chi"];
                                    }
                                }

                                //CHECK TK_DL CUA KHO
                                var txtMa_kho = ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
                                if(txtMa_kho != null)
                                {
                                    txtMa_kho.SearchInit();
                                    if (txtMa_kho.RowResult != null)
                                    {
                                        // Both DBNull and an all-blank tk_dl leave tk_vt as it is;
                                        // only a non-blank value replaces it.
                                        if (txtMa_kho.RowResult["tk_dl"] != DBNull.Value && !string.IsNullOrEmpty(txtMa_kho.RowResult["tk_dl"].ToString().Trim()))
                                        {
                                            e.Cell.Record.Cells["tk_vt"].Value = txtMa_kho.RowResult["tk_dl"];
                                        }
                                    }
                                }
                                // Stock is refreshed after the account fields are set, for the
                                // record with its new warehouse.
                                UpdateTonKho(e.Cell.Record);
                            }
                            break;
                        #endregion
                        #region so_luong
                        case "so_luong":
                            // This branch has its own try, so a failure here is logged and the
                            // branch still reaches break instead of unwinding to the outer catch.
                            try
                            {
                                // A cleared quantity is written back as 0 before nValue is read,
                                // so later products use zero rather than failing on DBNull.
                                if (e.Editor.Value == DBNull.Value) e.Cell.Record.Cells["so_luong"].Value = 0;
                                Decimal mSoluong = (e.Editor as NumericTextBox).nValue;

                                //nếu NTXT cấm chứng từ có sl=0
                                if (GiaVT.IsNTXT(e.Cell.Record.Cells["gia_ton"].Value))
                                    if (mSoluong == 0)
                                    {
                                        // Under the NTXT stock method reported by GiaVT.IsNTXT for
                                        // gia_ton, a zero quantity is rejected with message 1530
                                        // and the rest of the branch, including tax and totals, is
                                        // skipped by the return below.
                                        ExMessageBox.Show(1530, "Vật tư tính tồn kho theo phương pháp NTXT không được nhập số lượng = 0!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        // Refocusing so_luong is queued at Background priority on
                                        // the dispatcher, so it runs after this handler returns
                                        // and not inside the end-edit event.
                                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() =>
                                        {
                                            GrdCt.ActiveCell = e.Cell.Record.Cells["so_luong"];
                                        }));

                                        return;
                                    }


                                // Prices and amounts are recomputed only when the quantity
                                // actually changed; tax and totals below run either way.
                                if (e.Cell.IsDataChanged)
                                {
                                    Decimal mGia_nt, mGia_nt2, mGia, mGia2, mTien_nt2, mTien2, mTien_nt, mTy_gia;

                                    // Decimal.TryParse sets its out value to 0 when parsing fails,
                                    // so DBNull or empty cells, whose text is empty, count as 0
                                    // here.
                                    Decimal.TryParse(rDataCt["gia_nt"].ToString(), out mGia_nt);
                                    Decimal.TryParse(e.Cell.Record.Cells["gia_nt2"].Value.ToString(), out mGia_nt2);

                                    Decimal.TryParse(rDataCt["gia"].ToString(), out mGia);
                                    Decimal.TryParse(e.Cell.Record.Cells["gia2"].Value.ToString(), out mGia2);

                                    Decimal.TryParse(rDataCt["tien_nt"].ToString(), out mTien_nt);
                                    Decimal.TryParse(e.Cell.Record.Cells["tien_nt2"].Value.ToString(), out mTien_nt2);
                                    Decimal.TryParse(e.Cell.Record.Cells["tien2"].Value.ToString(), out mTien2);

                                    mTy_gia = txtTy_gia.nValue;

                                    // A zero quantity clears all four prices; the amounts are not
                                    // cleared here, because the products below are then zero and
                                    // their guards skip the writes.
                                    if (mSoluong == 0)
                                    {
                                        rDataCt["gia_nt"] = 0;
                                        e.Cell.Record.Cells["gia_nt2"].Value = 0;
                                        rDataCt["gia"] = 0;
                                        e.Cell.Record.Cells["gia2"].Value = 0;
                                    }

                                    // Each amount is rewritten only when its product is non-zero.
                                    // Example: quantity 4 and gia_nt2 12.5 give tien_nt2 =
                                    // SysFunc.Round(50, M_ROUND_NT).
                                    if (mSoluong * mGia_nt2 != 0) e.Cell.Record.Cells["tien_nt2"].Value = SysFunc.Round(mSoluong * mGia_nt2, StartUpTrans.M_ROUND_NT);
                                    if (mSoluong * mGia2 != 0) e.Cell.Record.Cells["tien2"].Value = SysFunc.Round(mSoluong * mGia2, StartUpTrans.M_ROUND);
                                    if (mSoluong * mGia_nt != 0)
                                    {
                                        mTien_nt = SysFunc.Round(mSoluong * mGia_nt, StartUpTrans.M_ROUND_NT);
                                        rDataCt["tien_nt"] = mTien_nt;
                                    }

                                    // Like the amounts above, tien is only rewritten when the
                                    // product is non-zero. Example: quantity 3 and gia
                                    // 20000 give 60000.
                                    if (mSoluong * mGia != 0) rDataCt["tien"] = SysFunc.Round(mSoluong * mGia, StartUpTrans.M_ROUND);

                                    // In the base currency the local amounts are made equal to the
                                    // foreign ones, replacing the values computed from gia2 and
                                    // gia just above.
                                    if (cbMa_nt.Text == StartupBase.M_MA_NT0)
                                    {
                                        e.Cell.Record.Cells["tien2"].Value = e.Cell.Record.Cells["tien_nt2"].Value;
                                        rDataCt["tien"] = rDataCt["tien_nt"];
                                    }
                                }
                                // Tax is recomputed from the updated amounts before Sum_ALL totals
                                // the rows.
                                UpdateTienThue(e.Cell.Record);
                                Sum_ALL();

                            }
                            catch (Exception er)
                            {
                                // Logged here, so an error in the quantity branch does not reach
                                // the outer handler.
                                ErrorLog.CatchMessage(er);
                            }

                            break;

                        #endregion

                        #region gia_nt
                        // Foreign unit price for the first set; a change recomputes tien_nt, gia
                        // and tien in that order, each step using the value written by the one
                        // before.
                        case "gia_nt":
                            if (e.Editor.Value == DBNull.Value) rDataCt["gia_nt"] = 0;
                            if (e.Cell.IsDataChanged)
                            {
                                Decimal mGia_nt = (e.Editor as NumericTextBox).nValue;

                                Decimal mSoluong, mGia, mTy_gia, mTien;
                                Decimal mTien_nt;
                                // Quantity is read from the grid cell, while gia, tien and tien_nt
                                // come from the row itself.
                                Decimal.TryParse(e.Cell.Record.Cells["so_luong"].Value.ToString(), out mSoluong);

                                Decimal.TryParse(rDataCt["gia"].ToString(), out mGia);
                                Decimal.TryParse(rDataCt["tien"].ToString(), out mTien);

                                Decimal.TryParse(rDataCt["tien_nt"].ToString(), out mTien_nt);

                                mTy_gia = txtTy_gia.nValue;

                                if (mSoluong * mGia_nt != 0)
                                {
                                    mTien_nt = SysFunc.Round(mSoluong * mGia_nt, StartUpTrans.M_ROUND_NT);
                                    rDataCt["tien_nt"] = mTien_nt;
                                }
                                // Example: rate 23000 and gia_nt 2 give gia = SysFunc.Round(46000,
                                // M_ROUND_GIA); with quantity 3 the next step gives tien = 138000
                                // before rounding with M_ROUND.
                                if (mTy_gia * mGia_nt != 0)
                                {
                                    mGia = SysFunc.Round(mTy_gia * mGia_nt, StartUpTrans.M_ROUND_GIA);
                                    rDataCt["gia"] = mGia;
                                }

                                if (mSoluong * mGia != 0)
                                {
                                    mTien = SysFunc.Round(mSoluong * mGia, StartUpTrans.M_ROUND);
                                    rDataCt["tien"] = mTien;
                                }

                                // In the base currency gia equals gia_nt and tien equals tien_nt;
                                // mTien_nt is the new product when it was non-zero, otherwise the
                                // value already stored in the row.
                                if (cbMa_nt.Text == StartupBase.M_MA_NT0)
                                {
                                    rDataCt["gia"] = SysFunc.Round(mGia_nt, StartUpTrans.M_ROUND_GIA);
                                    rDataCt["tien"] = SysFunc.Round(mTien_nt, StartUpTrans.M_ROUND_NT);
                                }
                            }
                            UpdateTienThue(e.Cell.Record);
                            Sum_ALL();
                            break;
                        #endregion

                        #region tien_nt
                        // A foreign amount edit converts straight to tien at the current rate;
                        // prices are left unchanged.
                        case "tien_nt":
                            if (e.Editor.Value == DBNull.Value) rDataCt["tien_nt"] = 0;
                            if (e.Cell.IsDataChanged)
                            {
                                Decimal mTien_nt = (e.Editor as NumericTextBox).nValue;

                                Decimal mTien, mTy_gia;
                                Decimal.TryParse(rDataCt["tien"].ToString(), out mTien);

                                mTy_gia = txtTy_gia.nValue;

                                if (mTy_gia * mTien_nt != 0)
                                {
                                    rDataCt["tien"] = SysFunc.Round(mTien_nt * mTy_gia, StartUpTrans.M_ROUND);
                                }
                                // In the base currency the rate is ignored and tien is tien_nt
                                // rounded with M_ROUND_NT.
                                if (cbMa_nt.Text == StartupBase.M_MA_NT0)
                                {
                                    rDataCt["tien"] = SysFunc.Round(mTien_nt, StartUpTrans.M_ROUND_NT);
                                }
                            }
                            UpdateTienThue(e.Cell.Record);
                            Sum_ALL();
                            break;
                        #endregion

                        #region gia_nt2
                        // Same chain as gia_nt but on the second set of cells, with one
                        // difference: when ChkSuaTien is checked the existing tien_nt2 is kept
                        // instead of being rebuilt from quantity × price.
                        case "gia_nt2":


                            if (e.Editor.Value == DBNull.Value) e.Cell.Record.Cells["gia_nt2"].Value = 0;
                            if (e.Cell.IsDataChanged)
                            {
                                Decimal mGia_nt2 = (e.Editor as NumericTextBox).nValue;

                                Decimal mSoluong, mGia2, mTy_gia, mTien2;
                                Decimal mTien_nt2;
                                Decimal.TryParse(e.Cell.Record.Cells["so_luong"].Value.ToString(), out mSoluong);

                                Decimal.TryParse(e.Cell.Record.Cells["gia2"].Value.ToString(), out mGia2);
                                Decimal.TryParse(e.Cell.Record.Cells["tien_nt2"].Value.ToString(), out mTien_nt2);
                                Decimal.TryParse(e.Cell.Record.Cells["tien2"].Value.ToString(), out mTien2);

                                mTy_gia = txtTy_gia.nValue;

                                // With ChkSuaTien checked, mTien_nt2 keeps the value parsed from
                                // the cell, and that value is what the base-currency copy further
                                // down uses for tien2.
                                if (mSoluong * mGia_nt2 != 0)
                                {
                                    if(ChkSuaTien.IsChecked != true) //TP10j
                                    {
                                        mTien_nt2 = SysFunc.Round(mSoluong * mGia_nt2, StartUpTrans.M_ROUND_NT);
                                        e.Cell.Record.Cells["tien_nt2"].Value = mTien_nt2;
                                    }
                                   
                                }
                                    
                                // gia2 follows the rate before tien2 is computed, so tien2 uses
                                // the converted price. Example: rate 25000, gia_nt2 4 and quantity
                                // 2 give gia2 100000 and tien2 200000 before rounding.
                                if (mTy_gia * mGia_nt2 != 0)
                                {
                                    mGia2 = SysFunc.Round(mTy_gia * mGia_nt2, StartUpTrans.M_ROUND_GIA);
                                    e.Cell.Record.Cells["gia2"].Value = mGia2;
                                }

                                if (mSoluong * mGia2 != 0)
                                {
                                    mTien2 = SysFunc.Round(mSoluong * mGia2, StartUpTrans.M_ROUND);
                                    e.Cell.Record.Cells["tien2"].Value = mTien2;
                                }

                                // In the base currency gia2 is gia_nt2 rounded with M_ROUND_GIA
                                // and tien2 is mTien_nt2 rounded with M_ROUND.
                                if (cbMa_nt.Text == StartupBase.M_MA_NT0)
                                {
                                    e.Cell.Record.Cells["gia2"].Value = SysFunc.Round(mGia_nt2, StartUpTrans.M_ROUND_GIA);
                                    e.Cell.Record.Cells["tien2"].Value = SysFunc.Round(mTien_nt2, StartUpTrans.M_ROUND);
                                }
                            }
                            UpdateTienThue(e.Cell.Record);
                            Sum_ALL();
                            break;
                        #endregion

                        #region tien_nt2
                        // Editing tien_nt2 fills in a missing unit price: only when gia_nt2 is 0
                        // is it derived as amount ÷ quantity, and an existing non-zero price is
                        // kept.
                        case "tien_nt2":
                            if (e.Editor.Value == DBNull.Value) e.Cell.Record.Cells["tien_nt2"].Value = 0;
                            if (e.Cell.IsDataChanged)
                            {
                                Decimal mTien_nt2 = (e.Editor as NumericTextBox).nValue;

                                Decimal mTien2, mTy_gia;
                                Decimal.TryParse(e.Cell.Record.Cells["tien2"].Value.ToString(), out mTien2);

                                mTy_gia = txtTy_gia.nValue;
                                Decimal mSoluong = e.Cell.Record.Cells["so_luong"].Value.ToDec();
                                Decimal mGia = e.Cell.Record.Cells["gia_nt2"].Value.ToDec();
                                // Example: tien_nt2 100 and quantity 4 give gia_nt2 25; at rate
                                // 23000 gia2 becomes 575000, or 25 in the base currency. With
                                // quantity 0 the price stays 0 and no division happens.
                                if(mGia == 0)
                                {
                                    if (mSoluong != 0) mGia = SysFunc.Round(mTien_nt2 / mSoluong, StartUpTrans.M_ROUND_GIA);
                                    e.Cell.Record.Cells["gia_nt2"].Value = mGia;
                                    e.Cell.Record.Cells["gia2"].Value = cbMa_nt.Text != StartupBase.M_MA_NT0 ? SysFunc.Round(mGia * mTy_gia, StartUpTrans.M_ROUND) : SysFunc.Round(mGia, StartUpTrans.M_ROUND);
                                }
                                // tien2 is the rate-converted amount, and in the base currency it
                                // is replaced by tien_nt2 itself.
                                if (mTy_gia * mTien_nt2 != 0) e.Cell.Record.Cells["tien2"].Value = SysFunc.Round(mTy_gia * mTien_nt2, StartUpTrans.M_ROUND);
                                if (cbMa_nt.Text == StartupBase.M_MA_NT0) e.Cell.Record.Cells["tien2"].Value = SysFunc.Round(mTien_nt2, StartUpTrans.M_ROUND);
                            }
                            UpdateTienThue(e.Cell.Record);
                            Sum_ALL();
                            break;
                        #endregion

                        #region gia
                        // A local price edit only rebuilds tien from gia × quantity; gia_nt and
                        // the exchange rate are not involved.
                        case "gia":
                            if (e.Editor.Value == DBNull.Value) rDataCt["gia"] = 0;
                            if (e.Cell.IsDataChanged)
                            {
                                Decimal mGia = (e.Editor as NumericTextBox).nValue;

                                Decimal mSoluong, mTien;
                                Decimal.TryParse(e.Cell.Record.Cells["so_luong"].Value.ToString(), out mSoluong);
                                Decimal.TryParse(rDataCt["tien"].ToString(), out mTien);

                                if (mGia * mSoluong != 0)
                                {
                                    rDataCt["tien"] = SysFunc.Round(mGia * mSoluong, StartUpTrans.M_ROUND);
                                }
                            }
                            UpdateTienThue(e.Cell.Record);
                            Sum_ALL();
                            break;
                        #endregion

                        #region tien
                        // A local amount edit only replaces DBNull with 0 and re-totals;
                        // UpdateTienThue is not called in this branch.
                        case "tien":
                            if (e.Editor.Value == DBNull.Value) rDataCt["tien"] = 0;
                            Sum_ALL();
                            break;
                        #endregion

                        #region gia2
                        // Same as gia, on the second set: tien2 is rebuilt from gia2 × quantity
                        // when that product is non-zero.
                        case "gia2":
                            if (e.Editor.Value == DBNull.Value) e.Cell.Record.Cells["gia2"].Value = 0;
                            if (e.Cell.IsDataChanged)
                            {
                                Decimal mGia2 = (e.Editor as NumericTextBox).nValue;

                                Decimal mSoluong, mTien2;
                                Decimal.TryParse(e.Cell.Record.Cells["so_luong"].Value.ToString(), out mSoluong);
                                Decimal.TryParse(e.Cell.Record.Cells["tien2"].Value.ToString(), out mTien2);

                                if (mGia2 * mSoluong != 0)
                                {
                                    e.Cell.Record.Cells["tien2"].Value = SysFunc.Round(mGia2 * mSoluong, StartUpTrans.M_ROUND);
                                }
                            }
                            UpdateTienThue(e.Cell.Record);
                            Sum_ALL();
                            break;
                        #endregion

                        #region tien2
                        // tien2 is taken as typed; only tax and totals follow it.
                        case "tien2":
                            if (e.Editor.Value == DBNull.Value) e.Cell.Record.Cells["tien2"].Value = 0;
                            UpdateTienThue(e.Cell.Record);
                            Sum_ALL();
                            break;
                        #endregion

                        #region tl_ck
                        // tl_ck is a percentage applied to both amounts of the second set.
                        case "tl_ck":
                            if (e.Editor.Value == DBNull.Value) e.Cell.Record.Cells["tl_ck"].Value = 0;
                            Decimal mTl_ck;
                            mTl_ck = 0;
                            // mTl_ck stays 0 unless the cell changed; it is declared at the case
                            // level, so its name is shared with the other cases of this switch.
                            if (e.Cell.IsDataChanged)
                            {
                                mTl_ck = (e.Editor as NumericTextBox).nValue;

                                Decimal.TryParse(e.Cell.Record.Cells["ck_nt"].Value.ToString(), out Decimal mCk_nt);
                                Decimal.TryParse(e.Cell.Record.Cells["tien_nt2"].Value.ToString(), out Decimal mTien_nt2);

                                Decimal.TryParse(e.Cell.Record.Cells["ck"].Value.ToString(), out Decimal mCk2);
                                Decimal.TryParse(e.Cell.Record.Cells["tien2"].Value.ToString(), out Decimal mTien2);

                                //__TU06
                                e.Cell.Record.Cells["ck_nt"].Value = SysFunc.Round((mTien_nt2 * mTl_ck) / 100, StartUpTrans.M_ROUND_NT);
                                // Example: tien_nt2 200 and tl_ck 5 give ck_nt = SysFunc.Round(10,
                                // M_ROUND_NT); ck is computed the same way from tien2, then copied
                                // from ck_nt in the base currency.
                                e.Cell.Record.Cells["ck"].Value = SysFunc.Round((mTien2 * mTl_ck) / 100, StartUpTrans.M_ROUND);
                                if (cbMa_nt.Text == StartupBase.M_MA_NT0)
                                {
                                    e.Cell.Record.Cells["ck"].Value = e.Cell.Record.Cells["ck_nt"].Value;
                                }

                                // The discount account is taken from the row's tk_ck_dmvt only for
                                // a non-zero rate with IsCheckedCo_ck set; in every other case
                                // tk_ck is set to an empty string.
                                if (mTl_ck != 0 && IsCheckedCo_ck.Value)  e.Cell.Record.Cells["tk_ck"].Value = (e.Cell.Record.DataItem as DataRowView)["tk_ck_dmvt"];
                                else e.Cell.Record.Cells["tk_ck"].Value = "";
                            }
                            UpdateTienThue(e.Cell.Record);
                            Sum_ALL();
                            break;
                        #endregion

                        #region ck_nt
                        // A foreign discount edit converts to ck at the current rate, or copies it
                        // in the base currency, and applies the same tk_ck rule as tl_ck.
                        case "ck_nt":
                            if (e.Editor.Value == DBNull.Value) e.Cell.Record.Cells["ck_nt"].Value = 0;
                            if (e.Cell.IsDataChanged)
                            {
                                Decimal mCk_nt = (e.Editor as NumericTextBox).nValue;

                                Decimal mCk, mTy_gia;
                                Decimal.TryParse(e.Cell.Record.Cells["ck"].Value.ToString(), out mCk);

                                mTy_gia = txtTy_gia.nValue;

                                if (mTy_gia * mCk_nt != 0)
                                {
                                    e.Cell.Record.Cells["ck"].Value = SysFunc.Round(mCk_nt * mTy_gia, StartUpTrans.M_ROUND);
                                }
                                if (cbMa_nt.Text == StartupBase.M_MA_NT0)
                                {
                                    e.Cell.Record.Cells["ck"].Value = e.Cell.Record.Cells["ck_nt"].Value;
                                }

                                if (mCk_nt != 0 && IsCheckedCo_ck.Value) e.Cell.Record.Cells["tk_ck"].Value = (e.Cell.Record.DataItem as DataRowView)["tk_ck_dmvt"];
                                else e.Cell.Record.Cells["tk_ck"].Value = "";
                            }
                            UpdateTienThue(e.Cell.Record);
                            Sum_ALL();
                            break;
                        #endregion

                        #region ck
                        // A local discount edit does no conversion; it only reapplies the tk_ck
                        // rule using the value now in the ck cell.
                        case "ck":
                            if (e.Editor.Value == DBNull.Value) e.Cell.Record.Cells["ck"].Value = 0;
                            if (e.Cell.IsDataChanged)
                            {
                                if (e.Cell.Record.Cells["ck"].Value.ToDec()  != 0  && IsCheckedCo_ck.Value) e.Cell.Record.Cells["tk_ck"].Value = (e.Cell.Record.DataItem as DataRowView)["tk_ck_dmvt"];
                                else e.Cell.Record.Cells["tk_ck"].Value = "";
                            }
                            UpdateTienThue(e.Cell.Record);
                            Sum_ALL();
                            break;
                        #endregion

                        #region km_ck
                        // The promotion field is read through its autocomplete control; only when
                        // that control reports a change are the tax code, account, rate and
                        // amounts cleared and UpdatePromotionInfo run on the row.
                        case "km_ck":
                            if (e.Editor.Value == DBNull.Value) e.Cell.Record.Cells["km_ck"].Value = 0;
                            var txtMa_vt_km = ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
                            if (txtMa_vt_km.IsDataChanged)
                            {
                                e.Cell.Record.Cells["ma_thue_i"].Value = "";
                                e.Cell.Record.Cells["tk_thue_i"].Value = "";
                                e.Cell.Record.Cells["thue_nt"].Value = 0;
                                e.Cell.Record.Cells["thue"].Value = 0;
                                e.Cell.Record.Cells["thue_suati"].Value = 0;
                                UpdatePromotionInfo(e.Cell.Record.DataItem as DataRowView);
                                UpdateTienThue(e.Cell.Record);
                                // Tax and totals run only for a changed promotion value, unlike
                                // most other cases, which run them unconditionally.
                                Sum_ALL();
                            }

                            break;
                        #endregion

                        #region tk_tl 
                        // tk_tl and tk_gv have cases of their own so their edits end without any
                        // recalculation.
                        case "tk_tl":
                            break;
                        #endregion

                        #region Tai khoan gia von TK_GV (Chinh Tk Ban)
                        case "tk_gv":
                            break;
                        #endregion

                        #region Tai khoan co tuong ung la muc TK_GV  = fld011
                        // When km_ck parses to exactly 1, tk_gv mirrors the account just entered
                        // in tk_km_i; any other value, or one that fails to parse and so reads as
                        // 0, leaves tk_gv alone.
                        case "tk_km_i":
                            decimal mTL_KM_tk_km;
                            Decimal.TryParse(e.Cell.Record.Cells["km_ck"].Value.ToString(), out mTL_KM_tk_km);

                            if (mTL_KM_tk_km == 1)  e.Cell.Record.Cells["tk_gv"].Value = e.Cell.Record.Cells["tk_km_i"].Value;
                            
                            UpdateTienThue(e.Cell.Record);
                            Sum_ALL();
                            break;
                        #endregion
                        #region Ma vu viec

                        // A changed job code refreshes stock and then asks StartUpTrans.get_matd4
                        // for a ma_td4_i value built from the voucher type, item code and job
                        // code.
                        case "ma_vv_i":
                            if (e.Cell.IsDataChanged)
                            {
                                UpdateTonKho(e.Cell.Record);
                                string xyval = StartUpTrans.get_matd4(StartupBase.Ma_ct, e.Cell.Record.Cells["ma_vt"].Value.ToString().Trim(),
                                        e.Cell.Record.Cells["ma_vv_i"].Value.ToString().Trim());
                                // The string "FALSE" from get_matd4 means no value, and ma_td4_i
                                // is left unchanged.
                                if (!xyval.Equals("FALSE"))
                                    e.Cell.Record.Cells["ma_td4_i"].Value = xyval;

                            }
                            break;

                        #endregion
                       
                        #region Ma thue
                        // The tax code lookup supplies the tax account, rate and account type; an
                        // unmatched code clears the account to "" and the rate and type to DBNull.
                        case "ma_thue_i":
                            if (e.Editor.Value == null) return;
                            var txtMa_thue = ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
                            var cellCollectionMaThue = e.Cell.Record.Cells;
                            DataRow rResult = txtMa_thue.RowResult;
                            // An unchanged tax code returns before tax or totals are recalculated.
                            if (!txtMa_thue.IsDataChanged) return;
                            if (rResult != null)
                            {
                                cellCollectionMaThue["tk_thue_i"].Value = rResult["tk_thue_no"].ToString().Trim();
                                cellCollectionMaThue["thue_suati"].Value = rResult["thue_suat"];
                                cellCollectionMaThue["loai_tk_thue"].Value = rResult["loai_tk_no"];
                            }
                            else
                            {
                                cellCollectionMaThue["tk_thue_i"].Value = "";
                                cellCollectionMaThue["thue_suati"].Value = DBNull.Value;
                                cellCollectionMaThue["loai_tk_thue"].Value = DBNull.Value;
                            }
                            UpdateTienThue(e.Cell.Record);
                            Sum_ALL();
                            break;
                        #endregion

                        #region thue_nt
                        // Only this branch tests the currency from the header row's ma_nt, both
                        // sides trimmed, rather than cbMa_nt.Text; in the base currency thue is
                        // copied from thue_nt.
                        case "thue_nt":
                            if (rDataChinh["ma_nt"].ToString().Trim().Equals(StartupBase.M_MA_NT0.Trim()))
                                e.Cell.Record.Cells["thue"].Value = e.Cell.Record.Cells["thue_nt"].Value;
                            
                            UpdateTienThue(e.Cell.Record);
                            Sum_ALL();
                            break;
                        #endregion

                        // A local tax edit is taken as typed and only passed on to UpdateTienThue
                        // and the totals.
                        case "thue":
                          
                            UpdateTienThue(e.Cell.Record);
                            Sum_ALL();
                            break;

                        #region Loại

                        // Changing the goods type resets dependent fields and then clears the
                        // vehicle and sender columns that do not apply to the selected type.
                        case "ma_loai":
                            if (e.Editor.Value == null) return;
                            string strMaLoai = e.Editor.Value.ToString().Trim();
                            // Type "90" returns the row to defaults: unit and tax code are blanked
                            // and quantity, prices, discount and tax values are set to 0 directly
                            // in the cells.
                            if (strMaLoai == "90") //__TU04
                            {
                                //DUA VE MAC DINH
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
                            // Runs after the "90" reset, so it sees the cleared values; it takes
                            // no arguments.
                            handleFieldsByGoodsTypeTT70();
                            
                            // Same DataRowView as rDataCt, read again from the record.
                            var rDataNew = record.DataItem as DataRowView;
                            switch (strMaLoai)
                            {
                                // "51" keeps so_khung and so_may, "52" keeps bien_kiem_soat_ptvc
                                // and "53" keeps the four sender fields; every other type clears
                                // all seven columns.
                                case "51": //__TU04
                                    rDataNew["bien_kiem_soat_ptvc"] = "";
                                    rDataNew["ten_nguoi_gui_hang"] = "";
                                    rDataNew["dc_nguoi_gui_hang"] = "";
                                    rDataNew["mst_nguoi_gui_hang"] = "";
                                    rDataNew["sodd_nguoi_gui_hang"] = "";
                                    break;
                                case "52": //__TU04
                                    rDataNew["so_khung"] = "";
                                    rDataNew["so_may"] = "";
                                    rDataNew["ten_nguoi_gui_hang"] = "";
                                    rDataNew["dc_nguoi_gui_hang"] = "";
                                    rDataNew["mst_nguoi_gui_hang"] = "";
                                    rDataNew["sodd_nguoi_gui_hang"] = "";
                                    break;
                                case "53": //__TU04
                                    rDataNew["so_khung"] = "";
                                    rDataNew["so_may"] = "";
                                    rDataNew["bien_kiem_soat_ptvc"] = "";
                                    break;
                                default:
                                    rDataNew["so_khung"] = "";
                                    rDataNew["so_may"] = "";
                                    rDataNew["bien_kiem_soat_ptvc"] = "";
                                    rDataNew["ten_nguoi_gui_hang"] = "";
                                    rDataNew["dc_nguoi_gui_hang"] = "";
                                    rDataNew["mst_nguoi_gui_hang"] = "";
                                    rDataNew["sodd_nguoi_gui_hang"] = "";
                                    break;
                            }
                            // Only totals are refreshed here; UpdateTienThue is not called after
                            // the type change.
                            Sum_ALL();

                            break;
                        #endregion

                    }

                }
                #endregion

            }
            catch (Exception ex)
            {
                // Failures anywhere else in the handler, including a missing column name or a null
                // editor cast, end up here and are logged without rethrowing.
                ErrorLog.CatchMessage(ex);
            }
        }
    }
}
