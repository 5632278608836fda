/*
 * WPF code-behind for a voucher entry form built on FormTrans, working on the shared
 * StartUpTrans.DsTrans: table 0 holds header rows, table 1 detail lines and table 2 tax lines,
 * linked by stt_rec. The static iRow indexes the current header row; the navigation, add, copy,
 * delete and search handlers move it and then call StartUp.DataFilter, after which the code reads
 * the current voucher from DefaultView[0] of each table. V_Moi, V_Sua and the copy handler set
 * IsInEditMode and currActionTask, and V_Huy uses that state to restore a DsVitual snapshot or to
 * remove the new voucher through Xoa. V_Nhan saves by running UpdateMoney, CheckValid, the header,
 * detail and tax writes, StartUp.CheckData and Post, in that order. Grid handlers keep the
 * converted columns in step with the _nt columns, ty_gia and thue_suat as cells change, and the
 * import paths fill a new voucher from an outside DataSet.
 */
using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using System.Data.SqlClient;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using System.Data;
using JalroTra;
using JalroTra.ControlLib;
using SmVoucherLib;
using SmErrorLib;
using SmDefine;
using LorlaNor;
using TordaZo;
using WinAPISenkey = JalroTra.ControlLib.WinAPISenkey;

namespace Apctpn9
{
    public partial class FrmApctpn9 : FormTrans
    {
        /// <summary>
        /// Index into DsTrans.Tables[0].Rows of the header being shown. Being public static, other
        /// classes can read or change it. Each move between vouchers sets it first and then passes
        /// that row's stt_rec to StartUp.DataFilter, so iRow and DefaultView[0] are expected to
        /// refer to the same header.
        /// </summary>
        public static int iRow = 0;
        /// <summary>
        /// Header index saved by V_Moi and _formcopy_Closed just before they point iRow at the
        /// appended row, so V_Huy can return to it when the new voucher is cancelled.
        /// </summary>
        int iRow_old;
        /// <summary>
        /// Shared flag looked up by key in FrmApctpn9_Loaded and null until then, which is why
        /// txtMa_nt_PreviewLostFocus tests it first. Text holds the current header's ma_nt and
        /// Value is true when that equals StartUpTrans.M_ma_nt0; it is refreshed after each move
        /// between vouchers.
        /// </summary>
        CodeValueBindingObject Voucher_Ma_nt0;
        /// <summary>
        /// Resource object found in FrmApctpn9_Loaded and bound one way to IsEditModeProperty. Most
        /// grid and text box handlers return early while its Value is false, and CheckValid runs
        /// its checks only while it is true.
        /// </summary>
        public static CodeValueBindingObject IsInEditMode;
        /// <summary>
        /// Mirrors the sua_tien check box: set from the header's sua_tien in FrmApctpn9_Loaded and
        /// from Chksua_tien.IsChecked afterwards.
        /// </summary>
        CodeValueBindingObject IsCheckedSua_tien;
        /// <summary>
        /// Set by Ty_gia_ValueChanged to whether txtTy_gia differs from its OldValue;
        /// FrmApctpn9_Loaded resets it to false.
        /// </summary>
        CodeValueBindingObject Ty_Gia_ValueChange;
        /// <summary>
        /// True when StartUpTrans.M_ngay_lct is exactly "1", the same setting that makes CheckValid
        /// require a valid txtNgay_lct.
        /// </summary>
        CodeValueBindingObject M_Ngay_lct;
        CodeValueBindingObject Voucher_Lan0;
        /// <summary>
        /// Taken from the first row of SysObj.UserInfo and passed to GetDMQS whenever V_Moi or the
        /// copy handler picks a ma_qs.
        /// </summary>
        private int user_id;
        /// <summary>
        /// Snapshot taken when an action starts. V_Moi copies the whole DsTrans; V_Sua builds three
        /// new tables from the rows visible in each DefaultView, in the order header, detail, tax.
        /// V_Huy reads tables 0, 1 and 2 of it to restore an edited voucher.
        /// </summary>
        public DataSet DsVitual = null;
        /// <summary>
        /// Result of StartUp.CheckData in V_Nhan. Its last table lists one code per row in column
        /// 0, with a grid record position in column 1 for CT01 and GT01; table 0 supplies the
        /// warning and tk rows read for code PH03.
        /// </summary>
        private DataSet dsCheckData;
        /// <summary>
        /// Kept as a field so _formcopy_Closed can read isCopy and ngay_ct from the dialog after it
        /// closes.
        /// </summary>
        private FrmCopy _formcopy;

        public FrmApctpn9()
        {
            InitializeComponent();

            LanguageProvider.Language = StartUpTrans.M_LAN;
            BindingSysObj = StartupBase.SysObj;

            // Hands the four header input boxes to the FormTrans base through its C_ properties.
            C_QS = txtMa_qs;
            C_NgayHT = txtNgay_ct;
            C_Ma_nt = txtMa_nt;
            C_So_ct = txtSo_ct;
        }

        #region Khu vuc va Cm_Nut bam

        /// <summary>
        /// Runs once the window has loaded: chooses the starting header, fetches the shared flag
        /// resources, binds edit mode, prepares both grids and, when table 0 has rows, filters and
        /// binds to the starting voucher. Any exception is logged by ErrorLog.CatchMessage, leaving
        /// the form in whatever state it had reached when the exception was raised.
        /// </summary>
        private void FrmApctpn9_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Starts on the last header row. With a single row, iRow is set to 0.
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 1)
                {
                    iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
                }
                else
                {
                    iRow = 0;
                }

                // FindResource throws when a key is missing, which would send control to the catch
                // and skip the rest of the setup below.
                IsInEditMode = (CodeValueBindingObject)FormMain.FindResource("IsInEditMode");
                Voucher_Ma_nt0 = (CodeValueBindingObject)FormMain.FindResource("Voucher_Ma_nt0");
                IsCheckedSua_tien = (CodeValueBindingObject)FormMain.FindResource("IsCheckedSua_tien");
                Ty_Gia_ValueChange = (CodeValueBindingObject)FormMain.FindResource("Ty_Gia_ValueChange");
                M_Ngay_lct = (CodeValueBindingObject)FormMain.FindResource("M_Ngay_lct");
                Voucher_Lan0 = (CodeValueBindingObject)FormMain.FindResource("Voucher_Lan0");
                // The setting is compared as a string, so only exactly "1" turns the flag on.
                M_Ngay_lct.Value = StartUpTrans.M_ngay_lct.Equals("1");

                // Convert.ToInt16 throws if user_id does not fit in 16 bits; the catch below would
                // then log it and skip the rest of the setup.
                user_id = Convert.ToInt16(StartupBase.SysObj.UserInfo.Rows[0]["user_id"]);

                // One-way binding: changes to IsInEditMode.Value flow into the form's
                // IsEditModeProperty, but setting that property does not write back to the shared
                // object.
                Binding binding = new Binding("Value");
                binding.Source = IsInEditMode;
                binding.Mode = BindingMode.OneWay;
                SetBinding(IsEditModeProperty, binding);

                GrdCt.Lan = StartUpTrans.M_LAN;
                GrdCtgt.Lan = StartUpTrans.M_LAN;
                M_LAN = StartUpTrans.M_LAN;

                // Prepares the configurable code columns of both grids; the last argument is 1 for
                // GrdCt and 2 for GrdCtgt, and NewRowCt and V_Xem pass the same 1 when working
                // with detail data.
                FreeCodeFieldLib.InitFreeCodeField(StartupBase.SysObj, GrdCt, StartUpTrans.Ma_ct, 1);
                FreeCodeFieldLib.InitFreeCodeField(StartupBase.SysObj, GrdCtgt, StartUpTrans.Ma_ct, 2);

