/*
 * Starts the program from the startup event and connects the shared system object through the
 * remoting client before anything else reads it. It then picks the menu id from the first
 * command-line argument and runs the startup sequence. Any exception from these steps is shown in
 * a message box rather than rethrown. The converter class beside it supplies a fixed format string
 * to bindings.
 */
using System;
using System.Windows;
using SysLib;
using JalroTra;
using System.Windows.Controls;
using System.Linq;

namespace COVVSD0
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App 
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
                var startup = new StartUp();
                // With no command-line arguments the fixed default menu id is used, so a plain
                // launch still opens a menu.
                StartupBase.Menu_Id = (e.Args.Count() > 0 ? e.Args[0].ToString() : "10.03.04");
                startup.Run();
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }

        }
    }

    class FormatToMaskConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Ignores the bound value and culture and always returns the same format string.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string format = "{double:-6.5}";
            return (format);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only: any binding that writes back through this converter throws.
            throw new NotSupportedException();
        }
    }
}
