/*
 * Collects the report's filter values (year, period, production order, department, product, view
 * type and grid-search conditions), checks the year and period, and hands them to
 * StartUp.CallReport. StartUp creates this form and shows it modally, and the same instance is
 * reused. On OK it hides itself instead of closing. The browse window's Ctrl+L shows it again with
 * isFirstLoad set to false, so the next OK refreshes the existing browse instead of creating a new
 * one. Lost-focus handlers fill name labels from lookup rows, and focusing a masked editor shows
 * the date range of the chosen period.
 */
using System;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmReport;

namespace COSXLSX.COBCDMNVL
{
    /// <summary>
    /// FormLoc
    /// </summary>
    public partial class FormLoc : FormFilter
    {
        public int mNam;
        public int mDauCuoi;
        public int mKy;
        public int mMauBC;
        private int _nammax;
        
        /// <summary>
        /// True until StartUp.oBrowse_CTRL_L sets it to false. CallReport uses it to choose between
        /// building and showing a new browse and refilling the open one.
        /// </summary>
        public Boolean isFirstLoad = true;

        public FormLoc()
        {
            this.InitializeComponent();
        }

        private void TransactionFrm_Loaded(object sender, RoutedEventArgs e)
        {
            // The grid search is bound to the system object and the view name here; getFilter
            // depends on this binding when it generates SQL.
            this.GridSearch.SysObj = StartupBase.SysObj;
            this.GridSearch.tableList = StartUp.sqlTableView;
            int.TryParse(StartUp.ngayKy1.Year.ToString(), out _nammax);
            DateTime mDenngay = System.DateTime.Now;
            this.txtNam.Text = StartUp.ngayKy1.Year.ToString();
            // The period defaults to the month of StartUp.ngayKy1 only when the editor has no
            // value. The year is always overwritten from that date.
            if (this.txtKy.Value == null) this.txtKy.Text = StartUp.ngayKy1.Month.ToString();
            this.txtNam.Focus();
        }

        private void btnHuy_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {
            // The year is checked before the period, and only the first failure is reported. The
            // form stays open with focus on the bad field. For example, year 2024 with period 13
            // passes the year check and shows the period message.
            if (string.IsNullOrWhiteSpace(this.txtNam.Text) || Convert.ToDecimal(this.txtNam.Text) < 1900 || Convert.ToDecimal(this.txtNam.Text) > 2078)
            {
                ExMessageBox.Show(1595, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.txtNam.Focus();
            }
            else if (string.IsNullOrWhiteSpace(this.txtKy.Text) || Convert.ToDecimal(this.txtKy.Text) < 1 || Convert.ToDecimal(this.txtKy.Text) > 12)
            {
                ExMessageBox.Show(1600, StartupBase.SysObj, "Kỳ không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.txtKy.Focus();
            }
            else
            {
                mNam = int.Parse(this.txtNam.Text);
                mKy = int.Parse(this.txtKy.Text);
                // Hide keeps the instance alive for Ctrl+L. On a first load, CallReport shows the
                // browse modally, so this handler does not return until the browse closes.
                Hide();
                Report.Properties["M_NAM"] = this.txtNam.Value;
                Report.Properties["M_KY"] = this.txtKy.Value;
                // The view-type text becomes CallReport's nhom argument, which selects the browse
                // layout in GetTableShow.
                StartUp.CallReport(isFirstLoad, mNam, mKy, this.txtSo_lsx.Text.Trim(), this.txtma_bpht.Text.Trim(), this.txtMa_sp.Text.Trim(),
                    getFilter(), this.txtKieu_xem.Text.Trim());            
            }
        }

        public string getFilter()
        {
            // Starting with " 1=1 " keeps the result a valid condition when nothing is appended,
            // so an empty grid search returns just " 1=1 ".
            string mstr_filter = " 1=1 ";
            // The SQL string is regenerated before arrStrFilter is read, so the result reflects
            // the grid's current conditions. Only element 0 is used; it is appended after " and ".
            this.GridSearch._GenerateSQLString();
            if (this.GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(this.GridSearch.arrStrFilter[0]))
                {
                    mstr_filter += " and " + this.GridSearch.arrStrFilter[0];
                }
            }
            return mstr_filter;
        }

         private void TransactionFrm_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key.Equals(System.Windows.Input.Key.Escape))
                this.Close();
        }

        private void XamMaskedEditor_GotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            try
            {
                // The label changes only when both values parse and fall in range; otherwise it
                // keeps its old text. Non-numeric text makes Convert.ToInt32 throw, and the
                // exception is logged by the catch below.
                if (!string.IsNullOrEmpty(this.txtNam.Text) && !string.IsNullOrEmpty(this.txtKy.Text) &&
                    Convert.ToInt32(this.txtNam.Text.Trim()) >= 1900 && Convert.ToInt32(this.txtNam.Text.Trim()) <= 2079 &&
                    Convert.ToInt32(this.txtKy.Text.Trim()) >= 1 && Convert.ToInt32(this.txtKy.Text.Trim()) <= 12)
                    this.lblNgayThang.Text = NgayTC.StartOfPeriod(Convert.ToInt32(this.txtNam.Text.Trim()), Convert.ToInt32(this.txtKy.Text.Trim())).ToShortDateString()
                        + " -> " + NgayTC.EndOfPeriod(Convert.ToInt32(this.txtNam.Text.Trim()), Convert.ToInt32(this.txtKy.Text.Trim())).ToShortDateString();
            }
            catch (Exception exc)
            {
                SmErrorLib.ErrorLog.CatchMessage(exc);
            }
            Infragistics.Windows.Editors.XamMaskedEditor control = sender as Infragistics.Windows.Editors.XamMaskedEditor;
            // Selecting all text on focus lets typing replace the whole value.
            control.SelectAll();
        }

        private void txtSo_lsx_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // With no matched lookup row, the date label is cleared to DBNull; otherwise it shows
            // the row's ngay_lkh value as trimmed text.
            if (this.txtSo_lsx.RowResult == null) this.lblNgayLsx.Value = System.DBNull.Value;
            else
            {
                this.lblNgayLsx.Value = this.txtSo_lsx.RowResult["ngay_lkh"].ToString().Trim();           
            }
        }

        private void txtMa_sp_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (this.txtMa_sp.RowResult == null) this.lblTenSanPham.Text = "";
            else
            {
                // Language "V" shows ten_vt; any other language shows ten_vt2.
                if (StartupBase.M_LAN == "V") this.lblTenSanPham.Text = this.txtMa_sp.RowResult["ten_vt"].ToString().Trim();  
                else this.lblTenSanPham.Text = this.txtMa_sp.RowResult["ten_vt2"].ToString().Trim();  
            }
        }

        private void txtbpht_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            this.txtma_bpht.SearchInit();
            // An empty label means no row matched. The language here comes from
            // SysObj.GetOption("M_LAN") rather than StartupBase.M_LAN.
            this.lblten_bpht.Text = this.txtma_bpht.RowResult == null ? "" : StartupBase.SysObj.GetOption("M_LAN").ToString() == "V"
                ? this.txtma_bpht.RowResult["ten_bpht"].ToString()
                : this.txtma_bpht.RowResult["ten_bpht2"].ToString();
        }
    }
}
