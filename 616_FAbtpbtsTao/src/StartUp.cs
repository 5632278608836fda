/*
 * Runs the module. Run reads system settings and shows StartFrm modally; when that window ends
 * hidden, the static nam, ky, ky2 and Ma_dvcs feed the configured stored procedure, whose last two
 * tables fill a master/detail FormBrowse2. The static cmd keeps that query, so oBrowse_CTRL_R can
 * run it again to refresh the grids after each action. The actions work on rows whose tag column
 * is checked: F4 creates PK5 entries through FAbtpbts_Tao_F4 after FrmTaobt confirms the
 * numbering, F8 deletes the ct00 detail and then the master through FAbtpbts_Tao_F8, and the F7
 * event hands the rows to FrmIn for printing. Each action first commits the grid's pending edit,
 * so it reads the latest tag values.
 */
namespace FAbtpbts_Tao
{
    using JalroTra;
    using LorlaNor;
    using LorlaNor.SM.FormBrowse2;
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;

    public class StartUp : StartupBase
    {
        /// <summary>
        /// The one browse window shared by every handler here and by FrmTaobt, which edits its
        /// grid's table directly.
        /// </summary>
        public static FormBrowse2 oBrowse;
        public static DateTime M_NGAY_KY1;
        public static string titleWindow = string.Empty;
        /// <summary>
        /// Book-closing date; F4 refuses to create entries for a period that starts on or before
        /// it.
        /// </summary>
        public static DateTime M_NGAY_DONG_SO;
        public static int M_User_Id = 0;
        public static string M_MA_DVCS = "";
        public static DataTable dt = new DataTable();
        public static DataSet ds = new DataSet();
        /// <summary>
        /// Holds the browse query built in Run. oBrowse_CTRL_R runs it again unchanged, so its text
        /// and parameters must stay as they are while the browse is open.
        /// </summary>
        public static SqlCommand cmd = new SqlCommand();
        public static DataTable dt_tong = new DataTable();
        public static DataRow CommandInfo;
        public static string M_IP_TIEN, M_IP_TIEN_NT;
        /// <summary>
        /// Year and period range sent to the browse query; F4 and oBrowse_F8 also check nam and ky
        /// against the closing date.
        /// </summary>
        public static decimal nam, ky, ky2;
        public static string Ma_dvcs;
        private string strBrowse = "";

        public override void Run()
        {
            Namespace = "FAbtpbts_Tao";
            // This row supplies the titles (bar, bar2), the procedure name (store_proc) and the
            // grid layouts (VBrowse1, EBrowse1).
            CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
            M_MA_DVCS = SysObj.M_ma_dvcs.ToString();
            M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            M_NGAY_DONG_SO = (DateTime)SysObj.GetSysVar("M_NGAY_DONG_SO");
            // Parsed as a 16-bit value, so an id above 32767 throws OverflowException.
            M_User_Id = Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString());
            M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
            M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();

            // An M_LAN of "V" selects the bar column; any other language uses bar2.
            if (M_LAN.Equals("V"))
            {
                titleWindow = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
            }
            else
            {
                titleWindow = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
            }

