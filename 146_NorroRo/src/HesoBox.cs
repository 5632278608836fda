/*
 * Numeric editor that replaces an empty value, null or DBNull, with 0 when it loses focus, before
 * the base handler runs.
 */
using System;
using System.Windows;
using Infragistics.Windows.Editors;
using JalroTra;
using System.Windows.Controls;

namespace NorroRo
{
    class HesoBox : XamNumericEditor
    {
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            if (this.Value == null || this.Value == DBNull.Value)
            {
                this.Value = 0;
            }
            base.OnLostFocus(e);
        }
        
    }
}
