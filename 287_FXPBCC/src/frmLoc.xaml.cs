/*
 * Filter dialog for the report. It collects a year, a from-period and to-period, a unit code
 * prefix with grid search conditions, and a report style. On load it fills defaults from the
 * current date and shows the first period's start date and the last period's end date, and leaving
 * a period box refreshes these. OK validates the input, builds a SQL filter string, hides the
 * dialog and passes everything to StartUp.CallGridReport, which closes the dialog once the grid is
 * closed. Cancel closes it directly.
 */
using System.Windows;
using JalroTra;
using LorlaNor;
using System;
using Infragistics.Windows.DataPresenter;
using System.Data.SqlClient;
using Infragistics.Windows.Editors;
using SmReport;
using SmErrorLib;
using Infragistics.Windows.DataPresenter.Events;


namespace FXPBCC
{
    /// <summary>
    /// Interaction logic for FrmLoc.xaml
    /// </summary>
    public partial class FrmLoc : SmReport.FormFilter
    {
        public FrmLoc()
        {
            InitializeComponent();
            // The form uses the system object that was initialized at startup.
            BindingSysObj = StartUp.SysObj;
            SysFunc.LoadIcon(this);
        }

        private void frmLoc_Loaded(object sender, RoutedEventArgs e)
        {
            // The year is always reset to the current year, but the period boxes get the current
            // month only when they are empty.
            txtNam.Text = DateTime.Now.Year.ToString();
            if (txtTuKy.Value == null)
                txtTuKy.Text = DateTime.Now.Month.ToString();
            if (txtDenKy.Value == null)
                txtDenKy.Text = DateTime.Now.Month.ToString();
            // Both labels read txtNam, so the year must be set before these calls.
            TuKy();
            DenKy();


            txtNam.Focus();
            // GridSearch needs the system object and table list before getFilter calls
            // _GenerateSQLString.
            GridSearch.SysObj = StartUp.SysObj;
            GridSearch.tableList = StartUp.tableList;

        }

