/*
 * Runs a report screen. Run reads system options and the command row for Menu_Id, then shows the
 * filter form. CallReport executes the command's stored procedure, adds a one-row TableInfo header
 * table, and shows the result in a read-only browse grid. The first call must pass isFirstLoad
 * true, because that branch creates oBrowse; later calls only rebind it. Browse keys link back:
 * Ctrl+R reloads with the filter form's current values, Ctrl+L shows the filter form again, and F7
 * prints. CommandInfo, dsIngiacl, _Form, oBrowse and KindStyleReport are static state shared by
 * all these steps.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using JalroTra;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmReport;
using Infragistics.Windows.DataPresenter;
using System.Windows;
using Infragistics.Windows.Editors;

namespace Ingiacl
{
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Holds the latest query result; after a load its first table is TableCT, plus a TableInfo
        /// table that CallReport adds.
        /// </summary>
        public static DataSet dsIngiacl = new System.Data.DataSet();
        public static DataRow CommandInfo;
        public static DateTime M_ngay_ct0;
        public static int M_THANG1;
        public static string M_ma_nt0;
        public static DataTable dtRegInfo;
        /// <summary>
        /// Report layout chosen in the last CallReport and read by Print; it stays -1 until the
        /// first load.
        /// </summary>
        private static int KindStyleReport = -1;
        public static string Title = "";
        public static string TableList = "v_Ingiacl";
        /// <summary>
        /// Shared command: the first-load branch adds parameters to this instance, and later loads
        /// replace it with a new one.
        /// </summary>
        private static SqlCommand cmd = new SqlCommand();
        /// <summary>
        /// The string "1" enables lot columns; any other value hides them in CallReport. M_2DVT_CK
        /// works the same way for the second-unit columns.
        /// </summary>
        public static string M_QL_LOT_CK = "0";
        public static string M_2DVT_CK = "0";
        public override void Run()
        {
            Namespace = "Ingiacl";

            dtRegInfo = SysObj.GetRegInfo();
            M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
            M_ngay_ct0 = (DateTime)(SysObj.GetSysVar("M_NGAY_KY1"));

            //@ Check lý lot chào giá
            M_QL_LOT_CK = SysObj.GetOption("M_QL_LOT_CK").ToString().Trim();

            //@ Check 2 Đvt chào giá
            M_2DVT_CK = SysObj.GetOption("M_2DVT_CK").ToString().Trim();

            // An empty M_THANG1 system value falls back to the current month; otherwise it is
            // converted through Int16.
            M_THANG1 =
                SysObj.GetSysVar("M_THANG1").ToString() == "" ? DateTime.Now.Month : Convert.ToInt16(SysObj.GetSysVar("M_THANG1"));

            // CommandInfo supplies store_proc, rep_file, bar/bar2 and the browse field lists, so
            // every later step depends on it. When it is null, no form is shown and the process
            // exits.
            CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);

            if (CommandInfo != null)
            {
                // The title comes from the bar column when M_LAN is "V", and from bar2 otherwise.
                Title = M_LAN.Equals("V")
                                         ? SysFunc.Cat_Dau(CommandInfo["bar"].ToString())
                                         : SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());

                _Form = new FrmFilter();
                _Form.Title = Title;
                _Form.ShowDialog();
            }
            // Ends the process once the filter dialog returns or when no command row was found.
            System.Environment.Exit(0);
        }

        /// <summary>
        /// Builds a single-row table. Each column's DefaultValue becomes the row's value, so no
        /// field is set by hand. For example, period 3 and site "Kho: k1 - x" give month 3 and
        /// ma_kho "KHO: K1 - X".
        /// </summary>
        public static DataTable CreateTableInfo(object month, string site, string site2)
        {
            DataTable dtInfo = new DataTable();
            dtInfo.TableName = "TableInfo";

            DataColumn dc = new DataColumn("month", typeof(int));
            dc.DefaultValue = month;
            dtInfo.Columns.Add(dc);

            dc = new DataColumn("M_ma_nt0", typeof(string));
            dc.DefaultValue = StartUp.M_ma_nt0;
            dtInfo.Columns.Add(dc);

            dc = new DataColumn("ma_kho", typeof(string));
            dc.DefaultValue = site.ToUpper();
            dtInfo.Columns.Add(dc);

            dc = new DataColumn("ma_kho2", typeof(string));
            dc.DefaultValue = site2.ToUpper();
            dtInfo.Columns.Add(dc);

            DataRow newRow = dtInfo.NewRow();
            dtInfo.Rows.Add(newRow);

            return dtInfo;
        }

        /// <summary>
        /// Loads report data and shows or refreshes the browse grid. mau_bc picks the field list
        /// and is stored for printing. year and period are sent as Int parameters.
        /// </summary>
        public static void CallReport(bool isFirstLoad, object year, object period, string ma_dvcs, string advance, int mau_bc)
        {
            string sp = CommandInfo["store_proc"].ToString();
            string fieldShow = GetTableShow(mau_bc);

            // Unless the option is "1", each lot field name in the list gets an "IV:" segment
            // inserted after it, e.g. "lot_nbr:" becomes "lot_nbr:IV:".
            if (M_QL_LOT_CK != "1")
            {
                fieldShow = fieldShow.Replace("lot_nbr:", "lot_nbr:IV:");
                fieldShow = fieldShow.Replace("ngay_lot:", "ngay_lot:IV:");
                fieldShow = fieldShow.Replace("ngay_sx:", "ngay_sx:IV:");
                fieldShow = fieldShow.Replace("ngay_sd:", "ngay_sd:IV:");
                fieldShow = fieldShow.Replace("ten_lot:", "ten_lot:IV:");
                fieldShow = fieldShow.Replace("ten_lot2:", "ten_lot2:IV:");
            }

            if (M_2DVT_CK != "1")
            {
                fieldShow = fieldShow.Replace("dvt_hai:", "dvt_hai:IV:");
                fieldShow = fieldShow.Replace("gia_dvt_hai:", "gia_dvt_hai:IV:");
            }

            KindStyleReport = mau_bc;

            try
            {
                string site = string.Empty;
                string site2 = string.Empty;

                DataSet dsSite;

                // Both branches run the same procedure and site lookup. They differ only in
                // whether a new browse is built or the existing one is rebound.
                if (isFirstLoad)
                {
                    cmd.CommandText = "EXEC @store @year, @period, @ma_dvcs, @advance";
                    cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = sp;
                    cmd.Parameters.Add("@year", SqlDbType.Int).Value = year;
                    cmd.Parameters.Add("@period", SqlDbType.Int).Value = period;
                    cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;
                    cmd.Parameters.Add("@advance", SqlDbType.NVarChar).Value = advance;

                    // The warehouse code comes from the ma_kho clause in the advance filter. With
                    // no such clause, the code is empty and the all-warehouse labels are used.
                    site = GetSiteID(advance);

                    if (site.Length > 0)
                    {
                        SqlCommand siteCmd = new SqlCommand("SELECT ten_kho,ten_kho2 FROM dmkho WHERE ma_kho = @ma_kho");
                        siteCmd.Parameters.Add("@ma_kho", SqlDbType.VarChar).Value = site;
                        dsSite = SysObj.ExcuteReader(siteCmd);
                        if (dsSite != null && dsSite.Tables.Count > 0 && dsSite.Tables[0].Rows.Count > 0)
                        {
                            // Column 0 of the dmkho row supplies the label for site and column 1
                            // supplies it for site2. GetSiteID is called again and returns the
                            // same code.
                            site = string.Format("Kho: {0} - {1}", site, dsSite.Tables[0].Rows[0][0].ToString());

                            site2 = string.Format("SITE: {0} - {1}", GetSiteID(advance), dsSite.Tables[0].Rows[0][1].ToString());
                        }
                        else
                        {
                            site = "Kho: Tất cả các kho";
                            site2 = "SITE: ALL SITES";
                        }
                    }
                    else
                    {
                        site = "Kho: Tất cả các kho";
                        site2 = "SITE: ALL SITES";
                    }

                    dsIngiacl = SysObj.ExcuteReader(cmd);

                    if (dsIngiacl != null && dsIngiacl.Tables.Count > 0)
                    {
                        // The rename matters because the browse, the rebinding and Print all look
                        // the table up by the name TableCT.
                        dsIngiacl.Tables[0].TableName = "TableCT";

                        // A copy of the header row table is added next to TableCT, so the report
                        // gets month, currency option and the warehouse labels.
                        dsIngiacl.Tables.Add(CreateTableInfo(period, site, site2).Copy());

                        oBrowse = new FormBrowse(SysObj, dsIngiacl.Tables["TableCT"].DefaultView, fieldShow);
                        // Hooks F7 to print, Ctrl+R to reload and Ctrl+L to reopen the filter.
                        // Ctrl+L reuses the GridKeyUp_CTRL_R delegate type.
                        oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);

                        oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                        oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);

                        // Turns off editing so the grid stays read-only.
                        oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                        oBrowse.frmBrw.Title = Title;
                    }
                }
                else
                {
                    cmd = new SqlCommand();
                    cmd.CommandText = "EXEC @store @year, @period, @ma_dvcs, @advance";
                    cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = sp;
                    cmd.Parameters.Add("@year", SqlDbType.Int).Value = year;
                    cmd.Parameters.Add("@period", SqlDbType.Int).Value = period;
                    cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;
                    cmd.Parameters.Add("@advance", SqlDbType.NVarChar).Value = advance;

                    site = GetSiteID(advance);

                    if (site.Length > 0)
                    {
                        SqlCommand siteCmd = new SqlCommand("SELECT ten_kho,ten_kho2 FROM dmkho WHERE ma_kho = @ma_kho");
                        siteCmd.Parameters.Add("@ma_kho", SqlDbType.VarChar).Value = site;
                        dsSite = SysObj.ExcuteReader(siteCmd);
                        if (dsSite != null && dsSite.Tables.Count > 0 && dsSite.Tables[0].Rows.Count > 0)
                        {
                            site = string.Format("Kho: {0} - {1}", site, dsSite.Tables[0].Rows[0][0].ToString());
                            site2 = string.Format("SITE: {0} - {1}", GetSiteID(advance), dsSite.Tables[0].Rows[0][1].ToString());
                        }
                        else
                        {
                            site = "Kho: Tất cả các kho";
                            site2 = "SITE: ALL SITES";
                        }
                    }
                    else
                    {
                        site = "Kho: Tất cả các kho";
                        site2 = "SITE: ALL SITES";
                    }

                    dsIngiacl = SysObj.ExcuteReader(cmd);

                    if (dsIngiacl != null && dsIngiacl.Tables.Count > 0)
                    {
                        dsIngiacl.Tables[0].TableName = "TableCT";

                        dsIngiacl.Tables.Add(CreateTableInfo(period, site, site2).Copy());

                        // Rebinding in place keeps the existing window open. The layout is cleared
                        // and rebuilt from the new field list and table, sums are recreated, and
                        // the data source is swapped.
                        oBrowse.BrowseFields = fieldShow;

                        oBrowse.DataGrid.FieldLayouts.Clear();
                        FieldLayout layout = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, fieldShow, dsIngiacl.Tables["TableCT"]);

                        oBrowse.DataGrid.FieldLayouts.Add(layout);
                        SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, fieldShow);
                        oBrowse.frmBrw.oBrowse.DataSource = dsIngiacl.Tables["TableCT"].DefaultView;
                        // Old summary definitions are cleared before UpdateSumaryFields, so the
                        // totals reflect the reloaded rows.
                        oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                        oBrowse.UpdateSumaryFields();
                        oBrowse.SetActiveRecord();
                        (oBrowse.frmBrw.ToolBar.FindName("btnEdit") as System.Windows.Controls.Button).IsEnabled = false;
                    }
                }

                // Only the first load opens the browse modally. When it is dismissed, the filter
                // form is closed as well.
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "Ingiacl_1";
                    oBrowse.ShowDialog();

                    _Form.Close();
                }
            }
            catch (Exception ex)
            {
                // Any failure in loading or display is passed to ErrorLog.CatchMessage and not
                // rethrown.
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Extracts a warehouse code from the filter text. For example, "ma_vt like 'A%' and ma_kho
        /// = 'k1'" is uppercased and split on " AND "/" OR ". The clause "MA_KHO = 'K1'" is then
        /// split on "=", and its right side "'K1'" is stripped of quotes, ")" and "%", giving "K1".
        /// When several clauses match, the last one wins; when none match, the result is "".
        /// </summary>
        private static string GetSiteID(string advance)
        {
            string rptString = "";
            string adv = advance.ToUpper();

            string[] parms;

            parms = adv.Split(new string[] { " AND ", " OR " }, System.StringSplitOptions.None);
            foreach (string pr in parms)
            {

                if (pr.Contains("ma_kho".ToUpper()))
                {
                    string[] temp = pr.ToUpper().Split(new string[] { " LIKE ", "=" }, StringSplitOptions.None);
                    rptString = temp[1].Trim();
                    rptString = rptString.Replace(")", "").Replace("'", "");
                    rptString = rptString.Replace("%", "");
                }
            }

            return rptString.Trim();
        }

        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Reloads with the filter form's current values. The unit code gets a trailing "%",
            // and the layout value is converted through Int16.
            CallReport(false, _Form.txtYear.Value, _Form.txtPeriod.Value, _Form.txtma_dvcs.Text.Trim() + "%", _Form.GetStringAdvance(), Convert.ToInt16(_Form.cbmau_bc.Value));
        }

        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // Marking the filter form as not the first load lets its next run take the rebinding
            // path instead of building a new browse.
            _Form.isFirstLoad = false;
            _Form.Visibility = Visibility.Visible;
            LorlaNor.SysFunc.GetControl(_Form);

            // Focus is posted at Background priority so it runs after the now-visible form has
            // been laid out.
            _Form.Dispatcher.BeginInvoke((System.Action)delegate
            {
                _Form.txtPeriod.Focus();
            },
           System.Windows.Threading.DispatcherPriority.Background);

            // Closing is cancelled and the form is hidden instead, so the same filter form
            // instance stays usable for later reloads.
            _Form.Closing += delegate(object ss, System.ComponentModel.CancelEventArgs ee)
            {
                ee.Cancel = true;
                LorlaNor.SysFunc.SetControl(_Form);
                _Form.Visibility = Visibility.Hidden;
            };
        }

        private static void oBrowse_F7(object sender, EventArgs e)
        {
            Print();
        }

        /// <summary>
        /// Builds the report from rep_file and the saved layout. The preview is bracketed by
        /// DSCopyWithFilter and ResetFilter on TableCT, so the grid's filter applies to the data
        /// only for the preview.
        /// </summary>
        private static void Print()
        {
            ReportManager oReport = new SmReport.ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsIngiacl, "TableCT");
            oReport.Preview(dsIngiacl);
            SysFunc.ResetFilter(ref dsIngiacl, "TableCT");
        }

        /// <summary>
        /// Picks the V or E browse field list by M_LAN, and slot 1 or 2 by mau_bc 0 or 1. Any other
        /// mau_bc yields an empty string.
        /// </summary>
        private static string GetTableShow(int mau_bc)
        {
            string rtn = string.Empty;

            switch (M_LAN)
            {
                case "V":
                    switch (mau_bc)
                    {
                        case (0):
                            rtn = CommandInfo["Vbrowse1"].ToString();
                            break;
                        case (1):
                            rtn = CommandInfo["Vbrowse2"].ToString();
                            break;
                    }
                    break;
                default:
                    switch (mau_bc)
                    {
                        case (0):
                            rtn = CommandInfo["Ebrowse1"].ToString();
                            break;
                        case (1):
                            rtn = CommandInfo["Ebrowse2"].ToString();
                            break;
                    }
                    break;
            }

            return rtn;
        }

        /// <summary>
        /// Returns 0 for null or unparseable input; otherwise it returns the parsed decimal of the
        /// value's string form.
        /// </summary>
        private static decimal DecimalTryParse(object value)
        {
            decimal result = 0;
            if (value != null)
                decimal.TryParse(value.ToString(), out result);
            return result;
        }

        #region "Declare variables"
        /// <summary>
        /// The filter form and the browse are shared by the key handlers and CallReport. oBrowse is
        /// set only on the first load.
        /// </summary>
        private static FrmFilter _Form;
        private static FormBrowse oBrowse;
        #endregion
    }
}
