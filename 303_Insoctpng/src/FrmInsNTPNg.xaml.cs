/*
 * Provides the multi-row delete and copy actions and the paste-from-clipboard handling for this
 * voucher form's detail grids. Pasting runs in three stages: OnPrepairPasteValuesIn checks the
 * pasted codes and loads matching lookup rows into dsdm, OnPastingLine writes each line and fills
 * the dependent columns from those cached rows, and OnCompletedPasteValuesIn clears the cache and
 * recomputes totals. Picking a material, whether pasted or typed, goes through OnMa_vt_Changed,
 * which fills the row's names, units, accounts and warehouse. Every action that changes rows ends
 * with Sum_ALL, so the header totals stay in step with the grid.
 */
using Insoctpng.Components;
using Insoctpng.Properties;
using Infragistics.Windows.DataPresenter.Events;
using JalroTra;
using static JalroTra.Sys;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SmReport;
using SmVoucherLib;
using Infragistics.Windows.DataPresenter;
using LorlaNor;

namespace Insoctpng
{
    /// <summary>
    /// Interaction logic for frminctpng.xaml
    /// </summary>
    public partial class FrmInsoctpng : FormTrans
    {

        protected override void OnMultiRecordAction(BasicGridView grd, string action)
        {
            if (grd == null)
                return;
            
            DataRecord[] reccords = grd.GetSelectedRecords().Cast<DataRecord>().ToArray();
            if (reccords.Length == 0)
                return;
            
            // The tax grid GrdCtgt works on the so_ct0 column; every other grid works on ma_vt.
            string activecolumn = "ma_vt";
            if (grd.Name == "GrdCtgt")
                activecolumn = "so_ct0";
            
            switch (action)
            {
                case "DEL":
                    {
                        DelMultiRecord(reccords, grd as DataGridView, activecolumn);
                        break;
                    }
                case "COPY":
                    {
                        CopyMultiRecord(reccords, grd as DataGridView, activecolumn);
                        break;
                    }
            }
        }

