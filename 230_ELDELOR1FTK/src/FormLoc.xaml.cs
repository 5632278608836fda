/*
 * A WPF filter window collects a date range, voucher number range, customer, unit and account
 * codes, plus extra conditions from a search grid. It turns them into a SQL condition fragment and
 * stores the chosen accounts and the formatted dates in static members of StartUp. It then hides
 * itself and passes control to StartUp.CallGridVouchers. On load it restores the remembered
 * account values and fills each name label in Vietnamese or the second language, depending on
 * StartupBase.M_LAN. Closing the window shuts down the whole application.
 */
using System;
using System.Windows;
using System.Windows.Input;
using SmReport;
using System.Windows.Controls;
using JalroTra;
using LorlaNor;
using System.Data.SqlClient;
using Infragistics.Windows.Editors;
namespace ELDELOR1FTK
{
	/// <summary>
	/// Interaction logic for FormLoc.xaml
	/// </summary>
	public partial class FormLoc : FormFilter
	{
		/// <summary>
		/// Passed unchanged to StartUp.CallGridVouchers on every confirm; nothing in this class
		/// changes it.
		/// </summary>
		public bool isFirstLoad = true;
		/// <summary>
		/// Each of these three fields holds the most recently opened account-list dialog, so that
		/// its Closed handler can read back strAccounts. A new click replaces the instance.
		/// </summary>
		DanhSachTk oDsTk_du = null;
		DanhSachTk oDsTk_ltdu = null;
		DanhSachTk oDsTk_duthue = null;
		public FormLoc()
		{
			this.InitializeComponent();
			// Set here because the Loaded handler passes BindingSysObj on to the lookup controls
			// and the search grid.
			this.BindingSysObj = StartupBase.SysObj;
		}

		private void TransactionFrm_Loaded(object sender, RoutedEventArgs e)
		{
            // Restores the values that btnNhan_Click last saved into StartUp.
            this.txtTk.Text = StartUp._TK;
            this.txtNoCo.Value = StartUp._NO_CO;
			this.txtTk_thue.Text = StartUp._TK_THUE;
            this.txtTk_ck.Text = StartUp._TK_CK;

			object style = this.FindResource("TabGroupBoxStyle");
			DateTime stadate = DateTime.Now;
			this.txtMaKhach.SysObj = this.BindingSysObj;
			this.txtTk.SysObj = this.BindingSysObj;
			this.TxtStartDateTime.Focus();
			this.GridSearch.SysObj = this.BindingSysObj;
			this.GridSearch.tableList = StartUp.sqlTableView;
			LorlaNor.SysFunc.LoadIcon(this);
			DateTime enddate = DateTime.Now;
			// SearchInit must run before RowResult is read. When RowResult is null the label is
			// blanked. When M_LAN is "V" the name is taken from ten_kh or ten_tk; otherwise it
			// comes from the "2" column.
			this.txtMaKhach.SearchInit();
			this.txtTk.SearchInit();
			this.txtTk_thue.SearchInit();
			this.lblTenKhach.Text = this.txtMaKhach.RowResult == null ? "" : this.txtMaKhach.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_kh" : "ten_kh2"].ToString();
			this.lblTenTk.Text = this.txtTk.RowResult == null ? "" : this.txtTk.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_tk" : "ten_tk2"].ToString();
			this.lblTenTk_thue.Text = this.txtTk_thue.RowResult == null ? "" : this.txtTk_thue.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_tk" : "ten_tk2"].ToString();
			this.txtTk_ck.SearchInit();
			this.lblTenTk_ck.Text = this.txtTk_ck.RowResult == null ? "" : this.txtTk_ck.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_tk" : "ten_tk2"].ToString();
		}

		private void btnHuy_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void btnNhan_Click(object sender, RoutedEventArgs e)
		{
			if (this.CheckValid())
			{
				// The filter is built from the controls before any StartUp state is overwritten.
				string filter = GetFilter();
                StartUp._TK = this.txtTk.Text;
                // Convert.ToInt16 needs a numeric value. txtNoCo_LostFocus supplies 2 when the box
                // is left empty.
                StartUp._NO_CO = Convert.ToInt16(this.txtNoCo.Value);
				StartUp._TK_THUE = this.txtTk_thue.Text;
                StartUp._TK_CK = this.txtTk_ck.Text;
				StartUp.tbInfo.TableName = "tbInfo";
				// The columns are added only on the first confirm, so repeated confirms reuse the
				// same table. Rows.Clear keeps exactly one row. For example, day 5 of month 3 is
				// written as "05-03" followed by the four-digit year.
				if (!StartUp.tbInfo.Columns.Contains("tu_ngay")) StartUp.tbInfo.Columns.Add("tu_ngay", typeof(string));
				if (!StartUp.tbInfo.Columns.Contains("den_ngay")) StartUp.tbInfo.Columns.Add("den_ngay", typeof(string));
				StartUp.tbInfo.Rows.Clear();
				StartUp.tbInfo.Rows.Add(new object[] { Convert.ToDateTime(this.TxtStartDateTime.Value).ToString("dd-MM-yyyy"), Convert.ToDateTime(this.TxtEndDateTime.Value).ToString("dd-MM-yyyy") });
				// Hide rather than Close, because closing raises Closed, which shuts down the
				// application.
				this.Hide();
				StartUp.CallGridVouchers(isFirstLoad, this.TxtStartDateTime.Value, this.TxtEndDateTime.Value, filter, System.Convert.ToInt16(cbMauBaoCao2.Value));
			}
		}

