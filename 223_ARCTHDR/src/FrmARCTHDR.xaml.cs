using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using JalroTra;
using SmDefine;
using SmErrorLib;
using SmVoucherLib;

namespace ARCTHDR
{
    /// <summary>
    /// Voucher window of the sales returns, after the AR voucher windows (058 FrmARCTHDS, 405
    /// FrmArcthd1): the header of the current voucher (DsTrans table 0) and its lines (table 1),
    /// the toolbar's new, edit, save, cancel, delete, list and move actions, and "Chọn hóa đơn",
    /// which takes the returned lines from sales invoices (FrmARCTHDRHdb, FrmView).
    /// </summary>
    public partial class FrmARCTHDR : FormTrans
    {
        /// <summary>
        /// Edit-mode flag of the window, read by the part's converters (BindingReadonly).
        /// </summary>
        public static CodeValueBindingObject IsInEditMode;
        /// <summary>
        /// Index in the header table of the voucher shown; row 0 is the empty placeholder.
        /// </summary>
        public static int iRow;
        private int iRow_old = 0;
        private DataSet DsVitual;

        public FrmARCTHDR()
        {
            InitializeComponent();
            C_QS = txtMa_qs;
            C_NgayHT = txtNgay_ct;
            C_So_ct = txtSo_ct;
            C_Ma_nt = txtMa_nt;
        }

        private void FormMain_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                IsInEditMode = (CodeValueBindingObject)FormMain.FindResource("IsInEditMode");
                var b = new Binding("Value");
                b.Source = IsInEditMode;
                b.Mode = BindingMode.TwoWay;
                SetBinding(FormTrans.IsEditModeProperty, b);
                // The voucher's m_ong_ba setting, read by BindingReadonly's ong_ba rule.
                ((CodeValueBindingObject)FormMain.FindResource("M_Ong_ba")).Value = StartUpTrans.M_ong_ba.Trim().Equals("1");

                // The window opens on the last voucher loaded.
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 1)
                    iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
                else
                    iRow = 0;
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                {
                    StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                    LoadData();
                }
                SetFocusToolbar();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void LoadData()
        {
            GrdLayout00.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
            GrdCt.DataSource = StartUpTrans.DsTrans.Tables[1].DefaultView;
            txtStatus.ItemsSource = StartUpTrans.tbStatus.DefaultView;
        }

        private static DataRowView CurrentPh
        {
            get { return StartUpTrans.DsTrans.Tables[0].DefaultView[0]; }
        }

        private static void SetValue(DataRow row, string column, object value)
        {
            if (row.Table.Columns.Contains(column))
                row[column] = value;
        }

        private static void SetValue(DataRowView row, string column, object value)
        {
            if (row.DataView.Table.Columns.Contains(column))
                row[column] = value;
        }

        private static decimal ToDecimal(object value)
        {
            decimal d;
            return value != null && decimal.TryParse(value.ToString(), out d) ? d : 0;
        }

        #region Move
        private void V_Truoc()
        {
            if (iRow > 1)
            {
                iRow--;
                StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
            }
        }

        private void V_Sau()
        {
            if (iRow < StartUpTrans.DsTrans.Tables[0].Rows.Count - 1)
            {
                iRow++;
                StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
            }
        }

        private void V_Dau()
        {
            iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count >= 2 ? 1 : 0;
            StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
        }

        private void V_Cuoi()
        {
            iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
            StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
        }

