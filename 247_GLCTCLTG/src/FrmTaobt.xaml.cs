/*
 * Assigns a book code (ma_qs) and consecutive document numbers to the dmcltg rows handed in
 * through Rows, and writes them back to the database. On load, the month-specific number column is
 * chosen and LoadOldSoct pre-fills the book and numbers from existing dmcltgct data, flagging rows
 * that already carry a number with giu_so_ct "1". Leaving the book or start-number box recomputes
 * the end number, and toggling the old-number checkbox renumbers the rows through CheckSoct. OK
 * validates the book and range, renumbers the rows, applies the book's duplicate rule (chkso_ct)
 * and sends one batch of UPDATE statements before closing with DialogResult true.
 */
using System;
using System.Windows;
using JalroTra;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using SysLib;
using SmVoucherLib;
using System.Linq;
using Sql = JalroTra.Sql;

namespace GLCTCLTG
{
    public partial class FrmTaobt
    {
        /// <summary>
        /// Rows must be set before the form loads, because Form_Loaded and LoadOldSoct enumerate it
        /// without a null check; each row is edited in place through its ma_qs, giu_so_ct and month
        /// number columns.
        /// </summary>
        DataRowView[] p = null;
        public DataRowView[] Rows { get => p; set => p = value; }
        /// <summary>
        /// So_ct_format is a composite format string with one placeholder, such as "PK{0:000}";
        /// CheckSoct, CheckSoctValid, LoadOldSoct and OK all overwrite it from the book's data.
        /// </summary>
        string q = ""; public string So_ct_format { get => q; set => q = value; }
        double s = 0; public double So_ct_num { get => s; set => s = value; }
        /// <summary>
        /// So_ct_length defaults to 0, and with that value PadLeft in CheckSoct leaves numbers
        /// unchanged.
        /// </summary>
        int t = 0; public int So_ct_length { get => t; set => t = value; }

        public bool _visibleChk_sdsoct_old=false;

        /// <summary>
        /// Keyed by DataRowView with an object[] { ma_qs, number } value; it is filled when the
        /// old-number box is cleared and read by CheckSoct to restore kept rows when the box is
        /// checked again.
        /// </summary>
        Hashtable hashSoct_old;
        string field_stt_rec = string.Empty;
        /// <summary>
        /// Set in Form_Loaded from the current month, so month 3 gives "so_ct03"; every read and
        /// write of a row's number goes through this name.
        /// </summary>
        string fieldso_ct = string.Empty;
        

        System.Data.DataTable _tbTmp = null;


        public FrmTaobt()
        {
            InitializeComponent();
            // Limits the start box to the database width of so_ct.
            txtso_ct1.MaxLength = StartupBase.SysObj.GetDatabaseFieldLength("so_ct");
        }

        /// <summary>
        /// Validates the inputs, numbers every row, applies the duplicate rule and saves; any early
        /// return leaves the dialog open.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // Refreshes RowResult so the chkso_ct value read below belongs to the book currently
            // typed.
            txtMa_qs.SearchInit(); // Load ds ma quyen so
            var Adk_chungtu = Owner as FormTrans;
            int chk_so_ct = 0;

