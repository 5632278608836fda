/*
 * A dialog where the user picks a voucher book and a starting document number for a batch of rows.
 * The book's format string and next number fill in the start number, and the end number is worked
 * out from how many rows are in `Rows`. `GetNewSoct` and `CheckSoct` both write the shared
 * `So_ct_format` and `So_ct_num` values and pad to `So_ct_length`. Confirming checks the book,
 * then the number's format, then duplicates in ctpbtskc for the start and end numbers. It sets
 * `isOk` and closes only when every check passes. `Form_Loaded` has to set the book lookup filter
 * before `Auto_MaQs` runs, because that method queries with the filter.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using JalroTra;
using System.Data.SqlClient;
using LorlaNor;
using SysLib;
using SmVoucherLib;

namespace FAbtpbts_Tao
{
    public partial class FrmTaobt : Form
    {
        /// <summary>
        /// The batch being numbered. Its length sets the end number: end = start + `Rows.Length` -
        /// 1.
        /// </summary>
        public DataRowView[] Rows
        {
            get { return rows; }
            set { rows = value; }
        }
        /// <summary>
        /// The book's transform column, used as a `string.Format` pattern. `CheckSoct` splits it at
        /// the first '{' and the first '}' to get a literal prefix and suffix.
        /// </summary>
        public string So_ct_format
        {
            get { return soCtFormat; }
            set { soCtFormat = value; }
        }
        /// <summary>
        /// The numeric part of the start number, set whenever `GetNewSoct` or `CheckSoct` succeeds.
        /// </summary>
        public double So_ct_num
        {
            get { return soCtNum; }
            set { soCtNum = value; }
        }
        /// <summary>
        /// The width of the database field so_ct. Generated and typed numbers are left-padded with
        /// spaces to this width.
        /// </summary>
        public int So_ct_length
        {
            get { return soCtLength; }
            set { soCtLength = value; }
        }
        #region Bien
        private DataRowView[] rows;
        private string soCtFormat;
        private double soCtNum;
        private int soCtLength;
        
        #endregion
        /// <summary>
        /// Becomes true only after every OK check passes; Cancel sets it false. The caller can read
        /// it once the dialog has closed.
        /// </summary>
        public bool isOk = false;
        public int kind =1;
        public string Ma_nt_ht = "";
        public string so_hd = "";
        public string ngay_hd = "";
        public string filterma_qs = "";
        public FrmTaobt()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
            #region Chung cho cac man hinh
            this.BindingSysObj = StartupBase.SysObj;
            // The text box limit matches the field width, so a typed number cannot be longer than
            // the column.
            So_ct_length = StartupBase.SysObj.GetDatabaseFieldLength("so_ct");
            txtso_ct1.MaxLength = So_ct_length;          
            
            this.txtMa_qs.SelectAllOnFocus = true;
            #endregion
        }

        /// <summary>
        /// Runs the lookup filter as a WHERE clause against v_dmqs. Only when exactly one book
        /// matches is it filled in and a fresh start number generated; with zero or several matches
        /// the field is left for the user. Focus returns to the book field either way.
        /// </summary>
        public void Auto_MaQs()
        {
            string sSql;
            sSql = "select * from v_dmqs where ";
            sSql += txtMa_qs.Filter;
            SqlCommand cmd = new SqlCommand(sSql);
            DataSet ds = StartupBase.SysObj.ExcuteReader(cmd);
            if (ds.Tables[0].Rows.Count == 1)
            {
                txtMa_qs.Text = ds.Tables[0].Rows[0]["ma_qs"].ToString();
                txtso_ct1.Text = GetNewSoct(txtMa_qs.Text);
            }
            txtMa_qs.IsFocus = true;
        }
        #region Code dac biet
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            DateTime dFrom, dTo;
            dFrom = NgayTC.StartOfPeriod((int)StartUp.nam, (int)StartUp.ky);
            dTo = NgayTC.EndOfPeriod((int)StartUp.nam, (int)StartUp.ky);
            // The filter allows only active books (status = 1) whose ma_cts contains PK5 and whose
            // ngay_qs1 is on or before the end of the current period. On access, a book qualifies
            // when the user has dmuserqs entries and this book is among them, when the user has no
            // entries, or when the book itself has none.
            txtMa_qs.Filter = "(ma_cts like '%PK5%' and status = 1 " +
                                "AND (((EXISTS (SELECT * FROM dmuserqs WHERE [user_id] = " + StartUp.M_User_Id + ")" +
                                        "AND EXISTS (SELECT * FROM dmuserqs WHERE v_dmqs.ma_qs = dmuserqs.ma_qs AND [user_id] = " + StartUp.M_User_Id + "))" +
                                    "OR NOT EXISTS (SELECT * FROM dmuserqs WHERE [user_id] =  " + StartUp.M_User_Id + ") OR NOT EXISTS(SELECT 1 FROM dmuserqs WHERE v_dmqs.ma_qs = ma_qs)) AND  " +
                                                "ngay_qs1 <= '" + dTo.ToString("yyyyMMdd") + "'))";
            // Called after the filter is assigned, because `Auto_MaQs` builds its query from it.
            Auto_MaQs();
        }
        #endregion

        #region ConfirmGrid
        /// <summary>
        /// Checks run in order: the book is present and valid, the start number is not empty, the
        /// number fits the book's format, and then duplicates. For duplicates, `CheckSoct_Trung`
        /// returns 1 to warn and ask, or 2 to block. Each failure puts focus back on the offending
        /// field and leaves the dialog open.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            FormTrans fo = this.Owner as FormTrans;
            #region kiem tra so ctu
            if (String.IsNullOrEmpty(txtMa_qs.Text.Trim()) || !txtMa_qs.CheckLostFocus())
            {
                ExMessageBox.Show(697, StartupBase.SysObj, "Chưa vào mã quyển sổ", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMa_qs.IsFocus = true;
                return;
            }

            if (String.IsNullOrEmpty(txtso_ct1.Text.Trim()))
            {
                ExMessageBox.Show(698, StartupBase.SysObj, "Chưa vào số chứng từ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtso_ct1.Focus();
                return;
            }

            if (CheckSoct() == false)
            {
                ExMessageBox.Show(6, StartupBase.SysObj, "Số chứng từ không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtso_ct1.Focus();
                return;
            }
            #endregion
                // `k` becomes 1 when the start number is rejected. The end-number checks in the
                // else branch run only while `k` is still 0.
                int k = 0;
                if (CheckSoct_Trung(txtso_ct1.Text) == 1)
                {
                    if (ExMessageBox.Show(699, StartupBase.SysObj, "Số chứng từ đã tồn tại. Có lưu chứng từ này không?", "Xac nhan nhap lieu", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                    {
                        k = 1; txtso_ct1.Focus(); return;
                    }
                }
                // A level-2 duplicate on the start number shows a message and skips the else
                // branch, so the dialog stays open.
                if (CheckSoct_Trung(txtso_ct1.Text) == 2)
                {
                    ExMessageBox.Show(694, StartupBase.SysObj, "Số chứng từ đã tồn tại.", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    k = 1; txtso_ct1.Focus();
                }
                else
                {
                    // The end number in `txtso_ct2` goes through the same duplicate rules. Only
                    // when it also passes does the dialog close with `isOk` true.
                    if (CheckSoct_Trung(txtso_ct2.Text) == 1 && k == 0)
                    {                        
                        if (ExMessageBox.Show(699, StartupBase.SysObj, "Số chứng từ đã tồn tại. Có lưu chứng từ này không?", "Xac nhan nhap lieu", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                        {
                            txtso_ct2.Focus(); return;
                        }
                    }
                    if (CheckSoct_Trung(txtso_ct2.Text) == 2 && k == 0)
                    {
                        ExMessageBox.Show(694, StartupBase.SysObj, "Số chứng từ đã tồn tại.", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtso_ct2.Focus();
                    }
                    else
                    {
                        isOk = true;
                        this.Close();
                    }
                }                               
        }
        /// <summary>
        /// Leaving the book field for anything except the OK button regenerates the start number,
        /// but only if the book changed or the number is empty. Skipping the OK button stops a
        /// typed number from being overwritten at the moment of confirming.
        /// </summary>
        private void txtMa_qs_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (e.NewFocus != GrdOkCancel.pnlButton.btnOk)
                if (txtMa_qs.IsDataChanged || string.IsNullOrEmpty(txtso_ct1.Text.Trim()))
                    txtso_ct1.Text = GetNewSoct(txtMa_qs.Text);
        }
        // lay so ctu tu quyen so
        public string GetNewSoct(string ma_qs)
        {
            // Option `M_AUTO_SOCT` chooses the source. With 1, transform and so_ct + 1 are read
            // straight from dmqs; any other value calls the stored procedure GetNewSoct. Column 0
            // is the format and column 1 the number. Example: format "PK{0:0000}", number 42,
            // width 12, 3 rows gives a start of "      PK0042" and an end of "      PK0044".
            string sSql;
            // `Convert.ToInt16` throws here if the option is not a whole number.
            switch (Convert.ToInt16(this.BindingSysObj.GetOption("M_AUTO_SOCT").ToString()))
            {
                case 1:
                    sSql = "SELECT transform, so_ct + 1 as so_ct FROM dmqs WHERE ma_qs = @ma_qs";
                    break;
                default:
                    sSql = "EXEC  [GetNewSoct] @ma_qs";
                    break;
            }
            SqlCommand cmd = new SqlCommand(sSql);
            cmd.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = ma_qs.Trim();
            DataTable dt = this.BindingSysObj.ExcuteReader(cmd).Tables[0];
            if (dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];
                // With no row or a null number the method falls through and returns an empty
                // string.
                if ((dr[1] != null) && (dr[1] != DBNull.Value))
                {
                    So_ct_format = dr[0].ToString();
                    string s = dr[1].ToString();
                    So_ct_num = Convert.ToDouble(s);
                    string So_ct = string.Format(So_ct_format, So_ct_num);
                    So_ct = So_ct.Trim().PadLeft(So_ct_length);
                    // thay doi so ctu cuoi
                    if (Rows != null && Rows.Length > 0)
                    {
                        // The end number is only refreshed when rows are present; otherwise
                        // `txtso_ct2` keeps its previous text.
                        string str2 =
                             string.Format(
                                 So_ct_format,
                                 So_ct_num + Rows.Length - 1d);
                        str2 = str2.Trim().PadLeft(So_ct_length);
                        txtso_ct2.Text = str2;
                    }
                    return So_ct;
                }
            }
            return "";
        }
        #endregion

        /// <summary>
        /// Re-checks on leaving the field so the padding and end number are refreshed; the result
        /// is ignored here.
        /// </summary>
        private void txtso_ct1_LostFocus(object sender, RoutedEventArgs e)
        {
            CheckSoct();
        }
        /// <summary>
        /// Strips the prefix (text before the first '{') and the suffix (text after the first '}')
        /// from the typed number; what remains must parse as a number. Example: format
        /// "PK{0:0000}/A" with input "PK0042/A" gives "0042", which is 42. It returns true when the
        /// book query yields no row or a null number. Any exception, such as a format with no '{',
        /// gives false.
        /// </summary>
        bool CheckSoct()
        {
            string sMa_qs = txtMa_qs.Text.Trim();
            string sSo_ct = txtso_ct1.Text.Trim();
            // The text box is padded right away as a side effect, but the check itself works on
            // the trimmed value captured above.
            txtso_ct1.Text = txtso_ct1.Text.Trim().PadLeft(So_ct_length);
            string sSql;
            switch (Convert.ToInt16(this.BindingSysObj.GetOption("M_AUTO_SOCT").ToString()))
            {
                case 1:
                    sSql = "SELECT transform, so_ct + 1 as so_ct FROM dmqs WHERE ma_qs = @ma_qs";
                    break;
                default:
                    sSql = "EXEC  [GetNewSoct] @ma_qs";
                    break;
            }
            SqlCommand cmd = new SqlCommand(sSql);
            cmd.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = sMa_qs.Trim();
            DataTable dt = this.BindingSysObj.ExcuteReader(cmd).Tables[0];
            if (dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];
                if ((dr[1] != null) && (dr[1] != DBNull.Value))
                {
                    try
                    {
                        So_ct_format = dr[0].ToString().Trim();
                        int k1 = So_ct_format.IndexOf('{');
                        string prefix = So_ct_format.Substring(0, k1);                        
                        int k2 = So_ct_format.IndexOf('}');
                        string posfix  = "";
                        if (k2 + 1 <= So_ct_format.Length) posfix = So_ct_format.Substring(k2 + 1, So_ct_format.Length - k2 - 1); else return false;
                        string s = sSo_ct;
                        if (prefix != "")
                        {
                            if (sSo_ct.StartsWith(prefix)) s = s.Substring(prefix.Length); else return false;
                        }
                        if (posfix != "")
                        {
                            // The remainder after removing the prefix must be longer than the
                            // suffix, so something is left to parse as the number.
                            if (sSo_ct.EndsWith(posfix) && s.Length>posfix.Length) s = s.Substring(0, s.Length - posfix.Length); else return false;
                        }

                        // A non-numeric remainder throws and is caught as false. On success this
                        // also updates the shared `So_ct_num` used for the end number.
                        So_ct_num = Convert.ToDouble(s);
                        // thay doi so ctu cuoi
                        if (Rows != null && Rows.Length > 0)
                        {
                            string str2 =string.Format(So_ct_format, So_ct_num + Rows.Length - 1d);
                            str2 = str2.Trim().PadLeft(So_ct_length);
                            txtso_ct2.Text = str2;
                        }
                    }
                    catch (Exception) { return false; }
                }
            }
            return true;
        }
        /// <summary>
        /// Reads the selected book's chkso_ct flag from the lookup result, then checks whether
        /// ctpbtskc already has this exact so_ct, padding included. It returns 1 or 2 only when the
        /// flag is "1" or "2" and a row exists; every other case returns 0, so "0" means no
        /// duplicate check.
        /// </summary>
        int CheckSoct_Trung(string so_ct)
        {
            FormTrans fo = this.Owner as FormTrans;
            txtMa_qs.SearchInit();
            string kind1 = txtMa_qs.RowResult["chkso_ct"].ToString();
            string sSql1 = "select so_ct from ctpbtskc where so_ct=@so_ct";
            SqlCommand sql1 = new SqlCommand(sSql1);
            sql1.Parameters.Add("@so_ct", SqlDbType.VarChar).Value = so_ct;
            DataSet ds1 = StartupBase.SysObj.ExcuteReader(sql1);
                if (kind1.Equals("0")) return 0;
                else if (kind1.Equals("1") && ds1.Tables[0].Rows.Count >= 1)
                {
                    return 1;
                }
                else if (kind1.Equals("2") && ds1.Tables[0].Rows.Count >= 1)
                {
                    return 2;
                }
            
            return 0;
        }
        /// <summary>
        /// Closes without confirming; the caller sees `isOk` as false.
        /// </summary>
        private void GrdOkCancel_OnCancel(object sender, RoutedEventArgs e)
        {
            this.isOk = false;
            this.Close();
        }
     }

}
