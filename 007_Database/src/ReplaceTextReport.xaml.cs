/*
 * Replaces text in the report layouts stored in a chosen database and writes the edited layouts
 * back. FixTextReport loads every dmbc row that has report data and mau_tu_in = 0, then queues one
 * thread-pool DoWork per row. Each worker writes the row's bytes to a temp .rpt file, loads it as
 * an XtraReport, rewrites label and table-cell text through SetTextControl, saves it, and adds a
 * copy of the row with the new bytes and MD5 hash to tbFileUploading under a lock. Workers post
 * progress lines to the UI thread through the dispatcher. The worker whose finished count reaches
 * the row total then sends the collected rows back with UPDATE statements and clears _running.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Shapes;
using System.Data.SqlClient;
using DevExpress.XtraReports.UI;
using System.IO;
using System.Threading;
using System.Security.Cryptography;
using System.Resources;
using System.Collections;
using System.Drawing;
using System.Data;

namespace Database
{
    /// <summary>
    /// Interaction logic for ReplaceTextReport.xaml
    /// </summary>
    public partial class ReplaceTextReport : Window
    {
        /// <summary>
        /// Rows downloaded from dmbc; DoWork reads the row at its queued index.
        /// </summary>
        DataTable tbFileGetVersion = new DataTable();
        /// <summary>
        /// Same schema as tbFileGetVersion (made by Clone); it collects edited rows from all
        /// workers, so writes go under a lock on it.
        /// </summary>
        DataTable tbFileUploading = new DataTable();
        /// <summary>
        /// Number of rows queued in this run; the worker whose Interlocked count equals it starts
        /// the upload phase.
        /// </summary>
        private int n;
        /// <summary>
        /// Blocks a second FixTextReport call while workers or the upload are still running.
        /// </summary>
        private volatile bool _running = false;
        String[] OldText = new string[] { };
        String NewText = "";
        String rootPath = System.IO.Path.GetTempPath();
        /// <summary>
        /// Finished-worker count, changed only with Interlocked.Increment.
        /// </summary>
        int count = 0;
        /// <summary>
        /// UI progress counter; it is only incremented inside Dispatcher.Invoke, so updates are
        /// serialized on the UI thread.
        /// </summary>
        int _dem = 0;
        /// <summary>
        /// Progress denominator: first the downloaded row count, then reset to the row count of the
        /// upload phase.
        /// </summary>
        int _leng = 0;
        String connectionString = "";
        SqlCommand cmd = new SqlCommand();


        public ReplaceTextReport()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fills the combo box with the database names; FixTextReport later uses the selected text
        /// to pick the connection.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            rootPath = System.IO.Path.GetTempPath();
            cbbListData.Items.Clear();
            foreach (C_Data i in FrmMain.List_database)
            {
                cbbListData.Items.Add(i.Ten);
            }
        }

        /// <summary>
        /// Wraps the single old string in an array, so one search string is replaced per click.
        /// </summary>
        private void btSetSize_Click(object sender, RoutedEventArgs e)
        {
            FixTextReport(new string[] { txtOld.Text}, txtNew.Text);
        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, ControlThread = true)]
        private void DoWork(object o)
        {
            var _erorr = "";
            var report_name = "";
            bool flag = true;

            int index = Convert.ToInt16(o);
            try
            {
                DataRow DR = tbFileGetVersion.Rows[index];
                report_name = "Lấy file và thay thế chuỗi: " + DR["title"].ToString().Trim();
                // The row index makes the temp file name unique, so parallel workers never write
                // the same file.
                String pathOut = rootPath + index.ToString() + ".rpt";
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(pathOut));

                byte[] b = (byte[])DR["rpt_data"];
                FileStream fsw = new FileStream(pathOut, FileMode.Create);
                fsw.Write(b, 0, b.Length);
                fsw.Close();
                DevExpress.XtraReports.UI.XtraReport report = new DevExpress.XtraReports.UI.XtraReport();

                report.LoadLayout(pathOut);

                SetTextControl(report, OldText, NewText);

                report.SaveLayout(pathOut);
                // Chuẩn bi đẩy lên server
                lock (tbFileUploading)
                {
                    DataRow dr = tbFileUploading.NewRow();
                    // Copies every column value from the source row; hash_code and rpt_data are
                    // then overwritten with the edited file's values.
                    dr.ItemArray = DR.ItemArray;
                    dr["hash_code"] = GetMD5HashFromFile(pathOut);
                    dr["rpt_data"] = ReadBinFileToBytes(pathOut);
                    tbFileUploading.Rows.Add(dr);
                }
            }
            catch (Exception err)
            {
                flag = false;
                _erorr = err.Message;
            }


            // Each row is added to tbFileUploading before this increment, so the worker that gets
            // n sees every collected row.
            int done = Interlocked.Increment(ref count);
            // Invoke blocks until the UI thread has run the update, so flag, report_name and
            // _erorr are read before this worker goes on.
            list.Dispatcher.Invoke(
                (Action)(() =>
                {

                    _dem++;
                    lbThongKe.Text = "Lấy file và thay thế chuỗi: " + _dem + " / " + _leng;


                    var _t = new TextBlock();

                    if (flag == true)
                    {
                        _t.TextWrapping = TextWrapping.Wrap;
                        _t.Text = String.Format("{0} ~~~> Thành công ", report_name);
                        list.Children.Add(_t);
                        Scroll_view.ScrollToEnd();
                    }
                    else
                    {
                        _t.TextWrapping = TextWrapping.Wrap;
                        _t.Text = report_name + " ~~~> Xảy ra lỗi";
                        _t.Foreground = System.Windows.Media.Brushes.Red;
                        list.Children.Add(_t);

                        TextBlock ts = new TextBlock();
                        ts.FontStyle = FontStyles.Italic;
                        ts.Text = _erorr;
                        list.Children.Add(ts);
                        Scroll_view.ScrollToEnd();
                    }

                }
                )
                );



            // Only one worker can get the value n, so only that one runs the upload and completion
            // message.
            if (done == n)
            {



                // If every edit failed, no update is sent, but the completion message is still
                // shown.
                if (tbFileUploading.Rows.Count > 0)
                {
                    System.Data.SqlClient.SqlConnection sqlConnection = new System.Data.SqlClient.SqlConnection(connectionString);
                    try
                    {
                        sqlConnection.Open();
                        _leng = tbFileUploading.Rows.Count;
                        Action method = null;
                        for (int i = 0; i < tbFileUploading.Rows.Count; i++)
                        {
                            index = i;
                            report_name = "";
                            _erorr = "";
                            flag = true;

                            try
                            {
                                DataRow DR = tbFileUploading.Rows[index];
                                report_name = "Cập nhật file lên server: " + DR["title"].ToString().Trim();


                                String hash_code_downloaded = DR["hash_code"].ToString();

                                byte[] data = (byte[])DR["rpt_data"];

                                // Reopens the shared connection if it is closed, so the other rows
                                // can still be sent.
                                if (sqlConnection.State == ConnectionState.Closed) sqlConnection.Open();

                                cmd = new SqlCommand();
                                cmd.CommandText = "UPDATE dmbc SET rpt_data = @rpt_data, hash_code = @hash_code WHERE id = @id";
                                cmd.Parameters.Add("@rpt_data", System.Data.SqlDbType.Image).Value = data;
                                cmd.Parameters.Add("@hash_code", System.Data.SqlDbType.VarChar).Value = hash_code_downloaded;
                                // Each row is updated by its id; a failure here is logged for that
                                // row and the loop goes on.
                                cmd.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = DR["id"].ToString();
                                cmd.Connection = sqlConnection;
                                cmd.ExecuteNonQuery();

                            }
                            catch (Exception err)
                            {
                                flag = false;
                                _erorr = err.Message;

                            }

                            // One delegate is built and reused: it reads the captured locals flag,
                            // report_name, _erorr and i, not copies, and because Invoke is
                            // synchronous it shows the current row's values, e.g. "3 / 10" when i
                            // is 2.
                            list.Dispatcher.Invoke(method ?? (method =
                                (Action)(() =>
                                {
                                    TextBlock _t = new TextBlock();
                                    lbThongKe.Text = "Cập nhật file lên server:  " + (i + 1) + " / " + _leng;
                                    if (flag == true)
                                    {
                                        _t.TextWrapping = TextWrapping.Wrap;
                                        _t.Text = String.Format("{0} ~~~> Thành công ", report_name);
                                        list.Children.Add(_t);
                                        Scroll_view.ScrollToEnd();
                                    }
                                    else
                                    {
                                        _t.TextWrapping = TextWrapping.Wrap;
                                        _t.Text = report_name + " ~~~> Xảy ra lỗi";
                                        _t.Foreground = System.Windows.Media.Brushes.Red;
                                        list.Children.Add(_t);

                                        TextBlock ts = new TextBlock();
                                        ts.FontStyle = FontStyles.Italic;
                                        ts.Text = _erorr;
                                        list.Children.Add(ts);
                                        Scroll_view.ScrollToEnd();
                                    }

                                })));

                        }



                        sqlConnection.Close();
                    }
                    catch (Exception err)
                    {
                        // Reached when the connection cannot be opened or closed; errors on single
                        // rows are handled inside the loop.
                        MessageBox.Show(err.Message);
                    }
                    finally
                    {
                        if (sqlConnection != null) sqlConnection.Dispose();
                    }
                }

                GC.Collect();

                // Lets a new run start; this is reached only by the last worker.
                _running = false;
                MessageBox.Show("Hoàn thành!");
            }

        }


        private delegate void UpdateProgessCallback(bool _erorr, string str_report, string str_erorr);

        public void FixTextReport(String[] _oldText, String _newText)
        {
            // A new run is ignored while the previous one has not finished.
            if (_running) return;
            OldText = _oldText;
            NewText = _newText;

            // Gets the connection string for the database selected in the combo box through
            // C_Data, which is closed again at once; each thread later opens its own SqlConnection
            // with this string.
            C_Data.openConnection(cbbListData.Text);
            connectionString = C_Data.sqlConnection.ConnectionString;
            C_Data.CloseConnection();
            // download
            System.Data.SqlClient.SqlConnection sqlConnection = new System.Data.SqlClient.SqlConnection(connectionString);
            try
            {
                sqlConnection.Open();

                cmd.Connection = sqlConnection;
                // Only rows that hold report data and have mau_tu_in = 0 are loaded and edited.
                cmd.CommandText = "SELECT  * from dmbc where rpt_data is not null AND mau_tu_in = 0 ";
                SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                DataSet ds = new DataSet();
                adapter.Fill(ds);
                tbFileGetVersion = ds.Tables[0];
                tbFileUploading = tbFileGetVersion.Clone();

                sqlConnection.Close();


                EventWaitHandle[] handles = new EventWaitHandle[tbFileGetVersion.Rows.Count];

                // With zero rows _running stays false and no worker is queued, so no completion
                // message appears.
                n = tbFileGetVersion.Rows.Count; count = 0; _running = n > 0;
                _leng = tbFileGetVersion.Rows.Count;

                for (int i = 0; i < tbFileGetVersion.Rows.Count; i++)
                {
                    handles[i] = new AutoResetEvent(true);
                    int index = i;
                    // The boxed index tells DoWork which row of tbFileGetVersion to process.
                    ThreadPool.QueueUserWorkItem(DoWork, index);
                    handles[i].Set();
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }


        }

        private void UpdateStr(bool flag, string report_name, String str_erorr)
        {
            TextBlock _t = new TextBlock();

            if (flag == true)
            {

                _t.TextWrapping = TextWrapping.Wrap;
                _t.Text = String.Format("{0} ~~~> Thành công ", report_name);
                list.Children.Add(_t);
            }
            else
            {
                TextBlock ts = new TextBlock();
                ts.FontStyle = FontStyles.Italic;
                ts.Text = str_erorr;

                _t.Inlines.Add(new TextBlock() { Text = report_name + " ~~~> Xảy ra lỗi", Foreground = System.Windows.Media.Brushes.Red });
                list.Children.Add(_t);
                list.Children.Add(ts);
            }


        }


        /// <summary>
        /// Walks the control tree depth first, children before the control itself, and replaces
        /// text only in XRLabel and XRTableCell controls.
        /// </summary>
        private void SetTextControl(Object parent_control, String[] _oldText, String _newText)
        {
            DevExpress.XtraReports.UI.XRControl parent = (DevExpress.XtraReports.UI.XRControl)parent_control;
            foreach (DevExpress.XtraReports.UI.XRControl control in (System.Collections.CollectionBase)parent.Controls)
            {
                if (control.Controls.Count > 0)
                    SetTextControl(control, _oldText, _newText);

                // Type equality checks the exact type, so subclasses of these two types are not
                // edited.
                if (control.GetType().Equals(typeof(DevExpress.XtraReports.UI.XRLabel))
                    || control.GetType().Equals(typeof(DevExpress.XtraReports.UI.XRTableCell))
                    )
                {
                    // Blank or whitespace-only search strings are skipped; the rest are trimmed
                    // before matching.
                    foreach (String value in _oldText)
                        if (value.Trim().Length > 0 && control.Text.ToLower().Contains(value.ToLower().Trim()))
                        {
                            // The search string is escaped so it matches literally, and $ is
                            // doubled so the new text is inserted as is; e.g. old "abc", new "$1"
                            // turns "ABC x" into "$1 x", with any letter case matched.
                            control.Text = System.Text.RegularExpressions.Regex.Replace(control.Text, System.Text.RegularExpressions.Regex.Escape(value.Trim()), _newText.Replace("$", "$$"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                        }
                }
            }
        }

        /// <summary>
        /// Returns the MD5 digest of the file as 32 lowercase hex characters, two per byte.
        /// </summary>
        public static string GetMD5HashFromFile(string fileName)
        {
            FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            byte[] retVal = md5.ComputeHash(file);
            file.Close();

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < retVal.Length; i++)
            {
                sb.Append(retVal[i].ToString("x2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Reads the whole file into memory; on failure it shows the message and returns null.
        /// </summary>
        public static byte[] ReadBinFileToBytes(String BinFilePathOut)
        {
            byte[] buffer = null;
            try
            {
                FileStream fs = new FileStream(BinFilePathOut, FileMode.Open, FileAccess.Read);
                BinaryReader br = new BinaryReader(fs);
                buffer = br.ReadBytes((Int32)fs.Length);
                br.Close();
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }
            return buffer;
        }

    }
}
