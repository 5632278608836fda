/*
 * Starts the program by filling the shared remote system object, picking the menu id from the
 * first command-line argument (or a fixed default), and handing control to StartUp.Run. It also
 * defines two one-way binding converters for the filter form: one turns a year and a period into a
 * from/to date range text, the other turns a view-kind number into one of two labels.
 */
using System;
using System.Windows;
using System.Linq;
using SysLib;
using System.Globalization;
using System.Windows.Data;
using JalroTra;
using LorlaNor.SM.FormBrowse;

namespace COSXLT.COTHE_GTSP3
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        #region
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // This must run first because StartUp.Run reads StartupBase.SysObj to load the command
            // info for Menu_Id.
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            // With no arguments the fixed default id is used, so the program can start on its own;
            // the id selects the command row that StartUp.Run loads.
            StartupBase.Menu_Id = (e.Args.Count() > 0 ? e.Args[0].ToString() : "11.04.11");
            StartUp _start = new StartUp();
            _start.Run();
        }
        #endregion


    }

    /// <summary>
    /// Multi-binding converter where values[0] is the year and values[1] the period; e.g. 2024 and
    /// 3 give the start and end dates from StartOfPeriod/EndOfPeriod joined by " -&gt; ".
    /// </summary>
    internal class FromdateTodateConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            int ky, nam;
            if (int.TryParse(values[0].ToString(), out nam) && int.TryParse(values[1].ToString(), out ky))
            {
                // Years outside 1900..2079 or periods outside 1..12 give an empty label instead of
                // calling the period functions.
                if (nam < 1900 || nam > 2079 || ky < 1 || ky > 12) return "";
                DateTime fromDate = LorlaNor.NgayTC.StartOfPeriod(nam, ky);
                DateTime toDate = LorlaNor.NgayTC.EndOfPeriod(nam, ky);
                return string.Format("{0} -> {1}", fromDate.ToShortDateString(), toDate.ToShortDateString());
            }
            // Non-numeric input, such as an editor that is still empty, also yields an empty
            // label.
            return "";
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // The converter is display-only, so converting back throws.
            throw new NotImplementedException();
        }
    }
    internal class DauCuoiConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int kieuxem;
            // Only the integer 1 gives the first label; any other integer such as 0 or 2 gives the
            // second, and non-numeric text gives an empty string.
            if (int.TryParse(value.ToString(), out kieuxem))
            {
                if (kieuxem == 1)
                {
                    return "Đầu kỳ";
                }
                else
                {
                    return "Cuối kỳ";
                }
            }
            return "";

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
