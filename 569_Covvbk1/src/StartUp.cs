/*
 * Run reads the command row for the menu id, seeds Ps and Vv from its parameter and shows the
 * filter form modally. The form's OK calls CallGridVouchers, which runs the command's stored
 * procedure. It keeps the detail result as tbDetail in DataSourceReport for printing and shows the
 * summary result in a browse grid. Grid keys work on this shared static state: Ctrl+L reopens the
 * filter form, Ctrl+R re-runs the query, F11 reformats descriptions and F7 previews the report.
 */
using System;
using System.Collections.Generic;
using SmErrorLib;
using LorlaNor;
using System.Windows;
using System.Data;
using LorlaNor.SM.FormBrowse;
using System.Data.SqlClient;
using SmReport;
using System.Diagnostics;
using JalroTra;
using System.Data.SqlTypes;
using Infragistics.Windows.Editors.Events;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
using Infragistics;

namespace Covvbk1
{
    class StartUp : StartupBase
    {
        // format bien thong tin chung tu
        public static DateTime M_ngay_ct0; // Ngay lam viec
        public static string M_ma_nt0;

        // mo form loc
        static FrmLoc _frmSearch;
        /// <summary>
        /// Set true once the grid dialog returns; the Closing handler added by Ctrl+L lets the
        /// filter form really close only after that.
        /// </summary>
        static bool browseClosed;

        // format bien thong tin: ps, vv.
        public static string Ps = "0";
        public static string Vv = "0";


        // format bien thong tin: report
        public static DataSet DataSourceReport = new DataSet();
        /// <summary>
        /// Report kind from the last query, i.e. the filter form's combo value; F7 reuses it to
        /// pick the report layout.
        /// </summary>
        private static int KindStyleReport = -1;

        // chay gird hien thi.
        static FormBrowse oBrowse;

        /// <summary>
        /// Command row for Menu_Id; its parameter, bar/bar2, store_proc, rep_file and browse
        /// columns drive everything here.
        /// </summary>
        static DataRow CommandInfo = null;
        static SqlCommand cmd;

        /// <summary>
        /// Entry point called from App startup. Any failure while reading the command row is logged
        /// and Run returns without showing the form; a parameter with fewer than two ';'-separated
        /// parts is one example.
        /// </summary>
        public override void Run()
        {
            Namespace = "Covvbk1";

            try
            {
                // Lay comand hien tai
                CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();

                // Kiem tra neu CommandInfo null
                if (CommandInfo == null)
                {
                    ExMessageBox.Show(3730, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK,
                        MessageBoxImage.Asterisk);
                    // With no command row the program shuts down, except under one specific host
                    // process name, where Run only returns.
                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
                    return;

                }

                // Ngay lam viec
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");

                // Get parameter
                string[] str = CommandInfo["parameter"].ToString().Split(new char[] { ';' });
                // The parameter has the form "Ps;Vv": "1;0" gives Ps "1" and Vv "0", the starting
                // values of the filter form's two fields.
                Ps = str[0];
                Vv = str[1];

                // Mo form loc
                _frmSearch = new FrmLoc();
                // browseClosed is reset before the form opens; ShowDialog blocks until the filter
                // form really closes, which happens after the grid is closed.
                browseClosed = false;
                _frmSearch.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
                if (M_LAN != "V") _frmSearch.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                _frmSearch.ShowDialog();
            }
            catch (Exception exp)
            {
                ErrorLog.CatchMessage(exp);
            }
        }

        /// <summary>
        /// Runs the query and shows or refreshes the grid. A first load builds the command, the
        /// grid and its key handlers and then shows the grid modally. Later calls (Ctrl+R, or OK
        /// after Ctrl+L) reuse both, so a first load must already have run.
        /// </summary>
        public static void CallGridVouchers(bool isFirstLoad, object StartDate, object EndDate,
            string filter, int KindReport, string KindPS)
        {
            DataTable dt;
            DataSet ds;
            DataTable dtSum;
            try
            {
                KindStyleReport = KindReport;
                if (isFirstLoad)
                {
                    cmd = new SqlCommand();
                    cmd.CommandText = "Exec " + CommandInfo["store_proc"] + " @StartDate , @EndDate , @Condition";
                    // Dates are sent as yyyyMMdd text, or as an empty string when the value prints
                    // as empty; in every other case the cast requires a DateTime.
                    cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate); ;
                    cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate); ;
                    cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = filter;

                    // Result set 0 is the detail kept for printing and set 1 is the summary bound
                    // to the grid. Both are removed from ds because a DataTable can belong to only
                    // one DataSet and must be detached before DataSourceReport.Tables.Add.
                    ds = SysObj.ExcuteReader(cmd);
                    dtSum = ds.Tables[1];
                    dt = ds.Tables[0];
                    ds.Tables.Remove(dtSum);
                    ds.Tables.Remove(dt);
                    dt.TableName = "tbDetail";
                    DataSourceReport.Tables.Add(dt);


                    oBrowse = new FormBrowse(SysObj, dtSum.DefaultView, GetTableShow(KindStyleReport, KindPS));
                    oBrowse.F7 += oBrowse_F7;
                    oBrowse.CTRL_R += oBrowse_CTRL_R;
                    oBrowse.CTRL_L += oBrowse_CTRL_L;
                    oBrowse.F11 += oBrowse_F11;
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
                    if (M_LAN != "V") oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                }
                else
                {
                    cmd.Parameters["@StartDate"].Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate); ;
                    cmd.Parameters["@EndDate"].Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate); ;
                    cmd.Parameters["@Condition"].Value = filter;
                    // The previous tbDetail must be removed before the new one is added under the
                    // same name.
                    if (DataSourceReport.Tables.Contains("tbDetail"))
                        DataSourceReport.Tables.Remove("tbDetail");

