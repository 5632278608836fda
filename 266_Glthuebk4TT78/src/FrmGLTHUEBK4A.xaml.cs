/*
 * Collects the filter for the report, checks it and passes it to StartUp.CallGridGLTHUEBK4A, which
 * runs the query and shows the grid. The year and period boxes drive the two date boxes: a year
 * change recomputes both, and each period change sets its own date. On OK the form writes the
 * dates and two options into row 0 of StartUp.dtInfo, builds an SQL condition fragment and hides
 * itself instead of closing. StartUp reads this form's controls again on refresh and closes it
 * only after the grid dialog ends, so the form must stay alive while the grid is open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;
using LorlaNor;
using SmErrorLib;
using Infragistics.Windows.Editors;
using SmReport;
using FrmMATCTHUE = Glthuebk4.FrmMATCTHUE;
namespace Glthuebk4TT78
{
    public partial class FrmGLTHUEBK4A : FormFilter
    {
        public FrmGLTHUEBK4A()
        {
            InitializeComponent();
            // Takes the system object from StartUp, which Run reads before it constructs this
            // form.
            BindingSysObj = StartUp.SysObj;
            // Loading Icon
             LorlaNor.SysFunc.LoadIcon(this);
        }

        private void formFilter_Loaded(object sender, RoutedEventArgs e)
        {
            // Running the year handler first fills the year, both periods and both date boxes with
            // defaults before the user sees the form.
            txtYear2_LostFocus(null, null);
            txtPeriod1.Focus();
            GridSearch.SysObj = StartUp.SysObj;
            GridSearch.tableList = StartUp.tableList;
            txtTaiKhoan.SearchInit();

            // Fills the account-name label for any account already in the box.
            txtTK_PreviewLostFocus(null, null);

        }
        /// <summary>
        /// Fails only when both date boxes are non-empty and the start is later than the end. For
        /// example, from the first of month 5 to the end of month 4 shows the message and moves
        /// focus back to the start date.
        /// </summary>
        public bool validateInput()
        {
            if (!txtTuNgay.Value.ToString().Equals("") && !txtDenNgay.Value.ToString().Equals("") && (DateTime)txtTuNgay.Value > (DateTime)txtDenNgay.Value)
            {
                ExMessageBox.Show(2760, StartUp.SysObj, "Ngày lọc chứng từ không hợp lệ!");
                txtTuNgay.Focus();
                return false;
            }

            return true;
        }
        //truyền điều kiện lọc các biến để lọc
        public string GetCondition()
        {
            // Starts with an always-true clause, so the result is never empty and every later
            // clause can begin with "and".
            string condition = " and 1=1 ";

            if (!string.IsNullOrEmpty(txtMaDVCS.Text))
            {
                // Doubling single quotes keeps the typed text inside the SQL literal, and the
                // trailing % makes it a prefix match: "A1" matches any code that starts with A1.
                condition += " and ma_dvcs like '" + txtMaDVCS.Text.Replace("'", "''") + "%'";
            }
            if (!string.IsNullOrEmpty(txtTaiKhoan.Text))
            {
                condition += " and tk_thue_no like '" + txtTaiKhoan.Text.Replace("'", "''") + "%'";
            }
            // The grid search filter has to be generated before arrStrFilter is read, and only its
            // first entry is used.
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null && !string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
            {
                condition += " and " + GridSearch.arrStrFilter[0];
            }
            return condition;
        }


        /// <summary>
        /// Picks the literal form from the runtime type name. Strings are quoted with doubled
        /// single quotes, dates become 'yyyyMMdd', and any other value is quoted using its default
        /// ToString.
        /// </summary>
        public string ConvertDataToSql(object value, Type ValueType)
        {
            string result = "";
            switch (ValueType.ToString())
            {
                case "System.String":
                    result = string.Format("'{0}'", (value as string).Replace("'", "''"));
                    break;
                case "System.DateTime":
                    result = string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                    break;
                default:
                    result = string.Format("'{0}'", value);
                    break;
            }
            return result;
        }
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                // If focus is still in an autocomplete box whose parent reports a failed
                // lost-focus check, the report is not run.
                if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
                {
                    var keyboardFocusedElement = Keyboard.FocusedElement as TextBoxAutoComplete;
                    if (keyboardFocusedElement.ParentControl != null && !keyboardFocusedElement.ParentControl.CheckLostFocus())
                        return;
                }

                if (validateInput())
                {
                    string strCondition = GetCondition();
                    // Row 0 exists because StartUp.Run creates it, and .Date drops any time part.
                    StartUp.dtInfo.Rows[0]["StartDate"] = Convert.ToDateTime(txtTuNgay.Value).Date;
                    StartUp.dtInfo.Rows[0]["EndDate"] = Convert.ToDateTime(txtDenNgay.Value).Date;
                    StartUp.dtInfo.Rows[0]["M_MA_THUE"] = StartUp.SysObj.GetOption("M_MA_THUE").ToString();
                    StartUp.dtInfo.Rows[0]["M_MA_NT0"] = StartUp.M_ma_nt0;
                    // Hides rather than closes, because refresh reads this form's controls and
                    // StartUp closes it after the grid dialog ends.
                    this.Hide();
                    // The group and template combo values are parsed as integers and Ma_tc is sent
                    // empty. A parse failure or any exception from the run is logged by the catch
                    // below.
                    StartUp.CallGridGLTHUEBK4A(true, (object)txtTuNgay.Value, (object)txtDenNgay.Value, int.Parse(cbNhom_ct.Value.ToString()), "", strCondition, Convert.ToInt16(cbmau_bc.Value.ToString()));
                }
            }
            catch (Exception err)
            {
                ErrorLog.CatchMessage(err);
            }
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void txtma_tc_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F11)
            {
                // F11 opens the FrmMATCTHUE dialog modally, and nothing is read back from it here.
                FrmMATCTHUE frmma_tc = new FrmMATCTHUE("");
                frmma_tc.ShowDialog();
            }
        }

        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            NumericTextBox txt = sender as NumericTextBox;
            // Selecting all text on focus lets typing replace the whole number.
            txt.SelectAll();
        }

        private void txtKy_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void txtTK_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Shows ten_tk when the language is V and ten_tk2 otherwise, and clears the label when
            // the box is empty or has no looked-up row.
            if (!string.IsNullOrEmpty(txtTaiKhoan.Text.Trim()) && txtTaiKhoan.RowResult != null)
            {
                if (StartUp.M_LAN.Trim().ToUpper().Equals("V"))
                {
                    lblTenTk.Text = txtTaiKhoan.RowResult["ten_tk"].ToString();
                }
                else
                {
                    lblTenTk.Text = txtTaiKhoan.RowResult["ten_tk2"].ToString();
                }
            }
            else
            {
                lblTenTk.Text = "";
            }
        }

        private void txtPeriod1_LostFocus(object sender, RoutedEventArgs e)
        {
            // A null, DBNull, zero or out-of-range period (outside 1 to 12) is replaced with the
            // current month before the date is built.
            if (txtPeriod1.Value == null || txtPeriod1.Value == DBNull.Value || txtPeriod1.Value.ToString() == "0" || Convert.ToInt16(txtPeriod1.Value) < 1 || Convert.ToInt16(txtPeriod1.Value) > 12)
            {
                txtPeriod1.Text = DateTime.Now.Month.ToString();
            }
            // Sets the start date to the first day of the period, so period 3 gives 1 March of the
            // chosen year.
            txtTuNgay.Value = new DateTime((int)txtYear2.nValue, (int)txtPeriod1.nValue, 1);
        }

        private void txtPeriod2_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtPeriod2.Value == null || txtPeriod2.Value == DBNull.Value || txtPeriod2.Value.ToString() == "0" || Convert.ToInt16(txtPeriod2.Value) < 1 || Convert.ToInt16(txtPeriod2.Value) > 12)
            {
                txtPeriod2.Text = DateTime.Now.Month.ToString();
            }
            // Gives the last day of the month by adding one month to its first day and subtracting
            // a day, so period 2 in a leap year gives the 29th.
            txtDenNgay.Value = new DateTime((int)txtYear2.nValue, (int)txtPeriod2.nValue, 1).AddMonths(1).AddDays(-1);
        }

        private void txtYear2_LostFocus(object sender, RoutedEventArgs e)
        {
            // Any year outside 1900 to 2078, or an empty or zero year, is replaced with the
            // current year.
            if (txtYear2.Value == null || txtYear2.Value == DBNull.Value || txtYear2.Value.ToString() == "0" || Convert.ToInt32(txtYear2.Value) < 1900 || Convert.ToInt32(txtYear2.Value) > 2078)
            {
                txtYear2.Text = DateTime.Now.Year.ToString();
            }
            // Both periods are recomputed so that a year change moves both dates.
            txtPeriod1_LostFocus(null, null);
            txtPeriod2_LostFocus(null, null);
        }
    }
}
