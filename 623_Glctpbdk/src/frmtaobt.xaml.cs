/*
 * Assigns a book code (ma_qs) and a run of consecutive voucher numbers to the rows in Rows.
 * Form_Loaded caches the rows that already have a stt_rec in hashSoct_old, keyed by stt_rec_bt.
 * Picking a book proposes the next number through GetNewSoct. CheckSoct then parses the book's
 * format into prefix, number and suffix, writes a number into each row and shows the last one in
 * txtso_ct2. The OK handler checks the book, the number range (CheckSoctValid) and duplicates
 * (CheckSoct_Trung) before closing with DialogResult true. The chk_sdsoct_old box lets cached rows
 * keep their earlier book and number.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Infragistics.Windows.DataPresenter;

using System.Data.SqlClient;

using JalroTra;
using SmVoucherLib;

using System.Data;
using System.Collections;


namespace Glctpbdk
{
    /// <summary>
    /// Interaction logic for frmtaobt.xaml
    /// </summary>
    public partial class FrmTaobt : JalroTra.Form
    {
        private DataRowView[] _rows;

        public DataRowView[] Rows
        {
            get { return _rows; }
            set { _rows = value; }
        }

        /// <summary>
        /// Maps stt_rec_bt to a snapshot DataRow holding that row's ma_qs and so_ct as they were on
        /// load.
        /// </summary>
        private Hashtable hashSoct_old;

        /// <summary>
        /// Composite format read from dmqs.transform, e.g. "AB{0:0000}/X", where the text before
        /// '{' is the prefix and the text after '}' is the suffix.
        /// </summary>
        private string _so_ct_format;
      
        /// <summary>
        /// Numeric part of the first number; row j gets _so_ct_num + j.
        /// </summary>
        private double _so_ct_num;
       
        /// <summary>
        /// Width for PadLeft on numbers written to rows; 0 leaves them unpadded.
        /// </summary>
        private int _so_ct_length;

        public string So_ct_format
        {
            get { return _so_ct_format; }
            set { _so_ct_format = value; }
        }

        public double So_ct_num
        {
            get { return _so_ct_num; }
            set { _so_ct_num = value; }
        }

        public int So_ct_length
        {
            get { return _so_ct_length; }
            set { _so_ct_length = value; }
        }

        #region Khoi dong - Ket thuc
        /// <summary>
        /// Set by the caller; the keep-old-number box can only be made visible when this is true
        /// and the book's chkso_ct is 2.
        /// </summary>
        public bool _visibleChk_sdsoct_old = false;
        public FrmTaobt()
        {
            InitializeComponent();
            // Limits typing to the database width of so_ct.
            txtso_ct1.MaxLength = StartupBase.SysObj.GetDatabaseFieldLength("so_ct");
        }

        /// <summary>
        /// Checks run in order, and each failure shows a message, focuses the field and returns
        /// with the dialog still open.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            FormTrans oFormTrans = this.Owner as FormTrans;
            
            if (String.IsNullOrEmpty(txtMa_qs.Text.Trim()) || !txtMa_qs.CheckLostFocus())
            {
                ExMessageBox.Show(697, StartupBase.SysObj, "Chưa vào mã quyển sổ", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMa_qs.IsFocus = true;
                return;
            }
            // The number is required only while the keep-old box is unchecked; IsChecked null also
            // skips this check.
            if (String.IsNullOrEmpty(txtso_ct1.Text.Trim()) && !chk_sdsoct_old.IsChecked==true)
            {
                ExMessageBox.Show(698, StartupBase.SysObj, "Chưa vào số chứng từ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtso_ct1.Focus();
                return;
            }

            if (!CheckSoctValid()&& !chk_sdsoct_old.IsChecked==true)
            {
                ExMessageBox.Show(898, StartupBase.SysObj, "Số chứng từ không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtso_ct1.Focus();
                return;
            }

            int oAskDuplicate_so_ct1 = 0;
            // Result 1 asks with No as default; result 2 blocks unless old numbers are kept.
            int oDuplicate_so_ct1 = CheckSoct_Trung(txtso_ct1.Text);
            if (oDuplicate_so_ct1 == 1)
            {
                if (ExMessageBox.Show(699, StartupBase.SysObj, "Số chứng từ đã tồn tại. Có lưu chứng từ này không?", "Xac nhan nhap lieu",
                    MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                {
                    oAskDuplicate_so_ct1 = 1;
                    txtso_ct1.Focus();
                    return;
                }
            }
            
            if (oDuplicate_so_ct1 == 2&& !chk_sdsoct_old.IsChecked==true)
            {
                ExMessageBox.Show(694, StartupBase.SysObj, "Số chứng từ đã tồn tại.", "Xac nhan nhap lieu",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                oAskDuplicate_so_ct1 = 1;
                txtso_ct1.Focus();
                return;
            }

            int oDuplicate_so_ct2 = CheckSoct_Trung(txtso_ct2.Text);
            // When old numbers are kept, a blocking duplicate on the last number is turned into a
            // question instead.
            if(chk_sdsoct_old.IsChecked==true&& oDuplicate_so_ct2==2) oDuplicate_so_ct2=1;
            if (oDuplicate_so_ct2 == 1)
            {
                if (ExMessageBox.Show(699, StartupBase.SysObj, "Số chứng từ đã tồn tại. Có lưu chứng từ này không?", "Xac nhan nhap lieu",
                    MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                {
                    txtso_ct2.Focus();
                    return;
                }
            }

            if (oDuplicate_so_ct2 == 2)
            {
                ExMessageBox.Show(695, StartupBase.SysObj, "Số chứng từ đã tồn tại.", "Xac nhan nhap lieu",
                MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtso_ct2.Focus();
                return;
            }

            IsCancel = false;
            // Setting DialogResult closes the dialog and reports success to the owner.
            this.DialogResult = true;
        }      

        private void txtMa_qs_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            int chkso_ct = 0;
            // TryParse leaves chkso_ct at 0 for a blank or non-numeric value.
            int.TryParse(txtMa_qs.RowResult["chkso_ct"].ToString().Trim(), out chkso_ct);
            if(chkso_ct==2 && _visibleChk_sdsoct_old) chk_sdsoct_old.Visibility = Visibility.Visible;
            else chk_sdsoct_old.Visibility = Visibility.Collapsed;
            
            // When focus goes to the OK button the current text is left as typed; otherwise a new
            // first number is proposed.
            if (e.NewFocus != GrdOkCancel.pnlButton.btnOk && chk_sdsoct_old.IsChecked == false)
                txtso_ct1.Text = GetNewSoct(txtMa_qs.Text);


        }

        public String GetNewSoct(String ma_qs)
        {
            // Option 1 reads the book's transform and last number + 1 straight from dmqs; any
            // other value asks the GetNewSoct procedure. Either way column 0 is the format and
            // column 1 the number.
            int isautocreate=System.Convert.ToInt16(StartupBase.SysObj.GetOption("M_AUTO_SOCT").ToString());
            String sql;
            switch(isautocreate)
            {
                case 1:
                    sql = "SELECT transform, so_ct + 1 as so_ct FROM dmqs WHERE ma_qs = @ma_qs";
                    break;
                default:
                    sql = "EXEC  [GetNewSoct] @ma_qs";
                    break;
            }

            SqlCommand oCmd = new SqlCommand(sql);
            oCmd.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = ma_qs.Trim();
            DataTable dt = StartupBase.SysObj.ExcuteReader(oCmd).Tables[0];
            if(dt.Rows.Count>0)
            {
                DataRow dr=dt.Rows[0];
                if (dr[1] != null && dr[1] != DBNull.Value)
                {
                    String so_ct = dr[1].ToString();
                      // E.g. transform "AB{0:0000}" with stored so_ct 41 gives 42 and returns
                      // "AB0042"; no row or a null number returns "".
                      return String.Format(dr[0].ToString(),System.Convert.ToDouble(so_ct));
              }
           }
            return "";


        }

        private void txtso_ct1_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            CheckSoct();
        }

        private bool CheckSoct()
        {
           // With old numbers kept, the first number is always regenerated rather than taken from
           // the box.
           if(chk_sdsoct_old.IsChecked==true) txtso_ct1.Text=GetNewSoct(txtMa_qs.Text);
            
            string ma_qs = txtMa_qs.Text.Trim();
            // The unpadded text is kept for parsing, while the box itself is left-padded to
            // So_ct_length.
            string so_ct = txtso_ct1.Text.Trim();
            txtso_ct1.Text = txtso_ct1.Text.Trim().PadLeft(So_ct_length);
            int chkso_ct=0;
            int.TryParse(txtMa_qs.RowResult["chkso_ct"].ToString().Trim(), out chkso_ct);
            int isautocreate=System.Convert.ToInt16(BindingSysObj.GetOption("M_AUTO_SOCT").ToString());
            String sql;
            switch(isautocreate)
            {
                case 1:
                    sql = "SELECT transform, so_ct + 1 as so_ct FROM dmqs WHERE ma_qs = @ma_qs";
                    break;
                default:
                    sql = "EXEC  [GetNewSoct] @ma_qs";
                    break;
            }
            SqlCommand oCmd = new SqlCommand(sql);
            oCmd.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = ma_qs.Trim();
            DataTable dt = BindingSysObj.ExcuteReader(oCmd).Tables[0];
            if (dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];
                if (dr[1] != null && dr[1] != DBNull.Value)
                {
                    try
                    {
                        _so_ct_format = dr[0].ToString().Trim();
                        int p_prefix = _so_ct_format.IndexOf('{');
                        // With no '{', IndexOf gives -1 and Substring throws; the catch turns that
                        // into false.
                        string prefix = _so_ct_format.Substring(0, p_prefix);
                        int p_suffix = _so_ct_format.IndexOf('}');

                        string suffix = "";
                        if (p_suffix + 1 <= _so_ct_format.Length)
                            suffix = _so_ct_format.Substring(p_suffix + 1, _so_ct_format.Length - p_suffix - 1);
                        else return false;

                        // E.g. "AB0042/X" with format "AB{0:0000}/X" is stripped to "0042", giving
                        // _so_ct_num 42.
                        string scrapso_ct=so_ct;
                        if (prefix != "")
                        {
                            if (so_ct.StartsWith(prefix))
                                scrapso_ct = scrapso_ct.Substring(prefix.Length);
                            else return false;
                        }

                        if (suffix != "")
                        {
                            if (so_ct.EndsWith(suffix) && scrapso_ct.Length > suffix.Length)
                                scrapso_ct = scrapso_ct.Substring(0, scrapso_ct.Length - suffix.Length);
                            else return false;
                        }

                        _so_ct_num = System.Convert.ToDouble(scrapso_ct);
                        if (_rows != null && _rows.Length > 0)
                        {
                            string new_so_ct = scrapso_ct;
                            int j = 0;
                            for (int i = 0; i < _rows.Length; i++)
                            {
                                // A row keeps its earlier values only if old numbers are kept, the
                                // book's chkso_ct is 2, its stt_rec is not blank, it is in the
                                // cache and its ma_qs equals the chosen book; such rows use up no
                                // number.
                                if(chk_sdsoct_old.IsChecked==true && chkso_ct==2 && !String.IsNullOrEmpty(_rows[i]["stt_rec"].ToString().Trim()))
                                {
                                    DataRow drs=hashSoct_old[_rows[i]["stt_rec_bt"].ToString().Trim()] as DataRow;
                                    if(drs!=null && _rows[i]["ma_qs"].ToString().Trim()==txtMa_qs.Text.Trim())
                                    {
                                        _rows[i]["ma_qs"]=drs["ma_qs"];
                                        _rows[i]["so_ct"]=drs["so_ct"];
                                        continue;
                                    }
                                }

                                // j counts only the rows that got a new number, e.g. start 42 with
                                // the middle of three rows kept gives 42, old value, 43.
                                new_so_ct = string.Format(_so_ct_format, _so_ct_num + j);
                                new_so_ct = new_so_ct.Trim().PadLeft(_so_ct_length);
                                DataRowView drv=_rows[i];
                                drv["ma_qs"] = txtMa_qs.Text.Trim();
                                drv["so_ct"] = new_so_ct;
                                j++;
                            }

                            // The last assigned number is shown as the end of the run.
                            txtso_ct2.Text = new_so_ct;
                            if(j==0)
                            {
                                // If every row kept its old number, both boxes are cleared.
                                txtso_ct1.Text=String.Empty;
                                txtso_ct2.Text=String.Empty;
                            }
                        }
                    }
                    catch (Exception)
                    {
                       return false;
                    }
                }
            }
            // Also true when the book has no dmqs row or a null number; then nothing is changed.
            return true;
        }

        // 0: Khong trung
        // 1: Trung, van chap nhan
        // 2: Trung, khong chap nhan 
        private int CheckSoct_Trung(string so_ct)
        {
            FormTrans oFormTrans = this.Owner as FormTrans;
            // SearchInit refreshes the book lookup so RowResult reflects the current code before
            // chkso_ct is read.
            txtMa_qs.SearchInit();
            string chkso_ct = txtMa_qs.RowResult["chkso_ct"].ToString();
            // Policy "0" skips the lookup; any policy other than "1" or "2" also ends as 0.
            if(chkso_ct.Equals("0")) return 0;  
            string sql = "select so_ct from dmqssoct where ma_qs = @ma_qs AND so_ct=@so_ct";
            SqlCommand oCmd = new SqlCommand(sql);
            oCmd.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = txtMa_qs.Text.Trim();
            // A null number is sent as DBNull, which matches no row with "=".
            oCmd.Parameters.Add("@so_ct", SqlDbType.VarChar).Value = (object)so_ct ?? DBNull.Value;
            DataSet oDs = StartupBase.SysObj.ExcuteReader(oCmd);
            if (chkso_ct.Equals("1") && oDs.Tables[0].Rows.Count >= 1) return 1;
            else if (chkso_ct.Equals("2") && oDs.Tables[0].Rows.Count >= 1) return 2; else return 0;
        }

        private bool CheckSoctValid()
        {
            string ma_qs = txtMa_qs.Text.Trim();
            // so_ct1 and so_ct2 give the book's allowed number range, with both ends inclusive.
            string sql = "SELECT transform, so_ct1, so_ct2 FROM dmqs WHERE ma_qs = @ma_qs";
            SqlCommand oCmd = new SqlCommand(sql);
            oCmd.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = ma_qs.Trim();
            DataTable dt = BindingSysObj.ExcuteReader(oCmd).Tables[0];
            if (dt.Rows.Count == 0) return false;
            DataRow dr = dt.Rows[0];
            if (dr[1] != null && dr[1] != DBNull.Value)
            {
                try
                {
                    _so_ct_format = dr[0].ToString().Trim();
                    int p_prefix = _so_ct_format.IndexOf('{');
                    string prefix = _so_ct_format.Substring(0, p_prefix);
                    int p_suffix = _so_ct_format.IndexOf('}');

                    string suffix = "";
                    if (p_suffix + 1 <= _so_ct_format.Length)
                        suffix = _so_ct_format.Substring(p_suffix + 1, _so_ct_format.Length - p_suffix - 1);
                    else return false;

                   
                    string ct1 = txtso_ct1.Text.Trim();
                    string ct2 = txtso_ct2.Text.Trim();

                   
                    string ss1 = dr["so_ct1"].ToString().Trim();
                    string ss2 = dr["so_ct2"].ToString().Trim();

                    // A number whose prefix or suffix does not match comes back as 0, so it fails
                    // any range starting at 1. E.g. with range 1..500, "AB0042" passes and
                    // "AB0600" fails.
                    double num1 = GetSoNum(ct1, prefix, suffix);
                    double num2 = GetSoNum(ct2, prefix, suffix);
                    double numss1 = Convert.ToDouble(ss1);
                    double numss2 = Convert.ToDouble(ss2);

                    
                    if (num1 < numss1 || num1 > numss2)
                        return false;
                    if (num2 < numss1 || num2 > numss2)
                        return false;
                }
                catch (Exception)
                {
                   // A missing range end, a malformed format or a non-numeric part all count as
                   // invalid.
                   return false;
                }
            }
            else return false;
            return true;
        }
        private double GetSoNum(string so_ct, string prefix, string suffix)
        {
            string new_so_ct = so_ct;
            if (prefix != "")
            {
                if (so_ct.StartsWith(prefix))
                    new_so_ct = new_so_ct.Substring(prefix.Length);
                else return 0;
            }
            if (suffix != "")
            {
                // The suffix is checked against the full text, but removed from the text that has
                // already lost its prefix.
                if (so_ct.EndsWith(suffix) && new_so_ct.Length > suffix.Length)
                    new_so_ct = new_so_ct.Substring(0, new_so_ct.Length - suffix.Length);
                else return 0;
            }
            double num = Convert.ToDouble(new_so_ct);
            return num;
        }
        #endregion
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Offers active books whose ma_cts contains PK2 and that are either unrestricted in
            // dmuserqs or assigned to the current user.
            txtMa_qs.Filter = @"ma_cts like '%PK2%' and status=1 
                                        AND ((NOT EXISTS(SELECT 1 FROM dmuserqs WHERE v_dmqs.ma_qs = dmuserqs.ma_qs) 
                                        OR EXISTS (SELECT ma_qs FROM dmuserqs WHERE v_dmqs.ma_qs = dmuserqs.ma_qs 
                                        AND [user_id] = " + StartUp.M_User_Id + @")))";
            txtMa_qs.IsFocus = true;
            int chkso_ct = 0;
            // chkso_ct is read only when a book code is already filled in.
            if(!String.IsNullOrEmpty(txtMa_qs.Text.Trim())) int.TryParse(txtMa_qs.RowResult["chkso_ct"].ToString().Trim(), out chkso_ct);
            if(_visibleChk_sdsoct_old && chkso_ct==2) chk_sdsoct_old.Visibility = Visibility.Visible;
            // Rows must be non-empty. The whole view is copied before any renumbering, so the
            // cache keeps the values from before this dialog changed them.
            DataTable odt = Rows[0].DataView.ToTable().Copy();
            hashSoct_old=new Hashtable();
            foreach (DataRow item in odt.Rows)
            {
              if(!String.IsNullOrEmpty(item["stt_rec"].ToString().Trim()))
                    hashSoct_old.Add(item["stt_rec_bt"].ToString().Trim(), item);  
            }
        }

        private void chk_sdsoct_old_Click(object sender, RoutedEventArgs e)
        {
             // Checking the box locks the book and first number and renumbers, with CheckSoct
             // regenerating the first number itself. Unchecking proposes a fresh first number,
             // unlocks both boxes and renumbers every row.
             if (chk_sdsoct_old.IsChecked==true)
                {
                    txtMa_qs.IsReadOnly = true;
                    txtso_ct1.IsReadOnly = true;
                    CheckSoct();
                }
                else
                {
                    txtso_ct1.Text=GetNewSoct(txtMa_qs.Text);
                    txtMa_qs.IsReadOnly = false;
                    txtso_ct1.IsReadOnly = false;
                    CheckSoct();
                }
        }

    }
}
