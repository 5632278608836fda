using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using DalnoLio;
using SmErrorLib;
using LorlaNor.SM.FormBrowse1;
using SysObject = SysLib.SysObject;

namespace NorvaVia4
{
    /// <summary>
    /// Report templates of one group (dmmaubc rows whose ma_maubc matches the group) and their
    /// lines (dmmaubcct): the v4 twin of NorvaVia.Manager. Show opens the template list
    /// (FrmListTemplate); adding, changing and deleting a template raise CommandMauInserted,
    /// CommandMauModified and CommandMauDeleted. ShowDetail shows a template's lines: through
    /// CommandMauShowDetail when the module handles it, otherwise in a browse whose view, edit,
    /// new, copy and import commands call the module's Command* handlers.
    /// The state is static, as in NorvaVia: the list and detail forms call the static members, and
    /// the last Manager shown is the one whose handlers they use.
    /// </summary>
    public class Manager
    {
        public static string sqlTableName = "dmmaubc";
        public static string sqlTableNameCT = "dmmaubcct";
        public static string SqlTableObjectMa_File = string.Empty;
        public static DataTable dtListTemplate = new DataTable();
        public static DataTable dtDetail = new DataTable();
        public static SysObject SysObj = null;
        private const string SqlTableKey = "id";
        /// <summary>
        /// Browse layout of the lines: fields separated by semicolons, each name, optional type,
        /// width and header ("stt:n:45:h=Stt" is stt, numeric, 45 wide, headed "Stt").
        /// </summary>
        private static string strFormBrowse = "stt:n:45:h=Stt;ma_so:100:h=Mã số;chi_tieu:225:h=Chỉ tiêu;th_minh:100:h=Thuyết minh;cach_tinh:180:h=Cách tính;tk:100:h=Tk;chi_tieu2:225:h=Chỉ tiêu 2";
        /// <summary>
        /// Fields the lines are sorted on, ascending, separated by semicolons ("stt;ma_so").
        /// </summary>
        private static string Sorts = string.Empty;

        public delegate void Command(DataRowView drv);
        public delegate void Command2(object sender, EventArgs e);

        public event Command CommandModify;
        public event Command CommandInsert;
        public event Command CommandView;
        public event Command CommandCopy;
        public event Command CommandImport;
        public event Command2 CommandExit;
        public event EventHandler CommandMauInserted;
        public event EventHandler CommandMauModified;
        public event EventHandler CommandMauDeleted;
        public event EventHandler CommandMauShowDetail;

        private static Manager current;
        private static Command CM, CI, CV, CC, CImport;
        private static Command2 CExit;
        private static EventHandler CMauInserted, CMauModified, CMauDeleted, CMauShowDetail;

        public static FormBrowse1 _form;
        /// <summary>
        /// The browse of the lines ShowDetail opened last.
        /// </summary>
        public FormBrowse1 FormDetail { get { return _form; } }

        internal FrmListTemplate _frm;
        /// <summary>
        /// The template selected in the list form.
        /// </summary>
        public Record ActiveRecordFrmListTemplate { get { return _frm == null ? null : _frm.XGTemplateReport.ActiveRecord; } }

        public Manager(string ReportGroupName) : this(StartupBase.SysObj, ReportGroupName, null, null) { }

        public Manager(string ReportGroupName, string strBrowse, string Order) : this(StartupBase.SysObj, ReportGroupName, strBrowse, Order) { }

