/*
 * Drives an account report. Run reads system options and the command row for the menu id, then
 * shows the filter dialog FrmLoc modally. CallGridReport takes the filter values, stores them in
 * static fields, runs the command's stored procedure and fills dsReport with an info table, a
 * detail table tbChiTiet and a summary table tbDetail. On first load it opens a FormBrowse grid
 * over a copy of tbDetail and wires key handlers; later calls rebuild that same grid in place. The
 * key handlers preview the report, show the filter again, list detail rows for the selected code,
 * or rerun with the other report style.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using JalroTra;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FormBrowse;

namespace APCD1LK
{
    class StartUp : JalroTra.StartupBase
    {
        #region "variable declaration"

        /// <summary>
        /// Shared report data: table 0 is the one-row info table, table 1 is tbChiTiet and table 2
        /// is tbDetail. It is rebuilt on every CallGridReport.
        /// </summary>
        public static DataSet dsReport = new DataSet();
        public static DataSet dsPrint = new DataSet();
        public static DataSet dsReport_Ct = new DataSet();
        public static string tableList = "v_ARCD1LK";
        /// <summary>
        /// One command object is reused across calls, and its parameters are cleared before each
        /// run.
        /// </summary>
        static SqlCommand cmd = new SqlCommand();
        public static FormBrowse oBrowse;
        /// <summary>
        /// Holds 0 or 1, chosen from the kindReport flag, and stays -1 until the first
        /// CallGridReport. It selects the browse layout and is passed to the report manager.
        /// </summary>
        public static int kindStyleReport=-1;
        public static String g_noCo=String.Empty;
        public static FrmLoc _frmLoc;
        /// <summary>
        /// Set false when the filter dialog opens and true once the browse dialog returns. The
        /// Closing handler added in oBrowse_CTRL_L reads it to decide whether to cancel a close.
        /// </summary>
        private static bool browseClosed;
        public static String g_strCondition=String.Empty;
        /// <summary>
        /// Command row for the current menu id. Its columns supply the stored procedure, the report
        /// file, the titles, the browse layouts and the group column.
        /// </summary>
        public static DataRow commandInfo;
        public static DateTime M_NGAY_KY1;
        public static String M_IP_TIEN = "";
        public static String M_IP_TIEN_NT = "";
        public static String M_ma_nt0 = "";
        /// <summary>
        /// The last filter values are kept so that oBrowse_CTRL_R can rerun the report with only
        /// the style changed.
        /// </summary>
        public static String g_tk = "";
        public static String g_tk_du = "";
        public static String g_ten_tk = "";
        public static String g_ten_tk2 = "";
        public static DateTime g_ctTuNg;
        public static DateTime g_ctDenNg;
        public static DateTime g_ctKyTruoc;

        #endregion
        public override void Run()
        {
            StartupBase.Namespace = "APCD1LK";
            try
            {

                // A failure in any of these reads, including the cast of M_NGAY_KY1 to DateTime,
                // lands in the catch and the dialog is not shown.
                M_ma_nt0 = StartupBase.SysObj.GetOption("M_MA_NT0").ToString();
                M_IP_TIEN = StartupBase.SysObj.GetOption("M_IP_TIEN").ToString();
                M_IP_TIEN_NT = StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString();
                M_NGAY_KY1 = (DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_KY1");

                commandInfo = SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id);
                // With no command row for the menu id, Run shows nothing and returns.
                if (commandInfo != null)
                {
                    _frmLoc = new FrmLoc();
                    browseClosed = false;
                    // M_LAN "V" picks the bar column and any other value picks bar2. The same rule
                    // picks titles and layouts throughout this class.
                    _frmLoc.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? commandInfo["bar"].ToString() : commandInfo["bar2"].ToString());
                    // ShowDialog blocks until the filter dialog closes. On first load that happens
                    // only after the browse dialog returns in CallGridReport.
                    _frmLoc.ShowDialog();
                }
            }
            catch (Exception loi)
            {
                ErrorLog.CatchMessage(loi);
            }
        }
        /// <summary>
        /// Builds the one-row header table with the account fields and both dates as dd/MM/yyyy
        /// strings, so day 7 of month 3 gives 07/03/ followed by the year. The objects must be
        /// DateTime or the casts throw.
        /// </summary>
        static DataTable GetTableInfo(Object ctTuNg, Object ctDenNg,string tk,string ten_tk,string ten_tk2)
        {
            DataTable dt = new DataTable("tbInfo") 
                { 
                    Columns = { "tk", "ten_tk", "ten_tk2","TuNgay", "DenNgay" }, 
                    Rows = { 
                        { tk,ten_tk,ten_tk2,((DateTime)ctTuNg).ToString("dd/MM/yyyy"), ((DateTime)ctDenNg).ToString("dd/MM/yyyy") } 
                    } 
                };
            return dt;
        }
        /// <summary>
        /// Both branches run the same stored procedure with the same parameters. Only first load
        /// creates and shows the browse window; later loads rebuild the existing grid, so oBrowse
        /// must already exist.
        /// </summary>
        public static void CallGridReport(Boolean isFirstLoad, Object ctTuNg, Object ctDenNg, Object ctKyTruoc, String strCondition, String tk, String ten_tk,String ten_tk2, String tk_du, String NoCo, bool kindReport)
        {
            // The date objects are cast to DateTime here, so callers must pass DateTime values.
            g_ctTuNg = (DateTime)ctTuNg;
            g_tk_du = tk_du;
            g_ctDenNg = (DateTime)ctDenNg;
            g_ctKyTruoc=(DateTime)ctKyTruoc;
            g_strCondition = strCondition;
            g_noCo = NoCo;
            g_tk = tk;
            g_ten_tk = ten_tk;
            g_ten_tk2 = ten_tk2;
            // true maps to style 0 and false to style 1.
            kindStyleReport = kindReport ? 0 : 1;
            if (isFirstLoad)
            {
                
                // NoCo must parse as an integer or this throws. The values 1 and 2 choose which
                // column names GetTableShow marks; any other number leaves the layout as stored.
                int no_co = int.Parse(NoCo);

                cmd.Parameters.Clear();
                // The procedure name comes from the command row and is placed in the text. The
                // filter values go in as parameters, in the positional order the EXEC lists them.
                cmd.CommandText = "Exec " + commandInfo["store_proc"] + "  @ctTuNg, @ctDenNg, @ctKyTruoc, @condition,@tk_du,@groupcol,@no_co";
                // Dates are sent as yyyyMMdd strings, so day 7 of month 3 becomes the year
                // followed by 0307.
                cmd.Parameters.Add("@ctTuNg", SqlDbType.VarChar).Value = string.IsNullOrEmpty(ctTuNg.ToString()) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)ctTuNg);
                cmd.Parameters.Add("@ctDenNg", SqlDbType.VarChar).Value = string.IsNullOrEmpty(ctDenNg.ToString()) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)ctDenNg);
                cmd.Parameters.Add("@ctKyTruoc", SqlDbType.VarChar).Value = string.IsNullOrEmpty(ctKyTruoc.ToString()) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)ctKyTruoc);
                cmd.Parameters.Add("@condition", SqlDbType.VarChar).Value = strCondition;
                cmd.Parameters.Add("@tk_du", SqlDbType.VarChar).Value = g_tk_du;
                // Only the text before the first semicolon of the parameter column is sent as the
                // group column. With no semicolon, the whole trimmed text is used.
                cmd.Parameters.Add("@groupcol", SqlDbType.VarChar).Value = commandInfo["parameter"].ToString().Trim().Split(';')[0];
                cmd.Parameters.Add("@no_co", SqlDbType.Int).Value = no_co;
                // The procedure must return at least two tables: the first becomes tbChiTiet and
                // the second becomes tbDetail.
                DataSet ds = StartupBase.SysObj.ExcuteReader(cmd);
                dsReport.Tables.Clear();
                dsReport.Tables.Add(GetTableInfo(ctTuNg, ctDenNg, tk, ten_tk,ten_tk2));
                // The tables are copied because a DataTable can belong to only one DataSet.
                dsReport.Tables.Add(ds.Tables[0].Copy());
                dsReport.Tables.Add(ds.Tables[1].Copy());
                // The grid works on its own copy, separate from the tbDetail kept in dsReport.
                DataTable dtDetail = dsReport.Tables[2].Copy();
                dsReport.Tables[1].TableName = "tbChiTiet";
                dsReport.Tables[2].TableName = "tbDetail";
                dtDetail.TableName = "tbDetail";
                string tableShowName = GetTableShow(kindStyleReport, no_co, false);
                oBrowse = new FormBrowse(SysObj, dtDetail.DefaultView, tableShowName);

                // Handlers are attached only here, once for the single browse window.
                oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.F5 += new FormBrowse.GridKeyUp_F5(oBrowse_F5);
                // PreviewKeyDown also routes a plain F5 to oBrowse_F5.
                oBrowse.frmBrw.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(frmBrw_PreviewKeyDown);
                oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);

                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? commandInfo["bar"].ToString() : commandInfo["bar2"].ToString());
            }
            else
            {
               
                int no_co = int.Parse(NoCo);
                cmd.Parameters.Clear();
                cmd.CommandText = "Exec " + commandInfo["store_proc"] + "  @ctTuNg, @ctDenNg, @ctKyTruoc, @condition,@tk_du,@groupcol,@no_co";
                cmd.Parameters.Add("@ctTuNg", SqlDbType.VarChar).Value = string.IsNullOrEmpty(ctTuNg.ToString()) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)ctTuNg);
                cmd.Parameters.Add("@ctDenNg", SqlDbType.VarChar).Value = string.IsNullOrEmpty(ctDenNg.ToString()) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)ctDenNg);
                cmd.Parameters.Add("@ctKyTruoc", SqlDbType.VarChar).Value = string.IsNullOrEmpty(ctKyTruoc.ToString()) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)ctKyTruoc);
                cmd.Parameters.Add("@condition", SqlDbType.VarChar).Value = strCondition;
                cmd.Parameters.Add("@tk_du", SqlDbType.VarChar).Value = g_tk_du;
                cmd.Parameters.Add("@groupcol", SqlDbType.VarChar).Value = commandInfo["parameter"].ToString().Trim().Split(';')[0];
                cmd.Parameters.Add("@no_co", SqlDbType.Int).Value = no_co;
                // The old tables are dropped before the new result is loaded.
                dsReport.Tables.Clear();
                string tableShowName = GetTableShow(kindStyleReport, no_co, false);
                DataSet ds = StartupBase.SysObj.ExcuteReader(cmd);
                dsReport.Tables.Add(GetTableInfo(ctTuNg, ctDenNg, tk, ten_tk, ten_tk2));
                dsReport.Tables.Add(ds.Tables[0].Copy());
                dsReport.Tables.Add(ds.Tables[1].Copy());
                DataTable dtDetail = dsReport.Tables[2].Copy();
                dsReport.Tables[1].TableName = "tbChiTiet";
                dsReport.Tables[2].TableName = "tbDetail";
                dtDetail.TableName = "tbDetail";

                // The field layout is rebuilt because the style chosen through CTRL_R can change
                // the column set.
                oBrowse.DataGrid.FieldLayouts.Clear();
                Infragistics.Windows.DataPresenter.FieldLayout fl = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, tableShowName, dtDetail);
                oBrowse.DataGrid.FieldLayouts.Add(fl);

                SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, tableShowName);

                oBrowse.DataGrid.DataSource = dtDetail.DefaultView;


                // Summary definitions are cleared and then rebuilt for the new layout.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();
                oBrowse.SetActiveRecord();

                (oBrowse.frmBrw.ToolBar.FindName("btnEdit") as Button).IsEnabled = false;
                
            }

            // ShowDialog blocks here. Once the browse window returns, browseClosed lets the filter
            // dialog really close, which ends the ShowDialog in Run.
            if (isFirstLoad)
            {
                ((JalroTra.Form)oBrowse.frmBrw).LanguageID = "APCD1LK_1";
                oBrowse.ShowDialog();
                browseClosed = true;
                _frmLoc.Close();
            }
        }
        static decimal DecimalTryParse(object value)
        {
            decimal _value;
            if (value != null)
                decimal.TryParse(value.ToString(), out _value);
            else
                _value = 0;
            return _value;
        }
        // event F7: report preview
        public static void oBrowse_F7(object sender, EventArgs e)
        {
            // The report manager gets the current style. tbDetail in dsReport is narrowed to the
            // grid's filter for the preview and reset afterwards.
            SmReport.ReportManager reports = new SmReport.ReportManager(SysObj, commandInfo["rep_file"].ToString(), kindStyleReport);
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsReport, "tbDetail");
            reports.Preview(dsReport);
            SysFunc.ResetFilter(ref dsReport, "tbDetail");
        }
        // event CTRL_L: show the filter form again
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = Visibility.Visible;
            // Focus is deferred to background priority so that it runs after the dialog has become
            // visible.
            _frmLoc.Dispatcher.BeginInvoke(new Action(() =>
            {
                _frmLoc.txtCTTuNgay.Focus();
            }
            ), System.Windows.Threading.DispatcherPriority.Background);
            // While the browse window is open, closing is cancelled and the dialog hidden, so it
            // survives for the next CTRL_L. Each press adds one more handler.
            _frmLoc.Closing += delegate(Object ss, System.ComponentModel.CancelEventArgs ee)
            {
                if (browseClosed) return;
                ee.Cancel = true;
                _frmLoc.Visibility = Visibility.Hidden;
            };
        }
        static void frmBrw_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Only F5 pressed with no modifier keys counts.
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.F5) && System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.None)
            {
               
                // Called with nulls because oBrowse_F5 does not read its arguments.
                oBrowse_F5(null, null);
            }
        }
        // event F5:  xem chi tiet phat sinh
        static void oBrowse_F5(object sender, EventArgs e)
        {
            // Nothing happens unless a data record is active; group and summary records are
            // skipped.
            if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != Infragistics.Windows.DataPresenter.RecordType.DataRecord) return;
            if (oBrowse.ActiveRecord.Cells["ma"].Value != DBNull.Value)
            {
                DataRow dr = (((Infragistics.Windows.DataPresenter.DataRecord)oBrowse.DataGrid.ActiveRecord).DataItem as DataRowView).Row;
                // Quotes in the code are doubled so the Select filter stays valid; for example A'B
                // becomes ma ='A''B'.
                DataRow[] drs = dsReport.Tables["tbChiTiet"].Select("ma ='" + dr["ma"].ToString().Trim().Replace("'", "''") + "'");
                // This copy keeps tbChiTiet's columns, so with no match the detail grid still
                // opens, just empty.
                DataTable dt = dsReport.Tables["tbChiTiet"].Copy();
                if (drs.Count() > 0)
                    dt = drs.CopyToDataTable();
                else
                    dt.Rows.Clear();
                // The detail layout always uses 2, whatever NoCo the user chose.
                int no_co = int.Parse("2");
                FormBrowse frm = new FormBrowse(SysObj, dt.DefaultView,GetTableShow(kindStyleReport,no_co,true));
                frm.frmBrw.Title = SysFunc.Cat_Dau((M_LAN.Equals("V") ? "Chi tiet ps: " : "Details of: ") + (oBrowse.ActiveRecord.Cells["ma"].Value).ToString().Trim() + " - " + SysFunc.Cat_Dau((oBrowse.ActiveRecord.Cells[M_LAN.Equals("V") ? "ten" : "ten2"].Value).ToString().Trim()));
                ((JalroTra.Form)frm.frmBrw).LanguageID = "APCD1LK_2";
                frm.ShowDialog();
            }
        }

        // event CTRL_R: tinh toan theo ngay thuc hien 
        public static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            bool kindReport = true; // true: nguyen te; false: quy doi
            // The style comes from the cbMau_bc value, which must parse as a boolean. Every other
            // filter value is taken from the stored fields.
            if (!bool.Parse(_frmLoc.cbMau_bc.Value.ToString()))
            {
                kindReport = false;
            }
            CallGridReport(false, g_ctTuNg, g_ctDenNg, g_ctKyTruoc, g_strCondition, g_tk, g_ten_tk,g_ten_tk2, g_tk_du, g_noCo, kindReport);
        }
        /// <summary>
        /// Picks the layout string from the command row by language and style, then takes its first
        /// '|' part for the main grid or its second part for the detail grid.
        /// </summary>
        private static String GetTableShow(int mau_bc, int no_co, bool detail)
        {
            string tableShowName = string.Empty;
            string[] Browse = null;
            switch (M_LAN)
            {
                case "V":
                    // mau_bc is 0 or 1 here, because CallGridReport sets kindStyleReport before
                    // any call that reaches this method.
                    switch (mau_bc)
                    {
                        case 0:
                            Browse = commandInfo["Vbrowse1"].ToString().Split('|');
                            break;
                        case 1:
                            Browse = commandInfo["Vbrowse2"].ToString().Split('|');
                            break;
                    }
                    break;
                default:
                    switch (mau_bc)
                    {
                        case 0:
                            Browse = commandInfo["Ebrowse1"].ToString().Split('|');
                            break;
                        case 1:
                            Browse = commandInfo["Ebrowse2"].ToString().Split('|');
                            break;
                    }
                    break;
            }

            if (!detail) tableShowName = Browse[0];
            else tableShowName = Browse[1];

            // For 1 or 2, each listed column name followed by a colon gets "IV:" inserted after
            // it, so "ps_co:" becomes "ps_co:IV:". Because each match includes the colon, "ps_co:"
            // does not touch "ps_co1:" or "ps_co_nt:".
            switch (no_co)
            {
                case 1:
                    tableShowName = tableShowName.Replace("ps_co_nt1:", "ps_co_nt1:IV:");
                    tableShowName = tableShowName.Replace("ps_co1:", "ps_co1:IV:");

                    tableShowName = tableShowName.Replace("ps_co_nt2:", "ps_co_nt2:IV:");
                    tableShowName = tableShowName.Replace("ps_co2:", "ps_co2:IV:");

                    tableShowName = tableShowName.Replace("lk_co:", "lk_co:IV:");
                    tableShowName = tableShowName.Replace("lk_co_nt:", "lk_co_nt:IV:");
                    tableShowName = tableShowName.Replace("ps_co_nt:", "ps_co_nt:IV:");
                    tableShowName = tableShowName.Replace("ps_co:", "ps_co:IV:");
                    break;
                case 2:
                    tableShowName = tableShowName.Replace("ps_no_nt1:", "ps_no_nt1:IV:");
                    tableShowName = tableShowName.Replace("ps_no1:", "ps_no1:IV:");

                    tableShowName = tableShowName.Replace("ps_no_nt2:", "ps_no_nt2:IV:");
                    tableShowName = tableShowName.Replace("ps_no2:", "ps_no2:IV:");

                    tableShowName = tableShowName.Replace("lk_no:", "lk_no:IV:");
                    tableShowName = tableShowName.Replace("lk_no_nt:", "lk_no_nt:IV:");
                    tableShowName = tableShowName.Replace("ps_no_nt:", "ps_no_nt:IV:");
                    tableShowName = tableShowName.Replace("ps_no:", "ps_no:IV:");
                    break;
            }

            return tableShowName;
        }
    }
}
