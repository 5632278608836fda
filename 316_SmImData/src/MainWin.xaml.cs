/*
 * Shows the log and progress of an `Importer` run in a window whose static helpers can be called
 * from any thread. Each helper queues a lambda on the application dispatcher at Background
 * priority, finds the window through `StartUp.MainWindow`, and swallows any exception, so that
 * field must be set before the helpers are used. Log rows go into `tblAction`, which is bound to
 * the list. `State` drives the Start/Cancel/Restart button. Loading the window starts the importer
 * and closing it stops the importer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using Infragistics.Windows.Editors;
using DalnoLio;

namespace SmImData
{
    /// <summary>
    /// Interaction logic for MainWin.xaml
    /// </summary>
    public partial class MainWin : Form
    {
        /// <summary>
        /// Columns are TableName, State, Descript and Message in that order; `AddAction` fills them
        /// by position, and the row filters match on the State column by name.
        /// </summary>
        DataTable tblAction =new DataTable("Log");
        Importer convert = new Importer();

        public MainWin()
        {
            InitializeComponent();

            this.tblAction.Columns.Add("TableName");
            this.tblAction.Columns.Add("State");
            this.tblAction.Columns.Add("Descript");
            this.tblAction.Columns.Add("Message");
            // Binding to `DefaultView` means any `RowFilter` set by the log and error handlers
            // also changes what the list shows.
            this.lst.ItemsSource = this.tblAction.DefaultView;

        }
        private void FrmMainWin_Loaded(object sender, RoutedEventArgs e)
        {
            this.convert.Start();
        }
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            this.convert.Stop();
            base.OnClosing(e);
        }

        public static void AddAction(params string[] values)
        {
            try
            {
                // `BeginInvoke` returns at once, so the row is added later on the UI thread;
                // `AcceptChanges` leaves every row in the unchanged state.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    MainWin self =StartUp.MainWindow;
                    self.tblAction.Rows.Add(values);
                    self.tblAction.AcceptChanges();
                }), System.Windows.Threading.DispatcherPriority.Background, null);
            }
            catch (Exception) { }
        }
        public static void SetReady()
        {
            try
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    MainWin self = StartUp.MainWindow;
                    self.txtAction.Visibility = Visibility.Visible;
                    self.msg.Text = "Ready";
                }), System.Windows.Threading.DispatcherPriority.Background, null);
            }
            catch (Exception) { }
        }

        public static void SetMessage(string text)
        {
            try
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                    MainWin self = StartUp.MainWindow;
                    self.msg.Text = text;
                }), System.Windows.Threading.DispatcherPriority.Background, null);
            }
            catch (Exception) { }
        }

        public static void SetTableCount(int count)
        {
            try
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    MainWin self =StartUp.MainWindow;
                    self.bar.Maximum = count;
                    // A maximum of 0 means there is nothing to process, so the label reads 100%
                    // straight away.
                    if (self.bar.Maximum == 0)
                        self.percent.Content = "100%";
                    else self.percent.Content = "0%";
                }), System.Windows.Threading.DispatcherPriority.Background, null);
            }catch(Exception)
            { }
        }

        public static void SetValue(int num)
        {
            try
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    MainWin self =StartUp.MainWindow;
                    self.bar.Value = num;
                    // Example: num 3 with Maximum 8 gives 37.5, shown as "37.5%"; 1 of 3 gives
                    // "33.33%". With Maximum 0 and num not 0, the label is left as it was.
                    if (num == self.bar.Maximum)
                        self.percent.Content = "100%";
                    else
                        if (self.bar.Maximum != 0)
                        self.percent.Content = string.Format("{0:##0.0#}%", ((double)num * 100) / self.bar.Maximum);
                }), System.Windows.Threading.DispatcherPriority.Background, null);
            }
            catch (Exception) { }
        }
        /// <summary>
        /// 0 means idle and 1 means a run was started from the button; only `Completed` and the
        /// button handler change it.
        /// </summary>
        int State = 0;

        /// <summary>
        /// `error` is a count: 1 shows "1 error", 2 shows "2 errors", and 0 leaves the error text
        /// hidden.
        /// </summary>
        public static void Completed(int error)
        {
            try
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    MainWin self =StartUp.MainWindow;
                    self.State = 0;
                    // Called from inside the UI lambda, `SetMessage` and `AddAction` still queue
                    // further dispatcher work instead of updating the window directly.
                    SetMessage("Completed");
                    if (error > 0)
                    {
                        if (error == 1)
                            self.txtError.Text = string.Format("{0} error", error);
                        else
                            self.txtError.Text = string.Format("{0} errors", error);
                        self.txtError.Visibility = Visibility.Visible;
                    }
                    MainWin.AddAction("",
                        "",
                        "",
                        "          ================= Completed =================");
                    self.txtAction.Text = "Restart";
                    self.txtLog.Visibility = Visibility.Visible;
                    ExMessageBox.Show(170, "Chương trình đã thực hiện xong!",
                        MessageBoxButton.OK, MessageBoxImage.Information);
                }), System.Windows.Threading.DispatcherPriority.Background, null);
            }
            catch (Exception)
            { }
        }

        private void cancel_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            switch (this.State)
            {
                case 0:
                    // Keeps only the first log row. Its values are copied into a new row because
                    // `Rows.Clear` removes the original. The filter is also cleared before the
                    // importer restarts.
                    if (this.tblAction.Rows.Count > 1)
                    {
                        DataRow drNew = this.tblAction.NewRow();
                        drNew.ItemArray = this.tblAction.Rows[0].ItemArray;
                        this.tblAction.Rows.Clear();
                        this.tblAction.Rows.Add(drNew);
                        this.tblAction.DefaultView.RowFilter = "";
                    }
                    this.convert.Start();
                    this.State = 1;
                    this.txtAction.Text = "Cancel";
                    this.txtLog.Visibility= Visibility.Collapsed;
                    break;
                // A second click while running stops the importer and returns the button to Start.
                case 1:
                    this.convert.Stop();
                    this.State = 0;
                    MainWin.SetMessage("User canceled");
                    this.txtAction.Text = "Start";
                    this.txtLog.Visibility = Visibility.Visible;
                    break;
            }
        }

        private void log_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog saveFileDialog1 = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog1.Filter = "Xml|*.Xml";

            // Show save file dialog box
            Nullable<bool> result = saveFileDialog1.ShowDialog();

            // Process save file dialog box results
            if (result != true)
            {
                return;
            }
            // Only rows whose State is not 'OK' are written to the XML file. The filter stays
            // applied afterwards, so the list then shows only those rows.
            this.tblAction.DefaultView.RowFilter = "State <> 'OK'";
            this.tblAction.DefaultView.ToTable().WriteXml(saveFileDialog1.FileName);
        }

        private void error_MouseLeftButtonDown(object sender, System.Windows.RoutedEventArgs e)
        {
            // The `Tag` acts as a toggle: "1" switches to showing non-OK rows and "2" switches
            // back to showing all rows.
            switch (this.txtError.Tag.ToString())
            {
                case "1":
                    this.txtError.Tag = "2";
                    this.tblAction.DefaultView.RowFilter = "State <> 'OK'";
                    break;
                case "2":
                    this.txtError.Tag = "1";
                    this.tblAction.DefaultView.RowFilter = "";
                    break;
            }
        }
    }
}
