/*
 * Holds a row index and a column index; the parameterless constructor starts both at -1, and the
 * other constructor takes both values.
 */
using System;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using System.Windows.Controls;
using System.Runtime.CompilerServices;
using Infragistics.Windows.DataPresenter.Events;
using System.Windows;
using Infragistics.Windows.Editors;
using Match = System.Text.RegularExpressions.Match;
using NumericMode = Infragistics.Windows.Editors.NumericMode;
using JalroTra.ControlLib;
using Action = System.Action;
using System.Windows.Threading;
namespace JalroTra
{
    public class Position
    {
        public int iRow { set; get; }
        public int iColumn { set; get; }
        public Position()
        {
            // -1 is used rather than 0, because 0 is a valid first index.
            iRow = -1;
            iColumn = -1;
        }

        public Position(int r, int c)
        {
            iRow = r;
            iColumn = c;
        }
    }
}
