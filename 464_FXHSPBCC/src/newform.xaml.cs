/*
 * A form that edits the hspbcc rows for one pair of ma_bpcc and ma_cc_me, in the mode held in
 * StartUp.currActionTask (Add, Edit, View or Copy). newForm_Loaded loads the header into
 * newDataTable through StartUp.GetRow and binds it to gridMain. It loads the detail rows into
 * _ctbpht through StartUp.Getbphtct and shows them in GrdCt. On OK, CheckValid checks the header
 * lookups, the detail rows, the validity dates, he_so and overlapping rows; then saveCustomer
 * deletes the stored rows for the key and inserts one row per filled grid record.
 * StartUp.LastEditTable passes the outcome back: it is set to newDataTable after a save and set to
 * null on cancel, Escape and View.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Editors.Events;
using JalroTra;
using System.Windows.Threading;
using System.ComponentModel;
using Infragistics.Collections;
using JalroTra.ControlLib;
using LorlaNor;
using SmDefine;
using LordeVik;
using SmErrorLib;
using EditModeEndedEventArgs = Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs;

namespace FXHSPBCC
{
	public partial class newForm : Form
	{
		/// <summary>
		/// Header table that gridMain uses as DataContext; after a successful save it is handed to
		/// StartUp.LastEditTable.
		/// </summary>
		private DataTable newDataTable = new DataTable();
		/// <summary>
		/// Snapshot of the header taken in Edit mode before the user changes anything. When it is
		/// set, saveCustomer deletes by the original key values rather than the typed ones, so
		/// changing either code in Edit replaces the old rows. It stays null in Add, Copy and View.
		/// </summary>
		DataTable OldRow = null;
    	/// <summary>
    	/// Detail rows shown in GrdCt through their DefaultView; NewRowCt, F8 deletion and the
    	/// txtma_ts focus handler add or remove rows here directly.
    	/// </summary>
    	private DataTable _ctbpht;
		/// <summary>
		/// Resource "IsInEditMode"; NewRowCt adds no row while its IsEditMode is false.
		/// </summary>
		EditModeBindingObject FormInEditMode;
		/// <summary>
		/// Resource whose Value is set true when the display language is "V".
		/// </summary>
		CodeValueBindingObject Voucher_Lan0;
		/// <summary>
		/// Reads the shared system object and language from StartupBase before any binding runs. In
		/// View mode the confirm panel shows only OK from the start, and newForm_Loaded sets this
		/// again once the window is idle.
		/// </summary>
		public newForm()
		{
			this.InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
			DisplayLanguage = StartupBase.M_LAN;
			SysFunc.LoadIcon(this);

			// FindResource throws when the key is missing, so the window's resources must define
			// "IsInEditMode".
			this.FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");

			if (StartUp.currActionTask == ActionTask.View)
				ConfirmGV.ButtonType = ConfirmButtonType.Ok;
		}

		/// <summary>
		/// Narrows both lookup boxes by the StartUp context values, doubling quotes so that a value
		/// with an apostrophe stays inside its LIKE literal. ma_bpts must match ma_bpcc whole,
		/// while ma_cc_me and ma_dvcs match as prefixes. The ma_dvcs condition is added only when
		/// ma_cc_me is empty, and it is ANDed onto any filter already present; for example, ma_dvcs
		/// "A1" adds "ma_dvcs LIKE 'A1%'".
		/// </summary>
		void LoadForm()
		{
			this.Title = SysFunc.Cat_Dau(StartUp.titleWindow);
			if (!string.IsNullOrEmpty(StartUp.ma_bpcc))
				txtma_bpts.FilterAdd = "ma_bpts LIKE '" + StartUp.ma_bpcc.Replace("'", "''") + "'";
			if (!string.IsNullOrEmpty(StartUp.ma_cc_me))
				txtma_ts.FilterAdd = "ma_cc_me LIKE '" + StartUp.ma_cc_me.Replace("'", "''") + "%'";
			if (!string.IsNullOrEmpty(StartUp.ma_dvcs) && string.IsNullOrEmpty(StartUp.ma_cc_me))
			{
				if (!string.IsNullOrEmpty(txtma_ts.FilterAdd))
				{
					txtma_ts.FilterAdd += " AND ";
				}
				txtma_ts.FilterAdd += "ma_dvcs LIKE '" + StartUp.ma_dvcs.Replace("'", "''") + "%'";
			}
		}

		/// <summary>
		/// Fills newDataTable according to the mode, then binds the header and loads the detail.
		/// Add appends a blank row, so Rows[0] exists for the filter and detail lookups below; the
		/// other modes use the row that GetRow returns. An exception in a branch is logged and the
		/// method carries on.
		/// </summary>
		private void newForm_Loaded(object sender, RoutedEventArgs e)
		{
			LoadForm();

			Voucher_Lan0 = (CodeValueBindingObject)FindResource("Voucher_Lan0");
			Voucher_Lan0.Value = StartupBase.M_LAN.Trim().Equals("V");

			switch (StartUp.currActionTask)
			{
				case ActionTask.Add:
					try
					{
						newDataTable = StartUp.GetRow(StartUp.sqlTableView);
						DataRow newrow = newDataTable.NewRow();
						newDataTable.Rows.Add(newrow);
						txtma_ts.IsFocus = true;
					}
					catch (Exception ex)
					{
						ErrorLog.CatchMessage(ex);
					}
					break;

				case ActionTask.Edit:
					try
					{
						newDataTable = StartUp.GetRow(StartUp.sqlTableView);
						if (newDataTable.Rows.Count > 0)
						{
							// Taken only when a row came back; otherwise OldRow stays null and the
							// save deletes by the typed codes.
							OldRow = newDataTable.Copy();
						}						
						txtma_ts.IsFocus = true;

					}
					catch (Exception ex)
					{
						ErrorLog.CatchMessage(ex);
					}
					break;

				case ActionTask.View:
					try
					{
						// View never hands a table back to the caller.
						StartUp.LastEditTable = null;
						newDataTable = StartUp.GetRow(StartUp.sqlTableView);
						// Focus is deferred to idle priority so the buttons exist when the
						// OK button is focused.
						this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
						{
							ConfirmGV.ButtonType = ConfirmButtonType.Ok;
							ConfirmGV.pnlButton.btnOk.Focus();
						}));
					}
					catch (Exception ex)
					{
						ErrorLog.CatchMessage(ex);
					}
					break;

				case ActionTask.Copy:
					try
					{
						// Copy keeps the loaded values, but OldRow stays null, so the save uses
						// the typed key and CheckValid runs the duplicate-key check as it does for
						// Add.
						newDataTable = StartUp.GetRow(StartUp.sqlTableView);
						txtma_ts.IsFocus = true;
					}
					catch (Exception ex)
					{
						ErrorLog.CatchMessage(ex);
					}
					break;
			}

			gridMain.DataContext = newDataTable;

			// Limits ma_bpts choices to those whose ctbpcc rows link to a ctdmcc row with the
			// loaded ma_cc_me prefix; txtma_ts_PreviewLostKeyboardFocus rebuilds this when the
			// code changes.
			txtma_bpts.Filter = "ma_bpts IN (SELECT ma_bpcc FROM ctbpcc WHERE EXISTS (SELECT 1 FROM ctdmcc WHERE ma_cc_me LIKE '"
				+ newDataTable.Rows[0]["ma_cc_me"].ToString().Replace("'", "''") + "%' AND ctdmcc.ma_cc = ctbpcc.ma_cc))";

			// Detail rows for the loaded key; in Add both values come from the blank row.
			_ctbpht = StartUp.Getbphtct(newDataTable.Rows[0]["ma_bpcc"].ToString().Trim(), newDataTable.Rows[0]["ma_cc_me"].ToString().Trim());
			GrdCt.DataSource = _ctbpht.DefaultView;
           
			// An Edit with no detail rows gets one starter row, added only when edit mode is on.
			if (_ctbpht.DefaultView.Count == 0 && StartUp.currActionTask==ActionTask.Edit)
				NewRowCt();

            // Runs at Background priority so the lookups search their bound values first. Calling
            // the focus handlers with null arguments then fills the name labels and, in Add, may
            // seed the first detail row.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() =>
            {
                txtma_ts.SearchInit();
                txtma_ts_PreviewLostKeyboardFocus(null, null);
                txtma_bpts.SearchInit();
                txtma_bpts_PreviewLostKeyboardFocus(null, null);
            }));
		}

		/// <summary>
		/// Deletes every hspbcc row for the key and then inserts one row per grid record whose five
		/// code columns are not all empty; blank records are dropped. It does nothing in View.
		/// dtSave is an empty clone that only gives each new row the grid table's columns; each row
		/// is inserted as soon as it is built and is never added to dtSave.
		/// </summary>
		private void saveCustomer()
		{
			StartUp.LastEditTable = null;
			if (StartUp.currActionTask == ActionTask.View)
				return;

			// Int32.Parse throws unless the first UserInfo row's user_id is an integer.
			int user_id = Int32.Parse(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());

			DataTable dtSave = (GrdCt.DataSource as DataView).Table.Clone();	

			string time0;
			string user_id0;
			
			DateTime ngay_ct = DateTime.MinValue;
			
			SqlCommand cmd = new SqlCommand();

			cmd.CommandText = "Delete from hspbcc where ma_bpcc = @ma_bpcc and ma_cc_me = @ma_cc_me";
			// Without a snapshot (Add, Copy, or an Edit that loaded nothing) the delete uses the
			// typed codes.
			if (OldRow == null)
			{
				cmd.Parameters.Add("@ma_bpcc", SqlDbType.VarChar).Value = txtma_bpts.Text.Trim();
				cmd.Parameters.Add("@ma_cc_me", SqlDbType.VarChar).Value = txtma_ts.Text.Trim();
			}
			else
			{
				cmd.Parameters.Add("@ma_bpcc", SqlDbType.VarChar).Value = OldRow.Rows[0]["ma_bpcc"].ToString();
				cmd.Parameters.Add("@ma_cc_me", SqlDbType.VarChar).Value = OldRow.Rows[0]["ma_cc_me"].ToString();
			}
			// The delete runs before any insert, so saving in Edit replaces the stored rows rather
			// than merging with them.
			StartupBase.SysObj.ExcuteScalar(cmd);

			for (int i = 0; i < GrdCt.Records.Count; i++)
			{
				DataRecord grdrecord = (GrdCt.Records[i] as DataRecord);
				string tk_cp = grdrecord.Cells["tk_cp"].Value.ToString();
				string ma_bpht = grdrecord.Cells["ma_bpht"].Value.ToString();
				string ma_vv = grdrecord.Cells["ma_vv"].Value.ToString();
				string so_lsx = grdrecord.Cells["so_lsx"].Value.ToString();
				string ma_sp = grdrecord.Cells["ma_sp"].Value.ToString();
				
				if (tk_cp != string.Empty ||
					ma_bpht != string.Empty ||
					ma_vv != string.Empty ||
					so_lsx != string.Empty ||
					ma_sp != string.Empty)
				{
					DataRow newRow = dtSave.NewRow();

					newRow["ngay_hl1"] = grdrecord.Cells["ngay_hl1"].Value;
					newRow["ngay_hl2"] = grdrecord.Cells["ngay_hl2"].Value;
					
					newRow["ma_bpcc"] = txtma_bpts.Text;
					newRow["ma_cc_me"] = txtma_ts.Text;
					
					// Uses StartUp.ma_dvcs when it is not blank; otherwise the system object's
					// M_ma_dvcs.
					newRow["ma_dvcs"] = string.IsNullOrEmpty(StartUp.ma_dvcs.Trim()) ? BindingSysObj.M_ma_dvcs : StartUp.ma_dvcs.Trim();
					
					newRow["tk_cp"] = tk_cp;
					newRow["ma_bpht"] = ma_bpht;
					newRow["ma_vv"] = ma_vv;
					newRow["so_lsx"] = so_lsx;
					newRow["ma_sp"] = ma_sp;

					newRow["he_so"] = grdrecord.Cells["he_so"].Value;

					// The last-changed stamp is refreshed on every save, with the time as 24-hour
					// "HH:mm:ss".
					newRow["date"] = DateTime.Now;
					newRow["time"] = DateTime.Now.ToString("HH:mm:ss");
					newRow["user_id"] = user_id;

					// In Edit the creation stamp (date0, time0, user_id0) is read from the first
					// row of the grid view and copied onto every inserted row. In Add and Copy it
					// is set to now and the current user.
					if (StartUp.currActionTask == ActionTask.Edit)
					{
						ngay_ct = Convert.ToDateTime((GrdCt.DataSource as DataView)[0]["date0"]);
						time0 = (GrdCt.DataSource as DataView)[0]["time0"].ToString();
						user_id0 = (GrdCt.DataSource as DataView)[0]["user_id0"].ToString();

						newRow["date0"] = ngay_ct;
						newRow["time0"] = time0;
						newRow["user_id0"] = user_id0;
					}
					else
					{
						newRow["date0"] = DateTime.Now;
						newRow["time0"] = DateTime.Now.ToString("HH:mm:ss");
						newRow["user_id0"] = user_id;

					}

					ListFunc.inserRowInDataBase("hspbcc", newRow, StartupBase.SysObj);
				}
			}

			// Set only after a save has run, so callers can tell a save from a cancel.
			StartUp.LastEditTable = newDataTable;
		}

		/// <summary>
		/// Runs its checks in order and stops at the first failure, showing a message and moving
		/// focus. The order is: header lookups, at least one filled detail row, the active grid
		/// cell's lookup, the duplicate key for Add and Copy, each row's dates and he_so, and
		/// overlaps.
		/// </summary>
		private bool CheckValid()
		{
			bool check = true;
			if (!(txtma_ts.CheckLostFocus()) && check)
			{
				ExMessageBox.Show(52, StartupBase.SysObj, "Chưa vào mã công cụ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				txtma_ts.IsFocus = true;
				check = false;
			}
			if (!(txtma_bpts.CheckLostFocus()) && check)
			{
				ExMessageBox.Show(53, StartupBase.SysObj, "Chưa vào mã bpsd!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				txtma_bpts.IsFocus = true;
				check = false;
			}
			// A record counts as filled when any of the five code columns holds text.
			if (check && (GrdCt.DataSource as DataView).ToTable().Select("ma_sp NOT LIKE '' OR so_lsx NOT LIKE '' OR ma_bpht NOT LIKE '' OR tk_cp NOT LIKE '' OR ma_vv NOT LIKE ''").Count() == 0)
			{
				ExMessageBox.Show(55, StartupBase.SysObj, "Chưa vào chi tiết!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				GrdCt.Focus();
				check = false;
			}
			if (!check)
				return check;

			// Only the active cell's lookup is tested here. A failed column outside the five
			// listed returns false with no message.
			if (GrdCt.ActiveCell != null)
			{
				Cell currentCell = GrdCt.ActiveCell;
				CellValuePresenter cp = CellValuePresenter.FromCell(currentCell);
				JalroTra.AutoCompleteTextBox ctrl = ControlFunction.GetAutoCompleteControl(cp.Editor as ControlHostEditor);

				if (ctrl != null)
				{
					if (!ctrl.CheckLostFocus())
					{
						switch (currentCell.Field.Name)
						{
							case "tk_cp":
								ExMessageBox.Show(552, StartupBase.SysObj, "Tài khoản chi phí không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
								break;

							case "ma_sp":
								ExMessageBox.Show(553, StartupBase.SysObj, "Mã sản phẩm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
								break;

							case "so_lsx":
								ExMessageBox.Show(554, StartupBase.SysObj, "Lệnh sản xuất không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
								break;

							case "ma_bpht":
								ExMessageBox.Show(556, StartupBase.SysObj, "Mã bộ phận hạch toán không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
								break;

							case "ma_vv":
								ExMessageBox.Show(557, StartupBase.SysObj, "Mã dự án không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
								break;
						}
						return false;
					}
				}
			}

			// Edit skips this check because its own stored rows would always match.
			if (StartUp.currActionTask == ActionTask.Add || StartUp.currActionTask == ActionTask.Copy)
			{
				SqlCommand cmd = new SqlCommand();
				cmd.CommandText = "Select * from [hspbcc] where ma_bpcc = @ma_bpcc and ma_cc_me = @ma_cc_me";
				cmd.Parameters.Add("@ma_bpcc", SqlDbType.VarChar).Value = txtma_bpts.Text.Trim().ToString();
				cmd.Parameters.Add("@ma_cc_me", SqlDbType.VarChar).Value = txtma_ts.Text.Trim().ToString();
				DataTable dt = StartupBase.SysObj.ExcuteReader(cmd).Tables[0];
				if (dt.Rows.Count > 0)
				{
					ExMessageBox.Show(1675, StartupBase.SysObj, "Mã công cụ và mã bpsd đã có!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
					txtma_ts.IsFocus = true;
					check = false;
				}
			}

			if (!check)
				return check;

			// Works on a copy so the sorting below does not reorder the grid.
			DataTable table = (GrdCt.DataSource as DataView).Table.Copy();

			DateTime ngay_hl1 = DateTime.MinValue;
			DateTime ngay_hl1_next = DateTime.MinValue;
			DateTime ngay_hl2 = DateTime.MinValue;
			DateTime ngay_hl2_next = DateTime.MinValue;

			String strNgay_hl1 = String.Empty;
			String strNgay_hl2 = String.Empty;

			for (int i = 0; i < table.DefaultView.Count; i++)
			{
				strNgay_hl1 = table.DefaultView[i]["ngay_hl1"].ToString();
				strNgay_hl2 = table.DefaultView[i]["ngay_hl2"].ToString();

				if (strNgay_hl1 == "")
				{
					ExMessageBox.Show(1505, StartupBase.SysObj, "Chưa nhập hiệu lực từ ngày!", "Ledger Suite .NET",
											 MessageBoxButton.OK, MessageBoxImage.Asterisk);
					GrdCt.ActiveCell = (GrdCt.Records[i] as DataRecord).Cells["ngay_hl1"];
					GrdCt.Focus();
					return false;
				}

				// Only the day of month is compared with the period start that NgayTC.GetStartDate
				// gives, so any date on the start day passes.
				ngay_hl1 = DateTime.Parse(strNgay_hl1);
				DateTime temp;
				temp = NgayTC.GetStartDate(ngay_hl1);

				if (temp.Day != ngay_hl1.Day)
				{
					ExMessageBox.Show(20, StartupBase.SysObj, "Hiệu lực từ ngày phải là ngày đầu kỳ!", "Ledger Suite .NET",
											 MessageBoxButton.OK, MessageBoxImage.Asterisk);
					GrdCt.ActiveCell = (GrdCt.Records[i] as DataRecord).Cells["ngay_hl1"];
					GrdCt.Focus();
					return false;
				}

				if (strNgay_hl2 != "")
				{
					ngay_hl2 = DateTime.Parse(strNgay_hl2);

					System.DateTime temp2;
					// Builds the period end: the start day in ngay_hl2's month, plus one month,
					// minus one day. With start day 1 and ngay_hl2 in month 3, this gives day 1 of
					// month 3, then day 1 of month 4, then the last day of month 3.
					temp2 = new System.DateTime(ngay_hl2.Year, ngay_hl2.Month, LorlaNor.NgayTC.StartDate.Day);
					temp2 = temp2.AddMonths(1);

					DateTime ktNgayCuoiKy = temp2.AddDays(-1);


					if (ktNgayCuoiKy != ngay_hl2)
					{
						ExMessageBox.Show(24, StartupBase.SysObj, "Hiệu lực đến ngày phải là ngày cuối kỳ!", "Ledger Suite .NET",
												 MessageBoxButton.OK, MessageBoxImage.Asterisk);
						GrdCt.ActiveCell = (GrdCt.Records[i] as DataRecord).Cells["ngay_hl2"];
						GrdCt.Focus();
						return false;
					}

					if (ngay_hl1 > ngay_hl2)
					{
						ExMessageBox.Show(1515, StartupBase.SysObj, "Hiệu lực đến ngày phải lớn hơn hoặc bằng hiệu lực từ ngày!", "Ledger Suite .NET",
												 MessageBoxButton.OK, MessageBoxImage.Asterisk);
						GrdCt.ActiveCell = (GrdCt.Records[i] as DataRecord).Cells["ngay_hl2"];
						GrdCt.Focus();
						return false;
					}
				}
				
				// An empty or zero he_so is rejected.
				if (table.DefaultView[i]["he_so"] == DBNull.Value || Convert.ToDecimal(table.DefaultView[i]["he_so"]) == 0)
				{
					ExMessageBox.Show(1516, StartupBase.SysObj, "Chưa nhập hệ số!", "Ledger Suite .NET",
											 MessageBoxButton.OK, MessageBoxImage.Asterisk);
					GrdCt.ActiveCell = (GrdCt.Records[i] as DataRecord).Cells["he_so"];
					GrdCt.Focus();
					return false;
				}
			}

			// Applies the grid's filter so only visible rows are compared, and sorts so rows with
			// the same five codes sit next to each other, ordered by ngay_hl1.
			table.DefaultView.RowFilter = (GrdCt.DataSource as DataView).RowFilter;
			table.DefaultView.Sort = "tk_cp,ma_bpht,ma_vv,so_lsx,ma_sp,ngay_hl1,ngay_hl2";
			string tk_cp, tk_cp_next, ma_bpht, ma_bpht_next, ma_vv, ma_vv_next, so_lsx, so_lsx_next, ma_sp, ma_sp_next;

			// Two neighbouring rows with equal trimmed codes clash when the second starts on or
			// before the first's end, or when the first has no end (DateTime.MinValue stands for
			// an open end). For example, a row running to the end of month 6 and a next row
			// starting in month 4 clash; a next row starting in month 7 passes.
			for (int i = 0; i < table.DefaultView.Count - 1; i++)
			{
				tk_cp = table.DefaultView[i]["tk_cp"].ToString().Trim();
				tk_cp_next = table.DefaultView[i + 1]["tk_cp"].ToString().Trim();
				ma_bpht = table.DefaultView[i]["ma_bpht"].ToString().Trim();
				ma_bpht_next = table.DefaultView[i + 1]["ma_bpht"].ToString().Trim();
				ma_vv = table.DefaultView[i]["ma_vv"].ToString().Trim();
				ma_vv_next = table.DefaultView[i + 1]["ma_vv"].ToString().Trim();
				so_lsx = table.DefaultView[i]["so_lsx"].ToString().Trim();
				so_lsx_next = table.DefaultView[i + 1]["so_lsx"].ToString().Trim();
				ma_sp = table.DefaultView[i]["ma_sp"].ToString().Trim();
				ma_sp_next = table.DefaultView[i + 1]["ma_sp"].ToString().Trim();

				if (table.DefaultView[i]["ngay_hl1"] != DBNull.Value)
					ngay_hl1 = Convert.ToDateTime(table.DefaultView[i]["ngay_hl1"]);

				if (table.DefaultView[i + 1]["ngay_hl1"] != DBNull.Value)
					ngay_hl1_next = Convert.ToDateTime(table.DefaultView[i + 1]["ngay_hl1"]);

				if (table.DefaultView[i]["ngay_hl2"] != DBNull.Value)
					ngay_hl2 = Convert.ToDateTime(table.DefaultView[i]["ngay_hl2"]);
				else
					ngay_hl2 = DateTime.MinValue;

				if (table.DefaultView[i + 1]["ngay_hl2"] != DBNull.Value)
					ngay_hl2_next = Convert.ToDateTime(table.DefaultView[i + 1]["ngay_hl2"]);

				if (tk_cp.Equals(tk_cp_next) &&
					ma_bpht.Equals(ma_bpht_next) &&
					ma_vv.Equals(ma_vv_next) &&
					so_lsx.Equals(so_lsx_next) &&
					ma_sp.Equals(ma_sp_next) &&
					ngay_hl1 <= ngay_hl1_next &&
					(ngay_hl2 == DateTime.MinValue || ngay_hl1_next <= ngay_hl2))
				{
					ExMessageBox.Show(1500, StartupBase.SysObj, "Vào trùng chi tiết!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
					return false;
				}
			}

			return check;
		}

		/// <summary>
		/// Sets the flag that NewRowCt checks before adding a row.
		/// </summary>
		public void EnableEditMode(bool isEditMode)
		{
			FormInEditMode.IsEditMode = isEditMode;
		}

		/// <summary>
		/// Outside View, the save runs only when CheckValid passes; otherwise the window stays open
		/// so the user can correct the input.
		/// </summary>
		private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
		{
			if (StartUp.currActionTask == ActionTask.View)
			{
				// In View mode OK only closes the window. saveCustomer returns without writing
				// anything for View.
				this.Close();
			}
			else
			{
				if (CheckValid())
				{
					saveCustomer();
					StartUp.currActionTask = ActionTask.None;
					this.Close();
				}
			}
		}

		/// <summary>
		/// Alt+Enter replaces the selection in the note box with a line break and collapses the
		/// selection.
		/// </summary>
		private void txtghi_chu_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (Keyboard.IsKeyDown(Key.Return) && Keyboard.Modifiers == ModifierKeys.Alt)
			{
				TextBox txt = sender as TextBox;
				txt.SelectedText = System.Environment.NewLine;
				txt.SelectionStart = txt.SelectionStart + 1;
				txt.SelectionLength = 0;
			}
		}

		/// <summary>
		/// Keeps Alt+Enter in txtghi_chu from being treated as a move to the next field, so the
		/// handler above receives it.
		/// </summary>
		protected override bool IsEnterToPassObject(object sender)
		{
			if (sender is TextBox && (sender as TextBox).Name == "txtghi_chu" && Keyboard.Modifiers == ModifierKeys.Alt)
			{
				return false;
			}
			else
			{
				return base.IsEnterToPassObject(sender);
			}
		}

		/// <summary>
		/// Resets the mode however the window closes.
		/// </summary>
		private void FormList_Closed(object sender, EventArgs e)
		{
			StartUp.currActionTask = ActionTask.None;
		}
		
		/// <summary>
		/// Cancel leaves LastEditTable null, so the caller sees that nothing was saved.
		/// </summary>
		private void ConfirmGV_OnCancel(object sender, RoutedEventArgs e)
		{
			StartUp.LastEditTable = null;
			this.Close();
		}
		
		/// <summary>
		/// Only a plain Escape with no modifiers closes the window, and it leaves LastEditTable
		/// null just as Cancel does.
		/// </summary>
		private void FormList_PreviewKeyUp(object sender, KeyEventArgs e)
		{
			if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.Escape)
			{
				StartUp.LastEditTable = null;
				this.Close();				
			}
		}

		/// <summary>
		/// Adds a detail row only in edit mode. When the grid is empty it seeds tk_cp from the
		/// txtma_ts lookup row; otherwise it copies tk_cp from the last record. Errors are logged.
		/// </summary>
		private void NewRowCt()
		{
			if (!FormInEditMode.IsEditMode)
				return;
			try
			{
				DataRow newRowCay = _ctbpht.NewRow();
				if (GrdCt.Records.Count == 0)
				{
					if (txtma_ts.RowResult != null)
						newRowCay["tk_cp"] = txtma_ts.RowResult["tk_cp"].ToString();
				}
				else
				{
					newRowCay["tk_cp"] = (GrdCt.Records[GrdCt.Records.Count - 1] as DataRecord).Cells["tk_cp"].Value;
				}
				_ctbpht.Rows.Add(newRowCay);
			}
			catch (Exception ex)
			{
				ErrorLog.CatchMessage(ex);
			}
		}
		
		/// <summary>
		/// F4 adds a row and moves to its tk_cp cell; F8 deletes the active record after the user
		/// answers Yes. Neither key works in View.
		/// </summary>
		private void GrdCt_KeyUp(object sender, KeyEventArgs e)
		{
			if (StartUp.currActionTask == ActionTask.View) return;
			switch (e.Key)
			{
				case Key.F4:
					NewRowCt();
					GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
					GrdCt.ActiveCell = (GrdCt.ActiveRecord as DataRecord).Cells["tk_cp"];
					break;

				case Key.F8:
					if (ExMessageBox.Show(2830, StartupBase.SysObj, "Có chắc chắn xóa không?", "Ledger Suite .NET",
						MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                        break;
					
					DataRecord rowSelected = GrdCt.ActiveRecord as DataRecord;
					if (rowSelected != null)
					{
						int cInd = 0;

						cInd = GrdCt.ActiveCell == null ? 0 : GrdCt.ActiveCell.Field.Index;

						// Drops any pending cell edit before the row is removed, so the edit is
						// not committed to it.
						GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
						if (cInd >= 0)
						{
							// The row is taken from the record's own data item, so it matches the
							// record shown in a sorted or filtered grid.
							_ctbpht.Rows.Remove((rowSelected.DataItem as DataRowView).Row);
							// Commits the removal and marks every remaining row unchanged.
							_ctbpht.AcceptChanges();
							if (GrdCt.Records.Count > 0)
							{
								GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
							}
						}
					}
					break;
			}
		}	
	
		/// <summary>
		/// Adding from the grid goes through NewRowCt.
		/// </summary>
		private bool GrdCt_AddNewRecord(object sender, EditModeEndedEventArgs e)
		{
			NewRowCt(); 
			return true;
		}

		private void GrdCt_PreviewEditModeEnded(object sender, EditModeEndedEventArgs e)
		{
			
		}

		/// <summary>
		/// Moves focus to OK after the grid deletes records.
		/// </summary>
		private void GrdCt_RecordDelete(object sender, RecordsDeletedEventArgs e)
		{
			ConfirmGV.pnlButton.btnOk.Focus();
		}

		/// <summary>
		/// Shows ten_bpts when the language is "V" and ten_bpts2 otherwise, and clears the label
		/// when the lookup has no row.
		/// </summary>
		private void txtma_bpts_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			if (txtma_bpts.RowResult == null)
				tblten_bpts.Text = "";
			else
				tblten_bpts.Text = StartupBase.M_LAN == "V" ? txtma_bpts.RowResult["ten_bpts"].ToString() : txtma_bpts.RowResult["ten_bpts2"].ToString();
		}

		/// <summary>
		/// Fills the name label in the same way. In Add with an empty grid it seeds the first
		/// detail row from the chosen record, and it always rebuilds txtma_bpts.Filter with the
		/// current code as a prefix.
		/// </summary>
		private void txtma_ts_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			if (txtma_ts.RowResult == null)
				tblten_ts.Text = "";
			else
			{
				tblten_ts.Text = StartupBase.M_LAN == "V" ? txtma_ts.RowResult["ten_cc"].ToString() : txtma_ts.RowResult["ten_cc2"].ToString();

				if (StartUp.currActionTask == ActionTask.Add)
				{
					if (GrdCt.Records.Count == 0)
					{
						// The new row is Rows[0] because the grid showed no records.
						_ctbpht.Rows.Add(_ctbpht.NewRow());
						_ctbpht.Rows[0]["tk_cp"] = txtma_ts.RowResult["tk_cp"].ToString();
						_ctbpht.Rows[0]["ma_bpht"] = txtma_ts.RowResult["ma_bpht"].ToString();
						_ctbpht.Rows[0]["ma_vv"] = txtma_ts.RowResult["ma_vv"].ToString();
					}
				}
			}
			txtma_bpts.Filter = "ma_bpts IN (SELECT ma_bpcc FROM ctbpcc WHERE EXISTS (SELECT 1 FROM ctdmcc WHERE ma_cc_me LIKE '" + txtma_ts.Text.Trim().Replace("'", "''") + "%' AND ctdmcc.ma_cc = ctbpcc.ma_cc))";
		}
	}
}
