using System.Linq;
using Infragistics.Windows.DataPresenter;

namespace DalnoLio
{
    /// <summary>
    /// BasicGridView.GetSelectedRecords() of the v4 grid, as JalroTra's BasicGridViewSelection
    /// gives it to the v3 one: callers write grd.GetSelectedRecords() with `using DalnoLio;`.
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
