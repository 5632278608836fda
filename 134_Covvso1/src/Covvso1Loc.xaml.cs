/*
 * A filter dialog that collects a date range, an account and a project code, and checks them when
 * OK is confirmed. A valid entry is written into StartUp's static fields and the system variable
 * M_MA_VV. ShowDialog reports whether OK passed every check. After the first load, confirming also
 * rebuilds the SQL and refreshes the browse through the Xuly instance, so Xuly must be set before
 * then. The Loaded and lost-focus handlers fill the name labels from lookup rows, using the plain
 * name column when M_LAN is "V" and the "2" column otherwise.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.Editors;
using JalroTra;
using SmReport;

namespace Covvso1
{
    public partial class Covvso1Loc : FormFilter
    {
        /// <summary>
        /// StartUp instance used on later confirmations to rebuild the SQL and refresh the browse.
        /// It is assigned through Xuly.
        /// </summary>
        private StartUp _xuly;
        /// <summary>
        /// Set only after OK passes every check, and returned by ShowDialog so callers can tell a
        /// confirmation from a close.
        /// </summary>
        private bool _bResult = false;
        /// <summary>
        /// While true, confirming only stores the filter values. Once false, confirming also calls
        /// GenSql and oBrowse_CTRL_R on Xuly.
        /// </summary>
        public bool isFirstLoad = true;

        public Covvso1Loc()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Regenerates the grid search's SQL strings on every read and returns the first entry of
        /// arrStrFilter.
        /// </summary>
        public string AdvanceFilter
        {
            get
            {
                GridSearch._GenerateSQLString();
                return GridSearch.arrStrFilter[0];
            }
        }


        #region Event

        /// <summary>
        /// The checks run in order: start date, end date, date order, account, project. The first
        /// failure shows its message, moves focus to that field and leaves the dialog open.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // Check null before get messages
            if (txtNgay_ct1.Value == null || txtNgay_ct1.Value is DBNull || !txtNgay_ct1.IsValueValid)
            {
                ExMessageBox.Show(4145, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct1.Focus();
                return;
            }
            if (txtNgay_ct2.Value == null || txtNgay_ct2.Value is DBNull || !txtNgay_ct2.IsValueValid)
            {
                ExMessageBox.Show(4150, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct2.Focus();
                return;
            }
            // Both values passed the null and validity checks above, so the casts hold. A start
            // later than the end fails here, and focus goes to the end date.
            if ((DateTime)txtNgay_ct1.Value > (DateTime)txtNgay_ct2.Value)
            {
                ExMessageBox.Show(4160, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct2.Focus();
                return;
            }
            if (txtTk.Text.Trim() == "")
            {
                ExMessageBox.Show(4175, StartupBase.SysObj, "Chưa vào tài khoản!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTk.IsFocus = true;
                return;
            }
            if (txtMa_vv.Text.Trim() == "")
            {
                ExMessageBox.Show(4165, StartupBase.SysObj, "Chưa vào mã dự án!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMa_vv.IsFocus = true;
                return;
            }

            // If focus is in an autocomplete box, its parent control may reject the pending entry.
            // A rejection ends the handler without a message, before any value is stored.
            if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
            {
                TextBoxAutoComplete focusedBox = Keyboard.FocusedElement as TextBoxAutoComplete;
                if (focusedBox.ParentControl != null) if (!focusedBox.ParentControl.CheckLostFocus()) { return; }
            }

            // The project code goes to both the static field and the system variable, and the
            // customer code is cleared.
            StartUp._ma_vv = txtMa_vv.Text;
            StartupBase.SysObj.SetSysvar("M_MA_VV", StartUp._ma_vv);
            StartUp._ma_kh = "";

            StartUp._tk = M_TK.ToString().Trim();

            _bResult = true;
            if (!isFirstLoad)
            {
                Xuly.GenSql();
                Xuly.oBrowse_CTRL_R(null, null);
            }
            // Hiding ends the modal ShowDialog call and keeps this instance and its field values
            // for the next showing.
            this.Hide();
        }


        public StartUp Xuly
        {
            get { return _xuly; }
            set { _xuly = value; }
        }

        /// <summary>
        /// Hides the base method so it returns the OK flag. Because it is declared new, a call
        /// through a base-typed reference runs the base version instead.
        /// </summary>
        public new bool ShowDialog()
        {
            base.ShowDialog();
            return _bResult;
        }

        /// <summary>
        /// Shows the account name from the lookup row. If there is no row the name is cleared, and
        /// a failed column read is only written to debug output.
        /// </summary>
        private void txtTk_LostFocus(object sender, RoutedEventArgs e)
        {
            var txtTk1 = sender as AutoCompleteTextBox;
            if (txtTk1.RowResult == null)
            {
                this.txtTen_tk.Text = "";
                return;
            }
            try
            {
                if (StartupBase.M_LAN.ToUpper().Equals("V"))
                {
                    this.txtTen_tk.Text = txtTk.RowResult["ten_tk"].ToString();
                }
                else
                {
                    this.txtTen_tk.Text = txtTk.RowResult["ten_tk2"].ToString();
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// Points the grid search at this filter. For each prefilled project or account, it reruns
        /// the lookup and shows the matching name.
        /// </summary>
        private void FrmCovvso1Loc_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.SysObj = BindingSysObj;
            GridSearch.filterID = "Covvso1";
            GridSearch.tableList = "dmkh";

            if (!string.IsNullOrEmpty(txtMa_vv.Text.Trim()))
            {
                this.txtMa_vv.SearchInit();
                if (txtMa_vv.RowResult != null)
                {
                    if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                    {
                        this.txtTen_vv.Text = txtMa_vv.RowResult["ten_vv"].ToString();
                    }
                    else
                    {
                        this.txtTen_vv.Text = txtMa_vv.RowResult["ten_vv2"].ToString();
                    }
                }
            }
            if (!string.IsNullOrEmpty(txtTk.Text.Trim()))
            {
                this.txtTk.SearchInit();
                if (txtTk.RowResult != null)
                {
                    if (StartupBase.M_LAN.ToUpper().Equals("V"))
                    {
                        this.txtTen_tk.Text = txtTk.RowResult["ten_tk"].ToString();
                    }
                    else
                    {
                        this.txtTen_tk.Text = txtTk.RowResult["ten_tk2"].ToString();
                    }
                }
            }
            txtNgay_ct1.Focus();
        }

        /// <summary>
        /// Follows the same rules as the account handler, reading ten_vv or ten_vv2.
        /// </summary>
        private void txtMa_vv_LostFocus(object sender, RoutedEventArgs e)
        {
            var txtMa_vv1 = sender as AutoCompleteTextBox;
            if (txtMa_vv1.RowResult == null)
            {
                this.txtTen_vv.Text = "";
                return;
            }
            try
            {
                if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                {
                    this.txtTen_vv.Text = txtMa_vv.RowResult["ten_vv"].ToString();
                }
                else
                {
                    this.txtTen_vv.Text = txtMa_vv.RowResult["ten_vv2"].ToString();
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }
        }
    }
}
