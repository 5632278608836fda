/*
 * Filter dialog that collects the periods, year, unit, allocation entry number, voucher book and
 * voucher number before an allocation run. On load it restores the last periods from the M_THANG1
 * and M_THANG2 system variables and fills the unit. DateChanged computes the period-end voucher
 * date and the voucher-book lookup filter, and runs again whenever the year or a period changes.
 * ConfirmGridView_OnOk checks the inputs in a fixed order, querying the database for the entry
 * number and for duplicate voucher numbers. Only when every check passes does it save the periods,
 * set isOk and hide the window.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using JalroTra;
using Infragistics.Windows.Editors;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;

namespace COVVPBCPK
{
    public partial class PBCPK_tbLoc : JalroTra.Form
    {
        /// <summary>
        /// Stays false unless ConfirmGridView_OnOk passes every check; nothing here resets it
        /// afterwards.
        /// </summary>
        public Boolean isOk = false;
        /// <summary>
        /// Written by two paths: OnOk stores the first day of period 1 here, and DateChanged stores
        /// the end of period 2.
        /// </summary>
        private DateTime _ngay_ct2;

        public PBCPK_tbLoc()
        {
            InitializeComponent();
       }
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            DataTable dataSource = this.DataContext as DataTable;
            int ky1 = (int)txtPeriod1.nValue;
            int ky2 = (int)txtPeriod2.nValue;
            int nam1 = (int)txtYear1.nValue;
            // TryParse overwrites the nValue read above; if the text is not an integer, nam1
            // becomes 0, the DateTime built below throws, and the catch reports an invalid period.
            int.TryParse(txtYear1.Value.ToString(), out nam1);
            try
            {
                // Periods are months, so only 1 to 12 pass; each failure focuses the offending box
                // and leaves the dialog open.
                if (ky1 <= 0 || ky1 > 12)
                {
                    ExMessageBox.Show(2325, StartupBase.SysObj, "Kỳ từ 1 đến 12!");
                    txtPeriod1.Focus(); return;
                }
                if (ky2 <= 0 || ky2 > 12)
                {
                    ExMessageBox.Show(2325, StartupBase.SysObj, "Kỳ từ 1 đến 12!");
                    txtPeriod2.Focus(); return;
                }

                // Start of period 1, e.g. ky1 = 3 gives day 1 of month 3 in nam1; it is used only
                // for the locked-books check below.
                _ngay_ct2 = new DateTime(nam1, ky1, 1);
            }
            catch (Exception)
            {
                ExMessageBox.Show(2330, StartupBase.SysObj, "Kỳ không hợp lệ!");
                txtPeriod1.Focus(); return;
            }

            // Periods starting before StartUp.M_NGAY_DONG_SO are refused.
            if (_ngay_ct2 < StartUp.M_NGAY_DONG_SO)
            {
                ExMessageBox.Show(2340, StartupBase.SysObj, "Số liệu đã khóa sổ không thể phân bổ!");
                txtYear1.Focus();
                return;
            }

                    // From here the checks form an else-if chain: each failure shows a message and
                    // focuses its field, and only the innermost branch accepts the dialog.
                    if (!txtMa_dvcs.CheckLostFocus())
                    {
                        ExMessageBox.Show(2341, StartupBase.SysObj, "Chưa vào mã đơn vị cơ sở!");
                        txtMa_dvcs.IsFocus = true;
                    }
                    else if (string.IsNullOrEmpty(txtstt.Text.Trim()))
                    {
                        ExMessageBox.Show(2342, StartupBase.SysObj, "Chưa vào số thứ tự bút toán phân bổ!");
                        txtstt.IsFocus = true;
                    }
                    else
                    {
                        // Parse relies on txtstt_PreviewTextInput having blocked non-digit
                        // keystrokes; the number must then exist in v_dmbtpbvv.
                        int stt_bt = int.Parse(txtstt.Text.Trim());
                        string chksql = "select stt from v_dmbtpbvv where stt=" + stt_bt ;
                        var cmdchk = new SqlCommand(chksql);
                        var ds = Sql.ExcuteReader(cmdchk);
                        if (ds.Tables[0].DefaultView.Count == 0)
                        { ExMessageBox.Show(23426, StartupBase.SysObj, "Số thứ tự bút toán phân bổ không hợp lệ!");
                        txtstt.IsFocus = true;
                        }
                        else
                        {
                        if (string.IsNullOrEmpty(txtma_qs.Text.Trim()) || !txtma_qs.CheckLostFocus())
                        {
                            ExMessageBox.Show(2343, StartupBase.SysObj, "Chưa vào quyển chứng từ!");
                            txtma_qs.IsFocus = true;
                        }
                        else if (string.IsNullOrEmpty(txtso_ct.Text.Trim()))
                        {
                            ExMessageBox.Show(2344, StartupBase.SysObj, "Chưa vào số chứng từ!");
                            txtso_ct.Focus();
                        }
                        else
                        {
                            // The voucher number is passed as both ends of the range, so
                            // CheckValidSoctArr checks that single number. A 2 from either check
                            // blocks saving, while a 1 asks the user with No as the default. Both
                            // messages show the book's last number from GetLastSoct.
                            int result = IsExistQs(txtma_qs.Text.Trim(), txtso_ct.Text.Trim(), txtso_ct.Text.Trim());
                            if (result == 2 || CheckSoct_Trung(txtso_ct.Text) == 2)
                            {
                                ExMessageBox.Show(470, "Có chứng từ trùng số. Số cuối cùng là: " + "[" + GetLastSoct(txtma_qs.Text).Trim() + "]" + ".", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                txtso_ct.Focus();
                                txtso_ct.SelectAll();
                                return;
                            }
                            else if (result == 1 || CheckSoct_Trung(txtso_ct.Text) == 1)
                            {
                                if (ExMessageBox.Show(465, "Có chứng từ trùng số. Số cuối cùng là: " + "[" + GetLastSoct(txtma_qs.Text).Trim() + "]" + ". Có lưu chứng từ này không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                                {
                                    txtso_ct.Focus();
                                    txtso_ct.SelectAll();
                                    return;
                                }
                            }
                            // Saving ky1 and ky2 as M_THANG1 and M_THANG2 lets the next
                            // FrmPelmetroLoc_Loaded restore them.
                            StartUp.KeyFilter = "";
                            StartupBase.SysObj.SetSysvar("M_THANG1", ky1);
                            StartupBase.SysObj.SetSysvar("M_THANG2", ky2);
                            isOk = true;
                            // Hide rather than Close keeps the window and its entered values
                            // available after OK.
                            this.Hide();
                        }
                        }
                    }
        }

        /// <summary>
        /// Returns the first column of the first row from GetLastSoct; a null value, no row or any
        /// exception yields an empty string.
        /// </summary>
        public string GetLastSoct(string ma_qs)
        {
            try
            {
                string strsql = "EXEC GetLastSoct @ma_qs;";
                var lastCmd = new SqlCommand(strsql);
                lastCmd.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = ma_qs.Trim();
                var dr = Sql.ExcuteReader(lastCmd).Tables[0].Rows[0];
                if (dr[0] != null && dr[0] != DBNull.Value)
                {
                    return dr[0].ToString();
                }
            }
            catch (Exception) { }
            return "";
        }
        /// <summary>
        /// Returns the integer result column of the first row of CheckValidSoctArr; OnOk treats 2
        /// as blocking and 1 as a warning.
        /// </summary>
        int IsExistQs(string ma_qs, string so_ct_min, string so_ct_max)
        {
            string strsql = "exec [dbo].[CheckValidSoctArr] @Ma_qs, @So_ct1, @So_ct2";
            SqlCommand cmd = new SqlCommand(strsql);

            cmd.Parameters.Add("@Ma_qs", SqlDbType.VarChar, 50).Value = ma_qs;
            cmd.Parameters.Add("@So_ct1", SqlDbType.Char).Value = so_ct_min;
            cmd.Parameters.Add("@So_ct2", SqlDbType.Char).Value = so_ct_max;

            DataSet ds = Sql.ExcuteReader(cmd);
            return Sys.Data.ToInt(ds.Tables[0].Rows[0]["result"]);
        }

        /// <summary>
        /// Reloads the book row so its chkso_ct flag is current; with no book row the number counts
        /// as unique.
        /// </summary>
        int CheckSoct_Trung(string so_ct)
        {
            txtma_qs.SearchInit();
            if (txtma_qs.RowResult == null) return 0;
            string chkso_ct = txtma_qs.RowResult["chkso_ct"].ToString();
            string strsql = "select so_ct from covvpbph where so_ct=@so_ct";
            var sql = new SqlCommand(strsql);
            sql.Parameters.Add("@so_ct", SqlDbType.VarChar).Value = so_ct ?? "";
            DataSet ds = Sql.ExcuteReader(sql);
                // Flag 0 never reports a duplicate. Flags 1 and 2 are returned only when covvpbph
                // already has a row with this so_ct, e.g. flag 2 plus one match returns 2.
                if (chkso_ct.Equals("0")) return 0;
                else if (chkso_ct.Equals("1") && ds.Tables[0].Rows.Count >= 1){ return 1; }
                else if (chkso_ct.Equals("2") && ds.Tables[0].Rows.Count >= 1){ return 2; }
                else return 0;
       }

        /// <summary>
        /// Uses the lookup's current Filter as the WHERE clause; only an exactly single matching
        /// book is filled in, together with a new voucher number.
        /// </summary>
        public void Auto_MaQs()
        {
            string strsql = "select * from dmqs where ";
            strsql += txtma_qs.Filter;
            var sql = new SqlCommand(strsql);
            DataSet ds = Sql.ExcuteReader(sql);
            if (ds.Tables[0].Rows.Count == 1)
            {
                txtma_qs.Text = ds.Tables[0].Rows[0]["ma_qs"].ToString();
                txtso_ct.Text = GetNewSoct(StartupBase.SysObj, txtma_qs.Text);
            }
        }
        private void FrmPelmetroLoc_Loaded(object sender, RoutedEventArgs e)
        {
            // Vietnamese shows the bar text passed through Cat_Dau; other languages show bar2.
            Title = StartupBase.M_LAN == "V"
                        ? LorlaNor.SysFunc.Cat_Dau(StartUp.drCommandInfo["bar"].ToString())
                        : StartUp.drCommandInfo["bar2"].ToString();

            var m1 = DateTime.Now.Month;
            var m2 = DateTime.Now.Month;
            // TryParse always writes its out value, so the current-month defaults are replaced, by
            // 0 if the stored variable is not an integer.
            int.TryParse(StartupBase.SysObj.GetSysVar("M_THANG1").ToString(), out m1);
            int.TryParse(StartupBase.SysObj.GetSysVar("M_THANG2").ToString(), out m2);
            txtPeriod1.Value = m1;
            txtPeriod2.Value = m2;
            txtYear1.Value = DateTime.Now.Year;
            txtYear1.Focus();
            txtMa_dvcs.Text = StartupBase.SysObj.M_ma_dvcs;
            txtMa_dvcs.SearchInit();
            // Called directly with nulls to fill the unit name label; the handler uses neither
            // argument.
            txtMa_dvcs_PreviewLostKeyboardFocus(null, null);
 
            // Runs before DateChanged, so it sees whatever Filter txtma_qs holds at this point.
            Auto_MaQs();

            DateChanged();
        }


        protected override bool IsEnterToPassObject(object sender)
        {
            if (sender is XamComboEditor) return (true);
            return base.IsEnterToPassObject(sender);
        }

        private void GetQS()
        {

        }

        /// <summary>
        /// Derives the voucher date from period 2 and the year, then rebuilds the book filter with
        /// that date.
        /// </summary>
        private void DateChanged()
        {
            DataTable dataSource = this.DataContext as DataTable;
            int ky = (int)txtPeriod2.nValue;
            int nam = (int)txtYear1.nValue;

            // Out-of-range input leaves the previous date and filter in place.
            if (ky <= 0 || ky > 12 || nam < 1900) return;
            // Cleared first so that if EndOfPeriod throws, the voucher date shows empty instead of
            // a stale value.
            txtNgay_ct.Value = null;
            try
            {
                _ngay_ct2 = LorlaNor.NgayTC.EndOfPeriod(nam, ky);
                txtNgay_ct.Value = _ngay_ct2;
                // A book qualifies when ma_cts contains PK9, status is 1, and ngay_qs1 is on or
                // before the period end written as yyyyMMdd. It also needs either no dmuserqs row
                // joined to a v_dmqs book, or one such row for the current user id.
                txtma_qs.Filter="ma_cts like '%PK9%' and status=1 \r\n                                        AND ((NOT EXISTS(SELECT 1 FROM dmuserqs INNER JOIN v_dmqs on dmuserqs.ma_qs=v_dmqs.ma_qs) \r\n                                        OR EXISTS (SELECT dmuserqs.ma_qs FROM dmuserqs INNER JOIN v_dmqs on dmuserqs.ma_qs=v_dmqs.ma_qs \r\n                                        AND dmuserqs.[user_id] = " + StartUp.M_User_Id + "))) AND ngay_qs1 <= '" + _ngay_ct2.ToString("yyyyMMdd")+ "'";
            }
            catch (Exception) { }
        }

        private void txtGotFocus(object sender, RoutedEventArgs e)
        {
            (sender as XamMaskedEditor).SelectAll();
        }

        /// <summary>
        /// An emptied box falls back to the first character of its input mask.
        /// </summary>
        private void txtDk_cl_LostFocus(object sender, RoutedEventArgs e)
        {
            MaskedTextBox status = sender as MaskedTextBox;
            if (status.Text.Trim() == "")
                status.Text = status.InputMask.Substring(0, 1);
        }

        private void txtTinh_giatb_LostFocus(object sender, RoutedEventArgs e)
        {
            MaskedTextBox status = sender as MaskedTextBox;
            if (status.Text.Trim() == "")
                status.Text = status.InputMask.Substring(0, 1);
        }

        private void txtSo_the_ts_LostFocus(object sender, RoutedEventArgs e)
        {
            AutoCompleteTextBox txt = sender as AutoCompleteTextBox;

            if (txt.RowResult != null)
            {
            }
        }

        private void txtNamKy_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as NumericTextBox).SelectAll();
        }


        /// <summary>
        /// Any change of year or period recomputes the voucher date and the book filter.
        /// </summary>
        private void txtNamKy_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            DateChanged();
            GetQS();
        }

        /// <summary>
        /// Shows the unit name in the current language, or clears it when no unit row resolved.
        /// </summary>
        private void txtMa_dvcs_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtMa_dvcs.RowResult == null) lbtenMa_dvcs.Text = "";
            else
            {
                if (StartupBase.M_LAN == "V") lbtenMa_dvcs.Text = txtMa_dvcs.RowResult["ten_dvcs"].ToString();
                else lbtenMa_dvcs.Text = txtMa_dvcs.RowResult["ten_dvcs2"].ToString();
            }
            GetQS();
        }

        private void txtstt_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtstt.RowResult == null) lbtenbt.Text = "";
            else lbtenbt.Text = txtstt.RowResult["ten_bt"].ToString();
            GetQS();
        }

        /// <summary>
        /// Proposes a number only when the book resolved and the number box is blank, so a typed
        /// number is never overwritten.
        /// </summary>
        private void txtma_qs_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtma_qs.RowResult != null && string.IsNullOrEmpty(txtso_ct.Text.Trim()))
                txtso_ct.Text = GetNewSoct(StartupBase.SysObj, txtma_qs.Text);
        }

        /// <summary>
        /// In the first row, column 0 is a format string and column 1 the next number, e.g. format
        /// {0:0000} with 12 gives 0012. A missing row or value, or a logged error, returns an empty
        /// string.
        /// </summary>
        private string GetNewSoct(SysLib.SysObject SysObj, string ma_qs)
        {
            try
            {
                DataTable tbl = LorlaNor.SysFunc.GetNewSoct(ma_qs);
                if (tbl.Rows.Count > 0)
                {
                    DataRow dr = tbl.Rows[0];
                    if (dr[1] != null && dr[1] != DBNull.Value)
                    {
                        string str1 = dr[1].ToString();
                        return string.Format(dr[0].ToString(), Convert.ToDouble(str1));
                    }
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
            return "";
        }

        /// <summary>
        /// Rejects any typed text containing a non-digit, which keeps the entry number parseable in
        /// OnOk.
        /// </summary>
        private void txtstt_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            char[] s = e.Text.ToCharArray();
            e.Handled = s.Any(x => char.IsDigit(x) == false);
        }
        
    }
}
