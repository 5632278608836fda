/*
 * The main window shows a run log in a DataTable bound to the list, with a progress bar and status
 * texts. On load it requires the Login dialog to succeed before calling convert.Init, and closing
 * or cancelling calls convert.Stop. The static helpers can be called from any thread. Each one
 * queues its work on the application dispatcher at Background priority, looks up the main window
 * and updates it there. State tracks whether a run is still cancellable: Completed and the cancel
 * handler both set it to 0 and switch the UI into log mode.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace UpdateNew
{
    /// <summary>
    /// MainWin.xaml 的交互逻辑
    /// </summary>
    public partial class MainWin : Window
    {
        /// <summary>
        /// Each row is one log entry. The list displays it, the log handler saves it as XML, and
        /// the error handler filters it on the flag column.
        /// </summary>
        DataTable tblAction = new DataTable("Log");
        Program convert = new Program();

        public MainWin()
        {
            InitializeComponent();

            // The columns are untyped and positional. AddAction fills them in this order, so
            // callers must pass TableName, State, Message and flag in sequence.
            tblAction.Columns.Add("TableName");
            tblAction.Columns.Add("State");
            tblAction.Columns.Add("Message");
            tblAction.Columns.Add("flag");

            // The list binds to DefaultView so that RowFilter changes made in the error handler
            // show up immediately.
            lst.ItemsSource = tblAction.DefaultView;

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Login frm = new Login();
            bool? ok = frm.ShowDialog();
            // Only an explicit false closes the window; a null result falls through to Init.
            if (ok == false)
            {
                // Closing here still runs OnClosing, so convert.Stop is called even though Init
                // never ran.
                this.Close();
                return;
            }
            convert.Init();
        }


        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            convert.Stop();
            base.OnClosing(e);
        }




        /// <summary>
        /// Because the row is added later on the UI thread, this returns before the log changes.
        /// The try catches only failures of queuing; exceptions inside the callback surface on the
        /// dispatcher instead.
        /// </summary>
        public static void AddAction(params string[] values)
        {
            try
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    MainWin w = Application.Current.MainWindow as MainWin;
                    // The values fill columns left to right, and missing trailing values leave
                    // those cells empty. More than four values makes Rows.Add throw inside the
                    // callback.
                    w.tblAction.Rows.Add(values);
                    // Committing each row leaves the table with no pending Added state.
                    w.tblAction.AcceptChanges();
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shows the cancel control and enables its menu item, which marks the run as cancellable
        /// from the UI.
        /// </summary>
        public static void SetReady()
        {
            try
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    MainWin w = Application.Current.MainWindow as MainWin;
                    w.txtAction.Visibility = Visibility.Visible;
                    w.mnuAction.IsEnabled = true;
                    w.msg.Content = "Ready";
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
            catch (Exception)
            {
            }
        }

        public static void SetMessage(string text)
        {
            try
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    MainWin w = Application.Current.MainWindow as MainWin;
                    w.msg.Content = text;
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
            catch (Exception)
            {
            }
        }

        public static void SetTableCount(int count)
        {
            try
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    MainWin w = Application.Current.MainWindow as MainWin;
                    w.bar.Maximum = count;
                    // A zero count means there is nothing to process, so 100% is shown straight
                    // away instead of 0%.
                    if (w.bar.Maximum == 0)
                        w.percent.Content = "100%";
                    else
                        w.percent.Content = "0%";
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
            catch (Exception)
            {
            }
        }

        public static void SetValue(int num)
        {
            try
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    MainWin w = Application.Current.MainWindow as MainWin;
                    w.bar.Value = num;

                    // An exact match shows "100%". Otherwise, with num 1 of 3, the value is
                    // 33.333…, formatted as "33.33%", and 2 of 8 gives "25.0%". When Maximum is 0
                    // and num is not, the percent label is left unchanged.
                    if (num == w.bar.Maximum)
                        w.percent.Content = "100%";
                    else if (w.bar.Maximum != 0)
                        w.percent.Content = string.Format("{0:##0.0#}%", 1.0 * num / w.bar.Maximum * 100);

                }), System.Windows.Threading.DispatcherPriority.Background);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The value is 1 while a run can be cancelled and 0 once it has completed or been
        /// cancelled.
        /// </summary>
        int State = 1;
        public static void Completed(int error)
        {
            try
            {
                // Both callbacks are posted at the same priority, so this UI update runs before
                // the message box below.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    MainWin w = Application.Current.MainWindow as MainWin;
                    w.State = 0;
                    // These helpers post fresh dispatcher items instead of acting at once, so the
                    // status text and marker row are queued behind the message box already posted.
                    SetMessage("Completed");
                    AddAction("", "", "          ================= Completed =================");
                    // An error count of 1 reads "1 error" and 3 reads "3 errors". With 0, txtError
                    // is left as it was.
                    if (error > 0)
                    {
                        if (error == 1)
                            w.txtError.Text = string.Format("{0} error", error);
                        else
                            w.txtError.Text = string.Format("{0} errors", error);
                        w.txtError.Visibility = Visibility.Visible;
                    }
                    // The action control is hidden and the log control shown, the same switch the
                    // cancel handler makes.
                    w.txtAction.Visibility = Visibility.Hidden;
                    w.txtAction.IsEnabled = false;
                    w.mnuAction.IsEnabled = false;
                    w.txtLog.Visibility = Visibility.Visible;
                    w.mnuLog.IsEnabled = true;
                }), System.Windows.Threading.DispatcherPriority.Background);

                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // This tells the user in Vietnamese that the program has finished.
                    MessageBox.Show("Chương trình đã thực hiện xong!");
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
            catch (Exception)
            {
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
        }

        private void cancel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The guard makes repeat clicks, or clicks after Completed, do nothing.
            if (State != 1) return;

            convert.Stop();
            State = 0;
            SetMessage("User canceled");
            this.txtAction.Visibility = Visibility.Hidden;
            this.txtAction.IsEnabled = false;
            this.mnuAction.IsEnabled = false;
            this.txtLog.Visibility = Visibility.Visible;
            this.mnuLog.IsEnabled = true;
        }

        private void log_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.Filter = "Xml|*.Xml";
            bool? ok = dlg.ShowDialog();
            // A cancelled or null dialog result saves nothing.
            if (!ok.HasValue || !ok.Value) return;

            // DataTable.WriteXml writes every row of the table, whatever RowFilter the view
            // currently has.
            tblAction.WriteXml(dlg.FileName);
        }

        #region MenuItem
        private void mnuExit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void mnuAction_Click(object sender, RoutedEventArgs e)
        {
            // This reuses the click handler with a null event argument, which that handler never
            // reads.
            cancel_MouseLeftButtonDown(this.txtAction, null);
        }

        private void mnuLog_Click(object sender, RoutedEventArgs e)
        {
            this.log_MouseLeftButtonDown(this.txtLog, null);
        }

        private void error_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            // Tag toggles between "1" (all rows shown) and "2" (only rows whose flag is not 'OK').
            // Any other Tag value changes nothing.
            switch (this.txtError.Tag.ToString())
            {
                case "1":
                    this.txtError.Tag = "2";
                    this.tblAction.DefaultView.RowFilter = "flag <> 'OK'";
                    break;
                case "2":
                    this.txtError.Tag = "1";
                    this.tblAction.DefaultView.RowFilter = "";
                    break;
            }
        }
        #endregion

    }
}
