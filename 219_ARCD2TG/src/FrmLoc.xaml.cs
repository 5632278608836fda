/*
 * Collects filter input for a report, validates it and hands it to StartUp.CallGridVouchers. On
 * load it prefills txtTk and txtNoCo from StartUp.Parameter and points GridSearch at the v_CT00
 * table. On confirmation, CheckValid runs first. GetStringCondition then joins the text-box
 * filters and GridSearch's own filter into one SQL WHERE fragment. The fields max and min, set by
 * the txtKieuBc text-change handler, bound what txtSokyBc_ValueChanged accepts, while txtKieuBc's
 * lost-focus handler clamps an already entered count. The txtTkDu list can be edited in a modal
 * DanhSachTk window whose strAccounts value is copied back when it closes.
 */
using LorlaNor;
using System;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.Editors;

namespace ARCD2TG
{
    /// <summary>
    /// Xử lý chức năng THÔNG TIN TÌM KIẾM THÔNG TIN: Lọc
    /// </summary>
    public partial class FrmLoc : SmReport.FormFilter
    {
        /// <summary>
        /// Maximum ngay cua cac loai ky hien thi.
        /// </summary>
        private int max = 12;
        /// <summary>
        /// Minimum ngay cua cac loai ky hien thi.
        /// </summary>
        private int min = 1;
        /// <summary>
        /// Cua kiem tra da load du lieu lan dau cua form.
        /// </summary>
        public bool isFirstLoad = true;
        /// <summary>
        /// Introduce form danh sach account.
        /// </summary>
        DanhSachTk oDsTk_du = null;

        /// <summary>
        /// Constructor of FrmLoc.xaml.cs
        /// </summary>
        public FrmLoc()
        {
            // Any exception while building the form is shown in a message box instead of
            // propagating, so construction still completes.
            try
            {
                DalnoLio.BindingErrorTraceListener.SetTrace();

                InitializeComponent();
                LorlaNor.SysFunc.LoadIcon(this);

                BindingSysObj = JalroTra.StartupBase.SysObj;
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Parameter[0] prefills the account box and Parameter[1] overrides the default "1" for
            // txtNoCo; each is read only when the array is long enough, so a null or short array
            // leaves the defaults.
            if (StartUp.Parameter != null && StartUp.Parameter.Length > 0)
                txtTk.Text = StartUp.Parameter[0];
            txtNoCo.Text = "1";
            if (StartUp.Parameter != null && StartUp.Parameter.Length > 1)
                txtNoCo.Text = StartUp.Parameter[1];

            GridSearch.SysObj = JalroTra.StartupBase.SysObj;
            GridSearch.tableList = "v_CT00";
            txtTk.IsFocus = true;
            txtTk.SearchInit();
            // The lost-focus handler is called directly with null arguments to fill lblTen_tk for
            // a prefilled account; it reads only txtTk.RowResult and shows an empty label when
            // that is null.
            txtTk_PreviewLostFocus(txtTk, null);
            // txtKieuBc_TextChanged returns at once when its event argument is null, so this call
            // leaves max and min at their initial 12 and 1 until the user changes txtKieuBc.
            txtKieuBc_TextChanged(txtKieuBc, null);
        }

        /// <summary>
        /// Khi nhấn nút Xem
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                // The form is hidden before the call, not closed. The template value goes through
                // Convert.ToInt16, so cbMauBaoCao2.Value needs a value that conversion accepts.
                Hide();

                string p_Condition = GetStringCondition();
                StartUp.CallGridVouchers(isFirstLoad, TxtStartDateTime.Value, txtKieuBc.Value.ToString(), txtSokyBc.Text.Trim(), txtNoCo.Text.Trim(), p_Condition, Convert.ToInt16(cbMauBaoCao2.Value));
            }
        }

