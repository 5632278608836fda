/*
 * Dialog that collects a book code and a document-number range, proposes numbers from the book's
 * number format, and checks them before accepting. Leaving the book field fills the start number
 * through GetNewSoct. Leaving the number field re-parses it through CheckSoct. Both write the
 * shared So_ct_format and So_ct_num and derive the end number from how many Rows were passed in.
 * OK runs, in order, presence checks, CheckSoct, a database range check and a duplicate lookup,
 * then sets isOk and closes. Cancel clears isOk.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Input;
using JalroTra;
using Sys = JalroTra.Sys.Data;
using Sql = JalroTra.Sql;
using LorlaNor;
namespace FXbtpbcc_Tao
{
    /// <summary>
    /// Interaction logic for frmtaobt.xaml
    /// </summary>
    public partial class FrmTaobt : JalroTra.Form
    {
        /// <summary>
        /// True only after OK passes every check; Cancel sets it false.
        /// </summary>
        public bool isOk;
        public int kind = 1;
        public string Ma_nt_ht = "";
        public string so_hd = "";
        public string ngay_hd = "";
        public string filterma_qs = "";
        /// <summary>
        /// Only the length is read: with N rows, the end number is the start number plus N-1.
        /// </summary>
        public DataRowView[] Rows { get; set; }
        /// <summary>
        /// Composite format string from the book's numbering row; its text before '{' and after '}'
        /// is treated as prefix and postfix.
        /// </summary>
        public string So_ct_format { get; set; }
        public double So_ct_num { get; set; }
        /// <summary>
        /// Database width of so_ct. It is used as the pad width for both numbers and as the size of
        /// the Char parameters.
        /// </summary>
        public int So_ct_length { get; set; }

        public FrmTaobt()
        {
            InitializeComponent();
            // Read once here, so typed numbers can never exceed the column width.
            this.So_ct_length = StartupBase.SysObj.GetDatabaseFieldLength("so_ct");
            this.txtso_ct1.MaxLength = this.So_ct_length;
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            NgayTC.StartOfPeriod((int)StartUp.nam, (int)StartUp.ky);
            // End of the selected period (StartUp.nam, StartUp.ky); the lookup filter below
            // compares book start dates against it.
            DateTime cuoi_ky = NgayTC.EndOfPeriod(((int)StartUp.nam), ((int)StartUp.ky));

            // Lists active books whose ma_cts contains the literal PK6 and whose ngay_qs1 is on or
            // before the period end. A user with dmuserqs rows sees only their assigned books. A
            // user with none sees all books, and a book with no dmuserqs rows is open to everyone.
            txtMa_qs.Filter = "(ma_cts like '%PK6%' and status = 1 " +
                " " + string.Format(@" AND (((EXISTS (SELECT * FROM dmuserqs WHERE [user_id] = {0})" +
                  " AND EXISTS (SELECT * FROM dmuserqs WHERE v_dmqs.ma_qs = dmuserqs.ma_qs" +
                  " AND [user_id] = {1}))" +
                  "OR NOT EXISTS (SELECT * FROM dmuserqs WHERE [user_id] =  {2}) " +
                  "OR NOT EXISTS(SELECT 1 FROM dmuserqs WHERE v_dmqs.ma_qs = ma_qs)) " +
                  " AND  ngay_qs1 <= '{3}'" +
                  ")) ", StartUp.M_User_Id, StartUp.M_User_Id, StartUp.M_User_Id, cuoi_ky.ToString("yyyyMMdd"))
                 ;
            txtMa_qs.IsFocus = true;
             
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            var fmParent = this.Owner;
            // Rejects an empty book code, or one the lookup control does not accept.
            if (string.IsNullOrEmpty(txtMa_qs.Text.Trim()) || txtMa_qs.CheckLostFocus() == false)
            {
                ExMessageBox.Show(697, StartupBase.SysObj, "Chưa vào mã quyển sổ", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMa_qs.IsFocus = true;
                return;
            }
            if (string.IsNullOrEmpty(txtso_ct1.Text.Trim()))
            {
                ExMessageBox.Show(698, StartupBase.SysObj, "Chưa vào số chứng từ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtso_ct1.Focus();
                return;
            }
            // CheckSoct also pads the typed number and recomputes the end number before the
            // database checks use them.
            if (!this.CheckSoct())
            {
                ExMessageBox.Show(6, StartupBase.SysObj, "Số chứng từ không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtso_ct1.Focus();
                return;
            }
            // Codes from both checks: 2 blocks saving outright, 1 only asks for confirmation, 0
            // passes.
            int checklooi = IsExistQs(txtMa_qs.Text.Trim(), txtso_ct1.Text.Trim(), txtso_ct2.Text.Trim());
            if (checklooi == 2 || CheckSoct_Trung(txtso_ct1.Text, txtMa_qs.Text) == 2)
            {
                ExMessageBox.Show(470, "Có chứng từ trùng số. Số cuối cùng là: [" + GetLastSoct(StartupBase.SysObj, txtMa_qs.Text).Trim() + "].", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtso_ct1.Focus();
                txtso_ct1.SelectAll();
                return;
            }
            else if (checklooi == 1 || CheckSoct_Trung(txtso_ct1.Text, txtMa_qs.Text) == 1)
            {
                // The question defaults to No, so pressing Enter keeps the dialog open with the
                // number selected for correction.
                if (ExMessageBox.Show(465, "Có chứng từ trùng số. Số cuối cùng là: [" + GetLastSoct(StartupBase.SysObj, txtMa_qs.Text).Trim() + "]. Có lưu chứng từ này không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                {
                    txtso_ct1.Focus();
                    txtso_ct1.SelectAll();
                    return;
                }
            }
            isOk = true;
            // Clears the base form's cancel flag so closing counts as an accepted result.
            base.IsCancel = false;
            this.Close();
        }
        /// <summary>
        /// Runs GetLastSoct for the book and returns the first column of the first row. Returns ""
        /// on a null value, on no rows (Rows[0] throws) or on any other exception, which only
        /// shortens the warning text.
        /// </summary>
        public string GetLastSoct(SysLib.SysObject SysObj, string ma_qs)
        {
            try
            {

                var sqlstr = "EXEC GetLastSoct @Ma_qs;";
                var cmd = new SqlCommand(sqlstr);
                cmd.Parameters.Add("@Ma_qs", SqlDbType.VarChar, 50).Value = ma_qs.Trim();
                DataRow dr = Sql.ExcuteReader(cmd).Tables[0].Rows[0];
                if (dr[0] != null && dr[0] != DBNull.Value)
                {
                    return dr[0].ToString();
                }
            }
            catch (Exception)
            {
            }
            return "";
        }

        /// <summary>
        /// Asks CheckValidSoctArr about the whole start-to-end range and returns its result column
        /// as an int. Exceptions are not caught here.
        /// </summary>
        private int IsExistQs(string ma_qs, string so_ct_min, string so_ct_max)
        {
            string sqlstr = @"exec [dbo].[CheckValidSoctArr] @Ma_qs, @So_ct1, @So_ct2";

            SqlCommand cmd = new SqlCommand(sqlstr);
            cmd.Parameters.Add("@Ma_qs", SqlDbType.VarChar, 50).Value = ma_qs;
            // Char parameters sized to So_ct_length match the left-padded values kept in the text
            // boxes.
            cmd.Parameters.Add("@So_ct1", SqlDbType.Char, this.So_ct_length).Value = so_ct_min;
            cmd.Parameters.Add("@So_ct2", SqlDbType.Char, this.So_ct_length).Value = so_ct_max;

            DataSet ds = Sql.ExcuteReader(cmd);
            return Sys.ToInt(ds.Tables[0].Rows[0]["result"]);
        }


        private void txtMa_qs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The start number is regenerated whenever focus leaves the book field, except when it
            // goes to OK. Going to any other control overwrites a number already typed.
            if (e.NewFocus != this.GrdOkCancel.pnlButton.btnOk)
            {
                this.txtso_ct1.Text = this.GetNewSoct(this.txtMa_qs.Text);
            }
        }
        /// <summary>
        /// Column 0 of the book's row is the format and column 1 the next number. Example: format
        /// A{0:0000}, number 12, width 8 gives "   A0012"; with 3 Rows the end number becomes "
        /// A0014".
        /// </summary>
        public string GetNewSoct(string ma_qs)
        {
            DataTable dtbl = LorlaNor.SysFunc.GetNewSoct(ma_qs);
            if (dtbl.Rows.Count > 0)
            {
                DataRow dr = dtbl.Rows[0];
                if (dr[1] != null && dr[1] != DBNull.Value)
                {
                    this.So_ct_format = dr[0].ToString();
                    string sode = dr[1].ToString();
                    this.So_ct_num = Convert.ToDouble(sode);
                    var soct = string.Format(this.So_ct_format, this.So_ct_num);
                    // PadLeft right-aligns within the field width; longer text is left as is.
                    soct = soct.Trim().PadLeft(this.So_ct_length);

                    if (this.Rows != null && this.Rows.Length > 0)
                    {
                        var soct2 = string.Format(this.So_ct_format, this.So_ct_num + Rows.Length - 1);
                        soct2 = soct2.Trim().PadLeft(this.So_ct_length);
                        this.txtso_ct2.Text = soct2;
                    }

                    return soct;
                }

            }
            // Returned when the book has no row or no next number, which clears the start field.
            return "";
        }

        private void txtso_ct1_LostFocus(object sender, RoutedEventArgs e)
        {
            // The return value is ignored here; an invalid number is reported only when OK is
            // pressed.
            this.CheckSoct();
        }
        /// <summary>
        /// Strips the format's prefix and postfix from the typed number, parses the rest as
        /// So_ct_num and refreshes the end number. Returns false only when that parsing throws.
        /// Returns true without parsing when the book has no numbering row.
        /// </summary>
        private bool CheckSoct()
        {
            string ma_qs = this.txtMa_qs.Text.Trim();
            string soct = this.txtso_ct1.Text.Trim();
            // The box is padded to field width even if parsing then fails.
            this.txtso_ct1.Text = this.txtso_ct1.Text.Trim().PadLeft(this.So_ct_length);
            DataTable dtbl = LorlaNor.SysFunc.GetNewSoct(ma_qs);
            if (dtbl.Rows.Count > 0)
            {
                DataRow dr = dtbl.Rows[0];
                if (dr[1] != null && dr[1] != DBNull.Value)
                {
                    try
                    {
                        this.So_ct_format = dr[0].ToString().Trim();
                        // Without a '{', IndexOf gives -1, Substring throws, and the catch returns
                        // false.
                        int pos1 = this.So_ct_format.IndexOf('{');
                        string Prefix = this.So_ct_format.Substring(0, pos1);
                        int pos2 = this.So_ct_format.IndexOf('}');
                        string Postfix = "";
                        if (pos2 + 1 < this.So_ct_format.Length)
                        {
                            Postfix = this.So_ct_format.Substring(pos2 + 1, this.So_ct_format.Length - pos2 - 1);
                        }

                        string sode = soct;
                        if (Prefix != "")
                        {
                            // Stripped only when present. Example: format A{0:0000} and typed
                            // A0015 leave "0015", so So_ct_num becomes 15.
                            if (soct.StartsWith(Prefix))
                            {
                                sode = sode.Substring(Prefix.Length);
                            }
                        }
                        if (Postfix != "")
                        {
                            // Stripped only if something remains after removing it, so a number
                            // made only of the postfix still reaches the parse and fails there.
                            if (soct.EndsWith(Postfix) && sode.Length > Postfix.Length)
                            {
                                sode = sode.Substring(0, sode.Length - Postfix.Length);
                            }
                        }

                        // Non-numeric remains throw a FormatException, which the catch turns into
                        // false.
                        this.So_ct_num = Convert.ToDouble(sode);
                        if (this.Rows != null && this.Rows.Length > 0)
                        {
                            var soct2 = string.Format(this.So_ct_format, this.So_ct_num + Rows.Length - 1);
                            soct2 = soct2.Trim().PadLeft(this.So_ct_length);
                            this.txtso_ct2.Text = soct2;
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

        /// <summary>
        /// Reads the book's chkso_ct setting through the lookup row and looks for ctpbcckc rows
        /// with the same number and book. Setting 0 always returns 0. Settings 1 and 2 return
        /// themselves only when a match exists.
        /// </summary>
        private int CheckSoct_Trung(string so_ct, string ma_qs)
        {
            var fmParent = this.Owner;
            txtMa_qs.SearchInit();
            string chkso_ct = txtMa_qs.RowResult["chkso_ct"].ToString();

            string strSQl = "select so_ct from ctpbcckc where so_ct = @So_ct and ma_qs = @Ma_qs";
            SqlCommand cmd = new SqlCommand(strSQl);
            // so_ct is the raw box text, which CheckSoct has already padded to field width by the
            // time OK calls this.
            cmd.Parameters.AddWithValue("@So_ct", so_ct);
            cmd.Parameters.AddWithValue("@Ma_qs", ma_qs);
            DataSet ds = Sql.ExcuteReader(cmd);

            if (chkso_ct.Equals("0"))
            {
                return 0;
            }
            if (chkso_ct.Equals("1"))
            {
                if (ds.Tables[0].Rows.Count >= 1)
                {
                    return 1;
                }
            }
            if (chkso_ct.Equals("2"))
            {
                if (ds.Tables[0].Rows.Count >= 1)
                {
                    return 2;
                }
            }
            return 0;
        }

        private void GrdOkCancel_OnCancel(object sender, RoutedEventArgs e)
        {
            // Marks the dialog as not accepted before closing.
            this.isOk = false;
            this.Close();
        }

    }
}
