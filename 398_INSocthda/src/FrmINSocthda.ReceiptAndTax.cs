

/*
 * Adds to the invoice form four jobs: creating a linked PT1 or BC1 voucher for the current
 * invoice, recalculating discount and tax on grid rows, setting an e-invoice to status 3, and
 * filling per-tax-rate totals. The instance methods share StartUpTrans.DsTrans, where Tables[0]
 * holds headers (DefaultView[0] is the current invoice) and Tables[1] holds the detail lines.
 * btnLapPT_Click validates the invoice and asks IsCanCreatept whether a voucher may still be
 * linked. It then collects values through FrmTaoPT into a one-row table, passes that table to
 * CreatePT1 and writes stt_rec_pt, ma_ct_pt, ma_qs_pt and so_ct_pt back into the header. The
 * static CalTax works only on the tables passed to it and fills the per-rate columns in a single
 * sorted pass over the details.
 */
using INSocthda.Components;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Editors.Events;
using Infragistics.Windows.Helpers;
using Infragistics.Windows.Resizing;
using JalroTra;

using SmDefine;


using SmErrorLib;
using LorlaNor;
using SmReport;
using SmVoucherLib;



using CALMEVIA;
using SysLib;
using Sql = JalroTra.Sql;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;


namespace INSocthda
{
    /// <summary>
    /// Interaction logic for FrmINSocthda.xaml
    /// </summary>
    public partial class FrmINSocthda : FormTrans
    {
        /// <summary>
        /// Creates a PT1 or BC1 voucher for the current invoice and links it back to the invoice
        /// header. Each guard below returns silently, so the button does nothing unless every
        /// condition holds.
        /// </summary>
        private void btnLapPT_Click(object sender, RoutedEventArgs e)
        {
            if (!StartUp.IsTkKt(this.GrdLayoutInv.txtMa_nx.Text.Trim())) return;

            DataView detail = StartUpTrans.DsTrans.Tables[1].DefaultView;
            // At least one detail row must have km_ck "0". This also guarantees the detail view is
            // not empty, which the later read of Tables[1].DefaultView[0] relies on.
            if (!detail.Cast<DataRowView>().Any(x => x["km_ck"].ToString().Trim() == "0")) return;

            // Only a current header whose status is "2" may get a voucher.
            if (!StartUpTrans.DsTrans.Tables[0].DefaultView[0]["status"].ToString().Equals("2")) return;

            // The Add permission is checked against the menu registered for PT1 in the command
            // table. An empty menu_id also stops here.
            string menu_id = Sql.ExcuteScalar(new SqlCommand("Select top 1 menu_id From command Where ma_ct like 'PT1'")).ToString().Trim();
            if (string.IsNullOrEmpty(menu_id) || !SysFunc.CheckPermission(StartupBase.SysObj, ActionTask.Add, menu_id))
                return;

            // Stops if a voucher is already linked. IsCanCreatept may also copy the existing link
            // into the header and show a message.
            if (!IsCanCreatept())
                return;

            string stt_recPT = "";

            // This one-row table is handed to CreatePT1 after the dialog. Its columns hold every
            // value the new voucher takes from the invoice and from the dialog.
            DataTable table = new DataTable();
            table.Columns.Add("ma_gd", typeof(string));
            table.Columns.Add("ma_kh", typeof(string));
            table.Columns.Add("nguoinop", typeof(string));
            table.Columns.Add("lydonop", typeof(string));
            table.Columns.Add("ma_ct", typeof(string));
            table.Columns.Add("stt_rec", typeof(string));
            table.Columns.Add("stt_recPT", typeof(string));
            table.Columns.Add("ty_gia", typeof(decimal));
            table.Columns.Add("ty_giaf", typeof(decimal));
            table.Columns.Add("ma_qs", typeof(string));
            table.Columns.Add("so_ct", typeof(string));
            table.Columns.Add("tk_no", typeof(string));
            table.Columns.Add("tk_co", typeof(string));
            table.Columns.Add("t_tien_tt", typeof(decimal));
            table.Columns.Add("ma_nt", typeof(string));

            // kind becomes 1 when the invoice total exceeds system variable M_MUC_TIEN_PT1.
            // Otherwise it is the number of dmtknh rows whose tk matches the txtMa_nx account. Any
            // value above zero sends 2 to the dialog, and zero sends 1. Example: with a limit of
            // 20,000,000 and a total of 25,000,000, the dialog gets 2 with no query; with a total
            // of 5,000,000 and an account absent from dmtknh, the count is 0 and the dialog gets
            // 1.
            int kind = 0;
            if (txtT_tt.nValue > Convert.ToDecimal(StartupBase.SysObj.GetSysVar("M_MUC_TIEN_PT1")))
                kind = 1;
            else
            {
                SqlCommand cmd_tk2 = new SqlCommand();
                cmd_tk2.CommandText = "SELECT COUNT(1) FROM dmtknh WHERE tk LIKE @tk";
                SqlParameter par_tk = new SqlParameter("@tk", SqlDbType.VarChar);
                par_tk.Value = this.GrdLayoutInv.txtMa_nx.Text.Trim();
                cmd_tk2.Parameters.Add(par_tk);
                kind = (int)Sql.ExcuteScalar(cmd_tk2);
            }

            // The single blank row is what the dialog sees through its DataContext.
            DataRow r1 = table.NewRow();
            table.Rows.Add(r1);


            FrmTaoPT f = new FrmTaoPT();
            f.DataContext = table.DefaultView;
            f.kind = kind > 0 ? 2 : 1;
            // so_ct_pt is trimmed and then right-aligned with spaces to the text box's MaxLength
            // before it is shown.
            f.txtMa_qs_pt.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs_pt"].ToString();
            f.txtso_ct_pt.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_pt"].ToString().Trim().PadLeft(f.txtso_ct_pt.MaxLength);
            f.txtnguoi_nop.Text = this.GrdLayoutInv.txtOng_ba.Text;
            f.txtMa_kh.Text = this.GrdLayoutInv.txtMa_kh.Text;
            f.Ma_nt_ht = this.gbInv.txtMa_nt.Text;
            f.so_hd = this.gbInv.txtSo_ct.Text.Trim();
            f.ngay_hd = this.gbInv.txtNgay_ct.dValue.ToShortDateString();
            f.filterma_qs = this.gbInv.txtMa_qs.Filter;

            // The credit accounts and the amount come from get_tienTKKT. The debit account is the
            // invoice's txtMa_nx account.
            var tienTKKT = get_tienTKKT();
            f.txt_tk_no.Text = this.GrdLayoutInv.txtMa_nx.Text;
            f.txt_tk_co.Text = tienTKKT.dstk_co;
            f.txt_tien_tt.Text = tienTKKT.tien.ToString();
            f.tbl_ma_nt.Text = this.gbInv.txtMa_nt.Text;
            f.ShowDialog();
            // Cancelling blanks all four link fields on the current header row, including the
            // ma_qs_pt and so_ct_pt values that were used to prefill the dialog.
            if (f.isOk == false)
            {
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs_pt"] = "";
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_pt"] = "";
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_ct_pt"] = "";
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pt"] = "";
            }
            else
            {
                // The database is checked again because ph81 may have gained a link while the
                // modal dialog was open. Returning here leaves the header fields as they were.
                if (!IsCanCreatept())
                    return;
                // Working on a copy detaches the row being filled from the view that is still the
                // dialog's DataContext.
                table = table.Copy();
                // txtKind "1" reserves a PT1 number through NewTrans, and any other value reserves
                // a BC1 number. The same test picks ma_ct and ma_ct_pt below.
                if (f.txtKind.Text.Equals("1"))
                    stt_recPT = DataProvider.NewTrans(StartupBase.SysObj, "PT1", JalroTra.Sys.Option.M_WS_ID);
                else
                    stt_recPT = DataProvider.NewTrans(StartupBase.SysObj, "BC1", JalroTra.Sys.Option.M_WS_ID);
                table.Rows[0]["ma_gd"] = f.txtMa_gd.Text;
                table.Rows[0]["ma_kh"] = f.txtMa_kh.Text;
                table.Rows[0]["nguoinop"] = f.txtnguoi_nop.Text;
                table.Rows[0]["lydonop"] = f.txtlydo_nop.Text;
                table.Rows[0]["ma_ct"] = f.txtKind.Text.Equals("1") ? "PT1" : "BC1";
                table.Rows[0]["stt_rec"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];
                table.Rows[0]["stt_recPT"] = stt_recPT;
                // Both rates are 1 when the dialog currency equals the base currency M_MA_NT0.
                // Otherwise they come from the invoice's rate control.
                table.Rows[0]["ty_gia"] = f.tbl_ma_nt.Text.Equals(JalroTra.Sys.Option.M_MA_NT0) ? 1 : this.gbInv.txtTy_gia.Rate;
                table.Rows[0]["ty_giaf"] = f.tbl_ma_nt.Text.Equals(JalroTra.Sys.Option.M_MA_NT0) ? 1 : this.gbInv.txtTy_gia.RateF;
                table.Rows[0]["ma_qs"] = f.txtMa_qs_pt.Text;
                table.Rows[0]["so_ct"] = f.txtso_ct_pt.Text.PadLeft(f.txtso_ct_pt.MaxLength, ' ');
                table.Rows[0]["tk_no"] = f.txt_tk_no.Text;
                table.Rows[0]["tk_co"] = f.txt_tk_co.Text;
                // decimal.Parse throws if the dialog's amount text is not a number.
                table.Rows[0]["t_tien_tt"] = decimal.Parse(f.txt_tien_tt.Text);
                table.Rows[0]["ma_nt"] = f.tbl_ma_nt.Text;


                // The link is written into the header row shown on the form before the voucher is
                // created.
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs_pt"] = f.txtMa_qs_pt.Text;
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_pt"] = f.txtso_ct_pt.Text.Trim().PadLeft(f.txtso_ct_pt.MaxLength);
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_ct_pt"] = f.txtKind.Text.Equals("1") ? "PT1" : "BC1";
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pt"] = stt_recPT;

                // Read before CreatePT1 runs. The km_ck check at the top ensures the detail view
                // has a first row.
                string stt_rec = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString();
                CreatePT1(table);

                //neu khong co stt_recpt return
                if (string.IsNullOrEmpty(stt_recPT)) return;

                // The link is written again into the header table row whose stt_rec matches the
                // first detail row, this time with so_ct padded to StartUp.So_ct_length. Nothing
                // is written when zero rows or several rows match.
                var r = StartUpTrans.DsTrans.Tables[0].Select("stt_rec = '" + stt_rec + "'");
                if (r.Length == 1)
                {
                    r[0]["stt_rec_pt"] = stt_recPT;
                    r[0]["so_ct_pt"] = StartUp.PadLeft(table.Rows[0]["so_ct"],StartUp.So_ct_length);
                    r[0]["ma_ct_pt"] = table.Rows[0]["ma_ct"];
                }
                // Opens the new voucher by calling the view handler with null arguments.
                btnViewPT1_Click(null, null);
            }
        }

