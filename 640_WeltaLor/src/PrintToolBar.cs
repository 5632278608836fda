/*
 * Static counterparts for a LorlaNor.PrintToolBar (constructor hook, button click, refresh click),
 * each returning null without touching the toolbar.
 */
using System.Windows;

namespace WeltaLor // SmLib
{
    #region ----- PRINTTOOLBAR -----
    public class PrintToolBar
    {
        static public object PrintToolBarConstructor(LorlaNor.PrintToolBar ptb) 
        { 
            return null; 
        }

        static public object ToolBarButton_Click(LorlaNor.PrintToolBar ptb, object sender, RoutedEventArgs e) 
        { 
            return null; 
        }

        static public object btnRefresh_Click(LorlaNor.PrintToolBar ptb, object sender, RoutedEventArgs e) 
        { 
            return null; 
        }
    }
    #endregion----------------------------
}
