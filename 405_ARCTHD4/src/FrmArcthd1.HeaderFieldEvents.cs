/*
 * Handles the header fields of a voucher form: it binds the master and detail views, checks
 * required fields on detail rows, reacts to changes in the customer, account, series, currency,
 * rate and date fields, and recalculates local-currency amounts in the detail rows. All handlers
 * share StartUpTrans.DsTrans. Tables[0].DefaultView[0] is the current master row, and
 * Tables[1].DefaultView holds that voucher's detail rows. A currency change runs through
 * txtMa_nt_PreviewLostFocus, then IsVisibilityFieldsXamDataGridByMa_NT and binding_ma_nt1, then
 * SetLabelTyGiaHD and CalculateTyGia, which calls UpdateTotal once for each amount column pair and
 * then UpdateTotalHT. Most handlers do nothing unless the form is in edit mode, and most index
 * DefaultView[0], so they need at least one master row in the view.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using System.Data.SqlClient;
using Infragistics.Windows.DataPresenter;
using SmVoucherLib;
using SmReport;
using JalroTra;
using LorlaNor;
using System.Windows.Threading;
using SmErrorLib;
using SmDefine;
using ArapLib;
using System.Windows.Markup;
using System.Linq;

namespace ARCTHD4
{
    public partial class FrmArcthd1 : FormTrans, IComponentConnector
    {
        /// <summary>
        /// Walks every record in GrdCt and checks the fields that are required for that row's
        /// ma_loai code: 51 needs so_khung and so_may, 52 needs bien_kiem_soat_ptvc, and 53 needs
        /// the four sender fields. It returns false at the first empty field, so only one message
        /// is shown per call. Before returning it switches to tab 0 and queues focus on the missing
        /// cell. Codes other than these three are not checked. An empty grid, or rows that all
        /// pass, return true.
        /// </summary>
        private bool checkSpecialGoodsInfo()
        {
            foreach (DataRecord Record in GrdCt.Records)
            {
                DataRowView drow = Record.DataItem as DataRowView;
                // The code is trimmed before the switch so that a space-padded "51" still matches
                // its case.
                string ma_loai = drow["ma_loai"].ToString().Trim();

                switch (ma_loai)
                {
                    // Hang hoa dac thu
                    case "51":
                        // o to
                        if (string.IsNullOrEmpty(drow["so_khung"].ToString().Trim()))
                        {
                            // The message is shown first. Focus is moved afterwards, through the
                            // dispatcher, so the dialog does not take focus away from the cell.
                            ExMessageBox.Show(75, "Chưa vào số khung!", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                            this.TabInfo.SelectedIndex = 0;
                            // Background priority runs the delegate after the tab switch has been
                            // processed. The delegate captures this iteration's Record, activates
                            // it, makes the named cell active, opens its editor and then focuses
                            // the grid.
                            this.GrdCt.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate
                            {
                                GrdCt.ActivateRecord(Record);
                                GrdCt.ActiveCell = Record.Cells["so_khung"];
                                GrdCt.EnterEditMode(GrdCt.ActiveCell);
                                GrdCt.Focus();
                            }));
                            return false;
                        }
                        // The frame number is checked before the engine number. When both are
                        // empty, only the frame number message appears.
                        if (string.IsNullOrEmpty(drow["so_may"].ToString().Trim()))
                        {
                            ExMessageBox.Show(125, "Chưa vào số máy!", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                            this.TabInfo.SelectedIndex = 0;
                            this.GrdCt.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate
                            {
                                GrdCt.ActivateRecord(Record);
                                GrdCt.ActiveCell = Record.Cells["so_may"];
                                GrdCt.EnterEditMode(GrdCt.ActiveCell);
                                GrdCt.Focus();
                            }));
                            return false;
                        }
                        break;
                    // Xang dau
                    case "52":
                        if (string.IsNullOrEmpty(drow["bien_kiem_soat_ptvc"].ToString().Trim()))
                        {
                            ExMessageBox.Show(132, "Chưa vào biển kiểm soát phương tiện vận chuyển!", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                            this.TabInfo.SelectedIndex = 0;
                            this.GrdCt.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate
                            {
                                GrdCt.ActivateRecord(Record);
                                GrdCt.ActiveCell = Record.Cells["bien_kiem_soat_ptvc"];
                                GrdCt.EnterEditMode(GrdCt.ActiveCell);
                                GrdCt.Focus();
                            }));
                            return false;
                        }
                        break;
                    // Nguoi gui hang
                    case "53":
                        // Type 53 checks its fields in a fixed order: name, address, tax code,
                        // identification number. The first empty one stops the walk.
                        if (string.IsNullOrEmpty(drow["ten_nguoi_gui_hang"].ToString().Trim()))
                        {
                            ExMessageBox.Show(134, "Chưa vào tên người gửi hàng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                            this.TabInfo.SelectedIndex = 0;
                            this.GrdCt.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate
                            {
                                GrdCt.ActivateRecord(Record);
                                GrdCt.ActiveCell = Record.Cells["ten_nguoi_gui_hang"];
                                GrdCt.EnterEditMode(GrdCt.ActiveCell);
                                GrdCt.Focus();
                            }));
                            return false;
                        }
                        if (string.IsNullOrEmpty(drow["dc_nguoi_gui_hang"].ToString().Trim()))
                        {
                            ExMessageBox.Show(138, "Chưa vào địa chỉ người gửi hàng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                            this.TabInfo.SelectedIndex = 0;
                            this.GrdCt.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate
                            {
                                GrdCt.ActivateRecord(Record);
                                GrdCt.ActiveCell = Record.Cells["dc_nguoi_gui_hang"];
                                GrdCt.EnterEditMode(GrdCt.ActiveCell);
                                GrdCt.Focus();
                            }));
                            return false;
                        }
                        if (string.IsNullOrEmpty(drow["mst_nguoi_gui_hang"].ToString().Trim()))
                        {
                            ExMessageBox.Show(142, "Chưa vào mst người gửi hàng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                            this.TabInfo.SelectedIndex = 0;
                            this.GrdCt.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate
                            {
                                GrdCt.ActivateRecord(Record);
                                GrdCt.ActiveCell = Record.Cells["mst_nguoi_gui_hang"];
                                GrdCt.EnterEditMode(GrdCt.ActiveCell);
                                GrdCt.Focus();
                            }));
                            return false;
                        }
                        if (string.IsNullOrEmpty(drow["sodd_nguoi_gui_hang"].ToString().Trim()))
                        {
                            ExMessageBox.Show(147, "Chưa vào số định danh người gửi hàng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                            this.TabInfo.SelectedIndex = 0;
                            this.GrdCt.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate
                            {
                                GrdCt.ActivateRecord(Record);
                                GrdCt.ActiveCell = Record.Cells["sodd_nguoi_gui_hang"];
                                GrdCt.EnterEditMode(GrdCt.ActiveCell);
                                GrdCt.Focus();
                            }));
                            return false;
                        }
                        break;
                }
            }
            return true;
        }

        private void LoadData()
        {
            // The header layout gets the whole master view as its DataContext, so header bindings
            // read the view's current row. The grid is fed the detail view, which is filtered to
            // the same voucher.
            GrdLayout00.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
            this.GrdCt.DataSource = StartUpTrans.DsTrans.Tables[1].DefaultView;

            txtStatus.ItemsSource = StartUpTrans.tbStatus.DefaultView;
            // With only one status on offer there is no choice to make, so the combo is disabled.
            // With zero or several entries it keeps its current enabled state.
            if (StartUpTrans.tbStatus.DefaultView.Count == 1)
            {
                txtStatus.IsEnabled = false;
            }
        }

        public void ExSetFocusToolBar()
        {
            try
            {
                // If no element named btnNew exists, the cast yields null. The Dispatcher access
                // below then throws, and the exception is handed to ErrorLog.CatchMessage.
                var btnMoi = this.Toolbar.FindName("btnNew") as ToolBarButton;
                Action action = delegate
                    {
                        btnMoi.Focus();
                    };
                // Focus is queued at Background priority so that it is applied after pending
                // layout and input work on the toolbar.
                btnMoi.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, action);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }


        /// <summary>
        /// StartUpTrans.tbMasterDataView.ListChanged trả về sender.Count = 0;
        /// => Bắt sự kiến StartUpTrans.tbMasterDataView.ListChanged để tiền in nguyên tệ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DefaultView_ListChanged(object sender, ListChangedEventArgs e)
        {
            // Any list change on the master view refreshes the currency-dependent and
            // sua_tien-dependent column flags. The code is read from the first row of the view, so
            // the view must not be empty when this fires.
            IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
        }

        private void IsVisibilityFieldsXamDataGrid(string ma_nt)
        {
            // Currency flags are applied before the sua_tien flag. Both only set bound values that
            // the grid's converters read.
            IsVisibilityFieldsXamDataGridByMa_NT(ma_nt);
            IsVisibilityFieldsXamDataGridBySua_Tien();

        }

        /// <summary>
        /// Túy chỉnh cột XamDataGrid đã thêm mới bên C# code động:
        /// Cột hiển thị tiền chỉ có thể visible = false hoặc visible = collapsed
        /// Sử dụng converter
        /// </summary>
        /// <param name="ma_nt"></param>
        private void IsVisibilityFieldsXamDataGridByMa_NT(string ma_nt)
        {
            // Voucher_Ma_nt0 holds the voucher's currency code. Its Value is true only when that
            // code equals the base currency M_ma_nt0 exactly, without trimming. For example, base
            // "VND" with voucher "VND" gives true, and "USD" gives false.
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0);


            // The trimmed currency code decides whether the second currency flag is set. See
            // binding_ma_nt1.
            binding_ma_nt1(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim());

            // Captions, tab headers and free-field labels are refreshed after the flags change, in
            // that order.
            base.ChangeLanguage();
            base.UpdateTabHeaderIndex(TabInfo);
            ChangeLanguageFreeField();
        }

        /// <summary>
        /// Loads the captions of the six free-text header fields for the current voucher type and
        /// writes them into the spGc_td labels. The codes are offset by three: m_gc_td4 goes to
        /// spGc_td1, and so on up to m_gc_td9, which goes to spGc_td6. A code with no row in dmctct
        /// leaves its label unchanged.
        /// </summary>
        public void ChangeLanguageFreeField()
        {
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = @"SELECT ma_dm, rtrim(caption) as caption, rtrim(caption2) caption2 
                                        FROM dbo.dmctct 
                                        WHERE ma_ct = @ma_ct AND ma_dm IN ('m_gc_td4', 'm_gc_td5', 'm_gc_td6', 
                                                                            'm_gc_td7', 'm_gc_td8', 'm_gc_td9') 
                                        ORDER BY ma_dm";
            // A null voucher type is sent as an empty string so the parameter always has a value.
            cmd.Parameters.AddWithValue("@ma_ct", StartUpTrans.Ma_ct ?? string.Empty);
            // The query result is loaded into a DataSet and read through CreateDataReader, which
            // reads the in-memory table. That lets the deferred delegate below read it after this
            // method has returned.
            var rd = Sql.ExcuteReader(cmd).Tables[0].CreateDataReader();

            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate
            {
                // Language "V", in any case, uses caption. Every other language uses caption2.
                if (StartUpTrans.M_LAN.ToUpper().Equals("V"))
                    while (rd.Read())
                    {
                        if (rd["ma_dm"].ToString().Trim() == "m_gc_td4") spGc_td1.Text = rd["caption"].ToString().Trim();
                        if (rd["ma_dm"].ToString().Trim() == "m_gc_td5") spGc_td2.Text = rd["caption"].ToString().Trim();
                        if (rd["ma_dm"].ToString().Trim() == "m_gc_td6") spGc_td3.Text = rd["caption"].ToString().Trim();
                        if (rd["ma_dm"].ToString().Trim() == "m_gc_td7") spGc_td4.Text = rd["caption"].ToString().Trim();
                        if (rd["ma_dm"].ToString().Trim() == "m_gc_td8") spGc_td5.Text = rd["caption"].ToString().Trim();
                        if (rd["ma_dm"].ToString().Trim() == "m_gc_td9") spGc_td6.Text = rd["caption"].ToString().Trim();
                    }
                else
                    while (rd.Read())
                    {
                        if (rd["ma_dm"].ToString().Trim() == "m_gc_td4") spGc_td1.Text = rd["caption2"].ToString().Trim();
                        if (rd["ma_dm"].ToString().Trim() == "m_gc_td5") spGc_td2.Text = rd["caption2"].ToString().Trim();
                        if (rd["ma_dm"].ToString().Trim() == "m_gc_td6") spGc_td3.Text = rd["caption2"].ToString().Trim();
                        if (rd["ma_dm"].ToString().Trim() == "m_gc_td7") spGc_td4.Text = rd["caption2"].ToString().Trim();
                        if (rd["ma_dm"].ToString().Trim() == "m_gc_td8") spGc_td5.Text = rd["caption2"].ToString().Trim();
                        if (rd["ma_dm"].ToString().Trim() == "m_gc_td9") spGc_td6.Text = rd["caption2"].ToString().Trim();
                    }
            }));
        }

        /// <summary>
        /// Sửa chế độ Sửa tiền VNĐ -> Cho phép nhập các dòng hiển thị tiền ngoại tệ/VNĐ
        /// </summary>
        private void IsVisibilityFieldsXamDataGridBySua_Tien()
        {
            // Copies the checkbox state into the bound flag that controls whether the amount
            // columns can be edited.
            IsCheckedSua_tien.Value = Chksua_tien.IsChecked.Value;
        }

        #region "Methods of voucher"

        /// <summary>
        /// Returns the decimal value of obj. When obj is null, the string form of defaultvalue is
        /// parsed instead, so (null, 5) returns 5. DBNull is not null: its ToString is empty, which
        /// does not parse, and TryParse then leaves the result at 0. Parsing uses the current
        /// culture.
        /// </summary>
        public static decimal ParseDecimal(object obj, decimal defaultvalue)
        {
            decimal flag = defaultvalue;
            decimal.TryParse(obj != null ? obj.ToString() : defaultvalue.ToString(), out flag);
            return flag;
        }

        /// <summary>
        /// Tính Số dư khách hàng
        /// </summary>
        private void LoadDataDu13()
        {
            // Fetches the customer balance for the master row's customer code and ma_nx account
            // through ArFuncLib.GetSdkh13 and shows it in txtSoDuKH. It is called again whenever
            // either field changes.
            txtSoDuKH.Value = ArFuncLib.GetSdkh13(StartupBase.SysObj, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh"].ToString(), StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nx"].ToString());
        }

        /// <summary>
        /// Fills the master row from the customer chosen in the lookup. A null sender marks a call
        /// made from code. Such a call keeps the stored sua_kh_thue and is_show_vat values, does
        /// not copy the ID fields, and never opens the customer info window. Apart from that, it
        /// sets the contact name, default account, department, VAT data, balance and payment terms.
        /// </summary>
        private void txtMa_kh_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Nothing runs unless the lookup's value actually changed since it last got focus.
            if (!txtMa_kh.IsDataChanged) return;
            if (IsInEditMode.Value)
            {
                DataRowView drow = StartUpTrans.DsTrans.Tables[0].DefaultView[0];

                DataRow drKH = txtMa_kh.RowResult;

                // A blank code or a failed lookup leaves the row untouched. Because of this
                // return, RowResult is not null anywhere below.
                if (drKH == null || string.IsNullOrEmpty(txtMa_kh.Text.Trim())) return;

                if (txtMa_kh.IsDataChanged)
                {
                    drow["loai_kh"] = drKH["loai_kh"].ToString().Trim();
                    drow["isrecieve_mail"] = 0;

                    if (sender != null)//Not check txtMa_kh_PreviewLostFocus(null, null), nếu gọi hàm này mà ko truyên sender thì không cho enter vào *
                    {
                        drow["sua_kh_thue"] = 0;
                        drow["is_show_vat"] = 0;
                        sua_ma_kh = true;
                        // The ID and buyer-unit fields are copied only when the lookup was left by
                        // a real focus change, that is, when both sender and event args are
                        // present.
                        if (e != null && txtMa_kh.RowResult != null)
                        {
                            drow["so_cmnd"] = txtMa_kh.RowResult["so_cmnd"];

                            drow["so_hc"] = txtMa_kh.RowResult["so_hc"];

                            drow["ma_dv_mua"] = txtMa_kh.RowResult["ma_dv_mua"];//Nếu nhấn Enter hay bấm Button mới load thông tin KH
                        }
                    }
                    // With M_ong_ba "0", the contact name is always replaced by the customer's
                    // doi_tac. With any other setting it is filled only when still blank, so text
                    // the user typed is kept.
                    if (StartUpTrans.M_ong_ba == "0")
                    {
                        txtOng_ba.Text = txtMa_kh.RowResult["doi_tac"].ToString();
                    }
                    else if (string.IsNullOrEmpty(txtOng_ba.Text.Trim()))
                    {
                        txtOng_ba.Text = txtMa_kh.RowResult["doi_tac"].ToString();
                    }
                    // The contact field stays editable when the setting is "1", or when the
                    // customer has no doi_tac to supply.
                    CustomerNameFieldEditable.Value = StartUpTrans.M_ong_ba == "1" ||
                                                        string.IsNullOrEmpty(txtMa_kh.RowResult["doi_tac"].ToString().Trim());
                    if (drKH["tk"].ToString().Trim() != "")
                    {
                        // The customer's default account is applied only when the voucher has no
                        // account yet. The names are cleared first, so a failed SearchInit leaves
                        // them empty rather than stale.
                        if (drow["ma_nx"].ToString().Trim() == "")
                        {
                            drow["ten_nx"] = "";
                            drow["ten_nx2"] = "";
                            txtMa_nx.Text = drKH["tk"].ToString().Trim();
                            txtMa_nx.SearchInit();//Can nay de nguyen
                            if (txtMa_nx.RowResult != null)
                            {
                                drow["ten_nx"] = txtMa_nx.RowResult["ten_nx"].ToString();
                                drow["ten_nx2"] = txtMa_nx.RowResult["ten_nx2"].ToString();
                            }
                        }
                    }
                    // The department field is defaulted from the customer's ma_nvbh only when
                    // empty, and only if the lookup result has that column.
                    if (string.IsNullOrEmpty(drow["ma_bp"].ToString().Trim()) && drKH.Table.Columns.Contains("ma_nvbh"))
                        drow["ma_bp"] = drKH["ma_nvbh"].ToString().Trim();

                    UpdateVATInfo(drKH, sender);

                    // Xử lý thuế: Khi chọn mã khách: Hiển thị màn hình VAT ghi chú tên KH, DC, MST khi
                    // khách hàng trong DMKH không có tên/dia chỉ/ mst

                    if (sender != null)// nếu sender == null: form gọi hàm này ( không phải đang nhấn lên kh)
                    {
                        bool isShowVat = true;
                        // The customer info window opens when any of tax code, address or name is
                        // blank in the customer record. When all three are present it is skipped.
                        if (!string.IsNullOrEmpty(drKH["ma_so_thue"].ToString().Trim()) &&
                            !string.IsNullOrEmpty(drKH["dia_chi"].ToString().Trim()) &&
                            !string.IsNullOrEmpty(drKH["ten_kh"].ToString().Trim()))
                        {
                            isShowVat = false;
                        }
                        if (isShowVat)
                            ShowFrmKHInfo();
                    }

                    LoadDataDu13();

                    // For a user-driven change, sua_kh_thue was just set to 0, so this always
                    // takes the Unchecked branch. For a call from code, the stored flag decides
                    // which branch runs.
                    if (drow["sua_kh_thue"].ToString().Trim() == "1")
                        txtsua_kh_thue_Checked(null, null);
                    else
                        txtsua_kh_thue_Unchecked(null, null);

                }
                // Runs for any edit-mode exit with a valid customer, even if the code did not
                // change. Payment terms come from the customer only when the row has none. The
                // payment method comes from those terms only when ht_tt is empty.
                if (string.IsNullOrEmpty(drow["ma_thck"].ToString().Trim()))
                {
                    txtma_thck.Text = txtMa_kh.RowResult["ma_thck"].ToString().Trim();
                }
                txtma_thck.SearchInit();
                if (txtma_thck.RowResult != null && string.IsNullOrEmpty(drow["ht_tt"].ToString().Trim()))
                {
                    drow["ht_tt"] = txtma_thck.RowResult["ht_tt"].ToString().Trim();
                }
            }
        }

        private void txtDia_chi_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// After the account changes, it stores the account name in ten_nx for language "V" or in
        /// ten_nx2 otherwise; the other column is not touched. Unless the user has chosen to
        /// override the tax contra account, that account follows this one. The balance is refreshed
        /// even when the account was cleared.
        /// </summary>
        private void txtMa_nx_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!this.IsEditMode) return;

            if (!string.IsNullOrEmpty(txtMa_nx.Text.Trim()))
            {
                if (M_LAN.ToUpper().Equals("V"))
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_nx"] = txtMa_nx.RowResult["ten_nx"].ToString();
                else
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_nx2"] = txtMa_nx.RowResult["ten_nx2"].ToString();

                if (!Chksua_tk_thue.IsChecked.Value)
                {
                    txtTk_du_voi_Tk_thue.Text = txtMa_nx.Text;
                    txtTk_du_voi_Tk_thue.SearchInit();//Can nay de nguyen
                    // Calling the got-focus handler with null args applies whatever that handler
                    // derives from the newly resolved contra account.
                    txtTk_du_voi_Tk_thue_PreviewGotFocus(txtTk_du_voi_Tk_thue, null);
                }
            }
            LoadDataDu13();
        }

        private void txtNgay_ct_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!this.IsEditMode) return;

            // A blank document date is replaced with the current date and time.
            if (txtNgay_ct.Value == DBNull.Value) txtNgay_ct.Value = DateTime.Now;

            // Only acts once focus has really left the date control, and only while adding,
            // editing or saving.
            if (!txtNgay_ct.IsFocusWithin)
                if (SmVoucherLib.FormTrans.currActionTask == ActionTask.Add ||
                    SmVoucherLib.FormTrans.currActionTask == ActionTask.Edit ||
                    SmVoucherLib.FormTrans.currActionTask == ActionTask.Save)
                {
                    // The invoice date takes the date part of the document date when M_Ngay_lct is
                    // "0", or when no invoice date has been set (DateTime default). With any other
                    // setting, an invoice date that was already entered is kept.
                    if ((StartUp.M_Ngay_lct.Equals("0") || txtNgay_lhd.dValue == new DateTime()) && txtNgay_ct.dValue != new DateTime())
                    {
                        txtNgay_lhd.Value = txtNgay_ct.dValue.Date;
                    }
                }
        }

        // check ngay_ct va ngay_lhd (ctu HD, BG) se giong nhau
        private void txtNgay_lhd_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!this.IsEditMode) return;

            if (!txtNgay_lhd.IsFocusWithin && IsInEditMode.Value)
            {
                // The two values are compared through their string forms, so any difference in the
                // rendered value raises the warning. It only warns: neither date is changed, and
                // saving is not blocked.
                if ((txtNgay_ct.Value).ToString() != (txtNgay_lhd.Value).ToString())
                {
                    ExMessageBox.Show(795, "Ngày lập chứng từ khác với ngày hạch toán!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
        }


        /// <summary>
        /// Applies the chosen invoice series to the master row. It sets the serial and template
        /// fields, decides whether e-invoicing applies, assigns or revalidates the document number,
        /// and copies print settings from the series record.
        /// </summary>
        private void txtMa_qs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (IsInEditMode.Value)
            {
                DataRowView drow = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                DataRow drKH = txtMa_qs.RowResult;

                if (!string.IsNullOrEmpty(txtMa_qs.RowResult["so_seri"].ToString().Trim()))// Theo ma_qs, cập nhật số sêri
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri"] = txtMa_qs.RowResult["so_seri"].ToString().Trim();
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hddt"] = txtMa_qs.RowResult["mau_hd"].ToString();
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri_hddt"] = txtMa_qs.RowResult["so_seri"].ToString();

                // GetSd_hddt_yn turns the series' is_hddt into the e-invoice flag. A "0" result
                // clears the invoice rate, the processing status and the adjustment note.
                drow["sd_hddt_yn"] = GetSd_hddt_yn(drKH["is_hddt"]);
                if (drow["sd_hddt_yn"].ToString().Trim() == "0")
                {
                    drow["ty_gia_hd"] = 0;
                    drow["xu_ly_hddt"] = 0;
                    drow["gc_dc_hddt"] = String.Empty;
                }
                if (IsInEditMode.Value)
                    if (!string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs"].ToString()))
                    {
                        // A new number is needed when the voucher has none, or when IsNd51 is set
                        // and the series changed. It is reused from so_cttmp only when one is
                        // cached for this same series and IsNd51 is off. Otherwise GetNewSoct
                        // draws a fresh one, and so_cttmp and ma_qstmp are updated.
                        if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"].ToString().Trim()) ||
                            (base.IsNd51 && txtMa_qs.IsDataChanged))
                        {
                            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cttmp"].ToString().Trim())
                                || !StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs"].ToString().Trim().Equals(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qstmp"].ToString().Trim())
                                || base.IsNd51)
                            {
                                txtSo_ct.Text = base.GetNewSoct(JalroTra.StartupBase.SysObj, txtMa_qs.Text);
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cttmp"] = txtSo_ct.Text;
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qstmp"] = txtMa_qs.Text;
                            }
                            else
                                txtSo_ct.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cttmp"].ToString().Trim();
                        }
                        // A true result from CheckValidSoct for this series, number and record
                        // draws a fresh number and refreshes the cache. A false result keeps the
                        // current number.
                        if (base.CheckValidSoct(JalroTra.StartupBase.SysObj, txtMa_qs.Text, txtSo_ct.Text, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()))
                        {
                            txtSo_ct.Text = base.GetNewSoct(JalroTra.StartupBase.SysObj, txtMa_qs.Text);
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cttmp"] = txtSo_ct.Text;
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qstmp"] = txtMa_qs.Text;
                        }

                        if ((int)GetSd_hddt_yn(drKH["is_hddt"]) == 1)
                        {
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hddt"] = drKH["mau_hd"].ToString();
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri_hddt"] = drKH["so_seri"].ToString();
                            // The e-invoice number is the row's so_ct, trimmed and left-padded
                            // with spaces to the database length of so_ct. For example, with a
                            // length of 12, "123" becomes nine spaces followed by "123".
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_hddt"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"].ToString().Trim().PadLeft(SmVoucherLib.FormTrans.SysO.GetDatabaseFieldLength("so_ct"), ' ');
                        }
                        else
                        {
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hddt"] = string.Empty;
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri_hddt"] = string.Empty;
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_hddt"] = string.Empty;
                        }

                        // Print settings are copied only when the series record has a non-empty
                        // value. Empty values leave the voucher's existing settings in place.
                        if (!string.IsNullOrEmpty(drKH["so_lien_hd"].ToString()))
                            drow["so_lien_hd"] = drKH["so_lien_hd"];
                        if (!string.IsNullOrEmpty(drKH["ten_lien1"].ToString()))
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_lien1"] = drKH["ten_lien1"].ToString();
                        if (!string.IsNullOrEmpty(drKH["ten_lien2"].ToString()))
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_lien2"] = drKH["ten_lien2"].ToString();
                        if (!string.IsNullOrEmpty(drKH["ten_lien3"].ToString()))
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_lien3"] = drKH["ten_lien3"].ToString();
                        if (!string.IsNullOrEmpty(drKH["ten_lien4"].ToString()))
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_lien4"] = drKH["ten_lien4"].ToString();
                        if (!string.IsNullOrEmpty(drKH["ten_lien5"].ToString()))
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_lien5"] = drKH["ten_lien5"].ToString();
                        if (!string.IsNullOrEmpty(drKH["ten_lien6"].ToString()))
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_lien6"] = drKH["ten_lien6"].ToString();
                        if (!string.IsNullOrEmpty(drKH["ten_lien7"].ToString()))
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_lien7"] = drKH["ten_lien7"].ToString();
                        if (!string.IsNullOrEmpty(drKH["ten_lien8"].ToString()))
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_lien8"] = drKH["ten_lien8"].ToString();
                        if (!string.IsNullOrEmpty(drKH["ten_lien9"].ToString()))
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_lien9"] = drKH["ten_lien9"].ToString();
                        if (!string.IsNullOrEmpty(drKH["ten_dn_in"].ToString()))
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_dn_in"] = drKH["ten_dn_in"].ToString();
                        if (!string.IsNullOrEmpty(drKH["mst_dn_in"].ToString()))
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mst_dn_in"] = drKH["mst_dn_in"].ToString();
                        if (!string.IsNullOrEmpty(drKH["mau_hd"].ToString()))
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hd"] = drKH["mau_hd"].ToString();
                        if (!string.IsNullOrEmpty(drKH["ma_file"].ToString()))
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_file"] = drKH["ma_file"].ToString();
                    }
            }
        }

        /// <summary>
        /// Sets the second currency flag. It is true when the base currency is VND and
        /// M_RELEASED_FC is "1", whatever the voucher currency. It is also true when the base is
        /// not VND, the flag is "1" and the voucher currency is VND. For example, base USD with
        /// voucher VND gives true, and base USD with voucher EUR gives false. Any other
        /// M_RELEASED_FC gives false.
        /// </summary>
        private void binding_ma_nt1(string ma_nt_ph)
        {
            // With no voucher currency, only the VND-base rule can make the flag true.
            if (string.IsNullOrEmpty(ma_nt_ph))
            {
                if (StartUpTrans.M_ma_nt0.Equals("VND") && StartUp.M_RELEASED_FC.Equals("1"))
                    Voucher_Ma_nt1.Value = true;
                else
                    Voucher_Ma_nt1.Value = false;
            }
            else
            {
                if (StartUpTrans.M_ma_nt0.Equals("VND") && StartUp.M_RELEASED_FC.Equals("1"))
                    Voucher_Ma_nt1.Value = true;
                else
                    if (!StartUpTrans.M_ma_nt0.Equals("VND") && StartUp.M_RELEASED_FC.Equals("1") && ma_nt_ph.Equals("VND"))
                    Voucher_Ma_nt1.Value = true;
                else
                    Voucher_Ma_nt1.Value = false;
            }
        }

        private void txtMa_nt_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!IsEditMode) return;
            // Returns early when Voucher_Ma_nt0 is null, so the handler has no effect before that
            // element exists.
            if (Voucher_Ma_nt0 == null) return;
            if (txtMa_nt.IsDataChanged)
            {
                IsVisibilityFieldsXamDataGridByMa_NT(txtMa_nt.Text.Trim());
                if (txtMa_nt.RowResult != null)
                {
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["loai_tg"] = txtMa_nt.RowResult["loai_tg"];

                    // The base currency gets a fixed rate of 1 in both the control and the row.
                    // Any other currency takes StartUp.GetRates for that code on the date part of
                    // the document date.
                    if (txtMa_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                    {
                        txtTy_gia.Value = 1;
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"] = 1;
                    }
                    else
                    {
                        txtTy_gia.Value = StartUp.GetRates(txtMa_nt.Text.Trim(), Convert.ToDateTime(txtNgay_ct.Value).Date);
                    }
                }
                // The invoice rate is cleared to DBNull after every currency change. Its label is
                // then refreshed and the detail amounts are recomputed.
                binding_ma_nt1(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim());
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia_hd"] = DBNull.Value;
                SetLabelTyGiaHD();
                CalculateTyGia();
            }
        }

        private void txtTy_gia_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!IsEditMode) return;
            // The invoice rate is refreshed before the Delete/View check, so it runs in every
            // action mode while editing.
            setTy_gia_hd(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim());

            if (SmVoucherLib.FormTrans.currActionTask == ActionTask.Delete || SmVoucherLib.FormTrans.currActionTask == ActionTask.View) return;
            if (txtTy_gia.Value == DBNull.Value)
            {
                txtTy_gia.Value = 0;
            }
            // Amounts are recomputed only when the rate actually changed. Ty_Gia_ValueChange is
            // toggled rather than set, so every change flips the bound value and notifies its
            // listeners, even on repeated changes.
            if (txtTy_gia.OldValue != txtTy_gia.nValue)
            {
                CalculateTyGia();
                Ty_Gia_ValueChange.Value = !Ty_Gia_ValueChange.Value;
            }
        }

        /// <summary>
        /// Recomputes the local-currency columns of every detail row from their foreign-currency
        /// columns at the master rate, then updates the totals. A zero, blank or unparsable rate
        /// parses to 0 and skips the whole recalculation, so the existing amounts stay.
        /// </summary>
        private void CalculateTyGia()
        {
            decimal ty_gia = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"], 0);
            int sua_tien = 0;
            int.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString(), out sua_tien);

            if (ty_gia != 0)
            {
                UpdateTotal(StartUpTrans.DsTrans.Tables[1].DefaultView, "tien2", "tien_nt2");
                UpdateTotal(StartUpTrans.DsTrans.Tables[1].DefaultView, "thue", "thue_nt");
                UpdateTotal(StartUpTrans.DsTrans.Tables[1].DefaultView, "gia2", "gia_nt2");
                UpdateTotalHT();
            }
        }

        /// <summary>
        /// At CalculateTyGia
        /// Recalculate the local currency column from the foreign currency column for every row
        /// </summary>
        /// <param name="dtview"></param>
        /// <param name="columnname"></param>
        /// <param name="columnname_nt"></param>
        private void UpdateTotal(DataView dtview, string columnname, string columnname_nt)
        {
            // Writes Round(foreign × rate, M_ROUND) into the local column of each row in the view,
            // for example 12.5 × 24000 = 300000. An unparsable foreign value gives 0, because
            // TryParse resets the out value on each row and nothing carries over from the previous
            // row.
            decimal tien = 0;
            decimal gia_nt = 0;
            decimal ty_gia = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"], 0);

            if (dtview.Count > 0)
            {
                foreach (DataRowView draView in dtview)
                {
                    decimal.TryParse(draView.Row[columnname_nt].ToString(), out gia_nt);
                    tien = SysFunc.Round(gia_nt * ty_gia, StartUpTrans.M_ROUND);
                    draView.Row[columnname] = tien;
                }
            }
        }

        private void txtTy_gia_GotFocus(object sender, RoutedEventArgs e)
        {
            // For an e-invoice being edited, the rate field becomes read-only. This handler only
            // sets read-only; it never clears it.
            if (IsEInvoice && SmVoucherLib.FormTrans.currActionTask == ActionTask.Edit)
                txtTy_gia.IsReadOnly = true;

            // For a base-currency voucher the rate is fixed at 1. Navigation in GrNT is set to
            // Continue and a Return keystroke is sent, so focus can leave the group instead of
            // staying on the rate.
            if (Voucher_Ma_nt0.Value)
            {
                KeyboardNavigation.SetTabNavigation(this.GrNT, KeyboardNavigationMode.Continue);
                WinAPISenkey.SenKey(ModifierKeys.None, Key.Return);
            }
        }

        private void SetKHThueValue()
        {
            // Applies the stored sua_kh_thue flag through the same checked and unchecked handlers
            // that the customer lookup uses.
            if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_kh_thue"].ToString().Trim() == "1")
                txtsua_kh_thue_Checked(null, null);
            else
                txtsua_kh_thue_Unchecked(null, null);
        }

        private void V_Truoc()
        {
            // Steps back one voucher in the underlying master table order. Index 1 is the lowest
            // reached, because iRow must be above 1 before it is decremented. For example, iRow 3
            // becomes 2 and both views are filtered to Rows[2]'s stt_rec.
            if (iRow > 1)
            {
                iRow--;
                // The master and detail views are filtered on the same stt_rec, so DefaultView[0]
                // becomes that voucher and the grid shows only its lines.
                StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = @"stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
                StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = @"stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";

                // Voucher_Ma_nt0 is refreshed here, but the second currency flag and captions are
                // not.
                Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0);
            }
            // The release button state is reloaded even when there was no earlier voucher to move
            // to.
            LoadButtonPhatHanh();
        }

        #endregion
    }
}
