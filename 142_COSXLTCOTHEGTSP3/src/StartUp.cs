/*
 * Runs the report. Run loads the command row for Menu_Id, reads options and shows FrmLoc modally.
 * FrmLoc's OK calls QueryData, which on first load runs CallGridVouchers: it executes the stored
 * procedure named in the command row, puts the first result into tbDetail, copies the second
 * result's first cell into tbInfo.sl_nk, and shows a browse grid with sum footers. Ctrl+R re-runs
 * the stored command and rebuilds DataSource, and F7 previews a report over it. All state is
 * static and shared: cmd, sumFields and KindStyleReport are set by the first load and reused by
 * refresh and preview. Outside a process named ZalnoVel, closing the dialogs shuts the application
 * down.
 */
using System;
using System.Data.SqlClient;
using SysLib;
using JalroTra;
using Infragistics.Windows.DataPresenter;
using System.Windows.Media;
using System.Windows;
using System.Data;
using LorlaNor;
using SmErrorLib;
using System.Diagnostics;

namespace COSXLT.COTHE_GTSP3
{
    class StartUp : StartupBase
    {
        /// <summary>
        /// Kept so that CallGridVouchers can close the hidden filter form after the grid is
        /// dismissed.
        /// </summary>
        public static FrmLoc _frmSearch;
        /// <summary>
        /// Holds tbInfo and tbDetail; this whole set is passed to the report preview on F7.
        /// </summary>
        public static DataSet DataSource = new DataSet();
        public static LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        public static DataRow CommandInfo;
        /// <summary>
        /// Year, Month, Ma_px and Ma_sp are typed object because FrmLoc assigns editor values to
        /// them directly, and they become stored procedure parameters as they are.
        /// </summary>
        public static object Year = string.Empty;
        public static object Month = string.Empty;
        public static object Ma_px = string.Empty;
        public static object Ma_sp = string.Empty;
        public static string Kieu_xem = "1";
        public static string Condition = string.Empty;
        public static string M_ma_nt0;
        public static DateTime M_NGAY_KY1;
        /// <summary>
        /// Stays -1 until the first query, then 1 or 2; refresh and F7 read it back.
        /// </summary>
        private static int KindStyleReport = -1;
        static string[] sumFields;
        /// <summary>
        /// Kept after the first query so that Ctrl+R can re-execute it with the same bound
        /// parameter values.
        /// </summary>
        static SqlCommand cmd;
        public override void Run()
        {
          
            Namespace = this.GetType().Namespace;
            try
            {
                
                // A null row means no command is set up for this menu id, so the program reports
                // it and stops.
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
				if (CommandInfo == null)
				{
				    JalroTra.ExMessageBox.Show(3145, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
					// Kiểm tra Process hiện tại có là tên ZalnoVel hay không
				    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
				        System.Windows.Application.Current.Shutdown();
				    return;
				}
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");

                _frmSearch = new FrmLoc();
                // Language "V" takes the title from column "bar", any other language from "bar2".
                _frmSearch.Title = SysFunc.Cat_Dau(CommandInfo[(M_LAN.Equals("V") ? "bar" : "bar2")].ToString());
                // Blocks until the filter form closes, either by cancel or by CallGridVouchers
                // after the grid closes.
                _frmSearch.ShowDialog();


                
                // Kiểm tra Process hiện tại có là tên ZalnoVel hay không
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    System.Windows.Application.Current.Shutdown();
                return;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        public static void CallGridVouchers(bool KindReport)
        {
            try
                    {
                        // true maps to style 1 and false to style 2.
                        KindStyleReport = KindReport == true ? 1 : 2;                     
                        cmd = new SqlCommand();
                        cmd.CommandText = CommandInfo["store_proc"].ToString();
                        cmd.CommandType = CommandType.StoredProcedure;
                        // Parameter values come from the static fields FrmLoc has just set; later
                        // changes to those fields do not reach this command.
                        cmd.Parameters.Add("@nam", System.Data.SqlDbType.Decimal).Value = Year;
                        cmd.Parameters.Add("@thang", System.Data.SqlDbType.Decimal).Value = Month;
                        cmd.Parameters.Add("@ma_px", System.Data.SqlDbType.VarChar).Value = Ma_px;
                        cmd.Parameters.Add("@ma_sp", System.Data.SqlDbType.VarChar).Value = Ma_sp;                
                        cmd.Parameters.Add("@Kieu_xem", System.Data.SqlDbType.VarChar).Value = Kieu_xem;
                        DataSet tmpDaTaSource = SysObj.ExcuteReader(cmd);
                        // A copy is added because a DataTable can belong to only one DataSet, and
                        // the original stays in the returned set.
                        DataTable Details = tmpDaTaSource.Tables[0].Copy();
                        Details.TableName = "tbDetail";
                        DataSource.Tables.Add(Details);
                        // The first cell of the second result set becomes tbInfo.sl_nk; this
                        // relies on FrmLoc having added tbInfo with one row.
                        DataSource.Tables["tbInfo"].Rows[0]["sl_nk"] = tmpDaTaSource.Tables[1].Rows[0][0];
                        // GetTableShow is evaluated here, before the loop below, because it is
                        // what sets sumFields.
                        oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, Details.DefaultView, GetTableShow(KindStyleReport));
                        oBrowse.F7 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F7(oBrowse_F7);
                        oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                        oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                        oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo[(M_LAN.Equals("V") ? "bar" : "bar2")].ToString());
                        oBrowse.SetRowColorByTag("bold", "1", Colors.Black, true);
                        foreach (var s in sumFields)
                        {
                            // Adds one footer per sum field, each with a total formatted by
                            // TinhTong.
                            oBrowse.AddValueSummary(new[] { s }, new[] { TinhTong(s, Details) });
                        }
                        oBrowse.frmBrw.LanguageID = typeof(StartUp).Namespace + "_brw";
                        // This blocks until the grid is closed. After that the process ends unless
                        // it runs inside ZalnoVel, and the hidden filter form is closed.
                        oBrowse.ShowDialog();
                        // Kiểm tra Process hiện tại có là tên ZalnoVel hay không
                        if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                            System.Windows.Application.Current.Shutdown();
                        // Reached only after the grid dialog returns.
                        _frmSearch.Close();
			
                        return;
                    }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        public static void QueryData(bool isFirstLoad, bool KindReport)
        {
            try
            {
                // Only the first load creates the grid; later calls refresh the existing grid with
                // the stored cmd.
                if (isFirstLoad)
                {
                    CallGridVouchers(KindReport);
                }
                else
                {
                    // tbInfo is copied so it can move into the new DataSet. Its values carry over,
                    // except sl_nk, which is taken again from the second result set.
                    DataTable tbInfo = DataSource.Tables["tbInfo"].Copy();
                    DataSet tmpDaTaSource = SysObj.ExcuteReader(cmd);
                    tbInfo.Rows[0]["sl_nk"] = tmpDaTaSource.Tables[1].Rows[0][0];
                    DataTable Details = tmpDaTaSource.Tables[0].Copy();

                    Details.TableName = "tbDetail";
                    // A fresh DataSet is needed because the old one already holds tables named
                    // tbInfo and tbDetail.
                    DataSource = new DataSet();
                    DataSource.Tables.Add(tbInfo);
                    DataSource.Tables.Add(Details);

                    oBrowse.frmBrw.oBrowse.DataSource = Details.DefaultView;
                    // Old summaries are cleared first so that re-adding them does not leave
                    // duplicate footers.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                    foreach (var s in sumFields)
                    {
                        oBrowse.AddValueSummary(new[] { s }, new[] { TinhTong(s, Details) });
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Converts the stored style back to the flag: 1 gives true, and 2 or -1 gives false.
            QueryData(false, (KindStyleReport == 1 ? true : false));
        }

        private static void oBrowse_Esc(object sender, EventArgs e)
        {
            (sender as LorlaNor.SM.FormBrowse.FormBrowse).frmBrw.Close();
        }

        private static void oBrowse_F7(object sender, EventArgs e)
        {
            // The report file comes from the rep_file column, and the style chooses the report
            // layout.
            SmReport.ReportManager objReport = new SmReport.ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            objReport.Preview(DataSource);
        }
        /// <summary>
        /// Thiết lập tên cột hiển thị và danh sách các trường hiển thị tổng
        /// </summary>
        /// <param name="KindReport">Kind of report </param>
        /// <returns>Trả về phần đầu (trước dấu '|') của chuỗi khai báo cột hiển thị</returns>
        public static string GetTableShow(int KindReport)
        {
            // The M_LAN option "V" reads the Vbrowse1/Vbrowse2 columns and any other value reads
            // Ebrowse1/Ebrowse2. Style 1 sets 7 sum fields and style 2 sets 13, adding the _nt
            // columns. Only the text before the first '|' is returned: "a,b|c" gives "a,b". Any
            // other style returns "" and leaves sumFields as it was.
            string tableShow = string.Empty;
            string helpStrM_LAN = SysObj.GetOption("M_LAN").ToString().ToUpper();
            switch (helpStrM_LAN)
            {
                case "V":
                            switch (KindReport)
                            {
                                case 1:
                                    sumFields = new[] {
                                                "tien_dk",
                                                "tien_ps",
                                                "gt_ddck",
                                                "gia_sx",
                                                "gia",
                                                "sl_nk",
                                                "dorsarel_cp"};
                                    tableShow = CommandInfo["Vbrowse1"].ToString().Split('|')[0];
                                    break;
                                case 2:
                                    sumFields = new[] {
                                                "tien_dk_nt",
                                                "tien_ps_nt",
                                                "gt_ddck_nt",
                                                "tien_dk",
                                                "tien_ps",
                                                "gt_ddck",
                                                "gia_sx",
                                                "gia_sx_nt",
                                                "gia",
                                                "gia_nt",
                                                "sl_nk",
                                                "dorsarel_cp",
                                                "dorsarel_cp_nt"};
                                    tableShow = CommandInfo["Vbrowse2"].ToString().Split('|')[0];
                                    break;
                            }
                            break;
                default:
                            switch (KindReport)
                            {
                                case 1:
                                    sumFields = new[] {
                                                "tien_dk",
                                                "tien_ps",
                                                "gt_ddck",
                                                "gia_sx",
                                                "gia",
                                                "sl_nk",
                                                "dorsarel_cp"};
                                    tableShow = CommandInfo["Ebrowse1"].ToString().Split('|')[0];
                                    break;
                                case 2:
                                    sumFields = new[] {
                                                "tien_dk_nt",
                                                "tien_ps_nt",
                                                "gt_ddck_nt",
                                                "tien_dk",
                                                "tien_ps",
                                                "gt_ddck",
                                                "gia_sx",
                                                "gia_sx_nt",
                                                "gia",
                                                "gia_nt",
                                                "sl_nk",
                                                "dorsarel_cp",
                                                "dorsarel_cp_nt"};
                                    tableShow = CommandInfo["Ebrowse2"].ToString().Split('|')[0];
                                    break;
                            }
                            break;

            }
            return tableShow;
        }
        public static string TinhTong(string colName, DataTable table)
        {
            if (table == null) return "";

            // Each group of columns takes its number format from its own option; a column not
            // listed keeps "", which decimal.ToString treats as the general format.
            string strFormat = "";

            switch (colName)
            {
                case "tien_dk":
                case "tien_ps":
                case "gt_ddck":
                case "dorsarel_cp":
                    strFormat = SysObj.GetOption("M_IP_TIEN").ToString();
                    break;
                case "gia_sx":
                case "gia":
                    strFormat = SysObj.GetOption("M_IP_GIA").ToString();
                    break;
                case "tien_dk_nt":
                case "tien_ps_nt":
                case "gt_ddck_nt":
                case "dorsarel_cp_nt":
                    strFormat = SysObj.GetOption("M_IP_TIEN_NT").ToString();
                    break;
                case "gia_sx_nt":
                case "gia_nt":
                    strFormat = SysObj.GetOption("M_IP_GIA_NT").ToString();
                    break;
                case "sl_nk":
                    strFormat = SysObj.GetOption("M_IP_SL").ToString();
                    break;
            }
            decimal value = 0;
            // sl_nk sums only rows whose stt is set, and every other column sums only rows whose
            // stt is null; for rows {stt 1, sl_nk 5}, {stt 2, sl_nk 3} and {stt null, tien_dk
            // 100}, the totals are 8 and 100.
            if (colName == "sl_nk")
            {
                var obj = table.Compute("SUM(" + colName + ")", "stt IS NOT NULL");
                // Compute returns DBNull when no row matches, so the total stays 0.
                if (!(obj is DBNull) && obj != null)
                    value = (decimal)obj;
            }
            else
            {
                var obj = table.Compute("SUM(" + colName + ")", "stt IS NULL");
                if (!(obj is DBNull) && obj != null)
                    value = (decimal)obj;
            }
            return (value).ToString(strFormat);
        }
    }
}
