/*
 * A WPF dialog for editing buyer details on the first row of the first table in
 * StartUpTrans.DsTrans: name, address, tax code, so_cmnd, so_hc, ma_dv_mua and the e-invoice
 * email. On load, each box takes the row's own field, or the matching *_dmkh field when that is
 * empty. The identity boxes are locked when ma_so_thue_dmkh is set, unless ShowMode is 1. OK
 * validates the tax code, the email and so_cmnd, then writes the boxes back into the row and sets
 * DialogResult. OnClosing turns that result into IsAllowSave. A clickable text block looks up the
 * typed tax code and can copy the returned name and address into the boxes.
 */
using LordeVik;
using LorlaNor;
using SmVoucherLib;
using SmWeb.Tracuu;
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace ARCTHD8
{
    /// <summary>
    /// Interaction logic for KhInfoFrm.xaml
    /// </summary>
    public partial class KhInfoFrm : JalroTra.Form
    {
        /// <summary>
        /// Must be set before the form loads. A value of 1 unlocks every box in Form_Loaded, and on
        /// OK it skips copying the values into ten_kh, ten_kh2 and the *_ph columns.
        /// </summary>
        public int ShowMode = 0; // 0: them moi, 1: sua
        /// <summary>
        /// Reset to true on each OK and cleared by any failing check. OnClosing overwrites it with
        /// whether DialogResult is true, so after the dialog closes it tells the caller whether the
        /// row was updated.
        /// </summary>
        public bool IsAllowSave = true;
        public KhInfoFrm()
        {

            InitializeComponent();
            DataRowView drTrans = (DataRowView)StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            // When sd_hddt_yn is anything but "1", the email label and box are hidden. Their grid
            // row, found from the box's Grid.Row, is collapsed to zero height, and the window
            // shrinks by 25 so no gap is left.
            if (drTrans["sd_hddt_yn"].ToString().Trim() != "1")
            {
                tblemail_hddt.Visibility = Visibility.Hidden;
                txtemail_hddt.Visibility = Visibility.Hidden;
                Grid temp = (Grid)txtemail_hddt.Parent;
                temp.RowDefinitions[Grid.GetRow(txtemail_hddt)].Height = new System.Windows.GridLength(0);
                this.Height = this.Height - 25;
            }

            img_mst_info.Source = new BitmapImage(new Uri(System.IO.Path.Combine(JalroTra.Sys.Env.AppPath, @"Images\MstInfo.png")));
        }
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            DataRowView drTrans = (DataRowView)StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            String ten_kh = drTrans["ten_kh_thue"].ToString().Trim();
            String dia_chi = drTrans["dia_chi"].ToString().Trim();
            String ma_so_thue = drTrans["ma_so_thue"].ToString().Trim();
            String so_cmnd = drTrans["so_cmnd"].ToString().Trim();
            String so_hc = drTrans["so_hc"].ToString().Trim();
            String ma_dv_mua = drTrans["ma_dv_mua"].ToString().Trim();
            String e_mail_hddt = drTrans["e_mail_hddt"].ToString().Trim();
            // Own values are trimmed before the empty test, but the *_dmkh fallbacks are not. For
            // example, a ten_kh_thue of "  " becomes "", so ten_kh_dmkh is shown as stored.
            if (ten_kh == "") ten_kh = drTrans["ten_kh_dmkh"].ToString();
            if (dia_chi == "") dia_chi = drTrans["dia_chi_dmkh"].ToString();
            if (ma_so_thue == "") ma_so_thue = drTrans["ma_so_thue_dmkh"].ToString();

            if (so_cmnd == "") so_cmnd = drTrans["so_cmnd_dmkh"].ToString();
            if (so_hc == "") so_hc = drTrans["so_hc_dmkh"].ToString();
            if (ma_dv_mua == "") ma_dv_mua = drTrans["ma_dv_mua_dmkh"].ToString();

            if (e_mail_hddt == "") e_mail_hddt = drTrans["e_mail_hddt_dmkh"].ToString();

            this.txtTenkh.Text = ten_kh;
            this.txtDiaChi.Text = dia_chi;
            this.txtMaSoThue.Text = ma_so_thue;
            txtso_cmnd.Text = so_cmnd;
            txtso_hc.Text = so_hc;
            txtma_dv_mua.Text = ma_dv_mua;
            txtemail_hddt.Text = e_mail_hddt;
            // Only the email box is never locked, so focus goes to it when the rest are read-only,
            // and to the tax code box otherwise.
            bool isReaOnly = drTrans["ma_so_thue_dmkh"].ToString().Trim() != "";
            if (ShowMode == 1) isReaOnly = false;
            txtTenkh.IsReadOnly = isReaOnly;
            txtDiaChi.IsReadOnly = isReaOnly;
            txtso_cmnd.IsReadOnly = isReaOnly;
            txtso_hc.IsReadOnly = isReaOnly;
            txtma_dv_mua.IsReadOnly = isReaOnly;
            txtMaSoThue.IsReadOnly = isReaOnly;

            if (isReaOnly) txtemail_hddt.Focus();
            else txtMaSoThue.Focus();

            // Length limits come from the column sizes of ph81 and are applied only when the boxes
            // are editable. When they are locked, the email box keeps its default MaxLength even
            // though it can still be typed in.
            if (!txtTenkh.IsReadOnly)
            {
                DataTable table = ListFunc.GetSqlTableFieldList(JalroTra.StartupBase.SysObj, "ph81");
                String field = "ten_kh";
                txtTenkh.MaxLength = ListFunc.GetLengthColumn(table, field);
                field = "dia_chi";
                txtDiaChi.MaxLength = ListFunc.GetLengthColumn(table, field);
                field = "ma_so_thue";
                txtMaSoThue.MaxLength = ListFunc.GetLengthColumn(table, field);
                field = "so_cmnd";
                txtso_cmnd.MaxLength = ListFunc.GetLengthColumn(table, field);
                field = "so_hc";
                txtso_hc.MaxLength = ListFunc.GetLengthColumn(table, field);
                field = "ma_dv_mua";
                txtma_dv_mua.MaxLength = ListFunc.GetLengthColumn(table, field);
                field = "e_mail_hddt";
                txtemail_hddt.MaxLength = ListFunc.GetLengthColumn(table, field);
            }
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            DataRowView drH = (DataRowView)StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            IsAllowSave = true;
            // A non-empty tax code that fails the checksum blocks saving only when M_MST_CHECK is
            // "2". With "0", "1" or any other value it passes silently, and an empty code is never
            // checked.
            if (!SysFunc.CheckSumMaSoThue(txtMaSoThue.Text.Trim()) && !String.IsNullOrEmpty(txtMaSoThue.Text.Trim()))
            {
                switch (StartUpTrans.M_MST_CHECK.Trim())
                {
                    case "0":
                    case "1":
                        break;
                    case "2":
                        JalroTra.ExMessageBox.Show(970, "Mã số thuế không hợp lệ, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        IsAllowSave = false;
                        break;

                }
            }
            // This chain runs even after a tax code failure, so two messages can appear. An email
            // is required when ma_so_thue_dmkh is set; otherwise a typed email must pass
            // IsValidEmail.
            if (drH["ma_so_thue_dmkh"].ToString().Trim() != "" && txtemail_hddt.Text.Trim() == "")
            {
                JalroTra.ExMessageBox.Show(3175, "Chưa vào thư điện tử!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtemail_hddt.Focus();
                IsAllowSave = false;
            }
            else if (txtemail_hddt.Text.Trim() != "" && !StartUpTrans.IsValidEmail(txtemail_hddt.Text.Trim()))
            {
                JalroTra.ExMessageBox.Show(3140, "Thư điện tử hđđt không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtemail_hddt.Focus();
                IsAllowSave = false;
            }
            else
            {
                // The so_cmnd check runs only if the tax code and email checks left IsAllowSave
                // true.
                if (IsAllowSave)
                {

                    if (!SysFunc.ValidateCmnd(txtso_cmnd.Text.Trim()))
                    {
                        JalroTra.ExMessageBox.Show(7568, "Số định danh/CCCD không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        // The box is replaced with its trimmed text before focus returns to it.
                        txtso_cmnd.Text = txtso_cmnd.Text.Trim();
                        txtso_cmnd.Focus();
                        IsAllowSave = false;
                    }
                }
                if (IsAllowSave)
                {
                    // Values are stored exactly as typed, without trimming.
                    drH["ten_kh_thue"] = this.txtTenkh.Text;
                    drH["dia_chi"] = this.txtDiaChi.Text;
                    drH["ma_so_thue"] = this.txtMaSoThue.Text;
                    drH["so_cmnd"] = txtso_cmnd.Text;
                    drH["so_hc"] = txtso_hc.Text;
                    drH["ma_dv_mua"] = txtma_dv_mua.Text;
                    drH["e_mail_hddt"] = txtemail_hddt.Text;
                    // In add mode, unless sua_kh_thue is "1", the entered values are also copied
                    // into ten_kh, ten_kh2 and the *_ph columns.
                    if (ShowMode == 0 && drH["sua_kh_thue"].ToString().Trim() != "1")
                    {
                        drH["ten_kh"] = drH["ten_kh_thue"];
                        drH["ten_kh2"] = drH["ten_kh_thue"];
                        drH["dia_chi_ph"] = drH["dia_chi"];
                        drH["ma_so_thue_ph"] = drH["ma_so_thue"];

                        drH["so_cmnd_ph"] = drH["so_cmnd"];
                        drH["so_hc_ph"] = drH["so_hc"];
                        drH["ma_dv_mua_ph"] = drH["ma_dv_mua"];
                        drH["e_mail_hddt_ph"] = drH["e_mail_hddt"];
                    }
                    drH["is_show_vat"] = 1; // cho hiển thị MST
                    // Setting DialogResult closes the dialog, so OnClosing runs next and sets
                    // IsAllowSave to true.
                    this.DialogResult = true;
                }
            }
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            // Closing without a DialogResult leaves it null, so OnClosing sets IsAllowSave to
            // false and the row is not updated by this dialog.
            this.Close();
        }

        private void Form_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape))
            {
                // Escape behaves the same as Cancel.
                this.Close();
            }
        }
        protected override void OnClosing(CancelEventArgs e)
        {
            // Runs on every close, including after a successful OK. When ma_so_thue_dmkh is empty,
            // it forces is_show_vat to 1 and isrecieve_mail to 0 whatever the outcome.
            DataRowView drH = (DataRowView)StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            if (drH["ma_so_thue_dmkh"].ToString().Trim() == "")
            {
                drH["is_show_vat"] = 1;
                drH["isrecieve_mail"] = 0;
            }
            IsAllowSave = this.DialogResult == true;
            base.OnClosing(e);
        }

        private void btn_mst_update_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            TextBlock toolTip = sender as TextBlock;
            // The tooltip text is Vietnamese when M_LAN is "V" and English for any other value.
            toolTip.ToolTip = StartUpTrans.M_LAN.Equals("V") ? "Xem thông tin DN" : "View customer info";
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // An empty tax code does nothing. Otherwise the code is looked up, and on a hit the
            // result is shown near the mouse. Only when that window returns true are the name and
            // address boxes overwritten, which also works on read-only boxes because the text is
            // set in code.
            String mst = txtMaSoThue.Text.Trim();
            if (mst == "") return;
            TaxInfo taxInfo = new TaxInfo(mst);
            if (!taxInfo.IsEmpty)
            {
                FrmMstInfo frm = new FrmMstInfo(taxInfo, true);
                frm.SetLocation(SysFunc.GetMousePosition());
                if (frm.ShowDialog() == true)
                {
                    txtTenkh.Text = taxInfo["ten_dorsarel_ty"];
                    txtDiaChi.Text = taxInfo["dia_chi"];
                }
            }
            else
            {
                JalroTra.ExMessageBox.Show(1835, "Không tìm thấy thông tin mã số thuế [" + mst + "]", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }

        }
    }
}
