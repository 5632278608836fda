/*
 * Reads currency and period options and the command's metadata, then shows the filter form FrmLoc
 * as a modal dialog. CallGridReport runs the command's stored procedure with the filter values and
 * keeps those values in static fields. It fills dsReport with an info table and two result tables,
 * then either opens a grid browser (first load) or refreshes the open one in place. Key handlers
 * on the browser read the same static state: F5 shows the tbChiTiet rows for the selected code, F7
 * previews a printed report, Ctrl+R reruns with the stored filter, and Ctrl+L shows the filter
 * form again. The shared SqlCommand gets its parameters only on a first load, so the first call
 * must pass isFirstLoad true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using System.Data.SqlClient;
using LorlaNor.SM.FormBrowse;
using LorlaNor;
using Infragistics.Windows.Editors;
using SmReport;
using System.Windows;
using SmErrorLib;

namespace ARCD1LK
{
    /// <summary>
    /// Every member is static, so the filter-form callback and the grid key handlers share one set
    /// of report state per process.
    /// </summary>
    class StartUp : StartupBase
    {
        public static FormBrowse oBrowse;
        public static FrmLoc _frmLoc; 
        public static DataRow commandInfo;
        public static DateTime M_NGAY_KY1;
        public static string M_IP_TIEN;
        public static string M_IP_TIEN_NT;
        public static string M_ma_nt0;
        /// <summary>
        /// After each load this holds tbInfo, tbChiTiet and tbDetail in that order; the handlers
        /// look tables up by name.
        /// </summary>
        public static DataSet dsReport = new DataSet();
        public static DataSet dsPrint = new DataSet();
        public static DataSet dsReport_Ct = new DataSet();
        public static string tableList = "v_ARCD1LK";
        /// <summary>
        /// One command object is reused across loads: a first load adds its parameters, and later
        /// loads only assign new values.
        /// </summary>
        static SqlCommand cmd = new SqlCommand();
        /// <summary>
        /// Stays -1 until CallGridReport runs. After that it is 0 when the report-style flag is
        /// true and 1 otherwise, and it picks the browse definition and the report style.
        /// </summary>
        public static int kindStyleReport = -1;
        /// <summary>
        /// Parsed with int.Parse wherever it is used; 1 or 2 selects which amount fields
        /// GetTableShow tags, and any other number tags none.
        /// </summary>
        public static String g_noCo = String.Empty;
        public static string g_strCondition = String.Empty;
        public static string g_tk;
        public static string g_tk_du;
        public static string g_ten_tk;
        public static string g_ten_tk2;
        /// <summary>
        /// These three dates keep the last filter so Ctrl+R can rerun the same query.
        /// </summary>
        public static DateTime g_ctTuNg;
        public static DateTime g_ctDenNg;
        public static DateTime g_ctKyTruoc;
        public override void Run()
        {
            // Set before anything else in the try block, so it is in place even if an option read
            // fails.
            StartupBase.Namespace = "ARCD1LK";
            try
            {
                // Any exception from these reads, the command lookup or the dialog goes to
                // ErrorLog.CatchMessage and is not rethrown.
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
                M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
                M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                commandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                // With no command row for Menu_Id, Run ends without showing any form.
                if (commandInfo != null)
                {
                   
                    _frmLoc = new FrmLoc();
                    // An M_LAN of "V" takes the title from column bar; any other value takes it
                    // from bar2.
                    _frmLoc.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? commandInfo["bar"].ToString() : commandInfo["bar2"].ToString());

                    _frmLoc.ShowDialog();
                }
            }
            catch (Exception e)
            {
                ErrorLog.CatchMessage(e);
            }
        }

        /// <summary>
        /// Builds a one-row table named tbInfo holding the account fields and the range as
        /// dd/MM/yyyy text. Both date arguments must be boxed DateTime values, or the casts throw
        /// InvalidCastException.
        /// </summary>
        static DataTable GetTableInfo(object ctTuNg, object ctDenNg, string tk, string ten_tk, string ten_tk2)
        {
            DataTable info = new DataTable("tbInfo");
            info.Columns.AddRange(new DataColumn[]
            {
                new DataColumn("tk"),
                new DataColumn("ten_tk"),
                new DataColumn("ten_tk2"),
                new DataColumn("TuNgay"),
                new DataColumn("DenNgay")
            });
            DataRow dr = info.NewRow();
            dr[0] = tk;
            dr[1] = ten_tk;
            dr[2] = ten_tk2;
            dr[3] = ((DateTime)ctTuNg).ToString("dd/MM/yyyy");
            dr[4] = ((DateTime)ctDenNg).ToString("dd/MM/yyyy");
            info.Rows.Add(dr);
            return info;
        }
        /// <summary>
        /// The dates arrive as object but are cast to DateTime at once. The call stores every
        /// argument in the g_ fields before any query runs, so handlers and Ctrl+R see the newest
        /// filter even if the query then fails.
        /// </summary>
        public static void CallGridReport(bool isFirstLoad, object ctTuNg, object ctDenNg, object ctKyTruoc,string strCondition, string tk, string ten_tk, string ten_tk2,string tk_du,string NoCo, bool kindReport)
        {
            g_ctTuNg = (DateTime)ctTuNg;
            g_tk_du = tk_du;
            g_ctDenNg = (DateTime)ctDenNg;
            g_ctKyTruoc = (DateTime)ctKyTruoc;
            g_strCondition = strCondition;
            g_noCo = NoCo;
            g_tk = tk;
            g_ten_tk = ten_tk;
            g_ten_tk2 = ten_tk2;
            // A non-numeric NoCo throws FormatException here, before the command is touched.
            int no_co = int.Parse(g_noCo);
            kindStyleReport = kindReport ? 0 : 1;
            // The header range runs from NgayTC.GetStartDate of the prior-period date to the day
            // before ctTuNg. If ctTuNg is the 1st of a month, the header therefore ends on the
            // last day of the previous month.
            string header = string.Format("{0:dd-MM-yyyy} -> {1:dd-MM-yyyy}", NgayTC.GetStartDate(g_ctKyTruoc), g_ctTuNg.AddDays(-1));

            string title = string.Format("{0:dd-MM-yyyy} -> {1:dd-MM-yyyy}", g_ctTuNg, g_ctDenNg);
            // The main-grid definition has its {0} and {1} placeholders filled with the header and
            // title ranges.
            string sql = GetTableShow(kindStyleReport, no_co, false);
            sql = string.Format(sql, header, title);
            DataSet ds;
            DataTable dt;
            if (isFirstLoad)
            {                
                // The procedure name comes from the store_proc column, and arguments are passed by
                // position in this order.
                cmd.CommandText = "Exec " + commandInfo["store_proc"] + "  @ctTuNg, @ctDenNg, @ctKyTruoc, @condition,@tk_du,@groupcol,@no_co";
                // Dates are sent as yyyyMMdd text, not as SQL date values.
                cmd.Parameters.Add("@ctTuNg", SqlDbType.VarChar).Value = string.IsNullOrEmpty(ctTuNg.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)ctTuNg);
                cmd.Parameters.Add("@ctDenNg", SqlDbType.VarChar).Value = string.IsNullOrEmpty(ctDenNg.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)ctDenNg);
                cmd.Parameters.Add("@ctKyTruoc", SqlDbType.VarChar).Value = string.IsNullOrEmpty(ctKyTruoc.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)ctKyTruoc);
                cmd.Parameters.Add("@condition", SqlDbType.VarChar).Value = strCondition;
                cmd.Parameters.Add("@tk_du", SqlDbType.VarChar).Value = g_tk_du;
                // Only the first ';'-separated item of the parameter column is sent, so "a;b"
                // sends "a".
                cmd.Parameters.Add("@groupcol", SqlDbType.VarChar).Value = commandInfo["parameter"].ToString().Trim().Split(';')[0];
                cmd.Parameters.Add("@no_co", SqlDbType.Int).Value = no_co;
                 // The procedure must return at least two result sets, since Tables[0] and
                 // Tables[1] are read next.
                 ds = SysObj.ExcuteReader(cmd);
                // The order matters: tbInfo goes in at index 0, so the result sets land at indexes
                // 1 and 2 before being renamed.
                dsReport.Tables.Add(GetTableInfo(ctTuNg, ctDenNg, tk, ten_tk, ten_tk2));
                dsReport.Tables.Add(ds.Tables[0].Copy());
                dsReport.Tables.Add(ds.Tables[1].Copy());
                // The grid is bound to a copy of tbDetail, not to the table inside dsReport.
                dt = dsReport.Tables[2].Copy();               
                dsReport.Tables[1].TableName= "tbChiTiet";
                dsReport.Tables[2].TableName = "tbDetail";
                dt.TableName = "tbDetail";
                oBrowse = new FormBrowse(SysObj, dt.DefaultView, sql);
                oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.F5 += new FormBrowse.GridKeyUp_F5(oBrowse_F5);
                // <no comment>
                oBrowse.F5 += delegate(object s, EventArgs e)
                {
                };
                oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                // A bare F5 seen by the window's preview handler also opens the detail view.
                oBrowse.frmBrw.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(frmBrw_PreviewKeyDown);
                // The browser is read-only.
                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? commandInfo["bar"].ToString() : commandInfo["bar2"].ToString());
            }
            else
            {
                cmd.Parameters["@ctTuNg"].Value = string.IsNullOrEmpty(ctTuNg.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)ctTuNg);
                cmd.Parameters["@ctDenNg"].Value = string.IsNullOrEmpty(ctDenNg.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)ctDenNg);
                cmd.Parameters["@ctKyTruoc"].Value = string.IsNullOrEmpty(ctKyTruoc.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)ctKyTruoc);
                cmd.Parameters["@condition"].Value = strCondition;
                cmd.Parameters["@tk_du"].Value = g_tk_du;
                cmd.Parameters["@groupcol"].Value = commandInfo["parameter"].ToString().Trim().Split(';')[0];
                cmd.Parameters["@no_co"].Value = no_co;
                // Clearing first keeps the same three names and indexes. Re-adding a second table
                // named tbInfo would otherwise throw DuplicateNameException.
                dsReport.Tables.Clear();
                ds = SysObj.ExcuteReader(cmd);
                dsReport.Tables.Add(GetTableInfo(ctTuNg, ctDenNg, tk, ten_tk, ten_tk2));
                dsReport.Tables.Add(ds.Tables[0].Copy());
                dsReport.Tables.Add(ds.Tables[1].Copy());
                dt = dsReport.Tables[2].Copy();
                dsReport.Tables[1].TableName = "tbChiTiet";
                dsReport.Tables[2].TableName = "tbDetail";
                dt.TableName = "tbDetail";
                // The layout is rebuilt from sql because the style or NoCo may now choose a
                // different column definition.
                oBrowse.DataGrid.FieldLayouts.Clear();
                FieldLayout fl = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, sql, dt);
                oBrowse.DataGrid.FieldLayouts.Add(fl);
                SysFunc.CreateSumFieldList(SysObj, (oBrowse.DataGrid as BasicGridView), sql);
                oBrowse.DataGrid.DataSource = dt.DefaultView;                
                // Old summary definitions are removed before UpdateSumaryFields runs.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();
                oBrowse.SetActiveRecord();
            }
            // Only a first load shows the browser modally, so _frmLoc.Close runs after the browser
            // closes. Refresh calls update the already-open browser and return.
            if (isFirstLoad)
            {
                oBrowse.frmBrw.LanguageID = "ARCD1LK_1";
                oBrowse.ShowDialog();
                _frmLoc.Close();
            }

        }

        static void frmBrw_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // The keyboard state is read directly, so F5 with Ctrl, Shift or Alt held does nothing
            // here.
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.F5) && System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.None)
                oBrowse_F5(null, null);
            
        }

        static void oBrowse_F5(object sender, EventArgs e)
        {
            // Group or summary rows and rows with a null ma are skipped.
            if (oBrowse.ActiveRecord != null && oBrowse.ActiveRecord.RecordType == RecordType.DataRecord)
            {
                if (oBrowse.ActiveRecord.Cells["ma"].Value != DBNull.Value)
                {
                    int no_co = int.Parse(g_noCo);

                    DataRow drCur = (((DataRecord)oBrowse.DataGrid.ActiveRecord).DataItem as DataRowView).Row;
                    // Single quotes in the code are doubled for the filter expression, so O'K is
                    // matched as 'O''K'.
                    DataRow[] row = dsReport.Tables["tbChiTiet"].Select("ma ='" + drCur["ma"].ToString().Trim().Replace("'", "''") + "'");
                    DataTable newTB = dsReport.Tables["tbChiTiet"].Copy();
                    // CopyToDataTable throws InvalidOperationException on an empty array. With no
                    // match, the empty copy of tbChiTiet is shown instead, keeping its columns.
                    if (row.Count() > 0)
                        newTB = row.CopyToDataTable();
                    else
                        newTB.Rows.Clear();
                    FormBrowse frm = new FormBrowse(SysObj, newTB.DefaultView, GetTableShow(kindStyleReport, no_co, true));
                    // The title prefix depends on M_LAN, followed by the code and its name from
                    // ten or ten2.
                    frm.frmBrw.Title = SysFunc.Cat_Dau((M_LAN.Equals("V") ? "Chi tiet ps: " : "Details of: ") + oBrowse.ActiveRecord.Cells["ma"].Value.ToString().Trim() + " - " + SysFunc.Cat_Dau(oBrowse.ActiveRecord.Cells[M_LAN.Equals("V") ? "ten" : "ten2"].Value.ToString().Trim()));
                    frm.frmBrw.LanguageID = "ARCD1LK_2";
                    frm.ShowDialog();
                }
            }
        }

        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // The existing filter form is reused, not recreated, and its isFirstLoad flag is
            // cleared.
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = Visibility.Visible;
            // Focus is set at Background priority, after the pending work of making the form
            // visible.
            _frmLoc.Dispatcher.BeginInvoke(new Action(delegate()
            {
                _frmLoc.txtTaiKhoan.IsFocus = true;
            }), System.Windows.Threading.DispatcherPriority.Background);
            // Closing is cancelled and the form only hidden, so the same instance can be shown
            // again by a later Ctrl+L.
            _frmLoc.Closing += new System.ComponentModel.CancelEventHandler(delegate(object ss, System.ComponentModel.CancelEventArgs ee)
            {
                ee.Cancel = true;
                _frmLoc.Visibility = Visibility.Hidden;
            });
        }
        #region ----- METHOD -----

        /// <summary>
        /// Returns 0 for null or for text that fails to parse with the current culture.
        /// </summary>
        private static decimal DecimalTryParse(object value)
        {
            decimal num = 0;
            if (value != null)
                decimal.TryParse(value.ToString(), out num);
            return num;
        }
        #endregion

        #region ----- SUB EVENT -----
        public static void oBrowse_F7(object sender, EventArgs e)
        {
            // Nothing is previewed when tbDetail has no rows.
            if (dsReport.Tables["tbDetail"].Rows.Count > 0)
            {
                // The report file comes from rep_file, and kindStyleReport selects the style.
                ReportManager prtMng = new ReportManager(SysObj, commandInfo["rep_file"].ToString(), kindStyleReport);
                // The grid and dsReport go to SysFunc.DSCopyWithFilter before the preview, and
                // SysFunc.ResetFilter runs on tbDetail afterwards.
                SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsReport, "tbDetail");
                prtMng.Preview(dsReport);
                SysFunc.ResetFilter(ref dsReport, "tbDetail");
            }
        }

        public static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            bool? cbMau = true;
            // bool.Parse accepts only "True"/"False" text (any case), so any other checkbox value
            // throws FormatException.
            if (!bool.Parse(_frmLoc.cbMau_bc.Value.ToString()))
            {
                cbMau = false;
            }
            // Reruns with the stored filter; only the report style is read anew.
            CallGridReport(false, g_ctTuNg, g_ctDenNg, g_ctKyTruoc, g_strCondition, g_tk, g_ten_tk, g_ten_tk2, g_tk_du, g_noCo, (bool)cbMau);
        }


        /// <summary>
        /// Picks Vbrowse1/Vbrowse2 when M_LAN is "V" and Ebrowse1/Ebrowse2 otherwise, by mau_bc 0
        /// or 1. It splits that text on '|': item 0 is the main grid and item 1 is the detail grid.
        /// mau_bc must be 0 or 1, or lstString stays null and indexing throws.
        /// </summary>
        private static String GetTableShow(int mau_bc, int no_co, bool detail)
        {
            String sql = String.Empty;
            String[] lstString = null;           
           
            switch (M_LAN)
            {
                case "V":                   
                    switch (mau_bc)
                    {
                        case 0:
                            lstString = commandInfo["Vbrowse1"].ToString().Split('|');
                            break;                       
                        case 1:
                            lstString = commandInfo["Vbrowse2"].ToString().Split('|');
                            break;
                    }
                    break;

                default:
                    switch (mau_bc)
                    {
                        case 0:
                            lstString = commandInfo["Ebrowse1"].ToString().Split('|');
                            break;                       
                        case 1:
                            lstString = commandInfo["Ebrowse2"].ToString().Split('|');
                            break;
                    }
                    break;
            }
            if (!detail) sql = lstString[0];
            else sql = lstString[1];

            // Inserts "IV:" after the listed field names, so "ps_co:x" becomes "ps_co:IV:x". 1
            // tags the co fields and 2 the no fields. The trailing colon keeps "ps_co:" from
            // matching inside "ps_co1:" or "ps_co_nt:", so the order of replacements does not
            // matter.
            switch (no_co)
            {
                case 1:
                    sql = sql.Replace("ps_co_nt1:", "ps_co_nt1:IV:");
                    sql = sql.Replace("ps_co1:", "ps_co1:IV:");
                    sql = sql.Replace("ps_co_nt2:", "ps_co_nt2:IV:");
                    sql = sql.Replace("ps_co2:", "ps_co2:IV:");
                    sql = sql.Replace("lk_co:", "lk_co:IV:");
                    sql = sql.Replace("lk_co_nt:", "lk_co_nt:IV:");
                    sql = sql.Replace("ps_co_nt:", "ps_co_nt:IV:");
                    sql = sql.Replace("ps_co:", "ps_co:IV:");                    
                    break;
                case 2:
                    sql = sql.Replace("ps_no_nt1:", "ps_no_nt1:IV:");
                    sql = sql.Replace("ps_no1:", "ps_no1:IV:");
                    sql = sql.Replace("ps_no_nt2:", "ps_no_nt2:IV:");
                    sql = sql.Replace("ps_no2:", "ps_no2:IV:");
                    sql = sql.Replace("lk_no:", "lk_no:IV:");
                    sql = sql.Replace("lk_no_nt:", "lk_no_nt:IV:");
                    sql = sql.Replace("ps_no_nt:", "ps_no_nt:IV:");
                    sql = sql.Replace("ps_no:", "ps_no:IV:");                   
                    break;
            }
            return sql;
        }
       
        #endregion
    }
}
