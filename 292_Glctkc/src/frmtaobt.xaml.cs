/*
 * Runs a dialog that picks a voucher book (ma_qs) and a starting voucher number, then stamps
 * consecutive numbers onto the caller's Rows in the month-suffixed columns ma_qsMM and so_ctMM.
 * Form_Loaded filters the book lookup and proposes the next number through GetNewSoct. It also
 * records in hashSoct_old the tagged rows whose stt_rec already exists in ct00. CheckSoct runs
 * when the number box loses focus and when the checkbox is clicked; it parses the book's transform
 * format and renumbers the rows, optionally keeping old numbers. ConfirmGridView_OnOk checks the
 * range with CheckSoctValid and duplicates with CheckSoct_Trung, then publishes the book code and
 * closes with DialogResult true.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LorlaNor;
using JalroTra;
using SmVoucherLib;

namespace Glctkc
{
    /// <summary>
    /// Interaction logic for frmtaobt.xaml
    /// </summary>
    public partial class FrmTaobt : Form
    {
        /// <summary>
        /// Rows to number, supplied by the caller; Form_Loaded reads Rows[0].DataView, so at least
        /// one row is needed, and CheckSoct writes into each row's month columns.
        /// </summary>
        public DataRowView[] Rows { get; set; }
        /// <summary>
        /// Composite format string from dmqs.transform, rewritten by CheckSoct and CheckSoctValid;
        /// text before '{' is treated as the prefix and text after '}' as the suffix.
        /// </summary>
        public String So_ct_format { get; set; }  // format so chung tu
        public double So_ct_num { get; set; }  // phan so cua so chung tu
        /// <summary>
        /// Width to which each generated number is left-padded with spaces.
        /// </summary>
        public int So_ct_length { get; set; }  // chieu dai so chung tu

        /// <summary>
        /// Set by the caller to allow the keep-old-numbers checkbox, which shows only when this is
        /// true and the book's chkso_ct is 2.
        /// </summary>
        public bool _visibleChk_sdsoct_old = false;

        /// <summary>
        /// Maps trimmed stt_rec to a load-time row for tagged rows already present in ct00; ToTable
        /// copies the data, so these rows keep the numbers the form opened with even after
        /// CheckSoct overwrites Rows.
        /// </summary>
        Hashtable hashSoct_old;
        /// <summary>
        /// Set once any row keeps its old number; OK then hands hashSoct_old to
        /// StartUp.hashTbSoct_old.
        /// </summary>
        bool isSoctOld = false;

        public FrmTaobt()
        {
            InitializeComponent();
            // Limits typing to the width of the so_ct column in the database.
            txtso_ct1.MaxLength = StartupBase.SysObj.GetDatabaseFieldLength("so_ct");
        }

        //------------------------------------------------------------------------------------------------------
        void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            var owner = Owner as FormTrans;

            // CheckLostFocus must also accept the code, so a typed but unknown book is refused.
            if (string.IsNullOrEmpty(txtMa_qs.Text.Trim()) || (!txtMa_qs.CheckLostFocus()))
            {
                ExMessageBox.Show(697, StartupBase.SysObj, "Chưa vào mã quyển sổ", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMa_qs.IsFocus = true;
                return;
            }

            // With old numbers in use the start box is read-only and filled by code, so an empty
            // value is allowed there.
            if (string.IsNullOrEmpty(txtso_ct1.Text.Trim()) && chk_sdsoct_old.IsChecked == false)
            {
                ExMessageBox.Show(698, StartupBase.SysObj, "Chưa vào số chứng từ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtso_ct1.Focus();
                return;
            }

            if (CheckSoctValid() == false && chk_sdsoct_old.IsChecked == false)
            {
                ExMessageBox.Show(898, StartupBase.SysObj, "Số chứng từ không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtso_ct1.Focus();
                return;
            }

            int isExistSoct = 0;

            // check 1
            int flagExistSoct = CheckSoct_Trung(txtso_ct1.Text);
            // Result 1 means the book only warns on duplicates and the user may go on; 2 means
            // duplicates are refused unless old numbers are kept.
            if (flagExistSoct == 1)
            {
                if (ExMessageBox.Show(699, StartupBase.SysObj, "Số chứng từ đã tồn tại. Có lưu chứng từ này không?", "Xac nhan nhap lieu", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                {
                    isExistSoct = 1; txtso_ct1.Focus(); return;
                }
            }
            if (flagExistSoct == 2 && chk_sdsoct_old.IsChecked == false)
            {
                ExMessageBox.Show(694, StartupBase.SysObj, "Số chứng từ đã tồn tại.", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                isExistSoct = 1; txtso_ct1.Focus(); return;                
               
            }
            //check 2
            flagExistSoct = CheckSoct_Trung(txtso_ct2.Text);
            // When old numbers are kept, rows already saved in ct00 can match, so a refusal is
            // downgraded to the yes/no question.
            if (chk_sdsoct_old.IsChecked == true && flagExistSoct == 2) flagExistSoct = 1;
            if (flagExistSoct == 1)
            {
                if (ExMessageBox.Show(699, StartupBase.SysObj, "Số chứng từ đã tồn tại. Có lưu chứng từ này không?", "Xac nhan nhap lieu", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                {
                    txtso_ct2.Focus(); return;
                }
            }
            if (flagExistSoct == 2)
            {
                ExMessageBox.Show(695, StartupBase.SysObj, "Số chứng từ đã tồn tại.", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtso_ct2.Focus(); return;
            }

            
            // Hands the chosen book to the caller through shared StartUp state before closing.
            StartUp.ma_qs_f4 = txtMa_qs.Text.Trim();
            if(isSoctOld) StartUp.hashTbSoct_old = hashSoct_old;
            
            IsCancel = false;
            DialogResult = true;
            return;
        }
       
        private void txtMa_qs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtMa_qs.RowResult != null)
            {
                int chkso_ct = 0;
                int.TryParse(txtMa_qs.RowResult["chkso_ct"].ToString().Trim(), out chkso_ct);
                // chkso_ct 2 is the only book setting under which keeping old numbers is offered.
                if (chkso_ct == 2 && _visibleChk_sdsoct_old)
                    chk_sdsoct_old.Visibility = System.Windows.Visibility.Visible;
                else
                    chk_sdsoct_old.Visibility = System.Windows.Visibility.Collapsed;

                // Skipped when focus moves to OK, so OK validates the number as shown instead of a
                // freshly generated one.
                if (e.NewFocus != GrdOkCancel.pnlButton.btnOk)
                {
                    if (chk_sdsoct_old.IsChecked == false)
                        txtso_ct1.Text = GetNewSoct(txtMa_qs.Text);
                }
            }
        }

        // lay so chung tu moi dua vao khung nhap
        public String GetNewSoct(string ma_qs)
        {
            String sql;
            // M_AUTO_SOCT = 1 reads the stored counter plus one from dmqs; any other value calls
            // the GetNewSoct procedure; either must return the format in column 0 and the number
            // in column 1.
            int tt_transform = Convert.ToInt16(StartupBase.SysObj.GetOption("M_AUTO_SOCT").ToString());
            switch (tt_transform)
            {
                case 1: sql = "SELECT transform, so_ct + 1 as so_ct FROM dmqs WHERE ma_qs = @ma_qs"; break;
                default: sql = @"EXEC  [GetNewSoct] @ma_qs"; break;
            }
            SqlCommand cmd = new SqlCommand(sql);
            cmd.Parameters.AddWithValue("@ma_qs", ma_qs.Trim());
            DataTable dt1 = StartupBase.SysObj.ExcuteReader(cmd).Tables[0];
            if (dt1.Rows.Count > 0)
            {
                DataRow r1 = dt1.Rows[0];
                if ((r1[1] != null) && (r1[1] != DBNull.Value))
                {
                    String a = r1[1].ToString();
                    // For example a transform 'PK{0:00000}' with a stored counter of 41 yields 42
                    // and returns 'PK00042'.
                    return String.Format(r1[0].ToString(), Convert.ToDouble(a));
                }
            }
            // Empty when the book has no row or no number.
            return "";
        }

        // kiem tra khi so chung tu bi mat focus
        private void txtso_ct1_LostFocus(object sender, RoutedEventArgs e)
        {
            CheckSoct();
        }

        // kiem tra so chung tu dua tren options
        private bool CheckSoct()
        {
            // With old numbers chosen the start box is read-only, so its value is always
            // regenerated from the book here.
            if (chk_sdsoct_old.IsChecked == true)
                txtso_ct1.Text = GetNewSoct(txtMa_qs.Text);
            // lay du lieu tren option
            string ma_qs = txtMa_qs.Text.Trim();
            // The trimmed value is kept for parsing, while the box itself is padded to
            // So_ct_length.
            string so_ct = txtso_ct1.Text.Trim();
            txtso_ct1.Text = txtso_ct1.Text.Trim().PadLeft(So_ct_length);
            // Neu quyen so do cho sua so ctu cu->ko phai tinh tiep theo
            int flag = 0;
            // flag holds the book's chkso_ct; only 2 lets rows keep their old numbers below.
            if (txtMa_qs.RowResult != null)
                int.TryParse(txtMa_qs.RowResult["chkso_ct"].ToString().Trim(), out flag);

            int tt_transform = Convert.ToInt16(BindingSysObj.GetOption("M_AUTO_SOCT").ToString());
            String sql;
            switch (tt_transform)
            {
                case 1: sql = "SELECT transform, so_ct + 1 as so_ct FROM dmqs WHERE ma_qs = @ma_qs"; break;
                default: sql = @"EXEC  [GetNewSoct] @ma_qs"; break;
            }
            SqlCommand cmd = new SqlCommand(sql);
            cmd.Parameters.AddWithValue("@ma_qs", ma_qs.Trim());
            DataTable dt1 = BindingSysObj.ExcuteReader(cmd).Tables[0];
            if (dt1.Rows.Count > 0)
            {
                DataRow r1 = dt1.Rows[0];
                if ((r1[1] != null) && (r1[1] != DBNull.Value))
                {
                    try
                    {
                        So_ct_format = r1[0].ToString().Trim();
                        int idx = So_ct_format.IndexOf('{');
                        string prefix = So_ct_format.Substring(0, idx);
                        int idx1 = So_ct_format.IndexOf('}');
                        string suffix = "";
                        // Format 'PK{0:00000}/24' gives prefix 'PK' and suffix '/24'; a format
                        // without '{' makes Substring throw, and the catch returns false.
                        if (idx1 + 1 <= So_ct_format.Length) suffix = So_ct_format.Substring(idx1 + 1, So_ct_format.Length - idx1 - 1);
                        else return false;
                        string new_so_ct = so_ct;
                        // The typed number must carry both: 'PK00042/24' is stripped to '00042',
                        // so So_ct_num is 42; a mismatch returns false without renumbering.
                        if (prefix != "") if (so_ct.StartsWith(prefix)) new_so_ct = new_so_ct.Substring(prefix.Length); else return false;
                        if (suffix != "") if (so_ct.EndsWith(suffix) && new_so_ct.Length > suffix.Length) new_so_ct = new_so_ct.Substring(0, new_so_ct.Length - suffix.Length); else return false;
                        So_ct_num = Convert.ToDouble(new_so_ct);

                        // Columns carry the working month as two digits, e.g. nMonth2 = 3 gives
                        // so_ct03, ma_qs03 and stt_rec03.
                        string field_so_ct = "so_ct" + StartUp.nMonth2.ToString().Trim().PadLeft(2, '0');
                        string field_ma_qs = "ma_qs" + StartUp.nMonth2.ToString().Trim().PadLeft(2, '0');
                        string field_stt_rec = "stt_rec" + StartUp.nMonth2.ToString().Trim().PadLeft(2, '0');

                        if (Rows != null && Rows.Length > 0)
                        {
                            string so_ct_new = new_so_ct;
                            int n = 0;
                            for (int j = 0; j < Rows.Length; j++)
                            {
                                var r2 = hashSoct_old[Rows[j][field_stt_rec].ToString().Trim()] as DataRow;
                                // A row keeps its old book and number only when the checkbox is
                                // on, the book allows it (flag 2), the row is in hashSoct_old and
                                // its old book equals the chosen one.
                                if (chk_sdsoct_old.IsChecked == true && flag == 2  && r2 != null)                               
                                {
                                    if (r2[field_ma_qs].ToString().Trim() ==  txtMa_qs.Text.Trim())
                                    {
                                        Rows[j][field_ma_qs] = r2[field_ma_qs];
                                        Rows[j][field_so_ct] = r2[field_so_ct];
                                        isSoctOld = true;
                                        continue;
                                    }                                  
                                }
                                // n counts only renumbered rows, so kept rows leave no gaps:
                                // starting at 42 with the second of three rows kept, the other two
                                // get 42 and 43.
                                so_ct_new = String.Format(So_ct_format, So_ct_num + n);
                                so_ct_new = so_ct_new.Trim().PadLeft(So_ct_length);
                                Rows[j][field_ma_qs] = txtMa_qs.Text.Trim();
                                Rows[j][field_so_ct] = so_ct_new; n++;
                            }
                            // txtso_ct2 shows the last number given out; when every row kept its
                            // old number, both boxes are cleared.
                            txtso_ct2.Text = so_ct_new;
                            if (n == 0)
                            {
                                txtso_ct1.Text = String.Empty; txtso_ct2.Text = String.Empty;
            
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        return false;
                    }
                }
               
            }
            // Also true when the book has no row or no number, in which case Rows are left as they
            // were.
            return true;
        }

        // kiem tra so chung tu co bi trung hay khong
        private int CheckSoct_Trung(String so_ct)
        {
            string field_so_ct = "so_ct" + StartUp.nMonth2.ToString().Trim().PadLeft(2, '0');
            string chkso_ct = string.Empty;

            // check so chung tu trung lap trong danh sach chung tu
            SqlCommand sql = new SqlCommand();
            string so_cts = string.Empty;
            // Each row's current number becomes its own parameter @p0, @p1 and so on, which fill
            // the IN list below.
            for (int i = 0; i < Rows.Length; i++)
            {
                string paramName = "@p" + i;
                so_cts += (string.IsNullOrEmpty(so_cts) ? string.Empty : ",") + paramName;
                sql.Parameters.AddWithValue(paramName, Rows[i][field_so_ct].ToString().Trim());
            }


            // Check trung so chung tu trong database
            var owner = Owner as FormTrans;
            // Refreshes RowResult for the typed book code before reading chkso_ct; a value of 0
            // turns the duplicate check off.
            txtMa_qs.SearchInit();

            chkso_ct = txtMa_qs.RowResult["chkso_ct"].ToString();
            if (chkso_ct.Equals("0"))  return 0;

            string repsql = "select so_ct from dmqssoct where ma_qs = @ma_qs AND dbo.trim(so_ct)=@so_ct";
            // When there are rows, ct00 is searched for any of their numbers in this book; only
            // with no rows is dmqssoct searched for the passed number.
            if (!string.IsNullOrEmpty(so_cts))
            {
                repsql = "select 1 from ct00 where ma_qs = @ma_qs AND dbo.trim(so_ct) IN (" + so_cts + ")";
            }

            sql.CommandText = repsql;
            sql.Parameters.AddWithValue("@ma_qs", txtMa_qs.Text.Trim());
            sql.Parameters.AddWithValue("@so_ct", so_ct);
            DataSet rs = StartupBase.SysObj.ExcuteReader(sql);
            // Any match gives 1 for a warning book and 2 for a refusing book; other chkso_ct
            // values give 0.
            if (chkso_ct.Equals("1") && rs.Tables[0].Rows.Count >= 1) return 1;
            if (chkso_ct.Equals("2") && rs.Tables[0].Rows.Count >= 1) return 2;
            return 0;
        }

        // kiem tra so chung tu
        private bool CheckSoctValid()
        {
            // lay du lieu tren option
            string ma_qs = txtMa_qs.Text.Trim();

            // so_ct1 and so_ct2 hold the inclusive numeric bounds for numbers of this book.
            string sql =  "SELECT transform, so_ct1, so_ct2 FROM dmqs WHERE ma_qs = @ma_qs";
            SqlCommand cmd = new SqlCommand(sql);
            cmd.Parameters.AddWithValue("@ma_qs", ma_qs.Trim());
            DataTable dt1 = BindingSysObj.ExcuteReader(cmd).Tables[0];
            // No book row or no lower bound counts as invalid.
            if (dt1.Rows.Count <= 0) return false;
            DataRow r1 = dt1.Rows[0];
            if (r1[1] == null || r1[1] == DBNull.Value) return false;
            try
            {
                So_ct_format = r1[0].ToString().Trim();
                int idx = So_ct_format.IndexOf('{');
                string prefix = So_ct_format.Substring(0, idx);
                int idx1 = So_ct_format.IndexOf('}');
                string suffix = "";
                if (idx1 + 1 <= So_ct_format.Length)
                    suffix = So_ct_format.Substring(idx1 + 1, So_ct_format.Length - idx1 - 1);
                else return false;

                string so_ct1 =  txtso_ct1.Text.Trim();
                string so_ct2 = txtso_ct2.Text.Trim();
                string sso_ct1 = r1["so_ct1"].ToString().Trim();
                string sso_ct2 = r1["so_ct2"].ToString().Trim();

                double new_so_ct1 = GetSoNum(so_ct1, prefix, suffix);
                double new_so_ct2 = GetSoNum (so_ct2, prefix, suffix);

                double _sso_ct1 = Convert.ToDouble(sso_ct1);
                double _sso_ct2 = Convert.ToDouble(sso_ct2);

                // Both the first and last numbers must lie inside the bounds: with bounds 1 and
                // 500, 42 to 44 passes while a last number of 501 fails; unparsable text throws
                // and returns false.
                if (new_so_ct1 < _sso_ct1 || new_so_ct1 > _sso_ct2) return false;
                if (new_so_ct2 < _sso_ct1 || new_so_ct2 > _sso_ct2) return false;
                
            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }
        private double GetSoNum(string so_ct, string prefix, string suffix)
        {
            string new_so_ct = so_ct;
            if (prefix != "") if (so_ct.StartsWith(prefix)) new_so_ct = new_so_ct.Substring(prefix.Length); else return 0;
            if (suffix != "") if (so_ct.EndsWith(suffix) && new_so_ct.Length > suffix.Length) new_so_ct = new_so_ct.Substring(0, new_so_ct.Length - suffix.Length);
                                else return 0;

            double so_ct_num = Convert.ToDouble(new_so_ct);

            return so_ct_num;
        }
        #region Tu dong tao so ctu tuong ung:
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // The filter date is the last day of the working month, e.g. day 29 for month 2 of a
            // leap year, so only books opened by then are offered.
            int day = System.DateTime.DaysInMonth(StartUp.nYear, StartUp.nMonth2);
            DateTime date = new System.DateTime(StartUp.nYear, StartUp.nMonth2, day);
            // Books must belong to voucher type PK3, be active, and either have no user
            // restriction in dmuserqs or list the current user.
            txtMa_qs.Filter = @"ma_cts like '%PK3%' and status=1 
                                        AND ngay_qs1 <= '"+ date.ToString("yyyyMMdd") +@"'
                                        AND ((NOT EXISTS(SELECT 1 FROM dmuserqs WHERE v_dmqs.ma_qs = dmuserqs.ma_qs) 
                                        OR EXISTS (SELECT ma_qs FROM dmuserqs WHERE v_dmqs.ma_qs = dmuserqs.ma_qs 
                                        AND [user_id] = "+ StartUp.M_User_Id + ")))";
            txtMa_qs.IsFocus = true;

            int chkso_ct = 0;
            if (!string.IsNullOrEmpty(txtMa_qs.Text.Trim()))
            {
                txtMa_qs.SearchInit();
                if (txtMa_qs.RowResult != null)
                    int.TryParse(txtMa_qs.RowResult["chkso_ct"].ToString().Trim(), out chkso_ct);
            }
            if (_visibleChk_sdsoct_old && chkso_ct == 2) chk_sdsoct_old.Visibility = System.Windows.Visibility.Visible;

            // A start number is proposed only when the caller supplied none.
            if (string.IsNullOrEmpty(txtso_ct1.Text.Trim())) txtso_ct1.Text = GetNewSoct(txtMa_qs.Text);

            string field_stt_rec = "stt_rec" + StartUp.nMonth2.ToString().Trim().PadLeft(2, '0');
            // lay chungtu bi tag
            var rows = Rows[0].DataView.ToTable().Select().Where(x => bool.Parse(x["tag"].ToString())).CopyToDataTable();

            // kiem tra thu chung tu bi tag di ban chua
            SqlCommand sql = new SqlCommand();
            string ids = string.Empty;
            int i = 0;
            foreach (DataRow r in rows.Rows)
            {
                string paramName = "@p" + i++;
                ids += (string.IsNullOrEmpty(ids) ? string.Empty : ",") + paramName;
                sql.Parameters.AddWithValue(paramName, r[field_stt_rec].ToString().Trim());
            }

            if (!string.IsNullOrEmpty(ids))
            {
                // Finds which tagged stt_rec values already exist in ct00, that is, vouchers saved
                // before.
                sql.CommandText = "SELECT DISTINCT stt_rec FROM ct00 WHERE stt_rec in (" + ids + ") and isnull(dbo.trim(stt_rec),'') <> ''";
                DataSet rs = Sql.ExcuteReader(sql);
                DataTable stt_recs = rs.Tables[0]; rs.Tables.Remove(stt_recs);

                // hashSoct_old is built only when there are tagged rows; keys are the trimmed
                // stt_rec values.
                hashSoct_old = new Hashtable();
                foreach (DataRow r in rows.Rows)
                {
                    if (stt_recs.Select().ToList().Where(x => x["stt_rec"].ToString().Trim().Equals(r[field_stt_rec].ToString().Trim())).Count() > 0)
                         hashSoct_old.Add(r[field_stt_rec].ToString().Trim(), r);
                }
            }
        }
        #endregion

        private void chk_sdsoct_old_Click(object sender, RoutedEventArgs e)
        {
            // Turning old numbers on locks the book and start boxes, then CheckSoct regenerates
            // the start and renumbers while keeping eligible rows.
            if (chk_sdsoct_old.IsChecked == true)
            {
                txtMa_qs.IsReadOnly = true;
                txtso_ct1.IsReadOnly = true;
                CheckSoct(); 
            }
            else
            {
                // Turning it off restores a fresh start number and unlocks the boxes before every
                // row is renumbered.
                txtso_ct1.Text = GetNewSoct(txtMa_qs.Text);
                txtMa_qs.IsReadOnly = false;
                txtso_ct1.IsReadOnly = false;
                CheckSoct();
            }
        }     
    }
}
