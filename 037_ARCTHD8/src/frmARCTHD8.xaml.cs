/*
 * Supplies the logic of the FrmArcthd1 voucher form: it validates detail lines, binds data, shows
 * or hides tax columns by currency, and propagates field edits. Nearly every method reads or
 * writes the header row at StartUpTrans.DsTrans.Tables[0].DefaultView[0], while the detail lines
 * live in Tables[1] and appear in GrdCt. The lost-focus handlers only act in edit mode. They
 * cascade a change to customer, account, dates, series, currency or exchange rate into dependent
 * header columns, and some trigger lookups and recalculation. A currency change flows through
 * column visibility, binding_ma_nt1, the rate lookup and then CalculateTyGia, which recomputes the
 * totals.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;

//apply these namespaces to use VoucherLib for voucher function
using SmVoucherLib;
using SysLib;
using SmDefine;
using System.ComponentModel;
using Infragistics.Windows.DataPresenter;
using System.Windows.Controls.Primitives;
using Infragistics.Windows.Editors;
using JalroTra;
using LorlaNor;
using System.Linq;
using SmErrorLib;
using ArapLib;
using System.Windows.Threading;

namespace ARCTHD8
{
    public partial class FrmArcthd1 : FormTrans
    {
        /// <summary>
        /// kiểm tra thông tin HH đặc biệt
        /// </summary>
        /// <returns></returns>
        bool checkSpecialGoodsInfo()
        {
            // Walks every detail record and stops at the first one that lacks a field required by
            // its ma_loai. On failure it shows a message, switches to the first tab, queues a
            // scroll to that record and returns false. An empty grid, or a grid whose lines all
            // pass, returns true.
            foreach (DataRecord item in GrdCt.Records)
            {
                var row = item.DataItem as DataRowView;
                // Detail lines whose ma_loai is blank or not 51, 52 or 53 are not checked at all.
                var ma_loai = row["ma_loai"].ToString().Trim();
                if (new string[] { "51", "52", "53" }.Contains(ma_loai))
                {
                    switch (ma_loai)
                    {
                        case "51":
                            // For code 51, so_khung is checked before so_may, so only the first
                            // missing field is reported.
                            if (string.IsNullOrEmpty(row["so_khung"].ToString().Trim()))
                            {
                                ExMessageBox.Show(75, "Chưa vào số khung!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                TabInfo.SelectedIndex = 0;
                                // The scroll is queued at Background priority, so it runs after
                                // the tab switch's pending layout work and not in the middle of
                                // it.
                                GrdCt.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                                         {
                                             // The foreach variable is read-only and cannot be
                                             // passed by ref, so it is copied into a local for
                                             // ScrollToRecord.
                                             var currentRecord = item;
                                             ScrollToRecord(ref GrdCt, ref currentRecord);
                                         }));
                                return false;
                            }
                            else if (string.IsNullOrEmpty(row["so_may"].ToString().Trim()))
                            {
                                ExMessageBox.Show(125, "Chưa vào số máy!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                TabInfo.SelectedIndex = 0;
                                GrdCt.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                                {
                                    var currentRecord = item;
                                    ScrollToRecord(ref GrdCt, ref currentRecord);
                                }));
                                return false;
                            }
                            break;
                        case "52":
                            // Code 52 needs only bien_kiem_soat_ptvc.
                            if (string.IsNullOrEmpty(row["bien_kiem_soat_ptvc"].ToString().Trim()))
                            {
                                ExMessageBox.Show(132, "Chưa vào biển kiểm soát phương tiện vận chuyển!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                TabInfo.SelectedIndex = 0;
                                GrdCt.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                                {
                                    var currentRecord = item;
                                    ScrollToRecord(ref GrdCt, ref currentRecord);
                                }));
                                return false;
                            }
                            break;
                        case "53":
                            // Code 53 checks four sender fields in a fixed order: name, address,
                            // mst, then sodd. Only the first empty one is reported.
                            if (string.IsNullOrEmpty(row["ten_nguoi_gui_hang"].ToString().Trim()))
                            {
                                ExMessageBox.Show(134, "Chưa vào tên người gửi hàng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                TabInfo.SelectedIndex = 0;
                                GrdCt.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                                {
                                    var currentRecord = item;
                                    ScrollToRecord(ref GrdCt, ref currentRecord);
                                }));
                                return false;
                            }
                            else if (string.IsNullOrEmpty(row["dc_nguoi_gui_hang"].ToString().Trim()))
                            {
                                ExMessageBox.Show(138, "Chưa vào địa chỉ người gửi hàng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                TabInfo.SelectedIndex = 0;
                                GrdCt.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                                {
                                    var currentRecord = item;
                                    ScrollToRecord(ref GrdCt, ref currentRecord);
                                }));
                                return false;
                            }
                            else if (string.IsNullOrEmpty(row["mst_nguoi_gui_hang"].ToString().Trim()))
                            {
                                ExMessageBox.Show(142, "Chưa vào mst người gửi hàng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                TabInfo.SelectedIndex = 0;
                                GrdCt.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                                {
                                    var currentRecord = item;
                                    ScrollToRecord(ref GrdCt, ref currentRecord);
                                }));
                                return false;
                            }
                            else if (string.IsNullOrEmpty(row["sodd_nguoi_gui_hang"].ToString().Trim()))
                            {
                                ExMessageBox.Show(147, "Chưa vào số định danh người gửi hàng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                TabInfo.SelectedIndex = 0;
                                GrdCt.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                                {
                                    var currentRecord = item;
                                    ScrollToRecord(ref GrdCt, ref currentRecord);
                                }));
                                return false;
                            }
                            break;
                    }
                }
            }
            // Reached only when no record triggered an early return.
            return true;
        }
        void LoadData()
        {
            // The header layout binds to the header table's view, and the grid binds to the detail
            // table's view.
            this.GrdLayout00.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
            GrdCt.DataSource = StartUpTrans.DsTrans.Tables[1].DefaultView;

            // Assumes at least one header row exists. Only a trimmed "0" clears IsEInvoice; blank
            // or any other value marks the voucher as e-invoiced, which makes
            // txtMa_qs_PreviewLostFocus skip its work.
            if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tinh_trang_hddt"].ToString().Trim().Equals("0")) IsEInvoice = false; else IsEInvoice = true;

            //cap nhat phieu them/sua/xem theo quyen 25
            txtStatus.ItemsSource = StartUpTrans.tbStatus.DefaultView;
            // With a single available status there is nothing to choose, so the status box is
            // disabled.
            if (SmVoucherLib.StartUpTrans.tbStatus.DefaultView.Count == 1)
            {
                this.txtStatus.IsEnabled = false;
            }
            //cap nhat phieu them/sua/xem theo quyen 25
        }
        public void ExSetFocusToolBar()
        {
            try
            {
                // Looks up the toolbar's btnNew by name. If it is not found, the following
                // BeginInvoke throws, and the catch passes the exception to ErrorLog.
                ToolBarButton btnMoi = ((FrameworkElement)this.Toolbar).FindName("btnNew") as ToolBarButton;
                Action myAction = () =>
                {
                };
                btnMoi.Dispatcher.BeginInvoke(DispatcherPriority.Background, myAction);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        void DefaultView_ListChanged(object sender, ListChangedEventArgs e)
        {
            // Any change in the watched list re-evaluates column visibility from the header row's
            // current ma_nt.
            IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
        }
        /// <summary>
        /// Applies currency-driven visibility first and then the sua_tien flag, and mirrors the two
        /// tax checkboxes into observable values. IsChecked.Value throws if a checkbox is in the
        /// indeterminate (null) state.
        /// </summary>
        void IsVisibilityFieldsXamDataGrid(string ma_nt)
        {
            IsVisibilityFieldsXamDataGridByMa_NT(ma_nt);
            IsVisibilityFieldsXamDataGridBySua_Tien();
            IsCheckedSua_Thue.Value = ChkSua_thue.IsChecked.Value;
            IsCheckedSua_HT_Thue.Value = Chksua_tk_thue.IsChecked.Value;
        }
        void IsVisibilityFieldsXamDataGridByMa_NT(string ma_nt)
        {
            // The Voucher_Ma_nt0 flags come from the header row's ma_nt, not from the parameter.
            // The parameter only decides the thue column below, so the two can differ when the
            // caller passes typed text that is not yet in the row.
            this.Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            this.Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0);
            binding_ma_nt1((StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString()).Trim());//Set Voucher_Ma_nt1
            // With M_MUTI_TAX_HDDT "1", only the thue column depends on currency: it is hidden for
            // the base currency and shown for any other. With any other setting, all five tax
            // columns are collapsed whatever the currency.
            if (StartUp.M_MUTI_TAX_HDDT == "1")
            {
                if (ma_nt == StartUpTrans.M_ma_nt0)
                {
                    GrdCt.FieldLayouts[0].Fields["thue"].Visibility = Visibility.Hidden;
                    // Hidden, unlike Collapsed, keeps its layout slot, so the cell max width is
                    // also set to 0. The else branch restores it from the field's own Width.
                    GrdCt.FieldLayouts[0].Fields["thue"].Settings.CellMaxWidth = 0;
                }
                else
                {
                    GrdCt.FieldLayouts[0].Fields["thue"].Visibility = Visibility.Visible;
                    GrdCt.FieldLayouts[0].Fields["thue"].Settings.CellMaxWidth = GrdCt.FieldLayouts[0].Fields["thue"].Width.Value.Value;
                }
            }
            else
            {
                GrdCt.FieldLayouts[0].Fields["ma_thue_i"].Visibility = Visibility.Collapsed;
                GrdCt.FieldLayouts[0].Fields["thue_suati"].Visibility = Visibility.Collapsed;
                GrdCt.FieldLayouts[0].Fields["thue_nt"].Visibility = Visibility.Collapsed;
                GrdCt.FieldLayouts[0].Fields["thue"].Visibility = Visibility.Collapsed;
                GrdCt.FieldLayouts[0].Fields["tk_thue_i"].Visibility = Visibility.Collapsed;
            }
            // Captions and tab headers are reapplied after visibility changes, and the free-field
            // captions are then loaded from the database.
            ChangeLanguage();
            UpdateTabHeaderIndex(TabInfo);

            ChangeLanguageFreeField();
        }

        public void ChangeLanguageFreeField()
        {
            // Loads the captions of the free fields m_gc_td4 to m_gc_td9 that are defined for this
            // voucher code in dmctct.
            var oCmdGetLanguageFreeField = new System.Data.SqlClient.SqlCommand();
            oCmdGetLanguageFreeField.CommandText = @"SELECT ma_dm, rtrim(caption) as caption, rtrim(caption2) caption2 
                                        FROM dbo.dmctct 
                                        WHERE ma_ct = @ma_ct AND ma_dm IN ('m_gc_td4', 'm_gc_td5', 'm_gc_td6', 
                                                                            'm_gc_td7', 'm_gc_td8', 'm_gc_td9') 
                                        ORDER BY ma_dm";
            // A null Ma_ct is sent as DBNull, and "ma_ct = NULL" matches no row in SQL, so no
            // caption changes.
            oCmdGetLanguageFreeField.Parameters.AddWithValue("@ma_ct", (object)StartUpTrans.Ma_ct ?? DBNull.Value);
            // The query runs on the calling thread; only the label updates are deferred.
            var ds = Sql.ExcuteReader(oCmdGetLanguageFreeField);

            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                // A null result or an empty table leaves every label unchanged.
                if (ds != null && ds.Tables.Count > 0)
                {
                    // Each returned row updates the matching MGT label. A code with no row keeps
                    // the label's existing content.
                    for (int i = 0; i < ds.Tables[0].DefaultView.Count; i++)
                    {
                        var ma_dm = ds.Tables[0].DefaultView[i]["ma_dm"].ToString().Trim();
                        if (ma_dm == "m_gc_td4")
                        {
                            // M_LAN "V" selects caption, and any other language value selects
                            // caption2. The same rule repeats for each label below.
                            if (StartUp.M_LAN == "V")
                                MGT4.Content = ds.Tables[0].DefaultView[i]["caption"];
                            else
                                MGT4.Content = ds.Tables[0].DefaultView[i]["caption2"];
                        }
                        else if (ma_dm == "m_gc_td5")
                        {
                            if (StartUp.M_LAN == "V")
                                MGT5.Content = ds.Tables[0].DefaultView[i]["caption"];
                            else
                                MGT5.Content = ds.Tables[0].DefaultView[i]["caption2"];
                        }
                        else if (ma_dm == "m_gc_td6")
                        {
                            if (StartUp.M_LAN == "V")
                                MGT6.Content = ds.Tables[0].DefaultView[i]["caption"];
                            else
                                MGT6.Content = ds.Tables[0].DefaultView[i]["caption2"];
                        }
                        else if (ma_dm == "m_gc_td7")
                        {
                            if (StartUp.M_LAN == "V")
                                MGT7.Content = ds.Tables[0].DefaultView[i]["caption"];
                            else
                                MGT7.Content = ds.Tables[0].DefaultView[i]["caption2"];
                        }
                        else
                            if (ma_dm == "m_gc_td8")
                        {
                            if (StartUp.M_LAN == "V")
                                MGT8.Content = ds.Tables[0].DefaultView[i]["caption"];
                            else
                                MGT8.Content = ds.Tables[0].DefaultView[i]["caption2"];
                        }
                        else
                            if (ma_dm == "m_gc_td9")
                        {
                            if (StartUp.M_LAN == "V")
                                MGT9.Content = ds.Tables[0].DefaultView[i]["caption"];
                            else
                                MGT9.Content = ds.Tables[0].DefaultView[i]["caption2"];
                        }
                    }
                }
            }));
        }

        void IsVisibilityFieldsXamDataGridBySua_Tien()
        {
            // Mirrors the sua_tien checkbox into the observable flag used by the grid. It throws
            // if the checkbox state is null.
            IsCheckedSua_tien.Value = Chksua_tien.IsChecked.Value;
        }
        /// <summary>
        /// Returns defaultvalue only for a null obj. Any other input goes through decimal.TryParse,
        /// which sets result to 0 when parsing fails.
        /// </summary>
        public static decimal ParseDecimal(object obj, decimal defaultvalue)
        {
            decimal result = defaultvalue;
            // Example: ParseDecimal(null, 5) returns 5, ParseDecimal("12.5", 5) returns 12.5, and
            // ParseDecimal(DBNull.Value, 5) returns 0, because DBNull's text is empty and does not
            // parse.
            decimal.TryParse(obj == null ? defaultvalue.ToString() : obj.ToString(), out result);
            return result;
        }
        void LoadDataDu13()
        {
            // Shows the balance returned by GetSdkh13 for the header's current customer and
            // account, so it must be called again after either of them changes.
            this.txtSoDuKH.Value = ArapLib.ArFuncLib.GetSdkh13(StartupBase.SysObj, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh"].ToString(), StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nx"].ToString());
        }

        private void txtMa_kh_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Nothing happens unless the customer lookup value actually changed.
            if (!this.txtMa_kh.IsDataChanged) return;
            if (this.IsInEditMode.Value)
            {
                DataRowView rowMain = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                DataRow drKh = this.txtMa_kh.RowResult;
                //Nếu nhập sai hoặc để trống thì ko ;à udpate lookupeditor
                if (drKh == null || string.IsNullOrEmpty(txtMa_kh.Text.Trim())) return;
                if (this.txtMa_kh.IsDataChanged)
                {
                    rowMain["loai_kh"] = drKh["loai_kh"].ToString().Trim();
                    rowMain["isrecieve_mail"] = 0;
                    // A null sender marks a call from code rather than from focus loss. Such a
                    // call keeps the existing sua_kh_thue, is_show_vat and identity fields, and
                    // never opens the customer info form.
                    if (sender != null)
                    {
                        rowMain["sua_kh_thue"] = 0;
                        rowMain["is_show_vat"] = 0;
                        sua_ma_kh = true;
                        // update so_cmnd 
                        if (e != null && this.txtMa_kh.RowResult != null)
                        {
                            rowMain["so_cmnd"] = this.txtMa_kh.RowResult["so_cmnd"];
                            rowMain["so_hc"] = this.txtMa_kh.RowResult["so_hc"];
                            rowMain["ma_dv_mua"] = this.txtMa_kh.RowResult["ma_dv_mua"];
                        }
                        // update so_cmnd 
                    }
                    rowMain["loai_kh"] = drKh["loai_kh"].ToString().Trim();
                    rowMain["isrecieve_mail"] = 0;
                    // M_ong_ba "0" always replaces the buyer name with the customer's doi_tac. Any
                    // other value fills it only when it is still blank.
                    if (StartUpTrans.M_ong_ba == "0")
                        this.txtOng_ba.Text = this.txtMa_kh.RowResult["doi_tac"].ToString();
                    else if (string.IsNullOrEmpty(this.txtOng_ba.Text.Trim()))
                        this.txtOng_ba.Text = this.txtMa_kh.RowResult["doi_tac"].ToString();
                    // The buyer name stays editable when M_ong_ba is "1" or when the customer has
                    // no doi_tac to supply.
                    this.CustomerNameFieldEditable.Value = StartUpTrans.M_ong_ba == "1" || string.IsNullOrEmpty(this.txtMa_kh.RowResult["doi_tac"].ToString().Trim());
                    // A customer with an account code fills ma_nx only if ma_nx is empty. The
                    // names are cleared first, so a failed account lookup leaves them blank
                    // instead of keeping an earlier account's names.
                    if ((drKh["tk"].ToString().Trim() != ""))
                    {
                        if (rowMain["ma_nx"].ToString().Trim() == "")
                        {
                            rowMain["ten_nx"] = "";
                            rowMain["ten_nx2"] = "";
                            this.txtMa_nx.Text = drKh["tk"].ToString().Trim();
                            this.txtMa_nx.SearchInit();
                            if (this.txtMa_nx.RowResult != null)
                            {
                                rowMain["ten_nx"] = this.txtMa_nx.RowResult["ten_nx"].ToString();
                                rowMain["ten_nx2"] = this.txtMa_nx.RowResult["ten_nx2"].ToString();
                            }
                        }

                        // Only in the Edit action does tk_thue_no follow the customer's account,
                        // and only while the tax account override box is not checked.
                        if (currActionTask == ActionTask.Edit)
                        {
                            if (Chksua_tk_thue.IsChecked != true) rowMain["tk_thue_no"] = drKh["tk"].ToString().Trim();
                        }
                    }
                    // The department defaults to the customer's ma_nvbh, but only if the lookup
                    // row has that column and ma_bp is empty.
                    if (string.IsNullOrEmpty(rowMain["ma_bp"].ToString().Trim()) && drKh.Table.Columns.Contains("ma_nvbh"))
                        rowMain["ma_bp"] = drKh["ma_nvbh"].ToString().Trim();
                    UpdateVATInfo(drKh, sender);
                    if (sender != null)
                    {
                        // The customer info form opens when any of tax code, address or name is
                        // missing on the customer record.
                        bool isShowKHInfo = true;
                        if (!string.IsNullOrEmpty(drKh["ma_so_thue"].ToString().Trim())
                            && !string.IsNullOrEmpty(drKh["dia_chi"].ToString().Trim())
                            && !string.IsNullOrEmpty(drKh["ten_kh"].ToString().Trim()))
                        {
                            isShowKHInfo = false;
                        }
                        //đưa ra form thông tin KH
                        if (isShowKHInfo) ShowFrmKHInfo();
                    }
                    // Refreshes the balance, since the customer and possibly ma_nx have just
                    // changed.
                    LoadDataDu13();
                }
                rowMain["tk_nh"] = drKh["tk_nh"].ToString().Trim();
                // Reapplies the current sua_kh_thue state by calling the checkbox handlers
                // directly with null arguments.
                if (rowMain["sua_kh_thue"].ToString().Trim() == "1")
                    this.txtsua_kh_thue_Checked(null, null);
                else
                    this.txtsua_kh_thue_Unchecked(null, null);
                // The payment term is taken from the customer only when none is set. The search
                // then loads its row, and ht_tt is filled only if it is still empty.
                if (string.IsNullOrEmpty(rowMain["ma_thck"].ToString().Trim()))
                {
                    this.txtma_thck.Text = this.txtMa_kh.RowResult["ma_thck"].ToString().Trim();
                }
                this.txtma_thck.SearchInit();
                if (this.txtma_thck.RowResult != null && string.IsNullOrEmpty(rowMain["ht_tt"].ToString().Trim()))
                {
                    rowMain["ht_tt"] = this.txtma_thck.RowResult["ht_tt"].ToString().Trim();
                }
            }
        }

        private void txtDia_chi_GotFocus(object sender, RoutedEventArgs e)
        {
            // When the address box must not take focus, it forwards focus by sending Tab, or
            // Shift+Tab if the user arrived with Shift+Tab, so the direction of movement is kept.
            if (!txtDiaChiFocusable)
            {
                if (Keyboard.IsKeyDown(Key.Tab) && Keyboard.Modifiers == ModifierKeys.Shift)
                    WinAPISenkey.SenKey(ModifierKeys.Shift, Key.Tab);
                else
                    WinAPISenkey.SenKey(ModifierKeys.None, Key.Tab);
            }
        }

        private void txtMa_nx_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!IsEditMode) return;
            if (!string.IsNullOrEmpty(txtMa_nx.Text.Trim()))
            {
                // Resolves the lookup if no row was loaded yet. A code that matches nothing leaves
                // the header row untouched.
                if (txtMa_nx.RowResult == null) txtMa_nx.SearchInit();
                if (txtMa_nx.RowResult != null)
                {
                    // tk_thue_no follows the chosen account only while sua_tkthue is "0".
                    if (StartUpTrans.DsTrans.Tables[0].Rows[iRow]["sua_tkthue"].ToString() == "0")
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tk_thue_no"] = txtMa_nx.RowResult["ma_nx"].ToString().Trim();

                    // Only the name column for the active language is written. M_LAN is compared
                    // in upper case, so "v" also counts as Vietnamese.
                    if (M_LAN.ToUpper().Equals("V"))
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_nx"] = txtMa_nx.RowResult["ten_nx"].ToString();
                    else
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_nx2"] = txtMa_nx.RowResult["ten_nx2"].ToString();
                }
            }
            // Runs in edit mode even when the account is empty, so the balance always reflects the
            // current header values.
            LoadDataDu13();
        }

        private void txtNgay_ct_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!IsEditMode) return;
            // An empty document date becomes the current date and time.
            if (txtNgay_ct.Value == DBNull.Value)
                txtNgay_ct.Value = DateTime.Now;

            // Once focus has left, in Save, Edit or Copy, and with a document date set, the
            // invoice date is overwritten with the date part. That happens when M_Ngay_lct is "0"
            // or the invoice date is still default. Example: M_Ngay_lct "1" with an invoice date
            // already entered keeps that date.
            if (!this.txtNgay_ct.IsFocusWithin)
                if (currActionTask == ActionTask.Save || currActionTask == ActionTask.Edit || currActionTask == ActionTask.Copy)
                    if (!(!StartUp.M_Ngay_lct.Equals("0") && this.txtNgay_lhd.dValue != new DateTime()) && this.txtNgay_ct.dValue != new DateTime())
                        this.txtNgay_lhd.Value = this.txtNgay_ct.dValue.Date;
        }

        private void txtNgay_lhd_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!IsEditMode) return;
            // This only warns and does not change either date. It compares the formatted values,
            // so a time-of-day difference alone also triggers it.
            if (!this.txtNgay_lhd.IsFocusWithin && this.IsInEditMode.Value)
                if (this.txtNgay_ct.Value.ToString() != this.txtNgay_lhd.Value.ToString())
                {
                    ExMessageBox.Show(795, "Ngày lập chứng từ khác với ngày hạch toán!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
        }

        private void txtMa_qs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!IsInEditMode.Value) return;
            // Series changes on an e-invoiced voucher leave the header row as it is.
            if (IsEInvoice) return;
            DataRowView rowMain = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            // Nothing is updated when the series lookup has not resolved.
            DataRow drMauKyHieu = txtMa_qs.RowResult;
            if (drMauKyHieu == null) return;
            rowMain["so_seri"] = drMauKyHieu["so_seri"].ToString().Trim();
            rowMain["sd_hddt_yn"] = this.GetSd_hddt_yn(drMauKyHieu["is_hddt"]);
            // A series that is not for electronic invoices clears the invoice rate, processing
            // flag and adjustment note.
            if (rowMain["sd_hddt_yn"].ToString().Trim() == "0")
            {
                rowMain["ty_gia_hd"] = 0;
                rowMain["xu_ly_hddt"] = 0;
                rowMain["gc_dc_hddt"] = string.Empty;
            }
            if (IsInEditMode.Value)
                if (!string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs"].ToString()))
                {
                    // A new number is needed when so_ct is blank, or under IsNd51 when the series
                    // was just changed.
                    if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"].ToString().Trim()) || (IsNd51 && this.txtMa_qs.IsDataChanged))
                    {
                        // A cached number is reused when one exists, the series still equals the
                        // one it was issued for, and IsNd51 is off. Example: with so_cttmp "0005"
                        // cached for ma_qstmp "A" and so_ct blank, series "A" restores "0005"
                        // without calling GetNewSoct.
                        if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cttmp"].ToString().Trim())
                            || !StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs"].ToString().Trim().Equals(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qstmp"].ToString().Trim())
                            || IsNd51)
                        {
                            // The new number and its series are cached together, so later passes
                            // can tell whether the cache still applies.
                            txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, this.txtMa_qs.Text);
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cttmp"] = txtSo_ct.Text;
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qstmp"] = txtMa_qs.Text;
                        }
                        else txtSo_ct.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cttmp"].ToString().Trim();
                    }
                    // Whenever CheckValidSoct returns true, the number is replaced by a fresh one
                    // and the cache is updated the same way.
                    if (CheckValidSoct(StartupBase.SysObj, this.txtMa_qs.Text, this.txtSo_ct.Text, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()))
                    {
                        txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, this.txtMa_qs.Text);
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cttmp"] = txtSo_ct.Text;
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qstmp"] = txtMa_qs.Text;
                    }
                    // Electronic-invoice series copy their template and serial into the hddt
                    // columns, and other series blank them.
                    if ((int)this.GetSd_hddt_yn(drMauKyHieu["is_hddt"]) == 1)
                    {
                        rowMain["mau_hddt"] = drMauKyHieu["mau_hd"].ToString();
                        rowMain["so_seri_hddt"] = drMauKyHieu["so_seri"].ToString();
                        // so_ct is right-aligned with spaces to the database field length.
                        // Example: a length of 12 and so_ct "123" give nine spaces followed by
                        // "123".
                        rowMain["so_ct_hddt"] = rowMain["so_ct"].ToString().Trim().PadLeft(SysO.GetDatabaseFieldLength("so_ct"), ' ');
                    }
                    else
                    {
                        rowMain["mau_hddt"] = string.Empty;
                        rowMain["so_seri_hddt"] = string.Empty;
                        rowMain["so_ct_hddt"] = string.Empty;
                    }
                    // Template values overwrite the row only when non-empty, so a blank template
                    // field keeps what the row already has.
                    if (!string.IsNullOrEmpty(drMauKyHieu["so_lien_hd"].ToString())) rowMain["so_lien_hd"] = drMauKyHieu["so_lien_hd"];
                    if (!string.IsNullOrEmpty(drMauKyHieu["ten_lien1"].ToString())) rowMain["ten_lien1"] = drMauKyHieu["ten_lien1"].ToString();
                    if (!string.IsNullOrEmpty(drMauKyHieu["ten_lien2"].ToString())) rowMain["ten_lien2"] = drMauKyHieu["ten_lien2"].ToString();
                    if (!string.IsNullOrEmpty(drMauKyHieu["ten_lien3"].ToString())) rowMain["ten_lien3"] = drMauKyHieu["ten_lien3"].ToString();
                    if (!string.IsNullOrEmpty(drMauKyHieu["ten_lien4"].ToString())) rowMain["ten_lien4"] = drMauKyHieu["ten_lien4"].ToString();
                    if (!string.IsNullOrEmpty(drMauKyHieu["ten_lien5"].ToString())) rowMain["ten_lien5"] = drMauKyHieu["ten_lien5"].ToString();
                    if (!string.IsNullOrEmpty(drMauKyHieu["ten_lien6"].ToString())) rowMain["ten_lien6"] = drMauKyHieu["ten_lien6"].ToString();
                    if (!string.IsNullOrEmpty(drMauKyHieu["ten_lien7"].ToString())) rowMain["ten_lien7"] = drMauKyHieu["ten_lien7"].ToString();
                    if (!string.IsNullOrEmpty(drMauKyHieu["ten_lien8"].ToString())) rowMain["ten_lien8"] = drMauKyHieu["ten_lien8"].ToString();
                    if (!string.IsNullOrEmpty(drMauKyHieu["ten_lien9"].ToString())) rowMain["ten_lien9"] = drMauKyHieu["ten_lien9"].ToString();
                    if (!string.IsNullOrEmpty(drMauKyHieu["ten_dn_in"].ToString())) rowMain["ten_dn_in"] = drMauKyHieu["ten_dn_in"].ToString();
                    if (!string.IsNullOrEmpty(drMauKyHieu["mst_dn_in"].ToString())) rowMain["mst_dn_in"] = drMauKyHieu["mst_dn_in"].ToString();
                    if (!string.IsNullOrEmpty(drMauKyHieu["mau_hd"].ToString())) rowMain["mau_hd"] = drMauKyHieu["mau_hd"].ToString();
                    if (!string.IsNullOrEmpty(drMauKyHieu["ma_file"].ToString())) rowMain["ma_file"] = drMauKyHieu["ma_file"].ToString();
                }
        }

        private void binding_ma_nt1(string ma_nt_ph)
        {
            #region

            // An empty currency takes only the first rule: true when the base currency is VND and
            // M_RELEASED_FC is "1".
            if (string.IsNullOrEmpty(ma_nt_ph))
            {
                if (StartUpTrans.M_ma_nt0.Equals("VND") && StartUp.M_RELEASED_FC.Equals("1"))
                    this.Voucher_Ma_nt1.Value = true;
                else
                    this.Voucher_Ma_nt1.Value = false;
            }
            else
            {
                // A non-empty currency also gives true when the base currency is not VND,
                // M_RELEASED_FC is "1" and the voucher currency is VND. Example: base "USD",
                // released "1", ma_nt "VND" gives true, while ma_nt "EUR" gives false.
                if (StartUpTrans.M_ma_nt0.Equals("VND") && StartUp.M_RELEASED_FC.Equals("1"))
                    this.Voucher_Ma_nt1.Value = true;
                else if (!StartUpTrans.M_ma_nt0.Equals("VND") && StartUp.M_RELEASED_FC.Equals("1") && ma_nt_ph.Equals("VND"))
                    this.Voucher_Ma_nt1.Value = true;
                else this.Voucher_Ma_nt1.Value = false;
            }
            #endregion
        }

        private void txtMa_nt_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!IsEditMode) return;
            // Guards against running before the form's Voucher_Ma_nt0 value exists.
            if (this.Voucher_Ma_nt0 == null) return;
            if (this.txtMa_nt.IsDataChanged)
            {
                // Visibility is driven by the typed currency text so that the tax columns match
                // the new choice at once.
                this.IsVisibilityFieldsXamDataGridByMa_NT(txtMa_nt.Text.Trim());
                if (txtMa_nt.RowResult != null)
                {
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["loai_tg"] = txtMa_nt.RowResult["loai_tg"];
                    // The base currency fixes both rates at 1. Any other currency takes its rate
                    // for the document date from GetRates.
                    if (txtMa_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                    {
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"] = 1;
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_giaf"] = 1;
                    }
                    else
                    {
                        this.txtTy_gia.Value = StartUp.GetRates(this.txtMa_nt.Text.Trim(), Convert.ToDateTime(txtNgay_ct.Value).Date);
                    }
                }
                binding_ma_nt1(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim());
                // A currency change clears the invoice rate, then refreshes its label and
                // recomputes the totals with the new rate.
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia_hd"] = DBNull.Value;
                SetLabelTyGiaHD();
                CalculateTyGia();
            }
        }

        private void txtTy_gia_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!IsEditMode) return;
            // setTy_gia_hd runs before the View/Delete check, so it also runs in those actions.
            setTy_gia_hd(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim());
            if (currActionTask == ActionTask.View || currActionTask == ActionTask.Delete) return;
            // A cleared rate is stored as 0, which makes CalculateTyGia skip its recalculation.
            if (txtTy_gia.Value == DBNull.Value)
            {
                txtTy_gia.Value = 0;
            }
            // Recalculation happens only when the rate really changed. The flag is toggled rather
            // than set, so every change produces a new value that observers can react to.
            if (txtTy_gia.OldValue != this.txtTy_gia.nValue)
            {
                this.CalculateTyGia();
                this.Ty_Gia_ValueChange.Value = !this.Ty_Gia_ValueChange.Value;
            }
        }

        private void CalculateTyGia()
        {
            // The rate is read from the header row, and an empty or unparsable value yields 0
            // through ParseDecimal.
            decimal ty_gia = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"], 0);
            int sua_tien = 0;
            int.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString(), out sua_tien);
            // With a zero rate nothing is recalculated. Otherwise three base/foreign column pairs
            // of the detail view are updated, followed by UpdateTotalHT.
            if (ty_gia != 0)
            {
                UpdateTotal(StartUpTrans.DsTrans.Tables[1].DefaultView, "tien2", "tien_nt2");
                UpdateTotal(StartUpTrans.DsTrans.Tables[1].DefaultView, "thue", "thue_nt");
                UpdateTotal(StartUpTrans.DsTrans.Tables[1].DefaultView, "gia2", "gia_nt2");
                UpdateTotalHT();
            }
        }
    }
}
