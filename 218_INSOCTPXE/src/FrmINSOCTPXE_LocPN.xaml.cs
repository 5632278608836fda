/*
 * A filter dialog for picking one receipt document. It builds a SQL WHERE clause from a date
 * range, a document-number range and a customer code, and passes it to StartUp.LoadPN, which
 * returns a header table and a detail table. The results are shown in a FrmView browse window. The
 * header row chosen there, and every detail row sharing its stt_rec, are copied into tbPH and
 * tbCT, and its number into so_ct. After the dialog closes, callers read isOk together with these
 * fields; tbPH and tbCT stay null when nothing was picked.
 */
using System;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LorlaNor;
using SmVoucherLib;
using JalroTra;
using SmErrorLib;


namespace INSOCTPXE
{
    /// <summary>
    /// Interaction logic for FrmINSOCTPXE_LocPN.xaml
    /// </summary>
    public partial class FrmINSOCTPXE_LocPN : Form
    {
        /// <summary>
        /// Detail rows of the chosen document; null unless a record was confirmed in the browse
        /// window.
        /// </summary>
        public DataTable tbCT;
        /// <summary>
        /// Holds exactly one header row once a record is chosen, otherwise null.
        /// </summary>
        public DataTable tbPH;
        public string ngay_ct = string.Empty;
        /// <summary>
        /// Becomes true whenever the confirm handler finishes without an exception, even if nothing
        /// was found or chosen, so callers must also check tbPH.
        /// </summary>
        public bool isOk = false;
        public string so_ct = string.Empty;

        public FrmINSOCTPXE_LocPN()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(FrmCopy_Loaded);
        }
        void FrmCopy_Loaded(object sender, RoutedEventArgs e)
        {
            this.Title = LorlaNor.SysFunc.Cat_Dau(this.Title);
            // The end date defaults to ngay_ct from the first row of the transaction dataset's
            // first table.
            txtNgay_ct2.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
            txtNgay_ct1.Focus();
        }

        private string GenKey()
        {
            // Document numbers are left-padded with spaces to this field length so they compare
            // against stored values; with a length of 8, "123" becomes five spaces followed by
            // "123".
            int so_ct_length = StartupBase.SysObj.GetDatabaseFieldLength("so_ct");
            // Starting with "1=1" lets every filter below be appended uniformly with " and".
            string where = " 1=1 ";
            where += " and ma_dvcs like '" + StartupBase.SysObj.DmdvcsInfo.Rows[0][0].ToString() + "%'";
            // An empty field leaves that bound open.
            if (!string.IsNullOrEmpty(txtNgay_ct1.Text))
            {
                where += " and ngay_ct >= " + ConvertDataToSql(txtNgay_ct1.Value, typeof(DateTime));
            }
            if (!string.IsNullOrEmpty(txtNgay_ct2.Text))
            {
                where += " and ngay_ct <= " + ConvertDataToSql(txtNgay_ct2.Value, typeof(DateTime)); ;
            }
            if (!string.IsNullOrEmpty(txtSo_ct1.Text))
            {
                where += " and so_ct >= " + ConvertDataToSql(txtSo_ct1.Text.Trim().PadLeft(so_ct_length, ' '), typeof(string));
            }
            if (!string.IsNullOrEmpty(txtSo_ct2.Text))
            {
                where += " and so_ct <= " + ConvertDataToSql(txtSo_ct2.Text.Trim().PadLeft(so_ct_length, ' '), typeof(string));
            }
            if (!string.IsNullOrEmpty(txtMa_kh.Text))
            {
                where += " and ma_kh = " + ConvertDataToSql(txtMa_kh.Text.Trim(), typeof(string));
            }
            return where;
        }

