/*
 * Event handlers for the form's header fields, detail grid and keyboard shortcuts. Most of them
 * read and write the current header row at StartUpTrans.DsTrans.Tables[0].DefaultView[0], and the
 * detail rows in Tables[1]. The two series lookups (txtMa_qs and txtMa_qs_pn) fill in document
 * numbers and copy series attributes into the header. They cache the last generated number in the
 * tmp columns, so leaving the field again reuses that number instead of drawing a new one.
 * BtnChonPn replaces the detail rows with lines picked in a dialog, then recomputes totals and
 * stock. Many handlers act only in edit mode, and several defer work with Dispatcher.BeginInvoke
 * at Background priority so it runs after the focus change has finished.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using SmVoucherLib;
using JalroTra;
using static JalroTra.Sys;
using System.Data.SqlClient;
using SmReport;
using SmDefine;
using Microsoft.Win32;
using Infragistics.Windows.DataPresenter;
using SmErrorLib;
using System.Windows.Interop;

namespace ZCINCTPXV
{
    public partial class FrmINCTPXV : FormTrans
    {
        /// <summary>
        /// When the series lookup loses focus, this sets the header's sd_hddt_yn, document number
        /// and series attributes from the looked-up series row. Nothing happens outside edit mode,
        /// when the lookup has no result row, or when tinh_trang_hddt is anything other than "0".
        /// The synchronous part updates flags and grid fields straight away. The number and
        /// attribute copying is deferred to the dispatcher.
        /// </summary>
        private void txtMa_qs_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            DataRowView dr0 = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            DataRow dr1 = txtMa_qs.RowResult;
            if (!IsInEditMode.Value)
                return;
            if (dr1 == null)
                return;

            // Once tinh_trang_hddt is not "0", the series-dependent fields are frozen, so changing
            // the series no longer rewrites them.
            if (dr0["tinh_trang_hddt"].ToString().Trim() != "0")
                return;

            dr0["sd_hddt_yn"] = GetSd_hddt_yn(dr1["is_hddt"]);
            // A series with sd_hddt_yn "0" carries no ty_gia_hd, so the value is reset to 0 rather
            // than left from an earlier series.
            if (dr0["sd_hddt_yn"].ToString().Trim() == "0")
                dr0["ty_gia_hd"] = 0;

            qs_hddt = 0;
            // TryParse writes 0 on failure, so a DBNull or non-numeric is_hddt leaves qs_hddt at
            // 0.
            Int32.TryParse(dr1["is_hddt"].ToString(), out qs_hddt);

            // Runs after sd_hddt_yn and qs_hddt are set, so the grid field setup can see the new
            // series state.
            LoadCtGridField();
            
            // Background priority lets the focus move finish first, so e.NewFocus reflects where
            // the user actually went.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(
          delegate()
          {
            // Leaving for a toolbar button (for example Save) skips number generation, so clicking
            // a button does not draw a new number.
            if (e.NewFocus == null || !e.NewFocus.GetType().Equals(typeof(ToolBarButton)))
              if (!string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs"].ToString()))
              {
                  // A number is filled only when so_ct is blank, or when IsNd51 is set and the
                  // series value was changed in this edit.
                  if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"].ToString().Trim()) ||
                       (IsNd51 && txtMa_qs.IsDataChanged))
                  {
                      
                      // The cached so_cttmp is reused only when it is not blank, it was produced
                      // for the same series (ma_qstmp), and IsNd51 is off. For example, ma_qs "A"
                      // with cache "A"/"0005" gives "0005". Switching to "B" generates a fresh
                      // number and re-caches it under "B".
                      if (!string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cttmp"].ToString().Trim()) &&
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs"].ToString().Trim().Equals(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qstmp"].ToString().Trim()) &&
                           !IsNd51)
                          txtSo_ct.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cttmp"].ToString().Trim();
                      else
                      {
                          txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, txtMa_qs.Text);
                          // The new number and its series are stored together, so a later exit
                          // from the field can tell whether the cache still matches.
                          StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cttmp"] = txtSo_ct.Text;
                          StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qstmp"] = txtMa_qs.Text;
                      }
                  }
              }

            // The lookup can lose its row while the call is queued, so it is checked again inside
            // the deferred work.
            if (txtMa_qs.RowResult == null)
                return;

            {
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"] = GetSd_hddt_yn(txtMa_qs.RowResult["is_hddt"]);

                if ((int)GetSd_hddt_yn(txtMa_qs.RowResult["is_hddt"]) == 1)
                {
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hddt"] = txtMa_qs.RowResult["mau_hd"].ToString();
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri_hddt"] = txtMa_qs.RowResult["so_seri"].ToString();
                    // so_ct_hddt is the trimmed so_ct left-padded with spaces to the database
                    // length of so_ct. With a length of 12, "123" becomes nine spaces followed by
                    // "123". A value already that long is kept unchanged.
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_hddt"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"].ToString().Trim().PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_ct"), ' ');
                }
                else
                {
                    // When the series does not use this option, the three fields are cleared so
                    // values from a previous series do not remain.
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hddt"] = string.Empty;
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri_hddt"] = string.Empty;
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_hddt"] = string.Empty;
                }

                // Each of these fields is copied only when the series row has a non-empty value,
                // so blank series attributes keep what the header already holds.
                if (!string.IsNullOrEmpty(txtMa_qs.RowResult["so_seri"].ToString()))
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri"] = txtMa_qs.RowResult["so_seri"].ToString();
                if (!string.IsNullOrEmpty(txtMa_qs.RowResult["so_ct1"].ToString()))
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct1"] = txtMa_qs.RowResult["so_ct1"].ToString();
                if (!string.IsNullOrEmpty(txtMa_qs.RowResult["so_ct2"].ToString()))
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct2"] = txtMa_qs.RowResult["so_ct2"].ToString();
                if (!string.IsNullOrEmpty(txtMa_qs.RowResult["transform"].ToString()))
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["transform"] = txtMa_qs.RowResult["transform"].ToString();
            }//danh cho hoa don dien tu

            {
                // These two assignments run whatever sd_hddt_yn is, after the conditional block
                // above.
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hddt"] = txtMa_qs.RowResult["mau_hd"].ToString();
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri_hddt"] = txtMa_qs.RowResult["so_seri"].ToString();

                // The same non-empty rule applies to the copy fields and the printing-company
                // fields below. An empty attribute on the series leaves the existing header value
                // untouched.
                if (!string.IsNullOrEmpty(txtMa_qs.RowResult["so_lien_hd"].ToString()))
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_lien_hd"] = txtMa_qs.RowResult["so_lien_hd"];
                if (!string.IsNullOrEmpty(txtMa_qs.RowResult["ten_lien1"].ToString()))
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_lien1"] = txtMa_qs.RowResult["ten_lien1"].ToString();
                if (!string.IsNullOrEmpty(txtMa_qs.RowResult["ten_lien2"].ToString()))
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_lien2"] = txtMa_qs.RowResult["ten_lien2"].ToString();
                if (!string.IsNullOrEmpty(txtMa_qs.RowResult["ten_lien3"].ToString()))
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_lien3"] = txtMa_qs.RowResult["ten_lien3"].ToString();
                if (!string.IsNullOrEmpty(txtMa_qs.RowResult["ten_lien4"].ToString()))
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_lien4"] = txtMa_qs.RowResult["ten_lien4"].ToString();
                if (!string.IsNullOrEmpty(txtMa_qs.RowResult["ten_lien5"].ToString()))
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_lien5"] = txtMa_qs.RowResult["ten_lien5"].ToString();
                if (!string.IsNullOrEmpty(txtMa_qs.RowResult["ten_lien6"].ToString()))
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_lien6"] = txtMa_qs.RowResult["ten_lien6"].ToString();
                if (!string.IsNullOrEmpty(txtMa_qs.RowResult["ten_lien7"].ToString()))
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_lien7"] = txtMa_qs.RowResult["ten_lien7"].ToString();
                if (!string.IsNullOrEmpty(txtMa_qs.RowResult["ten_lien8"].ToString()))
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_lien8"] = txtMa_qs.RowResult["ten_lien8"].ToString();
                if (!string.IsNullOrEmpty(txtMa_qs.RowResult["ten_lien9"].ToString()))
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_lien9"] = txtMa_qs.RowResult["ten_lien9"].ToString();
                if (!string.IsNullOrEmpty(txtMa_qs.RowResult["ten_dn_in"].ToString()))
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_dn_in"] = txtMa_qs.RowResult["ten_dn_in"].ToString();
                if (!string.IsNullOrEmpty(txtMa_qs.RowResult["mst_dn_in"].ToString()))
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mst_dn_in"] = txtMa_qs.RowResult["mst_dn_in"].ToString();
                if (!string.IsNullOrEmpty(txtMa_qs.RowResult["mau_hd"].ToString()))
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hd"] = txtMa_qs.RowResult["mau_hd"].ToString();
                if (!string.IsNullOrEmpty(txtMa_qs.RowResult["ma_file"].ToString()))
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_file"] = txtMa_qs.RowResult["ma_file"].ToString();

            }//danh cho grv
            

            
          }));
            
        }

        /// <summary>
        /// Fills txtSo_ct_pn from the ma_qs_pn series when the field loses focus in edit mode. The
        /// work is deferred to the dispatcher, and moving to a toolbar button skips it. When
        /// ma_qs_pn is empty, the number field is cleared.
        /// </summary>
        private void txtMa_qs_pn_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            DataRowView dr0 = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            DataRow dr1 = txtMa_qs_pn.RowResult;
            if (!IsInEditMode.Value)
                return;
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(
            delegate()
            {

                if (e.NewFocus == null || !e.NewFocus.GetType().Equals(typeof(ToolBarButton)))
                {
                    if (!string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs_pn"].ToString()))
                    {
                        // Neither the series nor the number is cached yet, so this is the first
                        // fill. The series is remembered, a new number is generated, and that
                        // number is cached for reuse.
                        if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs_pntmp"].ToString()) &&
                            string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_pntmp"].ToString()))
                        {
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs_pntmp"] = txtMa_qs_pn.Text;
                            txtSo_ct_pn.Text = GetNewSoct(StartupBase.SysObj, txtMa_qs_pn.Text);
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_pntmp"] = txtSo_ct_pn.Text;
                        }
                        else if (!string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_pntmp"].ToString()))
                            txtSo_ct_pn.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_pntmp"].ToString().Trim();
                        else if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_pntmp"].ToString()))
                            txtSo_ct_pn.Text = GetNewSoct(StartupBase.SysObj, txtMa_qs_pn.Text);
                    }
                    else
                        txtSo_ct_pn.Text = string.Empty;

                }




            }));
        }
   		
        /// <summary>
        /// In the notes box, Alt+Enter inserts a line break at the caret, and plain Enter jumps to
        /// the Save button. The key state is read from Keyboard rather than e.Key because WPF
        /// reports Key.System in e.Key while Alt is held.
        /// </summary>
        private void txtghi_chu_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (IsInEditMode.Value)
            {
                if (Keyboard.IsKeyDown(Key.Return) && (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt)))
                {
                    TextBox txt = sender as TextBox;
                    // Replacing SelectedText overwrites any selected text with the line break. The
                    // caret is then moved past the inserted characters with an empty selection.
                    txt.SelectedText = Environment.NewLine;
                    txt.SelectionStart = txt.SelectionStart + Environment.NewLine.Length;
                    txt.SelectionLength = 0;
                    // Marking the event handled stops the TextBox from processing the same Return
                    // key itself.
                    e.Handled = true;
                }

                else if (Keyboard.IsKeyDown(Key.Return))
                {
                    (Toolbar.FindName("btnSave") as ToolBarButton).Focus();
                    // Handled here so the TextBox does not also act on the Return that moved focus
                    // away.
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Pressing Enter in this field always sends focus to the Save button, whether or not the
        /// form is in edit mode.
        /// </summary>
        private void txtHan_tt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.Return))
            {
                (Toolbar.FindName("btnSave") as ToolBarButton).Focus();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Defaults an empty document date to the current date and time, then may copy it into
        /// txtngay_lct.
        /// </summary>
        private void txtNgay_ct_LostFocus(System.Object sender, System.Windows.RoutedEventArgs e)
        {
           
            if (txtNgay_ct.Value == DBNull.Value)
                txtNgay_ct.Value = DateTime.Now;

            // IsFocusWithin guards against LostFocus raised by the control's inner parts while
            // focus stays inside the date control.
            if (!txtNgay_ct.IsFocusWithin)
                if (currActionTask == ActionTask.Add || currActionTask == ActionTask.Edit || currActionTask == ActionTask.Copy)
#region ddd
                    if ((StartUpTrans.M_ngay_lct.Equals("0") || txtngay_lct.dValue == DateTime.MinValue) && txtNgay_ct.dValue != DateTime.MinValue)
                        {
                            txtngay_lct.Value = txtNgay_ct.dValue.Date;
                        }
#endregion
        }

        /// <summary>
        /// When txtngay_lct is left during add, edit or copy, this compares the two dates by day
        /// only.
        /// </summary>
        private void txtngay_lct_LostFocus(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            if (!txtngay_lct.IsFocusWithin)
                if ((currActionTask == ActionTask.Add) || (currActionTask == ActionTask.Edit) || (currActionTask == ActionTask.Copy))
                {
                    // The mismatch only raises message 1360. Neither date is changed, so saving
                    // with different dates is still possible.
                    if (!txtNgay_ct.dValue.Date.Equals(txtngay_lct.dValue.Date))
                        ExMessageBox.Show(1360, @"Ngày lập chứng từ khác với ngày hạch toán!", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                }
        }

        /// <summary>
        /// Opens the FrmINCTPXV_LocPN picking dialog and, on confirmation, rebuilds the detail
        /// table from the lines it returns. Nothing happens when IsEInvoice is set, outside edit
        /// mode, or when the click did not come with the button focused.
        /// </summary>
        private void BtnChonPn_Click(object sender, RoutedEventArgs e)
        {
            if (IsEInvoice)
                return;
            if (IsInEditMode.Value && BtnChonPn.IsFocused)
            {
                string ngay_ct = txtNgay_ct.Value == null ? "" : string.Format("{0:yyyyMMdd}", txtNgay_ct.dValue);

                FrmINCTPXV_LocPN f = new FrmINCTPXV_LocPN();
                // The dialog starts from the so_ct used in the previous pick, and a non-empty new
                // choice is kept for the next time.
                f.so_ct = so_ct_loc_pn;
                f.ShowDialog();

                if (f.isOk)
                {
                    if (!string.IsNullOrEmpty(f.so_ct))
                        so_ct_loc_pn = f.so_ct;

                    if (f.tbPH != null && f.tbPH.Rows.Count > 0)
                    {
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"] = f.tbPH.Rows[0]["ma_nt"];
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["loai_tg"] = f.tbPH.Rows[0]["loai_tg"];
                        txtma_nt.SearchInit();

                        // The currency lookup is resolved and its lost-focus handler run before
                        // the exchange rates are assigned. Because the rates are written
                        // afterwards, the dialog's ty_giaf and ty_gia are the final values.
                        txtma_nt_PreviewLostFocus(null, null);

                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_giaf"] = f.tbPH.Rows[0]["ty_giaf"];
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"] = f.tbPH.Rows[0]["ty_gia"];
                    }

                    if (f.tbCT != null && f.tbCT.Rows.Count > 0)
                    {
                        // The count is taken once and DefaultView[0] is removed each time, because
                        // the view shrinks with every removal. Only rows visible through the view
                        // are removed, and rows filtered out of it stay in the table.
                        int tmp = StartUpTrans.DsTrans.Tables[1].DefaultView.Count;
                        for (int i = 0; i < tmp; i++)
                        {
                            StartUpTrans.DsTrans.Tables[1].Rows.Remove(StartUpTrans.DsTrans.Tables[1].DefaultView[0].Row);
                        }
                        StartUpTrans.DsTrans.Tables[1].AcceptChanges();

                        for (int i = 0; i < f.tbCT.Rows.Count; i++)
                        {
                            DataRow newrow = StartUpTrans.DsTrans.Tables[1].NewRow();
                            newrow["stt_rec"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];
                            // stt_rec0 is built from the loop index with M_FORMAT_STT_REC0, so the
                            // new lines are numbered from 0 in the dialog's order.
                            newrow["stt_rec0"] = string.Format(JalroTra.Sys.Var.M_FORMAT_STT_REC0, i);
                            newrow["ma_ct"] = StartUpTrans.Ma_ct;
                            newrow["ngay_ct"] = txtNgay_ct.Value == null ? DateTime.Now.Date : txtNgay_ct.dValue.Date;
                            newrow["ma_vt"] = f.tbCT.Rows[i]["ma_vt"];
                            // Both tk_vt and ma_nx_i start from the source line's tk_vt0. Each is
                            // then replaced by the tk_dl of the issuing or receiving warehouse
                            // when that warehouse has a non-blank tk_dl.
                            newrow["tk_vt"] = f.tbCT.Rows[i]["tk_vt0"];
                            newrow["ma_nx_i"] = f.tbCT.Rows[i]["tk_vt0"];
                            newrow["dmvt_dvt"] = f.tbCT.Rows[i]["dmvt_dvt"];
                            newrow["dmvt_dvt_hai"] = f.tbCT.Rows[i]["dmvt_dvt_hai"];

                            // When a warehouse code was typed but never resolved, SearchInit is
                            // called so that RowResult can be read.
                            if (txtMa_kho_x.RowResult == null && !string.IsNullOrEmpty(txtMa_kho_x.Text.Trim()))
                                txtMa_kho_x.SearchInit();
                            if (txtMa_kho_x.RowResult != null)
                            {
                                if (txtMa_kho_x.RowResult["tk_dl"] != DBNull.Value && !string.IsNullOrEmpty(txtMa_kho_x.RowResult["tk_dl"].ToString().Trim()))
                                {
                                    newrow["tk_vt"] = txtMa_kho_x.RowResult["tk_dl"];
                                }
                            }

                            if (txtMa_kho_n.RowResult == null && !string.IsNullOrEmpty(txtMa_kho_n.Text.Trim()))
                                txtMa_kho_n.SearchInit();
                            if (txtMa_kho_n.RowResult != null)
                            {
                                if (txtMa_kho_n.RowResult["tk_dl"] != DBNull.Value && !string.IsNullOrEmpty(txtMa_kho_n.RowResult["tk_dl"].ToString().Trim()))
                                {
                                    newrow["ma_nx_i"] = txtMa_kho_n.RowResult["tk_dl"];
                                }
                            }

                            newrow["ten_vt"] = f.tbCT.Rows[i]["ten_vt"];
                            newrow["ten_vt2"] = f.tbCT.Rows[i]["ten_vt2"];
                            newrow["dvt"] = f.tbCT.Rows[i]["dvt"];
                            newrow["vt_ton_kho"] = f.tbCT.Rows[i]["vt_ton_kho"];
                            newrow["gia_ton"] = f.tbCT.Rows[i]["gia_ton"];
                            newrow["so_luong"] = f.tbCT.Rows[i]["so_luong"];
                            newrow["gia_nt"] = f.tbCT.Rows[i]["gia_nt"];
                            newrow["tien_nt"] = f.tbCT.Rows[i]["tien_nt"];
                            newrow["gia"] = f.tbCT.Rows[i]["gia"];
                            newrow["tien"] = f.tbCT.Rows[i]["tien"];

                            newrow["ma_vv_i"] = f.tbCT.Rows[i]["ma_vv_i"];
                            // stt_rec_pn and stt_rec0pn keep the key of the source line each new
                            // line came from.
                            newrow["stt_rec_pn"] = f.tbCT.Rows[i]["stt_rec"];
                            newrow["stt_rec0pn"] = f.tbCT.Rows[i]["stt_rec0"];

                            newrow["lot_nbr"] = f.tbCT.Rows[i]["lot_nbr"];
                            newrow["han_sd_lot"] = f.tbCT.Rows[i]["han_sd_lot"];

                            StartUpTrans.DsTrans.Tables[1].Rows.Add(newrow);
                        }
                    }

                    // Totals and stock are refreshed after every confirmed dialog, even when no
                    // lines were returned. The stock method depends on IsUsingDefault2DVT.
                    UpdateTotal();
                    
                    if (!StartUp.IsUsingDefault2DVT)
                        UpdateTonKho();
                    else
                        UpdateTonKho_Old();
                }
            }
        }

        /// <summary>
        /// Selecting the tab at index 1 moves focus to txtso_lenhdd. The call is deferred so the
        /// tab's content is shown before it takes focus. Other indexes do nothing.
        /// </summary>
        private void TabInfo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            switch (TabInfo.SelectedIndex)
            {
                case 1:
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(
                    delegate()
                    {
                        txtso_lenhdd.Focus();
                    }));
                    break;




            }
        }
        

        /// <summary>
        /// Leaving this field always sends focus to the Save button. The move is deferred so the
        /// current focus change finishes first.
        /// </summary>
        private void txtphuong_tien_lenhdd_LostFocus(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(
                delegate()
                {
                    (Toolbar.FindName("btnSave") as ToolBarButton).Focus();
                }));
        }

        /// <summary>
        /// Copies the trimmed ten_vv and ten_vv2 of the looked-up record into ten_vv_n and
        /// ten_vv_n2 of header row iRow. If the lookup has no result, the header is left unchanged.
        /// </summary>
        private void txtMa_vv_n_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (txtMa_vv_n.RowResult == null)
                return;
            
            StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ten_vv_n"] = txtMa_vv_n.RowResult["ten_vv"].ToString().Trim();
            StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ten_vv_n2"] = txtMa_vv_n.RowResult["ten_vv2"].ToString().Trim();
            
        }

        /// <summary>
        /// Same as the handler above, but for the issuing side: the values go into ten_vv and
        /// ten_vv2 of row iRow.
        /// </summary>
        private void txtMa_vv_x_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (txtMa_vv_x.RowResult == null)
                return;
            
            StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ten_vv"] = txtMa_vv_x.RowResult["ten_vv"].ToString().Trim();
            StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ten_vv2"] = txtMa_vv_x.RowResult["ten_vv2"].ToString().Trim();
         

        }

        /// <summary>
        /// Refreshes stock figures whenever this field is about to receive keyboard focus, using
        /// the method chosen by IsUsingDefault2DVT.
        /// </summary>
        private void txtMa_vv_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {

            if (!StartUp.IsUsingDefault2DVT)
                UpdateTonKho();
            else
                UpdateTonKho_Old();
        }

        /// <summary>
        /// In edit mode, Ctrl+Up and Ctrl+Down move the active grid line up or down. Modifiers must
        /// be exactly Control, so Ctrl+Shift+Up does nothing here.
        /// </summary>
        private void GrdCt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!IsInEditMode.Value)
                return;

            switch (e.Key)
            {
                case Key.Up:
                    if (Keyboard.Modifiers == ModifierKeys.Control)
                        MoveUp(GrdCt.ActiveRecord as DataRecord);
                    break;
                case Key.Down:
                    if (Keyboard.Modifiers == ModifierKeys.Control)
                        MoveDown(GrdCt.ActiveRecord as DataRecord);
                    break;
            }
        }



        /// <summary>
        /// Passes only edits to the ma_vt column on to GrdCt_EditModeEnded. Ending an edit in any
        /// other column is ignored here.
        /// </summary>
        private void GrdCt_EditModeEnded_1(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            switch (e.Cell.Field.Name)
            {
                case "ma_vt":
                    GrdCt_EditModeEnded(sender, e);
                    break;




                default:
                    break;
            }
        }

        /// <summary>
        /// Outside IsEInvoice and in edit mode, an empty field is prefilled with the text of
        /// txtOng_ba when it gains focus. Existing text is kept.
        /// </summary>
        private void txtnvc_lenhdd_GotFocus(object sender, RoutedEventArgs e)
        {
            if (IsEInvoice)
                return;

            if (IsEditMode)
                if (string.IsNullOrEmpty(txtnvc_lenhdd.Text.Trim()))
                    txtnvc_lenhdd.Text = txtOng_ba.Text;
        }

        /// <summary>
        /// Prefills an empty field with the issuing warehouse's trimmed dia_chi. If that is blank,
        /// it falls back to ten_kho or ten_kho2 depending on IsVie. It does nothing when IsEInvoice
        /// is set, outside edit mode, or when the warehouse lookup has no result.
        /// </summary>
        private void txthd_tenkhoxuat_GotFocus(object sender, RoutedEventArgs e)
        {
            if (IsEInvoice || !IsEditMode)
                return;

            if (!string.IsNullOrEmpty(txthd_tenkhoxuat.Text.Trim()))
                return;

            if (txtMa_kho_x.RowResult == null)
                return;

            string str1 = txtMa_kho_x.RowResult["dia_chi"].ToString().Trim();
            if (str1 == "")
                str1 = StartupBase.IsVie ? txtMa_kho_x.RowResult["ten_kho"].ToString() : txtMa_kho_x.RowResult["ten_kho2"].ToString();

            txthd_tenkhoxuat.Text = str1;
        }

        /// <summary>
        /// Receiving-warehouse counterpart of the handler above, with the same address-then-name
        /// fallback taken from txtMa_kho_n.
        /// </summary>
        private void txthd_tenkhonhap_GotFocus(object sender, RoutedEventArgs e)
        {
            if (IsEInvoice || !IsEditMode)
                return;

            if (!string.IsNullOrEmpty(txthd_tenkhonhap.Text.Trim()))
                return;

            if (txtMa_kho_n.RowResult == null)
                return;

            string str1 = txtMa_kho_n.RowResult["dia_chi"].ToString().Trim();
            if (str1 == "")
                str1 = StartupBase.IsVie ? txtMa_kho_n.RowResult["ten_kho"].ToString() : txtMa_kho_n.RowResult["ten_kho2"].ToString();    

            txthd_tenkhonhap.Text = str1;
        }

        /// <summary>
        /// In edit mode, an emptied field is set back to "0", so sd_hddt_yn does not stay blank.
        /// </summary>
        private void txtsd_hddt_yn_LostFocus(object sender, RoutedEventArgs e)
        {
            if (IsEditMode)
                if (string.IsNullOrEmpty(txtsd_hddt_yn.Text))
                    txtsd_hddt_yn.Text = "0";
        }

        private void btnPhatHanh_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void btnHuyHDDT_Click(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// Sums a nullable decimal column over the rows of datatable whose stt_rec matches the
        /// current header's stt_rec. Enumerable.Sum skips nulls and returns 0 for no rows, so rows
        /// holding 10.5, null and 2 give 12.5, and no matching rows give 0.
        /// </summary>
        private decimal SumFunction(DataTable datatable, string columnname, int km)
        {
            decimal result = 0;
            decimal? value = (from b in datatable.AsEnumerable()
                              where b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()
                              select b).Sum(x => x.Field<decimal?>(columnname));

            if (value.HasValue)
                Decimal.TryParse(value.ToString(), out result);
            return result;
        }   
		
        /// <summary>
        /// Ctrl+F3 calls UpdateQlHD(3) and ignores its result. When UpdateQlHD(8) returns true,
        /// Ctrl+F8 removes the current header row and its detail lines from the local tables and
        /// moves to a neighbouring record.
        /// </summary>
        private void FormMain_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.F3) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {              
                UpdateQlHD(3);            
            }
            else if (Keyboard.IsKeyDown(Key.F8) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                // The key is read before the header row is removed, because the detail lines are
                // matched on it afterwards.
                string strstt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                if (UpdateQlHD(8))
                {
                    StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString());
                    
                    // The header row is removed by iRow from Rows, not through the view.
                    StartUpTrans.DsTrans.Tables[0].Rows.RemoveAt(iRow);
                    if (StartUpTrans.DsTrans.Tables[1].Rows.Count > 0)
                    {
                        // The detail lines are selected by stt_rec and removed one by one from
                        // Tables[1].
                        DataRow[] newrow = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + strstt_rec + "'");
                        foreach (DataRow dr in newrow)
                        {
                            StartUpTrans.DsTrans.Tables[1].Rows.Remove(dr);
                        }
                    }
                    if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                    {
                        txtNgay_ct.Text = "";
                        // iRow steps back one when it now points past the end. With three rows and
                        // iRow 2 removed, two rows remain and iRow becomes 1. If the table is now
                        // empty, no refilter is done.
                        iRow = iRow > StartUpTrans.DsTrans.Tables[0].Rows.Count - 1 ? iRow - 1 : iRow;
                        StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                    }
                }
               
                
            }
        
        }

        /// <summary>
        /// Outside IsEInvoice and in edit mode, an empty field is prefilled with the issuing
        /// warehouse's trimmed dia_chi. Unlike txthd_tenkhoxuat, it has no fallback to the
        /// warehouse name.
        /// </summary>
        private void txtdia_chi_kho_xuatTT68_GotFocus(object sender, RoutedEventArgs e)
        {
            if (!IsEInvoice)
                if (IsEditMode)
                    if (string.IsNullOrEmpty(txtdia_chi_kho_xuatTT68.Text.Trim()) && txtMa_kho_x.RowResult != null)
                        txtdia_chi_kho_xuatTT68.Text = txtMa_kho_x.RowResult["dia_chi"].ToString().Trim();
        }

        /// <summary>
        /// Same prefill rule as txtnvc_lenhdd: an empty field takes the text of txtOng_ba on focus.
        /// </summary>
        private void txtnvc_lenhddTT68_GotFocus(object sender, RoutedEventArgs e)
        {
            if (!IsEInvoice)
                if (IsEditMode)
                    if (string.IsNullOrEmpty(txtnvc_lenhddTT68.Text.Trim()))
                        txtnvc_lenhddTT68.Text = txtOng_ba.Text;
        }
        
    }

}
