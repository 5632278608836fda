/*
 * Dialog that shows and edits the buyer and tax details of the voucher being edited, stored in the
 * first row of DsTrans table 0. The constructor hides the e-invoice email row when sd_hddt_yn is
 * not "1". Form_Loaded fills the boxes, falling back to the *_dmkh columns when the voucher's own
 * values are empty, and locks the fields when the customer master already has a tax code. OK
 * validates and writes back to the row; OnClosing then sets flags and turns DialogResult into
 * IsAllowSave, which the caller reads after closing. ShowMode must be set before the window loads.
 */
#region

using System;
using System.ComponentModel;
using System.Data;
using JalroTra;
using Infragistics.Windows.Helpers;
using LordeVik;
using LorlaNor;
using SmVoucherLib;
using SmWeb;
using SmWeb.Tracuu;
using TaxInfo = SmWeb.Tracuu.TaxInfo;
using DateTime = System.DateTime;

#endregion

namespace SOCTPN4
{
    /// <summary>
    ///   Interaction logic for KhInfoFrm.xaml
    /// </summary>
    public partial class KhInfoFrm
    {
        public bool IsAllowSave = true;
        /// <summary>
        /// 1 keeps the fields editable even when the master has a tax code; 0 also lets OK copy the
        /// values into the ten_kh and *_ph columns.
        /// </summary>
        public int ShowMode;
        public KhInfoFrm()
        {
            InitializeComponent();
            var drowv = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            // The email controls are also disabled, so the email checks in OK are skipped. Their
            // grid row is set to zero height and the window shrinks by 25 to close the gap.
            if (drowv["sd_hddt_yn"].ToString().Trim() != "1")
            {
                txtemail_hddt.Visibility = txtnhan_hddt.Visibility = tblemail_hddt.Visibility = System.Windows.Visibility.Collapsed;
                txtemail_hddt.IsEnabled = false;
                var parent = (System.Windows.Controls.Grid)txtemail_hddt.Parent;
                parent.RowDefinitions[System.Windows.Controls.Grid.GetRow(txtemail_hddt)].Height = new System.Windows.GridLength(0);
                Height -= 25;
            }
            //Lấy AppPath
            string AppPath = JalroTra.Sys.Env.AppPath;
            //Đường dẫn tới image
            string MstMsgPath = System.IO.Path.Combine(AppPath, "Images\\MstInfo.png");
            //Set nguồn cho image bằng đường dẫn trên
            img_mst_info.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(MstMsgPath));

        }
        private void Form_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            
            var drowv = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            string ten_kh_thue = drowv["ten_kh_thue"].ToString().Trim();
            string dia_chi = drowv["dia_chi"].ToString().Trim();
            string ma_so_thue = drowv["ma_so_thue"].ToString().Trim();
            string so_cmnd = drowv["so_cmnd"].ToString().Trim();
            string so_hc = drowv["so_hc"].ToString().Trim();
            string ma_dv_mua = drowv["ma_dv_mua"].ToString().Trim();
            string e_mail_hddt = drowv["e_mail_hddt"].ToString().Trim();

            // Each empty voucher value is replaced by its *_dmkh counterpart; for example, a blank
            // ten_kh_thue shows ten_kh_dmkh. The fallback values are not trimmed.
            if (ten_kh_thue == "")
                ten_kh_thue = drowv["ten_kh_dmkh"].ToString();
            if (dia_chi == "")
                dia_chi = drowv["dia_chi_dmkh"].ToString();
            if (ma_so_thue == "")
                ma_so_thue = drowv["ma_so_thue_dmkh"].ToString();
            if (so_cmnd == "")
                so_cmnd = drowv["so_cmnd_dmkh"].ToString();
            if (so_hc == "")
                so_hc = drowv["so_hc_dmkh"].ToString();
            if (ma_dv_mua == "")
                ma_dv_mua = drowv["ma_dv_mua_dmkh"].ToString();
            if (e_mail_hddt == "")
                e_mail_hddt = drowv["e_mail_hddt_dmkh"].ToString();

            txtTenkh.Text = ten_kh_thue;
            txtDiaChi.Text = dia_chi;
            txtMaSoThue.Text = ma_so_thue;
            txtso_cmnd.Text = so_cmnd;
            txtso_hc.Text = so_hc;
            txtma_dv_mua.Text = ma_dv_mua;
            txtemail_hddt.Text = e_mail_hddt;
            txtnhan_hddt.IsChecked = (drowv["isrecieve_mail"].ToString().Trim() == "1");


