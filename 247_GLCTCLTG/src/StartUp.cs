/*
 * Loads one accounting period's exchange-rate difference rows for a chosen year, month and unit,
 * shows them in a header/detail browse grid, and lets the user tag rows to post, delete or print
 * the matching entries through the dbo.GLCTCLTG procedure. Show reads options and the filter
 * dialog, then stores year, month, unit and the so_ctMM column name in static fields that every
 * later query reads. Cell edits are written back to dmcltg either on edit end or when a record is
 * left, by comparing against a snapshot taken when it was activated. F4, F8, F7 and the added
 * toolbar buttons each run GetSelectedEntries and then Execute, which then refreshes or reloads
 * the grid. Closing the browse window ends the process.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Linq;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using JalroTra;
using LorlaNor.SM.FormBrowse2;
using SmReport;
using SmVoucherLib;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Diagnostics;

namespace GLCTCLTG
{
    public class StartUp : StartupBase
    {
        #region ..Variable
        /// <summary>
        /// Filled in Show through Convert.ToInt16, so a user id outside the Int16 range throws
        /// there.
        /// </summary>
        public static int M_User_Id = 0;
        /// <summary>
        /// Replaced in Show by the M_MA_NT0 option before anything else runs.
        /// </summary>
        public static string Ma_nt0 = "VND";
        /// <summary>
        /// Current year and month are only the starting values; Show overwrites both from the
        /// filter dialog before any query uses them.
        /// </summary>
        public static int nYear = DateTime.Now.Year;
        public static int nMonth = DateTime.Now.Month;
        /// <summary>
        /// Unit code taken trimmed from the filter dialog; an empty string is passed as is to the
        /// load procedures and to dbo.GLCTCLTG.
        /// </summary>
        public static string Ma_dvcs = "";
        public static Style Ma_qsStyle = null;
        /// <summary>
        /// Name of the per-month document number column, for example month 7 gives "so_ct07"; the
        /// record snapshot and UpdateDataChanged read the row through it.
        /// </summary>
        public static string fieldSo_ct = "";
        /// <summary>
        /// Both dates come from system variables inside the guarded block of Show; if reading them
        /// fails they keep their default value.
        /// </summary>
        public static DateTime M_NGAY_KY1;
        public static DateTime M_NGAY_DONG_SO;
        public static DateTime M_ngay_dn;

        #endregion
        #region ..Private's variable
        /// <summary>
        /// Holds the PRINT result between Execute and Print; Print adds the info table to it before
        /// previewing.
        /// </summary>
        private static DataSet dsPrint;
        /// <summary>
        /// Command row whose Title, Title2, Vbrowse1, Ebrowse1, parameter and rep_file columns
        /// drive titles, grid labels, the voucher code and the report file.
        /// </summary>
        private static DataRow drCommandInfo;
        /// <summary>
        /// One-row table of period start and end dates; Execute overwrites that row and Print sends
        /// a copy of it to the report.
        /// </summary>
        private static DataTable dtInfo;
        private FormBrowse2 oBrowse;
        private static string sIp_gia, sIp_gia_nt, sIp_tien, sIp_tien_nt, sIp_sl, sNum_separator;
        /// <summary>
        /// Snapshot of ma_qs, the so_ctMM value and ty_gia for the active record, in that order,
        /// compared against the row when it is left or refreshed.
        /// </summary>
        private static object[] arraySeletedCells;
        static DataTable dtF4;
        string maQs = "";
        /// <summary>
        /// Document number shown on the printed report; F7 clears it and Execute refills it from
        /// GetSo_ct before printing.
        /// </summary>
        static string sSo_ct;

        #endregion

        #region ..Methods
        public override void Run()
        {
            // Namespace must be set before Show, which looks up the command row for Menu_Id.
            Namespace = "GLCTCLTG";
            Show(Menu_Id);
        }
        
        private void Show(string id)
        {
            drCommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, id);

            // The cast throws if the option is not a string; a null option is accepted.
            Ma_nt0 = (string)SysObj.GetOption("M_MA_NT0");
            // Without command info the module stops. It shuts the whole application down only when
            // it is not running inside ZalnoVel.
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0)
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
                return;
            }
            // The first user row is assumed to exist; its id is parsed from text.
            M_User_Id = Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString());

            // The table is given one empty row so Execute can later replace Rows[0].ItemArray
            // instead of adding rows.
            dtInfo = new DataTable("tblInfo");
            dtInfo.Columns.Add(new DataColumn("ngay_ct1", typeof(DateTime)));
            dtInfo.Columns.Add(new DataColumn("ngay_ct2", typeof(DateTime)));
            dtInfo.Rows.Add(new object[] { });

            // A failing option read is only logged; fields read after the failing one stay at
            // their previous values and the screen still opens.
            try
            {
                sNum_separator = (string)SysObj.GetOption("M_NUM_SEPARATOR");

                sIp_gia = (string)SysObj.GetOption("M_IP_GIA");
                sIp_gia_nt = (string)SysObj.GetOption("M_IP_GIA_NT");
                sIp_tien = (string)SysObj.GetOption("M_IP_TIEN");
                sIp_tien_nt = (string)SysObj.GetOption("M_IP_TIEN_NT");
                sIp_sl = (string)SysObj.GetOption("M_IP_SL");
                M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                M_NGAY_DONG_SO = (DateTime)SysObj.GetSysVar("M_NGAY_DONG_SO");

            }
            catch (Exception ex) { SmErrorLib.ErrorLog.CatchMessage(ex); }

            // Single-column filter table bound to the dialog, seeded with the current year; the
            // dialog writes the chosen year back into this row, which is read after it closes.
            DataTable dtTmpCTTuBan = new DataTable("Filter");
            dtTmpCTTuBan.Columns.Add("nam", typeof(int));
            dtTmpCTTuBan.Rows.Add(nYear);

            GlctkcLoc frmLoc = new GlctkcLoc();
            frmLoc.DataContext = dtTmpCTTuBan;
            frmLoc.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title"].ToString());
            if (M_LAN != "V") frmLoc.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString());

            // A cancelled dialog returns without loading anything; only an explicit false aborts,
            // a null result carries on.
            if (frmLoc.ShowDialog() == false) return;

            nYear = (int)dtTmpCTTuBan.Rows[0][0];
            // The period box value is cast straight to int, so it becomes the month used by every
            // later query.
            nMonth = (int)frmLoc.txtKy.nValue;
            Ma_dvcs = frmLoc.txtMa_dvcs.Text.Trim();
            // Two-digit format keeps single-digit months aligned with the column names, e.g. 3
            // becomes "so_ct03".
            fieldSo_ct = string.Format("so_ct{0:00}", nMonth);

            // command sql table ct
            SqlCommand cmdQueryPh = new SqlCommand("EXEC GLCTCLTG_LoadPh @Year, @Month, @Ma_dvcs;EXEC GLCTCLTG_LoadCt @Year, @Month, @Ma_dvcs");
            cmdQueryPh.Parameters.Add("@Year", SqlDbType.Int).Value = nYear;
            cmdQueryPh.Parameters.Add("@Month", SqlDbType.Int).Value = nMonth;
            cmdQueryPh.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = Ma_dvcs;

            // Both procedures run in one batch, so header rows arrive as table 0 and detail rows
            // as table 1.
            DataSet dsTables = JalroTra.Sql.ExcuteReader(cmdQueryPh);
            // If either result set is missing the module just returns, with no message.
            if (dsTables == null || dsTables.Tables.Count < 2) return;

            DataTable dtPh = dsTables.Tables[0];
            DataTable dtCt = dsTables.Tables[1];

            string[] fieldLabels;
            // The browse label string is split on '|'; its first two parts become the key field
            // and label, so a string with fewer than two parts throws.
            if (M_LAN == "V") fieldLabels = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
            else fieldLabels = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());

            string pKey = fieldLabels[0];
            string pLabel = fieldLabels[1];

            // Header and detail views are handed to the browse form with "id" as the linking
            // column.
            oBrowse = new FormBrowse2(SysObj, dtPh.DefaultView, dtCt.DefaultView, pKey, pLabel, "id");
            // Activation takes the snapshot, deactivation writes changes against it, and edit end
            // writes single cells right away.
            oBrowse.DataGrid.RecordActivated += new EventHandler<RecordActivatedEventArgs>(DataGrid_RecordActivated);
            oBrowse.DataGrid.RecordDeactivating += new EventHandler<RecordDeactivatingEventArgs>(DataGrid_RecordDeactivating);
            oBrowse.DataGrid.EditModeEnded += new EventHandler<EditModeEndedEventArgs>(DataGrid_EditModeEnded);

            //Dat phim chuc nang
            oBrowse.F4 += new FormBrowse2.GridKeyUp_F4(oBrowse_F4);
            // F4 posts, F7 prints, F8 deletes and Ctrl+R reloads; the toolbar buttons added below
            // reuse the F4 and F8 handlers.
            oBrowse.F7 += new FormBrowse2.GridKeyUp_F7(oBrowse_F7);
            oBrowse.F8 += new FormBrowse2.GridKeyUp_F8(oBrowse_F8);
            oBrowse.CTRL_R += new FormBrowse2.GridKeyUp_CTRL_R(oBrowse_CTRL_R);

            // Preview handler runs before the grid sees the key, so Escape, Ctrl+A, Ctrl+U and
            // Space are handled at window level.
            oBrowse.frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);
            // If the toolbar has no btnOption element the cast yields null and the next line
            // throws.
            ToolBarButton tbtnHide = oBrowse.frmBrw.ToolBar.FindName("btnOption") as ToolBarButton;
            tbtnHide.Visibility = Visibility.Collapsed;
            // Committing on every cell change keeps the DataRow current, so tag and value checks
            // in other handlers see the latest edit.
            oBrowse.DataGrid.UpdateMode = UpdateMode.OnCellChange;

            oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title"].ToString().Trim());
            if (M_LAN != "V") oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString().Trim());
            // Appends the period in the user's language; month 3 gives " ky 03" or " period 03",
            // followed by the year.
            oBrowse.frmBrw.Title += ":" + (M_LAN.Equals("V") ? " ky " : " period ") + nMonth.ToString().Trim().PadLeft(2, '0') + (M_LAN.Equals("V") ? " nam " : " year ") + nYear.ToString();

            #region -> Them button tao But toan

            // The create and delete buttons are added only if the report toolbar exists; F4 and F8
            // still work without them.
            object tbReport = oBrowse.frmBrw.ToolBar.FindName("tbReport");
            if (tbReport != null)
            {
                ToolBar TlBar = tbReport as ToolBar;

                ToolBarButton btnMoi = new ToolBarButton();
                btnMoi.BorderBrush = Brushes.Transparent;
                btnMoi.Name = "btnMoi";
                btnMoi.Text = "Tạo bút toán";
                btnMoi.ToolTip = "F4";
                btnMoi.ImagePath = @"Images\AddNew.png";
                btnMoi.Click += new RoutedEventHandler(newButton_Click);
                TlBar.Items.Insert(1, btnMoi);

                ToolBarButton btnDel = new ToolBarButton();
                btnDel.BorderBrush = Brushes.Transparent;
                btnDel.Name = "btnXoa";
                btnDel.Text = "Xoá bút toán";
                btnDel.ToolTip = "F8";
                btnDel.ImagePath = @"Images\Delete.png";
                btnDel.Click += new RoutedEventHandler(delButton_Click);
                // After inserting at positions 1 and 2, the items that were at 1 and 2 now sit at
                // 3 and 4, which the next two lines collapse.
                TlBar.Items.Insert(2, btnDel);

                (TlBar.Items[3] as ToolBarButton).Visibility = Visibility.Collapsed;
                (TlBar.Items[4] as ToolBarButton).Visibility = Visibility.Collapsed;

            }

            #endregion

            (oBrowse.frmBrw as JalroTra.Form).LanguageID = "GLCTCLTGBrowse";

            // ShowDialog blocks until the browse window closes; the process then exits, so nothing
            // runs after Show returns.
            oBrowse.ShowDialog();
            frmLoc.Close();
            System.Environment.Exit(0);
        }

        /// <summary>
        /// Commits the pending edit and writes any snapshot differences to dmcltg before reloading,
        /// so an unsaved change on the active row is kept.
        /// </summary>
        private void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            int index = -1;
            if (oBrowse.frmBrw.oBrowse.ActiveCell != null) oBrowse.frmBrw.oBrowse.ActiveCell.EndEditMode();
            if (oBrowse.frmBrw.oBrowse.ActiveRecord != null) (oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord).Update();

            if (arraySeletedCells != null && oBrowse.frmBrw.oBrowse.ActiveRecord != null)
                UpdateDataChanged(arraySeletedCells, oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord);

            index = -1;
            #region -> Load DS

            // Same two-procedure batch as in Show, run with the current static year, month and
            // unit.
            SqlCommand cmdQueryPh = new SqlCommand("EXEC GLCTCLTG_LoadPh @Year, @Month, @Ma_dvcs;EXEC GLCTCLTG_LoadCt @Year, @Month, @Ma_dvcs");
            cmdQueryPh.Parameters.Add("@Year", SqlDbType.Int).Value = nYear;
            cmdQueryPh.Parameters.Add("@Month", SqlDbType.Int).Value = nMonth;
            cmdQueryPh.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = Ma_dvcs;

            DataSet dsTables = JalroTra.Sql.ExcuteReader(cmdQueryPh);
            if (dsTables == null || dsTables.Tables.Count < 2) return;

            DataTable dtPh = dsTables.Tables[0];
            DataTable dtCt = dsTables.Tables[1];
            #endregion

            // New views replace the grid sources here, whereas ReloadCt refills the existing
            // tables behind the current views.
            oBrowse.DataGrid.DataSource = dtPh.DefaultView;
            oBrowse.frmBrw.oBrowseCt.DataSource = dtCt.DefaultView;

            // cho selected index
            oBrowse.frmBrw.oBrowse.Dispatcher.BeginInvoke(new System.Action(delegate ()
            {
                if (index >= oBrowse.frmBrw.oBrowse.Records.Count) index = oBrowse.frmBrw.oBrowse.Records.Count - 1;
                if (index >= 0) oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.Records[index];
            }), System.Windows.Threading.DispatcherPriority.Background, null);
        }

        /// <summary>
        /// Writes a changed cell straight to dmcltg for the current year and row id, without
        /// waiting for the record to be left.
        /// </summary>
        void DataGrid_EditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            // Cells whose value did not change are skipped, so leaving edit mode alone causes no
            // write.
            if (!e.Cell.IsDataChanged) return;
            if (e.Editor is CustomTextBox || e.Editor is JalroTra.ControlHostEditor)
            {
                // The grid field name becomes the column name in the statement and the value is
                // always sent as text.
                string sql = "UPDATE dmcltg SET {0} = @Value WHERE nam = @Nam AND id = @Id";
                sql = string.Format(sql, e.Cell.Field.Name);

                Debug.WriteLine(sql);
                SqlCommand cmdUpdate = new SqlCommand(sql);
                cmdUpdate.Parameters.Add("@Value", SqlDbType.VarChar).Value = e.Editor.Value;
                cmdUpdate.Parameters.AddWithValue("@Nam", nYear);
                cmdUpdate.Parameters.AddWithValue("@Id", e.Cell.Record.Cells["id"].Value);
                JalroTra.Sql.ExcuteNonQuery(cmdUpdate);
            }
            else if (e.Cell.Field.Name == "ty_gia")
            {
                // ty_gia is handled here only when its editor is neither of the two editor types
                // above, and is written as a decimal.
                string sql = "";
                sql = "UPDATE Dmcltg SET ty_gia = @Ty_gia WHERE nam = @Nam AND id = @Id";
                SqlCommand cmdQuery = new SqlCommand(sql);
                cmdQuery.Parameters.Add("@Ty_gia", SqlDbType.Decimal).Value = e.Cell.Record.Cells["ty_gia"].Value;
                cmdQuery.Parameters.Add("@Nam", SqlDbType.Decimal).Value = nYear;
                cmdQuery.Parameters.Add("@Id", SqlDbType.Decimal).Value = e.Cell.Record.Cells["id"].Value;

                JalroTra.Sql.ExcuteNonQuery(cmdQuery);
            }

        }

        /// <summary>
        /// Toolbar create button does exactly what F4 does.
        /// </summary>
        private void newButton_Click(object sender, RoutedEventArgs e)
        {
            oBrowse_F4(sender, e);
        }

        /// <summary>
        /// Toolbar delete button does exactly what F8 does.
        /// </summary>
        private void delButton_Click(object sender, RoutedEventArgs e)
        {
            oBrowse_F8(sender, e);
        }

        private void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Escape closes the browse window, which returns from ShowDialog in Show and ends the
            // process.
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                (sender as Window).Close();
            }
            else
            {
                // Modifiers must be exactly Control, so Ctrl+Shift+A does nothing; Ctrl+A tags
                // every row and Ctrl+U clears every tag.
                if (Keyboard.Modifiers == ModifierKeys.Control)
                {
                    if (Keyboard.IsKeyDown(Key.A)) SelectAll(true);
                    if (Keyboard.IsKeyDown(Key.U)) SelectAll(false);
                }
                if (Keyboard.Modifiers == ModifierKeys.None)
                {
                    // Space with no modifier toggles the tag of the active header row.
                    if (Keyboard.IsKeyDown(Key.Space)) SelectEntry();
                }
            }
        }

        /// <summary>
        /// Toggles the tag cell of the active data record; other record kinds such as group rows
        /// are ignored.
        /// </summary>
        private void SelectEntry()
        {
            DataRecord rec = oBrowse.DataGrid.ActiveRecord as DataRecord;
            if (rec == null || rec.RecordType != RecordType.DataRecord) return;

            Cell cellTag = rec.Cells["tag"];

            // A null or DBNull tag becomes false, so such a row needs a second Space to become
            // tagged.
            if (cellTag.Value == null || cellTag.Value is DBNull)
                cellTag.Value = false;
            else
                cellTag.Value = !(bool)cellTag.Value;
        }

        /// <summary>
        /// Sets every top-level record's tag and commits it, so DataRow based selection sees the
        /// new value at once; each record is assumed to be a DataRecord.
        /// </summary>
        private void SelectAll(bool tag)
        {
            for (int i = 0; i < oBrowse.DataGrid.Records.Count; i++)
            {
                DataRecord rec = oBrowse.DataGrid.Records[i] as DataRecord;
                rec.Cells["tag"].Value = tag;
                rec.Cells["tag"].EndEditMode();
                rec.Update();

            }
        }

        /// <summary>
        /// Underlying table of the header grid's current view; because it reads the live data
        /// source, it follows any replaced view after a reload.
        /// </summary>
        DataTable Dmcltg => ((DataView)oBrowse.frmBrw.oBrowse.DataSource).Table;

        /// <summary>
        /// Created on first read with one row holding the current year, current month, a zero rate
        /// and the system unit, then reused.
        /// </summary>
        DataTable DataF4
        {
            get
            {
                if (dtF4 == null)
                {
                    dtF4 = new DataTable("F4");
                    dtF4.Columns.Add("nam", typeof(int));
                    dtF4.Columns.Add("ky", typeof(int));
                    dtF4.Columns.Add("ty_gia", typeof(decimal));
                    dtF4.Columns.Add("ma_dvcs", typeof(string));
                    dtF4.Rows.Add(nYear, DateTime.Now.Month, 0, SysObj.M_ma_dvcs);
                }
                return dtF4;
            }
        }

        /// <summary>
        /// Reruns the load procedures and refills the existing header and detail tables, so the
        /// grids stay bound to the same view objects.
        /// </summary>
        private void ReloadCt()
        {
            SqlCommand cmdQueryPh = new SqlCommand("EXEC GLCTCLTG_LoadPh @Year, @Month, @Ma_dvcs;EXEC GLCTCLTG_LoadCt @Year, @Month, @Ma_dvcs");
            cmdQueryPh.Parameters.Add("@Year", SqlDbType.Int).Value = nYear;
            cmdQueryPh.Parameters.Add("@Month", SqlDbType.Int).Value = nMonth;
            cmdQueryPh.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = Ma_dvcs;

            DataSet dsTables = JalroTra.Sql.ExcuteReader(cmdQueryPh);
            if (dsTables == null || dsTables.Tables.Count < 2) return;

            DataTable dtPh = dsTables.Tables[0];
            DataTable dtCt = dsTables.Tables[1];

            DataView dvPh = oBrowse.frmBrw.oBrowse.DataSource as DataView;
            // Clearing before merging keeps old rows from surviving; AcceptChanges then marks
            // every loaded row as unchanged.
            dvPh.Table.Rows.Clear();
            dvPh.Table.Merge(dtPh, false);
            dvPh.Table.AcceptChanges();

            DataView dvCt = oBrowse.frmBrw.oBrowseCt.DataSource as DataView;
            dvCt.Table.Rows.Clear();
            dvCt.Table.Merge(dtCt, false);
            dvCt.Table.AcceptChanges();
        }

        /// <summary>
        /// Posts the tagged rows and shows a done message only when Execute reports success.
        /// </summary>
        private void oBrowse_F4(object sender, EventArgs e)
        {
            if (Execute(Action.Post, GetSelectedEntries()))
                JalroTra.ExMessageBox.Show(220, SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        private void oBrowse_F7(object sender, EventArgs e)
        {
            // Clearing first means the report shows no stale number if Execute fails early.
            sSo_ct = "";
            if (!this.Execute(Action.Print, this.GetSelectedEntries())) return;
            this.Print(dsPrint);
        }

        private void oBrowse_F8(object sender, EventArgs e)
        {
            // Deletes the entries of the tagged rows; the message appears only when Execute
            // returns true.
            if (Execute(Action.Delete, GetSelectedEntries()))
                JalroTra.ExMessageBox.Show(225, SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// Returns the ids of tagged rows as a comma list, e.g. tagged ids 5 and 9 give ",5,9"
        /// trimmed to "5,9", or null after a warning when none are tagged.
        /// </summary>
        private string GetSelectedEntries()
        {
            // Ends editing and commits the active record first so a tag just clicked is included.
            oBrowse.DataGrid.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
            if (oBrowse.DataGrid.ActiveCell != null)
                oBrowse.DataGrid.ActiveCell.EndEditMode();
            if (oBrowse.DataGrid.ActiveRecord != null)
                (oBrowse.DataGrid.ActiveRecord as DataRecord).Update();

            string result = "";
            // ToTable copies the rows in the view's current order, which decides which row sets
            // maQs.
            DataTable tsql = (oBrowse.frmBrw.oBrowse.DataSource as DataView).ToTable();
            DataTable copy = tsql.Clone();
            // Reading tag as bool? makes DBNull count as not tagged.
            tsql.AsEnumerable().Where(x => x.Field<bool?>("tag") == true).CopyToDataTable<DataRow>(copy, LoadOption.PreserveChanges);

            foreach (DataRow row in copy.Rows)
            {
                result += "," + row["id"].ToString();
                // Overwritten on each pass, so maQs ends with the ma_qs of the last tagged row.
                maQs = row["ma_qs"].ToString();
            }

            if (result == "")
            {
                ExMessageBox.Show(230, SysObj, "Chưa chọn các bút toán chênh lệch tỷ giá!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return null;
            }

            return result.Substring(1);
        }

        private bool Execute(Action mode, string selectedEntry)
        {
            if (selectedEntry == null) return false;

            #region -> Declaration
            // Rate comes from the active header record's ty_gia, or stays 0 when there is no
            // active record.
            decimal nRate = 0;
            DataRowView drCurrent = null;
            DataRecord record = oBrowse.ActiveRecord;
            if (record != null) drCurrent = record.DataItem as DataRowView;
            if (drCurrent != null) nRate = JalroTra.Sys.Data.ToDec(drCurrent["ty_gia"]);

            DateTime period1, period2;
            period1 = LorlaNor.NgayTC.StartOfPeriod(nYear, nMonth);
            period2 = LorlaNor.NgayTC.EndOfPeriod(nYear, nMonth);

            // Stores the period's first and last day so Print can pass them to the report.
            dtInfo.Rows[0].ItemArray = new object[] { period1, period2 };

            SqlCommand cmdQuery = new SqlCommand("dbo.GLCTCLTG");
            cmdQuery.CommandType = CommandType.StoredProcedure;

            cmdQuery.Parameters.Add("@year", SqlDbType.Int).Value = nYear;
            cmdQuery.Parameters.Add("@month", SqlDbType.Int).Value = nMonth;
            cmdQuery.Parameters.Add("@Rate", SqlDbType.Decimal).Value = nRate;

            cmdQuery.Parameters.Add("@NumList", SqlDbType.VarChar).Value = selectedEntry;
            cmdQuery.Parameters.Add("@Ma_qs", SqlDbType.VarChar).Value = maQs;
            // The user id is read as text and sent through a decimal parameter.
            cmdQuery.Parameters.Add("@User_id", SqlDbType.Decimal).Value = SysObj.UserInfo.Rows[0]["user_id"].ToString();
            cmdQuery.Parameters.Add("@Ma_ct", SqlDbType.Char).Value = drCommandInfo["parameter"].ToString();
            cmdQuery.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = Ma_dvcs;

            sSo_ct = GetSo_ct(nMonth);
            // Tagged rows ordered by stt; only a real bool true counts, so DBNull tags are left
            // out.
            DataRowView[] rows = ((DataView)oBrowse.DataGrid.DataSource).Table.DefaultView.Cast<DataRowView>().Where(x => x["tag"] is bool && (bool)x["tag"]).OrderBy(x => x["stt"]).ToArray();

            // Local column names for the chosen month, e.g. month 4 gives so_ct04 and stt_rec04.
            string period = nMonth.ToString().Trim().PadLeft(2, '0');
            string fieldSo_ct = "so_ct" + period;
            string field_stt_rec = "stt_rec" + period;
            switch (mode)
            {
                case Action.Post:
                    // CHECK asks the procedure whether entries already exist; a first cell of 1
                    // means yes, and the user may stop there.
                    cmdQuery.Parameters.Add("@Type", SqlDbType.VarChar).Value = "CHECK";
                    DataSet dtsCheck = JalroTra.Sql.ExcuteReader(cmdQuery);
                    if (dtsCheck != null && dtsCheck.Tables.Count > 0 && dtsCheck.Tables[0].Rows.Count > 0)
                    {
                        if ((int)dtsCheck.Tables[0].Rows[0][0] == 1)
                        {
                            if (ExMessageBox.Show(235, SysObj,
                                "Các bút toán đánh giá chênh lệch như vậy của: kỳ [" + String.Format("{0:00}", nMonth) + "] đã có. Có đánh giá lại không?",
                                "", MessageBoxButton.YesNo, MessageBoxImage.Question,
                                MessageBoxResult.No) == MessageBoxResult.No)
                                return false;
                        }
                    }

                    string ma_qs = "";
                    string so_ct = "";
                    // The first tagged row by stt supplies the default book code and document
                    // number shown in the dialog.
                    ma_qs = rows[0]["ma_qs"].ToString().Trim();
                    so_ct = rows[0][fieldSo_ct].ToString().Trim();

                    FrmTaobt taobt = new FrmTaobt();
                    taobt.Title = oBrowse.frmBrw.Title;
                    taobt.txtMa_qs.Text = ma_qs;
                    taobt.txtso_ct1.Text = so_ct;
                    // Later steps read ma_qs and the document number back from these same row
                    // views, so what they hold after the dialog is what gets saved.
                    taobt.Rows = rows;
                    taobt._visibleChk_sdsoct_old = false;

                    bool? dialogResult = taobt.ShowDialog();

                    // Any result other than OK rejects every pending change in the header table,
                    // tags included, and aborts.
                    if (dialogResult != true)
                    {
                        (oBrowse.DataGrid.DataSource as DataView).Table.RejectChanges();
                        return false;
                    }

                    // Stamps audit fields and saves ma_qs and the document number for the selected
                    // ids before NEW creates the entries.
                    UpdateInfo(new DataView(Dmcltg), selectedEntry, false);

                    cmdQuery.Parameters["@ma_qs"].Value = taobt.txtMa_qs.Text.Trim();
                    cmdQuery.Parameters["@Type"].Value = "NEW";
                    JalroTra.Sql.ExcuteNonQuery(cmdQuery);

                    #region Clean up bút toán có số chứng từ = rỗng, nhưng có mã số sổ
                    // Builds one parameter per tagged row, e.g. three rows give
                    // "@stt0,@stt1,@stt2", to find stt_rec values that have no row in ct00.
                    SqlCommand cmdQuery1 = new SqlCommand();
                    string tv = string.Empty;
                    foreach (DataRowView drv1 in rows)
                    {
                        string paramName = "@stt" + cmdQuery1.Parameters.Count;
                        tv += (String.IsNullOrEmpty(tv) ? "" : ",") + paramName;
                        cmdQuery1.Parameters.Add(paramName, SqlDbType.VarChar).Value = drv1[field_stt_rec].ToString().Trim();
                    }
                    string sql = "SELECT DISTINCT a." + field_stt_rec + " AS stt_rec FROM dmcltg a ";
                    sql += "WHERE a." + field_stt_rec + " IN (" + tv + ") ";
                    sql += "AND NOT EXISTS (SELECT 1 FROM ct00 b WHERE b.stt_rec = a." + field_stt_rec + ")";

                    DataSet dsResult = new DataSet();
                    cmdQuery1.CommandText = sql;
                    dsResult = JalroTra.Sql.ExcuteReader(cmdQuery1);
                    DataTable dtSourceCorrect = dsResult.Tables[0];

                    dsResult.Tables.Remove(dtSourceCorrect);

                    // Rows whose entry was not created in ct00 get ma_qs and the document number
                    // cleared both in the grid and in dmcltg.
                    if (dtSourceCorrect.Rows.Count > 0)
                    {
                        cmdQuery1 = new SqlCommand();
                        tv = string.Empty;
                        foreach (DataRow dr in dtSourceCorrect.Rows)
                        {
                            string paramName = "@stt" + cmdQuery1.Parameters.Count;
                            tv += (String.IsNullOrEmpty(tv) ? "" : ",") + paramName;
                            cmdQuery1.Parameters.Add(paramName, SqlDbType.VarChar).Value = dr["stt_rec"].ToString().Trim();

                            DataRowView tmpRow = rows.Where(x => x[field_stt_rec].ToString().Trim().Equals(dr["stt_rec"].ToString().Trim())).FirstOrDefault();
                            tmpRow["ma_qs"] = String.Empty;
                            tmpRow[fieldSo_ct] = String.Empty;
                        }

                        sql = String.Empty;
                        sql += "UPDATE dmcltg SET ma_qs = '', " + fieldSo_ct + " = '' WHERE " + field_stt_rec + " IN (" + tv + ")";
                        cmdQuery1.CommandText = sql;
                        JalroTra.Sql.ExcuteNonQuery(cmdQuery1);
                    }

                    #endregion

                    #region lưu vào bảng dmqssoct

                    // Book number records are written only when the dialog left a non-empty book
                    // code.
                    if (!String.IsNullOrEmpty(taobt.txtMa_qs.Text.Trim()))
                    {
                        // Takes the largest document number across the whole table, not only
                        // tagged rows, comparing as text, so "9" ranks above "10".
                        string so_ct_max = rows[0].DataView.ToTable().Select().Max(x => x[fieldSo_ct].ToString()).ToString().Trim();

                        if (!String.IsNullOrEmpty(so_ct_max))
                        {
                            cmdQuery = new SqlCommand("EXEC SetSoct @Ma_qs, @So_ct");
                            cmdQuery.Parameters.Add("@Ma_qs", SqlDbType.VarChar).Value = taobt.txtMa_qs.Text.Trim();
                            cmdQuery.Parameters.Add("@So_ct", SqlDbType.VarChar).Value = so_ct_max;
                            JalroTra.Sql.ExcuteNonQuery(cmdQuery);
                        }

                        // Each tagged row that has both a book code and a document number is
                        // registered with AddDmqssoct.
                        for (int i = 0; i < rows.Length; i++)
                        {
                            if (!String.IsNullOrEmpty(rows[i]["ma_qs"].ToString().Trim()) &&
                                !String.IsNullOrEmpty(rows[i][fieldSo_ct].ToString().Trim()))
                            {
                                cmdQuery = new SqlCommand("EXEC AddDmqssoct @Stt_rec, @Ma_qs, @So_ct");
                                cmdQuery.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = rows[i][field_stt_rec].ToString().Trim();
                                cmdQuery.Parameters.Add("@Ma_qs", SqlDbType.VarChar).Value = rows[i]["ma_qs"].ToString().Trim();
                                cmdQuery.Parameters.Add("@So_ct", SqlDbType.VarChar).Value = rows[i][fieldSo_ct].ToString();
                                JalroTra.Sql.ExcuteNonQuery(cmdQuery);
                            }
                        }
                    }
                    #endregion
                    // Clears tags, then reloads through the Ctrl+R handler so the grid shows the
                    // procedure's results.
                    SelectAll(false);
                    oBrowse_CTRL_R(null, null);
                    oBrowse.SetActiveRecord();
                    return true;
                case Action.Delete:
                    // Deletion asks first; No leaves everything untouched.
                    if (ExMessageBox.Show(240, SysObj, "Có chắc chắn xoá không?", "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return false;

                    for (int i = 0; i < rows.Length; i++)
                    {
                        string sSql = "delete from dmqssoct where dbo.trim(stt_rec) = @Stt_rec";
                        sSql += " and dbo.trim(ma_qs) = @Ma_qs";
                        sSql += " and dbo.trim(so_ct) = @So_ct";

                        SqlCommand cmd = new SqlCommand(sSql);
                        // Parameters capture the row values before the next lines blank them in
                        // the grid, so this order must stay.
                        cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = rows[i][field_stt_rec].ToString().Trim();
                        cmd.Parameters.Add("@Ma_qs", SqlDbType.VarChar).Value = rows[i]["ma_qs"].ToString().Trim();
                        cmd.Parameters.Add("@So_ct", SqlDbType.VarChar).Value = rows[i][fieldSo_ct].ToString().Trim();

                        rows[i]["ma_qs"] = String.Empty;
                        rows[i][fieldSo_ct] = String.Empty;

                        JalroTra.Sql.ExcuteNonQuery(cmd);
                    }

                    // DEL runs after the book number rows are removed, with an empty book code.
                    cmdQuery.Parameters["@ma_qs"].Value = "";
                    cmdQuery.Parameters.Add("@Type", SqlDbType.VarChar).Value = "DEL";
                    JalroTra.Sql.ExcuteNonQuery(cmdQuery);

                    // With isDel true only the document number column is blanked in dmcltg for
                    // tagged rows; the audit stamp is updated too.
                    UpdateInfo(new DataView(Dmcltg), selectedEntry, true);
                    SelectAll(false);
                    ReloadCt();
                    return true;
                case Action.Print:
                    // PRINT returns the report data, kept in dsPrint for Print; an empty first
                    // table shows a message and returns false.
                    cmdQuery.Parameters.Add("@Type", SqlDbType.VarChar).Value = "PRINT";
                    dsPrint = JalroTra.Sql.ExcuteReader(cmdQuery);

                    if (dsPrint == null || dsPrint.Tables.Count == 0) return false;

                    if (dsPrint.Tables[0].Rows.Count == 0)
                    {
                        ExMessageBox.Show(245, SysObj, "Không có số liệu trong báo cáo!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return false;
                    }

                    SelectAll(false);
                    return true;
            }
            #endregion
            // Reached only for a mode other than the three handled above.
            return false;
        }

        /// <summary>
        /// Returns the first non-DBNull document number among tagged rows in table order, or an
        /// empty string; an empty-string value also stops the search.
        /// </summary>
        private String GetSo_ct(int period)
        {
            if (oBrowse.DataGrid.ActiveCell != null) oBrowse.DataGrid.ActiveCell.EndEditMode();
            if (oBrowse.DataGrid.ActiveRecord != null) (oBrowse.DataGrid.ActiveRecord as DataRecord).Update();

            // Commits pending edits first so the tag filter sees the latest clicks.
            DataRow[] rows = Dmcltg.Select("tag=true");
            if (!rows.Any()) return "";

            string field = "so_ct" + period.ToString().Trim().PadLeft(2, '0');

            for (int i = 0; i < rows.Length; i++)
            {
                if (!(rows[i][field] is DBNull)) return rows[i][field].ToString();
            }

            return "";
        }

        /// <summary>
        /// Adds a copy of the period table, extended with the document number, to the print data
        /// and previews it with the command's report file.
        /// </summary>
        private void Print(DataSet ds)
        {
            ReportManager rep = new ReportManager(SysObj, drCommandInfo["rep_file"].ToString());

            DataTable tmp = dtInfo.Copy();
            tmp.Columns.Add("so_ct");
            tmp.Rows[0]["so_ct"] = sSo_ct;

            ds.Tables.Add(tmp);
            rep.Preview(ds);
        }

        /// <summary>
        /// Only the header grid's records are handled; leaving one writes any change against the
        /// activation snapshot.
        /// </summary>
        private void DataGrid_RecordDeactivating(object sender, RecordDeactivatingEventArgs e)
        {
            DataRecord rec = e.Record as DataRecord;
            if (rec.DataPresenter != oBrowse.frmBrw.oBrowse)
                return;

            UpdateDataChanged(arraySeletedCells, rec);
        }

        /// <summary>
        /// Snapshots the values UpdateDataChanged compares against, for header records only.
        /// </summary>
        private void DataGrid_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            DataRecord rec = e.Record as DataRecord; if (rec == null) return;
            if (rec.DataPresenter != oBrowse.frmBrw.oBrowse) return;

            DataRowView drCurrent = rec.DataItem as DataRowView; if (drCurrent == null) return;
            if (arraySeletedCells == null) arraySeletedCells = new object[3];
            arraySeletedCells[0] = drCurrent["ma_qs"];
            arraySeletedCells[1] = drCurrent[fieldSo_ct];
            arraySeletedCells[2] = drCurrent["ty_gia"];
        }

        /// <summary>
        /// Compares the snapshot with the row as text; a change in book code or document number
        /// writes both in one update, and a rate change writes its own update.
        /// </summary>
        private void UpdateDataChanged(object[] oldData, DataRecord rec)
        {
            if (rec == null || oldData == null) return;

            DataRowView drCurrent = rec.DataItem as DataRowView;
            if (drCurrent == null) return;

            try
            {
                string sql = "";
                if ((oldData[0].ToString() != drCurrent["ma_qs"].ToString()) ||
                    (oldData[1].ToString() != drCurrent[fieldSo_ct].ToString()))
                {
                    sql = String.Format("UPDATE Dmcltg SET ma_qs = @Ma_qs, {0} = @So_ct ", fieldSo_ct);

                    sql += " WHERE nam = @Nam AND id = @Id";

                    SqlCommand cmdChange = new SqlCommand(sql);
                    cmdChange.Parameters.Add("@Ma_qs", SqlDbType.VarChar).Value = drCurrent["ma_qs"].ToString();
                    cmdChange.Parameters.Add("@So_ct", SqlDbType.VarChar).Value = drCurrent[fieldSo_ct].ToString();
                    cmdChange.Parameters.Add("@Nam", SqlDbType.Decimal).Value = nYear;
                    cmdChange.Parameters.Add("@Id", SqlDbType.Decimal).Value = drCurrent["id"];

                    JalroTra.Sql.ExcuteNonQuery(cmdChange);
                }

                if (oldData[2].ToString() != drCurrent["ty_gia"].ToString())
                {
                    sql = "UPDATE Dmcltg SET ty_gia = @Ty_gia WHERE nam = @Nam AND id = @Id";

                    SqlCommand cmdQuery = new SqlCommand(sql);
                    cmdQuery.Parameters.Add("@Ty_gia", SqlDbType.Decimal).Value = drCurrent["ty_gia"];
                    cmdQuery.Parameters.Add("@Nam", SqlDbType.Decimal).Value = nYear;
                    cmdQuery.Parameters.Add("@Id", SqlDbType.Decimal).Value = drCurrent["id"];

                    JalroTra.Sql.ExcuteNonQuery(cmdQuery);
                }

            }
            catch (Exception ex)
            {
                // Any failure is shown as a message box, so later writes are skipped and the grid
                // keeps its edited values.
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// For each row whose id is in the comma list, sets the change stamp in the row and in
        /// dmcltg, and fills the creation stamp only where it is still empty.
        /// </summary>
        public static void UpdateInfo(DataView data, string entries, bool isDel)
        {
            string[] arrEntry = entries.Split(',');
            string stt;
            string fieldSo_ct = "so_ct" + nMonth.ToString().Trim().PadLeft(2, '0');
            foreach (DataRowView drv in data)
            {
                stt = drv["id"].ToString().Trim();
                // Ids are matched as exact trimmed text, so "5" does not match "05".
                if (!arrEntry.Any(x => x == stt)) continue;

                drv["date1"] = DateTime.Today;
                drv["time1"] = DateTime.Now.ToString("HH:mm:ss");
                drv["user_id1"] = SysObj.UserInfo.Rows[0]["user_id"];
                drv["user_name1"] = SysObj.UserInfo.Rows[0]["user_name"];
                // The creation stamp copies the new change stamp only where it was empty, so
                // existing creation values are kept.
                if (drv["date2"] == DBNull.Value) drv["date2"] = drv["date1"];
                if (drv["time2"] == DBNull.Value || string.IsNullOrEmpty(drv["time2"].ToString().Trim())) 
                    drv["time2"] = drv["time1"];
                if (drv["user_id2"] == DBNull.Value) drv["user_id2"] = drv["user_id1"];
                if (drv["user_name2"] == DBNull.Value || string.IsNullOrEmpty(drv["user_name2"].ToString().Trim()))
                    drv["user_name2"] = drv["user_name1"];

                string sql = "UPDATE dmcltg SET date1 = @Date1, time1 = @Time1, user_id1 = @User_id1,";

                // On delete only tagged rows get their document number blanked; otherwise book
                // code and document number are written from the row.
                if (isDel)
                {
                    if (bool.Parse(drv["tag"].ToString().Trim()))
                        sql += fieldSo_ct + " = '',";
                }
                else
                {
                    sql += "ma_qs = @Ma_qs,";
                    sql += fieldSo_ct + " = @So_ct,";
                }

                // The CASE expressions repeat the empty-only rule in the database, so existing
                // creation values are not overwritten.
                sql += "date2 = CASE WHEN date2 IS NULL THEN @Date1 ELSE date2 END, ";
                sql += "time2 = CASE WHEN ISNULL(time2, '') = '' THEN @Time1 ELSE time2 END,";
                sql += "user_id2 = CASE WHEN ISNULL(user_id2, '') = '' THEN @User_id1 ELSE user_id2 END";
                sql += " WHERE id = @Id AND nam = @Nam";

                SqlCommand cmdUpdate = new SqlCommand(sql);
                cmdUpdate.CommandType = CommandType.Text;
                cmdUpdate.Parameters.Add("@Date1", SqlDbType.SmallDateTime).Value = drv["date1"];
                cmdUpdate.Parameters.Add("@Time1", SqlDbType.VarChar).Value = drv["time1"];
                cmdUpdate.Parameters.Add("@User_id1", SqlDbType.Int).Value = drv["user_id1"];
                cmdUpdate.Parameters.Add("@Id", SqlDbType.VarChar).Value = stt;
                cmdUpdate.Parameters.Add("@Nam", SqlDbType.Int).Value = nYear;
                if (!isDel)
                {
                    cmdUpdate.Parameters.Add("@Ma_qs", SqlDbType.VarChar).Value = drv["ma_qs"].ToString().Trim();
                    cmdUpdate.Parameters.Add("@So_ct", SqlDbType.VarChar).Value = drv[fieldSo_ct].ToString().Trim();
                }

                JalroTra.Sql.ExcuteNonQuery(cmdUpdate);
            }

        }
        #endregion
    }
}
