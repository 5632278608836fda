/*
 * Runs the report for one menu command. Run reads options from SysObj, loads the command row for
 * Menu_Id and shows FrmLoc only when that row exists. CallGridReport executes the command's stored
 * procedure into the static dsReport, shows the detail table in a FormBrowse grid and adds totals
 * from the first table. F7 previews a printed report and Ctrl+R reruns the query. State is shared
 * through static fields, so Run must come before CallGridReport, and a first load (isFirstLoad
 * true) must come before any refresh.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmReport;
using JalroTra;
using Infragistics.Windows.DataPresenter;

namespace INBK3DN
{
    class StartUp : StartupBase
    {

        public static FormBrowse oBrowse;
        public static FrmLoc _frmLoc;
        public static DataRow commandInfo;
        public static DateTime M_NGAY_KY1;
        public static string M_MA_DVCS, M_IP_TIEN, M_IP_SL;
        public static string M_ma_nt0, M_IP_TIEN_NT;
        public static DataSet dsReport = new DataSet(), dsPrint = new DataSet();
        public static DataSet dsReport_Ct = new DataSet();
        /// <summary>
        /// Passed to FrmLoc's GridSearch as its table list.
        /// </summary>
        public static String tableList = "v_INBK3N";
        /// <summary>
        /// Parameters are added only on the first load and kept here, so a Ctrl+R refresh reuses
        /// the same arguments.
        /// </summary>
        private static SqlCommand cmd = new SqlCommand();
        public static DateTime g_TuNg, g_DenNg;
        public static string g_filter, g_strCondition;
        /// <summary>
        /// Stays -1 until the first CallGridReport. Only 0 and 1 are handled by fieldShow and the
        /// summary rows.
        /// </summary>
        public static int kindStyleReport = -1;

        /// <summary>
        /// Hàm này chạy đầu tiên sau khi kiểm tra quyền truy cập nhóm chức năng
        /// </summary>
        public override void Run()
        {
            StartupBase.Namespace = "INBK3DN";
            try
            {
                // The unit code is the first cell of the first row of DmdvcsInfo.
                M_MA_DVCS = SysObj.DmdvcsInfo.Rows[0][0].ToString();
                M_ma_nt0 = (SysObj.GetOption("M_MA_NT0")).ToString();
                M_IP_TIEN = (SysObj.GetOption("M_IP_TIEN")).ToString();
                M_IP_SL = (SysObj.GetOption("M_IP_SL")).ToString();
                M_IP_TIEN_NT = (SysObj.GetOption("M_IP_TIEN_NT")).ToString();
                M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");

                // A null command row means the menu id was not found for this user. Nothing is
                // shown and Run simply returns.
                commandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                if (commandInfo != null) //Check quyền mới cho phép
                {
                    _frmLoc = new FrmLoc();
                    _frmLoc.Title = M_LAN.Equals("V") ? SysFunc.Cat_Dau(commandInfo["bar"].ToString()) : SysFunc.Cat_Dau(commandInfo["bar2"].ToString());
                    _frmLoc.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Treo báo cáo trả về dữ liệu theo thông tin tìm kiếm
        /// </summary>
        /// <param name="isFirstLoad"></param>
        /// <param name="ctTuNg"></param>
        /// <param name="ctDenNg"></param>
        /// <param name="filter"></param>
        /// <param name="strCondition"></param>
        /// <param name="kindReport"></param>
        public static void CallGridReport(bool isFirstLoad, object ctTuNg, object ctDenNg, string filter, string strCondition, int kindReport)
        {
            // Saved so oBrowse_CTRL_R can call back with the same values.
            g_TuNg = (DateTime)ctTuNg;
            g_DenNg = (DateTime)ctDenNg;
            g_filter = filter;
            kindStyleReport = kindReport;
            g_strCondition = strCondition;

            DataTable tbDetail;
            if (isFirstLoad)
            {
                // Positional call with five arguments. Dates are sent as yyyyMMdd strings, so 5
                // March 2024 becomes "20240305", and @group is always "ma_nx".
                cmd.CommandText = "Exec " + commandInfo["store_proc"] + "  @ctTuNg, @ctDenNg, @filter, @condition, @group";
                cmd.Parameters.Add("@ctTuNg", SqlDbType.VarChar).Value = string.IsNullOrEmpty(ctTuNg.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)ctTuNg);
                cmd.Parameters.Add("@ctDenNg", SqlDbType.VarChar).Value = string.IsNullOrEmpty(ctDenNg.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)ctDenNg);
                cmd.Parameters.Add("@filter", SqlDbType.VarChar, 4000).Value = filter;
                cmd.Parameters.Add("@condition", SqlDbType.VarChar, 4000).Value = strCondition;
                cmd.Parameters.Add("@group", SqlDbType.VarChar, 4000).Value = "ma_nx";

                // The procedure must return at least two tables. Table 0 holds the totals (t_tien,
                // t_so_luong, t_tien_nt) and table 1 holds the detail rows.
                dsReport = SysObj.ExcuteReader(cmd);
                // The grid gets its own copy, so F7's edits on dsReport's tbDetail do not touch
                // the displayed rows.
                tbDetail = dsReport.Tables[1].Copy(); // Bảng này dùng để hiển thị trên Gridmain

                dsReport.Tables[0].TableName = "tbtong";
                dsReport.Tables[1].TableName = "tbDetail";
                tbDetail.TableName = "tbDetail";
               
                // tableInfo is added as a third table, carrying header texts for the printed
                // report.
                dsReport.Tables.Add(CreateTableInfo(ctTuNg, ctDenNg).Copy());
                // Khởi tạo Gridmain và thao tác các sự kiện
                oBrowse = new FormBrowse(SysObj, tbDetail.DefaultView, fieldShow(kindStyleReport, 1));
                oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                oBrowse.frmBrw.Title = M_LAN.Equals("V") ? SysFunc.Cat_Dau(commandInfo["bar"].ToString()) : SysFunc.Cat_Dau(commandInfo["bar2"].ToString());
                // Rows whose ftag is "1" are given a distinct color.
                oBrowse.SetRowColorByTag("ftag", "1");
            }
            else
            {
                // Refresh path: reruns the stored command and rebinds the grid to the new copy.
                // The old summary definitions are cleared so the totals added below are not
                // stacked on the previous ones.
                dsReport.Tables.Clear();
                dsReport = SysObj.ExcuteReader(cmd);
                tbDetail = dsReport.Tables[1].Copy();

                dsReport.Tables[0].TableName = "tbtong";
                dsReport.Tables[1].TableName = "tbDetail";
                dsReport.Tables.Add(CreateTableInfo(ctTuNg, ctDenNg).Copy());
                oBrowse.frmBrw.oBrowse.DataSource = tbDetail.DefaultView;
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();
            }
       
            // Hiển thị danh sách tổng hợp cho từng loại mẫu
            if (kindStyleReport == 0)
            {
                oBrowse.AddValueSummary(new[] { "so_ct", "tien", "so_luong" },
                                       new[] {(M_LAN.Equals("V") ? "Tổng cộng: " : "Total: "),
                                              DecimalTryParse(dsReport.Tables[0].Rows[0]["t_tien"]).ToString(M_IP_TIEN), 
                                              DecimalTryParse(dsReport.Tables[0].Rows[0]["t_so_luong"]).ToString(M_IP_SL)});
            }
            if (kindStyleReport == 1)
            {
                oBrowse.AddValueSummary(new[] { "so_ct", "tien_nt", "so_luong", "tien" },
                                       new[] {(M_LAN.Equals("V") ? "Tổng cộng: " : "Total: "),
                                              DecimalTryParse(dsReport.Tables[0].Rows[0]["t_tien_nt"]).ToString(M_IP_TIEN_NT), 
                                              DecimalTryParse(dsReport.Tables[0].Rows[0]["t_so_luong"]).ToString(M_IP_SL), 
                                              DecimalTryParse(dsReport.Tables[0].Rows[0]["t_tien"]).ToString(M_IP_TIEN)});
            }
            // Only the first load opens the grid. ShowDialog blocks until the user closes it, then
            // the hidden filter form is closed. A refresh returns at once.
            if (isFirstLoad)
            {
                oBrowse.frmBrw.LanguageID = "INBK3DN_1";
                oBrowse.ShowDialog();
                (_frmLoc as Window).Close();
            }
        }

        /// <summary>
        /// Null, DBNull (whose text is empty) or unparsable text all yield 0. Parsing uses the
        /// current culture.
        /// </summary>
        private static decimal DecimalTryParse(object value)
        {
            decimal rs = 0;
            if (value != null)
                decimal.TryParse(value.ToString(), out rs);
            return rs;
        }

        /// <summary>
        /// Sự kiện kích F7 trên màn hình treo báo cáo
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public static void oBrowse_F7(object sender, EventArgs e)
        {
            // With no detail rows there is nothing to print.
            if (dsReport.Tables[1].Rows.Count == 0) return;
            // Backup copy: dsReport is restored from it at the end, so the grid filtering and
            // zeroing done for the preview do not outlast it.
            dsPrint = dsReport.Copy();

            ReportManager rp = new ReportManager(SysObj, commandInfo["rep_file"].ToString(), kindStyleReport);
            // Called with the grid so the preview follows what the grid shows; ResetFilter is
            // applied after printing.
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsReport, "tbDetail");
            for (int i = 0; i < dsReport.Tables["tbDetail"].Rows.Count; ++i)
            {
                //Làm cho các dòng tính giá thành trong bảng tbDetail bằng "0" 
                if (dsReport.Tables["tbDetail"].Rows[i]["ngay_ct"].ToString().Trim() == "")
                {
                    dsReport.Tables["tbDetail"].Rows[i]["so_luong"] = 0;
                    dsReport.Tables["tbDetail"].Rows[i]["tien"] = 0;
                    dsReport.Tables["tbDetail"].Rows[i]["tien_nt"] = 0;
                    dsReport.Tables["tbDetail"].Rows[i]["gia_nt"] = 0;
                    dsReport.Tables["tbDetail"].Rows[i]["gia"] = 0;
                }
            }
            rp.Preview(dsReport);
            SysFunc.ResetFilter(ref dsReport, "tbDetail");
            dsReport = dsPrint.Copy();
        }

        public static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // isFirstLoad false keeps the same grid window and the same command parameters.
            CallGridReport(false, g_TuNg, g_DenNg, g_filter, g_strCondition, kindStyleReport);
        }

        /// <summary>
        /// Hàm lấy tên trường hiển thị lên gridmain dựa trên kiểu báo cáo và ngôn ngữ chọn
        /// </summary>
        /// <param name="kindReport"></param>
        /// <param name="isDetail"></param>
        /// <returns></returns>
        public static string fieldShow(int kindReport, int isDetail)
        {
            string rs = string.Empty;

            // The language is upper-cased, so "v" also picks the V columns; any other value uses
            // the E columns. A template other than 0 or 1 returns an empty string.
            switch (SysObj.GetOption("M_LAN").ToString().ToUpper())
            {
                case "V": //Việt
                    switch (kindReport)
                    {
                        case 0: //Mẫu 1
                            rs = commandInfo["Vbrowse1"].ToString();
                            break;
                        case 1: //Mẫu 2
                            rs = commandInfo["Vbrowse2"].ToString();
                            break;
                    }
                    break;

                default: // Anh
                    switch (kindReport)
                    {
                        case 0: //Mẫu 1
                            rs = commandInfo["Ebrowse1"].ToString();
                            break;
                        case 1: //Mẫu 2
                            rs = commandInfo["Ebrowse2"].ToString();
                            break;
                    }
                    break;
            }
            return rs;
        }

        /// <summary>
        /// Ghi thông tin thêm lên report
        /// </summary>
        /// <param name="ctTuNg"></param>
        /// <param name="ctDenNg"></param>
        public static DataTable CreateTableInfo(object ctTuNg, object ctDenNg)
        {
            // Builds a one-row table whose values come from column DefaultValue, so the empty
            // NewRow below already holds them. For 1 March to 31 March 2024, ctNgDenNg is "TỪ
            // NGÀY: 01-03-2024 ĐẾN NGÀY: 31-03-2024".
            DataTable table = new DataTable();
            table.TableName = "tableInfo";
            string tgNg = "TỪ NGÀY: " + string.Format("{0:dd-MM-yyyy}", (DateTime)ctTuNg) + " ĐẾN NGÀY: " + string.Format("{0:dd-MM-yyyy}", (DateTime)ctDenNg);
            string tgNg2 = "FROM DATE: " + string.Format("{0:dd-MM-yyyy}", (DateTime)ctTuNg) + " TO DATE: " + string.Format("{0:dd-MM-yyyy}", (DateTime)ctDenNg);
            // Tạo các trường dữ liệu
            DataColumn column = new DataColumn("ctNgDenNg", typeof(string));
            column.DefaultValue = tgNg;
            table.Columns.Add(column);

            column = new DataColumn("ctNgDenNg2", typeof(string));
            column.DefaultValue = tgNg2;
            table.Columns.Add(column);

            column = new DataColumn("lblvattu", typeof(string));
            // Material header texts set by FrmLoc's OK handler, upper-cased for the report.
            column.DefaultValue = FrmLoc.vattu.ToUpper();
            table.Columns.Add(column);

            column = new DataColumn("lblvattu2", typeof(string));
            column.DefaultValue = FrmLoc.vattu2.ToUpper();
            table.Columns.Add(column);

            // Tạo 1 dòng
            DataRow row = table.NewRow();
            table.Rows.Add(row);
            return table;
        }
    }
}
