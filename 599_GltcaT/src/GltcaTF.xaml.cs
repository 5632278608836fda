/*
 * Edits the first row of the DataTable set as DataContext, as an entry form whose behaviour
 * depends on an ActionTask mode. On load it blanks and defaults the boxes for Add, locks them for
 * View, and turns the signed "dau" column into a 1/2 choice. The Kind box decides which columns
 * are nulled or defaulted and which boxes are enabled. OK checks code uniqueness, sequence number
 * and formula, then writes "dau" and audit stamps back, sets bResult and closes, which ShowDialog
 * reports. KhongAmConvertor maps a decimal 1 to true for a binding.
 */
using System;
using System.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Diagnostics;

using JalroTra;
using CustomTextBox = Gltca99T.CustomTextBox;
using SmDefine;
using SmReport;

namespace GltcaT
{
    public partial class GltcaTF : FormFilter
    {
        /// <summary>
        /// Audit stamping in OK reads this constructor value, while loading and the code check read
        /// the Mode property, so the two can differ if Mode is never set.
        /// </summary>
        private SmDefine.ActionTask mode;
        /// <summary>
        /// Stays false unless OK passes every check, so closing the window any other way makes
        /// ShowDialog return false.
        /// </summary>
        bool bResult = false;

        public GltcaTF(SmDefine.ActionTask mode)
        {
            InitializeComponent();
            this.mode = mode;
        }

        internal delegate bool ValidateCode(string ma_so);
        /// <summary>
        /// When set, it is called with the typed code, and a true result stops OK with the form
        /// still open. When null, the uniqueness check is skipped.
        /// </summary>
        internal ValidateCode CodeIsExisted;
        /// <summary>
        /// Captured at load so an Edit only rechecks uniqueness when the user has changed the code.
        /// </summary>
        string OldCode = "";
        SmDefine.ActionTask actionMode;
        public SmDefine.ActionTask Mode
        {
            get { return actionMode; }
            set { actionMode = value; }
        }

        string kind;
        public string Kind
        {
            get { return kind; }
            set { kind = value; }
        }

        private void FrmGltcaTF_Loaded(object sender, RoutedEventArgs e)
        {
            DataTable tbl = DataContext as DataTable;
            // Requires a DataTable DataContext with at least one row; row 0 is the record being
            // edited.
            DataRow r = tbl.Rows[0];
            OldCode = r["ma_so"].ToString();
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
                txtNoCo.Text = "1";
                txtLoai_sd.Text = "1";
                txtKhong_am.Text = "0";
                txtLoai_cn.Text = "0";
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
                txtNoCo.IsReadOnly = true;
                txtLoai_sd.IsReadOnly = true;
                txtKhong_am.IsReadOnly = true;
                txtLoai_cn.IsReadOnly = true;
                txtTk_no.IsReadOnly = true;
                txtTk_co.IsReadOnly = true;
                txtCach_tinh.IsReadOnly = true;
            }
            
            Debug.WriteLine(r["dau"], "Dấu");

            // A positive "dau" shows "1" and zero or negative shows "2". For example, -1 gives
            // "2". A null leaves the box blank for the mask default below. A non-null value must
            // be a boxed decimal for the cast to work.
            decimal dau = 1;
            if (r["dau"] is DBNull || r["dau"] == null)
                txtThuChi.Text = "";
            else
            {
                dau = (decimal)r["dau"];
                if (dau > 0)
                    txtThuChi.Text = "1";
                else
                    txtThuChi.Text = "2";
            }

            // Empty choice boxes take the first character of their InputMask as their default
            // value.
            if (txtThuChi.Text.Trim().Length == 0)
                txtThuChi.Text = txtThuChi.InputMask.Substring(0, 1);

            if (txtIn_ck.Text.Trim().Length == 0)
                txtIn_ck.Text = txtIn_ck.InputMask.Substring(0, 1);

            if (txtBold.Text.Trim().Length == 0)
                txtBold.Text = txtBold.InputMask.Substring(0, 1);
            // Applies the kind rules once for the loaded row, so enabled states and column
            // defaults match before any edit.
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
            DataTable tbl = DataContext as DataTable;
            DataRow r = tbl.Rows[0];

            // Uniqueness matters only for new rows (Add, Copy) or an Edit whose code differs from
            // OldCode.
            if ((Mode == ActionTask.Add || Mode == ActionTask.Copy ||
                (Mode == ActionTask.Edit && OldCode != txtMa_so.Text)) &&
                CodeIsExisted != null)
            {
                if (CodeIsExisted(txtMa_so.Text))
                    return;
            }

            // Kind 3 keeps only the formula and other kinds keep only the accounts. The clearing
            // happens before validation, so it sticks even if a check below fails.
            if (txtKind.Text == "3")
            {
                txtTk_no.Text = "";
                txtTk_co.Text = "";
            }
            else
            {
                txtCach_tinh.Text = "";
            }
            
