/*
 * Handles invoice-form actions on the current header row of StartUpTrans.DsTrans, where table 0
 * holds headers and table 1 holds detail lines. The actions are opening or clearing the linked
 * receipt voucher, recalculating totals, grid editing helpers, keyboard shortcuts and electronic
 * invoice release. Release runs through btnPhatHanh_Click: it fills dsPhatHanh from the stored
 * procedure named in StartUp.M_STORE_PH_HDDT and loads the unit's service settings into EInfo. It
 * then calls PreData, which reads ma_qs from dsPhatHanh and sets the CALMEVIA pattern fields,
 * before ProcessEI runs, so PreData must not run before dsPhatHanh is filled. Nearly every handler
 * reads DefaultView[0] of table 0, so each needs a visible header row.
 */
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Editors.Events;
using Infragistics.Windows.Themes;
using INSocthda.Components;


using SmDefine;
using CALMEVIA;
using JalroTra;
using JalroTra.ControlLib;

using static JalroTra.Sys;
using SmErrorLib;
using LorlaNor;
using SmReport;
using SmVoucherLib;
using System;
using static DalnoLio.DataExtensions;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;
using FA11Einvoice;
using System.Linq;

namespace INSocthda
{
    /// <summary>
    /// Interaction logic for FrmINSocthda.xaml
    /// </summary>
    public partial class FrmINSocthda : FormTrans
    {
        /// <summary>
        /// Opens the receipt linked to the invoice, or clears the link when that receipt is gone.
        /// When ma_ct_pt is "PT1" the receipt is looked up in ph41 and opened as "PT1". Any other
        /// value, blank included, is looked up in ph51 and opened as "BC1". lblstt_rec_pt_MouseDown
        /// also calls this with null arguments, which is possible because sender and e are never
        /// read.
        /// </summary>
        private void btnViewPT1_Click(object sender, RoutedEventArgs e)
        {
            // A blank stt_rec_pt means no receipt is linked, so there is nothing to open or clear.
            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pt"].ToString().Trim())) return;
            if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_ct_pt"].ToString().Trim().Equals("PT1"))
            {
                SqlCommand cmd = new SqlCommand();
                cmd.CommandText = "Select count(1) from ph41 WHERE stt_Rec = @stt_rec_pt";
                cmd.Parameters.Add(new SqlParameter("@stt_rec_pt", SqlDbType.VarChar)).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pt"].ToString();
                // count(1) comes back as an int, which the cast relies on; zero means the receipt
                // row no longer exists.
                if ((int)StartupBase.SysObj.ExcuteScalar(cmd) == 0)
                {
                    if(ExMessageBox.Show(693, "Phiếu thu không tồn tại, có xóa thông tin phiếu thu trên hóa đơn không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
                    {
                        cmd = new SqlCommand();
                        // One batch runs both statements: it blanks the three link columns on the
                        // ph81 header and resets tat_toan and stt_rec_tt on the cttt20 rows. Both
                        // parameters are given the header's stt_rec value.
                        cmd.CommandText = "UPDATE ph81 Set stt_rec_pt = '', so_ct_pt = '', ma_ct_pt = '' WHERE stt_rec = @stt_rec_pt; ";
                        cmd.CommandText += "UPDATE cttt20 Set tat_toan = 0, stt_rec_tt = '' WHERE stt_rec = @stt_rec";
                        cmd.Parameters.Add(new SqlParameter("@stt_rec_pt", SqlDbType.VarChar)).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                        cmd.Parameters.Add(new SqlParameter("@stt_rec", SqlDbType.VarChar)).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                        Sql.ExcuteNonQuery(cmd);
                        // Mirrors the database clear in the in-memory header, so the form shows no
                        // linked receipt without a reload.
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pt"] = "";
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_pt"] = "";
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_ct_pt"] = "";
                    }
                }
                else SysFunc.EditVoucherFromBrowse("PT1", StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pt"].ToString(), StartupBase.SysObj.M_ProcessName);
            }
            else
            {
                SqlCommand cmd = new SqlCommand();
                // Same check and clear as the "PT1" branch, except the lookup table is ph51 and
                // the voucher code opened is "BC1".
                cmd.CommandText = "Select count(1) from ph51 WHERE stt_Rec = @stt_rec_pt";
                cmd.Parameters.Add(new SqlParameter("@stt_rec_pt", SqlDbType.VarChar)).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pt"].ToString();
                if ((int)StartupBase.SysObj.ExcuteScalar(cmd) == 0)
                {
                    if(ExMessageBox.Show(693, "Phiếu thu không tồn tại, có xóa thông tin phiếu thu trên hóa đơn không?", MessageBoxButton.YesNo, MessageBoxImage.Question,MessageBoxResult.Yes) == MessageBoxResult.Yes)
                    {
                        cmd = new SqlCommand();
                        cmd.CommandText = "UPDATE ph81 Set stt_rec_pt = '', so_ct_pt = '', ma_ct_pt = '' WHERE stt_rec = @stt_rec_pt; ";
                        cmd.CommandText += "UPDATE cttt20 Set tat_toan = 0, stt_rec_tt = '' WHERE stt_rec = @stt_rec";
                        cmd.Parameters.Add(new SqlParameter("@stt_rec_pt", SqlDbType.VarChar)).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                        cmd.Parameters.Add(new SqlParameter("@stt_rec", SqlDbType.VarChar)).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                        Sql.ExcuteNonQuery(cmd);
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pt"] = "";
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_pt"] = "";
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_ct_pt"] = "";
                    }
                }
                else SysFunc.EditVoucherFromBrowse("BC1", StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pt"].ToString(), StartupBase.SysObj.M_ProcessName);
            }
        }

        /// <summary>
        /// Both actions are queued at Background priority, so they run after the selection change
        /// has been handled. The detail-lines grid is rebound to table 1's DefaultView only when
        /// the goods tab exists, is visible and is the selected tab.
        /// </summary>
        private void TabInfo_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (tabItemGopVt != null && tabItemGopVt.Visibility == Visibility.Visible && TabInfo.SelectedItem == tabItemGopVt)
                    grdctGopVt.UpdateDataSource(StartUpTrans.DsTrans.Tables[1].DefaultView);
            }), System.Windows.Threading.DispatcherPriority.Background);

            // Index 1 is the second tab. Its focus move is queued separately, so the rebinding
            // above does not depend on edit mode.
            if (TabInfo.SelectedIndex == 1 && IsInEditMode.Value)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    txtso_hd.Focus();
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// When the user leaves the ma_vt cell in edit mode, this resolves the chosen item and
        /// warehouse through their autocomplete editors and copies account values into the row. The
        /// item's tk_vt is applied first, and a non-blank warehouse tk_dl then overwrites it. Any
        /// exception is swallowed, so a failed lookup never stops the cell from deactivating.
        /// </summary>
        private void GrdCt_CellDeactivating(object sender, CellDeactivatingEventArgs e)
        {
            try
            {
                if (!IsInEditMode.Value)
                    return;

                var cell = e.Cell;
                var record = cell.Record as DataRecord;
                DataRowView dvRow = record.DataItem as DataRowView;
                // Reading fields of deleted or detached rows would throw, so those rows are
                // skipped.
                if (dvRow.Row.RowState == DataRowState.Deleted || dvRow.Row.RowState == DataRowState.Detached)
                    return;

                if (e.Cell.Field.Name != "ma_vt")
                    return;

                CellValuePresenter uie = CellValuePresenter.FromCell(e.Cell);
                if (uie == null || uie.Editor == null)
                    return;
                // The cell editor is expected to host an autocomplete control; if none is found,
                // nothing is copied.
                var combo = JalroTra.ControlLib.ControlFunction.GetAutoCompleteControl(uie.Editor as ControlHostEditor);
                if (combo == null)
                    return;
                // SearchInit is called before RowResult is read. A null RowResult leaves sua_tk_vt
                // and tk_vt untouched.
                combo.SearchInit();
                if (combo.RowResult != null)
                {
                    record.Cells["sua_tk_vt"].Value = combo.RowResult["sua_tk_vt"];
                    // The item's tk_vt is copied only when the row's sua_tk_vt is not "1" and the
                    // item's account is non-blank.
                    if (dvRow["sua_tk_vt"].ToString() != "1" && combo.RowResult["tk_vt"].ToString() != "") record.Cells["tk_vt"].Value = combo.RowResult["tk_vt"].ToString();
                }

                // The warehouse lookup runs even if the item lookup found nothing. If ma_kho_i has
                // no presenter, the resulting exception is caught below.
                var cellMakho = CellValuePresenter.FromCell(record.Cells["ma_kho_i"]);
                var comboMa = JalroTra.ControlLib.ControlFunction.GetAutoCompleteControl(cellMakho.Editor as ControlHostEditor);
                if (comboMa != null)
                {
                    comboMa.SearchInit();
                    if (comboMa.RowResult != null)
                    {
                        // A non-blank tk_dl wins over the item's account. For example, an item
                        // account A with warehouse tk_dl B sets both tk_vt and tk_vt_dmvt to B. A
                        // null or blank tk_dl leaves both cells as they were.
                        if (comboMa.RowResult["tk_dl"] != DBNull.Value && !string.IsNullOrEmpty(comboMa.RowResult["tk_dl"].ToString().Trim()))
                        {
                            record.Cells["tk_vt"].Value = comboMa.RowResult["tk_dl"].ToString();
                            record.Cells["tk_vt_dmvt"].Value = comboMa.RowResult["tk_dl"].ToString();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void txtMa_thue_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The trim is queued at Background priority, so it applies after the focus change the
            // preview event announces, not during it.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                txtMa_thue.Text = txtMa_thue.Text.Trim();
            }), System.Windows.Threading.DispatcherPriority.Background);

        }


        /// <summary>
        /// Ctrl+F3 calls UpdateQlHD(3). Ctrl+F8 calls UpdateQlHD(8) and, when that returns true,
        /// removes the current voucher from the loaded data. LoadButtonPhatHanh runs after every
        /// key press that reaches this handler, including unrelated keys.
        /// </summary>
        private void FormMain_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.F3) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                UpdateQlHD(3);
            }
            else if (Keyboard.IsKeyDown(Key.F8) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                // stt_rec is captured before the header row is removed, because the matching
                // detail lines are found with it afterwards.
                string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                if (UpdateQlHD(8))
                {
                    // If a receipt is linked, the user is asked whether to delete it as well, with
                    // No as the default answer.
                    if (!string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pt"].ToString().Trim()))
                        if (ExMessageBox.Show(391, "Hóa đơn đã được thanh toán, có muốn xóa phiếu thanh toán hay không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                            StartUp.DeletePT(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pt"].ToString().Trim(), StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_ct_pt"].ToString().Trim());

                    // DataFilter receives the first row's stt_rec while it still exists; row iRow
                    // is then removed.
                    StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString());
                    StartUpTrans.DsTrans.Tables[0].Rows.RemoveAt(iRow);
                    if (StartUpTrans.DsTrans.Tables[1].Rows.Count > 0)
                    {
                        // Detail lines are matched with a filter string built from the captured
                        // stt_rec, and each match is removed from table 1.
                        DataRow[] dr = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + stt_rec + "'");
                        foreach (DataRow _dr in dr)
                            StartUpTrans.DsTrans.Tables[1].Rows.Remove(_dr);
                    }
                    if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                    {
                        gbInv.txtNgay_ct.Text = "";
                        // If the removed row was the last one, iRow steps back by one. For
                        // example, with 3 rows and iRow 2, 2 rows remain, 2 > 1, so iRow becomes 1
                        // and that voucher is shown.
                        iRow = iRow > StartUpTrans.DsTrans.Tables[0].Rows.Count - 1 ? iRow - 1 : iRow;
                        StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                    }
                }
            }
            LoadButtonPhatHanh();
        }
        public override string GetLanguageString(string code, string language)
        {
            // Language text lookups are delegated to StartUp.
            return StartUp.GetLanguageString(code, language);
        }