        /// <summary>
        /// Checks run in order: from-period ≤ to-period, from-period in 1..12, to-period in 1..12,
        /// and year in 1900..2078. The first failure shows a message, focuses the box and returns
        /// false; for example, from 5 to 3 stops at the first check. Non-numeric text makes
        /// int.Parse throw, and the OK handler's catch logs it.
        /// </summary>
        public bool validateInput()
        {
            if (!(int.Parse(txtTuKy.Text.Trim()) <= int.Parse(txtDenKy.Text.Trim())))
            {
                ExMessageBox.Show(1390, StartUp.SysObj, "Từ kỳ phải nhỏ hơn hoặc bằng đến kỳ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTuKy.Focus();
                txtTuKy.SelectAll();
                return false;
            }

            if (!(int.Parse(txtTuKy.Text.Trim()) >= 1 && int.Parse(txtTuKy.Text.Trim()) <= 12))
            {
                ExMessageBox.Show(1395, StartUp.SysObj, "Kỳ từ 1 đến 12!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTuKy.Focus();
                txtTuKy.SelectAll();
                return false;
            }

            if (!(int.Parse(txtDenKy.Text.Trim()) >= 1 && int.Parse(txtDenKy.Text.Trim()) <= 12))
            {
                ExMessageBox.Show(1400, StartUp.SysObj, "Kỳ từ 1 đến 12!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtDenKy.Focus();
                txtDenKy.SelectAll();
                return false;
            }

            if (!(Convert.ToDecimal(txtNam.Value) >= 1900 && Convert.ToDecimal(txtNam.Value) <= 2078))
            {
                ExMessageBox.Show(1405, StartUp.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNam.Focus();
                return false;
            }

            return true;
        }

        public string getCondition()
        {
            // Always returns the neutral condition " 1=1 ".
            string strLocCondition = " 1=1 ";
            return strLocCondition;
        }

        public string getFilter()
        {
            string strFilter = " 1=1 ";

            if (!string.IsNullOrEmpty(txtMaDVCS.Text.Trim()))
                strFilter = strFilter + " and ma_dvcs like '" + txtMaDVCS.Text.Trim().Replace("'", "''") + "%'";                

            GridSearch._GenerateSQLString();

            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    strFilter = strFilter + " and " + GridSearch.arrStrFilter[0];
                }
            }

            return strFilter;
        }

        /// <summary>
        /// Wraps a value in single quotes as a SQL literal. Strings have their quotes doubled, so
        /// it's becomes 'it''s'; DateTime values use the yyyyMMdd form; anything else uses its
        /// ToString, so 12 gives '12'. A null string value throws.
        /// </summary>
        public string ConvertDataToSql(object value, Type ValueType)
        {
            string strConverted = "";
            switch (ValueType.ToString())
            {
                case "System.String":
                    strConverted = string.Format("'{0}'", (value as string).Replace("'", "''"));
                    break;
                case "System.DateTime":
                    strConverted = string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                    break;
                default:
                    strConverted = string.Format("'{0}'", value);
                    break;
            }
            return strConverted;
        }

        /// <summary>
        /// The filter is built before Hide. The dialog is hidden rather than closed because CTRL_R
        /// still reads cbMau_bc, and CallGridReport closes the dialog after the grid closes. A
        /// style value of 0 passes true, which is style 1.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                if (validateInput())
                {
                    string resultConditon = getFilter();
                    this.Hide();
                    
                    //Thực hiện hàm grid
                    StartUp.CallGridReport(true,
                                        int.Parse(txtNam.Text.Trim()),
                                        int.Parse(txtTuKy.Text.Trim()),
                                        int.Parse(txtDenKy.Text.Trim()),
                                        resultConditon,
                                        (int.Parse(cbMau_bc.Value.ToString()) == 0));
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
         }

        /// <summary>
        /// Closing here ends the program's only dialog, so no report is run.
        /// </summary>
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
        /// Defaults an empty box to the current month. Then, when both year and period parse and
        /// the period is in 1..12, it shows the period's start date from NgayTC; invalid input
        /// leaves the label unchanged.
        /// </summary>
        private void TuKy()
        {
            if (string.IsNullOrEmpty(txtTuKy.Text.Trim().ToString()))
            {
                txtTuKy.Text = DateTime.Now.Month.ToString();
            }

            int tuKy, nam;
            if (int.TryParse(txtTuKy.Text.Trim(), out tuKy) && int.TryParse(txtNam.Text.Trim(), out nam) && tuKy > 0 && tuKy < 13)
            {
                DateTime dt1, dt2;
                dt1 = NgayTC.StartOfPeriod(Convert.ToInt32(txtNam.Text.Trim()), Convert.ToInt32(txtTuKy.Text.Trim()));
                dt2 = NgayTC.EndOfPeriod(Convert.ToInt32(txtNam.Text.Trim()), Convert.ToInt32(txtTuKy.Text.Trim()));

                lblTuKyDes.Text = dt1.ToShortDateString();
            }
        }

        /// <summary>
        /// Same as TuKy, but for the to-period, and the label shows the period's end date.
        /// </summary>
        private void DenKy()
        {
            if (string.IsNullOrEmpty(txtDenKy.Text.Trim().ToString()))
            {
                txtDenKy.Text = DateTime.Now.Month.ToString();
            }

            int denKy, nam;
            if (int.TryParse(txtDenKy.Text.Trim(), out denKy) && int.TryParse(txtNam.Text.Trim(), out nam) && denKy > 0 && denKy < 13)
            {
                DateTime dt1, dt2;
                dt1 = NgayTC.StartOfPeriod(Convert.ToInt32(txtNam.Text.Trim()), Convert.ToInt32(txtDenKy.Text.Trim()));
                dt2 = NgayTC.EndOfPeriod(Convert.ToInt32(txtNam.Text.Trim()), Convert.ToInt32(txtDenKy.Text.Trim()));

                lblDenKyDes.Text = dt2.ToShortDateString();
            }
        }

        /// <summary>
        /// Refreshes the start-date label after the from-period is edited.
        /// </summary>
        private void txtTuKy_LostFocus(object sender, RoutedEventArgs e)
        {
            TuKy();
        }

        private void txtDenKy_GotFocus(object sender, RoutedEventArgs e)
        {
            txtDenKy.SelectAll();
        }

        /// <summary>
        /// Refreshes the end-date label after the to-period is edited.
        /// </summary>
        private void txtDenKy_LostFocus(object sender, RoutedEventArgs e)
        {
            DenKy();
        }

        /// <summary>
        /// Changing the year does not refresh the period date labels.
        /// </summary>
        private void txtNam_LostFocus(object sender, RoutedEventArgs e)
        {
        }
    }
}
