/*
 * Border that hosts a report picker for one module, where an empty code means all modules.
 * LoadData fills cbTitle from Func.ReportList, and each selection change rebuilds the report
 * control inside grid through Func.AddReport. The buttons edit the selected report's definition or
 * open it enlarged in ShowBC. SelectReport and LoadReport choose a report by id or by vitri
 * position.
 */
using System.Linq;
using DalnoLio;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace FenveDor
{
    /// <summary>
    /// Interaction logic for ReportPanel.xaml
    /// </summary>
    public partial class ReportPanel : Border
    {
        string Ma_phan_he { get; set; }
        public ReportPanel():this("")
        {           
        }

        public ReportPanel(string ma_phan_he)
        {
            InitializeComponent();
            // In the designer the constructor stops here, so nothing is loaded from the database.
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this)) return;
            LoadData(ma_phan_he);
        }

        public void LoadData(string ma_phan_he)
        {
            Ma_phan_he = ma_phan_he;
            cbTitle.ItemsProvider = Func.ReportList(ma_phan_he);
        }

        private void cbTitle_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            Func.AddReport(grid, cbTitle.SelectedItem as ExComboBoxDataItem);
        }

        /// <summary>
        /// Builds a fresh control for the current selection, discarding the one shown.
        /// </summary>
        public void Reload()
        {
            Func.AddReport(grid, cbTitle.SelectedItem as ExComboBoxDataItem);
        }

        /// <summary>
        /// The editor gets a copy of the cached row in a one-row table, so cancelling leaves the
        /// cache unchanged. On OK the edited values are copied back into the cached row and the
        /// report is rebuilt.
        /// </summary>
        private void btKb_Click(object sender, RoutedEventArgs e)
        {
            ExComboBoxDataItem item = cbTitle.SelectedItem as ExComboBoxDataItem;
            if (item == null) return;
            string id = item.Tag.ToString().Trim();
            var r = Func.GetEditInfo(id);
            if (r == null) return;
            DataTable tbl = r.Table.Clone();
            tbl.Rows.Add(r.ItemArray);
            var frm = new FrmKhaibaoTk();
            frm.DataContext = tbl;
            if (frm.ShowDialog() != true) return;
            r.ItemArray = tbl.Rows[0].ItemArray;
            cbTitle_SelectedItemChanged(cbTitle, null);
        }

        private void btZoom_Click(object sender, RoutedEventArgs e)
        {
            ExComboBoxDataItem item = cbTitle.SelectedItem as ExComboBoxDataItem;

            if (item == null) return;

            // Starts from DkLoc.M_Ma_dvcs, but uses the unit of the control already shown when
            // there is one.
            string ma_dvcs = DkLoc.M_Ma_dvcs;
            if (grid.Children.Count > 0)
            {
                var cc = grid.Children[0] as IBusinessCenter;
                ma_dvcs = cc.Ma_dvcs;
            }

            Func.PhongToBaoCao(cbTitle.Value.ToString().Trim(), item.Tag.ToString().Trim(), ma_dvcs);
        }

        public void SelectReport(System.Data.DataRow r)
        {
            if (r == null) return;

            string id = r["id"].ToString();
            // An id with no matching combo item sets the selection to null.
            ExComboBoxDataItem kq = cbTitle.ItemsProvider.Items.Cast<ExComboBoxDataItem>().FirstOrDefault(x => x.Tag != null && x.Tag.ToString() == id);
            cbTitle.SelectedItem = kq;

        }

        /// <summary>
        /// Picks the first report of the current module whose vitri matches; with no match,
        /// SelectReport returns early and the selection stays as it was.
        /// </summary>
        public void SelectReport(string vitri)
        {
            DataTable dt = Func.GetDsBc(Ma_phan_he);
            SelectReport(dt.Rows.Cast<DataRow>().FirstOrDefault(x => x["vitri"].ToString().Trim() == vitri));
        }


        public void LoadReport(string vitri)
        {
            LoadReport(vitri, "");
        }
        public void LoadReport(string vitri, string ma_phan_he)
        {
            // LoadData must run first so that the combo items match the rows GetDsBc returns for
            // the same module.
            LoadData(ma_phan_he);
            SelectReport(vitri);

        }
    }
}
