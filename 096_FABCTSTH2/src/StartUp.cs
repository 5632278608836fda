/*
 * Runs a report command: Run loads the command row and system options, builds a one-row filter
 * table with year and period, and shows the filter form modally. CallReport executes the command's
 * stored procedure with the filter values and stores a header table plus the detail rows in
 * DataSourceReport. On the first load it opens a browse grid wired to F7 (print), Ctrl+R (refresh)
 * and Ctrl+L (reopen filter). Later refreshes reuse that grid, rebuilding its layout, footer sums
 * and data source. Static fields carry the form, browse, group and report style between these
 * handlers, so a first-load CallReport must come before any refresh or print.
 */
using System;
using System.Data;
using System.Windows;
using System.Diagnostics;
using System.ComponentModel;
using System.Data.SqlClient;
using JalroTra;
using JalroTra.ControlLib;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmReport;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using SmErrorLib;

namespace FABCTSTH2
{
    public partial class StartUp : StartupBase
    {        
        private static FrmFilter _Form;
        /// <summary>
        /// Set false when the filter form opens and true once the browse dialog returns; the
        /// Closing handler added by Ctrl+L reads it to decide whether to cancel a close.
        /// </summary>
        private static bool browseClosed;
        private static FormBrowse oBrowse;
        private static string _inGroup;

        public static DataSet DataSourceReport = new DataSet();
        public static DataSet dsGlbk2 = new DataSet();

        public static DataRow CommandInfo;

        /// <summary>
        /// Report style from the latest CallReport, -1 until one has run; it selects the grid
        /// columns, the refresh layout and the print template.
        /// </summary>
        private static int KindStyleReport = -1;

        private static int nYear = DateTime.Now.Year;
        private static int nKy = DateTime.Now.Month;
        public static DateTime M_ngay_ct0 ;
        public static string M_IP_TIEN;
        public static string M_IP_TIEN_NT;
        public static string M_ma_nt0;

        public static string Title = "";
        public static string TableList = "v_dmts";

        private static SqlCommand cmd = new SqlCommand();

