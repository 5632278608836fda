/*
 * Runs a report: Run reads command settings and system options into static fields, then shows
 * FrmFilter modally. The filter's OK calls CallReport, which executes the stored procedure named
 * in the settings. CallReport stores the result as tbDetail in the shared dsReport and, on the
 * first call, builds and shows the browse window. Later calls reload the same grid. In the browse
 * window, Ctrl+L reopens the filter, Ctrl+R reruns the last query, and F7 or Ctrl+P preview the
 * report from dsReport. All state is static, so Run must set CommandInfo before any handler runs,
 * and a refresh needs oBrowse from a first-load call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Windows;
using DalnoLio;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmReport4;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;

namespace POBK1_2A
{
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Shared by both files: the filter adds its info table and CallReport adds tbDetail. The
        /// whole set is passed to report previews.
        /// </summary>
        public static System.Data.DataSet dsReport = new System.Data.DataSet();
        /// <summary>
        /// These hold the last query's inputs, so Ctrl+R, F7 and Ctrl+P can reuse them.
        /// KindStyleReport stays -1 until CallReport first runs.
        /// </summary>
        static string StartDate = string.Empty;
        static string EndDate = string.Empty;
        static string Condition = string.Empty;
        static int KindStyleReport = -1;
        /// <summary>
        /// While this stays "*", F7 passes "0" to the report manager.
        /// </summary>
        static string Noco = "*";
        public static DataRow CommandInfo;
        public static string Title = "";
        /// <summary>
        /// Handed to the filter's GridSearch as its table list.
        /// </summary>
        public static string TableList = "v_POBK1";
        public static DateTime M_ngay_ct0;
        public static string M_IP_TIEN, M_IP_TIEN_NT, M_MA_NT0;
        private static FormBrowse oBrowse;
        private static FrmFilter _Form;
        /// <summary>
        /// Set to true after the browse window's dialog returns. The filter's Closing handler then
        /// allows a real close.
        /// </summary>
        private static bool browseClosed;
        private static SqlCommand cmd;
        public override void Run()
        {
            Namespace = "POBK1_2A";
            CommandInfo = SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id);
            // Without command settings the dialog cannot be built. The application is shut down
            // unless it runs inside a process named ZalnoVel, where Shutdown would end that host.
            if (CommandInfo == null)
            {
                ExMessageBox.Show(695, StartupBase.SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                if(!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
                return;
            }
            M_MA_NT0 = StartupBase.SysObj.GetOption("M_MA_NT0").ToString();
            // The cast throws unless M_NGAY_KY1 holds a DateTime.
            M_ngay_ct0 = (DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_KY1");
            M_IP_TIEN = StartupBase.SysObj.GetOption("M_IP_TIEN").ToString();
            M_IP_TIEN_NT = StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString();

            // Language "V" uses the bar column, any other language uses bar2.
            Title = SysFunc.Cat_Dau((!StartupBase.M_LAN.Equals("V")) ? CommandInfo["bar2"].ToString() : CommandInfo["bar"].ToString());
            _Form = new FrmFilter();
            browseClosed = false;
            SysFunc.LoadIcon(_Form);
            _Form.Title = Title;
            // Run waits here while the filter is open. The first OK reaches CallReport, whose
            // browse window closes the filter on exit, which ends Run.
            _Form.ShowDialog();

        }
        /// <summary>
        /// Dates are written as dd-MM-yyyy, for example 5 March 2015 gives "05-03-2015". A value
        /// whose text is empty gives "", and any other value must be a DateTime or the cast throws.
        /// </summary>
        public static DataTable CreateTableInfo(object tu_ngay, object den_ngay)
        {
            DataTable tableInfo = new DataTable("tableInfo");
            tableInfo.Columns.Add("ngay_ct1");
            tableInfo.Columns.Add("ngay_ct2");
            tableInfo.Columns.Add("ma_nt0");
            var tNgay = string.IsNullOrEmpty(tu_ngay.ToString()) ? "" : string.Format("{0:dd-MM-yyyy}", (DateTime)tu_ngay);
            var dNgay = string.IsNullOrEmpty(den_ngay.ToString()) ? "" : string.Format("{0:dd-MM-yyyy}", (DateTime)den_ngay);
            tableInfo.Rows.Add(tNgay, dNgay, M_MA_NT0);
            return tableInfo;
        }
        public static void CallReport(bool isFirstLoad, object tu_ngay, object den_ngay, string condition, int mau_bc)
        {
            System.Data.DataTable dt;
            string select = string.Empty;
            Condition = condition;
            KindStyleReport = mau_bc;
            var tableShow = GetTableShow(KindStyleReport);
            // The procedure receives yyyyMMdd text, for example 5 March 2015 gives "20150305".
            // Empty input gives "".
            StartDate = string.IsNullOrEmpty(tu_ngay.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)tu_ngay);
            EndDate = string.IsNullOrEmpty(den_ngay.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)den_ngay);
            // The two column lists differ only in ten_kh versus ten_kh2.
            if (StartupBase.M_LAN == "V")
            {
                select = "a.stt, a.ngay_ct, a.so_ct, a.ma_kh, a.ten_kh, a.tien_nt0, a.cp_nt, a.ma_nt, a.ty_giaf, a.tien0, a.cp, a.tien_nhap, a.thue, a.t_tt, a.ngay_hds, a.so_hds, a.ma_nx, a.dien_giai, a.ngay_lct, a.ma_qs, a.ma_ct, a.ma_dvcs,a.date, a.time, a.user_name,a.date0, a.time0, a.user_name0";
            }
            else
            {
                select = "a.stt, a.ngay_ct, a.so_ct, a.ma_kh, a.ten_kh2, a.tien_nt0, a.cp_nt, a.ma_nt, a.ty_giaf, a.tien0, a.cp, a.tien_nhap, a.thue, a.t_tt, a.ngay_hds, a.so_hds, a.ma_nx, a.dien_giai, a.ngay_lct, a.ma_qs, a.ma_ct, a.ma_dvcs,a.date, a.time, a.user_name,a.date0, a.time0, a.user_name0";
            }
            if (isFirstLoad)
            {
                #region SqlCommand
                cmd = new SqlCommand();
                // The procedure name is the part of store_proc before the first '|'. For example,
                // "procA|procB" runs procA.
                cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[0] + " @StartDate, @EndDate, @Condition, @Select, @Join, @add_sohd_ngay_hd";
                cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = StartDate;
                cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = EndDate;
                // The extra " and " means the procedure receives text such as " and 1=1 and so_ct
                // >= ...".
                cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = " and " + condition;
                cmd.Parameters.Add("@Select", SqlDbType.NVarChar).Value = select;
                cmd.Parameters.Add("@Join", SqlDbType.NVarChar).Value = "";
                cmd.Parameters.Add("@add_sohd_ngay_hd", SqlDbType.Int).Value = 1;
                #endregion

                Sql.ExcuteReader(cmd);
                var ds = StartupBase.SysObj.ExcuteReader(cmd);
                dt = ds.Tables[0];
                // The table is detached first because a DataTable can belong to only one DataSet;
                // adding it to dsReport while still in ds would throw.
                ds.Tables.Remove(dt);
                dt.TableName = "tbDetail";
                dsReport.Tables.Add(dt);
                // Key handlers are attached only here, so each is wired once per run.
                oBrowse = new FormBrowse(StartupBase.SysObj, dt.DefaultView, tableShow);
                oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);
                oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau((!StartupBase.M_LAN.Equals("V")) ? CommandInfo["bar2"].ToString() : CommandInfo["bar"].ToString());
                oBrowse.SetRowColorByTag("tag", "0");
            }
            else
            {
                #region SqlCommand
                cmd = new SqlCommand();
                cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[0] + " @StartDate, @EndDate, @Condition, @Select, @Join, @add_sohd_ngay_hd";
                cmd.Parameters.Add("@StartDate", SqlDbType.Char).Value = StartDate;
                cmd.Parameters.Add("@EndDate", SqlDbType.Char).Value = EndDate;
                cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = " and " + condition;
                cmd.Parameters.Add("@Select", SqlDbType.NVarChar).Value = select;
                cmd.Parameters.Add("@Join", SqlDbType.NVarChar).Value = "";
                cmd.Parameters.Add("@add_sohd_ngay_hd", SqlDbType.Int).Value = 1;
               

                #endregion
                // A DataSet cannot hold two tables named tbDetail, so the old one goes before the
                // new one is added.
                if (dsReport.Tables.Contains("tbDetail"))
                    dsReport.Tables.Remove("tbDetail");
                var ds = StartupBase.SysObj.ExcuteReader(cmd);
                dt = ds.Tables[0];
                ds.Tables.Remove(dt);
                dt.TableName = "tbDetail";
                // The layout is rebuilt from the current tableShow and the new table, since the
                // report style and so the column set may differ from the last load. The sum fields
                // are then recreated for that layout.
                oBrowse.DataGrid.FieldLayouts.Clear();
                FieldLayout field = SysFunc.CreateFieldLayout(StartupBase.SysObj, oBrowse.DataGrid as BasicGridView, tableShow, dt);
                oBrowse.DataGrid.FieldLayouts.Add(field);
                SysFunc.CreateSumFieldList(StartupBase.SysObj, oBrowse.DataGrid as BasicGridView, tableShow);
                oBrowse.DataGrid.DataSource = dt.DefaultView;
                dsReport.Tables.Add(dt);
                // Old summary definitions are cleared before UpdateSumaryFields, so totals come
                // only from the new layout.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();
                oBrowse.SetActiveRecord();
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau((!StartupBase.M_LAN.Equals("V")) ? CommandInfo["bar2"].ToString() : CommandInfo["bar"].ToString());
            }
            // Only the first load shows the browse window. browseClosed is set before _Form.Close
            // so the Closing handler no longer cancels it.
            if (isFirstLoad)
            {
                oBrowse.frmBrw.LanguageID = Namespace + "_1";
                oBrowse.ShowDialog();
                browseClosed = true;
                _Form.Close();
            }
        }

        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // With isFirstLoad false, the filter's next OK refreshes the open browse window
            // instead of creating another one.
            _Form.isFirstLoad = false;
            _Form.Visibility = Visibility.Visible;
            // Focus is queued at Background priority so it runs after the form becomes visible.
            _Form.Dispatcher.BeginInvoke((Action)(() =>
            {
                _Form.txtngay_ct1.Focus();
            }), DispatcherPriority.Background);
            // While the browse window is open, closing is cancelled and the form only hidden, so
            // it stays alive for later returns from the browse window.
            _Form.Closing += (ss, ee) =>
            {
                if (browseClosed) return;
                ee.Cancel = true;
                _Form.Visibility = Visibility.Hidden;
            };
        }

        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Reads the current date boxes but reuses the saved condition and style. Other filter
            // fields changed since the last OK are ignored until OK is pressed again.
            StartUp.CallReport(false, _Form.txtngay_ct1.Value, _Form.txtngay_ct2.Value, StartUp.Condition, StartUp.KindStyleReport);
        }

        static void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The key state is checked directly, and the whole dsReport is previewed without
            // copying the grid filter, unlike F7.
            if (Keyboard.IsKeyDown(Key.P) && Keyboard.Modifiers == ModifierKeys.Control)
            {
                SmReport4.ReportManager report = new ReportManager(StartupBase.SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
                report.Preview(dsReport);
            }
        }

        static void oBrowse_Esc(object sender, EventArgs e)
        {
            ((FormBrowse)sender).frmBrw.Close();
        }

        static void oBrowse_F7(object sender, EventArgs e)
        {
            // DSCopyWithFilter is applied to tbDetail from the browse grid before the preview.
            // ResetFilter is then called on the same table once the preview returns.
            SmReport4.ReportManager report = new ReportManager(StartupBase.SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport, Noco.Equals("*") ? "0" : Noco);
            LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsReport, "tbDetail");
            report.Preview(dsReport);
            LorlaNor.SysFunc.ResetFilter(ref dsReport, "tbDetail");
        }
        /// <summary>
        /// Language "V" reads the Vbrowse columns and any other language reads the Ebrowse columns.
        /// Style 0 uses the first set and style 1 the second, keeping the text before the first
        /// '|'. Any other style leaves arr null, so arr[0] throws.
        /// </summary>
        private static string GetTableShow(int mau_bc)
        {
            string tableShow = string.Empty;
            string[] arr = null;
            switch (StartupBase.M_LAN)
            {
                case "V":
                    switch (mau_bc)
                    {
                        case 0:
                            arr = CommandInfo["Vbrowse1"].ToString().Split('|');
                            break;
                        case 1:
                            arr = CommandInfo["Vbrowse2"].ToString().Split('|');
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    switch (mau_bc)
                    {
                        case 0:
                            arr = CommandInfo["Ebrowse1"].ToString().Split('|');
                            break;
                        case 1:
                            arr = CommandInfo["Ebrowse2"].ToString().Split('|');
                            break;
                        default:
                            break;
                    }
                    break;
            }
            tableShow = arr[0];
            return tableShow;
        }
        static double DoubleTryParse(object value)
        {
            // Null or unparsable input gives 0. Parsing uses the current culture, so "abc" gives 0
            // and "12.5" gives 12.5 where '.' is the decimal separator.
            double d = 0;
            if (value != null) double.TryParse(value.ToString(), out d);
            return d;
        }
    }
}
