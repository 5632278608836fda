/*
 * Runs a report of allocation definitions. Run loads the menu's command row and opens the filter
 * form modally, and that form's settings drive CallReport. CallReport executes the stored
 * procedure named in the command row with unit, year, period range and a condition. It expects
 * detail rows in the first result table and totals in the second. The first call builds the browse
 * grid and blocks in its modal dialog; while it is open, Ctrl+L brings the filter back, Ctrl+R
 * reruns CallReport in place and F7 prints. All of this shares static state (CommandInfo, _Form,
 * cmd, dataSetResult, dataTable), so Run must come before CallReport, and a first load before any
 * refresh.
 */
using Infragistics.Windows.DataPresenter;
using LordeVik;
using SmDefine;
using SmErrorLib;
using LorlaNor;
using SmReport;
using LorlaNor.SM.FormBrowse;
using JalroTra;
using static JalroTra.Sys;
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;

namespace Glbkpbdk
{
    class StartUp : StartupBase
    {		
        public static string sqlTableName = "dmpbdk";
        public static string sqlTableView = "v_dmpbdk1";
        
        // start variables preload
        public static string TableName = "dmpbdk";
        /// <summary>
        /// Detail rows bound to the grid and copied by Print; replaced on every load.
        /// </summary>
        public static DataTable dataTable = new DataTable();
        public static ActionTask currActionTask = ActionTask.None;
        public static string titleWindow = string.Empty;
        public static int M_User_Id = 0;
        /// <summary>
        /// One command serves every load. The first load builds its parameters, and refreshes only
        /// assign their values by name.
        /// </summary>
        public static SqlCommand cmd = new SqlCommand();
        // end variables preload
        public static string preFilter = "1=1 ";
        public static string M_MA_DVCS = "";
        public static string Ma_ct = "PK2";
        public static string M_AUTO_LIST_NUM = "";

        #region Declare BbrowseForm object
        public static FormBrowse oBrowse;
        #endregion

        /// <summary>
        /// Command row for the current menu, set by Run. Its columns supply titles, the procedure
        /// name, grid layout names and the report file, so CallReport, GetTableShow and Print
        /// depend on Run having run.
        /// </summary>
        private static DataRow CommandInfo;
        #region OverrideBase methods
        public override void Run()
        {
            Namespace = "Glbkpbdk";
            CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
            _Form = new FrmFilter();
            // Title comes from title for language V and from title2 otherwise, passed through
            // SysFunc.Cat_Dau.
            _Form.Title = M_LAN == "V" ? SysFunc.Cat_Dau(CommandInfo["title"].ToString()) : SysFunc.Cat_Dau(CommandInfo["title2"].ToString());
            _Form.ShowDialog();
        }
        #endregion
        public static int Nam;
        public static int Ky;
        static FrmFilter _Form;
        static DataSet dataSetResult;
        public static void CallReport(bool isFirstLoad, string  condition, int mau_bc)

