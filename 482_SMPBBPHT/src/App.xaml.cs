/*
 * Starts the application by setting up the remote system object, choosing the menu id and running
 * StartUp. BindingReadonly is a multi-value converter that returns false only in one case. That
 * case needs the parameter to be "ma_px" or "so_lsx", the first value to be true, and the second
 * value to be missing or blank; every other input returns true.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using JalroTra;

namespace SMPBBPHT
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // The object is passed by ref so the call can assign StartupBase.SysObj, and this
            // happens before StartUp is created and run.
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            var list = new StartUp();
            // Only the first command-line argument is read and any later ones are ignored; with no
            // arguments the fixed menu id is used.
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "12.03.04";
            list.Run();
        }

        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
        }
    }

    internal class BindingReadonly : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Needs at least two values whenever the first one is bound. Example: values {true, "
            // "} with "ma_px" returns false, while {true, "A1"} or {false, ""} returns true.
            if (values != null) if (values[0] != DBNull.Value && !(values[0] == DependencyProperty.UnsetValue))
                    switch (parameter.ToString())
                    {
                        case "ma_px":
                            if (values[0] != DBNull.Value && !(values[0] == DependencyProperty.UnsetValue))
                            {
                                bool isRead = (bool)values[0];
                                string val = "";
                                if (values[1] != DBNull.Value && !(values[1] == DependencyProperty.UnsetValue)) val = values[1].ToString();
                                // A DBNull or unset second value counts as blank here, because val
                                // stays "".
                                if (isRead && string.IsNullOrEmpty(val.Trim())) return false;
                            }
                            break;
                        case "so_lsx":
                            if (values[0] != DBNull.Value && !(values[0] == DependencyProperty.UnsetValue))
                            {
                                bool isRead = (bool)values[0];
                                string val = "";
                                if (values[1] != DBNull.Value && !(values[1] == DependencyProperty.UnsetValue)) val = values[1].ToString();
                                if (isRead && string.IsNullOrEmpty(val.Trim())) return false;
                            }
                            break;
                    }
            return true;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Conversion runs one way only.
            throw new NotSupportedException();
        }
    }

}
