/*
 * Recalculates the other cells of a GoodsGrid row when editing of one of its cells ends, using one
 * handler that switches on the edited field's name. Lookup fields copy values from the row chosen
 * in a hosted AutoCompleteTextBox. Quantity, price, amount and tax fields derive one another from
 * the rate in txtTy_gia, the rounding digits on StartUpTrans and a test of CurrencyCodeBox against
 * StartupBase.M_MA_NT0. Several cases call the handler again with a built EditModeEndedEventArgs
 * for a dependent cell, so one edit can cascade, for example from so_luong to tien_nt to thu_ho.
 * Exceptions are logged by ErrorLog.CatchMessage rather than passed on.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using DalnoLio;
using DalnoLio.ControlLib;
using static DalnoLio.Sys;
using SmErrorLib;
using LorlaNor;
using SmVcLib4;
using Convert = System.Convert;

namespace AccountsPayableVoucher
{
    public partial class CollectionVoucherForm
    {
        #region Event

        /// <summary>
        /// Runs when a GoodsGrid cell leaves edit mode. The so_luong, gia_nt, gia and is_tlphi
        /// cases also call it directly with a constructed EditModeEndedEventArgs. A direct call
        /// passes the same guards as a real event, so it does nothing unless the form is in edit
        /// mode and the grid has an active cell.
        /// </summary>
        private void GoodsGrid_EditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            // Any exception below is only logged, so cell writes made before the failing step stay
            // in the row. For example, a cell Value that is null makes its ToString call throw
            // after earlier cells have already been updated.
            try
            {
                #region [-- Variable Declaration --]
                // Every case below reads and writes cells of this record, the record that owns the
                // edited cell.
                DataRecord rowSource = e.Cell.Record;
                // The as cast gives null when the record's DataItem is not a DataRowView. The
                // RowState check below then throws, and the catch block logs it.
                DataRowView viewSource = rowSource.DataItem as DataRowView;
                #endregion

                // Edits are ignored unless IsInEditMode is true, a cell is active and the
                // underlying DataRow is not deleted. Cascaded calls pass through the same test.
                if (IsInEditMode.Value
                    && GoodsGrid.ActiveCell != null
                    && viewSource.Row.RowState != DataRowState.Deleted)
                {
                    // Writes outside the edited record happen only in the tk_vt case, which writes
                    // into StartUpTrans.DsTrans, and in the ma_thue_i and tk_thue_i cases, which
                    // update txttk_thue_no for the first row.
                    switch (e.Cell.Field.Name)
                    {
                        case "tk_vt":
                            #region[--tk_vt--]
                            // The grid cell hosts an AutoCompleteTextBox inside a
                            // ControlHostEditor. RowResult is the lookup row chosen in it, and
                            // when RowResult is null nothing is copied.
                            AutoCompleteTextBox _txtTk_vt = ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
                            if (_txtTk_vt.RowResult != null)
                            {
                                e.Cell.Record.Cells["ten_tk"].Value = _txtTk_vt.RowResult["ten_tk"];
                                e.Cell.Record.Cells["ten_tk2"].Value = _txtTk_vt.RowResult["ten_tk2"];
                                // tk_cn goes straight into the second table of DsTrans through its
                                // DefaultView. That view is indexed by the grid's active record
                                // position, so this step relies on the grid order matching the
                                // view's row order.
                                StartUpTrans.DsTrans.Tables[1].DefaultView[GoodsGrid.ActiveRecord.Index]["tk_cn"] = _txtTk_vt.RowResult["tk_cn"];

                                // A tk_cn of "0" clears the ma_kh_i code and the ten_kh_i name.
                                // Any other value leaves both as they are.
                                if (_txtTk_vt.RowResult["tk_cn"].ToString().Trim() == "0")
                                {
                                    e.Cell.Record.Cells["ma_kh_i"].Value = "";
                                    e.Cell.Record.Cells["ten_kh_i"].Value = "";
                                }

                                // After tk_cn has been written, the ma_kh_i cell's editor re-reads
                                // its IsReadOnly and AllowEmty bindings, so those properties are
                                // evaluated again against the new row values.
                                var _cell2 = CellValuePresenter.FromCell(e.Cell.Record.Cells["ma_kh_i"]);
                                ControlFunction.RefreshSingleBinding(_cell2, AutoCompleteTextBox.IsReadOnlyProperty);
                                ControlFunction.RefreshSingleBinding(_cell2, AutoCompleteTextBox.AllowEmtyProperty);
                            }
                            #endregion
                            break;
                        case "ma_kh_i":
                            #region[--ma_kh_i--]
                            // Copies the two names for the chosen ma_kh_i code. When RowResult is
                            // null, ten_kh_i and ten_kh2_i keep their old values.
                            AutoCompleteTextBox _txt = ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
                            if (_txt.RowResult != null)
                            {
                                e.Cell.Record.Cells["ten_kh_i"].Value = _txt.RowResult["ten_kh"];
                                e.Cell.Record.Cells["ten_kh2_i"].Value = _txt.RowResult["ten_kh2"];
                            }
                            #endregion
                            break;
                        case "so_luong":
                            #region [-- CalThu_ho --]

                            // IsDataChanged limits the recalculation to real edits. The test after
                            // it also requires a non-null txtTy_gia value and editor text that is
                            // not blank.
                            if (e.Cell.IsDataChanged)
                            {
                                if (txtTy_gia.Value != null && !string.IsNullOrEmpty(e.Editor.Text.Trim()))
                                {
                                    decimal _tyGia = 0;
                                    decimal _gia_nt = 0;
                                    decimal _soLuong = 0;
                                    decimal _tien_nt = 0;
                                    _gia_nt = Data.ToDec(e.Cell.Record.Cells["gia_nt"].Value);
                                    _soLuong = Data.ToDec(e.Cell.Record.Cells["so_luong"].Value);
                                    _tyGia = txtTy_gia.nValue;

                                    // A zero quantity zeroes gia_nt and gia. The break here leaves
                                    // the whole switch, so tien_nt, tien and the cascade below are
                                    // skipped in that case.
                                    if (_soLuong == 0)
                                    {
                                        e.Cell.Record.Cells["gia_nt"].Value = 0;
                                        e.Cell.Record.Cells["gia"].Value = 0;
                                        break;
                                    }
                                    else
                                    {
                                        // When gia_nt is zero the product is zero and nothing is
                                        // derived, so tien_nt keeps its earlier value.
                                        if (_gia_nt * _soLuong != 0)
                                        {
                                            // The rounding digits depend on the currency: M_ROUND
                                            // when CurrencyCodeBox matches M_MA_NT0, M_ROUND_NT
                                            // otherwise. For example, gia_nt 2.5 and so_luong 4
                                            // give tien_nt 10 before rounding.
                                            if (CurrencyCodeBox.Text.Equals(StartupBase.M_MA_NT0))
                                                _tien_nt = SysFunc.Round(_gia_nt * _soLuong, StartUpTrans.M_ROUND);
                                            else
                                                _tien_nt = SysFunc.Round(_gia_nt * _soLuong, StartUpTrans.M_ROUND_NT);
                                            e.Cell.Record.Cells["tien_nt"].Value = _tien_nt;
                                            // With ChkSuaTien checked, tien keeps whatever is
                                            // already in the cell. Otherwise tien is tien_nt times
                                            // the rate, rounded by M_ROUND; for example 10 × 23000
                                            // gives 230000. When that product is zero, tien is set
                                            // to tien_nt itself.
                                            if (!ChkSuaTien.IsChecked.Value)
                                            {
                                                e.Cell.Record.Cells["tien"].Value =
                                                    (_tien_nt*_tyGia == 0)
                                                        ? _tien_nt
                                                        : SysFunc.Round(_tien_nt*_tyGia, StartUpTrans.M_ROUND);
                                            }
                                            // Re-enters this handler as if tien_nt had just been
                                            // edited, so its tax, total and thu_ho steps can run.
                                            // The tien_nt case still checks IsDataChanged on the
                                            // tien_nt cell before doing anything.
                                            GoodsGrid_EditModeEnded(GoodsGrid, new EditModeEndedEventArgs(e.Cell.Record.Cells["tien_nt"], CellValuePresenter.FromCell(e.Cell.Record.Cells["tien_nt"]).Editor, true, EditModeEndingReason.UIStateChange));
                                        }
                                    }
                                }
                            }

                            #endregion [-- CalThu_ho --]
                            break;
                        case "gia_nt":
                            #region[--gia_nt--]

                            if (e.Cell.IsDataChanged)
                            {
                                if (txtTy_gia.Value != null && !string.IsNullOrEmpty(e.Editor.Text.Trim()))
                                {
                                    decimal _tyGia = 0;
                                    decimal _gia_nt = 0;
                                    decimal _soLuong = 0;
                                    decimal _tien_nt = 0;
                                    _gia_nt = Data.ToDec(e.Cell.Record.Cells["gia_nt"].Value);
                                    _soLuong = Data.ToDec(e.Cell.Record.Cells["so_luong"].Value);
                                    _tyGia = txtTy_gia.nValue;
                                    // The same tien_nt product and rounding as in the so_luong
                                    // case. Here, though, tien_nt is written only when ChkSuaTien
                                    // is unchecked; with it checked, only gia is refreshed.
                                    if (_gia_nt * _soLuong != 0)
                                    {
                                        if (CurrencyCodeBox.Text.Equals(StartupBase.M_MA_NT0))
                                            _tien_nt = SysFunc.Round(_gia_nt * _soLuong, StartUpTrans.M_ROUND);
                                        else
                                            _tien_nt = SysFunc.Round(_gia_nt * _soLuong, StartUpTrans.M_ROUND_NT);
                                        if (!ChkSuaTien.IsChecked.Value)
                                        {
                                            e.Cell.Record.Cells["tien_nt"].Value = _tien_nt;
                                            // gia is gia_nt, not tien_nt, times the rate, rounded
                                            // with its own M_ROUND_GIA digits; for example gia_nt
                                            // 2.5 at rate 23000 gives 57500. The zero test still
                                            // looks at tien_nt times the rate, and when that is
                                            // zero gia receives tien_nt.
                                            e.Cell.Record.Cells["gia"].Value =
                                                (_tien_nt*_tyGia == 0)
                                                    ? _tien_nt
                                                    : SysFunc.Round(_gia_nt*_tyGia, StartUpTrans.M_ROUND_GIA);
                                            // tien goes through the same zero test and M_ROUND
                                            // rounding as in the so_luong case.
                                            e.Cell.Record.Cells["tien"].Value =
                                                (_tien_nt*_tyGia == 0)
                                                    ? _tien_nt
                                                    : SysFunc.Round(_tien_nt*_tyGia, StartUpTrans.M_ROUND);
                                        }
                                        else
                                            e.Cell.Record.Cells["gia"].Value =
                                                (_tien_nt*_tyGia == 0)
                                                    ? _tien_nt
                                                    : SysFunc.Round(_gia_nt*_tyGia, StartUpTrans.M_ROUND_GIA);
                                    }

                                    // In the M_MA_NT0 currency, gia is then set equal to gia_nt,
                                    // replacing any rate-based value. This runs even when gia_nt
                                    // times so_luong is zero.
                                    if (CurrencyCodeBox.Text == StartupBase.M_MA_NT0)
                                        e.Cell.Record.Cells["gia"].Value =
                                            e.Cell.Record.Cells["gia_nt"].Value;
                                    // Cascades into the tien_nt case only when ChkSuaTien is
                                    // unchecked, which matches the branch above where tien_nt was
                                    // written.
                                    if (!ChkSuaTien.IsChecked.Value)
                                        GoodsGrid_EditModeEnded(GoodsGrid, new EditModeEndedEventArgs(e.Cell.Record.Cells["tien_nt"], CellValuePresenter.FromCell(e.Cell.Record.Cells["tien_nt"]).Editor, true, EditModeEndingReason.UIStateChange));
                                }
                            }

                            #endregion
                            break;
                        case "gia":
                            #region[--gia--]
                            if (e.Cell.IsDataChanged)
                            {
                                if (txtTy_gia.Value != null && !string.IsNullOrEmpty(e.Editor.Text.Trim()))
                                {
                                    decimal _gia = 0;
                                    decimal _soLuong = 0;
                                    // Here tien is computed directly from gia and so_luong,
                                    // without the rate or tien_nt. For example, so_luong 3 and gia
                                    // 1500 give tien 4500, rounded by M_ROUND. A zero product
                                    // leaves tien unchanged.
                                    _gia = Data.ToDec(e.Cell.Record.Cells["gia"].Value);
                                    _soLuong = Data.ToDec(e.Cell.Record.Cells["so_luong"].Value);
                                    if (_soLuong * _gia != 0)
                                        e.Cell.Record.Cells["tien"].Value =
                                        SysFunc.Round(_soLuong * _gia, StartUpTrans.M_ROUND);
                                    // Cascades into the tien case, which recomputes thue and tt
                                    // from tien and may set thu_ho. The call is made even when the
                                    // product above was zero and tien was not written.
                                    GoodsGrid_EditModeEnded(GoodsGrid, new EditModeEndedEventArgs(e.Cell.Record.Cells["tien"], CellValuePresenter.FromCell(e.Cell.Record.Cells["tien"]).Editor, true, EditModeEndingReason.UIStateChange));
                                }
                            }

                            #endregion
                            break;
                        case "tien_nt":
                            #region[--tien_nt--]
                            if (e.Cell.IsDataChanged)
                            {
                                // The editor text is not trimmed here, unlike the other amount
                                // cases, so text made only of spaces passes this check.
                                if ( txtTy_gia.Value != null  && !string.IsNullOrEmpty(e.Editor.Text))
                                {
                                    // loai_hd chooses the path. "2" copies the edited value into
                                    // tt_nt and hands the row to CalculateHd2. "5" keeps the
                                    // stored thue_nt. Any other value recomputes thue_nt from
                                    // thue_suat when one is present.
                                    if (e.Cell.Record.Cells["loai_hd"].Value.ToString().Trim().Equals("2"))
                                    {
                                        var cell = e.Editor as NumericTextBox;
                                        if (e.Cell.IsDataChanged)
                                        {
                                            e.Cell.Record.Cells["tt_nt"].Value = e.Editor.Value;
                                            // CalculateHd2 is given GoodsGrid.ActiveRecord, not
                                            // e.Cell.Record.
                                            CalculateHd2(GoodsGrid.ActiveRecord as DataRecord);
                                        }
                                    }
                                    else if (!e.Cell.Record.Cells["loai_hd"].Value.ToString().Trim().Equals("5"))
                                    {
                                        #region [-- Can chinh thue sau

                                        decimal _tien_nt = 0;
                                        // The amount is read from the NumericTextBox editor's
                                        // nValue, not from the cell's Value.
                                        _tien_nt = ((NumericTextBox)e.Editor).nValue;
                                        // With a thue_suat present: tien_nt 100 at thue_suat 10
                                        // gives thue_nt 10 and tt_nt 110. At rate 23000, tien then
                                        // becomes 2300000, thue 230000 and tt 2530000. A thue_suat
                                        // that fails to parse counts as 0.
                                        if (!e.Cell.Record.Cells["thue_suat"].Value.Equals(DBNull.Value))
                                        {
                                            decimal _thue = 0;
                                            decimal.TryParse(e.Cell.Record.Cells["thue_suat"].Value.ToString(), out _thue);

                                            decimal _thue_nt = _tien_nt * _thue / 100;

                                            // Tax rounding uses M_ROUND_NT for other currencies
                                            // and M_ROUND for M_MA_NT0, the same split as the
                                            // amount rounding.
                                            if (!CurrencyCodeBox.Text.Trim().Equals(StartupBase.M_MA_NT0.Trim()))
                                            {
                                                _thue_nt = SysFunc.Round(_thue_nt, Convert.ToInt32(StartUpTrans.M_ROUND_NT));
                                            }

                                            else
                                            {
                                                _thue_nt = SysFunc.Round(_thue_nt, Convert.ToInt32(StartUpTrans.M_ROUND));
                                            }
                                            e.Cell.Record.Cells["thue_nt"].Value = _thue_nt;
                                            e.Cell.Record.Cells["tt_nt"].Value = _thue_nt + _tien_nt;
                                            
                                            if (!CurrencyCodeBox.Text.Trim().Equals(StartupBase.M_MA_NT0.Trim()))
                                            {
                                                var _tyGia = txtTy_gia.nValue;
                                                // The local tax is taken from the rounded local
                                                // amount, not from thue_nt times the rate, so tt
                                                // always equals tien plus thue. If the converted
                                                // amount is zero or negative, tien, thue and tt keep
                                                // their old values.
                                                decimal _tien1 = SysFunc.Round(_tien_nt * _tyGia, Convert.ToInt32(StartUpTrans.M_ROUND));
                                                if (_tien1 > 0)
                                                {
                                                    e.Cell.Record.Cells["tien"].Value = _tien1;
                                                    decimal _thue1 = SysFunc.Round(_tien1 * _thue / 100, Convert.ToInt32(StartUpTrans.M_ROUND));
                                                    e.Cell.Record.Cells["thue"].Value = _thue1;
                                                    e.Cell.Record.Cells["tt"].Value = _tien1 + _thue1;
                                                }
                                            }
                                            else
                                            {
                                                // In the M_MA_NT0 currency, the local cells are
                                                // straight copies of tien_nt, thue_nt and their sum,
                                                // with no rate applied.
                                                e.Cell.Record.Cells["tien"].Value = _tien_nt;
                                                e.Cell.Record.Cells["thue"].Value = _thue_nt;
                                                e.Cell.Record.Cells["tt"].Value = _thue_nt + _tien_nt;
                                            }
                                        }
                                        else
                                        {
                                            // Without a thue_suat, the stored thue_nt and thue are
                                            // kept and only the totals are rebuilt around the new
                                            // tien_nt. A stored tax that fails to parse counts as
                                            // 0.
                                            decimal _thue_nt = 0;
                                            if (!e.Cell.Record.Cells["thue_nt"].Value.Equals(DBNull.Value))
                                                decimal.TryParse(e.Cell.Record.Cells["thue_nt"].Value.ToString(), out _thue_nt);

                                            e.Cell.Record.Cells["tt_nt"].Value = _tien_nt + _thue_nt;
                                            
                                            if (!CurrencyCodeBox.Text.Trim().Equals(StartupBase.M_MA_NT0.Trim()))
                                            {
                                                decimal _tygia = txtTy_gia.nValue;
                                                decimal _tien1 = SysFunc.Round(_tygia*_tien_nt, Convert.ToInt32(StartUpTrans.M_ROUND));
                                                // Only a positive converted amount is written on
                                                // this path, so a zero or negative tien_nt leaves
                                                // tien and tt unchanged.
                                                if (_tien1 > 0)
                                                {
                                                    e.Cell.Record.Cells["tien"].Value = _tien1;
                                                    decimal _thue1 = 0;
                                                    if(!e.Cell.Record.Cells["thue"].Value.Equals(DBNull.Value))
                                                        decimal.TryParse(e.Cell.Record.Cells["thue"].Value.ToString(), out _thue1);
                                                    e.Cell.Record.Cells["tt"].Value = _tien1 + _thue1;
                                                }
                                            }
                                            else
                                            {
                                                decimal _thue1 = 0;
                                                e.Cell.Record.Cells["tien"].Value = _tien_nt;
                                                if(!e.Cell.Record.Cells["thue"].Value.Equals(DBNull.Value))
                                                    decimal.TryParse(e.Cell.Record.Cells["thue"].Value.ToString(), out _thue1);
                                                e.Cell.Record.Cells["tt"].Value = _tien_nt + _thue1;
                                            }
                                        }

                                        #endregion
                                    }
                                    else
                                    {
                                        // The loai_hd "5" path works like the no-thue_suat path
                                        // above, except that any non-zero converted amount is
                                        // written, negative ones included.
                                        decimal _tien_nt = ((NumericTextBox)e.Editor).nValue;
                                        decimal _thue_nt = 0;
                                        if (!e.Cell.Record.Cells["thue_nt"].Value.Equals(DBNull.Value))
                                            decimal.TryParse(
                                                e.Cell.Record.Cells["thue_nt"].Value
                                                    .ToString(), out _thue_nt);

                                        e.Cell.Record.Cells["tt_nt"].Value =
                                            _tien_nt + _thue_nt;
                                        if (!CurrencyCodeBox.Text.Trim().Equals(StartupBase.M_MA_NT0.Trim()))
                                        {
                                            decimal _tygia = txtTy_gia.nValue;
                                            decimal _tien1 = SysFunc.Round(_tien_nt * _tygia,
                                                Convert.ToInt32(StartUpTrans.M_ROUND));
                                            if (_tien1 != 0)
                                            {
                                                e.Cell.Record.Cells["tien"].Value =
                                                    _tien1;
                                                decimal _thue1 = 0;
                                                if (!e.Cell.Record.Cells["thue"].Value.Equals(DBNull.Value))
                                                    decimal.TryParse(
                                                        e.Cell.Record.Cells["thue"].Value.ToString(),
                                                        out _thue1);
                                                e.Cell.Record.Cells["tt"].Value =
                                                    _tien1 + _thue1;
                                            }
                                        }
                                        else
                                        {
                                            decimal _thue1 = 0;
                                            e.Cell.Record.Cells["tien"].Value = _tien_nt;
                                            if (!e.Cell.Record.Cells["thue"].Value
                                                .Equals(DBNull.Value))
                                                decimal.TryParse(
                                                    e.Cell.Record.Cells["thue"].Value
                                                        .ToString(), out _thue1);
                                            e.Cell.Record.Cells["tt"].Value = _tien_nt +
                                                                              _thue1;
                                        }
                                    }
                                }
                                // Unless ChkSuaTien is checked, thu_ho_nt follows tien_nt. thu_ho
                                // then follows thu_ho_nt in the M_MA_NT0 currency and tien in any
                                // other. This step and UpdateTotalHT run whenever IsDataChanged
                                // holds, even if the rate or the editor text was empty.
                                if (!ChkSuaTien.IsChecked.Value)
                                {
                                e.Cell.Record.Cells["thu_ho_nt"].Value = (e.Cell.Record.Cells["tien_nt"].Value);
                                if (CurrencyCodeBox.Text == StartupBase.M_MA_NT0) //VND
                                    e.Cell.Record.Cells["thu_ho"].Value = (e.Cell.Record.Cells["thu_ho_nt"].Value);
                                else
                                    e.Cell.Record.Cells["thu_ho"].Value = (e.Cell.Record.Cells["tien"].Value);
                                }
                                UpdateTotalHT();  
                            }
                            
                            #endregion
                            break;
                        case "loai_hd":
                            #region[--loai_hd--]
                            // Nothing happens unless the hosted AutoCompleteTextBox exists and
                            // reports IsDataChanged. Re-leaving the cell without a new choice
                            // therefore clears or fills nothing.
                            if (!string.IsNullOrEmpty(e.Editor.Text))
                            {
                                AutoCompleteTextBox _lhd = ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
                                if (_lhd != null && _lhd.IsDataChanged)
                                {
                                    CellCollection _currentCell = e.Cell.Record.Cells;
                                    // The value "0" blanks the tax-document cells and zeroes
                                    // thue_suat, thue_nt and thue. It also sets tt_nt and tt to
                                    // tien_nt and tien, so the row carries no tax.
                                    switch (e.Cell.Value.ToString().Trim())
                                        {
                                            case ("0"):
                                                _currentCell["ma_ms"].Value = "";
                                                _currentCell["so_ct0"].Value = "";
                                                _currentCell["ngay_ct0"].Value = DBNull.Value;
                                                _currentCell["ma_kh_t"].Value = "";
                                                _currentCell["ten_kh_t"].Value = "";
                                                _currentCell["mst_t"].Value = "";                                        
                                                _currentCell["tk_thue_i"].Value = "";
                                                _currentCell["ghi_chu_t"].Value = "";
                                                _currentCell["ma_thue_i"].Value = "";
                                                _currentCell["thue_suat"].Value = 0;
                                                _currentCell["thue_nt"].Value = 0;
                                                _currentCell["thue"].Value = 0;
                                                _currentCell["tt_nt"].Value = e.Cell.Record.Cells["tien_nt"].Value;
                                                _currentCell["tt"].Value = e.Cell.Record.Cells["tien"].Value;
                                                _currentCell["kh_mau_hd"].Value = "";
                                                _currentCell["so_seri0"].Value = "";
                                                _currentCell["ten_vt_t"].Value = "";
                                                UpdateTotalHT();
                                                break;
                                            default:
                                                // Any other value fills a blank ma_ms from
                                                // StartUp.M_ma_ms. A blank ten_vt_t is taken from
                                                // txtDien_giai on the first row and from the
                                                // previous grid row otherwise, so consecutive rows
                                                // carry the same text.
                                                if (_currentCell["ma_ms"].Value.ToString().Trim() =="") _currentCell["ma_ms"].Value = StartUp.M_ma_ms;
                                                if (string.IsNullOrEmpty(e.Cell.Record.Cells["ten_vt_t"].Value.ToString().Trim()))
                                                {
                                                    if (e.Cell.Record.Index == 0)
                                                    {
                                                        e.Cell.Record.Cells["ten_vt_t"].Value = txtDien_giai.Text;
                                                    }
                                                    else
                                                    {
                                                        // Index is at least 1 here, since row 0 takes the
                                                        // branch above.
                                                        e.Cell.Record.Cells["ten_vt_t"].Value = (GoodsGrid.Records[e.Cell.Record.Index - 1] as DataRecord).Cells["ten_vt_t"].Value;
                                                    }    
                                                }
                                        break;
                                        }    
                                    UpdateTotalHT();
                                }    
                            }
                            #endregion
                            break;
                        case "ma_kh_t":
                            #region[--mh_kh_t--]
                            if (e.Cell.IsDataChanged)
                            {
                                AutoCompleteTextBox _txt_t = ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
                                if (_txt_t.RowResult != null && !string.IsNullOrEmpty(e.Editor.Text.Trim()))
                                {
                                    // The name, tax code and address are each copied only when the
                                    // lookup value is not blank, so a blank lookup field never
                                    // wipes a value already in the row. The name comes from ten_kh
                                    // when StartupBase.M_LAN is "V" and from ten_kh2 otherwise.
                                    if (_txt_t.RowResult["ten_kh"].ToString().Trim() != "")
                                        e.Cell.Record.Cells["ten_kh_t"].Value = StartupBase.M_LAN.Equals("V")
                                                                               ? _txt_t.RowResult["ten_kh"]
                                                                               : _txt_t.RowResult["ten_kh2"];
                                    if (_txt_t.RowResult["ma_so_thue"].ToString().Trim() != "")
                                        e.Cell.Record.Cells["mst_t"].Value = _txt_t.RowResult["ma_so_thue"];
                                    if (_txt_t.RowResult["dia_chi"].ToString().Trim() != "")
                                        e.Cell.Record.Cells["dia_chi_t"].Value =
                                            _txt_t.RowResult["dia_chi"];
                                }
                            }
                            #endregion
                            break;

                        case "ma_thue_i":
                            #region[--ma_thue_i--]
                            #region [-- Variable Declaration --]
                            // Returns early when the hosted control is missing or reports no
                            // change, so re-leaving the cell without picking a new code does not
                            // recompute any tax.
                            AutoCompleteTextBox _txt_thue = ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
                            #endregion
                            if (_txt_thue == null) break;
                            if (!_txt_thue.IsDataChanged) break;
                            if (_txt_thue.RowResult != null)
                            {
                                // tk_thue_i and thue_suat come from the chosen lookup row. For the
                                // first grid row, the tk_thue_no value is also mirrored into
                                // txttk_thue_no.
                                e.Cell.Record.Cells["tk_thue_i"].Value =
                                    _txt_thue.RowResult["tk_thue_no"];
                                if(GoodsGrid.ActiveRecord.Index.Equals(0))
                                    txttk_thue_no.Text = _txt_thue.RowResult["tk_thue_no"].ToString();
                                e.Cell.Record.Cells["thue_suat"].Value =
                                    _txt_thue.RowResult["thue_suat"];
                                // Tax is recomputed only when the new thue_suat has text. A DBNull
                                // thue_suat converts to an empty string and skips this block,
                                // leaving the thue cells as they were.
                                if (!string.IsNullOrEmpty(e.Cell.Record.Cells["thue_suat"].Value.ToString()))
                                {
                                    decimal _thue_suat = 0;
                                    decimal.TryParse(e.Cell.Record.Cells["thue_suat"].Value.ToString(), out _thue_suat);
                                    if (e.Cell.Record.Cells["loai_hd"].Value.ToString()
                                        .Trim().Equals("2"))
                                    {
                                        var cell = e.Editor as ControlHostEditor;
                                        if (e.Cell.IsDataChanged)
                                        {
                                            CalculateHd2(GoodsGrid.ActiveRecord as DataRecord);
                                        }
                                    }
                                    else
                                    {
                                        // thue_nt is tien_nt × thue_suat / 100, rounded by the
                                        // currency's digits. For example, tien_nt 200 at 5 gives
                                        // thue_nt 10 and tt_nt 210.
                                        decimal _tien_nt = 0;
                                        decimal.TryParse(
                                            e.Cell.Record.Cells["tien_nt"].Value
                                                .ToString(), out _tien_nt);
                                        decimal _thue_nt = 0;
                                        _thue_nt = _tien_nt * _thue_suat/100;
                                        if (!CurrencyCodeBox.Text.Trim().Equals(StartupBase.M_MA_NT0.Trim()))
                                            _thue_nt = SysFunc.Round(_thue_nt,
                                                Convert.ToInt32(StartUpTrans.M_ROUND_NT));
                                        else
                                            _thue_nt = SysFunc.Round(_thue_nt,
                                                Convert.ToInt32(StartUpTrans.M_ROUND));
                                        e.Cell.Record.Cells["thue_nt"].Value = _thue_nt;
                                        e.Cell.Record.Cells["tt_nt"].Value = _thue_nt +
                                                                             _tien_nt;

                                        if (!CurrencyCodeBox.Text.Trim().Equals(StartupBase.M_MA_NT0.Trim()))
                                        {

                                            // In other currencies the local tax is computed from
                                            // the tien already in the row, which is not converted
                                            // again here. For example, tien 4600000 at 5 gives
                                            // thue 230000 and tt 4830000.
                                            decimal _tien, _thue;
                                            decimal.TryParse(
                                                e.Cell.Record.Cells["tien"].Value
                                                    .ToString(), out _tien);

                                            // The local tax is rounded with M_ROUND here,
                                            // like the tien_nt branch.
                                            // Changing either one changes the stored thue.
                                            _thue = SysFunc.Round(_tien*_thue_suat/100,
                                                Convert.ToInt32(StartUpTrans.M_ROUND));
                                            e.Cell.Record.Cells["thue"].Value = _thue;
                                            e.Cell.Record.Cells["tt"].Value = _tien + _thue;
                                        }
                                        else
                                        {
                                            // In the M_MA_NT0 currency, tien, thue and tt are
                                            // copies of the amounts just computed.
                                            e.Cell.Record.Cells["tien"].Value = _tien_nt;
                                            e.Cell.Record.Cells["thue"].Value = _thue_nt;
                                            e.Cell.Record.Cells["tt"].Value = _thue_nt +
                                                                              _tien_nt;
                                        }
                                              
                                    }
                                    UpdateTotalHT();
                                }
                                // After the row is updated, the tk_thue_i cell's own
                                // AutoCompleteTextBox is fetched. SearchInit runs on it when it
                                // has no RowResult yet, and tk_thue_cn is copied only if a
                                // RowResult exists after that.
                                var _cell1 = CellValuePresenter.FromCell(e.Cell.Record.Cells["tk_thue_i"]);
                                AutoCompleteTextBox _txtTk_thue = ControlFunction.GetAutoCompleteControl(_cell1.Editor as ControlHostEditor);
                                if (_txtTk_thue.RowResult == null)
                                    _txtTk_thue.SearchInit();
                                if (_txtTk_thue.RowResult != null)
                                    e.Cell.Record.Cells["tk_thue_cn"].Value = _txtTk_thue.RowResult["tk_cn"];
                            }
                            #endregion
                            break;
                        case "thue_nt":
                            #region[--thue_nt--]

                            if (e.Cell.IsDataChanged)
                            {
                                if (!string.IsNullOrEmpty(e.Editor.Text))
                                {
                                    decimal _ts = 0;
                                    if (!e.Cell.Record.Cells["thue_suat"].Value.Equals(DBNull.Value))
                                        decimal.TryParse(e.Cell.Record.Cells["thue_suat"].Value.ToString(), out _ts);
                                    // For loai_hd "2", the stored tt_nt stays fixed and tien_nt
                                    // becomes tt_nt minus the edited thue_nt. For example, tt_nt
                                    // 110 and thue_nt 5 give tien_nt 105.
                                    if (e.Cell.Record.Cells["loai_hd"].Value.ToString()
                                        .Trim().Equals("2"))
                                    {
                                        var cell = e.Editor as NumericTextBox;
                                        if (e.Cell.IsDataChanged)
                                        {
                                            decimal _tien_nt = 0;
                                            decimal _tt_nt = 0;
                                            decimal _thue_nt = 0;
                                            decimal.TryParse(
                                                e.Cell.Record.Cells["tt_nt"].Value
                                                    .ToString(), out _tt_nt);
                                            decimal.TryParse(
                                                e.Cell.Record.Cells["thue_nt"].Value
                                                    .ToString(), out _thue_nt);
                                            _tien_nt = _tt_nt - _thue_nt;
                                            e.Cell.Record.Cells["tien_nt"].Value = _tien_nt;
                                            if (!CurrencyCodeBox.Text.Trim().Equals(StartupBase.M_MA_NT0.Trim()))
                                            {
                                                decimal _tien = 0;
                                                decimal _tygia = txtTy_gia.nValue;
                                                
                                                // Only a positive converted amount is written. If it
                                                // is zero or negative, the local cells keep their
                                                // old values.
                                                _tien = SysFunc.Round(_tien_nt*_tygia,
                                                    Convert.ToInt32(StartUpTrans.M_ROUND));
                                                if (_tien > 0)
                                                {
                                                    if (!e.Cell.Record.Cells["thue_suat"].Value
                                                            .Equals(DBNull.Value))
                                                    {
                                                        decimal _thue = 0;
                                                        decimal _tien_qd = 0;
                                                        decimal _tt = 0;
                                                        decimal _tien1 = 0;
                                                        decimal _thue1 = 0;
                                                        // The local figures are balanced against the
                                                        // converted total. tien_qd is tt_nt times the rate,
                                                        // and the gap between it and tien plus the
                                                        // rate-based thue is split back in the ratio 1 :
                                                        // thue_suat/100. With rate 2, thue_suat 10 and
                                                        // M_ROUND 0: tien 210, thue 21, tien_qd 220, gap
                                                        // −11, tien1 −10 and thue1 −1, giving tien 200, thue
                                                        // 20 and tt 220.
                                                        _thue = SysFunc.Round(_tien*_ts/100,
                                                            Convert.ToInt32(StartUpTrans.M_ROUND));
                                                        _tien_qd = SysFunc.Round(_tt_nt*_tygia,
                                                            Convert.ToInt32(StartUpTrans.M_ROUND));
                                                        _tt = _tien_qd - (_tien + _thue);
                                                        _tien1 = SysFunc.Round(_tt/(1 + (_ts/100)),
                                                            Convert.ToInt32(StartUpTrans.M_ROUND));
                                                        // thue1 takes whatever remains of the gap rather
                                                        // than its own rounded share, so tien plus thue
                                                        // always equals tien_qd exactly.
                                                        _thue1 = _tt - _tien1;
                                                        e.Cell.Record.Cells["tien"].Value =
                                                            _tien + _tien1;
                                                        e.Cell.Record.Cells["thue"].Value =
                                                            _thue + _thue1;
                                                        e.Cell.Record.Cells["tt"].Value =
                                                            _tien_qd;
                                                    }
                                                    else
                                                    {
                                                        // Without thue_suat, tien is the plain conversion
                                                        // and the stored thue is kept. tt is their sum.
                                                        decimal _thue1 = 0;
                                                        e.Cell.Record.Cells["tien"].Value =
                                                            _tien;
                                                        if (!e.Cell.Record.Cells["thue"].Value
                                                            .Equals(DBNull.Value))
                                                            decimal.TryParse(
                                                                e.Cell.Record.Cells["thue"]
                                                                    .Value.ToString(), out _thue1);
                                                        e.Cell.Record.Cells["tt"].Value =
                                                            _tien + _thue1;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // In the M_MA_NT0 currency, the local cells copy
                                                // tien_nt, thue_nt and tt_nt directly, with no rate.
                                                e.Cell.Record.Cells["tien"].Value =
                                                    _tien_nt;
                                                e.Cell.Record.Cells["thue"].Value =
                                                    _thue_nt;
                                                e.Cell.Record.Cells["tt"].Value = _tt_nt;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // For other loai_hd values, tt_nt becomes tien_nt plus the
                                        // edited thue_nt. The variable _tt_nt is read from the
                                        // tien_nt cell.
                                        decimal _tt_nt = 0;
                                        decimal _thue_nt = 0;
                                        decimal.TryParse(e.Cell.Record.Cells["thue_nt"].Value.ToString(), out _thue_nt);
                                        decimal.TryParse(e.Cell.Record.Cells["tien_nt"].Value.ToString(), out _tt_nt);
                                        e.Cell.Record.Cells["tt_nt"].Value = _tt_nt + _thue_nt;
                                        if (CurrencyCodeBox.Text.Trim().Equals(StartupBase.M_MA_NT0.Trim()))
                                        {
                                            e.Cell.Record.Cells["thue"].Value = _thue_nt;
                                            e.Cell.Record.Cells["tien"].Value = _tt_nt;
                                            e.Cell.Record.Cells["tt"].Value = _thue_nt +
                                                                              _tt_nt;
                                        }
                                        else
                                        {
                                            // In other currencies only thue is converted again, as
                                            // thue_nt times the rate rounded by M_ROUND. tt is
                                            // rebuilt from the tien already stored, with DBNull
                                            // counting as 0, and tien itself is not touched. A
                                            // zero product leaves thue and tt unchanged.
                                            var _tygia = txtTy_gia.nValue;
                                            var _tt_qd = (_thue_nt*_tygia);
                                            if (_tt_qd != 0)
                                            {
                                                e.Cell.Record.Cells["thue"].Value =
                                                    SysFunc.Round(_tt_qd, Convert.ToInt32(StartUpTrans.M_ROUND));
                                                decimal _tienQD =
                                                    (Convert.ToDecimal(e.Cell.Record.Cells["tien"].Value.Equals(DBNull.Value)
                                                        ? (object) 0
                                                        : e.Cell.Record.Cells["tien"].Value));
                                                e.Cell.Record.Cells["tt"].Value = _tienQD +
                                                    SysFunc.Round(_tt_qd, Convert.ToInt32(StartUpTrans.M_ROUND));
                                            }
                                        }
                                    }
                                }
                                // UpdateTotalHT runs for every changed thue_nt, even when the
                                // editor text is empty and nothing above was recalculated.
                                UpdateTotalHT();
                            }

                            #endregion
                            break;
                        case "tk_thue_i":
                            #region[--tk_thue--]

                            // For the first row, the typed tk_thue_i text is mirrored into
                            // txttk_thue_no whether or not a lookup row was found. tk_thue_cn is
                            // copied only when one was found.
                            AutoCompleteTextBox _txt_Tk_thue = ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
                            if (GoodsGrid.ActiveRecord.Index.Equals(0))
                                txttk_thue_no.Text = _txt_Tk_thue.Text;
                            if (_txt_Tk_thue.RowResult != null)
                                e.Cell.Record.Cells["tk_thue_cn"].Value =
                                    _txt_Tk_thue.RowResult["tk_cn"];

                            #endregion
                            break;
                          case "tien":
                                #region[--tien--]
                            if (e.Cell.IsDataChanged)
                            {
                                if (txtTy_gia.Value != null && !string.IsNullOrEmpty(e.Editor.Text.Trim()))
                                {
                                    decimal _tien = 0; 
                                    decimal _thueSuat = 0;
                                    decimal _thue = 0;

                                    // thue is always recomputed from thue_suat, overwriting any
                                    // thue already in the row; for example tien 1000 at 10 gives
                                    // thue 100 and tt 1100. A blank or non-numeric thue_suat
                                    // parses as 0, giving thue 0 and tt equal to tien.
                                    decimal.TryParse(e.Editor.Value.ToString(), out _tien);
                                    decimal.TryParse(e.Cell.Record.Cells["thue_suat"].Value.ToString(), out _thueSuat);
                                    _thue = SysFunc.Round(_tien * _thueSuat / 100, Convert.ToInt32(StartUpTrans.M_ROUND));
                                    e.Cell.Record.Cells["thue"].Value = _thue;
                                    e.Cell.Record.Cells["tt"].Value = _tien + _thue;
                                }
                                // Unless ChkSuaTien is checked, thu_ho follows tien directly in
                                // every currency. The tien_nt case, by contrast, chooses the
                                // source by currency.
                                if (!ChkSuaTien.IsChecked.Value) e.Cell.Record.Cells["thu_ho"].Value = (e.Cell.Record.Cells["tien"].Value);
                                UpdateTotalHT();
                            }
                            
                            #endregion
                            break;
                        case "thue":
                            #region[--thue--]
                            // tt is rebuilt as the edited thue plus the stored tien. tien and the
                            // _nt cells are not touched.
                            if (e.Cell.IsDataChanged)
                            {
                                if (!string.IsNullOrEmpty(e.Editor.Text))
                                {
                                    decimal _thue = 0;
                                    decimal _tien = 0;
                                    decimal.TryParse(e.Editor.Value.ToString(), out _thue);
                                    decimal.TryParse(e.Cell.Record.Cells["tien"].Value.ToString(), out _tien);
                                    e.Cell.Record.Cells["tt"].Value = _thue + _tien;
                                }
                                UpdateTotalHT();
                            }                            
                            #endregion
                            break;
                        case "is_tlphi":
                            #region[--is_tlphi--]
                            if (e.Cell.IsDataChanged)
                            {
                                // Turning the flag on forces loai_hd to "0" and re-enters the
                                // handler for that cell. The loai_hd case clears the tax cells
                                // only if its hosted AutoCompleteTextBox reports IsDataChanged.
                                // Turning the flag off leaves loai_hd alone.
                                if (DalnoLio.Sys.Data.ToBool(e.Cell.Value))
                                {
                                    e.Cell.Record.Cells["loai_hd"].Value = "0";
                                    GoodsGrid_EditModeEnded(GoodsGrid, new EditModeEndedEventArgs(e.Cell.Record.Cells["loai_hd"], CellValuePresenter.FromCell(e.Cell.Record.Cells["loai_hd"]).Editor, true, EditModeEndingReason.UIStateChange));
                                }
                                // The same thu_ho_nt and thu_ho update as in the tien_nt case,
                                // applied whether the flag was turned on or off.
                                if (!ChkSuaTien.IsChecked.Value)
                                {
                                e.Cell.Record.Cells["thu_ho_nt"].Value = (e.Cell.Record.Cells["tien_nt"].Value);
                                if (CurrencyCodeBox.Text == StartupBase.M_MA_NT0) //VND
                                    e.Cell.Record.Cells["thu_ho"].Value = (e.Cell.Record.Cells["thu_ho_nt"].Value);
                                else
                                    e.Cell.Record.Cells["thu_ho"].Value = (e.Cell.Record.Cells["tien"].Value);
                                }
                            }
                            // NotifyCollectionChanged is called with null arguments every time
                            // is_tlphi leaves edit mode while the form is in edit mode, whether or
                            // not its value changed.
                            NotifyCollectionChanged(null, null);
                            #endregion
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from every case end here. A nested call made through a cascade has
                // its own try block and logs its own failure, so the outer case carries on after
                // that call.
                ErrorLog.CatchMessage(ex);
            }
        }

        #endregion
    }
}
