/*
 * Progress window that stays on top and out of the taskbar. ShowAndRun shows it, and a 100 ms
 * dispatcher timer then advances the bar by one per tick until it reaches Maximum, stops the timer
 * and hides the window. Set can also be called directly to move the bar and show pgStatus.
 */
using System;
using System.Windows;

namespace LorlaNor
{
    /// <summary>
    /// Interaction logic for FrmWaiting.xaml
    /// </summary>
    public partial class FrmWaiting : Window
    {
        /// <summary>
        /// Reads and writes the bar's Maximum, not its current value.
        /// </summary>
        public double pgValue { get { return PBar.Maximum; } set { PBar.Maximum = value; } }
        public string pgStatus { get; set; }
        private System.Windows.Threading.DispatcherTimer timer =
          new System.Windows.Threading.DispatcherTimer();

        public System.ComponentModel.BackgroundWorker mWorker;
        public FrmWaiting(double maximum)
        {
            InitializeComponent();
            this.ShowInTaskbar = false;
            this.PBar.Maximum = maximum;
            this.PBar.Value = 0;
            this.Topmost = true;

            if (JalroTra.StartupBase.M_LAN != "V")
                lblMessage.Text = "Processing ...";
        }

        public void Set(double value)
        {
            mWorker = new System.ComponentModel.BackgroundWorker();
            mWorker.WorkerReportsProgress = true;
            mWorker.WorkerSupportsCancellation = true;
            mWorker.RunWorkerAsync();
            if (!mWorker.CancellationPending)
            {
                this.PBar.Value = value;
                if (!string.IsNullOrEmpty(pgStatus))
                    lblMessage.Text = pgStatus;
            }

            // Invoking an empty delegate at Background priority lets queued work of higher
            // priority, such as rendering, run first, so the bar repaints during a blocking call.
            System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke
             (System.Windows.Threading.DispatcherPriority.Background,
              new System.Threading.ThreadStart(delegate { }));

        }

        internal void ShowAndRun()
        {
            Set(1);
            timer.Interval = TimeSpan.FromMilliseconds(100);
            timer.Tick += new EventHandler(timer_Tick);
            timer.Start();
            this.Show();
        }

        void timer_Tick(object sender, EventArgs e)
        {
            // Example: with Maximum 10, the bar goes from 1 to 10 in nine ticks, about 0.9
            // seconds, before the window hides.
            Set(this.PBar.Value + 1);
            if (this.PBar.Value < this.PBar.Maximum)
                return;

            timer.Stop();
            timer.Tick -= new EventHandler(timer_Tick);
            timer = null;
            this.Hide();
        }
    }
}
