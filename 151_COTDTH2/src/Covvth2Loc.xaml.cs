/*
 * Filter dialog that checks two date fields and a required text field, then builds a filter
 * condition string and stores it, with both dates, in static fields of StartUp. Confirming runs
 * validation first; only on success does it generate the grid-search criterion, accept pending
 * grid edits, set the result flag and hide the window. ShowDialog returns that flag. When
 * isFirstLoad is false, confirming also asks XuLy to regenerate and refresh, so XuLy must be
 * assigned before that happens.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;
using Infragistics.Windows.DataPresenter;
using SmReport;
using Infragistics;
using System.Windows.Controls.Primitives;
using Infragistics.Windows.Controls;
using Infragistics.Windows.Editors;
namespace COTDTH2
{
    /// <summary>
    /// Interaction logic for Covvth2Loc.xaml
    /// </summary>
    public partial class Covvth2Loc : SmReport.FormFilter
    {
        #region Controls
        /// <summary>
        /// Set to true only by a confirm that passes validation, and ShowDialog returns it. Nothing
        /// in this class sets it back to false.
        /// </summary>
        bool bResult = false;
        /// <summary>
        /// While true, confirming only stores the filter. Once the owner sets it to false,
        /// confirming also calls GenSql and oBrowse_CTRL_R on XuLy.
        /// </summary>
        public bool isFirstLoad = true;
        private StartUp c;
        #endregion

        #region Events

        public Covvth2Loc()
            :base()
        {
            // Assigned before InitializeComponent, so the object is already present when the XAML
            // content loads.
            this.BindingSysObj=StartupBase.SysObj;
            InitializeComponent();
        }
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // The type match is exact, so subclasses of TextBoxAutoComplete are skipped. If the
            // focused box's parent control fails its lost-focus check, the confirm stops before
            // validation runs.
            if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
            {
                TextBoxAutoComplete focusedElemnt = Keyboard.FocusedElement as TextBoxAutoComplete;
                if (focusedElemnt.ParentControl != null && !focusedElemnt.ParentControl.CheckLostFocus()) return;
            }

            if (CheckValid())
            {
                // Builds the grid's filter strings; arrStrFilter[0], which is appended below,
                // comes from this call.
                GridSearch._GenerateSQLString();
                GridSearch.GrdSearch.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
                bResult = true;
                StartUp._ngay_ct1 = Convert.ToDateTime(txtNgay_ct1.Value);
                StartUp._ngay_ct2 = Convert.ToDateTime(txtNgay_ct2.Value);

                // The "1=1" seed lets every clause be appended with " and ". For example, account
                // "A,B", unit "01" and combo value 1 give "1=1 and dbo.InList(ma_nx,'A,B', ',') =
                // 1 and ma_dvcs like '01%' and nxt = 1".
                string _Advance = "1=1";
                if (!string.IsNullOrEmpty(txtAccount.Text.Trim()))
                {
                    // Single quotes are doubled so the typed text stays inside the quoted literal.
                    _Advance = _Advance + " and dbo.InList(ma_nx,'" + txtAccount.Text.Replace("'", "''") + "', ',') = 1";
                }

                if (!string.IsNullOrEmpty(txtMaDVCS.Text))
                {
                    // Trailing % makes this a prefix match on ma_dvcs.
                    _Advance = _Advance + (" and ma_dvcs like '" + this.txtMaDVCS.Text.Replace("'", "''") + "%'");
                }

                // The combo value is inserted without quotes.
                _Advance = _Advance + (" and nxt = " + this.cbNoCo.Value.ToString());
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0])) _Advance = _Advance + " AND " + GridSearch.arrStrFilter[0];
                StartUp._advance = _Advance;
                if (!isFirstLoad)
                {
                    XuLy.GenSql();
                    XuLy.oBrowse_CTRL_R(null, null);
                }
                this.Hide();

            }

        }

        public StartUp XuLy
        {
            get { return c; }
            set { c = value; }
        }

        private Boolean CheckValid()
        {
            bool _bIsValid = true;
            DateTime serverDate = Convert.ToDateTime(StartupBase.SysObj.GetSysVar("M_NGAY_KY1"));
            // Each check is guarded by _bIsValid, so only the first failure shows its message and
            // takes focus.
            if (_bIsValid && (txtNgay_ct1.Value == null || txtNgay_ct1.Value.ToString() == ""))
            {
                JalroTra.ExMessageBox.Show(4225, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!",
                       "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                _bIsValid = false;
                this.txtNgay_ct1.Focus();


            }
            if (_bIsValid && (txtNgay_ct1.IsValueValid == false))
            {
                JalroTra.ExMessageBox.Show(4230, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!",
                        "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                _bIsValid = false;
                this.txtNgay_ct1.Focus();
                this.txtNgay_ct1.SelectAll();
            }
            if (_bIsValid && (txtNgay_ct2.Value == null || txtNgay_ct2.Value.ToString() == ""))
            {
                JalroTra.ExMessageBox.Show(4240, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!",
                       "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                _bIsValid = false;
                this.txtNgay_ct2.Focus();


            }
            if (_bIsValid && (txtNgay_ct2.IsValueValid == false))
            {
                JalroTra.ExMessageBox.Show(4245, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!",
                        "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                _bIsValid = false;
                this.txtNgay_ct2.Focus();
                this.txtNgay_ct2.SelectAll();
            }
            // A start date after the end date fails; equal dates pass.
            if (_bIsValid && (DateTime)txtNgay_ct1.Value > (DateTime)txtNgay_ct2.Value)
            {
                JalroTra.ExMessageBox.Show(4250, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!",
                        "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                _bIsValid = false;
                this.txtNgay_ct1.Focus();
                this.txtNgay_ct1.SelectAll();
            }
            // Input that is only whitespace counts as empty.
            if(_bIsValid && string.IsNullOrEmpty(txtAccount.Text.Trim()))
            {
                JalroTra.ExMessageBox.Show(3580, StartupBase.SysObj, "Chưa vào mã nhập xuất!",
                      "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                _bIsValid = false;
                this.txtAccount.Focus();
            }
            return _bIsValid;
        }
        /// <summary>
        /// Blocks until the window is hidden or closed, then returns bResult rather than the
        /// window's own dialog result.
        /// </summary>
        public Boolean ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }

        #endregion

        #region Methods

        private void FrmCovvth2Loc_Loaded(object sender, RoutedEventArgs e)
        {
            // The grid must receive SysObj, filterID and tableList before a confirm calls
            // _GenerateSQLString.
            this.GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.filterID = "COTDTH2";
            GridSearch.tableList = "v_Cotdth2";
            this.txtKieuBc.Focus();
        }

        /// <summary>
        /// XamComboEditor senders always count as Enter-to-pass objects; any other sender follows
        /// the base rule.
        /// </summary>
        protected override bool IsEnterToPassObject(object sender)
        {
            if (sender is XamComboEditor)
                return true;
            else
                return base.IsEnterToPassObject(sender);
        }

        #endregion

        private void txtNoCo_LostFocus(object sender, RoutedEventArgs e)
        {
            // A blank or whitespace-only entry is reset to "1", so the field is not left empty.
            if (string.IsNullOrEmpty(cbNoCo.Text.Trim()))
                cbNoCo.Text = "1";
        }
    }
}
