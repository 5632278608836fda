/*
 * Edits the single row at position 0 of StartUp.dtWithFilter's default view. The constructor binds
 * the grid to that view and takes a detached copy of the row's values as oldRow. Form_Loaded sets
 * up the lookups, field lengths and number formats, and the focus handlers recompute amount
 * columns in place as the user leaves fields. On OK, IsValid checks the inputs in a fixed order;
 * the row is then stamped, padded and written through ListFunc.updateRowInDatabaseByKey, with Add
 * and Copy first taking a new stt_rec from DataProvider.NewTrans. After a save, StartUp.dt becomes
 * a copy of dtWithFilter bound to the browse grid. Every handler indexes DefaultView[0], so the
 * view must hold a row while the form is open.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Controls;
using System.Windows.Threading;
using System.Data;
using System.Windows.Markup;
using System.Windows.Baml2006;
using System.Xaml;
using LorlaNor;
using LordeVik;
using SmReport;
using SmVoucherLib;

namespace GLTHUECT20
{
    /// <summary>
    /// Interaction logic for NewFrm.xaml
    /// </summary>
    public partial class NewFrm : SmReport.FormFilter
    {
        /// <summary>
        /// Edit-mode flag taken from this form's own resources. EnableEditMode writes it, and
        /// txtMa_nt_PreviewLostFocus reads it to decide whether a currency change recomputes
        /// anything.
        /// </summary>
        private EditModeBindingObject FormInEditMode;
        /// <summary>
        /// Resource shared through GLTHUECT20Frm. Its Text mirrors txtMa_nt, and its Value is set
        /// to true when that code matches StartUp.M_MA_NT0.
        /// </summary>
        private CodeValueBindingObject Voucher_Ma_nt0;
        /// <summary>
        /// Detached row holding the values the edited row had when the form opened. It is passed
        /// together with the edited row to updateRowInDatabaseByKey. In Add and Copy its stt_rec is
        /// overwritten with the new number first.
        /// </summary>
        DataRow oldRow;

        /// <summary>
        /// Set to true after an Edit save, or after an Add or Copy write that reports at least one
        /// updated row. The code that opened the form can read it once the form has closed.
        /// </summary>
        public bool IsChanged = false;
        /// <summary>
        /// Column list of CTGT20, loaded once in the constructor and used only to size txtGhiChu.
        /// </summary>
        private DataTable TableFields = null;

        #region Constructor

        public NewFrm()
        {
            // Must run first, because FindResource and every named control below depend on the
            // loaded XAML.
            InitializeComponent();

            // Both lookups are hard casts, so a resource of another type would throw here before
            // the form is shown.
            FormInEditMode = (EditModeBindingObject)this.FindResource("IsInEditMode");
            Voucher_Ma_nt0 = (CodeValueBindingObject)GLTHUECT20Frm.FindResource("Voucher_Ma_nt0");

            BindingSysObj = StartupBase.SysObj;

            // The grid and the code-behind share the same DataView. Values the handlers write into
            // row 0 therefore show up in the bound controls.
            GrdMain.DataContext = StartUp.dtWithFilter.DefaultView;
            // NewRow gives a detached row with the table's schema. It is never added to the table.
            oldRow = StartUp.dtWithFilter.NewRow();
            // Values are copied only when the view has a row; otherwise oldRow keeps the column
            // defaults.
            if (StartUp.dtWithFilter.DefaultView.Count > 0) oldRow.ItemArray = StartUp.dtWithFilter.DefaultView[0].Row.ItemArray;

            TableFields = ListFunc.GetSqlTableFieldList(StartupBase.SysObj, "CTGT20");
        }

        #endregion

        #region Event
        /// <summary>
        /// Init form
        /// </summary>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // The limit is the smaller of the ghi_chu and gc_thue lengths, because saving copies
            // ghi_chu into gc_thue. For example, lengths 255 and 128 give a MaxLength of 128.
            txtGhiChu.MaxLength = ListFunc.GetLengthColumn(TableFields, "ghi_chu");
            int ghi_chu2Length = ListFunc.GetLengthColumn(TableFields, "gc_thue");
            if (ghi_chu2Length < txtGhiChu.MaxLength) txtGhiChu.MaxLength = ghi_chu2Length;

            // SearchInit resolves RowResult for the code already in the box, so the name can be
            // read straight away.
            txtMaDVCS.SearchInit();
            // When the M_LAN option is "V" the name comes from ten_dvcs, otherwise from ten_dvcs2.
            // It is empty when the code has no match.
            tblTenDVCS.Text = txtMaDVCS.RowResult == null ? ""
                                    : ((StartupBase.SysObj.GetOption("M_LAN")).ToString() == "V"
                                      ? txtMaDVCS.RowResult["ten_dvcs"].ToString()
                                      : txtMaDVCS.RowResult["ten_dvcs2"].ToString());

            txtNgay_ct.Focus();

            SysFunc.LoadIcon(this);

            txtTKThueCo.SearchInit();
            // The lost-focus handlers are called directly with null arguments to fill the name
            // labels at load; none of them reads its arguments. For txtTKThueCo this also sets
            // whether txtCucThue is read-only.
            txtTKThueCo_PreviewLostFocus(txtTKThueCo, null);

            txtTK_DU.SearchInit();
            txtTK_DU_PreviewLostFocus(txtTK_DU, null);

            txtMaBP.SearchInit();
            txtMaBP_PreviewLostFocus(txtMaBP, null);

            txtMaKho.SearchInit();
            txtMaKho_PreviewLostFocus(txtMaKho, null);

            txtMaVV.SearchInit();
            // The txtMaVV and txtMaBP handlers act only when IsDataChanged is true, unlike the
            // kho, account and cuc thue handlers.
            txtMaVV_PreviewLostFocus(txtMaVV, null);
            // txtMaVV is enabled when product_code is "FA", or when dtRegInfo exists and the
            // content of its row 18 is not "FK". A non-null dtRegInfo must therefore hold at least
            // 19 rows.
            if (
               StartupBase.SysObj.VersionInfo.Rows[0]["product_code"].ToString().Equals("FA")
               || (StartUp.dtRegInfo != null
               && !StartUp.dtRegInfo.Rows[18]["content"].ToString().Trim().Equals("FK")))
                    txtMaVV.IsEnabled = true;
            else
                txtMaVV.IsEnabled = false;

            txtCucThue.SearchInit();
            txtCucThue_PreviewLostFocus(txtCucThue, null);

            // Brings the shared currency resource in line with the currency loaded into the row,
            // before any lost-focus event fires.
            Voucher_Ma_nt0.Text = txtMa_nt.Text;
            Voucher_Ma_nt0.Value = txtMa_nt.Text.Equals(StartUp.M_MA_NT0);

            // The _nt amount boxes use the M_IP_TIEN_NT format; the other amount boxes use
            // M_IP_TIEN.
            txtt_tien_nt2.Format = txtt_thue_nt.Format = StartUp.M_IP_TIEN_NT;
            txtt_tien2.Format = txtt_thue.Format = StartUp.M_IP_TIEN;
        }


        /// <summary>
        /// Only writes the flag. While it is false, txtMa_nt_PreviewLostFocus updates just the
        /// resource text and recomputes nothing.
        /// </summary>
        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }

        /// <summary>
        /// Runs IsValid, then acts on StartUp.currActionTask. Any exception is shown in a message
        /// box and the form stays open, so the user can correct the input and press OK again.
        /// </summary>
        private void _confirmGridview_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                if (IsValid())
                {
                    // An ActionTask other than the four listed here does nothing and leaves the
                    // form open.
                    switch (StartUp.currActionTask)
                    {
                        case SmDefine.ActionTask.View:
                            this.Close();
                            break;
                        case SmDefine.ActionTask.Edit:
                            // Stamps the edit date, the time as an "HH:mm:ss" string, and the
                            // current user id and name onto the row before it is written.
                            StartUp.dtWithFilter.DefaultView[0].Row["date"] = DateTime.Now.Date;
                            StartUp.dtWithFilter.DefaultView[0].Row["time"] = DateTime.Now.ToString("HH:mm:ss");
                            StartUp.dtWithFilter.DefaultView[0].Row["user_id"] = StartUp.M_User_Id;
                            StartUp.dtWithFilter.DefaultView[0].Row["user_name"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"];

                            // so_ct and so_seri are trimmed, then left-padded with spaces to the
                            // database field length. For example, "12" with a length of 6 becomes
                            // "    12". A value already longer than the field is left as it is.
                            StartUp.dtWithFilter.DefaultView[0].Row["so_ct"] = StartUp.dtWithFilter.DefaultView[0].Row["so_ct"].ToString().Trim().PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_ct"), ' ');
                            StartUp.dtWithFilter.DefaultView[0]["so_seri"] = StartUp.dtWithFilter.DefaultView[0].Row["so_seri"].ToString().Trim().PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_seri"), ' ');
                            // The _trim columns hold the unpadded text, taken from the freshly
                            // padded values.
                            StartUp.dtWithFilter.DefaultView[0]["so_ct_trim"] = StartUp.dtWithFilter.DefaultView[0]["so_ct"].ToString().Trim();
                            StartUp.dtWithFilter.DefaultView[0]["so_seri_trim"] = StartUp.dtWithFilter.DefaultView[0]["so_seri"].ToString().Trim();
                            // so_ct0 receives the padded so_ct, ngay_ct0 receives ngay_lct, and
                            // gc_thue receives ghi_chu; this copy is why txtGhiChu's length is
                            // capped at load.
                            StartUp.dtWithFilter.DefaultView[0]["so_ct0"] = StartUp.dtWithFilter.DefaultView[0]["so_ct"];
                            StartUp.dtWithFilter.DefaultView[0]["ngay_ct0"] = StartUp.dtWithFilter.DefaultView[0]["ngay_lct"];
                            StartUp.dtWithFilter.DefaultView[0]["gc_thue"] = StartUp.dtWithFilter.DefaultView[0]["ghi_chu"];

                            // The edited row is written using oldRow as the before-image. Its
                            // return count is not checked in this branch.
                            ListFunc.updateRowInDatabaseByKey(StartUp.sqlTableName, StartUp.SqlTableKey, oldRow, StartUp.dtWithFilter.DefaultView[0].Row, this.BindingSysObj, StartUp.NonUpdateKey);
                            // Marks the table's rows as unchanged, so the current values become
                            // the originals.
                            StartUp.dtWithFilter.AcceptChanges();

                            // Copy duplicates the schema and every row of dtWithFilter, whatever
                            // filter its view has. The copy's RowFilter is cleared so the browse
                            // grid shows all of those rows.
                            StartUp.dt = StartUp.dtWithFilter.Copy();
                            StartUp.dt.DefaultView.RowFilter = string.Empty;
                            StartUp.oBrowse.frmBrw.oBrowse.DataSource = StartUp.dt.DefaultView;

                            IsChanged = true;
                            this.Close();
                            break;
                        case SmDefine.ActionTask.Copy:
                        case SmDefine.ActionTask.Add:

                            // Add and Copy share one path. If no stt_rec comes back, nothing is
                            // written, but the form still closes below.
                            string stt_rec = DataProvider.NewTrans(StartupBase.SysObj, StartUp.Ma_ct, StartUp.M_WS_ID);
                            if (!string.IsNullOrEmpty(stt_rec))
                            {
                                StartUp.dtWithFilter.DefaultView[0]["stt_rec"] = stt_rec;

                                // Same padding and copying as the Edit branch. Here only user_name
                                // and user_name0 are stamped, with no date, time or user_id.
                                StartUp.dtWithFilter.DefaultView[0]["so_ct"] = StartUp.dtWithFilter.DefaultView[0].Row["so_ct"].ToString().Trim().PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_ct"), ' ');
                                StartUp.dtWithFilter.DefaultView[0]["so_seri"] = StartUp.dtWithFilter.DefaultView[0].Row["so_seri"].ToString().Trim().PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_seri"), ' ');
                                StartUp.dtWithFilter.DefaultView[0]["so_ct_trim"] = StartUp.dtWithFilter.DefaultView[0]["so_ct"].ToString().Trim();
                                StartUp.dtWithFilter.DefaultView[0]["so_seri_trim"] = StartUp.dtWithFilter.DefaultView[0]["so_seri"].ToString().Trim();
                                StartUp.dtWithFilter.DefaultView[0]["gc_thue"] = StartUp.dtWithFilter.DefaultView[0]["ghi_chu"];
                                StartUp.dtWithFilter.DefaultView[0]["ngay_ct0"] = StartUp.dtWithFilter.DefaultView[0]["ngay_lct"];

                                StartUp.dtWithFilter.DefaultView[0].Row["user_name"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"];
                                StartUp.dtWithFilter.DefaultView[0].Row["user_name0"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"];


                                // The before-image carries the new stt_rec, so both rows given to
                                // the update hold the same key value.
                                oldRow["stt_rec"] = stt_rec;
                                // The browse grid is refreshed, and IsChanged set, only when the
                                // update reports at least one row.
                                int updatecount = ListFunc.updateRowInDatabaseByKey(StartUp.sqlTableName, StartUp.SqlTableKey, oldRow, StartUp.dtWithFilter.DefaultView[0].Row, this.BindingSysObj, StartUp.NonUpdateKey);

                                if (updatecount > 0)
                                {
                                    StartUp.dt = StartUp.dtWithFilter.Copy();
                                    StartUp.dt.DefaultView.RowFilter = string.Empty;
                                    StartUp.oBrowse.frmBrw.oBrowse.DataSource = StartUp.dt.DefaultView;
                                    // Finds the new row in the fresh copy by stt_rec, so the
                                    // browse grid can select it.
                                    DataRow[] drArray = StartUp.dt.Select("stt_rec = '" + stt_rec + "'");
                                    // Selection is queued at Background priority, so it runs after
                                    // pending higher-priority dispatcher work such as the grid
                                    // taking its new DataSource. drArray is captured by the
                                    // closure.
                                    Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate()
                                        {
                                            if(drArray.Length > 0) StartUp.oBrowse.frmBrw.oBrowse.ActiveDataItem = drArray[0];
                                        }));

                                    IsChanged = true;

                                }
                            }

                            // Reached on every Add or Copy outcome, including an empty stt_rec or
                            // a zero update count.
                            this.Close();
                            break;

                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// On close, the shared view's RowStateFilter is set back to CurrentRows, whatever filter
        /// was in place while the form was open.
        /// </summary>
        private void GLTHUECT20_Closed(object sender, EventArgs e)
        {
            if (StartUp.dtWithFilter != null)
                StartUp.dtWithFilter.DefaultView.RowStateFilter = DataViewRowState.CurrentRows;
        }
        /// <summary>
        /// Checks run in a fixed order. Each failure shows a numbered message, moves focus to the
        /// offending field and makes the method return false, and the else-if chain stops at its
        /// first failing branch.
        /// </summary>
        private bool IsValid()
        {
            bool isValid = true;

            if (isValid && (txtNgay_ct.dValue == default(DateTime) || txtNgay_ct.IsValueValid == false))
            {
                isValid = false;
                ExMessageBox.Show(2790, BindingSysObj, "Ngày hạch toán không hợp lệ!", BindingSysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK, MessageBoxImage.Information);
                txtNgay_ct.Focus();
            }
            // CheckLostFocus validates the code currently typed in each lookup box. The results of
            // these calls decide the order in which problems are reported.
            if (isValid && !txtkh_mau_hd.CheckLostFocus())
            {
                isValid = false;
                ExMessageBox.Show(2791, BindingSysObj, "Ký hiệu mẫu hđ không hợp lệ!", BindingSysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK, MessageBoxImage.Information);
                txtkh_mau_hd.IsFocus = true;
            }
            else if (txtNgay_lct.IsValueValid == false)
            {
                isValid = false;
                ExMessageBox.Show(2800, BindingSysObj, "Ngày hóa đơn không hợp lệ!", BindingSysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK, MessageBoxImage.Information);
                txtNgay_lct.Focus();
            }
            else if (!txtTKThueCo.CheckLostFocus())
            {
                isValid = false;
                ExMessageBox.Show(2810, BindingSysObj, "Tài khoản thuế không hợp lệ!", BindingSysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK, MessageBoxImage.Information);
                txtTKThueCo.IsFocus = true;
            }
            else if (!txtTK_DU.CheckLostFocus())
            {
                isValid = false;
                ExMessageBox.Show(2815, BindingSysObj, "Tài khoản đối ứng không hợp lệ!", BindingSysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK, MessageBoxImage.Information);
                txtTK_DU.IsFocus = true;

            }
            else if (!txtMaKho.CheckLostFocus())
            {
                isValid = false;
                ExMessageBox.Show(2820, BindingSysObj, "Mã kho không hợp lệ!", BindingSysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK, MessageBoxImage.Information);
                txtMaKho.IsFocus = true;
            }
            else if (!txtMa_kh.CheckLostFocus())
            {
                isValid = false;
                ExMessageBox.Show(2825, BindingSysObj, "Mã khách không hợp lệ!", BindingSysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK, MessageBoxImage.Information);
                txtMa_kh.IsFocus = true;
            }
            else if (!txtMaVV.CheckLostFocus())
            {
                isValid = false;
                ExMessageBox.Show(2830, BindingSysObj, "Mã dự án không hợp lệ!", BindingSysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK, MessageBoxImage.Information);
                txtMaVV.IsFocus = true;
            }
            else if (!txtMaBP.CheckLostFocus())
            {
                isValid = false;
                ExMessageBox.Show(2835, BindingSysObj, "Mã bộ phận không hợp lệ!", BindingSysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK, MessageBoxImage.Information);
                txtMaBP.IsFocus = true;
            }
            else if (!txtMa_nt.CheckLostFocus())
            {
                isValid = false;
                ExMessageBox.Show(2840, BindingSysObj, "Mã ngoại tệ không hợp lệ!", BindingSysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK, MessageBoxImage.Information);
                txtMa_nt.IsFocus = true;
            }
            else if (!txtMaThue.CheckLostFocus())
            {
                isValid = false;
                ExMessageBox.Show(2845, BindingSysObj, "Mã thuế không hợp lệ!", BindingSysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK, MessageBoxImage.Information);
                txtMaThue.IsFocus = true;
            }
            else if (!txtCucThue.IsReadOnly && (txtCucThue.Text.Trim() == ""))
            {
                isValid = false;
                ExMessageBox.Show(2850, BindingSysObj, "Cục thuế không hợp lệ!", BindingSysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK, MessageBoxImage.Information);
                txtCucThue.IsFocus = true;
            }
            else if (!txtCucThue.CheckLostFocus())
            {
                isValid = false;
                ExMessageBox.Show(2855, BindingSysObj, "Cục thuế không hợp lệ!", BindingSysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK, MessageBoxImage.Information);
                txtCucThue.IsFocus = true;
            }
            else if ((!string.IsNullOrWhiteSpace(txtma_so_thue.Text.Trim()))
                      && (!SysFunc.CheckSumMaSoThue(txtma_so_thue.Text.Trim())))
            {
                ExMessageBox.Show(2860, StartupBase.SysObj, "Mã số thuế không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            return isValid;
        }

        /// <summary>
        /// Escape closes the form without going through the OK save path.
        /// </summary>
        private void GLTHUECT20_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape)) this.Close();
        }

        /// <summary>
        /// Runs only when the customer code changed and matched a row. For each of ten_kh,
        /// ma_so_thue and dia_chi, a blank lookup value unlocks the box for manual entry. A filled
        /// value is copied into the row and the box is locked.
        /// </summary>
        private void txtMa_kh_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtMa_kh.IsDataChanged)
            {
                // A blank code or an unmatched code returns early, leaving the three boxes locked
                // or unlocked as they were before.
                if ((txtMa_kh.RowResult == null) || (string.IsNullOrWhiteSpace(txtMa_kh.Text.Trim()))) return;
                if (string.IsNullOrWhiteSpace(txtMa_kh.RowResult["ten_kh"].ToString().Trim()))
                {
                    txtTen_kh.IsReadOnly = false;
                    txtTen_kh.Focusable = true;
                }
                else
                {
                    StartUp.dtWithFilter.DefaultView[0]["ten_kh"] = txtMa_kh.RowResult["ten_kh"].ToString().Trim();
                    txtTen_kh.IsReadOnly = true;
                    txtTen_kh.Focusable = false;
                }

                if (string.IsNullOrWhiteSpace(txtMa_kh.RowResult["ma_so_thue"].ToString().Trim()))
                {
                    txtma_so_thue.IsReadOnly = false;
                    txtma_so_thue.Focusable = true;
                }
                else
                {
                    StartUp.dtWithFilter.DefaultView[0]["ma_so_thue"] = txtMa_kh.RowResult["ma_so_thue"].ToString().Trim();
                    txtma_so_thue.IsReadOnly = true;
                    txtma_so_thue.Focusable = false;
                }

                if (string.IsNullOrWhiteSpace(txtMa_kh.RowResult["dia_chi"].ToString().Trim()))
                {
                    txtDia_chi.IsReadOnly = false;
                    txtDia_chi.Focusable = true;
                }
                else
                {
                    StartUp.dtWithFilter.DefaultView[0]["dia_chi"] = txtMa_kh.RowResult["dia_chi"].ToString().Trim();
                    txtDia_chi.IsReadOnly = true;
                    txtDia_chi.Focusable = false;
                }
            }
        }

        private void txtDia_chi_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void txtma_so_thue_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        #endregion

        #region Var Calc

        #region so_luong,gia,t_tien,thue_suat,t_thue
        /// <summary>
        /// t_tien is derived only when it is zero, and the first rounding only tests whether
        /// so_luong * gia is nonzero. A nonzero product is then scaled by 100 / (100 + thue_suat):
        /// so_luong 2, gia 110 and thue_suat 10 give 220 * 100 / 110 = 200.
        /// </summary>
        private void txtSoLuong_LostFocus(object sender, RoutedEventArgs e)
        {
            decimal so_luong = 0, thue_suat = 0, gia = 0, t_thue = 0, t_tien = 0;

            t_tien = ParseDecimal((StartUp.dtWithFilter.DefaultView[0]["t_tien"]), 0);
            t_thue = ParseDecimal((StartUp.dtWithFilter.DefaultView[0]["t_thue"]), 0);
            gia = ParseDecimal((StartUp.dtWithFilter.DefaultView[0]["gia"]), 0);
            so_luong = ParseDecimal((StartUp.dtWithFilter.DefaultView[0]["so_luong"]), 0);
            thue_suat = ParseDecimal((StartUp.dtWithFilter.DefaultView[0]["thue_suat"]), 0);

            if (t_tien == 0)
            {
                t_tien = SysFunc.Round(so_luong * gia, StartUp.M_ROUND);
                if (t_tien != 0)
                {
                    t_tien = SysFunc.Round((so_luong * gia) * 100 / (100 + thue_suat), StartUp.M_ROUND);
                    StartUp.dtWithFilter.DefaultView[0]["t_tien"] = t_tien;
                }
            }

            // t_thue is derived only when zero, from t_tien (derived or already present): 200 * 10
            // / 100 = 20. A zero result is not written back.
            if (t_thue == 0)
            {
                t_thue = SysFunc.Round(t_tien * thue_suat / 100, StartUp.M_ROUND);
                if (t_thue != 0)
                {
                    StartUp.dtWithFilter.DefaultView[0]["t_thue"] = t_thue;
                }
            }
        }

        /// <summary>
        /// A null obj parses defaultvalue's own text. A failed parse gives 0, and so does DBNull
        /// because its text is empty, since TryParse zeroes the out value. Every caller here passes
        /// 0. Parsing uses the current culture.
        /// </summary>
        public decimal ParseDecimal(object obj, decimal defaultvalue)
        {
            decimal value = defaultvalue;
            decimal.TryParse((obj != null ? obj.ToString() : defaultvalue.ToString()), out value);
            return value;
        }
        /// <summary>
        /// Same body as txtSoLuong_LostFocus, so leaving either so_luong or gia refills t_tien and
        /// t_thue the same way. A change to the formula has to be made in both.
        /// </summary>
        private void txtDonGia_LostFocus(object sender, RoutedEventArgs e)
        {
            decimal so_luong = 0, thue_suat = 0, gia = 0, t_thue = 0, t_tien = 0;
            t_tien = ParseDecimal((StartUp.dtWithFilter.DefaultView[0]["t_tien"]), 0);
            t_thue = ParseDecimal((StartUp.dtWithFilter.DefaultView[0]["t_thue"]), 0);
            gia = ParseDecimal((StartUp.dtWithFilter.DefaultView[0]["gia"]), 0);
            so_luong = ParseDecimal((StartUp.dtWithFilter.DefaultView[0]["so_luong"]), 0);
            thue_suat = ParseDecimal((StartUp.dtWithFilter.DefaultView[0]["thue_suat"]), 0);

            if (t_tien == 0)
            {
                t_tien = SysFunc.Round(so_luong * gia, StartUp.M_ROUND);
                if (t_tien != 0)
                {
                    t_tien = SysFunc.Round((so_luong * gia) * 100 / (100 + thue_suat), StartUp.M_ROUND);
                    StartUp.dtWithFilter.DefaultView[0]["t_tien"] = t_tien;
                }
            }

            if (t_thue == 0)
            {
                t_thue = SysFunc.Round(t_tien * thue_suat / 100, StartUp.M_ROUND);
                if (t_thue != 0)
                {
                    StartUp.dtWithFilter.DefaultView[0]["t_thue"] = t_thue;
                }
            }



        }

        /// <summary>
        /// Fills t_thue only when it is zero, from t_tien2 and the absolute rate: t_tien2 1000 with
        /// thue_suat -5 gives 50. Unlike the next handler, it writes the result even when it is
        /// zero.
        /// </summary>
        private void txtt_thue_LostFocus(object sender, RoutedEventArgs e)
        {
            decimal t_tien2 = 0, thue_suat = 0, t_thue = 0;
            t_tien2 = ParseDecimal((StartUp.dtWithFilter.DefaultView[0]["t_tien2"]), 0);
            t_thue = ParseDecimal((StartUp.dtWithFilter.DefaultView[0]["t_thue"]), 0);
            thue_suat = ParseDecimal((StartUp.dtWithFilter.DefaultView[0]["thue_suat"]), 0);

            if (t_thue == 0)
            {
                t_thue = SysFunc.Round(t_tien2 * Math.Abs(thue_suat / 100), StartUp.M_ROUND);
                StartUp.dtWithFilter.DefaultView[0]["t_thue"] = t_thue;
            }
        }

        /// <summary>
        /// A zero t_thue is first derived as in txtt_thue_LostFocus. A negative thue_suat then
        /// takes t_thue out of t_tien2 and locks the rate box: 1000 and -5 give t_thue 50 and
        /// t_tien2 950.
        /// </summary>
        private void txtThue_suat_LostFocus(object sender, RoutedEventArgs e)
        {
            decimal t_tien2 = 0, thue_suat = 0, t_thue = 0;
            t_tien2 = ParseDecimal((StartUp.dtWithFilter.DefaultView[0]["t_tien2"]), 0);
            t_thue = ParseDecimal((StartUp.dtWithFilter.DefaultView[0]["t_thue"]), 0);
            thue_suat = ParseDecimal((StartUp.dtWithFilter.DefaultView[0]["thue_suat"]), 0);
            if (t_thue == 0)
            {
                t_thue = SysFunc.Round(t_tien2 * Math.Abs(thue_suat / 100), StartUp.M_ROUND);
                if (t_thue != 0)
                {
                    StartUp.dtWithFilter.DefaultView[0]["t_thue"] = t_thue;
                }
            }
            if (thue_suat < 0)
            {
                t_tien2 = t_tien2 - t_thue;
                StartUp.dtWithFilter.DefaultView[0]["t_tien2"] = t_tien2;
                txtThue_suat.IsReadOnly = true;

            }
        }
        #endregion

        #region ty_gia,t_tien_nt2,t_tien2,t_thue_nt
        /// <summary>
        /// Returns early if the shared resource is missing, and recomputes only in edit mode. For a
        /// matched code, loai_tg is copied. The base currency forces the rate to 1, zeroes and
        /// locks the _nt amounts. Another currency looks up the rate for the ngay_ct date, or,
        /// without a date, just unlocks the fields.
        /// </summary>
        private void txtMa_nt_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (Voucher_Ma_nt0 == null) return;
            Voucher_Ma_nt0.Text = txtMa_nt.Text;

            if (FormInEditMode.IsEditMode)
            {
                if (txtMa_nt.RowResult != null)
                {
                    StartUp.dtWithFilter.DefaultView[0]["loai_tg"] = txtMa_nt.RowResult["loai_tg"];

                    if (txtMa_nt.Text.Trim().Equals(StartUp.M_MA_NT0.Trim()))
                    {
                        Voucher_Ma_nt0.Value = true;
                        txtTy_gia.Value = 1;
                        txtt_tien_nt2.Value = 0;
                        txtt_thue_nt.Value = 0;

                        txtTy_gia.IsReadOnly = true;
                        txtt_tien_nt2.IsReadOnly = true;
                    }
                    else if (txtNgay_ct.Value != null)
                    {
                        Voucher_Ma_nt0.Value = false;
                        txtTy_gia.Value = StartUp.GetRates(txtMa_nt.Text.Trim(), Convert.ToDateTime(txtNgay_ct.Value).Date);
                        txtTy_gia.IsReadOnly = false;
                        txtt_tien_nt2.IsReadOnly = false;
                    }
                    else
                    {
                        Voucher_Ma_nt0.Value = false;
                        txtTy_gia.IsReadOnly = false;
                        txtt_tien_nt2.IsReadOnly = false;
                    }
                }
                // Runs whenever the form is in edit mode, even when the currency code had no
                // match.
                Ty_gia_ValueChanged();
            }
        }


        /// <summary>
        /// For the base currency, focus jumps past the rate box to txtt_tien2.
        /// </summary>
        private void txtTy_gia_GotFocus(object sender, RoutedEventArgs e)
        {
            if (txtMa_nt.Text.Trim().ToString().Equals(StartUp.M_MA_NT0.Trim()))
            {
                txtt_tien2.Focus();
            }
        }
        /// <summary>
        /// A blank rate is turned into 0. The null sender tells txtt_tien_nt2_LostFocus to
        /// recompute when the rate itself changed.
        /// </summary>
        private void txtTy_gia_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtTy_gia.Value == DBNull.Value)
            {
                txtTy_gia.Value = 0;
            }
            txtt_tien_nt2_LostFocus(null, null);
        }
        /// <summary>
        /// Fills t_tien2 and t_thue only when they are zero, from their _nt counterparts times
        /// ty_gia. For example, t_tien_nt2 100 at ty_gia 23000 gives 2300000. Nonzero values are
        /// kept.
        /// </summary>
        private void Ty_gia_ValueChanged()
        {
            decimal T_Tien = 0, T_Tien_NT = 0, T_Thue = 0, T_Thue_NT = 0, Ty_Gia = 0;

            T_Tien_NT = ParseDecimal(StartUp.dtWithFilter.DefaultView[0]["t_tien_nt2"], 0);
            T_Tien = ParseDecimal(StartUp.dtWithFilter.DefaultView[0]["t_tien2"], 0);
            T_Thue_NT = ParseDecimal(StartUp.dtWithFilter.DefaultView[0]["t_thue_nt"], 0);
            T_Thue = ParseDecimal(StartUp.dtWithFilter.DefaultView[0]["t_thue"], 0);
            Ty_Gia = ParseDecimal(StartUp.dtWithFilter.DefaultView[0]["ty_gia"], 0);

            if (T_Tien == 0)
            {
                T_Tien = SysFunc.Round(T_Tien_NT * Ty_Gia, StartUp.M_ROUND);
                StartUp.dtWithFilter.DefaultView[0]["t_tien2"] = T_Tien;
            }
            if (T_Thue == 0)
            {
                T_Thue = SysFunc.Round(T_Thue_NT * Ty_Gia, StartUp.M_ROUND);
                StartUp.dtWithFilter.DefaultView[0]["t_thue"] = T_Thue;
            }
        }

        /// <summary>
        /// For the base currency the box is skipped: Shift or Up sends focus back to txtMa_nt, any
        /// other key sends it on to txtt_tien2. Both moves are queued so that the focus change
        /// already in progress finishes first.
        /// </summary>
        private void txtt_tien_nt2_GotFocus(object sender, RoutedEventArgs e)
        {
            if (txtMa_nt.Text.Trim().ToString().Equals(StartUp.M_MA_NT0.Trim()))
            {
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift) || Keyboard.IsKeyDown(Key.Up))
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        txtMa_nt.IsFocus = true;
                    }
                    ));
                }
                else
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        txtt_tien2.Focus();
                    }
                    ));
                }
            }
            else
            {
                txtt_tien_nt2.SelectAll();
            }
        }
        /// <summary>
        /// A column is recomputed when it is zero, when the _nt amount changed, or when the call
        /// comes from txtTy_gia_LostFocus and the rate changed; &amp;&amp; binds tighter than ||.
        /// t_thue uses the t_tien2 just computed, so the order matters. For example, 100 at rate
        /// 23000 and 10 gives t_thue_nt 10, t_tien2 2300000 and t_thue 230000.
        /// </summary>
        private void txtt_tien_nt2_LostFocus(object sender, RoutedEventArgs e)
        {
            decimal T_Tien = 0, T_Tien_NT = 0, T_Thue = 0, T_Thue_NT = 0, Ty_Gia = 0, Thue_suat = 0;

            T_Tien_NT = ParseDecimal(StartUp.dtWithFilter.DefaultView[0]["t_tien_nt2"], 0);
            T_Tien = ParseDecimal(StartUp.dtWithFilter.DefaultView[0]["t_tien2"], 0);
            T_Thue_NT = ParseDecimal(StartUp.dtWithFilter.DefaultView[0]["t_thue_nt"], 0);
            T_Thue = ParseDecimal(StartUp.dtWithFilter.DefaultView[0]["t_thue"], 0);
            Ty_Gia = ParseDecimal(StartUp.dtWithFilter.DefaultView[0]["ty_gia"], 0);
            Thue_suat = ParseDecimal(StartUp.dtWithFilter.DefaultView[0]["thue_suat"], 0);

            if (T_Thue_NT == 0 || txtt_tien_nt2.OldValue != txtt_tien_nt2.nValue || sender == null && txtTy_gia.OldValue != txtTy_gia.nValue)
            {
                T_Thue_NT = SysFunc.Round(T_Tien_NT * Thue_suat / 100, StartUp.M_ROUND_NT);
                StartUp.dtWithFilter.DefaultView[0]["t_thue_nt"] = T_Thue_NT;
            }

            if (T_Tien == 0 || txtt_tien_nt2.OldValue != txtt_tien_nt2.nValue || sender == null && txtTy_gia.OldValue != txtTy_gia.nValue)
            {
                T_Tien = SysFunc.Round(T_Tien_NT * Ty_Gia, StartUp.M_ROUND);
                StartUp.dtWithFilter.DefaultView[0]["t_tien2"] = T_Tien;
            }
            if (T_Thue == 0 || txtt_tien_nt2.OldValue != txtt_tien_nt2.nValue || sender == null && txtTy_gia.OldValue != txtTy_gia.nValue)
            {
                T_Thue = SysFunc.Round(T_Tien * Thue_suat / 100, StartUp.M_ROUND);
                StartUp.dtWithFilter.DefaultView[0]["t_thue"] = T_Thue;
            }

        }

        /// <summary>
        /// Fills only zero values. t_thue is taken from the t_tien2 that may have just been
        /// derived, using the same order as txtt_tien_nt2_LostFocus.
        /// </summary>
        private void txtt_tien2_LostFocus(object sender, RoutedEventArgs e)
        {
            decimal T_Tien = 0, T_Tien_NT = 0, T_Thue = 0, Ty_Gia = 0, Thue_Suat = 0;

            T_Tien_NT = ParseDecimal(StartUp.dtWithFilter.DefaultView[0]["t_tien_nt2"], 0);
            Ty_Gia = ParseDecimal(StartUp.dtWithFilter.DefaultView[0]["ty_gia"], 0);
            T_Tien = ParseDecimal(StartUp.dtWithFilter.DefaultView[0]["t_tien2"], 0);
            T_Thue = ParseDecimal(StartUp.dtWithFilter.DefaultView[0]["t_thue"], 0);
            Thue_Suat = ParseDecimal(StartUp.dtWithFilter.DefaultView[0]["thue_suat"], 0);

            if (T_Tien == 0)
            {
                T_Tien = SysFunc.Round(T_Tien_NT * Ty_Gia, StartUp.M_ROUND);
                StartUp.dtWithFilter.DefaultView[0]["t_tien2"] = T_Tien;
            }

            if (T_Thue == 0)
            {
                T_Thue = SysFunc.Round(T_Tien * Thue_Suat / 100, StartUp.M_ROUND);
                StartUp.dtWithFilter.DefaultView[0]["t_thue"] = T_Thue;
            }
        }

        /// <summary>
        /// Selects the whole text so that typing replaces it.
        /// </summary>
        private void txtt_tien2_GotFocus(object sender, RoutedEventArgs e)
        {
            txtt_tien2.SelectAll();
        }

        /// <summary>
        /// Fills only zero values. t_thue_nt uses M_ROUND_NT and the _nt amount, while t_thue uses
        /// M_ROUND and t_tien2.
        /// </summary>
        private void txtt_thue_nt_LostFocus(object sender, RoutedEventArgs e)
        {
            decimal T_Tien = 0, T_Tien_NT = 0, T_Thue = 0, T_Thue_NT = 0, Thue_suat = 0;

            T_Tien_NT = ParseDecimal(StartUp.dtWithFilter.DefaultView[0]["t_tien_nt2"], 0);
            T_Tien = ParseDecimal(StartUp.dtWithFilter.DefaultView[0]["t_tien2"], 0);
            T_Thue_NT = ParseDecimal(StartUp.dtWithFilter.DefaultView[0]["t_thue_nt"], 0);
            T_Thue = ParseDecimal(StartUp.dtWithFilter.DefaultView[0]["t_thue"], 0);
            Thue_suat = ParseDecimal(StartUp.dtWithFilter.DefaultView[0]["thue_suat"], 0);

            if (T_Thue_NT == 0)
            {
                T_Thue_NT = SysFunc.Round(T_Tien_NT * Thue_suat / 100, StartUp.M_ROUND_NT);
                StartUp.dtWithFilter.DefaultView[0]["t_thue_nt"] = T_Thue_NT;
            }
            if (T_Thue == 0)
            {
                T_Thue = SysFunc.Round(T_Tien * Thue_suat / 100, StartUp.M_ROUND);
                StartUp.dtWithFilter.DefaultView[0]["t_thue"] = T_Thue;
            }
        }
        #endregion

        #region lostfocus maso
        /// <summary>
        /// The name comes from ten_kho when M_LAN is "V", otherwise from ten_kho2. It is cleared
        /// when the code has no match.
        /// </summary>
        private void txtMaKho_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtMaKho.RowResult != null)
            {
                if (StartupBase.M_LAN == "V")
                    txtTenKho.Text = txtMaKho.RowResult["ten_kho"].ToString();
                else
                    txtTenKho.Text = txtMaKho.RowResult["ten_kho2"].ToString();
            }
            else
                txtTenKho.Text = "";
        }
        /// <summary>
        /// Acts only when IsDataChanged is true. The name is taken from ten_vv or ten_vv2 by M_LAN
        /// and cleared when there is no match.
        /// </summary>
        private void txtMaVV_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtMaVV.IsDataChanged)
            {
                if (txtMaVV.RowResult != null)
                {
                    if (StartupBase.M_LAN == "V")
                        txtTen_VV.Text = txtMaVV.RowResult["ten_vv"].ToString();
                    else
                        txtTen_VV.Text = txtMaVV.RowResult["ten_vv2"].ToString();

                }
                else
                    txtTen_VV.Text = "";
            }
        }
        /// <summary>
        /// Same rule as txtMaVV: acts only on a changed code and uses ten_bp or ten_bp2.
        /// </summary>
        private void txtMaBP_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtMaBP.IsDataChanged)
            {
                if (txtMaBP.RowResult != null)
                {
                    if (StartupBase.M_LAN == "V")
                        txtTen_BP.Text = txtMaBP.RowResult["ten_bp"].ToString();
                    else
                        txtTen_BP.Text = txtMaBP.RowResult["ten_bp2"].ToString();

                }
                else
                    txtTen_BP.Text = "";
            }
        }

        /// <summary>
        /// Reads the name from the ten_kh or ten_kh2 column of the lookup row, and clears it when
        /// there is no match.
        /// </summary>
        private void txtCucThue_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtCucThue.RowResult != null)
            {
                if (StartupBase.M_LAN == "V")
                    txtTen_CucThue.Text = txtCucThue.RowResult["ten_kh"].ToString();
                else
                    txtTen_CucThue.Text = txtCucThue.RowResult["ten_kh2"].ToString();
            }
            else
                txtTen_CucThue.Text = "";

        }
        /// <summary>
        /// Uses ten_tk or ten_tk2 by M_LAN, and clears the label when the account has no match.
        /// </summary>
        private void txtTK_DU_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtTK_DU.RowResult != null)
            {
                if (StartupBase.M_LAN == "V")
                    txtTen_TK_DU.Text = txtTK_DU.RowResult["ten_tk"].ToString();
                else
                    txtTen_TK_DU.Text = txtTK_DU.RowResult["ten_tk2"].ToString();
            }
            else
            {
                txtTen_TK_DU.Text = "";
            }
        }
        /// <summary>
        /// With no match, both the label and txtCucThue's read-only state are left as they were.
        /// </summary>
        private void txtTKThueCo_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtTKThueCo.RowResult != null)
            {
                if (StartupBase.M_LAN == "V")
                    txtTen_TK_Thue_Co.Text = txtTKThueCo.RowResult["ten_tk"].ToString();
                else
                    txtTen_TK_Thue_Co.Text = txtTKThueCo.RowResult["ten_tk2"].ToString();

                // tk_cn "1" makes txtCucThue editable, which in turn makes it a required field in
                // IsValid.
                if (txtTKThueCo.RowResult["tk_cn"].ToString() == "1")
                    txtCucThue.IsReadOnly = false;
                else
                    txtCucThue.IsReadOnly = true;

            }
        }
        private void txtTKThueCo_GotFocus(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// A matched tax code copies thue_suat and tk_thue_co into their boxes and locks the
        /// account. t_thue_nt and t_thue are then recomputed from the row's current values every
        /// time, overwriting any nonzero amounts, unlike the zero-only handlers.
        /// </summary>
        private void txtMaThue_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            decimal T_Tien = 0, T_Tien_NT = 0, T_Thue = 0, T_Thue_NT = 0, Thue_suat = 0;
            if (txtMaThue.RowResult != null)
            {
                txtThue_suat.Value = ParseDecimal(txtMaThue.RowResult["thue_suat"], 0);
                txtTKThueCo.Text = txtMaThue.RowResult["tk_thue_co"].ToString();
                txtTKThueCo.IsReadOnly = true;
            }
            T_Tien_NT = ParseDecimal(StartUp.dtWithFilter.DefaultView[0]["t_tien_nt2"], 0);
            T_Tien = ParseDecimal(StartUp.dtWithFilter.DefaultView[0]["t_tien2"], 0);
            T_Thue_NT = ParseDecimal(StartUp.dtWithFilter.DefaultView[0]["t_thue_nt"], 0);
            T_Thue = ParseDecimal(StartUp.dtWithFilter.DefaultView[0]["t_thue"], 0);
            Thue_suat = ParseDecimal(StartUp.dtWithFilter.DefaultView[0]["thue_suat"], 0);
            T_Thue_NT = SysFunc.Round(T_Tien_NT * Thue_suat / 100, StartUp.M_ROUND_NT);
            StartUp.dtWithFilter.DefaultView[0]["t_thue_nt"] = T_Thue_NT;
            T_Thue = SysFunc.Round(T_Tien * Thue_suat / 100, StartUp.M_ROUND);
            StartUp.dtWithFilter.DefaultView[0]["t_thue"] = T_Thue;
        }
        #endregion

        /// <summary>
        /// An empty date keeps focus in the box.
        /// </summary>
        private void txtNgay_ct_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtNgay_ct.Value == DBNull.Value)
            {
                txtNgay_ct.Focus();
            }
        }

        /// <summary>
        /// For the base currency the _nt tax box is skipped: Shift goes back to txtMaThue, anything
        /// else goes to txtt_thue. The focus move is immediate here, not queued.
        /// </summary>
        private void txtt_thue_nt_GotFocus(object sender, RoutedEventArgs e)
        {
            if (txtMa_nt.Text.Trim().ToString().Equals(StartUp.M_MA_NT0.Trim()))
            {
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    txtMaThue.Focus();
                }
                else
                    txtt_thue.Focus();
            }
            else
            {
                txtt_thue_nt.SelectAll();
            }
        }

        /// <summary>
        /// Queued so that it runs after focus handling. so_seri is saved left-padded with spaces,
        /// so the text is trimmed for editing and the caret is placed at its end. Read-only boxes
        /// are left untouched.
        /// </summary>
        private void txtSo_seri_GotFocus(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate()
            {
                if (txtSo_seri.IsReadOnly == false)
                {
                    txtSo_seri.Text = txtSo_seri.Text.Trim();
                    txtSo_seri.CaretIndex = txtSo_seri.Text.Length;

                }
            }));
        }
        #endregion

        private void txtt_tien_nt2_PreviewKeyDown(object sender, KeyEventArgs e)
        {
          
        }
    }
}
