/*
 * Sets up a WPF voucher form when it loads and moves it between the vouchers held in
 * StartUpTrans.DsTrans.Tables[0]. On load it reads template options into static StartUp fields,
 * moves controls inside Grd_c1 according to the template number stt_mau_temlate, hides promotion,
 * discount and multi-tax fields when those options are off, binds the dataset tables to the grids,
 * and enables e-invoice buttons from the current record's status. The navigation methods change
 * the shared row index iRow, call StartUp.DataFilter with that row's stt_rec, and then rerun the
 * same refresh steps as the load: field visibility, e-invoice buttons and stock update. Every step
 * that reads DefaultView[0] relies on DataFilter having been called first for the chosen row.
 */
namespace INSocthda
{
    using System;
    using System.Linq;
    using System.Data;
    using INSocthda.Components;
    using SmErrorLib;
    using SmVoucherLib;
    using System.Windows;

    using System.Data.SqlClient;
    using Infragistics.Windows.DataPresenter;
    using JalroTra;
    using System.Windows.Controls;
    using System.Windows.Threading;

    public partial class FrmINSocthda 
    {
        #region Loaded
        /// <summary>
        /// Runs once when the form loads; everything inside sits in one try block, so the first
        /// exception stops the remaining setup and is only logged.
        /// </summary>
        private void FrmINSocthda_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {                
                this.InitLayout();

                // khuyến mại
                StartUp.M_KM_CK = JalroTra.Sys.Data.TryToInt(GetTemplateOption("M_KM_CK")); 

                //chietkhau
                StartUp.M_AR_CK = JalroTra.Sys.Data.TryToInt(GetTemplateOption("M_AR_CK")); 
                
                //Multi_tax
                StartUp.M_MUTI_TAX_HDDT = GetTemplateOption("M_MUTI_TAX_HDDT"); 
                // Unlike the TryToInt reads above, Convert.ToInt16 throws on a non-numeric value,
                // which sends control to the catch below and skips the rest of the setup.
                StartUp.M_HANG_BT = Convert.ToInt16(JalroTra.StartupBase.SysObj.GetOption(stt_mau_temlate.ToString(), "M_HANG_BT"));

                // The processing and e-invoice note boxes stay editable only when NCC_DV_HDDT is
                // exactly "4".
                if (!StartUp.NCC_DV_HDDT.Equals("4"))
                {
                    txtxuly.IsEnabled = false;
                    txtghi_chu_hddt.IsEnabled = false;
                }

                // Templates 120 to 123 get their own layout; any other value keeps the XAML
                // positions. Each control is removed and added again so it becomes the last child
                // of Grd_c1 and draws above earlier siblings in the same cell, and then its row
                // and column are set.
                switch (this.stt_mau_temlate)
                {
                    case 120:
                        Grd_c1.Children.Remove(txtHt_tt);
                        Grd_c1.Children.Add(txtHt_tt);
                        txtHt_tt.SetValue(Grid.RowProperty, 3);
                        txtHt_tt.SetValue(Grid.ColumnProperty, 6);

                        Grd_c1.Children.Remove(tblHt_tt);
                        Grd_c1.Children.Add(tblHt_tt);
                        tblHt_tt.SetValue(Grid.RowProperty, 3);
                        tblHt_tt.SetValue(Grid.ColumnProperty, 5);
                        break;
                    case 121:
                        Grd_c1.Children.Remove(txtHt_tt);
                        Grd_c1.Children.Add(txtHt_tt);
                        txtHt_tt.SetValue(Grid.RowProperty, 2);
                        txtHt_tt.SetValue(Grid.ColumnProperty, 6);

                        Grd_c1.Children.Remove(tblHt_tt);
                        Grd_c1.Children.Add(tblHt_tt);
                        tblHt_tt.SetValue(Grid.RowProperty, 2);
                        tblHt_tt.SetValue(Grid.ColumnProperty, 5);

                        Grd_c1.Children.Remove(Grd_pb);
                        Grd_c1.Children.Add(Grd_pb);
                        Grd_pb.SetValue(Grid.RowProperty, 3);
                        Grd_pb.SetValue(Grid.ColumnProperty, 0);
                        break;
                    // Template 122 moves the discount code box to row 3, spanning three columns
                    // from column 1, with its label in column 0, and shifts the due-date and
                    // payment-method pairs into rows 0 and 1.
                    case 122:
                        Grd_c1.Children.Remove(txtma_thck);
                        Grd_c1.Children.Add(txtma_thck);
                        txtma_thck.SetValue(Grid.RowProperty, 3);
                        txtma_thck.SetValue(Grid.ColumnProperty, 1);
                        txtma_thck.SetValue(Grid.ColumnSpanProperty, 3);
                        
                        Grd_c1.Children.Remove(tblHan_ck);
                        Grd_c1.Children.Add(tblHan_ck);
                        tblHan_ck.SetValue(Grid.RowProperty, 3);
                        tblHan_ck.SetValue(Grid.ColumnProperty, 0);

                        Grd_c1.Children.Remove(txtHan_tt);
                        Grd_c1.Children.Add(txtHan_tt);
                        txtHan_tt.SetValue(Grid.RowProperty, 0);
                        txtHan_tt.SetValue(Grid.ColumnProperty, 6);

                        Grd_c1.Children.Remove(tblHan_tt);
                        Grd_c1.Children.Add(tblHan_tt);
                        tblHan_tt.SetValue(Grid.RowProperty, 0);
                        tblHan_tt.SetValue(Grid.ColumnProperty, 5);

                        Grd_c1.Children.Remove(txtHt_tt);
                        Grd_c1.Children.Add(txtHt_tt);
                        txtHt_tt.SetValue(Grid.RowProperty, 1);
                        txtHt_tt.SetValue(Grid.ColumnProperty, 6);

                        Grd_c1.Children.Remove(tblHt_tt);
                        Grd_c1.Children.Add(tblHt_tt);
                        tblHt_tt.SetValue(Grid.RowProperty, 1);
                        tblHt_tt.SetValue(Grid.ColumnProperty, 5);
                        break;
                    case 123:
                        Grd_c1.Children.Remove(txtHt_tt);
                        Grd_c1.Children.Add(txtHt_tt);
                        txtHt_tt.SetValue(Grid.RowProperty, 0);
                        txtHt_tt.SetValue(Grid.ColumnProperty, 6);


                        Grd_c1.Children.Remove(tblHt_tt);
                        Grd_c1.Children.Add(tblHt_tt);
                        tblHt_tt.SetValue(Grid.RowProperty, 0);
                        tblHt_tt.SetValue(Grid.ColumnProperty, 5);


                        Grd_c1.Children.Remove(Grd_pb);
                        Grd_c1.Children.Add(Grd_pb);
                        Grd_pb.SetValue(Grid.RowProperty, 3);
                        Grd_pb.SetValue(Grid.ColumnProperty, 0);


                        break;

                }
                
              

                // With several rows the form opens on the last one: for 5 rows iRow becomes 4;
                // with one or zero rows it is 0.
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 1) iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
                else iRow = 0;
                FreeCodeFieldLib.InitFreeCodeField(JalroTra.StartupBase.SysObj, this.GrdCt, StartUpTrans.Ma_ct, 1); // Nội dung mở rộng user

