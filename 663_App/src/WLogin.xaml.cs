/*
 * Shows a topmost window, hidden from the taskbar, whose bar fills on a timer before a login
 * starts. StartProgress sets the bar to 1 and starts a 100 ms timer. Each tick adds one through
 * UpdateProgress, and once the bar is within 2 of Maximum the timer stops and Login gets Id and 2,
 * so Id must be set before then.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.ComponentModel;
using System.Runtime.Remoting.Messaging;
using System_Library;

namespace App
{
    public partial class ProgressWindow : Window
    {
        public BackgroundWorker Worker;
        string pgstatus = "";
        string sId = "";
        DispatcherTimer timer = new DispatcherTimer();
        public ProgressWindow(double pTotalProgess)
        {
            InitializeComponent();
            this.ShowInTaskbar = false;
            Progress.Maximum = pTotalProgess;
            Progress.Value = 0;
            this.Topmost = true;
            // The status text changes only when M_LAN is "VN"; otherwise it keeps the text set in
            // markup.
            if (JalroTra.StartupBase.M_LAN == "VN") StatusText.Text = "Đang chuẩn bị...";
            timer.Interval = TimeSpan.FromMilliseconds(100);
            timer.Tick += this.timer_Tick;
        }

        /// <summary>
        /// Reads and writes the bar's Maximum, not its Value.
        /// </summary>
        public double pgValue
        {
            get { return Progress.Maximum; }
            set { Progress.Maximum = value; }
        }
        public string pgStatus
        {
            get { return pgstatus; }
            set { pgstatus = value; }
        }
        internal string Id
        {
            get { return sId; }
            set { sId = value; }
        }

        /// <summary>
        /// The bar moves only when the new worker is not busy, and the status text changes only
        /// when pgStatus is non-empty.
        /// </summary>
        public void UpdateProgress(double p)
        {
            Worker = new BackgroundWorker();
            Worker.WorkerReportsProgress = true;
            Worker.WorkerSupportsCancellation = true;
            Worker.CancelAsync();
            var foundError = Worker.IsBusy;
            if (!foundError)
            {
                Progress.Value = p;
                foundError = string.IsNullOrEmpty(pgStatus);
                if (!foundError)
                {
                    StatusText.Text = pgStatus;
                }
            }
            // Running an empty delegate at Background priority lets pending layout and render work
            // run first, so the bar repaints during the call.
            Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Background,
                new System.Threading.ThreadStart(delegate { }));
        }

        internal void StartProgress()
        {
            UpdateProgress(1);
            timer.Start();
            System_Library.Aero.StartGlass(this);
        }

        void timer_Tick(object sender, EventArgs e)
        {
            UpdateProgress(Progress.Value + 1);
            // With Maximum 50, the bar counts up from 1 and stops after 47 ticks at 48, about 4.7
            // seconds.
            if (Progress.Value < Progress.Maximum - 2) return;
            timer.Stop();
            timer.Tick -= this.timer_Tick;
            // Once timer is cleared, the countdown runs only once for each window.
            timer = null;
            JalroTra.StartupBase.SysObj.Login(Id, 2);
        }
    }
}
