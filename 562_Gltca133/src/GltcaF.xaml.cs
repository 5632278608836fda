using System;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using JalroTra;
using System.Windows.Data;
using System.Globalization;
using LorlaNor;
using SmReport;
using SmDefine;

namespace Gltca133
{
    /// <summary>
    /// Interaction logic for GltcaF.xaml
    /// </summary>
    public partial class GltcaF : FormFilter
    {
        /// <summary>
        /// When set, this check runs before a new code or a changed code is saved; a true result
        /// stops the save and leaves the form open.
        /// </summary>
        internal delegate bool ValidateCode(string ma_so);
        internal ValidateCode CodeIsExisted;
        /// <summary>
        /// The constructor mode controls only the audit stamps on OK. The Mode property controls
        /// field reset, read-only state and the duplicate check, so callers set both.
        /// </summary>
        ActionTask mode;
        bool bResult = false;
        string OldCode = "";
        
        public GltcaF(ActionTask mode)
        {
            InitializeComponent();
            this.mode = mode;
        }

        ActionTask actionMode;
        public ActionTask Mode
        {
            set { actionMode = value; }
            get { return actionMode; }
        }   

        string kind;
        public string Kind
        {
            set { kind = value; }
            get { return kind; }
        }

        private void FrmGltcaF_Loaded(object sender, RoutedEventArgs e)
        {
            DataRow rData = ((this.DataContext as DataTable).Rows[0]);
            // This captures the code as loaded, before Insert clears the fields. In Update, the
            // duplicate check runs only when the code differs from this value.
            OldCode = rData["ma_so"].ToString();
            if (Mode == ActionTask.Add)
            {
                txtStt.Text = "";
                txtMa_so.Text = "";
                txtChi_tieu.Text = "";
                txtChi_tieu2.Text = "";
                txtTh_minh.Text = "";
                txtIn_ck.Text = "1";
                txtBold.Text = "0";
                txtKind.Text = "1";
                txtThuChi.Text = "1";
                txtTk_no.Text = "";
                txtTk_co.Text = "";
                txtCach_tinh.Text = "";
            }
            if (Mode == ActionTask.View)
            {
                txtStt.IsReadOnly = true;
                txtMa_so.IsReadOnly = true;
                txtChi_tieu.IsReadOnly = true;
                txtChi_tieu2.IsReadOnly = true;
                txtTh_minh.IsReadOnly = true;
                txtIn_ck.IsReadOnly = true;
                txtBold.IsReadOnly = true;
                txtKind.IsReadOnly = true;
                txtThuChi.IsReadOnly = true;
                txtTk_no.IsReadOnly = true;
                txtTk_co.IsReadOnly = true;
                txtCach_tinh.IsReadOnly = true;
            }

            System.Diagnostics.Debug.WriteLine(rData["dau"], "Dấu");
            decimal dau = 1;
            // A positive sign shows as 1 (receipt), and zero or a negative sign shows as 2
            // (payment). A null sign leaves the field empty, and the mask default below then turns
            // it into 1.
            if (!(rData["dau"] is DBNull) && rData["dau"] != null)
            {
                dau = (decimal)rData["dau"];
                if (dau > 0)
                    txtThuChi.Text = "1";
                else
                    txtThuChi.Text = "2";
            }
            else
             txtThuChi.Text = "";
            

            // Empty flags take the first character of their InputMask: Thu/Chi "12" gives 1, In_ck
            // "10" gives 1 and Bold "01" gives 0.
            if (txtThuChi.Text.Trim().Length == 0)
                txtThuChi.Text = txtThuChi.InputMask.Substring(0, 1);

            if (txtIn_ck.Text.Trim().Length == 0)
                 txtIn_ck.Text = txtIn_ck.InputMask.Substring(0, 1);

            if (txtBold.Text.Trim().Length == 0)
                 txtBold.Text = txtBold.InputMask.Substring(0, 1);

            // This applies the enable rules for the loaded kind. The handler ignores its
            // arguments, so nulls are accepted.
            txtKind_TextChanged(null, null);
            txtStt.Focus();
        }

