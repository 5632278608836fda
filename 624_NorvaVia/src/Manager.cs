/*
 * Manages report templates and their detail lines, both held in SQL tables. A constructor loads
 * the templates whose code matches a group into dtListTemplate. Show copies the caller's instance
 * events into static events and opens the template list. The static ShowDetail loads one
 * template's detail lines through a stored procedure and opens a browse form whose keys and
 * toolbar buttons call those callbacks and write changes to the detail table. SysObj, M_LAN, the
 * layout, the sort list, dtDetail and _form are static and shared: a constructor must run before
 * ShowDetail or the template helpers, and Show must run before ShowDetail for any callback to be
 * wired.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using JalroTra;
using System.Windows.Controls;
using System.Windows;

using Infragistics.Windows.DataPresenter;

namespace NorvaVia
{
    /// <summary>
    /// Almost all state is static, so creating a second Manager replaces the connection object,
    /// group, language and list table for every instance and for the static methods.
    /// </summary>
    public class Manager
    {
        #region -- Các biến sử dụng chung---
        /// <summary>
        /// Template table queried by the constructors; its name is concatenated into the SQL text.
        /// </summary>
        public static string sqlTableName = "dmmaubc";
        /// <summary>
        /// Detail table written by ShowDetail's modify, insert, copy and delete handlers through
        /// ListFunc.
        /// </summary>
        public static string sqlTableNameCT = "dmmaubcct";
        /// <summary>
        /// Sent as the pattern of a LIKE, so % or _ in the group code act as wildcards and can
        /// select templates from several groups.
        /// </summary>
        public static string SqlTableObjectMa_File = string.Empty;
        /// <summary>
        /// Language option read in the constructor; "V" selects the Vietnamese titles, any other
        /// value the English ones.
        /// </summary>
        public static string M_LAN = string.Empty;

        /// <summary>
        /// Holds a detached copy of the query result; it is left as before when the constructor's
        /// query fails.
        /// </summary>
        public static DataTable dtListTemplate = new DataTable();
        /// <summary>
        /// Replaced by a new table on each reload rather than refilled, so the handlers in
        /// ShowDetail read this field each time they run and rebind the grid after a reload.
        /// </summary>
        public static DataTable dtDetail = new DataTable();
        /// <summary>
        /// Key column used to match detail rows for update, insert and delete.
        /// </summary>
        private static string SqlTableKey = "id";
        /// <summary>
        /// Default browse layout: semicolon-separated entries, each beginning with a dtDetail
        /// column name followed by colon-separated parts such as a width and h= header text;
        /// ShowDetail passes it unchanged to the FormBrowse1 constructor.
        /// </summary>
        private static string strFormBrowse = "stt:n:45:h=Stt;ma_so:100:h=Mã số;chi_tieu:225:h=Chỉ tiêu abc;th_minh:100:h=Thuyết minh;cach_tinh:180:h=Cách tính;tk:100:h=Tk;chi_tieu2:225:h=Chỉ tiêu 2";
        
        /// <summary>
        /// Null until a constructor runs; every query in this class goes through it.
        /// </summary>
        public static SysLib.SysObject SysObj = null;

        private string Mau = string.Empty;

        #endregion

        #region -- Các Command --
        /// <summary>
        /// Signature of the row callbacks; the handler receives the row to view, edit or fill.
        /// </summary>
        public delegate void Command(DataRowView drv);
        /// <summary>
        /// Signature matching the Closing event's sender and arguments, which ShowDetail passes
        /// straight to the exit callback.
        /// </summary>
        public delegate void Command2(object sender, EventArgs e);

        /// <summary>
        /// Semicolon-separated field names; "stt;ma_so" makes ShowDetail add two ascending sorts,
        /// stt then ma_so.
        /// </summary>
        private static string Sorts = string.Empty;
        /// <summary>
        /// Static copies of the instance events below; ShowDetail is static and reads only these,
        /// and they are filled only by Show.
        /// </summary>
        private static event Command CM;
        private static event Command CI;
        private static event Command CV;
        private static event Command CC;
        private static event Command CImport;
        private static event Command2 CExit;

        /// <summary>
        /// Subscribed by the caller before Show; an event left without handlers leaves the matching
        /// detail command unwired.
        /// </summary>
        public event Command CommandModify;
        public event Command CommandInsert;
        public event Command CommandView;
        public event Command CommandCopy;
        public event Command CommandImport;
        public event Command2 CommandExit;

        /// <summary>
        /// Raised by ShowDetail with the chosen template row before the detail grid is built, so
        /// the caller can set StrFormBrowse for that template (075_Gltcb picks the browse layout by
        /// the template's nh_bc).
        /// </summary>
        public static event RowEventHandler PrepairTemplateFields;
        #endregion



        /// <summary>
        /// Set by each ShowDetail call; the handlers wired there read this field when they run, not
        /// a captured local.
        /// </summary>
        public static LorlaNor.SM.FormBrowse1.FormBrowse1 _form;
        /// <summary>
        /// Form chi tiết
        /// </summary>
        public LorlaNor.SM.FormBrowse1.FormBrowse1 FormDetail { get { return _form; } }

        /// <summary>
        /// Form chứa danh sách các mẫu báo cáo
        /// </summary>
        public FrmListTemplate _frm;

        /// <summary>
        /// Dòng hiện tại trong form List
        /// </summary>
        public Record ActiveRecordFrmListTemplate { get { return _frm.XGTemplateReport.ActiveRecord; } }

        /// <summary>
        /// The browse layout of the detail grid (the static layout ShowDetail uses; see strFormBrowse).
        /// </summary>
        public string StrFormBrowse { get { return strFormBrowse; } set { strFormBrowse = value; } }
        
        /// <summary>
        /// Stores the connection object and group, reads the language option, then loads the
        /// group's templates ordered by the [order] column. Any failure is logged and swallowed, so
        /// the object is still built with whatever static state was set before the failing step.
        /// This overload leaves the static layout and sort list as earlier calls left them.
        /// </summary>
        public Manager(SysLib.SysObject LocalSysObj, string ReportGroupName)
        {
            try
            {
                // Assigned first, so SysObj is set even when the option lookup or query below
                // throws.
                SysObj = LocalSysObj; ;
                SqlTableObjectMa_File = ReportGroupName;
                M_LAN = SysObj.GetOption("M_LAN").ToString().Trim();

                // [order] is bracketed because ORDER is a reserved word in T-SQL; only the group
                // code is parameterised.
                SqlCommand cmd = new SqlCommand(" Select * From " + sqlTableName + " where ma_maubc like @ma_maubc ORDER BY [order]");
                // A null group is sent as an empty pattern rather than as a null parameter.
                cmd.Parameters.Add(new SqlParameter("@ma_maubc", SqlTableObjectMa_File ?? string.Empty));

                // Copy detaches the table from the returned DataSet.
                dtListTemplate = SysObj.ExcuteReader(cmd).Tables[0].Copy();
            }
            catch (Exception ex)
            {
                // Errors are logged, not rethrown; callers can't tell from the object that loading
                // failed.
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Same as the first overload, but also replaces the static browse layout used by every
        /// later ShowDetail; the sort list is left unchanged.
        /// </summary>
        public Manager(SysLib.SysObject LocalSysObj, string ReportGroupName, string strBrowse)
        {
            try
            {
                SysObj = LocalSysObj;
                SqlTableObjectMa_File = ReportGroupName;
                strFormBrowse = strBrowse;
                M_LAN = SysObj.GetOption("M_LAN").ToString().Trim();

                SqlCommand cmd = new SqlCommand(" Select * From " + sqlTableName + " where ma_maubc like @ma_maubc ORDER BY [order]");
                cmd.Parameters.Add(new SqlParameter("@ma_maubc", SqlTableObjectMa_File ?? string.Empty));

                dtListTemplate = SysObj.ExcuteReader(cmd).Tables[0].Copy();
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Same as the previous overload, and also sets the static sort list that ShowDetail
        /// applies to the detail grid.
        /// </summary>
        public Manager(SysLib.SysObject LocalSysObj, string ReportGroupName, string strBrowse, string Order)
        {
            try
            {
                SysObj = LocalSysObj;
                SqlTableObjectMa_File = ReportGroupName;
                strFormBrowse = strBrowse;
                Sorts = Order;
                M_LAN = SysObj.GetOption("M_LAN").ToString().Trim();

                SqlCommand cmd = new SqlCommand(" Select * From " + sqlTableName + " where ma_maubc like @ma_maubc ORDER BY [order]");
                cmd.Parameters.Add(new SqlParameter("@ma_maubc", SqlTableObjectMa_File ?? string.Empty));

                dtListTemplate = SysObj.ExcuteReader(cmd).Tables[0].Copy();
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Active Form List
        /// </summary>
        public void Show()
        {
            // Gan su kien
            CM = CommandModify;
            // Together with the assignment above, these copy the subscriber lists as they are now;
            // delegates are immutable, so handlers added to the instance events after Show are not
            // seen by ShowDetail.
            CI = CommandInsert;
            CV = CommandView;
            CC = CommandCopy;
            CImport = CommandImport;
            CExit = CommandExit;

            // A new list form on each call; _frm must be set before ActiveRecordFrmListTemplate is
            // read, or that property throws NullReferenceException.
            _frm = new FrmListTemplate();
            // Compared case-sensitively here, while ShowDetail upper-cases M_LAN first, so "v"
            // keeps this form's default title but gives the Vietnamese detail title.
            if (M_LAN != "V")
                _frm.Title = "Report list";
            // Modal: Show returns only when the list form closes.
            _frm.ShowDialog();
        }

        /// <summary>
        /// Hiển thị form chi tiết danh sách trên command ListView
        /// </summary>
        /// <param name="drv"></param>
        /// <param name="parent"></param>
        public static void ShowDetail(DataRowView drv, JalroTra.Form parent)
        {
            try
            {
                // This command object is captured by the get-data, insert and copy handlers below
                // and run again to reload the detail lines.
                SqlCommand cmd = new SqlCommand("Proc_ShowDmmaubc");
                cmd.CommandType = CommandType.StoredProcedure;

                // The template's file code, trimmed, selects which detail lines the procedure
                // returns.
                cmd.Parameters.Add("@mau_bc", SqlDbType.VarChar, 12).Value = drv["file_maubc"].ToString().Trim();

                dtDetail = SysObj.ExcuteReader(cmd).Tables[0].Copy();

                if (PrepairTemplateFields != null) PrepairTemplateFields(new RowEventArgs(drv));

                // The layout string is read at this point, so changing StrFormBrowse later affects
                // only forms opened afterwards.
                _form = new LorlaNor.SM.FormBrowse1.FormBrowse1(SysObj, dtDetail.DefaultView
                , strFormBrowse
                );

                // Each name becomes an ascending sort on the grid's first field layout; "a;;b"
                // also adds an empty name from the empty middle entry.
                if (!string.IsNullOrEmpty(Sorts))
                {
                    string[] sorts = Sorts.Split(';');
                    for (int i = 0; i < sorts.Length; i++)
                    {
                        _form.frmBrw.oBrowse.FieldLayouts[0].SortedFields.Add(new Infragistics.Windows.DataPresenter.FieldSortDescription(sorts[i], System.ComponentModel.ListSortDirection.Ascending, false));
                    }
                }

                // Title is the template name in the selected language, then " - " and the file
                // code, passed through Cat_Dau; ten_maubc2 is used for any language other than V.
                if (M_LAN.ToUpper().Equals("V"))
                    _form.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(drv["ten_maubc"].ToString().Trim() + " - " + drv["file_maubc"].ToString());
                else
                    _form.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(drv["ten_maubc2"].ToString().Trim() + " - " + drv["file_maubc"].ToString());


                #region -- Lay du lieu--
                // The get-data button exists only when an import callback was subscribed.
                if (CImport != null)
                {
                    ToolBarButton btn = new ToolBarButton();
                    // Reads StartupBase.M_LAN, not this class's M_LAN, to choose the caption.
                    btn.Text = JalroTra.StartupBase.M_LAN.Equals("V") ? "Lấy dữ liệu" : "Get data";
                    btn.Name = "btnGetData";
                    btn.ImagePath = @"Images\PreView.png";
                    btn.BorderBrush = null;
                    // Runs the import callback for the template row, then reruns the detail query
                    // and rebinds the grid so the imported lines appear. Exceptions thrown here,
                    // as in every handler below, happen after ShowDetail's try block has ended and
                    // are not caught by it.
                    btn.Click += new RoutedEventHandler((object s, RoutedEventArgs e) =>
                    {
                        CImport(drv);

                        dtDetail = SysObj.ExcuteReader(cmd).Tables[0].Copy();
                        _form.DataGrid.DataSource = dtDetail.DefaultView;

                    });

                    // If no element named tbList exists, the button is built but never shown.
                    ToolBar toolbar = _form.frmBrw.ToolBar.FindName("tbList") as ToolBar;
                    if (toolbar != null)
                    {
                        // Index 4 puts the button after the first four items; with fewer items
                        // Insert throws, and the outer catch logs it before the form is shown.
                        toolbar.Items.Insert(4, btn);
                    }
                }
                #endregion

                #region -- Xem --
                // View is wired to both F2 and the toolbar View button, and only when a view
                // callback exists.
                if (CV != null)
                {
                    // Bat su kien vao F2
                    _form.F2 += new LorlaNor.SM.FormBrowse1.FormBrowse1.GridKeyUp_F2((object s, EventArgs e) =>
                    {
                        if (_form.ActiveRecord != null)
                        {

                            // The active grid record's DataItem is the DataRowView from dtDetail's
                            // default view.
                            DataRowView rowInfo = _form.ActiveRecord.DataItem as DataRowView;

                            // Vao lam
                            Record aRecord = _form.frmBrw.oBrowse.ActiveRecord;
                            
                            // The active record is saved before the callback and restored after
                            // it. The restore is queued at Background priority, so it runs after
                            // the dispatcher has finished the layout and binding work the callback
                            // caused.
                            CV(rowInfo);
                            _form.frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                                {
                                    _form.frmBrw.oBrowse.ActiveRecord = aRecord;
                                }));
                        }
                    });

                    // Bat su kien view
                    _form.frmBrw.ToolBar.Cm_Xem += new LorlaNor.ListToolBar.Execute(() =>
                    {
                        // Same steps as the F2 handler, for the toolbar View button.
                        if (_form.ActiveRecord != null)
                        {
                            DataRowView rowInfo = _form.ActiveRecord.DataItem as DataRowView;
                            
                            // Vao lam
                            Record aRecord = _form.frmBrw.oBrowse.ActiveRecord;

                            CV(rowInfo);
                            _form.frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                                {
                                    _form.frmBrw.oBrowse.ActiveRecord = aRecord;
                                }));
                        }
                    });
                }
                #endregion

                #region -- Sua --
                // Modify is wired to F3 and the toolbar Edit button. The callback edits the row in
                // place; the row is then written to the detail table by id and marked unchanged.
                if (CM != null)
                {
                    _form.F3 += new LorlaNor.SM.FormBrowse1.FormBrowse1.GridKeyUp_F3((object s, EventArgs e) =>
                    {
                        if (_form.ActiveRecord != null)
                        {

                            DataRowView rowInfo = _form.ActiveRecord.DataItem as DataRowView;

                            // Vao lam
                            Record aRecord = _form.frmBrw.oBrowse.ActiveRecord;
                            CM(rowInfo);
                            // The same row is passed as both source and target, and "id" as both
                            // key arguments, so the row is updated by its own id value.
                            LordeVik.ListFunc.updateRowInDatabaseByKey(sqlTableNameCT, SqlTableKey, rowInfo.Row, rowInfo.Row, SysObj, SqlTableKey);
                            // Marks the written row unchanged so later AcceptChanges calls and
                            // reloads see no pending edit.
                            dtDetail.AcceptChanges();
                            _form.frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                            {
                                // Runs in the deferred action, after the database update and
                                // AcceptChanges, so it changes only the in-memory row and leaves
                                // it in Modified state.
                                rowInfo["mau_bc"] = drv["file_maubc"];
                                _form.frmBrw.oBrowse.ActiveRecord = aRecord;
                            }));
                        }
                    });

                    // Same steps as the F3 handler, for the toolbar Edit button.
                    _form.frmBrw.ToolBar.Cm_Sua += new LorlaNor.ListToolBar.Execute(() =>
                    {
                        if (_form.ActiveRecord != null)
                        {
                            DataRowView rowInfo = _form.ActiveRecord.DataItem as DataRowView;

                            // Vao lam
                            Record aRecord = _form.frmBrw.oBrowse.ActiveRecord;
                            CM(rowInfo);
                            LordeVik.ListFunc.updateRowInDatabaseByKey(sqlTableNameCT, SqlTableKey, rowInfo.Row, rowInfo.Row, SysObj, SqlTableKey);
                            dtDetail.AcceptChanges();
                            _form.frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                            {
                                rowInfo["mau_bc"] = drv["file_maubc"];
                                _form.frmBrw.oBrowse.ActiveRecord = aRecord;
                            }));
                        }
                    });
                }
                #endregion


                #region -- Thêm --
                // Insert is wired to F4 and the toolbar New button, and only when an insert
                // callback exists.
                if (CI != null)
                {
                    // Bat su kien vao F4
                    _form.F4 += new LorlaNor.SM.FormBrowse1.FormBrowse1.GridKeyUp_F4((object s, EventArgs e) =>
                    {
                        // AddNew appends an uncommitted row to the view; the callback fills its
                        // fields.
                        DataRowView rowInfo = dtDetail.DefaultView.AddNew();


                        CI(rowInfo);
                        // IsNew stays true until the edit is ended or cancelled. If the callback
                        // ends or cancels it, nothing is written to the database; an ended row
                        // stays only in the local table.
                        bool isNew = rowInfo.IsNew;
                        if (isNew)
                        {
                            // The template code is set last, after the callback, so the inserted
                            // row always belongs to the template being browsed.
                            rowInfo["mau_bc"] = drv["file_maubc"];
                            rowInfo.EndEdit();
                            LordeVik.ListFunc.inserRowInDataBase(sqlTableNameCT, rowInfo.Row, SysObj, SqlTableKey);

                            // Reloads from the database so the grid shows the lines as stored, not
                            // the local row.
                            dtDetail = SysObj.ExcuteReader(cmd).Tables[0].Copy();
                        }

                        // Runs on whichever table dtDetail now holds; the rebind is needed because
                        // the reload replaced the table the grid was bound to.
                        dtDetail.AcceptChanges();
                        _form.DataGrid.DataSource = dtDetail.DefaultView;

                        if (isNew)
                        {
                            // After rebinding, this finds the new line. Each record whose trimmed
                            // ma_so equals the new row's is remembered by index, and one whose
                            // user_id0, date0 and time0 also match is made active. If rows 3 and 7
                            // share ma_so "01" and only row 3 matches the audit fields, row 3
                            // becomes active while selectedIndex ends at 7. rowInfo still belongs
                            // to the replaced table, but its values remain readable.
                            _form.frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => 
                            { 
                                int selectedIndex = -1;
                                for (int i = 0; i < _form.DataGrid.Records.Count; i++)
                                {
                                    if (((_form.DataGrid.Records[i] as DataRecord).DataItem as DataRowView)["ma_so"].ToString().Trim() == rowInfo["ma_so"].ToString().Trim())
                                    {
                                        selectedIndex = i;
                                        if (((_form.DataGrid.Records[i] as DataRecord).DataItem as DataRowView)["user_id0"].ToString() == rowInfo["user_id0"].ToString()
                                        && ((_form.DataGrid.Records[i] as DataRecord).DataItem as DataRowView)["date0"].ToString() == rowInfo["date0"].ToString()
                                        && ((_form.DataGrid.Records[i] as DataRecord).DataItem as DataRowView)["time0"].ToString() == rowInfo["time0"].ToString())

                                            _form.frmBrw.oBrowse.ActiveRecord = _form.frmBrw.oBrowse.Records[i];

                                    }
                                }

                                // Fallback when no record is active: the last record with a
                                // matching ma_so is activated, using the same index in
                                // oBrowse.Records.
                                if (_form.frmBrw.oBrowse.ActiveRecord == null && selectedIndex >= 0)
                                {
                                    _form.frmBrw.oBrowse.ActiveRecord = _form.frmBrw.oBrowse.Records[selectedIndex];
                                }
                            }));
                        }

                    });

                    // Same steps as the F4 handler, for the toolbar New button.
                    _form.frmBrw.ToolBar.Cm_Moi += new LorlaNor.ListToolBar.Execute(() =>
                    {
                        DataRowView rowInfo = dtDetail.DefaultView.AddNew();

                        CI(rowInfo);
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
                        
                        if (isNew)
                        {
                            _form.frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => 
                            {
                                int selectedIndex = -1;

                                for (int i = 0; i < _form.DataGrid.Records.Count; i++)
                                {
                                    if (((_form.DataGrid.Records[i] as DataRecord).DataItem as DataRowView)["ma_so"].ToString().Trim() == rowInfo["ma_so"].ToString().Trim())
                                    {
                                        selectedIndex = i;
                                        if (((_form.DataGrid.Records[i] as DataRecord).DataItem as DataRowView)["user_id0"].ToString() == rowInfo["user_id0"].ToString()
                                        && ((_form.DataGrid.Records[i] as DataRecord).DataItem as DataRowView)["date0"].ToString() == rowInfo["date0"].ToString()
                                        && ((_form.DataGrid.Records[i] as DataRecord).DataItem as DataRowView)["time0"].ToString() == rowInfo["time0"].ToString())
                                            _form.frmBrw.oBrowse.ActiveRecord = _form.frmBrw.oBrowse.Records[i];
                                    }
                                }

                                if (_form.frmBrw.oBrowse.ActiveRecord == null && selectedIndex >= 0)
                                {
                                    _form.frmBrw.oBrowse.ActiveRecord = _form.frmBrw.oBrowse.Records[selectedIndex];
                                }
                            }));

                        }
                    });
                }
                #endregion

                #region -- Copy --
                // Copy is wired to Ctrl+F4 and the toolbar Copy button, and only when a copy
                // callback exists. It follows the insert flow, with the copy callback filling the
                // new row.
                if (CC != null)
                {

                    // PreviewKeyDown on the window sees the key before the grid does.
                    _form.frmBrw.PreviewKeyDown += new System.Windows.Input.KeyEventHandler((object s, System.Windows.Input.KeyEventArgs e) =>
                    {
                        // Reads the keyboard state rather than e.Key. Modifiers must equal Control
                        // exactly, so Ctrl+Shift+F4 does not copy.
                        if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.F4) && System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control)
                        {
                            DataRowView rowInfo = dtDetail.DefaultView.AddNew();

                            CC(rowInfo);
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

                            if (isNew)
                            {
                                _form.frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() =>
                                {
                                    int selectedIndex = -1;
                                    for (int i = 0; i < _form.DataGrid.Records.Count; i++)
                                    {
                                        if (((_form.DataGrid.Records[i] as DataRecord).DataItem as DataRowView)["ma_so"].ToString().Trim() == rowInfo["ma_so"].ToString().Trim())
                                        {
                                            selectedIndex = i;
                                            if (((_form.DataGrid.Records[i] as DataRecord).DataItem as DataRowView)["user_id0"].ToString() == rowInfo["user_id0"].ToString()
                                            && ((_form.DataGrid.Records[i] as DataRecord).DataItem as DataRowView)["date0"].ToString() == rowInfo["date0"].ToString()
                                            && ((_form.DataGrid.Records[i] as DataRecord).DataItem as DataRowView)["time0"].ToString() == rowInfo["time0"].ToString())
                                                _form.frmBrw.oBrowse.ActiveRecord = _form.frmBrw.oBrowse.Records[i];

                                        }
                                    }

                                    if (_form.frmBrw.oBrowse.ActiveRecord == null && selectedIndex >= 0)
                                    {
                                        _form.frmBrw.oBrowse.ActiveRecord = _form.frmBrw.oBrowse.Records[selectedIndex];
                                    }
                                }));
                            }
                            // Set only when Ctrl+F4 matched, so other keys keep routing normally.
                            e.Handled = true;
                        }

                    });

                    // Bat su kien vao F5
                    _form.F5 += new LorlaNor.SM.FormBrowse1.FormBrowse1.GridKeyUp_F5((object s, EventArgs e) =>
                    {

                    });

                    // Same steps as the Ctrl+F4 handler, for the toolbar Copy button.
                    _form.frmBrw.ToolBar.Cm_Copy += new LorlaNor.ListToolBar.Execute(() =>
                    {
                        DataRowView rowInfo = dtDetail.DefaultView.AddNew();

                        CC(rowInfo);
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

                        if (isNew)
                        {
                            _form.frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() =>
                            {
                                int selectedIndex = -1;
                                for (int i = 0; i < _form.DataGrid.Records.Count; i++)
                                {
                                    if (((_form.DataGrid.Records[i] as DataRecord).DataItem as DataRowView)["ma_so"].ToString().Trim() == rowInfo["ma_so"].ToString().Trim())
                                    {
                                        selectedIndex = i;
                                        if (((_form.DataGrid.Records[i] as DataRecord).DataItem as DataRowView)["user_id0"].ToString() == rowInfo["user_id0"].ToString()
                                        && ((_form.DataGrid.Records[i] as DataRecord).DataItem as DataRowView)["date0"].ToString() == rowInfo["date0"].ToString()
                                        && ((_form.DataGrid.Records[i] as DataRecord).DataItem as DataRowView)["time0"].ToString() == rowInfo["time0"].ToString())

                                            _form.frmBrw.oBrowse.ActiveRecord = _form.frmBrw.oBrowse.Records[i];
                                    }
                                }

                                if (_form.frmBrw.oBrowse.ActiveRecord == null && selectedIndex >= 0)
                                {
                                    _form.frmBrw.oBrowse.ActiveRecord = _form.frmBrw.oBrowse.Records[selectedIndex];
                                }
                            }));
                        }
                    });
                }
                #endregion


                #region -- Xóa --
                // Delete is wired to F8 and the toolbar Delete button whatever callbacks exist.
                // After a Yes answer (No is the default), the line is deleted in the database by
                // id and then removed from the local table.
                _form.F8 += new LorlaNor.SM.FormBrowse1.FormBrowse1.GridKeyUp_F8((object s, EventArgs e) =>
                {
                    if (_form.ActiveRecord != null)
                    {
                        if (ExMessageBox.Show(-1360, SysObj, "Có chắc chắn xóa không?", "Thông báo", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                        {
                            DataRowView rowInfo = _form.ActiveRecord.DataItem as DataRowView;
                            // The database delete runs first; if it throws, the local row is left
                            // in place.
                            LordeVik.ListFunc.deleteRowInDatabaseByKey(sqlTableNameCT, SqlTableKey, rowInfo.Row, SysObj);
                            // Delete followed by AcceptChanges removes the row from dtDetail, and
                            // so from the grid bound to its view.
                            rowInfo.Delete();
                            rowInfo.EndEdit();
                            dtDetail.AcceptChanges();
                        }
                    }
                });

                // Same steps as the F8 handler, for the toolbar Delete button.
                _form.frmBrw.ToolBar.Cm_Xoa += new LorlaNor.ListToolBar.Execute(() =>
                {
                    if (_form.ActiveRecord != null)
                    {
                        if (ExMessageBox.Show(-1365, SysObj, "Có chắc chắn xóa không?", "Thông báo", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                        {
                            DataRowView rowInfo = _form.ActiveRecord.DataItem as DataRowView;
                            LordeVik.ListFunc.deleteRowInDatabaseByKey(sqlTableNameCT, SqlTableKey, rowInfo.Row, SysObj);
                            rowInfo.Delete();
                            rowInfo.EndEdit();
                            dtDetail.AcceptChanges();
                        }
                    }
                });
                #endregion

                #region -- Thoát --
                // Esc closes the window, which raises the Closing handler below when an exit
                // callback is wired.
                _form.Esc += new LorlaNor.SM.FormBrowse1.FormBrowse1.GridKeyUp_Esc((object s, EventArgs e) =>
                    {
                        _form.frmBrw.Close();
                    });
                #endregion
                // On closing, the parent form is activated first, then the exit callback runs with
                // the window and the CancelEventArgs, so the callback can set Cancel to keep the
                // detail form open.
                if (CExit != null)
                {
                    _form.frmBrw.Closing += new System.ComponentModel.CancelEventHandler((object s, System.ComponentModel.CancelEventArgs e) =>
                        {
                            parent.Activate();
                            CExit(s, e);
                        });
                }
                // Cells can't be edited in the grid; rows change only through the callbacks and
                // handlers above.
                _form.frmBrw.oBrowse.FieldSettings.AllowEdit = false;

                // The attached handler has an empty body.
                _form.frmBrw.oBrowse.FieldLayoutInitialized += new EventHandler<Infragistics.Windows.DataPresenter.Events.FieldLayoutInitializedEventArgs>(oBrowse_FieldLayoutInitialized);


                // Focus is queued at ApplicationIdle so it runs once the modal window below has
                // been shown and laid out.
                _form.frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new Action(() =>
                    {
                        _form.frmBrw.oBrowse.Focus();
                    }));

                _form.frmBrw.LanguageID = "NorvaVia_2";

                // Modal: ShowDetail returns only when the detail form closes.
                _form.ShowDialog();
            }
            catch (Exception ex)
            {
                // Catches only setup failures up to and including ShowDialog; exceptions inside
                // the handlers above are raised later and are not caught here.
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Attached in ShowDetail; it has no body.
        /// </summary>
        static void oBrowse_FieldLayoutInitialized(object sender, Infragistics.Windows.DataPresenter.Events.FieldLayoutInitializedEventArgs e)
        {

        }

        #region -- Hàm lấy dữ liệu --
        /// <summary>
        /// Hàm thực hiện lẩy dịc chi tiết báo cáo hiện tại
        /// </summary>
        /// <param name="fileReport">Tên Report hiện tại</param>
        /// <returns></returns>
        public DataTable GetDetailReport(string fileReport)
        {
            // Unlike ShowDetail, this queries dmmaubcct directly with LIKE and an untrimmed code.
            DataTable dt;
            try
            {
                SqlCommand cmd = new SqlCommand("Select * from dmmaubcct where mau_bc like @mau_bc");
                cmd.Parameters.Add("@mau_bc", SqlDbType.VarChar, 12).Value = fileReport;

                // Also replaces the shared dtDetail, so handlers of an open detail form would use
                // this table from then on.
                dtDetail = SysObj.ExcuteReader(cmd).Tables[0].Copy();

                // dt is the same instance as dtDetail, not a copy, so the caller's changes show in
                // the shared table.
                dt = dtDetail;

            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
                // Returns null on any failure, so callers must check before using the result.
                return null;
            }

            return dt;
        }
        #endregion
        #region -- Thêm ---

        /// <summary>
        /// Adds a template through a stored procedure; ma_bccopy is passed separately from the row.
        /// tt_qd and nh_bc are trimmed strings, and the other values are sent as stored, including
        /// DBNull.
        /// </summary>
        public static void InsertMauBc(DataRowView drv, string ma_bccopy)
        {
            try
            {
                SqlCommand cmd = new SqlCommand("Proc_InsertDmmaubc");
                cmd.CommandType = CommandType.StoredProcedure;

                // A column missing from the row throws ArgumentException, which the catch below
                // logs.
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

                // Failures are logged and swallowed; with a void return, the caller can't tell
                // whether the insert happened.
                SysObj.ExcuteNonQuery(cmd);
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
        #endregion

        #region -- Sửa ---
        /// <summary>
        /// Updates a template through a stored procedure. Unlike InsertMauBc, loai_maubc, date0,
        /// time0, user_id0 and ma_bccopy are not sent.
        /// </summary>
        public static void ModifyMauBc(DataRowView drv)
        {
            try
            {
                SqlCommand cmd = new SqlCommand("Proc_ModifyDmmaubc");
                cmd.CommandType = CommandType.StoredProcedure;

                // ToString().Trim() turns DBNull into "", so these string parameters never reach
                // the procedure as NULL.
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


                // Errors are logged and swallowed, as in InsertMauBc.
                SysObj.ExcuteNonQuery(cmd);
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
        #endregion

        #region -- Xóa ---
        /// <summary>
        /// Removes a template through a stored procedure, identified by ma_maubc and file_maubc
        /// from the row.
        /// </summary>
        public static void DeleteMauBc(DataRowView drv)
        {
            try
            {
                SqlCommand cmd = new SqlCommand("Proc_DeleteDmmaubc");
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.Add(new SqlParameter("@ma_maubc", drv["ma_maubc"]));
                cmd.Parameters.Add(new SqlParameter("@file_maubc", drv["file_maubc"]));

                // Errors are logged and swallowed; the caller gets no result.
                SysObj.ExcuteNonQuery(cmd);
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
        #endregion

        #region -- Import ---
        // ham xóa mẫu báo cáo cũ
        public static void DeleteRow(SysLib.SysObject SysObj, string SqlTableName, string DeleteKey)
        {
            // Builds "Delete from <table> where <condition>" by concatenation; DeleteKey is raw
            // SQL text. SqlTableName "dmmaubcct" and DeleteKey "mau_bc = 'A01'" give "Delete from
            // dmmaubcct where mau_bc = 'A01'". An empty DeleteKey leaves a dangling where.
            string sSql;
            SqlCommand cmd = new SqlCommand();
            sSql = "Delete from " + SqlTableName;
            sSql = sSql + " where " + DeleteKey;
            cmd.CommandText = sSql;

            // No try block, so database errors reach the caller.
            SysObj.ExcuteNonQuery(cmd);

        }

        // Ham thuc hien import
        public static bool UpLoadDataTable(SysLib.SysObject SysObj, string SqlTableName, DataTable LocalTable)
        {/// tao chuoi thong tin thu viec
            // One command is built once and run once per row, with only its parameter values
            // changed in between.
            SqlCommand cmd = new SqlCommand();
            String sSql = new String(' ', 32000);
            // Column list of the target table; its name, datatype and length columns drive the
            // parameter definitions below.
            DataTable TableInfo = LordeVik.ListFunc.GetSqlTableFieldList(SysObj, SqlTableName);
            sSql = "Insert into " + SqlTableName + "(";
            String soSql = "";
            String soValue = "";
            foreach (DataColumn colInfo in LocalTable.Columns)
            {
                DataRow[] matchColInfos = TableInfo.Select("name='" + colInfo.ColumnName + "'");
                // Only LocalTable columns that also exist in the target table are used; others are
                // ignored. Local columns stt, ma_so and extra against a table with stt and ma_so
                // give "Insert into T(stt,ma_so) values (@stt,@ma_so)".
                if (matchColInfos.Count() != 0)
                {
                    soSql = soSql + (String.IsNullOrEmpty(soSql) ? "" : ",") + colInfo.ColumnName;
                    soValue = soValue + (String.IsNullOrEmpty(soValue) ? "" : ",") + "@" + colInfo.ColumnName;
                    // Parameter type comes from GetSqlDBType and size from length; a length that
                    // isn't an integer makes int.Parse throw, which this method does not catch.
                    cmd.Parameters.Add("@" + colInfo.ColumnName,
                        LordeVik.ListFunc.GetSqlDBType(matchColInfos[0]["datatype"].ToString())
                        , int.Parse(matchColInfos[0]["length"].ToString()));
                }
            }

            sSql = sSql + soSql + ") values (" + soValue + ")";

            cmd.CommandText = sSql;
            string colName;
            // An empty LocalTable executes nothing and returns true.
            foreach (DataRow r in LocalTable.Rows)
            {
                foreach (SqlParameter pr in cmd.Parameters)
                {
                    // The leading "@" is stripped to find the matching column in the row; DBNull
                    // values are sent unchanged.
                    colName = pr.ParameterName.Substring(1);
                    pr.Value = r[colName];
                }
                // Each row is executed separately. The first SqlException is logged and returns
                // false; rows already executed stay inserted, and later rows are not attempted.
                // Other exception types are not caught here.
                try
                {
                    SysObj.ExcuteNonQuery(cmd);
                }
                catch (SqlException ex)
                {
                    SmErrorLib.ErrorLog.CatchMessage(ex);
                    return false;
                }
            }
            return true;

        }
        #endregion
    }
}
