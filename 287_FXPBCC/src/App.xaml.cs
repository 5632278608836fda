/*
 * Runs a report program: startup connects the remote system object, takes the menu id from the
 * first command-line argument, and runs StartUp, which reads options and the command's
 * configuration row and then opens the filter dialog FrmLoc. When the user confirms,
 * CallGridReport runs the first stored procedure named in the command's store_proc field and
 * builds a tbDetail result plus a one-row tbInfo header. It shows them in a FormBrowse grid whose
 * key events drive the rest: F5 runs the second procedure for the active row and opens a detail
 * grid, F7 previews the printed report, and CTRL_R reruns the query. All of this shares state
 * through static fields, so CallGridReport(true, ...) must run before any key handler or rerun.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LorlaNor;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using LorlaNor.SM.FormBrowse;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using SmErrorLib;

using SmReport;
using System.Resources;
using System.Data.SqlClient;
using System.Windows.Controls.Primitives;
using FXPBCC.Properties;

namespace FXPBCC
{
    public partial class App : System.Windows.Application
    {
        private void Application_Startup(object sender, System.Windows.StartupEventArgs e)
        {
            // SysObj has to be initialized here before Run reads options or executes commands
            // through it.
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj); 

            // With no arguments a fixed default menu id is used; Run uses the menu id to look up
            // the command row.
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "25.07.14";

            StartUp startUp = new StartUp();
            startUp.Run();
        }
    }

    class StartUp : JalroTra.StartupBase
    {
        /// <summary>
        /// Holds the last query result with tbInfo added; F7 previews it, and each call to
        /// CallGridReport replaces it.
        /// </summary>
        public static DataSet dsReport = new DataSet();
        public static string tableList = "dmcc";
        /// <summary>
        /// Shared across calls: the first load sets its text and parameters, and later reruns
        /// execute it as is.
        /// </summary>
        private static SqlCommand cmd = new SqlCommand();
        public static DataTable tbInfo = new DataTable();
        
        /// <summary>
        /// Set to 1 or 2 on first load from kindReport; fieldShow uses it to pick which browse
        /// field list to return.
        /// </summary>
        public static int kindStyleReport = -1;
        /// <summary>
        /// g_nam, g_tuky, g_denky and g_strCondition keep the last period and filter so that F5 and
        /// CTRL_R can query again with the same values.
        /// </summary>
        public static int g_nam = 0;
        public static int g_tuky = 0;
        public static int g_denky = 0;
        public static string g_strCondition = string.Empty;
        public static LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        public static LorlaNor.SM.FormBrowse.FormBrowse oBrowse_ct;
        public static FrmLoc _frmLoc;
        public static DataRow commandInfo;
        public static DateTime M_NGAY_KY1;
        public static string M_IP_TIEN, M_ma_nt0;

        public override void Run()
        {
            try
            {
                // These options and the system variable are read once per run. A null option makes
                // ToString throw, and a value that is not a DateTime makes the cast throw; both
                // are caught and logged below.
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
                M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");

                // If no command row is found for Menu_Id, no dialog opens and Run simply returns.
                commandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                if (commandInfo != null)
                {
                    // The dialog is kept in _frmLoc because CallGridReport closes it later and
                    // CTRL_R reads its report style box.
                    _frmLoc = new FrmLoc();  
                    _frmLoc.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }


        /// <summary>
        /// Hien thi len gridreport
        /// </summary>
        /// <param name="isFirstLoad">=true: Hien thi frmLoc; thuc hien proc de tinh toan. =false: Thuc hien proc de tinh toan; bo qua Frmloc</param> 
        public static void CallGridReport(bool isFirstLoad, int nam, int tuky, int denky, string strCondition, bool kindReport)
        {
            // Saved before querying so that F5 and CTRL_R can reuse the same period and filter
            // later.
            g_nam = nam;
            g_tuky = tuky;
            g_denky = denky;
            g_strCondition = strCondition;

            if (isFirstLoad)
            {
                // store_proc holds procedure names separated by '|': the part before the first '|'
                // is run here and the part after it in F5. For example, 'A|B' runs A here and B in
                // F5.
                cmd.CommandText = "Exec " + commandInfo["store_proc"].ToString().Split('|')[0] + " @nam, @tuky, @denky, @loc";
                // Parameters are added only on this first-load path; the else branch reruns cmd
                // with the values set here.
                cmd.Parameters.Add("@nam", System.Data.SqlDbType.Int).Value = nam;
                cmd.Parameters.Add("@tuky", System.Data.SqlDbType.Int).Value = tuky;
                cmd.Parameters.Add("@denky", System.Data.SqlDbType.Int).Value = denky;
                cmd.Parameters.Add("@loc", System.Data.SqlDbType.VarChar, 20).Value = strCondition;

                dsReport = SysObj.ExcuteReader(cmd);

                // The grid binds to this copy, which is separate from the tbDetail table kept in
                // dsReport for printing.
                DataTable tbdata = dsReport.Tables[0].Copy();
                dsReport.Tables[0].TableName = "tbDetail";
                tbdata.TableName = "tbDetail";

                //them phan thong tin bao cao
                tbInfo.Columns.Add("Nam");
                tbInfo.Columns.Add("TuKy");
                tbInfo.Columns.Add("DenKy");

                // tbInfo is a single header row for the report. Periods are padded to two digits,
                // so tuky 3 becomes "03"; the year is stored as is.
                tbInfo.Rows.Add(nam, tuky.ToString("00"), denky.ToString("00"));
                tbInfo.TableName = "tbInfo";
                dsReport.Tables.Add(tbInfo);

                // true gives style 1, where the browse columns hold a summary and a detail list
                // split by '|'. false gives style 2, which has a single list.
                kindStyleReport = (kindReport == true) ? 1 : 2;

                // isDetail 0 asks fieldShow for the summary field list.
                oBrowse = new FormBrowse(SysObj, tbdata.DefaultView, fieldShow(kindStyleReport, 0));

                oBrowse.Esc += new FormBrowse.GridKeyUp_Esc(oBrowse_Esc);
                oBrowse.F5 += new FormBrowse.GridKeyUp_F5(oBrowse_F5);
                oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;

                // The title comes from column bar when the language is V and from bar2 otherwise.
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(commandInfo[(JalroTra.StartupBase.M_LAN.Equals("V")) ? "bar" : "bar2"].ToString());
            }
            else
            {
                // Reruns the shared cmd unchanged. CTRL_R passes the same saved period and filter,
                // so the results match the first load's query.
                dsReport = SysObj.ExcuteReader(cmd);

                DataTable tbdata = dsReport.Tables[0].Copy();
                dsReport.Tables[0].TableName = "tbDetail";                
                tbdata.TableName = "tbDetail";
                // A copy is added because the original tbInfo already belongs to the earlier
                // dsReport, and a DataTable can belong to only one DataSet.
                dsReport.Tables.Add(tbInfo.Copy());

                oBrowse.frmBrw.oBrowse.DataSource = tbdata.DefaultView;
                // Existing summary definitions are cleared first, and then UpdateSumaryFields sets
                // them again for the new data source.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();
            }
            // Only the first load shows the grid. ShowDialog blocks until the grid closes, and
            // then the filter dialog, which was hidden on OK, is closed, ending the run.
            if (isFirstLoad)
            {
                oBrowse.frmBrw.LanguageID = "FXPBCC_1";
                oBrowse.ShowDialog();
                _frmLoc.Close();
            }
        }

        private static void oBrowse_F5(object sender, EventArgs e)
        {
            string tk_kh = string.Empty;
            string tk_cp = string.Empty;
            string ma_dvcs = string.Empty; 

            // If there is no active data record, the three keys stay empty strings and the detail
            // procedure still runs with them.
            DataRecord row = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
            if (row != null)
            {
                DataRowView dr = row.DataItem as DataRowView;
                tk_kh = dr["tk_kh"].ToString();
                tk_cp = dr["tk_cp"].ToString();
                ma_dvcs = dr["ma_dvcs"].ToString();
            }

            SqlCommand cmd = new SqlCommand();

            // This takes the second '|' part of store_proc; a value without '|' makes index 1
            // throw.
            cmd.CommandText = "Exec " + commandInfo["store_proc"].ToString().Split('|')[1] + " @nam, @tuky, @denky, @tk_kh, @tk_cp, @ma_dvcs";
            cmd.Parameters.Add("@nam", System.Data.SqlDbType.Int).Value = g_nam;
            cmd.Parameters.Add("@tuky", System.Data.SqlDbType.Int).Value = g_tuky;
            cmd.Parameters.Add("@denky", System.Data.SqlDbType.Int).Value = g_denky;
            cmd.Parameters.Add("@tk_kh", System.Data.SqlDbType.VarChar, 50).Value = tk_kh;
            cmd.Parameters.Add("@tk_cp", System.Data.SqlDbType.VarChar, 50).Value = tk_cp;
            cmd.Parameters.Add("@ma_dvcs", System.Data.SqlDbType.VarChar, 50).Value = ma_dvcs;

            DataSet ds = SysObj.ExcuteReader(cmd);

            // The detail grid opens only when rows come back; otherwise F5 shows nothing.
            if (ds.Tables[0].Rows.Count > 0)
            {
                oBrowse_ct = new FormBrowse(SysObj, ds.Tables[0].DefaultView, fieldShow(kindStyleReport, 1));

                oBrowse_ct.frmBrw.oBrowse.FieldSettings.AllowEdit = false;

                oBrowse_ct.frmBrw.Title = (JalroTra.StartupBase.M_LAN.Equals("V"))? "Chi tiet" : "Detail";

                oBrowse_ct.frmBrw.LanguageID = "FXPBCC_2";
                
                oBrowse_ct.ShowDialog();
            }
        }

        /// <summary>
        /// Returns 0 for null or for text that does not parse under the current culture; for
        /// example, "abc" gives 0 and "12" gives 12.
        /// </summary>
        static decimal DecimalTryParse(object value)
        {
            decimal result = 0;
            if (value != null) decimal.TryParse(value.ToString(), out result);
            return result;
        }

        public static void oBrowse_Esc(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// The grid's filter is applied to dsReport's tbDetail before the preview and reset
        /// afterwards. The report type is always 1.
        /// </summary>
        public static void oBrowse_F7(object sender, EventArgs e)//in
        {
            ReportManager rptm = new ReportManager(SysObj, commandInfo["rep_file"].ToString(), 1);//mac dinh ma loai bao cao la 1
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsReport, "tbDetail");
            rptm.Preview(dsReport);
            SysFunc.ResetFilter(ref dsReport, "tbDetail");
        }

        /// <summary>
        /// Reads the style box on the still-open filter dialog: the value "0" gives kindReport
        /// false here. It then reruns the query without showing either dialog.
        /// </summary>
        public static void oBrowse_CTRL_R(object sender, EventArgs e)//ve lai theo loai bao cao
        {
            bool kindReport = true;
            if (_frmLoc.cbMau_bc.Value.ToString().Equals("0"))
            {
                kindReport = false;
            }
            CallGridReport(false,
                                g_nam,
                                g_tuky,
                                g_denky,
                                g_strCondition,
                                kindReport);

        }

        /// <summary>
        /// Returns the grid field list from the command row. Language V reads the Vbrowse columns
        /// and any other language reads Ebrowse. Style 1 splits the column on '|' and returns part
        /// 0 for the summary grid or part 1 for detail; for example, "a,b|c,d" gives "a,b" or
        /// "c,d". Style 2 returns the whole column whatever isDetail is, and any other kind returns
        /// an empty string.
        /// </summary>
        public static string fieldShow(int kindReport, int isDetail)
        {
            string result = string.Empty;
            string[] arrField = new string[2];

            // The language here comes from the M_LAN option, upper-cased, so "v" and "V" select
            // the same branch.
            string LAN = (StartUp.SysObj.GetOption("M_LAN")).ToString().ToUpper();
            switch (LAN)
            {
                case "V":                    
                    switch (kindReport)
                    {
                        case 1:
                            arrField = commandInfo["Vbrowse1"].ToString().Split('|');
                            if (isDetail == 0)
                            {
                                result = arrField[0];
                            }
                            else
                            {
                                result = arrField[1];
                            }
                            break;
                        case 2:                            
                            result = commandInfo["Vbrowse2"].ToString();
                            break;
                } 
                break;
                default:
                    switch (kindReport)
                    {
                    case 1:
                        arrField = commandInfo["Ebrowse1"].ToString().Split('|');
                        if (isDetail == 0)
                        {
                            result = arrField[0];
                        }
                        else
                        {
                            result = arrField[1];
                        }
                        break;
                    case 2:
                        result = commandInfo["Ebrowse2"].ToString();
                        break; 
                }
                break;
            }

            return result;
        }
    }
}
