/*
 * Edits one row of a bound DataTable in a dialog whose kind field picks how the row is filled:
 * kind 1 uses the two account fields and the deduction field, kind 2 uses a formula, and kind 3
 * uses neither. On load it reads the column width for ma_so, trims the code and infers the kind
 * when blank. On OK it checks the code, clears fields the kind does not use, validates the
 * formula, stamps audit columns and closes. ShowDialog then reports whether OK completed.
 */
namespace Gltcc200
{
    #region namespace

    using System;
    using System.Data;
    using System.Windows;
    using System.Windows.Input;

    using Infragistics.Windows.Controls;
    using LordeVik;
    using SmDefine;
    using JalroTra;
    using NorvaVia;

    #endregion

    /// <summary>
    /// Interaction logic for GltccF.xaml
    /// </summary>
    public partial class GltccF : JalroTra.Form
    {
        #region Delegate

        /// <summary>
        /// Returns true when the given code already exists.
        /// </summary>
        internal delegate bool ValidateCode(string ma_so);

        #endregion

        #region Construction

        public GltccF(ActionTask mode)
        {
            InitializeComponent();
            this.mode = mode;
        }

        #endregion

        #region Declaration

        /// <summary>
        /// Set by the constructor and used for audit stamping, while the Mode property reads and
        /// writes currentMode, which drives the duplicate-code check.
        /// </summary>
        private ActionTask mode;
        private ActionTask currentMode;
        private string kind;
        private bool bResult = false;

        internal ValidateCode CodeIsExisted;

        /// <summary>
        /// Fallback width, replaced on load by the ma_so column length of dmmaubcct.
        /// </summary>
        int ma_so_size = 8;
        /// <summary>
        /// Trimmed code at load time, so an edit is rechecked only if the code text differs.
        /// </summary>
        string OldCode = "";

        #endregion

        #region Property

        public ActionTask Mode
        {
            get { return currentMode; }
            set { currentMode = value; }
        }

        public string Kind
        {
            get { return kind; }
            set { kind = value; }
        }

        #endregion

        #region Event Handler

        private void FrmGltccF_Loaded(object sender, RoutedEventArgs e)
        {
            DataTable dt = LordeVik.ListFunc.GetSqlTableFieldList(JalroTra.StartupBase.SysObj, "dmmaubcct");

            ma_so_size = LordeVik.ListFunc.GetLengthColumn(dt, "ma_so");

            DataRow r = (DataContext as DataTable).Rows[0];
            // Trims the stored code so the padded database value does not show trailing spaces in
            // the editor.
            r["ma_so"] = OldCode = r["ma_so"].ToString().Trim();
            // When the kind is blank it is inferred: a formula gives "2"; no formula with either
            // account filled gives "1"; all three blank gives "3".
            if (txtKind.Text.Trim() == "")
            {
                if (txtCach_tinh.Text.Trim().Length == 0)
                    if (txtTk_no.Text.Length == 0 && txtTk_co.Text.Length == 0) txtKind.Text = "3";
                    else txtKind.Text = "1";
                else
                    txtKind.Text = "2";

            }
            // The kind handler runs first because it enables the deduction field for every kind 1
            // row; the two account handlers then narrow that.
            txtKind_TextChanged(null, null);
            txtTk_no_ValueChanged();
            txtTk_co_ValueChanged();
            txtStt.Focus();

        }

        public DataTable ReportDataTemplate { get; set; }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // The code is checked only when adding, copying or when an edit changes it. A true result from
            // CodeIsExisted keeps the dialog open.
            if ((Mode == ActionTask.Add || Mode == ActionTask.Copy || (Mode == ActionTask.Edit && OldCode != txtMa_so.Text)) && CodeIsExisted != null)
            {
                if (CodeIsExisted(txtMa_so.Text)) return;
            }

            // Clears fields the chosen kind ignores so stale values are not saved, e.g. a kind 3
            // row loses its accounts and formula.
            if (txtKind.Text == "2" || txtKind.Text == "3")
            {
                txtTk_no.Text = "";
                txtTk_co.Text = "";
                if (txtKind.Text == "3") txtCach_tinh.Text = "";
            }
            else
            {
                txtCach_tinh.Text = "";
            }
            if (txtKind.Text == "2" && txtCach_tinh.Text.Trim() == "")
            {
                ExMessageBox.Show(2280, SysObj, "Chưa khai báo công thức!", "", MessageBoxButton.OK,
                                   MessageBoxImage.Asterisk);
                txtCach_tinh.Focus();
                return;
            }

            // A false result from the formula check leaves the dialog open.
            if (txtKind.Text == "2" && !GltccLoc.CheckNorm(ReportDataTemplate.Copy(), txtCach_tinh.Text, true)) return;

            // In view mode nothing is stamped, but the dialog still closes with a true result.
            if (mode != ActionTask.View)
            {
                DataRow r = (DataContext as DataTable).Rows[0];
                {
                    // Creation columns (date0, user_id0 and so on) are set only for new or copied
                    // rows; modification columns are set every time.
                    if (mode == ActionTask.Add || mode == ActionTask.Copy)
                    {
                        r["date0"] = DateTime.Now.Date;
                        r["time0"] = DateTime.Now.ToString("HH:mm:ss");
                        r["user_id0"] = int.Parse(SysObj.UserInfo.Rows[0]["user_id"].ToString());
                        r["user_name0"] = SysObj.UserInfo.Rows[0]["user_name"].ToString();
                    }
                    r["date"] = DateTime.Now.Date;
                    r["time"] = DateTime.Now.ToString("HH:mm:ss");
                    r["user_id"] = int.Parse(SysObj.UserInfo.Rows[0]["user_id"].ToString());
                    r["user_name"] = SysObj.UserInfo.Rows[0]["user_name"].ToString();
                    // Pads the code back to the column width, e.g. "A1" with width 8 becomes "A1"
                    // plus six spaces.
                    r["ma_so"] = r["ma_so"].ToString().Trim().PadRight(ma_so_size);
                }
            }

            bResult = true;
            Close();
        }



        /// <summary>
        /// Hides the base ShowDialog to return bResult, which only OK sets to true.
        /// </summary>
        public bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }

        private void txtTk_co_ValueChanged()
        {
            // Deduction is editable only for kind 1 with at most one account filled; otherwise it
            // is forced to "0".
            txtGiam_tru.IsEnabled = txtKind.Text == "1" && (txtTk_no.Text == "" || txtTk_co.Text == "");
            if (!txtGiam_tru.IsEnabled) txtGiam_tru.Text = "0";
        }

        private void txtTk_no_ValueChanged()
        {
            txtGiam_tru.IsEnabled = txtKind.Text == "1" && (txtTk_no.Text == "" || txtTk_co.Text == "");
            if (!txtGiam_tru.IsEnabled) txtGiam_tru.Text = "0";
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Up arrow moves focus to the credit account field and stops further handling.
                case Key.Up:
                    txtTk_co.Focus();
                    e.Handled = true;
                    break;
                default:
                    base.OnKeyUp(e);
                    break;

            } 
        }

        private void txtKind_TextChanged(object sender, RoutedPropertyChangedEventArgs<string> e)
        {
            txtTk_no.IsEnabled = txtKind.Text == "1";
            txtTk_co.IsEnabled = txtKind.Text == "1";
            txtGiam_tru.IsEnabled = txtKind.Text == "1";
            txtCach_tinh.IsEnabled = txtKind.Text == "2";
            txtKhong_am.IsEnabled = txtKind.Text != "3";
        }

        #endregion
    }
}
