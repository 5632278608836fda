/*
 * Drives a report screen backed by SQL Server stored procedures and an Infragistics grid. Run
 * loads the menu's command row and opens the FrmLoc filter dialog. CallGridVouchers with
 * isFirstLoad true runs the first procedure named in store_proc and shows its first result table
 * in a modal FormBrowse grid. Later calls with isFirstLoad false reuse that grid and command. All
 * state is held in static fields, so a first load must happen before any refresh. Grid keys reopen
 * the filter (Ctrl+L), refresh in place (Ctrl+R), open the selected row's detail from the second
 * procedure (F5) and preview a report (F7).
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using SmReport;
using LorlaNor;
using SmErrorLib;
using JalroTra;
using System.Windows.Input;
using JalroTra;
using JalroTra;

namespace Poth1_NK
{
    class StartUp : JalroTra.StartupBase
    {
        /// <summary>
        /// Created once in Run. Ctrl+L reshows it and Ctrl+R reads its current filter values, so it
        /// must outlive the grid's first load.
        /// </summary>
        private static FrmLoc _frmSearch;
        public static int m_Tinh_dc = 1;

        public override void Run()
        {
            Namespace = "Poth1_NK";
            try
            {
                // The command row supplies every setting used below: titles (bar, bar2), procedure
                // names (store_proc), grid layout names (VBrowse1/2, EBrowse1/2) and the report
                // file (rep_file).
                CommandInfo = SysFunc.GetCommandInfo(StartupBase.SysObj, Menu_Id);
                M_ma_nt0 = (SysObj.GetOption("M_MA_NT0")).ToString();

                // With no command row for the menu nothing is shown and the process falls through
                // to the exit below.
                if (CommandInfo != null)
                {
                    _frmSearch = new FrmLoc();
                    _frmSearch.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
                    // Any language code other than "V" takes the bar2 title.
                    if (M_LAN != "V")
                        _frmSearch.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());

                    _frmSearch.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
            // Reached after the dialog closes or after a logged error, so the process ends in
            // every case.
            System.Environment.Exit(0);
        }
        private static string StartDate = string.Empty;
        private static string EndDate = string.Empty;
        private static string Condition = string.Empty;
        private static LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        /// <summary>
        /// Built on first load and re-executed on each refresh with freshly added parameters.
        /// </summary>
        private static SqlCommand cmd;
        private static DataTable tbDetail;
        public static string TableList = "v_ct70";
        public static DataRow CommandInfo;
        
        public static string M_ma_nt0;
        public static void CallGridVouchers(bool isFirstLoad,object SDate, string kyBc, decimal soKyBc, string filter,  bool loaibc)
        {
            
            try
            {
                // A null or empty date becomes "". Any other value is cast to DateTime and
                // formatted as year, month, day digits. A non-DateTime value throws here and is
                // only logged by the catch below.
                StartDate = (SDate == null || string.IsNullOrEmpty(SDate.ToString())) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)SDate);
                Condition = filter;
                loai_bc = loaibc;
                if (isFirstLoad)
                {
                    cmd = new SqlCommand();
                    // store_proc holds pipe-separated procedure names. For "procA|procB", procA
                    // runs here and procB runs in the F5 detail. Arguments are passed by position
                    // in this order.
                    cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[0] + " @Ngay_ct00 ,@Kieu_bc,@Ky_bc, @cKey";
                    cmd.Parameters.Add("@Ngay_ct00", SqlDbType.VarChar).Value = StartDate;
                    cmd.Parameters.Add("@Kieu_bc", SqlDbType.Char).Value = kyBc;
                    cmd.Parameters.Add("@Ky_bc", SqlDbType.Int).Value = soKyBc;
                    cmd.Parameters.Add("@cKey", SqlDbType.NVarChar).Value = filter;

                    DataSet ds = StartupBase.SysObj.ExcuteReader(cmd);
                    tbDetail = ds.Tables[0];
                    // Detaching the table from its DataSet lets it be renamed and bound to the
                    // grid on its own.
                    ds.Tables.Remove(tbDetail);
                    tbDetail.TableName = "tbDetail";

                    string CalsFormName = "";

                    
                    // loai_bc true selects the Browse1 layouts and false the Browse2 layouts, each
                    // in the V or E variant by language. The first pipe segment is the summary
                    // layout. F5 uses the second.
                    if (loai_bc)
                        CalsFormName = (M_LAN == "V") ? CommandInfo["VBrowse1"].ToString().Trim().Split('|')[0] : CommandInfo["EBrowse1"].ToString().Trim().Split('|')[0];
                    else
                        CalsFormName = (M_LAN == "V") ? CommandInfo["VBrowse2"].ToString().Trim().Split('|')[0] : CommandInfo["EBrowse2"].ToString().Trim().Split('|')[0];

                    oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(StartupBase.SysObj, tbDetail.DefaultView, CalsFormName);
                    oBrowse.ObrowseView = tbDetail.DefaultView;
                   
                    // Deferring to Background priority lets the grid finish its own setup first,
                    // so the single-field header sort is not overwritten.
                    oBrowse.frmBrw.Loaded += delegate (object s, RoutedEventArgs e)
                    {
                        oBrowse.frmBrw.Dispatcher.BeginInvoke(
                                    DispatcherPriority.Background,
                                    new Action(() =>
                                    {
                                        oBrowse.frmBrw.oBrowse.FieldSettings.LabelClickAction = LabelClickAction.SortByOneFieldOnly;
                                       
                                    })
                                   );
                    };

                    
                    oBrowse.F7 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F7(oBrowse_F7);
                    oBrowse.F5 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F5(oBrowse_F5);
                  
                    oBrowse.frmBrw.PreviewKeyDown += frmBrw_PreviewKeyDown;
                    oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.CTRL_L += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau((Poth1_NK.StartUp.M_LAN.Equals("V") ? Poth1_NK.StartUp.CommandInfo["bar"].ToString() : Poth1_NK.StartUp.CommandInfo["bar2"].ToString()));
                    oBrowse.frmBrw.LanguageID = "POTH1_NK_1";

                    // ShowDialog blocks until the grid closes, after which the WPF application is
                    // shut down.
                    oBrowse.ShowDialog();
                    Application.Current.Shutdown();
                }
                else
                {
                    // Clearing first means each refresh sends exactly one value per parameter.
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add("@Ngay_ct00", SqlDbType.VarChar).Value = StartDate;
                    cmd.Parameters.Add("@Kieu_bc", SqlDbType.Char).Value = kyBc;
                    cmd.Parameters.Add("@Ky_bc", SqlDbType.Int).Value = soKyBc;
                    cmd.Parameters.Add("@cKey", SqlDbType.NVarChar).Value = filter;
                    DataSet ds = StartupBase.SysObj.ExcuteReader(cmd);
                    tbDetail = ds.Tables[0];
                    ds.Tables.Remove(tbDetail);
                    tbDetail.TableName = "tbDetail";

                    string CalsFormName = "";
                    if (loai_bc==true)
                        CalsFormName = (M_LAN == "V") ? CommandInfo["VBrowse1"].ToString().Trim().Split('|')[0] : CommandInfo["EBrowse1"].ToString().Trim().Split('|')[0];
                    else
                        CalsFormName = (M_LAN == "V") ? CommandInfo["VBrowse2"].ToString().Trim().Split('|')[0] : CommandInfo["EBrowse2"].ToString().Trim().Split('|')[0];

                    // The layout is rebuilt rather than reused because a refresh can switch
                    // loai_bc and therefore the layout name.
                    oBrowse.DataGrid.FieldLayouts.Clear();
                    FieldLayout layout = SysFunc.CreateFieldLayout(StartupBase.SysObj, (oBrowse.DataGrid as BasicGridView), CalsFormName, tbDetail);
                    oBrowse.DataGrid.FieldLayouts.Add(layout);
                    SysFunc.CreateSumFieldList(StartupBase.SysObj, (oBrowse.DataGrid as BasicGridView), CalsFormName);
                    oBrowse.DataGrid.DataSource = tbDetail.DefaultView;
                    // Old summaries are dropped so UpdateSumaryFields rebuilds them from the new
                    // layout's sum list.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();                    
                    ((Button)oBrowse.frmBrw.ToolBar.FindName("btnEdit")).IsEnabled = false;
                }

            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }

        }

        /// <summary>
        /// Set by every CallGridVouchers call. F5 reads it to choose the matching detail layout.
        /// </summary>
        private static bool loai_bc = false;
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmSearch.isFirstLoad = false;
            _frmSearch.Visibility = Visibility.Visible;
            _frmSearch.Dispatcher.BeginInvoke(new Action(() => { _frmSearch.txtDsManx.Focus(); }), DispatcherPriority.Background);
            // Closing is cancelled and the form hidden, so the same instance and its entered
            // values remain available to Ctrl+R.
            _frmSearch.Closing += new System.ComponentModel.CancelEventHandler((ss, ee) => {ee.Cancel = true; _frmSearch.Visibility = Visibility.Hidden; });
        }

        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            bool loaibc = true;
            // A report type value of "1" selects the Browse2 layouts. Any other value keeps
            // Browse1.
            if (_frmSearch.cbmau_bc.Value.ToString().Equals("1"))
                loaibc = false;

            CallGridVouchers(false, _frmSearch.TxtStartDateTime.Value,
                _frmSearch.cbKybc.Value.ToString(), _frmSearch.txtSokyBc.nValue, _frmSearch.GetFilter(), loaibc);
        }

        static void frmBrw_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Only an unmodified F5 opens the detail. Shift+F5, Ctrl+F5 and similar are ignored.
            if (Keyboard.IsKeyDown(Key.F5) && Keyboard.Modifiers == ModifierKeys.None)
            {
                oBrowse_F5(null, null);
            }
        }

        private static void oBrowse_F5(object sender, EventArgs e)
        {
            try
            {
                // Group or summary rows carry no ngay1/ngay2 values, so only data records go on to
                // the detail query.
                if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != Infragistics.Windows.DataPresenter.RecordType.DataRecord)
                    return;
                // These locals hide the static fields of the same name, so the summary's saved
                // StartDate is left unchanged. A DBNull or empty value becomes "".
                string StartDate = String.IsNullOrEmpty((oBrowse.ActiveRecord.DataItem as DataRowView)["ngay1"].ToString()) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)(oBrowse.ActiveRecord.DataItem as DataRowView)["ngay1"]);
                string EndDate = String.IsNullOrEmpty((oBrowse.ActiveRecord.DataItem as DataRowView)["ngay2"].ToString()) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)(oBrowse.ActiveRecord.DataItem as DataRowView)["ngay2"]);               

                SqlCommand cmd = new SqlCommand();
                // Takes the second pipe segment. A store_proc with no pipe throws here, and the
                // exception is only logged.
                cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[1] + " @StartDate , @EndDate , @Condition";
                cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = StartDate;
                cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = EndDate;
                cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = Condition;

                string CalsFormName = "";
                if (loai_bc == true)
                    CalsFormName = (M_LAN == "V") ? CommandInfo["VBrowse1"].ToString().Trim().Split('|')[1] : CommandInfo["EBrowse1"].ToString().Trim().Split('|')[1];
                else
                    CalsFormName = (M_LAN == "V") ? CommandInfo["VBrowse2"].ToString().Trim().Split('|')[1] : CommandInfo["EBrowse2"].ToString().Trim().Split('|')[1];

                // The detail grid binds straight to the first table returned. It has no key
                // handlers, so it is view-only.
                LorlaNor.SM.FormBrowse.FormBrowse detailBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(StartupBase.SysObj, StartupBase.SysObj.ExcuteReader(cmd).Tables[0].DefaultView, CalsFormName);
                detailBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                detailBrowse.frmBrw.Title = SysFunc.Cat_Dau((Poth1_NK.StartUp.M_LAN.Equals("V") ? Poth1_NK.StartUp.CommandInfo["bar"].ToString() : Poth1_NK.StartUp.CommandInfo["bar2"].ToString()));
                detailBrowse.frmBrw.LanguageID = "Poth1_NKDetail";
                detailBrowse.ShowDialog();
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
        private static void oBrowse_F7(object sender, EventArgs e)
        {
            SmReport.ReportManager rm = new SmReport.ReportManager(StartupBase.SysObj, CommandInfo["rep_file"].ToString());
            // The preview receives an empty DataSet, so no rows from the grid are passed to the
            // report.
            rm.Preview(new DataSet());
        }
    }
}
