/*
 * Starts the application: it connects the shared remoting object, picks a menu id and runs
 * StartUp, which drives the whole screen. Any startup failure is shown in a message box and ends
 * the application. The file also defines a one-way converter that returns the same fixed mask
 * string for any input.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using JalroTra;
using SysLib;
namespace COSXLT.COHSQD
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
                StartUp su = new StartUp();
                // The first command-line argument, when present, selects the menu entry; otherwise
                // a fixed default id is used.
                StartupBase.Menu_Id = (e.Args.Count() > 0) ? e.Args[0].ToString() : "11.16.07";
                su.Run();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                Shutdown();
            }
        }
    }

    class FormatToMaskConverter : IValueConverter
    {

        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            string Output = "{double:-6.5}";

            return Output;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
