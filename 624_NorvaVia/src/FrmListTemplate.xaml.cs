/*
 * Shows the report templates held in Manager.dtListTemplate in a grid sorted by the Order column,
 * and lets the user add, edit or delete them. Editing and deleting are allowed only when the
 * active row's loai_maubc value is "1". For any other value a message is shown instead. Adding
 * opens FrmDetailTemplateReport on a new row that takes several values from the active row, then
 * selects that row once the dialog is not cancelled. The static rowInfo holds the row the latest
 * handler worked on. Escape closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using JalroTra;
using System.Windows.Input;
using Infragistics;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using LorlaNor;
using LordeVik;
namespace NorvaVia {
    public partial class FrmListTemplate : Form {

        public static readonly DependencyProperty GridProperty = DependencyProperty.Register("Grid", typeof(DataGridView), typeof(FrmListTemplate), new UIPropertyMetadata(null));
        /// <summary>
        /// Returns the grid control itself, not a value stored through GridProperty.
        /// </summary>
        public DataGridView Grid {
            get {
                return this.XGTemplateReport;
            }
        }
        /// <summary>
        /// Static, so every instance of this window shares it. Each button handler overwrites it,
        /// and the deferred selection after an insert compares grid records against it.
        /// </summary>
        public static DataRowView rowInfo;
        public FrmListTemplate() {
            InitializeComponent();
            // The sort is set on the table's shared DefaultView before binding, so the grid and
            // any other user of that view see rows ordered by Order.
            Manager.dtListTemplate.DefaultView.Sort = "Order";
            XGTemplateReport.DataSource = Manager.dtListTemplate.DefaultView;
            this.KeyDown += new KeyEventHandler(FrmListTemplate_KeyDown);
        }

        private void Form_Loaded(object sender, RoutedEventArgs e) {
            // With no records, moving to the first record is skipped.
            if (XGTemplateReport.Records.Count > 0) {
                XGTemplateReport.ExecuteCommand(DataPresenterCommands.RecordFirstOverall);
            }
        }
        void FrmListTemplate_KeyDown(object sender, KeyEventArgs e) {
            // Reads the current keyboard state rather than the event's key, and marks the event
            // handled once the window is closing.
            if (Keyboard.IsKeyDown(Key.Escape)) {
                this.Close();
                e.Handled = true;
            }
        }
        private void BtnDelete_Click(object sender, RoutedEventArgs e) {
            if (XGTemplateReport.ActiveRecord != null) {
                rowInfo = (XGTemplateReport.ActiveRecord as DataRecord).DataItem as DataRowView;
                // DBNull or any value other than "1" falls through to the message. For example, a
                // row whose loai_maubc is "0" cannot be deleted.
                if (rowInfo["loai_maubc"].ToString().Equals("1")) {
                    if (ExMessageBox.Show(-1345, Manager.SysObj, "Có chắc chắn xóa không?","Thông báo",MessageBoxButton.YesNo,MessageBoxImage.Question,MessageBoxResult.No) ==  MessageBoxResult.Yes) {
                    // Manager.DeleteMauBc runs before the row is deleted from the view and the
                    // edit is ended.
                    Manager.DeleteMauBc(rowInfo);
                    rowInfo.Delete();
                    rowInfo.EndEdit();
                    }
                }
                else {
                    ExMessageBox.Show(-1350, Manager.SysObj, "Mẫu chuẩn không cho xóa!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
        }

        private void BtnInsert_Click(object sender, RoutedEventArgs e) {
            // AddNew adds a new row to the shared view, and that row is passed to the detail
            // dialog.
            rowInfo = Manager.dtListTemplate.DefaultView.AddNew();
            // With an active record, the new row copies its ten_maubc2, tt_qd, nh_bc, nh_dh, stt
            // and ten_maubc, and the dialog gets its file_maubc. With none, those fields keep
            // their defaults and the file value is an empty string.
            if (XGTemplateReport.ActiveRecord != null) {
                rowInfo["ten_maubc2"] = ((XGTemplateReport.ActiveRecord as DataRecord).DataItem as DataRowView)["ten_maubc2"];
            }
            if (XGTemplateReport.ActiveRecord != null) {
                rowInfo["tt_qd"] = ((XGTemplateReport.ActiveRecord as DataRecord).DataItem as DataRowView)["tt_qd"];
                rowInfo["nh_bc"] = ((XGTemplateReport.ActiveRecord as DataRecord).DataItem as DataRowView)["nh_bc"];
                rowInfo["nh_dh"] = ((XGTemplateReport.ActiveRecord as DataRecord).DataItem as DataRowView)["nh_dh"];
                rowInfo["stt"] = ((XGTemplateReport.ActiveRecord as DataRecord).DataItem as DataRowView)["stt"];
                rowInfo["ten_maubc"] = ((XGTemplateReport.ActiveRecord as DataRecord).DataItem as DataRowView)["ten_maubc"];
            }

            FrmDetailTemplateReport frm = new FrmDetailTemplateReport(rowInfo, SmDefine.ActionTask.Add, XGTemplateReport.ActiveRecord != null ? (XGTemplateReport.ActiveRecord as DataRecord).Cells["file_maubc"].Value.ToString() : "");
            if (Manager.M_LAN != "V") frm.Title = "New";
            frm.ShowDialog();
            
            if (!frm.IsCancel) {
                // Select the new record
                this.Dispatcher.BeginInvoke(new Action(delegate()
                {
                    foreach (DataRecord rec in XGTemplateReport.Records)
                    {
                        if (rec.DataItem == rowInfo)
                            XGTemplateReport.ActiveRecord = rec;
                    }
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
            
       }

        private void BtnModify_Click(object sender, RoutedEventArgs e) {
             
            if (XGTemplateReport.ActiveRecord != null) {
                rowInfo = (XGTemplateReport.ActiveRecord as DataRecord).DataItem as DataRowView;
                // Uses the same loai_maubc rule as delete.
                if (rowInfo["loai_maubc"].ToString().Equals("1")) {
                    // Edit mode is passed to the constructor and also set on currActionTask.
                    FrmDetailTemplateReport frm = new FrmDetailTemplateReport(rowInfo, SmDefine.ActionTask.Edit, ""); frm.currActionTask = SmDefine.ActionTask.Edit;
                    if (Manager.M_LAN != "V") frm.Title = "Edit";
                    frm.ShowDialog();
                    }
                else {
                    ExMessageBox.Show(-1355, Manager.SysObj, "Mẫu chuẩn không cho sửa!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
        }

        /// <summary>
        /// Closes the window the same way Escape does.
        /// </summary>
        private void BtnExit_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }


    }
}
