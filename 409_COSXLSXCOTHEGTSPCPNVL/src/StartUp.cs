/*
 * Runs the report. Run loads the command's configuration row for the menu id and shows FormLoc
 * modally. FormLoc's OK calls CallReport, which executes the configured stored procedure and, on
 * the first load, opens a FormBrowse grid modally over the result. The last call's arguments are
 * kept in static g_ fields, so the browse form's CTRL_R event can rerun the query. CTRL_L shows
 * the filter form again with isFirstLoad false, so its next OK refreshes the open grid through the
 * same SqlCommand. All state is static and shared by the filter form, the grid and these handlers.
 */
using Infragistics.Windows.DataPresenter;
using Microsoft.Win32;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using JalroTra;
using SysLib;
using System;
using System.ComponentModel;
using System.Data;
using System.Data.Odbc;
using System.Diagnostics;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
namespace COSXLSX.COTHE_GTSP_CPNVL
{
	internal class StartUp : StartupBase
	{
        public static string M_ma_nt0;
       
        private static FormBrowse oBrowse;
        public static string Title = "";
        public static DataTable dtInfo;
        public static DataRow CommandInfo;

        /// <summary>
        /// One command object is reused. Parameters are added on the first load and only reassigned
        /// on refresh, so a refresh relies on an earlier first load.
        /// </summary>
        private static SqlCommand cmd = new SqlCommand();
        public static DataSet ds = new DataSet();
        /// <summary>
        /// View name handed to FormLoc's search grid as its table list.
        /// </summary>
        public static string sqlTableView = "v_cosxlsx-cothegtsp_cpnvl";

        public static DateTime ngayKy1;
        public static DateTime StartDate;

        public static int nam;
        public static int ky;

        /// <summary>
        /// Set to 0 when kindReport is true and 1 otherwise. GetTableShow uses it to choose the
        /// column layout.
        /// </summary>
        private static int KindStyleReport = -1;

        private static FormLoc _frmLoc;
        /// <summary>
        /// Stays false while the grid is open. The Closing handler attached in oBrowse_CTRL_L
        /// cancels filter-form closes until this becomes true.
        /// </summary>
        private static bool browseClosed;
        private static string strstore;

        /// <summary>
        /// The g_ fields keep the last CallReport arguments so oBrowse_CTRL_R can repeat the same
        /// query.
        /// </summary>
        private static bool g_kindReport;
        private static string g_filter;
        private static string g_ma_sp;
        private static string g_doi_tuong_gt;
        private static string g_so_lsx;
        private static string g_ma_bpht;
        private static string g_ma_dvcs;

