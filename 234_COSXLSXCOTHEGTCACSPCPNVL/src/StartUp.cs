/*
 * Runs the report behind this menu item. Run loads the command information for Menu_Id and shows
 * FormLoc modally. On submit, FormLoc calls CallReport, which saves its arguments in static
 * fields, runs the command's stored procedure through SysObj and shows the first result table in a
 * FormBrowse window. Ctrl+R in the browse window reruns CallReport with the saved arguments.
 * Ctrl+L shows the filter form again so its next submit refreshes the grid. The first CallReport
 * call must have isFirstLoad true, because it creates the command parameters and the browse window
 * that refreshes reuse.
 */
using System;
using System.Windows;
using JalroTra;
using LorlaNor.SM.FormBrowse;
using System.Data.SqlClient;
using System.Data;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows.Controls;
using SmErrorLib;
using SmReport;



namespace COSXLSX.COTHE_GTCACSP_CPNVL
{
    class StartUp : StartupBase
    {

        public static string M_ma_nt0;
        /// <summary>
        /// Created once; parameters are added on the first load, and later refreshes only reassign
        /// their values.
        /// </summary>
        static SqlCommand cmd = new SqlCommand();
        public static DataSet ds = new DataSet();
        /// <summary>
        /// Handed to FormLoc's search grid as its table list.
        /// </summary>
        public static string sqlTableView = "v_cosxlsx-cothegtcacsp_cpnvl";
        /// <summary>
        /// Holds the Closing handler currently attached to the filter form, so it can be detached
        /// before a new one is added.
        /// </summary>
        static CancelEventHandler a;
        /// <summary>
        /// Starts at -1; CallReport sets it to 0 or 1.
        /// </summary>
        private static int KindStyleReport = -1;
        static LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        static public DataTable dtInfo = null;
        static public DataRow CommandInfo;
        public static DateTime ngayKy1 = DateTime.Now;
        public static DateTime StartDate = DateTime.Parse("2014-01-01");
        public static int nam = 0, ky = 0;
        public static string Title = "";
        
        static FormLoc _frmLoc;
        static string strstore;
       
        /// <summary>
        /// These g_ fields keep the last arguments passed to CallReport, so Ctrl+R can repeat the
        /// query without the filter form.
        /// </summary>
        static bool g_kindReport;

        static string g_filter;
        static string g_ma_sp;
        static string g_doi_tuong_gt;
        static string g_so_lsx;
        static string g_ma_bpht;
        static string g_ma_dvcs;
        
        public override void Run()
        {
            Namespace = "COSXLSX.COTHE_GTCACSP_CPNVL";
            try
            {
                StartUp.M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                // When no command information is found, no form is shown and Run simply returns.
                CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);
                if (CommandInfo != null)
                {
                    _frmLoc = new FormLoc();
                    LorlaNor.SysFunc.LoadIcon(_frmLoc);
                    // The title comes from the bar or bar2 column, depending on the language, and
                    // is passed through Cat_Dau.
                    StartUp.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                    _frmLoc.Title = Title;
                    // Blocks until the filter form closes; the browse window is opened from inside
                    // this dialog by CallReport.
                    _frmLoc.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                // Any failure during setup is reported in a message box.
                MessageBox.Show(ex.Message);
            }
        }

