/*
 * Saves the voucher being edited on the form. V_Nhan reads the first master row
 * (DsTrans.Tables[0]) and its detail rows (DsTrans.Tables[1]), then runs a chain of checks on the
 * header, the lookups, the detail lines and tax, and the e-invoice fields. Each check that fails
 * shows a numbered ExMessageBox, moves focus to the offending control or grid cell and stops the
 * save. When the checks pass, it writes copies of the master and detail rows through
 * SmVoucherLib.DataProvider and then runs the server-side CheckData validation. After that it
 * updates the document numbering, starts Post on a background thread and moves the form out of
 * edit mode. IsSequenceSave skips the form-level checks and renumbering, so only the data write
 * and posting run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SmVoucherLib;
using LordeVik;
using System.Threading;
using JalroTra;
using static JalroTra.Sys;
using SmErrorLib;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using LorlaNor;

namespace SOCTPN4
{
	public partial class FrmSOCTPN4 : FormTrans
	{
		// định nghĩa 1 số biến cục bộ
		void V_Nhan()
		{
			// Set to true by any check that fails. Most later steps are wrapped in !bEndRun, so
			// the first failure stops everything after it without leaving the method. Steps that
			// are not guarded, such as setTy_gia_hd and checkSpecialGoodsInfo, still run.
			bool bEndRun;

			try
			{
				#region Variable
				// Chi tiết vật tư
				string sLoai_vt;
				// Shared loop index for the detail-validation loop and the renumbering loop. It is
				// also used to pick the grid record whose cell gets focus.
				int i;

				// Holds the numbering stored-procedure call built for Add and Copy near the end of
				// the method.
				string strSql; // Lưu tạm câu SQL
                #endregion Variable

				// Saving only applies while the form is in edit mode. Otherwise the method does
				// nothing, not even LoadButtonPhatHanh.
				if(IsInEditMode.Value == false)
					return;

				// row2 is the master row being saved. All header reads and writes below go through
				// this view row, and later a copy of it is sent to the database.
				DataRowView row2 = StartUpTrans.DsTrans.Tables[0].DefaultView[0];

                // Refreshes StartUp.qsResult from the txtMa_qs lookup. If the control has no
                // result row, it falls back to GetDmqsInfo on the typed, trimmed code.
                txtMa_qs.SearchInit();
                StartUp.qsResult = txtMa_qs.RowResult;
                if (StartUp.qsResult == null)
                {
                    StartUp.qsResult = StartUp.GetDmqsInfo(txtMa_qs.Text.Trim());
                }
				
				// Drops the time part of ngay_ct0 so that only the date is kept. An empty value is
				// left untouched, which avoids a Convert.ToDateTime failure.
				if (!string.IsNullOrEmpty(row2["ngay_ct0"].ToString().Trim()))
					row2["ngay_ct0"] = Convert.ToDateTime(row2["ngay_ct0"]).Date;
				
				// Format lại số hóa đơn
				if (!string.IsNullOrEmpty(row2["so_ct0"].ToString().Trim()))
				{
                    // Right-aligns so_ct0 to the database column width. For example, with a column
                    // length of 7, "123" becomes four spaces followed by "123".
                    row2["so_ct0"] = row2["so_ct0"].ToString().Trim().PadLeft(SmVoucherLib.FormTrans.SysO.GetDatabaseFieldLength("so_ct0"), ' ');
				}
				
				// Cập nhật lại tỷ giá
				setTy_gia_hd(row2["ma_nt"].ToString().Trim());

                // In multi-tax mode the header tax code, tax rate and debit tax account come from
                // the first detail row. This happens only when at least one detail row exists.
                if (StartUp.M_MUTI_TAX_HDDT == "1" && StartUp.DsTrans.Tables[1].DefaultView.Count > 0)
                {
                    row2["ma_thue"] = StartUp.DsTrans.Tables[1].DefaultView[0]["ma_thue_i"];
                    row2["thue_suat"] = StartUp.DsTrans.Tables[1].DefaultView[0]["thue_suati"];
                    row2["tk_thue_no"] = StartUp.DsTrans.Tables[1].DefaultView[0]["tk_thue_i"];
                }

				#region Kiểm tra dữ liệu khi lưu

				bEndRun = false;
				// The interactive checks below run only for a normal save. In a sequence save they
				// are skipped entirely.
				if (IsSequenceSave == false)// Luu chung tu
				{
					// Kiểm tra chi tiết vật tư phải có dữ liệu
					GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);

					// If an autocomplete textbox still has focus and its parent control rejects
					// the pending value, the save stops silently. No message is shown and bEndRun
					// is not set.
					if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
					{
						TextBoxAutoComplete ctrl = Keyboard.FocusedElement as TextBoxAutoComplete;
						if (ctrl.ParentControl != null && !ctrl.ParentControl.CheckLostFocus())
						{
							return;
						}
					}
                    // Hachtoan tien
                    decimal HachToanTienNT = 0; 
                    // An unparsable t_tt_nt also leaves HachToanTienNT at 0. So either a zero
                    // total or an unreadable total asks the user for confirmation, and the default
                    // answer No cancels the save.
                    decimal.TryParse(StartUp.DsTrans.Tables[0].DefaultView[0]["t_tt_nt"].ToString(), out HachToanTienNT);
                    if (HachToanTienNT == 0)
                    {
                        if (ExMessageBox.Show(4444, StartupBase.SysObj, "Hạch toán tiền = 0. Có lưu chứng từ này?", "Thông báo", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                        {
                            bEndRun = true;
                            return;
                        }
                    }
                    // Header checks form one else-if chain. Only the first missing item among
                    // customer, ma_nx and posting date is reported.
                    if (string.IsNullOrEmpty(row2["ma_kh"].ToString())) {
						ExMessageBox.Show(1370, StartupBase.SysObj, "Chưa vào mã khách hàng!", "Ledger Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
						txtMa_kh.IsFocus = true;
						bEndRun = true;
				    } else if (string.IsNullOrEmpty(row2["ma_nx"].ToString())) {
						ExMessageBox.Show(1375,StartupBase.SysObj, "Chưa vào mã nx (tk có)!", "Ledger Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
						txtMa_nx.IsFocus = true;
						bEndRun = true;
					}
					else if (string.IsNullOrEmpty(txtNgay_ct_pnf.Text.ToString()))
					{
						ExMessageBox.Show(2011,StartupBase.SysObj, "Chưa vào ngày hạch toán phiếu nhập!", "Ledger Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
						txtNgay_ct_pnf.Focus();
						bEndRun = true;
					}
					else
					{
                        // The posting date must fall within M_NGAY_BAT_DAU to M_NGAY_KET_THUC.
                        // This range check applies only when a start date is configured.
                        if (StartUp.M_NGAY_BAT_DAU != null
                            && (!txtNgay_ct_pnf.IsValueValid || txtNgay_ct_pnf.dValue < StartUp.M_NGAY_BAT_DAU || txtNgay_ct_pnf.dValue > StartUp.M_NGAY_KET_THUC))
                        {
                            ExMessageBox.Show(2022, StartupBase.SysObj, "Ngày hạch toán phiếu nhập không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            bEndRun = true;
                            txtNgay_ct_pnf.Focus();
                        }
						else if (txtngay_lct.Value == null || txtngay_lct.Value == DBNull.Value || txtngay_lct.dValue == DateTime.MinValue)
						{
							// When M_ngay_lct is "1" an empty document date blocks the save.
							// Otherwise it is silently filled from the posting date and validation
							// carries on.
							if (StartUpTrans.M_ngay_lct.Equals("1"))
							{
								ExMessageBox.Show(1026,StartupBase.SysObj, "Chưa vào ngày lập phiếu nhập!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
								txtngay_lct.Focus();
								bEndRun = true;
							}
							else
							{
								txtngay_lct.Value = txtNgay_ct_pnf.Value;
							}
						}
                        else if (string.IsNullOrEmpty(txtMa_qs_pnf.Text.Trim()))
                        {
                            ExMessageBox.Show(1888, StartupBase.SysObj, "Chưa vào quyển chứng từ phiếu nhập!", "Ledger Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            txtMa_qs_pnf.IsFocus = true;
                            bEndRun = true;
                        }
					}
					if (!bEndRun)
					{
						// SearchInit refreshes the lookup row for txtMa_qs_pnf. The book is
						// rejected both when no row is found and when the control's own
						// CheckLostFocus fails.
						txtMa_qs_pnf.SearchInit();
						DataRow tmprow = (DataRow)txtMa_qs_pnf.RowResult;
						if (tmprow == null || !txtMa_qs_pnf.CheckLostFocus())
						{	
							ExMessageBox.Show(1891, "Quyển chứng từ phiếu nhập không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
							txtMa_qs_pnf.IsFocus = true;
							bEndRun = true;
						}
					}
					if (!bEndRun && string.IsNullOrEmpty(row2["so_ct_pnf"].ToString().Trim()))
					{
						ExMessageBox.Show(1385, "Chưa vào số chứng từ phiếu nhập!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
						txtSo_ct_pnf.Focus();
						bEndRun = true;
					}
					if (!bEndRun)
					{
						// An empty invoice date is reported first. The validity and range checks
						// below run only when a value exists.
						if (txtNgay_ct.Value == null || txtNgay_ct.Value.ToString() == "")
						{
							ExMessageBox.Show(3020, "Chưa vào ngày hóa đơn!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
							txtNgay_ct.Focus();
							bEndRun = true;
						}
					}
					if (!bEndRun && txtNgay_ct.Value.ToString() != "")
					{
						if (!txtNgay_ct.IsValueValid)
						{
							ExMessageBox.Show(3024, "Ngày hóa đơn không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
							txtNgay_ct.Focus();
							bEndRun = true;
						}
					    // This is a second range test on the invoice date against the configured
					    // period. It is reached only if the IsValueValid check above passed.
					    if (!bEndRun && StartUp.M_NGAY_BAT_DAU != null)
					    {
					        if (!txtNgay_ct.IsValueValid || txtNgay_ct.dValue < StartUp.M_NGAY_BAT_DAU || txtNgay_ct.dValue > StartUp.M_NGAY_KET_THUC)
					        {
						        ExMessageBox.Show(1024, "Ngày hóa đơn không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
						        txtNgay_ct.Focus();
						        bEndRun = true;
					        }
					    }
					}
					if (!bEndRun)
					{
						// The txtMa_qs book is re-resolved here. Its is_hddt flag, read through
						// GetSd_hddt_yn, decides whether the e-invoice columns are filled.
						txtMa_qs.SearchInit();
						if (txtMa_qs.RowResult == null || !txtMa_qs.CheckLostFocus())
						{	
							ExMessageBox.Show(3351, "Quyển sổ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
							txtMa_qs.IsFocus = true;
							bEndRun = true;
						}
						// Kiem tra ma_qs sử dụng hóa đơn điện tử
						if (!bEndRun)
						{
							if ((int) GetSd_hddt_yn(txtMa_qs.RowResult["is_hddt"]) == 1)
							{
								// For an e-invoice book, mau_hd and so_seri come from the book row
								// and so_ct_hddt takes the current invoice number. For any other
								// book, all three columns are cleared.
								row2["mau_hddt"] = (object) txtMa_qs.RowResult["mau_hd"].ToString();
								row2["so_seri_hddt"] = (object) txtMa_qs.RowResult["so_seri"].ToString();
								row2["so_ct_hddt"] = (object) txtSo_ct.Text;
							}
							else
							{
								row2["mau_hddt"] = string.Empty;
								row2["so_seri_hddt"] = string.Empty;
								row2["so_ct_hddt"] = string.Empty;
							}
						}
						// With processing option "2", the extra-information note must be at most
						// 126 characters. Focus is deferred with the dispatcher at Background
						// priority so it lands after the tab switch.
						if (!bEndRun && (txtxuly.Text.Trim().Equals("2") && (txtghi_chu_hddt.Text.Trim().Length > 126)))
						{
							ExMessageBox.Show(3355, "Nội dung thông tin thêm quá dài, chọn xử lý thêm vào chi tiết hóa đơn.", MessageBoxButton.OK, MessageBoxImage.Asterisk);
							TabInfo.SelectedItem = tabHDDT;
							Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate() { txtghi_chu_hddt.SelectAll(); txtghi_chu_hddt.Focus(); }));
							bEndRun = true;
						}

						setTy_gia_hd(row2["ma_nt"].ToString().Trim());

                        string[] arrAllow = new string[] { "0", "1", "8", "9" };

						if (!bEndRun)
						{
                            // The detail-line limit M_LIMIT_HDDT_CT is enforced only when
                            // tinh_trang_hddt is one of the listed values and IsFastEinvoice
                            // accepts the row's ma_dvcs.
                            if (arrAllow.Any(x => x == row2["tinh_trang_hddt"].ToString()) && IsFastEinvoice(row2["ma_dvcs"].ToString()))
							{
								int num = StartUp.DsTrans.Tables[1].DefaultView.Count;
								if (num > StartUp.M_LIMIT_HDDT_CT)
								{
									ExMessageBox.Show(3362, "Số dòng chi tiết hóa đơn không được lớn hơn khai báo!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
									bEndRun = true;
								}
							}
						}

						var sohoadon = row2["so_ct"].ToString();
                        // An empty invoice number stops the save but proposes a new one from
                        // GetNewSoct. The e-invoice columns are then refreshed so that so_ct_hddt
                        // matches the proposed number.
                        if (!bEndRun && string.IsNullOrEmpty(sohoadon))
						{
							ExMessageBox.Show(3331, "Chưa vào số hóa đơn!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
							txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, txtMa_qs.Text);

                            if ((int)GetSd_hddt_yn(txtMa_qs.RowResult["is_hddt"]) == 1)
                            {
                                row2["mau_hddt"] = (object)txtMa_qs.RowResult["mau_hd"].ToString();
                                row2["so_seri_hddt"] = (object)txtMa_qs.RowResult["so_seri"].ToString();
                                row2["so_ct_hddt"] = (object)txtSo_ct.Text;
                            }
                            else
                            {
                                row2["mau_hddt"] = (object)string.Empty;
                                row2["so_seri_hddt"] = (object)string.Empty;
                                row2["so_ct_hddt"] = (object)string.Empty;
                            }
							bEndRun = true;
						}
						// The range check with CheckSo_ct applies only when so_ct_hddt0, so_seri0
						// and mau_hddt0 are all blank. It tests the typed number against transform
						// and the so_ct1 to so_ct2 bounds.
						if (!bEndRun && (row2["so_ct_hddt0"].ToString().Trim() == string.Empty)
							&& (row2["so_seri_hddt0"].ToString().Trim() == string.Empty)
							&& (row2["mau_hddt0"].ToString().Trim() == string.Empty)
							&& !CheckSo_ct(row2["transform"].ToString(), JalroTra.Sys.Data.ToDec(row2["so_ct1"]), JalroTra.Sys.Data.ToDec(row2["so_ct2"]), txtSo_ct.Text.Trim()))
						{
							ExMessageBox.Show(3337, "Số hóa đơn không thuộc ký hiệu hiện hành!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
							// After an out-of-range number, a fresh number is proposed and the
							// e-invoice columns are reset to match it. The save still stops so the
							// user can review the new number.
							txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, txtMa_qs.Text);
                            if ((int)GetSd_hddt_yn(txtMa_qs.RowResult["is_hddt"]) == 1)
                            {
                                row2["mau_hddt"] = (object)txtMa_qs.RowResult["mau_hd"].ToString();
                                row2["so_seri_hddt"] = (object)txtMa_qs.RowResult["so_seri"].ToString();
                                row2["so_ct_hddt"] = (object)txtSo_ct.Text;
                            }
                            else
                            {
                                row2["mau_hddt"] = (object)string.Empty;
                                row2["so_seri_hddt"] = (object)string.Empty;
                                row2["so_ct_hddt"] = (object)string.Empty;
                            }
							bEndRun = true;
						}
					}
				}

				//Kiểm tra nếu là chứng từ HDĐT thì bắt BAT buộc nhập hình thức thanh toán
				if (!bEndRun && StartUp.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"].ToString().Trim() == "1" && StartUp.DsTrans.Tables[0].DefaultView[0]["tinh_trang_hddt"].ToString().Trim() == "0" && String.IsNullOrEmpty(txtHt_tt.Text.Trim()))
				{
					ExMessageBox.Show(2538, "Chưa nhập hình thức thanh toán!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
					TabInfo.SelectedIndex = 0;
					txtHt_tt.Text = txtHt_tt.Text.Trim();
					txtHt_tt.Focus();
					bEndRun = true;
				}

				// The so_cmnd value is validated with LorlaNor.SysFunc.ValidateCmnd for both save
				// modes. On failure the note tab is shown and the field gets focus.
				if (!bEndRun && !LorlaNor.SysFunc.ValidateCmnd(StartUp.DsTrans.Tables[0].DefaultView[0]["so_cmnd"].ToString().Trim())) {
					ExMessageBox.Show(7568, "Số định danh/CCCD không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
					TabInfo.SelectedItem = tabItemNote;
					txtso_cmnd.Text = txtso_cmnd.Text.Trim();
					txtso_cmnd.Focus();
					bEndRun = true;
				}

                // If the special-goods check fails, the method returns at once, whatever the state
                // of bEndRun.
                if (checkSpecialGoodsInfo() == false)
                    return;

				if (!bEndRun)
				{
					if (IsSequenceSave == false)// Luu chung tu // Update du lieu trong bang ph
					{
						// A voucher with no detail rows at all cannot be saved.
						if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count == 0)
						{
							ExMessageBox.Show(1390, StartupBase.SysObj, "Chưa vào chi tiết vật tư, không lưu được!", "Ledger Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
							GrdCt.Focus();
							return;
						}
                        
						#region Chi tiết vật tư
						// Kiểm tra chi tiết vật tư phải có dữ liệu
						if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
						{
							// Each detail row is checked in order, and the first failing rule ends
							// the method. A required column is skipped when
							// StartUp.IsReadOnlyByType reports it read-only for the row's loai_vt.
							// Index i picks the matching grid record to focus.
							for (i = 0; i < StartUpTrans.DsTrans.Tables[1].DefaultView.Count; i++)
							{
								DataRowView row1 = StartUpTrans.DsTrans.Tables[1].DefaultView[i];
								sLoai_vt = row1["loai_vt"].ToString().Trim();
								if (string.IsNullOrEmpty(row1["ma_vt"].ToString()))
								{
									ExMessageBox.Show(1390, StartupBase.SysObj, "Chưa vào chi tiết vật tư, không lưu được!", "Ledger Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
									GrdCt.ActiveCell = ((DataRecord)GrdCt.Records[i]).Cells["ma_vt"];
									GrdCt.Focus();
									return;
								}
								else if (string.IsNullOrEmpty(row1["ma_kho_i"].ToString())
									&& StartUp.IsReadOnlyByType("ma_kho_i", sLoai_vt) == false)
								{
									ExMessageBox.Show(1395,StartupBase.SysObj, "Chưa vào chi tiết vật tư, không lưu được!", "Ledger Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
									GrdCt.ActiveCell = ((DataRecord)GrdCt.Records[i]).Cells["ma_kho_i"];
									GrdCt.Focus();
									return;
								}
								else if (string.IsNullOrEmpty(row1["tk_vt"].ToString().Trim())
									&& row1["vt_ton_kho"].ToString().Equals("1")
									&& StartUp.IsReadOnlyByType("tk_vt", sLoai_vt) == false)
								{
                                    ExMessageBox.Show(1400, StartupBase.SysObj, "Chưa vào tk kho!", "Ledger Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
									GrdCt.ActiveCell = ((DataRecord)GrdCt.Records[i]).Cells["tk_vt"];
									GrdCt.Focus();
									return;
								}
								else if (IsHtDt(row1["km_ck"].ToString().Trim())
									&& string.IsNullOrEmpty(row1["tk_tl"].ToString().Trim())
									&& StartUp.IsReadOnlyByType("tk_tl", sLoai_vt) == false)
								{
									ExMessageBox.Show(1410, StartupBase.SysObj, "Chưa vào tk hbtl!", "Ledger Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
									GrdCt.ActiveCell = ((DataRecord)GrdCt.Records[i]).Cells["tk_tl"];
									GrdCt.Focus();
									return;
								}
								else if (string.IsNullOrEmpty(row1["tk_gv"].ToString().Trim())
									&& row1["vt_ton_kho"].ToString().Equals("1")
									&& StartUp.IsReadOnlyByType("tk_gv", sLoai_vt) == false)
								{
									ExMessageBox.Show(1420, StartupBase.SysObj, "Chưa vào tk giá vốn!", "Ledger Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
									GrdCt.ActiveCell = ((DataRecord)GrdCt.Records[i]).Cells["tk_gv"];
									GrdCt.Focus();
									return;
								}
								// Kiểm tra tiền chiết khấu
								UpdateCkInfo(row1);
								if (string.IsNullOrEmpty(row1["tk_km_i"].ToString().Trim())
									&& StartUp.IsReadOnlyByType("tk_km_i", sLoai_vt) == false
									&& StartUp.M_KM_CK == 1 && IsHtKm(row1["km_ck"].ToString().Trim()))
								{
									ExMessageBox.Show(1440, StartupBase.SysObj, "Chưa vào tk cp km!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
									GrdCt.ActiveCell = ((DataRecord)GrdCt.Records[i]).Cells["tk_km_i"];
									GrdCt.Focus();
									return;
								}
								// Rows whose gia_ton is 3 must have a non-zero quantity. A null
								// gia_ton skips the test. Focus is deferred so that the grid keeps
								// the newly set active cell.
								if (row1["gia_ton"] != DBNull.Value && int.Parse(row1["gia_ton"].ToString()) == 3 && decimal.Parse(row1["so_luong"].ToString()) == 0)
								{
									ExMessageBox.Show(1445, StartupBase.SysObj, "Vật tư tính tồn kho theo phương pháp NTXT không được nhập số lượng = 0!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
									GrdCt.ActiveCell = ((DataRecord)GrdCt.Records[i]).Cells["so_luong"];
									Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate() { GrdCt.Focus(); }));
									return;
								}

								// Kiểm tra Thuế suất, tài khoản thuế (nếu có)
								string ma_loai = StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ma_loai"].ToString().Trim();
								// In multi-tax mode, rows with ma_loai "90" or km_ck "1" or "2"
								// are exempt. Every other row needs its own ma_thue_i and then
								// tk_thue_i.
								if (StartUp.M_MUTI_TAX_HDDT == "1")
								{
									string km_ck = StartUpTrans.DsTrans.Tables[1].DefaultView[i]["km_ck"].ToString().Trim();
									if (ma_loai == "90" || km_ck == "1" || km_ck == "2")
									{
									}
									else 
									if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ma_thue_i"].ToString().Trim()) && ma_loai != "90")
									{
										ExMessageBox.Show(784, StartupBase.SysObj, "Chưa vào mã thuế suất!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
										GrdCt.ActiveCell = ((DataRecord)GrdCt.Records[i]).Cells["ma_thue_i"];
										Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate() { GrdCt.Focus(); }));
										return;
									}
									else if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["tk_thue_i"].ToString().Trim()) && ma_loai != "90")
									{
										ExMessageBox.Show(785, StartupBase.SysObj, "Chưa vào tk thuế!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
										GrdCt.ActiveCell = ((DataRecord)GrdCt.Records[i]).Cells["tk_thue_i"];
										Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate() { GrdCt.Focus(); }));
										return;
									}
								}
								else if ((StartUp.DsTrans.Tables[1].Rows.Cast<DataRow>().Where(x => x.RowState != DataRowState.Deleted && x.RowState != DataRowState.Detached && x["stt_rec"].ToString() == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).Any(x => x["km_ck"].ToString() == "3" || x["km_ck"].ToString() == "4" || x["km_ck"].ToString() == "0")) && StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_thue"].ToString().Trim() == "")
								{
									ExMessageBox.Show(784, "Chưa vào mã thuế suất!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
									txtMa_thue.IsFocus = true;
									return;
								}
							}
						}
						#endregion Chi tiết vật tư

						#region Check du lieu thue
						// With M_MST_CHECK other than "0", missing data in the customer catalog
						// row may open the customer-info form. The catalog row is looked up first
						// if it is not yet loaded.
						if (!StartUpTrans.M_MST_CHECK.Equals("0"))
						{
							if (txtMa_kh.RowResult == null)
								txtMa_kh.SearchInit();
							if (txtMa_kh.RowResult != null)
							{
                                if (string.IsNullOrEmpty(txtMa_kh.RowResult["ma_so_thue"].ToString().Trim())
                                    || string.IsNullOrEmpty(txtMa_kh.RowResult["dia_chi"].ToString().Trim())
                                    || string.IsNullOrEmpty(txtMa_kh.RowResult["ten_kh"].ToString().Trim())
                                    || (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"].ToString().Trim() == "1" && string.IsNullOrEmpty(txtMa_kh.RowResult["e_mail_hddt"].ToString().Trim())))
                                {
                                    // bb decides whether to show ShowKhInfoFrm. It starts true
                                    // when the voucher's own tax code, address or name is blank.
                                    bool bb = false;
                                    if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_so_thue"].ToString().Trim()) || string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["dia_chi"].ToString().Trim()) || string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_kh_thue"].ToString().Trim()))
                                    {
                                        bb = true;
                                    }

                                    // For an e-invoice voucher with a catalog tax code but no
                                    // email anywhere, isrecieve_mail "1" clears bb. Otherwise a
                                    // missing CheckKhHddt result sets bb and shows message 7210.
                                    if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"].ToString().Trim() == "1" && StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_so_thue_dmkh"].ToString().Trim() != "" && StartUpTrans.DsTrans.Tables[0].DefaultView[0]["e_mail_hddt_dmkh"].ToString().Trim() == "" && StartUpTrans.DsTrans.Tables[0].DefaultView[0]["e_mail_hddt"].ToString().Trim() == "")
                                    {
                                        if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["isrecieve_mail"].ToString().Trim() != "1")
                                        {
                                            DataSet dsTemp = CheckKhHddt(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh"].ToString().Trim());
                                            if (dsTemp.Tables.Count == 0 || dsTemp.Tables[0].Rows.Count == 0)
                                            {
                                                bb = true;
                                                ExMessageBox.Show(7210, "Chưa vào thư điện tử!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            }
                                        }
                                        else
                                        {
                                            bb = false;
                                        }


                                    }

                                    // In Edit mode, or when sua_kh_thue is "1", the form is never
                                    // shown. Otherwise bEndRun becomes the negation of
                                    // ShowKhInfoFrm's result, so a false return stops the save.
                                    if (currActionTask == SmDefine.ActionTask.Edit || StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_kh_thue"].ToString().Trim() == "1")
                                    {
                                        bb = false;
                                    }

                                    if (bb == true)
                                    {
                                        bEndRun = !ShowKhInfoFrm();
                                    }
                                }
							}
						}
						#endregion

						#region Kiểm tra HDĐT

						string tthdon = "", seri = "", phuong_phap = "";
						// The duplicate input-invoice check runs only when thue_dau_vao is "1" and
						// M_CHK_HD_VAO is non-zero. The date passed as phuong_phap is the short
						// date string cut to at most 10 characters.
						if (row2.Row["thue_dau_vao"].ToString().Trim().Equals("1")
							&& StartUpTrans.M_CHK_HD_VAO != 0)
						{
							tthdon = row2.Row["so_ct0"].ToString().Trim();
							seri = row2.Row["so_seri0"].ToString().Trim();
							string ngayct = string.IsNullOrEmpty(row2.Row["ngay_ct0"].ToString().Trim()) ? "" : (Convert.ToDateTime(row2.Row["ngay_ct0"].ToString().Trim()).Date.ToShortDateString()).PadRight(10).Substring(0, 10).Trim();
							phuong_phap = ngayct;
							string msthd = row2.Row["ma_so_thue_dmkh"].ToString().Trim();
							// A duplicate is reported only when the date is non-empty. With
							// M_CHK_HD_VAO equal to 2 it blocks and returns; any other non-zero
							// value only warns.
							if (StartUp.CheckExistHDVao(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString(), tthdon, seri, phuong_phap, msthd) && !string.IsNullOrEmpty(ngayct))
							{
                                ExMessageBox.Show(440, StartupBase.SysObj, string.Format("Hoá đơn số [{0}], ký hiệu [{1}], ngày [{2}], MST [{3}] đã tồn tại!", tthdon, seri, ngayct, msthd), "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
								if (StartUpTrans.M_CHK_HD_VAO == 2)
								{
									bEndRun = true;
									return;
								}
							}
						}

						#endregion

                        // UpdateVAT2Post runs before the tax-code checksum test, whatever the
                        // result of the earlier checks.
                        UpdateVAT2Post();

                        // A non-empty tax code that fails CheckSumMaSoThue blocks the save when
                        // M_MST_CHECK is "2" and only warns when it is "1". Other modes ignore it.
                        if (!bEndRun && !LorlaNor.SysFunc.CheckSumMaSoThue(row2["ma_so_thue"].ToString().Trim()) && !string.IsNullOrEmpty(row2["ma_so_thue"].ToString().Trim()))
						{
							switch (StartUpTrans.M_MST_CHECK)
							{
								case "2":
									ExMessageBox.Show(340, "Mã số thuế không hợp lệ, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk); bEndRun = true;
									break;
								case "1":
									ExMessageBox.Show(335, "Mã số thuế không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    break;
							}							
						}

                        if (!bEndRun && JalroTra.Sys.Option.M_SD_HDDT.Equals("1") && row2["sd_hddt_yn"].ToString() == "1" && row2["ma_kh"].ToString() != string.Empty)
                        {
                            // For e-invoice vouchers, providers "1", "3", "4" and "5" skip the
                            // CheckKhHddt lookup. With any other provider, a customer without an
                            // e-invoice record stops the save.
                            if (StartUp.NCC_DV_HDDT != "4" && StartUp.NCC_DV_HDDT != "3" && StartUp.NCC_DV_HDDT != "5" && StartUp.NCC_DV_HDDT != "1")
                            {
                                DataSet dsTemp = CheckKhHddt(row2["ma_kh"].ToString().Trim());
                                if (dsTemp.Tables.Count == 0 || dsTemp.Tables[0].Rows.Count == 0)
                                {
                                    ExMessageBox.Show(3425, "Khách hàng [" + row2["ten_kh"].ToString().Trim() + "] chưa cập nhật khách hàng hóa đơn điện tử!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    txtMa_kh.IsFocus = true;
                                    bEndRun = true;
                                }
                            }

                            // DefaultView[0] exists here because the no-detail check above
                            // returned earlier. The first detail row's stt_rec_hdb links to a
                            // sales invoice.
                            string stt_rec_hdb = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec_hdb"].ToString();

                            if (!string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec_hdb"].ToString()))
                            {
                                // Three characters are taken from index 1 of stt_rec_hdb. For a
                                // value such as "A12345" this yields "123", which is passed to
                                // CheckCusCodeF5 with the full key and the customer code.
                                string so_ct_hdb = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec_hdb"].ToString().Substring(1, 3);

                                if (stt_rec_hdb.ToString().Trim() != string.Empty && !bEndRun)
                                {
                                    if (!LorlaNor.SysFunc.CheckCusCodeF5(so_ct_hdb, stt_rec_hdb, txtMa_kh.Text.Trim()))
                                    {
                                        // When the linked invoice's customer differs, the save
                                        // stops and Button_Click is invoked with null sender and
                                        // arguments.
                                        ExMessageBox.Show(3429, "Chứng từ sử dụng hóa đơn điện tử. Mã khách hàng của hóa đơn phải trùng với chứng từ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        bEndRun = true;
                                        Button_Click(null, null);
                                    }
                                }
                            }
                        }

						// In single-tax mode the header needs a tax code and a valid debit tax
						// account. A missing tax code returns immediately.
						if (StartUp.M_MUTI_TAX_HDDT != "1")
						{
							if (!bEndRun && string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_thue"].ToString().Trim()))
							{
								ExMessageBox.Show(784, StartupBase.SysObj, "Chưa vào mã thuế suất!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
								txtMa_thue.IsFocus = true;
								bEndRun = true;
								return;
							}

							if (!bEndRun && txtTk_thue_no.Text == "")
							{
								ExMessageBox.Show(725, StartupBase.SysObj, "Chưa vào tk thuế!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
								bEndRun = true;
								txtTk_thue_no.IsFocus = true;
							}
							if (!bEndRun && !txtTk_thue_no.CheckLostFocus())
							{
								ExMessageBox.Show(730, StartupBase.SysObj, "Tk thuế không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
								bEndRun = true;
								txtTk_thue_no.IsFocus = true;
							}
						}
						// The credit tax account is required and must pass CheckLostFocus in both
						// tax modes.
						if (!bEndRun && txtTk_thue_co.Text == "")
						{
							ExMessageBox.Show(735 , StartupBase.SysObj, "Chưa vào tk thuế!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
							bEndRun = true;
							txtMa_thue.IsFocus = true;
						}
						if (!bEndRun && !txtTk_thue_co.CheckLostFocus())
						{
							ExMessageBox.Show(740, StartupBase.SysObj, "Tk thuế không hợp lệ!",  "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
							bEndRun = true;
							txtTk_thue_co.IsFocus = true;
						}
					}
						
					#region Cap nhat bảng
					if (!bEndRun)
					{
						if (IsSequenceSave == false)// Luu chung tu // Update du lieu trong bang ph
						{
							// Update du lieu bang ctdbf
							if (string.IsNullOrEmpty(row2["ma_gd"].ToString()))
							{
								row2["ma_gd"] = StartUpTrans.DmctInfo["ma_gd"];
							}

							string strFM_STT_REC0 = StartupBase.SysObj.GetSysVar("M_FORMAT_stt_rec0").ToString();

							// Live detail rows of this stt_rec are taken in stt_rec0 order and
							// renumbered from 1 with the M_FORMAT_stt_rec0 pattern. For example,
							// with a format such as {0:000} the third row becomes "003". Each row
							// also receives the header ngay_ct, so_ct and ma_ct.
							DataRow[] arrDr = (StartUpTrans.DsTrans.Tables[1].Rows.Cast<DataRow>().Where(x => x.RowState != DataRowState.Deleted && x["stt_rec"].ToString() == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).OrderBy(x => x["stt_rec0"])).ToArray();
							for (i = 0; i < arrDr.Length; i++)
							{
								DataRow row12 = arrDr[i];
								sLoai_vt = row12["loai_vt"].ToString().Trim();
								row12["ngay_ct"] = row2["ngay_ct"];
								row12["so_ct"] = row2["so_ct"];
								row12["ma_ct"] = StartUpTrans.Ma_ct;

								// When the voucher currency is the base currency, the
								// base-currency price, amount and tax are copied from their
								// foreign-currency columns so that the two sets agree.
								if (cbMa_nt.Text == StartUpTrans.M_ma_nt0)
								{
									row12["gia2"] = row12["gia_nt2"];
									row12["tien2"] = row12["tien_nt2"];
									row12["thue"] = row12["thue_nt"];
								}
                                row12["stt_rec0"] = string.Format(strFM_STT_REC0, i + 1);
							}
							DataRowView drPh = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
							// A blank catalog tax code resets isrecieve_mail to 0 on the header.
							if (drPh["ma_so_thue_dmkh"].ToString().Trim() == "")
							{
								drPh["isrecieve_mail"] = 0;
							}

							// sd_hddt_yn is re-derived from the book only when txtMa_qs has no
							// cached result row and a fresh search finds one.
							if (txtMa_qs.RowResult == null)
							{
								txtMa_qs.SearchInit();

								DataRow drmaqs = (DataRow)txtMa_qs.RowResult;
								if (drmaqs != null)
								{
									drPh["sd_hddt_yn"] = GetSd_hddt_yn(drmaqs["is_hddt"]);
								}
							}

							// CanBangTien runs only when manual amount editing is off and the
							// exchange rate is non-zero. PhanBoThueInCT then spreads tax into the
							// detail rows.
							var dTyGia = ParseDecimal(row2["ty_gia"], 0);
							if (ChkSuaTien.IsChecked == false && dTyGia != 0)
							{
								CanBangTien();
							}

							PhanBoThueInCT();
	
							// AcceptChanges on both tables commits the edits made above. Rows
							// marked Deleted are removed and every remaining row reads as
							// Unchanged before the copies are taken for saving.
							StartUpTrans.DsTrans.Tables[0].AcceptChanges();
							StartUpTrans.DsTrans.Tables[1].AcceptChanges();
						}
						#endregion Cap nhat bảng

						// UpdateKM runs for both save modes, before the database write.
						UpdateKM();

						#region Update master data
						// The header is saved from a one-row clone, so status, ten_kh_ph and
						// ten_kh changes affect only the copy and not row2. ten_kh_ph keeps the
						// original name, and ten_kh is replaced by ten_kh_thue when that is
						// filled.
						DataTable dt = StartUpTrans.DsTrans.Tables[0].Clone();
						dt.Rows.Add(row2.Row.ItemArray);
						if (IsSequenceSave == false)// Luu chung tu // Update du lieu trong bang ph
						{
							dt.Rows[0]["status"] = 0;
						}
						dt.Rows[0]["ten_kh_ph"] = dt.Rows[0]["ten_kh"];
						if (dt.Rows[0]["ten_kh_thue"].ToString().Trim() != "")
						{
							dt.Rows[0]["ten_kh"] = dt.Rows[0]["ten_kh_thue"];
						}
						// The master row is written to the table named by DmctInfo["m_phdbf"],
						// keyed on stt_rec. On failure the method returns and the form stays in
						// edit mode.
						if (!SmVoucherLib.DataProvider.UpdateDataTable(StartupBase.SysObj
							, StartUpTrans.DmctInfo["m_phdbf"].ToString()
							, "stt_rec"
							, dt
							, "stt_rec;row_id"))
						{
							ExMessageBox.Show(1465, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }
						#endregion

						#region Update chi tiet
						DataTable dt1 = StartUpTrans.DsTrans.Tables[1].Clone();
						// In a normal save, so_ct is stamped onto the in-memory detail rows
						// themselves before their values are copied into dt1.
						foreach (DataRowView dr in StartUpTrans.DsTrans.Tables[1].DefaultView)
						{
							if (IsSequenceSave == false)// Luu chung tu // Update du lieu trong bang ph
							{
								dr.Row["so_ct"] = txtSo_ct.Text;
							}
							dt1.Rows.Add(dr.Row.ItemArray);
						}
						// All detail rows of this stt_rec are written to the table named by
						// DmctInfo["m_ctdbf"]. A failure returns before the inventory, numbering
						// and posting steps.
						if (!SmVoucherLib.DataProvider.UpdateCtTable(StartupBase.SysObj
							, StartUpTrans.DmctInfo["m_ctdbf"].ToString()
							, dt1
							, row2["stt_rec"].ToString()))
						{
							ExMessageBox.Show(1465, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
							return;
						}
						#region [Cap nhat Inventory]
						string 
							STRING_INVENTORY = "ct76inv";
						// Inventory rows are written only if table ct76inv exists and GetInvToSave
						// derives at least one row from the saved details. DmvtInv.Update runs
						// after the table write succeeds.
						if (Sql.Schema.IsExist(STRING_INVENTORY) == true)
						{
							var dtInv = TordaZo.DmvtInv.GetInvToSave(dt1);
							if (dtInv != null && dtInv.Rows.Count > 0)
							{
								if (!SmVoucherLib.DataProvider.UpdateCtTable(STRING_INVENTORY
									, dtInv
									, dt.DefaultView[0]["stt_rec"].ToString()))
								{
									ExMessageBox.Show(470, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
									return;
								}
								TordaZo.DmvtInv.Update(dtInv);
							}
						}
						#endregion
						#endregion

						#region CASE: INSERT MA_QS1 to ma_qs2
						if (!IsSequenceSave)
						{
							// When the base currency is not VND and the voucher is an e-invoice, a
							// positive ty_gia_hd is required. With M_RELEASED_FC "1" this applies
							// only to non-VND vouchers; with "0" it applies to any currency.
							if (!StartupBase.M_MA_NT0.Equals("VND") && StartUp.M_RELEASED_FC.Equals("1") && row2["sd_hddt_yn"].ToString().Trim() == "1" && !row2["ma_nt"].ToString().Trim().Equals("VND") ||
								!StartupBase.M_MA_NT0.Equals("VND") && StartUp.M_RELEASED_FC.Equals("0") && row2["sd_hddt_yn"].ToString().Trim() == "1")
							{
								decimal tyGiaHd = 0;
								decimal.TryParse(String.Format("{0}", row2["ty_gia_hd"]), out tyGiaHd);
								if (tyGiaHd <= 0)
								{
									ExMessageBox.Show(191104, "Chưa vào tỷ giá hóa đơn!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
									TabInfo.SelectedItem = tabHDDT;
                                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate() { txtTy_gia_hd.SelectAll(); txtTy_gia_hd.Focus(); }));
									bEndRun = true;
								}
							}
                            if (IsSequenceSave == false && bEndRun == false)
                            {
                                // CheckData runs after the rows are already written. Its results
                                // decide only whether numbering, posting and leaving edit mode
                                // happen. Edit uses the Update check kind; Add and Copy use the
                                // Add kind.
                                dsCheckData = StartUp.CheckData(
                                    currActionTask == SmDefine.ActionTask.Edit
                                        ? (int?) SmVoucherLib.Define.Check_Kind.Update
                                        : (int?) SmVoucherLib.Define.Check_Kind.Add);

                                dsCheckData.Tables[0].AcceptChanges();

                                if (dsCheckData.Tables.Count > 0)
                                {
                                    // Each result row carries a code in column 0, and for CT codes
                                    // a grid row index in column 1. The loop stops at the first
                                    // code that sets bEndRun, and each handled row is removed from
                                    // Tables[0].
                                    foreach (DataRowView drChk in dsCheckData.Tables[0].DefaultView)
                                    {
                                        if (bEndRun)
                                        {
                                            break;
                                        }
                                        string errorNum = drChk[0].ToString();

                                        switch (errorNum)
                                        {
                                            case "PH01":
                                                // For a duplicate number, M_trung_so "1" asks and
                                                // shows the last used number, and a No answer stops
                                                // the save. M_trung_so "2" always blocks. Any other
                                                // setting accepts the duplicate.
                                                if (StartUpTrans.M_trung_so.Equals("1"))
                                                {
                                                    if (
                                                        ExMessageBox.Show(1470, StartupBase.SysObj,
                                                            "Số chứng từ đã tồn tại, số cuối cùng là: [" + base.GetLastSoct(StartupBase.SysObj, txtMa_qs.Text).Trim() +
                                                            "]. Có lưu chứng từ này không?",
                                                            "Xac nhan nhap lieu", MessageBoxButton.YesNo,
                                                            MessageBoxImage.Question, MessageBoxResult.No) !=
                                                        MessageBoxResult.No)
                                                    {
                                                    }
                                                    else
                                                    {
                                                        txtSo_ct.SelectAll();
                                                        txtSo_ct.Focus();
                                                        bEndRun = true;
                                                    }
                                                }
                                                else if (StartUpTrans.M_trung_so.Equals("2"))
                                                {
                                                    if (IsQsHDDT)
                                                    {
                                                        ExMessageBox.Show(1479, "Số hóa đơn [" + txtSo_ct.Text.ToString().Trim() + "] của ký hiệu [" + row2["ma_qs"].ToString().Trim() + "] đã có!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                    }
                                                    else
                                                    {
                                                        ExMessageBox.Show(1475, StartupBase.SysObj, "Số chứng từ đã tồn tại!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                    }
                                                    txtSo_ct.SelectAll();
                                                    txtSo_ct.Focus();
                                                    bEndRun = true;
                                                }
                                                break;
                                            case "PH02":
                                                ExMessageBox.Show(1480, StartupBase.SysObj, "Tk có là tk tổng hợp, không lưu được!", "", MessageBoxButton.OK,
                                                    MessageBoxImage.Asterisk);
                                                bEndRun = true;
                                                txtMa_nx.IsFocus = true;
                                                break;
                                            case "PH04":
                                                // The PH04 duplicate rule comes from the chkso_ct
                                                // column of the txtMa_qs_pnf book. It defaults to
                                                // "0", meaning no action, when that lookup has no
                                                // row. "1" asks and "2" blocks.
                                                string isCheckSoCT = "0";
                                                if (txtMa_qs_pnf.RowResult != null)
                                                {
                                                    isCheckSoCT = txtMa_qs_pnf.RowResult["chkso_ct"].ToString().Trim();
                                                }
                                                if (isCheckSoCT.Equals("1"))
                                                {
                                                    if (
                                                        ExMessageBox.Show(1486,
                                                            "Có chứng từ trùng số. Số cuối cùng là: [" + base.GetLastSoct(StartupBase.SysObj, txtMa_qs_pnf.Text).Trim() +
                                                            "]. Có lưu chứng từ này không?",
                                                            MessageBoxButton.YesNo,
                                                            MessageBoxImage.Question, MessageBoxResult.No) !=
                                                        MessageBoxResult.No)
                                                    {
                                                    }
                                                    else
                                                    {
                                                        txtSo_ct_pnf.SelectAll();
                                                        txtSo_ct_pnf.Focus();
                                                        bEndRun = true;
                                                    }
                                                }
                                                else if (isCheckSoCT.Equals("2"))
                                                {
                                                    ExMessageBox.Show(1475, "Số chứng từ đã tồn tại!",
                                                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                    txtSo_ct_pnf.SelectAll();
                                                    txtSo_ct_pnf.Focus();
                                                    bEndRun = true;
                                                }
                                                break;

                                            case "PH05":
                                                // PH05 applies only to new vouchers when CheckData
                                                // returned a second table. Its first cell chooses
                                                // among three invoice-book faults, and case 3 reads
                                                // the status name from the fifth table.
                                                if (currActionTask != SmDefine.ActionTask.Edit && dsCheckData.Tables.Count > 1)
                                                {
                                                    int evl = Convert.ToInt32(dsCheckData.Tables[1].Rows[0][0]);

                                                    switch (evl)
                                                    {
                                                        case 1:
                                                            ExMessageBox.Show(3310, "Ngày bắt đầu sử dụng ký hiệu hóa đơn không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                            txtNgay_ct.Focus();
                                                            bEndRun = true;
                                                            break;

                                                        case 2:
                                                            ExMessageBox.Show(3316, "Quyền sử dụng ký hiệu hóa đơn không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                            txtMa_qs.IsFocus = true;
                                                            bEndRun = true;
                                                            break;

                                                        case 3:
                                                            // While IsCtrlF3 is set, an already-used number
                                                            // (case 3) and non-consecutive numbers (PH06) are
                                                            // tolerated. Otherwise a new number from GetNewSoct
                                                            // is proposed and the save stops.
                                                            if (!IsCtrlF3)
                                                            {
                                                                string note = (dsCheckData.Tables[4].Rows[0]["ten_tthd"].ToString().Trim()).ToLower();

                                                                ExMessageBox.Show(3321,
                                                                    "Số hóa đơn [" + txtSo_ct.Text.Trim() +
                                                                    "] của ký hiệu [" + txtMa_qs.Text.Trim() + "] đã [" + note + "]!",
                                                                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                                txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, txtMa_qs.Text);
                                                                bEndRun = true;
                                                            }
                                                            break;
                                                    }
                                                }
                                                break;
                                            case "PH06":
                                                if (!IsCtrlF3)
                                                {
                                                    ExMessageBox.Show(505, "Số hóa đơn không liên tục!", MessageBoxButton.OK,
                                                        MessageBoxImage.Asterisk);
                                                    bEndRun = true;
                                                    txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, txtMa_qs.Text);
                                                }
                                                break;

                                            case "CT01":
                                                // The CT codes point at a detail row through
                                                // drChk[1], and that cell gets focus. CT04 is
                                                // enforced only when M_AR_CK is 1.
                                                int rw1 = Convert.ToInt16(drChk[1]);

                                                ExMessageBox.Show(1485, StartupBase.SysObj, "Tk kho là tk tổng hợp, không lưu được!", "Ledger Suite", MessageBoxButton.OK,
                                                    MessageBoxImage.Asterisk);
                                                bEndRun = true;
                                                GrdCt.ActiveCell = ((DataRecord) GrdCt.Records[rw1]).Cells["tk_vt"];
                                                GrdCt.Focus();
                                                break;

                                            case "CT02":
                                                int rw2 = Convert.ToInt16(drChk[1]);

                                                ExMessageBox.Show(1490, StartupBase.SysObj, "Tk hbtl là tk tổng hợp, không lưu được!", "Ledger Suite", MessageBoxButton.OK,
                                                    MessageBoxImage.Asterisk);
                                                bEndRun = true;
                                                GrdCt.ActiveCell = ((DataRecord) GrdCt.Records[rw2]).Cells["tk_tl"];
                                                GrdCt.Focus();
                                                break;

                                            case "CT03":
                                                int rw3 = Convert.ToInt16(drChk[1]);

                                                ExMessageBox.Show(1495, StartupBase.SysObj, "Tk giá vốn là tk tổng hợp, không lưu được!", "Ledger Suite", MessageBoxButton.OK,
                                                    MessageBoxImage.Asterisk);
                                                bEndRun = true;
                                                GrdCt.ActiveCell = ((DataRecord) GrdCt.Records[rw3]).Cells["tk_gv"];
                                                GrdCt.Focus();
                                                break;
                                            case "CT04":
                                                int rw4 = Convert.ToInt16(drChk[1]);

                                                if (StartUp.M_AR_CK != 1)
                                                    break;

                                                ExMessageBox.Show(1500, StartupBase.SysObj, "Tk ck là tk tổng hợp, không lưu được!", "", MessageBoxButton.OK,
                                                    MessageBoxImage.Asterisk);
                                                bEndRun = true;
                                                GrdCt.ActiveCell = ((DataRecord) GrdCt.Records[rw4]).Cells["tk_ck"];
                                                GrdCt.Focus();
                                                break;

                                            case "CT05":
                                                int rw5 = Convert.ToInt16(drChk[1]);

                                                ExMessageBox.Show(1505, StartupBase.SysObj, "Tk cp km là tk tổng hợp, không lưu được!", "", MessageBoxButton.OK,
                                                    MessageBoxImage.Asterisk);
                                                bEndRun = true;
                                                GrdCt.ActiveCell = ((DataRecord) GrdCt.Records[rw5]).Cells["tk_km_i"];
                                                GrdCt.Focus();
                                                break;

                                            default:
                                                break;
                                        }
                                        dsCheckData.Tables[0].Rows.Remove(drChk.Row);
                                    }
                                }
                            }

							// For IsNd51 books the stored next number is advanced. In Edit mode
							// the book's date is also updated, using GetCurrentSo_ct on the book's
							// transform and the typed number.
							if (!bEndRun && IsNd51)
							{
								if (txtMa_qs.RowResult == null)
								{
									txtMa_qs.SearchInit();
								}

								UpdateNewSoCt(SmVoucherLib.FormTrans.SysO, txtMa_qs.Text);

								if (currActionTask == SmDefine.ActionTask.Edit && txtMa_qs.RowResult != null)
								{
									UpdateNewNgayCt(SmVoucherLib.FormTrans.SysO, txtMa_qs.Text, GetCurrentSo_ct(txtMa_qs.RowResult["transform"].ToString(), txtSo_ct.Text.Trim()));
								}
							}
						}
						#endregion

						if (! bEndRun)
						{

							// Only Add and Copy record the used numbers. The procedure name is
							// Process_Store[2] when that array has more than two entries,
							// otherwise SetSoct. It is called once for the invoice book and once
							// for the receipt book.
							if (currActionTask == SmDefine.ActionTask.Add || currActionTask == SmDefine.ActionTask.Copy)
							{
								string strSql1;
								if (StartUpTrans.Process_Store != null && StartUpTrans.Process_Store.Length > 2)
								{
									strSql1 = "EXEC  {0} @ma_qs, @so_ct";
									strSql = string.Format(strSql1, StartUpTrans.Process_Store[2]);
								}
								else
								{
									strSql1 = @"EXEC  {0} @ma_qs, @so_ct";
									strSql = string.Format(strSql1, "SetSoct");
								}
								SqlCommand cmdSoct = new SqlCommand(strSql);
								cmdSoct.Parameters.AddWithValue("@ma_qs", txtMa_qs.Text.Trim());
								cmdSoct.Parameters.AddWithValue("@so_ct", txtSo_ct.Text.Trim());
								Sql.ExcuteNonQuery(cmdSoct);

								SqlCommand cmdSoctPnf = new SqlCommand(strSql);
								cmdSoctPnf.Parameters.AddWithValue("@ma_qs", txtMa_qs_pnf.Text.Trim());
								cmdSoctPnf.Parameters.AddWithValue("@so_ct", txtSo_ct_pnf.Text.Trim());
								Sql.ExcuteNonQuery(cmdSoctPnf);
							}
								
							// stt_rec is captured before the thread starts. The later refresh then
							// runs only if the detail view still shows this voucher.
							string stt_rec = row2["stt_rec"].ToString();

							// Post runs on a new thread, and V_Nhan does not wait for it.
							// postStt_rec is set first for Post to read. In a normal save, the
							// du13 reload and stock refresh are marshalled back to the UI thread
							// with the dispatcher.
							ThreadStart startDelegate = delegate
							{
								postStt_rec = stt_rec;
								Post();
								if (!IsSequenceSave)
								{
									Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
																		   new Action(() =>
																		   {
																			   if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0 && stt_rec.Equals(StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString()))
																			   {
																				   loaddataDu13();
																				   UpdateTonKho();
																			   }
																		   }));
								}
							};
							new Thread(startDelegate).Start();
							if (IsSequenceSave == false)// Luu chung tu // Update du lieu trong bang ph
							{
								// The saved header is moved to the position GetiRow returns. A
								// copy is inserted and the old row removed. When moving down, the
								// insert goes at iRowtemp + 1 because removing the earlier row
								// shifts it back. For example, with iRow 2 and iRowtemp 5 the copy
								// lands at index 5.
								int iRowtemp = GetiRow(StartUpTrans.DsTrans.Tables[0], StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString());
								if (iRow != iRowtemp)
								{
									DataRow drDest = row2.Row;
									DataRow drnew = StartUpTrans.DsTrans.Tables[0].NewRow();
									drnew.ItemArray = drDest.ItemArray;
									if (iRow > iRowtemp)
									{
										StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(drnew, iRowtemp);
										StartUpTrans.DsTrans.Tables[0].AcceptChanges();
										StartUpTrans.DsTrans.Tables[0].Rows.Remove(drDest);
										StartUpTrans.DsTrans.Tables[0].AcceptChanges();
									}
									else
									{
										StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(drnew, iRowtemp + 1);
										StartUpTrans.DsTrans.Tables[0].AcceptChanges();
										StartUpTrans.DsTrans.Tables[0].Rows.Remove(drDest);
										StartUpTrans.DsTrans.Tables[0].AcceptChanges();
									}
									iRow = iRowtemp;
								}
								// A successful normal save switches the form to View and ends edit
								// mode. A sequence save leaves both unchanged.
								currActionTask = SmDefine.ActionTask.View;
								IsInEditMode.Value = false;
							}
						}
					}
				}
				#endregion
				// This is reached after a bEndRun stop or a completed save. Any return above, or
				// an exception, skips it.
				LoadButtonPhatHanh();
			}
			catch (Exception ex)
			{
				// Exceptions are logged through ErrorLog.CatchMessage. Because IsInEditMode is not
				// reset here, a failure before the final step leaves the form in edit mode.
				ErrorLog.CatchMessage(ex);	
			}
		} 
		
	}
}
