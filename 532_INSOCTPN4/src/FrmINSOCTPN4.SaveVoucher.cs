/*
 * V_Nhan is the save handler for the voucher being edited. Master data is the first row of
 * StartUp.DsTrans.Tables[0].DefaultView and detail data is the matching rows of Tables[1]. It
 * tidies master fields first, then runs a chain of master and detail checks. A failing check
 * either sets the flag b or returns at once, so the user sees only the first problem found. When
 * all checks pass, it writes a one-row copy of the master and a copy of the details through
 * DataProvider, plus any inventory rows. It then runs server-side checks from StartUp.CheckData,
 * saves document numbers, starts Post on a background thread and moves the master row to its
 * sorted position. When IsSequenceSave is set, most interactive checks and the renumbering are
 * skipped.
 */
using DalnoLio;
using SmDefine;
using SmErrorLib;
using LorlaNor;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using SmcbnvLib;
using ZalsaNex;
using SmReport4;
using SmVcLib4;
using InvtLib;
namespace INSOCTPN4
{
 public partial class FrmINSOCTPN4 : FormTrans
  {
      #region methods
      /// <summary>
      /// V_Nhan
      /// </summary>
      private void V_Nhan()
      {
          // Any exception from the steps below goes to ErrorLog.CatchMessage. Changes already made
          // to the DataSet or the database by then are not undone.
          try
          {
              // Saving only makes sense while editing, so outside edit mode nothing happens, not
              // even LoadButtonPhatHanh at the end.
              if (!IsInEditMode.Value) { return; }

              // The first row of the master default view is taken as the voucher being saved.
              // Every later read of Tables[0].DefaultView[0] refers to this same row.
              DataRowView rowCurrent = StartUp.DsTrans.Tables[0].DefaultView[0];
              // SearchInit refreshes the lookup behind txtMa_qs. When it finds no row,
              // StartUp.qsResult falls back to LandeVia.Func.GetInfo on the trimmed text.
              txtMa_qs.SearchInit();
              StartUp.qsResult = txtMa_qs.RowResult;
              if (StartUp.qsResult == null)
                  StartUp.qsResult = LandeVia.Func.GetInfo(txtMa_qs.Text.Trim());
              #region Gan Gia Tri Check
              // ngay_ct0 keeps only its date part, so a value carrying a time of day is stored as
              // midnight of the same day.
              if (!string.IsNullOrEmpty(rowCurrent["ngay_ct0"].ToString().Trim()))
                  rowCurrent["ngay_ct0"] = Convert.ToDateTime(rowCurrent["ngay_ct0"]).Date;

              // so_ct0 is right-aligned to the database field length by left-padding with spaces.
              // For a field length of 8, "123" becomes five spaces followed by "123".
              if (!string.IsNullOrEmpty(rowCurrent["so_ct0"].ToString().Trim()))
                  rowCurrent["so_ct0"] = rowCurrent["so_ct0"].ToString().Trim().PadLeft(DalnoLio.StartupBase.SysObj.GetDatabaseFieldLength("so_ct0"),
                      ' ');

              // Update ty_gia_hd
              setTy_gia_hd(rowCurrent["ma_nt"].ToString().Trim());
              //Update multy tax
              if (StartUp.M_MUTI_TAX_HDDT == "1")
              {
                  // In multi-tax mode the master tax code, rate and account are copied from the
                  // first visible detail row. With no detail rows the master keeps its current
                  // values.
                  if (StartUp.DsTrans.Tables[1].DefaultView.Count > 0)
                  {
                      rowCurrent["ma_thue"] = StartUp.DsTrans.Tables[1].DefaultView[0]["ma_thue_i"];
                      rowCurrent["thue_suat"] = StartUp.DsTrans.Tables[1].DefaultView[0]["thue_suati"];
                      rowCurrent["tk_thue_no"] = StartUp.DsTrans.Tables[1].DefaultView[0]["tk_thue_i"];
                  }
              }


              #endregion

              #region Check du lieu

              // Once b is true, every later check is skipped and the save block further down does
              // not run. Some unconditional steps in between still execute.
              bool b = false;
              // A sequence save bypasses the grid commit, the zero-amount prompt and all
              // field-by-field validation below.
              if (!IsSequenceSave)
              {
              // This commits a cell still being edited in GrdCt, so the detail rows read below
              // include the user's latest input.
              GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
              // When focus sits in an autocomplete box that belongs to a parent control, that
              // control's own lost-focus check must pass. If it fails, the save stops here without
              // a message from this method.
              if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
              {
                  var txt = Keyboard.FocusedElement as TextBoxAutoComplete;
                  if (txt.ParentControl != null)
                  {
                      if (!txt.ParentControl.CheckLostFocus()) return;
                  }
              }

              decimal t_hang = 0;
              // A t_tt_nt value that cannot be parsed leaves t_hang at 0, so it also triggers the
              // zero-amount question.
              decimal.TryParse(StartUp.DsTrans.Tables[0].DefaultView[0]["t_tt_nt"].ToString(), out t_hang);

              if (t_hang == 0)
              {
                  // The default answer is No, and answering No abandons the save.
                  if (ExMessageBox.Show(4454, "Hạch toán tiền = 0. Có lưu chứng từ này?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                  {
                      b = true;
                      return;
                  }
              }

                  #region checl valid data
                  // This nested chain stops at the first empty or invalid master field, shows its
                  // message and focuses that control. Fields after it are not checked.
                  if (string.IsNullOrEmpty(rowCurrent["ma_kh"].ToString()))
                  {
                      ExMessageBox.Show(1370, "Chưa vào mã khách hàng!", MessageBoxButton.OK, MessageBoxImage.Information);
                      txtMa_kh.IsFocus = true;
                      b = true;
                  }
                  else
                  {
                      if (string.IsNullOrEmpty(rowCurrent["ma_nx"].ToString()))
                      {
                          ExMessageBox.Show(1375, "Chưa vào mã nx (tk có)!", MessageBoxButton.OK, MessageBoxImage.Information);
                          txtMa_nx.IsFocus = true;
                          b = true;
                      }
                      else
                      {
                          if (string.IsNullOrEmpty(txtNgay_ct_pnf.Text.ToString()))
                          {
                              ExMessageBox.Show(2011, "Chưa vào ngày hạch toán phiếu nhập!", MessageBoxButton.OK, MessageBoxImage.Information);
                              txtNgay_ct_pnf.Focus();
                              b = true;
                          }
                          else if ((StartUp.M_NGAY_BAT_DAU != null && (!txtNgay_ct_pnf.IsValueValid || txtNgay_ct_pnf.dValue < StartUp.M_NGAY_BAT_DAU || txtNgay_ct_pnf.dValue > StartUp.M_NGAY_KET_THUC)))
                          {
                              ExMessageBox.Show(2022, "Ngày hạch toán phiếu nhập không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                              b = true;
                              txtNgay_ct_pnf.Focus();
                          }
                          else
                          {
                              // When M_ngay_lct is "1", txtngay_lct is required. Null, DBNull and
                              // the default DateTime all count as empty.
                              if (StartUp.M_ngay_lct.Equals("1") && (txtngay_lct.Value == null || txtngay_lct.Value == DBNull.Value || txtngay_lct.dValue == new DateTime()))
                              {
                                  ExMessageBox.Show(1026, "Chưa vào ngày lập phiếu nhập!", MessageBoxButton.OK, MessageBoxImage.Information);
                                  txtngay_lct.Focus();
                                  b = true;
                              }
                              else if (string.IsNullOrEmpty(txtMa_qs_pnf.Text.Trim()))
                              {
                                  ExMessageBox.Show(1888, "Chưa vào quyển chứng từ phiếu nhập!", MessageBoxButton.OK, MessageBoxImage.Information);
                                  txtMa_qs_pnf.IsFocus = true;
                                  b = true;
                              }
                          }
                      }
                  }
                  if (!b)
                  {
                      // The book in txtMa_qs_pnf is looked up again and must both resolve to a row
                      // and pass its lost-focus check.
                      txtMa_qs_pnf.SearchInit();
                      DataRow rowMa_qs_pnf = txtMa_qs_pnf.RowResult;
                      if (rowMa_qs_pnf == null || !txtMa_qs_pnf.CheckLostFocus())
                      {
                          ExMessageBox.Show(1891, "Quyển chứng từ phiếu nhập không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                          txtMa_qs_pnf.IsFocus = true;
                          b = true;
                      }
                  }
                  if (!b && string.IsNullOrEmpty(rowCurrent["so_ct_pnf"].ToString().Trim()))
                  {
                      ExMessageBox.Show(1385, "Chưa vào số chứng từ phiếu nhập!", MessageBoxButton.OK, MessageBoxImage.Information);
                      txtSo_ct_pnf.Focus();
                      b = true;
                  }

                  // Invoices flagged sd_hddt_yn = "1" need txtHt_tt. The first tab is selected so
                  // that the focused box is visible.
                  if (!b && StartUp.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"].ToString().Trim() == "1" &&
                      string.IsNullOrEmpty(txtHt_tt.Text.Trim()))
                  {
                      ExMessageBox.Show(2538, "Chưa nhập hình thức thanh toán!", MessageBoxButton.OK, MessageBoxImage.Information);
                      TabInfo.SelectedIndex = 0;
                      txtHt_tt.Text = txtHt_tt.Text.Trim();
                      txtHt_tt.Focus();
                      b = true;
                  }

                  // An empty txtNgay_ct is rejected here. Because b is then set, the short-circuit
                  // on the next condition keeps ToString from being called on a null Value.
                  if (!b && (txtNgay_ct.Value == null || txtNgay_ct.Value.ToString() == ""))
                  {
                      ExMessageBox.Show(3020, "Chưa vào ngày hóa đơn!", MessageBoxButton.OK, MessageBoxImage.Information);
                      txtNgay_ct.Focus();
                      b = true;
                  }
                  if (!b && txtNgay_ct.Value.ToString() != "")
                  {
                      if (!txtNgay_ct.IsValueValid)
                      {
                          ExMessageBox.Show(3024, "Ngày hóa đơn không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                          txtNgay_ct.Focus();
                          b = true;
                      }
                      // The invoice date passes the same optional range check as the receipt date
                      // above.
                      if (!b && (StartUp.M_NGAY_BAT_DAU != null && (!txtNgay_ct.IsValueValid || txtNgay_ct.dValue < StartUp.M_NGAY_BAT_DAU || txtNgay_ct.dValue > StartUp.M_NGAY_KET_THUC)))
                      {
                          ExMessageBox.Show(1024, "Ngày hóa đơn không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                          txtNgay_ct.Focus();
                          b = true;
                      }
                  }

                  if (!b)
                  {
                      // txtMa_qs is refreshed and validated again, because its RowResult is read
                      // below for is_hddt, mau_hd and so_seri.
                      txtMa_qs.SearchInit();
                      if (txtMa_qs.RowResult == null || !txtMa_qs.CheckLostFocus())
                      {
                          ExMessageBox.Show(3351, "Quyển sổ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                          txtMa_qs.IsFocus = true;
                          b = true;
                      }
                      if (!b)
                      {
                          // A book with is_hddt = 1 copies its template and series into the master
                          // and takes so_ct_hddt from txtSo_ct. Any other book clears all three
                          // fields.
                          if (Sys.Data.ToInt(txtMa_qs.RowResult["is_hddt"]) == 1)
                          {
                              rowCurrent["mau_hddt"] = txtMa_qs.RowResult["mau_hd"].ToString();
                              rowCurrent["so_seri_hddt"] = txtMa_qs.RowResult["so_seri"].ToString();
                              rowCurrent["so_ct_hddt"] = txtSo_ct.Text;
                          }
                          else
                          {
                              rowCurrent["mau_hddt"] = string.Empty;
                              rowCurrent["so_seri_hddt"] = string.Empty;
                              rowCurrent["so_ct_hddt"] = string.Empty;
                          }
                      }

                      // With txtxuly set to "2", a note longer than 126 characters blocks the
                      // save. Focus is posted at Background priority, so it takes effect after the
                      // tabHDDT switch has been processed.
                      if (!b && txtxuly.Text.Trim().Equals("2") && (txtghi_chu_hddt.Text.Trim().Length > 126))
                      {
                          ExMessageBox.Show(3355, "Nội dung thông tin thêm quá dài, chọn xử lý thêm vào chi tiết hóa đơn.", MessageBoxButton.OK, MessageBoxImage.Information);
                          TabInfo.SelectedItem = tabHDDT;
                          Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                          {
                              txtghi_chu_hddt.SelectAll();
                              txtghi_chu_hddt.Focus();
                          }));
                          b = true;
                      }

                      // setTy_gia_hd is called again after the book lookup, whether or not b is
                      // set.
                      setTy_gia_hd(rowCurrent["ma_nt"].ToString().Trim());

                      // The detail row limit applies only when tinh_trang_hddt is "0", "1", "8" or
                      // "9" and IsFastEinvoice accepts ma_dvcs. With M_LIMIT_HDDT_CT = 20, a
                      // voucher with 21 detail rows is refused.
                      if (!b && (new[] { "0", "1", "8", "9" }).Any(x => x == rowCurrent["tinh_trang_hddt"].ToString()))
                      {
                          if (IsFastEinvoice(rowCurrent["ma_dvcs"].ToString()))
                          {
                              int totalRows = StartUp.DsTrans.Tables[1].DefaultView.Count;
                              if (totalRows > StartUp.M_LIMIT_HDDT_CT)
                              {
                                  ExMessageBox.Show(3362, "Số dòng chi tiết hóa đơn không được lớn hơn khai báo!", MessageBoxButton.OK, MessageBoxImage.Information);
                                  b = true;
                              }
                          }
                      }

                      if (!b && string.IsNullOrEmpty(rowCurrent["so_ct"].ToString()))
                      {
                          ExMessageBox.Show(3331, "Chưa vào số hóa đơn!", MessageBoxButton.OK, MessageBoxImage.Information);
                          txtSo_ct.Focus();
                          b = true;
                      }
                  }
                  #endregion
              }

              if (!b)
              {
                  // The so_cmnd check runs for sequence saves too, and it switches to tabItemNote
                  // before focusing txtso_cmnd.
                  if (!LorlaNor.SysFunc.ValidateCmnd(StartUp.DsTrans.Tables[0].DefaultView[0]["so_cmnd"].ToString().Trim()))
                  {
                      ExMessageBox.Show(7568, "Số định danh/CCCD không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                      TabInfo.SelectedItem = tabItemNote;
                      txtso_cmnd.Text = txtso_cmnd.Text.Trim();
                      txtso_cmnd.Focus();
                      b = true;
                  }
              }

              // checkSpecialGoodsInfo runs even when b is already true. When it returns false, the
              // method stops without reaching LoadButtonPhatHanh.
              if (!checkSpecialGoodsInfo())
              {
                  return;
              }

              if (!b)
              {
              #region Update so_ct, ngay_ct va check du lieu Ct
              if (!IsSequenceSave)
              {
                  // A voucher with no visible detail rows cannot be saved.
                  if (StartUp.DsTrans.Tables[1].DefaultView.Count == 0)
                  {
                      ExMessageBox.Show(1390, "Chưa vào chi tiết vật tư, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Information);
                      GrdCt.Focus();
                      return;
                  }
                  // This takes a snapshot of the live detail rows that belong to the current
                  // stt_rec. Detached and Deleted rows are dropped, and the rest are ordered by
                  // their current stt_rec0 text.
                  DataRowView[] tmpView = new DataView(StartUp.DsTrans.Tables[1]).Cast<DataRowView>().Where(
                      x =>{
                            if (x.Row.RowState == DataRowState.Detached || x.Row.RowState == DataRowState.Deleted)
                                return false;
                            return x["stt_rec"].ToString().Trim() ==
                           StartUp.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                      }
                      
                      ).OrderBy(x => x["stt_rec0"].ToString()).ToArray();
                  #region Update Stt_rec0
                  if (tmpView.Length > 0)
                  {
                      for (int i = 0; i < tmpView.Length; i++)
                      {
                          DataRowView rowDetail = tmpView[i];
                          // Rows are renumbered densely from 1 with M_FORMAT_STT_REC0. The third
                          // row in the snapshot gets that format applied to 3, whatever its old
                          // number was.
                          rowDetail["stt_rec0"] = string.Format(Sys.Var.M_FORMAT_STT_REC0,
                              i + 1);
                          #region Valid check
                          // loai_vt selects which detail fields are editable. Each required-field
                          // check below is enforced only when StartUp.IsReadOnlyByType reports
                          // that field as editable for this loai_vt.
                          string loai_vt = rowDetail["loai_vt"].ToString().Trim();
                          if (string.IsNullOrEmpty(rowDetail["ma_vt"].ToString()))
                          {
                              ExMessageBox.Show(1390, "Chưa vào chi tiết vật tư, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Information);
                              // The error cell is chosen by index i in GrdCt.Records, so the check
                              // relies on the grid records being in the same order as tmpView.
                              GrdCt.ActiveCell = ((GrdCt.Records[i]) as DataRecord).Cells["ma_vt"];
                              GrdCt.Focus();
                              return;
                          }
                          if (string.IsNullOrEmpty(rowDetail["ma_kho_i"].ToString()))
                          {
                              if (!StartUp.IsReadOnlyByType("ma_kho_i", loai_vt))
                              {
                                  ExMessageBox.Show(1395, "Chưa vào chi tiết vật tư, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Information);
                                  GrdCt.ActiveCell = ((GrdCt.Records[i]) as DataRecord).Cells["ma_kho_i"];
                                  GrdCt.Focus();
                                  return;
                              }
                          }
                          // tk_vt is required only for rows with vt_ton_kho = "1".
                          if (string.IsNullOrEmpty(rowDetail["tk_vt"].ToString().Trim()) &&
                              (rowDetail["vt_ton_kho"].ToString().Equals("1")))
                          {
                              if (!StartUp.IsReadOnlyByType("tk_vt", loai_vt))
                              {
                                  ExMessageBox.Show(1400, "Chưa vào tk kho!", MessageBoxButton.OK, MessageBoxImage.Information);
                                  GrdCt.ActiveCell = ((GrdCt.Records[i]) as DataRecord).Cells["tk_vt"];
                                  GrdCt.Focus();
                                  return;
                              }
                          }
                          // tk_tl is required only when IsHtDt accepts the row's km_ck.
                          if (IsHtDt(rowDetail["km_ck"].ToString().Trim()) && string.IsNullOrEmpty(rowDetail["tk_tl"].ToString().Trim()))
                          {
                              if (!StartUp.IsReadOnlyByType("tk_tl", loai_vt))
                              {
                                  ExMessageBox.Show(1410, "Chưa vào tk hbtl!", MessageBoxButton.OK, MessageBoxImage.Information);
                                  GrdCt.ActiveCell = ((GrdCt.Records[i]) as DataRecord).Cells["tk_tl"];
                                  GrdCt.Focus();
                                  return;
                              }
                          }
                          // tk_gv, like tk_vt, is required only for rows with vt_ton_kho = "1".
                          if (string.IsNullOrEmpty(rowDetail["tk_gv"].ToString().Trim()) &&
                              rowDetail["vt_ton_kho"].ToString().Equals("1"))
                          {
                              if (!StartUp.IsReadOnlyByType("tk_gv", loai_vt))
                              {
                                  ExMessageBox.Show(1420, "Chưa vào tk giá vốn!", MessageBoxButton.OK, MessageBoxImage.Information);
                                  GrdCt.ActiveCell = ((GrdCt.Records[i]) as DataRecord).Cells["tk_gv"];
                                  GrdCt.Focus();
                                  return;
                              }
                          }

                          // UpdateCkInfo changes the row before the tk_km_i check. Those changes
                          // stay in place even if a later check in this loop returns.
                          UpdateCkInfo(rowDetail);

                          if (string.IsNullOrEmpty(rowDetail["tk_km_i"].ToString().Trim()))
                          {
                              if (!StartUp.IsReadOnlyByType("tk_km_i", loai_vt))
                              {
                                  // tk_km_i is demanded only when M_KM_CK is 1 and IsHtKm accepts
                                  // the row's km_ck.
                                  if (StartUp.M_KM_CK == 1 && IsHtKm(rowDetail["km_ck"].ToString().Trim()))
                                  {
                                      ExMessageBox.Show(1440, "Chưa vào tk cp km!", MessageBoxButton.OK, MessageBoxImage.Information);
                                      GrdCt.ActiveCell = ((GrdCt.Records[i]) as DataRecord).Cells["tk_km_i"];
                                      GrdCt.Focus();
                                      return;
                                  }
                              }
                          }
                          // For items whose gia_ton makes GiaVT.IsNTXT true, a zero so_luong is
                          // refused. Grid focus is posted at Background priority so the ActiveCell
                          // change applies first.
                          if (GiaVT.IsNTXT(rowDetail["gia_ton"]))
                          {
                              if (Sys.Data.ToDec(rowDetail["so_luong"]) == 0)
                              {
                                  ExMessageBox.Show(1445, "Vật tư tính tồn kho theo phương pháp NTXT không được nhập số lượng = 0!", MessageBoxButton.OK, MessageBoxImage.Information);
                                  GrdCt.ActiveCell = ((GrdCt.Records[i]) as DataRecord).Cells["so_luong"];
                                  Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                                  {
                                      GrdCt.Focus();
                                  }));
                                  return;
                              }
                          }
                          String km_ck = rowDetail["km_ck"].ToString().Trim();
                          String ma_loai = rowDetail["ma_loai"].ToString().Trim();
                          // In multi-tax mode, each row needs ma_thue_i and tk_thue_i, except rows
                          // with ma_loai "90" or km_ck "1" or "2".
                          if (StartUp.M_MUTI_TAX_HDDT == "1")
                          {
                              if (!(ma_loai == "90" || km_ck == "1" || km_ck == "2"))
                              {
                                  if (string.IsNullOrEmpty(rowDetail["ma_thue_i"].ToString().Trim()) && rowDetail["ma_loai"].ToString().Trim() != "90")
                                  {
                                      ExMessageBox.Show(784, "Chưa vào mã thuế suất!", MessageBoxButton.OK, MessageBoxImage.Information);
                                      GrdCt.ActiveCell = ((GrdCt.Records[i]) as DataRecord).Cells["ma_thue_i"];
                                      Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                                      {
                                          GrdCt.Focus();
                                      }));
                                      return;
                                  }
                                  if (string.IsNullOrEmpty(rowDetail["tk_thue_i"].ToString().Trim()) && rowDetail["ma_loai"].ToString().Trim() != "90")
                                  {
                                      ExMessageBox.Show(785, "Chưa vào tk thuế!", MessageBoxButton.OK, MessageBoxImage.Information);
                                      GrdCt.ActiveCell = ((GrdCt.Records[i]) as DataRecord).Cells["tk_thue_i"];
                                      Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                                      {
                                          GrdCt.Focus();
                                      }));
                                      return;
                                  }
                              }
                          }
                          else if (StartUp.DsTrans.Tables[1].Rows.Cast<DataRow>().Where(x => x.RowState != DataRowState.Deleted && x.RowState != DataRowState.Detached && x["stt_rec"].ToString() == StartUp.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).Any(x => x["km_ck"].ToString() == "3" || x["km_ck"].ToString() == "4" || x["km_ck"].ToString() == "0") && StartUp.DsTrans.Tables[0].DefaultView[0]["ma_thue"].ToString().Trim() == "")
                          {
                              // In single-tax mode the master ma_thue is required once any live
                              // detail row has km_ck "3", "4" or "0". The test does not depend on
                              // i, so the first loop pass already decides it.
                              ExMessageBox.Show(784, "ChÆ°a vÃ\u00A0o mÃ£ thuáº¿ suáº¥t!", MessageBoxButton.OK, MessageBoxImage.Information);
                              txtMa_thue.IsFocus = true;
                              return;
                          }
                          #endregion
                      }
                  }
                  #endregion

              // When M_MST_CHECK is not "0", incomplete customer data in the customer lookup can
              // open the customer info form. The lookup counts as incomplete when it lacks
              // ma_so_thue, dia_chi or ten_kh, or lacks e_mail_hddt for an e-invoice.
              if (!StartUp.M_MST_CHECK.Equals("0"))
              {
                  //neu mst != 0 thi check thong tin khach hang
                  if (txtMa_kh.RowResult == null)
                      txtMa_kh.SearchInit();
                  if ((txtMa_kh.RowResult != null &&
                       (string.IsNullOrEmpty(txtMa_kh.RowResult["ma_so_thue"].ToString().Trim()) ||
                        string.IsNullOrEmpty(txtMa_kh.RowResult["dia_chi"].ToString().Trim()) ||
                        string.IsNullOrEmpty(txtMa_kh.RowResult["ten_kh"].ToString().Trim())
                        ||
                        (rowCurrent["sd_hddt_yn"].ToString().Trim() == "1" && string.IsNullOrEmpty(txtMa_kh.RowResult["e_mail_hddt"].ToString().Trim()))
                       ))
                  )
                  {
                      // The form is needed when the voucher row itself is missing ma_so_thue,
                      // dia_chi or ten_kh_thue. The e-mail branch below can still change this
                      // decision.
                      bool isAddKhinfo = false;
                      if (string.IsNullOrEmpty(rowCurrent["ma_so_thue"].ToString().Trim()) ||
                              string.IsNullOrEmpty(rowCurrent["dia_chi"].ToString().Trim()) ||
                              string.IsNullOrEmpty(rowCurrent["ten_kh_thue"].ToString().Trim())
                      )
                          isAddKhinfo = true;
                      if (rowCurrent["sd_hddt_yn"].ToString().Trim() == "1" && rowCurrent["ma_so_thue_dmkh"].ToString().Trim() != "")
                      {
                          #region getKhinfoDmkh
                          if (rowCurrent["e_mail_hddt_dmkh"].ToString().Trim() == "" && rowCurrent["e_mail_hddt"].ToString().Trim() == "")
                          {
                              // With isrecieve_mail not "1", an empty CheckKhHddt result forces
                              // the form and shows message 7210. With isrecieve_mail "1", the form
                              // is suppressed even if a field above was missing.
                              if (rowCurrent["isrecieve_mail"].ToString().Trim() != "1")
                              {
                                  DataSet ds = CheckKhHddt(rowCurrent["ma_kh"].ToString().Trim());
                                  if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                                  {
                                      isAddKhinfo = true;
                                      ExMessageBox.Show(7210, "Chưa vào thư điện tử!", MessageBoxButton.OK, MessageBoxImage.Information);
                                  }
                              }
                              else
                                  isAddKhinfo = false;

                          }
                          #endregion
                      }
                      // Deleting, or a voucher marked sua_kh_thue = "1", never opens the form.
                      // Cancelling the form, where ShowFrmKHInfo returns false, blocks the save.
                      if (currActionTask == ActionTask.Delete || rowCurrent["sua_kh_thue"].ToString().Trim()=="1") isAddKhinfo = false;
                      if (isAddKhinfo)
                          b = !ShowFrmKHInfo();


                  }
              }
              string s_ma_hd = "", s_so_seri = "", s_ngay_ct = "", s_mst="";
              // For input-tax vouchers (thue_dau_vao = "1") with M_CHK_HD_VAO nonzero, the invoice
              // number, series, date and supplier tax code are checked for an existing duplicate.
              // A value of 2 blocks the save; any other nonzero value only warns.
              if (rowCurrent.Row["thue_dau_vao"].ToString().Trim().Equals("1"))
              {
                  if (StartUp.M_CHK_HD_VAO != 0)
                  {

                      s_ma_hd = rowCurrent.Row["so_ct0"].ToString().Trim();
                      s_so_seri = rowCurrent.Row["so_seri0"].ToString().Trim();
                      // The short date string is padded to 10 characters, cut to 10, then trimmed.
                      // An 8-character date comes back unchanged and a 12-character one is cut to
                      // its first 10.
                      s_ngay_ct = !string.IsNullOrEmpty(rowCurrent.Row["ngay_ct0"].ToString().Trim()) ? Convert.ToDateTime(rowCurrent.Row["ngay_ct0"].ToString().Trim()).Date.ToShortDateString().PadRight(10).Substring(0, 10).Trim() : "";
                      s_mst = rowCurrent.Row["ma_so_thue_dmkh"].ToString().Trim();
                      // No duplicate is reported when ngay_ct0 is empty, even if CheckExistHDVao
                      // returns true.
                      if (StartUp.CheckExistHDVao(StartUp.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString(), s_ma_hd,
                          s_so_seri, s_ngay_ct, s_mst) && !string.IsNullOrEmpty(s_ngay_ct))
                      {
                          ExMessageBox.Show(440,
                              string.Format("Hoá đơn số [{0}], ký hiệu [{1}], ngày [{2}], MST [{3}] đã tồn tại!", s_ma_hd, s_so_seri, s_ngay_ct, s_mst),
                              MessageBoxButton.OK, MessageBoxImage.Information);
                          if (StartUp.M_CHK_HD_VAO == 2)
                              return;
                      }
                  }
              }
              //Update Vat2Post
              UpdateVAT2Post();

              // A nonempty tax code that fails the checksum is handled by M_MST_CHECK. "1" only
              // warns, "2" blocks the save, and "0" or any other value lets it through silently.
              if (!b && !LorlaNor.SysFunc.CheckSumMaSoThue(rowCurrent["ma_so_thue"].ToString().Trim()) && !string.IsNullOrEmpty(rowCurrent["ma_so_thue"].ToString().Trim()))
              {
                  switch (StartUp.M_MST_CHECK)
                  {
                      case "0":
                          break;
                      case "1":
                          ExMessageBox.Show(335, "Mã số thuế không hợp lệ!", MessageBoxButton.OK,
                          MessageBoxImage.Information);
                          break;
                      case "2":
                          ExMessageBox.Show(340, "Mã số thuế không hợp lệ, không lưu được!", MessageBoxButton.OK,
                          MessageBoxImage.Information);
                          b = true;
                          break;
                  }
              }

              #region Check dữ liệu cho phần hóa đơn điện tử

              // E-invoice checks run only when e-invoicing is enabled globally, the voucher has
              // sd_hddt_yn = "1" and a customer is entered.
              if (!b && DalnoLio.Sys.Option.M_SD_HDDT.Equals("1") && StartUp.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"].ToString() == "1" && StartUp.DsTrans.Tables[0].DefaultView[0]["ma_kh"].ToString() != string.Empty)
              {
                  // For NCC_DV_HDDT values other than "1", "3", "4" and "5", the customer must
                  // already be registered for e-invoices through CheckKhHddt.
                  if (StartUp.NCC_DV_HDDT != "4" && StartUp.NCC_DV_HDDT != "3" && StartUp.NCC_DV_HDDT != "5" && StartUp.NCC_DV_HDDT != "1")
                  {
                      DataSet ds = CheckKhHddt(StartUp.DsTrans.Tables[0].DefaultView[0]["ma_kh"].ToString().Trim());
                      if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                      {
                          ExMessageBox.Show(3425,
                          "Khách hàng [" + StartUp.DsTrans.Tables[0].DefaultView[0]["ten_kh"].ToString().Trim() + "] chưa cập nhật khách hàng hóa đơn điện tử!",
                          MessageBoxButton.OK, MessageBoxImage.Information);
                          txtMa_kh.IsFocus = true;
                          b = true;
                      }
                  }

                  // stt_rec_hdb is read from the first visible detail row. Characters 2 to 4 of it
                  // are passed as the series, so "XABCY" yields "ABC".
                  string m_stt_rec_hdb = StartUp.DsTrans.Tables[1].DefaultView[0]["stt_rec_hdb"].ToString();
                  if (!string.IsNullOrEmpty(StartUp.DsTrans.Tables[1].DefaultView[0]["stt_rec_hdb"].ToString()))
                  {
                      string so_seri_hdb =
                      StartUp.DsTrans.Tables[1].DefaultView[0]["stt_rec_hdb"].ToString().Substring(1, 3);

                      if (m_stt_rec_hdb.ToString().Trim() != string.Empty)
                      {
                          // When CheckCusCodeF5 reports that the linked invoice's customer differs
                          // from txtMa_kh, the save is blocked and Button_Click is invoked with
                          // null arguments.
                          if (!b && !LorlaNor.SysFunc.CheckCusCodeF5(so_seri_hdb, m_stt_rec_hdb, txtMa_kh.Text.Trim())) //Từ khóa Tìm khách hàng cũ
                          {
                              ExMessageBox.Show(3429, "Chứng từ sử dụng hóa đơn điện tử. Mã khách hàng của hóa đơn phải trùng với chứng từ!", MessageBoxButton.OK, MessageBoxImage.Information);
                              b = true;
                              Button_Click(null, null);
                          }
                      }
                  }
              }
              #endregion
              #region Check dữ liệu cho phần thuế TCTD, TQ
              // In multi-tax mode the master debit tax account is not checked, because each detail
              // row's tk_thue_i was already required above.
              if (StartUp.M_MUTI_TAX_HDDT != "1")
              {
                  if (!b && txtTk_thue_no.Text == "")
                  {
                      ExMessageBox.Show(725, "Chưa vào tk thuế!", MessageBoxButton.OK, MessageBoxImage.Information);
                      b = true;
                      txtTk_thue_no.IsFocus = true;
                  }
                  if (!b && !txtTk_thue_no.CheckLostFocus())
                  {
                      ExMessageBox.Show(730, "Tk thuế không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                      b = true;
                      txtTk_thue_no.IsFocus = true;
                  }
              }
              // The credit tax account is required and validated in both tax modes.
              if (!b && txtTk_thue_co.Text == "")
              {
                  ExMessageBox.Show(735, "Chưa vào tk thuế!", MessageBoxButton.OK, MessageBoxImage.Information);
                  b = true;
                  txtMa_thue.IsFocus = true;
              }
              if (!b && !txtTk_thue_co.CheckLostFocus())
              {
                  ExMessageBox.Show(740, "Tk thuế không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                  b = true;
                  txtTk_thue_co.IsFocus = true;
              }
              #endregion
              }
              #endregion
              #endregion
              // An invalid comNhacviec stops the save without setting b, and this return also
              // skips LoadButtonPhatHanh.
              if (!b && !comNhacviec.CheckValid())
                  return;
              if (!b)
              {
              // Normalisation before writing is skipped for sequence saves.
              if (!IsSequenceSave)
              {
                  #region Update Stt_rec, Row_id Dtbase, xlyck_tl
                  // An empty ma_gd defaults to the ma_gd in StartUp.DmctInfo.
                  if (string.IsNullOrEmpty(rowCurrent["ma_gd"].ToString()))
                      rowCurrent["ma_gd"] = StartUp.DmctInfo["ma_gd"];
                  string stt_rec0Format = DalnoLio.StartupBase.SysObj.GetSysVar("M_FORMAT_stt_rec0").ToString();
                  // A second renumbering pass works over all non-deleted details of this stt_rec,
                  // using the M_FORMAT_stt_rec0 system variable. It also copies the master ngay_ct
                  // and so_ct and the current Ma_ct into every row.
                  DataRow[] tmpRows = StartUp.DsTrans.Tables[1].Rows.Cast<DataRow>()
                      .Where(
                          x => {
                              if (x.RowState == DataRowState.Deleted)
                                  return false;

                              return x["stt_rec"].ToString() == StartUp.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                            }
                           ).OrderBy(x => x["stt_rec0"]).ToArray();
                  for (int i = 0; i < tmpRows.Length; i++)
                  {
                      tmpRows[i]["ngay_ct"] = rowCurrent["ngay_ct"];
                      tmpRows[i]["so_ct"] = rowCurrent["so_ct"];
                      tmpRows[i]["ma_ct"] = DalnoLio.StartupBase.Ma_ct;
                      // When the voucher currency equals the base currency M_MA_NT0, gia2 is
                      // overwritten with gia_nt2.
                      if (cbMa_nt.Text == DalnoLio.StartupBase.M_MA_NT0)
                          tmpRows[i]["gia2"] = tmpRows[i]["gia_nt2"];
                      tmpRows[i]["stt_rec0"] = string.Format(stt_rec0Format, i + 1);
                  }

                  DataRowView oRowMaster = StartUp.DsTrans.Tables[0].DefaultView[0];
                  // Without a customer tax code in ma_so_thue_dmkh, isrecieve_mail is reset to 0.
                  if (oRowMaster["ma_so_thue_dmkh"].ToString().Trim() == "")
                      oRowMaster["isrecieve_mail"] = 0;
                  // sd_hddt_yn is derived from the book's is_hddt only when no book row was
                  // cached. The lookup is repeated here to get that row.
                  if (txtMa_qs.RowResult == null)
                  {
                      txtMa_qs.SearchInit();
                      DataRow rowResultTxtMa_qs = txtMa_qs.RowResult;
                      if (rowResultTxtMa_qs != null)
                          oRowMaster["sd_hddt_yn"] = GetSd_hddt_yn(rowResultTxtMa_qs["is_hddt"]);
                  }

                  decimal tg = Sys.Data.ToDec(rowCurrent["ty_gia"]);
                  // CanBangTien runs only when ChkSuaTien is unchecked and the exchange rate is
                  // nonzero.
                  if (ChkSuaTien.IsChecked == false && tg != 0)
                  {
                      CanBangTien();

                  }
                  PhanBoThueInCT();
                  // AcceptChanges marks both tables Unchanged, and rows marked Deleted are removed
                  // from Tables[1] at this point.
                  StartUp.DsTrans.Tables[0].AcceptChanges();
                  StartUp.DsTrans.Tables[1].AcceptChanges();
                  #endregion
              }
              // UpdateKM runs for sequence saves as well.
              UpdateKM();
              // The master is written from a one-row clone, so the status and ten_kh changes below
              // do not touch the row bound to the form.
              DataTable dtMaster = StartUp.DsTrans.Tables[0].Clone();
              dtMaster.Rows.Add(rowCurrent.Row.ItemArray);
              if (!IsSequenceSave)
              {
                  dtMaster.Rows[0]["status"] = 0;
              }

              // ten_kh_ph keeps the original ten_kh. ten_kh is then replaced by ten_kh_thue in the
              // written copy whenever ten_kh_thue is filled.
              dtMaster.Rows[0]["ten_kh_ph"] = dtMaster.Rows[0]["ten_kh"];
              if (dtMaster.Rows[0]["ten_kh_thue"].ToString().Trim() != "")
                  dtMaster.Rows[0]["ten_kh"] = dtMaster.Rows[0]["ten_kh_thue"];

              // The copy is written to the table named by m_phdbf, keyed by stt_rec. On failure
              // the method returns while still in edit mode.
              if (!DataProvider.UpdateDataTable(StartUp.DmctInfo["m_phdbf"].ToString(), "stt_rec",
                   dtMaster, "stt_rec;row_id"))
              {
                  ExMessageBox.Show(1465, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Information);
                  return;
              }
              DataTable dt = null;
              // All rows of this stt_rec are copied. CopyToDataTable throws on an empty sequence,
              // so an empty clone of the detail table is used instead.
              DataRow[] tmpRowArray = StartUp.DsTrans.Tables[1].Rows.Cast<DataRow>()
                 .Where(
                     x => x["stt_rec"].ToString() == StartUp.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()
                     ).ToArray();
              if (tmpRowArray.Count() == 0)
                  dt = StartUp.DsTrans.Tables[1].Clone();
              else
                  dt = tmpRowArray.CopyToDataTable();
              // Only the copy being written receives txtSo_ct as so_ct.
              foreach (DataRowView rowView in dt.AsDataView())
              {
                  if (!IsSequenceSave)
                      rowView.Row["so_ct"] = txtSo_ct.Text;
              }
              // The details go to the table named by m_ctdbf for this stt_rec. A failure returns
              // after the master has already been written.
              if (!DataProvider.UpdateCtTable(StartUp.DmctInfo["m_ctdbf"].ToString(), dt, rowCurrent["stt_rec"].ToString()))
              {
                  ExMessageBox.Show(1465, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Information);
                  return;
              }

              //update data to InvtDb
              DataTable dtInv = SeldaVia.DmvtInv.GetInvToSave(dt);
              if (dtInv != null && dtInv.Rows.Count > 0)
              {
                  if (!DataProvider.UpdateCtTable("ct76inv", dtInv, dtMaster.DefaultView[0]["stt_rec"].ToString()))
                  {
                      ExMessageBox.Show(745, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Information);
                      return;
                  }
                  SeldaVia.DmvtInv.Update(dtInv);
              }

              #region Kiem Tra du lieu
              if (!IsSequenceSave)
              {
                  // For a non-VND base currency, an invoice exchange rate above zero is required
                  // on e-invoices. When M_RELEASED_FC is "1" this applies only if the voucher
                  // currency is not VND; when it is "0" it always applies.
                  if ((!StartUp.M_MA_NT0.Equals("VND") && StartUp.M_RELEASED_FC.Equals("1") && (rowCurrent["sd_hddt_yn"].ToString().Trim() == "1") && !rowCurrent["ma_nt"].ToString().Trim().Equals("VND")) || (!StartUp.M_MA_NT0.Equals("VND") && StartUp.M_RELEASED_FC.Equals("0") && (rowCurrent["sd_hddt_yn"].ToString().Trim() == "1")))
                  {
                      decimal ty_gia_hd = 0;
                      decimal.TryParse(StartUp.DsTrans.Tables[0].DefaultView[0]["ty_gia_hd"].ToString(), out ty_gia_hd);
                      if (ty_gia_hd <= 0)
                      {
                          ExMessageBox.Show(191104, "Chưa vào tỷ giá hóa đơn!", MessageBoxButton.OK, MessageBoxImage.Information);
                          TabInfo.SelectedItem = tabHDDT;
                          Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                            {
                                txtTy_gia_hd.SelectAll();
                                txtTy_gia_hd.Focus();
                            }));
                          b = true;
                      }
                  }

                  if (!IsSequenceSave)
                  {
                      if (!b)
                      {
                      // CheckData is called with 0 when deleting and 1 otherwise. It runs after
                      // the rows are written, so any failure here leaves the record stored but
                      // skips number saving, posting and leaving edit mode.
                      dsCheckData = StartUp.CheckData((currActionTask == ActionTask.Delete) ? 0 : 1);
                      if (dsCheckData.Tables.Count > 0)
                      {
                          // Each result row carries a check code in column 0. For CT codes, column
                          // 1 holds the index of the offending grid record. The loop stops at the
                          // first check that sets b.
                          foreach (DataRowView rowCheckData in dsCheckData.Tables[0].DefaultView)
                          {
                              if (b)
                                  break;
                              switch (rowCheckData[0].ToString())
                              {
                                  case "PH01":
                                      // For a duplicate invoice number, M_trung_so "1" asks the
                                      // user with No as the default, "2" refuses, and other values
                                      // let it pass.
                                      if (StartUp.M_trung_so.Equals("1"))
                                      {
                                          if (ExMessageBox.Show(1470, "Số chứng từ đã tồn tại, số cuối cùng là: [" + LandeVia.Soct.GetLastSoct(txtMa_qs.Text) + "]. Có lưu chứng từ này không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                                          {
                                              txtSo_ct.SelectAll();
                                              txtSo_ct.Focus();
                                              b = true;
                                          }
                                      }
                                      else if (StartUp.M_trung_so.Equals("2"))
                                      {
                                          ExMessageBox.Show(1479, "Số hóa đơn [" + txtSo_ct.Text.ToString().Trim() + "] của ký hiệu [" + StartUp.DsTrans.Tables[0].DefaultView[0]["ma_qs"].ToString().Trim() + "] đã có!", MessageBoxButton.OK, MessageBoxImage.Information);
                                          txtSo_ct.SelectAll();
                                          txtSo_ct.Focus();
                                          b = true;
                                      }
                                      break;
                                  case "PH02":
                                      ExMessageBox.Show(1480, "Tk có là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Information);
                                      b = true;
                                      txtMa_nx.IsFocus = true;
                                      break;
                                  case "PH03":
                                      ExMessageBox.Show(3480, "Tk có không có trong dmtk hoặc tk không còn sử dụng!", MessageBoxButton.OK, MessageBoxImage.Information);
                                      b = true;
                                      txtMa_nx.IsFocus = true;
                                      break;
                                  case "PH04":
                                      // The duplicate receipt number rule comes from the receipt
                                      // book's chkso_ct. "1" asks, "2" refuses, and the rule
                                      // defaults to "0" when no book row is cached.
                                      string Check_So_ct = "0";
                                      if (txtMa_qs_pnf.RowResult != null)
                                          Check_So_ct = txtMa_qs_pnf.RowResult["chkso_ct"].ToString().Trim();
                                      if (Check_So_ct.Equals("1"))
                                      {
                                          if (ExMessageBox.Show(1486, "Có chứng từ trùng số. Số cuối cùng là: [" + LandeVia.Soct.GetLastSoct(txtMa_qs_pnf.Text) + "]. Có lưu chứng từ này không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                                          { txtSo_ct_pnf.SelectAll(); txtSo_ct_pnf.Focus(); b = true; }
                                      }
                                      else if (Check_So_ct.Equals("2"))
                                      { ExMessageBox.Show(1475, "Số chứng từ đã tồn tại!", MessageBoxButton.OK, MessageBoxImage.Information); txtSo_ct_pnf.SelectAll(); txtSo_ct_pnf.Focus(); b = true; }
                                      break;
                                  case "PH05":
                                      //Neu su dung khai bao ky hieu
                                      if (currActionTask != ActionTask.Delete)
                                      {
                                          if (dsCheckData.Tables.Count > 1)
                                          {
                                              //Xu ly trung so va ngay>bat dau cua ky hieu
                                              int res_qshd = Convert.ToInt32(dsCheckData.Tables[1].Rows[0][0]);
                                              if (res_qshd == 1)
                                              {
                                                  ExMessageBox.Show(3310, "Ngày bắt đầu sử dụng ký hiệu hóa đơn không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                                                  txtNgay_ct.Focus();
                                                  b = true;
                                              }
                                              else if (res_qshd == 2)
                                              {
                                                  ExMessageBox.Show(3316, "Quyền sử dụng ký hiệu hóa đơn không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                                                  txtMa_qs.IsFocus = true;
                                                  b = true;
                                              }
                                              else if (res_qshd == 3)
                                              {
                                                  string s_trangthai = dsCheckData.Tables[4].Rows[0]["ten_tthd"].ToString().Trim().ToLower();
                                                  ExMessageBox.Show(3321, "Số hóa đơn [" + txtSo_ct.Text.Trim() + "] của ký hiệu [" + txtMa_qs.Text.Trim() + "] đã [" + s_trangthai + "]!", MessageBoxButton.OK, MessageBoxImage.Information);
                                                  b = true;
                                              }
                                          }
                                      }
                                      break;
                                  case "CT01":
                                      int oCheckCT01 = Convert.ToInt16(rowCheckData[1]);
                                      ExMessageBox.Show(1485, "Tk kho là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Information);
                                      b = true;
                                      GrdCt.ActiveCell = ((GrdCt.Records[oCheckCT01]) as DataRecord).Cells["tk_vt"];
                                      GrdCt.Focus();
                                      break;
                                  case "CT02":
                                      int oCheckCT02 = Convert.ToInt16(rowCheckData[1]);
                                      ExMessageBox.Show(1490, "Tk hbtl là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Information);
                                      b = true;
                                      GrdCt.ActiveCell = ((GrdCt.Records[oCheckCT02]) as DataRecord).Cells["tk_tl"];
                                      GrdCt.Focus();
                                      break;
                                  case "CT03":
                                      int oCheckCT03 = Convert.ToInt16(rowCheckData[1]);
                                      ExMessageBox.Show(1495, "Tk giá vốn là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Information);
                                      b = true;
                                      GrdCt.ActiveCell = ((GrdCt.Records[oCheckCT03]) as DataRecord).Cells["tk_gv"];
                                      GrdCt.Focus();
                                      break;
                                  case "CT04":
                                      // The tk_ck checks CT04 and CT10 apply only when M_AR_CK is
                                      // 1; otherwise those codes are ignored.
                                      if (StartUp.M_AR_CK == 1)
                                      {
                                          int oCheckCT04 = Convert.ToInt16(rowCheckData[1]);
                                          ExMessageBox.Show(1500, "Tk ck là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Information);
                                          b = true;
                                          GrdCt.ActiveCell = ((GrdCt.Records[oCheckCT04]) as DataRecord).Cells["tk_ck"];
                                          GrdCt.Focus();
                                      }
                                      break;
                                  case "CT05":
                                      int oCheckCT05 = Convert.ToInt16(rowCheckData[1]);
                                      ExMessageBox.Show(1505, "Tk cp km là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Information);
                                      b = true;
                                      GrdCt.ActiveCell = ((GrdCt.Records[oCheckCT05]) as DataRecord).Cells["tk_km_i"];
                                      GrdCt.Focus();
                                      break;
                                  case "CT06":
                                      int oCheckCT06 = Convert.ToInt16(rowCheckData[1]);
                                      ExMessageBox.Show(3485, "Tk kho không có trong dmtk hoặc tk không còn sử dụng!", MessageBoxButton.OK, MessageBoxImage.Information);
                                      b = true;
                                      GrdCt.ActiveCell = ((GrdCt.Records[oCheckCT06]) as DataRecord).Cells["tk_vt"];
                                      GrdCt.Focus();
                                      break;
                                  case "CT07":
                                      int oCheckCT07 = Convert.ToInt16(rowCheckData[1]);
                                      ExMessageBox.Show(3490, "Tk hbtl không có trong dmtk hoặc tk không còn sử dụng!", MessageBoxButton.OK, MessageBoxImage.Information);
                                      b = true;
                                      GrdCt.ActiveCell = ((GrdCt.Records[oCheckCT07]) as DataRecord).Cells["tk_tl"];
                                      GrdCt.Focus();
                                      break;
                                  case "CT08":
                                      int oCheckCT08 = Convert.ToInt16(rowCheckData[1]);
                                      ExMessageBox.Show(3495, "Tk giá vốn không có trong dmtk hoặc tk không còn sử dụng!", MessageBoxButton.OK, MessageBoxImage.Information);
                                      b = true;
                                      GrdCt.ActiveCell = ((GrdCt.Records[oCheckCT08]) as DataRecord).Cells["tk_gv"];
                                      GrdCt.Focus();
                                      break;
                                  case "CT09":
                                      int oCheckCT09 = Convert.ToInt16(rowCheckData[1]);
                                      ExMessageBox.Show(3505, "Tk cp km không có trong dmtk hoặc tk không còn sử dụng!", MessageBoxButton.OK, MessageBoxImage.Information);
                                      b = true;
                                      GrdCt.ActiveCell = ((GrdCt.Records[oCheckCT09]) as DataRecord).Cells["tk_km_i"];
                                      GrdCt.Focus();
                                      break;
                                  case "CT10":
                                      if (StartUp.M_AR_CK == 1)
                                      {
                                          int oCheckCT10 = Convert.ToInt16(rowCheckData[1]);
                                          ExMessageBox.Show(3500, "Tk ck không có trong dmtk hoặc tk không còn sử dụng!", MessageBoxButton.OK, MessageBoxImage.Information);
                                          b = true;
                                          GrdCt.ActiveCell = ((GrdCt.Records[oCheckCT10]) as DataRecord).Cells["tk_ck"];
                                          GrdCt.Focus();
                                      }
                                      break;
                              }
                              // Each handled result row is removed from the first result table.
                              dsCheckData.Tables[0].Rows.Remove(rowCheckData.Row);
                          }
                      }
                      }
                  }
              }
              #endregion
              #region Vien chan ky luu tinh trùng sô

              // Both numbers are saved: the invoice number against txtMa_qs and the receipt number
              // against txtMa_qs_pnf, each with its own date. Reminders in comNhacviec are saved
              // under the same stt_rec.
              if (!b)
              {
                  string _stt_rec = rowCurrent["stt_rec"].ToString();
                  LandeVia.Soct.Save(_stt_rec, DalnoLio.StartupBase.Ma_ct, txtNgay_ct.dValue, txtMa_qs.RowResult,
                      txtSo_ct.Text);
                  LandeVia.Soct.Save(_stt_rec, DalnoLio.StartupBase.Ma_ct, txtNgay_ct_pnf.dValue,
                      txtMa_qs_pnf.RowResult, txtSo_ct_pnf.Text);

                  comNhacviec.Save(_stt_rec, DalnoLio.StartupBase.Ma_ct);

                  // Post runs on a new thread. postStt_rec is set inside that thread just before
                  // Post, and the grid reload and UpdateTonKho("2") are dispatched back to the UI
                  // thread.
                  ThreadStart runPost = delegate()
                  {
                      postStt_rec = _stt_rec;
                      Post();
                      #region New Datarow Master for Grid
                      if (!IsSequenceSave)
                      {
                          Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                              {
                                  // The reload is skipped when the detail view no longer starts
                                  // with this voucher's stt_rec by the time the dispatched action
                                  // runs.
                                  if (StartUp.DsTrans.Tables[1].DefaultView.Count > 0 && _stt_rec.Equals(StartUp.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString()))
                                  {
                                      loaddataDu13();
                                      UpdateTonKho("2");
                                  }
                              }));
                      }
                      #endregion
                  };
                  new Thread(runPost).Start();

                  // The log entry is written without waiting for the posting thread.
                  WritePhLog(currActionTask, "V_Nhan");
                  if (!IsSequenceSave)
                  {
                      // GetiRow gives the voucher's new position in the master table. The row is
                      // moved by inserting a copy and removing the original. With iRow 5 and tmp
                      // 2, the copy goes in at 2. With iRow 2 and tmp 5, it goes in at 6, and
                      // removing the original at 2 shifts it to 5.
                      int tmp = GetiRow(StartUp.DsTrans.Tables[0], StartUp.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString());
                      if (iRow != tmp)
                      {
                          var currentRow = rowCurrent.Row;
                          var newRow = StartUp.DsTrans.Tables[0].NewRow();
                          newRow.ItemArray = currentRow.ItemArray;
                          if (iRow > tmp)
                              StartUp.DsTrans.Tables[0].Rows.InsertAt(newRow, tmp);
                          else
                              StartUp.DsTrans.Tables[0].Rows.InsertAt(newRow, tmp + 1);
                          StartUp.DsTrans.Tables[0].AcceptChanges();
                          StartUp.DsTrans.Tables[0].Rows.Remove(currentRow);
                          StartUp.DsTrans.Tables[0].AcceptChanges();
                          iRow = tmp;
                      }

                      // Leaving edit mode happens only after a complete non-sequence save. Any
                      // failed check keeps the form editable.
                      currActionTask = ActionTask.None;
                      IsInEditMode.Value = false;
                  }
              }
              #endregion
              }
              }
              // LoadButtonPhatHanh runs after a finished save or a check that set b. It does not
              // run after an early return or an exception.
              LoadButtonPhatHanh();
          }
          catch (Exception ex)
          {
              ErrorLog.CatchMessage(ex);                
          }
      }


    #endregion
  }
}
