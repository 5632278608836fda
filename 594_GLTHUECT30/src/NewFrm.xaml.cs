/*
 * Edits or adds a single record in StartUp.dtWithFilter through a WPF form, then writes it to the
 * database and refreshes the browse grid that StartUp.oBrowse shows. The constructor binds the
 * grid to the first row of that table's default view and keeps a detached copy of its values in
 * oldRow, which serves as the update key. The LostFocus handlers fill in the money, tax and price
 * columns of the bound row only where they are still zero, and several of them call each other
 * with null arguments to force a recalculation. On OK, IsValid, CheckMST and CheckHDVao run in
 * that order before the row is saved; which of them block the save depends on flags in StartUp.
 * Settings in StartUp also decide which grid rows are hidden and how tall the window is.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;
using System.Data;
using LordeVik;
using LorlaNor;
using SmDefine;
using SmVoucherLib;
using System.Threading;
using System.Windows.Threading;

namespace GLTHUECT30
{
    /// <summary>
    /// Interaction logic for NewFrm.xaml
    /// </summary>
    public partial class NewFrm : JalroTra.Form
    {
        /// <summary>
        /// Set to true only after a successful save, so the caller can tell whether the browse data
        /// was refreshed.
        /// </summary>
        public bool IsChanged = false;
        /// <summary>
        /// Shared XAML resource whose IsEditMode flag the bindings read; txtMa_nt_PreviewLostFocus
        /// does nothing while it is false.
        /// </summary>
        private EditModeBindingObject FormInEditMode;
        /// <summary>
        /// Shared XAML resource holding the current currency code, and a flag that is true when the
        /// code equals StartupBase.M_MA_NT0.
        /// </summary>
        private CodeValueBindingObject Voucher_Ma_nt0;

        /// <summary>
        /// The bound row, taken from the first entry of StartUp.dtWithFilter.DefaultView; it stays
        /// null when the view is empty.
        /// </summary>
        DataRowView data = null;
        /// <summary>
        /// Detached row with the table's schema, holding the values the record had before editing;
        /// the update call uses it to locate the record by key.
        /// </summary>
        DataRow oldRow = null;
        public NewFrm()
        {
            InitializeComponent();
            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");
            Voucher_Ma_nt0 = (CodeValueBindingObject)FindResource("Voucher_Ma_nt0");
            
            // NewRow only gives a row with the right columns; the copy of ItemArray below gives it
            // the pre-edit values.
            oldRow = StartUp.dtWithFilter.NewRow();//clone current row meta data for update
            if (StartUp.dtWithFilter.DefaultView.Count > 0)
            {
                data = StartUp.dtWithFilter.DefaultView[0];
                oldRow.ItemArray = data.Row.ItemArray;
            }
            GrdMain.DataContext = data;
            // Sums 25 for each grid row hidden below; the total is then taken off the window
            // height.
            double height = 0;
            // The TenVT row stays visible only when M_DC_THUE_CK is "2" or "3", and the address
            // row only when it is "1" or "3". For example, with "1" the TenVT row is hidden and 25
            // is added.
            if (StartUp.M_DC_THUE_CK != "2" && StartUp.M_DC_THUE_CK != "3")
            {
                tblTenVT.Visibility = Visibility.Collapsed;
                txtTenVT.Visibility = Visibility.Collapsed;
                GrdMain.RowDefinitions[10].Height = new GridLength(0);
                height += 25;
            }
            if (StartUp.M_DC_THUE_CK != "1" && StartUp.M_DC_THUE_CK != "3")
            {
                tbldia_chi.Visibility = Visibility.Collapsed;
                txtDia_chi.Visibility = Visibility.Collapsed;
                GrdMain.RowDefinitions[8].Height = new GridLength(0);
                height += 25;
            }
            // Any value other than "1" hides two rows, 4 and 5, together, so the window shrinks by
            // 50. With M_DC_THUE_CK "1" as well, the total is 75.
            if (StartUp.M_MAU_THUE_CK != "1")
            {
                tblkh_mau_hd.Visibility = Visibility.Collapsed;
                txtkh_mau_hd.Visibility = Visibility.Collapsed;
                GrdMain.RowDefinitions[4].Height = new GridLength(0);
                height += 25;

                tblSo_seri0.Visibility = Visibility.Collapsed;
                txtSo_seri0.Visibility = Visibility.Collapsed;
                GrdMain.RowDefinitions[5].Height = new GridLength(0);
                height += 25;
            }
            this.Height = this.Height - height;
        }
        #region Core

        /// <summary>
        /// Builds the period date, initialises every lookup box, and calls each PreviewLostFocus
        /// handler once with null args, so the name labels and read-only states match the loaded
        /// codes before the user types.
        /// </summary>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            DateChanged();
            txtNam.Focus();

            txtMaVV.SearchInit();
            txtMaVV_PreviewLostFocus(txtMaVV, null);
            txtTK_DU.SearchInit();
            txtTK_DU_PreviewLostFocus(txtTK_DU, null);
            txtTKThueNo.SearchInit();
            txtTKThueNo_PreviewLostFocus(txtTKThueNo, null);
            txtMa_kh.SearchInit();
            txtMa_kh_PreviewLostFocus(txtMa_kh, null);


            string format;
            // Applies the display formats from Sys.Option: one for the _nt totals, one for the
            // other totals, and separate ones for the two prices and the quantity.
            txtt_tt_nt.Format = txtt_thue_nt.Format = txtt_tien_nt.Format = format = Sys.Option.M_IP_TIEN_NT;
            txtt_tt.Format = txtt_thue.Format = txtt_tien.Format = format = Sys.Option.M_IP_TIEN;
            txtGia_nt.Format = Sys.Option.M_IP_GIA_NT;
            txtGia.Format = Sys.Option.M_IP_GIA;
            txtSoLuong.Format = Sys.Option.M_IP_SL;

            // Must run after the row is bound, because it reads txtMa_nt to decide which _nt
            // fields are locked.
            SetReadOnly();
        }

        /// <summary>
        /// Switches the shared edit-mode resource; IsCancel is set to the same value, so the form
        /// counts as cancelled until a save path clears it.
        /// </summary>
        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
            IsCancel = isEditMode;
        }

        /// <summary>
        /// Handler for the OK action. Nothing is written unless IsValid passes; after that, the
        /// work depends on StartUp.currActionTask. Any exception is shown in a message box and the
        /// form stays open.
        /// </summary>
        private void _confirmGridview_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                // Add new or edit 
                if (IsValid())
                {
                    // ngay_ct is always set to the end of the chosen year and month, whatever day
                    // was shown.
                    data["ma_ms"] = data["ma_ms"].ToString().Trim();
                    data["ngay_ct"] = NgayTC.EndOfPeriod(int.Parse(txtNam.Text), int.Parse(txtThang.Text));

                    switch (StartUp.currActionTask)
                    {
                        // In view mode, nothing is saved; the form closes as not cancelled.
                        case ActionTask.View:
                            IsCancel = false;
                            Close();
                            break;

                        case ActionTask.Edit:
                            // A blocking tax-code failure leaves the form open; focus is posted at
                            // Background priority so it lands after the current input handling has
                            // finished.
                            if (!CheckMST())
                            {
                                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                                    { txtma_so_thue.Focus(); }));
                                break;
                            }
                            if(!CheckHDVao())
                                break;

                            // When the currency equals StartupBase.M_MA_NT0, the three _nt totals
                            // are stored as zero.
                            if (txtMa_nt.Text.Trim() == StartupBase.M_MA_NT0)
                            {
                                data["t_tien_nt"] = 0;
                                data["t_thue_nt"] = 0;
                                data["t_tt_nt"] = 0;
                            }
                            data["date"] = DateTime.Now.Date;
                            data["time"] = DateTime.Now.ToString("HH:mm:ss");
                            data["user_id"] = JalroTra.Sys.User.M_User_Id;
                            data["user_name"] = JalroTra.Sys.User.M_User_Name;
                            // Left-pads with spaces to the database column width; for a width of
                            // 12, "123" is stored as nine spaces followed by "123". so_ct then
                            // gets the same padded value.
                            data["so_ct0"] = data["so_ct0"].ToString().Trim().PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_ct0"), ' ');
                            data["so_ct"] = data["so_ct0"];
                            // Locates the record by the key values in oldRow and writes data.Row.
                            // AcceptChanges, a fresh copy into StartUp.dt with the filter cleared,
                            // and rebinding the browse grid keep the grid in step with the saved
                            // row.
                            ListFunc.updateRowInDatabaseByKey(StartUp.sqlTableName, StartUp.SqlTableKey, oldRow, data.Row, StartupBase.SysObj, StartUp.NonUpdateKey);
                            StartUp.dtWithFilter.AcceptChanges();
                            StartUp.dt = StartUp.dtWithFilter.Copy();
                            StartUp.dt.DefaultView.RowFilter = string.Empty;
                            StartUp.oBrowse.frmBrw.oBrowse.DataSource = StartUp.dt.DefaultView;

                            IsChanged = true;
                            IsCancel = false;
                            Close();

                            break;

                        // Add and Copy share one path: a new stt_rec from DataProvider.NewTrans,
                        // creation stamps, then the same checks and padding as Edit.
                        case ActionTask.Add:
                        case ActionTask.Copy:
                            if (!CheckMST())
                            {
                                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                                    { txtma_so_thue.Focus(); }));
                                break;
                            }

                            // If NewTrans returns null or empty, the whole save is skipped, but
                            // the form still closes below as not cancelled.
                            string newStt_rec = DataProvider.NewTrans(StartupBase.SysObj, StartUp.Ma_ct, StartUp.M_WS_ID);
                            if (!string.IsNullOrEmpty(newStt_rec))
                            {
                                data["stt_rec"] = newStt_rec;
                                data["ma_dvcs"] = StartUp.M_ma_dvcs_loc;
                                data["date"] = DateTime.Now.Date;
                                data["time"] = DateTime.Now.ToString("HH:mm:ss");
                                data["date0"] = DateTime.Now.Date;
                                data["time0"] = DateTime.Now.ToString("HH:mm:ss");
                                data["user_name"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"];
                                data["user_name0"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"];
                                // oldRow receives the new stt_rec too, so the key lookup in the
                                // update refers to the new record.
                                oldRow["stt_rec"] = newStt_rec;

                                // CheckHDVao runs after stt_rec is assigned, so the duplicate
                                // check receives the new id.
                                if (!CheckHDVao())
                                    break;

                                if (txtMa_nt.Text.Trim() == StartupBase.M_MA_NT0)
                                {
                                    data["t_tien_nt"] = 0;
                                    data["t_thue_nt"] = 0;
                                    data["t_tt_nt"] = 0;
                                }

                                data["so_ct0"] = data["so_ct0"].ToString().Trim().PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_ct0"), ' ');
                                data["so_ct"] = data["so_ct0"];

                                int nupdate = ListFunc.updateRowInDatabaseByKey(StartUp.sqlTableName, StartUp.SqlTableKey, oldRow, data.Row, StartupBase.SysObj, StartUp.NonUpdateKey);
                                // The grid is refreshed and IsChanged set only when the update
                                // reports at least one affected row.
                                if (nupdate > 0)
                                {
                                    StartUp.dt = StartUp.dtWithFilter.Copy();
                                    StartUp.dt.DefaultView.RowFilter = string.Empty;
                                    StartUp.oBrowse.frmBrw.oBrowse.DataSource = StartUp.dt.DefaultView;

                                    // Finds the new row in the refreshed copy by stt_rec and
                                    // selects it in the browse grid once the grid has processed
                                    // its new DataSource.
                                    DataRow[] drArray = StartUp.dt.Select("stt_rec = '" + newStt_rec + "'");
                                    Dispatcher.BeginInvoke(DispatcherPriority.Background, new System.Action(() =>
                                        {
                                            if (drArray.Length > 0) StartUp.oBrowse.frmBrw.oBrowse.ActiveDataItem = drArray[0];
                                        }));
                                    IsChanged = true;
                                }
                            }
                            IsCancel = false;
                            Close();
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
        /// Restores the view's row-state filter to CurrentRows when the form closes.
        /// </summary>
        private void GLTHUECT30_Closed(object sender, EventArgs e)
        {
            if (StartUp.dtWithFilter != null)
                StartUp.dtWithFilter.DefaultView.RowStateFilter = DataViewRowState.CurrentRows;
        }


        #endregion

        #region Validate and Mess*/

        /// <summary>
        /// Runs the checks in a fixed order and stops at the first failure. That failure shows its
        /// numbered message, moves focus to the offending control and returns false. Only the year
        /// check returns early; the others fall through to the final return.
        /// </summary>
        private bool IsValid()
        {
            bool valid = true;
            // A year is accepted only when it is strictly between 1900 and 2079.
            if (txtNam.Text == "" || int.Parse(txtNam.Text) <= 1900 || int.Parse(txtNam.Text) >= 2079)
            {
                valid = false;
                ExMessageBox.Show(2968, "Chưa nhập ngày lập chứng từ!", MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);
                txtNam.Focus();

                return valid;
            }
            else if (!(txtNgay_ct0).IsValueValid)
            {
                valid = false;
                ExMessageBox.Show(2935, "Ngày hóa đơn không hợp lệ!", MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);
                txtNgay_ct0.Focus();
            }
            else if (string.IsNullOrEmpty(txtSo_ct0.Text.Trim()))
            {
                valid = false;
                ExMessageBox.Show(2945, "Chưa vào số hóa đơn!", MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);
                txtSo_ct0.Focus();
            }
            else if (!txtTKThueNo.CheckLostFocus())
            {
                valid = false;
                ExMessageBox.Show(2950, "Tài khoản thuế không hợp lệ!", MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);
                txtTKThueNo.IsFocus = true;
            }
            else if (!txtTK_DU.CheckLostFocus())
            {
                valid = false;
                ExMessageBox.Show(2955, "Tài khoản đối ứng không hợp lệ!", MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);
                txtTK_DU.IsFocus = true;
            }
            else if (!txtMaMS.CheckLostFocus())
            {
                valid = false;
                ExMessageBox.Show(2960, "Nhóm không hợp lệ!", MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);
                txtMaMS.IsFocus = true;
            }
            else if (!txtMa_kh.CheckLostFocus())
            {
                valid = false;
                ExMessageBox.Show(2965, "Mã khách không hợp lệ!", MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);
                txtMa_kh.IsFocus = true;
            }
            else if (!txtMaVV.CheckLostFocus())
            {
                valid = false;
                ExMessageBox.Show(2970, "Mã dự án không hợp lệ!", MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);
                txtMaVV.IsFocus = true;
            }
            return valid;
        }

        /// <summary>
        /// Runs only when the customer code changed. It copies ten_kh, ma_so_thue and dia_chi from
        /// the looked-up row into the bound row. A blank code reopens the name and tax-code boxes;
        /// the tax-code box is locked only when both the code and the looked-up ma_so_thue are
        /// non-empty.
        /// </summary>
        private void txtMa_kh_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtMa_kh.IsDataChanged)
            {
                if (!string.IsNullOrEmpty(txtMa_kh.Text.Trim()) && txtMa_kh.RowResult != null)
                {
                    data["ten_kh"] = txtMa_kh.RowResult["ten_kh"].ToString().Trim();
                    data["ma_so_thue"] = txtMa_kh.RowResult["ma_so_thue"].ToString().Trim();
                    data["dia_chi"] = txtMa_kh.RowResult["dia_chi"].ToString().Trim();
                }
                if (string.IsNullOrEmpty(txtMa_kh.Text.Trim()))
                    txtTen_kh.IsReadOnly = txtma_so_thue.IsReadOnly = false;
                if (txtMa_kh.RowResult == null)
                    return;
                if (string.IsNullOrEmpty(txtMa_kh.RowResult["ma_so_thue"].ToString().Trim())
                    || string.IsNullOrEmpty(txtMa_kh.Text.Trim()))
                    txtma_so_thue.IsReadOnly = false;
                else
                    txtma_so_thue.IsReadOnly = true;
            }
        }

        /// <summary>
        /// Kiểm tra Mã số thuế
        /// </summary>
        /// <returns></returns>
        private bool CheckMST()
        {
            // M_MST_CHECK "0" turns the check off, and a blank tax code always passes. On a bad
            // checksum, a warning is shown, but only "2" makes the method return false; any other
            // value lets the save go on.
            if (!StartUp.M_MST_CHECK.Equals("0") && !string.IsNullOrEmpty(txtma_so_thue.Text.Trim()))
            {
                if (!SysFunc.CheckSumMaSoThue(txtma_so_thue.Text.Trim()))
                {
                    ExMessageBox.Show(2975, "Mã số thuế không hợp lệ!", MessageBoxButton.OK,
                        MessageBoxImage.Asterisk);
                    if (StartUp.M_MST_CHECK.Equals("2"))
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Checks for an existing invoice with the same number, series, date and tax code.
        /// M_CHK_HD_VAO "0" skips the check, "2" blocks the save, and any other value only warns.
        /// The " không lưu được" suffix is added to the message only in the blocking case.
        /// </summary>
        private bool CheckHDVao()
        {
            if (StartUp.M_CHK_HD_VAO.Equals("0"))
                return true;
            string sttRec = "";
            string soHoaDon = "";
            string seriHoaDon = "";
            string ngayHoaDon = string.Empty;
            string maSoThue = "";

            sttRec = data["stt_rec"].ToString();
            soHoaDon = data["so_ct0"].ToString().Trim();
            seriHoaDon = data["so_seri0"].ToString().Trim();
            if (data["ngay_ct0"] != DBNull.Value)
            {
                DateTime date = Convert.ToDateTime(data["ngay_ct0"].ToString().Trim()).Date;
                // Formats the invoice date as a short date, pads or cuts it to 10 characters and
                // trims it, so the lookup and the message use the same text.
                ngayHoaDon = date.ToShortDateString().PadRight(10).Substring(0, 10).Trim();
            }
            maSoThue = data["ma_so_thue"].ToString().Trim();
            if (StartUp.CheckExistHDVao(sttRec, soHoaDon, seriHoaDon, ngayHoaDon, maSoThue))
            {
                ExMessageBox.Show(2980, string.Format("Hoá đơn số [{0}], ký hiệu [{1}], ngày [{2}], MST [{3}] đã tồn tại[{4}]!",
                    soHoaDon, seriHoaDon, ngayHoaDon, maSoThue, StartUp.M_CHK_HD_VAO.Equals("2") ? ", không lưu được" : ""), MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);
                if (StartUp.M_CHK_HD_VAO.Equals("2"))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Fills t_thue_nt from t_tien_nt when it is zero. Unlike the other fields, t_thue is
        /// recalculated from it on every call whenever the currency differs from
        /// StartupBase.M_MA_NT0. Example: t_tien_nt 200 at thue_suat 10 gives t_thue_nt 20, and at
        /// nRate 25000, t_thue 500000 and t_tt_nt 220.
        /// </summary>
        private void txtt_thue_nt_LostFocus(object sender, RoutedEventArgs e)
        {
            decimal t_tien_nt = 0, t_thue_nt = 0, t_tien = 0, t_thue = 0, thue_suat = 0;

            t_tien_nt = Sys.Data.ToDec(data["t_tien_nt"]);
            t_thue_nt = Sys.Data.ToDec(data["t_thue_nt"]);

            t_tien = Sys.Data.ToDec(data["t_tien"]);
            t_thue = Sys.Data.ToDec(data["t_thue"]);
            thue_suat = Sys.Data.ToDec(data["thue_suat"]);

            if (t_thue_nt == 0)
                t_thue_nt = SysFunc.Round(t_tien_nt * thue_suat / 100, StartUp.M_ROUND_NT);
            if (txtMa_nt.Text.Trim() != StartupBase.M_MA_NT0) t_thue = SysFunc.Round(t_thue_nt * txtTy_gia.nRate, StartUp.M_ROUND);

            data["t_thue_nt"] = t_thue_nt;
            data["t_tt_nt"] = t_tien_nt + t_thue_nt;
            data["t_thue"] = t_thue;
            data["t_tt"] = t_tien + t_thue;
        }

        /// <summary>
        /// Derives t_thue from t_tien only when t_thue is zero, then always recomputes t_tt as
        /// t_tien + t_thue.
        /// </summary>
        private void txtt_thue_LostFocus(object sender, RoutedEventArgs e)
        {
            decimal t_tien = 0, t_thue = 0, thue_suat = 0;

            t_tien = Sys.Data.ToDec(data["t_tien"]);
            t_thue = Sys.Data.ToDec(data["t_thue"]);
            thue_suat = Sys.Data.ToDec(data["thue_suat"]);

            if (t_thue == 0)
            {
                t_thue = SysFunc.Round(t_tien * thue_suat / 100, StartUp.M_ROUND);
                data["t_thue"] = t_thue;
            }

            data["t_tt"] = t_tien + t_thue;
        }

        /// <summary>
        /// When t_tien is zero, so_luong*gia is treated as including thue_suat percent and the base
        /// is backed out. Example: 10 × 110 at 10 percent gives 1100*100/110 = 1000, then t_thue
        /// 100 and t_tt 1100. The first Round only tests for a non-zero product.
        /// </summary>
        private void txtt_tien_LostFocus(object sender, RoutedEventArgs e)
        {
            decimal t_tien_nt = 0, t_tien = 0, t_thue = 0, gia = 0, so_luong = 0, thue_suat = 0;

            t_tien_nt = Sys.Data.ToDec(data["t_tien_nt"]);
            t_tien = Sys.Data.ToDec(data["t_tien"]);
            t_thue = Sys.Data.ToDec(data["t_thue"]);
            gia = Sys.Data.ToDec(data["gia"]);
            so_luong = Sys.Data.ToDec(data["so_luong"]);
            thue_suat = Sys.Data.ToDec(data["thue_suat"]);

            if (t_tien == 0)
            {
                t_tien = SysFunc.Round(so_luong * gia, StartUp.M_ROUND);
                if (t_tien != 0)
                {
                    t_tien = SysFunc.Round(so_luong * gia * 100 / (100 + thue_suat), StartUp.M_ROUND);
                    data["t_tien"] = t_tien;
                }
            }
            if (t_thue == 0)
            {
                t_thue = SysFunc.Round(t_tien * thue_suat / 100, StartUp.M_ROUND);
                if (t_thue != 0)
                    data["t_thue"] = t_thue;
            }
            data["t_tt"] = t_tien + t_thue;
        }

        /// <summary>
        /// t_thue_nt is derived from the t_tien_nt value as it stood on entry, before t_tien_nt may
        /// itself be filled from gia_nt below. The local-side fields are filled only when the
        /// currency differs from StartupBase.M_MA_NT0. All six fields are written back on every
        /// call, even when unchanged.
        /// </summary>
        private void txtt_tien_nt_LostFocus(object sender, RoutedEventArgs e)
        {
            decimal t_tien_nt = 0, t_thue_nt = 0, t_tien = 0, t_thue = 0, thue_suat = 0;
            decimal gia_nt = Sys.Data.ToDec(data["gia_nt"]);
            decimal so_luong = Sys.Data.ToDec(data["so_luong"]);

            t_tien_nt = Sys.Data.ToDec(data["t_tien_nt"]);
            t_thue_nt = Sys.Data.ToDec(data["t_thue_nt"]);

            t_tien = Sys.Data.ToDec(data["t_tien"]);
            t_thue = Sys.Data.ToDec(data["t_thue"]);
            thue_suat = Sys.Data.ToDec(data["thue_suat"]);

            if (t_thue_nt == 0)
                t_thue_nt = SysFunc.Round(t_tien_nt * thue_suat / 100, StartUp.M_ROUND_NT);
            if (txtMa_nt.Text.Trim() != StartupBase.M_MA_NT0)
            {
                if (t_tien_nt == 0) t_tien_nt = SysFunc.Round(so_luong * gia_nt * 100 / (100 + thue_suat), StartUp.M_ROUND_NT);
                if (t_tien == 0) t_tien = SysFunc.Round(t_tien_nt * txtTy_gia.nRate, StartUp.M_ROUND);
                if (t_thue == 0) t_thue = SysFunc.Round(t_thue_nt * txtTy_gia.nRate, StartUp.M_ROUND);
            }

            data["t_tien_nt"] = t_tien_nt;
            data["t_tien"] = t_tien;
            data["t_thue_nt"] = t_thue_nt;
            data["t_tt_nt"] = t_tien_nt + t_thue_nt;
            data["t_thue"] = t_thue;
            data["t_tt"] = t_tien + t_thue;
        }

        /// <summary>
        /// A null sender forces both tax fields to be recalculated even when they are non-zero;
        /// txtma_thue_PreviewLostKeyboardFocus calls it this way. Zero results leave the stored
        /// fields untouched.
        /// </summary>
        private void txtThue_suat_LostFocus(object sender, RoutedEventArgs e)
        {
            decimal t_tien_nt = 0, t_thue_nt = 0, t_tien = 0, t_thue = 0, thue_suat = 0;

            t_tien_nt = Sys.Data.ToDec(data["t_tien_nt"]);
            t_thue_nt = Sys.Data.ToDec(data["t_thue_nt"]);

            t_tien = Sys.Data.ToDec(data["t_tien"]);
            t_thue = Sys.Data.ToDec(data["t_thue"]);
            thue_suat = Sys.Data.ToDec(data["thue_suat"]);

            if (t_thue_nt == 0 || sender == null)
            {
                t_thue_nt = SysFunc.Round(t_tien_nt * thue_suat / 100, StartUp.M_ROUND_NT);
                if (t_thue_nt != 0)
                    data["t_thue_nt"] = t_thue_nt;
            }
            if (t_thue == 0 || sender == null)
            {
                t_thue = SysFunc.Round(t_tien * thue_suat / 100, StartUp.M_ROUND);
                if (t_thue != 0)
                    data["t_thue"] = t_thue;
            }
            data["t_tt"] = t_tien + t_thue;
        }

        /// <summary>
        /// Shows ten_vv when StartUp.M_LAN is "V" and ten_vv2 otherwise, and clears the label when
        /// there is no lookup row. The two account handlers below follow the same rule with ten_tk
        /// and ten_tk2.
        /// </summary>
        private void txtMaVV_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtMaVV.RowResult != null)
            {
                if (StartUp.M_LAN == "V")
                    tblTen_VV.Text = txtMaVV.RowResult["ten_vv"].ToString();
                else
                    tblTen_VV.Text = txtMaVV.RowResult["ten_vv2"].ToString();
            }

            else
                tblTen_VV.Text = "";
        }

        private void txtTKThueNo_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtTKThueNo.RowResult != null)
            {
                if (StartUp.M_LAN == "V")
                    tblTen_TK_Thue_No.Text = txtTKThueNo.RowResult["ten_tk"].ToString();
                else
                    tblTen_TK_Thue_No.Text = txtTKThueNo.RowResult["ten_tk2"].ToString();

            }

            else
                tblTen_TK_Thue_No.Text = "";
        }

        private void txtTK_DU_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtTK_DU.RowResult != null)
            { if (StartUp.M_LAN == "V")
                tblTen_TK_DU.Text = txtTK_DU.RowResult["ten_tk"].ToString();
            else
                tblTen_TK_DU.Text = txtTK_DU.RowResult["ten_tk2"].ToString();
            }

            else
                tblTen_TK_DU.Text = "";
        }
        /// <summary>
        /// Selects the whole number on focus, so typing replaces the value instead of appending to
        /// it.
        /// </summary>
        private void txtGotFocus(object sender, RoutedEventArgs e)
        {
            (sender as NumericTextBox).SelectAll();
        }

        /// <summary>
        /// The tax rate is copied from the lookup row on every focus loss. Amounts are recalculated
        /// only when the tax code actually changed, and the null sender forces recalculation even
        /// of non-zero tax fields.
        /// </summary>
        private void txtma_thue_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtma_thue.RowResult != null)
                txtThue_suat.Value = txtma_thue.RowResult["thue_suat"];
            if (!txtma_thue.IsDataChanged)
                return;
            txtThue_suat_LostFocus(null, null);
        }
        #endregion

        /// <summary>
        /// Each change to a period field recomputes the displayed ngay_ct.
        /// </summary>
        private void txt_LostFocus(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            DateChanged();
        }

        /// <summary>
        /// Returns silently when the month is outside 1 to 12 or the year is below 1900. Otherwise
        /// it shows the end of the period, formatted in the current culture and cut to its first 10
        /// characters. Any exception is swallowed, and the previous text stays.
        /// </summary>
        private void DateChanged()
        {
            DataTable table = this.DataContext as DataTable;
            int thang = (int)(txtThang.nValue), nam = (int)(txtNam.nValue);
            if (thang <= 0 || thang > 12 || nam < 1900)
            {
                return;
            }
            try
            {
                DateTime batdau = NgayTC.StartOfPeriod(nam, thang);
                DateTime ketthuc = NgayTC.EndOfPeriod(nam, thang);
                txtNgay_ct.Text = ketthuc.ToString(System.Threading.Thread.CurrentThread.CurrentCulture).Substring(0, 10);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shows dien_giai whatever StartUp.M_LAN is, or clears the label when there is no lookup
        /// row; txtMa_hd_PreviewLostFocus works the same way.
        /// </summary>
        private void txtMa_hdm_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtMa_hdm.RowResult != null)
            {
                if (StartUp.M_LAN == "V")
                    tblTen_hdm.Text = txtMa_hdm.RowResult["dien_giai"].ToString();
                else
                    tblTen_hdm.Text = txtMa_hdm.RowResult["dien_giai"].ToString();
            }

            else
                tblTen_hdm.Text = "";
        }

        private void txtMa_hd_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtMa_hd.RowResult != null)
            {
                if (StartUp.M_LAN == "V")
                    tblTen_hd.Text = txtMa_hd.RowResult["dien_giai"].ToString();
                else
                    tblTen_hd.Text = txtMa_hd.RowResult["dien_giai"].ToString();
            }

            else
                tblTen_hd.Text = "";
        }

        private void txtTy_gia_GotFocus(object sender, RoutedEventArgs e)
        {
            txtTy_gia.SelectAll();
        }

        /// <summary>
        /// When the currency equals StartupBase.M_MA_NT0 the rate has no effect and nothing is
        /// recalculated; otherwise txtt_tien_nt_LostFocus is rerun with the new rate.
        /// </summary>
        private void txtTy_gia_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtMa_nt.Text.Trim() == JalroTra.StartupBase.M_MA_NT0)
                return;
            txtt_tien_nt_LostFocus(null, null);
        }

        /// <summary>
        /// Xử lý khi đổi mã ngoại tệ.
        /// </summary>
        private void txtMa_nt_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Acts only in edit mode and only when the currency code actually changed.
            if (Voucher_Ma_nt0 == null || !FormInEditMode.IsEditMode || !txtMa_nt.IsDataChanged)
                return;

            Voucher_Ma_nt0.Text = txtMa_nt.Text;
            // The flag is true only when the trimmed code equals StartupBase.M_MA_NT0; SetReadOnly
            // and the branch below both depend on it.
            Voucher_Ma_nt0.Value = txtMa_nt.Text.Trim().Equals(StartupBase.M_MA_NT0);
            SetReadOnly();
            if (txtMa_nt.RowResult != null)
            {
                data["loai_tg"] = txtMa_nt.RowResult["loai_tg"];
                // For a matching code, the _nt totals are zeroed and ty_giaf is set to 1.
                // Otherwise a rate is fetched for the invoice date, and only when that date is
                // set.
                if (Voucher_Ma_nt0.Value)
                {
                    data["t_tien_nt"] = 0;
                    data["t_thue_nt"] = 0;
                    data["t_tt_nt"] = 0;
                    data["ty_giaf"] = 1;
                }
                else
                {
                    if (txtNgay_ct0.Value != null)
                        data["ty_giaf"] = StartUp.GetRates(txtMa_nt.Text.Trim(), Convert.ToDateTime(txtNgay_ct0.Value).Date);
                }
            }
            // Fills the local totals afterwards, for any that are still zero.
            Ty_gia_ValueChanged();
        }

        /// <summary>
        /// Gán các trường nhập liệu có thể enable, disable.
        /// </summary>
        private void SetReadOnly()
        {
            // A code equal to StartupBase.M_MA_NT0 makes the rate, gia_nt and the two _nt total
            // boxes read-only and takes them out of the tab order; any other code unlocks them.
            bool status = txtMa_nt.Text.Trim().Equals(StartupBase.M_MA_NT0);
            txtTy_gia.IsReadOnly = status;

            txtGia_nt.IsReadOnly = status;
            txtt_tien_nt.IsReadOnly = status;
            txtt_thue_nt.IsReadOnly = status;

            txtTy_gia.IsTabStop = !status;
            txtGia_nt.IsTabStop = !status;
            txtt_tien_nt.IsTabStop = !status;
            txtt_thue_nt.IsTabStop = !status;
        }

        /// <summary>
        /// Tính toán lại tiền quy đổi sang VND.
        /// </summary>
        private void Ty_gia_ValueChanged()
        {
            // Converts t_tien_nt and t_thue_nt with ty_gia, but only into fields that are still
            // zero. Example: t_tien_nt 100 at ty_gia 23000 gives t_tien 2300000 before rounding.
            decimal t_tien = 0, t_thue = 0, t_tien_nt = 0, t_thue_nt = 0, ty_gia = 0;
            t_tien_nt = Sys.Data.ToDec(data["t_tien_nt"]);
            t_tien = Sys.Data.ToDec(data["t_tien"]);

            t_thue_nt = Sys.Data.ToDec(data["t_thue_nt"]);
            t_thue = Sys.Data.ToDec(data["t_thue"]);

            ty_gia = Sys.Data.ToDec(data["ty_gia"]);
            if (t_tien == 0)
            {
                t_tien = SysFunc.Round(t_tien_nt * ty_gia, StartUp.M_ROUND);
                data["t_tien"] = t_tien;
            }
            if (t_thue == 0)
            {
                t_thue = SysFunc.Round(t_thue_nt * ty_gia, StartUp.M_ROUND);
                data["t_thue"] = t_thue;
            }
        }

        /// <summary>
        /// When gia is zero, it is derived as ty_gia*gia_nt, and txtGia_LostFocus then fills the
        /// local amounts from it. After that, t_tien_nt and t_thue_nt are filled in the same
        /// tax-inclusive way as in txtt_tien_LostFocus. No total is written.
        /// </summary>
        private void txtGia_nt_LostFocus(object sender, RoutedEventArgs e)
        {
            decimal t_tien_nt = 0, t_thue_nt = 0, gia_nt = 0, gia = 0, so_luong = 0, thue_suat = 0, ty_gia = 0;

            t_tien_nt = Sys.Data.ToDec(data["t_tien_nt"]);
            t_thue_nt = Sys.Data.ToDec(data["t_thue_nt"]);
            gia_nt = Sys.Data.ToDec(data["gia_nt"]);
            gia = Sys.Data.ToDec(data["gia"]);
            so_luong = Sys.Data.ToDec(data["so_luong"]);
            thue_suat = Sys.Data.ToDec(data["thue_suat"]);
            ty_gia = Sys.Data.ToDec(data["ty_gia"]);
            if (gia == 0)
            {
                gia = SysFunc.Round(ty_gia * gia_nt, StartUp.M_ROUND_GIA);
                data["gia"] = gia;
                txtGia_LostFocus(null, null);
            }

            if (t_tien_nt == 0)
            {
                t_tien_nt = SysFunc.Round(so_luong * gia_nt, StartUp.M_ROUND_NT);
                if (t_tien_nt != 0)
                {
                    t_tien_nt = SysFunc.Round(so_luong * gia_nt * 100 / (100 + thue_suat), StartUp.M_ROUND_NT);
                    data["t_tien_nt"] = t_tien_nt;
                }
            }
            if (t_thue_nt == 0)
            {
                t_thue_nt = SysFunc.Round(t_tien_nt * thue_suat / 100, StartUp.M_ROUND_NT);
                if (t_thue_nt != 0)
                    data["t_thue_nt"] = t_thue_nt;
            }
        }

        /// <summary>
        /// Fills gia from gia_nt and ty_gia when gia is zero, then t_tien and t_thue in the same
        /// way as txtt_tien_LostFocus, but without updating t_tt.
        /// </summary>
        private void txtGia_LostFocus(object sender, RoutedEventArgs e)
        {
            decimal t_tien = 0, t_thue = 0, gia_nt = 0, gia = 0, so_luong = 0, thue_suat = 0, ty_gia = 0;

            t_tien = Sys.Data.ToDec(data["t_tien"]);
            t_thue = Sys.Data.ToDec(data["t_thue"]);
            gia_nt = Sys.Data.ToDec(data["gia_nt"]);
            gia = Sys.Data.ToDec(data["gia"]);
            so_luong = Sys.Data.ToDec(data["so_luong"]);
            thue_suat = Sys.Data.ToDec(data["thue_suat"]);
            ty_gia = Sys.Data.ToDec(data["ty_gia"]);
            if (gia == 0)
            {
                gia = SysFunc.Round(ty_gia * gia_nt, StartUp.M_ROUND_GIA);
                data["gia"] = gia;
            }

            if (t_tien == 0)
            {
                t_tien = SysFunc.Round(so_luong * gia, StartUp.M_ROUND);
                if (t_tien != 0)
                {
                    t_tien = SysFunc.Round(so_luong * gia * 100 / (100 + thue_suat), StartUp.M_ROUND);
                    data["t_tien"] = t_tien;
                }
            }
            if (t_thue == 0)
            {
                t_thue = SysFunc.Round(t_tien * thue_suat / 100, StartUp.M_ROUND);
                if (t_thue != 0)
                    data["t_thue"] = t_thue;
            }
        }

        /// <summary>
        /// Fills whichever of the four amount fields are still zero from the quantity and both
        /// prices, backing out thue_suat as in txtt_tien_LostFocus. The tax fields use the amounts
        /// computed just above, so with so_luong 10, gia 110 and thue_suat 10, a zero t_tien
        /// becomes 1000 and a zero t_thue 100.
        /// </summary>
        private void txtSoLuong_LostFocus(object sender, RoutedEventArgs e)
        {
            decimal t_tien_nt = 0, t_tien = 0, t_thue_nt = 0, t_thue = 0, gia_nt = 0, gia = 0, so_luong = 0, thue_suat = 0;

            t_tien_nt = Sys.Data.ToDec(data["t_tien_nt"]);
            t_tien = Sys.Data.ToDec(data["t_tien"]);
            t_thue_nt = Sys.Data.ToDec(data["t_thue_nt"]);
            t_thue = Sys.Data.ToDec(data["t_thue"]);
            gia_nt = Sys.Data.ToDec(data["gia_nt"]);
            gia = Sys.Data.ToDec(data["gia"]);
            so_luong = Sys.Data.ToDec(data["so_luong"]);
            thue_suat = Sys.Data.ToDec(data["thue_suat"]);

            if (t_tien_nt == 0)
            {
                t_tien_nt = SysFunc.Round(so_luong * gia_nt, StartUp.M_ROUND);
                if (t_tien_nt != 0)
                {
                    t_tien_nt = SysFunc.Round(so_luong * gia_nt * 100 / (100 + thue_suat), StartUp.M_ROUND_NT);
                    data["t_tien_nt"] = t_tien_nt;
                }
            }

            if (t_tien == 0)
            {
                t_tien = SysFunc.Round(so_luong * gia, StartUp.M_ROUND);
                if (t_tien != 0)
                {
                    t_tien = SysFunc.Round(so_luong * gia * 100 / (100 + thue_suat), StartUp.M_ROUND);
                    data["t_tien"] = t_tien;
                }
            }
            if (t_thue_nt == 0)
            {
                t_thue_nt = SysFunc.Round(t_tien_nt * thue_suat / 100, StartUp.M_ROUND);
                if (t_thue_nt != 0)
                    data["t_thue_nt"] = t_thue_nt;
            }
            if (t_thue == 0)
            {
                t_thue = SysFunc.Round(t_tien * thue_suat / 100, StartUp.M_ROUND);
                if (t_thue != 0)
                    data["t_thue"] = t_thue;
            }
        }

    }

}
