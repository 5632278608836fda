/*
 * Lists voucher records for a date range and lets the user add, copy, edit or delete them in a
 * grid. Run reads system options, asks for the date range, runs the command's stored procedure
 * into dt, and opens a FormBrowse1 grid whose keys and toolbar buttons go to the handlers below.
 * Those handlers share the static dtWithFilter: each adds or filters rows there before showWindow
 * opens the edit form. currActionTask is set at the start of each action and reset to None in its
 * finally block, so a second action can't start while one is running.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using LorlaNor;
using LorlaNor.SM.FormBrowse1;
using JalroTra;
using System.Data.SqlClient;
using System.Data;
using LordeVik;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using SysLib;
using SmErrorLib;
using SmDefine;

namespace GLTHUECT20
{
    /// <summary>
    /// Static fields carry state between Run, the grid handlers and the edit form, which all run
    /// within one browse session.
    /// </summary>
    class StartUp : StartupBase
    {
        static public int M_ROUND; 	//round tien 
        static public int M_ROUND_NT;    //round tien ngoai te
        static public string M_IP_TIEN;  // dinh dang tien
        static public string M_IP_TIEN_NT;	// dinh dang tien ngan te
        static public string M_IP_GIA;		//dinh dang gia
        static public string M_IP_GIA_NT;	//dinh dang gia ngan te
        static public string M_IP_SL;		//dinh dang so luong
        static public string FAST_VER;		//version

        static public string M_WS_ID;
        static public string M_MA_NT0;

        /// <summary>
        /// Set in Run from the voucher's m_phdbf column; deleteRowByKey uses it as the table to
        /// delete from.
        /// </summary>
        public static string sqlTableName = "";
        /// <summary>
        /// A semicolon-separated list of key columns; GetCurrKeyValueToString and CreateSqlfilter
        /// split it on ';', and here it names one column.
        /// </summary>
        public static string SqlTableKey = "stt_rec";
        public static string NonUpdateKey = "row_id";
        /// <summary>
        /// Holds the full result of the stored procedure. dtWithFilter is a working copy whose
        /// default view is narrowed to the rows being added or edited.
        /// </summary>
        static public DataTable dt = new DataTable();
        static public DataTable dtWithFilter = new DataTable();
        static public DataTable dtRegInfo;
        /// <summary>
        /// Acts as a busy flag: handlers return early unless it is None, and reset it in finally.
        /// </summary>
        static public ActionTask currActionTask = ActionTask.None;
        static public string currSqlTableKeyValue = string.Empty;
        static public string titleWindow = string.Empty;
        public static FormBrowse1 oBrowse;
        public static bool IsLoadFromLookUp = false;
        public static DateTime Ngay1;
        public static DateTime Ngay2;
        public static DateTime ngayKy1;
        public static DateTime M_ngay_ct0;
        public static int M_User_Id;
        public static string ma_tk = "";
        public static SqlCommand cmd;

        public static string Ma_ct = "";
        /// <summary>
        /// Semicolon-separated voucher codes; F3 and F8 split and count against it, but only the
        /// Ma_ct comparison decides whether a row may be edited or deleted.
        /// </summary>
        public static string ma_ctList = "HDA;HD1;PT1;BC1;PNF;HD2;HDB";

        static DataRow CommandInfo;
        static DataRow ChungTuInfo;
        public static string preFilter = "1=1 ";

        /// <summary>
        /// Browse layout string taken from VBrowse1 or EBrowse1, depending on M_LAN.
        /// </summary>
        string strBrowse = "";
        public override void Run()
        {
            Namespace = "GLTHUECT20"; // Biết được namespace ứng dụng để dùng chung trong cấp phát code string constant để quản lý ngôn ngữ

            // CommandInfo holds the menu command's row and supplies ma_ct, the titles, the stored
            // procedure name and the browse layouts used below.
            CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);

            M_ROUND = Convert.ToInt16(SysObj.GetSysVar("M_ROUND")); // round so tien
            M_ROUND_NT = Convert.ToInt16(SysObj.GetSysVar("M_ROUND_NT")); // round tien ngoai te

            M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString(); // dinh dang tien
            // Only the text before the first ';' is kept as the foreign-currency money format.
            M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString().Split(';')[0]; // dinh dang tien ngoai te
            M_IP_GIA = SysObj.GetOption("M_IP_GIA").ToString(); // dinh dang gia
            M_IP_GIA_NT = SysObj.GetOption("M_IP_GIA_NT").ToString(); // dinh dang gia ngoai te
            M_IP_SL = SysObj.GetOption("M_IP_SL").ToString(); // dinh dang so luong

            dtRegInfo = SysObj.GetRegInfo();
            M_WS_ID = SysObj.GetOption("M_WS_ID").ToString().Trim();	// ma may////
            FAST_VER = SysObj.GetSysVar("M_FAST_VER").ToString().Trim();	// version fast
            M_MA_NT0 = SysObj.GetOption("M_MA_NT0").ToString();//Mac dinh
            M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            M_User_Id = Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString());

            Ma_ct = CommandInfo["ma_ct"].ToString().Trim();
            // Looks up the voucher definition in dmct by this command's ma_ct; its m_phdbf and
            // v_phdbf columns give the table and view names.
            ChungTuInfo = DataLoader.GetSqlFieldValue(SysObj, "dmct", "ma_ct", Ma_ct);
            StartFrm f_Start = new StartFrm();
            f_Start.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
            // When M_LAN is anything other than "V", the bar2 title replaces the bar title. The
            // same switch picks EBrowse1 and the English strings elsewhere.
            if (M_LAN != "V") f_Start.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());

            f_Start.ShowDialog();
            // If the date dialog was closed rather than confirmed, no query runs and no grid
            // opens.
            if (f_Start.isClosed) return;

            Ngay1 = f_Start.TxtStartDateTime.dValue;
            Ngay2 = f_Start.TxtEndDateTime.dValue;

            string sqlStore = CommandInfo["store_proc"].ToString().Trim();
            sqlTableName = ChungTuInfo["m_phdbf"].ToString().Trim();
            string viewName = ChungTuInfo["v_phdbf"].ToString().Trim();

            // The procedure name from the command row is joined into the text; the dates, view
            // name and filter go in as parameters.
            cmd = new SqlCommand("exec " + sqlStore
                                                    + " @NgayCt1,@NgayCt2,@tbPh,@advFilter");

            // An empty date box sends "" instead of a date. Otherwise the value is formatted as
            // yyyyMMdd, e.g. 5 March 2024 becomes "20240305".
            cmd.Parameters.Add("@NgayCt1", SqlDbType.VarChar).Value = string.IsNullOrEmpty(f_Start.TxtStartDateTime.Value + "") ? "" : string.Format("{0:yyyyMMdd}", f_Start.TxtStartDateTime.Value);
            cmd.Parameters.Add("@NgayCt2", SqlDbType.VarChar).Value = string.IsNullOrEmpty(f_Start.TxtEndDateTime.Value + "") ? "" : string.Format("{0:yyyyMMdd}", f_Start.TxtEndDateTime.Value);
            cmd.Parameters.Add("@tbPh", SqlDbType.VarChar).Value = viewName;
            cmd.Parameters.Add("@advFilter", SqlDbType.NVarChar).Value = preFilter;

            // Only the first result set is used. dtWithFilter starts as an independent copy, so
            // filtering it doesn't change the grid's rows.
            dt = SysObj.ExcuteReader(cmd).Tables[0];
            dtWithFilter = dt.Copy();

            strBrowse = CommandInfo["VBrowse1"].ToString().Trim();
            if (M_LAN != "V") strBrowse = CommandInfo["EBrowse1"].ToString().Trim();

            // The grid binds to dt.DefaultView, so changes to dt show up in the browse.
            oBrowse = new FormBrowse1(SysObj, dt.DefaultView, strBrowse);
            oBrowse.AllowModifyVoucher = false;

            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
            if (M_LAN != "V") oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());

            // F3, the edit button and a double click all lead to oBrowse_F3. F4 and the new button
            // lead to add, F8 and the delete button to delete, and F5, the copy button and Ctrl+F4
            // to Copy.
            oBrowse.F3 += new FormBrowse1.GridKeyUp_F3(oBrowse_F3);
            oBrowse.frmBrw.ToolBar.Cm_Sua += new ListToolBar.Execute(v_Sua);
            // A double click opens the edit only when it lands inside a data cell area of a data
            // record, so clicks on headers or empty space do nothing.
            oBrowse.frmBrw.oBrowse.MouseDoubleClick += (s, e) =>
            {
                var cell = Infragistics.Windows.Utilities.GetAncestorFromType(e.OriginalSource as DependencyObject, typeof(DataRecordCellArea), true);
                if (cell == null) return;
                if (oBrowse.frmBrw.oBrowse.ActiveRecord.RecordType != Infragistics.Windows.DataPresenter.RecordType.DataRecord) return;
                oBrowse_F3(null, null);
            };

            oBrowse.F4 += new FormBrowse1.GridKeyUp_F4(oBrowse_F4);
            oBrowse.frmBrw.ToolBar.Cm_Moi += new ListToolBar.Execute(v_Them);
            oBrowse.F8 += new FormBrowse1.GridKeyUp_F8(oBrowse_F8);
            oBrowse.frmBrw.ToolBar.Cm_Xoa += new ListToolBar.Execute(v_Xoa);
            oBrowse.F5 += new FormBrowse1.GridKeyUp_F5(oBrowse_F5);
            oBrowse.frmBrw.ToolBar.Cm_Copy += ToolBar_Cm_Copy;
            // Ctrl+F4 is caught in PreviewKeyDown and marked handled, so it runs Copy instead of
            // reaching the grid's F4 add handler.
            oBrowse.frmBrw.PreviewKeyDown += frmBrw_PreviewKeyDown;

            oBrowse.frmBrw.LanguageID = Namespace + "Browse";
            // Blocks until the browse window closes; all later work happens inside the handlers
            // wired above.
            oBrowse.ShowDialog();

            // Shuts the application down only when not hosted in ZalnoVel.
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
        }

        void oBrowse_F5(object sender, EventArgs e)
        {
            Copy();
        }
        void ToolBar_Cm_Copy()
        {
            Copy();
        }

        void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F4 && Keyboard.Modifiers == ModifierKeys.Control) { e.Handled = true; Copy(); }
        }

        /// <summary>
        /// Adds a new voucher prefilled from the active row. The new row is stamped with the
        /// current date, time and user, and then opened in the edit form.
        /// </summary>
        void Copy()
        {
            try
            {
                // Quits if another action is in progress, according to the busy flag.
                if (currActionTask != ActionTask.None) return;

                DataRecord record = oBrowse.ActiveRecord;
                if (record != null && record.RecordType == RecordType.DataRecord)
                {
                    currActionTask = ActionTask.Add;
                    DataRow dr = dtWithFilter.NewRow();
                    DataRowView drv = record.DataItem as DataRowView;
                    // Copies every column value of the selected row, key columns included, into a
                    // new row of the same schema. The stamps below then overwrite the audit
                    // columns.
                    dr.ItemArray = drv.Row.ItemArray;


                    // Both the current and the "0" copies of date, time and user are set, so the
                    // copy looks newly created rather than inheriting the source's audit stamps.
                    dr["date"] = dr["date0"] = (DateTime.Now.Date as object);
                    dr["time"] = dr["time0"] = DateTime.Now.ToString("HH:mm:ss");
                    dr["user_id"] = dr["user_id0"] = M_User_Id as object;


                    // AcceptChanges before Add leaves the new row as the only row in Added state.
                    // With RowStateFilter set to Added, dtWithFilter's default view then shows
                    // just that row.
                    dtWithFilter.AcceptChanges();
                    dtWithFilter.Rows.Add(dr);
                    dtWithFilter.DefaultView.RowFilter = string.Empty;
                    dtWithFilter.DefaultView.RowStateFilter = DataViewRowState.Added;

                    titleWindow = "Thêm một hóa đơn GTGT khác";
                    if (M_LAN != "V") titleWindow = "New";

                    // The row's position is taken before the dialog opens. After the dialog, the
                    // grid reselects the record at this position if the grid still has that many
                    // records.
                    int indexCurrentRecord = dtWithFilter.Rows.IndexOf(dr);
                    showWindow();

                    // Background priority lets the grid finish its pending layout and data updates
                    // before the active record is set.
                    oBrowse.frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                    {
                        if (oBrowse.frmBrw.oBrowse.Records.Count > indexCurrentRecord) oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.Records[indexCurrentRecord];
                    }));
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            finally
            {
                currActionTask = ActionTask.None;
            }
        }

        /// <summary>
        /// Numbers the rows of a view 1, 2, 3… in the view's current order by writing the stt
        /// column; three rows in view order get 1, 2 and 3.
        /// </summary>
        static void UpdateStt(DataView tbl)
        {
            int stt = 1;
            foreach (DataRowView rv in tbl)
            {
                rv["stt"] = stt++;
            }
        }

        void v_Sua()
        {
            oBrowse_F3(null, null);
        }

        /// <summary>
        /// Opens the edit form for the active row, but only if the row's ma_ct equals this
        /// command's Ma_ct.
        /// </summary>
        void oBrowse_F3(object sender, EventArgs e)
        {
            try
            {
                DataRecord record = oBrowse.ActiveRecord;
                // Clears row states left over from an earlier add or copy before the view is
                // filtered again.
                dtWithFilter.AcceptChanges();
                if (record != null && record.RecordType == RecordType.DataRecord)
                {
                    if (currActionTask != ActionTask.None) return;
                    int indexCurrentRecord = record.Index;
                    string[] lstMaCT = ma_ctList.Split(';');
                    string macttxt = (record.DataItem as DataRowView)["ma_ct"].ToString().Trim();
                    int count = ((from c in lstMaCT where c.ToLower().Trim().Equals(macttxt) select c).Count());

                    // Case-sensitive, trimmed comparison: with Ma_ct "HDA", a row coded "HDA"
                    // opens for editing, while "PT1" shows the not-allowed message.
                    if (Ma_ct == macttxt)
                    {
                        currActionTask = ActionTask.Edit;
                        string stt_rec = (record.DataItem as DataRowView)["stt_rec"].ToString().Trim();
                        // Narrows dtWithFilter's view to the single voucher with this stt_rec
                        // before the edit form opens.
                        dtWithFilter.DefaultView.RowFilter = "stt_rec = '" + stt_rec + "'";
                        showWindow();
                        oBrowse.frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                        {
                            oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.Records[indexCurrentRecord];
                        }));
                    }
                    else
                    {
                        ExMessageBox.Show(2895, SysObj, "Chứng từ thuế GTGT này không được phép sửa trong phần này!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            finally
            {
                currActionTask = ActionTask.None;
            }
        }

        void v_Them()
        {
            oBrowse_F4(null, null);
        }

        /// <summary>
        /// Adds a blank voucher with default values, carrying over the tax and contra accounts and
        /// Ma_MS from the active row.
        /// </summary>
        void oBrowse_F4(object sender, EventArgs e)
        {
            try
            {
                if (currActionTask != ActionTask.None) return;
                //neu khong click F4 thi return
                if (Keyboard.Modifiers != ModifierKeys.None) return;

                currActionTask = ActionTask.Add;
                DataRecord record = oBrowse.ActiveRecord;
                DataRow dr = dtWithFilter.NewRow();
                dr["t_tien2"] = 0;
                dr["thue_suat"] = 0;
                dr["t_thue"] = 0;
                dr["ma_dvcs"] = SysObj.M_ma_dvcs;
                dr["ws_id"] = M_WS_ID;
                // Defaults for the new voucher: amounts and tax rate 0, exchange rate 1, status 1,
                // line number "001", and the unit and workstation of this session.
                dr["stt_rec0"] = "001";
                dr["ma_ct"] = Ma_ct;
                dr["ma_nt"] = "";
                dr["ty_giaf"] = 1;
                dr["ma_vv"] = "";
                dr["ma_kho"] = "";
                dr["t_tien_nt2"] = 0;
                dr["t_thue_nt"] = 0;
                dr["ma_kh2"] = "";
                dr["ghi_chu"] = "";
                dr["date"] = dr["date0"] = (DateTime.Now.Date as object);
                dr["time"] = dr["time0"] = DateTime.Now.ToString("HH:mm:ss");
                dr["user_id"] = dr["user_id0"] = M_User_Id as object;
                dr["status"] = 1;
                dr["ma_thue"] = "";
                dr["ma_gd"] = "";
                dr["ma_hd"] = "";
                dr["ma_ku"] = "";
                dr["ma_hdm"] = "";
                dr["ten_vv"] = "";
                dr["ten_vv2"] = "";
                dr["ten_kh"] = "";
                dr["dia_chi"] = "";
                dr["ma_so_thue"] = "";
                dr["ten_vt"] = "";
                // Overwrites the empty ma_nt set above with the default currency from M_MA_NT0.
                dr["ma_nt"] = M_MA_NT0;
                if (record != null)
                {
                    DataRowView drv1 = record.DataItem as DataRowView;
                    if (drv1 != null)
                    {

                        // These values come from the selected row, so vouchers entered one after
                        // another reuse its accounts; with no selection they stay unset.
                        dr["tk_thue_co"] = drv1["tk_thue_co"].ToString().Trim();
                        dr["tk_du"] = drv1["tk_du"].ToString().Trim();

                        dr["Ma_MS"] = drv1["Ma_MS"].ToString().Trim();

                    }
                }


                // Uses the same AcceptChanges, add and Added-row filter sequence as Copy, so the
                // edit form sees only the new row.
                dtWithFilter.AcceptChanges();
                dtWithFilter.Rows.Add(dr);
                dtWithFilter.DefaultView.RowFilter = string.Empty;
                dtWithFilter.DefaultView.RowStateFilter = DataViewRowState.Added;

                titleWindow = "Thêm một hóa đơn GTGT khác";
                if (M_LAN != "V") titleWindow = "New";

                int indexCurrentRecord = dtWithFilter.Rows.IndexOf(dr);

                showWindow();


                oBrowse.frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    if (oBrowse.frmBrw.oBrowse.Records.Count > indexCurrentRecord) oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.Records[indexCurrentRecord];
                }));
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            finally
            {
                currActionTask = ActionTask.None;
            }
        }

        void v_Xoa()
        {
            oBrowse_F8(null, null);
        }

        /// <summary>
        /// Deletes the active voucher after a permission check, a code match and a Yes
        /// confirmation. It then rebuilds dt and dtWithFilter.
        /// </summary>
        void oBrowse_F8(object sender, EventArgs e)
        {
            try
            {
                DataRecord record = oBrowse.ActiveRecord;
                if (record != null)
                {
                    if (currActionTask != ActionTask.None) return;
                    // The key is read before the busy flag is set, and it is the value
                    // deleteRowByKey gets.
                    currSqlTableKeyValue = GetCurrKeyValueToString(record, SqlTableKey);
                    currActionTask = ActionTask.Delete;

                    if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
                    {
                        string[] lstMaCT = ma_ctList.Split(';');
                        string macttxt = (record.DataItem as DataRowView)["ma_ct"].ToString().Trim().ToLower();
                        int count = ((from c in lstMaCT where c.ToLower().Trim().Equals(macttxt) select c).Count());
                        // Unlike F3, both sides are lowercased here, so "hda" and "HDA" match.
                        if (Ma_ct.ToLower() == macttxt)
                        {
                            // The confirmation defaults to No, so pressing Enter does not delete.
                            if (ExMessageBox.Show(2900, SysObj, "Có chắc chắn xóa không ?", "Fast Book 11 .NET", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                            {
                                // dt is replaced by a table built from its view in the view's
                                // order, so the grid record's DataItemIndex points at the right
                                // row in deleteRowByKey.
                                dt = dt.DefaultView.ToTable();
                                deleteRowByKey(sqlTableName, SqlTableKey, currSqlTableKeyValue, dt, SysObj);
                                // dtWithFilter is rebuilt from the updated dt, so the deleted row
                                // is gone from later add and edit views.
                                dtWithFilter = dt.Copy();
                                currActionTask = ActionTask.None;
                            }
                        }
                        else
                        {
                            ExMessageBox.Show(2905, SysObj, "Chứng từ thuế GTGT này không được phép xóa trong phần này!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }
                    else
                    {
                        ExMessageBox.Show(2910, SysObj, "Không có quyền xóa! ", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        currActionTask = ActionTask.None;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            finally
            {
                currActionTask = ActionTask.None;
            }
        }

        /// <summary>
        /// Joins the trimmed values of each listed key column with ';' and drops the final
        /// separator. For example, stt_rec "A01 " gives "A01;" and then "A01". DBNull columns are
        /// skipped.
        /// </summary>
        public static string GetCurrKeyValueToString(DataRecord r, string SqlTableKey)
        {

            if (r != null && r.DataItem != null)
            {
                string[] sqlTablekey = SqlTableKey.Split(';');
                string keyValue = string.Empty;
                for (int i = 0; i < sqlTablekey.Length; i++)
                {
                    string currKey = sqlTablekey[i];
                    if ((r.DataItem as DataRowView)[currKey] != DBNull.Value)
                        keyValue += (r.DataItem as DataRowView)[currKey].ToString().Trim() + ";";
                }
                // The separator is dropped only when the result is longer than two characters, so
                // a one-character value like "5;" keeps its trailing ';'.
                if (keyValue.Length > 2) keyValue = keyValue.Substring(0, keyValue.Length - 1);
                return keyValue;
            }
            return string.Empty;

        }

        /// <summary>
        /// Builds a WHERE fragment from matching key and value lists, doubling single quotes in
        /// values. For example, "a;b" with "1;x'y" gives " a = '1' and b = 'x''y' ".
        /// </summary>
        public static string CreateSqlfilter(string _listSqlKey, string _listSQlKeyValue)
        {
            string[] lstSqlKey = _listSqlKey.Split(';');
            string[] lstSqlKeyValue = _listSQlKeyValue.Split(';');

            string _sqlfilter = "";

            for (int i = 0; i < lstSqlKey.Length; i++)
            {
                _sqlfilter += " " + lstSqlKey[i] + " = '" + lstSqlKeyValue[i].Replace("'", "''") + "' and";
            }

            if (_sqlfilter.Length > 3)
            {
                // Cuts the last three characters, "and", after the final pair; the space before
                // them stays.
                _sqlfilter = _sqlfilter.Substring(0, _sqlfilter.Length - 3);
                return _sqlfilter;
            }

            return string.Empty;
        }

        /// <summary>
        /// Deletes the active record's row from the database table and then from dt, and reselects
        /// a nearby record in the grid.
        /// </summary>
        void deleteRowByKey(string tableName, string strKey, string key, DataTable dt, SysObject SysObj)
        {
            if (oBrowse.ActiveRecord != null)
            {
                // Grid indexes are captured before the delete, because the record object no longer
                // matches the data once the row is removed.
                int indexCurrentRecord = oBrowse.ActiveRecord.Index;
                int dataIndex = oBrowse.ActiveRecord.DataItemIndex;
                int visibleIndex = oBrowse.ActiveRecord.VisibleIndex;
                // ListFunc returns a row count; if it is below 1, nothing was deleted and the
                // local table is left unchanged.
                int ret = ListFunc.deleteRowInDatabaseByKey(tableName, strKey, dt.Rows[dataIndex], SysObj);
                if (ret < 1) return;
                dt.Rows[dataIndex].Delete();
                // AcceptChanges removes the deleted row from the table, and the grid is rebound to
                // the new view.
                dt.AcceptChanges();
                oBrowse.frmBrw.oBrowse.DataSource = dt.DefaultView;
                oBrowse.frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    // Selects the record now at the old visible position, or the last one if the
                    // list got shorter. For example, deleting the fifth of five visible rows
                    // leaves four, and 4 > 4 fails, so the last row is chosen.
                    if (oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().Count() > visibleIndex)
                        oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().ElementAt(visibleIndex);
                    else
                        oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();
                    // A second background pass runs after the first selection is applied; if the
                    // chosen record isn't visible (VisibleIndex -1), it falls back to the last
                    // filtered record.
                    oBrowse.frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                    {
                        if (oBrowse.frmBrw.oBrowse.ActiveRecord != null && oBrowse.frmBrw.oBrowse.ActiveRecord.VisibleIndex == -1)
                            oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();
                    }));
                }));
            }
        }

        /// <summary>
        /// Checks permission for the current action, opens the edit form in the matching mode, and
        /// resets the working copy if nothing changed.
        /// </summary>
        void showWindow()
        {
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                NewFrm f = new NewFrm();
                switch (currActionTask)
                {
                    case ActionTask.View:
                        f.EnableEditMode(false);
                        break;
                    case ActionTask.Edit:
                        f.Title = "Sua hoa don GTGT";
                        if (M_LAN != "V") f.Title = "Edit VAT invoice output";

                        f.EnableEditMode(true);
                        break;
                    case ActionTask.Add:
                        f.Title = "Them hoa don GTGT";
                        if (M_LAN != "V") f.Title = "Add VAT invoice output";

                        f.EnableEditMode(true);
                        break;
                }

                f.ShowDialog();
                // When the form reports no change, dtWithFilter is replaced by a fresh copy of dt.
                // This drops the added row and the row filters set by the caller.
                if (!f.IsChanged)
                {
                    dtWithFilter = dt.Copy();
                }
            }
            else
            {
                // The denial message uses the lowercased titleWindow set by Copy or add; after an
                // edit it shows whatever that field last held.
                ExMessageBox.Show(2925, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
            // Focus always goes back to the browse window, whether or not the form was shown.
            oBrowse.frmBrw.Focus();
        }

        /// <summary>
        /// Gets the exchange rate for a currency on a date from the database function GetRates. The
        /// date is passed as yyyyMMdd and the code as char(3).
        /// </summary>
        public static decimal GetRates(string _ma_nt, DateTime _ngay)
        {
            try
            {
                SqlCommand cmd;
                cmd = new SqlCommand("select [dbo].[GetRates](@ma_nt,@ngay_ct)");
                cmd.Parameters.Add("@ma_nt", SqlDbType.Char, 3).Value = _ma_nt;
                cmd.Parameters.Add("@ngay_ct", SqlDbType.VarChar, 8).Value = string.Format("{0:yyyyMMdd}", _ngay);
                var retVal = SysObj.ExcuteScalar(cmd);
                // A NULL result becomes 0. Any exception is logged and the method also returns 0,
                // so callers cannot tell a missing rate from a failure.
                var ret = Convert.ToDecimal(retVal.Equals(DBNull.Value) ? 0 : retVal);
                return ret;
            }
            catch (Exception e)
            {
                ErrorLog.CatchMessage(e);
            }
            return 0;
        }
    }
}
