/*
 * Drives a voucher entry form over the two-table data set in StartUpTrans.DsTrans. Tables[0] holds
 * voucher headers and Tables[1] holds their per-employee detail lines, linked by stt_rec. The
 * static iRow points at the current header row, and DefaultView[0] of Tables[0] is read everywhere
 * below as the voucher in view once the views are filtered to it. Toolbar actions switch
 * currActionTask and the shared IsInEditMode binding; add, copy and edit first keep a snapshot in
 * DsVitual so V_Huy can roll back. Grid edits and rate changes recompute each line's base amounts
 * from its foreign ones and then refresh the header totals through UpdateTotalPH.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Linq;
using System.Data;
using JalroTra;
using System.Windows.Input;
using System.Collections.Generic;
using SmErrorLib;
using System.Data.SqlClient;

using System.Windows.Data;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Controls;
using JalroTra.ControlLib;
using WinAPISenkey = JalroTra.ControlLib.WinAPISenkey;
using SmVoucherLib;
using LorlaNor;
using System.Windows.Threading;
using SmDefine;

namespace PersonalIncomeTax
{
    public partial class FrmTNCNCDK : FormTrans
    {
        /// <summary>
        /// Index into Tables[0].Rows of the voucher on screen. It is static, so it keeps its value
        /// between instances of the form, and the Loaded handler reuses that value when its own row
        /// choice does not overwrite it.
        /// </summary>
        public static int iRow = 0;
        /// <summary>
        /// Row index to return to when a new or copied voucher is cancelled. V_Moi and the copy
        /// handler set it just before iRow moves to the added row.
        /// </summary>
        private int iOldRow = 0;

        /// <summary>
        /// Shared binding resource looked up from FormMain on load. Value is true while the voucher
        /// currency equals StartUpTrans.M_ma_nt0, and Text carries the currency code.
        /// </summary>
        private CodeValueBindingObject Voucher_Ma_nt0;
        /// <summary>
        /// Static so the edit-mode flag can be read as FrmTNCNCDK.IsInEditMode. The form's
        /// IsEditModeProperty follows it one way through the binding made on load.
        /// </summary>
        public static CodeValueBindingObject IsInEditMode;
        /// <summary>
        /// Mirrors the sua_tien check box; it is refreshed by
        /// IsVisibilityFieldsXamDataGridBySua_Tien.
        /// </summary>
        private CodeValueBindingObject IsCheckedSua_tien;
        /// <summary>
        /// Set to true on load and flipped each time the rate field loses focus, so anything bound
        /// to it sees a change even when the rate itself stays the same.
        /// </summary>
        private CodeValueBindingObject Ty_Gia_ValueChange;

        private CodeValueBindingObject Voucher_Lan0;

        /// <summary>
        /// Result of StartUp.CheckData. It is fetched when null or empty, and V_Nhan removes each
        /// of its rows once handled.
        /// </summary>
        private DataSet dsCheckData;
        /// <summary>
        /// Snapshot taken before add, copy or edit. After V_Sua it holds only the current header
        /// and its lines, which V_Huy writes back on cancel; after add or copy it is a full copy of
        /// DsTrans.
        /// </summary>
        public DataSet DsVitual;
        
        /// <summary>
        /// Cache of dmns rows for the codes in a paste. It is filled in OnPrepairPasteValuesIn,
        /// read in OnPastingLine and cleared when the paste completes.
        /// </summary>
        SmVoucherLib.CodeChecker dsdm = new CodeChecker();

        public FrmTNCNCDK()
        {
            this.InitializeComponent();
            this.BindingSysObj = StartupBase.SysObj;

            // Registers the book, date, currency and number controls in the base members C_QS,
            // C_NgayHT, C_Ma_nt and C_So_ct.
            C_QS = txtMa_qs;
            C_NgayHT = txtNgay_ct;
            C_Ma_nt = txtma_nt;
            C_So_ct = txtSo_ct;
        }

        /// <summary>
        /// Picks the starting row, looks up the shared binding resources, binds the views and sets
        /// the currency state. Most other handlers use the binding objects that are only filled
        /// here.
        /// </summary>
        private void FrmTNCNCDK_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                currActionTask = ActionTask.View;

                // With two or more rows, the form jumps to the last row unless Editing_Stt_Rec is
                // empty, there are more than two rows and the M_VIEW_CK option is "1"; only then
                // does iRow keep its previous static value. With fewer than two rows it starts at
                // 0. Example: 5 rows, empty Editing_Stt_Rec and option "0" give iRow 4.
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 1)
                    if (!(string.IsNullOrEmpty(StartUpTrans.Editing_Stt_Rec) && StartUpTrans.DsTrans.Tables[0].Rows.Count != 2) || (Sys.Option[MConst.M_VIEW_CK]).ToString().Trim() != "1")
                        iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count < 2)
                    iRow = 0;
                //Set binding
                IsInEditMode = (CodeValueBindingObject)this.FormMain.FindResource("IsInEditMode");
                Voucher_Ma_nt0 = (CodeValueBindingObject)this.FormMain.FindResource("Voucher_Ma_nt0");
                IsCheckedSua_tien = (CodeValueBindingObject)this.FormMain.FindResource("IsCheckedSua_tien");
                Ty_Gia_ValueChange = (CodeValueBindingObject)this.FormMain.FindResource("Ty_Gia_ValueChange");
                
                //Language
                Voucher_Lan0 = (CodeValueBindingObject)base.FindResource("Voucher_Lan0");

                // The one-way binding lets the form's IsEditModeProperty follow
                // IsInEditMode.Value, so setting the resource's Value is what switches the form's
                // edit-mode property.
                Binding bindvc = new Binding("Value");
                bindvc.Source = FrmTNCNCDK.IsInEditMode;
                bindvc.Mode = BindingMode.OneWay;
                this.SetBinding(FormTrans.IsEditModeProperty, bindvc);

                M_LAN = StartupBase.SysObj.GetOption(MConst.M_LAN).ToString();

                GrdCt.Lan = M_LAN;
                // Voucher_Lan0 is true when the language code is "V".
                Voucher_Lan0.Value = StartUpTrans.M_LAN.Equals("V");
                
                //Initialize and Set free fields 
                SmVoucherLib.FreeCodeFieldLib.InitFreeCodeField(this.BindingSysObj, GrdCt, StartUpTrans.Ma_ct, (int)JalroTra.MConst.ObjectType.Vc);

                // Filters the views to the chosen voucher before LoadData binds them, so the
                // header panel and grid open on that voucher.
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                {
                    StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                    txtStatus.ItemsSource = StartUpTrans.tbStatus.DefaultView;
                    LoadData();
                    IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0][MConst.FIELD_MA_NT].ToString());
                    // A stored sua_tien of "1" means base amounts are entered by hand; any other
                    // value leaves the check unticked.
                    IsCheckedSua_tien.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString() == "1";
                    Ty_Gia_ValueChange.Value = true;
                }
                
                // Voucher_Ma_nt0 tells the form whether the voucher is in the base currency
                // M_ma_nt0. txtTy_gia_GotFocus reads it to skip the rate field.
                Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0][MConst.FIELD_MA_NT].ToString();
                Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0][MConst.FIELD_MA_NT].ToString().Equals(StartUpTrans.M_ma_nt0);

                TabInfo.SelectedIndex = 0;

                SetFocusToolbar();
            }
            catch (Exception ex)
            {
                // Any failure while loading is shown in a plain message box rather than passed to
                // ErrorLog.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// List-change handler that reapplies the grid settings for the currency in view. Failures,
        /// such as an empty view making DefaultView[0] throw, only reach debug output.
        /// </summary>
        private void DefaultView_ListChanged(object sender, System.ComponentModel.ListChangedEventArgs e)
        {
            Debug.WriteLine("============= DefaultView_ListChanged ============");
            Debug.WriteLine(string.Format("Old: {0}, new: {1}", e.OldIndex, e.NewIndex));

            try
            {
                IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
            }
            catch (Exception ex)
            {
                Debug.Write(string.Format("Error Index: {0}", e.NewIndex));
                Debug.WriteLine(ex.Message + "\n");
            }
        }

        #region Binding Data

        private void LoadData()
        {
            // Both targets are default views, so later RowFilter changes, such as those in V_Xem
            // and Xoa_vc, change what the panel and grid show without rebinding.
            GrdLayout00.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
            GrdCt.DataSource = StartUpTrans.DsTrans.Tables[1].DefaultView;
        }

        #endregion

        #region Excute Select Button
        
        private void V_Next()
        {
            // Moves forward but stops at the last row, then refilters and refreshes the currency
            // state. The flag compares the text box, while the currency text is read from the
            // refiltered view.
            if (iRow < StartUpTrans.DsTrans.Tables[0].Rows.Count - 1)
                iRow++;

            StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
            IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
            Voucher_Ma_nt0.Value = txtma_nt.Text.Trim() == StartUpTrans.M_ma_nt0;
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
        }

        private void V_Previous()
        {
            // The lower stop is row 1, not row 0, so stepping back never lands on the first row;
            // V_Top and V_Xem use the same offset.
            if (iRow > 1)
                iRow--;

            StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
            IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
            Voucher_Ma_nt0.Value = txtma_nt.Text.Trim() == StartUpTrans.M_ma_nt0;
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
        }

        private void V_Top()
        {
            // Row 1 is the top when at least two rows exist; a single-row table can only show row
            // 0. Example: 1 row gives 0 and 7 rows give 1.
            iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count < 2 ? 0 : 1;

            StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
            IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
            Voucher_Ma_nt0.Value = txtma_nt.Text.Trim() == StartUpTrans.M_ma_nt0;
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
        }

        private void V_Bottom()
        {
            iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;

            StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
            IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
            Voucher_Ma_nt0.Value = txtma_nt.Text.Trim() == StartUpTrans.M_ma_nt0;
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();

        }
        
        /// <summary>
        /// Creates an empty voucher. It reserves a new stt_rec, appends a header and one zeroed
        /// detail line, filters to it and enters edit mode. Nothing happens when
        /// DataProvider.NewTrans returns an empty id.
        /// </summary>
        private void V_Moi()
        {
            try
            {
                currActionTask = ActionTask.Add;

                string newID = DataProvider.NewTrans(StartupBase.SysObj, StartUpTrans.Ma_ct, StartUpTrans.Ws_Id);
                if (!string.IsNullOrEmpty(newID))
                {
                    // Full copy taken before any row is added, kept while the new voucher is
                    // edited.
                    DsVitual = StartUpTrans.DsTrans.Copy();

                    txtMa_gd.IsFocus = true;
                    DataRow row = StartUpTrans.DsTrans.Tables[0].NewRow();

                    row[MConst.FIELD_STT_REC] = newID;
                    row[MConst.FIELD_MA_CT] = StartUpTrans.Ma_ct;
                    // The transaction code comes from the voucher on screen when real vouchers
                    // exist, and from the DmctInfo defaults otherwise. A table with one row is
                    // treated as holding no voucher yet.
                    row[MConst.FIELD_MA_GD] = StartUpTrans.DsTrans.Tables[0].Rows.Count > 1 ? StartUpTrans.DsTrans.Tables[0].DefaultView[0][MConst.FIELD_MA_GD].ToString() : StartUpTrans.DmctInfo[MConst.FIELD_MA_GD].ToString();
                    if (txtNgay_ct.Value == null)
                        row[MConst.FIELD_NGAY_CT] = DateTime.Now.Date;

                    // The stored date ends up as the entered date when CheckValidNgayKs accepts it
                    // and as today otherwise, replacing any value set just above.
                    if (SysFunc.CheckValidNgayKs(StartupBase.SysObj, txtNgay_ct.dValue))
                    {
                        row[MConst.FIELD_NGAY_CT] = txtNgay_ct.dValue.Date;
                    }
                    else
                        row[MConst.FIELD_NGAY_CT] = DateTime.Now.Date;

                    // A lone row gives nothing to copy from, so currency and book come from
                    // DmctInfo. Otherwise they follow the header at iRow, whose book is passed to
                    // GetDMQS as the preferred one.
                    if (StartUpTrans.DsTrans.Tables[0].Rows.Count == 1)
                    {
                        row[MConst.FIELD_MA_NT] = StartUpTrans.DmctInfo[MConst.FIELD_MA_NT];
                        row[MConst.FIELD_MA_QS] = GetDMQS(BindingSysObj, StartUpTrans.Ma_ct, Convert.ToDateTime(row[MConst.FIELD_NGAY_CT]), StartUpTrans.M_User_Id);
                    }
                    else
                    {
                        row[MConst.FIELD_MA_NT] = StartUpTrans.DsTrans.Tables[0].Rows[iRow][MConst.FIELD_MA_NT];
                        row[MConst.FIELD_MA_QS] = GetDMQS(BindingSysObj, StartUpTrans.Ma_ct, Convert.ToDateTime(row[MConst.FIELD_NGAY_CT]), StartUpTrans.M_User_Id, StartUpTrans.DsTrans.Tables[0].Rows[iRow][MConst.FIELD_MA_QS].ToString().Trim());
                    }

                    // Base-currency vouchers get rate 1 in both ty_gia and ty_giaf. Other
                    // currencies get ty_giaf from StartUp.GetRates for the voucher date, and
                    // ty_gia is left at the new row's default.
                    if (row[MConst.FIELD_MA_NT].ToString().Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                    {
                        row[MConst.FIELD_TY_GIA] = 1;
                        row["ty_giaf"] = 1;
                    }
                    else
                    {
                        row["ty_giaf"] = StartUp.GetRates(row[MConst.FIELD_MA_NT].ToString().Trim(), Convert.ToDateTime(row[MConst.FIELD_NGAY_CT]).Date);
                    }

                    row["status"] = StartUpTrans.DmctInfo["ma_post"];
                    row["sua_tien"] = 0;

                    // The first detail line is numbered "001" with every base and foreign amount
                    // at 0, so the grid opens with one ready line.
                    DataRow row1 = StartUpTrans.DsTrans.Tables[1].NewRow();
                    row1["stt_rec"] = newID;
                    row1["stt_rec0"] = "001";
                    row1["luong"] = 0;
                    row1["khac"] = 0;
                    row1["tien"] = 0;
                    row1["tien_gt"] = 0;
                    row1["tien_tt"] = 0;
                    row1["luong_nt"] = 0;
                    row1["khac_nt"] = 0;
                    row1["tien_nt"] = 0;
                    row1["tien_gt_nt"] = 0;
                    row1["tien_tt_nt"] = 0;
                    
                    StartUpTrans.DsTrans.Tables[0].Rows.Add(row);
                    StartUpTrans.DsTrans.Tables[1].Rows.Add(row1);

                    // iOldRow keeps the previous position for V_Huy, and iRow then points at the
                    // appended header, which is the last row.
                    iOldRow = iRow;
                    iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;

                    StartUp.DataFilter(newID);
                    IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
                    IsInEditMode.Value = true;

                    TabInfo.SelectedIndex = 0;
                    txtMa_gd.IsFocus = true;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Refuses with a message when there are no rows; otherwise it snapshots the voucher in
        /// view and enters edit mode.
        /// </summary>
        private void V_Sua()
        {
            if (StartUpTrans.DsTrans.Tables[0].Rows.Count == 0)
                ExMessageBox.Show(1330, "Không có dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            else
            {
                txtMa_gd.IsFocus = true;
                currActionTask = ActionTask.Edit;

                // ToTable copies only the rows visible through the filtered views.
                // DsVitual.Tables[0].Rows[0] is therefore the header being edited and Tables[1]
                // holds its lines, which is exactly what V_Huy restores.
                DsVitual = new DataSet();
                DsVitual.Tables.Add(StartUpTrans.DsTrans.Tables[0].DefaultView.ToTable());
                DsVitual.Tables.Add(StartUpTrans.DsTrans.Tables[1].DefaultView.ToTable());

                IsVisibilityFieldsXamDataGridBySua_Tien();

                TabInfo.SelectedIndex = 0;
                IsInEditMode.Value = true;
                Voucher_Ma_nt0.Value = txtma_nt.Text.Trim() == StartUpTrans.M_ma_nt0;
                Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            }
        }

        /// <summary>
        /// Does nothing while the current header has an empty stt_rec. Otherwise it opens FrmCopy
        /// modally, and the copying happens in _formcopy_Closed.
        /// </summary>
        private void V_Copy()
        {
            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim()))
                return;

            currActionTask = ActionTask.Copy;

            // Show form copy

            FrmCopy _formcopy = new FrmCopy();
            _formcopy.Closed += new EventHandler(_formcopy_Closed);
            _formcopy.ShowDialog();
        }

        /// <summary>
        /// Runs when FrmCopy closes, and acts only when its isCopy flag is set and a new stt_rec
        /// could be reserved.
        /// </summary>
        void _formcopy_Closed(object sender, EventArgs e)
        {
            if ((sender as FrmCopy).isCopy)
            {
                string maxID = DataProvider.NewTrans(StartupBase.SysObj, StartUpTrans.Ma_ct, StartUpTrans.Ws_Id);
                if (!string.IsNullOrEmpty(maxID))
                {
                    DsVitual = StartUpTrans.DsTrans.Copy();

                    // Focus is queued at background priority, so it runs after the dispatcher work
                    // that is already pending for the closing dialog.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
                    {
                        txtMa_gd.IsFocus = true;
                    }));

                    DataRow row = StartUpTrans.DsTrans.Tables[0].NewRow();
                    // Starts from a full copy of the header at iRow, then replaces the id, the
                    // date from FrmCopy.ngay_ct and the status. ngay_lct follows the new date only
                    // when M_ngay_lct is "0".
                    row.ItemArray = StartUpTrans.DsTrans.Tables[0].Rows[iRow].ItemArray;
                    row[MConst.FIELD_STT_REC] = maxID;
                    row[MConst.FIELD_NGAY_CT] = FrmCopy.ngay_ct;
                    row["status"] = StartUpTrans.DmctInfo["ma_post"];

                    if (StartUpTrans.M_ngay_lct.Equals("0"))
                        row[MConst.FIELD_NGAY_LCT] = FrmCopy.ngay_ct;
                    // The book is chosen again for the new date, with the copied book as the
                    // preferred one. A non-empty book draws a fresh number from GetNewSoct, an
                    // empty one leaves so_ct blank, and so_cttmp caches the result.
                    row[MConst.FIELD_MA_QS] = GetDMQS(BindingSysObj, StartUpTrans.Ma_ct, Convert.ToDateTime(row[MConst.FIELD_NGAY_CT]), StartUpTrans.M_User_Id, row[MConst.FIELD_MA_QS].ToString().Trim());

                    if (row[MConst.FIELD_MA_QS].ToString().Trim() != "")
                        row[MConst.FIELD_SO_CT] = GetNewSoct(StartupBase.SysObj, row[MConst.FIELD_MA_QS].ToString());
                    else
                        row[MConst.FIELD_SO_CT] = "";
                    row[MConst.FIELD_SO_CTTMP] = row[MConst.FIELD_SO_CT];

                    StartUpTrans.DsTrans.Tables[0].Rows.Add(row);

                    // The views are still filtered to the source voucher here because
                    // DataFilter(maxID) runs later, so DefaultView[0] gives the source stt_rec
                    // whose lines are cloned under maxID. If the filter call ran before this
                    // block, the count would be 0 and no line would be copied.
                    if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                    {
                        DataRow[] rows = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + StartUpTrans.DsTrans.Tables[0].DefaultView[0][MConst.FIELD_STT_REC].ToString() + "'");
                        foreach (DataRow row1 in rows)
                        {
                            DataRow row2 = StartUpTrans.DsTrans.Tables[1].NewRow();
                            row2.ItemArray = row1.ItemArray;
                            row2[MConst.FIELD_STT_REC] = maxID;
                            StartUpTrans.DsTrans.Tables[1].Rows.Add(row2);
                        }
                    }

                    iOldRow = iRow;
                    iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;

                    StartUp.DataFilter(maxID);

                    IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0][MConst.FIELD_MA_NT].ToString());
                    IsInEditMode.Value = true;
                    TabInfo.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// Refreshes currency data with StartUp.GetDmnt before the print dialog opens.
        /// </summary>
        private void V_In()
        {
            StartUp.GetDmnt();
            FrmIn _wd = new FrmIn();
            _wd.ShowDialog();
        }
                     
        /// <summary>
        /// Saves the current voucher: it validates, writes the header and detail tables, checks for
        /// repeated numbers, then posts, logs and leaves edit mode. IsSequenceSave skips the field
        /// stamping, the status reset, the number check and the row reordering.
        /// </summary>
        private void V_Nhan()
        {
            try
            {
                if (CheckValue())
                {
                    #region Calculate using sequency

                    if (!IsSequenceSave)
                    {
                        decimal ty_gia = txtTy_gia.nValue;
                        decimal ty_gia_nt = 0;

                        int count = StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(b => b.Field<string>(MConst.FIELD_STT_REC) == StartUpTrans.DsTrans.Tables[0].DefaultView[0][MConst.FIELD_STT_REC].ToString()
                                                                     && (b.Field<decimal?>(MConst.FIELD_TIEN_NT) == 0) && (b.Field<decimal?>(MConst.FIELD_TIEN) != 0)).Count();

                        decimal.TryParse(count.ToString(), out ty_gia_nt);
                    }

                    #endregion

                    #region Update master

                    // dtMaster takes the detail table's schema and receives each visible detail
                    // line. Outside sequence saving, each live row is first stamped with the
                    // voucher's ma_ct, so_ct and ngay_ct, so the grid data changes as well.
                    DataTable dtMaster = StartUpTrans.DsTrans.Tables[1].Clone();
                    foreach (DataRowView _row in StartUpTrans.DsTrans.Tables[1].DefaultView)
                    {
                        if (!IsSequenceSave)
                        {
                            _row.Row[MConst.FIELD_MA_CT] = StartUpTrans.Ma_ct;
                            _row.Row[MConst.FIELD_SO_CT] = StartUpTrans.DsTrans.Tables[0].DefaultView[0][MConst.FIELD_SO_CT];
                            _row.Row[MConst.FIELD_NGAY_CT] = StartUpTrans.DsTrans.Tables[0].DefaultView[0][MConst.FIELD_NGAY_CT];
                        }
                        dtMaster.Rows.Add(_row.Row.ItemArray);
                    }

                    // dtdetail holds the single header row, with status forced to 0. A failed
                    // header write shows the message and returns before any detail line is
                    // written.
                    DataTable dtdetail = StartUpTrans.DsTrans.Tables[0].Clone();
                    dtdetail.Rows.Add(StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row.ItemArray);
                    if (!IsSequenceSave)
                    {
                        dtdetail.Rows[0]["status"] = 0;
                    }
                    if (!DataProvider.UpdateDataTable(StartUpTrans.DmctInfo["m_phdbf"].ToString(), "stt_rec", dtdetail, "stt_rec;row_id"))
                    {
                        ExMessageBox.Show(1335, "Lưu không thành công, kiểm tra lại dữ liệu!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }

                    // stt_rec0 is renumbered in the copy only, from "000" upward, before the lines
                    // are written under this stt_rec.
                    RenumberColumn(dtMaster, "stt_rec0");
                    if (!DataProvider.UpdateCtTable(StartUpTrans.DmctInfo["m_ctdbf"].ToString(), dtMaster, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()))
                    {
                        ExMessageBox.Show(1335, "Lưu không thành công, kiểm tra lại dữ liệu!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                    #endregion

                    // A true flag blocks posting and keeps the form in edit mode. The header and
                    // lines have already been written when the checks below run.
                    bool flag = false;

                    // Check data
                    if (!IsSequenceSave)
                    {
                        if (!flag)
                        {
                            if (dsCheckData == null || dsCheckData.Tables[0].Rows.Count == 0)
                                dsCheckData = StartUp.CheckData();

                            dsCheckData.Tables[0].AcceptChanges();

                            if (dsCheckData.Tables.Count > 0)
                            {
                                foreach (DataRowView rowcheck in dsCheckData.Tables[0].DefaultView)
                                {
                                    // Column 0 of each check row holds a code, and only "PH01", a
                                    // repeated voucher number, is acted on. M_trung_so "1" asks
                                    // with No as the default and blocks on No; "2" always blocks;
                                    // any other value lets the save continue.
                                    string checkType = rowcheck[0].ToString();
                                    switch (checkType)
                                    {
                                        case "PH01":
                                            if (StartUpTrans.M_trung_so.Equals("1"))
                                            {
                                                if (ExMessageBox.Show(475, "Có chứng từ trùng số. Số cuối cùng là: [" + GetLastSoct(StartupBase.SysObj, txtMa_qs.Text).Trim() + "]. Có lưu chứng từ này không?",
                                                                     MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                                                {
                                                    txtSo_ct.SelectAll();
                                                    txtSo_ct.Focus();
                                                    flag = true;
                                                }
                                            }
                                            else
                                                if (StartUpTrans.M_trung_so.Equals("2"))
                                                {
                                                    ExMessageBox.Show(480, "Số chứng từ đã tồn tại!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                    txtSo_ct.SelectAll();
                                                    txtSo_ct.Focus();
                                                    flag = true;
                                                }
                                            break;
                                    }
                                    // Each check row is removed once handled, so an emptied cache
                                    // makes the next save call StartUp.CheckData again.
                                    dsCheckData.Tables[0].Rows.Remove(rowcheck.Row);
                                }
                            }
                        }
                    }

                    if (!flag)
                    {
                        // Posting and the audit log run only after both writes succeeded and no
                        // check blocked the save.
                        StartUp.Post();

                        WritePhLog(currActionTask, "V_Nhan");

                        if (!IsSequenceSave)
                        {
                            // Moves the saved header to the position GetiRow returns for its
                            // stt_rec by inserting a copy and removing the original. Example: iRow
                            // 5 and index 2 insert at 2, the original shifts to 6 and is removed.
                            // iRow 2 and index 5 insert at 6, and removing row 2 leaves the copy
                            // at 5.
                            int index = GetiRow(StartUpTrans.DsTrans.Tables[0], StartUpTrans.DsTrans.Tables[1].DefaultView[0][MConst.FIELD_STT_REC].ToString());
                            if (iRow != index)
                            {
                                DataRow rowCurrent = StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row;
                                DataRow rowAdd = StartUpTrans.DsTrans.Tables[0].NewRow();
                                rowAdd.ItemArray = rowCurrent.ItemArray;

                                if (iRow > index)
                                    StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(rowAdd, index);
                                else
                                    StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(rowAdd, index + 1);

                                // Accepting changes marks the inserted copy as unchanged, so the
                                // table does not keep it as a newly added row.
                                StartUpTrans.DsTrans.Tables[0].AcceptChanges();

                                StartUpTrans.DsTrans.Tables[0].Rows.Remove(rowCurrent);
                                StartUpTrans.DsTrans.Tables[0].AcceptChanges();

                                iRow = index;
                            }

                            IsInEditMode.Value = false;
                            currActionTask = ActionTask.View;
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
        /// Writes a three-digit sequence into the column starting at "000", so three rows get
        /// "000", "001" and "002", and the 1001st row gets "1000". A null table or a missing column
        /// leaves everything unchanged.
        /// </summary>
        private void RenumberColumn(DataTable dataTable, string columnName)
        {
            if (dataTable == null || !dataTable.Columns.Contains(columnName))
                return;
            int number = 0;
            foreach (System.Data.DataRow row in dataTable.Rows)
            {
                row[columnName] = string.Format("{0:000}", number++);
            }
        }

        /// <summary>
        /// Returns true without checking during sequence saving or outside edit mode. Otherwise the
        /// header checks run as one chain, so only the first failure is reported, and then every
        /// detail line must have a ma_ns.
        /// </summary>
        private bool CheckValue()
        {
            bool flag = true;
            if (!IsSequenceSave)
            {
                if (IsInEditMode.Value)
                {
                    // Check Data

                    GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);

                    // Pending grid edits have just been committed. A focused lookup box must also
                    // accept its value; otherwise the save stops here with no message of its own.
                    if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
                    {
                        AutoCompleteTextBox ctrl = (Keyboard.FocusedElement as TextBoxAutoComplete).ParentControl;
                        if (ctrl != null)
                        {
                            if (!ctrl.CheckLostFocus())
                            {
                                return false;
                            }
                        }
                    }

                    // A date equal to DateTime.MinValue means nothing was entered. When
                    // M_NGAY_BAT_DAU is set, the date must also be valid and lie between
                    // M_NGAY_BAT_DAU and M_NGAY_KET_THUC.
                    if (txtNgay_ct.dValue == DateTime.MinValue)
                    {
                        ExMessageBox.Show(1380, "Chưa vào ngày hạch toán!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtNgay_ct.Focus();
                        flag = false;
                    }
                    else
                        if (StartUp.M_NGAY_BAT_DAU.HasValue && (!txtNgay_ct.IsValueValid || txtNgay_ct.dValue < StartUp.M_NGAY_BAT_DAU
                                                                || txtNgay_ct.dValue > StartUp.M_NGAY_KET_THUC))
                        {
                            ExMessageBox.Show(1024, "Ngày hạch toán không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            flag = false;
                            txtNgay_ct.Focus();
                        }
                        else
                            if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count == 0)
                            {
                                // With no detail line, a blank one is added and the cursor is put
                                // on its ma_ns cell.
                                ExMessageBox.Show(1390, "Chưa vào chi tiết nhân viên, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                flag = false;
                                NewRowCt();
                                GrdCt.ActiveCell = (GrdCt.Records[0] as DataRecord).Cells["ma_ns"];
                                GrdCt.Focus();
                            }
                            else if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0][MConst.FIELD_MA_QS].ToString().Trim()) && flag)
                            {
                                ExMessageBox.Show(1223, "Chưa vào quyển c.từ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                flag = false;
                                txtMa_qs.IsFocus = true;
                            }
                            else if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0][MConst.FIELD_SO_CT].ToString().Trim()) && flag)
                            {
                                ExMessageBox.Show(440, "Chưa vào số chứng từ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                txtSo_ct.Focus();
                                flag = false;
                            }

                    // This loop runs even when a header check failed. The first line without ma_ns
                    // gets focus, F2 is sent to open the lookup on it, and false is returned. j
                    // follows the grid's record order, which is taken to match the view order.
                    if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                    {
                        int j = 0;
                        foreach (DataRowView row in StartUpTrans.DsTrans.Tables[1].DefaultView)
                        {
                            if (string.IsNullOrEmpty(row["ma_ns"].ToString().Trim()))
                            {
                                // Focus on ma_ns in GridView
                                GrdCt.ActiveCell = (GrdCt.Records[j] as DataRecord).Cells["ma_ns"];
                                GrdCt.Focus();

                                // Show dictionary to select ma_ns
                                WinAPISenkey.SenKey(ModifierKeys.None, Key.F2);
                                return false;
                            }
                            j++;
                        }
                    }
                }
            }
            
            return flag;
        }

        /// <summary>
        /// Parses obj's text as a decimal. defaultvalue is only returned when obj is null; a value
        /// that does not parse yields 0, because TryParse sets result to 0 on failure.
        /// </summary>
        public static decimal ParseDecimal(object obj, decimal defaultvalue)
        {
            decimal result = defaultvalue;
            decimal.TryParse(obj != null ? obj.ToString() : defaultvalue.ToString(), out result);
            return result;
        }

        /// <summary>
        /// Opens the search form with the stored filter settings. When it closes, the grid settings
        /// are reapplied for whichever voucher is then in view.
        /// </summary>
        private void V_Tim()
        {
            try
            {
                currActionTask = ActionTask.View;

                FrmTim f = new FrmTim(StartupBase.SysObj, StartUpTrans.filterId, StartUpTrans.filterView);
                f.Closed += new EventHandler(_FrmTim3_Closed);
                f.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        void _FrmTim3_Closed(object sender, EventArgs e)
        {
            IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
        }
        

        /// <summary>
        /// Shows the browse form over all vouchers, then moves to the record that was active when
        /// it closed.
        /// </summary>
        private void V_Xem()
        {
            currActionTask = ActionTask.View;
            string captionInfo, captionList;
            // CommandInfo holds "info|list" caption pairs chosen by language. The text before the
            // bar titles the info part and the text after it titles the list.
            if (StartUpTrans.M_LAN == "V")
            {
                captionInfo = StartUpTrans.CommandInfo["Vbrowse2"].ToString().Split('|')[0];
                captionList = StartUpTrans.CommandInfo["Vbrowse2"].ToString().Split('|')[1];
            }
            else
            {
                captionInfo = StartUpTrans.CommandInfo["Ebrowse2"].ToString().Split('|')[0];
                captionList = StartUpTrans.CommandInfo["Ebrowse2"].ToString().Split('|')[1];
            }

            // Rows with an empty stt_rec are left out of the browse list.
            DataView view1 = new DataView(StartUpTrans.DsTrans.Tables[0]);
            view1.RowFilter = "stt_rec <> ''";

            FormView frm = new FormView(view1, StartUpTrans.DsTrans.Tables[1].DefaultView, captionInfo, captionList, MConst.FIELD_STT_REC);
            frm.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals(MConst.VIETNAMESE_CODE) ? StartUpTrans.CommandInfo["bar"].ToString() : StartUpTrans.CommandInfo["bar2"].ToString());

            // The browse shows totals of t_t_tt_nt and t_t_tt.
            frm.ListFieldSum = "t_t_tt_nt;t_t_tt";
            //Initialize and Set free fields 
            SmVoucherLib.FreeCodeFieldLib.InitFreeCodeField(StartupBase.SysObj, frm.frmBrw.oBrowseCt, StartUpTrans.Ma_ct, (int)JalroTra.MConst.ObjectType.Vc);
            
            frm.frmBrw.LanguageID = "TNCNCDK_6";
            frm.ShowDialog();

            // The browse index is taken as one less than the header row index, so iRow becomes
            // index + 1. Example: picking the third browse row (index 2) sets iRow 3. Both views
            // are then filtered directly on the picked stt_rec.
            if (frm.DataGrid.ActiveRecord != null)
            {
                int index = (frm.DataGrid.ActiveRecord as DataRecord).DataItemIndex;
                if (index >= 0)
                {
                    iRow = index + 1;

                    string id = (frm.DataGrid.DataSource as DataView)[index][MConst.FIELD_STT_REC].ToString();

                    StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + id + "'";
                    StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + id + "'";

                    IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
                }
            }

        }

        /// <summary>
        /// Cancels the current action. Edit restores the header at iRow and its lines from
        /// DsVitual; add or copy deletes the unsaved voucher through Xoa_vc(0) and goes back to
        /// iOldRow.
        /// </summary>
        private void V_Huy()
        {
            IsInEditMode.Value = false;
            switch (currActionTask)
            {
                case ActionTask.Edit:
                    // The current lines are dropped and the snapshot lines merged back, so lines
                    // added or removed while editing are undone too. This relies on V_Sua having
                    // filled DsVitual.
                    string maxID = StartUpTrans.DsTrans.Tables[0].DefaultView[0][MConst.FIELD_STT_REC].ToString();

                    if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                    {
                        DataRow[] rows = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + maxID + "'");
                        foreach (DataRow row in rows)
                        {
                            StartUpTrans.DsTrans.Tables[1].Rows.Remove(row);
                        }
                    }

                    StartUpTrans.DsTrans.Tables[0].Rows[iRow].ItemArray = DsVitual.Tables[0].Rows[0].ItemArray;
                    StartUpTrans.DsTrans.Tables[1].Merge(DsVitual.Tables[1]);
                    IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
                    break;

                case ActionTask.Add:
                case ActionTask.Copy:
                    // Xoa_vc runs while currActionTask is still Add or Copy and passes that action
                    // to StartUp.DeleteVoucher. The 0 argument differs from the 1 that V_Xoa
                    // passes.
                    if (!string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0][MConst.FIELD_STT_REC].ToString().Trim()))
                        Xoa_vc(0);

                    if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                    {
                        iRow = iOldRow;
                        StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow][MConst.FIELD_STT_REC].ToString());
                    }
                    break;
            }

            currActionTask = ActionTask.None;
        }

        private void V_Xoa()
        {
            // Does nothing for an empty stt_rec; otherwise it writes the audit entry before
            // Xoa_vc(1) removes the voucher.
            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0][MConst.FIELD_STT_REC].ToString().Trim()))
                return;

            // Save audit log
            WritePhLog(ActionTask.Delete, "V_Xoa");

            // Delete
            Xoa_vc(1);
        }
        /// <summary>
        /// Deletes the voucher in view through StartUp.DeleteVoucher, removes its header at iRow
        /// and its lines from DsTrans, then shows a neighbouring voucher. A View or None action is
        /// recorded as Delete, and currActionTask always ends as None.
        /// </summary>
        private void Xoa_vc(int luu_tbl_xoa)
        {
            if (currActionTask == ActionTask.None || currActionTask == ActionTask.View)
                currActionTask = ActionTask.Delete;

            try
            {
                string maxID = StartUpTrans.DsTrans.Tables[0].DefaultView[0][MConst.FIELD_STT_REC].ToString();

                // Update & Delete
                StartUp.DeleteVoucher(maxID, currActionTask, luu_tbl_xoa);

                // Before the header is removed, both views are pointed at the stt_rec of row 0.
                // RemoveAt then takes iRow to be the displayed voucher.
                StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0][MConst.FIELD_STT_REC] + "'";
                StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0][MConst.FIELD_STT_REC] + "'";

                StartUpTrans.DsTrans.Tables[0].Rows.RemoveAt(iRow);

                if (StartUpTrans.DsTrans.Tables[1].Rows.Count > 0)
                {
                    DataRow[] rows = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + maxID + "'");
                    foreach (DataRow row in rows)
                    {
                        StartUpTrans.DsTrans.Tables[1].Rows.Remove(row);
                    }
                }

                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                {
                    // Removing the last row steps the position back by one. Example: 5 rows with
                    // iRow 4 leave 4 rows, so iRow becomes 3. Deleting row 2 of 5 keeps iRow at 2,
                    // which now holds the next voucher.
                    iRow = iRow > StartUpTrans.DsTrans.Tables[0].Rows.Count - 1 ? iRow - 1 : iRow;
                    StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow][MConst.FIELD_STT_REC].ToString());
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }

            currActionTask = ActionTask.None;
        }

        #endregion

        #region Events Handle

        /// <summary>
        /// Reapplies ChangeLanguage and the sua_tien flag. It is called whenever the voucher in
        /// view changes.
        /// </summary>
        private void IsVisibilityFieldsXamDataGrid(string ma_nt)
        {
            IsVisibilityFieldsXamDataGridByMa_NT(ma_nt);
            IsVisibilityFieldsXamDataGridBySua_Tien();
        }

        private void IsVisibilityFieldsXamDataGridByMa_NT(string ma_nt)
        {
            ChangeLanguage();
        }

        private void IsVisibilityFieldsXamDataGridBySua_Tien()
        {
            // IsChecked is read with .Value, which throws if the check box is in its indeterminate
            // state.
            IsCheckedSua_tien.Value = Chksua_tien.IsChecked.Value;
        }

        /// <summary>
        /// Reacts to a new currency only when the lookup value changed and returned a row.
        /// </summary>
        private void txtma_nt_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The binding object stays null until the Loaded handler has run.
            if (Voucher_Ma_nt0 == null)
                return;
            
            if (txtma_nt.IsDataChanged && txtma_nt.RowResult != null)
            {
                // The chosen currency's loai_tg is copied into the header.
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["loai_tg"] = txtma_nt.RowResult["loai_tg"];

                Voucher_Ma_nt0.Value = txtma_nt.Text.Trim() == StartUpTrans.M_ma_nt0;
                Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0][MConst.FIELD_MA_NT].ToString();
                
                IsVisibilityFieldsXamDataGridByMa_NT(txtma_nt.Text.Trim());

                // The base currency sets the rate to 1 in both the box and the header. Any other
                // currency takes the rate for the voucher date from StartUp.GetRates, and the base
                // amounts are then recomputed.
                if (txtma_nt.Text == StartUpTrans.M_ma_nt0.Trim())
                {
                    txtTy_gia.Value = 1;
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0][MConst.FIELD_TY_GIA] = 1;
                }
                else
                {
                    txtTy_gia.Value = StartUp.GetRates(txtma_nt.RowResult[MConst.FIELD_MA_NT].ToString().Trim(), Convert.ToDateTime(txtNgay_ct.Value).Date);
                }
                CalculateTyGia();
            }
        }

        /// <summary>
        /// Ignored while deleting or viewing. An empty rate becomes 0, which CalculateTyGia treats
        /// as no rate, leaving the amounts untouched.
        /// </summary>
        private void txtTy_gia_LostFocus(object sender, RoutedEventArgs e)
        {
            if (currActionTask == ActionTask.Delete || currActionTask == ActionTask.View)
                return;

            if (txtTy_gia.Value == DBNull.Value)
            {
                txtTy_gia.Value = 0;
            }

            CalculateTyGia();
            Ty_Gia_ValueChange.Value = !Ty_Gia_ValueChange.Value;
        }
        
        /// <summary>
        /// Recomputes each grid line's base amounts as foreign amount times rate, rounded to
        /// M_ROUND, then refreshes totals. A rate of 0 changes nothing. Example: luong_nt 1,000 at
        /// rate 23,500 gives luong 23,500,000. A zero product writes the foreign value, which is
        /// then 0, and unparseable cells count as 0.
        /// </summary>
        private void CalculateTyGia()
        {
            decimal M_ty_gia = 0;

            M_ty_gia = txtTy_gia.nValue;

            if (M_ty_gia != 0)
            {
                for (int i = 0; i < GrdCt.Records.Count;i++)
                {
                    decimal M_luong_nt = 0;
                    decimal M_khac_nt = 0;
                    decimal M_tien_nt = 0;
                    decimal M_tien_gt_nt = 0;
                    decimal M_tien_tt_nt = 0;

                    decimal.TryParse((GrdCt.Records[i] as DataRecord).Cells["luong_nt"].Value.ToString(),out M_luong_nt);
                    decimal.TryParse((GrdCt.Records[i] as DataRecord).Cells["khac_nt"].Value.ToString(), out M_khac_nt);
                    decimal.TryParse((GrdCt.Records[i] as DataRecord).Cells["tien_nt"].Value.ToString(), out M_tien_nt);
                    decimal.TryParse((GrdCt.Records[i] as DataRecord).Cells["tien_gt_nt"].Value.ToString(), out M_tien_gt_nt);
                    decimal.TryParse((GrdCt.Records[i] as DataRecord).Cells["tien_tt_nt"].Value.ToString(), out M_tien_tt_nt);

                    (GrdCt.Records[i] as DataRecord).Cells["luong"].Value = (M_luong_nt * M_ty_gia == 0) ? M_luong_nt : LorlaNor.SysFunc.Round(M_luong_nt * M_ty_gia, StartUpTrans.M_ROUND);
                    (GrdCt.Records[i] as DataRecord).Cells["khac"].Value = (M_khac_nt * M_ty_gia == 0) ? M_khac_nt : LorlaNor.SysFunc.Round(M_khac_nt * M_ty_gia, StartUpTrans.M_ROUND);
                    (GrdCt.Records[i] as DataRecord).Cells["tien_gt"].Value = (M_tien_gt_nt * M_ty_gia == 0) ? M_tien_gt_nt : LorlaNor.SysFunc.Round(M_tien_gt_nt * M_ty_gia, StartUpTrans.M_ROUND);
                    (GrdCt.Records[i] as DataRecord).Cells["tien"].Value = (M_tien_nt * M_ty_gia == 0) ? M_tien_nt : LorlaNor.SysFunc.Round(M_tien_nt * M_ty_gia, StartUpTrans.M_ROUND);
                    (GrdCt.Records[i] as DataRecord).Cells["tien_tt"].Value = (M_tien_tt_nt * M_ty_gia == 0) ? M_tien_tt_nt : LorlaNor.SysFunc.Round(M_tien_tt_nt * M_ty_gia, StartUpTrans.M_ROUND);
                }

                UpdateTotalPH();
            }
        }

        /// <summary>
        /// Once the box is cleared, base amounts are recomputed from the rate. The type-name check
        /// limits this to a sender whose type is exactly CheckBox.
        /// </summary>
        private void Chksua_tien_Click(object sender, RoutedEventArgs e)
        {
            IsVisibilityFieldsXamDataGridBySua_Tien();
            if ((bool?)Chksua_tien.IsChecked == false)
            {
                if (sender.GetType().Name.Equals("CheckBox"))
                {
                    CalculateTyGia();
                }
            }
        }

        /// <summary>
        /// Handles a finished cell edit only in edit mode. The rate comes from the header's ty_gia
        /// rather than the text box, and edits are skipped while the detail table still holds
        /// deleted rows that have not been accepted.
        /// </summary>
        private void GrdCt_EditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            try
            {
                if (!IsInEditMode.Value)
                    return;

                decimal M_ty_gia = 0;
                int M_sua_tien = 0;

                int.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString(), out M_sua_tien);
                decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(), out M_ty_gia);

                if (GrdCt.ActiveCell != null && StartUpTrans.DsTrans.Tables[1].GetChanges(DataRowState.Deleted) == null)
                {
                    switch (e.Cell.Field.Name)
                    {
                        // A changed employee code refreshes both names from the lookup row. An
                        // empty dien_giaii takes the header description on the first line and the
                        // line above's text on later lines.
                        case "ma_ns":
                            if (e.Editor.Value == null)
                                return;
                            AutoCompleteTextBox autoC = (e.Editor as ControlHostEditor).GetAutoCompleteControl();

                            if (e.Cell.IsDataChanged)
                            {
                                autoC.SearchInit();
                                if (autoC.RowResult != null)
                                {
                                    e.Cell.Record.Cells["ten_ns"].Value = autoC.RowResult["ten_ns"];
                                    e.Cell.Record.Cells["ten_ns2"].Value = autoC.RowResult["ten_ns2"];

                                    if (string.IsNullOrEmpty(e.Cell.Record.Cells["dien_giaii"].Value.ToString()))
                                    {
                                        if ((e.Cell.Record as DataRecord).Index == 0)
                                            e.Cell.Record.Cells["dien_giaii"].Value = txtDien_giai.Text;
                                        else
                                            e.Cell.Record.Cells["dien_giaii"].Value = (GrdCt.Records[(e.Cell.Record as DataRecord).Index - 1] as DataRecord).Cells["dien_giaii"].Value;
                                    }    
                                }
                            }

                            // A line with no salary yet is filled from ctgtk, using the first row
                            // whose ngay_hl1 is on or before the voucher date and whose ngay_hl2
                            // is on or after it or null, with the date sent as yyyyMMdd text.
                            // luong_thang is used for the M_MA_NT0 currency and luong_thang_nt
                            // otherwise, and the line is then recalculated.
                            if (Convert.ToDecimal(e.Cell.Record.Cells["luong_nt"].Value) == 0)
                            {
                                SqlCommand sqlGetLuong = new SqlCommand("select top(1) isnull(luong_thang, 0) as luong_thang, isnull(luong_thang_nt, 0) as luong_thang_nt, tien_gt, tien_gt_nt from ctgtk where ma_ns like @ma_ns and ngay_hl1 <= @ngay_ct and (ngay_hl2>= @ngay_ct OR ngay_hl2 IS NULL)");
                                sqlGetLuong.Parameters.Add("@ma_ns", SqlDbType.VarChar).Value = autoC.Text;
                                sqlGetLuong.Parameters.Add("@ngay_ct", SqlDbType.VarChar).Value = Convert.ToDateTime(txtNgay_ct.Value).ToString("yyyyMMdd");
                                DataSet tbLuong = StartupBase.SysObj.ExcuteReader(sqlGetLuong);
                                if (tbLuong.Tables.Count > 0)
                                {
                                    if (tbLuong.Tables[0].Rows.Count > 0)
                                    {
                                        if (txtma_nt.Text.Equals(StartupBase.SysObj.GetOption("M_MA_NT0")))
                                        {
                                            e.Cell.Record.Cells["luong_nt"].Value = Convert.ToDecimal(tbLuong.Tables[0].Rows[0]["luong_thang"]);
                                        }
                                        else 
                                        {
                                            e.Cell.Record.Cells["luong_nt"].Value = Convert.ToDecimal(tbLuong.Tables[0].Rows[0]["luong_thang_nt"]);
                                        }
                                        
                                            TienNTChanged(M_ty_gia, e);
                                    }
                                }
                            }
                            break;
                        // Base-side fields go through TienChanged and foreign-side fields through
                        // TienNTChanged; any other column falls through with no recalculation.
                        case "luong":
                            TienChanged(e);
                            break;
                        case "khac_nt":
                            TienNTChanged(M_ty_gia, e);
                            break;
                        case "luong_nt":
                            TienNTChanged(M_ty_gia, e);
                            break;
                        case "tien_gt_nt":
                            TienNTChanged(M_ty_gia, e);
                            break;
                        case "khac":
                            TienChanged(e);
                            break;
                        case "tien_gt":
                            TienChanged(e);
                            break;

                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }

        }

        /// <summary>
        /// Recalculates one line from its foreign amounts: tien_nt = luong_nt + khac_nt and
        /// tien_tt_nt = tien_nt - tien_gt_nt, both rounded to M_ROUND_NT. Example: 12,000,000 +
        /// 500,000 with 11,000,000 deducted gives tien_nt 12,500,000 and tien_tt_nt 1,500,000.
        /// </summary>
        private void TienNTChanged(decimal ty_gia, EditModeEndedEventArgs e)
        {
            if (e.Editor.Value == null)
                return;

            decimal M_luong_nt = 0;
            decimal M_khac_nt = 0;
            decimal M_tien_gt_nt = 0;
            decimal M_tien_nt = 0;
            decimal M_tien_tt_nt = 0;

            decimal.TryParse(e.Cell.Record.Cells["luong_nt"].Value.ToString(), out M_luong_nt);
            decimal.TryParse(e.Cell.Record.Cells["khac_nt"].Value.ToString(), out M_khac_nt);
            decimal.TryParse(e.Cell.Record.Cells["tien_gt_nt"].Value.ToString(), out M_tien_gt_nt);

            M_tien_nt = SysFunc.Round(M_luong_nt + M_khac_nt, StartUpTrans.M_ROUND_NT);

            e.Cell.Record.Cells["tien_nt"].Value = M_tien_nt;

            M_tien_tt_nt = SysFunc.Round(M_tien_nt - M_tien_gt_nt, StartUpTrans.M_ROUND_NT);

            e.Cell.Record.Cells["tien_tt_nt"].Value = M_tien_tt_nt;

            // Unless amounts are entered by hand, each base amount is its foreign amount times
            // ty_gia, rounded to M_ROUND. With ty_gia 0 every product is 0, so the foreign values
            // are copied across unchanged.
            if (Chksua_tien.IsChecked.Value == false)
            {
                e.Cell.Record.Cells["luong"].Value = (M_luong_nt * ty_gia == 0) ? M_luong_nt : LorlaNor.SysFunc.Round(M_luong_nt * ty_gia, StartUpTrans.M_ROUND);
                e.Cell.Record.Cells["khac"].Value = (M_khac_nt * ty_gia == 0) ? M_khac_nt : LorlaNor.SysFunc.Round(M_khac_nt * ty_gia, StartUpTrans.M_ROUND);
                e.Cell.Record.Cells["tien_gt"].Value = (M_tien_gt_nt * ty_gia == 0) ? M_tien_gt_nt : LorlaNor.SysFunc.Round(M_tien_gt_nt * ty_gia, StartUpTrans.M_ROUND);
                e.Cell.Record.Cells["tien"].Value = (M_tien_nt * ty_gia == 0) ? M_tien_nt : LorlaNor.SysFunc.Round(M_tien_nt * ty_gia, StartUpTrans.M_ROUND);
                e.Cell.Record.Cells["tien_tt"].Value = (M_tien_tt_nt * ty_gia == 0) ? M_tien_tt_nt : LorlaNor.SysFunc.Round(M_tien_tt_nt * ty_gia, StartUpTrans.M_ROUND);
            }
            UpdateTotalPH();
        }



        /// <summary>
        /// When the cell really changed, recalculates one line from its base amounts: tien = luong
        /// + khac and tien_tt = tien - tien_gt, rounded to M_ROUND, leaving the foreign side alone.
        /// Example: luong 8,000,000, khac 0 and tien_gt 4,400,000 give tien 8,000,000 and tien_tt
        /// 3,600,000.
        /// </summary>
        private void TienChanged(EditModeEndedEventArgs e)
        {
            if (e.Editor.Value == null)
                return;

            decimal M_luong = 0;
            decimal M_khac = 0;
            decimal M_tien_gt = 0;
            decimal M_tien = 0;
            decimal M_tien_tt = 0;

            decimal.TryParse(e.Cell.Record.Cells["luong"].Value.ToString(), out M_luong);
            decimal.TryParse(e.Cell.Record.Cells["khac"].Value.ToString(), out M_khac);
            decimal.TryParse(e.Cell.Record.Cells["tien_gt"].Value.ToString(), out M_tien_gt);
            
            if (e.Cell.IsDataChanged)
            {
                M_tien = SysFunc.Round(M_luong + M_khac, StartUpTrans.M_ROUND);
                e.Cell.Record.Cells["tien"].Value = M_tien;

                M_tien_tt = SysFunc.Round(M_tien - M_tien_gt, StartUpTrans.M_ROUND);
                e.Cell.Record.Cells["tien_tt"].Value = M_tien_tt;

                UpdateTotalPH();
            }
        }

        /// <summary>
        /// Writes six header totals, each the sum of one amount field over the current voucher's
        /// lines: tien, tien_nt, tien_gt, tien_gt_nt, tien_tt and tien_tt_nt feed t_tien,
        /// t_tien_nt, t_t_gt, t_t_gt_nt, t_t_tt and t_t_tt_nt. Base sums round to M_ROUND and
        /// foreign sums to M_ROUND_NT. Nothing happens in View.
        /// </summary>
        private void UpdateTotalPH()
        {
            try
            {
                if (currActionTask == ActionTask.View)
                    return;

                // Accepting changes clears the detail rows' states, so GetChanges(Deleted) in
                // GrdCt_EditModeEnded returns null again after totals are refreshed.
                StartUpTrans.DsTrans.Tables[1].AcceptChanges();

                decimal D_t_tien_nt = 0;
                decimal D_t_tien = 0;
                decimal D_t_gt = 0;
                decimal D_t_gt_nt = 0;
                decimal D_t_tt = 0;
                decimal D_t_tt_nt = 0;

                //Tong tien
                decimal? temp_t_tien = StartUpTrans.DsTrans.Tables[1].AsEnumerable()
                           .Where(b => b.Field<string>(MConst.FIELD_STT_REC) == StartUpTrans.DsTrans.Tables[0].DefaultView[0][MConst.FIELD_STT_REC].ToString())
                           .Sum(x => x.Field<decimal?>("tien"));
                // Sum skips null amounts. Example: two lines with tien 10,000,000 and 5,500,000
                // give t_tien 15,500,000.
                if (temp_t_tien.HasValue) decimal.TryParse(temp_t_tien.ToString(), out D_t_tien);

                D_t_tien = LorlaNor.SysFunc.Round(D_t_tien, StartUpTrans.M_ROUND);
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien"] = D_t_tien;

                //Tong tien nt
                decimal? temp_t_tien_nt = StartUpTrans.DsTrans.Tables[1].AsEnumerable()
                           .Where(b => b.Field<string>(MConst.FIELD_STT_REC) == StartUpTrans.DsTrans.Tables[0].DefaultView[0][MConst.FIELD_STT_REC].ToString())
                           .Sum(x => x.Field<decimal?>("tien_nt"));
                if (temp_t_tien_nt.HasValue) decimal.TryParse(temp_t_tien_nt.ToString(), out D_t_tien_nt);

                D_t_tien_nt = LorlaNor.SysFunc.Round(D_t_tien_nt, StartUpTrans.M_ROUND_NT);
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt"] = D_t_tien_nt;

                //Tong giam tru
                decimal? temp_t_gt = StartUpTrans.DsTrans.Tables[1].AsEnumerable()
                           .Where(b => b.Field<string>(MConst.FIELD_STT_REC) == StartUpTrans.DsTrans.Tables[0].DefaultView[0][MConst.FIELD_STT_REC].ToString())
                           .Sum(x => x.Field<decimal?>("tien_gt"));
                if (temp_t_gt.HasValue) decimal.TryParse(temp_t_gt.ToString(), out D_t_gt);

                D_t_gt = LorlaNor.SysFunc.Round(D_t_gt, StartUpTrans.M_ROUND);
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_t_gt"] = D_t_gt;

                //Tong giam tru nt
                decimal? temp_t_gt_nt = StartUpTrans.DsTrans.Tables[1].AsEnumerable()
                           .Where(b => b.Field<string>(MConst.FIELD_STT_REC) == StartUpTrans.DsTrans.Tables[0].DefaultView[0][MConst.FIELD_STT_REC].ToString())
                           .Sum(x => x.Field<decimal?>("tien_gt_nt"));
                if (temp_t_gt_nt.HasValue) decimal.TryParse(temp_t_gt_nt.ToString(), out D_t_gt_nt);

                D_t_gt_nt = LorlaNor.SysFunc.Round(D_t_gt_nt, StartUpTrans.M_ROUND_NT);
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_t_gt_nt"] = D_t_gt_nt;

                //Tong thu nhap tinh thue
                decimal? temp_t_tt = StartUpTrans.DsTrans.Tables[1].AsEnumerable()
                           .Where(b => b.Field<string>(MConst.FIELD_STT_REC) == StartUpTrans.DsTrans.Tables[0].DefaultView[0][MConst.FIELD_STT_REC].ToString())
                           .Sum(x => x.Field<decimal?>("tien_tt"));
                if (temp_t_tt.HasValue) decimal.TryParse(temp_t_tt.ToString(), out D_t_tt);

                D_t_tt = LorlaNor.SysFunc.Round(D_t_tt, StartUpTrans.M_ROUND);
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_t_tt"] = D_t_tt;

                //Tong thu nhap tinh thue nt
                decimal? temp_t_tt_nt = StartUpTrans.DsTrans.Tables[1].AsEnumerable()
                           .Where(b => b.Field<string>(MConst.FIELD_STT_REC) == StartUpTrans.DsTrans.Tables[0].DefaultView[0][MConst.FIELD_STT_REC].ToString())
                           .Sum(x => x.Field<decimal?>("tien_tt_nt"));
                if (temp_t_tt_nt.HasValue) decimal.TryParse(temp_t_tt_nt.ToString(), out D_t_tt_nt);

                D_t_tt_nt = LorlaNor.SysFunc.Round(D_t_tt_nt, StartUpTrans.M_ROUND_NT);
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_t_tt_nt"] = D_t_tt_nt;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        
        /// <summary>
        /// Called by the grid and also by the F8 handler, which passes null for both arguments;
        /// neither argument is used.
        /// </summary>
        private bool GrdCt_AddNewRecord(object sender, EditModeEndedEventArgs e)
        {
            return (NewRowCt());
        }

        /// <summary>
        /// Appends a detail line to the voucher in view, with zero amounts and the voucher date, or
        /// today when no date is set. Any failure is logged and returns false. stt_rec0 is derived
        /// from the current largest value, and RenumberColumn reassigns the numbers on save.
        /// </summary>
        private bool NewRowCt()
        {
            try
            {
                DataRow row = StartUpTrans.DsTrans.Tables[1].NewRow();
                row[MConst.FIELD_STT_REC] = StartUpTrans.DsTrans.Tables[0].DefaultView[0][MConst.FIELD_STT_REC];
                
                string maxID = StartUpTrans.DsTrans.Tables[1].AsEnumerable()
                           .Where(b => b.Field<string>(MConst.FIELD_STT_REC) == StartUpTrans.DsTrans.Tables[0].DefaultView[0][MConst.FIELD_STT_REC].ToString())
                           .Max(x => x.Field<string>(MConst.FIELD_STT_REC0));

                row[MConst.FIELD_STT_REC0] = string.Format("{0:000}", maxID);

                row[MConst.FIELD_MA_CT] = StartUpTrans.Ma_ct;
                row[MConst.FIELD_NGAY_CT] = txtNgay_ct.Value == null ? DateTime.Now.Date : txtNgay_ct.Value;
                row["luong"] = 0;
                row["khac"] = 0;
                row["tien"] = 0;
                row["tien_gt"] = 0;
                row["tien_tt"] = 0;
                row["luong_nt"] = 0;
                row["khac_nt"] = 0;
                row["tien_nt"] = 0;
                row["tien_gt_nt"] = 0;
                row["tien_tt_nt"] = 0;

                // FreeCodeFieldLib receives the current detail view and the new row before the row
                // joins the table.
                FreeCodeFieldLib.CarryFreeCodeFields(StartupBase.SysObj, StartUpTrans.Ma_ct, StartUpTrans.DsTrans.Tables[1].DefaultView, row, (int)JalroTra.MConst.ObjectType.Vc);
                
                StartUpTrans.DsTrans.Tables[1].Rows.Add(row);
                return (true);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
                return (false);
            }
        }

        private void GrdCt_RecordDelete(object sender, RecordsDeletedEventArgs e)
        {
            // Focus moves to the Save button at background priority, after the grid's own handling
            // of the deletion has run.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
            {
                (Toolbar.FindName("btnSave") as ToolBarButton).Focus();
            }));

        }

        private void GrdCt_KeyDown(object sender, KeyEventArgs e)
        {
            // In edit mode, Ctrl+N with either Ctrl key adds a line and puts the cursor on its
            // ma_ns cell.
            if (!IsInEditMode.Value)
                return;

            if (Keyboard.IsKeyDown(Key.N) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                NewRowCt();
                GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                GrdCt.ActiveCell = (GrdCt.ActiveRecord as DataRecord).Cells["ma_ns"];
            }
        }

        private void GrdCt_KeyUp(object sender, KeyEventArgs e)
        {
            // F4 adds lines and F8 deletes them, only in edit mode.
            if (!IsInEditMode.Value)
                return;

            switch (e.Key)
            {
                case Key.F4:
                    // Edit mode is started first; if a focused lookup box then rejects its value,
                    // nothing is added. Plain F4 appends a blank line, and Ctrl+F4 inserts a line
                    // when nothing is marked and copies the marked lines otherwise.
                    GrdCt.ExecuteCommand(DataPresenterCommands.StartEditMode);

                    if (Keyboard.FocusedElement.GetType().Name.Equals("TextBoxAutoComplete"))
                    {
                        AutoCompleteTextBox auto = (Keyboard.FocusedElement as TextBoxAutoComplete).ParentControl;
                        if (!auto.CheckLostFocus()) return;
                    }
                    switch (Keyboard.Modifiers)
                    {
                        case ModifierKeys.None:
                            {
                                NewRowCt();
                                GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                                GrdCt.ActiveCell = (GrdCt.ActiveRecord as DataRecord).Cells["ma_ns"];  // Cell o Grid master
                                break;
                            }
                        case ModifierKeys.Control:
                            {
                                DataRecord[] records = ((BasicGridView)GrdCt).GetSelectedRecords().Cast<DataRecord>().ToArray();

                                if (records.Length == 0)
                                    InsertRecord(() => { NewRowCt(); }, GrdCt, "ma_ns");
                                else
                                    CopyMultiRecord(records, GrdCt, "ma_ns");
                                break;
                            }
                    }
                    break;

                case Key.F8:
                    // Asks first, with the question worded for the current line or for the marked
                    // lines; answering No cancels.
                    Record[] reccords = ((BasicGridView)GrdCt).GetSelectedRecords();
                    if (reccords.Length == 0)
                    {
                        if (ExMessageBox.Show(1405, "Có xoá dòng ghi hiện thời không?",
                                             MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                            return;
                    }
                    else
                    {
                        if (ExMessageBox.Show(1073, "Có xoá những dòng ghi đã đánh dấu?",
                                               MessageBoxButton.YesNo, MessageBoxImage.Question,
                                               MessageBoxResult.No) == MessageBoxResult.No)
                            return;
                    }

                    DataRecord rec = GrdCt.ActiveRecord as DataRecord;
                    if (rec == null && reccords.Length != 0) rec = reccords[0] as DataRecord;

                    if (rec != null)
                    {
                        int index = 0;
                        int fieldindex = 0;

                        index = rec.Index;

                        // Deleting the only line adds a blank one first, so the grid never ends up
                        // empty.
                        if (rec.Index == 0)
                        {
                            if (GrdCt.Records.Count == 1)
                                GrdCt_AddNewRecord(null, null);
                        }
                        else
                            if (rec.Index == GrdCt.Records.Count - 1)
                            {
                                index = rec.Index - 1;
                            }

                        fieldindex = GrdCt.ActiveCell == null ? 0 : GrdCt.ActiveCell.Field.Index;

                        GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
                        if (fieldindex >= 0)
                        {
                            // Grid record indexes are used as DefaultView positions, so grid order
                            // must match view order. Without marked lines only the active line is
                            // removed; afterwards the last line is activated and totals are
                            // refreshed.
                            if (reccords.Length == 0)
                                StartUpTrans.DsTrans.Tables[1].Rows.Remove(
                                    StartUpTrans.DsTrans.Tables[1].DefaultView[rec.Index].Row);
                            else
                            {
                                foreach (DataRecord rec1 in reccords)
                                    StartUpTrans.DsTrans.Tables[1].Rows.Remove(
                                        StartUpTrans.DsTrans.Tables[1].DefaultView[rec1.Index].Row);
                            }
                            StartUpTrans.DsTrans.Tables[1].AcceptChanges();
                            if (GrdCt.Records.Count > 0)
                                GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];  // set cell ve row cuoi cung
                            UpdateTotalPH();
                        }
                    }

                    break;
            }

        }

        public override string GetLanguageString(string code, string language)
        {
            // Language strings are supplied by StartUp.
            return StartUp.GetLanguageString(code, language);
        }

        void FormMain_EditModeEnded(object sender, string menuItemName, RoutedEventArgs e)
        {
            // Refreshes the sua_tien flag and the currency state when FormMain raises its
            // edit-mode-ended event.
            IsVisibilityFieldsXamDataGridBySua_Tien();
            Voucher_Ma_nt0.Value = txtma_nt.Text.Trim() == StartUpTrans.M_ma_nt0;
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0][MConst.FIELD_MA_NT].ToString();
        }

        private void txtTy_gia_GotFocus(object sender, RoutedEventArgs e)
        {
            txtTy_gia.SelectAll();

            // In the base currency the rate needs no input, so tabbing is allowed to continue
            // within GrNT and a Tab is sent to pass over the field.
            if (Voucher_Ma_nt0.Value)
            {
                KeyboardNavigation.SetTabNavigation(GrNT, KeyboardNavigationMode.Continue);
                WinAPISenkey.SenKey(ModifierKeys.None, Key.Tab);
            }
        }

        private void txtghi_chu_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // In edit mode, Alt+Enter inserts a line break at the caret and Enter alone jumps to
            // the Save button; both keys are marked handled.
            if (IsInEditMode.Value)
                if (Keyboard.IsKeyDown(Key.Return) && (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt)))
                {
                    System.Windows.Controls.TextBox sd = sender as System.Windows.Controls.TextBox;
                    sd.SelectedText = Environment.NewLine;
                    sd.SelectionStart += Environment.NewLine.Length;
                    sd.SelectionLength = 0;
                    e.Handled = true;
                }
                else
                    if (Keyboard.IsKeyDown(Key.Return))
                    {
                        (Toolbar.FindName("btnSave") as ToolBarButton).Focus();
                        e.Handled = true;
                    }
        }

        private void txtMa_gd_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (FrmTNCNCDK.IsInEditMode.Value)
            {
                // Shows the transaction name in the current language once a lookup row exists.
                if (txtMa_gd.RowResult != null)
                {
                    if (M_LAN.ToUpper().Equals(MConst.VIETNAMESE_CODE))
                        txtTen_gd.Text = txtMa_gd.RowResult["ten_gd"].ToString();
                    else
                        txtTen_gd.Text = txtMa_gd.RowResult["ten_gd2"].ToString();
                }
            }
        }

        /// <summary>
        /// When false, txtDia_chi passes focus on in the direction of travel: Shift+Tab goes back
        /// and anything else goes forward.
        /// </summary>
        private bool dia_chi_focusable = true;


        private void txtDia_chi_GotFocus(object sender, RoutedEventArgs e)
        {
            if (!dia_chi_focusable)
            {
                if (Keyboard.IsKeyDown(Key.Tab) && Keyboard.Modifiers == ModifierKeys.Shift)
                    WinAPISenkey.SenKey(ModifierKeys.Shift, Key.Tab);
                else
                    WinAPISenkey.SenKey(ModifierKeys.None, Key.Tab);
            }
        }

        private void txtMa_tn_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The name is cleared when the lookup found no row; ten_tn is used for Vietnamese and
            // ten_tn2 otherwise.
            txtTen_tn.Text = txtMa_tn.RowResult == null ? "" : txtMa_tn.RowResult[StartUpTrans.M_LAN.Equals(MConst.VIETNAMESE_CODE) ? "ten_tn" : "ten_tn2"].ToString();
        }

        private void txtNgay_ct_LostFocus(object sender, RoutedEventArgs e)
        {
            // IsFocusWithin ignores focus moving between the date box's own parts. In add, edit or
            // copy, a set date is also written to ngay_lct.
            if (!txtNgay_ct.IsFocusWithin)
                if (currActionTask == ActionTask.Add || currActionTask == ActionTask.Edit || currActionTask == ActionTask.Copy)
                {
                    if (txtNgay_ct.dValue != DateTime.MinValue)
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0][MConst.FIELD_NGAY_LCT] = txtNgay_ct.dValue.Date;
                }
        }

        private void txtSo_ct_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void txtMa_qs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Fills the voucher number when focus leaves the book field in edit mode, except on a
            // move to a toolbar button, and only while so_ct is empty. A new number is drawn when
            // none is cached or the book differs from ma_qstmp; otherwise the cached so_cttmp is
            // reused, so leaving the field again with the same book draws no extra numbers.
            if (IsInEditMode.Value)
                if (e.NewFocus == null || !e.NewFocus.GetType().Equals(typeof(ToolBarButton)))
                    if (!string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs"].ToString()))
                    {
                        if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"].ToString().Trim()))
                        {
                            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cttmp"].ToString().Trim())
                                || !StartUpTrans.DsTrans.Tables[0].DefaultView[0][MConst.FIELD_MA_QS].ToString().Trim().Equals(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qstmp"].ToString().Trim()))
                            {
                                txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, txtMa_qs.Text);
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cttmp"] = txtSo_ct.Text;
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qstmp"] = txtMa_qs.Text;
                            }
                            else
                                txtSo_ct.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cttmp"].ToString().Trim();
                        }
                    }
        }
        #endregion

        #region Multi Grid Action

        private void GrdCt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // In edit mode, Ctrl+Up and Ctrl+Down move the active line up or down.
            if (!IsInEditMode.Value)
                return;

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

        /// <summary>
        /// Runs DEL or COPY on the marked lines with ma_ns as the cursor column. A null grid, an
        /// empty selection or any other action does nothing.
        /// </summary>
        protected override void OnMultiRecordAction(BasicGridView grd, string action)
        {
            if (grd == null) 
                return;

            DataRecord[] records = ((BasicGridView)grd).GetSelectedRecords().Cast<DataRecord>().ToArray();

            if (records.Length == 0)
                return;

            string activecolumn = "ma_ns";
            switch (action)
            {
                case "DEL":
                    DelMultiRecord(records, grd as DataGridView, activecolumn);
                    break;
                case "COPY":
                    CopyMultiRecord(records, grd as DataGridView, activecolumn);
                    break;

            }
        }
        
        /// <summary>
        /// Deletes the marked lines after confirmation, then reactivates the line at the old active
        /// position, clamped to the new last line. Example: five lines, active index 4, two
        /// deleted; three remain and index 2 becomes active.
        /// </summary>
        void DelMultiRecord(DataRecord[] reccords, DataGridView grd, string activecolumn)
        {
            if (reccords.Length == 0)
                return;

            if (ExMessageBox.Show(1073, "Có xoá những dòng ghi đã đánh dấu?",
                                    MessageBoxButton.YesNo, MessageBoxImage.Question,
                                    MessageBoxResult.No) == MessageBoxResult.No)
                return;


            grd.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);

            DataRecord rec = grd.ActiveRecord as DataRecord;
            if (rec == null) rec = reccords[0];
            int index = rec.Index;

            DataView tableview = grd.DataSource as DataView;
            DataTable datatable = tableview.Table;
            // Rows are found through the grid's DataView by record index, so the grid must show
            // the view in order.
            foreach (DataRecord rec1 in reccords)
                datatable.Rows.Remove(tableview[rec1.Index].Row);

            datatable.AcceptChanges();
            UpdateTotalPH();

            if (grd.Records.Count == 0)
                return;

            if (index >= grd.Records.Count)
                index = grd.Records.Count - 1;

            grd.ActiveRecord = grd.Records[index];
            return;
        }

        void CopyMultiRecord(DataRecord[] records, DataGridView grd, string activecolumn)
        {
            // Copies go through the base CopyRecord, and totals are refreshed afterwards.
            CopyRecord(records, grd, activecolumn);
            UpdateTotalPH();
        }

        #endregion

        #region Paste mutil record on Multi Grids

        /// <summary>
        /// Before a paste in edit mode, pasted ma_ns codes missing from dmns are registered as
        /// errors. If the base checks then leave no error, the matching dmns rows are loaded into
        /// dsdm for OnPastingLine.
        /// </summary>
        protected override void OnPrepairPasteValuesIn(CellMatrix cells)
        {
            if (!IsEditMode)
                return;

            cells.AddErrorCode("ma_ns", CodeChecker.CheckNotExist("dmns", "ma_ns", cells.GetCodeValues("ma_ns")));

            base.OnPrepairPasteValuesIn(cells);

            if (cells.HasError)
                return;

            dsdm.Clear();
            dsdm.Load("dmns", "ma_ns", cells.GetCodeValues("ma_ns"));
        }

        protected override void OnCompletedPasteValuesIn(CellMatrix cells)
        {
            // Clears the lookup cache once a paste has finished.
            if (dsdm == null)
                return;

            dsdm.Clear();
            base.OnCompletedPasteValuesIn(cells);
        }

        /// <summary>
        /// Pastes one line. Outside edit mode the line is swallowed. An index past the last record
        /// creates a new record, and the line is dropped if that fails.
        /// </summary>
        protected override void OnPastingLine(PasteLineArgs e)
        {
            if (!IsEditMode)
            {
                e.Handled = true;
                return;
            }

            DataGridView grd = e.DataGrid as DataGridView;
            if (grd == null) return;
            int i = e.RecordIndex;
            DataRecord rec = null;

            if (i < grd.Records.Count)
                rec = grd.Records[i] as DataRecord;
            else
            {
                rec = grd.NewRecord();
                if (rec == null)
                    return;
            }

            foreach (DataPastedValue v in e.Values)
            {
                // A null AllowEdit means the setting is unset and the field counts as editable;
                // only an explicit false skips it.
                if (v.Field.Settings.AllowEdit != null && ((bool)v.Field.Settings.AllowEdit) == false)
                    continue;

                Cell cell = rec.Cells[v.Field];
                if (cell == null)
                    continue;

                // CanPaste and AllowPaste accept every value and cell.
                if (!this.CanPaste(rec, v.Field.Name, v.Value))
                    continue;

                if (!this.AllowPaste(cell))
                    continue;

                cell.Value = v.Value;

                DataRowView[] searcheddr;
                DataRowView dr;

                switch (v.Field.Name)
                {
                    // A pasted employee code fills ten_ns and ten_ns2 from the dsdm cache. A code
                    // missing from the cache keeps the pasted value without names.
                    case "ma_ns":
                        {
                            searcheddr = dsdm.FindRows("dmns", "ma_ns", v.Value.ToString());
                            if (searcheddr.Length == 0)
                                continue;
                            dr = searcheddr[0];
                            rec.Cells["ten_ns"].Value = dr["ten_ns"];
                            rec.Cells["ten_ns2"].Value = dr["ten_ns2"];
                            break;
                        }

                }
            }
            // The line is marked handled before the base call, and its amounts are then
            // recalculated.
            e.Handled = true;
            base.OnPastingLine(e);
            CalculateRecocordOnPasted(e, rec);
        }

        private bool CanPaste(DataRecord rec, string colname, object value)
        {
            return true;
        }

        private bool AllowPaste(Cell cell)
        {
            return true;
        }

        /// <summary>
        /// Recomputes a pasted line only when luong_nt was pasted without khac_nt or tien_gt_nt. It
        /// uses the same formulas as TienNTChanged, but takes the rate from txtTy_gia rather than
        /// the header's ty_gia.
        /// </summary>
        private void CalculateRecocordOnPasted(PasteLineArgs e, DataRecord rec)
        {
            DataGridView grd = e.DataGrid as DataGridView;
            if (grd == null) return;

            if (!e.Values.Any(x => x.Field.Name == "khac_nt" || x.Field.Name == "tien_gt_nt")
                && e.Values.Any(x => x.Field.Name == "luong_nt"))
            {
                decimal luong_nt, khac_nt, tien_gt_nt, tien_nt, tien_tt_nt, ty_gia;

                luong_nt = Sys.Data.ToDec(rec.Cells["luong_nt"].Value);
                khac_nt = Sys.Data.ToDec(rec.Cells["khac_nt"].Value);
                tien_gt_nt = Sys.Data.ToDec(rec.Cells["tien_gt_nt"].Value);
                ty_gia = txtTy_gia.nValue;

                tien_nt = SysFunc.Round(luong_nt + khac_nt, StartUpTrans.M_ROUND_NT);
                rec.Cells["tien_nt"].Value = tien_nt;

                tien_tt_nt = SysFunc.Round(tien_nt - tien_gt_nt, StartUpTrans.M_ROUND_NT);
                rec.Cells["tien_tt_nt"].Value = tien_tt_nt;

                if (!Chksua_tien.IsChecked.Value)
                {
                    rec.Cells["luong"].Value = (luong_nt * ty_gia == 0) ? luong_nt : LorlaNor.SysFunc.Round(luong_nt * ty_gia, StartUpTrans.M_ROUND);
                    rec.Cells["khac"].Value = (khac_nt * ty_gia == 0) ? khac_nt : LorlaNor.SysFunc.Round(khac_nt * ty_gia, StartUpTrans.M_ROUND);
                    rec.Cells["tien_gt"].Value = (tien_gt_nt * ty_gia == 0) ? tien_gt_nt : LorlaNor.SysFunc.Round(tien_gt_nt * ty_gia, StartUpTrans.M_ROUND);
                    rec.Cells["tien"].Value = (tien_nt * ty_gia == 0) ? tien_nt : LorlaNor.SysFunc.Round(tien_nt * ty_gia, StartUpTrans.M_ROUND);
                    rec.Cells["tien_tt"].Value = (tien_tt_nt * ty_gia == 0) ? tien_tt_nt : LorlaNor.SysFunc.Round(tien_tt_nt * ty_gia, StartUpTrans.M_ROUND);
                }
            }
        }
        #endregion

    }
}
