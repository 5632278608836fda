/*
 * Recomputes a voucher's detail lines when a grid cell edit ends, and adds new lines on request.
 * GrdCt_PreviewEditModeEnded reads the rate ty_gia from the header table (Tables[0]) and converts
 * each edited *_nt column into its counterpart. It writes results into the record's cells, then
 * sums the whole detail table (Tables[1]) into the header row at iRow. GrdCt_AddNewRecord and the
 * Ctrl+N path of GrdCt_KeyDown both go through NewRowCt. The handlers rely on
 * StartUpTrans.DsTrans, iRow, txtMa_nt and the edit-mode flags being set up by the rest of the
 * form before any editing happens.
 */
using SmVoucherLib;
using System;
using System.Data;
using System.Windows.Controls;
using System.Windows.Input;
using LordeVik;
using LorlaNor;
using SmErrorLib;
using JalroTra;
using JalroTra.ControlLib;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using SmDefine;
using SmReport;
using Infragistics.Windows.Editors.Events;
using EditModeEndedEventArgs = Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs;
using System.Data.SqlClient;

namespace ARCTHD7
{
    /// <summary>
    /// Interaction logic for FrmARCTHD7.xaml
    /// </summary>
    public partial class FrmARCTHD7 : FormTrans
    {
        /// <summary>
        /// grdDt thêm 1 record mới khi press Enter trên dòng cuối cùng
        /// </summary>
        /// <param name="e"></param>
        private bool GrdCt_AddNewRecord(object sender, EditModeEndedEventArgs e)
        {
            // A new line is added only when IsEInvoice is false. The return value reports whether
            // a row was added, so in e-invoice mode the caller gets false and no row is created.
            if (!IsEInvoice)
            {
                NewRowCt();
                return true;
            }
            else return false;
        }
        private void GrdCt_KeyDown(object sender, KeyEventArgs e)
        {
            // Key presses are ignored unless IsInEditMode holds a true value, so Ctrl+N does
            // nothing while the voucher is only being viewed.
            if (!IsInEditMode.Value) return;
            // The chord is detected by polling the live keyboard state rather than e.Key. This
            // lets N held with either Ctrl key count whichever key raised the event.
            if (Keyboard.IsKeyDown(Key.N))
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    NewRowCt();
                    // After NewRowCt, the last record in GrdCt.Records is made active, so focus
                    // lands on the line just appended, on the assumption that NewRowCt adds at the
                    // end.
                    GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                }
            }
        }

        /// <summary>
        /// Khi thay đổi data
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GrdCt_PreviewEditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            // Any exception from the recalculation below is passed to ErrorLog.CatchMessage and
            // not rethrown, so the edit still ends with whatever cells were already updated.
            try
            {
                DataRecord d_r = e.Cell.Record;
                DataRowView r = d_r.DataItem as DataRowView;
                // Recalculation runs only in edit mode, with an active cell, and for a row that is
                // not marked Deleted. A deleted DataRow cannot be read or written, and its values
                // must not feed the totals.
                if (IsEditMode && GrdCt.ActiveCell != null && r.Row.RowState != DataRowState.Deleted)
                {
                    // These locals are scratch values for one edit. Despite the t_ prefix,
                    // t_ck_nt, t_gia2, t_tien_nt2 and t_tien2 hold values for this single row, not
                    // totals.
                    decimal t_tien_nt2 = 0, t_tien2 = 0, t_ck_nt = 0, t_ck = 0,
                        t_gia2 = 0, gia_nt2 = 0, tien_nt2 = 0, so_luong = 0;
                    string s2;
                    // The rate comes from the first row of the header table's DefaultView and is
                    // read again on every edit, so a changed rate affects later edits but does not
                    // recompute rows already entered.
                    decimal ty_gia = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"], 0);
                    string field_name = e.Cell.Field.Name;
                    // Each case handles one edited column. Most cases first turn an empty or blank
                    // editor value into 0 in the cell, so the ParseDecimal calls that follow read
                    // a number.
                    switch (field_name)
                    {
                        #region so_luong
                        case "so_luong":
                            // Unlike the other numeric cases, quantity is blank-checked before the
                            // IsDataChanged test, so an empty quantity is set to 0 even when
                            // nothing else is recalculated.
                            if (e.Editor.Value != null && e.Editor.Value.ToString().Trim() != "")
                            {
                            }
                            else
                                e.Cell.Record.Cells["so_luong"].Value = 0;
                            so_luong = ParseDecimal(e.Cell.Record.Cells["so_luong"].Value, 0);
                            if (e.Cell.IsDataChanged)
                            {
                                // A zero quantity clears both unit prices before the amounts are
                                // rebuilt. As a result, tien_nt2 and tien2 come out as 0 and are
                                // not written back by the nonzero checks below.
                                if (so_luong == 0)
                                {
                                    e.Cell.Record.Cells["gia_nt2"].Value = 0;
                                    e.Cell.Record.Cells["gia2"].Value = 0;
                                }
                                gia_nt2 = ParseDecimal(e.Cell.Record.Cells["gia_nt2"].Value, 0);
                                // The local unit price is the foreign unit price times the rate,
                                // rounded with M_ROUND_GIA. It is written only when quantity and
                                // the result are both nonzero.
                                t_gia2 = SysFunc.Round(gia_nt2 * ty_gia, StartUpTrans.M_ROUND_GIA);
                                if (so_luong != 0)
                                {
                                    if (t_gia2 != 0)
                                        e.Cell.Record.Cells["gia2"].Value = t_gia2;
                                }
                                t_tien_nt2 = SysFunc.Round(so_luong * gia_nt2, StartUpTrans.M_ROUND_NT);
                                // This local amount comes from the already rounded foreign amount,
                                // for example so_luong 3, gia_nt2 1.5 and ty_gia 23000 give gia2
                                // 34500, tien_nt2 4.5 and tien2 103500.
                                t_tien2 = SysFunc.Round(t_tien_nt2 * ty_gia, StartUpTrans.M_ROUND);
                                // Only a nonzero amount is written to the cell. After the cell is
                                // set, the header total is rebuilt by summing the whole tien_nt2
                                // column of the detail table.
                                if (t_tien_nt2 != 0)
                                {
                                    e.Cell.Record.Cells["tien_nt2"].Value = t_tien_nt2;
                                    StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien_nt2"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien_nt2", 0);
                                }
                                if (t_tien2 != 0)
                                {
                                    e.Cell.Record.Cells["tien2"].Value = t_tien2;
                                    StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien2"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien2", 0);
                                }
                                // When the voucher currency in txtMa_nt equals M_ma_nt0, every
                                // local column and header total is copied from its foreign
                                // counterpart. This overrides the rate-based values computed
                                // above.
                                if (txtMa_nt.Text == StartUpTrans.M_ma_nt0)
                                {
                                    e.Cell.Record.Cells["gia2"].Value = e.Cell.Record.Cells["gia_nt2"].Value;
                                    e.Cell.Record.Cells["tien2"].Value = e.Cell.Record.Cells["tien_nt2"].Value;
                                    e.Cell.Record.Cells["ck"].Value = e.Cell.Record.Cells["ck_nt"].Value;
                                    StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien2"] = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien_nt2"];
                                    StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_ck"] = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_ck_nt"];
                                }
                                // UpdateTienThue runs last, after prices, amounts and the currency
                                // copy are in place, so it sees the final values for this record.
                                UpdateTienThue(e.Cell.Record);
                            }
                            break;
                        #endregion
                        #region gia_nt2
                        case "gia_nt2":
                            // Editing the foreign unit price recomputes the same chain as a
                            // quantity edit: gia2 from the rate, then tien_nt2, then tien2 and
                            // their header totals.
                            if (e.Cell.IsDataChanged)
                            {
                                if (e.Editor.Value != null && e.Editor.Value.ToString().Trim() != "")
                                { }
                                else
                                    e.Cell.Record.Cells["gia_nt2"].Value = 0;
                                so_luong = ParseDecimal(e.Cell.Record.Cells["so_luong"].Value, 0);
                                gia_nt2 = ParseDecimal(e.Cell.Record.Cells["gia_nt2"].Value, 0);
                                t_gia2 = SysFunc.Round(gia_nt2 * ty_gia, StartUpTrans.M_ROUND_GIA);
                                // gia2 is written only when both quantity and the converted price
                                // are nonzero. With quantity 0, the local price keeps whatever
                                // value it had.
                                if (so_luong != 0 && t_gia2 != 0)
                                {
                                    e.Cell.Record.Cells["gia2"].Value = t_gia2;
                                }
                                t_tien_nt2 = 0;
                                t_tien_nt2 = SysFunc.Round(so_luong * gia_nt2, StartUpTrans.M_ROUND_NT);
                                // As in the so_luong case, the local amount here is the rounded
                                // foreign amount times the rate, rounded with M_ROUND.
                                t_tien2 = SysFunc.Round(t_tien_nt2 * ty_gia, StartUpTrans.M_ROUND);
                                if (t_tien_nt2 != 0)
                                {
                                    e.Cell.Record.Cells["tien_nt2"].Value = t_tien_nt2;
                                    StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien_nt2"] =
                                        SumFunction(StartUpTrans.DsTrans.Tables[1], "tien_nt2", 0);
                                }
                                if (t_tien2 != 0)
                                {
                                    e.Cell.Record.Cells["tien2"].Value = t_tien2;
                                    StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien2"] =
                                        SumFunction(StartUpTrans.DsTrans.Tables[1], "tien2", 0);
                                }
                                // In this case only gia2, tien2 and t_tien2 are mirrored for the
                                // base currency. The discount columns are left alone, unlike the
                                // quantity case.
                                if (txtMa_nt.Text == StartUpTrans.M_ma_nt0)
                                {
                                    e.Cell.Record.Cells["gia2"].Value = e.Cell.Record.Cells["gia_nt2"].Value;
                                    e.Cell.Record.Cells["tien2"].Value = e.Cell.Record.Cells["tien_nt2"].Value;
                                    StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien2"] = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien_nt2"];
                                }
                                UpdateTienThue(e.Cell.Record);
                            }
                            break;
                        #endregion
                        #region tien_nt2
                        case "tien_nt2":
                            // Editing the foreign amount works backwards: it fills in a unit price
                            // only when none was entered, and it never changes quantity.
                            if (e.Cell.IsDataChanged)
                            {
                                if (e.Editor.Value != null && e.Editor.Value.ToString().Trim() != "")
                                { }
                                else
                                    e.Cell.Record.Cells["tien_nt2"].Value = 0;
                                tien_nt2 = ParseDecimal(e.Cell.Record.Cells["tien_nt2"].Value, 0);
                                so_luong = ParseDecimal(e.Cell.Record.Cells["so_luong"].Value, 0);
                                gia_nt2 = ParseDecimal(e.Cell.Record.Cells["gia_nt2"].Value, 0);
                                // When gia_nt2 is 0 and quantity is nonzero, the price is derived
                                // from the amount. For example, tien_nt2 10 and so_luong 4 give
                                // gia_nt2 2.5. With quantity 0, the price is written as 0.
                                if (gia_nt2 == 0)
                                {
                                    if (so_luong != 0)
                                    {
                                        gia_nt2 = SysFunc.Round(tien_nt2 / so_luong, StartUpTrans.M_ROUND_GIA);
                                    }
                                    e.Cell.Record.Cells["gia_nt2"].Value = gia_nt2;
                                    // Here the derived local price is rounded with M_ROUND, not
                                    // M_ROUND_GIA as in the other cases. In the base currency it
                                    // is set equal to the foreign price.
                                    e.Cell.Record.Cells["gia2"].Value = txtMa_nt.Text == StartUpTrans.M_ma_nt0 ? gia_nt2 : SysFunc.Round(gia_nt2 * ty_gia, StartUpTrans.M_ROUND);
                                }
                                StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien_nt2"] =
                                    SumFunction(StartUpTrans.DsTrans.Tables[1], "tien_nt2", 0);
                                // The local amount is converted directly from the amount typed by
                                // the user, for example tien_nt2 10 at ty_gia 23000 gives tien2
                                // 230000.
                                t_tien2 = SysFunc.Round(tien_nt2 * ty_gia, StartUpTrans.M_ROUND);
                                if (t_tien2 != 0)
                                {
                                    e.Cell.Record.Cells["tien2"].Value = t_tien2;
                                    StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien2"] =
                                        SumFunction(StartUpTrans.DsTrans.Tables[1], "tien2", 0);
                                }
                                if (txtMa_nt.Text == StartUpTrans.M_ma_nt0)
                                {
                                    e.Cell.Record.Cells["tien2"].Value = e.Cell.Record.Cells["tien_nt2"].Value;
                                    e.Cell.Record.Cells["ck"].Value = e.Cell.Record.Cells["ck_nt"].Value;
                                    StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien2"] = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien_nt2"];
                                    StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_ck"] = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_ck_nt"];
                                }
                                UpdateTienThue(e.Cell.Record);
                            }
                            break;
                        #endregion
                        #region gia2
                        case "gia2":
                            // Editing gia2 recomputes from gia_nt2 and the rate. When quantity and
                            // the converted price are both nonzero, the typed local price is
                            // replaced by gia_nt2 times ty_gia.
                            if (e.Cell.IsDataChanged)
                            {
                                if (e.Editor.Value != null && e.Editor.Value.ToString().Trim() != "")
                                { }
                                else
                                    e.Cell.Record.Cells["gia2"].Value = 0;
                                so_luong = ParseDecimal(e.Cell.Record.Cells["so_luong"].Value, 0);
                                gia_nt2 = ParseDecimal(e.Cell.Record.Cells["gia_nt2"].Value, 0);
                                t_gia2 = SysFunc.Round(gia_nt2 * ty_gia, StartUpTrans.M_ROUND_GIA);
                                if (so_luong != 0 && t_gia2 != 0)
                                {
                                    e.Cell.Record.Cells["gia2"].Value = t_gia2;
                                }
                                // The amounts are again derived from quantity times the foreign
                                // price, so this case refreshes tien_nt2 and tien2 exactly as a
                                // gia_nt2 edit would.
                                t_tien_nt2 = SysFunc.Round(so_luong * gia_nt2, StartUpTrans.M_ROUND_NT);
                                if (t_tien_nt2 != 0)
                                {
                                    e.Cell.Record.Cells["tien_nt2"].Value = t_tien_nt2;
                                    StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien_nt2"] =
                                        SumFunction(StartUpTrans.DsTrans.Tables[1], "tien_nt2", 0);
                                }
                                t_tien2 = SysFunc.Round(t_tien_nt2 * ty_gia, StartUpTrans.M_ROUND);
                                if (t_tien2 != 0)
                                {
                                    e.Cell.Record.Cells["tien2"].Value = t_tien2;
                                    StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien2"] =
                                        SumFunction(StartUpTrans.DsTrans.Tables[1], "tien2", 0);
                                }
                                if (txtMa_nt.Text == StartUpTrans.M_ma_nt0)
                                {
                                    e.Cell.Record.Cells["gia2"].Value = e.Cell.Record.Cells["gia_nt2"].Value;
                                    e.Cell.Record.Cells["tien2"].Value = e.Cell.Record.Cells["tien_nt2"].Value;
                                    StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien2"] = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien_nt2"];
                                }
                                UpdateTienThue(e.Cell.Record);
                            }
                            break;
                        #endregion
                        #region tien2
                        case "tien2":
                            // A typed local amount is taken as entered. Only the header total
                            // t_tien2 is re-summed, then UpdateTienThue runs; tien_nt2 is not
                            // back-converted.
                            if (e.Cell.IsDataChanged)
                            {
                                if (e.Editor.Value != null && e.Editor.Value.ToString().Trim() != "")
                                { }
                                else
                                    e.Cell.Record.Cells["tien2"].Value = 0;
                                StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien2"] =
                                    SumFunction(StartUpTrans.DsTrans.Tables[1], "tien2", 0);
                                UpdateTienThue(e.Cell.Record);
                            }
                            break;
                        #endregion
                        #region ck_nt
                        case "ck_nt":
                            // Editing the foreign discount re-sums t_ck_nt first, then converts
                            // this row's value into ck. For example, ck_nt 2 at ty_gia 23000 gives
                            // ck 46000.
                            if (e.Cell.IsDataChanged)
                            {
                                if (e.Editor.Value != null && e.Editor.Value.ToString().Trim() != "")
                                { }
                                else
                                    e.Cell.Record.Cells["ck_nt"].Value = 0;
                                t_ck_nt = ParseDecimal(e.Cell.Record.Cells["ck_nt"].Value, 0);
                                StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_ck_nt"] =
                                    SumFunction(StartUpTrans.DsTrans.Tables[1], "ck_nt", 0);
                                t_ck = SysFunc.Round(t_ck_nt * ty_gia, StartUpTrans.M_ROUND);
                                if (t_ck != 0)
                                {
                                    e.Cell.Record.Cells["ck"].Value = t_ck;
                                    StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_ck"] =
                                        SumFunction(StartUpTrans.DsTrans.Tables[1], "ck", 0);
                                }
                                // For the base currency, ck and t_ck are copied from ck_nt and
                                // t_ck_nt, replacing the converted figures.
                                if (txtMa_nt.Text == StartUpTrans.M_ma_nt0)
                                {
                                    e.Cell.Record.Cells["ck"].Value = e.Cell.Record.Cells["ck_nt"].Value;
                                    StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_ck"] = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_ck_nt"];
                                }
                            }
                            break;
                        #endregion
                        #region ck
                        case "ck":
                            // A typed local discount changes only its own header total. No other
                            // column on the row is recomputed.
                            if (e.Cell.IsDataChanged)
                            {
                                if (e.Editor.Value != null && e.Editor.Value.ToString().Trim() != "")
                                { }
                                else
                                    e.Cell.Record.Cells["ck"].Value = 0;
                                StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_ck"] =
                                    SumFunction(StartUpTrans.DsTrans.Tables[1], "ck", 0);
                            }
                            break;
                        #endregion
                        #region ma_loai
                        // This case has no IsDataChanged check, so it runs every time an edit of
                        // ma_loai ends with a non-null value.
                        case "ma_loai":
                            if (e.Editor.Value == null)
                            {
                                // A null value returns from the whole handler, so Sum_all below is
                                // skipped as well.
                                return;
                            }
                            s2 = e.Editor.Value.ToString().Trim();
                            // For the value "90", the line's quantity, price, discount and thue
                            // columns are reset, and dvt, ma_thue_i and tk_thue_i are blanked,
                            // before the type-dependent handling runs.
                            if (s2 == "90") //Dong dong thue nen clear het
                            {
                                e.Cell.Record.Cells["dvt"].Value = "";
                                e.Cell.Record.Cells["so_luong"].Value = 0;
                                e.Cell.Record.Cells["gia_nt2"].Value = 0;
                                e.Cell.Record.Cells["gia2"].Value = 0;
                                e.Cell.Record.Cells["ck_nt"].Value = 0;
                                e.Cell.Record.Cells["ck"].Value = 0;
                                e.Cell.Record.Cells["thue_suati"].Value = 0;
                                e.Cell.Record.Cells["thue_nt"].Value = 0;
                                e.Cell.Record.Cells["thue"].Value = 0;
                                e.Cell.Record.Cells["ma_thue_i"].Value = "";
                                e.Cell.Record.Cells["tk_thue_i"].Value = "";
                            }
                            // handleFieldsByGoodsTypeTT70 is called before the per-type clearing
                            // and Sum_all, so any fields it sets on this row are subject to the
                            // clears that follow.
                            handleFieldsByGoodsTypeTT70();
                            DataRowView r1 = d_r.DataItem as DataRowView;
                            // Each listed type keeps some of the optional detail fields and clears
                            // the rest. Any other value, including "90", clears all seven. The
                            // fields are written straight to the DataRowView, not through the grid
                            // cells.
                            switch (s2)
                            {
                                case "51":
                                    r1["bien_kiem_soat_ptvc"] = "";
                                    r1["ten_nguoi_gui_hang"] = "";
                                    r1["dc_nguoi_gui_hang"] = "";
                                    r1["mst_nguoi_gui_hang"] = "";
                                    r1["sodd_nguoi_gui_hang"] = "";
                                    break;
                                case "52":
                                    r1["so_khung"] = "";
                                    r1["so_may"] = "";
                                    r1["ten_nguoi_gui_hang"] = "";
                                    r1["dc_nguoi_gui_hang"] = "";
                                    r1["mst_nguoi_gui_hang"] = "";
                                    r1["sodd_nguoi_gui_hang"] = "";
                                    break;
                                case "53":
                                    r1["so_khung"] = "";
                                    r1["so_may"] = "";
                                    r1["bien_kiem_soat_ptvc"] = "";
                                    break;
                                default:
                                    r1["so_khung"] = "";
                                    r1["so_may"] = "";
                                    r1["bien_kiem_soat_ptvc"] = "";
                                    r1["ten_nguoi_gui_hang"] = "";
                                    r1["dc_nguoi_gui_hang"] = "";
                                    r1["mst_nguoi_gui_hang"] = "";
                                    r1["sodd_nguoi_gui_hang"] = "";
                                    break;
                            }
                            // Sum_all runs once after the type change, so header totals reflect
                            // any values zeroed for type "90".
                            Sum_all();
                            break;
                        #endregion
                        #region ma_thue_i
                        case "ma_thue_i":
                            if (e.Editor.Value == null)
                            {
                                return;
                            }
                            // The tax code editor hosts an AutoCompleteTextBox. Its RowResult
                            // holds the lookup row matched for the chosen code, or null when
                            // nothing matched.
                            AutoCompleteTextBox txtVal = ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
                            CellCollection cells = e.Cell.Record.Cells;
                            System.Data.DataRow rowResult = txtVal.RowResult;
                            if (rowResult != null)
                            {
                                // From the matched row, the columns tk_thue_co, thue_suat and
                                // loai_tk_co are copied into tk_thue_i, thue_suati and
                                // loai_tk_thue before UpdateTienThue recalculates.
                                cells["tk_thue_i"].Value = rowResult["tk_thue_co"].ToString().Trim();
                                cells["thue_suati"].Value = rowResult["thue_suat"];
                                cells["loai_tk_thue"].Value = rowResult["loai_tk_co"];
                                UpdateTienThue(e.Cell.Record);
                            }
                            else
                            {
                                // With no match, the rate is set to 0 as a double and
                                // UpdateTienThue still runs. tk_thue_i and loai_tk_thue keep their
                                // earlier values.
                                cells["thue_suati"].Value = 0d;
                                UpdateTienThue(e.Cell.Record);
                            }
                            break;
                        #endregion
                        #region thue_nt
                        case "thue_nt":
                            // The new value is read from the editor, not the cell, so the
                            // conversion uses exactly what was typed.
                            decimal val = ParseDecimal(e.Editor.Value, 0);
                            // The currency test here reads ma_nt from the header table, with both
                            // sides trimmed, rather than from txtMa_nt. In that currency, thue is
                            // copied from thue_nt.
                            if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                                e.Cell.Record.Cells["thue"].Value = e.Cell.Record.Cells["thue_nt"].Value;
                            else
                                if (Chksua_thue.IsChecked == true)
                                e.Cell.Record.Cells["thue"].Value = SysFunc.Round(val * ty_gia, StartUpTrans.M_ROUND);
                            UpdateTongThue();
                            break;
                        #endregion
                        #region thue
                        // A direct edit of thue changes no other cell. UpdateTongThue is called so
                        // the header reflects the new figure.
                        case "thue":
                            UpdateTongThue();
                            break;
                        #endregion
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
    }
}
