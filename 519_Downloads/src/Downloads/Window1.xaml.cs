/*
 * Downloads every file listed in the "link" column of App.dtUpdate into the temp folder on a
 * background thread, then runs the downloaded files and launches an updater. Window_Download must
 * be called first: it shows the window, sets up the one-second timer and starts the thread that
 * runs Download. While bytes arrive, the download thread passes progress to the UI through
 * Dispatcher.BeginInvoke, and the timer reads the shared byte counter to show throughput. After
 * the loop, WriteBat runs each downloaded file, builds a connection string from fastdb.xml through
 * LoadFastDb, and starts FA11\Update.exe with it. The window cancels its own closing while flag is
 * false.
 */
using System;
using System.Net;
using System.Windows;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Threading;
using System.Windows.Threading;
using System.Xml.Linq;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.ComponentModel;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using SMFeedBack.MiteRix;

namespace Downloads
{
    public partial class Window1 : Window
    {
        private Thread thrDownload;
        private Stream strResponse;
        private Stream strLocal;
        private HttpWebRequest webRequest;
        private HttpWebResponse webResponse;
        private WebClient wcDownload;
        private delegate void UpdateProgessCallback(Int64 BytesRead, Int64 TotalBytes);
        private static int PercentProgress;
        private DispatcherTimer timer = new DispatcherTimer();
        /// <summary>
        /// Counts the bytes read since the last timer tick. The download thread adds to it and the
        /// UI timer resets it.
        /// </summary>
        public long tongbytesSize = 0;
        public double tocdo = 0.0;
        public string _url = "";
        public string _path = "";
        /// <summary>
        /// The 1-based number of the file being downloaded, shown in the status label.
        /// </summary>
        public int stt = 0;
        public static string M_Login_Code_String = "1234567890";
        public Window1()
        {
            this.InitializeComponent();
            this.Title = App.Product;
        }

        /// <summary>
        /// Runs on the background thread. The file size comes from one HttpWebRequest, while the
        /// bytes come from a second request made through WebClient.OpenRead, so each URL is
        /// requested twice.
        /// </summary>
        private void Download()
        {
            for (int i = 0; i < App.dtUpdate.Rows.Count; i++)
            {
                stt = i + 1;
                _url = App.dtUpdate.Rows[i]["link"].ToString();
                _path = string.Format("{0}\\{1}", Path.GetTempPath(), Path.GetFileName(_url));
                // Cleared per file, so closing the window is cancelled for as long as downloads
                // are running.
                flag = false;
                using (wcDownload = new WebClient())
                {
                    try
                    {
                        // Tạo một HttpWebRequest để lấy thông tin liên quan tới một file cần download
                        webRequest = (HttpWebRequest)WebRequest.Create(_url);

                        // Xác định chứng thực (credentials) của bạn trong trường hợp cần authentication
                        webRequest.Credentials = CredentialCache.DefaultCredentials;

                        // Gửi request đến Server và nhận về thông tin cần thiết trả lời bởi Server trong một 
                        // đối tượng kiểu HttpWebResponse
                        webResponse = (HttpWebResponse)webRequest.GetResponse();

                        // Lấy độ dài của file cần download
                        Int64 fileSize = webResponse.ContentLength;

                        // strResponse chứa về thông tin về file cần download, thiết lập một stream để 
                        // có thể chép file từ Server về máy cục bộ
                        strResponse = wcDownload.OpenRead(_url);


                        // Tạo một file có tên chính là tên của file trên Server trong thư mục cục bộ
                        strLocal = new FileStream(_path, FileMode.Create, FileAccess.Write, FileShare.None);


                        // Biến bRead dùng để lưu số lượng byte đã đọc được sau một lần đọc tiếp theo trong  strResponse
                        // và lưu số lượng byte đã được lưu xuống file strLocal
                        int bRead = 0;


                        byte[] downBuffer = new byte[2048];


                        // Resetting the counter before starting the timer makes the first tick
                        // measure only this file.
                        tongbytesSize = 0;
                        timer.Start();
                        while ((bRead = strResponse.Read(downBuffer, 0, downBuffer.Length)) > 0)
                        {

                            // Lưu nội dung lấy được xuống file Local
                            strLocal.Write(downBuffer, 0, bRead);
                            
                            tongbytesSize += bRead;
                            // BeginInvoke queues the update without waiting. strLocal.Length is
                            // the total written so far, not the size of this chunk.
                            this.Dispatcher.BeginInvoke(new UpdateProgessCallback(this.UpdateProgress),new object[] { strLocal.Length, fileSize });
                        }
                    }
                    finally
                    {
                        // There is no catch, so a failing request still closes the streams and
                        // stops the timer here. The exception then leaves Download, which ends the
                        // thread and skips the remaining files and WriteBat.
                        if (strResponse != null) strResponse.Close();
                        if (strLocal != null) strLocal.Close();
                        if (webRequest != null) webRequest.Abort();
                        if (webResponse != null) webResponse.Close();
                        wcDownload.Dispose();
                        timer.Stop();
                    }
                }
            }
            // Runs on the same background thread, and only after every row has downloaded.
            WriteBat();
            flag = true;
        }
        private void timer_Tick(object sender, EventArgs e)
        {
            // The tick interval is one second, so bytes divided by 1000 gives KB per second. For
            // example, 51200 bytes since the last tick shows as "51.20 KB/giây".
            tocdo = tongbytesSize/1000.0;
            label1.Content = String.Format("{0:0.00} KB/giây", tocdo);
            tongbytesSize = 0;
        }


