/*
 * Filter dialog for the report: it gathers the year, period, production order, product, unit and
 * department codes and passes them to StartUp.CallReport. On load it fills the year and period
 * from today's date and shows the period's date range. Each lookup box shows a name or date from
 * its RowResult row when it loses focus. On OK the form hides instead of closing, so StartUp can
 * show it again from the browse window; isFirstLoad tells CallReport whether to build that window
 * or refresh it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;
using LorlaNor;
using SmReport;

namespace COSXLSX.COTHEGT
{
    /// <summary>
    /// Interaction logic for FormLoc.xaml
    /// </summary>
    public partial class FormLoc : FormFilter
    {
        public int mNam = 0, mDauCuoi=0, mKy=0, mMauBC=0;
        int _nammax = 0;
        private string dau_cuoi = "1";
        /// <summary>
        /// True on first show; StartUp's CTRL_L handler sets it false, so a later OK refreshes the
        /// open browse window instead of building a new one.
        /// </summary>
        public bool isFirstLoad = true;

        #region ---- Loaded ----
        public FormLoc()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
            DisplayLanguage = StartupBase.M_LAN;
        }

        private void TransactionFrm_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = StartUp.sqlTableView;
            // StartUp.Run sets ngayKy1 before it creates this form, so this year comes from the
            // M_NGAY_KY1 system variable.
            int.TryParse(StartUp.ngayKy1.Year.ToString(), out _nammax);
            DateTime ck = new DateTime(); ck = DateTime.Now;
          
            txtNam.Text = ck.Year.ToString();
            if(txtKy.Value == null)
                txtKy.Text = ck.Month.ToString();
            // Called directly with null arguments to fill lblKyDes for the default period; the
            // handler uses neither argument.
            txtKy_LostFocus(null, null);
            cbMau_bc.IsEnabled = false;
            txtNam.Focus();
        }
        #endregion
        #region ---Event----
        #endregion

        #region ---Event coltrol----

        private void btnHuy_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckValidNam_Ky())
                return;
            mNam = int.Parse(txtNam.Text);
            mKy = int.Parse(txtKy.Text);
            // Hidden, not closed, so StartUp's CTRL_L handler can still show this object.
            // CallReport runs inside this click handler, and on the first load it returns only
            // after the browse window closes.
            this.Hide();
            // Text filters are trimmed. cbMau_bc's value is parsed as a bool, which CallReport
            // maps to report style 0 for true and 1 for false.
            StartUp.CallReport(isFirstLoad, mNam, mKy,  txtSo_lsx.Text.Trim(), txtMa_sp.Text.Trim()
                                            , txtMDVCS.Text.Trim(), txtMa_bpht.Text.Trim(),
                                             getFilter(),
                                            bool.Parse(cbMau_bc.Value.ToString()));

        }
        #endregion

        #region ---- Searh ----

        public string getFilter()
        {
            // Returns the constant condition " 1=1 ", which CallReport sends as @filter.
            string filter = " 1=1 ";

            return filter;

        }

        private void TransactionFrm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape))
                this.Close();
        }
        #endregion

        private void txtSo_lsx_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtSo_lsx.RowResult == null)
                lblTenlsx.Text = "";
            else
                lblTenlsx.Text = txtSo_lsx.RowResult["ten_lsx"].ToString().Trim();
        }

        private void txtMa_sp_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtMa_sp.RowResult == null)
                lblTenSanPham.Text = "";
            else
                lblTenSanPham.Text = txtMa_sp.RowResult["ten_vt"].ToString().Trim();
        }

        private void txtNam_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }

        private void txtNam_GotFocus(object sender, RoutedEventArgs e)
        {
            txtNam.SelectAll();
        }

        private void txtKy_GotFocus(object sender, RoutedEventArgs e)
        {
            txtKy.SelectAll();
        }

        /// <summary>
        /// Shows the date range of the typed period. An empty box falls back to the current month,
        /// and a value outside 1 to 12 leaves lblKyDes as it was. Both boxes are read with
        /// int.Parse, which throws on non-numeric text. Example: period 3 shows
        /// NgayTC.StartOfPeriod(year, 3) and EndOfPeriod(year, 3) as short dates joined by " -&gt;
        /// ".
        /// </summary>
        private void txtKy_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtKy.Text.Trim().ToString()))
            {
                txtKy.Text = DateTime.Now.Month.ToString();
            }
            if (int.Parse(txtKy.Text.Trim()) > 0 && int.Parse(txtKy.Text.Trim()) < 13)
            {
                int year = int.Parse(txtNam.Text.Trim().ToString());
                int period = int.Parse(txtKy.Text.Trim().ToString());
                if (period > 0 && period < 13)
                {
                    DateTime first = NgayTC.StartOfPeriod(year, period);
                    DateTime last = NgayTC.EndOfPeriod(year, period);
                    lblKyDes.Text = string.Format("{0} -> {1}", first.ToShortDateString(), last.ToShortDateString());
                }
            }
        }

        /// <summary>
        /// Only the period's range of 1 to 12 is checked; the year is parsed but not range-checked.
        /// On failure it shows message 2040, moves focus to txtKy and returns false, so
        /// btnNhan_Click stops.
        /// </summary>
        public bool CheckValidNam_Ky()
        {
            int nam1 = int.Parse(txtNam.Text.Trim().ToString());
            int ky1 = int.Parse(txtKy.Text.Trim().ToString());
            DateTime m_ngay_ky1 = (DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_KY1");

            if ((ky1 < 1 || ky1 > 12))
            {
                ExMessageBox.Show(2040, StartupBase.SysObj, "Kỳ từ 1 đến 12!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtKy.Focus();
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// When an order is typed and found, the label shows its ngay_lkh as dd-MM-yyyy, or blank
        /// for DBNull. txtSo_lsx_LostFocus writes the same label with ten_lsx.
        /// </summary>
        private void txtSo_lsx_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if ((!string.IsNullOrEmpty(txtSo_lsx.Text.Trim())) && txtSo_lsx.RowResult != null)
            {                
                if (txtSo_lsx.RowResult["ngay_lkh"] == DBNull.Value)
                    lblTenlsx.Text = "";
                else
                    lblTenlsx.Text = ((DateTime)txtSo_lsx.RowResult["ngay_lkh"]).Date.ToString("dd-MM-yyyy");                
            } else
                lblTenlsx.Text = "";            
        }

        /// <summary>
        /// Unlike txtMa_sp_LostFocus, this leaves the label untouched when no row is found, and it
        /// picks ten_vt or ten_vt2 by StartupBase.M_LAN.
        /// </summary>
        private void txtMa_sp_ValueChanged()
        {
            if (txtMa_sp.RowResult == null)
                return;
            else
                lblTenSanPham.Text = StartupBase.M_LAN.Equals("V") ? txtMa_sp.RowResult["ten_vt"].ToString() : txtMa_sp.RowResult["ten_vt2"].ToString();
        }

        private void txtMa_bpht_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            txtMa_bpht.SearchInit();
            // The language comes from SysObj's M_LAN option rather than StartupBase.M_LAN. "V"
            // picks ten_bpht, anything else picks ten_bpht2, and no row blanks the label.
            lblten_bpht.Text = txtMa_bpht.RowResult == null ? "" : StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? txtMa_bpht.RowResult["ten_bpht"].ToString() : txtMa_bpht.RowResult["ten_bpht2"].ToString();
        }
    }

}
