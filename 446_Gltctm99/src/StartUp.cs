/*
 * Runs a report program. Run calls Show, which loads the indicator rows from TT99Gltctm, lays out
 * the dtInfo and dtFilter tables and shows the filter dialog bound to dtFilter. If the user
 * accepts, LoadReport copies the filter values into static fields, runs the configured stored
 * procedure into dsGltctm15 and shows the viewer modally. Refresh later reruns that query and one
 * page's procedure on a pool thread and posts every dataset change back to the viewer's
 * dispatcher, so LoadReport must have run first. Browse handlers and formatting helpers read the
 * same static state, and the process exits once the viewer closes.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Drawing;
using System.Drawing.Printing;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;


using JalroTra;
using JalroTra.ControlLib;
using LorlaNor;
using SmErrorLib;
using SmReport;
using Infragistics.Windows.DataPresenter;

using LorlaNor.SM.FormBrowse;

namespace Gltctm99
{
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Command row returned by SysFunc.GetCommandInfo; later code reads its store_proc, Title,
        /// Title2, Vbrowse1, Ebrowse1 and rep_file columns.
        /// </summary>
        public static DataRow drCommandInfo;
        /// <summary>
        /// Result of the main stored procedure. Table 0 is renamed "Dmtk", and Refresh finds the
        /// other tables by page name.
        /// </summary>
        public static DataSet dsGltctm15;
        /// <summary>
        /// Assigned only in oBrowse_CTRL_R, as table 0 of the reloaded set; OtherAccounts selects
        /// from it.
        /// </summary>
        private static DataTable dtGltctm15;
        /// <summary>
        /// Built by LoadReport and rerun unchanged by Refresh and oBrowse_CTRL_R, so both reuse the
        /// last filter's parameter values.
        /// </summary>
        private static SqlCommand cmdQuery;
        /// <summary>
        /// The language-specific browse setting split on '|'; _browser_F5 uses element 1 as the
        /// detail grid's field list, so at least two segments are needed.
        /// </summary>
        private static string[] sFieldArrays;
        /// <summary>
        /// Period bounds from the filter. Comparison bounds 3 and 4 fall back to twelve months
        /// before 1 and 2 when left blank.
        /// </summary>
        public static DateTime _ngay_ct1, _ngay_ct2, _ngay_ct3, _ngay_ct4;
        /// <summary>
        /// The unit code is sent with "%" appended, so it acts as a prefix and an empty code
        /// becomes "%".
        /// </summary>
        public static string _ma_dvcs = "", TemplateFields = "", sMau_report = "";
        public static bool _Bu_tru = false;
        public static FormBrowse oBrowse;
        public static Gltctm15Loc loc;
        public static Gltctm15X view;
        public static DataTable dtInfo;
        public static DataTable dtFilter = new DataTable("Filter");
        public static List<XamDataGrid[]> dgw;
        /// <summary>
        /// Process id and machine name are passed to every procedure and used by DeleteData to find
        /// this run's scratch rows.
        /// </summary>
        public static string process_id, host_name;
        public static int mau_bc = 0;
        public static string Kieu_In = "2";
        /// <summary>
        /// "1" opens the viewer maximized.
        /// </summary>
        public static string M_BRW_MAXIMIZE = "0";
        /// <summary>
        /// A private en-US culture whose separators the static constructor overrides.
        /// </summary>
        public static System.Globalization.CultureInfo enusCulture = new System.Globalization.CultureInfo("en-US");

        private static System.Action ce;

        /// <summary>
        /// Indicator configuration ordered by page_order; Refresh matches its page column against a
        /// page name.
        /// </summary>
        public static DataTable TT99Gltctm = null;
        
        public static SqlCommand _cmdGetData = null;
        private static string _ten_gd, _ten_ktt;
        private const int RF_PROCESSMESSAGE = 0x0000A123;
        private const int RF_PROCESSWAITINGSHOW = 0x0000A126;
        private const int RF_PROCESSWAITING = 0x0000A125;

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int SendMessage(IntPtr hwnd, [MarshalAs(UnmanagedType.U4)] int Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Numeric format strings from the system options; M_Ip_Tien feeds NumToString and
        /// M_Ip_Tien_nt feeds NumToStringFC.
        /// </summary>
        public static string M_Ip_SL
        {
            get
            {
                return JalroTra.Sys.Option.M_IP_SL;
            }
        }

        public static string M_Ip_Tien
        {
            get
            {
                return JalroTra.Sys.Option.M_IP_TIEN;
            }
        }

        public static string M_Ip_Tien_nt
        {
            get
            {
                return JalroTra.Sys.Option.M_IP_TIEN_NT;
            }
        }

        /// <summary>
        /// Sets '.' as the decimal separator, ',' for grouping and '-' between date parts. If that
        /// throws, the exception is swallowed and the culture keeps its own defaults.
        /// </summary>
        static StartUp()
        {
            {
                try
                {
                    enusCulture.NumberFormat.NumberDecimalSeparator = ".";
                    enusCulture.NumberFormat.NumberGroupSeparator = ",";
                    enusCulture.DateTimeFormat.DateSeparator = "-";
                }
                catch (Exception)
                {
                    // Không load được dạng số và ngày của US, nên để nhận có thể là chuỗi
                }
            }
        }

        /// <summary>
        /// Namespace is set before Show, which does all of the work.
        /// </summary>
        public override void Run()
        {
            Namespace = "Gltctm99";
            Show(Menu_Id);
        }

        /// <summary>
        /// Returns early, without exiting, when no command row is found. Otherwise every path ends
        /// in Environment.Exit, including any exception swallowed by the empty catch.
        /// </summary>
        private void Show(string id)
        {
            try
            {
                drCommandInfo = SysFunc.GetCommandInfo(SysObj, id);
                M_BRW_MAXIMIZE = SysObj.GetOption("M_BRW_MAXIMIZE").ToString().Trim();

                if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0) return;

                process_id = System.Diagnostics.Process.GetCurrentProcess().Id.ToString();
                host_name = System.Environment.MachineName;

                // chi_tieu and chi_tieu2 join the trimmed page_order and the title with ". ", so a
                // page_order of 3 gives "3. " followed by the title.
                string temp= "SELECT rtrim(page_order) + '. ' +title as chi_tieu,rtrim(page_order) + '. ' +title2 as chi_tieu2, page_order, page, dbf_mau, [order], field, field2, title, title2, [procedure], aolddata, aresult, f2, f3, f4, f8, report FROM TT99Gltctm ORDER BY page_order";
                TT99Gltctm = Sql.ExcuteReader(new System.Data.SqlClient.SqlCommand(temp)).Tables[0];

                // Layout dữ liệu của Info cho báo cáo
                dtInfo = new DataTable("tblInfo");
                // Only the first seven columns are filled by LoadReport; the noi_dung columns stay
                // null in the info row.
                dtInfo.Columns.Add(new DataColumn("ngay_ct1", typeof(DateTime)));
                dtInfo.Columns.Add(new DataColumn("ngay_ct2", typeof(DateTime)));
                dtInfo.Columns.AddRange(new DataColumn[2] { new DataColumn("ngay_ct3", typeof(DateTime)), new DataColumn("ngay_ct4", typeof(DateTime)) });
                dtInfo.Columns.Add("ten_gd");
                dtInfo.Columns.Add("ten_ktt");
                dtInfo.Columns.Add("so_trang", typeof(int));
                dtInfo.Columns.Add("ngay_gio_in");
                dtInfo.Columns.Add("kieu_in", typeof(int));
                dtInfo.Columns.Add("noi_dung03"); // CN Cục thuế
                dtInfo.Columns.Add("noi_dung04"); // Ngày
                dtInfo.Columns.Add("noi_dung05"); // Tháng
                dtInfo.Columns.Add("noi_dung06"); // Năm
                dtInfo.Columns.Add("noi_dung07"); // Tỉnh, TP
                dtInfo.Columns.Add("noi_dung08"); // Người đại diện pháp luật
                dtInfo.Columns.Add("noi_dung11"); // Địa chỉ giao dịch
                dtInfo.Columns.Add("noi_dung12"); // Điện thoại
                dtInfo.Columns.Add("noi_dung16"); // Tên NCC dịch vụ
                dtInfo.Columns.Add("noi_dung18"); // Chứng chỉ hành nghề số
                dtInfo.Columns.Add("noi_dung19"); // Tên Đại lý

                //Layout dữ liệu tham số của Browser
                dtFilter.Columns.AddRange(new DataColumn[2] { new DataColumn("ngay_ct1", typeof(DateTime)), new DataColumn("ngay_ct2", typeof(DateTime)) });
                dtFilter.Columns.AddRange(new DataColumn[2] { new DataColumn("ngay_ct3", typeof(DateTime)), new DataColumn("ngay_ct4", typeof(DateTime)) });
                dtFilter.Columns.AddRange(new DataColumn[1] { new DataColumn("bu_tru", typeof(bool)) });
                dtFilter.Columns.AddRange(new DataColumn[1] { new DataColumn("mau_bc", typeof(int)) });
                dtFilter.Columns.AddRange(new DataColumn[1] { new DataColumn("chon_mau", typeof(string)) });
                // The date fields still hold default DateTime values here because only LoadReport
                // assigns them. Comparison dates start as DBNull, which LoadReport turns into
                // defaults. bu_tru starts false, mau_bc starts at 1 and chon_mau at "Gltctm99".
                dtFilter.Rows.Add(new object[] { _ngay_ct1, _ngay_ct2, null, null, _Bu_tru, 1, "Gltctm99" });

                // An M_LAN of "V" picks the Vietnamese browse setting; any other value picks the
                // English one.
                if (M_LAN == "V") sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
                else sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());

                loc = new Gltctm15Loc();
                loc.DataContext = dtFilter;

                loc.Title = SysFunc.Cat_Dau(drCommandInfo["Title"].ToString());
                // For any language other than "V", the dialog title is replaced by Title2.
                if (M_LAN != "V") loc.Title = SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString());

                // A cancelled dialog ends the process before any query runs.
                if (!loc.ShowDialog())
                {
                    System.Environment.Exit(0);
                    return;
                }

                _ten_gd = SysObj.GetOption("M_TEN_GD").ToString();
                _ten_ktt = SysObj.GetOption("M_TEN_KTT").ToString();
                // LoadReport(true) blocks in the viewer's ShowDialog, so the Exit below runs only
                // after the viewer closes.
                LoadReport(true);
            }
            catch (Exception)
            {
            }

            System.Environment.Exit(0);
        }
        /// <summary>
        /// IsFirstLoad true creates and shows the viewer modally. False reuses the existing viewer
        /// and reruns its loaded handler, so view must already exist.
        /// </summary>
        public static void LoadReport(bool IsFirstLoad)
        {
            // Parsed through ToString with the current culture, so the dialog values must
            // round-trip as date text.
            _ngay_ct1 = DateTime.Parse(loc.M_NGAY_CT1.ToString());
            _ngay_ct2 = DateTime.Parse(loc.M_NGAY_CT2.ToString());
            object value;
            value = dtFilter.Rows[0]["ngay_ct3"];
            // A blank comparison start becomes the same day twelve months earlier; a leap-day
            // start falls to the 28th.
            if (value == null || value is DBNull) _ngay_ct3 = _ngay_ct1.AddMonths(-12);
            else _ngay_ct3 = (DateTime)dtFilter.Rows[0]["ngay_ct3"];

            value = dtFilter.Rows[0]["ngay_ct4"];
            if (value == null || value is DBNull) _ngay_ct4 = _ngay_ct2.AddMonths(-12);
            else _ngay_ct4 = (DateTime)dtFilter.Rows[0]["ngay_ct4"];

            sMau_report = loc.cboChon_mau.Value.ToString().Trim();
            _ma_dvcs = loc.txtMaDVCS.Text.Trim();

            cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString());

            cmdQuery.CommandType = CommandType.StoredProcedure;
            cmdQuery.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = _ngay_ct1;
            cmdQuery.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = _ngay_ct2;
            // The procedure gets the raw filter cell, so a blank comparison date reaches it as
            // DBNull. The defaulted _ngay_ct3 and _ngay_ct4 only feed dtInfo.
            cmdQuery.Parameters.Add("@Ngay_ct3", SqlDbType.SmallDateTime).Value = dtFilter.Rows[0]["ngay_ct3"];
            cmdQuery.Parameters.Add("@Ngay_ct4", SqlDbType.SmallDateTime).Value = dtFilter.Rows[0]["ngay_ct4"];
            cmdQuery.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = _ma_dvcs + "%";
            cmdQuery.Parameters.Add("@Bu_tru", SqlDbType.Bit).Value = dtFilter.Rows[0]["bu_tru"];
            cmdQuery.Parameters.Add("@Mau", SqlDbType.VarChar).Value = sMau_report;
            cmdQuery.Parameters.Add("@computername", SqlDbType.VarChar).Value = host_name;
            cmdQuery.Parameters.Add("@processid", SqlDbType.VarChar).Value = process_id;

            // int.Parse sits outside the try, so a non-numeric selection throws out of LoadReport.
            mau_bc = int.Parse(loc.cbmau_bc.Value.ToString());

            // Thông tin báo cáo
            if (!IsFirstLoad) dtInfo.Rows.Clear();
            // The seven values fill ngay_ct1 through ngay_ct4, ten_gd, ten_ktt and so_trang, so
            // so_trang gets 2 while kieu_in and the noi_dung columns stay null.
            dtInfo.Rows.Add(new object[] { _ngay_ct1, _ngay_ct2, _ngay_ct3, _ngay_ct4, _ten_gd, _ten_ktt, 2 });

            // Tạo report Viewer
            if (IsFirstLoad == true)
            {
                view = new Gltctm15X();
                view.Title = SysFunc.Cat_Dau(drCommandInfo["Title"].ToString());

                if (M_BRW_MAXIMIZE == "1") view.WindowState = WindowState.Maximized;
            }
            // On reloads only the English title is reapplied; the Vietnamese title set at creation
            // is kept.
            if (M_LAN != "V") view.Title = SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString());

            try
            {
                dsGltctm15 = new DataSet();
                // The empty DataSet created above is replaced by the reader's result.
                dsGltctm15 = Sql.ExcuteReader(cmdQuery);

                // Refresh and oBrowse_CTRL_R treat table 0 as this account list.
                dsGltctm15.Tables[0].TableName = "Dmtk";
                // Queued at Background priority, so the command is built only once the viewer's
                // dispatcher is idle, which happens after the modal loop below starts.
                view.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    _cmdGetData = new SqlCommand();
                    _cmdGetData.CommandType = CommandType.StoredProcedure;
                    _cmdGetData.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = _ngay_ct1;
                    _cmdGetData.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = _ngay_ct2;
                    _cmdGetData.Parameters.Add("@Ngay_ct3", SqlDbType.SmallDateTime).Value = dtFilter.Rows[0]["ngay_ct3"];
                    _cmdGetData.Parameters.Add("@Ngay_ct4", SqlDbType.SmallDateTime).Value = dtFilter.Rows[0]["ngay_ct4"];
                    _cmdGetData.Parameters.Add("@Mau", SqlDbType.VarChar).Value = sMau_report;
                    _cmdGetData.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = _ma_dvcs + "%";
                    _cmdGetData.Parameters.Add("@Bu_tru", SqlDbType.Bit).Value = dtFilter.Rows[0]["bu_tru"];
                    _cmdGetData.Parameters.Add("@Page", SqlDbType.VarChar).Value = "";
                    _cmdGetData.Parameters.Add("@computername", SqlDbType.VarChar).Value = host_name;
                    _cmdGetData.Parameters.Add("@processid", SqlDbType.VarChar).Value = process_id;
                }), DispatcherPriority.Background);

                // The first load blocks until the viewer closes. Later loads only rerun the loaded
                // handler to rebind the new data.
                if (IsFirstLoad) view.ShowDialog();
                else view.frmGltctm15X_Loaded(null, null);
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// The page name is matched with LIKE against TT99Gltctm. Zero or several matching rows do
        /// nothing.
        /// </summary>
        public static void Refresh(string pagename)
        {
            // Sinh lai du lieu tu Thread
            System.Data.DataRow[] _drs = TT99Gltctm.Select("page LIKE '" + pagename + "'");
            if (_drs.Length == 1)
            {
                // Database calls run on a pool thread. Every change to dsGltctm15 and the grids is
                // marshalled to view.Dispatcher, and exceptions are logged instead of ending the
                // worker.
                ThreadPool.QueueUserWorkItem(new WaitCallback((ss) =>
                {
                    try
                    {
                        // Reruns the main query with the parameters from the last LoadReport.
                        DataSet temp = JalroTra.Sql.ExcuteReader(cmdQuery);
                        view.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            // Clear then Merge keeps the same DataTable object, so anything bound
                            // to table 0 keeps referring to it.
                            dsGltctm15.Tables[0].Rows.Clear();
                            DataTable new_dmtk = new DataTable();
                            new_dmtk = temp.Tables[0];
                            temp.Tables.Remove(new_dmtk);
                            // lấy danh mục tài khoản bỏ vào dsGltctm15
                            dsGltctm15.Tables[0].Merge(new_dmtk);
                        }));

                        SqlConnection cnn = new SqlConnection(SysObj.DEFAULT_CONNECTION_STRING);
                        // The page's procedure name comes from the matched configuration row and
                        // runs on its own connection.
                        SqlCommand CMD = new SqlCommand(string.Format(_drs[0]["procedure"].ToString()), cnn);
                        CMD.CommandType = CommandType.StoredProcedure;
                        CMD.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = _ngay_ct1;
                        CMD.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = _ngay_ct2;
                        CMD.Parameters.Add("@Ngay_ct3", SqlDbType.SmallDateTime).Value = dtFilter.Rows[0]["ngay_ct3"];
                        CMD.Parameters.Add("@Ngay_ct4", SqlDbType.SmallDateTime).Value = dtFilter.Rows[0]["ngay_ct4"];
                        CMD.Parameters.Add("@Mau", SqlDbType.VarChar).Value = sMau_report;
                        CMD.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = _ma_dvcs + "%";
                        CMD.Parameters.Add("@Bu_tru", SqlDbType.Bit).Value = dtFilter.Rows[0]["bu_tru"];
                        CMD.Parameters.Add("@Page", SqlDbType.VarChar).Value = _drs[0]["page"].ToString();
                        CMD.Parameters.Add("@computername", SqlDbType.VarChar).Value = host_name;
                        CMD.Parameters.Add("@processid", SqlDbType.VarChar).Value = process_id;
                        // Fill opens and closes the closed connection itself.
                        SqlDataAdapter da = new SqlDataAdapter(CMD);
                        DataTable ds = new DataTable();
                        da.Fill(ds);
                        view.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            // The page table is looked up by its trimmed page name, so dsGltctm15
                            // must already hold a table of that name.
                            dsGltctm15.Tables[_drs[0]["page"].ToString().Trim()].Rows.Clear();
                            dsGltctm15.Tables[_drs[0]["page"].ToString().Trim()].Merge(ds);
                        }));

                        // Reloads only the grid set whose enclosing GridLayout is named exactly as
                        // the page name passed in; dgw must be filled by then.
                        view.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                        {
                            foreach (XamDataGrid[] items in dgw)
                            {
                                GridLayout grid = ControlFunction.GetParentControl2(items[0],
                                  typeof(GridLayout)) as GridLayout;
                                if (grid.Name == pagename)
                                {
                                    view.Load(items);
                                    break;
                                }
                            }
                        }));
                    }
                    catch (Exception ex)
                    {
                        SmErrorLib.ErrorLog.CatchMessage(ex);
                    }
                }));
            }
        }
        /// <summary>
        /// Makes a grid row bold when its "bold" column is "1" and normal otherwise. It rechecks
        /// every record each time the records in view change.
        /// </summary>
        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            BasicGridView grid = (BasicGridView)sender;
            grid.RecordsInViewChanged += delegate(object s, Infragistics.Windows.DataPresenter.Events.RecordsInViewChangedEventArgs args)
            {
                for (int i = 0; i < grid.Records.Count; i++)
                {
                    DataRecord record = grid.Records[i] as DataRecord;

                    if (record == null) continue;
                    RecordPresenter rp = RecordPresenter.FromRecord(record);
                    if (rp != null && record.RecordType == RecordType.DataRecord)
                    {
                        if ((record.DataItem as DataRowView)["bold"].ToString().Equals("1"))
                        {
                            rp.FontWeight = FontWeights.Bold;
                        }
                        else
                        {
                            rp.FontWeight = FontWeights.Normal;
                        }
                    }
                }
            };

            // Unsubscribing after the first Loaded attaches the RecordsInViewChanged handler only
            // once per grid.
            grid.Loaded -= new RoutedEventHandler(DataGrid_Loaded);
        }

        /// <summary>
        /// Removes this run's rows from the scratch tables; the ?? "" guards apply when Show never
        /// set the keys.
        /// </summary>
        public static void DeleteData()
        {
            string commandText;

            commandText = "DELETE TT99TmCkkh WHERE computername = @computername AND processid = @processid;" +
            "DELETE TT99TmCkkh0 WHERE computername = @computername AND processid = @processid;" +
            "DELETE TT99TmCktk WHERE computername = @computername AND processid = @processid;" +
            "DELETE TT99TmCktk0 WHERE computername = @computername AND processid = @processid;" +
            "DELETE TT99TmCkvv WHERE computername = @computername AND processid = @processid;" +
            "DELETE TT99TmCkvv0 WHERE computername = @computername AND processid = @processid;" +
            "DELETE TT99TmCt00Tmp WHERE computername = @computername AND processid = @processid;" +
            "DELETE TT99TmCt00Tmp0 WHERE computername = @computername AND processid = @processid;" +
            "DELETE TT99TmpSoDu WHERE computername = @computername AND processid = @processid;" +
            "DELETE TT99TmpSoDu0 WHERE computername = @computername AND processid = @processid;";

            SqlCommand _cmdDelete = new SqlCommand(commandText);
            _cmdDelete.Parameters.Add("@computername", SqlDbType.VarChar).Value = host_name ?? "";
            _cmdDelete.Parameters.Add("@processid", SqlDbType.VarChar).Value = process_id ?? "";
            JalroTra.Sql.ExcuteNonQuery(_cmdDelete);
        }

        /// <summary>
        /// Reruns the main query and swaps in the new dataset. Trailing tables the query does not
        /// return are carried over, and the active record index is restored if it is still in
        /// range.
        /// </summary>
        private void oBrowse_CTRL_R(object sender, System.EventArgs e)
        {
            System.Data.DataSet newDs = Sql.ExcuteReader(cmdQuery);

            if ((dsGltctm15 == null) || (newDs == null)) return;

            string filter = dtGltctm15.DefaultView.RowFilter;
            Infragistics.Windows.DataPresenter.DataRecord drSelected = oBrowse.ActiveRecord;
            int index = 0;
            if (drSelected != null) index = drSelected.Index;

            // lấy newMtk và bỏ vào newDs
            DataTable table;      
            // A DataTable can belong to only one DataSet, so each table is removed before being
            // added. i never increments because RemoveAt shifts the rest down. With 1 new table
            // and 3 old, old tables 1 and 2 move and the loop stops when 2 old tables remain.
            for (int i = newDs.Tables.Count; i < dsGltctm15.Tables.Count; )
            {
                table = dsGltctm15.Tables[i];
                dsGltctm15.Tables.RemoveAt(i);
                newDs.Tables.Add(table);
            }

            dsGltctm15 = newDs; 
            dtGltctm15 = dsGltctm15.Tables[0];

            oBrowse.DataGrid.DataSource = dtGltctm15.DefaultView;

            //Clear summaries
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();
            // The saved index is reused only if the reloaded grid still has that many records.
            if ((index < oBrowse.DataGrid.Records.Count) && (oBrowse.DataGrid.Records.Count > 0))
                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[index];
        }

        /// <summary>
        /// Opens a detail browse of ct00 entries behind the active row's debit and credit account
        /// lists. Rows with a cach_tinh formula, or with both lists empty, do nothing.
        /// </summary>
        private void _browser_F5(object sender, System.EventArgs e)
        {
            if (oBrowse.ActiveRecord == null) return;
            Infragistics.Windows.DataPresenter.CellCollection records = oBrowse.ActiveRecord.Cells;

            if (records["cach_tinh"].Value.ToString().Trim().Length > 0) return;

            // Check if no dependency, do nothing.
            string tkno = records["tk_no"].Value.ToString().Trim().Replace(" ", "");
            string tkco = records["tk_co"].Value.ToString().Trim().Replace(" ", "");

            if ((tkco == "") && (tkno == "")) return;
            string swhere = "";
            string TK;
            // This local command shadows the static cmdQuery and collects the LIKE parameters.
            SqlCommand cmdQuery = new SqlCommand();
            // Where clause
            if (tkno.Length > 0 && tkno != "#")
            {
                swhere = " AND (ABS(ct00.ps_no) + ABS(ct00.ps_no_nt)) != 0";
                swhere = swhere + " AND " + LikeAny(cmdQuery, "ct00.tk", tkno, "tk");
                if (tkco.Length > 0 && tkco != "#")
                    swhere = swhere + " AND " + LikeAny(cmdQuery, "ct00.tk_du", tkco, "tk_du");
                else
                {
                    // A tkco of "#" excludes the contra accounts that OtherAccounts finds for
                    // these debit accounts.
                    if (tkco.Length > 0)
                    {
                        TK = OtherAccounts(tkno, "CO");
                        if (TK.Length > 0)
                            swhere = swhere + " AND NOT " + LikeAny(cmdQuery, "ct00.tk_du", TK, "tk_du");
                    }
                }
            }
            else
            {
                // Runs when tkno is empty or "#". It filters on credit amounts and the credit
                // list, and an empty tkco here matches every account through "%".
                swhere = " AND (ABS(ct00.ps_co) + ABS(ct00.ps_co_nt)) != 0";
                swhere = swhere + " AND " + LikeAny(cmdQuery, "ct00.tk", tkco, "tk");
                if (tkno == "#")
                {
                    TK = OtherAccounts(tkco, "NO");
                    if (TK.Length > 0)
                        swhere = swhere + " AND NOT " + LikeAny(cmdQuery, "ct00.tk_du", TK, "tk_du");
                }
            }


            cmdQuery.CommandText =
                "SELECT ct00.* , dmct.ma_ct_in AS ma_ct0, dmkh.ten_kh, dmkh.ten_kh2 "
                + " FROM ct00 INNER JOIN dmct ON ct00.ma_ct = dmct.ma_ct "
                + " LEFT JOIN dmkh ON ct00.ma_kh = dmkh.ma_kh "
                + " WHERE ngay_ct BETWEEN @ngay_ct1 AND @ngay_ct2" + swhere
                + " AND ma_dvcs LIKE @ma_dvcs ORDER BY ngay_ct, so_ct";
            // Date strips the time part, so the BETWEEN bounds are whole days.
            cmdQuery.Parameters.Add("@ngay_ct1", SqlDbType.SmallDateTime).Value = _ngay_ct1.Date;
            cmdQuery.Parameters.Add("@ngay_ct2", SqlDbType.SmallDateTime).Value = _ngay_ct2.Date;
            cmdQuery.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = _ma_dvcs + "%";
            System.Diagnostics.Debug.WriteLine(cmdQuery.CommandText);
            DataSet dsQuery = Sql.ExcuteReader(cmdQuery);

            string commandText = sFieldArrays[1];
            FormBrowse oBrowse1 = new FormBrowse(SysObj, dsQuery.Tables[0].DefaultView, commandText);

            if (M_LAN == "V") oBrowse1.frmBrw.Title = SysFunc.Cat_Dau("Chi tiết các Tk: " + tkno + "," + tkco);
            else oBrowse1.frmBrw.Title = SysFunc.Cat_Dau("Detail of account: " + tkno + "," + tkco);

            DataTable detail0 = dsGltctm15.Tables[1];
            // Adds a fixed text label under dien_giai in the detail grid's summary row.
            oBrowse1.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(
                new SummaryDefinition
                {
                    Calculator = new ValueSummaryCalculator
                    {
                        Value = (StartUp.M_LAN == "V" ? "Tổng phát sinh trong kỳ:" : "Total in period:")
                    },
                    Key = "tcPstk",
                    StringFormat = "{0}",
                    SourceFieldName = "dien_giai"
                });
            oBrowse1.frmBrw.LanguageID = "Gltctm99Detail";
            oBrowse1.ShowDialog();
        }

        /// <summary>
        /// Điều kiện (cột LIKE 'tk1%' OR cột LIKE 'tk2%' ...) theo danh sách tài khoản
        /// </summary>
        private static string LikeAny(SqlCommand cmd, string column, string accounts, string prefix)
        {
            string[] items = accounts.Split(',');
            string[] parts = new string[items.Length];
            for (int i = 0; i < items.Length; i++)
            {
                string name = "@" + prefix + i;
                cmd.Parameters.Add(name, SqlDbType.VarChar).Value = items[i] + "%";
                parts[i] = column + " LIKE " + name;
            }
            return "(" + string.Join(" OR ", parts) + ")";
        }

        /// <summary>
        /// Tìm các tài khoản còn lại 
        /// </summary>
        /// <param name="tk">Danh sách tài khoản xét</param>
        /// <param name="type">CO : TK_No là tài khoản Direct; NÔ ngược lại</param>
        private string OtherAccounts(string tk, string type)
        {
            DataRow[] drs;
            
            // For "CO", only rows whose credit side is neither "#" nor blank are considered. "NO"
            // mirrors this.
            if (type == "CO") drs = dtGltctm15.Select("tk_co <> '#' AND TRIM(tk_co) <> ''");
            else drs = dtGltctm15.Select("tk_no <> '#' AND TRIM(tk_no) <> ''");

            object tk_no, tk_co;
            String TK, TK0, str;
            int flag = 0;
            TK0 = "";

            foreach (DataRow dr in drs)
            {
                tk_no = dr["tk_no"];
                tk_co = dr["tk_co"];

                if (tk_no == null || tk_no is DBNull) tk_no = "";
                if (tk_co == null || tk_co is DBNull) tk_co = "";
                flag = 0;

                // For "CO", the row's tk_no is matched and its tk_co is collected; "NO" swaps the
                // two.
                if (type == "CO")
                {
                    TK = tk_no.ToString();
                    str = tk_co.ToString();
                }
                else
                {
                    TK = tk_co.ToString();
                    str = tk_no.ToString();
                }

                string[] str_arr = tk.Split(",".ToCharArray());

                // With tk "131", a row tk_no of "131" scores 1 and qualifies, while "1311,1312"
                // scores 2 and does not.
                foreach (string str1 in str_arr)
                {
                    string[] str_arr2 = TK.Split(",".ToCharArray());
                    foreach (string str2 in str_arr2)
                        if (str2.StartsWith(str1)) flag++;
                }

                if (flag == str_arr.Length)
                {
                    // Entries are collected with a leading comma, which Substring(1) removes at
                    // the end; an empty result stays "".
                    TK0 = TK0 + "," + str.Trim();
                }

            }
            if (TK0.Length == 0) return "";
            else return TK0.Substring(1);
        }

        /// <summary>
        /// Previews the report from a copy of dtInfo plus the rows of table 0 marked in_ck = 1,
        /// renamed "Table".
        /// </summary>
        private void _browser_F7(object sender, System.EventArgs e)
        {
            ReportManager ReportManager1 = new ReportManager(SysObj, drCommandInfo["rep_file"].ToString());
            DataSet dsRpt = new DataSet();
            dsRpt.Tables.Add(dtInfo.Copy());
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsGltctm15, "Table");
            // With no row at in_ck = 1 an empty table of the same columns is previewed.
            DataRow[] printRows = dsGltctm15.Tables[0].Select("in_ck = 1");
            // CopyToDataTable throws on an empty sequence, so Clone supplies the empty table.
            dsRpt.Tables.Add(printRows.Length > 0 ? printRows.CopyToDataTable() : dsGltctm15.Tables[0].Clone());
            dsRpt.Tables[1].TableName = "Table";
            ReportManager1.Preview(dsRpt);
        }

        
        public static string FcCaption
        {
            get
            {
                if (M_LAN == "V") return "Ngoại tệ";
                else return "Fc";
            }
        }

        public static string ReportTypeCaption
        {
            get
            {
                if (M_LAN == "V") return "Mẫu " + M_MA_NT0 + "/Ngoại tệ";
                else return "Report form " + M_MA_NT0 + "/Fc";
            }
        }

        public static string Bu_tru0
        {
            get
            {
                if (M_LAN == "V") return "Không";
                else return "No";
            }
        }
        public static string Bu_tru1
        {
            get
            {
                if (M_LAN == "V") return "Có";
                else return "Yes";
            }
        }

        /// <summary>
        /// Null, DBNull or non-numeric values show as zero. Negative values show their absolute
        /// value in parentheses, so -5 gives "(5)" in the M_Ip_Tien format and current culture.
        /// </summary>
        public static string NumToString(object value)
        {
            if (value is DBNull || value == null) value = 0;
            Decimal value1 = 0;

            if (!Decimal.TryParse(value.ToString(),out value1)) value1 = 0;
            if (value1 < 0)
                return string.Format("({0})", (-value1).ToString(StartUp.M_Ip_Tien));
            else
                return string.Format("{0}", value1.ToString(StartUp.M_Ip_Tien));
        }

        /// <summary>
        /// Same as NumToString but with the foreign-currency format M_Ip_Tien_nt.
        /// </summary>
        public static string NumToStringFC(object value)
        {
            if (value is DBNull || value == null) value = 0;
            Decimal value1 = 0;
            if (!Decimal.TryParse(value.ToString(), out value1)) value1 = 0;
            if (value1 < 0)
                return string.Format("({0})", (-value1).ToString(StartUp.M_Ip_Tien_nt));
            else
                return string.Format("{0}", value1.ToString(StartUp.M_Ip_Tien_nt));
        }

        /// <summary>
        /// Thêm trường chỉ tiêu có HTML
        /// </summary>
        /// <param name="ds"></param>
        public static void AddHtmlField(DataSet ds)
        {
            if (ds == null) return;
            DataRow dr1;
            foreach (DataTable dt in ds.Tables)
            {
                if(dt.Columns.Contains("chi_tieu"))
                {
                    if (!dt.Columns.Contains("chi_tieu_html"))
                        dt.Columns.Add("chi_tieu_html");
                    foreach (DataRow dr in dt.Rows)
                    {
                        dr1 = dr as DataRow;
                        dr1["chi_tieu_html"] = AddHtmlChar(dr1["chi_tieu"].ToString());
                    }
                }
                if (dt.Columns.Contains("chi_tieu2"))
                {
                    if (!dt.Columns.Contains("chi_tieu2_html"))
                        dt.Columns.Add("chi_tieu2_html");
                    foreach (DataRow dr in dt.Rows)
                    {
                        dr1 = dr as DataRow;
                        dr1["chi_tieu2_html"] = AddHtmlChar(dr1["chi_tieu2"].ToString());
                    }
                }
                if (dt.Columns.Contains("noi_dung"))
                {
                    if (!dt.Columns.Contains("noi_dung_html"))
                        dt.Columns.Add("noi_dung_html");
                    foreach (DataRow dr in dt.Rows)
                    {
                        dr1 = dr as DataRow;
                        dr1["noi_dung_html"] = AddHtmlChar(dr1["noi_dung"].ToString());
                    }
                }
                if (dt.Columns.Contains("noi_dung2"))
                {
                    if (!dt.Columns.Contains("noi_dung2_html"))
                        dt.Columns.Add("noi_dung2_html");
                    foreach (DataRow dr in dt.Rows)
                    {
                        dr1 = dr as DataRow;
                        dr1["noi_dung2_html"] = AddHtmlChar(dr1["noi_dung2"].ToString());
                    }
                }
            }
        }

        public static string AddHtmlChar(string chi_tieu)
        {
            // Null and empty input are returned unchanged.
            if (string.IsNullOrEmpty(chi_tieu)) return chi_tieu;

            IEnumerable<string> substr;
            bool isEmpty = true;
            substr = chi_tieu.ToCharArray().Select<char, string>(x =>
            {
                // Only the run of spaces or non-breaking spaces (char 160) before the first other
                // character becomes &nbsp;, so indentation survives HTML rendering. Example: "  a
                // b" becomes "&nbsp;&nbsp;a b", and the inner space stays as it is.
                if ((x == ' ' || x == (char)160) && isEmpty) return "&nbsp;";
                isEmpty = false;
                return x.ToString();
            });
            // The lambda runs only during this loop. Enumerating substr a second time would start
            // with isEmpty already false and keep the leading spaces.
            string str = "";
            foreach (string s in substr) str += s;
            return str;
        }


    }
}
