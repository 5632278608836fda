/*
 * Filter window that collects a date range, a unit prefix, grid conditions, a voucher type and
 * voucher codes, and passes them to StartUp.QueryData. On OK it validates the dates, builds a SQL
 * where-clause string, stores the dates in StartUp.dtInfo, hides itself and starts the query.
 * Closing the window shuts down the whole application. Changing the voucher type clears the chosen
 * codes, and the code button opens DanhSachMaCT for the current type.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data.SqlClient;
using Microsoft.Win32;
using JalroTra;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
using System.Data;
using SysLib;
using SmReport;

namespace SmPreExData
{
    /// <summary>
    /// Interaction logic for FormLoc.xaml
    /// </summary>
    public partial class FormLoc : FormFilter
    {
        public bool isFirstLoad = true;
        public FormLoc()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
        }

        #region Thủ TụC

        private void TransactionFrm_Loaded(object sender, RoutedEventArgs e)
        {
            object dataTemplate = FindResource("TabGroupBoxStyle");
            DateTime dtBatDau = DateTime.Now;
            TxtStartDateTime.Focus();
            // Gives the search grid the system object and the view name it queries, both of which
            // GetFilter relies on.
            GridSearch.SysObj = BindingSysObj;
            GridSearch.tableList = "v_ct70";
            LorlaNor.SysFunc.LoadIcon(this);
            DateTime dtKetThuc = DateTime.Now;

            txtWs_id.Text = StartUp.M_WS_ID_COPY;

        }
      
        private void btnHuy_Click(object sender, RoutedEventArgs e)
        {
            this.Close();

        }

        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {
                if (CheckValid())
                {
                    string filter = this.GetFilter();
                    TxtStartDateTime.ValueToDisplayTextConverter = TxtStartDateTime.ValueToDisplayTextConverter;
                    // Each date goes into the first row of StartUp.dtInfo as a date without time,
                    // and only when its editor holds a value.
                    if (TxtStartDateTime.dValue != DateTime.MinValue) StartUp.dtInfo.Rows[0]["StartDate"] = Convert.ToDateTime(TxtStartDateTime.Value).Date;
                    if (TxtEndDateTime.dValue != DateTime.MinValue) StartUp.dtInfo.Rows[0]["EndDate"] = Convert.ToDateTime(TxtEndDateTime.Value).Date;
                    // Hide instead of Close, because closing fires TransactionFrm_Closed, which
                    // shuts the application down.
                    this.Hide();
                    // int.Parse needs txtLoaiPhieu to hold a number; its LostFocus handler refills
                    // a blank entry with 1.
                    StartUp.QueryData(isFirstLoad, txtma_cts.Text, TxtStartDateTime.Value, TxtEndDateTime.Value, filter, int.Parse(txtLoaiPhieu.Value.ToString()));
                }
           
        }
        /// <summary>
        /// Checks run in order and stop at the first failure. Each failure shows its own message id
        /// and focuses the editor at fault, and for invalid or out-of-order dates it also selects
        /// the text. A start date equal to the end date passes.
        /// </summary>
        private bool CheckValid()
        {
            bool isValid = true;
            if (isValid && (TxtStartDateTime.Value == null || TxtStartDateTime.Value.ToString() == ""))
            {
                ExMessageBox.Show(50, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!"
                    , "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                isValid = false;
                TxtStartDateTime.Focus();
            }
            if (isValid && !TxtStartDateTime.IsValueValid)
            {
                ExMessageBox.Show(55, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!"
                   , "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                isValid = false;
                TxtStartDateTime.Focus();
                TxtStartDateTime.SelectAll();
            }
            if (isValid && (TxtEndDateTime.Value == null || TxtEndDateTime.Value.ToString() == ""))
            {
                ExMessageBox.Show(65, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!"
                    , "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                isValid = false;
                TxtEndDateTime.Focus();
            }
            if (isValid && !TxtEndDateTime.IsValueValid)
            {
                ExMessageBox.Show(70, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!"
                   , "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                isValid = false;
                TxtEndDateTime.Focus();
                TxtEndDateTime.SelectAll();
            }
            if (isValid && (DateTime)TxtStartDateTime.Value > (DateTime)TxtEndDateTime.Value)
            {
                ExMessageBox.Show(75, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!"
                    , "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                isValid = false;
                TxtStartDateTime.Focus();
                TxtStartDateTime.SelectAll();
            }
            return isValid;
        }
        public string GetFilter()
        {
            int dataSoCTMaxLength = BindingSysObj.GetDatabaseFieldLength("so_ct");

            // Starts with 1=1 so that every later condition can be appended with " and "; for
            // example, unit "A'B" adds " and ma_dvcs Like 'A''B%'", a prefix match with quotes
            // doubled.
            string filter = "1=1";
            if (!string.IsNullOrEmpty(txtMaDVCS.Text))
            {
                filter += " and ma_dvcs Like '" + txtMaDVCS.Text.Replace("'", "''") + "%'";
            }
            // _GenerateSQLString must run before arrStrFilter is read, and only the first entry is
            // used.
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    filter += " and " + GridSearch.arrStrFilter[0];
                }
            }

            // When no codes are chosen, StartUp.daCT is reloaded with every code of the current
            // type. The type stays 1 only when the editor value is null, because a failed TryParse
            // sets it to 0.
            if (string.IsNullOrEmpty(txtma_cts.Text))
            {
                var command = new SqlCommand($"Exec GetDMCT3 @loai_phieu");
                int _loaiPhieu = 1;
                if (txtLoaiPhieu.Value != null) int.TryParse(txtLoaiPhieu.Value.ToString(), out _loaiPhieu);
                command.Parameters.Add("@loai_phieu", SqlDbType.Int).Value = _loaiPhieu;
                StartUp.daCT = StartupBase.SysObj.ExcuteReader(command).Tables[0];
            }
            return filter;
        }

        /// <summary>
        /// This function convert and return object "value" in given value Type
        /// </summary>
        /// <param name="value"></param>
        /// <param name="ValueType"></param>
        /// <returns>string</returns>
        public string ConvertDataToSql(object value, Type ValueType)
        {
            // Wraps the value in single quotes: strings get embedded quotes doubled, dates become
            // eight digits in yyyyMMdd order, and other types use their default text.
            string strResult = "";
            switch (ValueType.ToString())
            {
                case "System.String":
                    strResult = string.Format("'{0}'", (value as string).Replace("'", "''"));
                    break;
                case "System.DateTime":
                    strResult = string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                    break;
                default:
                    strResult = string.Format("'{0}'", value);
                    break;
            }
            return strResult;
        }


        #endregion

        private void TransactionFrm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape))
                this.Close();
        }

        private void TransactionFrm_Closed(object sender, EventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void txtLoaiPhieu_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtLoaiPhieu.Text.Trim() == "")
            {
                // Refills a blank voucher type with 1 so that later parsing finds a number.
                txtLoaiPhieu.Text = "1";
            }
        }

        private void btnma_cts_Click(object sender, RoutedEventArgs e)
        {
            DanhSachMaCT frmDSMaChungTu = null;
            int _loaiPhieu = 1;
            // Same type rule as in GetFilter: 1 when the value is null, 0 when it does not parse.
            if (txtLoaiPhieu.Value != null) int.TryParse(txtLoaiPhieu.Value.ToString(), out _loaiPhieu);
            frmDSMaChungTu = new DanhSachMaCT(_loaiPhieu, txtma_cts.Text);
            frmDSMaChungTu.strVouchers = txtma_cts.Text;
            bool? dsMaCT = frmDSMaChungTu.ShowDialog();
            // Only an OK result copies the dialog's codes back; cancel or Escape leaves txtma_cts
            // unchanged.
            if (dsMaCT==true)
            {
                txtma_cts.Text = frmDSMaChungTu.strVouchers;
            }
        }

        private void txtLoaiPhieu_TextChanged(object sender, RoutedPropertyChangedEventArgs<string> e)
        {
            // Codes picked for one type do not carry over to another, so they are cleared; the
            // null check covers the event firing before txtma_cts is assigned during
            // InitializeComponent.
            if(txtma_cts!=null)
             txtma_cts.Text = "";
        }
    }
}
