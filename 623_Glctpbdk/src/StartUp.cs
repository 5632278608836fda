/*
 * Loads one period's allocation entries through a stored procedure after a month, year and unit
 * filter dialog, then shows them in a master/detail browse window where the user ticks rows and
 * creates allocations (F4 or a toolbar button), deletes them (F8), opens a print form (F7) or
 * reloads (Ctrl+R). Create and delete both stamp the ticked rows, copy them into a table named
 * ctpbdk, and bulk-copy that into a temp table on one open connection before running a stored
 * procedure on that same connection. Static fields carry the filter values, the saved load command
 * and the loaded data set between Show and the key handlers, so Show must run before any handler.
 */
namespace Glctpbdk
{
    using Infragistics.Windows.DataPresenter;
    using Infragistics.Windows.Editors;
    using LordeVik;
    using LorlaNor.SM.FormBrowse2;
    using JalroTra;
    using SmReport;
    using System;
    using System.Data;
    using System.Data.SqlClient;
	using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
	using System.Windows.Media;

    /// <summary>
    /// Entry object for the screen. Run sets the namespace and opens the screen for the menu id;
    /// everything after that is driven by the browse window's key and button events.
    /// </summary>
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Result of the load procedure. Show and Ctrl+R replace it each time they run the saved
        /// query.
        /// </summary>
        public static DataSet dsDmpb;
        /// <summary>
        /// Command row for the menu id. It supplies the window titles, the browse layout strings
        /// (Vbrowse1/Ebrowse1) and the report file name used by Print.
        /// </summary>
        public static DataRow drCommandInfo;
        /// <summary>
        /// One-row table with two null date columns, built in Show and copied by Print as report
        /// info.
        /// </summary>
        private static DataTable dtInfo;
        private FormBrowse2 oBrowse;
        public static DateTime Ngay_ct;
        private static string sSo_ct;
        /// <summary>
        /// Built once in Show with the chosen year, period and unit, then rerun by Ctrl+R and
        /// UpdateAmount so every refresh uses the same filter.
        /// </summary>
        private static SqlCommand cmdQuery;
        /// <summary>
        /// Defaults to VND; Show overwrites it with the M_MA_NT0 option.
        /// </summary>
        public static string Ma_nt0 = "VND";
        public static DataTable TableFields;
        /// <summary>
        /// This and M_NGAY_KS keep DateTime.MinValue if reading the system variables throws,
        /// because Show catches and ignores that exception.
        /// </summary>
        public static DateTime M_NGAY_KY1;
        public static DateTime M_NGAY_KS;

        public override void Run()
        {
            Namespace = "Glctpbdk";
            this.Show(Menu_Id);
        }

