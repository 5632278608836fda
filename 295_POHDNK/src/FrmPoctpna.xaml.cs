// Written for 295_POHDNK, whose voucher window is in no part: the v3 voucher window (SmVoucherLib.FormTrans)
// in its plainest working form, after 554_Insoctpxf's and 094_SOCTQL1's (new, edit, save, cancel, delete,
// move), with the static IsInEditMode that BindingReadonly reads.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using JalroTra;
using SmDefine;
using SmErrorLib;
using SmVoucherLib;

namespace POHDNK
{
    /// <summary>
    /// Interaction logic for FrmPoctpna.xaml: the header of the current voucher (DsTrans table 0)
    /// and its lines (table 1), entered and saved through the voucher toolbar.
    /// </summary>
    public partial class FrmPoctpna : FormTrans
    {
        /// <summary>
        /// Mirrors the window's edit mode for the converters; null until a window is shown.
        /// </summary>
        public static bool? IsInEditMode;

        /// <summary>
        /// Index of the current voucher in the header table, and the one shown before a new
        /// voucher was started.
        /// </summary>
        public static int iRow = 0;
        private int iOldRow = 0;

        /// <summary>
        /// The current voucher's header and lines as they were when editing started.
        /// </summary>
        private DataSet DsVitual;

        public FrmPoctpna()
        {
            InitializeComponent();
            IsInEditMode = false;
        }

        private void FormMain_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                DataTable ph = StartUpTrans.DsTrans.Tables[0];
                iRow = ph.Rows.Count - 1;
                StartUp.DataFilter(ph.Rows[iRow]["stt_rec"].ToString());
                GrdLayout00.DataContext = ph.DefaultView;
                GrdCt.DataSource = StartUpTrans.DsTrans.Tables[1].DefaultView;
                GrdCtNK.DataSource = StartUpTrans.DsTrans.Tables[1].DefaultView;
                if (StartUpTrans.tbStatus != null)
                    txtStatus.ItemsSource = StartUpTrans.tbStatus.DefaultView;
                OnIsEditModeChanged();

                // With no saved voucher only the blank row is there, and a new voucher is started.
                if (ph.Rows.Count == 1)
                    V_Moi();
                else
                    SetFocusToolbar();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        protected override void OnIsEditModeChanged()
        {
            IsInEditMode = IsEditMode;
            GrdCt.FieldSettings.AllowEdit = IsEditMode;
            GrdCtNK.FieldSettings.AllowEdit = IsEditMode;
            GrdCt.Tag = IsEditMode;
        }

        private DataRowView CurrentPh
        {
            get { return StartUpTrans.DsTrans.Tables[0].DefaultView[0]; }
        }

