/*
 * Computes stock average prices for one period and shows progress on three bars: price
 * calculation, price update and difference generation. When option M_GIA_VT is "2" or "3",
 * Form_Loaded reads rows from Pelmetro_getPN and splits the distinct item codes into batches of
 * 50. For each batch it writes the rows to a JSON file and starts Pelmetro_GiaiHePT.exe, chaining
 * batches through doneEvents so that at most ten solver processes run at once. Every finished
 * batch, whether its process exited or SkipBatch reported it, passes through _process_Exited. When
 * the count reaches n, that method uploads prices into dmgiaupload, runs Pelmetro_LV and, by
 * option, store_proc, then shows differences. For any other M_GIA_VT value, one store_proc call
 * does the work, and in both paths database fills run on pool threads while the UI thread steps
 * the bars until shared flags change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Newtonsoft.Json.Linq;
using System.Data;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using Newtonsoft.Json;
using JalroTra;
using LorlaNor;
using SmErrorLib;
using System.Data.SqlClient;
using System.IO;
using System.Diagnostics;

namespace Pelmetro
{
    /// <summary>
    /// Interaction logic for FrmProcess.xaml
    /// </summary>
    public partial class FrmProcess : Form
    {
        /// <summary>
        /// One event per batch, indexed by batch number. _process_Exited sets it when that batch's
        /// solver exits or when SkipBatch marks the batch done, and later batches call WaitOne on
        /// it before they start.
        /// </summary>
        ManualResetEvent[] doneEvents;
        /// <summary>
        /// Distinct item codes that have rows with a non-empty ma_kho in tbPN, in first-seen order.
        /// Batch i takes positions 50*i to 50*i+49.
        /// </summary>
        List<string> _oma_vts = new List<string>();
        /// <summary>
        /// Completion flag shared between a pool thread running a fill and the UI loop that polls
        /// it. It is reset to false before each fill.
        /// </summary>
        bool isSuccess = false;
        /// <summary>
        /// Second result table of Pelmetro_getPN. Each batch filters it and serializes the matching
        /// rows as solver input.
        /// </summary>
        System.Data.DataTable tbPN = null;
        /// <summary>
        /// First result table of Pelmetro_getPN. Each of its rows is uploaded with price 0 before
        /// the solver results are loaded.
        /// </summary>
        System.Data.DataTable tbKhongGia = null;
        /// <summary>
        /// Holds the system option read on load. When it is "1", the final stage also runs
        /// store_proc and merges that procedure's difference tables.
        /// </summary>
        string M_CHCK_KHO_LV = "0";
        /// <summary>
        /// Number of batches reported done. It changes only inside the UI-thread Invoke in
        /// _process_Exited, and the final stage starts when it equals n.
        /// </summary>
        int count = 0;
        /// <summary>
        /// Batch count: the item-code count divided by 50, rounded up.
        /// </summary>
        int n = 0;
        string _ma_vts = "";

        /// <summary>
        /// Status text written into each result label when its step finishes. The constructor swaps
        /// it for English text when the language is not "V".
        /// </summary>
        string hoan_tat = "Hoàn tất";

        /// <summary>
        /// When the language is "V", the window title comes from the command row's "bar" column.
        /// Otherwise it comes from "bar2", and the step labels and completion text switch to
        /// English.
        /// </summary>
        public FrmProcess()
        {
            InitializeComponent();
            LanguageID = "pelmetro_0";
            if (StartupBase.M_LAN.Equals("V"))
            {
                Title = LorlaNor.SysFunc.Cat_Dau(StartUp.drCommandInfo["bar"].ToString());
            }
            else
            {
                Title = LorlaNor.SysFunc.Cat_Dau(StartUp.drCommandInfo["bar2"].ToString());
                hoan_tat = "Completed";
                txtTinhgia.Text = "Calculate average cost";
                txtUpdatePX.Text = "Update average cost";
                txtTaoCL.Text = "Generate difference";
            }


        }
        /// <summary>
        /// Reads the option that controls the extra store_proc run, then queues the whole
        /// calculation on the dispatcher and chooses between the solver-batch path and the
        /// single-procedure path.
        /// </summary>
        void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // This is read once on load and decides later whether store_proc runs a second time
            // after Pelmetro_LV.
            M_CHCK_KHO_LV = StartupBase.SysObj.GetOption("M_CHCK_KHO_LV").ToString();
            // The run is queued rather than run inline, so Form_Loaded returns first. Everything
            // in it still runs on the UI thread, apart from the work items it queues.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                txtResultTinhgia.Text = "0%";
                txtResultTaoCL.Text = "";

                int _time;
                int _stt;
                int k;
                int _j;
                int _maxProcess;
                // trường hợp giá 2 và giá 3 thì tạo chương trình con để giải hệ phương trình tuyến tính.
                if (StartupBase.SysObj.GetOption("M_GIA_VT").ToString().Equals("2") || StartupBase.SysObj.GetOption("M_GIA_VT").ToString().Equals("3"))
                {

                    int _index1 = -1;
                    string xuat_he = StartUp.drCommandInfo["parameter"].ToString().Trim();
                    // trường hợp tính giá trung bình theo phương pháp giá trung bình ko xuất hệ
                    xuat_he = "1";

                    // kiểm tra tbPN xem có rows hay ko, nếu ko có thì tạo cl cho tbKhongGia

                    SqlConnection conn = new SqlConnection(StartupBase.SysObj.M_ConnectString + ";Connect Timeout=900000");
                    conn.Open();
                    // The same period and year are passed as both start and end, so the query
                    // covers only period _ky1 of year _nam1.
                    SqlCommand cmd = new SqlCommand("Pelmetro_getPN");
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add("@Period1", SqlDbType.Int).Value = StartUp._ky1;
                    cmd.Parameters.Add("@Year1", SqlDbType.Int).Value = StartUp._nam1;
                    cmd.Parameters.Add("@Period2", SqlDbType.Int).Value = StartUp._ky1;
                    cmd.Parameters.Add("@Year2", SqlDbType.Int).Value = StartUp._nam1;
                    cmd.Parameters.Add("@Ma_kho", SqlDbType.VarChar).Value = StartUp._ma_kho;
                    cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = StartUp._ma_dvcs;
                    cmd.Parameters.Add("@Ma_vv", SqlDbType.VarChar).Value = StartUp._ma_vv;
                    cmd.Parameters.Add("@Ma_lot", SqlDbType.VarChar).Value = StartUp._ma_lot;
                    cmd.Parameters.Add("@Ma_vt", SqlDbType.VarChar).Value = StartUp._ma_vt;
                    cmd.Parameters.Add("@Tk_vt", SqlDbType.VarChar).Value = StartUp._tk_vt;
                    cmd.Parameters.Add("@Nh_vt1", SqlDbType.VarChar).Value = StartUp._nh_vt1;
                    cmd.Parameters.Add("@Nh_vt2", SqlDbType.VarChar).Value = StartUp._nh_vt2;
                    cmd.Parameters.Add("@Nh_vt3", SqlDbType.VarChar).Value = StartUp._nh_vt3;

                    cmd.Connection = conn;
                    cmd.CommandTimeout = 900000;
                    string chk_sql = StartupBase.SysObj.SqlString(cmd);

                    SqlDataAdapter da = new SqlDataAdapter(cmd);

                    // chỗ này có cho chạy trong thread thì ở dưới mới cho nó chạy trong thread.
                    isSuccess = false;
                    DataSet ds = new DataSet();

                    // This fill runs on the UI thread and blocks it until the procedure returns.
                    // The procedure must return at least two tables: table 0 goes to tbKhongGia
                    // and table 1 to tbPN.
                    da.Fill(ds);
                    tbKhongGia = ds.Tables[0];
                    tbPN = ds.Tables[1];
                    conn.Close();

                    // With no rows in either table there is nothing to price, so the app shows the
                    // completion message and shuts down the whole application, not just this
                    // window. With rows only in tbKhongGia, those rows are merged into tbPN so the
                    // batching below still sees them.
                    if (tbPN.Rows.Count == 0)
                    {
                        if (tbKhongGia.Rows.Count == 0)
                        {
                            // chương trình đã thực hiện xong!
                            JalroTra.ExMessageBox.Show(1540, StartupBase.SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            Application.Current.Shutdown();
                            return;
                        }
                        // tbPN keeps its own schema here: MissingSchemaAction.Ignore drops any
                        // tbKhongGia column that tbPN lacks.
                        tbPN.Merge(tbKhongGia, true, MissingSchemaAction.Ignore);

                    }

                    int round_gia = Convert.ToInt16(JalroTra.StartupBase.SysObj.GetSysVar("M_ROUND_GIA"));
                    int round_gia_nt = Convert.ToInt16(JalroTra.StartupBase.SysObj.GetSysVar("M_ROUND_GIA_NT"));
                    isSuccess = false;


                    // Lấy ra các mã vật tư có phát sinh phiếu nhập....để giải hệ phương trinh riêng theo từng mã vật tư....
                    _oma_vts = tbPN.AsEnumerable().Where(a => a.Field<string>("ma_kho").ToString().Trim() != "")
                               .Select(x => x.Field<string>("ma_vt")).Distinct().ToList();

                    _ma_vts = string.Join(",", _oma_vts.ToArray());


                    // trường hợp tách riêng mỗi chương__trinh con cho hệ phương trình tuyến tính của mỗi mã vật tư....
                    _maxProcess = 10; // số du an toan phan ung nhanh...
                    int _n = 50; // lay 50 mã vat tu trong 1 lan chay-vi neu 2 mã vat tu ko giai dc thi du an ko chay... ((bi loi asynnc ben vb)...)
                    _index1 = -1;
                    Console.WriteLine("Tính giá dc lòng vòng cho từng vat tu: {0}", DateTime.Now.ToString());

                    // Rounds up. For example, 237 codes give 237/50 = 4, plus 1 for the remaining
                    // 37, so n = 5; 200 codes give exactly 4.
                    n = (_oma_vts.Count / _n) + (_oma_vts.Count % _n == 0 ? 0 : 1);
                    // The bar counts finished batches and moves one step per _process_Exited call.
                    PBarTinhgia.Maximum = n;
                    doneEvents = new ManualResetEvent[n];
                    // Removes results left by an earlier run for the same year and period, so the
                    // final stage reads only this run's files. The folder name is _nam1 and _ky1
                    // written one after the other, and any error is ignored.
                    try
                    {
                        if (Directory.Exists(Path.GetTempPath() + "\\pelmetroLV\\Result\\" + StartUp._nam1.ToString() + StartUp._ky1.ToString() + "\\"))
                        {
                            Directory.Delete(Path.GetTempPath() + "\\pelmetroLV\\Result\\" + StartUp._nam1.ToString() + StartUp._ky1.ToString() + "\\", true);
                        }
                    }
                    catch (Exception ex)
                    {
                    
                    }

                    // _j counts queued batches and is incremented once per inner pass, so it
                    // always equals index. The offset index + 49*_j + k therefore reduces to
                    // 50*index + k.
                    _j = 0;
                    // Runs n/10 full rounds of ten batches. With n = 23 that is rounds 0 and 1,
                    // covering batches 0 to 19; with n below 10 no round runs at all.
                    for (_time = 0; _time < n / _maxProcess; _time++)
                    {
                        // The lambda captures these copies because _time and _stt are declared
                        // outside the loops and would have moved on by the time the work item
                        // runs.
                        int time = _time;

                        for (_stt = 0; _stt < _maxProcess; _stt++)
                        {
                            int stt = _stt;
                            int index = _time * _maxProcess + _stt;
                            // After the rounds, _index1 holds the last batch number queued here,
                            // or stays -1 when no round ran. The remainder loop starts right after
                            // it.
                            _index1 = index;
                            string[] ma_vts = new string[_n];
                            string lst_vt = "";
                            String conditionVT = "";
                            // Fills the batch's 50 slots. For index 3 it takes codes 150 to 199;
                            // slots past the end of the list are left as empty strings.
                            for (k = 0; k < _n; k++)
                            {
                                if (index + (_n - 1) * _j + k < _oma_vts.Count)
                                {
                                    ma_vts[k] = _oma_vts[index + (_n - 1) * _j + k];
                                    lst_vt = lst_vt + ";" + ma_vts[k].Trim();
                                    // Builds a DataTable.Select IN list with single quotes
                                    // doubled, so codes A'B and C give ('A''B','C').
                                    conditionVT = conditionVT + "," + "'" + ma_vts[k].Trim().Replace("'", "''") + "'";
                                }
                                else
                                {
                                    ma_vts[k] = "";
                                }
                            }
                            // remove first character( do khởi tạo rỗng ở đầu )
                            lst_vt = lst_vt.Substring(1);
                            conditionVT = "(" + conditionVT.Substring(1) + ")";
                            // The event is created before the work item is queued. Any batch that
                            // later waits on this index was queued after it, so the event already
                            // exists.
                            doneEvents[index] = new ManualResetEvent(false);
                            // Each batch runs as a pool work item so the loop can queue all of
                            // them at once. The blocking waits happen inside the work items, not
                            // on the UI thread.
                            ThreadPool.QueueUserWorkItem(new WaitCallback((s) =>
                            {
                                bool started = false;
                                try
                                {

                                    // Chains each slot across rounds. For example, batch 23 (round
                                    // 2, slot 3) waits for batch 13 to finish, which caps the
                                    // parallel solvers in this part at ten.
                                    if (time > 0)
                                    {
                                        doneEvents[(time - 1) * _maxProcess + stt].WaitOne();
                                    }

                                    // Runs on a pool thread against the shared tbPN. It selects
                                    // this batch's rows that have a non-empty ma_kho.
                                    var drs = tbPN.Select("ma_kho <> '' AND ma_vt IN " + conditionVT);

                                    // If no rows match, no solver is started and the finally
                                    // block below marks this batch as done.
                                    if (drs.Length > 0)
                                    {

                                        // Each row becomes a map from column name to value, so the
                                        // list serializes as a JSON array of objects.
                                        List<Dictionary<string, object>> row = new List<Dictionary<string, object>>();
                                        Dictionary<string, object> dict;

                                        foreach (DataRow dr in drs)
                                        {
                                            dict = new Dictionary<string, object>();

                                            foreach (DataColumn col in tbPN.Columns)
                                            {
                                                dict.Add(col.ColumnName, dr[col]);
                                            }
                                            row.Add(dict);
                                        }

                                        var cursTypes = JsonConvert.SerializeObject(row);

                                        if (!Directory.Exists(Path.GetTempPath() + "\\pelmetroLV\\" + StartUp._nam1.ToString() + StartUp._ky1.ToString() + "\\"))
                                        {
                                            Directory.CreateDirectory(Path.GetTempPath() + "\\pelmetroLV\\" + StartUp._nam1.ToString() + StartUp._ky1.ToString() + "\\");
                                        }
                                        // The input file is named after the batch's first code:
                                        // "/" becomes "$" and "?" becomes "~" before
                                        // ChangeToASCII. The same derived name is passed as the
                                        // seventh argument.
                                        File.WriteAllText(Path.GetTempPath() + "\\pelmetroLV\\" + StartUp._nam1.ToString() + StartUp._ky1.ToString() + "\\" + StartUp.ChangeToASCII(ma_vts[0].Replace("/", "$").Replace("?", "~"), false) + ".json", cursTypes);
                                        
                                        xuat_he = "0";
                                        Process _process = new Process();
                                        _process.Exited += new EventHandler(_process_Exited);


                                        // Nine quoted values separated by spaces: code list,
                                        // machine name, this process id, year, period, batch
                                        // index, file name, xuat_he and "0". _process_Exited reads
                                        // the batch index back from this string, so the index must
                                        // stay in sixth place.
                                        _process.StartInfo.Arguments = "\"" + lst_vt + "\" \""
                                            + Environment.MachineName + "\" \""
                                            + Process.GetCurrentProcess().Id.ToString() + "\" \""
                                            + StartUp._nam1.ToString() + "\" \""
                                            + StartUp._ky1.ToString() + "\" \""
                                            + index.ToString() + "\" \""
                                            + StartUp.ChangeToASCII(ma_vts[0].ToString().Replace("/", "$").Replace("?", "~"), false) + "\" \""
                                            + xuat_he + "\" \""
                                            + "0" + "\"";
                                        _process.StartInfo.FileName = StartupBase.SysObj.M_StartUp_Path + "Pelmetro_GiaiHePT.exe";
                                        // Without EnableRaisingEvents the Exited handler would not
                                        // fire, so the batch's event would stay unset and count
                                        // would not reach n.
                                        _process.EnableRaisingEvents = true;
                                        _process.Start();
                                        started = true;

                                    }

                                }
                                catch (Exception ex)
                                {

                                    // The error is shown in a message box, and the finally block
                                    // still counts the batch.
                                    MessageBox.Show(string.Format("{0}, {1}", "loi thread", ex.Message));

                                }
                                finally
                                {
                                    // started becomes true only after Start returns. A batch with
                                    // no matching rows, or one that threw, is therefore counted
                                    // through SkipBatch, so count can still reach n.
                                    if (!started)
                                    {
                                        SkipBatch(index);
                                    }
                                }
                            }));
                            _j++;
                        }
                    }
                    // The remainder loop continues both the batch number and the queued count from
                    // where the rounds stopped, so the offset is again 50*index + k.
                    var _j1 = _j;
                    // Queues batches _index1+1 to n-1, which are fewer than ten. With n = 23 these
                    // are batches 20, 21 and 22; with n = 5 they are all of 0 to 4.
                    for (_stt = _index1 + 1; _stt < n; _stt++)
                    {
                        int index = _stt;
                        string[] ma_vts = new string[_n];
                        string lst_vt = "";
                        string conditionVT = "";
                        for (k = 0; k < _n; k++)
                        {
                            if (index + (_n - 1) * _j1 + k < _oma_vts.Count)
                            {
                                ma_vts[k] = _oma_vts[index + (_n - 1) * _j1 + k];
                                lst_vt = lst_vt + ";" + ma_vts[k];
                                conditionVT = conditionVT + "," + "'" + ma_vts[k].Replace("'", "''") + "'";
                            }
                            else
                            {
                                ma_vts[k] = "";
                            }
                        }
                        lst_vt = lst_vt.Substring(1);
                        conditionVT = "(" + conditionVT.Substring(1) + ")";
                        doneEvents[index] = new ManualResetEvent(false);
                        ThreadPool.QueueUserWorkItem(new WaitCallback((s) =>
                        {
                            bool started = false;
                            try
                            {
                                // Each remainder batch waits for every batch from the rounds, so
                                // none starts until batches 0 to _index1 have all exited or been
                                // skipped. When _index1 is -1 the loop waits on nothing.
                                for (int i1 = 0; i1 <= _index1; i1++)
                                {
                                    doneEvents[i1].WaitOne();
                                }

                                var drs = tbPN.Select("ma_kho <> '' AND ma_vt IN " + conditionVT);
                                
                                if (drs.Length > 0)
                                {
                                    List<Dictionary<string, object>> row = new List<Dictionary<string, object>>();
                                    Dictionary<string, object> dict;

                                    foreach (DataRow dr in drs)
                                    {
                                        dict = new Dictionary<string, object>();

                                        foreach (DataColumn col in tbPN.Columns)
                                        {
                                            dict.Add(col.ColumnName, dr[col]);
                                        }
                                        row.Add(dict);
                                    }

                                    var cursTypes = JsonConvert.SerializeObject(row);

                                    if (!Directory.Exists(Path.GetTempPath() + "\\pelmetroLV\\" + StartUp._nam1.ToString() + StartUp._ky1.ToString() + "\\"))
                                    {
                                        Directory.CreateDirectory(Path.GetTempPath() + "\\pelmetroLV\\" + StartUp._nam1.ToString() + StartUp._ky1.ToString() + "\\");
                                    }
                                    File.WriteAllText(Path.GetTempPath() + "\\pelmetroLV\\" + StartUp._nam1.ToString() + StartUp._ky1.ToString() + "\\" + StartUp.ChangeToASCII(ma_vts[0].Replace("/", "$").Replace("?", "~"), false) + ".json", cursTypes);
                                    
                                    // xuat_he becomes "1" when _ma_vt is anything other than "%",
                                    // otherwise "0". It is passed as the eighth argument.
                                    if (StartUp._ma_vt != "%")
                                    {
                                        xuat_he = "1";
                                    }
                                    else
                                    {
                                        xuat_he = "0";
                                    }
                                    Process _process = new Process();
                                    _process.Exited += new EventHandler(_process_Exited);


                                    _process.StartInfo.Arguments = "\"" + lst_vt + "\" \""
                                        + Environment.MachineName + "\" \""
                                        + Process.GetCurrentProcess().Id.ToString() + "\" \""
                                        + StartUp._nam1.ToString() + "\" \""
                                        + StartUp._ky1.ToString() + "\" \""
                                        + index.ToString() + "\" \""
                                        + StartUp.ChangeToASCII(ma_vts[0].ToString().Replace("/", "$").Replace("?", "~"), false) + "\" \""
                                        + xuat_he + "\" \""
                                        + "0" + "\"";
                                    _process.StartInfo.FileName = StartupBase.SysObj.M_StartUp_Path + "Pelmetro_GiaiHePT.exe";
                                    _process.EnableRaisingEvents = true;
                                    _process.Start();
                                    started = true;

                                }
                            }
                            catch (Exception ex)
                            {

                                MessageBox.Show(string.Format("{0}, {1}", "loi thread", ex.Message));

                            }
                            finally
                            {
                                if (!started)
                                {
                                    SkipBatch(index);
                                }
                            }

                        }));
                        _j1++;
                    }
                }
                else // TH 1, 9
                {


                    // This branch runs the configured store_proc once. Since it reports no real
                    // progress, the bar gets a large maximum and is stepped while the fill runs.
                    PBarTinhgia.Maximum = 60000;

                    SqlConnection conn = new SqlConnection(StartupBase.SysObj.M_ConnectString + ";Connect Timeout=900000");
                    conn.Open();
                    // The procedure name comes from the command row. The final stage of the batch
                    // path reuses this same parameter set for its optional second call.
                    SqlCommand cmd = new SqlCommand(StartUp.drCommandInfo["store_proc"].ToString());
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Connection = conn;
                    cmd.Parameters.Add("@Period1", SqlDbType.Int).Value = StartUp._ky1;
                    cmd.Parameters.Add("@Year1", SqlDbType.Int).Value = StartUp._nam1;
                    cmd.Parameters.Add("@Period2", SqlDbType.Int).Value = StartUp._ky1;
                    cmd.Parameters.Add("@Year2", SqlDbType.Int).Value = StartUp._nam1;
                    cmd.Parameters.Add("@Ma_kho", SqlDbType.VarChar).Value = StartUp._ma_kho;
                    cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = StartUp._ma_dvcs;
                    cmd.Parameters.Add("@Ma_vt", SqlDbType.VarChar).Value = StartUp._ma_vt;
                    cmd.Parameters.Add("@Ma_vv", SqlDbType.VarChar).Value = StartUp._ma_vv;
                    cmd.Parameters.Add("@Ma_lot", SqlDbType.VarChar).Value = StartUp._ma_lot;
                    cmd.Parameters.Add("@OutMa_vts", SqlDbType.VarChar).Value = _ma_vts;
                    cmd.Parameters.Add("@Tk_vt", SqlDbType.VarChar).Value = StartUp._tk_vt;

                    cmd.Parameters.Add("@Tk_cl_vt_loc", SqlDbType.VarChar).Value = StartUp._tk_cl_vt;

                    cmd.Parameters.Add("@Nh_vt1", SqlDbType.VarChar).Value = StartUp._nh_vt1;
                    cmd.Parameters.Add("@Nh_vt2", SqlDbType.VarChar).Value = StartUp._nh_vt2;
                    cmd.Parameters.Add("@Nh_vt3", SqlDbType.VarChar).Value = StartUp._nh_vt3;
                    cmd.Parameters.Add("@Nh_sc", SqlDbType.VarChar).Value = StartUp._nh_sc;
                    cmd.Parameters.Add("@Dk_cl", SqlDbType.VarChar).Value = StartUp._dk_cl;
                    cmd.Parameters.Add("@Tinh_giatb", SqlDbType.VarChar).Value = StartUp._tinh_giatb;
                    cmd.CommandTimeout = 900000;
                    string chk_sql = StartupBase.SysObj.SqlString(cmd);

                    DataSet ds = new DataSet();
                    SqlDataAdapter da = new SqlDataAdapter(cmd);

                    isSuccess = false;
                    bool isFailed = false;
                    // The fill runs on a pool thread and closes the connection whether it succeeds
                    // or fails. A failure sets isFailed instead of isSuccess.
                    ThreadPool.QueueUserWorkItem(new WaitCallback((s) =>
                    {
                        try
                        {
                            da.Fill(ds);
                            isSuccess = true;
                            conn.Close();
                        }
                        catch (Exception ex)
                        {
                            SmErrorLib.ErrorLog.CatchMessage(ex);
                            conn.Close();
                            isFailed = true;
                        }
                    }));
                    // If the fill throws, isFailed ends this loop.
                    while (!isSuccess && !isFailed)
                    {
                        // Each pass steps the bar by one and shows the percentage; for example, a
                        // value of 30000 out of 60000 shows 50%. The step is invoked on this
                        // thread's dispatcher at Background priority and waited for, so the loop
                        // moves at the dispatcher's pace.
                        if (PBarTinhgia.Value <= 60000)
                        {
                            Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate
                            {
                                try
                                {
                                    PBarTinhgia.Value = PBarTinhgia.Value + 1;
                                    txtResultTinhgia.Text = (LorlaNor.SysFunc.Round(PBarTinhgia.Value * 100.0 / PBarTinhgia.Maximum, 0)).ToString() + "%";
                                }
                                catch (Exception ex)
                                {
                                    SmErrorLib.ErrorLog.CatchMessage(ex);
                                }
                            }));
                        }
                    }

                    // After a failed fill the window stays open without the completion message,
                    // and the error appears only in the error log.
                    if (isFailed)
                    {
                        return;
                    }

                    // The calculation and update steps are marked finished together, since the
                    // single procedure covers both.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        txtResultTinhgia.Text = hoan_tat;
                        PBarTinhgia.Value = PBarTinhgia.Maximum;
                    }));

                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        txtResultUpdatePX.Text = hoan_tat;
                        PBarUpdatePX.Value = PBarUpdatePX.Maximum;
                    }));

                    // With M_TALBEMEX_CL_CK set to "1", the differences come from CallAndShowCL.
                    // Otherwise they are taken from the last result tables, and only when _dk_cl
                    // is not 0.
                    if (StartUp.M_TALBEMEX_CL_CK == "1")
                        StartUp.CallAndShowCL();
                    else
                    {
                        // The differences are the third-to-last and second-to-last tables of the
                        // result; with five tables, those are tables 2 and 3.
                        if(StartUp._dk_cl!=0)
                            StartUp.ShowErrorAndCL(ds.Tables[ds.Tables.Count - 3], ds.Tables[ds.Tables.Count - 2]);
                    }


                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        txtResultTaoCL.Text = hoan_tat;
                        PBarTaoCL.Value = PBarTaoCL.Maximum;
                    }));


                    // Queued after the bar updates, so the completion message follows them, and
                    // the window closes once the message is dismissed.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        JalroTra.ExMessageBox.Show(1540, StartupBase.SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        this.Close();
                    }));





                }

            }));

        }




        /// <summary>
        /// Handles a finished batch, whether its solver exited or SkipBatch reported it. It first
        /// sets that batch's event, which releases any batch waiting on it, then counts the batch
        /// on the UI thread. The call that brings count to n runs the final stage: uploading
        /// prices, running Pelmetro_LV and, by option, store_proc, then showing the differences.
        /// </summary>
        void _process_Exited(object sender, EventArgs e)
        {
            // Splitting the quoted argument string on '"' puts the values at odd positions: 1 is
            // the code list, 3 the machine name, 5 the process id, 7 the year, 9 the period and 11
            // the batch index.
            var arguments = (sender as Process).StartInfo.Arguments.Split('\"');

            // Convert.ToInt16 limits batch numbers to 32767.
            doneEvents[Convert.ToInt16(arguments[11])].Set();
            // Invoke is synchronous, so count++ runs on the UI thread and exits arriving on
            // several pool threads cannot race on it. When count reaches n, the calling thread
            // waits for the whole final stage.
            PBarTinhgia.Dispatcher.Invoke(new Action(() =>
            {
                count++;
                PBarTinhgia.Value = count;
                txtResultTinhgia.Text = LorlaNor.SysFunc.Round(PBarTinhgia.Value * 100.0 / PBarTinhgia.Maximum, 0).ToString() + "%";

                try
                {
                    // Only the exit that makes count equal n goes on, so the final stage runs once
                    // per run.
                    if (count == n)
                    {
                        Dispatcher.BeginInvoke(new Action(() =>
                        {

                            txtResultTinhgia.Text = hoan_tat;
                            PBarTinhgia.Value = PBarTinhgia.Maximum;
                        }));
                        // t update dòng gia_nt....do ton only thì ko tính được giá_nt

                        SqlCommand _cmd = new SqlCommand("SELECT * FROM dmgiaupload WHERE 1 = 0");
                        DataTable _tb = Sql.ExcuteReader(_cmd).Tables[0];
                        int round_gia = Convert.ToInt16(JalroTra.StartupBase.SysObj.GetSysVar("M_ROUND_GIA"));
                        int round_gia_nt = Convert.ToInt16(JalroTra.StartupBase.SysObj.GetSysVar("M_ROUND_GIA_NT"));

                        // giá trị mặc định khi ko tính đc dòng CL...
                        for (int i = 0; i < tbKhongGia.Rows.Count; i++)
                        {
                            DataRow _dr = _tb.NewRow();
                            _dr["nam"] = StartUp._nam1;
                            _dr["ky"] = StartUp._ky1;
                            _dr["ma_kho"] = tbKhongGia.Rows[i]["ma_kho"].ToString();
                            _dr["ma_vt"] = tbKhongGia.Rows[i]["ma_vt"].ToString();
                            _dr["ma_vv"] = tbKhongGia.Rows[i]["ma_vv"].ToString();
                            _dr["lot_nbr"] = tbKhongGia.Rows[i]["lot_nbr"].ToString();
                            _dr["gia"] = 0;
                            _dr["gia_nt"] = 0;
                            // Each row is tagged with the machine name and process id. The same
                            // pair is passed to Pelmetro_LV below, which lets it pick out the rows
                            // from this run.
                            _dr["computername"] = Environment.MachineName;
                            _dr["processid"] = Process.GetCurrentProcess().Id.ToString();

                            _tb.Rows.Add(_dr);
                        }

                        // Uploading and then calling Clear and AcceptChanges empties _tb, so the
                        // next upload sends only new rows.
                        BulkUpload(_tb);

                        _tb.Clear();
                        _tb.AcceptChanges();

                        // doc api json - ghi vào dmgiaupload
                        var files = Directory.GetFiles(Path.GetTempPath() + "\\pelmetroLV\\Result\\" + StartUp._nam1.ToString() + StartUp._ky1.ToString() + "\\");
                        // Each file is uploaded and deleted on its own, so the results reach
                        // dmgiaupload one file at a time.
                        for (int i = 0; i < files.Length; i++)
                        {
                            string uriJsonFile = files[i];
                            DataTable tb = ConvertJSONToDataTable(uriJsonFile);

                            for (int j = 0; j < tb.Rows.Count; j++)
                            {
                                DataRow _dr = _tb.NewRow();
                                _dr["nam"] = StartUp._nam1;
                                _dr["ky"] = StartUp._ky1;
                                _dr["ma_kho"] = tb.Rows[j]["ma_kho"].ToString();
                                _dr["ma_vt"] = tb.Rows[j]["ma_vt"].ToString();
                                _dr["ma_vv"] = tb.Rows[j]["ma_vv"].ToString();
                                _dr["lot_nbr"] = tb.Rows[j]["lot_nbr"].ToString();
                                // Prices are rounded with SysFunc.Round to the digit counts in
                                // system variables M_ROUND_GIA and M_ROUND_GIA_NT. A gia or gia_nt
                                // value that cannot convert makes Convert.ToDecimal throw, which
                                // ends the stage in the outer catch.
                                _dr["gia"] = LorlaNor.SysFunc.Round(Convert.ToDecimal(tb.Rows[j]["gia"]), round_gia);
                                _dr["gia_nt"] = LorlaNor.SysFunc.Round(Convert.ToDecimal(tb.Rows[j]["gia_nt"]), round_gia_nt);
                                _dr["computername"] = Environment.MachineName;
                                _dr["processid"] = Process.GetCurrentProcess().Id.ToString();

                                _tb.Rows.Add(_dr);
                            }

                            BulkUpload(_tb);

                            _tb.Clear();
                            _tb.AcceptChanges();

                            try
                            {
                                // A file that cannot be deleted is left in place, and the loop
                                // continues.
                                File.Delete(uriJsonFile);
                            }
                            catch (Exception ex)
                            {

                            }
                        }

                        try
                        {
                            // Removes this run's Result and HePT folders. Any error, such as a
                            // folder that is missing, is ignored.
                            Directory.Delete(Path.GetTempPath() + "\\pelmetroLV\\Result\\" + StartUp._nam1.ToString() + StartUp._ky1.ToString() + "\\", true);
                            Directory.Delete(Path.GetTempPath() + "\\pelmetroLV\\HePT\\" + StartUp._nam1.ToString() + StartUp._ky1.ToString() + "\\", true);
                        }
                        catch (Exception ex)
                        {

                        }




                        // This step starts only after every batch has exited and all prices are
                        // uploaded. Pelmetro_LV then works on the rows tagged with this machine
                        // and process.
                        SqlConnection conn = new SqlConnection(StartupBase.SysObj.M_ConnectString + ";Connect Timeout=900000");
                        conn.Open();
                        SqlCommand cmdgiaLV = new SqlCommand("Pelmetro_LV");
                        cmdgiaLV.CommandType = CommandType.StoredProcedure;
                        cmdgiaLV.Parameters.Add("@Period1", SqlDbType.Int).Value = StartUp._ky1;
                        cmdgiaLV.Parameters.Add("@Year1", SqlDbType.Int).Value = StartUp._nam1;
                        cmdgiaLV.Parameters.Add("@Period2", SqlDbType.Int).Value = StartUp._ky1;
                        cmdgiaLV.Parameters.Add("@Year2", SqlDbType.Int).Value = StartUp._nam1;
                        cmdgiaLV.Parameters.Add("@Ma_kho", SqlDbType.VarChar).Value = StartUp._ma_kho;
                        cmdgiaLV.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = StartUp._ma_dvcs;
                        cmdgiaLV.Parameters.Add("@Ma_vt", SqlDbType.VarChar).Value = StartUp._ma_vt;
                        cmdgiaLV.Parameters.Add("@Ma_vv", SqlDbType.VarChar).Value = StartUp._ma_vv;
                        cmdgiaLV.Parameters.Add("@Ma_lot", SqlDbType.VarChar).Value = StartUp._ma_lot;
                        cmdgiaLV.Parameters.Add("@Tk_vt", SqlDbType.VarChar).Value = StartUp._tk_vt;

                        cmdgiaLV.Parameters.Add("@Nh_vt1", SqlDbType.VarChar).Value = StartUp._nh_vt1;
                        cmdgiaLV.Parameters.Add("@Nh_vt2", SqlDbType.VarChar).Value = StartUp._nh_vt2;
                        cmdgiaLV.Parameters.Add("@Nh_vt3", SqlDbType.VarChar).Value = StartUp._nh_vt3;
                        cmdgiaLV.Parameters.Add("@Nh_sc", SqlDbType.VarChar).Value = StartUp._nh_sc;
                        cmdgiaLV.Parameters.Add("@Dk_cl", SqlDbType.VarChar).Value = StartUp._dk_cl;
                        cmdgiaLV.Parameters.Add("@Tinh_giatb", SqlDbType.VarChar).Value = StartUp._tinh_giatb;

                        cmdgiaLV.Parameters.Add("@Tk_cl_vt_loc", SqlDbType.VarChar).Value = StartUp._tk_cl_vt;
                        // These two values match the computername and processid written into every
                        // uploaded row.
                        cmdgiaLV.Parameters.Add("@computername", SqlDbType.VarChar).Value = Environment.MachineName;
                        cmdgiaLV.Parameters.Add("@processid", SqlDbType.VarChar).Value = Process.GetCurrentProcess().Id.ToString();

                        cmdgiaLV.Connection = conn;
                        cmdgiaLV.CommandTimeout = 900000;
                        string chk_sql = StartupBase.SysObj.SqlString(cmdgiaLV);

                        SqlDataAdapter _daLV = new SqlDataAdapter(cmdgiaLV);

                        // start thread after

                        DataSet ds = new DataSet();
                        // _ds receives the Pelmetro_LV result and ds the optional store_proc
                        // result. The difference step later picks one of them or merges the two.
                        DataSet _ds = new DataSet();
                        isSuccess = false;
                        bool isFailed = false;
                        PBarUpdatePX.Maximum = 60000;
                        // Same pattern as the fill in the other branch: the pool thread sets
                        // isSuccess or isFailed, and the loop below steps PBarUpdatePX until one
                        // of them is set.
                        ThreadPool.QueueUserWorkItem(new WaitCallback((s) =>
                        {
                            string cnn = StartupBase.SysObj.SqlString(_daLV.SelectCommand);
                            try
                            {
                                _daLV.Fill(_ds);
                                isSuccess = true;
                            }
                            catch (Exception ex)
                            {
                                SmErrorLib.ErrorLog.CatchMessage(ex);
                                // If the fill fails, isFailed ends the loop below.
                                isSuccess = false;
                                isFailed = true;
                            }
                        }));

                        while (!isSuccess && !isFailed)
                        {
                            Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate
                            {
                                try
                                {
                                    if (PBarUpdatePX.Value <= 60000)
                                    {
                                        PBarUpdatePX.Value = PBarUpdatePX.Value + 1;
                                        txtResultUpdatePX.Text = (LorlaNor.SysFunc.Round(PBarUpdatePX.Value * 100.0 / PBarUpdatePX.Maximum, 0)).ToString() + "%";
                                    }
                                }
                                catch (Exception ex)
                                {
                                    SmErrorLib.ErrorLog.CatchMessage(ex);
                                }
                            }));
                        }

                        // On failure the final stage stops here with no message. count already
                        // equals n, so no later call can start the stage again.
                        if (isFailed)
                        {
                            return;
                        }

                        // When M_CHCK_KHO_LV is "1", the configured store_proc also runs. Its
                        // result goes into ds and is merged with the Pelmetro_LV result before the
                        // differences are shown.
                        if (M_CHCK_KHO_LV.Equals("1"))
                        {
                            // This call has its own success flag, while isFailed is shared with
                            // the Pelmetro_LV fill, which has already finished without failing by
                            // this point.
                            bool isSuccess2 = false;
                            SqlConnection con = new SqlConnection(StartupBase.SysObj.M_ConnectString + ";Connect Timeout=900000");
                            con.Open();
                            SqlCommand cmd1 = new SqlCommand(StartUp.drCommandInfo["store_proc"].ToString());
                            cmd1.CommandType = CommandType.StoredProcedure;
                            cmd1.Connection = con;
                            cmd1.Parameters.Add("@Period1", SqlDbType.Int).Value = StartUp._ky1;
                            cmd1.Parameters.Add("@Year1", SqlDbType.Int).Value = StartUp._nam1;
                            cmd1.Parameters.Add("@Period2", SqlDbType.Int).Value = StartUp._ky1;
                            cmd1.Parameters.Add("@Year2", SqlDbType.Int).Value = StartUp._nam1;
                            cmd1.Parameters.Add("@Ma_kho", SqlDbType.VarChar).Value = StartUp._ma_kho;
                            cmd1.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = StartUp._ma_dvcs;
                            cmd1.Parameters.Add("@Ma_vt", SqlDbType.VarChar).Value = StartUp._ma_vt;
                            cmd1.Parameters.Add("@Ma_vv", SqlDbType.VarChar).Value = StartUp._ma_vv;
                            cmd1.Parameters.Add("@Ma_lot", SqlDbType.VarChar).Value = StartUp._ma_lot;
                            cmd1.Parameters.Add("@OutMa_vts", SqlDbType.VarChar).Value = _ma_vts;
                            cmd1.Parameters.Add("@Tk_vt", SqlDbType.VarChar).Value = StartUp._tk_vt;

                            cmd1.Parameters.Add("@Nh_vt1", SqlDbType.VarChar).Value = StartUp._nh_vt1;
                            cmd1.Parameters.Add("@Nh_vt2", SqlDbType.VarChar).Value = StartUp._nh_vt2;
                            cmd1.Parameters.Add("@Nh_vt3", SqlDbType.VarChar).Value = StartUp._nh_vt3;
                            cmd1.Parameters.Add("@Nh_sc", SqlDbType.VarChar).Value = StartUp._nh_sc;
                            cmd1.Parameters.Add("@Dk_cl", SqlDbType.VarChar).Value = StartUp._dk_cl;
                            cmd1.Parameters.Add("@Tinh_giatb", SqlDbType.VarChar).Value = StartUp._tinh_giatb;
                            cmd1.Parameters.Add("@Tk_cl_vt_loc", SqlDbType.VarChar).Value = StartUp._tk_cl_vt;
                            cmd1.CommandTimeout = 900000;
                            string chk_sql1 = StartupBase.SysObj.SqlString(cmd1);

                            SqlDataAdapter _da = new SqlDataAdapter(cmd1);

                            ThreadPool.QueueUserWorkItem(new WaitCallback((s) =>
                            {
                                try
                                {
                                    // The store_proc result lands in ds, separate from _ds.
                                    _da.Fill(ds);
                                    isSuccess2 = true;
                                    con.Close();
                                }
                                catch (Exception ex)
                                {
                                    SmErrorLib.ErrorLog.CatchMessage(ex);
                                    isFailed = true;
                                }
                            }));

                            // Steps the same update bar while the second fill runs, stopping on
                            // success or on a failure flagged by either fill.
                            while (!isSuccess2 && !isFailed)
                            {
                                Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate
                                {
                                    try
                                    {
                                        if (PBarUpdatePX.Value <= 60000)
                                        {
                                            PBarUpdatePX.Value = PBarUpdatePX.Value + 1;
                                            txtResultUpdatePX.Text = (LorlaNor.SysFunc.Round(PBarUpdatePX.Value * 100.0 / PBarUpdatePX.Maximum, 0)).ToString() + "%";
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        SmErrorLib.ErrorLog.CatchMessage(ex);
                                    }
                                }));
                            }
                        }

                        // This check is also reached when M_CHCK_KHO_LV is not "1"; isFailed is
                        // still false in that case.
                        if (isFailed)
                        {
                            return;
                        }

                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            txtResultUpdatePX.Text = hoan_tat;
                            PBarUpdatePX.Value = PBarTaoCL.Maximum;
                        }), DispatcherPriority.Background);



                        // The last step is queued to the dispatcher. It picks the source of the
                        // differences, shows them, then shows the completion message and closes
                        // the window.
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            PBarTaoCL.Value = 60000;
                            bool isSuccess3 = false;

                            // When M_TALBEMEX_CL_CK is "1", CallAndShowCL is used and the fetched
                            // tables are not touched. Otherwise the tables are shown only when
                            // _dk_cl is not 0.
                            if (StartUp.M_TALBEMEX_CL_CK == "1")
                                StartUp.CallAndShowCL();
                            else
                            {
                                if (StartUp._dk_cl != 0)
                                {
                                    // The choice or merge runs on a pool thread while the loop
                                    // below steps PBarTaoCL.
                                    ThreadPool.QueueUserWorkItem(new WaitCallback((s) =>
                                    {
                                        try
                                        {
                                            // With any option other than "1", only the Pelmetro_LV
                                            // result is used. With "1" its difference rows are
                                            // appended to ds, table by table, counting from the
                                            // end.
                                            if (!M_CHCK_KHO_LV.Equals("1"))
                                                ds = _ds;
                                            else
                                            {
                                                // ItemArray copies values by position, so ds's
                                                // tables must have the same column order as _ds's. A
                                                // mismatch throws and is only logged.
                                                foreach (DataRow row in _ds.Tables[_ds.Tables.Count - 3].Rows)
                                                {
                                                    ds.Tables[ds.Tables.Count - 3].Rows.Add(row.ItemArray);
                                                }

                                                foreach (DataRow row in _ds.Tables[_ds.Tables.Count - 2].Rows)
                                                {
                                                    ds.Tables[ds.Tables.Count - 2].Rows.Add(row.ItemArray);
                                                }
                                            }

                                        }
                                        catch (Exception ex)
                                        {
                                            SmErrorLib.ErrorLog.CatchMessage(ex);

                                        }
                                        // isSuccess3 is set after the try, so the wait loop ends
                                        // even if the merge threw.
                                        isSuccess3 = true;
                                    }));

                                    while (!isSuccess3)
                                    {
                                        Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate
                                        {
                                            try
                                            {
                                                if (PBarTaoCL.Value <= 60000)
                                                {
                                                    PBarTaoCL.Value = PBarTaoCL.Value + 1;
                                                    txtResultTaoCL.Text = (LorlaNor.SysFunc.Round(PBarTaoCL.Value * 100.0 / PBarTaoCL.Maximum, 0)).ToString() + "%";
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                SmErrorLib.ErrorLog.CatchMessage(ex);
                                            }
                                        }));
                                    }
                                    // Shows the third-to-last and second-to-last tables of ds.
                                    // When M_CHCK_KHO_LV is "1" they hold rows from both
                                    // procedures; otherwise they hold Pelmetro_LV's rows alone.
                                    StartUp.ShowErrorAndCL(ds.Tables[ds.Tables.Count - 3], ds.Tables[ds.Tables.Count - 2]);
                                    // Brings this window back to the foreground after the
                                    // difference display.
                                    this.Activate();
                                }
                            }

                            txtResultTaoCL.Text = hoan_tat;
                            PBarTaoCL.Value = PBarTaoCL.Maximum;

                            JalroTra.ExMessageBox.Show(1540, StartupBase.SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            this.Close();
                        }));
                    }
                }
                catch (Exception e2)
                {
                    // Any exception in the final stage, from the first upload to the queueing of
                    // the last step, is shown here and ends the run.
                    MessageBox.Show(e2.Message);
                }
            }));
        }


        /// <summary>
        /// Counts a batch as done when no solver process was started for it.
        /// </summary>
        private void SkipBatch(int index)
        {
            // A Process that is never started serves only to carry an argument string shaped like
            // a real one. For index 7 the string splits so that position 11 holds "7", the
            // position _process_Exited reads.
            Process _process = new Process();
            _process.StartInfo.Arguments = "\"\" \"\" \"\" \"\" \"\" \"" + index.ToString() + "\"";
            _process_Exited(_process, EventArgs.Empty);
        }

        /// <summary>
        /// Rejoins the file's lines and deserializes them into a DataTable with Newtonsoft's
        /// converter, which expects a JSON array of objects. Each object becomes a row and its
        /// property names become columns; the final stage reads ma_kho, ma_vt, ma_vv, lot_nbr, gia
        /// and gia_nt from it.
        /// </summary>
        DataTable ConvertJSONToDataTable(string uriJsonFile)
        {
            StringBuilder path = new StringBuilder();
            using (StreamReader sr = new StreamReader(uriJsonFile))
            {
                string temp;
                while ((temp = sr.ReadLine()) != null)
                    path.AppendLine(temp);
            }
            string jsonData = path.ToString();
            DataTable result = (DataTable)JsonConvert.DeserializeObject(jsonData, (typeof(DataTable)));
            return result;

        }

        /// <summary>
        /// Bulk-copies every row of the table into dmgiaupload through DEFAULT_CONNECTION_STRING,
        /// mapping each column to the destination column of the same name, so every column must
        /// exist there. KeepIdentity keeps any identity values from the source rows. Exceptions go
        /// only to debug output, and the caller carries on.
        /// </summary>
        static void BulkUpload(DataTable dmgiaupload)
        {
            try
            {
                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(StartupBase.SysObj.DEFAULT_CONNECTION_STRING, SqlBulkCopyOptions.KeepIdentity))
                {
                    bulkCopy.DestinationTableName = "dmgiaupload";

                    foreach (DataColumn column in dmgiaupload.Columns)
                        bulkCopy.ColumnMappings.Add(column.ColumnName, column.ColumnName);

                    bulkCopy.WriteToServer(dmgiaupload);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
        }
    }
}
