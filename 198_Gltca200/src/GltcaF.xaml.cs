/*
 * Edits one report-line row, the first row of the DataTable bound as DataContext. On load it reads
 * the width of the ma_so column, trims the stored code, fills defaults for Add, locks fields for
 * View, maps the numeric dau sign to a 1/2 choice and applies the kind rules. txtKind_TextChanged
 * nulls or defaults row columns and enables inputs for each kind. OK checks the code, order number
 * and formula, then writes the sign, audit stamps and padded code back and sets DialogResult.
 */
using System;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Data;
using DalnoLio;
using SmReport4;
using SmDefine;
using ZalsaNex;
using SmErrorLib;
using System.Diagnostics;

namespace Gltca200
{
	public partial class GltcaF : FormFilter
	{
		#region --------- Properties ---------

		/// <summary>
		/// Set by the caller apart from the constructor argument: Mode drives the load defaults and
		/// the OK code check, while the constructor value kept in mode drives the audit stamps.
		/// </summary>
		public SmDefine.ActionTask Mode { get; set; }
		public string Kind { get; set; }
		#endregion

		#region --------- Init and Load ---------

		private SmDefine.ActionTask mode;
		/// <summary>
		/// Optional callback; when set and it returns true for the entered code, OK stops without
		/// closing.
		/// </summary>
		internal ValidateCode CodeIsExisted;
		/// <summary>
		/// Pad width for ma_so on save; the default 8 is replaced on load by the column length in
		/// dmmaubcct.
		/// </summary>
		int ma_so_size = 8;
		/// <summary>
		/// Trimmed code at load; in Edit mode the code check runs only when the entered code
		/// differs from it.
		/// </summary>
		string OldCode = "";
        internal delegate bool ValidateCode(string ma_so);
        public GltcaF(SmDefine.ActionTask mode)
		{
			InitializeComponent();

            this.mode = mode;
        }

		private void FrmGltcaF_Loaded(object sender, RoutedEventArgs e)
		{
			// On a failed parse TryParse stores 0, which txtKind_TextChanged treats as no
			// remembered kind.
			int.TryParse(txtKind.Text, out StartUp.Kind);
			DataTable table = ListFunc.GetSqlTableFieldList("dmmaubcct");
			ma_so_size = ListFunc.GetLengthColumn(table, "ma_so");

			DataTable dataTable = (this.DataContext as DataTable);
			DataRow row = dataTable.Rows[0];
			// Trimming undoes the PadRight done on save, so "01      " compares equal to an
			// entered "01".
			row["ma_so"] = OldCode = row["ma_so"].ToString().Trim();


			if (Mode == SmDefine.ActionTask.Add)
			{
				txtStt.Text = "";
				txtMa_so.Text = "";
				txtChi_tieu.Text = "";
				txtChi_tieu2.Text = "";
				txtTh_minh.Text = "";
				txtIn_ck.Text = "1";
				txtBold.Text = "0";
				txtKind.Text = "1";
				txtThuChi.Text = "1";
				txtNoCo.Text = "1";
				txtLoai_sd.Text = "1";
				txtKhong_am.Text = "0";
				txtLoai_cn.Text = "0";
				txtTk_no.Text = "";
				txtTk_co.Text = "";
				txtCach_tinh.Text = "";
			}

			if (Mode == SmDefine.ActionTask.View)
			{
				txtStt.IsReadOnly = true;
				txtMa_so.IsReadOnly = true;
				txtChi_tieu.IsReadOnly = true;
				txtChi_tieu2.IsReadOnly = true;
				txtTh_minh.IsReadOnly = true;
				txtIn_ck.IsReadOnly = true;
				txtBold.IsReadOnly = true;
				txtKind.IsReadOnly = true;
				txtThuChi.IsReadOnly = true;
				txtNoCo.IsReadOnly = true;
				txtLoai_sd.IsReadOnly = true;
				txtKhong_am.IsReadOnly = true;
				txtLoai_cn.IsReadOnly = true;
				txtTk_no.IsReadOnly = true;
				txtTk_co.IsReadOnly = true;
				txtCach_tinh.IsReadOnly = true;
			}

			Debug.WriteLine(row["dau"], "Dấu");
			// A positive dau maps to choice 1, zero or negative to 2; a null dau leaves the text
			// empty, which then falls back to the first mask character.
			decimal dau = 1;
			if (!(row["dau"] is DBNull) && row["dau"]!=null)
			{
				dau = (decimal)row["dau"];
				if (dau > 0)
					txtThuChi.Text = "1";
				else txtThuChi.Text = "2";
			}
			else
				txtThuChi.Text = "";

			if (txtThuChi.Text.Trim().Length == 0)
				txtThuChi.Text = txtThuChi.InputMask.Substring(0, 1);

			if (txtIn_ck.Text.Trim().Length == 0)
				txtIn_ck.Text = txtIn_ck.InputMask.Substring(0, 1);
			if (txtBold.Text.Trim().Length == 0)
				txtBold.Text = txtBold.InputMask.Substring(0, 1);

			// Applies the kind rules once at load, with null arguments since no event fired.
			txtKind_TextChanged(null, null);
			txtStt.Focus();
		}

