/*
 * Runs an account report: it reads display options, asks for filters in a Glcd3Loc dialog, runs
 * the stored procedure named in the command info row, and shows the first result table in a modal
 * browse grid. From the active grid row, the user can open drill-down windows over ct00 lines for
 * that row's ngay1–ngay2 range. F5 opens a line list. Ctrl+F5, or the added toolbar button, opens
 * a list grouped by date and tk_du, and F5 inside it opens one date's lines. Ctrl+R reruns the
 * saved query and Ctrl+L reopens the dialog. LoadData(true) must run first, because every handler
 * reads the static state it fills.
 */
using System;
using System.Diagnostics;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Threading;

using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;

using JalroTra;
using LorlaNor;
using System.Windows.Input;

namespace Glcd3
{
    /// <summary>
    /// Entry class started through Run; it holds the dialog, the main browse window and the
    /// drill-down windows as fields, so the handlers can reach them.
    /// </summary>
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Result of the stored procedure. Tables[0] is bound to the main grid, and both Ctrl+R and
        /// LoadData replace the whole set.
        /// </summary>
        static DataSet dsGlcd3;
        /// <summary>
        /// Command info row. It supplies Title/Title2, store_proc, the Vbrowse/Ebrowse field lists
        /// and rep_file.
        /// </summary>
        static DataRow drCommandInfo;
        LorlaNor.SM.FormBrowse.FormBrowse oBrowse;

        /// <summary>
        /// Holds the window opened by _browser_F5 (plain F5 on the main grid).
        /// </summary>
        LorlaNor.SM.FormBrowse.FormBrowse detailCtrlF5;
        /// <summary>
        /// Holds the grouped window opened by oBrowse_CTRL_F5. It must stay in a field because
        /// detailF5_F5 reads that window's active record.
        /// </summary>
        LorlaNor.SM.FormBrowse.FormBrowse detailF5;

        /// <summary>
        /// Pipe-split field lists. Segment 0 is for the main grid, 1 for the F5 line list, 2 for
        /// the Ctrl+F5 grouped list and 3 for F5 inside the grouped list. A drill-down whose
        /// segment is missing throws IndexOutOfRangeException.
        /// </summary>
        static string[] sFieldArrays;

		/// <summary>
		/// Numeric format strings read from options. The tien formats are passed to
		/// decimal.ToString for the balance summaries, and a null format there falls back to the
		/// general "G" format.
		/// </summary>
		static string sIp_gia;
        static string sIp_gia_nt;
		static string sIp_tien;
        static string sIp_tien_nt;
        static string sIp_sl;

        static string sNum_separator;

        /// <summary>
        /// Account code taken from the dialog. It appears in titles and is used as a LIKE prefix in
        /// every drill-down query.
        /// </summary>
        static string _tk;

        /// <summary>
        /// Kept after LoadData so that Ctrl+R can rerun exactly the same procedure with the same
        /// parameters.
        /// </summary>
        static SqlCommand cmdQuery;
        /// <summary>
        /// Report form from the dialog. Zero selects the browse1 field lists and any other value
        /// selects browse2.
        /// </summary>
        static int nMau = 0;

        /// <summary>
        /// Holds "VND" until LoadData reads M_MA_NT0. ReportTypeCaption builds its text from this
        /// value.
        /// </summary>
        public static string M_ma_nt0 = "VND";

        Glcd3Loc loc;

        /// <summary>
        /// Filled from the M_NGAY_KY1 system variable on first load.
        /// </summary>
        public static DateTime M_ngay_ct0;

        /// <summary>
        /// Namespace is set before Show, so that everything Show triggers sees it.
        /// </summary>
        public override void Run()
        {
            StartupBase.Namespace = "Glcd3";
            Show(StartupBase.Menu_Id);
        }

        void Show(string id)
        {
            // May yield null. LoadData checks for null and for an empty row before using it.
            drCommandInfo = SysFunc.GetCommandInfo(StartupBase.SysObj, id);
            LoadData(true);
        }

