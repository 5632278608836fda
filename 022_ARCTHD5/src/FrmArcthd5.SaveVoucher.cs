/*
 * V_Nhan saves the voucher being edited. It first checks the header in Tables[0] and the detail
 * rows in Tables[1] of StartUpTrans.DsTrans, shows a message for a failure and moves focus to the
 * field at fault. It then brings the home-currency amounts into line with the exchange rate and
 * writes the header, the details and an optional "Ex" table through DataProvider. Next it runs the
 * stored checks from StartUp.CheckData, and if they pass it starts posting on a background thread
 * and moves the saved header row to its sorted position. The flag chk carries failure from one
 * stage to the next, and IsSequenceSave skips every on-screen check and field fix-up, leaving only
 * the writes and the posting.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using System.Data;
using SmVoucherLib;
using SysLib;
using LorlaNor;
using System.Threading;
using SmErrorLib;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.DataPresenter;

namespace ARCTHD5
{
	public partial class FrmArcthd5 : FormTrans
	{
		/// <summary>
		/// Reports nothing to the caller: failure shows up only as a message, a moved focus and an
		/// early return, or as chk staying true so that the later stages are skipped.
		/// </summary>
		private void V_Nhan()
		{
			try
			{
				// This is the same header row that later lines reach through DefaultView[0], and
				// it is read again for the tax-customer fields before writing.
				DataRowView drVoucher = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
				// A single failure flag. Once set, each later block guarded by chk == false is
				// skipped, so nothing is written and nothing is posted.
				bool chk = false;
				// Sequence saves skip this whole block and reach the write stage with chk still
				// false.
				if (!IsSequenceSave)
				{
					// Commits any cell still being edited, so the checks below see the value just
					// typed rather than the old one.
					GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
					// If focus sits in an autocomplete box with a parent lookup, that lookup must
					// validate first; if it fails, the save stops without any message from this
					// method.
					if (Keyboard.FocusedElement.GetType().Equals(typeof(JalroTra.TextBoxAutoComplete)))
					{
						var txt = (Keyboard.FocusedElement as JalroTra.TextBoxAutoComplete);
						if (txt.ParentControl != null)
						{
							if (txt.ParentControl.CheckLostFocus() == false)
								return;
						}
					}
					decimal tong;
					// TryParse leaves tong at 0 when t_tt_nt is empty or not a number, so such a
					// total also triggers the zero-total question.
					decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tt_nt"].ToString(), out tong);
					if (tong == 0)
					{
						// No is the default button; answering No cancels the save.
						if (JalroTra.ExMessageBox.Show(4454, "Hạch toán tiền = 0. Có lưu chứng từ này?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
							return;
					}
					// With no detail rows the method returns at once after sending Alt+1 to the
					// window.
					if (GrdCt.Records.Count == 0)
					{
						JalroTra.ExMessageBox.Show(1015, "Chưa vào tài khoản nợ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
						JalroTra.Win32.SendKey(ModifierKeys.Alt, Key.D1);
						return;
					}
					// Loads the book lookup row if it has not been resolved yet, before the checks
					// that depend on it.
					if (txtMa_qs.RowResult == null)
						txtMa_qs.SearchInit();
					// The nested else chain reports only the first missing item, in this order:
					// customer, credit account, entry date, date range, issue date, first row's
					// debit account, voucher book.
					if ((string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh"].ToString().Trim())))
					{
						JalroTra.ExMessageBox.Show(1020, "Chưa có mã khách hàng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
						txtMa_kh.IsFocus = true;
						chk = true;
					}
					else
					{
						if ((string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nx"].ToString().Trim())))
						{
							JalroTra.ExMessageBox.Show(1025, "Chưa vào tài khoản có!", MessageBoxButton.OK,
														MessageBoxImage.Asterisk);
							txtMa_nx.IsFocus = true;
							chk = true;
						}
						else
						{
							// new DateTime() is DateTime.MinValue, which the date box holds when
							// no date has been entered.
							if (txtNgay_ct.dValue == new DateTime())
							{
								JalroTra.ExMessageBox.Show(1030, "Chưa vào ngày hạch toán!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
								txtNgay_ct.Focus();
								chk = true;
							}
							else
							{
								// The range check runs only when a start date is configured; a
								// date outside M_NGAY_BAT_DAU..M_NGAY_KET_THUC, or a value the box
								// marks invalid, is rejected.
								if (StartUp.M_NGAY_BAT_DAU != null && (!txtNgay_ct.IsValueValid || txtNgay_ct.dValue < StartUp.M_NGAY_BAT_DAU || txtNgay_ct.dValue > StartUp.M_NGAY_KET_THUC))
								{
									JalroTra.ExMessageBox.Show(1024, "Ngày hạch toán không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
									chk = true;
									txtNgay_ct.Focus();
								}
								else
								{
									// Required only when M_ngay_lct is "1"; null, DBNull and the
									// empty date all count as missing.
									if (StartUpTrans.M_ngay_lct.Equals("1") && (txtNgay_lhd.Value == null
										|| txtNgay_lhd.Value == DBNull.Value || txtNgay_lhd.dValue == new DateTime()))
									{
										JalroTra.ExMessageBox.Show(1026, "Chưa vào ngày lập phiếu nhập!",
																MessageBoxButton.OK, MessageBoxImage.Asterisk);
										txtNgay_lhd.Focus();
										chk = true;
									}
									else
									{
										// Only the first row of the detail view is checked here;
										// the loop after this chain checks every grid record.
										if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[1].DefaultView[0]["tk_no"].ToString().Trim()))
										{
											JalroTra.ExMessageBox.Show(1035, "Chưa vào tài khoản nợ!", MessageBoxButton.OK,
																	MessageBoxImage.Asterisk);
											TabInfo.SelectedIndex = 0;
											GrdCt.ExecuteCommand(DataPresenterCommands.CellFirstOverall);
											GrdCt.Focus();
											chk = true;
										}
										else
										{
											// CheckLostFocus returns false when the typed book
											// code does not resolve.
											if (txtMa_qs.CheckLostFocus() == false)
											{
												JalroTra.ExMessageBox.Show(10410, "Chưa vào quyển c.từ!",
																		 MessageBoxButton.OK, MessageBoxImage.Asterisk);
												txtMa_qs.IsFocus = true;
												chk = true;
											}
										}
									}
								}
							}
						}
					}
					// Runs only if the chain passed. The first grid record with a blank debit
					// account gets the message, and focus is set at Background priority so that it
					// lands after the message box has closed.
					if (chk == false && StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
					{
						foreach (DataRecord dr in GrdCt.Records)
						{
							var drView = dr.DataItem as DataRowView;
							if (string.IsNullOrEmpty(drView.Row["tk_no"].ToString().Trim()))
							{
								JalroTra.ExMessageBox.Show(1035, "Chưa vào tài khoản nợ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
								TabInfo.SelectedIndex = 0;
								GrdCt.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
							  {
								  GrdCt.ActiveCell = dr.Cells["tk_no"];
								  GrdCt.Focus();
							  }));
								return;
							}
						}
					}
					if (chk == false)
					{
						// Without IsNd51 the voucher number only has to be non-blank after
						// trimming. With IsNd51 it must be non-empty (not trimmed) and must then
						// pass CheckSo_ct.
						if (!IsNd51)
						{
							if (txtMa_qs.RowResult == null)
								txtMa_qs.SearchInit();
							if ((string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"].ToString().Trim())))
							{
								JalroTra.ExMessageBox.Show(1045, "Chưa vào số phiếu nhập!", MessageBoxButton.OK,
														MessageBoxImage.Asterisk);
								txtSo_ct.Text = txtSo_ct.Text.Trim();
								txtSo_ct.Focus();
								chk = true;
							}
						}
						else
						{
							if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"].ToString()) && chk == false)
							{
								JalroTra.ExMessageBox.Show(1055, "Chưa vào số hóa đơn!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
								chk = true;
								// A fresh number from the current book is put into the box, but
								// the save still stops, so the user must confirm again.
								txtSo_ct.Text = GetNewSoct(JalroTra.StartupBase.SysObj, txtMa_qs.Text);
							}
							if (chk == false)
							{
								// The symbol pattern and the so_ct1..so_ct2 range come from header
								// row iRow, not from the view row; a missing bound parses as 0.
								if (CheckSo_ct(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["transform"].ToString(),
												ParseDecimal(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["so_ct1"], 0),
												ParseDecimal(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["so_ct2"], 0),
												txtSo_ct.Text.Trim()) == false)
								{
									JalroTra.ExMessageBox.Show(1060, "Số hóa đơn không thuộc ký hiệu hiện hành!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
									txtSo_ct.Text = GetNewSoct(JalroTra.StartupBase.SysObj, txtMa_qs.Text);
									chk = true;
								}
							}
						}
                        // This check and the out-of-date check run even when a number check above
                        // has already set chk, so more than one message can appear in one attempt.
                        if (ChkThueDauVao.IsChecked == true && string.IsNullOrEmpty(txtMa_Tc.Text))
                        {
                            JalroTra.ExMessageBox.Show(1061, "Chưa vào nhóm hóa đơn!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            txtMa_Tc.IsFocus = true;
                            chk = true;
                        }
						// Any message for an out-of-date voucher comes from CheckVoucherOutofDate
						// itself.
						if (!CheckVoucherOutofDate())
							chk = true;
					}
				}
				// Sequence saves also arrive here, with chk still false.
				if (chk == false)
				{
					// Totals are recomputed first, so the tax and amount steps below work on
					// current sums.
					UpdateTotalHT();
					if (!IsSequenceSave)
					{
						if (txtMa_kh.RowResult == null)
							txtMa_kh.SearchInit();
						// The customer form opens only when the customer master and the voucher
						// both lack a tax code, address or name, and sua_kh_thue is not "1";
						// closing the form without confirming cancels the save.
						if (txtMa_kh.RowResult != null
						 && (string.IsNullOrEmpty(txtMa_kh.RowResult["ma_so_thue"].ToString().Trim()) ||
							 string.IsNullOrEmpty(txtMa_kh.RowResult["dia_chi"].ToString().Trim()) ||
							 string.IsNullOrEmpty(txtMa_kh.RowResult["ten_kh"].ToString().Trim())))
						{
							bool hien = false;
							if (string.IsNullOrEmpty(drVoucher["ma_so_thue"].ToString().Trim())
							  || string.IsNullOrEmpty(drVoucher["dia_chi"].ToString().Trim())
							  || string.IsNullOrEmpty(drVoucher["ten_kh_thue"].ToString().Trim()))
								hien = true;
							if (drVoucher["sua_kh_thue"].ToString().Trim() == "1") hien = false;
							if (hien)
							{
								if (!ShowFrmKHInfo())
									return;
							}
						}
						UpdateVAT2Post();
						// M_MST_CHECK "0" skips the checksum, "1" only warns, and any other value
						// blocks the save; a blank tax code is never checked.
						if (!StartUpTrans.M_MST_CHECK.Equals("0") && drVoucher["ma_so_thue"].ToString().Trim() != "")
						{
							if (!LorlaNor.SysFunc.CheckSumMaSoThue(drVoucher["ma_so_thue"].ToString().Trim()))
							{
								if (StartUpTrans.M_MST_CHECK.Equals("1"))
									JalroTra.ExMessageBox.Show(1065, "Mã số thuế không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
								else
								{
									JalroTra.ExMessageBox.Show(1070, "Mã số thuế không hợp lệ, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
									chk = true;
									txtma_so_thue.Focus();
								}
							}
						}
						// These are the current voucher's live detail rows, sorted by stt_rec0 as
						// text and then renumbered in that order: the row at position i gets i + 1
						// formatted with M_FORMAT_STT_REC0.
						var viewDetails = from DataRowView x in new DataView(StartUpTrans.DsTrans.Tables[1])
										  where!(x.Row.RowState == DataRowState.Detached || x.Row.RowState == DataRowState.Deleted)
										  && x["stt_rec"].ToString().Trim() == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim()
										  orderby x["stt_rec0"].ToString()
										  select x;
						var listView = viewDetails.ToArray();
						if (listView.Length > 0)
						{
							int i = 0;
							foreach (DataRowView d in listView)
							{
								d["stt_rec0"] = String.Format(JalroTra.Sys.Var.M_FORMAT_STT_REC0, i + 1);
								// In the home currency the unit prices are copied from the
								// foreign-currency columns; these copies use the table's
								// DefaultView at the same counter i, not the row d.
								if (txtMa_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
								{
									StartUpTrans.DsTrans.Tables[1].DefaultView[i]["gia"] = StartUpTrans.DsTrans.Tables[1].DefaultView[i]["gia_nt"];
									StartUpTrans.DsTrans.Tables[1].DefaultView[i]["gia2"] = StartUpTrans.DsTrans.Tables[1].DefaultView[i]["gia_nt2"];
								}
								// Rows with ma_loai "90" are exempt from both tax checks. The
								// first row missing a tax code or tax account stops the save, and
								// its cell is made active.
								if (string.IsNullOrEmpty(d["ma_thue_i"].ToString().Trim())
									&& d["ma_loai"].ToString().Trim() != "90")
								{
									JalroTra.ExMessageBox.Show(784, "Chưa vào mã thuế suất!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
									chk = true;
									GrdCt.ActiveCell = (GrdCt.Records[i] as DataRecord).Cells["ma_thue_i"];
									Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => GrdCt.Focus()));
									return;
								}
								else if (chk == false && string.IsNullOrEmpty(d["tk_thue_i"].ToString().Trim())
									&& d["ma_loai"].ToString().Trim() != "90")
								{
									JalroTra.ExMessageBox.Show(785, "Chưa vào tk thuế!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
									chk = true;
									GrdCt.ActiveCell = (GrdCt.Records[i] as DataRecord).Cells["tk_thue_i"];
									Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => GrdCt.Focus()));
									return;
								}
								i++;
							}
						}
						// Each sum is limited to the current stt_rec; Compute returns DBNull when
						// no rows match, and the lines below turn that into 0.
						object thue_so = StartUpTrans.DsTrans.Tables[1].Compute("sum(thue_nt)", "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'");
						object tien_nt2 = StartUpTrans.DsTrans.Tables[1].Compute("sum(tien_nt2)", "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'");
						object thue = StartUpTrans.DsTrans.Tables[1].Compute("sum(thue)", "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'");
						object tien = StartUpTrans.DsTrans.Tables[1].Compute("sum(tien2)", "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'");
						decimal thue1_nt = Convert.ToDecimal(thue_so.Equals(DBNull.Value) ? 0 : thue_so);
						decimal tien1_nt = Convert.ToDecimal(tien_nt2.Equals(DBNull.Value) ? 0 : tien_nt2);
						decimal thue1 = Convert.ToDecimal(thue.Equals(DBNull.Value) ? 0 : thue);
						decimal tien1 = Convert.ToDecimal(tien.Equals(DBNull.Value) ? 0 : tien);
						if (!chk)
						{
							decimal ty_gia = txtTy_gia.nValue;
							// Rounding fix-up in a foreign currency, skipped when Chksua_tien is
							// ticked or the rate is 0. The home total should equal round(rate ×
							// foreign total, M_ROUND). Example: rate 23000 and a foreign total of
							// 10.5 give 241500; if the rows' tien2 add up to 241499, 1 is added to
							// a single row.
							if (!txtMa_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0.Trim())
								&& GrdCt.Records.Count > 0
								&& ty_gia != 0
								&& Chksua_tien.IsChecked.Value == false)
							{
								decimal co_nt = 0;
								// co_nt counts rows that carry a home amount but no foreign
								// amount. Such rows are not given the rounding difference.
								decimal.TryParse(StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(b => b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()
								 && b.Field<decimal?>("tien_nt2") == 0 && b.Field<decimal?>("tien2") != 0).Count().ToString(), out co_nt);
								// With no such rows, the whole difference goes to the first grid
								// record.
								if (co_nt == 0)
								{
									decimal t_tt = SysFunc.Round(ty_gia * tien1_nt, StartUpTrans.M_ROUND);
									txtt_tien.Value = t_tt;

									decimal tien_qt = 0;
									var tien_co = StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(b => b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).Sum(x => x.Field<decimal?>("tien2"));
									if (tien_co != null) decimal.TryParse(tien_co.ToString(), out tien_qt);
									(GrdCt.Records[0] as DataRecord).Cells["tien2"].Value = Convert.ToDecimal((GrdCt.Records[0] as DataRecord).Cells["tien2"].Value) + (t_tt - tien_qt);
									UpdateTotalHT();
								}
								else if (co_nt < GrdCt.Records.Count)
								{
									decimal t_tt = SysFunc.Round(ty_gia * tien1_nt, StartUpTrans.M_ROUND);
									txtt_tien.Value = t_tt;

									decimal tien_qt = 0;
									var tien_co = StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(b => b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).Sum(x => x.Field<decimal?>("tien2"));
									if (tien_co != null) decimal.TryParse(tien_co.ToString(), out tien_qt);
									for (int i = 0; i < GrdCt.Records.Count; i++)
									{
										DataRecord drRecord = GrdCt.Records[i] as DataRecord;
										decimal tienNt, tienHt;
										tienNt = tienHt = 0;
										decimal.TryParse(drRecord.Cells["tien_nt2"].Value.ToString(), out tienNt);
										decimal.TryParse(drRecord.Cells["tien2"].Value.ToString(), out tienHt);

										if (tienNt == 0 && tienHt != 0)
											continue;

										drRecord.Cells["tien2"].Value = tienHt + (t_tt - tien_qt);
										break;
									}
									UpdateTotalHT();
								}
							}
							// Blank transaction-type and unit codes are filled from the
							// voucher-type settings and the M_MA_DVCS option.
							if (String.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_gd"].ToString()))
								StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_gd"] = StartUpTrans.DmctInfo["ma_gd"];
							if (String.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"].ToString()))
								StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"] = JalroTra.StartupBase.SysObj.GetOption("M_MA_DVCS").ToString();
						}
					}
					if (chk == false)
					{
						// Writes a one-row copy of the header, so the name swap below changes only
						// what is stored and not the row on screen.
						DataTable tempm = StartUpTrans.DsTrans.Tables[0].Clone();
						tempm.Rows.Add(StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row.ItemArray);
						if (!IsSequenceSave)
						{
							// Interactive saves always store status 0; sequence saves keep the
							// status already in the row.
							tempm.Rows[0]["status"] = 0;
						}
						// ten_kh_ph keeps the customer name, and ten_kh takes the tax-invoice name
						// when one is present.
						tempm.Rows[0]["ten_kh_ph"] = tempm.Rows[0]["ten_kh"];
						if (tempm.Rows[0]["ten_kh_thue"].ToString().Trim() != "")
							tempm.Rows[0]["ten_kh"] = tempm.Rows[0]["ten_kh_thue"];
						// The table name comes from m_phdbf in the voucher-type settings, with
						// stt_rec as key; a failed write shows a message and stops before the
						// details are written.
						if (!DataProvider.UpdateDataTable(StartUpTrans.DmctInfo["m_phdbf"].ToString(), "stt_rec", tempm, "stt_rec;row_id"))
						{
							JalroTra.ExMessageBox.Show(1080, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
							return;
						}
						DataTable tempd = StartUpTrans.DsTrans.Tables[1].Clone();
						// For interactive saves the live detail rows are first stamped with the
						// header's date, number and voucher code, and in the home currency their
						// home amount and tax are copied from the foreign columns.
						foreach (DataRowView drDetail in StartUpTrans.DsTrans.Tables[1].DefaultView)
						{
							if (!IsSequenceSave)
							{
								drDetail["ngay_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
								drDetail["so_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"];
								drDetail["ma_ct"] = StartUpTrans.Ma_ct;
								if (txtMa_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
								{
									drDetail["tien2"] = drDetail["tien_nt2"];
									drDetail["thue"] = drDetail["thue_nt"];
								}
							}
							tempd.Rows.Add(drDetail.Row.ItemArray);
						}
						// Writes every row of the detail view under the header's stt_rec into the
						// m_ctdbf table.
						if (!DataProvider.UpdateCtTable(StartUpTrans.DmctInfo["m_ctdbf"].ToString(), tempd, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()))
						{
							JalroTra.ExMessageBox.Show(1080, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
							return;
						}
						// The extension table, named m_phdbf plus "Ex", gets the same header copy,
						// and only if it exists in the schema.
						string tableEx = StartUpTrans.DmctInfo["m_phdbf"].ToString().Trim() + "Ex";
						if (JalroTra.Sql.Schema.IsExist(tableEx))
						{
							if (DataProvider.UpdateCtTable(tableEx, tempm, tempm.DefaultView[0]["stt_rec"].ToString()) == false)
							{
								JalroTra.ExMessageBox.Show(460, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
								return;
							}
						}
						if (!IsSequenceSave)
						{
							if (!chk)
							{
								// CheckData runs after both writes. Column 0 of Tables[0] holds a
								// result code, and for CT codes column 1 holds a grid record
								// index. The loop stops after the first code that sets chk, and
								// each handled row is removed from Tables[0].
								dsCheckData = StartUp.CheckData();
								if (dsCheckData.Tables.Count > 0)
								{
									foreach (DataRowView drc in dsCheckData.Tables[0].DefaultView)
									{
										if (chk)
											break;
										var status = drc[0].ToString();
										switch (status)
										{
											case "PH01":
												// For a duplicate number, M_trung_so "1" asks
												// whether to keep it, "2" refuses, and any other
												// value lets it through.
												if (StartUpTrans.M_trung_so.Equals("1"))
												{
													if (JalroTra.ExMessageBox.Show(1085,
														"Số chứng từ đã tồn tại, số cuối cùng là: [" + GetLastSoct(JalroTra.StartupBase.SysObj, txtMa_qs.Text).Trim() + "]." +
															" Có lưu chứng từ này không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
													{
														txtSo_ct.SelectAll();
														txtSo_ct.Focus();
														chk = true;
													}
												}
												else if (StartUpTrans.M_trung_so.Equals("2"))
												{
													JalroTra.ExMessageBox.Show(1090,
															"Số chứng từ đã tồn tại!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
													txtSo_ct.SelectAll();
													txtSo_ct.Focus();
													chk = true;
												}
												break;
											case "PH02":
												// Checked only when not editing. Tables[1] holds the
												// result value (1 start date, 2 rights, 3 number
												// already in a status), and Tables[4] holds the name
												// of that status.
												if (currActionTask != SmDefine.ActionTask.Edit && dsCheckData.Tables.Count > 1)
												{
													int khongHopLe = Convert.ToInt32(dsCheckData.Tables[1].Rows[0][0]);
													string khlh = dsCheckData.Tables[2].Rows[0][0].ToString().Trim();
													int OnMenhGia = Convert.ToInt32(dsCheckData.Tables[3].Rows[0][0]);
													if (khongHopLe == 1)
													{
														JalroTra.ExMessageBox.Show(1095, "Ngày bắt đầu sử dụng ký hiệu hóa đơn không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
														txtNgay_ct.Focus();
														chk = true;
													}
													else if (khongHopLe == 2)
													{
														JalroTra.ExMessageBox.Show(1100, "Quyền sử dụng ký hiệu hóa đơn không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
														txtMa_qs.IsFocus = true;
														chk = true;
													}
													else if (khongHopLe == 3)
													{
														string tenHD = dsCheckData.Tables[4].Rows[0]["ten_tthd"].ToString().Trim().ToLower();
														JalroTra.ExMessageBox.Show(1105, "Số hóa đơn của ký hiệu [" + txtMa_qs.Text.Trim() + "] đã [" + tenHD + "]!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
														txtSo_ct.Text = GetNewSoct(JalroTra.StartupBase.SysObj, txtMa_qs.Text);
														chk = true;
													}
												}
												break;
											case "PH03":
												JalroTra.ExMessageBox.Show(1110, "Số hóa đơn không liên tục!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
												chk = true;
												txtSo_ct.Text = GetNewSoct(JalroTra.StartupBase.SysObj, txtMa_qs.Text);
												break;
											case "PH04":
												JalroTra.ExMessageBox.Show(1115, "Tk có là tài khoản tổng hợp không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
												chk = true;
												txtMa_nx.IsFocus = true;
												break;
											case "PH05":
												JalroTra.ExMessageBox.Show(1120, "Tk đ.ứng với tk thuế là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
												chk = true;
												txtTk_du_voi_Tk_thue.IsFocus = true;
												break;
											case "PH06":
												JalroTra.ExMessageBox.Show(2115, "Tk có không có trong dmtk hoặc tk không còn sử dụng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
												chk = true;
												txtMa_nx.IsFocus = true;
												break;
											case "PH07":
												JalroTra.ExMessageBox.Show(2120, "Tk đ.ứng với tk thuế không có trong dmtk hoặc tk không còn sử dụng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
												chk = true;
												txtTk_du_voi_Tk_thue.IsFocus = true;
												break;
											case "CT01":
												// drc[1] is a position in GrdCt.Records, used to
												// make the offending account cell active.
												int viTri = Convert.ToInt32(drc[1]);
												JalroTra.ExMessageBox.Show(1125, "Tk doanh thu là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
												chk = true;
												GrdCt.ActiveCell = (GrdCt.Records[viTri] as DataRecord).Cells["tk_no"];
												Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => GrdCt.Focus()));
												break;
											case "CT02":
												int viTri1 = Convert.ToInt32(drc[1]);
												JalroTra.ExMessageBox.Show(1130, "Tk thuế là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
												chk = true;
												GrdCt.ActiveCell = (GrdCt.Records[viTri1] as DataRecord).Cells["tk_thue_i"];
												Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => GrdCt.Focus()));
												break;
											case "CT03":
												int vt = Convert.ToInt32(drc[1]);
												JalroTra.ExMessageBox.Show(2125, "Tk doanh thu không có trong dmtk hoặc tk không còn sử dụng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
												chk = true;
												GrdCt.ActiveCell = (GrdCt.Records[vt] as DataRecord).Cells["tk_no"];
												Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => GrdCt.Focus()));
												break;
											case "CT04":
												int vt1 = Convert.ToInt32(drc[1]);
												JalroTra.ExMessageBox.Show(2126, "Tk đ.ứng với tk thuế không có trong dmtk hoặc tk không còn sử dụng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
												chk = true;
												GrdCt.ActiveCell = (GrdCt.Records[vt1] as DataRecord).Cells["tk_thue_i"];
												Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => GrdCt.Focus()));
												break;
											default:
												break;
										}
										dsCheckData.Tables[0].Rows.Remove(drc.Row);
									}
								}
							}
							// After all checks pass with IsNd51, the book's number is brought up
							// to date, and for edits the date recorded for this number is updated
							// too.
							if (chk == false && IsNd51)
							{
								if (txtMa_qs.RowResult == null)
									txtMa_qs.SearchInit();
								this.UpdateNewSoCt(JalroTra.StartupBase.SysObj, txtMa_qs.Text);
								if (currActionTask == SmDefine.ActionTask.Edit && txtMa_qs.RowResult != null)
									this.UpdateNewNgayCt(JalroTra.StartupBase.SysObj, txtMa_qs.Text, GetCurrentSo_ct(txtMa_qs.RowResult["transform"].ToString(), txtSo_ct.Text.Trim()));
							}
						}
						if (chk == false)
						{
							#region Post
							// The voucher key is captured before the thread starts, so the
							// callback can tell whether the screen still shows the same voucher.
							string _stt_rec1 = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString();
							// Post runs on a new thread, and this method does not wait for it. For
							// interactive saves the follow-up reload is sent back to the UI thread
							// and runs only if the first detail row still belongs to the saved
							// voucher.
							ThreadStart ts = delegate()
							{
								postStt_rec = _stt_rec1;
								Post();
								if (!IsSequenceSave)
								{
									this.Dispatcher.BeginInvoke(
											System.Windows.Threading.DispatcherPriority.Normal, new Action(
											delegate()
											{
												if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0 && StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString().Equals(_stt_rec1))
												{
													LoadDataDu13();
												}
											}));
								}
							};
							new Thread(ts).Start();
							#endregion

							// Logged as soon as posting starts, before posting finishes.
							WritePhLog(currActionTask, "V_Nhan");

							#region Xác định đang ở vị trí nào và xác định vị trí cần đến sau khi cập nhật
							if (!IsSequenceSave)
							{
								// GetiRow gives the position where the saved header belongs. The
								// row is copied there and the old one removed. Example: iRow 5 and
								// iRowTmp 2 insert at 2; iRow 1 and iRowTmp 3 insert at 4, so that
								// after the old row goes the copy sits at 3.
								int iRowTmp = GetiRow(StartUpTrans.DsTrans.Tables[0], StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString());
								if (iRow != iRowTmp)
								{
									DataRow dataRow = StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row;
									DataRow row2 = StartUpTrans.DsTrans.Tables[0].NewRow();
									row2.ItemArray = dataRow.ItemArray;
									if (iRow > iRowTmp)
										StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(row2, iRowTmp);
									else
										StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(row2, iRowTmp + 1);
									// Committing row states around the move leaves the header
									// table with no pending changes from the reorder.
									StartUpTrans.DsTrans.Tables[0].AcceptChanges();
									StartUpTrans.DsTrans.Tables[0].Rows.Remove(dataRow);
									StartUpTrans.DsTrans.Tables[0].AcceptChanges();
									iRow = iRowTmp;
								}
								// Leaves edit mode only for interactive saves.
								IsInEditMode.Value = false;
								currActionTask = SmDefine.ActionTask.View;
							}
							#endregion
						}
					}
				}
			}
			catch (Exception exception)
			{
				// Any exception from the steps above, including the database writes, is passed to
				// ErrorLog.CatchMessage instead of reaching the caller.
				ErrorLog.CatchMessage(exception);
			}
		}
	}
}
