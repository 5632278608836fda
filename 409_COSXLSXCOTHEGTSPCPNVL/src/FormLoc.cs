/*
 * Filter dialog for the report. The user enters year, period, product code and the related filter
 * fields. Lookups fill the name labels and switch dependent fields on or off. OK validates the
 * input, hides the dialog and passes the values, plus the SQL condition built by the search grid,
 * to StartUp.CallReport. The isFirstLoad flag decides whether that call opens a new grid or
 * refreshes the one already open. StartUp sets the flag to false when the grid asks for the filter
 * again.
 */
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Microsoft.Win32;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using JalroTra;
using SmReport;
using SysLib;
using System;
using System.Data.Odbc;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
namespace COSXLSX.COTHE_GTSP_CPNVL
{
	public partial class FormLoc : FormFilter
	{
		private string dau_cuoi = "1";

		public int mNam = 0;

		public int mDauCuoi;

		public int mKy = 0;

		private int _nammax;

		public int mMauBC = 0;

		/// <summary>
		/// Stays true until StartUp's CTRL_L handler sets it false, so the first OK opens the grid
		/// and later OKs only refresh it.
		/// </summary>
		public bool isFirstLoad = true;

        public FormLoc()
        {
            this.InitializeComponent();

            BindingSysObj = StartupBase.SysObj;

            DisplayLanguage = StartupBase.M_LAN;

            // Advanced field selection is on only when the command row's has_advfilter3 column is
            // exactly "1".
            this.GridSearch.IsEnableSelectField = (StartUp.CommandInfo["has_advfilter3"].ToString() == "1");
        }

        private void TransactionFrm_Loaded(object sender, RoutedEventArgs e)
		{
            // The search grid needs the system object and the view name before getFilter can ask
            // it to generate SQL.
            this.GridSearch.SysObj = StartupBase.SysObj;
            this.GridSearch.tableList = StartUp.sqlTableView;

            // The period comes from system variable M_THANG1, which btnNhan_Click writes back, so
            // the last chosen period is offered again. The year always starts as the current year.
            txtKy.Value = Convert.ToInt32(StartupBase.SysObj.GetSysVar("M_THANG1").ToString());
            txtNam.Value = DateTime.Now.Year;
            // Calls the lost-focus handler directly so the date-range label is filled as soon as
            // the form opens.
            this.txtKy_LostFocus(this.txtNam, null);
			this.txtNam.Focus();
		}

		private void btnHuy_Click(object sender, RoutedEventArgs e)
		{
			base.Close();
		}

		private void btnNhan_Click(object sender, RoutedEventArgs e)
		{
			// Accepts years 1900 to 2078 inclusive, so "1899" or a blank field shows the message
			// and puts the focus back on the year.
			if (string.IsNullOrWhiteSpace(this.txtNam.Text) || Convert.ToDecimal(this.txtNam.Text) < 1900m || Convert.ToDecimal(this.txtNam.Text) > 2078m)
			{
				ExMessageBox.Show(1655, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu",  MessageBoxButton.OK, MessageBoxImage.Asterisk);
				this.txtNam.Focus();
			}
			else if (string.IsNullOrWhiteSpace(this.txtKy.Text) || Convert.ToDecimal(this.txtKy.Text) < 1m || Convert.ToDecimal(this.txtKy.Text) > 12m)
			{
				// Reached when the period is blank or outside 1 to 12, for example 13.
				ExMessageBox.Show(1660, StartupBase.SysObj, "Kỳ không hợp lệ!", "Xac nhan nhap lieu",  MessageBoxButton.OK, MessageBoxImage.Asterisk);
				this.txtKy.Focus();
			}
			else if (string.IsNullOrEmpty(this.txtma_sp.Text.Trim()))
			{
				ExMessageBox.Show(2005, StartupBase.SysObj, "Mã sản phẩm không được để trống!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				this.txtma_sp.IsFocus = true;
			}
			else
			{
				// The form is hidden, not closed. CallReport shows the grid modally from inside
				// this click, then closes this form once browseClosed is set.
				base.Hide();

                StartUp.nam = int.Parse(this.txtNam.Text); 
                StartUp.ky = int.Parse(this.txtKy.Text);
                // Saving the period here is what makes TransactionFrm_Loaded offer it on the next
                // run.
                StartupBase.SysObj.SetSysvar("M_THANG1", int.Parse(Convert.ToString(this.txtKy.Text))); 

                // The last argument is the cbMau_bc value parsed as a bool. In CallReport, true
                // becomes layout kind 0 and false becomes kind 1.
                StartUp.CallReport(this.isFirstLoad, 
					this.txtma_sp.Text.Trim(), 
					this.txt_doi_tuong_gt.Text.Trim(), 
					this.txtso_lsx.Text.Trim(), 
					this.txtma_bpht.Text.Trim(),
					this.txtMa_dvcs.Text.Trim(),
                    this.getFilter(), 
					bool.Parse(this.cbMau_bc.Value.ToString()));
			}
		}

        public string getFilter()
        {
            // Starting from "1=1" keeps the result a valid condition, so the grid's clause can be
            // joined with " and ". With no grid conditions the result is just " 1=1 ". Only the
            // first entry of arrStrFilter is used.
            string result = " 1=1 ";
            this.GridSearch._GenerateSQLString();
            if (this.GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(this.GridSearch.arrStrFilter[0]))
                {
                    result = result + " and " + this.GridSearch.arrStrFilter[0];
                }
            }
            return result;
        }

        private void TransactionFrm_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key.Equals(Key.Escape))
			{
				base.Close();
			}
		}

