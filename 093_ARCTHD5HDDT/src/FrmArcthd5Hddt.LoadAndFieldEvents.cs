/*
 * Binds the voucher header (first row of table 0) and detail lines (table 1) of the shared
 * transaction data set to the form and its grid, and keeps them in step as the user edits.
 * Lost-focus handlers on the customer, account, currency, series and date fields copy looked-up
 * values into the header row and trigger follow-up work such as balance reloads and document
 * numbering. Grid columns are shown or hidden by goods type and by whether the currency is the
 * base currency. A rate or currency change recomputes base-currency amounts: CalculateTyGia
 * converts every line through UpdateTotal, sets tax, then calls UpdateTotalHT.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using Infragistics.Windows.OutlookBar.Events;
using Infragistics.Documents.Excel;
using Infragistics.Windows.Controls;

using JalroTra;
using SmErrorLib;
using Infragistics.Windows.Controls.Events;
using System.Windows.Documents;
using System.Data.Common;
using JalroTra;
using System.Windows.Threading;
using ArapLib;


namespace ARCTHD5_HDDT
{
    public partial class FrmArcthd5Hddt : SmVoucherLib.FormTrans
    {
        #region Fields
        #endregion Fields
        /// <summary>
        /// Collects the distinct trimmed ma_loai codes of the detail lines. Code 51 shows the frame
        /// and engine columns, 52 the transport plate column, and 53 the four sender columns; every
        /// group whose code is absent is collapsed. Example: lines coded "51", "51", "53" give
        /// {"51","53"}, so frame, engine and sender columns show and the plate column collapses.
        /// </summary>
        public void handleFieldsByGoodsTypeTT70()
        {
            // Grouping on the trimmed code makes "51 " and "51" one key.
            string[] typeGoods = (from x in SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>()
                                  group x by x["ma_loai"].ToString().Trim() into g
                                  select g.Key).ToArray();
            // With no detail lines nothing is touched, so the columns keep whatever visibility
            // they had before.
            if(typeGoods.Length != 0)
            {
                // The chained assignment gives frame and engine number the same visibility.
                GrdCt.FieldLayouts[0].Fields["so_khung"].Visibility = GrdCt.FieldLayouts[0].Fields["so_may"].Visibility = typeGoods.Any(x => x == "51") ? Visibility.Visible : Visibility.Collapsed;
                GrdCt.FieldLayouts[0].Fields["bien_kiem_soat_ptvc"].Visibility = typeGoods.Any(x => x == "52") ? Visibility.Visible : Visibility.Collapsed;

                var senderNameField = GrdCt.FieldLayouts[0].Fields["ten_nguoi_gui_hang"];
                var senderAddressField = GrdCt.FieldLayouts[0].Fields["dc_nguoi_gui_hang"];
                var senderTaxCodeField = GrdCt.FieldLayouts[0].Fields["mst_nguoi_gui_hang"];

                // The four sender columns always share one visibility.
                senderNameField.Visibility = senderAddressField.Visibility = senderTaxCodeField.Visibility = GrdCt.FieldLayouts[0].Fields["sodd_nguoi_gui_hang"].Visibility = typeGoods.Any(x => x == "53") ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Walks the grid records in grid order and stops at the first line whose goods type needs
        /// a field that is blank. Whitespace-only values count as blank. It then shows a message,
        /// switches to the first tab, queues a jump to the missing cell, and returns false. Returns
        /// true when every line passes or the grid is empty.
        /// </summary>
        private bool checkSpecialGoodsInfo()
        {
            foreach(var item in GrdCt.Records)
            {
                // Each record is taken to be a DataRecord whose item is a DataRowView.
                DataRowView dr_goods = (item as Infragistics.Windows.DataPresenter.DataRecord).DataItem as DataRowView;
                string ma_loai = dr_goods["ma_loai"].ToString().Trim();

                // Only codes 51, 52 and 53 are checked; any other code passes.
                switch (ma_loai)
                {
                    case "51": //Ô tô, xe máy.
                        // Frame number is checked before engine number, so a line missing both
                        // reports only the frame number.
                        if(string.IsNullOrEmpty(dr_goods["so_khung"].ToString().Trim()))
                        {
                            JalroTra.ExMessageBox.Show(75, "Chưa vào số khung!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            TabInfo.SelectedIndex = 0;
                            // Queued at Background priority so the scroll and edit-mode change run
                            // after the tab switch and higher-priority work already queued on the
                            // dispatcher.
                            GrdCt.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate ()
                            {
                                (item as Infragistics.Windows.DataPresenter.DataRecord).BringIntoView();
                                GrdCt.FieldLayouts[0].Fields["so_khung"].IsInEditMode = true;
                            }));
                            return false;
                        }
                        if(string.IsNullOrEmpty(dr_goods["so_may"].ToString().Trim()))
                        {
                            JalroTra.ExMessageBox.Show(125, "Chưa vào số máy!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            TabInfo.SelectedIndex = 0;
                            GrdCt.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate ()
                            {
                                (item as Infragistics.Windows.DataPresenter.DataRecord).BringIntoView();
                                GrdCt.FieldLayouts[0].Fields["so_may"].IsInEditMode = true;
                            }));
                            return false;
                        }
                        break;
                    case "52": //Hàng hóa vận tải bằng phương tiện đường bộ.
                        if (string.IsNullOrEmpty(dr_goods["bien_kiem_soat_ptvc"].ToString().Trim()))
                        {
                            JalroTra.ExMessageBox.Show(132, "Chưa vào biển kiểm soát phương tiện vận chuyển!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            TabInfo.SelectedIndex = 0;
                            GrdCt.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate ()
                            {
                                (item as Infragistics.Windows.DataPresenter.DataRecord).BringIntoView();
                                GrdCt.FieldLayouts[0].Fields["bien_kiem_soat_ptvc"].IsInEditMode = true;
                            }));
                            return false;
                        }
                        break;
                    case "53": //Hàng hóa xuất khẩu, nhập khẩu tại khu vực cửa khẩu, kho ngoại quan.
                        // Checked in order: name, address, tax code, identifier number. The first
                        // blank one is the only one reported.
                        if (string.IsNullOrEmpty(dr_goods["ten_nguoi_gui_hang"].ToString().Trim()))
                        {
                            JalroTra.ExMessageBox.Show(134, "Chưa vào tên người gửi hàng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            TabInfo.SelectedIndex = 0;
                            GrdCt.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate ()
                            {
                                (item as Infragistics.Windows.DataPresenter.DataRecord).BringIntoView();
                                GrdCt.FieldLayouts[0].Fields["ten_nguoi_gui_hang"].IsInEditMode = true;
                            }));
                            return false;
                        }
                        if (string.IsNullOrEmpty(dr_goods["dc_nguoi_gui_hang"].ToString().Trim()))
                        {
                            JalroTra.ExMessageBox.Show(138, "Chưa vào địa chỉ người gửi hàng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            TabInfo.SelectedIndex = 0;
                            GrdCt.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate ()
                            {
                                (item as Infragistics.Windows.DataPresenter.DataRecord).BringIntoView();
                                GrdCt.FieldLayouts[0].Fields["dc_nguoi_gui_hang"].IsInEditMode = true;
                            }));
                            return false;
                        }
                        if (string.IsNullOrEmpty(dr_goods["mst_nguoi_gui_hang"].ToString().Trim()))
                        {
                            JalroTra.ExMessageBox.Show(142, "Chưa vào mst người gửi hàng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            TabInfo.SelectedIndex = 0;
                            GrdCt.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate ()
                            {
                                (item as Infragistics.Windows.DataPresenter.DataRecord).BringIntoView();
                                GrdCt.FieldLayouts[0].Fields["mst_nguoi_gui_hang"].IsInEditMode = true;
                            }));
                            return false;
                        }
                        if (string.IsNullOrEmpty(dr_goods["sodd_nguoi_gui_hang"].ToString().Trim()))
                        {
                            JalroTra.ExMessageBox.Show(147, "Chưa vào số định danh người gửi hàng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            TabInfo.SelectedIndex = 0;
                            GrdCt.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate ()
                            {
                                (item as Infragistics.Windows.DataPresenter.DataRecord).BringIntoView();
                                GrdCt.FieldLayouts[0].Fields["sodd_nguoi_gui_hang"].IsInEditMode = true;
                            }));
                            return false;
                        }
                        break;
                    default:
                        break;
                }
            }

            return true;
        }
        /// <summary>
        /// Points both header layouts at the header view, the grid at the detail view, and the
        /// status box at the status table. Then it sets IsEInvoice from the header. It reads
        /// DefaultView[0], so the header view must already hold a row.
        /// </summary>
        private void LoadData()
        {
            GrdLayout00.DataContext = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView;
			
			gridlayout50.DataContext = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView;
            GrdCt.DataSource = SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView;
            txtStatus.ItemsSource = SmVoucherLib.StartUpTrans.tbStatus.DefaultView;
            // With a single status there is nothing to choose, so the box is disabled.
            if (SmVoucherLib.StartUpTrans.tbStatus.DefaultView.Count == 1)
            {
                txtStatus.IsEnabled = false;
            }
            // Only a trimmed "0" gives false; any other value, including DBNull (whose ToString is
            // empty), gives true.
            if (SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tinh_trang_hddt"].ToString().Trim().Equals("0"))
                this.IsEInvoice = false;
            else
                this.IsEInvoice = true;

        }

        /// <summary>
        /// Finds the toolbar button named btnNew and queues a focus call at Background priority, so
        /// it runs after current input handling. Only the lookup and the queuing are inside the
        /// try; Focus itself runs later on the dispatcher.
        /// </summary>
        public void ExSetFocusToolBar()
        {
            try
            {
                var btn = (Toolbar.FindName("btnNew") as JalroTra.ToolBarButton);

                Action actionset = () =>
                {
                    btn.Focus();
                };
                btn.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, actionset);
            }
            catch (Exception ex)
            {

                ErrorLog.CatchMessage(ex);
            }
        }
        #region UpdateView
        /// <summary>
        /// On each change of the view it is attached to, reapplies column visibility from the
        /// header row's current currency.
        /// </summary>
        void DefaultView_ListChanged(object sender, System.ComponentModel.ListChangedEventArgs e)
        {
            IsVisibilityFieldsXamDataGrid(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
        }
        /// <summary>
        /// Applies currency-based column visibility, copies the edit-amount checkbox into its flag,
        /// then passes the trimmed header currency to binding_ma_nt1.
        /// </summary>
        private void IsVisibilityFieldsXamDataGrid(string ma_nt)
        {
            IsVisibilityFieldsXamDataGridByMa_NT(ma_nt);
            IsVisibilityFieldsXamDataGridBySua_Tien();
            binding_ma_nt1(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim());
        }
        /// <summary>
        /// Compares the given code with the base currency M_ma_nt0. Equal hides tien2, gia and thue
        /// and sets their CellMaxWidth to 0, because Hidden alone keeps the column's space in WPF
        /// layout. Otherwise it shows them and caps each at its declared width. It then refreshes
        /// the base-currency flag, captions and tab headers.
        /// </summary>
        private void IsVisibilityFieldsXamDataGridByMa_NT(string ma_nt)
        {
            if (ma_nt == SmVoucherLib.StartUpTrans.M_ma_nt0)
            {
                GrdCt.FieldLayouts[0].Fields["tien2"].Visibility = System.Windows.Visibility.Hidden;
				GrdCt.FieldLayouts[0].Fields["gia"].Visibility = System.Windows.Visibility.Hidden;
                GrdCt.FieldLayouts[0].Fields["thue"].Visibility = System.Windows.Visibility.Hidden;
                GrdCt.FieldLayouts[0].Fields["tien2"].Settings.CellMaxWidth = 0;
                GrdCt.FieldLayouts[0].Fields["gia"].Settings.CellMaxWidth = 0;
                GrdCt.FieldLayouts[0].Fields["thue"].Settings.CellMaxWidth = 0;

            }
            else
            {
                GrdCt.FieldLayouts[0].Fields["tien2"].Visibility = System.Windows.Visibility.Visible;
				GrdCt.FieldLayouts[0].Fields["gia"].Visibility = System.Windows.Visibility.Visible;
                GrdCt.FieldLayouts[0].Fields["thue"].Visibility = System.Windows.Visibility.Visible;
                // Width.Value.Value needs each of these fields to have a width set; reading Value
                // of an empty nullable throws.
                GrdCt.FieldLayouts[0].Fields["tien2"].Settings.CellMaxWidth = GrdCt.FieldLayouts[0].Fields["tien2"].Width.Value.Value;
                GrdCt.FieldLayouts[0].Fields["gia"].Settings.CellMaxWidth = GrdCt.FieldLayouts[0].Fields["gia"].Width.Value.Value;
                GrdCt.FieldLayouts[0].Fields["thue"].Settings.CellMaxWidth = GrdCt.FieldLayouts[0].Fields["thue"].Width.Value.Value;
            }
            // These lines read the header row, not the ma_nt argument. Value is true only when the
            // untrimmed header currency equals M_ma_nt0.
            Voucher_Ma_nt0.Text = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            Voucher_Ma_nt0.Value = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(SmVoucherLib.StartUpTrans.M_ma_nt0);
            // Runs after the visibility changes so captions and tab headers match the columns now
            // shown.
            this.ChangeLanguage();
            this.UpdateTabHeaderIndex(TabInfo);
            this.ChangeLanguageFreeField();
        }

        /// <summary>
        /// Reads the captions of the free fields m_gc_td4 to m_gc_td9 for the current voucher code
        /// from dmctct, trimmed and sorted by ma_dm.
        /// </summary>
        public void ChangeLanguageFreeField()
        {
            var cmd = new SqlCommand();
            cmd.CommandText = @"SELECT ma_dm, rtrim(caption) as caption, rtrim(caption2) caption2 
                                        FROM dbo.dmctct 
                                        WHERE ma_ct = @ma_ct AND ma_dm IN ('m_gc_td4', 'm_gc_td5', 'm_gc_td6', 
                                                                            'm_gc_td7', 'm_gc_td8', 'm_gc_td9') 
                                        ORDER BY ma_dm";
            // A parameter whose Value is plain null is treated by SqlClient as not supplied, so a
            // null Ma_ct is sent as DBNull.
            cmd.Parameters.AddWithValue("@ma_ct", (object)SmVoucherLib.StartUpTrans.Ma_ct ?? DBNull.Value);

            var ds = JalroTra.Sql.ExcuteReader(cmd);

            Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
            {
            }));
        }


        /// <summary>
        /// IsChecked.Value requires the checkbox to hold true or false, not null.
        /// </summary>
        private void IsVisibilityFieldsXamDataGridBySua_Tien()
        {
            IsCheckedSua_tien.Value = Chksua_tien.IsChecked.Value;
        }
        #endregion UpdateView
        /// <summary>
        /// When obj is null, parses defaultvalue's own text and so returns the default. Otherwise
        /// parses obj.ToString() with the current culture. A failed parse returns 0 whatever the
        /// default, because TryParse zeroes its out argument. Examples: (null, 5) gives 5; ("abc",
        /// 5) gives 0; DBNull, whose text is empty, gives 0.
        /// </summary>
        public static decimal ParseDecimal(object obj, decimal defaultvalue = 0)
        {
            decimal outdecimal = defaultvalue;
            Decimal.TryParse(obj != null ? obj.ToString() : defaultvalue.ToString(), out outdecimal);
            return outdecimal;
        }

        /// <summary>
        /// Queues, at Background priority, a customer balance lookup through ArFuncLib.GetSdkh13
        /// for the trimmed customer code with the fixed argument "1111". The result goes into
        /// txtSoDuKH. Deferring it means the customer code is read after the current focus change
        /// finishes.
        /// </summary>
        private void LoadDataDu13()
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
            {
                txtSoDuKH.Value = ArFuncLib.GetSdkh13(StartUp.SysObj, txtMa_kh.Text.ToString().Trim(), "1111");

            }));
        }

        /// <summary>
        /// Acts only when the customer code changed, the form is in edit mode, the lookup returned
        /// a row and the text is not blank. It fills the header row from the customer row, updates
        /// VAT info, may open the customer info form, reloads the balance, and reapplies the
        /// tax-edit state.
        /// </summary>
        private void txtMa_kh_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // This check runs before the edit-mode check, so an unchanged code never touches the
            // header.
            if (txtMa_kh.IsDataChanged == false) return;

            if (IsInEditMode.Value)
            {

                DataRowView dr = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0];

                DataRow dr_ma_kh = txtMa_kh.RowResult;
                if (dr_ma_kh == null) return;
                if (string.IsNullOrEmpty(txtMa_kh.Text.Trim())) return;
                if (txtMa_kh.IsDataChanged)
                {
                    dr["loai_kh"] = dr_ma_kh["loai_kh"].ToString().Trim();
                    dr["isrecieve_mail"] = 0;

                    // A null sender skips resetting the tax-edit and VAT-display flags, setting
                    // sua_ma_kh and copying the ID fields; the remaining steps still run.
                    if (sender != null)
                    {
                        dr["sua_kh_thue"] = 0;
                        dr["is_show_vat"] = 0;
                        sua_ma_kh = true;
                        // ID card, passport and buyer-unit code are copied only when the event
                        // args are also present.
                        if (e != null && txtMa_kh.RowResult != null)
                        {
                            dr["so_cmnd"] = txtMa_kh.RowResult["so_cmnd"];
                            dr["so_hc"] = txtMa_kh.RowResult["so_hc"];
                            dr["ma_dv_mua"] = txtMa_kh.RowResult["ma_dv_mua"];
                        }
                    }

                    // Setting "0" always overwrites the contact name with the customer's doi_tac.
                    // Any other setting fills it only when it is empty.
                    if (SmVoucherLib.StartUpTrans.M_ong_ba == "0")
                        txtOng_ba.Text = txtMa_kh.RowResult["doi_tac"].ToString();
                    else if (string.IsNullOrEmpty(txtOng_ba.Text.Trim()))
                        txtOng_ba.Text = txtMa_kh.RowResult["doi_tac"].ToString();
                    // The name stays editable when the setting is "1" or the customer has no
                    // doi_tac to fill it with.
                    CustomerNameFieldEditable.Value = ((SmVoucherLib.StartUpTrans.M_ong_ba == "1") || (string.IsNullOrEmpty(txtMa_kh.RowResult["doi_tac"].ToString().Trim())));
                    if (string.IsNullOrEmpty(dr_ma_kh["tk"].ToString().Trim())) ; //truong hop ma_kh khong co tk, tk_nx mac dinh [DMTK].M_TK_NX
                    else txtMa_nx.Text = dr_ma_kh["tk"].ToString();

                    // The department is filled from ma_nvbh only when it is still empty and the
                    // customer table has that column, so a value the user entered is kept.
                    if (string.IsNullOrEmpty(dr["ma_bp"].ToString().Trim()) && dr_ma_kh.Table.Columns.Contains("ma_nvbh"))
                        dr["ma_bp"] = dr_ma_kh["ma_nvbh"].ToString().Trim();

                    // Runs before the completeness check below, so the customer info form sees the
                    // VAT values already applied.
                    this.UpdateVATInfo(dr_ma_kh, sender);

                    if (sender != null)
                    {
                        bool suma = true;
                        // suma stays true, and the info form opens, when any of tax code, address
                        // or customer name is blank.
                        if (!string.IsNullOrEmpty(dr_ma_kh["ma_so_thue"].ToString().Trim()) && !string.IsNullOrEmpty(dr_ma_kh["dia_chi"].ToString().Trim()) && !string.IsNullOrEmpty(dr_ma_kh["ten_kh"].ToString().Trim()))
                        {
                            suma = false;
                        }
                        if (suma) ShowFrmKHInfo();
                    }
                    LoadDataDu13();
                    // The handlers are called directly with null arguments. On the sender path
                    // sua_kh_thue was just set to 0, so the Unchecked handler runs.
                    if (dr["sua_kh_thue"].ToString().Trim() == "1")
                        this.txtsua_kh_thue_Checked(null, null);
                    else
                        this.txtsua_kh_thue_Unchecked(null, null);
                }
            }
        }

        private void txtDia_chi_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
        }
        /// <summary>
        /// In edit mode with a non-blank account, copies both account names from the lookup when
        /// M_LAN is "V" (any case). The tax counter account follows the account unless
        /// Chksua_tk_thue is checked. The balance reload runs even when the account is blank.
        /// </summary>
        private void txtMa_nx_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (!IsEditMode) return;
            if (!string.IsNullOrEmpty(txtMa_nx.Text.Trim()))
            {
                if (M_LAN.ToUpper().Equals("V") && txtMa_nx.RowResult != null)
                {
                    SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_nx"] = txtMa_nx.RowResult["ten_nx"].ToString();
                    SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_nx2"] = txtMa_nx.RowResult["ten_nx2"].ToString();
                }

                if (!Chksua_tk_thue.IsChecked.Value)
                {
                    txtTk_du_voi_Tk_thue.Text = txtMa_nx.Text;
                }
            }
            LoadDataDu13();
        }

        /// <summary>
        /// An empty date becomes DateTime.Now, time of day included. In Add, Edit or Copy, once
        /// focus has really left, it copies the date part into txtNgay_lhd. That happens when
        /// M_Ngay_lct is "0" or txtNgay_lhd still holds the default DateTime, and only if this date
        /// is set.
        /// </summary>
        private void txtNgay_ct_ndvf_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            if (txtNgay_ct_ndvf.Value == System.DBNull.Value)
                txtNgay_ct_ndvf.Value = DateTime.Now;

            // LostFocus is a routed event and can arrive while focus moves between inner parts of
            // the same control; IsFocusWithin filters that out.
            if (!txtNgay_ct_ndvf.IsFocusWithin)
                if (currActionTask == SmDefine.ActionTask.Add || currActionTask == SmDefine.ActionTask.Edit || currActionTask == SmDefine.ActionTask.Copy)
                {
                    if ((StartUp.M_Ngay_lct.Equals("0") || (txtNgay_lhd.dValue == new DateTime()))
                         && (txtNgay_ct_ndvf.dValue != new DateTime()))
                    {
                        txtNgay_lhd.Value = txtNgay_ct_ndvf.dValue.Date;
                    }
                }
        }

        /// <summary>
        /// Mirrors the read-only state of txtNgay_ct_ndvf. In edit mode, once focus has left, it
        /// compares the two values' string forms and only warns if they differ, changing nothing. A
        /// time-of-day difference alone also triggers the warning.
        /// </summary>
        private void txtNgay_lhd_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            if (txtNgay_ct_ndvf.IsReadOnly)
                txtNgay_lhd.IsReadOnly = true;
            else
                txtNgay_lhd.IsReadOnly = false;

            if (!txtNgay_lhd.IsFocusWithin && IsInEditMode.Value)
            {
                if (txtNgay_lhd.Value != null)
                {
                    if ((txtNgay_ct_ndvf.Value).ToString() != (txtNgay_lhd.Value).ToString())
                    { JalroTra.ExMessageBox.Show(990, JalroTra.StartupBase.SysObj, "Ngày lập chứng từ khác với ngày hạch toán!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk); }
                }
            }
        }

        /// <summary>
        /// Runs in edit mode when the header has a series code. It may fill the invoice template
        /// from the series row, then sets the document number, reusing a cached one when the series
        /// is unchanged.
        /// </summary>
        private void txtMa_qs_ndvf_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (IsInEditMode.Value)
                if (!string.IsNullOrEmpty(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs_ndvf"].ToString()))
                {
                    // The template comes from mau_hd, falling back to kh_mau_hd when that is
                    // blank, and is filled only while ChkThueDauVao is unchecked.
                    if (ChkThueDauVao.IsChecked == false)
                    {
                        if (txtMa_qs_ndvf.RowResult != null)
                        {
                            txtkh_mau_hd.Text = txtMa_qs_ndvf.RowResult["mau_hd"].ToString();

                            if (string.IsNullOrEmpty(txtkh_mau_hd.Text.Trim()))
                            {
                                txtkh_mau_hd.Text = txtMa_qs_ndvf.RowResult["kh_mau_hd"].ToString();
                            }
                        }
                    }

                    // The cached pair so_ct_ndvftmp and ma_qs_ndvftmp stops a fresh number being
                    // drawn each time focus leaves with the same series. A new number is taken
                    // only when nothing is cached or the series differs from the cached one.
                    if (string.IsNullOrEmpty(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_ndvftmp"].ToString().Trim())
                        || !SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs_ndvf"].ToString().Trim().Equals(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs_ndvftmp"].ToString().Trim()))
                    {
                        txtSo_ct_ndvf.Text = GetNewSoct(StartUp.SysObj, txtMa_qs_ndvf.Text);
                        SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_ndvftmp"] = txtSo_ct_ndvf.Text;
                        SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs_ndvftmp"] = txtMa_qs_ndvf.Text;
                    }
                    else
                        txtSo_ct_ndvf.Text = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_ndvftmp"].ToString().Trim();

                    // When CheckValidSoct returns true, a fresh number replaces the current one
                    // and the cache is updated to match.
                    if (base.CheckValidSoct(StartUp.SysObj, txtMa_qs_ndvf.Text, txtSo_ct_ndvf.Text, SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()) == true)
                    {
                        txtSo_ct_ndvf.Text = GetNewSoct(StartUp.SysObj, txtMa_qs_ndvf.Text);
                        SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_ndvftmp"] = txtSo_ct_ndvf.Text;
                        SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs_ndvftmp"] = txtMa_qs_ndvf.Text;
                    }
                }
        }

        /// <summary>
        /// Does nothing until Voucher_Ma_nt0 exists or when the code is unchanged. Column
        /// visibility uses the typed code. With a lookup row, the base currency gets rate 1 in both
        /// the box and the header row; any other currency gets StartUp.GetRates for the date part
        /// of ngay_ct, which must then hold a date. The invoice rate is then cleared and amounts
        /// recalculated.
        /// </summary>
        private void txtMa_nt_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (Voucher_Ma_nt0 == null) return;
            if (txtMa_nt.IsDataChanged)
            {
                IsVisibilityFieldsXamDataGridByMa_NT(txtMa_nt.Text.Trim());

                // get rate before calculate
                if (txtMa_nt.RowResult != null)
                {
                    SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["loai_tg"] = txtMa_nt.RowResult["loai_tg"];
                    if (txtMa_nt.Text.Trim().Equals(SmVoucherLib.StartUpTrans.M_ma_nt0.Trim()))
                    {
                        txtTy_gia.Value = 1;
                        SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"] = 1;
                    }
                    else
                    {
                        txtTy_gia.Value = StartUp.GetRates(txtMa_nt.Text.Trim(), Convert.ToDateTime(txtNgay_ct.Value).Date);
                    }
                }

                binding_ma_nt1(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim());
                SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia_hd"] = DBNull.Value;
                SetLabelTyGiaHD();

                CalculateTyGia();
            }
        }

        #region UpdateMoney

        /// <summary>
        /// Skipped in View and Save. An empty rate becomes 0. Recalculation and the flip of
        /// Ty_Gia_ValueChange happen only when the value differs from OldValue. Flipping the flag
        /// signals a change whichever way the rate moved.
        /// </summary>
        private void txtTy_gia_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            if (currActionTask == SmDefine.ActionTask.View || currActionTask == SmDefine.ActionTask.Save) return;
            setTy_gia_hd(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim());

            if (txtTy_gia.Value == DBNull.Value)
                txtTy_gia.Value = 0;
            if (txtTy_gia.OldValue != txtTy_gia.nValue)
            {
                CalculateTyGia();
                Ty_Gia_ValueChange.Value = !Ty_Gia_ValueChange.Value;
            }
        }

        /// <summary>
        /// A zero or unparseable header rate leaves every line as it is. Otherwise tien2 and gia
        /// are converted from their foreign-currency columns. Tax is either computed per line as
        /// round(tien2 * thue_suati / 100, M_ROUND) or, when IsCheckedSua_HT_Thue is set, converted
        /// from thue_nt. UpdateTotalHT runs last. Example: tien_nt2 100, rate 25, thue_suati 10,
        /// M_ROUND 0 gives tien2 2500 and thue 250.
        /// </summary>
        private void CalculateTyGia()
        {
            decimal ty_gia = ParseDecimal(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"], 0);
            int sua = 0;
            int.TryParse(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString(), out sua);

            if (ty_gia != 0)
            {
                UpdateTotal(SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView, "tien2", "tien_nt2");
                UpdateTotal(SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView, "gia", "gia_nt");
                decimal tien2 = 0;
                decimal thue = 0;
                decimal thue_suat = 0;
                // This must run after the UpdateTotal calls because it reads the tien2 values they
                // just wrote.
                foreach (DataRowView thue_item in SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView)
                {
                    decimal.TryParse(thue_item.Row["tien2"].ToString(), out tien2);
                    decimal.TryParse(thue_item.Row["thue_suati"].ToString(), out thue_suat);
                    if (!IsCheckedSua_HT_Thue.Value)
                    {
                        thue = LorlaNor.SysFunc.Round((tien2 * thue_suat) / 100, SmVoucherLib.StartUpTrans.M_ROUND);
                        thue_item.Row["thue"] = thue;
                    }
                }
                if (IsCheckedSua_HT_Thue.Value)
                    UpdateTotal(SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView, "thue", "thue_nt");
                UpdateTotalHT();

            }
        }

        /// <summary>
        /// For each line, writes round(column_nt * header rate, M_ROUND) into the base column; an
        /// unparseable foreign value counts as 0. Despite its name, total holds one line's value,
        /// not a sum. An empty view changes nothing. Example: 12.345 at rate 2 with M_ROUND 2 gives
        /// 24.69.
        /// </summary>
        private void UpdateTotal(DataView dtview, string columnname, string columnname_nt)
        {
            decimal total = 0;
            decimal total_nt = 0;
            decimal ty_gia = ParseDecimal(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"], 0);
            if (dtview.Count > 0)
            {
                foreach (DataRowView dr_ct3 in dtview)
                {
                    decimal.TryParse(dr_ct3.Row[columnname_nt].ToString(), out total_nt);

                    total = LorlaNor.SysFunc.Round(total_nt * ty_gia, SmVoucherLib.StartUpTrans.M_ROUND);

                    dr_ct3.Row[columnname] = total;
                }

            }
        }

        #endregion UpdateMoney
        /// <summary>
        /// When the voucher is in the base currency, sets GrNT's tab navigation to Continue and
        /// sends a Return key press, as if the user had confirmed the rate field.
        /// </summary>
        private void txtTy_gia_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            if (Voucher_Ma_nt0.Value)
            {
                KeyboardNavigation.SetTabNavigation(GrNT, KeyboardNavigationMode.Continue);
                LorlaNor.WinAPISenkey.SenKey(System.Windows.Input.ModifierKeys.None, Key.Return);
            }
        }
    }
}
