/*
 * Drives a report screen. Run reads the menu's command row and system options, then shows the
 * filter form modally. CallGridVouchers runs the command's stored procedure. On first load it
 * shows the rows in a read-only browse grid, and on later calls it rebuilds that grid in place.
 * The browse form's events reopen the filter, reload the data or preview a report from dsReport.
 * State passes between these steps through static fields, so a first-load call must come before
 * any reload.
 */
using System;
using System.Windows;
using SmErrorLib;
using JalroTra;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using System.Data;
using System.Diagnostics;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using System.Data.SqlClient;

namespace ZCCOBCTDTT1
{
    internal class StartUp : StartupBase
    {
        #region [M_] Global Variables Decalre
        public static DateTime M_ngay_ct0;
        public static string M_ma_nt0;
        /// <summary>
        /// Holds the procedure's result, with its first table renamed tbDetail, plus a copy of
        /// tbinfo; replaced on every load and used as the report source by F7.
        /// </summary>
        public static DataSet dsReport = new DataSet();
        private static int KindStyleReport = -1;
        public static string parameter = "";
        public static string strLan = string.Empty;
        public static DataTable tbinfo = new DataTable();

        #endregion

        #region Local variable decalre
        private static FrmLoc _frmSearch;
        private static FormBrowse oBrowse;
        public static DataRow CommandInfo;
        /// <summary>
        /// Created on the first load and kept, so reloads only change its two parameter values; a
        /// reload before any first load finds it null, and the exception is logged.
        /// </summary>
        private static SqlCommand cmd;
        #endregion

