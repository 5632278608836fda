/*
 * Runs one report command. Run reads system options and the menu's command row, then shows
 * FrmFilter modally. The filter's OK calls CallReport, which executes the stored procedure named
 * in the command row and appends a one-row info table. On first load it also opens a browse window
 * whose keys are wired here: F7 previews the report, Ctrl+R reruns with the filter's current
 * values, and Ctrl+L reshows the filter. Static fields carry the state between these calls: the
 * reused SqlCommand, the latest DataSet, the filter form, the browse window and browseClosed. Run
 * must come first because every later step reads CommandInfo, and a first load must precede any
 * rerun because the rerun reuses cmd's parameters and oBrowse.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using JalroTra;

using System.Windows;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SysLib;
using SmErrorLib;
using System.Windows.Controls;

using SmReport;
namespace Covvlk1
{
	public class StartUp : JalroTra.StartupBase
	{
        /// <summary>
        /// Holds the latest result. After each run, table 0 is renamed TableCTBrowse and a
        /// TableInfo table is added, and Print hands the whole set to the report.
        /// </summary>
        public static DataSet dsCovvlk1 = new DataSet();
        private static int KindStyleReport = -1;// Danh dau kind cua report
        private static int ghi_no_co = 1;

        /// <summary>
        /// The menu's command row. It supplies the title, stored procedure, report file and browse
        /// layout names.
        /// </summary>
        public static DataRow CommandInfo;
        public static string Title = "";
        public static DateTime M_ngay_ct0;
        public static string M_IP_TIEN;
        public static string M_IP_TIEN_NT;
        public static string M_IP_SL;
        public static string M_IP_GIA;
        public static string M_IP_GIA_NT;
        public static string M_ma_nt0;

        /// <summary>
        /// Passed to the filter's search grid in FrmFilter_Loaded.
        /// </summary>
        public static string TableList = "v_Covvlk1";
        
        private static FrmFilter _Form;
        /// <summary>
        /// Set to true once the first-load browse window closes. The Closing handler added on
        /// Ctrl+L lets the filter really close only after that.
        /// </summary>
        private static bool browseClosed;
        private static LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        
        private static SqlCommand cmd = new SqlCommand();
        private static String strstore;

        public override void Run()
        {
            JalroTra.StartupBase.Namespace = "Covvlk1";

            // These option values are kept as strings. Of them, only M_ma_nt0, M_IP_TIEN and
            // M_IP_TIEN_NT are copied into the report's TableInfo.
            M_ma_nt0 = JalroTra.StartupBase.SysObj.GetOption("M_MA_NT0").ToString();
            M_ngay_ct0 = (DateTime)JalroTra.StartupBase.SysObj.GetSysVar("M_NGAY_KY1");
            M_IP_TIEN = JalroTra.StartupBase.SysObj.GetOption("M_IP_TIEN").ToString();
            M_IP_TIEN_NT = JalroTra.StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString();
            M_IP_SL = JalroTra.StartupBase.SysObj.GetOption("M_IP_SL").ToString();
            M_IP_GIA = JalroTra.StartupBase.SysObj.GetOption("M_IP_GIA").ToString();
            M_IP_GIA_NT = JalroTra.StartupBase.SysObj.GetOption("M_IP_GIA_NT").ToString();

            CommandInfo = LorlaNor.SysFunc.GetCommandInfo(JalroTra.StartupBase.SysObj, JalroTra.StartupBase.Menu_Id);
            // Without a command row for the menu id nothing is shown, and Run returns.
            if (CommandInfo == null) return;
            Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
            // The title comes from bar, and from bar2 whenever the language is not "V".
            if(JalroTra.StartupBase.M_LAN != "V") Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
            
            

            if (CommandInfo != null)
            {
                _Form = new FrmFilter();
                browseClosed = false;
                LorlaNor.SysFunc.LoadIcon(_Form);
                _Form.Title = Title;
                // Blocks until the filter really closes. The whole report cycle runs inside this
                // call, because OK calls CallReport, which on first load shows the browse modally
                // and then closes the filter.
                _Form.ShowDialog();
            }
        }

        
        /// <summary>
        /// TẠO TABLE ĐỂ HIỂN THỊ THÔNG TIN IN, BAO GỒM CÁC THÔNG TIN: từ... đến...
        /// </summary>
        public static DataTable CreateTableInfo(Object tu_ngay, Object den_ngay)
        {
            // The table's single row gets every value from the column defaults, since NewRow fills
            // each column with its DefaultValue. The date arguments must be DateTime values, and
            // CheckValid makes sure they are present on the OK path.
            DataTable tbl = new DataTable();
            tbl.TableName = "TableInfo";

            DataColumn col = new DataColumn("M_ma_nt0", typeof(System.String));
            col.DefaultValue = M_ma_nt0; 
            tbl.Columns.Add(col);

            col = new DataColumn("M_IP_TIEN", typeof(System.String));
            col.DefaultValue = M_IP_TIEN;
            tbl.Columns.Add(col);

            col = new DataColumn("M_IP_TIEN_NT", typeof(System.String));
            col.DefaultValue = M_IP_TIEN_NT;
            tbl.Columns.Add(col);

            String ctNgDenNg = "TỪ NGÀY: " 
                                + String.Format("{0:dd-MM-yyyy}", (DateTime)tu_ngay )
                                +" ĐẾN NGÀY: "
                                + String.Format("{0:dd-MM-yyyy}", (DateTime)den_ngay);
            col = new DataColumn("ctNgDenNg", typeof(System.String));
            col.DefaultValue = ctNgDenNg;
            tbl.Columns.Add(col);

            String ctNgDenNg_E = "FROM DATE: " 
                                + String.Format("{0:dd-MM-yyyy}", (DateTime)tu_ngay)
                                + " TO DATE: "
                                + String.Format("{0:dd-MM-yyyy}", (DateTime)den_ngay);
            col = new DataColumn("ctNgDenNg_E", typeof(System.String));
            col.DefaultValue = ctNgDenNg_E;            
            tbl.Columns.Add(col);
            
            DataRow newRow = tbl.NewRow();
            tbl.Rows.Add(newRow);

            return tbl;
        }

        /// <summary>
        /// On first load this builds the command and opens the browse window modally. On later
        /// calls it reruns the same command with new dates and condition, then rebinds the existing
        /// browse grid. Errors inside the try are logged instead of rethrown.
        /// </summary>
        public static void CallReport(bool isFirstLoad, Object tu_ngay, Object den_ngay, String advance)
        {
            strstore = CommandInfo["store_proc"].ToString();
            string SelectedTable = GetTableShow();

            // Dates go to the procedure as yyyyMMdd text, or as an empty string when the value's
            // text is empty.
            String tu_ngay1 = String.IsNullOrEmpty(tu_ngay.ToString()) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)tu_ngay);
            String den_ngay1 = String.IsNullOrEmpty(den_ngay.ToString()) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)den_ngay);

            try
            {
                
                if (isFirstLoad)
                {
                    // The procedure name is passed in @store, and EXEC runs the procedure named by
                    // that variable, with the dates and condition as positional arguments.
                    cmd.CommandText = "EXEC @store @ngay_ct1, @ngay_ct2, @advance";
                    // Clearing the parameters stops a repeated first-load call from adding
                    // duplicate names.
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = strstore;
                    cmd.Parameters.Add("@ngay_ct1", SqlDbType.VarChar).Value = tu_ngay1;
                    cmd.Parameters.Add("@ngay_ct2", SqlDbType.VarChar).Value = den_ngay1;
                    cmd.Parameters.Add("@advance", SqlDbType.NVarChar).Value = advance;
                    
					dsCovvlk1 = JalroTra.StartupBase.SysObj.ExcuteReader(cmd);

                    if (dsCovvlk1 != null && dsCovvlk1.Tables.Count > 0)
                    {
                        // The table is renamed and the info table added before the browse and
                        // report use the set.
                        dsCovvlk1.Tables[0].TableName = "TableCTBrowse";
                        dsCovvlk1.Tables.Add(CreateTableInfo(tu_ngay, den_ngay).Copy());
                            

                        // The browse grid shows table 0 with the layout named by GetTableShow for
                        // the current language.
                        oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(JalroTra.StartupBase.SysObj
                                                                                        , dsCovvlk1.Tables[0].DefaultView
                                                                                        , SelectedTable);
                        
                        oBrowse.F7 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F7(oBrowse_F7);
                        oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                        oBrowse.CTRL_L += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);

                        oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                        oBrowse.frmBrw.Title = Title;
                    }
                    
                    
                }
                else
                {
                    // A rerun needs the result of an earlier run; if that was null, nothing is
                    // done.
                    if (dsCovvlk1 == null) return;

                    // truyen lai tu ngay den ngay 
                    cmd.Parameters["@ngay_ct1"].Value = tu_ngay1;
                    cmd.Parameters["@ngay_ct2"].Value = den_ngay1;
                    cmd.Parameters["@advance"].Value = advance;
                    

                    dsCovvlk1 = JalroTra.StartupBase.SysObj.ExcuteReader(cmd);
                    if (dsCovvlk1 != null && dsCovvlk1.Tables.Count > 0)
                    {
                        dsCovvlk1.Tables[0].TableName = "TableCTBrowse";
                        dsCovvlk1.Tables.Add(CreateTableInfo(tu_ngay, den_ngay).Copy());

                        // The field layout and sum fields are rebuilt from the new table before
                        // rebinding. Old summary definitions are then cleared, so
                        // UpdateSumaryFields does not stack totals.
                        oBrowse.DataGrid.FieldLayouts.Clear();
                        FieldLayout tpFieldLayout = SysFunc.CreateFieldLayout(JalroTra.StartupBase.SysObj
                                                                            , oBrowse.DataGrid as BasicGridView
                                                                            , SelectedTable
                                                                            , dsCovvlk1.Tables[0]);
                        oBrowse.DataGrid.FieldLayouts.Add(tpFieldLayout);
                        SysFunc.CreateSumFieldList(JalroTra.StartupBase.SysObj, oBrowse.DataGrid as BasicGridView, SelectedTable);

                        oBrowse.DataGrid.DataSource = dsCovvlk1.Tables[0].DefaultView;
                        oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                        oBrowse.UpdateSumaryFields();
                        oBrowse.SetActiveRecord();
                    }
                }
                
                // Only a first load shows the browse. When it is dismissed, browseClosed lets the
                // filter's Closing go through, which ends Run's ShowDialog.
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "Covvlk1_0";
                    oBrowse.ShowDialog();
                    browseClosed = true;
                    _Form.Close();
                }

            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }


        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // The next OK in the filter becomes a rerun into the existing browse.
            _Form.isFirstLoad = false;

            SysFunc.GetControl(_Form);
            _Form.Visibility = Visibility.Visible;
            _Form.txtngay_ct1.Focus();

            // While the browse is open, closing the filter is cancelled and it is hidden instead,
            // so Ctrl+L can show it again with its values intact.
            _Form.Closing += (ss, ee) =>
            {
                if (browseClosed) return;
                ee.Cancel = true;
                SysFunc.SetControl(_Form);
                _Form.Visibility = Visibility.Hidden;
            };
        }

        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Reruns with the values now in the filter's controls. CheckValid is not called on
            // this path.
            CallReport(false,
                        _Form.txtngay_ct1.Value, 
                        _Form.txtngay_ct2.Value, 
                        _Form.GetStringAdvance());
        }

        private static void oBrowse_F7(object sender, EventArgs e)
        {
            Print();
        }

        private static void Print()
        {
            // The report file comes from the command row, and the preview receives the whole
            // DataSet, including TableInfo.
            ReportManager oRPT = new ReportManager(JalroTra.StartupBase.SysObj, CommandInfo["rep_file"].ToString());
            oRPT.Preview( dsCovvlk1 );
        }

        private static string GetTableShow()
        {
            // Vbrowse1 is used when the language is "V", and Ebrowse1 for any other language.
            if(JalroTra.StartupBase.M_LAN == "V") return CommandInfo["Vbrowse1"].ToString();
            else return CommandInfo["Ebrowse1"].ToString();
        }

        private static decimal DecimalTryParse(object value)
        {
            // Returns 0 for null or for text that will not parse, because TryParse sets the out
            // value to 0 on failure; for example, "abc" gives 0.
            decimal decimal_value = 0;
            if (value != null)
                decimal.TryParse(value.ToString(), out decimal_value);
            return decimal_value;
        }
    }
}
