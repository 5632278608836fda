/*
 * Runs a parameterised report: the entry point loads a command record and shows a search dialog,
 * and CallGridVouchers executes the first stored procedure named in that record and shows its rows
 * in a browse grid. The result set, the command, the dates, the filter and the report kind are
 * kept in static fields so that handlers on the browse's F5, F7, F9, CTRL_R and CTRL_L events can
 * reuse them. CTRL_R reruns the same query, CTRL_L reopens the search dialog, F5 runs the second
 * procedure for one item, F7 previews a report and F9 inserts group rows. CallGridVouchers must
 * first run with isFirstLoad true, because that pass creates the command and wires the handlers.
 */
using System;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using System.Windows.Media;
using System.Windows;
using System.Collections.Generic;

using DalnoLio;
using SmReport4;
using LorlaNor;

using SmErrorLib;

using Infragistics.Windows.Data;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Controls;

using LorlaNor.SM.FormBrowse;


namespace POTH1F
{
    class StartUp : StartupBase
    {
        /// <summary>
        /// Search dialog; it is replaced by a new instance each time CTRL_L fires, and the
        /// first-load path of CallGridVouchers closes it.
        /// </summary>
        static FrmLoc _frmSearch;
        /// <summary>
        /// Replaced on every query with the procedure's result. Table 0 is renamed "tbDetail", and
        /// the info table is added after it.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        public static DataTable tb_info = new DataTable("tbInfo");
        static FormBrowse oBrowse = new FormBrowse();
        static int KindStyleReport = -1;
        static string g_filter = string.Empty;
        static DateTime g_StartDate, g_EndDate;
        static bool g_KReport;
        public static string TableList = "v_POTH1F";
        /// <summary>
        /// Set once in Run. Every method here reads procedure names and layout strings from it, so
        /// none of them may run while it is null.
        /// </summary>
        public static DataRow CommandInfo;

        /// <summary>
        /// Created on the first load only. Reloads keep its CommandText and just rebuild its
        /// parameters, so a refresh always calls the same procedure.
        /// </summary>
        static SqlCommand cmd;

        public static DataTable DtGroupInfo = null;
        public static DataTable GroupSelected = null;
        /// <summary>
        /// Semicolon-separated list of the five numeric columns that InsertListGroup receives for
        /// grouping.
        /// </summary>
        static string SumFields = "so_luong;tien;tien_nt;thue;thue_nt";

        public override void Run()
        {
            Namespace = "POTH1F";

            try
            {
                // A null result means no dialog is shown and nothing else in this class runs.
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                if (CommandInfo != null)
                {
                    _frmSearch = new FrmLoc();
                    _frmSearch.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
                    if (M_LAN != "V") _frmSearch.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                    _frmSearch.ShowDialog();
                }
            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); }
        }