        #region Toolbar
        private void V_Moi()
        {
            try
            {
                string stt_rec = DataProvider.NewTrans(StartupBase.SysObj, StartupBase.Ma_ct, StartUpTrans.Ws_Id);
                if (string.IsNullOrEmpty(stt_rec)) return;
                DataTable ph = StartUpTrans.DsTrans.Tables[0];
                DataRow phNew = ph.NewRow();
                phNew["stt_rec"] = stt_rec;
                phNew["ma_ct"] = StartupBase.Ma_ct;
                phNew["ma_dvcs"] = StartupBase.SysObj.M_ma_dvcs.Trim();
                phNew["ngay_ct"] = DateTime.Now.Date;
                phNew["ngay_lct"] = DateTime.Now.Date;
                // The first voucher takes its currency from the voucher definition, later ones
                // from the voucher shown.
                phNew["ma_nt"] = ph.Rows.Count == 1 ? StartUpTrans.DmctInfo["ma_nt"] : ph.Rows[iRow]["ma_nt"];
                if (phNew["ma_nt"].ToString().Trim().Equals(StartupBase.M_MA_NT0))
                    phNew["ty_gia"] = 1;
                phNew["status"] = StartUpTrans.DmctInfo["ma_post"];
                ph.Rows.Add(phNew);

                iOldRow = iRow;
                iRow = ph.Rows.Count - 1;
                StartUp.DataFilter(stt_rec);
                NewLine();

                currActionTask = ActionTask.Add;
                IsEditMode = true;
                TabInfo.SelectedIndex = 0;
                txtMa_kh.Focus();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void V_Sua()
        {
            if (string.IsNullOrEmpty(CurrentPh["stt_rec"].ToString().Trim()))
            {
                ExMessageBox.Show(1015, "Không có dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            if (!LorlaNor.SysFunc.CheckValidNgayKs(StartupBase.SysObj, txtNgay_ct.dValue))
            {
                ExMessageBox.Show(575, "Ngày hạch toán phải sau ngày khóa sổ!", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            DsVitual = new DataSet();
            DsVitual.Tables.Add(StartUpTrans.DsTrans.Tables[0].DefaultView.ToTable());
            DsVitual.Tables.Add(StartUpTrans.DsTrans.Tables[1].DefaultView.ToTable());
            currActionTask = ActionTask.Edit;
            IsEditMode = true;
            TabInfo.SelectedIndex = 0;
            txtMa_kh.Focus();
        }

        private void V_Nhan()
        {
            try
            {
                GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
                GrdCtNK.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
                if (!LorlaNor.SysFunc.CheckValidNgayKs(StartupBase.SysObj, txtNgay_ct.dValue))
                {
                    ExMessageBox.Show(575, "Ngày hạch toán phải sau ngày khóa sổ!", MessageBoxButton.OK, MessageBoxImage.Information);
                    txtNgay_ct.Focus();
                    return;
                }
                string stt_rec = CurrentPh["stt_rec"].ToString();

                DataTable phTable = StartUpTrans.DsTrans.Tables[0].Clone();
                phTable.Rows.Add(CurrentPh.Row.ItemArray);
                DataTable ctTable = StartUpTrans.DsTrans.Tables[1].DefaultView.ToTable();

                if (!DataProvider.UpdateDataTable(StartupBase.SysObj, StartUpTrans.DmctInfo["m_phdbf"].ToString(), "stt_rec", phTable, "stt_rec;row_id")
                    || !DataProvider.UpdateCtTable(StartupBase.SysObj, StartUpTrans.DmctInfo["m_ctdbf"].ToString(), ctTable, stt_rec))
                {
                    ExMessageBox.Show(1090, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                Post(stt_rec);
                WritePhLog(currActionTask, "V_Nhan");
                StartUpTrans.DsTrans.Tables[0].AcceptChanges();
                StartUpTrans.DsTrans.Tables[1].AcceptChanges();
                currActionTask = ActionTask.View;
                IsEditMode = false;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Runs the posting procedure the voucher definition names (its Post_store, third entry)
        /// for the saved voucher.
        /// </summary>
        private void Post(string stt_rec)
        {
            if (StartUpTrans.Post_store == null || StartUpTrans.Post_store.Length <= 2 || StartUpTrans.Post_store[2].Trim() == "")
                return;
            VoucherAction.Posting();
            SqlCommand cmd = new SqlCommand(string.Format("exec [dbo].{0} @stt_rec", StartUpTrans.Post_store[2].Trim()));
            cmd.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = stt_rec;
            Sql.ExcuteNonQuery(cmd);
            VoucherAction.Posted();
        }

        private void V_Huy()
        {
            try
            {
                string stt_rec = CurrentPh["stt_rec"].ToString();
                switch (currActionTask)
                {
                    case ActionTask.Edit:
                        // The voucher's lines are replaced by the snapshot, and its header row
                        // takes the snapshot's values again.
                        foreach (DataRow row in StartUpTrans.DsTrans.Tables[1].Select("stt_rec = '" + stt_rec.Replace("'", "''") + "'"))
                            StartUpTrans.DsTrans.Tables[1].Rows.Remove(row);
                        StartUpTrans.DsTrans.Tables[0].Rows[iRow].ItemArray = DsVitual.Tables[0].Rows[0].ItemArray;
                        StartUpTrans.DsTrans.Tables[1].Merge(DsVitual.Tables[1]);
                        break;
                    case ActionTask.Add:
                        // The unsaved voucher leaves the lists and the one shown before comes back.
                        RemoveRows(stt_rec);
                        iRow = Math.Min(iOldRow, StartUpTrans.DsTrans.Tables[0].Rows.Count - 1);
                        StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                        break;
                }
                StartUpTrans.DsTrans.AcceptChanges();
                currActionTask = ActionTask.View;
                IsEditMode = false;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void V_Xoa()
        {
            string stt_rec = CurrentPh["stt_rec"].ToString();
            if (string.IsNullOrEmpty(stt_rec.Trim())) return;
            try
            {
                WritePhLog(ActionTask.Delete, "V_Xoa");
                string proc = "DeleteVoucher";
                if (StartUpTrans.Process_Store != null && StartUpTrans.Process_Store.Length > 12 && StartUpTrans.Process_Store[12].Trim() != "")
                    proc = StartUpTrans.Process_Store[12].Trim();
                SqlCommand cmd = new SqlCommand(string.Format("exec [dbo].{0} @cMa_ct, @stt_rec", proc));
                cmd.Parameters.Add("@cMa_ct", SqlDbType.Char, 3).Value = StartupBase.Ma_ct;
                cmd.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = stt_rec;
                Sql.ExcuteNonQuery(cmd);

                RemoveRows(stt_rec);
                StartUpTrans.DsTrans.AcceptChanges();
                iRow = Math.Min(iRow, StartUpTrans.DsTrans.Tables[0].Rows.Count - 1);
                StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                currActionTask = ActionTask.View;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private static void RemoveRows(string stt_rec)
        {
            string filter = "stt_rec = '" + stt_rec.Replace("'", "''") + "'";
            foreach (DataRow row in StartUpTrans.DsTrans.Tables[1].Select(filter))
                StartUpTrans.DsTrans.Tables[1].Rows.Remove(row);
            foreach (DataRow row in StartUpTrans.DsTrans.Tables[0].Select(filter))
                StartUpTrans.DsTrans.Tables[0].Rows.Remove(row);
        }

        // Row 0 is the blank row, so the first voucher is row 1 whenever there is one.
        private void V_Dau()
        {
            iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count < 2 ? 0 : 1;
            ShowRow();
        }

        private void V_Truoc()
        {
            if (iRow > 1) iRow--;
            ShowRow();
        }

        private void V_Sau()
        {
            if (iRow < StartUpTrans.DsTrans.Tables[0].Rows.Count - 1) iRow++;
            ShowRow();
        }

        private void V_Cuoi()
        {
            iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
            ShowRow();
        }

        private void ShowRow()
        {
            StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
            currActionTask = ActionTask.View;
        }
        #endregion

        #region Lines
        /// <summary>
        /// Adds a line to the current voucher, numbered after its last one.
        /// </summary>
        private void NewLine()
        {
            DataTable ct = StartUpTrans.DsTrans.Tables[1];
            string stt_rec = CurrentPh["stt_rec"].ToString();
            int last = ct.Select("stt_rec = '" + stt_rec.Replace("'", "''") + "'")
                .Select(r => { int n; int.TryParse(r["stt_rec0"].ToString(), out n); return n; })
                .DefaultIfEmpty(0).Max();
            DataRow line = ct.NewRow();
            line["stt_rec"] = stt_rec;
            line["stt_rec0"] = string.Format(Sys.Var.M_FORMAT_STT_REC0, last + 1);
            line["ma_ct"] = StartupBase.Ma_ct;
            if (ct.Columns.Contains("ngay_ct"))
                line["ngay_ct"] = CurrentPh["ngay_ct"];
            ct.Rows.Add(line);
        }

        private bool GrdCt_AddNewRecord(object sender, EditModeEndedEventArgs e)
        {
            if (!IsEditMode) return false;
            NewLine();
            return true;
        }

        private void GrdCt_KeyUp(object sender, KeyEventArgs e)
        {
            if (!IsEditMode) return;
            switch (e.Key)
            {
                case Key.F4:
                    NewLine();
                    GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                    break;
                case Key.F8:
                    DataRecord rec = GrdCt.ActiveRecord as DataRecord;
                    if (rec == null || rec.Index < 0) return;
                    if (ExMessageBox.Show(1630, "Có xóa dòng ghi hiện thời không?", "Thông báo", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                        return;
                    GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
                    StartUpTrans.DsTrans.Tables[1].Rows.Remove((rec.DataItem as DataRowView).Row);
                    if (GrdCt.Records.Count > 0)
                        GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                    break;
            }
        }
        #endregion
    }
}