            if (string.IsNullOrEmpty(txtMa_qs.Text.Trim()) || !txtMa_qs.CheckLostFocus())
            {
                ExMessageBox.Show(697, StartupBase.SysObj, "Chưa vào mã quyển sổ", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMa_qs.IsFocus = true;
                return;
            }
            // In old-number mode the start box may be empty or out of range, because numbers come
            // from the kept rows and the book's next number.
            if (string.IsNullOrEmpty(txtso_ct1.Text.Trim()) && chk_sdsoct_old.IsChecked != true)
            {
                ExMessageBox.Show(698, StartupBase.SysObj, "Chưa vào số chứng từ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtso_ct1.Focus();
                return;
            }
            if (!CheckSoctValid() && chk_sdsoct_old.IsChecked != true)
            {
                ExMessageBox.Show(898, StartupBase.SysObj, "Số chứng từ không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtso_ct1.Focus();
                return;
            }

            // chkso_ct selects the duplicate rule used below: 0 skips the check, 1 asks once, 2
            // rejects.
            chk_so_ct = Sys.Data.ToInt(txtMa_qs.RowResult["chkso_ct"]);
            string maso = txtMa_qs.Text.Trim();
            string sql = "SELECT transform, so_ct1, so_ct2 FROM dmqs WHERE ma_qs = @ma_qs";
            SqlCommand cmdQs = new SqlCommand(sql);
            cmdQs.Parameters.AddWithValue("@ma_qs", maso);
            DataTable dtSoctMinMax = Sql.ExcuteReader(cmdQs).Tables[0];
            // With no dmqs row for the book, the method returns without saving or closing.
            if (dtSoctMinMax.Rows.Count == 0) return;

            DataRow row_qs = dtSoctMinMax.Rows[0];
            So_ct_format = row_qs[0].ToString().Trim();

            // Start number parsed from the start box, e.g. format "PK{0:000}" and text "PK012"
            // give 12.
            int num = GetNum(So_ct_format, txtso_ct1.Text.Trim());
            foreach (DataRowView xx2 in Rows)
            {
                if (chk_sdsoct_old.IsChecked != true)
                {
                    xx2["ma_qs"] = maso;
                    // New-number mode renumbers every row consecutively from the start and clears
                    // its keep flag.
                    xx2[fieldso_ct] = string.Format(So_ct_format, num++);
                    xx2["giu_so_ct"] = "0";
                }
                else
                {
                    // Skips any number already held by a kept row, e.g. a kept row holding "PK013"
                    // moves num from 13 to 14; kept rows themselves are left unchanged.
                    while (Rows.Any(a => a["giu_so_ct"].ToString().Trim() == "1" && a[fieldso_ct].ToString().Trim() == string.Format(So_ct_format, num).Trim()))
                    {
                        num++;
                    }
                    if (xx2["giu_so_ct"].ToString().Trim() == "0")
                    {
                        xx2["ma_qs"] = txtMa_qs.Text;
                        xx2[fieldso_ct] = string.Format(So_ct_format, num++);
                    }
                }

                if (chk_so_ct == 0)
                    continue;

                // Rows already renumbered in memory keep their new values even if a later
                // duplicate check returns.
                var check = CheckSoct_Trung(xx2[fieldso_ct].ToString());
                if (check != 0 && chk_so_ct == 1)
                {
                    if (ExMessageBox.Show(699, "Số chứng từ đã tồn tại. Có lưu chứng từ này không?",
                        MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                    {
                        txtso_ct1.Focus();
                        return;
                    }
                    // After one Yes, chk_so_ct becomes 0, so the remaining rows are no longer
                    // checked or asked about.
                    chk_so_ct = 0; //Cho phép lưu trùng số => không kiểm tra nữa
                }
                else if (check != 0 && chk_so_ct == 2)
                {
                    // Rule 2 stops at the first duplicate without writing anything to the
                    // database.
                    ExMessageBox.Show(694, "Số chứng từ đã tồn tại.", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    chk_so_ct = 0;
                    return;
                }
            }

            // One UPDATE per row, joined into a single batch; ma_qs and the number have single
            // quotes doubled, while id and giu_so_ct are inserted as they stand.
            var updateQuery = Rows.Select(r => String.Format("UPDATE dmcltg SET ma_qs = '{1}', {3} = '{2}', giu_so_ct = {4} WHERE id = {0};", r["id"], r["ma_qs"].ToString().Replace("'", "''"), r[fieldso_ct].ToString().Replace("'", "''"), fieldso_ct, r["giu_so_ct"])).ToArray();
            if (updateQuery.Length > 0)
                Sql.ExcuteNonQuery(string.Join("\n", updateQuery));

            // Reached only after every row passed the duplicate rule, so closing with true means
            // the batch was sent.
            IsCancel = false;
            DialogResult = true;
        }

        /// <summary>
        /// Trả về num từ so_ct
        /// Dựa vào mã số cần lưu
        ///     lay chuoi truoc dau { --> prefix
        ///     lay chuoi sau dau } --> suffix
        ///     remove prefix, suffix --> num
        /// </summary>
        /// <param name="So_ct_format"></param>
        /// <param name="so_ct"></param>
        /// <returns></returns>
        private int GetNum(string So_ct_format, string so_ct)
        {
            // An empty format means the whole text is the number.
            if (string.IsNullOrEmpty(So_ct_format))
                return Sys.Data.TryToInt(so_ct);
            // The format is expected to contain '{'; without it idx is -1 and Substring throws.
            int idx = So_ct_format.IndexOf('{');
            string prefix = So_ct_format.Substring(0, idx);
            int idx2 = So_ct_format.IndexOf('}');
            string suffix = "";
            if (idx2 + 1 <= So_ct_format.Length)
                suffix = So_ct_format.Substring(idx2 + 1, So_ct_format.Length - idx2 - 1);
            else
                return 0;
            string So_ct_num = so_ct;
            // The text must start with the format's prefix, otherwise the result is 0.
            if (prefix != "")
            {
                if (so_ct.StartsWith(prefix))
                    So_ct_num = So_ct_num.Substring(prefix.Length);
                else
                    return 0;
            }
            if (suffix != "")
            {
                // The suffix must be present and strictly shorter than what is left; e.g. format
                // "PK{0:000}/A" and "PK012/A" leave "012/A", then "012".
                if (so_ct.EndsWith(suffix) && So_ct_num.Length > suffix.Length)
                    So_ct_num = So_ct_num.Substring(0, So_ct_num.Length - suffix.Length);
                else
                    return 0;
            }

            // TryToInt turns the remaining digits into the number, so "012" gives 12.
            return Sys.Data.TryToInt(So_ct_num);
        }

        /// <summary>
        /// Runs the GetLastSoct procedure and returns the first column of its first row as text, or
        /// "" when that value is null or anything throws.
        /// </summary>
        public string GetLastSoct(SysObject SysObj, string ma_qs)
        {
            try
            {
                string CmdText_t = "EXEC GetLastSoct @ma_qs;";
                SqlCommand cmd_t = new SqlCommand(CmdText_t);
                cmd_t.Parameters.AddWithValue("@ma_qs", ma_qs.Trim());
                DataRow xx = Sql.ExcuteReader(cmd_t).Tables[0].Rows[0];

                if (xx[0] != null && xx[0] != System.DBNull.Value)
                {
                    return xx[0].ToString();
                }
            }
            catch (Exception) { }
            return "";
        }

        /// <summary>
        /// Passes the book and the start/end numbers to CheckValidSoctArr and returns the "result"
        /// column of its first row.
        /// </summary>
        private int IsExistQs(string ma_qs, string so_ct_min, string so_ct_max)
        {
            string CmdText = "exec [dbo].[CheckValidSoctArr] @Ma_qs, @So_ct1, @So_ct2";
            SqlCommand cmm = new SqlCommand(CmdText);
            cmm.Parameters.Add("@Ma_qs", System.Data.SqlDbType.VarChar, 50).Value = ma_qs;
            cmm.Parameters.Add("@So_ct1", System.Data.SqlDbType.Char).Value = so_ct_min;
            cmm.Parameters.Add("@So_ct2", System.Data.SqlDbType.Char).Value = so_ct_max;
            DataSet ds = Sql.ExcuteReader(cmm);
            return Sys.Data.ToInt(ds.Tables[0].Rows[0]["result"]);
        }

        /// <summary>
        /// Keeps the end box in step with the start box and row count: end number = start number +
        /// Rows.Length - 1.
        /// </summary>
        private void txtMa_qs_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            int num = 1;

            DataTable dt = LorlaNor.SysFunc.GetNewSoct(txtMa_qs.Text);
            if (dt.Rows.Count == 0)
                return;
            DataRow row = dt.Rows[0];

            var transform = row[0].ToString();

            if (txtso_ct1.Text.Trim() == "")
            {

                // An empty start box is filled with the book's next number from GetNewSoct.
                num = JalroTra.Sys.Data.TryToInt(row[1]);
                txtso_ct1.Text = string.Format(transform, num);
            }
            else
                num = GetNum(transform, txtso_ct1.Text.Trim());

            if (Rows == null || Rows.Length == 1)
            {
                // With no rows or one row, the range is a single number, so the end box copies the
                // start box.
                txtso_ct2.Text = txtso_ct1.Text;
            }
            else
            {
                num = num + Rows.Length - 1;
                // For example, format "PK{0:000}", start 12 and 5 rows give "PK016".
                txtso_ct2.Text = string.Format(transform, num);
            }
        }

        /// <summary>
        /// Formats the book's next number with its format string, e.g. ("PK{0:000}", 7) gives
        /// "PK007"; returns "" when there is no row or the number is null.
        /// </summary>
        public string GetNewSoct(string ma_qs)
        {
            DataTable dt = LorlaNor.SysFunc.GetNewSoct(ma_qs);
            if (dt.Rows.Count > 0)
            {
                DataRow row = dt.Rows[0];
                if (row[1] != null && row[1] != System.DBNull.Value)
                {
                    var number = row[1].ToString();
                    return string.Format(row[0].ToString(), Convert.ToDouble(number));
                }
            }

            return "";
        }

        private void txtso_ct1_LostFocus(object sender, RoutedEventArgs e)
        {
            // The handler ignores its arguments, so it is called with nulls to reuse the
            // end-number calculation.
            txtMa_qs_PreviewLostFocus(null, null);
        }

        private bool CheckSoct()
        {
            // In old-number mode the start box is reset to the book's next number instead of user
            // input.
            if (chk_sdsoct_old.IsChecked == true)
                txtso_ct1.Text = GetNewSoct(txtMa_qs.Text);

            string maso = txtMa_qs.Text.Trim();
            // The trimmed text is captured before padding, so the prefix and suffix checks below
            // work on unpadded text.
            string tso_ct = txtso_ct1.Text.Trim();
            txtso_ct1.Text = txtso_ct1.Text.Trim().PadLeft(So_ct_length);
            int chk_so_ct = 0;
            int.TryParse(txtMa_qs.RowResult["chkso_ct"].ToString().Trim(), out chk_so_ct);

            DataTable dt = LorlaNor.SysFunc.GetNewSoct(maso);
            if (dt.Rows.Count > 0)
            {
                DataRow row = dt.Rows[0];
                if (row[1] != null && row[1] != System.DBNull.Value)
                {
                    try
                    {
                        // Same prefix/suffix split as GetNum; a mismatch returns false with the
                        // rows untouched.
                        So_ct_format = row[0].ToString().Trim();
                        int idx = So_ct_format.IndexOf('{');
                        string prefix = So_ct_format.Substring(0, idx);
                        int idx2 = So_ct_format.IndexOf('}');
                        string suffix = "";
                        if (idx2 + 1 <= So_ct_format.Length)
                            suffix = So_ct_format.Substring(idx2 + 1, So_ct_format.Length - idx2 - 1);
                        else
                            return false;
                        string so_ct = tso_ct;
                        if (prefix != "")
                        {
                            if (tso_ct.StartsWith(prefix))
                                so_ct = so_ct.Substring(prefix.Length);
                            else
                                return false;
                        }
                        if (suffix != "")
                        {
                            if (tso_ct.EndsWith(suffix) && so_ct.Length > suffix.Length)
                                so_ct = so_ct.Substring(0, so_ct.Length - suffix.Length);
                            else
                                return false;
                        }

                        // A non-numeric remainder throws here and is turned into false by the
                        // catch.
                        So_ct_num = Convert.ToDouble(so_ct);

                        // Rows are renumbered from the start number, except rows with giu_so_ct "1"
                        // in old-number mode, which keep their numbers; the end box gets the last number.
                        if (Rows != null && Rows.Length > 0)
                        {
                            string number = so_ct;
                            int stt_num = 0;
                            for (int i = 0; i < Rows.Length; i++)
                            {
                                DataRowView xx2 = Rows[i];
                                if (chk_sdsoct_old.IsChecked == true && xx2["giu_so_ct"].ToString().Trim() == "1")
                                {
                                    // Kept rows get back the book and number saved when the
                                    // checkbox was cleared, if a snapshot exists.
                                    if (hashSoct_old != null && hashSoct_old[xx2] is object[] old)
                                    {
                                        xx2["ma_qs"] = old[0];
                                        xx2[fieldso_ct] = old[1];
                                    }
                                    continue;
                                }
                                // stt_num counts only renumbered rows, so numbers stay consecutive
                                // across kept rows; with start 12 and rows kept, kept, new, the
                                // new row gets 12.
                                number = string.Format(So_ct_format, (So_ct_num + stt_num));
                                number = number.Trim().PadLeft(So_ct_length);
                                xx2["ma_qs"] = txtMa_qs.Text.Trim();
                                xx2[fieldso_ct] = number;
                                stt_num++;
                            }
                            // The end box shows the last number assigned.
                            txtso_ct2.Text = number;

                            // If every row was kept, nothing was assigned, so both range boxes are
                            // cleared.
                            if (stt_num == 0)
                            {
                                txtso_ct1.Text = string.Empty;
                                txtso_ct2.Text = string.Empty;
                            }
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
        /// Returns 0 when the book does not check duplicates or the number is not found in
        /// dmqssoct; otherwise it returns the book's rule, 1 or 2.
        /// </summary>
        private int CheckSoct_Trung(string so_ct)
        {
            var Adk_chungtu = Owner as FormTrans;
            // Reloads the book data so the rule read next matches the current book.
            txtMa_qs.SearchInit(); // Load ds ma quyen so
            string chk_so_ct = txtMa_qs.RowResult["chkso_ct"].ToString();
            if (chk_so_ct.Equals("0"))
                return 0;
            string CmdText = "select so_ct from dmqssoct where ma_qs = @ma_qs AND so_ct = @so_ct";
            SqlCommand cmm = new SqlCommand(CmdText);
            cmm.Parameters.AddWithValue("@ma_qs", txtMa_qs.Text.Trim());
            cmm.Parameters.AddWithValue("@so_ct", so_ct ?? string.Empty);
            DataSet ds = Sql.ExcuteReader(cmm);
            if (chk_so_ct.Equals("1") && ds.Tables[0].Rows.Count >= 1) return 1;
            else if (chk_so_ct.Equals("2") && ds.Tables[0].Rows.Count >= 1) return 2;
            return 0;
        }
        /// <summary>
        /// True only when both the start and end numbers lie within the book's so_ct1..so_ct2
        /// range; a missing book, a null minimum or any parse failure gives false.
        /// </summary>
        private bool CheckSoctValid()
        {
            string maso = txtMa_qs.Text.Trim();
            string sql = "SELECT transform, so_ct1, so_ct2 FROM dmqs WHERE ma_qs = @ma_qs";
            SqlCommand cmdQs = new SqlCommand(sql);
            cmdQs.Parameters.AddWithValue("@ma_qs", maso.Trim());
            DataTable tbQs = Sql.ExcuteReader(cmdQs).Tables[0];
            if (tbQs.Rows.Count == 0) return false;
            DataRow row = tbQs.Rows[0];
            if (row["so_ct1"] == null || row["so_ct1"] == System.DBNull.Value)
                return false;
            try
            {

                // The format is split into prefix and suffix the same way as in GetNum and
                // CheckSoct.
                So_ct_format = row[0].ToString().Trim();
                int idx = So_ct_format.IndexOf('{');
                string prefix = So_ct_format.Substring(0, idx);
                int idx2 = So_ct_format.IndexOf('}');
                string suffix = "";
                if (idx2 + 1 <= So_ct_format.Length)
                    suffix = So_ct_format.Substring(idx2 + 1, So_ct_format.Length - idx2 - 1);
                else
                    return false;

                string so_ct1 = txtso_ct1.Text.Trim();
                string so_ct2 = txtso_ct2.Text.Trim();
                string So_ct_min = row["so_ct1"].ToString().Trim();
                string So_ct_max = row["so_ct2"].ToString().Trim();

                // GetSoNum returns 0 for a prefix or suffix mismatch, which fails the range check
                // whenever the minimum is above 0.
                double soct1_num = GetSoNum(so_ct1, prefix, suffix);
                double soct2_num = GetSoNum(so_ct2, prefix, suffix);

                double SoctMin = Convert.ToDouble(So_ct_min);
                double SoctMax = Convert.ToDouble(So_ct_max);

                // For example, min 1, max 500, start "PK012" and end "PK016" pass both checks.
                if (soct1_num < SoctMin || soct1_num > SoctMax)
                    return false;
                if (soct2_num < SoctMin || soct2_num > SoctMax)
                    return false;

            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        private double GetSoNum(string so_ct, string prefix, string suffix)
        {
            string So_ct_num = so_ct;
            if (prefix != "")
            {
                if (so_ct.StartsWith(prefix))
                    So_ct_num = So_ct_num.Substring(prefix.Length);
                else
                    return 0;
            }
            if (suffix != "")
            {
                if (so_ct.EndsWith(suffix) && So_ct_num.Length > suffix.Length)
                    So_ct_num = So_ct_num.Substring(0, So_ct_num.Length - suffix.Length);
                else
                    return 0;
            }

            double value = Convert.ToDouble(So_ct_num);
            return value;
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            field_stt_rec = "stt_rec" + StartUp.nMonth.ToString().Trim().PadLeft(2, '0');
            // Month is padded to two digits so column names match, e.g. 11 gives "so_ct11".
            fieldso_ct = "so_ct" + StartUp.nMonth.ToString().Trim().PadLeft(2, '0');
            // Lists only active books whose ma_cts contains PK8 and that are either not assigned
            // to any user in dmuserqs or assigned to the current user.
            txtMa_qs.Filter = "ma_cts like '%PK8%' and status=1 " +
                                        "AND ((NOT EXISTS(SELECT 1 FROM dmuserqs WHERE v_dmqs.ma_qs = dmuserqs.ma_qs) " +
                                        "OR EXISTS (SELECT ma_qs FROM dmuserqs WHERE v_dmqs.ma_qs = dmuserqs.ma_qs " +
                                        "AND [user_id] = " + StartUp.M_User_Id + ")))";




            // Any row that already carries a number switches the form into old-number mode and
            // shows the checkbox.
            if (Rows.Any(x => x[fieldso_ct].ToString().Trim() != ""))
            {
                chk_sdsoct_old.IsChecked = true;
                chk_sdsoct_old.Visibility = Visibility.Visible;
            }

            txtMa_qs.IsFocus = true;

            // Runs after the column names are set, because LoadOldSoct reads and writes
            // fieldso_ct.
            LoadOldSoct();

        }

        /// <summary>
        /// Checking the box locks the inputs and renumbers around kept rows; clearing it snapshots
        /// the kept rows, loads the next number, unlocks the inputs and renumbers every row.
        /// </summary>
        private void chk_sdsoct_old_Click(object sender, RoutedEventArgs e)
        {
            if (chk_sdsoct_old.IsChecked == true)
            {
                txtMa_qs.IsReadOnly = true;
                txtso_ct1.IsReadOnly = true;
                CheckSoct();
            }
            else
            {
                hashSoct_old = new Hashtable();
                // The snapshot lets a later re-check restore the exact book and number of each
                // kept row.
                foreach (DataRowView r in Rows.Where(a => a["giu_so_ct"].ToString().Trim() == "1"))
                    hashSoct_old[r] = new object[] { r["ma_qs"], r[fieldso_ct] };
                txtso_ct1.Text = GetNewSoct(txtMa_qs.Text);
                txtMa_qs.IsReadOnly = false;
                txtso_ct1.IsReadOnly = false;
                CheckSoct();
            }
        }
        /// <summary>
        /// Pre-fills the book from the existing data for these rows and gives numbers to rows that
        /// still lack one.
        /// </summary>
        private void LoadOldSoct()
        {
            string stt_recss = string.Join(",", Rows.Select(x => x["id"].ToString()).ToArray());
            // Picks the highest ma_qs, then so_ct, among dmcltgct rows of the current year and
            // month linked by stt to the passed ids.
            string strSQLstt_recksss = "SELECT TOP 1 a.ma_qs, a.so_ct " +
                                        " FROM dmcltgct a" +
                                        " WHERE a.nam = " + StartUp.nYear.ToString() + "" +
                                        " AND a.ky = " + StartUp.nMonth.ToString() +
                                        " AND EXISTS(" +
                                        "SELECT 1 FROM dmcltg b WHERE a.stt = b.stt AND b.id IN (" + stt_recss + ")" +
                                        ") ORDER BY a.ma_qs DESC, a.so_ct DESC";
            DataSet ds = Sql.ExcuteReader(strSQLstt_recksss);
            // When no linked row exists, the book and number boxes stay empty.
            if (ds.Tables[0].Rows.Count == 0) return;
            DataRow row = ds.Tables[0].Rows[0];
            txtMa_qs.Text = row["ma_qs"].ToString().Trim();

            if (Rows.Length < 1) return;

            txtMa_qs.SearchInit();
            DataRow chg = txtMa_qs.RowResult;

            DataTable dt = LorlaNor.SysFunc.GetNewSoct(txtMa_qs.Text);
            if (dt.Rows.Count > 0)
            {
                DataRow row_qs = dt.Rows[0];
                if (row_qs[1] != null && row_qs[1] != System.DBNull.Value)
                {
                    var number = row_qs[1].ToString();
                    So_ct_format = row_qs[0].ToString().Trim();

                    var toSoct = JalroTra.Sys.Data.TryToInt(number);
                    // A next number below 1, including one that cannot be parsed, is raised to 1.
                    if (toSoct < 1) toSoct = 1;

                    foreach (DataRowView xx2 in Rows)
                    {
                        // Rows missing a book or number get consecutive new numbers and flag "0";
                        // the other rows are flagged "1" so later renumbering keeps them.
                        if (xx2["ma_qs"].ToString().Trim() == "" || xx2[fieldso_ct].ToString().Trim() == "")
                        {
                            xx2["giu_so_ct"] = "0";
                            xx2["ma_qs"] = txtMa_qs.Text;
                            xx2[fieldso_ct] = string.Format(So_ct_format, toSoct++);
                        }
                        else
                            xx2["giu_so_ct"] = "1";
                    }

                    // The range boxes take the lowest and highest numbers by string order, so
                    // "PK9" sorts after "PK10".
                    txtso_ct1.Text = Rows.OrderBy(x => x[fieldso_ct].ToString()).FirstOrDefault()[fieldso_ct].ToString();
                    txtso_ct2.Text = Rows.OrderBy(x => x[fieldso_ct].ToString()).LastOrDefault()[fieldso_ct].ToString();
                }
            }
        }
    }

    /// <summary>
    /// Members carry explicit values, so converting Post, Print and Delete to int gives 4, 7 and 8.
    /// </summary>
    enum Action
    {
        Post = 4, Print = 7, Delete = 8
    }

}