                    ds = SysObj.ExcuteReader(cmd);
                    dtSum = ds.Tables[1];
                    dt = ds.Tables[0];
                    ds.Tables.Remove(dtSum);
                    ds.Tables.Remove(dt);
                    dt.TableName = "tbDetail";

                    string kindFields = GetTableShow(KindStyleReport, KindPS);
                    // The column layout and sum fields are rebuilt from scratch because the report
                    // kind, and with it the column list, may have changed since the last run.
                    oBrowse.DataGrid.FieldLayouts.Clear();
                    FieldLayout oFieldLayout = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, kindFields, dtSum);
                    oBrowse.DataGrid.FieldLayouts.Add(oFieldLayout);
                    SysFunc.CreateSumFieldList(SysObj,
                                                oBrowse.DataGrid as BasicGridView, kindFields);
                    oBrowse.DataGrid.DataSource = dtSum.DefaultView;
                    DataSourceReport.Tables.Add(dt);
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    SysFunc.CreateSumFieldList(SysObj,
                        oBrowse.DataGrid as BasicGridView, kindFields);

                    oBrowse.SetActiveRecord();
                }
                oBrowse.SetRowColorByTag("fSort2", "-1");
                // Hien thi
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "Covvbk1Browse";
                    // Blocks until the grid closes; browseClosed then lets the Ctrl+L Closing
                    // handler pass, and closing the filter form ends Run's ShowDialog.
                    oBrowse.ShowDialog();
                    browseClosed = true;
                    _frmSearch.Close();
                }
            }
            catch (Exception exp)
            {
                ErrorLog.CatchMessage(exp);
            }

        }

        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // From now on, OnOk reuses the command and grid, and closing the form only hides it
            // while the grid is open.
            _frmSearch.isFirstLoad = false;
            _frmSearch.Visibility = Visibility.Visible;
            _frmSearch.TxtStartDateTime.Focus();
            _frmSearch.Closing += (ss, ee) =>
            {
                if (browseClosed) return;
                ee.Cancel = true;
                _frmSearch.Visibility = Visibility.Hidden;
            };
        }

        /// <summary>
        /// F11: after FrmF10 confirms, sorts the grid view by chacon. It then trims each dien_giai
        /// when sort-by is "0", or otherwise indents it four spaces per bac_vv level; bac_vv 2
        /// gives eight leading spaces.
        /// </summary>
        static void oBrowse_F11(object sender, EventArgs e)
        {
            FrmF10 frm = new FrmF10();
            if (!frm.ShowDialog()) return;
            System.Data.DataView dv = oBrowse.DataGrid.DataSource as System.Data.DataView;
            dv.Sort = "chacon";
            if (frm.txtSortBy.Text.Trim() == "0")
                foreach (System.Data.DataRow dr in dv.Table.Rows)
                {
                    dr["dien_giai"] = dr["dien_giai"].ToString().Trim();
                }
            else
                foreach (System.Data.DataRow dr in dv.Table.Rows)
                {
                    dr["dien_giai"] = new string(' ', (int)dr["bac_vv"] * 4) + dr["dien_giai"].ToString().Trim();
                }
            dv.Table.AcceptChanges();
        }
        /// <summary>
        /// Ctrl+R: re-runs the query with the filter form's current values without showing the
        /// form.
        /// </summary>
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            //Lay dieu kien de truyen xuong store the
            string filter = _frmSearch.GetFilter();
            int kindReport = Convert.ToInt16(_frmSearch.cbMauBaoCao2.Value);
            CallGridVouchers(false, _frmSearch.TxtStartDateTime.Value, _frmSearch.TxtEndDateTime.Value, filter, kindReport, _frmSearch.txtPS.Text);

        }
        /// <summary>
        /// Event hien thi in tren khung F7
        /// </summary>
        static void oBrowse_F7(object sender, EventArgs e)
        {
            // Previews the rep_file report over DataSourceReport (tbInfo plus tbDetail), using the
            // report kind of the last query.
            ReportManager oRpt = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            oRpt.Preview(DataSourceReport);
        }
        /// <summary>
        /// Lay danh sach cach thu vien hien thi
        /// </summary>
        public static string GetTableShow(int KindReport, string KindPS)
        {
            string[] listShow;
            // Language "V" reads the Vbrowse columns and any other language the Ebrowse ones; kind
            // 0 picks the column ending in 1, any other kind the one ending in 2.
            listShow = M_LAN.Equals("V")
                           ? (KindReport == 0
                                  ? CommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray())
                                  : CommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray()))
                           : (KindReport == 0
                                  ? CommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray())
                                  : CommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray()));
            // Only the part before the first '|' is returned, so "a|b" yields "a"; a value without
            // '|' is returned whole.
            return listShow[0];
        }
    }
}
