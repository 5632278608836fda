/*
 * Filter dialog that collects unit, year, period and a copy flag and writes them into
 * StartUp.filterInfo. Editing the year or period recomputes the period's date range. Confirming
 * looks up the record key for that year, period and unit, reusing an existing one or requesting a
 * new one.
 */
using DalnoLio;
using LorlaNor;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using SmReport4;

namespace COSXLSX.TGTTH
{
    /// <summary>
    /// Interaction logic for FrmLoc.xaml
    /// </summary>
    public partial class FrmLoc : FormFilter
    {
        public FrmLoc()
        {
            InitializeComponent();
        }

        private void FrmFrmLoc_Loaded(object sender, RoutedEventArgs e)
        {
            txtMDVCS.Text = StartupBase.SysObj.M_ma_dvcs;
            txtMDVCS.SearchInit();
            // Called with null arguments so the unit name label is filled for the prefilled unit
            // without waiting for a focus change.
            txtMDVCS_PreviewLostFocus(txtMDVCS, null);
            txtYear.Focus();
        }

        private void txtMDVCS_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtMDVCS.RowResult == null) return;
            if (StartupBase.M_LAN == "V")
                lblTen_dvcs.Text = txtMDVCS.RowResult["ten_dvcs"].ToString();
            else
                lblTen_dvcs.Text = txtMDVCS.RowResult["ten_dvcs2"].ToString();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // Ma_dvcs must be set before GetStt_rec runs, since the lookup reads it; Nam and Ky
            // come from the last accepted DateChanged call.
            StartUp.filterInfo.Ma_dvcs = txtMDVCS.Text.Trim();
            StartUp.filterInfo.IsCopy = chkCopy.IsChecked == true;
            StartUp.filterInfo.Stt_rec = GetStt_rec();
            Report.Properties["M_NAM"] = txtYear.Text;
            Report.Properties["M_KY"] = txtPeriod.Text;
            DialogResult = true;
            Close();
        }

        private void txtGotFocus(object sender, RoutedEventArgs e)
        {
            (sender as Infragistics.Windows.Editors.XamMaskedEditor).SelectAll();
        }

        private void txt_LostFocus(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if ((sender as Infragistics.Windows.Editors.XamMaskedEditor).Value == null) return;
            // Blank values and a literal 0 are ignored, so clearing a field keeps the previous
            // year and period.
            if (!string.IsNullOrEmpty((sender as Infragistics.Windows.Editors.XamMaskedEditor).Value.ToString().Trim()) &&
                !(sender as Infragistics.Windows.Editors.XamMaskedEditor).Value.ToString().Equals("0"))
                DateChanged();
        }

        private string GetStt_rec()
        {
            var cmd = new SqlCommand("SELECT stt_rec FROM [cosxlsx-dmtgthph] WHERE nam = @nam AND thang = @thang AND ma_dvcs = @ma_dvcs");
            cmd.Parameters.Add("@nam", SqlDbType.Int).Value = StartUp.filterInfo.Nam;
            cmd.Parameters.Add("@thang", SqlDbType.Int).Value = StartUp.filterInfo.Ky;
            cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = (object)StartUp.filterInfo.Ma_dvcs ?? DBNull.Value;
            var table = StartUp.GetTable(cmd, 0);
            // An existing row for this year, period and unit supplies its key, trimmed; otherwise
            // StartUp.NewStt_rec provides a new one.
            if (table != null && table.Rows.Count > 0)
                return table.Rows[0]["stt_rec"].ToString().Trim();
            return StartUp.NewStt_rec();
        }

        private void DateChanged()
        {
            var M_KY = (int) txtPeriod.nValue;
            var M_NAM = (int) txtYear.Value;
            // Out-of-range input, such as period 13 or a year below 1900, leaves the filter and
            // the label unchanged.
            if (M_KY <= 0 || M_KY > 12 || M_NAM < 1900) return;
            StartUp.filterInfo.Ngay_ct1 = NgayTC.StartOfPeriod(M_NAM, M_KY);
            StartUp.filterInfo.Ngay_ct2 = NgayTC.EndOfPeriod(M_NAM, M_KY);
            StartUp.filterInfo.Nam = M_NAM;
            StartUp.filterInfo.Ky = M_KY;

            // Only the first ten characters of each culture-formatted date are kept, which holds
            // the date part when the culture writes a ten-character date first.
            lblNgay_ct1.Text = StartUp.filterInfo.Ngay_ct1.ToString(Thread.CurrentThread.CurrentCulture)
                .Substring(0, 10)
                               + " -> " + StartUp.filterInfo.Ngay_ct2.ToString(Thread.CurrentThread.CurrentCulture)
                                   .Substring(0, 10);
        }
    }
}
