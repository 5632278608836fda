/*
 * Filter dialog for a report. Pressing the confirm button builds a condition string from the
 * filled code boxes, stores it in StartUp.advance, hides the form and asks Xuly to produce the
 * report. Result type "1" makes the user box required and editable, and any other value clears it
 * and makes it read-only. Lookup boxes fill their name boxes when they lose focus, picking the
 * column by StartupBase.M_LAN, and the menu lookup is filtered by the chosen ma_phan_he. Xuly must
 * be set before the confirm button is pressed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using SmReport4;
using DalnoLio;

namespace Smtrcnghct
{
    /// <summary>
    /// Interaction logic for FormLoc.xaml
    /// </summary>
    public partial class FormLoc : SmReport4.FormFilter
    {

        #region Khai bao bien + khoi tao

        /// <summary>
        /// Passed as-is to Xuly.CallReport; nothing in this class changes it.
        /// </summary>
        public bool isFirstLoad = true;
        public DateTime Ngay_ct1 = new DateTime();
        public DateTime Ngay_ct2 = new DateTime();

        /// <summary>
        /// Becomes true only after the confirm button passes validation; closing with Escape leaves
        /// it false.
        /// </summary>
        public bool isok = false;
        public FormLoc()
        {
            InitializeComponent();
        }

        #endregion

        #region Cac su kien

        private void TransactionFrm_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus is queued through the dispatcher so it is applied after the Loaded handler
            // returns.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                txtkieukq.Focus();
            }), null);
        }

        /// <summary>
        /// Nhan nut thuc hien
        /// </summary>
        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {
            // Result type 1 needs a user code; when it is empty the form stays open with focus on
            // the user box.
            if (txtkieukq.Text.Trim() == "1" && string.IsNullOrEmpty(txtuser.Text.Trim()))
            {
                ExMessageBox.Show(6230, "Người sử dụng không được để trống", MessageBoxButton.OK, MessageBoxImage.Information);
                txtuser.IsFocus = true;
                return;
            }
            isok = true;
            string uuTien = GetStringAdvance();
            StartUp.advance = uuTien;
            // Hide, unlike Close, keeps the window instance, so it can be shown again with its
            // entries; the report call runs after hiding.
            this.Hide();

            // int.Parse throws a FormatException when the result-type box is empty or not numeric.
            Xuly.CallReport(isFirstLoad, uuTien, int.Parse(txtkieukq.Text.Trim()));
        }

        public string GetStringAdvance()
        {
            // Starting with 1=1 lets every added clause begin with AND, and single quotes in each
            // value are doubled. Example: ma_phan_he GL, result type 1 and user ab give 1=1 AND
            // ma_phan_he = 'GL' AND ma_nsd = 'ab'; with nothing filled the result stays 1=1.
            string advance = "1=1";
            if (!string.IsNullOrEmpty(txtma_phan_he.Text.Trim()))
                advance += " AND ma_phan_he = '" + txtma_phan_he.Text.Trim().Replace("'", "''") + "'"; //UuTien 1
            if (!string.IsNullOrEmpty(txtma_menu.Text.Trim()))
                advance += " AND ma_menu = '" + txtma_menu.Text.Trim().Replace("'", "''") + "'"; //UuTien 2            
            if (!string.IsNullOrEmpty(txtma_bac.Text.Trim()))
                advance += " AND ma_bac = '" + txtma_bac.Text.Trim().Replace("'", "''") + "'"; //UuTien 3
            // The user clause is added only for result type 1, so a user code left over under
            // another type is ignored.
            if ((txtkieukq.Text.Trim()).Equals("1") && !string.IsNullOrEmpty(txtuser.Text.Trim()))
                advance += " AND ma_nsd = '" + txtuser.Text.Trim().Replace("'", "''") + "'"; //UuTien 4
            return advance;
        }

        public StartUp Xuly { get; set; }

        private void TransactionFrm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape)) this.Close();
        }
        #endregion

        #region Xu ly su kien giao dien

        private void txtNam_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }

        private void txtTk_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {

        }

        private void txtma_ku_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
           
        }

        private void txtMaVuViec_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
           
        }

        private void txtma_phan_he_LostFocus(object sender, RoutedEventArgs e)
        {
            // A null RowResult means no matching lookup row, so the name is cleared; otherwise
            // M_LAN "V" selects ten_phan_he and any other value selects ten_phan_he2.
            if (txtma_phan_he.RowResult == null)
                txtten_phan_he.Text = "";
            else
                txtten_phan_he.Text = StartupBase.M_LAN.Equals("V") ? txtma_phan_he.RowResult["ten_phan_he"].ToString() : txtma_phan_he.RowResult["ten_phan_he2"].ToString();
            // Restricts the menu lookup to rows of the chosen ma_phan_he; an empty box gives the
            // filter ma_phan_he = ''.
            txtma_menu.Filter = "ma_phan_he = '" + txtma_phan_he.Text.Trim().Replace("'", "''") + "'"; 
        }

        private void txtma_menu_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtma_menu.RowResult == null)
                txtten_menu.Text = "";
            else
                txtten_menu.Text = StartupBase.M_LAN.Equals("V") ? txtma_menu.RowResult["ten_menu"].ToString() : txtma_menu.RowResult["ten_menu2"].ToString();
        }

        private void txtma_bac_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtma_bac.RowResult == null)
                txtten_bac.Text = "";
            else
                txtten_bac.Text = StartupBase.M_LAN.Equals("V") ? txtma_bac.RowResult["ten_bac"].ToString() : txtma_bac.RowResult["ten_bac2"].ToString();
        }

        private void txtuser_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtuser.RowResult == null)
                txtten_bac.Text = "";
            else
                txtten_bac.Text = StartupBase.M_LAN.Equals("V") ? txtuser.RowResult["ten_bac"].ToString() : txtuser.RowResult["ten_bac2"].ToString();
        }

        private void txtkieukq_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtkieukq.Text.Trim().Equals("1"))
            {
                // A user already typed is kept; StartUp.M_User_name is filled in only when the box
                // is empty.
                if (string.IsNullOrEmpty(txtuser.Text.Trim())) txtuser.Text = StartUp.M_User_name;
                txtuser.IsReadOnly = false;
            }
            else
            {
                txtuser.Text = "";
                txtuser.IsReadOnly = true;
            }
        }
        #endregion


        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Checked on every key press coming from the result-type box, before that key changes
            // its text, so Tab skips the user box only while the text is already 2.
            if (e.Source == txtkieukq)
            {
                if(txtkieukq.Text == "2")
                    txtuser.IsTabStop = false;
                else
                    txtuser.IsTabStop = true;
            }
            base.OnPreviewKeyDown(e);
        }

    }
}
