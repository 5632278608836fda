#pragma warning disable 1591

using System;
using System.Windows;

namespace Glgsdmctgs {
    
    
    /// <summary>
    /// GlgsdmctgsF5
    /// </summary>
    public partial class GlgsdmctgsF5 : JalroTra.Form {

        public bool IsEditMode {
            get {
                return (bool)GetValue(IsEditModeProperty);
            }
            set {
                SetValue(IsEditModeProperty, value);
            }
        }

        public static readonly System.Windows.DependencyProperty IsEditModeProperty = System.Windows.DependencyProperty.Register("IsEditMode", typeof(bool), typeof(GlgsdmctgsF5)
                    , new System.Windows.UIPropertyMetadata(default(bool)));

        /// <summary>
        /// Set to true only in the OK handler, after CheckValid succeeds.
        /// </summary>
        bool bIsOK = false;

        public GlgsdmctgsF5()
            : base() {
            InitializeComponent();
        }


        /// <summary>
        /// Returns true only when OK passed validation. Closing the dialog any other way returns
        /// false.
        /// </summary>
        public bool ShowDialog() {
            base.ShowDialog();
            return this.bIsOK;
        }

        void this_Loaded(object sender, System.Windows.RoutedEventArgs e) {
            // The posting date gets focus first, because its LostFocus fills the end date.
            this.txtNgay_lo.Focus();
        }

        void ConfirmGridView_OnOk(object sender, System.Windows.RoutedEventArgs e) {
            if (CheckValid()) {
                this.bIsOK = true;
                this.Close();
            }
        }

        #region CheckValid
        private bool CheckValid() {
            bool flag = true;
            // Expects a DataTable with at least one row holding the ngay_lo, ngay_ct1 and ngay_ct2
            // columns.
            System.Data.DataTable dt = this.DataContext as System.Data.DataTable;
            // Kiểm tra lỗi
            // Ngày ghi sổ
            object ngay_lo = dt.Rows[0]["ngay_lo"];
            // The bound row value is checked first. IsValueValid then catches text in the box that
            // does not parse as a date.
            if (flag && (ngay_lo == null || ngay_lo is System.DBNull || ngay_lo.ToString() == "")) {
                JalroTra.ExMessageBox.Show(920, JalroTra.StartupBase.SysObj, "Ngày ghi sổ không hợp lệ!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                flag = false;
                this.txtNgay_lo.Focus();
                return false;
            }
            else if (flag && this.txtNgay_lo.IsValueValid == false) {
                JalroTra.ExMessageBox.Show(925, JalroTra.StartupBase.SysObj, "Ngày ghi sổ không hợp lệ!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                flag = false;
                this.txtNgay_lo.SelectAll();
                this.txtNgay_lo.Focus();
                return false;
            }
            // Ngày chứng từ 1
            object ngay_ct1 = dt.Rows[0]["ngay_ct1"];
            if (flag && (ngay_ct1 == null || ngay_ct1 is System.DBNull || ngay_ct1.ToString() == "")) {
                JalroTra.ExMessageBox.Show(930, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                flag = false;
                this.txtNgay_ct1.Focus();
                return false;
            }
            else if (flag && this.txtNgay_ct1.IsValueValid == false) {
                JalroTra.ExMessageBox.Show(935, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                flag = false;
                this.txtNgay_ct1.SelectAll();
                this.txtNgay_ct1.Focus();
                return false;
            }
            DateTime nt1 = new DateTime();
            // The date is read from the control rather than the row, after both checks have
            // passed.
            if (flag) nt1 = Convert.ToDateTime(this.txtNgay_ct1.Value); 

            // Ngay chứng từ 2
            object ngay_ct2 = dt.Rows[0]["ngay_ct2"];
            if (flag && (ngay_ct2 == null || ngay_ct2 is System.DBNull || ngay_ct2.ToString() == "")) {
                JalroTra.ExMessageBox.Show(945, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                flag = false;
                this.txtNgay_ct2.Focus();
                return false;
            }
            else if (flag && this.txtNgay_ct2.IsValueValid == false) {
                JalroTra.ExMessageBox.Show(950, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                flag = false;
                this.txtNgay_ct2.SelectAll();
                this.txtNgay_ct2.Focus();
                return false;
            }
            DateTime nt2 = new DateTime();
            if (flag) nt2 = Convert.ToDateTime(this.txtNgay_ct2.Value);
            // Equal dates are accepted, so a one-day range is allowed.
            if (flag && nt1 > nt2)
            {
                JalroTra.ExMessageBox.Show(960, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                flag = false;
                this.txtNgay_ct1.Focus();
                return false;
            }
            else if (!LorlaNor.SysFunc.CheckValidNgayKs(JalroTra.StartupBase.SysObj, this.txtNgay_ct1.dValue) || !LorlaNor.SysFunc.CheckValidNgayKs(JalroTra.StartupBase.SysObj, this.txtNgay_ct2.dValue)) {
                JalroTra.ExMessageBox.Show(870, JalroTra.StartupBase.SysObj, "Ngày CTGS phải sau ngày khóa sổ!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                return false;
            }
            return flag;
        }
        #endregion
        private void txtNgay_lo_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty posting date leaves the end date as it was.
            if (this.txtNgay_lo.Value == null || this.txtNgay_lo.Value is System.DBNull)
                return;

            // Adding a day, then a month, then taking the day back gives the last day of a
            // month-end period. For example, 30 Apr becomes 1 May, then 1 Jun, then 31 May. Adding
            // the month first would give 29 May. Mid-month dates work too: 15 Mar gives 15 Apr.
            var dt = (DateTime)this.txtNgay_lo.Value;
            dt = dt.AddDays(1);
            dt = dt.AddMonths(1);
            dt = dt.AddDays(-1);
            this.txtNgay_lo1.Value = dt;

            
        }
    }
}
