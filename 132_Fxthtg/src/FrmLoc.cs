/*
 * A WPF filter dialog collects a year, a from-period and a to-period, a report type, a group and
 * other lookup filters, then launches a report. On load, the year defaults to the current year,
 * and the period date labels are filled by running the LostFocus handlers. The report type and
 * group come from StartUp.Parameters. On OK, the dialog validates the input and copies the
 * selections into StartUp statics. getFilter then turns the search grid and unit code into a SQL
 * WHERE fragment, the form hides itself and StartUp.CallGridReport runs. Up/Down keys in txtNhom
 * toggle its Tag, which IsEnterToPassObject reads.
 */
using System;
using JalroTra;
using Infragistics.Windows.Editors;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Input;
using System.Data.SqlClient;
using System.Windows.Controls;

namespace Fxthtg
{
	public partial class FrmLoc : SmReport.FormFilter
	{
		/// <summary>
		/// Passed unchanged to StartUp.CallGridReport; nothing here sets it to false.
		/// </summary>
		public bool isFirstLoad=true;
		public FrmLoc()
		{
			InitializeComponent();
		}
		void frmLoc_Loaded(object sender, RoutedEventArgs e)
		{
			// The year must be set before the two LostFocus calls, because they parse txtNam to
			// compute the period dates; they are called with null arguments since neither handler
			// reads them.
			txtNam.Text = DateTime.Now.Year.ToString();
			txtTuKy_LostFocus(null, null);
			txtDenKy_LostFocus(null, null);
			txtNam.Focus();
			// StartUp.Parameters must hold at least two entries: report type first, group second.
			txtKieu_bc.Value = StartUp.Parameters[0];
			txtNhom.Value = StartUp.Parameters[1];
			GridSearch.tableList = StartUp.tableList;
		}


