/*
 * Filter dialog that collects a date range, an opening date, a report type, a style, a unit code
 * and two option flags, checks them, and hands them to StartUp.CallGridVouchers. The opening date
 * (txtNgayMoSo) is tied to the start date: it is copied from the start date on load and when the
 * start date loses focus, and it is pulled back to the start date whenever it is later. On
 * confirm, the form saves its choices in App.Properties so StartUp can fill in a new copy of the
 * form later. It then rebuilds StartUp.dsReport with a one-row tbInfo table, closes itself and
 * runs the query.
 */
using System;
using System.Data;
using System.Windows;
using Infragistics.Windows.Controls;
using Infragistics.Windows.Editors;
using JalroTra;
using static JalroTra.Sys;
using SmErrorLib;

namespace GLSO2
{
    /// <summary>
    /// Interaction logic for FrmGLSO2.xaml
    /// </summary>
    public partial class FrmGLSO2 : SmReport.FormFilter
    {
        /// <summary>
        /// Holds 1 when chkBo_nkcd is checked and 0 otherwise; it is set on load and on each click,
        /// and passed to CallGridVouchers as its LoaiBoCT argument.
        /// </summary>
        public int bo_nkcd;
       
        /// <summary>
        /// True for the form shown by StartUp.Run; StartUp sets it false on forms reopened from the
        /// browse grid, so their confirm refreshes the existing grid instead of building a new one.
        /// </summary>
        public bool isFirstLoad = true;
        public FrmGLSO2()
        {
            InitializeComponent();
            // A StartUp.Parameter that starts with FAST switches LanguageID to the FAST variant.
            if (StartUp.Parameter.StartsWith("FAST"))
            {
                LanguageID = "GLSO2LocFAST";
            }
        }

        private void FrmLoc_Loaded(object sender, RoutedEventArgs e)
        {
            // A reopened form has its checkbox restored before it is shown, so bo_nkcd is synced
            // here; an unchecked box leaves the field at its default of 0.
            if (chkBo_nkcd.IsChecked == true)
            {
                bo_nkcd = 1;
            }
            
            // An empty report type becomes 1 on load, while emptying it later and leaving the
            // field sets 0 instead.
            if (string.IsNullOrEmpty(this.txtLoaibc.Text))
            {
                this.txtLoaibc.Value = "1";
            }
            this.txtNgayMoSo.dValue = this.txtStartDateTime.dValue;
            this.txtStartDateTime.Focus();
        }