        /// <summary>
        /// Loads the templates whose ma_maubc matches ReportGroupName (LIKE, so it may hold
        /// wildcards). strBrowse and Order, when given, replace the lines' layout and sort. A
        /// failed query is logged and leaves the previous list.
        /// </summary>
        public Manager(SysObject LocalSysObj, string ReportGroupName, string strBrowse, string Order)
        {
            try
            {
                SysObj = LocalSysObj ?? StartupBase.SysObj;
                SqlTableObjectMa_File = ReportGroupName ?? string.Empty;
                if (strBrowse != null) strFormBrowse = strBrowse;
                if (Order != null) Sorts = Order;

                SqlCommand cmd = new SqlCommand(" Select * From " + sqlTableName + " where ma_maubc like @ma_maubc ORDER BY [order]");
                cmd.Parameters.Add(new SqlParameter("@ma_maubc", SqlTableObjectMa_File));
                dtListTemplate = SysObj.ExcuteReader(cmd).Tables[0].Copy();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Opens the template list; this Manager's handlers serve it and its detail forms.
        /// </summary>
        public void Show()
        {
            current = this;
            CM = CommandModify;
            CI = CommandInsert;
            CV = CommandView;
            CC = CommandCopy;
            CImport = CommandImport;
            CExit = CommandExit;
            CMauInserted = CommandMauInserted;
            CMauModified = CommandMauModified;
            CMauDeleted = CommandMauDeleted;
            CMauShowDetail = CommandMauShowDetail;

            _frm = new FrmListTemplate();
            if (StartupBase.M_LAN != "V")
                _frm.Title = "Report list";
            _frm.ShowDialog();
        }

        #region Templates
        public static void InsertMauBc(DataRowView drv, string ma_bccopy)
        {
            try
            {
                SqlCommand cmd = new SqlCommand("Proc_InsertDmmaubc");
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add(new SqlParameter("@ma_maubc", drv["ma_maubc"]));
                cmd.Parameters.Add(new SqlParameter("@ten_maubc", drv["ten_maubc"]));
                cmd.Parameters.Add(new SqlParameter("@ten_maubc2", drv["ten_maubc2"]));
                cmd.Parameters.Add(new SqlParameter("@file_maubc", drv["file_maubc"]));
                cmd.Parameters.Add(new SqlParameter("@loai_maubc", drv["loai_maubc"]));
                cmd.Parameters.Add(new SqlParameter("@tt_qd", drv["tt_qd"].ToString().Trim()));
                cmd.Parameters.Add(new SqlParameter("@nh_bc", drv["nh_bc"].ToString().Trim()));
                cmd.Parameters.Add(new SqlParameter("@date", drv["date"]));
                cmd.Parameters.Add(new SqlParameter("@time", drv["time"]));
                cmd.Parameters.Add(new SqlParameter("@user_id", drv["user_id"]));
                cmd.Parameters.Add(new SqlParameter("@date0", drv["date0"]));
                cmd.Parameters.Add(new SqlParameter("@time0", drv["time0"]));
                cmd.Parameters.Add(new SqlParameter("@user_id0", drv["user_id0"]));
                cmd.Parameters.Add(new SqlParameter("@ma_bccopy", ma_bccopy));
                cmd.Parameters.Add(new SqlParameter("@order", drv["order"]));
                cmd.Parameters.Add(new SqlParameter("@nh_dh", drv["nh_dh"]));
                SysObj.ExcuteNonQuery(cmd);

                if (CMauInserted != null) CMauInserted(current, new MauEventArgs(drv, ma_bccopy));
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        public static void ModifyMauBc(DataRowView drv)
        {
            try
            {
                SqlCommand cmd = new SqlCommand("Proc_ModifyDmmaubc");
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add(new SqlParameter("@ma_maubc", drv["ma_maubc"].ToString().Trim()));
                cmd.Parameters.Add(new SqlParameter("@ten_maubc", drv["ten_maubc"].ToString().Trim()));
                cmd.Parameters.Add(new SqlParameter("@ten_maubc2", drv["ten_maubc2"].ToString().Trim()));
                cmd.Parameters.Add(new SqlParameter("@file_maubc", drv["file_maubc"].ToString().Trim()));
                cmd.Parameters.Add(new SqlParameter("@tt_qd", drv["tt_qd"].ToString().Trim()));
                cmd.Parameters.Add(new SqlParameter("@nh_bc", drv["nh_bc"].ToString().Trim()));
                cmd.Parameters.Add(new SqlParameter("@date", drv["date"]));
                cmd.Parameters.Add(new SqlParameter("@time", drv["time"]));
                cmd.Parameters.Add(new SqlParameter("@user_id", drv["user_id"]));
                cmd.Parameters.Add(new SqlParameter("@order", drv["order"]));
                cmd.Parameters.Add(new SqlParameter("@nh_dh", drv["nh_dh"]));
                SysObj.ExcuteNonQuery(cmd);

                if (CMauModified != null) CMauModified(current, new MauEventArgs(drv, ""));
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        public static void DeleteMauBc(DataRowView drv)
        {
            try
            {
                SqlCommand cmd = new SqlCommand("Proc_DeleteDmmaubc");
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add(new SqlParameter("@ma_maubc", drv["ma_maubc"]));
                cmd.Parameters.Add(new SqlParameter("@file_maubc", drv["file_maubc"]));
                SysObj.ExcuteNonQuery(cmd);

                if (CMauDeleted != null) CMauDeleted(current, new MauEventArgs(drv, ""));
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        #endregion

        #region Lines
        /// <summary>
        /// Shows the lines of the template drv. A module that handles CommandMauShowDetail shows
        /// them itself; otherwise they open in a browse (modal) whose commands call the Command*
        /// handlers, and closing it returns to parent.
        /// </summary>
        public static void ShowDetail(DataRowView drv, Form parent)
        {
            try
            {
                if (CMauShowDetail != null)
                {
                    CMauShowDetail(current, new MauEventArgs(drv, ""));
                    return;
                }

                SqlCommand cmd = new SqlCommand("Proc_ShowDmmaubc");
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@mau_bc", SqlDbType.VarChar, 12).Value = drv["file_maubc"].ToString().Trim();
                dtDetail = SysObj.ExcuteReader(cmd).Tables[0].Copy();

                _form = new FormBrowse1(SysObj, dtDetail.DefaultView, strFormBrowse);
                if (!string.IsNullOrEmpty(Sorts))
                    foreach (string field in Sorts.Split(';'))
                        _form.frmBrw.oBrowse.FieldLayouts[0].SortedFields.Add(new FieldSortDescription(field, ListSortDirection.Ascending, false));

                string name = drv[StartupBase.M_LAN.ToUpper() == "V" ? "ten_maubc" : "ten_maubc2"].ToString().Trim();
                _form.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(name + " - " + drv["file_maubc"].ToString());

                if (CImport != null)
                {
                    Button btn = new Button();
                    btn.Content = StartupBase.M_LAN == "V" ? "Lấy dữ liệu" : "Get data";
                    btn.Name = "btnGetData";
                    btn.BorderBrush = null;
                    btn.Click += (s, e) =>
                    {
                        // The lines are reloaded after the import so that imported rows show.
                        CImport(drv);
                        dtDetail = SysObj.ExcuteReader(cmd).Tables[0].Copy();
                        _form.DataGrid.DataSource = dtDetail.DefaultView;
                    };
                    ToolBar toolbar = _form.frmBrw.ToolBar.FindName("tbList") as ToolBar;
                    if (toolbar != null) toolbar.Items.Insert(Math.Min(4, toolbar.Items.Count), btn);
                }

                if (CV != null)
                {
                    _form.F2 += (s, e) => ViewLine();
                    _form.frmBrw.ToolBar.Cm_Xem += ViewLine;
                }
                if (CM != null)
                {
                    _form.F3 += (s, e) => ModifyLine();
                    _form.frmBrw.ToolBar.Cm_Sua += ModifyLine;
                }
                if (CI != null)
                {
                    _form.F4 += (s, e) => AddLine(CI, drv, cmd);
                    _form.frmBrw.ToolBar.Cm_Moi += () => AddLine(CI, drv, cmd);
                }
                if (CC != null)
                {
                    _form.Ctrl_F4 += (s, e) => AddLine(CC, drv, cmd);
                    _form.frmBrw.ToolBar.Cm_Copy += () => AddLine(CC, drv, cmd);
                }
                _form.F8 += (s, e) => DeleteLine();
                _form.frmBrw.ToolBar.Cm_Xoa += DeleteLine;
                _form.Esc += (s, e) => _form.frmBrw.Close();

                if (CExit != null)
                    _form.frmBrw.Closing += (s, e) =>
                    {
                        // The list form gets the focus back before the module's handler runs.
                        if (parent != null) parent.Activate();
                        CExit(s, e);
                    };

                // Lines change only through the commands, never in the grid's cells.
                _form.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                _form.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() => _form.frmBrw.oBrowse.Focus()));
                _form.frmBrw.LanguageID = "NorvaVia_2";
                _form.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private static void ViewLine()
        {
            if (_form.ActiveRecord == null) return;
            Record aRecord = _form.frmBrw.oBrowse.ActiveRecord;
            CV(_form.ActiveRecord.DataItem as DataRowView);
            _form.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => _form.frmBrw.oBrowse.ActiveRecord = aRecord));
        }

        /// <summary>
        /// The handler edits the line in memory; it is then written by its id and the local copy
        /// marked unchanged.
        /// </summary>
        private static void ModifyLine()
        {
            if (_form.ActiveRecord == null) return;
            DataRowView rowInfo = _form.ActiveRecord.DataItem as DataRowView;
            Record aRecord = _form.frmBrw.oBrowse.ActiveRecord;
            CM(rowInfo);
            LordeVik.ListFunc.updateRowInDatabaseByKey(sqlTableNameCT, SqlTableKey, rowInfo.Row, rowInfo.Row, SysObj, SqlTableKey);
            dtDetail.AcceptChanges();
            _form.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => _form.frmBrw.oBrowse.ActiveRecord = aRecord));
        }

        /// <summary>
        /// The handler fills a new line (new or copy); if it keeps it, the line is given the
        /// template's file_maubc, inserted, the lines reloaded, and the new line selected (by
        /// ma_so, and by user_id0, date0 and time0 where several lines share the ma_so). A
        /// handler that cancels the edit adds nothing.
        /// </summary>
        private static void AddLine(Command handler, DataRowView drv, SqlCommand cmd)
        {
            DataRowView rowInfo = dtDetail.DefaultView.AddNew();
            handler(rowInfo);
            bool isNew = rowInfo.IsNew;
            if (isNew)
            {
                rowInfo["mau_bc"] = drv["file_maubc"];
                rowInfo.EndEdit();
                LordeVik.ListFunc.inserRowInDataBase(sqlTableNameCT, rowInfo.Row, SysObj, SqlTableKey);
                dtDetail = SysObj.ExcuteReader(cmd).Tables[0].Copy();
            }
            dtDetail.AcceptChanges();
            _form.DataGrid.DataSource = dtDetail.DefaultView;
            if (!isNew) return;

            _form.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
            {
                int selectedIndex = -1;
                for (int i = 0; i < _form.DataGrid.Records.Count; i++)
                {
                    DataRowView r = (_form.DataGrid.Records[i] as DataRecord).DataItem as DataRowView;
                    if (r["ma_so"].ToString().Trim() != rowInfo["ma_so"].ToString().Trim()) continue;
                    selectedIndex = i;
                    if (r["user_id0"].ToString() == rowInfo["user_id0"].ToString()
                        && r["date0"].ToString() == rowInfo["date0"].ToString()
                        && r["time0"].ToString() == rowInfo["time0"].ToString())
                        _form.frmBrw.oBrowse.ActiveRecord = _form.frmBrw.oBrowse.Records[i];
                }
                if (_form.frmBrw.oBrowse.ActiveRecord == null && selectedIndex >= 0)
                    _form.frmBrw.oBrowse.ActiveRecord = _form.frmBrw.oBrowse.Records[selectedIndex];
            }));
        }

        private static void DeleteLine()
        {
            if (_form.ActiveRecord == null) return;
            if (ExMessageBox.Show(-1360, "Có chắc chắn xóa không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes) return;
            DataRowView rowInfo = _form.ActiveRecord.DataItem as DataRowView;
            LordeVik.ListFunc.deleteRowInDatabaseByKey(sqlTableNameCT, SqlTableKey, rowInfo.Row, SysObj);
            rowInfo.Delete();
            rowInfo.EndEdit();
            dtDetail.AcceptChanges();
        }
        #endregion
    }
}