        public override void Run()
        {
            Namespace = "ZCCOBCTDTT1";
            try
            {
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id); // Menu_Id and SysObj is from JalroTra.StartUpBase

                if (CommandInfo == null)
                {
                    ExMessageBox.Show(0145, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    // With no command row a message is shown; the app shuts down unless the
                    // current process has the name checked, and Run returns either way.
                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown(); return;
                }

                parameter = CommandInfo["parameter"].ToString();
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                strLan = SysObj.GetOption("M_LAN").ToString().ToUpper();
                _frmSearch = new FrmLoc(); // Filter form

                _frmSearch.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                _frmSearch.ShowDialog();
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown(); return;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        #region Main Functions

        public static void CallGridVouchers(Boolean isFirstLoad, object StartDate, string filter, bool KindReport)
        {
            try
            {
                if (isFirstLoad)
                {
                    cmd = new SqlCommand();
                    // The two parameters are passed by position, so the procedure takes the end
                    // date first and the filter second.
                    cmd.CommandText = "Exec " + CommandInfo["store_proc"] + " @DenNgay, @Filter";
                    // A null or empty StartDate sends the fixed fallback string; otherwise
                    // StartDate must be a boxed DateTime, written as eight digits in yyyyMMdd
                    // order, or the cast throws.
                    cmd.Parameters.Add("@DenNgay", SqlDbType.VarChar).Value = string.IsNullOrEmpty(Convert.ToString(StartDate)) ? "19000101" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                    cmd.Parameters.Add("@Filter", SqlDbType.NVarChar).Value = filter;

                    dsReport = SysObj.ExcuteReader(cmd);
                    dsReport.Tables[0].TableName = "tbDetail";

                    DataTable tbDetail = dsReport.Tables[0].Copy(); // de goi len frmbrw
                    // A copy is added because a DataTable can belong to only one DataSet, and
                    // tbinfo is added again on every load.
                    dsReport.Tables.Add(tbinfo.Copy());

                    KindStyleReport = KindReport ? 1 : 2;

                    oBrowse = new FormBrowse(SysObj, tbDetail.DefaultView, GetTableShow(0));

                    // Handlers are attached once, since the browse form is created only on the
                    // first load: F7 previews, CTRL_R reloads and CTRL_L reopens the filter.
                    oBrowse.F7 += oBrowse_F7;
                    oBrowse.CTRL_R += oBrowse_CTRL_R;
                    oBrowse.CTRL_L += oBrowse_CTRL_L;

                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;

                    oBrowse.frmBrw.Title = GenTitle();
                }
                else
                {
                    cmd.Parameters["@DenNgay"].Value = string.IsNullOrEmpty(Convert.ToString(StartDate)) ? "19000101" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                    cmd.Parameters["@Filter"].Value = filter;
                    KindStyleReport = KindReport ? 1 : 2;

                    dsReport = SysObj.ExcuteReader(cmd);
                    DataTable tbDetail = dsReport.Tables[0].Copy();
                    dsReport.Tables[0].TableName = "tbDetail";
                    tbDetail = dsReport.Tables[0].Copy(); // de goi len frmbrw
                    dsReport.Tables.Add(tbinfo.Copy());

                    string fieldnameList = GetTableShow(0);
                    // The field layout is rebuilt from the column list and the new table before
                    // the data source is swapped, then sum fields are recreated for it.
                    oBrowse.DataGrid.FieldLayouts.Clear();
                    FieldLayout oF = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, fieldnameList, tbDetail);
                    oBrowse.DataGrid.FieldLayouts.Add(oF);

                    SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, fieldnameList);


                    oBrowse.frmBrw.Title = GenTitle();
                    oBrowse.DataGrid.DataSource = tbDetail.DefaultView;
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();
                }

                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = Namespace + "_1";
                    // ShowDialog blocks until the browse form closes, and only then is the filter
                    // form closed; reloads never reach this step.
                    oBrowse.ShowDialog();
                    _frmSearch.Close();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Joins bar or bar2 (by language), ma_vv and ten_vv or ten_vv2 from tbinfo's first row,
        /// each trimmed; e.g. bar X, ma_vv " A1 ", ten_vv "B" gives Cat_Dau of "X: A1 - B".
        /// </summary>
        private static string GenTitle()
        {
            // Tiêu đề bảng
            var title = string.Empty;
            title = (M_LAN.Equals("V") ? SysFunc.Cat_Dau(CommandInfo["bar"] + ": " + tbinfo.Rows[0]["ma_vv"].ToString().Trim() + " - "
                              + tbinfo.Rows[0]["ten_vv"].ToString().Trim()) :
                         SysFunc.Cat_Dau(CommandInfo["bar2"] + ": " + tbinfo.Rows[0]["ma_vv"].ToString().Trim() + " - "
                                         + tbinfo.Rows[0]["ten_vv2"].ToString().Trim())
                                  );
            return title;
        }

        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmSearch.isFirstLoad = false;
            _frmSearch.Visibility = Visibility.Visible;
            _frmSearch.TxtStartDateTime.Focus();
            // Closing is cancelled and the form hidden instead, so the same instance stays
            // available for the next CTRL_L.
            _frmSearch.Closing += ((sss, eee) =>
            {
                eee.Cancel = true;
                _frmSearch.Visibility = Visibility.Hidden;
            });
        }

        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            string filter = _frmSearch.GetFilter();

            bool KindReport = true;
            // A report choice of 1 sets KindReport false, giving KindStyleReport 2; any other
            // value gives 1.
            if (_frmSearch.cbMauBaoCao2.Value.ToString().Equals("1"))
                KindReport = false;

            CallGridVouchers(false, _frmSearch.TxtStartDateTime.Value, filter, KindReport);
        }

        private static void oBrowse_F7(object sender, EventArgs e)
        {
            #region Process Preview Report
            // dsReport is the merged Report DataSource
            var rpt = new SmReport.ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);

            // Both calls take dsReport by reference around Preview, so either may replace the
            // DataSet the static field holds.
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsReport, "tbDetail");
            rpt.Preview(dsReport);
            SysFunc.ResetFilter(ref dsReport, "tbDetail");
            #endregion
        }

        /// <summary>
        /// Picks vbrowse1 or ebrowse1 by language, splits on '|' and returns the part at index;
        /// e.g. "a,b|c" with index 0 gives "a,b", and an index past the last part throws.
        /// </summary>
        public static string GetTableShow(int index)
        {
            string s = M_LAN == "V" ? CommandInfo["vbrowse1"].ToString() : CommandInfo["ebrowse1"].ToString();
            string[] arr = s.Split('|');
            return arr[index];
        }
        #endregion

    }

}
