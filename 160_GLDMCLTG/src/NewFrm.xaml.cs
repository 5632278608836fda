/*
 * A dialog that adds, edits or views one row of the per-year dmcltg table, which ties an account
 * (tk) and its currency (ma_nt) to two further accounts (tk_cl_co, tk_cl_no). The constructor
 * picks a record from the browse grid, and Form_Loaded copies that record into the controls and
 * adjusts them for StartUp.currActionTask. OK runs the lookup checks, then KiemTraRangBuocF4 (add)
 * or KiemTraRangBuocF3 (edit), then Them_SuaCacTkChenhLechTyGia. That method calls the GLDMCLTG_F3
 * stored procedure and then either builds a new row for StartUp.SetActionNew or writes the changes
 * back into the grid record. The fields currRecord, editId and tkOld are filled at load and read
 * again during validation and saving.
 */
using System.Windows;
using System.Windows.Input;
using JalroTra;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using SmDefine;
using System.Data.SqlClient;
using System.Data;
using System.Linq;
using System;

namespace GLDMCLTG
{
    /// <summary>
    /// Interaction logic for NewFrm.xaml
    /// </summary>
    public partial class NewFrm : Form
	{
		/// <summary>
		/// The grid record this form shows; it stays null when the grid has no rows.
		/// </summary>
		private DataRecord currRecord;
		EditModeBindingObject FormInEditMode;
		int editId = -1;
		/// <summary>
		/// The account loaded from the record, so that editing only re-checks for duplicates when
		/// the account has changed.
		/// </summary>
		string tkOld = "";

