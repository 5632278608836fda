/*
 * Runs a single report module. Run loads the command row for the menu id, the period date and the
 * currency option, then shows FormLoc modally and exits the process once it closes. FormLoc's OK
 * calls CallReport. The first call builds a command that executes the stored procedure named in
 * the command row, then wraps its second result table in a modal FormBrowse. In the browse, Ctrl+R
 * reruns with the saved g_ values, Ctrl+L reopens FormLoc for new filters, and F7 prints. The
 * static cmd, ds and oBrowse are shared between calls, so the first call must pass isFirstLoad
 * true.
 */
using Infragistics.Windows.DataPresenter;
using JalroTra;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmReport;
using System;
using System.Data;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Data.SqlClient;

namespace COSXLSX.COBCDMNVL
{
    class StartUp : StartupBase
    {
        public static string Title = "";
        /// <summary>
        /// Parameters are added to this command only on the first load; later calls reassign their
        /// values by name.
        /// </summary>
        private static SqlCommand cmd = new SqlCommand();
        public static DataSet ds = new DataSet();
        public static string sqlTableView = "v_cosxlsx-cobcdmnvl";
        private static FormBrowse oBrowse;
        public static DataTable dtInfo;
        private static DataRow CommandInfo;
        public static DateTime ngayKy1;
        private static FormLoc _frmLoc;
        /// <summary>
        /// False while the browse is open. The Closing handler attached in oBrowse_CTRL_L cancels
        /// FormLoc's close and hides it until this becomes true.
        /// </summary>
        private static bool browseClosed;
        public static string M_ma_nt0;
        private static string strstore;

        /// <summary>
        /// The last arguments given to CallReport, kept so Ctrl+R can rerun the query without the
        /// form.
        /// </summary>
        private static int g_nam, g_thang;
        private static string g_nhom, g_so_lsx, g_ma_bpht, g_ma_sp, g_filter;
        public override void Run()
        {
            Namespace = "COSXLSX.COBCDMNVL";
            try
            {
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);

                // A non-DateTime value throws here, and the message is shown by the catch below.
                ngayKy1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();

                dtInfo = new DataTable();
                dtInfo.TableName = "TbInfo";
                dtInfo.Columns.Add("StartDate");
                dtInfo.Columns.Add("EndDate");

                // Without a command row for the menu id, no form is shown and Run simply returns.
                if (CommandInfo != null)
                {
                    _frmLoc = new FormLoc();
                    browseClosed = false;
                    Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                    _frmLoc.Title = Title;
                    _frmLoc.ShowDialog();
                    // Reached only after FormLoc really closes, either through Cancel before any
                    // browse exists or through CallReport closing it after the browse ends.
                    Environment.Exit(0);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        public static void CallReport(bool isFirstLoad, int nam, int ky, string so_lsx, string ma_bpht, string ma_sp, string filter, string nhom)
        {
            g_nam = nam; g_thang = ky; g_so_lsx = so_lsx; g_ma_bpht = ma_bpht; g_ma_sp = ma_sp;
            g_filter = filter; g_nhom = nhom;
            // The procedure name is read from the command row on every call.
            strstore = CommandInfo["store_proc"].ToString();
            string tableBrowse = GetTableShow(nhom);
            try
            {
                if (isFirstLoad)
                {
                    // T-SQL accepts EXEC with a variable holding the procedure name, so the name
                    // travels as @store. The other values are passed by position in this order.
                    cmd.CommandText = "EXEC @store @nam, @ky, @so_lsx, @ma_bpht, @ma_sp, @Nhom, @filter";
                    cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = strstore;
                    cmd.Parameters.Add("@nam", SqlDbType.Char).Value = nam;
                    cmd.Parameters.Add("@ky", SqlDbType.Char).Value = ky;
                    cmd.Parameters.Add("@so_lsx", SqlDbType.Char).Value = so_lsx;
                    cmd.Parameters.Add("@ma_bpht", SqlDbType.NVarChar).Value = ma_bpht;
                    cmd.Parameters.Add("@ma_sp", SqlDbType.NVarChar).Value = ma_sp;
                    cmd.Parameters.Add("@Nhom", SqlDbType.NVarChar).Value = nhom;
                    cmd.Parameters.Add("@filter", SqlDbType.NVarChar).Value = filter;

                    ds = Sql.ExcuteReader(cmd);
                    if (ds != null && ds.Tables.Count > 0)
                    {
                        // The first result table is named TableTong and the second tbDetail. Only
                        // tbDetail is shown in the browse, but the whole dataset goes to the
                        // printed report.
                        ds.Tables[0].TableName = "TableTong";
                        ds.Tables[1].TableName = "tbDetail";

                        oBrowse = new FormBrowse(SysObj, ds.Tables["tbDetail"].DefaultView, tableBrowse);
                        oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                        // The Ctrl+L event uses the Ctrl+R delegate type.
                        oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                        oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                        // The browse grid is read-only.
                        oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                        oBrowse.frmBrw.Title = Title;
                    }
                }
                else
                {
                    // The refresh path reuses the parameters and the browse created on the first
                    // load.
                    if (ds == null) return;
                    cmd.Parameters["@nam"].Value = nam;
                    cmd.Parameters["@ky"].Value = ky;
                    cmd.Parameters["@so_lsx"].Value = so_lsx;
                    cmd.Parameters["@ma_bpht"].Value = ma_bpht;
                    cmd.Parameters["@ma_sp"].Value = ma_sp;
                    cmd.Parameters["@Nhom"].Value = nhom;
                    cmd.Parameters["@filter"].Value = filter;

                    ds.Tables.Clear();
                    ds = Sql.ExcuteReader(cmd);
                    ds.Tables[0].TableName = "TableTong";
                    ds.Tables[1].TableName = "tbDetail";
                    if (ds != null && ds.Tables.Count > 0)
                    {
                        // The layout is rebuilt from tableBrowse because a new nhom can select a
                        // different layout for the new columns.
                        oBrowse.frmBrw.oBrowse.FieldLayouts.Clear();
                        FieldLayout fl = SysFunc.CreateFieldLayout(SysObj, oBrowse.frmBrw.oBrowse as BasicGridView, tableBrowse, ds.Tables["tbDetail"]);
                        oBrowse.frmBrw.oBrowse.FieldLayouts.Add(fl);
                        // Create Sum
                        SysFunc.CreateSumFieldList(SysObj, oBrowse.frmBrw.oBrowse as BasicGridView, tableBrowse);
                        oBrowse.frmBrw.oBrowse.DataSource = ds.Tables["tbDetail"].DefaultView;
                        oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                        
                        oBrowse.UpdateSumaryFields();
                        oBrowse.SetActiveRecord();
                    }                    
                }
                // Both paths add a one-row TableInfo holding the year and period, so it is part of
                // the dataset Print sends to the report.
                ds.Tables.Add(CreateTableInfo(nam, ky));
                
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "COSXLSX.COBCDMNVL_1";
                    // Blocks until the browse closes. browseClosed is then set so the Closing
                    // handler lets FormLoc actually close, which ends its ShowDialog in Run.
                    oBrowse.ShowDialog();
                    browseClosed = true;
                    _frmLoc.Close();
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
        
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // The next OK on the form takes the refresh path of CallReport.
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = Visibility.Visible;
            _frmLoc.txtNam.Focus();
            // While the browse is open, closing the form (Cancel or Esc) is cancelled and the form
            // is hidden, returning the user to the browse.
            _frmLoc.Closing += (ss, ee) =>
            {
                if (browseClosed) return;
                ee.Cancel = true;
                _frmLoc.Visibility = Visibility.Hidden;
            };
        }

        static void oBrowse_F7(object sender, EventArgs e)
        {
            Print();
        }

        private static void Print()
        {
            // The report file name comes from the command row's rep_file column.
            ReportManager report = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), 0);
            // The browse's filtered rows are copied into TableCT for the preview, and the filter
            // on that table is reset afterwards.
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref ds, "TableCT");
            report.Preview(ds);
            SysFunc.ResetFilter(ref ds, "TableCT");
        }