        /// <summary>
        /// Runs on the UI thread. For example, BytesRead 524288 and TotalBytes 1048576 show 0.50
        /// MB, 1.00 MB and 50%. When ContentLength is -1 because the size is unknown, the
        /// TotalBytes &gt; 0 test gives 0%.
        /// </summary>
        private void UpdateProgress(Int64 BytesRead, Int64 TotalBytes)
        {
            double BytesMB = BytesRead / (1024.0 * 1024.0);
            double TotalMB = TotalBytes / (1024.0 * 1024.0);
            label2.Content = String.Format("{0:0.00} MB", BytesMB);
            label3.Content = String.Format("{0:0.00} MB", TotalMB);
            PercentProgress = TotalBytes > 0 ? Convert.ToInt16((BytesRead * 100) / TotalBytes) : 0;
            lbltile.Content = PercentProgress.ToString() + "%";
            pgbtrangthai.Value = PercentProgress;
            lbltrangthai.Content = "File thứ " + stt.ToString() + " trong tổng số " + App.dtUpdate.Rows.Count.ToString() + " file đang được tải về máy ...";
        }

        public void Window_Download()
        {
            Show();
            // The interval and Tick handler are set before the thread starts, because Download
            // starts the timer.
            timer.Interval = new TimeSpan(0, 0, 1);
            timer.Tick += new EventHandler(timer_Tick);
            thrDownload = new Thread(new ThreadStart(Download));
            thrDownload.Start();
        }

