/*
 * Starts the application by connecting to the server's remote system object, closing with a
 * warning if none is obtained, then taking a menu id and record key from the command line and
 * running the startup sequence. A separate one-way value converter passes binding values to
 * JalroTra's format converter.
 */
using JalroTra;
using System;
using System.Linq;
using System.Windows;
using SysLib;
using System.Windows.Data;
using System.Globalization;
using SmVoucherLib;

namespace ZCINCTPXV
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Fills StartupBase.SysObj through the ref argument; the null check below depends on
            // it.
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            // A failed connection shows a warning and ends the application.
            if (StartupBase.SysObj == null)
            {
                MessageBox.Show("Can not connect to server. Please login again", "Connection Error", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                Shutdown();
                // Shutdown does not end this method, so the return keeps StartUp from running
                // without a connection.
                return;
            }

            StartUp startUp = new StartUp();
            // For example, arguments "A" "B" give menu "A" and record "B"; one argument leaves the
            // record empty; none selects menu "08.01.09".
            StartupBase.Menu_Id = (e.Args.Count()) > 0 ? e.Args[0].ToString() : "08.01.09";
            StartUpTrans.Editing_Stt_Rec = (e.Args.Count()) > 1 ? e.Args[1].ToString() : string.Empty;
            startUp.Run();
        }
    }

    /// <summary>
    /// Each Convert call builds a new ConverterFormat and passes every argument to it unchanged.
    /// </summary>
    public class BindingFormatTonKho : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            JalroTra.ConverterFormat cvt = new JalroTra.ConverterFormat(); // the format-to-mask converter
            return cvt.Convert(value, targetType, parameter, culture);
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // Bindings using this converter must be one-way, because ConvertBack always throws.
            throw new NotImplementedException();
        }

    }

}
