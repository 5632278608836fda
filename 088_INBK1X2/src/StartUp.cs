/*
 * Runs the report: Run reads options and the menu's command record, prepares the one-row date
 * table and opens FormLoc modally. FormLoc then calls CallGridVouchers with isFirstLoad true,
 * which executes the command record's stored procedure and opens a master/detail browse window. It
 * also builds DataSourceReport, a data set of tbPh, tbCt and TbInfo linked on stt_rec, for
 * printing. While the browse is open, F7 previews the report from DataSourceReport, and Ctrl+R
 * calls CallGridVouchers with isFirstLoad false, which re-executes the stored SqlCommand and
 * rebuilds the grid views and report tables in place. The static fields carry this state between
 * the first load and the later key handlers.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using LorlaNor;
using SmReport;
using System.Data;
using System.Windows.Controls;
using System.Data.SqlClient;
using SmErrorLib;

namespace INBK1X2
{
    class StartUp : JalroTra.StartupBase
    {
        /// <summary>
        /// Report data set: the first load replaces it, and a refresh swaps its tables in place; F7
        /// previews it.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        /// <summary>
        /// Single-row table of StartDate and EndDate text, filled by FormLoc and copied into each
        /// report data set as TbInfo.
        /// </summary>
        public static DataTable dtInfo;
        static LorlaNor.SM.FormBrowse2.FormBrowse2 oBrowse;
        /// <summary>
        /// Command record for Menu_Id; it supplies the title, the stored procedure name, the browse
        /// layouts and the report file.
        /// </summary>
        static DataRow CommandInfo;
        /// <summary>
        /// Built on the first load and executed again as it stands on every Ctrl+R refresh.
        /// </summary>
        static SqlCommand cmd;
        public static string sqlTableView = "v_INBK1X2";
        public static string SqlTableKey = "stt_rec";
        public static string SqlTableObjectName = "ten_kh";
        public static string pListVoucher = "HDA";
        public static string TableName = "ct70";
        /// <summary>
        /// Read from system variable M_NGAY_KY1 and cast directly to DateTime.
        /// </summary>
        public static DateTime M_ngay_ct0;
        public static string M_ma_nt0;
        static FormLoc _frmLoc;

        /// <summary>
        /// Any exception raised while the filter form is prepared or shown is displayed in a
        /// message box. When no command record is found, no form opens and Run simply returns.
        /// </summary>
        public override void Run()
        {
            Namespace = "INBK1X2";
            try
            {
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                dtInfo = new DataTable();
                dtInfo.TableName = "TbInfo";
                dtInfo.Columns.Add("StartDate");
                dtInfo.Columns.Add("EndDate");
                // Both columns start with today's date, so dtInfo always has the row that FormLoc
                // overwrites.
                dtInfo.Rows.Add(DateTime.Now.Date, DateTime.Now.Date);

                if (CommandInfo != null)
                {                   
                    M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");

                    _frmLoc = new FormLoc();
                    _frmLoc.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                    // Blocks until the filter form is closed; a confirmed filter continues inside
                    // FormLoc.btnNhan_Click, which hides the form and calls CallGridVouchers.
                    _frmLoc.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Ctrl+R in the browse rebuilds the filter from the hidden FormLoc and refreshes the
        /// existing browse rather than opening a new one.
        /// </summary>
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            string filter = _frmLoc.GetFilter();
            CallGridVouchers(false, _frmLoc.TxtStartDateTime.Value, _frmLoc.TxtEndDateTime.Value, _frmLoc.txtMaVT.Text.Trim(), filter, Convert.ToInt32(_frmLoc.cbKieuLoc.Value.ToString()), int.Parse(_frmLoc.cbMauBaoCao2.Value.ToString()));
        }
        /// <summary>
        /// KindReport 0 selects the first browse layout, and any other value selects the second.
        /// Exceptions in either path are passed to ErrorLog.CatchMessage.
        /// </summary>
        public static void CallGridVouchers(bool isFirstLoad, object StartDate, object EndDate, string ma_vt, string filter, int KieuLoc, int KindReport)
        {
            try
            {
                if (isFirstLoad)
                {
                    string v_report1 = "";
                    string v_report1_p1 = "";
                    string v_report2 = "";
                    string v_report2_p1 = "";
                    // Only the first name in the '|'-separated store_proc list is executed.
                    string[] pStoreName = CommandInfo["store_proc"].ToString().Split('|');
                    
                    cmd = new SqlCommand();
                    // Parameters are passed by position; when a customer code is entered, a sixth
                    // argument of 1 is appended.
                    cmd.CommandText = "Exec " + pStoreName[0] + " @StartDate , @EndDate, @Ma_vt , @Condition,@LocVatTu" + (string.IsNullOrEmpty(_frmLoc.txtMaKhach.Text.Trim()) ? "" : ",1");
                    // Dates are sent as yyyyMMdd text, or as an empty string when the value's text
                    // is empty.
                    cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                    cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = (string.IsNullOrEmpty(EndDate.ToString()) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)EndDate));
                    cmd.Parameters.Add("@Ma_vt", SqlDbType.NVarChar).Value = ma_vt;
                    cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = filter;
                    cmd.Parameters.Add("@LocVatTu", SqlDbType.Int).Value = KieuLoc;
                    // The procedure must return the master rows as table 0 and the detail rows as
                    // table 1.
                    DataSet dsBrowse = SysObj.ExcuteReader(cmd);
                    DataTable dtBrowseCT = dsBrowse.Tables[1].Copy();
                    DataTable dtBrowseM = dsBrowse.Tables[0].Copy();
                    dtBrowseM.TableName = "tbMain";

                    DataTable dtPh = dtBrowseM.Copy();
                    DataTable dtCt = dtBrowseCT.Copy();

                    dtPh.TableName = "tbPh";
                    // Expression columns join code and name, for example "KH01 - name", with both
                    // variants available for either language.
                    dtPh.Columns.Add("KHInfo", typeof(String), "TRIM(ma_kh)+' - '+ TRIM(ten_kh)");
                    dtPh.Columns.Add("KHInfo2", typeof(String), "TRIM(ma_kh)+' - '+ TRIM(ten_kh2)");

                    dtCt.TableName = "tbCt";
                    dtCt.Columns.Add("VTInfo", typeof(String), "TRIM(ma_vt)+' - '+ TRIM(ten_vt)");
                    dtCt.Columns.Add("VTInfo2", typeof(String), "TRIM(ma_vt)+' - '+ TRIM(ten_vt2)");

                    DataSourceReport = new DataSet();
                    DataSourceReport.Tables.Add(dtPh);
                    DataSourceReport.Tables.Add(dtCt);
                    // A copy of dtInfo is added, so later changes to dtInfo do not affect this
                    // data set.
                    DataSourceReport.Tables.Add(dtInfo.Copy());

                    //Set relation
                    DataColumn parentColumn = dtPh.Columns["stt_rec"];
                    DataColumn childColumn = dtCt.Columns["stt_rec"];
                    string relationName = "Stt_rec_Relation";

                    // createConstraints is false, so stt_rec need not be unique in tbPh, and
                    // detail rows without a master row are still allowed.
                    DataRelation relation = new DataRelation(relationName, parentColumn, childColumn, false);
                    DataSourceReport.Relations.Add(relation);

                    //Set browse header
                    string[] str = CommandInfo[M_LAN.Equals("V") ? "VBrowse1" : "EBrowse1"].ToString().Trim().Split('|');
                    string[] str2 = CommandInfo[M_LAN.Equals("V") ? "VBrowse2" : "EBrowse2"].ToString().Trim().Split('|');

                    // With no master rows, the detail table is emptied as well.
                    if (dtBrowseM.Rows.Count == 0)
                    {
                        dtBrowseCT.Clear();
                    }

                    v_report1 = str[0];
                    v_report1_p1 = str[1];
                    v_report2 = str2[0];
                    v_report2_p1 = str2[1];
                    if (KindReport == 0)
                    {
                        oBrowse = new LorlaNor.SM.FormBrowse2.FormBrowse2(SysObj, dtBrowseM.DefaultView, dtBrowseCT.DefaultView, v_report1, v_report1_p1, "stt_rec");
                    }
                    else
                    {
                        oBrowse = new LorlaNor.SM.FormBrowse2.FormBrowse2(SysObj, dtBrowseM.DefaultView, dtBrowseCT.DefaultView, v_report2, v_report2_p1, "stt_rec");
                    }
                    // The F7 and Ctrl+R handlers are attached only here, once per browse window.
                    oBrowse.F7 += new LorlaNor.SM.FormBrowse2.FormBrowse2.GridKeyUp_F7(oBrowse_F7);
                    oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse2.FormBrowse2.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                    oBrowse.frmBrw.LanguageID = "INBK1X2_1";
                    // Blocks while the browse is open; closing it ends the application.
                    oBrowse.ShowDialog();
                    Application.Current.Shutdown();
                }
                else
                {                                        
                    // The relation is removed before the tables, because a DataSet refuses to
                    // remove a table that still takes part in a relation.
                    if (DataSourceReport.Relations.Contains("Stt_rec_Relation"))
                        DataSourceReport.Relations.Remove("Stt_rec_Relation");
                    if (DataSourceReport.Tables.Contains("tbPh"))
                        DataSourceReport.Tables.Remove("tbPh");
                    if (DataSourceReport.Tables.Contains("tbCt"))
                        DataSourceReport.Tables.Remove("tbCt");
                    if (DataSourceReport.Tables.Contains("TbInfo"))
                        DataSourceReport.Tables.Remove("TbInfo");                    
                    // Re-executes the command built on the first load, then points the browse
                    // views and grids at the new tables.
                    DataSet dsBrowse = SysObj.ExcuteReader(cmd);
                    DataTable dtBrowseCT = dsBrowse.Tables[1].Copy();
                    dtBrowseCT.TableName = "tbDetail";
                    DataTable dtBrowseM = dsBrowse.Tables[0].Copy();
                    dtBrowseM.TableName = "tbMain";
                    oBrowse.ObrowseView = dtBrowseM.DefaultView;
                    oBrowse.ObrowseViewCt = dtBrowseCT.DefaultView;
                    oBrowse.frmBrw.oBrowse.DataSource = oBrowse.ObrowseView;
                    oBrowse.frmBrw.oBrowseCt.DataSource = oBrowse.ObrowseViewCt;

                    DataTable dtPh = dtBrowseM.Copy();
                    DataTable dtCt = dtBrowseCT.Copy();

                    dtPh.TableName = "tbPh";
                    dtPh.Columns.Add("KHInfo", typeof(String), "TRIM(ma_kh)+' - '+ TRIM(ten_kh)");
                    dtPh.Columns.Add("KHInfo2", typeof(String), "TRIM(ma_kh)+' - '+ TRIM(ten_kh2)");

                    dtCt.TableName = "tbCt";
                    dtCt.Columns.Add("VTInfo", typeof(String), "TRIM(ma_vt)+' - '+ TRIM(ten_vt)");
                    dtCt.Columns.Add("VTInfo2", typeof(String), "TRIM(ma_vt)+' - '+ TRIM(ten_vt2)");

                    DataSourceReport.Tables.Add(dtPh);
                    DataSourceReport.Tables.Add(dtCt);
                    DataSourceReport.Tables.Add(dtInfo.Copy());
                    //Set relation
                    DataColumn parentColumn = dtPh.Columns["stt_rec"];
                    DataColumn childColumn = dtCt.Columns["stt_rec"];
                    string relationName = "Stt_rec_Relation";

                    DataRelation relation = new DataRelation(relationName, parentColumn, childColumn, false);
                    DataSourceReport.Relations.Add(relation);
                    // Cap nhat lai gia tri cho summary
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// The report file comes from the command record. tbPh is passed to
        /// SysFunc.DSCopyWithFilter together with the browse grid before the preview, and to
        /// SysFunc.ResetFilter after it.
        /// </summary>
        private static void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager _reportMan = new ReportManager(SysObj, CommandInfo["rep_file"].ToString());
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "tbPh");
            _reportMan.Preview(DataSourceReport);
            SysFunc.ResetFilter(ref DataSourceReport, "tbPh");
        }
        /// <summary>
        /// Builds a ';'-separated field list. For example, with M_LAN "V" and KindReport true it
        /// returns
        /// ngay_ct;Ma_ct0;so_ct;ma_kh;ten_kh;dien_giai;tk;tk_du;ps_no;ps_co;ma_vv;ma_phi;ten_tk;ten_tk_du;ma_ct;ma_dvcs.
        /// With false, it uses ps_no_nt and ps_co_nt instead.
        /// </summary>
        public static string GetTableShow(bool KindReport)
        {
            string tableForShow = string.Empty;
            // Upper-casing the option lets a lower-case "v" select the same fields as "V".
            string _M_LAN = SysObj.GetOption("M_LAN").ToString().ToUpper();
            tableForShow = "ngay_ct;Ma_ct0;so_ct;ma_kh;";
            if (_M_LAN.Equals("V"))
            {
                tableForShow += "ten_kh;dien_giai;tk;tk_du;";
            }
            else
            {
                tableForShow += "ten_kh2;dien_giai;tk;tk_du;";
            }
            if (KindReport)
            {
                tableForShow += "ps_no;ps_co;ma_vv;ma_phi;";
            }
            else
            {
                tableForShow += "ps_no_nt;ps_co_nt;ma_vv;ma_phi;";
            }
            if (_M_LAN.Equals("V"))
            {
                tableForShow += "ten_tk;ten_tk_du;ma_ct;ma_dvcs";
            }           
            else
            {
                tableForShow += "ten_tk2;ten_tk2_du;ma_ct;ma_dvcs";
            }
            return tableForShow;
        }
    }
}