        /// <summary>
        /// Makes one pass per row in App.dtUpdate, and each pass also reloads the connection string
        /// and starts Update.exe again.
        /// </summary>
        public void WriteBat()
        {
            for (int i = 0; i < App.dtUpdate.Rows.Count; i++)
            {
                try
                {
                    string sPath = Path.GetTempPath();
                    Process doit = new Process();
                    
                    // Giải nén
                    doit.StartInfo.FileName = String.Format("\"{0}{1}\"", sPath, Path.GetFileName(App.dtUpdate.Rows[i]["link"].ToString()));
                    Debug.WriteLine(doit.StartInfo.FileName);
                    // WaitForExit blocks until this downloaded file finishes, so the updater
                    // starts only after it.
                    doit.StartInfo.Arguments = "\\wait";
                    doit.Start();
                    doit.WaitForExit();

                    // chạy update
                    string exePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    exePath = System.IO.Path.Combine(exePath, "fastdb.xml");
                    Debug.WriteLine(exePath, "1");
                    // exePath is reused here to hold the connection string. It is empty when
                    // LoadFastDb fails.
                    exePath = LoadFastDb(exePath);
                    Debug.WriteLine(exePath.Length > 0 ? "connection string loaded" : "no connection string", "2");
                    string FilePath=Path.Combine(sPath, "FA11\\Update.exe");
                    Debug.WriteLine(FilePath, "3");
                    // Doubles each run of backslashes in front of a quote and escapes the quote,
                    // so a"b becomes a\"b. Together with the doubled trailing backslashes in the
                    // next line (abc\ becomes abc\\), the value stays one argument once it is
                    // wrapped in quotes.
                    string argValue = Regex.Replace(exePath, @"(\\*)""", @"$1$1\""");
                    argValue = Regex.Replace(argValue, @"(\\+)$", "$1$1");
                    string arg = string.Format("/c \"{0}\"", argValue);
                    Debug.WriteLine(FilePath, "4");
                    // Process.Start does not wait for Update.exe to exit.
                    Process.Start(FilePath, arg);
                }
                catch (Exception ex)
                {
                    // A failure is shown for that row and the loop moves on to the next one.
                    MessageBox.Show(ex.Message);
                }
            }
            // Close is queued to the UI thread because WriteBat runs on the download thread.
            this.Dispatcher.BeginInvoke(new ThreadStart(delegate()
            {
                this.Close();
            }));
        }

        
        private bool flag = false;
        private void frmdownl_Closing(object sender, CancelEventArgs e)
        {
            if (flag == true)
                this.Dispatcher.BeginInvoke(new ThreadStart(delegate()
                {
                    this.Close();
                }));
            else
                e.Cancel = true;
        }

        /// <summary>
        /// Expects configuration/Setting elements with name="SqlServerConnectString" and uses the
        /// first table row whose Default column trims to "1". It returns "" when there are no rows,
        /// no default row, or any exception, for example First() finding no matching Setting; in
        /// that last case it shows a message first.
        /// </summary>
        public static string LoadFastDb(string filename)
        {
            try
            {
                DataTable dt = null;
                XDocument doc = XDocument.Load(filename);
                System.Xml.Linq.XElement setting = (from p in doc.Elements("configuration").Elements("Setting")
                                                    where (string)p.Attribute("name") == "SqlServerConnectString"
                                                    select p).First();

                dt = DataTableFromXML(setting);
                if (dt.Rows.Count == 0) return "";

                DataRow rs = (from x in dt.Rows.Cast<DataRow>()
                              where x["Default"].ToString().Trim() == "1"
                              select x).FirstOrDefault();
                if (rs == null) return "";
                SqlConnectionStringBuilder connect = new SqlConnectionStringBuilder();
                connect.DataSource = rs["DataSource"].ToString();
                connect.InitialCatalog = rs["InitialCatalog"].ToString();
                connect.UserID = rs["UserID"].ToString();
                // The stored password goes through XorStr with type 0 before it is placed in the
                // connection string.
                connect.Password = XorStr(rs["Password"].ToString(), M_Login_Code_String, 0);
                return connect.ConnectionString;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return "";
        }

        /// <summary>
        /// Uses the first descendant element as a row template: its descendants become string
        /// columns, and every descendant with the template's name becomes a row. For
        /// &lt;Setting&gt;&lt;Item&gt;&lt;A&gt;1&lt;/A&gt;&lt;/Item&gt;&lt;Item&gt;&lt;A&gt;2&lt;/A&gt;&lt;/Item&gt;&lt;/Setting&gt;
        /// this gives column A with rows 1 and 2. An element with no child nodes returns an empty
        /// table.
        /// </summary>
        public static DataTable DataTableFromXML(System.Xml.Linq.XElement x)
        {
            DataTable tbl = new DataTable();
            if (x.Nodes().Count() > 0)
            {
                System.Xml.Linq.XElement parent = (from p in x.Descendants() select p).First();

                foreach (System.Xml.Linq.XElement elRow in parent.Descendants())
                {
                    tbl.Columns.Add(new DataColumn(elRow.Name.ToString(), typeof(String)));
                }
                var rows = from p in x.Descendants(parent.Name.ToString()) select p;

                DataRow dr;
                foreach (System.Xml.Linq.XElement row in rows)
                {
                    dr = tbl.NewRow();
                    foreach (System.Xml.Linq.XElement y in row.Descendants())
                        dr[y.Name.ToString()] = y.Value;
                    tbl.Rows.Add(dr);
                }
                // The added "select" column is set to true on every row.
                tbl.Columns.Add(new DataColumn("select", typeof(Boolean)));
                foreach (DataRow row in tbl.Rows)
                {
                    row["select"] = true;
                }
            }
            return tbl;
        }

        /// <summary>
        /// Shifts each character within the 224-code range from 32 to 255 by the matching key
        /// character, with the key repeating through i % stStr.Length. Type 0 adds the shift and
        /// any other type subtracts it, so running type 0 and then type 1 with the same key gives
        /// the input back. For example, 'A'(65) with key 'B'(66): 33 + 34 = 67, plus 224 gives 291,
        /// mod 224 gives 67, plus 32 gives 'c'(99).
        /// </summary>
        private static string XorStr(string sCode0, string stStr, int sType)
        {
            string Str = "";
            int i = 0;
            sType = sType == 0 ? +1 : -1;
            for (i = 0; i < sCode0.Length; i++)
            {
                char CV = stStr.Substring(i % stStr.Length, 1).ToCharArray()[0];
                Str += (char)(((byte)(sCode0.Substring(i, 1).ToCharArray()[0]) - 32 + sType * ((byte)CV - 32) + 224) % 224 + 32);
            }
            return Str;
        }
    }
}
