/*
 * Filter window for the report. On load it resolves the customer and account lookups and shows
 * their names in the language set by the M_LAN option. On OK it first checks that the customer
 * code matches a row. It then writes the procedure parameter string, the chosen customer and a
 * one-row header table into StartUp's static fields, hides itself, and calls
 * StartUp.CallGridVouchers. Cancel, Escape and the Closed event end the form.
 */
using System;
using System.Windows;
using System.Windows.Input;
using LorlaNor;
using System.Data;
using Infragistics.Windows.Editors;
using JalroTra;
using SmReport;

namespace ARSD2KH
{
	/// <summary>
	/// Interaction logic for StartFrm.xaml
	/// </summary>
	public partial class StartFrm : FormFilter
	{
		/// <summary>
		/// Stays true until StartUp's Ctrl+L handler clears it. CallGridVouchers then reloads the
		/// existing grid instead of building a new one.
		/// </summary>
		public bool isFirstLoad = true;
		/// <summary>
		/// Set to true on every closing path: cancel, Escape and Closed.
		/// </summary>
		public bool isClose = false;
		#region StartFrm
		public StartFrm()
        {
            InitializeComponent();
            this.BindingSysObj = StartupBase.SysObj;
			base.BindingSysObj = StartupBase.SysObj;
        }
		#endregion
        #region Form_Loaded
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            LorlaNor.SysFunc.LoadIcon(this);
            txtMaKH.IsFocus = true;

			// SearchInit runs first so that RowResult matches any code already in the box before
			// the labels read it.
			txtMaKH.SearchInit();
			txtMaTK.SearchInit();

			// Empty when there is no match. Otherwise it shows ten_kh when the M_LAN option is
			// "V", and ten_kh2 for any other value.
			lblTenKH.Text = (txtMaKH.RowResult == null
				? ""
				: StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? txtMaKH.RowResult["ten_kh"].ToString() : txtMaKH.RowResult["ten_kh2"].ToString());
			lblTenTK.Text = (txtMaTK.RowResult == null
				? ""
				: StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? txtMaTK.RowResult["ten_tk"].ToString() : txtMaTK.RowResult["ten_tk2"].ToString());
			// The search grid gets the system object and the "cdkh11" table list before the user
			// can open it.
			GridSearch.SysObj = StartupBase.SysObj;
			GridSearch.tableList = "cdkh11";
        }
        #endregion

