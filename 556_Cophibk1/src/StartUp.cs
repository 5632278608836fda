/*
 * Runs a report window: Run reads system options and the command row for the current menu id, then
 * shows FrmFilter modally with a title from that row. CallReport executes the stored procedure
 * named in the command row; on a first load it builds a FormBrowse grid over the result and blocks
 * in it, and on later loads it reuses the same SqlCommand and rebinds the grid. Grid keys feed
 * back in: CTRL_L re-shows the filter form, CTRL_R reruns the query with its values and F7 prints.
 * All state is static and shared, so a first-load call must come before any other call, because
 * only that path creates the command parameters and the browse form.
 */
namespace Cophibk1
{
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Data.SqlClient;
    using System.Windows;

    using Infragistics.Windows.DataPresenter;
    
    using JalroTra;
    
    using SmErrorLib;
    using LorlaNor;
    using LorlaNor.SM.FormBrowse;
    using SmReport;
    
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Holds the TableInfo and TableCT tables handed to the report preview.
        /// </summary>
        public static DataSet dsCophibk1 = new DataSet();

        public static DataRow CommandInfo;
        public static DateTime M_ngay_ct0;
        public static string M_IP_TIEN;
        public static string M_IP_TIEN_NT;
        public static string M_IP_SL;
        public static string M_IP_GIA;
        public static string M_IP_GIA_NT;
        public static string M_ma_nt0;

        /// <summary>
        /// Stays -1 until CallReport stores the chosen report layout, which Print and CTRL_R reuse.
        /// </summary>
        private static int KindStyleReport = -1;
        private static string Ghi_no_co = string.Empty;

        public static string Title = "";
        public static string TableList = "v_Cophibk1";

        /// <summary>
        /// Created once and reused; its parameters exist only after the first-load path of
        /// CallReport.
        /// </summary>
        private static SqlCommand cmd = new SqlCommand();
        private static DataSet dstmp = new DataSet();

        private static FrmFilter _Form;
        /// <summary>
        /// Set once the browse dialog returns, so the Closing handler added in CTRL_L stops
        /// cancelling the filter form's close.
        /// </summary>
        private static bool browseClosed;
        private static FormBrowse oBrowse;

        public override void Run()
        {
            StartupBase.Namespace = "Cophibk1";

            M_ma_nt0 = StartupBase.SysObj.GetOption("M_MA_NT0").ToString();
            M_ngay_ct0 = (DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_KY1");

            M_IP_TIEN = StartupBase.SysObj.GetOption("M_IP_TIEN").ToString();
            M_IP_TIEN_NT = StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString();
            M_IP_SL = StartupBase.SysObj.GetOption("M_IP_SL").ToString();
            M_IP_GIA = StartupBase.SysObj.GetOption("M_IP_GIA").ToString();
            M_IP_GIA_NT = StartupBase.SysObj.GetOption("M_IP_GIA_NT").ToString();

            CommandInfo = SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id);
            // With no command row for the menu id, nothing is shown and Run simply returns.
            if (CommandInfo != null)
            {
                // The "bar" column is used when the language is "V", any other language uses
                // "bar2".
                Title = SysFunc.Cat_Dau(StartupBase.M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                _Form = new FrmFilter();
                browseClosed = false;
                SysFunc.LoadIcon(_Form);
                _Form.Title = Title;
                _Form.ShowDialog();
            }
        }

        public static DataTable CreateTableInfo(object tu_ngay, object den_ngay)
        {
            var dt = new DataTable();
            dt.TableName = "TableInfo";
            var dc = new DataColumn("M_ma_nt0", typeof(string));
            dc.DefaultValue = M_ma_nt0;
            dt.Columns.Add(dc);

            dc = new DataColumn("ngay_ct1", typeof(DateTime));
            dc.DefaultValue = tu_ngay;
            dt.Columns.Add(dc);

            dc = new DataColumn("ngay_ct2", typeof(DateTime));
            dc.DefaultValue = den_ngay;
            dt.Columns.Add(dc);

            DataRow dr = dt.NewRow();
            dt.Rows.Add(dr);
            return dt;
        }

        public static void CallReport(bool isFirstLoad, object tu_ngay, object den_ngay, string advance, string no_co, int mau_bc)
        {
            string _store = CommandInfo["store_proc"].ToString();
            string _showtable = GetTableShow(mau_bc);
            // A blank value becomes an empty string, otherwise the date is formatted as an
            // eight-character yyyyMMdd string for the Char parameter.
            string _tu_ngay = string.IsNullOrEmpty(tu_ngay.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)tu_ngay);
            string _den_ngay = string.IsNullOrEmpty(den_ngay.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)den_ngay);

            KindStyleReport = mau_bc;
            Ghi_no_co = no_co;

