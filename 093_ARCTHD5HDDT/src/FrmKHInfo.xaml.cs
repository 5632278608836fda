/*
 * Lets the user edit the customer details on the voucher header row, DsTrans table 0, row 0.
 * Form_Loaded fills each box from the header and falls back to the matching _dmkh column when the
 * header value is blank. It locks the boxes when ma_so_thue_dmkh is set, unless ShowMode is 1. OK
 * checks the tax code, email and so_cmnd, writes the boxes back and sets DialogResult. In ShowMode
 * 0 it also copies the values to the _ph columns. The caller reads IsAllowSave, which OnClosing
 * finally sets from DialogResult.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Data;
using System.Net.Mail;
using LorlaNor;

namespace ARCTHD5_HDDT
{
    /// <summary>
    /// Interaction logic for FrmKHInfo.xaml
    /// </summary>
    public partial class FrmKHInfo : JalroTra.Form
    {
        /// <summary>
        /// 1 keeps every box editable. With 0, OK also copies the values onto the _ph columns
        /// unless sua_kh_thue is "1".
        /// </summary>
        public int ShowMode = 0;
        /// <summary>
        /// OnClosing overwrites this with DialogResult == true, so it reads false after Cancel or
        /// after closing the window directly.
        /// </summary>
        public bool IsAllowSave = true;

        public FrmKHInfo()
        {
            InitializeComponent();

            var dr = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            if (dr["sd_hddt_yn"].ToString().Trim() != "1")
            {
                txtemail_hddt.Visibility = txtnhan_hddt.Visibility = tblemail_hddt.Visibility = System.Windows.Visibility.Hidden;
                txtemail_hddt.IsEnabled = false;

                // The email row's height is set to 0 and the window is shrunk by 25, so the hidden
                // row leaves no gap.
                var grd = (Grid)txtemail_hddt.Parent;
                int row = System.Windows.Controls.Grid.GetRow(txtemail_hddt);
                grd.RowDefinitions[row].Height = new System.Windows.GridLength(0);
                this.Height -= 25;
            }
            this.img_mst_info.Source = new BitmapImage(
                new Uri(AppDomain.CurrentDomain.BaseDirectory + "\\Images\\MstInfo.png"));
        }

        private void Form_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            var dr = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            string ten_kh_thue = dr["ten_kh_thue"].ToString().Trim();
            string dia_chi = dr["dia_chi"].ToString().Trim();
            string ma_so_thue = dr["ma_so_thue"].ToString().Trim();
            string so_cmnd = dr["so_cmnd"].ToString().Trim();
            string so_hc = dr["so_hc"].ToString().Trim();
            string ma_dv_mua = dr["ma_dv_mua"].ToString().Trim();
            string e_mail_hddt = dr["e_mail_hddt"].ToString().Trim();


            // Each blank header value takes the _dmkh value untrimmed. For example, an empty
            // dia_chi with dia_chi_dmkh "X" shows "X".
            if (ten_kh_thue == "")
                ten_kh_thue = dr["ten_kh_dmkh"].ToString();
            if (dia_chi == "")
                dia_chi = dr["dia_chi_dmkh"].ToString();
            if (ma_so_thue == "")
                ma_so_thue = dr["ma_so_thue_dmkh"].ToString();
            if (so_cmnd == "")
                so_cmnd = dr["so_cmnd_dmkh"].ToString();
            if (so_hc == "")
                so_hc = dr["so_hc_dmkh"].ToString();
            if (ma_dv_mua == "")
                ma_dv_mua = dr["ma_dv_mua_dmkh"].ToString();
            if (e_mail_hddt == "")
                e_mail_hddt = dr["e_mail_hddt_dmkh"].ToString();


            txtTenkh.Text = ten_kh_thue;
            txtDiaChi.Text = dia_chi;
            txtMaSoThue.Text = ma_so_thue;
            txtso_cmnd.Text = so_cmnd;
            txtso_hc.Text = so_hc;
            txtma_dv_mua.Text = ma_dv_mua;
            txtemail_hddt.Text = e_mail_hddt;
            txtnhan_hddt.IsChecked = dr["isrecieve_mail"].ToString().Trim() == "1";


            // A non-empty ma_so_thue_dmkh locks the six identity boxes. The email box stays
            // editable either way and gets focus when they are locked.
            bool isReadOnly = dr["ma_so_thue_dmkh"].ToString().Trim() != "";
            if (ShowMode == 1)
                isReadOnly = false;

            txtTenkh.IsReadOnly = isReadOnly;
            txtDiaChi.IsReadOnly = isReadOnly;
            txtMaSoThue.IsReadOnly = isReadOnly;
            txtso_cmnd.IsReadOnly = isReadOnly;
            txtso_hc.IsReadOnly = isReadOnly;
            txtma_dv_mua.IsReadOnly = isReadOnly;

            if (isReadOnly)
                txtemail_hddt.Focus();
            else
                txtMaSoThue.Focus();

            txtnhan_hddt.IsChecked = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["isrecieve_mail"].ToString().Trim() == "1";

            // Lengths come from the ph25 field list and are applied only when the boxes are
            // editable.
            if (!txtTenkh.IsReadOnly)
            {
                DataTable tbFldList = LordeVik.ListFunc.GetSqlTableFieldList(
                    JalroTra.StartupBase.SysObj, "ph25");
                txtTenkh.MaxLength = LordeVik.ListFunc.GetLengthColumn(tbFldList, "ten_kh");
                txtDiaChi.MaxLength = LordeVik.ListFunc.GetLengthColumn(tbFldList, "dia_chi");
                txtMaSoThue.MaxLength = LordeVik.ListFunc.GetLengthColumn(tbFldList, "ma_so_thue");
                txtso_cmnd.MaxLength = LordeVik.ListFunc.GetLengthColumn(tbFldList, "so_cmnd");
                txtso_hc.MaxLength = LordeVik.ListFunc.GetLengthColumn(tbFldList, "so_hc");
                txtma_dv_mua.MaxLength = LordeVik.ListFunc.GetLengthColumn(tbFldList, "ma_dv_mua");
                txtemail_hddt.MaxLength = LordeVik.ListFunc.GetLengthColumn(tbFldList, "e_mail_hddt");
            }
        }

        private void ConfirmGridView_OnOk(object sender, System.Windows.RoutedEventArgs e)
        {
            DataRowView dr = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0];

            // Reset on each OK press. Every failed check clears it.
            IsAllowSave = true;
            //- Kiem tra Ma_so_thue KH
            if (!SysFunc.CheckSumMaSoThue(txtMaSoThue.Text.Trim()) && !String.IsNullOrEmpty(txtMaSoThue.Text.Trim()))
            {
                switch (SmVoucherLib.StartUpTrans.M_MST_CHECK.Trim())
                {
                    case "0":
                        break;
                    case "1":
                        break;
                    case "2":
                        {
                            JalroTra.ExMessageBox.Show(970, "Mã số thuế không hợp lệ, không lưu được!",
                                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                            IsAllowSave = false;
                        }
                        break;
                }
            }

            #region
            // Applies only when the receive box is unchecked and the email box is enabled. A blank
            // email is refused when ma_so_thue_dmkh is set, and a malformed one is always refused.
            // Both return at once.
            if (!txtnhan_hddt.IsChecked.Value && txtemail_hddt.IsEnabled == true)
            {
                if (dr["ma_so_thue_dmkh"].ToString().Trim() != "" && txtemail_hddt.Text.Trim() == "")
                {
                    JalroTra.ExMessageBox.Show(3175, "Chưa vào thư điện tử!",
                                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    txtemail_hddt.Focus();
                    IsAllowSave = false;
                    return;
                }
                if (txtemail_hddt.Text.Trim() != "" && SmVoucherLib.StartUpTrans.IsValidEmail(txtemail_hddt.Text.Trim()) == false)
                {
                    JalroTra.ExMessageBox.Show(3140, "Thư điện tử hđđt không hợp lệ!",
                                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    txtemail_hddt.Focus();
                    IsAllowSave = false;
                    return;
                }
            }
            #endregion

            if (IsAllowSave)
            {
                // Skipped once an earlier check has failed. On failure the box is trimmed and
                // focused.
                if (!SysFunc.ValidateCmnd(txtso_cmnd.Text.Trim()))
                {
                    JalroTra.ExMessageBox.Show(7568, "Số định danh/CCCD không hợp lệ!",
                        System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    txtso_cmnd.Text = txtso_cmnd.Text.Trim();
                    txtso_cmnd.Focus();
                    IsAllowSave = false;
                }
            }

            if (IsAllowSave)
            {
                // The text goes back exactly as typed. Only the displayed fallback values were
                // derived from _dmkh.
                dr["ten_kh_thue"] = txtTenkh.Text;
                dr["dia_chi"] = txtDiaChi.Text;
                dr["ma_so_thue"] = txtMaSoThue.Text;
                dr["so_cmnd"] = txtso_cmnd.Text;
                dr["so_hc"] = txtso_hc.Text;
                dr["ma_dv_mua"] = txtma_dv_mua.Text;
                dr["e_mail_hddt"] = txtemail_hddt.Text;
                dr["is_show_vat"] = 1;

                // Mirrors the confirmed values into ten_kh, ten_kh2 and the _ph columns.
                if (ShowMode == 0 && dr["sua_kh_thue"].ToString().Trim() != "1")
                {
                    dr["ten_kh"] = dr["ten_kh_thue"];
                    dr["ten_kh2"] = dr["ten_kh_thue"];
                    dr["dia_chi_ph"] = dr["dia_chi"];
                    dr["ma_so_thue_ph"] = dr["ma_so_thue"];
                    dr["so_cmnd_ph"] = dr["so_cmnd"];
                    dr["so_hc_ph"] = dr["so_hc"];
                    dr["ma_dv_mua_ph"] = dr["ma_dv_mua"];
                    dr["e_mail_hddt_ph"] = dr["e_mail_hddt"];
                }

                // A true DialogResult on a window opened with ShowDialog closes it. On any failure
                // the window stays open for correction.
                this.DialogResult = true;
            }
        }

        private void ConfirmGridView_OnCancel(object sender, System.Windows.RoutedEventArgs e)
        {
            IsAllowSave = false;
            this.Close();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            var dr = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            // Runs on every close, saved or cancelled: headers with no ma_so_thue_dmkh get
            // is_show_vat 1 and isrecieve_mail 0.
            if (dr["ma_so_thue_dmkh"].ToString().Trim() == "")
            {
                dr["is_show_vat"] = 1;
                dr["isrecieve_mail"] = 0;
            }

            IsAllowSave = this.DialogResult == true;
            base.OnClosing(e);
        }

        private void btn_mst_update_ToolTipOpening(object sender, System.Windows.Controls.ToolTipEventArgs e)
        {
            var txt = sender as TextBlock;
            string[] arrTip = StartUp.M_TOOLTIP_CHECK_MST2.Split(';');
            // "V" gives the Vietnamese text; any other M_LAN gives English.
            txt.ToolTip = (SmVoucherLib.StartUpTrans.M_LAN.Equals("V") ? "Xem thông tin DN" : "View customer info");
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Nothing happens for a blank tax code. An IsEmpty result shows message 1835 with the
            // code. Otherwise FrmMstInfo opens at the mouse position, and a true result copies the
            // name and address into the boxes even when they are read-only.
            string mst = this.txtMaSoThue.Text.Trim();
            if (mst != "")
            {
                SmWeb.Tracuu.TaxInfo tx = new SmWeb.Tracuu.TaxInfo(mst);
                if (!tx.IsEmpty)
                {
                    SmWeb.Tracuu.FrmMstInfo frm = new SmWeb.Tracuu.FrmMstInfo(tx, true);

                    frm.SetLocation(LorlaNor.SysFunc.GetMousePosition());



                    if (frm.ShowDialog() == true)
                    {
                        txtTenkh.Text = tx["ten_dorsarel_ty"];
                        txtDiaChi.Text = tx["dia_chi"];
                    }
                }
                else
                {
                    JalroTra.ExMessageBox.Show(1835, "Không tìm thấy thông tin mã số thuế [" + mst + "]"
                        , System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                }
            }
        }
    }
}
