/*
 * Fills the open voucher's header with customer and VAT data, decides whether the button for
 * deleting the voucher of a cancelled electronic invoice is enabled, and computes line taxes and
 * per-rate totals. Most instance methods read or write the first row of the default view of
 * StartUpTrans.DsTrans.Tables[0], the header row shared across the form. UpdateVATInfo copies
 * customer master fields into the *_dmkh columns, and UpdateVAT2Post later uses those copies to
 * fill blank invoice fields. UpdateTienThue recomputes one grid line's tax, and
 * ChkSua_thue_Unchecked runs it over every line. The static CalTax and CalTax2 group detail
 * amounts by tax rate into total columns, but only when StartUp.M_MUTI_TAX_HDDT is "1".
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using JalroTra;
using SmReport;
using SmVoucherLib;
using Sys = JalroTra.Sys;
using MessageBox = JalroTra.MessageBox;


namespace ARCTHD8
{
    public partial class FrmArcthd1
    {
        /// <summary>
        /// Copies the chosen customer's name, second name, address, tax code, ID and passport
        /// numbers and buyer unit into the header's *_dmkh columns, trimming each value. These
        /// copies do not overwrite the invoice's own fields; UpdateVAT2Post reads them later.
        /// CopyVATInfoInPh runs only when a sender is passed, so a caller can refresh the copies
        /// without triggering it by passing null.
        /// </summary>
        void UpdateVATInfo(DataRow kh, object sender)
        {
            DataRowView rowph = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            rowph["ten_kh_dmkh"] = kh["ten_kh"].ToString().Trim();
            rowph["ten_kh2_dmkh"] = kh["ten_kh2"].ToString().Trim();
            rowph["dia_chi_dmkh"] = kh["dia_chi"].ToString().Trim();
            rowph["ma_so_thue_dmkh"] = kh["ma_so_thue"].ToString().Trim();
            rowph["so_cmnd_dmkh"] = kh["so_cmnd"].ToString().Trim();
            rowph["so_hc_dmkh"] = kh["so_hc"].ToString().Trim();
            rowph["ma_dv_mua_dmkh"] = kh["ma_dv_mua"].ToString().Trim();
            // The source table may lack an e_mail_hddt column, so the value is copied only when
            // the column exists; otherwise e_mail_hddt_dmkh keeps its old value.
            if(kh.Table.Columns.Contains("e_mail_hddt")) rowph["e_mail_hddt_dmkh"] = kh["e_mail_hddt"].ToString().Trim();
            if (sender != null) CopyVATInfoInPh();
        }

        /// <summary>
        /// Before posting, fills each of four invoice fields (buyer name, address, tax code,
        /// e-mail) from its *_dmkh copy only when the field is blank after trimming. A field
        /// holding only spaces counts as blank and is replaced, while any value the user typed is
        /// kept. This relies on UpdateVATInfo having filled the *_dmkh columns first; otherwise the
        /// blanks are filled with whatever those columns hold.
        /// </summary>
        void UpdateVAT2Post()
        {
            DataRowView rowph = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            if (rowph["ten_kh_thue"].ToString().Trim() == "") rowph["ten_kh_thue"] = rowph["ten_kh_dmkh"].ToString();
            if (rowph["dia_chi"].ToString().Trim() == "") rowph["dia_chi"] = rowph["dia_chi_dmkh"].ToString();
            if (rowph["ma_so_thue"].ToString().Trim() == "") rowph["ma_so_thue"] = rowph["ma_so_thue_dmkh"].ToString();
            if (rowph["e_mail_hddt"].ToString().Trim() == "") rowph["e_mail_hddt"] = rowph["e_mail_hddt_dmkh"].ToString();


        }

        /// <summary>
        /// Returns true when table ph81 has a row for the current voucher's stt_rec whose
        /// tinh_trang_hddt is non-zero. The isnull in the query treats a NULL status as 0, so such
        /// a row does not count. The key is passed as a parameter.
        /// </summary>
        static bool DaPhHddt()
        {
            DataRowView rowph = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            var cmd = new SqlCommand("SELECT 1 FROM ph81 WHERE stt_rec = @stt_rec AND isnull(tinh_trang_hddt,0) != 0");
            cmd.Parameters.Add("@stt_rec", SqlDbType.NVarChar).Value = rowph["stt_rec"].ToString();
            int count = Sql.ExcuteReader(cmd).Tables[0].Rows.Count;
            return count > 0;
        }

        /// <summary>
        /// Maps the flag to 1 or 0: the result is 1 only when the value's trimmed text is exactly
        /// "1", so " 1 " gives 1. Null, "0", "2" and a boolean true (whose text is "True") all give
        /// 0.
        /// </summary>
        object GetSd_hddt_yn(object is_hddt)
        {
            if (is_hddt == null)
                return 0;
            else
                if (is_hddt.ToString().Trim() == "1")
                return 1;
            else
                return 0;
        }

        /// <summary>
        /// Runs stored procedure CheckKhHddt with the customer code and the current unit code, then
        /// returns its result set unchanged. A null customer code is sent as an empty string, and
        /// the unit code is trimmed first.
        /// </summary>
        DataSet CheckKhHddt(string ma_kh)
        {
            var cmd = new SqlCommand("Exec CheckKhHddt @ma_kh, @ma_dvcs");
            cmd.Parameters.Add("@ma_kh", SqlDbType.NVarChar).Value = ma_kh ?? "";
            cmd.Parameters.Add("@ma_dvcs", SqlDbType.NVarChar).Value = StartupBase.SysObj.M_ma_dvcs.Trim();
            return Sql.ExcuteReader(cmd);

        }


        /// <summary>
        /// Marks the current voucher as status 3, then calls Post, reloads the voucher through
        /// StartUp.refresh and re-runs LoadButtonPhatHanh. LoadButtonPhatHanh enables the button
        /// only for status "2", so the button's state is recomputed from the reloaded data.
        /// </summary>
        private void btnHuyHDDT3_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            
            // The header table's name comes from the voucher setting m_phdbf and is joined into
            // the SQL text, because a table name cannot be passed as a parameter. The stt_rec
            // value is parameterised.
            var cmdu = new SqlCommand(@"UPDATE " + StartUpTrans.DmctInfo["m_phdbf"].ToString() + @" SET [status] = 3 WHERE stt_rec = @stt_rec")
            {
                Parameters =
                {                                
                    new SqlParameter("@stt_rec", SqlDbType.NVarChar) {Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()},
                }
            };
            Sql.ExcuteNonQuery(cmdu);       
            Post();
            // The reload key comes from row iRow of the table's Rows collection, while the update
            // above used the first row of the default view.
            StartUp.refresh(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
            LoadButtonPhatHanh();
        }

        /// <summary>
        /// Sets the exchange-rate label text. When M_RELEASED_FC is "0" and the base currency
        /// M_ma_nt0 is not VND, the label shows the base currency, e.g. "Ex. rate (USD/VND)" for
        /// USD. In every other case it shows the voucher's own ma_nt. M_LAN "V" selects the
        /// Vietnamese text and any other value selects the English text.
        /// </summary>
        public void SetLabelTyGiaHD()
        {
            // TyGiaHd
            if (StartUp.M_RELEASED_FC.Equals("0") && !StartUpTrans.M_ma_nt0.Equals("VND"))
            {
                tblty_gia_hd.Text = StartUpTrans.M_LAN.Equals("V")
                    ? ("Tỷ giá (" + StartUpTrans.M_ma_nt0 + "/VND)")
                    : ("Ex. rate (" + StartUpTrans.M_ma_nt0 + "/VND)");
            }
            else
                tblty_gia_hd.Text = StartUpTrans.M_LAN.Equals("V")
                ? ("Tỷ giá (" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim() + "/VND)")
                : ("Ex. rate (" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim() + "/VND)");
        }


        /// <summary>
        /// Recomputes the exchange-rate label and the state of the delete-cancelled-invoice button.
        /// The button is disabled first, so it stays disabled unless one of the checks below
        /// enables it. Nothing is enabled while the form is in edit mode, when sd_hddt_yn is "0",
        /// or when status is not "2".
        /// </summary>
        public void LoadButtonPhatHanh()
        {
            SetLabelTyGiaHD();
            btnHuyHDDT3.IsEnabled = false;
            if (IsInEditMode.Value == false)
            {
                if (!StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"].ToString().Equals("0") &&
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["status"].ToString().Equals("2"))
                {
                    string tthddt = "";
                    tthddt = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tinh_trang_hddt"].ToString().Trim();
                    // When tinh_trang_hddt is "9", the button is enabled right away and gets its
                    // Vietnamese or English caption.
                    if (tthddt.Equals("9"))
                    {
                        if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["status"].ToString().Equals("2"))
                        {
                            btnHuyHDDT3.IsEnabled = true;
                            btnHuyHDDT3.Content = StartUpTrans.M_LAN.Equals("V") ? "_Xóa c.từ của hđ đã hủy" : "Delete voucher of inv canceled";
                        }
                    }

                    bool cNvn = false;

                    //check dm thd

                    if (tthddt.Equals("4"))
                    {
                        if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["status"].ToString().Equals("2"))
                        {
                            var cmd = new SqlCommand("SELECT 1 FROM dmhdtt WHERE stt_rec0 = @stt_rec0 AND right(left(stt_rec1,4),3) != 'HDS'");
                            cmd.Parameters.Add("@stt_rec0", SqlDbType.NVarChar).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                            int i = Sql.ExcuteReader(cmd).Tables[0].Rows.Count;
                            if(i > 0)
                            {
                                cNvn = true;
                            } 
                        }
                    }
                    // cNvn is true only when the status-4 query found at least one row; the button
                    // then gets the same caption as in the status-9 case.
                    if (cNvn)
                    {
                        btnHuyHDDT3.IsEnabled = true;
                        btnHuyHDDT3.Content = StartUpTrans.M_LAN.Equals("V") ? "_Xóa c.từ của hđ đã hủy" : "Delete voucher of inv canceled";
                    }
                }
            }
        }

        #region Voucher.StartupBase Members
        /// <summary>
        /// Recomputes one grid line's foreign-currency and local tax from its amount and rate, then
        /// refreshes the totals. It does nothing on an e-invoice form. Tax is recalculated only
        /// when the header's sua_thue is 0; otherwise the line's existing tax is kept, but
        /// UpdateTongThue still runs.
        /// </summary>
        void UpdateTienThue(Infragistics.Windows.DataPresenter.DataRecord rec)
        {
            if (IsInEInvoice.Value) return;
            
            DataRowView rowph = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            // ParseDecimal and ParseInt fall back to 0 when a value cannot be read, so an empty
            // rate or amount gives a tax of 0 rather than an error.
            decimal ty_gia = ParseDecimal(rowph["ty_gia"], 0);
            int sua_tien = ParseInt(rowph["sua_tien"], 0);
            int tinh_ck = ParseInt(rowph["tinh_ck"], 0);
            
            DataRowView rowct = rec.DataItem as DataRowView;
            var cells = rec.Cells;
            
            decimal thue_xac_dinh = ParseDecimal(cells["thue_suati"].Value, 0);
            decimal tien_nt2_ct = ParseDecimal(cells["tien_nt2"].Value, 0);
            decimal tien2_ct = ParseDecimal(cells["tien2"].Value, 0);
            int sua_thue = ParseInt(rowph["sua_thue"], 0);
            
            decimal thue_nt_ct = 0;
            decimal thue_ct = 0;

            if (sua_thue == 0)
            {
                // Tax is amount times rate divided by 100, rounded with M_ROUND_NT for the foreign
                // amount and M_ROUND for the local one. For example, tien_nt2 = 1,500 at rate 10
                // gives 150 before rounding.
                thue_nt_ct = LorlaNor.SysFunc.Round(tien_nt2_ct * thue_xac_dinh / 100, StartUpTrans.M_ROUND_NT);
                thue_ct = LorlaNor.SysFunc.Round(tien2_ct * thue_xac_dinh / 100, StartUpTrans.M_ROUND);
                // When the voucher currency is the base currency, the local tax is set to the
                // foreign tax. This keeps the two equal even if the amounts or the rounding
                // settings differ.
                if (rowph["ma_nt"].ToString().Trim().Equals(StartUpTrans.M_ma_nt0.Trim())) thue_ct = thue_nt_ct;
                rec.Cells["thue_nt"].Value = thue_nt_ct;
                rec.Cells["thue"].Value = thue_ct;
            }
            UpdateTongThue();
        }

        /// <summary>
        /// When the manual-tax checkbox is cleared in edit mode, recalculates the tax of every grid
        /// record and then the totals. Outside edit mode it does nothing, so stored taxes are not
        /// changed while the voucher is only being viewed.
        /// </summary>
        private void ChkSua_thue_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!IsEditMode) return;
            foreach (Infragistics.Windows.DataPresenter.DataRecord rec in GrdCt.Records)
                UpdateTienThue(rec);
            UpdateTongThue();
        }
        /// <summary>
        /// Writes per-rate totals onto every detail row of dt for each voucher in the header table.
        /// AddColumnTax runs before the setting check, so it runs even when multi-tax is off. With
        /// multi-tax off, no totals are computed and AcceptChanges is not reached.
        /// </summary>
        public static void CalTax2(DataTable dt)
        {
            AddColumnTax(dt);
            if (StartUp.M_MUTI_TAX_HDDT != "1") return;
            decimal ttCk, ttCkNt, tThue10, tThue10Nt, tThue5, tThue5Nt, thue8, thue8Nt, tThue0, tThue0Nt, tThueFr, tThueFrNt;
            decimal ckFr = 0, tTienHangFr = 0,
                    ckFrNt = 0, tTienHangFrNt = 0;
            decimal ck0 = 0, tTienHang0 = 0,
                    ck0Nt = 0, tTienHang0Nt = 0;
            decimal ck5 = 0, tTienHang5 = 0,
                    ck5Nt = 0, tTienHang5Nt = 0;
            decimal ck8 = 0, tTienHang8 = 0,
                    ck8Nt = 0, tTienHang8Nt = 0;
            decimal ck10 = 0, tTienHang10 = 0,
                    ck10Nt = 0, tTienHang10Nt = 0;
            decimal tThanhToanFr = 0, tThanhToan0 = 0, tThanhToan5 = 0, tThanhToan8 = 0, tThanhToan10 = 0,
                    tThanhToanFrNt = 0, tThanhToan0Nt = 0, tThanhToan5Nt = 0, tThanhToan8Nt = 0, tThanhToan10Nt = 0;
            string maThueFr = "", maThue0 = "", maThue5 = "", maThue8 = "", maThue10 = "";

            foreach (DataRow dr in SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows)
            {
                string rec = dr["stt_rec"].ToString();
                // Header rows with an empty stt_rec are skipped. Otherwise StartsWith("") would
                // match every detail row in dt.
                if (string.IsNullOrEmpty(rec))
                {
                    continue;
                }

                // Details are matched by prefix: every dt row whose stt_rec begins with the
                // header's stt_rec belongs to that voucher. This query is lazy, so both loops
                // below run the filter over dt again.
                var enumerableRows = (from rows in dt.AsEnumerable()
                                      where (rows.Field<string>("stt_rec").StartsWith(rec))
                                      select rows);
                // All accumulators and codes are reset for each voucher, so totals never carry
                // over from the previous one.
                tThueFr = tThueFrNt = tThue0 = tThue0Nt = tThue5 = tThue5Nt = thue8 = thue8Nt = tThue10 = tThue10Nt = 0;
                ckFr = ckFrNt = ck0 = ck0Nt = ck5 = ck5Nt = ck8 = ck8Nt = ck10 = ck10Nt = 0;
                tTienHangFr = tTienHangFrNt = tTienHang0 = tTienHang0Nt = tTienHang5 = tTienHang5Nt = tTienHang8 = tTienHang8Nt = tTienHang10 = tTienHang10Nt = 0;
                tThanhToanFr = tThanhToanFrNt = tThanhToan0 = tThanhToan0Nt = tThanhToan5 = tThanhToan5Nt = tThanhToan8 = tThanhToan8Nt = tThanhToan10 = tThanhToan10Nt = 0;
                maThueFr = maThue0 = maThue5 = maThue8 = maThue10 = "";
                foreach (DataRow rowC in enumerableRows)
                {
                    DataRow rowCt = null;
                    rowCt = rowC;
                    // Lines are grouped by exact rate: 10, 5 and 8 each have their own group. Any
                    // other rate goes to the "FR" group when ma_thue_i is KT or TH, and to the
                    // "00" group otherwise. A rate of 7 with code "R" therefore lands in "00". A
                    // group's code string is set only when at least one line falls into it, so
                    // unused groups write "".
                    decimal thueSuat = ParseDecimal(rowCt["thue_suati"], 0);
                    if (thueSuat == 10)
                    {
                        tThue10 += ParseDecimal(rowCt["thue"], 0);
                        tThue10Nt += ParseDecimal(rowCt["thue_nt"], 0);
                        ck10 += ParseDecimal(rowCt["ck"], 0);
                        ck10Nt += ParseDecimal(rowCt["ck_nt"], 0);
                        tTienHang10 += ParseDecimal(rowCt["tien2"], 0);
                        tTienHang10Nt += ParseDecimal(rowCt["tien_nt2"], 0);
                        maThue10 = "10";
                    }
                    else if (thueSuat == 5)
                    {
                        tThue5 += ParseDecimal(rowCt["thue"], 0);
                        tThue5Nt += ParseDecimal(rowCt["thue_nt"], 0);
                        ck5 += ParseDecimal(rowCt["ck"], 0);
                        ck5Nt += ParseDecimal(rowCt["ck_nt"], 0);
                        tTienHang5 += ParseDecimal(rowCt["tien2"], 0);
                        tTienHang5Nt += ParseDecimal(rowCt["tien_nt2"], 0);
                        maThue5 = ("05");
                    }
                    else if (thueSuat == 8)
                    {
                        thue8 += Sys.Data.ToDec(rowCt["thue"]);
                        thue8Nt += Sys.Data.ToDec(rowCt["thue_nt"]);
                        ck8 += ParseDecimal(rowCt["ck"], 0);
                        ck8Nt += ParseDecimal(rowCt["ck_nt"], 0);
                        tTienHang8 += Sys.Data.ToDec(rowCt["tien2"]);
                        tTienHang8Nt += Sys.Data.ToDec(rowCt["tien_nt2"]);
                        maThue8 = ("08");
                    }
                    else
                    {
                        if (rowCt["ma_thue_i"].ToString().Trim() == "KT" || rowCt["ma_thue_i"].ToString().Trim() == "TH")
                        {
                            tThueFr += ParseDecimal(rowCt["thue"], 0);
                            tThueFrNt += ParseDecimal(rowCt["thue_nt"], 0);
                            ckFr += ParseDecimal(rowCt["ck"], 0);
                            ckFrNt += ParseDecimal(rowCt["ck_nt"], 0);
                            tTienHangFr += ParseDecimal(rowCt["tien2"], 0);
                            tTienHangFrNt += ParseDecimal(rowCt["tien_nt2"], 0);
                            maThueFr = "FR";
                        }
                        else
                        {
                            tThue0 += ParseDecimal(rowCt["thue"], 0);
                            tThue0Nt += ParseDecimal(rowCt["thue_nt"], 0);
                            ck0 += ParseDecimal(rowCt["ck"], 0);
                            ck0Nt += ParseDecimal(rowCt["ck_nt"], 0);
                            tTienHang0 += ParseDecimal(rowCt["tien2"], 0);
                            tTienHang0Nt += ParseDecimal(rowCt["tien_nt2"], 0);
                            maThue0 = "00";
                        }
                    }

                    ttCk = ParseDecimal(rowCt["ck"], 0);
                    ttCkNt = ParseDecimal(rowCt["ck_nt"], 0);
                    // Each group's payment is goods plus tax minus discount, but it is 0 when
                    // goods plus tax is 0, so a discount alone never gives a negative payment. The
                    // payments are recomputed after every line, and only the values after the last
                    // line are used. Example: tien2 1,000,000, thue 100,000, ck 50,000 gives a
                    // payment of 1,050,000.
                    tThanhToanFrNt = tTienHangFrNt + tThueFrNt;
                    tThanhToanFrNt = tThanhToanFrNt != 0 ? tThanhToanFrNt - ckFrNt : 0;
                    tThanhToanFr = tTienHangFr + tThueFr;
                    tThanhToanFr = tThanhToanFr != 0 ? tThanhToanFr - ckFr : 0;

                    tThanhToan0Nt = tTienHang0Nt + tThue0Nt;
                    tThanhToan0Nt = tThanhToan0Nt != 0 ? tThanhToan0Nt - ck0Nt : 0;
                    tThanhToan0 = tTienHang0 + tThue0;
                    tThanhToan0 = tThanhToan0 != 0 ? tThanhToan0 - ck0 : 0;

                    tThanhToan5Nt = tTienHang5Nt + tThue5Nt;
                    tThanhToan5Nt = tThanhToan5Nt != 0 ? tThanhToan5Nt - ck5Nt : 0;
                    tThanhToan5 = tTienHang5 + tThue5;
                    tThanhToan5 = tThanhToan5 != 0 ? tThanhToan5 - ck5 : 0;

                    tThanhToan8Nt = tTienHang8Nt + thue8Nt;
                    tThanhToan8Nt = tThanhToan8Nt != 0 ? tThanhToan8Nt - ck8Nt : 0;
                    tThanhToan8 = tTienHang8 + thue8;
                    tThanhToan8 = tThanhToan8 != 0 ? tThanhToan8 - ck8 : 0;

                    tThanhToan10Nt = tTienHang10Nt + tThue10Nt;
                    tThanhToan10Nt = tThanhToan10Nt != 0 ? tThanhToan10Nt - ck10Nt : 0;
                    tThanhToan10 = tTienHang10 + tThue10;
                    tThanhToan10 = tThanhToan10 != 0 ? tThanhToan10 - ck10 : 0;
                }
                // Every matched detail row gets the same voucher-wide totals. Goods totals are
                // written net of discount, e.g. 1,000,000 minus 50,000 gives t_tien_hang10 =
                // 950,000.
                foreach (DataRow rowCt in enumerableRows)
                {                    
                    if (rowCt != null)
                    {
                        rowCt["t_thuefree"] = tThueFr;
                        rowCt["t_thue0"] = tThue0;
                        rowCt["t_thue5"] = tThue5;
                        rowCt["t_thue8"] = thue8;
                        rowCt["t_thue10"] = tThue10;

                        rowCt["t_tien_hangfree"] = tTienHangFr - ckFr;
                        rowCt["t_tien_hang0"] = tTienHang0 - ck0;
                        rowCt["t_tien_hang5"] = tTienHang5 - ck5;
                        rowCt["t_tien_hang8"] = tTienHang8 - ck8;
                        rowCt["t_tien_hang10"] = tTienHang10 - ck10;
                        
                        rowCt["t_thanh_toanfree"] = tThanhToanFr;
                        rowCt["t_thanh_toan0"] = tThanhToan0;
                        rowCt["t_thanh_toan5"] = tThanhToan5;
                        rowCt["t_thanh_toan8"] = tThanhToan8;
                        rowCt["t_thanh_toan10"] = tThanhToan10;

                        rowCt["t_thuefree_nt"] = tThueFrNt;
                        rowCt["t_thue0_nt"] = tThue0Nt;
                        rowCt["t_thue5_nt"] = tThue5Nt;
                        rowCt["t_thue8_nt"] = thue8Nt;
                        rowCt["t_thue10_nt"] = tThue10Nt;

                        rowCt["t_tien_hangfree_nt"] = tTienHangFrNt - ckFrNt;
                        rowCt["t_tien_hang0_nt"] = tTienHang0Nt - ck0Nt;
                        rowCt["t_tien_hang5_nt"] = tTienHang5Nt - ck5Nt;
                        rowCt["t_tien_hang8_nt"] = tTienHang8Nt - ck8Nt;
                        rowCt["t_tien_hang10_nt"] = tTienHang10Nt - ck10Nt;
                        
                        rowCt["t_thanh_toanfree_nt"] = tThanhToanFrNt;
                        rowCt["t_thanh_toan0_nt"] = tThanhToan0Nt;
                        rowCt["t_thanh_toan5_nt"] = tThanhToan5Nt;
                        rowCt["t_thanh_toan8_nt"] = tThanhToan8Nt;
                        rowCt["t_thanh_toan10_nt"] = tThanhToan10Nt;

                        rowCt["ma_thuefree"] = maThueFr;
                        rowCt["ma_thue0"] = maThue0;
                        rowCt["ma_thue5"] = maThue5;
                        rowCt["ma_thue8"] = maThue8;
                        rowCt["ma_thue10"] = maThue10;
                    }
                }
            }
            // Marks all rows of dt unchanged, so the totals just written are not pending
            // modifications for a later data adapter update.
            dt.AcceptChanges();
        }
        /// <summary>
        /// Writes per-rate totals onto each header row of tableph from the detail rows of tablect.
        /// It does not call AcceptChanges, so the header rows keep their modified state. Header
        /// rows with no qualifying details are not touched.
        /// </summary>
        public static void CalTax(DataTable tableph,DataTable tablect)
        {
            AddColumnTax(tableph);
            if (StartUp.M_MUTI_TAX_HDDT != "1") return;
            DataView dvPh = new DataView(tableph);
            DataView dvCt = new DataView(tablect);
            // Both views must be sorted: FindRows needs the stt_rec sort on the header view. The
            // detail sort keeps each voucher's lines next to each other, so a change of key can
            // mark the end of a group.
            dvPh.Sort = "stt_rec";
            dvCt.Sort = "stt_rec,ma_thue_i";
            decimal ttCk,ttCkNt, tThue10 = 0, tThue10Nt = 0, tThue5 = 0, tThue5Nt = 0, thue8 = 0, thue8Nt = 0, tThue0 = 0, tThue0Nt = 0, tThueFr = 0, tThueFrNt = 0;
            decimal ckFr = 0, tTienHangFr = 0,
                    ckFrNt = 0, tTienHangFrNt = 0;
            decimal ck0 = 0, tTienHang0 = 0,
                    ck0Nt = 0, tTienHang0Nt = 0;
            decimal ck5 = 0, tTienHang5 = 0,
                    ck5Nt = 0, tTienHang5Nt = 0;
            decimal ck8 = 0, tTienHang8 = 0,
                    ck8Nt = 0, tTienHang8Nt = 0;
            decimal ck10 = 0, tTienHang10 = 0,
                    ck10Nt = 0, tTienHang10Nt = 0;
            decimal tThanhToanFr = 0, tThanhToan0 = 0, tThanhToan5 = 0, tThanhToan8 = 0, tThanhToan10 = 0,
                    tThanhToanFrNt = 0, tThanhToan0Nt = 0, tThanhToan5Nt = 0, tThanhToan8Nt = 0, tThanhToan10Nt = 0;
            string maThueFr = "", maThue0 = "", maThue5 = "", maThue8 = "", maThue10 = "";
            // maDmHdtt holds the key of the group being summed. It starts as "@", so the first
            // detail row with any other key opens a group.
            var maDmHdtt = "@";
            DataRowView rowPh = null;
            foreach (DataRowView rowCt in dvCt)
            {
                // Lines with ma_loai "90" are skipped before the group check, so they add nothing
                // to any total.
                if(rowCt["ma_loai"].ToString().Trim().Equals("90"))
                {
                    continue;
                }
                string rec= rowCt["stt_rec"].ToString();
                if (maDmHdtt != rec)
                    {
                        // When the key changes, the finished group's totals are written to its
                        // header row before the accumulators are reset. The same write is repeated
                        // after the loop for the last group.
                        if (rowPh != null)
                        {
                            rowPh["t_thuefree"] = tThueFr;
                            rowPh["t_thue0"] = tThue0;
                            rowPh["t_thue5"] = tThue5;
                            rowPh["t_thue8"] = thue8;
                            rowPh["t_thue10"] = tThue10;

                            rowPh["t_tien_hangfree"] = tTienHangFr - ckFr;
                            rowPh["t_tien_hang0"] = tTienHang0 - ck0;
                            rowPh["t_tien_hang5"] = tTienHang5 - ck5;
                            rowPh["t_tien_hang8"] = tTienHang8 - ck8;
                            rowPh["t_tien_hang10"] = tTienHang10 - ck10;

                            rowPh["t_thanh_toanfree"] = tThanhToanFr;
                            rowPh["t_thanh_toan0"] = tThanhToan0;
                            rowPh["t_thanh_toan5"] = tThanhToan5;
                            rowPh["t_thanh_toan8"] = tThanhToan8;
                            rowPh["t_thanh_toan10"] = tThanhToan10;

                            rowPh["t_thuefree_nt"] = tThueFrNt;
                            rowPh["t_thue0_nt"] = tThue0Nt;
                            rowPh["t_thue5_nt"] = tThue5Nt;
                            rowPh["t_thue8_nt"] = thue8Nt;
                            rowPh["t_thue10_nt"] = tThue10Nt;

                            rowPh["t_tien_hangfree_nt"] = tTienHangFrNt - ckFrNt;
                            rowPh["t_tien_hang0_nt"] = tTienHang0Nt - ck0Nt;
                            rowPh["t_tien_hang5_nt"] = tTienHang5Nt - ck5Nt;
                            rowPh["t_tien_hang8_nt"] = tTienHang8Nt - ck8Nt;
                            rowPh["t_tien_hang10_nt"] = tTienHang10Nt - ck10Nt;

                            rowPh["t_thanh_toanfree_nt"] = tThanhToanFrNt;
                            rowPh["t_thanh_toan0_nt"] = tThanhToan0Nt;
                            rowPh["t_thanh_toan5_nt"] = tThanhToan5Nt;
                            rowPh["t_thanh_toan8_nt"] = tThanhToan8Nt;
                            rowPh["t_thanh_toan10_nt"] = tThanhToan10Nt;

                            rowPh["ma_thuefree"] = maThueFr;
                            rowPh["ma_thue0"] = maThue0;
                            rowPh["ma_thue5"] = maThue5;
                            rowPh["ma_thue8"] = maThue8;
                            rowPh["ma_thue10"] = maThue10;
                        }
                        tThueFr = tThueFrNt = tThue0 = tThue0Nt = tThue5 = tThue5Nt = thue8 = thue8Nt = tThue10 = tThue10Nt = 0;
                        ckFr = ckFrNt = ck0 = ck0Nt = ck5 = ck5Nt = ck8 = ck8Nt = ck10 = ck10Nt = 0;
                        tTienHangFr = tTienHangFrNt = tTienHang0 = tTienHang0Nt = tTienHang5 = tTienHang5Nt = tTienHang8 = tTienHang8Nt = tTienHang10 = tTienHang10Nt = 0;
                        tThanhToanFr = tThanhToanFrNt = tThanhToan0 = tThanhToan0Nt = tThanhToan5 = tThanhToan5Nt = tThanhToan8 = tThanhToan8Nt = tThanhToan10 = tThanhToan10Nt = 0;
                        maThueFr = maThue0 = maThue5 = maThue8 = maThue10 = "";
                        maDmHdtt = rec;
                        // Headers are found by exact stt_rec match, unlike the prefix match in
                        // CalTax2. When no header matches, rowPh becomes null: that group's later
                        // lines are still summed but never written, and the next key change skips
                        // the write.
                        var rows = dvPh.FindRows(rec);
                        if (rows.Length == 0)
                        {
                            rowPh = null;
                            continue;
                        }
                        rowPh = rows[0];
                    }

                // Uses the same grouping as CalTax2. Rates 10, 5 and 8 each have their own group;
                // any other rate goes to "FR" when ma_thue_i is KT or TH and to "00" otherwise.
                decimal thueSuat = Sys.Data.ToDec(rowCt["thue_suati"]);
                if (thueSuat == 10)
                    {
                        tThue10 += Sys.Data.ToDec(rowCt["thue"]);
                        tThue10Nt += Sys.Data.ToDec(rowCt["thue_nt"]);
                        ck10 += ParseDecimal(rowCt["ck"], 0);
                        ck10Nt += ParseDecimal(rowCt["ck_nt"], 0);
                        tTienHang10 += Sys.Data.ToDec(rowCt["tien2"]);
                        tTienHang10Nt += Sys.Data.ToDec(rowCt["tien_nt2"]);
                        maThue10 = "10";
                }
                    else if (thueSuat == 5)
                    {
                        tThue5 += Sys.Data.ToDec(rowCt["thue"]);
                        tThue5Nt += Sys.Data.ToDec(rowCt["thue_nt"]);
                        ck5 += ParseDecimal(rowCt["ck"], 0);
                        ck5Nt += ParseDecimal(rowCt["ck_nt"], 0);
                        tTienHang5 += Sys.Data.ToDec(rowCt["tien2"]);
                        tTienHang5Nt += Sys.Data.ToDec(rowCt["tien_nt2"]);
                        maThue5 = ("05");
                }
                    else if (thueSuat == 8)
                    {
                        thue8 += Sys.Data.ToDec(rowCt["thue"]);
                        thue8Nt += Sys.Data.ToDec(rowCt["thue_nt"]);
                        ck8 += ParseDecimal(rowCt["ck"], 0);
                        ck8Nt += ParseDecimal(rowCt["ck_nt"], 0);
                        tTienHang8 += Sys.Data.ToDec(rowCt["tien2"]);
                        tTienHang8Nt += Sys.Data.ToDec(rowCt["tien_nt2"]);
                        maThue8 = ("08");
                }
                    else
                    {
                        if (rowCt["ma_thue_i"].ToString().Trim() == "KT" || rowCt["ma_thue_i"].ToString().Trim() == "TH")
                            {
                                tThueFr += Sys.Data.ToDec(rowCt["thue"]);
                                tThueFrNt += Sys.Data.ToDec(rowCt["thue_nt"]);
                                ckFr += ParseDecimal(rowCt["ck"], 0);
                                ckFrNt += ParseDecimal(rowCt["ck_nt"], 0);
                                tTienHangFr += Sys.Data.ToDec(rowCt["tien2"]);
                                tTienHangFrNt += Sys.Data.ToDec(rowCt["tien_nt2"]);
                                maThueFr = "FR";
                        }
                        else
                            {
                                tThue0 += Sys.Data.ToDec(rowCt["thue"]);
                                tThue0Nt += Sys.Data.ToDec(rowCt["thue_nt"]);
                                ck0 += ParseDecimal(rowCt["ck"], 0);
                                ck0Nt += ParseDecimal(rowCt["ck_nt"], 0);
                                tTienHang0 += Sys.Data.ToDec(rowCt["tien2"]);
                                tTienHang0Nt += Sys.Data.ToDec(rowCt["tien_nt2"]);
                                maThue0 = "00";
                        }
                    }

                    ttCk = Sys.Data.ToDec(rowCt["ck"]);
                    ttCkNt = Sys.Data.ToDec(rowCt["ck_nt"]);
                    // Payment is recomputed after every line as goods plus tax minus discount, but
                    // set to 0 when goods plus tax is 0, so the last line of a group leaves the
                    // group's final value.
                    tThanhToanFr = tTienHangFr + tThueFr;
                    tThanhToanFr = tThanhToanFr != 0 ? tThanhToanFr - ckFr : 0;
                    tThanhToanFrNt = tTienHangFrNt + tThueFrNt;
                    tThanhToanFrNt = tThanhToanFrNt != 0 ? tThanhToanFrNt - ckFrNt : 0;

                    tThanhToan0 = tTienHang0 + tThue0;
                    tThanhToan0 = tThanhToan0 != 0 ? tThanhToan0 - ck0 : 0;
                    tThanhToan0Nt = tTienHang0Nt + tThue0Nt;
                    tThanhToan0Nt = tThanhToan0Nt != 0 ? tThanhToan0Nt - ck0Nt : 0;

                    tThanhToan5 = tTienHang5 + tThue5;
                    tThanhToan5 = tThanhToan5 != 0 ? tThanhToan5 - ck5 : 0;
                    tThanhToan5Nt = tTienHang5Nt + tThue5Nt;
                    tThanhToan5Nt = tThanhToan5Nt != 0 ? tThanhToan5Nt - ck5Nt : 0;

                    tThanhToan8 = tTienHang8 + thue8;
                    tThanhToan8 = tThanhToan8 != 0 ? tThanhToan8 - ck8 : 0;
                    tThanhToan8Nt = tTienHang8Nt + thue8Nt;
                    tThanhToan8Nt = tThanhToan8Nt != 0 ? tThanhToan8Nt - ck8Nt : 0;

                    tThanhToan10 = tTienHang10 + tThue10;
                    tThanhToan10 = tThanhToan10 != 0 ? tThanhToan10 - ck10 : 0;
                    tThanhToan10Nt = tTienHang10Nt + tThue10Nt;
                    tThanhToan10Nt = tThanhToan10Nt != 0 ? tThanhToan10Nt - ck10Nt  : 0;
                }
            // Writes the last group's totals, since no later key change triggers the write. Goods
            // totals are net of discount, as in the write inside the loop.
            if (rowPh != null)
            {
                rowPh["t_thuefree"] = tThueFr;
                rowPh["t_thue0"] = tThue0;
                rowPh["t_thue5"] = tThue5;
                rowPh["t_thue8"] = thue8;
                rowPh["t_thue10"] = tThue10;

                rowPh["t_tien_hangfree"] = tTienHangFr - ckFr;
                rowPh["t_tien_hang0"] = tTienHang0 - ck0;
                rowPh["t_tien_hang5"] = tTienHang5 - ck5;
                rowPh["t_tien_hang8"] = tTienHang8 - ck8;
                rowPh["t_tien_hang10"] = tTienHang10 - ck10;

                rowPh["t_thanh_toanfree"] = tThanhToanFr;
                rowPh["t_thanh_toan0"] = tThanhToan0;
                rowPh["t_thanh_toan5"] = tThanhToan5;
                rowPh["t_thanh_toan8"] = tThanhToan8;
                rowPh["t_thanh_toan10"] = tThanhToan10;

                rowPh["t_thuefree_nt"] = tThueFrNt;
                rowPh["t_thue0_nt"] = tThue0Nt;
                rowPh["t_thue5_nt"] = tThue5Nt;
                rowPh["t_thue8_nt"] = thue8Nt;
                rowPh["t_thue10_nt"] = tThue10Nt;

                rowPh["t_tien_hangfree_nt"] = tTienHangFrNt - ckFrNt;
                rowPh["t_tien_hang0_nt"] = tTienHang0Nt - ck0Nt;
                rowPh["t_tien_hang5_nt"] = tTienHang5Nt - ck5Nt;
                rowPh["t_tien_hang8_nt"] = tTienHang8Nt - ck8Nt;
                rowPh["t_tien_hang10_nt"] = tTienHang10Nt - ck10Nt;

                rowPh["t_thanh_toanfree_nt"] = tThanhToanFrNt;
                rowPh["t_thanh_toan0_nt"] = tThanhToan0Nt;
                rowPh["t_thanh_toan5_nt"] = tThanhToan5Nt;
                rowPh["t_thanh_toan8_nt"] = tThanhToan8Nt;
                rowPh["t_thanh_toan10_nt"] = tThanhToan10Nt;

                rowPh["ma_thuefree"] = maThueFr;
                rowPh["ma_thue0"] = maThue0;
                rowPh["ma_thue5"] = maThue5;
                rowPh["ma_thue8"] = maThue8;
                rowPh["ma_thue10"] = maThue10;
            }
        }
    }
}
        #endregion Voucher.StartupBase Members