        /// <summary>
        /// Asks for a Yes/No confirmation (No is the default), then removes the selected rows from
        /// the DataTable behind the grid's DataView. Afterwards it keeps the same active position
        /// where it can: with 5 rows, active index 4 and 2 rows deleted, the count drops to 3 and
        /// the index is clamped to 2.
        /// </summary>
        private void DelMultiRecord(DataRecord[] reccords, DataGridView grd, string activecolumn)
        {
            if (reccords.Length == 0)
                return;
            
            if (ExMessageBox.Show(1073, "Có xoá những dòng ghi đã đánh dấu?", System.Windows.MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                return;
            
            // Any open cell edit is discarded before the rows are removed, so a pending editor
            // value is never written back to a row that is being deleted.
            grd.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
            
            // With no active record, the first selected record supplies the index to restore
            // afterwards.
            DataRecord activerecord = grd.ActiveRecord as DataRecord;
            if (activerecord == null)
                activerecord = reccords[0];
            
            int activeindex = activerecord.Index;

            DataView view = grd.DataSource as DataView;
            DataTable table = view.Table;
            
            foreach (var one in reccords)
                table.Rows.Remove((one.DataItem as DataRowView).Row);
            
            // AcceptChanges commits every pending change in the table, not only the removals, so
            // all remaining rows return to the Unchanged state.
            table.AcceptChanges();

            Sum_ALL();

            if (grd.Records.Count == 0)
                return;
            
            if (activeindex >= grd.Records.Count)
                activeindex = grd.Records.Count - 1;
            
            grd.ActiveRecord = grd.Records[activeindex];
        }

        /// <summary>
        /// Copying is done by CopyRecord; the totals are recomputed afterwards because new rows add
        /// to them.
        /// </summary>
        private void CopyMultiRecord(DataRecord[] records, DataGridView grd, string activecolumn)
        {
            CopyRecord(records, grd, activecolumn);

            Sum_ALL();
        }

        #region Nerwo implement
        /// <summary>
        /// Does nothing when the autocomplete box has no matched row, for example when the typed
        /// code was not found.
        /// </summary>
        private void OnMa_vt_Changed(Cell cell, AutoCompleteTextBox txt)
        {
            if (txt.RowResult == null)
                return;
            
            OnMa_vt_Changed(cell, txt.RowResult);
        }

        /// <summary>
        /// Fills a detail row from the chosen material row vt. The stock and material accounts are
        /// filled only when they are empty, and the warehouse only when the material has a
        /// non-blank default. The step order matters: tk_vt is first taken from the material, then
        /// the warehouse lookup can overwrite it with the warehouse's non-blank tk_dl. Afterwards
        /// the tk_vt read-only binding is refreshed, the ma_td4_i code is derived, the order-link
        /// fields are cleared and the stock figure is updated.
        /// </summary>
        private void OnMa_vt_Changed(Cell cell, DataRow vt)
        {

            DataRecord rec = cell.Record;
            var recCells = rec.Cells;

            recCells["ten_vt"].Value = vt["ten_vt"];
            recCells["ten_vt2"].Value = vt["ten_vt2"];
            recCells["dvt"].Value = vt["dvt"];

            if (string.IsNullOrEmpty(recCells["tk_vt"].Value.ToString()))
                recCells["tk_vt"].Value = vt["tk_vt"];

            (rec.DataItem as DataRowView)["vt_ton_kho"] = vt["vt_ton_kho"];

            if (string.IsNullOrEmpty(recCells["tk_nvl"].Value.ToString()))
                recCells["tk_nvl"].Value = vt["tk_nvl"];

           if (vt["ma_kho_def"].ToString().Trim() != "")
                recCells["ma_kho_i"].Value = vt["ma_kho_def"];

           recCells["chi_co_kho_nay"].Value = vt["chi_co_kho_nay"];

           // The warehouse cell may have no presenter yet, for a row that is not shown, and then
           // the warehouse-based account override and CheckDmfixDmkho are skipped.
           var presenter = CellValuePresenter.FromCell(recCells["ma_kho_i"]);
           if (presenter != null)
           {
               var ctr = presenter.Editor as ControlHostEditor;
               var ctr1 = JalroTra.ControlLib.ControlFunction.GetAutoCompleteControl(ctr);
               if (ctr1 != null)
               {
                   // SearchInit re-runs the warehouse lookup for the value just written, so
                   // RowResult holds that warehouse's row and not an earlier one.
                   ctr1.SearchInit();
                   if (ctr1.RowResult != null)
                   {
                       if (ctr1.RowResult["tk_dl"] != DBNull.Value && !string.IsNullOrEmpty((ctr1.RowResult["tk_dl"]).ToString().Trim()))
                           recCells["tk_vt"].Value = ctr1.RowResult["tk_dl"];
                   }
                   CheckDmfixDmkho(ctr1);
               }
           }

           DataRowView rv = rec.DataItem as DataRowView;
            rv["sua_tk_vt"] = vt["sua_tk_vt"];

           // dmvt_dvt and dmvt_dvt_hai hold the material's two allowed units; CanPaste checks a
           // pasted dvt against them.
           recCells["dmvt_dvt"].Value = vt["dvt"];
           recCells["dmvt_dvt_hai"].Value = vt["dvt_hai"];

           var presenter1 = CellValuePresenter.FromCell(recCells["tk_vt"]);
            // Rebinds IsReadOnly on the tk_vt editor after sua_tk_vt and the account have been
            // written, so the editor state follows the new material.
            JalroTra.ControlLib.ControlFunction.RefreshSingleBinding(presenter1, AutoCompleteTextBox.IsReadOnlyProperty);

            var fields = cell.DataPresenter.FieldLayouts[0].Fields;
            // The ma_td4_i code is derived only when the layout has both ma_vv_i and ma_td4_i.
            // get_matd4 returns the text "FALSE" when it finds no value, and then the cell is left
            // unchanged.
            if (fields.Any(x => x.Name == "ma_vv_i") && fields.Any(x => x.Name == "ma_td4_i"))
            {
                string sMatd4 = StartUpTrans.get_matd4(StartUpTrans.Ma_ct, recCells["ma_vt"].Value.ToString().Trim(),
                                               recCells["ma_vv_i"].Value.ToString().Trim());
                if (!sMatd4.Equals("FALSE"))
                    recCells["ma_td4_i"].Value = sMatd4;
            }
            // Changing the material clears the order-link fields that exist in the table, since
            // they referred to the previous material's line.
            string[] fcs = new string[] { "ma_hdm_i", "stt_rec_hdm", "stt_rec0_hdm", "so_hdm" };
            var dw = rec.DataItem as DataRowView;
            foreach (string fc in fcs)
            {
                if (dw.DataView.Table.Columns.Contains(fc))
                {
                    if (dw[fc].ToString().Trim() != "")
                        dw[fc] = "";
                }
            }

            UpdateTonKho(rec);
              
        }

        /// <summary>
        /// Runs only in edit mode. It records an error for each pasted code that is missing from
        /// its lookup table under the given filter, and stops when any check, including the base
        /// class's, fails. It then preloads only dmvt, dmkh and v_dmthue30, the three tables
        /// OnPastingLine reads through dsdm.FindRows.
        /// </summary>
        protected override void OnPrepairPasteValuesIn(CellMatrix cells)
        {
            if (!IsEditMode)
                return;

            cells.AddErrorCode("ma_vt", CodeChecker.CheckNotExist("dmvt", "ma_vt", cells.GetCodeValues("ma_vt"), 
                "status = 1 AND loai_vt NOT IN ('71', '81')"));
            cells.AddErrorCode("ma_kh", CodeChecker.CheckNotExist("dmkh", "ma_kh", cells.GetCodeValues("ma_kh"), "status = 1"));
            cells.AddErrorCode("ma_kho_i", CodeChecker.CheckNotExist("dmkho", "ma_kho", cells.GetCodeValues("ma_kho_i"), "status = 1"));
            cells.AddErrorCode("tk_vt", CodeChecker.CheckNotExist("dmtk", "tk", cells.GetCodeValues("tk_vt"), 
                "loai_tk = 1 AND ISNULL(trang_thai_sd, 1) = 1"));
            cells.AddErrorCode("tk_nvl", CodeChecker.CheckNotExist("dmtk", "tk", cells.GetCodeValues("tk_nvl"), 
                "loai_tk = 1 AND ISNULL(trang_thai_sd, 1) = 1"));
            cells.AddErrorCode("ma_thue", CodeChecker.CheckNotExist("dmthue30", "ma_thue", cells.GetCodeValues("ma_thue")));
            
            base.OnPrepairPasteValuesIn(cells);

            if (cells.HasError)
                return;

            // Clearing first keeps rows from an earlier paste out of the lookups for this one.
            dsdm.Clear();
            dsdm.Load("dmvt", "ma_vt", cells.GetCodeValues("ma_vt"), "status = 1 AND loai_vt NOT IN ('71', '81')");
            dsdm.Load("dmkh", "ma_kh", cells.GetCodeValues("ma_kh"), "status = 1");
            dsdm.Load("v_dmthue30", "ma_thue", cells.GetCodeValues("ma_thue"));
        }

        protected override void OnCompletedPasteValuesIn(CellMatrix cells)
        {
            // dsdm can be null here, and then the base completion and Sum_ALL are skipped too.
            if (dsdm == null)
                return;

            dsdm.Clear();

            base.OnCompletedPasteValuesIn(cells);

            Sum_ALL();
        }

        /// <summary>
        /// Outside edit mode the line is marked handled without writing anything, which blocks the
        /// paste. A line whose index is at or past the record count gets a new record; if NewRecord
        /// returns null the line is dropped.
        /// </summary>
        protected override void OnPastingLine(PasteLineArgs e)
        {
            if (!IsEditMode)
            {
                e.Handled = true;
                return;
            }

            var grd = e.DataGrid as DataGridView;
            if (grd == null)
                return;

            //create new record if need
            var index = e.RecordIndex;
            DataRecord record = null;
            if (index < grd.Records.Count)
                record = grd.Records[index] as DataRecord;
            else
            {
                record = grd.NewRecord();
                if (record == null)
                    return;
            }

            //paste value
            foreach (var pv in e.Values)
            {
                // Values for columns that cannot be edited are skipped instead of being forced
                // into the cell.
                if (pv.Field.Settings.AllowEdit == false)
                    continue;

                var cell = record.Cells[pv.Field];
                if (cell == null)
                    continue;

                if (!CanPaste(record, pv.Field.Name, pv.Value))
                    continue;

                if (!AllowPaste(cell))
                    continue;

                // The value is stored before the lookup, so a code missing from dsdm still lands
                // in the cell, but its dependent columns are not filled.
                cell.Value = pv.Value;

                DataRowView[] arr = null;
                DataRowView r = null;
                switch (pv.Field.Name)
                {
                    case "ma_vt":
                        arr = dsdm.FindRows("dmvt", "ma_vt", pv.Value.ToString());
                        // Inside the switch, continue moves on to the next pasted value; it does
                        // not leave the switch for code below it.
                        if (arr.Length == 0)
                            continue;

                        OnMa_vt_Changed(cell, arr[0].Row);
                            
                        break;

                    case "ma_kh":
                        arr = dsdm.FindRows("dmkh", "ma_kh", pv.Value.ToString());
                        if (arr.Length == 0)
                            continue;

                        r = arr[0];
                        record.Cells["ten_kh"].Value = r["ten_kh"];
                        record.Cells["dia_chi"].Value = r["dia_chi"];
                        record.Cells["ma_so_thue"].Value = r["ma_so_thue"];
                        break;

                    case "ma_thue":
                        arr = dsdm.FindRows("v_dmthue30", "ma_thue", pv.Value.ToString());
                        if (arr.Length == 0)
                            continue;

                        r = arr[0];
                        record.Cells["tk_thue_no"].Value = r["tk_thue_no"];
                        record.Cells["thue_suat"].Value = r["thue_suat"];
                        break;
                }
            }

            // Marked handled before the base call, so the grid does not paste the line again after
            // the values set here.
            e.Handled = true;
            
            base.OnPastingLine(e);

            //process record
            CalculateRecocordOnPasted(e, record);

        }

        /// <summary>
        /// Decides whether a pasted value may be written to a column. ten_vt is never pasted,
        /// because it comes from the material. A dvt is accepted only if it equals one of the row's
        /// two material units: with units "kg" and "tan", pasting "kg" is kept and "box" is
        /// skipped. Those units are set only once ma_vt has been processed, so the order of the
        /// columns in the pasted line matters.
        /// </summary>
        private bool CanPaste(DataRecord rec, string colname, object value)
        {
            switch (colname)
            {
                case "dvt":
                    string dvtValue = value.ToString().Trim();
                    string dvt = rec.Cells["dmvt_dvt"].Value.ToString().Trim();
                    string dvt2 = rec.Cells["dmvt_dvt_hai"].Value.ToString().Trim();

                    if (dvt == dvtValue)
                        return true;

                    return dvt2 == dvtValue;

                case "ten_vt":
                    return false;

                default:
                    return true;
            }
        }

        private bool AllowPaste(Cell cell)
        {
            return true;
        }

        /// <summary>
        /// Recomputes amounts after a line is pasted. A non-zero pasted tien_nt0 marks the header
        /// with sua_tien = 1 and is kept as it is.
        /// </summary>
        private void CalculateRecocordOnPasted(PasteLineArgs e, DataRecord rec)
        {
            var grd = e.DataGrid as DataGridView;
            if (grd == null)
                return;

            //tinh so tien , check dmfix
            bool bFlag = false;

            decimal tien_nt0 = JalroTra.Sys.Data.ToDec(e.GetValue("tien_nt0"));
            var data0 = rec.DataItem as DataRowView;

            if (tien_nt0 != 0)
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"] = 1;

            // With no pasted amount but a pasted quantity or price, the amount is quantity times
            // price, rounded with M_ROUND for the base currency or M_ROUND_NT otherwise.
            if (tien_nt0 == 0 && e.Values.Any(x => x.Field.Name == "so_luong" || x.Field.Name == "gia_nt0"))
            {
                decimal so_luong = JalroTra.Sys.Data.ToDec(rec.Cells["so_luong"].Value);
                decimal gia_nt = JalroTra.Sys.Data.ToDec(data0["gia_nt0"]);
                decimal tien_nt = so_luong*gia_nt;
                
                decimal tygia = this.gbRcpt.txtTy_gia.nValue;

                if(this.gbRcpt.cbMa_nt.Text.Equals(StartupBase.M_MA_NT0))
                    tien_nt = SysFunc.Round(gia_nt * so_luong, StartUpTrans.M_ROUND);
                else
                    tien_nt = SysFunc.Round(gia_nt * so_luong, StartUpTrans.M_ROUND_NT);
                
                data0["tien_nt0"] = tien_nt;
                // When the product is zero (rate 0, for example), tien0 takes tien_nt unchanged.
                // Otherwise, amount 100 at rate 23000 gives a tien0 of 2,300,000, rounded with
                // M_ROUND.
                data0["tien0"] = tien_nt*tygia == 0 ? tien_nt : SysFunc.Round(tien_nt*tygia, StartUpTrans.M_ROUND);

                bFlag = true;
            }

            if (e.Values.Any(x => x.Field.Name == "tl_ck"))
                bFlag = true;

            // A pasted non-zero ck_nt cancels the discount recalculation, so an explicit discount
            // amount wins over tl_ck and computed totals.
            if(e.GetValue("ck_nt") != null)
            {
                if (JalroTra.Sys.Data.ToDec(e.GetValue("ck_nt")) != 0) bFlag = false;
            }
            

            if (bFlag)
                TinhCk(rec.Cells);

            // On the tax grid, a pasted t_tien_nt without a tax amount gets its tax from
            // thue_suat. For example, 1000 at 10 percent gives tax 100 and a total of 1100. In the
            // base currency the base-currency columns are set to the same values; otherwise only
            // the foreign-currency columns are updated.
            if(grd.Name == "GrdCtgt" && e.Values.Any(x => x.Field.Name == "t_tien_nt"))
            {
                  if( ! e.Values.Any(x => x.Field.Name == "t_thue_nt" || x.Field.Name == "t_thue"))
                  {
                       decimal t_tien =  JalroTra.Sys.Data.ToDec(data0["t_tien_nt"]);
                       decimal thue_suat =  JalroTra.Sys.Data.ToDec(rec.Cells["thue_suat"].Value);
                       decimal t_thue_nt =  JalroTra.Sys.Data.ToDec(data0["t_thue_nt"]);

                       if(this.gbRcpt.cbMa_nt.Text == StartUpTrans.M_ma_nt0)
                       {
                           data0["t_thue_nt"] = t_thue_nt = SysFunc.Round(t_tien*thue_suat/100, StartUpTrans.M_ROUND);
                           data0["t_thue"] = t_thue_nt;
                           data0["t_tien"] = t_tien;
                           data0["t_tt_nt"] = data0["t_tt"] = t_tien + t_thue_nt;
                       }
                       else
                       {
                           data0["t_thue_nt"] = t_thue_nt = SysFunc.Round(t_tien*thue_suat/100, StartUpTrans.M_ROUND_NT);
                           data0["t_tt_nt"] = t_tien + t_thue_nt;
                       }
                  }                
            }
        }
        #endregion
    }
}
