/*
 * Saves the voucher being edited: the header is the first row of DsTrans.Tables[0]'s default view
 * and the details are the matching rows of Tables[1]. It first fills the e-invoice fields from the
 * series lookup and enforces the detail-line limit. It then commits pending grid edits, validates,
 * renumbers the detail lines and writes the header, details and optional "Ex" table. Interactive
 * saves, where IsSequenceSave is false, then run the rate and CheckData rules after the write.
 * Unless a rule sets bIsTemp, Post() runs on a new thread and the header row is moved to its
 * sorted position.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using SmDefine;
using SmErrorLib;
using SmVoucherLib;
using static JalroTra.Sys;
using static JalroTra.Sql;
using JalroTra;
using InvtLib;
using System.Windows.Threading;
using System.Threading;
using System.Windows.Input;

namespace Insoctpxd
{	
	public partial class FrmInsoctpxd : FormTrans
	{                    			
		private void V_Nhan()
		{
			// rPh is the live on-screen header row; every header change below goes through it
			// before it is copied into dt0 for writing.
			DataRowView rPh = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
			// The series lookup is refreshed first; if it yields no row, the series is fetched
			// again by the code typed in txtMa_qs.
			txtMa_qs.SearchInit();
			StartUp.qsResult = txtMa_qs.RowResult;
			if (StartUp.qsResult == null)
				StartUp.qsResult = StartUp.GetDmqsInfo(txtMa_qs.Text);
			// When no series was found, null is passed to GetSd_hddt_yn. Only a result of 1 fills
			// the invoice template and serial and uses the voucher number as the invoice number;
			// any other result blanks all three so values from an earlier series are not saved.
			if ((int)GetSd_hddt_yn(StartUp.qsResult?["is_hddt"]) == 1)
			{
				rPh["mau_hddt"] = StartUp.qsResult["mau_hd"].ToString();
				rPh["so_seri_hddt"] = StartUp.qsResult["so_seri"].ToString();
				rPh["so_ct_hddt"] = txtSo_ct.Text;
			}
			else
			{
				rPh["mau_hddt"] = string.Empty;
				rPh["so_seri_hddt"] = string.Empty;
				rPh["so_ct_hddt"] = string.Empty;
			}
			// The detail-line limit applies only when tinh_trang_hddt is one of these four codes
			// and IsFastEinvoice is true for the unit.
			var mlValue = new[] { "0", "1", "8", "9" };
			if (mlValue.Any(x => x == rPh["tinh_trang_hddt"].ToString()))
				if (IsFastEinvoice(rPh["ma_dvcs"].ToString()))
				{
					int count = StartUpTrans.DsTrans.Tables[1].DefaultView.Count;
					// For example, with M_LIMIT_HDDT_CT at 20 and 21 visible detail rows, the
					// message shows and the method returns before anything is written.
					if (count > StartUp.M_LIMIT_HDDT_CT)
					{
						ExMessageBox.Show(8015, "Số dòng chi tiết hóa đơn không được lớn hơn khai báo!", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
						return;
					}
				}
			// This runs outside the try block, so an exception thrown here is not handled by the
			// catch at the end of the method.
			setTy_gia_hd(rPh["ma_nt"].ToString().Trim());
			try
			{
				//neu ko kiem tra phieu tong hop, co the nhan goi hoac nhan luom, them <editmode accept
				if (!IsSequenceSave)
				{
					// Interactive saves commit the grid's pending cell edit so the typed value
					// reaches the DataTable before counting and validation.
					GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
					// If focus is in an autocomplete box that has a parent control, that control's
					// CheckLostFocus must succeed, otherwise the save stops silently.
					if (Keyboard.FocusedElement.GetType().Equals(typeof(JalroTra.TextBoxAutoComplete)))
					{
						var fcc = Keyboard.FocusedElement as JalroTra.TextBoxAutoComplete;
						if (fcc.ParentControl != null)
						{
							if (!fcc.ParentControl.CheckLostFocus())
								return;
						}
					}
				}

				//kiem tra ton tai du lieu nhoe tran
				if (GrdCt.Records.Count == 0)
				{
					// With no detail records there is nothing to write, and the method returns
					// without saving.
					ExMessageBox.Show(990, "Chưa vào chi tiết vật tư, không lưu được!", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
					return;
				}

				//kiem tra hop le
				if (this.CheckValid())
				{
					/*Thứ tự tăng dần sorting DataView ko tác động, cần chuyển sang row thứ tự tăng dần*/
					DataRowView[] rowArray = new DataView(StartUpTrans.DsTrans.Tables[1])
						.Cast<DataRowView>()
						.Where(x =>
						{
							// Deleted and detached rows have no current values to read, so they
							// are skipped; only rows whose trimmed stt_rec matches the header are
							// kept.
							if (x.Row.RowState == DataRowState.Deleted || x.Row.RowState == DataRowState.Detached)
								return false;
							return x["stt_rec"].ToString().Trim() == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
						}).OrderBy(x => x["stt_rec0"].ToString())
						.ToArray();
					if (rowArray.Length != 0)
					{
						for (int nRow = 0; nRow < rowArray.Length; nRow++)
						{
							var row = rowArray[nRow];
							// Rows are ordered by the string value of stt_rec0 and rewritten as
							// 1..n through M_FORMAT_STT_REC0. Because the sort compares strings,
							// "10" sorts before "9" unless the old values have a fixed width.
							row["stt_rec0"] = String.Format(JalroTra.Sys.Var.M_FORMAT_STT_REC0, nRow + 1);
						}
					}
					// Totals are recomputed after renumbering and before the header is copied at
					// dt0, so anything Sum_ALL writes into rPh is part of the saved header.
					Sum_ALL();

					DataTable dtCt1 = StartUpTrans.DsTrans.Tables[1].Clone();
					if (!IsSequenceSave)
					{
						// An empty unit code is taken from the M_MA_DVCS option before the header
						// is copied.
						if (string.IsNullOrEmpty(rPh["ma_dvcs"].ToString()))
							rPh["ma_dvcs"] = StartupBase.SysObj.GetOption("M_MA_DVCS").ToString();//Lay ma_dvcs nhan vien
						//Nếu có chọn trạng thái thì cho ten_act
						if (txtStatus.SelectedIndex >= 0)
							rPh["ten_act"] = StartUpTrans.tbStatus.Rows[txtStatus.SelectedIndex]["ten_act"];
					}

					// If the series lookup has no row, it is searched again; sd_hddt_yn is only
					// overwritten when that search finds a row.
					if (txtMa_qs.RowResult == null)
					{
						//call to refind
						txtMa_qs.SearchInit();
						var myrQs = txtMa_qs.RowResult;
						if (myrQs != null)
							rPh["sd_hddt_yn"] = GetSd_hddt_yn(myrQs["is_hddt"]);
					}

					// The detail snapshot is taken from DefaultView, so only rows visible through
					// the view's current filter reach UpdateCtTable.
					dtCt1 = StartUpTrans.DsTrans.Tables[1].DefaultView.ToTable().Copy();
					DataTable dt0 = StartUpTrans.DsTrans.Tables[0].Clone();
					// dt0 holds a separate one-row copy of the header, so setting status on it
					// leaves the on-screen row unchanged.
					dt0.Rows.Add(rPh.Row.ItemArray);


					if (!IsSequenceSave)
					{
						// Only interactive saves write status 0; sequence saves keep the header's
						// own status.
						dt0.Rows[0]["status"] = 0;
					}

					// The header is written first, keyed on stt_rec, and the details only if it
					// succeeds. If the detail write fails, the header write is not undone here.
					if (!DataProvider.UpdateDataTable(StartupBase.SysObj, StartUpTrans.DmctInfo["m_phdbf"].ToString(), "stt_rec", dt0, "stt_rec;row_id"))
					{
						ExMessageBox.Show(885, "Lưu không thành công, kiểm tra lại dữ liệu!", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
						return;
					}
					if (!DataProvider.UpdateCtTable(StartupBase.SysObj, StartUpTrans.DmctInfo["m_ctdbf"].ToString(), dtCt1, rPh["stt_rec"].ToString()))
					{
						ExMessageBox.Show(885, "Lưu không thành công, kiểm tra lại dữ liệu!", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
						return;
					}

					// The extension table name is the header table name with "Ex" appended. It is
					// written from the same dt0 only when Schema reports that the table exists.
					string exTableName = StartUpTrans.DmctInfo["m_phdbf"].ToString().Trim() + "Ex";
					if (Schema.IsExist(exTableName))
						if (!DataProvider.UpdateCtTable(exTableName, dt0, dt0.DefaultView[0]["stt_rec"].ToString()))
						{
							ExMessageBox.Show(885, "Lưu không thành công, kiểm tra lại dữ liệu!", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
							return;
						}
					// bIsTemp is set by every blocking rule below. The rules run after the tables
					// were written, so when one fires it skips only posting and the UI cleanup.
					bool bIsTemp = false;
					if (!IsSequenceSave)
					{
						int isdhddt = 0;
						// TryParse leaves 0 for an empty or non-numeric flag, which is treated the
						// same as a voucher without the e-invoice flag.
						int.TryParse(rPh["sd_hddt_yn"].ToString(), out isdhddt);
						if (isdhddt == 1)
						{
							// With the flag at 1, only ma_gd "5" or "9" pass; any other code
							// blocks.
							if (!(rPh["ma_gd"].ToString().Trim().Equals("5") || rPh["ma_gd"].ToString().Trim().Equals("9")))
							{
								ExMessageBox.Show(8999, "Hóa đơn điện tử chỉ sử dụng cho mã gd 5 và 9, không lưu được!", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
								bIsTemp = true;
							}
						}
						// The rate must be set when the base currency is not VND and sd_hddt_yn is
						// "1", and either M_RELEASED_FC is "1" with a non-VND voucher currency or
						// M_RELEASED_FC is "0". For example, a USD base with "1" and a VND voucher
						// is not checked.
						if ((!StartUpTrans.M_ma_nt0.Equals("VND") && StartUp.M_RELEASED_FC.Equals("1") && (rPh["sd_hddt_yn"].ToString().Trim() == "1") && !rPh["ma_nt"].ToString().Trim().Equals("VND"))
							|| (!StartUpTrans.M_ma_nt0.Equals("VND") && StartUp.M_RELEASED_FC.Equals("0") && (rPh["sd_hddt_yn"].ToString().Trim() == "1")))
						{
							decimal hasTyGiaHd = 0;
							decimal.TryParse(rPh["ty_gia_hd"].ToString(), out hasTyGiaHd);
							// A zero, negative or unparsable rate blocks. Focus is queued at
							// Background priority so the rate box is focused after the tab switch
							// is processed.
							if (hasTyGiaHd <= 0)
							{
								ExMessageBox.Show(191104, "Chưa vào tỷ giá hóa đơn!", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
								TabInfo.SelectedItem = tabHDDT;
								Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
								{
									txtTy_gia_hd.SelectAll();
									txtTy_gia_hd.Focus();
								}));
								bIsTemp = true;
							}
						}

						if (!bIsTemp)
						{
							// Column 0 of each row in CheckData's first table is a rule code;
							// line-level codes carry a detail index in column 1. PH02 also reads
							// tables 1 to 4.
							this.dsCheckData = StartUp.CheckData();

							if (dsCheckData.Tables.Count > 0)
							{

								// These collect comma-separated codes for messages shown after the
								// loop. tempM_ma_vt is filled by CT03 and CT06, tempM_ma_kho by
								// CT05, and 2, 3, 4 and 5 by CT07, CT08, CT09 and CT12.
								string tempM_ma_vt = "";
								string tempM_ma_kho = "";
								string tempM_ma_vt2 = "";
								string tempM_ma_vt3 = "";
								string tempM_ma_vt4 = "";
								string tempM_ma_vt5 = "";


								foreach (DataRowView sttRec in dsCheckData.Tables[0].DefaultView)
								{
									// Once a rule blocks, the loop stops, so later rows are
									// neither reported nor collected.
									if (bIsTemp)
									{
										break;
									}
									string bFlag = sttRec[0].ToString();
									switch (bFlag)
									{
										case "PH01":

											// The duplicate-number rule is skipped when IsPXCLVT
											// is set. M_trung_so "1" asks with No as the default
											// and blocks on No; "2" always blocks; any other value
											// allows the save.
											if (!IsPXCLVT)
											{
												if (StartUpTrans.M_trung_so.Equals("1"))
												{
													if (ExMessageBox.Show(890, "Có chứng từ trùng số. Số cuối cùng là: [" + GetLastSoct(StartupBase.SysObj, txtMa_qs.Text).Trim() + "]. Có lưu chứng từ này không?", System.Windows.MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
													{
														txtSo_ct.SelectAll();
														txtSo_ct.Focus();
														bIsTemp = true;
													}
												}
												else if (StartUpTrans.M_trung_so.Equals("2"))
												{
													if (rPh["sd_hddt_yn"].ToString().Equals("1"))
													{
														string myMess = "có";
														ExMessageBox.Show(5069, "Số hóa đơn [" + txtSo_ct.Text.Trim() + "] của ký hiệu [" + txtMa_qs.Text.Trim() + "] đã [" + myMess + "]!", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
														txtSo_ct.SelectAll();
														txtSo_ct.Focus();
														bIsTemp = true;
													}
													else
													{
														ExMessageBox.Show(11802, "Số chứng từ đã tồn tại!", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
														txtSo_ct.SelectAll();
														txtSo_ct.Focus();
														bIsTemp = true;
													}
												}
											}

											break;
										case "PH02":

											// Only applies when not adding. check_ng 1 blocks on
											// the series start date and 2 on usage rights. 3
											// blocks on an already-used number unless IsCtrlF3,
											// reading the status text from the fifth table and
											// proposing a new number.
											if (currActionTask != ActionTask.Add)
											{

												if (dsCheckData.Tables.Count > 1)
												{
													int check_ng = Convert.ToInt32(dsCheckData.Tables[1].Rows[0][0]);
													string ten_qs = dsCheckData.Tables[2].Rows[0][0].ToString().Trim();
													int check_ma_qs = Convert.ToInt32(dsCheckData.Tables[3].Rows[0][0]);

													if (check_ng == 1)
													{
														ExMessageBox.Show(490, "Ngày bắt đầu sử dụng ký hiệu hóa đơn không hợp lệ!", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
														txtNgay_ct.Focus();
														bIsTemp = true;
													}
													else if (check_ng == 2)
													{
														ExMessageBox.Show(495, "Quyền sử dụng ký hiệu hóa đơn không hợp lệ!", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
														txtMa_qs.IsFocus = true;
														bIsTemp = true;
													}
													else if (check_ng == 3)
													{
														if (!IsCtrlF3)
														{
															string s_ng = dsCheckData.Tables[4].Rows[0]["ten_tthd"].ToString().Trim().ToLower();
															ExMessageBox.Show(500, "Số hóa đơn [" + txtSo_ct.Text.Trim() + "] của ký hiệu [" + txtMa_qs.Text.Trim() + "] đã [" + s_ng + "]!", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
															txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, txtMa_qs.Text);
															bIsTemp = true;
														}
													}
												}
											}
											break;
										case "PH03":
											// Unless IsCtrlF3, a non-continuous number blocks and
											// a fresh number is put in txtSo_ct for the next
											// attempt.
											if (!IsCtrlF3)
											{
												ExMessageBox.Show(505, "Số hóa đơn không liên tục!", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
												bIsTemp = true;
												txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, txtMa_qs.Text);
											}

											break;

										case "PH0SD001":
											int k1 = Convert.ToInt16(sttRec[1]);
											ExMessageBox.Show(31001, "Mã khách hàng không có trong dmkh hoặc mã khách hàng không còn sử dụng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
											bIsTemp = true;
											this.txtMa_kh.IsFocus = true;
											break;
										case "CT01":

											// Column 1 indexes GrdCt.Records, so the active cell
											// moves to the offending line's tk_vt cell.
											int k2 = Convert.ToInt16(sttRec[1]);
											ExMessageBox.Show(900, "Tk nợ là tk tổng hợp, không lưu được!", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
											bIsTemp = true;
											GrdCt.ActiveCell = (GrdCt.Records[k2] as DataRecord).Cells["tk_vt"];
											GrdCt.Focus();
											break;
										case "CT02":

											// As with CT01, the index selects the grid record, and
											// here the ma_nx_i cell is focused.
											int k = Convert.ToInt16(sttRec[1]);
											ExMessageBox.Show(905, "Tk có là tk tổng hợp, không lưu được!", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
											bIsTemp = true;
											GrdCt.ActiveCell = (GrdCt.Records[k] as DataRecord).Cells["ma_nx_i"];
											GrdCt.Focus();
											break;
										case "CT03":

											// The two-unit stock path runs only when M_TON_KHO13
											// is not "0" and M_2DVT_CK is "1"; otherwise ton13
											// comes from GetTon13 in the line's own unit.
											// getDVT_dmvt must return at least two units.
											if (!(Option.M_TON_KHO13.Equals("0") || !Option.M_2DVT_CK.Equals("1")))
											{
												string dvt_ck = string.Empty;
												string dvt_ck_2 = string.Empty;
												dvt_ck = getDVT_dmvt(StartUpTrans.DsTrans.Tables[1].DefaultView[(int)Convert.ToInt16(sttRec[1])]["ma_vt"].ToString())[0].Trim();
												dvt_ck_2 = getDVT_dmvt(StartUpTrans.DsTrans.Tables[1].DefaultView[(int)Convert.ToInt16(sttRec[1])]["ma_vt"].ToString())[1].Trim();
												DataTable dt1 = (DataTable)InFuncLib.GetTon13_2DVT(StartupBase.SysObj,
													StartUpTrans.DsTrans.Tables[1].DefaultView[(int)Convert.ToInt16(sttRec[1])]["ma_kho_i"].ToString(),
													StartUpTrans.DsTrans.Tables[1].DefaultView[(int)Convert.ToInt16(sttRec[1])]["ma_vt"].ToString(),
													StartUpTrans.DsTrans.Tables[1].DefaultView[(int)Convert.ToInt16(sttRec[1])]["ma_vv_i"].ToString(),
													dvt_ck, dvt_ck_2);
												// Mode "1" sets ton13 from the column that matches
												// the line's unit, either the first or the second
												// unit. Mode "2" uses the single-unit stock figure,
												// and mode "3" fills both ton13 columns. Other modes
												// leave the line as it is.
												switch (Option.M_TON_KHO13_2DVT)
												{
													case "1":
														if (dt1.Rows.Count > 0)
														{
															var gmDvt = StartUpTrans.DsTrans.Tables[1].DefaultView[(int)Convert.ToInt16(sttRec[1])]["dvt"].ToString().Trim();
															if (gmDvt.Equals(dvt_ck))
															{
																StartUpTrans.DsTrans.Tables[1].DefaultView[(int)Convert.ToInt16(sttRec[1])]["ton13"] = dt1.Rows[0]["ton00"];
															}
															else if (gmDvt.Equals(dvt_ck_2)) StartUpTrans.DsTrans.Tables[1].DefaultView[(int)Convert.ToInt16(sttRec[1])]["ton13"] = dt1.Rows[0]["ton00_dvt_hai"];
														}
														break;

													case "2":
														StartUpTrans.DsTrans.Tables[1].DefaultView[(int)Convert.ToInt16(sttRec[1])]["ton13"] = InFuncLib.GetTon13(
															StartupBase.SysObj,
															StartUpTrans.DsTrans.Tables[1].DefaultView[(int)Convert.ToInt16(sttRec[1])]["ma_kho_i"].ToString(),
															StartUpTrans.DsTrans.Tables[1].DefaultView[(int)Convert.ToInt16(sttRec[1])]["ma_vt"].ToString(),
															StartUpTrans.DsTrans.Tables[1].DefaultView[(int)Convert.ToInt16(sttRec[1])]["ma_vv_i"].ToString(),
															StartUpTrans.DsTrans.Tables[1].DefaultView[(int)Convert.ToInt16(sttRec[1])]["dvt"].ToString());
														break;
													case "3":
														if (dt1.Rows.Count > 0)
														{
															StartUpTrans.DsTrans.Tables[1].DefaultView[(int)Convert.ToInt16(sttRec[1])]["ton13"] = dt1.Rows[0]["ton00"];
															StartUpTrans.DsTrans.Tables[1].DefaultView[(int)Convert.ToInt16(sttRec[1])]["ton13_dvt_hai"] = dt1.Rows[0]["ton00_dvt_hai"];
														}
														break;
												}
											}
											else StartUpTrans.DsTrans.Tables[1].DefaultView[(int)Convert.ToInt16(sttRec[1])]["ton13"] = InFuncLib.GetTon13(
												StartupBase.SysObj,
												StartUpTrans.DsTrans.Tables[1].DefaultView[(int)Convert.ToInt16(sttRec[1])]["ma_kho_i"].ToString(),
												StartUpTrans.DsTrans.Tables[1].DefaultView[(int)Convert.ToInt16(sttRec[1])]["ma_vt"].ToString(),
												StartUpTrans.DsTrans.Tables[1].DefaultView[(int)Convert.ToInt16(sttRec[1])]["ma_vv_i"].ToString(),
												StartUpTrans.DsTrans.Tables[1].DefaultView[(int)Convert.ToInt16(sttRec[1])]["dvt"].ToString());
											// Each code is added once with a trailing ", ".
											// Contains tests substrings, so "A1" is not added
											// after "A10".
											if (!tempM_ma_vt.Contains(StartUpTrans.DsTrans.Tables[1].DefaultView[(int)Convert.ToInt16(sttRec[1])]["ma_vt"].ToString().Trim())) tempM_ma_vt = tempM_ma_vt + StartUpTrans.DsTrans.Tables[1].DefaultView[(int)Convert.ToInt16(sttRec[1])]["ma_vt"].ToString().Trim() + ", ";
											break;
										case "CT05":

											// Warehouse codes are collected the same way for the
											// unit-mismatch message.
											if (!tempM_ma_kho.Contains(StartUpTrans.DsTrans.Tables[1].DefaultView[(int)Convert.ToInt16(sttRec[1])]["ma_kho_i"].ToString().Trim())) tempM_ma_kho = tempM_ma_kho + StartUpTrans.DsTrans.Tables[1].DefaultView[(int)Convert.ToInt16(sttRec[1])]["ma_kho_i"].ToString().Trim() + ", ";
											break;
										case "CT06":

											if (!tempM_ma_vt.Contains(StartUpTrans.DsTrans.Tables[1].DefaultView[(int)Convert.ToInt16(sttRec[1])]["ma_vt"].ToString().Trim())) tempM_ma_vt = tempM_ma_vt + StartUpTrans.DsTrans.Tables[1].DefaultView[(int)Convert.ToInt16(sttRec[1])]["ma_vt"].ToString().Trim() + ", ";
											break;
										case "CT07":

											if (!tempM_ma_vt2.Contains(StartUpTrans.DsTrans.Tables[1].DefaultView[(int)Convert.ToInt16(sttRec[1])]["ma_vt"].ToString().Trim())) tempM_ma_vt2 = tempM_ma_vt2 + StartUpTrans.DsTrans.Tables[1].DefaultView[(int)Convert.ToInt16(sttRec[1])]["ma_vt"].ToString().Trim() + ", ";
											break;

										case "CT08":

											if (!tempM_ma_vt3.Contains(StartUpTrans.DsTrans.Tables[1].DefaultView[(int)Convert.ToInt16(sttRec[1])]["ma_vt"].ToString().Trim())) tempM_ma_vt3 = tempM_ma_vt3 + StartUpTrans.DsTrans.Tables[1].DefaultView[(int)Convert.ToInt16(sttRec[1])]["ma_vt"].ToString().Trim() + ", ";
											break;
										case "CT09":

											if (!tempM_ma_vt4.Contains(StartUpTrans.DsTrans.Tables[1].DefaultView[(int)Convert.ToInt16(sttRec[1])]["ma_vt"].ToString().Trim())) tempM_ma_vt4 = tempM_ma_vt4 + StartUpTrans.DsTrans.Tables[1].DefaultView[(int)Convert.ToInt16(sttRec[1])]["ma_vt"].ToString().Trim() + ", ";
											break;
										case "CT10":

											// The index selects the grid record, and the tk_vt
											// cell of that record gets focus.
											int k10 = Convert.ToInt16(sttRec[1]);
											ExMessageBox.Show(1515, "Tk có không có trong dmtk hoặc tk không còn sử dụng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
											bIsTemp = true;
											GrdCt.ActiveCell = (GrdCt.Records[k10] as DataRecord).Cells["tk_vt"];
											GrdCt.Focus();
											break;
										case "CT11":

											int k11 = Convert.ToInt16(sttRec[1]);
											ExMessageBox.Show(1510, "Tk nợ không có trong dmtk hoặc tk không còn sử dụng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
											bIsTemp = true;
											GrdCt.ActiveCell = (GrdCt.Records[k11] as DataRecord).Cells["ma_nx_i"];
											GrdCt.Focus();
											break;
										case "CT12":

											if (!tempM_ma_vt5.Contains(StartUpTrans.DsTrans.Tables[1].DefaultView[(int)Convert.ToInt16(sttRec[1])]["ma_vt"].ToString().Trim())) tempM_ma_vt5 = tempM_ma_vt5 + StartUpTrans.DsTrans.Tables[1].DefaultView[(int)Convert.ToInt16(sttRec[1])]["ma_vt"].ToString().Trim() + ", ";
											break;

										case "CT13":

											// Removing items that are already invoiced always
											// blocks.
											ExMessageBox.Show(1599, "Không được xoá những vật tư đã xuất hoá đơn!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
											bIsTemp = true;
											GrdCt.Focus();
											break;
									}
									dsCheckData.Tables[0].Rows.Remove(sttRec.Row);
								}
								// M_CHK_TON_VT "2" blocks, "1" only warns and other values do
								// nothing. Substring drops the trailing ", ", so "A, B, " becomes
								// "A, B".
								if (!string.IsNullOrEmpty(tempM_ma_vt))
								{
									if (Option.M_CHK_TON_VT.Equals("2"))
									{
										ExMessageBox.Show(7520201, "Có vật tư [" + tempM_ma_vt.Substring(0, tempM_ma_vt.Length - 2) + "] xuất quá số tồn kho, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
										bIsTemp = true;
									}
									else if (Option.M_CHK_TON_VT.Equals("1"))
										ExMessageBox.Show(7520202, "Có vật tư [" + tempM_ma_vt.Substring(0, tempM_ma_vt.Length - 2) + "] xuất quá số tồn kho!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
								}
								if (!string.IsNullOrEmpty(tempM_ma_kho))
								{
									// Trim and then Trim(',') strip the trailing separator, so
									// "K1, K2, " becomes "K1, K2".
									tempM_ma_kho = tempM_ma_kho.Trim().Trim(',');
									ExMessageBox.Show(9110, "Có mã kho [" + tempM_ma_kho + "] khác đơn vị cơ sở, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
									bIsTemp = true;
								}
								// The minimum-stock message is a warning only and never sets
								// bIsTemp.
								if (!string.IsNullOrEmpty(tempM_ma_vt2))
									if (Option.M_CHK_TON_MIN.Equals("1"))
										ExMessageBox.Show(9215, "Có vật tư [" + tempM_ma_vt2.Substring(0, tempM_ma_vt2.Length - 2) + "] xuất tồn kho nhỏ hơn tồn tối thiếu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);

								// Lot-level stock checks apply only when M_QL_LOT_CK is "1", and
								// follow the same "2" blocks, "1" warns rule.
								if (!string.IsNullOrEmpty(tempM_ma_vt3) && StartUpTrans.M_QL_LOT_CK == "1")
								{
									if (Option.M_CHK_TON_VT.Equals("2"))
									{
										ExMessageBox.Show(7520203, "Có vật tư [" + tempM_ma_vt3.Substring(0, tempM_ma_vt3.Length - 2) + "] xuất quá số tồn kho theo lô, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
										bIsTemp = true;
									}
									else if (Option.M_CHK_TON_VT.Equals("1"))
										ExMessageBox.Show(7520204, "Có vật tư [" + tempM_ma_vt3.Substring(0, tempM_ma_vt3.Length - 2) + "] xuất quá số tồn kho theo lô!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
								}
								if (!string.IsNullOrEmpty(tempM_ma_vt4) && StartUpTrans.M_QL_LOT_CK == "1")
								{
									if (Option.M_CHK_TON_MIN.Equals("1"))
										ExMessageBox.Show(9225, "Có vật tư [" + tempM_ma_vt4.Substring(0, tempM_ma_vt4.Length - 2) + "] xuất tồn kho nhỏ hơn tồn tối thiếu theo lô!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
								}
								// A CT12 shortfall always blocks, regardless of options.
								if (!string.IsNullOrEmpty(tempM_ma_vt5))
								{
									ExMessageBox.Show(3, "Số lượng phiếu xuất của vật tư [" + tempM_ma_vt5.Substring(0, tempM_ma_vt5.Length - 2) + "] không được ít hơn số lượng đã xuất hóa đơn, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
									bIsTemp = true;
								}
							}
						}

					}

					if (!bIsTemp)
					{
						// stt_rec is captured in a local before the thread starts, so the
						// background Post works on this voucher even if the header view changes
						// meanwhile.
						string _stt_rec1 = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
						// postStt_rec is set and Post() runs on the new thread; UpdateTonKho is
						// queued back to the UI dispatcher after Post returns.
						ThreadStart ts = () =>
						{
							postStt_rec = _stt_rec1;
							Post();
							if (!IsSequenceSave)
								this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
								{
									UpdateTonKho("2");
								}));
						};
						new Thread(ts).Start();
						// The log is written on the calling thread right away, without waiting for
						// the posting thread.
						WritePhLog(currActionTask, "V_Nhan");

						//dieu chinh neu co
						if (!IsSequenceSave)
						{
							// GetiRow returns the voucher's position in the header table; when it
							// differs from iRow, a copy is inserted and the old row removed. For
							// example, with iRow 2 and index 5, the copy goes in at 6, removing
							// row 2 shifts it to 5, and iRow becomes 5.
							int index = GetiRow(StartUpTrans.DsTrans.Tables[0], StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString());
							if (iRow != index)
							{
								DataRow oRow = rPh.Row;
								DataRow nRow = StartUpTrans.DsTrans.Tables[0].NewRow();
								nRow.ItemArray = oRow.ItemArray;

								if (iRow > index) StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(nRow, index);
								else StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(nRow, index + 1);

								// AcceptChanges after the insert and again after the removal
								// leaves the header table with no pending row changes from the
								// move.
								StartUpTrans.DsTrans.Tables[0].AcceptChanges();
								StartUpTrans.DsTrans.Tables[0].Rows.Remove(oRow);
								StartUpTrans.DsTrans.Tables[0].AcceptChanges();
								iRow = index;
							}
							//don dep giao dien
							currActionTask = ActionTask.None;

							// The warehouse field's read-only state is refreshed only after
							// currActionTask is reset to None.
							CheckReadonlyMa_kho();
							IsInEditMode.Value = false;
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Any exception inside the try is logged and ends the save; rows already written
				// to the database stay written.
				ErrorLog.CatchMessage(ex);
			}
		}

		
	}
}
