/*
 * Declares two int-backed enums: DropState, with explicit values 1 and 2, and NegativeSumType,
 * whose six members take the default values 0 through 5.
 */
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Controls;
using System.Windows.Automation.Peers;
using SmErrorLib;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;


namespace JalroTra
{
    public enum DropState : int
    {
        CanDrop = 1,
        CannotDrop = 2,
    }

    public enum NegativeSumType : int
    {
        None,
        Positive,
        Negative,
        NegativeAndInverse,
        Inverse,
        ABS
    }
}
