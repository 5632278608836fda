/*
 * Runs a menu command end to end. It reads the command row, lets the user choose a year and period
 * range in a filter dialog, and runs the query procedure named in the row. The result goes into a
 * browse grid with a tag column that the user marks row by row. Tagged rows are deleted from table
 * ctkhts through one parameterized DELETE, and the active row is edited in FaSuakhF3 and saved
 * through a second procedure. Show fills the shared fields drCommandInfo, cmdQuery, storeUpdate,
 * nYear and oBrowse, and the grid handlers that run afterwards read them.
 */
using System;
using FaSuakhLoc = FxSuakh.FaSuakhLoc;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Data;
using System.Windows;
using System.Data.SqlClient;
using JalroTra;
using LorlaNor;
using LorlaNor.SM.FormBrowse1;
using DataPresenter = Infragistics.Windows.DataPresenter;

namespace FaSuakh
{
    public class StartUp : StartupBase
    {
        private DataSet dsFasuakh;
        
        /// <summary>
        /// Menu command row; it supplies the titles, the procedure names and the browse layouts.
        /// </summary>
        private DataRow drCommandInfo;
        private FormBrowse1 oBrowse;
        private DataTable dtInfo;
        private SqlCommand cmdQuery;
        /// <summary>
        /// Pipe-separated browse layout; its first element is the column-width string handed to
        /// FormBrowse1.
        /// </summary>
        private string[] sFieldArrays;
        DataTable dtFilter = new DataTable("Filter");
        /// <summary>
        /// Update procedure, taken from the second ';'-separated part of store_proc; for
        /// "procA;procB" the query is procA and the update is procB.
        /// </summary>
        private string storeUpdate = "";
        
        /// <summary>
        /// Left at 0 in this class, so the Vbrowse1/Ebrowse1 layouts are the ones chosen.
        /// </summary>
        private int nMau_bc = 0;
        
        public static string M_ip_tien = "";
        public static DateTime M_ngay_ct0;
        public static DateTime M_ngay_ks;
        public static string KeyFilter = "";

        int nYear = DateTime.Now.Year;
        int nMonth1 = DateTime.Now.Month;
        int nMonth2 = DateTime.Now.Month;
       
        public override void Run()
        {
            StartupBase.Namespace = "FaSuakh";
            Show(StartupBase.Menu_Id);
        }
        private void Show(string menu_Id)
        {
            drCommandInfo = SysFunc.GetCommandInfo(StartupBase.SysObj, menu_Id);

            // Without a command row there is nothing to build. The application is shut down only
            // when not running inside ZalnoVel; inside that host the method just returns.
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0)
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown();
                return;
            }

