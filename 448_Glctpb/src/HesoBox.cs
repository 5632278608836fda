/*
 * Numeric editor that turns an empty value, null or DBNull, into 0 before the normal lost-focus
 * handling runs.
 */
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.Editors;
using System;
using LorlaNor;
using SmErrorLib;

namespace Glctpb
{
    internal class HesoBox :XamNumericEditor
    {  
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            if (base.Value==null || base.Value==System.DBNull.Value) base.Value = 0 ;
            base.OnLostFocus(e);
        }
    }
}
