using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using JalroTra;
using LorlaNor;
using SmReport;

namespace FXBCCC
{
    /// <summary>
    /// Filter window of the report, after the family's FrmFilter (531_FABCTSTH1, 309_FXBCCCTH2):
    /// year, period, opening/closing, grouping, department, detail level, unit and template. OK
    /// adds tbInfo (the header F7 fills) and calls StartUp.CallGridVouchers; Cancel closes.
    /// </summary>
    public partial class FrmLoc : FormFilter
    {
        public bool isFirstLoad = true;

        public FrmLoc()
        {
            InitializeComponent();
        }

        private void FrmLoc_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = StartUp.TableList;
            txtnam.Text = StartUp.M_NGAY_KY1.Year.ToString();
            txtky.Text = DateTime.Now.Month.ToString();
            txtDCK.Text = "2";
            txtdetail.Text = "1";
            txtky_LostFocus(null, null);
            txtnam.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!CheckValid()) return;
            bool kindreport = !Convert.ToString(cbMauBaoCao2.Value).Equals("1");
            // The group is kept in the box as passed, never null, since Ctrl+R reads
            // txtKieuBc.Value again.
            txtKieuBc.Value = Convert.ToString(txtKieuBc.Value).Trim();
            Hide();
            string filter = GetFilter();
            Report.Properties["M_NAM"] = txtnam.Value;
            Report.Properties["M_KY"] = txtky.Value;
            // The header row F7 fills: the period and the three totals.
            if (!StartUp.DataSourceReport.Tables.Contains("tbInfo"))
            {
                DataTable tbInfo = new DataTable("tbInfo");
                tbInfo.Columns.Add("nam");
                tbInfo.Columns.Add("ky");
                tbInfo.Columns.Add("dau_cuoi");
                tbInfo.Columns.Add("tong_nguyen_gia", typeof(decimal));
                tbInfo.Columns.Add("tong_gt_da_kh", typeof(decimal));
                tbInfo.Columns.Add("tong_gt_cl", typeof(decimal));
                StartUp.DataSourceReport.Tables.Add(tbInfo);
            }
            StartUp.CallGridVouchers(isFirstLoad, txtnam.Text, txtky.Text, txtDCK.Text, txtBpTS.Text.Trim(),
                txtKieuBc.Value.ToString(), filter, kindreport, Convert.ToString(txtdetail.Value).Trim());
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>The unit and the search grid's conditions, as one SQL condition.</summary>
        public string GetFilter()
        {
            string s = " 1=1 ";
            if (!string.IsNullOrEmpty(txtMa_dvcs.Text))
                s += " and ma_dvcs Like '" + txtMa_dvcs.Text.Replace("'", "''") + "%'";
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null && !string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                s += " and " + GridSearch.arrStrFilter[0];
            return s;
        }

        private bool CheckValid()
        {
            int nam, ky;
            if (!int.TryParse(txtnam.Text.Trim(), out nam) || nam < 1900 || nam > 2079)
            {
                ExMessageBox.Show(StartupBase.SysObj, "Năm báo cáo không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtnam.Focus();
                return false;
            }
            if (!int.TryParse(txtky.Text.Trim(), out ky) || ky < 1 || ky > 12)
            {
                ExMessageBox.Show(StartupBase.SysObj, "Kỳ báo cáo không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtky.Focus();
                return false;
            }
            return true;
        }

        private void txtky_LostFocus(object sender, RoutedEventArgs e)
        {
            int nam, ky;
            if (string.IsNullOrEmpty(txtky.Text.Trim())) txtky.Text = DateTime.Now.Month.ToString();
            if (int.TryParse(txtnam.Text.Trim(), out nam) && int.TryParse(txtky.Text.Trim(), out ky) && ky > 0 && ky < 13 && nam >= 1900)
                lblKyDes.Text = string.Format("{0} -> {1}", NgayTC.StartOfPeriod(nam, ky).ToShortDateString(), NgayTC.EndOfPeriod(nam, ky).ToShortDateString());
        }

        private void txtnam_LostFocus(object sender, RoutedEventArgs e)
        {
            int nam;
            if (!int.TryParse(txtnam.Text.Trim(), out nam) || nam < 1900 || nam > 2079)
                txtnam.Text = DateTime.Now.Year.ToString();
        }

        private void txtnam_GotFocus(object sender, RoutedEventArgs e)
        {
            txtnam.SelectAll();
        }

        private void txtky_GotFocus(object sender, RoutedEventArgs e)
        {
            txtky.SelectAll();
        }

        private void txtDCK_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtDCK.Text.Trim())) txtDCK.Text = "2";
        }

        private void txtdetail_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtdetail.Text.Trim())) txtdetail.Text = "1";
        }

        private void txtBpTS_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtBpTS.RowResult != null)
                txtten_Bpts.Text = txtBpTS.RowResult[StartupBase.M_LAN.ToUpper().Equals("V") ? "ten_bpts" : "ten_bpts2"].ToString();
            else
                txtten_Bpts.Text = "";
        }
    }
}
