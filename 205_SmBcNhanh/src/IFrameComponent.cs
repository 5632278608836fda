/*
 * Contract for a component that holds a filter, an info row and a grid, and can be refreshed from
 * a row view or reset.
 */
using System.Data;
using Infragistics.Windows.DataPresenter;

namespace SmBcNhanh
{
    public interface IFrameComponent
    {
        DataFilter Filter { get; set; }
        DataRow Info { get; set; }
        XamDataGrid DataGrid { get; }
        bool IsRefreshing { get; set; }

        void Refresh(DataRowView ph);
        void Reset();
    }

}
