/*
 * Two dialogs are defined here. FrmINSOCTPN4Hdb checks its date and ma_ct inputs, turns the inputs
 * into a filter string, and opens FrmView modally with that filter. When FrmView closes, it copies
 * FrmView's isOk and dsHdm into its own public fields for the caller and then closes. FrmCopy
 * pre-fills an old date from the current transaction row and today as the new date. On OK it
 * checks the new date against several rules and sets DialogResult to true only when every check
 * passes.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using DalnoLio;
using LorlaNor;
using SmVcLib4;


namespace INSOCTPN4
{
    public partial class FrmINSOCTPN4Hdb : Form
    {
        public FrmView frm;
        public DataSet dsHdm;
        /// <summary>
        /// Stays false unless FrmView reports success; Cancel and Escape both set it back to false
        /// before closing.
        /// </summary>
        public bool isOk = false;
        public FrmINSOCTPN4Hdb()
        {
            InitializeComponent();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtMaCt.IsFocus = true;
        }
        /// <summary>
        /// Checks run in this order: start date parse, end date parse, empty ma_ct, ma_ct lookup.
        /// The first failure shows its message, moves focus and leaves the dialog open. An empty
        /// date box skips its check, so either bound may be left out.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtNgay_ct_old.Text.Trim()))
            {
                try { Convert.ToDateTime(txtNgay_ct_old.Text); }
                catch
                {
                    ExMessageBox.Show(825, "Ngày bắt đầu không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNgay_ct_old.Focus();
                    return;
                }
            }

            if (!string.IsNullOrEmpty(txtNgay_ct_new.Text.Trim()))
            {
                try { Convert.ToDateTime(txtNgay_ct_new.Text); }
                catch
                {
                    ExMessageBox.Show(830, "Ngày kết thúc không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNgay_ct_new.Focus();
                    return;
                }
            }

            if (string.IsNullOrEmpty(txtMaCt.Text.Trim()))
            {
                ExMessageBox.Show(9240, "Chưa vào mã chứng từ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaCt.IsFocus = true;
            }
            else if (!txtMaCt.CheckLostFocus())
            {
                ExMessageBox.Show(9245, "Mã chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaCt.IsFocus = true;
            }
            else
            {
                // The title takes ten_ct from the ma_ct lookup row when M_LAN is "V", otherwise
                // ten_ct2.
                frm = new FrmView(GetFilter(), txtMaCt.Text.Trim())
                {
                    Title = SysFunc.Cat_Dau(StartupBase.M_LAN.Equals("V")? txtMaCt.RowResult["ten_ct"].ToString().Trim(): txtMaCt.RowResult["ten_ct2"].ToString().Trim()),
                    LanguageID = "SOCTPN4_Listhdb"
                };
                frm.ShowDialog();

                // ShowDialog blocks, so these values are copied only after FrmView has closed.
                isOk = frm.isOk;
                dsHdm = frm.dsHdm;
                Close();
            }
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            isOk = false;
            Close();

        }

        private void Form_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                isOk = false;
                Close();
            }
        }

      

        private void txtMa_kh_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {

        }

     

        /// <summary>
        /// The filter starts as "1=1" so every later clause can be appended with " AND". An unset
        /// date box still holds default(DateTime), so its bound is skipped. A set date is written
        /// as yyyyMMdd. Single quotes in typed text are doubled, so a ma_qs of A'B becomes ma_qs
        /// LIKE '%A''B%'.
        /// </summary>
        private string GetFilter()
        {
            string filter;
            int do_dai_so_ct = StartupBase.SysObj.GetDatabaseFieldLength("so_ct");

            filter = "1=1";

            if (txtNgay_ct_old.dValue != default(DateTime))
                filter += " AND ngay_ct >= '" + string.Format("{0:yyyyMMdd}", txtNgay_ct_old.dValue) + "'";
            if (txtNgay_ct_new.dValue != default(DateTime))
                filter += " AND ngay_ct <= '" + string.Format("{0:yyyyMMdd}", txtNgay_ct_new.dValue) + "'";

            if (!string.IsNullOrEmpty(txtMa_qs.Text.Trim()))
                filter += " AND ma_qs LIKE '%" + txtMa_qs.Text.Replace("'", "''") + "%'";
            if (!string.IsNullOrEmpty(txtMaCt.Text.Trim()))
                filter += " AND ma_ct LIKE '%" + txtMaCt.Text.Replace("'", "''") + "%'";
            // The customer code always comes from the first row of the first table's default view,
            // so that view must hold at least one row. An empty code leaves every customer in.
            string ma_kh = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh"].ToString().Replace("'", "''");
            filter += ma_kh == string.Empty ? " AND ma_kh LIKE '%%'" : " AND ma_kh = '" + ma_kh + "'";
            if (!string.IsNullOrEmpty(txtSo_ct.Text.Trim()))
                filter += " AND so_ct LIKE '%" + txtSo_ct.Text.Replace("'", "''") + "%'";


            // Added whatever the inputs, so rows with tinh_trang_hddt equal to 9 never match.
            filter += " and tinh_trang_hddt != 9";
            return filter;
        }

        /// <summary>
        /// The name column follows M_LAN the same way as the ma_ct title. The label is blanked when
        /// the lookup found no row.
        /// </summary>
        private void txtma_qs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtMa_qs.Text))
            {
                if (txtMa_qs.RowResult != null) lblten_qs.Text = (StartupBase.M_LAN.Equals("V")? txtMa_qs.RowResult["ten_qs"].ToString():txtMa_qs.RowResult["ten_qs2"].ToString());
                else lblten_qs.Text = string.Empty;
            }
        }
        /// <summary>
        /// The label is cleared first, so a failed lookup leaves it empty instead of showing a
        /// stale name.
        /// </summary>
        private void txtMaCt_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            tblTenCt.Text = "";
            if (txtMaCt.RowResult!=null)
            {
                if (StartupBase.M_LAN.ToUpper().Equals("V")) tblTenCt.Text = txtMaCt.RowResult["ten_ct"].ToString();
                else tblTenCt.Text = txtMaCt.RowResult["ten_ct2"].ToString();
            }
        }
    }

    public partial class FrmCopy : Form
    {
        public FrmCopy()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Static, so the checked date can be read after the dialog is gone. It is assigned inside
        /// the closed-period check, so it is set even when a later check fails.
        /// </summary>
        public static DateTime ngay_ct;
        private void FrmCopy_Loaded(object sender, RoutedEventArgs e)
        {
            // FrmINSOCTPN4.iRow must be a valid row index in the first table of DsTrans.
            txtNgay_ct_old.Value = StartUpTrans.DsTrans.Tables[0].Rows[FrmINSOCTPN4.iRow]["ngay_ct_pnf"];
            txtNgay_ct_new.Value = DateTime.Now.Date;
            txtNgay_ct_new.Focus();
        }

        /// <summary>
        /// Checks run in order: empty or default date, then SysFunc.CheckValidNgayKs, then
        /// IsValueValid, then the start date from NgayTC.GetStartDate. Each failure shows a message
        /// and refocuses the new-date box.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (txtNgay_ct_new.dValue == default(DateTime) || string.IsNullOrEmpty(txtNgay_ct_new.Text.Trim().ToString()))
            {
                ExMessageBox.Show(1320, "Ngày chứng từ mới không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct_new.Focus();
            }
            else if (!SysFunc.CheckValidNgayKs(ngay_ct = txtNgay_ct_new.dValue.Date))
            {
                ExMessageBox.Show(1330, "Ngày chứng từ mới phải sau ngày khóa sổ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct_new.Focus();
            }
            else if (!txtNgay_ct_new.IsValueValid)
            {
                ExMessageBox.Show(1335, "Ngày chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct_new.Focus();
            }
            else if (Convert.ToDateTime(txtNgay_ct_new.Value) < NgayTC.GetStartDate(StartUp.M_ngay_ct0))
            {
                ExMessageBox.Show(1340, "Ngày chứng từ mới phải sau ngày mở sổ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct_new.Focus();
            }
            else DialogResult = true;
        }

    }
}