        {
            try
            {
                KindStyleReport = mau_bc;
                string tableNameShow = GetTableShow(mau_bc);
                string storeProc = CommandInfo["store_proc"].ToString();
                string _dvcs = _Form.txtMa_dvcs.Text.Trim();
                int _Kyfrom = Data.ToInt(_Form.txtMonthFrom.Value);
                int _Kyto = Data.ToInt(_Form.txtMonthTo.Value);
                int _Namkykt = Data.ToInt(_Form.TxtYear.Value);

                decimal t_tien; 
                decimal t_tien_nt;
                decimal t_tien_ky;
                decimal t_tien_ky_nt;
                decimal t_tien_pb;
                decimal t_tien_pb_nt;
                decimal t_tien_cl;
                decimal t_tien_cl_nt;
                string strTotal;
                if (isFirstLoad)
                {
                        // T-SQL EXEC accepts a variable holding a procedure name, so @store
                        // carries storeProc and the other parameters follow positionally.
                        cmd.CommandText = "EXEC @store @ma_dvcs, @nam, @ky_bat_dau, @ky_ket_thuc, @condition";
				
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = storeProc;
                        cmd.Parameters.Add("@ma_dvcs", SqlDbType.Char).Value = _dvcs;
                        cmd.Parameters.Add("@nam", SqlDbType.Char).Value = _Namkykt;
                        cmd.Parameters.Add("@ky_bat_dau", SqlDbType.Char).Value = _Kyfrom;
                        cmd.Parameters.Add("@ky_ket_thuc", SqlDbType.Char).Value = _Kyto;
                        cmd.Parameters.Add("@condition", SqlDbType.Char).Value = condition;
                        dataSetResult = Sql.ExcuteReader(cmd);
                        // If no table comes back, dataTable keeps its previous contents (empty on
                        // the first load) and the grid is built on them.
                        if (dataSetResult != null && dataSetResult.Tables.Count > 0)
                        {
                            dataTable = dataSetResult.Tables[0];
                        }
                   
                    // The browse window is created only here and reused by every refresh.
                    oBrowse = new FormBrowse(SysObj, dataTable.DefaultView, tableNameShow);

                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());

                    SetFormBrowseEventHandler();

                    // sort default
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SortedFields.Add(new FieldSortDescription("stt", System.ComponentModel.ListSortDirection.Ascending, false));
                    // The grid sorts by stt, then ma_bt; the underlying view sorts by ma_dvcs
                    // first.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SortedFields.Add(new FieldSortDescription("ma_bt", System.ComponentModel.ListSortDirection.Ascending, false));
                    oBrowse.ObrowseView.Sort = "ma_dvcs,stt,ma_bt";
                }
                else
                {
                    // A refresh with no earlier result set has nothing to rebind and returns.
                    if (dataSetResult == null) return;
            
                    // The previous detail table is removed from the old result set before the
                    // command runs again.
                    dataSetResult.Tables.Remove(dataSetResult.Tables[0]);

                  
                        cmd.Parameters["@store"].Value = storeProc;
                        cmd.Parameters["@ma_dvcs"].Value = _dvcs;
                        cmd.Parameters["@nam"].Value = _Namkykt;
                        cmd.Parameters["@ky_bat_dau"].Value = _Kyfrom;
                        cmd.Parameters["@ky_ket_thuc"].Value = _Kyto;
                        cmd.Parameters["@condition"].Value = condition;
                        dataSetResult = Sql.ExcuteReader(cmd);
                        if (dataSetResult != null && dataSetResult.Tables.Count > 0)
                        {
                            // The new detail is copied, and the field layout and sum fields
                            // rebuilt, because the columns follow tableNameShow, which depends on
                            // the chosen template.
                            dataTable.Clear();
                            dataTable = dataSetResult.Tables[0].Copy();
                            // Tao lai dinh nghia dong la
                            oBrowse.DataGrid.FieldLayouts.Clear();
                            FieldLayout fl = SysFunc.CreateFieldLayout(SysObj, (oBrowse.DataGrid as BasicGridView), tableNameShow, dataTable);
                            oBrowse.DataGrid.FieldLayouts.Add(fl);

                            // Tao danh  sach cac truong tong
                            SysFunc.CreateSumFieldList(SysObj, (oBrowse.DataGrid as BasicGridView), tableNameShow);

                            dataTable.DefaultView.Sort = "stt, ma_bt";
                            oBrowse.DataGrid.DataSource = dataTable.DefaultView;

                            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                            oBrowse.UpdateSumaryFields();
                        }

                    // Runs whether or not the query returned tables.
                    oBrowse.SetActiveRecord();
                }

                //Update summary
                dataTableSummary.Clear();
                // The second result table holds the totals. Its first row is read only when the
                // detail has rows, so an empty report shows zeros.
                dataTableSummary = dataSetResult.Tables[1].Copy();
                t_tien = 0;
                t_tien_nt = 0;
                t_tien_ky = 0;
                t_tien_ky_nt = 0;
                t_tien_pb = 0;
                t_tien_pb_nt = 0;
                t_tien_cl = 0;
                t_tien_cl_nt = 0;
                if (dataTable.Rows.Count > 0)
                {
                    t_tien = DecimalTryParse(dataTableSummary.Rows[0]["t_tien"]);
                    t_tien_nt = DecimalTryParse(dataTableSummary.Rows[0]["t_tien_nt"]);
                    t_tien_ky = DecimalTryParse(dataTableSummary.Rows[0]["t_tien_ky"]);
                    t_tien_ky_nt = DecimalTryParse(dataTableSummary.Rows[0]["t_tien_ky_nt"]);
                    t_tien_pb = DecimalTryParse(dataTableSummary.Rows[0]["t_tien_pb"]);
                    t_tien_pb_nt = DecimalTryParse(dataTableSummary.Rows[0]["t_tien_pb_nt"]);
                    t_tien_cl = DecimalTryParse(dataTableSummary.Rows[0]["t_tien_cl"]);
                    t_tien_cl_nt = DecimalTryParse(dataTableSummary.Rows[0]["t_tien_cl_nt"]);
                }
                strTotal = M_LAN == "V" ? "Tổng cộng:" : "Total:";
                // The arrays pair by position. The label goes under ma_bt and each total under its
                // column, with amounts formatted by M_IP_TIEN and foreign-currency amounts by
                // M_IP_TIEN_NT.
                oBrowse.AddValueSummary(new string[] { "ma_bt", "tien", "tien_nt", "tien_ky", "tien_ky_nt", "tien_pb", "tien_pb_nt", "tien_cl", "tien_cl_nt" },
                    new string[] { strTotal, t_tien.ToString(Option.M_IP_TIEN), t_tien_nt.ToString(Option.M_IP_TIEN_NT),
                        t_tien_ky.ToString(Option.M_IP_TIEN),t_tien_ky_nt.ToString(Option.M_IP_TIEN_NT)
                        ,t_tien_pb.ToString(Option.M_IP_TIEN),t_tien_pb_nt.ToString(Option.M_IP_TIEN_NT)
                    ,t_tien_cl.ToString(Option.M_IP_TIEN),t_tien_cl_nt.ToString(Option.M_IP_TIEN_NT)});


                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "Glbk2Browse";

                    ToolBarButton btnEdit = oBrowse.frmBrw.ToolBar.FindName("btnEdit") as ToolBarButton;
                    HideButton(btnEdit);
                    // ShowDialog blocks until the browse window closes; only then is the filter
                    // form closed.
                    oBrowse.ShowDialog();
                    _Form.Close();


                }
            }
            catch (Exception ex)
            {
                // Any exception while loading or binding is logged through ErrorLog.CatchMessage
                // and not rethrown.
                ErrorLog.CatchMessage(ex);
            }
        }

        private static void HideButton(Button button)
        {
            button.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Picks a layout name from the command row: Vbrowse columns for language V and Ebrowse for
        /// any other, with suffix 1 for mau_bc 0 and suffix 2 for mau_bc 1. Any other mau_bc gives
        /// an empty string.
        /// </summary>
        private static string GetTableShow(int mau_bc, string loai_bc="")
        {
            switch (M_LAN)
            {
                case "V":
                    {
                        switch (mau_bc)
                        {
                            case 0:
                                {
                                    return CommandInfo["Vbrowse1"].ToString();
                                }
                            case 1:
                                {
                                    return CommandInfo["Vbrowse2"].ToString();
                                }
                        }
                        break;
                    }
                default:
                    {
                        switch (mau_bc)
                        {
                            case 0:
                                {
                                    return CommandInfo["Ebrowse1"].ToString();
                                }
                            case 1:
                                {
                                    return CommandInfo["Ebrowse2"].ToString();

                                }
                        }
                        break;
                    }
            }
            return "";
        }
        /// <summary>
        /// Returns 0 for null and for any text that does not parse, since TryParse sets result to 0
        /// on failure. DBNull gives empty text and so also 0.
        /// </summary>
        private static decimal DecimalTryParse(object value)
        {
            decimal result = 0;

            if (value != null)
                decimal.TryParse(value.ToString(), out result);

            return result;
        }

        static void SetFormBrowseEventHandler()
        {
            // F7 prints, Ctrl+R reloads with the current filter, and Ctrl+L reopens the filter
            // form.
            oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
            oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
            oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
        }

        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _Form.isFirstLoad = false;
            _Form.Visibility = Visibility.Visible;
            _Form.TxtYear.Focus();
            // The Closing handler cancels the close and hides the form instead, so _Form and its
            // values stay available for the next Ctrl+R.
            _Form.Closing += (ss, ee) =>
            {
                ee.Cancel = true;
                _Form.Visibility = Visibility.Hidden;
            };
        }

        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Template, allocation type and condition are read from the filter form as it stands,
            // then CallReport runs as a refresh.
            int mau_bc = Convert.ToInt16(_Form.cbmau_bc.Value);
            string loai_bc = _Form.txtLoaiPb.Text.Trim();
            string condition = _Form.GetConditionV2(loai_bc);
            CallReport(false, condition, mau_bc);
        }
        static void oBrowse_F7(object sender, EventArgs e)
        {
            Print();
        }
        static void Print()
        {
            ReportManager rpt = null;
            // KindStyleReport holds the mau_bc of the last CallReport and selects the report
            // layout.
            rpt = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport, "GLBKPBDK");
            // The report gets a copy of the detail, named tableDetail, plus the one-row
            // tableDateInfo.
            DataTable dt = dataTable.Copy();
            dt.TableName = "tableDetail";
            DataSet dsPrint = new DataSet();
            DataTable tableDateInfo = new DataTable();
            tableDateInfo = GetDateInfo();

            dsPrint.Tables.Add(tableDateInfo);
            dsPrint.Tables.Add(dt);
            rpt.Preview(dsPrint);
        }
        static private DataTable GetDateInfo()
        {
            //create a table to show date information
            //thang, nam, tu ngay, den ngay
            DataTable table = new DataTable("tableDateInfo");
            // One row: start month from txtMonthFrom, end month from txtMonthTo, and TxtYear for
            // both year columns, since the filter takes a single year.
            table.Columns.AddRange(new DataColumn[] { new DataColumn("thang_ky_bd", typeof(int)),
                new DataColumn("nam_ky_bd", typeof(int)), new DataColumn("thang_ky_kt", typeof(int)),new DataColumn("nam_ky_kt", typeof(int))});
            table.Rows.Add(new object[] { Data.ToInt(_Form.txtMonthFrom.Value), Data.ToInt(_Form.TxtYear.Value), Data.ToInt(_Form.txtMonthTo.Value), Data.ToInt(_Form.TxtYear.Value) });
            return table;
        }
        #region Delegate for toolbar event
        void ToolBar_Cm_Xem()
        {
            oBrowse_F2(null, null);
        }
        void oBrowse_F2(object sender, EventArgs e)
        {
            // An active record is required, and currActionTask acts as a guard. While a detail
            // window is open, further F2 or F3 presses do nothing.
            DataRecord record = oBrowse.ActiveRecord as DataRecord;
            if (record == null) return;
            if (currActionTask != ActionTask.None) return;
            currActionTask = ActionTask.View;
            showWindow();
        }

        #region void ToolBar_Cm_Sua()
        void v_Sua()
        {
            oBrowse_F3(null, null);
        }
        void oBrowse_F3(object sender, EventArgs e)
        {
            DataRecord record = oBrowse.ActiveRecord as DataRecord;
            if (record == null) { return; }

            if (currActionTask != ActionTask.None) return;
            currActionTask = ActionTask.Edit;
            showWindow();
        }

        #endregion
        #endregion

        #region private void showWindow()
        private void showWindow()
        {
            // Without permission, a message is shown and currActionTask reset, so later F2 or F3
            // presses are not blocked.
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                NewFrm frm_New = new NewFrm();
                switch (currActionTask)
                {
                    case ActionTask.View:
                        {
                            frm_New.Title = M_LAN.Equals("V") ? "Xem but toan phan bo dinh ky" : "View periodic allocation transaction definition";
                            frm_New.EnableEditMode(false);
                            break;
                        }
                    case ActionTask.Edit:
                        {
                            frm_New.Title = M_LAN.Equals("V") ? "Sua but toan phan bo dinh ky" : "Edit periodic allocation transaction definition";
                            frm_New.EnableEditMode(true);
                            break;
                        }
                    // Import and Add share the add title, and both open editable.
                    case ActionTask.Import:
                        {
                            frm_New.Title = M_LAN.Equals("V") ? "Them but toan phan bo dinh ky" : "Add periodic allocation transaction definition";
                            frm_New.EnableEditMode(true);
                            break;
                        }
                    case ActionTask.Add: // was AddNewRecord
                        {
                            frm_New.Title = M_LAN.Equals("V") ? "Them but toan phan bo dinh ky" : "Add periodic allocation transaction definition";
                            frm_New.EnableEditMode(true);
                            break;
                        }
                }
                // Closing the detail form resets currActionTask, releasing the guard checked by F2
                // and F3.
                frm_New.Closed += new EventHandler(window_Closed);
                frm_New.ShowDialog();
            }
            else
            {
                ExMessageBox.Show(1945, "Không có quyền [" + titleWindow.ToLower() + "]");
                currActionTask = ActionTask.None;
            }
            // Focus returns to the browse window whether or not the detail form opened.
            oBrowse.frmBrw.Focus();
        }
        #endregion

        void window_Closed(object sender, EventArgs e)
        {
            currActionTask = ActionTask.None;
        }

        public static int GetCountDVCS()
        {
            SqlCommand cmd = new SqlCommand();
            cmd.CommandType = CommandType.Text;
            // count(ma_dvcs) counts rows with a non-null code. int.Parse reads the scalar through
            // its text.
            cmd.CommandText = "Select count(ma_dvcs) From dmdvcs";
            int kq = int.Parse(Sql.ExcuteScalar(cmd).ToString());
            return kq;
        }

        /// <summary>
        /// Table danh mục phân bổ định kỳ
        /// </summary>
        public static DataTable Dmloaipbdk
        {
            get
            {
                // Loaded from dmloaipbdk on first access and kept in the static field for later
                // calls.
                if (_tbldmloaipbdk != null) return _tbldmloaipbdk;
                DataSet ds = Sql.ExcuteReader(new SqlCommand("SELECT * FROM dmloaipbdk"));
                _tbldmloaipbdk = ds.Tables[0];
                // Sorting on loai is what lets DefaultView.FindRows look rows up by that code.
                _tbldmloaipbdk.DefaultView.Sort = "loai";
                return _tbldmloaipbdk;
            }
        }

        public static string GetTen_loai_pb(string loai)
        {
            DataRowView[] row = Dmloaipbdk.DefaultView.FindRows(loai);
            // An unknown code is returned unchanged as its own name; otherwise the first match's
            // ten_loai is trimmed.
            if (row == null || row.Length == 0) return loai;

            return row[0]["ten_loai"].ToString().Trim();
        }

        public static string GetTen_loai_pb2(string loai)
        {
            // Same lookup as GetTen_loai_pb, returning the trimmed ten_loai2 instead.
            DataRowView[] row = Dmloaipbdk.DefaultView.FindRows(loai);
            if (row == null || row.Length == 0) return loai;

            return row[0]["ten_loai2"].ToString().Trim();
        }

        private static DataTable _tbldmloaipbdk = null;
        public static string M_MA_CT_DMCT = "VND";
        /// <summary>
        /// Stays -1 until CallReport sets it from mau_bc.
        /// </summary>
        static int KindStyleReport = -1;
        /// <summary>
        /// Source of the totals row, replaced by a copy of the second result table on each load.
        /// </summary>
        static DataTable dataTableSummary = new DataTable();
    }
}
