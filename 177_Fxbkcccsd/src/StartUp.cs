/*
 * Runs one report session. Run loads the command row for Menu_Id and the M_MA_NT0 and M_NGAY_KY1
 * settings, then shows FrmLoc modally. CallGridVouchers runs the command's stored procedure with
 * the search values. On first load it builds a FormBrowse over the result, and on later calls it
 * swaps a fresh tbDetail into that browse. The browse keys call back here: CTRL_L reopens the
 * hidden search form, CTRL_R re-runs the query with its current values, and F7 previews a report
 * from DataSourceReport. All state is static and shared by these handlers, and everything after
 * Run depends on CommandInfo having been set there.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using JalroTra;
using System.Windows;
using LorlaNor;
using SmReport;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;

namespace Fxbkcccsd
{
    public class StartUp : StartupBase
    {
        public static DateTime M_ngay_ct0;
        public static string M_ma_nt0;
        static FrmLoc _frmSearch;
        /// <summary>
        /// This becomes true only when the first-load browse dialog returns. Until then, the search
        /// form's Closing handler turns a close into a hide.
        /// </summary>
        static bool browseClosed;
        static LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        /// <summary>
        /// Holds tbInfo, tbDetail and, after F7, tbSummary for the report preview. It lives across
        /// refreshes, so each table must be removed before a table of the same name is added.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        public static DateTime M_NGAY_KY1;
        static DataRow CommandInfo;
        /// <summary>
        /// This is -1 until the first query, then 1 for the detail layout or 2 otherwise, and it is
        /// passed to ReportManager on F7.
        /// </summary>
        static int KindStyleReport = -1;
        public override void Run()
        {
            Namespace = "Fxbkcccsd";

            try
            {
               
                // The command row supplies the procedure name, browse templates, title and report
                // file that the later steps read.
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_NGAY_KY1 = Convert.ToDateTime(SysObj.GetSysVar("M_NGAY_KY1"));

                // Without a command row there is no procedure, template or title to build from.
                // The shutdown is skipped when the host process is ZalnoVel, so only a standalone
                // run exits.
                if (CommandInfo == null)
                {

                    ExMessageBox.Show(285, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", icon: MessageBoxImage.Asterisk);
                    if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                        Application.Current.Shutdown();
                    return;
                }
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
               
                _frmSearch = new FrmLoc();                
                browseClosed = false;
                _frmSearch.Title = SysFunc.Cat_Dau(CommandInfo[M_LAN.Equals("V") ? "bar" : "bar2"].ToString());
                // This is modal, and the whole browse session runs inside this call, because OK
                // calls CallGridVouchers, which opens the browse as a further dialog.
                _frmSearch.ShowDialog();
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }


        private static SqlCommand cmd;
        public static void CallGridVouchers(bool isFirstLoad, object Nam, object Ky, object dau_cuoi, string ma_bpts, string filter, bool KindReport)
        {
            try
            {
                cmd = new SqlCommand();
              // Only the part of store_proc before the first | is used. For example, "p1|x" gives
              // "Exec p1 @Year , @Period, ...", and the five values go in as SQL parameters.
              cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[0] + " @Year , @Period, @Dau_cuoi ,@ma_bpts, @advandce";
                cmd.Parameters.Add("@Year", System.Data.SqlDbType.Int).Value = Nam;
                cmd.Parameters.Add("@Period", System.Data.SqlDbType.Int).Value = Ky;
                cmd.Parameters.Add("@Dau_cuoi", System.Data.SqlDbType.Int).Value = dau_cuoi;                
                cmd.Parameters.Add("@ma_bpts", System.Data.SqlDbType.VarChar).Value =  ma_bpts;
                cmd.Parameters.Add("@advandce", System.Data.SqlDbType.NVarChar).Value = filter;
               
                KindStyleReport = KindReport ? 1 : 2;
                // The browse template is the part before | of Vbrowse1, or of Ebrowse1 when M_LAN
                // is not V.
                string r_tem = CommandInfo["Vbrowse1"].ToString().Split('|')[0];
                if (!M_LAN.Equals("V"))
                {
                    r_tem = CommandInfo["Ebrowse1"].ToString().Split('|')[0];
                }

                DataTable tbDetail;
                if (isFirstLoad)
                {
                    // tbInfo is added only on first load. Refreshes replace tbDetail and update
                    // the tbInfo row.
                    DataTable tbInfo = new DataTable("tbInfo");
                    tbInfo.Columns.Add("Year", typeof(int));
                    tbInfo.Columns.Add("Period", typeof(int));
                    tbInfo.Columns.Add("BeginEnd", typeof(int));
                    tbInfo.Rows.Add(new object[] { Nam, Ky, dau_cuoi });
                    DataSourceReport.Tables.Add(tbInfo);
                    // The result is copied because a DataTable can belong to only one DataSet, and
                    // this one is added to DataSourceReport next.
                    tbDetail = SysObj.ExcuteReader(cmd).Tables[0].Copy();
                    tbDetail.TableName = "tbDetail";                    
                    DataSourceReport.Tables.Add(tbDetail);
                    oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, tbDetail.DefaultView, r_tem);
                    // F7 previews, CTRL_R refreshes and CTRL_L reopens the search form, and all
                    // three handlers work from the static fields of this class.
                    oBrowse.F7 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F7(oBrowse_F7);
                    oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.CTRL_L += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);                   
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo[M_LAN.Equals("V") ? "bar" : "bar2"].ToString());
                    oBrowse.SetRowColorByTag("ftag", "0");
                }
                else
                {
                    // The old tbDetail is removed first, because a second table with the same name
                    // cannot be added to the set.
                    if (DataSourceReport.Tables.Contains("tbDetail")) DataSourceReport.Tables.Remove("tbDetail");
                    // tbInfo keeps the single row added on first load, and its values are
                    // overwritten in place.
                    DataSourceReport.Tables["tbInfo"].Rows[0].ItemArray = new object[] { Nam, Ky, dau_cuoi };
                    tbDetail = SysObj.ExcuteReader(cmd).Tables[0].Copy();
                    tbDetail.TableName = "tbDetail";                    
                    // The field layout and sum fields are rebuilt from the template against the
                    // new table before it becomes the grid's data source.
                    oBrowse.DataGrid.FieldLayouts.Clear();
                    var fl = LorlaNor.SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, r_tem, tbDetail);
                    oBrowse.DataGrid.FieldLayouts.Add(fl);
                    SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, r_tem);
                    oBrowse.DataGrid.DataSource = tbDetail.DefaultView;
                    DataSourceReport.Tables.Add(tbDetail);
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();
                }
                // Only the first call opens the browse. ShowDialog blocks until the user closes
                // it, while refreshes made meanwhile return right after updating the grid.
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "Fxbkcccsd_1";
                    oBrowse.ShowDialog();
                    // The flag lets the Closing handler allow the real close, and closing the
                    // search form ends the ShowDialog in Run.
                    browseClosed = true;
                    _frmSearch.Close();
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// The form is shown again with isFirstLoad false, so its OK refreshes the existing browse
        /// instead of creating another one. Focus is posted at Background priority so it runs after
        /// the form becomes visible.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmSearch.isFirstLoad = false;
            _frmSearch.Visibility = Visibility.Visible;
            _frmSearch.Dispatcher.BeginInvoke(new Action(() =>
            {
                _frmSearch.txtNam.Focus();
            }), System.Windows.Threading.DispatcherPriority.Background);
            // While the browse is still open, this turns any close of the search form into a hide,
            // so the form can be shown again.
            _frmSearch.Closing += new System.ComponentModel.CancelEventHandler((ss, ee) =>
            {
                if (browseClosed) return;
                ee.Cancel = true;
                _frmSearch.Visibility = Visibility.Hidden;
            });
        }

        /// <summary>
        /// The query is re-run from the hidden search form's current values, and cbMauBaoCao2 picks
        /// the layout the same way as in OK.
        /// </summary>
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            bool isDetail = true;
            if (_frmSearch.cbMauBaoCao2.Value.ToString().Equals("1"))
                isDetail = false;

            CallGridVouchers(false, _frmSearch.txtNam.Value, _frmSearch.txtKy.Value, _frmSearch.txtDaukyCuoiky.Value, _frmSearch.txtBpTS.Text.Trim(), _frmSearch.GetFilter(), isDetail);
        }

        /// <summary>
        /// Builds the report data: tbDetail is taken from the browse grid, a one-row tbSummary is
        /// added, the report is previewed, and the filter is then reset.
        /// </summary>
        static void oBrowse_F7(object sender, EventArgs e)
        {

            ReportManager rpt = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "tbDetail");
            DataTable tbSummary = new DataTable("tbSummary");
            tbSummary.Columns.Add("SumNguyen_gia", typeof(decimal));
            tbSummary.Columns.Add("SumGt_da_kh", typeof(decimal));
            
            decimal SumNguyen_gia = 0;
            decimal SumGt_da_kh = 0;
            // Only rows whose ftag is 1 are summed. For example, two such rows with nguyen_gia 100
            // and 50 and gt_da_kh 30 and 20 give 150 and 50.
            for (int i = 0; i < DataSourceReport.Tables["tbDetail"].Rows.Count; i++)
            {
              if (DataSourceReport.Tables["tbDetail"].Rows[i]["ftag"].ToString().Equals("1"))
              {
                  SumNguyen_gia += Convert.ToDecimal(DataSourceReport.Tables["tbDetail"].Rows[i]["nguyen_gia"]);
                  SumGt_da_kh += Convert.ToDecimal(DataSourceReport.Tables["tbDetail"].Rows[i]["gt_da_kh"]);
              }
            }
            tbSummary.Rows.Add(new object[] { SumNguyen_gia, SumGt_da_kh});
            // Any tbSummary from an earlier F7 is removed so the name stays unique in the set.
            if (DataSourceReport.Tables.Contains("tbSummary")) DataSourceReport.Tables.Remove("tbSummary");
            DataSourceReport.Tables.Add(tbSummary);
            rpt.Preview(DataSourceReport);
            // This runs after Preview returns and is paired with the DSCopyWithFilter call on the
            // same tbDetail table.
            SysFunc.ResetFilter(ref DataSourceReport, "tbDetail");
        }
    }
}
