/*
 * Runs a voucher form whose header rows live in StartUpTrans.DsTrans.Tables[0] and whose
 * invoice-range detail rows live in Tables[1]. The voucher on screen is chosen by the RowFilter on
 * stt_rec in both tables' DefaultView, and the static iRow holds that voucher's index in
 * Tables[0]. The V_ methods create, copy, save, cancel, delete, browse and step through vouchers
 * by changing those rows and filters. Grid key and edit handlers add and delete detail rows and
 * recompute their counts. Before writing either table through DataProvider, V_Nhan checks every
 * range locally and then through StartUpTrans.CheckQS3 and CheckQS, while DsVitual keeps a
 * snapshot so V_Huy can roll back an unsaved voucher.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using System.Data;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;


using SmErrorLib;
using DalnoLio.ControlLib;
using SmVcLib4;
using DalnoLio;
using LorlaNor;

using SmReport4;
using TalraLix;

using System.Linq;
using System.Data.SqlClient;


#endregion

namespace SOCTQL3
{
    /// <summary>
    /// Interaction logic for FrmArcthd1.xaml
    /// </summary>
    public partial class FrmArcthd1
    {
        /// <summary>
        /// Index in Tables[0] of the voucher on screen, shared through a public static. V_Top and
        /// V_Previous keep it at 1 or above whenever there are two or more rows, and V_Xem maps
        /// browse positions onto it with a +1 offset.
        /// </summary>
        static public Int32 iRow;
        /// <summary>
        /// Value of iRow saved just before a new or copied voucher is appended, so V_Huy can return
        /// to the voucher shown before.
        /// </summary>
        private Int32 iOldRow = 0;
        /// <summary>
        /// Shared edit flag looked up from FormMain's resources. The grid key and edit handlers
        /// return early while it is false.
        /// </summary>
        public static CodeValueBindingObject IsInEditMode;
        /// <summary>
        /// Set to true only when the display language is "V".
        /// </summary>
        private CodeValueBindingObject Voucher_Lan0;
        /// <summary>
        /// Copy of the whole DsTrans taken just before a new or copied voucher is added. V_Huy does
        /// nothing unless this is non-null.
        /// </summary>
        DataSet DsVitual;

        #region Construct
        /// <summary>
        /// Only the language and the system object are set here. Everything that needs resources,
        /// data or toolbar parts waits for the Loaded handler.
        /// </summary>
        public FrmArcthd1()
        {
            InitializeComponent();
            DisplayLanguage = StartupBase.M_LAN;
            BindingSysObj = StartupBase.SysObj;
            this.Loaded += new RoutedEventHandler(FrmSoctql1_Loaded);
        }
        private void FrmSoctql1_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // With any header row the form opens on the last one; otherwise iRow
                // keeps its current value.
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                {
                    iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
                }
                
                // FindResource throws when a key is missing. The catch at the end then skips every
                // later step of setup.
                IsInEditMode = (CodeValueBindingObject)FormMain.FindResource("IsInEditMode");
                Voucher_Lan0 = (CodeValueBindingObject)FormMain.FindResource("Voucher_Lan0");
                
                // One-way binding from the shared flag's Value to IsEditModeProperty, so toggling
                // IsInEditMode.Value anywhere switches the form's edit state.
                Binding binding = new Binding("Value");
                binding.Source = IsInEditMode;
                binding.Mode = BindingMode.OneWay;
                SetBinding(FormTrans.IsEditModeProperty, binding);

                GrdHd.Lan = StartupBase.M_LAN;
                M_LAN = StartupBase.M_LAN;

                //Load số liệu chính (ban đầu)
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                {
                    // Filters both tables to the stt_rec of row iRow before LoadData binds their
                    // views, so the form opens on that voucher. With no header rows, nothing is
                    // bound here.
                    StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                    LoadData();

                    Voucher_Lan0.Value = M_LAN.Trim().Equals("V");
                }
                
                TabInfo.SelectedIndex = 0;

                SetFocusToolbar();
                
                // Hides context-menu items 2 to 10. Each cast must match the item's real type, and
                // item 3 is a Separator. A wrong cast gives null, the Visibility set throws, and
                // the catch below skips SetEnableToolBarSua.
                ToolBarButton tbtnTinhGia = this.Toolbar.FindName("btnVoucherConextMenu") as ToolBarButton;
                (tbtnTinhGia.ContextMenu.Items[2] as MenuItem).Visibility = System.Windows.Visibility.Collapsed;
                (tbtnTinhGia.ContextMenu.Items[3] as Separator).Visibility = System.Windows.Visibility.Collapsed;
                (tbtnTinhGia.ContextMenu.Items[4] as MenuItem).Visibility = System.Windows.Visibility.Collapsed;
                (tbtnTinhGia.ContextMenu.Items[5] as MenuItem).Visibility = System.Windows.Visibility.Collapsed;
                (tbtnTinhGia.ContextMenu.Items[6] as MenuItem).Visibility = System.Windows.Visibility.Collapsed;
                (tbtnTinhGia.ContextMenu.Items[7] as MenuItem).Visibility = System.Windows.Visibility.Collapsed;
                (tbtnTinhGia.ContextMenu.Items[8] as MenuItem).Visibility = System.Windows.Visibility.Collapsed;
                (tbtnTinhGia.ContextMenu.Items[9] as MenuItem).Visibility = System.Windows.Visibility.Collapsed;
                (tbtnTinhGia.ContextMenu.Items[10] as MenuItem).Visibility = System.Windows.Visibility.Collapsed;
                // The Edit button is disabled here and again from FormMain_EditModeEnded.
                SetEnableToolBarSua();
            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); }
        }

        /// <summary>
        /// Binds the header view to the layout's DataContext and the detail view to the grid.
        /// Because both are DefaultViews, later RowFilter changes switch the displayed voucher
        /// without rebinding.
        /// </summary>
        private void LoadData()
        {
            GrdLayout00.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
            GrdHd.DataSource = StartUpTrans.DsTrans.Tables[1].DefaultView;            
        }

        public void SetEnableToolBarSua()
        {
            try
            {
                ToolBarButton btnSua = this.Toolbar.FindName("btnEdit") as ToolBarButton;

                // Queued at ContextIdle, so it runs after pending layout and binding work and its
                // disabled state is not overwritten by that work.
                Action action = delegate { btnSua.IsEnabled = false; btnSua.Opacity = 0.3; };
                btnSua.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, action);
            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); }
        }

        public void ExSetFocusToolBar()
        {
            try
            {
                ToolBarButton btnMoi = this.Toolbar.FindName("btnSave") as ToolBarButton;

                Action action = delegate {
                    btnMoi.Focus();
                };
                // Background priority delays the focus until queued work with higher priority,
                // such as the grid's deletion, has run.
                btnMoi.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, action);
            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); }
        }
        #endregion
        #region public Property

        /// <summary>
        /// If obj is null, the default's own text is parsed instead. When the text is not a number,
        /// TryParse sets result to 0, so the caller gets 0 rather than defaultvalue.
        /// </summary>
        public decimal ParseDecimal(object obj, decimal defaultvalue)
        {
            decimal result = defaultvalue;
            decimal.TryParse(obj != null ? obj.ToString() : defaultvalue.ToString(), out result);
            return result;
        }
        #endregion
        #region Implemented methods
        /// <summary>
        /// Saves the current voucher. It first runs local checks, then range checks in the
        /// database, then writes the header and details, posts, and moves the saved header row to
        /// the index that GetiRow returns. Any failed check leaves edit mode on and writes nothing.
        /// </summary>
        private void V_Nhan()
        {
            Boolean bError = false;
            try
            {
                //check dieu kien

                StartUpTrans.DsTrans.Tables[1].AcceptChanges();
                // Commits the grid's pending cell edit, so the checks below read the values the
                // user just typed.
                GrdHd.ExecuteCommand(Infragistics.Windows.DataPresenter.DataPresenterCommands.EndEditModeAndAcceptChanges);

               

                // The empty-grid check and both date checks all run before any early exit, so
                // several messages can appear one after another.
                if (GrdHd.Records.Count==0)
                {
                    ExMessageBox.Show(1855, StartupBase.SysObj, "Chưa vào các loại hóa đơn!", @"Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    WinAPISenkey.SenKey(ModifierKeys.Alt, Key.D1);

                    bError = true;
                }

                if (txtNgay_lct.dValue == DateTime.MinValue || string.IsNullOrEmpty(txtNgay_lct.Text))
                {
                    ExMessageBox.Show(1860, StartupBase.SysObj, "Chưa vào ngày lập BC!", @"Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNgay_lct.Focus();
                    bError = true;
                }
                if (txtNgay_ph.dValue == DateTime.MinValue || string.IsNullOrEmpty(txtNgay_ph.Text))
                {
                    ExMessageBox.Show(2010, StartupBase.SysObj, "Chưa vào ngày phát hiện!", @"Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNgay_ph.Focus();
                    bError = true;
                }
                if(bError == false)
                {
                    string strQSo = "";
                    string strkh_hdSoCT1 = "", strkh_hdSoCT2 = "";
                    // Walks every detail record and stops at the first blank ma_qs, zero tu, or tu
                    // greater than den. Meanwhile it builds three parallel ';'-joined lists:
                    // codes, from-numbers and to-numbers. Records QS1 1..5 and QS2 10..10 give
                    // "QS1;QS2", "1;10" and "5;10".
                    for (int i=0;i<GrdHd.Records.Count;i++)
                    {
                        DataRecord oclnk = GrdHd.Records[i] as DataRecord;
                         
                        string strma_qs = ((DataRecord)oclnk).Cells["ma_qs"].Value.ToString().Trim();

                        if (string.IsNullOrEmpty(strma_qs))
                        {
                            ExMessageBox.Show(1880, StartupBase.SysObj, "Mã quyển số không được trắng!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            GrdHd.ActiveCell = oclnk.Cells["ma_qs"];
                            GrdHd.ExecuteCommand(Infragistics.Windows.DataPresenter.DataPresenterCommands.StartEditMode);
                            bError = true;
                            break;
                        }    

                        decimal decTu, decDen;
                        decTu = 0; decDen = 0;
                        // A non-numeric or empty cell leaves 0, which the tu check below then
                        // rejects.
                        decimal.TryParse(((DataRecord)oclnk).Cells["tu"].Value.ToString(), out decTu);
                        decimal.TryParse(((DataRecord)oclnk).Cells["den"].Value.ToString(), out decDen);

                        if (decTu==0)
                        {
                            ExMessageBox.Show(1885, StartupBase.SysObj, "Từ số phải lớn hơn 0!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            GrdHd.ActiveCell = oclnk.Cells["tu"];
                            GrdHd.ExecuteCommand(Infragistics.Windows.DataPresenter.DataPresenterCommands.StartEditMode);
                            bError = true;
                            break;
                        }
                        if (decTu>decDen)
                        {
                            ExMessageBox.Show(1890, StartupBase.SysObj, "Từ số lớn hơn đến số!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            GrdHd.ActiveCell = oclnk.Cells["den"];
                            GrdHd.ExecuteCommand(Infragistics.Windows.DataPresenter.DataPresenterCommands.StartEditMode);
                            bError = true;
                            break;
                        }
                        //Check quyen so

                        decimal decsoct1, decsoct2;
                        decsoct1 = 0; decsoct2 = 0;
                        decimal.TryParse(((DataRecord)oclnk).Cells["so_ct1"].Value.ToString(), out decsoct1);
                        decimal.TryParse(((DataRecord)oclnk).Cells["so_ct2"].Value.ToString(), out decsoct2);

                        // The range must lie inside so_ct1..so_ct2, which come from the ma_qs
                        // lookup. With 1..50, a range of 45..55 fails because 55 > 50. Unlike the
                        // checks above, this one does not break, so the loop goes on and builds
                        // the lists.
                        if (((decTu < decsoct1) || (decDen < decsoct1)) || (decTu > decsoct2 || decDen > decsoct2))
                        {
                            ExMessageBox.Show(1895, StartupBase.SysObj, "Hóa đơn không thuộc quyển chứng từ hiện hành!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            GrdHd.ActiveCell = oclnk.Cells["tu"];
                            GrdHd.ExecuteCommand(Infragistics.Windows.DataPresenter.DataPresenterCommands.StartEditMode);
                            bError = true;
                        }

                        if (string.IsNullOrEmpty(strQSo) == false)
                        {
                            strQSo = strQSo + ";";
                            strkh_hdSoCT1 = strkh_hdSoCT1 + ";";
                            strkh_hdSoCT2 = strkh_hdSoCT2 + ";";
                        }

                        strQSo = strQSo + strma_qs;
                        if (decTu < 0 || decDen < 0)
                        {
                            strkh_hdSoCT1 = strkh_hdSoCT1 + decTu;
                            strkh_hdSoCT2 = strkh_hdSoCT2 + decDen;

                        }
                        else
                        {
                            strkh_hdSoCT1 = strkh_hdSoCT1 + decTu;
                            strkh_hdSoCT2 = strkh_hdSoCT2 + decDen;
                        }


                    }

                    if (bError == false)
                    {
                        // Database check of all ranges at once. The first table holds the status
                        // code and the second a code of the book. The third holds a 1-based record
                        // number, hence the "- 1" when the offending cell is activated.
                        DataSet ds1 = StartUpTrans.CheckQS3(strQSo, strkh_hdSoCT1, strkh_hdSoCT2, "2;3;5");
                        if (ds1.Tables.Count > 0)
                        {
                            int iTrangThai = Convert.ToInt32(ds1.Tables[0].Rows[0][0]);
                            string strSoHieuQS = ds1.Tables[1].Rows[0][0].ToString().Trim();
                            int intCurRows = Convert.ToInt32(ds1.Tables[2].Rows[0][0]);
                            if (iTrangThai == 1)
                            {
                                string strTenTrangThai = ds1.Tables[3].Rows[0]["ten_tthd"].ToString().Trim().ToLower();
                                ExMessageBox.Show(1905, FormTrans.SysO, "Số hóa đơn của ký hiệu [" + strSoHieuQS + "] đã [" + strTenTrangThai + "]!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                GrdHd.ActiveCell = ((DataRecord)GrdHd.Records[intCurRows - 1]).Cells["tu"];
                                GrdHd.ExecuteCommand(Infragistics.Windows.DataPresenter.DataPresenterCommands.StartEditMode);
                                bError = true;
                            }

                        }
                    }

                    // The duplicate-number check runs only when the joined from-list and to-list
                    // differ. If every record has tu equal to den, as in "7;9" against "7;9", it
                    // is skipped.
                    if (bError == false && !strkh_hdSoCT1.Equals(strkh_hdSoCT2))
                    {
                        // Passes the report date as yyyyMMdd and the user id, which goes through
                        // Int16 before becoming int. Status 3 marks numbers already used.
                        DataSet ds = StartUpTrans.CheckQS(strQSo, txtNgay_lct.dValue.ToString("yyyyMMdd"), (int)Convert.ToInt16(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString()), strkh_hdSoCT1, strkh_hdSoCT2, "1");
                        if (ds.Tables.Count > 0)
                        {
                            int iTrangThai = Convert.ToInt32(ds.Tables[0].Rows[0][0]);
                            if (iTrangThai == 3) // Báo trùng số
                            {
                                string strSoHieuQS = ds.Tables[1].Rows[0][0].ToString().Trim();
                                int intCurRows = Convert.ToInt32(ds.Tables[2].Rows[0][0]);
                                ExMessageBox.Show(1910, FormTrans.SysO, "Số hóa đơn của ký hiệu [" + strSoHieuQS + "] đã sử dụng!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                GrdHd.ActiveCell = ((DataRecord)GrdHd.Records[intCurRows - 1]).Cells["tu"];
                                GrdHd.ExecuteCommand(Infragistics.Windows.DataPresenter.DataPresenterCommands.StartEditMode);
                                bError = true;
                            }
                        }
                    }
                }


                if (bError == false)
                {
                    // An empty unit code on the header is filled from the M_MA_DVCS option before
                    // saving.
                    if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"].ToString()))
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"] = StartupBase.SysObj.GetOption("M_MA_DVCS").ToString();


                    // Only the shown header row is copied into a one-row clone, with ngay_ph taken
                    // from the date box. The copy goes to the table named by DmctInfo["m_phdbf"],
                    // keyed on stt_rec.
                    DataTable dt = StartUpTrans.DsTrans.Tables[0].Clone();
                    dt.Rows.Add(StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row.ItemArray);
                    dt.Rows[0]["ngay_ph"] = txtNgay_ph.dValue.Date;

                    DataProvider.UpdateDataTable(StartupBase.SysObj, StartUpTrans.DmctInfo["m_phdbf"].ToString(), "stt_rec", dt, "stt_rec;row_id");

                    DataTable dt1 = StartUpTrans.DsTrans.Tables[1].Clone();
                    // Every visible detail row is stamped with the current ma_ct before being
                    // copied. The target table is the first ';'-separated entry of
                    // DmctInfo["m_ctdbf"].
                    foreach (DataRowView dr in StartUpTrans.DsTrans.Tables[1].DefaultView)
                    {
                        dr["ma_ct"] = StartupBase.Ma_ct;
                        dt1.Rows.Add(dr.Row.ItemArray);
                    }


                    if (!DataProvider.UpdateCtTable(StartupBase.SysObj, (StartUpTrans.DmctInfo["m_ctdbf"].ToString()).Split(';')[0], dt1, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()))
                    {
                        // On failure the method returns with edit mode still on and the action
                        // task unchanged, so the user can correct the data and save again.
                        ExMessageBox.Show(1915, StartupBase.SysObj, "Lưu không thành công, kiểm tra lại dữ liệu!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                    StartUp.Post();
                    // Position that GetiRow gives for this voucher's stt_rec after posting. When
                    // it differs from iRow, the header row is moved there.
                    int iCurrentRow = GetiRow(StartUpTrans.DsTrans.Tables[0], StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString());

                    //check Update, nhap lap, copy, duyet --> kiem tra dong dang dung so voi so doi moi
                    if (iRow != iCurrentRow)
                    {

                        // neu so rec khac, tuc la update, nhap lap va copy
                        // Copy de retreive lai DataRow 

                        DataRow oldDpr = StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row;
                        // Moves the row by inserting a copy and then removing the original.
                        // Example: iRow 5 and target 2 inserts at 2, the original shifts to 6 and
                        // is removed. With iRow 2 and target 5 the copy goes in at 6, and removing
                        // the original at 2 brings it down to 5.
                        DataRow dpr = StartUpTrans.DsTrans.Tables[0].NewRow();
                        dpr.ItemArray = oldDpr.ItemArray;

                        // so rec thay doi, copy xong xoa dong nay
                        if (iRow > iCurrentRow)
                            StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(dpr, iCurrentRow);
                        else
                            StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(dpr, iCurrentRow + 1);
                        StartUpTrans.DsTrans.Tables[0].AcceptChanges();
                        StartUpTrans.DsTrans.Tables[0].Rows.Remove(oldDpr);
                        StartUpTrans.DsTrans.Tables[0].AcceptChanges();
                        iRow = iCurrentRow;
                    }

                    // Leaving edit mode and clearing the task happen only when every step above
                    // succeeded.
                    IsInEditMode.Value = false;

                    FormTrans.currActionTask = SmDefine.ActionTask.None;
                }
            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); }
        }
        /// <summary>
        /// Starts a new voucher. DataProvider.NewTrans supplies the stt_rec, and an empty result
        /// leaves everything unchanged.
        /// </summary>
        private void V_Moi()
        {
            try
            {
                String stt_rec = DataProvider.NewTrans(StartupBase.SysObj, StartupBase.Ma_ct, StartUpTrans.Ws_Id);
                if (!string.IsNullOrEmpty(stt_rec))
                {
                    // Snapshot taken before any row is added, for V_Huy.
                    DsVitual = StartUpTrans.DsTrans.Copy();

                    DataRow newRow = StartUpTrans.DsTrans.Tables[0].NewRow();
                    newRow["stt_rec"] = stt_rec;
                    newRow["ma_ct"] = StartupBase.Ma_ct;
                    // The date already in the box is kept when SysFunc.CheckValidNgayKs accepts
                    // it. Otherwise today's date is used.
                    if (SysFunc.CheckValidNgayKs(StartupBase.SysObj, txtNgay_lct.dValue))
                    {
                        newRow["ngay_lct"] = txtNgay_lct.dValue.Date;
                    }
                    else
                    {
                        newRow["ngay_lct"] = DateTime.Now.Date;
                    }
                    StartUpTrans.DsTrans.Tables[0].Rows.Add(newRow);

                    DataRow newRowDt = StartUpTrans.DsTrans.Tables[1].NewRow();
                    newRowDt["stt_rec"] = stt_rec;
                    // Each new voucher starts with one detail row numbered "001". NewRowCtHD
                    // numbers later rows from the highest existing number.
                    newRowDt["stt_rec0"] = "001";
                    newRowDt["ma_ct"] = StartupBase.Ma_ct;

                    StartUpTrans.DsTrans.Tables[1].Rows.Add(newRowDt);

                    StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                    StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";

                    // The new header is the last row, so iRow points to it and iOldRow keeps the
                    // previous voucher for a cancel.
                    iOldRow = iRow;
                    iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
                    IsInEditMode.Value = true;
                    FormTrans.currActionTask = SmDefine.ActionTask.Add;

                    // The focus is queued at Background so it runs after the filters have
                    // refreshed the bound controls.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { txtto_chuc.Focus(); }));
                }
            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); }
        }

        private void V_Sua()
        {
            
        }
        /// <summary>
        /// Does nothing when the shown voucher has no stt_rec. Otherwise it opens the copy dialog,
        /// and the work happens in its Closed handler.
        /// </summary>
        private void V_Copy()
        {
            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim())) return;
            FrmARCTHD1Copy formcopy = new FrmARCTHD1Copy();
            formcopy.Closed += _formcopy_Closed;
            formcopy.ShowDialog();
        }

        /// <summary>
        /// Copies the voucher at row iRow into a new voucher when the dialog's isCopy is set. The
        /// header takes a new stt_rec and the date from FrmARCTHD1Copy.ngay_ct. The task is set to
        /// Copy before NewTrans is called, so an empty stt_rec still leaves it as Copy.
        /// </summary>
        void _formcopy_Closed(object sender, EventArgs e)
        {
            if ((sender as FrmARCTHD1Copy).isCopy)
            {
                FormTrans.currActionTask = SmDefine.ActionTask.Copy;

                String stt_rec = DataProvider.NewTrans(StartupBase.SysObj, StartupBase.Ma_ct, StartUpTrans.Ws_Id);
                if (!string.IsNullOrEmpty(stt_rec))
                {
                    DsVitual = StartUpTrans.DsTrans.Copy();
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { txtto_chuc.Focus(); }));
                    DataRow newRow = StartUpTrans.DsTrans.Tables[0].NewRow();
                    newRow.ItemArray = StartUpTrans.DsTrans.Tables[0].Rows[iRow].ItemArray;
                    newRow["stt_rec"] = stt_rec;
                    newRow["ngay_lct"] = FrmARCTHD1Copy.ngay_ct;
                    StartUpTrans.DsTrans.Tables[0].Rows.Add(newRow);

                    if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                    {
                        // The source details are chosen while the header view still shows the
                        // source voucher, before the filters below change. Select returns a fixed
                        // array, so adding copies inside the loop does not disturb it.
                        DataRow[] rows = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'");
                        foreach (DataRow rw in rows)
                        {
                            DataRow oldDr = StartUpTrans.DsTrans.Tables[1].NewRow();
                            oldDr.ItemArray = rw.ItemArray;
                            oldDr["stt_rec"] = stt_rec;
                            StartUpTrans.DsTrans.Tables[1].Rows.Add(oldDr);
                        }
                    }
                    iOldRow = iRow;
                    iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;

                    StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";

                    StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";


                    IsInEditMode.Value = true;

                }
            }
        }
        /// <summary>
        /// Cancels the current edit. Edit rebuilds the header at iRow from the snapshot's first
        /// header row and merges back the snapshot's details. Add and Copy delete the unsaved
        /// voucher through V_Xoa and return to iOldRow.
        /// </summary>
        private void V_Huy()
        {
            IsInEditMode.Value = false;
            if (DsVitual != null && StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
            {
                switch (FormTrans.currActionTask)
                {
                    case SmDefine.ActionTask.Edit:
                        FormTrans.currActionTask = SmDefine.ActionTask.None;
                        string sttrec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                        // Both views are pointed at row 0 while rows for sttrec are removed and
                        // row iRow is replaced. They are then filtered back to sttrec.
                        StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";
                        StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";

                        if (StartUpTrans.DsTrans.Tables[1].Rows.Count > 0)
                        {
                            DataRow[] dc = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + sttrec + "'");
                            foreach (DataRow dr in dc)
                            {
                                StartUpTrans.DsTrans.Tables[1].Rows.Remove(dr);
                            }
                        }


                        StartUpTrans.DsTrans.Tables[0].Rows.RemoveAt(iRow);
                        DataRow newdr = StartUpTrans.DsTrans.Tables[0].NewRow();
                        newdr.ItemArray = DsVitual.Tables[0].Rows[0].ItemArray;
                        StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(newdr, iRow);
                        StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + sttrec + "'";
                        StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + sttrec + "'";
                        StartUpTrans.DsTrans.Tables[1].Merge(DsVitual.Tables[1]);
                        break;
                    case SmDefine.ActionTask.Add:
                    case SmDefine.ActionTask.Copy:
                        // V_Xoa keeps the Add or Copy task when it calls StartUp.DeleteVoucher. It
                        // also refuses the delete when the database check reports status 1.
                        V_Xoa();
                        if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                        {
                            iRow = iOldRow;
                            StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
                            StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
                        }
                        break;
                }
                
            }
        }

        /// <summary>
        /// Deletes the shown voucher after the database confirms that none of its ranges has status
        /// 1. Only each record's den value is sent, as both the from-list and the to-list.
        /// </summary>
        private void V_Xoa()
        {
            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim())) return;

            string strkh_hd = "", strQSo = "";

            for (int i = 0; i < GrdHd.Records.Count; i++)
            {
                DataRecord oclnk = GrdHd.Records[i] as DataRecord;

                string strma_qs = ((DataRecord)oclnk).Cells["ma_qs"].Value.ToString().Trim();

                decimal decDen;
                decDen = 0;
                decimal.TryParse(((DataRecord)oclnk).Cells["den"].Value.ToString(), out decDen);

                if (string.IsNullOrEmpty(strQSo) == false)
                {
                    strQSo = strQSo + ";";
                    strkh_hd = strkh_hd + ";";
                }

                strQSo = strQSo + strma_qs;
                strkh_hd = strkh_hd + decDen;

            }



            DataSet ds = StartUpTrans.CheckQS(strQSo, strkh_hd, strkh_hd, "1;2");
            if (ds.Tables.Count > 0)
            {
                int iTrangThai = Convert.ToInt32(ds.Tables[0].Rows[0][0]);
                string strSoHieuQS = ds.Tables[1].Rows[0][0].ToString().Trim();
                int intCurRows = Convert.ToInt32(ds.Tables[2].Rows[0][0]);
                if (iTrangThai == 1)
                {
                    string strTenTrangThai = ds.Tables[3].Rows[0]["ten_tthd"].ToString().Trim().ToLower();
                    ExMessageBox.Show(1935, FormTrans.SysO, "Số hóa đơn của ký hiệu [" + strSoHieuQS + "] đã [" + strTenTrangThai + "]. Không xóa được!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
            }

            // A new or copied voucher keeps its Add or Copy task. Any other task becomes Delete
            // before StartUp.DeleteVoucher is called.
            if (FormTrans.currActionTask != SmDefine.ActionTask.Add && FormTrans.currActionTask != SmDefine.ActionTask.Copy) FormTrans.currActionTask = SmDefine.ActionTask.Delete;
            try
            {
                String stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                StartUp.DeleteVoucher(stt_rec, FormTrans.currActionTask);

                // The views are filtered to row 0 before row iRow is removed and its details
                // deleted.
                StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";
                StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";
                StartUpTrans.DsTrans.Tables[0].Rows.RemoveAt(iRow);


                if (StartUpTrans.DsTrans.Tables[1].Rows.Count > 0)
                {
                    DataRow[] dc = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + stt_rec + "'");
                    foreach (DataRow dr in dc)
                    {
                        StartUpTrans.DsTrans.Tables[1].Rows.Remove(dr);
                    }
                }


                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                {
                    // Clamps iRow after the removal. With four rows and iRow 3, the count drops to
                    // 3, so iRow becomes 2. Any other index keeps its value and now names the row
                    // that followed.
                    iRow = iRow > StartUpTrans.DsTrans.Tables[0].Rows.Count - 1 ? iRow - 1 : iRow;
                    StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
                    StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
                }
            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); }
            // Outside the try, so the task returns to None even after a failure. A refused delete
            // returns earlier and keeps the task.
            FormTrans.currActionTask = SmDefine.ActionTask.None;
        }
        private void V_In()
        {
            FrmIn oFrmRpt = new FrmIn();
            oFrmRpt.ShowDialog();
        }
        private void V_Xem()
        {
            FormTrans.currActionTask = SmDefine.ActionTask.None;
            string bar;
            string bar2;


            // The browse settings entry is split on '|'. Its first part goes to FormView as bar
            // and its second as bar2. The language picks the Vbrowse1 or Ebrowse1 entry.
            if (StartupBase.M_LAN.Equals("V"))
            {
                bar = StartUpTrans.CommandInfo["Vbrowse1"].ToString().Split('|')[0];
                bar2 = StartUpTrans.CommandInfo["Vbrowse1"].ToString().Split('|')[1];
            }
            else
            {

                bar = StartUpTrans.CommandInfo["Ebrowse1"].ToString().Split('|')[0];
                bar2 = StartUpTrans.CommandInfo["Ebrowse1"].ToString().Split('|')[1];
            }

            DataTable oGrid1 = StartUpTrans.DsTrans.Tables[0].Copy();
            // The browse list leaves out header row 0. Grid position i therefore stands for table
            // row i + 1, which is why iRow is set to index + 1 below.
            oGrid1.Rows.RemoveAt(0);

            FormView frmView = new FormView(StartupBase.SysObj, oGrid1.DefaultView, StartUpTrans.DsTrans.Tables[1].DefaultView, bar, bar2, "stt_rec");
            frmView.frmBrw.Title = SysFunc.Cat_Dau((StartupBase.M_LAN.Equals("V")) ? StartUpTrans.CommandInfo["bar"].ToString() : StartUpTrans.CommandInfo["bar2"].ToString());

            frmView.ListFieldSum = "so_luong";
            frmView.frmBrw.LanguageID = "SOCTQL3_4";
            frmView.ShowDialog();

            // If the browse closes with a record selected, both views are filtered to that
            // voucher. Otherwise the current voucher stays.
            if (frmView.DataGrid.ActiveRecord != null)
            {
                var index = (frmView.DataGrid.ActiveRecord as DataRecord).DataItemIndex;
                if (index >= 0)
                {
                    String stt_rec = ((frmView.DataGrid.DataSource as DataView)[index]["stt_rec"]).ToString();
                    iRow = index + 1;
                    StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                    StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                }
            }
        }
        /// <summary>
        /// Opens the search dialog with the filter id and view from StartUpTrans, after clearing
        /// the action task.
        /// </summary>
        private void V_Tim()
        {
            try
            {

                FormTrans.currActionTask = SmDefine.ActionTask.None;
                FrmTim3 frmTim = new FrmTim3(StartupBase.SysObj, StartUpTrans.filterId, StartUpTrans.filterView);
                SysFunc.LoadIcon(frmTim);
                frmTim.ShowDialog();
                
            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); }
        }

        /// <summary>
        /// Each navigation method sets iRow and then filters both tables through StartUp.DataFilter
        /// using that row's stt_rec.
        /// </summary>
        private void V_Bottom()
        {
            iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
            StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
        }
        private void V_Previous()
        {
            // Stops at index 1, so row 0 is never reached by stepping back, to match V_Top and
            // V_Xem.
            if (iRow > 1) iRow--;
            StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
        }
        private void V_Next()
        {
            if (iRow < StartUpTrans.DsTrans.Tables[0].Rows.Count - 1) iRow++;
            StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
           
        }

        private void V_Top()
        {
            // Goes to row 1 when there are two or more rows, and to row 0 otherwise.
            iRow = (StartUpTrans.DsTrans.Tables[0].Rows.Count < 2) ? 0 : 1;
            StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
        }

       
        /// <summary>
        /// Appends a detail row to the shown voucher. Its stt_rec0 is one more than the highest
        /// existing stt_rec0, zero-padded to three digits: "007" gives "008". The maximum is a
        /// string comparison, which follows numeric order only because the numbers are fixed-width.
        /// </summary>
        private void NewRowCtHD()
        {
            //Thêm dòng tạm thời
            DataRow dr = StartUpTrans.DsTrans.Tables[1].NewRow();
            dr["stt_rec"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];

            int iColStt_Row = 0;
            int iTemp = 0;
            var qrRow = from r in StartUpTrans.DsTrans.Tables[1].AsEnumerable()
                        where r.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()
                        select r.Field<string>("stt_rec0");

            // With no grid records the count stays at 0, so the first row becomes "001". A maximum
            // that is not numeric also gives "001".
            if (GrdHd.Records.Count > 0)
            {
                var maxColumn = qrRow.Max();
                if(maxColumn!=null)
                    int.TryParse(maxColumn.ToString(), out iColStt_Row);
            }
            iTemp = iColStt_Row;
            iTemp++;

            dr["stt_rec0"] = String.Format("{0:000}", iTemp);
            dr["ma_ct"] = StartupBase.Ma_ct;
            StartUpTrans.DsTrans.Tables[1].Rows.Add(dr);

            
        }

        /// <summary>
        /// After records are deleted, focus goes to the Save button.
        /// </summary>
        private void GrdCtHD_RecordDelete(object sender, Infragistics.Windows.DataPresenter.Events.RecordsDeletedEventArgs e)
        {
            ExSetFocusToolBar();
        }

        /// <summary>
        /// Called with null arguments from the F8 handler, so it must not use sender or e.
        /// </summary>
        private bool GrdCtHD_AddNewRecord(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            NewRowCtHD();
            return true;
        }

        private void GrdCtHD_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (IsInEditMode.Value == false) return;
            // Ctrl+N adds a detail row and activates the last record, which is the new one.
            if (Keyboard.IsKeyDown(Key.N) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {                
                NewRowCtHD();
                GrdHd.ActiveRecord = GrdHd.Records[GrdHd.Records.Count - 1];               
            }
        }

        private void GrdCtHD_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (IsInEditMode.Value == false) return;
            switch (e.Key)
            {
                // F4 adds a row and puts the active cell in its first field.
                case System.Windows.Input.Key.F4:
                    NewRowCtHD();

                    GrdHd.ActiveRecord = GrdHd.Records[GrdHd.Records.Count - 1];
                    GrdHd.ActiveCell = (GrdHd.ActiveRecord as DataRecord).Cells[0];
                    break;
                case System.Windows.Input.Key.F8:

                    // The question defaults to No, so pressing Enter keeps the row.
                    if (ExMessageBox.Show(1940, StartupBase.SysObj,
                    "Có xóa dòng ghi hiện thời không?","Thông báo", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No)
                    == MessageBoxResult.No) { return; }

                    var rowEditing = GrdHd.ActiveRecord as DataRecord;
                    if (rowEditing != null)
                    {
                        int index = 0;
                        int cellIndex = 0;
                        Cell colEditing = GrdHd.ActiveCell;

                        index = rowEditing.Index;
                        // Deleting the only record first adds a blank row, so the grid still has
                        // one row afterwards.
                        if (rowEditing.Index == 0)
                        {
                            if (GrdHd.Records.Count == 1)
                                GrdCtHD_AddNewRecord(null, null);
                        }
                        else if (rowEditing.Index == GrdHd.Records.Count - 1)
                        {
                            index = rowEditing.Index - 1;
                        }

                        cellIndex = GrdHd.ActiveCell == null ? 0 : GrdHd.ActiveCell.Field.Index;



                        // Drops the pending cell edit before the row is removed, so the grid does
                        // not write into a row that no longer exists.
                        GrdHd.ExecuteCommand(Infragistics.Windows.DataPresenter.DataPresenterCommands.EndEditModeAndDiscardChanges);
                        if (cellIndex >= 0)
                        {
                            // The row is taken from the record's own data item, whatever the view's
                            // order.
                            StartUpTrans.DsTrans.Tables[1].Rows.Remove((rowEditing.DataItem as DataRowView).Row);
                            // AcceptChanges makes the removal final in the table. The last
                            // remaining record then becomes active.
                            StartUpTrans.DsTrans.Tables[1].AcceptChanges();

                            if (GrdHd.Records.Count > 0)
                                GrdHd.ActiveRecord = GrdHd.Records[GrdHd.Records.Count - 1];
                        }


                    }
                    break;
            }
            if (Keyboard.IsKeyDown(Key.Tab) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
            }
        }

        #endregion
        #region "Các sự kiện procedure"

        /// <summary>
        /// Reacts as each detail cell leaves edit mode. A changed ma_qs fills the book fields from
        /// the lookup. A changed tu or den recomputes so_luong as den - tu + 1: tu 101 and den 150
        /// give 50.
        /// </summary>
        private void GrdHd_PreviewEditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            if (IsInEditMode.Value == false) return;
            switch (e.Cell.Field.Name)
            {
                case "ma_qs":
                    if (e.Cell.IsDataChanged)
                    {
                        var autoComleted = ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
                        if (!autoComleted.Text.Trim().Equals(""))
                        {
                            // If the text was typed without picking a suggestion, RowResult is
                            // empty. SearchInit is called to try to resolve it before the fields
                            // are copied.
                            if (autoComleted.RowResult == null)
                                autoComleted.SearchInit();
                            if (autoComleted.RowResult != null)
                            {
                                e.Cell.Record.Cells["kyhieu_hd"].Value = autoComleted.RowResult["so_seri"];
                                e.Cell.Record.Cells["mau_hd"].Value = autoComleted.RowResult["mau_hd"];
                                e.Cell.Record.Cells["ten_loai_hd_thue"].Value = autoComleted.RowResult["ten_loai_hd_thue"];
                                e.Cell.Record.Cells["so_ct1"].Value = autoComleted.RowResult["so_ct1"];
                                e.Cell.Record.Cells["so_ct2"].Value = autoComleted.RowResult["so_ct2"];
                            }
                        }
                    }
                    break;
                case "tu":
                    decimal decTu, decDen;
                    decimal.TryParse(e.Cell.Record.Cells["tu"].Value.ToString(), out decTu);
                    // Checks the single number tu..tu. The den editor is made writable first, so
                    // every edit of tu decides again whether it stays locked.
                    DataSet ds = StartUpTrans.CheckQS(e.Cell.Record.Cells["ma_qs"].Value.ToString(), txtNgay_lct.dValue.ToString("yyyyMMdd"), (int)Convert.ToInt16(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString()), decTu.ToString(), decTu.ToString(), "1");
                    (CellValuePresenter.FromCell(e.Cell.Record.Cells["den"]).Editor as NumericTextBox).IsReadOnly = false;
                    if (ds.Tables.Count > 0)
                    {
                        int iTrangThai = Convert.ToInt32(ds.Tables[0].Rows[0][0]);
                        // Status 3 locks den to the value of tu and makes it read-only, so the
                        // range covers one number and so_luong is 1.
                        if (iTrangThai == 3)
                        {
                            (CellValuePresenter.FromCell(e.Cell.Record.Cells["den"]).Editor as NumericTextBox).IsReadOnly = true;
                            e.Cell.Record.Cells["den"].Value = e.Cell.Value;
                        }
                    }
                    decimal.TryParse(e.Cell.Record.Cells["den"].Value.ToString(), out decDen);
                    e.Cell.Record.Cells["so_luong"].Value = decDen - decTu + 1;
                    break;
                case "den":
                    decimal decTuSo, decDenSo;
                    decimal.TryParse(e.Cell.Record.Cells["tu"].Value.ToString(), out decTuSo);
                    decimal.TryParse(e.Cell.Record.Cells["den"].Value.ToString(), out decDenSo);
                    e.Cell.Record.Cells["so_luong"].Value = decDenSo - decTuSo + 1;
                    break;

            }
        }
        #endregion

        /// <summary>
        /// Language strings come from StartUp.GetLanguageString.
        /// </summary>
        public override string GetLanguageString(string code, string language)
        {
            return StartUp.GetLanguageString(code, language);
        }

        /// <summary>
        /// Checks an invoice code by length. A 6-character code needs two letters from the listed
        /// set, '/', a two-digit number from 10 to 99, and T or P. An 8-character code has a
        /// two-digit prefix from 01 to 64 before the same pattern and must end in P. "AB/19T" and
        /// "01AB/19P" pass, while "65AB/19P" and "01AB/19T" fail. Each failure shows a message and
        /// returns false.
        /// </summary>
        public bool CheckKHHD(string strkh_hd)
        {
            if (strkh_hd.Length == 6)
            {
                string pattern = "";
                pattern = @"(^[a|b|c|d|e|g|h|k|l|m|n|p|q|r|s|t|u|v|x|y|A|B|C|D|E|G|H|K|L|M|N|P|Q|R|S|T|U|V|X|Y]{2}\/[1-9]{1}[0-9]{1}[t|p|T|P]{1}$)";
                System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(pattern);

                if (regex.IsMatch(strkh_hd) == false)
                {
                    ExMessageBox.Show(1945, StartupBase.SysObj, "Ký hiệu hóa đơn không hợp lệ!", "Accounting Suite", MessageBoxButton.OK, MessageBoxImage.Error);

                    return false;
                }
            }
            else if (strkh_hd.Length == 8)
            {
                string pattern = "";
                pattern = @"(^([0]{1}[1-9]{1}|[1-5]{1}[0-9]{1}|[6]{1}[0-4]{1})[a|b|c|d|e|g|h|k|l|m|n|p|q|r|s|t|u|v|x|y|A|B|C|D|E|G|H|K|L|M|N|P|Q|R|S|T|U|V|X|Y]{2}\/[1-9]{1}[0-9]{1}[p|P]{1}$)";
                System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(pattern);

                if (regex.IsMatch(strkh_hd) == false)
                {
                    ExMessageBox.Show(1950, StartupBase.SysObj, "Ký hiệu hóa đơn không hợp lệ!", "Accounting Suite", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
            }
            else
            {
                ExMessageBox.Show(1955, StartupBase.SysObj, "Ký hiệu hóa đơn phải là 6 ký tự hoặc 8 ký tự!", "Accounting Suite", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            return true;
        }


        /// <summary>
        /// After the main form leaves edit mode, the Edit button is disabled again.
        /// </summary>
        private void FormMain_EditModeEnded(object sender, string menuItemName, RoutedEventArgs e)
        {
            SetEnableToolBarSua();
        }
    }
}
