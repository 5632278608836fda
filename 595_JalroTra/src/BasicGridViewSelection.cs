using System.Linq;
using Infragistics.Windows.DataPresenter;

namespace JalroTra
{
    /// <summary>
    /// BasicGridView.GetSelectedRecords(). BasicGridView's own file is 647_JalroTra's, so the
    /// member is an extension method: callers write grd.GetSelectedRecords() with `using JalroTra;`.
    /// </summary>
    public static class BasicGridViewSelection
    {
        /// <summary>
        /// The records selected (marked) in the grid, in grid order; empty when none is.
        /// </summary>
        public static Record[] GetSelectedRecords(this BasicGridView grd)
        {
            if (grd == null) return new Record[0];
            return grd.SelectedItems.Records.Cast<Record>().Where(r => r != null).OrderBy(r => r.Index).ToArray();
        }
    }
}