        /// <summary>
        /// With isFirstLoad true, reads options, shows the filter dialog, builds the browse window
        /// and blocks until that window closes. With false (from Ctrl+L), it reuses loc and
        /// rebuilds the existing grid in place.
        /// </summary>
        public void LoadData(bool isFirstLoad)
        {
            if (isFirstLoad)
            {
                M_ma_nt0 = (string)StartupBase.SysObj.GetOption("M_MA_NT0");
                // Without command info there is nothing to load. A standalone process exits, while
                // inside the ZalnoVel host only this report returns.
                if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0)
                {
                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                        Application.Current.Shutdown();
                    return;
                }

				// Any failure while reading options is swallowed. Values read before the failing
				// call are kept, and the later ones keep their previous values, which are null on
				// first run.
				try
				{
				   sNum_separator = (string)StartupBase.SysObj.GetOption("M_NUM_SEPARATOR");
				   sIp_gia = (string)StartupBase.SysObj.GetOption("M_IP_GIA");
                   sIp_gia_nt = (string)StartupBase.SysObj.GetOption("M_IP_GIA_NT");
				   sIp_tien = (string)StartupBase.SysObj.GetOption("M_IP_TIEN");
                   sIp_tien_nt = (string)StartupBase.SysObj.GetOption("M_IP_TIEN_NT");
				   sIp_sl = (string)StartupBase.SysObj.GetOption("M_IP_SL");

                   M_ngay_ct0 = (DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_KY1");

				}
				catch(Exception)
				{}	  
				
                // Created only on first load. Later calls reuse the same instance, so Ctrl+L
                // reopens the dialog with the filters last entered.
                loc = new Glcd3Loc();
                loc.DisplayLanguage = StartupBase.M_LAN;
                loc.BindingSysObj = StartupBase.SysObj;
                loc.Title = SysFunc.Cat_Dau(drCommandInfo["Title"].ToString());
                // The second title column is used for every language other than "V".
                if (M_LAN != "V") loc.Title = SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString());
                SysFunc.LoadIcon(loc);
                // Cancelling the dialog ends the report exactly as missing command info does.
                if (!loc.ShowDialog())
                {
                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                        Application.Current.Shutdown();
                    return;
                }
            }

            // Read on every load, so after Ctrl+L the new account is used by the titles and
            // drill-downs.
            _tk = loc.M_TK.ToString();
            string ten_tk = "";
            if (loc.txtTk.RowResult != null)
                ten_tk = loc.txtTk.RowResult["ten_tk2"].ToString();


            string sFilter = loc.AdvanceFilter;

