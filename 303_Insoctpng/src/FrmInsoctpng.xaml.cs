/*
 * A voucher form for a WPF ledger program that shows one master record at a time, with its detail
 * lines and tax-invoice lines, taken from three tables of StartUpTrans.DsTrans. On load it
 * resolves shared binding objects from the main window's resources, wires the edit-mode and
 * tax-update bindings, and hides or resizes grid columns and header controls according to system
 * options. Every navigation method keeps iRow and the three views' RowFilter in step on the
 * selected record's stt_rec, then refreshes currency and stock data. V_Moi adds a new master row
 * with defaults, points every view at it and switches the form into edit mode.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Editors.Commands;
using Infragistics.Windows.Input;
using JalroTra;
using LordeVik;
using SmDefine;
using SmErrorLib;
using LorlaNor;
using SmVoucherLib;
using System.Windows.Controls;
using Infragistics.Windows.Ribbon;
using ArapLib;
using System.Windows.Data;
using Infragistics.Windows.Controls;
using InvtLib;
using SmReport;



namespace Insoctpng
{
    public partial class FrmInsoctpng : SmVoucherLib.FormTrans
    {
        /// <summary>
        /// Sets up the form once it is loaded; any exception thrown inside the try goes to
        /// ErrorLog, and every step after the failing one is skipped.
        /// </summary>
        private void FormTrans_Loaded(object sender, RoutedEventArgs e)
        {
            // In the designer there is no voucher data or main window to read, so setup stops
            // here.
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this)) return;
            try
            {
                FormTrans.currActionTask = SmDefine.ActionTask.None;

                // Starts on the last master row when there are at least two rows; with zero or one
                // row the index is 0.
                if (SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Count > 1) iRow = (SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Count - 1);
                else iRow = 0;

                //Lấy tùy chọn M_AP_CK
                StartUp.M_AP_CK = Sys.Data.TryToInt(GetTemplateOption("M_AP_CK"));
                // A negative stt_mau_temlate overrides whatever the template option returned and
                // forces the value to 1.
                if (stt_mau_temlate < 0) StartUp.M_AP_CK = 1;

                // Each lookup throws if the key is missing from FormMain's resources, and each
                // cast throws if the resource is not a CodeValueBindingObject.
                InvHash = (CodeValueBindingObject)this.FormMain.FindResource("InvHash");
                IsInEditMode = (CodeValueBindingObject)this.FormMain.FindResource("IsInEditMode");
                Voucher_Ma_nt0 = (CodeValueBindingObject)this.FormMain.FindResource("Voucher_Ma_nt0");
                Voucher_Lan0 = (CodeValueBindingObject)this.FormMain.FindResource("Voucher_Lan0");
                IsCheckedSua_tien = (CodeValueBindingObject)this.FormMain.FindResource("IsCheckedSua_tien");
                istrungTT = (CodeValueBindingObject)this.FormMain.FindResource("istrungTT");

                Sd2Dvt = (CodeValueBindingObject)this.FormMain.FindResource("sd2dvt");

                IsCheckedNhieu_hdThue = (CodeValueBindingObject)this.FormMain.FindResource("IsCheckedNhieu_hdThue");
                IsCheckedSua_tkthue = (CodeValueBindingObject)this.FormMain.FindResource("IsCheckedSua_tkthue");
                IsCheckedSua_Thue = (CodeValueBindingObject)this.FormMain.FindResource("IsCheckedSua_Thue");
                IsCheckedCo_ck = (CodeValueBindingObject)this.FormMain.FindResource("IsCheckedCo_ck");
                // Read before the multi-binding below is set on the same property, so it keeps the
                // value the property had before that binding took over.
                StartUp.OldUpdatehdStatus = (bool)GetValue(IsUpdateTTT1hdProperty);

                // One-way, so IsEditModeProperty follows IsInEditMode.Value but never writes back
                // to it.
                Binding bindingInEditMode = new Binding("Value");
                bindingInEditMode.Source = IsInEditMode;
                bindingInEditMode.Mode = System.Windows.Data.BindingMode.OneWay;
                SetBinding(IsEditModeProperty, bindingInEditMode);

                // ReadonlyBinding recomputes IsUpdateTTT1hdProperty whenever any of the four
                // source values changes, with this parameter string passed to it unchanged.
                MultiBinding mutiBindingUpdatehdStatus = new MultiBinding();
                mutiBindingUpdatehdStatus.Converter = new ReadonlyBinding();
                mutiBindingUpdatehdStatus.ConverterParameter = "GT;check1Thue";
                mutiBindingUpdatehdStatus.Bindings.Add(new Binding("Value") { Source = IsInEditMode });
                mutiBindingUpdatehdStatus.Bindings.Add(new Binding("Value") { Source = IsCheckedNhieu_hdThue });
                mutiBindingUpdatehdStatus.Bindings.Add(new Binding("Value") { Source = CtgtRecordCount });
                mutiBindingUpdatehdStatus.Bindings.Add(new Binding("Value") { Source = IsTienChange });
                SetBinding(IsUpdateTTT1hdProperty, mutiBindingUpdatehdStatus);

                // The English layout widens the label column and changes the note caption.
                if (M_LAN == "E")
                {
                    GrdRcpt.tbnphieu_vc33.Width = 94;
                    GrdRcpt.grd_vc33.SetValue(GridLayout.ColumnWidthsProperty, "100,*");
                    ((System.Windows.Controls.TextBox)tblghi_chu).Text = "Tax notes";
                }
                // Keeps the tax note box at four fifths of its container's height, e.g. a
                // container 100 high gives 100 - 20 = 80.
                txtGC_thue.Height = grdHdThue.Height - grdHdThue.Height / 5.0;
                // The text limit comes from the database column length.
                txtGC_thue.MaxLength = StartupBase.SysObj.GetDatabaseFieldLength("ghi_chu");


                Sd2Dvt.Text = Sys.Option.M_2DVT_CK;
                // Text holds the raw option string; Value is true only when the option is exactly
                // "1".
                Sd2Dvt.Value = Sys.Option.M_2DVT_CK == "1";

                if (Sys.Option.M_CDKH13 == "0")
                {
                    GrdRcpt.txtso_du_kh.Visibility = System.Windows.Visibility.Hidden;
                    GrdRcpt.tblso_du_kh.Visibility = System.Windows.Visibility.Hidden;
                }

                // The last argument picks which grid gets free-code fields: 1 for the detail grid,
                // 2 for the tax grid.
                FreeCodeFieldLib.InitFreeCodeField(StartupBase.SysObj, GrdCt, StartUpTrans.Ma_ct, 1);
                FreeCodeFieldLib.InitFreeCodeField(StartupBase.SysObj, GrdCtgt, StartUpTrans.Ma_ct, 2);

                // LoadData reads Rows[iRow], so it runs only when a master row exists; after it,
                // DefaultView[0] is the filtered current record.
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                {
                    LoadData();
                    IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
                    IsCheckedSua_tien.Value = (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString() == "1");
                }
                // Runs even with no master rows.
                UpdateMa_nt0();

                Voucher_Lan0.Value = (StartUpTrans.M_LAN.Equals("V"));
                GrdRcpt.loaddataDu13();
                // Old_ma_kho keeps its previous value when the current voucher has no detail
                // lines.
                if (SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                    Old_ma_kho = SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView[0]["ma_kho_i"].ToString();
                SetFocusToolbar();

                // Each Any check guards the field indexer, which would throw for a field the
                // layout does not have.
                if (Sys.Option.M_TON_KHO13 == "0")
                {
                    if (GrdCt.FieldLayouts[0].Fields.Any(x => x.Name == "ton13"))
                        GrdCt.FieldLayouts[0].Fields["ton13"].Visibility = System.Windows.Visibility.Collapsed;

                    if (GrdCt.FieldLayouts[0].Fields.Any(x => x.Name == "ton13_dvt_hai"))
                        GrdCt.FieldLayouts[0].Fields["ton13_dvt_hai"].Visibility = System.Windows.Visibility.Collapsed;
                }
                // Taken together, ton13_dvt_hai stays visible only when M_TON_KHO13 is not "0" and
                // M_TON_KHO13_2DVT is "3".
                if (!Sys.Option.M_TON_KHO13_2DVT.Equals("3"))
                {
                    if (GrdCt.FieldLayouts[0].Fields.Any(x => x.Name == "ton13_dvt_hai"))
                        GrdCt.FieldLayouts[0].Fields["ton13_dvt_hai"].Visibility = System.Windows.Visibility.Collapsed;
                }

                // When stock is shown without the "3" mode, ton13 gets a fixed 80-unit width; in
                // "3" mode the next block relabels it by language instead.
                if (Sys.Option.M_TON_KHO13 != "0")
                {
                    if (!Sys.Option.M_TON_KHO13_2DVT.Equals("3"))
                        if (GrdCt.FieldLayouts[0].Fields.Any(x => x.Name == "ton13")) GrdCt.FieldLayouts[0].Fields["ton13"].Width = new FieldLength(80);
                }
                if (Sys.Option.M_TON_KHO13 != "0")
                {
                    if (Sys.Option.M_TON_KHO13_2DVT.Equals("3"))
                        if (GrdCt.FieldLayouts[0].Fields.Any(x => x.Name == "ton13"))
                            GrdCt.FieldLayouts[0].Fields["ton13"].Label = StartUpTrans.M_LAN.Equals("V") ? "Tồn kho đvt" : "Stock Unit";
                }

                // ten_vt is kept only for option "2" or "3", and dia_chi only for "1" or "3", so
                // "3" keeps both and any other value hides both.
                var o = (StartupBase.SysObj.GetOption("M_DC_THUE_CK")).ToString();
                if (o != "2" && o != "3")
                {
                    if (GrdCtgt.FieldLayouts[0].Fields.Any(x => x.Name == "ten_vt"))
                    {
                        // Hidden still reserves layout space, so the width is also set to 0 to
                        // close the gap.
                        GrdCtgt.FieldLayouts[0].Fields["ten_vt"].Visibility = System.Windows.Visibility.Hidden;
                        GrdCtgt.FieldLayouts[0].Fields["ten_vt"].Width = new FieldLength(0);
                    }
                }
                if (o != "1" && o != "3")
                {
                    if (GrdCtgt.FieldLayouts[0].Fields.Any(x => x.Name == "dia_chi"))
                    {
                        GrdCtgt.FieldLayouts[0].Fields["dia_chi"].Visibility = System.Windows.Visibility.Hidden;
                        GrdCtgt.FieldLayouts[0].Fields["dia_chi"].Width = new FieldLength(0);
                    }
                }

                var e1 = (StartupBase.SysObj.GetOption("M_MAU_THUE_CK")).ToString();

                // Any value other than "1" hides the invoice template and serial columns and
                // inputs, and collapses row 1 of grdHdThue to zero height.
                if (e1 != "1")
                {
                    if (GrdCtgt.FieldLayouts[0].Fields.Any(x => x.Name == "kh_mau_hd"))
                    {
                        GrdCtgt.FieldLayouts[0].Fields["kh_mau_hd"].Visibility = System.Windows.Visibility.Collapsed;
                        GrdCtgt.FieldLayouts[0].Fields["kh_mau_hd"].Width = new FieldLength(0);
                    }
                    if (GrdCtgt.FieldLayouts[0].Fields.Any(x => x.Name == "so_seri0"))
                    {
                        GrdCtgt.FieldLayouts[0].Fields["so_seri0"].Visibility = System.Windows.Visibility.Collapsed;
                        GrdCtgt.FieldLayouts[0].Fields["so_seri0"].Width = new FieldLength(0);
                    }
                    tblmau_hd.Visibility = System.Windows.Visibility.Collapsed;
                    txtmau_hd.Visibility = System.Windows.Visibility.Collapsed;
                    tblso_seri_hd.Visibility = System.Windows.Visibility.Collapsed;
                    txtky_hieu.Visibility = System.Windows.Visibility.Collapsed;
                    grdHdThue.RowDefinitions[1].Height = new GridLength(0);
                }

                // These two fields are indexed without an Any check, so the layout must contain
                // them whenever this option is not "1".
                if (Sys.Option["M_LINK_TRACUU_HD"].ToString() != "1")
                {
                    GrdCtgt.FieldLayouts[0].Fields["link_tracuu"].Visibility = System.Windows.Visibility.Collapsed;
                    GrdCtgt.FieldLayouts[0].Fields["link_tracuu"].Width = new FieldLength(0);
                    GrdCtgt.FieldLayouts[0].Fields["ma_tracuu"].Visibility = System.Windows.Visibility.Collapsed;
                    GrdCtgt.FieldLayouts[0].Fields["ma_tracuu"].Width = new FieldLength(0);
                }


                // M_AP_CK is 0 only when the template option parses to 0 and stt_mau_temlate is
                // not negative; the tl_ck field must exist in this case.
                if (StartUp.M_AP_CK == 0)
                {
                    ChkCo_ck.Visibility = System.Windows.Visibility.Collapsed;
                    GrdCt.FieldLayouts[0].Fields["tl_ck"].Visibility = System.Windows.Visibility.Collapsed;
                    GrdCt.FieldLayouts[0].Fields["tl_ck"].Width = new FieldLength(0);
                }

                UpdateTonKho("2");

                // Deferred to Background priority so it runs after the pending layout and binding
                // work. It runs outside the try above, so its exceptions are not logged there, and
                // each IsChecked.Value needs the checkbox to hold true or false rather than null.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                           new Action(() =>
                           {                   
                               istrungTT.Value = StartUp.check_trungTT(txttk_i.Text, txtMa_kh_i.Text, gbRcpt.cbMa_nt.Text);
                               IsCheckedSua_tkthue.Value = ChkSuaHtThue.IsChecked.Value;
                               IsCheckedSua_Thue.Value = ChkSuaTienThue.IsChecked.Value;
                               IsCheckedNhieu_hdThue.Value = ChkSuanhieu_hdthue.IsChecked.Value;
                           })); 
            }
            catch (Exception ex) {  ErrorLog.CatchMessage(ex); }
        }

        #region Some functions

        /// <summary>
        /// Needs a valid iRow into a non-empty master table.
        /// </summary>
        private void LoadData()
        {
            gbRcpt.txtStatus.ItemsSource = SmVoucherLib.StartUpTrans.tbStatus.DefaultView;
            gbPx.txtStatus.ItemsSource = SmVoucherLib.StartUpTrans.tbStatus.DefaultView;

            //Bind các giá trị Grid tương ứng
            StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
            // All three views filter on the same master stt_rec, so the header, detail and tax
            // grids show one voucher.
            StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
            StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";

            GrdLayout00.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
            GrdLayout10.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
            GrdTongChiPhi.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;

            // Both grids share one view of Tables[1], so a filter or edit made through one is seen
            // by the other.
            GrdCt.DataSource = SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView;
            GrdCp.DataSource = SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView;
            GrdCtgt.DataSource = SmVoucherLib.StartUpTrans.DsTrans.Tables[2].DefaultView;

            // With only one status available there is nothing to choose, so the picker is
            // disabled.
            if (StartUpTrans.tbStatus.DefaultView.Count == 1)
                gbRcpt.txtStatus.IsEnabled = false;
        }

        //Đến dòng đầu tiên trong Master
        private void V_Dau()
        {
            // With two or more rows, navigation treats index 1 as the first record and never
            // selects row 0; e.g. 3 rows gives iRow 1.
            if (StartUpTrans.DsTrans.Tables[0].Rows.Count >= 2) { iRow = 1; }
            else { iRow = 0; }
            StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
            StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
            StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";

            UpdateMa_nt0();

            UpdateTonKho("2");
        }

        //Lên 1 dòng trong Master
        private void V_Truoc()
        {
            // Stops at index 1, so row 0 is not reached from here; e.g. iRow 2 moves to 1, and
            // iRow 1 stays put.
            if (iRow > 1)
            {
                iRow--;
                StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
                StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
                StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";

                UpdateMa_nt0();

                UpdateTonKho("2");
            }
        }

        //Xuống 1 dòng trong Master
        private void V_Sau()
        {
            // Stops at the last index; e.g. with 4 rows, iRow 3 stays put.
            if (iRow < StartUpTrans.DsTrans.Tables[0].Rows.Count - 1)
            {
                iRow++;
                StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
                StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
                StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";

                UpdateMa_nt0();

                UpdateTonKho("2");
            }
        }

        //Đến cuối trong Master
        private void V_Cuoi()
        {
            // Requires at least one master row; an empty table gives -1, and Rows[-1] throws.
            iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;

            StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
            StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
            StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";

            UpdateMa_nt0();
            UpdateTonKho("2");
        }

        /// <summary>
        /// Creates a new voucher, or only resets the two sub-grids when no new id is returned.
        /// </summary>
        private void V_Moi()
        {
            try
            {
                // currActionTask switches to Add even when newID comes back empty.
                string newID = SmVoucherLib.DataProvider.NewTrans(StartupBase.SysObj, StartUpTrans.Ma_ct, StartUpTrans.Ws_Id);
                SmVoucherLib.FormTrans.currActionTask = (SmDefine.ActionTask.Add);

                if (!string.IsNullOrEmpty(newID))
                {
                    tabctrlMain.SelectedIndex = 0;
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                        new Action(() =>
                        {
                            GrdRcpt.txtMa_kh.IsFocus = true;
                        }));

                    // Snapshot of the whole dataset taken before the new row is added, so it holds
                    // the state as it was before the add.
                    DsVitual = StartUpTrans.DsTrans.Copy();
                    DataRow tmp = StartUpTrans.DsTrans.Tables[0].NewRow();
                    tmp["stt_rec"] = newID;
                    tmp["ma_ct"] = StartUpTrans.Ma_ct;
                    tmp["loai_pb"] = 1;

                    // Uses the date typed on the form when CheckValidNgayKs accepts it, otherwise
                    // today's date.
                    if (SysFunc.CheckValidNgayKs(StartupBase.SysObj, gbRcpt.txtNgay_ct.dValue)) tmp["ngay_ct"] = gbRcpt.txtNgay_ct.dValue.Date;
                    else tmp["ngay_ct"] = DateTime.Now.Date;

                    tmp["status"] = StartUpTrans.DmctInfo["ma_post"];
                    // With one existing row the voucher-type defaults supply currency and ma_qs;
                    // otherwise both follow the record now shown.
                    if (StartUpTrans.DsTrans.Tables[0].Rows.Count == 1)
                    {
                        tmp["ma_nt"] = StartUpTrans.DmctInfo["ma_nt"];
                        tmp["ma_qs"] = GetDMQS(JalroTra.StartupBase.SysObj, StartUpTrans.Ma_ct, Convert.ToDateTime(tmp["ngay_ct"]), StartUpTrans.M_User_Id);
                    }
                    else
                    {
                        tmp["ma_nt"] = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_nt"];
                        tmp["ma_qs"] = GetDMQS(JalroTra.StartupBase.SysObj, StartUpTrans.Ma_ct, Convert.ToDateTime(tmp["ngay_ct"]), StartUpTrans.M_User_Id, StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_qs"].ToString().Trim());
                    }

                    tmp["gop_cttt30"] = 0;
                    tmp["sua_tien"] = 0;

                    tmp["cp_thue_ck"] = 1;
                    tmp["px_gia_dd"] = 1;

                    // With more than one row, DefaultView[0] is the record currently filtered in,
                    // so its ma_gd carries over.
                    tmp["ma_gd"] =  (StartUpTrans.DsTrans.Tables[0].Rows.Count > 1) ? SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_gd"].ToString() : StartUpTrans.DmctInfo["ma_gd"].ToString();

                    // The base currency gets rates of 1; any other currency gets ty_giaf from
                    // GetRates for the voucher date, and ty_gia is not set on that path.
                    if (tmp["ma_nt"].ToString().Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                    {
                        tmp["ty_gia"] = 1;
                        tmp["ty_giaf"] = 1;
                    }
                    else tmp["ty_giaf"] = StartUp.GetRates(tmp["ma_nt"].ToString().Trim(), Convert.ToDateTime(tmp["ngay_ct"]).Date);

                    tmp["status"] = StartUpTrans.DmctInfo["ma_post"];
                    tmp["t_cp_nt"] = 0;
                    tmp["t_cp"] = 0;
                    tmp["t_tien"] = 0;
                    tmp["t_tien_nt"] = 0;
                    tmp["t_ck"] = 0;
                    tmp["t_ck_nt"] = 0;
                    tmp["t_tien_sau_ck"] = 0;
                    tmp["t_tien_sau_ck_nt"] = 0;
                    tmp["t_tien0"] = 0;
                    tmp["t_tien_nt0"] = 0;
                    tmp["t_thue_nt"] = 0;
                    tmp["t_thue"] = 0;
                    tmp["t_tt_nt"] = 0;
                    tmp["t_tt"] = 0;
                    tmp["t_so_luong"] = 0;

                    tmp["is_qlinso"] = 1;
                    // ma_thckhd and han_tthd are copied from the record shown before the add.
                    DataRow currDr = StartUpTrans.DsTrans.Tables[0].Rows[iRow];

                    tmp["sua_thue"] = 0;
                    tmp["sua_tkthue"] = 0;
                    tmp["nhieu_hdthue"] = 0;
                    tmp["ma_thckhd"] = currDr["ma_thckhd"];
                    tmp["han_tthd"] = currDr["han_tthd"];

                    tmp["hash_inv"] = "";
                    InvHash.Value = true;

                    // AcceptChanges right after Add leaves the new row in the Unchanged state
                    // rather than Added.
                    SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Add(tmp);
                    StartUpTrans.DsTrans.Tables[0].AcceptChanges();
                    //Đáp ứng bind trường hợp nhiều dòng ctu
                    StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + newID + "'";
                    // Filters go to the new id before NewRowCt so detail rows are created against
                    // the new voucher's views.
                    StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + newID + "'";
                    StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + newID + "'";

                    //Tạo phần chi tiết sau
                    NewRowCt();

                    //Đáp ứng bind trường hợp nhiều dòng ctu
                    StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + newID + "'";
                    // Filters are set again after NewRowCt so the bound views end on the new
                    // voucher.
                    StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + newID + "'";
                    StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + newID + "'";

                    gbRcpt.txtngay_lct.Text = "";

                    // OldiRow keeps the previous position; iRow points at the appended row, e.g. 5
                    // rows before the add gives iRow 5.
                    OldiRow = iRow;
                    iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;

                    // Drives IsEditModeProperty and the tax-update multi-binding through the
                    // bindings set up on load.
                    IsInEditMode.Value = true;

                    TabInfo.SelectedIndex = 0;

                    // The row values were just set to 0, so all three flags come out false.
                    IsCheckedNhieu_hdThue.Value = tmp["nhieu_hdthue"].ToString().Trim() == "1" ? true : false;
                    IsCheckedSua_Thue.Value = (tmp["sua_thue"].ToString().Trim() == "1") ? true : false;
                    IsCheckedSua_tkthue.Value = (tmp["sua_tkthue"].ToString().Trim() == "1") ? true : false;


                    // Resetting the count feeds the tax-update multi-binding for a voucher with no
                    // tax lines yet.
                    CtgtRecordCount.Value = 0;
                    // Written through the filtered view, whose only row is now the new voucher.
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"] = 0;
                }
                // Runs whether or not a new id was returned.
                GrdRcpt.OnNew();
                Grdpx.OnNew();
            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); }
        }


        #endregion
    }
}
