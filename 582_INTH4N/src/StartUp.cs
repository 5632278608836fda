/*
 * Runs one report screen: Run reads currency, unit and number-format options, looks up the menu
 * command row and opens the filter form modally. CallReport runs the command's summary procedure
 * for a date range and shows the result in a browse grid. The first call builds the grid and waits
 * for it to close; later calls refill the same grid in place. Key events on the browse reopen the
 * filter (Ctrl+L), refresh (Ctrl+R), drill into the active row's ma_vt through a detail procedure
 * (F5) and print (F7). All of this shares static state, so Run must come before CallReport, and a
 * first-load CallReport must come before any refresh.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Data;
using System.Media;
using JalroTra;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmReport;
using SmErrorLib;
using Infragistics.Windows.Editors;
using Microsoft.Win32;
using System.Windows.Interop;
using System.Windows.Input;
using System.ComponentModel;
using Infragistics.Windows.DataPresenter;
using System.Windows.Threading;
using Infragistics.Controls.Grids;
using System.Data.SqlClient;
using Infragistics.Documents.Excel;
using System.Xml.Schema;

namespace INTH4N
{
    /// <summary>
    /// All state is static, so every handler below reads and writes the same command row, data set,
    /// grid and filter form.
    /// </summary>
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Hides the base member and holds the command row whose store_proc, rep_file, bar/bar2 and
        /// Vbrowse/Ebrowse columns drive every later step. When it is null, Run opens no form.
        /// </summary>
        public static new DataRow CommandInfo;
        /// <summary>
        /// Holds TableInfo at index 0 and the procedure result at index 1, renamed TableCT. Print
        /// previews the whole set, so the order matters to code that uses index 1.
        /// </summary>
        public static DataSet dsSoth4 = new DataSet();
        public static DateTime M_ngay_ct0;
        /// <summary>
        /// Options are read before the form opens so CreateTableInfo and CallReport find them set.
        /// ShowDialog blocks until the filter form closes.
        /// </summary>
        public override void Run()
        {
            Namespace = "INTH4N";

            M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
            M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            // With no unit rows, M_MA_DVCS keeps its empty default.
            if (SysObj.DmdvcsInfo.Rows.Count > 0)
            {
                M_MA_DVCS = SysObj.DmdvcsInfo.Rows[0]["ma_dvcs"].ToString();
            }
            M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
            M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
            M_IP_SL = SysObj.GetOption("M_IP_SL").ToString();
            M_IP_GIA = SysObj.GetOption("M_IP_GIA").ToString();
            M_IP_GIA_NT = SysObj.GetOption("M_IP_GIA_NT").ToString();

            CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);


            if (CommandInfo != null)
            {
                // Language V uses the bar column and any other language uses bar2. The text goes
                // through SysFunc.Cat_Dau before use.
                Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                _Form = new FrmFilter();
                // Reset so that the Closing handlers added by Ctrl+L hide the filter form instead
                // of closing it until the browse ends.
                browseClosed = false;
                SysFunc.LoadIcon(_Form);
                _Form.Title = Title;
                _Form.ShowDialog();
            }
        }

        public static string Title = "";
        public static string TableList = "v_ct70";
        static public string M_ma_nt0, M_IP_TIEN, M_IP_TIEN_NT, M_IP_SL, M_IP_GIA, M_IP_GIA_NT;
        static FrmFilter _Form;
        /// <summary>
        /// False while the browse grid is open. The filter form's Closing handlers let it close
        /// only once this is true.
        /// </summary>
        static bool browseClosed;
        static LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        static SqlCommand cmd = new SqlCommand();
        /// <summary>
        /// Set by CallReport and reused by Detail, so the detail query runs with the procedure and
        /// dates of the last summary load, not with what the filter form shows now.
        /// </summary>
        static private string strstore, fdate,sdate, edate;
        /// <summary>
        /// Layout chosen in the last CallReport, and -1 until then. Print and Detail pass it on.
        /// </summary>
        static int KindStyleReport = -1;
        /// <summary>
        /// Builds a one-row table whose values come only from column defaults, which the row picks
        /// up because it is created after they are set. Each date is cast to DateTime, so other
        /// types throw. The date is then cut to the first ten characters of its culture-formatted
        /// text; for example, 05/03/2024 00:00:00 gives 05/03/2024 under a dd/MM/yyyy culture.
        /// </summary>
        static public DataTable CreateTableInfo(object tu_ngay, object den_ngay)
        {
            DataTable dt = new DataTable();
            dt.TableName = "TableInfo";

            DataColumn dc = new DataColumn("M_ma_nt0", typeof(string));
            dc.DefaultValue = M_ma_nt0;
            dt.Columns.Add(dc);

            dc = new DataColumn("ngay_ct1", typeof(string));
            dc.DefaultValue = ((DateTime)tu_ngay).ToString().Substring(0, 10);
            dt.Columns.Add(dc);

            dc = new DataColumn("ngay_ct2", typeof(string));
            dc.DefaultValue = ((DateTime)den_ngay).ToString().Substring(0, 10);
            dt.Columns.Add(dc);

            DataRow dr = dt.NewRow();
            dt.Rows.Add(dr);

            return dt;
        }
        static public string M_MA_DVCS = string.Empty;

        /// <summary>
        /// isFirstLoad true builds dsSoth4 and the browse, then blocks until the browse closes.
        /// false refills the existing browse, so it needs a prior first load. mau_bc picks the
        /// column list and is kept for Print and Detail.
        /// </summary>
        static public void CallReport(bool isFirstLoad, object tu_ngay, object den_ngay, object ngay_ky_truoc, string advance, int mau_bc)
        {
            // store_proc holds the summary procedure before the first '|' and the detail procedure
            // after it, so A|B runs A here and B in Detail.
            strstore = CommandInfo["store_proc"].ToString().Split('|')[0];
            string TableShow = GetTableShow(mau_bc, false);

            // A null or empty value gives "". Otherwise a date of 5 Mar 2024 gives "20240305". A
            // value that is not a DateTime throws here.
            sdate = string.IsNullOrEmpty(Convert.ToString(tu_ngay)) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)tu_ngay);
            edate = string.IsNullOrEmpty(Convert.ToString(den_ngay)) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)den_ngay);
            fdate = string.IsNullOrEmpty(Convert.ToString(ngay_ky_truoc)) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)ngay_ky_truoc);
            
            KindStyleReport = mau_bc;//0 la du lieu nguyen te, 1 quy doi ra VND
            try
            {
                if (isFirstLoad)
                {
                    dsSoth4 = new DataSet();
                    cmd = new SqlCommand();
                    // Added Table Info
                    dsSoth4.Tables.Add(CreateTableInfo(tu_ngay, den_ngay).Copy());
                    // Creat and fill table Data                 
                    cmd.CommandText = @"EXEC @store @ngay_ct0,@ngay_ct1, @ngay_ct2, @advance";

                    // T-SQL runs the procedure named by the value of @store, so the name goes in
                    // as a parameter rather than being pasted into the command text.
                    cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = strstore;
                    cmd.Parameters.Add("@ngay_ct0", SqlDbType.Char).Value = fdate;
                    cmd.Parameters.Add("@ngay_ct1", SqlDbType.Char).Value = sdate;
                    cmd.Parameters.Add("@ngay_ct2", SqlDbType.Char).Value = edate;
                    cmd.Parameters.Add("@advance", SqlDbType.NVarChar).Value = advance;

                    DataSet ds = Sql.ExcuteReader(cmd);
                    DataTable dtTempDetail = ds.Tables[0];
                    // A DataTable can belong to only one DataSet, so it is removed from the
                    // reader's set before being added to dsSoth4.
                    ds.Tables.Remove(dtTempDetail);
                    dsSoth4.Tables.Add(dtTempDetail);
                    // Added Data Table

                    if (dsSoth4 != null && dsSoth4.Tables.Count > 0)
                    {
                        // Index 1 is the result because TableInfo was added first.
                        dsSoth4.Tables[1].TableName = "TableCT";

                        // The browse is bound to the table's DefaultView, so the rows shown and
                        // summed follow that view.
                        oBrowse = new FormBrowse(SysObj, dsSoth4.Tables["TableCT"].DefaultView,
                                TableShow);
                        oBrowse.F7 += (oBrowse_F7);

                        oBrowse.F5 += oBrowse_F5;

                        oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                        oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);

                        // Key handling on the browse window also covers F5, Ctrl+A and Ctrl+U.
                        oBrowse.frmBrw.PreviewKeyDown += frmBrw_PreviewKeyDown;

                        // Editing is turned off here. A refresh also disables the toolbar's edit
                        // button.
                        oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                        oBrowse.frmBrw.Title = Title;
                    }
                }
                else
                {
                    cmd = new SqlCommand();
                    cmd.CommandText = @"EXEC @store @ngay_ct0,@ngay_ct1, @ngay_ct2, @advance";

                    cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = strstore;
                    cmd.Parameters.Add("@ngay_ct0", SqlDbType.Char).Value = fdate;
                    cmd.Parameters.Add("@ngay_ct1", SqlDbType.Char).Value = sdate;
                    cmd.Parameters.Add("@ngay_ct2", SqlDbType.Char).Value = edate;
                    cmd.Parameters.Add("@advance", SqlDbType.NVarChar).Value = advance;

                    // The old result is dropped first so the new table lands at index 1 again.
                    // TableInfo is rebuilt here so it carries the current dates.
                    DataTable dtInfo = CreateTableInfo(tu_ngay, den_ngay).Copy();
                    dsSoth4.Tables.Remove("TableInfo");
                    dsSoth4.Tables.Add(dtInfo);
                    if (dsSoth4.Tables.Contains("TableCT"))
                        dsSoth4.Tables.Remove("TableCT");
                    DataSet ds = Sql.ExcuteReader(cmd);
                    DataTable dtTempDetail = ds.Tables[0];
                    ds.Tables.Remove(dtTempDetail);
                    dsSoth4.Tables.Add(dtTempDetail);

                    dsSoth4.Tables[1].TableName = "TableCT";

                    if (dsSoth4 != null && dsSoth4.Tables.Count > 0)
                    {
                        // The layout is rebuilt because a different mau_bc can pick a different
                        // column list for the same grid.
                        oBrowse.DataGrid.FieldLayouts.Clear();
                        FieldLayout fl = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, TableShow, dsSoth4.Tables["TableCT"]);
                        oBrowse.DataGrid.FieldLayouts.Add(fl);
                        SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, TableShow);

                        // Rebinding to the new table's view replaces the rows. Summaries are then
                        // cleared and rebuilt for the new layout.
                        oBrowse.DataGrid.DataSource = dsSoth4.Tables["TableCT"].DefaultView;
                        oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                        oBrowse.UpdateSumaryFields();
                        oBrowse.SetActiveRecord();
                        (oBrowse.frmBrw.ToolBar.FindName("btnEdit") as Button).IsEnabled = false;
                    }
                }
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "INTH4N_1";
                    // ShowDialog blocks here. When the browse closes, browseClosed lets the filter
                    // form's Closing handlers pass, and the form is then closed.
                    oBrowse.ShowDialog();
                    browseClosed = true;
                    _Form.Close();
                }

            }
            catch (Exception ex)
            {
                // A failure in either branch is logged here, and the call returns normally.
                ErrorLog.CatchMessage(ex);
            }
        }


        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Refreshes with the values now in the filter form, without reopening it. cbmau_bc can
            // switch between layouts 0 and 1.
            CallReport(false,
                    _Form.txtngay_ct1.Value,
                    _Form.txtngay_ct2.Value,
                    _Form.txtngay_ct0.Value,
                _Form.GetStringAdvance(),
                    Convert.ToInt16(_Form.cbmau_bc.Value));
        }
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // isFirstLoad is cleared on the filter form before it is shown again over the open
            // browse.
            _Form.isFirstLoad = false;
            _Form.Visibility = Visibility.Visible;
            // Background priority defers the focus call until pending layout and render work is
            // done, so the date box can take focus once the form is visible.
            _Form.Dispatcher.BeginInvoke((Action)(() =>
            { //BeginInvoke de UI thread thuc hien.
                _Form.txtngay_ct1.Focus();
        }), DispatcherPriority.Background, null);
            // Each Ctrl+L adds one more handler. While the browse is open, all of them cancel the
            // close and hide the form.
            _Form.Closing += (ss, ee) =>
            {
                if (browseClosed) return;
                ee.Cancel = true;
                _Form.Visibility = Visibility.Hidden;
            };
        }

        static void oBrowse_F5(object sender, EventArgs e)
        {
            Detail();
        }

        /// <summary>
        /// Drills into the active row. Only data records are used, so summary or header rows do
        /// nothing. The procedure and dates come from the last CallReport, while the advance filter
        /// is read from the form now.
        /// </summary>
        private static void Detail()
        {
            string TableDetailsShow = GetTableShow(KindStyleReport, true);
            string advance = _Form.GetStringAdvance();
            string ma_vt = "";
            string ten_vt = "";
            string store_detail = string.Empty;

            if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != RecordType.DataRecord)
                return;

            if (oBrowse.ActiveRecord.Cells["ma_vt"].Value != null)
                ma_vt = oBrowse.ActiveRecord.Cells["ma_vt"].Value.ToString().Trim();

            // The name column follows the language: ten_vt for V and ten_vt2 otherwise.
            if (M_LAN.Equals("V"))
                ten_vt = (oBrowse.ActiveRecord.DataItem as DataRowView)["ten_vt"].ToString().Trim();
            else
                ten_vt = (oBrowse.ActiveRecord.DataItem as DataRowView)["ten_vt2"].ToString().Trim();

            try
            {
                // This is the second segment of store_proc. A value with no '|' throws here, and
                // the catch below logs it.
                store_detail = CommandInfo["store_proc"].ToString().Split('|')[1];
                SqlCommand cmd = new SqlCommand();//tim theo ma_vt                
                cmd.CommandText = @"Exec @store_detail @ngay_ct0, @ngay_ct1, @ngay_ct2, @ma_vt, @advance";

                cmd.Parameters.Add("@store_detail", SqlDbType.VarChar).Value = store_detail;
                cmd.Parameters.Add("@ngay_ct0", SqlDbType.Char).Value = fdate;
                cmd.Parameters.Add("@ngay_ct1", SqlDbType.Char).Value = sdate;
                cmd.Parameters.Add("@ngay_ct2", SqlDbType.Char).Value = edate;
                cmd.Parameters.Add("@ma_vt", SqlDbType.VarChar).Value = ma_vt;
                cmd.Parameters.Add("@advance", SqlDbType.NVarChar).Value = advance;
                DataSet ds = SysObj.ExcuteReader(cmd);
                // Nothing is shown when the procedure returns no tables.
                if (ds != null && ds.Tables.Count > 0)
                {

                    FormBrowse frmBrw = new FormBrowse(SysObj, ds.Tables[0].DefaultView,
                        TableDetailsShow);
                    frmBrw.frmBrw.EscToClose = true;
                    frmBrw.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    // The title reads "code - name" after a language-specific prefix and goes
                    // through SysFunc.Cat_Dau.
                    frmBrw.frmBrw.Title = SysFunc.Cat_Dau((M_LAN.Equals("V") ? "Chi tiết ps của: " : "Detail of: ") + ma_vt.Trim() + " - " + ten_vt);
                    frmBrw.frmBrw.LanguageID = "INTH4N_2";
                    frmBrw.ShowDialog();
                }
            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); }
        }

        /// <summary>
        /// Checks the keyboard state rather than e.Key, so each branch tests whether its key is
        /// down with exactly the given modifiers.
        /// </summary>
        static void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.F5) && Keyboard.Modifiers == ModifierKeys.None)
            {
                Detail();
            }
            if (Keyboard.IsKeyDown(Key.A) && Keyboard.Modifiers == ModifierKeys.Control)
            {
                // Ctrl+A sets tag to 1 and Ctrl+U sets it to 0 on every row of TableTongDorsarel.
                // Both do nothing unless dsSoth4 holds that table with rows.
                if (dsSoth4.Tables.Contains("TableTongDorsarel") && dsSoth4.Tables["TableTongDorsarel"].Rows.Count > 0)
                {
                    for (int irow = 0; irow < dsSoth4.Tables["TableTongDorsarel"].Rows.Count; irow++)
                    {
                        dsSoth4.Tables["TableTongDorsarel"].Rows[irow]["tag"] = 1;
                    }
                }
            }
            if (Keyboard.IsKeyDown(Key.U) && Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (dsSoth4.Tables.Contains("TableTongDorsarel") && dsSoth4.Tables["TableTongDorsarel"].Rows.Count > 0)
                {
                    for (int irow = 0; irow < dsSoth4.Tables["TableTongDorsarel"].Rows.Count; irow++)
                    {
                        dsSoth4.Tables["TableTongDorsarel"].Rows[irow]["tag"] = 0;
                    }
                }
            }
        }

        static void oBrowse_F7(object sender, EventArgs e)
        {
            Print();
        }

        /// <summary>
        /// SysFunc.DSCopyWithFilter gets the browse grid and dsSoth4 by reference before the
        /// preview, and SysFunc.ResetFilter runs on TableCT afterwards. These calls stay paired
        /// around Preview.
        /// </summary>
        private static void Print()
        {
            // rep_file names the report, and KindStyleReport passes the layout chosen in the last
            // CallReport.
            ReportManager reportManager = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsSoth4, "TableCT");

            reportManager.Preview(dsSoth4);

            SysFunc.ResetFilter(ref dsSoth4, "TableCT");
        }
        /// <summary>
        /// Picks the list from Vbrowse1/2 for language V or Ebrowse1/2 otherwise, using mau_bc 0 or
        /// 1. The text before '|' is the summary list and the text after it is the detail list, so
        /// X|Y gives X for the browse and Y for Detail. Any other mau_bc leaves arrTableList null,
        /// and indexing it then throws.
        /// </summary>
        static string GetTableShow(int mau_bc, bool isDetail)
        {
            string tablelist = string.Empty;
            string[] arrTableList = null;

            switch (M_LAN)
            {
                case "V":
                    switch (mau_bc)
                    {
                        case 0:
                            arrTableList = CommandInfo["Vbrowse1"].ToString().Split('|');
                            break;
                        case 1:
                            arrTableList = CommandInfo["Vbrowse2"].ToString().Split('|');
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    switch (mau_bc)
                    {
                        case 0:
                            arrTableList = CommandInfo["Ebrowse1"].ToString().Split('|');
                            break;
                        case 1:
                            arrTableList = CommandInfo["Ebrowse2"].ToString().Split('|');
                            break;
                        default:
                            break;
                    }
                    break;
            }

            if (!isDetail)
                tablelist = arrTableList[0];
            else
                tablelist = arrTableList[1];

            return tablelist.ToString();
        }
        /// <summary>
        /// Returns 0 for null or unparsable input, because TryParse sets result to 0 when it fails.
        /// Parsing follows the current culture.
        /// </summary>
        static decimal DecimalTryParse(object value)
        {
            decimal result = new decimal(0);
            if (value != null)
                decimal.TryParse(value.ToString(), out result);
            return result;
        }
    }
}