        DataTable reportDataTemplate;
        public DataTable ReportDataTemplate
        {
            get { return reportDataTemplate; }
            set { reportDataTemplate = value; }
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            DataRow rData = (this.DataContext as DataTable).Rows[0];
            
            if (Mode == ActionTask.Add || (Mode == ActionTask.Edit && OldCode != txtMa_so.Text))
            {
                if (CodeIsExisted != null)
                {
                    if (CodeIsExisted(txtMa_so.Text))
                        return;
                }
            }
            // This runs before validation, so the fields stay cleared even if a later check
            // rejects the save. Kinds 3 and 4 drop both accounts, kind 4 also drops the formula,
            // and kinds 1 and 2 drop the formula.
            if (txtKind.Text == "3" || txtKind.Text == "4")
            {
                txtTk_no.Text = "";
                txtTk_co.Text = "";
                if (txtKind.Text == "4")
                    txtCach_tinh.Text = "";
            }
            else
                txtCach_tinh.Text = "";

            // An empty order number or 0 is rejected.
            if (txtStt.Value is DBNull || txtStt.Value == null || txtStt.Value.ToString() == "0")
            {
                JalroTra.ExMessageBox.Show(2345, StartupBase.SysObj, "Chưa nhập số thứ tự!",
                    StartupBase.SysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtStt.Focus();
                return;
            }

            if (txtKind.Text == "3" && txtCach_tinh.Text.Trim() == "")
            {
                JalroTra.ExMessageBox.Show(2350, StartupBase.SysObj, "Chưa khai báo công thức!",
                    "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtCach_tinh.Focus();
                return;
            }

            // A copy of the template is passed, so the template table itself is never handed to
            // the check. A false result aborts without saving.
            if (txtKind.Text == "3" && !GltcaLoc.CheckNorm(this.ReportDataTemplate.Copy(), txtCach_tinh.Text, true))
                return;

            // This is the reverse of the mapping on load: 1 gives +1, 2 gives -1, and anything
            // else gives null.
            if (txtThuChi.Text.Trim() == "1")
                rData["dau"] = 1;
            else if (txtThuChi.Text.Trim() == "2")
                rData["dau"] = -1;
            else
                rData["dau"] = DBNull.Value;

            if (mode != ActionTask.View)
            {
                // Insert and Copy also stamp the creation fields. Every non-view save refreshes
                // the last-change date, time and user. Int32.Parse throws if user_id is not
                // numeric.
                if (mode == ActionTask.Add || mode == ActionTask.Copy)
                {
                    rData["date0"] = DateTime.Now.Date;
                    rData["time0"] = DateTime.Now.ToString("HH:mm:ss");
                    rData["user_id0"] = Int32.Parse(Convert.ToString(StartupBase.SysObj.UserInfo.Rows[0]["user_id"]));
                }
                rData["date"] = DateTime.Now.Date;
                    rData["time"] = DateTime.Now.ToString("HH:mm:ss");
                    rData["user_id"] = Int32.Parse(Convert.ToString(StartupBase.SysObj.UserInfo.Rows[0]["user_id"]));
                
            }
            // The dialog result is set only here, after all checks pass.
            bResult = true;
            this.Close();
        }

        public bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }

        protected override bool IsEnterToPassObject(object sender)
        {
            if (sender is CustomTextBox)
                return true;
            else
                return base.IsEnterToPassObject(sender);
        }

        private void txtKind_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtKind.Text != "2")
                txtTk_no.IsFocus = true;
            else
                txtCach_tinh.Focus();
        }

        private void txtKind_TextChanged(object sender, TextChangedEventArgs e)
        {
            DataRow rData = (this.DataContext as DataTable).Rows[0];
            // Kinds 3 and 4 have no Thu/Chi. Kind 1 forces it to 1, and kind 2 keeps its value or
            // defaults to 1.
            if (txtKind.Text == "3" || txtKind.Text == "4")
                rData["thuchi"] = DBNull.Value;
            else if (txtKind.Text == "1" || rData["thuchi"] == DBNull.Value)
                rData["thuchi"] = "1";
            
            // The debit account applies to kinds 1 and 2. The credit account and Thu/Chi apply
            // only to kind 2, and the formula only to kind 3.
            txtTk_no.IsEnabled = txtKind.Text != "3" && txtKind.Text != "4";
            txtTk_co.IsEnabled = txtKind.Text != "1" && txtKind.Text != "3" && txtKind.Text != "4";
            
            txtThuChi.IsEnabled = txtKind.Text != "1" && txtKind.Text != "3" && txtKind.Text != "4";
            txtCach_tinh.IsEnabled = txtKind.Text == "3";
        }
    }

    [ValueConversion(typeof(Decimal), typeof(Boolean))]
    class KhongAmConvertor : IValueConverter
    {

        /// <summary>
        /// Only a value of exactly 1 maps to true. The value must be a boxed decimal, or the cast
        /// throws.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Decimal dau = (Decimal)value;
            if (dau == 1)
                return true;
            else
                return false;
        }

        /// <summary>
        /// This returns an int 1 or 0, not a decimal.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((Boolean)value)
                return 1;
            else
                return 0;
        }
    }
}