            // The fields lock when the master's tax code is non-blank, unless ShowMode is 1. Focus
            // then goes to the email box when locked, or to the tax code box when editable.
            bool isRO = drowv["ma_so_thue_dmkh"].ToString().Trim() != "";

            if (ShowMode == 1)
            {
                isRO = false;
            }
            txtTenkh.IsReadOnly = isRO;
            txtDiaChi.IsReadOnly = isRO;
            txtMaSoThue.IsReadOnly = isRO;
            txtso_cmnd.IsReadOnly = isRO;
            txtso_hc.IsReadOnly = isRO;
            txtma_dv_mua.IsReadOnly = isRO;

            if (isRO)
            {
                txtemail_hddt.Focus();
            }
            else
            {
                txtMaSoThue.Focus();
            }

            txtnhan_hddt.IsChecked = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["isrecieve_mail"].ToString().Trim() == "1";
           
            // Length limits are read from the ph76 column definitions only when the fields are
            // editable.
            if (!txtTenkh.IsReadOnly)
            {
                DataTable Dt = ListFunc.GetSqlTableFieldList(StartupBase.SysObj, "ph76");
                txtTenkh.MaxLength = ListFunc.GetLengthColumn(Dt, "ten_kh");
                txtDiaChi.MaxLength = ListFunc.GetLengthColumn(Dt, "dia_chi");
                txtMaSoThue.MaxLength = ListFunc.GetLengthColumn(Dt, "ma_so_thue");
                txtso_cmnd.MaxLength = ListFunc.GetLengthColumn(Dt, "so_cmnd");
                txtso_hc.MaxLength = ListFunc.GetLengthColumn(Dt, "so_hc");
                txtma_dv_mua.MaxLength = ListFunc.GetLengthColumn(Dt, "ma_dv_mua");
                txtemail_hddt.MaxLength = ListFunc.GetLengthColumn(Dt, "e_mail_hddt");
            }
        }

        private void ConfirmGridView_OnOk(object sender, System.Windows.RoutedEventArgs e)
        {
            var drowv = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            IsAllowSave = true;
            // A failed checksum on a non-empty tax code blocks saving only when M_MST_CHECK is
            // "2"; "0", "1" and any other value let it pass. This branch does not return, so the
            // email checks below still run.
            if (!SysFunc.CheckSumMaSoThue(txtMaSoThue.Text.Trim()) && !string.IsNullOrEmpty(txtMaSoThue.Text.Trim()))
            {
                switch (StartUpTrans.M_MST_CHECK.Trim())
                {
                    case "0":
                        {
                            break;
                        }
                    case "1":
                        {
                            break;
                        }
                    case "2":
                        {
                            ExMessageBox.Show(970, "Mã số thuế không hợp lệ, không lưu được!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                            IsAllowSave = false;
                            break;
                        }
                }
            }
            // Email checks run only when the receive box is unchecked and the email box is
            // enabled. Email is required when the master has a tax code, and any non-empty email
            // must pass IsValidEmail; either failure returns at once.
            if (!txtnhan_hddt.IsChecked.Value && txtemail_hddt.IsEnabled)
            {
                if (drowv["ma_so_thue_dmkh"].ToString().Trim() != "")
                {
                    if (txtemail_hddt.Text.Trim() == "")
                    {
                        ExMessageBox.Show(3175, "Chưa vào thư điện tử!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                        txtemail_hddt.Focus();
                        this.IsAllowSave = false;
                        return;
                    }
                }
                if (txtemail_hddt.Text.Trim() != "" && !StartUpTrans.IsValidEmail(txtemail_hddt.Text.Trim()))
                {
                    ExMessageBox.Show(3140, "Thư điện tử hđđt không hợp lệ!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    txtemail_hddt.Focus();
                    this.IsAllowSave = false;
                    return;
                }
            }
            if (IsAllowSave)
            {
                // The ID number is checked on its trimmed text, and only when nothing above has
                // failed. On failure the box is trimmed and focused.
                if (!SysFunc.ValidateCmnd(txtso_cmnd.Text.Trim()))
                {
                    ExMessageBox.Show(7568, "Số định danh/CCCD không hợp lệ!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    txtso_cmnd.Text = txtso_cmnd.Text.Trim();
                    txtso_cmnd.Focus();
                    IsAllowSave = false;
                }
            }

            if (IsAllowSave)
            {
                drowv["ten_kh_thue"] = txtTenkh.Text;
                drowv["dia_chi"] = txtDiaChi.Text;
                drowv["ma_so_thue"] = txtMaSoThue.Text;
                drowv["so_cmnd"] = txtso_cmnd.Text;
                drowv["so_hc"] = txtso_hc.Text;
                drowv["ma_dv_mua"] = txtma_dv_mua.Text;
                drowv["e_mail_hddt"] = txtemail_hddt.Text;
                drowv["isrecieve_mail"] = txtnhan_hddt.IsChecked == true ? 1 : 0;
                // When ShowMode is 0 and sua_kh_thue is not "1", the edited values also overwrite
                // the voucher's name and *_ph columns.
                if (ShowMode == 0 && drowv["sua_kh_thue"].ToString().Trim() != "1")
                {
                    drowv["ten_kh"] = drowv["ten_kh_thue"];
                    drowv["ten_kh2"] = drowv["ten_kh_thue"];
                    drowv["dia_chi_ph"] = drowv["dia_chi"];
                    drowv["ma_so_thue_ph"] = drowv["ma_so_thue"];
                    drowv["so_cmnd_ph"] = drowv["so_cmnd"];
                    drowv["so_hc_ph"] = drowv["so_hc"];
                    drowv["ma_dv_mua_ph"] = drowv["ma_dv_mua"];
                    drowv["e_mail_hddt_ph"] = drowv["e_mail_hddt"];
                }
                drowv["is_show_vat"] = 1;
                // Setting DialogResult closes the window, which runs OnClosing; that is where
                // IsAllowSave is finally set to true.
                DialogResult = true;
            }
        }

        private void ConfirmGridView_OnCancel(object sender, System.Windows.RoutedEventArgs e)
        {
            IsAllowSave = false;
            // OnClosing then resets IsAllowSave from DialogResult, which stays unset here, so it
            // ends false.
            Close();
        }

        #region Thiet lap cac FastKey

        private void Form_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (Equals(e.Key, System.Windows.Input.Key.Escape))
            {
                Close();
            }
        }

        #endregion

        /// <summary>
        /// Runs on every close, whether by OK, Cancel, Escape or the window frame.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            var drowv = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            // When the master has no tax code, closing always forces is_show_vat to 1 and
            // isrecieve_mail to 0, even after OK wrote the checkbox value.
            if (drowv["ma_so_thue_dmkh"].ToString().Trim() == "")
            {
                drowv["is_show_vat"] = 1;
                drowv["isrecieve_mail"] = 0;
            }

            // A close without a true DialogResult, such as Cancel or Escape, leaves IsAllowSave
            // false.
            IsAllowSave = DialogResult ?? false;
            base.OnClosing(e);
        }

        private void btn_mst_update_ToolTipOpening(object sender, System.Windows.Controls.ToolTipEventArgs e)
        {
            // The tooltip text follows M_LAN: Vietnamese when it is "V", English otherwise.
            var temp = sender as System.Windows.Controls.TextBlock;
            if (temp != null)
                temp.ToolTip =
                    StartUpTrans.M_LAN.Equals("V") ? "Xem thông tin DN" : "View customer info";
        }

        /// <summary>
        /// Looks up the typed tax code through TaxInfo and shows the result near the mouse. Name
        /// and address are copied into the boxes only if that window returns true. An empty code
        /// does nothing, and a code with no match shows a message.
        /// </summary>
        private void TextBlock_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            string MaSoThue = txtMaSoThue.Text.Trim();
            if (MaSoThue == "")
            {
                return;
            }
            TaxInfo customer = new TaxInfo(MaSoThue);
            if (!customer.IsEmpty)
            {
                var frm = new FrmMstInfo(customer, true);
                
                frm.SetLocation(SysFunc.GetMousePosition());
                if (frm.ShowDialog() == true)
                {
                    txtTenkh.Text = customer["ten_dorsarel_ty"];
                    txtDiaChi.Text = customer["dia_chi"];
                }
            }
            else
            {
                ExMessageBox.Show(1835, "Không tìm thấy thông tin mã số thuế [" + MaSoThue + "]", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
            }
        }
    }
}
