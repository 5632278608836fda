/*
 * A custom view mode for list controls whose own style and item container style come from resource
 * keys tied to its runtime type.
 */
using System.Windows;

namespace Launcher
{
    public class BackupView : System.Windows.Controls.ViewBase {

        protected override object DefaultStyleKey {
            get { return new ComponentResourceKey(GetType(), "BackupViewStyle"); }
        }

        protected override object ItemContainerDefaultStyleKey {
            get { return new ComponentResourceKey(GetType(), "BackupViewItemStyle"); }
        }


    }
}
