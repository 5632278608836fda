/*
 * A status window that App shows modally after writing the files. It closes itself about three
 * seconds after loading, or earlier when OK is clicked. In the alternate sync mode it replaces its
 * label and button texts on load.
 */
namespace CalbeVanSynchro
{
    public partial class frmWait : System.Windows.Window
    {
        System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
        /// <summary>
        /// Counts one-second ticks; the third tick closes the window.
        /// </summary>
        private int tickCount = 0;
        public frmWait()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Loads the icon from a file in App.BaseDirectory, which must already be trimmed to
            // the folder.
            this.Icon = (System.Windows.Media.ImageSource)new System.Windows.Media.ImageSourceConverter().ConvertFromString(System.IO.Path.Combine(App.BaseDirectory, EmbeddedAssemblies.StringTable.Get(355)));
            timer.Interval = new System.TimeSpan(0, 0, 1);
            timer.Tick += new System.EventHandler(tm_Tick);

            if (App.SyncMode == EmbeddedAssemblies.StringTable.Get(11))
            {
                StatusLabel.Content = EmbeddedAssemblies.StringTable.Get(372);
                OkButton.Content = EmbeddedAssemblies.StringTable.Get(451);
            }

            timer.Start();
        }

        private void tm_Tick(object sender, System.EventArgs e)
        {
            tickCount++;
            if (tickCount < 3)
            {
                return;
            }
            timer.Stop();
            this.Close();
        }

        private void btnOK_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Stops the timer so no tick fires after the window has closed.
            timer.Stop();
            this.Close();
        }
    }
}