        public override void Run()
        {   
            Namespace = "FABCTSTH2";
            
            // This row supplies title, title2, store_proc and rep_file used further down.
            CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
           
            if (CommandInfo == null)
            {
                ExMessageBox.Show(270, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                // Shutdown only when not hosted by ZalnoVel.
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
                return;
            }

            M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
            M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
            //Khoi tao datatable cho form
            DataTable dt = new DataTable("Filter");
            dt.Columns.Add("nam", typeof(int));
            dt.Columns.Add("ky", typeof(int));
            // The filter row takes the year from the current clock but the period from system
            // variable M_THANG1; the table becomes the form's DataContext.
            DataRow dr = dt.NewRow();
            dr["nam"] = nYear;
            dr["ky"] = SysObj.GetSysVar("M_THANG1");
            dt.Rows.Add(dr);

            if (CommandInfo != null)
            {
                _Form = new FrmFilter();
                browseClosed = false;
                _Form.LoadIcon();

                _Form.DataContext = dt;
                _Form.BindingSysObj = SysObj;
                // M_LAN equal to "V" picks title, any other value picks title2.
                _Form.Title = M_LAN.Equals("V") ? CommandInfo["title"].ToString().Cat_Dau() : CommandInfo["title2"].ToString().Cat_Dau();
                _Form.ShowDialog();
            }
        }

        public StartUp()
        {
        }

        /// <summary>
        /// Values are set as column defaults, so the single NewRow picks them all up without
        /// assigning fields. Ky is zero-padded only when shorter than two characters: 3 gives "03",
        /// 12 stays "12".
        /// </summary>
        public static DataTable CreateTableInfo(object nam, object ky, object dau_cuoi)
        {
            var TableInfo = new DataTable();
            TableInfo.TableName = "tbInfo";

            var columnNam = new DataColumn("Nam", typeof(string));
            columnNam.DefaultValue = nam;
            TableInfo.Columns.Add(columnNam);

            var columnKy = new DataColumn("Ky", typeof(string));
            columnKy.DefaultValue = (ky.ToString().Length >= 2 ? ky.ToString() : "0" + ky.ToString());
            TableInfo.Columns.Add(columnKy);

            var columnDau_cuoi = new DataColumn("Dau_cuoi", typeof(string));
            columnDau_cuoi.DefaultValue = dau_cuoi;
            TableInfo.Columns.Add(columnDau_cuoi);

            var nR = TableInfo.NewRow();
            TableInfo.Rows.Add(nR);

            return TableInfo;
        }
        
        public static void CallReport(bool isFirstLoad, object Nam, object Ky, object Dau_Cuoi, string ma_bp, string group,string DkLoc, int mau_bc)
        {
            try
            {
                _inGroup = group;
                cmd = new System.Data.SqlClient.SqlCommand();
                // The procedure name is concatenated from CommandInfo, while the six filter values
                // travel as typed parameters in this fixed order.
                cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString() + " @nNam,@nKy,@nDau_Cuoi,@ma_bp,@sDkLoc,@inGroup";
                cmd.Parameters.Add("@nNam", System.Data.SqlDbType.Int).Value = Nam;
                cmd.Parameters.Add("@nKy", System.Data.SqlDbType.Int).Value = Ky;
                cmd.Parameters.Add("@nDau_Cuoi", System.Data.SqlDbType.Int).Value = Dau_Cuoi;
                cmd.Parameters.Add("@ma_bp", System.Data.SqlDbType.VarChar).Value = ma_bp;
                cmd.Parameters.Add("@sDkLoc", System.Data.SqlDbType.NVarChar).Value = DkLoc;
                cmd.Parameters.Add("@inGroup", System.Data.SqlDbType.NVarChar).Value = _inGroup;

                DataTable dt = new DataTable();
                if (isFirstLoad)
                {
                    dt = SysObj.ExcuteReader(cmd).Tables[0];
                    KindStyleReport = mau_bc;

                    // A fresh DataSet on every call means Print only ever sees the latest result,
                    // with tbInfo first and tbDetail second.
                    DataSourceReport = new DataSet();
                    dt.TableName = "tbDetail";
                    DataSourceReport.Tables.Add(CreateTableInfo(Nam, Ky, Dau_Cuoi).Copy());
                    DataSourceReport.Tables.Add(dt.Copy());

                    // The grid shows dt.DefaultView with columns chosen by style and group; the
                    // Ctrl+L handler is attached through the GridKeyUp_CTRL_R delegate type.
                    oBrowse = new FormBrowse(SysObj, dt.DefaultView, GetTableShow(KindStyleReport, group));
                    oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                    oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = M_LAN.Equals("V") ? CommandInfo["title"].ToString().Cat_Dau() : CommandInfo["title2"].ToString().Cat_Dau();
                }
                else
                {
                    KindStyleReport = mau_bc;
                    dt = SysObj.ExcuteReader(cmd).Tables[0];

                    DataSourceReport = new DataSet();
                    dt.TableName = "tbDetail";
                    DataSourceReport.Tables.Add(CreateTableInfo(Nam, Ky, Dau_Cuoi).Copy());
                    DataSourceReport.Tables.Add(dt.Copy());

                    // Old layouts are cleared before the new one is added, so a changed style or
                    // group changes the visible columns.
                    oBrowse.DataGrid.FieldLayouts.Clear();

                    FieldLayout myfieldlayout = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, GetTableShow(KindStyleReport, _inGroup), dt);
                    
                    oBrowse.DataGrid.FieldLayouts.Add(myfieldlayout);

                    //Su ly footer
                    SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, GetTableShow(KindStyleReport, _inGroup));

                    oBrowse.DataGrid.DataSource = dt.DefaultView;

                    // Summary definitions are cleared before UpdateSumaryFields so footer totals
                    // are rebuilt for the new rows, not stacked on the old ones.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();

                    //Dialog focus grid
                    oBrowse.SetActiveRecord();
                }

                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "FABCTSTH2_1";
                    // ShowDialog blocks until the browse closes; Ctrl+R refreshes and F7 prints
                    // all run inside this call.
                    oBrowse.ShowDialog();

                    // With the browse closed, a Closing handler attached by Ctrl+L lets this close
                    // through.
                    browseClosed = true;
                    _Form.Close();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so a failed refresh leaves the grid showing
                // its previous data.
                ErrorLog.CatchMessage(ex);
            }
        }

        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // Marks the filter form as no longer on its first load and shows it again over the
            // browse.
            _Form.isFirstLoad = false;
            _Form.Visibility = Visibility.Visible;

            // Focus is deferred at Background priority so it runs after the form has been shown
            // and laid out.
            _Form.Dispatcher.BeginInvoke(new Action(delegate()
            {
                _Form.txtNam.Focus();
            }), System.Windows.Threading.DispatcherPriority.Background);

            // Each Ctrl+L attaches another handler; while the browse is open, closing the form
            // only hides it so it can be shown again.
            _Form.Closing += delegate(object ss, System.ComponentModel.CancelEventArgs ee)
            {
                if (browseClosed) return;
                ee.Cancel = true;
                _Form.Visibility = Visibility.Hidden;
            };
        }

        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Rereads the current filter controls and reruns the report with the stored group and
            // style, taking the refresh branch.
            CallReport(false, _Form.txtNam.Value, _Form.txtKy.Value, _Form.txtDaukyCuoiky.Value, _Form.txtBpTS.Text.Trim(), _inGroup, _Form.GetStringCondition(), KindStyleReport);
        }

        #region Function show report

        static void oBrowse_F7(object sender, EventArgs e)
        {
            Print();
        }

        private static void Print()
        {
            // The template comes from rep_file combined with the current style.
            ReportManager rm = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);

            // Only rows passing the grid's current filter are copied into tbDetail for the
            // preview; ResetFilter then undoes that filter on DataSourceReport.
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "tbDetail");
            rm.Preview(DataSourceReport);

            SysFunc.ResetFilter(ref DataSourceReport, "tbDetail");
        }

        #endregion

        /// <summary>
        /// Returns 0 for null or for text that decimal.TryParse rejects, e.g. "abc" gives 0 and
        /// "12.5" gives 12.5 under the current culture.
        /// </summary>
        private static decimal DecimalTryParse(object value)
        {
            decimal result = 0;

            if (value != null)
                decimal.TryParse(value.ToString(), out result);

            return result;
        }
    }
}
