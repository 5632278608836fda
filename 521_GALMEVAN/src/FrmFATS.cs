/*
 * Private helpers of a form that edits the data set StartUpTrans.DsTrans: table 0 holds one header
 * record, table 1 the grid GrdCt's detail rows, and tables 2 and 3 further related rows. Header
 * creation fills default values, can generate the key column, and switches the form to show the
 * period-count fields. Detail rows are added blank or copied from the last visible row. Grid edit
 * handlers keep gt_cl and gt_kh_ky in step with nguyen_gia, gt_da_kh and the period count in
 * txtso_ky_kh. V_Huy calls SysFunc.RollbackMadm, resets the header row to column defaults, leaves
 * edit mode and closes the form.
 */
using System;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;

using SmErrorLib;
using LorlaNor;
using SmDefine;
using JalroTra;
using JalroTra.ControlLib;
using LordeVik;
using SmVoucherLib;
using System.Data.SqlClient;

namespace GALMEVAN
{
    /// <summary>
    /// Interaction logic for FrmFATS.xaml
    /// </summary>
    public partial class FrmFATS : FormTrans
    {
        #region Private functions

        private void V_Huy()
        {
            // Passes the binding object and the table name to SysFunc.RollbackMadm before any
            // local state is reset.
            SysFunc.RollbackMadm(this.BindingSysObj, StartUp.sqlTableName);

            KbtsEditMode.Value = false;
            currActionTask = ActionTask.None;
            // Copying a fresh NewRow's ItemArray resets the first visible header row to its column
            // defaults in place, without removing it; the view must hold at least one row or the
            // indexer throws.
            StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row.ItemArray = StartUpTrans.DsTrans.Tables[0].NewRow().ItemArray;

            // Skipped while the form is already closing, so cancelling from inside a close does
            // not call Close again.
            if (!IsClosing) this.Close();
        }