        /// <summary>
        /// Returns true only when neither the in-memory header nor its ph81 row holds a stt_rec_pt,
        /// and false when ph81 has no row for the invoice. When ph81 already names a voucher, it
        /// shows message 2207, loads that voucher from ph41 (for PT1) or ph51 (otherwise), copies
        /// its link into the current header row and returns false.
        /// </summary>
        bool IsCanCreatept()
        {
            string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
            string stt_rec_pt = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pt"].ToString().Trim();
            if (stt_rec_pt != "")
                return false;
            SqlCommand cmd_tk2 = new SqlCommand();
            cmd_tk2.CommandText = "SELECT stt_rec_pt, ma_ct_pt FROM ph81 WHERE stt_rec = @stt_rec";
            SqlParameter par_tk = new SqlParameter("@stt_rec", SqlDbType.VarChar);
            par_tk.Value = stt_rec;
            cmd_tk2.Parameters.Add(par_tk);
            DataSet ds = Sql.ExcuteReader(cmd_tk2);
            if (ds.Tables[0].Rows.Count == 0) return false;
            stt_rec_pt = ds.Tables[0].Rows[0]["stt_rec_pt"].ToString().Trim();
            if (stt_rec_pt == "")
                return true;
            ExMessageBox.Show(2207, "Hóa đơn này đã có phiếu thu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);

            string ma_ct_pt = ds.Tables[0].Rows[0]["ma_ct_pt"].ToString().Trim();
            // The command keeps @stt_rec from the first query and adds @stt_rec_pt. The table name
            // is always one of two fixed names.
            cmd_tk2.CommandText = string.Format("SELECT stt_rec,ma_ct,ma_gd,ma_qs,so_ct,ma_nt,ong_ba,dien_giai FROM {0} WHERE stt_rec LIKE @stt_rec_pt", ma_ct_pt.Equals("PT1") ? "ph41" : "ph51");
            cmd_tk2.Parameters.Add("@stt_rec_pt", SqlDbType.VarChar).Value = stt_rec_pt;
            ds = Sql.ExcuteReader(cmd_tk2);
            if (ds.Tables[0].Rows.Count == 0) return false;
            DataRow r1 = ds.Tables[0].Rows[0];

            


            // Runs only when the linked voucher row exists. The header then shows the existing
            // link instead of an empty one.
            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs_pt"] = r1["ma_qs"];
            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_pt"] = r1["so_ct"];
            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_ct_pt"] = ma_ct_pt;
            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pt"] = stt_rec_pt;

            return false;
        }


        /// <summary>
        /// The call is queued at Background priority rather than run inline, so focus moves to the
        /// toolbar's btnSave only after the lost-focus handling finishes.
        /// </summary>
        private void txtghi_chu_hddt_LostFocus(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
            {
                ((Toolbar).FindName("btnSave") as ToolBarButton).Focus();
            }));
        }

