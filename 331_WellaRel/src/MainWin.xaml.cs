/*
 * Shows progress and a row-by-row log for a job driven by an Exporter, and saves copy options to
 * an XML file. The window starts the Exporter when it loads and stops it when it closes. The
 * static helpers queue UI updates onto the dispatcher at Background priority and reach the window
 * through StartUp.MainWindow, so they can be called from threads other than the UI thread. State
 * records whether a run is active, and the action button uses it to choose between restarting and
 * cancelling. CopyInfo writes its date range, copy flags, unit code and workstation id as a
 * one-row XML table with its schema.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Threading;
using Britevex.Windows;
using JalroTra;

namespace WellaRel
{
    /// <summary>
    /// Interaction logic for MainWin.xaml
    /// </summary>
    public partial class MainWin
    {
        /// <summary>
        /// Set to 1 on load and on restart, and to 0 on completion or cancel. The action-button
        /// handler switches on it, so any other value makes a click do nothing.
        /// </summary>
        int State; //0=Ready, 1=DOING

        public MainWin()
        {
            #region Khoi tao va add thông tin cap nhat
            InitializeComponent();
            // AddAction fills these four columns by position, so its arguments must come in the
            // order TableName, State, Descript, Message.
            tblAction.Columns.Add("TableName");
            tblAction.Columns.Add("State");
            tblAction.Columns.Add("Descript");
            tblAction.Columns.Add("Message");
            // Binding to DefaultView lets the RowFilter set by the log and error handlers hide
            // rows without deleting them.
            lst.ItemsSource = tblAction.DefaultView;
            // For any language code other than "V", the log button gets an English caption.
            if (StartupBase.M_LAN != "V")
                txtLog.Text = "Save log";
            #endregion
        }

        /// <summary>
        /// This field initializer runs before the constructor body, so the table already exists
        /// when the constructor adds its columns.
        /// </summary>
        DataTable tblAction = new DataTable("Log");
        /// <summary>
        /// Started on load and on restart, and stopped on close and on cancel.
        /// </summary>
        Exporter convert = new Exporter();

        private void FrmMainWin_Loaded(object sender, RoutedEventArgs e)
        {
            convert.Start();
            // Marks the run as active, so the first click on the action button cancels it.
            State = 1;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Stops the exporter before the base call raises the Closing event.
            convert.Stop();
            base.OnClosing(e);
        }

        /// <summary>
        /// Queues one log row. Missing trailing values leave their columns empty. The try/catch
        /// covers only the BeginInvoke call, not the queued delegate.
        /// </summary>
        public static void AddAction(params string[] values)
        {
            try
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    var frm = StartUp.MainWindow;
                    frm.tblAction.Rows.Add(values);
                    // Commits the added row, so the table keeps no pending row states.
                    frm.tblAction.AcceptChanges();
                }), DispatcherPriority.Background);
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Shows the action button again and sets the status text to "Ready".
        /// </summary>
        public static void SetReady()
        {
            try
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    var frm = StartUp.MainWindow;
                    frm.txtAction.Visibility = Visibility.Visible;
                    frm.msg.Text = "Ready";
                }), DispatcherPriority.Background);
            }
            catch (Exception) { }
        }
        public static void SetMessage(string text)
        {
            try
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    var frm = StartUp.MainWindow;
                    frm.msg.Text = text;
                }), DispatcherPriority.Background);
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Sets the progress bar maximum. A count of 0 means there is nothing to process, so the
        /// label shows 100% at once; otherwise it resets to 0%.
        /// </summary>
        public static void SetTableCount(int count)
        {
            try
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    var frm = StartUp.MainWindow;
                    frm.bar.Maximum = count;
                    if (frm.bar.Maximum == 0)
                        frm.percent.Content = "100%";
                    else
                        frm.percent.Content = "0%";
                }), DispatcherPriority.Background);
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Example: num 3 with maximum 8 gives 37.5%, and num 1 with maximum 3 formats 33.333… as
        /// "33.33%" (one to two decimals). If num equals the maximum, the label shows 100% even
        /// when both are 0. If the maximum is 0 and num is not, the label is left unchanged.
        /// </summary>
        public static void SetValue(int num)
        {
            try
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    var frm = StartUp.MainWindow;
                    frm.bar.Value = num;
                    if (num == frm.bar.Maximum)
                        frm.percent.Content = "100%";
                    else
                        if (frm.bar.Maximum != 0)
                            frm.percent.Content = string.Format("{0:##0.0#}%", ((double)num / frm.bar.Maximum) * 100);
                }), DispatcherPriority.Background);
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Ends a run: setting State to 0 makes the next button click restart the job. The error
        /// label appears only when error is above 0, with "error" for exactly 1 and "errors"
        /// otherwise. SetMessage and AddAction queue further dispatcher work instead of acting
        /// inline.
        /// </summary>
        public static void Completed(int error)
        {
            try
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    var frm = StartUp.MainWindow;
                    frm.State = 0;
                    if (StartupBase.M_LAN == "V")
                        SetMessage("Đã thực hiện xong.");
                    else
                        SetMessage("Completed.");
                    if (error > 0)
                    {
                        if (error == 1)
                            frm.txtError.Text = string.Format("{0} error", error);
                        else
                            frm.txtError.Text = string.Format("{0} errors", error);
                        frm.txtError.Visibility = Visibility.Visible;
                    }
                    
                    if (StartupBase.M_LAN == "V")
                        AddAction("", "", "", "          ================= Thực hiện xong =================");
                    else
                        AddAction("", "", "", "          ================= Completed =================");
                    // Matches the State 0 branch of the click handler, which restarts the job.
                    frm.txtAction.Text = "Restart";
                    frm.txtLog.Visibility = Visibility.Visible;
                   
                    ExMessageBox.Show(170, "Đã thực hiện xong!", MessageBoxButton.OK, MessageBoxImage.Information);
                }), DispatcherPriority.Background);
            }
            catch (Exception) { }
        }

        private void cancel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            switch (State)
            {
                case 0:
                    // Keeps only the first log row. For example, with 5 rows, row 0's values are
                    // copied into a new row before Clear removes the original, and then that copy
                    // is added back.
                    if (tblAction.Rows.Count > 1)
                    {
                        var row = tblAction.NewRow();
                        row.ItemArray = tblAction.Rows[0].ItemArray;
                        tblAction.Rows.Clear();
                        tblAction.Rows.Add(row);
                        // Clears any error filter left from the previous run, so the new rows are
                        // not hidden.
                        tblAction.DefaultView.RowFilter = "";
                    }
                    convert.Start();
                    State = 1;
                    txtAction.Text = "Cancel";
                    txtLog.Visibility = Visibility.Collapsed;
                    break;
                // Cancels the running job. The button then reads "Start", and the next click takes
                // the State 0 branch.
                case 1:
                    convert.Stop();
                    State = 0;
                    SetMessage("User canceled");
                    txtAction.Text = "Start";
                    txtLog.Visibility = Visibility.Visible;
                    break;
            }
        }
        /// <summary>
        /// Exports only the rows whose State is not 'OK', because ToTable copies just the rows
        /// visible through the filter. The filter stays applied to the list after saving.
        /// Cancelling the dialog returns before the filter is changed.
        /// </summary>
        private void log_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var diaglog = new Microsoft.Win32.SaveFileDialog();
            diaglog.Filter = "Xml|*.Xml";
            if (diaglog.ShowDialog() != true) return;
            tblAction.DefaultView.RowFilter = "State <> 'OK'";
            tblAction.DefaultView.ToTable().WriteXml(diaglog.FileName);
        }
        /// <summary>
        /// The Tag toggles between "1" (show all rows, next click filters) and "2" (filtered, next
        /// click shows all). Any other Tag value leaves the view unchanged.
        /// </summary>
        private void error_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            switch (txtError.Tag.ToString())
            {
                case "1":
                    txtError.Tag = "2";
                    tblAction.DefaultView.RowFilter = "State <> 'OK'";
                    break;
                case "2":
                    txtError.Tag = "1";
                    tblAction.DefaultView.RowFilter = "";
                    break;
            }
        }
    }

    #region Profile

    /// <summary>
    /// Holds a date range, eight copy flags, Hd_thue and Ma_Dvcs; Save writes them to disk.
    /// </summary>
    public class CopyInfo
    {
        public DateTime Ngay_ct1 { get; set; }
        public DateTime Ngay_ct2 { get; set; }
        public string FileName { get; set; }

        public bool IsCopyDL { get; set; }
        public bool IsCopyDM { get; set; }
        public bool IsCopyDK { get; set; }
        public bool IsCopyTSCD { get; set; }
        public bool IsCopyCCDC { get; set; }
        public bool IsCopyGTSX { get; set; }
        public bool IsCopyBTTD { get; set; }
        public bool IsCopyBTHTTD { get; set; }
        public string Hd_thue { get; set; }
        public string Ma_Dvcs { get; set; }

        /// <summary>
        /// Writes Info.xml into the given folder. The schema is included, so the DateTime and bool
        /// columns read back with their types. ma_dvcs and ws_id are added by name only, so they
        /// are string columns. Row values are matched to columns by position, which is why IsCopyDK
        /// comes before IsCopyDL to match dk and dl.
        /// </summary>
        public void Save(string path)
        {
            new DataTable("info")
            {
                Columns =
                    {
                        { "ngay_ct1", typeof(DateTime) },
                        { "ngay_ct2", typeof(DateTime) },
                        { "dk", typeof(bool) },
                        { "dl", typeof(bool) },
                        { "dm", typeof(bool) },
                        { "tscd", typeof(bool) },
                        { "ccdc", typeof(bool) },
                        { "gtsx", typeof(bool) },
                        { "bttd", typeof(bool) },
                        { "bthttd", typeof(bool) },
                        { "hd_thue", typeof(string) },
                        "ma_dvcs",
                        "ws_id"
                    },
                Rows =
                    {
                        {
                            Ngay_ct1,
                            Ngay_ct2,
                            IsCopyDK,
                            IsCopyDL,
                            IsCopyDM,
                            IsCopyTSCD,
                            IsCopyCCDC,
                            IsCopyGTSX,
                            IsCopyBTTD,
                            IsCopyBTHTTD,
                            Hd_thue,
                            Ma_Dvcs,
                            StartUp.Ws_Id
                        }
                    }
            }.WriteXml(System.IO.Path.Combine(path, "Info.xml"), XmlWriteMode.WriteSchema);
        }
    }

    #endregion
}