            StartFrm win = new StartFrm();
            win.Title = titleWindow;
            win.ShowDialog();
            // A hidden StartFrm is the signal to continue; closing it any other way ends Run
            // without loading anything.
            if (win.Visibility == Visibility.Hidden)
            {
                // The procedure name comes from CommandInfo and goes into the command text, while
                // the values are passed as parameters.
                cmd.CommandText = "Exec " + CommandInfo["store_proc"] + " @Nam, @ky,@ky2, @Ma_dvcs";
                // Clearing keeps the static command at exactly these four parameters.
                cmd.Parameters.Clear();
                cmd.Parameters.Add("@Nam", SqlDbType.Decimal).Value = nam;
                cmd.Parameters.Add("@ky", SqlDbType.Decimal).Value = ky;
                cmd.Parameters.Add("@ky2", SqlDbType.Decimal).Value = ky2;
                cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = Ma_dvcs;
                ds = SysObj.ExcuteReader(cmd);
                // The procedure must return at least two tables: the last one feeds the detail
                // grid and the one before it the master grid.
                DataTable dtDetail = ds.Tables[ds.Tables.Count - 1];
                DataTable dtM = ds.Tables[ds.Tables.Count - 2];
                if (M_LAN == "V")
                {
                    strBrowse = CommandInfo["VBrowse1"].ToString().Trim();
                }
                else
                {
                    strBrowse = CommandInfo["EBrowse1"].ToString().Trim();
                }
                // Splits the layout string on '|'. For example, "A|B" gives A for the detail
                // layout and B for the master layout; a string with fewer than two parts throws
                // IndexOutOfRangeException.
                string[] strArr = strBrowse.Split('|');
                string M_TABLE_Ct = strArr[0];
                string M_TABLE = strArr[1];
                // The last argument names ky, ma_dvcs, tk_kh and tk_cp, columns that F4 and F8
                // also read from each tagged row.
                oBrowse = new FormBrowse2(SysObj, dtM.DefaultView, dtDetail.DefaultView, M_TABLE_Ct, M_TABLE, "ky;ma_dvcs;tk_kh;tk_cp");

                // frmBrw_PreviewKeyDown handles Esc, tagging, F4 and F8; F7 and Ctrl+R arrive as
                // FormBrowse2 events.
                oBrowse.frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);
                oBrowse.F7 += new FormBrowse2.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new FormBrowse2.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.frmBrw.Title = titleWindow;

                // The create and delete buttons are added only when the toolbar has a tbReport
                // element.
                var itemReport = oBrowse.frmBrw.ToolBar.FindName("tbReport");
                if (itemReport != null)
                {
                    var tb = itemReport as ToolBar;
                    var tNew = new ToolBarButton();
                    tNew.BorderBrush = Brushes.Transparent;
                    tNew.Name = "btnMoi";
                    tNew.Text = "Tạo bút toán";
                    tNew.ToolTip = "F4";
                    tNew.ImagePath = @"Images\AddNew.png";
                    tNew.Click += newButton_Click;
                    // Trace on an original list a0, a1, a2, a3: inserting New at 1 gives a0, New,
                    // a1, a2, a3; inserting Delete at 4 gives a0, New, a1, a2, Delete, a3;
                    // removing index 2 then drops a1. The toolbar needs at least three items
                    // before these inserts, or Insert(4) throws.
                    tb.Items.Insert(1, tNew);

                    var tDelete = new ToolBarButton();
                    tDelete.BorderBrush = Brushes.Transparent;
                    tDelete.Name = "btnXoa";
                    tDelete.Text = "Xóa bút toán";
                    tDelete.ToolTip = "F8";
                    tDelete.ImagePath = @"Images\Delete.png";
                    tDelete.Click += delButton_Click;
                    tb.Items.Insert(4, tDelete);
                    tb.Items.RemoveAt(2);
                }

                oBrowse.frmBrw.LanguageID = "FAbtpbts_Tao_1";
                // Blocks until the browse closes; meanwhile all the work happens in the event
                // handlers.
                oBrowse.ShowDialog();

