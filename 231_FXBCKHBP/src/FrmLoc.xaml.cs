/*
 * Filter dialog for a report that runs over a range of periods in one year. On load it fills in
 * default values, shows the dates of any periods already entered, and gives GridSearch the shared
 * system object and table list. On OK, validateInput checks the entries, getFilter builds a WHERE
 * fragment from the unit code prefix and the GridSearch filter, and the form hides itself. It then
 * passes year, periods, codes, condition and cbMau_bc to StartUp.CallGridReport. StartUp keeps
 * this instance in _frmLoc, reads cbMau_bc from it again on refresh, and closes it after the
 * browse window returns.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;
using LorlaNor;
using SmErrorLib;

namespace FXBCKHBP
{
    /// <summary>
    /// Interaction logic for FrmLoc.xaml
    /// </summary>
    public partial class FrmLoc : SmReport.FormFilter
    {
        public FrmLoc()
        {
            InitializeComponent();
            // The same system object is handed to GridSearch in frmLoc_Loaded.
            this.BindingSysObj = StartupBase.SysObj;
            SysFunc.LoadIcon(this);
        }

        private void frmLoc_Loaded(object sender, RoutedEventArgs e)
        {            
            // The year is always reset to the current one, while the to-period is filled with the
            // current month only when it is empty.
            txtNam.Text = DateTime.Now.Year.ToString();
            if (String.IsNullOrEmpty(txtDenKy.Text.Trim()))
                txtDenKy.Text = DateTime.Now.Month.ToString();
            txtNam.Focus();

            // The lost-focus handlers are called directly with null arguments, which they never
            // read, so the date labels show for values already present when the form opens.
            if (!String.IsNullOrEmpty(txtTuKy.Text.Trim()))
                this.txtTuKy_LostFocus(null, null);
            if (!String.IsNullOrEmpty(txtDenKy.Text.Trim()))
                this.txtDenKy_LostFocus(null, null);


            // GridSearch must have SysObj and tableList ("dmcc") before getFilter calls
            // _GenerateSQLString.
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = StartUp.tableList;
       }
        /// <summary>
        /// VALIDATE CAC CONTROL NHAP LIEU
        /// </summary>
        /// <returns>TRUE neu du lieu nhap vao chinh xac</returns>
        public bool validateInput()
        {
            // The checks run in order and stop at the first failure, which focuses the offending
            // box; for example, a from-period of 5 and a to-period of 3 pass both parse checks and
            // fail the third.
            int i = 0;
            if (!int.TryParse(txtTuKy.Text.Trim(), out i))
            {
                ExMessageBox.Show(195, StartupBase.SysObj, "Từ kỳ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTuKy.Focus();
                txtTuKy.SelectAll();
                return false;
            }
            if (!int.TryParse(txtDenKy.Text.Trim(), out i))
            {
                ExMessageBox.Show(200, StartupBase.SysObj, "Đến kỳ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtDenKy.Focus();
                txtDenKy.SelectAll();
                return false;
            }
            if (int.Parse(txtTuKy.Text.Trim()) > int.Parse(txtDenKy.Text.Trim()))
            {
                ExMessageBox.Show(205, StartupBase.SysObj, "Từ kỳ phải nhỏ hơn hoặc bằng đến kỳ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTuKy.Focus();
                txtTuKy.SelectAll();
                return false;
            }

            // The year box is read through Value as a number, and only 1900 to 2078 inclusive is
            // accepted.
            if (Convert.ToDecimal(txtNam.Value) < 1900 || Convert.ToDecimal(txtNam.Value) > 2078)
            {
                ExMessageBox.Show(210, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNam.Focus();
                return false;
            }

            return true;
        }
       
        /// <summary>
        /// HAM TRA VE CHUOI DIEU KIEN DE TRUYEN VAO DIEU KIEN SQL
        /// </summary>
        public string getCondition()
        {
            // The neutral predicate lets callers append clauses starting with " and ".
            String condition = " 1=1 ";
            return condition;
        }
        /// <summary>
        /// Builds " 1=1 " plus optional clauses; for example, unit code AB gives " 1=1  and ma_dvcs
        /// like 'AB%'", a prefix match with single quotes doubled.
        /// </summary>
        public string getFilter()
        {
            String condition = " 1=1 ";
            if (!String.IsNullOrEmpty(this.txtMaDVCS.Text.Trim().ToString()))
            {
                condition = condition + " and ma_dvcs like '" + this.txtMaDVCS.Text.Trim().ToString().Replace("'", "''") + "%'";
            }

            // The SQL string has to be generated before arrStrFilter is read, and only its first
            // element is used.
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null && !String.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                condition = condition + " and " + GridSearch.arrStrFilter[0];

            return condition;
        }

        /// <summary>
        /// Quotes a value as a SQL literal according to its type: a string has its quotes doubled,
        /// a DateTime becomes yyyyMMdd, and anything else uses ToString, so 12 becomes '12'.
        /// </summary>
        public string ConvertDataToSql(object value, Type ValueType)
        {
            string tmp = "";
            switch (ValueType.ToString())
            {
                case ("System.String"):
                    tmp = string.Format("'{0}'", (value as string).Replace("'", "''"));
                    break;
                case ("System.DateTime"):
                    tmp = string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                    break;
                default:
                    tmp = string.Format("'{0}'", value);
                    break;
            }
            return tmp;
        }

        /// <summary>
        /// Any exception, including a cbMau_bc value that bool.Parse rejects, is logged through
        /// ErrorLog instead of leaving the dialog.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                if (validateInput())
                {
                    String condition = getFilter();
                    // The form is hidden, not closed, because StartUp later reads cbMau_bc from it
                    // and closes it itself once the browse dialog ends.
                    this.Hide();
                    StartUp.CallGridReport(true, int.Parse(txtNam.Text.Trim()), int.Parse(txtTuKy.Text.Trim()), int.Parse(txtDenKy.Text.Trim()),
                        this.txtLoaiCC.Text.Trim(), this.txtMaBPSD.Text.Trim(), condition, bool.Parse(this.cbMau_bc.Value.ToString()));
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void gridMain_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void txtNam_GotFocus(object sender, RoutedEventArgs e)
        {
            txtNam.SelectAll();
        }

        private void txtTuKy_GotFocus(object sender, RoutedEventArgs e)
        {
            txtTuKy.SelectAll();
        }

        /// <summary>
        /// An empty from-period becomes the current month; the label then shows the start date that
        /// NgayTC gives for that year and period.
        /// </summary>
        private void txtTuKy_LostFocus(object sender, RoutedEventArgs e)
        {

            if (String.IsNullOrEmpty(this.txtTuKy.Text.Trim().ToString()))
                this.txtTuKy.Text =  DateTime.Now.Month.ToString();

            int tuKy, nam;
            // A non-numeric year or period, or a period outside 1 to 12, leaves the label as it
            // was.
            if (int.TryParse(txtTuKy.Text.Trim(), out tuKy) && int.TryParse(txtNam.Text.Trim(), out nam) && tuKy > 0 && tuKy < 13)
            {
                DateTime tu_ngay = NgayTC.StartOfPeriod(Convert.ToInt32(txtNam.Text.Trim()), Convert.ToInt32(txtTuKy.Text.Trim()));
                DateTime den_ngay = NgayTC.EndOfPeriod(Convert.ToInt32(txtNam.Text.Trim()), Convert.ToInt32(txtTuKy.Text.Trim()));
                lblTuKyDes.Text = tu_ngay.ToShortDateString();
            }
        }

        private void txtDenKy_GotFocus(object sender, RoutedEventArgs e)
        {
            txtDenKy.SelectAll();
        }

        /// <summary>
        /// This mirrors the from-period handler but shows the end date of the period in
        /// lblDenKyDes.
        /// </summary>
        private void txtDenKy_LostFocus(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(this.txtDenKy.Text.Trim().ToString()))
                this.txtDenKy.Text = DateTime.Now.Month.ToString(); 

            int denKy, nam;
            if (int.TryParse(txtDenKy.Text.Trim(), out denKy) && int.TryParse(txtNam.Text.Trim(), out nam) && denKy > 0 && denKy < 13)
            {
                DateTime tu_ngay = NgayTC.StartOfPeriod(Convert.ToInt32(txtNam.Text.Trim()), Convert.ToInt32(txtDenKy.Text.Trim()));
                DateTime den_ngay = NgayTC.EndOfPeriod(Convert.ToInt32(txtNam.Text.Trim()), Convert.ToInt32(txtDenKy.Text.Trim()));
                lblDenKyDes.Text = den_ngay.ToShortDateString();
            }
        }

        private void txtNam_LostFocus(object sender, RoutedEventArgs e)
        {
        }


        /// <summary>
        /// The label shows ten_loai when the M_LAN option is "V" and ten_loai2 otherwise, and it is
        /// cleared when no row is selected.
        /// </summary>
        private void txtLoaiCC_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            lblLoaiCCDes.Text = txtLoaiCC.RowResult == null ? "" : (StartupBase.SysObj.GetOption("M_LAN").ToString().Equals("V") ? txtLoaiCC.RowResult["ten_loai"].ToString() : txtLoaiCC.RowResult["ten_loai2"].ToString());
        }

        /// <summary>
        /// The label shows ten_bpcc of the selected row, or is cleared when there is none.
        /// </summary>
        private void txtMaBPSD_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            lblMaBPSDDes.Text = txtMaBPSD.RowResult == null ? "" : (StartupBase.SysObj.GetOption("M_LAN").ToString().Equals("V") ? txtMaBPSD.RowResult["ten_bpcc"].ToString() : txtMaBPSD.RowResult["ten_bpcc"].ToString());
        }
		
    }
}
