/*
 * Validates and stores the voucher held in StartUpTrans.DsTrans. Tables[0] holds the header rows,
 * and the one being saved is DefaultView[0]; Tables[1] holds its detail lines, which are bound to
 * GrdCt. V_Nhan first checks the book (txtMa_qs), the tax setup and the header fields, then walks
 * the detail lines and fixes up derived amounts and tax fields. Only then does it write the header
 * through UpdateDataTable and the detail lines through UpdateCtTable. A local retFlag carries the
 * first failure forward so that later checks and the writes are skipped, though some failures
 * return at once instead. For ordinary saves it then runs StartUp.CheckData, starts background SQL
 * for related tables, moves the saved header row to the index GetiRow reports and leaves edit
 * mode; when IsSequenceSave is true most field checks and line fix-ups are skipped, but the writes
 * still happen.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using SmDefine;
using SmErrorLib;
using LorlaNor;
using SmVoucherLib;
using JalroTra;
using SmVoucherLib.SqlHelper.SqlFactory;
using System.Threading;
using System.Data.SqlClient;

#endregion Using directives

namespace ARCTHD8
{
	public partial class FrmArcthd1
	{
		#region Nhan (duyet)
		/// <summary>
		/// Runs the whole save on the UI thread. Message boxes block, so each failed check ends the
		/// save with focus moved to the offending control. Checks placed before the try block
		/// return directly, and LoadButtonPhatHanh at the end is reached only by paths that do not
		/// return early.
		/// </summary>
		private void V_Nhan()
		{
            // SearchInit refreshes RowResult for the entered book code. A null RowResult or a
            // failed CheckLostFocus stops the save before anything in DsTrans is changed.
            txtMa_qs.SearchInit();
            if (txtMa_qs.RowResult == null || !txtMa_qs.CheckLostFocus())
            {
                ExMessageBox.Show(4745, "Quyển sổ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            #region set mau_hddt, so_seri_hddt to ph table for payment
            // GetSd_hddt_yn turns the book's is_hddt into a value that is cast to int. A result of
            // 1 copies the book's mau_hd and so_seri, plus the typed so_ct, into the header's
            // e-invoice fields. Any other value blanks all three, so values from a previously
            // selected book are not kept.
            if ((int)GetSd_hddt_yn(txtMa_qs.RowResult["is_hddt"]) == 1)//hinh thue
            {
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hddt"] = txtMa_qs.RowResult["mau_hd"].ToString();
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri_hddt"] = txtMa_qs.RowResult["so_seri"].ToString();
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_hddt"] = txtSo_ct.Text;
            }
            else
            {
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hddt"] = string.Empty;
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri_hddt"] = string.Empty;
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_hddt"] = string.Empty;
            }
            #endregion

            #region validate txtghi_chu_hddt
            // With xuly option 2 the note must fit in 126 characters, so 127 or more is rejected.
            // The user is sent to tabHDDT, and the selection is queued at ApplicationIdle so that
            // it runs after the tab switch has been processed and the box can take focus.
            if (txtxuly.Text.Trim().Equals("2")
                && txtghi_chu_hddt.Text.Trim().Length > 126)
            {
                ExMessageBox.Show(9042020, "Nội dung thông tin thêm quá dài, chọn xử lý thêm vào chi tiết hóa đơn.", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TabInfo.SelectedItem = tabHDDT;
                Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
                {
                    txtghi_chu_hddt.SelectAll();
                    txtghi_chu_hddt.Focus();
                }));
                return;
            }
            #endregion

			decimal i_num;

			i_num = 0;
			// TryParse leaves i_num at 0 when t_tt_nt is empty or not a number. Such a header is
			// then treated exactly like a zero total and raises the same question, whose default
			// answer is No.
			decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tt_nt"].ToString(), out i_num);

			if (i_num == 0 && ExMessageBox.Show(4444, "Hạch toán tiền = 0. Có lưu chứng từ này?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
			{
				return;
			}

			// hinh_thuc is compared as stored, without trimming. Only the exact values 0, 1, 8 or
			// 9 trigger the detail line limit.
			string[] mLoai_Vt_ScanNum_Hddt = {"0","1","8","9"};

			if (mLoai_Vt_ScanNum_Hddt.Any(x => x == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["hinh_thuc"].ToString()))//HD Don thuan (0) or Hd Ban TS(1) or KHAC (9) or Xuat noi bo(8)
			{
				if (IsFastEinvoice(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"].ToString()))
				{
					// The limit applies only when IsFastEinvoice is true for the header's ma_dvcs.
					// A line count equal to M_LIMIT_HDDT_CT still passes, and one line more fails.
					int itotalCtRecord = StartUpTrans.DsTrans.Tables[1].DefaultView.Count;

					if (itotalCtRecord > StartUp.M_LIMIT_HDDT_CT)
					{
						ExMessageBox.Show(8015, "Số dòng chi tiết hóa đơn không được lớn hơn khai báo!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
						return;
					}
				}
			}

			setTy_gia_hd(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim());//ty gia hoa don cu

			// In multi-tax mode the header takes its tax code, rate and tax account from the first
			// detail row, and then every loai_vt 81 line is reset to code 00 with zero tax. The
			// header copy happens first, so if the first line is itself a loai_vt 81 line, the
			// header keeps that line's values from before the reset.
			if (StartUp.M_MUTI_TAX_HDDT == "1")
			{
				if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)//co ton tai chi tiet
				{
					//mã thuế và tk thuế lấy theo dòng chi tiết đầu tiên
					StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_thue"] = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["ma_thue_i"];
					StartUpTrans.DsTrans.Tables[0].DefaultView[0]["thue_suat"] = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["thue_suati"];
					StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tk_thue_co"] = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["tk_thue_i"];

					foreach (DataRowView drv in StartUpTrans.DsTrans.Tables[1].DefaultView)
					{
						if ((drv["loai_vt"].ToString().Trim()) == "81") // Chiết khấu
						{
							drv["ma_thue_i"] = "00";
							drv["thue_suati"] = 0;
							drv["thue"] = 0;
							drv["thue_nt"] = 0; // loai_vt=81 thue=0
							drv["tk_thue_i"] = "";
						}
					}
				}
			}
			else
			{
				// In single-tax mode the header's tax code and tax account are required. Outside
				// e-invoice mode they are also pushed down to every detail line.
				if (string.IsNullOrEmpty(txtMa_thue.Text))
				{
					ExMessageBox.Show(7894, "Chưa vào mã thuế suất!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
					txtMa_thue.IsFocus = true;
					return;
				}

				if (string.IsNullOrEmpty(txtTk_thue_co.Text))
				{
					ExMessageBox.Show(785, "Chưa vào tk thuế!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
					txtTk_thue_co.IsFocus = true;
					return;
				}

				if (!IsEInvoice)
				{
					// Lines with ma_loai 90 or loai_vt 81 get a blank tax code, a blank tax
					// account and a rate of 0; the code here is empty rather than the 00 used in
					// the multi-tax branch. Every other line receives the header's account, code
					// and txtThue_suat.nValue, which overwrite whatever it held before.
					for (int r = 0; r < StartUpTrans.DsTrans.Tables[1].DefaultView.Count; r++)
					{
						DataRowView drv = StartUpTrans.DsTrans.Tables[1].DefaultView[r];
						string ma_loai = drv["ma_loai"].ToString().Trim();
						if (ma_loai == "90" || drv["loai_vt"].ToString().Trim() == "81")// khong ton thue + chiet khau 
						{
							drv["thue_suati"] = 0;
							drv["ma_thue_i"] = "";
							drv["tk_thue_i"] = "";

						}
						else
						{
							drv["tk_thue_i"] = txtTk_thue_co.Text;
							drv["ma_thue_i"] = txtMa_thue.Text;
							drv["thue_suati"] = txtThue_suat.nValue;
						}

					}
				}
			}
			// Any exception thrown from here on, including parse failures on detail values, goes
			// to ErrorLog.CatchMessage and the save stops. LoadButtonPhatHanh still runs
			// afterwards.
			try
			{
				// retFlag records that a check has already failed and shown its message. Each
				// later block tests it, so only the first problem is reported and nothing is
				// written.
				bool retFlag = false;
				// Sequence saves skip this whole block of field checks and line fix-ups.
				if (!IsSequenceSave)
				{
					// Pending detail changes are accepted and the grid's active edit is committed
					// before the checks below read cell values. If the focused control is an
					// auto-complete box whose parent fails CheckLostFocus, the save stops without
					// a message from this method.
					StartUpTrans.DsTrans.Tables[1].AcceptChanges();
					GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
					if (Keyboard.FocusedElement.GetType().Equals(typeof (TextBoxAutoComplete)))
					{
						var t = ((TextBoxAutoComplete)Keyboard.FocusedElement);
						if (t.ParentControl != null)
						{
							if (!((JalroTra.BaseAutoCompleteTextBox)t.ParentControl).CheckLostFocus()) return;
						}
					}

					// With no detail lines the user is warned, and Alt+1 is sent as a key press.
					if (GrdCt.Records.Count == 0)
					{
						ExMessageBox.Show(820, "Chưa vào tài khoản nợ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
						WinAPISenkey.SenKey(ModifierKeys.Alt, Key.D1);
						return;
					}

					if (txtMa_qs.RowResult == null) txtMa_qs.SearchInit();

					// These header checks are nested, so only the first missing value among
					// customer, ma_nx, date, book and number is reported. Each one sets retFlag
					// instead of returning, which lets the code below skip its work.
					if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh"].ToString().Trim()))
					{
						ExMessageBox.Show(825, "Chưa có mã khách hàng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
						txtMa_kh.IsFocus = true;
						retFlag = true;
					}
					else
					{
						if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nx"].ToString().Trim()))
						{
							ExMessageBox.Show(830, "Chưa vào tài khoản nợ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
							txtMa_nx.IsFocus = true;
							retFlag = true;
						}
						else
						{
							if (txtNgay_ct.dValue == default(DateTime))
							{
								ExMessageBox.Show(835, "Chưa vào ngày hạch toán!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
								txtNgay_ct.Focus();
								retFlag = true;
							}
							else
							{
								// The date window applies only when M_NGAY_BAT_DAU is set. Both
								// bounds are inclusive, so a date equal to M_NGAY_KET_THUC is
								// accepted, and an editor value that fails its own validation is
								// rejected.
								if (StartUp.M_NGAY_BAT_DAU.HasValue && (!txtNgay_ct.IsValueValid || txtNgay_ct.dValue < StartUp.M_NGAY_BAT_DAU || txtNgay_ct.dValue > StartUp.M_NGAY_KET_THUC))
								{
									ExMessageBox.Show(1024, "Ngày hạch toán không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
									retFlag = true;
									txtNgay_ct.Focus();
								}
								else
								{
									if (string.IsNullOrEmpty(txtMa_qs.Text.Trim()))
									{
										ExMessageBox.Show(878, "Chưa vào quyển chứng từ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
										txtMa_qs.IsFocus = true;
										retFlag = true;
									}
									else if (!IsNd51)
									{
										if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"].ToString().Trim()))
										{
											ExMessageBox.Show(845, "Chưa vào số chứng từ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
											txtSo_ct.Text = "";
											txtSo_ct.Focus();
											retFlag = true;
										}
									}
									else
									{
										//lay so ct hddt
										if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"].ToString().Trim()))
										{
											ExMessageBox.Show(845, "Chưa vào số chứng từ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
											txtSo_ct.Text = "";
											txtSo_ct.Focus();
											txtMa_qs.SearchInit();
											if ((int)GetSd_hddt_yn(txtMa_qs.RowResult["is_hddt"]) == 1)//hinh thue
											{
												StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hddt"] = txtMa_qs.RowResult["mau_hd"].ToString();
												StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri_hddt"] = txtMa_qs.RowResult["so_seri"].ToString();
												// so_ct_hddt is taken from the book, trimmed and
												// left-padded with spaces to the database width of
												// so_ct. With a width of 12, a book value of 123
												// becomes nine spaces followed by 123.
												StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_hddt"] = txtMa_qs.RowResult["so_ct"].ToString().Trim().PadLeft(SysO.GetDatabaseFieldLength("so_ct"), ' ');
											}
											else
											{
												StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hddt"] = string.Empty;
												StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri_hddt"] = string.Empty;
												StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_hddt"] = string.Empty;
											}
											retFlag = true;
										}
										else if (StartUpTrans.DsTrans.Tables[0].Rows[iRow]["so_ct_hddt0"].ToString().Trim() == string.Empty
												&& StartUpTrans.DsTrans.Tables[0].Rows[iRow]["so_seri_hddt0"].ToString().Trim() == string.Empty
												&& StartUpTrans.DsTrans.Tables[0].Rows[iRow]["mau_hddt0"].ToString().Trim() == string.Empty)
										{
											// The range check runs only when the header row has no
											// earlier e-invoice number, series or template in its
											// *0 columns; these values are read through
											// Tables[0].Rows[iRow] rather than DefaultView.
											// CheckSo_ct receives transform, the bounds so_ct1 and
											// so_ct2 (0 when not numeric) and the typed number.
											if (!retFlag && !CheckSo_ct(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["transform"].ToString(),
															ParseDecimal(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["so_ct1"], 0),
															ParseDecimal(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["so_ct2"], 0),
															txtSo_ct.Text.Trim()))
											{
												ExMessageBox.Show(775, "Số hóa đơn không thuộc ký hiệu hiện hành!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
												// On failure a fresh number from GetNewSoct replaces
												// the typed one, and the e-invoice fields are
												// refilled from the book. retFlag stays set, so the
												// user must save again with the new number.
												txtSo_ct.Text = base.GetNewSoct(JalroTra.StartupBase.SysObj, txtMa_qs.Text);
												txtMa_qs.SearchInit();
												if ((int)GetSd_hddt_yn(txtMa_qs.RowResult["is_hddt"]) == 1)//hinh thue
												{
													StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hddt"] = txtMa_qs.RowResult["mau_hd"].ToString();
													StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri_hddt"] = txtMa_qs.RowResult["so_seri"].ToString();
													StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_hddt"] = txtMa_qs.RowResult["so_ct"].ToString().Trim().PadLeft(SysO.GetDatabaseFieldLength("so_ct"), ' ');
												}
												else
												{
													StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hddt"] = string.Empty;
													StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri_hddt"] = string.Empty;
													StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_hddt"] = string.Empty;
												}
												retFlag = true;
											}
											else if (StartUp.M_Ngay_lct.Equals("1") && (!(txtNgay_lhd.Value != null && txtNgay_lhd.Value != DBNull.Value && txtNgay_lhd.dValue != default(DateTime))))
											{
												// When M_Ngay_lct is 1 the invoice date is required.
												// A null, DBNull or default DateTime in txtNgay_lhd
												// all count as missing.
												ExMessageBox.Show(2012, "Chưa vào ngày lập hóa đơn!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
												txtNgay_lhd.Focus();
												retFlag = true;
											}
										}
									}
								}
							}
						}
					}

					// For e-invoice vouchers, the first detail line's stt_rec_hdb, when filled,
					// refers to a document whose customer must match txtMa_kh. Characters 1 to 3
					// of it are passed to CheckCusCodeF5 as the document type, so a value XABC0001
					// gives ABC. On a mismatch, Button_Click is invoked with null arguments after
					// the message.
					if (StartUp.M_SD_HDDT.Equals("1") && StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"].ToString() == "1" && StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh"].ToString() != string.Empty)
					{
						string stt_rec_hdb = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec_hdb"].ToString();
						if (!string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec_hdb"].ToString()))
						{
							string mact = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec_hdb"].ToString().Substring(1, 3);
						    if (stt_rec_hdb.ToString().Trim() != string.Empty)
						    {
						        if (!retFlag && !SysFunc.CheckCusCodeF5(mact, stt_rec_hdb, txtMa_kh.Text.Trim()))
						        {
						            ExMessageBox.Show(810, "Chứng từ sử dụng hóa đơn điện tử. Mã khách hàng của hóa đơn phải trùng với chứng từ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
						            retFlag = true;
                                    Button_Click(null, null);
						        }
						    }
						}
					}

					// The loop condition stops at the first line that fails. Each failure moves
					// the grid's active cell to the failing column and focuses the grid once the
					// dispatcher is idle, so the user lands on that exact cell.
					for (int ip = 0; ip < StartUpTrans.DsTrans.Tables[1].DefaultView.Count && !retFlag; ip++)
					{
						DataRowView dr = StartUpTrans.DsTrans.Tables[1].DefaultView[ip];
						string loai_vt = dr["loai_vt"].ToString().Trim();
						if (string.IsNullOrEmpty(dr["ma_vt"].ToString().Trim()))
						{
							ExMessageBox.Show(625, "Chưa vào chi tiết vật tư, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
							retFlag = true;
							GrdCt.ActiveCell = (((DataPresenterBase)GrdCt).Records[ip] as DataRecord).Cells["ma_vt"];
							Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>

							GrdCt.Focus()));
						}

						if (!retFlag &&
							string.IsNullOrEmpty(dr["ma_kho_i"].ToString().Trim()))
						{
							// A blank ma_kho_i is allowed when IsReadOnlyByType reports that
							// column as read-only for this line's loai_vt. The same rule applies
							// to tk_dt and, in multi-tax mode, to the tax columns.
							if (!StartUp.IsReadOnlyByType("ma_kho_i", loai_vt))
							{
								ExMessageBox.Show(630, "Chưa vào chi tiết vật tư, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
								retFlag = true;
								GrdCt.ActiveCell = (((DataPresenterBase)GrdCt).Records[ip] as DataRecord).Cells["ma_kho_i"];
								Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() => GrdCt.Focus()));
							}
						}

						if (!retFlag &&
							string.IsNullOrEmpty(dr["tk_dt"].ToString().Trim()))
						{
							if (!StartUp.IsReadOnlyByType("tk_dt", loai_vt))
							{
								ExMessageBox.Show(840, "Chưa vào tài khoản doanh thu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
								TabInfo.SelectedIndex = 0;
								retFlag = true;
								GrdCt.ActiveCell = (((DataPresenterBase)GrdCt).Records[ip] as DataRecord).Cells["tk_dt"];
								Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() => GrdCt.Focus()));
							}
						}

						string ma_loai = dr["ma_loai"].ToString().Trim();

						// A tax code and tax account on each line are required only in multi-tax
						// mode, and lines with ma_loai 90 are exempt.
						if (!retFlag
							&& StartUp.M_MUTI_TAX_HDDT == "1"
							&& !StartUp.IsReadOnlyByType("ma_thue_i", loai_vt))
						{
							if (string.IsNullOrEmpty(dr["ma_thue_i"].ToString().Trim()) && ma_loai != "90")
							{
								ExMessageBox.Show(7894, "Chưa vào mã thuế suất!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
								retFlag = true;
								GrdCt.ActiveCell = (((DataPresenterBase)GrdCt).Records[ip] as DataRecord).Cells["ma_thue_i"];
								Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() => GrdCt.Focus()));

							}

							if (!retFlag && string.IsNullOrEmpty(dr["tk_thue_i"].ToString().Trim()) && ma_loai != "90")
							{
								ExMessageBox.Show(785, "Chưa vào tk thuế!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
								retFlag = true;
								GrdCt.ActiveCell = (((DataPresenterBase)GrdCt).Records[ip] as DataRecord).Cells["tk_thue_i"];
								Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() => GrdCt.Focus()));
							}
						}

						//Vat tu tinh ton kho theo pp NTXT phai nhap so luong
						if (!retFlag)
						{
							// Lines whose gia_ton is 3 need a non-zero so_luong. int.Parse and
							// decimal.Parse throw on blank or non-numeric text, which ends the
							// save in the catch handler below.
							if (int.Parse(dr["gia_ton"].ToString()) == 3)
							{
								if (decimal.Parse(dr["so_luong"].ToString()) == 0)
								{
									ExMessageBox.Show(695, "Vật tư tính tồn kho theo phương pháp NTXT không được nhập số lượng = 0!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
									retFlag = true;
									GrdCt.ActiveCell = (((DataPresenterBase)GrdCt).Records[ip] as DataRecord).Cells["so_luong"];
									Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() => GrdCt.Focus()));
								}
							}
						}

						// In the base currency, gia2 is copied from gia_nt2 on every visited line,
						// including a line that has just failed a check, because this step does
						// not test retFlag.
						if (txtMa_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
						{
							//Chỉnh sửa gán thêm gia2 vì công thức tính gia2 nguyên tệ trước ngoại tệ sau :(
							dr["gia2"] = dr["gia_nt2"];
						}
					}
				}

				// This check sits outside the field-check block, so it applies to sequence saves
				// too. E-invoice vouchers that are not in IsEInvoice mode need a payment method.
				if (!retFlag && (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"].ToString().Trim() == "1" && !IsEInvoice && (string.IsNullOrEmpty(txtHt_tt.Text.Trim()))))
				{
					ExMessageBox.Show(2538, "Chưa nhập hình thức thanh toán!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
					TabInfo.SelectedIndex = 0;
					txtHt_tt.Text = txtHt_tt.Text.Trim();
					txtHt_tt.Focus();
					retFlag = true;
				}

				//Check số định danh
				if (!retFlag)
				{
					// ValidateCmnd checks the trimmed so_cmnd. On failure the user is taken to
					// tabItemTTgc.
					if (!SysFunc.ValidateCmnd(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cmnd"].ToString().Trim()))
					{
						ExMessageBox.Show(7568, "Số định danh/CCCD không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
						TabInfo.SelectedItem = tabItemTTgc;
						txtso_cmnd.Text = txtso_cmnd.Text.Trim();
						txtso_cmnd.Focus();
						retFlag = true;
					}
				}

				// A false result from checkSpecialGoodsInfo ends the save at once, whatever
				// retFlag holds.
				if (!checkSpecialGoodsInfo())
					return;

				// Totals are recalculated here even when an earlier check has already failed.
				UpdateTotalHT();

				if (!retFlag)
				{
					if (!IsSequenceSave)
					{
						if (txtMa_kh.RowResult == null) txtMa_kh.SearchInit();
						// The customer form is considered only when the customer master row lacks
						// a tax code, address or name, or lacks an e-invoice e-mail while
						// sd_hddt_yn is 1. chk then decides whether the form is actually needed,
						// starting from blanks in the header's own ma_so_thue, dia_chi or
						// ten_kh_thue.
						if (txtMa_kh.RowResult != null && (string.IsNullOrEmpty(txtMa_kh.RowResult["ma_so_thue"].ToString().Trim())
															|| string.IsNullOrEmpty(txtMa_kh.RowResult["dia_chi"].ToString().Trim())
															|| string.IsNullOrEmpty(txtMa_kh.RowResult["ten_kh"].ToString().Trim())
															||
															(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"].ToString().Trim() == "1"
															 && string.IsNullOrEmpty(txtMa_kh.RowResult["e_mail_hddt"].ToString().Trim()))))
						{
							bool chk = false;
							if ((string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_so_thue"].ToString().Trim())
								|| string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["dia_chi"].ToString().Trim())
								|| string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_kh_thue"].ToString().Trim())))
								chk = true;
							// This applies to e-invoice customers that have ma_so_thue_dmkh but no
							// e-mail on either the header or the master. If isrecieve_mail is 1,
							// chk is cleared; otherwise CheckKhHddt is queried, and an empty
							// result both shows a warning and sets chk.
							if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"].ToString().Trim() == "1"
									&& StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_so_thue_dmkh"].ToString().Trim() != "")
							{
								if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["e_mail_hddt_dmkh"].ToString().Trim() == "" && StartUpTrans.DsTrans.Tables[0].DefaultView[0]["e_mail_hddt"].ToString().Trim() == "")
								{
									if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["isrecieve_mail"].ToString().Trim() != "1")
									{
										DataSet dskhhddt = CheckKhHddt(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh"].ToString().Trim());
                                        if (dskhhddt.Tables.Count == 0 || dskhhddt.Tables[0].Rows.Count == 0)
										{
											chk = true;
											ExMessageBox.Show(7210, "Chưa vào thư điện tử!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
										}
									}
									else
										chk = false;
								}
							}
							// The form is never shown when sua_ma_kh is false or the header's
							// sua_kh_thue is 1. A false return from ShowFrmKHInfo cancels the
							// save.
							if (!sua_ma_kh || StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_kh_thue"].ToString().Trim() == "1")
								chk = false;
							if (chk)
							{
								if (!ShowFrmKHInfo()) return;
							}
						}


						UpdateVAT2Post();
							
						//kiem tra loai khachs hang unc
						if (!retFlag && StartUp.M_SD_HDDT.Equals("1") && StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"].ToString() == "1" && StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh"].ToString() != string.Empty)
						{
							// For providers other than 1, 3, 4 and 5, CheckKhHddt must already
							// return a row for this customer.
							if (StartUp.NCC_DV_HDDT != "4" && StartUp.NCC_DV_HDDT != "3" && StartUp.NCC_DV_HDDT != "5" && StartUp.NCC_DV_HDDT != "1")
							{
								DataSet dskhhddt = CheckKhHddt(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh"].ToString().Trim());
                                if (dskhhddt.Tables.Count == 0 || dskhhddt.Tables[0].Rows.Count == 0)
								{
									ExMessageBox.Show(999, "Khách hàng [" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_kh"].ToString().Trim() + "] chưa cập nhật khách hàng hóa đơn điện tử!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
									retFlag = true;
									txtMa_kh.IsFocus = true;
								}
							}
						}

						//check mst, tranlib cho lib_func.CheckSumMaSoThue
						if (!SysFunc.CheckSumMaSoThue(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_so_thue"].ToString().Trim()) && !string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_so_thue"].ToString().Trim()))
						{
							switch (StartUpTrans.M_MST_CHECK.Trim())
							{
								case "0"://khong check
									break;
								case "1"://checkmsg
									ExMessageBox.Show(855, "Mã số thuế không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
									break;
								case "2"://ko cho luu
									ExMessageBox.Show(860, "Mã số thuế không hợp lệ, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
									retFlag = true;
									break;
							}
						}

						decimal t_tien_nt = 0;
						decimal t_tien = 0;

						// Compute sums tien_nt2 and tien2 over the detail rows carrying the
						// header's stt_rec. When no rows match it returns DBNull, which is mapped
						// to 0.
						object oTien_nt = StartUpTrans.DsTrans.Tables[1].Compute("sum(tien_nt2)", "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"] + "'");
						object oTien = StartUpTrans.DsTrans.Tables[1].Compute("sum(tien2)", "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"] + "'");

						t_tien_nt = Convert.ToDecimal(oTien_nt.Equals(DBNull.Value) ? 0 : oTien_nt);
						t_tien = Convert.ToDecimal(oTien.Equals(DBNull.Value) ? 0 : oTien);

						// Pb_thue runs only in single-tax mode, after the header tax fields have
						// been validated.
						if (StartUp.M_MUTI_TAX_HDDT != "1")
							Pb_thue();

						if (!retFlag)
						{
							decimal fTy_gia = txtTy_gia.nValue;
							// hàm tính lại giá tiền sau làm tròn cho trường hợp ngoại tệ
							if (!txtMa_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0.Trim()) && GrdCt.Records.Count > 0 && fTy_gia != 0 && !Chksua_tien.IsChecked.Value)
							{
								decimal _i = 0;
								// _i counts the lines whose ma_vt is exactly Reduced_VAT.
								var query = from c in StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(x => x.Field<string>("ma_vt") == "Reduced_VAT")
											select c;
								int count = query.Where(x => x.Field<string>("ma_vt") == "Reduced_VAT").Count();
								decimal.TryParse(count.ToString(), out _i);
								// With no Reduced_VAT lines, the difference goes to the first grid
								// record. t_tien_nt sums every line of the voucher, while
								// sum_tien2 leaves out Reduced_VAT lines.
								if (_i == 0)
								{
									decimal dttien_nt2 = 0;
									dttien_nt2 = SysFunc.Round(fTy_gia * t_tien_nt, Convert.ToInt16(StartUpTrans.M_ROUND));
									txtt_tien.Value = dttien_nt2; //DEV-1315//


									//DEV-1821
									decimal so_tien_diff = 0;
									decimal sum_tien2 = StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(x => x.Field<string>("ma_vt") != "Reduced_VAT").Sum(x => x.Field<decimal?>("tien2")) ?? 0;
									
									so_tien_diff = dttien_nt2 - sum_tien2;

									(GrdCt.Records[0] as DataRecord).Cells["tien2"].Value = Convert.ToDecimal((GrdCt.Records[0] as DataRecord).Cells["tien2"].Value) + so_tien_diff;
									UpdateTotalHT();
								}
								else
								{
									// When Reduced_VAT lines exist but do not make up every line,
									// the difference goes to the first record that is not a line
									// with zero tien_nt2 and non-zero tien2. If every record is of
									// that kind, nothing is adjusted.
									if (_i < GrdCt.Records.Count)
									{
										decimal dttien_nt2 = 0;
										dttien_nt2 = SysFunc.Round(fTy_gia * t_tien_nt, Convert.ToInt16(StartUpTrans.M_ROUND));
										txtt_tien.Value = dttien_nt2; //DEV-1315//

										decimal so_tien_diff = 0;
										decimal sum_tien2 = StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(x => x.Field<string>("ma_vt") != "Reduced_VAT").Sum(x => x.Field<decimal?>("tien2")) ?? 0;

										so_tien_diff = dttien_nt2 - sum_tien2;

										//20220913 sửa logic
										for (int i = 0; i < GrdCt.Records.Count; i++)
										{
											DataRecord dr = GrdCt.Records[i] as DataRecord;
											decimal tien_nt = 0;
											decimal tien = 0;

											if (dr.Cells["tien_nt2"].Value != null)
												decimal.TryParse(dr.Cells["tien_nt2"].Value.ToString(), out tien_nt);
											if (dr.Cells["tien2"].Value != null)
												decimal.TryParse(dr.Cells["tien2"].Value.ToString(), out tien);
											

											if (tien_nt == 0 && tien != 0)
											{
												
											}
											else
											{
												dr.Cells["tien2"].Value = tien + so_tien_diff;
												
												break;
											}
										}
										
										UpdateTotalHT();
									}
								}
							}

							// A blank ma_gd falls back to the voucher type's ma_gd, and a blank
							// ma_dvcs falls back to the M_MA_DVCS option.
							if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_gd"].ToString().Trim() == "")
								StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_gd"] = StartUpTrans.DmctInfo["ma_gd"];
							if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"].ToString() == "")
								StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"] = JalroTra.StartupBase.SysObj.GetOption("M_MA_DVCS").ToString();
						}
					}

					//Hộ KD dùng HĐĐT k có MST đăng kí thuế, k nhận mail
					DataRowView DrHD = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
					// This runs for sequence saves as well. A customer without ma_so_thue_dmkh is
					// set not to receive mail.
					if (DrHD["ma_so_thue_dmkh"].ToString().Trim() == "")
						DrHD["isrecieve_mail"] = 0;

					// sd_hddt_yn is refreshed from the book only when the book's RowResult had not
					// been loaded yet.
					if (txtMa_qs.RowResult == null)
					{
						txtMa_qs.SearchInit();
						DataRow drQs = txtMa_qs.RowResult;
						if (drQs != null) DrHD["sd_hddt_yn"] = GetSd_hddt_yn(drQs["is_hddt"]);
					}

					if (!retFlag)
					{
						// The header is saved from a one-row clone, so the status value, the
						// ten_kh swap and the default ma_tt change only the stored copy and leave
						// the bound row as it was. ten_kh_ph keeps the original customer name, and
						// ten_kh is replaced by ten_kh_thue when that is filled.
						DataTable dt1 = StartUpTrans.DsTrans.Tables[0].Clone();
						dt1.Rows.Add(StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row.ItemArray);
						if (!IsSequenceSave) dt1.Rows[0]["status"] = 0;

						dt1.Rows[0]["ten_kh_ph"] = dt1.Rows[0]["ten_kh"];
						if (dt1.Rows[0]["ten_kh_thue"].ToString().Trim() != "")
							dt1.Rows[0]["ten_kh"] = dt1.Rows[0]["ten_kh_thue"];
						//sua hinh thuc tt
						if (dt1.Rows[0]["ma_tt"].ToString().Trim() == "")
							dt1.Rows[0]["ma_tt"] = LorlaNor.SysFunc.GetMaHTTT(JalroTra.StartupBase.SysObj.GetOption("M_HTTT").ToString().Trim());

						// The header is written first. If this write fails, the detail lines are
						// not written.
						if (!SmVoucherLib.DataProvider.UpdateDataTable(JalroTra.StartupBase.SysObj, StartUpTrans.DmctInfo["m_phdbf"].ToString(), "stt_rec", dt1, "stt_rec;row_id"))
						{
							ExMessageBox.Show(875, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
							return;
						}

						// For ordinary saves, each detail line is stamped with the header's
						// ngay_ct and so_ct and with the voucher code. In the base currency, tien2
						// and thue are also copied from their foreign-currency columns. These
						// writes go into the bound rows before the copy for dt2 is taken.
						DataTable dt2 = StartUpTrans.DsTrans.Tables[1].Clone();
						foreach (DataRowView drct in StartUpTrans.DsTrans.Tables[1].DefaultView)
						{
							if (!IsSequenceSave)
							{
								drct["ngay_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
								drct["so_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"];
								drct["ma_ct"] = StartUpTrans.Ma_ct;
								if (txtMa_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
								{
									//Chỉnh sửa gán thêm gia2 vì công thức tính gia2 nguyên tệ trước ngoại tệ sau :(
									drct["tien2"] = drct["tien_nt2"];
									drct["thue"] = drct["thue_nt"];
								}
							}
							dt2.Rows.Add(drct.Row.ItemArray);
						}

						
						// A failure here leaves the header already written.
						if (!SmVoucherLib.DataProvider.UpdateCtTable(JalroTra.StartupBase.SysObj, StartUpTrans.DmctInfo["m_ctdbf"].ToString(), dt2, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()))
						{
							ExMessageBox.Show(875, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
							return;
						}

						if (!IsSequenceSave)
						{
							// When the base currency is not VND on an e-invoice voucher, ty_gia_hd
							// must be above 0. This is always required when M_RELEASED_FC is 0,
							// and only for vouchers not in VND when it is 1. Both tables are
							// already saved at this point, so retFlag here only stops the checks
							// and steps that follow.
							if ((!StartUpTrans.M_ma_nt0.Equals("VND") && StartUp.M_RELEASED_FC.Equals("1") && StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"].ToString().Trim() == "1" && !StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim().Equals("VND"))
								|| (!StartUpTrans.M_ma_nt0.Equals("VND") && StartUp.M_RELEASED_FC.Equals("0") && StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"].ToString().Trim() == "1"))
							{
								decimal ty_gia_hd = 0;

								decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia_hd"].ToString(), out ty_gia_hd);
								if (ty_gia_hd <= 0)
								{
									ExMessageBox.Show(191104, JalroTra.StartupBase.SysObj, "Chưa vào tỷ giá hóa đơn!", "Xac nhan nhap lieu", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
									TabInfo.SelectedItem = tabHDDT;
									Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
									{
										txtTy_gia_hd.SelectAll();
										txtTy_gia_hd.Focus();
									}));
									retFlag = true;
								}
							}
							if (!retFlag)
							{
								// CheckData returns rows whose first column is an error code. For
								// the CT codes, the second column is the zero-based grid record
								// index of the failing line. The loop stops at the first code that
								// sets retFlag.
								dsCheckData = StartUp.CheckData();
								dsCheckData.Tables[0].AcceptChanges();
								if (dsCheckData.Tables.Count > 0)
								{
									foreach (DataRowView pt in dsCheckData.Tables[0].DefaultView)
									{

										if (retFlag)
										{
											break;
										}
										string ErrorId = pt[0].ToString();
										switch (ErrorId)
										{
											case "PH01":
												// PH01 is handled according to M_trung_so: 1 asks
												// the user, with No as the default, 2 refuses the
												// save, and any other value lets it pass.
												if (StartUpTrans.M_trung_so.Equals("1"))
												{
													if (ExMessageBox.Show(880, "Có chứng từ trùng số. Số cuối cùng là: [" + base.GetLastSoct(JalroTra.StartupBase.SysObj, txtMa_qs.Text).Trim() + "]. Có lưu chứng từ này không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
													{
														txtSo_ct.SelectAll();
														txtSo_ct.Focus();
														retFlag = true;
													}
												}
												else if (StartUpTrans.M_trung_so.Equals("2"))
												{
													if (IsQsHDDT)
														ExMessageBox.Show(886, "Số hóa đơn [" + txtSo_ct.Text.ToString().Trim() + "] của ký hiệu [" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs"].ToString().Trim() + "] đã có!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
													else
														ExMessageBox.Show(885, "Số chứng từ đã tồn tại!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
													txtSo_ct.SelectAll();
													txtSo_ct.Focus();
													retFlag = true;
												}
												break;
											case "PH02":
												ExMessageBox.Show(890, "Mã nx là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
												retFlag = true;
												txtMa_nx.IsFocus = true;
												break;
											// PH03 and PH04 concern the header's tax account and
											// are ignored in multi-tax mode, where tax accounts
											// sit on each line.
											case "PH03":
												if (StartUp.M_MUTI_TAX_HDDT != "1")
												{
													ExMessageBox.Show(895, "Tk đ.ứng với tk thuế là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
													retFlag = true;
													txtTk_thue_co.IsFocus = true;
												}
												break;
											case "PH04":
												if (StartUp.M_MUTI_TAX_HDDT != "1")
												{
													ExMessageBox.Show(995, "Tk thuế là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
													retFlag = true;
													txtTk_thue_co.IsFocus = true;
												}
												break;
											case "CT02":
												short i_line = Convert.ToInt16(pt[1]);
												ExMessageBox.Show(905, "Tk thuế là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
												retFlag = true;
												GrdCt.ActiveCell = (((DataPresenterBase)GrdCt).Records[i_line] as DataRecord).Cells["tk_thue_i"];
												Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() => GrdCt.Focus()));
												break;
											case "CT03":
												i_line = Convert.ToInt16(pt[1]);
												ExMessageBox.Show(906, "Tk giảm giá là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
												retFlag = true;
												GrdCt.ActiveCell = (((DataPresenterBase)GrdCt).Records[i_line] as DataRecord).Cells["tk_gg"];
												Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() => GrdCt.Focus()));
												break;
											case "CT04":
												i_line = Convert.ToInt16(pt[1]);
												ExMessageBox.Show(907, "Tk giảm giá không có trong danh mục tài khoản, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
												retFlag = true;
												GrdCt.ActiveCell = (((DataPresenterBase)GrdCt).Records[i_line] as DataRecord).Cells["tk_gg"];
												Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() => GrdCt.Focus()));
												break;
										}

										dsCheckData.Tables[0].Rows.Remove(pt.Row);
									}
								}
							}
							if (!retFlag)
							{
								// For IsNd51 books, UpdateNewSoCt is called for the book. On a new
								// voucher, UpdateNewNgayCt also receives the number that
								// GetCurrentSo_ct derives from transform and txtSo_ct.
								if (IsNd51)
								{
									//update so_ct ra ben ngoai
									if (txtMa_qs.RowResult == null) txtMa_qs.SearchInit();
									UpdateNewSoCt(SysO, txtMa_qs.Text);
									if (currActionTask == ActionTask.Add && txtMa_qs.RowResult != null)
									{
										UpdateNewNgayCt(SysO, txtMa_qs.Text, base.GetCurrentSo_ct(txtMa_qs.RowResult["transform"].ToString(), txtSo_ct.Text.Trim()));
									}
								}
							}
						}
					}
				}


				if (!retFlag)
				{
					#region Insert data to DB Ext
					// The header and detail keys are read here, on the UI thread, and captured by
					// the delegates so the background thread does not read DsTrans.
					string stt_rec = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString();
					string sMa_dvcs = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"].ToString().Trim();
					string sMa_qs = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs"].ToString().Trim();
					string sMa_kh = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh"].ToString().Trim();
					// The three delegates are combined into one multicast ThreadStart and run in
					// order on a single new thread. The first two do nothing unless IsDatabaseExt
					// is set and GetDatabaseNameSite finds a database for ma_dvcs, while the third
					// runs regardless. The save does not wait for the thread to finish.
					ThreadStart threadStart = delegate
					{
						if (!IsDatabaseExt) return;
						string mDatabasename = SysO.GetDatabaseNameSite(sMa_dvcs);
						if (mDatabasename.Equals(String.Empty)) return;

						JalroTra.StartupBase.SysObj.Execute_Query(new SqlCommand(SqlBuilder.EXEC_DMDVCS_INSERT_FROM_DB_SOURCE
							 (mDatabasename, sMa_qs, ProjectName)));
					};

					threadStart += delegate
					{
						if (!IsDatabaseExt) return;
						string mDatabasename = SysO.GetDatabaseNameSite(sMa_dvcs);
						if (mDatabasename.Equals(String.Empty)) return;

						JalroTra.StartupBase.SysObj.Execute_Query(new SqlCommand(SqlBuilder.EXEC_DMKH_INSERT_FROM_DB_SOURCE
							 (mDatabasename, sMa_kh, ProjectName)));
					};

					threadStart += delegate
					{
						JalroTra.StartupBase.SysObj.Execute_Query(new SqlCommand(SqlBuilder.EXEC_CUSTINV_INSERT_FROM_VCHR
							(ProjectName, stt_rec)));
					};
					new Thread(threadStart).Start();

					if (!IsSequenceSave)
					{
						// The saved header is moved to index i, as returned by GetiRow, by
						// inserting a copy and removing the original. With iRow 5 and i 2, the
						// copy goes in at 2, the original shifts to 6 and is removed. With iRow 1
						// and i 4, the copy goes in at 5 because the original still sits before
						// it, and it ends at 4 after the removal.
						int i = GetiRow(StartUpTrans.DsTrans.Tables[0], StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString());
						if (iRow != i)
						{
							DataRow dr = StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row;
							DataRow dr0 = StartUpTrans.DsTrans.Tables[0].NewRow();
							dr0.ItemArray = dr.ItemArray;

							if (iRow > i) StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(dr0, i);
							else StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(dr0, i + 1);

							StartUpTrans.DsTrans.Tables[0].AcceptChanges();
							StartUpTrans.DsTrans.Tables[0].Rows.Remove(dr);
							StartUpTrans.DsTrans.Tables[0].AcceptChanges();

							iRow = i;
						}

						// Leaving edit mode and switching to Display happen only for ordinary
						// saves.
						IsInEditMode.Value = false;
						currActionTask = ActionTask.Display;
					}
					InsertCustInvFromVchr();

					#endregion
				}
			}
			catch (Exception e)
			{
				ErrorLog.CatchMessage(e);
			}
			// This runs after a successful save, after a failed check that set retFlag and after a
			// caught exception, but not after any early return.
			LoadButtonPhatHanh();
		}
		#endregion Nhan (duyet)
	}

}
