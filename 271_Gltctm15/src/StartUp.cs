/*
 * Runs a report module: it reads number formats and options from the shared system object, shows a
 * filter dialog bound to a one-row filter table, builds a stored-procedure command from the chosen
 * dates, unit prefix, offset flag and template, and fills the result window from the returned data
 * set on a later dispatcher pass. Static fields carry state from Show to the key handlers:
 * cmdQuery is rerun on refresh, dsGltctm15 and dtGltctm15 feed refresh, drill-down and printing,
 * and _ngay_ct1, _ngay_ct2 and _ma_dvcs feed the detail query. Static helpers format amounts with
 * parentheses for negatives and turn leading spaces into &nbsp; for HTML display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using LorlaNor;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using JalroTra;
using Infragistics.Windows.DataPresenter;

namespace Gltctm15
{
    /// <summary>
    /// Module entry point; Run sets the namespace and hands the menu id to Show, which does all
    /// setup and blocks until the result window closes.
    /// </summary>
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Used to post the custom RF_ messages below to the wait window whose handle SysObj
        /// exposes as HandleWaiting.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int SendMessage(IntPtr hwnd, [MarshalAs(UnmanagedType.U4)] int Msg, IntPtr wParam, IntPtr lParam);

        private const int RF_PROCESSMESSAGE = 0xA123;
        /// <summary>
        /// Sent just before the stored procedure runs.
        /// </summary>
        private const int RF_PROCESSWAITINGSHOW = 0xA126;
        /// <summary>
        /// Sent after the result data set has been bound to the view.
        /// </summary>
        private const int RF_PROCESSWAITING = 0xA125;
        
        #region Public Fileds

        /// <summary>
        /// Result set of the stored procedure; replaced wholesale on refresh and passed by ref to
        /// the print copy helper.
        /// </summary>
        static System.Data.DataSet dsGltctm15;
        public static System.Data.DataRow drCommandInfo;
        public static System.Data.DataTable dtInfo;
        /// <summary>
        /// Built once for the type; Show adds its columns and its single row, so Show must run only
        /// once per process.
        /// </summary>
        static System.Data.DataTable dtFilter = new System.Data.DataTable("Filter");
        static System.Data.DataTable dtGltctm15;
        static SqlCommand cmdQuery;
        
        /// <summary>
        /// Browse field definitions split on '|'; element 1 is used as the column layout of the
        /// drill-down grid.
        /// </summary>
        static String[] sFieldArrays;
        public static DateTime _ngay_ct1;
        public static DateTime _ngay_ct2;
        public static DateTime _ngay_ct3;
        public static DateTime _ngay_ct4;

        /// <summary>
        /// Defaults to "VND" until Show reads option M_MA_NT0; ReportTypeCaption embeds it.
        /// </summary>
        public static string M_ma_nt0 = "VND",
            sIp_gia, sIp_gia_nt, sIp_tien, sIp_tien_nt, sIp_sl, sNum_separator;
        static string sMau_report = "", _ma_dvcs = "";

        /// <summary>
        /// Returns the option text unchanged, while the two amount formats get ";#" appended in the
        /// static constructor.
        /// </summary>
        public static string M_Ip_SL
        {
            get
            {
                return sIp_sl;
            }
        }

        /// <summary>
        /// The appended ";#" adds a negative-value section to the custom format; NumToString only
        /// ever formats the absolute value and adds its own parentheses.
        /// </summary>
        public static string M_Ip_Tien
        {
            get
            {
                return sIp_tien;
            }
        }

        public static string M_Ip_Tien_nt
        {
            get
            {
                return sIp_tien_nt;
            }
        }
        public static string TemplateFields = "";
        /// <summary>
        /// Set in Show from the system variable M_NGAY_KY1.
        /// </summary>
        public static DateTime M_ngay_ct0;
        public static bool _Bu_tru = false;
        public static LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        public static Gltctm15Loc loc;
        public static Gltctm15X view; 
        public static XamDataGrid[] dgw;
        /// <summary>
        /// Set from the filter dialog's M_MAU_BC_NT after the user confirms.
        /// </summary>
        public static int mau_bc = 0;
        public static string Kieu_In = "2";
        public static string host_name = Environment.MachineName;
        #endregion

        /// <summary>
        /// Option value "1" opens the result window maximized.
        /// </summary>
        public static string M_BRW_MAXIMIZE = "0";
        #region Ham Khoi Tao
        /// <summary>
        /// Connects the remoting client into StartupBase.SysObj before any option is read; every
        /// exception is swallowed, so a failure part-way leaves the later format fields null.
        /// enusCulture is declared further down, but field initializers run before this body, so it
        /// is non-null here and, being newly constructed, still writable.
        /// </summary>
        static StartUp()
        {
            try
            {
                SysLib.RemotingClient.InitClientRemoteObject(ref  StartupBase.SysObj);
                sIp_sl = (string)StartupBase.SysObj.GetOption("M_IP_SL");
                sIp_tien = (string)StartupBase.SysObj.GetOption("M_IP_TIEN") + ";#";
                sIp_tien_nt = (string)StartupBase.SysObj.GetOption("M_IP_TIEN_NT") + ";#";
                enusCulture.NumberFormat.NumberDecimalSeparator = ".";
                enusCulture.NumberFormat.NumberGroupSeparator = ",";
                enusCulture.DateTimeFormat.DateSeparator = "-";
            }
            catch (Exception)
            {
            }
        }

        public override void Run()
        {
            StartupBase.Namespace = "Gltctm15";
            Show(StartupBase.Menu_Id);
        }

        /// <summary>
        /// Reads options, builds the report header and filter tables, shows the filter dialog,
        /// prepares cmdQuery, then opens the result window and loads data into it after it appears.
        /// </summary>
        private void Show(string id)
        {
            drCommandInfo = SysFunc.GetCommandInfo(StartupBase.SysObj, id);           
            sNum_separator = (string)StartupBase.SysObj.GetOption("M_NUM_SEPARATOR");
            sIp_gia = (string)StartupBase.SysObj.GetOption("M_IP_GIA");
            sIp_gia_nt = (string)StartupBase.SysObj.GetOption("M_IP_GIA_NT");
            M_BRW_MAXIMIZE = StartupBase.SysObj.GetOption("M_BRW_MAXIMIZE").ToString().Trim();
            
            M_ngay_ct0 = (DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_KY1");
            M_ma_nt0 = (string)StartupBase.SysObj.GetOption("M_MA_NT0");
            string m_TenGD = StartupBase.SysObj.GetOption("M_TEN_GD").ToString();
            string m_TenKTT = StartupBase.SysObj.GetOption("M_TEN_KTT").ToString();
            // With no command row nothing is shown and, unlike a cancel, the application is not
            // shut down.
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0) return;

            // Header table passed to the printed report as its first table; only one row is ever
            // added, at the end of setup.
            dtInfo = new System.Data.DataTable("tblInfo");
            dtInfo.Columns.Add(new System.Data.DataColumn("ngay_ct1", typeof(DateTime)));
            dtInfo.Columns.Add(new System.Data.DataColumn("ngay_ct2", typeof(DateTime)));
            dtInfo.Columns.AddRange(new DataColumn[] { new System.Data.DataColumn("ngay_ct3", typeof(DateTime)), new System.Data.DataColumn("ngay_ct4", typeof(DateTime)) });
            dtInfo.Columns.Add("ten_gd");
            dtInfo.Columns.Add("ten_ktt");
            dtInfo.Columns.Add("so_trang", typeof(int));
            dtInfo.Columns.Add("ngay_gio_in");
            dtInfo.Columns.Add("kieu_in", typeof(int));
            dtInfo.Columns.Add("noi_dung03");
            dtInfo.Columns.Add("noi_dung04");
            dtInfo.Columns.Add("noi_dung05");
            dtInfo.Columns.Add("noi_dung07");
            dtInfo.Columns.Add("noi_dung08");
            dtInfo.Columns.Add("noi_dung12");
            dtInfo.Columns.Add("noi_dung17");

            dtFilter.Columns.AddRange(new DataColumn[] { new System.Data.DataColumn("ngay_ct1", typeof(DateTime)), new System.Data.DataColumn("ngay_ct2", typeof(DateTime)) });
            dtFilter.Columns.AddRange(new DataColumn[] { new System.Data.DataColumn("ngay_ct3", typeof(DateTime)), new System.Data.DataColumn("ngay_ct4", typeof(DateTime)) });
            dtFilter.Columns.AddRange(new DataColumn[] { new System.Data.DataColumn("bu_tru", typeof(bool)) });
            dtFilter.Columns.AddRange(new DataColumn[] { new System.Data.DataColumn("mau_bc", typeof(int)) });
            dtFilter.Columns.AddRange(new DataColumn[] { new System.Data.DataColumn("chon_mau", typeof(String)) });
            // Initial filter row: ngay_ct3 and ngay_ct4 start empty, bu_tru comes from _Bu_tru
            // (false), mau_bc is 1 and chon_mau is "Gltctm15". On a first run _ngay_ct1 and
            // _ngay_ct2 still hold DateTime.MinValue.
            dtFilter.Rows.Add(new Object[] { _ngay_ct1,_ngay_ct2, null, null, _Bu_tru, 1, "Gltctm15" });

            // Language "V" picks the Vbrowse1 definition, anything else Ebrowse1.
            if (StartupBase.M_LAN == "V")
                sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
            else
                sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());

            loc = new Gltctm15Loc();
            loc.DisplayLanguage = StartupBase.M_LAN;
            loc.DataContext = dtFilter;
            loc.BindingSysObj = StartupBase.SysObj;
            
            loc.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title"].ToString());
            LorlaNor.SysFunc.LoadIcon(loc);//LOC
            // The icon is loaded with the primary title, then non-"V" languages switch to Title2.
            if (StartupBase.M_LAN != "V") loc.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString());

            if (!loc.ShowDialog()) //Click Cancel
            {
                // When hosted in ZalnoVel the host process stays up and only this module returns.
                // Otherwise cancelling the filter ends the application.
                if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    System.Windows.Application.Current.Shutdown(0);
                return;
            }

            // The dialog's date properties are converted through text, so they must render in a
            // form DateTime.Parse accepts under the current culture.
            _ngay_ct1 = DateTime.Parse((loc.M_NGAY_CT1).ToString());
            _ngay_ct2 = DateTime.Parse((loc.M_NGAY_CT2).ToString());
            // A blank comparison start defaults to the same day twelve months before ngay_ct1,
            // with AddMonths clamping to the month's last day when that day does not exist.
            object rowindex = dtFilter.Rows[0]["ngay_ct3"];
            if (rowindex == null || rowindex is DBNull)
                _ngay_ct3 = _ngay_ct1.AddMonths(-12);
            else
                _ngay_ct3 = (DateTime)dtFilter.Rows[0]["ngay_ct3"];

            rowindex = dtFilter.Rows[0]["ngay_ct4"];
            if (rowindex == null || rowindex is DBNull)
                _ngay_ct4 = _ngay_ct2.AddMonths(-12);
            else
                _ngay_ct4 = (DateTime)dtFilter.Rows[0]["ngay_ct4"];

            sMau_report = loc.cboChon_mau.Value.ToString().Trim();
            _ma_dvcs = loc.txtMaDVCS.Text.Trim();

            cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString());
            cmdQuery.CommandType = System.Data.CommandType.StoredProcedure;
            cmdQuery.Parameters.Add("@Ngay_ct1", System.Data.SqlDbType.SmallDateTime).Value = _ngay_ct1;
            cmdQuery.Parameters.Add("@Ngay_ct2", System.Data.SqlDbType.SmallDateTime).Value = _ngay_ct2;
            // The procedure gets the raw filter cells, not _ngay_ct3/_ngay_ct4, so a blank cell is
            // sent as SQL NULL while the header row gets the computed fallback.
            cmdQuery.Parameters.Add("@Ngay_ct3", System.Data.SqlDbType.SmallDateTime).Value = dtFilter.Rows[0]["ngay_ct3"];
            cmdQuery.Parameters.Add("@Ngay_ct4", System.Data.SqlDbType.SmallDateTime).Value = dtFilter.Rows[0]["ngay_ct4"];
            // Prefix match on the unit code: an empty text box sends "%", which matches every
            // unit.
            cmdQuery.Parameters.Add("@Ma_dvcs", System.Data.SqlDbType.VarChar).Value = _ma_dvcs + "%";
            cmdQuery.Parameters.Add("@Bu_tru", System.Data.SqlDbType.Bit).Value = dtFilter.Rows[0]["bu_tru"];
            cmdQuery.Parameters.Add("@Mau", System.Data.SqlDbType.VarChar).Value = sMau_report;
            mau_bc = (int)loc.M_MAU_BC_NT;
            // Values fill columns in order, so the seven values land in ngay_ct1 to ngay_ct4,
            // ten_gd, ten_ktt and so_trang = 2; kieu_in and the noi_dung columns stay null.
            dtInfo.Rows.Add(new Object[] { _ngay_ct1, _ngay_ct2, _ngay_ct3, _ngay_ct4, m_TenGD, m_TenKTT, 2 });
            view = new Gltctm15X();
            LorlaNor.SysFunc.LoadIcon(view);//View
            view.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title"].ToString());
            if (M_BRW_MAXIMIZE == "1")
                view.WindowState = WindowState.Maximized;
            if (StartupBase.M_LAN != "V")
                view.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString());

            // Queued at Background priority so it runs only after view.ShowDialog has started its
            // message loop and the window has rendered; the wait window is signalled before and
            // after the query with the same lParam.
            view.Dispatcher.BeginInvoke(new Action(() =>
            {
                SendMessage(StartupBase.SysObj.HandleWaiting, RF_PROCESSWAITINGSHOW, IntPtr.Zero, new IntPtr(25 + 24));
                dsGltctm15 = StartupBase.SysObj.ExcuteReader(cmdQuery);

                // With no data the application shuts down unless hosted in ZalnoVel; in the hosted
                // case RF_PROCESSWAITING is not sent and the view stays open without data.
                if (dsGltctm15 == null || dsGltctm15.Tables.Count == 0)
                {
                    if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    {
                        System.Windows.Application.Current.Shutdown(0);
                    }
                }

                else
                {
                    String name = "";
                    foreach (System.Data.DataTable dataTable in dsGltctm15.Tables)
                    {
                        // A table whose first row has a non-blank "page" value is renamed to it,
                        // so those values must differ across tables, as a DataSet rejects
                        // duplicate table names.
                        if (dataTable.Rows.Count > 0 && dataTable.Columns.Contains("page") && (name = dataTable.Rows[0]["page"].ToString().Trim()) != "") dataTable.TableName = name;
                    }
                    view.DataSource = dsGltctm15;
                    SendMessage(StartupBase.SysObj.HandleWaiting, RF_PROCESSWAITING, IntPtr.Zero, new IntPtr(25 + 24));
                    view.Activate();
                }

            }), DispatcherPriority.Background);
            
            // Blocks until the result window closes; the queued load above runs inside this modal
            // loop.
            view.ShowDialog();
            
            return;
        }

        #endregion
        #region Events

        /// <summary>
        /// Attaches a handler that, on every RecordsInViewChanged, sets each top-level data
        /// record's font to bold when its "bold" column equals "1" and to normal otherwise; records
        /// without a presenter are skipped, and the bound rows must carry a "bold" column.
        /// </summary>
        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            BasicGridView grid = (sender as BasicGridView);
            grid.RecordsInViewChanged += new EventHandler<Infragistics.Windows.DataPresenter.Events.RecordsInViewChangedEventArgs>(((object s, Infragistics.Windows.DataPresenter.Events.RecordsInViewChangedEventArgs args) =>
            {
                for (int i = 0; i < grid.Records.Count; i++)
                {
                    DataRecord r = grid.Records[i] as DataRecord;
                    if (r != null)
                    {
                        var rp = RecordPresenter.FromRecord(r);
                        if (rp != null && r.RecordType == RecordType.DataRecord)
                            if ((r.DataItem as System.Data.DataRowView)["bold"].ToString().Equals("1"))
                            {
                                rp.FontWeight = System.Windows.FontWeights.Bold;
                            }
                            else
                            {
                                rp.FontWeight = System.Windows.FontWeights.Normal;
                            }

                    }
                }
            }));
            // Detaches itself so the handler is attached only once per grid; a new delegate with
            // the same target and method removes the existing one.
            grid.Loaded -= new RoutedEventHandler(DataGrid_Loaded);
        }
        
        /// <summary>
        /// Reruns cmdQuery and rebinds the browse grid, restoring the active record by position.
        /// </summary>
        private void oBrowse_CTRL_R(Object sender, EventArgs e)
        {
            System.Data.DataSet dsNew = StartupBase.SysObj.ExcuteReader(cmdQuery);
            // If the old or new set is null the grid is left unchanged.
            if (dsGltctm15 == null || dsNew == null)
            {
                return;
            }
            System.Data.DataTable dt1;
            String oldRowfilter = dtGltctm15.DefaultView.RowFilter;
            DataRecord oldRecord = oBrowse.ActiveRecord;
            int oldIndex = 0;
            if (oldRecord != null) oldIndex = oldRecord.Index;

            // Moves every old table beyond the new set's count into the new set; RemoveAt comes
            // first because a table can belong to only one DataSet, and index i stays fixed as the
            // old collection shrinks. Example: new set 2 tables, old 4, so old tables 2 and 3 move
            // and the new set ends with 4.
            for (int i = dsNew.Tables.Count; i < dsGltctm15.Tables.Count; )
            {
                dt1 = dsGltctm15.Tables[i];
                dsGltctm15.Tables.RemoveAt(i);
                dsNew.Tables.Add(dt1);
            }
            dsGltctm15 = dsNew;
            dtGltctm15 = dsGltctm15.Tables[0];
            oBrowse.DataGrid.DataSource = dtGltctm15.DefaultView;
            
            // Summaries are cleared before UpdateSumaryFields rebuilds them against the new view.
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();
            // The old position is reused only if the refreshed grid still has that many records;
            // otherwise the grid's active record is left as is.
            if (oldIndex < oBrowse.DataGrid.Records.Count && oBrowse.DataGrid.Records.Count > 0)
                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[oldIndex];
        }

        /// <summary>
        /// Drill-down for the active row: builds an ad hoc query over ct00 for the row's debit
        /// (tk_no) or credit (tk_co) account lists and shows the postings in a detail browse. Rows
        /// with a non-blank cach_tinh, or with both lists blank, are ignored.
        /// </summary>
        private void _browser_F5(Object sender, EventArgs e)
        {
            if (oBrowse.ActiveRecord == null) return;
            CellCollection cel = oBrowse.ActiveRecord.Cells;
            if (cel["cach_tinh"].Value.ToString().Trim().Length > 0) return;

            string tk_no = cel["tk_no"].Value.ToString().Trim().Replace(" ", "");
            string tk_co = cel["tk_co"].Value.ToString().Trim().Replace(" ", "");

            if (tk_co == "" && tk_no == "") return;
            SqlCommand cmd = new SqlCommand();
            string tk_filter = "";
            // Debit side when tk_no is a real list: nonzero debit postings on those accounts, with
            // tk_du limited to tk_co, or, when tk_co is "#", excluding the credit accounts found
            // by OtherAccounts. Example: tk_no "111,112", tk_co "511" adds (ct00.tk LIKE @tk0 OR
            // ct00.tk LIKE @tk1) with "111%","112%", then (ct00.tk_du LIKE @tk2) with "511%".
            if (tk_no.Length > 0 && tk_no != "#")
            {
                tk_filter = " AND (ABS(ct00.ps_no) + ABS(ct00.ps_no_nt)) != 0";
                tk_filter += " AND " + LikeAny(cmd, "ct00.tk", tk_no);
                if (tk_co.Length > 0 && tk_co != "#")
                    tk_filter += " AND " + LikeAny(cmd, "ct00.tk_du", tk_co);
                else
                {
                    if (tk_co.Length > 0)
                    {
                        string tmp = OtherAccounts(tk_no, "CO");
                        if (tmp.Length > 0)
                            tk_filter += " AND NOT " + LikeAny(cmd, "ct00.tk_du", tmp);
                    }
                }
            }
            else
            {
                // Credit side otherwise; when tk_no is "#" the debit accounts found by
                // OtherAccounts are excluded from tk_du.
                tk_filter = " AND (ABS(ct00.ps_co) + ABS(ct00.ps_co_nt)) != 0";
                tk_filter += " AND " + LikeAny(cmd, "ct00.tk", tk_co);
                if (tk_no == "#")
                {
                    string tmp = OtherAccounts(tk_co, "NO");
                    if (tmp.Length > 0)
                        tk_filter += " AND NOT " + LikeAny(cmd, "ct00.tk_du", tmp);
                }
            }
            // The period bounds are embedded as yyyyMMdd literals; account and unit values go in
            // as parameters.
            cmd.CommandText = "SELECT ct00.* , dmct.ma_ct_in AS ma_ct0, dmkh.ten_kh, dmkh.ten_kh2 " +
                " FROM ct00 INNER JOIN dmct ON ct00.ma_ct = dmct.ma_ct " +
                " LEFT JOIN dmkh ON ct00.ma_kh = dmkh.ma_kh " +
                " WHERE ngay_ct BETWEEN '" + _ngay_ct1.ToString("yyyyMMdd") + "' AND '" + _ngay_ct2.ToString("yyyyMMdd") + "'" + tk_filter + " AND ma_dvcs LIKE @ma_dvcs ORDER BY ngay_ct, so_ct";
            cmd.Parameters.Add("@ma_dvcs", System.Data.SqlDbType.VarChar).Value = _ma_dvcs + "%";
            System.Diagnostics.Debug.WriteLine(cmd.CommandText);

            System.Data.DataSet ds;

            ds = StartupBase.SysObj.ExcuteReader(cmd);
            // The detail grid uses the second browse definition from the command row.
            string vbrowse = sFieldArrays[1];

            LorlaNor.SM.FormBrowse.FormBrowse frmDetail = new LorlaNor.SM.FormBrowse.FormBrowse(StartupBase.SysObj, ds.Tables[0].DefaultView, vbrowse);

            LorlaNor.SysFunc.LoadIcon(frmDetail.frmBrw);
            if (StartupBase.M_LAN == "V")
                frmDetail.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau("Chi tiết các Tk: " + tk_no + "," + tk_co);
            else
                frmDetail.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau("Detail of account: " + tk_no + "," + tk_co);

            DataTable dt = dsGltctm15.Tables[1];
            // Adds a label-only summary under dien_giai; its text depends on the language.
            frmDetail.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new Infragistics.Windows.DataPresenter.SummaryDefinition
            {
                Calculator = new ValueSummaryCalculator() { Value = StartupBase.M_LAN == "V" ? "Tổng phát sinh trong kỳ:" : "Total in period:" },
                Key = "tcPstk",
                StringFormat = "{0}",
                SourceFieldName = "dien_giai",
            });
            frmDetail.frmBrw.LanguageID = "Gltctm15Detail";
            frmDetail.ShowDialog();

        }

        private static string LikeAny(SqlCommand cmd, string column, string values)
        {
            List<string> parts = new List<string>();
            foreach (string value in values.Split(','))
            {
                string name = "@tk" + cmd.Parameters.Count;
                cmd.Parameters.Add(name, System.Data.SqlDbType.VarChar).Value = value + "%";
                parts.Add(column + " LIKE " + name);
            }
            return "(" + string.Join(" OR ", parts) + ")";
        }

        /// <summary>
        /// Hàm liệt kê các tk còn lại trên nguyên mẫu chứng từ gốc
        /// </summary>
        private string OtherAccounts(string tk, string type)
        {
            // For "CO", scans rows with a real tk_co and, for each, counts prefix matches of every
            // requested account against the row's tk_no entries; when the total equals the number
            // of requested accounts the row's tk_co is collected. "NO" swaps the two columns.
            // Example: tk "111,112", row tk_no "1111,1121", tk_co "331" gives 2 matches of 2, so
            // "331" is added.
            System.Data.DataRow[] drs;
            if (type == "CO")
                drs = dtGltctm15.Select("tk_co <> '#' AND TRIM(tk_co) <> ''");

            else
                drs = dtGltctm15.Select("tk_no <> '#' AND TRIM(tk_no) <> ''");

            Object objNo, objCo;
            string strNo, strCo, ds = "";
            int count = 0;
            foreach (System.Data.DataRow dr in drs)
            {
                objNo = dr["tk_no"];
                objCo = dr["tk_co"];
                if (objNo == null || objNo is DBNull) objNo = "";
                if (objCo == null || objCo is DBNull) objCo = "";

                count = 0;
                if (type == "CO")
                {
                    strNo = objNo.ToString();
                    strCo = objCo.ToString();
                }
                else
                {
                    strNo = objCo.ToString();
                    strCo = objNo.ToString();
                }

                string[] arsTk = tk.Split(",".ToCharArray());
                foreach (string arTk in arsTk)
                {
                    String[] ds1 = strNo.Split(",".ToCharArray());
                    foreach (String ds2 in ds1)
                    {
                        if (ds2.StartsWith(arTk)) count++;
                    }
                }
                if (count == arsTk.Length)
                {
                    ds += "," + strCo.Trim();
                }

            }

            // Each hit is prefixed with a comma, so the first character is dropped; no hit yields
            // "".
            if (ds.Length == 0) return "";
            else return ds.Substring(1);
        }

        /// <summary>
        /// Prints the browse data: header table first, then the printable rows as a table named
        /// "Table".
        /// </summary>
        private void _browser_F7(Object sender, EventArgs e)
        {   
            SmReport.ReportManager rpt = new SmReport.ReportManager(StartupBase.SysObj, drCommandInfo["rep_file"].ToString());
            System.Data.DataSet ds_New = new System.Data.DataSet();

            // A copy is added because a table can belong to only one DataSet, and dtInfo stays
            // free for later prints.
            ds_New.Tables.Add(dtInfo.Copy());
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsGltctm15, "Table");

            // Only rows flagged in_ck = 1 are printed; with none, an empty table of the same columns.
            // The copy is named "Table" because the report template reads it under that name.
            DataRow[] printRows = dsGltctm15.Tables[0].Select("in_ck = 1");
            // CopyToDataTable throws on an empty sequence, hence the Clone branch.
            ds_New.Tables.Add(printRows.Length > 0 ? printRows.CopyToDataTable() : dsGltctm15.Tables[0].Clone());
            ds_New.Tables[1].TableName = "Table";
            
            rpt.Preview(ds_New);
        }
        /// <summary>
        /// This and the captions below return Vietnamese text when M_LAN is "V" and English
        /// otherwise.
        /// </summary>
        public static string FcCaption
        {
            get
            {
                return StartUp.M_LAN == "V" ? "Ngoại tệ" : "Fc";
            }
        }
        public static string ReportTypeCaption
        {
            get
            {
                // Example: with M_ma_nt0 "VND" and English, gives "Report form VND/Fc".
                return StartUp.M_LAN == "V" ? "Mẫu " + M_ma_nt0 + "/Ngoại tệ" : "Report form " + M_ma_nt0 + "/Fc";
            }
        }
        public static string Bu_tru0
        {
            get
            {
                return StartUp.M_LAN == "V" ? "Không" : "No";
            }
        }
        public static string Bu_tru1
        {
            get
            {
                return StartUp.M_LAN == "V" ? "Có" : "Yes";
            }
        }
        /// <summary>
        /// Null, DBNull and text that does not parse as decimal under the current culture all
        /// format as zero; negatives are formatted as their absolute value in parentheses, e.g.
        /// -1500 with a "#,##0" format gives "(1,500)".
        /// </summary>
        public static string NumToString(object value)
        {
            if (value is DBNull || value == null) value = 0;
            decimal n = 0;
            if (!decimal.TryParse(value.ToString(), out n)) n = 0;
            if (n < 0)
                return string.Format("({0})", (-n).ToString(M_Ip_Tien));
            else
                return string.Format("{0}", n.ToString(M_Ip_Tien));
        }
        /// <summary>
        /// Same rules as NumToString, using the foreign-currency format.
        /// </summary>
        public static string NumToStringFC(object value)
        {
            if (value is DBNull || value == null) value = 0;
            decimal n = 0;
            if (!decimal.TryParse(value.ToString(), out n)) n = 0;
            if (n < 0)
                return string.Format("({0})", (-n).ToString(M_Ip_Tien_nt));
            else
                return string.Format("{0}", n.ToString(M_Ip_Tien_nt));
        }
        /// <summary>
        /// For each table, adds a *_html twin for any of chi_tieu, chi_tieu2, noi_dung and
        /// noi_dung2 and fills it through AddHtmlChar; an existing twin is refilled, so repeat
        /// calls just overwrite. A null set does nothing.
        /// </summary>
        public static void AddHtmlField(System.Data.DataSet ds)
        {
            if (ds == null) return;            
            foreach (System.Data.DataTable dt in ds.Tables)
            {
                if (dt.Columns.Contains("chi_tieu"))
                {
                    if (!dt.Columns.Contains("chi_tieu_html"))
                        dt.Columns.Add("chi_tieu_html");
                    foreach (System.Data.DataRow r in dt.Rows)
                    {
                        r["chi_tieu_html"] = AddHtmlChar(r["chi_tieu"].ToString());
                    }
                }
                if (dt.Columns.Contains("chi_tieu2"))
                {
                    if (!dt.Columns.Contains("chi_tieu2_html"))
                        dt.Columns.Add("chi_tieu2_html");
                    foreach (System.Data.DataRow r in dt.Rows)
                    {
                        r["chi_tieu2_html"] = AddHtmlChar(r["chi_tieu2"].ToString());
                    }
                }
                if (dt.Columns.Contains("noi_dung"))
                {
                    if (!dt.Columns.Contains("noi_dung_html"))
                        dt.Columns.Add("noi_dung_html");
                    foreach (System.Data.DataRow r in dt.Rows)
                    {
                        r["noi_dung_html"] = AddHtmlChar(r["noi_dung"].ToString());
                    }
                }
                if (dt.Columns.Contains("noi_dung2"))
                {
                    if (!dt.Columns.Contains("noi_dung2_html"))
                        dt.Columns.Add("noi_dung2_html");
                    foreach (System.Data.DataRow r in dt.Rows)
                    {
                        r["noi_dung2_html"] = AddHtmlChar(r["noi_dung2"].ToString());
                    }
                }
            }
        }
        /// <summary>
        /// Replaces leading spaces (32) and non-breaking spaces (160) with "&amp;nbsp;" until the
        /// first other character, which flips the captured isEmpty flag; later spaces are kept. The
        /// lazy query is enumerated once, so the flag starts true. Example: "  A B" becomes
        /// "&amp;nbsp;&amp;nbsp;A B". Null or empty is returned unchanged.
        /// </summary>
        public static string AddHtmlChar(string chi_tieu)
        {
            if (string.IsNullOrEmpty(chi_tieu)) return chi_tieu;
            bool isEmpty = true;
            System.Collections.Generic.IEnumerable<string> q1 = chi_tieu.ToCharArray().Select((x) => ((x == 32 || x == 160) && isEmpty) ? "&nbsp;" : ((new Func<string>(() => { isEmpty = false; return x.ToString(); })).Invoke()));
            string str = "";
            foreach (string l in q1) str += l;
            return str;
        }
        #endregion

        /// <summary>
        /// Its separators are set in the static constructor to '.' for decimals, ',' for groups and
        /// '-' for dates.
        /// </summary>
        public static CultureInfo enusCulture = new CultureInfo("en-US");

        #region Action

        static Action w;

        #endregion
    }
}
