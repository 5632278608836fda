/*
 * Modal notice shown after the files are written. When App.M_LAN is "E" it switches its label and
 * button to English. It closes itself after three one-second timer ticks or when OK is clicked,
 * whichever comes first, and startup then continues.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace CalbeVanSynchro
{
    /// <summary>
    /// Interaction logic for frmWait.xaml
    /// </summary>
    public partial class frmWait : Window
    {
        DispatcherTimer tm = new DispatcherTimer();
        int count = 0;
        public frmWait()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // AppPath has already been trimmed to the executable's folder, so the icon is read
            // from beside the executable.
            Icon = new ImageSourceConverter().ConvertFromString(App.AppPath + "fast.ico") as ImageSource;
            tm.Interval = new TimeSpan(0, 0, 1);
            tm.Tick += tm_Tick;
            if (App.M_LAN == "E")
            {
                lblMessage.Content = "Synchro complete, Press OK to continue!";
                btnOK.Content = "_Ok";
            }
            tm.Start();
          
        }

        private void tm_Tick(object sender, EventArgs e)
        {
            count++;
            // Count reaches 3 on the third tick, about three seconds after the window loads.
            if (count >= 3)
            {
                tm.Stop();
                Close();
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Stopping the timer first keeps later ticks from trying to close the window again.
            tm.Stop();
            Close();
        }
    }
}
