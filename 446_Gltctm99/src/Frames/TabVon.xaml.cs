/*
 * Code-behind for a Frame-derived view that passes each XamDataGrid to the inherited
 * OnDataGridLoaded on its first Loaded event, then detaches the handler.
 */
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using JalroTra;

namespace Gltctm99.Frames
{
    public partial class TabVon : Frame
    {
        public TabVon()
        {
            InitializeComponent();
        }

        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            XamDataGrid dataGrid = (XamDataGrid)sender;
            OnDataGridLoaded(dataGrid);
            dataGrid.Loaded -= this.DataGrid_Loaded;
        }
    }
}