		/// <summary>
		/// The checks run in a fixed order. The first one that fails shows its message, focuses the
		/// offending field and sets isValid false, which skips every later check, so at most one
		/// message appears. The date comparison is reached only after both dates pass the null and
		/// validity checks, so the DateTime casts operate on filled values.
		/// </summary>
		private bool CheckValid()
		{
            bool isValid = true;
            if (isValid && (this.TxtStartDateTime.Value == null || this.TxtStartDateTime.Value.ToString() == ""))
            {
				ExMessageBox.Show(050, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				isValid = false;
				this.TxtStartDateTime.Focus();
			}
			if (isValid && this.TxtStartDateTime.IsValueValid == false)
			{
				ExMessageBox.Show(55, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				isValid = false;
				this.TxtStartDateTime.Focus();
				this.TxtStartDateTime.SelectAll();
			}
	        if (isValid && (this.TxtEndDateTime.Value == null || this.TxtEndDateTime.Value.ToString() == ""))
	        {
		        ExMessageBox.Show(65, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
		        isValid = false;
		        this.TxtEndDateTime.Focus();
	        }
	        if (isValid && this.TxtEndDateTime.IsValueValid == false)
	        {
				ExMessageBox.Show(70, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				isValid = false;
				this.TxtEndDateTime.Focus();
				this.TxtEndDateTime.SelectAll();
			}
			if (isValid && (DateTime)this.TxtStartDateTime.Value > (DateTime)this.TxtEndDateTime.Value)
			{
				ExMessageBox.Show(75, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				isValid = false;
				this.TxtStartDateTime.Focus();
				this.TxtStartDateTime.SelectAll();
			}
			if (isValid && !this.txtMaKhach.CheckLostFocus())
			{
				ExMessageBox.Show(080, StartupBase.SysObj, "Mã khách không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				isValid = false;
				this.txtMaKhach.IsFocus = true;
			}
			if (isValid && !this.txtTk.CheckLostFocus())
			{
				ExMessageBox.Show(085, StartupBase.SysObj, "Chưa vào tài khoản!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				isValid = false;
				this.txtTk.IsFocus = true;
			}

            return isValid;
		}

		public string GetFilter()
		{
			// The filter starts with " and 1=1 " so that each condition can simply be appended
			// with another " and ". Voucher numbers are padded on the left with spaces to the
			// database field length. For example, with a length of 6, "42" becomes "    42", which
			// then compares as text against the stored values. Single quotes are doubled. The
			// customer and unit codes match as prefixes through LIKE.
			int so_ct_length = this.BindingSysObj.GetDatabaseFieldLength("so_ct");
			string filter = " and 1=1 ";
			if (!String.IsNullOrEmpty(txtSoCtBatDau.Text))
			{
                filter += " and so_ct >= '" + txtSoCtBatDau.Text.Trim().PadLeft(so_ct_length, ' ').Replace("'", "''") + "'";
			}
			if (!String.IsNullOrEmpty(txtSoCtKetThuc.Text))
			{
                filter += " and so_ct <= '" + txtSoCtKetThuc.Text.Trim().PadLeft(so_ct_length, ' ').Replace("'", "''") + "'";
			}
			if (!String.IsNullOrEmpty(this.txtMaKhach.Text))
			{
				filter += " and ma_kh Like '" + this.txtMaKhach.Text.Replace("'", "''") + "%'";
			}
			if (!String.IsNullOrEmpty(this.txtMaDVCS.Text))
			{
				filter += " and ma_dvcs Like '" + this.txtMaDVCS.Text.Replace("'", "''") + "%'";
			}
            // _GenerateSQLString fills arrStrFilter. Only its first element is added, and only
            // when it is non-empty.
            this.GridSearch._GenerateSQLString();
			if (this.GridSearch.arrStrFilter != null)
			{
				if (!String.IsNullOrEmpty(this.GridSearch.arrStrFilter[0]))
				{
					filter += " and " + this.GridSearch.arrStrFilter[0];
				}
			}
			return filter;

		}

		/// <summary>
		/// The switch uses the type's full name. Strings get their quotes doubled, and a DateTime
		/// becomes yyyyMMdd, e.g. "20240305". Any other type is formatted by string.Format and
		/// wrapped in quotes.
		/// </summary>
		public string ConvertDataToSql(object value, Type ValueType)
		{
			string op = "";
			switch (ValueType.ToString())
			{
				case "System.String":
					op = string.Format("'{0}'", (value as string).Replace("'", "''"));
					break;
				case "System.DateTime":
					op = string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
					break;
				default:
					op = string.Format("'{0}'", value);
					break;
			}
			
			return op;
		}

		private void txtMaKhach_LostFocus(object sender, RoutedEventArgs e)
		{
			// Refreshes the customer name after editing, using the same language rule as on load.
			if (this.txtMaKhach.RowResult != null) this.lblTenKhach.Text = StartupBase.M_LAN.Equals("V") ? this.txtMaKhach.RowResult["ten_kh"].ToString() : this.txtMaKhach.RowResult["ten_kh2"].ToString();
			else this.lblTenKhach.Text = "";
		}

		private void TransactionFrm_KeyDown(object sender, KeyEventArgs e)
		{
			// Escape closes the window, which leads to the same shutdown as the cancel button.
			if (e.Key.Equals(Key.Escape)) this.Close();
		}
		private void TransactionFrm_Closed(object sender, EventArgs e)
		{
			// Ends the whole application, so cancelling the filter exits rather than returning to
			// a caller.
			Application.Current.Shutdown();
		}

        private void txtNoCo_LostFocus(object sender, RoutedEventArgs e)
        {
            // Defaults an empty box to 2 so that the conversion in btnNhan_Click has a value.
            if (string.IsNullOrEmpty(this.txtNoCo.Text)) this.txtNoCo.Value = 2;
        }

        private void txtTk_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Runs before focus leaves the box, so the label matches the code that was just
            // chosen.
            this.lblTenTk.Text = this.txtTk.RowResult == null ? "" : this.txtTk.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_tk" : "ten_tk2"].ToString();
        }

        private void btndstk_du_Click(object sender, RoutedEventArgs e)
        {
            // A fresh dialog is seeded with the trimmed current text. ShowDialog blocks until the
            // user finishes, and the Closed handler then copies the result back.
            oDsTk_du = new DanhSachTk();
            oDsTk_du.strAccounts = this.txtTk_du.Text.Trim();
            oDsTk_du.Closed += new System.EventHandler(oDsTk_du_Closed);
            oDsTk_du.ShowDialog();
        }

        void oDsTk_du_Closed(object sender, EventArgs e)
        {
            // The result goes to both the textbox and StartUp._TK_DU, so later steps see it
            // without reading this form.
            this.txtTk_du.Text = oDsTk_du.strAccounts;
            StartUp._TK_DU = oDsTk_du.strAccounts;
        }

        private void btndstk_ltdu_Click(object sender, RoutedEventArgs e)
        {
            // Same pattern as btndstk_du_Click, targeting txtTk_ltdu and StartUp._TK_LTDU.
            oDsTk_ltdu = new DanhSachTk();
            oDsTk_ltdu.strAccounts = this.txtTk_ltdu.Text.Trim();
            oDsTk_ltdu.Closed += new System.EventHandler(oDsTk_ltdu_Closed);
            oDsTk_ltdu.ShowDialog();
        }

        void oDsTk_ltdu_Closed(object sender, EventArgs e)
        {
            this.txtTk_ltdu.Text = oDsTk_ltdu.strAccounts;
            StartUp._TK_LTDU = oDsTk_ltdu.strAccounts;
        }

        private void btndstk_duthue_Click(object sender, RoutedEventArgs e)
        {
            // Same pattern, targeting txtTk_duthue and StartUp._TK_DU_THUE.
            oDsTk_duthue = new DanhSachTk();
            oDsTk_duthue.strAccounts = this.txtTk_duthue.Text.Trim();
            oDsTk_duthue.Closed += new System.EventHandler(oDsTk_duthue_Closed);
            oDsTk_duthue.ShowDialog();
        }

        void oDsTk_duthue_Closed(object sender, EventArgs e)
        {
            this.txtTk_duthue.Text = oDsTk_duthue.strAccounts;
            StartUp._TK_DU_THUE = oDsTk_duthue.strAccounts;
        }

        private void txtTk_thue_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Refreshes the tax account name by the same language rule.
            this.lblTenTk_thue.Text = this.txtTk_thue.RowResult == null ? "" : this.txtTk_thue.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_tk" : "ten_tk2"].ToString();
        }

        private void txtTk_ck_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Refreshes the name for txtTk_ck in the same way.
            this.lblTenTk_ck.Text = this.txtTk_ck.RowResult == null ? "" : this.txtTk_ck.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_tk" : "ten_tk2"].ToString();
        }

        private void TransactionFrm_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Returns focus to the start date whenever visibility changes, such as when the window
            // is shown again after Hide.
            this.TxtStartDateTime.Focus();
        }
    }
}