        private static string GetTableShow(string nhom)
        {
            // The column holds two layout names separated by '|'. nhom "1" takes the first, and
            // any other value, including empty, takes the second. For example, "a|b" gives "a" for
            // "1" and "b" for "2".
            string result = M_LAN == "V" ? CommandInfo["Vbrowse1"].ToString() : CommandInfo["ebrowse1"].ToString();
            switch (nhom)
            {
                case "1":
                    result = result.Split('|')[0];
                    break;
                default:
                    result = result.Split('|')[1];
                    break;
            }
            return result;
        }

        /// <summary>
        /// The column default values fill the single row. For example, ky 3 and nam 2024 produce
        /// one row with ky=3 and nam=2024.
        /// </summary>
        public static DataTable CreateTableInfo(int nam, int ky)
        {
            DataTable result = new DataTable();
            result.TableName = "TableInfo";
            DataColumn myDataColumn;

            myDataColumn = new DataColumn("ky", typeof(Int32));
            myDataColumn.DefaultValue = ky;
            result.Columns.Add(myDataColumn);

            myDataColumn = new DataColumn("nam", typeof(Int32));
            myDataColumn.DefaultValue = nam;
            result.Columns.Add(myDataColumn);

            DataRow dr = result.NewRow();
            result.Rows.Add(dr);

            return result;
        }

        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Reruns with the same filter text, so the browse shows fresh data for unchanged
            // criteria.
            CallReport(false, g_nam, g_thang, g_so_lsx, g_ma_bpht, g_ma_sp, g_filter, g_nhom);
        }

        static void oBrowse_Esc(object sender, EventArgs e)
        {
            oBrowse.frmBrw.Close();
            // The application is shut down only when the process name is not "ZalnoVel".
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                Application.Current.Shutdown();
        }

        private static decimal DecimalTryParse(object value)
        {
            decimal temp = 0;
            // Null or unparsable input yields 0.
            if (value != null) decimal.TryParse(value.ToString(), out temp);
            return temp;
        }
    }
}