        /// <summary>
        /// The list of the loaded vouchers (browse fields 1 and 2 of the command); the voucher
        /// picked there is shown.
        /// </summary>
        private void V_Xem()
        {
            FormTrans.currActionTask = ActionTask.View;
            DataTable dtViewTmp = StartUpTrans.DsTrans.Tables[0].Copy();
            // Row 0 is the placeholder, left out of the list.
            dtViewTmp.Rows.RemoveAt(0);
            FormView view = new FormView(StartupBase.SysObj, dtViewTmp.DefaultView, StartUpTrans.DsTrans.Tables[1].DefaultView, StartUp.stringBrowse1, StartUp.stringBrowse2, "stt_rec");
            view.frmBrw.Title = StartUp.M_Tilte;
            view.ListFieldSum = "t_tt_nt;t_tt";
            view.frmBrw.LanguageID = "ARCTHDR_6";
            view.ShowDialog();
            if (view.DataGrid.ActiveRecord is DataRecord)
            {
                int record = ((DataRecord)view.DataGrid.ActiveRecord).DataItemIndex;
                if (record > -1)
                {
                    string mRec = (view.DataGrid.DataSource as DataView)[record]["stt_rec"].ToString();
                    iRow = record + 1;
                    StartUp.DataFilter(mRec);
                }
            }
        }
        #endregion

        #region New, edit, cancel, delete
        private void V_Moi()
        {
            try
            {
                string newGuid = DataProvider.NewTrans(StartupBase.SysObj, StartUpTrans.Ma_ct, StartUpTrans.Ws_Id);
                if (String.IsNullOrEmpty(newGuid)) return;
                FormTrans.currActionTask = ActionTask.Add;

                DataRow dr = StartUpTrans.DsTrans.Tables[0].NewRow();
                dr["stt_rec"] = newGuid;
                dr["ma_ct"] = StartUpTrans.Ma_ct;
                DateTime ngay_ct = LorlaNor.SysFunc.CheckValidNgayKs(StartupBase.SysObj, txtNgay_ct.dValue) ? txtNgay_ct.dValue.Date : DateTime.Now.Date;
                dr["ngay_ct"] = ngay_ct;
                SetValue(dr, "ngay_lct", ngay_ct);
                string ma_qs = GetDMQS(StartupBase.SysObj, StartUpTrans.Ma_ct, ngay_ct, StartUpTrans.M_User_Id);
                dr["ma_qs"] = ma_qs;
                dr["so_ct"] = ma_qs == "" ? "" : GetNewSoct(StartupBase.SysObj, ma_qs);
                string ma_nt = StartUpTrans.DmctInfo["ma_nt"].ToString().Trim();
                if (ma_nt == "") ma_nt = StartUpTrans.M_ma_nt0;
                dr["ma_nt"] = ma_nt;
                dr["ty_gia"] = ma_nt.Equals(StartUpTrans.M_ma_nt0.Trim()) ? 1 : StartUp.GetRates(ma_nt, ngay_ct);
                dr["status"] = StartUpTrans.DmctInfo["ma_post"];
                dr["ma_dvcs"] = StartupBase.SysObj.M_ma_dvcs;
                foreach (string t in new[] { "t_tien_nt2", "t_tien2", "t_thue_nt", "t_thue", "t_tt_nt", "t_tt" })
                    SetValue(dr, t, 0);

                DataRow dr1 = StartUpTrans.DsTrans.Tables[1].NewRow();
                dr1["stt_rec"] = newGuid;
                dr1["stt_rec0"] = string.Format(StartupBase.SysObj.GetSysVar("M_FORMAT_stt_rec0").ToString(), 1);
                dr1["ma_ct"] = StartUpTrans.Ma_ct;
                dr1["ngay_ct"] = ngay_ct;
                foreach (string t in new[] { "so_luong", "gia_nt2", "tien_nt2", "gia2", "tien2", "thue_suati", "thue_nt", "thue" })
                    SetValue(dr1, t, 0);

                StartUpTrans.DsTrans.Tables[0].Rows.Add(dr);
                StartUpTrans.DsTrans.Tables[1].Rows.Add(dr1);
                StartUp.DataFilter(newGuid);
                iRow_old = iRow;
                iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
                IsInEditMode.Value = true;
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { txtMa_kh.IsFocus = true; }));
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void V_Sua()
        {
            if (StartUpTrans.DsTrans.Tables[0].DefaultView.Count == 0 || CurrentPh["stt_rec"].ToString().Trim() == "")
            {
                ExMessageBox.Show(230, StartupBase.SysObj, "Không có dữ liệu!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            FormTrans.currActionTask = ActionTask.Edit;
            // Snapshot of the voucher, put back by Cancel.
            DsVitual = new DataSet();
            DsVitual.Tables.Add(StartUpTrans.DsTrans.Tables[0].DefaultView.ToTable());
            DsVitual.Tables.Add(StartUpTrans.DsTrans.Tables[1].DefaultView.ToTable());
            IsInEditMode.Value = true;
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { txtMa_kh.IsFocus = true; }));
        }

