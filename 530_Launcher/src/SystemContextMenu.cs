/*
 * Context menu that forwards left-button clicks on its items to the owning MainWindow. Each item's
 * Tag carries a Command. When that Command's procedure is non-empty, the handler calls Open with
 * the procedure and the menu id.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SmDefine;
using System;
namespace Launcher
{
    partial class SystemContextMenu : ContextMenu
    {
        private MainWindow EventReceiver = null;
        public SystemContextMenu(MainWindow receiver)
        {
            EventReceiver = receiver;
            PreviewMouseLeftButtonUp += SysContextMenu_PreviewMouseLeftButtonUp;
        }
        private void SysContextMenu_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            MenuItem menu = e.Source as MenuItem;
            // Clicks on anything other than a MenuItem with a Tag stop here.
            if (menu == null || menu.Tag == null) return;
            try
            {
                if (!String.IsNullOrEmpty((menu.Tag as Command).procedure))
                    EventReceiver.Open((menu.Tag as Command).procedure, (menu.Tag as Command).menu_id);
            }
            catch (Exception)
            {
            }
        }
    }
}