		public Boolean validateInput()
		{
			var kq = 0;
			// Checks run in order and stop at the first failure, which shows a message and focuses
			// that field. For example, from-period 5 and to-period 3 pass both parse checks but
			// fail the comparison.
			if (!int.TryParse(txtTuKy.Text.Trim(), out kq))
			{
				ExMessageBox.Show(150, StartupBase.SysObj, "Từ kỳ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				txtTuKy.Focus(); txtTuKy.SelectAll(); return false;
			}
			else if (!int.TryParse(txtDenKy.Text.Trim(), out kq))
			{ ExMessageBox.Show(155, StartupBase.SysObj, "Từ kỳ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk); txtDenKy.Focus(); txtDenKy.SelectAll(); return false; }
			else if (int.Parse(txtTuKy.Text.Trim()) > int.Parse(txtDenKy.Text.Trim()))
			{ ExMessageBox.Show(160, StartupBase.SysObj, "Từ kỳ phải nhỏ hơn hoặc bằng đến kỳ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk); txtTuKy.Focus(); txtTuKy.SelectAll(); return false; }
			else if (Convert.ToDecimal(txtNam.Value) < 1900 || Convert.ToDecimal(txtNam.Value) > 2078)
			{ ExMessageBox.Show(165, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk); txtNam.Focus(); return false; }
			else return true;
		}
		public string getCondition()
		{
			// Always returns the true predicate " 1=1 " with no filter terms added.
			string sql = " 1=1 ";
			return sql;
		}
		public string getFilter()
		{
			DataView oForm_data = GridSearch.GrdSearch.DataSource as DataView;

			DataRowView remove_R = null;
			// The grid row with column_id ma_bpts is not turned into SQL; its giatri1 value goes
			// to StartUp.g_ma_bp, and the row is deleted and committed by AcceptChanges. A later
			// call no longer finds the row, so g_ma_bp keeps its earlier value.
			var temp = oForm_data.Cast<DataRowView>().FirstOrDefault(x => x["column_id"].ToString().Trim() == "ma_bpts");
			if (temp != null)
			{
				remove_R = temp;
				StartUp.g_ma_bp = remove_R["giatri1"].ToString();
				remove_R.Delete();
			}

			oForm_data.Table.AcceptChanges();
			string sql = " 1=1 ";

            // Prefix match with quotes doubled: the unit code A'B gives ma_dvcs like 'A''B%'.
            if (!string.IsNullOrEmpty(txtMaDVCS.Text.Trim())) sql = sql + " and ma_dvcs like '" + txtMaDVCS.Text.Trim().Replace("'", "''") + "%'";
			// Must run before arrStrFilter is read; only its first element is appended.
			GridSearch._GenerateSQLString();
			if (GridSearch.arrStrFilter != null)
			{
				if (!String.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
					sql = sql + " and " + GridSearch.arrStrFilter[0];
			}
			return sql;
		}
		public string ConvertDataToSql(object value, Type ValueType)   // chuyển dữ liệu sang kiểu sql
		{
			string kq = "";
			// Strings are quoted with inner quotes doubled, DateTime becomes 'yyyyMMdd', and any
			// other value is quoted from its ToString, so 5 gives '5'.
			switch (ValueType.ToString())
			{
				case "System.String":
					kq = string.Format("'{0}'", (value as string).Replace("'", "''")); break;
				case "System.DateTime":
					kq = string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd")); break;

				default:
					kq = string.Format("'{0}'", value);

					break;

			}
			return kq;
		}
		/// <summary>
		/// Thực hiện: Thực thi lệnh sau khi người dùng nhập xong thông tin trên các điều kiện lọc
		/// Phương thức liên quan:
		/// Phương thức này gọi trực tiếp đến: và được gọi bởi: Form FormLoc
		/// </summary>
		private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
		{
			try
			{
				// On failure nothing else happens, because validateInput has already focused the
				// bad field.
				if (validateInput())   //Kiểm tra dữ liệu hợp lệ
				{
					StartUp.g_Nhom = txtNhom.Value.ToString().Trim();			// Nhóm phần tăng giảm tài sản
					StartUp.g_kieu_bc = txtKieu_bc.Text;		// Loại báo cáo Chi tiết/ tổng hợp
					StartUp.g_ma_tg_ts = txtma_tg_ts.Text.Trim();		// Mã tăng giảm tài sản


					// The filter is built before Hide and edits the grid's data, as described in
					// getFilter.
					string p_strFilter = getFilter();
					Hide();

					SmReport.Report.Properties["M_NAM"] = txtNam.Value;
					SmReport.Report.Properties["M_KY1"] = txtTuKy.Value;
					SmReport.Report.Properties["M_KY2"] = txtDenKy.Value;
					// cbMau_bc.Value must render as "True" or "False" for bool.Parse.
					StartUp.CallGridReport(isFirstLoad, int.Parse(txtNam.Text.Trim()), int.Parse(txtTuKy.Text.Trim()), int.Parse(txtDenKy.Text.Trim()), p_strFilter, bool.Parse(cbMau_bc.Value.ToString()));
				}
			}
			catch (Exception ex)
			{
				// Any exception, including parse failures, is only logged, and the form may
				// already be hidden.
				SmErrorLib.ErrorLog.CatchMessage( ex);
			}

		}

		/// Thực hiện: Thực thi lệnh sau khi người dùng nhấn nút hủy bỏ
		/// Phương thức liên quan:
		/// Phương thức này gọi trực tiếp đến: và được gọi bởi: Form FormLoc
		private void gridMain_OnCancel(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void txtNam_GotFocus(object sender, RoutedEventArgs e)
		{
			this.txtNam.SelectAll();
		}

		private void txtTuKy_GotFocus(object sender, RoutedEventArgs e)
		{
			txtTuKy.SelectAll();
		}

		private void txtTuKy_LostFocus(object sender, RoutedEventArgs e)
		{
			// An empty field becomes the current month. Non-numeric input or a period outside 1–12
			// leaves the date label unchanged.
			if (string.IsNullOrEmpty(txtTuKy.Text.Trim().ToString())) txtTuKy.Text = DateTime.Now.Month.ToString();
			DateTime mngay;
			int tuKy, nam;
			if (int.TryParse(txtTuKy.Text.Trim(), out tuKy) && int.TryParse(txtNam.Text.Trim(), out nam) && tuKy > 0 && tuKy < 13)
			{
				// The label shows the first date of the period in that year.
				mngay = LorlaNor.NgayTC.StartOfPeriod(int.Parse(txtNam.Text.ToString()), int.Parse(txtTuKy.Text.Trim()));
				lblTuKyDes.Text = mngay.ToShortDateString();
			}
		}

		private void txtDenKy_GotFocus(object sender, RoutedEventArgs e)
		{
			txtDenKy.SelectAll();
		}

		private void txtDenKy_LostFocus(object sender, RoutedEventArgs e)
		{
			if (string.IsNullOrEmpty(txtDenKy.Text.Trim().ToString())) txtDenKy.Text = DateTime.Now.Month.ToString();
			DateTime mngay;
			int denKy, nam;
			if (int.TryParse(txtDenKy.Text.Trim(), out denKy) && int.TryParse(txtNam.Text.Trim(), out nam) && denKy > 0 && denKy < 13)
			{
				// The label shows the last date of the period in that year.
				mngay = LorlaNor.NgayTC.EndOfPeriod(int.Parse(txtNam.Text.ToString()), int.Parse(txtDenKy.Text.Trim()));
				lblDenKyDes.Text = mngay.ToShortDateString();
			}
		}

		private void txtma_tg_ts_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
		{
			// RowResult is null when the code matches no lookup row, which clears the name. A
			// language of "V" shows ten_tg_ts; any other language shows ten_tg_ts2.
			if (this.txtma_tg_ts.RowResult != null)
			{
				if (StartupBase.M_LAN.ToUpper().Equals("V"))
					txtTen_tg_ts.Text = this.txtma_tg_ts.RowResult["ten_tg_ts"].ToString();
				else
					txtTen_tg_ts.Text = this.txtma_tg_ts.RowResult["ten_tg_ts2"].ToString();
			}
			else
				txtTen_tg_ts.Text = "";
		}

		/// <summary>
		/// Cho dùng phím mũi tên (KeyUp,KeyDown) trong combobox mà không chuyển sang ô kế tiếp
		/// </summary>
		/// <param name="sender"></param>
		/// <returns></returns>
		protected override bool IsEnterToPassObject(object sender)
		{
			// Returns the flag that frmLoc_PreviewKeyDown sets on txtNhom.
			if (sender == txtNhom) { return (bool)txtNhom.Tag; }
			return base.IsEnterToPassObject(sender);
		}

		private void frmLoc_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			switch (e.Key)
			{
				// Up/Down inside txtNhom sets Tag to false. Up/Down elsewhere leaves Tag
				// unchanged, and every other key resets it to true.
				case Key.Up:
				case Key.Down:
					if (e.OriginalSource == txtNhom || e.Source == txtNhom)
					{
						txtNhom.Tag = false;
						return;
					}
					break;
				default:
					txtNhom.Tag = true;
					break;
			}
		}
	}
}
