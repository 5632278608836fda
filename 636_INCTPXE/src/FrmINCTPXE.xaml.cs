/*
 * Runs a WPF voucher form whose header rows are in StartUpTrans.DsTrans.Tables[0] and whose detail
 * lines are in Tables[1]. The static iRow indexes the current header row; StartUp.DataFilter is
 * handed that row's stt_rec, and the code then reads DefaultView[0] of each table as the current
 * voucher. The V_ handlers navigate, add, copy, edit, cancel, delete and save. They use DsVitual
 * as the snapshot for cancelling and the IsInEditMode resource as the shared edit switch. Saving
 * runs CheckValue, writes both tables through DataProvider, acts on StartUp.CheckData codes and
 * posts on a worker thread, while grid and header events recompute line amounts and totals.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using JalroTra;
using SmVoucherLib;
using SmErrorLib;
using LorlaNor;
using SmDefine;
using Infragistics.Windows.DataPresenter;
namespace INCTPXE
{
    /// <summary>
    /// Interaction logic for FrmINCTPXE.xaml
    /// </summary>
    public partial class FrmINCTPXE : FormTrans
    {
        /// <summary>
        /// Static, so every instance of the form shares one position. It indexes Tables[0].Rows,
        /// not the filtered view. Stepping and V_Top keep it at 1 or above once a second header row
        /// exists.
        /// </summary>
        public static int iRow;     //số nguyên chỉ dòng trên bảng ds chứng từ
        /// <summary>
        /// Index saved by V_Moi and the copy handler just before they jump to the new row, so V_Huy
        /// can return there when the add or copy is cancelled.
        /// </summary>
        private int iOldRow;

        /// <summary>
        /// These binding objects come from FormMain resources in the Loaded handler and stay null
        /// until then. This is why txtma_nt_PreviewLostFocus tests Voucher_Ma_nt0 before using it.
        /// </summary>
        private CodeValueBindingObject Voucher_Ma_nt0;
        private CodeValueBindingObject Voucher_Lan0;
        /// <summary>
        /// Its Value is bound one-way to FormTrans.IsEditModeProperty, so setting
        /// IsInEditMode.Value is enough to switch the base form in or out of edit mode.
        /// </summary>
        private CodeValueBindingObject IsInEditMode;
        /// <summary>
        /// Loaded fills these three flags from the header's sua_tien, tk_dl and px_gia_dd columns.
        /// The check boxes refresh them later through the IsVisibilityFieldsXamDataGridBy methods,
        /// and the ma_vt grid edit clears IsSua_tk_no.
        /// </summary>
        private CodeValueBindingObject IsCheckedSua_tien;
        private CodeValueBindingObject IsSua_tk_no;
        private CodeValueBindingObject IsCheckedSua_gia;
        /// <summary>
        /// Set to true on load and then inverted on each real ty_gia change, so bindings see a
        /// change every time whatever the old value was.
        /// </summary>
        private CodeValueBindingObject Ty_Gia_ValueChange;

        /// <summary>
        /// Filled by StartUp.CheckData during a save. Tables[0] carries one row per code, first
        /// column the code and for CT01/CT02 a grid record index in the second column; PH02 also
        /// reads Tables[1] to Tables[4].
        /// </summary>
        private DataSet dsCheckData;
        /// <summary>
        /// Snapshot taken when an add, copy or edit starts. V_Sua stores only the current header
        /// and its lines, and V_Huy restores an edit from DsVitual.Tables[0].Rows[0] and
        /// DsVitual.Tables[1].
        /// </summary>
        public DataSet DsVitual;
        /// <summary>
        /// Last non-empty so_ct returned by FrmINCTPXE_LocPN, passed back into the picker next
        /// time. Save and cancel reset it to empty.
        /// </summary>
        private string so_ct_loc_pn = string.Empty;


        /// <summary>
        /// Setup that needs FormMain resources or the loaded data is deferred to the Loaded
        /// handler; the constructor only builds the XAML, hooks Loaded and links controls.
        /// </summary>
        public FrmINCTPXE()
        {
            this.InitializeComponent();
            Loaded += new RoutedEventHandler(FrmINCTPXE_Loaded);

            //định nghĩa các đối tượng liên quan đến bộ nhớ tạm...
            this.BindingSysObj = StartupBase.SysObj;

            // These base FormTrans members are pointed at this form's controls; V_HuyHD reads C_QS
            // and C_NgayHT through them.
            C_QS = txtMa_qs;
            C_NgayHT = txtNgay_ct;
            C_So_ct = txtSo_ct;
            C_Ma_nt = txtma_nt;

        }

        #region Xử lý FormLoad
        /// <summary>
        /// The order here matters: iRow is chosen first, then the resource objects are fetched,
        /// because the StartUp.DataFilter and IsVisibilityFieldsXamDataGrid calls below write into
        /// those objects.
        /// </summary>
        void FrmINCTPXE_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                currActionTask = ActionTask.View;
                // When row 0 is the only header row there is no saved voucher, so iRow is reset
                // to 0.
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 1)  //không phải chứng từ mới
                {
                    iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
                }
                else
                    iRow = 0;

                //footer
                IsInEditMode = (CodeValueBindingObject)(FormMain.FindResource("IsInEditMode"));
                // Every later handler dereferences these fields without a null check, so they must
                // be resolved before any of them can run.
                Voucher_Ma_nt0 = (CodeValueBindingObject)FormMain.FindResource("Voucher_Ma_nt0");
                Voucher_Lan0 = (CodeValueBindingObject)FormMain.FindResource("Voucher_Lan0");
                IsCheckedSua_tien = (CodeValueBindingObject)FormMain.FindResource("IsCheckedSua_tien");
                IsSua_tk_no = (CodeValueBindingObject)FormMain.FindResource("IsSua_tk_no");
                IsCheckedSua_gia = (CodeValueBindingObject)FormMain.FindResource("IsCheckedSua_gia");
                Ty_Gia_ValueChange = (CodeValueBindingObject)FormMain.FindResource("Ty_Gia_ValueChange");

                //IsInEditMode
                Binding b = new Binding("Value");
                b.Source = IsInEditMode;
                b.Mode = BindingMode.OneWay;
                // After this binding, IsInEditMode.Value true or false flips the base form's edit
                // mode with no other call.
                this.SetBinding(FormTrans.IsEditModeProperty, b);

                //ngon ngữ
                M_LAN = StartupBase.SysObj.GetOption("M_LAN").ToString();
                // The grid gets the same language code the form uses, read from the M_LAN option.
                GrdCt.Lan = M_LAN;

                // Passes the system object, the grid, the voucher code and 1 to FreeCodeFieldLib;
                // NewRowCt and V_Xem make matching calls with the same code and 1.
                FreeCodeFieldLib.InitFreeCodeField(this.BindingSysObj, GrdCt, StartUpTrans.Ma_ct, 1);

                //Xử lý form_load
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                {
                    // StartUp.DataFilter must run before LoadData and before any DefaultView[0]
                    // read below, since those reads take the first row of the filtered view as the
                    // current voucher.
                    StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                    txtStatus.ItemsSource = StartUpTrans.tbStatus.DefaultView;

                    // The controls are bound to the DefaultView objects themselves, so later
                    // filter changes refresh the panel and grid without rebinding.
                    LoadData();

                    IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());

                    // sua_tien and px_gia_dd count as set only when their text is exactly "1";
                    // IsSua_tk_no is set when tk_dl has any non-blank text.
                    IsCheckedSua_tien.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString() == "1" ? true : false;
                    IsSua_tk_no.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tk_dl"].ToString().Trim() != "" ? true : false;
                    IsCheckedSua_gia.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["px_gia_dd"].ToString() == "1" ? true : false;

                    // Ty_Gia_ValueChange starts true; txtTy_gia_LostFocus inverts it on each later
                    // ty_gia change.
                    Ty_Gia_ValueChange.Value = true;
                }

                // These run even when the header table is empty; DefaultView[0] then throws and
                // the catch below shows the exception message.
                Voucher_Lan0.Value = M_LAN.Equals("V");
                // Voucher_Ma_nt0 carries the header's ma_nt as Text and, as Value, whether it
                // equals StartUpTrans.M_ma_nt0; many handlers below refresh it the same way.
                Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0);

                TabInfo.SelectedIndex = 0;

                // Keyboard focus starts on the toolbar once loading finishes.
                base.SetFocusToolbar();
            }
            catch (Exception ex)
            {
                // Any failure during load is shown as a plain message box instead of going to
                // ErrorLog.
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Re-applies field state for the current ma_nt. When the header view is empty,
        /// DefaultView[0] throws and the exception is swallowed here.
        /// </summary>
        private void DefaultView_ListChanged(object sender, System.ComponentModel.ListChangedEventArgs e)
        {
            try
            {
                IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// The header panel takes the filtered header view as DataContext and the grid the filtered
        /// detail view as its data source.
        /// </summary>
        private void LoadData()
        {
            GrdLayout00.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
            GrdCt.DataSource = StartUpTrans.DsTrans.Tables[1].DefaultView;
        }
        #endregion

        /// <summary>
        /// Di chuyển đến mẫu tin hiện tại
        /// </summary>
        private void V_Next()   //next
        {
            // Steps one header row forward and stops at the last index; with five rows and iRow at
            // 4 it stays at 4 and the same voucher is re-filtered.
            if (iRow < StartUpTrans.DsTrans.Tables[0].Rows.Count - 1)
            {
                iRow++;
            }

            // The four navigation methods all end the same way: filter to the chosen stt_rec,
            // re-run IsVisibilityFieldsXamDataGrid, which also runs UpdateTonKho, then refresh
            // Voucher_Ma_nt0.
            StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
            IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());

            // Value is taken from the txtma_nt text, while Text comes from the header view.
            Voucher_Ma_nt0.Value = txtma_nt.Text.Trim() == StartUpTrans.M_ma_nt0;
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
        }
        /// <summary>
        /// Steps back but never below 1, so from iRow 1 it stays at 1. When iRow is 0 it also stays
        /// at 0.
        /// </summary>
        private void V_Previous()   //previous
        {
            if (iRow > 1)
            {
                iRow--;
            }
            StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
            IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());

            Voucher_Ma_nt0.Value = txtma_nt.Text.Trim() == StartUpTrans.M_ma_nt0;
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
        }
        private void V_Top()        //first
        {
            // With fewer than two header rows the first position is 0, otherwise it is 1; for
            // example four rows give iRow 1.
            iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count < 2 ? 0 : 1;
            StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
            IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());

            Voucher_Ma_nt0.Value = txtma_nt.Text.Trim() == StartUpTrans.M_ma_nt0;
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
        }
        private void V_Bottom()     //last
        {
            // Last header index; with only one row this is 0.
            iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
            StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
            IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());

            Voucher_Ma_nt0.Value = txtma_nt.Text.Trim() == StartUpTrans.M_ma_nt0;
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
        }

        /// <summary>
        /// Tạo mẩu tin mới
        /// </summary>
        private void V_Moi()
        {
            try
            {
                // Set before the server call, so currActionTask is Add even when
                // DataProvider.NewTrans returns nothing. In that case no rows are added.
                currActionTask = ActionTask.Add;
                //tạo ra 1 mẫu tin trắng cho các bảng

                string newId = DataProvider.NewTrans(StartupBase.SysObj, StartUpTrans.Ma_ct, StartUpTrans.Ws_Id);
                //tạo dòng mẫu tin mới cho bảng ds chứng từ
                if (!string.IsNullOrEmpty(newId))
                {
                    // The copy is taken before the new rows are added, so it holds the tables as
                    // they were before this add.
                    DsVitual = StartUpTrans.DsTrans.Copy();

                    //focus vào control bắt đầu
                    txtMa_kho_x.IsFocus = true;

                    // New header row: only the key columns, date, ma_nt, ma_qs, ty_giaf, status
                    // and zeroed flags and totals are set here; the bound controls fill the rest
                    // during entry.
                    DataRow rowHeader = StartUpTrans.DsTrans.Tables[0].NewRow();
                    rowHeader["stt_rec"] = newId;
                    rowHeader["ma_ct"] = StartUpTrans.Ma_ct;
                    rowHeader["ma_gd"] = StartUpTrans.DmctInfo["ma_gd"].ToString();

                    if (txtNgay_ct.Value == null) rowHeader["ngay_ct"] = DateTime.Now.Date;
                    // ngay_ct takes the date in txtNgay_ct when SysFunc.CheckValidNgayKs accepts
                    // it, and today's date otherwise.
                    rowHeader["ngay_ct"] = (LorlaNor.SysFunc.CheckValidNgayKs(StartupBase.SysObj, txtNgay_ct.dValue)) ? txtNgay_ct.dValue.Date : DateTime.Now.Date;

                    if (StartUpTrans.DsTrans.Tables[0].Rows.Count == 1)
                    {
                        // With only one header row, ma_nt comes from StartUpTrans.DmctInfo and
                        // GetDMQS gets no previous ma_qs. Otherwise both are taken from the row at
                        // iRow, and its ma_qs is passed to GetDMQS.
                        rowHeader["ma_nt"] = StartUpTrans.DmctInfo["ma_nt"];
                        rowHeader["ma_qs"] = GetDMQS(BindingSysObj, StartUpTrans.Ma_ct, Convert.ToDateTime(rowHeader["ngay_ct"]), StartUpTrans.M_User_Id);
                    }
                    else
                    {
                        rowHeader["ma_nt"] = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_nt"];
                        rowHeader["ma_qs"] = GetDMQS(BindingSysObj, StartUpTrans.Ma_ct, Convert.ToDateTime(rowHeader["ngay_ct"]), StartUpTrans.M_User_Id, StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_qs"].ToString().Trim());
                    }

                    //Tỷ giá
                    if (rowHeader["ma_nt"].ToString().Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                    {
                        // ty_giaf is 1 when the new ma_nt equals StartUpTrans.M_ma_nt0 after
                        // trimming; otherwise StartUp.GetRates supplies it for that ma_nt and the
                        // voucher date.
                        rowHeader["ty_giaf"] = 1;
                    }
                    else
                    {
                        rowHeader["ty_giaf"] = StartUp.GetRates(rowHeader["ma_nt"].ToString().Trim(), Convert.ToDateTime(rowHeader["ngay_ct"]).Date);
                    }

                    // status starts from DmctInfo["ma_post"], and the amount fields start at zero
                    // so that UpdateTotal and the grid sums begin from a known value.
                    rowHeader["status"] = StartUpTrans.DmctInfo["ma_post"];
                    rowHeader["sua_tien"] = 0;
                    rowHeader["px_gia_dd"] = 0;
                    rowHeader["t_tien"] = 0;
                    rowHeader["t_tien_nt"] = 0;
                    rowHeader["sl_in"] = 0;

                    // One blank detail line numbered "001" is created so the grid has a line to
                    // type into. NewRowCt continues from the highest stt_rec0 of this voucher.
                    DataRow rowDetail = StartUpTrans.DsTrans.Tables[1].NewRow();
                    rowDetail["stt_rec"] = newId;
                    rowDetail["stt_rec0"] = "001";
                    rowDetail["ma_ct"] = StartUpTrans.Ma_ct;
                    rowDetail["ngay_ct"] = (txtNgay_ct.Value == null) ? DateTime.Now.Date : txtNgay_ct.dValue.Date;

                    rowDetail["gia_nt"] = 0;
                    rowDetail["tien_nt"] = 0;
                    rowDetail["gia"] = 0;
                    rowDetail["tien"] = 0;

                    rowDetail["ton13"] = 0;

                    // Both rows must be in their tables before StartUp.DataFilter(newId) runs, or
                    // the filtered views would have no row for DefaultView[0].
                    StartUpTrans.DsTrans.Tables[0].Rows.Add(rowHeader);
                    StartUpTrans.DsTrans.Tables[1].Rows.Add(rowDetail);

                    // Rows.Add appends, so the new header is at the last index; the previous
                    // position is kept in iOldRow for V_Huy.
                    iOldRow = iRow;
                    iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
                    StartUp.DataFilter(newId);

                    IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());

                    // Turning IsInEditMode on also switches the base form into edit mode through
                    // the binding made on load.
                    IsInEditMode.Value = true;

                    TabInfo.SelectedIndex = 0;
                    txtMa_kho_x.IsFocus = true;
                }
            }
            catch (Exception ex)
            {
                // Failures are logged through ErrorLog.CatchMessage. Any rows already added stay
                // in the tables.
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Hiệu chỉnh mẫu tin hiện tại
        /// </summary>
        private void V_Sua()    //edit
        {
            // With no header rows there is nothing to edit; a message is shown and the mode stays
            // unchanged.
            if (StartUpTrans.DsTrans.Tables[0].Rows.Count == 0)
            {
                ExMessageBox.Show(1165, StartupBase.SysObj, "Không có dữ liệu!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            //focus vào control bắt đầu
            txtMa_kho_x.IsFocus = true;

            // The snapshot holds only the current header row and its lines, built from the
            // filtered views with ToTable. V_Huy therefore restores the header from
            // DsVitual.Tables[0].Rows[0].
            currActionTask = ActionTask.Edit;
            DsVitual = new DataSet();
            DsVitual.Tables.Add(StartUpTrans.DsTrans.Tables[0].DefaultView.ToTable());
            DsVitual.Tables.Add(StartUpTrans.DsTrans.Tables[1].DefaultView.ToTable());

            // The sua_tien resource is refreshed from the check box so the grid takes its editable
            // state for this edit.
            IsVisibilityFieldsXamDataGridBySua_Tien();

            TabInfo.SelectedIndex = 0;
            IsInEditMode.Value = true;

            // Same Voucher_Ma_nt0 refresh as the navigation methods.
            Voucher_Ma_nt0.Value = txtma_nt.Text.Trim() == StartUpTrans.M_ma_nt0;
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
        }

        /// <summary>
        /// Sao chép mẩu tin hiện tại
        /// </summary>
        private void V_Copy()   //copy
        {
            // A blank stt_rec in the current header means nothing to copy. The work is done in the
            // FrmCopy Closed handler, after the dialog closes.
            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim())) return;

            FrmCopy _formcopy = new FrmCopy();
            _formcopy.Closed += new EventHandler(_formcopy_Closed);
            _formcopy.ShowDialog();
        }
        /// <summary>
        /// Runs only when the dialog reports isCopy. The new header takes every value of the row at
        /// iRow and then gets a new stt_rec, the date from the static FrmCopy.ngay_ct and the
        /// DmctInfo ma_post status.
        /// </summary>
        private void _formcopy_Closed(object sender, EventArgs e)
        {
            if ((sender as FrmCopy).isCopy)
            {
                // currActionTask becomes Copy only when DataProvider.NewTrans returns a key;
                // otherwise the previous mode stays.
                string newId = DataProvider.NewTrans(StartupBase.SysObj, StartUpTrans.Ma_ct, StartUpTrans.Ws_Id);

                //tạo dòng mẫu tin mới cho bảng ds chứng từ
                if (!string.IsNullOrEmpty(newId))
                {
                    currActionTask = ActionTask.Copy;
                    // Full copy of both tables before the new rows exist; V_Huy deletes the copy
                    // with V_Xoa rather than restoring from this snapshot.
                    DsVitual = StartUpTrans.DsTrans.Copy();

                    //focus vào control bắt đầu
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(()
                        => { txtMa_kho_x.IsFocus = true; }));

                    // The copy starts from the row at iRow, which matches the filtered
                    // DefaultView[0] when the views follow iRow.
                    DataRow dr_new = StartUpTrans.DsTrans.Tables[0].NewRow();
                    dr_new.ItemArray = StartUpTrans.DsTrans.Tables[0].Rows[iRow].ItemArray;
                    dr_new["stt_rec"] = newId;
                    dr_new["ngay_ct"] = FrmCopy.ngay_ct;
                    dr_new["status"] = StartUpTrans.DmctInfo["ma_post"];

                    if (StartUpTrans.M_ngay_lct.Equals("0"))
                    {
                        // ngay_lct follows the new date only when StartUpTrans.M_ngay_lct is "0";
                        // otherwise the copied value stays.
                        dr_new["ngay_lct"] = FrmCopy.ngay_ct;
                    }

                    // ma_qs is resolved again for the new date, with the old ma_qs passed as a
                    // hint. so_ct is generated from it, or set blank when no ma_qs comes back.
                    dr_new["ma_qs"] = GetDMQS(BindingSysObj, StartUpTrans.Ma_ct, Convert.ToDateTime(dr_new["ngay_ct"]), StartUpTrans.M_User_Id, dr_new["ma_qs"].ToString().Trim());
                    if (dr_new["ma_qs"].ToString().Trim() != "")
                    {
                        dr_new["so_ct"] = GetNewSoct(StartupBase.SysObj, dr_new["ma_qs"].ToString());
                    }
                    else
                    {
                        dr_new["so_ct"] = "";
                    }
                    dr_new["sl_in"] = 0;
                    // so_cttmp records the generated number so txtMa_qs_PreviewLostFocus can reuse
                    // it instead of generating a new one while ma_qs is unchanged.
                    dr_new["so_cttmp"] = dr_new["so_ct"];

                    // The views are not re-filtered until after the lines are copied, so
                    // DefaultView[0] in the Select below still names the source voucher.
                    StartUpTrans.DsTrans.Tables[0].Rows.Add(dr_new);

                    if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                    {
                        // Select returns an array taken before the loop, so the lines added inside
                        // the loop are not visited again; each copy keeps its stt_rec0 and other
                        // values and only stt_rec changes.
                        DataRow[] childrenRows = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'");
                        foreach (DataRow dr in childrenRows)
                        {
                            DataRow newCtRow = StartUpTrans.DsTrans.Tables[1].NewRow();
                            newCtRow.ItemArray = dr.ItemArray;
                            newCtRow["stt_rec"] = newId;

                            StartUpTrans.DsTrans.Tables[1].Rows.Add(newCtRow);
                        }
                    }

                    // Same hand-over as V_Moi: remember the old position and point iRow at the
                    // appended header.
                    iOldRow = iRow;
                    iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;    //đi đến dòng mới

                    StartUp.DataFilter(newId);

                    IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());

                    IsInEditMode.Value = true;
                    TabInfo.SelectedIndex = 0;
                }
            }
        }
        /// <summary>
        /// StartUp.GetDmnt runs before the print dialog opens, and FrmIn receives the form's IsNd51
        /// flag.
        /// </summary>
        private void V_In()
        {
            StartUp.GetDmnt();
            FrmIn __frmIn = new FrmIn(this.IsNd51);
            __frmIn.ShowDialog();
        }
        /// <summary>
        /// Save path: CheckValue first; then, outside sequence saves, reprice lines, write header
        /// and lines, act on server check codes, post on a worker thread and re-seat the header
        /// row. Any exception is logged and the form stays in its current mode.
        /// </summary>
        private void V_Nhan()       //save
        {
            try
            {
                if (CheckValue())
                {
                    //Xử lý giá xuất theo phiếu nhập
                    if (!IsSequenceSave)
                    {
                        // The direct casts throw when ngay_ct is DBNull; the catch at the end logs
                        // that and the save stops.
                        DateTime _ngay_ct = (DateTime)StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
                        Object _px_gia_dd = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["px_gia_dd"];
                        string _ma_nt = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                        string _ma_kho = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kho"].ToString();

                        // Repricing runs only for vouchers dated on or after StartUp.ngay_gia_px
                        // whose px_gia_dd is not "1".
                        if (_ngay_ct >= StartUp.ngay_gia_px && _px_gia_dd.ToString() != "1")
                        {
                            // One stored procedure command is reused for every line, with only its
                            // parameter values changed; it is run through
                            // StartupBase.SysObj.ExcuteReader.
                            System.Data.SqlClient.SqlCommand cmdGia_PX = new System.Data.SqlClient.SqlCommand("Talbemex_px");
                            cmdGia_PX.CommandType = CommandType.StoredProcedure;
                            cmdGia_PX.Parameters.Add("@Ngay_ct", SqlDbType.SmallDateTime).Value = _ngay_ct;
                            cmdGia_PX.Parameters.Add("@Ma_kho", SqlDbType.VarChar).Value = string.Empty;
                            cmdGia_PX.Parameters.Add("@Ma_vt", SqlDbType.VarChar).Value = string.Empty;
                            cmdGia_PX.Parameters.Add("@So_luong", SqlDbType.Decimal).Value = 0;

                            //Cập nhật giá xuất
                            for (int i = 0; i < StartUpTrans.DsTrans.Tables[1].DefaultView.Count; i++)
                            {
                                string _gia_ton = StartUpTrans.DsTrans.Tables[1].DefaultView[i]["gia_ton"].ToString().Trim();

                                // Only lines whose gia_ton is "1" or "4" get their price from
                                // Talbemex_px. Lines with any other costing method keep their entered
                                // price and amount.
                                if (_gia_ton.Equals("1") || _gia_ton.Equals("4"))
                                {
                                    string _ma_vt = StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ma_vt"].ToString();
                                    // The cast needs so_luong to hold a decimal; a DBNull here
                                    // throws and ends the save in the catch.
                                    Decimal _so_luong = (decimal)StartUpTrans.DsTrans.Tables[1].DefaultView[i]["so_luong"];

                                    cmdGia_PX.Parameters["@Ma_kho"].Value = _ma_kho;
                                    cmdGia_PX.Parameters["@Ma_vt"].Value = _ma_vt;
                                    cmdGia_PX.Parameters["@So_luong"].Value = _so_luong;

                                    DataSet resultPXGia = StartupBase.SysObj.ExcuteReader(cmdGia_PX);
                                    // A line gets new gia and tien only when the procedure returns
                                    // at least one row; otherwise it keeps what was entered.
                                    if (resultPXGia != null && resultPXGia.Tables.Count > 0 && resultPXGia.Tables[0].Rows.Count > 0)
                                    {
                                        StartUpTrans.DsTrans.Tables[1].DefaultView[i]["gia"] = resultPXGia.Tables[0].Rows[0]["gia"];
                                        StartUpTrans.DsTrans.Tables[1].DefaultView[i]["tien"] = resultPXGia.Tables[0].Rows[0]["tien"];

                                        // When ma_nt equals StartUpTrans.M_ma_nt0, gia_nt and
                                        // tien_nt are set to the returned gia and tien. Otherwise
                                        // the returned gia_nt and tien_nt columns are used.
                                        if (StartUpTrans.M_ma_nt0 == _ma_nt)
                                        {
                                            StartUpTrans.DsTrans.Tables[1].DefaultView[i]["gia_nt"] = resultPXGia.Tables[0].Rows[0]["gia"];
                                            StartUpTrans.DsTrans.Tables[1].DefaultView[i]["tien_nt"] = resultPXGia.Tables[0].Rows[0]["tien"];
                                        }
                                        else
                                        {
                                            StartUpTrans.DsTrans.Tables[1].DefaultView[i]["gia_nt"] = resultPXGia.Tables[0].Rows[0]["gia_nt"];
                                            StartUpTrans.DsTrans.Tables[1].DefaultView[i]["tien_nt"] = resultPXGia.Tables[0].Rows[0]["tien_nt"];
                                        }
                                    }
                                }
                            }

                            // Header totals are recomputed from the repriced lines before the rows
                            // are copied out for writing.
                            UpdateTotal();
                        }
                    }

                    //thêm field bảng chi tiết
                    DataTable table = StartUpTrans.DsTrans.Tables[1].Clone();
                    // The lines are copied into a clone of the detail schema. Outside sequence
                    // saves, each live line is first stamped with ma_ct, so_ct and ngay_ct from
                    // the header.
                    foreach (DataRowView dr in StartUpTrans.DsTrans.Tables[1].DefaultView)
                    {
                        if (!IsSequenceSave)
                        {
                            dr.Row["ma_ct"] = StartUpTrans.Ma_ct;
                            dr.Row["so_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"];
                            dr.Row["ngay_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
                        }

                        table.Rows.Add(dr.Row.ItemArray);
                    }

                    // The header is written from a one-row copy, so forcing status to 0 below
                    // changes what is written but not the row shown on screen.
                    DataTable tableCopy = StartUpTrans.DsTrans.Tables[0].Clone();
                    tableCopy.Rows.Add(StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row.ItemArray);

                    if (!IsSequenceSave)
                        tableCopy.Rows[0]["status"] = 0;

                    // The header write is keyed on stt_rec with "stt_rec;row_id" as the last
                    // argument. Its result is not checked; only the detail write's result decides
                    // the failure message.
                    DataProvider.UpdateDataTable(StartupBase.SysObj, StartUpTrans.DmctInfo["m_phdbf"].ToString(),
                        "stt_rec", tableCopy, "stt_rec;row_id");

                    // When UpdateCtTable returns false, a message is shown and the method returns
                    // with the form still in edit mode.
                    if (!DataProvider.UpdateCtTable(StartupBase.SysObj, StartUpTrans.DmctInfo["m_ctdbf"].ToString(), table, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()))
                    {
                        ExMessageBox.Show(1170, StartupBase.SysObj, "Lưu không thành công, kiểm tra lại dữ liệu!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }

                    // isCheck becomes true when any check below stops the save; it then skips the
                    // IsNd51 update, the post and the mode change.
                    Boolean isCheck = false;
                    //Kiểm tra dữ liệu đã lưu
                    if (!IsSequenceSave)
                    {
                        if (!isCheck)
                        {
                            // StartUp.CheckData receives 0 for an edit and 1 for add or copy.
                            dsCheckData = StartUp.CheckData(currActionTask == ActionTask.Edit ? 0 : 1);
                            dsCheckData.Tables[0].AcceptChanges();

                            if (dsCheckData.Tables.Count > 0)
                            {
                                Boolean _bCT03Checked = false;
                                // The loop stops at the first code that sets isCheck; codes not
                                // listed in the switch are passed over.
                                foreach (DataRowView drv in dsCheckData.Tables[0].DefaultView)
                                {
                                    if (isCheck)
                                        break;

                                    // The first column of each check row is the code string that
                                    // picks the case below.
                                    string _ErrorCode = drv[0].ToString();
                                    switch (_ErrorCode)
                                    {
                                        // PH01 depends on StartUpTrans.M_trung_so: "1" asks with
                                        // No as default and stops on No, "2" always stops, and any
                                        // other value lets the save go on.
                                        case "PH01":
                                            if (StartUpTrans.M_trung_so.Equals("1"))
                                            {
                                                if (ExMessageBox.Show(1175, StartupBase.SysObj, "Có chứng từ trùng số. Số cuối cùng là: [" + GetLastSoct(StartupBase.SysObj, txtMa_qs.Text).Trim() + "]. Có lưu chứng từ này không?",
                                                    "Xac nhan nhap lieu", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                                                {
                                                    txtSo_ct.SelectAll(); txtSo_ct.Focus();
                                                    isCheck = true;
                                                    break;
                                                }
                                            }
                                            else if (StartUpTrans.M_trung_so.Equals("2"))
                                            {
                                                ExMessageBox.Show(1180, StartupBase.SysObj, "Số chứng từ đã tồn tại!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);
                                                txtSo_ct.SelectAll(); txtSo_ct.Focus();
                                                isCheck = true;
                                                break;
                                            }
                                            break;
                                        case "PH02":
                                            // PH02 is ignored during an edit and when CheckData
                                            // returned fewer than two tables. Otherwise the first
                                            // value of Tables[1] picks the message.
                                            if (isCheck || currActionTask == ActionTask.Edit || dsCheckData.Tables.Count <= 1) break;

                                            // Value 1 focuses txtNgay_ct, 2 focuses txtMa_qs, and
                                            // 3 shows ten_tthd from Tables[4] and puts a new
                                            // number into txtSo_ct. Each of these stops the save;
                                            // other values let it continue.
                                            int _iValid = Convert.ToInt32(dsCheckData.Tables[1].Rows[0][0]);
                                            string _ngay_hl_str = dsCheckData.Tables[2].Rows[0][0].ToString().Trim();
                                            int _iQS_valid = Convert.ToInt32(dsCheckData.Tables[3].Rows[0][0]);

                                            //Thông báo lỗi
                                            if (_iValid == 1)
                                            {
                                                ExMessageBox.Show(1185, SysO, "Ngày bắt đầu sử dụng ký hiệu hóa đơn không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                                                txtNgay_ct.Focus();
                                                isCheck = true;
                                                break;
                                            }
                                            else if (_iValid == 2)
                                            {
                                                ExMessageBox.Show(1190, SysO, "Quyền sử dụng ký hiệu hóa đơn không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                                                txtMa_qs.IsFocus = true;
                                                isCheck = true;
                                                break;
                                            }
                                            else if (_iValid == 3)
                                            {
                                                string _ten_tthd = dsCheckData.Tables[4].Rows[0]["ten_tthd"].ToString().Trim().ToLower();
                                                ExMessageBox.Show(1195, SysO, "Số hóa đơn của ký hiệu [" + txtMa_qs.Text.Trim() + "] đã [" + _ten_tthd + "]!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                                                txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, txtMa_qs.Text);
                                                isCheck = true;
                                                break;
                                            }

                                            break;
                                        case "PH03":
                                            // PH03 always stops the save and replaces txtSo_ct
                                            // with a fresh number from GetNewSoct.
                                            ExMessageBox.Show(1200, StartupBase.SysObj, "Số hóa đơn không liên tục!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                                            isCheck = true;
                                            txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, txtMa_qs.Text);
                                            break;
                                        case "CT01":
                                            // The second column is the grid record index; the
                                            // active cell is moved to that line's tk_vt, and for
                                            // CT02 to its ma_nx_i, so the user lands on the line
                                            // to fix.
                                            int _iDX = Convert.ToInt16(drv[1]);
                                            ExMessageBox.Show(1205, StartupBase.SysObj, "Tk nợ là tk tổng hợp, không lưu được!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                                            isCheck = true;
                                            GrdCt.ActiveCell = ((DataRecord)GrdCt.Records[_iDX]).Cells["tk_vt"];
                                            this.GrdCt.Focus();
                                            break;
                                        case "CT02":
                                            int _iDX01 = Convert.ToInt16(drv[1]);
                                            ExMessageBox.Show(1210, StartupBase.SysObj, "Tk có là tk tổng hợp, không lưu được!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                                            isCheck = true;
                                            GrdCt.ActiveCell = ((DataRecord)GrdCt.Records[_iDX01]).Cells["ma_nx_i"];
                                            this.GrdCt.Focus();
                                            break;
                                        case "CT03":
                                            // Only the first CT03 row is acted on.
                                            // StartUp.M_CHK_TON_VT "0" stops the save, "1" warns
                                            // and continues, and any other value continues
                                            // silently.
                                            if (_bCT03Checked) break;

                                            if (StartUp.M_CHK_TON_VT.Equals("0"))
                                            {
                                                ExMessageBox.Show(1215, StartupBase.SysObj, "Có vật tư xuất âm hoặc tồn kho nhỏ hơn tồn tối thiếu, không lưu được!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);
                                                isCheck = true;
                                                break;
                                            }
                                            else if (StartUp.M_CHK_TON_VT.Equals("1"))
                                            {
                                                ExMessageBox.Show(1220, StartupBase.SysObj, "Có vật tư xuất âm hoặc tồn kho nhỏ hơn tồn tối thiếu!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);
                                            }
                                            _bCT03Checked = true;
                                            break;
                                        default:
                                            break;
                                    }
                                    dsCheckData.Tables[0].Rows.Remove(drv.Row);
                                }
                            }
                        }

                        // For IsNd51 vouchers that passed the checks, the number is advanced
                        // through UpdateNewSoCt. During an edit UpdateNewNgayCt is also called
                        // with the value GetCurrentSo_ct gives for the transform pattern and
                        // so_ct.
                        if (!isCheck && IsNd51)
                        {
                            if (txtMa_qs.RowResult == null) txtMa_qs.SearchInit();
                            UpdateNewSoCt(SysO, txtMa_qs.Text);

                            if (currActionTask == ActionTask.Edit && txtMa_qs.RowResult != null)
                            {
                                //cập nhật số serial
                                UpdateNewNgayCt(SysO, txtMa_qs.Text, GetCurrentSo_ct(txtMa_qs.RowResult["transform"].ToString(), txtSo_ct.Text.Trim()));
                            }
                        }
                    }

                    // Posting and the move back to view mode happen only when no check stopped the
                    // save.
                    if (!isCheck)
                    {
                        // The key is read on the UI thread before the worker starts, so the worker
                        // never touches the DataView.
                        string _stt_rec1 = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString();
                        // postStt_rec is [ThreadStatic], so setting it inside the worker gives
                        // Post a value private to that thread. Two quick saves cannot overwrite
                        // each other's key.
                        ThreadStart ts = new ThreadStart(delegate()
                        {
                            postStt_rec = _stt_rec1;
                            Post();
                            if (!IsSequenceSave)
                            {
                                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(()
                                    =>
                                {
                                    // Back on the UI thread, stock figures are refreshed only if
                                    // the detail view still shows the saved voucher; if the user
                                    // has moved on, the refresh is skipped.
                                    if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0 && StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString().Equals(_stt_rec1))
                                    {
                                        UpdateTonKho();
                                    }
                                }));
                            }
                        });
                        // The save does not wait for the post; the code below runs at once on the
                        // UI thread.
                        new Thread(ts).Start();

                        if (!IsSequenceSave)
                        {
                            // GetiRow gives the position the saved stt_rec should take in the
                            // header table; when it differs from iRow, the header row is moved
                            // there by copy, insert and remove.
                            int _irow = GetiRow(StartUpTrans.DsTrans.Tables[0], StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString());
                            if (iRow != _irow)
                            {
                                // Example: iRow 5 and target 2 insert the copy at 2, the old row
                                // shifts to 6 and is removed. With iRow 2 and target 5 the copy
                                // goes to 6, and removing row 2 leaves it at 5.
                                DataRow _rowOld = StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row;
                                DataRow _newRowCopy = StartUpTrans.DsTrans.Tables[0].NewRow();
                                _newRowCopy.ItemArray = _rowOld.ItemArray;

                                if (iRow > _irow)
                                {
                                    StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(_newRowCopy, _irow);
                                }
                                else
                                {
                                    StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(_newRowCopy, _irow + 1);
                                }
                                // AcceptChanges runs around the remove, so the header table ends
                                // with no pending row states after the move.
                                StartUpTrans.DsTrans.Tables[0].AcceptChanges();
                                StartUpTrans.DsTrans.Tables[0].Rows.Remove(_rowOld);
                                StartUpTrans.DsTrans.Tables[0].AcceptChanges();

                                iRow = _irow;
                            }

                            // A successful non-sequence save clears the receipt filter text and
                            // returns to view mode.
                            so_ct_loc_pn = string.Empty;
                            IsInEditMode.Value = false;
                            currActionTask = ActionTask.View;
                        }
                    }

                }
            }
            catch (System.Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// One value per thread, written by the worker right before it calls Post.
        /// </summary>
        [ThreadStatic]
        private static string postStt_rec;
        /// <summary>
        /// Must run on the thread that set postStt_rec; on any other thread the field is unset for
        /// that thread.
        /// </summary>
        private void Post()
        {
            // The key is sent as an 11-character char parameter to the INCTPXE-Post procedure.
            System.Data.SqlClient.SqlCommand cmdPost = new System.Data.SqlClient.SqlCommand("exec [dbo].[INCTPXE-Post] @stt_rec");
            cmdPost.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = postStt_rec;
            StartupBase.SysObj.ExcuteNonQuery(cmdPost);
        }
        /// <summary>
        /// Returns true with no checks during a sequence save or when not in edit mode. Otherwise
        /// header checks run as a chain that reports only the first problem, then the detail lines,
        /// then the so_ct rules.
        /// </summary>
        private bool CheckValue()
        {
            bool b = true;

            if (!IsSequenceSave && IsInEditMode.Value)
            {
                // Ends grid editing first so a value still being typed in a cell is in the detail
                // table before it is checked.
                GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);

                // When focus is in an autocomplete box whose parent control rejects the value, the
                // save stops without a message.
                if (System.Windows.Input.Keyboard.FocusedElement.GetType().Equals(typeof(JalroTra.TextBoxAutoComplete)))
                {
                    JalroTra.TextBoxAutoComplete txt1 = System.Windows.Input.Keyboard.FocusedElement as JalroTra.TextBoxAutoComplete;
                    if (txt1.ParentControl != null && !txt1.ParentControl.CheckLostFocus()) return false;
                }

                // The header checks are an else-if chain: ma_kho, ma_khon, the date, ma_qs and at
                // least one detail line, and each failure moves focus to the field concerned.
                if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kho"].ToString()))
                {
                    ExMessageBox.Show(1225, StartupBase.SysObj, "Chưa có mã kho xuất!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);
                    b = false;
                    txtMa_kho_x.IsFocus = true;
                }
                else if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_khon"].ToString()))
                {
                    ExMessageBox.Show(1230, StartupBase.SysObj, "Chưa có mã kho nhập!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);
                    b = false;
                    txtMa_kho_n.IsFocus = true;
                }
                else if (txtNgay_ct.dValue == new System.DateTime())
                {
                    ExMessageBox.Show(1235, StartupBase.SysObj, "Chưa vào ngày hạch toán!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);
                    txtNgay_ct.Focus();
                    b = false;
                }
                else if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs"].ToString()))
                {
                    ExMessageBox.Show(1240, StartupBase.SysObj, "Chưa vào ký hiệu!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);
                    b = false;
                    txtMa_qs.IsFocus = true;
                }
                else if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count == 0)
                {
                    ExMessageBox.Show(1245, StartupBase.SysObj, "Chưa vào chi tiết vật tư, không lưu được!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);
                    b = false;
                    // With no detail lines, a blank one is added so that focus can be put on its
                    // ma_vt cell.
                    NewRowCt();
                    GrdCt.ActiveCell = ((DataRecord)GrdCt.Records[0]).Cells["ma_vt"];
                    this.GrdCt.Focus();
                }

                // The detail scan runs even when a header check above already failed, and its
                // failures return false at once.
                if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                {
                    // i follows the view position so the matching grid record can be activated.
                    int i = 0;
                    foreach (System.Data.DataRowView dr in StartUpTrans.DsTrans.Tables[1].DefaultView)
                    {
                        // A blank ma_vt, tk_vt or ma_nx_i focuses that cell and sends F2 through
                        // LorlaNor.WinAPISenkey.SenKey, then returns false.
                        if (string.IsNullOrEmpty(dr.Row["ma_vt"].ToString().Trim()))
                        {
                            GrdCt.ActiveCell = ((DataRecord)GrdCt.Records[i]).Cells["ma_vt"];
                            this.GrdCt.Focus();
                            LorlaNor.WinAPISenkey.SenKey(System.Windows.Input.ModifierKeys.None, System.Windows.Input.Key.F2);

                            return false;
                        }
                        else if (int.Parse(dr["gia_ton"].ToString()) == 3)
                        {
                            // For lines whose gia_ton parses to 3, so_luong may not be 0.
                            // int.Parse throws on a blank or non-numeric gia_ton, and the
                            // exception reaches the catch in V_Nhan.
                            if (decimal.Parse(dr["so_luong"].ToString()) == 0)
                            {
                                ExMessageBox.Show(1250, StartupBase.SysObj, "Vật tư tính tồn kho theo phương pháp NTXT không được nhập số lượng = 0!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                                GrdCt.ActiveCell = ((DataRecord)GrdCt.Records[i]).Cells["so_luong"];
                                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(()
                                     => { this.GrdCt.Focus(); }));
                                return false;
                            }
                        }
                        else if (string.IsNullOrEmpty(dr.Row["tk_vt"].ToString().Trim()))
                        {
                            GrdCt.ActiveCell = ((DataRecord)GrdCt.Records[i]).Cells["tk_vt"];
                            this.GrdCt.Focus();
                            LorlaNor.WinAPISenkey.SenKey(System.Windows.Input.ModifierKeys.None, System.Windows.Input.Key.F2);

                            return false;
                        }
                        else if (string.IsNullOrEmpty(dr.Row["ma_nx_i"].ToString().Trim()))
                        {
                            GrdCt.ActiveCell = ((DataRecord)GrdCt.Records[i]).Cells["ma_nx_i"];
                            this.GrdCt.Focus();
                            LorlaNor.WinAPISenkey.SenKey(System.Windows.Input.ModifierKeys.None, System.Windows.Input.Key.F2);

                            return false;
                        }

                        i++;
                    }
                }

                // Without IsNd51, so_ct must be filled and must pass CheckSo_ct with the
                // transform, so_ct1 and so_ct2 of the row at iRow; so_ct1 and so_ct2 go through
                // ParseDecimal with default 0.
                if (!IsNd51)
                {
                    if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"].ToString()) && b)
                    {
                        ExMessageBox.Show(1275, StartupBase.SysObj, "Chưa vào số chứng từ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                        b = false;
                        txtSo_ct.Focus();
                    }

                    if (b && !CheckSo_ct(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["transform"].ToString(), ParseDecimal(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["so_ct1"], 0), ParseDecimal(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["so_ct2"], 0), txtSo_ct.Text.Trim()))
                    {
                        ExMessageBox.Show(1280, StartupBase.SysObj, "Hóa đơn không thuộc quyển chứng từ hiện hành!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                        txtSo_ct.SelectAll();
                        txtSo_ct.Focus();
                        b = false;
                    }
                }
                else
                {
                    // With IsNd51, txtMa_qs.SearchInit refreshes RowResult first. The range check
                    // then uses RowResult's transform, so_ct1 and so_ct2, and a blank or failing
                    // so_ct is replaced with a generated number.
                    if (b) txtMa_qs.SearchInit();

                    if (b && string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"].ToString().Trim()))
                    {
                        ExMessageBox.Show(1295, StartupBase.SysObj, "Chưa vào số hóa đơn!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);
                        txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, txtMa_qs.Text);
                        b = false;
                    }
                    else if (b && !CheckSo_ct(txtMa_qs.RowResult["transform"].ToString(), Convert.ToDecimal(txtMa_qs.RowResult["so_ct1"].ToString()), Convert.ToDecimal(txtMa_qs.RowResult["so_ct2"].ToString()), txtSo_ct.Text.Trim()))
                    {
                        ExMessageBox.Show(1300, StartupBase.SysObj, "Hóa đơn không thuộc ký hiệu hóa đơn hiện hành!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);
                        txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, txtMa_qs.Text);
                        b = false;
                    }

                    // IsNd51 vouchers may have at most 10 detail lines; 11 lines fail here.
                    if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 10)
                    {
                        if (b)
                        {
                            ExMessageBox.Show(1315, StartupBase.SysObj, "Số dòng chi tiết không được nhiều hơn 10 dòng!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);
                            b = false;
                        }
                    }
                }

            }

            // false means at least one check failed and has already shown its message or moved
            // focus.
            return b;
        }

        /// <summary>
        /// null yields defaultvalue by parsing its own text. A non-null value that does not parse
        /// yields 0, because TryParse sets its out value to zero on failure; for example "abc" with
        /// default 5 gives 0.
        /// </summary>
        public static decimal ParseDecimal(object obj, decimal defaultvalue)
        {
            decimal temp = defaultvalue;
            decimal.TryParse(obj != null ? obj.ToString() : defaultvalue.ToString(), out temp);
            return temp;
        }

        /// <summary>
        /// Same pattern as ParseDecimal: null gives defaultvalue, and any unparsable text gives 0.
        /// </summary>
        public int ParseInt(object obj, int defaultvalue)
        {
            int temp = defaultvalue;
            int.TryParse(obj != null ? obj.ToString() : defaultvalue.ToString(), out temp);
            return temp;
        }

        /// <summary>
        /// Fills ton13 on the current voucher's lines from InvtLib.InFuncLib.GetListTon13. It is
        /// called from IsVisibilityFieldsXamDataGrid on navigation outside Add, after a save, after
        /// the receipt picker and after F5 pricing.
        /// </summary>
        private void UpdateTonKho()
        {
            // The three strings are parallel semicolon lists, one entry per line whose vt_ton_kho
            // parses to 1; for example two such lines with items A and B in warehouse K give "K;K"
            // and "A;B".
            string arrKho = "";
            string arrMaVt = "";
            string arrMaVV = "";
            for (int i = 0; i < StartUpTrans.DsTrans.Tables[1].DefaultView.Count; i++)
            {
                if (ParseInt(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["vt_ton_kho"], 0) == 1)
                {
                    arrKho = arrKho + ";" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kho"].ToString().Trim();
                    arrMaVt = arrMaVt + ";" + StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ma_vt"].ToString().Trim();
                    arrMaVV = arrMaVV + ";" + StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ma_vv_i"].ToString().Trim();
                }
                else
                {
                    // Lines whose vt_ton_kho is not 1 first get DBNull in ton13.
                    StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ton13"] = DBNull.Value;
                }
            }

            // Each list starts with a ";" that Substring(1) removes; with no flagged lines no
            // lookup is made.
            if (!string.IsNullOrEmpty(arrKho) && !string.IsNullOrEmpty(arrMaVt))
            {
                arrKho = arrKho.Substring(1);
                arrMaVt = arrMaVt.Substring(1);
                arrMaVV = arrMaVV.Substring(1);

                // A null result leaves ton13 as set in the first loop.
                DataTable dtTon13 = InvtLib.InFuncLib.GetListTon13(StartupBase.SysObj, arrKho, arrMaVt, arrMaVV);
                if (dtTon13 != null)
                {
                    // This pass walks every line of the view, not only the flagged ones, so a line
                    // set to DBNull above gets a matched ton13 or 0 here.
                    for (int i = 0; i < StartUpTrans.DsTrans.Tables[1].DefaultView.Count; i++)
                    {
                        // The match is built with LIKE on ma_kho, ma_vt and ma_vv. When the
                        // M_TON_KHO13 option is "1", the ma_vv part is left out and the first row
                        // for that warehouse and item is used.
                        DataRow[] arrRowTon = dtTon13.Select("ma_kho LIKE '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kho"].ToString().Trim() +
                            "' AND ma_vt LIKE '" + StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ma_vt"].ToString().Trim() +
                            "' AND ma_vv LIKE '" + StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ma_vv_i"].ToString().Trim() + "'");
                        if (StartupBase.SysObj.GetOption("M_TON_KHO13").ToString().Trim().Equals("1"))
                        {
                            arrRowTon = dtTon13.Select("ma_kho LIKE '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kho"].ToString().Trim() +
                                "' AND ma_vt LIKE '" + StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ma_vt"].ToString().Trim() + "'");
                        }

                        // No matching row gives 0.
                        if (arrRowTon.Length > 0)
                        {
                            StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ton13"] = arrRowTon[0]["ton13"];
                        }
                        else
                        {
                            StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ton13"] = 0;
                        }
                    }
                }
            }

            // Accepting changes leaves the ton13 writes, and any other pending row states in the
            // detail table, unmarked as changes.
            StartUpTrans.DsTrans.Tables[1].AcceptChanges();
        }

        #region Tìm / Duyệt
        /// <summary>
        /// Opens FrmTim with the stored filter id and view; after it closes, field state and ton13
        /// are refreshed for whatever header is then first in the view.
        /// </summary>
        private void V_Tim()
        {
            try
            {
                currActionTask = ActionTask.View;

                FrmTim _frmTim = new FrmTim(StartupBase.SysObj, StartUpTrans.filterId, StartUpTrans.filterView);
                LorlaNor.SysFunc.LoadIcon(_frmTim);
                _frmTim.Closed += new EventHandler(_FrmTim3_Closed);
                _frmTim.ShowDialog();
            }
            catch (System.Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        private void _FrmTim3_Closed(object sender, EventArgs e)
        {
            IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
        }
        /// <summary>
        /// Shows the browse window over all vouchers except header row 0 and, when a record is
        /// active on close, moves to it.
        /// </summary>
        private void V_Xem()
        {
            currActionTask = ActionTask.View;

            // Browse settings come from Vbrowse2 when M_LAN is "V" and from Ebrowse2 otherwise.
            // Text before the first '|' is the column widths and the part after it the formats.
            string ColsWidth = StartUpTrans.M_LAN.Equals("V")? StartUpTrans.CommandInfo["Vbrowse2"].ToString().Split(new char[] { '|' })[0]:StartUpTrans.CommandInfo["Ebrowse2"].ToString().Split(new char[] { '|' })[0];
            string ColsFmt = StartUpTrans.M_LAN.Equals("V") ? StartUpTrans.CommandInfo["Vbrowse2"].ToString().Split(new char[] { '|' })[1] : StartUpTrans.CommandInfo["Ebrowse2"].ToString().Split(new char[] { '|' })[1];

            // Row 0 is removed from a copy, so browse index i maps to header row i + 1.
            DataTable dtHeader = StartUpTrans.DsTrans.Tables[0].Copy();
            dtHeader.Rows.RemoveAt(0);
            FormView _formView = new FormView(StartupBase.SysObj, dtHeader.DefaultView, StartUpTrans.DsTrans.Tables[1].DefaultView, ColsWidth, ColsFmt, "stt_rec");
            _formView.frmBrw.Title = StartUp.M_Tilte;
            _formView.ListFieldSum = "t_tien_nt;t_tien";

            FreeCodeFieldLib.InitFreeCodeField(StartupBase.SysObj, _formView.frmBrw.oBrowseCt, StartUpTrans.Ma_ct, 1);
            _formView.frmBrw.LanguageID = "INCTPXE_6";
            _formView.ShowDialog();

            if (_formView.DataGrid.ActiveRecord != null)
            {
                // Example: the third browse row has DataItemIndex 2, so iRow becomes 3.
                int _rIndex = ((Record)_formView.DataGrid.ActiveRecord as DataRecord).DataItemIndex;
                if (_rIndex >= 0)
                {
                    iRow = _rIndex + 1;      //lấy ra vị trí con trỏ
                    string _stt_rec = (_formView.DataGrid.DataSource as DataView)[_rIndex]["stt_rec"].ToString();
                    // V_Xem sets both RowFilters itself instead of calling StartUp.DataFilter.
                    StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + _stt_rec + "'";
                    StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + _stt_rec + "'";

                    IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
                }
            }
        }

        #endregion

        #region Hủy/ Xóa
        /// <summary>
        /// Hủy thao tác thêm/hiệu chỉnh
        /// </summary>
        private void V_Huy()
        {
            // Edit mode is switched off first, whatever the current task.
            IsInEditMode.Value = false;
            //hủy thao tác hiện tại
            switch (currActionTask)
            {
                case ActionTask.Edit:
                    // An edit is undone by removing the voucher's current lines, copying the
                    // snapshot header over the row at iRow and merging the snapshot lines back in.
                    string _stt_rec1 = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                    if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                    {
                        DataRow[] _arrDr = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + _stt_rec1 + "'");
                        foreach (DataRow dr1 in _arrDr)
                        {
                            StartUpTrans.DsTrans.Tables[1].Rows.Remove(dr1);
                        }
                    }
                    StartUpTrans.DsTrans.Tables[0].Rows[iRow].ItemArray = DsVitual.Tables[0].Rows[0].ItemArray;
                    // DsVitual.Tables[1] holds only the lines that were in the filtered view when
                    // V_Sua ran.
                    StartUpTrans.DsTrans.Tables[1].Merge(DsVitual.Tables[1]);

                    IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
                    break;
                case ActionTask.Add:
                case ActionTask.Copy:
                    // An add or copy is undone by deleting the new voucher through V_Xoa, which
                    // receives the Add or Copy task, then returning to the row saved in iOldRow.
                    V_Xoa();
                    if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                    {
                        iRow = iOldRow;
                        StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                    }
                    break;
                default:
                    break;
            }

            // The task ends as None rather than View.
            so_ct_loc_pn = string.Empty;
            currActionTask = ActionTask.None;
        }
        /// <summary>
        /// Sets status 3 on the current voucher after the ma_qs check and a login, writes header
        /// and lines as a save does, and posts on a worker thread. No repricing or CheckData codes
        /// are involved.
        /// </summary>
        private void V_HuyHD()
        {
            try
            {
                // isValid becomes true when CheckQS returns 1 or 2; either value shows a message
                // and blocks the rest.
                Boolean isValid = false;

                if (C_QS != null && C_NgayHT != null)   //kiểm tra quyển hóa đơn
                {
                    // CheckQS gets the ma_qs text, the date as yyyyMMdd and the user id converted
                    // to a 16-bit integer.
                    int _iValid = StartUpTrans.CheckQS(C_QS.Text, C_NgayHT.dValue.ToString("yyyyMMdd"), (int)Convert.ToInt16(SysO.UserInfo.Rows[0]["user_id"].ToString()));
                    if (_iValid == 1)
                    {
                        ExMessageBox.Show(1320, SysO, "Ngày bắt đầu sử dụng ký hiệu hóa đơn không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                        isValid = true;
                    }
                    else if (_iValid == 2)
                    {
                        ExMessageBox.Show(1325, SysO, "Quyền sử dụng ký hiệu hóa đơn không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                        isValid = true;
                    }
                }

                if (!isValid)
                {
                    // The status change needs a successful FrmLogin; closing the login without
                    // IsLogined leaves the voucher unchanged.
                    FrmLogin lg = new FrmLogin();
                    lg.ShowDialog();

                    if (lg.IsLogined)
                    {
                        // status is written on the live header row, so the form shows 3 even if
                        // the writes below fail.
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["status"] = 3;
                        DataTable table = StartUpTrans.DsTrans.Tables[0].Clone();
                        table.Rows.Add(StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row.ItemArray);

                        DataProvider.UpdateDataTable(StartupBase.SysObj, StartUpTrans.DmctInfo["m_phdbf"].ToString(),
                            "stt_rec", table, "stt_rec;row_id");

                        // Lines are stamped with ngay_ct, so_ct and ma_ct from the header before
                        // being copied out, as in V_Nhan.
                        DataTable tableCt = StartUpTrans.DsTrans.Tables[1].Clone();
                        foreach (DataRowView dr in StartUpTrans.DsTrans.Tables[1].DefaultView)
                        {
                            dr["ngay_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
                            dr["so_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"];
                            dr["ma_ct"] = StartUpTrans.Ma_ct;
                            tableCt.Rows.Add(dr.Row.ItemArray);
                        }

                        if (!DataProvider.UpdateCtTable(StartupBase.SysObj, StartUpTrans.DmctInfo["m_ctdbf"].ToString(), tableCt, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()))
                        {
                            ExMessageBox.Show(1330, StartupBase.SysObj, "Lưu không thành công, kiểm tra lại dữ liệu!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                            return;
                        }

                        // Same worker-thread post as a save, but with no ton13 refresh afterwards.
                        string _stt_rec1 = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                        ThreadStart ts = new ThreadStart(delegate()
                        {
                            postStt_rec = _stt_rec1;
                            Post();
                        });
                        new Thread(ts).Start();
                    }
                }

            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Xoá mẫu tin hiện hành
        /// </summary>
        private void V_Xoa()
        {
            // A blank stt_rec in the current header means nothing to delete.
            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim())) return;

            // Add and Copy are kept as the task so StartUp.DeleteVoucher can tell a cancelled new
            // voucher from a real delete.
            if (currActionTask == ActionTask.None || currActionTask == ActionTask.View)
            {
                currActionTask = ActionTask.Delete;
            }
            try
            {
                string _stt_rec1 = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                // StartUpTrans.UpdateTkSd13(1, 0) and StartUp.DeleteVoucher run before any local
                // row is removed; a failure in them is logged and leaves the local rows in place.
                StartUpTrans.UpdateTkSd13(1, 0);
                StartUp.DeleteVoucher(_stt_rec1, txtMa_qs.Text, currActionTask, IsNd51);

                //Xóa ds chứng từ
                StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";
                StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";

                // Before this removal both views were pointed at the stt_rec of Rows[0], so until
                // DataFilter runs below they show that row's voucher.
                StartUpTrans.DsTrans.Tables[0].Rows.RemoveAt(iRow);

                //Xóa ds chi tiết
                if (StartUpTrans.DsTrans.Tables[1].Rows.Count > 0)
                {
                    // The voucher's lines are found by Select on the saved key, because the detail
                    // view no longer shows them.
                    DataRow[] _arrDr = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + _stt_rec1 + "'");
                    foreach (DataRow dr1 in _arrDr)
                    {
                        StartUpTrans.DsTrans.Tables[1].Rows.Remove(dr1);
                    }
                }

                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                {
                    // When the last row was removed, iRow steps back one; for example with four
                    // rows and iRow 3, three remain and iRow becomes 2.
                    iRow = iRow > StartUpTrans.DsTrans.Tables[0].Rows.Count - 1 ? iRow - 1 : iRow;
                    StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }

            // The task is reset to None even when the delete failed.
            currActionTask = ActionTask.None;
        }
        #endregion

        /// <summary>
        /// Shared refresh after a voucher change. UpdateTonKho is skipped only during Add, then the
        /// sua_tien and sua_gia resources are refreshed.
        /// </summary>
        private void IsVisibilityFieldsXamDataGrid(string ma_nt)
        {
            if (currActionTask != ActionTask.Add)
            {
                UpdateTonKho();
            }

            // The ma_nt argument is passed on, but IsVisibilityFieldsXamDataGridByMa_NT only calls
            // ChangeLanguage.
            IsVisibilityFieldsXamDataGridByMa_NT(ma_nt);
            IsVisibilityFieldsXamDataGridBySua_Tien();
            IsVisibilityFieldsXamDataGridBySua_Gia();
        }
        private void IsVisibilityFieldsXamDataGridByMa_NT(string ma_nt)
        {
            this.ChangeLanguage();
        }
        /// <summary>
        /// Copies Chksua_tien's state into the shared resource that the grid binds to.
        /// </summary>
        private void IsVisibilityFieldsXamDataGridBySua_Tien()
        {
            IsCheckedSua_tien.Value = Chksua_tien.IsChecked.Value;
        }
        /// <summary>
        /// Copies ChkSuaGia's state into its shared resource.
        /// </summary>
        private void IsVisibilityFieldsXamDataGridBySua_Gia()
        {
            IsCheckedSua_gia.Value = ChkSuaGia.IsChecked.Value;
        }

        #region Truy vấn thông tin
        /// <summary>
        /// When txtMa_kho_x changes in edit mode, shows its name and fills tk_vt on grid lines
        /// whose tk_vt is blank. Lines that already have a tk_vt keep it.
        /// </summary>
        private void txtMa_kho_x_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (IsInEditMode.Value)
            {
                // Nothing happens unless the lookup found a row, the text is non-blank and
                // IsDataChanged is set.
                if (txtMa_kho_x.RowResult == null || string.IsNullOrEmpty(txtMa_kho_x.Text.Trim()) || !txtMa_kho_x.IsDataChanged) return;

                // ten_kho is shown when M_LAN is "V" and ten_kho2 otherwise.
                txtTen_kho.Text = StartUpTrans.M_LAN.Equals("V")? txtMa_kho_x.RowResult["ten_kho"].ToString().Trim() : txtMa_kho_x.RowResult["ten_kho2"].ToString().Trim();

                for (int i = 0; i < GrdCt.Records.Count; i++)
                {
                    DataRecord r = GrdCt.Records[i] as DataRecord;
                    if (r.Cells["ma_vt"].Value != DBNull.Value || !string.IsNullOrEmpty(r.Cells["ma_vt"].Value.ToString().Trim()))
                    {
                        //nếu chưa là tài khoản
                        if (r.Cells["tk_vt"].Value == DBNull.Value || string.IsNullOrEmpty(r.Cells["tk_vt"].Value.ToString().Trim()))
                        {
                            // The item's autocomplete control in the ma_vt cell supplies the
                            // item's tk_vt; SearchInit runs when its lookup row is not loaded yet.
                            CellValuePresenter cellpresenter = CellValuePresenter.FromCell(r.Cells["ma_vt"]);
                            JalroTra.AutoCompleteTextBox txt = JalroTra.ControlLib.ControlFunction.GetAutoCompleteControl(cellpresenter.Editor as ControlHostEditor);
                            if (txt != null)
                            {
                                if (txt.RowResult == null) txt.SearchInit();
                                if (txt.RowResult != null)
                                {
                                    // A non-blank tk_dl on txtMa_kho_x wins over the item's own
                                    // tk_vt.
                                    if (txtMa_kho_x.RowResult["tk_dl"] != DBNull.Value && !string.IsNullOrEmpty(txtMa_kho_x.RowResult["tk_dl"].ToString().Trim()))
                                    {
                                        r.Cells["tk_vt"].Value = txtMa_kho_x.RowResult["tk_dl"];
                                    }
                                    else
                                    {
                                        r.Cells["tk_vt"].Value = txt.RowResult["tk_vt"];
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// When txtMa_kho_n changes in edit mode, shows its name and resets ma_nx_i on every line
        /// with a ma_vt, overwriting values already there. Errors are logged.
        /// </summary>
        private void txtMa_kho_n_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            try
            {
                if (IsInEditMode.Value)
                {
                    // Same guard as the txtMa_kho_x handler: a found row, non-blank text and
                    // IsDataChanged.
                    if (txtMa_kho_n.RowResult == null || string.IsNullOrEmpty(txtMa_kho_n.Text.Trim()) || !txtMa_kho_n.IsDataChanged) return;

                    txtTen_kho_N.Text = StartUpTrans.M_LAN.Equals("V")? txtMa_kho_n.RowResult["ten_kho"].ToString().Trim() : txtMa_kho_n.RowResult["ten_kho2"].ToString().Trim();

                    //cập nhật data xuống bảng chi tiết
                    for (int i = 0; i < GrdCt.Records.Count; i++)
                    {
                        DataRecord r = GrdCt.Records[i] as DataRecord;
                        if (r.Cells["ma_vt"].Value != DBNull.Value || !string.IsNullOrEmpty(r.Cells["ma_vt"].Value.ToString().Trim()))
                        {
                            //ma_vt <> null
                            if (r.Cells["ma_vt"].Value != DBNull.Value && !string.IsNullOrEmpty(r.Cells["ma_vt"].Value.ToString().Trim()))
                            {
                                // The item's tk_vt is used unless txtMa_kho_n has a non-blank
                                // tk_dl, which then goes into ma_nx_i.
                                CellValuePresenter cellpresenter = CellValuePresenter.FromCell(r.Cells["ma_vt"]);
                                JalroTra.AutoCompleteTextBox txt = JalroTra.ControlLib.ControlFunction.GetAutoCompleteControl(cellpresenter.Editor as ControlHostEditor);
                                if (txt != null)
                                {
                                    if (txt.RowResult == null) txt.SearchInit();
                                    if (txt.RowResult != null)
                                    {
                                        if (txtMa_kho_n.RowResult["tk_dl"] != DBNull.Value && !string.IsNullOrEmpty(txtMa_kho_n.RowResult["tk_dl"].ToString().Trim()))
                                        {
                                            r.Cells["ma_nx_i"].Value = txtMa_kho_n.RowResult["tk_dl"];
                                        }
                                        else
                                        {
                                            r.Cells["ma_nx_i"].Value = txt.RowResult["tk_vt"];
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// BtnChonPn_Click also calls this with null arguments, which is fine since neither
        /// argument is read.
        /// </summary>
        private void txtma_nt_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The handler can fire before Loaded has fetched the resources, when this field is
            // still null.
            if (Voucher_Ma_nt0 == null) return;

            // Work happens only for a changed value that the lookup resolved; loai_tg is copied
            // from the lookup into the header.
            if (txtma_nt.IsDataChanged && txtma_nt.RowResult != null)
            {
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["loai_tg"] = txtma_nt.RowResult["loai_tg"];
                Voucher_Ma_nt0.Value = txtma_nt.Text.Trim() == StartUpTrans.M_ma_nt0;
                Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                // ty_gia becomes 1 when the text equals M_ma_nt0 after trimming M_ma_nt0;
                // otherwise StartUp.GetRates gives it for the voucher date. All lines are then
                // recomputed.
                IsVisibilityFieldsXamDataGridByMa_NT(txtma_nt.Text.Trim());

                if (txtma_nt.Text == StartUpTrans.M_ma_nt0.Trim())
                {
                    txtTy_gia.Value = 1;
                }
                else
                {
                    txtTy_gia.Value = StartUp.GetRates(txtma_nt.RowResult["ma_nt"].ToString().Trim(), Convert.ToDateTime(txtNgay_ct.Value).Date);
                }
                CalculateTyGia();
            }
        }
        private void txtTy_gia_LostFocus(object sender, RoutedEventArgs e)
        {
            // No recalculation while viewing or deleting.
            if (currActionTask == ActionTask.Delete || currActionTask == ActionTask.View) return;

            if (txtTy_gia.Value == DBNull.Value)
            {
                // A cleared field becomes 0, which CalculateTyGia treats as "do nothing".
                txtTy_gia.Value = 0;
            }
            if (txtTy_gia.OldValue != txtTy_gia.nValue)
            {
                // Recalculation runs only when nValue differs from OldValue, and the flag is then
                // inverted.
                CalculateTyGia();
                Ty_Gia_ValueChange.Value = !Ty_Gia_ValueChange.Value;
            }
        }
        /// <summary>
        /// Recomputes every grid line from so_luong, gia_nt and txtTy_gia.nValue and ends with
        /// UpdateTotal; a zero ty_gia leaves all lines and totals untouched.
        /// </summary>
        private void CalculateTyGia()
        {
            Decimal _ty_gia = 0;
            _ty_gia = txtTy_gia.nValue;

            if (_ty_gia != 0)
            {
                // Example: so_luong 3, gia_nt 2.5, ty_gia 100 give tien_nt 7.5, gia 250 and tien
                // 750 before rounding.
                for (int i = 0; i < GrdCt.Records.Count; i++)
                {
                    Decimal _gia_nt = 0, _gia = 0, _tien_nt = 0, _tien = 0, _so_luong = 0;

                    Decimal.TryParse(((this.GrdCt.Records[i] as DataRecord).Cells["so_luong"].Value).ToString(), out _so_luong);
                    Decimal.TryParse(((this.GrdCt.Records[i] as DataRecord).Cells["gia_nt"].Value).ToString(), out _gia_nt);

                    // Only positive results are written; a zero or negative product leaves the
                    // cell as it was.
                    _tien_nt = _so_luong * _gia_nt;
                    if (_tien_nt > 0)
                    {
                        (this.GrdCt.Records[i] as DataRecord).Cells["tien_nt"].Value = SysFunc.Round(_tien_nt, StartUpTrans.M_ROUND_NT);
                    }

                    // tien is built from the rounded gia, so rounding at M_ROUND_GIA affects tien.
                    _gia = SysFunc.Round(_gia_nt * _ty_gia, StartUpTrans.M_ROUND_GIA);
                    _tien = _so_luong * _gia;
                    if (_tien > 0)
                    {
                        (this.GrdCt.Records[i] as DataRecord).Cells["tien"].Value = SysFunc.Round(_tien, StartUpTrans.M_ROUND);
                    }

                    // The gia cell is rounded again from gia_nt times ty_gia.
                    _gia_nt = _gia_nt * _ty_gia;
                    if (_gia_nt > 0)
                    {
                        (this.GrdCt.Records[i] as DataRecord).Cells["gia"].Value = SysFunc.Round(_gia_nt, StartUpTrans.M_ROUND_GIA);
                    }
                }

                // Totals are refreshed once after all lines.
                UpdateTotal();
            }
        }
        private void txtT_thue_nt_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (currActionTask == ActionTask.Delete || currActionTask == ActionTask.View) return;

            Decimal _t_tien_nt = 0, _t_thue_nt = 0;
            // An unparsable value counts as 0. The sum is read from DefaultView[0] but written to
            // the row at iRow.
            Decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt"].ToString(), out _t_tien_nt);
            Decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue_nt"].ToString(), out _t_thue_nt);
            // t_tt_nt = t_tien_nt + t_thue_nt; for example 100 and 10 give 110.
            StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tt_nt"] = _t_tien_nt + _t_thue_nt;
        }
        /// <summary>
        /// Same pattern for t_tt = t_tien + t_thue, skipped while viewing or deleting.
        /// </summary>
        private void txtT_thue_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (currActionTask == ActionTask.Delete || currActionTask == ActionTask.View) return;

            Decimal _t_tien = 0, _t_thue = 0;
            Decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien"].ToString(), out _t_tien);
            Decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue"].ToString(), out _t_thue);
            StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tt"] = _t_tien + _t_thue;
        }
        /// <summary>
        /// Totals are recomputed after a thue_suat change except while viewing or deleting.
        /// </summary>
        private void txtThue_suat_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (currActionTask == ActionTask.Delete || currActionTask == ActionTask.View) return;
            UpdateTotal();
        }
        #endregion

        /// <summary>
        /// Refreshes the sua_tien resource and, when the box was unchecked by a CheckBox click,
        /// recomputes all lines from ty_gia, replacing hand-entered amounts.
        /// </summary>
        private void Chksua_tien_Click(object sender, RoutedEventArgs e)
        {
            IsVisibilityFieldsXamDataGridBySua_Tien();

            if (Chksua_tien.IsChecked == false && sender.GetType().Name.Equals("CheckBox"))
            {
                // The sender's type name must be exactly "CheckBox" for this recalculation.
                CalculateTyGia();
            }
        }
        /// <summary>
        /// Only the sua_gia resource is refreshed; no amounts are recomputed.
        /// </summary>
        private void ChkSuaGia_Click(object sender, RoutedEventArgs e)
        {
            IsVisibilityFieldsXamDataGridBySua_Gia();
        }

        /// <summary>
        /// After a grid cell edit, recomputes that line by field name and refreshes totals. Errors
        /// are logged.
        /// </summary>
        private void GrdCt_EditModeEnded(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            try
            {
                // Edits outside edit mode are ignored.
                if (!IsInEditMode.Value) return;
                Decimal _ty_gia = 0;
                int _sua_tien = 0;
                int.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString(), out _sua_tien);
                // ty_gia is read from the header, and an unparsable value counts as 0, which
                // blocks the gia, tien_nt and tien products that need it.
                Decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(), out _ty_gia);

                if (GrdCt.ActiveCell != null)
                {
                    // Nothing is recomputed while the detail table still holds rows in the Deleted
                    // state; UpdateTotal clears those states with AcceptChanges.
                    if (StartUpTrans.DsTrans.Tables[1].GetChanges(DataRowState.Deleted) == null)
                    {
                        //ma_vt
                        switch (e.Cell.Field.Name)
                        {
                            case "ma_vt":

                                #region ma_vt

                                // A null editor value leaves the line unchanged.
                                if (e.Editor.Value == null)
                                {
                                    return;
                                }

                                // The ma_vt cell's autocomplete control provides the item row that
                                // fills the line.
                                JalroTra.AutoCompleteTextBox txt = JalroTra.ControlLib.ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
                                if (txt.RowResult != null)
                                {
                                    e.Cell.Record.Cells["vt_ton_kho"].Value = txt.RowResult["vt_ton_kho"];
                                    e.Cell.Record.Cells["gia_ton"].Value = txt.RowResult["gia_ton"];
                                    e.Cell.Record.Cells["ten_vt"].Value = txt.RowResult["ten_vt"];
                                    e.Cell.Record.Cells["ten_vt2"].Value = txt.RowResult["ten_vt2"];
                                    e.Cell.Record.Cells["dvt"].Value = txt.RowResult["dvt"];
                                    // tk_vt and ma_nx_i both start as the item's tk_vt; a
                                    // non-blank tk_dl on txtMa_kho_x then replaces tk_vt, and one
                                    // on txtMa_kho_n replaces ma_nx_i.
                                    e.Cell.Record.Cells["ma_nx_i"].Value = txt.RowResult["tk_vt"];
                                    e.Cell.Record.Cells["tk_vt"].Value = txt.RowResult["tk_vt"];

                                    // SearchInit loads a warehouse lookup row when there is text
                                    // but no row yet.
                                    if (txtMa_kho_x.RowResult == null && !string.IsNullOrEmpty(txtMa_kho_x.Text.Trim()))
                                    { txtMa_kho_x.SearchInit(); }
                                    if (txtMa_kho_x.RowResult != null && txtMa_kho_x.RowResult["tk_dl"] != DBNull.Value && !string.IsNullOrEmpty(txtMa_kho_x.RowResult["tk_dl"].ToString().Trim()))
                                    {
                                        e.Cell.Record.Cells["tk_vt"].Value = txtMa_kho_x.RowResult["tk_dl"];
                                    }
                                    if (txtMa_kho_n.RowResult == null && !string.IsNullOrEmpty(txtMa_kho_n.Text.Trim()))
                                    { txtMa_kho_n.SearchInit(); }
                                    if (txtMa_kho_n.RowResult != null && txtMa_kho_n.RowResult["tk_dl"] != DBNull.Value && !string.IsNullOrEmpty(txtMa_kho_n.RowResult["tk_dl"].ToString().Trim()))
                                    {
                                        e.Cell.Record.Cells["ma_nx_i"].Value = txtMa_kho_n.RowResult["tk_dl"];
                                    }

                                    DataRowView drv0 = e.Cell.Record.DataItem as DataRowView;
                                    // sua_tk_vt is copied straight onto the data row.
                                    drv0["sua_tk_vt"] = txt.RowResult["sua_tk_vt"];

                                    // The IsReadOnly binding on the tk_vt and ma_nx_i cells is
                                    // refreshed so their read-only state follows the new
                                    // sua_tk_vt.
                                    CellValuePresenter control_tk_vt = CellValuePresenter.FromCell(e.Cell.Record.Cells["tk_vt"]);
                                    JalroTra.ControlLib.ControlFunction.RefreshSingleBinding(control_tk_vt, JalroTra.AutoCompleteTextBox.IsReadOnlyProperty);

                                    control_tk_vt = CellValuePresenter.FromCell(e.Cell.Record.Cells["ma_nx_i"]);
                                    JalroTra.ControlLib.ControlFunction.RefreshSingleBinding(control_tk_vt, JalroTra.AutoCompleteTextBox.IsReadOnlyProperty);
                                }

                                // ton13 is fetched for this line only when the item's vt_ton_kho
                                // is 1 and both ma_vt and txtMa_kho_x have text.
                                if (txt.RowResult != null && ParseInt(txt.RowResult["vt_ton_kho"], 0) == 1 && !string.IsNullOrEmpty(e.Cell.Record.Cells["ma_vt"].Value.ToString()) && !string.IsNullOrEmpty(txtMa_kho_x.Text))
                                {
                                    e.Cell.Record.Cells["ton13"].Value = InvtLib.InFuncLib.GetTon13(StartupBase.SysObj, txtMa_kho_x.Text, e.Cell.Record.Cells["ma_vt"].Value.ToString(), (e.Cell.Record.DataItem as DataRowView)["ma_vv_i"].ToString());
                                }

                                // Choosing an item clears the IsSua_tk_no resource.
                                IsSua_tk_no.Value = false;
                                #endregion

                                break;

                            case "so_luong":

                                #region so_luong

                                // so_luong: a null editor value stops here.
                                if (e.Editor.Value == null) { return; }

                                Decimal _so_luong = 0;
                                Decimal _gia_nt = 0, _gia = 0, _tien_nt = 0, _tien = 0;

                                Decimal.TryParse(((e.Cell.Record.Cells["so_luong"].Value).ToString()), out _so_luong);
                                JalroTra.AutoCompleteTextBox txtMa_Vt = JalroTra.ControlLib.ControlFunction.GetAutoCompleteControl(CellValuePresenter.FromCell(e.Cell.Record.Cells["ma_vt"]).Editor as ControlHostEditor);
                                // An item whose gia_ton is 3 may not have so_luong 0; the message
                                // ends the handler before any amount is touched.
                                if (txtMa_Vt.RowResult != null && txtMa_Vt.RowResult["gia_ton"] != DBNull.Value && int.Parse(txtMa_Vt.RowResult["gia_ton"].ToString()) == 3 && _so_luong == 0)
                                {
                                    ExMessageBox.Show(1335, StartupBase.SysObj, "Vật tư tính tồn kho theo phương pháp NTXT không được nhập số lượng = 0!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                                    return;
                                }

                                // An unchanged cell skips the recalculation and the total refresh.
                                if (!e.Cell.IsDataChanged) { break; }

                                if (_so_luong == 0)
                                {
                                    // A zero so_luong zeroes both prices. The products below are
                                    // then 0, so tien_nt and tien keep their earlier values.
                                    e.Cell.Record.Cells["gia_nt"].Value = 0;
                                    e.Cell.Record.Cells["gia"].Value = 0;
                                }

                                Decimal.TryParse(((e.Cell.Record.Cells["gia_nt"].Value).ToString()), out _gia_nt);
                                // tien_nt = so_luong * gia_nt, rounded with M_ROUND_NT unless
                                // ma_nt equals M_ma_nt0, then with M_ROUND; for example 4 * 12.5 =
                                // 50.
                                _tien_nt = _so_luong * _gia_nt;
                                if (_tien_nt != 0)
                                {
                                    if (!txtma_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                                    {
                                        e.Cell.Record.Cells["tien_nt"].Value = SysFunc.Round(_tien_nt, StartUpTrans.M_ROUND_NT);
                                    }
                                    else
                                    {
                                        e.Cell.Record.Cells["tien_nt"].Value = SysFunc.Round(_tien_nt, StartUpTrans.M_ROUND);
                                    }
                                }

                                // tien = so_luong * gia with M_ROUND, written only when non-zero.
                                Decimal.TryParse(((e.Cell.Record.Cells["gia"].Value).ToString()), out _gia);
                                _tien = _so_luong * _gia;
                                if (_tien != 0)
                                {
                                    e.Cell.Record.Cells["tien"].Value = SysFunc.Round(_tien, StartUpTrans.M_ROUND);
                                }

                                // When ma_nt equals M_ma_nt0, tien is then set from the tien_nt
                                // cell, so both amounts match.
                                Decimal.TryParse(((e.Cell.Record.Cells["tien_nt"].Value).ToString()), out _tien_nt);
                                if (txtma_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                                {
                                    e.Cell.Record.Cells["tien"].Value = SysFunc.Round(_tien_nt, StartUpTrans.M_ROUND);
                                }

                                // Header totals follow each so_luong change.
                                UpdateTotal();
                                #endregion

                                break;
                            case "gia_nt":
                                #region gia_nt

                                // gia_nt: the new value comes from the editor, and the line's
                                // so_luong from its cell.
                                if (e.Editor.Value == null) { return; }
                                if (!e.Cell.IsDataChanged) { break; }

                                Decimal so_luong = 0, gia_nt = 0, tien_nt = 0, gia = 0, tien = 0;

                                Decimal.TryParse(((e.Cell.Record.Cells["so_luong"].Value).ToString()), out so_luong);
                                // Example: so_luong 2, gia_nt 3, ty_gia 100 and ma_nt other than
                                // M_ma_nt0 give tien_nt 6, gia 300 and tien 600 before rounding.
                                Decimal.TryParse(((e.Editor.Value).ToString()), out gia_nt);
                                _tien_nt = so_luong * gia_nt;
                                Decimal.TryParse(((e.Cell.Record.Cells["tien_nt"].Value).ToString()), out tien_nt);
                                if (_tien_nt != 0)
                                {
                                    tien_nt = _tien_nt;
                                    if (!txtma_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                                    {
                                        tien_nt = SysFunc.Round(tien_nt, StartUpTrans.M_ROUND_NT);
                                    }
                                    else
                                    {
                                        tien_nt = SysFunc.Round(tien_nt, StartUpTrans.M_ROUND);
                                    }
                                    e.Cell.Record.Cells["tien_nt"].Value = tien_nt;
                                }

                                // gia = ty_gia * gia_nt with M_ROUND_GIA, only when the product is
                                // non-zero.
                                if (_ty_gia * gia_nt != 0)
                                {
                                    e.Cell.Record.Cells["gia"].Value = SysFunc.Round(_ty_gia * gia_nt, StartUpTrans.M_ROUND_GIA);
                                }
                                if (txtma_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                                {
                                    // When ma_nt equals M_ma_nt0, gia is gia_nt itself and ty_gia
                                    // is not used.
                                    e.Cell.Record.Cells["gia"].Value = SysFunc.Round(gia_nt, StartUpTrans.M_ROUND_GIA);
                                }

                                // tien is computed from the gia cell just written.
                                Decimal.TryParse(((e.Cell.Record.Cells["gia"].Value).ToString()), out gia);
                                _tien = so_luong * gia;
                                if (_tien != 0)
                                {
                                    e.Cell.Record.Cells["tien"].Value = SysFunc.Round(_tien, StartUpTrans.M_ROUND);
                                }

                                // As in the so_luong case, tien copies tien_nt when ma_nt equals
                                // M_ma_nt0.
                                Decimal.TryParse(((e.Cell.Record.Cells["tien_nt"].Value).ToString()), out tien_nt);
                                if (txtma_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                                {
                                    e.Cell.Record.Cells["tien"].Value = SysFunc.Round(tien_nt, StartUpTrans.M_ROUND);
                                }
                                UpdateTotal();
                                #endregion

                                break;

                            case "tien_nt":

                                #region tien_nt

                                // tien_nt: only a changed cell is handled.
                                if (!e.Cell.IsDataChanged) { break; }

                                decimal t_tien = 0, tien_nt_c = 0, so_luong_c = 0;
                                Decimal.TryParse(((e.Cell.Record.Cells["tien_nt"].Value).ToString()), out tien_nt_c);
                                Decimal.TryParse(((e.Cell.Record.Cells["tien"].Value).ToString()), out t_tien);
                                Decimal.TryParse(((e.Cell.Record.Cells["so_luong"].Value).ToString()), out so_luong_c);

                                // tien = tien_nt * ty_gia with M_ROUND, for example 6 * 100 = 600;
                                // when ma_nt equals M_ma_nt0, tien takes tien_nt unchanged.
                                if (tien_nt_c * _ty_gia != 0)
                                {
                                    e.Cell.Record.Cells["tien"].Value = SysFunc.Round(tien_nt_c * _ty_gia, StartUpTrans.M_ROUND);
                                }

                                if (txtma_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                                {
                                    e.Cell.Record.Cells["tien"].Value = SysFunc.Round(tien_nt_c, StartUpTrans.M_ROUND);
                                }

                                UpdateTotal();
                                #endregion

                                break;
                            case "gia":
                                #region gia
                                // gia: only a changed cell is handled, and tien_nt is left as it
                                // is.
                                if (!e.Cell.IsDataChanged) { break; }
                                Decimal s_luong = 0, gia_p = 0;

                                Decimal.TryParse(((e.Cell.Record.Cells["so_luong"].Value).ToString()), out s_luong);
                                Decimal.TryParse(((e.Editor.Value).ToString()), out gia_p);
                                // tien = so_luong * gia with M_ROUND when the product is non-zero,
                                // for example 2 * 300 = 600.
                                if (gia_p * s_luong != 0)
                                {
                                    e.Cell.Record.Cells["tien"].Value = SysFunc.Round(s_luong * gia_p, StartUpTrans.M_ROUND);
                                }

                                UpdateTotal();
                                #endregion
                                break;
                            case "tien":
                                #region tien
                                // tien: no line value is changed, but totals are refreshed even if
                                // the cell was not changed.
                                Decimal s_luong1 = 0, tien_nt1, tien3 = 0;

                                Decimal.TryParse(((e.Cell.Record.Cells["so_luong"].Value).ToString()), out s_luong1);
                                Decimal.TryParse(((e.Cell.Record.Cells["tien_nt"].Value).ToString()), out tien_nt1);
                                Decimal.TryParse(((e.Cell.Record.Cells["tien"].Value).ToString()), out tien3);

                                UpdateTotal();
                                #endregion
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Tính tổng cột
        /// </summary>
        private void UpdateTotal()
        {
            // Writes t_so_luong, t_tien_nt and t_tien into the current header from the lines that
            // share its stt_rec. Errors are logged.
            try
            {
                // While viewing, totals are never recomputed.
                if (currActionTask == ActionTask.View) return;

                // Rows in the Deleted state would make Field throw in the sums below;
                // AcceptChanges removes them and clears every pending row state in the detail
                // table.
                StartUpTrans.DsTrans.Tables[1].AcceptChanges();

                decimal t_so_luong = 0;

                // Compute returns DBNull when there are no lines, which fails to parse and leaves
                // t_so_luong at 0.
                decimal.TryParse(StartUpTrans.DsTrans.Tables[1].Compute("sum(so_luong)", "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'").ToString(), out t_so_luong);
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_so_luong"] = t_so_luong;

                decimal _t_tien_nt = 0, _tien = 0;
                // Sum over decimal? skips null tien_nt values; for example 1.25, 2.5 and null give
                // 3.75 before rounding.
                var allData = (from p in StartUpTrans.DsTrans.Tables[1].AsEnumerable()
                               where p.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()
                               select p.Field<decimal?>("tien_nt")).Sum();

                if (allData != null)
                {
                    decimal.TryParse(allData.ToString(), out _t_tien_nt);
                }
                // t_tien_nt is rounded with M_ROUND_NT, or with M_ROUND when the txtma_nt text
                // equals M_ma_nt0.
                if (!txtma_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                {
                    _t_tien_nt = SysFunc.Round(_t_tien_nt, StartUpTrans.M_ROUND_NT);
                }
                else
                {
                    _t_tien_nt = SysFunc.Round(_t_tien_nt, StartUpTrans.M_ROUND);
                }

                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt"] = _t_tien_nt;

                // t_tien is summed the same way and always rounded with M_ROUND.
                var allData1 = (from p in StartUpTrans.DsTrans.Tables[1].AsEnumerable()
                                where p.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()
                                select p.Field<decimal?>("tien")).Sum();

                if (allData1 != null)
                {
                    decimal.TryParse(allData1.ToString(), out _tien);
                }
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien"] = SysFunc.Round(_tien, StartUpTrans.M_ROUND);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        #region Thêm dòng chi tiết mới
        /// <summary>
        /// Grid hook for adding a line; the arguments are not used, and F8 calls it with nulls.
        /// </summary>
        private bool GrdCt_AddNewRecord(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            return NewRowCt();
        }
        /// <summary>
        /// Appends a blank detail line to the current voucher. It returns false after logging when
        /// anything throws, and the table is left unchanged in that case.
        /// </summary>
        private bool NewRowCt()
        {
            try
            {
                DataRow rowDetail = StartUpTrans.DsTrans.Tables[1].NewRow();
                rowDetail["stt_rec"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];

                // stt_rec0 is one more than the highest existing stt_rec0 of this voucher,
                // formatted to three digits; "001" and "003" give "004", and no lines give "001".
                int _stt_rec0 = 1;
                // Max compares the strings, which orders the zero-padded three-digit values
                // numerically. Past 999 the format yields four digits, and "999" still ranks above
                // "1000".
                string _max_stt_rec0 =
                    StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(b => b.Field<string>("stt_rec") ==
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).Max(x => x.Field<string>("stt_rec0"));

                // An existing but non-numeric maximum fails TryParse, becomes 0, then 1, giving
                // "001".
                if (_max_stt_rec0 != null)
                {
                    int.TryParse(_max_stt_rec0.ToString(), out _stt_rec0);
                    _stt_rec0++;
                }

                rowDetail["stt_rec0"] = string.Format("{0:000}", _stt_rec0);

                rowDetail["ma_ct"] = StartUpTrans.Ma_ct;
                // The detail date comes from txtNgay_ct.Value with no .Date, unlike V_Moi.
                rowDetail["ngay_ct"] = (txtNgay_ct.Value == null) ? DateTime.Now.Date : txtNgay_ct.Value;

                rowDetail["gia_nt"] = 0;
                rowDetail["gia"] = 0;
                rowDetail["tien_nt"] = 0;
                rowDetail["tien"] = 0;
                rowDetail["ton13"] = 0;

                // FreeCodeFieldLib.CarryFreeCodeFields gets the current detail view and the new
                // row before the row is added, so the view does not yet contain it.
                FreeCodeFieldLib.CarryFreeCodeFields(StartupBase.SysObj, StartUpTrans.Ma_ct, StartUpTrans.DsTrans.Tables[1].DefaultView, rowDetail, 1);
                StartUpTrans.DsTrans.Tables[1].Rows.Add(rowDetail);

                return true;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
                return false;
            }
        }
        /// <summary>
        /// Focus moves to btnSave at Background priority so it happens after the grid finishes its
        /// own delete handling.
        /// </summary>
        private void GrdCt_RecordDelete(object sender, Infragistics.Windows.DataPresenter.Events.RecordsDeletedEventArgs e)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                (this.Toolbar.FindName("btnSave") as ToolBarButton).Focus();
            }));
        }
        #endregion

        #region GrdCt_KeyDown/ GrdCt_KeyUp
        /// <summary>
        /// In edit mode, Ctrl+N adds a line and puts the active cell on its ma_vt. Key state is
        /// read from Keyboard, not from e.Key.
        /// </summary>
        private void GrdCt_KeyDown(object sender, KeyEventArgs e)
        {
            if (IsInEditMode.Value)   //đang thêm/hiểu chỉnh thì cho phép nhấn Ctrl + N
            {
                if (Keyboard.IsKeyDown(Key.N))
                {
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        // The new line is the last grid record because NewRowCt appends.
                        NewRowCt();
                        GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                        GrdCt.ActiveCell = ((DataRecord)GrdCt.ActiveRecord).Cells["ma_vt"];
                    }
                }
            }
        }
        /// <summary>
        /// Shortcut keys on key release, active only in edit mode: F4 adds a line, F5 prices the
        /// active line from a receipt list, and F8 deletes the active line.
        /// </summary>
        private void GrdCt_KeyUp(object sender, KeyEventArgs e)
        {
            //Xử lý phím tắt
            if (IsInEditMode.Value)
            {
                switch (e.Key)
                {
                    case Key.F4:
                        // F4 first starts editing so the focused cell's editor can validate. An
                        // autocomplete value that fails CheckLostFocus stops the new line.
                        GrdCt.ExecuteCommand(DataPresenterCommands.StartEditMode);

                        if (System.Windows.Input.Keyboard.FocusedElement.GetType().Name.Equals("TextBoxAutoComplete"))
                        {
                            JalroTra.AutoCompleteTextBox txt1 = (System.Windows.Input.Keyboard.FocusedElement as JalroTra.TextBoxAutoComplete).ParentControl;
                            if (!txt1.CheckLostFocus()) return;
                        }


                        NewRowCt();
                        GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                        GrdCt.ActiveCell = ((DataRecord)GrdCt.ActiveRecord).Cells["ma_vt"];
                        break;
                    case Key.F5:    //Nhập giá theo phiếu nhập px
                        // F5 needs an active data record whose ma_vt cell has an autocomplete
                        // editor with non-blank text.
                        if (GrdCt.ActiveRecord != null && GrdCt.ActiveRecord.RecordType == RecordType.DataRecord)
                        {
                            CellValuePresenter cellpresenter = CellValuePresenter.FromCell((GrdCt.ActiveRecord as DataRecord).Cells["ma_vt"]);
                            if (cellpresenter != null)
                            {
                                ControlHostEditor cellpresenter_editor = cellpresenter.Editor as ControlHostEditor;
                                if (cellpresenter_editor != null)
                                {
                                    JalroTra.AutoCompleteTextBox txt = JalroTra.ControlLib.ControlFunction.GetAutoCompleteControl(cellpresenter_editor);
                                    if (string.IsNullOrEmpty(txt.Text.Trim()))
                                    {
                                        ExMessageBox.Show(1340, StartupBase.SysObj, "Chưa nhập mã vật tư!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                                        return;
                                    }

                                    if (txt != null)
                                    {
                                        if (txt.CheckLostFocus())
                                        {
                                            // The date goes as yyyyMMdd, or as an empty string
                                            // when txtNgay_ct has no value; the warehouse comes
                                            // from txtMa_kho_x.
                                            string _Ngay_ct = txtNgay_ct.Value == null ? "" : string.Format("{0:yyyyMMdd}", txtNgay_ct.dValue);
                                            string _Ma_vt = (GrdCt.ActiveRecord as DataRecord).Cells["ma_vt"].Value.ToString();
                                            string _Ma_kho = txtMa_kho_x.Text;

                                            // StartUp.GetGiaPN lists the rows for that date, item
                                            // and warehouse; an empty list shows a message instead
                                            // of opening the dialog.
                                            DataTable tbPNGia = StartUp.GetGiaPN(_Ngay_ct, _Ma_vt, _Ma_kho);
                                            if (tbPNGia.Rows.Count > 0)
                                            {
                                                // FrmINCTPXE_PN gets the rows, the active record and
                                                // the Voucher_Ma_nt0 resource.
                                                FrmINCTPXE_PN _FrmINCTPXE_PN = new FrmINCTPXE_PN(tbPNGia, GrdCt.ActiveRecord, Voucher_Ma_nt0);
                                                _FrmINCTPXE_PN.ShowDialog();
                                                if (_FrmINCTPXE_PN.isOk)
                                                {
                                                    // For lines whose gia_ton is "1" or "4", ChkSuaGia
                                                    // and its resource are checked after a confirmed
                                                    // pick.
                                                    if ((GrdCt.ActiveRecord as DataRecord).Cells["gia_ton"].Value.ToString().Equals("1") || (GrdCt.ActiveRecord as DataRecord).Cells["gia_ton"].Value.ToString().Equals("4"))
                                                    {
                                                        ChkSuaGia.IsChecked = true;
                                                        IsCheckedSua_gia.Value = true;
                                                    }

                                                    // Totals and ton13 are refreshed after a confirmed
                                                    // pick.
                                                    UpdateTotal();
                                                    UpdateTonKho();
                                                }
                                            }
                                            else
                                            {
                                                ExMessageBox.Show(1345, StartupBase.SysObj, "Không có phiếu nhập cho vật tư này!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                                            }
                                        }
                                        else
                                        {
                                            // The same message is used when the item fails
                                            // CheckLostFocus.
                                            ExMessageBox.Show(1350, StartupBase.SysObj, "Không có phiếu nhập cho vật tư này!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    case Key.F6:
                        break;
                    case Key.F7:
                        break;
                    case Key.F8:    //xóa detail đang chọn   
                        // F8 asks first, with No as the default.
                        if (ExMessageBox.Show(1355, StartupBase.SysObj, "Có xoá dòng ghi hiện thời không?", "Thông báo", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                        {
                            return;
                        }

                        DataRecord _drDelete = GrdCt.ActiveRecord as DataRecord;
                        if (_drDelete != null)
                        {
                            int _index = 0;
                            int _iRecord = _drDelete.Index;

                            // Deleting the only line first adds a blank one, so the voucher keeps
                            // at least one line.
                            if (_iRecord == 0)
                            {
                                if (GrdCt.Records.Count == 1)
                                {
                                    GrdCt_AddNewRecord(null, null);
                                }
                            }

                            _index = GrdCt.ActiveCell == null ? 0 : GrdCt.ActiveCell.Field.Index;
                            // The edit is discarded before the row is removed, so a half-typed
                            // value is not written into it.
                            GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);

                            if (_index >= 0)
                            {
                                // The row is taken from the record's own data item, whatever the
                                // order of the filtered detail view.
                                StartUpTrans.DsTrans.Tables[1].Rows.Remove((_drDelete.DataItem as DataRowView).Row);
                                StartUpTrans.DsTrans.Tables[1].AcceptChanges();

                                if (GrdCt.Records.Count > 0)
                                {
                                    #region bỏ bôi black một dòng
                                    // The last record becomes active after a delete.
                                    GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                                    #endregion
                                }
                                // Totals are recomputed without the deleted line.
                                UpdateTotal();
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
        }
        #endregion

        #region Ngon ngữ chung
        /// <summary>
        /// Xử lý dịch ngon ngữ
        /// </summary>
        /// <param name="code"></param>
        /// <param name="language"></param>
        /// <returns></returns>
        public override string GetLanguageString(string code, string language)
        {
            // Language strings come from StartUp.GetLanguageString.
            return StartUp.GetLanguageString(code, language);
        }
        #endregion

        /// <summary>
        /// Sự kiện sau khi kích nút "Lưu, Bỏ qua, Hủy, Hủy HD, Xóa"!
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FormMain_EditModeEnded(object sender, String menuItemName, RoutedEventArgs  e)
        {
            // Runs after Save, Cancel, Void or Delete from the toolbar, refreshing the sua_tien
            // resource and Voucher_Ma_nt0.
            IsVisibilityFieldsXamDataGridBySua_Tien();
            Voucher_Ma_nt0.Value = txtma_nt.Text.Trim() == StartUpTrans.M_ma_nt0;
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();

            // After btnSave, ton13 is refreshed by the post thread's dispatcher call instead of
            // here.
            if (!menuItemName.Equals("btnSave"))
            {
                UpdateTonKho();
            }
        }

        /// <summary>
        /// When Voucher_Ma_nt0 is true, tab navigation of GrNT is set to Continue and a Return key
        /// is sent, so focus does not stay in txtTy_gia.
        /// </summary>
        private void txtTy_gia_GotFocus(object sender, RoutedEventArgs e)
        {
            if (Voucher_Ma_nt0.Value)
            {
                KeyboardNavigation.SetTabNavigation(GrNT, KeyboardNavigationMode.Continue);
                LorlaNor.WinAPISenkey.SenKey(System.Windows.Input.ModifierKeys.None, System.Windows.Input.Key.Return);
            }
        }

        /// <summary>
        /// After ma_qs loses focus in edit mode, fills so_ct and copies the lookup row's fields
        /// into the header.
        /// </summary>
        private void txtMa_qs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The work runs at Background priority, after focus has moved and bindings have
            // updated.
            if (!IsInEditMode.Value) return;

            //cập nhật giá trị cho bảng ds chứng từ nếu != ""
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                // Edit mode is checked again because it may have ended before the deferred action
                // runs. Moving focus to a toolbar button skips number generation, as does a blank
                // ma_qs.
                if (IsInEditMode.Value && (e.NewFocus == null || !e.NewFocus.GetType().Equals(typeof(ToolBarButton))) && !string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs"].ToString()))
                {
                    // A number is produced when so_ct is blank, or for IsNd51 vouchers when ma_qs
                    // changed.
                    if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"].ToString().Trim()) || (IsNd51 && txtMa_qs.IsDataChanged))
                    {
                        // A new number is generated when there is no so_cttmp, when ma_qs differs
                        // from ma_qstmp, or for IsNd51. Otherwise the number remembered in
                        // so_cttmp is put back.
                        if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cttmp"].ToString().Trim()) || !StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs"].ToString().Trim().Equals(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qstmp"].ToString().Trim()) || IsNd51)
                        {
                            txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, txtMa_qs.Text);

                            // so_cttmp and ma_qstmp record the generated number and the ma_qs it
                            // belongs to for the next time.
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cttmp"] = txtSo_ct.Text;
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qstmp"] = txtMa_qs.Text;
                        }
                        else
                        {
                            // Example: clearing so_ct and leaving ma_qs unchanged restores the
                            // earlier number without another GetNewSoct call.
                            txtSo_ct.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cttmp"].ToString().Trim();
                        }

                    }
                }

                // Without a lookup row the header fields below are left as they were.
                if (txtMa_qs.RowResult == null) return;

                // Each field is copied only when the lookup value is non-blank, so a blank lookup
                // value never clears a header value.
                if (!string.IsNullOrEmpty(txtMa_qs.RowResult["so_seri"].ToString())) { StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri"] = txtMa_qs.RowResult["so_seri"].ToString(); }
                if (!string.IsNullOrEmpty(txtMa_qs.RowResult["so_ct1"].ToString())) { StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct1"] = txtMa_qs.RowResult["so_ct1"].ToString(); }
                if (!string.IsNullOrEmpty(txtMa_qs.RowResult["so_ct2"].ToString())) { StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct2"] = txtMa_qs.RowResult["so_ct2"].ToString(); }
                if (!string.IsNullOrEmpty(txtMa_qs.RowResult["transform"].ToString())) { StartUpTrans.DsTrans.Tables[0].DefaultView[0]["transform"] = txtMa_qs.RowResult["transform"].ToString(); }
                if (!string.IsNullOrEmpty(txtMa_qs.RowResult["so_lien_hd"].ToString())) { StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_lien_hd"] = txtMa_qs.RowResult["so_lien_hd"]; }
                if (!string.IsNullOrEmpty(txtMa_qs.RowResult["ten_lien1"].ToString())) { StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_lien1"] = txtMa_qs.RowResult["ten_lien1"].ToString(); }
                if (!string.IsNullOrEmpty(txtMa_qs.RowResult["ten_lien2"].ToString())) { StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_lien2"] = txtMa_qs.RowResult["ten_lien2"].ToString(); }
                if (!string.IsNullOrEmpty(txtMa_qs.RowResult["ten_lien3"].ToString())) { StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_lien3"] = txtMa_qs.RowResult["ten_lien3"].ToString(); }
                if (!string.IsNullOrEmpty(txtMa_qs.RowResult["ten_lien4"].ToString())) { StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_lien4"] = txtMa_qs.RowResult["ten_lien4"].ToString(); }
                if (!string.IsNullOrEmpty(txtMa_qs.RowResult["ten_lien5"].ToString())) { StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_lien5"] = txtMa_qs.RowResult["ten_lien5"].ToString(); }
                if (!string.IsNullOrEmpty(txtMa_qs.RowResult["ten_lien6"].ToString())) { StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_lien6"] = txtMa_qs.RowResult["ten_lien6"].ToString(); }
                if (!string.IsNullOrEmpty(txtMa_qs.RowResult["ten_lien7"].ToString())) { StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_lien7"] = txtMa_qs.RowResult["ten_lien7"].ToString(); }
                if (!string.IsNullOrEmpty(txtMa_qs.RowResult["ten_lien8"].ToString())) { StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_lien8"] = txtMa_qs.RowResult["ten_lien8"].ToString(); }
                if (!string.IsNullOrEmpty(txtMa_qs.RowResult["ten_lien9"].ToString())) { StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_lien9"] = txtMa_qs.RowResult["ten_lien9"].ToString(); }
                if (!string.IsNullOrEmpty(txtMa_qs.RowResult["ten_dn_in"].ToString())) { StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_dn_in"] = txtMa_qs.RowResult["ten_dn_in"].ToString(); }
                if (!string.IsNullOrEmpty(txtMa_qs.RowResult["mst_dn_in"].ToString())) { StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mst_dn_in"] = txtMa_qs.RowResult["mst_dn_in"].ToString(); }
                if (!string.IsNullOrEmpty(txtMa_qs.RowResult["mau_hd"].ToString())) { StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hd"] = txtMa_qs.RowResult["mau_hd"].ToString(); }
                if (!string.IsNullOrEmpty(txtMa_qs.RowResult["ma_file"].ToString())) { StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_file"] = txtMa_qs.RowResult["ma_file"].ToString(); }
            }));
        }
        /// <summary>
        /// Cho Alt + Enter xuống dòng trên ô ghi chú
        /// </summary>

        private void txtghi_chu_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (IsInEditMode.Value)
            {
                // In edit mode Enter is handled here. Alt+Enter inserts a line break at the caret
                // and moves the caret after it; plain Enter moves focus to btnSave. Outside edit
                // mode the key passes through.
                if (Keyboard.IsKeyDown(Key.Return))
                {
                    if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                    {
                        // Replacing SelectedText also overwrites any selected text with the line
                        // break.
                        TextBox txt = sender as TextBox;
                        txt.SelectedText = Environment.NewLine;
                        txt.SelectionStart = txt.SelectionStart + Environment.NewLine.Length;
                        txt.SelectionLength = 0;
                        e.Handled = true;
                    }
                    else
                    {
                        (this.Toolbar.FindName("btnSave") as ToolBarButton).Focus();
                        e.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Enter moves focus to btnSave, in any mode.
        /// </summary>
        private void txtHan_tt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.Return))
            {
                (this.Toolbar.FindName("btnSave") as ToolBarButton).Focus();
                e.Handled = true;
            }
        }

        #region Xử lý điều chỉnh ngày lập chứng từ và ngày lập hóa đơn
        private void txtNgay_ct_LostFocus(object sender, RoutedEventArgs e)
        {
            // A cleared date becomes now, including the time of day.
            if (txtNgay_ct.Value == DBNull.Value)
                txtNgay_ct.Value = DateTime.Now;

            // The date rules run only once focus has left the control entirely, and only while
            // adding, editing or copying.
            if (!txtNgay_ct.IsFocusWithin)
            {
                // ngay_lct is set to the date part of ngay_ct when M_ngay_lct is "0" or ngay_lct
                // is empty, but not when ngay_ct itself is empty.
                if (currActionTask == ActionTask.Add || currActionTask == ActionTask.Edit || currActionTask == ActionTask.Copy)
                {
                    if (StartUpTrans.M_ngay_lct.Equals("0") || txtngay_lct.dValue == new DateTime())
                    {
                        if (txtNgay_ct.dValue != new DateTime())
                        {
                            txtngay_lct.Value = txtNgay_ct.dValue.Date;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Different ngay_ct and ngay_lct dates only produce a warning while adding, editing or
        /// copying; nothing is changed or blocked.
        /// </summary>
        private void txtngay_lct_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!txtngay_lct.IsFocusWithin)
            {
                if (currActionTask == ActionTask.Add || currActionTask == ActionTask.Edit || currActionTask == ActionTask.Copy)
                {
                    if (txtNgay_ct.dValue.Date != txtngay_lct.dValue.Date)
                    {
                        ExMessageBox.Show(1360, StartupBase.SysObj, "Ngày lập chứng từ khác với ngày hạch toán!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
        }
        #endregion

        #region Chọn Phiếu nhập
        /// <summary>
        /// Opens FrmINCTPXE_LocPN and, on confirm, replaces the voucher's ma_nt, rates and all
        /// detail lines with what the picker returns.
        /// </summary>
        private void BtnChonPn_Click(object sender, RoutedEventArgs e)
        {
            // Only available in edit mode.
            if (!IsInEditMode.Value) return;

            // The button must hold keyboard focus when clicked for the picker to open.
            if (BtnChonPn.IsFocused)
            {
                // The picker starts with the last confirmed so_ct.
                FrmINCTPXE_LocPN __FrmINCTPXE_LocPN = new FrmINCTPXE_LocPN();
                __FrmINCTPXE_LocPN.so_ct = so_ct_loc_pn;
                __FrmINCTPXE_LocPN.ShowDialog();

                // A blank so_ct from the picker keeps the previous value in so_ct_loc_pn.
                if (__FrmINCTPXE_LocPN.isOk)
                {
                    if (!string.IsNullOrEmpty(__FrmINCTPXE_LocPN.so_ct))
                    {
                        so_ct_loc_pn = __FrmINCTPXE_LocPN.so_ct;
                    }

                    if (__FrmINCTPXE_LocPN.tbPH != null && __FrmINCTPXE_LocPN.tbPH.Rows.Count > 0)
                    {
                        // ma_nt and loai_tg come from the first tbPH row.
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"] = __FrmINCTPXE_LocPN.tbPH.Rows[0]["ma_nt"];
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["loai_tg"] = __FrmINCTPXE_LocPN.tbPH.Rows[0]["loai_tg"];

                        // The ma_nt handler only works when txtma_nt reports a changed, resolved
                        // value, so its ty_gia update may not happen.
                        txtma_nt.SearchInit();
                        txtma_nt_PreviewLostFocus(null, null);

                        // ty_giaf and ty_gia are set after the ma_nt handler, so the picker's
                        // rates replace any rate GetRates produced.
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_giaf"] = __FrmINCTPXE_LocPN.tbPH.Rows[0]["ty_giaf"];
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"] = __FrmINCTPXE_LocPN.tbPH.Rows[0]["ty_gia"];
                    }

                    if (__FrmINCTPXE_LocPN.tbCT != null && __FrmINCTPXE_LocPN.tbCT.Rows.Count > 0)
                    {
                        // The count is taken first, and row 0 of the shrinking view is removed
                        // each time; three lines mean three removals of DefaultView[0].
                        int _iCount = StartUpTrans.DsTrans.Tables[1].DefaultView.Count;
                        for (int i = 0; i < _iCount; i++)
                        {
                            StartUpTrans.DsTrans.Tables[1].Rows.Remove(StartUpTrans.DsTrans.Tables[1].DefaultView[0].Row);
                        }
                        StartUpTrans.DsTrans.Tables[1].AcceptChanges();

                        // One line is added per tbCT row.
                        for (int i = 0; i < __FrmINCTPXE_LocPN.tbCT.Rows.Count; i++)
                        {
                            DataRow rowDetail = StartUpTrans.DsTrans.Tables[1].NewRow();
                            rowDetail["stt_rec"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];
                            // stt_rec0 here starts at "000" and counts from the loop index, unlike
                            // NewRowCt, which starts at "001".
                            rowDetail["stt_rec0"] = string.Format("{0:000}", i);
                            rowDetail["ma_ct"] = StartUpTrans.Ma_ct;
                            rowDetail["ngay_ct"] = (txtNgay_ct.Value == null) ? DateTime.Now.Date : txtNgay_ct.dValue.Date;

                            rowDetail["ma_vt"] = __FrmINCTPXE_LocPN.tbCT.Rows[i]["ma_vt"];
                            // tk_vt and ma_nx_i start from tk_vt0, then a non-blank tk_dl on
                            // txtMa_kho_x or txtMa_kho_n replaces them as in the ma_vt grid edit.
                            rowDetail["tk_vt"] = __FrmINCTPXE_LocPN.tbCT.Rows[i]["tk_vt0"];
                            rowDetail["ma_nx_i"] = __FrmINCTPXE_LocPN.tbCT.Rows[i]["tk_vt0"];

                            // SearchInit loads a warehouse lookup row when there is text but no
                            // row yet.
                            if (txtMa_kho_x.RowResult == null && !string.IsNullOrEmpty(txtMa_kho_x.Text.Trim()))
                            { txtMa_kho_x.SearchInit(); }
                            if (txtMa_kho_x.RowResult != null && txtMa_kho_x.RowResult["tk_dl"] != DBNull.Value && !string.IsNullOrEmpty(txtMa_kho_x.RowResult["tk_dl"].ToString().Trim()))
                            {
                                rowDetail["tk_vt"] = txtMa_kho_x.RowResult["tk_dl"];
                            }
                            if (txtMa_kho_n.RowResult == null && !string.IsNullOrEmpty(txtMa_kho_n.Text.Trim()))
                            { txtMa_kho_n.SearchInit(); }
                            if (txtMa_kho_n.RowResult != null && txtMa_kho_n.RowResult["tk_dl"] != DBNull.Value && !string.IsNullOrEmpty(txtMa_kho_n.RowResult["tk_dl"].ToString().Trim()))
                            {
                                rowDetail["ma_nx_i"] = txtMa_kho_n.RowResult["tk_dl"];
                            }

                            rowDetail["ten_vt"] = __FrmINCTPXE_LocPN.tbCT.Rows[i]["ten_vt"];
                            rowDetail["ten_vt2"] = __FrmINCTPXE_LocPN.tbCT.Rows[i]["ten_vt2"];
                            rowDetail["dvt"] = __FrmINCTPXE_LocPN.tbCT.Rows[i]["dvt"];
                            rowDetail["vt_ton_kho"] = __FrmINCTPXE_LocPN.tbCT.Rows[i]["vt_ton_kho"];
                            rowDetail["gia_ton"] = __FrmINCTPXE_LocPN.tbCT.Rows[i]["gia_ton"];
                            rowDetail["so_luong"] = __FrmINCTPXE_LocPN.tbCT.Rows[i]["so_luong"];
                            rowDetail["gia_nt"] = __FrmINCTPXE_LocPN.tbCT.Rows[i]["gia_nt"];
                            rowDetail["tien_nt"] = __FrmINCTPXE_LocPN.tbCT.Rows[i]["tien_nt"];
                            rowDetail["gia"] = __FrmINCTPXE_LocPN.tbCT.Rows[i]["gia"];
                            rowDetail["tien"] = __FrmINCTPXE_LocPN.tbCT.Rows[i]["tien"];
                            rowDetail["ma_vv_i"] = __FrmINCTPXE_LocPN.tbCT.Rows[i]["ma_vv_i"];

                            // stt_rec_pn and stt_rec0pn keep the key and line number of the source
                            // row the line came from.
                            rowDetail["stt_rec_pn"] = __FrmINCTPXE_LocPN.tbCT.Rows[i]["stt_rec"];
                            rowDetail["stt_rec0pn"] = __FrmINCTPXE_LocPN.tbCT.Rows[i]["stt_rec0"];

                            StartUpTrans.DsTrans.Tables[1].Rows.Add(rowDetail);
                        }
                    }

                    // Totals and ton13 are refreshed after a confirmed pick, even when the picker
                    // returned no tables.
                    UpdateTotal();
                    UpdateTonKho();
                }
            }
        }
        #endregion
    }
}
