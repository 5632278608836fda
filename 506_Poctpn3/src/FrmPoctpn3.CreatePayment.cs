/*
 * Event handlers and helpers of FrmPoctpn3 that work on the voucher in StartUpTrans.DsTrans. The
 * first view row of Tables[0] is the master record that the voucher-linking methods read and
 * write. The main path starts in btnLapPc_Click. It gathers accounts and an amount through
 * get_tienTKKT and lets the user confirm them in FrmTaoPc. It then takes a PC1 or BN1 number,
 * sends the values to CreatePC1, stores stt_rec_pc, so_ct_pc and ma_ct_pc on the master row, and
 * calls btnViewPC1_Click to check the result. Other handlers drill down from document numbers,
 * refuse deletion when CheckCocp reports a match, and queue background recalculations when tax or
 * customer fields change.
 */
using System;
using System.Data;
using System.Windows.Controls;
using System.Windows.Markup;
using JalroTra;
using SmVoucherLib;
using static JalroTra.Sys;
using Infragistics.Windows.DataPresenter;
using SmDefine;
using System.Windows;
using System.Linq;
using SysLib;
using Infragistics.Windows.DataPresenter.Events;
using System.Windows.Input;
using System.Windows.Threading;
using System.Data.SqlClient;
using SmErrorLib;
using SmReport;
using Infragistics.Windows.Editors;
using Sql = JalroTra.Sql;

namespace Poctpn3
{
    public partial class FrmPoctpn3 : FormTrans
    {
        /// <summary>
        /// Drills down from a document number clicked in the so_ct_pb panel. The TextBlock text has
        /// its leading and trailing commas stripped (for example "PN001," becomes "PN001") and is
        /// matched against the whitespace-trimmed so_ct of TablePB. Nothing happens when no row
        /// matches.
        /// </summary>
        private void pnlSo_ct_pb_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TextBlock txt = e.Source as TextBlock;
            String text = txt.Text.Trim(',');

            DataRow row = TablePB.Rows.Cast<DataRow>().FirstOrDefault(x => x["so_ct"].ToString().Trim() == text);
            if (row == null)
                return;

            String ma_ct = row["ma_ct"].ToString();
            String stt_rec = row["stt_rec"].ToString();

            // Any code other than exactly "DMO" goes to EditVoucherFromBrowse with the current
            // process name. In the else branch ma_ct is "DMO", so the key built there is always
            // "so_ct_dmo".
            if (ma_ct != "DMO")
                LorlaNor.SysFunc.EditVoucherFromBrowse(ma_ct, stt_rec, StartupBase.SysObj.M_ProcessName);
            else
            {
                String c = "so_ct_" + ma_ct.Trim().ToLower();
                LorlaNor.BrowseHelper.DrillDownCodeBy(c, stt_rec);
            }
        }