        private void RemoveLines(string stt_rec)
        {
            foreach (DataRow dr in StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + stt_rec + "'"))
                StartUpTrans.DsTrans.Tables[1].Rows.Remove(dr);
        }

        private void V_Huy()
        {
            GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
            IsInEditMode.Value = false;
            string stt_rec = CurrentPh["stt_rec"].ToString();
            switch (FormTrans.currActionTask)
            {
                case ActionTask.Edit:
                    RemoveLines(stt_rec);
                    StartUpTrans.DsTrans.Tables[0].Rows[iRow].ItemArray = DsVitual.Tables[0].Rows[0].ItemArray;
                    StartUpTrans.DsTrans.Tables[1].Merge(DsVitual.Tables[1]);
                    StartUpTrans.DsTrans.AcceptChanges();
                    break;
                case ActionTask.Add:
                    // The new voucher was never saved: it only leaves the loaded set.
                    RemoveLines(stt_rec);
                    StartUpTrans.DsTrans.Tables[0].Rows.RemoveAt(iRow);
                    iRow = iRow_old < StartUpTrans.DsTrans.Tables[0].Rows.Count ? iRow_old : StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
                    StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                    break;
            }
            FormTrans.currActionTask = ActionTask.None;
        }

        private void V_Xoa()
        {
            string stt_rec = CurrentPh["stt_rec"].ToString().Trim();
            if (string.IsNullOrEmpty(stt_rec)) return;
            try
            {
                StartUp.DeleteVoucher(stt_rec);
                RemoveLines(stt_rec);
                StartUpTrans.DsTrans.Tables[0].Rows.RemoveAt(iRow);
                // The deleted voucher was the last one: the previous one is shown.
                iRow = iRow > StartUpTrans.DsTrans.Tables[0].Rows.Count - 1 ? iRow - 1 : iRow;
                StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            FormTrans.currActionTask = ActionTask.None;
        }
        #endregion

        #region Save
        private void V_Nhan()
        {
            try
            {
                GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
                DataRowView ph = CurrentPh;
                if (ph["ma_kh"].ToString().Trim() == "")
                {
                    ExMessageBox.Show(255, StartupBase.SysObj, "Chưa có mã khách hàng!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtMa_kh.IsFocus = true;
                    return;
                }
                if (ph["so_ct"].ToString().Trim() == "")
                {
                    ExMessageBox.Show(845, "Chưa vào số chứng từ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtSo_ct.Focus();
                    return;
                }
                // Lines without a revenue account are dropped; at least one must stay.
                foreach (DataRowView rv in StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>().ToArray())
                    if (rv["tk_dt"].ToString().Trim() == "") rv.Delete();
                StartUpTrans.DsTrans.Tables[1].AcceptChanges();
                if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count == 0)
                {
                    ExMessageBox.Show(840, "Chưa vào tài khoản doanh thu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    V_NewLine();
                    return;
                }
                UpdateTotals();
                if (ph["ma_dvcs"].ToString().Trim() == "")
                    ph["ma_dvcs"] = StartupBase.SysObj.GetOption("M_MA_DVCS").ToString();
                string stt_rec = ph["stt_rec"].ToString();

                DataTable dt = StartUpTrans.DsTrans.Tables[0].Clone();
                dt.Rows.Add(ph.Row.ItemArray);
                DataProvider.UpdateDataTable(StartupBase.SysObj, StartUpTrans.DmctInfo["m_phdbf"].ToString(), "stt_rec", dt, "stt_rec;row_id");

                DataTable dt2 = StartUpTrans.DsTrans.Tables[1].Clone();
                string format = StartupBase.SysObj.GetSysVar("M_FORMAT_stt_rec0").ToString();
                int i = 0;
                foreach (DataRowView drv in StartUpTrans.DsTrans.Tables[1].DefaultView)
                {
                    // Each line takes the header's date and number and the voucher code.
                    drv["ngay_ct"] = ph["ngay_ct"];
                    drv["so_ct"] = ph["so_ct"];
                    drv["ma_ct"] = StartUpTrans.Ma_ct;
                    DataRow r = dt2.Rows.Add(drv.Row.ItemArray);
                    r["stt_rec0"] = string.Format(format, ++i);
                }
                if (!DataProvider.UpdateCtTable(StartupBase.SysObj, StartUpTrans.DmctInfo["m_ctdbf"].ToString(), dt2, stt_rec))
                {
                    ExMessageBox.Show(245, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                // The written voucher is checked as 058's save does; a problem keeps it in edit
                // mode, unposted.
                if (!CheckData())
                    return;
                if (IsNd51)
                    UpdateNewSoCt(SysO, txtMa_qs.Text);
                StartUp.Post(stt_rec);
                StartUpTrans.DsTrans.AcceptChanges();
                IsInEditMode.Value = false;
                FormTrans.currActionTask = ActionTask.View;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Runs the voucher check (StartUp.CheckData) and reports the first problem it returns, as
        /// 058's save does: PH01 a number already used (M_trung_so "1" asks, "2" refuses), PH02 a
        /// new invoice's series date, right or number state, PH03 a gap in the numbering, CT01 and
        /// CT03 a summary revenue or tax account on a line (column 1 holds its row). False stops
        /// the save.
        /// </summary>
        private bool CheckData()
        {
            DataSet dsCheckData = StartUp.CheckData(FormTrans.currActionTask == ActionTask.Edit ? 0 : 1);
            if (dsCheckData.Tables.Count == 0) return true;
            foreach (DataRow drv in dsCheckData.Tables[0].Rows)
            {
                int row;
                switch (drv[0].ToString())
                {
                    case "PH01":
                        if (StartUpTrans.M_trung_so.Equals("1"))
                        {
                            if (ExMessageBox.Show(390, StartupBase.SysObj, "Số chứng từ đã tồn tại, số cuối cùng là: [" + GetLastSoct(StartupBase.SysObj, txtMa_qs.Text).Trim() + "]. Có lưu chứng từ này không?", "Xac nhan nhap lieu", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                            {
                                txtSo_ct.SelectAll();
                                txtSo_ct.Focus();
                                SetValue(CurrentPh, "so_cttmp", "");
                                return false;
                            }
                        }
                        else if (StartUpTrans.M_trung_so.Equals("2"))
                        {
                            ExMessageBox.Show(395, StartupBase.SysObj, "Số chứng từ đã tồn tại!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            txtSo_ct.SelectAll();
                            txtSo_ct.Focus();
                            SetValue(CurrentPh, "so_cttmp", "");
                            return false;
                        }
                        break;
                    case "PH02":
                        // New vouchers only, with the extra result tables: 1 rejects the date, 2
                        // the series, 3 a number already in the state ten_tthd (unless Ctrl+F3).
                        if (FormTrans.currActionTask == ActionTask.Edit || dsCheckData.Tables.Count <= 1) break;
                        int chk_ngay_sd_ky_hieu = Convert.ToInt32(dsCheckData.Tables[1].Rows[0][0]);
                        if (chk_ngay_sd_ky_hieu == 1)
                        {
                            ExMessageBox.Show(400, SysO, "Ngày bắt đầu sử dụng ký hiệu hóa đơn không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            txtNgay_ct.Focus();
                            return false;
                        }
                        if (chk_ngay_sd_ky_hieu == 2)
                        {
                            ExMessageBox.Show(405, SysO, "Quyền sử dụng ký hiệu hóa đơn không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            txtMa_qs.IsFocus = true;
                            return false;
                        }
                        if (chk_ngay_sd_ky_hieu == 3 && !IsCtrlF3)
                        {
                            string ten_tthd = dsCheckData.Tables[4].Rows[0]["ten_tthd"].ToString().Trim().ToLower();
                            ExMessageBox.Show(410, SysO, "Số hóa đơn [" + txtSo_ct.Text.Trim() + "] của ký hiệu [" + txtMa_qs.Text.Trim() + "] đã [" + ten_tthd + "]!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, txtMa_qs.Text);
                            return false;
                        }
                        break;
                    case "PH03":
                        if (!IsCtrlF3)
                        {
                            ExMessageBox.Show(415, StartupBase.SysObj, "Số hóa đơn không liên tục!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, txtMa_qs.Text);
                            return false;
                        }
                        break;
                    case "CT01":
                        row = Convert.ToInt16(drv[1]);
                        ExMessageBox.Show(430, StartupBase.SysObj, "Tk doanh thu là tk tổng hợp, không lưu được!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        GrdCt.ActiveCell = (GrdCt.Records[row] as DataRecord).Cells["tk_dt"];
                        Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() => { GrdCt.Focus(); }));
                        return false;
                    case "CT03":
                        row = Convert.ToInt16(drv[1]);
                        ExMessageBox.Show(440, StartupBase.SysObj, "Tk thuế là tk tổng hợp, không lưu được!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        GrdCt.ActiveCell = (GrdCt.Records[row] as DataRecord).Cells["tk_thue_i"];
                        Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() => { GrdCt.Focus(); }));
                        return false;
                }
            }
            return true;
        }
        #endregion

        #region Header and lines
        private void txtMa_kh_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!IsInEditMode.Value) return;
            DataRow kh = txtMa_kh.RowResult;
            if (kh == null || string.IsNullOrEmpty(txtMa_kh.Text.Trim()) || !txtMa_kh.IsDataChanged) return;
            DataRowView ph = CurrentPh;
            ph.BeginEdit();
            ph["ten_kh"] = kh["ten_kh"].ToString().Trim();
            ph["dia_chi"] = kh["dia_chi"].ToString().Trim();
            ph["ma_so_thue"] = kh["ma_so_thue"].ToString().Trim();
            if (string.IsNullOrEmpty(ph["ong_ba"].ToString().Trim()))
                ph["ong_ba"] = kh["doi_tac"].ToString().Trim();
            // The account is replaced only when the customer has one.
            if (kh["tk"].ToString().Trim() != "") ph["ma_nx"] = kh["tk"].ToString().Trim();
            ph.EndEdit();
        }

        private void txtMa_nt_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!IsInEditMode.Value || !txtMa_nt.IsDataChanged) return;
            string ma_nt = txtMa_nt.Text.Trim();
            CurrentPh["ty_gia"] = ma_nt.Equals(StartUpTrans.M_ma_nt0.Trim()) ? 1 : StartUp.GetRates(ma_nt, txtNgay_ct.dValue.Date);
            UpdateLines();
        }

        private void GrdCt_EditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            if (!IsInEditMode.Value) return;
            UpdateLines();
        }

        /// <summary>
        /// Amounts of the lines from quantity, price and tax rate (foreign currency, then at the
        /// exchange rate), and the voucher totals.
        /// </summary>
        private void UpdateLines()
        {
            decimal ty_gia = ToDecimal(CurrentPh["ty_gia"]);
            if (ty_gia == 0) ty_gia = 1;
            foreach (DataRowView rv in StartUpTrans.DsTrans.Tables[1].DefaultView)
            {
                decimal so_luong = ToDecimal(rv["so_luong"]);
                decimal gia_nt2 = ToDecimal(rv["gia_nt2"]);
                if (so_luong != 0 && gia_nt2 != 0)
                    rv["tien_nt2"] = Math.Round(so_luong * gia_nt2, StartUpTrans.M_ROUND_NT);
                rv["gia2"] = Math.Round(gia_nt2 * ty_gia, StartUpTrans.M_ROUND_GIA);
                rv["tien2"] = Math.Round(ToDecimal(rv["tien_nt2"]) * ty_gia, StartUpTrans.M_ROUND);
                decimal thue_suat = ToDecimal(rv["thue_suati"]);
                rv["thue_nt"] = Math.Round(ToDecimal(rv["tien_nt2"]) * thue_suat / 100, StartUpTrans.M_ROUND_NT);
                rv["thue"] = Math.Round(ToDecimal(rv["tien2"]) * thue_suat / 100, StartUpTrans.M_ROUND);
            }
            UpdateTotals();
        }

        private void UpdateTotals()
        {
            DataView ct = StartUpTrans.DsTrans.Tables[1].DefaultView;
            decimal t_tien_nt2 = ct.Cast<DataRowView>().Sum(x => ToDecimal(x["tien_nt2"]));
            decimal t_tien2 = ct.Cast<DataRowView>().Sum(x => ToDecimal(x["tien2"]));
            decimal t_thue_nt = ct.Cast<DataRowView>().Sum(x => ToDecimal(x["thue_nt"]));
            decimal t_thue = ct.Cast<DataRowView>().Sum(x => ToDecimal(x["thue"]));
            DataRowView ph = CurrentPh;
            SetValue(ph, "t_tien_nt2", t_tien_nt2);
            SetValue(ph, "t_tien2", t_tien2);
            SetValue(ph, "t_thue_nt", t_thue_nt);
            SetValue(ph, "t_thue", t_thue);
            SetValue(ph, "t_tt_nt", t_tien_nt2 + t_thue_nt);
            SetValue(ph, "t_tt", t_tien2 + t_thue);
        }

        private void V_NewLine()
        {
            DataRowView ph = CurrentPh;
            DataRow dr1 = StartUpTrans.DsTrans.Tables[1].NewRow();
            dr1["stt_rec"] = ph["stt_rec"];
            dr1["stt_rec0"] = string.Format(StartupBase.SysObj.GetSysVar("M_FORMAT_stt_rec0").ToString(), StartUpTrans.DsTrans.Tables[1].DefaultView.Count + 1);
            dr1["ma_ct"] = StartUpTrans.Ma_ct;
            dr1["ngay_ct"] = ph["ngay_ct"];
            foreach (string t in new[] { "so_luong", "gia_nt2", "tien_nt2", "gia2", "tien2", "thue_suati", "thue_nt", "thue" })
                SetValue(dr1, t, 0);
            StartUpTrans.DsTrans.Tables[1].Rows.Add(dr1);
            Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() => { GrdCt.Focus(); }));
        }

        /// <summary>
        /// Takes returned lines from the customer's sales invoices: FrmARCTHDRHdb filters them and
        /// its list (FrmView) appends the ticked lines to the voucher.
        /// </summary>
        private void btnChonHd_Click(object sender, RoutedEventArgs e)
        {
            if (!IsInEditMode.Value) return;
            try
            {
                if (CurrentPh["ma_kh"].ToString().Trim() == "")
                {
                    ExMessageBox.Show(255, StartupBase.SysObj, "Chưa có mã khách hàng!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtMa_kh.IsFocus = true;
                    return;
                }
                FrmARCTHDRHdb f = new FrmARCTHDRHdb();
                f.ShowDialog();
                UpdateLines();
                GrdCt.Focus();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        #endregion
    }
}