        private DataTable DmtsInfo { get { return StartUpTrans.DsTrans.Tables[0]; } }

        
        /// <summary>
        /// Builds the single header row and adds it to table 0 only after every default is set.
        /// </summary>
        private void NewRowDmts()
        {
            DataRow row = StartUpTrans.DsTrans.Tables[0].NewRow();
            // The key column is generated only when option M_AUTO_LIST_NUM is "1"; otherwise it
            // stays empty for the user to fill.
            if (StartupBase.SysObj.GetOption("M_AUTO_LIST_NUM").ToString().Equals("1"))
            {
                //Increase_type=2
                if (!string.IsNullOrEmpty(StartUp.currSqlTableKey) && StartupBase.SysObj.DmdmInfo.Select("ma_dm like '" + StartUp.sqlTableName + "' and  increase_type = 2").Length > 0)
                {
                    // The incremented code is used only if it is non-empty and no longer than
                    // txtma_ts.MaxLength; otherwise the key stays empty and the next step applies.
                    string newCode = SysFunc.IncreaseCode(StartupBase.SysObj, StartUp.currSqlTableKey, StartUp.SqlTableKey, StartUp.sqlTableName);
                    if (!string.IsNullOrEmpty(newCode) && newCode.Length <= txtma_ts.MaxLength)
                        row[StartUp.SqlTableKey] = newCode;
                }
                // A new row's empty key reads as DBNull, whose ToString is empty, so GetNewMadm
                // fills the key whenever the increment step did not.
                if (string.IsNullOrEmpty(row[StartUp.SqlTableKey].ToString().Trim()))
                    row[StartUp.SqlTableKey] = SysFunc.GetNewMadm(StartupBase.SysObj, StartUp.sqlTableName);
            }
            row["ma_dvcs"] = StartupBase.SysObj.M_ma_dvcs;
            row["user_name0"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString().Trim();
            row["kieu_kh"] = 1;
            row["tong_sl"] = 0;
            row["nh_ts"] = "";

            // kieu_kh 1 goes with the period-count fields, so these are shown and the
            // total-quantity fields are hidden.
            txtso_ky_kh.Visibility = Visibility.Visible;
            txttong_sl.Visibility = Visibility.Collapsed;
            tblso_ky_kh.Visibility = Visibility.Visible;
            tbltong_sl.Visibility = Visibility.Collapsed;

            StartUpTrans.DsTrans.Tables[0].Rows.Add(row);
        }

        /// <summary>
        /// Adds a detail row to table 1 with zero amounts and no ngay_ct; isCopy only matters when
        /// the view already has rows.
        /// </summary>
        private void NewRowCtDmts(bool isCopy)
        {
            DataRow dr = StartUpTrans.DsTrans.Tables[1].NewRow();
            dr["ts0"] = "1";
            
            dr["nguyen_gia"] = "0";
            dr["gt_da_kh"] = "0";
            dr["gt_cl"] = "0";
            dr["gt_kh_ky"] = "0";
            dr["ngay_ct"] = DBNull.Value;
            if (isCopy && StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
            {
                dr["dien_giai"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0][StartUpTrans.M_LAN.Equals("V") ? "ten_tg_ts" : "ten_tg_ts2"];
                // Copies every column of the last row in view order, then the next lines clear
                // ma_nv and the four amounts, so only the remaining columns carry over.
                dr.ItemArray = StartUpTrans.DsTrans.Tables[1].DefaultView[StartUpTrans.DsTrans.Tables[1].DefaultView.Count - 1].Row.ItemArray;
                dr["ma_nv"] = "";
                dr["nguyen_gia"] = "0";
                dr["gt_da_kh"] = "0";
                dr["gt_cl"] = "0";
                dr["gt_kh_ky"] = "0";
            }
            // Set again after the copy, because ItemArray brought over the source row's ngay_ct.
            dr["ngay_ct"] = DBNull.Value;
            StartUpTrans.DsTrans.Tables[1].Rows.Add(dr);
        }

        /// <summary>
        /// Appends a row with ts0 "1" to table 2; returns false after logging if the add throws,
        /// for example on a constraint.
        /// </summary>
        private bool NewRowCtctts()
        {
            try
            {
                DataRow dr = StartUpTrans.DsTrans.Tables[2].NewRow();
                dr["ts0"] = "1";
                StartUpTrans.DsTrans.Tables[2].Rows.Add(dr);
                return true;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
                return false;
            }
        }

        /// <summary>
        /// Builds but does not add a row for table 3; the caller must add it. Year and period come
        /// from txtngay_mua through NgayTC, and the other fields from the first header row.
        /// </summary>
        private DataRow NewRowCtbpts()
        {
            DataRowView drTS = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            DataRow row = StartUpTrans.DsTrans.Tables[3].NewRow();
            row["ts0"] = "1";
            row["nam"] = NgayTC.GetYearOfDate(txtngay_mua.dValue);
            row["ky"] = NgayTC.GetPeriodOfDate(txtngay_mua.dValue);
            row["so_the_ts"] = drTS["so_the_ts"];
            row["ma_bpts"] = drTS["ma_bpts"];
            row["tk_ts"] = drTS["tk_ts"];
            row["tk_kh"] = drTS["tk_kh"];
            row["tk_cp"] = drTS["tk_cp"];
            row["ngay_kh"] = drTS["ngay_kh0"];
            row["ma_bpht"] = drTS["ma_bpht"];
            row["ma_vv"] = drTS["ma_vv"];
            row["user_id"] = drTS["user_id"];
            row["time"] = drTS["time"];
            row["date"] = drTS["date"];
            row["user_id0"] = drTS["user_id0"];
            row["time0"] = drTS["time0"];
            row["date0"] = drTS["date0"];
            return row;
        }

        #region Grid Event

        private bool GrdCt_AddNewRecord(object sender, EditModeEndedEventArgs e)
        {
            // Both arguments null marks a call from code, which gets a blank row; a real grid
            // event copies the last row. The result is always true.
            if (sender == null && e == null) 
                NewRowCtDmts(false);
            else 
                NewRowCtDmts(true);
            return true;
        }

        private void GrdCt_EditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            try
            {
                // Runs only in edit mode, with the active record inside table 1's view and no
                // deleted rows pending in table 1.
                if (this.IsEditMode && GrdCt.ActiveCell != null && 
                    StartUpTrans.DsTrans.Tables[1].DefaultView.Count > GrdCt.ActiveRecord.Index &&
                    StartUpTrans.DsTrans.Tables[1].GetChanges(DataRowState.Deleted) == null)
                {
                    switch (e.Cell.Field.Name)
                    {
                        case "ma_nv":
                            {
                                // A null value leaves ten_nv and ten_nv2 unchanged.
                                if (e.Editor.Value == null) return;
                                
                                //Get data search auto complate
                                JalroTra.AutoCompleteTextBox autoControl = ControlFunction.GetAutoCompleteControl(e.Editor as JalroTra.ControlHostEditor);
                                // RowResult holds the lookup row chosen in the auto-complete box;
                                // when it is null the names are not copied.
                                if (autoControl.RowResult != null)
                                {
                                    e.Cell.Record.Cells["ten_nv"].Value = autoControl.RowResult["ten_nv"];
                                    e.Cell.Record.Cells["ten_nv2"].Value = autoControl.RowResult["ten_nv2"];
                                }
                                break;
                            }
                        case "nguyen_gia":
                            {
                                decimal k = Convert.ToDecimal(e.Cell.Record.Cells["gt_kh_ky"].Value);
                                decimal x = Convert.ToDecimal(e.Cell.Record.Cells["nguyen_gia"].Value);
                                decimal kExit = Convert.ToDecimal(e.Cell.Record.Cells["gt_da_kh"].Value);
                                // Example: nguyen_gia 1200 and gt_da_kh 200 give gt_cl 1000; with
                                // 10 periods, M_PP_KH "2" gives gt_kh_ky 100, and any other value
                                // gives 120. A DBNull cell makes Convert.ToDecimal throw, and the
                                // catch logs it.
                                e.Cell.Record.Cells["gt_cl"].Value = x - kExit;
                                // With zero periods gt_kh_ky keeps its old value, which also
                                // avoids dividing by zero.
                                if (txtso_ky_kh.nValue != 0)
                                {
                                    if (BindingSysObj.GetOption("M_PP_KH").ToString().Equals("2"))
                                        e.Cell.Record.Cells["gt_kh_ky"].Value = SysFunc.Round((x - kExit) / txtso_ky_kh.nValue, StartUpTrans.M_ROUND);
                                    else
                                        e.Cell.Record.Cells["gt_kh_ky"].Value = SysFunc.Round(x / txtso_ky_kh.nValue, StartUpTrans.M_ROUND);
                                }
                            } break;
                        // Same recalculation as for nguyen_gia, because both inputs feed gt_cl and
                        // the per-period amount.
                        case "gt_da_kh":
                            {
                                decimal x = Convert.ToDecimal(e.Cell.Record.Cells["nguyen_gia"].Value);
                                decimal kExit = Convert.ToDecimal(e.Cell.Record.Cells["gt_da_kh"].Value);
                                e.Cell.Record.Cells["gt_cl"].Value = x - kExit;
                                if (txtso_ky_kh.nValue != 0)
                                {
                                    if (BindingSysObj.GetOption("M_PP_KH").ToString().Equals("2"))
                                        e.Cell.Record.Cells["gt_kh_ky"].Value = SysFunc.Round((x - kExit) / txtso_ky_kh.nValue, StartUpTrans.M_ROUND);
                                    else
                                        e.Cell.Record.Cells["gt_kh_ky"].Value = SysFunc.Round(x / txtso_ky_kh.nValue, StartUpTrans.M_ROUND);
                                }
                            } break;
                        case "gt_kh_ky":
                            {
                                decimal x = Convert.ToDecimal(e.Cell.Record.Cells["nguyen_gia"].Value);
                                decimal kExit = Convert.ToDecimal(e.Cell.Record.Cells["gt_da_kh"].Value);
                                decimal nguyenGiaKyKh = Convert.ToDecimal(e.Cell.Record.Cells["gt_kh_ky"].Value);
                                // A nonzero amount typed by the user is kept; only a zero is
                                // replaced by the computed amount, and only when kieu_kh is "1"
                                // and the period count is nonzero.
                                if (txtkieu_kh.Text.Equals("1") && txtso_ky_kh.nValue != 0 && nguyenGiaKyKh == 0)
                                {
                                    if (BindingSysObj.GetOption("M_PP_KH").ToString().Equals("2"))
                                        e.Cell.Record.Cells["gt_kh_ky"].Value = SysFunc.Round((x - kExit) / txtso_ky_kh.nValue, StartUpTrans.M_ROUND);
                                    else
                                        e.Cell.Record.Cells["gt_kh_ky"].Value = SysFunc.Round(x / txtso_ky_kh.nValue, StartUpTrans.M_ROUND);
                                }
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
        /// Uses the same guard as EditModeEnded, so so_ct is trimmed only on valid, non-deleted
        /// rows in edit mode.
        /// </summary>
        private void GrdCt_EditModeStarting(object sender, EditModeStartingEventArgs e)
        {
            if(this.IsEditMode && GrdCt.ActiveCell != null &&
                    StartUpTrans.DsTrans.Tables[1].DefaultView.Count > GrdCt.ActiveRecord.Index &&
                    StartUpTrans.DsTrans.Tables[1].GetChanges(DataRowState.Deleted) == null)
            {
                switch (e.Cell.Field.Name)
                {
                    // Trailing spaces in so_ct are removed before the editor opens, so the user
                    // edits the trimmed text.
                    case "so_ct": e.Cell.Value = e.Cell.Value.ToString().Trim(); break;
                    default: break;
                }
            }
        }
        #endregion
        #endregion
    }
}
