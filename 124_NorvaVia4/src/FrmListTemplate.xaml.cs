/*
 * Lists report templates from the default view of Manager.dtListTemplate, sorted by Order, in a
 * grid. It opens FrmDetailTemplateReport to add or edit a template and can delete one. Edit and
 * delete apply only to rows whose loai_maubc is "1"; other rows get a refusal message. The static
 * rowInfo holds the row most recently acted on, and the detail form edits it in place.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Igs = Infragistics.Windows.DataPresenter;
using DalnoLio;
using SmDefine;
using ZalsaNex;
using SmErrorLib;
using Sys = DalnoLio.Sys;

namespace NorvaVia4
{
    /// <summary>
    /// Interaction logic for FrmListTemplate.xaml
    /// </summary>
    public partial class FrmListTemplate
    {
        /// <summary>
        /// Static, so it is shared by every instance of the form and still holds the last row after
        /// the form closes.
        /// </summary>
        public static DataRowView rowInfo;

        public DataGridView Grid => XGTemplateReport;

        public FrmListTemplate()
        {
            InitializeComponent();

            Manager.dtListTemplate.DefaultView.Sort = "Order";

            XGTemplateReport.DataSource = Manager.dtListTemplate.DefaultView;

            // M_LAN "V" shows the ten_nhdh column; any other language shows ten_nhdh2.
            if (StartupBase.M_LAN == "V")
            {
                XGTemplateReport.FieldLayouts[0].Fields["ten_nhdh"].Visibility = Visibility.Visible;
                XGTemplateReport.FieldLayouts[0].Fields["ten_nhdh2"].Visibility = Visibility.Collapsed;
            }
            else
            {
                XGTemplateReport.FieldLayouts[0].Fields["ten_nhdh"].Visibility = Visibility.Collapsed;
                XGTemplateReport.FieldLayouts[0].Fields["ten_nhdh2"].Visibility = Visibility.Visible;
            }
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Activates the first record when the grid has any, so the buttons have a row to act
            // on.
            if (XGTemplateReport.Records.Count > 0)
                XGTemplateReport.ExecuteCommand(DataPresenterCommands.RecordFirstOverall);
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (XGTemplateReport.ActiveRecord != null)
            {
                rowInfo = (XGTemplateReport.ActiveRecord as DataRecord).DataItem as DataRowView;

                if (rowInfo["loai_maubc"].ToString().Equals("1"))
                {
                    if (ExMessageBox.Show(-1345, "Có chắc chắn xóa không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                    {
                        //Delete trong Database
                        Manager.DeleteMauBc(rowInfo);

                        //Delete trong grid
                        rowInfo.Delete();
                        rowInfo.EndEdit();
                    }
                }
                else
                {
                    ExMessageBox.Show(-1350, "Mẫu chuẩn không cho xóa!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
        }

        private void BtnInsert_Click(object sender, RoutedEventArgs e)
        {
            // chèn vào View
            rowInfo = Manager.dtListTemplate.DefaultView.AddNew();

            DataRecord currRecord = XGTemplateReport.ActiveRecord as DataRecord;

            DataRowView drv = currRecord?.DataItem as DataRowView;

            // Takes the highest order in the view. For example, orders 1, 2 and 5 give 5, so a
            // copied row gets 6.
            int order_max =
                Manager.dtListTemplate.DefaultView.Cast<DataRowView>().Max(x => Sys.Data.ToInt(x["order"]));

            // Fields are copied from the active record only when one exists; otherwise the new row
            // keeps its defaults, including order.
            if (currRecord != null)
                rowInfo["ten_maubc2"] = drv["ten_maubc2"];

            if (currRecord != null)
            {
                rowInfo["order"] = order_max + 1;
                rowInfo["tt_qd"] = drv["tt_qd"];
                rowInfo["nh_bc"] = drv["nh_bc"];
                rowInfo["nh_dh"] = drv["nh_dh"];
                rowInfo["stt"] = drv["stt"];
                rowInfo["ten_maubc"] = drv["ten_maubc"];
                rowInfo["ten_nhdh"] = drv["ten_nhdh"];
                rowInfo["ten_nhdh2"] = drv["ten_nhdh2"];
            }

            // ma_bc is the active record's file_maubc, or "" when no record is active.
            FrmDetailTemplateReport wForm =
                new FrmDetailTemplateReport(rowInfo, ActionTask.Save,
                    currRecord != null ? (currRecord.Cells["file_maubc"].Value).ToString() : "");

            if (StartupBase.M_LAN != "V")
                wForm.Title = "New";

            wForm.ShowDialog();

            // After a save, reselection is queued at Background priority so it runs after the
            // dispatcher's higher-priority work. It then activates the record whose DataItem is
            // the new row.
            if (!wForm.IsCancel)
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    foreach (DataRecord v in XGTemplateReport.Records)
                    {
                        if (v.DataItem == rowInfo)
                            XGTemplateReport.ActiveRecord = (Igs.Record)v;
                    }
                }), DispatcherPriority.Background);
        }

        private void BtnModify_Click(object sender, RoutedEventArgs e)
        {
            if (XGTemplateReport.ActiveRecord != null)
            {
                rowInfo = (XGTemplateReport.ActiveRecord as DataRecord).DataItem as DataRowView;

                if (rowInfo["loai_maubc"].ToString().Equals("1"))
                {
                    FrmDetailTemplateReport wForm = new FrmDetailTemplateReport(rowInfo, ActionTask.Edit, "");
                    // Repeats what the constructor already set from the Edit argument.
                    wForm.currActionTask = ActionTask.Edit;

                    if (StartupBase.M_LAN != "V")
                        wForm.Title = "Edit";

                    wForm.ShowDialog();
                }
                else
                {
                    ExMessageBox.Show(-1355, "Mẫu chuẩn không cho sửa!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
        }

        private void BtnExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
