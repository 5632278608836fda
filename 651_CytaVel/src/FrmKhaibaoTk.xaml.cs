/*
 * A dialog for entering up to two accounts, each with a "1" or other flag in a matching NoCo box,
 * for one row of the dmbusinesscenter table. The DataTable in DataContext supplies, from its first
 * row, the loai_tk value that decides which inputs are editable and the id of the row to update.
 * On OK the accounts are sorted into two list columns by their flags and written back with one
 * parameterized UPDATE, after which the dialog closes with a true result.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using DevExpress.Xpf.Charts;
using Infragistics.Windows;
using Infragistics.Windows.Charts;
using Infragistics.Windows.Selection;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using SmErrorLib;
using JalroTra;
using LorlaNor;
using SmReport;
using System.Data.SqlClient;
namespace CytaVel
{
    /// <summary>
    /// Interaction logic for FrmKhaibaoTk.xaml
    /// </summary>
    public partial class FrmKhaibaoTk : FormFilter
    {
        public FrmKhaibaoTk()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
        }

        /// <summary>
        /// A loai_tk of "0" disables both account pairs, "3" enables both, and any other value
        /// enables only the first pair.
        /// </summary>
        private void FormFilter_Loaded(object sender, RoutedEventArgs e)
        {
            var dt = this.DataContext as DataTable;
            var loai=dt.Rows[0]["loai_tk"].ToString().Trim();
            txtTk1.IsEnabled = loai != "0";
            txtTk2.IsEnabled = loai == "3";
            txtNoCo1.IsEnabled = loai != "0";
            txtNoCo2.IsEnabled = loai == "3";
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            var dt = this.DataContext as DataTable;
            var loai = dt.Rows[0]["loai_tk"].ToString().Trim();
            if (loai == "3")
            {
                // With two pairs, equal flags would put both accounts into the same list column,
                // so a message is shown and the dialog stays open.
                if (txtNoCo1.Text == txtNoCo2.Text)
                {
                    if (txtNoCo2.Text == "1")
                        ExMessageBox.Show(880, StartupBase.SysObj, "Không thể khai báo 2 tk nợ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    else
                        ExMessageBox.Show(881, StartupBase.SysObj, "Không thể khai báo 2 tk có!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
            }
            
            // An account flagged "1" goes to dschinh (danh_sach_tk_no), any other flag to dsphu;
            // e.g. tk1 flagged "1" and tk2 flagged "2" give dschinh = tk1 and dsphu = tk2.
            var dschinh = ""; var dsphu = "";
            if (txtNoCo1.Text == "1") dschinh = txtTk1.Text; else dsphu = txtTk1.Text;
            if (loai == "3")
            {
                if (txtNoCo2.Text == "1") dschinh = txtTk2.Text;
                else
                    dsphu = txtTk2.Text;
            }
            var id = dt.Rows[0]["id"].ToString().Trim();
            var strSql = "";
            strSql = "Update dmbusinesscenter Set danh_sach_tk_no = @dschinh, danh_sach_tk_co = @dsphu, tk1 = @tk1, no_co1 = @noco1, tk2 = @tk2, no_co2 = @noco2  where id = @id";
            var cnn = new SqlCommand(strSql);
            cnn.Parameters.AddWithValue("@dschinh", dschinh);
            cnn.Parameters.AddWithValue("@dsphu", dsphu);
            cnn.Parameters.AddWithValue("@tk1", txtTk1.Text.Trim());
            cnn.Parameters.AddWithValue("@noco1", txtNoCo1.Text.Trim());
            cnn.Parameters.AddWithValue("@tk2", txtTk2.Text.Trim());
            cnn.Parameters.AddWithValue("@noco2", txtNoCo2.Text.Trim());
            cnn.Parameters.AddWithValue("@id", id);
            // The scalar result of the update is not used.
            StartupBase.SysObj.ExcuteScalar(cnn);
            DialogResult = true;
        }
    }
}
