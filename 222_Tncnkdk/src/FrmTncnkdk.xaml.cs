/*
 * Drives a WPF voucher form whose header is the single row of StartUpTrans.DsTrans.Tables[0] that
 * passes the stt_rec RowFilter, and whose grid GrdCt shows the matching Tables[1] lines. The
 * toolbar methods move the static iRow and reapply that filter to both tables. Add, copy and edit
 * first snapshot the data in DsVitual so that V_Huy can roll back. Grid edits recompute tien from
 * tien_nt and ty_gia, then tien_tt and thue for each line, and Sum_ALL rolls the totals into the
 * header. V_Nhan validates the voucher, writes the header and lines, runs server checks and then
 * posts. FormTrans_Loaded must run first, because it fetches the shared binding objects that the
 * handlers read.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using JalroTra;
using JalroTra.ControlLib;
using SmDefine;
using SmErrorLib;
using LorlaNor;
using SmReport;
using SmVoucherLib;
using System.Collections.Generic;
using WinAPISenkey = JalroTra.ControlLib.WinAPISenkey;

namespace Tncnkdk
{
    /// <summary>
    /// Interaction logic for FrmTncnkdk.xaml
    /// </summary>
    public partial class FrmTncnkdk : FormTrans
    {

        #region --Biến lưu trữ transaction đang chọn--
        /// <summary>
        /// Index into StartUpTrans.DsTrans.Tables[0].Rows of the voucher being shown. Every
        /// navigation, add, copy, save and delete method reads or moves it. It is static, so all
        /// instances of the form share it.
        /// </summary>
        public static int iRow;
        /// <summary>
        /// Holds iRow from before V_Moi or the copy path pointed iRow at the newly appended row.
        /// V_Huy uses it to return to that voucher when an add or copy is cancelled.
        /// </summary>
        public static int OldiRow;
        /// <summary>
        /// Shared resource. Its Text is the shown voucher's ma_nt, and its Value is true when that
        /// ma_nt equals StartUpTrans.M_ma_nt0. It is refreshed after every navigation and currency
        /// change, and it decides which lookup column fills nguong_chiu_thuent.
        /// </summary>
        private JalroTra.CodeValueBindingObject Voucher_Ma_nt0;
        /// <summary>
        /// Set once on load to true when M_LAN is "V".
        /// </summary>
        private JalroTra.CodeValueBindingObject Voucher_Lan0;
        /// <summary>
        /// Static resource bound OneWay to IsEditModeProperty in FormTrans_Loaded. The grid
        /// handlers and TyGiaValueChange do nothing while its Value is false. V_Moi, the copy path
        /// and V_Sua set it true; V_Huy and a normal V_Nhan save clear it.
        /// </summary>
        public static JalroTra.CodeValueBindingObject IsInEditMode;
        /// <summary>
        /// While its Value is true, Tinh_Thu_nhap_chiu_thue returns at once, so tien_tt and
        /// tien_tt_nt keep what was typed. It mirrors ChkSuaTien and is loaded from the header's
        /// sua_tien.
        /// </summary>
        CodeValueBindingObject IsCheckedSua_tien;
        /// <summary>
        /// While its Value is true, Tinh_tien_thue returns at once, so thue and thue_nt keep what
        /// was typed. It mirrors ChkSuaThue and is loaded from the header's sua_thue.
        /// </summary>
        CodeValueBindingObject IsCheckedSua_thue;
        /// <summary>
        /// Holds the result of StartUp.CheckData, fetched after the rows are written in V_Nhan.
        /// Column 0 of its first table holds a check id. For CT01 and CT02, column 1 holds a GrdCt
        /// record index.
        /// </summary>
        private DataSet dsCheckData;
        /// <summary>
        /// Snapshot taken before an add, copy or edit. V_Huy acts only when it is not null. In the
        /// Edit case it restores the header from row 0 of its first table and merges its second
        /// table back into the lines.
        /// </summary>
        private DataSet DsVitual;
        /// <summary>
        /// Code lookup cache for a paste. OnPrepairPasteValuesIn fills it with dmns and dmthuetp
        /// rows, OnPastingLine reads it, and OnCompletedPasteValuesIn clears it.
        /// </summary>
        private CodeChecker dsdm = new CodeChecker();

        #endregion
        #region Các toolbarButton được kích hoạt từ FormTrans
        /// <summary>
        /// Hands the base FormTrans the ma_qs, date and so_ct controls. These assignments must
        /// follow InitializeComponent, because the named control fields are only set during that
        /// call.
        /// </summary>
        public FrmTncnkdk()
        {

            this.InitializeComponent();
            this.BindingSysObj = StartupBase.SysObj;
            this.C_QS = this.txtMa_qs;
            this.C_NgayHT = this.txtNgay_ct;
            this.C_So_ct = this.txtSo_ct;
        }

        /// <summary>
        /// Picks the start row, fetches the shared resources, binds the data and syncs the currency
        /// and manual-edit flags. Any exception is passed to ErrorLog.CatchMessage, and the form
        /// stays open with whatever was set up before it.
        /// </summary>
        private void FormTrans_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.BindingSysObj = StartupBase.SysObj;
                currActionTask = ActionTask.View;
                //Lấy dòng chứng từ cuối cùng
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 1)
                    if (!(string.IsNullOrEmpty(StartUpTrans.Editing_Stt_Rec) && StartUpTrans.DsTrans.Tables[0].Rows.Count != 2) || Sys.Option["M_VIEW_CK"].ToString().Trim() != "1")
                    iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
                // With fewer than two rows, iRow is 0. Otherwise the lines above point iRow at the
                // last row, except in one case where iRow keeps its static value: Editing_Stt_Rec
                // is empty, the table has more than two rows and option M_VIEW_CK is "1". Example:
                // with two rows, iRow always becomes 1.
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count < 2)
                    iRow = 0;

                // These lookups must run before any handler touches the fields. FindResource
                // throws when a key is missing, and the catch below only logs it.
                IsInEditMode = (CodeValueBindingObject)FormMain.FindResource("IsInEditMode");
                Voucher_Ma_nt0 = (CodeValueBindingObject)FormMain.FindResource("Voucher_Ma_nt0");
                Voucher_Lan0 = (CodeValueBindingObject)FormMain.FindResource("Voucher_Lan0");
                IsCheckedSua_tien = (CodeValueBindingObject)FormMain.FindResource("IsCheckedSua_tien");
                IsCheckedSua_thue = (CodeValueBindingObject)FormMain.FindResource("IsCheckedSua_thue");

                // The OneWay binding makes IsEditModeProperty follow IsInEditMode.Value, so
                // setting that resource anywhere switches the form's edit state.
                Binding EditMode = new Binding("Value");
                EditMode.Source = IsInEditMode;
                EditMode.Mode = BindingMode.OneWay;
                this.SetBinding(IsEditModeProperty, EditMode);

                txtGhi_chu.Text = M_LAN.Equals("V") ? "Ghi chú" : "Note";

                FreeCodeFieldLib.InitFreeCodeField(StartupBase.SysObj, GrdCt, StartUpTrans.Ma_ct, 1);//Mã tham số

                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                {//Di chuyển con trỏ đến lưới
                    // StartUp.DataFilter receives the stt_rec of row iRow. The reads below then
                    // take ma_nt, sua_tien and sua_thue from DefaultView[0], the first row the
                    // view exposes after that call.
                    StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                    LoadData();
                    IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
                    // A stored "1" turns a manual-edit flag on. Any other value turns it off,
                    // including DBNull, whose ToString is empty.
                    IsCheckedSua_tien.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString() == "1";
                    IsCheckedSua_thue.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_thue"].ToString() == "1";
                }

                Voucher_Lan0.Value = M_LAN.Equals("V");
                Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                // Value compares the shown ma_nt with M_ma_nt0 exactly. Example: a ma_nt equal to
                // M_ma_nt0 gives true, which hides the converted grid columns elsewhere and pins
                // ty_gia to 1.
                Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0);
                SetFocusToolbar();
            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); }

        }

        /// <summary>
        /// Binds every header layout to the filtered Tables[0] view and GrdCt to the filtered
        /// Tables[1] view. Because they share the DefaultView objects, later RowFilter changes
        /// during navigation appear without rebinding.
        /// </summary>
        private void LoadData()
        {
            //load ngữ cảnh chi tiết
            txtStatus.ItemsSource = StartUpTrans.tbStatus.DefaultView;
            // A single status choice leaves nothing to pick, so the status box is disabled.
            if (StartUpTrans.tbStatus.DefaultView.Count == 1) txtStatus.IsEnabled = false;
            GrdLayout00.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
            GrdLayout10.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
            GrdLayout20.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
            GrdLayout21.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
            GrdLayout22.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;

            GrdCt.DataSource = StartUpTrans.DsTrans.Tables[1].DefaultView;
        }

        #region Function of Grid Layout

        /// <summary>
        /// Jumps to the first browsable voucher: index 1 when there are two or more rows, otherwise
        /// 0. Both tables are filtered on that row's stt_rec so the header and lines stay in step.
        /// The currency flags are then refreshed from the newly shown header.
        /// </summary>
        private void V_Dau()
        {
            if (StartUpTrans.DsTrans.Tables[0].Rows.Count < 2)
            {
                iRow = 0;
            }
            else
            {
                iRow = 1;
            }
            // Example: with rows 0 to 4, iRow becomes 1, and both views show only the rows whose
            // stt_rec equals row 1's.
            StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
            StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
            //Change Ma_Nt
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0);
        }

        /// <summary>
        /// Steps back one voucher but never below index 1, so a call at iRow 1 or 0 changes
        /// nothing. Otherwise it reapplies the same header and line filters as V_Dau.
        /// </summary>
        private void V_Truoc()
        {
            if (iRow > 1)
            {
                iRow--;
                StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
                StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
                //Change Ma_Nt
                Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0);
            }
        }

        /// <summary>
        /// Steps forward while iRow is below the last index. Example: with 5 rows, iRow 3 becomes
        /// 4, and a second call leaves it at 4.
        /// </summary>
        private void V_Sau()
        {
            if (iRow < StartUpTrans.DsTrans.Tables[0].Rows.Count - 1)
            {
                iRow++;
                StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
                StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
                //Change Ma_Nt
                Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0);
            }
        }

        /// <summary>
        /// Moves to the last row without a guard, so it requires at least one row in Tables[0].
        /// </summary>
        private void V_Cuoi()
        {
            iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
            StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
            StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
            //Change Ma_Nt
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0);
        }

        /// <summary>
        /// Creates a header row with a fresh stt_rec from DataProvider.NewTrans, fills its
        /// defaults, adds one blank line through NewRowCt, and makes it the current voucher in edit
        /// mode. If NewTrans returns null or empty, only currActionTask changes to Add and nothing
        /// is added.
        /// </summary>
        private void V_Moi()
        {
            try
            {
                //Sinh stt_rec tự động
                string stt_rec = SmVoucherLib.DataProvider.NewTrans(StartupBase.SysObj, StartUpTrans.Ma_ct, StartUpTrans.Ws_Id);// cac bien truyen vao la:SysObj,ma_ct,id
                currActionTask = ActionTask.Add;
                if (!String.IsNullOrEmpty(stt_rec))
                {
                    // Focus is queued at Background priority, so it runs after the higher-priority
                    // dispatcher work such as binding and layout for the new row.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                    {
                        this.txtMa_tn.IsFocus = true;
                    }));
                    // Full copy of DsTrans taken before the row is added. In the Add case V_Huy
                    // only checks that it is non-null; it removes the new voucher through Xoa_vc
                    // rather than restoring from this copy.
                    DsVitual = StartUpTrans.DsTrans.Copy();
                    DataRow drM = StartUpTrans.DsTrans.Tables[0].NewRow();
                    drM["stt_rec"] = stt_rec;
                    drM["ma_ct"] = StartUpTrans.Ma_ct;
                    // If txtNgay_ct's date passes CheckValidNgayKs, the new voucher keeps that
                    // date and the current ma_tn text. Otherwise it starts on today's date with an
                    // empty ma_tn.
                    if (LorlaNor.SysFunc.CheckValidNgayKs(StartupBase.SysObj,this.txtNgay_ct.dValue))
                    {
                        drM["ngay_ct"] = this.txtNgay_ct.dValue.Date;
                        drM["ma_tn"] = this.txtMa_tn.Text;
                    }
                    else
                    {
                        drM["ngay_ct"] = System.DateTime.Now.Date;
                        drM["ma_tn"] = "";
                    }
                    drM["status"] = StartUpTrans.DmctInfo["ma_post"];//gán giá trị mặc định cho trường status
                    drM["sua_tien"] = 0;
                    // With exactly one existing row, ma_nt comes from DmctInfo and GetDMQS gets no
                    // extra argument. With more rows, ma_nt follows the voucher at iRow, and that
                    // voucher's trimmed ma_qs is passed to GetDMQS as an extra argument.
                    if (StartUpTrans.DsTrans.Tables[0].Rows.Count == 1)
                    {
                        drM["ma_nt"] = StartUpTrans.DmctInfo["ma_nt"];
                        drM["ma_qs"] = GetDMQS(BindingSysObj, StartUpTrans.Ma_ct, Convert.ToDateTime(drM["ngay_ct"]), StartUpTrans.M_User_Id);
                    }
                    else
                    {
                        drM["ma_nt"] = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_nt"];
                        drM["ma_qs"] = GetDMQS(BindingSysObj, StartUpTrans.Ma_ct, Convert.ToDateTime(drM["ngay_ct"]), StartUpTrans.M_User_Id, StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_qs"].ToString().Trim());
                    }
                    // The base currency gets a rate of 1. Other currencies take ty_gia and
                    // ty_giaf from the rate lookup for the voucher date.
                    if (drM["ma_nt"].ToString().Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                    {
                        drM["ty_gia"] = 1;
                        drM["ty_giaf"] = 1;
                    }
                    else
                    {
                        //Lay ty gia ban ca: Ngoai te quy doi ra Tien VND (Mac dinh lay ty gia tu ngay chung tu)
                        drM["ty_giaf"] = StartUp.GetRates(drM["ma_nt"].ToString().Trim(), Convert.ToDateTime(drM["ngay_ct"]).Date);
                        // ty_gia is copied from ty_giaf, so both rates start out equal for a new
                        // voucher.
                        drM["ty_gia"] = drM["ty_giaf"];
                    }
                    // Totals start at 0, and Sum_ALL overwrites them as lines change.
                    drM["t_tien"] = 0;
                    drM["t_tien_nt"] = 0;
                    StartUpTrans.DsTrans.Tables[0].Rows.Add(drM);

                    // The filters must be on the new stt_rec before NewRowCt runs. NewRowCt reads
                    // the stt_rec from Tables[0].DefaultView[0] and picks stt_rec0 from the lines
                    // of that voucher.
                    StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                    StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                    NewRowCt();

                    StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                    StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";

                    // OldiRow remembers the previously shown voucher. iRow moves to the appended
                    // row at the end of Rows, which is the position V_Nhan later re-sorts from.
                    OldiRow = iRow;
                    iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;

                    IsInEditMode.Value = true;
                    TabInfo.SelectedIndex = 0;

                    // V_Nhan reads ChkSuaTien to decide whether CanBangTien runs, so clearing it
                    // means a save of the new voucher rebalances tien whenever ty_gia is non-zero.
                    this.ChkSuaTien.IsChecked = false;
                }
            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); }
        }

        /// <summary>
        /// Does nothing when the shown header has an empty stt_rec. Otherwise it marks the task as
        /// Copy and opens FrmTncnkdkCopy modally; the copy itself is built in _formcopy_Closed.
        /// </summary>
        private void V_Copy()
        {
            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim()))
                return;
            currActionTask = ActionTask.Copy;

            // Gọi form copy:
            FrmTncnkdkCopy _formcopy = new FrmTncnkdkCopy();
            _formcopy.Closed += new EventHandler(_formcopy_Closed);
            _formcopy.ShowDialog();
        }

        /// <summary>
        /// Acts only when the dialog set FrmTncnkdkCopy.isCopy. It clones the header at iRow with a
        /// new stt_rec, the dialog's ngay_ct, a ma_qs from GetDMQS and a fresh so_ct. It then
        /// clones each line of the shown voucher under the new stt_rec and shows the copy in edit
        /// mode.
        /// </summary>
        void _formcopy_Closed(object sender, EventArgs e)
        {
            if (FrmTncnkdkCopy.isCopy)
            {
                string stt_rec = DataProvider.NewTrans(StartupBase.SysObj, StartUpTrans.Ma_ct, StartUpTrans.Ws_Id);
                if (!String.IsNullOrEmpty(stt_rec))
                {
                    DsVitual = StartUpTrans.DsTrans.Copy();
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                    {
                        this.txtMa_tn.IsFocus = true;
                    }));
                    DataRow drM = StartUpTrans.DsTrans.Tables[0].NewRow();
                    // ItemArray copies every column of the source header, so amounts, ma_nt and
                    // ty_gia carry over. Only the fields set below change.
                    drM.ItemArray = StartUpTrans.DsTrans.Tables[0].Rows[iRow].ItemArray;
                    drM["stt_rec"] = stt_rec;
                    drM["ngay_ct"] = FrmTncnkdkCopy.ngay_ct;// Ngày chứng từ sau khi tạo mới từ chức năng copy.
                    drM["ma_qs"] = GetDMQS(BindingSysObj, StartUpTrans.Ma_ct, Convert.ToDateTime(drM["ngay_ct"]), StartUpTrans.M_User_Id, drM["ma_qs"].ToString().Trim());
                    // With no ma_qs there is no book to number from, so so_ct is left empty. A
                    // later V_Nhan then stops at its ma_qs check.
                    if (drM["ma_qs"].ToString().Trim() != "") drM["so_ct"] = GetNewSoct(StartupBase.SysObj, drM["ma_qs"].ToString()); else drM["so_ct"] = "";
                    StartUpTrans.DsTrans.Tables[0].Rows.Add(drM);
                    // CT
                    if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                    {
                        DataRow[] rows = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'");
                        DataRow drNew;
                        foreach (DataRow dr in rows)
                        {
                            drNew = StartUpTrans.DsTrans.Tables[1].NewRow();
                            drNew.ItemArray = dr.ItemArray;
                            // Each cloned line keeps its stt_rec0 and all amounts; only stt_rec
                            // changes.
                            drNew["stt_rec"] = stt_rec;
                            StartUpTrans.DsTrans.Tables[1].Rows.Add(drNew);//new row
                        }
                    }
                    OldiRow = iRow;
                    iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
                    StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                    StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";

                    IsInEditMode.Value = true;

                    IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
                }
            }
        }
        /// <summary>
        /// Refuses with a message when Tables[0] is empty or txtNgay_ct fails CheckValidNgayKs.
        /// Otherwise it enters Edit and snapshots only the shown header and its lines with
        /// DefaultView.ToTable. DsVitual.Tables[0] then holds one row, and DsVitual.Tables[1] holds
        /// that voucher's lines.
        /// </summary>
        private void V_Sua()
        {
            if (StartUpTrans.DsTrans.Tables[0].Rows.Count == 0)
                ExMessageBox.Show(420, "Không có dữ liệu!",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
            else
            {
                if (!LorlaNor.SysFunc.CheckValidNgayKs(StartupBase.SysObj, this.txtNgay_ct.dValue))
                {
                    ExMessageBox.Show(425, "Ngày hạch toán phải sau ngày khóa sổ!",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                    {
                        this.txtMa_tn.IsFocus = true;
                    }));
                    currActionTask = ActionTask.Edit;
                    DsVitual = new DataSet();
                    DsVitual.Tables.Add(StartUpTrans.DsTrans.Tables[0].DefaultView.ToTable());
                    DsVitual.Tables.Add(StartUpTrans.DsTrans.Tables[1].DefaultView.ToTable());
                    IsInEditMode.Value = true;
                    //Change Ma_Nt
                    Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                    Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0);
                }
            }
        }

        /// <summary>
        /// Leaves edit mode first, then undoes according to currActionTask. Nothing more happens
        /// when no snapshot exists or Tables[0] is empty.
        /// </summary>
        private void V_Huy()
        {
            IsInEditMode.Value = false;
            if (DsVitual != null && StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
            {
                switch (currActionTask)
                {
                    // Edit: removes the edited header and its lines, reinserts the header from
                    // DsVitual at the same index and merges the saved lines back, so the order of
                    // Tables[0] is kept.
                    case ActionTask.Edit:
                        currActionTask = ActionTask.View;

                        // stt_rec must be read before the filters change, because DefaultView[0]
                        // shows a different row afterwards.
                        string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                        StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";
                        StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";
                        if (StartUpTrans.DsTrans.Tables[1].Rows.Count > 0)
                        {
                            DataRow[] rows = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + stt_rec + "'");
                            foreach (DataRow dr in rows)
                            {
                                StartUpTrans.DsTrans.Tables[1].Rows.Remove(dr);//remove ch.tiết
                            }
                        }
                        // RemoveAt and InsertAt with the same iRow put the restored header back in
                        // its old slot. Example: cancelling an edit of row 3 of 5 leaves the
                        // restored row at index 3.
                        StartUpTrans.DsTrans.Tables[0].Rows.RemoveAt(iRow);
                        DataRow tmpRow;
                        tmpRow = StartUpTrans.DsTrans.Tables[0].NewRow(); // Create a new DataRow
                        tmpRow.ItemArray = DsVitual.Tables[0].Rows[0].ItemArray;
                        StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(tmpRow, iRow);
                        StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                        StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                        // Merge adds the snapshot lines back into Tables[1]. By this point, the
                        // edited lines with this stt_rec have already been removed above.
                        StartUpTrans.DsTrans.Tables[1].Merge(DsVitual.Tables[1]);
                        break;
                    // Add and Copy remove the unsaved voucher through Xoa_vc(0) and then show the
                    // voucher at OldiRow again.
                    case ActionTask.Add:
                    case ActionTask.Copy:
                        if (!string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim()))
                            Xoa_vc(0);
                        if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                        {
                            iRow = OldiRow;
                            StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                        }
                        break;

                }
            }

        }

        /// <summary>
        /// An empty stt_rec on the shown header ends the call. WritePhLog runs before Xoa_vc(1),
        /// while the voucher still exists.
        /// </summary>
        private void V_Xoa()
        {
            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim()))
                return;
            WritePhLog(ActionTask.Delete, "V_Xoa");
            Xoa_vc(1);
        }

        /// <summary>
        /// Removes the shown voucher. It calls UpdateTkSd13(1, 0) and StartUp.DeleteVoucher with
        /// luu_tbl_xoa, which is 1 from V_Xoa and 0 when V_Huy drops an unsaved add or copy. It
        /// then drops the header and its lines from DsTrans and shows a neighbouring row.
        /// currActionTask is Delete during the work, which makes TyGiaValueChange return early, and
        /// None afterwards, even after an exception.
        /// </summary>
        private void Xoa_vc(int luu_tbl_xoa)
        {
            currActionTask = ActionTask.Delete;
            try
            {
                // stt_rec is captured first, because the filters are moved to row 0 before the
                // rows are removed.
                string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                StartUpTrans.UpdateTkSd13(1, 0);//Kiem tra ton quy

                StartUp.DeleteVoucher(stt_rec, luu_tbl_xoa);

                StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";
                StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";
                DataRow[] row1 = StartUpTrans.DsTrans.Tables[0].Select("stt_rec='" + stt_rec + "'");
                StartUpTrans.DsTrans.Tables[0].Rows.Remove(row1[0]);
                if (StartUpTrans.DsTrans.Tables[1].Rows.Count > 0)
                {
                    DataRow[] rows = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + stt_rec + "'");
                    foreach (DataRow dr in rows)
                    {
                        StartUpTrans.DsTrans.Tables[1].Rows.Remove(dr);//remove ch.tiết
                    }
                }
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                {
                    // iRow stays put if it is still in range; otherwise it steps back one.
                    // Example: deleting the last of 5 rows leaves 4 rows, and iRow 4 becomes 3.
                    iRow = iRow > StartUpTrans.DsTrans.Tables[0].Rows.Count - 1 ? iRow - 1 : iRow;
                    StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                }
            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); }
            currActionTask = ActionTask.None;
        }

        /// <summary>
        /// Opens FrmTim modally with filterId and tableList. Any exception is logged.
        /// </summary>
        private void V_Tim()
        {
            try
            {
                currActionTask = ActionTask.View;
                FrmTim _tim = new FrmTim(StartupBase.SysObj, StartUpTrans.filterId,StartUp.tableList);
                _tim.ShowDialog();
            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); }
        }

        /// <summary>
        /// Opens a browse of the vouchers and, if a record is active when it closes, makes that
        /// record the shown voucher. The browse ids come from CommandInfo Vbrowse1 when M_LAN is
        /// "V", otherwise from Ebrowse1, each split on '|' into cbrId and jsonCbrId.
        /// </summary>
        private void V_Xem()
        {
            currActionTask = ActionTask.View;
            string cbrId, jsonCbrId;
            if (!StartUpTrans.M_LAN.Equals("V"))
            {
                cbrId = StartUpTrans.CommandInfo["Ebrowse1"].ToString().Split('|')[0];
                jsonCbrId = StartUpTrans.CommandInfo["Ebrowse1"].ToString().Split('|')[1];
            }
            else
            {
                cbrId = StartUpTrans.CommandInfo["Vbrowse1"].ToString().Split('|')[0];
                jsonCbrId = StartUpTrans.CommandInfo["Vbrowse1"].ToString().Split('|')[1];
            }
            DataView dv_ph2 = new DataView(StartUpTrans.DsTrans.Tables[0]);
            // A separate DataView lists only rows with a non-empty stt_rec and leaves the form's
            // own RowFilter untouched.
            dv_ph2.RowFilter = "stt_rec <> ''";
            FormView _view = new FormView(dv_ph2, StartUpTrans.DsTrans.Tables[1].DefaultView, cbrId, jsonCbrId, "stt_rec");
            _view.ListFieldSum = "t_t_tt_nt;t_t_tt";
            _view.frmBrw.Title = (M_LAN.Equals("V") ? SysFunc.Cat_Dau(StartUpTrans.CommandInfo["bar"].ToString()) : SysFunc.Cat_Dau(StartUpTrans.CommandInfo["bar2"].ToString()));

            FreeCodeFieldLib.InitFreeCodeField(StartupBase.SysObj, _view.frmBrw.oBrowseCt, StartUpTrans.Ma_ct, 1);//Mã tham số

            _view.frmBrw.LanguageID = "TncnkdkXem";
            _view.ShowDialog();
            if (_view.DataGrid.ActiveRecord != null)
            {
                // DataItemIndex is the position in the browse's DataView. A negative value ends
                // the call without changing the shown voucher.
                int curSelect = (_view.DataGrid.ActiveRecord as DataRecord).DataItemIndex;
                if (curSelect < 0) return;
                string stt_rec = ((_view.DataGrid.DataSource as DataView)[curSelect]["stt_rec"]).ToString();
                // Adding one maps the browse position back to a Tables[0] index. This assumes the
                // browse lists the table rows in order, starting from index 1, as navigation does.
                iRow = curSelect + 1;
                StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
            }
        }

        /// <summary>
        /// Refreshes the currency list through StartUp.GetDmnt, then opens FrmIn modally.
        /// </summary>
        private void V_In()
        {
            StartUp.GetDmnt();
            //Gọi form chọn in
            FrmIn _frmIn = new FrmIn();
            _frmIn.ShowDialog();
        }

        /// <summary>
        /// Saves the shown voucher in stages, each guarded by IsError: header checks, line checks,
        /// stamping header fields into the lines, writing the header and then the lines, server
        /// checks, and finally UpdateTkSd13, Post and logging. When IsSequenceSave is true, the
        /// interactive checks, line stamping, status reset and re-sorting are skipped. Any
        /// exception is logged, and the form stays in edit mode.
        /// </summary>
        private void V_Nhan()
        {
            try
            {
                bool IsError = false;
                if (!IsSequenceSave)
                {
                    //Focus chứng từ
                    StartUpTrans.DsTrans.Tables[0].AcceptChanges();
                    StartUpTrans.DsTrans.Tables[1].AcceptChanges();
                    // EndEditModeAndAcceptChanges commits the cell still being typed in GrdCt, so
                    // the checks below read its value.
                    this.GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
                    // If focus sits in an autocomplete box, its parent's CheckLostFocus runs
                    // first. A false result ends the save before anything is written.
                    if (Keyboard.FocusedElement.GetType().Equals(typeof(JalroTra.TextBoxAutoComplete)))
                    {
                        JalroTra.TextBoxAutoComplete _senderActionControl = Keyboard.FocusedElement as JalroTra.TextBoxAutoComplete;
                        if (_senderActionControl.ParentControl != null)
                        {
                            if (!_senderActionControl.ParentControl.CheckLostFocus())
                            {
                                return;
                            }
                        }
                    }
                    //Kiểm tra ngực buộc nhập
                    if (string.IsNullOrEmpty(txtNgay_ct.Text.ToString()))
                    {
                        // The header checks form an else-if chain, so only the first failure is
                        // reported: an empty date, then an invalid date or one outside
                        // M_NGAY_BAT_DAU to M_NGAY_KET_THUC, then an empty ma_qs, then an empty
                        // so_ct. The date range test is skipped when M_NGAY_BAT_DAU is null.
                        ExMessageBox.Show(435, "Chưa vào ngày hạch toán!",
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtNgay_ct.Focus();
                        IsError = true;
                    }
                    else if (StartUp.M_NGAY_BAT_DAU != null && (!txtNgay_ct.IsValueValid || txtNgay_ct.dValue < StartUp.M_NGAY_BAT_DAU || txtNgay_ct.dValue > StartUp.M_NGAY_KET_THUC))
                    {
                        ExMessageBox.Show(1024, "Ngày hạch toán không hợp lệ!",
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        IsError = true;
                        txtNgay_ct.Focus();
                    }
                    else if (String.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs"].ToString().Trim()) && !IsError)
                    {
                        ExMessageBox.Show(1223, "Chưa vào quyển c.từ",
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        IsError = true;
                        this.txtMa_qs.IsFocus = true;
                    }
                    else if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"].ToString().Trim()) && !IsError)
                    {
                        ExMessageBox.Show(440, "Chưa vào số chứng từ!",
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        this.txtSo_ct.Focus();
                        IsError = true;
                    }

                }
                if (!IsError)
                {
                    if (!IsSequenceSave)
                    {
                        //Kiểm tra lưới 
                        if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                        {
                            // Each line needs ma_ns first and then ma_thuetp. The first line
                            // missing either gets focus on that cell, and the save ends. Index i
                            // addresses both the view and GrdCt.Records, so this relies on the
                            // grid listing the lines in view order.
                            for (int i = 0; i < StartUpTrans.DsTrans.Tables[1].DefaultView.Count; i++)
                            {
                                if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ma_ns"].ToString()))
                                {
                                    ExMessageBox.Show(455, "Chưa vào chi tiết nhân viên, không lưu được!",
                                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    this.GrdCt.ActiveCell = (this.GrdCt.Records[i] as DataRecord).Cells["ma_ns"];
                                    this.GrdCt.Focus();
                                    return;
                                }
                                else  if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ma_thuetp"].ToString()))
                                {
                                    ExMessageBox.Show(512, "Chưa vào mã thuế, không lưu được!",
                                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    this.GrdCt.ActiveCell = (this.GrdCt.Records[i] as DataRecord).Cells["ma_thuetp"];
                                    this.GrdCt.Focus();
                                    return;
                                }

                            }
                        }
                        else
                        {
                            // A voucher with no lines at all is also blocked, through IsError.
                            ExMessageBox.Show(490, "Chưa vào chi tiết nhân viên, không lưu được!",
                                       MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            this.GrdCt.Focus();
                            IsError = true;


                        }


                    }
                    if (!IsError)
                    {
                        if (!IsSequenceSave)
                        {
                            // Set lai ngay,so,loai ct các dòng hạch toán 
                            for (int i = 0; i < StartUpTrans.DsTrans.Tables[1].DefaultView.Count; i++)
                            {
                                // Each line takes the header's ngay_ct and so_ct and this form's
                                // Ma_ct, so the stored lines match the header being saved.
                                StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ngay_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
                                StartUpTrans.DsTrans.Tables[1].DefaultView[i]["so_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"];
                                StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ma_ct"] = StartUpTrans.Ma_ct;
                            }
                            // CanBangTien runs only when ChkSuaTien is unchecked and ty_gia parses
                            // to a non-zero value. An unparsable ty_gia becomes 0 through
                            // ParseDecimal, which skips the call.
                            decimal ty_gia = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"],0);
                            if (ChkSuaTien.IsChecked == false && ty_gia != 0)
                            {
                                CanBangTien();
                            }
                            StartUpTrans.DsTrans.Tables[0].AcceptChanges();
                            StartUpTrans.DsTrans.Tables[1].AcceptChanges();
                        }
                        // Gán status = 0 gọi save master
                        DataTable tableM = StartUpTrans.DsTrans.Tables[0].Clone();//
                        // Only the shown header is written. It is copied into an empty clone of
                        // Tables[0], and status is set to 0 in that copy only, so the in-memory
                        // row keeps its status.
                        tableM.Rows.Add(StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row.ItemArray);//normal
                        if (!IsSequenceSave)
                        {
                            tableM.Rows[0]["status"] = 0;
                        }
                        // Passes the table name from DmctInfo m_phdbf together with "stt_rec" and
                        // "stt_rec;row_id". A false result shows a message and stops before the
                        // lines are written.
                        if (!DataProvider.UpdateDataTable(StartUpTrans.DmctInfo["m_phdbf"].ToString(), "stt_rec", tableM, "stt_rec;row_id"))
                        {
                            ExMessageBox.Show(495, "Lưu không thành công, kiểm tra lại dữ liệu!",
                                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }

                        // Lưu bảng chi tiết
                        DataTable tableCt = StartUpTrans.DsTrans.Tables[1].Clone();
                        // Lines are copied from the filtered view into a clone; outside a sequence
                        // save, each line is first stamped with txtSo_ct's text. UpdateCtTable
                        // then writes them for the header's stt_rec.
                        foreach (DataRowView item in StartUpTrans.DsTrans.Tables[1].DefaultView)
                        {
                            if (!IsSequenceSave)
                            {
                                item.Row["so_ct"] = txtSo_ct.Text;
                            }
                            tableCt.Rows.Add(item.Row.ItemArray);
                        }
                        if (!DataProvider.UpdateCtTable(StartUpTrans.DmctInfo["m_ctdbf"].ToString(), tableCt, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()))
                        {
                            ExMessageBox.Show(495, "Lưu không thành công, kiểm tra lại dữ liệu!",
                                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }
                        // Xử lý check value
                        // Check all value
                        if (!IsSequenceSave)
                        {
                            if (!IsError)
                            {
                                // The check results are fetched afresh on every save. Each
                                // processed result row is removed.
                                dsCheckData = StartUp.CheckData();
                                dsCheckData.Tables[0].AcceptChanges();
                                if (dsCheckData.Tables.Count > 0)
                                {
                                    foreach (DataRowView drck in dsCheckData.Tables[0].DefaultView)
                                    {
                                        // Breaking on IsError stops at the first check that sets
                                        // it, so at most one blocking check message is shown per
                                        // save.
                                        if (IsError) break;
                                        string check_id = drck[0].ToString();
                                        switch (check_id)
                                        {
                                            // PH01 is accepted with no action. Ids not listed also
                                            // pass through the switch with no effect.
                                            case "PH01":
                                                break;
                                            case "CT01": //Tai khoan hach toan
                                                //Gọi AddMess đặt thêm error marker loi Tk:CT01
                                                int rowCheck = Convert.ToInt16(drck[1]);//drck[1] luon Int32 truong hop nay
                                                ExMessageBox.Show(510, "Tk nợ là tk tổng hợp, không lưu được!",
                                                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                IsError = true;
                                                // For CT01, drck[1] is the GrdCt record index, so
                                                // focus goes to that line's tk_vt cell.
                                                this.GrdCt.ActiveCell = (this.GrdCt.Records[rowCheck] as DataRecord).Cells["tk_vt"];
                                                this.GrdCt.Focus();
                                                break;
                                            case "PH06": //So chung tu
                                                // When M_trung_so is "1", a duplicate so_ct only
                                                // warns, showing GetLastSoct for the book, and the
                                                // save continues if the user answers Yes. When it is
                                                // "2", the save is blocked. Any other value lets it
                                                // pass.
                                                if (StartUpTrans.M_trung_so.Equals("1"))
                                                {
                                                    if (ExMessageBox.Show(500, "Có chứng từ trùng số. Số cuối cùng là: [" + GetLastSoct(StartupBase.SysObj, txtMa_qs.Text).Trim() + "]. Có lưu chứng từ này không?",
                                                              MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                                                    {
                                                        this.txtSo_ct.SelectAll();
                                                        this.txtSo_ct.Focus();
                                                        IsError = true;
                                                    }
                                                }
                                                else if (StartUpTrans.M_trung_so.Equals("2"))
                                                {
                                                    ExMessageBox.Show(505, "Số chứng từ đã tồn tại!",
                                                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                    this.txtSo_ct.SelectAll();
                                                    this.txtSo_ct.Focus();
                                                    IsError = true;
                                                }
                                                break;
                                            case "CT02":
                                                rowCheck = Convert.ToInt16(drck[1]);//drck[1] luon Int32 truong hop nay
                                                ExMessageBox.Show(515, "Tk có là tk tổng hợp, không lưu được!",
                                                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                IsError = true;
                                                // For CT02, the same record index focuses that
                                                // line's ma_nx_i cell.
                                                this.GrdCt.ActiveCell = (this.GrdCt.Records[rowCheck] as DataRecord).Cells["ma_nx_i"];
                                                this.GrdCt.Focus();
                                                break;

                                        }
                                        dsCheckData.Tables[0].Rows.Remove(drck.Row);
                                    }
                                }
                            }
                        }
                        // By this point the header and lines have already been written, so a
                        // failed server check skips only posting and the steps below.
                        // UpdateTkSd13(1, 0) runs before Post, and UpdateTkSd13(0, 0) runs after
                        // it.
                        if (!IsError)
                        {
                            //Cập nhật tài khoản số dư.
                            StartUpTrans.UpdateTkSd13(1, 0);
                            //Thực hiện ghi sổ chứng từ Luôn luôn thực hiện
                            Post();

                            // currActionTask still holds Add, Copy or Edit here, so the log
                            // records which action was saved.
                            WritePhLog(currActionTask, "V_Nhan");
                            //Cập nhật tài khoản số dư.
                            StartUpTrans.UpdateTkSd13(0, 0);
                            //Sort lại danh sách
                            if (!IsSequenceSave)
                            {
                                // GetiRow receives the stt_rec read from the first line, which the
                                // line checks guarantee exists. If the returned index differs from
                                // iRow, the header is reinserted there and the old row is removed.
                                // Example: iRow 2 and nRow 5 insert at 6; removing index 2 then
                                // shifts the new row to 5, which matches iRow = nRow. Moving up,
                                // iRow 5 and nRow 2 insert at 2 directly.
                                int nRow = base.GetiRow(StartUpTrans.DsTrans.Tables[0], StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString());
                                if (iRow != nRow)
                                {
                                    DataRow drRemove = StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row;
                                    DataRow drInsert = StartUpTrans.DsTrans.Tables[0].NewRow();

                                    drInsert.ItemArray = drRemove.ItemArray;
                                    if (iRow > nRow)
                                        StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(drInsert, nRow);
                                    else
                                        StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(drInsert, nRow + 1);
                                    StartUpTrans.DsTrans.Tables[0].AcceptChanges();
                                    StartUpTrans.DsTrans.Tables[0].Rows.Remove(drRemove);
                                    StartUpTrans.DsTrans.Tables[0].AcceptChanges();

                                    iRow = nRow;
                                }
                                // Only a normal save returns the form to View and leaves edit
                                // mode. In a sequence save, both stay as they were.
                                currActionTask = ActionTask.View;
                                IsInEditMode.Value = false;
                            }

                        }
                    }
                }
            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); }
        }

        #endregion

        #region Function of Grid chi tiết phiếu

        /// <summary>
        /// After the main form leaves edit mode, resyncs the grid column visibility and currency
        /// flags with the shown header. An empty view ends the call before DefaultView[0] is read.
        /// </summary>
        private void FormMain_EditModeEnded(object sender, string menuItemName, RoutedEventArgs e)
        {
            if (StartUpTrans.DsTrans.Tables[0].DefaultView.Count == 0) return;
            IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0);
        }

        /// <summary>
        /// Appends a line for the shown header with the next stt_rec0, zero amounts, and the form's
        /// date or today. dien_giaii is taken from the last line shown, or from the header's
        /// dien_giai when there is no line yet. Exceptions are logged, and no line is added.
        /// </summary>
        private void NewRowCt()
        {
            try
            {
                DataRow drM = StartUpTrans.DsTrans.Tables[1].NewRow();

                drM["stt_rec"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];
                int iRec0 = 0;
                int maxRec0 = 0;
                // Get Max stt_rec0
                if (GrdCt.Records.Count > 0)
                {
                    // Takes the highest stt_rec0 for this stt_rec, compared as strings. This
                    // matches numeric order because values are zero-padded to three digits.
                    // Example: 001, 002 and 010 give 010, which parses to 10, so the next is 011.
                    // With no match or an unparsable value, maxRec0 stays 0 and the line gets 001.
                    var stt_rec0 = StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(m => m.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).Max(m => m.Field<string>("stt_rec0"));//max of column value 
                    if (stt_rec0 != null)
                        Int32.TryParse(stt_rec0.ToString(), out maxRec0);
                }
                else
                {
                    maxRec0 = 0;// Nếu chưa được tạo thì gán 0
                }
                iRec0 = maxRec0;
                iRec0++;

                // {0:000} pads to three digits, so 11 becomes "011".
                drM["stt_rec0"] = string.Format("{0:000}", iRec0);
                drM["ma_ct"] = StartUpTrans.Ma_ct;
                drM["ngay_ct"] = this.txtNgay_ct.Value == null ? System.DateTime.Now.Date : this.txtNgay_ct.dValue.Date;
                drM["tien_nt"] = 0;
                drM["tien"] = 0;

                int CountDSTans = StartUpTrans.DsTrans.Tables[1].DefaultView.Count;
                if (CountDSTans > 0)
                {
                    // Copying from the last line means that consecutive new lines repeat the same
                    // dien_giaii text.
                    drM["dien_giaii"] = StartUpTrans.DsTrans.Tables[1].DefaultView[CountDSTans - 1].Row["dien_giaii"];
                }
                else
                {
                    drM["dien_giaii"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row["dien_giai"];
                }
                
                // Runs before Rows.Add, so the lines view passed in does not yet include drM.
                FreeCodeFieldLib.CarryFreeCodeFields(StartupBase.SysObj, StartUpTrans.Ma_ct, StartUpTrans.DsTrans.Tables[1].DefaultView, drM, 1);
                StartUpTrans.DsTrans.Tables[1].Rows.Add(drM);
            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); }
        }
        #endregion
        #endregion
        #region Custom Function
        private void Post()
        {
            VoucherAction.Posting();
            // Gọi post
            string sqlcmd = "exec [dbo].{0} @stt_rec";
            if (StartUpTrans.Post_store != null  && StartUpTrans.Post_store.Length > 2)
                sqlcmd = string.Format(sqlcmd, StartUpTrans.Post_store[2]);
            else
                sqlcmd = string.Format(sqlcmd, "[Tncnkdk-Post]");
            SqlCommand sqlcm = new SqlCommand(sqlcmd);
            sqlcm.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
            JalroTra.Sql.ExcuteNonQuery(sqlcm);
            VoucherAction.Posted();

        }
        private void txtNgay_ct_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty date box is filled with the current date and time when it loses focus.
            if (this.txtNgay_ct.Value == System.DBNull.Value) this.txtNgay_ct.Value = System.DateTime.Now;
        }

        /// <summary>
        /// In edit mode with a ma_qs set, fills an empty so_ct. If so_cttmp is empty or ma_qstmp
        /// differs from the current ma_qs, a new number is fetched and both temporary fields
        /// remember it; otherwise the cached so_cttmp is reused. Example: switching from one ma_qs
        /// to another fetches a fresh number for the new one. Then, whenever CheckValidSoct returns
        /// true for the ma_qs, so_ct and stt_rec, another number is fetched and cached the same
        /// way.
        /// </summary>
        private void txtMa_qs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (IsInEditMode.Value)
                if (!string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs"].ToString()))
                {
                    if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"].ToString().Trim()))
                    {
                        if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cttmp"].ToString().Trim()) || !StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs"].ToString().Trim().Equals(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qstmp"].ToString().Trim()))
                        {
                            this.txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, this.txtMa_qs.Text);
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cttmp"] = this.txtSo_ct.Text;
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qstmp"] = this.txtMa_qs.Text;
                        }
                        else this.txtSo_ct.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cttmp"].ToString().Trim();
                    }
                    if (CheckValidSoct(StartupBase.SysObj, this.txtMa_qs.Text, this.txtSo_ct.Text, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()))
                    {
                        this.txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, this.txtMa_qs.Text);
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cttmp"] = this.txtSo_ct.Text;
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qstmp"] = this.txtMa_qs.Text;
                    }
                }
        } 
        private void txtSo_ct_GotFocus(object sender, RoutedEventArgs e)
        {
            System.Data.DataTable dt = null;
            // Reads the so_ct column length from v_PH71 on every focus and caps the box's
            // MaxLength to it.
            dt = LordeVik.ListFunc.GetSqlTableFieldList(StartupBase.SysObj, "v_PH71");
            txtSo_ct.MaxLength = LordeVik.ListFunc.GetLengthColumn(dt, "so_ct");
        }

        /// <summary>
        /// After a currency pick, refreshes the currency flags and column visibility and stores
        /// loai_tg. It sets the rate to 1 when ma_nt equals M_ma_nt0, otherwise to GetRates for the
        /// voucher date. It then reloads each line's threshold columns from its ma_thuetp lookup,
        /// recomputes thue, and finally calls TyGiaValueChange. Voucher_Ma_nt0 is null until
        /// FormTrans_Loaded has run, so earlier focus changes are ignored.
        /// </summary>
        private void cbMa_nt_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (Voucher_Ma_nt0 == null) return;
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0);
            IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
            if (cbMa_nt.RowResult != null)
            {
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["loai_tg"] = cbMa_nt.RowResult["loai_tg"];
                if (cbMa_nt.RowResult["ma_nt"].ToString().Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                {
                    this.txtTy_gia.Value = 1;
                    // In this branch ty_gia is also written to the header row; the other branch
                    // sets only the text box.
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"] = 1;
                }
                else
                {
                    this.txtTy_gia.Value = StartUp.GetRates(cbMa_nt.RowResult["ma_nt"].ToString().Trim(), Convert.ToDateTime(txtNgay_ct.Value).Date);
                }
                for (int i = 0; i < this.GrdCt.Records.Count; i++)
                {
                    DataRecord rec = this.GrdCt.Records[i] as DataRecord;
                    // Each line's ma_thuetp autocomplete is reached through its cell presenter.
                    // SearchInit is tried when the box has no RowResult yet, and lines whose
                    // lookup still has none are left unchanged.
                    var cbo = ControlFunction.GetAutoCompleteControl(CellValuePresenter.FromCell(rec.Cells["ma_thuetp"]).Editor as ControlHostEditor);

                    if (cbo != null)
                    {
                        if (cbo.RowResult == null) cbo.SearchInit();
                        if (cbo.RowResult != null)
                        {
                            // When the voucher's ma_nt equals M_ma_nt0, both threshold cells take
                            // nguong_chiu_thue. Otherwise nguong_chiu_thuent takes the lookup's
                            // nguong_chiu_thuent. The grid edit and paste paths follow the same
                            // rule.
                            if (Voucher_Ma_nt0.Value)
                            {
                                rec.Cells["nguong_chiu_thuent"].Value = cbo.RowResult["nguong_chiu_thue"];
                                rec.Cells["nguong_chiu_thue"].Value = cbo.RowResult["nguong_chiu_thue"];
                            }
                            else
                            {
                                rec.Cells["nguong_chiu_thuent"].Value = cbo.RowResult["nguong_chiu_thuent"];
                                rec.Cells["nguong_chiu_thue"].Value = cbo.RowResult["nguong_chiu_thue"];
                            }
                            Tinh_tien_thue(rec);
                        }
                    }
                }
                TyGiaValueChange();
            }
        }
        /// <summary>
        /// When ma_nt equals M_ma_nt0 the rate stays at 1, so focus is pushed on with a simulated
        /// Tab. Continue navigation on GrdLayoutNT lets that Tab leave the group instead of cycling
        /// inside it.
        /// </summary>
        private void txtTy_gia_GotFocus(object sender, RoutedEventArgs e)
        {
            if (Voucher_Ma_nt0.Value)
            {
                KeyboardNavigation.SetTabNavigation(GrdLayoutNT, KeyboardNavigationMode.Continue);
                WinAPISenkey.SenKey(ModifierKeys.None, Key.Tab);
            }
        }
        /// <summary>
        /// Outside View and None, a rate that differs from txtTy_gia.OldValue reconverts the lines.
        /// </summary>
        private void txtTy_gia_LostFocus(object sender, RoutedEventArgs e)
        {
            if (currActionTask == ActionTask.View || currActionTask == ActionTask.None)
            { }
            else
                if (this.txtTy_gia.OldValue != this.txtTy_gia.nValue)
                {
                    TyGiaValueChange();
                }
        }

        /// <summary>
        /// Forces the rate to 1 when the chosen ma_nt equals M_ma_nt0, and to 0 when the box is
        /// empty. In edit mode and with a non-zero rate, it recomputes tien and tien_gt for every
        /// line from the _nt columns, then tien_tt and thue through Tinh_Thu_nhap_chiu_thue, then
        /// the header totals. Nothing is recomputed during a delete, outside edit mode, with an
        /// empty grid, or when the first line's ma_ns is DBNull.
        /// </summary>
        public void TyGiaValueChange()
        {
            if (cbMa_nt.RowResult != null)
            {
                this.txtTy_gia.Value = cbMa_nt.RowResult["ma_nt"].ToString().Trim() == StartUpTrans.M_ma_nt0 ? 1 : this.txtTy_gia.Value;
            }
            if (string.IsNullOrEmpty(this.txtTy_gia.Text.ToString()))// NOE DIEN TY_GIA ="" THI SYVARIO VE 0
            {
                this.txtTy_gia.Value = 0;
            }
            try
            {
                if (currActionTask == ActionTask.Delete) return;
                if (IsInEditMode.Value)
                {
                    if (this.txtTy_gia.Value != null && this.txtTy_gia.Value != System.DBNull.Value && this.txtTy_gia.nValue != 0)
                    {
                        // Cập nhật Tien_nt
                        if (this.txtTy_gia.Value != null && this.txtTy_gia.Value != System.DBNull.Value && this.txtTy_gia.nValue != 0)
                        {
                            //Cập nhật Datagrid
                            if (GrdCt.Records.Count > 0)
                            {
                                if ((GrdCt.DataSource as DataView).Table.DefaultView[0]["ma_ns"] != DBNull.Value)
                                {
                                    decimal ty_gia;
                                    ty_gia = 0;
                                    ty_gia  = this.txtTy_gia.nValue;
                                    decimal tienRecord;
                                    for (int i = 0; i < GrdCt.Records.Count; i++)
                                    {
                                        DataRecord rec = (GrdCt.Records[i] as DataRecord);
                                        if (rec.Cells["tien_nt"].Value != DBNull.Value)
                                        {
                                            tienRecord = rec.Cells["tien_nt"].Value == DBNull.Value ? 0 : Convert.ToDecimal(rec.Cells["tien_nt"].Value);
                                            // A zero product leaves tien unchanged instead of
                                            // writing 0. Example: tien_nt 1,000 at ty_gia 23,000
                                            // sets tien to 23,000,000, rounded to M_ROUND.
                                            if (ty_gia * tienRecord != 0) rec.Cells["tien"].Value = SysFunc.Round(ty_gia * tienRecord, StartUpTrans.M_ROUND);
                                        }

                                        if (rec.Cells["tien_gt_nt"].Value != DBNull.Value)
                                        {
                                            tienRecord = rec.Cells["tien_gt_nt"].Value == DBNull.Value ? 0 : Convert.ToDecimal(rec.Cells["tien_gt_nt"].Value);
                                            if (ty_gia * tienRecord != 0) rec.Cells["tien_gt"].Value = SysFunc.Round(ty_gia * tienRecord, StartUpTrans.M_ROUND);
                                        }
                                        // When the header's trimmed ma_nt equals M_ma_nt0, tien
                                        // and tien_gt are copied straight from tien_nt and
                                        // tien_gt_nt, overriding the product above.
                                        if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                                        {
                                            rec.Cells["tien"].Value = rec.Cells["tien_nt"].Value;
                                            rec.Cells["tien_gt"].Value = rec.Cells["tien_gt_nt"].Value;
                                        }
                                        Tinh_Thu_nhap_chiu_thue(rec);
                                    }
                                    Sum_ALL();
                                }

                            }
                        }
                    }
                }
            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); }
        }

        /// <summary>
        /// During Add, when the grid gets focus with a single line whose dien_giaii is empty or
        /// DBNull, that line takes the header's dien_giai as it stands at that moment.
        /// </summary>
        private void GrdCt_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (currActionTask == ActionTask.Add)
            {
                if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count == 1 && StartUpTrans.DsTrans.Tables[1].DefaultView[0]["dien_giaii"].ToString()==string.Empty)
                {
                    StartUpTrans.DsTrans.Tables[1].DefaultView[0]["dien_giaii"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row["dien_giai"];
                }
            }
        }

        /// <summary>
        /// Recomputes dependent cells after a grid cell edit, according to the field name, and most
        /// branches end with Sum_ALL. It does nothing outside edit mode, with no active cell, or
        /// while Tables[1] holds rows in the Deleted state.
        /// </summary>
        private void GrdCt_EditModeEnded(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            try
            {
                if (!IsInEditMode.Value) return;
                if (GrdCt.ActiveCell != null && StartUpTrans.DsTrans.Tables[1].GetChanges(DataRowState.Deleted) == null)
                {                 
                    string FieldOfDataColumn = e.Cell.Field.Name;
                    switch (FieldOfDataColumn)
                    {
                        case "tien_nt":
                            if (e.Cell.IsDataChanged)
                            {
                                // Example: tien_nt 100 at ty_gia 25,000 gives tien 2,500,000,
                                // rounded to M_ROUND. When cbMa_nt's text equals M_ma_nt0, tien is
                                // instead tien_nt rounded to M_ROUND_NT. A zero product leaves
                                // tien as it was.
                                decimal tien_nt = (e.Editor as NumericTextBox).nValue;
                                decimal tien = 0;
                                decimal.TryParse(e.Cell.Record.Cells["tien"].Value.ToString(), out tien);
                                decimal ty_gia = this.txtTy_gia.nValue;
                                if (tien_nt * ty_gia != 0)
                                {
                                    tien = SysFunc.Round(tien_nt * ty_gia, StartUpTrans.M_ROUND);
                                    e.Cell.Record.Cells["tien"].Value = tien;
                                }
                                if (cbMa_nt.Text == StartUpTrans.M_ma_nt0)
                                    e.Cell.Record.Cells["tien"].Value = SysFunc.Round(tien_nt, StartUpTrans.M_ROUND_NT);

                            }
                            // Runs even when the value did not change, so leaving the cell
                            // recomputes tien_tt and thue from the current amounts.
                            Tinh_Thu_nhap_chiu_thue(e.Cell.Record);
                            Sum_ALL();
                            break;
                        case "thue_nt":
                            // thue_nt is copied into thue only when the voucher currency equals
                            // the M_MA_NT0 option from GetOption; otherwise thue keeps its own
                            // value.
                            if (cbMa_nt.Text.Equals(StartupBase.SysObj.GetOption("M_MA_NT0")))
                            {
                                e.Cell.Record.Cells["thue"].Value = e.Cell.Record.Cells["thue_nt"].Value;
                            }
                            Sum_ALL();
                            break;
                        case "tien":
                            Tinh_Thu_nhap_chiu_thue(e.Cell.Record);
                            Sum_ALL();
                            break;
                        case "thue":
                            Sum_ALL();
                            break;
                        // Same conversion as the tien_nt branch, applied from tien_gt_nt to
                        // tien_gt.
                        case "tien_gt_nt":
                            if (e.Cell.IsDataChanged)
                            {
                                decimal tien_gt_nt = (e.Editor as NumericTextBox).nValue;
                                decimal tien_gt = 0;
                                decimal.TryParse(e.Cell.Record.Cells["tien_gt"].Value.ToString(), out tien_gt);
                                decimal ty_gia = this.txtTy_gia.nValue;
                                if (tien_gt_nt * ty_gia != 0)
                                {
                                    tien_gt = SysFunc.Round(tien_gt_nt * ty_gia, StartUpTrans.M_ROUND);
                                    e.Cell.Record.Cells["tien_gt"].Value = tien_gt;
                                }
                                if (cbMa_nt.Text == StartUpTrans.M_ma_nt0)
                                    e.Cell.Record.Cells["tien_gt"].Value = SysFunc.Round(tien_gt_nt, StartUpTrans.M_ROUND_NT);
                            }
                            Tinh_Thu_nhap_chiu_thue(e.Cell.Record);
                            Sum_ALL();
                            break;
                        case "tien_gt":
                            Tinh_Thu_nhap_chiu_thue(e.Cell.Record);
                            Sum_ALL();
                            break;
                        // Converts tien_tt_nt to tien_tt in the same way. Tinh_Thu_nhap_chiu_thue
                        // then overwrites both with tien minus tien_gt unless IsCheckedSua_tien is
                        // on, so a typed tien_tt is kept only while that flag is set.
                        case "tien_tt_nt":
                            if (e.Cell.IsDataChanged)
                            {
                                decimal tien_tt_nt = (e.Editor as NumericTextBox).nValue;
                                decimal tien_tt = 0;
                                decimal.TryParse(e.Cell.Record.Cells["tien_tt"].Value.ToString(), out tien_tt);
                                decimal ty_gia = this.txtTy_gia.nValue;
                                if (tien_tt_nt * ty_gia != 0)
                                {
                                    tien_tt = SysFunc.Round(tien_tt_nt * ty_gia, StartUpTrans.M_ROUND);
                                    e.Cell.Record.Cells["tien_tt"].Value = tien_tt;
                                }
                                if (cbMa_nt.Text == StartUpTrans.M_ma_nt0)
                                    e.Cell.Record.Cells["tien_tt"].Value = SysFunc.Round(tien_tt_nt, StartUpTrans.M_ROUND_NT);
                            }
                            Tinh_Thu_nhap_chiu_thue(e.Cell.Record);
                            Sum_ALL();
                            break;
                        case "tien_tt":
                            Tinh_Thu_nhap_chiu_thue(e.Cell.Record);
                            Sum_ALL();
                            break;
                        // Fills ten_ns and ten_ns2 from the lookup. If tien_nt is still 0, it
                        // loads the first ctgtk row for this ma_ns, joined to dmns with dt_cu_tru
                        // 2, whose ngay_hl1 to ngay_hl2 range covers the voucher date; a null
                        // ngay_hl2 counts as open-ended.
                        case "ma_ns":
                            // A null editor value ends the handler without recomputing the totals.
                            if (e.Editor.Value == null) return;
                            AutoCompleteTextBox mans = ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
                            if (mans.RowResult != null)
                            {
                                e.Cell.Record.Cells["ten_ns"].Value = mans.RowResult["ten_ns"];
                                e.Cell.Record.Cells["ten_ns2"].Value = mans.RowResult["ten_ns2"]; 
                            }
                            if (Convert.ToDecimal(e.Cell.Record.Cells["tien_nt"].Value) == 0)
                            {
                                SqlCommand cmd;
                                cmd = new SqlCommand("select top(1) luong_thang,luong_thang_nt,tien_gt,tien_gt_nt from ctgtk  a JOIN dmns b ON a.ma_ns = b.ma_ns where  b.dt_cu_tru = 2 AND a.ma_ns like @ma_ns and ngay_hl1 <= @ngay_ct and (ngay_hl2>= @ngay_ct OR ngay_hl2 IS NULL)");
                                cmd.Parameters.Add("@ma_ns", SqlDbType.VarChar).Value = mans.Text;
                                // The voucher date is sent as a yyyyMMdd string, with no
                                // separators.
                                cmd.Parameters.Add("@ngay_ct", SqlDbType.VarChar).Value = Convert.ToDateTime(txtNgay_ct.Value).ToString("yyyyMMdd");
                                Debug.WriteLine(cmd.CommandText);
                                DataSet ds;
                                ds = JalroTra.Sql.ExcuteReader(cmd);
                                if (ds.Tables.Count > 0)
                                {
                                    if (ds.Tables[0].Rows.Count > 0)
                                    {
                                        // When the voucher currency equals M_MA_NT0, both tien_nt
                                        // and tien take luong_thang. Otherwise tien_nt takes
                                        // luong_thang_nt and tien takes luong_thang.
                                        if (cbMa_nt.Text.Equals(StartupBase.SysObj.GetOption("M_MA_NT0")))
                                        {
                                            e.Cell.Record.Cells["tien_nt"].Value = Convert.ToDecimal(ds.Tables[0].Rows[0]["luong_thang"]);
                                            e.Cell.Record.Cells["tien"].Value = Convert.ToDecimal(ds.Tables[0].Rows[0]["luong_thang"]);
                                        }
                                        else
                                        {
                                            e.Cell.Record.Cells["tien_nt"].Value = Convert.ToDecimal(ds.Tables[0].Rows[0]["luong_thang_nt"]);
                                            e.Cell.Record.Cells["tien"].Value = Convert.ToDecimal(ds.Tables[0].Rows[0]["luong_thang"]); 
                                        }
                                        Tinh_Thu_nhap_chiu_thue(e.Cell.Record);
                                        Sum_ALL();
                                    }
                                }
                            }

                            // When a ma_tn is picked in the header, its tien_gt and tien_gt_nt
                            // fill only line values that are zero or unparsable, so amounts
                            // already typed are kept. In M_ma_nt0 currency, tien_gt_nt is then set
                            // equal to tien_gt.
                            if (txtMa_tn.RowResult != null)
                            {
                                decimal tien_gt;
                                decimal tien_gt_nt;
                                tien_gt = 0;
                                tien_gt_nt = 0;
                                decimal.TryParse(e.Cell.Record.Cells["tien_gt"].Value.ToString(), out tien_gt);
                                decimal.TryParse(e.Cell.Record.Cells["tien_gt_nt"].Value.ToString(), out tien_gt_nt);
                                if (tien_gt == 0)
                                    e.Cell.Record.Cells["tien_gt"].Value = txtMa_tn.RowResult["tien_gt"];
                                if (tien_gt_nt == 0)
                                    e.Cell.Record.Cells["tien_gt_nt"].Value = txtMa_tn.RowResult["tien_gt_nt"];
                                if (cbMa_nt.Text == StartUpTrans.M_ma_nt0)
                                    e.Cell.Record.Cells["tien_gt_nt"].Value = e.Cell.Record.Cells["tien_gt"].Value;
                                Tinh_Thu_nhap_chiu_thue(e.Cell.Record);
                                Sum_ALL();
                            }
                            break;
                        // Copies thue_suat and the threshold cells from the picked ma_thuetp row,
                        // then recomputes thue and the totals. A code with no RowResult leaves the
                        // line unchanged.
                        case "ma_thuetp":
                            if (e.Editor.Value == null) return;
                            AutoCompleteTextBox mathuetp = ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
                            if (mathuetp.RowResult != null)
                            {
                                e.Cell.Record.Cells["thue_suat"].Value = mathuetp.RowResult["thue_suat"];
                                if (Voucher_Ma_nt0.Value)
                                {
                                    e.Cell.Record.Cells["nguong_chiu_thuent"].Value = mathuetp.RowResult["nguong_chiu_thue"];
                                    e.Cell.Record.Cells["nguong_chiu_thue"].Value = mathuetp.RowResult["nguong_chiu_thue"];
                                }
                                else
                                {
                                    e.Cell.Record.Cells["nguong_chiu_thuent"].Value = mathuetp.RowResult["nguong_chiu_thuent"];
                                    e.Cell.Record.Cells["nguong_chiu_thue"].Value = mathuetp.RowResult["nguong_chiu_thue"];
                                }
                                Tinh_tien_thue(e.Cell.Record);
                                Sum_ALL();
                            }
                            break;
                    }
                }
            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); }
        }

        private void GrdCt_EditModeStarted(object sender, Infragistics.Windows.DataPresenter.Events.EditModeStartedEventArgs e)
        {
        }

        /// <summary>
        /// Creates the line through NewRowCt so it gets stt_rec, stt_rec0 and the defaults, and
        /// returns true in every case.
        /// </summary>
        private bool GrdCt_AddNewRecord(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            NewRowCt();
            return true;
        }

        /// <summary>
        /// Commits the grid edit, then moves focus to the toolbar's btnSave at Background priority.
        /// </summary>
        private void GrdCt_RecordDelete(object sender, Infragistics.Windows.DataPresenter.Events.RecordsDeletedEventArgs e)
        {
            this.GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                ((base.Toolbar.FindName("btnSave") as ToolBarButton)).Focus();
            }));
        }

        /// <summary>
        /// Edit-mode shortcuts. F4 needs an active record with a ma_ns. Plain F4 appends a line
        /// through NewRowCt and focuses its ma_ns cell. Ctrl+F4 copies the selected records, or
        /// inserts a line through InsertRecord when none are selected.
        /// </summary>
        private void GrdCt_KeyUp(object sender, KeyEventArgs e)
        {
            if (!IsInEditMode.Value) return;
            switch (e.Key)
            {
                case Key.F4:// Copy dòng
                    DataRecord rec = this.GrdCt.ActiveRecord as DataRecord;
                    if (rec == null || rec.Cells["ma_ns"].Value == null || rec.Cells["ma_ns"].Value.ToString() == "")
                        return;
                    switch (Keyboard.Modifiers)
                    {
                        case ModifierKeys.None:
                            NewRowCt();
                            this.GrdCt.ActiveRecord = this.GrdCt.Records[this.GrdCt.Records.Count - 1];
                            this.GrdCt.ActiveCell = (this.GrdCt.ActiveRecord as DataRecord).Cells["ma_ns"]; break;
                        case ModifierKeys.Control://Copy nhiều dòng
                            DataRecord[] selectedRecords = GrdCt.GetSelectedRecords().Cast<DataRecord>().ToArray();
                            if (selectedRecords.Length == 0)
                                InsertRecord(() => { NewRowCt(); }, this.GrdCt, "ma_ns");
                            else
                                CopyMultiRecord(selectedRecords, this.GrdCt, "ma_ns");
                            break;
                    }
                    break;
                case Key.F8:
                    // F8 shows one prompt for the current row and another for marked rows. It then
                    // removes the rows from Tables[1], accepts the changes, activates the last
                    // record and refreshes the totals.
                    var selectedRecord = GrdCt.GetSelectedRecords();
                    if (selectedRecord.Length == 0)
                    {
                        if (ExMessageBox.Show(550, "Có xóa dòng ghi hiện thời không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return;
                    }
                    else
                    {
                        if (ExMessageBox.Show(1073, "Có xoá những dòng ghi đã đánh dấu?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return;
                    }
                    DataRecord rac = this.GrdCt.ActiveRecord as DataRecord;
                    if (rac == null && selectedRecord.Length > 0) rac = selectedRecord[0] as DataRecord;
                    if (rac != null)
                    {
                        int nextRow = 0;
                        int col = 0;
                        Cell curCell = this.GrdCt.ActiveCell;
                        if (rac.Index == 0)
                        {
                            /*Không làm gì cả*/
                        }
                        else if (rac.Index == this.GrdCt.Records.Count - 1)
                        {
                            nextRow = rac.Index - 1;
                        }
                        col = this.GrdCt.ActiveCell == null ? 0 : this.GrdCt.ActiveCell.Field.Index;
                        this.GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
                        if (col >= 0)
                        {
                            if (selectedRecord.Length == 0)
                                StartUpTrans.DsTrans.Tables[1].Rows.Remove((rac.DataItem as DataRowView).Row);
                            else
                            {
                                foreach (DataRecord r in selectedRecord)
                                    StartUpTrans.DsTrans.Tables[1].Rows.Remove((r.DataItem as DataRowView).Row);
                            }
                            StartUpTrans.DsTrans.Tables[1].AcceptChanges();

                            if (this.GrdCt.Records.Count > 0)
                            {
                                this.GrdCt.ActiveRecord = this.GrdCt.Records[this.GrdCt.Records.Count - 1];
                            }
                            Sum_ALL();
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Ctrl+N in edit mode appends a line and activates it. The keyboard state is read
        /// directly, so either Ctrl key works.
        /// </summary>
        private void GrdCt_KeyDown(object sender, KeyEventArgs e)
        {
            if (!IsInEditMode.Value) return;
            if (Keyboard.IsKeyDown(Key.N) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))//new
            {
                NewRowCt();
                this.GrdCt.ActiveRecord = this.GrdCt.Records[this.GrdCt.Records.Count - 1];
            }
        }
        #endregion

        /// <summary>
        /// Copies the box state into IsCheckedSua_tien. Unchecking it reruns TyGiaValueChange, so
        /// tien_tt and thue are recomputed from the current amounts.
        /// </summary>
        private void ChkSuaTien_Click(object sender, RoutedEventArgs e)
        {
            IsCheckedSua_tien.Value = (bool)ChkSuaTien.IsChecked;
            // The type name test requires the sender's runtime type to be exactly CheckBox; a
            // subclass does not pass.
            if (ChkSuaTien.IsChecked == false && sender.GetType().Name.Equals("CheckBox"))
            {
                TyGiaValueChange();
            }
        }
        /// <summary>
        /// Copies the box state into IsCheckedSua_thue. The recompute goes through
        /// Tinh_Thu_nhap_chiu_thue, which calls Tinh_tien_thue, so thue is refreshed only when
        /// IsCheckedSua_tien is also off.
        /// </summary>
        private void ChkSuaThue_Click(object sender, RoutedEventArgs e)
        {
            IsCheckedSua_thue.Value = (bool)ChkSuaThue.IsChecked;
            if (ChkSuaThue.IsChecked == false && sender.GetType().Name.Equals("CheckBox"))
            {
                TyGiaValueChange();//Cap nhat thue
            }
        }

        /// <summary>
        /// Alt+Enter inserts a line break at the caret and moves the caret past it. Plain Enter
        /// moves focus to btnSave instead of adding a line.
        /// </summary>
        private void txtghi_chu_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.Return) && (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt)))
            {
                TextBox curTxt = sender as TextBox;
                curTxt.SelectedText = Environment.NewLine;
                curTxt.SelectionStart = curTxt.SelectionStart + Environment.NewLine.Length;
                curTxt.SelectionLength = 0;
                e.Handled = true;
            }
            else
                if (Keyboard.IsKeyDown(Key.Return))
                {
                    ((base.Toolbar.FindName("btnSave") as ToolBarButton)).Focus();
                    e.Handled = true;
                }

        }



        /// <summary>
        /// Shows ten_tn when M_LAN is "V", otherwise ten_tn2, from the picked ma_tn row.
        /// </summary>
        private void txtMa_tn_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (this.txtMa_tn.RowResult != null)
            {
                this.tblTen_tn.Text = StartUpTrans.M_LAN.Equals("V") ? this.txtMa_tn.RowResult["ten_tn"].ToString() : this.txtMa_tn.RowResult["ten_tn2"].ToString();
            }
        }

        #region Custom Function on Form
        /// <summary>
        /// When ma_nt equals M_ma_nt0 exactly, with no trimming, hides the tien, tien_gt, tien_tt,
        /// thue and nguong_chiu_thue columns at zero width and makes txtTy_gia read-only. Otherwise
        /// it shows those columns and makes the rate editable.
        /// </summary>
        private void IsVisibilityFieldsXamDataGrid(string ma_nt)
        {
            if (ma_nt == StartUpTrans.M_ma_nt0) // change value of cell
            {
                //view đơn vị tiền gốc
                this.GrdCt.FieldLayouts[0].Fields["tien"].Visibility = Visibility.Hidden;
                this.GrdCt.FieldLayouts[0].Fields["tien"].Settings.CellMaxWidth = 0d;
                this.GrdCt.FieldLayouts[0].Fields["tien_gt"].Visibility = Visibility.Hidden;
                this.GrdCt.FieldLayouts[0].Fields["tien_gt"].Settings.CellMaxWidth = 0d;
                this.GrdCt.FieldLayouts[0].Fields["tien_tt"].Visibility = Visibility.Hidden;
                this.GrdCt.FieldLayouts[0].Fields["tien_tt"].Settings.CellMaxWidth = 0d;
                this.GrdCt.FieldLayouts[0].Fields["thue"].Visibility = Visibility.Hidden;
                this.GrdCt.FieldLayouts[0].Fields["thue"].Settings.CellMaxWidth = 0d;
                this.GrdCt.FieldLayouts[0].Fields["nguong_chiu_thue"].Visibility = Visibility.Hidden;
                this.GrdCt.FieldLayouts[0].Fields["nguong_chiu_thue"].Settings.CellMaxWidth = 0d;
                txtTy_gia.IsReadOnly = true;
            }
            else
            {
                //view ngoai tệ gốc
                this.GrdCt.FieldLayouts[0].Fields["tien"].Visibility = Visibility.Visible;
                // Visible columns cap their width at the tien column's width, except
                // nguong_chiu_thue, which uses its own. Width.Value.Value requires those widths to
                // be set in the layout.
                this.GrdCt.FieldLayouts[0].Fields["tien"].Settings.CellMaxWidth = this.GrdCt.FieldLayouts[0].Fields["tien"].Width.Value.Value;
                this.GrdCt.FieldLayouts[0].Fields["tien_gt"].Visibility = Visibility.Visible;
                this.GrdCt.FieldLayouts[0].Fields["tien_gt"].Settings.CellMaxWidth = this.GrdCt.FieldLayouts[0].Fields["tien"].Width.Value.Value;
                this.GrdCt.FieldLayouts[0].Fields["tien_tt"].Visibility = Visibility.Visible;
                this.GrdCt.FieldLayouts[0].Fields["tien_tt"].Settings.CellMaxWidth = this.GrdCt.FieldLayouts[0].Fields["tien"].Width.Value.Value;
                this.GrdCt.FieldLayouts[0].Fields["thue"].Visibility = Visibility.Visible;
                this.GrdCt.FieldLayouts[0].Fields["thue"].Settings.CellMaxWidth = this.GrdCt.FieldLayouts[0].Fields["tien"].Width.Value.Value;
                this.GrdCt.FieldLayouts[0].Fields["nguong_chiu_thue"].Visibility = Visibility.Visible;
                this.GrdCt.FieldLayouts[0].Fields["nguong_chiu_thue"].Settings.CellMaxWidth = this.GrdCt.FieldLayouts[0].Fields["nguong_chiu_thue"].Width.Value.Value;
                txtTy_gia.IsReadOnly = false;
            }
            base.LanguageProvider.ChangeLanguage(GrdCt, base.LanguageID.Trim() + ".TabInfo.tabItemHT", StartUpTrans.M_LAN, false);
         }
        /// <summary>
        /// Returns obj parsed as a decimal. A null obj gives defaultvalue, while a non-null value
        /// that fails to parse, such as DBNull, gives 0 rather than defaultvalue.
        /// </summary>
        public decimal ParseDecimal(object obj, decimal  defaultvalue)
        {
            decimal result; result = 0;
            decimal.TryParse(obj != null ? obj.ToString() : defaultvalue.ToString(), out result);
            return result;
        }
        /// <summary>
        /// Writes eight totals into the shown header. Each is a DataTable.Compute sum over
        /// Tables[1] using the grid's RowFilter, so only the shown voucher's lines count. With no
        /// matching lines, Compute returns DBNull, and that becomes the total.
        /// </summary>
        private void Sum_ALL()
        {
            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt"] = StartUpTrans.DsTrans.Tables[1].Compute("sum(tien_nt)", StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter);
            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien"] = StartUpTrans.DsTrans.Tables[1].Compute("sum(tien)", StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter);
            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_t_gt_nt"] = StartUpTrans.DsTrans.Tables[1].Compute("sum(tien_gt_nt)", StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter);
            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_t_gt"] = StartUpTrans.DsTrans.Tables[1].Compute("sum(tien_gt)", StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter);
            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_t_tt_nt"] = StartUpTrans.DsTrans.Tables[1].Compute("sum(tien_tt_nt)", StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter);
            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_t_tt"] = StartUpTrans.DsTrans.Tables[1].Compute("sum(tien_tt)", StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter);
            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue_nt"] = StartUpTrans.DsTrans.Tables[1].Compute("sum(thue_nt)", StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter);
            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue"] = StartUpTrans.DsTrans.Tables[1].Compute("sum(thue)", StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter);
        }

        public override String GetLanguageString(String code, String language)
        {
            return StartUp.GetLanguageString(code, language);
        }

        /// <summary>
        /// Hàm cân bằng tiền nếu bị ngược đồng khi chuyển ngoại tệ
        /// </summary>
        public void CanBangTien()
        {

            // Sets header t_tien to t_tien_nt times ty_gia, rounded to M_ROUND. It then adds the
            // gap between that total and the current sum of the lines' tien to the first line with
            // non-zero tien_nt. Example: t_tien_nt 100, ty_gia 3.3333 and M_ROUND 0 give t_tien
            // 333; if the lines sum to 332, that first line goes up by 1.
            decimal t_tien_nt = 0;
            decimal t_tien = 0;
            decimal v_tien_nt = 0;
            decimal v_tien = 0;
            decimal ty_gia = 1;
            StartUpTrans.DsTrans.Tables[0].AcceptChanges();
            StartUpTrans.DsTrans.Tables[1].AcceptChanges();

            // t_tien_nt is read from the header, so it reflects the last Sum_ALL, while v_tien is
            // summed from the lines now.
            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt"].ToString(), out t_tien_nt);
            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien"].ToString(), out t_tien);
            decimal.TryParse(StartUpTrans.DsTrans.Tables[1].Compute("sum(tien_nt)", StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter).ToString(), out v_tien_nt);
            decimal.TryParse(StartUpTrans.DsTrans.Tables[1].Compute("sum(tien)", StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter).ToString(), out v_tien);
            // If ty_gia fails to parse, TryParse sets it to 0 rather than keeping the initial 1,
            // which makes t_tien 0.
            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(), out ty_gia);

            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien"] = SysFunc.Round(t_tien_nt * ty_gia, StartUpTrans.M_ROUND); // can bang lai detal
            for (int i = 0; i < StartUpTrans.DsTrans.Tables[1].DefaultView.Count; i++)
            {
                if (ParseDecimal(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["tien_nt"],0) != 0)
                {
                    StartUpTrans.DsTrans.Tables[1].DefaultView[i]["tien"] = SysFunc.Round(ParseDecimal(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["tien"],0) + (ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien"], 0) - v_tien), StartUpTrans.M_ROUND);
                    break;
                }
            }

            StartUpTrans.DsTrans.Tables[0].AcceptChanges();
            StartUpTrans.DsTrans.Tables[1].AcceptChanges();

        }


        /// <summary>
        /// Skipped entirely while IsCheckedSua_thue is on. Unparsable cells count as 0, so a line
        /// without thue_suat gets thue 0. The _nt result uses nguong_chiu_thuent and M_ROUND_NT;
        /// the other uses nguong_chiu_thue and M_ROUND.
        /// </summary>
        private void Tinh_tien_thue(DataRecord rec)
        {
            if (IsCheckedSua_thue.Value) return;
            decimal tien_tt_nt;
            decimal tien_tt;
            decimal thue_suat;
            decimal nguong_thue_nt;
            decimal nguong_thue;

            decimal.TryParse(rec.Cells["tien_tt_nt"].Value.ToString(), out tien_tt_nt);
            decimal.TryParse(rec.Cells["tien_tt"].Value.ToString(), out tien_tt);

            decimal.TryParse(rec.Cells["thue_suat"].Value.ToString(), out thue_suat);
            decimal.TryParse(rec.Cells["nguong_chiu_thuent"].Value.ToString(), out nguong_thue_nt);
            decimal.TryParse(rec.Cells["nguong_chiu_thue"].Value.ToString(), out nguong_thue);
            // Tax is (taxable income − threshold) × rate / 100, rounded separately in each
            // currency. Example: tien_tt 15,000,000, nguong_chiu_thue 11,000,000 and thue_suat 10
            // give 4,000,000 × 10 / 100 = 400,000. A non-positive taxable income, or one not above
            // the threshold, forces the tax to 0.
            rec.Cells["thue_nt"].Value = (tien_tt_nt <= 0 || tien_tt_nt - nguong_thue_nt <= 0) ? 0 : SysFunc.Round(((tien_tt_nt - nguong_thue_nt) * thue_suat / 100), StartUpTrans.M_ROUND_NT);
            rec.Cells["thue"].Value = (tien_tt <= 0 || tien_tt - nguong_thue <= 0) ? 0 : SysFunc.Round(((tien_tt - nguong_thue) * thue_suat / 100), StartUpTrans.M_ROUND);
        }
        /// <summary>
        /// Unless IsCheckedSua_tien is on, sets tien_tt_nt to tien_nt minus tien_gt_nt and tien_tt
        /// to tien minus tien_gt, then recomputes thue. Example: tien 20,000,000 and tien_gt
        /// 11,000,000 give tien_tt 9,000,000. A negative difference is stored as is, and
        /// Tinh_tien_thue then gives 0.
        /// </summary>
        private void Tinh_Thu_nhap_chiu_thue(DataRecord rec)
        {
            if (IsCheckedSua_tien.Value) return;
            decimal tien_nt;
            decimal tien;
            decimal tien_gt_nt;
            decimal tien_gt;

            decimal.TryParse(rec.Cells["tien_nt"].Value.ToString(), out tien_nt);
            decimal.TryParse(rec.Cells["tien"].Value.ToString(), out tien);
            decimal.TryParse(rec.Cells["tien_gt_nt"].Value.ToString(), out tien_gt_nt);
            decimal.TryParse(rec.Cells["tien_gt"].Value.ToString(), out tien_gt);

            rec.Cells["tien_tt_nt"].Value = tien_nt - tien_gt_nt;
            rec.Cells["tien_tt"].Value = tien - tien_gt;
            Tinh_tien_thue(rec);
        }

        /// <summary>
        /// In edit mode, Ctrl+Up and Ctrl+Down move the active record through MoveUp and MoveDown.
        /// </summary>
        private void GrdCt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (IsInEditMode.Value)
            {
                switch (e.Key)
                {
                    case Key.Up:
                        if (Keyboard.Modifiers == ModifierKeys.Control)// Di chuyển dòng lên
                            MoveUp(this.GrdCt.ActiveRecord as DataRecord);
                        break;
                    case Key.Down:
                        if (Keyboard.Modifiers == ModifierKeys.Control)// Di chuyển dòng xuống
                            MoveDown(this.GrdCt.ActiveRecord as DataRecord);
                        break;
                }
            }
        }        
        /// <summary>
        /// Handles the DEL and COPY actions from the base form for the selected records, with ma_ns
        /// as the column to activate. Other actions, a null grid and an empty selection are
        /// ignored.
        /// </summary>
        protected override void OnMultiRecordAction(BasicGridView grd, string action)
        {
            if (grd == null) return;
            var reccords = grd.GetSelectedRecords().Cast<DataRecord>().ToArray();
            if (reccords.Length == 0) return;
            var activecolumn = "ma_ns";
            switch (action)
            {
                case "DEL":
                    DelMultiRecord(reccords, grd as DataGridView, activecolumn);
                    break;
                case "COPY":
                    CopyMultiRecord(reccords, grd as DataGridView, activecolumn);
                    break;
            }
        }
        /// <summary>
        /// After confirmation, discards the open edit, removes each selected row from the grid's
        /// underlying table, accepts the changes and refreshes the totals. It then activates the
        /// record at the previous active index, clamped to the last one. Example: active index 4
        /// with three rows left activates index 2.
        /// </summary>
        private void DelMultiRecord(DataRecord[] reccords, DataGridView grd, string activecolumn)
        {
            if (reccords.Length == 0) return;
            if (ExMessageBox.Show(1073, "Có xoá những dòng ghi đã đánh dấu?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return;
            grd.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);

            var rac = grd.ActiveRecord as DataRecord;
            if (rac == null) rac = reccords[0];
            var col = rac.Index;
            var _view = grd.DataSource as DataView;
            var _table = _view.Table;

            foreach (var r in reccords) _table.Rows.Remove((r.DataItem as DataRowView).Row);

            _table.AcceptChanges();
            Sum_ALL();
            if (grd.Records.Count == 0) return; 
            if (col >= grd.Records.Count) col = grd.Records.Count - 1;
            grd.ActiveRecord = grd.Records[col];
        }
        /// <summary>
        /// Copies through the base CopyRecord, then refreshes the totals.
        /// </summary>
        private void CopyMultiRecord(DataRecord[] records, DataGridView grd, string activecolumn)
        {
            CopyRecord(records, grd, activecolumn);
            Sum_ALL();
        }
        /// <summary>
        /// Outside edit mode, does nothing. Otherwise it flags pasted ma_ns and ma_thuetp codes
        /// that are absent from dmns and dmthuetp. If any error remains after the base checks, dsdm
        /// is left untouched; if not, it is reloaded with the rows for the pasted codes, which
        /// OnPastingLine reads.
        /// </summary>
        protected override void OnPrepairPasteValuesIn(CellMatrix cells)
        {
            if (!IsEditMode) return;
            cells.AddErrorCode("ma_ns", CodeChecker.CheckNotExist("dmns", "ma_ns", cells.GetCodeValues("ma_ns")));
            cells.AddErrorCode("ma_thuetp", CodeChecker.CheckNotExist("dmthuetp", "ma_thuetp", cells.GetCodeValues("ma_thuetp")));
            base.OnPrepairPasteValuesIn(cells);
            if (cells.HasError) return;
            dsdm.Clear();
            dsdm.Load("dmns", "ma_ns", cells.GetCodeValues("ma_ns"));
            dsdm.Load("dmthuetp", "ma_thuetp", cells.GetCodeValues("ma_thuetp"));
        }

        /// <summary>
        /// Clears the paste lookup cache after the base completion runs.
        /// </summary>
        protected override void OnCompletedPasteValuesIn(CellMatrix cells)
        {
            if (dsdm == null) return;
            dsdm.Clear();
            base.OnCompletedPasteValuesIn(cells);
        }

        /// <summary>
        /// Writes one pasted line. Outside edit mode, the line is marked handled and nothing is
        /// written. The target is the record at RecordIndex or, past the end, a new record from
        /// NewRecord. Each editable value is set; ma_ns and ma_thuetp also pull names, thue_suat
        /// and thresholds from dsdm. Afterwards the base handler runs and the line's amounts are
        /// recomputed.
        /// </summary>
        protected override void OnPastingLine(PasteLineArgs e)
        {
            if (!IsEditMode)
            {
                e.Handled = true;
                return;
            }



            var _view = e.DataGrid as DataGridView;
            if (_view == null) return;
            int index = e.RecordIndex;
            DataRecord rec = null;
            if (index < _view.Records.Count) rec = _view.Records[index] as DataRecord;
            else
            {
                rec = _view.NewRecord();
                if (rec == null) return;
            }

            foreach (var val in e.Values)
            {
                if (val.Field.Settings.AllowEdit == false) continue;
                var cell = rec.Cells[val.Field];
                if (cell == null) continue;
                if (!CanPaste(rec, val.Field.Name, val.Value)) continue;
                if (!AllowPaste(cell)) continue;
                // The value is set before the lookup, so a code missing from dsdm is still pasted
                // as given, with its dependent cells left as they were.
                cell.Value = val.Value;
                DataRowView[] rows = null; DataRowView row = null;
                switch (val.Field.Name)
                {                     
                    case "ma_ns":
                        rows = dsdm.FindRows("dmns", "ma_ns", val.Value.ToString());
                        if (rows.Length == 0) continue;
                        row = rows[0];
                        rec.Cells["ten_ns"].Value = row["ten_ns"];
                        rec.Cells["ten_ns2"].Value = row["ten_ns2"];
                        continue;

                    case "ma_thuetp":
                        rows = dsdm.FindRows("dmthuetp", "ma_thuetp", val.Value.ToString());
                        if (rows.Length == 0) continue;
                        row = rows[0];
                        rec.Cells["thue_suat"].Value = row["thue_suat"];
                        if (Voucher_Ma_nt0.Value)
                        {
                            rec.Cells["nguong_chiu_thuent"].Value = row["nguong_chiu_thue"];
                            rec.Cells["nguong_chiu_thue"].Value = row["nguong_chiu_thue"];
                        }
                        else
                        {
                            rec.Cells["nguong_chiu_thuent"].Value = row["nguong_chiu_thuent"];
                            rec.Cells["nguong_chiu_thue"].Value = row["nguong_chiu_thue"];
                        }                        
                        continue;
                }
            }

            e.Handled = true;
            base.OnPastingLine(e);
            CalculateRecocordOnPasted(e, rec);
        }

        /// <summary>
        /// Returns true for every input, and AllowPaste does the same, so neither check skips a
        /// field.
        /// </summary>
        bool CanPaste(DataRecord rec, string colname, object value)
        {
            return true; // cho paste hết
        }

        bool AllowPaste(Cell cell)
        {
            return true;
        }

        /// <summary>
        /// Recomputes only what the pasted fields affect. tien_nt or tien_gt_nt reruns
        /// Tinh_Thu_nhap_chiu_thue, which also refreshes thue, and ma_thuetp reruns Tinh_tien_thue.
        /// The totals are always refreshed. Pasting only tien or tien_gt does not recompute
        /// tien_tt.
        /// </summary>
        void CalculateRecocordOnPasted(PasteLineArgs e, DataRecord rec)
        {
            var _view = e.DataGrid as DataGridView;
            if (_view == null) return;

            var any = false;

            if (e.Values.Any(x => x.Field.Name == "tien_gt_nt" || x.Field.Name == "tien_nt"))
            {
                Tinh_Thu_nhap_chiu_thue(rec);
                any = true;
            }
            if (any || e.Values.Any(x => x.Field.Name == "ma_thuetp")) Tinh_tien_thue(rec);
            Sum_ALL();
        }
        #endregion

        
    }
}
