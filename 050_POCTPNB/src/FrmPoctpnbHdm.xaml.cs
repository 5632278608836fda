/*
 * Collects a date range, a customer code and a document number for a filter dialog, and accepts it
 * only when the dates pass checks. The constructor first pre-fills the fields from a saved filter
 * row for the current record, then from that record's customer code. The customer name label is
 * refreshed whenever the code field loses focus. Each time the document-number field gets focus,
 * its lookup filter is rebuilt from the current fields. OK checks the dates before setting
 * DialogResult.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics;
using Infragistics.Windows.Editors;
using DalnoLio;
using LorlaNor;
using SmVcLib4;

namespace POCTPNB
{
    /// <summary>
    /// Interaction logic for FrmPoctpnbHdm.xaml
    /// </summary>
    public partial class FrmPoctpnbHdm : DalnoLio.Form
    {
        public FrmPoctpnbHdm()
        {
            InitializeComponent();
            LoadPreviousFilter();
            // Reads ma_kh from the first row of the first table's default view in the shared
            // transaction data set. An empty or blank code leaves txtMa_kh unchanged.
            string xx = SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh"].ToString().Trim();
            if (xx != "")
                txtMa_kh.Text = xx;
        }
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtMa_kh.SearchInit();
            // The lost-focus handler is called directly because it ignores its arguments, so the
            // name label is filled for a code pre-filled in the constructor.
            txtMa_kh_PreviewLostFocus(txtMa_kh, null);
            txtma_hdm.SetFocus();
        }
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {

            // Validity is checked before dValue is compared, so unparsable text stops here.
            if ((!txtNgay_ct1.IsValueValid))
            {
                ExMessageBox.Show(825, "Ngày bắt đầu không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct1.Focus();
                return;
            }
            if ((!txtNgay_ct2.IsValueValid))
            {
                ExMessageBox.Show(830, "Ngày kết thúc không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct2.Focus();
                return;
            }
            // The order and upper-limit checks run only when an end date is set; an empty end date
            // passes.
            if ((txtNgay_ct2.Value != null && txtNgay_ct2.Value != DBNull.Value))
            {

                if (txtNgay_ct1.dValue > txtNgay_ct2.dValue)
                {
                    ExMessageBox.Show(830, "Ngày kết thúc không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNgay_ct2.Focus();
                    return;
                }

                // Assumes the current record's ngay_ct holds a DateTime.
                DateTime _ngay_ct = (DateTime)StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
                if (txtNgay_ct2.dValue > _ngay_ct)
                {
                    // An end date equal to the record's date is allowed.
                    ExMessageBox.Show(831, "Đến ngày phải nhỏ hơn hoặc bằng ngày của phiếu nhập!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNgay_ct2.Focus();
                    return;
                }
            }


            this.DialogResult = true;
        }

        private void txtMa_kh_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The label is cleared first, so a code with no matching row leaves it blank.
            tblTen_kh.Text = "";
            if (txtMa_kh.RowResult != null)
            {
                // M_LAN equal to "V" selects ten_kh; any other value selects ten_kh2.
                if (StartupBase.M_LAN.Equals("V"))
                    tblTen_kh.Text = txtMa_kh.RowResult["ten_kh"].ToString();
                else
                    tblTen_kh.Text = txtMa_kh.RowResult["ten_kh2"].ToString();
            }
        }
        private void LoadPreviousFilter()
        {
            // Only rows whose loc_id is the fixed 'Dhm2' are read; stt_rec is passed as a
            // parameter.
            string sql = "SELECT * FROM ctdklocpx WHERE stt_rec = @Stt_rec AND loc_id = 'Dhm2'";
            System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(sql);
            cmd.Parameters.Add("@Stt_rec", System.Data.SqlDbType.VarChar).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];
            DataSet ds = DalnoLio.Sql.ExcuteReader(cmd);
            // With no saved row, the fields keep their current values.
            if (ds.Tables[0].Rows.Count == 0) return;
            DataRow dr = ds.Tables[0].Rows[0];
            // default(DateTime) is treated as unset, the same as DBNull.
            if (dr["ngay_ct1"] != DBNull.Value && (DateTime)dr["ngay_ct1"] != default(DateTime)) txtNgay_ct1.Value = dr["ngay_ct1"];
            if (dr["ngay_ct2"] != DBNull.Value && (DateTime)dr["ngay_ct2"] != default(DateTime)) txtNgay_ct2.Value = dr["ngay_ct2"];
            txtma_hdm.Text = dr["so_ct"].ToString();
        }

        private void txtma_hdm_GotFocus(object sender, RoutedEventArgs e)
        {
            AutoCompleteTextBox tb = sender as AutoCompleteTextBox;
            string flt = "ma_ct = 'PNK'";
            flt += " AND status2 != '2'";
            // Dates are written in their eight-digit yyyyMMdd form, so the text comparison follows
            // date order.
            if (txtNgay_ct1.IsValueValid && (txtNgay_ct1.Value != null && txtNgay_ct1.Value != DBNull.Value)) flt += string.Format(" AND ngay_ct >= '{0}'", txtNgay_ct1.dValue.ToString("yyyyMMdd"));
            if (txtNgay_ct2.IsValueValid && (txtNgay_ct2.Value != null && txtNgay_ct2.Value != DBNull.Value)) flt += string.Format(" AND ngay_ct <= '{0}'", txtNgay_ct2.dValue.ToString("yyyyMMdd"));
            // Single quotes in the code are doubled, so A'B becomes 'A''B' inside the filter.
            if (txtMa_kh.Text.Trim() != "") flt += string.Format(" AND ma_kh = '{0}'", txtMa_kh.Text.Trim().Replace("'", "''"));
            // The filter is rebuilt on every focus, so it reflects whatever dates and customer are
            // in the fields at that moment.
            tb.FilterAdd = flt;
        }

    }
}
