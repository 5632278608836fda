/*
 * Event handlers for a WPF voucher form that read and write the first header row (Tables[0]) and
 * the detail rows (Tables[1]) of StartUpTrans.DsTrans. Most handlers act only while IsInEditMode
 * is true; the exception is the customer refresh, which acts only outside edit mode. Changes to
 * tax and amount boxes recompute the header totals. Customer and tax data are copied between three
 * column families (base, "_dmkh" and "_ph"), and database work goes through the Sql helper with
 * parameterized SqlCommand objects. State shared between handlers includes the current header
 * index iRow, the cached table tbltt and the IsEInvoice flag.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using JalroTra;
using JalroTra.ControlLib;
using JalroTra.CustomControl;
using SmDefine;
using SmErrorLib;
using LorlaNor;
using SmLib.User;
using SmReport;
using SmVoucherLib;
using Convert = System.Convert;
using Keyboard = System.Windows.Input.Keyboard;
using MessageBox = System.Windows.MessageBox;

// ReSharper disable once CheckNamespace
namespace ARCTHD8
{
    /// <summary>
    /// Interaction logic for FormARCTHD1.xaml
    /// </summary>
    public partial class FrmArcthd1 : FormTrans
    {
        #region Event"s form + Logic code in form

        /// <summary>
        /// In edit mode, copies the "tk_cn" column of the lookup's selected row into header column
        /// "tk_thue_co_cn" when focus leaves. If no lookup row is selected or the text is blank,
        /// the column keeps its previous value.
        /// </summary>
        private void txtTk_thue_co_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (IsInEditMode.Value)
            {
                if (txtTk_thue_co.RowResult == null || string.IsNullOrEmpty(txtTk_thue_co.Text.Trim()))
                {
                    return;
                }

                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tk_thue_co_cn"] = txtTk_thue_co.RowResult["tk_cn"];
            }
        }

        private void txtHt_tt_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Puts the caret back at position 0 as focus is about to leave the box.
            txtHt_tt.SelectionStart = 0;
        }

        private void txtHt_tt_LostFocus(object sender, RoutedEventArgs e)
        {
            // Acts only when three things hold: "sd_hddt_yn" is "1", the base currency M_ma_nt0
            // does not contain "VND", and the voucher currency, upper-cased, equals M_ma_nt0.
            if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"].ToString().Trim() == "1" && !StartUpTrans.M_ma_nt0.Contains("VND") && StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim().ToUpper() == StartUpTrans.M_ma_nt0)
            {
                TabInfo.SelectedItem = tabHDDT;
                // Focus is queued at Background priority so it runs after the tab switch has been
                // processed. A tab's content is not shown until the tab is selected, so focusing
                // at once could target a control that is not yet displayed.
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    txtTy_gia_hd.SelectAll();
                    txtTy_gia_hd.Focus();
                }));
               
            }
        }

        /// <summary>
        /// Only in edit mode: opens the FrmArcthd8Hdb dialog seeded with txtMa_qs. When the dialog
        /// reports isOk, its first dsHdm row's ngay_ct, so_ct and stt_rec are written into every
        /// detail row as ngay_hdb, so_hdb and stt_rec_hdb.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (IsInEditMode.Value)
            {
                try
                {
                    FrmArcthd8Hdb frmArcthd8Hdb = new FrmArcthd8Hdb();
                    frmArcthd8Hdb.txtMa_qs.Text = txtMa_qs.Text;
                    frmArcthd8Hdb.ShowDialog();
                    if (frmArcthd8Hdb.isOk)
                    {
                        var ngayHdb = frmArcthd8Hdb.dsHdm.Tables[0].DefaultView[0]["ngay_ct"];
                        var soHdb = frmArcthd8Hdb.dsHdm.Tables[0].DefaultView[0]["so_ct"];
                        var strRecHdb = frmArcthd8Hdb.dsHdm.Tables[0].DefaultView[0]["stt_rec"];
                        foreach (DataRowView rowHdb in StartUpTrans.DsTrans.Tables[1].DefaultView)
                        {
                            rowHdb["ngay_hdb"] = ngayHdb;
                            rowHdb["so_hdb"] = soHdb;
                            rowHdb["stt_rec_hdb"] = strRecHdb;
                        }
                        // After AcceptChanges, every detail row has RowState Unchanged, and its
                        // original values equal the values just written.
                        StartUpTrans.DsTrans.Tables[1].AcceptChanges();
                        GrdCt.Focus();
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from the dialog or the data access is logged through ErrorLog
                    // and not rethrown, so the form stays open.
                    ErrorLog.CatchMessage(ex);
                }
            }
        }

        /// <summary>
        /// When a "ma_vt" cell loses activation in edit mode, copies "sua_tk_vt" from the
        /// autocomplete lookup into the detail row. The row's "tk_vt" cell is also filled from the
        /// lookup unless that flag is "1". Example: lookup sua_tk_vt "0" with tk_vt "X" makes the
        /// cell "X"; lookup sua_tk_vt "1" leaves tk_vt as it was.
        /// </summary>
        private void GrdCt_CellDeactivating(object sender, CellDeactivatingEventArgs e)
        {
            if (!IsInEditMode.Value) return;
            if (e.Cell.Field.Name != "ma_vt") return;
            var editor = CellValuePresenter.FromCell(e.Cell);
            if (editor == null || editor.Editor == null) return;
            var txtOb = ControlFunction.GetAutoCompleteControl(editor.Editor as ControlHostEditor);
            if (txtOb == null) return;
            var row = e.Cell.Record.DataItem as DataRowView;
            // SearchInit runs before RowResult is read. If no result row is present afterwards,
            // the detail row is left unchanged.
            txtOb.SearchInit();
            if (txtOb.RowResult == null) return;
            row["sua_tk_vt"] = txtOb.RowResult["sua_tk_vt"];
            if (row["sua_tk_vt"].ToString() != "1" && txtOb.RowResult["tk_vt"].ToString() != "")
                e.Cell.Record.Cells["tk_vt"].Value = txtOb.RowResult["tk_vt"].ToString();
        }
      
        private void txtMa_thue_LostFocus(object sender, RoutedEventArgs e)
        {
            // The trim is posted to the dispatcher at Background priority, so it runs after the
            // current LostFocus routing has completed.
            Dispatcher.BeginInvoke(new Action((() =>
            {
                txtMa_thue.Text = txtMa_thue.Text.Trim();
            })), DispatcherPriority.Background);
        }
     
        private void txtNgay_lhd_GotFocus(object sender, RoutedEventArgs e)
        {
            // Copies the voucher date into txtNgay_lhd on entry. It skips this when the voucher
            // date is DBNull, or when StartUp.M_Ngay_lct is "1" and txtNgay_lhd already holds a
            // non-default date. With any other option value, the date is overwritten each time
            // focus enters.
            if (txtNgay_ct.Value == DBNull.Value || (StartUp.M_Ngay_lct == "1" && txtNgay_lhd.dValue != default(DateTime))) return;
            txtNgay_lhd.Value = txtNgay_ct.Value;
        }

        private void txtsd_hddt_yn_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!IsEditMode) return;
            // In edit mode, a blank value is replaced by "0" so the field is never left empty.
            if (string.IsNullOrEmpty(txtsd_hddt_yn.Text))
                txtsd_hddt_yn.Text = "0";
        }

        private void ChkSua_thue_Click(object sender, RoutedEventArgs e)
        {
            if (ChkSua_thue.IsChecked == true)
            {
                txtT_thue_nt.Focus();
            }
            // Mirrors the checkbox into IsCheckedSua_Thue, which is later read back. The cast
            // requires IsChecked to be true or false, not null.
            IsCheckedSua_Thue.Value = (bool)ChkSua_thue.IsChecked;            
        }

        private void txtT_thue_nt_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Recomputes the foreign-currency total only while editing, so loading a voucher for
            // display does not rewrite t_tt_nt.
            if (IsInEditMode.Value) UpdateTongTT_NT();
        }

        /// <summary>
        /// Sets t_tt_nt to t_thue_nt plus an amount. The amount is header t_tien_nt2 when
        /// ChkSua_thue is false, and otherwise the number typed in txtt_tien_nt. Example: t_thue_nt
        /// 10 and t_tien_nt2 100 give t_tt_nt 110. Values are read through DefaultView[0] but
        /// written to Rows[iRow], which is the same record only when the view's first row is row
        /// iRow.
        /// </summary>
        void UpdateTongTT_NT()
        {
            decimal tthue = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue_nt"], 0);
            decimal ttien = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt2"], 0);
            decimal ttienNt = ParseDecimal(txtt_tien_nt.Text.Trim(), 0);
            
            // A null IsChecked fails this test, so the typed txtt_tien_nt amount is used, and it
            // also fails the test below, so t_thue is left alone.
            if (ChkSua_thue.IsChecked == false)
                StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tt_nt"] = tthue + ttien;
            else StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tt_nt"] = tthue + ttienNt;
            if (ChkSua_thue.IsChecked == true)
            {
                decimal tyGia = ParseDecimal(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ty_gia"], 0);
                // When the box is checked, base-currency tax is rebuilt from foreign tax times
                // ty_gia, rounded to M_ROUND decimals. Example: 10 × 2.5 = 25.
                StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_thue"] = SysFunc.Round(tthue * tyGia, StartUpTrans.M_ROUND);
             }
          
        }

        private void txtT_thue_nt_LostFocus(object sender, RoutedEventArgs e)
        {
            // Skips the handler while focus is still inside the numeric editor, or when not
            // editing.
            if (txtT_thue_nt.IsFocusWithin || !IsInEditMode.Value) return;
            if (txtT_thue_nt.Value == null || txtT_thue_nt.Value.ToString() == "")
                txtT_thue_nt.Value = 0;
            // When the voucher currency equals the base currency, t_thue is copied from t_thue_nt
            // so both tax amounts stay equal.
            if (StartUpTrans.M_ma_nt0 == txtMa_nt.Text.Trim())
                StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_thue"] = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_thue_nt"];
        }

        private void txtT_thue_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (IsInEditMode.Value) UpdateTongTT();
        }

        /// <summary>
        /// Sets t_tt to t_thue plus t_tien2, with 0 as the fallback value passed to ParseDecimal
        /// for each. Example: 20 + 200 = 220.
        /// </summary>
        void UpdateTongTT()
        {
            decimal tthue = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue"],0);
            decimal ttien = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien2"],0);
            StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tt"] = tthue + ttien;
            
        }

        private void txtT_thue_LostFocus(object sender, RoutedEventArgs e)
        {
            // Same rule as txtT_thue_nt: the box is not left empty, and a blank value becomes 0
            // once focus has really left.
            if (txtT_thue.IsFocusWithin || !IsInEditMode.Value) return;
            if (txtT_thue.Value == null || txtT_thue.Value.ToString() == "")
                txtT_thue.Value = 0;
        }

        private void txtT_thue_nt_GotFocus(object sender, RoutedEventArgs e)
        {
            // During Add, Copy or Edit, with ChkSua_thue checked and IsEInvoice false, focus is
            // set again on the box that just received it.
            if (currActionTask == ActionTask.Add || currActionTask == ActionTask.Copy ||
                currActionTask == ActionTask.Edit)
                if (ChkSua_thue.IsChecked == true && !IsEInvoice)
                    txtT_thue_nt.Focus();
        }

        private void GrdCt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!IsInEditMode.Value) return;
            // Ctrl+Up and Ctrl+Down move the active detail record through MoveUp and MoveDown.
            // Modifiers must be exactly Control, so Ctrl+Shift does not match, and the active
            // record must be a DataRecord for the cast. Other keys pass through untouched.
            switch (e.Key)
            {
                case Key.Up:
                    if (Keyboard.Modifiers == ModifierKeys.Control)
                        MoveUp((DataRecord)GrdCt.ActiveRecord);
                    break;
                case Key.Down:
                    if (Keyboard.Modifiers == ModifierKeys.Control)
                        MoveDown((DataRecord)GrdCt.ActiveRecord);
                    break;
            }
        }

        private void FormMain_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Keys are tested with IsKeyDown, so the shortcut fires on any key press while F3 or
            // F8 and either Ctrl key are held together.
            if (Keyboard.IsKeyDown(Key.F3) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                UpdateQlHD(3);
            }
            else if (Keyboard.IsKeyDown(Key.F8) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                // The stt_rec value is captured before the header row is removed, because it is
                // needed afterwards to find that voucher's detail rows.
                var currentstt = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                if (UpdateQlHD(8))
                {
                    StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString());
                    StartUpTrans.DsTrans.Tables[0].Rows.RemoveAt(iRow);
                    if (StartUpTrans.DsTrans.Tables[1].Rows.Count > 0)
                    {
                        // Select returns an array of matching detail rows, so removing them inside
                        // the loop does not alter the collection being iterated.
                        DataRow[] foundRows = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='"+currentstt+"'");
                        foreach (DataRow row in foundRows)
                        {
                            StartUpTrans.DsTrans.Tables[1].Rows.Remove(row);
                        }

                    }
                    if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                    {
                        txtNgay_ct.Text = "";
                        // Removing the last row makes iRow step back one. Example: with 3 rows and
                        // iRow 2, one removal leaves 2 rows, 2 > 1, so iRow becomes 1. Otherwise
                        // the following row has moved down into position iRow.
                        iRow = iRow > StartUpTrans.DsTrans.Tables[0].Rows.Count - 1 ? iRow - 1 : iRow;
                        StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                    }

                }
               
            }
            // Runs after every key press on the form, whether or not a shortcut matched.
            LoadButtonPhatHanh();
        }
        #endregion

        #region Control Define

        /// <summary>
        /// Rebuilds pnlSo_ct_tt as one blue underlined TextBlock per comma-separated number in the
        /// label. It acts only once the panel exists and DrillDownType is "1".
        /// </summary>
        private void lblSo_ct_tt_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (pnlSo_ct_tt == null)
            {
                return;
            }
            if (BrowseHelper.DrillDownType != "1")
            {
                return;
            }

            pnlSo_ct_tt.Children.Clear();
            // Clearing tbltt forces TableTT to query again for the voucher now displayed.
            tbltt = null;
            var txt = sender as TextBox;
            if (txt.Text.Trim() == "")
            {
                return;
            }

            string[] arrsodieuphoi = txt.Text.Trim().Split(",".ToCharArray());
            for (int i = 0; i < arrsodieuphoi.Length; i++)
            {
                if (arrsodieuphoi[i].Trim() == "") continue;
                // Every item except the last by index keeps a trailing comma for display. Example:
                // "A,B," splits into "A", "B" and "", shows "A," and "B,", and skips the empty
                // one.
                if (i < arrsodieuphoi.Length - 1) arrsodieuphoi[i] = arrsodieuphoi[i].Trim() + ",";
                var lnk = new TextBlock();
                lnk.Text = arrsodieuphoi[i].Trim();
                lnk.Foreground = Brushes.Blue;
                lnk.Margin = new Thickness(0, 0, 5, 0);
                lnk.Cursor = System.Windows.Input.Cursors.Hand;
                lnk.TextDecorations = TextDecorations.Underline;
                pnlSo_ct_tt.Children.Add(lnk);
            }
        }
        /// <summary>
        /// Loads the stt_rec, ma_ct and so_ct of the cttt20 rows pointed to by stt_rec_tt of the
        /// current voucher's cttt20 rows, keyed by Rows[iRow]. The result is cached in tbltt until
        /// lblSo_ct_tt_TextChanged clears it.
        /// </summary>
        private DataTable TableTT
        {
            get
            {
                if (tbltt != null) return tbltt;
                var str =
                            "SELECT b.stt_rec, b.ma_ct, b.so_ct FROM cttt20 a JOIN cttt20 b ON a.stt_rec_tt = b.stt_rec WHERE a.stt_rec = @Stt_rec";
                var cmd = new SqlCommand(str);
                cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString();
                tbltt = Sql.ExcuteReader(cmd).Tables[0];
                return tbltt;
            }
        }

       

        private void pnlSo_ct_tt_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var lnk = e.Source as TextBlock;
            // Commas are trimmed so a displayed "A," matches so_ct "A". The first matching row
            // opens that voucher through EditVoucherFromBrowse; if nothing matches, nothing
            // happens.
            string sotbh = lnk.Text.Trim(",".ToCharArray());
            var drstt = TableTT.Rows.Cast<DataRow>().FirstOrDefault(r => r["so_ct"].ToString().Trim() == sotbh);
            if (drstt == null) return;
            string mactSTT = drstt["ma_ct"].ToString();
            string sttrec = drstt["stt_rec"].ToString();
            SysFunc.EditVoucherFromBrowse(mactSTT, sttrec, StartupBase.SysObj.M_ProcessName);
        }

        #endregion

        private void ChkIsRecieve_Mail_Click(object sender, RoutedEventArgs e)
        {
            // Captures the state the user just clicked to. It may be reverted below to the value
            // stored in ph23.
            bool isReceiveMail = bool.Parse(ChkIsRecieve_Mail.IsChecked.ToString());
            // If isReleased reports a nonzero value for this voucher, the checkbox is reset to the
            // stored isrecieve_mail value and a message is shown instead of saving.
            if (isReleased("HD8", StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim()) != 0)
            {
                var str = "SELECT isrecieve_mail FROM ph23 WHERE stt_rec = @Stt_rec";
                var cmd = new SqlCommand(str);
                cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                // The stored value must be integer text. Only 1 checks the box; any other number
                // unchecks it.
                ChkIsRecieve_Mail.IsChecked = int.Parse(Sql.ExcuteScalar(cmd).ToString()).Equals(1);

                ExMessageBox.Show(-1579, "Hóa đơn đang được phát hành không thể sửa!", MessageBoxButton.OK,
                        MessageBoxImage.Asterisk);
            }
            else
            {
                refreshData();
                // A nonzero txtstatus after refreshData sets IsEInvoice and also restores the
                // stored value, so the click is not saved.
                if (int.Parse(txtstatus.Text) != 0)
                {
                    IsEInvoice = true;
                    var str = "SELECT isrecieve_mail FROM ph23 WHERE stt_rec = @Stt_rec";
                    var cmd = new SqlCommand(str);
                    cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                    ChkIsRecieve_Mail.IsChecked = int.Parse(Sql.ExcuteScalar(cmd).ToString()).Equals(1);
                    
                }
                else
                {
                    ChkIsRecieve_Mail.IsChecked = isReceiveMail;
                    var stt = 0;
                    if (ChkIsRecieve_Mail.IsChecked == true) stt = 1;
                    // Otherwise the new state is saved through Update_RecieveMail as 1 for checked
                    // and 0 for unchecked.
                    var str = "EXEC Update_RecieveMail @Ma_ct, @Stt_rec, @Stt";
                    var cmd = new SqlCommand(str);
                    cmd.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_ct"].ToString().Trim();
                    cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                    cmd.Parameters.Add("@Stt", SqlDbType.Int).Value = stt;
                    Sql.ExcuteNonQuery(cmd);
                }
                
            }
                

        }

        private void Chksua_tk_thue_Click(object sender, RoutedEventArgs e)
        {
            // Only checking moves focus to txtTk_thue_no; unchecking does nothing.
            if (Chksua_tk_thue.IsChecked == true)
                txtTk_thue_no.IsFocus = true;
        }

        /// <summary>
        /// Only outside edit mode: reloads customer data from v_ph28 into the "_dmkh" and "_ph"
        /// columns of the header row. The base tax columns are also overwritten unless sua_kh_thue
        /// is "1". It then refreshes the boxes, recomputes the "_ph" columns and runs
        /// PostVATFromCust.
        /// </summary>
        private void btnCap_nhat_Click(object sender, RoutedEventArgs e)
        {
            if (!IsInEditMode.Value)
            {
                var dr = StartUpTrans.DsTrans.Tables[0].DefaultView[0];

                string str = "SELECT * FROM v_ph28 WHERE stt_rec = @Stt_rec";
                var cmd = new SqlCommand(str);
                cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = dr["stt_rec"].ToString().Trim();
                DataSet ds = Sql.ExcuteReader(cmd);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataRowView r = ds.Tables[0].DefaultView[0];
                    // Chained assignment gives both columns the same value from the view row.
                    dr["ten_kh"] = dr["ten_kh_dmkh"] = r["ten_kh_dmkh"];
                    dr["ten_kh2"] = r["ten_kh2_dmkh"];
                    dr["dia_chi_ph"] = dr["dia_chi_dmkh"] = r["dia_chi_dmkh"];
                    dr["ma_so_thue_ph"] = dr["ma_so_thue_dmkh"] = r["ma_so_thue_dmkh"];
                    dr["so_cmnd_ph"] = dr["so_cmnd_dmkh"] = r["so_cmnd_dmkh"];
                    dr["so_hc_ph"] = dr["so_hc_dmkh"] = r["so_hc_dmkh"];
                    dr["ma_dv_mua_ph"] = dr["ma_dv_mua_dmkh"] = r["ma_dv_mua_dmkh"];
                    dr["e_mail_hddt_ph"] = dr["e_mail_hddt_dmkh"] = r["e_mail_hddt_dmkh"];
                    if (dr["sua_kh_thue"].ToString().Trim() != "1")
                    {
                        dr["ten_kh_thue"] = dr["ten_kh_dmkh"];
                        dr["dia_chi"] = dr["dia_chi_dmkh"];
                        dr["ma_so_thue"] = dr["ma_so_thue_dmkh"];
                        dr["so_cmnd"] = dr["so_cmnd_dmkh"];
                        dr["so_hc"] = dr["so_hc_dmkh"];
                        dr["ma_dv_mua"] = dr["ma_dv_mua_dmkh"];
                        dr["e_mail_hddt"] = dr["e_mail_hddt_dmkh"];
                    }
                }
                
                // The checked and unchecked handlers are called directly with null arguments,
                // which they do not read, to refresh the displayed boxes.
                if (dr["sua_kh_thue"].ToString().Trim() == "1")
                    txtsua_kh_thue_Checked(null, null);
                else
                    txtsua_kh_thue_Unchecked(null, null);

                DisplayVATInfoInPh(StartUpTrans.DsTrans.Tables[0].DefaultView[0]);

                // PostVATFromCust runs even when v_ph28 returned no row.
                const string query = "EXEC PostVATFromCust @Ma_ct, @Stt_rec";
                var command = new SqlCommand(query);
                command.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = StartUpTrans.Ma_ct;
                command.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = dr["stt_rec"];
                Sql.ExcuteNonQuery(command);
            }

         }

        /// <summary>
        /// Runs InsertCustInvFromVchr with the voucher code and the current header stt_rec, without
        /// reading any result.
        /// </summary>
        private void InsertCustInvFromVchr()
        {
            var dr = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
           
            const string query = "EXEC [dbo].[InsertCustInvFromVchr] @Ma_ct, @Stt_rec";
            var command = new SqlCommand(query);
            command.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = StartUpTrans.Ma_ct;
            command.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = dr["stt_rec"];
            Sql.ExcuteNonQuery(command);
            
        }

        private void btnKH_Thue_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing outside edit mode or when DaPhHddt() returns true.
            if (!IsInEditMode.Value || DaPhHddt()) return;
            var dr = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            var dialog = new KhInfoFrm
            {
                ShowMode = 1
            };
            var dr1 = dialog.ShowDialog();
            // A closed or cancelled dialog (null or false) leaves the row unchanged. On OK the
            // override flag is set and the boxes show the row's tax-customer columns.
            if (dr1 == null || !dr1.Value) return;
            dr["sua_kh_thue"] = 1;
            txtTen_kh_gc.Text = dr["ten_kh_thue"].ToString().Trim();
            txtDia_chi_gc.Text = dr["dia_chi"].ToString().Trim();
            txtMa_so_thue_gc.Text = dr["ma_so_thue"].ToString().Trim();
            txtso_cmnd.Text = dr["so_cmnd"].ToString().Trim();
            txtso_hc.Text = dr["so_hc"].ToString().Trim();
            txtma_dv_mua.Text = dr["ma_dv_mua"].ToString().Trim();
            txtemail_hddt_gc.Text = dr["e_mail_hddt"].ToString().Trim();
        }

        /// <summary>
        /// Fills all seven tax-customer boxes from the header row's base columns.
        /// </summary>
        private void txtsua_kh_thue_Checked(object sender, RoutedEventArgs e)
        {
            var dr = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            txtTen_kh_gc.Text = dr["ten_kh_thue"].ToString().Trim();
            txtDia_chi_gc.Text = dr["dia_chi"].ToString().Trim();
            txtMa_so_thue_gc.Text = dr["ma_so_thue"].ToString().Trim();
            txtso_cmnd.Text = dr["so_cmnd"].ToString().Trim();
            txtso_hc.Text = dr["so_hc"].ToString().Trim();
            txtma_dv_mua.Text = dr["ma_dv_mua"].ToString().Trim();
            txtemail_hddt_gc.Text = dr["e_mail_hddt"].ToString().Trim();

        }

        /// <summary>
        /// Clears only four boxes; the so_cmnd, so_hc and ma_dv_mua boxes keep their text.
        /// </summary>
        private void txtsua_kh_thue_Unchecked(object sender, RoutedEventArgs e)
        {
            txtTen_kh_gc.Text = "";
            txtDia_chi_gc.Text = "";
            txtMa_so_thue_gc.Text = "";
            txtemail_hddt_gc.Text = "";
        }

        private void txtsd_hddt_yn_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Guards against the handler running while txtemail_hddt_gc is still null. The box's
            // parent must be a Grid.
            if (txtemail_hddt_gc != null)
            {
                var txtParent = (Grid)txtemail_hddt_gc.Parent;
                // Any value other than "1" disables the email box and collapses its grid row to
                // height 0. A value of "1" enables it and restores height 25.
                if (txtsd_hddt_yn.Text.Trim() != "1")
                {
                    
                    txtemail_hddt_gc.IsEnabled = false;
                    txtParent.RowDefinitions[Grid.GetRow(txtemail_hddt_gc)].Height = new GridLength(0);
                }
                else
                {
                    txtemail_hddt_gc.IsEnabled = true;
                    txtParent.RowDefinitions[Grid.GetRow(txtemail_hddt_gc)].Height = new GridLength(25);
                }
            }
        }

        private bool ShowFrmKHInfo()
        {
            var r = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            // Returns true without showing the dialog when ma_so_thue_dmkh is blank and
            // is_show_vat is "1".
            if (r["ma_so_thue_dmkh"].ToString().Trim() == "" && r["is_show_vat"].ToString().Trim()=="1") return true;
            KhInfoFrm dialog = null;
            dialog = new KhInfoFrm();
            dialog.ShowDialog();
            // A dialog that does not allow saving makes the method return false.
            if (!dialog.IsAllowSave) return dialog.IsAllowSave;
            var mst = r["ma_so_thue"].ToString().Trim();
            if (!dialog.IsAllowSave && mst != "" && !SysFunc.CheckSumMaSoThue(mst))
            {
                if (!StartUpTrans.M_MST_CHECK.Equals("1"))
                {
                    ExMessageBox.Show(710, "Mã số thuế không hợp lệ, không lưu được!", MessageBoxButton.OK,
    MessageBoxImage.Asterisk);
                    txtma_so_thue.Focus();
                    return false;
                }
                ExMessageBox.Show(705, "Mã số thuế không hợp lệ!", MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);

            }
            // Picks ten_kh when M_LAN is "V", otherwise ten_kh2. If that name is blank, the
            // customer lookup is rerun and its lost-focus handler is called with null arguments.
            var tenKH = r[StartUpTrans.M_LAN.Equals("V") ? "ten_kh" : "ten_kh2"].ToString().Trim();
            if (tenKH == "")
            {
                txtMa_kh.SearchInit();
                txtMa_kh_PreviewLostFocus(txtMa_kh, null);
            }
            return dialog.IsAllowSave;
        }
        /// <summary>
        /// When sua_kh_thue is not "1", copies each base tax-customer column into its "_ph" column,
        /// falling back to the "_dmkh" value when the base value is blank. Example: ma_so_thue ""
        /// and ma_so_thue_dmkh "X" give ma_so_thue_ph "X". When the flag is "1", the row is left
        /// untouched.
        /// </summary>
        public static void DisplayVATInfoInPh(DataRowView r)
        {
            if (r["sua_kh_thue"].ToString().Trim() != "1")
            {
                r["ten_kh"] = r["ten_kh_thue"];
                // Both name columns take ten_kh_thue. If it is blank, each falls back to its own
                // "_dmkh" column below.
                r["ten_kh2"] = r["ten_kh_thue"];
                r["dia_chi_ph"] = r["dia_chi"];
                r["ma_so_thue_ph"] = r["ma_so_thue"];
                r["so_cmnd_ph"] = r["so_cmnd"];
                r["so_hc_ph"] = r["so_hc"];
                r["ma_dv_mua_ph"] = r["ma_dv_mua"];
                r["e_mail_hddt_ph"] = r["e_mail_hddt"];
                if (r["ten_kh_thue"].ToString().Trim() == "")
                {
                    r["ten_kh"] = r["ten_kh_dmkh"];
                    r["ten_kh2"] = r["ten_kh2_dmkh"];
                }
                if (r["dia_chi"].ToString().Trim() == "")
                    r["dia_chi_ph"] = r["dia_chi_dmkh"];
                if (r["ma_so_thue"].ToString().Trim() == "")
                    r["ma_so_thue_ph"] = r["ma_so_thue_dmkh"];
                if (r["so_cmnd"].ToString().Trim() == "")
                    r["so_cmnd_ph"] = r["so_cmnd_dmkh"];
                if (r["so_hc"].ToString().Trim() == "")
                    r["so_hc_ph"] = r["so_hc_dmkh"];
                if (r["ma_dv_mua"].ToString().Trim() == "")
                    r["ma_dv_mua_ph"] = r["ma_dv_mua_dmkh"];
                if (r["e_mail_hddt"].ToString().Trim() == "")
                    r["e_mail_hddt_ph"] = r["e_mail_hddt_dmkh"];
            }
        }

        /// <summary>
        /// Clears both override flags and four base tax columns, then shows the "_dmkh" values in
        /// every "_ph" column. The base so_cmnd, so_hc and ma_dv_mua columns are not cleared.
        /// </summary>
        private void CopyVATInfoInPh()
        {
            var r = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            r["sua_kh_thue"] = 0;
            r["khong_post_thue"] = 0;
            r["ten_kh_thue"] = "";
            r["dia_chi"] = "";
            r["ma_so_thue"] = "";
            r["e_mail_hddt"] = "";
            r["ten_kh"] = r["ten_kh_dmkh"];
            r["ten_kh2"] = r["ten_kh2_dmkh"];
            r["dia_chi_ph"] = r["dia_chi_dmkh"];
            r["ma_so_thue_ph"] = r["ma_so_thue_dmkh"];
            r["so_cmnd_ph"] = r["so_cmnd_dmkh"];
            r["so_hc_ph"] = r["so_hc_dmkh"];
            r["ma_dv_mua_ph"] = r["ma_dv_mua_dmkh"];
            r["e_mail_hddt_ph"] = r["e_mail_hddt_dmkh"];
        }
    }
}
