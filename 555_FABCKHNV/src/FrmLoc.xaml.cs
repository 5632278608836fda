using JalroTra;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LorlaNor;
using SmReport;
using JalroTra;
using Infragistics.Windows.DataPresenter;

namespace FABCKHNV
{
    /// <summary>
    /// Interaction logic for FrmLoc.xaml
    /// </summary>
    public partial class FrmLoc : FormFilter
    {
        #region CONSTRUCTOR
        public FrmLoc()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
            SysFunc.LoadIcon(this);
        }
        #endregion

        #region LOAD FORM
        private void frmLoc_Loaded(object sender, RoutedEventArgs e) {
            // The year must be set first, because the period handlers below cast txtNam.Value to
            // int.
            txtNam.Value = DateTime.Now.Year;

            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = StartUp.tableList;
            if (txtTuKy.Value == null)
                txtTuKy.Text = DateTime.Now.Month.ToString();
            if (txtDenKy.Value == null)
                txtDenKy.Text = DateTime.Now.Month.ToString();
            // Fills the date labels for the default periods.
            txtDenKy_LostFocus(null, null);
            txtTuKy_LostFocus(null, null);
            txtNam.Focus();
        }
        public bool validateInput()
        {
            // The order check runs before the 1–12 range checks. Text that is empty or not a
            // number throws here, and the caller's try/catch handles it.
            if (int.Parse(txtTuKy.Text.Trim()) > int.Parse(txtDenKy.Text.Trim()))
            {
                ExMessageBox.Show(115, StartupBase.SysObj, "Từ kỳ phải nhỏ hơn hoặc bằng đến kỳ!", "",
                                                       MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTuKy.Focus();
                txtTuKy.SelectAll();
                return false;
            }

            if (int.Parse(txtTuKy.Text.Trim()) < 1 || int.Parse(txtTuKy.Text.Trim()) > 12)
            {
                ExMessageBox.Show(120, StartupBase.SysObj, "Kỳ từ 1 đến 12!", "",
                                                       MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTuKy.Focus();
                txtTuKy.SelectAll();
                return false;
            }
            if (int.Parse(txtDenKy.Text.Trim()) < 1 || int.Parse(txtDenKy.Text.Trim()) > 12)
            {
                ExMessageBox.Show(125, StartupBase.SysObj, "Kỳ từ 1 đến 12!", "",
                                                       MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtDenKy.Focus();
                txtDenKy.SelectAll();
                return false;
            }
            if (Convert.ToDecimal(txtNam.Value) < 1900 || Convert.ToDecimal(txtNam.Value) > 2078)
            {
                ExMessageBox.Show(130, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu",
                                                       MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNam.Focus();
                return false;
            }

            return true;
        }
        public string getCondition()
        {
            string sParameter = " 1=1 ";
            return sParameter;
        }
        public string getFilter()
        {
            // Starting from " 1=1 " lets every later clause be added with a leading " and ".
            string sFilter = " 1=1 ";
            if (!string.IsNullOrEmpty(txtMaDVCS.Text.Trim()))
            {
                 // Doubling quotes keeps the code inside the SQL literal. The trailing % makes
                 // this a prefix match on ma_dvcs.
                 sFilter = sFilter + " and ma_dvcs like '" + txtMaDVCS.Text.Trim().Replace("'", "''") + "%'";
            }
            GridSearch._GenerateSQLString();
            // Only the first entry of arrStrFilter is added to the filter.
            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    sFilter = sFilter + " and " + GridSearch.arrStrFilter[0];
                }
            }

            return sFilter;
        }
        public string ConvertDataToSql(object value, Type ValueType)
        {
            string s = "";
            switch (ValueType.ToString())
            {
                case "System.String":
                    s = string.Format("'{0}'", (value as string).Replace("'", "''"));
                    break;
                case "System.DateTime":
                    // Dates are written as yyyyMMdd inside quotes.
                    s = string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                    break;
                default:
                    s = string.Format("'{0}'", value);
                    break;
            }
            return s;
        }
        #endregion

        #region DATA

        #endregion

        #region SEARCH CONTROL

        #endregion

        #region GRID VIEW LAYOUT

        #endregion

        #region BUTTON
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                if (validateInput())  // dùng lại hàm validate
                {
                    // Throws if the system variable is not a DateTime. The catch below logs it and
                    // the dialog stays open.
                    DateTime thisday = (DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_CT1");
                    // Moves the working date to the chosen year but keeps its month and day, e.g.
                    // 15 Mar 2023 with year 2021 gives 15 Mar 2021. AddYears turns 29 Feb into 28
                    // Feb when the target year is not a leap year.
                    StartupBase.SysObj.SetSysvar("M_NGAY_CT1", thisday.AddYears((int)txtNam.Value - thisday.Year));
                    string sFilter = getFilter();
                    // Hide keeps this window and its entered values alive. Cancel closes it
                    // instead.
                    Hide();
                    // The template combo holds "False" for Mẫu 1 and "True" for Mẫu 2, and this
                    // parses it to bool.
                    StartUp.CallGridReport(true, Int32.Parse(txtNam.Text.Trim()), Int32.Parse((txtTuKy.Text.Trim())),
                                                Int32.Parse((txtDenKy.Text.Trim())),
                                                sFilter, txtMaBPSD.Text.Trim(), Boolean.Parse(cbMau_bc.Value.ToString()));
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        private void gridMain_OnCancel(object sender, RoutedEventArgs e) { Close(); }
        #endregion

        private void txtNam_GotFocus(object sender, RoutedEventArgs e)
        {
            txtNam.SelectAll();
        }
       
       
        private void txtTuKy_GotFocus(object sender, RoutedEventArgs e)
        {
            txtTuKy.SelectAll();
        }

        private void txtTuKy_LostFocus(object sender, RoutedEventArgs e)
        {
            // Returns early while the entry is invalid, so nValue is never cast.
            if (!txtTuKy.IsValueValid) return;
            DateTime tu_ky = LorlaNor.NgayTC.StartOfPeriod((int)txtNam.Value, (int)txtTuKy.nValue);
            lblTuKyDes.Text = tu_ky.ToShortDateString();
        }
        private void txtDenKy_GotFocus(object sender, RoutedEventArgs e)
        {
            txtDenKy.SelectAll();
        }

        private void txtDenKy_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!txtDenKy.IsValueValid) return;
            DateTime den_ky = LorlaNor.NgayTC.EndOfPeriod((int)txtNam.Value, (int)txtDenKy.nValue);
            lblDenKyDes.Text = den_ky.ToShortDateString();
        }

        private void txtNam_LostFocus(object sender, RoutedEventArgs e)
        {
            // A new year changes both period dates, so both labels are recomputed.
            txtTuKy_LostFocus(null, null);
            txtDenKy_LostFocus(null, null);
        }
        //------------ MaBPSD
        private void txtMaBPSD_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Language "V" shows ten_bpts, and any other language shows ten_bpts2. The label is
            // cleared when no row is picked.
            tblTenMaBPSD.Text = (txtMaBPSD.RowResult == null) ? "" : txtMaBPSD.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_bpts" : "ten_bpts2"].ToString();
        }
    }
}
