/*
 * Dialog for choosing a book code and a starting document number for a batch of Rows, one number
 * per row. Leaving the book code field asks SysFunc.GetNewSoct for the next number and format. It
 * fills the start box and also the end box, which holds the number the last row will get.
 * CheckSoct parses a typed start number back into So_ct_num using the same format. OK validates
 * and sets isOk before closing, and the caller can then read isOk, So_ct_format and So_ct_num.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Data;
using DalnoLio;
using LorlaNor;

namespace COSXLSX.COBTPBCP
{
    public partial class FrmTaobt : DalnoLio.Form
    {
        public DataRowView[] Rows { get; set; }
        public string So_ct_format { get; set; }
        public double So_ct_num { get; set; }
        public int So_ct_length { get; set; }
        public bool isOk = false;
        public int kind = 1;

        public string Ma_nt_ht = "";
        public string so_hd = "";
        public string ngay_hd = "";

        public string filterma_qs = "";

        public FrmTaobt()
        {
            InitializeComponent();

            // The database length of so_ct limits input and is the width all numbers are
            // left-padded to.
            So_ct_length = DalnoLio.StartupBase.SysObj.GetDatabaseFieldLength("so_ct");
            txtso_ct1.MaxLength = So_ct_length;

            txtNgay_ct.Focus();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // The list is limited to codes whose ma_cts contains CO1 and whose status is 1. A code
            // must also either have no rows in dmuserqs or have one for the current user. The user
            // id is concatenated into the filter text.
            txtMa_qs.Filter = @"ma_cts like '%CO1%' and status=1 
                                        AND ((NOT EXISTS(SELECT 1 FROM dmuserqs WHERE v_dmqs.ma_qs = dmuserqs.ma_qs) 
                                        OR EXISTS (SELECT ma_qs FROM dmuserqs WHERE v_dmqs.ma_qs = dmuserqs.ma_qs 
                                        AND [user_id] = " + StartUp.M_User_Id.ToString() + ")))";
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // Validation order is: book code present and valid, then number present, then number
            // parseable by CheckSoct. Only the first failing check shows its message.
            if (string.IsNullOrEmpty(txtMa_qs.Text.Trim()) || !txtMa_qs.CheckLostFocus())
            {
                ExMessageBox.Show(697, "Chưa vào mã quyển sổ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMa_qs.IsFocus = true;
            }
            else if (string.IsNullOrEmpty(txtso_ct1.Text.Trim()))
            {
                ExMessageBox.Show(698, "Chưa vào số chứng từ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtso_ct1.Focus();
            }
            else if (!CheckSoct())
            {
                ExMessageBox.Show(6, "Số chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtso_ct1.Focus();
            }
            else
            {
                // isOk becomes true only on this path, so cancelling or closing the window leaves
                // it false.
                isOk = true;
                Close();
            }
        }

        private void txtMa_qs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // No new number is fetched when focus moves to the OK button, so clicking OK keeps a
            // number the user typed.
            if ((object)e.NewFocus != (object)GrdOkCancel.pnlButton.btnOk)
                txtso_ct1.Text = GetNewSoct(txtMa_qs.Text);
        }

        /// <summary>
        /// Uses the first returned row, with column 0 as the format and column 1 as the next
        /// number. For example, format "{0:0000}" with number 12 gives "0012", left-padded to
        /// So_ct_length. With 3 rows the end box gets "0014". The result is "" when there are no
        /// rows or the number is null, and in that case the end box is left unchanged.
        /// </summary>
        public string GetNewSoct(string ma_qs)
        {
            DataTable date = SysFunc.GetNewSoct(ma_qs);

            if (date.Rows.Count > 0)
            {
                DataRow row = date.Rows[0];

                if (row[1] != null && row[1] != DBNull.Value)
                {
                    So_ct_format = row[0].ToString();
                    var so_ct = row[1].ToString();
                    So_ct_num = Convert.ToDouble(so_ct);

                    var result = string.Format(So_ct_format, So_ct_num);
                    
                    result = result.Trim().PadLeft(So_ct_length);

                    if (Rows != null && Rows.Length > 0)
                    {
                        // The last row's number is the start plus the row count minus one.
                        var result2 = string.Format(So_ct_format, So_ct_num + Rows.Length - 1);
                        result2 = result2.Trim().PadLeft(So_ct_length);
                        txtso_ct2.Text = result2;
                    }

                    return result;
                }
            }

            return "";
        }

        private void txtso_ct1_LostFocus(object sender, RoutedEventArgs e)
        {
            CheckSoct();
        }

        /// <summary>
        /// Returns false only when parsing throws. When no format row or number comes back it
        /// returns true without checking. The typed text is trimmed before use, so prefix and
        /// suffix matching is not affected by the padding applied to the box.
        /// </summary>
        private bool CheckSoct()
        {
            string ma_qs = txtMa_qs.Text.Trim();
            string soct1 = txtso_ct1.Text.Trim();

            txtso_ct1.Text = txtso_ct1.Text.Trim().PadLeft(So_ct_length);

            DataTable date = SysFunc.GetNewSoct(ma_qs);

            if (date.Rows.Count > 0)
            {
                DataRow row = date.Rows[0];

                if (row[1] != null && row[1] != DBNull.Value)
                {
                    try
                    {
                        So_ct_format = row[0].ToString().Trim();
                        string startWith = "";
                        int k = So_ct_format.IndexOf('{');
                        if (k >= 0) startWith = So_ct_format.Substring(0, k);

                        // If there is no '}', IndexOf gives -1, and endWith then becomes the whole
                        // format string.
                        var l = So_ct_format.IndexOf('}');
                        string endWith = "";
                        if (l + 1 < So_ct_format.Length)
                            endWith = So_ct_format.Substring(l + 1, So_ct_format.Length - l - 1);
                        else
                            endWith = "";

                        string vl = soct1;
                        // Example: format "HD{0:000}" with typed "HD045" gives startWith "HD" and
                        // endWith "", so vl is "045" and So_ct_num is 45. With 2 rows the end box
                        // becomes "HD046".
                        if (startWith != "" && soct1.StartsWith(startWith)) vl = vl.Substring(startWith.Length);
                        // The suffix is removed only when vl is longer than it, so a value made of
                        // just the suffix is left whole and then fails to parse.
                        if (endWith != "" && soct1.EndsWith(endWith) && vl.Length > endWith.Length) vl = vl.Substring(0, vl.Length - endWith.Length);

                        So_ct_num = Convert.ToDouble(vl);

                        if (Rows != null && Rows.Length > 0)
                        {
                            var result2 = string.Format(So_ct_format, So_ct_num + Rows.Length - 1);
                            result2 = result2.Trim().PadLeft(So_ct_length);
                            txtso_ct2.Text = result2;
                        }
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