        /// <summary>
        /// Shared by the lookup boxes and chosen by control name. If there is no match, or the name
        /// is not listed, the label keeps its old text.
        /// </summary>
        private void AutoCompleteTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
        	// Expects the sender to be an AutoCompleteTextBox. SearchInit refreshes RowResult from
        	// the text just typed.
        	var txt = sender as AutoCompleteTextBox;
			txt.SearchInit();
			if (txt.RowResult == null) 	return;
			switch (txt.Name)
			{
				case "txtMaKH":
					lblTenKH.Text = StartupBase.M_LAN.Equals("V") ? txt.RowResult["ten_kh"].ToString() : txt.RowResult["ten_kh2"].ToString();
					break;
				case "txtMaTK":
					lblTenTK.Text = StartupBase.M_LAN.Equals("V") ? txt.RowResult["ten_tk"].ToString() : txt.RowResult["ten_tk2"].ToString();
					break;
			}
        }

        #region ConfirmGridView_OnOk
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // When validation fails the form stays open, with focus on the customer box.
            if (!KiemTraRangBuocFormLoc()) return;
			StartUp.M_NGAY_CT_1 = (DateTime)frmStart.M_NGAY_CT1;

            // lap chuoi dieu kien loc
            StartUp.filterParameter = "";
            // Each value is trimmed and has its single quotes doubled so it stays inside its
            // quoted literal. The string starts with a space because CallGridVouchers appends it
            // straight after "EXEC ARSD2".
            StartUp.filterParameter = StartUp.filterParameter + " @ma_kh = '" + txtMaKH.Text.Trim().Replace("'", "''") + "',";
            StartUp.filterParameter = StartUp.filterParameter + " @tk = '" + txtMaTK.Text.Trim().Replace("'", "''") + "',";
            StartUp.filterParameter = StartUp.filterParameter + " @ma_dvcs = '" + txtMa_dvcs.Text.Trim().Replace("'", "''") + "', ";
            // The date is written month-day-year without leading zeros, which is a different order
            // from the dd-MM-yyyy used in tbInfo below.
            StartUp.filterParameter = StartUp.filterParameter + " @ngay_ct = '" + String.Format("{0:M-d-yyyy}", (DateTime)frmStart.M_NGAY_CT2) + "'";
            StartUp.M_MA_KH = txtMaKH.Text;
            StartUp.M_TEN_KH = lblTenKH.Text;
            this.Hide();

            // tbInfo is rebuilt on every OK as a single row holding the customer code, both names,
            // the date and the base currency option. CallGridVouchers adds a copy of it to the
            // report data.
            StartUp.DataSourceReport.Tables.Clear();
            StartUp.tbInfo = new DataTable("tbInfo");
            StartUp.tbInfo.Columns.Add("MaKH");
            StartUp.tbInfo.Columns.Add("TenKH");
            StartUp.tbInfo.Columns.Add("TenKH2");
            StartUp.tbInfo.Columns.Add("NgayCT");
			StartUp.tbInfo.Columns.Add("Ma_nt0");
            // Reading RowResult here is safe only because KiemTraRangBuocFormLoc has just
            // confirmed it is not null.
            StartUp.tbInfo.Rows.Add(txtMaKH.Text, txtMaKH.RowResult["ten_kh"].ToString(), txtMaKH.RowResult["ten_kh2"].ToString(), String.Format("{0:dd-MM-yyyy}", txtNgayCT2.Value), StartupBase.SysObj.GetOption("M_MA_NT0").ToString());
           
            // call gridview
            this.Hide();
            // If cbmau_bc is "1", KindReport is false and CallGridVouchers uses style 2. Any other
            // value gives true and style 1. StartUp's Ctrl+R handler uses the same mapping.
            bool KindReport = true;
            if (cbmau_bc.Value.ToString().Equals("1"))
                KindReport = false;
            else
                KindReport = true;
            StartUp.CallGridVouchers(isFirstLoad, KindReport);
        }
        #endregion
        #region ConfirmGridView_OnCancel
        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            isClose = true;
            this.Close();
        }
        #endregion ConfirmGridView_OnCancel
        #region Form_KeyDown
        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape))
            {
                // Before closing, appends a date0 and nam clause to StartUp.preFilter. Both come
                // from M_NGAY_KY1 through NgayTC.
                StartUp.preFilter = StartUp.preFilter + " AND date0 > '" + NgayTC.GetStartDate(StartUp.M_NGAY_KY1).ToShortDateString() + "' and nam =" + NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1);
                isClose = true;
                this.Close();
            }
        }
        #endregion Form_KeyDown
        #region Frm check LostFocus
        /// <summary>
        /// Runs SearchInit before checking, so the result reflects the current text. An empty code
        /// or a code with no matching row moves focus back to the box and returns false.
        /// </summary>
        private bool KiemTraRangBuocFormLoc()
        {
            txtMaKH.SearchInit();
            if (txtMaKH.Text == string.Empty || txtMaKH.RowResult == null)
            {
                txtMaKH.IsFocus = true;
                return false;
            }

            return true;
        }

        private void Form_Closed(object sender, EventArgs e)
        {
            isClose = true;
            // Inside the ZalnoVel host the application keeps running; run on its own, closing the
            // form ends it.
            if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                System.Windows.Application.Current.Shutdown();
        }

        #endregion
        private void txtMaTK_LostFocus(object sender, RoutedEventArgs e)
        {
            
        }

        private void txtMaTK_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			// No new search is run here, so the label follows whatever RowResult was last
			// resolved. With no match it is cleared.
			if (txtMaTK.RowResult != null)
				lblTenTK.Text = StartupBase.M_LAN.Equals("V") ? txtMaTK.RowResult["ten_tk"].ToString() : txtMaTK.RowResult["ten_tk2"].ToString();
			else lblTenTK.Text = "";
        }

    }
}