        private void txtPS_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(this.txtLoaibc.Text))
            {
                this.txtLoaibc.Value = "0";
            }
        }

        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (CheckValid())
                {
                    // The date is clamped again here because the user can confirm without leaving
                    // the opening-date field; for example, an opening date two days after the
                    // start date becomes the start date.
                    if (txtNgayMoSo.dValue > txtStartDateTime.dValue)
                    {
                        txtNgayMoSo.dValue = txtStartDateTime.dValue;
                    }

                    SysObj.SetSysvar("M_NGAY_MS", txtNgayMoSo.dValue);
                    // Clearing drops tbInfo and any result tables from an earlier run; tbInfo is
                    // added below and CallGridVouchers adds the three result tables.
                    StartUp.dsReport.Tables.Clear();

                    var dtInfo = new DataTable("tbInfo");
                    dtInfo.Columns.Add("StartDate");
                    dtInfo.Columns.Add("EndDate");
                    dtInfo.Columns.Add("DateOpened");
                    dtInfo.Columns.Add("Ma_nt0");
                    dtInfo.Columns.Add("M_IP_TIEN_NT");
                    dtInfo.Columns.Add("M_IP_TIEN");
                    dtInfo.Columns.Add("in_stt_dong");

                    // These values are saved so StartUp.oBrowse_CTRL_L can restore them on a new
                    // instance of the form.
                    Sys.App.Properties["Loaibc"] = txtLoaibc.Text;
                    Sys.App.Properties["Bo_nkcd"] = (bool)chkBo_nkcd.IsChecked;
                    Sys.App.Properties["trangdong"] = (bool)chkBo_trangdong.IsChecked;   


                    // Adds one row of header values for the printed report; the columns have no
                    // type, so every value is stored as text.
                    dtInfo.Rows.Add(txtStartDateTime.Text, txtEndDateTime.Text, txtNgayMoSo.Text, StartupBase.M_MA_NT0, SysObj.GetOption("M_IP_TIEN_NT").ToString(),
                        SysObj.GetOption("M_IP_TIEN").ToString(), StartUp.in_stt_dong.ToString());

                    StartUp.dsReport.Tables.Add(dtInfo);

                    // The form closes before the query runs; on first load, CallGridVouchers then
                    // blocks inside this handler while the browse grid is open.
                    Close();

                    // txtLoaibc and cbmau_bc are parsed as integers, so a non-numeric value throws
                    // and is reported by the catch below.
                    StartUp.CallGridVouchers(isFirstLoad, txtStartDateTime.Value, txtEndDateTime.Value, int.Parse(txtLoaibc.Value.ToString()),int.Parse(cbmau_bc.Value.ToString()),bo_nkcd,txtMaDVCS.Text);
                }
            }
            catch (System.Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        private void chkBo_nkcd_Click(object sender, RoutedEventArgs e)
        {
            if (chkBo_nkcd.IsChecked == true)
            {
                bo_nkcd = 1;
            }
            else
            {
                bo_nkcd = 0;
            }
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, which shows a message, focuses the
        /// field and returns false. The opening date may be blank but must be valid if entered;
        /// both filter dates are required and must be valid, and start may equal end but not follow
        /// it.
        /// </summary>
        private bool CheckValid()
        {
           
            if (!string.IsNullOrEmpty(txtNgayMoSo.Text.Trim()) && !txtNgayMoSo.IsValueValid)
            {
                ExMessageBox.Show(1990, SysObj, "Ngày mở sổ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtNgayMoSo.Focus();
                return false;
            }

            if (string.IsNullOrEmpty(this.txtStartDateTime.Text.Trim()))
            {
                ExMessageBox.Show(1995, SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                this.txtStartDateTime.Focus();
                return false;
            }

            if (string.IsNullOrEmpty(this.txtEndDateTime.Text.Trim()))
            {
                ExMessageBox.Show(2000, SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                this.txtEndDateTime.Focus();
                return false;
            }

            if (!this.txtEndDateTime.IsValueValid)
            {
                ExMessageBox.Show(2005, SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                this.txtEndDateTime.Focus();
                return false;
            }

            if (!this.txtStartDateTime.IsValueValid)
            {
                ExMessageBox.Show(2010, SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                this.txtStartDateTime.Focus();
                return false;
            }

            if ((DateTime)this.txtStartDateTime.Value > (DateTime)this.txtEndDateTime.Value)
            {
                ExMessageBox.Show(2020, SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                this.txtStartDateTime.Focus();
                return false;
            }
            return true;
        }

        private void txtStartDateTime_LostFocus(object sender, RoutedEventArgs e)
        {
            this.txtNgayMoSo.dValue = this.txtStartDateTime.dValue;
        }

        private void txtNgayMoSo_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtNgayMoSo.dValue > txtStartDateTime.dValue)
            {
                txtNgayMoSo.dValue = txtStartDateTime.dValue;
            }
        }

        /// <summary>
        /// in_stt_dong is a static field on StartUp; its value goes into the tbInfo row on confirm.
        /// </summary>
        private void chkBo_trangdong_Checked(object sender, RoutedEventArgs e)
        {
            StartUp.in_stt_dong = 1;
        }

        private void chkBo_trangdong_Unchecked(object sender, RoutedEventArgs e)
        {
            StartUp.in_stt_dong = 0;
        }
    }
       
}
