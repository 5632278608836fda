/*
 * A filter form collects the date range, opening date, report type, unit code and a checkbox flag.
 * On OK it validates the entries, stores the opening date as a system variable, rebuilds dsReport
 * with a one-row tbInfo describing the filter, hides itself and passes the values to
 * StartUp.CallGridVouchers. isFirstLoad decides whether that call builds the browse grid or
 * refreshes it; StartUp clears it when Ctrl+L reopens the form. The opening date is held no later
 * than the start date.
 */
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using DalnoLio;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace GLSO2COL
{
    /// <summary>
    /// Interaction logic for frmglso2.xaml
    /// </summary>
    public partial class FrmGLSO2COL : SmReport4.FormFilter
    {
        public int bo_nkcd = 0;
        public bool isFirstLoad = true;
        public FrmGLSO2COL()
        {
            InitializeComponent();

        }

        private void FrmLoc_Loaded(object sender, RoutedEventArgs e)
        {
            txtNgayMoSo.dValue = txtStartDateTime.dValue;
            txtStartDateTime.Focus();
        }

     

        private void txtLoaibc_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty report type becomes "0" so the int.Parse calls here and in Ctrl+R get a
            // number.
            if (string.IsNullOrEmpty(txtLoaibc.Text)) txtLoaibc.Value = "0";
        }

        private void btnNhan_Click(object sender , RoutedEventArgs e)
        {
            try
            {
                if (CheckValid())
                {
                    // E.g. start 1 March with opening date 15 March sets the opening date to 1
                    // March before it is saved.
                    if (txtNgayMoSo.dValue > txtStartDateTime.dValue) txtNgayMoSo.dValue = txtStartDateTime.dValue;
                    StartupBase.SysObj.SetSysvar("M_NGAY_MS", txtNgayMoSo.dValue);

                    // Every table is dropped, including the last results, so tbInfo can be added
                    // fresh and CallGridVouchers adds new result tables.
                    StartUp.dsReport.Tables.Clear();
                    DataTable tbInfo = new DataTable("tbInfo");
                    tbInfo.Columns.Add("StartDate");
                    tbInfo.Columns.Add("EndDate");
                    tbInfo.Columns.Add("DateOpened");
                    tbInfo.Columns.Add("Ma_nt0");
                    tbInfo.Columns.Add("M_IP_TIEN_NT");
                    tbInfo.Columns.Add("M_IP_TIEN");
                    tbInfo.Rows.Add(txtStartDateTime.Text, txtEndDateTime.Text, txtNgayMoSo.Text, StartupBase.M_MA_NT0, Sys.Option.M_IP_TIEN_NT,
                        Sys.Option.M_IP_TIEN);
                    StartUp.dsReport.Tables.Add(tbInfo);



                    // The form hides first because on the first load CallGridVouchers blocks while
                    // the grid is open.
                    Hide();
                    StartUp.CallGridVouchers(isFirstLoad, txtStartDateTime.Value, txtEndDateTime.Value, int.Parse(txtLoaibc.Value.ToString()), bo_nkcd, txtMaDVCS.Text);
                }

               
            }
            catch (Exception e1)
            {
                SmErrorLib.ErrorLog.CatchMessage(e1);
            }
        }

        /// <summary>
        /// Leaving the start date resets the opening date to it, replacing anything typed earlier.
        /// </summary>
        private void txtStartDateTime_LostFocus(object sender, RoutedEventArgs e)
        {
            txtNgayMoSo.dValue = txtStartDateTime.dValue;
        }

        private void txtNgayMoSo_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtNgayMoSo.dValue > txtStartDateTime.dValue) txtNgayMoSo.dValue = txtStartDateTime.dValue;
        }

        /// <summary>
        /// The opening date may be empty but must be valid if filled; both range dates must be
        /// filled and valid and start must not follow end. The first failure shows a message,
        /// focuses that field and returns false.
        /// </summary>
        private bool CheckValid()
        {
            if (!string.IsNullOrEmpty(txtNgayMoSo.Text.Trim().ToString().Trim()))
            {
                if (!txtNgayMoSo.IsValueValid)
                {
                    ExMessageBox.Show(1990, "Ngày mở sổ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNgayMoSo.Focus();
                    return false;
                }
            }

            if (string.IsNullOrEmpty(txtStartDateTime.Text.Trim().ToString().Trim()))
            {
                ExMessageBox.Show(1995, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtStartDateTime.Focus();
                return false;
            }

            if (string.IsNullOrEmpty(txtEndDateTime.Text.Trim().ToString().Trim()))
            {
                ExMessageBox.Show(2000, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtEndDateTime.Focus();
                return false;
            }

            if (!txtEndDateTime.IsValueValid)
            {
                ExMessageBox.Show(2005, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtEndDateTime.Focus();
                return false;
            }

            if (!txtStartDateTime.IsValueValid)
            {
                ExMessageBox.Show(2010, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtStartDateTime.Focus();
                return false;
            }

            // Equal start and end dates pass.
            if ((DateTime)txtStartDateTime.Value > (DateTime)txtEndDateTime.Value)
            {
                ExMessageBox.Show(2020, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtStartDateTime.Focus();
                return false;
            }

          

           

            return true;
        }

        private void chkBo_nkcd_Click(object sender, RoutedEventArgs e)
        {
            if (chkBo_nkcd.IsChecked.GetValueOrDefault()) bo_nkcd = 1;
            else bo_nkcd = 0;
        }
    }
}
