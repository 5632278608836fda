/*
 * A dialog that assigns a book code (ma_qs) and consecutive document numbers (so_ct) to the
 * caller's Rows. Leaving the book field fetches the next number into txtso_ct1. Leaving the number
 * field runs CheckSoct, which strips the number out of the book's format, writes ma_qs and
 * formatted numbers into each row, and shows the last one in txtso_ct2. When the old-number
 * checkbox is ticked for a book whose chkso_ct is 2, rows that have a stt_rec get back the ma_qs
 * and so_ct saved in hashSoct_old by Form_Loaded. OK checks the book, the range and duplicates
 * before it sets DialogResult to true. Callers must set a non-empty Rows and So_ct_length before
 * showing the dialog.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SysLib;
using JalroTra;

namespace PeriodFilterDialogs
{
    /// <summary>
    /// Interaction logic for frmTaobt.xaml
    /// </summary>
    public partial class FrmTaobt : JalroTra.Form
    {
        /// <summary>
        /// Set by the caller. The old-number checkbox is shown only when this is true and the
        /// chosen book's chkso_ct is 2.
        /// </summary>
        public bool _visibleChk_sdsoct_old = false;
        /// <summary>
        /// Maps trimmed stt_rec_bt to a copied row, holding only rows whose stt_rec is non-empty.
        /// It is taken in Form_Loaded before CheckSoct edits Rows, so it keeps the earlier ma_qs
        /// and so_ct values.
        /// </summary>
        private Hashtable hashSoct_old;
        #region PROPERTIES

        public DataRowView[] Rows { get; set; }
        /// <summary>
        /// Format string with one placeholder. Both CheckSoct and CheckSoctValid overwrite it with
        /// the book's current format.
        /// </summary>
        public String So_ct_format { get; set; }
        public double So_ct_num { get; set; }
        /// <summary>
        /// Width used to left-pad each generated number. At 0 nothing is padded.
        /// </summary>
        public int So_ct_length { get; set; }

        #endregion

        #region CONSTRUCTORS

        public FrmTaobt()
        {
            InitializeComponent();
            this.txtso_ct1.MaxLength = StartupBase.SysObj.GetDatabaseFieldLength("so_ct");
        }

        #endregion

        #region EVENTS

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // A book code that is blank or fails its lookup on lost focus stops the save.
            if (string.IsNullOrEmpty(txtMa_qs.Text.Trim()) || !txtMa_qs.CheckLostFocus())
            {
                JalroTra.ExMessageBox.Show(697, JalroTra.StartupBase.SysObj, "Chưa vào mã quyển sổ", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMa_qs.IsFocus = true;
                return;
            }
            // A first number is required only when the earlier numbers are not being reused.
            if (string.IsNullOrEmpty(txtso_ct1.Text.Trim()) && chk_sdsoct_old.IsChecked == false)
            {
                JalroTra.ExMessageBox.Show(698, JalroTra.StartupBase.SysObj, "Chưa vào số chứng từ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtso_ct1.Focus();
                return;
            }
            // An out-of-range number blocks the save only when new numbers are being assigned. In
            // old-number mode the result is ignored.
            if (!CheckSoctValid())
            {
                if (chk_sdsoct_old.IsChecked == false)
                {
                    JalroTra.ExMessageBox.Show(898, JalroTra.StartupBase.SysObj, "Số chứng từ không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtso_ct1.Focus();
                    return;
                }
            }

            var iCheckSoct = CheckSoct_Trung(txtso_ct1.Text);
            int checkExists = IsExistQs(txtMa_qs.Text.Trim(), txtso_ct1.Text.Trim(), txtso_ct2.Text.Trim());

            // Result 2 from the procedure always blocks. A single-number duplicate blocks only
            // when chkso_ct is 2 and old numbers are not in use.
            if (checkExists == 2 || (iCheckSoct == 2 && chk_sdsoct_old.IsChecked == false))
            {
                JalroTra.ExMessageBox.Show(470, "Có chứng từ trùng số. Số cuối cùng là: [" + GetLastSoct(StartupBase.SysObj, txtMa_qs.Text).Trim() +
                   "].", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtso_ct1.Focus();
                txtso_ct1.SelectAll();
                return;
            }

            if (checkExists == 1 || iCheckSoct == 1)
            {

                // Result 1 from either check only warns. No is the default answer, and choosing it
                // returns focus to the number field.
                if (JalroTra.ExMessageBox.Show(465, "Có chứng từ trùng số. Số cuối cùng là: [" + GetLastSoct(StartupBase.SysObj, txtMa_qs.Text).Trim() + "]. Có lưu chứng từ này không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) ==
        MessageBoxResult.No)
                {
                    txtso_ct1.Focus();
                    txtso_ct1.SelectAll();
                    return;
                }
            }

            // IsCancel is cleared before DialogResult is set, which closes the dialog, so the
            // caller can tell OK from cancel.
            IsCancel = false;
            DialogResult = true;
        }

        /// <summary>
        /// Returns column 0 of the first row from the GetLastSoct procedure. It gives an empty
        /// string when that value is null or DBNull, or when anything throws, including a result
        /// with no rows. It is used only to build the duplicate messages.
        /// </summary>
        public String GetLastSoct(SysLib.SysObject SysObj, string ma_qs)
        {
            try
            {
                String lspql = "EXEC GetLastSoct @Ma_qs;";
                SqlCommand cmd = new SqlCommand(lspql);
                cmd.Parameters.Add("@Ma_qs", SqlDbType.VarChar, 50).Value = ma_qs.Trim();
                DataSet drs = JalroTra.Sql.ExcuteReader(cmd);
                DataRow dr = drs.Tables[0].Rows[0];
                if (dr[0] != null && dr[0] != DBNull.Value)
                {
                    return dr[0].ToString();
                }

            }
            catch (Exception ex)
            {

            }
            return "";
        }
        /// <summary>
        /// Converts the "result" column of CheckValidSoctArr for the book and the typed first and
        /// last numbers. OnOk treats 2 as blocking and 1 as a warning.
        /// </summary>
        private int IsExistQs(string ma_qs, string so_ct_min, string so_ct_max)
        {

            string lspql = "exec [dbo].[CheckValidSoctArr] @Ma_qs, @So_ct1, @So_ct2";

            SqlCommand cmd = new SqlCommand(lspql);
            cmd.Parameters.Add("@Ma_qs", SqlDbType.VarChar, 50).Value = ma_qs;
            cmd.Parameters.Add("@So_ct1", SqlDbType.Char).Value = so_ct_min;
            cmd.Parameters.Add("@So_ct2", SqlDbType.Char).Value = so_ct_max;

            DataSet drs = JalroTra.Sql.ExcuteReader(cmd);
            return JalroTra.Sys.Data.ToInt(drs.Tables[0].Rows[0]["result"]);
        }

        private void txtMa_qs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            int type = 0;

            // If chkso_ct does not parse, TryParse leaves type at 0, which hides the checkbox.
            Int32.TryParse(txtMa_qs.RowResult["chkso_ct"].ToString().Trim(), out type);

            if (type == 2 && _visibleChk_sdsoct_old == true)
            {
                chk_sdsoct_old.Visibility = Visibility.Visible;
            }
            else
            {
                chk_sdsoct_old.Visibility = Visibility.Collapsed;
            }

            // When focus moves straight to OK, the number is left as it is, so a typed value is
            // not replaced just before validation.
            if (e.NewFocus != GrdOkCancel.pnlButton.btnOk)
            {
                if (chk_sdsoct_old.IsChecked == false)
                {
                    txtso_ct1.Text = GetNewSoct(txtMa_qs.Text);
                }
            }
        }

        /// <summary>
        /// Column 0 of the first row is a format string and column 1 the next counter. For example,
        /// format "PK{0:0000}" with counter 12 gives "PK0012". It returns an empty string when
        /// there is no row or the counter is null.
        /// </summary>
        public String GetNewSoct(string ma_qs)
        {
            DataTable dtb = LorlaNor.SysFunc.GetNewSoct(ma_qs);
            if (dtb.Rows.Count > 0)
            {
                DataRow dr = dtb.Rows[0];
                if (dr[1] != null && dr[1] != DBNull.Value)
                {
                    String i_tuso = dr[1].ToString();
                    return string.Format(dr[0].ToString(), Convert.ToDouble(i_tuso));
                }
            }
            return "";
        }

        private void txtso_ct1_LostFocus(object sender, RoutedEventArgs e)
        {
            CheckSoct();
        }

        /// <summary>
        /// Rebuilds the row assignments from the first number and the book's format, and returns
        /// false on any format, prefix, suffix or parse failure.
        /// </summary>
        private bool CheckSoct()
        {
            if (chk_sdsoct_old.IsChecked == true)
            {
                // In old-number mode the first number is always regenerated, so any value the user
                // typed is discarded.
                txtso_ct1.Text = GetNewSoct(txtMa_qs.Text);
            }

            string ma_qs = txtMa_qs.Text.Trim();
            // The trimmed value is captured before padding, so the prefix and suffix tests see the
            // text without leading spaces.
            string so_ct = txtso_ct1.Text.Trim();

            txtso_ct1.Text = txtso_ct1.Text.Trim().PadLeft(So_ct_length);
            int type = 0;

            Int32.TryParse(txtMa_qs.RowResult["chkso_ct"].ToString().Trim(), out type);

            DataTable dtb = LorlaNor.SysFunc.GetNewSoct(ma_qs);
            if (dtb.Rows.Count > 0)
            {
                DataRow dr = dtb.Rows[0];
                if (dr[1] != null && dr[1] != DBNull.Value)
                {
                    try
                    {
                        So_ct_format = dr[0].ToString().Trim();
                        // The prefix is the text before the first '{' and the suffix the text
                        // after the first '}'. With no '{', Substring throws and the catch returns
                        // false.
                        int pos = So_ct_format.IndexOf('{');
                        string prefix = So_ct_format.Substring(0, pos);
                        int pos2 = So_ct_format.IndexOf('}');
                        string suffix = "";
                        if (pos2 + 1 <= So_ct_format.Length)
                        {
                            suffix = So_ct_format.Substring(pos2 + 1, So_ct_format.Length - pos2 - 1);
                        }
                        else
                        {
                            return false;
                        }

                        // Example: format "PK{0:0000}/A" with so_ct "PK0012/A" gives prefix "PK",
                        // suffix "/A" and num_tmp "0012", so So_ct_num is 12.
                        string num_tmp = so_ct;
                        if (prefix != "")
                        {
                            if (so_ct.StartsWith(prefix))
                            {
                                num_tmp = num_tmp.Substring(prefix.Length);
                            }
                            else
                            {
                                return false;
                            }
                        }
                        if (suffix != "")
                        {
                            // The suffix test also requires that at least one character is left
                            // once the suffix is removed.
                            if (so_ct.EndsWith(suffix) && num_tmp.Length > suffix.Length)
                            {
                                num_tmp = num_tmp.Substring(0, num_tmp.Length - suffix.Length);
                            }
                            else
                            {
                                return false;
                            }
                        }
                        So_ct_num = Convert.ToDouble(num_tmp);

                        if (Rows != null && Rows.Length > 0)
                        {
                            string sct_end = num_tmp;
                            int count = 0;
                            // count rises only for rows given a new number, so row numbers are
                            // So_ct_num plus count. Example: starting at 12 with three rows where
                            // the second is restored, the rows get 12, the old number, then 13,
                            // and txtso_ct2 shows 13.
                            for (int i = 0; i < Rows.Length; i++)
                            {
                                // A row is restored only when the checkbox is ticked, the book
                                // type is 2, the row has a stt_rec, its stt_rec_bt is in
                                // hashSoct_old, and its current ma_qs equals the selected book.
                                if (chk_sdsoct_old.IsChecked == true && type == 2 && !string.IsNullOrEmpty(Rows[i]["stt_rec"].ToString().Trim()))
                                {
                                    DataRow drSoct_old = hashSoct_old[Rows[i]["stt_rec_bt"].ToString().Trim()] as DataRow;
                                    if (drSoct_old != null && Rows[i]["ma_qs"].ToString().Trim() == txtMa_qs.Text.Trim())
                                    {
                                        Rows[i]["ma_qs"] = drSoct_old["ma_qs"];
                                        Rows[i]["so_ct"] = drSoct_old["so_ct"];
                                        continue;
                                    }
                                }

                                sct_end = string.Format(So_ct_format, (So_ct_num + count));
                                sct_end = sct_end.Trim().PadLeft(So_ct_length);
                                DataRowView row = Rows[i];
                                row["ma_qs"] = txtMa_qs.Text.Trim();
                                row["so_ct"] = sct_end;
                                count++;
                            }
                            this.txtso_ct2.Text = sct_end;

                            // If every row was restored, no new numbers were used, so both range
                            // fields are cleared.
                            if (count == 0)
                            {
                                txtso_ct1.Text = string.Empty;
                                txtso_ct2.Text = string.Empty;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        return false;
                    }

                }
            }

            return true;
        }

        /// <summary>
        /// SearchInit refreshes the lookup before chkso_ct is read. "0" skips the check. Otherwise
        /// an exact match in dmqssoct returns 1 or 2, following chkso_ct, and no match returns 0.
        /// </summary>
        private int CheckSoct_Trung(string so_ct)
        {
            txtMa_qs.SearchInit();
            string chkso_ct = txtMa_qs.RowResult["chkso_ct"].ToString();
            if (chkso_ct.Equals("0"))
                return 0;
            String lspql = "select so_ct from dmqssoct where ma_qs = @ma_qs AND so_ct = @so_ct";
            SqlCommand cmd = new SqlCommand(lspql);
            cmd.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = txtMa_qs.Text.Trim();
            cmd.Parameters.Add("@so_ct", SqlDbType.VarChar).Value = so_ct;
            DataSet drs = StartupBase.SysObj.ExcuteReader(cmd);
            if (chkso_ct.Equals("1") && drs.Tables[0].Rows.Count >= 1)
                return 1;
            if (chkso_ct.Equals("2") && drs.Tables[0].Rows.Count >= 1)
                return 2;
            return 0;
        }

        /// <summary>
        /// Reads the book's transform and its so_ct1/so_ct2 bounds. It returns false when there is
        /// no row or no transform. Both the first and the last number must fall inside the bounds,
        /// checked by numeric value. Example: bounds 1 to 500 with range PK0012 to PK0014 give 12
        /// and 14, so the check passes.
        /// </summary>
        private bool CheckSoctValid()
        {
            string ma_qs = txtMa_qs.Text.Trim();

            string lspql = "SELECT transform, so_ct1, so_ct2 FROM dmqs WHERE ma_qs = @ma_qs";
            SqlCommand cmd = new SqlCommand(lspql);
            cmd.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = ma_qs.Trim();
            DataTable dtb = BindingSysObj.ExcuteReader(cmd).Tables[0];
            if (dtb.Rows.Count == 0)
                return false;
            DataRow dr = dtb.Rows[0];

            if (dr[1] == null || dr[1] == DBNull.Value)
                return false;

            try
            {
                So_ct_format = dr[0].ToString().Trim();
                int pos = So_ct_format.IndexOf('{');
                string prefix = So_ct_format.Substring(0, pos);
                int pos2 = So_ct_format.IndexOf('}');
                string suffix = "";
                if (pos2 + 1 <= So_ct_format.Length)
                {
                    suffix = So_ct_format.Substring(pos2 + 1, So_ct_format.Length - pos2 - 1);
                }
                else
                {
                    return false;
                }

                string so_ct_min = txtso_ct1.Text.Trim();
                string so_ct_max = txtso_ct2.Text.Trim();
                string so_min_actual = dr["so_ct1"].ToString().Trim();
                string so_max_actual = dr["so_ct2"].ToString().Trim();

                // A number that cannot be converted throws and is reported as invalid.
                double so_ct1 = GetSoNum(so_ct_min, prefix, suffix);
                double so_ct2 = GetSoNum(so_ct_max, prefix, suffix);
                double so_min = Convert.ToDouble(so_min_actual);
                double so_max = Convert.ToDouble(so_max_actual);

                if (so_ct1 < so_min || so_ct1 > so_max)
                    return false;
                if (so_ct2 < so_min || so_ct2 > so_max)
                    return false;
            }
            catch (Exception ex)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Strips the prefix and suffix the same way CheckSoct does, but returns 0 on a mismatch.
        /// That 0 then fails the range test whenever the lower bound is above 0.
        /// </summary>
        private double GetSoNum(string so_ct, string prefix, string suffix)
        {
            string num_tmp = so_ct;
            if (prefix != "")
            {
                if (so_ct.StartsWith(prefix))
                {
                    num_tmp = num_tmp.Substring(prefix.Length);
                }
                else
                {
                    return 0;
                }
            }
            if (suffix != "")
            {
                if (so_ct.EndsWith(suffix) && num_tmp.Length > suffix.Length)
                {
                    num_tmp = num_tmp.Substring(0, num_tmp.Length - suffix.Length);
                }
                else
                {
                    return 0;
                }
            }
            double sum_tmp = Convert.ToDouble(num_tmp);
            return sum_tmp;
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // The lookup lists only active books whose ma_cts contains "PK2" and that are either
            // unassigned in dmuserqs or assigned to the current user.
            txtMa_qs.Filter = @"ma_cts like '%PK2%' and status=1 
                                        AND ((NOT EXISTS(SELECT 1 FROM dmuserqs WHERE v_dmqs.ma_qs = dmuserqs.ma_qs) 
                                        OR EXISTS (SELECT ma_qs FROM dmuserqs WHERE v_dmqs.ma_qs = dmuserqs.ma_qs 
                                        AND [user_id] = " + StartUp.M_User_Id + ")))";

            txtMa_qs.IsFocus = true;

            int type = 0;
            if (!string.IsNullOrEmpty(txtMa_qs.Text.Trim()))
            {
                Int32.TryParse(txtMa_qs.RowResult["chkso_ct"].ToString().Trim(), out type);
            }

            if (_visibleChk_sdsoct_old && type == 2)
            {
                chk_sdsoct_old.Visibility = Visibility.Visible;
            }
            
            //get hash old soct
            DataTable dtSoct_old = Rows[0].DataView.ToTable().Copy();

            hashSoct_old = new Hashtable();
            foreach (DataRow row in dtSoct_old.Rows)
            {
                if (!string.IsNullOrEmpty(row["stt_rec"].ToString().Trim()))
                {
                    // Hashtable.Add throws if two such rows share the same trimmed stt_rec_bt.
                    hashSoct_old.Add(row["stt_rec_bt"].ToString().Trim(), row);
                }
            }
        }

        #endregion

        /// <summary>
        /// Ticking locks both fields and reassigns rows in restore mode. Unticking refetches a
        /// fresh first number, unlocks both fields, and reassigns new numbers to every row.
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
                txtso_ct1.Text = GetNewSoct(txtMa_qs.Text);
                txtMa_qs.IsReadOnly = false;
                txtso_ct1.IsReadOnly = false;

                CheckSoct();
            }
        }
    }
}