        /// <summary>
        /// True only for km_ck "3" and "4". Blank and unknown codes give false.
        /// </summary>
        private bool IsHtKm(string km_ck)
        {
            switch (km_ck)
            {
                case "0":
                    return false;
                case "1":
                    return false;
                case "2":
                    return false;
                case "3":
                    return true;
                case "4":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// True only for km_ck "0". Unlike UpdateCkInfo, this method does not read a blank code as
        /// "0", so blank gives false.
        /// </summary>
        private bool IsHtDt(string km_ck)
        {
            switch (km_ck)
            {
                case "0":
                    return true;
                case "1":
                    return false;
                case "2":
                    return false;
                case "3":
                    return false;
                case "4":
                    return false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Clears the discount rate, amounts and account of a detail row whose km_ck is "1" to "4".
        /// A blank km_ck counts as "0", and "0" or any unknown code leaves the row untouched. A
        /// null row is ignored.
        /// </summary>
        private void UpdateCkInfo(DataRowView r)
        {
            if (r == null) return;
            string km_ck = r["km_ck"].ToString().Trim();
            if (km_ck == "") km_ck = "0";
            switch (km_ck)
            {
                case "0":
                    return;
                case "1":
                    break;
                case "2":
                    break;
                case "3":
                    break;
                case "4":
                    break;
                default:
                    return;
            }
            r["tl_ck"] = 0;
            r["ck_nt"] = 0;
            r["ck"] = 0;
            r["tk_ck"] = "";
        }

        /// <summary>
        /// Works only in edit mode. After FrmPbCk is accepted, it recomputes foreign-currency
        /// amounts, then base-currency amounts, then discount, in that order. Closing the dialog
        /// any other way changes nothing.
        /// </summary>
        private void btnPbck_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!IsInEditMode.Value) return;
            FrmPbCk frmpbck = new FrmPbCk();

            if (frmpbck.ShowDialog() != true) return;
            UpdateMoney_NT();
            UpdateMoney();
            ChkTinh_ck_Click(null, null);
        }

        /// <summary>
        /// Sets status 3 on the current header in the table named by DmctInfo "m_phdbf", then calls
        /// Post(0), logs V_HuyHDDT under EInvoice, reloads the voucher and refreshes the issue
        /// buttons.
        /// </summary>
        private void btnHuyHDDT3_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SqlCommand cmd = new SqlCommand(String.Format("UPDATE {0} SET [status] = 3 WHERE stt_rec = @stt_rec", SmVoucherLib.StartUpTrans.DmctInfo["m_phdbf"].ToString()));
            cmd.Parameters.Add("@stt_rec", System.Data.SqlDbType.NVarChar).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
            Sql.ExcuteNonQuery(cmd);

            Post(0);
            WritePhLog(ActionTask.EInvoice, "V_HuyHDDT");
            StartUp.refresh(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString());
            LoadButtonPhatHanh();
        }

        /// <summary>
        /// Recomputes one grid row's tax from its amount, discount and thue_suati, then refreshes
        /// the totals. Nothing happens while the form is in e-invoice mode.
        /// </summary>
        private void UpdateTienThue(DataRecord rec)
        {
            if (IsInEInvoice.Value)
                return;

            DataRowView r1 = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            decimal ty_gia = JalroTra.Sys.Data.ToDec(r1["ty_gia"]);
            int sua_tien = ParseInt(r1["sua_tien"], 0);
            int tinh_ck = ParseInt(r1["tinh_ck"], 0);

            DataRowView r = rec.DataItem as DataRowView;
            CellCollection cells = rec.Cells;

            decimal thue_suati = JalroTra.Sys.Data.ToDec(rec.Cells["thue_suati"].Value);
            decimal tien_nt2 = JalroTra.Sys.Data.ToDec(rec.Cells["tien_nt2"].Value);
            decimal tien2 = JalroTra.Sys.Data.ToDec(rec.Cells["tien2"].Value);

            decimal ck_nt = JalroTra.Sys.Data.ToDec(rec.Cells["ck_nt"].Value);
            decimal ck = JalroTra.Sys.Data.ToDec(rec.Cells["ck"].Value);

            int sua_thue = ParseInt(r1["sua_thue"], 0);

            decimal tien_nt2_ck = tien_nt2 - ck_nt;
            decimal tien2_ck = tien2 - ck;

            decimal thue_nt = 0, thue = 0;

            // Tax is computed only when header sua_thue is 0. Otherwise the row's typed tax stays
            // as it is.
            if (sua_thue == 0)
            {
                // tinh_ck 1 taxes the amount before discount, and any other value taxes the amount
                // after discount. Example at 10%: tien_nt2 1,000 and ck_nt 100 give thue_nt 100
                // when tinh_ck is 1 and 90 otherwise. The foreign result is rounded to M_ROUND_NT
                // and the base result to M_ROUND.
                if (tinh_ck == 1)
                {
                    thue_nt = SysFunc.Round(tien_nt2 * thue_suati / 100, StartUpTrans.M_ROUND_NT);
                    thue = SysFunc.Round(tien2 * thue_suati / 100, StartUpTrans.M_ROUND);
                }
                else
                {
                    thue_nt = SysFunc.Round(tien_nt2_ck * thue_suati / 100, StartUpTrans.M_ROUND_NT);
                    thue = SysFunc.Round(tien2_ck * thue_suati / 100, StartUpTrans.M_ROUND);
                }
                // In base currency the base tax is replaced by the foreign tax, so both columns
                // hold the same figure.
                if (r1["ma_nt"].ToString().Trim().Equals(JalroTra.Sys.Option.M_MA_NT0.Trim())) thue = thue_nt;

                rec.Cells["thue_nt"].Value = thue_nt;
                rec.Cells["thue"].Value = thue;
            }

            // Runs even when sua_thue is nonzero, so manual tax edits still reach the totals.
            UpdateTongThue();
        }

        /// <summary>
        /// Turning off manual tax editing re-runs the ChkTinh_ck_Click recalculation, but only in
        /// edit mode.
        /// </summary>
        private void ChkSua_thue_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!IsEditMode) return;
            ChkTinh_ck_Click(null, null);
        }

        /// <summary>
        /// Fills per-rate tax, goods, payable and code columns on each header row of tableph from
        /// its detail rows in tablect. AddColumnTax runs first, so the columns are added even when
        /// M_MUTI_TAX_HDDT is not "1" and nothing is computed.
        /// </summary>
        new public static void CalTax(DataTable tableph, DataTable tablect)
        {
            AddColumnTax(tableph);
            if ((string)StartUp.M_MUTI_TAX_HDDT != "1")
                return;

            DataView dvph = new DataView(tableph);
            DataView dvct = new DataView(tablect);
            // Sorting details by stt_rec keeps each voucher's rows together, which the single pass
            // below relies on when it flushes totals at every change of stt_rec. Sorting headers
            // by stt_rec is what FindRows searches on.
            dvph.Sort = "stt_rec";
            dvct.Sort = "stt_rec,ma_thue_i";
            decimal ck, ck_nt, t_thuefree, t_thue0, t_thue5, t_thue8, t_thue10, t_thuefree_nt, t_thue0_nt, t_thue5_nt, t_thue8_nt, t_thue10_nt;
            t_thue10_nt = t_thue8_nt = t_thue5_nt = t_thue0_nt = t_thuefree_nt = t_thue10 = t_thue8 = t_thue5 = t_thue0 = t_thuefree = 0;
            decimal t_tien_hangfree_ck, t_tien_hang0_ck, t_tien_hang5_ck, t_tien_hang8_ck, t_tien_hang10_ck, t_tien_hangfree_nt_ck, t_tien_hang0_nt_ck, t_tien_hang5_nt_ck, t_tien_hang8_nt_ck, t_tien_hang10_nt_ck;
            t_tien_hang10_nt_ck = t_tien_hang8_nt_ck = t_tien_hang5_nt_ck = t_tien_hang0_nt_ck = t_tien_hangfree_nt_ck = t_tien_hang10_ck = t_tien_hang8_ck = t_tien_hang5_ck = t_tien_hang0_ck = t_tien_hangfree_ck = 0;

            decimal t_tien_hangfree, t_tien_hang0, t_tien_hang5, t_tien_hang8, t_tien_hang10, t_tien_hangfree_nt, t_tien_hang0_nt, t_tien_hang5_nt, t_tien_hang8_nt, t_tien_hang10_nt,
                t_thanh_toanfree, t_thanh_toan0, t_thanh_toan5, t_thanh_toan8, t_thanh_toan10, t_thanh_toanfree_nt, t_thanh_toan0_nt, t_thanh_toan5_nt, t_thanh_toan8_nt, t_thanh_toan10_nt;
            t_tien_hangfree_nt = t_tien_hang0_nt = t_tien_hang5_nt = t_tien_hang8_nt = t_tien_hang10_nt = t_tien_hangfree = t_tien_hang0 = t_tien_hang5 = t_tien_hang8 = t_tien_hang10 = 0;
            t_thanh_toanfree_nt = t_thanh_toan0_nt = t_thanh_toan5_nt = t_thanh_toan8_nt = t_thanh_toan10_nt = t_thanh_toanfree = t_thanh_toan0 = t_thanh_toan5 = t_thanh_toan8 = t_thanh_toan10 = 0;

            string ma_thuefree, ma_thue0, ma_thue5, ma_thue8, ma_thue10;
            ma_thuefree = ma_thue0 = ma_thue5 = ma_thue8 = ma_thue10 = "";

            // "@" is a starting marker that differs from any stt_rec met, so the first counted
            // detail row always starts a group while rph is still null.
            string matl = "@";
            DataRowView rph = null;
            foreach (DataRowView rct in dvct)
            {
                // Rows with ma_loai "90" are left out of every total.
                if (rct["ma_loai"].ToString().Trim().Equals("90"))
                    continue;

                string stt_rec = rct["stt_rec"].ToString();
                if (matl != stt_rec)
                {
                    // Writes the finished totals of the previous voucher before the accumulators
                    // are reset. Goods amounts are stored net of discount.
                    if (rph != null)
                    {
                        rph["t_thuefree"] = t_thuefree;
                        rph["t_thue0"] = t_thue0;
                        rph["t_thue5"] = t_thue5;
                        rph["t_thue8"] = t_thue8;
                        rph["t_thue10"] = t_thue10;

                        rph["t_tien_hangfree"] = t_tien_hangfree - t_tien_hangfree_ck;
                        rph["t_tien_hang0"] = t_tien_hang0 - t_tien_hang0_ck;
                        rph["t_tien_hang5"] = t_tien_hang5 - t_tien_hang5_ck;
                        rph["t_tien_hang8"] = t_tien_hang8 - t_tien_hang8_ck;
                        rph["t_tien_hang10"] = t_tien_hang10 - t_tien_hang10_ck;

                        rph["t_thanh_toanfree"] = t_thanh_toanfree;
                        rph["t_thanh_toan0"] = t_thanh_toan0;
                        rph["t_thanh_toan5"] = t_thanh_toan5;
                        rph["t_thanh_toan8"] = t_thanh_toan8;
                        rph["t_thanh_toan10"] = t_thanh_toan10;

                        rph["t_thuefree_nt"] = t_thuefree_nt;
                        rph["t_thue0_nt"] = t_thue0_nt;
                        rph["t_thue5_nt"] = t_thue5_nt;
                        rph["t_thue8_nt"] = t_thue8_nt;
                        rph["t_thue10_nt"] = t_thue10_nt;

                        rph["t_tien_hangfree_nt"] = t_tien_hangfree_nt - t_tien_hangfree_nt_ck;
                        rph["t_tien_hang0_nt"] = t_tien_hang0_nt - t_tien_hang0_nt_ck;
                        rph["t_tien_hang5_nt"] = t_tien_hang5_nt - t_tien_hang5_nt_ck;
                        rph["t_tien_hang8_nt"] = t_tien_hang8_nt - t_tien_hang8_nt_ck;
                        rph["t_tien_hang10_nt"] = t_tien_hang10_nt - t_tien_hang10_nt_ck;

                        rph["t_thanh_toanfree_nt"] = t_thanh_toanfree_nt;
                        rph["t_thanh_toan0_nt"] = t_thanh_toan0_nt;
                        rph["t_thanh_toan5_nt"] = t_thanh_toan5_nt;
                        rph["t_thanh_toan8_nt"] = t_thanh_toan8_nt;
                        rph["t_thanh_toan10_nt"] = t_thanh_toan10_nt;

                        rph["ma_thuefree"] = ma_thuefree;
                        rph["ma_thue0"] = ma_thue0;
                        rph["ma_thue5"] = ma_thue5;
                        rph["ma_thue8"] = ma_thue8;
                        rph["ma_thue10"] = ma_thue10;


                    }

                    t_thue10_nt = t_thue8_nt = t_thue5_nt = t_thue0_nt = t_thuefree_nt = t_thue10 = t_thue8 = t_thue5 = t_thue0 = t_thuefree = 0;
                    t_tien_hang10_nt_ck = t_tien_hang8_nt_ck = t_tien_hang5_nt_ck = t_tien_hang0_nt_ck = t_tien_hangfree_nt_ck = t_tien_hang10_ck = t_tien_hang8_ck = t_tien_hang5_ck = t_tien_hang0_ck = t_tien_hangfree_ck = 0;
                    t_tien_hangfree_nt = t_tien_hang0_nt = t_tien_hang5_nt = t_tien_hang8_nt = t_tien_hang10_nt = t_tien_hangfree = t_tien_hang0 = t_tien_hang5 = t_tien_hang8 = t_tien_hang10 = 0;
                    t_thanh_toanfree_nt = t_thanh_toan0_nt = t_thanh_toan5_nt = t_thanh_toan8_nt = t_thanh_toan10_nt = t_thanh_toanfree = t_thanh_toan0 = t_thanh_toan5 = t_thanh_toan8 = t_thanh_toan10 = 0;
                    ma_thuefree = ma_thue0 = ma_thue5 = ma_thue8 = ma_thue10 = "";
                    matl = stt_rec;

                    // When a detail's voucher has no header row, rph becomes null and the current
                    // row is skipped. Later rows of that voucher are still summed but never
                    // written, because the flush needs a non-null rph.
                    DataRowView[] r1 = dvph.FindRows(stt_rec);
                    if (r1.Length == 0)
                    {
                        rph = null;
                        continue;
                    }
                    rph = r1[0];
                }
                // Rates 10, 5 and 8 go to their own buckets with codes "10", "05" and "08". Any
                // other rate goes to "FR" when ma_thue_i is "KT" or "TH", and to "00" otherwise. A
                // bucket's code is set only when a row lands in it, so empty buckets keep "". Tax
                // is summed as stored in the rows, not recomputed.
                decimal thue_suati = JalroTra.Sys.Data.ToDec(rct["thue_suati"]);
                if (thue_suati == 10)
                {
                    t_thue10 += JalroTra.Sys.Data.ToDec(rct["thue"]);
                    t_thue10_nt += JalroTra.Sys.Data.ToDec(rct["thue_nt"]);
                    t_tien_hang10_ck += ParseDecimal(rct["ck"], 0);
                    t_tien_hang10_nt_ck += ParseDecimal(rct["ck_nt"], 0);
                    t_tien_hang10 += JalroTra.Sys.Data.ToDec(rct["tien2"]);
                    t_tien_hang10_nt += JalroTra.Sys.Data.ToDec(rct["tien_nt2"]);
                    ma_thue10 = "10";

                }
                else if (thue_suati == 5)
                {
                    t_thue5 += JalroTra.Sys.Data.ToDec(rct["thue"]);
                    t_thue5_nt += JalroTra.Sys.Data.ToDec(rct["thue_nt"]);
                    t_tien_hang5_ck += ParseDecimal(rct["ck"], 0);
                    t_tien_hang5_nt_ck += ParseDecimal(rct["ck_nt"], 0);
                    t_tien_hang5 += JalroTra.Sys.Data.ToDec(rct["tien2"]);
                    t_tien_hang5_nt += JalroTra.Sys.Data.ToDec(rct["tien_nt2"]);
                    ma_thue5 = "05";
                }
                else if (thue_suati == 8)
                {
                    t_thue8 += JalroTra.Sys.Data.ToDec(rct["thue"]);
                    t_thue8_nt += JalroTra.Sys.Data.ToDec(rct["thue_nt"]);
                    t_tien_hang8_ck += ParseDecimal(rct["ck"], 0);
                    t_tien_hang8_nt_ck += ParseDecimal(rct["ck_nt"], 0);
                    t_tien_hang8 += JalroTra.Sys.Data.ToDec(rct["tien2"]);
                    t_tien_hang8_nt += JalroTra.Sys.Data.ToDec(rct["tien_nt2"]);
                    ma_thue8 = "08";
                }
                else
                {
                    if ((rct["ma_thue_i"].ToString().Trim() == "KT" || rct["ma_thue_i"].ToString().Trim() == "TH"))
                    {
                        t_thuefree += JalroTra.Sys.Data.ToDec(rct["thue"]);
                        t_thuefree_nt += JalroTra.Sys.Data.ToDec(rct["thue_nt"]);
                        t_tien_hangfree_ck += ParseDecimal(rct["ck"], 0);
                        t_tien_hangfree_nt_ck += ParseDecimal(rct["ck_nt"], 0);
                        t_tien_hangfree += JalroTra.Sys.Data.ToDec(rct["tien2"]);
                        t_tien_hangfree_nt += JalroTra.Sys.Data.ToDec(rct["tien_nt2"]);
                        ma_thuefree = "FR";
                    }
                    else
                    {
                        t_thue0 += JalroTra.Sys.Data.ToDec(rct["thue"]);
                        t_thue0_nt += JalroTra.Sys.Data.ToDec(rct["thue_nt"]);
                        t_tien_hang0_ck += ParseDecimal(rct["ck"], 0);
                        t_tien_hang0_nt_ck += ParseDecimal(rct["ck_nt"], 0);
                        t_tien_hang0 += JalroTra.Sys.Data.ToDec(rct["tien2"]);
                        t_tien_hang0_nt += JalroTra.Sys.Data.ToDec(rct["tien_nt2"]);
                        ma_thue0 = "00";
                    }
                }

                ck_nt = JalroTra.Sys.Data.ToDec(rct["ck_nt"]);
                ck = JalroTra.Sys.Data.ToDec(rct["ck"]);

                // Payable per bucket is goods plus tax minus discount. It is recomputed after
                // every row, so the values at a flush cover the whole group. A bucket whose goods
                // plus tax is zero gets 0 even if it carries a discount. Example at 10%: tien2
                // 1,000,000, thue 90,000 and ck 100,000 give t_tien_hang10 900,000 and
                // t_thanh_toan10 990,000.
                t_thanh_toanfree = t_tien_hangfree + t_thuefree;
                t_thanh_toanfree = t_thanh_toanfree != 0 ? t_thanh_toanfree - t_tien_hangfree_ck : 0;
                t_thanh_toanfree_nt = t_tien_hangfree_nt + t_thuefree_nt;
                t_thanh_toanfree_nt = t_thanh_toanfree_nt != 0 ? t_thanh_toanfree_nt - t_tien_hangfree_nt_ck : 0;


                t_thanh_toan0 = t_tien_hang0 + t_thue0;
                t_thanh_toan0 = t_thanh_toan0 != 0 ? t_thanh_toan0 - t_tien_hang0_ck : 0;
                t_thanh_toan0_nt = t_tien_hang0_nt + t_thue0_nt;
                t_thanh_toan0_nt = t_thanh_toan0_nt != 0 ? t_thanh_toan0_nt - t_tien_hang0_nt_ck : 0;




                t_thanh_toan5 = t_tien_hang5 + t_thue5;
                t_thanh_toan5 = t_thanh_toan5 != 0 ? t_thanh_toan5 - t_tien_hang5_ck : 0;
                t_thanh_toan5_nt = t_tien_hang5_nt + t_thue5_nt;
                t_thanh_toan5_nt = t_thanh_toan5_nt != 0 ? t_thanh_toan5_nt - t_tien_hang5_nt_ck : 0;

                t_thanh_toan8 = t_tien_hang8 + t_thue8;
                t_thanh_toan8 = t_thanh_toan8 != 0 ? t_thanh_toan8 - t_tien_hang8_ck : 0;
                t_thanh_toan8_nt = t_tien_hang8_nt + t_thue8_nt;
                t_thanh_toan8_nt = t_thanh_toan8_nt != 0 ? t_thanh_toan8_nt - t_tien_hang8_nt_ck : 0;

                t_thanh_toan10 = t_tien_hang10 + t_thue10;
                t_thanh_toan10 = t_thanh_toan10 != 0 ? t_thanh_toan10 - t_tien_hang10_ck : 0;
                t_thanh_toan10_nt = t_tien_hang10_nt + t_thue10_nt;
                t_thanh_toan10_nt = t_thanh_toan10_nt != 0 ? t_thanh_toan10_nt - t_tien_hang10_nt_ck : 0;


            }
            // Flushes the last voucher, which the loop never reaches a change of stt_rec for. When
            // tablect has no rows, or only type "90" rows, nothing is written.
            if (rph != null)
            {
                rph["t_thuefree"] = t_thuefree;
                rph["t_thue0"] = t_thue0;
                rph["t_thue5"] = t_thue5;
                rph["t_thue8"] = t_thue8;
                rph["t_thue10"] = t_thue10;

                rph["t_tien_hangfree"] = t_tien_hangfree - t_tien_hangfree_ck;
                rph["t_tien_hang0"] = t_tien_hang0 - t_tien_hang0_ck;
                rph["t_tien_hang5"] = t_tien_hang5 - t_tien_hang5_ck;
                rph["t_tien_hang8"] = t_tien_hang8 - t_tien_hang8_ck;
                rph["t_tien_hang10"] = t_tien_hang10 - t_tien_hang10_ck;

                rph["t_thanh_toanfree"] = t_thanh_toanfree;
                rph["t_thanh_toan0"] = t_thanh_toan0;
                rph["t_thanh_toan5"] = t_thanh_toan5;
                rph["t_thanh_toan8"] = t_thanh_toan8;
                rph["t_thanh_toan10"] = t_thanh_toan10;

                rph["t_thuefree_nt"] = t_thuefree_nt;
                rph["t_thue0_nt"] = t_thue0_nt;
                rph["t_thue5_nt"] = t_thue5_nt;
                rph["t_thue8_nt"] = t_thue8_nt;
                rph["t_thue10_nt"] = t_thue10_nt;

                rph["t_tien_hangfree_nt"] = t_tien_hangfree_nt - t_tien_hangfree_nt_ck;
                rph["t_tien_hang0_nt"] = t_tien_hang0_nt - t_tien_hang0_nt_ck;
                rph["t_tien_hang5_nt"] = t_tien_hang5_nt - t_tien_hang5_nt_ck;
                rph["t_tien_hang8_nt"] = t_tien_hang8_nt - t_tien_hang8_nt_ck;
                rph["t_tien_hang10_nt"] = t_tien_hang10_nt - t_tien_hang10_nt_ck;

                rph["t_thanh_toanfree_nt"] = t_thanh_toanfree_nt;
                rph["t_thanh_toan0_nt"] = t_thanh_toan0_nt;
                rph["t_thanh_toan5_nt"] = t_thanh_toan5_nt;
                rph["t_thanh_toan8_nt"] = t_thanh_toan8_nt;
                rph["t_thanh_toan10_nt"] = t_thanh_toan10_nt;

                rph["ma_thuefree"] = ma_thuefree;
                rph["ma_thue0"] = ma_thue0;
                rph["ma_thue5"] = ma_thue5;
                rph["ma_thue8"] = ma_thue8;
                rph["ma_thue10"] = ma_thue10;
            }       
        }
    }
}
