/*
 * Runs a report that starts from a search dialog and shows results in a browse grid. Run loads the
 * command row for Menu_Id and opens the FrmLoc dialog. QueryData with isFirstLoad true hands off
 * to CallGridVouchers, which runs the first stored procedure, builds the report header table and
 * shows the grid modally. Handlers on that grid do four things: refresh in place (CTRL_R), reshow
 * the search form (CTRL_L), open a detail grid from a second procedure (F5), and preview a report
 * (F7). All of these share static fields holding the last query's parameters, so the first load
 * must happen before any refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Data;
using System.Data.SqlClient;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmReport;
using SmErrorLib;

namespace COTKTH2_COL
{
    /// <summary>
    /// Every member is static, so one report session exists per process, and the key handlers read
    /// the parameters the last query stored.
    /// </summary>
    internal class StartUp : JalroTra.StartupBase
    {
        /// <summary>
        /// Created in Run and kept alive by the CTRL_L handler so that CTRL_R can keep reading its
        /// controls.
        /// </summary>
        private static FrmLoc _frmSearch = null;
        /// <summary>
        /// Built once in CallGridVouchers; later refreshes rebind its layout and data instead of
        /// creating a new grid.
        /// </summary>
        private static LorlaNor.SM.FormBrowse.FormBrowse oBrowse = null;
        private static LorlaNor.SM.FormBrowse.FormBrowse _formDetail = null;
        /// <summary>
        /// Loaded in Run. The store_proc, Vbrowse1/2 and Ebrowse1/2 columns hold '|'-separated
        /// parts: part 0 serves the main grid and part 1 serves the F5 detail grid.
        /// </summary>
        public static System.Data.DataRow CommandInfo = null;
        /// <summary>
        /// Holds the tbInfo header table plus a copy of the grid rows; F7 previews this set.
        /// </summary>
        public static DataSet DataSourceReport = new System.Data.DataSet();
        public static string M_ma_nt0 = null;
        public static DateTime M_ngay_ct0 = DateTime.MinValue;
        private static string Tk = string.Empty;
        private static string Tk_KoGT = string.Empty;
        /// <summary>
        /// Held as yyyyMMdd strings, or empty when the input object converts to an empty string,
        /// and reused as-is by the F5 detail query.
        /// </summary>
        private static string StartDate = string.Empty, EndDate = string.Empty;
        private static string _inGroup = string.Empty;
        public static string ten_tk2 = string.Empty;
        /// <summary>
        /// Set to 1 when KindReport is true and 2 otherwise; it stays -1 until the first query.
        /// </summary>
        private static int KindStyleReport = -1;
        private static int NoCo = 1;
        public static string Condition = string.Empty;
        private static object tinhgt = null;
        /// <summary>
        /// Created by CallGridVouchers; a refresh only overwrites its parameter values, so it must
        /// exist before QueryData runs with isFirstLoad false.
        /// </summary>
        private static SqlCommand cmd;
        public override void Run()
        {
            Namespace = "COTKTH2_COL";
            try
            {
                CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);
                // With no command row there is nothing to run: a message is shown and the
                // application shuts down, except when the process is named ZalnoVel, where Run
                // only returns.
                if (CommandInfo == null)
                {
                    ExMessageBox.Show(3590, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                        Application.Current.Shutdown();
                    return;
                }
                
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                // The cast needs the system variable to hold a DateTime; any exception here is
                // caught and logged below.
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                _frmSearch = new FrmLoc();
                // The title comes from the bar column when M_LAN is "V" and from bar2 otherwise,
                // passed through Cat_Dau in both cases.
                _frmSearch.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                // Modal: Run returns only once the search form closes, and CallGridVouchers closes
                // it after its grid is dismissed.
                _frmSearch.ShowDialog();
            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); }
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal; for example O'B
        /// becomes O''B, and null stays null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// First-load path: stores the arguments in statics, builds the header row, runs the first
        /// procedure, then blocks on the grid until the user closes it.
        /// </summary>
        public static void CallGridVouchers(string tk, object tinhgt, string tkKoGT, int noCo, string ten_tk, string ma_dvcs, object StartDate, object EndDate, string group, string AdvFilter, bool KindReport)
        {
            try
            {
                StartUp.tinhgt = tinhgt;
                Tk = tk;
                Tk_KoGT = tkKoGT;
                KindStyleReport = KindReport ? 1 : 2;
                NoCo = noCo;
                // Kept as the base filter that the F5 handler extends with the active row's unit
                // and department codes.
                Condition = AdvFilter + " and ma_dvcs like '" + EscapeSql(ma_dvcs) + "%'";

                // When the value does not convert to an empty string it must be a DateTime, which
                // is formatted as eight digits, year first.
                StartUp.StartDate = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                StartUp.EndDate = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);

                // One-row header table for the report; the Vietnamese and English debit/credit
                // labels are filled in below.
                DataTable tbInfo = new DataTable("tbInfo");
                tbInfo.Columns.Add("StartDateTime");
                tbInfo.Columns.Add("EndDateTime");
                tbInfo.Columns.Add("tk");
                tbInfo.Columns.Add("ten_tk");
                tbInfo.Columns.Add("ten_tk2");
                tbInfo.Columns.Add("NOCO");
                tbInfo.Columns.Add("LabelPS");
                tbInfo.Columns.Add("LabelPSNT");
                tbInfo.Columns.Add("LabelPS_E");
                tbInfo.Columns.Add("LabelPSNT_E");
                // Values are positional, so they fill the first eight columns in order, and
                // LabelPS_E and LabelPSNT_E start as DBNull. ten_tk2 comes from the static field,
                // not from an argument.
                tbInfo.Rows.Add(
                    string.Format("{0:dd-MM-yyyy}", (DateTime)StartDate), 
                    string.Format("{0:dd-MM-yyyy}", (DateTime)EndDate),
                    tk, ten_tk, ten_tk2, noCo, "", ""
                );

                cmd = new SqlCommand();
                // The procedure name is the first '|' part of store_proc, and the parameters are
                // passed by position in the order listed.
                cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[0] + " @StartDate,@EndDate,@Tk,@Tinh_gt,@TkKoGT,@Condition,@NoCo,@inGroup";
                cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = StartUp.StartDate;
                cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = StartUp.EndDate;
                cmd.Parameters.Add("@Tk", SqlDbType.VarChar).Value = Tk;
                cmd.Parameters.Add("@Tinh_gt", SqlDbType.Int).Value = tinhgt;
                cmd.Parameters.Add("@TkKoGT", SqlDbType.VarChar).Value = tkKoGT;
                // The procedure receives " AND 1=1 AND " followed by AdvFilter and a prefix match
                // on ma_dvcs; for example, ma_dvcs X1 gives like 'X1%'.
                cmd.Parameters.Add("@Condition", SqlDbType.VarChar).Value = " AND 1=1 AND " + AdvFilter + " and ma_dvcs like '" + EscapeSql(ma_dvcs) + "%'";
                cmd.Parameters.Add("@NoCo", SqlDbType.Int).Value = noCo;
                cmd.Parameters.Add("@inGroup", SqlDbType.VarChar).Value = group;

                // Tables[0] holds the grid rows; the first cell of Tables[1] holds extra column
                // specs that GetStringBrowse turns into browse fields.
                DataSet sourceM = SysObj.ExcuteReader(cmd);
                DataTable sourceD = sourceM.Tables[0];
                // The report gets its own copy, so the grid's view and the report data are
                // separate tables.
                DataTable sourceD1 = sourceD.Copy();
                // NoCo 1 selects the debit labels; any other value selects the credit labels.
                if (NoCo == 1)
                {
                    tbInfo.Rows[0]["LabelPS"] = "PHÁT SINH NỢ";
                    tbInfo.Rows[0]["LabelPS_E"] = "DEBIT AMOUNT";
                }
                else
                {
                    tbInfo.Rows[0]["LabelPS"] = "PHÁT SINH CÓ";
                    tbInfo.Rows[0]["LabelPS_E"] = "CREDIT AMOUNT";
                }
                DataSourceReport.Tables.Add(tbInfo);
                DataSourceReport.Tables.Add(sourceD1);

                // The column definition is the base spec from GetTableShow with the generated
                // columns from Tables[1] appended.
                oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, sourceD.DefaultView, GetTableShow(KindStyleReport, noCo, group) + GetStringBrowse(sourceM.Tables[1]));
               
                oBrowse.F5 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F5(oBrowse_F5);
                oBrowse.F7 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                // The CTRL_L event uses the same delegate type as CTRL_R.
                oBrowse.CTRL_L += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;

                oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() + ": Tk " + tk : CommandInfo["bar2"].ToString() + ": Account " + tk);
                oBrowse.frmBrw.LanguageID = Namespace + "_1";
                
                oBrowse.ShowDialog();

                // Reached after the grid closes: the application shuts down unless the process is
                // named ZalnoVel, and then the search form is closed.
                if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown();
                _frmSearch.Close();
            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); }
        }

       
        /// <summary>
        /// Reshows the search form for new criteria. The Closing handler cancels the close and
        /// hides the form instead, keeping its controls readable for CTRL_R; each press adds
        /// another such handler.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmSearch.isFirstLoad = false;
            _frmSearch.Visibility = Visibility.Visible;
            _frmSearch.TxtStartDateTime.Focus();
            _frmSearch.Closing += (ss, ee) =>
            {
                ee.Cancel = true;
                _frmSearch.Visibility = Visibility.Hidden;
            };
        }
        /// <summary>
        /// Shared entry for the first load and for refreshes. A first load hands off to
        /// CallGridVouchers; a refresh reuses cmd and oBrowse and rebuilds the grid in place.
        /// </summary>
        public static void QueryData(bool isFirstLoad, string tk, object tinhgt, string tkKoGT, int noCo, string ten_tk, string ma_dvcs, object StartDate, object EndDate, string group, string AdvFilter, bool KindReport)
        {
            try
            {
                StartUp.tinhgt = tinhgt;
                Tk = tk;
                Tk_KoGT = tkKoGT;
                KindStyleReport = KindReport ? 1 : 2;
                NoCo = noCo;
                StartUp.StartDate = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                StartUp.EndDate = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);



                Condition = AdvFilter + " and ma_dvcs like '" + EscapeSql(ma_dvcs) + "%'";
                if (isFirstLoad)
                {
                    // _inGroup is set only here, so later refreshes from CTRL_R keep the group
                    // chosen at the first load.
                    _inGroup = group;
                    CallGridVouchers(tk, tinhgt, tkKoGT, noCo, ten_tk, ma_dvcs, StartDate, EndDate, group, AdvFilter, KindReport);
                }
                else
                {
                    // An empty filter becomes " 1= 1 " so the filter that follows " AND " still
                    // forms valid SQL, for example " AND  1= 1  and ma_dvcs like 'X1%'".
                    if (string.IsNullOrEmpty(AdvFilter))
                        AdvFilter = " 1= 1 ";

                    cmd.Parameters["@StartDate"].Value = StartUp.StartDate;
                    cmd.Parameters["@EndDate"].Value = StartUp.EndDate;
                    cmd.Parameters["@Tk"].Value = Tk;
                    cmd.Parameters["@Tinh_gt"].Value = tinhgt;
                    cmd.Parameters["@TkKoGT"].Value = tkKoGT;
                    // Unlike the first load, the filter is sent without the "1=1 AND" prefix.
                    cmd.Parameters["@Condition"].Value = " AND " + AdvFilter + " and ma_dvcs like '" + EscapeSql(ma_dvcs) + "%'";
                    cmd.Parameters["@NoCo"].Value = noCo; ;
                    cmd.Parameters["@inGroup"].Value = group;

                    // Starts from a copy of the existing header row, so DataSourceReport must
                    // still contain tbInfo; LabelPS_E and LabelPSNT_E are left as they were.
                    DataTable tbInfo = DataSourceReport.Tables["tbInfo"].Copy();
                    tbInfo.Rows[0]["StartDateTime"] = string.Format("{0:dd-MM-yyyy}", (DateTime)StartDate);
                    tbInfo.Rows[0]["EndDateTime"] = string.Format("{0:dd-MM-yyyy}", (DateTime)EndDate);
                    tbInfo.Rows[0]["tk"] = tk;
                    tbInfo.Rows[0]["ten_tk"] = ten_tk;
                    tbInfo.Rows[0]["ten_tk2"] = ten_tk2;
                    tbInfo.Rows[0]["NOCO"] = noCo;
                    DataSet sourceM = SysObj.ExcuteReader(cmd);
                    DataTable sourceD = sourceM.Tables[0];
                    DataTable sourceD1 = sourceD.Copy();
                    if (NoCo == 1)
                    {
                        // On refresh, the labels follow M_LAN and go into LabelPS and LabelPSNT.
                        tbInfo.Rows[0]["LabelPS"] = M_LAN.Equals("V") ? "PHÁT SINH NỢ" : "DEBT INCURRED";
                        tbInfo.Rows[0]["LabelPSNT"] = M_LAN.Equals("V") ? "PHÁT SINH NỢ NT" : "FOREIGN CURRENCY DEBT INCURRED";
                    }
                    else
                    {
                        tbInfo.Rows[0]["LabelPS"] = M_LAN.Equals("V") ? "PHÁT SINH CÓ" : "ARISING";
                        tbInfo.Rows[0]["LabelPSNT"] = M_LAN.Equals("V") ? "PHÁT SINH CÓ NT" : "FOREIGN CURRENCY ARISING";
                    }
                    // A fresh DataSet replaces the old one so the re-added tables do not clash
                    // with the previous ones.
                    DataSourceReport = new DataSet();
                    DataSourceReport.Tables.Add(tbInfo);
                    DataSourceReport.Tables.Add(sourceD1);
                    
                    // The layout is rebuilt because the generated columns from Tables[1] can
                    // differ from one query to the next.
                    string BrowseFields = GetTableShow(KindStyleReport, noCo, group);
                    BrowseFields += GetStringBrowse(sourceM.Tables[1]);
                    oBrowse.BrowseFields = BrowseFields;
                    oBrowse.frmBrw.oBrowse.FieldLayouts.Clear();
                    FieldLayout fieldLayout = SysFunc.CreateFieldLayout(SysObj, oBrowse.frmBrw.oBrowse, BrowseFields, sourceD);
                    oBrowse.frmBrw.oBrowse.FieldLayouts.Add(fieldLayout);
                    oBrowse.frmBrw.oBrowse.DataSource = sourceD.DefaultView;

                    // Summaries are cleared, then rebuilt for the new layout, before the active
                    // record is reset.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();
                    oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() + ": Tk " + tk : CommandInfo["bar2"].ToString() + ": Account " + tk);
                }
            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); }
        }
       
        /// <summary>
        /// Refresh handler. A report template value that does not parse as an integer counts as 1.
        /// Template 1 makes _isD5 false, giving KindStyleReport 2; for example, a value of 2 gives
        /// true, so KindStyleReport is 1 and the Vbrowse1 or Ebrowse1 spec is used.
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            bool _isD5 = true;
            int MauBaoCao;
            if (!int.TryParse(_frmSearch.cbMauBaoCao2.Value.ToString(), out MauBaoCao))
                MauBaoCao = 1;
            _isD5 = MauBaoCao != 1;
            
            string AdvFilter = _frmSearch.GetAdvFilter();
            // Stored account, excluded account, NoCo and group are combined with the search form's
            // current dates, filter and unit code.
            QueryData(
                false,
                Tk,
                _frmSearch.cbTinhGT.Value,
                Tk_KoGT,
                NoCo,
                _frmSearch.lblNameAccount.Text,
                _frmSearch.txtMaDVCS.Text,
                _frmSearch.TxtStartDateTime.Value,
                _frmSearch.TxtEndDateTime.Value,
                _inGroup,
                AdvFilter, _isD5);
        }
        /// <summary>
        /// Drills into the active row by running the second store_proc part for that row's account.
        /// </summary>
        private static void oBrowse_F5(object sender, EventArgs e)
        {
            try
            {
                // Only data rows have the tk and ten_tk cells used below; group and summary
                // records are ignored.
                if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != RecordType.DataRecord)
                    return;
                string nameAccount = oBrowse.ActiveRecord.Cells["tk"].Value.ToString().Trim() + " - " + (oBrowse.ActiveRecord.DataItem as DataRowView)["ten_tk"].ToString().Trim();
                string nameAccount2 = oBrowse.ActiveRecord.Cells["tk"].Value.ToString().Trim() + " - " + (oBrowse.ActiveRecord.DataItem as DataRowView)["ten_tk2"].ToString().Trim();

                string _advFilter = Condition;

                // The filter is narrowed only by columns present in the layout, so ma_dvcs and
                // ma_bpht cells are read only when those fields exist.
                for (int i = 0; i < oBrowse.DataGrid.FieldLayouts[0].Fields.Count; i++)
                {
                    if (oBrowse.DataGrid.FieldLayouts[0].Fields[i].Name == "ma_dvcs")
                    {
                        _advFilter += " AND ma_dvcs = '" + EscapeSql(oBrowse.ActiveRecord.Cells["ma_dvcs"].Value.ToString().Trim()) + "'";
                    }
                    if (oBrowse.DataGrid.FieldLayouts[0].Fields[i].Name == "ma_bpht")
                    {
                        _advFilter += " AND ma_bpht = '" + EscapeSql(oBrowse.ActiveRecord.Cells["ma_bpht"].Value.ToString().Trim()) + "'";
                    }
                }

                // This local command shadows the static cmd and takes no @inGroup parameter.
                SqlCommand cmd = new SqlCommand();
                cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[1] + " @StartDate,@EndDate,@Tk,@Tinh_gt,@TkKoGT,@Condition,@NoCo";
                cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = StartDate;
                cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = EndDate;
                cmd.Parameters.Add("@Tk", SqlDbType.VarChar).Value = oBrowse.ActiveRecord.Cells["tk"].Value.ToString().Trim();
                cmd.Parameters.Add("@Tinh_gt", SqlDbType.Int).Value = tinhgt;
                cmd.Parameters.Add("@TkKoGT", SqlDbType.VarChar).Value = Tk_KoGT;
                cmd.Parameters.Add("@Condition", SqlDbType.VarChar).Value = _advFilter;
                cmd.Parameters.Add("@NoCo", SqlDbType.Int).Value = NoCo;

                DataSet sourceM = SysObj.ExcuteReader(cmd);
                DataTable sourceD = sourceM.Tables[0];

                // The detail grid takes part 1 of the browse specs; its Esc handler closes it.
                _formDetail = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, sourceD.DefaultView, GetTable4DetailShow(KindStyleReport, NoCo));
                _formDetail.Esc += new FormBrowse.GridKeyUp_Esc(oBrowse_Esc);
                _formDetail.frmBrw.oBrowse.FieldSettings.AllowEdit = false;

                // Only the Vietnamese title passes through Cat_Dau; the English one uses ten_tk2.
                _formDetail.frmBrw.Title = M_LAN.Equals("V") ? LorlaNor.SysFunc.Cat_Dau("Chi tiet phat sinh cua " + nameAccount) : "Details of " + nameAccount2.Trim() + " .";
                _formDetail.frmBrw.LanguageID = Namespace + "_2";
                _formDetail.ShowDialog();
            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); }
        }

        /// <summary>
        /// Closes the window of whichever FormBrowse raised Esc.
        /// </summary>
        private static void oBrowse_Esc(object sender, EventArgs e)
        {
            (sender as LorlaNor.SM.FormBrowse.FormBrowse).frmBrw.Close();
        }

        /// <summary>
        /// Opens rep_file in the layout chosen by KindStyleReport; DSCopyWithFilter receives the
        /// grid and DataSourceReport by reference before the preview.
        /// </summary>
        private static void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager rm = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport);
            rm.Preview(DataSourceReport);
        }
        /// <summary>
        /// Lấy table hiển thị, tùy thuộc vào báo cáo 4 hay 5.
        /// </summary>
        /// <param name="KindReport">Kiểu báo cáo: 1 là báo cáo 5, 2 là báo cáo 4</param>
        public static string GetTableShow(int KindReport, int NoCo, string group)
        {
            // Language comes from the M_LAN option, upper-cased; any KindReport other than 1 or 2
            // returns an empty string.
            string MGIS = string.Empty;

            switch (SysObj.GetOption("M_LAN").ToString().ToUpper())
            {
                case "V":
                    switch (KindReport)
                    {
                        case 1: MGIS = CommandInfo["Vbrowse1"].ToString().Split('|')[0]; break;
                        case 2: MGIS = CommandInfo["Vbrowse2"].ToString().Split('|')[0]; break;
                    }
                    break;
                default:
                    switch (KindReport)
                    {
                        case 1: MGIS = CommandInfo["Ebrowse1"].ToString().Split('|')[0]; break;
                        case 2: MGIS = CommandInfo["Ebrowse2"].ToString().Split('|')[0]; break;
                    }
                    break;
            }
            return MGIS;
        }

        /// <summary>
        /// Turns the ';'-separated specs in the first cell of the procedure's second table into
        /// browse fields, returning "" when there is no row or the cell is empty.
        /// </summary>
        private static string GetStringBrowse(DataTable dataTable)
        {
            if (dataTable.Rows.Count == 0) return "";
            string strBrowse = dataTable.Rows[0][0].ToString();
            if (strBrowse == "") return "";
            string Browse = "";
            String[] BrowseParam = strBrowse.Split(';');
            // Sorting first orders the items, then the first blank_code item is moved to the
            // front.
            Array.Sort(BrowseParam, new StringBrowseCompare());
            var stringList = BrowseParam.ToList();
            //Chuyển dòng Không chứa mã lên đầu.
            for (int i = 0; i < stringList.Count; i++)
            {
                // The character after the prefix letter is where the name starts, for example
                // Ablank_code.
                if (stringList[i].Trim().Substring(1).StartsWith("blank_code"))
                {
                    var dong = stringList[i];
                    stringList.RemoveAt(i);
                    stringList.Insert(0, dong);
                    break;
                }
            }
            foreach (string s in stringList)
                Browse += ConvertStringBrowse(s.Trim());
            return Browse;
        }

        /// <summary>
        /// Builds one field spec. For example, Axyz gives ";Axyz:H=xyz:130:N0:I0", and BT_Ax gives
        /// ";BT_Ax:H=Total amount:N0:I0" when M_LAN is not "V"; items with other prefixes return ""
        /// and are dropped.
        /// </summary>
        private static string ConvertStringBrowse(string item)
        {
            string strPrefix = item.Substring(0, 1);          
            string Gis = ";"+item + ":H=";

            switch (strPrefix)
            {
                case "A": if (!item.Substring(1).Equals("blank_code"))
                        Gis += item.Substring(1) + ":130:N0:I0";
                    else
                    {
                        // The blank_code column gets a second header text, chosen from
                        // SysFunc.M_LAN.
                        if (LorlaNor.SysFunc.M_LAN == "V")
                            Gis += item.Substring(1) + ":130:N0:I0:H=Không nhập mã";
                        else
                            Gis += item.Substring(1) + ":130:N0:I0:H=No code";
                    } break;
                default:
                    {
                        switch (item.Substring(1, 3))
                        {
                            case "T_A": 
                                if (LorlaNor.SysFunc.M_LAN == "V")
                                {
                                    Gis += "Tổng ps:N0:I0";
                                    
                                }
                                else
                                {
                                    Gis += "Total amount:N0:I0";
                                }
                                break;
                            default: return "";
                        }
                        
                    }break;
            }
            return Gis;
        }


        /// <summary>
        /// Lây table hiển thị cho phần chi tiết, tùy thuộc vào báo cáo 4 hay 5.
        /// </summary>
        /// <param name="KindReport">Kiểu báo cáo: 1 là báo cáo 5, 2 là báo cáo 4</param>
        public static string GetTable4DetailShow(int KindReport, int NoCo)
        {
            string MGIS = string.Empty;

            // Unlike GetTableShow, the language here is read from M_LAN.
            switch (M_LAN.ToUpper())
            {
                case "V":
                    switch (KindReport)
                    {
                        case 1: MGIS = CommandInfo["Vbrowse1"].ToString().Split('|')[1]; break;
                        case 2: MGIS = CommandInfo["Vbrowse2"].ToString().Split('|')[1]; break;
                    }
                    break;
                default:
                    switch (KindReport)
                    {
                        case 1: MGIS = CommandInfo["Ebrowse1"].ToString().Split('|')[1]; break;
                        case 2: MGIS = CommandInfo["Ebrowse2"].ToString().Split('|')[1]; break;
                    }
                    break;
            }
            return MGIS;
        }
    }

    /// <summary>
    /// Items starting with A to D sort before all others. Among those, each is compared as its name
    /// followed by its prefix letter: Azz against Bab compares zzA with abB, so Bab comes first,
    /// while Acode comes before Bcode.
    /// </summary>
    internal class StringBrowseCompare : System.Collections.IComparer
    {
        static string[] Prefix = { "A", "B", "C", "D" };
        public int Compare(object x, object y)
        {
            string st1 = x.ToString().Trim();
            string st2 = y.ToString().Trim();
            if (Prefix.Contains(st1.Substring(0, 1)) && Prefix.Contains(st2.Substring(0, 1)))
            {
                st1 = st1.Substring(1) + st1.Substring(0, 1);
                st2 = st2.Substring(1) + st2.Substring(0, 1);
                int kq = st1.CompareTo(st2);
                return kq;
            }
            else if (Prefix.Contains(st1.Substring(0, 1)))
                return -1;
            else if (Prefix.Contains(st2.Substring(0, 1)))
                return 1;
            return st1.CompareTo(st2);
        }
    }
}
