/*
 * Runs a period transfer screen over the dmkc table. Show reads settings and shows the GlctkcLoc
 * filter dialog for year, period range and unit. It then loads a header table and a detail table
 * through two stored procedures and shows them in a FormBrowse2 master/detail grid. Toolbar
 * buttons and the F4, F7 and F8 keys go through Execute, which calls dbo.Glctkc with a @Type of
 * CHECK, NEW, DEL or PRINT for the tagged rows. Grid edits are written straight back to dmkc, and
 * most state lives in static fields that Show sets, so Show must run before any handler fires.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using JalroTra;
using LorlaNor;
using LorlaNor.SM.FormBrowse2;
using LordeVik;
using SmReport;
using SysLib;
using Sql = JalroTra.Sql;

namespace Glctkc
{
    /// <summary>
    /// Entry class started through Run. It keeps the chosen year, periods and unit in static fields
    /// that every reload and every Execute call reads again, so all actions work on the range
    /// picked in the filter dialog.
    /// </summary>
    public class StartUp : StartupBase
    {
        #region Private variables
        /// <summary>
        /// Default only; Show replaces it with the M_MA_NT0 option before anything else uses it.
        /// </summary>
        public static string Ma_nt0 = "VND";
        /// <summary>
        /// Set in Show through Convert.ToInt16, so a user_id above 32767 throws there; Execute
        /// parses the id again with int.Parse.
        /// </summary>
        public static int M_User_Id = 0;
        /// <summary>
        /// Execute reads this in Post mode: when it is non-empty, the highest period so_ct is
        /// pushed through SetSoct and dmqssoct entries are added.
        /// </summary>
        public static string ma_qs_f4 = string.Empty;
        public static int nYear = DateTime.Now.Year;
        public static int nMonth1 = DateTime.Now.Month;
        public static int nMonth2 = DateTime.Now.Month;
        public static string Ma_dvcs = "";
        /// <summary>
        /// Receives whatever DataSet the UPDATE built in UpdateDataChanged returns.
        /// </summary>
        public static DataSet dsDmkc;
        /// <summary>
        /// Applied as the editor style of the ma_qs column in DataGrid_FieldLayoutInitialized; null
        /// leaves the grid's default editor style.
        /// </summary>
        public static Style Ma_qsStyle = null;

        #region Variables GetSoctList
        /// <summary>
        /// Filled by Show with one so_ctNN name per period in the chosen range; HideFields adds the
        /// hidden suffix to every so_ct column not in this list.
        /// </summary>
        public static List<string> So_ctFields = new List<string>();
        /// <summary>
        /// Same as So_ctFields but for the ma_qsNN columns.
        /// </summary>
        public static List<string> ma_qsFields = new List<string>();
        #endregion

        #region Variable for reload soct
        /// <summary>
        /// Keyed by a trimmed stt_rec value and holding DataRow values. When it is empty, Execute
        /// and reLoadSoctList shift so_ct values without checking anything; when it has entries,
        /// rows whose stored ma_qs matches the current one are left alone.
        /// </summary>
        public static Hashtable hashTbSoct_old = new Hashtable();
        #endregion

        /// <summary>
        /// Sets the namespace, then hands control to Show with the menu id, which runs the whole
        /// filter, load and browse cycle.
        /// </summary>
        public override void Run()
        {
            Namespace = "Glctkc";
            Show(Menu_Id);
        }

        /// <summary>
        /// Filled by Execute in Print mode and passed by F7 to Print, which adds an info table to
        /// it.
        /// </summary>
        private static DataSet dsPrint;
        /// <summary>
        /// Command settings row for this menu id; Show reads the titles, the Vbrowse1/Ebrowse1
        /// captions and Print's rep_file from it.
        /// </summary>
        private static DataRow drCommandInfo;
        /// <summary>
        /// One-row table with ngay_ct1 and ngay_ct2; Execute writes the period bounds into it on
        /// every call, and Print sends a copy to the report.
        /// </summary>
        private static DataTable dtInfo;
        private static DataTable dtF4;
        private FormBrowse2 oBrowse;

        private static string sIp_gia;
        private static string sIp_gia_nt;
        private static string sIp_tien;
        private static string sIp_tien_nt;
        private static string sIp_sl;
        private static string sNum_separator;
        private static DateTime _ngay_ct1;
        private static DateTime _ngay_ct2;
        private string maQs = "";
        /// <summary>
        /// Snapshot of the active record's cell values. DataGrid_RecordActivated takes it and
        /// UpdateDataChanged compares against it to find which columns changed.
        /// </summary>
        private static object[] arraySeletedCells;
        private static string sPrintFields;
        /// <summary>
        /// First non-empty so_ct among the tagged rows over the chosen periods, found by
        /// GetSo_ct(int, int) in Execute; Print adds it to the report info row.
        /// </summary>
        private static string sSo_ct;
        #endregion

        #region Public variables

        /// <summary>
        /// Column list of dmkc, loaded once per Show.
        /// </summary>
        public static DataTable TableFields;
        public static DateTime M_NGAY_KY1;
        /// <summary>
        /// Closing date: Execute refuses Post and Delete when the start of the first chosen period
        /// falls before it.
        /// </summary>
        public static DateTime M_NGAY_DONG_SO;
        #endregion


        /// <summary>
        /// Show up form lọc và màn hình kết chuyển
        /// </summary>
        /// <param name="id">Id của command</param>
        private void Show(string id)
        {
            // This row is needed by every later step; the check below stops before any dialog
            // opens when it is missing.
            drCommandInfo = SysFunc.GetCommandInfo(SysObj, id);
            Ma_nt0 = (string)SysObj.GetOption("M_MA_NT0");
            // Reads the first row of UserInfo, so the user table must have at least one row at
            // this point.
            M_User_Id = Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString());
            // Without command info the application shuts down, except when hosted in the ZalnoVel
            // process, where the call only returns.
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0)
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
                return;
            }

            //Tạo DataInfo '@ngay_ct1, @ngay_ct2' date
            dtInfo = new DataTable("tblInfo");
            // Both columns start empty; Execute fills them with the period start and end before
            // any report is built.
            dtInfo.Columns.Add(new DataColumn("ngay_ct1", typeof(DateTime)));
            dtInfo.Columns.Add(new DataColumn("ngay_ct2", typeof(DateTime)));
            // Adds a blank row so that Rows[0] exists for Execute to assign ItemArray.
            dtInfo.Rows.Add(new object[2]);

            TableFields = ListFunc.GetSqlTableFieldList(SysObj, "dmkc");

            //Load setup
            try
            {
                // All settings are read in one try block, so the first failing cast (such as a
                // null system variable unboxed to DateTime) skips every read after it, and the
                // exception is dropped.
                _ngay_ct1 = (DateTime)SysObj.GetSysVar("M_NGAY_CT1");
                _ngay_ct2 = (DateTime)SysObj.GetSysVar("M_NGAY_CT2");

                sNum_separator = (string)SysObj.GetOption("M_NUM_SEPARATOR");
                sIp_gia = (string)SysObj.GetOption("M_IP_GIA");
                sIp_gia_nt = (string)SysObj.GetOption("M_IP_GIA_NT");
                sIp_tien = (string)SysObj.GetOption("M_IP_TIEN");
                sIp_tien_nt = (string)SysObj.GetOption("M_IP_TIEN_NT");
                sIp_sl = (string)SysObj.GetOption("M_IP_SL");
                M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                M_NGAY_DONG_SO = (DateTime)SysObj.GetSysVar("M_NGAY_DONG_SO");
            }
            catch (Exception)
            {
            }

            #region Select localFilter

            // Only the year is bound through this row as the dialog's DataContext; the periods and
            // the unit are read later from the dialog's controls.
            DataTable localFilter = new DataTable("Filter");

            //for year
            localFilter.Columns.Add("nam", typeof(int));
            localFilter.Rows.Add(new object[1] { nYear });

            GlctkcLoc glctkcLoc = new GlctkcLoc();
            glctkcLoc.ShowInTaskbar = true;
            glctkcLoc.DisplayLanguage = M_LAN;

            glctkcLoc.DataContext = localFilter;
            glctkcLoc.BindingSysObj = SysObj;

            glctkcLoc.Title = SysFunc.Cat_Dau(drCommandInfo["Title"].ToString().Trim());
            if (M_LAN != "V") glctkcLoc.Title = SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString().Trim());
            SysFunc.LoadIcon(glctkcLoc);

            // A cancelled or closed filter dialog ends Show before any data is loaded.
            if (!(bool)glctkcLoc.ShowDialog())
                return;

            //ok, have filter
            nYear = (int)localFilter.Rows[0][0];
            nMonth1 = (int)glctkcLoc.txtKy1.nValue;
            nMonth2 = (int)glctkcLoc.txtKy2.nValue;
            Ma_dvcs = glctkcLoc.txtMa_dvcs.Text.Trim();
            // UpdateDmkcCtSoct runs before each load, and Ctrl+R runs it again before reloading.
            Sql.ExcuteNonQuery(new SqlCommand("EXEC UpdateDmkcCtSoct"));

            #endregion

            #region Prepare data report

            // Two procedures in one batch, so the DataSet holds the header table first and the
            // detail table second; fewer than two tables ends Show without a message.
            SqlCommand cmd = new SqlCommand("EXEC Glctkc_LoadPh @Year, @Month1, @Month2, @Ma_dvcs;EXEC Glctkc_LoadCt @Year, @Month1, @Month2, @Ma_dvcs");
            cmd.Parameters.Add("@Year", SqlDbType.Int).Value = nYear;
            cmd.Parameters.Add("@Month1", SqlDbType.Int).Value = nMonth1;
            cmd.Parameters.Add("@Month2", SqlDbType.Int).Value = nMonth2;
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = Ma_dvcs;
            DataSet dsData = SysObj.ExcuteReader(cmd);

            if (dsData == null || dsData.Tables.Count < 2) return;

            DataTable dmkc = dsData.Tables[0];

            // Trims so_ct01 through so_ct12 in every header row whatever range was chosen, so the
            // table must carry all twelve columns. A null becomes an empty string here, because
            // DBNull.ToString() gives "". For example, i = 3 gives the name so_ct03.
            foreach (DataRow row in dmkc.Rows)
            {
                for (int i = 1; i <= 12; i++)
                {
                    row["so_ct" + i.ToString().PadLeft(2, '0')] = row["so_ct" + i.ToString().PadLeft(2, '0')].ToString().Trim();
                }
            }

            DataTable dmkcCt = dsData.Tables[1];

            string[] captions;

            // The caption text is split on '|': element 0 is the field list for the grid and
            // element 1 is the caption field, so the setting needs at least one '|'.
            if (M_LAN == "V")
            {
                captions = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
            }
            else
            {
                captions = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
            }

            // For periods 3 to 5 this adds so_ct03, so_ct04, so_ct05 and ma_qs03, ma_qs04,
            // ma_qs05. When nMonth1 is greater than nMonth2, nothing is added and HideFields marks
            // every numbered column.
            for (int i = nMonth1; i <= nMonth2; i++)
            {
                So_ctFields.Add(String.Format("so_ct{0:00}", i));
                ma_qsFields.Add(String.Format("ma_qs{0:00}", i));
            }

            // Must run after the loop above, since HideFields reads So_ctFields and ma_qsFields.
            string fields = HideFields(captions[0], nMonth1, nMonth2);
            string captionField = captions[1];

            // Both grids get DefaultView objects of the loaded tables; Dmkc later reaches the
            // header table back through the grid's DataSource.
            oBrowse = new FormBrowse2(SysObj, dmkc.DefaultView, dmkcCt.DefaultView, fields,
                                       captionField, "stt_kc");

            #endregion

            #region Events

            // Handlers are attached before ShowDialog so that they are in place before the grid
            // builds its field layout and first activates a record.
            oBrowse.DataGrid.PreviewKeyDown += DataGrid_PreviewKeyDown;
            oBrowse.DataGrid.FieldLayoutInitialized += DataGrid_FieldLayoutInitialized;
            oBrowse.DataGrid.EditModeEnded += DataGrid_EditModeEnded;
            oBrowse.DataGrid.RecordActivated += DataGrid_RecordActivated;
            oBrowse.DataGrid.RecordDeactivating += DataGrid_RecordDeactivating;
            oBrowse.F4 += oBrowse_F4;
            oBrowse.F7 += oBrowse_F7;
            oBrowse.F8 += oBrowse_F8;
            oBrowse.CTRL_R += oBrowse_CTRL_R;
            oBrowse.frmBrw.PreviewKeyDown += frmBrw_PreviewKeyDown;

            #endregion

            #region Show form browse

            SysFunc.LoadIcon(oBrowse.frmBrw);
            oBrowse.frmBrw.BindingSysObj = SysObj;

            var btnOption = oBrowse.frmBrw.ToolBar.FindName("btnOption") as ToolBarButton;
            btnOption.Visibility = Visibility.Collapsed;

            // With OnUpdate, cell edits reach the DataView only when a record's Update is called.
            // That is why GetSelectedEntries, GetSo_ct, SelectAll and Ctrl+R call EndEditMode and
            // Update before they read row values.
            oBrowse.DataGrid.UpdateMode = UpdateMode.OnUpdate;
            oBrowse.frmBrw.ShowInTaskbar = true;
            oBrowse.frmBrw.DisplayLanguage = M_LAN;

            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["Title"].ToString().Trim());
            // Periods are padded to two digits, so periods 3 to 5 show as 03 and 05, followed by
            // the year.
            oBrowse.frmBrw.Title += string.Format(": tu ky {0:00} den ky {1:00} nam {2}", nMonth1, nMonth2, nYear);
            // For a non-"V" language the whole title is rebuilt from Title2 with English wording,
            // not appended to.
            if (M_LAN != "V") oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString().Trim()) + string.Format(": from period {0:00} to period {1:00} year {2}", nMonth1, nMonth2, nYear);

            //Add buttons
            var obj = oBrowse.frmBrw.ToolBar.FindName("tbReport");
            // Inserting the two new buttons at indexes 1 and 2 pushes the items that were at 1 and
            // 2 to indexes 3 and 4, and those two are then collapsed.
            if (obj != null)
            {
                var tb = obj as System.Windows.Controls.ToolBar;

                var newButton = new ToolBarButton();
                newButton.BorderBrush = Brushes.Transparent;
                newButton.Name = "btnMoi";
                newButton.Text = "Tạo bút toán";
                newButton.ToolTip = "F4";
                newButton.ImagePath = "Images\\AddNew.png";
                // The create button runs the same path as F4 (Post), and the delete button runs
                // the F8 path (Delete).
                newButton.Click += new RoutedEventHandler(newButton_Click);
                tb.Items.Insert(1, newButton);

                var delButton = new ToolBarButton();
                delButton.BorderBrush = Brushes.Transparent;
                delButton.Name = "btnXoa";
                delButton.Text = "Xoá bút toán";
                delButton.ToolTip = "F8";
                delButton.ImagePath = "Images\\Delete.png";
                delButton.Click += new RoutedEventHandler(delButton_Click);
                tb.Items.Insert(2, delButton);

                (tb.Items[3] as ToolBarButton).Visibility = Visibility.Collapsed;
                (tb.Items[4] as ToolBarButton).Visibility = Visibility.Collapsed;
            }

            oBrowse.frmBrw.LanguageID = "GlctkcBrowse";
            // Blocks until the browse window closes; the filter window is closed only after that.
            oBrowse.ShowDialog();

            glctkcLoc.Close();

            #endregion
        }//end Show

        /// <summary>
        /// Returns true when dmqs has a row with this code, status 1 and '%PK3%' in ma_cts; a null
        /// argument is sent as an empty string.
        /// </summary>
        public Boolean Check_MaQS(string ma_qs)
        {
            string sSql = "select ma_qs from dmqs where ma_qs=@ma_qs and ma_cts like '%PK3%' and  status=1";
            SqlCommand cmd = new SqlCommand(sSql);
            cmd.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = ma_qs ?? "";
            DataSet result = SysObj.ExcuteReader(cmd);
            // Assumes the reader always returns at least one table.
            if (result.Tables[0].Rows.Count > 0) return true;
            else return false;
        }
        /// <summary>
        /// Returns the trimmed ma_qs of the first dmqs row that meets the same PK3 and status
        /// conditions, or "" when none does. There is no ORDER BY, so which row counts as first is
        /// up to the server.
        /// </summary>
        public string Set_MaQS()
        {
            string ma_qs = "";
            string sSql = "select top(1) * from dmqs where ma_cts like '%PK3%' and  status=1";
            SqlCommand cmd = new SqlCommand(sSql);
            DataSet result = SysObj.ExcuteReader(cmd);
            if (result.Tables[0].Rows.Count == 0) return "";
            else
            {
                ma_qs = result.Tables[0].Rows[0]["ma_qs"].ToString().Trim();
                return ma_qs;
            }
        }

        #region Grid Event

        private void DataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Saves a single cell as soon as its edit ends, but only for CustomTextBox editors (the
        /// so_ct columns set in FieldLayoutInitialized) and ControlHostEditor editors; other
        /// columns are saved by UpdateDataChanged when the record is left.
        /// </summary>
        private void DataGrid_EditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            if (!e.Cell.IsDataChanged) return;

            if (!(e.Editor is CustomTextBox) && !(e.Editor is JalroTra.ControlHostEditor)) return;

            string sSql = "UPDATE dmkc SET {0} = @Value WHERE nam = {1} AND stt_kc = @Stt_kc";
            // The column name and the year are put into the SQL text, and the value and key go in
            // as parameters. Editing so_ct04 gives "UPDATE dmkc SET so_ct04 = @Value WHERE nam =
            // <nYear> AND stt_kc = @Stt_kc".
            sSql = String.Format(sSql, e.Cell.Field.Name, nYear);

            Debug.WriteLine(sSql);

            SqlCommand cmd = new SqlCommand(sSql);
            cmd.Parameters.Add("@Value", SqlDbType.VarChar).Value = e.Editor.Value;
            cmd.Parameters.Add("@Stt_kc", SqlDbType.VarChar).Value = Convert.ToString(e.Cell.Record.Cells["stt_kc"].Value);
            SysObj.ExcuteNonQuery(cmd);
        }

        /// <summary>
        /// Ctrl+R commits the pending edit, saves the active row's changes, reruns UpdateDmkcCtSoct
        /// and both load procedures, and swaps both grids onto the new tables. Execute also calls
        /// it with null arguments when the create dialog is cancelled.
        /// </summary>
        private void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            if (oBrowse.frmBrw.oBrowse.ActiveCell != null)
                oBrowse.frmBrw.oBrowse.ActiveCell.EndEditMode();

            if (oBrowse.frmBrw.oBrowse.ActiveRecord != null)
                (oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord).Update();

            // Saves the difference between the snapshot taken when the row was activated and its
            // current values, before the reload throws those values away.
            if (arraySeletedCells != null && oBrowse.frmBrw.oBrowse.ActiveRecord != null)
                UpdateDataChanged(arraySeletedCells, oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord);


            // Reload dmkc
            int index = -1;

            Sql.ExcuteNonQuery(new SqlCommand("EXEC UpdateDmkcCtSoct"));

            SqlCommand cmd = new SqlCommand("EXEC Glctkc_LoadPh @Year, @Month1, @Month2, @Ma_dvcs;EXEC Glctkc_LoadCt @Year, @Month1, @Month2, @Ma_dvcs");
            cmd.Parameters.Add("@Year", SqlDbType.Int).Value = nYear;
            cmd.Parameters.Add("@Month1", SqlDbType.Int).Value = nMonth1;
            cmd.Parameters.Add("@Month2", SqlDbType.Int).Value = nMonth2;
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = Ma_dvcs;
            DataSet dsData = SysObj.ExcuteReader(cmd);

            if (dsData == null || dsData.Tables.Count < 2) return;

            DataTable dmkc = dsData.Tables[0];
            DataTable dmkcCt = dsData.Tables[1];

            // New tables replace the old sources, so Dmkc and the detail DataView point at fresh
            // data from here on.
            oBrowse.DataGrid.DataSource = dmkc.DefaultView;
            oBrowse.frmBrw.oBrowseCt.DataSource = dmkcCt.DefaultView;

            // Deferred at Background priority so the grid has rebuilt its records from the new
            // source first; the index is clamped to the last record and only applied when it is
            // zero or more.
            oBrowse.frmBrw.oBrowse.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                if (index >= oBrowse.frmBrw.oBrowse.Records.Count)
                    index = oBrowse.frmBrw.oBrowse.Records.Count - 1;
                if (index >= 0)
                    oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.Records[index];
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        private void newButton_Click(object sender, RoutedEventArgs e)
        {
            oBrowse_F4(sender, e);
        }

        private void delButton_Click(object sender, RoutedEventArgs e)
        {
            oBrowse_F8(sender, e);
        }

        #endregion

        #region Form Event

        /// <summary>
        /// Escape closes the browse window and is marked handled. Ctrl+A tags every row and Ctrl+U
        /// untags every row. Space with no modifier toggles the active row's tag. These checks read
        /// the live keyboard state through Keyboard.IsKeyDown, not e.Key.
        /// </summary>
        private void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                e.Handled = true;

                Window window = sender as Window;
                window.Close();
            }
            else
            {
                if (Keyboard.Modifiers == ModifierKeys.Control)
                {
                    if (Keyboard.IsKeyDown(Key.A))
                        SelectAll(true);

                    if (Keyboard.IsKeyDown(Key.U))
                        SelectAll(false);
                }

                if (Keyboard.Modifiers == ModifierKeys.None)
                {
                    if (Keyboard.IsKeyDown(Key.Space))
                        SelectEntry();
                }

            }
        }

        private void Moving(XamDataGrid view, Key key)
        {
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                switch (key)
                {
                    case Key.Down:
                        MoveDown(view);
                        break;
                    case Key.Up:
                        MoveUp(view);
                        break;
                    case Key.Left:
                        MoveLeft(view);
                        break;
                    case Key.Return:
                    case Key.Right:
                        MoveRight(view);
                        break;
                }
            }
        }

        private void MoveUp(XamDataGrid view)
        {
            if (view.ActiveRecord == null || view.ActiveRecord.Index <= 0) return;

            if (view.ActiveCell == null)
                view.ActiveRecord = view.Records[view.ActiveRecord.Index - 1];
            else
                view.ActiveCell = (view.Records[view.ActiveRecord.Index - 1] as DataRecord).Cells[view.ActiveCell.Field.Index];

            view.ExecuteCommand(DataPresenterCommands.StartEditMode);
        }

        private void MoveDown(XamDataGrid view)
        {
            if (view.ActiveRecord == null || view.ActiveRecord.Index >= view.Records.Count - 1) return;

            if (view.ActiveCell == null)
                view.ActiveRecord = view.Records[view.ActiveRecord.Index + 1];
            else
                view.ActiveCell = (view.Records[view.ActiveRecord.Index + 1] as DataRecord).Cells[view.ActiveCell.Field.Index];

            view.ExecuteCommand(DataPresenterCommands.StartEditMode);
        }

        private void MoveLeft(XamDataGrid view)
        {
            if (view.ActiveRecord == null) return;

            if (view.ActiveCell == null || view.ActiveCell.Field.Index <= 0) return;

            view.ActiveCell = (view.ActiveRecord as DataRecord).Cells[view.ActiveCell.Field.Index - 1];

            view.ExecuteCommand(DataPresenterCommands.StartEditMode);
        }

        private void MoveRight(XamDataGrid view)
        {
            if (view.ActiveRecord == null) return;

            if (view.ActiveCell == null || view.ActiveCell.Field.Index >= view.FieldLayouts[0].Fields.Count - 1) return;

            view.ActiveCell = (view.ActiveRecord as DataRecord).Cells[view.ActiveCell.Field.Index + 1];

            view.ExecuteCommand(DataPresenterCommands.StartEditMode);
        }

        /// <summary>
        /// Toggles the tag of the active data row. An empty (null or DBNull) tag is set to false,
        /// so such a row needs a second press before it counts as selected.
        /// </summary>
        private void SelectEntry()
        {
            DataRecord record = oBrowse.DataGrid.ActiveRecord as DataRecord;
            if (record == null || record.RecordType != RecordType.DataRecord) return;

            Cell cell = record.Cells["tag"];
            if (cell.Value == null || cell.Value is DBNull)
                cell.Value = false;
            else
                cell.Value = !(bool)cell.Value;
        }

        /// <summary>
        /// Casts every record to DataRecord and calls Update after each assignment so that, under
        /// OnUpdate, the tag reaches the DataView that Execute and GetSo_ct filter on.
        /// </summary>
        private void SelectAll(bool tag)
        {
            for (int i = 0; i < oBrowse.DataGrid.Records.Count; i++)
            {
                DataRecord record = oBrowse.DataGrid.Records[i] as DataRecord;
                record.Cells["tag"].Value = tag;
                record.Cells["tag"].EndEditMode();
                record.Update();
            }
        }

        #endregion

        #region Others properties and methods

        /// <summary>
        /// Dmkc data
        /// </summary>
        private DataTable Dmkc
        {
            // Underlying header table behind the grid's current DataView; after a Ctrl+R reload it
            // is the newly loaded table.
            get
            {
                return (oBrowse.frmBrw.oBrowse.DataSource as DataView).Table;
            }
        }

        /// <summary>
        /// Biến lấy kì kết chuyển
        /// </summary>
        private DataTable DataF4
        {
            get
            {
                if (dtF4 == null)
                {
                    dtF4 = new DataTable("F4");
                    dtF4.Columns.Add("nam", typeof(int));
                    dtF4.Columns.Add("ky1", typeof(int));
                    dtF4.Columns.Add("ky2", typeof(int));
                    dtF4.Columns.Add("ngay_ct1", typeof(DateTime));
                    dtF4.Columns.Add("ngay_ct2", typeof(DateTime));
                    DateTime dt1 = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1),
                             dt2 = dt1;
                    int ky1 = dt1.Month, ky2 = dt2.Month;
                    try
                    {
                        object m_ngay_ct1 = SysObj.GetSysVar("M_THANG1");
                        object m_ngay_ct2 = SysObj.GetSysVar("M_THANG2");

                        ky1 = (m_ngay_ct1.ToString() == "") ? DateTime.Now.Month : Convert.ToInt16(m_ngay_ct1);
                        ky2 = (m_ngay_ct2.ToString() == "") ? DateTime.Now.Month : Convert.ToInt16(m_ngay_ct2);
                        dt1 = new DateTime(DateTime.Now.Year, ky1, 1);
                        dt2 = new DateTime(DateTime.Now.Year, ky2, 1);
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine(ex.Message);
                    }

                    dtF4.Rows.Add(new object[] { nYear, ky1, ky2, dt1, dt2.AddMonths(1).AddDays(-1) });
                }

                return dtF4;
            }
        }

        private void DataGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            // Sets CustomTextBox on all twelve so_ct columns; that editor type is what
            // DataGrid_EditModeEnded checks before saving a cell.
            oBrowse.DataGrid.FieldLayouts[0].Fields["ma_qs"].Settings.EditorStyle = Ma_qsStyle;
            oBrowse.DataGrid.FieldLayouts[0].Fields["so_ct01"].Settings.EditorType = typeof(CustomTextBox);
            oBrowse.DataGrid.FieldLayouts[0].Fields["so_ct02"].Settings.EditorType = typeof(CustomTextBox);
            oBrowse.DataGrid.FieldLayouts[0].Fields["so_ct03"].Settings.EditorType = typeof(CustomTextBox);
            oBrowse.DataGrid.FieldLayouts[0].Fields["so_ct04"].Settings.EditorType = typeof(CustomTextBox);
            oBrowse.DataGrid.FieldLayouts[0].Fields["so_ct05"].Settings.EditorType = typeof(CustomTextBox);
            oBrowse.DataGrid.FieldLayouts[0].Fields["so_ct06"].Settings.EditorType = typeof(CustomTextBox);
            oBrowse.DataGrid.FieldLayouts[0].Fields["so_ct07"].Settings.EditorType = typeof(CustomTextBox);
            oBrowse.DataGrid.FieldLayouts[0].Fields["so_ct08"].Settings.EditorType = typeof(CustomTextBox);
            oBrowse.DataGrid.FieldLayouts[0].Fields["so_ct09"].Settings.EditorType = typeof(CustomTextBox);
            oBrowse.DataGrid.FieldLayouts[0].Fields["so_ct10"].Settings.EditorType = typeof(CustomTextBox);
            oBrowse.DataGrid.FieldLayouts[0].Fields["so_ct11"].Settings.EditorType = typeof(CustomTextBox);
            oBrowse.DataGrid.FieldLayouts[0].Fields["so_ct12"].Settings.EditorType = typeof(CustomTextBox);
        }

        private void oBrowse_F4(object sender, EventArgs e)
        {
            // The done message is shown only when Execute returns true; a cancel, a block or an
            // empty selection returns false and shows nothing more here.
            if (Execute(Action.Post, GetSelectedEntries()))
                JalroTra.ExMessageBox.Show(330, SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        private void oBrowse_F7(object sender, EventArgs e)
        {
            //Print
            sSo_ct = "";
            if (!Execute(Action.Print, GetSelectedEntries())) return;
            Print(dsPrint);
        }

        private void oBrowse_F8(object sender, EventArgs e)
        {
            if (Execute(Action.Delete, GetSelectedEntries()))
                JalroTra.ExMessageBox.Show(335, SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// Builds a comma list of stt_kc values from the tagged rows in grid order. Tagged rows 3
        /// and 7 give ",3,7", and Substring(1) returns "3,7". It also leaves maQs at the last
        /// tagged row's ma_qs. With nothing tagged, it shows message 340 and returns null, which
        /// Execute treats as an abort.
        /// </summary>
        private string GetSelectedEntries()
        {
            // Commits the active edit first so that a tag ticked just now is part of the record
            // data.
            if (oBrowse.DataGrid.ActiveCell != null)
                oBrowse.DataGrid.ActiveCell.EndEditMode();

            if (oBrowse.DataGrid.ActiveRecord != null)
                (oBrowse.DataGrid.ActiveRecord as DataRecord).Update();

            string rtn = "";

            foreach (DataRecord row in oBrowse.DataGrid.Records)
            {
                if (isSelected(row))
                {
                    rtn += "," + row.Cells["stt_kc"].Value;

                    maQs = row.Cells["ma_qs"].Value.ToString();
                }
            }

            if (rtn == "")
            {
                JalroTra.ExMessageBox.Show(340, SysObj, "Chưa chọn các bút toán kết chuyển!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return null;
            }
                
            return rtn.Substring(1);
        }

        /// <summary>
        /// When the tag cell is on screen, its live editor value is used, so a ticked but
        /// uncommitted checkbox counts; otherwise the stored cell value is used. Any value that is
        /// not a bool counts as not selected.
        /// </summary>
        private bool isSelected(DataRecord rec)
        {
            if (rec == null)
                return false;

            CellValuePresenter presenter = CellValuePresenter.FromCell(rec.Cells["tag"]);

            if (presenter == null || presenter.Editor == null)
                return rec.Cells["tag"].Value is bool && (bool)rec.Cells["tag"].Value;
            else return presenter.Editor.Value is bool && (bool)presenter.Editor.Value;
        }



        /// <summary>
        /// Option M_AUTO_SOCT 1 reads transform and so_ct + 1 from dmqs; any other value uses the
        /// GetNewSoct procedure. Column 0 is a composite format string and column 1 the number:
        /// transform "{0:00000}" with 12 gives "00012". It returns "" when there is no row or the
        /// number is null.
        /// </summary>
        public string GetNewSoct(string ma_qs)
        {
            string vSql;
            int M_AUTO_SOCT = Convert.ToInt16(SysObj.GetOption("M_AUTO_SOCT").ToString());
            switch (M_AUTO_SOCT)
            {
                case 1: // MODE CU
                    vSql = "SELECT transform, so_ct + 1 as so_ct FROM dmqs WHERE ma_qs = @ma_qs";
                    break;
                default:    // Mode mới(trắng so vs phương thức mặc định )
                    vSql = "EXEC  [GetNewSoct] @ma_qs";
                    break;
            }
            
            SqlCommand cmd = new SqlCommand(vSql);
            cmd.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = ma_qs.Trim();

            DataTable dt = Sql.ExcuteReader(cmd).Tables[0];
            if (dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];
                if (dr[1] != null && dr[1] != DBNull.Value)
                {
                    string s1 = dr[1].ToString();
                    return String.Format(dr[0].ToString(), Convert.ToDouble(s1));
                }
            }
            return "";
        }

        private void addNewSo_ct(int period)
        {
            if (oBrowse.DataGrid.ActiveCell != null)
                oBrowse.DataGrid.ActiveCell.EndEditMode();

            if (oBrowse.DataGrid.ActiveRecord != null)
                (oBrowse.DataGrid.ActiveRecord as DataRecord).Update();

            DataRow[] rows = Dmkc.Select("tag=true");
            if (rows.Any())
            {
                string fieldSo_ct = "so_ct" + period.ToString().Trim().PadLeft(2, '0');

                for (int i = 0; i < rows.Length; i++)
                {
                    if (!(rows[i][fieldSo_ct] is DBNull))
                        rows[i][fieldSo_ct] = GetNewSoct(rows[i]["ma_qs"].ToString().Trim());

                    string sSql = "update dmkc set " + fieldSo_ct + " = @so_ct where stt_kc = @stt_kc";
                    SqlCommand cmd = new SqlCommand(sSql);
                    cmd.Parameters.Add("@so_ct", SqlDbType.VarChar).Value = rows[i][fieldSo_ct].ToString().Trim();
                    cmd.Parameters.Add("@stt_kc", SqlDbType.VarChar).Value = rows[i]["stt_kc"].ToString().Trim();
                    Sql.ExcuteNonQuery(cmd);
                }
            }
        }

        /// <summary>
        /// Lấy số chứng từ
        /// </summary>
        private string GetSo_ct(int period)
        {
            if (oBrowse.DataGrid.ActiveCell != null)
                oBrowse.DataGrid.ActiveCell.EndEditMode();

            if (oBrowse.DataGrid.ActiveRecord != null)
                (oBrowse.DataGrid.ActiveRecord as DataRecord).Update();

            DataRow[] rows = Dmkc.Select("tag=true");
            if (!rows.Any()) return "";

            string fieldSo_ct = "so_ct" + period.ToString().Trim().PadLeft(2, '0');

            for (int i = 0; i < rows.Length; i++)
            {
                if (!(rows[i][fieldSo_ct] is DBNull))
                    return rows[i][fieldSo_ct].ToString();
            }

            return "";
        }

        /// <summary>
        /// Lấy số chứng từ
        /// </summary>
        private string GetSo_ct(int period1, int period2)
        {
            if (oBrowse.DataGrid.ActiveCell != null)
                oBrowse.DataGrid.ActiveCell.EndEditMode();

            if (oBrowse.DataGrid.ActiveRecord != null)
                (oBrowse.DataGrid.ActiveRecord as DataRecord).Update();

            DataRow[] rows = Dmkc.Select("tag=true");
            if (!rows.Any()) return "";

            for (int i = period1; i <= period2; i++)
            {
                for (int j = 0; j < rows.Length; j++)
                {
                    var fieldSo_ct = "so_ct" + i.ToString().Trim().PadLeft(2, '0');
                    if (!string.IsNullOrEmpty(rows[j][fieldSo_ct].ToString().Trim()))
                        return rows[j][fieldSo_ct].ToString().Trim();
                }
            }

            return "";
        }

        /// <summary>
        /// Load lại giá trị cho bảng Ct
        /// </summary>
        private void ReloadCt()
        {
            SqlCommand cmd = new SqlCommand("EXEC Glctkc_LoadCt @Year, @Month1, @Month2, @Ma_dvcs");
            cmd.Parameters.Add("@Year", SqlDbType.Int).Value = nYear;
            cmd.Parameters.Add("@Month1", SqlDbType.Int).Value = nMonth1;
            cmd.Parameters.Add("@Month2", SqlDbType.Int).Value = nMonth2;
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = Ma_dvcs;
            DataSet dsData = SysObj.ExcuteReader(cmd);

            if (dsData == null || dsData.Tables.Count < 1) return;

            DataTable dataCt = dsData.Tables[0];

            //present data
            DataView view = oBrowse.frmBrw.oBrowseCt.DataSource as DataView;

            view.Table.Rows.Clear();
            view.Table.Merge(dataCt, false);
            view.Table.AcceptChanges();
        }

        /// <summary>
        /// Common path for Post, Delete and Print. It records the period bounds in dtInfo, blocks
        /// Post and Delete before the closing date, prepares one dbo.Glctkc command, then runs the
        /// mode's own steps. Returns true only when the mode finished.
        /// </summary>
        private bool Execute(Action mode, string selectedEntry)
        {
            // A null list means GetSelectedEntries already showed its message, so this returns
            // quietly.
            if (selectedEntry == null) return false;

            int year = nYear;
            int period1 = nMonth1;
            int period2 = nMonth2;

            // Period start and end from NgayTC for the chosen year; they feed the closing-date
            // check and the report's info row.
            DateTime ngay_ct1 = NgayTC.StartOfPeriod(nYear, period1);
            DateTime ngay_ct2 = NgayTC.EndOfPeriod(nYear, period2);

            dtInfo.Rows[0].ItemArray = new object[] { ngay_ct1, ngay_ct2 };

            // Only Post and Delete are blocked here; Print falls through and still prints locked
            // periods.
            if (ngay_ct1 < M_NGAY_DONG_SO)
            {
                switch (mode)
                {
                    case Action.Post:
                        JalroTra.ExMessageBox.Show(320, SysObj, "Số liệu đã được khoá sổ không thể kết chuyển!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return false;
                    case Action.Delete:
                        JalroTra.ExMessageBox.Show(321, SysObj, "Số liệu đã được khoá sổ không thể xóa kết chuyển!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return false;
                }
            }

            // One command object serves every call below. @Type is added once per mode, and in the
            // Post loop @Type, @Ma_qs and @NumList are overwritten for each row.
            SqlCommand cmd = new SqlCommand("dbo.Glctkc");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@Year", SqlDbType.Int).Value = year;
            cmd.Parameters.Add("@Period1", SqlDbType.Int).Value = period1;
            cmd.Parameters.Add("@Period2", SqlDbType.Int).Value = period2;
            cmd.Parameters.Add("@NumList", SqlDbType.VarChar).Value = selectedEntry;
            cmd.Parameters.Add("@Ma_qs", SqlDbType.VarChar).Value = maQs;
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = Ma_dvcs;
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = int.Parse(SysObj.UserInfo.Rows[0]["user_id"].ToString().Trim());

            // Scans periods first, then rows, so the earliest period that has any non-empty so_ct
            // among the tagged rows wins.
            sSo_ct = GetSo_ct(period1, period2);
            Debug.WriteLine(sSo_ct);

            // Tagged rows of the header's default view, ordered by stt; both the Post and Delete
            // loops walk them in that order.
            DataRowView[] arrRowViews = Dmkc.DefaultView.Cast<DataRowView>().Where(x => x["tag"] is bool && (bool)x["tag"]).OrderBy(x => x["stt"]).ToArray();
            // Column names for the last period: period2 = 5 gives so_ct05, ma_qs05 and stt_rec05.
            string fieldSo_ct = "so_ct" + period2.ToString().Trim().PadLeft(2, '0'),
                   ma_qssPeriod2 = "ma_qs" + period2.ToString().Trim().PadLeft(2, '0'),
                   stt_rec = "stt_rec" + period2.ToString().Trim().PadLeft(2, '0');

            bool isNew = false;
            switch (mode)
            {
                case Action.Post:
                    cmd.Parameters.Add("@Type", SqlDbType.VarChar).Value = "CHECK";
                    var findKC = SysObj.ExcuteReader(cmd);
                    // CHECK reports 1 in the first cell of the first row when these transfers
                    // already exist; the question defaults to No, and No stops Post.
                    if (findKC != null && findKC.Tables.Count > 0 && findKC.Tables[0].Rows.Count > 0 && (int)findKC.Tables[0].Rows[0][0] == 1)
                    {
                        if (ExMessageBox.Show(345, SysObj, "Các bút toán kết chuyển như vậy đã có. Có kết chuyển lại không?", "",
                                               MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                            return false;
                    }
                    string ma_qs = "";
                    string so_ct = "";

                    DataRowView viewRow = null;

                    // The dialog starts with the active row's last-period code and number, and
                    // falls back to the first tagged row when there is no active item.
                    if (oBrowse.DataGrid.ActiveDataItem != null)
                        viewRow = oBrowse.DataGrid.ActiveDataItem as DataRowView;
                    else
                    {
                        viewRow = arrRowViews[0];
                    }

                    ma_qs = viewRow[ma_qssPeriod2].ToString();
                    so_ct = viewRow[fieldSo_ct].ToString();

                    // The loop after the dialog reads the last-period ma_qs and so_ct from these
                    // same row views.
                    FrmTaobt frmTaobt = new FrmTaobt
                    {
                        Title = oBrowse.frmBrw.Title,
                        txtMa_qs = { Text = ma_qs },
                        txtso_ct1 = { Text = so_ct },
                        Rows = arrRowViews,
                        _visibleChk_sdsoct_old = isNew
                    };
                    bool? rs = frmTaobt.ShowDialog();

                    if (rs != true)
                    {
                        // A cancelled dialog reloads the grid through the Ctrl+R path before
                        // returning.
                        oBrowse_CTRL_R(null, null);
                        return false;
                    }

                    // Untags every row before the per-row writes, which use only arrRowViews from
                    // here on.
                    SelectAll(false);

                    //Update maqs
                    for (int i = 0; i < arrRowViews.Length; i++)
                    {
                        string sSql = "update dmkc set ma_qs = @ma_qs";
                        for (int j = period1; j < period2; j++)
                        {
                            sSql += " ,ma_qs" + j.ToString().Trim().PadLeft(2, '0') + " = ''";
                            sSql += " ,so_ct" + j.ToString().Trim().PadLeft(2, '0') + " = ''";
                        }
                        sSql += " ,ma_qs" + period2.ToString().Trim().PadLeft(2, '0') + " = @ma_qs";
                        sSql += " ,so_ct" + period2.ToString().Trim().PadLeft(2, '0') + " = @so_ct";
                        sSql += " where nam = " + year + " and stt = @stt and stt_kc = @stt_kc";
                        SqlCommand cmdUpdate = new SqlCommand(sSql);
                        cmdUpdate.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = arrRowViews[i][ma_qssPeriod2].ToString().Trim();
                        cmdUpdate.Parameters.Add("@so_ct", SqlDbType.VarChar).Value = arrRowViews[i][fieldSo_ct].ToString().Trim();
                        cmdUpdate.Parameters.Add("@stt", SqlDbType.VarChar).Value = arrRowViews[i]["stt"].ToString().Trim();
                        cmdUpdate.Parameters.Add("@stt_kc", SqlDbType.VarChar).Value = arrRowViews[i]["stt_kc"].ToString().Trim();
                        Sql.ExcuteNonQuery(cmdUpdate);

                        // tạo bút toán 
                        cmd.Parameters["@Type"].Value = "NEW";
                        cmd.Parameters["@Ma_qs"].Value = arrRowViews[i][ma_qssPeriod2].ToString().Trim();
                        cmd.Parameters["@NumList"].Value = arrRowViews[i]["stt_kc"].ToString().Trim();
                        SysObj.ExcuteNonQuery(cmd);

                        cmd.Parameters["@Type"].Value = "CHECK";
                        DataSet result = SysObj.ExcuteReader(cmd);

                        // Nếu Không tạo được bút toán | Không kết chuyển
                        // thì làm mất mã qsct , so_ct trên dmkc
                        if (result != null && result.Tables.Count > 0 && result.Tables[0].Rows.Count > 0 &&
                            (int)result.Tables[0].Rows[0][0] == 1)
                        {
                            // Mirrors on the grid row the blanking of the earlier periods that the
                            // UPDATE above made in dmkc.
                            for (int j = period1; j < period2; j++)
                            {
                                arrRowViews[i]["ma_qs" + j.ToString().Trim().PadLeft(2, '0')] = string.Empty;
                                arrRowViews[i]["so_ct" + j.ToString().Trim().PadLeft(2, '0')] = string.Empty;
                            }
                        }
                        else
                        {
                            // Clears the last-period columns in dmkc again with the same command
                            // and parameters; the @ma_qs and @so_ct parameters stay attached but
                            // the new text does not use them.
                            sSql = "update dmkc set " + "ma_qs" + period2.ToString().Trim().PadLeft(2, '0') + " = ''," +
                                   "so_ct" + period2.ToString().Trim().PadLeft(2, '0') + " = ''";
                            sSql += " where nam = " + year + " and stt = @stt and stt_kc = @stt_kc";
                            cmdUpdate.CommandText = sSql;
                            Sql.ExcuteNonQuery(cmdUpdate);

                            // Without a stored row for this stt_rec, or when its last-period ma_qs
                            // differs, the so_ct values of the remaining rows are shifted down
                            // from this row.
                            if (hashTbSoct_old.Count > 0)
                            {
                                DataRow drsoct_some_old = hashTbSoct_old[arrRowViews[i][stt_rec].ToString().Trim()] as DataRow;
                                if (drsoct_some_old == null || drsoct_some_old[ma_qssPeriod2].ToString().Trim() != arrRowViews[i][ma_qssPeriod2].ToString().Trim())
                                    reLoadSoctList(arrRowViews, i, period2);
                            }
                            else
                                reLoadSoctList(arrRowViews, i, period2);
                        }

                    }

                    // Only when ma_qs_f4 holds a code are the number counter and the dmqssoct list
                    // updated.
                    if (!string.IsNullOrEmpty(ma_qs_f4))
                    {
                        // The highest so_ct of the last period over the whole grid view, not just
                        // the selected rows. Values are compared as strings, so string numbers
                        // only order correctly when they share the same width.
                        string maxValueInGrid = arrRowViews[0].DataView.ToTable().Select().Max(x => x[fieldSo_ct].ToString()).ToString().Trim();
                        if (!string.IsNullOrEmpty(maxValueInGrid))
                        {
                            // Moves the counter for ma_qs_f4 up to the highest number now in the
                            // grid.
                            SqlCommand cmdUpdate = new SqlCommand("EXEC SetSoct @ma_qs, @so_ct");
                            cmdUpdate.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = ma_qs_f4;
                            cmdUpdate.Parameters.Add("@so_ct", SqlDbType.VarChar).Value = maxValueInGrid;
                            Sql.ExcuteNonQuery(cmdUpdate);
                        }

                        //Thêm vào dmqssoct
                        for (int i = 0; i < arrRowViews.Length; i++)
                        {
                            // The condition tests the plain ma_qs column, while the stored code is
                            // the last-period ma_qs; rows with an empty number are skipped.
                            if (!string.IsNullOrEmpty(arrRowViews[i]["ma_qs"].ToString().Trim()) && !string.IsNullOrEmpty(arrRowViews[i][fieldSo_ct].ToString().Trim()))
                            {
                                SqlCommand cmdUpdate = new SqlCommand("EXEC AddDmqssoct @stt_rec, @ma_qs, @so_ct");
                                cmdUpdate.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = arrRowViews[i][stt_rec].ToString().Trim();
                                cmdUpdate.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = arrRowViews[i][ma_qssPeriod2].ToString().Trim();
                                cmdUpdate.Parameters.Add("@so_ct", SqlDbType.VarChar).Value = arrRowViews[i][fieldSo_ct].ToString();
                                Sql.ExcuteNonQuery(cmdUpdate);
                            }
                        }
                    }

                    // Recalculates the detail numbers for the whole year and unit, then ReloadCt
                    // shows the result; the header grid is not reloaded here.
                    SqlCommand cmdUpdate1 = new SqlCommand("EXEC [SetDmkcCtSoct] @year, @ma_dvcs");
                    cmdUpdate1.Parameters.Add("@year", SqlDbType.VarChar).Value = year.ToString();
                    cmdUpdate1.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = Ma_dvcs.Trim();
                    Sql.ExcuteNonQuery(cmdUpdate1);

                    ReloadCt();

                    return true;
                case Action.Delete:
                    // Asks before deleting, with No as the default; one DEL call then covers the
                    // whole comma list of selected ids.
                    if (ExMessageBox.Show(350, SysObj, "Có chắc chắn xoá không?", "", MessageBoxButton.YesNo, MessageBoxImage.Question,
                                           MessageBoxResult.No) == MessageBoxResult.No)
                        return false;

                    cmd.Parameters.Add("@Type", SqlDbType.VarChar).Value = "DEL";
                    SysObj.ExcuteNonQuery(cmd);

                    // xóa so_ct trong so ct
                    for (int i = 0; i < arrRowViews.Length; i++)
                    {
                        // The dmqssoct key is read from the row before the grid columns are
                        // cleared below, and the parameter values are copied now as strings. That
                        // is why the delete is built first and run at the end of the iteration.
                        string sSqlDel = "delete from dmqssoct where dbo.trim(stt_rec) = @stt_rec" +
                                      " and dbo.trim(ma_qs) = @ma_qs" +
                                      " and dbo.trim(so_ct) = @so_ct";
                        SqlCommand cmdDelete = new SqlCommand(sSqlDel);
                        cmdDelete.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = arrRowViews[i][stt_rec].ToString().Trim();
                        cmdDelete.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = arrRowViews[i][ma_qssPeriod2].ToString().Trim();
                        cmdDelete.Parameters.Add("@so_ct", SqlDbType.VarChar).Value = arrRowViews[i][fieldSo_ct].ToString().Trim();

                        //xóa trên dmkc
                        string sSql = "update dmkc set " + ma_qssPeriod2 + " = '',"
                            + fieldSo_ct + " = ''";
                        
                        for (int j = period1; j < period2; j++)
                        {
                            sSql += " ,ma_qs" + j.ToString().Trim().PadLeft(2, '0') + " = ''";
                            sSql += " ,so_ct" + j.ToString().Trim().PadLeft(2, '0') + " = ''";
                            arrRowViews[i]["ma_qs" + j.ToString().Trim().PadLeft(2, '0')] = string.Empty;
                            arrRowViews[i]["so_ct" + j.ToString().Trim().PadLeft(2, '0')] = string.Empty;
                        }

                        sSql += " where nam = " + year + " and stt = @stt and stt_kc = @stt_kc";
                        SqlCommand cmdUpdate = new SqlCommand(sSql);
                        cmdUpdate.Parameters.Add("@stt", SqlDbType.VarChar).Value = arrRowViews[i]["stt"].ToString().Trim();
                        cmdUpdate.Parameters.Add("@stt_kc", SqlDbType.VarChar).Value = arrRowViews[i]["stt_kc"].ToString().Trim();
                        Sql.ExcuteNonQuery(cmdUpdate);

                        // Set lại mãQSCT số CT trên grid
                        arrRowViews[i][ma_qssPeriod2] = string.Empty;
                        arrRowViews[i][fieldSo_ct] = string.Empty;

                        // qua dmqssoct xóa đi
                        Sql.ExcuteNonQuery(cmdDelete);

                    }

                    // Same recalculation and detail refresh as after Post, then every row is
                    // untagged.
                    SqlCommand cmdUpdate2 = new SqlCommand("EXEC [SetDmkcCtSoct] @year, @ma_dvcs");
                    cmdUpdate2.Parameters.Add("@year", SqlDbType.VarChar).Value = year.ToString();
                    cmdUpdate2.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = Ma_dvcs.Trim();
                    Sql.ExcuteNonQuery(cmdUpdate2);
                    ReloadCt();

                    SelectAll(false);
                    return true;
                case Action.Print:
                    //Return the report data
                    cmd.Parameters.Add("@Type", SqlDbType.VarChar).Value = "PRINT";
                    dsPrint = SysObj.ExcuteReader(cmd);

                    if (dsPrint == null || dsPrint.Tables.Count == 0) return false;

                    if (dsPrint.Tables[0].Rows.Count == 0)
                    {
                        JalroTra.ExMessageBox.Show(355, SysObj, "Không có số liệu trong báo cáo!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return false;
                    }

                    SelectAll(false);
                    return true;
            }

            // Reached only for an Action value that none of the cases above handle.
            return false;
        }

        /// <summary>
        /// Reload List soct trong datagird
        /// </summary>
        /// <param name="arrRV">all dòng datagird</param>
        /// <param name="iStart">tới index hiện tại</param>
        /// <param name="iKy">Kỳ</param>
        private void reLoadSoctList(DataRowView[] arrRV, int iStart, int iKy)
        {
            string so_ct = "so_ct" + iKy.ToString().Trim().PadLeft(2, '0');
            string ma_qs = "ma_qs" + iKy.ToString().Trim().PadLeft(2, '0');
            string stt_rec = "stt_rec" + iKy.ToString().Trim().PadLeft(2, '0');
            int index = iStart;
            string mainbridge = string.Empty;
            string necktemp = string.Empty;
            for (int j = iStart; j < arrRV.Length; j++)
            {
                if (hashTbSoct_old.Count > 0)
                {
                    DataRow drsoct_some_old = hashTbSoct_old[arrRV[j][stt_rec].ToString().Trim()] as DataRow;
                    if (drsoct_some_old != null && drsoct_some_old[ma_qs].ToString().Trim() == arrRV[j][ma_qs].ToString().Trim())
                        continue;
                    else
                    {
                        if (j == iStart)
                        {
                            arrRV[j][ma_qs] = string.Empty;
                            necktemp = arrRV[j][so_ct].ToString().Trim();
                            arrRV[j][so_ct] = string.Empty;
                        }
                        else
                        {
                            mainbridge = arrRV[j][so_ct].ToString().Trim();
                            arrRV[j][so_ct] = necktemp;
                            necktemp = mainbridge;
                        }
                    }
                }
                else
                {
                    if (j == iStart)
                    {
                        arrRV[j][ma_qs] = string.Empty;
                        necktemp = arrRV[j][so_ct].ToString().Trim();
                        arrRV[j][so_ct] = string.Empty;
                    }
                    else
                    {
                        mainbridge = arrRV[j][so_ct].ToString().Trim();
                        arrRV[j][so_ct] = necktemp;
                        necktemp = mainbridge;
                    }
                }
            }
        }

        private void Print(DataSet ds)
        {
            // Report file name comes from the command row's rep_file.
            ReportManager report = new ReportManager(SysObj, drCommandInfo["rep_file"].ToString());

            // Compose data

            DataTable dataInfo = dtInfo.Copy();
            dataInfo.Columns.Add("so_ct");
            dataInfo.Rows[0]["so_ct"] = sSo_ct;

            // Added to the freshly fetched dsPrint, so each F7 builds a new report DataSet.
            ds.Tables.Add(dataInfo);

            // Show
            report.Preview(ds);
        }

        #endregion

        #region UpdateDataChanged

        /// <summary>
        /// Update lại datagird khi đổi mã qs
        /// </summary>
        private void DataGrid_RecordDeactivating(object sender, RecordDeactivatingEventArgs e)
        {
            DataRecord record = e.Record as DataRecord;
            if (record == null) return;

            if (record.DataPresenter != oBrowse.frmBrw.oBrowse) return;

            UpdateDataChanged(arraySeletedCells, record);
        }

        /// <summary>
        /// The snapshot array is sized once, from the first activated record's cell count, and then
        /// reused; each activation overwrites it with the new row's values.
        /// </summary>
        private void DataGrid_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            DataRecord record = e.Record as DataRecord;
            if (record == null) return;

            if (record.DataPresenter != oBrowse.frmBrw.oBrowse) return;

            if (arraySeletedCells == null)
                arraySeletedCells = new object[record.Cells.Count];

            // Lưu lại dữ liệu của hàng hờ vơ ban đầu
            for (int i = 0; i < arraySeletedCells.Length; i++)
                arraySeletedCells[i] = record.Cells[i].Value;
        }

        /// <summary>
        /// Builds one UPDATE from the difference between the snapshot and the record's current
        /// values. The SET part lists each changed column other than tag. The WHERE part matches
        /// the row by every old value, with IS NULL for DBNull. Any exception shows its message and
        /// drops the update.
        /// </summary>
        private void UpdateDataChanged(object[] oldData, DataRecord newData)
        {
            // change thread curren culture to english (us)
            var threadCurren = System.Threading.Thread.CurrentThread.CurrentCulture;
            // The en-US culture makes numbers turn into text with '.' as the decimal point while
            // they are pasted into the SQL; the original culture is put back at the end.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
            int fieldCount = newData.Cells.Count;
            string sSql = "";
            string sWhere = "";
            SqlCommand cmd = new SqlCommand();

            object o, x;
            Type dataType;
            string fieldName = "";
            string sValue = "";

            x = o = string.Empty;
            try
            {
                for (int i = 0; i < fieldCount; i++)
                {
                    o = oldData[i];
                    x = newData.Cells[i].Value;

                    fieldName = newData.Cells[i].Field.Name;
                    dataType = newData.Cells[i].Field.DataType;

                    // A null snapshot value or the tag column adds nothing to either clause.
                    if (o == null || fieldName == "tag")
                        continue;

                    // A changed value that is null or DBNull adds nothing to SET, so clearing a
                    // cell is not written by this method.
                    if (!o.Equals(x))
                    {
                        //set sql
                        if (x != null && !(x is System.DBNull))
                        {
                            // Dates are written as text in the zh-CN short date pattern, numbers
                            // inline with empty text turned into 0, and everything else as @vN
                            // parameters where N is the cell index.
                            if (dataType == typeof(DateTime))
                                sSql += ("," + fieldName + "='" + ((DateTime)x).ToString("d", new System.Globalization.CultureInfo("zh-CN")) + "'");
                            else if (dataType == typeof(Int32) || dataType == typeof(decimal) || dataType == typeof(double))
                            {
                                sValue = x.ToString().Trim();
                                if (sValue == "")
                                    sValue = "0";

                                sSql += ("," + fieldName + "=" + sValue);
                            }
                            else
                            {
                                sSql += ("," + fieldName + "=@v" + i);
                                cmd.Parameters.AddWithValue("@v" + i, x.ToString());
                            }
                        }
                    }

                    //set where
                    if (o == null || o is System.DBNull)
                        sWhere = sWhere + " AND " + fieldName + " IS NULL";
                    else
                    {
                        if (dataType == typeof(DateTime))
                            sWhere = sWhere + " AND " + fieldName + "='" + ((DateTime)o).ToString("d", new System.Globalization.CultureInfo("zh-CN")) + "'";
                        else if (dataType == typeof(Int32) || dataType == typeof(decimal) || dataType == typeof(double))
                        {
                            sValue = o.ToString().Trim();
                            if (sValue == "")
                                sValue = "0";

                            sWhere = sWhere + " AND " + fieldName + "=" + sValue;
                        }
                        else
                        {
                            sWhere = sWhere + " AND " + fieldName + "=@w" + i;
                            cmd.Parameters.AddWithValue("@w" + i, o.ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                sSql = "";
            }

            if (sSql != "")
            {
                // Substring(1) drops the leading comma and Substring(5) drops the leading " AND ".
                sSql = "UPDATE dmkc SET " + sSql.Substring(1);
                sWhere = sWhere.Substring(5);

                sSql = sSql + " WHERE " + sWhere;
                Debug.WriteLine(sSql);

                cmd.CommandText = sSql;
                dsDmkc = SysObj.ExcuteReader(cmd);
            }

            System.Threading.Thread.CurrentThread.CurrentCulture = threadCurren;
        }

        #endregion

        #region Sử dụng cho việc xử lý màn hình browse v10

        /// <summary>
        /// Custom sẽ hiển thị hoặc không hiển thị các trường theo cấu hình
        /// </summary>
        /// <param name="strFieldShow">Ảnh hưởng đến grid</param>
        public static string HideFields(string strFieldShow, int ky1, int ky2)
        {
            string sMa_qs = "ma_qs";
            string sSo_ct = "so_ct";
            string[] arrReplace = strFieldShow.Split(';');
            var resultSo_ct = String.Join(";", arrReplace.Select(x =>
            {
                if (x.StartsWith(sSo_ct) && !So_ctFields.Any(y => x.StartsWith(y)))
                    return String.Format("{0}:IV", x);
                return x;
            }).ToArray());

            // The second pass works on the first pass's output, so one item can gain the suffix
            // only once, from whichever prefix it starts with.
            var resultMa_qs = String.Join(";", resultSo_ct.Split(';').Select(x =>
            {
                if (x.StartsWith(sMa_qs) && !ma_qsFields.Any(y => x.StartsWith(y)))
                    return String.Format("{0}:IV", x);
                return x;
            }).ToArray());

            return resultMa_qs;
        }
        #endregion
    }
}
