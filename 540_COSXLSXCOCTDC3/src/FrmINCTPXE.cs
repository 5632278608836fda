/*
 * Drives a WPF voucher-entry form built on two tables. The master table DsTrans.Tables[0] holds
 * one row per voucher, and the detail table Tables[1] holds its lines, which GrdCt shows. The
 * static iRow indexes the current master row, and after each move the code reads that voucher as
 * DefaultView[0] of both tables; the navigation and browse methods skip row 0 whenever other rows
 * exist. V_Moi, V_Sua and _formcopy_Closed enter edit mode with a copy kept in DsVitual, V_Nhan
 * validates through CheckValue, writes both tables, checks the server's findings and posts, and
 * V_Huy restores or deletes from that copy. Grid and field handlers recompute line amounts and
 * call UpdateTotal so master totals follow the lines, all keyed on currActionTask and on the
 * CodeValueBindingObject flags fetched on Loaded.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using JalroTra;
using SmVoucherLib;

namespace COSXLSX.COCTDC3
{
    public partial class FrmINCTPXE : SmVoucherLib.FormTrans
    {
        #region khai bao

        /// <summary>
        /// Index into DsTrans.Tables[0].Rows of the voucher on screen. It is static, so every
        /// instance of this form shares it. Navigation, save and delete move it, and each move is
        /// followed by StartUp.DataFilter with that row's stt_rec.
        /// </summary>
        public static int iRow;

        /// <summary>
        /// Value is true when the voucher's ma_nt equals StartUpTrans.M_ma_nt0, and Text holds the
        /// ma_nt itself; txtTy_gia_GotFocus reads Value to pass focus through the rate box. The
        /// object is fetched from FormMain resources on Loaded and is null before then, which
        /// txtma_nt_PreviewLostFocus checks for.
        /// </summary>
        private CodeValueBindingObject Voucher_Ma_nt0;
        /// <summary>
        /// Edit-mode flag from FormMain resources. The form's IsEditModeProperty is bound one way
        /// to its Value, and the grid and field handlers return early while it is false.
        /// </summary>
        private CodeValueBindingObject IsInEditMode;
        /// <summary>
        /// Mirrors the Chksua_tien check box; IsVisibilityFieldsXamDataGridBySua_Tien copies the
        /// box into it.
        /// </summary>
        private CodeValueBindingObject IsCheckedSua_tien;
        /// <summary>
        /// Toggled rather than set on each rate change in edit, so its Value flips every time the
        /// rate changes.
        /// </summary>
        private CodeValueBindingObject Ty_Gia_ValueChange;
        /// <summary>
        /// True when StartUpTrans.M_LAN is "V"; unlike the other flags it comes from this form's
        /// own resources.
        /// </summary>
        private CodeValueBindingObject Voucher_Lan0;

        /// <summary>
        /// Result of StartUp.CheckData in V_Nhan. Tables[0] holds one row per finding with its code
        /// in column 0, and the PH02 branch also reads Tables[1] to Tables[4].
        /// </summary>
        private DataSet dsCheckData;

        /// <summary>
        /// Copy taken before editing. V_Sua keeps only the current voucher's master and detail
        /// rows, while V_Moi and the copy handler keep the whole DsTrans. V_Huy restores an edited
        /// voucher from its Tables[0].Rows[0] and Tables[1].
        /// </summary>
        public DataSet DsVitual;

        /// <summary>
        /// Row index before a new or copied voucher was appended, so V_Huy can go back to it after
        /// deleting the appended row.
        /// </summary>
        private int iOldRow = 0; // Dung phuc hoi

        private string so_ct_loc_pn = string.Empty;
        #endregion

        #region Constructors

        /// <summary>
        /// Hands the base FormTrans the series, date, ma_nt and number boxes through C_QS,
        /// C_NgayHT, C_Ma_nt and C_So_ct, and takes the startup system object for bindings; data is
        /// loaded only later, in FrmINCTPXE_Loaded.
        /// </summary>
        public FrmINCTPXE()
        {
            InitializeComponent();

            Loaded += FrmINCTPXE_Loaded;   // Su kien nay phai nam sau InitializeComponent()

            BindingSysObj = StartupBase.SysObj;
            C_QS = txtMa_qs;
            C_NgayHT = txtNgay_ct;
            C_Ma_nt = txtma_nt;
            C_So_ct = txtSo_ct;
        }

        #endregion


        #region Event
		/// <summary>
		/// Set false when the chosen txtMa_kh row supplied a dia_chi; txtDia_chi_GotFocus then tabs
		/// past the address box.
		/// </summary>
		bool txtDiaChiFocusable = true;
        /// <summary>
        /// Sets up the form once it is shown: View mode, the opening row, the binding flags, the
        /// edit-mode binding, language and free-code fields on the grid, then the filter to the
        /// opening voucher and the data binding. Any exception is shown in a message box rather
        /// than passed on.
        /// </summary>
        private void FrmINCTPXE_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                currActionTask = SmDefine.ActionTask.View;
                // Opens on the last voucher when any exists beyond row 0, else on row 0.
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 1)
                {
                    iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
                }
                else
                {
                    iRow = 0;
                }

                // Binding
                IsInEditMode = (CodeValueBindingObject)FormMain.FindResource("IsInEditMode");
                // These flags must be fetched before the code below reads them;
                // IsVisibilityFieldsXamDataGrid, for one, writes IsCheckedSua_tien.
                Voucher_Ma_nt0 = (CodeValueBindingObject)FormMain.FindResource("Voucher_Ma_nt0");
                IsCheckedSua_tien = (CodeValueBindingObject)FormMain.FindResource("IsCheckedSua_tien");
                Ty_Gia_ValueChange = (CodeValueBindingObject)FormMain.FindResource("Ty_Gia_ValueChange");
                Voucher_Lan0 = (CodeValueBindingObject)FindResource("Voucher_Lan0");


                // OneWay: the form follows IsInEditMode.Value, but setting IsEditModeProperty on
                // the form writes nothing back.
                var binding = new Binding("Value") { Source = IsInEditMode, Mode = BindingMode.OneWay };
                SetBinding(IsEditModeProperty, binding);

                // The language option also goes to the grid, while Voucher_Lan0 compares
                // StartUpTrans.M_LAN with "V".
                M_LAN = StartupBase.SysObj.GetOption("M_LAN").ToString();
                GrdCt.Lan = M_LAN;
                Voucher_Lan0.Value = StartUpTrans.M_LAN.Equals("V");

                // init common
                SmVoucherLib.FreeCodeFieldLib.InitFreeCodeField(BindingSysObj, GrdCt, StartUpTrans.Ma_ct, 1);

                // Filtering, the status list and binding run only when the master table has rows.
                // After DataFilter the code treats DefaultView[0] of each table as the voucher
                // with row iRow's stt_rec.
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                {
                    StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                    
                    txtStatus.ItemsSource = StartUpTrans.tbStatus.DefaultView;
                    
                    LoadData();
                    
                    IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
                    // Only the text "1" sets the flag; 0, null or any other value leave it false.
                    IsCheckedSua_tien.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString() == "1";
                    Ty_Gia_ValueChange.Value = true;
                }
                // Value compares the first master view row's ma_nt with StartUpTrans.M_ma_nt0
                // exactly, with no trimming.
                Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0);
                TabInfo.SelectedIndex = 0;
                SetFocusToolbar();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Reapplies grid field settings when the master view's list changes. Errors are swallowed,
        /// so an empty view, where DefaultView[0] throws, leaves the grid as it was.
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

        #endregion




        #region New - Edit - Save - Delete
        /// <summary>
        /// Binds the header layout to the master view and the grid to the detail view. Both are the
        /// filtered DefaultViews, so the navigation methods below change only the filter and never
        /// rebind.
        /// </summary>
        private void LoadData()
        {
            // Binding cho Form
            GrdLayout00.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
            GrdCt.DataSource = StartUpTrans.DsTrans.Tables[1].DefaultView;
        }
        /// <summary>
        /// Moves one row forward and stops at the last row, then refilters and refreshes grid
        /// settings and the Voucher_Ma_nt0 flag. Example: with 5 rows and iRow 4 the index stays 4,
        /// and the same voucher is filtered again.
        /// </summary>
        private void V_Next()
        {
            if (iRow < StartUpTrans.DsTrans.Tables[0].Rows.Count - 1)
            {
                iRow++;
            }

            StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());

            // Thiet lap trang thai hien thi cua cac fields

            IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());

            Voucher_Ma_nt0.Value = txtma_nt.Text.Trim() == StartUpTrans.M_ma_nt0;
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
        }

        /// <summary>
        /// Moves one row back but never below 1, so this path never reaches row 0; at iRow 1 the
        /// same voucher is filtered again.
        /// </summary>
        private void V_Previous()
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

        /// <summary>
        /// Goes to row 1, the first navigable voucher, or to row 0 when the table has fewer than
        /// two rows. Example: 1 row gives iRow 0, and 6 rows give iRow 1.
        /// </summary>
        private void V_Top()
        {
            iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count < 2 ? 0 : 1;

            StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());

            IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());

            Voucher_Ma_nt0.Value = txtma_nt.Text.Trim() == StartUpTrans.M_ma_nt0;
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
        }

        /// <summary>
        /// Goes to the last row, the same one Loaded opens on when more than one row exists.
        /// </summary>
        private void V_Bottom()
        {
            iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;

            StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());

            IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());

            Voucher_Ma_nt0.Value = txtma_nt.Text.Trim() == StartUpTrans.M_ma_nt0;
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
           
        }

        /// <summary>
        /// Starts a new voucher by asking DataProvider.NewTrans for an stt_rec; an empty result
        /// does nothing. Otherwise it saves a copy of DsTrans and appends a master row with
        /// defaults from the current voucher or from DmctInfo, plus one blank detail row "001". It
        /// then moves iRow to the new row and enters edit mode. Errors go to ErrorLog.CatchMessage.
        /// </summary>
        private void V_Moi()
        {
            try
            {
                currActionTask = SmDefine.ActionTask.Add;

                string stt_rec = DataProvider.NewTrans(StartupBase.SysObj, StartUpTrans.Ma_ct, StartUpTrans.Ws_Id);

                if (!string.IsNullOrEmpty(stt_rec))
                {
                    // Whole-dataset copy. For Add, V_Huy does not restore from it but deletes the
                    // new voucher instead.
                    DsVitual = StartUpTrans.DsTrans.Copy();

                    txtMa_gd.IsFocus = true;

                    DataRow drMaster = StartUpTrans.DsTrans.Tables[0].NewRow();

                    drMaster["stt_rec"] = stt_rec;
                    drMaster["ma_ct"] = StartUpTrans.Ma_ct;
                    // ma_gd comes from the voucher on screen when real vouchers exist, otherwise
                    // from DmctInfo; a Rows.Count of 1 means only row 0 is present.
                    drMaster["ma_gd"] = StartUpTrans.DsTrans.Tables[0].Rows.Count > 1 
                                            ? StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_gd"].ToString() 
                                            : StartUpTrans.DmctInfo["ma_gd"].ToString();

                    if (txtNgay_ct.Value == null)
                    {
                        drMaster["ngay_ct"] = DateTime.Now.Date;
                    }
                    // This if/else assigns ngay_ct in every case: the entered date when
                    // CheckValidNgayKs accepts it, otherwise today's date.
                    if (LorlaNor.SysFunc.CheckValidNgayKs(StartupBase.SysObj, txtNgay_ct.dValue))
                    {
                        drMaster["ngay_ct"] = txtNgay_ct.dValue.Date;
                    }
                    else
                    {
                        drMaster["ngay_ct"] = DateTime.Now.Date;
                    }

                    if (StartUpTrans.DsTrans.Tables[0].Rows.Count == 1) //không có dòng nào
                    {

                        // With no voucher to take from, ma_nt comes from DmctInfo, and GetDMQS
                        // picks a series for the date and user with no preferred ma_qs.
                        drMaster["ma_nt"] = StartUpTrans.DmctInfo["ma_nt"];
                        drMaster["ma_qs"] = GetDMQS(BindingSysObj, StartUpTrans.Ma_ct, Convert.ToDateTime(drMaster["ngay_ct"]), StartUpTrans.M_User_Id);
                    }
                    else
                    {
                        // Otherwise ma_nt comes from row iRow, and that row's trimmed ma_qs is
                        // passed to GetDMQS as the preferred series.
                        drMaster["ma_nt"] = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_nt"];
                        drMaster["ma_qs"] = GetDMQS(BindingSysObj, StartUpTrans.Ma_ct, Convert.ToDateTime(drMaster["ngay_ct"]), StartUpTrans.M_User_Id, StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_qs"].ToString().Trim());
                    }

                    // ty_giaf is 1 when ma_nt matches M_ma_nt0 with both trimmed; otherwise it is
                    // the rate StartUp.GetRates gives for that ma_nt on the voucher date.
                    if (drMaster["ma_nt"].ToString().Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                    {
                        drMaster["ty_giaf"] = 1;
                    }
                    else
                    {
                        drMaster["ty_giaf"] = StartUp.GetRates(drMaster["ma_nt"].ToString().Trim(), Convert.ToDateTime(drMaster["ngay_ct"]).Date);
                    }
                    // status starts at DmctInfo's ma_post, and the sua_tien, px_gia_dd and money
                    // totals start at zero.
                    drMaster["status"] = StartUpTrans.DmctInfo["ma_post"];
                    drMaster["sua_tien"] = 0;
                    drMaster["px_gia_dd"] = 0;
                    drMaster["t_tien"] = 0;
                    drMaster["t_tien_nt"] = 0;

                    // A single detail row numbered "001" gives the grid a line to type into, and
                    // NewRowCt continues the numbering from it.
                    DataRow drCt0 = StartUpTrans.DsTrans.Tables[1].NewRow();
                    drCt0["stt_rec"] = stt_rec;
                    drCt0["stt_rec0"] = "001";
                    drCt0["ma_ct"] = StartUpTrans.Ma_ct;
                    // The detail date uses txtNgay_ct whenever it has a value, without the
                    // CheckValidNgayKs test applied to the master date.
                    drCt0["ngay_ct"] = (txtNgay_ct.Value == null) ? DateTime.Now.Date : txtNgay_ct.dValue.Date;

                    drCt0["gia_nt"] = 0;
                    drCt0["tien_nt"] = 0;
                    drCt0["gia"] = 0;
                    drCt0["tien"] = 0;
                    drCt0["ton13"] = 0;

                    // Rows join the tables only after every field is set, master first and then
                    // detail.
                    StartUpTrans.DsTrans.Tables[0].Rows.Add(drMaster);
                    StartUpTrans.DsTrans.Tables[1].Rows.Add(drCt0);


                    // iOldRow keeps the previous position for V_Huy; iRow then points at the
                    // appended row, which is last.
                    iOldRow = iRow;
                    iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;

                    StartUp.DataFilter(stt_rec);

                    // In Add mode this skips UpdateTonKho, so the zero ton13 set above stays.
                    IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());

                    IsInEditMode.Value = true;

                    TabInfo.SelectedIndex = 0;

                    txtMa_gd.IsFocus = true;
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
		}

        private void V_Sua()
        {
            if (StartUpTrans.DsTrans.Tables[0].Rows.Count == 0)
            {
                ExMessageBox.Show(1330, StartupBase.SysObj, "Không có dữ liệu!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            txtMa_gd.IsFocus = true;

            currActionTask = SmDefine.ActionTask.Edit;

            // The copy is built from the filtered views with ToTable, so it holds only this
            // voucher's master row at index 0 and its own lines; V_Huy restores from exactly
            // those.
            DsVitual = new DataSet();
            DsVitual.Tables.Add(StartUpTrans.DsTrans.Tables[0].DefaultView.ToTable());
            DsVitual.Tables.Add(StartUpTrans.DsTrans.Tables[1].DefaultView.ToTable());

            // Refreshes ton13 on the lines before editing begins; it also commits every pending
            // detail change.
            UpdateTonKho();

            IsVisibilityFieldsXamDataGridBySua_Tien();

            TabInfo.SelectedIndex = 0;

            IsInEditMode.Value = true;

            Voucher_Ma_nt0.Value = txtma_nt.Text.Trim() == StartUpTrans.M_ma_nt0;

            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();

        }

        /// <summary>
        /// Refuses to copy when the voucher on screen has a blank stt_rec. Otherwise it enters Copy
        /// mode and opens FrmCopy modally, and the Closed handler does the copying.
        /// </summary>
        private void V_Copy()
        {
            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim()))
            {
                return;
            }

            currActionTask = SmDefine.ActionTask.Copy;

            var viewCopy = new FrmCopy();
            viewCopy.Closed += _formcopy_Closed;
            viewCopy.ShowDialog();
        }

        /// <summary>
        /// Runs when FrmCopy closes and copies only when its isCopy is true. The new master row
        /// takes every value of row iRow, then gets the new stt_rec, FrmCopy.ngay_ct as its date,
        /// the initial status, a series from GetDMQS and a fresh so_ct. The source voucher's lines
        /// are duplicated under the new stt_rec, and the form moves to the copy in edit mode.
        /// </summary>
        private void _formcopy_Closed(object sender, EventArgs e)
        {
            if (((FrmCopy)sender).isCopy)
            {
                string stt_rec = DataProvider.NewTrans(StartupBase.SysObj, StartUpTrans.Ma_ct, StartUpTrans.Ws_Id);
                if (!string.IsNullOrEmpty(stt_rec))
                {
                    DsVitual = StartUpTrans.DsTrans.Copy();

                    // Focus is queued at Background priority, so it runs after the work already
                    // queued for the closing dialog.
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                                           new Action(() => { txtMa_gd.IsFocus = true; }));

                    DataRow drMasterNew = StartUpTrans.DsTrans.Tables[0].NewRow();
                    // ItemArray carries over every column, including status and totals, so the
                    // fields set below are the ones that must differ from the source.
                    drMasterNew.ItemArray = StartUpTrans.DsTrans.Tables[0].Rows[iRow].ItemArray;

                    drMasterNew["stt_rec"] = stt_rec;
                    drMasterNew["ngay_ct"] = FrmCopy.ngay_ct;

                    drMasterNew["status"] = StartUpTrans.DmctInfo["ma_post"];

                    // ngay_lct follows the new date only when the M_ngay_lct option is "0";
                    // otherwise the source's ngay_lct stays.
                    if (StartUpTrans.M_ngay_lct.Equals("0"))
                    {
                        drMasterNew["ngay_lct"] = FrmCopy.ngay_ct;
                    }

                    // The source's trimmed ma_qs is offered to GetDMQS as the preferred series. A
                    // blank result leaves so_ct blank; otherwise GetNewSoct supplies it, and
                    // so_cttmp mirrors it so txtMa_qs_PreviewLostFocus can reuse it.
                    drMasterNew["ma_qs"] = GetDMQS(BindingSysObj, StartUpTrans.Ma_ct, Convert.ToDateTime(drMasterNew["ngay_ct"]), StartUpTrans.M_User_Id, drMasterNew["ma_qs"].ToString().Trim());
                    if (drMasterNew["ma_qs"].ToString().Trim() != "")
                        drMasterNew["so_ct"] = GetNewSoct(StartupBase.SysObj, drMasterNew["ma_qs"].ToString());
                    else
                        drMasterNew["so_ct"] = "";
                    drMasterNew["so_cttmp"] = drMasterNew["so_ct"];

                    StartUpTrans.DsTrans.Tables[0].Rows.Add(drMasterNew);

                    // Copy chi tiet
                    if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)    //co it nhat 1 detail row
                    {
                        // This runs before DataFilter(stt_rec) below, while DefaultView[0] still
                        // gives the source voucher, so the source's lines are the ones selected.
                        var drs = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"] + "'");
                        foreach (DataRow dr in drs)
                        {
                            DataRow drDetailNew = StartUpTrans.DsTrans.Tables[1].NewRow();
                            // Each line keeps its stt_rec0 and values, and only stt_rec changes.
                            drDetailNew.ItemArray = dr.ItemArray;
                            drDetailNew["stt_rec"] = stt_rec;
                            StartUpTrans.DsTrans.Tables[1].Rows.Add(drDetailNew);
                        }
                    }

                    // Same positioning as V_Moi: the copy is the last row, and iOldRow lets V_Huy
                    // return.
                    iOldRow = iRow;
                    iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
                    StartUp.DataFilter(stt_rec);

                    IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
                    
                    IsInEditMode.Value = true;
                    TabInfo.SelectedIndex = 0;

                }
            }
        }

        private void V_In()
        {
			// Refreshes StartUp's ma_nt data before FrmIn opens modally.
			StartUp.GetDmnt();
            var viewin = new FrmIn();
            viewin.ShowDialog();
        }

        /// <summary>
        /// Saves the voucher on screen once CheckValue passes. It may first adjust one line's tien
        /// so the lines add up to the converted total, then stamps and writes the master and detail
        /// rows and inspects StartUp.CheckData's findings. Unless a finding blocks, it posts,
        /// refreshes ton13, moves the saved row to the index GetiRow returns and goes back to View
        /// mode. With IsSequenceSave set, the adjustment, stamping, status reset, findings check
        /// and mode change are all skipped.
        /// </summary>
        private void V_Nhan()
        {
            try
            {

                if (CheckValue())
                {
                    

                    if (!IsSequenceSave)
                    {
                        decimal ty_gia = txtTy_gia.nValue;
                        decimal iFocusCheck = 0;
                        // Counts this voucher's lines where tien_nt is 0 but tien is not. When
                        // every line in the detail view is such a line, no adjustment is made.
                        var count = StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(b => b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() && b.Field<decimal?>("tien_nt") == 0 && b.Field<decimal?>("tien") != 0).Count();
                        Decimal.TryParse(count.ToString(), out iFocusCheck);
                        if (ty_gia != 0)
                        {

                            if (!Chksua_tien.IsChecked.Value && StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0 && iFocusCheck < StartUpTrans.DsTrans.Tables[1].DefaultView.Count)
                            {
                                decimal t_tien_nt = LorlaNor.SysFunc.Round(ty_gia * txtt_tien_nt.nValue, Convert.ToInt16(StartUpTrans.M_ROUND));
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien"] = t_tien_nt;

                                decimal tien_all = 0;
                                var SumCount = StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(b => b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).Sum(x => x.Field<decimal?>("tien"));
                                if (SumCount.HasValue)
                                    decimal.TryParse(SumCount.ToString(), out tien_all);

                                // Grid records are walked in display order, and the break means
                                // only one line changes.
                                for (int i = 0; i < GrdCt.Records.Count; i++)
                                {
                                    var record = GrdCt.Records[i] as DataRecord;
                                    var tien_nt = 0m;
                                    var tienm = 0m;

                                    decimal.TryParse(record.Cells["tien_nt"].Value.ToString(), out tien_nt);
                                    decimal.TryParse(record.Cells["tien"].Value.ToString(), out tienm);

                                    if (tien_nt != 0 || tienm == 0)
                                    {
                                        record.Cells["tien"].Value = tienm + (t_tien_nt - tien_all);
                                        break;

                                    }
                                }
                            }
                            
                        }
                    }


                    // Ct gets the detail schema and a copy of each line in the view. Unless
                    // IsSequenceSave is set, the live rows are stamped first with ma_ct and the
                    // master's so_ct and ngay_ct, so the copy and the grid agree.
                    DataTable Ct = new DataTable();
                    Ct = StartUpTrans.DsTrans.Tables[1].Clone();

                    foreach (DataRowView drCt in StartUpTrans.DsTrans.Tables[1].DefaultView)
                    {
                        if (!IsSequenceSave)
                        {
                            drCt.Row["ma_ct"] = StartUpTrans.Ma_ct;
                            drCt.Row["so_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"];
                            drCt.Row["ngay_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
                        }
                        Ct.Rows.Add(drCt.Row.ItemArray);
                    }


                    // Ma holds a copy of the master row alone, with sysflag "T" and, for a normal
                    // save, status 0. It is written with stt_rec as key, and "stt_rec;row_id" is
                    // passed to UpdateDataTable as given.
                    DataTable Ma = new DataTable();
                    Ma = StartUpTrans.DsTrans.Tables[0].Clone();
                    Ma.Rows.Add(StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row.ItemArray);
                    Ma.Rows[0]["sysflag"] = "T";
                    if (!IsSequenceSave)
                    {
                        Ma.Rows[0]["status"] = 0;
                    }
                    DataProvider.UpdateDataTable(StartupBase.SysObj, StartUpTrans.DmctInfo["m_phdbf"].ToString(), "stt_rec", Ma, "stt_rec;row_id");

                    // The detail write follows the master write. When UpdateCtTable reports
                    // failure, a message shows and the method returns with the form still in edit
                    // mode, so saving can be tried again.
                    if (!DataProvider.UpdateCtTable(StartupBase.SysObj,
                                               StartUpTrans.DmctInfo["m_ctdbf"].ToString(), Ct, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()))
                    {
                        ExMessageBox.Show(1335, StartupBase.SysObj, "Lưu không thành công, kiểm tra lại dữ liệu!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }

                    // A true issave means a finding blocks the rest of the save; it starts false
                    // on every call.
                    bool issave = false;

                    if (!IsSequenceSave && !issave)
                    {
                        // CheckData is called after both writes. Each row of its first table is
                        // one finding, with the code in column 0.
                        dsCheckData = StartUp.CheckData();
                        dsCheckData.Tables[0].AcceptChanges();
                        if (dsCheckData.Tables.Count > 0)
                        {
                            foreach (DataRowView dr in dsCheckData.Tables[0].DefaultView)
                            {
                                // PH01 depends on M_trung_so. With "1" the user is asked, and any
                                // answer other than No continues the save; with No, or always with
                                // "2", focus goes to so_ct and the method returns before posting.
                                // Any other option value lets the save go on.
                                if (dr[0].ToString().Equals("PH01"))
                                {
                                    if (StartUpTrans.M_trung_so.Equals("1"))
                                    {
                                        if (ExMessageBox.Show(1340, StartupBase.SysObj, "Có chứng từ trùng số. Số cuối cùng là: [" + GetLastSoct(StartupBase.SysObj, txtMa_qs.Text).Trim() + "]. Có lưu chứng từ này không?", "Xac nhan nhap lieu", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.No)
                                            continue;

                                        txtSo_ct.SelectAll();
                                        txtSo_ct.Focus();
                                        issave = true;
                                        dsCheckData.Tables[0].Rows.Remove(dr.Row);
                                        return;
                                    }
                                    if (StartUpTrans.M_trung_so.Equals("2"))
                                    {
                                        ExMessageBox.Show(1345, StartupBase.SysObj, "Số chứng từ đã tồn tại!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        txtSo_ct.SelectAll();
                                        txtSo_ct.Focus();
                                        issave = true;
                                        dsCheckData.Tables[0].Rows.Remove(dr.Row);
                                        return;
                                    }
                                }
                                else if (dr[0].ToString().Equals("PH02"))
                                {
                                    // PH02 is checked only outside Edit mode and only when
                                    // CheckData returned more than one table. The value in
                                    // Tables[1] picks the outcome: 1 refocuses the date, 2 the
                                    // series, and 3 shows the ten_tthd reason from Tables[4] and
                                    // fetches a new so_ct. Other values do not block.
                                    if (!issave && currActionTask != SmDefine.ActionTask.Edit && dsCheckData.Tables.Count > 1)
                                    {
                                        int ngay_bat_dau = Convert.ToInt32(dsCheckData.Tables[1].Rows[0][0]);
                                        string phuongAnHienThi = dsCheckData.Tables[2].Rows[0][0].ToString().Trim();
                                        int allowCheckSoct = Convert.ToInt32(dsCheckData.Tables[3].Rows[0][0]);
                                        if (ngay_bat_dau == 1)
                                        {
                                            ExMessageBox.Show(1350, SysO, "Ngày bắt đầu sử dụng ký hiệu hóa đơn không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            txtNgay_ct.Focus();
                                            issave = true;
                                        }
                                        else if (ngay_bat_dau == 2)
                                        {
                                            ExMessageBox.Show(1355, SysO, "Quyền sử dụng ký hiệu hóa đơn không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                                            txtMa_qs.IsFocus = true;
                                            issave = true;
                                        }
                                        else if (ngay_bat_dau == 3)
                                        {
                                            string lydo = dsCheckData.Tables[4].Rows[0]["ten_tthd"].ToString().Trim().ToLower();
                                            ExMessageBox.Show(1360, SysO, "Số hóa đơn của ký hiệu [" + txtMa_qs.Text.Trim() + "] đã [" + lydo + "]!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                                            txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, txtMa_qs.Text);
                                            issave = true;
                                        }
                                    }
                                    dsCheckData.Tables[0].Rows.Remove(dr.Row);
                                }
                                else if (dr[0].ToString().Equals("PH03"))
                                {
                                    // PH03 replaces so_ct with a fresh number and blocks posting
                                    // but does not return, so later findings still show.
                                    ExMessageBox.Show(1365, StartupBase.SysObj, "Số hóa đơn không liên tục!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    issave = true;
                                    txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, txtMa_qs.Text);
                                    dsCheckData.Tables[0].Rows.Remove(dr.Row);
                                }
                                else if (dr[0].ToString().Equals("CT01"))
                                {
                                    // CT01 and CT02 carry a grid record index in column 1. Focus
                                    // moves to that record's tk_vt or ma_nx_i cell, and the method
                                    // returns.
                                    int i = Convert.ToInt16(dr[1]);
                                    ExMessageBox.Show(1370, StartupBase.SysObj, "Tk nợ là tk tổng hợp, không lưu được!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    issave = true;
                                    GrdCt.ActiveCell = (GrdCt.Records[i] as DataRecord).Cells["tk_vt"];
                                    GrdCt.Focus();
                                    dsCheckData.Tables[0].Rows.Remove(dr.Row);
                                    return;
                                }
                                else if (dr[0].ToString().Equals("CT02"))
                                {
                                    int i = Convert.ToInt16(dr[1]);
                                    ExMessageBox.Show(1375, StartupBase.SysObj, "Tk có là tk tổng hợp, không lưu được!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    issave = true;
                                    GrdCt.ActiveCell = (GrdCt.Records[i] as DataRecord).Cells["ma_nx_i"];
                                    GrdCt.Focus();
                                    dsCheckData.Tables[0].Rows.Remove(dr.Row);
                                    return;
                                }
                            }
                        }

                    }

                    // Reached only when no finding blocked. The detail stt_rec is kept before
                    // Post, so the queued refresh below can tell whether another voucher is on
                    // screen by then.
                    if (!issave)
                    {
                        string _stt_rec1 = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString();
                        // Luu ghi so
                        Post();
                        if (!IsSequenceSave)
                        {
                            // Queued at Normal priority, this second ton13 refresh runs after the
                            // current handlers finish, and only if the detail view still shows the
                            // saved voucher.
                            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                                           new Action(() =>
                                           {
                                               if (StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString().Equals(_stt_rec1))
                                               {
                                                   UpdateTonKho();
                                               }

                                           }));
                        }

                        if (!IsSequenceSave)
                        {
                            UpdateTonKho();
                            // GetiRow gets the master table and the saved stt_rec and returns an
                            // index i. When i differs from iRow, the row is copied in at i and the
                            // old row removed; inserting at i+1 when moving down allows for the
                            // old row still sitting above. Example: iRow 2 and i 5 insert at 6,
                            // and removing row 2 leaves the copy at 5. With iRow 5 and i 2 the
                            // copy goes in at 2, and the old row, pushed to 6, is removed.
                            int i = GetiRow(StartUpTrans.DsTrans.Tables[0], StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString());
                            if (iRow != i)
                            {
                                //Copy dòng đã sửa sang chèn vào đúng vị trí
                                DataRow dr_add = StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row;
                                DataRow dataRow = StartUpTrans.DsTrans.Tables[0].NewRow();
                                dataRow.ItemArray = dr_add.ItemArray;

                                //Add vào vị trí mới
                                if (iRow > i)
                                {
                                    //dưới - lên
                                    StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(dataRow, i);
                                }
                                else
                                {
                                    //trên - xuống
                                    StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(dataRow, i + 1);
                                }
                                // Changes are accepted after the insert and again after the
                                // removal, so the moved row ends Unchanged and is not treated as
                                // an added row.
                                StartUpTrans.DsTrans.Tables[0].AcceptChanges();
                                //xóa dòng cũ
                                StartUpTrans.DsTrans.Tables[0].Rows.Remove(dr_add);
                                StartUpTrans.DsTrans.Tables[0].AcceptChanges();
                                iRow = i;
                            }
                            so_ct_loc_pn = string.Empty; //Chỉ cần lưu 1 lần để kiểm tra chung.
                            IsInEditMode.Value = false;
                            currActionTask = SmDefine.ActionTask.View;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }

        }


        /// <summary>
        /// Posts the saved voucher by running the COSXLSX-COCTDC3-Post procedure with the voucher's
        /// stt_rec as an 11-character char parameter. It returns 1 whatever the procedure does, and
        /// exceptions from ExcuteNonQuery reach the caller.
        /// </summary>
        public int Post()
        {
            //Thực hiện lưu vào sổ
            var cmd = new System.Data.SqlClient.SqlCommand("exec [dbo].[COSXLSX-COCTDC3-Post] @stt_rec");
            cmd.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];

            StartupBase.SysObj.ExcuteNonQuery(cmd);
            return 1;
        }

        /// <summary>
        /// Checks the voucher before saving, but only for a normal save in edit mode; otherwise it
        /// returns true. The header checks form an else-if chain, so only the first failure shows a
        /// message, though the line checks below still run. A line missing ma_vt, tk_vt or ma_nx_i
        /// stops the check at once with no message: focus goes to that cell and an F2 keystroke is
        /// sent.
        /// </summary>
        private bool CheckValue()
        {
            bool result = true;
            if (!IsSequenceSave) //chi check khi ko phai la auto save
                if (IsInEditMode.Value)
                {
                    // Ends the grid's cell edit and accepts it, so the detail view read below
                    // includes the value being typed.
                    GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);


                    //Kiemt tra lai Lostfocus
                    if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
                    {
                        // When focus is in a TextBoxAutoComplete with a parent control, the
                        // parent's CheckLostFocus runs first, and a false result stops the save
                        // with no message of its own.
                        var txt = Keyboard.FocusedElement as TextBoxAutoComplete;
                        if (txt.ParentControl != null)
                            if (!txt.ParentControl.CheckLostFocus())
                                return false;
                    }

                    // An unset date reads as default(DateTime) and is reported before the range
                    // check.
                    if (txtNgay_ct.dValue == default(DateTime))
                    {
                        ExMessageBox.Show(1380, StartupBase.SysObj, "Chưa vào ngày hạch toán!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtNgay_ct.Focus();
                        result = false;
                    }
                    else if (StartUp.M_NGAY_BAT_DAU != null && (!txtNgay_ct.IsValueValid || txtNgay_ct.dValue < StartUp.M_NGAY_BAT_DAU || txtNgay_ct.dValue > StartUp.M_NGAY_KET_THUC))
                    {
                        // This branch applies only when StartUp.M_NGAY_BAT_DAU is set. It rejects
                        // a date the box marks invalid or one outside M_NGAY_BAT_DAU to
                        // M_NGAY_KET_THUC; both ends count as valid.
                        ExMessageBox.Show(1024, StartupBase.SysObj, "Ngày hạch toán không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        result = false;
                        txtNgay_ct.Focus();
                    }
                    else if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs"].ToString()))
                    {
                        ExMessageBox.Show(1385, StartupBase.SysObj, "Chưa vào ký hiệu!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        result = false;
                        txtMa_qs.IsFocus = true;
                    }

                    else if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count == 0)
                    {
                        // With no lines, NewRowCt adds a fresh one and the cursor goes to its
                        // ma_vt cell.
                        ExMessageBox.Show(1390, StartupBase.SysObj, "Chưa vào chi tiết vật tư, không lưu được!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        result = false;
                        NewRowCt();
                        GrdCt.ActiveCell = (GrdCt.Records[0] as DataRecord).Cells["ma_vt"];
                        GrdCt.Focus();
                    }
                    // i counts the view rows and indexes GrdCt.Records, pairing each row with the
                    // grid record at the same position.
                    if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                    {
                        int i = 0;
                        foreach (DataRowView drw in StartUpTrans.DsTrans.Tables[1].DefaultView)
                        {
                            if (string.IsNullOrEmpty(drw.Row["ma_vt"].ToString().Trim()))
                            {
                                GrdCt.ActiveCell = (GrdCt.Records[i] as DataRecord).Cells["ma_vt"];
                                GrdCt.Focus();

                                LorlaNor.WinAPISenkey.SenKey(ModifierKeys.None, Key.F2);
                                return false;
                            }
                            if (string.IsNullOrEmpty(drw.Row["tk_vt"].ToString().Trim()))
                            {
                                GrdCt.ActiveCell = (GrdCt.Records[i] as DataRecord).Cells["tk_vt"];
                                GrdCt.Focus();

                                LorlaNor.WinAPISenkey.SenKey(ModifierKeys.None, Key.F2);
                                return false;
                            }
                            if (string.IsNullOrEmpty(drw.Row["ma_nx_i"].ToString().Trim()))
                            {
                                GrdCt.ActiveCell = (GrdCt.Records[i] as DataRecord).Cells["ma_nx_i"];
                                GrdCt.Focus();

                                LorlaNor.WinAPISenkey.SenKey(ModifierKeys.None, Key.F2);
                                return false;
                            }
                            i++;
                        }
                        // so_ct is reported only when every earlier check passed, so each attempt
                        // shows at most one message from these checks.
                        if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"].ToString()))
                        {
                            if (result)
                            {
                                ExMessageBox.Show(1395, StartupBase.SysObj, "Chưa vào số chứng từ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                result = false;
                                txtSo_ct.Focus();
                            }
                        }
                    }
                }
            return result;
        }

        /// <summary>
        /// Parses obj's text as a decimal, or defaultvalue's text when obj is null.
        /// Decimal.TryParse writes 0 to its out value on failure, so text that fails to parse gives
        /// 0 rather than defaultvalue: ParseDecimal("x", 5) is 0, while ParseDecimal(null, 5) is 5.
        /// </summary>
        public static decimal ParseDecimal(object obj, decimal defaultvalue)
        {
            decimal dec = defaultvalue;
            Decimal.TryParse(obj != null ? obj.ToString() : defaultvalue.ToString(), out dec);
            return dec;
        }

        ///<summary>
        /// Cmd_Update TonKho 
        /// </summary>
        private void UpdateTonKho()
        {
            // Fills ton13 on each line in the detail view. When StartUp.M_TON_KHO13 is "1" the
            // value comes from GetTon13 with the line's ma_kho_i and ma_vt; otherwise it is
            // DBNull.
            for (int i = 0; i < StartUpTrans.DsTrans.Tables[1].DefaultView.Count; i++)
            {
                if (StartUp.M_TON_KHO13 == "1")
                {
                    decimal ton13;
                    ton13 = InvtLib.InFuncLib.GetTon13(
                        StartupBase.SysObj,
                        StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ma_kho_i"].ToString(),
                        StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ma_vt"].ToString());
                    StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ton13"] = ton13;
                }
                else
                {
                    StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ton13"] = DBNull.Value;
                }


            }
            // AcceptChanges commits every pending change in the whole detail table, not just
            // ton13. Later GetChanges calls, such as the deleted-row test in GrdCt_EditModeEnded,
            // then see nothing from before this point.
            StartUpTrans.DsTrans.Tables[1].AcceptChanges();
        }

        #endregion


        #region Tim & Huy & Xoa

        /// <summary>
        /// Opens FrmTim modally in View mode with StartUpTrans.filterId and filterView. Its Closed
        /// handler refreshes grid settings for whichever voucher the master view then shows, and
        /// errors are logged.
        /// </summary>
        private void V_Tim()
        {
            try
            {
                currActionTask = SmDefine.ActionTask.View;

                FrmTim frm = new FrmTim(StartupBase.SysObj, StartUpTrans.filterId, StartUpTrans.filterView);
                LorlaNor.SysFunc.LoadIcon(frm);

                frm.Closed += _FrmTim3_Closed;
                frm.ShowDialog();
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        private void _FrmTim3_Closed(object sender, EventArgs e)
        {
            
            IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
        }

        /// <summary>
        /// Opens a browse window over every voucher except row 0, then jumps to the one left
        /// active. The form and grid layout names come from CommandInfo's Vbrowse2 or Ebrowse2
        /// according to the language, split on '|': a value "A|B" gives form "A" and grid "B".
        /// </summary>
        private void V_Xem()
        {
            //tao form tra cứu
            currActionTask = SmDefine.ActionTask.View;

            string form = "";
            string grid = "";

            if (StartUpTrans.M_LAN == "V")
            {
                form = StartUpTrans.CommandInfo["Vbrowse2"].ToString().Split('|')[0];
                grid = StartUpTrans.CommandInfo["Vbrowse2"].ToString().Split('|')[1];
            }
            else
            {
                form = StartUpTrans.CommandInfo["Ebrowse2"].ToString().Split('|')[0];
                grid = StartUpTrans.CommandInfo["Ebrowse2"].ToString().Split('|')[1];
            }

            // Row 0 is dropped from a copy, not from DsTrans, so browse index i matches master row
            // i+1.
            DataTable dtview = StartUpTrans.DsTrans.Tables[0].Copy();
            dtview.Rows.RemoveAt(0);

            var frmtraCuu = new SmVoucherLib.FormView(StartupBase.SysObj, dtview.DefaultView, StartUpTrans.DsTrans.Tables[1].DefaultView, form, grid, "stt_rec");
            frmtraCuu.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? StartUpTrans.CommandInfo["bar"].ToString() : StartUpTrans.CommandInfo["bar2"].ToString());
            frmtraCuu.ListFieldSum = "t_tien_nt;t_tien";
            SmVoucherLib.FreeCodeFieldLib.InitFreeCodeField(StartupBase.SysObj, frmtraCuu.frmBrw.oBrowseCt, StartUpTrans.Ma_ct, 1);

            frmtraCuu.frmBrw.LanguageID = "COSXLSX.COCTDC3_6";

            frmtraCuu.ShowDialog();

            if (frmtraCuu.DataGrid.ActiveRecord != null)
            {
                int i = (frmtraCuu.DataGrid.ActiveRecord as DataRecord).DataItemIndex;
                if (i >= 0)
                {
                    // Adding 1 undoes the removal of row 0. The views are filtered directly on
                    // stt_rec here rather than through StartUp.DataFilter.
                    iRow = i + 1;
                    string stt_rec = ((DataView)frmtraCuu.DataGrid.DataSource)[i]["stt_rec"].ToString();
                    StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                    StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";

                    IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
                    

                }
            }
        }

        /// <summary>
        /// Cancels the current work and leaves edit mode. For Edit it removes the voucher's lines
        /// and restores its master row and lines from DsVitual. For Add or Copy it deletes the new
        /// voucher through V_Xoa and goes back to iOldRow. Any other mode only resets state, and
        /// every path ends with currActionTask None.
        /// </summary>
        private void V_Huy()
        {
            IsInEditMode.Value = false;
            switch (currActionTask)
            {
                case SmDefine.ActionTask.Edit:
                    string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();

                    if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                    {
                        // All lines for this stt_rec, including ones added while editing, are
                        // removed, so only the saved copy's lines come back through Merge.
                        var drs = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + stt_rec + "'");
                        foreach (DataRow dataRow in drs)
                        {
                            StartUpTrans.DsTrans.Tables[1].Rows.Remove(dataRow);
                        }
                    }

                    // Rows[0] of the copy is this voucher, because V_Sua built it from the
                    // filtered view.
                    StartUpTrans.DsTrans.Tables[0].Rows[iRow].ItemArray = DsVitual.Tables[0].Rows[0].ItemArray;
                    StartUpTrans.DsTrans.Tables[1].Merge(DsVitual.Tables[1]);

                    IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
                    
                    break;
                case SmDefine.ActionTask.Add:
                case SmDefine.ActionTask.Copy:
                    // currActionTask is still Add or Copy here, so V_Xoa passes it on to
                    // StartUp.DeleteVoucher instead of switching to Delete.
                    V_Xoa();
                    if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                    {
                        iRow = iOldRow;
                        StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                    }


                    break;
            }
            so_ct_loc_pn = String.Empty;
            currActionTask = SmDefine.ActionTask.None;
        }

        /// <summary>
        /// Deletes the voucher on screen through StartUp.DeleteVoucher, then removes its master row
        /// at iRow and its lines from DsTrans and shows a neighbouring row. A blank stt_rec makes
        /// it return at once. Called from the toolbar it runs as Delete; from V_Huy it keeps the
        /// Add or Copy mode.
        /// </summary>
        private void V_Xoa()
        {
            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim())) return;

            if (currActionTask == SmDefine.ActionTask.None || currActionTask == SmDefine.ActionTask.View)
                currActionTask = SmDefine.ActionTask.Delete;

            try
            {
                //lưu luôn khi xóa
                string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                StartUp.DeleteVoucher(stt_rec, txtMa_qs.Text, currActionTask);

                // Both views point at row 0's stt_rec before the removal, so the views stay on an
                // existing row while row iRow is removed.
                StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"] + "'";
                StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"] + "'";

                StartUpTrans.DsTrans.Tables[0].Rows.RemoveAt(iRow);

                if (StartUpTrans.DsTrans.Tables[1].Rows.Count > 0)
                {
                    var cts = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + stt_rec + "'");
                    foreach (DataRow ct in cts)
                    {
                        StartUpTrans.DsTrans.Tables[1].Rows.Remove(ct);
                    }
                }

                // When rows remain, iRow drops by one only if it now points past the end. Example:
                // with 5 rows, deleting iRow 4 leaves 4 rows, so iRow becomes 3; deleting iRow 2
                // keeps 2, which is now the next voucher.
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                {
                    //neu xoa dong cuoi
                    iRow = ((iRow > StartUpTrans.DsTrans.Tables[0].Rows.Count - 1) ? (iRow - 1) : iRow);
                    StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                }



            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }

            // The mode resets to None after a delete, even after a logged error, because the catch
            // does not return.
            currActionTask = SmDefine.ActionTask.None;
        }

        #endregion

        #region Update lieu
        /// <summary>
        /// Refreshes state after the voucher on screen changes: ton13 unless in Add mode, then
        /// ChangeLanguage on the grid, then the sua_tien flag. Load, navigation, browse, cancel and
        /// dialog-close paths all call it.
        /// </summary>
        private void IsVisibilityFieldsXamDataGrid(string ma_nt)
        {
            if (currActionTask != SmDefine.ActionTask.Add)
            {
                UpdateTonKho();
            }

            IsVisibilityFieldsXamDataGridByMa_NT(ma_nt);

            IsVisibilityFieldsXamDataGridBySua_Tien();
        }

        private void IsVisibilityFieldsXamDataGridByMa_NT(string ma_nt)
        {
            ChangeLanguage();
        }

        /// <summary>
        /// Copies Chksua_tien's checked state into IsCheckedSua_tien.
        /// </summary>
        private void IsVisibilityFieldsXamDataGridBySua_Tien()
        {

            IsCheckedSua_tien.Value = Chksua_tien.IsChecked.Value;
        }


        #endregion

        #region Control
        /// <summary>
        /// Runs when the ma_nt box loses focus with a changed value that has a lookup row. It
        /// copies loai_tg from that row, updates Voucher_Ma_nt0, sets the rate to 1 for M_ma_nt0 or
        /// to GetRates for the chosen ma_nt on the voucher date, and recomputes line prices. The
        /// null check skips calls that arrive before Loaded has fetched the flags.
        /// </summary>
        private void txtma_nt_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (Voucher_Ma_nt0 == null) return;

            if (txtma_nt.IsDataChanged && txtma_nt.RowResult != null)
            {
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["loai_tg"] = txtma_nt.RowResult["loai_tg"];
                Voucher_Ma_nt0.Value = txtma_nt.Text.Trim() == StartUpTrans.M_ma_nt0;
                Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                IsVisibilityFieldsXamDataGridByMa_NT(txtma_nt.Text.Trim());

                //cap nhat ty giá
                if (txtma_nt.Text == StartUpTrans.M_ma_nt0.Trim())
                {
                    txtTy_gia.Value = 1;
                }
                else
                {

                    txtTy_gia.Value = StartUp.GetRates(txtma_nt.RowResult["ma_nt"].ToString().Trim(),Convert.ToDateTime(txtNgay_ct.Value).Date);
                }
                CalculateTyGia();
            }
        }

        /// <summary>
        /// Recomputes the lines when the rate box loses focus with a new value, except in Delete or
        /// View mode. A cleared box becomes 0 first, and a 0 rate makes CalculateTyGia change
        /// nothing.
        /// </summary>
        private void txtTy_gia_LostFocus(object sender, RoutedEventArgs e)
        {
            if (currActionTask == SmDefine.ActionTask.Delete || currActionTask == SmDefine.ActionTask.View) return;
            if (txtTy_gia.Value == DBNull.Value) txtTy_gia.Value = 0;

            if (txtTy_gia.OldValue != txtTy_gia.nValue)
            {
                CalculateTyGia();
                // Flipping the flag makes Value differ from its previous state on every rate
                // change, whatever that state was.
                Ty_Gia_ValueChange.Value = !Ty_Gia_ValueChange.Value;
            }
        }
        /// <summary>
        /// Reprices every grid line from the current rate and then updates totals. gia becomes
        /// gia_nt times ty_gia, and tien becomes gia times so_luong, both rounded to M_ROUND_GIA.
        /// Lines where gia_nt times ty_gia is not above zero keep their values. Example: gia_nt
        /// 2.5, ty_gia 4 and so_luong 3 give gia 10 and tien 30.
        /// </summary>
        private void CalculateTyGia()
        {
            decimal ty_gia = 0;

            ty_gia = txtTy_gia.nValue;
            if (ty_gia != 0)
            {
                for (int i = 0; i < GrdCt.Records.Count; i++)
                {
                    decimal gia_nt = 0;
                    decimal gia = 0;
                    decimal ty_gia_p = 0;

                    Decimal.TryParse(((DataRecord) GrdCt.Records[i]).Cells["gia_nt"].Value.ToString(),
                                     out gia_nt);
                    // so_luong is read into ty_gia_p, which serves as the quantity below.
                    Decimal.TryParse(((DataRecord) GrdCt.Records[i]).Cells["so_luong"].Value.ToString(),
                                     out ty_gia_p);

                    if (gia_nt*ty_gia > 0)
                    {
                        gia = LorlaNor.SysFunc.Round(gia_nt*ty_gia, StartUpTrans.M_ROUND_GIA);
                        ((DataRecord) GrdCt.Records[i]).Cells["gia"].Value = gia;
                        ((DataRecord) GrdCt.Records[i]).Cells["tien"].Value =
                            LorlaNor.SysFunc.Round(gia * ty_gia_p, StartUpTrans.M_ROUND_GIA);
                    }
                }

                UpdateTotal();
            }
        }


        /// <summary>
        /// Syncs the sua_tien flag on every click. It recomputes lines from the rate only when the
        /// box ends unchecked and the sender's type is named exactly CheckBox; any other sender
        /// gets only the flag update.
        /// </summary>
        private void Chksua_tien_Click(object sender, RoutedEventArgs e)
        {
            IsVisibilityFieldsXamDataGridBySua_Tien();
            if (Chksua_tien.IsChecked == false)
            {
                if (sender.GetType().Name.Equals("CheckBox"))
                {
                    CalculateTyGia();
                }
            }
        }

        /// <summary>
        /// Recomputes a grid line after a cell edit ends, according to the edited column, then
        /// refreshes master totals. It does nothing outside edit mode, without an active cell, or
        /// while the detail table holds rows marked Deleted. ty_gia is read from the master row and
        /// is 0 when it fails to parse.
        /// </summary>
        private void GrdCt_EditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            try
            {
                if (!IsInEditMode.Value) return;
                decimal ty_gia = 0;
                int sua_tien = 0;
                Int32.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString(), out sua_tien);
                Decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(), out ty_gia);
                if (GrdCt.ActiveCell != null && StartUpTrans.DsTrans.Tables[1].GetChanges(DataRowState.Deleted) == null)
                {
                    switch (e.Cell.Field.Name)
                    {
                        // A changed ma_vt copies ten_vt, ten_vt2, dvt, vt_ton_kho, gia_ton and
                        // tk_vt from the lookup row. ma_nx_i gets tk_nvl only when blank, but a
                        // txtMa_kh lookup row then overrides ma_nx_i and tk_vt2 with its tk.
                        // SearchInit is tried first when txtMa_kh has no row yet.
                        case "ma_vt":
                            if (e.Editor.Value == null) return;
                            if (e.Cell.IsDataChanged)
                            {
                                var txt = JalroTra.ControlLib.ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);

                                (e.Cell.Record.DataItem as DataRowView)["ma_sp"] = txt.Text;
                                if (txt.RowResult != null)
                                {
                                    e.Cell.Record.Cells["ten_vt"].Value = txt.RowResult["ten_vt"];
                                    e.Cell.Record.Cells["ten_vt2"].Value = txt.RowResult["ten_vt2"];
                                    e.Cell.Record.Cells["dvt"].Value = txt.RowResult["dvt"];
                                    e.Cell.Record.Cells["vt_ton_kho"].Value = txt.RowResult["vt_ton_kho"];
                                    e.Cell.Record.Cells["gia_ton"].Value = txt.RowResult["gia_ton"];
                                    if (string.IsNullOrEmpty(e.Cell.Record.Cells["ma_nx_i"].Value.ToString().Trim()))
                                    {
                                        e.Cell.Record.Cells["ma_nx_i"].Value = txt.RowResult["tk_nvl"];
                                        (e.Cell.Record.DataItem as DataRowView)["tk_vt2"] = txt.RowResult["tk_nvl"];
                                    }
                                    e.Cell.Record.Cells["tk_vt"].Value = txt.RowResult["tk_vt"];

                                    if (txtMa_kh.RowResult == null) txtMa_kh.SearchInit();
                                    if (txtMa_kh.RowResult != null)
                                    {
                                        e.Cell.Record.Cells["ma_nx_i"].Value = txtMa_kh.RowResult["tk"];
                                        (e.Cell.Record.DataItem as DataRowView)["tk_vt2"] = txtMa_kh.RowResult["tk"];
                                    }

                                    CellValuePresenter presenter;
                                    // The IsReadOnly bindings of the tk_vt and ma_nx_i cells are
                                    // re-evaluated after their new values are set.
                                    presenter = CellValuePresenter.FromCell(e.Cell.Record.Cells["tk_vt"]);
                                    JalroTra.ControlLib.ControlFunction.RefreshSingleBinding(presenter, AutoCompleteTextBox.IsReadOnlyProperty);

                                    presenter = CellValuePresenter.FromCell(e.Cell.Record.Cells["ma_nx_i"]);
                                    JalroTra.ControlLib.ControlFunction.RefreshSingleBinding(presenter, AutoCompleteTextBox.IsReadOnlyProperty);
                                }
                                // ton13 is fetched only when ma_vt is set, txtMa_gd is non-empty
                                // and M_TON_KHO13 is "1".
                                if (!string.IsNullOrEmpty(e.Cell.Record.Cells["ma_vt"].Value.ToString()) && !string.IsNullOrEmpty(txtMa_gd.Text) && StartUp.M_TON_KHO13.Equals("1"))
                                {
                                    e.Cell.Record.Cells["ton13"].Value = InvtLib.InFuncLib.GetTon13(
                                    StartupBase.SysObj, (e.Cell.Record.DataItem as DataRowView)["ma_kho_i"].ToString(), e.Cell.Record.Cells["ma_vt"].Value.ToString());
                                }

                            }
                            break;
                        // Keeps tk_vt2 equal to the text typed in ma_nx_i.
                        case "ma_nx_i":
                            if (e.Editor.Value == null) return;
                            if (e.Cell.IsDataChanged)
                            {
                                var txt = JalroTra.ControlLib.ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
                                (e.Cell.Record.DataItem as DataRowView)["tk_vt2"] = txt.Text;
                            }
                            break;
                        // When the ma_vt lookup row has gia_ton 3, a quantity of 0 is refused: a
                        // message shows, and a Background-priority call puts focus back on the
                        // cell. Otherwise a changed quantity first zeroes gia_nt and gia if it is
                        // 0, then recomputes tien_nt and tien; for M_ma_nt0, tien is replaced by
                        // tien_nt. Example: so_luong 4 and gia_nt 2.5 give tien_nt 10, and with
                        // M_ma_nt0 tien is 10 as well.
                        case "so_luong":
                            if (e.Editor.Value == null) return;
                            {
                                decimal so_luong = 0;
                                decimal gia_nt = 0;
                                decimal gia = 0;
                                decimal tien_nt = 0;
                                Decimal.TryParse(e.Cell.Record.Cells["so_luong"].Value.ToString(), out so_luong);
                                var txt = CellValuePresenter.FromCell(e.Cell.Record.Cells["ma_vt"]).Editor as ControlHostEditor;
                                var txtvt = JalroTra.ControlLib.ControlFunction.GetAutoCompleteControl(txt);
                                if (txtvt.RowResult != null && txtvt.RowResult["gia_ton"] != DBNull.Value &&
                                    int.Parse(txtvt.RowResult["gia_ton"].ToString()) == 3 && so_luong == 0)
                                {
                                    ExMessageBox.Show(1400, StartupBase.SysObj,"Vật tư tính tồn kho theo phương pháp NTXT không được nhập số lượng = 0!","",
                                                    MessageBoxButton.OK, MessageBoxImage.Asterisk);

                                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                                        new Action(() =>
                                        {
                                            GrdCt.ActiveCell = e.Cell.Record.Cells["so_luong"];
                                            GrdCt.Focus();
                                        }));
                                    return;
                                }
                                if (e.Cell.IsDataChanged)
                                {
                                    if (so_luong == 0)
                                    {
                                        e.Cell.Record.Cells["gia_nt"].Value = 0;
                                        e.Cell.Record.Cells["gia"].Value = 0;
                                    }
                                    Decimal.TryParse(e.Cell.Record.Cells["gia_nt"].Value.ToString(), out gia_nt);
                                    // A product of zero leaves tien_nt and tien unchanged, so such
                                    // a line keeps its existing amounts.
                                    if (so_luong*gia_nt != 0)
                                    {
                                        e.Cell.Record.Cells["tien_nt"].Value =
                                        LorlaNor.SysFunc.Round(so_luong * gia_nt, StartUpTrans.M_ROUND_NT);
                                    }
                                    Decimal.TryParse(e.Cell.Record.Cells["gia"].Value.ToString(), out gia);
                                    if (so_luong*gia != 0)
                                        e.Cell.Record.Cells["tien"].Value =
                                            LorlaNor.SysFunc.Round(so_luong * gia, StartUpTrans.M_ROUND);

                                    decimal tien = 0;
                                    Decimal.TryParse(e.Cell.Record.Cells["tien_nt"].Value.ToString(), out tien);
                                    if (txtma_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                                    {
                                            e.Cell.Record.Cells["tien"].Value =
                                            LorlaNor.SysFunc.Round(tien, StartUpTrans.M_ROUND);
                                    }



                                    UpdateTotal();
                                }
                            }
                            break;
                        // A changed gia_nt with a quantity sets tien_nt to their product, rounded
                        // to M_ROUND_NT. gia then becomes ty_gia times gia_nt, rounded to
                        // M_ROUND_GIA, and tien becomes so_luong times gia, rounded to M_ROUND.
                        // Example: so_luong 3, gia_nt 2 and ty_gia 100 give tien_nt 6, gia 200 and
                        // tien 600.
                        case "gia_nt":
                            if (e.Editor.Value == null) return;
                            if (e.Cell.IsDataChanged)
                            {
                                decimal so_luong = 0;
                                decimal gia_nt = 0;
                                decimal gia = 0;
                                decimal tien_nt = 0;
                                Decimal.TryParse(
                                    e.Cell.Record.Cells["so_luong"].Value.ToString(), out so_luong);
                                Decimal.TryParse(e.Editor.Value.ToString(), out gia_nt);
                                if (so_luong != 0 && gia_nt != 0)
                                {
                                    tien_nt = so_luong*gia_nt;
                                    tien_nt = LorlaNor.SysFunc.Round(tien_nt, StartUpTrans.M_ROUND_NT);
                                    
                                    e.Cell.Record.Cells["tien_nt"].Value = tien_nt;

                                }
                                else if (gia_nt == 0 && so_luong != 0)
                                {
                                    gia_nt = LorlaNor.SysFunc.Round(tien_nt / so_luong, StartUpTrans.M_ROUND_GIA_NT);
                                    e.Cell.Record.Cells["gia_nt"].Value = gia_nt;
                                }

                                if (ty_gia*gia_nt != 0)
                                {
                                    gia = LorlaNor.SysFunc.Round(ty_gia * gia_nt, StartUpTrans.M_ROUND_GIA);
                                    e.Cell.Record.Cells["gia"].Value = gia;
                                }

                                Decimal.TryParse(e.Cell.Record.Cells["gia"].Value.ToString(), out gia);
                                if (so_luong*gia != 0)
                                {
                                    e.Cell.Record.Cells["tien"].Value =
                                        LorlaNor.SysFunc.Round(so_luong * gia, StartUpTrans.M_ROUND);
                                }
                                UpdateTotal();
                            }
                            break;
                        // A changed tien_nt sets tien to tien_nt times ty_gia, rounded to M_ROUND;
                        // with a zero rate or amount, tien is left alone. Example: tien_nt 6 at
                        // ty_gia 100 gives tien 600.
                        case "tien_nt":
                            if (e.Cell.IsDataChanged)
                            {
                                decimal so_luong = 0;
                                decimal tien_nt = 0;
                                decimal tien = 0;

                                Decimal.TryParse(e.Cell.Record.Cells["tien_nt"].Value.ToString(), out tien_nt);
                                Decimal.TryParse(e.Cell.Record.Cells["tien"].Value.ToString(), out tien);
                                Decimal.TryParse(
                                    e.Cell.Record.Cells["so_luong"].Value.ToString(), out so_luong);


                                if (tien_nt*ty_gia != 0)
                                {
                                    tien = LorlaNor.SysFunc.Round(tien_nt * ty_gia, StartUpTrans.M_ROUND);
                                    e.Cell.Record.Cells["tien"].Value = tien;
                                }
                                UpdateTotal();
                            }
                            break;
                        // A changed gia sets tien to so_luong times gia. When gia is 0 and a
                        // quantity exists, gia is worked back from the line's tien: tien 90 and
                        // so_luong 3 give gia 30, rounded to M_ROUND_GIA.
                        case "gia":
                            if (e.Cell.IsDataChanged)
                            {
                                decimal so_luong = 0;
                                decimal gia = 0;
                                decimal tien = 0;

                                Decimal.TryParse(
                                    e.Cell.Record.Cells["so_luong"].Value.ToString(), out so_luong);
                                Decimal.TryParse(e.Editor.Value.ToString(), out gia);

                                if (gia*so_luong != 0)
                                {
                                    e.Cell.Record.Cells["tien"].Value =
                                        LorlaNor.SysFunc.Round(so_luong * gia, StartUpTrans.M_ROUND);
                                }
                                if (so_luong != 0 && gia == 0)
                                {
                                    decimal.TryParse(e.Cell.Record.Cells["tien"].Value.ToString(), out tien);
                                    e.Cell.Record.Cells["gia"].Value =LorlaNor.SysFunc.Round(tien / so_luong, StartUpTrans.M_ROUND_GIA);
                                }

                                UpdateTotal();
                            }
                            break;
                        // Editing tien itself only refreshes the totals.
                        case "tien":
                            UpdateTotal();
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Recomputes the master totals from this voucher's lines, except in View mode. t_so_luong
        /// comes from DataTable.Compute, and t_tien_nt and t_tien come from LINQ sums rounded to
        /// M_ROUND_NT and M_ROUND; the sums skip null amounts. Errors are logged.
        /// </summary>
        private void UpdateTotal()
        {
            try
            {
                if (currActionTask != SmDefine.ActionTask.View)
                {
                    // Accepting changes first commits the grid's edits. The sums below filter by
                    // stt_rec themselves and do not depend on the view.
                    StartUpTrans.DsTrans.Tables[1].AcceptChanges();
                    decimal t_so_luong = 0m;

                    // Compute gives DBNull when no line has a so_luong, and its empty text then
                    // fails to parse, so t_so_luong ends as 0.
                    Decimal.TryParse(StartUpTrans.DsTrans.Tables[1].Compute("sum(so_luong)", "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"] + "'").ToString(), out t_so_luong);
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_so_luong"] = t_so_luong;

                    decimal t_tien_nt = 0m;
                    decimal t_tien = 0m;

                    var SumCount = StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(b => b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).Sum(x => x.Field<decimal?>("tien_nt"));
                    if (SumCount.HasValue)
                        Decimal.TryParse(SumCount.ToString(), out t_tien_nt);

                    t_tien_nt = LorlaNor.SysFunc.Round(t_tien_nt, StartUpTrans.M_ROUND_NT);
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt"] = t_tien_nt;

                    var SumMoneyCount = StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(b => b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).Sum(x => x.Field<decimal?>("tien"));
                    if (SumMoneyCount.HasValue)
                        Decimal.TryParse(SumMoneyCount.ToString(), out t_tien);
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien"] = LorlaNor.SysFunc.Round(t_tien, StartUpTrans.M_ROUND);
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Grid callback for a new record; it returns NewRowCt's result.
        /// </summary>
        private bool GrdCt_AddNewRecord(object sender, EditModeEndedEventArgs e)
        {
            return NewRowCt();
        }
        /// <summary>
        /// Appends a blank line to the current voucher and returns true, or false after logging an
        /// exception. stt_rec0 continues from the largest existing value: "007" gives 8, formatted
        /// as "008", and with no lines it is "001". When lines already exist, the new line also
        /// copies ma_kho_i from the last grid record.
        /// </summary>
        private bool NewRowCt()
        {
            bool loi = true;
            try
            {
                var drct = StartUpTrans.DsTrans.Tables[1].NewRow();
                drct["stt_rec"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];

                int Int_stt_rec0RowMax = 1;
                // Max compares stt_rec0 as strings, which orders them correctly only while every
                // value has three digits with leading zeros, as the {0:000} format below writes
                // them.
                var Max_stt_rec0RowMax = StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(
                                b => b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).Max(x => x.Field<string>("stt_rec0"));

                if (Max_stt_rec0RowMax != null)
                {
                    Int32.TryParse(Max_stt_rec0RowMax.ToString(), out Int_stt_rec0RowMax);

                    Int_stt_rec0RowMax++;
                    drct["ma_kho_i"] = ((DataRecord)GrdCt.Records[GrdCt.Records.Count - 1]).Cells["ma_kho_i"].Value;
                }
                drct["stt_rec0"] = string.Format("{0:000}", Int_stt_rec0RowMax);


                drct["ma_ct"] = StartUpTrans.Ma_ct;
                // ngay_ct takes txtNgay_ct's raw Value, or today when the box is empty; the cast
                // makes both branches object.
                drct["ngay_ct"] = (txtNgay_ct.Value == null)
                                                        ? (object)DateTime.Now.Date
                                                        : txtNgay_ct.Value;
                drct["gia_nt"] = 0;
                drct["gia"] = 0;
                drct["tien_nt"] = 0;
                drct["tien"] = 0;
                drct["ton13"] = 0;

                // CarryFreeCodeFields receives the detail view and the new row before the row is
                // added.
                SmVoucherLib.FreeCodeFieldLib.CarryFreeCodeFields(StartupBase.SysObj, StartUpTrans.Ma_ct, StartUpTrans.DsTrans.Tables[1].DefaultView, drct, 1);

                StartUpTrans.DsTrans.Tables[1].Rows.Add(drct);

                loi = true;
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
                loi = false;
            }

            return loi;
        }

        /// <summary>
        /// After grid records are deleted, focus moves to the toolbar's btnSave, queued at
        /// Background priority so it runs after the grid's pending work.
        /// </summary>
        private void GrdCt_RecordDelete(object sender, RecordsDeletedEventArgs e)
        {
            GrdCt.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                          new Action(() => { ((ToolBarButton)((FrameworkElement)Toolbar).FindName("btnSave")).Focus(); }));
        }

        /// <summary>
        /// Ctrl+N in edit mode appends a line and puts the cursor in its ma_vt cell.
        /// Keyboard.IsKeyDown reads the live key state rather than e.Key.
        /// </summary>
        private void GrdCt_KeyDown(object sender, KeyEventArgs e)
        {
            if (!IsInEditMode.Value) return;
            if (Keyboard.IsKeyDown(Key.N))
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    NewRowCt();
                    GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                    GrdCt.ActiveCell = (GrdCt.ActiveRecord as DataRecord).Cells["ma_vt"];
                }

        }

        /// <summary>
        /// Handles F4 and F8 on key release, in edit mode only.
        /// </summary>
        private void GrdCt_KeyUp(object sender, KeyEventArgs e)
        {
            if (!IsInEditMode.Value) return;

            switch (e.Key)
            {
                // F4 first starts edit mode and lets a focused TextBoxAutoComplete's parent
                // validate; a failed check adds no line.
                case Key.F4:

                    GrdCt.ExecuteCommand(DataPresenterCommands.StartEditMode);

                    //Kiemt tra lai Lostfocus
                    if (Keyboard.FocusedElement.GetType().Name.Equals("TextBoxAutoComplete"))
                    {
                        var txt = Keyboard.FocusedElement as TextBoxAutoComplete;
                        var c = txt.ParentControl;

                        if (!c.CheckLostFocus())
                            return;
                    }
                    NewRowCt();
                    GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                    GrdCt.ActiveCell = (GrdCt.ActiveRecord as DataRecord).Cells["ma_vt"];
                    break;

                // F8 asks before deleting the active line; when it is the only line, a blank one
                // is added first so the grid is never left empty. Pending cell edits are
                // discarded, the row behind the record is removed from the detail table and
                // changes are accepted. The last record then becomes active and totals are
                // recomputed.
                case Key.F8:

                    if (ExMessageBox.Show(1405, StartupBase.SysObj, "Có xoá dòng ghi hiện thời không?", "Thông báo", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                        return;

                    var record = GrdCt.ActiveRecord as DataRecord;

                    if (record != null)
                    {
                        int currentColumn = 0;
                        var currentCell = GrdCt.ActiveCell;
                        var currentRow = record.Index;
                        if (record.Index == 0)
                        {
                            if (GrdCt.Records.Count == 1)
                                GrdCt_AddNewRecord(null, null);
                        }
                        else if (record.Index == GrdCt.Records.Count - 1)
                        {
                            currentRow = record.Index; //Giu nguyen vi tri do
                        }


                        currentColumn = (GrdCt.ActiveCell == null) ? 0 : GrdCt.ActiveCell.Field.Index;
                        GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);

                        if (currentColumn >= 0)
                        {
                            // The row is taken from the record's own data item, whatever the view's
                            // order.
                            StartUpTrans.DsTrans.Tables[1].Rows.Remove((record.DataItem as DataRowView).Row);
                            StartUpTrans.DsTrans.Tables[1].AcceptChanges();

                            if (GrdCt.Records.Count > 0)
                                GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                            UpdateTotal();
                        }
                    }
                    break;
            }
        }
        #endregion

        #region Support

        /// <summary>
        /// Resolves language strings through StartUp.GetLanguageString.
        /// </summary>
        public override string GetLanguageString(string code, string language)
        {
            return StartUp.GetLanguageString(code, language);
        }

        /// <summary>
        /// After the main form's edit mode ends, the sua_tien flag and Voucher_Ma_nt0 are resynced
        /// with the controls.
        /// </summary>
        private void FormMain_EditModeEnded(object sender, string menuItemName, RoutedEventArgs e)
        {
            IsVisibilityFieldsXamDataGridBySua_Tien();
            Voucher_Ma_nt0.Value = txtma_nt.Text.Trim() == StartUpTrans.M_ma_nt0;
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            
        }


        /// <summary>
        /// Selects the rate text. When ma_nt equals M_ma_nt0, txtma_nt_PreviewLostFocus has set the
        /// rate to 1, so GrNT tab navigation is set to Continue and a Tab keystroke moves focus on.
        /// </summary>
        private void txtTy_gia_GotFocus(object sender, RoutedEventArgs e)
        {
            txtTy_gia.SelectAll();

            if (Voucher_Ma_nt0.Value)
            {
                KeyboardNavigation.SetTabNavigation(GrNT, KeyboardNavigationMode.Continue);

                LorlaNor.WinAPISenkey.SenKey(ModifierKeys.None, Key.Tab);
            }
        }

        /// <summary>
        /// Fills so_ct when the series box loses focus in edit mode, provided ma_qs is set, so_ct
        /// is blank and focus is not moving to a toolbar button. so_cttmp and ma_qstmp remember the
        /// last number fetched and its series: the same series reuses so_cttmp, and a different one
        /// fetches a number through GetNewSoct. Example: leaving ma_qs "A" twice reuses the first
        /// number, while changing to "B" fetches a new one.
        /// </summary>
        private void txtMa_qs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (IsInEditMode.Value
                && (e.NewFocus == null || !e.NewFocus.GetType().Equals(typeof(ToolBarButton)))
                && !string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs"].ToString())
                && string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"].ToString().Trim())
                )
            {
                //lay so ctu + cap nhat so_cttmp
                if (string.IsNullOrEmpty(
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cttmp"].ToString().Trim())
                    ||
                    !StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs"].ToString().Trim().Equals(
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qstmp"].ToString().Trim())
                    )
                {


                    txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, txtMa_qs.Text);

                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cttmp"] = txtSo_ct.Text;
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qstmp"] = txtMa_qs.Text;
                }
                else
                {
                    txtSo_ct.Text =
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cttmp"].ToString().Trim();
                }
            }
        }

        /// <summary>
        /// In edit mode, Alt+Enter inserts a line break at the caret and Enter alone moves focus to
        /// btnSave. Both mark the key handled, so the box does not also act on it.
        /// </summary>
        private void txtghi_chu_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (IsInEditMode.Value)
            {
                if (Keyboard.IsKeyDown(Key.Return))
                    if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                    {
                        TextBox txt = sender as TextBox;
                        txt.SelectedText = Environment.NewLine;
                        txt.SelectionStart = txt.SelectionStart + Environment.NewLine.Length;
                        txt.SelectionLength = 0;
                        e.Handled = true;
                        return;
                    }

                //Bắt sự kiện nhấn phím Enter
                if (Keyboard.IsKeyDown(Key.Return))
                {
                    ((ToolBarButton)((FrameworkElement)Toolbar).FindName("btnSave")).Focus();
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// When focus leaves the date box as a whole during Add, Edit or Copy, ngay_lct is set to
        /// the date if M_ngay_lct is "0" or ngay_lct is still empty. The IsFocusWithin test ignores
        /// LostFocus raised while focus moves between parts of the control.
        /// </summary>
        private void txtNgay_ct_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!txtNgay_ct.IsFocusWithin)
            {
                if (currActionTask == SmDefine.ActionTask.Add || currActionTask == SmDefine.ActionTask.Edit || currActionTask == SmDefine.ActionTask.Copy)
                {
                    if (StartUpTrans.M_ngay_lct.Equals("0") || txtngay_lct.dValue == default(DateTime))
                        if (txtNgay_ct.dValue != default(DateTime))
                            txtngay_lct.Value = txtNgay_ct.dValue.Date;
                }
            }
        }

        /// <summary>
        /// Warns, without blocking, when ngay_lct and txtNgay_ct hold different dates during Add,
        /// Edit or Copy.
        /// </summary>
        private void txtngay_lct_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!txtngay_lct.IsFocusWithin)
            {
                if (currActionTask == SmDefine.ActionTask.Add || currActionTask == SmDefine.ActionTask.Edit || currActionTask == SmDefine.ActionTask.Copy)
                    if (!txtNgay_ct.dValue.Date.Equals(txtngay_lct.dValue.Date))
                        ExMessageBox.Show(1410, StartupBase.SysObj, "Ngày lập chứng từ khác với ngày hạch toán!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }

        }

        /// <summary>
        /// Shows ten_gd when M_LAN is "V" and ten_gd2 otherwise, both from the ma_gd lookup row.
        /// </summary>
        private void txtMa_gd_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (IsInEditMode.Value && txtMa_gd.RowResult != null)
            {
                if (M_LAN.ToUpper().Equals("V"))
                {
                    txtTen_gd.Text = txtMa_gd.RowResult["ten_gd"].ToString();
                }
                else
                {
                    txtTen_gd.Text = txtMa_gd.RowResult["ten_gd2"].ToString();
                }
            }
        }

		/// <summary>
		/// Fills fields from the txtMa_kh lookup row in edit mode. The name follows the language.
		/// txtOng_ba gets doi_tac every time when M_ong_ba is "0", otherwise only when blank, and
		/// the address is copied when non-empty. A non-empty dia_chi also makes txtDia_chi_GotFocus
		/// skip the address box.
		/// </summary>
		private void txtMa_kh_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {

            if (IsInEditMode.Value)
            {
                if (txtMa_kh.RowResult == null || String.IsNullOrEmpty(txtMa_kh.Text.Trim())) return;

                if (M_LAN.ToUpper().Equals("V"))
                {
                    txtTen_kh.Text = txtMa_kh.RowResult["ten_kh"].ToString();
                }
                else
                {
                    txtTen_kh.Text = txtMa_kh.RowResult["ten_kh2"].ToString();
                }

                if (StartUpTrans.M_ong_ba == "0")//Luôn luôn copy
                {
                        txtOng_ba.Text = txtMa_kh.RowResult["doi_tac"].ToString();
                }
                else//Chỉ khi nào dòng trắng.
                {
                    if (string.IsNullOrEmpty(txtOng_ba.Text.Trim()))
                    {
                        txtOng_ba.Text = txtMa_kh.RowResult["doi_tac"].ToString();
                    }
                }

                if (!string.IsNullOrEmpty(txtMa_kh.RowResult["dia_chi"].ToString().Trim()))
                {
                    txtdia_chi.Text = txtMa_kh.RowResult["dia_chi"].ToString();
                }
                if (txtMa_kh.RowResult["dia_chi"].ToString().Trim().Equals(""))
                {
                    txtDiaChiFocusable = true;
                }
                else txtDiaChiFocusable = false;
            }
        }

        /// <summary>
        /// When the last txtMa_kh lookup supplied an address, focus passes on: Shift+Tab if the
        /// user was tabbing backward, Tab otherwise.
        /// </summary>
        private void txtDia_chi_GotFocus(object sender, RoutedEventArgs e)
        {
            if(!txtDiaChiFocusable){
                if (Keyboard.IsKeyDown(Key.Tab) && Keyboard.Modifiers == ModifierKeys.Shift)
                    LorlaNor.WinAPISenkey.SenKey(ModifierKeys.Shift, Key.Tab);
                else
                    LorlaNor.WinAPISenkey.SenKey(ModifierKeys.None, Key.Tab);
            }
        }
        #endregion
    }
}