        /// <summary>
        /// Trả về chuỗi điều kiện
        /// </summary>
        /// <returns>string</returns>
        public string GetStringCondition()
        {
            int f_length = BindingSysObj.GetDatabaseFieldLength("so_ct");

            // Starts with 1=1 so each later clause can be appended with a leading and, whichever
            // filters are filled. Example: txtTk "131" with every other box empty gives 1=1 and tk
            // LIKE '131%'. Single quotes in the inputs are doubled so they stay inside the SQL
            // literal.
            string result = "1=1";
            if (!string.IsNullOrEmpty(txtTk.Text))
            {
                result += " and tk LIKE '" + txtTk.Text.Trim().Replace("'", "''") + "%'";
            }
            if (!string.IsNullOrEmpty(txtKh.Text))
            {
                result += " and ma_kh LIKE '" + txtKh.Text.Trim().Replace("'", "''") + "%'";
            }
            if (!string.IsNullOrEmpty(txtTkDu.Text))
            {
                // txtTkDu holds a comma-separated account list that is passed whole to the
                // database function dbo.InList with ',' as separator, together with the trimmed
                // tk_du; a row passes when the function returns 1.
                result += " and  dbo.InList(RTRIM(tk_du), '" + txtTkDu.Text.Trim().Replace("'", "''") + "', ',') = 1";
            }
            if (!string.IsNullOrEmpty(txtMaDVCS.Text))
            {
                result += " and ma_dvcs LIKE '" + txtMaDVCS.Text.Trim().Replace("'", "''") + "%'";
            }

            // _GenerateSQLString has to run before arrStrFilter is read; its first element is
            // appended only when it is non-empty.
            GridSearch._GenerateSQLString();

            if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
            {
                result += " and " + GridSearch.arrStrFilter[0];
            }

            return result;
        }

        private bool CheckValid()
        {
            // Checks run in this order and stop at the first failure, focusing the control
            // concerned: empty account, account rejected by CheckLostFocus, then an invalid start
            // date.
            if (txtTk.Text.Trim() == "")
            {
                JalroTra.ExMessageBox.Show(115, JalroTra.StartupBase.SysObj, "Chưa nhập mã tài khoản!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTk.IsFocus = true;
                return false;
            }
            else if (!txtTk.CheckLostFocus())
            {
                JalroTra.ExMessageBox.Show(120, JalroTra.StartupBase.SysObj, "Tài khoản không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTk.IsFocus = true;
                return false;
            }
            else if (!TxtStartDateTime.IsValueValid)
            {
                JalroTra.ExMessageBox.Show(85, JalroTra.StartupBase.SysObj, "Ngày bắt đầu không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtStartDateTime.Focus();
                return false;
            }
            else if ("".Equals(Convert.ToString(TxtStartDateTime.Value)))
            {
                TxtStartDateTime.Value = LorlaNor.NgayTC.GetStartDate(StartUp.M_NGAY_KY1);
                return true;
            }
            return true;

        }

        private void txtTkDu_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // The label is filled only when the box has text and a lookup row, and is cleared
            // otherwise. Here the language code is trimmed and upper-cased before comparing, so
            // "v" also picks ten_tk.
            if (!string.IsNullOrEmpty(txtTkDu.Text.Trim()) && txtTkDu.RowResult != null)
            {
                //Lay ten cho tai khoan doi ung
                if (JalroTra.StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                {
                    lblTenTkDu.Text = txtTkDu.RowResult["ten_tk"].ToString();
                }else{
                    lblTenTkDu.Text = txtTkDu.RowResult["ten_tk2"].ToString();
                }
            }
            else lblTenTkDu.Text = "";
        }

        private void txtNoCo_LostFocus(object sender, RoutedEventArgs e)
        {
            // An emptied txtNoCo falls back to "1", the same default Form_Loaded sets.
            if (string.IsNullOrEmpty(txtNoCo.Text.Trim().ToString()))
            {
                txtNoCo.Text = "1";
            }
        }

        private void txtKh_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // Shows ten_kh when M_LAN is exactly "V" and ten_kh2 otherwise; with no lookup row the
            // label is cleared.
            lblTen_Kh.Text = txtKh.RowResult == null ? "" : txtKh.RowResult[JalroTra.StartupBase.M_LAN.Equals("V") ? "ten_kh" : "ten_kh2"].ToString();
        }

        private void txtTk_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            lblTen_tk.Text = txtTk.RowResult == null ? "" : txtTk.RowResult[JalroTra.StartupBase.M_LAN.Equals("V") ? "ten_tk" : "ten_tk2"].ToString();
        }

        private void txtKieuBc_LostFocus(object sender, RoutedEventArgs e)
        {

            #region Check ky thieu

            // An empty value falls back to "3".
            if (string.IsNullOrEmpty(txtKieuBc.Text.Trim().ToString()))
            {
                txtKieuBc.Text = "3";
            }

            #endregion

            #region Check ky sai

            // Clamps an entered count to the upper bound of the chosen txtKieuBc value: 1 gives
            // 31, 2 gives 4, 3 gives 12, 4 gives 4, 5 gives 2. For example, txtKieuBc "2" with
            // txtSokyBc 9 sets it to 4. Only the upper bound is enforced here, and other txtKieuBc
            // values leave the count unchanged.
            if (!string.IsNullOrEmpty(txtSokyBc.Text.Trim()))
            {
                if (txtKieuBc.Text.Equals("1") && int.Parse(txtSokyBc.Text.Trim()) > 31)
                    txtSokyBc.Value = 31;
                if (txtKieuBc.Text.Equals("2") && int.Parse(txtSokyBc.Text.Trim()) > 4)
                    txtSokyBc.Value = 4;
                if (txtKieuBc.Text.Equals("3") && int.Parse(txtSokyBc.Text.Trim()) > 12)
                    txtSokyBc.Value = 12;
                if (txtKieuBc.Text.Equals("4") && int.Parse(txtSokyBc.Text.Trim()) > 4)
                    txtSokyBc.Value = 4;
                if (txtKieuBc.Text.Equals("5") && int.Parse(txtSokyBc.Text.Trim()) > 2)
                    txtSokyBc.Value = 2;
            }

            #endregion

        }

        private void txtKieuBc_TextChanged(object sender, RoutedPropertyChangedEventArgs<string> e)
        {
            if (e == null)
                return;

            // Sets the bounds used by txtSokyBc_ValueChanged. The upper bound matches the clamps
            // in txtKieuBc_LostFocus, with "2", "4" and any other value sharing the default of 4;
            // min is 1 in every case.
            switch (e.NewValue)
            {
                case "1":
                    max = 31;
                    min = 1;
                    break;
                case "3":
                    max = 12;
                    min = 1;
                    break;
                case "5":
                    max = 2;
                    min = 1;
                    break;
                default:
                    max = 4;
                    min = 1;
                    break;
            }
        }

        private void txtSokyBc_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selecting all on focus lets a typed number replace the old one rather than extend
            // it.
            txtSokyBc.SelectAll();
        }

