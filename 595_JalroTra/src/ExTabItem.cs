/*
 * Tab item built on TabItemEx whose header is skipped by Tab-key focus navigation.
 */
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;

namespace JalroTra
{
    public partial class ExTabItem : TabItemEx
    {
        public ExTabItem()
        {
            this.IsTabStop = false;
        }
    }
}
