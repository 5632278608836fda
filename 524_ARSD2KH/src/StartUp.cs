/*
 * Entry point for the report. Run reads options and system variables and shows the filter form
 * modally. The form's OK handler calls CallGridVouchers, which executes ARSD2 with the form's
 * parameter string, renames the two result tables, and shows or refreshes a browse grid over a
 * copy of the detail rows. Grid keys feed back into the same static state: F7 previews the report,
 * Ctrl+R reloads with the style from the form, and Ctrl+L shows the form again. filterParameter
 * and tbInfo must be set before CallGridVouchers runs, and oBrowse must exist before any reload.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using SmErrorLib;
using System.Windows.Threading;
using SmReport;
using JalroTra;
using LorlaNor;
using System.Windows.Controls;
using Infragistics.Windows.Editors;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using System.Data.Common;
using LordeVik;

namespace ARSD2KH
{
    class StartUp : StartupBase
    {
	#region Variable
        private static SqlCommand cmd;
		public static LorlaNor.SM.FormBrowse.FormBrowse oBrowse = null;
        /// <summary>
        /// Replaced on every load. It holds tbTongDorsarel for totals, tbDetail for detail rows,
        /// and a copy of tbInfo. On reloads it also holds the grid's own table. This set is what
        /// the F7 preview receives.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        
        /// <summary>
        /// -1 until the first load. After that it is 1 or 2, and it picks both the grid layout and
        /// the report style.
        /// </summary>
        private static int KindStyleReport = -1;
        
        #endregion
        #region Biến toàn cục

        public static DateTime M_NGAY_CT;
        public static DateTime M_NGAY_CT_1;
        public static String M_MA_NT0;
        public static DateTime M_NGAY_KY1;
        public static DateTime M_NGAY_KS;

        public static String M_MA_KH = "";
        public static String M_TEN_KH = "";
        public static String M_TK = "";
		public static String M_MA_NT = "";
		public static String M_MA_DVCS = "";

        /// <summary>
        /// Starts as "1=1 " so that clauses beginning with AND can be appended to it.
        /// </summary>
        public static String preFilter = "1=1 ";
        public static String filterParameter = "";
		/// <summary>
		/// Format specifiers applied to the totals shown in the grid's summary row.
		/// </summary>
		public static String M_IP_TIEN = "", M_IP_TIEN_NT  = "";

        #endregion
        private static DataRow CommandInfo;
        private static StartFrm _startFrm;
        /// <summary>
        /// True only around the real Close after the grid dialog returns. This lets that close get
        /// past the cancelling Closing handler added on Ctrl+L.
        /// </summary>
        private static bool _startFrmClosing = false;
        #region Run
        /// <summary>
        /// CommandInfo has to be loaded before the title is set and before GetTableShow reads the
        /// browse columns. The customer, account and currency variables are only defaults; StartFrm
        /// overwrites M_MA_KH on OK.
        /// </summary>
        public override void Run()
        {

            StartupBase.Namespace = "ARSD2KH";
            CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);
			M_MA_NT0 = SysObj.GetOption("M_MA_NT0").ToString();

			M_MA_KH = SysObj.GetSysVar("M_MA_KH").ToString();
			M_TK = SysObj.GetSysVar("M_TK").ToString();
			M_MA_NT = SysObj.GetSysVar("M_MA_NT").ToString();

			M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
			M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();

            _startFrm = new StartFrm();
            ((System.Windows.Window)_startFrm).Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
            ((Form)_startFrm).ShowDialog();
        }
        #endregion
        #region Ham
        #region CallGridVouchers
        public static DataTable tbInfo;

        public static void CallGridVouchers(bool isFirstLoad, bool KindReport)
        {
            try
            {
                // true maps to style 1 and false to style 2.
                KindStyleReport = KindReport ? 1 : 2;
                DataTable dtTTNo;
                DataTable dtTTBill;
                if (isFirstLoad)
                {
                    // Result table 0 holds the totals and table 1 holds the details. Copies are
                    // taken before the renames, and the grid binds to the detail copy. Filtering
                    // in the grid therefore does not touch tbDetail until F7 copies the filter
                    // across.
                    string cSQL = "EXEC ARSD2"; if (filterParameter != "") { cSQL += filterParameter; }
                    cmd = new SqlCommand(cSQL);

                    DataSourceReport = SysObj.ExcuteReader(cmd);
                    dtTTNo = DataSourceReport.Tables[1].Copy();
                    DataSourceReport.Tables[1].TableName = "tbDetail";
                    dtTTBill = DataSourceReport.Tables[0].Copy();
                    DataSourceReport.Tables[0].TableName = "tbTongDorsarel";
                    DataSourceReport.Tables.Add(tbInfo.Copy());
                    oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, dtTTNo.DefaultView, GetTableShow(KindStyleReport));
                    // The key handlers are attached only here, on the first load, and reloads
                    // reuse the same browse window.
                    oBrowse.F7 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F7(oBrowse_F7);
                    oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.CTRL_L += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
					oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString()) + ": " + M_MA_KH.Trim() + " - " + M_TEN_KH;
                }
                else
                {
                    string cSQL = "EXEC ARSD2";
                    cSQL += filterParameter;
                    cmd = new SqlCommand(cSQL);

                    DataSourceReport = SysObj.ExcuteReader(cmd);
                    dtTTNo = DataSourceReport.Tables[1].Copy();
                    DataSourceReport.Tables[1].TableName = "tbDetail";
                    dtTTBill = DataSourceReport.Tables[0].Copy();
                    DataSourceReport.Tables[0].TableName = "tbTongDorsarel";
                    DataSourceReport.Tables.Add(tbInfo.Copy());
                    // On reload the field layout is rebuilt for the current style, the grid is
                    // rebound to the new copy, and the summaries are cleared and then recomputed.
                    oBrowse.DataGrid.FieldLayouts.Clear();
                    FieldLayout fieldLayout = LorlaNor.SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, GetTableShow(KindStyleReport), dtTTNo);
                    oBrowse.DataGrid.FieldLayouts.Add(fieldLayout);
                    oBrowse.frmBrw.oBrowse.DataSource = dtTTNo.DefaultView;
                    DataSourceReport.Tables.Add(dtTTNo);
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
					oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString()) + ": " + M_MA_KH.Trim() + " - " + M_TEN_KH;
                    oBrowse.SetActiveRecord();
                }
                // Reads the debit and credit totals, in base and foreign currency, from the first
                // row of the totals table. That table needs at least one row, or the catch below
                // logs the exception.
                oBrowse.AddValueSummary(new string[] { "no_ck", "co_ck", "no_ck_nt", "co_ck_nt" }, new string[] { String.Format("{0:" + M_IP_TIEN + "}", dtTTBill.Rows[0]["no_ck"].ToString()), String.Format("{0:" + M_IP_TIEN + "}", dtTTBill.Rows[0]["co_ck"].ToString()), String.Format("{0:" + M_IP_TIEN_NT + "}", dtTTBill.Rows[0]["no_ck_nt"].ToString()), String.Format("{0:" + M_IP_TIEN_NT + "}", dtTTBill.Rows[0]["co_ck_nt"].ToString()) });
                if (isFirstLoad)

                {
                    oBrowse.frmBrw.LanguageID = "ARSD2KH_1";
                    // ShowDialog blocks until the grid closes. The start form is then closed with
                    // the flag set so its Closing handler lets the close through, and the flag is
                    // reset afterwards.
                    oBrowse.ShowDialog();
                    _startFrmClosing = true;
                    _startFrm.Close();
                    _startFrmClosing = false;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so the calling form's handler just returns.
                ErrorLog.CatchMessage(ex);
            }
        }
        #endregion
        #region GetTableShow
        /// <summary>
        /// Picks the browse column setting from CommandInfo. Language "V", compared
        /// case-insensitively, uses the V columns and anything else uses the E columns; the kind
        /// selects column 1 or 2. Example: kind 2 with language "e" gives Ebrowse2. Any kind other
        /// than 1 or 2 returns an empty string.
        /// </summary>
        public static String GetTableShow(int KindReport)
        {
            String tableShow = String.Empty;
            switch (SysObj.GetOption("M_LAN").ToString().ToUpper())
            {
                case "V":
                    switch (KindReport)
                    {
                        case 1:
                            tableShow = CommandInfo["Vbrowse1"].ToString();
                            break;
                        case 2:
                            tableShow = CommandInfo["Vbrowse2"].ToString();
                            break;
                    }
                    break;
                default:
                    switch (KindReport)
                    {
                        case 1:
                            tableShow = CommandInfo["Ebrowse1"].ToString();
                            break;
                        case 2:
                            tableShow = CommandInfo["Ebrowse2"].ToString();
                            break;
                    }
                    break;

            }
            return tableShow;
        }
        #endregion
        #region F7 Power
        static void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager oReportManager = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            // Copies the grid's current filter into tbDetail, previews the report, and then resets
            // the filter so tbDetail is full again for later previews.
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "tbDetail");
            oReportManager.Preview(DataSourceReport);
            SysFunc.ResetFilter(ref DataSourceReport, "tbDetail");
        }

        /// <summary>
        /// Reloads using the style currently chosen in the start form, without reopening the form.
        /// </summary>
        static void oBrowse_CTRL_R(object sender, EventArgs e)
         {
            bool KindReport = true;
            if (_startFrm.cbmau_bc.Value.ToString().Equals("1"))
				KindReport = false;
            else
				KindReport = true;
            CallGridVouchers(false, KindReport);
        }

     

        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
			// Clearing isFirstLoad makes the form's next OK refresh the existing grid instead of
			// opening a new one.
			_startFrm.isFirstLoad = false;
            _startFrm.Visibility = System.Windows.Visibility.Visible;
			LorlaNor.SysFunc.GetControl(_startFrm as System.Windows.Window);
            // Focus is set at Background priority so that it runs after the window has been shown
            // again.
            _startFrm.Dispatcher.BeginInvoke((Action)delegate
            {
                _startFrm.txtMaKH.IsFocus = true;
            }, DispatcherPriority.Background);
            // While the grid is open, closing is cancelled and the form is hidden instead, so it can be shown again.
            _startFrm.Closing += new CancelEventHandler(delegate(object ss, CancelEventArgs ee)
            {
                // Only the close started by CallGridVouchers passes. Any other close is cancelled
                // and the form is hidden.
                if (_startFrmClosing) return;
                ee.Cancel = true;
				LorlaNor.SysFunc.SetControl(_startFrm as System.Windows.Window);
				_startFrm.Visibility = System.Windows.Visibility.Hidden;
            });
        }
        #endregion
        #endregion Key

		public static void KiemTraNgayChungTu()
        {
            // Only warns, and only when M_NGAY_KS is later than the date taken from the form; it
            // returns nothing.
            if (StartUp.M_NGAY_KS > StartUp.M_NGAY_CT_1)
            {
                ExMessageBox.Show(1995, SysObj, "Số liệu đã khóa sổ!", "Ledger Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

		public static DataTable LoadDanhMucNgoaiTe()
		{
			// Returns the first result table, with the ma_nt and ten_nt columns from dmnt.
			string cSQL = "SELECT ma_nt, ten_nt FROM dmnt";
			SqlCommand cmd = new SqlCommand(cSQL);
			return SysObj.ExcuteReader(cmd).Tables[0];
		}
		
		public static void HuyHoaDonDauKy()
		{
			
        }
	}
}
