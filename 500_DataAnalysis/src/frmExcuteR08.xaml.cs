/*
 * Runs a list of SQL commands one at a time on a background thread and shows each outcome in a
 * bound list, with a progress bar and a percentage. Each result row copies the input's query and
 * content, and its status is the first ';'-separated part of the reply. A second part, if present,
 * becomes a detail row added right after it and counts as an error. The last input row is not run
 * as a query; it calls src.getGetDatabaseFieldLengthXml and reads src.stUploadFile instead. At 100
 * percent, buttons appear to save the script, write an error list, or close.
 */
namespace DataAnalysis
{
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;

    public partial class frmExecR08 : Window
    {
        /// <summary>
        /// Result table bound to the list. The worker thread builds its rows, and the UI thread
        /// adds them.
        /// </summary>
        private DataTable dtrs = new DataTable();
        /// <summary>
        /// Input rows, which must have "query" and "content" columns.
        /// </summary>
        private DataTable tbload = new DataTable();
        private resource src = new resource();
        private string udtname;
        /// <summary>
        /// Error count, incremented by the worker and read on the UI thread once progress reaches
        /// 100.
        /// </summary>
        private int soLoi = 0;

        public frmExecR08(DataTable dat, string udt)
        {
            this.InitializeComponent();
            this.tbload = dat;
            this.udtname = udt;
            this.dtrs.Columns.Add("query", typeof(string));
            this.dtrs.Columns.Add("status", typeof(string));
            this.dtrs.Columns.Add("content", typeof(string));//loi
            this.ltbDanhSach.ItemsSource = this.dtrs.DefaultView;
            // Execution begins as soon as the window is constructed, before it is shown.
            this.start();
        }
                              
