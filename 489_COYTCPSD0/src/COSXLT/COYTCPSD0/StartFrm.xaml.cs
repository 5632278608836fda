/*
 * Asks for a year, starting from StartUp.m_nam. OK rejects a year earlier than the year of the
 * system variable M_NGAY_KY1, stores the year in StartUp.m_nam and hides the form. Cancel or
 * closing sets isClose and, unless the process has one particular name, shuts the application
 * down.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using JalroTra;
using LorlaNor;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;

using SmErrorLib;
using SmReport;
using SmDefine;

namespace COSXLT.COYTCPSD0
{
	public partial class StartFrm : FormFilter
	{
		#region Attribute
		/// <summary>
		/// Set by Cancel and by closing, so a caller can tell dismissal from confirmation.
		/// </summary>
		public bool isClose = false;
		#endregion

		#region Constructor
		public StartFrm()
		{
			InitializeComponent();
			this.BindingSysObj = StartupBase.SysObj;
		}
		#endregion

		#region FormLoad
		private void Form_Loaded(object sender, RoutedEventArgs e)
		{
			SysFunc.LoadIcon(this);
            this.txtNam.Text = StartUp.m_nam.ToString();
            this.txtNam.Focus();
            this.txtNam.SelectAll();
        }

        #endregion

        #region ButtonOK
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
		{
            // Compares the entered value with the year part of M_NGAY_KY1; an earlier year is
            // rejected and focus returns to the field.
            if (Convert.ToDecimal(this.txtNam.Value) < LorlaNor.NgayTC.GetYearOfDate(Convert.ToDateTime(JalroTra.StartupBase.SysObj.GetSysVar("M_NGAY_KY1"))))
            {
                ExMessageBox.Show(2840, JalroTra.StartupBase.SysObj, "Năm phải lớn hơn hoặc bằng năm của kỳ mở sổ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNam.Focus();
                return;
            }

			StartUp.m_nam = Int32.Parse(this.txtNam.Text);
			// Hiding rather than closing leaves isClose false and skips Form_Closed, so the
			// application keeps running.
			this.Hide();
		}
		#endregion
		#region ButtonCancel
		private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
		{
			isClose = true;
			this.Close();
		}
		#endregion
		#region Form_Closed
		private void Form_Closed(object sender, EventArgs e)
		{
			isClose = true;
			// Closing shuts the application down unless it runs inside ZalnoVel.
			if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
				Application.Current.Shutdown();
		}
		#endregion
	}
}