        public override void Run()
        {
            StartupBase.Namespace = "COSXLSX.COTHE_GTSP_CPNVL";
            try
            {
                M_ma_nt0 = StartupBase.SysObj.GetOption("M_MA_NT0").ToString();
                

                // When no command row is found, nothing is shown and Run simply returns. Any
                // exception during setup is shown in a message box.
                CommandInfo = LorlaNor.SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id);
                if (CommandInfo != null)
                {
                    _frmLoc = new FormLoc();
                    browseClosed = false;
                    LorlaNor.SysFunc.LoadIcon(_frmLoc);
                    // The title comes from bar for language "V" and bar2 otherwise, passed through
                    // Cat_Dau.
                    Title = LorlaNor.SysFunc.Cat_Dau(StartupBase.M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                    _frmLoc.Title = Title;
                    // Blocks until the filter form really closes, so the whole report cycle (OK,
                    // grid, refreshes) runs inside this call.
                    _frmLoc.ShowDialog();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        public static void CallReport(bool isFirstLoad, string ma_sp, string doi_tuong_gt, string so_lsx, string ma_bpht,
		    string ma_dvcs, string filter, bool kindReport)
        {
            g_filter = filter;
            g_kindReport = kindReport;
            g_ma_sp = ma_sp;
            g_doi_tuong_gt = doi_tuong_gt;
            g_so_lsx = so_lsx;
            g_ma_dvcs = ma_dvcs;
            g_ma_bpht = ma_bpht;
            // The store_proc column of the command row names the procedure to execute.
            strstore = CommandInfo["store_proc"].ToString();
            KindStyleReport = (kindReport ? 0 : 1);
            string tableShow = GetTableShow(KindStyleReport,false);
            try
            {
                if (isFirstLoad)
                {
                    // The procedure name travels as the @store parameter. The other seven
                    // arguments follow in a fixed order: year, period, product, object type,
                    // production order, department and unit.
                    cmd.CommandText = "EXEC @store @nam, @thang, @ma_sp, @doi_tuong_gt, @so_lsx, @ma_bpht, @ma_dvcs";

                    cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = strstore;
                    cmd.Parameters.Add("@nam", SqlDbType.Int).Value = nam;
                    cmd.Parameters.Add("@thang", SqlDbType.Int).Value = ky;
                    cmd.Parameters.Add("@ma_sp", SqlDbType.VarChar).Value = ma_sp;
                    cmd.Parameters.Add("@doi_tuong_gt", SqlDbType.Char).Value = doi_tuong_gt;
                    cmd.Parameters.Add("@so_lsx", SqlDbType.VarChar).Value = so_lsx;
                    cmd.Parameters.Add("@ma_bpht", SqlDbType.VarChar).Value = ma_bpht;
                    cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;


                    ds = StartupBase.SysObj.ExcuteReader(cmd);
                    
                    if (ds != null && ds.Tables.Count > 0)
                    {
                        ds.Tables[0].TableName = "TableCT";
						// Sums sl_nk over all returned rows for the grid title. For example, rows
						// of 2.5 and 3 give "(Sl sp nk: 5.5)".
						decimal sl_sp_nk = ds.Tables[0].AsEnumerable().Sum(x => x.Field<decimal>("sl_nk"));
                        oBrowse = new FormBrowse(StartupBase.SysObj, ds.Tables["TableCT"].DefaultView, tableShow);
                       
                        // Wires the grid's refresh and filter keys to the static handlers below.
                        oBrowse.CTRL_R += (s, e1) => oBrowse_CTRL_R(s, e1);

                        oBrowse.CTRL_L += (s, e1) => oBrowse_CTRL_L(s, e1);
                         
                        // The result grid is read-only.
                        oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                            
                        oBrowse.frmBrw.Title = StartUp.Title + " (Sl sp nk: " + sl_sp_nk.ToString() + ")";
                    }
                }
                else
                {
                    // Refresh path: @store keeps the value set on the first load, and only the
                    // filter values are reassigned.
                    if (ds == null)
                        return;
                    cmd.Parameters["@nam"].Value = nam;
                    cmd.Parameters["@thang"].Value = ky;
                    cmd.Parameters["@ma_sp"].Value = ma_sp;
                    cmd.Parameters["@doi_tuong_gt"].Value = doi_tuong_gt;
                    cmd.Parameters["@so_lsx"].Value = so_lsx;
                    cmd.Parameters["@ma_bpht"].Value = ma_bpht;
                    cmd.Parameters["@ma_dvcs"].Value = ma_dvcs;
                    
                    // Old tables are cleared before the dataset is replaced by the new result.
                    ds.Tables.Clear();
                    ds = StartupBase.SysObj.ExcuteReader(cmd);
                    
                    ds.Tables[0].TableName = "TableCT";
                    decimal sl_sp_nk = ds.Tables[0].AsEnumerable().Sum(x => x.Field<decimal>("sl_nk"));

                    if (ds != null && ds.Tables.Count > 0)
                    {
                        // Rebinds the open grid to the new rows. It clears the old summary
                        // definitions before UpdateSumaryFields rebuilds the totals, then restores
                        // an active record.
                        oBrowse.frmBrw.oBrowse.DataSource = ds.Tables["TableCT"].DefaultView;
                        oBrowse.frmBrw.Title = StartUp.Title + " (Sl sp nk: " + sl_sp_nk.ToString() + ")";
                        oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();

                       
                        oBrowse.UpdateSumaryFields();
                        oBrowse.SetActiveRecord();
                    }
                }

                // Only the first load shows the grid. ShowDialog blocks until the grid closes;
                // then browseClosed lets _frmLoc.Close succeed, which ends Run's ShowDialog.
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "COSXLSX.COTHE_GTSP_CPNVL_1";
                    oBrowse.ShowDialog();
                    browseClosed = true;
                    _frmLoc.Close();
                }
    
            }
            catch (Exception ex)
            {
                // Errors are passed to ErrorLog.CatchMessage and not rethrown, so a failed run
                // leaves the current grid and dataset as they were.
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// isFirstLoad becomes false, so OK refreshes the open grid instead of building a new one.
        /// While the grid is open, closing the filter form only hides it, so it can be reused.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = System.Windows.Visibility.Visible;
            _frmLoc.txtNam.Focus();
            _frmLoc.Closing += (object ss, CancelEventArgs ee) =>
            {
                if (browseClosed) return;
                ee.Cancel = true;
                _frmLoc.Visibility = System.Windows.Visibility.Hidden;
            };
        }

        /// <summary>
        /// Picks one of four layout strings from the command row by language and kind. For example,
        /// "V" with 0 gives Vbrowse1, and another language with 1 gives Ebrowse2. Any other kind
        /// returns an empty string.
        /// </summary>
        private static string GetTableShow(int mau_bc, bool isDetail)
        {
            string tableShow = string.Empty;
			switch (M_LAN)
            {
                case "V":
                    switch (mau_bc)
                    {
                        case 0:
                            tableShow = CommandInfo["Vbrowse1"].ToString();
                            break;
                        case 1:
                            tableShow = CommandInfo["Vbrowse2"].ToString();
                            break;
                    }
                    break;
                default:
                    switch (mau_bc)
                    {
                        case 0:
                            tableShow = CommandInfo["Ebrowse1"].ToString();
                            break;
                        case 1:
                            tableShow = CommandInfo["Ebrowse2"].ToString();
                            break;
                    }
                    break;
            }
            return tableShow;
        }
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Reruns with the stored arguments and the current static nam and ky, passing false so
            // the open grid is refreshed in place.
            StartUp.CallReport(false, g_ma_sp, g_doi_tuong_gt, g_so_lsx, g_ma_bpht, g_ma_dvcs, g_filter, g_kindReport);
        }

        private static void oBrowse_Esc(object sender, EventArgs e)
        {
            // Closes the grid, then shuts the application down unless the current process is named
            // ZalnoVel.
            oBrowse.frmBrw.Close();
            if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
        }

        private static decimal DecimalTryParse(object value)
        {
            // Returns 0 for null or for text that decimal.TryParse rejects, such as "abc".
            decimal kq = 0;
            if (value != null)
                decimal.TryParse(value.ToString(), out kq);
            return kq;

        }
    }
}