                // With an empty table 0 nothing is filtered or bound, so the header panel and both
                // grids are left without a data source.
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                {
                    // From here on the current voucher is read through DefaultView[0] of each
                    // table rather than through Rows[iRow].
                    StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                    LoadData();
                    IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
                    Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                    // Value is true only on an exact, untrimmed match of the header's ma_nt with
                    // M_ma_nt0.
                    Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0) ? true : false;
                    // Only the text "1" in sua_tien counts as checked; any other value, including
                    // empty, gives false.
                    IsCheckedSua_tien.Value = (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString() == "1");
                    Voucher_Lan0.Value = StartUpTrans.M_LAN.Equals("V");
                    Ty_Gia_ValueChange.Value = false;
                }

                TabInfo.SelectedIndex = 0;
                base.SetFocusToolbar();
                // Queued at Background priority so it runs after the load work already waiting on
                // the dispatcher. When StartUp.DsImpInv holds import rows, a new voucher is
                // started, taking its stt_rec from that data, and filled from it.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    if(StartUp.DsImpInv.Tables.Count > 0 && StartUp.DsImpInv.Tables[0].Rows.Count > 0)
                    {
                        V_Moi();
                        LoadImportFromXML(StartUp.DsImpInv);
                    };
                }));
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Binds the header panel and both grids to the DefaultViews of tables 0, 1 and 2, so later
        /// DataFilter calls change what they show without binding again.
        /// </summary>
        void LoadData()
        {
            GrdLayout00.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
            GrdCt.DataSource = StartUpTrans.DsTrans.Tables[1].DefaultView;
            GrdCtgt.DataSource = StartUpTrans.DsTrans.Tables[2].DefaultView;

            txtStatus.ItemsSource = StartUpTrans.tbStatus.DefaultView;

            // With a single status row there is nothing to choose, so the combo is disabled.
            if (StartUpTrans.tbStatus.DefaultView.Count == 1)
            {
                txtStatus.IsEnabled = false;
            }
        }

        /// <summary>
        /// Moves to the next header; on the last row iRow stays put and the same voucher is
        /// filtered again. The refresh of column state and Voucher_Ma_nt0 after DataFilter is
        /// repeated in V_Truoc, V_Dau and V_Cuoi.
        /// </summary>
        void V_Sau()
        {
            if (iRow < StartUpTrans.DsTrans.Tables[0].Rows.Count - 1)
            {
                iRow = iRow + 1;
            }

            StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
            IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0) ? true : false;
        }

        /// <summary>
        /// Moves back one header but stops at index 1, so row 0 is not reached this way; with iRow
        /// already at 1 or 0 it stays put and the same voucher is filtered again.
        /// </summary>
        void V_Truoc()
        {
            if (iRow > 1)
            {
                iRow = iRow - 1;
            }

            StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
            IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0) ? true : false;
        }

        void V_Dau()
        {
            // Uses index 1 rather than 0 when there is more than one header row, matching
            // V_Truoc's lower bound and the +1 offset in V_Xem; with a single row it uses 0.
            // Example: 5 rows give iRow 1.
            iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count > 1 ? 1 : 0;

            StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
            IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0) ? true : false;
        }

        void V_Cuoi()
        {
            // Goes to the last header row, e.g. index 4 when table 0 holds 5 rows.
            iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;

            StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
            IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0) ? true : false;
        }

        /// <summary>
        /// Starts a new voucher: gets a key, appends a header row and one blank detail row, points
        /// iRow at the new header and turns on edit mode. An empty key leaves the data and
        /// currActionTask unchanged, which callers such as OnImportInv detect by testing
        /// currActionTask afterwards. Exceptions are logged and swallowed.
        /// </summary>
        void V_Moi()
        {
            try
            {
                // The key is the trimmed stt_rec of the first import row when StartUp.DsImpInv
                // holds import rows; otherwise DataProvider.NewTrans supplies a new one for Ma_ct
                // and Ws_Id.
                string stt_rec = StartUp.DsImpInv.Tables.Count > 0 && StartUp.DsImpInv.Tables[0].Rows.Count > 0? StartUp.DsImpInv.Tables[0].Rows[0]["stt_rec"].ToString().Trim() : DataProvider.NewTrans(StartupBase.SysObj, StartUpTrans.Ma_ct, StartUpTrans.Ws_Id);
                if (!string.IsNullOrEmpty(stt_rec))
                {
                    // Add is the state V_Huy looks for to remove this voucher through Xoa instead
                    // of restoring a snapshot.
                    currActionTask = ActionTask.Add;
                    // Snapshot of all of DsTrans taken before the new rows are added.
                    DsVitual = StartUpTrans.DsTrans.Copy();

                    // An empty date box is filled with today so the closing-date check below has a
                    // value to test.
                    if (txtNgay_ct.Value == null)
                    {
                        txtNgay_ct.Value = DateTime.Now.Date;
                    }

                    #region -------- Data rows --------

                    DataRow newrow = StartUpTrans.DsTrans.Tables[0].NewRow();
                    newrow["stt_rec"] = stt_rec;
                    newrow["ma_ct"] = StartUpTrans.Ma_ct;
                    newrow["row_id"] = 0;

                    // CheckValidNgayKs decides whether the entered date can be used; if not, the
                    // header gets today's date instead. Either way only the date part is kept.
                    if (LorlaNor.SysFunc.CheckValidNgayKs(StartupBase.SysObj, txtNgay_ct.dValue))
                    {
                        newrow["ngay_ct"] = txtNgay_ct.dValue.Date;
                    }
                    else
                    {
                        newrow["ngay_ct"] = DateTime.Now.Date;
                    }

                    newrow["status"] = StartUpTrans.DmctInfo["ma_post"]; // mac dinh

                    // Table 0 does not yet hold the new row, so a count of 1 means a single
                    // existing row: ma_nt then comes from DmctInfo and GetDMQS gets no preferred
                    // ma_qs. Otherwise ma_nt is carried over from the header at iRow and its
                    // trimmed ma_qs is passed to GetDMQS as the preferred one.
                    if (StartUpTrans.DsTrans.Tables[0].Rows.Count == 1)
                    {
                        newrow["ma_nt"] = StartUpTrans.DmctInfo["ma_nt"];
                        newrow["ma_qs"] = GetDMQS(BindingSysObj, StartUpTrans.Ma_ct, Convert.ToDateTime(newrow["ngay_ct"]), user_id);
                    }
                    else
                    {
                        newrow["ma_nt"] = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_nt"];
                        newrow["ma_qs"] = GetDMQS(BindingSysObj, StartUpTrans.Ma_ct, Convert.ToDateTime(newrow["ngay_ct"]), user_id, StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_qs"].ToString().Trim());
                    }

                    newrow["sua_tien"] = 0;

                    // ty_giaf is 1 when the ma_nt box shows M_ma_nt0 (both trimmed); otherwise
                    // StartUp.GetRates supplies it for the new row's ma_nt on its ngay_ct.
                    if (txtMa_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                    {
                        newrow["ty_giaf"] = 1;
                    }
                    else
                    {
                        newrow["ty_giaf"] = StartUp.GetRates(newrow["ma_nt"].ToString().Trim(), Convert.ToDateTime(newrow["ngay_ct"]).Date);
                    }

                    #region ---- tb_ct ----

                    // One detail line is built up front with stt_rec0 "001", zero amounts, empty
                    // nh_dk and han_tt 0, so the detail grid has a line to type into as soon as
                    // the voucher opens.
                    DataRow newrow_ct = StartUpTrans.DsTrans.Tables[1].NewRow();

                    newrow["status"] = StartUpTrans.DmctInfo["ma_post"]; // mac dinh

                    newrow_ct["stt_rec"] = stt_rec;
                    newrow_ct["stt_rec0"] = "001";
                    newrow_ct["ma_ct"] = StartUpTrans.Ma_ct;
                    newrow_ct["ngay_ct"] = newrow["ngay_ct"];
                    newrow_ct["ps_no_nt"] = 0;
                    newrow_ct["ps_co_nt"] = 0;
                    newrow_ct["ps_no"] = 0;
                    newrow_ct["ps_co"] = 0;
                    newrow_ct["nh_dk"] = "";
                    newrow_ct["han_tt"] = 0;

                    #endregion
                    #endregion

                    #region ---- Add rows ----

                    // Rows are added only after both are fully set, header first so the detail
                    // line's stt_rec already has a header.
                    StartUpTrans.DsTrans.Tables[0].Rows.Add(newrow);
                    StartUpTrans.DsTrans.Tables[1].Rows.Add(newrow_ct);

                    #endregion

                    // The appended header is the last row of table 0; iRow_old keeps the previous
                    // position for V_Huy.
                    iRow_old = iRow;
                    iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
                    // Filtering to the new key makes DefaultView[0] the new header, which the rest
                    // of the form edits.
                    StartUp.DataFilter(stt_rec);
                    IsInEditMode.Value = true;
                    TabInfo.SelectedIndex = 0;
                    // Focus is queued at Background priority, so it runs after the higher-priority
                    // dispatcher work started by the edit mode change.
                    Dispatcher.BeginInvoke((System.Windows.Threading.DispatcherPriority)System.Windows.Threading.DispatcherPriority.Background, (Action)(() =>
                    {
                        txtNgay_ct.Focus();
                    }));
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Enters edit mode for the current voucher. An empty table 0 shows message 665; a table
        /// with a single row returns without doing anything, as Xoa also does.
        /// </summary>
        void V_Sua()
        {
            if (StartUpTrans.DsTrans.Tables[0].Rows.Count == 0)
            {
                ExMessageBox.Show(665, StartupBase.SysObj, "Không có dữ liệu!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            if (StartUpTrans.DsTrans.Tables[0].Rows.Count == 1)
            {
                return;
            }

            currActionTask = ActionTask.Edit; // thay doi trang thai Boolean cua bien de biet dang o nut bam nao
            // The snapshot holds only rows visible through each DefaultView, that is this
            // voucher's header, detail and tax rows, in tables 0, 1 and 2 in that order; V_Huy
            // reads the header from row 0 of table 0.
            DsVitual = new DataSet();
            DsVitual.Tables.Add(StartUpTrans.DsTrans.Tables[0].DefaultView.ToTable().Copy());
            DsVitual.Tables.Add(StartUpTrans.DsTrans.Tables[1].DefaultView.ToTable().Copy());
            DsVitual.Tables.Add(StartUpTrans.DsTrans.Tables[2].DefaultView.ToTable().Copy());

            IsInEditMode.Value = true;
            TabInfo.SelectedIndex = 0;
            Dispatcher.BeginInvoke((System.Windows.Threading.DispatcherPriority)System.Windows.Threading.DispatcherPriority.Background, (Action)(() =>
            {
                txtNgay_ct.Focus();
            }));
        }

        /// <summary>
        /// Opens FrmCopy modally when the current header has a non-blank stt_rec; the copying
        /// itself happens in _formcopy_Closed.
        /// </summary>
        void V_Copy()
        {
            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim()))
            {
                return;
            }

            _formcopy = new FrmCopy();
            LorlaNor.SysFunc.LoadIcon(_formcopy);
            // The Closed handler is attached before ShowDialog so it is in place when the dialog
            // closes.
            _formcopy.Closed += new EventHandler(_formcopy_Closed);
            _formcopy.ShowDialog();
        }

        /// <summary>
        /// When the dialog reports isCopy, duplicates the header at iRow and the current voucher's
        /// detail lines under a new stt_rec from DataProvider.NewTrans and opens the copy for
        /// editing. Tax lines in table 2 are not copied, and an empty key leaves everything as it
        /// was.
        /// </summary>
        void _formcopy_Closed(object sender, EventArgs e)
        {
            if (_formcopy.isCopy)
            {
                string stt_rec = DataProvider.NewTrans(StartupBase.SysObj, StartUpTrans.Ma_ct, StartUpTrans.Ws_Id);

                if (!string.IsNullOrEmpty(stt_rec))
                {
                    currActionTask = ActionTask.Copy;
                    #region -------- Data rows --------

                    DataRow newrow = StartUpTrans.DsTrans.Tables[0].NewRow();
                    // ItemArray copies every column of the header at iRow; the lines below then
                    // overwrite the key, both dates from the dialog, ma_qs, so_ct and so_cttmp.
                    newrow.ItemArray = StartUpTrans.DsTrans.Tables[0].Rows[iRow].ItemArray;
                    newrow["stt_rec"] = stt_rec;
                    newrow["ngay_ct"] = _formcopy.ngay_ct;
                    newrow["ngay_lct"] = _formcopy.ngay_ct;
                    // GetDMQS gets the source ma_qs as a preference for the new date; a blank
                    // result leaves so_ct empty instead of asking GetNewSoct for a number.
                    newrow["ma_qs"] = GetDMQS(BindingSysObj, StartUpTrans.Ma_ct, Convert.ToDateTime(newrow["ngay_ct"]), user_id, newrow["ma_qs"].ToString().Trim());

                    if (newrow["ma_qs"].ToString().Trim() != "")
                    {
                        newrow["so_ct"] = GetNewSoct(StartupBase.SysObj, newrow["ma_qs"].ToString());
                    }
                    else
                    {
                        newrow["so_ct"] = "";
                    }

                    // so_cttmp records the generated number so txtMa_qs_PreviewLostFocus can reuse
                    // it instead of asking for another.
                    newrow["so_cttmp"] = newrow["so_ct"];

                    StartUpTrans.DsTrans.Tables[0].Rows.Add(newrow);

                    #endregion

                    #region ---- Ct Rows ----
                    if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                    {
                        DataRow[] dtr_rowtb_ct = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'").OrderBy(a => a["stt_rec0"].ToString()).ToArray();
                        int stt = 1;
                        foreach (DataRow r in dtr_rowtb_ct)
                        {
                            DataRow newrrow_ct = StartUpTrans.DsTrans.Tables[1].NewRow();
                            newrrow_ct.ItemArray = r.ItemArray;
                            newrrow_ct["stt_rec"] = stt_rec;
                            newrrow_ct["stt_rec0"] = String.Format("{0:000}", stt++);
                            StartUpTrans.DsTrans.Tables[1].Rows.Add(newrrow_ct);
                        }
                    }
                    #endregion

                    // Same ending as V_Moi: remember the old position, point iRow at the appended
                    // header, filter to it and open edit mode with focus on the date.
                    iRow_old = iRow;
                    iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
                    StartUp.DataFilter(stt_rec);
                    IsInEditMode.Value = true;
                    TabInfo.SelectedIndex = 0;
                    Dispatcher.BeginInvoke((System.Windows.Threading.DispatcherPriority)System.Windows.Threading.DispatcherPriority.Background, (Action)(() =>
                    {
                        txtNgay_ct.Focus();
                    }));
                }
            }

        }

        /// <summary>
        /// Builds a print copy of all of DsTrans, adds so_lien (default 1) and so_ct_goc (default
        /// 0) to its header table, pads the current voucher's detail lines with blank rows and
        /// filters each table to the current stt_rec before showing the print form modally.
        /// </summary>
        void V_In()
        {
            FrmPrintApctpn9 frmprint = new FrmPrintApctpn9();
            frmprint.DsPrint = StartUpTrans.DsTrans.Copy();

            DataColumn dtc = new DataColumn("so_lien", typeof(int));
            dtc.DefaultValue = 1;
            frmprint.DsPrint.Tables[0].Columns.Add(dtc);

            dtc = new DataColumn("so_ct_goc", typeof(int));
            dtc.DefaultValue = 0;
            frmprint.DsPrint.Tables[0].Columns.Add(dtc);

            // The key is read from Rows[iRow] of the copy, which matches DsTrans because
            // DataSet.Copy keeps row order.
            string stt_rec = frmprint.DsPrint.Tables[0].Rows[iRow]["stt_rec"].ToString();

            // Padding target for detail rows; Convert.ToInt16 throws if DmctInfo["so_dong_in"] is
            // empty or not a number.
            int so_dong_in = Convert.ToInt16(StartUpTrans.DmctInfo["so_dong_in"]);

            int so_dong_ct = StartUpTrans.DsTrans.Tables[1].DefaultView.Count;

            // Padding rows carry only stt_rec and stt_rec0 "999", so after the sort by stt_rec0
            // they follow the real lines. Example: 3 detail lines with so_dong_in 8 add 5 padding
            // rows.
            if (so_dong_ct < so_dong_in)
            {
                for (int i = so_dong_ct; i < so_dong_in; i++)
                {
                    DataRow newrow = frmprint.DsPrint.Tables[1].NewRow();
                    newrow["stt_rec"] = stt_rec;
                    newrow["stt_rec0"] = "999";
                    frmprint.DsPrint.Tables[1].Rows.Add(newrow);
                }
            }

            frmprint.DsPrint.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
            frmprint.DsPrint.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
            frmprint.DsPrint.Tables[1].DefaultView.Sort = "stt_rec0";
            frmprint.DsPrint.Tables[2].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
            // The table from StartUp.GetDmnt is appended as a fourth table of the print set.
            frmprint.DsPrint.Tables.Add(StartUp.GetDmnt().Copy());
            frmprint.ShowDialog();
        }

        /// <summary>
        /// Saves the current voucher. Both grids first commit any open cell edit; when
        /// IsSequenceSave is false it also checks the focused autocomplete box, syncs amounts and
        /// fills defaults and totals. CheckValid gates the writes: header, then detail, then tax
        /// table, then StartUp.CheckData, whose codes may block. Only when nothing blocks does it
        /// call Post, move the header row to its sorted position and leave edit mode. Any exception
        /// is logged by ErrorLog.CatchMessage.
        /// </summary>
        void V_Nhan()
        {
            try
            {
                // Committing pending cell edits first makes the DataTables hold what is on screen
                // before anything is summed, checked or written.
                GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
                GrdCtgt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);

                if (IsSequenceSave == false)
                {
                    #region

                    // When focus is in a TextBoxAutoComplete that has a ParentControl, that
                    // control's CheckLostFocus must pass, or the save stops here with no change.
                    if (System.Windows.Input.Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
                    {
                        TextBoxAutoComplete is_relationship = System.Windows.Input.Keyboard.FocusedElement as TextBoxAutoComplete;
                        if (is_relationship.ParentControl != null)
                        {
                            if (!is_relationship.ParentControl.CheckLostFocus())
                            {
                                return;
                            }
                        }
                    }

                    #endregion
                    // UpdateMoney copies _nt amounts into their counterparts when ma_nt is
                    // M_ma_nt0; it runs before CheckValid, whose balance checks read both sets.
                    UpdateMoney();
                }

                #region -------- Check valid --------

                // CheckValid shows its own messages and may remove or change detail and tax rows;
                // false means nothing below is written.
                if (CheckValid()) // thuc hien insert
                {

                    #region -------- Bo sung vao datarow --------

                    if (IsSequenceSave == false)
                    {
                        // Blank ma_gd and ma_dvcs are filled from DmctInfo["ma_gd"] and the
                        // M_MA_DVCS option before the header is written.
                        if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_gd"].ToString()))
                        {
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_gd"] = StartUpTrans.DmctInfo["ma_gd"];
                        }

                        if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"].ToString()))
                        {
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"] = StartupBase.SysObj.GetOption("M_MA_DVCS").ToString();
                        }

                        // Header totals are sums over this voucher's detail lines of ps_no_nt and
                        // ps_no only; SumFunction skips nulls.
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "ps_no_nt");
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "ps_no");
                    }

                    // clone tb_ct
                    DataTable tb_new = (StartUpTrans.DsTrans.Tables[0].Clone());
                    // A one-row clone of the current header is written rather than table 0 itself,
                    // so sysflag "T" and, for a normal save, status 0 apply only to the saved copy
                    // and not to the row on screen.
                    tb_new.Rows.Add(StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row.ItemArray);
                    tb_new.Rows[0]["sysflag"] = "T";

                    if (IsSequenceSave == false)
                    {
                        tb_new.Rows[0]["status"] = 0;
                    }

                    // The target table name comes from DmctInfo["m_phdbf"], with stt_rec as key
                    // and "stt_rec;row_id" as the column list.
                    DataProvider.UpdateDataTable(StartupBase.SysObj, StartUpTrans.DmctInfo["m_phdbf"].ToString(), "stt_rec", tb_new, "stt_rec;row_id");

                    // The clones start empty with the right schema, so a voucher without visible
                    // detail or tax rows still passes a valid, empty table to UpdateCtTable.
                    DataTable tb_ct = StartUpTrans.DsTrans.Tables[1].Clone();
                    DataTable tb_ctgt = StartUpTrans.DsTrans.Tables[2].Clone();
                    if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                    {
                        tb_ct = StartUpTrans.DsTrans.Tables[1].DefaultView.ToTable().Copy();
                    }

                    if (StartUpTrans.DsTrans.Tables[2].DefaultView.Count > 0)
                    {
                        tb_ctgt = StartUpTrans.DsTrans.Tables[2].DefaultView.ToTable().Copy();
                    }

                    // Detail rows are written before tax rows. If the detail write fails, message
                    // 675 appears and the tax write, the server checks and Post are skipped, while
                    // the header write above has already run.
                    if (!DataProvider.UpdateCtTable(StartupBase.SysObj, StartUpTrans.DmctInfo["m_ctdbf"].ToString(), tb_ct, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()))
                    {
                        ExMessageBox.Show(675, StartupBase.SysObj, "Lưu không thành công, kiểm tra lại dữ liệu!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }

                    if (!DataProvider.UpdateCtTable(StartupBase.SysObj, StartUpTrans.DmctInfo["m_ctgtdbf"].ToString(), tb_ctgt, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()))
                    {
                        ExMessageBox.Show(680, StartupBase.SysObj, "Lưu không thành công, kiểm tra lại dữ liệu!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                    #endregion

                    bool is_error = false;

                    if (IsSequenceSave == false)
                    {
                        // CheckData runs after the writes, so its checks see the stored data. Rows
                        // of its last table are handled in order and each handled row is then
                        // removed; once is_error is set the loop breaks at the next row.
                        dsCheckData = StartUp.CheckData();
                        dsCheckData.Tables[0].AcceptChanges();
                        if (dsCheckData.Tables.Count > 0)
                        {
                            foreach (DataRowView r in dsCheckData.Tables[dsCheckData.Tables.Count - 1].DefaultView)
                            {
                                if (is_error)
                                {
                                    break;
                                }

                                string loi = r[0].ToString();
                                switch (loi)
                                {
                                    // PH01: with M_trung_so "1" the user can still save (Yes) or
                                    // return to so_ct (No, the default button); with "2" the save
                                    // is refused with message 690. Any other setting lets it
                                    // through without a message.
                                    case "PH01":
                                        if (StartUpTrans.M_trung_so.Equals("1"))
                                        {
                                            if (ExMessageBox.Show(685, StartupBase.SysObj, "Có chứng từ trùng số. Số cuối cùng là: [" + GetLastSoct(StartupBase.SysObj, txtMa_qs.Text).Trim() + "]. Có lưu chứng từ này không?", "Xac nhan nhap lieu", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                                            {
                                                txtSo_ct.SelectAll();
                                                txtSo_ct.Focus();
                                                is_error = true;
                                            }
                                        }
                                        else if (StartUpTrans.M_trung_so.Equals("2"))
                                        {
                                            ExMessageBox.Show(690, StartupBase.SysObj, "Số chứng từ đã tồn tại!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            txtSo_ct.SelectAll();
                                            txtSo_ct.Focus();
                                            is_error = true;
                                        }

                                        break;

                                    // PH03: rows of table 0 with warning "1" or "2" are listed by
                                    // tk. Any "2" makes the message 935 and blocks; with only "1"
                                    // rows message 930 appears and saving goes on. Example:
                                    // warning 1 on tk A and 2 on tk B give "A,B" and block.
                                    case "PH03":

                                        bool is_dual = true;
                                        string mssg = "";

                                        DataTable dtCheck = dsCheckData.Tables[0].Copy();
                                        if (dtCheck != null && dtCheck.Rows.Count > 0)
                                        {
                                            for (int i = 0; i < dtCheck.Rows.Count; i++)
                                            {
                                                if (dtCheck.Rows[i]["warning"].ToString().Trim().Equals("1"))
                                                {
                                                    mssg += dtCheck.Rows[i]["tk"].ToString().Trim();
                                                    mssg += ",";
                                                }
                                                else if (dtCheck.Rows[i]["warning"].ToString().Trim().Equals("2"))
                                                {
                                                    is_dual = false;
                                                    mssg += dtCheck.Rows[i]["tk"].ToString().Trim();
                                                    mssg += ",";
                                                }
                                            }

                                            if (mssg.Trim().Length > 0)
                                            {
                                                // Drops the comma added after the last tk.
                                                mssg = mssg.Substring(0, (mssg.Length - 1));

                                                if (is_dual)
                                                {
                                                    ExMessageBox.Show(930, StartupBase.SysObj, string.Format("Tài khoản [{0}] chi quá số tiền tại quỹ!", mssg), "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                }
                                                else
                                                {
                                                    ExMessageBox.Show(935, StartupBase.SysObj, string.Format("Tài khoản [{0}] chi quá số tiền tại quỹ, không lưu được!", mssg), "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                    is_error = true;
                                                }
                                            }
                                        }
                                        break;
                                    case "CT01":
                                        // CT01 and GT01 carry a record index in column 1; the
                                        // handler switches tab, puts the cursor in tk_i or
                                        // tk_thue_no of that grid record and blocks the save.
                                        int pos = Convert.ToInt16(r[1]);
                                        ExMessageBox.Show(695, StartupBase.SysObj, "Tk vật tư là tk tổng hợp, không lưu được!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        this.tabItemHT.Focus();
                                        GrdCt.ActiveCell = (GrdCt.Records[pos] as DataRecord).Cells["tk_i"];
                                        GrdCt.Focus();
                                        is_error = true;
                                        break;
                                    case "GT01":
                                        int pos1 = Convert.ToInt16(r[1]);
                                        ExMessageBox.Show(700, StartupBase.SysObj, "Tk thuế là tk tổng hợp, không lưu được!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        this.tabItemHD_Thue.Focus();
                                        GrdCtgt.ActiveCell = (GrdCtgt.Records[pos1] as DataRecord).Cells["tk_thue_no"];
                                        GrdCtgt.Focus();
                                        is_error = true;
                                        break;
                                    default:
                                        break;
                                }

                                dsCheckData.Tables[dsCheckData.Tables.Count - 1].Rows.Remove(r.Row);
                            }
                        }
                    }

                    // Post runs only after the header, detail and tax rows are stored and no check
                    // result set is_error.
                    if (!is_error)
                    {
                        Post();

                        if (IsSequenceSave == false)
                        {
                            // Any header row with a blank stt_rec and a non-empty ngay_ct takes
                            // the date from txtNgay_ct; this walks all of table 0, not just the
                            // saved header.
                            for (int i = 0; i < StartUpTrans.DsTrans.Tables[0].Rows.Count; i++)
                            {
                                if (StartUpTrans.DsTrans.Tables[0].Rows[i]["stt_rec"].ToString().Trim() == "" && !string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].Rows[i]["ngay_ct"].ToString()))
                                {
                                    StartUpTrans.DsTrans.Tables[0].Rows[i]["ngay_ct"] = txtNgay_ct.Value;
                                }
                            }

                            //sap xep lai vi tri cua stt_rec'
                            int iRow_right = GetiRow(StartUpTrans.DsTrans.Tables[0], StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString());
                            // GetiRow gives a target index for this stt_rec, read from the first
                            // visible detail line. If it differs from iRow, the header is moved by
                            // inserting a copy and removing the original; when moving down the
                            // copy goes one place further because the original still sits above
                            // it. Example: iRow 2, target 5: insert at 6, remove row 2, and the
                            // copy ends at 5.
                            if (iRow != iRow_right)
                            {
                                DataRow dr_tmp = StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row;//k lay vi tri trong datatable thuc ma la stt_rec moi
                                DataRow newrow = StartUpTrans.DsTrans.Tables[0].NewRow();
                                newrow.ItemArray = dr_tmp.ItemArray;
                                if (iRow > iRow_right)
                                {
                                    StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(newrow, iRow_right);
                                }
                                else
                                {
                                    StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(newrow, iRow_right + 1);
                                }

                                // AcceptChanges commits table 0 around the move, so the copy is no
                                // longer marked Added and the table has no pending changes
                                // afterwards.
                                StartUpTrans.DsTrans.Tables[0].AcceptChanges();
                                StartUpTrans.DsTrans.Tables[0].Rows.Remove(dr_tmp);
                                StartUpTrans.DsTrans.Tables[0].AcceptChanges();

                                iRow = iRow_right;
                            }

                            // Leaving the action and edit mode only happens after a normal save
                            // that nothing blocked; a blocked save stays in edit mode for
                            // correction.
                            currActionTask = ActionTask.None; // thay doi trang thai Boolean cua bien de biet dang o nut bam nao
                            IsInEditMode.Value = false;

                            // For a voucher started from import data, the listener on
                            // VoucherReloadPipe is told to reload and the import set is cleared,
                            // so the next V_Moi asks DataProvider.NewTrans for a key again.
                            if (StartUp.DsImpInv.Tables.Count > 0 && StartUp.DsImpInv.Tables[0].Rows.Count > 0)
                            {
                                NotifyReload();
                                StartUp.DsImpInv.Clear();
                            }
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Connects as a client to the local pipe VoucherReloadPipe, waiting up to 2000 ms for a
        /// server, and writes the line "reload". With no listener, Connect throws TimeoutException,
        /// which is logged through ErrorLog.CatchMessage and not rethrown, so the caller carries
        /// on.
        /// </summary>
        public static void NotifyReload()
        {
            try
            {
                using (var pipe = new NamedPipeClientStream(".", "VoucherReloadPipe", PipeDirection.Out))
                {
                    pipe.Connect(2000);
                    using (var writer = new StreamWriter(pipe))
                    {
                        // AutoFlush sends the line as WriteLine returns, before the writer and
                        // pipe are disposed.
                        writer.AutoFlush = true;
                        writer.WriteLine("reload"); // Signal to reload
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Runs [dbo].[GLCTPK1-Post] for the current header's stt_rec and StartUpTrans.Ma_ct
        /// through SysObj.ExcuteNonQuery, passing both as typed parameters (varchar 50 and char 3).
        /// </summary>
        void Post()
        {
            SqlCommand spParameter = new SqlCommand("exec [dbo].[GLCTPK1-Post] @stt_rec, @ma_ct");
            spParameter.Parameters.Add("@stt_rec", SqlDbType.VarChar, 50).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];
            spParameter.Parameters.Add("@ma_ct", SqlDbType.Char, 3).Value = StartUpTrans.Ma_ct;
            StartupBase.SysObj.ExcuteNonQuery(spParameter);
        }

        /// <summary>
        /// Validates the current voucher before saving and returns false after a blocking problem.
        /// Once is_fatal_check is false, later checks are skipped, so one blocking message appears,
        /// while the ngay_lct checks return false at once. Besides checking, it removes detail
        /// lines with a blank tk_i and tax lines missing ma_ms, so_ct0 or ngay_ct0, copies header
        /// fields into the remaining lines and may adjust one ps_co or ps_no per nh_dk. With
        /// IsSequenceSave true or IsInEditMode false it returns true without checking.
        /// </summary>
        bool CheckValid() // ham kiem tra trung du lieu khai bao
        {
            bool is_fatal_check = true;

            if (IsSequenceSave == false)
            {
                #region -------- Khai bao bien tu datarow --------

                string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();

                ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"], 0);
                int sua_tien = 0;
                Int32.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString(), out sua_tien);

                #endregion

                #region -------- Check Valid, limit data --------

                #region -------- Check valid ----------

                // Every check sits under IsInEditMode.Value, so a save outside edit mode is not
                // blocked here.
                if (IsInEditMode.Value == true) // trang thai edit
                {
                    if (txtNgay_ct.Value.ToString() == "")
                    {
                        if (is_fatal_check)
                        {
                            ExMessageBox.Show(705, StartupBase.SysObj, "Chưa vào ngày hạch toán!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            is_fatal_check = false;
                            txtNgay_ct.Focus();
                        }
                    }

                    if (is_fatal_check)
                    {
                        // This block runs when the date box is null or non-empty; the empty-text
                        // case was handled just above.
                        if (txtNgay_ct.Value == null || txtNgay_ct.Value.ToString() != "")
                        {
                            if (!txtNgay_ct.IsValueValid)
                            {
                                if (is_fatal_check)
                                {
                                    ExMessageBox.Show(710, StartupBase.SysObj, "Ngày hạch toán không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    is_fatal_check = false;
                                    txtNgay_ct.Focus();
                                }
                            }

                            // When StartUp.M_NGAY_BAT_DAU has a value, the date must lie from it
                            // to M_NGAY_KET_THUC inclusive; otherwise message 1024 blocks.
                            if (is_fatal_check && StartUp.M_NGAY_BAT_DAU.HasValue)
                            {
                                if (!txtNgay_ct.IsValueValid || txtNgay_ct.dValue < StartUp.M_NGAY_BAT_DAU || txtNgay_ct.dValue > StartUp.M_NGAY_KET_THUC)
                                {
                                    ExMessageBox.Show(1024, StartupBase.SysObj, "Ngày hạch toán không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    is_fatal_check = false;
                                    txtNgay_ct.Focus();
                                }
                            }

                            // The CheckValidNgayKs test and the
                            // NgayTC.GetStartDate(StartUp.M_ngay_ct0) lower bound follow; each
                            // shows its message only when nothing failed before it.
                            if (!SysFunc.CheckValidNgayKs(StartupBase.SysObj, Convert.ToDateTime(txtNgay_ct.dValue)))
                            {
                                if (is_fatal_check)
                                {
                                    ExMessageBox.Show(715, StartupBase.SysObj, "Ngày hạch toán phải sau ngày khóa sổ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    is_fatal_check = false;
                                    txtNgay_ct.Focus();
                                }
                            }

                            if (is_fatal_check)
                                if (Convert.ToDateTime(txtNgay_ct.dValue) < NgayTC.GetStartDate(StartUp.M_ngay_ct0))
                                {
                                    ExMessageBox.Show(720, StartupBase.SysObj, "Ngày hạch toán phải sau ngày mở sổ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    is_fatal_check = false;
                                    txtNgay_ct.Focus();
                                }
                        }
                    }

                    if (is_fatal_check)
                    {
                        // With M_ngay_lct "1", txtNgay_lct must be filled and valid; these two
                        // checks return false directly instead of setting is_fatal_check.
                        if (StartUpTrans.M_ngay_lct.Equals("1"))
                        {
                            if (txtNgay_lct.Value == null || txtNgay_lct.Value.ToString() == "")
                            {
                                ExMessageBox.Show(725, StartupBase.SysObj, "Chưa vào ngày lập px!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                txtNgay_lct.Focus();
                                return false;
                            }

                            if (!txtNgay_lct.IsValueValid)
                            {
                                ExMessageBox.Show(730, StartupBase.SysObj, "Ngày lập px không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                txtNgay_lct.Focus();
                                return false;
                            }
                        }
                    }

                    // ma_qs and so_ct are read from the header row rather than the text boxes;
                    // so_ct is trimmed before the test, ma_qs is not.
                    if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs"].ToString()))
                    {
                        if (is_fatal_check)
                        {
                            ExMessageBox.Show(745, StartupBase.SysObj, "Chưa vào quyển sổ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            is_fatal_check = false;
                            txtMa_qs.IsFocus = true;
                        }
                    }

                    if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"].ToString().Trim()))
                    {
                        if (is_fatal_check)
                        {
                            ExMessageBox.Show(750, StartupBase.SysObj, "Chưa vào số chứng từ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            is_fatal_check = false;
                            txtSo_ct.Focus();
                        }
                    }

                    // With no visible detail lines, message 755 appears, WinAPISenkey.SenKey is
                    // called with Alt and D1, and a blank line is added through GrdCt_AddNewRecord
                    // with the cursor placed in its tk_i cell.
                    if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count == 0)
                    {
                        if (is_fatal_check)
                        {
                            ExMessageBox.Show(755, StartupBase.SysObj, "Chưa vào chi tiết, không lưu được!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            is_fatal_check = false;

                            WinAPISenkey.SenKey(ModifierKeys.Alt, Key.D1);
                            this.GrdCt_AddNewRecord(null, null);
                            this.GrdCt.ActiveCell = (GrdCt.Records[0] as DataRecord).Cells["tk_i"];
                            this.GrdCt.Dispatcher.BeginInvoke((System.Windows.Threading.DispatcherPriority)System.Windows.Threading.DispatcherPriority.Background, (Action)(() =>
                            {
                                GrdCt.Focus();
                            }));
                        }
                    }

                    if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                    {
                        if (is_fatal_check)
                        {
                            // Detail lines with a blank tk_i are removed; the others take ma_ct,
                            // so_ct and ngay_ct from the header. If the removals leave no visible
                            // line, the same prompt as above is shown and a blank line is added.
                            foreach (DataRowView r in StartUpTrans.DsTrans.Tables[1].DefaultView)
                            {
                                if (String.IsNullOrEmpty(r.Row["tk_i"].ToString().Trim()))
                                {
                                    StartUpTrans.DsTrans.Tables[1].Rows.Remove(r.Row);
                                }
                                else
                                {
                                    r.Row["ma_ct"] = StartUpTrans.Ma_ct;
                                    r.Row["so_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"];
                                    r.Row["ngay_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
                                }

                                if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count == 0)
                                {
                                    ExMessageBox.Show(760, StartupBase.SysObj, "Chưa vào chi tiết, không lưu được!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    is_fatal_check = false;

                                    WinAPISenkey.SenKey(ModifierKeys.Alt, Key.D1);
                                    this.GrdCt_AddNewRecord(null, null);
                                    this.GrdCt.ActiveCell = (GrdCt.Records[0] as DataRecord).Cells["tk_i"];
                                    this.GrdCt.Dispatcher.BeginInvoke((System.Windows.Threading.DispatcherPriority)System.Windows.Threading.DispatcherPriority.Background, (Action)(() =>
                                    {
                                        GrdCt.Focus();
                                    }));

                                }
                            }
                        }
                    }

                    if (is_fatal_check)
                    {
                        // Projects each detail line of this voucher to its nh_dk with trailing
                        // spaces cut, its four amounts and a side n_c: "n" when ps_no_nt or ps_no
                        // is non-zero, otherwise "c". Example: a line with ps_no_nt 0, ps_no 0 and
                        // ps_co 500 is "c".
                        var query = from table in StartUpTrans.DsTrans.Tables[1].AsEnumerable()
                                 where table["stt_rec"].ToString() == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim()
                                 select new
                                 {
                                     nh_dk = table["nh_dk"].ToString().TrimEnd(null),
                                     ps_no_nt = (table["ps_no_nt"] == null ? 0 : table["ps_no_nt"]),
                                     ps_co_nt = (table["ps_co_nt"] == null ? 0 : table["ps_co_nt"]),
                                     ps_no = (table["ps_no"] == null ? 0 : table["ps_no"]),
                                     ps_co = (table["ps_co"] == null ? 0 : table["ps_co"]),
                                     n_c = (((table["ps_no_nt"] == null ? 0 : System.Convert.ToDecimal(table["ps_no_nt"])) != 0 ||
                                             (table["ps_no"] == null ? 0 : System.Convert.ToDecimal(table["ps_no"])) != 0) ? "n" : "c")
                                 };

                        // Groups the lines by nh_dk and side, counting lines per group as sbg and
                        // summing each amount. Example: nh_dk "1" with two "n" lines and one "c"
                        // line gives two groups with sbg 2 and sbg 1.
                        var tris = from table in query
                                   group table by new { table.nh_dk, table.n_c } into gbtable
                                   select new
                                   {
                                       nh_dk = gbtable.Key.nh_dk,
                                       n_c = gbtable.Key.n_c,
                                       sbg = gbtable.Count(),
                                       t_ps_no_nt = gbtable.Sum(p => (decimal)p.ps_no_nt),
                                       t_ps_co_nt = gbtable.Sum(p => (decimal)p.ps_co_nt),
                                       t_ps_no = gbtable.Sum(p => (decimal)p.ps_no),
                                       t_ps_co = gbtable.Sum(p => (decimal)p.ps_co)
                                   };

                        // Reports an nh_dk in which both sides have more than one line: groups
                        // with sbg above 1 are counted per nh_dk, and a count above 1 means both n
                        // and c did. Example: two n and two c lines in group "1" are reported; two
                        // n and one c are not.
                        var tb11 = from nn_nc in tris
                                   where nn_nc.sbg > 1
                                   group nn_nc by nn_nc.nh_dk into gb
                                   select new { nh_dk = gb.Key, sbg1 = gb.Count() } into p
                                   where p.sbg1 > 1
                                   select p;

                        if (tb11.Count() > 0)
                        {
                            string mssg = string.Empty;
                            foreach (var s in tb11)
                            {
                                // Names are joined with ", " and the last two characters are cut
                                // off before the message is shown.
                                mssg = mssg + s.nh_dk.ToString().Trim() + ", ";
                            }

                            ExMessageBox.Show(765, StartupBase.SysObj, "Có hạch toán nhiều nợ, nhiều có trong (các) nhóm định khoản [" + mssg.Substring(0, mssg.Length - 2) + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            is_fatal_check = false;
                        }

                        if (is_fatal_check)
                        {
                            // An nh_dk that has only one side, all "n" or all "c" lines, gets a
                            // single group and is reported by message 770. Example: group "2" with
                            // three "n" lines and no "c" line.
                            var tris1 = from tk in tris
                                        group tk by tk.nh_dk into gb
                                        select new { nh_dk = gb.Key, sbg1 = gb.Count() };

                            var tb12 = from p in tris1
                                       where p.sbg1 <= 1
                                       select p;

                            if (tb12.Count() > 0)
                            {
                                string mssg = string.Empty;
                                foreach (var s in tb12)
                                {
                                    mssg = mssg + s.nh_dk.ToString().Trim() + ", ";
                                }

                                ExMessageBox.Show(770, StartupBase.SysObj, "Chưa nhập đủ tk nợ, có trong (các) nhóm định khoản [" + mssg.Substring(0, mssg.Length - 2) + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                is_fatal_check = false;
                            }
                        }

                        if (is_fatal_check)
                        {
                            // Per nh_dk, the sum of t_ps_no_nt minus t_ps_co_nt over both sides
                            // must be 0; any other value blocks with message 775. Example: n 1,000
                            // and c 900 leave 100 and block.
                            var ps = from ps_nt in tris
                                     group ps_nt by ps_nt.nh_dk into gbps_nt
                                     select new { nh_dk = gbps_nt.Key, ps_nt = gbps_nt.Sum(p => (decimal)p.t_ps_no_nt - (decimal)p.t_ps_co_nt) };

                            var tb = from p in ps
                                     where p.ps_nt != 0
                                     select p;

                            if (tb.Count() > 0)
                            {
                                string mssg = string.Empty;
                                foreach (var s in tb)
                                {
                                    mssg = mssg + s.nh_dk.ToString().Trim() + ", ";
                                }

                                ExMessageBox.Show(775, StartupBase.SysObj, "Phát sinh nợ khác phát sinh có trong (các) nhóm định khoản [" + mssg.Substring(0, mssg.Length - 2) + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                is_fatal_check = false;
                            }
                        }

                        if (is_fatal_check)
                        {
                            // The same difference on ps_no and ps_co does not block; instead it is
                            // absorbed into one line of that nh_dk so the converted columns
                            // balance.
                            var query2 = from tb in tris
                                         group tb by tb.nh_dk into gb
                                         select new { nh_dk = gb.Key, ps = gb.Sum(p => (decimal)p.t_ps_no - (decimal)p.t_ps_co) };

                            var tb2 = from p in query2
                                      where p.ps != 0
                                      select p;

                            if (tb2.Count() > 0)
                            {
                                if (is_fatal_check)
                                {
                                    foreach (var kt in tb2)
                                    {
                                        var tb1 = from tb in tris
                                                  where tb.nh_dk.ToString() == kt.nh_dk.ToString() && tb.n_c == "n"
                                                  select tb.sbg;

                                        // The check above for one-sided groups ensures an "n"
                                        // group exists here, so First finds one. With a single "n"
                                        // line, kt.ps is added to ps_co of the first qualifying
                                        // line of the nh_dk; otherwise it is taken off ps_no. When
                                        // txtMa_nt differs from M_ma_nt0, only a line with
                                        // non-zero ps_co_nt (or ps_no_nt) qualifies. Example: one
                                        // n line with ps_no 10,001 and a c line with ps_co_nt 400
                                        // and ps_co 10,000 give kt.ps 1, and that ps_co becomes
                                        // 10,001.
                                        int sbg = tb1.First();
                                        bool b = false;

                                        if (sbg == 1)
                                        {
                                            for (int i = 0; i < StartUpTrans.DsTrans.Tables[1].DefaultView.Count && !b; i++)
                                            {
                                                decimal ps_co = ParseDecimal(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ps_co"], 0);
                                                if (StartUpTrans.DsTrans.Tables[1].DefaultView[i]["nh_dk"].ToString().TrimEnd(null) == kt.nh_dk.ToString())
                                                {
                                                    if (this.txtMa_nt.Text != StartUpTrans.M_ma_nt0)
                                                    {
                                                        if (ParseDecimal(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ps_co_nt"], 0) != 0)
                                                        {
                                                            StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ps_co"] = ps_co + kt.ps;
                                                            b = true;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ps_co"] = ps_co + kt.ps;
                                                        b = true;
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            for (int i = 0; i < StartUpTrans.DsTrans.Tables[1].DefaultView.Count && !b; i++)
                                            {
                                                decimal ps_no = ParseDecimal(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ps_no"], 0);
                                                if (StartUpTrans.DsTrans.Tables[1].DefaultView[i]["nh_dk"].ToString().TrimEnd(null) == kt.nh_dk.ToString())
                                                {
                                                    if (this.txtMa_nt.Text != StartUpTrans.M_ma_nt0)
                                                    {
                                                        if (ParseDecimal(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ps_no_nt"], 0) != 0)
                                                        {
                                                            StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ps_no"] = ps_no - kt.ps;
                                                            b = true;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ps_no"] = ps_no - kt.ps;
                                                        b = true;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Tax lines are checked only when some are visible and nothing failed so far.
                    // Lines missing ma_ms, so_ct0 or ngay_ct0 are removed; each kept line takes
                    // ma_ct, ngay_ct, ma_nt, ty_gia, ty_giaf, status, ma_gd and so_ct from the
                    // header. pos counts kept lines and is used as the GrdCtgt record index when a
                    // cell is focused.
                    if (StartUpTrans.DsTrans.Tables[2].DefaultView.Count > 0)
                    {
                        if (is_fatal_check)
                        {
                            int pos = 0;
                            bool ShowMessage = false;
                            string v_so_ct0 = "", v_so_seri0 = "", v_ma_so_thue = "", ngay_ct0 = "";

                            foreach (DataRowView r in StartUpTrans.DsTrans.Tables[2].DefaultView)
                            {
                                if (string.IsNullOrEmpty(r["ma_ms"].ToString().Trim()) || string.IsNullOrEmpty(r["so_ct0"].ToString().Trim()) || string.IsNullOrEmpty(r["ngay_ct0"].ToString().Trim()))
                                {
                                    StartUpTrans.DsTrans.Tables[2].Rows.Remove(r.Row);
                                    StartUpTrans.DsTrans.Tables[2].AcceptChanges();
                                }
                                else
                                {
                                    r["ma_ct"] = StartUpTrans.Ma_ct;
                                    r["ngay_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
                                    r["ma_nt"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"];
                                    r["ty_gia"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"];
                                    r["ty_giaf"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_giaf"];
                                    r["status"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["status"];
                                    r["ma_gd"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_gd"];
                                    r["so_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"];

                                    if (string.IsNullOrEmpty(r["ma_ms"].ToString().Trim()))
                                    {
                                        if (is_fatal_check)
                                        {
                                            ExMessageBox.Show(785, StartupBase.SysObj, "Chưa vào nhóm!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            is_fatal_check = false;

                                            WinAPISenkey.SenKey(ModifierKeys.Alt, Key.D2);
                                            GrdCtgt.ActiveCell = (GrdCtgt.Records[pos] as DataRecord).Cells["ma_ms"];
                                            GrdCtgt.Focus();
                                        }
                                    }

                                    // A non-blank ma_so_thue failing CheckSumMaSoThue is handled
                                    // by M_MST_CHECK: "0" skips the test, "1" only warns with
                                    // message 800, and any other value blocks with message 805.
                                    if (is_fatal_check && r["ma_so_thue"].ToString().Trim() != "" && !(StartUpTrans.M_MST_CHECK.Equals("0")) && (!LorlaNor.SysFunc.CheckSumMaSoThue(r["ma_so_thue"].ToString().Trim()) && !string.IsNullOrEmpty(r["ma_so_thue"].ToString().Trim())))
                                    {
                                        if (StartUpTrans.M_MST_CHECK.Equals("1"))
                                        {
                                            ExMessageBox.Show(800, StartupBase.SysObj, "Mã số thuế không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        }
                                        else
                                        {
                                            ExMessageBox.Show(805, StartupBase.SysObj, "Mã số thuế không hợp lệ, không lưu được!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            is_fatal_check = false;

                                            WinAPISenkey.SenKey(ModifierKeys.Alt, Key.D2);
                                            GrdCtgt.ActiveCell = (GrdCtgt.Records[pos] as DataRecord).Cells["ma_so_thue"];
                                            GrdCtgt.Focus();
                                        }
                                    }

                                    // With M_CHK_HD_VAO non-zero, so_ct0, so_seri0, ngay_ct0 and
                                    // ma_so_thue of each line go to StartUp.CheckExistHDVao
                                    // together with this voucher's stt_rec. The first hit shows
                                    // message 810, once for the whole loop, and blocks only when
                                    // M_CHK_HD_VAO is 2.
                                    if (StartUpTrans.M_CHK_HD_VAO != 0)
                                    {
                                        v_so_ct0 = r.Row["so_ct0"].ToString().Trim();
                                        v_so_seri0 = r.Row["so_seri0"].ToString().Trim();
                                        // ngay_ct0 is written with the current culture's short
                                        // date pattern, padded and cut to 10 characters and
                                        // trimmed.
                                        ngay_ct0 = (!string.IsNullOrEmpty(r.Row["ngay_ct0"].ToString().Trim()) ? System.Convert.ToDateTime(r.Row["ngay_ct0"].ToString().Trim()).Date.ToShortDateString().PadRight(10).Substring(0, 10).Trim() : "");
                                        v_ma_so_thue = r.Row["ma_so_thue"].ToString().Trim();
                                        if (is_fatal_check)
                                        {
                                            if (StartUp.CheckExistHDVao(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString(), v_so_ct0, v_so_seri0, ngay_ct0, v_ma_so_thue))
                                            {
                                                if (!ShowMessage)
                                                {
                                                    ExMessageBox.Show(810, StartupBase.SysObj, string.Format("Hoá đơn số [{0}], ký hiệu [{1}], ngày [{2}], MST [{3}] đã tồn tại!", v_so_ct0, v_so_seri0, ngay_ct0, v_ma_so_thue), "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                    ShowMessage = true;
                                                    if (StartUpTrans.M_CHK_HD_VAO == 2)
                                                    {
                                                        is_fatal_check = false;
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    if (is_fatal_check)
                                    {
                                        // A line whose tk_cn is "1" must have ma_kh2 filled.
                                        if (r["ma_kh2"].ToString().Trim() == "" && r["tk_cn"].ToString().Trim() == "1")
                                        {
                                            ExMessageBox.Show(815, StartupBase.SysObj, "Chưa vào cục thuế!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            is_fatal_check = false;

                                            WinAPISenkey.SenKey(ModifierKeys.Alt, Key.D2);
                                            GrdCtgt.ActiveCell = (GrdCtgt.Records[pos] as DataRecord).Cells["ma_kh2"];
                                            GrdCtgt.Focus();
                                        }
                                    }
                                    pos++;
                                }
                            }

                            #region ----- So sanh thue vendor voi gl_ctgt
                            // Compares, per tk, the converted and _nt totals of detail lines
                            // against the tax totals of tax lines. A tk present on only one side
                            // is not compared.
                            if (is_fatal_check)
                            {
                                //bang gl_ct co hach toan giong so hach toan bang gl_ctgt

                                var query = from tb_ct in StartUpTrans.DsTrans.Tables[1].AsEnumerable()
                                               where tb_ct["stt_rec"].ToString() == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim()
                                                     && (tb_ct["ps_no_nt"] == null ? 0 : System.Convert.ToDecimal(tb_ct["ps_no_nt"].ToString())) != 0
                                                     && (tb_ct["ps_no"] == null ? 0 : System.Convert.ToDecimal(tb_ct["ps_no"].ToString())) != 0
                                               select new
                                               {
                                                   tk = tb_ct["tk_i"],
                                                   ps_no_nt = (tb_ct["ps_no_nt"] == null ? 0 : tb_ct["ps_no_nt"]),
                                                   ps_no = (tb_ct["ps_no"] == null ? 0 : tb_ct["ps_no"])
                                               };

                                var tbct = from table in query
                                           group table by table.tk into gbct
                                           select new
                                           {
                                               tk = gbct.Key.ToString().Trim(),
                                               t_ps_no_nt = gbct.Sum(p => (decimal)p.ps_no_nt),
                                               t_ps_no = gbct.Sum(p => (decimal)p.ps_no)
                                           };

                                //bang gl_ctgt chua hach toan giong hach toan so voi bang gl_ct
                                var query2 = from tb_ctgt in StartUpTrans.DsTrans.Tables[2].AsEnumerable()
                                             where tb_ctgt["stt_rec"].ToString() == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim()
                                             select new
                                             {
                                                 tk_thue = tb_ctgt["tk_thue_no"],
                                                 t_thue_nt = tb_ctgt.Field<decimal?>("t_thue_nt"),
                                                 t_thue = tb_ctgt.Field<decimal?>("t_thue")
                                             };

                                // Tax totals are grouped by tk_thue_no; Field<decimal?> lets null
                                // amounts through, and Sum skips them.
                                var tbctgt = from table in query2
                                             group table by table.tk_thue into gbctgt
                                             select new
                                             {
                                                 tk_thue = gbctgt.Key.ToString().Trim(),
                                                 t_thue_nt = gbctgt.Sum(p => p.t_thue_nt),
                                                 t_thue = gbctgt.Sum(p => p.t_thue)
                                             };
                                //trong bang gl_ct da hach toan ma trong bang gl_ctgt chua hach toan giong nhau

                                var result1 = from ct in tbct
                                              from ctgt in tbctgt
                                              where ct.tk == ctgt.tk_thue
                                              select new { rowct = ct, rowctgt = ctgt } into a
                                              where a.rowct.tk == a.rowctgt.tk_thue && (a.rowct.t_ps_no_nt != a.rowctgt.t_thue_nt || a.rowct.t_ps_no != a.rowctgt.t_thue)
                                              select a.rowct.tk;

                                if (result1.Count() > 0)
                                {
                                    ExMessageBox.Show(825, StartupBase.SysObj, "Thuế bảng kê khác thuế trong chứng từ, không lưu được!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    is_fatal_check = false;
                                }
                            }
                            #endregion

                            // Reached only when the voucher has visible tax lines and nothing
                            // failed before the tax loop; it runs even if a tax check since then
                            // set is_fatal_check to false.
                            if (!base.CheckVoucherOutofDate())
                            {
                                is_fatal_check = false;
                            }
                        }
                    }
                }
                #endregion
                #endregion
            }

            return is_fatal_check;
        }

        /// <summary>
        /// When txtMa_nt shows M_ma_nt0, copies each visible detail line's ps_no_nt and ps_co_nt
        /// into ps_no and ps_co, and each tax line's t_thue_nt, t_tien_nt and t_tt_nt into t_thue,
        /// t_tien and t_tt. For any other ma_nt it changes nothing.
        /// </summary>
        private void UpdateMoney()
        {
            if (StartUpTrans.M_ma_nt0.Equals(txtMa_nt.Text))
            {
                if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                {
                    for (int i = 0; i < StartUpTrans.DsTrans.Tables[1].DefaultView.Count; i++)
                    {
                        StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ps_no"] = StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ps_no_nt"];
                        StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ps_co"] = StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ps_co_nt"];
                    }
                }

                if (StartUpTrans.DsTrans.Tables[2].DefaultView.Count > 0)
                {
                    for (int i = 0; i < StartUpTrans.DsTrans.Tables[2].DefaultView.Count; i++)
                    {
                        StartUpTrans.DsTrans.Tables[2].DefaultView[i]["t_thue"] = StartUpTrans.DsTrans.Tables[2].DefaultView[i]["t_thue_nt"];
                        StartUpTrans.DsTrans.Tables[2].DefaultView[i]["t_tien"] = StartUpTrans.DsTrans.Tables[2].DefaultView[i]["t_tien_nt"];
                        StartUpTrans.DsTrans.Tables[2].DefaultView[i]["t_tt"] = StartUpTrans.DsTrans.Tables[2].DefaultView[i]["t_tt_nt"];
                    }
                }
            }
        }

        /// <summary>
        /// Parses obj.ToString() with the current culture. TryParse writes 0 to its out argument
        /// when parsing fails, so a non-numeric value gives 0, and defaultvalue comes back only for
        /// a null obj, whose default text is parsed instead. Example: DBNull gives "" and returns
        /// 0; null with defaultvalue 5 returns 5.
        /// </summary>
        public decimal ParseDecimal(object obj, decimal defaultvalue)
        {
            decimal Value = defaultvalue;
            decimal.TryParse(obj != null ? obj.ToString() : defaultvalue.ToString(), out Value);
            return Value;
        }

        /// <summary>
        /// Opens FrmSearchApctpn9 with StartUpTrans.filterId and filterView; _FrmTim_Closed
        /// refreshes the grid column state. currActionTask stays Search afterwards, which makes
        /// Ty_gia_ValueChanged return early until another action changes the state.
        /// </summary>
        void V_Tim()
        {
            try
            {
                currActionTask = ActionTask.Search; // thay doi trang thai Boolean cua bien de biet dang o nut bam nao
                FrmSearchApctpn9 FrmTim = new FrmSearchApctpn9(StartupBase.SysObj, StartUpTrans.filterId, StartUpTrans.filterView);
                LorlaNor.SysFunc.LoadIcon(FrmTim);
                FrmTim.Closed += new EventHandler(_FrmTim_Closed);
                FrmTim.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        void _FrmTim_Closed(object sender, EventArgs e)
        {
            IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
        }


        /// <summary>
        /// Shows a browse form over a copy of table 0 without row 0, paired with the detail view.
        /// If a record is active when it closes, its position in the browse view plus 1 becomes
        /// iRow, making up for the removed row 0, and the form filters to that record's stt_rec.
        /// </summary>
        void V_Xem()
        {
            currActionTask = ActionTask.Search; // thay doi trang thai Boolean cua bien de biet dang o nut bam nao
            DataTable tempdrDmcachthanhtoan = StartUpTrans.DsTrans.Tables[0].Copy();
            tempdrDmcachthanhtoan.Rows.RemoveAt(0);

            FormView frmxem = new FormView(StartupBase.SysObj, tempdrDmcachthanhtoan.DefaultView, StartUpTrans.DsTrans.Tables[1].DefaultView, StartUp.stringBrowse1, StartUp.stringBrowse2, "stt_rec");
            frmxem.ListFieldSum = "t_tien_nt;t_tien";

            FreeCodeFieldLib.InitFreeCodeField(StartupBase.SysObj, frmxem.frmBrw.oBrowseCt, StartUpTrans.Ma_ct, 1);

            frmxem.frmBrw.Title = StartUp.M_Tilte;
            frmxem.frmBrw.LanguageID = "Apctpn9_4";
            frmxem.ShowDialog();

            if (frmxem.DataGrid.ActiveRecord != null)
            {
                DataView dtv = frmxem.DataGrid.DataSource as DataView;
                DataRecord dtR = (DataRecord)frmxem.DataGrid.ActiveRecord;
                DataRowView dr = dtR.DataItem as DataRowView;
                string stt_rec = dr["stt_rec"].ToString();
                int indexR = ((System.Collections.IList)dtv).IndexOf(dr);
                iRow = indexR + 1;

                StartUp.DataFilter(stt_rec);
                IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
            }
        }

        /// <summary>
        /// Cancels the current action and leaves edit mode. For Edit, this voucher's detail and tax
        /// rows are dropped and the DsVitual snapshot is put back; for Add or Copy the new voucher
        /// is removed through Xoa, iRow returns to iRow_old and the import set is cleared. Other
        /// states only reset the tab and currActionTask.
        /// </summary>
        void V_Huy()
        {
            IsInEditMode.Value = false;

            if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
            {
                switch (currActionTask)
                {
                    case ActionTask.Edit:
                        #region Huy hieu chinh
                        if (DsVitual != null)
                        {
                            string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();

                            // Filtering to row 0 first moves the views off the voucher being
                            // restored while its rows are removed and merged back.
                            StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString());//stt_rec mac dinh la phan tu tren cung khi chua chon tu kia.
                            if (StartUpTrans.DsTrans.Tables[1].Rows.Count > 0)
                            {
                                DataRow[] dtr_rowtb_ct = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + stt_rec + "'");
                                foreach (DataRow r in dtr_rowtb_ct)
                                {
                                    StartUpTrans.DsTrans.Tables[1].Rows.Remove(r);
                                }
                            }

                            if (StartUpTrans.DsTrans.Tables[2].Rows.Count > 0)
                            {
                                DataRow[] dtr_rowtb_ctgt = StartUpTrans.DsTrans.Tables[2].Select("stt_rec='" + stt_rec + "'");
                                foreach (DataRow r in dtr_rowtb_ctgt)
                                {
                                    StartUpTrans.DsTrans.Tables[2].Rows.Remove(r);
                                }
                            }

                            // The header at iRow takes the snapshot's values in place; detail and
                            // tax rows are merged back from the snapshot tables before filtering
                            // to the voucher again.
                            StartUpTrans.DsTrans.Tables[0].Rows[iRow].ItemArray = DsVitual.Tables[0].Rows[0].ItemArray;
                            StartUpTrans.DsTrans.Tables[1].Merge(DsVitual.Tables[1]);
                            StartUpTrans.DsTrans.Tables[2].Merge(DsVitual.Tables[2]);

                            StartUp.DataFilter(stt_rec);//lay lai chi tiet
                        }
                        #endregion
                        break;

                    case ActionTask.Add:
                    case ActionTask.Copy:
                        // Xoa sees Add or Copy here, not None or Search, so it runs CancelVoucher
                        // rather than DeleteVoucher.
                        Xoa();
                        iRow = iRow_old;
                        StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());

                        StartUp.DsImpInv.Clear();
                        break;
                }

                IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
            }

            TabInfo.SelectedIndex = 0;

            currActionTask = ActionTask.None; // thay doi trang thai Boolean cua bien de biet dang o nut bam nao
        }

        /// <summary>
        /// Removes the current voucher on the server and in DsTrans; with a single header row it
        /// does nothing. From None or Search it counts as a delete and runs [dbo].[DeleteVoucher];
        /// from any other state it runs [dbo].[CancelVoucher]. Afterwards the header at iRow and
        /// every detail and tax row with that stt_rec are removed and a neighbouring header is
        /// filtered. It ends with currActionTask None, also after a logged exception.
        /// </summary>
        void Xoa()
        {
            if (StartUpTrans.DsTrans.Tables[0].Rows.Count == 1)
            {
                return;
            }

            if (currActionTask == ActionTask.None || currActionTask == ActionTask.Search)
            {
                currActionTask = ActionTask.Delete; // thay doi trang thai Boolean cua bien de biet dang o nut bam nao
            }

            try
            {
                string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                StartUpTrans.UpdateTkSd13(1, 0);

                string sqlCmd = "exec [dbo].[DeleteVoucher] @ma_ct, @stt_rec";

                if (currActionTask != ActionTask.Delete)
                {
                    sqlCmd = "exec [dbo].[CancelVoucher] @ma_ct, @stt_rec";
                }

                SqlCommand spParameter = new SqlCommand(sqlCmd);
                spParameter.Parameters.Add("@ma_ct", SqlDbType.Char, 3).Value = StartUpTrans.Ma_ct;
                spParameter.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = stt_rec;
                StartupBase.SysObj.ExcuteNonQuery(spParameter);

                StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString());//stt_rec mac dinh la phan tu tren cung khi chua chon tu kia.
                // Removing Rows[iRow] relies on iRow still pointing at the header whose stt_rec
                // was read from DefaultView[0] above.
                StartUpTrans.DsTrans.Tables[0].Rows.RemoveAt(iRow);

                if (StartUpTrans.DsTrans.Tables[1].Rows.Count > 0)
                {
                    DataRow[] dtr_rowtb_ct = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + stt_rec + "'");
                    foreach (DataRow r in dtr_rowtb_ct)
                    {
                        StartUpTrans.DsTrans.Tables[1].Rows.Remove(r);
                    }
                }

                if (StartUpTrans.DsTrans.Tables[2].Rows.Count > 0)
                {
                    DataRow[] dtr_rowtb_ctgt = StartUpTrans.DsTrans.Tables[2].Select("stt_rec='" + stt_rec + "'");
                    foreach (DataRow r in dtr_rowtb_ctgt)
                    {
                        StartUpTrans.DsTrans.Tables[2].Rows.Remove(r);
                    }
                }

                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                {
                    txtNgay_ct.Text = "";
                    // If iRow was the last row it steps back one; otherwise the next header has
                    // slid into position iRow. Example: 6 rows with iRow 5 removed leave 5 rows
                    // and iRow 4.
                    iRow = iRow > StartUpTrans.DsTrans.Tables[0].Rows.Count - 1 ? iRow - 1 : iRow;
                    StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }

            currActionTask = ActionTask.None; // thay doi trang thai Boolean cua bien de biet dang o nut bam nao
        }

        /// <summary>
        /// Ignored when the current header's stt_rec is blank; otherwise Xoa runs and column state
        /// is refreshed from the voucher now shown.
        /// </summary>
        void V_Xoa()
        {
            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim()))
            {
                return;
            }

            Xoa();
            IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
        }

        #endregion

        #region Khu vuc Event textbox chung

        /// <summary>
        /// Refreshes grid column state after the shown voucher changes: runs the ma_nt step, which
        /// calls ChangeLanguage, then copies the sua_tien check box into IsCheckedSua_tien.
        /// </summary>
        void IsVisibilityFieldsXamDataGrid(string ma_nt)
        {
            IsVisibilityFieldsXamDataGridByMa_NT(ma_nt);
            IsVisibilityFieldsXamDataGridBySua_Tien();
        }

        void IsVisibilityFieldsXamDataGridByMa_NT(string ma_nt)
        {
            ChangeLanguage();
        }

        void IsVisibilityFieldsXamDataGridBySua_Tien()
        {
            // IsChecked is cast to bool, so the check box is expected to be checked or unchecked,
            // not in the null state.
            IsCheckedSua_tien.Value = (bool)Chksua_tien.IsChecked;
        }

        #endregion

        #region Khu vuc Event cac ô textbox

        /// <summary>
        /// A DBNull date becomes DateTime.Now, including the time of day. In edit mode, once focus
        /// has left the box, txtNgay_lct follows txtNgay_ct when M_ngay_lct is "0" or txtNgay_lct
        /// is empty.
        /// </summary>
        void txtNgay_ct_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtNgay_ct.Value == System.DBNull.Value)
            {
                txtNgay_ct.Value = DateTime.Now;
            }

            if (!(txtNgay_ct.IsFocusWithin) && IsInEditMode.Value)
            {
                if (StartUpTrans.M_ngay_lct.Equals("0") || string.IsNullOrEmpty(txtNgay_lct.Text))
                {
                    txtNgay_lct.Value = txtNgay_ct.Value;
                }
            }
        }

        void txtNgay_lct_LostFocus(object sender, RoutedEventArgs e)
        {
            // Only warns with message 845 when the two dates differ as strings; neither value is
            // changed.
            if (!(txtNgay_lct.IsFocusWithin) && IsInEditMode.Value)
                if (txtNgay_lct.IsValueValid && (txtNgay_ct.Value).ToString() != (txtNgay_lct.Value).ToString())
                {
                    ExMessageBox.Show(845, StartupBase.SysObj, "Ngày lập chứng từ khác với ngày hạch toán!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
        }

        /// <summary>
        /// In edit mode, unless focus is moving to a ToolBarButton, fills so_ct for a set ma_qs. A
        /// blank so_ct takes so_cttmp when ma_qstmp matches ma_qs, otherwise a GetNewSoct number,
        /// recording both temps. CheckValidSoct is then asked about the pair, and a true result
        /// replaces so_ct with a fresh GetNewSoct number. LoadImportFromXML calls it with null
        /// arguments, which pass the toolbar test.
        /// </summary>
        void txtMa_qs_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (IsInEditMode.Value)
            {
                if (e == null || e.NewFocus == null || !e.NewFocus.GetType().Equals(typeof(ToolBarButton)))
                {
                    if (!string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs"].ToString())) // ma_qs co du lieu
                    {
                        if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"].ToString().Trim())) // so_ct khong co du lieu
                        {
                            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cttmp"].ToString().Trim()) || !StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs"].ToString().Trim().Equals(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qstmp"].ToString().Trim())) // so_ct khong co gia tri tam hoac ma_qs tam khac ma_qs
                            {
                                txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, txtMa_qs.Text);
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cttmp"] = txtSo_ct.Text;
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qstmp"] = txtMa_qs.Text;
                            }
                            else //so_ct co gia tri dc gan tam
                            {
                                txtSo_ct.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cttmp"].ToString().Trim();
                            }
                        }

                        // Kiem tra valid cua so chung tu
                        if (CheckValidSoct(StartupBase.SysObj, txtMa_qs.Text, txtSo_ct.Text, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()))
                        {
                            txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, txtMa_qs.Text);
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cttmp"] = txtSo_ct.Text;
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qstmp"] = txtMa_qs.Text;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns when FrmApctpn9_Loaded has not yet fetched Voucher_Ma_nt0. Otherwise refreshes
        /// it from the header and, when the autocomplete has a result row, copies loai_tg and sets
        /// txtTy_gia to 1 for M_ma_nt0 or to StartUp.GetRates for txtNgay_ct's date.
        /// Ty_gia_ValueChanged(true) then recalculates amounts even when sua_tien is set.
        /// </summary>
        void txtMa_nt_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (Voucher_Ma_nt0 == null)
            {
                return;
            }

            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0) ? true : false;
            IsVisibilityFieldsXamDataGridByMa_NT(txtMa_nt.Text.Trim());
            if (txtMa_nt.RowResult != null)
            {
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["loai_tg"] = txtMa_nt.RowResult["loai_tg"];
                if (txtMa_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                {
                    txtTy_gia.Value = 1;
                }
                else
                {
                    txtTy_gia.Value = StartUp.GetRates(txtMa_nt.Text.Trim(), Convert.ToDateTime(txtNgay_ct.Value).Date);
                }
            }

            this.Ty_gia_ValueChanged(true);
        }

        void txtTy_gia_LostFocus(object sender, RoutedEventArgs e)
        {
            // A DBNull value becomes 0; if the value equals OldValue, nothing is recalculated.
            if (txtTy_gia.Value == System.DBNull.Value)
            {
                txtTy_gia.Value = 0;
            }

            if (txtTy_gia.OldValue == Convert.ToDecimal(txtTy_gia.Value))
            {
                return;
            }

            this.Ty_gia_ValueChanged();
        }

        /// <summary>
        /// Recalculates converted amounts from the header's ty_gia. It returns at once in Search or
        /// Delete state and does nothing when ty_gia is 0. Otherwise it recalculates when sua_tien
        /// is 0 or the call follows a ma_nt change: detail ps_no and ps_co through UpdateTotal,
        /// then each tax line's t_tien, t_thue and t_tt.
        /// </summary>
        void Ty_gia_ValueChanged(bool IsMa_ntChanged = false)
        {
            if (currActionTask == ActionTask.Search || currActionTask == ActionTask.Delete)
            {
                return;
            }

            // The flag compares the text box with its OldValue, while the calculation below reads
            // ty_gia from the header row.
            Ty_Gia_ValueChange.Value = (txtTy_gia.OldValue != Convert.ToDecimal(txtTy_gia.Value));

            decimal ty_gia = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"], 0);
            int v_sua_tien = 0;
            Int32.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString(), out v_sua_tien);

            if (ty_gia != 0) // ty_gia != 0
            {
                if (v_sua_tien == 0 || IsMa_ntChanged) // check_sua_tien = false
                {
                    UpdateTotal("ps_no", "ps_no_nt");
                    UpdateTotal("ps_co", "ps_co_nt");

                    // variable
                    decimal tien_nt, thue_suat, tien, t_thue_xxx;
                    tien_nt = thue_suat = tien = t_thue_xxx = 0;

                    if (StartUpTrans.DsTrans.Tables[2].DefaultView.Count > 0)
                    {
                        foreach (DataRowView r in StartUpTrans.DsTrans.Tables[2].DefaultView)
                        {
                            decimal.TryParse(r.Row["t_tien_nt"].ToString(), out tien_nt);
                            decimal.TryParse(r.Row["thue_suat"].ToString(), out thue_suat);
                            // Example: t_tien_nt 100, ty_gia 23,000 and thue_suat 10 give t_tien
                            // 2,300,000 and t_thue 230,000 before SysFunc.Round with M_ROUND, so
                            // t_tt is 2,530,000. A zero t_thue leaves the stored t_thue, which
                            // t_tt then uses.
                            tien = LorlaNor.SysFunc.Round(tien_nt * ty_gia, StartUpTrans.M_ROUND);
                            r.Row["t_tien"] = tien;

                            // tinh tien thue
                            t_thue_xxx = LorlaNor.SysFunc.Round(tien * thue_suat / 100, StartUpTrans.M_ROUND);
                            if (t_thue_xxx != 0)
                            {
                                r.Row["t_thue"] = t_thue_xxx;
                            }

                            r.Row["t_tt"] = tien + Convert.ToDecimal(r.Row["t_thue"]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ham dung de update total cua ma_nt va ma_nt0
        /// </summary>
        /// <param name="columnname"></param>
        /// <param name="columnname_nt"></param>
        private void UpdateTotal(string columnname, string columnname_nt)
        {
            // For each visible detail line, sets columnname to the columnname_nt value times the
            // header's ty_gia, rounded by SysFunc.Round with M_ROUND. A result of 0 leaves the old
            // value in place, so clearing an _nt amount does not clear its counterpart here.
            decimal ty_gia = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"], 0);
            for (int i = 0; i < StartUpTrans.DsTrans.Tables[1].DefaultView.Count; i++)
            {
                decimal tien_nt = ParseDecimal(StartUpTrans.DsTrans.Tables[1].DefaultView[i][columnname_nt], 0);
                decimal tien = SysFunc.Round(tien_nt * ty_gia, StartUpTrans.M_ROUND);
                if (tien != 0)
                {
                    StartUpTrans.DsTrans.Tables[1].DefaultView[i][columnname] = tien;
                }
            }
        }

        void txtTy_gia_GotFocus(object sender, RoutedEventArgs e)
        {
            // When Voucher_Ma_nt0 is true, GrNT's tab navigation is set to Continue and
            // WinAPISenkey.SenKey is called with Tab, moving on from the rate box.
            if (Voucher_Ma_nt0.Value)
            {
                KeyboardNavigation.SetTabNavigation(GrNT, KeyboardNavigationMode.Continue);
                WinAPISenkey.SenKey(ModifierKeys.None, Key.Tab);
            }
        }
        #endregion

        #region Khu vuc Event cac ô trên grid ChiTiet

        /// <summary>
        /// Handles a finished cell edit in the detail grid while in edit mode, updating other cells
        /// of the same record. It is skipped while table 1 has rows marked Deleted, since
        /// GetChanges(Deleted) then returns a table rather than null. ty_gia is read from the
        /// header for every case.
        /// </summary>
        void GrdCt_PreviewEditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            try
            {
                if (IsInEditMode.Value == false)
                {
                    return;
                }

                if ((GrdCt.ActiveCell != null) && StartUpTrans.DsTrans.Tables[1].GetChanges(DataRowState.Deleted) == null) //truong hop rowdeleting thi k check
                {
                    decimal ty_gia = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"], 0);
                    int v_sua_tien = 0;
                    Int32.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString(), out v_sua_tien);

                    switch (e.Cell.Field.Name)
                    {
                        #region ------- tk_i -------
                        // Acts only when the autocomplete reports IsDataChanged: a found row
                        // copies ten_tk, ten_tk2 and tk_cn, and a cleared box blanks both names
                        // and sets tk_cn to 0.
                        case "tk_i":
                            if (e.Editor.Value == null)
                            {
                                return;
                            }

                            AutoCompleteTextBox aut_tk = ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);

                            if (aut_tk.IsDataChanged)
                            {
                                if (aut_tk.RowResult != null && !aut_tk.Text.Trim().Equals(""))
                                {
                                    e.Cell.Record.Cells["ten_tk"].Value = aut_tk.RowResult["ten_tk"];
                                    e.Cell.Record.Cells["ten_tk2"].Value = aut_tk.RowResult["ten_tk2"];
                                    e.Cell.Record.Cells["tk_cn"].Value = aut_tk.RowResult["tk_cn"];
                                }

                                if (aut_tk.Text.Trim().Equals(""))
                                {
                                    e.Cell.Record.Cells["ten_tk"].Value = "";
                                    e.Cell.Record.Cells["ten_tk2"].Value = "";
                                    e.Cell.Record.Cells["tk_cn"].Value = 0;
                                }
                            }
                            break;
                        #endregion
                        #region ------- ma_kh_i -------
                        // Unlike tk_i, this fills or clears the names on every edit end, not only
                        // when the data changed.
                        case "ma_kh_i":
                            if (e.Editor.Value == null)
                            {
                                return;
                            }

                            AutoCompleteTextBox aut_dt = ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
                            if (aut_dt.RowResult != null && !aut_dt.Text.Trim().Equals(""))
                            {
                                e.Cell.Record.Cells["ten_kh"].Value = aut_dt.RowResult["ten_kh"];
                                e.Cell.Record.Cells["ten_kh2"].Value = aut_dt.RowResult["ten_kh2"];
                            }

                            if (aut_dt.Text.Trim().Equals(""))
                            {
                                e.Cell.Record.Cells["ten_kh"].Value = "";
                                e.Cell.Record.Cells["ten_kh2"].Value = "";
                            }
                            break;
                        #endregion
                        #region ------- ps_no_nt -------
                        // A non-zero ps_no_nt sets ps_no to ps_no_nt times ty_gia, rounded with
                        // M_ROUND and kept unless the result is 0, and zeroes both co columns.
                        // With ma_nt equal to M_ma_nt0, ps_no then copies ps_no_nt. Example: 50 at
                        // ty_gia 24,000 gives ps_no 1,200,000.
                        case "ps_no_nt":
                            if (e.Cell.IsDataChanged)
                            {
                                if ((e.Editor.Value == null) || ((((e.Editor.Value != null) && (e.Editor.Value).ToString().Trim() == "")) == true))
                                {
                                    e.Cell.Record.Cells["ps_no_nt"].Value = 0;
                                }

                                decimal ps_no_nt = ParseDecimal(e.Editor.Value, 0);
                                if (ps_no_nt != 0)
                                {
                                    decimal ps_no = LorlaNor.SysFunc.Round(ps_no_nt * ty_gia, StartUpTrans.M_ROUND);
                                    if (ps_no != 0)
                                    {
                                        e.Cell.Record.Cells["ps_no"].Value = ps_no;
                                    }

                                    e.Cell.Record.Cells["ps_co_nt"].Value = 0;
                                    e.Cell.Record.Cells["ps_co"].Value = 0;
                                }

                                if (txtMa_nt.Text == StartUpTrans.M_ma_nt0)
                                {
                                    e.Cell.Record.Cells["ps_no"].Value = e.Cell.Record.Cells["ps_no_nt"].Value;
                                }
                            }

                            break;
                        #endregion
                        #region ------- ps_co_nt -------
                        // Mirror of the ps_no_nt case for the co side: a non-zero value fills
                        // ps_co and zeroes both no columns.
                        case "ps_co_nt":
                            if (e.Cell.IsDataChanged)
                            {
                                if ((e.Editor.Value == null) || ((((e.Editor.Value != null) && (e.Editor.Value).ToString().Trim() == "")) == true))
                                {
                                    e.Cell.Record.Cells["ps_co_nt"].Value = 0;
                                }

                                decimal ps_co_nt = ParseDecimal(e.Editor.Value, 0);
                                if (ps_co_nt != 0)
                                {
                                    decimal ps_co = LorlaNor.SysFunc.Round(ps_co_nt * ty_gia, StartUpTrans.M_ROUND);
                                    if (ps_co != 0)
                                    {
                                        e.Cell.Record.Cells["ps_co"].Value = ps_co;
                                    }

                                    e.Cell.Record.Cells["ps_no_nt"].Value = 0;
                                    e.Cell.Record.Cells["ps_no"].Value = 0;
                                }

                                if (txtMa_nt.Text == StartUpTrans.M_ma_nt0)
                                {
                                    e.Cell.Record.Cells["ps_co"].Value = e.Cell.Record.Cells["ps_co_nt"].Value;
                                }
                            }

                            break;
                        #endregion
                        #region ------- ps_no -------
                        // Editing ps_no directly clears ps_co when non-zero; ps_no_nt is left as
                        // it was.
                        case "ps_no":
                            if (e.Cell.IsDataChanged)
                            {
                                if ((e.Editor.Value == null) || ((((e.Editor.Value != null) && (e.Editor.Value).ToString().Trim() == "")) == true))
                                {
                                    e.Cell.Record.Cells["ps_no"].Value = 0;
                                }

                                decimal ps_no = ParseDecimal(e.Editor.Value, 0);
                                if (ps_no != 0)
                                {
                                    e.Cell.Record.Cells["ps_co"].Value = 0;
                                }
                            }

                            break;

                        #endregion
                        #region ------- ps_co -------
                        case "ps_co":
                            if (e.Cell.IsDataChanged)
                            {
                                if ((e.Editor.Value == null) || ((((e.Editor.Value != null) && (e.Editor.Value).ToString().Trim() == "")) == true))
                                {
                                    e.Cell.Record.Cells["ps_co"].Value = 0;
                                }

                                decimal ps_co = ParseDecimal(e.Editor.Value, 0);
                                if (ps_co != 0)
                                {
                                    e.Cell.Record.Cells["ps_no"].Value = 0;
                                }
                            }

                            break;
                        #endregion
                        #region ------- dien_giai -------
                        // On the first line, a blank dien_giaii takes the text from txtDien_giai.
                        case "dien_giaii":
                            if ((e.Cell.Record.Index == 0) && string.IsNullOrEmpty(e.Editor.Text.Trim()))
                            {
                                e.Cell.Value = this.txtDien_giai.Text; //khi mo moi
                            }

                            break;
                            #endregion

                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Same as NewRowCt; the arguments are not used, so CheckValid and the F8 handler call it
        /// with nulls.
        /// </summary>
        bool GrdCt_AddNewRecord(object sender, EditModeEndedEventArgs e)
        {
            return NewRowCt();
        }

        /// <summary>
        /// Appends a detail line to the current voucher with the next stt_rec0 and the header's
        /// so_ct and ngay_ct. When lines exist it copies ma_kh_i, ten_kh, ten_kh2, dien_giaii and
        /// nh_dk from the last visible line and sets amounts that balance the voucher; otherwise
        /// amounts are 0. Returns false, with the error logged, if anything throws.
        /// </summary>
        bool NewRowCt()
        {
            try
            {
                DataRow newRow = StartUpTrans.DsTrans.Tables[1].NewRow();

                newRow["stt_rec"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];

                int maxstt_rec0 = 1;
                object result = StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(x => x.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).Max(x => x.Field<string>("stt_rec0"));
                if (result != null)
                {
                    Int32.TryParse(result.ToString(), out maxstt_rec0);
                    maxstt_rec0 = maxstt_rec0 + 1;
                }

                newRow["stt_rec0"] = String.Format("{0:000}", maxstt_rec0);
                newRow["ma_ct"] = StartUpTrans.Ma_ct;
                newRow["so_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"];
                newRow["ngay_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
                newRow["nh_dk"] = "";
                newRow["han_tt"] = 0;

                int cnt = StartUpTrans.DsTrans.Tables[1].DefaultView.Count;
                if (cnt > 0)
                {
                    newRow["ma_kh_i"] = StartUpTrans.DsTrans.Tables[1].DefaultView[cnt - 1].Row["ma_kh_i"];
                    newRow["ten_kh"] = StartUpTrans.DsTrans.Tables[1].DefaultView[cnt - 1].Row["ten_kh"];
                    newRow["ten_kh2"] = StartUpTrans.DsTrans.Tables[1].DefaultView[cnt - 1].Row["ten_kh2"];
                    newRow["dien_giaii"] = StartUpTrans.DsTrans.Tables[1].DefaultView[cnt - 1].Row["dien_giaii"];
                    newRow["nh_dk"] = StartUpTrans.DsTrans.Tables[1].DefaultView[cnt - 1].Row["nh_dk"];

                    SqlCommand spParameter = new SqlCommand("select ma_dm from dmctct where ma_ct=@ma_ct and ma_dm=@ma_dm");
                    spParameter.Parameters.Add("@ma_ct", SqlDbType.Char).Value = StartUpTrans.Ma_ct;
                    spParameter.Parameters.Add("@ma_dm", SqlDbType.Char).Value = "dmvv";

                    // Balance is the sum of ps_no_nt minus the sum of ps_co_nt over this voucher's
                    // lines; a positive or zero balance goes to ps_co_nt of the new line, a
                    // negative one to ps_no_nt. Example: no 1,000 and co 400 give ps_co_nt 600.
                    decimal ps_no = this.SumFunction(StartUpTrans.DsTrans.Tables[1], "ps_no_nt");
                    decimal ps_co = this.SumFunction(StartUpTrans.DsTrans.Tables[1], "ps_co_nt");
                    decimal ps = ps_no - ps_co;

                    if (ps >= 0)
                    {
                        newRow["ps_no_nt"] = 0;
                        newRow["ps_co_nt"] = ps;
                    }
                    else
                    {
                        newRow["ps_no_nt"] = -ps;
                        newRow["ps_co_nt"] = 0;
                    }

                    int v_sua_tien = 0;
                    Int32.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString(), out v_sua_tien);

                    // With sua_tien 0 the converted amount is that balance times ty_gia, rounded
                    // with M_ROUND; otherwise it is balanced separately from the summed ps_no and
                    // ps_co.
                    if (v_sua_tien == 0)
                    {
                        decimal ty_gia = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"], 0);
                        if (ps >= 0)
                        {
                            newRow["ps_no"] = 0;
                            newRow["ps_co"] = LorlaNor.SysFunc.Round(ps * ty_gia, StartUpTrans.M_ROUND);
                        }
                        else
                        {
                            newRow["ps_no"] = LorlaNor.SysFunc.Round(-1 * ps * ty_gia, StartUpTrans.M_ROUND);
                            newRow["ps_co"] = 0;
                        }
                    }
                    else
                    {
                        decimal tra_ps_no = this.SumFunction(StartUpTrans.DsTrans.Tables[1], "ps_no");
                        decimal tra_ps_co = this.SumFunction(StartUpTrans.DsTrans.Tables[1], "ps_co");
                        decimal ps2 = tra_ps_no - tra_ps_co;

                        if (ps2 >= 0)
                        {
                            newRow["ps_no"] = 0;
                            newRow["ps_co"] = ps2;
                        }
                        else
                        {
                            newRow["ps_no"] = -ps2;
                            newRow["ps_co"] = 0;
                        }
                    }
                }
                else
                {
                    // The first line of a voucher gets zero amounts and the header's dien_giai.
                    newRow["ps_no_nt"] = 0;
                    newRow["ps_co_nt"] = 0;
                    newRow["ps_no"] = 0;
                    newRow["ps_co"] = 0;
                    newRow["dien_giaii"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row["dien_giai"];
                }

                // CarryFreeCodeFields gets the current lines and the new row before it is added,
                // with the same 1 that FrmApctpn9_Loaded uses for GrdCt.
                FreeCodeFieldLib.CarryFreeCodeFields(StartupBase.SysObj, StartUpTrans.Ma_ct, StartUpTrans.DsTrans.Tables[1].DefaultView, newRow, 1);

                StartUpTrans.DsTrans.Tables[1].Rows.Add(newRow);

                return true;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
                return false;
            }
        }

        void GrdCt_PreviewGotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // On entering the grid during an Add with exactly one line and an empty dien_giaii,
            // that line takes the header's dien_giai.
            if ((currActionTask == ActionTask.Add) //Add
                && (StartUpTrans.DsTrans.Tables[1].DefaultView.Count == 1) // count row = 1
                && (StartUpTrans.DsTrans.Tables[1].DefaultView[0]["dien_giaii"].ToString() == string.Empty))
            {
                StartUpTrans.DsTrans.Tables[1].DefaultView[0]["dien_giaii"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row["dien_giai"];
            }
        }

        void GrdCt_KeyDown(object sender, KeyEventArgs e)
        {
            if (IsInEditMode.Value == false)
            {
                return;
            }

            // Ctrl must be the only modifier held with N; the added line becomes the active
            // record.
            if (Keyboard.IsKeyDown(Key.N) && System.Windows.Input.Keyboard.Modifiers == ModifierKeys.Control) //Insert New Rows with Ctrl + N
            {
                this.NewRowCt();
                GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
            }
        }

        void GrdCt_RecordDelete(object sender, Infragistics.Windows.DataPresenter.Events.RecordsDeletedEventArgs e)
        {
            // After records are deleted, focus moves to the toolbar's btnSave at Background
            // priority, after the grid finishes its own work.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                (Toolbar.FindName("btnSave") as ToolBarButton).Focus();
            }));
        }
        void GrdCt_KeyUp(object sender, KeyEventArgs e)
        {
            if (IsInEditMode.Value == false)
            {
                return;
            }

            switch (e.Key)
            {
                // F4 adds a line only when the active record's first cell is filled, then puts the
                // cursor in the new line's tk_i.
                case Key.F4:
                    DataRecord newRecord = GrdCt.ActiveRecord as DataRecord;
                    if ((newRecord.Cells[0].Value == null) || (((newRecord.Cells[0].Value != null) && (newRecord.Cells[0].Value).ToString() == "")))
                    {
                        return;
                    }

                    NewRowCt();
                    GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                    GrdCt.ActiveCell = (GrdCt.ActiveRecord as DataRecord).Cells["tk_i"];
                    break;

                // F8 asks first, with No as the default, then removes the active line.
                case Key.F8:
                    if (ExMessageBox.Show(850, StartupBase.SysObj, "Có xoá dòng ghi hiện thời?", "Xoá dòng", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                    {
                        return;
                    }

                    DataRecord drActive = GrdCt.ActiveRecord as DataRecord;
                    if (drActive != null)
                    {
                        int cell_index = (GrdCt.ActiveCell == null) ? 0 : GrdCt.ActiveCell.Field.Index;
                        int Record_index = drActive.Index;
                        // Pending edits are discarded before the row is removed by its DefaultView
                        // index, which relies on the grid's record order matching the view;
                        // AcceptChanges then commits all pending changes in table 1.
                        GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);

                        if (cell_index >= 0)
                        {
                            StartUpTrans.DsTrans.Tables[1].Rows.Remove(StartUpTrans.DsTrans.Tables[1].DefaultView[Record_index].Row);
                            StartUpTrans.DsTrans.Tables[1].AcceptChanges();

                            // When the last line is removed, a blank one is added so the grid
                            // keeps a line to type into.
                            if (Record_index == 0 && GrdCt.Records.Count == 0)
                            {
                                this.GrdCt_AddNewRecord(null, null);
                            }

                            if (GrdCt.Records.Count > 0)
                            {
                                GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                            }
                        }
                    }
                    break;
            }
        }
        #endregion

        #region Khu vuc Event cac o tren grid Thue

        /// <summary>
        /// Tax grid counterpart of GrdCt_PreviewEditModeEnded: recalculates other cells of the
        /// edited tax line while in edit mode. _nt results round with M_ROUND_NT and converted ones
        /// with M_ROUND; a result of 0 generally leaves the old cell value, and with ma_nt equal to
        /// M_ma_nt0 the converted columns copy the _nt ones.
        /// </summary>
        void GrdCtgt_PreviewEditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            try
            {
                if (IsInEditMode.Value == false)
                {
                    return;
                }

                if ((GrdCtgt.ActiveCell != null))
                {
                    decimal ty_gia = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"], 0);
                    int v_sua_tien = 0;
                    Int32.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString(), out v_sua_tien);

                    switch (e.Cell.Field.Name)
                    {
                        #region ----- ma_kh -----
                        case "ma_kh":
                            if (e.Editor.Value == null)
                            {
                                return;
                            }

                            AutoCompleteTextBox aut_kh = ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);

                            // ten_kh, dia_chi and ma_so_thue are copied only when the found values
                            // are non-empty, keeping typed values otherwise; dia_chi_dmkh and
                            // ma_so_thue_dmkh take the found values even when empty.
                            if (aut_kh.RowResult != null && (((e.Editor.Value).ToString().Trim() != "") == true))
                            {
                                if (!string.IsNullOrEmpty(aut_kh.RowResult["ten_kh"].ToString()))
                                {
                                    e.Cell.Record.Cells["ten_kh"].Value = aut_kh.RowResult["ten_kh"];
                                }

                                if (!string.IsNullOrEmpty(aut_kh.RowResult["dia_chi"].ToString()))
                                {
                                    e.Cell.Record.Cells["dia_chi"].Value = aut_kh.RowResult["dia_chi"];
                                }

                                if (!string.IsNullOrEmpty(aut_kh.RowResult["ma_so_thue"].ToString()))
                                {
                                    e.Cell.Record.Cells["ma_so_thue"].Value = aut_kh.RowResult["ma_so_thue"];
                                }

                                //Bo sung o cac cot la textblock ma_so_thue, dia_chi
                                e.Cell.Record.Cells["dia_chi_dmkh"].Value = aut_kh.RowResult["dia_chi"];
                                e.Cell.Record.Cells["ma_so_thue_dmkh"].Value = aut_kh.RowResult["ma_so_thue"];
                            }
                            break;
                        #endregion
                        #region ----- ma_thue -----
                        // Acts only for a changed, non-empty code with a found row: copies
                        // thue_suat and tk_thue_no, then reads tk_cn from the tk_thue_no cell's
                        // own autocomplete, calling SearchInit first when it has no result yet.
                        case "ma_thue":
                            AutoCompleteTextBox aut_mt = ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);

                            if (!aut_mt.IsDataChanged)
                            {
                                return;
                            }

                            if (aut_mt.RowResult == null || (e.Editor.Value == null) || (((e.Editor.Value != null) && (e.Editor.Value).ToString().Trim() == "")))
                            {
                                return;
                            }
                            e.Cell.Record.Cells["thue_suat"].Value = aut_mt.RowResult["thue_suat"];
                            e.Cell.Record.Cells["tk_thue_no"].Value = aut_mt.RowResult["tk_thue_no"];

                            var aut_tk = ControlFunction.GetAutoCompleteControl(CellValuePresenter.FromCell(e.Cell.Record.Cells["tk_thue_no"]).Editor as ControlHostEditor);
                            if (aut_tk.RowResult == null)
                            {
                                aut_tk.SearchInit();
                            }

                            if (aut_tk.RowResult != null)
                            {
                                e.Cell.Record.Cells["tk_cn"].Value = aut_tk.RowResult["tk_cn"];
                            }

                            #region ----Dung cho may tra cuu---
                            {
                                decimal t_tien_nt = ParseDecimal(e.Cell.Record.Cells["t_tien_nt"].Value, 0);
                                decimal t_tien = ParseDecimal(e.Cell.Record.Cells["t_tien"].Value, 0);
                                decimal thue_suat = ParseDecimal(e.Cell.Record.Cells["thue_suat"].Value, 0);

                                // Example: t_tien_nt 200 and thue_suat 10 give t_thue_nt 20 and
                                // t_tt_nt 220; the converted side is figured the same way from
                                // t_tien.
                                decimal t_thue_nt = LorlaNor.SysFunc.Round(t_tien_nt * thue_suat / 100, StartUpTrans.M_ROUND_NT);
                                if (t_thue_nt != 0)
                                {
                                    e.Cell.Record.Cells["t_thue_nt"].Value = t_thue_nt;
                                    e.Cell.Record.Cells["t_tt_nt"].Value = t_tien_nt + t_thue_nt;
                                }

                                decimal t_thue = LorlaNor.SysFunc.Round(t_tien * thue_suat / 100, StartUpTrans.M_ROUND);

                                if (t_thue != 0)
                                {
                                    e.Cell.Record.Cells["t_thue"].Value = t_thue;
                                    e.Cell.Record.Cells["t_tt"].Value = t_tien + t_thue;
                                }

                                if (txtMa_nt.Text == StartUpTrans.M_ma_nt0)
                                {
                                    e.Cell.Record.Cells["t_thue"].Value = e.Cell.Record.Cells["t_thue_nt"].Value;
                                    e.Cell.Record.Cells["t_tt"].Value = e.Cell.Record.Cells["t_tt_nt"].Value;
                                }
                            }
                            #endregion

                            break;
                        #endregion
                        #region ----- thue_suat -----
                        // Same calculation as for ma_thue, but using the edited rate; a blank rate
                        // returns without changing anything.
                        case "thue_suat":
                            if (e.Cell.IsDataChanged)
                            {
                                if ((e.Editor.Value == null) || ((((e.Editor.Value != null) && (e.Editor.Value).ToString().Trim() == "")) == true))
                                {
                                    return;
                                }

                                decimal tien_nt = ParseDecimal(e.Cell.Record.Cells["t_tien_nt"].Value, 0);
                                decimal tien = ParseDecimal(e.Cell.Record.Cells["t_tien"].Value, 0);
                                decimal thue_suat = ParseDecimal(e.Editor.Value, 0);

                                decimal t_thue_nt = LorlaNor.SysFunc.Round(tien_nt * thue_suat / 100, StartUpTrans.M_ROUND_NT);
                                if (t_thue_nt != 0)
                                {
                                    e.Cell.Record.Cells["t_thue_nt"].Value = t_thue_nt;
                                    e.Cell.Record.Cells["t_tt_nt"].Value = tien_nt + t_thue_nt;
                                }

                                decimal t_thue = LorlaNor.SysFunc.Round(tien * thue_suat / 100, StartUpTrans.M_ROUND);
                                if (t_thue != 0)
                                {
                                    e.Cell.Record.Cells["t_thue"].Value = t_thue;
                                    e.Cell.Record.Cells["t_tt"].Value = tien + t_thue;
                                }

                                if (txtMa_nt.Text == StartUpTrans.M_ma_nt0)
                                {
                                    e.Cell.Record.Cells["t_thue"].Value = e.Cell.Record.Cells["t_thue_nt"].Value;
                                    e.Cell.Record.Cells["t_tt"].Value = e.Cell.Record.Cells["t_tt_nt"].Value;
                                }
                            }
                            break;

                        #endregion
                        #region ----- t_thue_nt -----
                        // A zero or blank t_thue_nt is recalculated from t_tien_nt and thue_suat.
                        // t_tt_nt is then reset from t_tien_nt, and t_thue follows t_thue_nt times
                        // ty_gia.
                        case "t_thue_nt":
                            if (e.Cell.IsDataChanged)
                            {
                                if ((e.Editor.Value == null) || ((((e.Editor.Value != null) && (e.Editor.Value).ToString().Trim() == "")) == true))
                                {
                                    e.Cell.Record.Cells["t_thue_nt"].Value = 0;
                                }

                                decimal t_tien_nt = ParseDecimal(e.Cell.Record.Cells["t_tien_nt"].Value, 0);
                                decimal t_thue_nt = ParseDecimal(e.Cell.Record.Cells["t_thue_nt"].Value, 0);
                                if (t_thue_nt == 0)
                                {
                                    decimal thue_suat = ParseDecimal(e.Cell.Record.Cells["thue_suat"].Value, 0);
                                    t_thue_nt = LorlaNor.SysFunc.Round(t_tien_nt * thue_suat / 100, StartUpTrans.M_ROUND_NT); //tính lại t_thue nếu = 0
                                    e.Cell.Record.Cells["t_thue_nt"].Value = t_thue_nt;
                                }

                                e.Cell.Record.Cells["t_tt_nt"].Value = t_tien_nt + t_thue_nt;

                                decimal t_thue = LorlaNor.SysFunc.Round(t_thue_nt * ty_gia, StartUpTrans.M_ROUND); // tính lại t_thue =  ty_gia * t_thue_nt
                                if (t_thue != 0)
                                {
                                    e.Cell.Record.Cells["t_thue"].Value = t_thue;
                                    e.Cell.Record.Cells["t_tt"].Value = ParseDecimal(e.Cell.Record.Cells["t_tien"].Value, 0) + t_thue;
                                }

                                if (txtMa_nt.Text == StartUpTrans.M_ma_nt0)
                                {
                                    e.Cell.Record.Cells["t_thue"].Value = e.Cell.Record.Cells["t_thue_nt"].Value;
                                    e.Cell.Record.Cells["t_tt"].Value = e.Cell.Record.Cells["t_tt_nt"].Value;
                                }
                            }
                            break;
                        #endregion
                        #region ----- t_thue -----
                        // A zero or blank t_thue is recalculated from t_tien and thue_suat, and
                        // t_tt becomes t_tien plus the result; the _nt columns are left as they
                        // are.
                        case "t_thue":
                            if (e.Cell.IsDataChanged)
                            {
                                if ((e.Editor.Value == null) || ((((e.Editor.Value != null) && (e.Editor.Value).ToString().Trim() == "")) == true))
                                {
                                    e.Cell.Record.Cells["t_thue"].Value = 0;
                                }

                                decimal t_tien = ParseDecimal(e.Cell.Record.Cells["t_tien"].Value, 0);
                                decimal t_thue = ParseDecimal(e.Editor.Value, 0);
                                if (t_thue == 0)
                                {
                                    decimal thue_suat = ParseDecimal(e.Cell.Record.Cells["thue_suat"].Value, 0);
                                    t_thue = LorlaNor.SysFunc.Round(t_tien * thue_suat / 100, StartUpTrans.M_ROUND);
                                    e.Cell.Record.Cells["t_thue"].Value = t_thue; //tính lại t_thue
                                }

                                e.Cell.Record.Cells["t_tt"].Value = t_tien + t_thue;
                            }
                            break;
                        #endregion
                        #region ----- t_tien_nt ------
                        // Recalculates t_thue_nt and, through ty_gia, t_thue; t_tien is filled
                        // only while it is 0 and ty_gia is non-zero. Example: t_tien_nt 100,
                        // thue_suat 10, ty_gia 25 and t_tien 0 give t_thue_nt 10, t_tien 2,500,
                        // t_thue 250, t_tt 2,750 and t_tt_nt 110.
                        case "t_tien_nt":
                            if (e.Cell.IsDataChanged)
                            {
                                if ((e.Editor.Value == null) || ((((e.Editor.Value != null) && (e.Editor.Value).ToString().Trim() == "")) == true))
                                {
                                    e.Cell.Record.Cells["t_tien_nt"].Value = 0;
                                }

                                decimal t_tien_nt = ParseDecimal(e.Cell.Record.Cells["t_tien_nt"].Value, 0);
                                decimal thue_suat = ParseDecimal(e.Cell.Record.Cells["thue_suat"].Value, 0);

                                decimal t_thue_nt = LorlaNor.SysFunc.Round(t_tien_nt * thue_suat / 100, StartUpTrans.M_ROUND_NT); // tính t_thue_nt
                                if (t_thue_nt != 0)
                                {
                                    e.Cell.Record.Cells["t_thue_nt"].Value = t_thue_nt;
                                    decimal t_thue = LorlaNor.SysFunc.Round(t_thue_nt * ty_gia, StartUpTrans.M_ROUND); //tính t_thue
                                    if (t_thue != 0)
                                    {
                                        e.Cell.Record.Cells["t_thue"].Value = t_thue;
                                        e.Cell.Record.Cells["t_tt"].Value = ParseDecimal(e.Cell.Record.Cells["t_tien"].Value, 0) + t_thue;
                                    }
                                }

                                e.Cell.Record.Cells["t_tt_nt"].Value = t_tien_nt + Convert.ToDecimal(e.Cell.Record.Cells["t_thue_nt"].Value); // tính t_tt_nt

                                decimal t_tien = ParseDecimal(e.Cell.Record.Cells["t_tien"].Value, 0);
                                if (t_tien == 0 && ty_gia != 0)
                                {
                                    t_tien = LorlaNor.SysFunc.Round(t_tien_nt * ty_gia, StartUpTrans.M_ROUND);
                                    e.Cell.Record.Cells["t_tien"].Value = t_tien; //tính lại t_tien nếu = 0
                                    decimal t_thue = LorlaNor.SysFunc.Round(t_tien * thue_suat / 100, StartUpTrans.M_ROUND); //tính t_thue dựa vào t_tien mới tính
                                    if (t_thue != 0)
                                    {
                                        e.Cell.Record.Cells["t_thue"].Value = t_thue;
                                    }
                                    e.Cell.Record.Cells["t_tt"].Value = t_tien + Convert.ToDecimal(e.Cell.Record.Cells["t_thue"].Value); // tính t_tt dựa vào t_tien mới tính
                                }

                                if (txtMa_nt.Text == StartUpTrans.M_ma_nt0)
                                {
                                    e.Cell.Record.Cells["t_thue"].Value = e.Cell.Record.Cells["t_thue_nt"].Value;
                                    e.Cell.Record.Cells["t_tt"].Value = e.Cell.Record.Cells["t_tt_nt"].Value;
                                }
                            }
                            break;
                        #endregion
                        #region ----- t_tien -----
                        case "t_tien":
                            if (e.Cell.IsDataChanged)
                            {
                                decimal t_tien = 0;
                                decimal t_thue = 0;
                                // A blank or zero t_tien is rebuilt from t_tien_nt times ty_gia;
                                // t_thue and t_tt then follow from t_tien and thue_suat.
                                if ((e.Editor.Value == null) || ((((e.Editor.Value != null) && (e.Editor.Value).ToString().Trim() == "")) == true) ||
                                    (Decimal.Parse(e.Editor.Value.ToString()) == 0))
                                {
                                    decimal t_tien_nt = ParseDecimal(e.Cell.Record.Cells["t_tien_nt"].Value, 0);
                                    t_tien = LorlaNor.SysFunc.Round(t_tien_nt * ty_gia, StartUpTrans.M_ROUND);
                                    e.Cell.Record.Cells["t_tien"].Value = t_tien;//tính lại t_tien nếu = 0
                                }

                                decimal thue_suat = ParseDecimal(e.Cell.Record.Cells["thue_suat"].Value, 0);
                                t_tien = ParseDecimal(e.Cell.Record.Cells["t_tien"].Value, 0);

                                t_thue = LorlaNor.SysFunc.Round(t_tien * thue_suat / 100, StartUpTrans.M_ROUND); // tính lai t_thue dựa vào t_tien mới tính
                                if (t_thue != 0)
                                {
                                    e.Cell.Record.Cells["t_thue"].Value = t_thue;
                                }
                                e.Cell.Record.Cells["t_tt"].Value = t_tien + Convert.ToDecimal(e.Cell.Record.Cells["t_thue"].Value);
                            }
                            break;
                        #endregion
                        #region ----- tk_thue_no -----
                        case "tk_thue_no":  // sau khi chon tk_thue thi lay o tk_cn de hoac xoa cot ma_kh2
                            if (e.Cell.IsDataChanged)
                            {
                                if ((e.Editor.Value == null) || ((((e.Editor.Value != null) && (e.Editor.Value).ToString().Trim() == "")) == true))
                                {
                                    return;
                                }

                                // tk_cn comes from the editor's autocomplete result row; a tk_cn
                                // of "0" clears ma_kh2.
                                AutoCompleteTextBox aut_tkcn = ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);

                                e.Cell.Record.Cells["tk_cn"].Value = aut_tkcn.RowResult["tk_cn"];

                                if ((e.Cell.Record.Cells["tk_cn"].Value).ToString().Trim().Equals("0"))
                                {
                                    e.Cell.Record.Cells["ma_kh2"].Value = ""; //Cho ma_kh2=""
                                }
                            }
                            break;
                            #endregion
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        bool GrdCtgt_AddNewRecord(object sender, EditModeEndedEventArgs e)
        {
            return this.NewRowCtGt();
        }

        /// <summary>
        /// Appends a tax line to the current voucher with the next stt_rec0, by the same rule as
        /// NewRowCt, ma_ms from the M_MA_MS option and every amount column set to 0. Returns false,
        /// with the error logged, if anything throws.
        /// </summary>
        bool NewRowCtGt()
        {
            try
            {
                DataRow newRow = StartUpTrans.DsTrans.Tables[2].NewRow();

                newRow["stt_rec"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];

                int maxstt_rec0 = 1;
                object result = StartUpTrans.DsTrans.Tables[2].AsEnumerable().Where(x => x.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).Max(x => x.Field<string>("stt_rec0"));

                if (result != null)
                {
                    Int32.TryParse(result.ToString(), out maxstt_rec0);
                    maxstt_rec0 = maxstt_rec0 + 1;
                }

                newRow["stt_rec0"] = String.Format("{0:000}", maxstt_rec0);
                newRow["ma_ms"] = StartupBase.SysObj.GetOption("M_MA_MS");

                newRow["t_tien_nt"] = 0;
                newRow["t_tien"] = 0;
                newRow["thue_suat"] = 0;
                newRow["t_thue_nt"] = 0;
                newRow["t_thue"] = 0;
                newRow["t_tt_nt"] = 0;
                newRow["t_tt"] = 0;

                StartUpTrans.DsTrans.Tables[2].Rows.Add(newRow);

                return true;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
                return false;
            }
        }

        void GrdCtgt_KeyUp(object sender, KeyEventArgs e)
        {
            if (IsInEditMode.Value == false)
            {
                return;
            }

            switch (e.Key)
            {
                // F4 adds a tax line without the first-cell test used in the detail grid and puts
                // the cursor in ma_ms.
                case Key.F4:
                    NewRowCtGt();
                    GrdCtgt.ActiveRecord = GrdCtgt.Records[GrdCtgt.Records.Count - 1];
                    GrdCtgt.ActiveCell = (GrdCtgt.ActiveRecord as DataRecord).Cells["ma_ms"];
                    break;

                // F8 works as in the detail grid: confirm with No as default, discard pending
                // edits, remove the row by view index and add a blank line if none remain.
                case Key.F8:
                    if (ExMessageBox.Show(855, StartupBase.SysObj, "Có xóa dòng ghi hiện thời không?", "Thông báo", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                    {
                        return;
                    }

                    DataRecord drActive = GrdCtgt.ActiveRecord as DataRecord;
                    if (drActive != null)
                    {
                        int cell_index = (GrdCtgt.ActiveCell == null) ? 0 : GrdCtgt.ActiveCell.Field.Index;
                        int Record_index = drActive.Index;
                        GrdCtgt.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);

                        if (cell_index >= 0)
                        {
                            StartUpTrans.DsTrans.Tables[2].Rows.Remove(StartUpTrans.DsTrans.Tables[2].DefaultView[Record_index].Row);
                            StartUpTrans.DsTrans.Tables[2].AcceptChanges();
                            if (Record_index == 0 && GrdCtgt.Records.Count == 0)
                            {
                                //Xóa thì thêm 
                                this.GrdCtgt_AddNewRecord(null, null);
                            }

                            if (GrdCtgt.Records.Count > 0)
                            {
                                GrdCtgt.ActiveRecord = GrdCtgt.Records[GrdCtgt.Records.Count - 1];
                            }
                        }
                    }
                    break;
            }
        }

        void GrdCtgt_KeyDown(object sender, KeyEventArgs e)
        {
            if (IsInEditMode.Value == false)
            {
                return;
            }

            // Ctrl+N adds a tax line and makes it active; unlike the detail grid, other modifiers
            // are not excluded.
            if (Keyboard.IsKeyDown(Key.N)) //Insert New Rows with Ctrl + N
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) //Insert New Rows with Ctrl + N
                {
                    this.NewRowCtGt();
                    this.GrdCtgt.ActiveRecord = this.GrdCtgt.Records[this.GrdCtgt.Records.Count - 1];
                }
            }

            if (Keyboard.IsKeyDown(Key.Tab))
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) //Ctrl + Tab -> Save ctrl in grid
                {
                    // Pending edits are committed before focus leaves for btnSave.
                    GrdCtgt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
                    (Toolbar.FindName("btnSave") as ToolBarButton).Focus();
                    e.Handled = true; //for panel form contain form --> sent form to panel
                }
            }
        }

        void GrdCtgt_RecordDelete(object sender, Infragistics.Windows.DataPresenter.Events.RecordsDeletedEventArgs e)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                (Toolbar.FindName("btnSave") as ToolBarButton).Focus();
            }));
        }

        #endregion

        /// <summary>
        /// Updates IsCheckedSua_tien; when the box is unchecked by a click whose sender type is
        /// named CheckBox, Ty_gia_ValueChanged recalculates amounts.
        /// </summary>
        void Chksua_tien_Click(object sender, RoutedEventArgs e)
        {
            IsVisibilityFieldsXamDataGridBySua_Tien();

            if (!(bool)Chksua_tien.IsChecked && sender.GetType().Name.Equals("CheckBox")) // sua_tien unckeck click
            {
                this.Ty_gia_ValueChanged();
            }
        }

        /// <summary>
        /// Sums a nullable decimal column over the rows of datatable whose stt_rec equals the
        /// current header's; nulls are skipped and no match gives 0. Field&lt;T&gt; throws if
        /// columnname is not decimal or stt_rec is not a string column.
        /// </summary>
        private decimal SumFunction(DataTable datatable, string columnname)
        {
            decimal tra = 0;

            object sum = (from a in datatable.AsEnumerable()
                          where a.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()
                          select a.Field<Nullable<Decimal>>(columnname)).Sum();
            if (sum != null)
            {
                decimal.TryParse(sum.ToString(), out tra);
            }

            return tra;
        }

        /// <summary>
        /// Closing the window during an action in edit mode runs V_Huy, so an unsaved Add or Copy
        /// is removed on the server through CancelVoucher and an edit is restored from DsVitual.
        /// </summary>
        void FormMain_Closed(object sender, EventArgs e)
        {
            if (currActionTask != ActionTask.None && IsInEditMode.Value)
            {
                V_Huy();
            }
        }

        public override string GetLanguageString(string code, string language)
        {
            return StartUp.GetLanguageString(code, language);
        }

        private void FormMain_EditModeEnded(object sender, string menuItemName, RoutedEventArgs e)
        {
            // Refreshes Voucher_Ma_nt0 from the current header's ma_nt.
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0) ? true : false;
        }

        /// <summary>
        /// mnuHddv starts a new voucher and asks Imex.ImportHddv for data under its stt_rec; null
        /// data or an empty table 0 cancels it through V_Huy, otherwise LoadImportFromXML fills it.
        /// mnuXml takes the btnChonInv_Click path, which does the same with Imex.ImportInv. Other
        /// names are ignored.
        /// </summary>
        protected override void OnImportInv(string name)
        {
            switch (name)
            {
                case "mnuHddv":
                    V_Moi();
                    // V_Moi leaves currActionTask unchanged when it gets no key or throws, so this
                    // test is how that failure shows.
                    if (currActionTask != ActionTask.Add)
                    {
                        return;
                    }
                    DataRowView dr_0 = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                    string stt_rec = dr_0["stt_rec"].ToString();
                    DataSet d = Imex.ImportHddv(stt_rec, StartUpTrans.Ma_ct, StartUpTrans.DsTrans);
                    if (d == null || d.Tables[0].Rows.Count == 0)
                    {
                        V_Huy();
                        return;
                    }

                    LoadImportFromXML(d);
                    break;

                case "mnuXml":
                    btnChonInv_Click(null, null);
                    break;

                default: break;
            }
        }

        /// <summary>
        /// Start: Process Lap Hoa Don Vao Print
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnChonInv_Click(object sender, RoutedEventArgs e)
        {
            V_Moi();
            if (currActionTask != ActionTask.Add)
            {
                return;
            }
            DataRowView dr_0 = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            string stt_rec = dr_0["stt_rec"].ToString();

            // Same flow as mnuHddv in OnImportInv, with Imex.ImportInv as the source.
            DataSet d = Imex.ImportInv(stt_rec, StartUpTrans.Ma_ct, StartUpTrans.DsTrans);
            if (d == null || d.Tables[0].Rows.Count == 0)
            {
                V_Huy();
                return;
            }

            LoadImportFromXML(d);
        }

        /// <summary>
        /// Day du lieu xuong tab1 va tab2
        /// </summary>
        /// <param name="ds"></param>
        private void LoadImportFromXML(DataSet ds)
        {
            DataRowView dr0 = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            string stt_rec = dr0["stt_rec"].ToString();

            DataRow ddr = ds.Tables[0].Rows[0];
            dr0["ma_dvcs"] = StartupBase.SysObj.GetOption("M_MA_DVCS").ToString();

            dr0["ngay_ct"] = ddr["ngay_ct"];

            dr0["ma_qs"] = this.GetDMQS(BindingSysObj, StartUpTrans.Ma_ct, Convert.ToDateTime(ddr["ngay_ct"]), StartUpTrans.M_User_Id);
            dr0["ngay_lct"] = ddr["ngay_lct"];
            dr0["so_ct"] = ddr["so_ct"];

            string ma_nt = ddr["ma_nt"].ToString();
            // A blank ma_nt in the import is taken as StartupBase.M_MA_NT0.
            if (ma_nt == "")
            {
                ma_nt = StartupBase.M_MA_NT0;
            }

            // Existing tax rows are copied to an array before deletion, because deleting through
            // the view changes the view being walked.
            DataRowView[] drr2 = (StartUpTrans.DsTrans.Tables[2].DefaultView.Cast<DataRowView>()).ToArray();
            foreach (DataRowView rowView in drr2)
            {
                rowView.Delete();
            }

            this.txtMa_qs.SearchInit();
            // The null arguments pass the toolbar test, so so_ct is kept, filled or replaced as on
            // a normal focus change; V_Moi has already set edit mode.
            this.txtMa_qs_PreviewLostFocus(null, null);

            dr0["ma_nt"] = ma_nt;

            txtMa_nt.Text = ma_nt;
            txtMa_nt.SearchInit();
            Voucher_Ma_nt0.Text = ma_nt;
            Voucher_Ma_nt0.Value = ma_nt.Equals(StartUpTrans.M_ma_nt0) ? true : false;
            this.SetRound();
            if (txtMa_nt.RowResult != null)
            {
                dr0["loai_tg"] = txtMa_nt.RowResult["loai_tg"];
                // For M_ma_nt0 the rate is 1 in both the box and the header; otherwise only the
                // box takes the imported ty_gia.
                if (ma_nt.Equals(StartUpTrans.M_ma_nt0.Trim()))
                {
                    txtTy_gia.Value = 1;
                    dr0["ty_gia"] = 1;
                }
                else
                {
                    txtTy_gia.Value = ddr["ty_gia"];
                }
            }

            // Sets Voucher_Ma_nt0 and, with a result row, sets txtTy_gia again to 1 or to
            // StartUp.GetRates for txtNgay_ct's date, then recalculates through
            // Ty_gia_ValueChanged(true).
            this.txtMa_nt_PreviewLostFocus(null, null);

            // Merge with preserveChanges true and MissingSchemaAction.Ignore adds the imported tax
            // rows and drops columns that table 2 does not have.
            StartUpTrans.DsTrans.Tables[2].Merge(ds.Tables[2], true, MissingSchemaAction.Ignore);
        }
    }
}
