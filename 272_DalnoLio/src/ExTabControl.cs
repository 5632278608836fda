/*
 * XamTabControl that, when constructed, passes the TabItemExStyles.xaml component path to
 * ControlLib.ControlFunction.AddResource for itself.
 */
using System.Windows;
using System.Windows.Controls;

#region Infragistics Namespaces
using Infragistics.Windows.Controls;
#endregion //Infragistics Namespaces
namespace DalnoLio
{
    public class ExTabControl : XamTabControl
    {
        public ExTabControl()
        {
            ControlLib.ControlFunction.AddResource(this, "/SmStyle4;component/TabItemExStyles.xaml");
        }
    }
}
