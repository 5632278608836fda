/*
 * TabItemEx that sets IsTabStop to false when constructed, so Tab navigation skips it.
 */
using System.Windows;

#region Infragistics Namespaces
using Infragistics.Windows.Controls;
#endregion

namespace DalnoLio
{
    public class ExTabItem : TabItemEx
    {
        public ExTabItem()
        {
            this.IsTabStop = false;
        }
    }  

}
