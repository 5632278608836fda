/*
 * Edits the tax name, address and tax code held in the first row of the default view of the shared
 * sl80 table. Form_Loaded fills any blank field from its catalog (_dmkh) counterpart, shows the
 * three values, and locks the boxes when the catalog already has a tax code. On OK, CheckValid
 * decides whether the boxes are written back to the row. Callers read isError and DialogResult
 * after the window closes. Clicking the lookup text block fetches data for the typed tax code and
 * can overwrite the name and address boxes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Input;


using SmVcLib4;
using LorlaNor;
using ZalsaNex;
using DalnoLio;
using SmDefine;

using LorlaNor.SM.SMFormMstInfo;

namespace INSOCTPNF
{
    public partial class FrmKHInfo : DalnoLio.Form
    {
        /// <summary>
        /// Starts true and is cleared only by a successful OK, so Cancel or the window's close
        /// button leaves it true.
        /// </summary>
        public bool isError = true;
        /// <summary>
        /// Form_Loaded and the OK handler read this, so it must be set before the window is shown.
        /// </summary>
        public int ShowMode = (int)SMShowMode.Insert;
        public FrmKHInfo()
        {
            InitializeComponent();
            
            img_mst_info.Source = new BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + "\\Images\\MstInfo.png"));
        }

        void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // The row is assumed to exist: this is index 0 of the default view, with no empty
            // check.
            DataRowView currentRow = StartUpTrans.DsTrans.Tables[(int)Tables.sl80].DefaultView[0];

            // The blank check trims first, so a whitespace-only value is also replaced. The seed
            // is written into the row itself, so it stays there even if the dialog is then
            // cancelled.
            if (currentRow["ten_kh_thue"].ToString().Trim() == "")
                currentRow["ten_kh_thue"] = currentRow["ten_kh_dmkh"].ToString();
            if (currentRow["dia_chi"].ToString().Trim() == "")
                currentRow["dia_chi"] = currentRow["dia_chi_dmkh"].ToString();
            if (currentRow["ma_so_thue"].ToString().Trim() == "")
                currentRow["ma_so_thue"] = currentRow["ma_so_thue_dmkh"].ToString();
            
            txtTen_kh.Text = currentRow["ten_kh_thue"].ToString();
            txtDia_chi.Text = currentRow["dia_chi"].ToString();
            txtMa_so_thue.Text = currentRow["ma_so_thue"].ToString();
            // A non-empty catalog tax code makes all three boxes read-only, while a blank one
            // leaves them editable. View mode forces them editable.
            bool readonly_ht = currentRow["ma_so_thue_dmkh"].ToString().Trim() != "";

            if(ShowMode == (int)SMShowMode.View)
                readonly_ht = false;
            txtTen_kh.IsReadOnly = readonly_ht;
            txtDia_chi.IsReadOnly = readonly_ht;
            txtMa_so_thue.IsReadOnly = readonly_ht;
            if (!readonly_ht)
                txtMa_so_thue.Focus();
            // All three boxes share one flag, so checking one is enough. Their max lengths come
            // from the ph76 column definitions and are applied only when the boxes are editable.
            if (!txtTen_kh.IsReadOnly)
            {
                DataTable dt = ListFunc.GetSqlTableFieldList("ph76");
                txtTen_kh.MaxLength = ListFunc.GetLengthColumn(dt, "ten_kh");
                txtDia_chi.MaxLength = ListFunc.GetLengthColumn(dt, "dia_chi");
                txtMa_so_thue.MaxLength = ListFunc.GetLengthColumn(dt, "ma_so_thue");
            }
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            DataRowView currentRow = StartUpTrans.DsTrans.Tables[(int)Tables.sl80].DefaultView[0];

            if (CheckValid())
            {
                currentRow["ten_kh_thue"] = txtTen_kh.Text;
                currentRow["dia_chi"] = txtDia_chi.Text;
                currentRow["ma_so_thue"] = txtMa_so_thue.Text;
                // Outside Insert mode, or when sua_kh_thue is "1", only the three _thue fields are
                // updated. Otherwise the name, second name, address and tax code of the document
                // are overwritten too.
                if (ShowMode == (int)SMShowMode.Insert && currentRow["sua_kh_thue"].ToString().Trim() != "1")
                {
                    currentRow["ten_kh"] = currentRow["ten_kh_thue"];
                    currentRow["ten_kh2"] = currentRow["ten_kh_thue"];
                    currentRow["dia_chi_ph"] = currentRow["dia_chi"];
                    currentRow["ma_so_thue_ph"] = currentRow["ma_so_thue"];
                }
                // Set to 1 on every save that passes validation.
                currentRow["is_show_vat"] = 1;

                isError = false;
                // Setting DialogResult closes the window, which then runs OnClosing.
                this.DialogResult = true;
            }
        }

        bool CheckValid()
        {
            DataRowView currentRow = StartUpTrans.DsTrans.Tables[(int)Tables.sl80].DefaultView[0];
            bool semits = true;
            // Mode "0" skips the check, "1" only warns and still saves, and any other value blocks
            // the save. An empty tax code is never checked. The value read is the one in the text
            // box, not the row.
            if (!StartUpTrans.M_MST_CHECK.Equals("0"))
            {
                if (!string.IsNullOrEmpty(txtMa_so_thue.Text.Trim()))
                {
                    if (!SysFunc.CheckSumMaSoThue(txtMa_so_thue.Text.Trim()))
                    {
                        if (StartUpTrans.M_MST_CHECK.Equals("1"))
                        {
                            ExMessageBox.Show(1350, "Mã số thuế không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                        else
                        {
                            ExMessageBox.Show(1355, "Mã số thuế không hợp lệ, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            semits = false;
                            txtMa_so_thue.Focus();
                        }
                    }
                }
            }

            return semits;
        }


        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            // Nothing from the boxes is written back, but the seeding done in Form_Loaded stays in
            // the row.
            isError = true;
            this.Close();
        }
        protected override void OnClosing(CancelEventArgs e)
        {
            DataRowView currentRow = StartUpTrans.DsTrans.Tables[(int)Tables.sl80].DefaultView[0];
            // OnClosing runs for OK, Cancel and the close button alike, so a row with no catalog
            // tax code gets is_show_vat = 1 however the dialog ends.
            if (currentRow["ma_so_thue_dmkh"].ToString().Trim() == "")
            {
                currentRow["is_show_vat"] = 1;
            }
            base.OnClosing(e);
        }
        private void btn_mst_update_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            TextBlock text = sender as TextBlock;
            string[] aaa = StartUp.M_TOOLTIP_CHECK_MST2.Split(';');
            // The tooltip is Vietnamese when M_LAN is "V" and English for any other value.
            text.ToolTip = StartupBase.M_LAN.Equals("V") ? "Xem thông tin DN" : "View customer info";
        }
        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            {
                // The mouse position is read before the lookup and passed to FrmMstInfo.
                Point P = SysFunc.GetMousePosition();
                if (string.IsNullOrEmpty(txtMa_so_thue.Text.Trim()))
                    return;
                // A null result means nothing was found and only shows message 1835. An empty tax
                // code returns earlier without any lookup.
                DataTable infoMST = SysFunc.getInfoMST(txtMa_so_thue.Text.Trim());
                if (infoMST != null)
                {
                    FrmMstInfo frmmstinfo = new FrmMstInfo(P, txtMa_so_thue.Text.Trim(), infoMST, IsCancel, true);
                    bool? result = frmmstinfo.ShowDialog();
                    // The boxes are overwritten only when the info dialog returns true. The row
                    // changes later, and only if OK is pressed.
                    if (result == true)
                    {
                        List<DataRow> query;
                        // infoMST is read as key/value rows. The name comes from the first
                        // matching key, is trimmed and uppercased, and the box is cleared when the
                        // key is absent.
                        query = infoMST.Select().Where(x => x["key"].ToString() == "ten_dorsarel_ty").ToList();
                        if (query.Count > 0)
                            txtTen_kh.Text = query.FirstOrDefault()["value"].ToString().Trim().ToUpper();
                        else
                            txtTen_kh.Text = string.Empty;
                        // The address follows the same rule but keeps its case.
                        query = infoMST.Select().Where(x => x["key"].ToString() == "dia_chi").ToList();
                        if (query.Count > 0)
                            txtDia_chi.Text = query.FirstOrDefault()["value"].ToString().Trim();
                        else
                            txtDia_chi.Text = string.Empty;
                    }

                }
                else
                    ExMessageBox.Show(1835, "Không tìm thấy thông tin mã số thuế [" + txtMa_so_thue.Text.Trim() + "]", MessageBoxButton.OK, MessageBoxImage.Asterisk);

            }

        }
    }
}
