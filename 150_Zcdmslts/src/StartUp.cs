/*
 * Runs one menu command: it asks for a year and a period range, loads the stored procedure's rows
 * into a browse grid, and lets the user view, add, edit, delete and print rows of the ctslts
 * table. Run reads the command's settings row and shows ZcdmsltsLoc over a one-row table. It then
 * fills the static cmd, nam, ky, ky2 and dtInfo fields that the key and toolbar handlers reuse.
 * Add, edit and delete each write through their own parameterized SQL, re-run the shared stored
 * procedure command to reload the grid, and then reselect the record at the old position.
 */
using System;
using System.Data;
using System.Windows;
using System.Diagnostics;
using System.Data.SqlClient;
using LorlaNor;
using SmReport;
using SmDefine;
using JalroTra;
using LorlaNor.SM.FormBrowse1;
using System.Windows.Threading;

namespace Zcdmslts
{
    /// <summary>
    /// Entry point for the command; the toolbar buttons Sua, Moi, In and Xoa forward to the F3, F4,
    /// F7 and F8 handlers with null arguments.
    /// </summary>
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Filled from the system variables of the same names at the start of Run; the direct cast
        /// throws if a variable does not hold a DateTime.
        /// </summary>
        public static DateTime M_NGAY_KY1, M_NGAY_KS;
        /// <summary>
        /// Settings row for Menu_Id; it supplies the titles, the browse column lists, store_proc
        /// and rep_file.
        /// </summary>
        static DataRow drCommandInfo;
        public static FormBrowse1 oBrowse;
        /// <summary>
        /// Copied from the filter dialog's row in Run; Insert, Update and Delete bind nam rather
        /// than the row's own year, and F4 prefills new rows with nam and ky.
        /// </summary>
        public static int nam, ky, ky2;
        /// <summary>
        /// One-row header table given to the report as its first table.
        /// </summary>
        static DataTable dtInfo;
        /// <summary>
        /// Built once in Run and re-executed after every change to refresh the grid, so its year
        /// and period parameters stay fixed until Run runs again.
        /// </summary>
        public static SqlCommand cmd;
        #region Startup
        /// <summary>
        /// Chạy chương trình.
        /// </summary>
        public override void Run()
        {
            Namespace = "Zcdmslts";

            M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            M_NGAY_KS = (DateTime)SysObj.GetSysVar("M_NGAY_KS");

            // With no settings row the command cannot continue; the whole application is shut down
            // unless the host process is named ZalnoVel, in which case Run just returns.
            drCommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
            if (drCommandInfo == null)
            {
                ExMessageBox.Show(1001, SysObj, string.Format("Không có menu_id {0}", Menu_Id));
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown();
            }
            else
            {
                // This table is the filter dialog's DataContext, and its single row is read back
                // after the dialog closes, so its column names and Int32 types must match what the
                // dialog binds and what the casts below expect.
                DataTable dt = new DataTable("F4");
                dt.Columns.Add("nam", typeof(Int32));
                dt.Columns.Add("ky", typeof(Int32));
                dt.Columns.Add("ky2", typeof(Int32));
                dt.Columns.Add("ngay_ct1", typeof(DateTime));
                dt.Columns.Add("ngay_ct2", typeof(DateTime));
                // Defaults used if the system variables cannot be read: the first day of the
                // current month, with both periods set to the current month.
                DateTime ngayct1 = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                DateTime ngayct2 = ngayct1;
                int iKyd = ngayct1.Month;
                int iKyc = ngayct2.Month;
                try
                {
                    // An empty value falls back to the current month. Any exception is only
                    // logged, and values assigned before the failing step keep their new values;
                    // for example, a period of 13 converts, then fails in the DateTime
                    // constructor, leaving iKyd at 13 and ngayct1 at the default.
                    object oKyd = SysObj.GetSysVar("M_THANG1");
                    object oKyc = SysObj.GetSysVar("M_THANG2");
                    iKyd = oKyd.ToString() == "" ? DateTime.Now.Month : Convert.ToInt16(oKyd);
                    iKyc = oKyc.ToString() == "" ? DateTime.Now.Month : Convert.ToInt16(oKyc);
                    ngayct1 = new DateTime(DateTime.Now.Year, iKyd, 1);
                    ngayct2 = new DateTime(DateTime.Now.Year, iKyd, 1);
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                }
                // The end date is the last day of ngayct2's month: 1 March plus one month is 1
                // April, minus one day is 31 March.
                dt.Rows.Add(DateTime.Now.Year, iKyd, iKyc, ngayct1, ngayct2.AddMonths(1).AddDays(-1));
                // M_LAN "V" selects the Title column; any other value selects Title2.
                ZcdmsltsLoc loc = new ZcdmsltsLoc { DataContext = dt, Title = SysFunc.Cat_Dau(drCommandInfo[M_LAN == "V" ? "Title" : "Title2"].ToString()) };
                // Cancelling the filter ends the command before any query runs.
                if (!loc.ShowDialog()) return;

                // Untyped columns; the row added below holds the year and the start period padded
                // to two digits (3 becomes "03"), and its third column is left empty.
                dtInfo = new DataTable("tblInfo");
                dtInfo.Columns.Add("nam");
                dtInfo.Columns.Add("ky");
                dtInfo.Columns.Add("ky2");
                string sFilterBrowse;
                if (M_LAN == "V") sFilterBrowse = drCommandInfo["Vbrowse1"].ToString(); else sFilterBrowse = drCommandInfo["Ebrowse1"].ToString();

                // The procedure name comes from the settings row; no connection is set on the
                // command here.
                cmd = new SqlCommand(drCommandInfo["store_proc"].ToString());
                cmd.CommandType = CommandType.StoredProcedure;
                // Each chained assignment stores the dialog value in both the static field and the
                // parameter; the Int32 casts rely on the typed columns of the F4 table.
                cmd.Parameters.Add("@Nam", SqlDbType.Int).Value = nam = (Int32)dt.Rows[0]["nam"]; 
                cmd.Parameters.Add("@Ky", SqlDbType.Int).Value = ky = (Int32)dt.Rows[0]["ky"];
                cmd.Parameters.Add("@Ky2", SqlDbType.Int).Value = ky2 = (Int32)dt.Rows[0]["ky2"];

                dtInfo.Rows.Add(nam, ky.ToString().Trim().PadLeft(2, '0'));
                DataSet dsUser = SysObj.ExcuteReader(cmd);

                // The grid shows the first result table; the column list picked by M_LAN (Vbrowse1
                // or Ebrowse1) is handed to FormBrowse1.
                oBrowse = new FormBrowse1(SysObj, dsUser.Tables[0].DefaultView, sFilterBrowse);
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo[M_LAN == "V" ? "Title" : "Title2"].ToString());

                oBrowse.F2 += new FormBrowse1.GridKeyUp_F2(oBrowse_F2);
                oBrowse.F3 += new FormBrowse1.GridKeyUp_F3(oBrowse_F3);
                oBrowse.F4 += new FormBrowse1.GridKeyUp_F4(oBrowse_F4);
                oBrowse.F7 += new FormBrowse1.GridKeyUp_F7(oBrowse_F7);
                oBrowse.F8 += new FormBrowse1.GridKeyUp_F8(oBrowse_F8);

                oBrowse.frmBrw.ToolBar.Cm_Sua += new ListToolBar.Execute(ToolBar_Cm_Sua);
                oBrowse.frmBrw.ToolBar.Cm_Moi += new ListToolBar.Execute(ToolBar_Cm_Moi);
                oBrowse.frmBrw.ToolBar.Cm_In += new ListToolBar.Execute(ToolBar_Cm_In);
                oBrowse.frmBrw.ToolBar.Cm_Xoa += new ListToolBar.Execute(ToolBar_Cm_Xoa);

                oBrowse.frmBrw.LanguageID = "ZcdmsltsBrowse";
                oBrowse.ShowDialog();
            }
        }

        void ToolBar_Cm_In()
        {
            oBrowse_F7(null, null);
        }

        void oBrowse_F7(object sender, EventArgs e)
        {
            // Builds the report data from a copy of dtInfo, since a DataTable can belong to only
            // one DataSet and printing twice would otherwise throw. It adds the grid's current
            // view turned into a table, applies DSCopyWithFilter against "Table", and previews it
            // with the rep_file layout.
            ReportManager rm = new ReportManager(SysObj, drCommandInfo["rep_file"].ToString());
            DataSet ds = new DataSet();
            ds.Tables.Add(dtInfo.Copy());
            ds.Tables.Add(((DataView)oBrowse.DataGrid.DataSource).ToTable());
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref ds, "Table");
            rm.Preview(ds);
        }

        void ToolBar_Cm_Xoa()
        {
            oBrowse_F8(null, null);
        }

        void ToolBar_Cm_Moi()
        {
            oBrowse_F4(null, null);
        }

        void ToolBar_Cm_Sua()
        {
            oBrowse_F3(null, null);
        }
        static public bool sorted = false;

        void oBrowse_F8(object sender, EventArgs e)
        {
            // Only data records are handled; other record types, such as group rows, are compared
            // by type name and ignored.
            if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.GetType().ToString() != typeof(Infragistics.Windows.DataPresenter.DataRecord).ToString()) return;
            if (!SysFunc.CheckPermission(SysObj, ActionTask.Delete, Menu_Id))
            {
                ExMessageBox.Show(0022, SysObj, "Không có quyền xóa sản lượng tài sản!", SysObj.GetSysVar("M_FAST_VER").ToString());
                return;
            }
            // The confirmation defaults to No; any answer but Yes cancels.
            if (ExMessageBox.Show(1920, SysObj, "Có chắc chắn xóa không ?", SysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
                return;

            Infragistics.Windows.DataPresenter.DataRecord dr = oBrowse.ActiveRecord;
            // The position is saved now because the grid source is replaced below.
            DataRowView drv = dr.DataItem as DataRowView;int index = dr.Index;
            // The database row is removed first, and the grid is touched only if at least one row
            // was affected.
            if (!Delete(drv.Row))
                return;
            drv.Delete();
            // Reloads with the same stored procedure command, so the filter from Run still
            // applies.
            oBrowse.DataGrid.DataSource = SysObj.ExcuteReader(cmd).Tables[0].DefaultView;
            // The reselection is queued at Background priority so the grid has built records for
            // the new source first. The index is clamped to the last record: deleting index 4 of 5
            // rows leaves 4, so index 3 is selected. An empty grid selects nothing.
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                if (oBrowse.DataGrid.Records.Count == 0) return;
                if (index >= oBrowse.DataGrid.Records.Count) index = oBrowse.DataGrid.Records.Count - 1;
                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[index];
            }), DispatcherPriority.Background);
        }

        /// <summary>
        /// Add handler: the permission check comes first, then a clone of the grid table's schema
        /// (no rows) gets one new row prefilled with nam, ky and sl_kh 0 for the dialog to edit.
        /// </summary>
        void oBrowse_F4(object sender, EventArgs e)
        {
            if (!SysFunc.CheckPermission(SysObj, ActionTask.Add, Menu_Id))
            {
                ExMessageBox.Show(0020, SysObj, "Không có quyền thêm mới sản lượng tài sản!", SysObj.GetSysVar("M_FAST_VER").ToString());
                return;
            }
            NewFrm frm = new NewFrm();
            frm.InEditMode.IsEditMode = true;
            DataView dv = (DataView)oBrowse.DataGrid.DataSource;
            DataTable dt = dv.Table.Clone();
            dt.Rows.Add(dt.NewRow());
            dt.Rows[0]["nam"] = nam;
            dt.Rows[0]["ky"] = ky;
            dt.Rows[0]["sl_kh"] = 0;
            frm.DataContext = dt;
            if (M_LAN == "V") frm.Title = "Them san luong tai san";
            else frm.Title = "Add fixed asset product";
            // ShowDialog returns a nullable bool; only an explicit true continues.
            bool? bResult = frm.ShowDialog();
            if (bResult != true) return;
            // The selection is restored by position, not by the new row's key, so the reselected
            // record may not be the inserted one.
            int index = 0;
            if (oBrowse.ActiveRecord != null) 
            { 
                index = oBrowse.ActiveRecord.Index;
            }
            if (!Insert(dt.Rows[0])) return;
            oBrowse.DataGrid.DataSource = SysObj.ExcuteReader(cmd).Tables[0].DefaultView;
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                if (oBrowse.DataGrid.Records.Count == 0) return;
                if (index >= oBrowse.DataGrid.Records.Count) index = oBrowse.DataGrid.Records.Count - 1;
                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[index];
            }), DispatcherPriority.Background);
        }

        /// <summary>
        /// Edit handler: the permission check comes before the record check. The row is copied into
        /// a clone so the dialog never edits the grid's own row, and OldItem gets the original.
        /// Rows whose trimmed ma_dvcs differs from the current unit's M_ma_dvcs are refused.
        /// </summary>
        void oBrowse_F3(object sender, EventArgs e)
        {
            if (!SysFunc.CheckPermission(SysObj, ActionTask.Edit, Menu_Id))
            {
                ExMessageBox.Show(0021, SysObj, "Không có quyền sửa sản lượng tài sản!", SysObj.GetSysVar("M_FAST_VER").ToString());
                return;
            }
            if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.GetType().ToString() != typeof(Infragistics.Windows.DataPresenter.DataRecord).ToString()) return;
            Infragistics.Windows.DataPresenter.DataRecord dr = oBrowse.ActiveRecord;
            DataRowView drv = dr.DataItem as DataRowView;
            DataTable dt = drv.DataView.Table.Clone();
            dt.Rows.Add(drv.Row.ItemArray);
            if (drv["ma_dvcs"].ToString().Trim() != SysObj.M_ma_dvcs.Trim())
            {
                ExMessageBox.Show(6015, SysObj, "Không được sửa sản lượng tài sản của mã đơn vị cơ sở khác!", SysObj.GetSysVar("M_FAST_VER").ToString()); 
                return;
            }
            NewFrm frm = new NewFrm();
            frm.InEditMode.IsEditMode = true;
            frm.DataContext = dt;
            frm.OldItem = drv;
            if (M_LAN == "V") frm.Title = "Sua thong tin san luong tai san";
            else frm.Title = "Edit fixed asset product";
            bool? bResult = frm.ShowDialog();
            if (bResult != true) return;
            int index = dr.Index;
            // Update must run before the reload because it reads the old key values from the
            // still-active record.
            if(!Update(dt.Rows[0])) return;
            oBrowse.DataGrid.DataSource = SysObj.ExcuteReader(cmd).Tables[0].DefaultView;
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                if (oBrowse.DataGrid.Records.Count == 0) return;
                if (index >= oBrowse.DataGrid.Records.Count) index = oBrowse.DataGrid.Records.Count - 1;
                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[index];
            }), DispatcherPriority.Background);
        }

        /// <summary>
        /// View handler: there is no permission check, and the dialog binds directly to the grid's
        /// row with edit mode off.
        /// </summary>
        void oBrowse_F2(object sender, EventArgs e)
        {
            NewFrm frm = new NewFrm();
            frm.InEditMode.IsEditMode = false;
            if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.GetType().ToString() != typeof(Infragistics.Windows.DataPresenter.DataRecord).ToString()) return;
            frm.DataContext = oBrowse.ActiveRecord.DataItem as DataRowView;
            if (M_LAN == "V") frm.Title = "Xem thong tin san luong tai san";
            else frm.Title = "View fixed asset product";
            frm.ShowDialog();
        }

        /// <summary>
        /// The year comes from nam, not from the row. The creation fields (date0, time0, user_id0,
        /// user_name0) and the last-change fields get the same date, the same "HH:mm:ss" time and
        /// the first row of UserInfo. Returns true only when at least one row was inserted.
        /// </summary>
        bool Insert(DataRow r)
        {
            string sSQL = "INSERT INTO ctslts(nam, ky, so_the_ts,ma_bpts, sl_kh,[date],[time],user_id,user_name,date0,time0,user_id0,user_name0)";
            sSQL += "\n\tVALUES(@nam, @ky, @so_the_ts,@ma_bpts, @sl_kh,@date,@time,@user_id,@user_name,@date0,@time0,@user_id0,@user_name0)";
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = sSQL;
            cmd.Parameters.Add("@nam", SqlDbType.Int).Value = nam;
            cmd.Parameters.Add("@ky", SqlDbType.Int).Value = r["ky"];
            cmd.Parameters.Add("@so_the_ts", SqlDbType.VarChar).Value = r["so_the_ts"];
            cmd.Parameters.Add("@ma_bpts", SqlDbType.VarChar).Value = r["ma_bpts"];
            cmd.Parameters.Add("@sl_kh", SqlDbType.Decimal).Value = r["sl_kh"];
            cmd.Parameters.Add("@date0", SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
            cmd.Parameters.Add("@time0", SqlDbType.Char).Value = DateTime.Now.ToString("HH:mm:ss");      
            cmd.Parameters.Add("@user_id0", SqlDbType.VarChar).Value =SysObj.UserInfo.Rows[0]["user_id"] ;
            cmd.Parameters.Add("@user_name0", SqlDbType.VarChar).Value = SysObj.UserInfo.Rows[0]["user_name"].ToString();
            cmd.Parameters.Add("@date", SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
            cmd.Parameters.Add("@time", SqlDbType.Char).Value = DateTime.Now.ToString("HH:mm:ss");
            cmd.Parameters.Add("@user_id", SqlDbType.VarChar).Value = SysObj.UserInfo.Rows[0]["user_id"];
            cmd.Parameters.Add("@user_name", SqlDbType.VarChar).Value = SysObj.UserInfo.Rows[0]["user_name"].ToString();

            return SysObj.ExcuteNonQuery(cmd) > 0;
        }
        /// <summary>
        /// The old row is matched on year, period, so_the_ts, ma_bpts and sl_kh, with a null sl_kh
        /// counted as 0 on both sides, using values read from oBrowse.ActiveRecord. The year and
        /// the creation fields are not changed, and only the last-change stamp is rewritten.
        /// </summary>
        bool Update(DataRow r)
        {
            DataRowView drvOld = oBrowse.ActiveRecord.DataItem as DataRowView;

            string sSQL = "UPDATE ctslts SET so_the_ts = @so_the_ts, ma_bpts = @ma_bpts, ky = @ky, sl_kh = @sl_kh,[date] = @date,[time] = @time,user_id = @user_id, user_name=@user_name";
            sSQL += "\n\tWHERE nam = @namOld AND ky = @KyOld AND so_the_ts = @so_the_tsOld AND ma_bpts = @ma_bptsOld AND ISNULL(sl_kh, 0) = ISNULL(@sl_khOld, 0)";
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = sSQL;
            cmd.Parameters.Add("@namOld", SqlDbType.Int).Value = nam;
            cmd.Parameters.Add("@kyOld", SqlDbType.Int).Value = drvOld["ky"];
            cmd.Parameters.Add("@so_the_tsOld", SqlDbType.VarChar).Value = drvOld["so_the_ts"];
            cmd.Parameters.Add("@ma_bptsOld", SqlDbType.VarChar).Value = drvOld["ma_bpts"];
            cmd.Parameters.Add("@sl_khOld", SqlDbType.Decimal).Value = drvOld["sl_kh"];

            cmd.Parameters.Add("@so_the_ts", SqlDbType.NVarChar).Value = r["so_the_ts"];
            cmd.Parameters.Add("@ma_bpts", SqlDbType.VarChar).Value = r["ma_bpts"];
            cmd.Parameters.Add("@ky", SqlDbType.Int).Value = r["ky"];
            cmd.Parameters.Add("@sl_kh", SqlDbType.Decimal).Value = r["sl_kh"];
            cmd.Parameters.Add("@date", SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
            cmd.Parameters.Add("@time", SqlDbType.Char).Value = DateTime.Now.ToString("HH:mm:ss");
            cmd.Parameters.Add("@user_id", SqlDbType.VarChar).Value = SysObj.UserInfo.Rows[0]["user_id"];
            cmd.Parameters.Add("@user_name", SqlDbType.VarChar).Value = SysObj.UserInfo.Rows[0]["user_name"].ToString();

            return SysObj.ExcuteNonQuery(cmd) > 0;
        }
        /// <summary>
        /// Uses the same five-value match as Update, so every row sharing all five values is
        /// removed; returns true when at least one row was deleted.
        /// </summary>
        bool Delete(DataRow r)
        {
            string sSQL = "DELETE ctslts WHERE nam = @namOld AND ky = @KyOld AND so_the_ts = @so_the_tsOld AND ma_bpts = @ma_bptsOld AND ISNULL(sl_kh, 0) = ISNULL(@sl_khOld, 0)";
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = sSQL;
            cmd.Parameters.Add("@namOld", SqlDbType.Int).Value = nam;
            cmd.Parameters.Add("@kyOld", SqlDbType.Int).Value = r["ky"];
            cmd.Parameters.Add("@so_the_tsOld", SqlDbType.NVarChar).Value = r["so_the_ts"];
            cmd.Parameters.Add("@ma_bptsOld", SqlDbType.VarChar).Value = r["ma_bpts"];
            cmd.Parameters.Add("@sl_khOld", SqlDbType.Decimal).Value = r["sl_kh"];

            return SysObj.ExcuteNonQuery(cmd) > 0;
        }
        #endregion
    }
}