        private void Show(string id)
        {
            drCommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, id);
            Ma_nt0 = (string)SysObj.GetOption("M_MA_NT0");
            // Parsed as Int16 from the first user row, so a user id outside -32768..32767 or a
            // non-numeric value throws here.
            M_User_Id = Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString());
            // When there is no command info, a standalone run shuts the application down. Inside
            // ZalnoVel the method only returns.
            if ((drCommandInfo == null) || (drCommandInfo.ItemArray.Length == 0))
            {
                if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                {
                    Application.Current.Shutdown();
                }
            }
            else
            {
                // Adding an array of two nulls gives one row whose two date columns are DBNull.
                dtInfo = new DataTable("tblInfo");
                dtInfo.Columns.Add(new DataColumn("ngay_ct1", typeof(DateTime)));
                dtInfo.Columns.Add(new DataColumn("ngay_ct2", typeof(DateTime)));
                dtInfo.Rows.Add(new object[2]);
                TableFields = ListFunc.GetSqlTableFieldList(SysObj, "dmkc");
                try
                {
                    M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                    M_NGAY_KS = (DateTime)SysObj.GetSysVar("M_NGAY_KS");
                }
                catch (Exception)
                {
                }

                // Seeded with the static nYear/nMonth, which start at the current date and keep
                // the last choice for the rest of the process. The dialog binds to this table, so
                // its edits land in row 0.
                DataTable dtLoc = new DataTable("Filter");
                dtLoc.Columns.Add("nam", typeof(int));
                dtLoc.Columns.Add("thang", typeof(int));
                dtLoc.Columns.Add("ma_dvcs", typeof(string));
                dtLoc.Rows.Add(nYear, nMonth, SysObj.M_ma_dvcs);

                MonthYearFilter locfrm = new MonthYearFilter() { DataContext = dtLoc };
                locfrm.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title"].ToString());
                if (M_LAN != "V")
                    locfrm.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString());
                // Cancelling the filter dialog stops here and nothing is loaded.
                if (locfrm.ShowDialog() == false)
                    return;

                // Values are read back by position: column 0 year, 1 month, 2 unit.
                nYear = (int)dtLoc.Rows[0][0];
                nMonth = (int)dtLoc.Rows[0][1];
                ma_dvcs = dtLoc.Rows[0][2].ToString().Trim();
                cmdQuery = new SqlCommand();
                cmdQuery.CommandText = "Exec [dbo].[Glctpbdk-Load] @Year, @Period, @Ma_dvcs";
                cmdQuery.Parameters.Add("@Year", SqlDbType.Int).Value = nYear;
                cmdQuery.Parameters.Add("@Period", SqlDbType.Int).Value = nMonth;
                cmdQuery.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;
                dsDmpb = SysObj.ExcuteReader(cmdQuery);
                // With no data set or no table there is nothing to browse, so the window never
                // opens.
                if (dsDmpb == null || dsDmpb.Tables.Count == 0) return;

                DataTable tsource = dsDmpb.Tables[0];
                // The detail grid gets a copy, so edits in the master grid do not show in the
                // detail rows. Each copy row has stt set to "1", and AcceptChanges keeps that edit
                // from counting as a pending change.
                DataTable tDetail = dsDmpb.Tables[0].Copy();
                foreach (DataRow dr in tDetail.Rows) dr["stt"] = "1";
                tDetail.AcceptChanges();
                string[] strHeader;
                string xPathRow;
                string xPathDetail;
                if (M_LAN == "V")
                {
                    // The layout string must contain a '|': part 0 is the master grid layout, part
                    // 1 the detail layout. Without one, strHeader[1] throws.
                    strHeader = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
                    xPathRow = strHeader[0];
                    xPathDetail = strHeader[1];
                }
                else
                {
                    strHeader = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
                    xPathRow = strHeader[0];
                    xPathDetail = strHeader[1];
                }

                // Renaming after tsource was taken still renames tsource, since both refer to the
                // same table object.
                dsDmpb.Tables[0].TableName = "dmpbky";
                // stt_rec_bt is the column that the handlers below also use to match and identify
                // entries.
                oBrowse = new FormBrowse2(SysObj, tsource.DefaultView, tDetail.DefaultView, xPathRow, xPathDetail, "stt_rec_bt");
                // F4 creates, F7 prints, F8 deletes and Ctrl+R reloads; the PreviewKeyDown handler
                // adds Escape, Ctrl+A, Ctrl+U and Space.
                oBrowse.F4 += new FormBrowse2.GridKeyUp_F4(this.oBrowse_F4);
                oBrowse.F7 += new FormBrowse2.GridKeyUp_F7(this.oBrowse_F7);
                oBrowse.F8 += new FormBrowse2.GridKeyUp_F8(this.oBrowse_F8);
                oBrowse.CTRL_R += new FormBrowse2.GridKeyUp_CTRL_R(this.oBrowse_CTRL_R);
                oBrowse.frmBrw.PreviewKeyDown += new KeyEventHandler(this.frmBrw_PreviewKeyDown);
                (oBrowse.frmBrw.ToolBar.FindName("btnOption") as ToolBarButton).Visibility = Visibility.Collapsed;
                (oBrowse.frmBrw.ToolBar.FindName("btnFilter") as ToolBarButton).Visibility = Visibility.Collapsed;
                (oBrowse.frmBrw.ToolBar.FindName("btnEdit") as ToolBarButton).Visibility = Visibility.Collapsed;
                (oBrowse.frmBrw.ToolBar.FindName("btnDetail") as ToolBarButton).Visibility = Visibility.Collapsed;
                oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title"].ToString().Trim());
                if (M_LAN != "V")
                    oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString().Trim());
                // The create and delete buttons are only added when a tbReport toolbar exists.
                // Inserting at 1 first shifts the rest, so index 3 counts the new create button,
                // and that insert needs at least three items to be present by then.
                var reportItem = oBrowse.frmBrw.ToolBar.FindName("tbReport");
                if (reportItem != null)
                {
                    var tbreport = reportItem as ToolBar;
                    ToolBarButton bmoi = new ToolBarButton();
                    bmoi.BorderBrush = Brushes.Transparent;
                    bmoi.Name = "btnMoi";
                    bmoi.Text = "Tạo bút toán";
                    bmoi.ToolTip = "F4";
                    bmoi.ImagePath = "Images\\AddNew.png";
                    bmoi.Click += new RoutedEventHandler(this.newButton_Click);
                    tbreport.Items.Insert(1, bmoi);
                    
                    ToolBarButton bxoa = new ToolBarButton();
                    bxoa.BorderBrush = Brushes.Transparent;
                    bxoa.Name = "btnXoa";
                    bxoa.Text = "Xoá bút toán";
                    bxoa.ToolTip = "F8";
                    bxoa.ImagePath = "Images\\Delete.png";
                    bxoa.Click += new RoutedEventHandler(this.delButton_Click);
                    tbreport.Items.Insert(3, bxoa);
                }

                oBrowse.frmBrw.LanguageID = "GlctpbdkBrowse";
                // Blocks until the browse window closes; only then is the filter window closed.
                oBrowse.ShowDialog();
                locfrm.Close();
            }
        }

        /// <summary>
        /// Pending edits in the active cell and record are committed first, then the saved query is
        /// rerun and both grids are rebound to fresh views, the detail again as a copy with stt
        /// "1". The callback runs at Background priority so it acts after the grid has rebuilt its
        /// records, and it clamps the index to the last record before activating it; a negative
        /// index activates nothing.
        /// </summary>
        private void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            if (oBrowse.frmBrw.oBrowse.ActiveCell != null) oBrowse.frmBrw.oBrowse.ActiveCell.EndEditMode();
            if (oBrowse.frmBrw.oBrowse.ActiveRecord != null) (oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord).Update();
            int index = -1;
            dsDmpb = SysObj.ExcuteReader(cmdQuery);
            if (dsDmpb == null || dsDmpb.Tables.Count == 0) return;

            DataTable tsource = dsDmpb.Tables[0];
            DataTable tDetail = dsDmpb.Tables[0].Copy();
            foreach (DataRow dr in tDetail.Rows) dr["stt"] = "1";
            tDetail.AcceptChanges();
            oBrowse.frmBrw.oBrowse.DataSource = tsource.DefaultView;
            oBrowse.frmBrw.oBrowseCt.DataSource = tDetail.DefaultView;

            oBrowse.frmBrw.oBrowse.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (index >= oBrowse.frmBrw.oBrowse.Records.Count)
                    index = oBrowse.frmBrw.oBrowse.Records.Count - 1;
                if (index >= 0)
                    oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.Records[index];
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Routes to the F4 handler, so the button and the key behave the same.
        /// </summary>
        private void newButton_Click(object sender, RoutedEventArgs e)
        {
            this.oBrowse_F4(sender, e);
        }

        /// <summary>
        /// Routes to the F8 handler, so the button and the key behave the same.
        /// </summary>
        private void delButton_Click(object sender, RoutedEventArgs e)
        {
            this.oBrowse_F8(sender, e);
        }

        /// <summary>
        /// Escape is marked handled and closes the browse window. Other keys are checked against
        /// the live keyboard state rather than e.Key.
        /// </summary>
        private void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                (sender as Window).Close();
            }
            else
            {
                // Modifiers must equal Control exactly, so Ctrl+Shift+A does not tick all rows.
                if (Keyboard.Modifiers == ModifierKeys.Control)
                {
                    if (Keyboard.IsKeyDown(Key.A)) 
                        this.SelectAll(true);
                    if (Keyboard.IsKeyDown(Key.U))
                        this.SelectAll(false);
                }
                if (Keyboard.Modifiers == ModifierKeys.None)
                {
                    // Space with no modifier toggles only the active row.
                    if (Keyboard.IsKeyDown(Key.Space)) 
                        this.SelectEntry();
                }
            }
        }

        /// <summary>
        /// Only real data records are toggled; group or header records are ignored. A null or
        /// DBNull tag becomes false, so the first press on an unset row leaves it unticked and a
        /// second press ticks it.
        /// </summary>
        private void SelectEntry()
        {
            DataRecord rec = oBrowse.DataGrid.ActiveRecord as DataRecord;
            if (rec == null || rec.RecordType != RecordType.DataRecord)
                return;
            Cell c = rec.Cells["tag"];
            if (c.Value == null || c.Value is DBNull)
                c.Value = false;
            else
                c.Value = !(bool)c.Value;
        }
        
        /// <summary>
        /// Each record's tag is set, its edit mode ended and the record updated, so the value
        /// reaches the underlying row before any handler filters on it.
        /// </summary>
        private void SelectAll(bool tag)
        {
            for (int j = 0; j < oBrowse.DataGrid.Records.Count; j++)
            {
                DataRecord rec = oBrowse.DataGrid.Records[j] as DataRecord;
                rec.Cells["tag"].Value = tag;
                rec.Cells["tag"].EndEditMode();
                rec.Update();
            }
        }

        /// <summary>
        /// Edits are committed first so a tick still in the cell editor reaches the DataView before
        /// the filter. Every row's tag must be a non-null bool, because the cast throws on DBNull.
        /// </summary>
        private void oBrowse_F4(object sender, EventArgs e)
        {
            if (oBrowse.DataGrid.ActiveCell != null) oBrowse.DataGrid.ActiveCell.EndEditMode();
            if (oBrowse.DataGrid.ActiveRecord != null) (oBrowse.DataGrid.ActiveRecord as DataRecord).Update();
            DataView dv = oBrowse.DataGrid.DataSource as DataView;
            DataRowView[] tblSelected = (from x in dv.Cast<DataRowView>() where (bool)x["tag"] select x).ToArray();
            if (!tblSelected.Any())
            {
                ExMessageBox.Show(341, SysObj, "Chưa chọn các bút toán phân bổ!", "",
                MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            // Keys are joined with ';', for example rows A1 and A2 give "A1;A2".
            string selectedEntryList = string.Join(";", (from x in tblSelected select x["stt_rec_bt"].ToString()).ToArray());
            bool _visibleChk_sdsoct_old = false;
            // CheckData is true when allocations already exist for these keys in the current year
            // and period, and the user must confirm redoing them.
            if (CheckData(selectedEntryList))
            {
                if (ExMessageBox.Show(343, SysObj, "Các bút toán phân bổ như vậy đã có. Có phân bổ lại không?", "",
                MessageBoxButton.YesNo, MessageBoxImage.Asterisk) != MessageBoxResult.Yes)
                {
                    return;
                }
            }

            int index = -1;
            // Remembered so the same position can be restored after the reload.
            if (oBrowse.DataGrid.ActiveRecord != null) index = oBrowse.DataGrid.ActiveRecord.Index;
            // The ticked rows are copied into a new table named ctpbdk so Upload targets a table
            // of that name. selectedList views these copies, which all carry a true tag, so the
            // dialog edits the copies and not the grid rows.
            DataTable tDetail = (from x in tblSelected select x.Row).CopyToDataTable();
            tDetail.TableName = "ctpbdk";
            DataRowView[] selectedList = (from x in tDetail.DefaultView.Cast<DataRowView>() where (bool)x["tag"] select x).ToArray();

            string aKc = "", aSo_ct="";
            DataRowView activeRow = null;
            // The active grid row, which need not be ticked, supplies the default ma_qs and so_ct;
            // without one, the first selected row does.
            if (oBrowse.DataGrid.ActiveDataItem != null)
                activeRow = oBrowse.DataGrid.ActiveDataItem as DataRowView;
            else
                activeRow = selectedList[0];
            aKc = activeRow["ma_qs"].ToString();
            aSo_ct = activeRow["so_ct"].ToString();
            FrmTaobt frmtaobt = new FrmTaobt() { Title = oBrowse.frmBrw.Title, txtMa_qs = { Text = aKc }, txtso_ct1 = { Text = aSo_ct }, Rows = selectedList,
            _visibleChk_sdsoct_old = _visibleChk_sdsoct_old };
            if (frmtaobt.ShowDialog() != true)
                return;

            // The copies are stamped first, then UpdateInfo writes those stamps and the dialog's
            // values back to the grid rows, so the grid shows what is uploaded.
            UpdateCreateDate(selectedList);
            UpdateInfo(selectedList, tblSelected);
            // The temp table created by Upload belongs to this connection's session and goes away
            // when it closes, so the procedure must run on the same cnn inside this block.
            using (SqlConnection cnn = GetConnection())
            {
                Upload(tDetail, cnn);
                SqlCommand cmd = new SqlCommand("EXEC [dbo].[Glctpbdk-New] @Ma_ct", cnn);
                cmd.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = Ma_ct;
                cmd.ExecuteNonQuery();
            }
            // Recalculated amounts are pulled into the selected rows, then the grid is reloaded,
            // the ticks cleared and the remembered position restored. When nothing was active, the
            // browse picks the record.
            UpdateAmount(tblSelected);
            oBrowse_CTRL_R(null, null);
            SelectAll(false);
            if (index == -1)
                oBrowse.SetActiveRecord();
            else
                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[index];

            ExMessageBox.Show(330, SysObj, "Chương trình đã thực hiện xong!", "",
            MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// For each row in list1, the first list2 row with the same trimmed stt_rec_bt gets its
        /// status, document, audit fields and the static Ma_ct. Rows without a match are skipped,
        /// and only the first of any duplicate keys is updated.
        /// </summary>
        private void UpdateInfo(DataRowView[] list1, DataRowView[] list2)
        {
            foreach (DataRowView row1 in list1)
            {
                string stt_rec_bt = row1["stt_rec_bt"].ToString().Trim();
                DataRowView row2 = list2.FirstOrDefault(x => x["stt_rec_bt"].ToString().Trim() == stt_rec_bt);
                if (row2 == null) continue;

                row2["status"] = row1["status"];
                row2["ma_qs"] = row1["ma_qs"];
                row2["so_ct"] = row1["so_ct"];
                row2["ma_ct"] = Ma_ct;
                row2["date0"] = row1["date0"];
                row2["time0"] = row1["time0"];
                row2["user_id0"] = row1["user_id0"];
                row2["user_name0"] = row1["user_name0"];
                row2["date"] = row1["date"];
                row2["time"] = row1["time"];
                row2["user_id"] = row1["user_id"];
                row2["user_name"] = row1["user_name"];
            }
        }
        
        /// <summary>
        /// Status becomes "2". Created and modified fields get the same values: today's date as a
        /// culture-dependent short date string, the time as 24-hour HH:mm:ss (for example
        /// 14:05:09), the current user id and the first user row's name. Date and time come from
        /// two separate reads of the clock.
        /// </summary>
        private void UpdateCreateDate(DataRowView[] rows)
        {

            foreach (DataRowView row in rows)
            {
                row["status"] = "2";
                row["ma_ct"] = Ma_ct;
                row["date"] = row["date0"] = DateTime.Now.Date.ToShortDateString();
                row["time"] = row["time0"] = DateTime.Now.ToString("HH:mm:ss");
                row["user_id"] = row["user_id0"] = M_User_Id;
                row["user_name"] = row["user_name0"] = SysObj.UserInfo.Rows[0]["user_name"].ToString();
            }
        }

        /// <summary>
        /// Clears status, document and audit fields to DBNull, except ma_ct, which becomes an empty
        /// string.
        /// </summary>
        private void SetEmptyCreateDate(DataRowView[] rows)
        {

            foreach (DataRowView row in rows)
            {
                row["status"] = DBNull.Value;
                row["ma_qs"] = DBNull.Value;
                row["so_ct"] = DBNull.Value;
                row["ma_ct"] = "";
                row["date"] = row["date0"] = DBNull.Value;
                row["time"] = row["time0"] = DBNull.Value;
                row["user_id"] = row["user_id0"] = DBNull.Value;
                row["user_name"] = row["user_name0"] = DBNull.Value;
            }
        }

        /// <summary>
        /// GetMergeFields removes from tbl every column the database table lacks, so tbl is changed
        /// in place. SELECT INTO with WHERE 1=0 creates #name with those columns in tbl's order and
        /// no rows. Because no column mappings are set, the bulk copy matches columns by position,
        /// which lines up for that reason. Rows are sent in batches of 100.
        /// </summary>
        public void Upload(DataTable tbl, SqlConnection connection)
        {
            string tblname = tbl.TableName;
            string sqlstr = "";
            string fldmerge = GetMergeFields(tbl, true);
            // Creat destination tempo table.
            sqlstr = string.Format("Select {0} Into [#{1}] From [{1}] Where 1=0", fldmerge, tblname);
            using (SqlCommand cmd = new SqlCommand(sqlstr, connection))
            {
                cmd.CommandTimeout = 900000;
                cmd.ExecuteNonQuery();
            }

            using (SqlBulkCopy bc = new SqlBulkCopy(connection))
            {
                bc.BatchSize = 100;
                bc.BulkCopyTimeout = 9000000;
                string destinationTable = string.Format("[#{0}]", tblname);
                bc.DestinationTableName = destinationTable;
                bc.WriteToServer(tbl);
            }
        }

        /// <summary>
        /// With isid true, identity columns are kept. For example, tbl columns a, b, x against a
        /// database table with a and b drops x and returns "a,b". Names are matched
        /// case-sensitively and are not bracketed in the result.
        /// </summary>
        public string GetMergeFields(DataTable tbl, bool isid)
        {
            string tablename = tbl.TableName;
            string[] tblstruct = ReadStruct(tablename, isid);
            string sflist = "";

            DataColumn[] delClms = tbl.Columns.Cast<DataColumn>().Where(x => !tblstruct.Contains(x.ColumnName)).ToArray();
            foreach (DataColumn clm in delClms)
            {
                tbl.Columns.Remove(clm);
            }
            foreach(var columnObj in tbl.Columns)
            {
                DataColumn column = (DataColumn)columnObj;
                if (string.IsNullOrEmpty(sflist.Trim()))
                    sflist += column.ColumnName;
                else
                    sflist += "," + column.ColumnName;
            }

            return sflist;
        }

        /// <summary>
        /// Looks up columns by table name only, in any schema. When isid is false, EXCEPT removes
        /// identity columns; EXCEPT also removes duplicate names and sets no order. No table in the
        /// result gives an empty array, in which case GetMergeFields removes every column. It uses
        /// its own connection, separate from the caller's.
        /// </summary>
        public string[] ReadStruct(string name, bool isid)
        {
            string sqlstr = @"SELECT column_name as name FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @name";
            if (!isid)
                sqlstr += "\nEXCEPT\nSELECT a.name FROM sys.identity_columns a JOIN sys.objects b ON a.object_id = b.object_id WHERE b.name = @name";
            DataSet ds = new DataSet();
            using (SqlConnection cnn = GetConnection())
            {
                SqlCommand cmd = new SqlCommand(sqlstr, cnn);
                cmd.Parameters.Add("@name", SqlDbType.NVarChar).Value = (object)name ?? DBNull.Value;
                SqlDataAdapter apt = new SqlDataAdapter(cmd);
                apt.Fill(ds);
            }

            return ds.Tables.Count == 0 ? new string[] { } : ds.Tables[0].Rows.Cast<DataRow>().Select(x => x["name"].ToString().Trim()).ToArray();
        }

        /// <summary>
        /// Returns an already opened connection; the caller owns it and must dispose it.
        /// </summary>
        private SqlConnection GetConnection()
        {
            SqlConnection connection = new SqlConnection(SysObj.M_ConnectString);
            connection.Open();
            return connection;
        }
        
        /// <summary>
        /// Uses the same commit and tag filter as F4. FrmIn receives the grid's own row views and
        /// opens without blocking, so clearing the ticks right afterwards also clears the tag on
        /// the rows it holds.
        /// </summary>
        private void oBrowse_F7(object sender, EventArgs e)
        {
            if (oBrowse.DataGrid.ActiveCell != null) oBrowse.DataGrid.ActiveCell.EndEditMode();
            if (oBrowse.DataGrid.ActiveRecord != null) (oBrowse.DataGrid.ActiveRecord as DataRecord).Update();
            DataView dv = oBrowse.DataGrid.DataSource as DataView;
            DataRowView[] tblSelected = (from x in dv.Cast<DataRowView>() where (bool)x["tag"] select x).ToArray();
            if (!tblSelected.Any())
            {
                ExMessageBox.Show(16, SysObj, "Phải đánh dấu trước khi thực hiện chức năng này!", "",
                MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            FrmIn frmin = new FrmIn();
            frmin.Rows = tblSelected;
            frmin.Show();
            SelectAll(false);
        }
        
        /// <summary>
        /// Deletion is allowed only when CheckData finds existing allocations, and the confirmation
        /// defaults to No. The grid rows are cleared before copying, so the uploaded ctpbdk rows
        /// carry the cleared fields into the delete procedure, which runs on the same connection as
        /// the temp table.
        /// </summary>
        private void oBrowse_F8(object sender, EventArgs e)
        {
            if (oBrowse.DataGrid.ActiveCell != null) oBrowse.DataGrid.ActiveCell.EndEditMode();
            if (oBrowse.DataGrid.ActiveRecord != null) (oBrowse.DataGrid.ActiveRecord as DataRecord).Update();
            DataView dv = oBrowse.DataGrid.DataSource as DataView;
            DataRowView[] tblSelected = (from x in dv.Cast<DataRowView>() where (bool)x["tag"] select x).ToArray();
            if (!tblSelected.Any())
            {
                ExMessageBox.Show(341, SysObj, "Chưa chọn các bút toán phân bổ!", "",
                MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            string selectedEntryList = string.Join(";", (from x in tblSelected select x["stt_rec_bt"].ToString()).ToArray());
            if (!CheckData(selectedEntryList))
            {
                ExMessageBox.Show(346, SysObj, "Bút toán này chưa được phân bổ!", "",
                MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            if (ExMessageBox.Show(1530, SysObj, "Có chắc chắn xóa không?",
                "Ledger Suite", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
            {
                return;
            }
            int index = -1;
            if (oBrowse.DataGrid.ActiveRecord != null) index = oBrowse.DataGrid.ActiveRecord.Index;
            SetEmptyCreateDate(tblSelected);
            DataTable tDetail = (from x in tblSelected select x.Row).CopyToDataTable();
            tDetail.TableName = "ctpbdk";
            using (SqlConnection cnn = GetConnection())
            {
                Upload(tDetail, cnn);
                SqlCommand cmd = new SqlCommand("EXEC [dbo].[Glctpbdk-Del] @Ma_ct", cnn);
                cmd.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = Ma_ct;
                cmd.ExecuteNonQuery();
            }
            UpdateAmount(tblSelected);
            oBrowse_CTRL_R(null, null);
            SelectAll(false);

            if (index == -1)
                oBrowse.SetActiveRecord();
            else
                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[index];
            ExMessageBox.Show(330, SysObj, "Chương trình đã thực hiện xong!", "",
            MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// The tag is read through isSelected, and keys are built as ";A1;A2", from which
        /// Substring(1) drops the leading separator. With nothing ticked it shows a message and
        /// returns null.
        /// </summary>
        private string GetSelectedEntries()
        {
            if (oBrowse.DataGrid.ActiveCell != null) oBrowse.DataGrid.ActiveCell.EndEditMode();
            if (oBrowse.DataGrid.ActiveRecord != null) (oBrowse.DataGrid.ActiveRecord as DataRecord).Update();
            string list = "";
            foreach (DataRecord rec in oBrowse.DataGrid.Records)
            {
                if (isSelected(rec)) list += ";" + rec.Cells["stt_rec_bt"].Value.ToString().Trim();
            }
            if (list == "")
            {
                ExMessageBox.Show(341, SysObj, "Chưa chọn các bút toán phân bổ!", "",
                MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return null;
            }
            return list.Substring(1);
        }

        /// <summary>
        /// A cell with a live presenter and editor may hold a value not yet committed, so the
        /// editor's value wins. Records with no presenter, such as rows scrolled out of view, fall
        /// back to the cell value.
        /// </summary>
        private bool isSelected(DataRecord rec)
        {
            if (rec == null) return false;
            string id = "tag";
            CellValuePresenter pcell = CellValuePresenter.FromCell(rec.Cells[id]);
            if (pcell == null || pcell.Editor == null)
                return (bool)rec.Cells[id].Value;
            else
                return (bool)pcell.Editor.Value;
        }

        /// <summary>
        /// The info table is copied, given an so_ct column and added to ds, then the report named
        /// in the command row previews the whole set.
        /// </summary>
        private void Print(DataSet ds)
        {
            ReportManager rep = new ReportManager(SysObj, drCommandInfo["rep_file"].ToString());
            DataTable tblInfo = dtInfo.Copy();
            tblInfo.Columns.Add("so_ct");
            tblInfo.Rows[0]["so_ct"] = sSo_ct;
            ds.Tables.Add(tblInfo);
            rep.Preview(ds);
        }

        /// <summary>
        /// The load query is rerun and sorted by stt_rec_bt so FindRows can look up each selected
        /// row's trimmed key. The first match supplies the eight amount columns, and rows with no
        /// match keep their old amounts.
        /// </summary>
        private void UpdateAmount(DataRowView[] rows)
        {
            DataSet ds = SysObj.ExcuteReader(cmdQuery);
            DataView dv = ds.Tables[0].DefaultView;
            dv.Sort = "stt_rec_bt";
            foreach (DataRowView row in rows)
            {
                string stt_rec_bt = row["stt_rec_bt"].ToString().Trim();
                DataRowView[] found = dv.FindRows(stt_rec_bt);
                if (found == null || found.Length == 0) continue;
                DataRowView dr = found[0];
                row["tien_pb"] = dr["tien_pb"];
                row["tien_pb_nt"] = dr["tien_pb_nt"];
                row["tien_cl"] = dr["tien_cl"];
                row["tien_cl_nt"] = dr["tien_cl_nt"];
                row["tien_pb2"] = dr["tien_pb2"];
                row["tien_pb_nt2"] = dr["tien_pb_nt2"];
                row["tien_cl2"] = dr["tien_cl2"];
                row["tien_cl_nt2"] = dr["tien_cl_nt2"];
            }
        }

        /// <summary>
        /// Runs the check procedure for the current year and period with a ';'-joined key list. It
        /// returns true when the first result table has any row.
        /// </summary>
        public bool CheckData(string stt_rec_bt)
        {
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = "EXEC [dbo].[Glctpbdk-Check] @Year, @Period, @stt_rec_bt";
            cmd.Parameters.Add("@Year", SqlDbType.Int).Value = nYear;
            cmd.Parameters.Add("@Period", SqlDbType.Int).Value = nMonth;
            cmd.Parameters.Add("@stt_rec_bt", SqlDbType.VarChar).Value = stt_rec_bt;
            DataSet ds = SysObj.ExcuteReader(cmd);
            ds.Tables[0].TableName = "tbDetail";
            return ds.Tables[0].Rows.Count > 0;
        }

        /// <summary>
        /// Initialised from the clock when the type is first used, and overwritten by the filter
        /// dialog in Show.
        /// </summary>
        public static int nYear = DateTime.Now.Year;
        public static int nMonth = DateTime.Now.Month;
        public static string ma_dvcs = "";
        /// <summary>
        /// Passed to the create and delete procedures and stamped into ma_ct on the created rows.
        /// </summary>
        public static string Ma_ct = "PK2";
        public static int M_User_Id = 0;
    }
}