        private void txtsd_hddt_yn_LostFocus(object sender, RoutedEventArgs e)
        {
            // Leaving the field empty in edit mode stores "0", so the field never stays blank.
            if (IsEditMode)
                if (string.IsNullOrEmpty(txtsd_hddt_yn.Text)) txtsd_hddt_yn.Text = "0";
        }

        /// <summary>
        /// Totals the current voucher's detail lines into the header, then runs the dependent
        /// update chain. Lines of other vouchers and deleted lines are skipped. Lines with km_ck
        /// not "0" and ma_loai not "90" count only toward t_sl_km, and their amounts are ignored.
        /// Lines with ma_loai "90" add quantity but subtract amounts. Example: line A with so_luong
        /// 2 and tien_nt2 100 (km_ck "0"), line B with so_luong 1 (km_ck "1"), and a "90" line with
        /// so_luong 1 and tien_nt2 30 give t_so_luong 3, t_sl_km 1 and t_tien_nt2 70.
        /// </summary>
        void Sum_all()
        {
            decimal t_tien2 = 0;
            decimal t_tien_nt2 = 0;
            decimal t_so_luong = 0;
            decimal t_sl_km = 0;
            string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
            foreach (DataRowView row in StartUpTrans.DsTrans.Tables[1].DefaultView)
            {
                if (row.Row.RowState == DataRowState.Deleted || row.Row.RowState == DataRowState.Detached)
                    continue;
                if (row["stt_rec"].ToString() != stt_rec) continue;
                string ma_loai = row["ma_loai"].ToString().Trim();
                string km_ck = row["km_ck"].ToString().Trim();
                if (km_ck != "0" && ma_loai != "90")
                    t_sl_km += row["so_luong"].ToDec();
                else
                {
                    t_so_luong += row["so_luong"].ToDec();
                    if (ma_loai == "90")
                    {
                        t_tien_nt2 -= row["tien_nt2"].ToDec();
                        t_tien2 -= row["tien2"].ToDec();
                    }
                    else
                    {
                        t_tien_nt2 += row["tien_nt2"].ToDec();
                        t_tien2 += row["tien2"].ToDec();
                    }
                }
            }
            // When the invoice currency is the base currency M_MA_NT0, the base total is set to
            // the foreign total so the two always match.
            if (gbInv.txtMa_nt.Text == Option.M_MA_NT0)
                t_tien2 = t_tien_nt2;
            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_so_luong"] = t_so_luong;
            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_sl_km"] = t_sl_km;
            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt2"] = t_tien_nt2;
            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien2"] = t_tien2;
            // The updates run only after the four totals are stored, so any of them reading header
            // fields sees the new values. UpdateThueKM comes after UpdateTienKM and
            // UpdateTienKM_NT and reads t_tien_km and t_tien_km_nt.
            UpdateTongThue();
            UpdateTienKM();
            UpdateTienKM_NT();
            UpdateThueKM();
            UpdateMoney_NT();
            UpdateMoney();
            UpdateTongTT_NT();
            UpdateTongTT();
        }

