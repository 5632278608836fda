/*
 * Runs a report browse. Run loads the command row for the menu id, splits its parameter field and
 * shows the FrmLoc filter dialog modally. CallGridVouchers runs the command's stored procedure
 * with a date range and filter: on first load it builds the FormBrowse grid and shows it modally,
 * and later calls reuse the same SqlCommand and rebind the grid. Ctrl+L brings the filter dialog
 * back, Ctrl+R refreshes with its current values, and F7 adds a total table and previews the
 * report. DataSourceReport is the shared data set holding tbDetail and tbSum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using JalroTra;
using SysLib;
using LorlaNor;
using SmErrorLib;
using System.Data;
using Infragistics.Windows.DataPresenter;
using LorlaNor.SM.FormBrowse;
using SmReport;
using System.Diagnostics;
using System.Windows.Controls;
using System.Data.SqlClient;

namespace ZCCOTDBK3
{
    class StartUp : StartupBase
    {
        /// <summary>
        /// Passed unchanged to ReportManager in F7; nothing in this class assigns it.
        /// </summary>
        static int KindStyleReport = -1;
        private static FrmLoc _frmSearch;
        /// <summary>
        /// False until the browse window's ShowDialog returns; the Closing handler added on Ctrl+L
        /// reads it to choose between hiding and really closing the filter dialog.
        /// </summary>
        private static bool browseClosed;

        static FormBrowse oBrowse;
        public static DateTime M_ngay_ct0;
        public static string M_ma_nt0, Loai_ps = "", Loc_ps = "";
        /// <summary>
        /// Command row for Menu_Id. Its store_proc, parameter, bar, bar2, Vbrowse1, ebrowse1 and
        /// rep_file columns drive every other method, so those methods need Run to have loaded it.
        /// </summary>
        static DataRow CommandInfo;
        /// <summary>
        /// tbDetail is replaced on each load and tbSum on each F7 preview, so each name appears at
        /// most once.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        static string nhom_bc = "";
        /// <summary>
        /// Created on the first load and kept, so a refresh only changes parameter values.
        /// </summary>
        static System.Data.SqlClient.SqlCommand cmd;
        public override void Run()
        {                        
            StartupBase.Namespace = "ZCCOTDBK3";            
            try
            {                
                CommandInfo = SysFunc.GetCommandInfo(SysObj, StartupBase.Menu_Id);
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                if (CommandInfo == null)
                {
                    ExMessageBox.Show(3730, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK,
                          MessageBoxImage.Asterisk);
                    // When hosted inside ZalnoVel the application keeps running; a standalone run
                    // shuts down.
                    if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                        Application.Current.Shutdown();
                    return;
                }

                // The cast throws if the variable is not a DateTime, and the catch below logs it.
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");

                // The parameter needs at least two ';'-separated parts, e.g. "A;B" gives Loc_ps
                // "A" and Loai_ps "B"; fewer parts throw, and the catch logs the error.
                string[] arrPar = CommandInfo["parameter"].ToString().Split(';');
                Loc_ps = arrPar[0];
                Loai_ps = arrPar[1];
              
                _frmSearch = new FrmLoc();
                browseClosed = false;
                _frmSearch.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
                // Any language other than V uses the bar2 caption instead of bar.
                if(M_LAN!="V")_frmSearch.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());

                // Blocks until the filter dialog is closed.
                _frmSearch.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        public static void CallGridVouchers(bool isFirstLoad, object StartDate, object EndDate, string filter)
        {
            try
            {
                DataTable dt;
                DataSet data;

                if (isFirstLoad)
                {
                    cmd = new SqlCommand();
                    cmd.CommandText = "Exec " + CommandInfo["store_proc"] + " @StartDate , @EndDate , @Condition";
                    // An empty value is sent as an empty string; otherwise it is cast to DateTime
                    // and sent as an eight-digit yyyyMMdd string. A non-date value throws and is
                    // logged by the catch.
                    cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : String.Format("{0:yyyyMMdd}", ((DateTime)StartDate));
                    cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : String.Format("{0:yyyyMMdd}", ((DateTime)EndDate));
                    cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = filter;
                    data = SysObj.ExcuteReader(cmd);
                    dt = data.Tables[0];
                    // A DataTable can belong to only one DataSet, so it is detached from the
                    // returned set before it is added to DataSourceReport.
                    data.Tables.Remove(dt);
                    dt.TableName = "tbDetail";
                    DataSourceReport.Tables.Add(dt);
                    
                    oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, dt.DefaultView, GetTableShow());

                    oBrowse.F7 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F7(oBrowse_F7);
                    oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.CTRL_L += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
                    // Rows are coloured by the tag column, the same column F7 uses to pick rows
                    // for totals.
                    oBrowse.SetRowColorByTag("tag", "0");
                    if(M_LAN!="V")oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                }
                else
                {
                    cmd.Parameters["@StartDate"].Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : String.Format("{0:yyyyMMdd}", ((DateTime)StartDate));
                    cmd.Parameters["@EndDate"].Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : String.Format("{0:yyyyMMdd}", ((DateTime)EndDate));
                    cmd.Parameters["@Condition"].Value = filter;
                    
                    string TableShow = GetTableShow();
                    // The old tbDetail must go before the new one is added, because table names in
                    // a DataSet must be unique.
                    if (DataSourceReport.Tables.Contains("tbDetail"))
                        DataSourceReport.Tables.Remove("tbDetail");
                    
                    data = SysObj.ExcuteReader(cmd);
                    dt = data.Tables[0];
                    data.Tables.Remove(dt);
                    dt.TableName = "tbDetail";
                    // The layout and sum fields are rebuilt from TableShow against the new table
                    // before it is bound to the grid.
                    oBrowse.DataGrid.FieldLayouts.Clear();
                    FieldLayout fl = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, TableShow, dt);
                    oBrowse.DataGrid.FieldLayouts.Add(fl);
                    SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, TableShow);
                    oBrowse.DataGrid.DataSource = dt.DefaultView;
                    DataSourceReport.Tables.Add(dt);

                    // Existing summary definitions are cleared first, then UpdateSumaryFields
                    // recreates them.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();
                }                

                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "ZCCOTDBK3_0";
                    // Blocks until the browse closes. browseClosed is set before the filter dialog
                    // is closed, so its Closing handler lets it close.
                    oBrowse.ShowDialog();
                    browseClosed = true;
                    _frmSearch.Close();
                }
            }
            catch (Exception ex)
            {

                ErrorLog.CatchMessage(ex);
            }
        }

        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // Shows the filter dialog again with isFirstLoad cleared and the start-date box
            // focused.
            _frmSearch.isFirstLoad = false;
            _frmSearch.Visibility = Visibility.Visible;
            _frmSearch.txtNgay_ct1.Focus();
            // While browseClosed is false, closing the dialog is cancelled and it is only hidden,
            // so the same instance can be shown again.
            _frmSearch.Closing += (ss, ee) =>
            {
                if (browseClosed) return;
                ee.Cancel = true;
                _frmSearch.Visibility = Visibility.Hidden;
            };
        }

        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            string filter = _frmSearch.GetFilter();
            bool isNotConvert = true;
            if (_frmSearch.cbMauBaoCao2.Value.ToString().Equals("1")) isNotConvert = false;
            // Refreshes the open browse with the dialog's current dates and filter.
            CallGridVouchers(false,_frmSearch.txtNgay_ct1.Value, _frmSearch.txtNgay_ct2.Value, filter);          
            
        }

        static void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager report = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport,nhom_bc);
            // tbDetail is adjusted from the browse grid before preview, and ResetFilter undoes
            // this after the preview.
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "tbDetail");

            var dtSum = DataSourceReport.Tables["tbDetail"].Clone();
            dtSum.TableName = "tbSum";
            // Only rows whose tag is "1" after trimming count. If there are none, tbSum keeps
            // tbDetail's columns but has no rows.
            var rslt = DataSourceReport.Tables["tbDetail"].Rows.Cast<DataRow>().Where(x => x["tag"].ToString().Trim() == "1");
            if (rslt.Any())
            {
                dtSum.Rows.Add(dtSum.NewRow());
                foreach (var row in rslt)
                {
                    // sl, tien and gia are each summed into the single row, with nulls counting as
                    // zero, e.g. sl values 2, DBNull and 3 give 5.
                    dtSum.Rows[0]["sl"] = ToDec(dtSum.Rows[0]["sl"]) + ToDec(row["sl"]);
                    dtSum.Rows[0]["tien"] = ToDec(dtSum.Rows[0]["tien"]) + ToDec(row["tien"]);
                    dtSum.Rows[0]["gia"] = ToDec(dtSum.Rows[0]["gia"]) + ToDec(row["gia"]);
                }
            }
            // Replaces the tbSum from any earlier preview so the add does not fail on a duplicate
            // name.
            if (DataSourceReport.Tables.Contains("tbSum")) DataSourceReport.Tables.Remove("tbSum");
            DataSourceReport.Tables.Add(dtSum);
            report.Preview(DataSourceReport);
            SysFunc.ResetFilter(ref DataSourceReport, "tbDetail");
        }
       
        public static string GetTableShow()
        {
            string TableShow = string.Empty;
            // V selects the Vbrowse1 column layout; any other language uses ebrowse1.
            if (M_LAN == "V")
                TableShow = CommandInfo["Vbrowse1"].ToString();
            else
                TableShow = CommandInfo["ebrowse1"].ToString();
            return TableShow;
        }

        static decimal ToDec(object value)
        {
            // Null and DBNull become 0; Convert.ToDecimal throws on values it cannot convert, such
            // as non-numeric text.
            if (value == null || value == System.DBNull.Value) return 0;

            return Convert.ToDecimal(value);
        }        

    }
  
}
