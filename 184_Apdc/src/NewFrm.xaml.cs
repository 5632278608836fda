/*
 * Runs an edit form over a single row held in a DataView data context, with behaviour chosen by
 * StartUp.currActionTask (View, Add, Edit, Copy). The constructor picks the current browse record.
 * Form_Loaded fills the lookup names, snapshots the row into OldTable and sets the amount formats.
 * The focus handlers keep labels, formats and loai_tg in step with cbMa_nt and the account
 * lookups. _confirmGridview_OnOk validates the lookups, derives the amount and ty_gia columns,
 * writes the row through ListFunc for Edit and Add, reselects it in the browse grid and closes,
 * while arsd0_Closing deletes an added voucher if isOk was never set.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using LordeVik;
using SmDefine;
using LorlaNor;

namespace Apdc
{
	/// <summary>
	/// Interaction logic for NewFrm.xaml
	/// </summary>
	public partial class NewFrm : SmReport.FormFilter
	{
		/// <summary>
		/// Backing dependency property for currRecord, registered with a null default so the record
		/// can be bound like any WPF property.
		/// </summary>
		public static readonly DependencyProperty currRecordProperty =
			DependencyProperty.Register("currRecord", typeof(DataRecord), typeof(NewFrm), new UIPropertyMetadata(null));

		public DataRecord currRecord
		{
			get
			{
				return (DataRecord)GetValue(currRecordProperty);
			}
			set
			{
				SetValue(currRecordProperty, value);
			}
		}

		/// <summary>
		/// Resource object looked up from the XAML resources in the constructor; public so other
		/// code can read it.
		/// </summary>
		public JalroTra.EditModeBindingObject FormInEditMode;
		/// <summary>
		/// Snapshot of the row taken at the end of Form_Loaded; OnOk passes its first row as the
		/// old row to updateRowInDatabaseByKey, so it must reflect the state before the user's
		/// edits.
		/// </summary>
		private DataTable OldTable;
		/// <summary>
		/// Set by OnOk once validation passes, or at once in View; arsd0_Closing reads it to decide
		/// whether an added voucher is deleted.
		/// </summary>
		private bool isOk = false;
		/// <summary>
		/// Bound flag that is true while cbMa_nt equals the M_MA_NT0 option.
		/// </summary>
		private JalroTra.CodeValueBindingObject IsMaNT0;
		public NewFrm()
		{
			this.InitializeComponent();

			// FindResource throws when the key is absent, and the as cast yields null if the
			// resource has another type.
			FormInEditMode = FindResource("IsInEditMode") as JalroTra.EditModeBindingObject;
			IsMaNT0 = FindResource("IsMaNT0") as JalroTra.CodeValueBindingObject;

			if (StartUp.oBrowse != null)
			{
				// An active record with index -1 is not used; the first record of the frmBrw grid
				// is taken and made active instead. If neither exists, currRecord keeps its null
				// default.
				if (StartUp.oBrowse.ActiveRecord != null && StartUp.oBrowse.ActiveRecord.Index != -1)
				{
					this.currRecord = StartUp.oBrowse.ActiveRecord;
				}
				else if (StartUp.oBrowse.frmBrw.oBrowse.Records.Count > 0)
				{

					this.currRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0] as DataRecord;
					StartUp.oBrowse.frmBrw.oBrowse.ActiveRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0];
				}
			}
		}

		private void Form_Loaded(object sender, RoutedEventArgs e)
		{
			// Only View opens without cancel state.
			IsCancel = (StartUp.currActionTask != ActionTask.View);
			// Rows[0] requires the typed account to exist in dmtk; the label shows the VND text
			// only when that account's ma_nt is exactly "VND" after trimming, and the USD text
			// otherwise.
			if (!string.IsNullOrEmpty(txtTkNo.Text.Trim()))
			{
				SqlCommand myda = new SqlCommand();
				myda.CommandText = "select ma_nt from dmtk where tk = @tk";
				myda.Parameters.Add("@tk", SqlDbType.NVarChar).Value = txtTkNo.Text.Trim();
				DataSet myds = JalroTra.StartupBase.SysObj.ExcuteReader(myda);
				string ma_nt_tk = myds.Tables[0].Rows[0][0].ToString().Trim();
				// M_LAN "V" selects the first-language texts; any other value gets the second set.
				if (JalroTra.StartupBase.M_LAN == "V")
				{
					lbTien_nt.Text = ma_nt_tk.Equals("VND") ? "Tiền VND" : "Tiền USD";
				}
				else
				{
					lbTien_nt.Text = ma_nt_tk.Equals("VND") ? "Amount VND" : "Amount USD";
				}
			}

			ChangeLanguage();

			// The unit code is stamped before SearchInit runs, so the lookup starts from
			// StartUp.Ma_dvcs on Add and Copy.
			if (StartUp.currActionTask == ActionTask.Add || StartUp.currActionTask == ActionTask.Copy)
				(this.DataContext as DataView)[0]["ma_dvcs"] = StartUp.Ma_dvcs;
			txtMa_dvcs.SearchInit();
			txtTen_dvcs.Text = txtMa_dvcs.RowResult == null ? "" : JalroTra.StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? txtMa_dvcs.RowResult["ten_dvcs"].ToString() : txtMa_dvcs.RowResult["ten_dvcs2"].ToString();
			txtTkCo.SearchInit();
			txtTkNo.SearchInit();
			txtMaKhach.SearchInit();

			tblTen_tk_co.Text = txtTkCo.RowResult == null ? "" : txtTkCo.RowResult[JalroTra.StartupBase.M_LAN.Equals("V") ? "ten_tk" : "ten_tk2"].ToString();
			tblTen_tk_no.Text = txtTkNo.RowResult == null ? "" : txtTkNo.RowResult[JalroTra.StartupBase.M_LAN.Equals("V") ? "ten_tk" : "ten_tk2"].ToString();
			lbTenKhach.Text = txtMaKhach.RowResult == null ? "" : txtMaKhach.RowResult[JalroTra.StartupBase.M_LAN.Equals("V") ? "ten_kh" : "ten_kh2"].ToString();

			// View focuses the OK button; otherwise the unit code gets focus if editable, else the
			// voucher date.
			if (StartUp.currActionTask == ActionTask.View)
				_confirmGridview.pnlButton.btnOk.Focus();
			else if (!txtMa_dvcs.IsReadOnly)
				txtMa_dvcs.IsFocus = true;
			else
				txtngay_ct.Focus();

			// Taken after the Add/Copy defaults are written, so the stamped ma_dvcs is already
			// part of the old row.
			OldTable = (this.DataContext as DataView).ToTable().Copy();

			txtTien.Format = StartUp.M_IP_TIEN;
			// When cbMa_nt equals M_MA_NT0, txtTien_nt uses the M_IP_TIEN format and txtTien is
			// locked, because txtTien_nt_LostFocus then copies the value across;
			// cbMa_nt_PreviewLostFocus repeats this block.
			if (cbMa_nt.Text.Equals(JalroTra.StartupBase.SysObj.GetOption("M_MA_NT0").ToString()))
			{
				IsMaNT0.Value = true;
				txtTien_nt.Format = StartUp.M_IP_TIEN;
				txtTien.IsReadOnly = true;
			}
			else
			{
				IsMaNT0.Value = false;
				txtTien_nt.Format = StartUp.M_IP_TIEN_NT;
				txtTien.IsReadOnly = false;
			}
		}

		/// <summary>
		/// Saves the form; every validation failure shows a message, moves focus to the field and
		/// returns without closing.
		/// </summary>
		private void _confirmGridview_OnOk(object sender, RoutedEventArgs e)
		{
			// View closes straight away, with no checks and no save.
			if (StartUp.currActionTask == ActionTask.View) { isOk = true; IsCancel = false; this.Close(); return; }
			// Checks run in a fixed order (unit, customer, debit account, credit account, date),
			// and only the first failure is reported.
			if (!txtMa_dvcs.CheckLostFocus())
			{
				JalroTra.ExMessageBox.Show(1671, JalroTra.StartupBase.SysObj, "Chưa vào mã đơn vị!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				txtMa_dvcs.IsFocus = true;
				return;
			}

			if (!txtMaKhach.CheckLostFocus())
			{
				JalroTra.ExMessageBox.Show(1670, JalroTra.StartupBase.SysObj, "Chưa vào mã khách hàng!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				txtMaKhach.IsFocus = true;
				return;
			}

			if (!txtTkNo.CheckLostFocus())
			{
				JalroTra.ExMessageBox.Show(1680, JalroTra.StartupBase.SysObj, "Chưa vào tài khoản nợ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				txtTkNo.IsFocus = true;
				return;
			}

			if (!txtTkCo.CheckLostFocus())
			{
				JalroTra.ExMessageBox.Show(1675, JalroTra.StartupBase.SysObj, "Chưa vào tài khoản có!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				txtTkCo.IsFocus = true;
				return;
			}

			if (string.IsNullOrEmpty(txtngay_ct.Text.Trim()))
			{
				JalroTra.ExMessageBox.Show(1685, JalroTra.StartupBase.SysObj, "Chưa vào ngày chứng từ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				txtngay_ct.Focus();
				return;
			}
			// From here on arsd0_Closing no longer deletes the added voucher.
			isOk = true;
			// t_tien_nt1 goes to t_tien with t_tien_nt zeroed when cbMa_nt equals M_MA_NT0,
			// otherwise to t_tien_nt; tien and tien_nt then copy the totals. so_ct is
			// right-aligned by left padding to the database field length, e.g. "12" with length 5
			// becomes "   12".
			if (cbMa_nt.Text.Equals(JalroTra.StartupBase.SysObj.GetOption("M_MA_NT0").ToString()))
			{
				(this.DataContext as DataView)[0]["t_tien"] = (this.DataContext as DataView).ToTable().Rows[0]["t_tien_nt1"];
				(this.DataContext as DataView)[0]["t_tien_nt"] = 0;
			}
			else
			{
				(this.DataContext as DataView)[0]["t_tien_nt"] = (this.DataContext as DataView).ToTable().Rows[0]["t_tien_nt1"];
			}
			(this.DataContext as DataView)[0]["tien_nt"] = (this.DataContext as DataView)[0]["t_tien_nt"];
			(this.DataContext as DataView)[0]["tien"] = (this.DataContext as DataView)[0]["t_tien"];
			(this.DataContext as DataView)[0]["ma_dvcs"] = txtMa_dvcs.Text;
			(this.DataContext as DataView)[0]["ma_ct"] = StartUp.Ma_ct;
			(this.DataContext as DataView)[0]["status"] = "2";
			(this.DataContext as DataView)[0]["dien_giaii"] = (this.DataContext as DataView)[0]["dien_giai"];
			(this.DataContext as DataView)[0]["so_ct"] = (this.DataContext as DataView)[0]["so_ct"].ToString().Trim().PadLeft(JalroTra.StartupBase.SysObj.GetDatabaseFieldLength("so_ct"), ' ');

			// With a zero txtTien_nt the rate columns are left untouched. Otherwise ty_gia is tien
			// divided by tien_nt, rounded to M_ROUND_TY_GIA, e.g. 230000 / 10 gives 23000.
			if (txtTien_nt.nValue != 0)
			{
				decimal ty_gia = 0;
				(this.DataContext as DataView)[0]["ty_gia"] = ty_gia = (SysFunc.Round(txtTien.nValue / txtTien_nt.nValue, StartUp.M_ROUND_TY_GIA));
				// For loai_tg other than "1" and a nonzero rate, ty_giaf is the rounded reciprocal
				// (23000 gives 1/23000 at M_ROUND_TY_GIAF places); otherwise it equals ty_gia.
				if ((this.DataContext as DataView)[0]["loai_tg"].ToString() != "1" && ty_gia != 0)
				{
					(this.DataContext as DataView)[0]["ty_giaf"] = SysFunc.Round(1 / ty_gia, StartUp.M_ROUND_TY_GIAF);
				}
				else
					(this.DataContext as DataView)[0]["ty_giaf"] = ty_gia;
			}

			switch (StartUp.currActionTask)
			{
				// Edit stamps only the modification date, time and user before writing.
				case ActionTask.Edit:
					(this.DataContext as DataView)[0]["date"] = System.DateTime.Now;
					(this.DataContext as DataView)[0]["time"] = System.DateTime.Now.ToString("HH:mm:ss");
					(this.DataContext as DataView)[0]["user_id"] = int.Parse(JalroTra.StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
					// The CT table is written only when the header update returns 1. After
					// RefreshData the grid is searched for the row with the same stt_rec.
					if (ListFunc.updateRowInDatabaseByKey(StartUp.sqlPHTableName, "stt_rec", OldTable.Rows[0], (this.DataContext as DataView).ToTable().Rows[0], JalroTra.StartupBase.SysObj, StartUp.sqlNonUpdatePH) == 1)
					{
						ListFunc.updateRowInDatabaseByKey(StartUp.sqlCTTableName, "stt_rec", OldTable.Rows[0], (this.DataContext as DataView).ToTable().Rows[0], JalroTra.StartupBase.SysObj, StartUp.sqlNonUpdateCT);
						StartUp.RefreshData();
						for (int i = 0; i < StartUp.oBrowse.frmBrw.oBrowse.Records.Count; i++)
						{
							DataRecord dr = StartUp.oBrowse.frmBrw.oBrowse.Records[i] as DataRecord;
							if ((dr.DataItem as DataRowView)["stt_rec"].ToString().Equals((this.DataContext as DataView).ToTable().Rows[0]["stt_rec"].ToString()))
							{
								// Queued at Background priority, so the active record is set after
								// dispatcher work of higher priority has been processed.
								Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() =>
								{
									StartUp.oBrowse.frmBrw.oBrowse.ActiveRecord = dr;
								}));


								break;
							}
						}


					}
					break;
				// Add stamps both the creation fields (date0, time0, user_id0) and the
				// modification fields from the same clock and user row.
				case ActionTask.Add:
					(this.DataContext as DataView)[0]["date0"] = System.DateTime.Now;
					(this.DataContext as DataView)[0]["time0"] = System.DateTime.Now.ToString("HH:mm:ss");
					(this.DataContext as DataView)[0]["user_id0"] = int.Parse(JalroTra.StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
					(this.DataContext as DataView)[0]["date"] = System.DateTime.Now;
					(this.DataContext as DataView)[0]["time"] = System.DateTime.Now.ToString("HH:mm:ss");
					(this.DataContext as DataView)[0]["user_id"] = int.Parse(JalroTra.StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());

					// The header row is written with the update call, keyed on stt_rec, while the
					// CT row is inserted.
					if (ListFunc.updateRowInDatabaseByKey(StartUp.sqlPHTableName, "stt_rec", OldTable.Rows[0], (this.DataContext as DataView).ToTable().Rows[0], JalroTra.StartupBase.SysObj, StartUp.sqlNonUpdatePH) == 1)
					{
						ListFunc.inserRowInDataBase(StartUp.sqlCTTableName, (this.DataContext as DataView).ToTable().Rows[0], JalroTra.StartupBase.SysObj);
						StartUp.RefreshData();
						for (int i = 0; i < StartUp.oBrowse.frmBrw.oBrowse.Records.Count; i++)
						{
							DataRecord dr = StartUp.oBrowse.frmBrw.oBrowse.Records[i] as DataRecord;
							if ((dr.DataItem as DataRowView)["stt_rec"].ToString().Equals((this.DataContext as DataView).ToTable().Rows[0]["stt_rec"].ToString()))
							{
								Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() =>
								{
									StartUp.oBrowse.frmBrw.oBrowse.ActiveRecord = dr;
								}));


								break;
							}
						}
					}
					break;
			}


			// Clearing IsCancel before Close means arsd0_Closing sees isOk already true.
			IsCancel = false;
			this.Close();
		}

		/// <summary>
		/// The label is cleared first, so it ends empty whenever the lookup found no row.
		/// </summary>
		private void txtMaKhach_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
		{
			lbTenKhach.Text = "";
			if (txtMaKhach.RowResult != null)
				if (JalroTra.StartupBase.M_LAN.Equals("V"))
					lbTenKhach.Text = txtMaKhach.RowResult["ten_kh"].ToString();
				else
					lbTenKhach.Text = txtMaKhach.RowResult["ten_kh2"].ToString();
		}

		/// <summary>
		/// Any exception while reading the name columns is swallowed, leaving the previous name
		/// shown.
		/// </summary>
		private void txtMa_dvcs_LostFocus(object sender, RoutedEventArgs e)
		{
			JalroTra.AutoCompleteTextBox txt = sender as JalroTra.AutoCompleteTextBox;
			if (txt.RowResult != null)
			{
				try
				{
					txtTen_dvcs.Text = JalroTra.StartupBase.M_LAN.Equals("V") ? txt.RowResult["ten_dvcs"].ToString() : txt.RowResult["ten_dvcs2"].ToString();
				}
				catch (Exception) { }
			}
			else
				txtTen_dvcs.Text = "";
		}

		/// <summary>
		/// Only Add deletes, by stt_rec, and only when isOk is still false; Edit, Copy and View
		/// close without touching the database.
		/// </summary>
		private void arsd0_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (!isOk)
				switch (StartUp.currActionTask)
				{
					case ActionTask.Add:
						StartUp.DeleteVoucher((this.DataContext as DataView)[0]["stt_rec"].ToString());
						break;
				}
		}

		/// <summary>
		/// Maps language codes to values: M_MA_NT comes from the row, M_MA_NT0 from the system
		/// option. TRANSLATEOKBUTTON only retranslates the OK panel and, like any other code, is
		/// returned unchanged.
		/// </summary>
		public override string GetLanguageString(string code, string language)
		{
			if (code == "M_MA_NT")
				return (this.DataContext as DataView)[0]["ma_nt"].ToString();
			else if (code == "TRANSLATEOKBUTTON")
			{
				_confirmGridview.ChangeLanguage(language);
				return code;
			}
			else if (code == "M_MA_NT0")
			{
				return JalroTra.StartupBase.SysObj.GetOption("M_MA_NT0").ToString();
			}
			return code;
		}

		/// <summary>
		/// Also called directly by txtTkNo_PreviewLostFocus with a null argument. The loai_tg
		/// copied here decides the ty_giaf branch in OnOk.
		/// </summary>
		private void cbMa_nt_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
		{
			ChangeLanguage();
			txtTien.Format = StartUp.M_IP_TIEN;
			if (cbMa_nt.Text.Equals(JalroTra.StartupBase.SysObj.GetOption("M_MA_NT0").ToString()))
			{
				IsMaNT0.Value = true;
				txtTien_nt.Format = StartUp.M_IP_TIEN;
				txtTien.IsReadOnly = true;
			}
			else
			{
				IsMaNT0.Value = false;
				txtTien_nt.Format = StartUp.M_IP_TIEN_NT;
				txtTien.IsReadOnly = false;
			}
			if (cbMa_nt.RowResult != null)
				(this.DataContext as DataView)[0]["loai_tg"] = cbMa_nt.RowResult["loai_tg"];
		}

		/// <summary>
		/// Selects the whole text on focus so typing replaces the old number.
		/// </summary>
		private void txtNum_GotFocus(object sender, RoutedEventArgs e)
		{
			JalroTra.NumericTextBox txt = sender as JalroTra.NumericTextBox;
			txt.SelectAll();
		}

		/// <summary>
		/// A found account sets cbMa_nt from its ma_nt and reruns the cbMa_nt handler so formats
		/// and loai_tg follow. The dmtk query runs even when no row was found and needs the account
		/// to exist.
		/// </summary>
		private void txtTkNo_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
		{
			if (txtTkNo.RowResult != null)
			{
				tblTen_tk_no.Text = JalroTra.StartupBase.M_LAN.Equals("V") ? txtTkNo.RowResult["ten_tk"].ToString() : txtTkNo.RowResult["ten_tk2"].ToString();
				cbMa_nt.Text = txtTkNo.RowResult["ma_nt"].ToString();
                cbMa_nt_PreviewLostFocus(cbMa_nt, null);
			}
			else
				tblTen_tk_no.Text = "";

			SqlCommand myda = new SqlCommand();
			myda.CommandText = "select ma_nt from dmtk where tk = @tk";
			myda.Parameters.Add("@tk", SqlDbType.NVarChar).Value = txtTkNo.Text.Trim();
			DataSet myds = JalroTra.StartupBase.SysObj.ExcuteReader(myda);
			string ma_nt_tk = myds.Tables[0].Rows[0][0].ToString().Trim();
			if (JalroTra.StartupBase.M_LAN == "V")
			{
				lbTien_nt.Text = ma_nt_tk.Equals("VND") ? "Tiền VND" : "Tiền USD";
			}
			else
			{
				lbTien_nt.Text = ma_nt_tk.Equals("VND") ? "Amount VND" : "Amount USD";
			}
		}

		/// <summary>
		/// The credit-account name is refreshed from the lookup row in the current language, or
		/// cleared when there is none.
		/// </summary>
		private void txtTkCo_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
		{
			if (txtTkCo.RowResult != null)
				tblTen_tk_co.Text = JalroTra.StartupBase.M_LAN.Equals("V") ? txtTkCo.RowResult["ten_tk"].ToString() : txtTkCo.RowResult["ten_tk2"].ToString();										
			else
				tblTen_tk_co.Text = "";
		}

		/// <summary>
		/// Copies tien_nt into tien when tien is still zero or cbMa_nt equals M_MA_NT0, e.g. tien 0
		/// and tien_nt 500 give tien 500; a nonzero tien in another currency is kept.
		/// </summary>
		private void txtTien_nt_LostFocus(object sender, RoutedEventArgs e)
		{
			if (txtTien.nValue == 0 || cbMa_nt.Text.Equals(JalroTra.StartupBase.SysObj.GetOption("M_MA_NT0").ToString()))
			{
				txtTien.Value = txtTien_nt.Value;
			}

		}
	}
}
