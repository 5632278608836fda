// Written for 216_FAHSPBTK from its twin 380_FAHSPB/src/FrmLoc.xaml.cs (no part of FAHSPBTK holds it; StartUp opens it and it calls the same StartUp.CallGridVouchers).  M_NGAY_CT1 is read from the session here, as FAHSPB's StartUp reads it.
using System;
using System.Windows;
using System.Windows.Input;
using SmErrorLib;
using JalroTra;
using System.Windows.Controls;


namespace FAHSPBTK
{
    /// <summary>
    /// Interaction logic for FrmLoc.xaml
    /// </summary>
    public partial class FrmLoc : SmReport.FormFilter
    {
        private int nam = 0;
        private int ky = 0;
        private int _nammax=0;
        private int isCopy = 0;
        private int flag = 0;
        public FrmLoc()
        {
            InitializeComponent();
            this.DisplayLanguage = SmVoucherLib.StartUpTrans.M_LAN;
			LorlaNor.SysFunc.LoadIcon(this);
			this.BindingSysObj = JalroTra.StartupBase.SysObj;
        }
        #region [với những form ép ngày xuất chứng từ]
		/// <summary>
		/// Defaults the year from M_NGAY_CT1 and the period from txtKy (the current month when
		/// empty), then sets the copy source to the preceding period. Example: year 2024, period 1
		/// gives thang = 2024*12 + 1 - 2 = 24287, which becomes copy year 2023 and copy period 12.
		/// </summary>
		private void Form_Loaded(object sender, RoutedEventArgs e)
		{
			txtNam.Text =  LorlaNor.NgayTC.GetYearOfDate((DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_CT1")).ToString();

			// Called with nulls only to fill in the period and its date label. The handler never
			// reads sender.
			txtKy_LostFocus(null, null);
			nam = int.Parse(txtNam.Text);
			ky = int.Parse(txtKy.Text);
			int thang = nam*12 + ky - 2;
			nam = thang/12;
			ky = thang%12 + 1;

			txtNamCopy.Text = nam.ToString();
			txtKyCopy.Text = ky.ToString();
			txtNam.Focus();
		}

        #endregion
        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape)) this.Close();
        }
        private void Form_Closed(object sender, EventArgs e)
        {
        }
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // int.Parse throws on an empty or non-numeric year or period.
            nam = int.Parse(txtNam.Text.Trim().ToString());
            ky = int.Parse(txtKy.Text.Trim().ToString());

            if (cboSaoChep.IsChecked == true)
            {
                isCopy = 1;
            }
            else
            {
                isCopy = 0;
            }

                
            if (checkValid())
            {
                // Hidden rather than closed, because on the first load CallGridVouchers blocks in
                // ShowDialog until the browse window closes.
                this.Hide();
                JalroTra.StartupBase.SysObj.SetSysvar("M_THANG1", ky);
                StartUp.CallGridVouchers(true, nam, ky, isCopy, Convert.ToInt32(txtNamCopy.nValue), Convert.ToInt32(txtKyCopy.nValue));
            }
		}

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Rejects a year earlier than the year of the books' opening period M_NGAY_KY1. The period
        /// and the copy fields are not checked here.
        /// </summary>
        public bool checkValid()
        {
            DateTime ngay_ky = (DateTime)(JalroTra.StartupBase.SysObj.GetSysVar("M_NGAY_KY1"));
            if (nam < LorlaNor.NgayTC.GetYearOfDate(ngay_ky))
            {
                ExMessageBox.Show(565, JalroTra.StartupBase.SysObj, "Năm phải lớn hơn hoặc bằng năm của kỳ mở sổ!",
                        "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNam.Focus();
                return false;
            }
            return true;
        }

        private void txtNam_GotFocus(object sender, RoutedEventArgs e)
        {
            ((Infragistics.Windows.Editors.XamMaskedEditor)sender).SelectAll();
        }
        private void txtKy_GotFocus(object sender, RoutedEventArgs e)
        {
            ((Infragistics.Windows.Editors.XamMaskedEditor)sender).SelectAll();
        }
        private void txtKy_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty period or 0 becomes the current month. Values outside 1–12 leave the date
            // label unchanged, and non-numeric text throws from int.Parse.
            if (string.IsNullOrEmpty(txtKy.Text.Trim().ToString())
                || int.Parse(txtKy.Text.Trim()) == 0)
            {
                txtKy.Text = System.DateTime.Now.Month.ToString();
            }

            if (int.Parse(txtKy.Text.Trim()) > 0 && int.Parse(txtKy.Text.Trim()) < 13)
            {
                try
                {
                    int yyyy = (int)txtNam.Value;
                    int mmmm = int.Parse(txtKy.Text);

                    // A year of 0 means no year is entered, so the date range is blanked.
                    if (yyyy == 0 || mmmm == 0) { lblKyDes.Text = string.Format("{0} -> {1}", "", ""); return; }

                    DateTime ngay_from = LorlaNor.NgayTC.StartOfPeriod(yyyy, mmmm);
                    DateTime ngay_to = LorlaNor.NgayTC.EndOfPeriod(yyyy, mmmm);

                    lblKyDes.Text = string.Format("{0} -> {1}",
                        ngay_from.ToString("dd-MM-yyyy"), ngay_to.ToString("dd-MM-yyyy"));
                }
                catch (Exception exc)
                {
                    lblKyDes.Text = string.Format("{0} -> {1}", "", "");
                }
            }
        }
        /// <summary>
        /// Works the same way as txtKy_LostFocus, but for the copy-source period and its label.
        /// </summary>
        private void txtKyCopy_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtKyCopy.Text.Trim().ToString())
                || int.Parse(txtKyCopy.Text.Trim()) == 0)
            {
                txtKyCopy.Text = System.DateTime.Now.Month.ToString();
            }

            if (int.Parse(txtKyCopy.Text.Trim()) > 0 && int.Parse(txtKyCopy.Text.Trim()) < 13)
            {
                try
                {
                    int yyyy = (int)txtNamCopy.Value;
                    int mmmm = int.Parse(txtKyCopy.Text);

                    if (yyyy == 0 || mmmm == 0) { lblKyDesCopy.Text = string.Format("{0} -> {1}", "", ""); return; }

                    DateTime ngay_from = LorlaNor.NgayTC.StartOfPeriod(yyyy, mmmm);
                    DateTime ngay_to = LorlaNor.NgayTC.EndOfPeriod(yyyy, mmmm);

                    lblKyDesCopy.Text = string.Format("{0} -> {1}",
                        ngay_from.ToString("dd-MM-yyyy"), ngay_to.ToString("dd-MM-yyyy"));
                }
                catch (Exception exc)
                {
                    lblKyDesCopy.Text = string.Format("{0} -> {1}", "", "");
                }
            }
        }
		/// <summary>
		/// Also wired to txtNamCopy. Escape closes the form from inside the editor, before the
		/// editor can handle the key itself.
		/// </summary>
		private void txtNam_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				this.Close();
			}
		}
    }
}
