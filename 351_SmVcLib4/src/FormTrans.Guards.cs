using System.Windows;
using Infragistics.Windows.DataPresenter;
using DalnoLio;

namespace SmVcLib4
{
    /// <summary>
    /// What a voucher window may refuse: a delete (CheckCanDelete, asked before Cm_Xoa runs, as
    /// SmVoucherLib's FormTrans asks it) and the editing of a grid cell (OnCanFocus, asked when a
    /// cell of one of the window's grids is about to enter edit mode, as JalroTra's Form asks it).
    /// </summary>
    public partial class FormTrans
    {
        /// <summary>
        /// Asked before Delete raises Cm_Xoa; a window refuses the delete with false.
        /// </summary>
        protected virtual bool CheckCanDelete()
        {
            return true;
        }

        /// <summary>
        /// Whether a grid cell may be edited; a window refuses the cells it wants to keep.
        /// </summary>
        protected virtual bool OnCanFocus(Cell cell)
        {
            return true;
        }

        private bool canFocusHooked;

        /// <summary>Asks OnCanFocus before each cell of the window's grids enters edit mode (once per window).</summary>
        private void HookCanFocus()
        {
            if (canFocusHooked) return;
            canFocusHooked = true;
            HookCanFocus(this);
        }

        private void HookCanFocus(DependencyObject parent)
        {
            foreach (object child in LogicalTreeHelper.GetChildren(parent))
            {
                BasicGridView grd = child as BasicGridView;
                if (grd != null)
                    grd.EditModeStarting += (s, e) => { if (e.Cell != null && !OnCanFocus(e.Cell)) e.Cancel = true; };
                DependencyObject d = child as DependencyObject;
                if (d != null) HookCanFocus(d);
            }
        }
    }
}
