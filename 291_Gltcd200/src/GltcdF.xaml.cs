/*
 * A dialog that edits the first row of the DataTable set as its DataContext. On load it fills
 * defaults in Add mode, locks the fields in View mode and shows the row's dau sign in txtThuChi.
 * txtKind_ValueChanged decides which fields the current kind allows. On OK it checks for a
 * duplicate code through a delegate, clears fields the kind does not use, validates the fields and
 * writes dau and audit stamps into the row. ShowDialog then returns whether OK finished. A
 * converter in the same file maps a decimal 1 to true.
 */
using System;
using SmDefine;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using LorlaNor;
using SmErrorLib;
using SmReport4;
using System.Windows.Controls.Primitives;
using DalnoLio;

namespace Gltcd200
{
    public partial class GltcdF : SmReport4.FormFilter
    {
        /// <summary>
        /// Set by the constructor and read only by the audit-stamp step; the other checks read the
        /// Mode property, which is set separately.
        /// </summary>
        private SmDefine.ActionTask mode;
        /// <summary>
        /// Becomes true only after OK passes every check, and ShowDialog returns it.
        /// </summary>
        private bool bResult = false;
        /// <summary>
        /// The ma_so held when the form loaded, so an Edit that keeps the same code skips the
        /// duplicate check.
        /// </summary>
        private string OldCode = "";

        internal delegate bool ValidateCode(string ma_so);
        /// <summary>
        /// Supplied by the caller; a true result means the code already exists, and OK returns
        /// without closing or changing the row.
        /// </summary>
        internal ValidateCode CodeIsExisted;

        public GltcdF(SmDefine.ActionTask mode)
        {
            InitializeComponent();
            this.mode = mode;
        }

        public SmDefine.ActionTask Mode { get; set; }

        public string Kind { get; set; }

        private void FrmGltcdF_Loaded(object sender, RoutedEventArgs e)
        {
            // Expects the DataContext to be a DataTable with at least one row.
            DataRow dr = (DataContext as DataTable).Rows[0];
            OldCode = dr["ma_so"].ToString();
            if (this.Mode == SmDefine.ActionTask.Add)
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
            if (this.Mode == SmDefine.ActionTask.View)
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

            // A positive dau shows as 1, and zero or a negative value shows as 2 (for example, -1
            // gives 2); a null dau clears the field, so the mask default below fills it.
            decimal dau = 1;
            if (dr["dau"] is DBNull == false && dr["dau"] != null)
            {
                dau = (decimal)dr["dau"];
                if (dau > 0)
                    txtThuChi.Text = "1";
                else
                    txtThuChi.Text = "2";
            }
            else
                txtThuChi.Text = "";
               
            // Each empty field takes the first character of its InputMask as its default.
            if (txtThuChi.Text.Trim().Length == 0) 
                txtThuChi.Text = txtThuChi.InputMask.Substring(0, 1);
                                 
            if (txtIn_ck.Text.Trim().Length == 0) 
                txtIn_ck.Text = txtIn_ck.InputMask.Substring(0, 1);

            if (txtBold.Text.Trim().Length == 0)
                txtBold.Text = txtBold.InputMask.Substring(0, 1); 

            // Runs the kind handler once so that field enablement matches the loaded kind.
            txtKind_ValueChanged(null, null);
            this.txtStt.Focus();
        }

        public DataTable ReportDataTemplate { get; set; }
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            DataRow tRow = (DataContext as DataTable).Rows[0];

            // The check runs for Add, or for Edit when ma_so has changed, and only if a
            // CodeIsExisted delegate is set.
            if ((Mode == SmDefine.ActionTask.Add || (Mode == SmDefine.ActionTask.Edit) && OldCode != txtMa_so.Text) && CodeIsExisted != null)
                if (CodeIsExisted(txtMa_so.Text)) 
                    return;

            // Kinds 3 and 4 lose both account fields, kind 4 also loses the formula, and every
            // other kind loses only the formula.
            if (txtKind.Text == "3" || txtKind.Text == "4")
            {
                txtTk_no.Text = "";
                txtTk_co.Text = "";

                if (txtKind.Text == "4")
                    txtCach_tinh.Text = "";
            }
            else
                txtCach_tinh.Text = "";