        public static void CallGridVouchers(bool isFirstLoad, object SDate, object EDate, string filter, bool KReport)
        {
            g_filter = filter;
            g_KReport = KReport;
            g_StartDate = (DateTime)SDate;
            g_EndDate = (DateTime)EDate;

            KindStyleReport = KReport ? 1 : 2;
            try
            {
                DataTable txtMov;

                if (isFirstLoad)
                {
                    cmd = new SqlCommand();
                    // Only the part before the first '|' is used. For example, "procA|procB"
                    // produces "Exec procA @StartDate , @EndDate , @Condition"; the F5 handler
                    // uses procB.
                    cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[0] + " @StartDate , @EndDate , @Condition";
                    // Dates are passed as VarChar text in yyyyMMdd form: a four-digit year, then a
                    // two-digit month and a two-digit day, with no separators.
                    cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = (string.IsNullOrEmpty(EDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", g_StartDate));
                    cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = (string.IsNullOrEmpty(EDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", g_EndDate));
                    cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = g_filter;
                    DataSourceReport = Sql.ExcuteReader(cmd);

                    DataSourceReport.Tables[0].TableName = "tbDetail";
                    txtMov = DataSourceReport.Tables[0];

                    SysFunc.AddColumnForGroup(txtMov);
                    // The shared tb_info instance itself is added here. A DataTable can belong to
                    // only one DataSet, so the reload path adds a copy instead.
                    DataSourceReport.Tables.Add(tb_info);

                    oBrowse.ObrowseView = txtMov.DefaultView;
                    oBrowse.BrowseFields = GetTableShow(KindStyleReport);
                    oBrowse.InitFormBrowse();

                    //Xử lý phím tắt
                    oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                    // The handlers are attached only on the first load. Reloads reuse the same
                    // browse object, so a reload does not attach each handler a second time.
                    oBrowse.F5 += new FormBrowse.GridKeyUp_F5(oBrowse_F5);
                    oBrowse.F9 += new FormBrowse.GridKeyUp_F9(oBrowse_F9);
                    oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);

                    //Xử lý đổi màu dòng tổng cộng
                    oBrowse.SetRowColorByTag("ftag", "1", Color.FromRgb(0, 0, 0), bIsBackColor: true);

                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
                    if (M_LAN != "V") oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());

                }
                else
                {
                    // Resets the saved grouping choice to fixed defaults before a refresh. The
                    // array holds 12 values and must match that table's column count, because
                    // assigning ItemArray with more values than there are columns throws.
                    if (GroupSelected != null && GroupSelected.Rows.Count > 0)
                        GroupSelected.Rows[0].ItemArray = new object[] { "0", "0", "0", "1", 0, 0, 0, 0, 0, 0, 0, 0 };

                    cmd.Parameters.Clear();
                    cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = (string.IsNullOrEmpty(EDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", g_StartDate));
                    cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = (string.IsNullOrEmpty(EDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", g_EndDate));
                    cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = g_filter;
                    DataSourceReport = Sql.ExcuteReader(cmd);

                    DataSourceReport.Tables[0].TableName = "tbDetail";
                    // A copy is needed because the original tb_info already belongs to the DataSet
                    // built on the first load.
                    DataSourceReport.Tables.Add(tb_info.Copy());

                    txtMov = DataSourceReport.Tables[0];
                    SysFunc.AddColumnForGroup(txtMov);

                    var TableSumShow = "";
                    // The layout string depends on KindStyleReport, which was just recomputed from
                    // KReport. A reload can therefore change the set of columns shown.
                    TableSumShow = GetTableShow(KindStyleReport);

                    //Xử lý hiển thị - Begin
                    //Xóa Summary cũ
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();

                    //Xoá FieldLayout cũ
                    oBrowse.DataGrid.FieldLayouts.Clear();

                    //Thêm detailgrid Mới
                    FieldLayout txtFieldlayout = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, TableSumShow, DataSourceReport.Tables["tbDetail"]);
                    oBrowse.DataGrid.FieldLayouts.Add(txtFieldlayout);

                    //Thêm Summary
                    SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, TableSumShow);

                    //Gán dữ liệu
                    oBrowse.frmBrw.oBrowse.DataSource = txtMov.DefaultView;

                    //Thiết lập vị trí dòng hiện tại
                    oBrowse.SetActiveRecord();
                    //Khóa sửa
                    (oBrowse.frmBrw.ToolBar.FindName("btnEdit") as System.Windows.Controls.Button).IsEnabled = false;
                    //Xử lý hiển thị - End

                }

                // The browse ShowDialog call is modal, so the search form is closed only after the
                // user closes the browse.
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "POTH1FBrowse";
                    oBrowse.ShowDialog();
                    _frmSearch.Close();
                }


            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); }
        }

        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmSearch = new FrmLoc();
            _frmSearch.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
            if (M_LAN != "V") _frmSearch.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
            // Marks the new search dialog as a refresh rather than a first load.
            _frmSearch.isFirstLoad = false;
            _frmSearch.ShowDialog();
        }

        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Reruns the query with the stored dates, filter and report kind.
            CallGridVouchers(false, g_StartDate, g_EndDate, g_filter, g_KReport);
            // Clears the cached group catalogue, so the next F9 reads dmnhvt again.
            DtGroupInfo = null;
        }