            // The procedure name comes from data, and its four parameters come from the dialog
            // controls.
            cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString());
            cmdQuery.CommandType = CommandType.StoredProcedure;

            cmdQuery.Parameters.Add("@Kieu_bc", SqlDbType.Char).Value = loc.txtKieuBc.Value.ToString();
            cmdQuery.Parameters.Add("@Ky_bc", SqlDbType.Int).Value = loc.txtSokyBc.nValue;
            cmdQuery.Parameters.Add("@Ngay_ct00", SqlDbType.SmallDateTime).Value = loc.TxtStartDateTime.dValue;
            cmdQuery.Parameters.Add("@Advance", SqlDbType.VarChar).Value = sFilter;
            dsGlcd3 = StartupBase.SysObj.ExcuteReader(cmdQuery);
            // An empty result also ends the report; the shutdown applies only outside ZalnoVel.
            if (dsGlcd3 == null || dsGlcd3.Tables.Count == 0)
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown();
                return;
            }



            // The form number decides which pair of browse columns in the command info row is
            // split into field lists.
            nMau = (int)loc.M_MAU_BC_NT;

            // Language "V" reads the Vbrowse columns and any other language reads the Ebrowse
            // columns. Each is a '|'-separated string.
            if (M_LAN.Equals("V"))
            {
                if (nMau == 0)
                    sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
                else
                    sFieldArrays = drCommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray());
            }
            else
            {
                if (nMau == 0)
                    sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
                else
                    sFieldArrays = drCommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());
            }

            string sFieldList;

            // Only segment 0 describes the main grid. The others are read later by the drill-down
            // handlers.
            sFieldList = sFieldArrays[0];

            if (isFirstLoad)
            {
                // Handlers are attached only here, on first load, so reloads through Ctrl+L do not
                // attach them twice.
                oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(StartupBase.SysObj, dsGlcd3.Tables[0].DefaultView, sFieldList);

                oBrowse.F5 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F5(_browser_F5);
                oBrowse.F7 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F7(_browser_F7);
                oBrowse.CTRL_F5 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_F5);
                oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.CTRL_L += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                // Plain F5 is also caught at the window level; see frmBrw_PreviewKeyDown.
                oBrowse.frmBrw.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(frmBrw_PreviewKeyDown);

                // When the toolbar has no element named tbReport, no Ctrl+F5 button is added.
                // Insert at index 3 needs at least three items already in the toolbar, otherwise
                // it throws ArgumentOutOfRangeException.
                object tbReport = oBrowse.frmBrw.ToolBar.FindName("tbReport");
                Debug.WriteLine(tbReport, "Toolbar");
                if (tbReport != null)
                {
                    ToolBar toolBar = tbReport as ToolBar;
                    ToolBarButton btnCtrlF8_F5 = new ToolBarButton();
                    btnCtrlF8_F5.BorderBrush = System.Windows.Media.Brushes.Transparent;
                    btnCtrlF8_F5.Name = "btnCtrlF5";
                    btnCtrlF8_F5.Text = "Ps theo tk đ/ứ";
                    btnCtrlF8_F5.ToolTip = "Ctrl+F5";
                    btnCtrlF8_F5.ImagePath = "Images\\View.png";
                    btnCtrlF8_F5.Click += new System.Windows.RoutedEventHandler(ctrlF5Button_Click);
                    toolBar.Items.Insert(3, btnCtrlF8_F5);
                }
            }
            else
            {

                // On reload the form or language may have changed the field list. The layout is
                // therefore rebuilt from the new list and the new table before the data is
                // rebound.
                oBrowse.DataGrid.FieldLayouts.Clear();
                FieldLayout oFieldLayouts = SysFunc.CreateFieldLayout(StartupBase.SysObj, oBrowse.DataGrid as BasicGridView, sFieldList, dsGlcd3.Tables[0]);
                oBrowse.DataGrid.FieldLayouts.Add(oFieldLayouts);
                SysFunc.CreateSumFieldList(StartupBase.SysObj, oBrowse.DataGrid as BasicGridView, sFieldList);

                ((DataPresenterBase)oBrowse.DataGrid).DataSource = dsGlcd3.Tables[0].DefaultView;

                // Summary definitions are cleared first, then rebuilt by UpdateSumaryFields,
                // followed by restoring an active record.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();
                oBrowse.SetActiveRecord();
            }

			if (isFirstLoad)
			{
				SysFunc.LoadIcon(oBrowse.frmBrw);
				oBrowse.frmBrw.DisplayLanguage = StartupBase.M_LAN;
				// The title ends with the account chosen in the dialog, for example ": Tk 131"
				// when _tk is "131".
				oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["Title"].ToString().Trim()) + ": Tk " + _tk;
                if (M_LAN != "V") oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString().Trim()) + ": Account " + _tk;
				oBrowse.frmBrw.LanguageID = "Glcd3Browse";

				// On first load this call blocks until the browse window closes. Outside the
				// ZalnoVel host, the application then shuts down.
				oBrowse.ShowDialog();
				
                // Reached only after the browse window closes, so the whole report session lives
                // inside the ShowDialog above.
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
					System.Windows.Application.Current.Shutdown();
			}
			// Runs on both paths. On a reload it updates the still-open window's title with the
			// new account; on first load it runs after the window has closed.
			oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["Title"].ToString().Trim()) + ": Tk " + _tk;
            if (M_LAN != "V") oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString().Trim()) + ": Account " + _tk;
		}

        /// <summary>
        /// Ctrl+R reruns cmdQuery and swaps the new data in. Any tables the old set has beyond the
        /// new set's count are moved across, and the active row is then restored by position.
        /// </summary>
        void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Dữ liệu
            DataSet tmpDs = StartupBase.SysObj.ExcuteReader(cmdQuery);
            // When either result is null the grid is left untouched.
            if (dsGlcd3 == null || tmpDs == null)
                return;

            DataTable oDtTemp;
            string sLoc = dsGlcd3.Tables[0].DefaultView.RowFilter;

            // Get ActiveRecord
            DataRecord actRecord = oBrowse.ActiveRecord;
            int nRow = 0; // Chỉ số record đang đứng
            if (actRecord != null)
                nRow = actRecord.Index;

            // i is never incremented, because RemoveAt shrinks dsGlcd3.Tables. For example, with
            // old = 3 tables and new = 2, i = 2, table 2 moves, Count drops to 2 and the loop
            // ends. With new ≥ old, nothing moves.
            for (int i = tmpDs.Tables.Count; i < dsGlcd3.Tables.Count; )
            {
                oDtTemp = dsGlcd3.Tables[i];
                dsGlcd3.Tables.RemoveAt(i);
                tmpDs.Tables.Add(oDtTemp);
            }
			dsGlcd3 = tmpDs;

            ((DataPresenterBase)oBrowse.DataGrid).DataSource = dsGlcd3.Tables[0].DefaultView;

            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();

            // The row is restored by index only while it is still in range. If nRow is 10 and only
            // 8 records remain, the first record chosen by the grid stays active.
            if (nRow < oBrowse.DataGrid.Records.Count && oBrowse.DataGrid.Records.Count > 0)
                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[nRow];
        }

        /// <summary>
        /// Ctrl+L focuses the account field, reopens the same dialog and, when it is confirmed,
        /// reloads into the existing window without opening a new one.
        /// </summary>
        void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            loc.txtTk.IsFocus = true;
            if (loc.ShowDialog())
            {
                LoadData(false);
            }
        }

        /// <summary>
        /// The toolbar button forwards to the Ctrl+F5 handler with null arguments; that handler
        /// uses neither of them.
        /// </summary>
        void ctrlF5Button_Click(object sender, EventArgs e)
        {
            oBrowse_CTRL_F5(null, null);
        }

        /// <summary>
        /// Ctrl+F5 sums ct00 lines for the active row's ngay1–ngay2 range per date and tk_du, and
        /// shows them with opening, period and closing summary rows. It needs an active data record
        /// whose ngay1 and ngay2 are dates, because the casts throw on DBNull.
        /// </summary>
        void oBrowse_CTRL_F5(object sender, EventArgs e)
        {
            string sFieldList = sFieldArrays[2];

            if ((this.oBrowse.DataGrid.ActiveRecord == null) || (this.oBrowse.DataGrid.ActiveRecord.RecordType != RecordType.DataRecord)
                || ((this.oBrowse.DataGrid.ActiveRecord as DataRecord).DataItem == null))
                return;
            DataRow row = ((this.oBrowse.DataGrid.ActiveRecord as DataRecord).DataItem as DataRowView).Row;

            // The LIKE patterns make tk and ma_dvcs prefix matches. For example, tk "131" also
            // matches "1311", and an empty ma_dvcs from the dialog matches every unit.
            string sSQL = "SELECT row_number() over (order by ngay_ct) as stt, ct.ngay_ct, ct.tk_du, MAX(ct.ma_nt) as ma_nt, MAX(ct.ty_gia) as ty_gia," +
                          " SUM(ct.ps_no) AS ps_no, SUM(ct.ps_no_nt) AS ps_no_nt," +
                          " SUM(ct.ps_co) AS ps_co, SUM(ct.ps_co_nt) AS ps_co_nt," +
                          " MAX(dmtk.ten_tk) AS ten_tk, MAX(dmtk.ten_tk2) AS ten_tk2 " +
                          " FROM ct00 ct LEFT JOIN dmtk ON ct.tk_du = dmtk.tk " +
                          " WHERE ct.ngay_ct BETWEEN @ngay1 AND @ngay2 AND ct.tk LIKE @tk + '%' and ct.ma_dvcs like @ma_dvcs + '%' GROUP BY ct.ngay_ct, ct.tk_du";

            SqlCommand cmdDetail = new SqlCommand(sSQL);
            // .Date drops any time part, so BETWEEN covers ngay1 from midnight up to midnight of
            // ngay2.
            cmdDetail.Parameters.Add("@ngay1", SqlDbType.DateTime).Value = ((DateTime)row["ngay1"]).Date;
            cmdDetail.Parameters.Add("@ngay2", SqlDbType.DateTime).Value = ((DateTime)row["ngay2"]).Date;
            cmdDetail.Parameters.Add("@tk", SqlDbType.VarChar).Value = _tk.Trim();
            cmdDetail.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = loc.txtMaDVCS.Text.Trim();
            DataTable oTable = StartupBase.SysObj.ExcuteReader(cmdDetail).Tables[0];

            // Uses field list segment 2. The F5 handler on this window opens the per-date
            // drill-down.
            this.detailF5 = new LorlaNor.SM.FormBrowse.FormBrowse(StartupBase.SysObj, oTable.DefaultView, sFieldList);
            detailF5.F5 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F5(detailF5_F5);
            detailF5.frmBrw.EscToClose = true;
            SysFunc.LoadIcon(detailF5.frmBrw);
            detailF5.frmBrw.Title = SysFunc.Cat_Dau("Tong phat sinh theo tai khoan doi ung tu ngay " + ((DateTime)row["ngay1"]).ToString("dd-MM-yyyy", Thread.CurrentThread.CurrentCulture) + " - " + ((DateTime)row["ngay2"]).ToString("dd-MM-yyyy", Thread.CurrentThread.CurrentCulture));
            if (M_LAN != "V") detailF5.frmBrw.Title = SysFunc.Cat_Dau("Total arising amount by ref. account from " + ((DateTime)row["ngay1"]).ToString("dd-MM-yyyy", Thread.CurrentThread.CurrentCulture) + " - " + ((DateTime)row["ngay2"]).ToString("dd-MM-yyyy", Thread.CurrentThread.CurrentCulture));

            // A balance is split into two columns. A positive value goes to ps_no and a negative
            // one is negated into ps_co. For example, du_dk = -1500 gives val 0 and val1 1500 with
            // a credit label, while 0 gives 0/0 and the neutral label.
            object obj1 = row["du_dk"];

            decimal val, val1;
            // A null or DBNull balance counts as 0. Any other value must be a boxed decimal, or
            // the cast throws InvalidCastException.
            if ((obj1 is DBNull) || obj1 == null)
                val = 0;
            else val = (decimal)obj1;
            if (val < 0)
            {
                val1 = -val;
                val = 0;
            }
            else
            {
                val1 = 0;
                val = val;
            }

            // The label cell goes in the ten_tk column, or ten_tk2 for languages other than "V".
            // Its wording comes from the sign computed just above.
            detailF5.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition() { Calculator = new ValueSummaryCalculator() {
                     Value = M_LAN == "V" ? "Số dư " + (val > 0 ? "nợ" : val1 > 0 ? "có" : "") + " đầu ngày:" : val > 0 ? "Opening debit balance:" : val1 > 0 ? "Opening credit balance:" : "Opening balance:" }, 
                     Key = "tcDk", StringFormat = "{0}", SourceFieldName = (M_LAN == "V" ? "ten_tk" : "ten_tk2")});
            // Field names and formatted values are matched by position, so ps_no gets val and
            // ps_co gets val1.
            detailF5.AddValueSummary(new string[] { "ps_no", "ps_co" }, new string[] { val.ToString(sIp_tien), val1.ToString(sIp_tien) });

            // The foreign-currency opening balance fills only the _nt columns. The label added
            // above was chosen from du_dk alone.
            obj1 = row["du_dk_nt"];

            if ((obj1 is DBNull) || obj1 == null)
                val = 0;
            else val = (decimal)obj1;
            if (val < 0)
            {
                val1 = -val;
                val = 0;
            }
            else
            {
                val1 = 0;
                val = val;
            }
            detailF5.AddValueSummary(new string[] { "ps_no_nt", "ps_co_nt" }, new string[] { val.ToString(sIp_tien_nt), val1.ToString(sIp_tien_nt) });

            // Label for the period totals. The two AddTotalSummary calls below sum each currency
            // pair.
            detailF5.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition() { 
                    Calculator = new ValueSummaryCalculator() { Value = M_LAN == "V" ? "Số phát sinh trong ngày:" : "Total amount incurred during the day:"}, 
                    Key = "tcTotal", StringFormat = "{0}", SourceFieldName = (M_LAN == "V" ? "ten_tk" : "ten_tk2")});
            // The format comes from the option text. An option of "N0", for example, gives the
            // string "{0:N0}".
            detailF5.AddTotalSummary(new string[] { "ps_no_nt", "ps_co_nt" }, "{0:" + StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString() + "}", SummaryCalculator.Sum);
            detailF5.AddTotalSummary(new string[] { "ps_no", "ps_co" }, "{0:" + StartupBase.SysObj.GetOption("M_IP_TIEN").ToString() + "}", SummaryCalculator.Sum);

            // The closing balance repeats the same split, with labels chosen from du_ck's sign.
            obj1 = row["du_ck"];

            if ((obj1 is DBNull) || obj1 == null)
                val = 0;
            else val = (decimal)obj1;
            if (val < 0)
            {
                val1 = -val;
                val = 0;
            }
            else
            {
                val1 = 0;
                val = val;
            }

            detailF5.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition() { Calculator = new ValueSummaryCalculator() {
                   Value = M_LAN == "V" ? "Số dư " + (val > 0 ? "nợ" : val1 > 0 ? "có" : "") + " cuối ngày:" : val > 0 ? "Closing debit balance:" : val1 > 0 ? "Closing credit balance:" : "Closing balance:" }, 
                   Key = "tcCk", StringFormat = "{0}", SourceFieldName = (M_LAN == "V" ? "ten_tk" : "ten_tk2")});
            detailF5.AddValueSummary(new string[] { "ps_no", "ps_co" }, new string[] { val.ToString(sIp_tien), val1.ToString(sIp_tien) });

            // The foreign closing balance fills only the _nt columns, like the opening one.
            obj1 = row["du_ck_nt"];

            if ((obj1 is DBNull) || obj1 == null)
                val = 0;
            else val = (decimal)obj1;
            if (val < 0)
            {
                val1 = -val;
                val = 0;
            }
            else
            {
                val1 = 0;
                val = val;
            }
            detailF5.AddValueSummary(new string[] { "ps_no_nt", "ps_co_nt" }, new string[] { val.ToString(sIp_tien_nt), val1.ToString(sIp_tien_nt) });

            detailF5.frmBrw.LanguageID = "Glcd3Detail";
            // Modal, so the main window waits until this window is closed or Escape is pressed.
            detailF5.ShowDialog();
        }

        /// <summary>
        /// Reads the live keyboard state rather than e.Key. Requiring no modifiers keeps Ctrl+F5
        /// from triggering the plain F5 drill-down.
        /// </summary>
        void frmBrw_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.F5) && Keyboard.Modifiers == ModifierKeys.None)
                _browser_F5(null, null);
        }

        /// <summary>
        /// Plain F5 lists each ct00 line in the active row's date range for the account prefix,
        /// using field list segment 1. The same opening, total and closing summary rows are built
        /// as in the grouped view.
        /// </summary>
        void _browser_F5(object sender, EventArgs e)
        {
            string sFieldList = sFieldArrays[1];

            if ((this.oBrowse.DataGrid.ActiveRecord == null) || (this.oBrowse.DataGrid.ActiveRecord.RecordType != RecordType.DataRecord)
                || ((this.oBrowse.DataGrid.ActiveRecord as DataRecord).DataItem == null))
                return;
            DataRow row = ((this.oBrowse.DataGrid.ActiveRecord as DataRecord).DataItem as DataRowView).Row;

            // Rows go through #tmp and are returned ordered by stt, which row_number assigns by
            // ngay_ct.
            string sSQL = "SELECT row_number() over (order by ngay_ct) as stt, ct.stt_rec, ct.stt_rec0,ct.ma_ct, ct.ngay_ct, ct.so_ct,ct.dien_giai, " +
                "ct.tk, ct.tk_du, ct.ma_nt, ct.ty_gia, ct.ma_dvcs, ct.ma_kh, ct.ma_vv,ct.ps_no, ct.ps_no_nt,ct.ngay_lct, ct.ma_qs,  ct.ps_co, ct.ps_co_nt, " +
                "dmct.ma_ct_in AS ma_ct0, dmkh.ten_kh, dmkh.ten_kh2 INTO #tmp " +
                "FROM ct00 ct LEFT JOIN dmct ON ct.ma_ct = dmct.ma_ct " +
                " LEFT JOIN dmkh ON ct.ma_kh = dmkh.ma_kh " +
                "WHERE ct.ngay_ct BETWEEN @ngay1 AND @ngay2 AND ct.tk LIKE @tk + '%' " +
                "and ct.ma_dvcs like @ma_dvcs + '%' " +
                "ORDER BY ct.ngay_ct," +
                " dmct.stt_ct_nkc," +
                "ct.so_ct, " +
                "ct.stt_rec," +
                "ct.nh_dk," +
                "CASE WHEN ct.ps_no > 0 THEN 0 ELSE 1 END; " +
                "SELECT * FROM #tmp order by stt";

            Debug.WriteLine(sSQL, "Detail Command");
            SqlCommand cmdDetail = new SqlCommand(sSQL);
            cmdDetail.Parameters.Add("@ngay1", SqlDbType.DateTime).Value = ((DateTime)row["ngay1"]).Date;
            cmdDetail.Parameters.Add("@ngay2", SqlDbType.DateTime).Value = ((DateTime)row["ngay2"]).Date;
            cmdDetail.Parameters.Add("@tk", SqlDbType.VarChar).Value = _tk.Trim();
            cmdDetail.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = loc.txtMaDVCS.Text.Trim();
            DataTable oTable = StartupBase.SysObj.ExcuteReader(cmdDetail).Tables[0];
            // Stored in detailCtrlF5 and shown modally below.
            detailCtrlF5 = new LorlaNor.SM.FormBrowse.FormBrowse(StartupBase.SysObj, oTable.DefaultView, sFieldList);
            detailCtrlF5.frmBrw.EscToClose = true;
            SysFunc.LoadIcon(detailCtrlF5.frmBrw);

            detailCtrlF5.frmBrw.Title = SysFunc.Cat_Dau("Chi tiết phát sinh từ ngày " + ((DateTime)row["ngay1"]).ToString("dd-MM-yyyy", Thread.CurrentThread.CurrentCulture) + " - " + ((DateTime)row["ngay2"]).ToString("dd-MM-yyyy", Thread.CurrentThread.CurrentCulture));
            // Only the English title includes the account code.
            if (M_LAN != "V") detailCtrlF5.frmBrw.Title = SysFunc.Cat_Dau("Detail of records reference to account " + _tk + " of from " + ((DateTime)row["ngay1"]).ToString("dd-MM-yyyy", Thread.CurrentThread.CurrentCulture) + " - " + ((DateTime)row["ngay2"]).ToString("dd-MM-yyyy", Thread.CurrentThread.CurrentCulture));

            // Same sign split as the grouped view: positive goes to ps_no, negative is negated
            // into ps_co, and null or DBNull counts as 0.
            object obj1 = row["du_dk"];

            decimal val, val1;
            if ((obj1 is DBNull) || obj1 == null)
                val = 0;
            else val = (decimal)obj1;
            if (val < 0)
            {
                val1 = -val;
                val = 0;
            }
            else
            {
                val1 = 0;
                val = val;
            }

            // Here the label cells sit in the dien_giai column, since this list has no
            // account-name column.
            detailCtrlF5.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition() { 
                Calculator = new ValueSummaryCalculator() { 
                    Value = M_LAN == "V" ? "Số dư " + (val > 0 ? "nợ" : val1 > 0 ? "có" : "") + " đầu ngày:" : val > 0 ? "Opening debit balance:" : val1 > 0 ? "Opening credit balance:" : "Opening balance:"}, 
                Key = "tcDk", StringFormat = "{0}", SourceFieldName = "dien_giai"});
            
            detailCtrlF5.AddValueSummary(new string[] { "ps_no", "ps_co" }, new string[] { val.ToString(sIp_tien), val1.ToString(sIp_tien) });

            // The foreign opening balance fills only the _nt columns, and the label is still taken
            // from du_dk.
            obj1 = row["du_dk_nt"];

            if ((obj1 is DBNull) || obj1 == null)
                val = 0;
            else val = (decimal)obj1;
            if (val < 0)
            {
                val1 = -val;
                val = 0;
            }
            else
            {
                val1 = 0;
                val = val;
            }
            
            detailCtrlF5.AddValueSummary(new string[] { "ps_no_nt", "ps_co_nt" }, new string[] { val.ToString(sIp_tien_nt), val1.ToString(sIp_tien_nt) });

            // Label for the per-currency sums added by the next two calls.
            detailCtrlF5.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition() { Calculator= new ValueSummaryCalculator()
                    {   Value = M_LAN == "V" ? "Số phát sinh trong ngày:" : "Total amount incurred during the day:"}, 
            Key = "tcTotal", StringFormat = "{0}", SourceFieldName = "dien_giai"});
            detailCtrlF5.AddTotalSummary(new string[] { "ps_no_nt", "ps_co_nt" }, "{0:" + StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString() + "}", SummaryCalculator.Sum);
            detailCtrlF5.AddTotalSummary(new string[] { "ps_no", "ps_co" }, "{0:" + StartupBase.SysObj.GetOption("M_IP_TIEN").ToString() + "}", SummaryCalculator.Sum);

            // The closing balance label depends on du_ck's sign.
            obj1 = row["du_ck"];

            if ((obj1 is DBNull) || obj1 == null)
                val = 0;
            else val = (decimal)obj1;
            if (val < 0)
            {
                val1 = -val;
                val = 0;
            }
            else
            {
                val1 = 0;
                val = val;
            }

            detailCtrlF5.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition() { Calculator = new ValueSummaryCalculator()
                   { Value = M_LAN == "V" ? "Số dư " + (val > 0 ? "nợ" : val1 > 0 ? "có" : "") + " cuối ngày:" : val > 0 ? "Closing debit balance:" : val1 > 0 ? "Closing credit balance:" : "Closing balance:"}, 
                Key = "tcCk", StringFormat = "{0}", SourceFieldName = "dien_giai"});

            detailCtrlF5.AddValueSummary(new string[] { "ps_no", "ps_co" }, new string[] { val.ToString(sIp_tien), val1.ToString(sIp_tien) });

            // The foreign closing balance fills only the _nt columns.
            obj1 = row["du_ck_nt"];

            if ((obj1 is DBNull) || obj1 == null)
                val = 0;
            else val = (decimal)obj1;
            if (val < 0)
            {
                val1 = -val;
                val = 0;
            }
            else
            {
                val1 = 0;
                val = val;
            }
            detailCtrlF5.AddValueSummary(new string[] { "ps_no_nt", "ps_co_nt" }, new string[] { val.ToString(sIp_tien_nt), val1.ToString(sIp_tien_nt) });
            detailCtrlF5.frmBrw.LanguageID = "Glcd3CtrlF5";
            detailCtrlF5.ShowDialog();
        }

        /// <summary>
        /// F5 inside the grouped window lists the lines of one date whose tk and tk_du both start
        /// with the active grouped row's values, using field list segment 3. Rows with a null tk_du
        /// are ignored.
        /// </summary>
        void detailF5_F5(object sender, EventArgs e)
        {
            string sFieldList = sFieldArrays[3];

            // Reads detailF5, so this works only while the Ctrl+F5 window has an active data
            // record.
            DataRecord record1 = (this.detailF5.DataGrid.ActiveRecord as DataRecord);
            if ((record1 == null) || (record1.DataItem == null))
                return;
            DataRow row = ((this.detailF5.DataGrid.ActiveRecord as DataRecord).DataItem as DataRowView).Row;

            if (((row["tk_du"] == null) || row["tk_du"] is DBNull))
                return;
            
            string sSQL = "SELECT row_number() over (order by ngay_ct,stt_rec) as stt,ct.stt_rec, ct.stt_rec0,ct.ma_ct, ct.ngay_ct, ct.so_ct,ct.dien_giai,ct.ma_dvcs, " +
                "ct.tk, ct.tk_du, ct.ma_nt, ct.ty_gia, ct.ma_kh, ct.ma_vv,ct.ps_no,ct.ngay_lct, ct.ma_qs, ct.ps_no_nt, ct.ps_co, ct.ps_co_nt, dmct.ma_ct_in AS ma_ct0, " +
                "dmkh.ten_kh, dmkh.ten_kh2 " +
                " FROM ct00 ct LEFT JOIN dmct ON ct.ma_ct = dmct.ma_ct " +
                " LEFT JOIN dmkh ON ct.ma_kh = dmkh.ma_kh " +
                " WHERE ct.ngay_ct = @ngay_ct AND ct.tk LIKE @tk + '%' AND ct.tk_du LIKE @tk_du + '%'" +
                " and ct.ma_dvcs like @ma_dvcs + '%' " +
                " ORDER BY row_number() over (order by ngay_ct,stt_rec),ct.ngay_ct, dmct.stt_ct_nkc,ct.so_ct,ct.stt_rec, ct.nh_dk, CASE WHEN ct.ps_no > 0 THEN 0 ELSE 1 END";
            SqlCommand cmdDetail = new SqlCommand(sSQL);
            // The grouped row supplies a single ngay_ct, so this query is limited to one day
            // rather than a range.
            cmdDetail.Parameters.Add("@ngay_ct", SqlDbType.DateTime).Value = ((DateTime)row["ngay_ct"]).Date;
            cmdDetail.Parameters.Add("@tk", SqlDbType.VarChar).Value = _tk.Trim();
            cmdDetail.Parameters.Add("@tk_du", SqlDbType.VarChar).Value = row["tk_du"].ToString().Trim();
            cmdDetail.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = loc.txtMaDVCS.Text.Trim();
            DataTable oTable = StartupBase.SysObj.ExcuteReader(cmdDetail).Tables[0];
            // Kept in a local variable, because nothing drills further from this window.
            LorlaNor.SM.FormBrowse.FormBrowse dtlF5 = new LorlaNor.SM.FormBrowse.FormBrowse(StartupBase.SysObj, oTable.DefaultView, sFieldList);
            dtlF5.frmBrw.EscToClose = true;
            SysFunc.LoadIcon(dtlF5.frmBrw);
            dtlF5.frmBrw.Title = SysFunc.Cat_Dau("Chi tiết ps đối ứng với tk " + row["tk_du"].ToString().Trim() + " của ngày: " + ((DateTime)row["ngay_ct"]).ToString("dd-MM-yyyy", Thread.CurrentThread.CurrentCulture));
            if (M_LAN != "V") dtlF5.frmBrw.Title = SysFunc.Cat_Dau("Detail of records reference to account " + row["tk_du"].ToString().Trim() + " of date: " + ((DateTime)row["ngay_ct"]).ToString("dd-MM-yyyy", Thread.CurrentThread.CurrentCulture));
            dtlF5.frmBrw.LanguageID = "Glcd3F5F5";
            dtlF5.ShowDialog();
        }

        /// <summary>
        /// F7 opens the report named by rep_file and previews it with a new, empty DataSet.
        /// </summary>
        void _browser_F7(object sender, EventArgs e)
        {
            DataSet ds = new DataSet();
            SmReport.ReportManager reportManager = new SmReport.ReportManager(StartupBase.SysObj, drCommandInfo["rep_file"].ToString());
            reportManager.Preview(ds);
        }

        /// <summary>
        /// Caption text picked by the current language.
        /// </summary>
        public static string FcCaption
        {
            get { return M_LAN == "V" ? "Ngoại tệ" : "Fc"; }
        }

        /// <summary>
        /// With M_ma_nt0 "VND", language "V" gives "Mẫu VND/Ngoại tệ" and other languages give
        /// "Report form VND/Fc".
        /// </summary>
        public static string ReportTypeCaption
        {
            get
            {
                return M_LAN == "V" ? "Mẫu " + M_ma_nt0 + "/Ngoại tệ" : "Report form " + M_ma_nt0 + "/Fc";
            }
        }

        /// <summary>
        /// Checks that each name in a ';'-separated field list exists as a column. Only the part
        /// before ':' is tested, so with "ngay_ct:100;abc:50" and no abc column it writes "Column
        /// abc is invalid." to debug output. It never throws, and it returns early on a null or
        /// empty table or list.
        /// </summary>
        private void Verify(DataTable data, string fieldList)
        {
            if ((data == null) || (data.Columns.Count == 0))
                return;
            if ((fieldList == null) || (fieldList.Length == 0))
                return;

            DataColumnCollection columns = data.Columns;
            string[] fields = fieldList.Split(";".ToCharArray());
            foreach (string fieldDef in fields)
            {
                string[] column = fieldDef.Split(":".ToCharArray());
                if (!columns.Contains(column[0]))
                    Debug.WriteLine(String.Format("Column {0} is invalid.", column[0]));
            }

        }
    }
}
