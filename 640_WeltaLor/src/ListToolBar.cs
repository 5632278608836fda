/*
 * Static counterparts for a LorlaNor.ListToolBar: a constructor hook, a Loaded handler,
 * button-click handling, adding and removing click handlers, and property-change callbacks. Every
 * method returns null whatever it is given and keeps no state, so the order of calls has no
 * effect.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace WeltaLor // SmLib
{
    #region ----- LISTTOOLBAR -----
    public class ListToolBar
    {
        static public object ListToolBarConstructor(LorlaNor.ListToolBar ltb) 
        { 
            return null; 
        }

        /// <summary>
        /// Takes the same arguments as a WPF dependency-property change callback, but returns
        /// object; the value is null.
        /// </summary>
        static public object OnNumberRecordPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e) 
        { 
            return null; 
        }

        static public object ListToolBar_Loaded(LorlaNor.ListToolBar ltb, object sender, RoutedEventArgs e) 
        { 
            return null; 
        }

        static public object ToolBarButton_Click(LorlaNor.ListToolBar ltb, object sender, RoutedEventArgs e) 
        { 
            return null; 
        }

        /// <summary>
        /// Accepts any Delegate, while RemoveButtonClick accepts only a RoutedEventHandler; both
        /// return null.
        /// </summary>
        static public object AddButtonClick(LorlaNor.ListToolBar ltb, Delegate handler) 
        { 
            return null; 
        }

        static public object RemoveButtonClick(LorlaNor.ListToolBar ltb, RoutedEventHandler handler) 
        { 
            return null; 
        }

        static public object OnEditModeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) 
        { 
            return null; 
        }

        static public object OnIsInEditModeChanged(LorlaNor.ListToolBar ltb) 
        { 
            return null; 
        }
    }
    #endregion------------------------
}
