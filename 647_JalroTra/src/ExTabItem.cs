/*
 * Tab item derived from TabItemEx that keyboard Tab navigation skips.
 */
namespace JalroTra
{
    public class ExTabItem : Infragistics.Windows.Controls.TabItemEx
    {
        public ExTabItem()
        {
            this.IsTabStop = false;
        }
    }
}
