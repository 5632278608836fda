/*
 * Runs a document-listing report: Run reads the command row and system options, then shows the
 * filter dialog modally and exits the process once the dialog returns. CallGridVouchers runs the
 * configured stored procedure and opens a two-grid browser of header and detail rows. It also
 * builds DataSourceReport, the data set for printing, and wires the browser's key handlers. Ctrl+R
 * calls QueryData, which re-runs the same shared cmd and rebuilds the existing browser's layouts
 * in place, so CallGridVouchers must have run first. Ctrl+L re-shows the hidden filter dialog, F7
 * previews the report and Esc closes the browser.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorlaNor;
using LorlaNor.SM.FormBrowse2;
using JalroTra;
using System.Data;
using System.Reflection;
using System.Windows;
using System.Data.SqlClient;
using SmErrorLib;
using SmReport;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Controls;
using Infragistics;
using Infragistics.Windows.Editors;

namespace SOHD11
{
    class StartUp : StartupBase
    {
        /// <summary>
        /// Rebuilt by every query with tables tbPh (headers), tbCt (details) and TbInfo, plus a
        /// stt_rec relation; F7 previews from it.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        /// <summary>
        /// Created in Run with two untyped columns; no rows are added here, and each report data
        /// set gets a fresh copy.
        /// </summary>
        public static DataTable dtInfo;
        private static FormBrowse2 oBrowse;
        private static DataRow CommandInfo;
        public static string SqlTableKey = "stt_rec", SqlTableObjectName = "ten_kh";
        public static DateTime M_ngay_ct0;
        public static string M_ma_nt0;
        /// <summary>
        /// cmd is replaced by CallGridVouchers; QueryData refreshes only overwrite its four
        /// parameter values, so those parameter names must already exist on it.
        /// </summary>
        private static SqlCommand cmd1 = new SqlCommand(),
                                 cmd = new SqlCommand();

        private static FormLoc _frmLoc;
        public static string TableName = "ct70", parameter = "";
        /// <summary>
        /// Discount-related column names; HideCk tags them when no header row carries a nonzero
        /// t_ck.
        /// </summary>
        public static String[] ckFields = "t_ck;tien_sau_ck;tl_ck;ck;t_ck_nt;tien_sau_ck_nt;ck_nt".Split(';');
        /// <summary>
        /// Environment.Exit runs after the modal filter dialog closes and also after a caught
        /// error, so the process always ends here.
        /// </summary>
        public override void Run()
        {
            StartupBase.Namespace = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
            try
            {
                CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);

                // The cast throws if the system variable is not a DateTime; the catch below shows
                // the message and the process still exits.
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                dtInfo = new DataTable();
                dtInfo.TableName = "TbInfo";
                dtInfo.Columns.Add("StartDate");
                dtInfo.Columns.Add("EndDate");
                M_LAN = SysObj.GetOption("M_LAN").ToString();

                if (CommandInfo != null)
                {
                    parameter = CommandInfo["parameter"].ToString();
                    _frmLoc = new FormLoc();
                    // The title comes from bar when M_LAN is exactly "V", otherwise from bar2; the
                    // text is passed through Cat_Dau first.
                    _frmLoc.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                    _frmLoc.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            Environment.Exit(0);
        }
        /// <summary>
        /// First load: executes the query, builds the report data set and creates the browser
        /// window, blocking until it closes.
        /// </summary>
        public static void CallGridVouchers(object StartDate, object EndDate, string filter, int KindReport, string kieuloc)
        {
            try
            {
                string Field1 = "", Field2 = "", Field12 = "", Field22 = "";
                // Only the first '|'-separated part of store_proc is used, as the procedure name.
                string[] store_proc = CommandInfo["store_proc"].ToString().Split('|');
                cmd = new SqlCommand();
                // The procedure name is concatenated into the text; the four values go as
                // positional parameters.
                cmd.CommandText = "Exec " + store_proc[0] + " @StartDate , @EndDate, @KieuLoc , @Condition";
                // An empty date string is sent as ""; otherwise the value must be a DateTime and
                // is formatted as yyyyMMdd (four-digit year, then two-digit month and day).
                cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                cmd.Parameters.Add("@KieuLoc", SqlDbType.NVarChar).Value = kieuloc;
                cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = filter;
                // The procedure must return at least two result tables: headers first, details
                // second. Fewer throws, and the error is shown by the catch.
                DataSet ds = SysObj.ExcuteReader(cmd);
                DataTable dt = ds.Tables[0];
                DataTable dt1 = ds.Tables[1];
                // Both tables are detached from the result set; the grids bind to these originals
                // while the report uses copies.
                ds.Tables.Remove(dt1); ds.Tables.Remove(dt);
                dt.TableName = "tbMain";
                dt1.TableName = "tbDetail";
                // Copies keep the computed columns and the report-side filtering of F7 away from
                // the tables the grids show.
                DataTable dt2 = dt.Copy();
                DataTable dt3 = dt1.Copy();
                dt2.TableName = "tbPh";
                // Example: ten_kh "ABC " and ma_kh "K01" give "ABC - K01".
                dt2.Columns.Add("KHInfo", typeof(string), "TRIM(ten_kh)+' - '+ TRIM(ma_kh)");
                dt2.Columns.Add("KHInfo2", typeof(string), "TRIM(ten_kh2)+' - '+ TRIM(ma_kh)");
                // dien_giai "Sale" with ma_vv "P1" gives "Sale (P1)"; an empty ma_vv adds nothing;
                // an empty dien_giai with ma_vv "P1" gives " (P1)".
                dt2.Columns.Add("DGInfo", typeof(string), "Iif(Trim([dien_giai]) IS NULL OR LEN(Trim([dien_giai])) = 0,'',Trim([dien_giai]))+Iif(Trim([ma_vv]) IS NULL OR LEN(Trim([ma_vv])) = 0,'',' ('+Trim([ma_vv])+')')");
                // Example: t_tien2 100 and t_thue 10 give TCInfo 110; with t_ck 5, TCInfoCK below
                // gives 105.
                dt2.Columns.Add("TCInfo", typeof(decimal), "t_tien2 + t_thue");
                dt2.Columns.Add("TCNTInfo", typeof(decimal), "t_tien_nt2 + t_thue_nt");
                dt2.Columns.Add("TCInfoCK", typeof(decimal), "t_tien2 + t_thue - t_ck");
                dt2.Columns.Add("TCNTInfoCK", typeof(decimal), "t_tien_nt2 + t_thue_nt - t_ck_nt");
                dt3.TableName = "tbCt";
                dt3.Columns.Add("VTInfo", typeof(string), "TRIM(ma_vt)+' - '+ TRIM(ten_vt)");
                dt3.Columns.Add("VTInfo2", typeof(string), "TRIM(ma_vt)+' - '+ TRIM(ten_vt2)");
                DataSourceReport = new DataSet();
                DataSourceReport.Tables.Add(dt2);
                DataSourceReport.Tables.Add(dt3);
                DataSourceReport.Tables.Add(dtInfo.Copy());
                DataColumn parentCol = dt2.Columns["stt_rec"];
                DataColumn childCol = dt3.Columns["stt_rec"];
                string relationName = "Stt_rec_Relation";
                // createConstraints is false, so no unique key is forced on header stt_rec and
                // detail rows without a matching header are allowed.
                DataRelation relation = new DataRelation(relationName, parentCol, childCol, false);
                DataSourceReport.Relations.Add(relation);
                #region
                String[] Views1;
                String[] Views2;

                // Unlike Run, this check upper-cases M_LAN before comparing with "V".
                if (SysObj.GetOption("M_LAN").ToString().ToUpper().Equals("V"))
                {
                    // Each setting holds two field lists split by '|': [0] for the header grid,
                    // [1] for the detail grid. A setting without a '|' makes the index below
                    // throw.
                    Views1 = CommandInfo["VBrowse1"].ToString().Trim().Split('|');
                    Views2 = CommandInfo["VBrowse2"].ToString().Trim().Split('|');
                }
                else
                {
                    Views1 = CommandInfo["EBrowse1"].ToString().Trim().Split('|');
                    Views2 = CommandInfo["EBrowse2"].ToString().Trim().Split('|');
                }

                Field1 = Views1[0];
                Field2 = Views1[1];
                Field12 = Views2[0];
                Field22 = Views2[1];

                // KindReport 0 uses the Browse1 lists; any other value uses Browse2.
                if (KindReport == 0)
                {
                    // Only header rows are checked. For example, t_ck values 0 and DBNull lead to
                    // hiding, while a single 2.5 keeps the discount columns.
                    if (dt.Rows.Count == 0 || !dt.Rows.Cast<DataRow>().Any(x => ToDec(x["t_ck"]) != 0))
                    {
                        Field1 = HideCk(Field1);
                        Field2 = HideCk(Field2);
                    }

                    // The grids bind to the original tables' default views and are linked by
                    // stt_rec.
                    oBrowse = new FormBrowse2(SysObj, dt.DefaultView, dt1.DefaultView, Field1, Field2, "stt_rec");
                }
                else
                {
                    if (dt.Rows.Count == 0 || !dt.Rows.Cast<DataRow>().Any(x => ToDec(x["t_ck"]) != 0))
                    {
                        Field12 = HideCk(Field12);
                        Field22 = HideCk(Field22);
                    }

                    oBrowse = new FormBrowse2(SysObj, dt.DefaultView, dt1.DefaultView, Field12, Field22, "stt_rec");
                }
                oBrowse.F7 += new FormBrowse2.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new FormBrowse2.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                // The Ctrl+L event reuses the Ctrl+R delegate type.
                oBrowse.CTRL_L += new FormBrowse2.GridKeyUp_CTRL_R(oBrowse_CTRL_L);

                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                oBrowse.Esc += new FormBrowse2.GridKeyUp_Esc(oBrowse_Esc);
                oBrowse.frmBrw.LanguageID = "SOHD11_1";
                // Blocks until the browser closes; the shutdown check below then runs.
                oBrowse.ShowDialog();
                // The application shuts down only when it is not running inside the ZalnoVel
                // process.
                if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown();
            #endregion
            }
            catch (Exception ex)
            {
                // The inner exception's message is preferred when one exists.
                MessageBox.Show(ex.InnerException != null ? ex.InnerException.Message : ex.Message);
            }
        }
        /// <summary>
        /// Makes the hidden filter dialog visible again with isFirstLoad cleared. The Closing
        /// handler cancels the close and only hides the dialog, so the same instance stays alive
        /// for later use.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = Visibility.Visible;
            _frmLoc.TxtStartDateTime.Focus();
            _frmLoc.Closing += (ss, ee) =>
            {
                ee.Cancel = true;
                _frmLoc.Visibility = Visibility.Hidden;
            };
        }

        /// <summary>
        /// Appends ":IV" to each ';'-separated entry whose name is in ckFields followed by ':'. For
        /// example, "ngay_ct:100;t_ck:80" becomes "ngay_ct:100;t_ck:80:IV". Matching is
        /// case-sensitive, and a bare "t_ck" entry with no colon is left unchanged.
        /// </summary>
        private static string HideCk(string fields)
        {
            var listField = fields.Split(';');
            fields = string.Join(";", listField.Select(x => { if (ckFields.Any(a => x.StartsWith(a + ":"))) return x + ":IV"; return x; }).ToArray());
            return fields;
        }
        /// <summary>
        /// null and DBNull give 0; any other value goes to Convert.ToDecimal, which throws on
        /// non-numeric text.
        /// </summary>
        public static decimal ToDec(object value)
        {
            if (value == null || value == DBNull.Value) return 0;
            return Convert.ToDecimal(value);
        }
        /// <summary>
        /// With isFirstLoad true this only delegates to CallGridVouchers. Otherwise it re-executes
        /// the shared cmd and rebinds the existing oBrowse grids without opening a new window.
        /// </summary>
        public static void QueryData(bool isFirstLoad, object StartDate, object EndDate, string filter, int KindReport, string kieuloc)
        {
            try
            {
                if (isFirstLoad)
                {
                    CallGridVouchers(StartDate, EndDate, filter, KindReport, kieuloc);
                    return;
                }
                string Field1 = "", Field2 = "", Field12 = "", Field22 = "";
                // Uses the same empty-or-yyyyMMdd rule as the first load.
                cmd.Parameters["@StartDate"].Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                cmd.Parameters["@EndDate"].Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                cmd.Parameters["@KieuLoc"].Value = kieuloc;
                cmd.Parameters["@Condition"].Value = filter;
                DataSourceReport = new DataSet();
                DataSet ds = SysObj.ExcuteReader(cmd);
                DataTable dt = ds.Tables[0];
                DataTable dt1 = ds.Tables[1];
                ds.Tables.Remove(dt1); ds.Tables.Remove(dt);
                dt.TableName = "tbMain";
                dt1.TableName = "tbDetail";
                DataTable dt2 = dt.Copy();
                DataTable dt3 = dt1.Copy();
                dt2.TableName = "tbPh";
                dt2.Columns.Add("KHInfo", typeof(string), "TRIM(ten_kh)+' - '+ TRIM(ma_kh)");
                dt2.Columns.Add("KHInfo2", typeof(string), "TRIM(ten_kh2)+' - '+ TRIM(ma_kh)");
                dt2.Columns.Add("DGInfo", typeof(string), "Iif(Trim([dien_giai]) IS NULL OR LEN(Trim([dien_giai])) = 0,'',Trim([dien_giai]))+Iif(Trim([ma_vv]) IS NULL OR LEN(Trim([ma_vv])) = 0,'',' ('+Trim([ma_vv])+')')");
                dt2.Columns.Add("TCInfo", typeof(decimal), "t_tien2 + t_thue");
                dt2.Columns.Add("TCNTInfo", typeof(decimal), "t_tien_nt2 + t_thue_nt");
                dt2.Columns.Add("TCInfoCK", typeof(decimal), "t_tien2 + t_thue - t_ck");
                dt2.Columns.Add("TCNTInfoCK", typeof(decimal), "t_tien_nt2 + t_thue_nt - t_ck_nt");
                dt3.TableName = "tbCt";
                dt3.Columns.Add("VTInfo", typeof(string), "TRIM(ma_vt)+' - '+ TRIM(ten_vt)");
                dt3.Columns.Add("VTInfo2", typeof(string), "TRIM(ma_vt)+' - '+ TRIM(ten_vt2)");
                DataSourceReport = new DataSet();
                DataSourceReport.Tables.Add(dt2);
                DataSourceReport.Tables.Add(dt3);
                DataSourceReport.Tables.Add(dtInfo.Copy());
                DataColumn parentCol = dt2.Columns["stt_rec"];
                DataColumn childCol = dt3.Columns["stt_rec"];
                string relationName = "Stt_rec_Relation";
                DataRelation relation = new DataRelation(relationName, parentCol, childCol, false);
                DataSourceReport.Relations.Add(relation);
                #region
                String[] Views1;
                String[] Views2;

                if (SysObj.GetOption("M_LAN").ToString().ToUpper().Equals("V"))
                {
                    Views1 = CommandInfo["VBrowse1"].ToString().Trim().Split('|');
                    Views2 = CommandInfo["VBrowse2"].ToString().Trim().Split('|');
                }
                else
                {
                    Views1 = CommandInfo["EBrowse1"].ToString().Trim().Split('|');
                    Views2 = CommandInfo["EBrowse2"].ToString().Trim().Split('|');
                }

                Field1 = Views1[0];
                Field2 = Views1[1];
                Field12 = Views2[0];
                Field22 = Views2[1];

                if (KindReport == 0)
                {
                    if (dt.Rows.Count == 0 || !dt.Rows.Cast<DataRow>().Any(x => ToDec(x["t_ck"]) != 0))
                    {
                        Field1 = HideCk(Field1);
                        Field2 = HideCk(Field2);
                    }
                }
                else
                {
                    if (dt.Rows.Count == 0 || !dt.Rows.Cast<DataRow>().Any(x => ToDec(x["t_ck"]) != 0))
                    {
                        Field12 = HideCk(Field12);
                        Field22 = HideCk(Field22);
                    }
                }
                // After hiding, Browse2 lists are copied into Field1/Field2 so the code below
                // handles one pair for either report kind.
                if (KindReport != 0) { Field1 = Field12; Field2 = Field22; }
                // Layouts are cleared and rebuilt from the field list and the new table, because
                // the report kind and the hidden discount columns can change between runs.
                oBrowse.frmBrw.oBrowse.FieldLayouts.Clear();
                FieldLayout f = LorlaNor.SysFunc.CreateFieldLayout(SysObj, oBrowse.frmBrw.oBrowse, Field1, dt);
                oBrowse.frmBrw.oBrowse.FieldLayouts.Add(f);
                LorlaNor.SysFunc.CreateSumFieldList(SysObj, oBrowse.frmBrw.oBrowse, Field1);
                oBrowse.frmBrw.oBrowse.DataSource = dt.DefaultView;
                // Editing is enabled only when the header result has rows.
                if (dt.Rows.Count > 0)
                {
                    ((System.Windows.Controls.Button)oBrowse.frmBrw.ToolBar.FindName("btnEdit")).IsEnabled = true;
                }
                else
                {
                    ((System.Windows.Controls.Button)oBrowse.frmBrw.ToolBar.FindName("btnEdit")).IsEnabled = false;
                }

                oBrowse.frmBrw.oBrowseCt.FieldLayouts.Clear();
                FieldLayout f2 = LorlaNor.SysFunc.CreateFieldLayout(SysObj, oBrowse.frmBrw.oBrowseCt, Field2, dt1);
                oBrowse.frmBrw.oBrowseCt.FieldLayouts.Add(f2);
                LorlaNor.SysFunc.CreateSumFieldList(SysObj, oBrowse.frmBrw.oBrowseCt, Field2);
                oBrowse.frmBrw.oBrowseCt.DataSource = dt1.DefaultView;
                // Old summary definitions are cleared before UpdateSumaryFields sets them again.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();

                #endregion
                // The active record is reset first, then the first record is selected if any
                // exist.
                oBrowse.frmBrw.oBrowse.ActiveRecord = null;
                if (((DataPresenterBase)oBrowse.frmBrw.oBrowse).Records.Count > 0)
                {
                    oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.Records[0];
                }
            }
            catch (Exception ex)
            {
                // Refresh errors go to ErrorLog.CatchMessage, whereas first-load errors are shown
                // in a message box.
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// The values come from the live filter dialog; cbMauBaoCao2 must hold an integer text for
        /// KindReport, and kieuloc is trimmed.
        /// </summary>
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            var filter = _frmLoc.GetFilter();
            QueryData(false, _frmLoc.TxtStartDateTime.Value, _frmLoc.TxtEndDateTime.Value, filter, Int32.Parse(_frmLoc.cbMauBaoCao2.Value.ToString()), _frmLoc.cbKieuloc.Value.ToString().Trim());
        }
        /// <summary>
        /// The browser is closed; the application is shut down only when the current process name
        /// differs from the host name checked here.
        /// </summary>
        static void oBrowse_Esc(object sender, EventArgs e)
        {
            oBrowse.frmBrw.Close();
            if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                Application.Current.Shutdown();
        }
        /// <summary>
        /// The report file name comes from rep_file, trimmed. DSCopyWithFilter receives
        /// DataSourceReport by ref, filtered through the header grid and tbPh, and may replace it
        /// before preview.
        /// </summary>
        static void oBrowse_F7(object sender, EventArgs e)
        {
            SmReport.ReportManager rpt = new ReportManager(SysObj, (string)((string)CommandInfo["rep_file"]).Trim());
            LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "tbPh");
            rpt.Preview(DataSourceReport);
        }

        /// <summary>
        /// Builds a ';' field list with no trailing separator. For example, a "V" language with
        /// true gives
        /// "ngay_ct;Ma_ct0;so_ct;ma_kh;ten_kh;dien_giai;tk;tk_du;ps_no;ps_co;ma_vv;ma_phi;ten_tk;ten_tk_du;ma_ct;ma_dvcs".
        /// With false, ps_no_nt/ps_co_nt replace ps_no/ps_co.
        /// </summary>
        public static string GetTableShow(bool KindReport)
        {
            string fields = string.Empty;
            string lan = SysObj.GetOption("M_LAN").ToString().ToUpper();

            fields = "ngay_ct;Ma_ct0;so_ct;ma_kh;";
            if (lan.Equals("V"))
                fields += "ten_kh;dien_giai;tk;tk_du;";
            else
                fields += "ten_kh2;dien_giai;tk;tk_du;";
            if (KindReport)
                fields += "ps_no;ps_co;ma_vv;ma_phi;";
            else
                fields += "ps_no_nt;ps_co_nt;ma_vv;ma_phi;";
            if (lan.Equals("V"))
                fields += "ten_tk;ten_tk_du;ma_ct;ma_dvcs";
            else
                fields += "ten_tk2;ten_tk2_du;ma_ct;ma_dvcs";
            return fields;
        }
    }
}