            // A sequence number that is null or "0" is rejected.
            if (txtStt.Value is DBNull || txtStt.Value == null || txtStt.Value.ToString() == "0")
            {
                ExMessageBox.Show(2345, StartupBase.SysObj, "Chưa nhập số thứ tự!", StartupBase.SysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtStt.Focus();
            }
            else if (txtKind.Text == "3" && txtCach_tinh.Text.Trim() == "")
            {
                ExMessageBox.Show(2350, StartupBase.SysObj, "Chưa khai báo công thức!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtCach_tinh.Focus();
            }
            else
            {
                // CheckNorm gets a copy of ReportDataTemplate, so whatever it does to that table
                // leaves the template untouched. A false result stops OK.
                if (txtKind.Text == "3" && !GltcaTLoc.CheckNorm(ReportDataTemplate.Copy(), txtCach_tinh.Text, true))
                    return;

                // Reverses the load mapping: "1" stores 1, "2" stores -1, anything else stores
                // null.
                if (txtThuChi.Text.Trim() == "1")
                    r["dau"] = 1;
                else if (txtThuChi.Text.Trim() == "2")
                    r["dau"] = (-1);
                else
                    r["dau"] = DBNull.Value;

                // date0/time0/user*0 are stamped only when a row is created, while date/time/user*
                // are refreshed on every save. user_id must parse as an int, or int.Parse throws.
                if (mode != ActionTask.View)
                {
                    if (mode == ActionTask.Add || mode == ActionTask.Copy)
                    {
                        r["date0"] = System.DateTime.Now.Date;
                        r["time0"] = System.DateTime.Now.ToString("HH:mm:ss");
                        r["user_id0"] = int.Parse(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
                        r["user_name0"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                    }
                    r["date"] = System.DateTime.Now.Date;
                    r["time"] = System.DateTime.Now.ToString("HH:mm:ss");
                    r["user_id"] = int.Parse(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
                    r["user_name"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                }

                bResult = true;
                this.Close();
            }

        }

        /// <summary>
        /// Hides the base ShowDialog and returns true only if OK completed.
        /// </summary>
        public bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }

        protected override bool IsEnterToPassObject(object sender)
        {
            // Any CustomTextBox sender answers true; other senders get the base class's answer.
            if (sender is CustomTextBox) return true;
            return base.IsEnterToPassObject(sender);
        }

        private void txtKind_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtKind.Text != "2")
              txtTk_no.Focus();
            else
              txtCach_tinh.Focus();
        }

        private void txtKind_TextChanged(object sender, TextChangedEventArgs e)
        {
            DataTable tbl = DataContext as DataTable;
            DataRow r = tbl.Rows[0];

            // Kind 3 nulls thuchi, loai_cn and no_co. Kind 1 fills nulls with thuchi 1, no_co 1
            // and loai_cn 0. Kind 2 defaults no_co to 1 and nulls loai_cn. Any other text changes
            // none of these three columns.
            if (txtKind.Text == "3")
            {
                r["thuchi"] = DBNull.Value;
                r["loai_cn"] = DBNull.Value;
                r["no_co"] = DBNull.Value;
            }
            
            else if (txtKind.Text == "1")
            {
                if (r["thuchi"] == DBNull.Value)
                {
                    r["thuchi"] = 1;
                }
                if (r["no_co"] == DBNull.Value)
                {
                    r["no_co"] = 1;
                }
                if (r["loai_cn"] == DBNull.Value)
                {
                    r["loai_cn"] = 0;
                }
            }
            else if (txtKind.Text == "2")
            {
                if (r["no_co"] == DBNull.Value)
                {
                    r["no_co"] = 1;
                }
                r["loai_cn"] = DBNull.Value;
            }
            

            // loai_sd and khong_am are kept only for kind 1, where a null becomes 1. Every other
            // kind text, including unknown ones, nulls them.
            if (txtKind.Text != "1")
            {
                r["loai_sd"] = DBNull.Value;
                r["khong_am"] = DBNull.Value;
            }
            else
            {
                if (r["loai_sd"] == DBNull.Value)
                {
                    r["loai_sd"] = 1;
                }
                if (r["khong_am"] == DBNull.Value)
                {
                    r["khong_am"] = 1;
                               }
                
            }

            // For example, kind "2" enables Tk_no, Tk_co, ThuChi and NoCo, and disables Cach_tinh,
            // Khong_am, Loai_cn and Loai_sd.
            txtTk_no.IsEnabled = txtKind.Text != "3";
            txtTk_co.IsEnabled = txtKind.Text == "2";
            txtThuChi.IsEnabled = txtKind.Text != "3";
            txtKhong_am.IsEnabled = txtKind.Text == "1";
            txtLoai_cn.IsEnabled = txtKind.Text == "1";
            txtLoai_sd.IsEnabled = txtKind.Text == "1";
            txtNoCo.IsEnabled = txtKind.Text != "3";
            txtCach_tinh.IsEnabled = txtKind.Text == "3";
        }
    }

    [ValueConversion(typeof(decimal), typeof(Boolean))]
    class KhongAmConvertor : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // The bound value must be a boxed decimal. Only exactly 1 gives true.
            decimal _value = (decimal)value;

            return _value == 1 ? true : false;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // Writes back an int, 1 or 0, rather than a decimal.
            return (Boolean)value ? 1 : 0;
        }
        #endregion
    }
}