        /// <summary>
        /// Computes tax on the promotional amount, then the header totals tien_tc_nt and tien_tc.
        /// The tax is non-zero only when M_THUE_KM_CK or M_HANG_BT is 1. Example: t_tien_km 200000
        /// with thue_suat 10 gives t_thue_km 20000, rounded to M_ROUND places, and the foreign
        /// value is rounded to M_ROUND_NT.
        /// </summary>
        void UpdateThueKM()
        {
            decimal t_tien_km_nt = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_km_nt"], 0);
            decimal t_tien_km = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_km"], 0);
            decimal thue_suat = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["thue_suat"], 0);
            decimal t_thue_km_nt = 0;
            decimal t_thue_km = 0;
            if (StartUp.M_THUE_KM_CK == 1 || StartUp.M_HANG_BT == 1)
            {
                t_thue_km_nt = SysFunc.Round(t_tien_km_nt * thue_suat / 100, StartUpTrans.M_ROUND_NT);
                t_thue_km = SysFunc.Round(t_tien_km * thue_suat / 100, StartUpTrans.M_ROUND);
            }
            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue_km_nt"] = t_thue_km_nt;
            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue_km"] = t_thue_km;
            decimal t_tt_nt = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tt_nt"], 0);
            decimal t_tt = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tt"], 0);
            // tien_tc adds the total payable, the promotional amount and its tax. For example,
            // t_tt 1100000 plus 200000 plus 20000 gives 1320000.
            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tien_tc_nt"] = t_tt_nt + t_tien_km_nt + t_thue_km_nt;
            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tien_tc"] = t_tt + t_tien_km + t_thue_km;

        }

        /// <summary>
        /// In edit mode, Ctrl+Up and Ctrl+Down move the active record with MoveUp and MoveDown. The
        /// check needs exactly Control, so Ctrl+Shift does nothing. An active record that is not a
        /// DataRecord makes the cast throw, and the catch swallows that.
        /// </summary>
        private void GrdCt_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (!IsInEditMode.Value)
                return;
            try
            {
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
            catch (Exception)
            {
            }
        }

        #region Mo phieu thu
        private void lblstt_rec_pt_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only single clicks open the receipt, and only when BrowseHelper.DrillDownType is
            // "1".
            if (e.ClickCount > 1) return;
            if (BrowseHelper.DrillDownType != "1") return;
            btnViewPT1_Click(null, null);
        }
        #endregion
        
        public void PreData()
        {
            // Reads the invoice pattern and serial for ma_qs, taken from the first visible row of
            // dsPhatHanh table 0. despattern is built in Vietnamese when M_LAN is "V" and in
            // English otherwise.
            SqlCommand cmd = new SqlCommand("SELECT mau_hd, so_seri FROM dmqs where ma_qs=@ma_qs");
            cmd.Parameters.Add("@ma_qs", SqlDbType.Char).Value = dsPhatHanh.Tables[0].DefaultView[0]["ma_qs"].ToString().Trim();
            DataTable dt = Sql.ExcuteReader(cmd).Tables[0];
            // If ma_qs has no dmqs row, the previous pattern, serial and despattern are kept and
            // still pushed to CALMEVIA.
            if (dt.Rows.Count > 0)
            {
                pattern = dt.Rows[0]["mau_hd"].ToString().Trim();
                serial = dt.Rows[0]["so_seri"].ToString().Trim();
                despattern = M_LAN.Equals("V") ? $" theo mẫu số {pattern}, ký hiệu {serial}" : $" according to pattern {pattern}, serial {serial}";
            }
            CALMEVIA.CALMEVIA.pattern = pattern;
            CALMEVIA.CALMEVIA.serial = serial;
            CALMEVIA.CALMEVIA.despattern = despattern;
        }

        /// <summary>
        /// Releases the electronic invoice for the current voucher. After CALMEVIA.Run,
        /// checkVoucherEdit with mode 2 is tried; a true result shows the pending-edit list and
        /// stops. Otherwise the release data is loaded, and the unit's account settings and the
        /// status are checked before ProcessEI runs.
        /// </summary>
        private void btnPhatHanh_Click(object sender, RoutedEventArgs e)
        {
            CALMEVIA.CALMEVIA.Run();
            if (CALMEVIA.CALMEVIA.checkVoucherEdit("HDA", StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim(), StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"].ToString().Trim(), 2))
            {
                CALMEVIA.CALMEVIA.showListVoucherEdit(2);
            }
            else
            {
                // load data phat hanh
                var phFilterDT = new DataTable();
                // This table keeps the exact arguments sent to the procedure, as one row. It is
                // appended to dsPhatHanh after the procedure's own tables, so the release call
                // gets them together.
                phFilterDT.Columns.Add("text", typeof(string));
                phFilterDT.Columns.Add("ma_ct", typeof(string));
                phFilterDT.Columns.Add("PhFilter", typeof(string));
                phFilterDT.Columns.Add("isRep", typeof(string));
                phFilterDT.Columns.Add("CtFilter", typeof(string));
                phFilterDT.Columns.Add("GtFilter", typeof(string));
                phFilterDT.Columns.Add("lst_stt_rec", typeof(string));
                // The procedure name is the part of M_STORE_PH_HDDT before the first ';'.
                var command = new SqlCommand("exec " + StartUp.M_STORE_PH_HDDT.Split(';')[0] + " @ma_ct, @PhFilter,@isRep, @CtFilter, @GtFilter");
                command.Parameters.Add("@ma_ct", SqlDbType.Char).Value = "HDA";
                // PhFilter is a SQL condition text built from stt_rec and passed as a parameter
                // value; the procedure decides how to apply it.
                command.Parameters.Add("@PhFilter", SqlDbType.NVarChar, 4000).Value = string.Format(" stt_rec = '{0}'", StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim());
                int rep = 0;
                var repCommand = new SqlCommand("SELECT COUNT(*) FROM dmhdtt WHERE stt_rec1 = @stt_rec1");
                repCommand.Parameters.Add("@stt_rec1", SqlDbType.VarChar).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                // rep counts dmhdtt rows whose stt_rec1 is this voucher. TryParse leaves 0 if the
                // result cannot be parsed.
                int.TryParse(StartupBase.SysObj.ExcuteScalar(repCommand).ToString().Trim(), out rep);
                command.Parameters.Add("@isRep", SqlDbType.Int).Value = rep;
                command.Parameters.Add("@CtFilter", SqlDbType.NVarChar, 4000).Value = "1=1";
                command.Parameters.Add("@GtFilter", SqlDbType.NVarChar, 4000).Value = "1=1";
                // The row repeats the values sent to the procedure, and lst_stt_rec is left empty.
                phFilterDT.Rows.Add(new object[] { command.CommandText, "HDA", string.Format(" stt_rec = '{0}'", StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim()), rep, "1=1", "1=1", "" });
                dsPhatHanh = Sql.ExcuteReader(command);
                dsPhatHanh.Tables.Add(phFilterDT);
                if (dsPhatHanh.Tables[0].Rows.Count > 0)
                {
                    // The first result row gets tag 1. AcceptChanges then marks every row
                    // Unchanged, so the flag is not held as a pending edit.
                    dsPhatHanh.Tables[0].Rows[0]["tag"] = 1;
                    dsPhatHanh.AcceptChanges();
                }
                else
                {
                    // With no release rows, checkVoucherEdit is tried once more, and the method
                    // returns either way.
                    if (CALMEVIA.CALMEVIA.checkVoucherEdit("HDA", StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim(), StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"].ToString().Trim(), 2))
                    {
                        CALMEVIA.CALMEVIA.showListVoucherEdit(2);
                        return;
                    }
                    else return;
                }
                // The currency table is added last, so table order is procedure results, then the
                // filter table, then currencies.
                dsPhatHanh.Tables.Add(StartUp.GetDmnt());
                dsPhatHanh.AcceptChanges();
                command = new SqlCommand();
                command.CommandText = "EXEC inforConnectService @ma_dvcs";
                command.Parameters.Add("@ma_dvcs", SqlDbType.Char).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"].ToString().Trim();
                DataSet dsInfo = Sql.ExcuteReader(command);
                // The missing-account message ends the method. Processing does not continue to the
                // status check below.
                if (dsInfo.Tables[0].Rows.Count == 0)
                {
                    ExMessageBox.Show(3011, $"Đơn vị [{StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"].ToString().Trim()}] chưa khai báo tài khoản hóa đơn điện tử!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                else
                {
                    // The EInfo service link, proxy and unit are set before Load reads the unit's
                    // settings from dsInfo.
                    EInfo.urlFastService = StartupBase.SysObj.GetSysVar("M_LINK_HDDT").ToString().Trim();
                    EInfo.proxyServer = StartupBase.SysObj.GetOption("M_PROXY_SERVER").ToString().Trim();
                    EInfo.Unit = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"].ToString().Trim();
                    EInfo.Load(dsInfo);
                }
                // Status "0" on the first row combined with rep exactly 1 is rejected. Every other
                // combination goes on to release.
                if (dsPhatHanh.Tables[0].Rows[0]["tinh_trang_hddt"].ToString().Trim().Equals("0") && rep == 1)
                {
                    ExMessageBox.Show(4454, "Quy trình phát hành hóa đơn không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    // PreData must run first, because ProcessEI relies on the CALMEVIA pattern
                    // fields it sets. The voucher is then refreshed and the buttons are reloaded
                    // to show the new state.
                    PreData();
                    CALMEVIA.CALMEVIA.ProcessEI(2, dsPhatHanh, StartUp.Type_HD);
                    StartUp.refresh(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString());
                    LoadButtonPhatHanh();
                }
            }
        }

        /// <summary>
        /// Returns the dvt and dvt_hai units of the first dmvt row matching ma_vt. Both elements
        /// stay null when nothing matches, and a null ma_vt is queried as an empty string.
        /// </summary>
        public string[] getDVT_dmvt(string ma_vt)
        {
            string[] part = new string[2];
            string query = "SELECT * FROM dmvt WHERE ma_vt = @ma_vt";
            SqlCommand cmd = new SqlCommand(query);
            cmd.Parameters.Add("@ma_vt", SqlDbType.VarChar).Value = ma_vt ?? "";
            DataTable dt = Sql.ExcuteReader(cmd).Tables[0];
            if (dt.Rows.Count > 0)
            {
                part[0] = dt.Rows[0]["dvt"].ToString();
                part[1] = dt.Rows[0]["dvt_hai"].ToString();
            }
            return part;
        }

        private void btnHuyHDDT_Click(object sender, RoutedEventArgs e)
        {
            // The two cancel buttons differ only in the flag passed to HuyHDDT.
            HuyHDDT(true);
        }

        private void btnHuyHDDT1_Click(object sender, RoutedEventArgs e)
        {
            HuyHDDT(false);
        }
        
        /// <summary>
        /// Returns true as soon as any row whose tag parses as true fails either date check. The
        /// first check uses the row's ma_ct and "1"; the second uses only the date. The result is
        /// false when no rows are tagged or all pass, and ngay_ct must parse as a date or
        /// DateTime.Parse throws.
        /// </summary>
        bool check_CT_KS(DataSet ds)
        {
            bool tag = false;
            var dr = ds.Tables[0].Select().Where(x => bool.Parse(x["tag"].ToString())).ToList();
            if (dr.Count > 0)
            {
                foreach (var row in dr)
                {
                    DateTime ngay_ct = DateTime.Parse(row["ngay_ct"].ToString().Trim());
                    if (!SysFunc.CheckValidNgayKs(StartupBase.SysObj, ngay_ct, row["ma_ct"].ToString().Trim(), "1"))
                    {
                        tag = true;
                        break;
                    }
                    if (!SysFunc.CheckValidNgayKs(StartupBase.SysObj, ngay_ct))
                    {
                        tag = true;
                        break;
                    }
                }    
            }
            return tag;
        }
    }

}
