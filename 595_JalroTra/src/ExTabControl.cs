/*
 * Infragistics tab control that passes the SmStyle TabItemExStyles.xaml path to AddResource in its
 * constructor.
 */
using System.Windows;
using Infragistics.Windows.Controls;
using JalroTra.ControlLib;

namespace JalroTra
{
    public class ExTabControl : XamTabControl
    {
        public ExTabControl()
        {
            this.AddResource("/SmStyle;component/TabItemExStyles.xaml");
        }
    }
}