        public static void CallReport(bool isFirstLoad, string ma_sp, string so_lsx, string ma_bpht, string ma_dvcs,
           string filter, bool kindReport)
        {
            g_filter = filter;           
            g_kindReport = kindReport;
            g_ma_sp = ma_sp;
            g_so_lsx = so_lsx;
            g_ma_bpht = ma_bpht;
            g_ma_dvcs = ma_dvcs;
            
            strstore = CommandInfo["store_proc"].ToString();
            // A true kindReport selects template 0 (Vbrowse1 or Ebrowse1) and a false one selects
            // template 1.
            KindStyleReport = kindReport ? 0 : 1;
            string sbrw = GetTableShow(KindStyleReport, false);
            try
            {
                if (isFirstLoad)
                {

                    // Parameters are added only in this branch; the refresh branch looks them up
                    // by name, so it depends on this branch having run once.
                    cmd.CommandText = "EXEC @store @nam, @thang, @ma_sp, @so_lsx, @ma_bpht, @ma_dvcs";
                    cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = strstore;
                    cmd.Parameters.Add("@nam", SqlDbType.Int).Value = nam;
                    cmd.Parameters.Add("@thang", SqlDbType.Int).Value = ky;
                    cmd.Parameters.Add("@ma_sp", SqlDbType.VarChar).Value = ma_sp;
                    cmd.Parameters.Add("@so_lsx", SqlDbType.VarChar).Value = so_lsx;
                    cmd.Parameters.Add("@ma_bpht", SqlDbType.VarChar).Value = ma_bpht;
                    cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;
                    ds = SysObj.ExcuteReader(cmd);
                    // The browse window is built only when at least one result table comes back.
                    if (ds != null && ds.Tables.Count > 0)
                    {
                        ds.Tables[0].TableName = "TableCT";
                        oBrowse = new FormBrowse(SysObj, ds.Tables["TableCT"].DefaultView, sbrw);
                        oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                        oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                        oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                        oBrowse.frmBrw.Title = Title;
                        // Rows whose ftag column is "0" get a separate row colour.
                        oBrowse.SetRowColorByTag("ftag", "0");
                    }
                    
                }
                else
                {
                    // A refresh does nothing when there is no earlier data set.
                    if (ds == null) return;
                    cmd.Parameters["@nam"].Value = nam;
                    cmd.Parameters["@thang"].Value = ky;
                    cmd.Parameters["@ma_sp"].Value = ma_sp;
                    cmd.Parameters["@so_lsx"].Value = so_lsx;
                    cmd.Parameters["@ma_bpht"].Value = ma_bpht;
                    cmd.Parameters["@ma_dvcs"].Value = ma_dvcs;
                    
                    ds.Tables.Clear();
                    ds = SysObj.ExcuteReader(cmd);
                    ds.Tables[0].TableName = "TableCT";
                    if (ds != null && ds.Tables.Count > 0)
                    {
                        oBrowse.frmBrw.oBrowse.DataSource = ds.Tables["TableCT"].DefaultView;
                        oBrowse.frmBrw.Title = Title;
                        // Old summaries are cleared so that UpdateSumaryFields rebuilds them for
                        // the new rows.
                        oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                        oBrowse.UpdateSumaryFields();
                        oBrowse.SetActiveRecord();
                    }
                }
                // ShowDialog blocks until the browse window closes. The hiding handler is then
                // detached so the filter form really closes, which ends Run's dialog.
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "COSXLSX.COTHE_GTCACSP_CPNVL_1";
                    oBrowse.ShowDialog();
                    _frmLoc.Closing -= a;
                    _frmLoc.Close();
                }
            }
            catch (Exception ex)
            {

                // Errors from the query or the grid are passed to ErrorLog instead of being
                // rethrown.
                ErrorLog.CatchMessage(ex);
            }


        }

        /// <summary>
        /// Shows the filter form again with isFirstLoad false, so its next submit refreshes the
        /// open grid. The previous Closing handler is replaced by one that cancels the close and
        /// hides the form, which keeps it reusable.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = Visibility.Visible;
            _frmLoc.txtNam.Focus();
            _frmLoc.Closing -= a;
            a = (ss, ee) =>
            {
                ee.Cancel = true;
                _frmLoc.Visibility = Visibility.Hidden;
            };

            _frmLoc.Closing += a;
        }

        /// <summary>
        /// Picks the column layout string from the command information by language and template,
        /// e.g. language "E" with template 1 gives Ebrowse2; any other template number returns an
        /// empty string.
        /// </summary>
        private static string GetTableShow(int mau_bc, bool isDetail)
        {
            string vbrowse = string.Empty;
            switch (M_LAN)
            {
                case "V":
                    switch (mau_bc)
                    {
                        case 0:
                            vbrowse = CommandInfo["Vbrowse1"].ToString();
                            break;
                        case 1:
                            vbrowse = CommandInfo["Vbrowse2"].ToString();
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    switch (mau_bc)
                    {
                        case 0:
                            vbrowse = CommandInfo["Ebrowse1"].ToString();
                            break;
                        case 1:
                            vbrowse = CommandInfo["Ebrowse2"].ToString();
                            break;
                        default:
                            break;
                    }
                    break;
            }
            return vbrowse;
        }

        /// <summary>
        /// Reruns the query with the saved arguments and the current static nam and ky.
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            CallReport(false, g_ma_sp, g_so_lsx, g_ma_bpht, g_ma_dvcs, g_filter, g_kindReport);
        }

        private static void oBrowse_Esc(object sender, EventArgs e)
        {
            oBrowse.frmBrw.Close();
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                Application.Current.Shutdown();
        }

        private static decimal DecimalTryParse(object value)
        {
            decimal rs = 0;
            if (value != null)
                decimal.TryParse(value.ToString(), out rs);

            return rs;

        }

    }
}
