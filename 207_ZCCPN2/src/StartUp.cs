/*
 * Runs the report. Run loads the command row and options, splits store_proc into a main and a
 * detail procedure, and shows FrmLoc modally. FrmLoc's OK calls CallGridVouchers, which on first
 * load runs the main procedure and stores its result as "tbDetail" in DataSourceReport. It then
 * opens a FormBrowse wired to keys: Ctrl+L reopens the filter form, Ctrl+R reruns with its values,
 * F5 drills into the active row, F7 previews the report. Later calls reuse the static SqlCommand
 * and browse, replacing data, layout and sums.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmReport;

namespace ZCCP_N2
{
    internal class StartUp : StartupBase
    {
        private static FrmLoc _frmSearch;
        private static FormBrowse oBrowse;
        /// <summary>
        /// Row returned for Menu_Id. Its columns store_proc, bar or bar2, Vbrowse1 or ebrowse1,
        /// rep_file and parameter drive this flow.
        /// </summary>
        public static DataRow CommandInfo;
        public static DateTime M_ngay_ct0;
        public static string M_ma_nt0;
        private static string M_IP_TIEN;
        private static string M_IP_TIEN_NT;
        /// <summary>
        /// Built on first load; refreshes overwrite only its parameter values.
        /// </summary>
        private static SqlCommand cmd;
        /// <summary>
        /// Holds tbInfo from FrmLoc and tbDetail from the main procedure, and is passed whole to
        /// the report preview.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        public static object Ngay_ct1;
        public static object Ngay_ct2;
        public static string procedure_name = "";
        /// <summary>
        /// Parts of store_proc split on '|': [0] is the main procedure and [1] is the F5 detail
        /// procedure, so "procA|procB" yields both.
        /// </summary>
        public static string[] strstore;
        private static int KindStyleReport = -1;
        /// <summary>
        /// Last condition from FrmLoc, used as the base for the F5 detail condition.
        /// </summary>
        public static string Filter = "";

        public override void Run()
        {
            Namespace = "ZCCP_N2";
            try
            {
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_ngay_ct0 = (DateTime) SysObj.GetSysVar("M_NGAY_KY1");
                M_LAN = SysObj.GetOption("M_LAN").ToString();
                M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
                M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();

                // Without a command row no form is shown and the process simply exits.
                if (CommandInfo != null)
                {
                    strstore = CommandInfo["store_proc"].ToString().Split('|');
                    procedure_name = strstore[0];
                    _frmSearch = new FrmLoc();
                    _frmSearch.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());


                    // Blocks here; the browse session runs nested inside FrmLoc's OK handler.
                    _frmSearch.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            // Ends the process once the dialog returns or an error is logged, so control never
            // goes back to App's Shutdown call.
            Environment.Exit(0);
        }

        public static void CallGridVouchers(bool isFirstLoad, object StartDate, object EndDate, string condition)
        {
            try
            {
                // Empty or DBNull values become ""; otherwise the date is formatted as eight
                // digits, year, month, day.
                Ngay_ct1 = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime) StartDate);
                Ngay_ct2 = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime) EndDate);
                    Filter = condition;
                DataSet ds = new DataSet();
                DataTable table = new DataTable();
                if (isFirstLoad)
                {
                    cmd = new SqlCommand();
                    // Parameters are bound by name; only the procedure name comes from the command
                    // row.
                    cmd.CommandText = "Exec [dbo]." + procedure_name + " @StartDate, @EndDate, @Condition";
                    cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = Ngay_ct1;
                    cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = Ngay_ct2;
                    cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = condition;
                    ds = Sql.ExcuteReader(cmd);
                    table = ds.Tables[0];
                    // A DataTable can belong to only one DataSet, so it is detached before being
                    // added to DataSourceReport.
                    ds.Tables.Remove(table);
                    table.TableName = "tbDetail";
                    DataSourceReport.Tables.Add(table);
                    // False selects the main-grid layout from GetTableShow.
                    string table2 = GetTableShow(false);
                    oBrowse = new FormBrowse(SysObj, table.DefaultView, table2);
                    oBrowse.F5 += oBrowse_F5;
                    oBrowse.CTRL_L += oBrowse_CTRL_L;
                    oBrowse.F7 += oBrowse_F7;
                    oBrowse.CTRL_R += oBrowse_CTRL_R;
                    // Plain F5 is also caught at the window level through PreviewKeyDown.
                    oBrowse.frmBrw.PreviewKeyDown += frmBrw_PreviewKeyDown;
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                }
                else
                {
                    // Refresh path, which requires the command built on a first load.
                    cmd.Parameters["@StartDate"].Value = Ngay_ct1;
                    cmd.Parameters["@EndDate"].Value = Ngay_ct2;
                    cmd.Parameters["@Condition"].Value = condition;
                    ds = Sql.ExcuteReader(cmd);
                    table = ds.Tables[0];
                    ds.Tables.Remove(table);
                    table.TableName = "tbDetail";

                    string table2 = GetTableShow(false);
                    // The layout and sums are rebuilt from the new table so the columns match the
                    // returned data.
                    oBrowse.DataGrid.FieldLayouts.Clear();
                    FieldLayout myFieldLayout = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, table2, table);
                    oBrowse.DataGrid.FieldLayouts.Add(myFieldLayout);
                    SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, table2);

                    oBrowse.DataGrid.DataSource = table.DefaultView;
                    // The old tbDetail is removed before the new one is added under the same name.
                    DataSourceReport.Tables.Remove("tbDetail");
                    DataSourceReport.Tables.Add(table);
                    // Old summaries are cleared before UpdateSumaryFields recomputes them.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();
                }
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                    oBrowse.frmBrw.LanguageID = "ZCCP_N2_1";
                    // Blocks until the user closes the browse; the search form is closed
                    // afterwards.
                    oBrowse.ShowDialog();
                    _frmSearch.Close();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // Later OK presses will refresh the existing browse. The closing handler turns a close
            // of the search form into a hide, keeping it available for Ctrl+R.
            _frmSearch.isFirstLoad = false;
            _frmSearch.Visibility = Visibility.Visible;
            _frmSearch.TxtStartDateTime.Focus();
            _frmSearch.Closing += delegate(object ss, CancelEventArgs ee)
            {
                ee.Cancel = true;
                _frmSearch.Visibility = Visibility.Hidden;
            };
        }

        private static void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Fires only for F5 pressed without modifier keys.
            if (Keyboard.IsKeyDown(Key.F5) && Keyboard.Modifiers == ModifierKeys.None)
                oBrowse_F5(null, null);
        }

        private static void oBrowse_F5(object sender, EventArgs e)
        {
            if (oBrowse.ActiveRecord == null) return;
            string table = GetTableShow(true);
            // Narrows the last main filter to the active row's non-empty codes. With Filter "1 =
            // 1", ma_phi A1 and tk 111, it becomes "1 = 1 AND ma_phi = 'A1' AND tk = '111'".
            string condition = Filter;
            string ma_vv = "";
            string ma_phi = "";
            string tk = "";
            ma_vv = oBrowse.ActiveRecord.Cells["ma_vv"].Value.ToString().Trim();
            ma_phi = oBrowse.ActiveRecord.Cells["ma_phi"].Value.ToString().Trim();
            tk = oBrowse.ActiveRecord.Cells["tk"].Value.ToString().Trim();
            if (ma_vv != "")
                condition = condition + " AND ma_vv = '" + ma_vv.Replace("'", "''") + "'";
            if (ma_phi != "")
                condition = condition + " AND ma_phi = '" + ma_phi.Replace("'", "''") + "'";
            if (tk != "")
                condition = condition + " AND tk = '" + tk.Replace("'", "''") + "'";
            try
            {
                var cmd = new SqlCommand();
                // The detail procedure takes differently named parameters than the main one; the
                // dates reuse the last yyyyMMdd strings.
                cmd.CommandText = "EXEC " + strstore[1] + " @ngay_ct1, @ngay_ct2, @advance";
                cmd.Parameters.Add("@ngay_ct1", SqlDbType.Char).Value = Ngay_ct1;
                cmd.Parameters.Add("@ngay_ct2", SqlDbType.Char).Value = Ngay_ct2;
                cmd.Parameters.Add("@advance", SqlDbType.NVarChar).Value = condition;
                DataSet ds = Sql.ExcuteReader(cmd);
                // No window opens when the procedure returns no table.
                if (ds != null && ds.Tables.Count > 0)
                {
                    var detailBrowse = new FormBrowse(SysObj, ds.Tables[0].DefaultView, table);
                    detailBrowse.frmBrw.EscToClose = true;
                    detailBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    detailBrowse.frmBrw.Title = "Chi tiet";
                    // The title is switched for any language other than "V".
                    if (StartupBase.M_LAN != "V") detailBrowse.frmBrw.Title = "Detail";
                    detailBrowse.frmBrw.LanguageID = "ZCCP_N2Detail";
                    detailBrowse.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Reruns the query through the refresh path with the hidden form's current values,
            // without showing it.
            CallGridVouchers(false, _frmSearch.TxtStartDateTime.Value, _frmSearch.TxtEndDateTime.Value,
                _frmSearch.GetFilter());
        }

        /// <summary>
        /// The language chooses Vbrowse1 or ebrowse1; after splitting on '|', part [0] is the main
        /// grid layout and part [1] the detail layout.
        /// </summary>
        private static string GetTableShow(bool isDetail)
        {
            string[] strfields = null;
            switch (M_LAN)
            {
                case "V":
                    strfields = CommandInfo["Vbrowse1"].ToString().Split('|');
                    break;

                default:
                    strfields = CommandInfo["ebrowse1"].ToString().Split('|');
                    break;
            }
            if (isDetail)
                return strfields[1];
            return strfields[0];
        }

        private static void oBrowse_F7(object s, EventArgs e)
        {
            var rpt = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            // DataSourceReport's tbDetail is adjusted from the browse grid before preview and
            // reset afterwards, so these two calls stay paired around Preview.
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "tbDetail");
            rpt.Preview(DataSourceReport);
            SysFunc.ResetFilter(ref DataSourceReport, "tbDetail");
        }
    }
}