        /// <summary>
        /// When a grid row becomes active, looks up its so_ct_pb in the table named by
        /// DmctInfo["m_ctgtdbf"] and shows the first value in lblSo_ct_pb. The label is emptied
        /// when the query returns no data set, no table or no rows.
        /// </summary>
        private void GrdCtgt_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            DataRecord record = GrdCtgt.ActiveRecord as DataRecord;
            if (record != null)
            {
                // stt_rec and stt_rec0 are read by position (ItemArray indexes 1 and 2), so they
                // depend on the column order of the grid's source row, not on column names.
                string stt_rec = ((record.DataItem as DataRowView).Row.ItemArray[1].ToString());
                string stt_rec0 = ((record.DataItem as DataRowView).Row.ItemArray[2].ToString());
                // Only the table name is concatenated into the SQL text; the key values go in as
                // parameters. stt_rec0 is trimmed on the database side and has all spaces removed
                // on this side, so a stored " 001" still matches "001".
                SqlCommand sqlCommand = new SqlCommand("SELECT so_ct_pb FROM " + StartUpTrans.DmctInfo["m_ctgtdbf"].ToString() + " WHERE stt_rec = @Stt_rec AND RTRIM(LTRIM(stt_rec0)) = @stt_rec0");
                sqlCommand.Parameters.Add("@stt_rec", SqlDbType.VarChar, 50).Value = stt_rec;
                sqlCommand.Parameters.Add("@stt_rec0", SqlDbType.VarChar, 50).Value = stt_rec0.Replace(" ", "");

                DataSet dsPB = Sql.ExcuteReader(sqlCommand);
                if (dsPB != null && dsPB.Tables.Count > 0 && dsPB.Tables[0].Rows.Count > 0)
                    lblSo_ct_pb.Text = dsPB.Tables[0].Rows[0][0].ToString();
                else
                    lblSo_ct_pb.Text = "";
            }
        }

        /// <summary>
        /// Delete guard: when the system variable M_CP_NHIEU_PN_CK is "1" and StartUp.CheckCocp
        /// returns true for the master stt_rec, shows a message and returns false to refuse
        /// deletion. In every other case it returns true.
        /// </summary>
        protected override bool CheckCanDelete()
        {
            //M_CP_NHIEU_PN: cho phep nhap nhieu lan chi phi
            string CP_NHIEU_PN_CK = StartupBase.SysObj.GetSysVar("M_CP_NHIEU_PN_CK").ToString();
            if (CP_NHIEU_PN_CK == "1")
            {
                if (StartUp.CheckCocp(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()))
                {
                    ExMessageBox.Show(5, "Đã có chứng từ chi phí cho phiếu nhập mua!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Builds paired lines in tableTK from the master row, each detail row (Tables[1]) and each
        /// tax row (Tables[2]). Each second line of a pair swaps tk and tk_du and moves the amount
        /// between t_no and t_co. It then keeps the lines whose tk equals ma_nx and returns their
        /// distinct tk_du values as a comma-separated list, plus the sum of their t_co. Example:
        /// ma_nx 331 with no tk_i or ma_kh_i, one detail (tk_vt 1561, tien_nt 1000) and one tax row
        /// (tk_thue_no 1331, t_thue_nt 100) give dstk_no "1561, 1331" and tien 1100.
        /// </summary>
        TT_Tkkt get_tienTKKT()
        {
            TT_Tkkt ttTKKT = new TT_Tkkt();
            ttTKKT.dstk_no = "";
            ttTKKT.tien = 0;
            DataTable tableTK = new DataTable();
            tableTK.Columns.Add(new DataColumn("tk", typeof(string)));
            tableTK.Columns.Add(new DataColumn("tk_du", typeof(string)));
            tableTK.Columns.Add(new DataColumn("t_no", typeof(decimal)));
            tableTK.Columns.Add(new DataColumn("t_co", typeof(decimal)));

            DataTable master = StartUpTrans.DsTrans.Tables[0].DefaultView.ToTable();
            DataTable detail = StartUpTrans.DsTrans.Tables[1].DefaultView.ToTable();
            DataTable detailTT = StartUpTrans.DsTrans.Tables[2].DefaultView.ToTable();

            int count1 = detail.Rows.Count;
            int count2 = detailTT.Rows.Count;
            // With no detail rows and no tax rows the result is an empty account list and a zero
            // amount.
            if (count1 == 0 && count2 == 0)
                return ttTKKT;
            for (int i = 0; i < count1; i++)
            {
                DataRow dr = tableTK.NewRow();
                DataRow dr2 = tableTK.NewRow();
                dr["tk"] = detail.Rows[i]["tk_vt"].ToString();
                dr["tk_du"] = master.Rows[0]["ma_nx"].ToString();
                // When tk_i is blank or equals ma_nx, and ma_kh_i is blank or equals ma_kh, the
                // line uses tien_nt; otherwise it uses tien_nt0. A blank or non-numeric value
                // makes decimal.Parse throw.
                if ((master.Rows[0]["tk_i"].ToString().Trim().Equals("") || master.Rows[0]["tk_i"].ToString().Trim().Equals(master.Rows[0]["ma_nx"].ToString().Trim()))
                    && (master.Rows[0]["ma_kh_i"].ToString().Trim().Equals("") || master.Rows[0]["ma_kh_i"].ToString().Trim().Equals(master.Rows[0]["ma_kh"].ToString().Trim())))
                {
                    dr["t_no"] = decimal.Parse(detail.Rows[i]["tien_nt"].ToString());
                }
                else
                {
                    dr["t_no"] = decimal.Parse(detail.Rows[i]["tien_nt0"].ToString());
                }
                dr["t_co"] = 0;
                // The mirror line credits ma_nx with the same amount against tk_vt, so it is one
                // of the lines the final filter keeps for each detail row.
                dr2["tk"] = master.Rows[0]["ma_nx"].ToString();
                dr2["tk_du"] = detail.Rows[i]["tk_vt"].ToString();
                dr2["t_no"] = 0;
                dr2["t_co"] = dr["t_no"];
                tableTK.Rows.Add(dr);
                tableTK.Rows.Add(dr2);
                DataRow dr3 = tableTK.NewRow();
                DataRow dr12 = tableTK.NewRow();
                // This condition is the exact negation of the one above. So cp_nt is carried only
                // when tk_i or ma_kh_i differs from the master values; otherwise dr3 and dr12 are
                // zero-amount lines.
                if (!(master.Rows[0]["tk_i"].ToString().Trim().Equals("") || master.Rows[0]["tk_i"].ToString().Trim().Equals(master.Rows[0]["ma_nx"].ToString().Trim()))
                    || !(master.Rows[0]["ma_kh_i"].ToString().Trim().Equals("") || master.Rows[0]["ma_kh_i"].ToString().Trim().Equals(master.Rows[0]["ma_kh"].ToString().Trim())))
                {
                    // The account is tk_i, or ma_nx when tk_i is blank after removing spaces. With
                    // tk_i blank and only ma_kh_i differing, dr3 lands on ma_nx and its cp_nt is
                    // counted in the total.
                    dr3["tk"] = string.IsNullOrEmpty(master.Rows[0]["tk_i"].ToString().Replace(" ", "")) ? master.Rows[0]["ma_nx"].ToString() : master.Rows[0]["tk_i"].ToString();
                }
                else
                {
                    dr3["tk"] = "";
                }
                dr3["tk_du"] = detail.Rows[i]["tk_vt"].ToString();
                if (!(master.Rows[0]["tk_i"].ToString().Trim().Equals("") || master.Rows[0]["tk_i"].ToString().Trim().Equals(master.Rows[0]["ma_nx"].ToString().Trim()))
                    || !(master.Rows[0]["ma_kh_i"].ToString().Trim().Equals("") || master.Rows[0]["ma_kh_i"].ToString().Trim().Equals(master.Rows[0]["ma_kh"].ToString().Trim())))
                {
                    dr3["t_co"] = decimal.Parse(detail.Rows[i]["cp_nt"].ToString());
                }
                else
                {
                    dr3["t_co"] = 0;
                }
                dr3["t_no"] = 0;
                // dr12 swaps the accounts of dr3 and moves its credit amount to the debit side.
                dr12["tk"] = dr3["tk_du"];
                dr12["tk_du"] = dr3["tk"];
                dr12["t_no"] = dr3["t_co"];
                dr12["t_co"] = 0;

                tableTK.Rows.Add(dr3);
                tableTK.Rows.Add(dr12);
            }

            for (int i = 0; i < count2; i++)
            {
                DataRow dr = tableTK.NewRow();
                // A tax row is credited to tk_i only when tk_i is set and ma_kh_i matches the tax
                // row's ma_kh while differing from the master ma_kh. Every other tax row is
                // credited to ma_nx and so counts toward the total.
                if (!master.Rows[0]["tk_i"].ToString().Trim().Equals("") && master.Rows[0]["ma_kh_i"].ToString().Trim().Equals(detailTT.Rows[i]["ma_kh"].ToString().Trim()) 
                    && !master.Rows[0]["ma_kh_i"].ToString().Trim().Equals(master.Rows[0]["ma_kh"].ToString().Trim()))
                {
                    dr["tk"] = master.Rows[0]["tk_i"].ToString();
                }
                else
                {
                    dr["tk"] = master.Rows[0]["ma_nx"].ToString();
                }
                dr["tk_du"] = detailTT.Rows[i]["tk_thue_no"].ToString();
                dr["t_no"] = 0;
                // t_co receives the text of t_thue_nt, which the decimal column converts on
                // assignment; the mirror line below carries the same value as a debit.
                dr["t_co"] = detailTT.Rows[i]["t_thue_nt"].ToString();
                tableTK.Rows.Add(dr);
                DataRow dr2 = tableTK.NewRow();
                dr2["tk"] = dr["tk_du"];
                dr2["tk_du"] = dr["tk"];
                dr2["t_no"] = dr["t_co"];
                dr2["t_co"] = 0;
                tableTK.Rows.Add(dr2);
            }
            // The pattern has no wildcards, so LIKE acts as an equality test against ma_nx with
            // its spaces removed.
            tableTK.DefaultView.RowFilter = "tk like '" + master.Rows[0]["ma_nx"].ToString().Replace(" ", "") + "'";
            DataTable temp1 = tableTK.DefaultView.ToTable();
            count1 = temp1.Rows.Count;
            bool bla = true;
            for (int i = 0; i < count1; i++)
            {
                String s = temp1.Rows[i]["tk_du"].ToString().Trim();
                // Accounts are de-duplicated by a substring test on the text built so far, and bla
                // marks the first entry so it is written without the ", " separator. Every
                // filtered line's t_co is added to tien, whether or not its account was new.
                if (!ttTKKT.dstk_no.Contains(temp1.Rows[i]["tk_du"].ToString().Trim()))
                {
                    if (bla)
                    {
                        ttTKKT.dstk_no += temp1.Rows[i]["tk_du"].ToString().Trim();
                        bla = false;
                    }
                    else
                    {
                        ttTKKT.dstk_no = ttTKKT.dstk_no + ", " + temp1.Rows[i]["tk_du"].ToString().Trim();
                    }
                }
                ttTKKT.tien += decimal.Parse(temp1.Rows[i]["t_co"].ToString());
            }

            return ttTKKT;
        }
        /// <summary>
        /// Creates a linked PC1 or BN1 voucher for the current record. The dialog and creation
        /// happen only when StartUp.IsTkKt accepts ma_nx, the user has Add permission on the PC1
        /// menu entry, master status is "2" and no stt_rec_pc is linked yet.
        /// </summary>
        private void btnLapPc_Click(object sender, RoutedEventArgs e)
        {
            if (!StartUp.IsTkKt(txtMa_nx.Text.Trim()))
                return;
            bool test = false;
            string n = "";
            // dt holds the single row of values later sent to CreatePC1; its column names are the
            // keys CreatePC1 reads.
            DataTable dt = new DataTable();
            dt.Columns.Add("ma_gd", typeof(string));
            dt.Columns.Add("ma_kh", typeof(string));
            dt.Columns.Add("nguoinhan", typeof(string));
            dt.Columns.Add("lydochi", typeof(string));
            dt.Columns.Add("ma_ct", typeof(string));
            dt.Columns.Add("stt_rec", typeof(string));
            dt.Columns.Add("stt_recPC", typeof(string));
            dt.Columns.Add("ty_gia", typeof(decimal));
            dt.Columns.Add("ty_giaf", typeof(decimal));
            dt.Columns.Add("ma_qs", typeof(string));
            dt.Columns.Add("so_ct", typeof(string));
            dt.Columns.Add("tk_no", typeof(string));
            dt.Columns.Add("tk_co", typeof(string));
            dt.Columns.Add("t_tien_tt", typeof(decimal));
            dt.Columns.Add("ma_nt", typeof(string));
            // menu_id comes from the first command row whose ma_ct matches PC1, and the permission
            // check uses it even when a BN1 voucher is created later.
            string menu_id = StartupBase.SysObj.ExcuteScalar(new SqlCommand("Select top 1 menu_id From command Where ma_ct like 'PC1'")).ToString().Trim();
            if (LorlaNor.SysFunc.CheckPermission(StartupBase.SysObj, ActionTask.Add, menu_id))
            {
                if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["status"].ToString().Equals("2"))
                {
                    if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pc"].ToString().Trim() == "")
                    {
                        test = true;
                        if (test)
                        {
                            int kind = 0;
                            // kind is 1 when the amount in txtT_tt_Nt0 exceeds M_MUC_TIEN_PT1,
                            // otherwise the count of dmtknh rows matching ma_nx. Any positive
                            // value starts FrmTaoPc with kind 2, zero with kind 1. Example: a
                            // limit of 20,000,000 and an amount of 25,000,000 gives kind 2 without
                            // querying dmtknh.
                            if (txtT_tt_Nt0.nValue > Convert.ToDecimal(StartupBase.SysObj.GetSysVar("M_MUC_TIEN_PT1")))
                                kind = 1;
                            else
                            {
                                SqlCommand cmd = new SqlCommand();
                                cmd.CommandText = "SELECT COUNT(1) FROM dmtknh WHERE tk LIKE @tk";
                                cmd.Parameters.Add(new SqlParameter("@tk", SqlDbType.VarChar)).Value = txtMa_nx.Text.Trim();
                                kind = (int)StartupBase.SysObj.ExcuteScalar(cmd);
                            }
                            DataRow newrow = dt.NewRow();
                            dt.Rows.Add(newrow);
                            if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pc"].ToString().Trim() == "")
                            {
                                FrmTaoPc frmTaoPc = new FrmTaoPc();
                                frmTaoPc.DataContext = dt.DefaultView;
                                frmTaoPc.kind = kind > 0 ? 2 : 1;
                                frmTaoPc.txtMa_qs_pc.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs_pc"].ToString();
                                frmTaoPc.txtso_ct_pc.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_pc"].ToString().Trim().PadLeft(frmTaoPc.txtso_ct_pc.MaxLength);
                                frmTaoPc.txtnguoi_nhan.Text = txtOng_ba.Text; 
                                frmTaoPc.txtMa_kh.Text = txtMa_kh.Text;
                                frmTaoPc.Ma_nt_ht = cbMa_nt.Text;
                                frmTaoPc.so_hd = txtSo_ct.Text.Trim();
                                frmTaoPc.ngay_hd = txtNgay_ct.dValue.ToShortDateString();
                                frmTaoPc.filterma_qs = txtMa_qs.Filter;
                                // The debit accounts and amount shown in the dialog come from
                                // get_tienTKKT, and the credit account is ma_nx as typed. All
                                // three are read back from the dialog's fields after it closes.
                                TT_Tkkt ttTKKT = get_tienTKKT();
                                frmTaoPc.txt_tk_no.Text = ttTKKT.dstk_no;
                                frmTaoPc.txt_tk_co.Text = txtMa_nx.Text;
                                frmTaoPc.txt_tien_tt.Text = ttTKKT.tien.ToString();
                                frmTaoPc.ShowDialog();
                                // Cancelling clears the four link fields on the master row and
                                // leaves test false, so CreatePC1 is not called.
                                if (!frmTaoPc.isOk)
                                {
                                    test = false;
                                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs_pc"] = "";
                                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_pc"] = "";
                                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_ct_pc"] = "";
                                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pc"] = "";
                                }
                                else
                                {
                                    // n is what DataProvider.NewTrans returns for PC1 when the
                                    // dialog's txtKind is "1" and for BN1 otherwise. The same
                                    // choice sets ma_ct here and ma_ct_pc on the master row.
                                    dt = dt.Copy();
                                    if (frmTaoPc.txtKind.Text.Equals("1"))
                                        n = DataProvider.NewTrans(StartupBase.SysObj, "PC1", Option.M_WS_ID);
                                    else
                                        n = DataProvider.NewTrans(StartupBase.SysObj, "BN1", Option.M_WS_ID);

                                    dt.Rows[0]["ma_gd"] = frmTaoPc.txtMa_gd.Text;
                                    dt.Rows[0]["ma_kh"] = frmTaoPc.txtMa_kh.Text;
                                    dt.Rows[0]["nguoinhan"] = frmTaoPc.txtnguoi_nhan.Text;
                                    dt.Rows[0]["lydochi"] = frmTaoPc.txtlydo_chi.Text;
                                    dt.Rows[0]["ma_ct"] = frmTaoPc.txtKind.Text.Equals("1") ? "PC1" : "BN1";
                                    dt.Rows[0]["stt_rec"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];
                                    dt.Rows[0]["stt_recPC"] = n;
                                    // Both rates are 1 when the dialog's currency equals
                                    // Option.M_MA_NT0; otherwise they are txtTy_gia's Rate and
                                    // RateF.
                                    dt.Rows[0]["ty_gia"] = frmTaoPc.tbl_ma_nt.Text.Equals(Option.M_MA_NT0) ? 1 : txtTy_gia.Rate;
                                    dt.Rows[0]["ty_giaf"] = frmTaoPc.tbl_ma_nt.Text.Equals(Option.M_MA_NT0) ? 1 : txtTy_gia.RateF;
                                    dt.Rows[0]["ma_qs"] = frmTaoPc.txtMa_qs_pc.Text;
                                    // so_ct is left-padded with spaces to the length
                                    // GetDatabaseFieldLength reports. t_tien_tt uses
                                    // decimal.Parse, so non-numeric text in the dialog throws at
                                    // that step.
                                    dt.Rows[0]["so_ct"] = frmTaoPc.txtso_ct_pc.Text.PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_ct"));
                                    dt.Rows[0]["tk_no"] = frmTaoPc.txt_tk_no.Text;
                                    dt.Rows[0]["tk_co"] = frmTaoPc.txt_tk_co.Text;
                                    dt.Rows[0]["t_tien_tt"] = decimal.Parse(frmTaoPc.txt_tien_tt.Text);
                                    dt.Rows[0]["ma_nt"] = frmTaoPc.tbl_ma_nt.Text;

                                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs_pc"] = frmTaoPc.txtMa_qs_pc.Text;
                                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_pc"] = frmTaoPc.txtso_ct_pc.Text.Trim().PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_ct"));
                                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_ct_pc"] = frmTaoPc.txtKind.Text.Equals("1") ? "PC1" : "BN1";
                                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pc"] = n;
                                }
                            }

                        }
                    }
                }
            } 
            // _stt_rec comes from the first detail row, and the master row with the same stt_rec
            // is updated after creation. This line runs on every path, including those where no
            // voucher is created.
            string _stt_rec = SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString();
            // CreatePC1 does not let exceptions out, so the steps below run even when the
            // procedure failed.
            if (test)
                CreatePC1(dt);
            // The new link is written onto the master row found through Tables[0].Select, and
            // btnViewPC1_Click then checks it. If no row for n exists in ph46 or ph56, that call
            // clears the link again.
            if (test)
                if (!String.IsNullOrEmpty(n))
                {
                    DataRow[] _rowArr = StartUpTrans.DsTrans.Tables[0].Select("stt_rec = '" + _stt_rec + "'");
                    if (_rowArr.Length == 1)
                    {
                        _rowArr[0]["stt_rec_pc"] = n;
                        // so_ct_pc is replaced by StartUp.PadRight of the new number at
                        // StartUp.So_ct_length, overriding the left-padded value stored earlier.
                        _rowArr[0]["so_ct_pc"] = StartUp.PadRight(dt.Rows[0]["so_ct"], StartUp.So_ct_length);
                        _rowArr[0]["ma_ct_pc"] = dt.Rows[0]["ma_ct"];
                        btnViewPC1_Click(null, null);
                    }
                }
        }

        private void CreatePC1(DataTable dt)
        {
            try
            {
                SqlCommand cmdSqlCommand = new SqlCommand("exec [dbo].[Poctpn3-CREATEPC1] @ma_gd, @ma_ncc, @nguoinhan, @lydochi, @ma_ct, @Stt_rec, @Stt_recPC, @ty_gia, @ty_giaf, @ma_qs,  @so_ct, @tk_no, @tk_co, @t_tt_nt, @ma_nt");
                cmdSqlCommand.Parameters.Add("@ma_gd", SqlDbType.VarChar).Value = dt.Rows[0]["ma_gd"];
                cmdSqlCommand.Parameters.Add("@ma_ncc", SqlDbType.Char).Value = dt.Rows[0]["ma_kh"];
                cmdSqlCommand.Parameters.Add("@nguoinhan", SqlDbType.NVarChar).Value = dt.Rows[0]["nguoinhan"];
                cmdSqlCommand.Parameters.Add("@lydochi", SqlDbType.NVarChar).Value = dt.Rows[0]["lydochi"];
                // @ma_ct is sized to 3 characters, which fits both PC1 and BN1.
                cmdSqlCommand.Parameters.Add("@ma_ct", SqlDbType.Char, 3).Value = dt.Rows[0]["ma_ct"];
                cmdSqlCommand.Parameters.Add("@Stt_rec", SqlDbType.Char).Value = dt.Rows[0]["stt_rec"];
                cmdSqlCommand.Parameters.Add("@Stt_recPC", SqlDbType.Char).Value = dt.Rows[0]["stt_recPC"];
                cmdSqlCommand.Parameters.Add("@ty_gia", SqlDbType.Decimal).Value = dt.Rows[0]["ty_gia"];
                cmdSqlCommand.Parameters.Add("@ty_giaf", SqlDbType.Decimal).Value = dt.Rows[0]["ty_giaf"];
                cmdSqlCommand.Parameters.Add("@ma_qs", SqlDbType.Char).Value = dt.Rows[0]["ma_qs"];
                cmdSqlCommand.Parameters.Add("@so_ct", SqlDbType.Char).Value = dt.Rows[0]["so_ct"];
                cmdSqlCommand.Parameters.Add("@tk_no", SqlDbType.Char).Value = dt.Rows[0]["tk_no"];
                cmdSqlCommand.Parameters.Add("@tk_co", SqlDbType.Char).Value = dt.Rows[0]["tk_co"];
                cmdSqlCommand.Parameters.Add("@t_tt_nt", SqlDbType.Decimal).Value = dt.Rows[0]["t_tien_tt"];
                cmdSqlCommand.Parameters.Add("@ma_nt", SqlDbType.Char).Value = dt.Rows[0]["ma_nt"];
                Sql.ExcuteNonQuery(cmdSqlCommand);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Opens the voucher linked through stt_rec_pc, or unlinks it when no row with that stt_rec
        /// is found. PC1 links are looked up in ph46, and every other ma_ct_pc in ph56. A blank
        /// stt_rec_pc returns at once.
        /// </summary>
        private void btnViewPC1_Click(object sender, RoutedEventArgs e)
        {
                if (string.IsNullOrEmpty(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pc"].ToString().Trim()))
                    return;
                if (SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_ct_pc"].ToString().Trim().Equals("PC1"))
                {
                    SqlCommand cmd = new SqlCommand();
                    cmd.CommandText = "Select count(1) from ph46 WHERE stt_Rec = @stt_rec_pc";
                    cmd.Parameters.Add(new SqlParameter("@stt_rec_pc", SqlDbType.VarChar)).Value = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pc"].ToString();
                    // With no matching row, the link is cleared in ph33, in cttt30 and in memory,
                    // so a later btnLapPc_Click can create a new voucher.
                    if ((int)StartupBase.SysObj.ExcuteScalar(cmd) == 0)
                    {
                        cmd = new SqlCommand();
                        cmd.CommandText = "UPDATE ph33 Set stt_rec_pc = '', so_ct_pc = '', ma_ct_pc = '' WHERE stt_rec = @stt_rec_pc; ";
                        cmd.CommandText += "UPDATE cttt30 Set tat_toan = 0, stt_rec_tt = '' WHERE stt_rec = @stt_rec";
                        // @stt_rec_pc is bound to the master stt_rec here, so the ph33 update
                        // targets the current record. The cttt30 update resets tat_toan and
                        // stt_rec_tt for the same key.
                        cmd.Parameters.Add(new SqlParameter("@stt_rec_pc", SqlDbType.VarChar)).Value = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                        cmd.Parameters.Add(new SqlParameter("@stt_rec", SqlDbType.VarChar)).Value = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                         Sql.ExcuteNonQuery(cmd);

                       
                        // The in-memory fields are cleared after the update so the form shows the
                        // same unlinked state as the database.
                        SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pc"] = "";
                        SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_pc"] = "";
                        SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_ct_pc"] = "";
                    }
                    else
                        LorlaNor.SysFunc.EditVoucherFromBrowse("PC1", StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pc"].ToString(), StartupBase.SysObj.M_ProcessName);
                }
                else
                {
                    SqlCommand cmd = new SqlCommand();
                    cmd.CommandText = "Select count(1) from ph56 WHERE stt_Rec = @stt_rec_pc";
                    cmd.Parameters.Add(new SqlParameter("@stt_rec_pc", SqlDbType.VarChar)).Value = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pc"].ToString();
                    // Same unlinking as the PC1 branch, checked against ph56; a found row is
                    // opened as BN1.
                    if ((int)StartupBase.SysObj.ExcuteScalar(cmd) == 0)
                    {
                        cmd = new SqlCommand();
                        cmd.CommandText = "UPDATE ph33 Set stt_rec_pc = '', so_ct_pc = '', ma_ct_pc = '' WHERE stt_rec = @stt_rec_pc; ";
                        cmd.CommandText += "UPDATE cttt30 Set tat_toan = 0, stt_rec_tt = '' WHERE stt_rec = @stt_rec";
                        cmd.Parameters.Add(new SqlParameter("@stt_rec_pc", SqlDbType.VarChar)).Value = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                        cmd.Parameters.Add(new SqlParameter("@stt_rec", SqlDbType.VarChar)).Value = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                        Sql.ExcuteNonQuery(cmd);

                        SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pc"] = "";
                        SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_pc"] = "";
                        SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_ct_pc"] = "";
                    }
                    else
                        LorlaNor.SysFunc.EditVoucherFromBrowse("BN1", StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pc"].ToString(), StartupBase.SysObj.M_ProcessName);
                }
        }

        /// <summary>
        /// Reacts only to a single click, and only when BrowseHelper.DrillDownType is "1", by
        /// running the same lookup as btnViewPC1_Click.
        /// </summary>
        private void lblstt_rec_pc_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount > 1)
                return;
            if (LorlaNor.BrowseHelper.DrillDownType != "1")
                return;
            btnViewPC1_Click(null, null);
        }
        /// <summary>
        /// Queued at Background priority so check_trungTT runs after pending input and binding work
        /// and reads the field values as they are then. It reads txttk_i, txtMa_kh_i and cbMa_nt,
        /// not only the box that changed, and stores the result in istrungTT.
        /// </summary>
        private void txtMa_kh_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                        new Action(() =>
                                        {
                                            istrungTT.Value = StartUp.check_trungTT(txttk_i.Text, txtMa_kh_i.Text, cbMa_nt.Text);
                                        }
                                       ));

        }

        /// <summary>
        /// Same deferred istrungTT refresh as txtMa_kh_TextChanged, triggered by changes to ma_nx.
        /// </summary>
        private void txtMa_nx_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                        new Action(() =>
                                        {
                                            istrungTT.Value = StartUp.check_trungTT(txttk_i.Text, txtMa_kh_i.Text, cbMa_nt.Text);
                                        }
                                       ));
        }

        /// <summary>
        /// Same deferred istrungTT refresh, triggered by a currency change.
        /// </summary>
        private void cbMa_nt_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                        new Action(() =>
                                        {
                                            istrungTT.Value = StartUp.check_trungTT(txttk_i.Text, txtMa_kh_i.Text, cbMa_nt.Text);
                                        }
                                       ));
        }
       
       /// <summary>
       /// When the visible tax code box loses focus, queues a Background update. In edit mode with
       /// a selected RowResult, that update copies thue_suat, tk_thue_no and loai_tk_no from the
       /// result and recalculates tax totals.
       /// </summary>
       private void txtMa_thue_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtMa_thue.Visibility != Visibility.Visible)
                return;
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                        new Action(() =>
                                        {
                                            if (IsInEditMode.Value && txtMa_thue.RowResult != null)
                                            {
                                                // Old_ma_thue and Old_thue_suat are set to the code
                                                // and rate just chosen.
                                                Old_ma_thue = txtMa_thue.Text.ToString();
                                                Old_thue_suat = txtMa_thue.RowResult["thue_suat"].ToString();
                                                txtThue_suat.Text = txtMa_thue.RowResult["thue_suat"].ToString();
                                                txtTk_thue_no.Text = txtMa_thue.RowResult["tk_thue_no"].ToString();
                                                DataRowView dataMaster = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                                                String ma_nt = dataMaster["ma_nt"].ToString().Trim();
                                                
                                                // With no grid records, or a blank so_ct0 in the
                                                // first one, totals are recomputed on the master row
                                                // alone; otherwise UpdateRowone_ctgt and then
                                                // Sum_ALL are called.
                                                if (GrdCtgt.Records.Count == 0 || string.IsNullOrEmpty((GrdCtgt.Records[0] as DataRecord).Cells["so_ct0"].ToString().Trim()))
                                                {

                                                    if (txtMa_thue.RowResult != null)
                                                        dataMaster["thue_suat"] = txtMa_thue.RowResult["thue_suat"];

                                                    decimal t_tien_nt0, t_tien0, t_thue_nt, t_thue, t_tt_nt, t_tt, thue_suat;
                                                    t_tien_nt0 = 0;
                                                    t_tien0 = 0;
                                                    thue_suat = 0;
                                                    t_thue_nt = 0;
                                                    t_thue = 0;
                                                    t_tt_nt = 0;
                                                    t_tt = 0;
                                                    // TryParse yields 0 when a field is empty or not
                                                    // numeric, so a blank amount gives zero tax.
                                                    decimal.TryParse(dataMaster["t_tien_nt0"].ToString(), out t_tien_nt0);
                                                    decimal.TryParse(dataMaster["t_tien0"].ToString(), out t_tien0);
                                                    decimal.TryParse(dataMaster["thue_suat"].ToString(), out thue_suat);

                                                    // Tax is amount times rate over 100, rounded to
                                                    // M_ROUND_NT for the _nt figures and to M_ROUND for
                                                    // the others. Example: t_tien_nt0 1,000,000 at
                                                    // thue_suat 10 gives t_thue_nt 100,000 and t_tt_nt
                                                    // 1,100,000.
                                                    t_thue_nt = LorlaNor.SysFunc.Round(t_tien_nt0 * thue_suat / 100, SmVoucherLib.StartUpTrans.M_ROUND_NT);
                                                    t_thue = LorlaNor.SysFunc.Round(t_tien0 * thue_suat / 100, SmVoucherLib.StartUpTrans.M_ROUND);

                                                    t_tt_nt = t_tien_nt0 + t_thue_nt;
                                                    t_tt = t_tien0 + t_thue;

                                                    dataMaster["t_thue_nt"] = t_thue_nt;
                                                    dataMaster["t_thue"] = t_thue;
                                                    dataMaster["t_tt_nt"] = t_tt_nt;
                                                    dataMaster["t_tt"] = t_tt;
                                                }
                                                else
                                                {
                                                    UpdateRowone_ctgt();
                                                    Sum_ALL();
                                                }


                                                // loai_tk_no is copied in both branches.
                                                SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["loai_tk_no"] = txtMa_thue.RowResult["loai_tk_no"];
                                            }
                                        }
                                      ));
        }
       private void txtThue_suat_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
       {
           
       }

       /// <summary>
       /// When checked, makes txtTk_thue_co reachable by Tab and focuses it; when unchecked, moves
       /// focus to txtMa_kh. Either way IsCheckedSua_tkthue then mirrors the box.
       /// </summary>
       private void ChkSuaHtThue_Click(object sender, RoutedEventArgs e)
       {
           if ((sender as CheckBox).IsChecked == true)
           {
               txtTk_thue_co.IsTabStop = true;
               txtTk_thue_co.IsFocus = true;

           }
           else
               txtMa_kh.IsFocus = true;
           IsCheckedSua_tkthue.Value = ChkSuaHtThue.IsChecked.Value;
       }

    }
}
