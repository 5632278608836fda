/*
 * Partial class of the FrmARCTHDS voucher form that deletes a voucher, cancels an edit or add,
 * cancels an issued invoice and recomputes the header's money, tax and promotion totals. Every
 * method works on StartUpTrans.DsTrans, where table 0 holds header rows, table 1 holds detail rows
 * linked by stt_rec, and table 2 holds further rows linked the same way. They share the current
 * row index iRow, the action state currActionTask and the DsVitual snapshot. V_Huy calls V_Xoa to
 * discard an unsaved voucher, and Sum_all calls UpdateTongThue before UpdateMoney_NT.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Xml.Linq;
using System.Windows.Controls.Primitives;
using Infragistics.Win;

using SmDefine;
using SmErrorLib;
using ArapLib;

using JalroTra;
using SmVoucherLib;
using LordeVik;
using FrmLogin = ARCTHD4.FrmLogin;

namespace ARCTHDS
{
	/// <summary>
	/// Interaction logic for FrmARCTHDS.xaml
	/// </summary>
	public partial class FrmARCTHDS : FormTrans
	{
		#region private  Set_Ck(

		/// <summary>
		/// Sets ty_gia_hd on the displayed header row and does nothing for e-invoices. When the
		/// base currency is "VND", a VND voucher gets 1 and any other currency copies ty_giaf.
		/// Otherwise only a VND voucher with M_RELEASED_FC "1" gets 1, and every other case leaves
		/// the field unchanged.
		/// </summary>
		private void setTy_gia_hd(string ma_nt)
		{
			if (IsEInvoice)
				return;

			if (StartUpTrans.M_ma_nt0.Equals("VND"))
			{
				if (ma_nt.Equals("VND"))
					StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia_hd"] = 1;
				else
					StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia_hd"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_giaf"];
			}
			else if (StartUp.M_RELEASED_FC.Equals("1"))
			{
				if (ma_nt.Equals("VND"))
					StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia_hd"] = 1;
			}
		}

		#endregion

		#region private V_Xoa()
		private void V_Xoa()
		{
			// A blank stt_rec means there is nothing to delete, so the method returns and leaves
			// currActionTask as it was.
			if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim()))
				return;

			// An Add or Copy task is kept, so when V_Huy calls this method, DeleteVoucher receives
			// the task that created the voucher.
			if (currActionTask == ActionTask.None || currActionTask == ActionTask.View)
				currActionTask = ActionTask.Delete;

			try
			{
				// The key is read before the header row is removed, because the detail cleanup
				// below still needs it.
				string sttRec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();

				if (!string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pt"].ToString().Trim()))
				{
					// If a payment document is linked, the user may delete it too; the default
					// button is No, and answering No deletes only the invoice.
					if (ExMessageBox.Show(391, StartupBase.SysObj, "Hóa đơn đã được thanh toán, có muốn xóa phiếu thanh toán hay không?", "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
					{
						StartUp.DeletePT(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pt"].ToString().Trim(), StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_ct_pt"].ToString().Trim());
					}
				}

				StartUpTrans.UpdateTkSd13(1, 0);
				StartUp.DeleteVoucher(sttRec, txtMa_qs.Text, currActionTask, IsNd51);

				StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";
				StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";

				// Assumes iRow points at the displayed voucher, since that header row is removed
				// by position.
				StartUpTrans.DsTrans.Tables[0].Rows.RemoveAt(iRow);

				if (StartUpTrans.DsTrans.Tables[1].Rows.Count > 0)
				{
					// Select scans the whole table rather than the filtered view, and returns an
					// array, so rows can be removed while looping.
					DataRow[] detailRows = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + sttRec + "'");
					foreach (DataRow dr in detailRows)
						StartUpTrans.DsTrans.Tables[1].Rows.Remove(dr);
				}

				if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
				{
					// If the last row was deleted, the index steps back one: with 3 rows and iRow
					// 2, 2 rows remain, 2 > 1 gives iRow 1. An emptied table is not refiltered.
					iRow = iRow > StartUpTrans.DsTrans.Tables[0].Rows.Count - 1 ? iRow - 1 : iRow;
					StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
				}

				LoadButtonPhatHanh();
			}
			catch (Exception ex)
			{
				// Errors are only logged; currActionTask is still reset to None below.
				ErrorLog.CatchMessage(ex);
			}

			currActionTask = ActionTask.None;
		}

		#endregion private V_Xoa()

		#region private V_Huy()
		private void V_Huy()
		{
			IsInEditMode.Value = false;

			switch (currActionTask)
			{
				// An edit is undone from the DsVitual snapshot: the voucher's current rows in
				// tables 1 and 2 are removed, then the saved header values and saved rows are put
				// back.
				case ActionTask.Edit:
					string sttRec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();

					if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
					{
						DataRow[] detailRows = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + sttRec + "'");
						foreach (DataRow dr in detailRows)
							StartUpTrans.DsTrans.Tables[1].Rows.Remove(dr);
					}

					if (StartUpTrans.DsTrans.Tables[2].DefaultView.Count > 0)
					{
						DataRow[] extraRows = StartUpTrans.DsTrans.Tables[2].Select("stt_rec='" + sttRec + "'");
						foreach (DataRow dr in extraRows)
							StartUpTrans.DsTrans.Tables[2].Rows.Remove(dr);
					}

					// Expects DsVitual to hold exactly the edited voucher's header at index 0.
					StartUpTrans.DsTrans.Tables[0].Rows[iRow].ItemArray = DsVitual.Tables[0].Rows[0].ItemArray;
					StartUpTrans.DsTrans.Tables[1].Merge(DsVitual.Tables[1]);
					StartUpTrans.DsTrans.Tables[2].Merge(DsVitual.Tables[2]);
					IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
					break;

				// An unsaved new or copied voucher is discarded through V_Xoa, which keeps Add or
				// Copy as the task it passes on.
				case ActionTask.Add:
				case ActionTask.Copy:
					if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sl_in"].ToString().Trim().Equals(string.Empty))
						StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sl_in"] = 0;

					V_Xoa();

					if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
					{
						// Returns to the row shown before the add began, not to the position V_Xoa
						// picked.
						iRow = iRow_old;
						StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
					}
					break;
			}

			LoadButtonPhatHanh();
			TabInfo.SelectedIndex = 0;
			// A focus failure is swallowed, so the state reset below still runs.
			try
			{
				txtMa_kh.IsFocus = true;
			}
			catch
			{
			}
			currActionTask = ActionTask.None;
		}


		#endregion
        #region   private  V_HuyHD()

		private void V_HuyHD()
		{
			try
			{
				bool isInvalidQS = false;
				// The book check runs only when both controls exist. Result 1 or 2 blocks the
				// cancel with a message, and any other result lets it continue.
				if (C_QS != null && C_NgayHT != null)
				{
					int checkResult = StartUpTrans.CheckQS(C_QS.Text, C_NgayHT.dValue.ToString("yyyyMMdd"), Convert.ToInt16(SysO.UserInfo.Rows[0]["user_id"].ToString()));
					if (checkResult == 1)
					{
						ExMessageBox.Show(235, SysO, "Ngày bắt đầu sử dụng quyển sổ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
						isInvalidQS = true;
					}
					else if (checkResult == 2)
					{
						ExMessageBox.Show(240, SysO, "Quyền sử dụng quyển sổ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
						isInvalidQS = true;
					}
				}

				if (!isInvalidQS)
				{
					// Cancelling needs a fresh login; if it fails, nothing is changed or saved.
					FrmLogin frmLogin = new FrmLogin();
					frmLogin.ShowDialog();
					if (frmLogin.IsLogined)
					{
						StartUpTrans.DsTrans.Tables[0].DefaultView[0]["status"] = 3;

						// Clone copies only the schema, so this one-row table carries just the
						// displayed header, saved with status 3.
						DataTable phTable = StartUpTrans.DsTrans.Tables[0].Clone();
						phTable.Rows.Add(StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row.ItemArray);
						DataProvider.UpdateDataTable(StartupBase.SysObj, StartUpTrans.DmctInfo["m_phdbf"].ToString(), "stt_rec", phTable, "stt_rec;row_id");

						DataTable ctTable = StartUpTrans.DsTrans.Tables[1].Clone();
						// The header's date, number and voucher code are written into each visible
						// detail row in DsTrans itself, then copied for saving.
						foreach (DataRowView drv in StartUpTrans.DsTrans.Tables[1].DefaultView)
						{
							drv["ngay_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
							drv["so_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"];
							drv["ma_ct"] = StartUpTrans.Ma_ct;
							ctTable.Rows.Add(drv.Row.ItemArray);
						}

						// On failure the method returns before LoadButtonPhatHanh, and the header
						// update above stays saved.
						if (!DataProvider.UpdateCtTable(StartupBase.SysObj, StartUpTrans.DmctInfo["m_ctdbf"].ToString(), ctTable, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()))
						{
							ExMessageBox.Show(245, StartupBase.SysObj, "Lưu không thành công, kiểm tra lại dữ liệu!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
							return;
						}

						// Post runs on a separate thread that is not awaited, so it overlaps
						// LoadButtonPhatHanh.
						new Thread(() => Post(0)).Start();
					}
				}

				LoadButtonPhatHanh();
			}
			catch (Exception ex)
			{
				ErrorLog.CatchMessage(ex);
			}
        } 

		#endregion

		#region private Sum_all()
		private void Sum_all()
		{
			decimal dTienNt = 0, dTien = 0, dSoLuong = 0;
			string sttRecHD = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();

			//Tinh so luong, tien_nt2, tien2 trong chi tiet
			foreach (DataRow drV in StartUpTrans.DsTrans.Tables[1].Rows) {
				// Loops over every detail row and keeps only those of the displayed voucher,
				// whatever the view's filter.
				if (drV["stt_rec"].ToString() != sttRecHD) continue;
				dSoLuong += ParseDecimal(drV["so_luong"]);

				dTienNt += ParseDecimal(drV["tien_nt2"]);
				dTien += ParseDecimal(drV["tien2"]);
			}
			// In the base currency both totals must match, so the foreign sum is used: detail sums
			// 100 and 99 give t_tien2 100.
			if (txtMa_nt.Text == StartUpTrans.M_ma_nt0)
			{
				dTien = dTienNt;
			}
			//Cap nhat t_tien_nt2, t_tien2 trong master
			StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt2"] = dTienNt;
			StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien2"] = dTien;
			// Tax is recomputed from the fresh totals before UpdateMoney_NT runs.
			UpdateTongThue();
			UpdateMoney_NT();
		}
		#endregion private Sum_all()
		#region private void UpdateTongThue()
		private void UpdateTongThue()
		{
			// A missing sua_thue counts as 0. Any other value keeps the tax already on the header.
			int suaThue = ParseInt(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_thue"], 0);
			decimal tThueNt = 0, tThue = 0;

			foreach (DataRowView drv in StartUpTrans.DsTrans.Tables[1].DefaultView)
			{
				decimal thueSuat = ParseDecimal(drv["thue_suati"], 0);
				decimal kmCk = ParseDecimal(drv["km_ck"], 0);
				decimal tienNt2 = ParseDecimal(drv["tien_nt2"], 0);
				decimal tien2 = ParseDecimal(drv["tien2"], 0);
				decimal ckNt = ParseDecimal(drv["ck_nt"], 0);
				decimal ck = ParseDecimal(drv["ck"], 0);

				// Each visible detail line adds its tax from its amount, discount, rate and km_ck,
				// once for each currency column.
				tThueNt += TinhThue(tienNt2, ckNt, thueSuat, false, kmCk);
				tThue += TinhThue(tien2, ck, thueSuat, false, kmCk);
			}

			if (suaThue == 0)
			{
				// Writes to Rows[iRow], while Sum_all writes through DefaultView[0].
				StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_thue_nt"] = tThueNt;
				StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_thue"] = tThue;
			}
        }
		#endregion private void UpdateTongThue()
		#region private void UpdateKM()
		private void UpdateKM()
		{
			DataRowView drvPh = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
			// Promotion amounts come from SumFunction over table 1 with selector 1.
			decimal tTienKmNt = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien_nt2", 1);
			decimal tTienKm = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien2", 1);
			decimal tThueKmNt = 0, tThueKm = 0;

			foreach (DataRowView drv in StartUpTrans.DsTrans.Tables[1].DefaultView)
			{
				decimal thueSuat = ParseDecimal(drv["thue_suati"], 0);
				decimal kmCk = ParseDecimal(drv["km_ck"], 0);
				decimal tienNt2 = ParseDecimal(drv["tien_nt2"], 0);
				decimal tien2 = ParseDecimal(drv["tien2"], 0);

				// Promotion tax counts only lines whose km_ck is 3 or 4, computed with no discount
				// and the promotion flag set.
				if (kmCk.Equals(3m) || kmCk.Equals(4m))
				{
					tThueKmNt += TinhThue(tienNt2, 0, thueSuat, true, 0);
					tThueKm += TinhThue(tien2, 0, thueSuat, true, 0);
				}
			}

			decimal tTtNt = ParseDecimal(drvPh["t_tt_nt"], 0);
			decimal tTt = ParseDecimal(drvPh["t_tt"], 0);

			// In the base currency the foreign figures replace the base ones, as in Sum_all.
			if (txtMa_nt.Text == StartUpTrans.M_ma_nt0)
			{
				tTienKm = tTienKmNt;
				tThueKm = tThueKmNt;
				tTt = tTtNt;
			}

			drvPh["t_tien_km_nt"] = tTienKmNt;
			drvPh["t_tien_km"] = tTienKm;
			drvPh["t_thue_km_nt"] = tThueKmNt;
			drvPh["t_thue_km"] = tThueKm;
			drvPh["tien_tc_nt"] = tTienKmNt + tThueKmNt;
			drvPh["tien_tc"] = tTienKm + tThueKm;
			// The grand total with promotion adds promotion amount and tax: t_tt 1000, amount 100
			// and tax 10 give t_tt_km 1110 and tien_tc 110.
			drvPh["t_tt_km_nt"] = tTtNt + tTienKmNt + tThueKmNt;
			drvPh["t_tt_km"] = tTt + tTienKm + tThueKm;
        }
		#endregion private void UpdateKM()
	}
}
