/*
 * Runs a list of SQL queries on one worker thread and shows each result in a list box. The
 * constructor copies the input table, binds the result table dtrs to the list and starts the
 * worker at once. The worker runs every input row except the last as SQL; the last row instead
 * exports field lengths to XML. It passes results, status text and progress to the UI through
 * small helpers that queue work on the application dispatcher. At 100% the save, error-list and
 * exit links appear. Save writes the run's queries to a .sql file, and the error list writes
 * Error.txt under Startup.strPath.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Data;
using System.Data.SqlClient;
using System.Threading;
using System.IO;
using Microsoft.Win32;
using System.Diagnostics;

namespace DataAnalysis
{
    /// <summary>
    /// Interaction logic for frmExecR08.xaml
    /// </summary>
    public partial class frmExecR08 : Window
    {
        /// <summary>
        /// Result rows hold query, status ("OK" or "Fail") and content. A failed row is followed at
        /// once by a detail row whose content is the error text, and the error-list handler depends
        /// on that order.
        /// </summary>
        DataTable dtrs = new DataTable();
        /// <summary>
        /// Input rows must have "query" and "content" columns; the last row is handled differently
        /// from the rest.
        /// </summary>
        DataTable tbload = new DataTable();
        resource src = new resource();
        /// <summary>
        /// Incremented on the worker thread for each failed row and read on the UI thread at 100%
        /// to pick the final message.
        /// </summary>
        int soLoi = 0;
        private string udtname;
        public frmExecR08(DataTable dat,string udt)
        {
            // The columns are added before the table is bound to the list, and start runs last, so
            // work begins as the window is built.
            InitializeComponent();
            tbload = dat;
            udtname = udt;
            dtrs.Columns.Add("query", typeof(System.String));
            dtrs.Columns.Add("status", typeof(System.String));
            dtrs.Columns.Add("content", typeof(System.String));
            ltbDanhSach.ItemsSource = dtrs.DefaultView;
            start();
        }

        #region "Control_for_Thread"
        /// <summary>
        /// Sets the progress bar. Only when count is exactly 100 does it show the final message and
        /// the links: bold text with no errors, or red text with the error count and the extra
        /// error-list link.
        /// </summary>
        private void count_process(double count)
        {
            Action action = null;

            try
            {
                System.Windows.Threading.Dispatcher currentDisp = Application.Current.Dispatcher;
                if (action == null)
                    action = () =>
                    {
                        pbStatus.Value = count;
                        if (count == 100 && soLoi == 0)
                        {
                            tblFile.Text = "Hoàn thành";
                            tblsave.Visibility = Visibility.Visible;
                            tblexit.Visibility = Visibility.Visible;
                            tblFile.FontWeight = FontWeights.Bold;
                        }
                        else
                            if (count == 100)
                            {
                                tblFile.Text = "Xảy ra " + soLoi + " lỗi";
                                tblFile.Foreground = Brushes.Red;
                                tblsave.Visibility = Visibility.Visible;
                                tblEr.Visibility = Visibility.Visible;
                                tblexit.Visibility = Visibility.Visible;
                                tblFile.FontWeight = FontWeights.Bold;
                            }
                    };
                // BeginInvoke queues the update without waiting, so the worker never blocks on the
                // UI. Operations queued at the same priority run in the order they were posted.
                currentDisp.BeginInvoke(action, DispatcherPriority.Background);
            }
            catch { }
        }
        /// <summary>
        /// The row comes from dtrs.NewRow on the worker but is added on the UI thread. The list
        /// then selects and scrolls to the last item so the newest result stays visible.
        /// </summary>
        private void Add_row(DataRow dr)
        {
            Action action = null;

            try
            {
                System.Windows.Threading.Dispatcher currentDisp = Application.Current.Dispatcher;
                if (action == null)
                    action = () =>
                    {
                        dtrs.Rows.Add(dr);
                        ltbDanhSach.SelectedIndex = ltbDanhSach.Items.Count - 1;
                        ltbDanhSach.ScrollIntoView(ltbDanhSach.SelectedItem);
                    };
                currentDisp.BeginInvoke(action, DispatcherPriority.Background);
            }
            catch { }
        }
        private void Add_text(string t)
        {
            Action action = null;

            try
            {
                System.Windows.Threading.Dispatcher currentDisp = Application.Current.Dispatcher;
                if (action == null)
                    action = () =>
                    {
                        tblFile.Text = t;
                    };
                currentDisp.BeginInvoke(action, DispatcherPriority.Background);
            }
            catch { }
        }
        private void Add_per(double x)
        {
            Action action = null;

            try
            {
                System.Windows.Threading.Dispatcher currentDisp = Application.Current.Dispatcher;
                if (action == null)
                    action = () =>
                    {
                        // Example: row 2 of 3 gives 66.666…, shown as "66.67%"; the last row gives
                        // "100.0%".
                        tblPercent.Text = string.Format("{0:##0.0#}%", x);
                    };
                currentDisp.BeginInvoke(action, DispatcherPriority.Background);
            }
            catch { }
        }
        #endregion

        public void start()
        {
            ParameterizedThreadStart pts;
            Thread td;
            List<Thread> lstThread;
            int iproc;
            lstThread = new List<Thread>();
            // iproc counts the rows finished so far, including the current one, so the last row
            // yields exactly 100.
            iproc = 1;
            int tbloadCount = tbload.Rows.Count;
            pts = new ParameterizedThreadStart((x) =>
            {

                try
                {
                    // The row count is read before the thread starts, so the loop bound is fixed.
                    for (int i = 0; i < tbloadCount; i++)
                    {
                        string[] stat = null;
                        DataRow dr = dtrs.NewRow();
                        dr[0] = tbload.Rows[i]["query"].ToString();
                        dr[2] = tbload.Rows[i]["content"].ToString();
                        // Every row but the last is run through getStatus. The last row's query is
                        // never executed; its result is stUploadFile, which stays "OK" unless the
                        // XML export throws.
                        if (i != tbloadCount - 1)
                        {
                            SqlCommand cmd = new SqlCommand(tbload.Rows[i]["query"].ToString());
                            // The status string is "OK" or "Fail;Error: <message>". Splitting on
                            // ';' gives the status first and the error text second; only that
                            // second part is shown.
                            stat = src.getStatus(cmd).Split(';');

                        }
                        else//Kiểm tra độ dài trường
                        {
                            src.getGetDatabaseFieldLengthXml();
                            stat = src.stUploadFile.Split(';');
                        }

                        dr[1] = stat[0];
                        Add_row(dr);
                        // The detail row leaves the query empty, so the save handler skips it.
                        if (stat.Count() > 1)
                        {
                            DataRow drl = dtrs.NewRow();
                            drl[2] = stat[1]; drl[1] = ""; Add_row(drl);
                            soLoi += 1;
                        }
                        // Shows the content of the next row before it runs; there is none after
                        // the last row.
                        if (i != tbloadCount - 1)
                            Add_text("Processing: " + tbload.Rows[i + 1]["content"].ToString());
                        // Integer division: with 3 rows the bar gets 33, 66, then 100.
                        count_process(iproc * 100 / tbloadCount);
                        Add_per((1.0 * iproc) * 100 / tbloadCount);
                        iproc++;
                    }
                }
                catch
                { }
            });
            td = new Thread(pts);
            // A new Thread is a foreground thread by default, so the process stays alive until the
            // loop ends.
            td.Start();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Writes each row whose query is non-empty and does not start with ERROR (any case), each
        /// followed by a GO line. Failed queries are written too; only detail rows are left out.
        /// The file is then opened with the shell's associated program.
        /// </summary>
        private void tblsave_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            SaveFileDialog sfDialog = new SaveFileDialog()
            {
                Filter = "sql|*.sql"
            };
            if (sfDialog.ShowDialog() == true)
            {
                // FileMode.Create replaces any existing file of that name.
                StreamWriter sw = new StreamWriter(new FileStream(sfDialog.FileName, FileMode.Create, FileAccess.ReadWrite), UTF8Encoding.UTF8);
                int k = dtrs.Rows.Count;
                for (int j = 0; j < k; j++)
                {
                    string query = dtrs.Rows[j][0].ToString();
                    if (query != "" && !query.ToUpper().StartsWith("ERROR"))
                    {
                        sw.Write(dtrs.Rows[j][0].ToString());
                        sw.WriteLine();
                        sw.Write("GO");
                        sw.WriteLine();
                    }
                }
                sw.Flush();
                sw.Close();
                Process p = new Process()
                {
                    StartInfo = { FileName = sfDialog.FileName, UseShellExecute = true }
                };
                p.Start();
            }
        }

        private void tblEr_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            int k = dtrs.Rows.Count;
            int index = 1;
            // The old file is deleted before it is opened for append, so it holds only this run's
            // list.
            if (File.Exists(Startup.strPath + "Error.txt")) File.Delete(Startup.strPath + "Error.txt");
            StreamWriter sw = new StreamWriter(Startup.strPath + "Error.txt", true, UTF8Encoding.UTF8);

            sw.Write("==========* Error list *===========");
            sw.WriteLine();

            for (int j = 0; j < k; j++)
            {
                // Only "Fail" rows are numbered; their detail rows have an empty status and are
                // passed over.
                if (dtrs.Rows[j]["status"].ToString() == "Fail")
                {
                    // A content starting with "Restore" is listed as a procedure file path
                    // instead of a query plus its error.
                    if(!dtrs.Rows[j]["content"].ToString().StartsWith("Restore", StringComparison.Ordinal))
                    {
                   
                    sw.Write(index + ": " + dtrs.Rows[j][0].ToString());
                    sw.WriteLine();
                    // The error text is read from the detail row added right after the failed row.
                    sw.Write("\t" + dtrs.Rows[j + 1][2].ToString());
                    sw.WriteLine();
                    sw.WriteLine();
                    index += 1;
                    } 
                    else
                    {
                        // The text after "Restore " is appended with no separator, so it must
                        // begin with its own path separator.
                        sw.Write(index + ": " +"File: " + System.IO.Path.Combine(Startup.strPath, "StoreProcedure") + dtrs.Rows[j]["content"].ToString().Replace("Restore ",""));
                        sw.WriteLine();
                        index += 1;
                    }
                }
            }

            sw.Flush();
            sw.Close();
            Process p = new Process()
            {
                StartInfo = { FileName = Startup.strPath + "Error.txt", UseShellExecute = true }
            };
            p.Start();
        }

        private void tblexit_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Close();
        }
    }
}