        /// <summary>
        /// Wraps a value as a quoted SQL literal. Strings have single quotes doubled, so O'Neil
        /// becomes 'O''Neil'. DateTime values become 'yyyyMMdd'. Any other type is quoted using its
        /// ToString text.
        /// </summary>
        public string ConvertDataToSql(object value, Type ValueType)
        {
            string result = "";
            // The switch compares the type's full name as a string.
            switch (ValueType.ToString())
            {
                case "System.String":
                    result = string.Format("'{0}'", (value as string).Replace("'", "''"));
                    break;
                case "System.DateTime":
                    result = string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                    break;
                default:
                    result = string.Format("'{0}'", value);
                    break;
            }
            return result;
        }

        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Each entered date must parse before the range check below can cast the values
                // safely.
                if (!string.IsNullOrEmpty(txtNgay_ct1.Text) && !txtNgay_ct1.IsValueValid)
                {
                    ExMessageBox.Show(105, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNgay_ct1.Focus();
                    txtNgay_ct1.SelectAll();
                    return;
                }
                if (!string.IsNullOrEmpty(txtNgay_ct2.Text) && !txtNgay_ct2.IsValueValid)
                {
                    ExMessageBox.Show(110, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNgay_ct2.Focus();
                    txtNgay_ct2.SelectAll();
                    return;
                }
                // The range is compared only when both dates are present; a start date later than
                // the end date is rejected.
                if (!string.IsNullOrEmpty(txtNgay_ct1.Text) && !string.IsNullOrEmpty(txtNgay_ct2.Text))
                {
                    if ((DateTime)txtNgay_ct1.Value > (DateTime)txtNgay_ct2.Value)
                    {
                        ExMessageBox.Show(980, "Ngày lọc chứng từ chưa hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtNgay_ct1.Focus();
                        txtNgay_ct1.SelectAll();
                        return;
                    }
                }
                // Clears any earlier selection so a cancelled or empty browse returns nulls.
                tbCT = null;
                tbPH = null;
                // Table 0 holds document headers and table 1 their detail lines; the code links
                // them by stt_rec.
                DataSet tds = StartUp.LoadPN(GenKey());
                if (tds.Tables[0].Rows.Count > 0)
                {
                    FrmView frmView = new FrmView(tds);
                    // Sets up the detail grid's extra code fields before the window is shown.
                    FreeCodeFieldLib.InitFreeCodeField(StartupBase.SysObj, frmView.GrdBrowseCt, "PNA", 1);
                    frmView.LanguageID = "INSOCTPXE_7";
                    frmView.ShowDialog();
                    if (frmView.isOk)
                    {
                        // The record's DataItemIndex is used as the position in table 0's
                        // DefaultView when reading stt_rec and so_ct.
                        int index = (frmView.GrdBrowse.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).DataItemIndex;
                        if (index >= 0)
                        {
                            // Clone copies only the schema; the row values are added through
                            // ItemArray, so tbPH does not share rows with tds.
                            tbPH = tds.Tables[0].Clone();
                            DataRow[] foundRows;
                            // stt_rec comes from this same table, so at least one row matches.
                            foundRows = tds.Tables[0].Select(" stt_rec ='" + tds.Tables[0].DefaultView[index]["stt_rec"].ToString() + "'");
                            tbPH.Rows.Add(foundRows[0].ItemArray);

                            tbCT = tds.Tables[1].Clone();
                            // Collects every detail line with the same stt_rec; there may be none.
                            foundRows = tds.Tables[1].Select(" stt_rec ='" + tds.Tables[0].DefaultView[index]["stt_rec"].ToString() + "'");
                            for (int i = 0; i < foundRows.Length; i++)
                                tbCT.Rows.Add(foundRows[i].ItemArray);
                            so_ct = tds.Tables[0].DefaultView[index]["so_ct"].ToString();
                        }
                    }
                }
                else
                    ExMessageBox.Show(1365, "Không có chứng từ nào như vậy!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                // Also reached after the "no documents" message, so the caller still receives isOk
                // true.
                isOk = true;
                Close();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void Form_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Escape cancels the dialog and reports isOk false.
                case Key.Escape:
                    {
                        isOk = false;
                        Close();
                        break;
                    }
                default:
                    break;
            }
        }

        private void txtMa_kh_LostFocus(object sender, RoutedEventArgs e)
        {
            // With no lookup result the name is cleared; otherwise ten_kh is shown when M_LAN is
            // "V", and ten_kh2 for any other language.
            if (txtMa_kh.RowResult == null)
            {
                tblten_kh.Text = "";
            }
            else
            {
                if (StartUpTrans.M_LAN == "V")
                    tblten_kh.Text = txtMa_kh.RowResult["ten_kh"].ToString();
                else
                    tblten_kh.Text = txtMa_kh.RowResult["ten_kh2"].ToString();
            }
        }

    }
}
