/*
 * Lists the rows of DatabaseManager's table in an Infragistics grid, and on load makes the row
 * marked "X" in the Selected column the active record. Add, edit and view open FrmDetail modally,
 * sharing the same DatabaseManager and bound to the active record. Delete removes the row behind
 * the active record and saves. Choose moves the "X" marker to the active row, saves, calls
 * Startup.GetConnectInfo and closes.
 */
using System;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using SmDefine;
using JalroTra;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Controls;
using System.Windows.Threading;

namespace xStartup
{
    /// <summary>
    /// Interaction logic for frmBrowse.xaml
    /// </summary>
    public partial class FrmBrowse : Form
    {
        /// <summary>
        /// Handed to every FrmDetail opened here, so the detail forms work on this same table.
        /// </summary>
        DatabaseManager mg = new DatabaseManager();
        FrmDetail frmDetail = null;
        public FrmBrowse()
        {
            InitializeComponent();
           
            // Data is loaded in the constructor, so mg.dt is ready when Form_Loaded binds it.
            mg.LoadFast();
            
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            GrdDataSource.DataSource = mg.dt.DefaultView; 

            // Deferred at Background priority so the grid has built its records from the new
            // binding. If several rows hold "X", the last one found stays active.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate()
                {
                foreach (DataRecord dr in GrdDataSource.Records )
                {
                    System.Diagnostics.Debug.WriteLine(dr.Cells["Selected"].Value.ToString());
                    if (dr.Cells["Selected"].Value.ToString().Trim() == "X")
                    {
                        GrdDataSource.ActiveRecord = dr;
                    }
                }

            }));
        }

        private void ASua()
        {
            frmDetail = new FrmDetail();
            frmDetail.mg = mg;
            frmDetail.currentStatus = ActionTask.Sua;

            // ActiveRecord must be a DataRecord here. The button path checks it for null, but the
            // F3 path checks only ActiveCell.
            frmDetail.GrdMain.DataContext = (GrdDataSource.ActiveRecord as DataRecord).DataItem ;
            frmDetail.ShowDialog();
        }

        private void AThem()
        {
            frmDetail = new FrmDetail();
            frmDetail.mg = mg;
            frmDetail.currentStatus = ActionTask.Them;

            // Add mode still binds the currently active row. After the dialog closes, the grid is
            // rebound to mg.dt's view to show changes.
            frmDetail.GrdMain.DataContext = (GrdDataSource.ActiveRecord as DataRecord).DataItem;
            frmDetail.ShowDialog();

            GrdDataSource.DataSource = mg.dt.DefaultView;
        }

        private void AXoa()
        {
            // Deletes the DataRowView behind the active record, whatever its position in
            // mg.dt.DefaultView.
            ((GrdDataSource.ActiveRecord as DataRecord).DataItem as DataRowView).Delete();
            // The deletion is persisted immediately after it is made.
            mg.SaveFast();
        }


        private void GrdDataSource_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Without an active cell, no shortcut key does anything.
            if (GrdDataSource.ActiveCell == null) return;

            switch (e.Key)
            {
                case System.Windows.Input.Key.F2: //nhan
                    frmDetail = new FrmDetail();
                    frmDetail.mg = mg;
                    frmDetail.currentStatus = ActionTask.Chon;

                    // F2 opens the detail form in Chon mode, bound to the row under the active
                    // cell.
                    frmDetail.GrdMain.DataContext = GrdDataSource.ActiveCell.Record.DataItem as DataRowView;
                    frmDetail.ShowDialog();

                    break;
                case System.Windows.Input.Key.F3: //sua
                    ASua();
                    break;
                case System.Windows.Input.Key.F4: //them
                    AThem();
                    break;
                case System.Windows.Input.Key.F8: //xoa
                    // The F8 path deletes directly, without the row-count check that BtnXoa_Click
                    // applies.
                    AXoa();
                    break;
            }
        }

        private void BtnThem_Click(object sender, RoutedEventArgs e)
        {
            if (GrdDataSource.ActiveRecord == null) return;

           AThem();
        }

        private void BtnSua_Click(object sender, RoutedEventArgs e)
        {
            if (GrdDataSource.ActiveRecord == null) return;

            ASua();
        }

        private void BtnXoa_Click(object sender, RoutedEventArgs e)
        {
            if (GrdDataSource.ActiveRecord == null) return;

            // Refuses deletion when the view has one row or fewer, showing a notice instead.
            if (mg.dt.DefaultView.Count > 1)
                AXoa();
            else
            {
                MessageBoxResult rs = ExMessageBox.Show("Bạn không được xóa dòng này",
          "Thông báo",
          "Xóa",
          MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        private void BtnChon_Click(object sender, RoutedEventArgs e)
        {
            if (GrdDataSource.ActiveRecord == null) return;

            // Every "X" marker is cleared first, so after the next step exactly the active row
            // carries it.
            DataRow[] rows = mg.dt.Select ("Selected='X'");

            foreach (DataRow row in rows)
                row["Selected"]=" ";

            ((GrdDataSource.ActiveRecord as DataRecord).DataItem as DataRowView)["Selected"]= "X";
            // Saving comes before Startup.GetConnectInfo, so the new marker is already persisted
            // when that call runs.
            mg.SaveFast();
            Startup.GetConnectInfo();
            Close();
        }

        private void BtnThoat_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
