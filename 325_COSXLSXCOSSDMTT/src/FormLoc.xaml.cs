/*
 * Filter dialog for the report. It collects a year (txtNam), a period (txtKy) and optional unit,
 * department, product and order codes, checks that the period is 1 to 12, and passes everything to
 * StartUp.CallReport. On load it fills in the current year and month and shows the period's date
 * range. The lookup boxes show a name next to each code, in the column chosen by
 * StartupBase.M_LAN. StartUp keeps a reference to this form, sets isFirstLoad to false and shows
 * it again from the grid, so later OK presses refresh the existing grid.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LorlaNor;
using JalroTra;
using SmReport;
using Infragistics.Windows.Editors;

namespace COSXLSX.COSSDMTT
{
    public partial class FormLoc : FormFilter
    {
        /// <summary>
        /// Passed unchanged to CallReport on each OK. True builds and shows a new grid, and false
        /// reloads the one already open.
        /// </summary>
        public bool isFirstLoad = true;

        /// <summary>
        /// mNam and mKy receive the year and period parsed on the last accepted OK.
        /// </summary>
        public int mNam;
        public int mDauCuoi;
        public int mKy;
        public int mMauBC;
        int _nammax;
        public FormLoc()
        {
            InitializeComponent();
        }

        private void TransactionFrm_Loaded(object sender, RoutedEventArgs e)
        {
            // GridSearch gets the system object and the view name from StartUp before any lookup
            // box is used.
            GridSearch.SysObj = JalroTra.StartupBase.SysObj;
            GridSearch.tableList = StartUp.sqlTableView;
            int.TryParse(StartUp.ngayKy1.Year.ToString(), out _nammax);
            DateTime d = new DateTime();
            
            {
                // The year is always reset to the current year on load, even if the field already
                // held a value.
                d = DateTime.Now;
                txtNam.Text = d.Year.ToString();
            }
            // The period defaults to the current month only when the field is empty.
            if (txtKy.Value == null)
                txtKy.Text = DateTime.Today.Month.ToString();
            // The handler ignores its sender and arguments, so calling it directly fills lblKyDes
            // as soon as the form opens.
            txtKy_LostFocus(null, null);
            txtNam.Focus();
        }

        private void btnHuy_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {

            // Both fields are read with int.Parse, so they must hold digits. The check itself only
            // enforces the 1 to 12 range on the period.
            if (CheckValidNam_Ky())
            {
                mNam = int.Parse(txtNam.Text);

                mKy = int.Parse(txtKy.Text);
                // The form is hidden rather than closed. On a first load CallReport shows the grid
                // modally and closes this form once the grid is dismissed.
                Hide();
                Report.Properties["M_NAM"] = this.txtNam.Value;
                Report.Properties["M_KY"] = this.txtKy.Value;
                // nhom_bc is always "1" and kindReport is always true from this form, so
                // CallReport uses layout 0.
                StartUp.CallReport(isFirstLoad, mNam, mKy, this.txtMDVCS.Text.Trim(), this.txtMa_bpht.Text.Trim(), this.txtMa_sp.Text.Trim(), this.txtSo_lsx.Text.Trim(), "1", true);
                
            }
        }

        public string getFilter()
        {
            // The condition matches every row, so no extra filtering comes from this form.
            string str = " 1=1 ";
            return str;
        }

        private void TransactionFrm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape)) Close();
        }

        private void txtKy_GotFocus(object sender, RoutedEventArgs e)
        {
            txtKy.SelectAll();
        }

        private void txtKy_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty period is replaced with the current month before it is parsed.
            if (string.IsNullOrEmpty(txtKy.Text.Trim().ToString()))
            {
                txtKy.Text = DateTime.Now.Month.ToString();
            }

            // Only periods 1 to 12 update the label. Any other number leaves the previous range
            // text in place.
            if (int.Parse(txtKy.Text.Trim()) > 0 && int.Parse(txtKy.Text.Trim()) < 13)
            {
                int nam = int.Parse(txtNam.Text.Trim().ToString());
                int ky = int.Parse(txtKy.Text.Trim().ToString());
                if (ky > 0 && ky < 13)
                {
                    // NgayTC gives the first and last day of that period in that year. The label
                    // shows them as "start -> end" in short date format.
                    DateTime firstDate = NgayTC.StartOfPeriod(nam, ky);
                    DateTime lastDate = NgayTC.EndOfPeriod(nam, ky);
                    lblKyDes.Text = string.Format("{0} -> {1}", firstDate.ToShortDateString(), lastDate.ToShortDateString());
                }
            }
            
        }

        private void txtNam_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }

        private void txtNam_GotFocus(object sender, RoutedEventArgs e)
        {
            txtNam.SelectAll();
        }

        public bool CheckValidNam_Ky()
        {
            int nam = int.Parse(txtNam.Text.Trim().ToString());
            int ky = int.Parse(txtKy.Text.Trim().ToString());
            

            DateTime ngay_ky_1 = (DateTime)(StartupBase.SysObj.GetSysVar("M_NGAY_KY1"));

            // For a period such as 0 or 13, the message is shown, focus returns to txtKy and false
            // is returned, so btnNhan_Click does nothing.
            if (ky < 1 || ky > 12)
            {
                ExMessageBox.Show(2100, JalroTra.StartupBase.SysObj, "Kỳ từ 1 đến 12!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtKy.Focus();
                return false;
            }
            else return true;
        }

        private void txtMa_bpht_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // With no selected row the name label is cleared. Otherwise M_LAN "V" shows ten_bpht
            // and any other value shows ten_bpht2.
            if (txtMa_bpht.RowResult == null)
            {
                lblTen_bpht.Text = "";
            }
            else
            {
                if (JalroTra.StartupBase.M_LAN.Equals("V"))
                {
                    lblTen_bpht.Text = txtMa_bpht.RowResult["ten_bpht"].ToString().Trim();
                }
                else
                {
                    lblTen_bpht.Text = txtMa_bpht.RowResult["ten_bpht2"].ToString().Trim();
                }
            }
        }

        private void txtMa_sp_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Same pattern as the department box: empty without a row, otherwise ten_vt for "V"
            // and ten_vt2 for any other language.
            if (txtMa_sp.RowResult == null)
            {
                lblTen_sp.Text = "";
            }
            else
            {
                if (JalroTra.StartupBase.M_LAN.Equals("V"))
                {
                    lblTen_sp.Text = txtMa_sp.RowResult["ten_vt"].ToString().Trim();
                }
                else
                {
                    lblTen_sp.Text = txtMa_sp.RowResult["ten_vt2"].ToString().Trim();
                }
            }
        }

        private void txtSo_lsx_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Without a selected order the date label is set to DBNull. Otherwise it gets the
            // row's ngay_lkh as trimmed text.
            if (txtSo_lsx.RowResult == null) lblNgay_lkh.Value = DBNull.Value;
            else
            {
                lblNgay_lkh.Value = txtSo_lsx.RowResult["ngay_lkh"].ToString().Trim();
            }
        }
    }
}