                // Record-dependent setup runs only when the master table has rows; rv stays null
                // otherwise.
                DataRowView rv = null;
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                {
                    StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                    this.LoadData();

                    rv = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                    IsVisibilityFieldsXamDataGrid(rv["ma_nt"].ToString());// Load hiển thị lần đầu xml

                    // Each flag is true only when the column text is exactly "1"; any other value,
                    // including an empty DBNull, gives false.
                    IsCheckedSua_tien.Value = rv["sua_tien"].ToString() == "1";
                    IsCheckedSua_tkthue.Value = rv["sua_tkthue"].ToString() == "1";
                    IsCheckedSua_Thue.Value = rv["sua_thue"].ToString() == "1";
                    IsCheckedPx_gia_dd.Value = rv["px_gia_dd"].ToString() == "1";

                    // ty giá binding
                    Ty_Gia_ValueChange.Value = false;
                    this.Voucher_Lan0.Value = this.M_LAN.Equals("V");
                }
                // Field collections from the first field layout of the detail grid and the totals
                // grid; they are used below to hide columns by name.
                var col = this.GrdCt.FieldLayouts[0].Fields;

                var col_km = this.GrdTT.FieldLayouts[0].Fields;

                if (JalroTra.Sys.Option["M_SD_MA_LOAI"].ToString().Trim() == "0")
                {
                    col["ma_loai"].Visibility = Visibility.Collapsed;
                }

