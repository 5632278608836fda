/*
 * Checks, posts, copies, browses, searches and prepares printing of vouchers, all working on
 * StartUpTrans.DsTrans, where table 0 holds master rows and table 1 holds detail rows.
 * DefaultView[0] of table 0 is the voucher on screen, while iRow indexes the same voucher in the
 * unfiltered Rows. CheckValid runs its field checks in a fixed order, each guarded by one flag so
 * that only the first failure shows a message and takes focus; Post then runs a stored procedure
 * keyed by postStt_rec. OnCopy clones the row at iRow into a new master with a new key and
 * document number, merges cleaned detail rows, then moves iRow and the filter to the copy. V_Xem
 * and V_Tim change the shown voucher, and then the grid's columns and flags are refreshed from its
 * currency and flags.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using JalroTra;
using SmDefine;
using SmErrorLib;
using LorlaNor;
using SmVoucherLib;
using ExMessageBox = JalroTra.ExMessageBox;
using StartupBase = JalroTra.StartupBase;

namespace Insoctpxd
{
    /// <summary>
    /// Interaction logic for FrmInsoctpxd.xaml
    /// </summary>
    public partial class FrmInsoctpxd : FormTrans
    {
        /// <summary>
        /// ThreadStatic gives each thread its own copy of this field, so Post reads only the value
        /// assigned on the thread that runs it; a thread that never assigned it sees null.
        /// </summary>
        [ThreadStatic]
        private static string postStt_rec;
        /// <summary>
        /// VoucherAction.Posting and VoucherAction.Posted bracket the stored procedure call; if the
        /// execution throws, Posted is not reached.
        /// </summary>
        private void Post()
        {
            VoucherAction.Posting();
            // The {0} placeholder takes the procedure name: the third entry of Post_store when the
            // array has at least three entries, otherwise the default name; e.g. a two-entry array
            // falls back to the default.
            string sql = "exec [dbo].{0} @stt_rec";
            if (StartUpTrans.Post_store != null && StartUpTrans.Post_store.Length > 2)
                sql = string.Format(sql, StartUpTrans.Post_store[2]);
            else
                sql = string.Format(sql, "[INCTPXD-Post]");
            var cmd = new SqlCommand(sql);
            // The stored procedure receives only the internal record key of the saved voucher,
            // captured on the UI thread before the posting thread started.
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar, 50).Value = postStt_rec;
            Sql.ExcuteNonQuery(cmd);
            VoucherAction.Posted();
        }

        /// <summary>
        /// Returns true without checking anything when IsSequenceSave is set or the form is not in
        /// edit mode. Each check runs only while p is still true, so only the first failure is
        /// reported. Most failures set p to false and keep going to the end, but the ngay_lct
        /// checks and a blank ma_vt return false at once. The method also writes ma_ct, so_ct and
        /// ngay_ct into the detail rows, and it may replace so_ct and the hddt fields of the
        /// master.
        /// </summary>
        private bool CheckValid()
        {
            bool p = true;
            // The master row is read through the filtered DefaultView, so it is the voucher
            // currently shown, not necessarily Rows[0].
            DataRowView m_rowview = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            string stt_rec = m_rowview["stt_rec"].ToString().Trim();
            if (!IsSequenceSave)
            {
                decimal ty_gia = Sys.Data.ToDec(m_rowview["ty_gia"]);
                int sua_tien = 0;
                int.TryParse(m_rowview["sua_tien"].ToString(), out sua_tien);
                if (IsInEditMode.Value)
                {
                    if(String.IsNullOrEmpty(m_rowview["ma_gd"].ToString()) && p)
                    {
                        ExMessageBox.Show(920, "Chưa vào loại hóa đơn!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        p = false;
                        txtma_gd.IsFocus = true;
                    }
                    // A customer code is required for every voucher except when IsPXCLVT is set.
                    if (!IsPXCLVT)
                    {
                        if (String.IsNullOrEmpty(m_rowview["ma_kh"].ToString()) && p)
                        {

                            ExMessageBox.Show(925, "Chưa vào mã khách hàng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            p = false;
                            txtMa_kh.IsFocus = true;
                        }
                    }
                    if ((txtNgay_ct.Value == null || txtNgay_ct.Value.ToString() == "") && p)
                    {
                        ExMessageBox.Show(930, "Chưa vào ngày hạch toán!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        p = false;
                        txtNgay_ct.Focus();
                    }
                    // The date checks run in this order: the editor reports a valid value, the
                    // date is accepted by CheckValidNgayKs, it is not before the start date
                    // derived from M_NGAY_KY1, and it lies inside the optional
                    // M_NGAY_BAT_DAU..M_NGAY_KET_THUC window.
                    if (txtNgay_ct.Value != null && txtNgay_ct.Value.ToString() != "" && p)
                    {
                        if ((!txtNgay_ct.IsValueValid) && p)
                        {
                            ExMessageBox.Show(935, "Ngày hạch toán không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            p = false;
                            txtNgay_ct.Focus();
                        }
                        if ((!SysFunc.CheckValidNgayKs(StartupBase.SysObj, Convert.ToDateTime(txtNgay_ct.dValue))) && p)
                        {
                            ExMessageBox.Show(940, "Ngày hạch toán phải sau ngày khóa sổ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            p = false;
                            txtNgay_ct.Focus();
                        }
                        if (p)
                        {
                            if (Convert.ToDateTime(txtNgay_ct.dValue) < NgayTC.GetStartDate(Sys.Var.M_NGAY_KY1))
                            {
                                ExMessageBox.Show(945, "Ngày hạch toán phải sau ngày mở sổ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                p = false;
                                txtNgay_ct.Focus();
                            }
                        }

                        //Kiểm tra Từ ngày-Đến ngày
                        if (p && StartUp.M_NGAY_BAT_DAU != null
                            && (!txtNgay_ct.IsValueValid || txtNgay_ct.dValue < StartUp.M_NGAY_BAT_DAU ||
                                txtNgay_ct.dValue > StartUp.M_NGAY_KET_THUC))
                        {
                            ExMessageBox.Show(1024, "Ngày hạch toán không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            p = false;
                            txtNgay_ct.Focus();
                        }
                    }
                    // The ngay_lct checks apply only when M_ngay_lct is "1"; unlike the other
                    // checks, they leave the method immediately instead of clearing p.
                    if (p && StartUpTrans.M_ngay_lct.Equals("1"))
                    {
                        if (txtNgay_lct.Value == null || txtNgay_lct.Value.ToString() == "")
                        {
                            ExMessageBox.Show(950, "Chưa vào ngày lập px!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            txtNgay_lct.Focus();
                            return false;
                        }
                        if (!(txtNgay_lct.IsValueValid))
                        {
                            ExMessageBox.Show(955, "Ngày lập px không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            txtNgay_lct.Focus();
                            return false;
                        }
                    }
                    if (String.IsNullOrEmpty(m_rowview["ma_qs"].ToString()) && p)
                    {
                        ExMessageBox.Show(985, "Chưa vào quyển c.từ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        p = false;
                        txtMa_qs.IsFocus = true;

                    }
                    // With no detail rows, the method sends Alt+D1, adds an empty grid record and
                    // points the active cell at its ma_vt. Focus is queued at Background priority
                    // so that it runs after the dispatcher has processed the new record.
                    if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count == 0 && p)
                    {
                        ExMessageBox.Show(990, "Chưa vào chi tiết vật tư, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        p = false;
                        WinAPISenkey.SenKey(ModifierKeys.Alt, Key.D1);
                        GrdCt_AddNewRecord(null, null);
                        GrdCt.ActiveCell = (GrdCt.Records[0] as DataRecord).Cells["ma_vt"];
                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)delegate
                        {
                            GrdCt.Focus();
                        });
                    }

                    // Groups detail rows by the pair (ma_vt, ma_kho_i) and sums so_luong, where
                    // nulls add nothing; e.g. two rows for the same item and warehouse with 2 and
                    // 3 give one entry of 5.
                    var items = from pp in StartUpTrans.DsTrans.Tables[1].DefaultView.ToTable().AsEnumerable()
                                group pp by
                                    new
                                    {
                                        mvt = pp.Field<string>("ma_vt"),
                                        mkho = pp.Field<string>("ma_kho_i")
                                    } into g
                                select new { ma_vt = g.Key.mvt, ma_kho = g.Key.mkho, so_luong = g.Sum(x => x.Field<decimal?>("so_luong")) };
                    // dttemp is an empty clone of the detail schema, filled with one row per
                    // grouped pair.
                    DataTable dttemp = StartUpTrans.DsTrans.Tables[1].Clone();
                    if (items.ToArray().Length != 0)
                    {
                        foreach (var k in items)
                        {
                            var r = dttemp.NewRow();
                            r["ma_vt"] = k.ma_vt;
                            r["ma_kho_i"] = k.ma_kho;
                            r["so_luong"] = k.so_luong;
                            dttemp.Rows.Add(r);
                        }
                    }


                    // The loop stops at the first row that clears p. Rows after that row are
                    // neither checked nor stamped with the master's ma_ct, so_ct and ngay_ct.
                    for (int i = 0; (i < StartUpTrans.DsTrans.Tables[1].DefaultView.Count) && p; i++)
                    {
                        DataRowView m_rowview_ct = StartUpTrans.DsTrans.Tables[1].DefaultView[i];
                        m_rowview_ct["ma_ct"] = StartUpTrans.Ma_ct;
                        m_rowview_ct["so_ct"] = m_rowview["so_ct"];
                        m_rowview_ct["ngay_ct"] = m_rowview["ngay_ct"];

                        // A blank ma_vt ends validation at once, so the warehouse and account
                        // checks never run for that row.
                        if (String.IsNullOrEmpty((m_rowview_ct["ma_vt"].ToString())))
                        {
                            ExMessageBox.Show(995, "Chưa vào chi tiết vật tư, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            p = false;
                            GrdCt.ActiveCell = (GrdCt.Records[i] as DataRecord).Cells["ma_vt"];
                            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)delegate
                            {
                                GrdCt.Focus();
                            });
                            return false;
                        }
                        if (p && String.IsNullOrEmpty(m_rowview_ct["ma_kho_i"].ToString()))
                        {
                            ExMessageBox.Show(1001, "Chưa vào mã kho, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            p = false;
                            GrdCt.ActiveCell = (GrdCt.Records[i] as DataRecord).Cells["ma_kho_i"];
                            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)delegate
                            {
                                GrdCt.Focus();
                            });
                        }

                        // ma_nx_i and tk_vt are trimmed before the blank test, so a value made
                        // only of spaces counts as missing.
                        if (p && string.IsNullOrEmpty(m_rowview_ct["ma_nx_i"].ToString().Trim()))
                        {
                            ExMessageBox.Show(1015, "Chưa vào tk nợ, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            p = false;
                            GrdCt.ActiveCell = (GrdCt.Records[i] as DataRecord).Cells["ma_nx_i"];
                            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)delegate
                            {
                                GrdCt.Focus();
                            });
                        }
                        if (p && string.IsNullOrEmpty(m_rowview_ct["tk_vt"].ToString().Trim()))
                        {
                            ExMessageBox.Show(1025, "Chưa vào tk có, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            p = false;
                            GrdCt.ActiveCell = (GrdCt.Records[i] as DataRecord).Cells["tk_vt"];
                            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)delegate
                            {
                                GrdCt.Focus();
                            });
                        }
                        // int.Parse throws FormatException when gia_ton is empty or DBNull,
                        // because DBNull converts to an empty string. When gia_ton is 3 and
                        // M_SL0_NTXT_CK is not "1", a so_luong of 0 is rejected with message 1035.
                        if (int.Parse(m_rowview_ct["gia_ton"].ToString()) == 3)
                        {
                            if (StartUp.M_SL0_NTXT_CK != "1")
                            {
                                if (decimal.Parse(m_rowview_ct["so_luong"].ToString()) == 0)
                                {
                                    ExMessageBox.Show(1035,
                                        "Vật tư tính tồn kho theo phương pháp NTXT không được nhập số lượng = 0!",
                                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    p = false;
                                    GrdCt.ActiveCell = (GrdCt.Records[i] as DataRecord).Cells["so_luong"];
                                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)delegate
                                    {
                                        GrdCt.Focus();
                                    });
                                }
                            }
                        }
                    }

                    // Without IsNd51, a blank so_ct reloads the txtMa_qs lookup into
                    // StartUp.qsResult. It then copies mau_hd, so_seri and so_ct into the hddt
                    // fields when is_hddt is 1, and clears them otherwise.
                    if (!IsNd51)
                    {
                        if (String.IsNullOrEmpty(m_rowview["so_ct"].ToString().Trim()) && p)
                        {
                            ExMessageBox.Show(745, "Chưa vào số chứng từ!", MessageBoxButton.OK,
                                MessageBoxImage.Asterisk);
                            p = false;
                            txtSo_ct.Text = txtSo_ct.Text.Trim();
                            {
                                txtMa_qs.SearchInit();
                                if ((Int32)GetSd_hddt_yn(StartUp.qsResult["is_hddt"]) == 1)
                                {
                                    m_rowview["mau_hddt"] = StartUp.qsResult["mau_hd"].ToString();
                                    m_rowview["so_seri_hddt"] = StartUp.qsResult["so_seri"].ToString();
                                    // so_ct_hddt is right-aligned to the database width of so_ct;
                                    // e.g. "123" in a 12-character field becomes nine spaces
                                    // followed by "123".
                                    m_rowview["so_ct_hddt"] = StartUp.qsResult["so_ct"].ToString().Trim().PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_ct"), ' ');
                                }
                                else
                                {
                                    m_rowview["mau_hddt"] = string.Empty;
                                    m_rowview["so_seri_hddt"] = string.Empty;
                                    m_rowview["so_ct_hddt"] = string.Empty;
                                }
                            }
                            txtSo_ct.Focus();
                        }
                    }
                    else
                    {
                        // In the IsNd51 branch the lookup is refreshed first. A blank so_ct is
                        // replaced by a new number from GetNewSoct for the current book before the
                        // hddt fields are reloaded.
                        if (p)
                            txtMa_qs.SearchInit();
                        if (String.IsNullOrEmpty(m_rowview["so_ct"].ToString()) && p)
                        {
                            ExMessageBox.Show(770, "Chưa vào số hóa đơn!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            p = false;
                            txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, txtMa_qs.Text);
                            txtMa_qs.SearchInit();
                            if ((Int32)GetSd_hddt_yn(StartUp.qsResult["is_hddt"]) == 1)
                            {
                                m_rowview["mau_hddt"] = StartUp.qsResult["mau_hd"].ToString();
                                m_rowview["so_seri_hddt"] = StartUp.qsResult["so_seri"].ToString();
                                m_rowview["so_ct_hddt"] = StartUp.qsResult["so_ct"].ToString().Trim().PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_ct"), ' ');
                            }
                            else
                            {
                                m_rowview["mau_hddt"] = string.Empty;
                                m_rowview["so_seri_hddt"] = string.Empty;
                                m_rowview["so_ct_hddt"] = string.Empty;
                            }
                        }


                        // The range check runs only when so_ct_hddt0, so_seri_hddt0 and mau_hddt0
                        // are all blank in Rows[iRow]. It passes the row's transform, so_ct1 and
                        // so_ct2 to CheckSo_ct; on failure a fresh number is generated, the hddt
                        // fields are reloaded and p is cleared.
                        if (StartUpTrans.DsTrans.Tables[0].Rows[iRow]["so_ct_hddt0"].ToString().Trim() == string.Empty &&
                            StartUpTrans.DsTrans.Tables[0].Rows[iRow]["so_seri_hddt0"].ToString().Trim() == string.Empty
                            &&
                            StartUpTrans.DsTrans.Tables[0].Rows[iRow]["mau_hddt0"].ToString().Trim() == string.Empty)
                            if (p && !CheckSo_ct(
                                StartUpTrans.DsTrans.Tables[0].Rows[iRow]["transform"].ToString(),
                                Sys.Data.ToDec(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["so_ct1"]),
                                Sys.Data.ToDec(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["so_ct2"]),
                                txtSo_ct.Text.Trim()))
                            {
                                ExMessageBox.Show(775, "Số hóa đơn không thuộc ký hiệu hiện hành!",
                                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, txtMa_qs.Text);
                                txtMa_qs.SearchInit();
                                if ((Int32)GetSd_hddt_yn(StartUp.qsResult["is_hddt"]) == 1)
                                {
                                    m_rowview["mau_hddt"] = StartUp.qsResult["mau_hd"].ToString();
                                    m_rowview["so_seri_hddt"] = StartUp.qsResult["so_seri"].ToString();
                                    m_rowview["so_ct_hddt"] = StartUp.qsResult["so_ct"].ToString().Trim().PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_ct"), ' ');
                                }
                                else
                                {
                                    m_rowview["mau_hddt"] = string.Empty;
                                    m_rowview["so_seri_hddt"] = string.Empty;
                                    m_rowview["so_ct_hddt"] = string.Empty;
                                }
                                p = false;
                            }
                    }
                }
            }
            return p;
        }

        /// <summary>
        /// Runs CheckKhHddt with the customer code, using an empty string for null, and the trimmed
        /// current unit code, and returns the result set as the caller receives it.
        /// </summary>
        private DataSet CheckKhHddt(string ma_kh)
        {
            string query = "Exec CheckKhHddt @ma_kh, @ma_dvcs";
            var cmd = new SqlCommand(query);
            cmd.Parameters.AddWithValue("@ma_kh", ma_kh ?? string.Empty);
            cmd.Parameters.AddWithValue("@ma_dvcs", StartupBase.SysObj.M_ma_dvcs.Trim());
            DataSet ds = Sql.ExcuteReader(cmd);
            return ds;
        }
        #region V_Buttons
        /// <summary>
        /// Does nothing when no voucher is loaded (blank stt_rec) or when IsPXCLVT is set. It
        /// continues only when the copy dialog returns true, then applies SetValueByMa_gd to the
        /// new copy.
        /// </summary>
        private void V_Copy()
        {
            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim()))
                return;
            if (IsPXCLVT)
                return;
            _formcopy = new FrmCopy();
            if (_formcopy.ShowDialog() != true) return;
            OnCopy();
            SetValueByMa_gd();
        }
        /// <summary>
        /// currActionTask is set to Copy before the key is requested, so it stays Copy even when
        /// NewTrans returns an empty key and the method stops.
        /// </summary>
        private void OnCopy()
        {
            currActionTask = ActionTask.Copy;
            string stt_rec = DataProvider.NewTrans(StartupBase.SysObj, StartUpTrans.Ma_ct, Sys.Option.M_WS_ID);
            if (string.IsNullOrEmpty(stt_rec)) return;

            // DsVitual keeps a copy of the whole dataset as it was before the new master and
            // detail rows are added.
            DsVitual = StartUpTrans.DsTrans.Copy();

            //Copy dong dang chon tao dong master moi
            DataRow row = StartUpTrans.DsTrans.Tables[0].NewRow();
            // The new master starts as a value copy of the row at iRow, which is the source
            // voucher in the unfiltered table.
            row.ItemArray = StartUpTrans.DsTrans.Tables[0].Rows[iRow].ItemArray;

            // e-invoice state, print count and exchange-rate fields are reset on the copy.
            // sd_hddt_yn is zeroed only when the M_SD_HDDT option is "0"; otherwise it keeps the
            // source's value.
            if (Sys.Option.M_SD_HDDT.Equals("0")) row["sd_hddt_yn"] = 0;//mac dinh ko dung hddt
            row["tinh_trang_hddt"] = 0;
            row["convert_hddt"] = 0;
            row["mau_hddt"] = DBNull.Value;
            row["so_seri_hddt"] = DBNull.Value;
            row["so_ct_hddt"] = DBNull.Value;
            row["ma_hddt"] = DBNull.Value;
            row["ma_tt"] = DBNull.Value;
            row["so_ct_hddt0"] = DBNull.Value;
            row["so_seri_hddt0"] = DBNull.Value;
            row["mau_hddt0"] = DBNull.Value;
            row["ty_gia_hd"] = DBNull.Value;
            row["sl_in"] = 0;
            
            row["stt_rec"] = stt_rec;
            
            // The date comes from FrmCopy.ngay_ct as chosen in the copy dialog. It is set before
            // GetDMQS because the book lookup uses this date.
            row["ngay_ct"] = FrmCopy.ngay_ct;
            row["status"] = StartUpTrans.DmctInfo["ma_post"];

            row["is_qlinso"] = 1;

            // GetDMQS picks a book for the new date and user, given the source's book code. A
            // blank result leaves so_ct empty instead of asking GetNewSoct for a number.
            row["ma_qs"] = GetDMQS(StartupBase.SysObj, StartUpTrans.Ma_ct, Convert.ToDateTime(row["ngay_ct"]), Sys.User.M_User_Id, row["ma_qs"].ToString().Trim());


            if (row["ma_qs"].ToString().Trim() != "")
                row["so_ct"] = GetNewSoct(StartupBase.SysObj, row["ma_qs"].ToString());
            else
                row["so_ct"] = "";
            row["so_cttmp"] = row["so_ct"];

            txtMa_qs.SearchInit();
            DataRow m_rowRes = txtMa_qs.RowResult;
            // The hddt fields are filled only when the lookup returned a row whose is_hddt is 1;
            // otherwise they stay DBNull from the reset above.
            if ((m_rowRes != null) && ((Int32)GetSd_hddt_yn(m_rowRes["is_hddt"]) == 1))
            {
                row["mau_hddt"] = m_rowRes["mau_hd"].ToString();
                row["so_seri_hddt"] = m_rowRes["so_seri"].ToString();
                row["so_ct_hddt"] = row["so_ct"].ToString().Trim().PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_ct"), ' ');

            }


            // A ma_gd of "7" is replaced by the default from DmctInfo. The later XB test runs
            // afterwards, so for Para "XB" ma_gd always ends as "1".
            if (row["ma_gd"].ToString().Trim() == "7")
                row["ma_gd"] = StartUpTrans.DmctInfo["ma_gd"];
            if (StartUp.Para == "XB")
                row["ma_gd"] = "1";
            row["t_tien_cl_nt"] = 0;
            row["t_tien_cl"] = 0;
            
            row["doc_ids"] = "";
            row["doc_files"] = "";
            StartUpTrans.DsTrans.Tables[0].Rows.Add(row);
           
            //Copy cac dong details
            if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
            {
                // The detail view still shows the source voucher here, because the filter is
                // changed only after the merge. ToTable returns a detached copy whose rows are
                // rekeyed and cleared before being merged into table 1.
                DataTable dtCopy = StartUpTrans.DsTrans.Tables[1].DefaultView.ToTable();

                // The lookup is sorted by ma_kho,ma_vt so that FindRows can match the key pair;
                // tk_vt is overwritten only when a match exists and its tk_vt is not blank.
                DataTable dtListItems = GetListTk_vt(dtCopy, "ma_kho_i", "ma_vt");
                dtListItems.DefaultView.Sort = "ma_kho,ma_vt";
                foreach (DataRow dr in dtCopy.Rows)
                {
                    dr["tien_cl_nt"] = 0;
                    dr["tien_cl"] = 0;

                    dr["stt_rec_dhb"] = "";
                    dr["stt_rec0_dhb"] = "";
                    dr["stt_rec"] = stt_rec;
                    dr["gia"] = 0;
                    dr["tien"] = 0;
                    dr["gia_nt"] = 0;
                    dr["tien_nt"] = 0;
                    string ma_kho = dr["ma_kho_i"].ToString().Trim();
                    string ma_vt = dr["ma_vt"].ToString().Trim();
                    DataRowView[] ft = dtListItems.DefaultView.FindRows(new object[] { ma_kho, ma_vt });
                    if (ft.Length == 0)
                        continue;
                    string sotemp = ft[0]["tk_vt"].ToString().Trim();
                    if (sotemp != "")
                        dr["tk_vt"] = sotemp;

                }
                StartUpTrans.DsTrans.Tables[1].Merge(dtCopy, true, MissingSchemaAction.Ignore);
            }
            // iRow must be moved to the new last row and the filter set to the new key before the
            // refresh calls below, since they read DefaultView[0].
            iRow_old = iRow;
            iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;

            //Hien thi Filter update
            StartUp.DataFilter(stt_rec);
            IsEInvoice = false;
            IsInEInvoice.Value = IsEInvoice;
            IsInEditMode.Value = true;
            SetReadOnlyByMa_gd();
            this.UpdateTonKho();
            // Focus is queued until the form has redrawn the copied voucher: the customer field
            // for Para "XB", otherwise the ma_gd field.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)delegate
            {
                if (StartUp.Para == "XB") txtMa_kh.IsFocus = true;
                else txtma_gd.IsFocus = true;
            });
        }

        /// <summary>
        /// Table 0's first row is removed from the browse copy, so browse index i maps back to
        /// table row i + 1; e.g. picking the first browse record sets iRow to 1.
        /// </summary>
        private void V_Xem()
        {
            currActionTask = ActionTask.View;
            DataTable dtView = StartUpTrans.DsTrans.Tables[0].Copy();
            dtView.Rows.RemoveAt(0);
            var frm = new FormView(StartupBase.SysObj, dtView.DefaultView, StartUpTrans.DsTrans.Tables[1].DefaultView, StartUp.stringBrowse1,
                StartUp.stringBrowse2, "stt_rec");
            frm.frmBrw.Title = StartUp.M_Tilte;
            FreeCodeFieldLib.InitFreeCodeField(StartupBase.SysObj, frm.frmBrw.oBrowseCt, StartUpTrans.Ma_ct, 1);
            frm.frmBrw.LanguageID = "Insoctpxd_5";
            frm.ShowDialog();
            // The method returns without changing the shown voucher when nothing is selected, when
            // the active record is not a DataRecord, when the index is negative, or when the grid
            // source is not a DataView.
            if (frm.DataGrid.ActiveRecord == null) return;
            if (!frm.DataGrid.ActiveRecord.GetType().Name.Equals("DataRecord")) return;
            var row = frm.DataGrid.ActiveRecord as DataRecord;
            if (row == null) return;
            int i = row.Index;
            if (i < 0) return;
            var dataview = frm.DataGrid.DataSource as DataView;
            if (dataview == null) return;
            string key = dataview[i]["stt_rec"].ToString();
            iRow = i + 1;
            StartUp.DataFilter(key);
            IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
            UpdateTonKho("2");
        }
        /// <summary>
        /// The Closed handler refreshes column visibility for whatever voucher the search left on
        /// screen. UpdateTonKho("2") runs after the modal dialog returns, and any exception is
        /// passed to ErrorLog.CatchMessage.
        /// </summary>
        private void V_Tim()
        {
            try
            {
                currActionTask = ActionTask.View;
                FrmSearchInsoctpxd frmItem = new FrmSearchInsoctpxd(StartUpTrans.filterId, StartUp.tableList);
                frmItem.Closed += _FrmTim_Closed;
                frmItem.ShowDialog();
                UpdateTonKho("2");
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void _FrmTim_Closed(object sender, EventArgs e)
        {
            IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
        }

        /// <summary>
        /// UPDATE PRINT DATA TO PRINT
        /// </summary>
        private void V_In()
        {
            // StartUp.qsResult is filled before the print dialog is shown: first from the txtMa_qs
            // lookup row, then from GetDmqsInfo with the trimmed book code when the lookup returns
            // null.
            var frm = new FrmPrintInsoctpxd(IsNd51);
            txtMa_qs.SearchInit();
            StartUp.qsResult = txtMa_qs.RowResult;

            if (StartUp.qsResult == null)
                StartUp.qsResult = StartUp.GetDmqsInfo(txtMa_qs.Text.Trim());

            frm.ShowDialog();
        }

        /// <summary>
        /// The single row takes M_PHONE from the column's DefaultValue, so the returned table
        /// carries Sys.Option.M_PHONE as read when this method runs.
        /// </summary>
        private DataTable CreateTableInfo()
        {
            DataTable tableInfo = new DataTable("TableInfo");
            var phone = new DataColumn("M_PHONE", typeof(string));
            phone.DefaultValue = Sys.Option.M_PHONE;
            tableInfo.Columns.Add(phone);
            DataRow r = tableInfo.NewRow();


            tableInfo.Rows.Add(r);
            return tableInfo;
        }
        #endregion V_Buttons

        #region Events================================================
        #region Declaration variable object for xamdatagrid and set visible columns
        /// <summary>
        /// The refresh runs in a fixed sequence: currency-bound fields and language, the sua_tien
        /// and px_gia_dd flags, the detail grid fields, the exchange-rate label, and the header
        /// info tab.
        /// </summary>
        private void IsVisibilityFieldsXamDataGrid(string ma_nt)
        {
            IsVisibilityFieldsXamDataGridByMa_NT(ma_nt);
            IsVisibilityFieldsXamDataGridBySua_Tien();
            IsVisibilityFieldsXamDataGridByPx_gia_dd();
            LoadCtGridField();
            SetLabelTyGiaHD();
            setVisibilitytabPHInfo();
        }

        private void IsVisibilityFieldsXamDataGridByMa_NT(string ma_nt)
        {
            // The currency is read again from the current master row rather than from the
            // argument. Voucher_Ma_nt0.Value is true only when ma_nt equals M_ma_nt0 exactly,
            // without trimming.
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0);
            binding_ma_nt1(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim());
            ChangeLanguage();
        }

        private void IsVisibilityFieldsXamDataGridBySua_Tien()
        {
            // The flag is true only when the trimmed value is "1"; null, blank or any other value
            // clears it.
            IsCheckedSua_tien.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString().Trim() == "1";
        }
        private void IsVisibilityFieldsXamDataGridByPx_gia_dd()
        {
            IsCheckedPx_gia_dd.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["px_gia_dd"].ToString().Trim() == "1";
        }
        #endregion Declaration variable
        #endregion Events
    }
}
