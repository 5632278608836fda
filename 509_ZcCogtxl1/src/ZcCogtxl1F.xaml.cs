/*
 * Dialog for editing one report line held in the first row of the DataTable set as DataContext. On
 * load it records the original code, fills blank one-character fields from their input masks and
 * enables fields by kind. OK checks for a duplicate code through the CodeIsExisted delegate and
 * clears the fields the kind does not use. It then validates the order number and formula, writes
 * display-name columns into the row and closes. ShowDialog reports whether OK got that far.
 */
using System;
using System.Windows.Controls;
using JalroTra;
using static JalroTra.Base;
using SmDefine;
using SmReport;
using SysLib;

namespace ZcCogtxl1
{
	public partial class ReportLineDialog : FormFilter
	{
		/// <summary>
		/// Becomes true only after OK passes every check; ShowDialog returns it.
		/// </summary>
		private bool bResult=false;
		private ActionTask mode;
		private string kind;
		/// <summary>
		/// Code as loaded, so an edit that keeps the same code skips the duplicate check.
		/// </summary>
		private string OldCode = "";
		private System.Data.DataTable reportDataTemplate;

		public ActionTask Mode
		{
			get { return mode; }
			set { mode = value; }
		}

		public string Kind
		{
			get { return kind; }
			set { kind = value; }
		}

		public ReportLineDialog()
		{
			InitializeComponent();
		}

		private void FrmZcCogtxl1F_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			// The dialog edits this first row in place; DataContext must be a DataTable with at
			// least one row.
			System.Data.DataRow dr = (DataContext as System.Data.DataTable).Rows[0];
			OldCode = dr["ma_so"].ToString();
		    // Each blank field takes the first character of its own input mask as its default.
		    if (txtKieu_ct.Text.Trim().Length == 0) txtKieu_ct.Text = txtKieu_ct.InputMask.Substring(0, 1);
		    if (txtIn_ck.Text.Trim().Length == 0) txtIn_ck.Text = txtIn_ck.InputMask.Substring(0, 1);
		    if (txtBold.Text.Trim().Length == 0) txtBold.Text = txtBold.InputMask.Substring(0, 1);
			// Called with nulls to apply the enabling rules for the loaded kind.
			txtKind_TextChanged(null, null);
			txtStt.Focus();
		}

		public System.Data.DataTable ReportDataTemplate
		{
			get { return reportDataTemplate; }
			set { reportDataTemplate = value; }
		}

		internal delegate bool ValidateCode(string ma_so);

        /// <summary>
        /// Supplied by the caller; returning true means the code is taken and OK stops. When unset,
        /// no duplicate check runs.
        /// </summary>
        internal ValidateCode CodeIsExisted;
        
        private void ConfirmGridView_OnOk(object sender, System.Windows.RoutedEventArgs e)
		{
			if (Mode == ActionTask.Add || (Mode == ActionTask.Edit && OldCode != txtMa_so.Text))
			{
				if (CodeIsExisted != null)
				{
					if (CodeIsExisted(txtMa_so.Text))
						return;
				}
			}
            // Kind "2" works by formula, so the account fields are cleared; any other kind clears
            // the formula. This runs before the checks below, so the clearing stays even if OK
            // then stops.
            if (txtKind.Text == "2")
            {
                txtTk_no.Text = "";
                txtTk_co.Text = "";
            }
            else txtCach_tinh.Text = "";
            // A missing, DBNull or 0 order number counts as not entered.
            if ((txtStt.Value is System.DBNull) || (txtStt.Value == null) || (txtStt.Value.ToString() == "0"))
			{
				ExMessageBox.Show(2345, StartupBase.SysObj, "Chưa nhập số thứ tự!", StartupBase.SysObj.GetSysVar("M_FAST_VER").ToString(), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
				txtStt.Focus();
				return;
			}
            if (txtKind.Text == "2" && txtCach_tinh.Text.Trim()=="")
            {
                ExMessageBox.Show(2350, StartupBase.SysObj, "Chưa khai báo công thức!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                txtCach_tinh.Focus();
                return;
            }
            // The formula is checked against a copy of ReportDataTemplate, which must be set
            // before OK is pressed for kind "2".
            if (txtKind.Text=="2" && !FilterWindow.CheckNorm(this.ReportDataTemplate.Copy(), txtCach_tinh.Text, true))
            {
                return;
            }
            System.Data.DataRow newRow = (DataContext as System.Data.DataTable).Rows[0];
			SetName(newRow);
			bResult = true;
			Close();
		}

		/// <summary>
		/// Writes Vietnamese (ten_*) and English (ten_*2) display columns from the code columns.
		/// For example, in_ck "1" gives "1 - Có in" and "1 - Yes". An unrecognized code leaves the
		/// existing names as they are.
		/// </summary>
		private void SetName(System.Data.DataRow row)
		{
			string t = row["in_ck"].ToString().Trim();
            switch (t)
			{
				case "0":
					row["ten_in_ck"] = "0 - Không in";
                    row["ten_in_ck2"] = "0 - No";
					break;
				case "1":
					row["ten_in_ck"] = "1 - Có in";
                    row["ten_in_ck2"] = "1 - Yes";
					break;
			}
			t = row["bold"].ToString().Trim();
			switch (t)
			{
				case "0":
					row["ten_bold"] = "0 - Không đậm";
                    row["ten_bold2"] = "0 - Regular";
					break;
				case "1":
					row["ten_bold"] = "1 - Đậm";
                    row["ten_bold2"] = "1 - Bold";
					break;
			}
			t = row["kind"].ToString().Trim();
			switch (t)
			{
				case "1":
					row["ten_kind"] = "1 - Tính theo tk";
                    row["ten_kind2"] = "1 - By account";
					break;
				case "2":
					row["ten_kind"] = "2 - Tính theo công thức";
                    row["ten_kind2"] = "2 - By formula";
					break;
			}
			t = row["kieu_ct"].ToString().Trim();
			switch (t)
			{
				case "1":
					row["ten_kieu_ct"] = "1 - Tính theo phát sinh";
                    row["ten_kieu_ct2"] = "1 - By arising";
					break;
				case "2":
					row["ten_kieu_ct"] = "2 - Theo số dư đầu";
                    row["ten_kieu_ct2"] = "2 - By opening balance";
					break;
				case "3":
					row["ten_kieu_ct"] = "3 - Theo số dư cuối";
                    row["ten_kieu_ct2"] = "3 - By closing balance";
					break;
			}
		}

		
		/// <summary>
		/// Blocks until the dialog closes, then returns true only if OK completed; any other close
		/// returns false.
		/// </summary>
		public bool ShowDialog()
		{
			base.ShowDialog();
			return bResult;
		}

        /// <summary>
        /// Every CustomTextBox is treated as a control where Enter passes on; other senders use the
        /// base rule.
        /// </summary>
        protected override bool IsEnterToPassObject(object sender)
        {
            if (sender is CustomTextBox)
                return true;
            return base.IsEnterToPassObject(sender);
        }

        private void txtKind_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        private void txtKind_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A blank kieu_ct defaults to "1".
            if (txtKieu_ct.Text.Trim().Length == 0) txtKieu_ct.Text = "1";
            // Only kind "2" enables the formula field. Any other text, blank included, enables the
            // account fields and kieu_ct instead.
            txtTk_no.IsEnabled = txtKind.Text != "2";
            txtTk_co.IsEnabled = txtKind.Text != "2";
            txtKieu_ct.IsEnabled = txtKind.Text != "2";
            txtCach_tinh.IsEnabled = txtKind.Text == "2";
        }

        private void txtKieu_ct_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
	}
}
