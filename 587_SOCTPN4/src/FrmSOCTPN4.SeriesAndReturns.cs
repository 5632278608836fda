/*
 * Keeps the current voucher's header row, the first row of table 0's default view, in step with
 * the series chosen in txtMa_qs. On leaving that box it copies the series and e-invoice settings
 * into the header, then, once focus has settled, assigns or rechecks the document number. Helpers
 * query the database for the unit's e-invoice service, a customer check and whether the voucher
 * already has an e-invoice status. The remaining handlers refresh grid accounts after the
 * FrmSoctpn4Hdb dialog, set the series date filter, steer focus to the exchange rate and reshape
 * the layout per tab.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using JalroTra;
using JalroTra.ControlLib;
using SmErrorLib;
using SmVoucherLib;
using static JalroTra.Sys;

namespace SOCTPN4
{
	public partial class FrmSOCTPN4
	{
        private void txtMa_qs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			// drs is the voucher header; drqs is the row the series lookup currently resolves to.
			var drs = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
			var drqs = txtMa_qs.RowResult;
			// Nothing is copied outside edit mode, or once tinh_trang_hddt is anything but "0", so
			// the header's series fields stay frozen after an e-invoice status is set.
			if(!FrmSOCTPN4.IsInEditMode.Value) return;
			if (drs["tinh_trang_hddt"].ToString().Trim() != "0") return;
			if (drqs == null) return;
			// Only non-empty series values are copied, so a blank field in the series never wipes
			// an existing header value.
			if (!string.IsNullOrEmpty(drqs["so_seri"].ToString()))
				drs["so_seri"] = drqs["so_seri"].ToString().Trim();

			if (!string.IsNullOrEmpty(drqs["so_ct1"].ToString()))
				drs["so_ct1"] = drqs["so_ct1"].ToString();

			if (!string.IsNullOrEmpty(drqs["so_ct2"].ToString()))
				drs["so_ct2"] = drqs["so_ct2"].ToString();

			if (!string.IsNullOrEmpty(drqs["transform"].ToString()))
				drs["transform"] = drqs["transform"].ToString();

			drs["sd_hddt_yn"] = GetSd_hddt_yn(drqs["is_hddt"]);
			// When the series is not an e-invoice series, the rate, processing flag and note are
			// reset.
			if (drs["sd_hddt_yn"].ToString().Trim() == "0")
			{
				drs["ty_gia_hd"] = 0;
				drs["xu_ly_hddt"] = 0;
				drs["gc_dc_hddt"] = string.Empty;
			}
			// Queued at Background priority so it runs after the focus change is complete. It is
			// skipped when focus moved to a ToolBarButton or the header has no series.
			Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(()=>
			{
				if (IsInEditMode.Value && (e.NewFocus == null || !e.NewFocus.GetType().Equals(typeof(ToolBarButton))) && !string.IsNullOrEmpty(drs["ma_qs"].ToString()))
				{                    
					// A number is produced only when so_ct is empty, or under IsNd51 when the
					// series text was changed.
					if (string.IsNullOrEmpty(drs["so_ct"].ToString().Trim()) ||( IsNd51 && txtMa_qs.IsDataChanged))
					{
						// The cached so_cttmp is reused only for the same series (ma_qstmp) and
						// without IsNd51. For example, if the cache holds 0005 for series A and A
						// is still chosen, the box gets 0005 with no new call; otherwise a new
						// number is fetched and cached with its series.
						if (string.IsNullOrEmpty(drs["so_cttmp"].ToString().Trim()) ||
						    !drs["ma_qs"].ToString().Trim().Equals(drs["ma_qstmp"].ToString().Trim()) || IsNd51)
						{
							txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, txtMa_qs.Text);
							drs["so_cttmp"] = txtSo_ct.Text;
							drs["ma_qstmp"] = txtMa_qs.Text;
						}
						else
						{
							txtSo_ct.Text = drs["so_cttmp"].ToString().Trim();
						}
					}

					// A true result from CheckValidSoct replaces the number with a fresh one and
					// refreshes the cache.
					if (CheckValidSoct(StartupBase.SysObj, txtMa_qs.Text, txtSo_ct.Text, drs["stt_rec"].ToString()))
					{
						txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, txtMa_qs.Text);
						drs["so_cttmp"] = txtSo_ct.Text;
						drs["ma_qstmp"] = txtMa_qs.Text;
					}

					// For e-invoice series, so_ct_hddt is the header's so_ct padded on the left to
					// So_ct_length; otherwise all three e-invoice fields are cleared.
					if (Convert.ToInt32(GetSd_hddt_yn(drqs["is_hddt"])) == 1)
					{
						drs["mau_hddt"] = drqs["mau_hd"].ToString();
						drs["so_seri_hddt"] = drqs["so_seri"].ToString();
						drs["so_ct_hddt"] = StartUp.PadLeft(drs["so_ct"],StartUp.So_ct_length);
					}
					else
					{
						drs["mau_hddt"] = string.Empty;
						drs["so_seri_hddt"] = string.Empty;
						drs["so_ct_hddt"] = string.Empty;
					}
					
					// The printing fields follow the same rule: only non-empty series values
					// overwrite the header.
					if (!string.IsNullOrEmpty(drqs["so_lien_hd"].ToString()))
						drs["so_lien_hd"] = drqs["so_lien_hd"];

					if (!string.IsNullOrEmpty(drqs["ten_dn_in"].ToString()))
						drs["ten_dn_in"] = drqs["ten_dn_in"].ToString();

					if (!string.IsNullOrEmpty(drqs["mst_dn_in"].ToString()))
						drs["mst_dn_in"] = drqs["mst_dn_in"].ToString();

					if (!string.IsNullOrEmpty(drqs["mau_hd"].ToString()))
						drs["mau_hd"] = drqs["mau_hd"].ToString();

					if (!string.IsNullOrEmpty(drqs["ten_lien1"].ToString()))
						drs["ten_lien1"] = drqs["ten_lien1"].ToString();

					if (!string.IsNullOrEmpty(drqs["ten_lien2"].ToString()))
						drs["ten_lien2"] = drqs["ten_lien2"].ToString();

					if (!string.IsNullOrEmpty(drqs["ten_lien3"].ToString()))
						drs["ten_lien3"] = drqs["ten_lien3"].ToString();

					if (!string.IsNullOrEmpty(drqs["ten_lien4"].ToString()))
						drs["ten_lien4"] = drqs["ten_lien4"].ToString();

					if (!string.IsNullOrEmpty(drqs["ten_lien5"].ToString()))
						drs["ten_lien5"] = drqs["ten_lien5"].ToString();

					if (!string.IsNullOrEmpty(drqs["ten_lien6"].ToString()))
						drs["ten_lien6"] = drqs["ten_lien6"].ToString();

					if (!string.IsNullOrEmpty(drqs["ten_lien7"].ToString()))
						drs["ten_lien7"] = drqs["ten_lien7"].ToString();

					if (!string.IsNullOrEmpty(drqs["ten_lien8"].ToString()))
						drs["ten_lien8"] = drqs["ten_lien8"].ToString();

					if (!string.IsNullOrEmpty(drqs["ten_lien9"].ToString()))
						drs["ten_lien9"] = drqs["ten_lien9"].ToString();

					if (!string.IsNullOrEmpty(drqs["ma_file"].ToString()))
						drs["ma_file"] = drqs["ma_file"].ToString();
				}
			}));
		}

		/// <summary>
		/// Returns a boxed int, 1 only when the value trims to "1"; null or any other value gives
		/// 0, which is why callers can cast the result to int.
		/// </summary>
		private object GetSd_hddt_yn(object is_hddt)
		{
			if (is_hddt == null) return 0;
			return (is_hddt.ToString().Trim() == "1" ? 1 : 0);
		}

		/// <summary>
		/// True only when M_SD_HDDT is "1", the unit's tkhddt row found through tkhddtdv has
		/// dich_vu_hddt "4", and the current series has is_hddt 1. SearchInit runs first, before
		/// RowResult is read, and only the first returned row is checked.
		/// </summary>
		private bool IsFastEinvoice(string ma_dvcs)
		{
			txtMa_qs.SearchInit();
			if (Option.M_SD_HDDT.Trim().Equals("1"))
			{
				string sql = "SELECT dich_vu_hddt FROM tkhddt WHERE ma_kn = (SELECT ma_kn FROM tkhddtdv WHERE ma_dvcs = @ma_dvcs)";
				var cmd = new System.Data.SqlClient.SqlCommand(sql);
				cmd.Parameters.AddWithValue("@ma_dvcs", ma_dvcs ?? string.Empty);
				var dt =  Sql.ExcuteReader(cmd).Tables[0];
				if (dt.Rows.Count == 0) return false;
				if (dt.Rows[0]["dich_vu_hddt"].ToString().Equals("4"))
				{
					if ((int)GetSd_hddt_yn(txtMa_qs.RowResult["is_hddt"]) == 1)
						return true;
					return false;
				}
				return false;
			}
			return false;
		}
		/// <summary>
		/// Runs CheckKhHddt for the customer and the logged-in unit and returns the whole DataSet;
		/// a null customer is sent as an empty string.
		/// </summary>
		private DataSet CheckKhHddt(string ma_kh)
		{
			string sql = "Exec CheckKhHddt @ma_kh, @ma_dvcs";
			var cmd = new System.Data.SqlClient.SqlCommand(sql);
			cmd.Parameters.AddWithValue("@ma_kh", ma_kh ?? string.Empty);
			cmd.Parameters.AddWithValue("@ma_dvcs", StartupBase.SysObj.M_ma_dvcs.Trim());
			return Sql.ExcuteReader(cmd);
		}

		/// <summary>
		/// True when ph76 has a row for the current stt_rec with a nonzero tinh_trang_hddt; a NULL
		/// status counts as 0.
		/// </summary>
		private static bool DaPhHddt()
		{
			DataRowView drs = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
			var sql = new System.Data.SqlClient.SqlCommand("SELECT 1 FROM ph76 WHERE stt_rec = @stt_rec AND isnull(tinh_trang_hddt,0) != 0");
			sql.Parameters.AddWithValue("@stt_rec", drs["stt_rec"].ToString());
			int result = Sql.ExcuteReader(sql).Tables[0].Rows.Count;

			return result > 0;
		}

        #region ==========Nhap bien ban hang bán bị trả lại========

		/// <summary>
		/// Works only in edit mode. The dialog gets the current series, and on isOk each grid
		/// record's ma_vt lookup is re-run so tk_gv_dmvt and tk_km_dmvt come from it, with tk_tl
		/// copied only when km_ck is "0". Records with no cell presenter, editor or lookup row are
		/// skipped; any exception is logged.
		/// </summary>
		private void Button_Click(object sender, RoutedEventArgs e)
		{
			if (IsInEditMode.Value)
			{
				try
				{
					var frm = new FrmSoctpn4Hdb();
					frm.txtMa_qs.Text = txtMa_qs.Text;
					frm.ShowDialog();
					if (frm.isOk)
					{
						GrdCt.Focus();
						foreach (Record item in GrdCt.Records)
						{
							var record = item as DataRecord;
							if (record == null) continue;
							var cell = CellValuePresenter.FromCell(record.Cells["ma_vt"]);
							if (cell == null) continue;
							var ma_vt = ControlFunction.GetAutoCompleteControl(cell.Editor as ControlHostEditor);
							if (ma_vt == null) continue;
							ma_vt.SearchInit();
							if (ma_vt.RowResult == null) continue;
							record.Cells["tk_gv_dmvt"].Value = ma_vt.RowResult["tk_gv"].ToString();
							record.Cells["tk_km_dmvt"].Value = ma_vt.RowResult["tk_km"].ToString();
							if (record.Cells["km_ck"].Value.ToString().Trim() == "0")
								record.Cells["tk_tl"].Value = ma_vt.RowResult["tk_tl"].ToString();
						}
						// Totals are recalculated after the account columns change.
						Sum_ALL();
					}
				}
				catch (Exception ex)
				{
					ErrorLog.CatchMessage(ex);
				}
			}
		}

		/// <summary>
		/// A null obj parses the default's own text. If the text fails to parse, TryParse sets the
		/// result to 0, so non-numeric input gives 0 whatever the default.
		/// </summary>
		public static decimal ParseDecimal(object obj, decimal defaultvalue)
		{
			decimal rtn = defaultvalue;
			decimal.TryParse(obj != null? obj.ToString():defaultvalue.ToString(), out rtn);
			return rtn;
		}

		/// <summary>
		/// Caches the last stt_rec and its answer in static fields. A repeated call with the same
		/// stt_rec returns the cached answer without scanning, even if the table differs.
		/// </summary>
		private static bool IsGroup(DataTable tableph, string stt_rec)
		{
			if (stt_rec == last_stt_rec) return last_group_result;
			last_stt_rec = stt_rec;

			last_group_result = tableph.Rows.Cast<DataRow>().Any(a => a["stt_rec"].ToString().Trim() == stt_rec);

			return last_group_result;
		}
        #endregion

        private void SetKHThueValue()
        {
            // Both toggle handlers are called directly with null arguments to match the stored
            // sua_kh_thue flag.
            if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_kh_thue"].ToString().Trim() == "1")
            {
                txtsua_kh_thue_Checked(null, null);
            }
            else
            {
                txtsua_kh_thue_Unchecked(null,null);
            }
        }

        private void txtNgay_ct_pnf_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Invalid or default dates leave the previous FilterNgayQnPn unchanged.
            if (!txtNgay_ct_pnf.IsValueValid) return;
            if (txtNgay_ct_pnf.dValue != default(DateTime))
            {
                // Keeps series whose ngay_qs1 is on or before the date and whose ngay_qs2 is null
                // or on or after it, compared as yyyyMMdd strings.
                FilterNgayQnPn = " ngay_qs1 <= '" + txtNgay_ct_pnf.dValue.ToString("yyyyMMdd") + "' AND (ngay_qs2 IS NULL OR ngay_qs2 >= '" + txtNgay_ct_pnf.dValue.ToString("yyyyMMdd") + "')";
            }
        }

        private void txtHt_tt_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            txtHt_tt.SelectionStart = 0;
        }

        private void txtHt_tt_LostFocus(object sender, RoutedEventArgs e)
        {
            // Applies when e-invoicing is on, M_MA_NT0 does not contain "VND", and the voucher
            // currency, trimmed and uppercased, equals M_MA_NT0.
            if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"].ToString().Trim() == "1" && !Option.M_MA_NT0.Contains("VND") && StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim().ToUpper() == Option.M_MA_NT0)
            {
                TabInfo.SelectedItem = tabHDDT;
                // Queued at Input priority so the focus call runs after the tab switch has been
                // processed.
                Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(
                                                              () =>
                                                              {
                                                                  txtTy_gia_hd.SelectAll();
                                                                  txtTy_gia_hd.Focus();
                                                              }));
            }
        }

        private void TabInfo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The note tab hides GrdLayout12 and the totals and lets GrdLayout40 span three rows
            // with no bottom margin; any other tab restores one row and a bottom margin of 12.
            if (TabInfo.SelectedItem == tabItemNote)
            {
                GrdLayout12.Visibility = Visibility.Collapsed;
                gbTotal.Visibility = Visibility.Collapsed;
                GrdLayout40.SetValue(Grid.RowSpanProperty, 3);
                GrdLayout40.Margin = new Thickness(12, 0, 12, 12);
            }
            else
            {
                GrdLayout12.Visibility = Visibility.Visible;
                gbTotal.Visibility = Visibility.Visible;
                GrdLayout40.SetValue(Grid.RowSpanProperty, 1);
                GrdLayout40.Margin = new Thickness(12, 0, 12, 0);
            }
        }
    }
}
