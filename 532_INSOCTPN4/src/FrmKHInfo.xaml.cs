/*
 * A dialog for viewing and editing the buyer's tax details held in the first row of the first
 * table of StartUpTrans.DsTrans. Form_Loaded fills the text boxes from that row, uses the *_dmkh
 * columns wherever the row's own value is blank, and locks the fields when ma_so_thue_dmkh is set.
 * The OK handler checks the tax code, the e-invoice email and the ID number, then writes the
 * values back to the row and may mirror them into the _ph columns. OnClosing adjusts row flags on
 * every close, and clicking the image looks up the tax code and can fill in the name and address.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;

using DalnoLio;
using ZalsaNex;
using LorlaNor;
using SmVcLib4;
using SmWeb.Tracuu;
using TaxInfo = SmWeb.Tracuu.TaxInfo;

namespace INSOCTPN4
{
    public partial class FrmKHInfo : Form
    {
        /// <summary>
        /// In Form_Loaded, 1 makes the fields editable even when a catalogue tax code exists; in
        /// the OK handler, only 0 copies values into the ten_kh and _ph columns.
        /// </summary>
        public int  ShowMode     = 0;
        /// <summary>
        /// Set by the OK checks and cleared on cancel, then replaced in OnClosing by DialogResult,
        /// so after the dialog closes it is true only when OK succeeded.
        /// </summary>
        public bool IsAllowSave  = true;


        public FrmKHInfo()
        {
            InitializeComponent();
            // Reads row 0 of the default view, so the table must hold at least one row before the
            // form is built.
            var rtPh204 = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            // When sd_hddt_yn is not "1", the e-invoice email controls are hidden and the email
            // box is disabled; the OK handler runs its email checks only while that box is
            // enabled.
            if (rtPh204["sd_hddt_yn"].ToString().Trim() != "1")
            {
                txtemail_hddt.Visibility = txtnhan_hddt.Visibility = tblemail_hddt.Visibility = Visibility.Collapsed;
                txtemail_hddt.IsEnabled = false;
                var parentGrid = (Grid)txtemail_hddt.Parent;

                    // Collapses the email row to zero height and shrinks the window by 25 so no
                    // gap is left; the cast assumes the email box sits directly inside a Grid.
                    parentGrid.RowDefinitions[Grid.GetRow(txtemail_hddt)].Height = new System.Windows.GridLength(0);

                Height = Height - 25;
            }
            
            // The image path is built from the application base directory plus Images\MstInfo.png.
            img_mst_info.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + @"\Images\MstInfo.png"));
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            var rowPh204 = StartUpTrans.DsTrans.Tables[0].DefaultView[0];

            var ten_kh_thue = rowPh204["ten_kh_thue"].ToString().Trim();
            var dia_chi = rowPh204["dia_chi"].ToString().Trim();
            var ma_so_thue = rowPh204["ma_so_thue"].ToString().Trim();

            var so_cmnd = rowPh204["so_cmnd"].ToString().Trim();
            var so_hc = rowPh204["so_hc"].ToString().Trim();
            var ma_dv_mua = rowPh204["ma_dv_mua"].ToString().Trim();
            var e_mail_hddt = rowPh204["e_mail_hddt"].ToString().Trim();

            // Each blank value falls back to its *_dmkh column; for example, ten_kh_thue "" with
            // ten_kh_dmkh "ABC" shows "ABC". The fallback values are not trimmed.
            if (ten_kh_thue == "") ten_kh_thue = rowPh204["ten_kh_dmkh"].ToString();
            if (dia_chi == "") dia_chi = rowPh204["dia_chi_dmkh"].ToString();
            if (ma_so_thue == "") ma_so_thue = rowPh204["ma_so_thue_dmkh"].ToString();

            if (so_cmnd == "") so_cmnd = rowPh204["so_cmnd_dmkh"].ToString();
            if (so_hc == "") so_hc = rowPh204["so_hc_dmkh"].ToString();
            if (ma_dv_mua == "") ma_dv_mua = rowPh204["ma_dv_mua_dmkh"].ToString();
            if (e_mail_hddt == "") e_mail_hddt = rowPh204["e_mail_hddt_dmkh"].ToString();

            txtTenkh.Text  = ten_kh_thue;
            txtDiaChi.Text = dia_chi;
            txtMaSoThue.Text = ma_so_thue;

            txtso_cmnd.Text = so_cmnd;
            txtso_hc.Text = so_hc;
            txtma_dv_mua.Text = ma_dv_mua;
            txtemail_hddt.Text = e_mail_hddt;

            txtnhan_hddt.IsChecked = rowPh204["isrecieve_mail"].ToString().Trim() == "1";

            // The fields are read-only when ma_so_thue_dmkh is non-blank, but ShowMode 1 makes
            // them editable; the email box and checkbox stay editable either way. Focus goes to
            // the email box when the fields are locked, otherwise to the tax code.
            bool isEdt = rowPh204["ma_so_thue_dmkh"].ToString().Trim() != "";
            if (ShowMode == 1) isEdt = false;
            txtTenkh.IsReadOnly = isEdt;
            txtDiaChi.IsReadOnly = isEdt;
            txtMaSoThue.IsReadOnly = isEdt;
            txtso_cmnd.IsReadOnly = isEdt;
            txtso_hc.IsReadOnly = isEdt;
            txtma_dv_mua.IsReadOnly = isEdt;

            if (isEdt)
                txtemail_hddt.Focus();
            else
                txtMaSoThue.Focus();

            txtnhan_hddt.IsChecked = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["isrecieve_mail"].ToString().Trim() == "1";
            
            // Maximum input lengths come from the ph76 column definitions and are applied only
            // when the fields are editable.
            if (!txtTenkh.IsReadOnly)
            {
                DataTable table1 = ListFunc.GetSqlTableFieldList("ph76");
                txtTenkh.MaxLength = ListFunc.GetLengthColumn(table1, "ten_kh");
                txtDiaChi.MaxLength = ListFunc.GetLengthColumn(table1, "dia_chi");
                txtMaSoThue.MaxLength = ListFunc.GetLengthColumn(table1, "ma_so_thue");
                txtso_cmnd.MaxLength = ListFunc.GetLengthColumn(table1, "so_cmnd");
                txtso_hc.MaxLength = ListFunc.GetLengthColumn(table1, "so_hc");
                txtma_dv_mua.MaxLength = ListFunc.GetLengthColumn(table1, "ma_dv_mua");
                txtemail_hddt.MaxLength = ListFunc.GetLengthColumn(table1, "e_mail_hddt");

            }
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            var rowPh204 = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            IsAllowSave = true;


            // The checksum is tested only for a non-empty tax code. Of the M_MST_CHECK values,
            // only "2" blocks the save; "0", "1" or any other value let it continue. There is no
            // early return, so the email checks still run.
            if (!SysFunc.CheckSumMaSoThue(txtMaSoThue.Text.Trim()) && !string.IsNullOrEmpty(txtMaSoThue.Text.Trim()))
            {
                switch (StartUpTrans.M_MST_CHECK.Trim())
                {
                    case "0":
                        break;
                    case "1":
                        break;
                    case "2":
                        ExMessageBox.Show(970, "Mã số thuế không hợp lệ, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        IsAllowSave = false;
                        break;
                }
            }
            // Email checks apply only while the checkbox is unchecked and the box is enabled. A
            // blank email is an error only when ma_so_thue_dmkh is set; otherwise a blank email
            // passes, and a non-blank one must pass IsValidEmail. Each error returns at once.
            if (!txtnhan_hddt.IsChecked.Value && txtemail_hddt.IsEnabled)
            {
                if (rowPh204["ma_so_thue_dmkh"].ToString().Trim() != "" && txtemail_hddt.Text.Trim() == "")
                {
                    ExMessageBox.Show(3175, "Chưa vào thư điện tử!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtemail_hddt.Focus();
                    IsAllowSave = false;
                    return;
                }
                else if (txtemail_hddt.Text.Trim() != "" && !StartUpTrans.IsValidEmail(txtemail_hddt.Text.Trim()))
                {
                    ExMessageBox.Show(3140, "Thư điện tử hđđt không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtemail_hddt.Focus();
                    IsAllowSave = false;
                    return;
                }

            }
            // The ID number check is skipped if the tax code already failed, so only one message
            // is shown; on failure the trimmed text is written back to the box.
            if (IsAllowSave)
            {
                if (!SysFunc.ValidateCmnd(txtso_cmnd.Text.Trim()))
                {
                    ExMessageBox.Show(7568, "Số định danh/CCCD không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtso_cmnd.Text = txtso_cmnd.Text.Trim();
                    txtso_cmnd.Focus();
                    IsAllowSave = false;
                }
            }
            
            if (IsAllowSave)
            {
                // The text is stored as typed, without trimming.
                rowPh204["ten_kh_thue"] = txtTenkh.Text;
                rowPh204["dia_chi"] = txtDiaChi.Text;
                rowPh204["ma_so_thue"] = txtMaSoThue.Text;
                rowPh204["so_cmnd"] = txtso_cmnd.Text;
                rowPh204["so_hc"] = txtso_hc.Text;
                rowPh204["ma_dv_mua"] = txtma_dv_mua.Text;
                rowPh204["e_mail_hddt"] = txtemail_hddt.Text;

                // In ShowMode 0, unless sua_kh_thue is "1", the saved values are mirrored into
                // ten_kh, ten_kh2 and the _ph columns.
                if (ShowMode == 0 && rowPh204["sua_kh_thue"].ToString().Trim() != "1")
                {
                    rowPh204["ten_kh"] = rowPh204["ten_kh_thue"];

                    rowPh204["ten_kh2"] = rowPh204["ten_kh_thue"];
                    rowPh204["dia_chi_ph"] = rowPh204["dia_chi"];
                    rowPh204["ma_so_thue_ph"] = rowPh204["ma_so_thue"];
                    rowPh204["ma_so_thue_ph"] = rowPh204["ma_so_thue"];

                    rowPh204["so_cmnd_ph"] = rowPh204["so_cmnd"];
                    rowPh204["so_hc_ph"] = rowPh204["so_hc"];
                    rowPh204["ma_dv_mua_ph"] = rowPh204["ma_dv_mua"];
                    rowPh204["e_mail_hddt_ph"] = rowPh204["e_mail_hddt"];
                }

                // Setting DialogResult to true ends the dialog, which runs OnClosing.
                rowPh204["is_show_vat"] = 1;
                DialogResult = true;
            }
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            IsAllowSave = false;
            Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Runs for OK, cancel and any other close. When there is no catalogue tax code,
            // is_show_vat is forced to 1 and isrecieve_mail to 0, whatever the checkbox shows.
            var rowPh204 = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            if (rowPh204["ma_so_thue_dmkh"].ToString().Trim() == "")
            {
                rowPh204["is_show_vat"] = 1;
                rowPh204["isrecieve_mail"] = 0;
            }
            // A null DialogResult, as after cancel or closing the window, becomes false.
            IsAllowSave = DialogResult.GetValueOrDefault();
            base.OnClosing(e);
        }

        private void btn_mst_update_ToolTipOpening(object sender, System.Windows.Controls.ToolTipEventArgs e)
        {
            var control = ((TextBlock)sender);
            // An M_LAN of "V" selects the Vietnamese tooltip; any other value selects English.
            control.ToolTip = StartupBase.M_LAN.Equals("V") ? "Xem thông tin DN" : "View customer info";
        }

        private void TextBlock_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            string maSoThue = txtMaSoThue.Text.Trim();
            if (maSoThue == "") return;

            // The lookup uses the trimmed tax code. If the detail dialog returns true, only the
            // name and address boxes are overwritten.
            TaxInfo taxInfo = new TaxInfo(maSoThue);
            if (!taxInfo.IsEmpty)
            {
                FrmMstInfo frmMstInfo = new FrmMstInfo(taxInfo, IsCancel);
                frmMstInfo.SetLocation(SysFunc.GetMousePosition());
                if (frmMstInfo.ShowDialog() == true)
                {
                    txtTenkh.Text = taxInfo["ten_dorsarel_ty"];
                    txtDiaChi.Text = taxInfo["dia_chi"];
                }
            }
            else
                ExMessageBox.Show(1835, "Không tìm thấy thông tin mã số thuế [" + maSoThue + "]", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
    }
}
