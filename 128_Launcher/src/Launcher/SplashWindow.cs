using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace Launcher
{
    public partial class SplashWindow : System.Windows.Window
    {
        private System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();

        private int tickCount;

        public SplashWindow()
        {
            this.InitializeComponent();
        }

        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Icon = (System.Windows.Media.ImageSource)new System.Windows.Media.ImageSourceConverter().ConvertFromString(string.Concat(Launcher.LauncherApp.baseDirectory, "CalbeVan.ico"));
            this.timer.Interval = new System.TimeSpan(0, 0, 1);
            this.timer.Tick += new System.EventHandler(this.tm_Tick);
            if (Launcher.LauncherApp.ActivationState == "BoxFlag")
            {
                this.statusLabel.Content = "请检查Communicator.exe.config文件是否存在。";
                this.okButton.Content = "忽略";
            }
            this.timer.Start();
        }

        private void tm_Tick(object sender, System.EventArgs e)
        {
            this.tickCount++;
            if (this.tickCount >= 3)
            {
                this.timer.Stop();
                this.Close();
            }
        }

        private void btnOK_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.timer.Stop();
            this.Close();
        }
    }
}
