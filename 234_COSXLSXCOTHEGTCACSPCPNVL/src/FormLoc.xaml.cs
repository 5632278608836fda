/*
 * This is the filter dialog for the report. It collects the year, period, product, production
 * order, department, unit, report template and extra search-grid conditions, and validates year
 * and period. It then hides itself and passes everything to StartUp.CallReport. isFirstLoad tells
 * CallReport whether to build the browse window or refresh the one already open. StartUp sets
 * isFirstLoad to false before showing this form again after Ctrl+L. A label always shows the date
 * range of the chosen period.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.Editors;
using JalroTra;
using LorlaNor.SM.FormBrowse;
using System.Data.SqlClient;
using SmErrorLib;
using Infragistics.Windows.DataPresenter;
using SmReport;

namespace COSXLSX.COTHE_GTCACSP_CPNVL
{
    public partial class FormLoc : FormFilter
    {
        public int mNam = 0, mDauCuoi = 0, mKy = 0, mMauBC = 0;
        private string dau_cuoi = "1";
        int _nammax;
        /// <summary>
        /// True for the first submit only; StartUp clears it when it redisplays the form, so later
        /// submits refresh the existing grid.
        /// </summary>
        public bool isFirstLoad = true;
        public FormLoc()
            : base()
        {
            InitializeComponent();
            this.BindingSysObj = JalroTra.StartupBase.SysObj;
            this.DisplayLanguage = StartupBase.M_LAN;
            // Field selection in the search grid is enabled only when the command's has_advfilter3
            // column is "1".
            GridSearch.IsEnableSelectField = StartUp.CommandInfo["has_advfilter3"].ToString() == "1";
            
        }
        private void TransactionFrm_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList =StartUp.sqlTableView;
            // The period defaults to the M_THANG1 system variable, which btnNhan_Click writes back
            // on submit, and the year defaults to the current year.
            this.txtKy.Value = Convert.ToInt32(JalroTra.StartupBase.SysObj.GetSysVar("M_THANG1").ToString());
            this.txtNam.Value = DateTime.Now.Year;
            // Called directly to fill the date-range label for the initial values; the handler
            // ignores its sender and arguments.
            txtKy_LostFocus(this.txtNam, null);
            txtNam.Focus();
        }

        private void btnHuy_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {
            decimal namValue;
            // The year must parse and lie within 1900–2078, e.g. 2024 passes and 1899 fails; on
            // failure a message is shown and focus returns to the field.
            if (!(decimal.TryParse(this.txtNam.Text, out namValue) && namValue >= 1900 && namValue <= 2078))
            {
                ExMessageBox.Show(1655, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.txtNam.Focus();
                return;
            }

            decimal kyValue;
            // The period must parse and lie within 1–12, e.g. 13 is rejected the same way.
            if (!(decimal.TryParse(this.txtKy.Text, out kyValue) && kyValue >= 1 && kyValue <= 12))
            {
                ExMessageBox.Show(1660, StartupBase.SysObj, "Kỳ không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.txtKy.Focus();
                return;
            }

            // Hiding instead of closing keeps the form alive, so StartUp can show it again to
            // change the filter.
            this.Hide();
            StartUp.nam = int.Parse(this.txtNam.Text);
            StartUp.ky = int.Parse(this.txtKy.Text);
            // Saving the period here makes it the default the next time this form loads.
            StartupBase.SysObj.SetSysvar("M_THANG1", int.Parse(this.txtKy.Text));
            // The lookup codes are trimmed and may be empty; cbMau_bc's value must parse as a
            // boolean, which selects the report template.
            StartUp.CallReport(isFirstLoad, txtma_sp.Text.Trim(), txtso_lsx.Text.Trim(), txtma_bpht.Text.Trim(),
                txtMa_dvcs.Text.Trim(), getFilter(), Boolean.Parse( cbMau_bc.Value.ToString()));
            
        }

        /// <summary>
        /// Builds a WHERE fragment that starts with the always-true " 1=1 " so conditions can be
        /// appended with "and"; with a grid condition X the result is " 1=1  and X", and without
        /// one it stays " 1=1 ".
        /// </summary>
        public string getFilter()
        {
            string sqlFilter = " 1=1 ";

            // Regenerates arrStrFilter from the grid's current rows before it is read; only its
            // first entry is used.
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    sqlFilter += " and " + GridSearch.arrStrFilter[0];
                }
            }
            return sqlFilter;
        }

        private void TransactionFrm_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape closes the form like the cancel button.
            if (e.Key.Equals(Key.Escape)) this.Close();
        }

        private void XamMaskedEditor_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
           
        }


        private void txtNam_GotFocus(object sender, RoutedEventArgs e)
        {
            this.txtNam.SelectAll();
        }

        private void txtKy_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty period falls back to the current month before the range is computed.
            if (string.IsNullOrEmpty(txtKy.Text.Trim()))
            {
                txtKy.Text = DateTime.Now.Month.ToString();
            }
            // The range comes from the numeric values of the year and period editors and is shown
            // as "start -> end".
            DateTime start = LorlaNor.NgayTC.StartOfPeriod((int)txtNam.nValue, (int)txtKy.nValue);
            DateTime end = LorlaNor.NgayTC.EndOfPeriod((int)txtNam.nValue, (int)txtKy.nValue);
            lblNgayThang.Text = start.ToShortDateString() + " -> " + end.ToShortDateString();
        }

        private void txtKy_GotFocus(object sender, RoutedEventArgs e)
        {
            this.txtKy.SelectAll();
        }

        private void txtma_sp_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (txtma_sp.RowResult != null)
            {
                // Shows the name column for language "V" and the alternate name column otherwise;
                // the label is cleared when no row was matched.
                lbTenSP.Text = StartupBase.M_LAN.Equals("V") ? txtma_sp.RowResult["ten_vt"].ToString() : txtma_sp.RowResult["ten_vt2"].ToString();
            }
            else
            {
                lbTenSP.Text = "";
            }
        }

        private void txtso_lsx_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (txtso_lsx.RowResult != null)
            {
                // The date is shown without its time part only when the order's ngay_lkh is
                // non-empty.
                if (!string.IsNullOrEmpty(txtso_lsx.RowResult["ngay_lkh"].ToString()))
                {
                    lbNgayLSX.Text = Convert.ToDateTime(txtso_lsx.RowResult["ngay_lkh"].ToString()).Date.ToShortDateString();
                }
                else
                {
                    lbNgayLSX.Text = "";
                }
            }
            else
            {
                lbNgayLSX.Text = "";
            }
        }

        private void txtma_bpht_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (txtma_bpht.RowResult != null)
            {
                // Same language choice as the product name, using the department name columns.
                lbTenBPHT.Text = StartupBase.M_LAN.Equals("V") ? txtma_bpht.RowResult["ten_bpht"].ToString() : txtma_bpht.RowResult["ten_bpht2"].ToString();
            }
            else
                lbTenBPHT.Text = "";
        }
    }
}
