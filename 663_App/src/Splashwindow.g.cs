namespace App {
    public partial class CountdownWindow : System.Windows.Window {
        public CountdownWindow() {
            System.Windows.Threading.DispatcherTimer timer;
            InitializeComponent();
            Owner = System.Windows.Application.Current.MainWindow;
            timer = new System.Windows.Threading.DispatcherTimer();
            timer.Tick += (object o, System.EventArgs e) => {
                Close();
            };
            timer.Interval = new System.TimeSpan(0, 1, 0);
            timer.Start();
        }
        private void btnCancel_Click(object sender, System.Windows.RoutedEventArgs e) {
            Close();
        }
        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e) {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
    }
}
