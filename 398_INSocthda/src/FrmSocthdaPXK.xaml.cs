/*
 * A filter dialog gathers a start date, an end date, a document number and a customer code. On
 * construction it restores the saved filter row from ctdklocpx for the current stt_rec and the
 * 'PXK' loc_id. If the current transaction row carries a customer code, the dialog locks the
 * customer box to that code. Whenever the document-number box gains focus, it rebuilds that box's
 * lookup filter from the dates and the customer. OK checks the dates and the customer before it
 * sets DialogResult to true.
 */
#region

using System;
using System.Data.SqlClient;
using System.Windows;
using SmVoucherLib;
using JalroTra;

#endregion

namespace INSocthda
{
    /// <summary>
    ///     Interaction logic for FrmSocthdaPXK.xaml
    /// </summary>
    public partial class FrmINSocthdaPXK
    {
        public FrmINSocthdaPXK()
        {
            this.InitializeComponent();

            // The saved filter loads first and fills only the dates and the number, so the
            // customer code below comes from the transaction row, not from the saved filter.
            this.LoadPreviousFilter();
            //if customer, insert Ma_kh to txtMa_kh
            string Ma_kh = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh"].ToString().Trim();
            // A non-empty code locks the box: it becomes read-only, Tab skips it, and its lookup
            // is initialized. Calling the lost-focus handler directly fills the name label at
            // once; that handler never reads its event argument, so passing null works.
            if (Ma_kh != "")
            {
                this.txtMa_kh.Text = Ma_kh;
                this.txtMa_kh.IsReadOnly = true;
                this.txtMa_kh.IsTabStop = false;
                this.txtMa_kh.SearchInit();
                txtMa_kh_PreviewLostFocus(txtMa_kh, null);
            }
        }

        #region Load Previous Customer Filter

        private void LoadPreviousFilter()
        {
            // ISNULL turns a null loc_id into '', which does not equal 'PXK', so rows with a null
            // loc_id are left out.
            const string queryString = "SELECT * FROM ctdklocpx WHERE stt_rec = @Stt_rec AND ISNULL(loc_id, '') = 'PXK'";
            var command = new SqlCommand(queryString);

            command.Parameters.Add("@Stt_rec", System.Data.SqlDbType.VarChar).Value =
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];

            var dataSet = Sql.ExcuteReader(command);
            // When no filter has been saved, every control keeps its default value.
            if (dataSet.Tables[0].Rows.Count == 0) return;

            var temp = dataSet.Tables[0].Rows[0];

            // Both DBNull and default(DateTime) mean "no date", and either one leaves the date
            // control unchanged.
            if (temp["ngay_ct1"] != DBNull.Value && (DateTime)temp["ngay_ct1"] != default(DateTime))
                txtNgay_ct1.Value = temp["ngay_ct1"];
            if (temp["ngay_ct2"] != DBNull.Value && (DateTime)temp["ngay_ct2"] != default(DateTime))
                txtNgay_ct2.Value = temp["ngay_ct2"];
            // The number is copied with no check; a DBNull value becomes an empty string through
            // ToString.
            txtSo_ct.Text = temp["so_ct"].ToString();
        }

        #endregion

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtSo_ct.SetFocus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // A blank start date is allowed, but any text that is entered must parse with
            // Convert.ToDateTime.
            if (!string.IsNullOrEmpty(txtNgay_ct1.Text.Trim()))
            {
                try
                {
                    Convert.ToDateTime(txtNgay_ct1.Text);
                }
                catch
                {
                    ExMessageBox.Show(825, "Ngày bắt đầu không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNgay_ct1.Focus();
                    return;
                }
            }
            if (!string.IsNullOrEmpty(txtNgay_ct2.Text.Trim()))
            {
                try
                {
                    var d2 = Convert.ToDateTime(txtNgay_ct2.Text);
                    // The order of the dates is checked only when both are filled in; a start date
                    // later than the end date is rejected.
                    if (!string.IsNullOrEmpty(txtNgay_ct1.Text.Trim()))
                    {
                        var d1 = Convert.ToDateTime(txtNgay_ct1.Text);
                        if (d1 > d2)
                        {
                            ExMessageBox.Show(830, "Ngày kết thúc không hợp lệ!", MessageBoxButton.OK,
                                              MessageBoxImage.Asterisk);
                            txtNgay_ct2.Focus();
                            return;
                        }
                    }
                }
                catch
                {
                    ExMessageBox.Show(830, "Ngày kết thúc không hợp lệ!", MessageBoxButton.OK,
                                              MessageBoxImage.Asterisk);
                    txtNgay_ct2.Focus();
                    return;
                }
            }
            

            // A customer code is required and must pass the box's own CheckLostFocus. Only then is
            // DialogResult set, which closes the dialog.
            if (txtMa_kh.Text.Trim() == "")
            {
                ExMessageBox.Show(936, "Chưa vào mã khách hàng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMa_kh.IsFocus = true;
            }
            else if (!txtMa_kh.CheckLostFocus())
            {
                ExMessageBox.Show(938, "Chưa vào mã khách hàng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMa_kh.IsFocus = true;
            }
            else DialogResult = true;
        }

       

        private void txtMa_kh_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // The label is cleared first, so an unresolved code leaves it blank. M_LAN "V" picks
            // ten_kh; any other value picks ten_kh2.
            tblTen_kh.Text = "";
            if (txtMa_kh.RowResult != null)
                if (StartUpTrans.M_LAN.Equals("V"))
                    tblTen_kh.Text = txtMa_kh.RowResult["ten_kh"].ToString();
                else
                    tblTen_kh.Text = txtMa_kh.RowResult["ten_kh2"].ToString();
        }

        private void txtSo_ct_GotFocus(object sender, RoutedEventArgs e)
        {
            var obj = sender as AutoCompleteTextBox;

            string where = @"1=1";


            // A date bound is added only when the control is valid, non-null and not default. It
            // is formatted as yyyyMMdd.
            if (txtNgay_ct1.IsValueValid && txtNgay_ct1.Value != null && txtNgay_ct1.Value != DBNull.Value && txtNgay_ct1.dValue != default(DateTime))
            {
                where += string.Format(" AND ngay_ct >= '{0}'", txtNgay_ct1.dValue.ToString("yyyyMMdd"));
            }
            if (txtNgay_ct2.IsValueValid && txtNgay_ct2.Value != null && txtNgay_ct2.Value != DBNull.Value && txtNgay_ct2.dValue != default(DateTime))
            {
                where += string.Format(" AND ngay_ct <= '{0}'", txtNgay_ct2.dValue.ToString("yyyyMMdd"));
            }

            // Quotes are doubled, so a code A'B becomes 'A''B' inside the filter.
            if (txtMa_kh.Text.Trim() != "") where += string.Format(" AND ma_kh = '{0}'", txtMa_kh.Text.Trim().Replace("'", "''"));

            // FilterAdd is replaced on every focus, so the lookup always uses the current field
            // values.
            obj.FilterAdd = where;
        }


    }
}