            // The order number must be present and non-zero; otherwise focus returns to it and the
            // row stays unchanged.
            if (txtStt.Value is DBNull || txtStt.Value == null || txtStt.Value.ToString() == "0")
            {
                ExMessageBox.Show(2345, "Chưa nhập số thứ tự!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtStt.Focus();
                return;
            }

            if (txtKind.Text == "3" && txtCach_tinh.Text.Trim() == "")
            {
                ExMessageBox.Show(2350, "Chưa khai báo công thức!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtCach_tinh.Focus();
                return;
            }

            // A kind 3 formula is checked against a copy of ReportDataTemplate, which leaves the
            // template itself untouched.
            if (txtKind.Text == "3" && !GltcdLoc.CheckNorm(ReportDataTemplate.Copy(), txtCach_tinh.Text,true)) return;

            // Reverses the load mapping: ThuChi 1 stores dau 1, 2 stores -1, and anything else
            // stores DBNull.
            if (txtThuChi.Text.Trim() == "1")
                tRow["dau"] = 1;
            else if (txtThuChi.Text.Trim() == "2")
                tRow["dau"] = -1;
            else
                 tRow["dau"] = DBNull.Value;

            // Add and Copy also stamp the creation date, time and user; every save outside View
            // stamps the last-change fields, with user_id parsed from the first UserInfo row.
            if (mode != SmDefine.ActionTask.View)
            {
                if (mode == SmDefine.ActionTask.Add|| mode ==SmDefine.ActionTask.Copy)
                {
                    tRow["date0"] = System.DateTime.Now.Date;
                    tRow["time0"] = System.DateTime.Now.ToString("HH:mm:ss");
                    tRow["user_id0"] = int.Parse(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
                    tRow["user_name0"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                }
                tRow["date"] = System.DateTime.Now.Date;
                tRow["time"] = System.DateTime.Now.ToString("HH:mm:ss");
                tRow["user_id"] = int.Parse(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
                tRow["user_name"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
             }
            
            bResult = true;
            this.Close();
        }

        /// <summary>
        /// Returns bResult, which stays false when the window closes without a successful OK.
        /// </summary>
        public bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }

        /// <summary>
        /// Every CustomTextBox counts as a control where Enter passes on; other senders fall back
        /// to the base rule.
        /// </summary>
        protected override bool IsEnterToPassObject(object sender)
        {
            if (sender is CustomTextBox) return true;
            return base.IsEnterToPassObject(sender);
        }

        /// <summary>
        /// For kind 2, focus moves to txtCach_tinh; for any other kind it moves to txtTk_no.
        /// </summary>
        private void txtKind_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtKind.Text != "2")
                txtTk_no.IsFocus = true;
            else
                txtCach_tinh.Focus();
        }

        /// <summary>
        /// Kinds 3 and 4 clear thuchi, and kind 1 forces it to 1; other kinds set 1 only when it is
        /// empty. For example, kind 2 enables txtTk_no, txtTk_co and txtThuChi but not
        /// txtCach_tinh.
        /// </summary>
        private void txtKind_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            DataRow row = (DataContext as DataTable).Rows[0];

            if (txtKind.Text == "3" || txtKind.Text == "4")
                row["thuchi"] = DBNull.Value;
            else if (txtKind.Text == "1" || row["thuchi"] == DBNull.Value)
                row["thuchi"] = "1";
            
            txtTk_no.IsEnabled = txtKind.Text != "3" && txtKind.Text != "4";
            txtTk_co.IsEnabled = txtKind.Text != "1" && txtKind.Text != "3" && txtKind.Text != "4";
            txtThuChi.IsEnabled = txtKind.Text != "1" && txtKind.Text != "3" && txtKind.Text != "4";
            txtCach_tinh.IsEnabled = txtKind.Text == "3";
        }
    }
    /// <summary>
    /// Returns true only for a decimal equal to 1 and converts back to 1 or 0; a value that is not
    /// a boxed decimal makes the cast throw.
    /// </summary>
    [System.Windows.Data.ValueConversion(typeof(decimal), typeof(bool))]
    class KhongAmConvertor : System.Windows.Data.IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            decimal result = (decimal)value;
            return result == 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return ((bool)value) ? 1 : 0;
        }

        #endregion
    }
    
}
