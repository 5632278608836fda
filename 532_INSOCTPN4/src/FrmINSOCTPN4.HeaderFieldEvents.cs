/*
 * Handles edits to the voucher header. When the currency, rate, tax code, customer, dates, number
 * series or checkboxes change, it writes values into the master row (first row of
 * StartUpTrans.DsTrans.Tables[0].DefaultView) and recomputes the detail lines in GrdCt. A rate
 * change flows through TyGiaValueChange, which reprices each grid row and then calls
 * ChkTinhThueTruocCK_Click. That method recomputes tax and ends in Sum_ALL, which rolls this
 * voucher's detail rows into the master totals. SumEx and SumFunction are summing helpers that
 * choose rows by ma_loai and km_ck. Most handlers return at once unless the form is in edit mode,
 * and nearly all of them need the master default view to hold at least one row.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;

using SmDefine;
using LorlaNor;
using DalnoLio;
using Sys = DalnoLio.Sys;
using SmVcLib4;
using ZalsaNex;
using SmErrorLib;
using LandeVia;


namespace INSOCTPN4
{
	public partial class FrmINSOCTPN4 : FormTrans
	{
		/// <summary>
		/// Only in edit mode and only for the ma_vt column, it finds the auto-complete box hosted
		/// in the cell's editor and calls SearchInit on it as the cell is left. Any exception is
		/// discarded, so moving between cells goes on.
		/// </summary>
		private void GrdCt_CellDeactivating(object sender, Infragistics.Windows.DataPresenter.Events.CellDeactivatingEventArgs e)
		{
			try
			{
				if (!IsInEditMode.Value)
					return;
				if ((e.Cell.Field as FieldItem).Name != "ma_vt")
					return;
				CellValuePresenter prs = CellValuePresenter.FromCell(e.Cell);
				if (prs == null || prs.Editor == null)
					return;
				AutoCompleteTextBox ctrl = DalnoLio.ControlLib.ControlFunction.GetAutoCompleteControl(prs.Editor as ControlHostEditor);
				if (ctrl == null)
					return;
				ctrl.SearchInit();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Runs only when the currency combo's data changed. It sets Voucher_Ma_nt0 to true when
		/// the master ma_nt equals StartupBase.M_MA_NT0, updates grid column visibility, loai_tg
		/// and the rate, then clears ty_gia_hd and reprices the lines.
		/// </summary>
		private void cbMa_nt_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
		{
			try
			{
				if (!IsEditMode)
					return;
				if (Voucher_Ma_nt0 == null)
					return;
				if (cbMa_nt.IsDataChanged)
				{
					Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
					Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartupBase.M_MA_NT0);
					IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());

					if (cbMa_nt.RowResult != null)
					{
						StartUpTrans.DsTrans.Tables[0].DefaultView[0]["loai_tg"] = cbMa_nt.RowResult["loai_tg"];
						// For the base currency the rate is 1, and it is also written straight to
						// the master row. For any other code only the textbox gets the rate from
						// Dmnt.GetRates for that code and the date part of txtNgay_ct_pnf.
						if (cbMa_nt.RowResult["ma_nt"].ToString().Trim().Equals(StartupBase.M_MA_NT0.Trim()))
						{
							txtTy_gia.Value = 1;
							StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"] = 1;
						}
						else
							txtTy_gia.Value = Sys.Data.Dmnt.GetRates(cbMa_nt.RowResult["ma_nt"].ToString().Trim(), Convert.ToDateTime(txtNgay_ct_pnf.Value).Date);
					}
					// ty_gia_hd is cleared before SetLabelTyGiaHD so the label reflects the
					// cleared value. TyGiaValueChange runs last so the lines use the rate chosen
					// above.
					binding_ma_nt1(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim());
					StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia_hd"] = DBNull.Value;
					SetLabelTyGiaHD();
					TyGiaValueChange();
				}
			}
			catch (Exception err)
			{
				ErrorLog.CatchMessage(err);
			}
		}
		/// <summary>
		/// It ignores sender and e, because TyGiaValueChange also calls it with nulls. In multi-tax
		/// mode (M_MUTI_TAX_HDDT "1") it recomputes each grid record's tax and then the master
		/// total tax. In every mode it rebuilds the master totals afterwards.
		/// </summary>
		private void ChkTinhThueTruocCK_Click(object sender, RoutedEventArgs e)
		{
			if (!IsEditMode)
				return;
			if (StartUp.M_MUTI_TAX_HDDT == "1")
			{
				foreach (Infragistics.Windows.DataPresenter.DataRecord drow in GrdCt.Records)
					UpdateTienThue(drow);
				//Descr: Update  Tổng thuế theo thuế nguyên tệ vì trường này thuộc Master table
				UpdateTongThue();

			}
			Sum_ALL();
		}
		/// <summary>
		/// A checked box makes txtT_thue_nt reachable by Tab and focuses it; an unchecked box sends
		/// focus to txtMa_kh. Both flag properties are then refreshed from the two checkboxes.
		/// </summary>
		private void ChkSuaTienThue_Click(object sender, RoutedEventArgs e)
		{
			if ((sender as CheckBox).IsChecked ?? false)
			{
				txtT_thue_nt.IsTabStop = true;
				txtT_thue_nt.Focus();
			}
			else
			{
				txtMa_kh.IsFocus = true;
			}
			IsCheckedSua_tkthue.Value = ChkSuaHtThue.IsChecked.Value;
			IsCheckedSua_Thue.Value = ChkSuaTienThue.IsChecked.Value;
		}
		private void ChkSuaHtThue_Click(object sender, RoutedEventArgs e)
		{
			// A checked box makes txtTk_thue_co reachable by Tab and focuses it; an unchecked box
			// sends focus to txtMa_kh. Either way IsCheckedSua_tkthue follows ChkSuaHtThue.
			if ((sender as CheckBox).IsChecked ?? false)
			{
				txtTk_thue_co.IsTabStop = true;
				txtTk_thue_co.IsFocus = true;
			}
			else
			{
				txtMa_kh.IsFocus = true;
			}
			IsCheckedSua_tkthue.Value = ChkSuaHtThue.IsChecked.Value;
		}
		private void ChkSuaTien_Click(object sender, RoutedEventArgs e)
		{
			if (!IsEditMode)
				return;
			IsCheckedSua_tien.Value = (bool)ChkSuaTien.IsChecked;//Lấy giá trị truyền vào StartUp để xác định tính toán hay sửa tiền quy đổi
			// The recalculation runs only when the sender's runtime type is named exactly
			// "CheckBox". Calls from other senders only update the flag.
			if (ChkSuaTien.IsChecked == false && sender.GetType().Name.Equals("CheckBox"))
			{
				//Load lại ty giá bằng giá trị đang hiển thị
				TyGiaValueChange();
			}
		}
		private void ChkNhapGiaTB_Click(object sender, RoutedEventArgs e)
		{
			IsCheckedPn_gia_tb.Value = (bool)ChkNhapGiaTB.IsChecked;
		}
		#region Thue

		/// <summary>
		/// Acts only in edit mode, on a visible control whose data changed and whose lookup found a
		/// row. It stores the code and rate in Old_ma_thue and Old_thue_suat and copies thue_suat,
		/// tk_thue_no and loai_tk_no into the header. It then recomputes totals.
		/// </summary>
		private void txtMa_thue_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			if (!IsEditMode)
				return;
			if (txtMa_thue.Visibility != Visibility.Visible)
				return;
			if (!txtMa_thue.IsDataChanged)
				return;
			if (txtMa_thue.RowResult != null)
			{
				Old_ma_thue = txtMa_thue.Text.ToString();
				Old_thue_suat = txtMa_thue.RowResult["thue_suat"].ToString();
				txtThue_suat.Text = txtMa_thue.RowResult["thue_suat"].ToString();
				txtTk_thue_no.Text = txtMa_thue.RowResult["tk_thue_no"].ToString();
				StartUpTrans.DsTrans.Tables[0].DefaultView[0]["loai_tk_no"] = txtMa_thue.RowResult["loai_tk_no"];
				// SearchInit runs before RowResult is read, so tk_thue_no_cn is taken after the
				// lookup for the account text set just above. It is left unchanged when that
				// lookup finds nothing or the text is blank.
				txtTk_thue_no.SearchInit();
				if (txtTk_thue_no.RowResult != null && !String.IsNullOrEmpty(txtTk_thue_no.Text.Trim()))
				{
					StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tk_thue_no_cn"] = txtTk_thue_no.RowResult["tk_cn"];
				}
				Sum_ALL();
			}
		}
		private void txtT_thue_nt_LostFocus(object sender, RoutedEventArgs e)
		{
			if (!IsEditMode)
				return;
			decimal ty_gia = 0, t_thue_nt = 0;
			// Values that do not parse become 0, which makes the product 0 and skips the
			// conversion.
			decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(), out ty_gia);
			decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue_nt"].ToString(), out t_thue_nt);

			// t_thue is rounded t_thue_nt × ty_gia, e.g. 10.5 × 23000 = 241500 with M_ROUND 0.
			// When ChkSuaTien is checked, the typed t_thue is kept and only the totals are
			// rebuilt.
			if (t_thue_nt * ty_gia != 0 && ChkSuaTien.IsChecked == false)
			{
				StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue"] = SysFunc.Round(t_thue_nt * ty_gia, StartUpTrans.M_ROUND);
			}
			Sum_ALL();

		}
		private void txtT_thue_LostFocus(object sender, RoutedEventArgs e)
		{
			Sum_ALL();

		}
		#endregion
		
		private void txtTy_gia_GotFocus(object sender, RoutedEventArgs e)
		{
			// When Voucher_Ma_nt0 is true the rate box is skipped. Tab navigation on GrdLayoutNT
			// is set to Continue and a Tab key is sent, so focus moves past it.
			if (Voucher_Ma_nt0.Value)
			{
				KeyboardNavigation.SetTabNavigation(GrdLayoutNT, KeyboardNavigationMode.Continue);
				WinAPISenkey.SenKey(ModifierKeys.None, Key.Tab);
			}
		}
		private void txtTy_gia_LostFocus(object sender, RoutedEventArgs e)
		{
			if (!IsEditMode)
				return;
			// setTy_gia_hd runs with the master ma_nt before the lines are repriced.
			setTy_gia_hd(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim());
			TyGiaValueChange();
		}
		//Thực hiện Nhân lại ty giá khi nhập tỷ giá
		//Tạo biến tạm và xét ty_gia change
		public void TyGiaValueChange()
		{
			// These two assignments run before the try and before the print and edit checks. So
			// the base currency always shows rate 1 and an empty rate becomes 0, even when the
			// method returns early.
			txtTy_gia.Value = cbMa_nt.Text.Trim() == StartupBase.M_MA_NT0 ? 1 : txtTy_gia.Value;
			if (string.IsNullOrEmpty(txtTy_gia.Text.ToString()))
				txtTy_gia.Value = 0;
			try
			{
				if (currActionTask == ActionTask.Print)
					return;
				if (!IsInEditMode.Value)
					return;
				// Repricing needs a non-zero rate. For the base currency with ChkSuaTien checked,
				// the amounts are left as the user edited them.
				if (txtTy_gia.Value != null && txtTy_gia.Value != DBNull.Value && txtTy_gia.nValue != 0)
				{
					if (cbMa_nt.Text.Trim() == StartupBase.M_MA_NT0 && ChkSuaTien.IsChecked.Value)
						return;
					decimal tien_nt = 0;
					decimal donGiaNT = 0, donGiaNT2 = 0,
					ck_nt = 0, tyGia = 0;
					decimal soLuong = 0;

					tyGia = txtTy_gia.nValue;
					// When the grid is empty or its first row has no ma_vt, nothing is repriced
					// and tax and totals are not recomputed here.
					if (GrdCt.Records.Count > 0 && ((DataView)GrdCt.DataSource)[0]["ma_vt"] != DBNull.Value)
					{
						for (int i = 0; i < GrdCt.Records.Count; i++)
						{
							Infragistics.Windows.DataPresenter.DataRecord dr = (Infragistics.Windows.DataPresenter.DataRecord)GrdCt.Records[i];

							DataRowView drView = (DataRowView)dr.DataItem;
							// The null test reads the DataRowView, while some values are read from
							// the grid cells. A null column counts as 0.
							soLuong = (drView["so_luong"] == DBNull.Value) ? 0 : Convert.ToDecimal(dr.Cells["so_luong"].Value);
							donGiaNT = (drView["gia_nt"] == DBNull.Value) ? 0 : Convert.ToDecimal(drView["gia_nt"]);
							donGiaNT2 = (drView["gia_nt2"] == DBNull.Value) ? 0 : Convert.ToDecimal(dr.Cells["gia_nt2"].Value);
							ck_nt = (drView["ck_nt"] == DBNull.Value) ? 0 : Convert.ToDecimal(dr.Cells["ck_nt"].Value);

							// tien_nt = round(so_luong × gia_nt, M_ROUND_NT), e.g. 3 × 12.50 =
							// 37.50. A zero product leaves the stored amount untouched, and the
							// same holds for tien_nt2.
							if (soLuong * donGiaNT != 0)
								drView["tien_nt"] = SysFunc.Round(soLuong * donGiaNT, StartUpTrans.M_ROUND_NT);

							if (soLuong * donGiaNT2 != 0)
								drView["tien_nt2"] = SysFunc.Round(soLuong * donGiaNT2, StartUpTrans.M_ROUND_NT);

							tien_nt = (drView["tien_nt"] == DBNull.Value) ? 0 : Convert.ToDecimal(drView["tien_nt"]);
							decimal tien_nt2 = (drView["tien_nt2"] == DBNull.Value) ? 0 : Convert.ToDecimal(dr.Cells["tien_nt2"].Value);

							// Converted fields are the rate times the source value. tien uses
							// M_ROUND (25000 × 37.50 = 937500), gia and gia2 use M_ROUND_GIA, and
							// ck uses M_ROUND. Zero products leave the old values.
							if (tyGia * tien_nt != 0)
							{
								drView["tien"] = SysFunc.Round(tyGia * tien_nt, StartUpTrans.M_ROUND);
							}
							if (tyGia * tien_nt2 != 0)
								drView["tien2"] = SysFunc.Round(tyGia * tien_nt2, StartUpTrans.M_ROUND);

							if (tyGia * donGiaNT != 0)
							{
								drView["gia"] = SysFunc.Round(tyGia * donGiaNT, StartUpTrans.M_ROUND_GIA);
							}
							if (tyGia * donGiaNT2 != 0)
							{
								drView["gia2"] = SysFunc.Round(tyGia * donGiaNT2, StartUpTrans.M_ROUND_GIA);
							}
							if (tyGia * ck_nt != 0)
								drView["ck"] = SysFunc.Round(tyGia * ck_nt, StartUpTrans.M_ROUND);
						}
						// Tax and totals are recomputed once, after every row has been repriced.
						ChkTinhThueTruocCK_Click(null, null);
					}
				}
			}
			catch (Exception ex)
			{
				ErrorLog.CatchMessage(ex);
			}
		}
		/// <summary>
		/// Copies ten_tk and ten_tk2 from the lookup row when one exists and always calls
		/// loaddataDu13. While ChkSuaHtThue is unchecked, txtTk_thue_co mirrors the ma_nx text.
		/// </summary>
		private void txtMa_nx_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			if (!IsEditMode)
				return;
			if (txtMa_nx.RowResult != null)
			{
				StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_tk"] = txtMa_nx.RowResult["ten_tk"].ToString();
				StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_tk2"] = txtMa_nx.RowResult["ten_tk2"].ToString();
			}
			loaddataDu13();
			if (ChkSuaHtThue.IsChecked == false)
			{
				txtTk_thue_co.Text = txtMa_nx.Text.ToString();
			}
		}
		/// <summary>
		/// Acts only in edit mode, when the customer lookup found a row and the data changed. A
		/// null sender skips resetting sua_kh_thue and is_show_vat and skips the info form. A null
		/// e skips copying so_cmnd, so_hc and ma_dv_mua.
		/// </summary>
		private void txtMa_kh_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			try
			{
				if (IsInEditMode.Value)
				{
					DataRowView drv = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
					DataRow drvDmkh = txtMa_kh.RowResult;
					if (drvDmkh == null)
						return;

					if (txtMa_kh.IsDataChanged)
					{
						drv["loai_kh"] = drvDmkh["loai_kh"].ToString().Trim();
						drv["isrecieve_mail"] = 0;
						if (sender != null)
						{
							drv["sua_kh_thue"] = 0;
							drv["is_show_vat"] = 0;
						}
						// With M_ong_ba "0", txtOng_ba is always overwritten with doi_tac;
						// otherwise it is filled only when empty. The field is editable when
						// M_ong_ba is "1" or doi_tac is blank.
						if (StartUpTrans.M_ong_ba == "0")
							txtOng_ba.Text = txtMa_kh.RowResult["doi_tac"].ToString();
						else if (string.IsNullOrEmpty(txtOng_ba.Text.Trim()))
							txtOng_ba.Text = txtMa_kh.RowResult["doi_tac"].ToString();
						CustomerNameFieldEditable.Value = (StartUpTrans.M_ong_ba == "1" || string.IsNullOrEmpty(txtMa_kh.RowResult["doi_tac"].ToString().Trim()));

						// A ma_nx the user typed is kept; a blank one takes the customer's tk.
						StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nx"] = string.IsNullOrEmpty(txtMa_nx.Text.Trim()) ? txtMa_kh.RowResult["tk"].ToString().Trim() : txtMa_nx.Text.Trim();
						if (ChkSuaHtThue.IsChecked == false)
							txtTk_thue_co.Text = txtMa_nx.Text.ToString();

						// ma_bp is filled from ma_nvbh only when the header has none and the
						// customer row has that column. The name comes from ten_bp when M_LAN is
						// "V", otherwise from ten_bp2, and is blank when the lookup fails.
						if (string.IsNullOrEmpty(drv["ma_bp"].ToString().Trim()) && drvDmkh.Table.Columns.Contains("ma_nvbh"))
						{
							txtMa_bp.Text = drvDmkh["ma_nvbh"].ToString().Trim();
							txtMa_bp.SearchInit();
							if (txtMa_bp.RowResult == null)
								txtTen_bp.Text = "";
							else
								txtTen_bp.Text = StartupBase.M_LAN == "V" ? txtMa_bp.RowResult["ten_bp"].ToString() : txtMa_bp.RowResult["ten_bp2"].ToString();
						}

						if (e != null && txtMa_kh.RowResult != null)
						{
							drv["so_cmnd"] = txtMa_kh.RowResult["so_cmnd"];
							drv["so_hc"] = txtMa_kh.RowResult["so_hc"];
							drv["ma_dv_mua"] = txtMa_kh.RowResult["ma_dv_mua"];
						}

						UpdateVATInfo(drvDmkh, sender);
						if (sender != null)
						{
							bool isShowEdit = true;
							// The info form opens when any of ma_so_thue, dia_chi or ten_kh is
							// blank in the customer row.
							if (!string.IsNullOrEmpty(drvDmkh["ma_so_thue"].ToString().Trim()) &&
							   !string.IsNullOrEmpty(drvDmkh["dia_chi"].ToString().Trim()) &&
								!string.IsNullOrEmpty(drvDmkh["ten_kh"].ToString().Trim()))
							{
								isShowEdit = false;
							}
							if (isShowEdit)
								ShowFrmKHInfo();
						}
						loaddataDu13();
					}
				}
			}
			catch (Exception err)
			{
				ErrorLog.CatchMessage(err);
			}
		}
		#region Ngay_ct
		private void txtDia_chi_GotFocus(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// An empty date becomes the current time. During Save, Add or Copy, once focus has left
		/// the control and M_ngay_lct is "0", txtngay_lct takes the same value.
		/// </summary>
		private void txtNgay_ct_pnf_LostFocus(object sender, RoutedEventArgs e)
		{
			if (!IsEditMode)
				return;
			if (txtNgay_ct_pnf.Value == System.DBNull.Value)
				txtNgay_ct_pnf.Value = DateTime.Now;
			if (!txtNgay_ct_pnf.IsFocusWithin)
			{
				if (!(currActionTask != ActionTask.Save && currActionTask != ActionTask.Add) ||
					currActionTask == ActionTask.Copy)
				{
					if (StartUpTrans.M_ngay_lct.Equals("0") && !string.IsNullOrEmpty(txtNgay_ct_pnf.Text.ToString()))
						txtngay_lct.Value = txtNgay_ct_pnf.Value;
				}
			}
		}

		private void txtngay_lct_GotFocus(object sender, RoutedEventArgs e)
		{
			// With M_ngay_lct "0" and a date present, the date is always copied. Otherwise it is
			// copied only into an empty field.
			if (StartUpTrans.M_ngay_lct.Equals("0") && !string.IsNullOrEmpty(txtNgay_ct_pnf.Text.ToString()))
			{
				txtngay_lct.Value = txtNgay_ct_pnf.Value;
			}
			else
			{
				if (string.IsNullOrEmpty(txtngay_lct.Text.ToString()))
				{
					txtngay_lct.Value = txtNgay_ct_pnf.Value;
				}
			}
		}
		private void txtngay_lct_LostFocus(object sender, RoutedEventArgs e)
		{
			if (!IsEditMode)
				return;
			if (!txtngay_lct.IsFocusWithin)
			{
				// The condition holds for Copy, Save or Add. Message 1540 appears when the date
				// parts of the two fields differ; the time of day is ignored.
				if (!(currActionTask != ActionTask.Copy && currActionTask != ActionTask.Save) || currActionTask == ActionTask.Add)
				{
					if (!(txtNgay_ct_pnf.dValue.Date.Equals(txtngay_lct.dValue.Date)))
					{
						ExMessageBox.Show(1540, "Ngày lập chứng từ khác với ngày hạch toán!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
					}
				}
			}
		}
		#endregion
		#region Ma Quay So
		private void txtMa_qs_pnf_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			// Returns when focus moves to a ToolBarButton, so toolbar commands do not renumber the
			// voucher.
			if (!IsInEditMode.Value || (e != null && e.NewFocus != null && e.NewFocus.GetType().Equals(typeof(SmVcLib4.ToolBarButton))))
				return;
			if (txtMa_qs_pnf.Text.Trim() == "")
				return;
			// A blank number or a changed series gets a fresh number from Soct.GetNext. Otherwise
			// Soct.GetUpdate adjusts the existing number; both use the date in txtNgay_ct.
			if (txtSo_ct_pnf.Text.Trim() == "" || txtMa_qs_pnf.IsDataChanged)
				txtSo_ct_pnf.Text = Soct.GetNext(txtNgay_ct.dValue, txtMa_qs_pnf.RowResult);
			else
				txtSo_ct_pnf.Text = Soct.GetUpdate(txtNgay_ct.dValue, txtMa_qs_pnf.RowResult, txtSo_ct_pnf.Text);
		}
		#endregion
		#region So PNF
		private void txtSo_ct_pnf_GotFocus(object sender, RoutedEventArgs e)
		{
			txtSo_ct_pnf.Text = txtSo_ct_pnf.Text.Trim().ToString();
			DataTable dt = null;
			// The field list of v_PH76 is read on every focus to set MaxLength from the so_ct_pnf
			// column length.
			dt = ListFunc.GetSqlTableFieldList("v_PH76");
			txtSo_ct_pnf.MaxLength = ZalsaNex.ListFunc.GetLengthColumn(dt, "so_ct_pnf");
		}
		#endregion
		//Load du lieu vao master tu body
		private void Sum_ALL()
		{
			try
			{
				DataRowView drv = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
				decimal t_tien_nt2 = 0, t_thue_nt = 0, t_ck_nt = 0, t_tien2 = 0, t_thue = 0, t_ck = 0;
				string filter = "";
                // Only detail rows whose stt_rec equals the master's are counted. Deleted and
                // detached rows are skipped.
                string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();

				foreach (DataRowView dr in StartUpTrans.DsTrans.Tables[1].DefaultView)
				{
					if (dr.Row.RowState == DataRowState.Deleted || dr.Row.RowState == DataRowState.Detached)
						continue;
                    if (dr["stt_rec"].ToString() != stt_rec)
                        continue;
                    // A blank ma_loai or km_ck counts as "0".
                    string line = dr["ma_loai"].ToString().Trim();
					if (line == "")
						line = "0";
					string km_ck = dr["km_ck"].ToString().Trim();
					if (km_ck == "")
						km_ck = "0";
					// Promotional rows (km_ck other than "0") that are not type "90" are left out
					// of the discount and amount totals here. Type "90" rows are subtracted below.
					if (km_ck != "0" && line != "90")
						continue;
					// Discount is added even for type "90" rows, while their amounts are
					// subtracted. Example: a normal row with tien2 100 and ck 5 plus a type "90"
					// row with tien2 20 gives t_tien2 80 and t_ck 5.
					t_ck_nt += Sys.Data.ToDec(dr["ck_nt"]);
					t_ck += Sys.Data.ToDec(dr["ck"]);

					if (line == "90")
					{
						t_tien_nt2 -= Sys.Data.ToDec(dr["tien_nt2"]);
						t_tien2 -= Sys.Data.ToDec(dr["tien2"]);
					}
					else
					{
						t_tien_nt2 += Sys.Data.ToDec(dr["tien_nt2"]);
						t_tien2 += Sys.Data.ToDec(dr["tien2"]);
					}
				}
				drv["t_tien_nt2"] = t_tien_nt2;
				drv["t_tien2"] = t_tien2;
				drv["t_ck_nt"] = t_ck_nt;
				drv["t_ck"] = t_ck;

				// Tax totals are refreshed before t_thue is read, so the payable total uses the
				// new tax.
				if (StartUp.M_MUTI_TAX_HDDT != "1")
					TinhThue();
				else
					UpdateTongThue();

				decimal.TryParse(drv["t_thue_nt"].ToString(), out t_thue_nt);
				decimal.TryParse(drv["t_thue"].ToString(), out t_thue);

				// Payable = amount + tax − discount, e.g. 80 + 8 − 5 = 83.
				drv["t_tt_nt"] = t_tien_nt2 + t_thue_nt - t_ck_nt;
				drv["t_tt"] = t_tien2 + t_thue - t_ck;

				// t_tien_nt and t_tien sum tien_nt and tien over this voucher's detail rows,
				// promotional and type "90" rows included.
				if (StartUp.M_KM_CK == 1)
				{
					filter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
				}
				else
				{
					filter = "stt_rec= '" + stt_rec + "'";
				}
				drv["t_tien_nt"] = Sys.Data.ToDec(StartUpTrans.DsTrans.Tables[1].Compute("sum(tien_nt)", filter));
				drv["t_tien"] = Sys.Data.ToDec(StartUpTrans.DsTrans.Tables[1].Compute("sum(tien)", filter));
			}
			catch (Exception ex)
			{
				ErrorLog.CatchMessage(ex);
			}
		}
		//Loc lai tong va tra ket qua ra dong master
		#region Common Function
		public static DataRow SumEx(DataView datatable, string[] columns, int flag)
		{
			// The result row comes from a clone of the view's table, so it has the same columns
			// but belongs to no table. Each listed column must be decimal-typed for the casts
			// below.
			DataRow dr = datatable.Table.Clone().NewRow();
			foreach (var col in columns)
				dr[col] = 0;
			foreach (DataRowView drDetail in datatable)
			{
				if (drDetail.Row.RowState == DataRowState.Deleted || drDetail.Row.RowState == DataRowState.Detached)
					continue;
				// Flag 1 sums every live row. Flag 2 skips type "90". Flag 3 subtracts type "90"
				// and adds the rest. Flag 4 keeps type "90" or km_ck "0". Any other flag returns
				// all zeros.
				switch (flag)
				{
					case 1:
						foreach (var col in columns)
							dr[col] = (decimal)dr[col] + Sys.Data.ToDec(drDetail[col]);
						break;
					case 2:
						if (drDetail["ma_loai"].ToString().Trim() == "90") //hang tien bo khong tinh
							continue;
						foreach (var col in columns)
							dr[col] = (decimal)dr[col] + Sys.Data.ToDec(drDetail[col]);
						break;
					case 3:
						if (drDetail["ma_loai"].ToString().Trim() == "90")
							foreach (var col in columns)
								dr[col] = (decimal)dr[col] - Sys.Data.ToDec(drDetail[col]);
						else
							foreach (var col in columns)
								dr[col] = (decimal)dr[col] + Sys.Data.ToDec(drDetail[col]);
						break;
					case 4:
						// Unlike Sum_ALL, a blank km_ck is not treated as "0" here, so such
						// non-"90" rows are skipped.
						if (drDetail["ma_loai"].ToString().Trim() != "90" && drDetail["km_ck"].ToString().Trim() != "0") //hang ban - khong km
							continue;
						foreach (var col in columns)
							dr[col] = (decimal)dr[col] + ParseDecimal(drDetail[col], 0);
						break;
				}
			}
			return dr;
		}
		/// <summary>
		/// Uupdate du lieu cho KM
		/// </summary>
		private void UpdateKM()
		{
			// Runs only when IsCheckedCo_km is set.
			if (!IsCheckedCo_km.Value)
				return;
			DataRowView drv = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
			// Mode 1 takes rows with km_ck other than "0" that are not type "90". Mode 2 takes
			// rows whose km_ck is "3" or "4".
			decimal tien_km_nt = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien_nt2", 1); //So_luong * Gia_nt2 - CK doi voi hang khuyen mai
			decimal tien_km = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien2", 1);

			decimal t_tien_nt2 = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien_nt2", 2); //Bang tien va thanh tien khong tinh hang khuyen mai
			decimal t_tien2 = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien2", 2);

			decimal t_thue_suat = Sys.Data.ToDec(drv["thue_suat"]); //Tổng thuế suất
			// Tax is the mode-2 amount × thue_suat / 100, e.g. 200 × 10 / 100 = 20, rounded with
			// M_ROUND_NT or M_ROUND.
			decimal thue_km_nt = SysFunc.Round(t_tien_nt2 * t_thue_suat / 100, StartUpTrans.M_ROUND_NT);
			decimal thue_km = SysFunc.Round(t_tien2 * t_thue_suat / 100, StartUpTrans.M_ROUND);

			decimal t_tt_nt = Sys.Data.ToDec(drv["t_tt_nt"]);
			decimal t_tt = Sys.Data.ToDec(drv["t_tt"]);

			// For the base currency the converted values are replaced by the source-currency ones.
			if (cbMa_nt.Text == StartupBase.M_MA_NT0)
			{
				tien_km = tien_km_nt;
				thue_km = thue_km_nt;
				t_tt = t_tt_nt;
			}

			drv["t_sl_km"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "so_luong", 1);

			drv["t_tien_km_nt"] = tien_km_nt;
			drv["t_tien_km"] = tien_km;

			drv["t_thue_km_nt"] = thue_km_nt;
			drv["t_thue_km"] = thue_km;

			// tien_tc is promotional amount plus its tax. t_tt_km adds both to the existing
			// payable, e.g. 83 + 20 + 2 = 105.
			drv["tien_tc_nt"] = tien_km_nt + thue_km_nt;
			drv["tien_tc"] = tien_km + thue_km;

			drv["t_tt_km_nt"] = t_tt_nt + tien_km_nt + thue_km_nt;
			drv["t_tt_km"] = t_tt + tien_km + thue_km;
		}

		/// <summary>
		/// Sums one decimal column over this voucher's non-deleted rows, matched on stt_rec. A null
		/// km_ck counts as "0", but a blank one does not. km 0 keeps km_ck "0" or type "90". km 1
		/// keeps km_ck other than "0" and not "90". Any other km keeps km_ck "3" or "4". Null
		/// values are ignored by Sum.
		/// </summary>
		private decimal SumFunction(DataTable datatable, string columnname, int km)
		{
            DataRowView drv = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            decimal rs = 0;
            var tongtien =
                datatable.AsEnumerable().Where(x => x.RowState != DataRowState.Deleted)
                    .Where(b =>
                    {
                        if (b.Field<string>("stt_rec") != drv["stt_rec"].ToString()) return false;

                        var ma_loai = b["ma_loai"].ToString().Trim();
                        var km_ck = "0";
                        if (b["km_ck"] != DBNull.Value)
                            km_ck = b["km_ck"].ToString().Trim();
                        if (km == 0) return km_ck == "0" || ma_loai == "90";
                        if (km == 1) return km_ck != "0" && ma_loai != "90";
                        return km_ck == "3" || km_ck == "4";
                    })
                    .Sum(x => x.Field<decimal?>(columnname));
            if (tongtien != null) rs = Sys.Data.ToDec(tongtien);

            return rs;
		}

		#endregion
		/// <summary>
		/// "M_MA_NT" returns the master currency code, or an empty string for the base currency.
		/// "M_MA_NT0" returns the base code. Any other code comes back unchanged, and the language
		/// argument is not read.
		/// </summary>
		public override string GetLanguageString(string code, string language)
		{
			string _result = code;
			switch (code)
			{
                case "M_MA_NT":
                    if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString() != StartupBase.M_MA_NT0)
                        _result = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                    else
                        _result = "";
                    break;
                case "M_MA_NT0":
                    _result = StartupBase.M_MA_NT0;
                    break;
			}

			return _result;
		}

	}
}