        /// <summary>
        /// count is the integer percentage, so only the last row reaches exactly 100 and switches
        /// the footer.
        /// </summary>
        private void count_process(double count)
        {
            try
            {
                // Posted to the UI thread because callers run on the worker thread, and
                // BeginInvoke does not wait for it.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    {
                        this.pbStatus.Value = count;

                        if (count == 100 && soLoi == 0)
                        {
                            this.tblFile.Text = "Hoàn thành";
                            this.tblsave.Visibility = System.Windows.Visibility.Visible;
                            this.tblexit.Visibility = System.Windows.Visibility.Visible;
                            this.tblFile.FontWeight = System.Windows.FontWeights.Bold;
                        }
                        else if (count == 100)
                        {
                            // The error button is shown only on this path, when at least one reply
                            // carried a second part.
                            this.tblFile.Text = "Xảy ra " + soLoi + " lỗi";
                            this.tblFile.Foreground = Brushes.Red;
                            this.tblsave.Visibility = System.Windows.Visibility.Visible;
                            this.tblEr.Visibility = System.Windows.Visibility.Visible;
                            this.tblexit.Visibility = System.Windows.Visibility.Visible;
                            this.tblFile.FontWeight = System.Windows.FontWeights.Bold;

                        }
                    }
                }), DispatcherPriority.Background);
            }
            catch { }
        }

        private void Add_row(DataRow dr)
        {
            try
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    {
                        this.dtrs.Rows.Add(dr);
                        // Selecting the last item and scrolling to it keeps the newest result in
                        // view.
                        this.ltbDanhSach.SelectedIndex = this.ltbDanhSach.Items.Count - 1;
                        this.ltbDanhSach.ScrollIntoView(this.ltbDanhSach.SelectedItem);

                    }
                }), DispatcherPriority.Background);
            }
            catch { }
        }

        private void Add_text(string t)
        {
            try
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    {
                        this.tblFile.Text = t;
                    }
                }), DispatcherPriority.Background);
            }
            catch { }
        }

        private void Add_per(double x)
        {
            try
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    {
                        // For example, 200/3 = 66.666… is shown as "66.67%".
                        this.tblPercent.Text = string.Format("{0:##0.0#}%", x);
                    }
                }), DispatcherPriority.Background);
            }
            catch { }
        }

        public void start()
        {
            int iproc;
            int tbloadCount;
            List<Thread> li = new List<Thread>();
            Thread th;
            // iproc counts processed rows from 1. With 3 rows, the bar gets 33, 66 and 100 by
            // integer division, and the text shows 33.33%, 66.67% and 100%.
            iproc = 1;
            tbloadCount = this.tbload.Rows.Count;
            th = new Thread(
                (x) =>
                {
                   
                    try
                    {
                        for (int i = 0; i < tbloadCount; i++)
                        {
                            String[] kq = null;
                            DataRow dr = this.dtrs.NewRow();
                            dr[0] = this.tbload.Rows[i]["query"].ToString();
                            dr[2] = this.tbload.Rows[i]["content"].ToString();
                            if (i != tbloadCount - 1)
                            {
                                SqlCommand cmd = new SqlCommand(this.tbload.Rows[i]["query"].ToString());
                                // A reply such as "Fail;message" gives status "Fail" plus a detail
                                // row holding "message". Parts after the second are ignored.
                                kq = this.src.getStatus(cmd).Split(';');

                            }
                            else
                            {
                                this.src.getGetDatabaseFieldLengthXml();
                                kq = this.src.stUploadFile.Split(';');
                            }

                            dr[1] = kq[0];

                            this.Add_row(dr);
                            // The detail row is added immediately after its result row; the error
                            // list depends on this by reading the row that follows a failed one.
                            if (kq.Count() > 1)
                            {
                                DataRow dr2 = this.dtrs.NewRow();
                                dr2[2] = kq[1];
                                dr2[1] = "";
                                this.Add_row(dr2);
                                this.soLoi++;

                            }
                            // Shows the next row's content as the current step, skipped after the
                            // last row.
                            if (i != tbloadCount - 1)
                                this.Add_text("Processing: " + this.tbload.Rows[i + 1]["content"].ToString());
                            this.count_process((iproc * 100) / tbloadCount);
                            this.Add_per((iproc * 100.0) / tbloadCount);

                            iproc = iproc +  1;
                        }

                    }
                    catch { }

                }
                );
            th.Start();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Saves the result queries as a .sql script, then opens it with the shell's associated
        /// program.
        /// </summary>
        private void tblsave_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            SaveFileDialog op = new SaveFileDialog();
            op.Filter = "sql|*.sql";
            if (op.ShowDialog() == true)
            {
                StreamWriter writer = new StreamWriter(new FileStream(op.FileName, FileMode.Create, FileAccess.ReadWrite), Encoding.UTF8);

                int soLuongHang = this.dtrs.Rows.Count;
                for (int i = 0; i < soLuongHang; i++)
                {
                    // Rows whose query starts with "ERROR", in any case, are left out. Each kept
                    // query is followed by a "GO" line, the batch separator of SQL Server tools.
                    if (!this.dtrs.Rows[i][0].ToString().ToUpper().StartsWith("ERROR"))//khong luu dong loi vao file Save
                    {                                    
                        writer.Write(this.dtrs.Rows[i][0].ToString());
                        writer.WriteLine();
                        writer.Write("GO");
                        writer.WriteLine();
                    }
                }
                writer.Flush();
                writer.Close();
                new Process
                {
                    StartInfo = { UseShellExecute = true, FileName = op.FileName }
                }.Start();
            }
        }

        /// <summary>
        /// Rebuilds Error.txt in Startup.strPath from the failed rows and opens it.
        /// </summary>
        private void tblEr_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            int soLuongHang = this.dtrs.Rows.Count;//so luong query+file loi
            int iloi = 1;
            // The old file is deleted first, so the append-mode writer starts from an empty file.
            if (File.Exists(Startup.strPath + "Error.txt"))
                File.Delete(Startup.strPath + "Error.txt");
            StreamWriter writer = new StreamWriter(Startup.strPath + "Error.txt", true, Encoding.UTF8);
            writer.Write("==========* Error list *===========");
            writer.WriteLine();
            
            for (int i = 0; i < soLuongHang; i++)
            {
                // Only rows whose status is exactly "Fail" are listed, numbered from 1.
                if (this.dtrs.Rows[i]["status"].ToString() == "Fail")
                {
                    if (!this.dtrs.Rows[i]["content"].ToString().StartsWith("Restore", StringComparison.Ordinal))       
                    {
                        writer.Write(iloi + ": " + this.dtrs.Rows[i][0].ToString());
                        writer.WriteLine();
                        // Rows[i + 1] is the detail row holding that failure's message.
                        writer.Write("\t" + this.dtrs.Rows[i + 1][2].ToString());
                        writer.WriteLine();
                        writer.WriteLine();
                        iloi++;
                    }
                    else
                    {
                        // For "Restore" entries, the line shows the StoreProcedure folder path
                        // followed by the content with "Restore " removed.
                        writer.Write(iloi + ": File: " + Path.Combine(Startup.strPath, "StoreProcedure") + this.dtrs.Rows[i]["content"].ToString().Replace("Restore ",""));
                        writer.WriteLine();
                        iloi++;
                    }
                }
               
            }
            writer.Flush();
            writer.Close();
            new Process
            {
                StartInfo = { UseShellExecute = true, FileName = Startup.strPath + "Error.txt" }
            }.Start();
        }


        private void tblexit_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }      

    }
   

}