        static void oBrowse_F5(object sender, EventArgs e)
        {
            try
            {
                // Does nothing unless a data record is active; with no active record, or a
                // non-data active record, there is no ma_vt cell to read.
                if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != RecordType.DataRecord) return;

                SqlCommand cmd = new SqlCommand();
                // Uses the part after the first '|' in store_proc. If store_proc has no '|',
                // indexing [1] throws, and the catch below logs the error.
                cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[1] + " @mavt, @StartDate , @EndDate , @Condition";
                cmd.Parameters.Add("@mavt", SqlDbType.VarChar).Value = oBrowse.ActiveRecord.Cells["ma_vt"].Value;
                // The item code and the same date range and filter as the main query are passed,
                // so the detail rows cover the same period.
                cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = (string.IsNullOrEmpty(g_StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", g_StartDate));
                cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = (string.IsNullOrEmpty(g_EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", g_EndDate));
                cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = g_filter;
                DataSet DetailTable = Sql.ExcuteReader(cmd);

                // Column layout comes from the second segment of the browse string chosen by
                // KindStyleReport; see GetTable4DetailShow.
                FormBrowse Browse_f5 = new FormBrowse(SysObj, DetailTable.Tables[0].DefaultView, GetTable4DetailShow(KindStyleReport));
                Browse_f5.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                // The title takes the second part by position, cell index 2, rather than by column
                // name.
                if (M_LAN == "V") Browse_f5.frmBrw.Title = SysFunc.Cat_Dau("Phát sinh chi tiết của vật tư " + oBrowse.ActiveRecord.Cells["ma_vt"].Value.ToString().Trim() + " - " + oBrowse.ActiveRecord.Cells[2].Value.ToString().Trim());
                else Browse_f5.frmBrw.Title = SysFunc.Cat_Dau("Detail of " + oBrowse.ActiveRecord.Cells["ma_vt"].Value.ToString().Trim() + " - " + oBrowse.ActiveRecord.Cells[2].Value.ToString().Trim());

                Browse_f5.frmBrw.LanguageID = "POTH1FDetail";

                Browse_f5.ShowDialog();

            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        static void oBrowse_F7(object sender, EventArgs e)
        {
            // KindStyleReport is passed to ReportManager along with the rep_file value from
            // CommandInfo.
            ReportManager RpMn = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);

            DataSet txtDS = DataSourceReport;

            //Nếu Grid có Filter
            if (oBrowse.frmBrw.oBrowse.FieldLayouts[0].RecordFilters.Any(x => x.Conditions.Count > 0))
            {
                txtDS = DataSourceReport.Copy();
                SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref txtDS, "tbDetail");
            }

            //Tính thêm bảng tính tổng cộng động do người dùng tạo ra
            DataTable tblSumdyn = ConditionSummaryCalculator.SumAll(oBrowse.DataGrid);
            tblSumdyn.TableName = "tbTC";
            // In the unfiltered case the summary table is added to DataSourceReport itself. A
            // later F7 would then find "tbTC" already there, so it is removed before the new one
            // is added.
            if (txtDS.Tables.Contains(tblSumdyn.TableName))
                txtDS.Tables.Remove(tblSumdyn.TableName);
            txtDS.Tables.Add(tblSumdyn);

            RpMn.Preview(txtDS);
            // After the preview, the grid's data source is set back to the detail table's default
            // view.
            oBrowse.frmBrw.oBrowse.DataSource = DataSourceReport.Tables[0].DefaultView;
        }

        /// <summary>
        /// Returns the segment before the first '|' of Vbrowse1 or Vbrowse2 when the M_LAN option
        /// is "V", or of Ebrowse1 or Ebrowse2 otherwise. KindReport 1 selects the ...1 column and 2
        /// selects the ...2 column. Any other value, such as the initial -1, returns an empty
        /// string. Example: a Vbrowse1 of "colsA|colsB" with kind 1 gives "colsA".
        /// </summary>
        public static string GetTableShow(int KindReport)
        {
            string TableSumShow = string.Empty;

            // The language is read here through SysObj.GetOption, whereas GetTable4DetailShow
            // switches on M_LAN directly.
            switch (SysObj.GetOption("M_LAN").ToString().ToUpper())
            {
                case "V":
                    switch (KindReport)
                    {
                        case 1:
                            string[] txtSplit1 = CommandInfo["Vbrowse1"].ToString().Split('|');
                            TableSumShow = txtSplit1[0];
                            break;

                        case 2:
                            string[] txtSplit2 = CommandInfo["Vbrowse2"].ToString().Split('|');
                            TableSumShow = txtSplit2[0];
                            break;
                    }
                    break;

                default:
                    switch (KindReport)
                    {
                        case 1:
                            string[] txtSplit1 = CommandInfo["Ebrowse1"].ToString().Split('|');
                            TableSumShow = txtSplit1[0];
                            break;

                        case 2:
                            string[] txtSplit2 = CommandInfo["Ebrowse2"].ToString().Split('|');
                            TableSumShow = txtSplit2[0];
                            break;
                    }
                    break;
            }
            return TableSumShow;
        }

        /// <summary>
        /// Mirrors GetTableShow but takes the segment after the first '|'. For "colsA|colsB" it
        /// returns "colsB". A string without '|' throws IndexOutOfRangeException.
        /// </summary>
        public static string GetTable4DetailShow(int KindReport)
        {
            string TableSumShow = string.Empty;

            switch (M_LAN)
            {
                case "V":
                    switch (KindReport)
                    {
                        case 1:
                            string[] txtSplit1 = CommandInfo["Vbrowse1"].ToString().Split('|');
                            TableSumShow = txtSplit1[1];
                            break;

                        case 2:
                            string[] txtSplit2 = CommandInfo["Vbrowse2"].ToString().Split('|');
                            TableSumShow = txtSplit2[1];
                            break;
                    }
                    break;

                default:
                    switch (KindReport)
                    {
                        case 1:
                            string[] txtSplit1 = CommandInfo["Ebrowse1"].ToString().Split('|');
                            TableSumShow = txtSplit1[1];
                            break;

                        case 2:
                            string[] txtSplit2 = CommandInfo["Ebrowse2"].ToString().Split('|');
                            TableSumShow = txtSplit2[1];
                            break;
                    }
                    break;
            }
            return TableSumShow;
        }

        static void oBrowse_F9(object sender, EventArgs e)
        {
            // The previous choice held in GroupSelected is passed to the dialog, so it reopens
            // with the last settings.
            POTH1FF10 grpiu = new POTH1FF10(GroupSelected);
            grpiu.Title = SysFunc.Cat_Dau(grpiu.Title);

            try
            {
                // A cancelled dialog leaves GroupSelected and the grid unchanged.
                if (grpiu.ShowDialog() == false) return;

                //Copy thông tin hiện tại để dùng lần sau
                GroupSelected = grpiu.DataOption.Copy();

                string txtFields;
                string txtSortBy;
                int int_g1, int_g2, int_g3, int_orderby;

                //Lấy thông tin các Group vật tư (Load1 1 lần duy nhất sau đó lưu lại)
                if (DtGroupInfo == null)
                {
                    SqlCommand cmdSql = new SqlCommand("Select loai_nh, ma_nh, ten_nh, ten_nh2 from dmnhvt");
                    // Cached across F9 presses and cleared only by the CTRL_R handler.
                    DtGroupInfo = Sql.ExcuteReader(cmdSql).Tables[0];
                }

                //Khởi tạo field
                txtFields = "";
                txtSortBy = "";
                int_orderby = 0;

                //Gán giá trị
                int.TryParse(grpiu.DataOption.Rows[0]["group1"].ToString(), out int_g1);
                int.TryParse(grpiu.DataOption.Rows[0]["group2"].ToString(), out int_g2);
                int.TryParse(grpiu.DataOption.Rows[0]["group3"].ToString(), out int_g3);
                int.TryParse(grpiu.DataOption.Rows[0]["sortby"].ToString(), out int_orderby);

                // Nonzero levels are joined with ';' in order. For example, group1 "2", group2 "0"
                // and group3 "1" give "2;1". If all three are 0, the result is an empty string.
                if (int_g1 != 0) txtFields += (txtFields == "" ? "" : ";") + grpiu.DataOption.Rows[0]["group1"].ToString();
                if (int_g2 != 0) txtFields += (txtFields == "" ? "" : ";") + grpiu.DataOption.Rows[0]["group2"].ToString();
                if (int_g3 != 0) txtFields += (txtFields == "" ? "" : ";") + grpiu.DataOption.Rows[0]["group3"].ToString();

                // A sort value of 0 sorts by ten_vt when M_LAN is "V" and by ten_vt2 otherwise,
                // and 1 sorts by ma_vt. Any other value leaves the sort field empty.
                switch (int_orderby)
                {
                    case 0://Theo tên
                        txtSortBy = M_LAN == "V" ? "ten_vt" : "ten_vt2";
                        break;

                    case 1://Theo mã
                        txtSortBy = "ma_vt";
                        break;
                }


                //Phân nhóm vật tư
                SysFunc.InsertListGroup(DataSourceReport.Tables[0], DtGroupInfo, "nh_vt", txtFields, "ten_vt;ten_vt2", txtSortBy, SumFields);

            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
    }
}