                // When promotions are off, the promotion checkbox is hidden, row 2 of Grd_c1 is
                // collapsed to zero height, and every field whose name is in FieldKm is hidden in
                // both grids.
                if (StartUp.M_KM_CK == 0)
                {
                    ChkCo_km.Visibility = Visibility.Collapsed;
                    this.Grd_c1.RowDefinitions[2].Height = new GridLength(0);
                    foreach (var item in col)
                    {
                        if (FieldKm.Any(x => x == item.Name))
                            item.Visibility = Visibility.Collapsed;
                    }
                    foreach (var item in col_km)
                    {
                        if (FieldKm.Any(x => x == item.Name))
                            item.Visibility = Visibility.Collapsed;
                    }
                }
                // When discounts are off, rows 1 and 2 of both totals grids collapse, and FieldCk
                // columns are hidden only in the detail grid, not in GrdTT. Row 5 of GrdLayout00
                // gets a fixed height that is smaller for template 123.
                if (StartUp.M_AR_CK == 0)
                {
                    ChkCo_ck.Visibility = Visibility.Collapsed;
                    btnPbck.Visibility = Visibility.Collapsed;
                    this.GrdLayoutTong_NT.RowDefinitions[1].Height = new GridLength(0);
                    this.GrdLayoutTong_NT.RowDefinitions[2].Height = new GridLength(0);

                    this.GrdLayoutTong.RowDefinitions[1].Height = new GridLength(0);
                    this.GrdLayoutTong.RowDefinitions[2].Height = new GridLength(0);
                    if (!stt_mau_temlate.Equals(123))
                        this.GrdLayout00.RowDefinitions[5].Height = new GridLength(139);
                    else
                        this.GrdLayout00.RowDefinitions[5].Height = new GridLength(114);
                    foreach (var item in col)
                    {
                        if (FieldCk.Any(x => x == item.Name))
                            item.Visibility = Visibility.Collapsed;
                    }
                }
                this.SetFocusToolbar();