		#endregion

		#region --------- Events ---------
		public System.Data.DataTable ReportDataTemplate { get; set; }

		private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
		{
			DataRow row = (this.DataContext as DataTable).Rows[0];

			// Remembers the last kind so the next blank kind field is filled with it.
			int.TryParse(txtKind.Text, out StartUp.Kind);

            // && binds tighter than ||, so the OldCode test applies only to Edit; Add and Copy
            // always check.
            if ((this.Mode == SmDefine.ActionTask.Add || this.Mode == SmDefine.ActionTask.Copy || this.Mode == SmDefine.ActionTask.Edit && OldCode != txtMa_so.Text) && CodeIsExisted != null)
            {
                if (CodeIsExisted(txtMa_so.Text))
					return;
            }

			// Kind 3 keeps only the formula and clears both accounts; every other kind clears the
			// formula.
			if (txtKind.Text == "3")
			{
				txtTk_no.Text = "";
				txtTk_co.Text = "";
			}
			else
                txtCach_tinh.Text = "";

			if (txtStt.Value is DBNull || txtStt.Value == null || txtStt.Value.ToString() == "0")
			{
                ExMessageBox.Show(2345, "Chưa nhập số thứ tự!", MessageBoxButton.OK, MessageBoxImage.Information);
				txtStt.Focus();
			}
			else if (this.txtKind.Text == "3" && this.txtCach_tinh.Text.Trim() == "")
			{
                ExMessageBox.Show(2350, "Chưa khai báo công thức!", MessageBoxButton.OK, MessageBoxImage.Information);
				txtCach_tinh.Focus();
			}
			else if (txtKind.Text == "3" && !GltcaLoc.CheckNorm(this.ReportDataTemplate.Copy(), this.txtCach_tinh.Text, true))
			{
				return;
			}
			else
			{
				// Reverse of the load mapping: choice 1 stores +1, 2 stores -1, anything else
				// null.
				if (txtThuChi.Text.Trim() == "1")
					row["dau"] = 1;
				else if (txtThuChi.Text.Trim() == "2")
					row["dau"] = -1;
				else
					row["dau"] = DBNull.Value;

				if (mode != SmDefine.ActionTask.View)
				{
					// Creation stamps are written only for new rows; the modified stamps below on
					// every save, from the first UserInfo row.
					if (mode == SmDefine.ActionTask.Add || mode == SmDefine.ActionTask.Copy)
					{
						row["date0"] = DateTime.Now.Date;
						row["time0"] = DateTime.Now.ToString("HH:mm:ss");
						row["user_id0"] = int.Parse(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
						row["user_name0"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
					}
					row["date"] = DateTime.Now.Date;
					row["time"] = DateTime.Now.ToString("HH:mm:ss");
					row["user_id"] = int.Parse(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
					row["user_name"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();

					// For example "01" becomes "01" followed by six spaces when the width is 8.
					row["ma_so"] = row["ma_so"].ToString().Trim().PadRight(ma_so_size);
				}
				object o = row["khong_am"];
				object o2 = row["khong_am2"];
				// Closes the window; every failed check above returns before this.
				this.DialogResult = true;
			}
		}

		private void txtKind_LostFocus(object sender, RoutedEventArgs e)
		{
			if (this.txtKind.Text != "2")
				txtTk_no.Focus();
			else
				this.txtCach_tinh.Focus();
		}

		/// <summary>
		/// Keeps row columns consistent with the kind: 3 nulls thuchi, loai_cn and no_co; 1
		/// defaults them only where null; 2 defaults no_co and nulls loai_cn.
		/// </summary>
		private void txtKind_TextChanged(object sender, RoutedPropertyChangedEventArgs<string> e)
		{
			// Cho kế toán nhập nhiều loại báo cáo. Nhập xong file, tự động lấy loại theo giá trị cuối cùng
			if (string.IsNullOrEmpty(this.txtKind.Text) && StartUp.Kind != 0)
				txtKind.Text = StartUp.Kind.ToString();

			DataRow row = (this.DataContext as DataTable).Rows[0];

			if (txtKind.Text == "3")
			{
				row["thuchi"] = DBNull.Value;
				row["loai_cn"] = DBNull.Value;
				row["no_co"] = DBNull.Value;
			}
			else if (txtKind.Text == "1")
			{
				if (row["thuchi"] == DBNull.Value)
					row["thuchi"] = 1;
				if (row["no_co"] == DBNull.Value)
					row["no_co"] = 1;
				if (row["loai_cn"] == DBNull.Value)
					row["loai_cn"] = 0;
			}
			else if (txtKind.Text == "2")
			{
				if (row["no_co"] == DBNull.Value)
					row["no_co"] = 1;

				row["loai_cn"] = DBNull.Value;
			}


			// Only kind 1 keeps loai_sd and khong_am, defaulting each to 1 when null.
			if (txtKind.Text != "1")
			{
				row["loai_sd"] = DBNull.Value;
				row["khong_am"] = DBNull.Value;
				row["khong_am2"] = DBNull.Value;
			}
			else
			{
				if (row["loai_sd"] == DBNull.Value)
					row["loai_sd"] = 1;

				if (row["khong_am"] == DBNull.Value)
					row["khong_am"] = 1;
			}
			// Kinds 3 and 4 disable debit account, sign and debit/credit; credit account is open
			// only for 2, the kind-1 flags only for 1, the formula only for 3.
			txtTk_no.IsEnabled = (this.txtKind.Text != "3" && this.txtKind.Text != "4");
			txtTk_co.IsEnabled = this.txtKind.Text == "2";
			txtThuChi.IsEnabled = (this.txtKind.Text != "3" && this.txtKind.Text != "4");
			txtKhong_am.IsEnabled = this.txtKind.Text == "1";
			txtLoai_cn.IsEnabled = this.txtKind.Text == "1";
			txtLoai_sd.IsEnabled = this.txtKind.Text == "1";
			txtNoCo.IsEnabled = (this.txtKind.Text != "3" && this.txtKind.Text != "4");
			txtCach_tinh.IsEnabled = this.txtKind.Text == "3";
		}
		#endregion

	}

	[ValueConversion(typeof(decimal), typeof(bool))]
	class KhongAmConvertor : IValueConverter
	{
		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter,
			   System.Globalization.CultureInfo culture)
		{
			// The unboxing cast throws when the bound value is not a boxed decimal, such as
			// DBNull.
			decimal dec = (decimal)value;

			return dec == 1;
		}

		public object ConvertBack(object value, Type targetType, object parameter,
			   System.Globalization.CultureInfo culture)
		{
			// Returns a boxed int, 1 for true and 0 for false.
			return ((bool)value) ? 1 : 0;
		}

		#endregion
	}}
