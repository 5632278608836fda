/*
 * Runs a report for the current menu command. Run reads system options and opens the FrmLoc filter
 * dialog, titled from the command's menu row. CallGridReport executes the command's stored
 * procedure, names the returned tables and shows the detail rows in a FormBrowse grid with a
 * totals row. F7 previews a print-formatted copy of the grid's rows, and Ctrl+R reruns the query.
 * The first call must pass isFirstLoad true, because only that path fills cmd's parameters and
 * creates oBrowse, and later refreshes reuse both through static fields.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using LorlaNor;
using JalroTra;
using SmErrorLib;
using SmReport;
using LorlaNor.SM.FormBrowse;
namespace COLSXBK2
{
    class StartUp : StartupBase
    {
        /// <summary>
        /// Holds the procedure's result sets, renamed tbtong (totals, only row 0 is read) and
        /// tbDetail, plus the appended tableInfo header table; it is replaced on every query.
        /// </summary>
        public static DataSet dsReport = new DataSet();
        /// <summary>
        /// Snapshot that F7 takes before it rewrites dsReport for printing, then copies back
        /// afterwards.
        /// </summary>
        public static DataSet dsPrint = new DataSet();
        public static DataSet dsReport_Ct = new DataSet();
        public static LorlaNor.SM.FormBrowse.FormBrowse oBrowse, oBrowse_ct;
        public static string tableList = "v_COLSXBK2";        
        public static FrmLoc _frmLoc;

        /// <summary>
        /// One command shared by all calls: parameters are added only on the first load, so a
        /// refresh re-executes the same text and parameter values regardless of the arguments
        /// passed.
        /// </summary>
        private static SqlCommand cmd = new SqlCommand();
        public static DataRow commandInfo; //information about current command (Module, SubModule, Command)

        //system variable
        public static DateTime M_NGAY_KY1;
        public static String M_MA_DVCS, M_IP_TIEN, M_IP_TIEN_NT;
        public static string M_ma_nt0;
        public static DateTime g_TuNg, g_DenNg;
        public static String g_filter, g_ma_vt_nhom_vt,g_strCondition;
        public static bool g_kindReport;
        /// <summary>
        /// Stays -1 until the first load, then 1 when kindReport is true and 2 otherwise; it
        /// selects the browse layout and which amount column is totalled.
        /// </summary>
        public static int kindStyleReport = -1;

        /// <summary>
        /// Any exception while reading options or opening the dialog goes to ErrorLog.CatchMessage;
        /// when no command row is found, nothing is shown.
        /// </summary>
        public override void Run()
        {
            StartupBase.Namespace = "COLSXBK2";
            try
            {
                M_ma_nt0 = StartupBase.SysObj.GetOption("M_MA_NT0").ToString();
                // The unit code is the first cell of the first row of DmdvcsInfo, so an empty
                // table throws here and lands in the catch.
                M_MA_DVCS = StartupBase.SysObj.DmdvcsInfo.Rows[0][0].ToString();
                M_IP_TIEN = StartupBase.SysObj.GetOption("M_IP_TIEN").ToString();
                M_IP_TIEN_NT = StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString();
                M_NGAY_KY1 = (DateTime)(StartupBase.SysObj.GetSysVar("M_NGAY_KY1"));
                commandInfo = SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id);
                if (commandInfo != null)
                {
                    _frmLoc = new FrmLoc();
                    // The title uses column bar when M_LAN is V and bar2 otherwise.
                    _frmLoc.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? commandInfo["bar"].ToString() : commandInfo["bar2"].ToString());
                    _frmLoc.ShowDialog();
                }
            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); }
        }
        /// <summary>
        /// Saves every argument in the g_ fields so the Ctrl+R handler can call back with the same
        /// values.
        /// </summary>
        public static void CallGridReport(bool isFirstLoad, String ma_vt_nhom_vt, object ctTuNg, object ctDenNg, String filter,String strCondition,bool kindReport)
        {
            g_TuNg = (DateTime)ctTuNg;
            g_DenNg = (DateTime)ctDenNg;
            g_filter = filter;
            g_ma_vt_nhom_vt = ma_vt_nhom_vt;
            g_strCondition = strCondition;
            g_kindReport = kindReport;
            if (isFirstLoad)
            {
                // The procedure name comes from the command row, and the five parameters are
                // passed by position in this order.
                cmd.CommandText = "Exec " + commandInfo["store_proc"] + " @ma_vt_nhom_vt, @ctTuNg, @ctDenNg, @filter, @condition";
                cmd.Parameters.Add("@ma_vt_nhom_vt", SqlDbType.VarChar, 52).Value = ma_vt_nhom_vt;
                // Dates are sent as eight-digit year, month, day strings.
                cmd.Parameters.Add("@ctTuNg", SqlDbType.VarChar).Value = string.IsNullOrEmpty(ctTuNg.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)ctTuNg);
                cmd.Parameters.Add("@ctDenNg", SqlDbType.VarChar).Value = string.IsNullOrEmpty(ctDenNg.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)ctDenNg);
                cmd.Parameters.Add("@filter", SqlDbType.VarChar, 4000).Value = filter;
                cmd.Parameters.Add("@condition", SqlDbType.VarChar, 4000).Value = strCondition;
                // The procedure must return at least two result sets, or the table renaming below
                // throws.
                dsReport = StartupBase.SysObj.ExcuteReader(cmd);
                dsReport.Tables[0].TableName = "tbtong";
                dsReport.Tables[1].TableName = "tbDetail";
                DataTable tbDetail = dsReport.Tables[1].Copy();
                tbDetail.TableName = "tbDetail";

                // The grid binds to this copy, so replacing blank ma_vt with ma_sp changes only
                // what is displayed, not dsReport's tbDetail that F7 prints.
                DataTable tbDetail_NgoaiTe = dsReport.Tables[1].Copy();
                tbDetail_NgoaiTe.TableName = "tbDetail_NgoaiTe";
                // Adds the one-row header table as the third table in dsReport.
                dsReport.Tables.Add(CreateTableInfo(ctTuNg, ctDenNg).Copy());
                kindStyleReport = kindReport ? 1 : 2; 
                if (kindStyleReport == 2)
                {
                    // In style 2 a row with an empty or whitespace-only ma_vt shows its ma_sp
                    // value instead.
                    for (int i = 0; i < tbDetail_NgoaiTe.Rows.Count; i++)
                    {
                        if (tbDetail_NgoaiTe.Rows[i]["ma_vt"].ToString().Trim() == "")
                        {
                            tbDetail_NgoaiTe.Rows[i]["ma_vt"] = tbDetail_NgoaiTe.Rows[i]["ma_sp"];
                        }
                    }
                }
                // Column layout comes from fieldShow for the current style.
                oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(StartupBase.SysObj, tbDetail_NgoaiTe.DefaultView, fieldShow(kindStyleReport, 1));
                oBrowse.F7 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);                
                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? commandInfo["bar"].ToString() : commandInfo["bar2"].ToString());
                // Passes ftag values 1 and 3 to the browse's row coloring.
                oBrowse.SetRowColorByTag("ftag", "1");
                oBrowse.SetRowColorByTag("ftag", "3");
            }
            else
            {
                // Refresh path: the grid gets the new copy as its data source, and existing
                // summary definitions are cleared before the totals below are added again.
                dsReport.Tables.Clear();
                dsReport = StartupBase.SysObj.ExcuteReader(cmd);
                dsReport.Tables[0].TableName = "tbtong";
                dsReport.Tables[1].TableName = "tbDetail";
                DataTable tbDetail = dsReport.Tables[1].Copy();

                DataTable tbDetail_NgoaiTe = dsReport.Tables[1].Copy();
                tbDetail_NgoaiTe.TableName = "tbDetail_NgoaiTe";
                if (kindStyleReport == 2)
                {
                    for (int i = 0; i < tbDetail_NgoaiTe.Rows.Count; i++)
                    {
                        if (tbDetail_NgoaiTe.Rows[i]["ma_vt"].ToString().Trim() == "")
                        {
                            tbDetail_NgoaiTe.Rows[i]["ma_vt"] = tbDetail_NgoaiTe.Rows[i]["ma_sp"];
                        }
                    }
                }
                dsReport.Tables.Add(CreateTableInfo(ctTuNg, ctDenNg).Copy());
                oBrowse.frmBrw.oBrowse.DataSource = tbDetail_NgoaiTe.DefaultView;
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();
            }            
            // Totals go in the ma_vt, amount and quantity columns; values come from tbtong row 0,
            // with amounts formatted by M_IP_TIEN and quantities by M_IP_TIEN_NT.
            if (kindStyleReport == 1)
            {
                oBrowse.AddValueSummary(new string[] { "ma_vt", "tien", "so_luong" },
                                    new string[] { (M_LAN.Equals("V") ? "Tổng cộng: " : "Total:" )
                                        , DecimalTryParse(dsReport.Tables[0].Rows[0]["t_tien"]).ToString(M_IP_TIEN)
                                       , DecimalTryParse(dsReport.Tables[0].Rows[0]["t_so_luong"]).ToString(M_IP_TIEN_NT) 
                                        });  
            }
            // Style 2 totals tien_nt instead of tien, formatted with M_IP_TIEN_NT.
            if (kindStyleReport == 2)
            {
                oBrowse.AddValueSummary(new string[] { "ma_vt", "tien_nt", "so_luong" },
                                    new string[] { (M_LAN.Equals("V") ? "Tổng cộng: " : "Total:" ), 
                                      DecimalTryParse(dsReport.Tables[0].Rows[0]["t_tien_nt"]).ToString(M_IP_TIEN_NT)
                                      , DecimalTryParse(dsReport.Tables[0].Rows[0]["t_so_luong"]).ToString(M_IP_TIEN_NT) 
                                        });
            }

            // _frmLoc is closed only after oBrowse.ShowDialog returns.
            if (isFirstLoad)
            {
                oBrowse.frmBrw.LanguageID = "COLSXBK2_1";
                oBrowse.ShowDialog();
                _frmLoc.Close();
            }                 
        }
        /// <summary>
        /// Returns 0 for null or text that does not parse; a DBNull value gives an empty string and
        /// therefore 0.
        /// </summary>
        private static decimal DecimalTryParse(object value)
        {
            decimal result = 0;
            if (value != null) decimal.TryParse(value.ToString(), out result);
            return result;
        }
        /// <summary>
        /// Does nothing when tbDetail has no rows.
        /// </summary>
        public static void oBrowse_F7(object sender, EventArgs e)
        {
            if (dsReport.Tables[1].Rows.Count == 0) return;
            dsPrint = dsReport.Copy();
            ReportManager report = new ReportManager(StartupBase.SysObj, commandInfo["rep_file"].ToString(),kindStyleReport);            
            // dsReport is passed by ref so tbDetail can be rebuilt from the grid's current
            // filtered view before formatting.
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsReport, "tbDetail");
            for (int i = 0; i < dsReport.Tables["tbDetail"].Rows.Count; i++)
            {
                // Rows with a document date are indented three spaces. Because this runs before
                // the blank check below, a dated row with empty ma_vt becomes three spaces, still
                // trims to empty, and then gets its ma_sp unindented.
                if (dsReport.Tables["tbDetail"].Rows[i]["ngay_ct"].ToString().Trim() != "")
                {
                    dsReport.Tables["tbDetail"].Rows[i]["ten_vt"] = "   " + dsReport.Tables["tbDetail"].Rows[i]["ten_vt"];
                    dsReport.Tables["tbDetail"].Rows[i]["ten_vt2"] = "   " + dsReport.Tables["tbDetail"].Rows[i]["ten_vt2"];
                    dsReport.Tables["tbDetail"].Rows[i]["ma_vt"] = "   " + dsReport.Tables["tbDetail"].Rows[i]["ma_vt"];
                }
                // A row whose ten_vt trims and upper-cases to CỘNG: gets fixed labels in both
                // languages and its ma_vt indented five spaces.
                if (dsReport.Tables["tbDetail"].Rows[i]["ten_vt"].ToString().Trim().ToUpper() == "CỘNG:")
                {
                    dsReport.Tables["tbDetail"].Rows[i]["ten_vt"] = "Cộng:";
                    dsReport.Tables["tbDetail"].Rows[i]["ten_vt2"] = "Total:";
                    dsReport.Tables["tbDetail"].Rows[i]["ma_vt"] = "     " + dsReport.Tables["tbDetail"].Rows[i]["ma_vt"];
                }
                if (dsReport.Tables["tbDetail"].Rows[i]["ma_vt"].ToString().Trim() == "")
                {
                    dsReport.Tables["tbDetail"].Rows[i]["ma_vt"] = dsReport.Tables["tbDetail"].Rows[i]["ma_sp"];
                }
            }
            report.Preview(dsReport);
            // After the preview, the filter is reset and dsReport is restored from the snapshot,
            // so the next preview or refresh starts from the unmodified query result.
            SysFunc.ResetFilter(ref dsReport, "tbDetail");         
            dsReport = dsPrint.Copy();
        }
        /// <summary>
        /// Reruns the query with the saved values as a refresh, which reuses cmd and the existing
        /// grid.
        /// </summary>
        public static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            CallGridReport(false, g_ma_vt_nhom_vt, g_TuNg, g_DenNg, g_filter, g_strCondition , g_kindReport);
        }
        /// <summary>
        /// Reads M_LAN again and upper-cases it; V selects the Vbrowse columns and any other value
        /// the Ebrowse ones. A kindReport other than 1 or 2, such as the initial -1, returns an
        /// empty string.
        /// </summary>
        public static String fieldShow(int kindReport, int isDetail)
        {
            String result = String.Empty;
            String lan =  StartupBase.SysObj.GetOption("M_LAN").ToString().ToUpper();
            switch (lan)                              
            {
                case "V":
                    switch (kindReport)
                    {
                        case 1: { result = commandInfo["Vbrowse1"].ToString(); } break;
                        case 2: { result = commandInfo["Vbrowse2"].ToString(); } break;
                    }
                    break;
                default:
                    switch (kindReport)
                    {
                        case 1: { result = commandInfo["Ebrowse1"].ToString(); } break;
                        case 2: { result = commandInfo["Ebrowse2"].ToString(); } break;
                    }
                    break;
            }
            return result;
        }
        public static DataTable CreateTableInfo(object ctTuNg, object ctDenNg)
        {
            // The header values are set as column defaults, so the single NewRow added below picks
            // them up without explicit assignment.
            DataTable tbInfo = new DataTable();
            tbInfo.TableName = "tableInfo";
            // Dates are shown as day-month-year, and each header text carries both dates, once in
            // Vietnamese and once in English.
            String str1 = "TỪ NGÀY: " + string.Format("{0:dd-MM-yyyy}", (DateTime)ctTuNg)
                          + " ĐẾN NGÀY: " + string.Format("{0:dd-MM-yyyy}", (DateTime)ctDenNg);
            String str2 = "FROM DATE: " + string.Format("{0:dd-MM-yyyy}", (DateTime)ctTuNg)
                         + " TO DATE: " + string.Format("{0:dd-MM-yyyy}", (DateTime)ctDenNg);
            DataColumn dtColumn = new DataColumn("ctNgDenNg", typeof(String));
            dtColumn.DefaultValue = str1;
            tbInfo.Columns.Add(dtColumn);
            dtColumn = new DataColumn("ctNgDenNg2", typeof(String));
            dtColumn.DefaultValue = str2;
            tbInfo.Columns.Add(dtColumn);
            dtColumn = new DataColumn("lblvattu", typeof(String));
            // The lblvattu caption is FrmLoc.vattu in upper case.
            dtColumn.DefaultValue = FrmLoc.vattu.ToUpper();
            tbInfo.Columns.Add(dtColumn);
            DataRow newrow = tbInfo.NewRow();
            tbInfo.Rows.Add(newrow);
            return tbInfo;
        }
    }
}
