/*
 * Drives the report: Run reads the menu's command row, the base-currency option and the
 * first-period date, then shows the filter form modally. The form's confirm calls CallReport,
 * which executes the menu's stored procedure and loads the result as TableCT in dsFABCNV. On the
 * first call it builds and shows a browse window; later calls rebuild that window's grid in place.
 * Browse hotkeys tie the pieces together: CTRL_L reopens the hidden filter form, CTRL_R re-runs
 * with its stored values, and F7 prints. All state is static and shared, and CommandInfo must be
 * loaded by Run before any other member uses it.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using JalroTra;
using SmErrorLib;
using LorlaNor;
using SmReport;
using BasicGridView = JalroTra.BasicGridView;
using ExMessageBox = JalroTra.ExMessageBox;
using Report = SmReport.Report;
using SysFunc = LorlaNor.SysFunc;

namespace FXBCNV
{
    class StartUp : StartupBase
    {
        public static string Title = "";
        private static SqlCommand cmd = new SqlCommand();
        /// <summary>
        /// Holds the procedure result as TableCT plus a TableInfo title table, and is replaced on
        /// each CallReport.
        /// </summary>
        public static DataSet dsFABCNV = new DataSet();
        public static string M_ma_nt0;
        private static LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        public static DataTable dtInfo;
        /// <summary>
        /// Command row for the menu id. It stays null if Run finds none, and in that case no form
        /// is shown.
        /// </summary>
        private static DataRow CommandInfo;
        public static DateTime ngayKy1;
        /// <summary>
        /// View name used by FormLoc's grid search.
        /// </summary>
        public static string sqlTableView = "v_dmcc0";
        private static FormLoc _frmLoc;
        /// <summary>
        /// Becomes true once the first browse dialog returns, which lets the filter form really
        /// close.
        /// </summary>
        private static bool browseClosed;
        private static string strstore;

        /// <summary>
        /// Template number, -1 until CallReport sets it; Print passes it to the report manager.
        /// </summary>
        private static int KindStyleReport = -1;
        public override void Run()
        {
            Namespace = "FXBCNV";
            try
            {
                CommandInfo = LorlaNor.SysFunc.GetCommandInfo(StartupBase.SysObj, Menu_Id);
                M_ma_nt0 = StartupBase.SysObj.GetOption("M_MA_NT0").ToString();
                ngayKy1 = (DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_KY1");
                dtInfo = new DataTable();
                dtInfo.TableName = "TbInfo";
                dtInfo.Columns.Add("StartDate");
                dtInfo.Columns.Add("EndDate");
                if (CommandInfo != null)
                {
                    _frmLoc = new FormLoc();
                    browseClosed = false;
                    LorlaNor.SysFunc.LoadIcon(_frmLoc);
                    // The title uses the bar column for language "V" and bar2 otherwise, passed
                    // through Cat_Dau.
                    Title = LorlaNor.SysFunc.Cat_Dau(
                        M_LAN.ToString().Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                    _frmLoc.Title = Title;
                    var now = new DateTime();
                    now = DateTime.Now;
                    // Blocks until the filter form truly closes, and the whole report flow runs
                    // inside its button handler.
                    _frmLoc.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        public static void CallReport(bool isFirstLoad, int nam, int ky, int daucuoiky, string ma_bpcc, string group, string advance,int mau_bc)
        {
            // The procedure name is read from the command row on each call.
            strstore = CommandInfo["store_proc"].ToString();

            // The first pipe-separated segment of the template's browse definition gives the
            // column layout.
            string TableShow = GetTableShow(mau_bc,false);
            // Group selects which lookup the ma column links to. For example, "2" turns "ma:100:h"
            // into "ma:dm=dmbpts:100:h", while any other group leaves the layout unchanged.
            switch (group)
            {
                case "1":
                    TableShow = TableShow.Replace("ma:100:h", "ma:dm=dmplcc:100:h");
                    break;
                case "2":
                    TableShow = TableShow.Replace("ma:100:h", "ma:dm=dmbpts:100:h");
                    break;
                case "3":
                    TableShow = TableShow.Replace("ma:100:h", "ma:dm=dmnhomcc:100:h");
                    break;
                case "4":
                    TableShow = TableShow.Replace("ma:100:h", "ma:dm=dmtk:100:h");
                    break;
            }
            KindStyleReport = mau_bc;

            try
            {
                cmd = new SqlCommand();
                // EXEC @store runs the procedure whose name is in @store. The other arguments are
                // positional, so their order must match the procedure's parameters.
                cmd.CommandText = "EXEC @store @nam, @ky, @daucuoi,@ma_bpcc, @advance,@group";
                cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = strstore;
                // Numeric inputs are sent as Char values.
                cmd.Parameters.Add("@nam", SqlDbType.Char).Value = nam;
                cmd.Parameters.Add("@ky", SqlDbType.Char).Value = ky;
                cmd.Parameters.Add("@daucuoi", SqlDbType.Char).Value = daucuoiky;
                cmd.Parameters.Add("@ma_bpcc", SqlDbType.VarChar).Value = ma_bpcc;
                cmd.Parameters.Add("@advance", SqlDbType.NVarChar).Value = advance;
                cmd.Parameters.Add("@group", SqlDbType.Char).Value = group;

                // The first call builds the browse window; later calls (from the form or CTRL_R)
                // reuse oBrowse, which must already exist.
                if (isFirstLoad)
                {
                    dsFABCNV = StartupBase.SysObj.ExcuteReader(cmd);
                    dsFABCNV.Tables[0].TableName = "TableCT";
                    //lấy table view để xem

                    oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(StartupBase.SysObj, dsFABCNV.Tables["TableCT"].DefaultView,
                                                                 TableShow);

                    oBrowse.CTRL_R += oBrowse_CTRL_R;
                    oBrowse.CTRL_L += oBrowse_CTRL_L;
                    oBrowse.F7 += oBrowse_F7;
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = Title;
                }
                else
                {
                    dsFABCNV = StartupBase.SysObj.ExcuteReader(cmd);
                    dsFABCNV.Tables[0].TableName = "TableCT";
                    // Layouts are cleared and rebuilt from TableShow, since the group or template
                    // may have changed the columns. Sum fields are redefined before rebinding and
                    // summaries are refreshed afterwards.
                    oBrowse.DataGrid.FieldLayouts.Clear();
                    FieldLayout oField = SysFunc.CreateFieldLayout(StartupBase.SysObj, oBrowse.DataGrid as BasicGridView,
                                                                   TableShow, dsFABCNV.Tables["TableCT"]);
                    oBrowse.DataGrid.FieldLayouts.Add(oField);

                    SysFunc.CreateSumFieldList(StartupBase.SysObj, oBrowse.DataGrid as BasicGridView, TableShow);
                    oBrowse.DataGrid.DataSource = dsFABCNV.Tables["TableCT"].DefaultView;
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();
                }
                // A copy is added because a DataTable can belong to only one DataSet; it carries
                // the title for printing.
                dsFABCNV.Tables.Add(CreateTableInfo(nam, ky, daucuoiky).Copy());
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "FXBCNV_1";
                    oBrowse.ShowDialog();
                    // The flag is set before closing so the Closing handler no longer cancels,
                    // which ends Run's ShowDialog.
                    browseClosed = true;
                    _frmLoc.Close();
                }
            }
            catch (Exception ex)
            {
                // Errors from the query or grid setup are logged rather than rethrown.
                ErrorLog.CatchMessage(ex);
            }
        }

        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // With isFirstLoad false, the next confirm refreshes the current browse instead of
            // opening another.
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = Visibility.Visible;
            // Focus is deferred at Background priority so it runs after the window has become
            // visible.
            _frmLoc.Dispatcher.BeginInvoke(new Action(delegate
                {
                    _frmLoc.txtNam.Focus();
                }),
                System.Windows.Threading.DispatcherPriority.Background);
            // While the browse is open, closing the filter form is cancelled and the form is only
            // hidden.
            _frmLoc.Closing += (ss, ee) =>
                {
                    if (browseClosed) return;
                    ee.Cancel = true;
                    _frmLoc.Visibility = Visibility.Hidden;
                };
        }

        /// <summary>
        /// Picks Vbrowse1/Vbrowse2 for language "V" and Ebrowse1/Ebrowse2 otherwise, by template 0
        /// or 1. The value is split on '|': the first part is the summary layout and the second the
        /// detail layout. For example, "A|B" with isDetail false returns "A".
        /// </summary>
        private static string GetTableShow(int mau_bc ,bool isDetail)
        {
            string returnValue = string.Empty;
            string[] _Table = null;
            switch (StartupBase.M_LAN)
            {
                case "V":
                    switch (mau_bc)
                    {
                        case 0:
                            _Table = CommandInfo["Vbrowse1"].ToString().Split('|');
                            break;
                        case 1:
                            _Table = CommandInfo["Vbrowse2"].ToString().Split('|');
                            break;
                    }
                    break;
                default:
                    switch (mau_bc)
                    {
                        case 0:
                            _Table = CommandInfo["Ebrowse1"].ToString().Split('|');
                            break;
                        case 1:
                            _Table = CommandInfo["Ebrowse2"].ToString().Split('|');
                            break;
                    }
                    
                    break;
            }


            if (!isDetail)
                returnValue = _Table[0];
            else
            {
                returnValue = _Table[1];
            }
            return returnValue;
        }

        /// <summary>
        /// Builds a one-row table whose columns carry the title through default values, so the new
        /// row gets them without assignment. For example, ky 3 with daucuoiky 2 gives "CUỐI KỲ: 03
        /// NĂM " followed by the year, with months below 10 zero-padded.
        /// </summary>
        public static DataTable CreateTableInfo(int nam, int ky, int daucuoiky)
        {
            DataTable dtInfo = new DataTable();
            dtInfo.TableName = "TableInfo";
            //
            string value = ky + " NĂM " + nam;
            string valueeng = ky + " YEAR " + nam;
            if (ky < 10)
            {
                value = "0" + value;
                valueeng = "0" + valueeng;
            }
            if (daucuoiky == 1)
            {
                value = "ĐẦU KỲ: " + value;
                valueeng = "Begining period: " + valueeng;
            }
            else
            {
                value = "CUỐI KỲ: " + value;
                valueeng = "Ending period: " + valueeng;
            }
            //
            DataColumn newcol;
            newcol = new DataColumn("title", typeof (string));
            // Both titles are upper-cased, so the English one reads "ENDING PERIOD: ..." or
            // "BEGINING PERIOD: ...".
            newcol.DefaultValue = value.ToUpper();
            dtInfo.Columns.Add(newcol);
            //
            newcol = new DataColumn("title_eng", typeof (string));
            newcol.DefaultValue = valueeng.ToUpper();
            dtInfo.Columns.Add(newcol);
            //
            DataRow rowInfo = dtInfo.NewRow();
            dtInfo.Rows.Add(rowInfo);
            return dtInfo;
        }

        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Re-runs with the form's last confirmed year, period and flag, but reads the
            // department, group, filter and template as they stand now.
            CallReport(false, _frmLoc.mNam, _frmLoc.mKy, _frmLoc.mDauCuoi, _frmLoc.txtBpTS.Text.Trim(), _frmLoc.txtKieuBc.Value.ToString(), _frmLoc.GetStringAdvance(),_frmLoc.mMauBC);
        }

        private static void oBrowse_Esc(object sender, EventArgs e)
        {
            oBrowse.frmBrw.Close();
            if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                Application.Current.Shutdown();
        }

        private static void oBrowse_F7(object sender, EventArgs e)
        {
            Print();
        }

        private static void Print()
        {
            // The report file comes from the command row, and the template chosen in the last
            // CallReport selects the layout.
            SmReport.ReportManager oReport = new ReportManager(StartupBase.SysObj, CommandInfo["rep_file"].ToString() , KindStyleReport);
            // The browse grid's current filter is applied to TableCT before previewing, and
            // ResetFilter restores the full table afterwards.
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsFABCNV, "TableCT");
            oReport.Preview(dsFABCNV);
            SysFunc.ResetFilter(ref dsFABCNV, "TableCT");
        }

        private static decimal DecimalTryParse(object value)
        {
            decimal returnValue = 0;
            if (value != null)
                decimal.TryParse(value.ToString(), out returnValue);
            return returnValue;
        }
    }
}