            try
            {
                if (isFirstLoad)
                {
                    // T-SQL EXEC accepts a variable holding the procedure name, so the procedure
                    // from the command row is passed as @store.
                    cmd.CommandText = "EXEC @store @ngay_ct1, @ngay_ct2, @no_co, @advance";
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = _store;
                    cmd.Parameters.Add("@ngay_ct1", SqlDbType.Char).Value = _tu_ngay;
                    cmd.Parameters.Add("@ngay_ct2", SqlDbType.Char).Value = _den_ngay;
                    cmd.Parameters.Add("@no_co", SqlDbType.Char).Value = no_co;
                    cmd.Parameters.Add("@advance", SqlDbType.NVarChar).Value = advance;
                    dstmp = StartupBase.SysObj.ExcuteReader(cmd);

                    if (dstmp != null && dstmp.Tables.Count > 0)
                    {
                        // A DataSet rejects a second table with the same name, so any earlier
                        // TableInfo is removed before adding the new one.
                        if (dsCophibk1.Tables["TableInfo"] != null)
                            dsCophibk1.Tables.Remove("TableInfo");
                        dsCophibk1.Tables.Add(CreateTableInfo(tu_ngay, den_ngay).Copy());
                        oBrowse = new FormBrowse(StartupBase.SysObj, dstmp.Tables[0].DefaultView, _showtable);
                        oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                        oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                        oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                        oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                        oBrowse.frmBrw.oBrowse.FieldSettings.LabelClickAction = LabelClickAction.Nothing;
                        oBrowse.frmBrw.Title = Title;
                        oBrowse.SetRowColorByTag("tag", "0");
                    }
                }
                else
                {
                    // Without a prior first load there is no result set to replace and no
                    // parameters on cmd.
                    if (dsCophibk1 == null || dstmp == null) return;

                    cmd.Parameters["@ngay_ct1"].Value = _tu_ngay;
                    cmd.Parameters["@ngay_ct2"].Value = _den_ngay;
                    cmd.Parameters["@no_co"].Value = no_co;
                    cmd.Parameters["@advance"].Value = advance;
                    // The old result table is dropped before the fresh result replaces dstmp.
                    dstmp.Tables.Remove(dstmp.Tables[0]);
                    dstmp = StartupBase.SysObj.ExcuteReader(cmd);

                    if (dstmp != null && dstmp.Tables.Count > 0)
                    {
                        if (dsCophibk1.Tables["TableInfo"] != null) dsCophibk1.Tables.Remove("TableInfo");
                        dsCophibk1.Tables.Add(CreateTableInfo(tu_ngay, den_ngay).Copy());
                        oBrowse.frmBrw.oBrowse.DataSource = dstmp.Tables[0].DefaultView;
                        // Summaries are cleared and rebuilt so totals match the new rows rather
                        // than the previous query.
                        oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                        oBrowse.UpdateSumaryFields();
                        oBrowse.SetActiveRecord();
                    }
                }

                // ShowDialog blocks until the user closes the grid; only then is browseClosed set
                // and the filter form really closed.
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "Cophibk1_1";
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
            _Form.isFirstLoad = false;
            _Form.Visibility = Visibility.Visible;
            _Form.txtngay_ct1.Focus();
            // While the browse is still open, closing the filter form is cancelled and the form is
            // only hidden, so it can be shown again for another query.
            _Form.Closing += (ss, ee) =>
            {
                if (browseClosed) return;
                ee.Cancel = true;
                _Form.Visibility = Visibility.Hidden;
            };
        }

        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Reruns the query with the filter form's current values and the last report layout,
            // refreshing the existing grid.
            CallReport(false, _Form.txtngay_ct1.Value, _Form.txtngay_ct2.Value, _Form.GetStringAdvance(), _Form.txtGhi_no_co.Text, KindStyleReport);            
        }

        private static void oBrowse_F7(object sender, EventArgs e)
        {
            Print();
        }

        private static void Print()
        {
            var rm = new ReportManager(StartupBase.SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            
            // The grid's filtered rows are copied back into dstmp before building the report
            // table.
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dstmp, 0);
            if (dsCophibk1.Tables["TableCT"] != null) dsCophibk1.Tables.Remove("TableCT");
            DataTable dt = dstmp.Tables[0].Copy();
            dt.TableName = "TableCT";
            // Only rows whose tag is '1' reach TableCT; ToTable materialises just the filtered
            // rows for the report.
            dt.DefaultView.RowFilter = "tag = '1'";
            dsCophibk1.Tables.Add(dt.DefaultView.ToTable().Copy());
            rm.Preview(dsCophibk1);
            SysFunc.ResetFilter(ref dsCophibk1, "TableCT");
        }
       
        /// <summary>
        /// Picks the grid layout name from the command row: "V" language uses the Vbrowse columns,
        /// any other uses Ebrowse; a layout number other than 0 or 1 yields an empty string.
        /// </summary>
        private static string GetTableShow(int mau_bc)
        {
            string _tablename = string.Empty;
            switch(StartupBase.M_LAN)
            {
                case "V":
                    switch(mau_bc)
                    {
                        case 0: _tablename = CommandInfo["Vbrowse1"].ToString(); break;
                        case 1: _tablename = CommandInfo["Vbrowse2"].ToString(); break;
                    }
                    break;

                default:
                    switch(mau_bc)
                    {
                        case 0: _tablename = CommandInfo["Ebrowse1"].ToString(); break;
                        case 1: _tablename = CommandInfo["Ebrowse2"].ToString(); break;
                    }
                    break;
            }

            return _tablename;
        }

        /// <summary>
        /// Returns 0 for null or text that does not parse, for example "abc" gives 0 and "12.5"
        /// gives 12.5.
        /// </summary>
        private static decimal DecimalTryParse(object value)
        {
            decimal d = 0;
            if (value != null)
                decimal.TryParse(value.ToString(), out d);
            return d;
        }
    }
}
