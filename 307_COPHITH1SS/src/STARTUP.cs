/*
 * Runs a two-level account report. Run loads the command record for the current menu and opens the
 * FrmLoc filter dialog. QueryData handles each filter request. The first request goes to
 * CallGridVouchers, which builds a static SqlCommand for the first stored procedure in
 * CommandInfo["store_proc"], fills a one-row header table and a detail table into
 * DataSourceReport, and shows a FormBrowse grid. Later requests (Ctrl+R) change only the parameter
 * values and rebuild the grid in place. F5 opens a detail browse for the selected account through
 * the second procedure, and F7 previews DataSourceReport. All state is static, so CallGridVouchers
 * must run before the refresh path or any browse handler.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Linq;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
using COPHITH1_SS.Properties;
using JalroTra;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmErrorLib;
using SmReport;

using System.Windows.Threading;
using System.Security.AccessControl;


namespace COPHITH1_SS
{
    /// <summary>
    /// Holds no instance state. Every field is static and shared between the filter dialog, the
    /// grid hot-key handlers and the report preview.
    /// </summary>
    class StartUp : StartupBase
    {
        /// <summary>
        /// Kept after Run so that Ctrl+L can show the same dialog again and Ctrl+R can read its
        /// filter controls.
        /// </summary>
        private static FrmLoc _frmSearch;        
        public static FormBrowse oBrowse;
        /// <summary>
        /// Holds the header table "tbInfo" (one row) and the detail table "tbDetail" that F7 hands
        /// to ReportManager. The refresh path in QueryData replaces it with a new DataSet.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        private static FormBrowse _formDetail;
        /// <summary>
        /// Gets its columns and its single row in CallGridVouchers. Row 0 is the report header that
        /// the debit/credit labels are written into.
        /// </summary>
        private static System.Data.DataTable tbInfo = new DataTable("tbInfo");
        //Lay Command info        
        public static DataRow CommandInfo;
        /// <summary>
        /// Filled in Run from option M_MA_NT0.
        /// </summary>
        public static string M_ma_nt0;
        /// <summary>
        /// Filled in Run from system variable M_NGAY_KY1.
        /// </summary>
        public static DateTime M_ngay_ct0;
        /// <summary>
        /// Account of the last query. Reused by Ctrl+R.
        /// </summary>
        private static string Tk = string.Empty;
        private static string Tk_KoGT = string.Empty;
        /// <summary>
        /// Holds either an eight-digit yyyyMMdd string or "". F5 passes it unchanged to the detail
        /// procedure.
        /// </summary>
        private static string StartDate = string.Empty;
        /// <summary>
        /// Same format as StartDate. Also reused by F5.
        /// </summary>
        private static string EndDate = string.Empty;
        /// <summary>
        /// Comma-separated grouping field names. Decides which optional columns stay in the grid
        /// layout.
        /// </summary>
        private static string Group = string.Empty;
        /// <summary>
        /// Stays -1 until the first query. It then selects the browse layout in GetTableShow,
        /// decides whether F5 reads the ps_no_nt and ps_co_nt cells, and is passed to
        /// ReportManager.
        /// </summary>
        private static int KindStyleReport = -1; // 1: Rút gọn; 2: Chi tiết 
        /// <summary>
        /// Only the value 1 takes the debit labels. Any other value takes the credit labels.
        /// </summary>
        private static int NoCo = 1;
        /// <summary>
        /// Raw filter of the last query, without the " AND 1=1 AND " prefix. F5 adds that prefix
        /// again.
        /// </summary>
        public static string Condition = string.Empty;
        /// <summary>
        /// Entry point. If no command record exists it reports the error and stops. Otherwise it
        /// blocks on the filter dialog.
        /// </summary>
        public override void Run() 
        {
            Namespace = "COTKTH2_SS";
            try
            {                
                // A null result means no command is declared for Menu_Id. That case is handled
                // right below.
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);

                // Kiểm tra Info có tồn tại hay không
                if (CommandInfo == null)
                {
                    // Shows message 3590, then exits the application, except when the process is
                    // named ZalnoVel. In that case it only returns.
                    ExMessageBox.Show(3590, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    // The same process-name test appears after the browse closes. Under ZalnoVel
                    // the host keeps running.
                    if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                        Application.Current.Shutdown();
                    return;
                }
                //Lay ma_nt0 & ngay_ct0
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                // A value that is not a DateTime throws InvalidCastException here. The catch below
                // logs it.
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                
                //Nhập điều kiện lọc
                _frmSearch = new FrmLoc();
                //Tiêu đề
                _frmSearch.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                // Modal. The report browse opens while this call is still on the stack.
                _frmSearch.ShowDialog();                

            }
            catch (Exception e)
            {
                // Errors are logged and not rethrown, so Run always returns normally.
                SmErrorLib.ErrorLog.CatchMessage(e);
            }
        }

        public static string[] pivotFields;

        /// <summary>
        /// First-load path. StartDate and EndDate must not be null, because ToString is called on
        /// them before any null test. If not empty, each must be a DateTime, because it is cast
        /// when formatted. Null period bounds are replaced by "".
        /// </summary>
        public static void CallGridVouchers(string tk, object tinhgt, string tkKoGT, int noCo, String ten_tk, string ma_bpht, object StartDate, object EndDate, string AdvFilter, object BeginPeriod, object EndPeriod, string group, bool KindReport)
        {
            try
            {
                StartUp.Tk = tk;
                StartUp.Tk_KoGT = tkKoGT;
                // true selects layout 1, false selects layout 2.
                StartUp.KindStyleReport = (KindReport) ? 1 : 2; // 1: Rút gọn; 2: Chi tiết 
                StartUp.NoCo = noCo;  // 1: TK Nợ; -1 TK có
                StartUp.Condition = AdvFilter;
                StartUp.Group = group;
                // Replacing null with "" lets the ToString calls at the parameter setup run
                // without a null check.
                if (BeginPeriod == null)
                    BeginPeriod = "";
                if (EndPeriod == null)
                    EndPeriod = "";

                // Columns and values line up by position: the two dates, tk, ten_tk, noCo, two
                // blank labels filled after the query, and ma_bpht.
                StartUp.tbInfo.Columns.Add("ngay_ct1", typeof(DateTime));
                StartUp.tbInfo.Columns.Add("ngay_ct2", typeof(DateTime));
                StartUp.tbInfo.Columns.Add("tk");
                StartUp.tbInfo.Columns.Add("ten_tk");
                StartUp.tbInfo.Columns.Add("NOCO", typeof(Int32));
                StartUp.tbInfo.Columns.Add("LabelPS");
                StartUp.tbInfo.Columns.Add("LabelPSNT");
                StartUp.tbInfo.Columns.Add("ma_bpht");
                StartUp.tbInfo.Rows.Add(new object[]{StartDate, EndDate,  tk, ten_tk, noCo, "", "", ma_bpht});
                
                // A DateTime becomes eight digits (year, month, day). An empty-string input stays
                // "".
                StartUp.StartDate = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                StartUp.EndDate = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                                
                // Stored in the static field so that QueryData can later reuse it and change only
                // the values.
                cmd = new SqlCommand();
                // store_proc holds '|'-separated procedure names. Index 0 is this list query and
                // index 1 is the F5 detail query. Arguments are passed by position in the order
                // listed.
                cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[0] + " @StartDate,@EndDate,@BeginPeriod,@EndPeriod,@Tk,@tinhgt,@TkKoGT,@Condition,@NoCo,@Ma_bpht,@Group";
                cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = StartUp.StartDate;
                cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = StartUp.EndDate;
                cmd.Parameters.Add("@BeginPeriod", SqlDbType.VarChar).Value = (string.IsNullOrEmpty(BeginPeriod.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)BeginPeriod));
                cmd.Parameters.Add("@EndPeriod", SqlDbType.VarChar).Value = (string.IsNullOrEmpty(EndPeriod.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndPeriod));
                cmd.Parameters.Add("@Tk", SqlDbType.VarChar).Value = Tk;
                cmd.Parameters.Add("@tinhgt", SqlDbType.Int).Value = tinhgt;
                cmd.Parameters.Add("@TkKoGT", SqlDbType.VarChar).Value = tkKoGT;
                // With the default filter from QueryData, the value sent is " AND 1=1 AND  1 = 1
                // ".
                cmd.Parameters.Add("@Condition", SqlDbType.VarChar).Value = " AND 1=1 AND " + AdvFilter;
                cmd.Parameters.Add("@NoCo", SqlDbType.Int).Value = noCo;
                cmd.Parameters.Add("@Ma_bpht", SqlDbType.VarChar).Value = ma_bpht;
                cmd.Parameters.Add("@Group", SqlDbType.VarChar).Value = Group;
                DataSet tableResource = StartupBase.SysObj.ExcuteReader(cmd);
                 DataTable tbResource = tableResource.Tables[0];
                 // A DataTable can belong to only one DataSet, and tbResource already belongs to
                 // tableResource. The copy can therefore be renamed and added to DataSourceReport,
                 // while the original keeps feeding the grid.
                 DataTable tbInfoSource = tbResource.Copy();
                // Labels follow the Vietnamese or English text chosen by M_LAN.
                if (NoCo == 1)
                {
                    tbInfo.Rows[0]["LabelPS"] = (M_LAN.Equals("V") ? "PHÁT SINH NỢ" : "DEBT INCURRED");
                    tbInfo.Rows[0]["LabelPSNT"] = (M_LAN.Equals("V") ? "PHÁT SINH NỢ NT" : "FOREIGN CURRENCY DEBT INCURRED");
                }
                else
                {
                    tbInfo.Rows[0]["LabelPS"] = (M_LAN.Equals("V") ? "PHÁT SINH CÓ" : "ARISING");
                    tbInfo.Rows[0]["LabelPSNT"] = (M_LAN.Equals("V") ? "PHÁT SINH CÓ NT" : "FOREIGN CURRENCY ARISING");
                }
                
                // Đưa dữ liệu vào Report Manager
                tbInfoSource.TableName = "tbDetail";

                // After this line tbInfo is owned by DataSourceReport, which F7 previews.
                DataSourceReport.Tables.Add(tbInfo);
                DataSourceReport.Tables.Add(tbInfoSource);

                // *** BEGIN: Tạo cấu trúc thể hiện cho Browse ***
                string table = GetTableShow(KindStyleReport);

                // The layout is a ';'-separated list of field specs whose name comes before the
                // first ':'. Specs that start with ma_dvcs, ten_bpht, tk or ma_bpht are dropped
                // unless group contains the field name.
                string[] tableDraw = table.Split(';');
                
                string[] groups = group.Split(',');
                for (int i = 0; i < tableDraw.Length; i++)
                {
                    string[] fields = tableDraw[i].Split(':');
                    if (tableDraw[i].StartsWith("ma_dvcs")
                        || tableDraw[i].StartsWith("ten_bpht")|| tableDraw[i].StartsWith("ten_bpht2") 
                        || tableDraw[i].StartsWith("tk")
                        || tableDraw[i].StartsWith("ma_bpht"))
                    {
                        // This is a substring test. For example, a group of "tk_du" keeps a spec
                        // named "tk", while a group of "ma_dvcs" drops "ma_bpht:...".
                        if (!group.Contains(fields[0]))
                        {
                            // Dropped specs are marked here and removed from the list when it is
                            // rejoined below.
                            tableDraw[i] = "aaa";
                        }
                    }
                }
                table = String.Join(";", Array.FindAll(tableDraw, delegate(string s) { return s != "aaa"; }));

                // The grid binds to the view of the original result table, not to the copy in
                // DataSourceReport.
                oBrowse = new FormBrowse(StartupBase.SysObj, tbResource.DefaultView, table);
                //Xem báo cáo
                oBrowse.F5 += oBrowse_F5;
                oBrowse.F7 += oBrowse_F7;
                //Lọc lại dữ liệu
                oBrowse.CTRL_R += oBrowse_CTRL_R;
                //Mở cửa sổ tìm kiếm
                oBrowse.CTRL_L += oBrowse_CTRL_L;

                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() + ": TK " + tk : CommandInfo["bar2"].ToString() + ": Account " + tk);
                oBrowse.frmBrw.LanguageID = "COPHITH1_SSBrowse";
                // Modal. The lines after this run only once the browse closes.
                oBrowse.ShowDialog();

                if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown();

                // Closes the filter dialog whose ShowDialog call is still waiting in Run.
                _frmSearch.Close(); // Đóng truy vấn nếu chạy Shell tuyển tập
            }
            catch (Exception e)
            {
                SmErrorLib.ErrorLog.CatchMessage(e);
            }


        }

        /// <summary>
        /// Shows the hidden filter dialog again with isFirstLoad false. The Closing handler it
        /// attaches cancels the close and hides the window instead, so the same instance stays
        /// alive for Ctrl+R to read.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmSearch.isFirstLoad = false;
            _frmSearch.Visibility = Visibility.Visible;
            _frmSearch.TxtStartDateTime.Focus();
            _frmSearch.Closing += (s, args) =>
            {
                args.Cancel = true;
                _frmSearch.Visibility = Visibility.Hidden;
            };
        }

        /// <summary>
        /// Created by CallGridVouchers. The refresh path sets values through parameter names, so it
        /// relies on that first load.
        /// </summary>
        static SqlCommand cmd;
        /// <summary>
        /// Common entry for every filter request. An empty AdvFilter becomes " 1 = 1 ". isFirstLoad
        /// true builds everything through CallGridVouchers. false refreshes the open oBrowse, cmd
        /// and report data in place.
        /// </summary>
        public static void QueryData(bool isFirstLoad, string tk, object tinhgt, string tkKoGT, int noCo, String ten_tk, string ma_bpht, object StartDate, object EndDate, string AdvFilter, object BeginPeriod, object EndPeriod, string group, bool KindReport)
        {
            try
            {
                if (string.IsNullOrEmpty(AdvFilter))
                    AdvFilter = " 1 = 1 ";
                if (isFirstLoad)
                {
                    CallGridVouchers(tk, tinhgt, tkKoGT, noCo, ten_tk, ma_bpht, StartDate, EndDate, AdvFilter, BeginPeriod, EndPeriod, group, KindReport);
                }
                else
                {
                    StartUp.Tk = tk;
                    StartUp.Tk_KoGT = tkKoGT;
                    // Unlike the first-load path, null is tested here and the value is formatted
                    // without a cast.
                    StartUp.StartDate = (StartDate == null || string.IsNullOrEmpty(StartDate.ToString())) ? "" : string.Format("{0:yyyyMMdd}", StartDate);
                    StartUp.EndDate = (EndDate == null || string.IsNullOrEmpty(EndDate.ToString())) ? "" : string.Format("{0:yyyyMMdd}", EndDate);
                    StartUp.KindStyleReport = (KindReport) ? 1 : 2; // 1: Rút gọn; 2: Chi tiết 
                    StartUp.NoCo = noCo;  // 1: TK Nợ; -1 TK có
                    StartUp.Condition = AdvFilter;
                    StartUp.Group = group;

                    // Only the values change. The procedure name and the order of arguments stay
                    // as first built.
                    cmd.Parameters["@StartDate"].Value = StartUp.StartDate;
                    cmd.Parameters["@EndDate"].Value = StartUp.EndDate;
                    cmd.Parameters["@BeginPeriod"].Value = ((BeginPeriod == null || string.IsNullOrEmpty(BeginPeriod.ToString())) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)BeginPeriod));
                    cmd.Parameters["@EndPeriod"].Value = ((EndPeriod == null || string.IsNullOrEmpty(EndPeriod.ToString())) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndPeriod));
                    cmd.Parameters["@Tk"].Value = Tk;
                    cmd.Parameters["@tinhgt"].Value = tinhgt;
                    cmd.Parameters["@TkKoGT"].Value = tkKoGT;
                    cmd.Parameters["@Condition"].Value = " AND 1=1 AND " + AdvFilter;
                    cmd.Parameters["@NoCo"].Value = noCo;
                    cmd.Parameters["@Ma_bpht"].Value = ma_bpht;
                    cmd.Parameters["@Group"].Value = Group;
                    // This copy becomes the new header table. It keeps the name "tbInfo" and can
                    // be added to a new DataSet, because the old table still belongs to the
                    // previous one.
                    DataTable tbInfoTemp = DataSourceReport.Tables["tbInfo"].Copy();
                    // An empty date is stored as DBNull so the typed DateTime column accepts it.
                    tbInfoTemp.Rows[0]["ngay_ct1"] = (StartDate == null || string.IsNullOrEmpty(StartDate.ToString())) ? (object)DBNull.Value : StartDate;
                    tbInfoTemp.Rows[0]["ngay_ct2"] = (EndDate == null || string.IsNullOrEmpty(EndDate.ToString())) ? (object)DBNull.Value : EndDate;
                    tbInfoTemp.Rows[0]["tk"] = tk;
                    tbInfoTemp.Rows[0]["NOCO"] = noCo;
                    tbInfoTemp.Rows[0]["ma_bpht"] = ma_bpht;
                    DataSet tableResource = StartupBase.SysObj.ExcuteReader(cmd);
                    DataTable tbResource = tableResource.Tables[0];
                    DataTable tbInfoSource = tbResource.Copy();
                    if (NoCo == 1)
                    {
                        tbInfoTemp.Rows[0]["LabelPS"] = (M_LAN.Equals("V") ? "PHÁT SINH NỢ" : "DEBT INCURRED");
                        tbInfoTemp.Rows[0]["LabelPSNT"] = (M_LAN.Equals("V") ? "PHÁT SINH NỢ NT" : "FOREIGN CURRENCY DEBT INCURRED");
                    }
                    else
                    {
                        tbInfoTemp.Rows[0]["LabelPS"] = (M_LAN.Equals("V") ? "PHÁT SINH CÓ" : "ARISING");
                        tbInfoTemp.Rows[0]["LabelPSNT"] = (M_LAN.Equals("V") ? "PHÁT SINH CÓ NT" : "FOREIGN CURRENCY ARISING");
                    }

                    // A fresh DataSet, so the new "tbInfo" and "tbDetail" do not clash with the
                    // tables of the previous query.
                    DataSourceReport = new DataSet();
                    DataSourceReport.Tables.Add(tbInfoTemp);

                    // Đưa dữ liệu vào Report Manager
                    tbInfoSource.TableName = "tbDetail";

                    DataSourceReport.Tables.Add(tbInfoSource);

                    // *** BEGIN: Tạo cấu trúc thể hiện cho Browse ***
                    string table = GetTableShow(KindStyleReport);

                    string[] tableDraw = table.Split(';');
                    string[] groups = group.Split(',');
                    for (int i = 0; i < tableDraw.Length; i++)
                    {
                        string[] fields = tableDraw[i].Split(':');
                        if (tableDraw[i].StartsWith("ma_dvcs")
                            || tableDraw[i].StartsWith("ten_bpht") || tableDraw[i].StartsWith("ten_bpht2") || tableDraw[i].StartsWith("tk")
                            || tableDraw[i].StartsWith("ma_bpht"))
                        {
                            if (!group.Contains(fields[0]))
                            {
                                tableDraw[i] = "aaa";
                            }
                        }
                    }
                    table = String.Join(";", Array.FindAll(tableDraw, delegate(string s) { return s != "aaa"; }));

                    // The field layout is rebuilt from the filtered layout string, because the
                    // grouping or layout kind may differ from the last query.
                    oBrowse.DataGrid.FieldLayouts.Clear();
                    FieldLayout fieldLayout = SysFunc.CreateFieldLayout(StartupBase.SysObj, oBrowse.DataGrid as BasicGridView, table, tbResource);
                    oBrowse.DataGrid.FieldLayouts.Add(fieldLayout);

                    // tong cot
                    //Tạo sumarry cho việc cộng + sum
                    SysFunc.CreateSumFieldList(StartupBase.SysObj, oBrowse.DataGrid as BasicGridView, table);

                    //Load DataSource
                    oBrowse.DataGrid.DataSource = tbResource.DefaultView;

                    //Tiêu đề
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() + ": TK " + tk : CommandInfo["bar2"].ToString() + ": Account " + tk);

                    // Old summaries are cleared before UpdateSumaryFields recreates them. Then the
                    // first record, if there is one, becomes active.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();
                    if (oBrowse.frmBrw.oBrowse.Records.Count > 0)
                        oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.Records[0];
                }
            }
            catch (Exception e)
            {
                SmErrorLib.ErrorLog.CatchMessage(e);
            }

        }

        /// <summary>
        /// Ctrl+R. Builds the filter from the dialog's generated SQL and adds a unit-code test,
        /// with single quotes doubled. For example, the text O'B becomes 'O''B'. Account, Tk_KoGT,
        /// NoCo and Group come from the previous query. KindReport is always true here, so the
        /// refreshed grid uses layout 1.
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            bool KindReport = true;
            int ishtglnn = 0;
            if (!Int32.TryParse(_frmSearch.cbMauBaoCao2.Value.ToString(), out ishtglnn))
                ishtglnn = 1;
            else
                ishtglnn = 0;

            // Must run first, because it fills arrStrFilter, which is read on the next line.
            _frmSearch.GridSearch._GenerateSQLString();
            string advFilter = _frmSearch.GridSearch.arrStrFilter[0];
            if (advFilter == null)
            {
                advFilter = " 1=1 ";
            }
            if (!string.IsNullOrEmpty(_frmSearch.txtMaDVCS.Text.Trim()))
                advFilter += " and ma_dvcs = '" + _frmSearch.txtMaDVCS.Text.Replace("'", "''") + "'";
            QueryData(false, Tk, _frmSearch.cbTinhGT.Value, Tk_KoGT, NoCo, "", _frmSearch.txtMaBPHT.Text,
                _frmSearch.TxtStartDateTime.Value, _frmSearch.TxtEndDateTime.Value, advFilter, _frmSearch.txtCTTuNgayTruoc.Value, _frmSearch.txtCTDenNgayTruoc.Value, Group, KindReport);
        }

        /// <summary>
        /// Turns a code into a ";item:H=caption:N0:I0" fragment. For "Bps" the result is
        /// ";Bps:H=ps:N0:I0". If characters 1–3 are "T_B", the caption is a total label in the
        /// current language. Any other code returns "". A code shorter than four characters that
        /// does not start with B throws from Substring.
        /// </summary>
        private static string ConvertStringBrowse(string item) 
        {
            string header = item.Substring(0, 1);
            string result = ";" + item + ":H=";
            switch (header) 
            {
                case "B":
                    {                        
                        if (StartupBase.M_LAN == "V")
                            result = result + item.Substring(1) + ":N0:I0";
                        else
                            result = result + item.Substring(1) + ":N0:I0";
                        break;
                    }
                default:
                    {
                        header = item.Substring(1, 3);
                        switch (header)
                        {
                            case "T_B":
                                {
                                    if (StartupBase.M_LAN == "V")
                                        result += "Tổng ps:N0:I0";
                                    else
                                        result += "Total amount:N0:I0";
                                    break;
                                }
                            default:
                                return "";
                        }                        
                        break;
                    }
            }
            
            return result;
        }

        /// <summary>
        /// F5. Acts only on a data row. Reads that row's account and runs the second stored
        /// procedure with the stored dates, Tk_KoGT, condition and NoCo. The amount cells are cast
        /// to decimal, so a DBNull cell throws, and the catch logs it.
        /// </summary>
        private static void oBrowse_F5(object sender, System.EventArgs e)
        {
            try
            {
                if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != RecordType.DataRecord) return;

                string tk = oBrowse.ActiveRecord.Cells["tk"].Value.ToString().Trim();
                
                decimal ps_no = new decimal(0);
                decimal ps_co = new decimal(0);
                decimal ps_no_nt = new decimal(0);
                decimal ps_co_nt = new decimal(0);

                ps_no = (decimal)oBrowse.ActiveRecord.Cells["ps_no"].Value;
                ps_co = (decimal)oBrowse.ActiveRecord.Cells["ps_co"].Value;
                if (KindStyleReport == 2)
                {
                    ps_no_nt = (decimal)oBrowse.ActiveRecord.Cells["ps_no_nt"].Value;
                    ps_co_nt = (decimal)oBrowse.ActiveRecord.Cells["ps_co_nt"].Value;
                }

                SqlCommand cmd = new SqlCommand();
                // Needs at least two '|'-separated names in store_proc. Otherwise the index throws
                // and the error is logged.
                cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[1] + " @StartDate,@EndDate,@Tk,@TkKoGT,@Condition,@NoCo";
                cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = StartDate;
                cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = EndDate;
                cmd.Parameters.Add("@Tk", SqlDbType.VarChar).Value = tk;
                cmd.Parameters.Add("@TkKoGT", SqlDbType.VarChar).Value = Tk_KoGT;
                cmd.Parameters.Add("@Condition", SqlDbType.VarChar).Value = " AND 1=1 AND " + Condition;
                cmd.Parameters.Add("@NoCo", SqlDbType.Int).Value = NoCo;

                DataSet tableResource = StartupBase.SysObj.ExcuteReader(cmd);
                DataTable tbResource = tableResource.Tables[0];


                // The detail layout is the third '|' segment of the current browse string.
                _formDetail = new FormBrowse(StartupBase.SysObj, tbResource.DefaultView, GetTable4DetailShow(KindStyleReport, NoCo));

                _formDetail.Esc += oBrowse_Esc;

                _formDetail.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                // Only the Vietnamese title goes through Cat_Dau.
                _formDetail.frmBrw.Title = M_LAN.Equals("V") ? SysFunc.Cat_Dau("Chi tiết ps tk " + tk) : "Account details arise: " + tk;
                _formDetail.frmBrw.LanguageID = "COTKTH2_dvcsDetail";

                _formDetail.ShowDialog();
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Closes the window of whichever FormBrowse raised Esc.
        /// </summary>
        private static void oBrowse_Esc(object sender, System.EventArgs e)
        {
            (sender as FormBrowse).frmBrw.Close();
        }

        /// <summary>
        /// Previews whatever DataSourceReport holds from the last query, using the rep_file
        /// template and the current layout kind.
        /// </summary>
        private static void oBrowse_F7(object sender, System.EventArgs e)
        {
            ReportManager report = new ReportManager(StartupBase.SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            report.Preview(DataSourceReport);
        }

        /// <summary>
        /// Takes the language from option M_LAN, uppercased. "V" reads Vbrowse1 or Vbrowse2, and
        /// any other value reads Ebrowse1 or Ebrowse2. A KindReport other than 1 or 2 returns "".
        /// </summary>
        public static string GetTableShow(int KindReport)
        {
            string rs = String.Empty;

            string rd = StartupBase.SysObj.GetOption("M_LAN").ToString().ToUpper();
            switch (rd)
            {
                case "V":
                    switch (KindReport)
                    {
                        case 1:
                            rs = CommandInfo["Vbrowse1"].ToString();
                            break;
                        case 2:
                            rs = CommandInfo["Vbrowse2"].ToString();
                            break;
                    }
                    break;
                default:
                    switch (KindReport)
                    {
                        case 1:
                            rs = CommandInfo["Ebrowse1"].ToString();
                            break;
                        case 2:
                            rs = CommandInfo["Ebrowse2"].ToString();
                            break;
                    }
                    break;
            }
            return rs;
        }
        /// <summary>
        /// Same choice as GetTableShow, but it reads the language from StartupBase.M_LAN and
        /// returns segment 2 of the '|'-split string. A string with fewer than three segments
        /// throws IndexOutOfRangeException.
        /// </summary>
        public static string GetTable4DetailShow(int KindReport, int NoCo)
        {
            string rs = String.Empty;

            string rd = StartupBase.M_LAN.ToUpper();
            string[] table;
            switch (rd)
            {
                case "V":
                    switch (KindReport)
                    {
                        case 1:
                            table = CommandInfo["Vbrowse1"].ToString().Split('|');
                            rs = table[2];
                            break;
                        case 2:
                            table = CommandInfo["Vbrowse2"].ToString().Split('|');
                            rs = table[2];
                            break;
                    }
                    break;
                default:
                    switch (KindReport)
                    {
                        case 1:
                            table = CommandInfo["Ebrowse1"].ToString().Split('|');
                            rs = table[2];
                            break;
                        case 2:
                            table = CommandInfo["Ebrowse2"].ToString().Split('|');
                            rs = table[2];
                            break;
                    }
                    break;
            }
            return rs;
        }

        /// <summary>
        /// Hides the columns of the side not being reported: the credit columns when NoCo is 1, the
        /// debit columns otherwise, plus their _nt columns in layout 2. Setting CellMaxWidth to 0
        /// also collapses the space. Each named field must exist in layout 0.
        /// </summary>
        public static void IsVisibilityFields()
        {
            if (KindStyleReport == 1)   //Rut gọn
            {
                if (NoCo == 1) // Từ TK nợ
                {
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].Fields["ps_co"].Visibility = Visibility.Hidden;
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].Fields["ps_co"].Settings.CellMaxWidth = 0;
                }
                else // Từ TK có
                {
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].Fields["ps_no"].Visibility = Visibility.Hidden;
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].Fields["ps_no"].Settings.CellMaxWidth = 0;
                }
            }
            else // Chi tiết
            {
                if (NoCo == 1) // Từ TK nợ
                {
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].Fields["ps_co"].Visibility = Visibility.Hidden;
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].Fields["ps_co_nt"].Visibility = Visibility.Hidden;
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].Fields["ps_co"].Settings.CellMaxWidth = 0;
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].Fields["ps_co_nt"].Settings.CellMaxWidth = 0;
                }
                else // Từ TK có
                {
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].Fields["ps_no"].Visibility = Visibility.Hidden;
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].Fields["ps_no_nt"].Visibility = Visibility.Hidden;
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].Fields["ps_no"].Settings.CellMaxWidth = 0;
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].Fields["ps_no_nt"].Settings.CellMaxWidth = 0;
                }
            }
        }

    }

    /// <summary>
    /// Orders codes so that those starting with A, B, C or D come before all others. Two such codes
    /// are compared with the prefix letter moved to the end. For example, "B10" and "A20" become
    /// "10B" and "20A", so "B10" sorts first. An empty string throws from Substring.
    /// </summary>
    class StringBrowseCompare : IComparer
    {
        static string[] Prefix = new string[] { "A", "B", "C", "D" };
        public int Compare(object x, object y)
        {
            string l = x.ToString().Trim();
            string r = y.ToString().Trim();
            int result;
           

            if (Prefix.Contains(l.Substring(0, 1)) && Prefix.Contains(r.Substring(0, 1)))
            {
                l = l.Substring(1) + l.Substring(0, 1);
                r = r.Substring(1) + r.Substring(0, 1);
                result = l.CompareTo(r);
                return result;
            }
            else if (Prefix.Contains(l.Substring(0, 1)))
                return -1;
            else if (Prefix.Contains(r.Substring(0, 1)))
                return 1;
            else return l.CompareTo(r);
        }
    }
}
