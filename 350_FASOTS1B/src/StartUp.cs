/*
 * Runs a filtered report. Run reads system options and the menu's command row, then opens the
 * filter form FrmLoc as a modal dialog. When the user confirms, the form calls CallGridReport.
 * That method runs the command row's stored procedure through one shared SqlCommand, puts a
 * one-row header table and the result into dsReport, and shows the result in a read-only
 * FormBrowse. Keys in the browse preview the report, reopen the hidden filter form, or rerun the
 * query with the saved arguments. All state lives in static fields, so Run must set commandInfo
 * first, and the first CallGridReport must pass isFirstLoad true so the parameters and the browse
 * exist before any refresh.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using Infragistics.Windows.Editors;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.SMFormBrowse;
using LorlaNor.SM.FormBrowse;
using SmReport;
using JalroTra;

namespace FASOTS1B
{
    class StartUp : StartupBase
    {
        /// <summary>
        /// Created by the first CallGridReport and reused by every refresh after it.
        /// </summary>
        public static FormBrowse oBrowse;
       
        public static FrmLoc _frmLoc;
        /// <summary>
        /// Set true only after the browse dialog returns. The Closing handler added in
        /// oBrowse_CTRL_L reads it to choose between hiding the filter form and letting it close.
        /// </summary>
        private static bool browseClosed;

        /// <summary>
        /// Index 0 holds "tableInfo" from CreateTableInfo and index 1 holds "tbDetail", the query
        /// result. The F7 preview passes this whole set to the report.
        /// </summary>
        public static DataSet dsReport = new DataSet();
        public static DataTable tb_detail = new DataTable();

        public static string tableList = "dmts";

        public static DataRow commandInfo; // This variable is initialized in method Run()
        /// <summary>
        /// Shared by all calls. Its parameters are added once, on first load, and refreshes only
        /// change their values.
        /// </summary>
        static SqlCommand cmd=new SqlCommand();

        public static DataTable tbInfo = new DataTable();
        public static int kindStyleReport = -1;

        public static DateTime M_NGAY_KY1;
        public static string M_IP_TIEN;
        public static string M_ma_nt0;
        

        public static DataTable tbTongDorsarel = new DataTable();

        /// <summary>
        /// Unit names copied from the filter form's lookup row. They are used in the browse title
        /// and as defaults in tableInfo.
        /// </summary>
        public static string ten_bpsd="";
        public static string ten_bpsd2 = "";
        public static string ngay_mo_so_ = "";

        /// <summary>
        /// The last arguments given to CallGridReport. CTRL_R reruns the query with them, and
        /// CreateTableInfo uses them as column defaults.
        /// </summary>
        public static string g_ma_bpts, g_ngay_giam, g_strCondition;
        public static int g_nam = 0, g_ky = 0;

        public override void Run()
        {
            Namespace = "FASOTS1B";

            // Start the applications.
            try
            {
                // If any of these reads throws, the catch below logs the error and no form is
                // shown.
                M_ma_nt0 = StartupBase.SysObj.GetOption("M_MA_NT0").ToString();
                M_IP_TIEN = StartupBase.SysObj.GetOption("M_IP_TIEN").ToString();
                M_NGAY_KY1 = (DateTime)(StartupBase.SysObj.GetSysVar("M_NGAY_KY1"));
                commandInfo = LorlaNor.SysFunc.GetCommandInfo(StartupBase.SysObj, Menu_Id);
                if (commandInfo != null)
                {
                    _frmLoc = new FrmLoc();
                    browseClosed = false;
                    // Uses column "bar" when the language is "V" and "bar2" otherwise.
                    _frmLoc.Title = LorlaNor.SysFunc.Cat_Dau(
                        commandInfo[M_LAN.Equals("V") ? "bar" : "bar2"].ToString());
                    // Blocks until the filter form closes. The browse is opened from inside this
                    // dialog's OK handler, so the whole report session runs inside this call.
                    _frmLoc.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// The arguments are saved first so that CreateTableInfo, called below, sees the new year
        /// and unit code.
        /// </summary>
        public static void CallGridReport(bool isFirstLoad, int nam, int ky, string ma_bpts,
            string ngay_giam, string strCondition, bool kindReport)
        {
            g_nam = nam;
            g_ky = ky;
            g_ma_bpts = ma_bpts;
            g_ngay_giam = ngay_giam;
            g_strCondition = strCondition;            

            DataTable dt;
            if (isFirstLoad)
            {
                // The procedure name comes from the command row. Year and period are sent as
                // trimmed strings, for example nam 2024 and ky 1 become "2024" and "1".
                cmd.CommandText = "Exec " + commandInfo["store_proc"] +
                                  " @nam, @ky, @ma_bpts, @ngay_giam, @condition";
                cmd.Parameters.Add("@nam", SqlDbType.VarChar, 4).Value = nam.ToString().Trim();
                cmd.Parameters.Add("@ky", SqlDbType.VarChar, 2).Value = ky.ToString().Trim();
                cmd.Parameters.Add("@ma_bpts", SqlDbType.VarChar).Value = ma_bpts;
                cmd.Parameters.Add("@ngay_giam", SqlDbType.VarChar).Value = ngay_giam;                
                cmd.Parameters.Add("@condition", SqlDbType.VarChar, 4000).Value = strCondition;

                // The header table is added first so the query result lands at index 1, which is
                // then renamed "tbDetail" for the F7 preview.
                dsReport.Tables.Add(CreateTableInfo().Copy());
                dsReport.Tables.Add(StartupBase.SysObj.ExcuteReader(cmd).Tables[0].Copy());
                // The grid gets its own copy of the result, so renaming or filtering the table in
                // dsReport leaves the grid's view alone.
                dt = dsReport.Tables[1].Copy();
                dsReport.Tables[1].TableName = "tbDetail";
                dt.TableName = "tbDetail";

                string vbrowse1 = M_LAN.Equals("V") ? commandInfo["vbrowse1"].ToString() : commandInfo["ebrowse1"].ToString();
                oBrowse = new FormBrowse(StartupBase.SysObj, dt.DefaultView, vbrowse1);
                oBrowse.Esc += oBrowse_Esc;
                oBrowse.F7 += oBrowse_F7;	 //---> Xem In

                oBrowse.CTRL_R += oBrowse_CTRL_R;
                oBrowse.CTRL_L += oBrowse_CTRL_L;
               
                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;

                // The title joins the command caption, the unit code and the unit name, for
                // example "caption, BP01 - name".
                oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.ToString().Equals("V")
                    ? commandInfo["bar"] + ", " + ma_bpts + " - " + ten_bpsd
                    : commandInfo["bar2"] + ", " + ma_bpts + " - " + ten_bpsd2);
            }                            
            else
            {
                cmd.Parameters["@nam"].Value = nam.ToString().Trim();
                cmd.Parameters["@ky"].Value = ky.ToString().Trim();
                cmd.Parameters["@ma_bpts"].Value = ma_bpts;
                cmd.Parameters["@ngay_giam"].Value = ngay_giam;
                cmd.Parameters["@condition"].Value = strCondition;

                // All tables are cleared so the new header and result take indexes 0 and 1 again.
                dsReport.Tables.Clear();
                dsReport.Tables.Add(CreateTableInfo().Copy());
                dsReport.Tables.Add(StartupBase.SysObj.ExcuteReader(cmd).Tables[0].Copy());
                dt = dsReport.Tables[1].Copy();
                dsReport.Tables[1].TableName = "tbDetail";
                dt.TableName = "tbDetail";

                oBrowse.frmBrw.oBrowse.DataSource = dt.DefaultView;
                // The summary definitions are cleared and then rebuilt for the new data source.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();
                oBrowse.SetActiveRecord();
                
            }                        
            // Only the first call shows the browse. Because it is modal, refreshes from its CTRL_R
            // and CTRL_L handlers run while this call is still waiting here. Once it closes,
            // browseClosed lets the filter form's Closing go through, and closing that form ends
            // the ShowDialog in Run.
            if (isFirstLoad)
            {
                
                oBrowse.frmBrw.LanguageID = "FASOTS1B_1";
                oBrowse.ShowDialog();
                browseClosed = true;
                _frmLoc.Close();
            }
        }

        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // This marks later OK presses as refreshes and then shows the hidden form. While the
            // browse is open, its Closing is cancelled and turned into hiding, so the same instance
            // stays reusable.
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = Visibility.Visible;
            _frmLoc.txtNam.Focus();
            _frmLoc.Closing += (ss, ee) =>
            {
                if (browseClosed) return;
                ee.Cancel = true;
                _frmLoc.Visibility = Visibility.Hidden;
            };
        }
        

        /// <summary>
        /// Builds a one-row table where every column's default is a saved value, so the empty row
        /// picks up year, unit code, both unit names and the opening date without setting any
        /// field. g_nam is stored as text.
        /// </summary>
        public static DataTable CreateTableInfo()
        {
            DataTable dt = new DataTable();
            dt.TableName = "tableInfo";
            DataColumn colNam = new DataColumn("Nam", typeof(String));
            colNam.DefaultValue = g_nam;
            dt.Columns.Add(colNam);

            DataColumn colmaBpts = new DataColumn("Ma_Bpts", typeof(String));
            colmaBpts.DefaultValue = g_ma_bpts;
            dt.Columns.Add(colmaBpts);

            DataColumn colTenbpsd = new DataColumn("Ten_Bpsd", typeof(String));
            colTenbpsd.DefaultValue = ten_bpsd;
            dt.Columns.Add(colTenbpsd);

            DataColumn colTenbpsd2 = new DataColumn("Ten_Bpsd2", typeof(String));
            colTenbpsd2.DefaultValue = ten_bpsd2;
            dt.Columns.Add(colTenbpsd2);

            DataColumn colngaymoso = new DataColumn("ngay_mo_so", typeof(String));
            colngaymoso.DefaultValue = ngay_mo_so_;
            dt.Columns.Add(colngaymoso);

            // The defaults only take effect once the new row is added to the table.
            DataRow rowInfo = dt.NewRow();
            dt.Rows.Add(rowInfo);
            return dt;
        }

        // ---->Action Esc
        public static void oBrowse_Esc(object sender, EventArgs e)
        {
        }

        // ---->Action F7
        public static void oBrowse_F7(object sender, EventArgs e)
        {
            // The report file name comes from the command row's rep_file column.
            ReportManager rm = new ReportManager(StartupBase.SysObj, commandInfo["rep_file"].ToString(), kindStyleReport);
            // dsReport is passed to DSCopyWithFilter together with the grid before the preview,
            // and passed to ResetFilter after it.
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsReport, "tbDetail");
            rm.Preview(dsReport);
            SysFunc.ResetFilter(ref dsReport, "tbDetail");
        }

        public static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            bool kindReport = true;
            // Template "0" gives false. The query then reruns with the saved arguments and
            // isFirstLoad false, which refreshes the existing browse.
            if (_frmLoc.cbMau_bc.Value.ToString() == "0")
            {
                kindReport = false;
            }

            CallGridReport(false, g_nam, g_ky, g_ma_bpts, g_ngay_giam, g_strCondition, kindReport);
        }
    }
}
