/*
 * Runs a report from a stored procedure over a date range, shows its detail table in a dynamic
 * browse grid, and handles drill-down, grouping, template switching and printing from that grid.
 * Run reads the command row for the menu and opens the filter form. CallReport builds an EXEC
 * whose procedure name comes from the command row, names the two result tables, binds the second
 * one to the grid, and on its first load registers the key handlers. All state is static and
 * shared: the SqlCommand cmd keeps the dates and filter that refresh, drill-down and template
 * loading reuse, and dsSoth1 is replaced on each query and read by printing and grouping.
 * CallReport must first run with isFirstLoad true, because later calls only set values on
 * parameters that the first load added to cmd.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using MessageBox = System.Windows.MessageBox;
using JalroTra;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media;
using System.Windows;
using LorlaNor;
using LorlaNor.SM.FormBrowseDynamic;
using LorlaNor.SM.FormBrowse;

namespace INSOTH1
{    
    /// <summary>
    /// Entry class for the report; every member is static, so the filter form, the browse handlers
    /// and the print and detail routines all see the same data set, command and options.
    /// </summary>
    public class StartUp : StartupBase
    {
        public static DataSet dsSoth1 = new DataSet(); //Khai báo để sử dụng chung cho ds.Tables[1].DefaultView của Oexcel

        /// <summary>
        /// Chooses the browse template and report style: 0 picks the "…browse1" columns and 1 picks
        /// "…browse2"; nothing in this class assigns it, so it stays 0.
        /// </summary>
        private static int KindStyleReport = 0;
        public static string Title = "" ;
        public static string TableList = "v_SOTH1";
        private static FormBrowseDynamic oBrowse = new FormBrowseDynamic();
        public static DataRow CommandInfo; //Thu nhận thông tin lệnh 
        private static SqlCommand cmd = new SqlCommand();
        public static FrmFilter _Form;
        /// <summary>
        /// Procedure name read from the command row on each CallReport; Detail appends "_Detail" to
        /// it to get the drill-down procedure.
        /// </summary>
        static string strstore;
        public static DataTable tbInfo = null; //Table thông tin in
        public static string Advance = "";
        public static DataTable DtGroupInfo = null;
        public static DataTable GroupSelected = null;
        /// <summary>
        /// Semicolon-separated columns that InsertListGroup adds up into the group rows built in
        /// oBrowse_F9.
        /// </summary>
        private static string SumFields = "so_luong;tien;tien_nt;tien2;tien_nt2;thue;thue_nt;ck;ck_nt;pt;pt_nt;pt_not_ck;pt_not_ck_nt;"
                                        + "lai;lai_nt;tien_sau_ck;tien_sau_ck_nt;sl_hbtl;sl_hbtl_nt;tien_ck_tl;tien_ck_tl_nt;tien_thue_tl;tien_thue_tl_nt;tien_von_tl;tien_von_tl_nt;"
                                        + "tien_giam_gia;tien_giam_gia_nt;tien_thue_giam_gia;sl_thuan;tien_von_thuan;dt_thuan;dk_thuan_nt;tien_thue_thuan;tien_thue_thuan_nt;";
        /// <summary>
        /// Filled by start_stringbr with the detail-grid part of the "…browse2" column and used by
        /// Detail when the template check says to reset.
        /// </summary>
        public static string string_browse_F5_nt = "";
        public override void Run()
        {
            StartupBase.Namespace = "INSOTH1";
            // If no command row is found for the menu, nothing is shown and Run just returns.
            CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);
            if (CommandInfo != null)
            {
                // The menu caption comes from "bar" in Vietnamese mode and from "bar2" otherwise.
                Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                _Form = new FrmFilter();
                _Form.Title = Title;
                _Form.ShowDialog();
            }
        }

        /// <summary>
        /// Builds the one-row "TableInfo" table that the printed report reads for the base currency
        /// and the date range.
        /// </summary>
        public static DataTable CreateTableInfo(object tu_ngay, object den_ngay)
        {
            DataTable dtB = new DataTable();
            DataColumn dcTemp;
            dtB.TableName = "TableInfo";

            dcTemp = new DataColumn("M_ma_nt0", typeof(String));
            dcTemp.DefaultValue = StartupBase.M_MA_NT0;
            dtB.Columns.Add(dcTemp);
            //Thêm cột ngay_ct1, ngày bắt đầu
            dcTemp = new DataColumn("ngay_ct1", typeof(DateTime));
            dcTemp.DefaultValue = tu_ngay;
            dtB.Columns.Add(dcTemp);
            //Thêm cột ngay_ct2, ngày kết thúc
            dcTemp = new DataColumn("ngay_ct2", typeof(DateTime));
            dcTemp.DefaultValue = den_ngay;
            dtB.Columns.Add(dcTemp);

            // NewRow fills each column from its DefaultValue, so the single row carries the base
            // currency and the two dates without setting any cells.
            DataRow r = dtB.NewRow();
            dtB.Rows.Add(r); //Add dòng dữ liệu

            return dtB;
        }

        /// <summary>
        /// Turns a browse field spec into a SQL select list by keeping the text before the first
        /// ':' of each ';'-separated entry, e.g. "ma_vt:100:x;ten_vt:200:y" gives "ma_vt,ten_vt".
        /// </summary>
        private static string getSelectCol(string _strBrowse)
        {
            string strSelect = string.Empty;
            string[] strField = _strBrowse.Split(';');
            foreach (var s in strField)
            {
                strSelect += (string.IsNullOrEmpty(strSelect) ? "" : ",") + s.Split(':')[0].Trim();
            }
            return strSelect;
        }

        /// <summary>
        /// Runs the report query; isFirstLoad true sets up the browse, adds the parameters and
        /// shows the grid modally, while false reuses the existing parameters and rebinds the grid
        /// that is already open.
        /// </summary>
        public static void CallReport(bool isFirstLoad, object tu_ngay, object den_ngay)
        {
            strstore = CommandInfo["store_proc"].ToString();

            // Empty dates go to the procedure as "" and others as yyyyMMdd, e.g. 5 March 2024
            // becomes "20240305".
            string ngay_ct1 = string.IsNullOrEmpty(Convert.ToString(tu_ngay)) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)tu_ngay);
            string ngay_ct2 = string.IsNullOrEmpty(Convert.ToString(den_ngay)) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)den_ngay);

            try
            {
                if (isFirstLoad)
                {
                    oBrowse.InitComponents("INSOTH1.exe", "v_SOTH1");
                    // T-SQL allows EXEC with a variable that holds the procedure name, so the name
                    // from the command row is passed as a parameter like the arguments.
                    cmd.CommandText = "EXEC @store @ngay_ct1, @ngay_ct2, @giam_tru, @advance, @Select, @Join";
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add("@store", System.Data.SqlDbType.VarChar).Value = strstore;
                    cmd.Parameters.Add("@ngay_ct1", System.Data.SqlDbType.Char).Value = ngay_ct1;
                    cmd.Parameters.Add("@ngay_ct2", System.Data.SqlDbType.Char).Value = ngay_ct2;
                    // giam_tru is always sent as 1 by this code, on first load and on refresh.
                    cmd.Parameters.Add("@giam_tru", System.Data.SqlDbType.TinyInt).Value = 1;
                    //Parameter cho advanceFilter
                    cmd.Parameters.Add("@advance", System.Data.SqlDbType.NVarChar).Value =Advance;
                    cmd.Parameters.Add("@Select", System.Data.SqlDbType.NVarChar).Value = getSelectCol(oBrowse.BrowseFields);
                    cmd.Parameters.Add("@Join", System.Data.SqlDbType.NVarChar).Value = oBrowse.JoinClause;
                    // The procedure is expected to return at least two tables: a totals table
                    // first and the detail rows second.
                    dsSoth1 = Sql.ExcuteReader(cmd);
                    if (dsSoth1 != null && dsSoth1.Tables.Count > 0)
                    {
                        // The totals and detail tables are named so that the report layout and the
                        // grid can find them by name.
                        dsSoth1.Tables[0].TableName = "TableTongDorsarel";
                        dsSoth1.Tables[1].TableName = "TableCT";                 

                        //Thêm một số cột cho phù hợp với Group
                        LorlaNor.SysFunc.AddColumnForGroup(dsSoth1.Tables[1]);
                        
                        // Only the detail table (TableCT) is shown in the grid; the totals table
                        // is used only when printing.
                        oBrowse.ObrowseView = dsSoth1.Tables["TableCT"].DefaultView;
                        
                        //register the events
                        oBrowse.F7 += oBrowse_F7; //In
                        // Handlers are attached only on the first load, so refreshes do not attach
                        // them again.
                        oBrowse.F5 += oBrowse_F5; //Xem chi tiết
                        oBrowse.F9 += oBrowse_F9; //Tùy chọn nhóm
                        oBrowse.F11 += oBrowse_F11; //Tùy chọn lưới báo cáo
                        oBrowse.CTRL_R += oBrowse_CTRL_R; //Chọn lại thông tin
                        oBrowse.CTRL_L += oBrowse_CTRL_L; //Lọc nâng cao
                        oBrowse.LoadTemplate += oBrowse_LoadTemplate; //Loadmẫu báo cáo
                        //Disable btnDetail
                        oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
                        {
                            // This is queued at Background priority, so it runs only after this
                            // method returns to the dispatcher, which on first load is inside
                            // ShowDialog below; btnDetail is enabled only when TableCT has rows.
                            if (dsSoth1.Tables[1].Rows.Count > 0)
                                (oBrowse.frmBrw.ToolBar.FindName("btnDetail") as System.Windows.Controls.Button).IsEnabled = true;
                            else
                                (oBrowse.frmBrw.ToolBar.FindName("btnDetail") as System.Windows.Controls.Button).IsEnabled = false;
                        }));
                        ////Tô màu dữ liệu
                        oBrowse.SetRowColorByTag("ftag", "1", System.Windows.Media.Color.FromRgb(0, 0, 0), true);
                        // The browse window takes the same caption as the filter form.
                        oBrowse.frmBrw.Title = Title;
                    }
                }
                else
                {
                    // A refresh needs a data set from an earlier load; without one there is
                    // nothing to rebind.
                    if (dsSoth1 == null)
                        return;

                    //Reset lại row group set truong hợp start_groupDetail trước đó không gọi đến
                    if (GroupSelected != null && GroupSelected.Rows.Count > 0)
                        GroupSelected.Rows[0].ItemArray = new object[] { "0", "0", "0", "1", 0, 0, 0, 0, 0, 0, 0, 0 };

                    //Lọc lại dữ liệu
                    cmd.CommandText = "EXEC @store @ngay_ct1, @ngay_ct2, @giam_tru, @advance, @Select, @Join";
                    // The parameters are set by name, so they must already exist from the first
                    // load; otherwise the indexer throws and the catch below logs it.
                    cmd.Parameters["@store"].Value = strstore;
                    cmd.Parameters["@ngay_ct1"].Value = ngay_ct1;
                    cmd.Parameters["@ngay_ct2"].Value = ngay_ct2;
                    cmd.Parameters["@giam_tru"].Value = 1;
                    cmd.Parameters["@advance"].Value =Advance;
                    cmd.Parameters["@Select"].Value = getSelectCol(oBrowse.BrowseFields);
                    cmd.Parameters["@Join"].Value = oBrowse.JoinClause;
                    // A new data set replaces the old one, so Print and oBrowse_F9 work from the
                    // refreshed data from now on.
                    dsSoth1 = new DataSet();
                    dsSoth1 = Sql.ExcuteReader(cmd);
                    dsSoth1.Tables[0].TableName = "TableTongDorsarel";
                    dsSoth1.Tables[1].TableName = "TableCT";
                    //Thêm một số cột cho phù hợp với Group
                    LorlaNor.SysFunc.AddColumnForGroup(dsSoth1.Tables[1]);


                    if (dsSoth1 != null && dsSoth1.Tables.Count > 0)
                    {
                        // When both the grid and the new data have rows, selecting the first
                        // record is queued until the grid has taken the new source.
                        if (oBrowse.DataGrid.Records.Count > 0 && dsSoth1.Tables["TableCT"].Rows.Count > 0)
                            oBrowse.frmBrw.Dispatcher.BeginInvoke((Action)(() => { oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[0]; }), DispatcherPriority.Background);
                        // The refresh swaps the grid's DataSource in place instead of opening a
                        // new browse window.
                        oBrowse.frmBrw.oBrowse.DataSource = dsSoth1.Tables["TableCT"].DefaultView;
                        oBrowse.SetActiveRecord();
                        oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
                        {
                            if (dsSoth1.Tables[1].Rows.Count > 0)
                                (oBrowse.frmBrw.ToolBar.FindName("btnDetail") as System.Windows.Controls.Button).IsEnabled = true;
                            else
                                (oBrowse.frmBrw.ToolBar.FindName("btnDetail") as System.Windows.Controls.Button).IsEnabled = false;
                        }));
                    }
                }

                // The info table is rebuilt on every call so that printing shows the dates chosen
                // last.
                tbInfo = CreateTableInfo(tu_ngay, den_ngay);

                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "SOTH1_1";
                    // ShowDialog blocks until the browse closes, and only then does the filter
                    // form that started the first load get closed.
                    oBrowse.ShowDialog();
                    _Form.Close();
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as missing result tables or parameters, is logged and the
                // method returns without rethrowing.
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Opens a new filter form in refresh mode; it replaces _Form, so later CTRL_R calls read
        /// their dates from this form.
        /// </summary>
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _Form = new FrmFilter();
            _Form.Title = Title;
            _Form.isFirstLoad = false; //Set isFirstLoad = false
            _Form.ShowDialog();
        }

        /// <summary>
        /// Applies a saved browse template: the query runs again only when the template needs a
        /// column the current table lacks, otherwise the table already loaded is rebound.
        /// </summary>
        static void oBrowse_LoadTemplate(string vbrowse, string select, string join)
        {
            var tbview = oBrowse.frmBrw.oBrowse.DataSource as DataView;
            DataTable data = null;
            var fieldsLoadTemplate = BrowseHelper.GetFieldList(vbrowse);
            cmd.Parameters["@Select"].Value = getSelectCol(vbrowse);
            cmd.Parameters["@Join"].Value = join;
            // For example, if the template adds column "dvt" and the loaded TableCT lacks it, the
            // procedure runs again with the template's select list and join.
            if (tbview != null && fieldsLoadTemplate.Any(a => !tbview.Table.Columns.Contains(a)))
            {
                dsSoth1 = Sql.ExcuteReader(cmd);
                dsSoth1.Tables[0].TableName = "TableTongDorsarel";
                dsSoth1.Tables[1].TableName = "TableCT";
                data = dsSoth1.Tables["TableCT"];
            }
            else
            {
                // Clearing the DataSource first makes the grid drop its old columns before the
                // same table is bound again with the new layout.
                oBrowse.frmBrw.oBrowse.DataSource = null;
                data = tbview.Table;
            }

            LorlaNor.SysFunc.AddColumnForGroup(data);
            oBrowse.frmBrw.oBrowse.DataSource = data.DefaultView;
            oBrowse.SetActiveRecord();
        }

        /// <summary>
        /// Reloads the data with the dates in the current filter form, selects the first row and
        /// clears the cached group list so that F9 reads it again.
        /// </summary>
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            CallReport(false, _Form.txtngay_ct1.Value, _Form.txtngay_ct2.Value);
            if (oBrowse.DataGrid.Records.Count > 0)
                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[0];
            DtGroupInfo = null;
        }

        //kiểm tra xem mẫu có ghi đè lên input data chưa?
        public static bool Ktra_mau()
        {
            bool f;
            f = true;
            // Reads the report's template setting: the user's own row in dmbcuser comes first,
            // then the default row, and only the first row counts.
            String User = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
            String str = "select TOP 1 a.* from dynamicreport a LEFT JOIN dmbcuser b\r\n\t\t            ON a.[procedure] = b.ma_file AND a.id = b.id\r\n\t\t\t        AND b.user_name LIKE @user_name where a.[procedure] LIKE 'INSOTH1.exe' AND a.lan = @lan ORDER BY ISNULL(b.id, -1) DESC, [default] DESC";
            SqlCommand cmd = new SqlCommand(str);
            cmd.Parameters.Add("@user_name", System.Data.SqlDbType.NVarChar).Value = User;
            cmd.Parameters.Add("@lan", System.Data.SqlDbType.NVarChar).Value = (object)M_LAN ?? DBNull.Value;
            DataTable tableRela = Sql.ExcuteReader(cmd).Tables[0];
            // "mau" 1 returns false (use the reset detail layout) and 0 or any other number
            // returns true; if the query returns no row, Rows[0] throws into the caller's catch.
            int ma = int.Parse(tableRela.Rows[0]["mau"].ToString());
            if (ma == 1)
                return false; // Reset theo dmBc
            else if (ma == 0)
                return true; // Ko bat Reset
            else
            return f;
        }
        /// <summary>
        /// F5 opens the detail of the selected grid row.
        /// </summary>
        static void oBrowse_F5(object sender, EventArgs e)
        {
            Detail();
        }

        /// <summary>
        /// Drills into one item: it runs the "_Detail" procedure with the main query's dates plus a
        /// filter on the selected ma_vt, and shows the second result table in a new modal browse.
        /// </summary>
        private static void Detail()
        {
            string mau;

            // Takes the detail part (after '|') of the browse column picked by KindStyleReport and
            // the language.
            mau = GetTableShow(KindStyleReport, true);

            //Fixed data
            var curr_advance = Advance;
            string ma_vt = "";

            // Without a selected row there is nothing to drill into, so no query runs.
            if (oBrowse.ActiveRecord == null)
                return;
            if (oBrowse.ActiveRecord.Cells["ma_vt"].Value != null)
                ma_vt = oBrowse.ActiveRecord.Cells["ma_vt"].Value.ToString().Trim();
            // Quotes are doubled before the code is put into the filter, e.g. A'1 becomes " AND
            // ma_vt = 'A''1'"; an empty code leaves the main filter unchanged.
            if (ma_vt != "")
                curr_advance = curr_advance + " AND ma_vt = '" + ma_vt.Replace("'", "''") + "'";
            
                try
                {
                    SqlCommand cmdDetail = new SqlCommand();
                    cmdDetail.CommandText = "EXEC @store @ngay_ct1, @ngay_ct2, @giam_tru, @advance";
                    cmdDetail.Parameters.Add("@store", System.Data.SqlDbType.VarChar).Value = strstore + "_Detail";
                    // The dates and giam_tru are copied from the shared cmd, so Detail needs a
                    // CallReport to have run first.
                    cmdDetail.Parameters.Add("@ngay_ct1", System.Data.SqlDbType.Char).Value = cmd.Parameters["@ngay_ct1"].Value;
                    cmdDetail.Parameters.Add("@ngay_ct2", System.Data.SqlDbType.Char).Value = cmd.Parameters["@ngay_ct2"].Value;
                    cmdDetail.Parameters.Add("@giam_tru", System.Data.SqlDbType.TinyInt).Value = cmd.Parameters["@giam_tru"].Value;
                    cmdDetail.Parameters.Add("@advance", System.Data.SqlDbType.NVarChar).Value = curr_advance;

                    DataSet ds = Sql.ExcuteReader(cmdDetail);
                    if (ds != null && ds.Tables.Count > 0)
                    {
                        FormBrowse oBrw = new FormBrowse();
                        
                        //Kiểm tra reset mẫu?
                        start_stringbr(KindStyleReport);
                        // start_stringbr runs just before this, so string_browse_F5_nt holds the
                        // reset layout when Ktra_mau returns false; otherwise the layout from
                        // GetTableShow is used.
                        if (Ktra_mau()==false)
                        oBrw = new FormBrowse(StartupBase.SysObj, ds.Tables[1].DefaultView, string_browse_F5_nt);
                        else
                        oBrw = new FormBrowse(StartupBase.SysObj, ds.Tables[1].DefaultView,mau);
                        // The caption ends with the selected item code, with a Vietnamese or
                        // English prefix by language.
                        oBrw.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau((M_LAN.Equals("V") ? "Chi tiết ps của " : "Detail of ") + ma_vt);
                        oBrw.frmBrw.LanguageID = "SOTH1_2";
                        oBrw.ShowDialog();
                    }
                }
                catch (Exception ex)
                {
                    SmErrorLib.ErrorLog.CatchMessage(ex);
                }
        }

        static void oBrowse_F7(object sender, EventArgs e)
        {
            Print();
        }

        /// <summary>
        /// Prints the current data set; the info table is added only once to each data set, and it
        /// is added as a copy because a DataTable can belong to only one DataSet.
        /// </summary>
        static void Print()
        {
            if (!dsSoth1.Tables.Contains("TableInfo"))
                dsSoth1.Tables.Add(tbInfo.Copy());

            // The report file name comes from the command row's "rep_file", and the style from
            // KindStyleReport.
            SmReport.ReportManager _report = new SmReport.ReportManager(StartupBase.SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            _report.Preview(dsSoth1);
        }

        /// <summary>
        /// Finds the reset detail layout: with KindReport 0, "Vbrowse1" becomes "Vbrowse2" after
        /// the '1' is replaced, and with 1 it is "Vbrowse2" already, so the "…browse2" column is
        /// read either way.
        /// </summary>
        public static void start_stringbr(int KindReport)
        {
            string FTClause = M_LAN == "V" ? (KindReport == 0 ? "Vbrowse1" : "Vbrowse2") : (KindReport == 0 ? "Ebrowse1" : "Ebrowse2");
            string NTClause = FTClause;
            NTClause = NTClause.Replace("1", "2");
            string[] str = (CommandInfo[NTClause]).ToString().Split('|');
            // The part after the first '|' is the detail-grid layout; the column must contain a
            // '|' or indexing [1] throws.
            string_browse_F5_nt = str[1];
        }

        /// <summary>
        /// Picks a browse layout from the command row by language ("V" gives Vbrowse, anything else
        /// gives Ebrowse) and by template number; only 0 and 1 are mapped.
        /// </summary>
        private static string GetTableShow(int mau_bc, bool isDetail)
        {
            string strClause = String.Empty;
            String[] strBrowse = null;
            switch (M_LAN)
            {
                case "V":
                    switch (mau_bc)
                    {
                        case 0:
                            strBrowse = CommandInfo["Vbrowse1"].ToString().Split('|');
                            break;
                        case 1:
                            strBrowse = CommandInfo["Vbrowse2"].ToString().Split('|');
                            break;
                    }

                    break;

                default:
                    switch (mau_bc)
                    {
                        case 0:
                            strBrowse = CommandInfo["Ebrowse1"].ToString().Split('|');
                            break;
                        case 1:
                            strBrowse = CommandInfo["Ebrowse2"].ToString().Split('|');
                            break;
                    }
                    break;
            }

            // Each browse column holds "main layout|detail layout", so index 0 is for the main
            // grid and index 1 is for the drill-down.
            if (!isDetail) //Nếu là lưới chính
                strClause = strBrowse[0];
            else
                strClause = strBrowse[1];

            return strClause;
        }
       
        private static void oBrowse_F11(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Opens the grouping options form with the last chosen options and, when confirmed,
        /// inserts group rows into TableCT by item group with the SumFields totals.
        /// </summary>
        private static void oBrowse_F9(object sender, EventArgs e)
        {

            //Hiển thị form tùy chọn nhóm
            INSOTH1F10 F10Form = new INSOTH1F10(GroupSelected);
            F10Form.Title = LorlaNor.SysFunc.Cat_Dau(F10Form.Title);
            try
            {
                // A cancelled dialog leaves GroupSelected and the grid unchanged.
                if (!F10Form.ShowDialog())
                    return;

                // A copy is kept so that the next F9 starts from these choices and CallReport can
                // reset them.
                GroupSelected = F10Form.DataOption.Copy();
                // The item-group list is read from dmnhvt once and cached until CTRL_R clears it.
                if (DtGroupInfo == null)
                {
                    SqlCommand cmd = new SqlCommand("Select loai_nh, ma_nh, ten_nh, ten_nh2 from dmnhvt");
                    DtGroupInfo = Sql.ExcuteReader(cmd).Tables[0];
                }

                string groupField;
                string sortedField;
                int group1, group2, group3, sortby;

                groupField = "";
                sortedField = "";
                sortby = 0;
                // Values that do not parse count as 0, which means that group level is not used.
                int.TryParse(F10Form.DataOption.Rows[0]["group1"].ToString(), out group1);
                int.TryParse(F10Form.DataOption.Rows[0]["group2"].ToString(), out group2);
                int.TryParse(F10Form.DataOption.Rows[0]["group3"].ToString(), out group3);
                int.TryParse(F10Form.DataOption.Rows[0]["sortby"].ToString(), out sortby);
                // Group levels that are set are joined with ';' in order, e.g. group1 "2", group2
                // "0", group3 "1" give "2;1".
                if (group1 != 0)
                    groupField += (groupField == "" ? "" : ";") + F10Form.DataOption.Rows[0]["group1"].ToString();
                if (group2 != 0)
                    groupField += (groupField == "" ? "" : ";") + F10Form.DataOption.Rows[0]["group2"].ToString();
                if (group3 != 0)
                    groupField += (groupField == "" ? "" : ";") + F10Form.DataOption.Rows[0]["group3"].ToString();

                // sortby 0 sorts by the name column for the language, 1 sorts by ma_vt, and any
                // other value leaves the sort field empty.
                switch (sortby)
                {
                    case 0:
                        sortedField = StartupBase.M_LAN == "V" ? "ten_vt" : "ten_vt2";
                        break;
                    case 1:
                        sortedField = "ma_vt";
                        break;
                }
                // Grouping runs on dsSoth1's TableCT, which CallReport and oBrowse_LoadTemplate
                // may have replaced since the grid was first bound.
                LorlaNor.SysFunc.InsertListGroup(dsSoth1.Tables[1], DtGroupInfo, "nh_vt", groupField, "ten_vt;ten_vt2", sortedField, SumFields);
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
                return;
            }
        }
    }
}
