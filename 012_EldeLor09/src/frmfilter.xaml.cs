/*
 * Validates the date range, voucher number, ma_qs and hash_code fields and turns them into a where
 * clause for StartUp.CallReport; StartUp reads isFirstLoad and advance back when handling Ctrl+L
 * and Ctrl+R.
 */
using System;

using System.Windows;

using JalroTra;


namespace EldeLor09
{
    public partial class FrmFilter : SmReport.FormFilter
    {
        /// <summary>
        /// Stays true until StartUp's Ctrl+L handler sets it false, after which OK refreshes the
        /// open browse.
        /// </summary>
        public bool isFirstLoad = true;
        /// <summary>
        /// The last where clause built, reused by Ctrl+R.
        /// </summary>
        public string advance="";
        public FrmFilter()
        {
            InitializeComponent();
        }
        private void FrmFilter_Loaded(object sender, RoutedEventArgs e)
        {
            // The search grid looks its values up in StartUp.TableList.
            GridSearch.tableList = StartUp.TableList;
            this.txtngay_ct1.Focus();
        }
        #region Nhap lieu tren Grid
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                // Hidden first because on the first load CallReport blocks inside the browse
                // dialog; layout 0 is always requested here.
                this.Hide();
                advance = GetAdvance();
                StartUp.CallReport(isFirstLoad, 0, advance);
                
            }
        }


        /// <summary>
        /// Both dates must be given together, be valid, and run in order, from no later than to;
        /// ma_qs, if typed, must pass its lookup check. With no dates at all, hash_code becomes
        /// required. For example, filling only the end date fails with message 25.
        /// </summary>
        private bool CheckValid()
        {
            if (this.txtngay_ct1.Value != null && this.txtngay_ct1.Value.ToString() != "")
            {
                if (!this.txtngay_ct1.IsValueValid)
                {
                    JalroTra.ExMessageBox.Show(10, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!");
                    this.txtngay_ct1.Focus();
                    this.txtngay_ct1.SelectAll();
                    return false;
                }

                else if (this.txtngay_ct2.Value == null || this.txtngay_ct2.Value.ToString() == "")
                {
                    JalroTra.ExMessageBox.Show(20, StartupBase.SysObj, "Đến ngày không được rỗng!");
                    this.txtngay_ct2.Focus();
                    return false;
                }
                
            }

            if (this.txtngay_ct2.Value != null && this.txtngay_ct2.Value.ToString() != "")
            {
                if (this.txtngay_ct1.Value == null || this.txtngay_ct1.Value.ToString() == "")
                {
                    JalroTra.ExMessageBox.Show(25, StartupBase.SysObj, "Từ ngày không được rỗng!");
                    this.txtngay_ct1.Focus();
                    return false;
                }
                else if (!this.txtngay_ct2.IsValueValid)
                {
                    JalroTra.ExMessageBox.Show(30, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!");
                    this.txtngay_ct2.Focus();
                    this.txtngay_ct2.SelectAll();
                    return false;
                }
            }

            if (this.txtngay_ct1.Value != null && this.txtngay_ct1.Value.ToString() != "" &&
                this.txtngay_ct2.Value != null  && this.txtngay_ct2.Value.ToString() != "")
            {
                // The casts rely on IsValueValid having accepted both values as dates in the
                // checks above.
                if ((DateTime)this.txtngay_ct1.Value > (DateTime)this.txtngay_ct2.Value)
                {
                    JalroTra.ExMessageBox.Show(35, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!");
                    this.txtngay_ct1.Focus();
                    this.txtngay_ct1.SelectAll();
                    return false;
                }
            }

            if (this.txtma_qs.Text != "" && !this.txtma_qs.CheckLostFocus())
            {
                JalroTra.ExMessageBox.Show(40, StartupBase.SysObj, "Ký hiệu không hợp lệ!");
                this.txtma_qs.IsFocus = true;
                return false;
            }
            // A query with neither dates nor hash_code is refused, even if so_ct is filled.
            if (((this.txtngay_ct1.Value == null) || (this.txtngay_ct1.Value.ToString() == "")) && ((this.txtngay_ct2.Value == null) || (this.txtngay_ct2.Value.ToString() == "")))
            {
                if (this.txthash_code.Text.Trim() == "")
                {
                    JalroTra.ExMessageBox.Show(45, StartupBase.SysObj, "Mã xác thực không đươc rỗng!");
                    this.txthash_code.Focus();
                    this.txthash_code.SelectAll();
                    return false;
                }
            }

            return true;
        }
        #endregion

        #region Lay cac cau lenh Sql 
        /// <summary>
        /// Starts from "where 1=1" so each filter can be appended with " and "; dates are written
        /// as yyyyMMdd, and text is trimmed with single quotes doubled. For example, so_ct "A'1"
        /// and ma_qs "K1" give "where 1=1 and so_ct = 'A''1' and ma_qs = 'K1'".
        /// </summary>
        private string GetAdvance()
        {
            string _value = "where 1=1";
            if (this.txtngay_ct1.Value != null && this.txtngay_ct1.Value.ToString() != "")
                _value = _value + " and ngay_ct >= '" + ((DateTime)this.txtngay_ct1.Value).ToString("yyyyMMdd") + "'";
            if (this.txtngay_ct2.Value != null && this.txtngay_ct2.Value.ToString() != "")
                _value = _value + " and ngay_ct <= '" + ((DateTime)this.txtngay_ct2.Value).ToString("yyyyMMdd") + "'";
            if (this.txtso_ct.Text.Trim() != "")
                _value = _value + " and so_ct = '" + this.txtso_ct.Text.Trim().Replace("'", "''") + "'"; ;
            if (this.txtma_qs.Text.Trim() != "")
                _value = _value + " and ma_qs = '" + this.txtma_qs.Text.Trim().Replace("'", "''") + "'"; ;
            if (this.txthash_code.Text.Trim() != "")
                _value = _value + " and hash_code = '" + this.txthash_code.Text.Trim().Replace("'", "''") + "'"; ;
            return _value;
        }
        #endregion
    }
}
