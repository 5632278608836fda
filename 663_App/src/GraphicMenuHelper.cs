/*
 * Context menu for MainWindow that turns a left click on a menu item into a MainWindow.RunCommand
 * call. The name and caption come from the SmDefine.Command stored in the item's Tag.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Resources;

namespace App {
    /// <summary>
    /// Summary description for ContextMenu
    /// </summary>
    class GraphicMenuHelper:ContextMenu
    {
        MainWindow mainWindow = null; // initialization to avoid warning
        public GraphicMenuHelper(MainWindow owner)
        {
            this.mainWindow = owner;
            this.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(this.SysContextMenu_PreviewMouseLeftButtonUp);
        }
        private static String emptyText = "";
        private void SysContextMenu_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            MenuItem menuItem = e.Source as MenuItem;
            // Clicks outside a menu item, or on an item without a Tag, are ignored. Commands with
            // an empty name run nothing. Any exception raised here, including from RunCommand, is
            // caught and dropped.
            if (menuItem == null || menuItem.Tag == null) {
                return;
            }
            try {
                if (!String.IsNullOrEmpty((menuItem.Tag as SmDefine.Command).Name))
                    this.mainWindow.RunCommand((menuItem.Tag as SmDefine.Command).Name, (menuItem.Tag as SmDefine.Command).Caption);
            } catch (Exception) {
            }
        }
    }
}
