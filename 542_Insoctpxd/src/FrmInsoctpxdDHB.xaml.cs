/*
 * Filter dialog that collects a date range, a document number and a customer code before the
 * caller goes on. On construction it restores the filter saved earlier for the current transaction
 * record. When the transaction already names a customer, it locks the customer box to that code
 * and shows the customer's name. OK validates the dates and the customer and sets DialogResult to
 * true only when every check passes.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using JalroTra;
using SmVoucherLib;

namespace Insoctpxd
{
    public partial class FrmInsoctpxdDHB
    {
        public FrmInsoctpxdDHB()
        {
            InitializeComponent();
            // Called after InitializeComponent because it writes into the date and document number
            // controls.
            LoadPreviousFilter();
            // The first row of the shared transaction data set's default view supplies the
            // customer code. An empty code leaves the customer box editable.
            string strMakh=StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh"].ToString().Trim();
            if (strMakh!="")
            {
                txtMa_kh.Text=strMakh;
                txtMa_kh.IsReadOnly=true;
                txtMa_kh.IsTabStop=false;
                txtMa_kh.SearchInit();
                // Called directly with null event args, which the handler never reads, so the
                // customer name appears without waiting for a focus change.
                txtMa_kh_PreviewLostFocus(txtMa_kh,null);
            }
        }
        private void LoadPreviousFilter()
        {
            // Finds the saved filter row for the current transaction's stt_rec. If no row exists,
            // the controls keep their defaults.
            const string sqlCmdText = "SELECT * FROM ctdklocpx WHERE stt_rec = @Stt_rec";
            var sqlCommand = new System.Data.SqlClient.SqlCommand(sqlCmdText);
            sqlCommand.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"]; 
            var ds = Sql.ExcuteReader(sqlCommand);
            if (ds.Tables[0].Rows.Count == 0) return;
            var dr = ds.Tables[0].Rows[0];
            // Null or default DateTime values are skipped so the date box is not filled with
            // DateTime.MinValue.
            if (dr["ngay_ct1"] != DBNull.Value && (DateTime)dr["ngay_ct1"] != new DateTime()) txtNgay_ct1.Value = dr["ngay_ct1"];
            if (dr["ngay_ct2"] != DBNull.Value && (DateTime)dr["ngay_ct2"] != new DateTime()) txtNgay_ct2.Value = dr["ngay_ct2"];
            // A DBNull document number becomes an empty string through ToString.
            txtSo_ct.Text = dr["so_ct"].ToString();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtSo_ct.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            #region Kiểm tra dữ liệu đầu vào
            // The start date is optional. When present it must parse with Convert.ToDateTime under
            // the current culture, otherwise a message is shown and focus returns to the box.
            if (!string.IsNullOrEmpty(txtNgay_ct1.Text.Trim()))
            {
                try
                {
                    Convert.ToDateTime(txtNgay_ct1.Text);
                }
                catch
                {
                    ExMessageBox.Show( 825,"Ngày bắt đầu không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNgay_ct1.Focus();
                    return;
                }
            }
            if (!string.IsNullOrEmpty(txtNgay_ct2.Text.Trim()))
            {
                try
                {
                    DateTime ngay_dt = Convert.ToDateTime(txtNgay_ct2.Text);
                    // With both dates present, the start must not be later than the end. Equal
                    // dates pass.
                    if (!string.IsNullOrEmpty(txtNgay_ct1.Text.Trim()))
                    {
                        DateTime ngay_tn = Convert.ToDateTime(txtNgay_ct1.Text);
                        if (ngay_tn > ngay_dt)
                        {
                            ExMessageBox.Show( 830,"Ngày kết thúc không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            txtNgay_ct2.Focus();
                            return;
                        }
                    }
                }
                catch
                {
                    ExMessageBox.Show( 830,"Ngày kết thúc không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNgay_ct2.Focus();
                    return;
                }
            }
            if (txtMa_kh.Text.Trim()=="")
            {
                ExMessageBox.Show(936, "Chưa vào mã khách hàng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMa_kh.IsFocus = true;
                return;
            }
            // Besides being non-empty, the code must pass the customer box's own CheckLostFocus
            // check.
            if (!txtMa_kh.CheckLostFocus())
            {
                ExMessageBox.Show(938, "Chưa vào mã khách hàng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMa_kh.IsFocus = true;
                return;
            }
            #endregion
            // Reached only after every check above succeeded. Setting DialogResult closes the
            // dialog with true.
            DialogResult = true;
        }

        private void txtMa_kh_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Cleared first so that a code with no result row leaves the label empty.
            tblTen_kh.Text = "";
            if (txtMa_kh.RowResult!=null)
            {
                // M_LAN equal to "V" selects ten_kh, and any other value selects ten_kh2.
                if (StartUpTrans.M_LAN.Equals("V")) tblTen_kh.Text = txtMa_kh.RowResult["ten_kh"].ToString();
                else tblTen_kh.Text = txtMa_kh.RowResult["ten_kh2"].ToString();
            }
        }
    }
}