		public NewFrm()
		{
			InitializeComponent();
			FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");
			// Uses the browse's active record only when it is a real row (Index != -1). Otherwise
			// it falls back to the first record of frmBrw's grid and makes that one active.
			if (StartUp.oBrowse.ActiveRecord != null && StartUp.oBrowse.ActiveRecord.Index != -1) currRecord = StartUp.oBrowse.ActiveRecord;
			else
			{
				if (StartUp.oBrowse.frmBrw.oBrowse.Records.Count > 0)
				{
					currRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0] as DataRecord;
					StartUp.oBrowse.frmBrw.oBrowse.ActiveRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0];
				}
			}
		}

		private void Form_Loaded(object sender, RoutedEventArgs e)
		{
			txtStt.Focus();
			// Limits the account lookup to rows with loai_tk = 1 and a non-empty ma_nt that
			// differs from StartupBase.M_MA_NT0.
			txtTK.Filter = "loai_tk = 1 AND ma_nt <> '' AND ma_nt <> '" + StartupBase.M_MA_NT0 + "'";
			try
			{
				// Runs for every action, Add included, so Add starts from the selected row's
				// values and then overrides stt and status below.
				if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == RecordType.DataRecord)
				{
					editId = (int)(currRecord.DataItem as DataRowView)["id"];
					tkOld = currRecord.Cells["tk"].Value.ToString();
					txtStt.Value = currRecord.Cells["stt"].Value;
					txtTenBT.Text = currRecord.Cells["ten_bt"].Value.ToString();
					txtTK.Text = currRecord.Cells["tk"].Value.ToString();
					txtMaNT.Text = currRecord.Cells["ma_nt"].Value.ToString();
					txtTk_cl_co.Text = currRecord.Cells["tk_cl_co"].Value.ToString();
					txtTk_cl_no.Text = currRecord.Cells["tk_cl_no"].Value.ToString();
					txtstatus.Text = currRecord.Cells["status"].Value.ToString();
					// Currency is read-only because the txtTK branch of
					// AutoCompleteTextBox_LostFocus fills it from the chosen account.
					txtMaNT.IsReadOnly = true;
					txtMaNT.IsTabStop = false;
					// SearchInit followed by a direct call to the LostFocus handler fills the name
					// labels as if the user had just left each box.
					txtTK.SearchInit();
					AutoCompleteTextBox_LostFocus(txtTK, null);
					txtTk_cl_co.SearchInit();
					AutoCompleteTextBox_LostFocus(txtTk_cl_co, null);
					txtTk_cl_no.SearchInit();
					AutoCompleteTextBox_LostFocus(txtTk_cl_no, null);
				}
				switch (StartUp.currActionTask)
				{
					case ActionTask.Add:
						txtStt.Text = StartUp.GetSTT().ToString();
						txtstatus.Text = "1";
						break;
					case ActionTask.Edit:
						if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == RecordType.DataRecord)
							txtStt.Text = currRecord.Cells["stt"].Value.ToString();
						// In edit mode, a scalar of "1" from GLDMCLTG_CheckExist for this stt and
						// year locks the stt box. Any failure is swallowed, which leaves stt
						// editable.
						SqlCommand cmdx = new SqlCommand("GLDMCLTG_CheckExist");
						cmdx.CommandType = System.Data.CommandType.StoredProcedure;
						cmdx.Parameters.Add("@stt", SqlDbType.VarChar).Value = Sys.Data.ToInt(currRecord.Cells["stt"].Value);
						cmdx.Parameters.Add("@nam", SqlDbType.Decimal).Value = StartUp.m_year;
						try
						{
							string isExsit = Sql.ExcuteScalar(cmdx).ToString();
							txtStt.IsReadOnly = isExsit == "1" ? true : false;
						}
						catch (Exception ex)
						{
						}
						break;
					case ActionTask.View:
						// View mode swaps the OK/Cancel pair for a lone Close button.
						btnOkCancel.Visibility = Visibility.Collapsed;
						btnClose.Visibility = Visibility.Visible;
						btnClose.Focus();
						if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == RecordType.DataRecord)
						{
							txtStt.Text = currRecord.Cells["stt"].Value.ToString();
						}
						break;
				}
			}
			catch (Exception ex)
			{
				// Any load error is only shown; the form stays open with whatever was filled so
				// far.
				MessageBox.Show(ex.Message);
			}
		}

		private void AutoCompleteTextBox_LostFocus(object sender, RoutedEventArgs e)
		{
			var txt = sender as AutoCompleteTextBox;
			// Does nothing when the lookup matched no row. For non-"V" languages, each branch
			// overwrites the label with the *2 column.
			if (txt.RowResult == null) return;
			switch (txt.Name)
			{
				case "txtTK":
					lblTenTK.Text = txtTK.RowResult["ten_tk"].ToString();
					txtMaNT.Text = txtTK.RowResult["ma_nt"].ToString();
					if (StartupBase.M_LAN != "V") lblTenTK.Text = txtTK.RowResult["ten_tk2"].ToString();
					// Re-runs the currency lookup after ma_nt was set, so txtMaNT.RowResult
					// matches the new currency before its name is read.
					txtMaNT.SearchInit();
					lblTenNT.Text = txtMaNT.RowResult["ten_nt"].ToString();
					if (StartupBase.M_LAN != "V") lblTenNT.Text = txtMaNT.RowResult["ten_nt2"].ToString();
					break;
				case "txtTk_cl_co":
					lblTen_tk_cl_co.Text = txtTk_cl_co.RowResult["ten_tk"].ToString();
					if (StartupBase.M_LAN != "V") lblTen_tk_cl_co.Text = txtTk_cl_co.RowResult["ten_tk2"].ToString();
					break;
				case "txtTk_cl_no":
					lblTen_tk_cl_no.Text = txtTk_cl_no.RowResult["ten_tk"].ToString();
					if (StartupBase.M_LAN != "V") lblTen_tk_cl_no.Text = txtTk_cl_no.RowResult["ten_tk2"].ToString();
					break;
			}
		}

		public void EnableEditMode(bool isEditMode)
		{
			FormInEditMode.IsEditMode = isEditMode;
			// IsCancel follows the edit flag.
			IsCancel = isEditMode;
		}

		private void btnOkCancel_OnOk(object sender, RoutedEventArgs e)
		{
			// The lookup boxes are checked in order, and the first invalid one gets focus without
			// saving. Only Edit and Add save, so View does nothing here. Wrapped SQL errors from
			// the save end in the message box below.
			if (!txtTK.CheckLostFocus()) { txtTK.IsFocus = true; }
			else if (!txtTk_cl_co.CheckLostFocus()) { txtTk_cl_co.IsFocus = true; }
			else if (!txtTk_cl_no.CheckLostFocus()) { txtTk_cl_no.IsFocus = true; }
			else
			{
				try
				{
					switch (StartUp.currActionTask)
					{
						case ActionTask.Edit:
							if (!KiemTraRangBuocF3()) return;
							Them_SuaCacTkChenhLechTyGia("S");
							break;
						case ActionTask.Add:
							if (!KiemTraRangBuocF4()) return;
							Them_SuaCacTkChenhLechTyGia("M");
							break;
					}
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.Message);
				}
			}
		}

		private void btnOkCancel_OnCancel(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void txtMasked_LostFocus(object sender, RoutedEventArgs e)
		{
			var txt = sender as MaskedTextBox;
			// An empty masked box gets the first character of its InputMask.
			if (txt.Text.Trim() == "") txt.Text = txt.InputMask.Substring(0, 1);
		}

		public bool KiemTraRangBuocF4()
		{
			
			// For an add, stt must pass StartUp.CheckStt and the account must not already exist
			// for the year (message 665).
			if (!StartUp.CheckStt(txtStt.nValue)) { txtStt.Focus(); return false; }
			
			if (this.KiemTraButToanChenhLechTyGiaDaCo())
			{
				ExMessageBox.Show(665, StartupBase.SysObj, "Bút toán chênh lệch tỷ giá " +
									"đã có!", "", MessageBoxButton.OK, MessageBoxImage.Information);
				txtTK.IsFocus = true;
				return false;
			}
			

			return true;
		}

		public bool KiemTraRangBuocF3()
		{
			
			// stt is re-checked only when there is no record or the trimmed text differs from the
			// grid value. Example: grid "5", box "5 " → no check.
			if (currRecord == null || txtStt.Text.Trim() != currRecord.Cells["stt"].Value.ToString().Trim())
			{
				if (!StartUp.CheckStt(txtStt.nValue)) { txtStt.Focus(); return false; }
			}

			
			// Comparing with tkOld keeps an unchanged account from matching its own row in the
			// duplicate count.
			if (txtTK.Text.Trim() != tkOld.Trim())
			{
				if (this.KiemTraButToanChenhLechTyGiaDaCo())
				{
					ExMessageBox.Show(675, StartupBase.SysObj,	
										"Bút toán chênh lệch tỷ giá đã có!", "", MessageBoxButton.OK, MessageBoxImage.Information);
					txtTK.IsFocus = true;
					return false;
				}
			}
			

			return true;
		}

		private bool KiemTraTKChenhLechTyGiaDao(string tk)
		{
			// Exact match against the comma-separated entries, with no trimming: for "111, 112",
			// the second entry is " 112", so "112" is not matched.
			string[] chk = StartUp.M_DS_TK_CLTG_DAO.Split(',');
			foreach (string value in chk) if (tk == value) return true;
			return false;
		}

		private bool KiemTraSttDaCo()
		{
			string stt = txtStt.Text;
			// Counts rows with the same year and stt; a count above 0 means the number is taken.
			string sqlConn = "SELECT COUNT(stt) AS count FROM dmcltg WHERE nam = @nam AND stt = @stt";
			SqlCommand cmd = new SqlCommand(sqlConn);
			cmd.CommandType = System.Data.CommandType.Text;
			cmd.Parameters.Add("@nam", SqlDbType.Decimal).Value = StartUp.m_year;
			cmd.Parameters.Add("@stt", SqlDbType.Int).Value = stt;
			try
			{
				int count = 0;
				count = (int)StartupBase.SysObj.ExcuteScalar(cmd);
				return count > 0;
			}
			catch (Exception ex)
			{
				// Failures are rethrown wrapped, with the prefix "SQLERROR" followed by the
				// original exception text.
				throw new Exception("SQLERROR" + ex);
			}
		}

		private bool KiemTraButToanChenhLechTyGiaDaCo()
		{
			// The account is trimmed before the count, so trailing spaces do not hide a duplicate.
			string tk = txtTK.Text.Trim();
			string sqlConn = "SELECT COUNT(stt) FROM dmcltg WHERE nam = @nam AND  tk = @tk";

			SqlCommand cmd = new SqlCommand(sqlConn);
			cmd.CommandType = System.Data.CommandType.Text;
			cmd.Parameters.Add("@nam", SqlDbType.Decimal).Value = StartUp.m_year;
			cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
			try
			{
				int count = (int)StartupBase.SysObj.ExcuteScalar(cmd);
				return count > 0;
			}
			catch (Exception ex)
			{
				throw new Exception("SQLERROR: " + ex);
			}
		}

		private void Them_SuaCacTkChenhLechTyGia(string moiSua)
		{
			DataRow drDM;

			SqlCommand cmd = new SqlCommand("GLDMCLTG_F3");
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.Parameters.Add("@stt", SqlDbType.Int).Value = int.Parse(txtStt.Text);
			if (editId == -1)
				cmd.Parameters.Add("@id", SqlDbType.Int).Value = DBNull.Value;
			else
				cmd.Parameters.Add("@id", SqlDbType.Int).Value = editId;
			cmd.Parameters.Add("@ten_bt", SqlDbType.NVarChar).Value = txtTenBT.Text;
			cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = txtTK.Text;
			cmd.Parameters.Add("@ma_nt", SqlDbType.VarChar).Value = txtMaNT.Text;
			cmd.Parameters.Add("@tk_cl_co", SqlDbType.VarChar).Value = txtTk_cl_co.Text;
			cmd.Parameters.Add("@tk_cl_no", SqlDbType.VarChar).Value = txtTk_cl_no.Text;
			cmd.Parameters.Add("@status", SqlDbType.Char).Value = txtstatus.Text;
			cmd.Parameters.Add("@user_id", SqlDbType.Decimal).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString();
			cmd.Parameters.Add("@nam", SqlDbType.Decimal).Value = decimal.Parse(StartUp.m_year);
			cmd.Parameters.Add("@moi_sua", System.Data.SqlDbType.Char).Value = moiSua;
			try
			{
				DataSet result = StartupBase.SysObj.ExcuteReader(cmd);
				// The grid is only updated when the procedure returns at least one table.
				if (result.Tables.Count > 0)
				{
					switch (moiSua)
					{
						case "M":
							// The new row sets both the creation fields (date0, time0, user_name0)
							// and the modification fields to the same values.
							drDM = StartUp.dt.NewRow();
							drDM["stt"] = int.Parse(txtStt.Text);
							drDM["ten_bt"] = txtTenBT.Text;
							drDM["tk"] = txtTK.Text;
							drDM["tk_cl_co"] = txtTk_cl_co.Text;
							drDM["tk_cl_no"] = txtTk_cl_no.Text;
							drDM["status"] = txtstatus.Value;
							drDM["ma_nt"] = txtMaNT.Text;
							drDM["date"] = drDM["date0"] = DateTime.Today.Date;
							// Keeps hh:mm:ss, e.g. 14:05:09.1234567 → "14:05:09".
							drDM["time"] = drDM["time0"] = DateTime.Now.TimeOfDay.ToString().Substring(0, 8);
							drDM["user_name"] = drDM["user_name0"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"];
							if (txtTK.RowResult != null)
							{
								drDM["ten_tk"] = txtTK.RowResult["ten_tk"];
								drDM["ten_tk2"] = txtTK.RowResult["ten_tk2"];
							}
							if (txtTk_cl_co.RowResult != null)
							{
								drDM["ten_tk_cl_co"] = txtTk_cl_co.RowResult["ten_tk"];
								drDM["ten_tk_cl_co2"] = txtTk_cl_co.RowResult["ten_tk2"];
							}
							if (txtTk_cl_no.RowResult != null)
							{
								drDM["ten_tk_cl_no"] = txtTk_cl_no.RowResult["ten_tk"];
								drDM["ten_tk_cl_no2"] = txtTk_cl_no.RowResult["ten_tk2"];
							}
							// Status "0" gets the not-in-use labels; any other value gets the
							// in-use labels.
							if (txtstatus.Text.Trim() == "0")
							{
								drDM["ten_trang_thai"] = "0 - Không còn sử dụng";
								drDM["ten_trang_thai2"] = "0 - None";
							}
							else
							{
								drDM["ten_trang_thai"] = "1 - Còn sử dụng";
								drDM["ten_trang_thai2"] = "1 - Using";
							}
							// The new row's id is the first cell of the procedure's first result
							// table.
							drDM["id"] = result.Tables[0].Rows[0][0];
							StartUp.SetActionNew(drDM);
							break;
						case "S":
							// Edit writes straight into the grid cells; the creation fields are
							// left as they were.
							currRecord.Cells["stt"].Value = int.Parse(txtStt.Text);
							currRecord.Cells["ten_bt"].Value = txtTenBT.Text;
							currRecord.Cells["tk"].Value = txtTK.Text;
							currRecord.Cells["tk_cl_co"].Value = txtTk_cl_co.Text;
							currRecord.Cells["tk_cl_no"].Value = txtTk_cl_no.Text;
							currRecord.Cells["status"].Value = txtstatus.Value;
							currRecord.Cells["ma_nt"].Value = txtMaNT.Text;
							currRecord.Cells["date"].Value = DateTime.Today.Date;
							currRecord.Cells["time"].Value = DateTime.Now.TimeOfDay.ToString().Substring(0, 8);
							currRecord.Cells["user_name"].Value = StartupBase.SysObj.UserInfo.Rows[0]["user_name"];
							if (txtTK.RowResult != null)
							{
								// The name and label columns are written only when the grid has a
								// field with that name.
								if (currRecord.Cells.Any(x => x.Field.Name == "ten_tk")) currRecord.Cells["ten_tk"].Value = txtTK.RowResult["ten_tk"];
								if (currRecord.Cells.Any(x => x.Field.Name == "ten_tk2")) currRecord.Cells["ten_tk2"].Value = txtTK.RowResult["ten_tk2"];
							}
							if (txtTk_cl_co.RowResult != null)
							{
								if (currRecord.Cells.Any(x => x.Field.Name == "ten_tk_cl_co")) currRecord.Cells["ten_tk_cl_co"].Value = txtTk_cl_co.RowResult["ten_tk"];
								if (currRecord.Cells.Any(x => x.Field.Name == "ten_tk_cl_co2")) currRecord.Cells["ten_tk_cl_co2"].Value = txtTk_cl_co.RowResult["ten_tk2"];
							}
							if (txtTk_cl_no.RowResult != null)
							{
								if (currRecord.Cells.Any(x => x.Field.Name == "ten_tk_cl_no")) currRecord.Cells["ten_tk_cl_no"].Value = txtTk_cl_no.RowResult["ten_tk"];
								if (currRecord.Cells.Any(x => x.Field.Name == "ten_tk_cl_no2")) currRecord.Cells["ten_tk_cl_no2"].Value = txtTk_cl_no.RowResult["ten_tk2"];
							}
							if (txtstatus.Text.Trim() == "0")
							{
								if (currRecord.Cells.Any(x => x.Field.Name == "ten_trang_thai")) currRecord.Cells["ten_trang_thai"].Value = "0 - Không còn sử dụng";
								if (currRecord.Cells.Any(x => x.Field.Name == "ten_trang_thai2")) currRecord.Cells["ten_trang_thai2"].Value = "0 - None";
							}
							else
							{
								if (currRecord.Cells.Any(x => x.Field.Name == "ten_trang_thai")) currRecord.Cells["ten_trang_thai"].Value = "1 - Còn sử dụng";
								if (currRecord.Cells.Any(x => x.Field.Name == "ten_trang_thai2")) currRecord.Cells["ten_trang_thai2"].Value = "1 - Using";
							}
							break;
					}
				}
				// Marked as not cancelled and closed even when no table came back.
				this.IsCancel = false;
				this.Close();
			}
			catch (Exception ex)
			{
				// Any failure in the call or the row update is rethrown with the "SQLERROR: "
				// prefix; btnOkCancel_OnOk shows it.
				throw new Exception("SQLERROR: " + ex);
			}
		}

		private void txtTenBT_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			// When the name is empty, focus is pulled back at Background priority, after the
			// pending focus change has finished.
			if (!string.IsNullOrEmpty(txtTenBT.Text)) return;
			Dispatcher.BeginInvoke(new Action(() =>
			{
				txtTenBT.Focus();
			}), DispatcherPriority.Background);
		}

		private void txtStt_LostFocus(object sender, RoutedEventArgs e)
		{
			// An emptied stt is refilled from StartUp.GetSTT only when adding; in edit mode it
			// stays blank.
			if (string.IsNullOrEmpty(txtStt.Text))
			{
				switch (StartUp.currActionTask)
				{
					case ActionTask.Add:
						txtStt.Value = StartUp.GetSTT();
						break;
					case ActionTask.Edit:
						break;
				}
			}
		}

		private void txtNum_GotFocus(object sender, RoutedEventArgs e)
		{
			var txt = sender as NumericTextBox;
			// Selects the whole number on focus, so typing replaces it.
			txt.SelectAll();
		}
	}
}
