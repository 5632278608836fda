/*
 * Runs a one-shot database consistency check behind a small progress window, then reports what it
 * found and ends the application. When the window loads, a separate thread can first run an
 * external backup program. It then calls a fixed series of stored procedures over the Ngay_ct1 to
 * Ngay_ct2 date range, stores the results in static StartUp datasets and queues progress updates
 * to the UI thread. A last dispatcher operation hides the window, shows a browse dialog for each
 * non-empty result, shows a summary of counted problems and shuts the application down. The
 * helpers turn raw special-character and default-value rows into readable lists, using list names
 * and field headers from the dmdm table.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Documents;
using Smktr;
using DalnoLio;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
namespace Smktr
{
    /// <summary>
    /// Interaction logic for frmWaiting.xaml
    /// </summary>
    public partial class FrmWaiting : DalnoLio.Form
    {
        /// <summary>
        /// Holds the worker created by the latest Set call; each call replaces it with a new
        /// instance.
        /// </summary>
        BackgroundWorker mWorker;
        /// <summary>
        /// Despite its name, this property reads and writes the progress bar's Maximum, not its
        /// current Value.
        /// </summary>
        public double pgValue
        {
            get
            {
                return PBar.Maximum;
            }
            set
            {
                PBar.Maximum = value;
            }
        }
        /// <summary>
        /// The bar's Maximum of 10 matches the ten progress steps Set(1) through Set(10) queued by
        /// the loader thread, so the last step fills the bar. VersionInfo must have at least one
        /// row, because row 0 is read without a check.
        /// </summary>
        public FrmWaiting()
        {
            InitializeComponent();

            ShowInTaskbar = false;
            PBar.Maximum = 10;
            PBar.Value = 0;
            Topmost = true;
            ActiveMainForm = false;
            // StartupBase.M_LAN equal to "V" selects the Vietnamese text here and throughout the
            // class; any other value gets English.
            lblMessage.Text = StartupBase.M_LAN == "V" ? "Đang thực hiện ..." : "Processing ...";
            txtVer.Text = StartupBase.SysObj.VersionInfo.Rows[0]["product"].ToString();
        }

        /// <summary>
        /// DragMove only works while the left mouse button is down, which holding this event
        /// guarantees, so the user can drag the window by any part of it.
        /// </summary>
        private void FrmWaiting_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
        /// <summary>
        /// Must run on the UI thread because it touches PBar; the loader thread therefore only
        /// reaches it through Dispatcher.BeginInvoke.
        /// </summary>
        public void Set(double value)
        {
            mWorker = new System.ComponentModel.BackgroundWorker();
            mWorker.WorkerReportsProgress = true;
            mWorker.WorkerSupportsCancellation = true;
            mWorker.RunWorkerAsync();
            // Nothing in this class calls CancelAsync on the worker, so the progress value is
            // assigned on every call.
            if (!mWorker.CancellationPending)
                PBar.Value = value;
            // Invoking an empty delegate at Background priority blocks until the dispatcher has
            // processed the queued work of higher priority, including rendering, so the new bar
            // value is drawn before control returns.
            System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(delegate { }));
        }
        /// <summary>
        /// The empty override does not call base.OnClosed, so the window's Closed event is not
        /// raised.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
        }
        /// <summary>
        /// When true, the loader thread runs the backup program and waits for it to exit before any
        /// check starts.
        /// </summary>
        public bool IsBackup { get; set; }
        /// <summary>
        /// Ngay_ct1 and Ngay_ct2 bound the date range passed to each dated stored procedure; set
        /// both before the window loads.
        /// </summary>
        public DateTime Ngay_ct1 { get; set; }
        public DateTime Ngay_ct2 { get; set; }

        /// <summary>
        /// Sets up the shared count table on the UI thread, then moves all database work to a new
        /// thread so the window keeps repainting while it waits.
        /// </summary>
        private void FrmWaitingExecute_Loaded(object sender, RoutedEventArgs e)
        {
            // dsResult holds one table of (ma, count) pairs; the merges below fill it and the
            // summary at the end reads it.
            StartUp.dsResult = new DataSet();
            DataTable tb = new DataTable();
            tb.Columns.Add("ma");
            tb.Columns.Add("count", typeof(Int32));
            StartUp.dsResult.Tables.Add(tb);
            // The thread runs strictly in order: backup, then ten queries, each preceded by a
            // queued progress step. The report is queued last, after the final query has returned,
            // so it only reads tb and the StartUp datasets once every write to them is done.
            Thread foo = new Thread(delegate (object x)
            {
                if (IsBackup)
                {
                    // p.WaitForExit blocks this thread, not the UI, so the progress bar stays at 0
                    // until the backup process ends.
                    Process p = Process.Start("SmBackup.exe", "/Hide");
                    p.WaitForExit();
                }
                Dispatcher.BeginInvoke(new Action(() => { Set(1); }), System.Windows.Threading.DispatcherPriority.Background);
                // The ";10" suffix picks a numbered procedure within the dbo.Smktr procedure
                // group; steps 10 to 15 call further members of the same group.
                SqlCommand cmd = new SqlCommand("EXEC dbo.Smktr;10 @Ngay_ct1, @Ngay_ct2");
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = Ngay_ct1;
                cmd.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = Ngay_ct2;
                DataSet ds = Sql.ExcuteReader(cmd);
                // MissingSchemaAction.Ignore keeps only the ma and count columns, so each
                // procedure in steps 10 to 13 adds its rows to tb, whatever other columns it
                // returns.
                tb.Merge(ds.Tables[0], false, MissingSchemaAction.Ignore);

                Dispatcher.BeginInvoke(new Action(() => { Set(2); }), System.Windows.Threading.DispatcherPriority.Background);
                cmd = new SqlCommand("EXEC dbo.Smktr;11 @Ngay_ct1, @Ngay_ct2 ");
                cmd.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = Ngay_ct1;
                cmd.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = Ngay_ct2;
                ds = Sql.ExcuteReader(cmd);
                tb.Merge(ds.Tables[0], false, MissingSchemaAction.Ignore);

                Dispatcher.BeginInvoke(new Action(() => { Set(3); }), System.Windows.Threading.DispatcherPriority.Background);
                // Besides the dates, this call passes the fixed literals 'PK3' and 'dmkc'; PK3 is
                // also one of the codes the summary below recognises.
                cmd = new SqlCommand("EXEC dbo.Smktr;12 @Ngay_ct1, @Ngay_ct2, 'PK3', 'dmkc'");
                cmd.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = Ngay_ct1;
                cmd.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = Ngay_ct2;
                ds = Sql.ExcuteReader(cmd);
                tb.Merge(ds.Tables[0], false, MissingSchemaAction.Ignore);

                Dispatcher.BeginInvoke(new Action(() => { Set(4); }), System.Windows.Threading.DispatcherPriority.Background);
                cmd = new SqlCommand("EXEC dbo.Smktr;13 ");
                ds = Sql.ExcuteReader(cmd);
                tb.Merge(ds.Tables[0], false, MissingSchemaAction.Ignore);

                Dispatcher.BeginInvoke(new Action(() => { Set(5); }), System.Windows.Threading.DispatcherPriority.Background);
                cmd = new SqlCommand("EXEC dbo.Smktr;14 @Ngay_ct1, @Ngay_ct2 ");
                cmd.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = Ngay_ct1;
                cmd.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = Ngay_ct2;
                // The first table of dsUnPost is shown as the unposted general-ledger list and its
                // second table, if any, as the stock-ledger list.
                StartUp.dsUnPost = Sql.ExcuteReader(cmd);

                Dispatcher.BeginInvoke(new Action(() => { Set(6); }), System.Windows.Threading.DispatcherPriority.Background);
                cmd = new SqlCommand("EXEC dbo.GetDM_CHR_ERR ");
                StartUp.dsChrErr = Sql.ExcuteReader(cmd);

                Dispatcher.BeginInvoke(new Action(() => { Set(7); }), System.Windows.Threading.DispatcherPriority.Background);
                cmd = new SqlCommand("EXEC dbo.CHECK_DEFAULT_VALUE 'CT'");
                StartUp.dsDefaultValueCT = Sql.ExcuteReader(cmd);

                Dispatcher.BeginInvoke(new Action(() => { Set(8); }), System.Windows.Threading.DispatcherPriority.Background);
                cmd = new SqlCommand("EXEC dbo.CHECK_DEFAULT_VALUE 'DM'");
                StartUp.dsDefaultValueDM = Sql.ExcuteReader(cmd);

                Dispatcher.BeginInvoke(new Action(() => { Set(9); }), System.Windows.Threading.DispatcherPriority.Background);
                cmd = new SqlCommand("EXEC dbo.Smktr;15 @Ngay_ct1, @Ngay_ct2 ");
                cmd.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = Ngay_ct1;
                cmd.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = Ngay_ct2;
                StartUp.dsdongct70 = Sql.ExcuteReader(cmd);

                // This step fills the bar and hides the window; the report operation queued next
                // runs after it, at the same priority.
                Dispatcher.BeginInvoke(new Action(() => { Set(10); this.Hide(); }), System.Windows.Threading.DispatcherPriority.Background);
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // This nested operation cannot run until the current one yields, which first
                    // happens when a ShowDialog below starts its own message loop, so the window
                    // is fully hidden only once a dialog is open.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Topmost = false;
                        this.Hide();
                    }), System.Windows.Threading.DispatcherPriority.Background);
                    // Translated, title1 lists vouchers marked as saved but not posted to the
                    // general ledger, and title2 the same for the stock ledger. Both titles stay
                    // in Vietnamese for either language and go through SysFunc.Cat_Dau; only the
                    // column layouts switch.
                    if (StartUp.dsUnPost != null && StartUp.dsUnPost.Tables.Count > 0)
                    {
                        string title1 = "Danh sách chứng từ có trạng thái lưu nhưng chưa lưu vào sổ cái";
                        string title2 = "Danh sách chứng từ có trạng thái lưu nhưng chưa lưu vào sổ kho";
                        string fieldBrowse = StartupBase.M_LAN.Equals("V") ? "ma_ct:H=Mã chứng từ; ngay_ct:H=Ngày chứng từ:D; so_ct:H=Số chứng từ; dien_giai:H=Diễn giải:300" : "ma_ct:H=Voucher code; ngay_ct:H=Voucher date; so_ct:H=Voucher no.; dien_giai:H=Description:300";
                        string fieldBrowse2 = StartupBase.M_LAN.Equals("V") ? "ma_ct:H=Mã chứng từ; ngay_ct:H=Ngày chứng từ:D; so_ct:H=Số chứng từ; dien_giai:H=Diễn giải:300; ma_vt:H=Mã vật tư;tk_vt:H=Tk vật tư" : "ma_ct:H=Voucher code; ngay_ct:H=Voucher date; so_ct:H=Voucher no.; dien_giai:H=Description:300; ma_vt:H=Item code;tk_vt:H=Item account";
                        if (StartUp.dsUnPost.Tables[0].Rows.Count > 0)
                        {
                            FormBrowse formBrowse = new FormBrowse(StartupBase.SysObj, StartUp.dsUnPost.Tables[0].DefaultView, fieldBrowse);
                            formBrowse.frmBrw.Title = SysFunc.Cat_Dau(title1);
                            formBrowse.frmBrw.LanguageID = "Smktr_1";
                            formBrowse.ShowDialog();
                        }
                        // The second table is optional; the count check avoids an index error when
                        // the procedure returns only one.
                        if (StartUp.dsUnPost.Tables.Count > 1 && StartUp.dsUnPost.Tables[1].Rows.Count > 0)
                        {
                            FormBrowse formBrowse = new FormBrowse(StartupBase.SysObj, StartUp.dsUnPost.Tables[1].DefaultView, fieldBrowse2);
                            formBrowse.frmBrw.Title = SysFunc.Cat_Dau(title2);
                            formBrowse.frmBrw.LanguageID = "Smktr_2";
                            formBrowse.ShowDialog();
                        }
                    }
                    if (StartUp.dsdongct70 != null && StartUp.dsdongct70.Tables.Count > 0)
                    {
                        // Lists vouchers whose number of detail lines differs from the stock
                        // ledger (ct70).
                        string title1 = "Danh sách chứng từ có số dòng chi tiết khác với sổ kho (ct70)";
                        string fieldBrowse = StartupBase.M_LAN.Equals("V") ? "stt:45:h=Stt:FL;ngay_ct:80:h=Ngày c.từ:FL:D;so_ct:85:h=Số c.từ:S=Tổng cộng&HC:FL:HR;dien_giai:250:h=Diễn giải;ma_qs:100:h=Quyển c.từ;ma_ct:80:h=Mã c.từ;ma_dvcs:100:h=Mã ĐVCS" :
                            "stt:45:h=No.:FL;ngay_ct:80:h=Voucher date:FL:D;so_ct:85:h=Voucher no.:S=Total&HC:FL:HR;dien_giai:250:h=Descript;ma_qs:100:h=Book code;ma_ct:80:h=Voucher code;ma_dvcs:100:h=Unit code";
                        if (StartUp.dsdongct70.Tables[0].Rows.Count > 0)
                        {
                            FormBrowse formBrowse = new FormBrowse(StartupBase.SysObj, StartUp.dsdongct70.Tables[0].DefaultView, fieldBrowse);
                            formBrowse.frmBrw.Title = SysFunc.Cat_Dau(title1);
                            formBrowse.frmBrw.LanguageID = "Smktr_15";
                            formBrowse.ShowDialog();
                        }
                    }
                    // Each table in dsChrErr is treated as one list with problem characters; all
                    // of them are flattened into the three-column final table so one dialog shows
                    // them together.
                    if (StartUp.dsChrErr != null && StartUp.dsChrErr.Tables.Count > 0)
                    {
                        DataTable final = new DataTable();
                        final.Columns.Add("name", typeof(string));
                        final.Columns.Add("code", typeof(string));
                        final.Columns.Add("value", typeof(string));

                        DataSet dsDm = null;
                        // Only dmdm rows with a non-empty table_name are loaded, since
                        // convertToTable matches on that column.
                        SqlCommand cmdDm = new SqlCommand("select nhom_dm,ma_dm,table_name,field,field2,full_field,full_field2,title2 from dmdm where isnull(table_name,'') != ''");
                        dsDm = Sql.ExcuteReader(cmdDm);
                        if (dsDm != null && dsDm.Tables.Count > 0)
                        {
                            if (dsDm.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataTable dtS in StartUp.dsChrErr.Tables)
                                {
                                    // Empty tables are skipped because convertToTable reads the
                                    // first row of its input without a check.
                                    if (dtS.Rows.Count > 0) convertToTable(final, dtS, dsDm);
                                }
                                if (final.Rows.Count > 0)
                                {
                                    string title1 = StartupBase.M_LAN.Equals("V") ? "Danh sách danh mục chứa ký tự đặc biệt" : "List of categories that contain special characters";
                                    string fieldBrowse = StartupBase.M_LAN.Equals("V") ? "name:250:H=Danh mục;code:100:H=Mã;value:H=Diễn giải:250" : "name:250:H=List;code:100:H=Code;value:H=Description:250";
                                    FormBrowse formBrowse = new FormBrowse(StartupBase.SysObj, final.DefaultView, fieldBrowse);
                                    formBrowse.frmBrw.Title = SysFunc.Cat_Dau(title1);
                                    formBrowse.frmBrw.LanguageID = "Smktr_3";
                                    formBrowse.ShowDialog();
                                }
                            }
                        }
                    }
                    if (StartUp.dsDefaultValueCT != null && StartUp.dsDefaultValueCT.Tables.Count > 0)
                    {
                        string title1 = StartupBase.M_LAN.Equals("V") ? "Danh sách chứng từ có giá trị không xác định (null), giá trị mặc định không đúng" : "List of voucher has a different value than the default value";
                        string fieldBrowse = StartupBase.M_LAN.Equals("V") ? "ma_ct:80:H=Mã c.từ;ngay_ct:86:H=Ngày c.từ:D;ma_qs:100:h=Quyển c.từ;so_ct:85:H=Số chứng từ:HR;dien_giai:H=Tên trường:250;table_name:H=Tên bảng:100" : "ma_ct:80:H=Voucher code; ngay_ct:86:H=Voucher date:D;ma_qs:100:h=Book code; so_ct:85:H=Voucher no.:HR; dien_giai:H=Field name:250;table_name:H=Table:100";

                        // Renaming type_name to ma_ct lets the browse layout show it under the
                        // voucher-code header; the column must exist, because Columns["type_name"]
                        // returns null when it does not.
                        StartUp.dsDefaultValueCT.Tables[0].Columns["type_name"].ColumnName = "ma_ct";
                        // Fills the dien_giai column that the layout shows as the field name.
                        addNewDescription(StartUp.dsDefaultValueCT.Tables[0]);

                        if (StartUp.dsDefaultValueCT.Tables[0].Rows.Count > 0)
                        {
                            FormBrowse formBrowse = new FormBrowse(StartupBase.SysObj, StartUp.dsDefaultValueCT.Tables[0].DefaultView, fieldBrowse);
                            formBrowse.frmBrw.Title = SysFunc.Cat_Dau(title1);
                            formBrowse.frmBrw.LanguageID = "Smktr_4";
                            formBrowse.ShowDialog();
                        }
                    }

                    if (StartUp.dsDefaultValueDM != null && StartUp.dsDefaultValueDM.Tables.Count > 0)
                    {
                        string title1 = StartupBase.M_LAN.Equals("V") ? "Danh sách danh mục có giá trị không xác định (null), giá trị mặc định không đúng" : "List has null values, incorrect default values";
                        string fieldBrowse = StartupBase.M_LAN.Equals("V") ? "name:250:H=Danh mục; value:100:H=Mã; des:H=Tên trường:250;table_name:H=Tên bảng:100" : "name:250:H=List; value:100:H=Code; des:H=Field name:250;table_name:H=Table:100";

                        DataTable final2 = new DataTable();
                        final2.Columns.Add("name", typeof(string));
                        final2.Columns.Add("value", typeof(string));
                        final2.Columns.Add("des", typeof(string));
                        final2.Columns.Add("table_name", typeof(string));

                        DataSet dsDm = null;
                        // Unlike the query for special characters, this one also loads ten_dm,
                        // which convertToTableDM uses as the Vietnamese list name.
                        SqlCommand cmdDm = new SqlCommand("select nhom_dm,ma_dm,ten_dm,table_name,field,field2,full_field,full_field2,title2 from dmdm where isnull(table_name,'') != ''");
                        dsDm = Sql.ExcuteReader(cmdDm);

                        if (dsDm != null && dsDm.Tables.Count > 0)
                        {
                            if (dsDm.Tables[0].Rows.Count > 0)
                            {
                                // Only the first table of the DM result is converted into final2.
                                if (StartUp.dsDefaultValueDM.Tables[0].Rows.Count > 0) convertToTableDM(final2, StartUp.dsDefaultValueDM.Tables[0], dsDm);

                                if (final2.Rows.Count > 0)
                                {
                                    FormBrowse formBrowse = new FormBrowse(StartupBase.SysObj, final2.DefaultView, fieldBrowse);
                                    formBrowse.frmBrw.Title = SysFunc.Cat_Dau(title1);
                                    formBrowse.frmBrw.LanguageID = "Smktr_5";
                                    formBrowse.ShowDialog();
                                }
                            }
                        }
                    }

                    // Each known code in tb adds one line to sMsg that starts with a newline;
                    // codes not listed and zero counts add nothing. For example, PHCT=2 and DUP=1
                    // give two lines, and Substring(1) below removes the leading newline before
                    // display.
                    string sMsg = "";
                    int count = 0;
                    foreach (DataRow drR in tb.Rows)
                    {
                        switch (drR["ma"].ToString().Trim().ToUpper())
                        {
                            case "PHCT":
                                // The unboxing cast needs a non-null Int32 in count, which the
                                // typed column in tb supplies for every merged row that has a
                                // value.
                                count = (int)drR["count"];
                                if (count > 0)
                                {
                                    sMsg += StartupBase.M_LAN == "V" ? string.Format("\nCó {0} chứng từ có trong báo cáo nhưng không có trong chứng từ gốc.", count) : string.Format("\nThere as {0} voucher(s) presented on report without original voucher.", count);
                                }
                                break;
                            case "SOPH":
                                count = (int)drR["count"];
                                if (count > 0)
                                {
                                    sMsg += StartupBase.M_LAN == "V" ? string.Format("\nCó {0} chứng từ có ở thông tin chi tiết nhưng không có ở thông tin chung và ngược lại.", count) : string.Format("\nThere as {0} voucher(s) appearing in detail informations, not appearing in general informations and vice versa.", count);
                                }
                                break;
                            case "NDC":
                                count = (int)drR["count"];
                                if (count > 0)
                                {
                                    sMsg += StartupBase.M_LAN == "V" ? string.Format("\nCó {0} chứng từ nhập điều chuyển mà không có xuất điều chuyển.", count) : string.Format("\nThere as {0} stock transfer in vouchers without stock transfer out.", count);
                                }
                                break;
                            case "PK3":
                                count = (int)drR["count"];
                                if (count > 0)
                                {
                                    sMsg += StartupBase.M_LAN == "V" ? string.Format("\nCó {0} chứng từ kết chuyển không hợp lệ.", count) : string.Format("\nThere as {0} irregular posting difference entries.", count);
                                }
                                break;
                            case "DUP":
                                count = (int)drR["count"];
                                if (count > 0)
                                {
                                    sMsg += StartupBase.M_LAN == "V" ? string.Format("\nCó {0} bản ghi trùng trong các tệp danh mục.", count) : string.Format("\nThere as {0} duplicate records in list files.", count);
                                }
                                break;
                            default:
                                break;
                        }
                    }

                    this.Activate();

                    if (sMsg.Length > 0)
                        ExMessageBox.Show(300, sMsg.Substring(1), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    else
                    {
                        // Translated, "all figures are in sync" is shown only when no summary line
                        // was built and dsUnPost exists with an empty first table and no second
                        // table or an empty one.
                        if (StartUp.dsUnPost != null && StartUp.dsUnPost.Tables.Count > 0 && StartUp.dsUnPost.Tables[0].Rows.Count == 0 && (StartUp.dsUnPost.Tables.Count < 2 || StartUp.dsUnPost.Tables[1].Rows.Count == 0)) ExMessageBox.Show(301, "Các số liệu đều đồng bộ.", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    // Translated, "done" is shown in every case, and then the whole application is
                    // shut down.
                    ExMessageBox.Show(445, "Đã thực hiện xong.", MessageBoxButton.OK, MessageBoxImage.Asterisk);


                    Application.Current.Shutdown();
                }), System.Windows.Threading.DispatcherPriority.Background);
            });
            // The thread is created without IsBackground, so it is a foreground thread and the
            // process stays alive until it finishes.
            foo.Start();
        }
        /// <summary>
        /// Builds one output row per default-value problem whose type_name matches a dmdm ma_dm:
        /// list name, key_name, "column_name [value]" and table_name. Rows with no matching ma_dm
        /// are dropped.
        /// </summary>
        private void convertToTableDM(DataTable source, DataTable data, DataSet dsDm)
        {
            foreach (DataRow row in data.Rows)
            {
                var query = dsDm.Tables[0].Select().Where(x => x["ma_dm"].ToString().Trim().Equals(row["type_name"].ToString().Trim())).ToList();
                if (query.Count > 0)
                {
                    string title = string.Empty;
                    string dm = string.Empty;

                    // Vietnamese uses ten_dm directly; English looks for a title2 prefix by ma_dm
                    // and falls back to ten_dm when none is found.
                    if (StartupBase.M_LAN.Equals("V")) dm = query[0]["ten_dm"].ToString().Trim();
                    else
                    {
                        dm = getListNameEng(dsDm, query[0]["ma_dm"].ToString().Trim(), "ma_dm");
                        if (string.IsNullOrEmpty(dm)) dm = query[0]["ten_dm"].ToString().Trim();
                    }

                    string detail = string.Empty;
                    detail = row["column_name"].ToString().Trim() + " [" + row["value"].ToString().Trim() + "]";
                    source.Rows.Add(new object[] { dm, row["key_name"].ToString().Trim(), detail, row["table_name"].ToString().Trim() });
                }
            }
        }

        /// <summary>
        /// Turns one table of special-character results into rows of (list name, code,
        /// description), with the list chosen by matching the first row's table_name against dmdm.
        /// The caller must pass a table with at least one row.
        /// </summary>
        private void convertToTable(DataTable source, DataTable data, DataSet dsDm)
        {
            var query = dsDm.Tables[0].Select().Where(x => x["table_name"].ToString().Trim().Equals(data.Rows[0]["table_name"].ToString().Trim())).ToList();
            if (query.Count > 0)
            {
                string title = string.Empty;
                string dm = string.Empty;
                if (StartupBase.M_LAN.Equals("V")) dm = data.Rows[0]["ten_dm"].ToString().Trim();
                else
                {
                    dm = getListNameEng(dsDm, data.Rows[0]["table_name"].ToString().Trim());
                    if (string.IsNullOrEmpty(dm)) dm = data.Rows[0]["ten_dm"].ToString().Trim();
                }

                // From column 3 onward the columns come in pairs: column i holds a field value and
                // column i+1 the offending character or code, so i+1 must exist for each pair.
                // With 7 columns, i is 3 and then 5, covering pairs 3/4 and 5/6. Output is grouped
                // by column pair first, then by row.
                for (int i = 3; i < data.Columns.Count; i += 2)
                {
                    foreach (DataRow row in data.Rows)
                    {

                        // The row's type only changes the wording: "ASCII" rows say the value
                        // contains an ASCII code, all others say it contains a symbol. Only the
                        // ASCII branch trims the reported character.
                        if (row["type"].ToString().Trim().Equals("ASCII"))
                        {
                            if (!string.IsNullOrEmpty(row[i + 1].ToString()))
                            {
                                // The header for column i comes from the matched dmdm row's field
                                // layout, followed by the bracketed value. The code written to the
                                // output is always row[3], the first paired value column.
                                title = getFieldBrowseName(query[0], data.Columns[i].ColumnName.Trim()) + " [" + row[i].ToString().Trim() + "] ";
                                title += (StartupBase.M_LAN.Equals("V") ? "chứa mã ASCII " : "contain ASCII code ") + "[" + row[i + 1].ToString().Trim() + "]";
                                source.Rows.Add(new object[] { dm, row[3].ToString(), title });
                            }
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(row[i + 1].ToString()))
                            {
                                title = getFieldBrowseName(query[0], data.Columns[i].ColumnName.Trim()) + " [" + row[i].ToString().Trim() + "] ";
                                title += (StartupBase.M_LAN.Equals("V") ? "chứa ký tự đặc biệt " : "contain symbol ") + "[" + row[i + 1].ToString() + "]";
                                source.Rows.Add(new object[] { dm, row[3].ToString(), title });
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the part of the first matching non-empty title2 before its first period, for
        /// example "Customers.x" gives "Customers". It returns empty when no row matches, and the
        /// title2 must contain a period, because IndexOf returning -1 makes Substring throw.
        /// </summary>
        private string getListNameEng(DataSet ds, string tName)
        {
            string sResult = string.Empty;
            var query = ds.Tables[0].Select().Where(x => x["table_name"].ToString().Trim().Equals(tName) && !string.IsNullOrEmpty(x["title2"].ToString().Trim())).ToList();
            if (query.Count > 0)
            {
                string title2 = query[0]["title2"].ToString().Trim();
                sResult = title2.Substring(0, title2.IndexOf("."));
            }
            return sResult;
        }

        /// <summary>
        /// Same as the overload above, but matches tName against the given column instead of
        /// table_name.
        /// </summary>
        private string getListNameEng(DataSet ds, string tName, string colName)
        {
            string sResult = string.Empty;
            var query = ds.Tables[0].Select().Where(x => x[colName].ToString().Trim().Equals(tName) && !string.IsNullOrEmpty(x["title2"].ToString().Trim())).ToList();
            if (query.Count > 0)
            {
                string title2 = query[0]["title2"].ToString().Trim();
                sResult = title2.Substring(0, title2.IndexOf("."));
            }
            return sResult;
        }

        /// <summary>
        /// Picks the Vietnamese (field, full_field) or English (field2, full_field2) layout strings
        /// and returns the first non-empty header found for colName, trying the short layout before
        /// the full one.
        /// </summary>
        private string getFieldBrowseName(DataRow row, string colName)
        {
            string sResult = string.Empty;
            List<string> fieldStr = new List<string>();

            if (StartupBase.M_LAN.Equals("V"))
            {
                fieldStr.Add(row["field"].ToString().Trim());
                fieldStr.Add(row["full_field"].ToString().Trim());
            }
            else
            {
                fieldStr.Add(row["field2"].ToString().Trim());
                fieldStr.Add(row["full_field2"].ToString().Trim());
            }

            if (fieldStr.Count > 0)
            {
                foreach (string str in fieldStr)
                {
                    // Layout strings are ';'-separated entries of ':'-separated parts.
                    sResult = getFieldBrowseName(str.Split(';'), colName);
                    if (!string.IsNullOrEmpty(sResult))
                    {
                        break;
                    }
                }
            }

            return sResult;
        }

        /// <summary>
        /// Returns the header text of the entry whose first ':' part equals colName exactly
        /// (case-sensitive, with no trimming), or empty if none matches. For "ma_kh:80:h=Customer
        /// code" and colName "ma_kh" the result is "Customer code".
        /// </summary>
        private string getFieldBrowseName(string[] field, string colName)
        {
            string sResult = string.Empty;
            foreach (string str in field)
            {
                string[] sAr = str.Split(':');
                if (sAr[0].Equals(colName))
                {
                    foreach (string str1 in sAr)
                    {
                        // Only parts starting with lowercase "h=" count, and a later one in the
                        // same entry overwrites an earlier one. The Substring takes everything
                        // after the first '='.
                        if (str1.StartsWith("h=")) sResult = str1.Substring(str1.IndexOf("=") + 1, str1.Length - (str1.IndexOf("=") + 1));
                    }
                    // A matching entry without a header does not stop the search; later entries
                    // with the same name are still tried.
                    if (!string.IsNullOrEmpty(sResult))
                    {
                        break;
                    }
                }
            }
            return sResult;
        }

        /// <summary>
        /// Adds dien_giai if it is missing and sets it to "column_name [value]" on every row, so an
        /// empty value gives, for example, "ma_kh []".
        /// </summary>
        private void addNewDescription(DataTable tb)
        {
            if (!tb.Columns.Contains("dien_giai")) tb.Columns.Add("dien_giai", typeof(string));
            foreach (DataRow dr1 in tb.Rows)
            {
                string colN = dr1["column_name"].ToString().Trim();
                dr1["dien_giai"] = colN + " [" + dr1["value"].ToString().Trim() + "]";
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Closing the window alone would not end the program, so Shutdown is called as well.
            this.Close();
            Application.Current.Shutdown();
        }
    }
}
