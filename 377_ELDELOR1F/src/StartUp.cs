/*
 * Opens a filter dialog for one menu command, then runs that command's stored procedure and shows
 * its header and detail result sets in a two-grid browser, with a print preview of the same data.
 * Run reads system options, builds a one-row info table and loads CommandInfo for Menu_Id before
 * showing FormLoc. CallGridVouchers runs the first query: it creates the static cmd and oBrowse,
 * builds DataSourceReport and opens the browser. QueryData with isFirstLoad false reuses that same
 * cmd and oBrowse and rebuilds their grids in place, so it must follow a first load. The static
 * fields are shared by the key handlers: Ctrl+R reloads, Ctrl+L reopens the filter, F7 previews
 * and Esc closes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using LorlaNor;
using JalroTra;
using System.Windows.Controls;
using LorlaNor.SM.FormBrowse2;
using SysLib;
using SmReport;
using SmErrorLib;
using Infragistics.Windows.Editors;
using System.Diagnostics;


namespace ELDELOR1F
{
    internal class StartUp : JalroTra.StartupBase
    {
        #region Arguments
        /// <summary>
        /// Rebuilt on every query. It holds copies of the header table (tbPh) and detail table
        /// (tbCt), a copy of dtInfo and a relation between them on stt_rec, and F7 previews it.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        /// <summary>
        /// One row: today's date as both StartDate and EndDate, plus the M_IP_TIEN and M_IP_TIEN_NT
        /// option values. Each report dataset gets its own copy.
        /// </summary>
        public static DataTable dtInfo;
        public static string M_ma_nt0;
        public static DateTime M_NGAY_KY1;
        private static FormBrowse2 oBrowse;
        private static DataRow CommandInfo;
        public static string SqlTableKey = "stt_rec";
        public static string SqlTableObjectName = "ten_kh";
        public static string pListVoucher = "PNF";
        /// <summary>
        /// Created once, by CallGridVouchers. Later reloads only overwrite its four parameter
        /// values.
        /// </summary>
        private static System.Data.SqlClient.SqlCommand cmd;
        private static FormLoc _frmLoc;
        public static string TableName = "ct70";
        public static string strLan = string.Empty;
        /// <summary>
        /// Discount column names. HideCk matches a field-list entry against each name followed by a
        /// colon.
        /// </summary>
        public static string[] ckFields = "t_ck;t_tien_sau_ck;tl_ck;ck;tien_sau_ck;tk_ck;t_ck_nt;t_tien_sau_ck_nt;ck_nt;tien_sau_ck_nt".Split(';');
        static string store = string.Empty;
        #endregion Arguments

        public override void Run()
        {
            JalroTra.StartupBase.Namespace = "ELDELOR1F";
           
            try
            {
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                strLan = SysObj.GetOption("M_LAN").ToString().ToUpper();
                // This is an unboxing cast, so it throws unless the variable holds a DateTime. The
                // catch below turns that into a message box.
                M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
               
                CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);
                dtInfo = new DataTable();
                dtInfo.TableName = "TbInfo";
                dtInfo.Columns.Add("StartDate", typeof(DateTime));
                dtInfo.Columns.Add("EndDate", typeof(DateTime));
                dtInfo.Columns.Add("M_IP_TIEN", typeof(string));
                dtInfo.Columns.Add("M_IP_TIEN_NT", typeof(string));
                dtInfo.Rows.Add(DateTime.Now.Date, DateTime.Now.Date, SysObj.GetOption("M_IP_TIEN").ToString(),
                    SysObj.GetOption("M_IP_TIEN_NT").ToString());

                // With no command row for Menu_Id, no dialog opens and the process goes straight
                // to Exit.
                if (CommandInfo != null)
                {
                    _frmLoc = new FormLoc();
                    _frmLoc.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                    _frmLoc.ShowDialog();
                }
                
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);

            }
            // Ends the process once the filter dialog closes, so the Shutdown call after Run in
            // App is never reached.
            Environment.Exit(0);
        }


        public static void CallGridVouchers(object StartDate, object EndDate, string filter, int KindReport)
        {
            try
            {
                string defaultViewFieldList = "";
                string summaryFieldList = "";
                string defaultViewFieldList2 = "";
                string summaryFieldList2 = "";

                // store_proc is split on '|' and only the first segment is used. It is the
                // procedure name, which is executed with four positional parameters.
                var auth = CommandInfo["store_proc"].ToString();
                string[] str = auth.Split('|');
                
                cmd = new System.Data.SqlClient.SqlCommand();
                store = str[0];
                cmd.CommandText = "Exec " + str[0] + " @StartDate , @EndDate , @Condition, @pListVoucher";
             
                // An empty value is sent as "". Anything else is cast to DateTime and sent as an
                // eight-digit year-month-day string.
                cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = filter;
                cmd.Parameters.Add("@pListVoucher", SqlDbType.NVarChar).Value = pListVoucher;
                DataSet ds = JalroTra.Sql.ExcuteReader(cmd);
                // The procedure must return at least two tables: the header in Tables[0] and the
                // detail lines in Tables[1]. The originals feed the grids and copies feed the
                // report.
                var dt_Bds = ds.Tables[1];
                var temp = ds.Tables[0];
                ds.Tables.Remove(dt_Bds);
                ds.Tables.Remove(temp);
                temp.TableName = "tbMain";

                var dtParents = temp.Copy();
                var dtChild = dt_Bds.Copy();

                dtParents.TableName = "tbPh";
                // Computed column. For example, ma_kh "KH01 " and ten_kh "Alpha" give "KH01 -
                // Alpha".
                dtParents.Columns.Add("KHInfo", typeof(string), "TRIM(ma_kh)+' - '+ TRIM(ten_kh)");

                dtChild.TableName = "tbCt";
                dtChild.Columns.Add("VTInfo", typeof(string), "TRIM(ma_vt)+' - '+ TRIM(ten_vt)");

                DataSourceReport = new DataSet();
                DataSourceReport.Tables.Add(dtParents);
                DataSourceReport.Tables.Add(dtChild);
                DataSourceReport.Tables.Add(dtInfo.Copy());

                var parentCol = dtParents.Columns["stt_rec"];
                var childCol = dtChild.Columns["stt_rec"];

                var relationName = "Stt_rec_Relation";

                // Passing false creates no constraints, so a detail row whose stt_rec has no
                // matching header does not make the load fail.
                var dataRelation = new DataRelation(relationName, parentCol, childCol, false);

                DataSourceReport.Relations.Add(dataRelation);

                string[] f;
                string[] f2;
                if (strLan.Equals("V"))
                {
                    // Each setting has the form "headerFields|detailFields". A value without '|'
                    // makes f[1] throw, which is caught below.
                    f = CommandInfo["VBrowse1"].ToString().Trim().Split('|');
                    f2 = CommandInfo["VBrowse2"].ToString().Trim().Split('|');
                }
                else
                {
                    f = CommandInfo["EBrowse1"].ToString().Trim().Split('|');
                    f2 = CommandInfo["EBrowse2"].ToString().Trim().Split('|');
                }

                defaultViewFieldList = f[0];
                summaryFieldList = f[1];
                defaultViewFieldList2 = f2[0];
                summaryFieldList2 = f2[1];

                // KindReport 0 uses the Browse1 field lists. Any other value uses Browse2.
                if (KindReport == 0)
                {
                    // Discount columns are marked when no header row has a nonzero t_ck, and also
                    // when there are no rows. ToDec counts null and DBNull as zero.
                    if (temp.Rows.Count == 0 || !temp.Rows.Cast<DataRow>().Any(x => ToDec(x["t_ck"]) != 0))
                    {
                        defaultViewFieldList = HideCk(defaultViewFieldList);
                        summaryFieldList = HideCk(summaryFieldList);
                    }


                    oBrowse = new FormBrowse2(SysObj, temp.DefaultView, dt_Bds.DefaultView, defaultViewFieldList, summaryFieldList, "stt_rec");
                }

                else
                {
                    if (temp.Rows.Count == 0 || !temp.Rows.Cast<DataRow>().Any(x => ToDec(x["t_ck"]) != 0))
                    {
                        defaultViewFieldList2 = HideCk(defaultViewFieldList2);
                        summaryFieldList2 = HideCk(summaryFieldList2);
                    }

                    oBrowse = new FormBrowse2(SysObj, temp.DefaultView, dt_Bds.DefaultView, defaultViewFieldList2, summaryFieldList2, "stt_rec");
                }


                // Ctrl+R and Ctrl+L share the GridKeyUp_CTRL_R delegate type.
                oBrowse.F7 += new FormBrowse2.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new FormBrowse2.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.CTRL_L += new FormBrowse2.GridKeyUp_CTRL_R(oBrowse_CTRL_L);

                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());

                oBrowse.Esc += new FormBrowse2.GridKeyUp_Esc(oBrowse_Esc);

                oBrowse.frmBrw.LanguageID = "ELDELOR1F_1";

                // Modal call. The code after it runs only once the browser is closed.
                oBrowse.ShowDialog();

                // A standalone run ends when the grid closes. Inside ZalnoVel the host process
                // keeps running.
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Appends ":IV" to each entry that starts with a discount name plus a colon. For example,
        /// "t_ck:100;ma_kh:80" becomes "t_ck:100:IV;ma_kh:80". A bare "t_ck" with no colon is left
        /// unchanged.
        /// </summary>
        private static string HideCk(string fields)
        {
            var fs = fields.Split(';');
            fields =
                string.Join(";",
                    fs.Select(x => ckFields.Any(a => x.StartsWith(a + ":")) ? x + ":IV" : x).ToArray());
            return fields;
        }

        /// <summary>
        /// Treats null and DBNull as 0. Any other value goes to Convert.ToDecimal, which throws on
        /// text that is not numeric.
        /// </summary>
        public static decimal ToDec(object value)
        {
            if (value == null || value == DBNull.Value)
                return 0;

            return Convert.ToDecimal(value);
        }
        public static void QueryData(bool isFirstLoad, object StartDate, object EndDate, string filter, int KindReport)
        {
            try
            {
                // The first load builds everything. Later loads need the cmd and oBrowse that the
                // first load created.
                if (isFirstLoad)
                {
                    CallGridVouchers(StartDate, EndDate, filter, KindReport);
                }
                else
                {
              
                    string[] f;
                    string[] f2;
                    if (strLan.Equals("V"))
                    {
                        f = CommandInfo["VBrowse1"].ToString().Trim().Split('|');
                        f2 = CommandInfo["VBrowse2"].ToString().Trim().Split('|');
                    }
                    else
                    {
                        f = CommandInfo["EBrowse1"].ToString().Trim().Split('|');
                        f2 = CommandInfo["EBrowse2"].ToString().Trim().Split('|');
                    }

                    var defaultViewFieldList = f[0];
                    var summaryFieldList = f[1];

                    var defaultViewFieldList2 = f2[0];
                    var summaryFieldList2 = f2[1];

                    cmd.Parameters["@StartDate"].Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                    cmd.Parameters["@EndDate"].Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                    cmd.Parameters["@Condition"].Value = filter;
                    cmd.Parameters["@pListVoucher"].Value = pListVoucher;

                    // Runs through SysObj.ExcuteReader, whereas the first load uses
                    // JalroTra.Sql.ExcuteReader. Both expect the header table at index 0 and the
                    // detail table at index 1.
                    DataSet ds = SysObj.ExcuteReader(cmd);
                    var dt_Bds = ds.Tables[1];
                    var temp = ds.Tables[0];
                    ds.Tables.Remove(dt_Bds);
                    ds.Tables.Remove(temp);
                    temp.TableName = "tbMain";

                    var dtParents = temp.Copy();
                    var dtChild = dt_Bds.Copy();

                    dtParents.TableName = "tbPh";
                    dtParents.Columns.Add("KHInfo", typeof(string), "TRIM(ma_kh)+' - '+ TRIM(ten_kh)");
                    dtChild.TableName = "tbCt";
                    dtChild.Columns.Add("VTInfo", typeof(string), "TRIM(ma_vt)+' - '+ TRIM(ten_vt)");

                    DataSourceReport = new DataSet();
                    DataSourceReport.Tables.Add(dtParents);
                    DataSourceReport.Tables.Add(dtChild);
                    DataSourceReport.Tables.Add(dtInfo.Copy());

                    var parentCol = dtParents.Columns["stt_rec"];
                    var childCol = dtChild.Columns["stt_rec"];

                    var relationName = "Stt_rec_Relation";


                    var dataRelation = new DataRelation(relationName, parentCol, childCol, false);

                    DataSourceReport.Relations.Add(dataRelation);
                    if (KindReport == 0)
                    {
                        if (temp.Rows.Count == 0 || !temp.Rows.Cast<DataRow>().Any(x => ToDec(x["t_ck"]) != 0))
                        {
                            defaultViewFieldList = HideCk(defaultViewFieldList);
                            summaryFieldList = HideCk(summaryFieldList);
                        }
                    }
                    else
                    {
                        if (temp.Rows.Count == 0 || !temp.Rows.Cast<DataRow>().Any(x => ToDec(x["t_ck"]) != 0))
                        {
                            defaultViewFieldList2 = HideCk(defaultViewFieldList2);
                            summaryFieldList2 = HideCk(summaryFieldList2);
                        }
                    }
                    // After any discount marking, the Browse2 lists are copied into the first pair
                    // so that the grid rebuild below uses a single pair.
                    if (KindReport != 0)
                    {
                        defaultViewFieldList = defaultViewFieldList2;
                        summaryFieldList = summaryFieldList2;
                    }

                    ////oBrowse
                  
                    oBrowse.frmBrw.oBrowse.FieldLayouts.Clear();
                    // The header grid layout is built from the view list against temp. The detail
                    // grid below is built from the summary list against dt_Bds.
                    FieldLayout fl = SysFunc.CreateFieldLayout(SysObj, oBrowse.frmBrw.oBrowse, defaultViewFieldList, temp);
                    oBrowse.frmBrw.oBrowse.FieldLayouts.Add(fl);

                    SysFunc.CreateSumFieldList(SysObj, oBrowse.frmBrw.oBrowse, defaultViewFieldList);
                    oBrowse.frmBrw.oBrowse.DataSource = temp.DefaultView;
                    ////oBrowseCt
                    oBrowse.frmBrw.oBrowseCt.FieldLayouts.Clear();
                    FieldLayout fl2 = SysFunc.CreateFieldLayout(SysObj, oBrowse.frmBrw.oBrowseCt, summaryFieldList, dt_Bds);
                    oBrowse.frmBrw.oBrowseCt.FieldLayouts.Add(fl2);

                    SysFunc.CreateSumFieldList(SysObj, oBrowse.frmBrw.oBrowseCt, summaryFieldList);
                    oBrowse.frmBrw.oBrowseCt.DataSource = dt_Bds.DefaultView;

                    // The header layout's summaries are cleared before UpdateSumaryFields is
                    // called.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();


                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Reloads with the dialog's current dates and filter. The report template value is
            // parsed as the KindReport int, and int.Parse throws on text that is not numeric.
            QueryData(false, _frmLoc.TxtStartDateTime.Value, _frmLoc.TxtEndDateTime.Value, _frmLoc.GetFilter(), int.Parse((_frmLoc.cbMauBaoCao2.Value.ToString())));
        }
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // Marks later loads as reloads and shows the existing dialog again instead of creating
            // a new one.
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = System.Windows.Visibility.Visible;
            _frmLoc.TxtStartDateTime.Focus();
            // Cancelling the close keeps the dialog object, and its values, alive for the next
            // Ctrl+R or Ctrl+L. Each Ctrl+L attaches one more handler.
            _frmLoc.Closing += (ss, ee) =>
            {
                ee.Cancel = true;
                _frmLoc.Visibility = System.Windows.Visibility.Hidden;
            };
        }

        static void oBrowse_Esc(object sender, EventArgs e)
        {
            oBrowse.frmBrw.Close();
            // Shuts the application down only when the process is not named ZalnoVel.
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
        }


        static void oBrowse_F7(object sender, EventArgs e)
        {
            // The report template name comes from the command's rep_file column.
            ReportManager reportManager = new ReportManager(SysObj, CommandInfo["rep_file"].ToString());


            // Copy DataSource With Filter
            LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "tbPh");

            // View Report
            reportManager.Preview(DataSourceReport);

            // Reset Filter
            LorlaNor.SysFunc.ResetFilter(ref DataSourceReport, "tbPh");
        }
    }

}