        private void txtSokyBc_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (txtSokyBc.Text != "")
            {
                // Khoi tao gia tri ban dau. (chi co 2 ky so nen chi khong chi cho nhap 2 ky so)
                int tmp_iNumMaxInput = int.Parse(txtSokyBc.Text);

                // The value is parsed once before any edit, so both checks test the original
                // number. Above max, a multi-digit entry keeps only its last digit and a single
                // digit is replaced by max. With max 12, typing 45 leaves 5; with max 4, typing 7
                // gives 4.
                if (tmp_iNumMaxInput > max)
                {
                    if (txtSokyBc.Text.Length > 1) 
                        txtSokyBc.Text = txtSokyBc.Text.Substring(txtSokyBc.Text.Length - 1);
                    else
                        txtSokyBc.Text = max.ToString();
                }

                // A value below min, such as 0, becomes min, which is 1 for every txtKieuBc value.
                if (tmp_iNumMaxInput < min)
                {
                    txtSokyBc.Text = min.ToString();
                }
            }
        }

        private void btndstk_du_Click(object sender, RoutedEventArgs e)
        {
            // A new DanhSachTk is created on each click. It is seeded with the current txtTkDu
            // text and language and shown modally, and its Closed handler copies the result back.
            oDsTk_du = new LorlaNor.DanhSachTk();

            oDsTk_du.DisplayLanguage = JalroTra.StartupBase.M_LAN;
            oDsTk_du.BindingSysObj = JalroTra.StartupBase.SysObj;
            oDsTk_du.strAccounts = txtTkDu.Text.Trim();

            //Phuong thuc tao su kien phat sinh sau khi dong form .
            oDsTk_du.Closed += new EventHandler(oDsTk_du_Closed);

            oDsTk_du.ShowDialog();
        }

        /// <summary>
        /// Chuc nang danh cho viec su dung cac gia tri trả về o form danh sách account DanhSachTk.xaml .
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">EventArgs</param>
        void oDsTk_du_Closed(object sender, EventArgs e)
        {
            // Runs whenever the window closes, so txtTkDu takes whatever list the window holds at
            // that moment.
            txtTkDu.Text = oDsTk_du.strAccounts;
        }
    }
}