                // Inside the ZalnoVel host the application keeps running. Run standalone, it
                // shuts down once the browse closes.
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Runs numbered procedure 5 of the FAbtpbts_Tao group with the current year, periods and
        /// unit, then reports completion and refreshes the grids.
        /// </summary>
        private void calculateButton_Click(object sender, RoutedEventArgs e)
        {
            SqlCommand sqlCmd = new SqlCommand();
            sqlCmd.CommandText = "Exec [dbo].[FAbtpbts_Tao];5 " + " @Nam, @ky,@ky2, @Ma_dvcs";
            sqlCmd.Parameters.Add("@Nam", SqlDbType.Decimal).Value = nam;
            sqlCmd.Parameters.Add("@ky", SqlDbType.Decimal).Value = ky;
            sqlCmd.Parameters.Add("@ky2", SqlDbType.Decimal).Value = ky2;
            sqlCmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = Ma_dvcs;
            ds = SysObj.ExcuteReader(sqlCmd);
            ExMessageBox.Show(256, SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            oBrowse_CTRL_R(null, null);
        }

        /// <summary>
        /// Ending the cell edit and updating the active record pushes the last checkbox change into
        /// the DataView before the tagged rows are collected.
        /// </summary>
        private void oBrowse_F7(object sender, EventArgs e)
        {
            if (oBrowse.DataGrid.ActiveCell != null)
                oBrowse.DataGrid.ActiveCell.EndEditMode();

            if (oBrowse.DataGrid.ActiveRecord != null)
                (oBrowse.DataGrid.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).Update();

            var dt = oBrowse.DataGrid.DataSource as DataView;
            var Rows = dt.Cast<DataRowView>().Where(x => (bool)x["tag"]).ToArray();
            if (Rows.Length == 0)
            {
                ExMessageBox.Show(16, SysObj, "Phải đánh dấu trước khi thực hiện chức năng này!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // FrmIn prints the tagged rows. Afterwards the tags are cleared whether or not
            // anything printed, and AcceptChanges keeps those tag edits from remaining as pending
            // row changes.
            var FrmIn = new FrmIn { Rows = Rows };
            FrmIn.ShowDialog();

            foreach (var r in Rows)
            {
                r["tag"] = false;
            }
            dt.Table.AcceptChanges();
        }

        /// <summary>
        /// Runs the stored browse query again and rebinds both grids, so unsaved grid state such as
        /// tags is replaced by fresh data.
        /// </summary>
        private void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            ds = SysObj.ExcuteReader(cmd);
            DataTable dtDetail = ds.Tables[ds.Tables.Count - 1];
            DataTable dtM = ds.Tables[ds.Tables.Count - 2];
            oBrowse.frmBrw.oBrowse.DataSource = dtM.DefaultView;
            oBrowse.frmBrw.oBrowseCt.DataSource = dtDetail.DefaultView;
            // Clears the summary definitions on both grids before UpdateSumaryFields rebuilds them
            // for the new data.
            oBrowse.frmBrw.oBrowse.DefaultFieldLayout.SummaryDefinitions.Clear();
            oBrowse.frmBrw.oBrowseCt.DefaultFieldLayout.SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();

            // Queued at background priority so the first record becomes active after the grid has
            // built its records for the new source.
            oBrowse.DataGrid.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                  new Action(() =>
                                  {
                                      if (oBrowse.DataGrid.Records.Count > 0) { oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[0]; }
                                  }));
        }

        /// <summary>
        /// F8 deletes, per marked row: the row's PK5 detail rows in ct00 first, then the master
        /// through FAbtpbts_Tao_F8.
        /// </summary>
        private void delButton_Click(object sender, RoutedEventArgs e)
        {
            if (oBrowse.DataGrid.ActiveCell != null)
                oBrowse.DataGrid.ActiveCell.EndEditMode();

            if (oBrowse.DataGrid.ActiveRecord != null)
                (oBrowse.DataGrid.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).Update();

            var dt = oBrowse.DataGrid.DataSource as DataView;
            var Rows = dt.Cast<DataRowView>().Where(x => (bool)x["tag"]).ToArray();
            if (Rows.Length == 0)
            {
                ExMessageBox.Show(16, SysObj, "Phải đánh dấu trước khi thực hiện chức năng này!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            if (ExMessageBox.Show(17, SysObj, "Có chắc chắn xóa không?", "", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.No) == MessageBoxResult.No)
                return;

            var commandDel = new SqlCommand();
            commandDel.CommandText =
                "Exec [dbo].[FAbtpbts_Tao_F8] @Nam, @ky, @ma_dvcs, @tk_no, @tk_co";
            // These parameters are created once, and each tagged row overwrites the year, period,
            // unit, @tk_no (from tk_cp) and @tk_co (from tk_kh).
            commandDel.Parameters.Add("@Nam", SqlDbType.Decimal).Value = nam;
            commandDel.Parameters.Add("@ky", SqlDbType.Decimal).Value = ky;
            commandDel.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = "";
            commandDel.Parameters.Add("@tk_no", SqlDbType.VarChar).Value = "";
            commandDel.Parameters.Add("@tk_co", SqlDbType.VarChar).Value = "";

            foreach (var r in Rows)
            {
                commandDel.Parameters["@Nam"].Value = r["nam"].ToString().Trim();
                commandDel.Parameters["@ky"].Value = r["ky"].ToString().Trim();
                commandDel.Parameters["@ma_dvcs"].Value = r["ma_dvcs"].ToString().Trim();
                commandDel.Parameters["@tk_no"].Value = r["tk_cp"].ToString().Trim();
                commandDel.Parameters["@tk_co"].Value = r["tk_kh"].ToString().Trim();

                // A new command for each row, because its parameters are added rather than
                // overwritten.
                var sqlCmd = new SqlCommand();

                DateTime dtendOfPeriod, dtstartOfPeriod;
                // The period bounds come from the row's own nam and ky, not from the module's
                // selected period; values outside the Int16 range throw.
                dtstartOfPeriod = NgayTC.StartOfPeriod(Convert.ToInt16(r["nam"]), Convert.ToInt16(r["ky"]));
                dtendOfPeriod = NgayTC.EndOfPeriod(Convert.ToInt16(r["nam"]), Convert.ToInt16(r["ky"]));

                // Trimming both columns in SQL also matches codes stored with padding, such as
                // "PK5 ".
                sqlCmd.CommandText = "delete from ct00 where(ngay_ct between @ngay_ct1 and @ngay_ct2) and (LTRIM(RTRIM(ma_ct)) = @ma_ct) and (LTRIM(RTRIM(stt_rec)) = @stt_rec)";
                sqlCmd.Parameters.Add("@ngay_ct1", SqlDbType.DateTime).Value = dtstartOfPeriod;
                sqlCmd.Parameters.Add("@ngay_ct2", SqlDbType.DateTime).Value = dtendOfPeriod;
                sqlCmd.Parameters.Add("@ma_ct", SqlDbType.Char).Value = "PK5";
                sqlCmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = r["stt_rec"].ToString().Trim();
                SysObj.ExcuteNonQuery(sqlCmd); //for detail

                SysObj.ExcuteNonQuery(commandDel); //for master
            }
            ExMessageBox.Show(256, SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK,
                        MessageBoxImage.Asterisk);
            oBrowse_CTRL_R(null, null);
        }

        private void newButton_Click(object sender, RoutedEventArgs e)
        {
            if (oBrowse.DataGrid.ActiveCell != null)
                oBrowse.DataGrid.ActiveCell.EndEditMode();

            if (oBrowse.DataGrid.ActiveRecord != null)
                (oBrowse.DataGrid.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).Update();

            var dt = oBrowse.DataGrid.DataSource as DataView;
            var Rows = dt.Cast<DataRowView>().Where(x => (bool)x["tag"]).ToArray();
            if (Rows.Length == 0)
            {
                ExMessageBox.Show(16, SysObj, "Phải đánh dấu trước khi thực hiện chức năng này!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            int ngay_dong_so_m = M_NGAY_DONG_SO.Month;
            int ngay_dong_so_y = M_NGAY_DONG_SO.Year;

            DateTime dtstartOfPeriod, dtendOfPeriod;
            // The closing check uses the module's selected period, not each row's own period.
            dtstartOfPeriod = NgayTC.StartOfPeriod((int)nam, (int)ky);
            dtendOfPeriod = NgayTC.EndOfPeriod((int)nam, (int)ky);

            // Refuses when the closing date falls on or after the start of that period, even if
            // only part of the period is closed.
            if (dtstartOfPeriod <= M_NGAY_DONG_SO)
            {
                ExMessageBox.Show(1620, SysObj, "Số liệu đã khóa sổ không kết chuyển được!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // Joins the stt_rec values of tagged rows that have a non-blank key with commas, for
            // example "A1,A2". The next three lines take the first non-blank value among the
            // tagged rows and serve as fallbacks further down.
            var so_ctdell = string.Join(",", Rows.Where(x => x["stt_rec"].ToString().Trim() != "").Select(x => x["stt_rec"].ToString()).ToArray());
            var dien_giaiN = Rows.Where(x => x["dien_giai"].ToString().Trim() != "").Select(x => x["dien_giai"].ToString()).FirstOrDefault();
            var ma_qs_set = Rows.Where(x => x["ma_qs"].ToString().Trim() != "").Select(x => x["ma_qs"].ToString()).FirstOrDefault();
            var so_ctN = Rows.Where(x => x["so_ct"].ToString().Trim() != "").Select(x => x["so_ct"].ToString()).FirstOrDefault();

            if (so_ctdell != "")
            {
                var commandSel = new SqlCommand();
                // Looks for PK5 entries in ct00 whose stt_rec is in that list. If any exist, the
                // user is asked whether to allocate again, and No stops before anything is
                // created.
                commandSel.CommandText = "select stt_rec from ct00 where ma_ct = @ma_ct AND dbo.InList(stt_rec, @stt_recs, ',') = 1";
                commandSel.Parameters.Add("@ngay_ct1", SqlDbType.DateTime).Value = dtstartOfPeriod;
                commandSel.Parameters.Add("@ngay_ct2", SqlDbType.DateTime).Value = dtendOfPeriod;
                commandSel.Parameters.Add("@ma_ct", SqlDbType.Char).Value = "PK5";
                commandSel.Parameters.Add("@stt_recs", SqlDbType.VarChar).Value = so_ctdell;
                DataTable test = SysObj.ExcuteReader(commandSel).Tables[0];

                if (test.Rows.Count > 0)
                {
                    String message = string.Format("{0:00}", test.Rows[0][0]);
                    if (ExMessageBox.Show(1625, SysObj, "Các bút toán phân bổ như vậy đã có. Có phân bổ lại không?", "", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.No) == MessageBoxResult.No)
                        return;
                }
            }

            string ma_qs = "", so_ct = "", dien_giai = "";
            // Picks the tagged row with the lowest so_ct by text comparison, not numeric, and
            // skips blank numbers. If the first tagged row has a blank so_ct it is kept, because
            // any text compares above an empty string.
            var MinSoCT = Rows[0];
            foreach (var r in Rows)
            {
                if (r["so_ct"].ToString().Trim() == "") continue;
                if (r["so_ct"].ToString().CompareTo(MinSoCT["so_ct"].ToString()) < 0)
                    MinSoCT = r;
            }

            ma_qs = MinSoCT["ma_qs"].ToString().Trim();
            so_ct = MinSoCT["so_ct"].ToString().Trim();
            dien_giai = MinSoCT["dien_giai"].ToString().Trim();
            // A blank series or description falls back first to the grid's active row, then to the
            // first non-blank value among the tagged rows.
            if (oBrowse.DataGrid.ActiveDataItem != null)
            {
                var active = oBrowse.DataGrid.ActiveDataItem as DataRowView;
                if (ma_qs == "") ma_qs = active["ma_qs"].ToString().Trim();
                if (dien_giai == "") dien_giai = active["dien_giai"].ToString().Trim();
            }
            if (ma_qs == "") ma_qs = ma_qs_set;
            if (dien_giai == "") dien_giai = dien_giaiN;
            var frmTaobt = new FrmTaobt();
            frmTaobt.txtMa_qs.Text = ma_qs;
            frmTaobt.txtso_ct1.Text = so_ct;
            frmTaobt.txtdien_giai.Text = dien_giai;
            frmTaobt.Rows = Rows;

            frmTaobt.ShowDialog();
            // Continues only after OK in FrmTaobt. The series and description typed there are
            // used, while the voucher numbers come from the numbering values it loaded rather than
            // from its number box.
            if (!frmTaobt.isOk)
                return;

            SqlCommand sqlCmd = new SqlCommand();

            sqlCmd.CommandText =
                "Exec [dbo].[FAbtpbts_Tao_F4] @Nam, @ky, @ma_dvcs, @tk_no, @tk_co, @ma_qs, @so_ct, @ngay_ct, @dien_giai, @User_id";
            sqlCmd.Parameters.Add("@Nam", SqlDbType.Decimal).Value = nam;
            sqlCmd.Parameters.Add("@ky", SqlDbType.Decimal).Value = ky;
            sqlCmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = "";
            sqlCmd.Parameters.Add("@tk_no", SqlDbType.VarChar).Value = "";
            sqlCmd.Parameters.Add("@tk_co", SqlDbType.VarChar).Value = "";
            sqlCmd.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = frmTaobt.txtMa_qs.Text.Trim();
            sqlCmd.Parameters.Add("@so_ct", SqlDbType.VarChar).Value = "";
            sqlCmd.Parameters.Add("@ngay_ct", SqlDbType.SmallDateTime).Value = DBNull.Value;
            sqlCmd.Parameters.Add("@dien_giai", SqlDbType.NVarChar).Value = frmTaobt.txtdien_giai.Text;
            sqlCmd.Parameters.Add("@User_id", SqlDbType.VarChar).Value = M_User_Id;

            // Numbers count up from So_ct_num. For example, So_ct_num 7 with three rows gives 7, 8
            // and 9, each formatted with So_ct_format, trimmed and left-padded to So_ct_length.
            int indexT = 0;
            double So_ct_ii = 0;
            foreach (var r in Rows)
            {
                So_ct_ii = frmTaobt.So_ct_num + indexT++;
                so_ct = string.Format(frmTaobt.So_ct_format, So_ct_ii);
                so_ct = so_ct.Trim().PadLeft(frmTaobt.So_ct_length);

                sqlCmd.Parameters["@Nam"].Value = r["nam"].ToString().Trim();
                sqlCmd.Parameters["@ky"].Value = r["ky"].ToString().Trim();
                // Each entry is dated at the end of the row's own period.
                sqlCmd.Parameters["@ngay_ct"].Value = NgayTC.EndOfPeriod(Convert.ToInt16(r["nam"]), Convert.ToInt16(r["ky"]));
                sqlCmd.Parameters["@ma_dvcs"].Value = r["ma_dvcs"].ToString().Trim();
                sqlCmd.Parameters["@tk_no"].Value = r["tk_cp"].ToString().Trim();
                sqlCmd.Parameters["@tk_co"].Value = r["tk_kh"].ToString().Trim();
                sqlCmd.Parameters["@so_ct"].Value = so_ct;

                SysObj.ExcuteNonQuery(sqlCmd);

            }
            ExMessageBox.Show(256, SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            oBrowse_CTRL_R(null, null);

        }

        /// <summary>
        /// Esc closes the browse and stops further handling. Ctrl+A tags every row and Ctrl+U
        /// untags every row. Space without modifiers toggles the active row and is marked handled
        /// so the grid does not act on it. F4 and F8 without modifiers create or delete entries.
        /// </summary>
        private void frmBrw_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                (sender as Window).Close();
                return;
            }
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (Keyboard.IsKeyDown(Key.A)) SelectAll(true);
                if (Keyboard.IsKeyDown(Key.U)) SelectAll(false);
            }
            if (Keyboard.Modifiers == ModifierKeys.None && Keyboard.IsKeyDown(Key.Space)) { e.Handled = true; SelectEntry(); }
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                switch (e.Key)
                {
                    case Key.F4: newButton_Click(null, null); break;
                    case Key.F8: delButton_Click(null, null); break;
                    case Key.F5: break;
                    default: break;
                }
            }
        }
        /// <summary>
        /// Toggles tag on the active data record. A null or DBNull tag becomes false, so the first
        /// Space on such a row leaves it untagged.
        /// </summary>
        private void SelectEntry()
        {
            var record = oBrowse.DataGrid.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
            if (record == null || record.RecordType != Infragistics.Windows.DataPresenter.RecordType.DataRecord)
                return;
            var cell = record.Cells["tag"];

            if (cell.Value == null || cell.Value is DBNull)
                cell.Value = false;
            else
                cell.Value = !(bool)cell.Value;

        }
        /// <summary>
        /// Sets tag on every row the view currently exposes.
        /// </summary>
        private void SelectAll(bool tag)
        {
            var dt = oBrowse.DataGrid.DataSource as DataView;
            foreach (DataRowView r in dt)
                r["tag"] = tag;
        }

        private void oBrowse_Esc(object sender, EventArgs e)
        {
            oBrowse.frmBrw.Close();
        }

        /// <summary>
        /// Forwards to oBrowse_F8.
        /// </summary>
        private void v_Xoa()
        {
            oBrowse_F8(null, null);
        }
        /// <summary>
        /// Deletes all PK5 lines in ct00 within the selected period. It first checks that the
        /// static dt has rows, that the period is not closed and that the user confirms.
        /// </summary>
        private void oBrowse_F8(object sender, EventArgs e)
        {
            if (dt.Rows.Count == 0)
            {
                ExMessageBox.Show(1635, SysObj, "Không có số liệu kết chuyển!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            int ngay_dong_so_m = M_NGAY_DONG_SO.Month;
            int ngay_dong_so_y = M_NGAY_DONG_SO.Year;

            // Compares periods as year*12 + number. For example, period 3 of a year whose closing
            // month is 5 gives 12y+3 <= 12y+5, so the delete is refused.
            if ((nam * 12 + ky) <= (ngay_dong_so_y * 12 + ngay_dong_so_m))
            {
                ExMessageBox.Show(1640, SysObj, "Số liệu đã khóa sổ không xóa được!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            if (ExMessageBox.Show(1645, SysObj, "Xóa bút toán kết chuyển kỳ [" + string.Format("{0:00}", ky) + "]?", "", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.No) == MessageBoxResult.No)
                return;

            DateTime dtstartOfPeriod, dtendOfPeriod;
            dtstartOfPeriod = NgayTC.StartOfPeriod((int)nam, (int)ky);
            dtendOfPeriod = NgayTC.EndOfPeriod((int)nam, (int)ky);

            var sqlCmd = new SqlCommand();
            sqlCmd.CommandText = "delete from ct00 where(ngay_ct between @ngay_ct1 and @ngay_ct2) and (LTRIM(RTRIM(ma_ct)) = @ma_ct)";
            sqlCmd.Parameters.Add("@ngay_ct1", SqlDbType.DateTime).Value = dtstartOfPeriod;
            sqlCmd.Parameters.Add("@ngay_ct2", SqlDbType.DateTime).Value = dtendOfPeriod;
            sqlCmd.Parameters.Add("@ma_ct", SqlDbType.Char).Value = "PK5";

            // The completion message appears only when the delete returns a count of zero or more.
            if (SysObj.ExcuteNonQuery(sqlCmd) < 0)
            { }
            else
            {
                ExMessageBox.Show(1650, SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK,
                                  MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Returns 0 for null, or for text that does not parse under the current culture, because
        /// TryParse sets the result to zero on failure.
        /// </summary>
        private static decimal DecimalTryParse(object value)
        {
            decimal number = new decimal();
            if (value != null)
                decimal.TryParse(value.ToString(), out number);
            return number;
        }
    }
}
