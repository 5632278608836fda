/*
 * Runs a customer receivables balance report: it shows a filter dialog, runs a stored procedure
 * for opening, period and closing balances per customer and account, and lists the rows in a
 * grouped grid with a totals row. Run reads the command row and currency format options, then
 * opens the filter dialog, which calls CallGridVouchers with isFirstLoad true. That first call
 * builds the shared SqlCommand, the DataSet and the grid; later refreshes (CTRL+R) reuse all
 * three. F5 drills into one row's transactions, F7 previews a printed report, and F11 regroups the
 * rows. All of it shares state through static fields, so CallGridVouchers must run once with
 * isFirstLoad true before any handler fires.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Windows;
using JalroTra;
using SmErrorLib;
using LorlaNor;
using SmReport;
using LorlaNor.SM.FormBrowse;

namespace ARCD2
{
    internal class StartUp : StartupBase
    {
        //============================= Toan bien dung chung tren form ===============
        private static FrmLoc _frmSearch;
        /// <summary>
        /// Main grid, created on first load; every key handler and each refresh works on this one
        /// instance.
        /// </summary>
        private static FormBrowse oBrowse;
        /// <summary>
        /// Holds "tbTong" (one row of grand totals), "tbDetail" (one row per customer and account)
        /// and tbInfo.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        /// <summary>
        /// 1 for the layout set when KindReport is true, 2 when false; -1 until the first load.
        /// GetTableShow returns an empty layout for any other value.
        /// </summary>
        private static int KindStyleReport = -1; //1 Dang tong hop, 2 Dang chi tiet
        /// <summary>
        /// Row for the current menu command: stored procedure name, report file, captions and the
        /// grid layout strings read by GetTableShow.
        /// </summary>
        private static DataRow CommandInfo;
        public static DateTime M_ngay_ct0;
        public static string M_ma_nt0;
        /// <summary>
        /// Created on first load and reused by refreshes; F5 copies its parameter values into the
        /// detail query.
        /// </summary>
        private static SqlCommand cmd;

        private static DataTable tbDetail;
        /// <summary>
        /// Appended to DataSourceReport on first load. DataSet.Tables.Add throws if this table is
        /// null or already belongs to another DataSet.
        /// </summary>
        public static DataTable tbInfo;
        /// <summary>
        /// Group catalog passed to SysFunc.InsertListGroup. It stays null until the first F11
        /// confirm, which loads it once and keeps it.
        /// </summary>
        public static DataTable DtGroupInfo = null; //Chua thong tin cac nhom
        /// <summary>
        /// Copy of the last group choice confirmed in F11, so the dialog reopens with that choice.
        /// </summary>
        public static DataTable GroupSelected = null;

        /// <summary>
        /// .NET numeric format string for base currency amounts; M_IP_TIEN_NT below is the one for
        /// foreign currency amounts.
        /// </summary>
        private static string M_IP_TIEN;
        private static string M_IP_TIEN_NT;
        // Sum fields
        private static string SumFields = "du_no0;du_co0;du_no_nt0;du_co_nt0;ps_no;ps_co;ps_no_nt;ps_co_nt;du_no1;du_co1;du_no_nt1;du_co_nt1";

        public override void Run()
        {
            StartupBase.Namespace = "ARCD2";
            try
            {
                #region Kiểm tra thông tin Shortcut tới command có hợp lệ hay không
                // A null row means the menu id has no command entry. The process then ends without
                // showing a dialog, except when the process name matches the one tested below.
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                if (CommandInfo == null)
                {
                    ExMessageBox.Show(140, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                        Application.Current.Shutdown();
                    return;
                }
                #endregion

                // Format and currency options must be read before the filter dialog opens, because
                // its callback into CallGridVouchers uses them.
                M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
                M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                M_LAN = SysObj.GetOption("M_LAN").ToString();

                _frmSearch = new FrmLoc();
                _frmSearch.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                // This blocks until the search form closes. On first load CallGridVouchers closes
                // it after the grid dialog ends, and the application then shuts down below.
                _frmSearch.ShowDialog();
            }
            catch (Exception exception)
            {
                ErrorLog.CatchMessage(exception);
            }
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Create report
        /// </summary>
        /// <param name="isFirstLoad">
        /// Dat gia tri true, khi moi vao lan dau
        /// Dat gia tri false, khi thay doi thong tin group, hoac loc
        /// </param>
        /// <param name="StartDate">Tu ngay</param>
        /// <param name="EndDate">Den ngay</param>
        /// <param name="Condition">Bien loc khong bao gom ngay cau lenh: ma_dvcs in ...</param>
        /// <param name="KindReport">Dat true kiu bao cao chi tiet: False</param>
        public static void CallGridVouchers(bool isFirstLoad, object StartDate, object EndDate, string Condition, bool KindReport)
        {
            try
            {
                if (isFirstLoad)
                {
                    #region > Tháng 11 năm 2012 sửa lại Tổng phát sinh trong kỳ bằng tổng - tổng

                    // The stored procedure name is concatenated into the text. The dates and the
                    // condition go in as parameters that a refresh can overwrite.
                    cmd = new SqlCommand();
                    cmd.CommandText = "Exec " + CommandInfo["store_proc"] + " @StartDate,@EndDate,@Detail";
                    // An empty string stays empty. Otherwise the value is cast to DateTime and
                    // sent as an 8-digit yyyyMMdd string, so a non-DateTime value throws and is
                    // caught below.
                    cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                    cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                    cmd.Parameters.Add("@Detail", SqlDbType.NVarChar).Value = Condition;
                    DataSourceReport = SysObj.ExcuteReader(cmd);
                    // The procedure must return at least two result sets: the first is the totals,
                    // the second the detail rows.
                    DataSourceReport.Tables[1].TableName = "tbDetail";
                    DataSourceReport.Tables[0].TableName = "tbTong";
                    DataSourceReport.Tables.Add(tbInfo);

                    //Add cac nhom
                    SysFunc.InsertListGroup(DataSourceReport.Tables["tbDetail"], DtGroupInfo, "nh_kh", "", "ten_kh;ten_kh2", "ma_kh", SumFields);
                    // The same mapping is used on refresh. CTRL+R passes false when the
                    // report-type combo value is "1".
                    KindStyleReport = KindReport ? 1 : 2;


                    // Khoi tao form browse luu y: O day hien thu tong hop
                    // Luu y khong cho form browse cho sua bang MapColumn
                    oBrowse = new FormBrowse(SysObj, DataSourceReport.Tables[1].DefaultView, GetTableShow(KindStyleReport, 0));
                    // F7 previews the printed report from a copy, so the filtering to the grid's
                    // rows never alters DataSourceReport.
                    oBrowse.F7 += delegate(object s, EventArgs e)
                    {
                        SmReport.ReportManager oReport = new SmReport.ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
                        DataSet DSCopy = DataSourceReport.Copy();
                        SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DSCopy, "tbDetail");
                        oReport.Preview(DSCopy);
                    };
                    oBrowse.CTRL_R += oBrowse_CTRL_R;
                    oBrowse.F5 += oBrowse_F5;
                    oBrowse.F11 += oBrowse_F11;
                    // The grid is display only. Totals come from tbTong, not from the grid's own
                    // summaries.
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                    // Rows whose ftag column is "1" get the color given here; these are the rows
                    // passed in the tag argument.
                    oBrowse.SetRowColorByTag("ftag", "1", System.Windows.Media.Color.FromRgb(0, 0, 0), true);
                    #endregion
                }
                //khi lap gia chi tiet vao details
                else
                {
                    #region > Tháng 11 năm 2012 sửa lại Tổng phát sinh trong kỳ bằng tổng - tổng

                    //Danh dau clear trong table tbTong 
                    cmd.Parameters["@StartDate"].Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                    // Parameters are set on the existing command, so a refresh before any first
                    // load throws and is caught below.
                    cmd.Parameters["@EndDate"].Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                    cmd.Parameters["@Detail"].Value = Condition;
                    KindStyleReport = KindReport ? 1 : 2;
                    // Rows are cleared and merged rather than the tables replaced. This keeps the
                    // grid bound to the same Tables[1] view it got on first load.
                    DataSourceReport.Tables["tbDetail"].Rows.Clear();
                    DataSourceReport.Tables[0].Rows.Clear();
                    DataSet dsTmp = SysObj.ExcuteReader(cmd);
                    DataSourceReport.Tables[0].Merge(dsTmp.Tables[0].Copy());
                    DataSourceReport.Tables[1].Merge(dsTmp.Tables[1].Copy());
                    
                    //Add cac nhom
                    SysFunc.InsertListGroup(DataSourceReport.Tables[1], DtGroupInfo, "nh_kh", "", "ten_kh;ten_kh2", "ma_kh", SumFields);
                    //Xóa tổng cũ đi
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    // Old summary definitions are cleared first so AddValueSummary below adds the
                    // new totals instead of stacking them.
                    oBrowse.UpdateSumaryFields();
                    #endregion
                }
                // Every grand total comes from the first row of tbTong, so an empty tbTong throws
                // and is caught below. For example, a null t_du_no0 becomes 0 and prints in the
                // M_IP_TIEN format.
                oBrowse.AddValueSummary(new string[] { "du_no0", "du_co0", "du_no_nt0", "du_co_nt0", "du_no1", "du_co1", "du_no_nt1", "du_co_nt1", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" },
                                        new string[] { DecimalTryParse(DataSourceReport.Tables[0].Rows[0]["t_du_no0"]).ToString(M_IP_TIEN), DecimalTryParse(DataSourceReport.Tables[0].Rows[0]["t_du_co0"]).ToString(M_IP_TIEN), DecimalTryParse(DataSourceReport.Tables[0].Rows[0]["t_du_no_nt0"]).ToString(M_IP_TIEN_NT), DecimalTryParse(DataSourceReport.Tables[0].Rows[0]["t_du_co_nt0"]).ToString(M_IP_TIEN_NT), DecimalTryParse(DataSourceReport.Tables[0].Rows[0]["t_du_no1"]).ToString(M_IP_TIEN), DecimalTryParse(DataSourceReport.Tables[0].Rows[0]["t_du_co1"]).ToString(M_IP_TIEN), DecimalTryParse(DataSourceReport.Tables[0].Rows[0]["t_du_no_nt1"]).ToString(M_IP_TIEN_NT), DecimalTryParse(DataSourceReport.Tables[0].Rows[0]["t_du_co_nt1"]).ToString(M_IP_TIEN_NT), DecimalTryParse(DataSourceReport.Tables[0].Rows[0]["t_ps_no"]).ToString(M_IP_TIEN), DecimalTryParse(DataSourceReport.Tables[0].Rows[0]["t_ps_co"]).ToString(M_IP_TIEN), DecimalTryParse(DataSourceReport.Tables[0].Rows[0]["t_ps_no_nt"]).ToString(M_IP_TIEN_NT), DecimalTryParse(DataSourceReport.Tables[0].Rows[0]["t_ps_co_nt"]).ToString(M_IP_TIEN_NT) });

                // Only on first load is the grid shown. A refresh updates the grid that is already
                // open.
                if (isFirstLoad)
                {
                    // ShowDialog blocks. After the grid closes, the search form is closed, which
                    // lets Run continue to shutdown.
                    oBrowse.frmBrw.LanguageID = "ARCD2_2";
                    oBrowse.ShowDialog();
                    _frmSearch.Close();
                }
            }
            catch (Exception exception)
            {
                ErrorLog.CatchMessage(exception);
            }
        }

        /// <summary>
        /// Turns any cell value into a decimal, with 0 as the fallback. Null gives 0. DBNull gives
        /// "" which fails to parse, so it also gives 0. Parsing uses the current culture, so
        /// "1234.5" becomes 1234.5 only where '.' is the decimal separator.
        /// </summary>
        private static decimal DecimalTryParse(object value)
        {
            decimal result = 0;
            if (value != null)
                decimal.TryParse(value.ToString(), out result);
            return result;
        }

        /// <summary>
        /// F5 opens a second grid with the transactions behind the selected customer and account
        /// row, with opening, period and closing lines under it.
        /// </summary>
        private static void oBrowse_F5(object sender, EventArgs e)
        {
            // KindDetail 1 picks the second, detail layout from the command's layout string for
            // the current report style.
            String styleTable = GetTableShow(KindStyleReport, 1);

            // Nothing happens when no row is active or the active record is not a data row, such
            // as a group header.
            if (oBrowse.DataGrid.ActiveRecord == null)
                return;
            if (oBrowse.DataGrid.ActiveRecord.RecordType != Infragistics.Windows.DataPresenter.RecordType.DataRecord) return;

            try
            {
                // *** Takes Record F5
                System.Data.DataRowView drv = (oBrowse.DataGrid.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).DataItem as System.Data.DataRowView;

                //Not in Group
                DataTable DataIn = null;
                // Reuses the date values and base condition of the last main query, so the detail
                // matches the period and filters shown in the grid.
                SqlCommand Command2 = new SqlCommand("Exec [dbo].[Arcd2_Detail] @StartDate , @EndDate , @Condition ");
                Command2.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = cmd.Parameters["@StartDate"].Value;
                Command2.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = cmd.Parameters["@EndDate"].Value;
                // Quotes in the values are doubled before they go into the condition. The account
                // uses a prefix match, so tk "131" also brings rows for sub-accounts starting with
                // 131.
                Command2.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = cmd.Parameters["@Detail"].Value + " and ma_kh = '" + drv["ma_kh"].ToString().Trim().Replace("'", "''") + "' and tk like '" + drv["tk"].ToString().Trim().Replace("'", "''") + "%'";

                DataIn = SysObj.ExcuteReader(Command2).Tables[0];
                // Lay gia tri ton dau nam
                decimal ton_dau_no = (decimal)drv["du_no0"];
                decimal ton_dau_co = (decimal)drv["du_co0"];
                // phat sinh trong the
                decimal ps_no = (decimal)drv["ps_no"];
                decimal ps_co = (decimal)drv["ps_co"];
                // Lay so cuoi no co
                decimal ton_cuoi_no = (decimal)drv["du_no1"];
                decimal ton_cuoi_co = (decimal)drv["du_co1"];

                #region >Thang 1, 2013 bo sung nguyen te
                // Lay gia tri nguyen te
                decimal ton_dau_no_nt = (decimal)drv["du_no_nt0"];
                decimal ton_dau_co_nt = (decimal)drv["du_co_nt0"];
                // phat sinh trong the
                decimal ps_no_nt = (decimal)drv["ps_no_nt"];
                decimal ps_co_nt = (decimal)drv["ps_co_nt"];
                // Lay so cuoi no co
                decimal ton_cuoi_no_nt = (decimal)drv["du_no_nt1"];
                decimal ton_cuoi_co_nt = (decimal)drv["du_co_nt1"];
                #endregion

                
                FormBrowse frmBrw = new FormBrowse(SysObj, DataIn.DefaultView, styleTable);

                frmBrw.frmBrw.EscToClose = true;
                frmBrw.frmBrw.ShowInTaskbar = false;

                #region >Thang 11, 2012 Gan du lieu vao brow frm

                string du_au = "";
                string du_cu = "";

                if (SysObj.GetOption("M_LAN").ToString() == "V")
                {
                    // The label follows the balance side: debit if the debit side is positive,
                    // else credit if the credit side is positive, else neutral. For example,
                    // du_no0 0 and du_co0 500 give "Số dư có đầu kỳ:".
                    du_au = ton_dau_no > 0 ? "Số dư nợ đầu kỳ:" : ton_dau_co > 0 ? "Số dư có đầu kỳ:" : "Số dư đầu kỳ:";
                    du_cu = ton_cuoi_no > 0 ? "Số dư nợ cuối kỳ:" : ton_cuoi_co > 0 ? "Số dư có cuối kỳ:" : "Số dư cuối kỳ:";
                }
                else
                {
                    du_au = ton_dau_no > 0 ? "Opening debit balance:" : ton_dau_co > 0 ? "Opening credit balance:" : "Opening balance:";
                    du_cu = ton_cuoi_no > 0 ? "Closing debit balance:" : ton_cuoi_co > 0 ? "Closing credit balance:" : "Closing balance:";
                }


                // Three summary lines go under the detail grid: opening, period and closing. Each
                // puts the label under dien_giai, the debit amounts under the ps_no columns and
                // the credit amounts under the ps_co columns.
                frmBrw.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_no_nt", "ps_co", "ps_co_nt" }, new string[] { du_au, ton_dau_no.ToString(M_IP_TIEN), ton_dau_no_nt.ToString(M_IP_TIEN_NT), ton_dau_co.ToString(M_IP_TIEN), ton_dau_co_nt.ToString(M_IP_TIEN_NT) });
                frmBrw.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_no_nt", "ps_co", "ps_co_nt" }, new string[] { StartupBase.M_LAN.Equals("V") ? "Tổng phát sinh trong kỳ:" : "Total arising amount:", ps_no.ToString(M_IP_TIEN), ps_no_nt.ToString(M_IP_TIEN_NT), ps_co.ToString(M_IP_TIEN), ps_co_nt.ToString(M_IP_TIEN_NT) });
                frmBrw.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_no_nt", "ps_co", "ps_co_nt" }, new string[] { du_cu, ton_cuoi_no.ToString(M_IP_TIEN), ton_cuoi_no_nt.ToString(M_IP_TIEN_NT), ton_cuoi_co.ToString(M_IP_TIEN), ton_cuoi_co_nt.ToString(M_IP_TIEN_NT) });

                SysFunc.LoadIcon(oBrowse.frmBrw);
                
                // Kiem tra M_Language
                if (StartupBase.M_LAN.Equals("V"))
                    frmBrw.frmBrw.Title = "Chi tiết phát sinh công nợ của khách hàng: " + drv["ma_kh"].ToString().Trim() + " - " + drv["ten_kh"].ToString().Trim() + ", Tk " + drv["tk"].ToString();
                else
                    frmBrw.frmBrw.Title = "Detail of: " + drv["ma_kh"].ToString().Trim() + " - " + drv["ten_kh2"].ToString().Trim() + ", tk " + drv["tk"].ToString();
                // Syvario Tv-UniCode  
                frmBrw.frmBrw.Title = SysFunc.Cat_Dau(frmBrw.frmBrw.Title);
                // The title is set in Vietnamese or English, then passed through SysFunc.Cat_Dau
                // before display.
                frmBrw.frmBrw.LanguageID = "ARCD2_3";
                frmBrw.ShowDialog();
                #endregion
            }
            catch (Exception exception)
            {
                ErrorLog.CatchMessage(exception);
            }
        }

        // Sap xep
        private static void oBrowse_F11(object sender, EventArgs e)
        {
            // Create form Option
            ARCD2F10 FrmGroup = new ARCD2F10(GroupSelected);
            // The option dialog gets the last confirmed selection, or null before the first
            // confirm.
            FrmGroup.DisplayLanguage = M_LAN;
            SysFunc.LoadIcon(FrmGroup);

            //Undicode
            FrmGroup.Title = LorlaNor.SysFunc.Cat_Dau(FrmGroup.Title);

            try
            {
                // Cancel leaves the grouping and GroupSelected unchanged.
                if (FrmGroup.ShowDialog() == false) return;
                //luu lai group Data de dung
                GroupSelected = FrmGroup.DataOption.Copy();
                // Danh sach cac nhom chi dinh
                if (DtGroupInfo == null)
                {
                    // The group catalog is read from dmnhkh once and kept in DtGroupInfo for later
                    // first loads, refreshes and regroupings.
                    SqlCommand Command = new SqlCommand("Select loai_nh, ma_nh, ten_nh, ten_nh2 from dmnhkh");
                    DtGroupInfo = SysObj.ExcuteReader(Command).Tables[0];
                }

                string GroupFields = "";
                string SortBy = "";
                int group1;
                int group2;
                int group3;
                int SortByInt = 0;
                // A value that is empty or not numeric parses to 0, which counts as no group for
                // that level.
                int.TryParse(FrmGroup.DataOption.Rows[0]["group1"].ToString(), out  group1);
                int.TryParse(FrmGroup.DataOption.Rows[0]["group2"].ToString(), out group2);
                int.TryParse(FrmGroup.DataOption.Rows[0]["group3"].ToString(), out group3);
                int.TryParse(FrmGroup.DataOption.Rows[0]["sortby"].ToString(), out SortByInt);

                // Non-zero levels are joined in order with ';'. For example, group1 2, group2 0
                // and group3 3 give "2;3".
                if (group1 != 0) GroupFields += (GroupFields == "" ? "" : ";") + FrmGroup.DataOption.Rows[0]["group1"];
                if (group2 != 0) GroupFields += (GroupFields == "" ? "" : ";") + FrmGroup.DataOption.Rows[0]["group2"];
                if (group3 != 0) GroupFields += (GroupFields == "" ? "" : ";") + FrmGroup.DataOption.Rows[0]["group3"];

                switch (SortByInt)
                {
                    case 0:
                        SortBy = StartupBase.M_LAN == "V" ? "ten_kh" : "ten_kh2";
                        break;
                    case 1:
                        SortBy = "ma_kh";
                        break;
                }


                #region >Thang 11, 2012 Gan du lieu vao brow frm

                // Regroups tbDetail in place. The grid shows the change through its existing
                // binding.
                SysFunc.InsertListGroup(DataSourceReport.Tables["tbDetail"], DtGroupInfo, "nh_kh", GroupFields, "ten_kh;ten_kh2", "ma_kh", SumFields);

                #endregion
            }
            catch (Exception exception)
            {
                ErrorLog.CatchMessage(exception);
            }
        }

        /// <summary>
        /// CTRL+R re-runs the query with the search form's current dates, condition and report
        /// type, in refresh mode.
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            bool KindReport = true;
            if (_frmSearch.cbMauBaoCao2.Value.ToString().Equals("1"))
                KindReport = false;
            CallGridVouchers(false, _frmSearch.TxtStartDateTime.Value, _frmSearch.TxtEndDateTime.Value, _frmSearch.condition, KindReport);
        }

        /// <summary>
        /// Picks the grid layout string. The language chooses the V or E columns, and KindReport 1
        /// or 2 chooses column set 1 or 2. Each column holds two layouts split by '|': index 0 for
        /// the main grid (KindDetail 0) and index 1 for any other KindDetail. Any KindReport other
        /// than 1 or 2 returns an empty string.
        /// </summary>
        public static string GetTableShow(int KindReport, int KindDetail)
        {
            string TableShow = string.Empty;
            // Any language code other than "V", after uppercasing, falls to the English layouts.
            string Language = SysObj.GetOption("M_LAN").ToString().ToUpper();

            switch (Language)
            {
                case "V":
                    switch (KindReport)
                    {
                        case 1:
                            string[] Vbrowse1 = CommandInfo["Vbrowse1"].ToString().Split('|');
                            if (KindDetail == 0)
                                TableShow = Vbrowse1[0];
                            else
                                TableShow = Vbrowse1[1];
                            break;
                        case 2:
                            string[] Vbrowse2 = CommandInfo["Vbrowse2"].ToString().Split('|');
                            if (KindDetail == 0)
                                TableShow = Vbrowse2[0];
                            else
                                TableShow = Vbrowse2[1];
                            break;
                    }
                    break;
                default:
                    switch (KindReport)
                    {
                        case 1:
                            string[] Ebrowse1 = CommandInfo["Ebrowse1"].ToString().Split('|');
                            if (KindDetail == 0)
                                TableShow = Ebrowse1[0];
                            else
                                TableShow = Ebrowse1[1];
                            break;
                        case 2:
                            string[] Ebrowse2 = CommandInfo["Ebrowse2"].ToString().Split('|');
                            if (KindDetail == 0)
                                TableShow = Ebrowse2[0];
                            else
                                TableShow = Ebrowse2[1];
                            break;
                    }
                    break;
            }
            return TableShow;
        }
    }
}