		private void XamMaskedEditor_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
		}

		private void txtNam_GotFocus(object sender, RoutedEventArgs e)
		{
			this.txtNam.SelectAll();
		}

		private void txtKy_LostFocus(object sender, RoutedEventArgs e)
		{
			// A blank period falls back to the current month before the range is computed.
			if (string.IsNullOrEmpty(this.txtKy.Text.Trim()))
			{
				this.txtKy.Text = DateTime.Now.Month.ToString();
			}
			// The label shows the start and end dates that NgayTC returns for the numeric year and
			// period, joined by " -> ".
			DateTime dateTime = NgayTC.StartOfPeriod((int)this.txtNam.nValue, (int)this.txtKy.nValue);
			DateTime dateTime2 = NgayTC.EndOfPeriod((int)this.txtNam.nValue, (int)this.txtKy.nValue);
			this.lblNgayThang.Text = dateTime.ToShortDateString() + " -> " + dateTime2.ToShortDateString();
		}

		private void txtKy_GotFocus(object sender, RoutedEventArgs e)
		{
			this.txtKy.SelectAll();
		}

        private void txtma_sp_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // RowResult is the row found by the lookup, or null when the code matched nothing. The
            // name comes from ten_vt when M_LAN is "V" and from ten_vt2 otherwise. doi_tuong_gt is
            // copied from the product row.
            if (this.txtma_sp.RowResult != null)
            {
                this.lbTenSP.Text = (StartupBase.M_LAN.Equals("V") ? this.txtma_sp.RowResult["ten_vt"].ToString() : this.txtma_sp.RowResult["ten_vt2"].ToString());
                this.txt_doi_tuong_gt.Text = this.txtma_sp.RowResult["doi_tuong_gt"].ToString().Trim();
            }
            else
            {
                this.lbTenSP.Text = "";
                this.txt_doi_tuong_gt.Text = "";
            }
        }

		private void txt_doi_tuong_gt_LostFocus(object sender, RoutedEventArgs e)
		{
			// doi_tuong_gt decides which filters apply. "1" disables and clears both production
			// order and department. "2" allows only production order. "3" allows only department.
			// Any other value enables both.
			if (this.txt_doi_tuong_gt.Text.Trim().ToString().Equals("1"))
			{
				this.txtso_lsx.IsEnabled = false; 
                this.txtma_bpht.IsEnabled = false; 
                this.txtso_lsx.Text = ""; 
                this.txtma_bpht.Text = ""; 
                this.lbTenBPHT.Text = "";
			}
            else if (this.txt_doi_tuong_gt.Text.Trim().ToString().Equals("2")) 
            { 
                this.txtso_lsx.IsEnabled = true; 
                this.txtma_bpht.IsEnabled = false; 
                this.txtma_bpht.Text = ""; 
                this.lbTenBPHT.Text = ""; 
            }
            else if (this.txt_doi_tuong_gt.Text.Trim().ToString().Equals("3")) 
            { 
                this.txtso_lsx.IsEnabled = false; 
                this.txtma_bpht.IsEnabled = true; 
                this.txtso_lsx.Text = ""; 
            } 
            else 
            { 
                this.txtso_lsx.IsEnabled = true; 
                this.txtma_bpht.IsEnabled = true; 
            }
		}

		private void txt_doi_tuong_gt_GotFocus(object sender, RoutedEventArgs e)
		{
			this.txt_doi_tuong_gt.SelectAll();
		}
 
		private void txtso_lsx_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			if (this.txtso_lsx.RowResult != null)
			{
				// An empty ngay_lkh clears the label. Otherwise the date is shown as a short date
				// with the time dropped.
				if (!string.IsNullOrEmpty(this.txtso_lsx.RowResult["ngay_lkh"].ToString()))
				{
					this.lbNgayLSX.Text = Convert.ToDateTime(this.txtso_lsx.RowResult["ngay_lkh"].ToString()).Date.ToShortDateString();
				}
				else
				{
					this.lbNgayLSX.Text = "";
				}
			}
			else
			{
				this.lbNgayLSX.Text = "";
			}
		}

		private void txtma_bpht_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (this.txtma_bpht.RowResult != null)
            {
                // Shows ten_bpht for language "V" and ten_bpht2 otherwise, or clears the label
                // when the lookup found nothing.
                this.lbTenBPHT.Text = (StartupBase.M_LAN.Equals("V") ? this.txtma_bpht.RowResult["ten_bpht"].ToString() : this.txtma_bpht.RowResult["ten_bpht2"].ToString());
            }
            else this.lbTenBPHT.Text = "";
        }
    }
}
