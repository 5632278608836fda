/*
 * Runs a filter-then-browse screen for one menu command. Show loads the command definition, asks
 * for a year and period range in FaSuakhLoc, runs the command's query stored procedure and lists
 * the result in a FormBrowse1 grid. The grid's tag column works as a checkbox: Space toggles one
 * row, and Ctrl+A or Ctrl+U sets every row. F8 or the delete button removes tagged rows from
 * ctkhcc with one parameterized DELETE. F3 or the edit button edits a copy of the active row and
 * sends it to the update procedure. Both end by rerunning the saved cmdQuery through
 * oBrowse_CTRL_R, so Show must have built it first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using JalroTra;
using LorlaNor;
using LorlaNor.SM.FormBrowse1;
using Infragistics.Windows.DataPresenter;
using System.Data.SqlClient;
using System.Windows.Input;
using System.Windows;
using System.Diagnostics;

namespace FxSuakh
{
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Filled in Show from the trimmed M_IP_TIEN option.
        /// </summary>
        public static string M_ip_tien = "";
        public static string KeyFilter = "";

        /// <summary>
        /// Latest result of cmdQuery; it is replaced on every reload, and its first table backs the
        /// grid.
        /// </summary>
        private DataSet dsFasuakh;
        private System.Data.DataRow drCommandInfo;
        private LorlaNor.SM.FormBrowse1.FormBrowse1 oBrowse;
        private DataTable dtInfo;
        /// <summary>
        /// Built once in Show and reused by oBrowse_CTRL_R, so every reload repeats the same year
        /// and period parameters.
        /// </summary>
        private SqlCommand cmdQuery;
        private string[] sFieldArrays;
        public static DateTime M_ngay_ct0, M_ngay_ks;

        private DataTable dtFilter = new DataTable("Filter");
        /// <summary>
        /// Name of the update stored procedure, taken from the second ';'-separated part of
        /// store_proc; it stays empty when there is no second part.
        /// </summary>
        private string storeUpdate = "";
        /// <summary>
        /// Selects the browse field list: 0 picks Vbrowse1 or Ebrowse1, any other value picks
        /// Vbrowse2 or Ebrowse2.
        /// </summary>
        private int nMau_bc = 0;
        private int nYear = System.DateTime.Now.Year;
        private int nMonth1 = System.DateTime.Now.Month;
        private int nMonth2 = System.DateTime.Now.Month;

        public override void Run()
        {
            Namespace = "FxSuakh";
            Show(Menu_Id);
            return;
        }

        private void Show(string menu_Id)
        {
            // Looks up the command row for the menu id; its bar/bar2, store_proc and browse
            // columns drive everything below.
            drCommandInfo = SysFunc.GetCommandInfo(SysObj, menu_Id);
            // Outside the ZalnoVel host a missing command definition shuts the application down.
            // Inside that host the method returns instead.
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0)
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    System.Windows.Application.Current.Shutdown(); 
                else
                    return;

            M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            M_ngay_ks = (DateTime)SysObj.GetSysVar("M_NGAY_KS");
            // Defaults for the period range in the filter dialog; int.Parse throws if these
            // variables are not numeric text.
            nMonth1 = int.Parse(SysObj.GetSysVar("M_THANG1").ToString());
            nMonth2 = int.Parse (SysObj.GetSysVar("M_THANG2").ToString());
            M_ip_tien = SysObj.GetOption("M_IP_TIEN").ToString().Trim();

            dtInfo = new DataTable("tblInfo");
            dtInfo.Columns.Add(new DataColumn("ngay_ct1", typeof(System.DateTime)));
            dtInfo.Columns.Add(new DataColumn("ngay_ct2", typeof(System.DateTime)));
            dtInfo.Rows.Add(dtInfo.NewRow());

            FaSuakhLoc frm = new FaSuakhLoc();
            DateTime ngay1 = NgayTC.StartOfPeriod(DateTime.Now.Year, DateTime.Now.Month);
            DateTime ngay2 = NgayTC.EndOfPeriod(DateTime.Now.Year, DateTime.Now.Month);
	        // One-row filter table bound to the dialog; the dialog edits these columns, and they
	        // are read back after OK.
	        dtFilter.Columns.Add("nam",typeof(int));
	        dtFilter.Columns.Add("ky1", typeof(int));
	        dtFilter.Columns.Add("ky2", typeof(int));
	        dtFilter.Columns.Add("ngay_ct1", typeof(DateTime));
	        dtFilter.Columns.Add("ngay_ct2", typeof(DateTime));
            // Values follow the column order above: year, ky1, ky2 and the current period's start
            // and end dates.
            dtFilter.Rows.Add(new object[] { System.DateTime.Now.Year, nMonth1, nMonth2, ngay1, ngay2 });
            frm.DataContext = dtFilter;
            frm.BindingSysObj = SysObj;
            // The title comes from bar for language V and from bar2 otherwise, passed through
            // SysFunc.Cat_Dau.
            frm.Title = SysFunc.Cat_Dau(drCommandInfo[M_LAN.Equals("V") ? "bar" : "bar2"].ToString());
            SysFunc.LoadIcon(frm);
            // Cancelling the filter dialog ends the screen without querying.
            if (frm.ShowDialog() != true)
                return;

            // store_proc holds the query procedure and optionally the update procedure, separated
            // by ';'. For example, "A;B" queries with A and updates with B.
            string[] strArray = drCommandInfo["store_proc"].ToString().Split(";".ToCharArray());
            if (strArray.Length == 0)
                return;

            if (strArray.Length > 1)
                storeUpdate = strArray[1];

            // Fallback values, kept if reading the filter row throws, for example when a cell was
            // left as DBNull.
            nMonth1 = 1; nMonth2 = 1; nYear = 2017;
            try
            {
                nMonth1 = (int)dtFilter.Rows[0]["ky1"];
                nMonth2 = (int)dtFilter.Rows[0]["ky2"];
                nYear = (int)dtFilter.Rows[0]["nam"];
            }
            catch (Exception) { }
            // Saves the chosen range back so the next filter dialog starts from it.
            SysObj.SetSysvar("M_THANG1", nMonth1);
            SysObj.SetSysvar("M_THANG2", nMonth2);

            cmdQuery = new SqlCommand(strArray[0]);
            cmdQuery.CommandType = CommandType.StoredProcedure;
            cmdQuery.Parameters.Add("@Nam", SqlDbType.Int).Value = nYear;
            cmdQuery.Parameters.Add("@Ky1", SqlDbType.Int).Value = nMonth1;
            cmdQuery.Parameters.Add("@Ky2", SqlDbType.Int).Value = nMonth2;
            cmdQuery.Parameters.Add("@Advance", SqlDbType.VarChar).Value = KeyFilter;
            dsFasuakh = SysObj.ExcuteReader(cmdQuery);
            // No result set means no browse window is shown.
            if (dsFasuakh == null || dsFasuakh.Tables.Count == 0)
                return;

            // The field list is chosen by language and nMau_bc; only its first '|'-separated entry
            // is used here, as the grid's key field.
            if (M_LAN.Equals("V"))
                if (nMau_bc == 0)
                    sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
                else
                    sFieldArrays = drCommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray());
            else
                if (nMau_bc == 0)
                    sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
                else
                    sFieldArrays = drCommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());

            string sKeyField = sFieldArrays[0];

            oBrowse = new FormBrowse1(SysObj, dsFasuakh.Tables[0].DefaultView, sKeyField);
            oBrowse.F3 += new FormBrowse1.GridKeyUp_F3(oBrowse_F3);
            oBrowse.frmBrw.ToolBar.Cm_Sua += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_Sua);
            oBrowse.F8 += new FormBrowse1.GridKeyUp_F8(oBrowse_F8);
            oBrowse.frmBrw.ToolBar.Cm_Xoa += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_Xoa);
            // Keyboard shortcuts for tagging rows, handled in frmBrw_PreviewKeyUp.
            oBrowse.frmBrw.PreviewKeyUp += new KeyEventHandler(frmBrw_PreviewKeyUp);

            // set up tag column
            oBrowse.DataGrid.FieldLayoutInitialized += new EventHandler<Infragistics.Windows.DataPresenter.Events.FieldLayoutInitializedEventArgs>(DataGrid_FieldLayoutInitialized);
            
            SysFunc.LoadIcon(oBrowse.frmBrw);
            oBrowse.frmBrw.EscToClose = true;
            oBrowse.frmBrw.Title = drCommandInfo[M_LAN.Equals("V") ? "bar" : "bar2"].ToString().Trim();
            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(oBrowse.frmBrw.Title);

            oBrowse.frmBrw.LanguageID = this.GetType().Namespace + "_2";
            // Modal: returns only when the browse window closes, while the handlers above edit,
            // delete and reload in the meantime.
            oBrowse.ShowDialog();

            return;
        }

        void DataGrid_FieldLayoutInitialized(object sender, Infragistics.Windows.DataPresenter.Events.FieldLayoutInitializedEventArgs e)
        {
            // The first field layout must contain a tag field; making it editable lets the user
            // tick it directly in the grid.
            XamDataGrid xam = sender as XamDataGrid;

            // set field tag is editable
            xam.FieldLayouts[0].Fields["tag"].Settings.AllowEdit = true;
        }

        void frmBrw_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Space with no modifier toggles the active row; Ctrl+A tags every record and Ctrl+U
            // clears every tag.
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                switch (e.Key)
                {
                    case Key.Space:
                        SelectEntry();
                        break;
                }
            }

            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                switch (e.Key)
                {
                    case Key.A:
                        SelectAll(true);
                        break;
                    case Key.U:
                        SelectAll(false);
                        break;
                }
            }
        }

        private void SelectEntry()
        {
            DataRecord activeRow = oBrowse.DataGrid.ActiveRecord as DataRecord;

            // Skips records that are not data records, since only data records carry a tag cell.
            if (activeRow == null || activeRow.RecordType != RecordType.DataRecord)
                return;

            // Deactivates the current cell before the tag is written straight into the record.
            if (oBrowse.DataGrid.ActiveCell != null)
                oBrowse.DataGrid.ActiveCell = null;

            Cell cell = activeRow.Cells["tag"];
            // An empty tag becomes false rather than true, so the first Space on a row whose tag
            // is DBNull leaves it unticked; later presses flip it.
            if (cell.Value == null || cell.Value is System.DBNull)
                cell.Value = false;
            else
                cell.Value = !(bool)cell.Value;
        }

        private void SelectAll(bool tag)
        {
            if (oBrowse.DataGrid.ActiveCell != null)
                oBrowse.DataGrid.ActiveCell = null;

            DataRecord row;
            // Sets the tag on each record in the grid's top-level Records collection.
            for (int i = 0; i < oBrowse.DataGrid.Records.Count; i++)
            {
                row = oBrowse.DataGrid.Records[i] as DataRecord;
                row.Cells["tag"].Value = tag; 
            }
        }

        private void ToolBar_Cm_Xoa()
        {
            // The toolbar delete button reuses the F8 path with no sender or args.
            oBrowse_F8(null, null);
        }

        private void oBrowse_F8(object sender, EventArgs e)
        {
            // Commits any open cell editor and the active record, so a just-ticked checkbox counts
            // in the check below.
            if (oBrowse.ActiveRecord != null)
            {
                // check if record is in edit mode
                if (oBrowse.DataGrid.ActiveCell != null &&
                    oBrowse.DataGrid.ActiveCell.IsInEditMode)
                    oBrowse.DataGrid.ActiveCell.EndEditMode();

                oBrowse.ActiveRecord.Update();
            }

            // check any checked row
            bool value = oBrowse.DataGrid.Records.Any(x => (x as DataRecord).Cells["tag"].Value.ToString() == "True");
            if (!value)
            {
                // show error message
                ExMessageBox.Show(1150, SysObj, "Phải đánh dấu trước khi xóa!", "",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // query
            if (ExMessageBox.Show(1145, SysObj, "Có chắn chắn xoá không?", "",
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                return;


            // Each tagged row adds one bracketed condition, joined with OR. Parameter names carry
            // the grid record index i, so they stay unique. With records 0 and 3 tagged, the text
            // becomes DELETE ctkhcc WHERE ((nam = @nam0 ...) OR (nam = @nam3 ...)).
            string sql = "DELETE ctkhcc WHERE ";
            string subsql = "";
            List<SqlParameter> parameters = new List<SqlParameter>();

            DataRecord row;
            for (int i = 0; i < oBrowse.DataGrid.Records.Count; i++)
            {
                row = oBrowse.DataGrid.Records[i] as DataRecord;
                if (row.Cells["tag"].Value.ToString() == "True")
                {
                    if (!subsql.Equals(""))
                        subsql += " OR ";

                    System.Data.DataRowView view = row.DataItem as DataRowView;
                    string subsql1 = "(nam = @nam{0} AND ky = @ky{0} AND ma_cc = @ma_cc{0} AND ISNULL(ma_bpcc, '') = @ma_bpcc{0})";

                    string nam = view["nam"].ToString().Trim();
                    string ky = view["ky"].ToString().Trim();
                    string ma_cc = view["ma_cc"].ToString().Trim();
                    // The SQL compares against ISNULL(ma_bpcc, ''), so a row whose ma_bpcc is
                    // DBNull matches the empty string produced here.
                    string ma_bpcc = view["ma_bpcc"].ToString().Trim();
                    subsql1 = string.Format(subsql1, i);
                    parameters.Add(new SqlParameter("@nam" + i, nam));
                    parameters.Add(new SqlParameter("@ky" + i, ky));
                    parameters.Add(new SqlParameter("@ma_cc" + i, SqlDbType.VarChar) { Value = ma_cc });
                    parameters.Add(new SqlParameter("@ma_bpcc" + i, SqlDbType.VarChar) { Value = ma_bpcc });
                    subsql += subsql1;

                }
            }
            sql += "(" + subsql + ")";
            // call delete
            System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(sql);
            cmd.Parameters.AddRange(parameters.ToArray());

            // All tagged rows go in one statement, then the grid reloads so the deleted rows
            // disappear.
            SysObj.ExcuteNonQuery(cmd);

            // call refresh
            oBrowse_CTRL_R(null, null);
        }

        private void ToolBar_Cm_Sua()
        {
            // The toolbar edit button runs the same path as F3.
            oBrowse_F3(null, null);
        }

        private void oBrowse_F3(object sender, EventArgs e)
        {
            if (oBrowse.ActiveRecord == null)
                return;

            DataRecord row = oBrowse.ActiveRecord;

            // create filter parameter
            string nam = nYear.ToString().Trim();
            string ky = row.Cells["ky"].Value.ToString().Trim();
            string ma_cc = row.Cells["ma_cc"].Value.ToString().Trim();
            string ma_bpcc = row.Cells["ma_bpcc"].Value.ToString().Trim();

            // The dialog edits a one-row copy with the same schema, so the grid's own row is left
            // untouched until the reload.
            DataTable table = (row.DataItem as DataRowView).DataView.Table.Clone();
            table.Rows.Add((row.DataItem as DataRowView).Row.ItemArray);
            FaSuakhF3 frm = new FaSuakhF3()
            {
                Title = oBrowse.frmBrw.Title,
                BindingSysObj = SysObj,
                DataContext = table.DefaultView
            };
            // Cancelling the edit dialog sends nothing.
            if (frm.ShowDialog() != true)
                return;

            DataTable changedTable;
            SqlCommand cmd;

            changedTable = table.GetChanges();
            if (changedTable == null || changedTable.Rows.Count == 0)
                return;

            // The procedure named by storeUpdate receives the row keys plus gt_kh_ky, gt_cl2 and
            // Dien_giai from the edited copy.
            cmd = new SqlCommand();
            cmd.CommandText = storeUpdate;
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@Nam", SqlDbType.Int).Value = nam;
            cmd.Parameters.Add("@Ky", SqlDbType.Int).Value = ky;
            cmd.Parameters.Add("@ma_cc", SqlDbType.VarChar).Value = ma_cc;
            cmd.Parameters.Add("@ma_bpcc", SqlDbType.VarChar).Value = ma_bpcc;
            cmd.Parameters.Add("@Gt_kh_ky", SqlDbType.Decimal).Value = table.Rows[0]["gt_kh_ky"];
            cmd.Parameters.Add("@Gt_cl", SqlDbType.Decimal).Value = table.Rows[0]["gt_cl2"];
            cmd.Parameters.Add("@Dien_giai", SqlDbType.NVarChar).Value = table.Rows[0]["Dien_giai"];
            SysObj.ExcuteNonQuery(cmd);

            // Reloads so the grid shows the values as stored.
            oBrowse_CTRL_R(sender, null);
        }

        private void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // (1) save current selected index
            int index = 0;
            // Remembers the active record's position so it can be restored after the data source
            // is replaced.
            if (oBrowse.ActiveRecord != null)
                index = oBrowse.ActiveRecord.Index;

            // (2) reload data from DB
            dsFasuakh = SysObj.ExcuteReader(cmdQuery);
            if (dsFasuakh == null || dsFasuakh.Tables.Count == 0)
                return;

            oBrowse.DataGrid.DataSource = dsFasuakh.Tables[0].DefaultView;

            // (3) selected previous index
            // delay select grid row to fix in safe way
            oBrowse.DataGrid.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() =>
            {
                try
                {
                    // Index 0 is left to the grid's default. An index past the end is clamped, so
                    // index 7 with 5 records selects record 4.
                    if (index > 0 && oBrowse.DataGrid.Records.Count > 0)
                    {
                        if (oBrowse.DataGrid.Records.Count <= index)
                            index = oBrowse.DataGrid.Records.Count - 1;
                        Debug.WriteLine(index, "Index");
                        Debug.WriteLine(oBrowse.DataGrid.Records.Count, "Count");
                        oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[index];
                    }
                }
                catch (Exception ex)
                {
                    // Failures while reselecting are only written to debug output.
                    Debug.WriteLine(ex.Message);
                }
            }));
        }
    }

}
