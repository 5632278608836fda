/*
 * Implements the voucher-level actions of a purchase entry form: new, copy, edit, cancel, delete,
 * search, browse and print, all working on StartUpTrans.DsTrans. In that DataSet, Tables[0] holds
 * master rows and Tables[1] and Tables[2] hold detail rows keyed by stt_rec. The voucher on screen
 * is chosen by giving the DefaultView.RowFilter of all three tables the same stt_rec, while iRow
 * indexes its master row in Tables[0].Rows. New, copy and edit save a snapshot in DsVitual, store
 * the previous iRow in OldiRow and set currActionTask. V_Huy reads these three fields to decide
 * whether to restore the edited voucher or delete the unsaved one, so they must be set before
 * editing starts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Data.SqlClient;
using System.Windows.Controls;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using LorlaNor;
using SmDefine;
using SmErrorLib;
using SmVoucherLib;
namespace Poctpn3
{
    public partial class FrmPoctpn3 : FormTrans
    {
        #region Khởi tạo các thuộc tính của Form
        /// <summary>
        /// Starts a new voucher by appending a default master row under a freshly issued key and
        /// filtering all three tables to it. Tax fields, currency and numbering series are
        /// inherited from the voucher at iRow, which is still the one shown before the new row is
        /// added.
        /// </summary>
        void V_Moi()
        {
            try
            {

                // If NewTrans returns null or empty, only currActionTask and focus change below,
                // and no row is added.
                string stt_rec = DataProvider.NewTrans(StartupBase.SysObj, StartUpTrans.Ma_ct, StartUpTrans.Ws_Id);
                currActionTask = ActionTask.Add;
                txtMa_kh.SetFocus();
                if (!string.IsNullOrEmpty(stt_rec))
                {
                    // Full copy taken before the new row exists; V_Huy acts only when DsVitual is
                    // non-null, and for an added voucher it deletes the row rather than restoring
                    // from this copy.
                    DsVitual = StartUpTrans.DsTrans.Copy();
                    DataRow row = StartUpTrans.DsTrans.Tables[0].NewRow();
                    row["stt_rec"] = stt_rec;
                    row["ma_ct"] = StartUpTrans.Ma_ct;
                    row["loai_pb"] = 1;
                    row["gop_cttt30"] = 0;

                    // The document date comes from the date box when CheckValidNgayKs accepts it,
                    // otherwise from today's date.
                    if (LorlaNor.SysFunc.CheckValidNgayKs(StartupBase.SysObj, txtNgay_ct.dValue))
                    {
                        row["ngay_ct"] = txtNgay_ct.dValue.Date;
                    }
                    else
                    {
                        row["ngay_ct"] = DateTime.Now.Date;
                    }
                    row["status"] = StartUpTrans.DmctInfo["ma_post"];
                    // With a single master row, the currency and numbering series come from the
                    // DmctInfo defaults; otherwise they are taken from the row at iRow, whose
                    // ma_qs is also passed to GetDMQS.
                    if (StartUpTrans.DsTrans.Tables[0].Rows.Count == 1)
                    {

                        row["ma_nt"] = StartUpTrans.DmctInfo["ma_nt"];
                        row["ma_qs"] = GetDMQS(StartupBase.SysObj, StartUpTrans.Ma_ct, Convert.ToDateTime(row["ngay_ct"]), StartUpTrans.M_User_Id);

                    }
                    else
                    {
                        row["ma_nt"] = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_nt"];
                        row["ma_qs"] = GetDMQS(StartupBase.SysObj, StartUpTrans.Ma_ct, Convert.ToDateTime(row["ngay_ct"]), StartUpTrans.M_User_Id, StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_qs"].ToString().Trim());
                    }
                    row["sua_tien"] = 0;
                    row["cp_thue_ck"] = 0;

                    // With more than one master row, ma_gd is read from the first row of the
                    // still-filtered view, which is the voucher currently displayed; otherwise the
                    // DmctInfo default is used.
                    row["ma_gd"] = (StartUpTrans.DsTrans.Tables[0].Rows.Count > 1) ? (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_gd"].ToString()) : StartUpTrans.DmctInfo["ma_gd"].ToString();
                    // For the base currency M_ma_nt0 both rates are 1; for any other currency only
                    // ty_giaf is filled from GetRates, and ty_gia keeps the new row's default.
                    if ((row["ma_nt"].ToString().Trim()).Equals(StartUpTrans.M_ma_nt0.Trim()))
                    {
                        row["ty_gia"] = 1;
                        row["ty_giaf"] = 1;
                    }
                    else
                        //Doan lay ty gia
                        row["ty_giaf"] = StartUp.GetRates(row["ma_nt"].ToString().Trim(), Convert.ToDateTime(row["ngay_ct"]).Date);
                    // The system option M_DEFAULT_TAX equal to "2" sets thue_dau_vao to 1; any
                    // other value sets it to 0.
                    if (StartupBase.SysObj.GetOption("M_DEFAULT_TAX").ToString().Trim().Equals("2")) row["thue_dau_vao"] = 1;
                    else row["thue_dau_vao"] = 0;
                    row["status"] = StartUpTrans.DmctInfo["ma_post"];
                    row["t_cp_nt"] = 0;
                    row["t_cp"] = 0;
                    row["t_tien"] = 0;
                    row["t_tien_nt"] = 0;
                    row["t_tien0"] = 0;
                    row["t_tien_nt0"] = 0;
                    row["t_thue_nt"] = 0;
                    row["t_thue"] = 0;
                    row["t_tt_nt"] = 0;
                    row["t_tt"] = 0;
                    row["t_so_luong"] = 0;
                    row["sua_thue"] = 0;
                    row["sua_tkthue"] = 0;

                    // These tax, discount and due-date values are copied from the row at iRow,
                    // because iRow has not yet been moved to the new row.
                    row["ma_thue"] = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_thue"];
                    row["thue_suat"] = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["thue_suat"];
                    row["tk_thue_no"] = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["tk_thue_no"];
                    row["ma_thck"] = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_thck"];
                    row["han_tt"] = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["han_tt"];




                    // AcceptChanges marks the appended row Unchanged, so it is not reported as
                    // Added by the DataTable's change tracking.
                    StartUpTrans.DsTrans.Tables[0].Rows.Add(row);
                    StartUpTrans.DsTrans.Tables[0].AcceptChanges();
                    // Filtering by the new key makes the form bind to the new master row; the two
                    // detail views show only rows with this key.
                    StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                    StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                    StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                    lblSo_ct_pb.Text = "";
                    txtngay_lct.Text = "";
                    // OldiRow keeps the previous position so cancelling an Add can return to it;
                    // iRow then points at the appended row, the last in Rows.
                    OldiRow = iRow;
                    iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
                    IsInEditMode.Value = true;
                    IsCheckedSua_tkthue.Value = false;
                    IsCheckedSua_Thue.Value = false;
                    TabInfo.SelectedIndex = 0;
                    ChkSuaTien.IsChecked = false;
                    Use_tax.Value = true;
                    // Check_CtrowNum reflects whether the filtered detail view has any rows.
                    if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count == 0) Check_CtrowNum.Value = false;
                    else Check_CtrowNum.Value = true;
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["use_thue"] = "1";
                    // Focus is requested again at Background priority so it runs after the
                    // dispatcher has processed the binding changes caused by the new filter.
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate
                    {
                        txtMa_kh.SetFocus();
                    }));
                }

            }
            catch (Exception ex)
            {
                // Exceptions are logged, and any rows or filters already changed stay as they are.
                ErrorLog.CatchMessage(ex);
            }

        }
        /// <summary>
        /// Copy is offered only when the displayed voucher has a key, and OnCopy runs only when the
        /// copy dialog returns true.
        /// </summary>
        void V_Copy()
        {
            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim())) return;
            var Copy = new FrmPoctpn3Copy();
            if (this.M_LAN != "V") Copy.Title = "Copy";
            if (Copy.ShowDialog() == true)
            {
                OnCopy();
            }
        }
        /// <summary>
        /// Duplicates the master row at iRow under a new key and new number, and clears payment
        /// links, invoice data, attachments and most totals. Detail rows are not duplicated in this
        /// method, so the detail views for the new key start from whatever Tables[1] and Tables[2]
        /// already hold for it.
        /// </summary>
        private void OnCopy()
        {
            currActionTask = ActionTask.Copy;
            string stt_rec = DataProvider.NewTrans(StartupBase.SysObj, StartUpTrans.Ma_ct, StartUpTrans.Ws_Id);
            // currActionTask is already Copy when this returns on an empty key.
            if (string.IsNullOrEmpty(stt_rec)) return;
            DsVitual = StartUpTrans.DsTrans.Copy();
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate
            {
                txtMa_kh.IsFocus = true;
            }));
            DataRow row = StartUpTrans.DsTrans.Tables[0].NewRow();
            // ItemArray copies every column, including the source key, which is overwritten on the
            // next line.
            row.ItemArray = StartUpTrans.DsTrans.Tables[0].Rows[iRow].ItemArray;
            row["stt_rec"] = stt_rec;
            // FrmPoctpn3Copy.ngay_ct is read through the type, so the date chosen in the dialog is
            // shared through that member.
            row["ngay_ct"] = FrmPoctpn3Copy.ngay_ct;
            // When M_ngay_lct is "0", ngay_lct follows the new document date; otherwise it keeps
            // the source voucher's value.
            if (StartUpTrans.M_ngay_lct.Equals("0"))
            {
                row["ngay_lct"] = FrmPoctpn3Copy.ngay_ct;
            }
            row["t_thue_nt"] = 0;
            row["t_thue"] = 0;
            row["gop_cttt30"] = 0;
            // A new number is drawn from GetNewSoct only when GetDMQS returns a non-blank series;
            // otherwise so_ct is empty, and so_cttmp mirrors so_ct either way.
            row["ma_qs"] = GetDMQS(StartupBase.SysObj, StartUpTrans.Ma_ct, Convert.ToDateTime(row["ngay_ct"]), StartUpTrans.M_User_Id, row["ma_qs"].ToString().Trim()); ;
            if (row["ma_qs"].ToString().Trim() != "") row["so_ct"] = GetNewSoct(StartupBase.SysObj, row["ma_qs"].ToString());
            else row["so_ct"] = string.Empty;
            row["so_cttmp"] = row["so_ct"];
            lblSo_ct_pb.Text = "";
            // Clearing the payment-voucher link fields keeps the copy from pointing at the payment
            // recorded for the source voucher.
            row["ma_qs_pc"] = "";
            row["so_ct_pc"] = "";
            row["ma_ct_pc"] = "";
            row["stt_rec_pc"] = "";
            row["sua_thue"] = 0;
            row["sua_tkthue"] = 0;
            row["ma_ms"] = "";
            row["ngay_ct0"] = DBNull.Value;
            row["so_ct0"] = "";
            row["mau_hd"] = "";
            row["so_seri_hd"] = "";
            row["gc_thue"] = "";
            row["pn_info"] = "";
            row["t_thue_nt"] = 0;
            row["t_thue"] = 0;
            // Only the pre-tax, cost and payment totals are reset; t_tien, t_tien_nt and
            // t_so_luong keep the source values.
            row["t_tien_nt0"] = 0;
            row["t_tien0"] = 0;
            row["t_cp_nt"] = 0;
            row["t_cp"] = 0;
            row["t_tt_nt"] = 0;
            row["t_tt"] = 0;
            row["doc_ids"] = "";
            row["doc_files"] = "";
            // Unlike V_Moi, no AcceptChanges follows, so this row stays in the Added state.
            StartUpTrans.DsTrans.Tables[0].Rows.Add(row);

            OldiRow = iRow;
            iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
            StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
            StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
            StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
            IsInEditMode.Value = true;
            IsCheckedSua_tkthue.Value = false;
            IsCheckedSua_Thue.Value = false;
            Use_tax.Value = true;
            if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count == 0) Check_CtrowNum.Value = false;
            else Check_CtrowNum.Value = true;
            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["use_thue"] = "1";
            IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
        }
        /// <summary>
        /// Enters edit mode after several guards: there must be master rows, the document date must
        /// pass the lock-date check, no cost voucher may exist when M_CP_NHIEU_PN_CK is "1", the
        /// user must confirm if a payment is linked, and no matching cttt30 record may exist. Only
        /// then is the snapshot for V_Huy taken.
        /// </summary>
        void V_Sua()
        {
            if (StartUpTrans.DsTrans.Tables[0].Rows.Count == 0) ExMessageBox.Show(345, "Không có dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            else
            {
                // The check uses the date box, which shows the displayed voucher's date.
                if (!LorlaNor.SysFunc.CheckValidNgayKs(StartupBase.SysObj, txtNgay_ct.dValue))
                {
                    ExMessageBox.Show(350, "Ngày hạch toán phải sau ngày khóa sổ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    string a = StartupBase.SysObj.GetSysVar("M_CP_NHIEU_PN_CK").ToString();
                    if (a == "1")
                    {
                        if (StartUp.CheckCocp(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()))
                        {
                            ExMessageBox.Show(5, "Đã có chứng từ chi phí cho phiếu nhập mua!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }
                    }
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate
                    {
                        txtMa_kh.IsFocus = true;
                    }));
                    var drv = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                    SqlCommand sqlcmd = new SqlCommand();
                    // The table name comes from DmctInfo["m_phdbf"] and the key is passed as a
                    // parameter; the stored stt_rec_pc is re-read from the database, not from the
                    // cached row.
                    sqlcmd.CommandText = "SELECT stt_rec_pc FROM " + StartUpTrans.DmctInfo["m_phdbf"]?.ToString() + " WHERE stt_rec LIKE @stt_rec";
                    sqlcmd.Parameters.AddWithValue("@stt_rec", drv["stt_rec"].ToString());
                    DataTable dt = StartupBase.SysObj.ExcuteReader(sqlcmd).Tables[0];
                    // When the database has no payment link, the four cached link fields are
                    // blanked, so the confirmation below follows the database state.
                    if (dt.Rows[0]["stt_rec_pc"].ToString().Trim().Equals(""))
                    {
                        drv["stt_rec_pc"] = string.Empty;
                        drv["so_ct_pc"] = string.Empty;
                        drv["ma_qs_pc"] = string.Empty;
                        drv["ma_ct_pc"] = string.Empty;
                    }
                    string stt_rec_pc = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pc"].ToString().Trim();
                    if (stt_rec_pc != "")
                    {
                        if (ExMessageBox.Show(150, "Phiếu nhập mua đã được thanh toán. Có sửa không?", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.No) == MessageBoxResult.No) return;
                    }
                    SqlCommand sqlcmdtt30 = new SqlCommand();
                    // Self-join on cttt30: a match means some cttt30 row has stt_rec_tt pointing
                    // at a cttt30 row whose stt_rec_pn is this voucher's key.
                    sqlcmdtt30.CommandText = @"SELECT a.stt_rec  FROM dbo.cttt30 a JOIN dbo.cttt30 b ON a.stt_rec_tt = b.stt_rec
                                                WHERE b.stt_rec_pn LIKE @stt_rec_pn";
                    sqlcmdtt30.Parameters.AddWithValue("@stt_rec_pn", drv["stt_rec"].ToString().Trim());
                    // When such a record exists, the message is shown and UpdateSysFlag runs with
                    // flag 'P', and the form does not enter edit mode.
                    if (StartUpTrans.DsTrans.Tables[0] != null && StartupBase.SysObj.ExcuteReader(sqlcmdtt30).Tables[0].Rows.Count != 0)
                    {
                        ExMessageBox.Show(1045, "Không được sửa hóa đơn đã được thanh toán!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        SqlCommand sql = new SqlCommand("EXEC UpdateSysFlag @ma_ct, @stt_rec, 'P'");
                        sql.Parameters.AddWithValue("@ma_ct", StartUpTrans.Ma_ct ?? string.Empty);
                        sql.Parameters.AddWithValue("@stt_rec", StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim());
                        JalroTra.Sql.ExcuteNonQuery(sql);
                    }
                    else
                    {
                        currActionTask = ActionTask.Edit;
                        // The snapshot is built from the three filtered views, so it holds only
                        // this voucher's rows, in table order 0, 1, 2, which V_Huy reads by index.
                        DsVitual = new DataSet();
                        DsVitual.Tables.Add(StartUpTrans.DsTrans.Tables[0].DefaultView.ToTable());
                        DsVitual.Tables.Add(StartUpTrans.DsTrans.Tables[1].DefaultView.ToTable());
                        DsVitual.Tables.Add(StartUpTrans.DsTrans.Tables[2].DefaultView.ToTable());
                        IsInEditMode.Value = true;
                        // The tax-override flags start from the current checkbox states instead of
                        // being reset as in V_Moi and OnCopy.
                        IsCheckedSua_Thue.Value = ChkSuaTienThue.IsChecked.Value;
                        IsCheckedSua_tkthue.Value = ChkSuaHtThue.IsChecked.Value;
                        Use_tax.Value = true;
                        if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count == 0) Check_CtrowNum.Value = false;
                        else Check_CtrowNum.Value = true;
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["use_thue"] = "1";

                        Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                        // Voucher_Ma_nt0 is true when the voucher's currency equals the base
                        // currency M_ma_nt0.
                        Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0);
                    }
                }
            }

        }

        /// <summary>
        /// Leaves edit mode, and when a snapshot exists and master rows remain, undoes the current
        /// action according to currActionTask. loaddataDu13 runs on every path.
        /// </summary>
        void V_Huy()
        {
            IsInEditMode.Value = false;
            if (DsVitual != null && StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
            {
                switch (currActionTask)
                {
                    case ActionTask.Edit:
                        #region
                        // Edit cancel: the voucher's rows are replaced by the DsVitual snapshot
                        // taken in V_Sua.
                        currActionTask = ActionTask.View;
                        // The key is captured before the filters are moved, because DefaultView[0]
                        // changes once they are.
                        string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                        // The views are pointed at the first master row's key while this voucher's
                        // rows are removed and reinserted, and are pointed back at stt_rec
                        // afterwards.
                        StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";
                        StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";
                        StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";
                        if (StartUpTrans.DsTrans.Tables[1].Rows.Count > 0)
                        {
                            DataRow[] arr_detail = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + stt_rec + "'");
                            foreach (DataRow row in arr_detail)
                            {
                                StartUpTrans.DsTrans.Tables[1].Rows.Remove(row);
                            }
                        }
                        if (StartUpTrans.DsTrans.Tables[2].Rows.Count > 0)
                        {
                            DataRow[] arr_detail = StartUpTrans.DsTrans.Tables[2].Select("stt_rec='" + stt_rec + "'");
                            foreach (DataRow row in arr_detail)
                            {
                                StartUpTrans.DsTrans.Tables[2].Rows.Remove(row);
                            }
                        }
                        // RemoveAt(iRow) followed by InsertAt at the same index keeps the
                        // voucher's position, so iRow remains valid.
                        StartUpTrans.DsTrans.Tables[0].Rows.RemoveAt(iRow);
                        DataRow row_master = StartUpTrans.DsTrans.Tables[0].NewRow();
                        // The snapshot master table holds a single row because it came from a view
                        // filtered to one key.
                        row_master.ItemArray = DsVitual.Tables[0].Rows[0].ItemArray;
                        StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(row_master, iRow);
                        StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                        StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                        StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                        // This voucher's detail rows were removed above, so the merge puts back
                        // the pre-edit detail set.
                        StartUpTrans.DsTrans.Tables[1].Merge(DsVitual.Tables[1]);
                        StartUpTrans.DsTrans.Tables[2].Merge(DsVitual.Tables[2]);

                        //Xoa file dinh kem
                        string tmpfile = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["doc_ids"].ToString().Trim();
                        // Dmdoc.Clean receives the key and the doc_ids of the restored master row.
                        Smdmdoc.Dmdoc.Clean(stt_rec, tmpfile);

                        //Update cap nhat phieu hang ban da dieu chinh nhap kho
                        string[] fieldNames = new string[] { "stt_rec", "so_ct", "stt_rec_pn" };
                        // ToTable with distinct set to true yields one row per stt_rec, so_ct and
                        // stt_rec_pn combination from this voucher's filtered details.
                        DataView dataView = StartUpTrans.DsTrans.Tables[1].DefaultView.ToTable(true, fieldNames).DefaultView;
                        foreach (DataRowView item in dataView)
                        {
                            string m_phdbf = "PH77";
                            // Characters 1 to 3 of stt_rec_pn pick the target table: "PNA" writes
                            // to PH71 and anything else to PH77.
                            var tk0 = item["stt_rec_pn"].ToString().Substring(1, 3);
                            if (tk0.Equals("PNA"))
                            {
                                m_phdbf = "PH71";
                            }
                            // Only the table name is concatenated, and it is one of the two
                            // literals above; all values go in as parameters.
                            string sql = "UPDATE " + m_phdbf + " SET stt_rec_vc33 = @stt_rec, so_ct_vc33 = @so_ct WHERE stt_rec = @stt_rec_pn";
                            SqlCommand sqlcmd = new SqlCommand(sql);
                            sqlcmd.Parameters.AddWithValue("@stt_rec", item["stt_rec"].ToString().Trim());
                            sqlcmd.Parameters.AddWithValue("@so_ct", item["so_ct"].ToString());
                            sqlcmd.Parameters.AddWithValue("@stt_rec_pn", item["stt_rec_pn"].ToString());
                            JalroTra.Sql.ExcuteNonQuery(sqlcmd);
                        }
                        #endregion
                        break;
                    case ActionTask.Add:
                    case ActionTask.Copy:
                        // Add or Copy cancel: the unsaved voucher is deleted through Xoa_vc with
                        // 0, while V_Xoa passes 1 for the same argument.
                        Xoa_vc(0);
                        if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                        {
                            // Xoa_vc has already moved iRow and filtered the tables; this step
                            // overrides that and returns to the voucher shown before the Add or
                            // Copy.
                            iRow = OldiRow;
                            StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                        }
                        break;
                }
            }
            loaddataDu13();
        }
        /// <summary>
        /// Deletes the displayed voucher through the StartUp and StartUpTrans calls, removes its
        /// master and detail rows from DsTrans, and moves the display to a neighbouring master row.
        /// currActionTask is Delete during the work and is reset to its default at the end.
        /// </summary>
        private void Xoa_vc(int luu_tbl_xoa)
        {
            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim())) return;
            currActionTask = ActionTask.Delete;
            try
            {
                var detailrows = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                string stt_rec = detailrows["stt_rec"].ToString();
                // UpdateTkSd13, DeleteVoucher and Delete_FrPN3 run before any in-memory row is
                // removed, and DeleteVoucher receives luu_tbl_xoa unchanged.
                StartUpTrans.UpdateTkSd13(1, 0);
                StartUp.DeleteVoucher(stt_rec, luu_tbl_xoa);
                StartUp.Delete_FrPN3(stt_rec);

                // The views are moved to the first master row's key before removal, so
                // DefaultView[0] no longer refers to the row being removed.
                StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";
                StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";
                StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";
                DataRow[] data = StartUpTrans.DsTrans.Tables[0].Select("stt_rec='" + stt_rec + "'");
                // Only the first master row matching the key is removed.
                StartUpTrans.DsTrans.Tables[0].Rows.Remove(data[0]);

                if (StartUpTrans.DsTrans.Tables[1].Rows.Count > 0)
                {
                    DataRow[] arr_detail = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + stt_rec + "'");
                    foreach (DataRow row in arr_detail) StartUpTrans.DsTrans.Tables[1].Rows.Remove(row);
                }
                if (StartUpTrans.DsTrans.Tables[2].Rows.Count > 0)
                {
                    DataRow[] arr_detail = StartUpTrans.DsTrans.Tables[2].Select("stt_rec='" + stt_rec + "'");
                    foreach (DataRow row in arr_detail)
                    {
                        StartUpTrans.DsTrans.Tables[2].Rows.Remove(row);
                        
                    }
                }                
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                {
                    // Example: with 5 master rows and iRow 4, removal leaves 4 rows, so iRow
                    // becomes 3; with iRow 2 it stays 2 and now indexes the row that followed the
                    // deleted one.
                    iRow = iRow > StartUpTrans.DsTrans.Tables[0].Rows.Count - 1 ? iRow - 1 : iRow;
                    StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                }

                // Stock figures and istrungTT are recomputed at Background priority, after the
                // form has rebound to the newly filtered voucher.
                Dispatcher.BeginInvoke(new Action(delegate
                {
                    UpdateTonKho();
                    istrungTT.Value = StartUp.check_trungTT(txttk_i.Text, txtMa_kh_i.Text, cbMa_nt.Text);
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            // Placed after the catch, so the mode is reset even when an exception was logged.
            currActionTask = default(ActionTask);
        }
        /// <summary>
        /// Deletes the displayed voucher. If it is linked to a payment voucher, the user first
        /// chooses between deleting that payment voucher and running Update-pc1 on its key; the
        /// default answer is No.
        /// </summary>
        void V_Xoa()
        {
            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim())) return;

            if (!string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pc"].ToString().Trim()))
            {
                if (ExMessageBox.Show(391, "Phiếu nhập mua đã được thanh toán, có muốn xóa  phiếu thanh toán hay không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    StartUp.DeletePC(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pc"].ToString().Trim(), StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_ct_pc"].ToString().Trim());
                }
                else
                {
                    string sql = "exec [dbo].[Update-pc1] @stt_rec;";
                    SqlCommand sqlcmd = new SqlCommand(sql);
                    // The payment key is sent as an 11-character Char parameter.
                    sqlcmd.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pc"].ToString().Trim();
                    JalroTra.Sql.ExcuteNonQuery(sqlcmd);
                }
            }
            Xoa_vc(1);
        }

        /// <summary>
        /// Opens the search dialog in View mode and refreshes stock figures at Background priority
        /// once the dialog closes.
        /// </summary>
        void V_Tim()
        {
            try
            {
                currActionTask = ActionTask.View;
                FrmTim frm = new FrmTim(StartupBase.SysObj, StartUpTrans.filterId, StartUp.tableList);
                if (this.M_LAN != "V") frm.Title = "Search";
                frm.ShowDialog();
                Dispatcher.BeginInvoke(new Action(delegate
                {
                    UpdateTonKho();
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Shows the browse list and, when a record is active after it closes, filters all three
        /// tables to that voucher.
        /// </summary>
        void V_Xem()
        {
            currActionTask = ActionTask.View;
            var table = StartUpTrans.DsTrans.Tables[0].Copy();
            // The first master row is removed from the copy only, so it never appears in the
            // browse list.
            table.Rows.RemoveAt(0);
            var frmBrw = new FormView(StartupBase.SysObj, table.DefaultView, StartUpTrans.DsTrans.Tables[1].DefaultView, StartUp.stringBrowse1, StartUp.stringBrowse2, "stt_rec");
            frmBrw.ListFieldSum = "t_tt_nt;t_tt";
            frmBrw.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(StartUpTrans.CommandInfo["bar"].ToString()).ToString();
            if (this.M_LAN != "V")
                frmBrw.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(StartUpTrans.CommandInfo["bar2"].ToString()).ToString();
            SmVoucherLib.FreeCodeFieldLib.InitFreeCodeField(StartupBase.SysObj, frmBrw.frmBrw.oBrowseCt, SmVoucherLib.StartUpTrans.Ma_ct, 1);
            frmBrw.frmBrw.LanguageID = "Poctpn3Xem";
            frmBrw.ShowDialog();
            var irow = iRow;
            if (frmBrw.DataGrid.ActiveRecord != null)
            {
                var rowindex = ((DataRecord)frmBrw.DataGrid.ActiveRecord as DataRecord).DataItemIndex;
                // A negative index returns without changing iRow, the filters or lblSo_ct_pb.
                if (rowindex < 0) return;
                var stt_rec = (frmBrw.DataGrid.DataSource as DataView)[rowindex]["stt_rec"].ToString();
                // The +1 compensates for the row removed from the copy. Example: browse index 2
                // maps to Tables[0].Rows[3].
                iRow = rowindex + 1;
                StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                Ma_GD_Value.Text = (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_gd"].ToString());
            }
            // lblSo_ct_pb is cleared only when a different voucher was selected.
            if (irow != iRow) lblSo_ct_pb.Text = "";
        }
        /// <summary>
        /// Opens the print-form list dialog, using an English title when StartUpTrans.M_LAN is not
        /// "V".
        /// </summary>
        void V_In()
        {
            var Baocao = new FrmIn();
            if (StartUpTrans.M_LAN != "V") Baocao.Title = "Report form list";
            Baocao.ShowDialog();
        }
        #endregion

    }
}
