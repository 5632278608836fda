/*
 * Filter dialog for the report. It collects a date range, report type, style and unit code and
 * validates them. It then writes a one-row tbInfo header into StartUp.dsReport, hides itself and
 * calls StartUp.CallGridVouchers. On the first OK that call blocks inside the browse window. After
 * Ctrl+L the same form is reused with isFirstLoad false, so OK refreshes the open grid instead.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Data.SqlClient;
using System.Data;

using SmReport;
using JalroTra;

using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmErrorLib;
namespace Covvso2
{
    /// <summary>
    /// Interaction logic for frmcovvso2.xaml
    /// </summary>
    public partial class FrmCovvso2 : FormFilter
    {
        public int bo_nkcd = 0;
        /// <summary>
        /// StartUp's Ctrl+L handler sets this to false. It decides whether OK opens the browse
        /// window or refreshes it, and whether an old tbInfo must be removed.
        /// </summary>
        public bool isFirstLoad = true;
        public FrmCovvso2()
        {
            InitializeComponent();
            if (StartUp.Parameter.StartsWith("FAST"))
                LanguageID = "Covvso2LocFAST";
            SysFunc.LoadIcon(this);
            this.BindingSysObj = StartupBase.SysObj;
        }
        private void FrmLoc_Loaded(object sender, RoutedEventArgs e)
        {
            // The report type is reset to 0 each time the form loads.
            txtLoaibc.Value = "0";
            this.txtStartDateTime.Focus();
        }
        private void txtPS_LostFocus(object sender, RoutedEventArgs e)
        {
            // A blank report type is put back to 0, so the int.Parse on OK has a number to read.
            if (string.IsNullOrEmpty(this.txtLoaibc.Text))
                this.txtLoaibc.Value = "0";
        }
        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (CheckValid())
                {
                    // After Ctrl+L the previous tbInfo is still in the data set, and a second
                    // table of that name would be rejected.
                    if (!isFirstLoad) StartUp.dsReport.Tables.Remove("tbInfo");
                    DataTable tbInfo = new DataTable("tbInfo");
                    tbInfo.Columns.Add("StartDate");
                    tbInfo.Columns.Add("EndDate");
                    tbInfo.Columns.Add("DateOpened");
                    tbInfo.Columns.Add("Ma_nt0");
                    tbInfo.Columns.Add("M_IP_TIEN_NT");
                    tbInfo.Columns.Add("M_IP_TIEN");

                    tbInfo.Rows.Add(new object[]{            
                        txtStartDateTime.Text
                        ,txtEndDateTime.Text
                        ,""    //DateOpened
                        ,StartUp.M_ma_nt0
                        ,StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString()
                        ,StartupBase.SysObj.GetOption("M_IP_TIEN").ToString()
                    });

                    StartUp.dsReport.Tables.Add(tbInfo);

                    // Hidden, not closed, before the call: on the first load CallGridVouchers
                    // blocks in the browse window and closes this form itself afterwards.
                    this.Hide();

                    StartUp.CallGridVouchers(isFirstLoad, txtStartDateTime.Value, txtEndDateTime.Value, int.Parse(txtLoaibc.Value.ToString()), int.Parse(cbmau_bc.Value.ToString()), bo_nkcd, txtMaDVCS.Text ); 
                }
            }
            catch (Exception ex)
            {
                // Validation, parsing and query errors are logged here instead of escaping the
                // click handler.
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// While the browse window is open after Ctrl+L, the Closing handler added there turns this
        /// close into a hide.
        /// </summary>
        private void btnHuy_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Checks, in order: blank start, blank end, invalid end, invalid start, then start after
        /// end. The first failure shows its numbered message, focuses the field and returns false.
        /// Equal start and end dates pass.
        /// </summary>
        private bool CheckValid()
        {
            if (string.IsNullOrEmpty(txtStartDateTime.Text.Trim().ToString()))
            {
                ExMessageBox.Show(1995, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.txtStartDateTime.Focus();
                return false;
            }
            if (string.IsNullOrEmpty(txtEndDateTime.Text.Trim().ToString()))
            {
                ExMessageBox.Show(2000, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.txtEndDateTime.Focus();
                return false;
            }
            if (!this.txtEndDateTime.IsValueValid)
            {
                ExMessageBox.Show(2005, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.txtEndDateTime.Focus();
                return false;
            }
            if (!this.txtStartDateTime.IsValueValid)
            {
                ExMessageBox.Show(2010, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.txtStartDateTime.Focus();
                return false;
            }
            if ((DateTime)this.txtStartDateTime.Value > (DateTime)this.txtEndDateTime.Value)
            {
                ExMessageBox.Show(2020, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.txtStartDateTime.Focus();
                return false;
            }

            return true;
        }
    }
}