                //Nhiều thuế trên dòng
                //Hủy ẩn cột ma_thue và thue_suat
                if (StartUp.M_MUTI_TAX_HDDT == "1")
                {
                    txtMa_thue.Visibility = Visibility.Collapsed;
                    txtThue_suat.Visibility = Visibility.Collapsed;
                    var gr = this.txtThue_suat.Parent as Grid;
                    var r_h = Grid.GetRow(this.txtThue_suat);
                    gr.RowDefinitions[r_h].Height = new GridLength(0);

                    r_h = Grid.GetRow(txtma_thck);
                    Grid.SetRow(this.txtma_thck, r_h + 1);

                    r_h = Grid.GetRow(tblHan_ck);
                    Grid.SetRow(this.tblHan_ck, r_h + 1);

                    r_h = Grid.GetRow(tblHan_tt);
                    Grid.SetRow(this.tblHan_tt, r_h + 1);

                    r_h = Grid.GetRow(txtHan_tt);
                    Grid.SetRow(this.txtHan_tt, r_h + 1);


                    r_h = Grid.GetRow(tblHt_tt);
                    Grid.SetRow(this.tblHt_tt, r_h + 1);
                    r_h = Grid.GetRow(txtHt_tt);
                    Grid.SetRow(this.txtHt_tt, r_h + 1);
                    this.tbl01.Visibility = Visibility.Collapsed;
                    this.txtTk_thue_co.Visibility = Visibility.Collapsed;
                    // The tax-account box and label tbl01 are hidden and their grid columns set to
                    // zero width.
                    var gr1 = this.txtTk_thue_co.Parent as Grid;
                    var c_h = Grid.GetColumn(txtTk_thue_co);
                    gr1.ColumnDefinitions[c_h].Width = new GridLength(0);
                    c_h = Grid.GetColumn(this.tbl01);
                    gr1.ColumnDefinitions[c_h].Width = new GridLength(0);
                    // The label text is set later at Background priority, after this handler
                    // returns, and is chosen by the current language.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (StartUpTrans.M_LAN == "V")
                            tblTk_thue.Text = "Tk đ.ứ thuế";
                        else
                            tblTk_thue.Text = "Tax ref. acct.";
                    }), DispatcherPriority.Background);
                }
                // When M_PBCK_CT_CK is not "1", the allocate-discount button is hidden. For
                // template 120 the discount, due-date and payment-method controls then take the
                // same positions that template 122 uses; for template -1 Grd_pb moves to row 3,
                // column 0.
                var HtTT = JalroTra.Sys.Var["M_PBCK_CT_CK"].ToString().Trim();
                if (HtTT != "1")
                {
                    btnPbck.Visibility = Visibility.Collapsed;
                    if (stt_mau_temlate == 120)
                    {
                        Grd_c1.Children.Remove(txtma_thck);
                        Grd_c1.Children.Add(txtma_thck);
                        txtma_thck.SetValue(Grid.RowProperty, 3);
                        txtma_thck.SetValue(Grid.ColumnProperty, 1);
                        txtma_thck.SetValue(Grid.ColumnSpanProperty, 3);

                        Grd_c1.Children.Remove(tblHan_ck);
                        Grd_c1.Children.Add(tblHan_ck);
                        tblHan_ck.SetValue(Grid.RowProperty, 3);
                        tblHan_ck.SetValue(Grid.ColumnProperty, 0);

                        Grd_c1.Children.Remove(txtHan_tt);
                        Grd_c1.Children.Add(txtHan_tt);
                        txtHan_tt.SetValue(Grid.RowProperty, 0);
                        txtHan_tt.SetValue(Grid.ColumnProperty, 6);

                        Grd_c1.Children.Remove(tblHan_tt);
                        Grd_c1.Children.Add(tblHan_tt);
                        tblHan_tt.SetValue(Grid.RowProperty, 0);
                        tblHan_tt.SetValue(Grid.ColumnProperty, 5);

                        Grd_c1.Children.Remove(txtHt_tt);
                        Grd_c1.Children.Add(txtHt_tt);
                        txtHt_tt.SetValue(Grid.RowProperty, 1);
                        txtHt_tt.SetValue(Grid.ColumnProperty, 6);

                        Grd_c1.Children.Remove(tblHt_tt);
                        Grd_c1.Children.Add(tblHt_tt);
                        tblHt_tt.SetValue(Grid.RowProperty, 1);
                        tblHt_tt.SetValue(Grid.ColumnProperty, 5);
                    }
                    if (stt_mau_temlate == -1)
                    {
                        Grd_c1.Children.Remove(Grd_pb);
                        Grd_c1.Children.Add(Grd_pb);
                        Grd_pb.SetValue(Grid.RowProperty, 3);
                        Grd_pb.SetValue(Grid.ColumnProperty, 0);
                    }
                }

                IsInEInvoice.Value = IsEInvoice;
                // DefaultView[0] is read without the row check used above, so on an empty view the
                // indexer throws and the catch logs it.
                IsCheckedCo_ck.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["co_ck"].ToString().Trim() == "1";
                IsCheckedCo_km.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["co_km"].ToString().Trim() == "1";

                txtghi_chu_hddt.MaxLength = 512;

                #region Load phat hanh, huy hdon dien tu
                LoadButtonPhatHanh();
                #endregion


                #region hết hàng do chặn ton
                LoadDataDu13();

                #endregion

                #region chỉnh tồn kho
                UpdateTonKho("2");

                #endregion

                // Deferred to ApplicationIdle so it runs after loading and layout. If
                // IS_CAL_FROM_CL_GIA is "1", the state is set to 2 and V_Xem is called, then the
                // toolbar text is switched to the current language.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (App.IS_CAL_FROM_CL_GIA == "1")
                    {
                        StartupBase.SysObj.SetState("IS_CAL_FROM_CL_GIA", 2);
                        V_Xem();
                    }
                    this.ChangeLanguage(StartUpTrans.M_LAN, this.Toolbar);
                }), DispatcherPriority.ApplicationIdle);
            
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        
        /// <summary>
        /// The label shows the base currency code when M_RELEASED_FC is "0" and the base currency
        /// is not VND; otherwise it shows the voucher's ma_nt. With base USD and M_RELEASED_FC "0",
        /// the English label reads "Ex. rate (USD/VND)".
        /// </summary>
        public void SetLabelTyGiaHD()
        {
            if (StartUp.M_RELEASED_FC.Equals("0") && !JalroTra.Sys.Option.M_MA_NT0.Equals("VND"))
            {
                this.tblty_gia_hd.Text = StartUpTrans.M_LAN.Equals("V") ? string.Format("Tỷ giá ({0}/VND)", JalroTra.Sys.Option.M_MA_NT0.ToString()) :
                                                                     string.Format("Ex. rate ({0}/VND)", JalroTra.Sys.Option.M_MA_NT0.ToString());
            }
            else
            {
                this.tblty_gia_hd.Text = StartUpTrans.M_LAN.Equals("V") ? string.Format("Tỷ giá ({0}/VND)", StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim()) :
                                                                     string.Format("Ex. rate ({0}/VND)", StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim());
            }
        }
        
        /// <summary>
        /// All four e-invoice buttons start disabled and are enabled only by the status checks
        /// below, so each call fully recomputes their state for the current record.
        /// </summary>
        public void LoadButtonPhatHanh()
        {
            SetLabelTyGiaHD();

            btnPhatHanh.IsEnabled = false;
            btnHuyHDDT1.IsEnabled = false;
            btnHuyHDDT2.IsEnabled = false;
            btnHuyHDDT3.IsEnabled = false;
            DataRowView rv = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            // In edit mode the empty if-branch leaves all four buttons disabled.
            if (IsInEditMode.Value);
            else
            {
                // Buttons are considered only for records that use e-invoices (sd_hddt_yn not "0")
                // and have status "2"; tinh_trang_hddt then decides which buttons are enabled.
                if (!rv["sd_hddt_yn"].ToString().Equals("0") && rv["status"].ToString().Equals("2"))
                {
                    string status = "";
                    status = rv["tinh_trang_hddt"].ToString().Trim();
                    if (status.Equals("0"))
                    {
                        btnPhatHanh.IsEnabled = true;
                        btnPhatHanh.Content = StartUpTrans.M_LAN.Equals("V") ? "Phát hành" : "Released";
                    }

                    // Invoice states "2" and "3" enable both cancel buttons: one keeps the voucher
                    // and one deletes it.
                    if (status.Equals("2") || status.Equals("3"))
                    {
                        btnHuyHDDT1.IsEnabled = true;
                        btnHuyHDDT1.Content = StartUpTrans.M_LAN.Equals("V") ? "Hủy hđ & không xóa c.từ" : "Canceled and not delete voucher";
                        btnHuyHDDT2.IsEnabled = true;
                        btnHuyHDDT2.Content = StartUpTrans.M_LAN.Equals("V") ? "Hủy hđ & xóa c.từ" : "Canceled and delete voucher";
                    }
                    bool exist_inv = false;
                    if (status.Equals("4"))
                    {
                        if (rv["status"].ToString().Equals("2"))
                        {
                            // Looks for dmhdtt rows linked to this record whose stt_rec1 does not
                            // have "HDS" in characters 2 to 4; for example 'AHDS...' gives left 4
                            // = 'AHDS', right 3 = 'HDS', and is excluded. Any match enables the
                            // delete button below.
                            var cmd = new SqlCommand("SELECT 1 FROM dmhdtt WHERE stt_rec0 = @stt_rec0 AND right(left(stt_rec1,4),3) != 'HDS'");
                            cmd.Parameters.AddWithValue("@stt_rec0", rv["stt_rec"].ToString().Trim());
                            var dset = JalroTra.Sql.ExcuteReader(cmd);

                            var mCount = dset.Tables[0].Rows.Count;
                            if (mCount > 0)
                                exist_inv = true;
                        }
                    }
                    if (exist_inv)
                    {
                        btnHuyHDDT3.IsEnabled = true;
                        btnHuyHDDT3.Content = StartUpTrans.M_LAN.Equals("V") ? "_Xóa c.từ của hđ đã hủy" : "Delete voucher of inv canceled"; ;
                    }

                    // State "9" enables the same delete-voucher button without the dmhdtt lookup.
                    if (status.Equals("9"))
                    {
                        //Xóa c.từ của hđ đã hủy (trường hợp hủy trên taxonline)
                        if (rv["status"].ToString().Equals("2"))
                        {
                            btnHuyHDDT3.IsEnabled = true;
                            btnHuyHDDT3.Content = StartUpTrans.M_LAN.Equals("V") ? "_Xóa c.từ của hđ đã hủy" : "Delete voucher of inv canceled"; ;
                        }
                    }
                }
            }

            // chứng từ đang sửa nếu như đã hủy
            if (rv["status"].ToString().Equals("3"))
            {
                btnPhatHanh.IsEnabled = false;
                btnHuyHDDT1.IsEnabled = false;
                btnHuyHDDT2.IsEnabled = false;
                btnHuyHDDT3.IsEnabled = false;
            }
        }

        #endregion

        #region Data
        /// <summary>
        /// Binds the status lists and the dataset: table 0 feeds the header layout, and table 1
        /// feeds the detail and statistics grids.
        /// </summary>
        private void LoadData()
        {
            gbPx.txtStatus_px.ItemsSource = StartUpTrans.tbStatus.DefaultView;
            gbInv.txtStatus.ItemsSource = StartUpTrans.tbStatus.DefaultView;

            this.GrdLayout00.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
            this.GrdCt.DataSource = StartUpTrans.DsTrans.Tables[1].DefaultView;
            // DataTable.Clone copies only the schema, so the merged-items grid starts empty with
            // the detail table's columns and is not linked to table 1's rows.
            this.grdctGopVt.GrdCt.DataSource = StartUpTrans.DsTrans.Tables[1].Clone().DefaultView;
            this.grdctThongKe.GrdCt.DataSource = StartUpTrans.DsTrans.Tables[1].DefaultView;

            // With a single status option there is nothing to pick, so the status combo box is
            // disabled.
            if (StartUpTrans.tbStatus.DefaultView.Count == 1)
                gbInv.txtStatus.IsEnabled = false;
            // IsEInvoice is false only when tinh_trang_hddt is "0"; the load handler copies it
            // into IsInEInvoice.
            if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tinh_trang_hddt"].ToString().Trim().Equals("0"))
                IsEInvoice = false;
            else IsEInvoice = true;
        }

        #endregion

        #region Di syvario Record

        /// <summary>
        /// Moves to the next row and stops at the last: with 3 rows and iRow 2 it stays 2 and the
        /// same record is filtered again.
        /// </summary>
        private void V_Sau()
        {
            if (iRow < StartUpTrans.DsTrans.Tables[0].Rows.Count - 1) iRow++;

            // Ở DataFilter gáng giá trị mới cho stt_rec của footer
            StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());

            // The extra StartUp.refresh for the row runs only when the e-invoice option M_SD_HDDT
            // is "1".
            if (JalroTra.Sys.Option.M_SD_HDDT.Trim().Equals("1"))
                StartUp.refresh(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());

            // Refreshes field visibility from the filtered record's currency, then recomputes the
            // e-invoice buttons and the stock figures, in the same order as the load handler.
            IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());// Load hiển thị lần đầu xml
            LoadButtonPhatHanh();
            UpdateTonKho("2");
        }

        /// <summary>
        /// Moves back one row only while iRow is above 1, so backward navigation stops at index 1
        /// and never reaches row 0 while several rows exist.
        /// </summary>
        private void V_Truoc()
        {
            if (iRow > 1) iRow--;

            StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());

            if (JalroTra.Sys.Option.M_SD_HDDT.Trim().Equals("1"))
                StartUp.refresh(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());

            IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());// Load hiển thị lần đầu xml

            LoadButtonPhatHanh();
            UpdateTonKho("2");
        }

        /// <summary>
        /// Index 1 is used as the first record when there is more than one row, matching the lower
        /// bound in V_Truoc; a single row uses index 0.
        /// </summary>
        private void V_Dau()
        {
            iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count > 1 ? 1 : 0;

            StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());

            if (JalroTra.Sys.Option.M_SD_HDDT.Trim().Equals("1"))
                StartUp.refresh(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());

            IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());// Load hiển thị lần đầu xml

            LoadButtonPhatHanh();
            UpdateTonKho("2");
        }

        /// <summary>
        /// Jumps to the last row; for 5 rows iRow becomes 4, the same row the load handler opens
        /// on.
        /// </summary>
        private void V_Cuoi()
        {
            iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;

            StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());

            if (JalroTra.Sys.Option.M_SD_HDDT.Trim().Equals("1"))
                StartUp.refresh(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());

            IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());// Load hiển thị lần đầu xml

            LoadButtonPhatHanh();
            UpdateTonKho("2");
        }
        #endregion
    }
}