            // The casts require these system variables to hold a DateTime, and the parse requires
            // M_THANG1/M_THANG2 to be integer text.
            M_ngay_ct0 = (DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_KY1");
            M_ngay_ks = (DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_KS");
            nMonth1 = Int32.Parse(StartupBase.SysObj.GetSysVar("M_THANG1").ToString());
            nMonth2 = Int32.Parse(StartupBase.SysObj.GetSysVar("M_THANG2").ToString());
            M_ip_tien = StartupBase.SysObj.GetOption("M_IP_TIEN").ToString().Trim();

            #region Xử lý lọc dữ liệu
            dtInfo = new DataTable("tblInfo");
            dtInfo.Columns.Add(new DataColumn("ngay_ct1", typeof(DateTime)));
            dtInfo.Columns.Add(new DataColumn("ngay_ct2", typeof(DateTime)));
            dtInfo.Rows.Add(dtInfo.NewRow());
            
            // The default date range covers the current month's period.
            DateTime ngay_ct1 = NgayTC.StartOfPeriod(DateTime.Now.Year, DateTime.Now.Month);  // Lấy ngày đầu kỳ và cuối kỳ
            DateTime ngay_ct2 = NgayTC.EndOfPeriod(DateTime.Now.Year, DateTime.Now.Month);

            dtFilter.Columns.Add("nam", typeof(int));
            dtFilter.Columns.Add("ky1", typeof(int));
            dtFilter.Columns.Add("ky2", typeof(int));
            dtFilter.Columns.Add("ngay_ct1", typeof(DateTime));
            dtFilter.Columns.Add("ngay_ct2", typeof(DateTime));
            
            dtFilter.Rows.Add(new object[] { DateTime.Now.Year, nMonth1, nMonth2, ngay_ct1, ngay_ct2 });

            FaSuakhLoc frmFilter = new FaSuakhLoc() { DataContext = dtFilter };
            frmFilter.BindingSysObj = StartupBase.SysObj;
            frmFilter.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo[StartupBase.M_LAN.Equals("V") ? "bar" : "bar2"].ToString());
            LorlaNor.SysFunc.LoadIcon(frmFilter);

            #endregion

            // Cancelling the filter ends the command without querying.
            if (frmFilter.ShowDialog() != true) return;

            string[] pro_Ctk1 = drCommandInfo["store_proc"].ToString().Split(";".ToCharArray());
            if (pro_Ctk1.Length == 0) return;
            if (pro_Ctk1.Length > 1)
                storeUpdate = pro_Ctk1[1];
            
            // Fallback values that remain if the filter row cannot be read below.
            nMonth1 = 1;
            nMonth2 = 1;
            nYear = 2017;
            // Chọn thời gian trên form filter
            try
            {
                nMonth1 = (int)dtFilter.Rows[0]["ky1"];
                nMonth2 = (int)dtFilter.Rows[0]["ky2"];
                nYear = (int)dtFilter.Rows[0]["nam"];
            }
            catch (Exception ex)
            {
            }

            StartupBase.SysObj.SetSysvar("M_THANG1", nMonth1);
            StartupBase.SysObj.SetSysvar("M_THANG2", nMonth2);
            // cmdQuery is kept in a field so the same parameters can be run again.
            cmdQuery = new SqlCommand(pro_Ctk1[0]);
            cmdQuery.CommandType = CommandType.StoredProcedure;
            cmdQuery.Parameters.Add("@Nam", SqlDbType.Int).Value = nYear;
            cmdQuery.Parameters.Add("@Ky1", SqlDbType.Int).Value = nMonth1;
            cmdQuery.Parameters.Add("@Ky2", SqlDbType.Int).Value = nMonth2;
            cmdQuery.Parameters.Add("@Advance", SqlDbType.VarChar).Value = KeyFilter;

            dsFasuakh = StartupBase.SysObj.ExcuteReader(cmdQuery);
            // No result set means no browse window is shown.
            if (dsFasuakh == null || dsFasuakh.Tables.Count == 0) return;

            // Đặt tên thông dựa vào ngôn ngữ & đưa vào biến cục bộ
            if (StartupBase.M_LAN.Equals("V"))
                if (nMau_bc == 0)
                    sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
                else
                    sFieldArrays = drCommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray());
            else
                if (nMau_bc == 0)
                    sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
                else
                    sFieldArrays = drCommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());

            string sColWidth = sFieldArrays[0];     // Lấy rộng cột từ table takebrowse
            oBrowse = new FormBrowse1(StartupBase.SysObj, dsFasuakh.Tables[0].DefaultView, sColWidth);
            // F3 and the toolbar Sua button both open the edit form; F8 and the toolbar Xoa button
            // both delete the tagged rows.
            oBrowse.F3 += new FormBrowse1.GridKeyUp_F3(oBrowse_F3);
            oBrowse.frmBrw.ToolBar.Cm_Sua += new ListToolBar.Execute(ToolBar_Cm_Sua);
            oBrowse.F8 += new FormBrowse1.GridKeyUp_F8(oBrowse_F8);
            oBrowse.frmBrw.ToolBar.Cm_Xoa += new ListToolBar.Execute(ToolBar_Cm_Xoa);
            oBrowse.frmBrw.PreviewKeyUp += new System.Windows.Input.KeyEventHandler(frmBrw_PreviewKeyUp);
            oBrowse.DataGrid.FieldLayoutInitialized += DataGrid_FieldLayoutInitialized;

            LorlaNor.SysFunc.LoadIcon(oBrowse.frmBrw);
            oBrowse.frmBrw.EscToClose = true;

            oBrowse.frmBrw.Title = drCommandInfo[StartupBase.M_LAN.Equals("V") ? "bar" : "bar2"].ToString().Trim();
            oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(oBrowse.frmBrw.Title);
            oBrowse.frmBrw.LanguageID = "FaSuakh_2";
            // Modal; the handlers wired above run while this call is blocked.
            oBrowse.ShowDialog();
        }
        void DataGrid_FieldLayoutInitialized(object sender, Infragistics.Windows.DataPresenter.Events.FieldLayoutInitializedEventArgs e)
        {
            var grid = sender as Infragistics.Windows.DataPresenter.XamDataGrid;
            // Only the tag field is made editable, and it must exist in the first field layout or
            // the indexer fails.
            grid.FieldLayouts[0].Fields["tag"].Settings.AllowEdit = true;
        }

        void frmBrw_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Space with no modifier toggles the active row; Ctrl+A tags every row and Ctrl+U
            // untags every row. Other keys and modifier combinations do nothing.
            if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.None)
            {
                switch (e.Key)
                {
                    case System.Windows.Input.Key.Space: SelectEntry(); break;
                    default: break;
                }
                return;
            }

            if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control)
            {
                switch (e.Key)
                {
                    case System.Windows.Input.Key.A: SelectAll(true); break;
                    case System.Windows.Input.Key.U: SelectAll(false); break;
                    default: break;
                }
                return;
            }

        }
        private void SelectEntry()
        {
            DataPresenter.DataRecord record = oBrowse.DataGrid.ActiveRecord as DataPresenter.DataRecord;
            // Header or summary records are ignored; only data records carry a tag.
            if (record == null || record.RecordType != DataPresenter.RecordType.DataRecord) return;
            // The active cell is cleared before the tag is written directly to the record.
            if (oBrowse.DataGrid.ActiveCell != null) oBrowse.DataGrid.ActiveCell = null;
            DataPresenter.Cell cell = record.Cells["tag"];
            // An unset tag becomes false; a set tag is inverted.
            if (cell.Value == null || cell.Value is DBNull) cell.Value = false;
            else cell.Value = !((bool)cell.Value);
        }
        private void SelectAll(bool tag)
        {
            if (oBrowse.DataGrid.ActiveCell != null) oBrowse.DataGrid.ActiveCell = null;

            // Walks the top-level records and sets each tag to the same value.
            for (int index = 0; index < oBrowse.DataGrid.Records.Count; index++)
            {
                DataPresenter.DataRecord record = oBrowse.DataGrid.Records[index] as DataPresenter.DataRecord;
                record.Cells["tag"].Value = tag;
            }
        }

        #region Delete Record

        void ToolBar_Cm_Xoa()
        {
            oBrowse_F8(null, null);
        }
        void oBrowse_F8(object sender, EventArgs e)
        {
            // Đóng trạng thái EditMode để key F8 xoa text thay vì bị vào style Selected một dòng
            if (oBrowse.ActiveRecord != null)
            {
                // Ending edit mode and calling Update commits any pending edit on the active row,
                // so the tag check below sees its current value.
                if (oBrowse.DataGrid.ActiveCell != null && oBrowse.DataGrid.ActiveCell.IsInEditMode)
                    oBrowse.DataGrid.ActiveCell.EndEditMode();
                oBrowse.ActiveRecord.Update(); // Save Row Data changed
            }
            // Nothing is deleted unless at least one record has its tag shown as "True".
            if (!oBrowse.DataGrid.Records.Any(x => ((DataPresenter.DataRecord)x).Cells["tag"].Value.ToString() == "True"))
            {
                ExMessageBox.Show(1150, StartupBase.SysObj, "Phải đánh dấu trước khi xóa!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            // The confirmation defaults to No.
            if (ExMessageBox.Show(1145, StartupBase.SysObj, "Có chắn chắn xoá không?", "", MessageBoxButton.YesNo, MessageBoxImage.Question,MessageBoxResult.No) == MessageBoxResult.No)
                return;

            System.Collections.Generic.List<DataRowView> listDeleteRow = new List<DataRowView>();
            List<SqlParameter> listParams = new List<SqlParameter>();
            // The statement is built as one OR of per-row conditions. Two tagged records at
            // indices 0 and 3 give "DELETE ctkhts WHERE ((... @nam0 ...) OR (... @nam3 ...))".
            string ctyTemplate = "DELETE ctkhts WHERE ";
            string where = "";
            for (int index = 0; index < oBrowse.DataGrid.Records.Count; index++)
            {
                DataPresenter.DataRecord record = oBrowse.DataGrid.Records[index] as DataPresenter.DataRecord;
                if (record.Cells["tag"].Value.ToString() == "True")
                {
                    if (!where.Equals("")) where += " OR ";

                    DataRowView drv = record.DataItem as DataRowView;
                    listDeleteRow.Add(drv);

                    // The five key columns of each row are bound as parameters, suffixed with the
                    // record index so the names stay unique across rows.
                    string whereTemplate = "(nam = @nam{0} AND ky = @ky{0} AND so_the_ts = @so_the_ts{0} AND ma_bpts = @ma_bpts{0} AND id_ma_nv = @id_ma_nv{0})";
                    string nam = drv["nam"].ToString().Trim();
                    string ky = drv["ky"].ToString().Trim();
                    string so_the_ts = drv["so_the_ts"].ToString().Trim();
                    string ma_bpts = drv["ma_bpts"].ToString().Trim();
                    string id_ma_nv = drv["id_ma_nv"].ToString().Trim();

                    whereTemplate = string.Format(whereTemplate, index);
                    listParams.Add(new SqlParameter("@nam" + index, nam));
                    listParams.Add(new SqlParameter("@ky" + index, ky));
                    listParams.Add(new SqlParameter("@so_the_ts" + index, so_the_ts));
                    listParams.Add(new SqlParameter("@ma_bpts" + index, ma_bpts));
                    listParams.Add(new SqlParameter("@id_ma_nv" + index, id_ma_nv));
                    where += whereTemplate;
                }
            }
            // The outer parentheses group the OR chain into a single condition.
            ctyTemplate = ctyTemplate + "(" + where + ")";

            SqlCommand cmdDelete = new SqlCommand(ctyTemplate);
            cmdDelete.Parameters.AddRange(listParams.ToArray());
            StartupBase.SysObj.ExcuteNonQuery(cmdDelete);

            // Rows are removed from the grid's view only after the DELETE has been sent.
            foreach (DataRowView drv in listDeleteRow)
            {
                drv.Delete();
            }
        }
        #endregion

        #region Edit Record
        void ToolBar_Cm_Sua()
        {
            oBrowse_F3(null, null);
        }
        void oBrowse_F3(object sender, EventArgs e)
        {
            // Without an active row there is nothing to edit.
            if (oBrowse.ActiveRecord == null) return;
            FaSuakhF3 frmEdit = new FaSuakhF3()
            {
                Title = oBrowse.frmBrw.Title,
                BindingSysObj = StartupBase.SysObj
            };

            Infragistics.Windows.DataPresenter.DataRecord record = oBrowse.ActiveRecord;
            // The year comes from the filter choice; period, asset and department come from the
            // selected row and are read before the dialog, so they identify the row as it was.
            string nam = nYear.ToString().Trim();
            string ky = record.Cells["ky"].Value.ToString().Trim();
            string so_the_ts = record.Cells["so_the_ts"].Value.ToString().Trim();
            string ma_bpts = record.Cells["ma_bpts"].Value.ToString().Trim();

            // The dialog edits a one-row copy with the same schema, so the grid row stays
            // untouched unless the user confirms.
            DataTable dtEdit = ((record.DataItem as DataRowView).DataView.Table).Clone();
            dtEdit.Rows.Add((record.DataItem as DataRowView).Row.ItemArray);
            frmEdit.DataContext = dtEdit.DefaultView;

            if (frmEdit.ShowDialog() != true) return;
            DataTable newValues = dtEdit.GetChanges();
            // No update is sent when GetChanges returns no rows.
            if (newValues == null || newValues.Rows.Count == 0) return;

            SqlCommand cmdUpdate = new SqlCommand();
            cmdUpdate.CommandText = storeUpdate;
            cmdUpdate.CommandType = CommandType.StoredProcedure;
            // The key parameters are the values captured before editing; the value parameters
            // below come from the edited copy, with gt_cl2 sent as @Gt_cl.
            cmdUpdate.Parameters.Add("@Nam", SqlDbType.Int).Value = nam;
            cmdUpdate.Parameters.Add("@Ky", SqlDbType.Int).Value = ky;
            cmdUpdate.Parameters.Add("@So_the_ts", SqlDbType.VarChar).Value = so_the_ts;
            cmdUpdate.Parameters.Add("@ma_bpts", SqlDbType.VarChar).Value = ma_bpts;
            cmdUpdate.Parameters.Add("@id_ma_nv", SqlDbType.Int).Value = dtEdit.Rows[0]["id_ma_nv"];
            cmdUpdate.Parameters.Add("@Gt_kh_ky", SqlDbType.Decimal).Value = dtEdit.Rows[0]["gt_kh_ky"];
            cmdUpdate.Parameters.Add("@Gt_cl", SqlDbType.Decimal).Value = dtEdit.Rows[0]["gt_cl2"];
            cmdUpdate.Parameters.Add("@Dien_giai", SqlDbType.NVarChar).Value = dtEdit.Rows[0]["Dien_giai"];

            (record.DataItem as DataRowView).Row.ItemArray = dtEdit.Rows[0].ItemArray;
            (record.DataItem as DataRowView).Row.Table.AcceptChanges();

            // The grid row has already been overwritten with the edited values and accepted before
            // the procedure runs.
            StartupBase.SysObj.ExcuteNonQuery(cmdUpdate);
        }

        void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // CTRL_R Event
            int index = 0;
            if (oBrowse.ActiveRecord != null) index = oBrowse.ActiveRecord.Index;
            dsFasuakh = StartupBase.SysObj.ExcuteReader(cmdQuery);
            if (dsFasuakh == null || dsFasuakh.Tables.Count == 0) return;
            oBrowse.DataGrid.DataSource = dsFasuakh.Tables[0].DefaultView;
            oBrowse.DataGrid.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    if (index > 0 && oBrowse.DataGrid.Records.Count > 0)
                    {
                        if (oBrowse.DataGrid.Records.Count <= index) index = oBrowse.DataGrid.Records.Count - 1;
                        Debug.WriteLine(index, "Index");
                        Debug.WriteLine(oBrowse.DataGrid.Records.Count, "Count");

                        oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[index];
                    }
                }
                catch (Exception ex) { Debug.WriteLine(ex.Message); }
            }), System.Windows.Threading.DispatcherPriority.Background);
        }
        #endregion
    }
}
