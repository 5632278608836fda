/*
 * Tab control whose constructor passes itself and the TabItemExStyles.xaml resource path to
 * ControlFunction.AddResource.
 */
using Infragistics.Windows.Controls;
using Infragistics.Windows.Utilities;
using JalroTra.ControlLib;

namespace JalroTra
{
    public class ExTabControl : XamTabControl
    {
        public ExTabControl()
            : base()
        {
            ControlFunction.AddResource(this, "/SmStyle;component/TabItemExStyles.xaml");
        }
    }
}
