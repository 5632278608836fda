/*
 * Computes per-tax-rate totals for invoice detail rows, builds one-row tables of company data and
 * of a tax code split into characters, shows or hides grid columns by voucher currency, and
 * converts foreign-currency detail amounts into local currency with the exchange rate. The voucher
 * state shared by these methods is StartUpTrans.DsTrans: Tables[0] is the master, read through the
 * first row of its DefaultView, and Tables[1] holds the detail lines. Ty_gia_ValueChanged converts
 * each column pair with UpdateTotal, resyncs the discount through ChkTinh_ck_Click, and then
 * writes the master totals. ChkSua_tien_Click first rebuilds foreign amounts from quantity times
 * price and then calls Ty_gia_ValueChanged, so the local amounts follow the new foreign ones.
 */
using System;
using System.Linq;
using System.Windows;
using System.Data;
using System.ComponentModel;
using JalroTra;
using SmVoucherLib;
using SmDefine;
using SysLib;
using ArapLib;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Controls;
using INSocthda.Components;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using LorlaNor;

namespace INSocthda
{
	public partial class FrmINSocthda : FormTrans
	{
        /// <summary>
        /// Groups the rows of dt by each master stt_rec and fills tax-rate totals on every row of
        /// the group. AddColumnTax is called before the M_MUTI_TAX_HDDT check, so it runs whether
        /// or not multi-tax is on. When the setting is not "1" the method returns before the
        /// AcceptChanges call at the end.
        /// </summary>
        public static void CalTax2(DataTable dt)
        {
            AddColumnTax(dt);
            if (StartUp.M_MUTI_TAX_HDDT != "1") return;

            // Each master row selects its own detail group, so a master row with an empty stt_rec
            // leaves its rows untouched. If two master rows share an stt_rec, the same group is
            // computed twice with the same result.
            foreach (DataRow dr in StartUpTrans.DsTrans.Tables[0].Rows)
            {
                string _stt_rec = dr["stt_rec"].ToString();

                if (!string.IsNullOrEmpty(_stt_rec))
                {
                    // Rows with ma_loai "90" are left out of both the sums and the write-back. The
                    // query is lazy and is enumerated twice, by the summing loop and the writing
                    // loop. It selects the same rows both times because only total and code
                    // columns are written, never stt_rec or ma_loai.
                    EnumerableRowCollection<DataRow> listdr = dt.AsEnumerable().Where(x => x["stt_rec"].ToString().Equals(_stt_rec) && x["ma_loai"].ToString().Trim() != "90");

                    decimal thue10 = 0, thue10_nt = 0;

                    decimal t_tien_hangfree_nt = 0, t_tien_hangfree = 0;
                    decimal t_tien_hang0_nt = 0, t_tien_hang0 = 0;
                    decimal t_tien_hang5_nt = 0, t_tien_hang5 = 0;
                    decimal t_tien_hang8_nt = 0, t_tien_hang8 = 0;
                    decimal t_tien_hang10_nt = 0, t_tien_hang10 = 0;

                    decimal t_thue_free_nt = 0, t_thue_free = 0;
                    decimal t_thue0_nt = 0, t_thue0 = 0;
                    decimal t_thue5_nt = 0, t_thue5 = 0;
                    decimal t_thue8_nt = 0, t_thue8 = 0;

                    string _ma_thue10, _ma_thue8, _ma_thue5, _ma_thue0, _ma_thue_free;
                    _ma_thue10 = _ma_thue8 = _ma_thue5 = _ma_thue0 = _ma_thue_free = "";

                    decimal ck_free = 0, ck0 = 0, ck5 = 0, ck8 = 0, ck10 = 0;
                    decimal ck_free_nt = 0, ck0_nt = 0, ck5_nt = 0, ck8_nt = 0, ck10_nt = 0;

                    foreach (DataRow _dtTax in listdr)
                    {
                        // The bucket is picked by the numeric rate: 10, 5 or 8 each have their own
                        // bucket. Any other rate, including a value that fails to parse and so
                        // reads as 0, goes to the free bucket when ma_thue_i is "KT" or "TH" and
                        // to the 0% bucket otherwise.
                        decimal _ty_le = ParseDecimal(_dtTax["thue_suati"], 0);
                        if (_ty_le == 10)
                        {
                            thue10 += ParseDecimal(_dtTax["thue"], 0);
                            thue10_nt += ParseDecimal(_dtTax["thue_nt"], 0);
                            ck10 += ParseDecimal(_dtTax["ck"], 0);
                            ck10_nt += ParseDecimal(_dtTax["ck_nt"], 0);
                            t_tien_hang10 += ParseDecimal(_dtTax["tien2"], 0);
                            t_tien_hang10_nt += ParseDecimal(_dtTax["tien_nt2"], 0);
                            _ma_thue10 = "10";
                        }
                        else if (_ty_le == 5)//thuế 5%
                        {
                            t_thue5 += ParseDecimal(_dtTax["thue"], 0);
                            t_thue5_nt += ParseDecimal(_dtTax["thue_nt"], 0);
                            ck5 += ParseDecimal(_dtTax["ck"], 0);
                            ck5_nt += ParseDecimal(_dtTax["ck_nt"], 0);
                            t_tien_hang5 += ParseDecimal(_dtTax["tien2"], 0);
                            t_tien_hang5_nt += ParseDecimal(_dtTax["tien_nt2"], 0);
                            _ma_thue5 = "05";
                        }
                        else if (_ty_le == 8)
                        {
                            // The 8% bucket reads tax and goods amounts through
                            // JalroTra.Sys.Data.ToDec, while its discount columns and the other
                            // buckets use ParseDecimal.
                            t_thue8 += JalroTra.Sys.Data.ToDec(_dtTax["thue"]);
                            t_thue8_nt += JalroTra.Sys.Data.ToDec(_dtTax["thue_nt"]);
                            ck8 += ParseDecimal(_dtTax["ck"], 0);
                            ck8_nt += ParseDecimal(_dtTax["ck_nt"], 0);
                            t_tien_hang8 += JalroTra.Sys.Data.ToDec(_dtTax["tien2"]);
                            t_tien_hang8_nt += JalroTra.Sys.Data.ToDec(_dtTax["tien_nt2"]);
                            _ma_thue8 = "08";
                        }
                        else
                        {
                            if (_dtTax["ma_thue_i"].ToString().Trim() == "KT" || _dtTax["ma_thue_i"].ToString().Trim() == "TH")
                            {

                                t_thue_free += ParseDecimal(_dtTax["thue"], 0);
                                t_thue_free_nt += ParseDecimal(_dtTax["thue_nt"], 0);
                                ck_free += ParseDecimal(_dtTax["ck"], 0);
                                ck_free_nt += ParseDecimal(_dtTax["ck_nt"], 0);
                                t_tien_hangfree += ParseDecimal(_dtTax["tien2"], 0);
                                t_tien_hangfree_nt += ParseDecimal(_dtTax["tien_nt2"], 0);
                                _ma_thue_free = "FR";

                            }
                            else//thuế 0%
                            {
                                t_thue0 += ParseDecimal(_dtTax["thue"], 0);
                                t_thue0_nt += ParseDecimal(_dtTax["thue_nt"], 0);
                                ck0 += ParseDecimal(_dtTax["ck"], 0);
                                ck0_nt += ParseDecimal(_dtTax["ck_nt"], 0);
                                t_tien_hang0 += ParseDecimal(_dtTax["tien2"], 0);
                                t_tien_hang0_nt += ParseDecimal(_dtTax["tien_nt2"], 0);
                                _ma_thue0 = "00";
                            }
                        }




                    }

                    // Second pass: every row in the group receives the same group-wide totals, so
                    // any row of an invoice can supply them.
                    foreach (DataRow _dtTax in listdr)
                    {
                        if (_dtTax != null)
                        {
                            _dtTax["t_thuefree"] = t_thue_free;
                            _dtTax["t_thue0"] = t_thue0;
                            _dtTax["t_thue5"] = t_thue5;
                            _dtTax["t_thue8"] = t_thue8;
                            _dtTax["t_thue10"] = thue10;

                            // Goods totals are stored net of discount. For example, goods 1000
                            // with discount 50 in the 10% bucket store 950.
                            _dtTax["t_tien_hangfree"] = t_tien_hangfree - ck_free;
                            _dtTax["t_tien_hang0"] = t_tien_hang0 - ck0;
                            _dtTax["t_tien_hang5"] = t_tien_hang5 - ck5;
                            _dtTax["t_tien_hang8"] = t_tien_hang8 - ck8;
                            _dtTax["t_tien_hang10"] = t_tien_hang10 - ck10;

                            // Payment is tax plus goods minus discount, but only when tax plus
                            // goods is nonzero. Example: tax 95, goods 1000, discount 50 gives
                            // 1045. A bucket with only a discount and no goods or tax gives 0
                            // rather than a negative amount.
                            decimal _thanhtoanfree = (t_thue_free + t_tien_hangfree);
                            _thanhtoanfree = _thanhtoanfree != 0 ? _thanhtoanfree - ck_free : 0;

                            decimal _thanhtoanfree_nt = (t_thue_free_nt + t_tien_hangfree_nt);
                            _thanhtoanfree_nt = _thanhtoanfree_nt != 0 ? _thanhtoanfree_nt - ck_free_nt : 0;


                            decimal _thanhtoan0 = (t_thue0 + t_tien_hang0);
                            _thanhtoan0 = _thanhtoan0 != 0 ? _thanhtoan0 - ck0 : 0;
                            decimal _thanhtoan0_nt = (t_thue0_nt + t_tien_hang0_nt);
                            _thanhtoan0_nt = _thanhtoan0_nt != 0 ? _thanhtoan0_nt - ck0_nt : 0;

                            decimal _thanhtoan5 = (t_thue5 + t_tien_hang5);
                            _thanhtoan5 = _thanhtoan5 != 0 ? _thanhtoan5 - ck5 : 0;
                            decimal _thanhtoan5_nt = (t_thue5_nt + t_tien_hang5_nt);
                            _thanhtoan5_nt = _thanhtoan5_nt != 0 ? _thanhtoan5_nt - ck5_nt : 0;

                            decimal _thanhtoan8 = (t_thue8 + t_tien_hang8);
                            _thanhtoan8 = _thanhtoan8 != 0 ? _thanhtoan8 - ck8 : 0;
                            decimal _thanhtoan8_nt = (t_thue8_nt + t_tien_hang8_nt);
                            _thanhtoan8_nt = _thanhtoan8_nt != 0 ? _thanhtoan8_nt - ck8_nt : 0;

                            decimal _thanhtoan10 = (thue10 + t_tien_hang10);
                            _thanhtoan10 = _thanhtoan10 != 0 ? _thanhtoan10 - ck10 : 0;
                            decimal _thanhtoan10_nt = (thue10_nt + t_tien_hang10_nt);
                            _thanhtoan10_nt = _thanhtoan10_nt != 0 ? _thanhtoan10_nt - ck10_nt : 0;


                            _dtTax["t_thanh_toanfree"] = _thanhtoanfree;
                            _dtTax["t_thanh_toan0"] = _thanhtoan0;
                            _dtTax["t_thanh_toan5"] = _thanhtoan5;
                            _dtTax["t_thanh_toan8"] = _thanhtoan8;
                            _dtTax["t_thanh_toan10"] = _thanhtoan10;


                            _dtTax["t_thuefree_nt"] = t_thue_free_nt;
                            _dtTax["t_thue0_nt"] = t_thue0_nt;
                            _dtTax["t_thue5_nt"] = t_thue5_nt;
                            _dtTax["t_thue8_nt"] = t_thue8_nt;
                            _dtTax["t_thue10_nt"] = thue10_nt;

                            _dtTax["t_tien_hangfree_nt"] = t_tien_hangfree_nt - ck_free_nt;
                            _dtTax["t_tien_hang0_nt"] = t_tien_hang0_nt - ck0_nt;
                            _dtTax["t_tien_hang5_nt"] = t_tien_hang5_nt - ck5_nt;
                            _dtTax["t_tien_hang8_nt"] = t_tien_hang8_nt - ck8_nt;
                            _dtTax["t_tien_hang10_nt"] = t_tien_hang10_nt - ck10_nt;

                            _dtTax["t_thanh_toanfree_nt"] = _thanhtoanfree_nt;
                            _dtTax["t_thanh_toan0_nt"] = _thanhtoan0_nt;
                            _dtTax["t_thanh_toan5_nt"] = _thanhtoan5_nt;
                            _dtTax["t_thanh_toan8_nt"] = _thanhtoan8_nt;
                            _dtTax["t_thanh_toan10_nt"] = _thanhtoan10_nt;

                            // A code is set only when at least one row fell into that bucket, so
                            // buckets with no rows keep an empty code.
                            _dtTax["ma_thuefree"] = _ma_thue_free;
                            _dtTax["ma_thue0"] = _ma_thue0;
                            _dtTax["ma_thue5"] = _ma_thue5;
                            _dtTax["ma_thue8"] = _ma_thue8;
                            _dtTax["ma_thue10"] = _ma_thue10;

                        }
                    }
                }
            }
            // Marks every row of dt as unchanged, including rows outside any group, so the totals
            // just written are not left as pending edits.
            dt.AcceptChanges();
        }

        /// <summary>
        /// Converts the value's string form with decimal.TryParse, using the current culture. A
        /// null obj parses the default's own text, which gives back the default. On a failed parse,
        /// such as DBNull whose text is empty, TryParse writes 0 into returnvalue, so the result is
        /// 0 and not defaultvalue. Every caller in this code passes 0, so the two agree there.
        /// </summary>
        public static decimal ParseDecimal(object obj, decimal defaultvalue)
        {
            decimal returnvalue = defaultvalue;
            decimal.TryParse((obj != null) ? obj.ToString() : defaultvalue.ToString(), out returnvalue);
            return returnvalue;
        }

        /// <summary>
        /// Builds a one-row table named TableInfo with company phone, tax code, name, address, bank
        /// account and tax office. Each value is set as the column's DefaultValue, so NewRow fills
        /// the single row with the settings as they are when this runs.
        /// </summary>
        private DataTable CreateTableInfo()
        {
            DataTable dtInfo = new DataTable();
            dtInfo.TableName = "TableInfo";
            DataColumn dc1 = new DataColumn("M_PHONE", typeof(string)); dc1.DefaultValue = JalroTra.Sys.Option.M_PHONE; dtInfo.Columns.Add(dc1);
            DataColumn dc2 = new DataColumn("M_MST", typeof(string)); dc2.DefaultValue = JalroTra.Sys.Option.M_MA_THUE; dtInfo.Columns.Add(dc2);
            DataColumn dc3 = new DataColumn("M_Ten_CTY", typeof(string)); dc3.DefaultValue = JalroTra.Sys.Var.M_TEN_CTY; dtInfo.Columns.Add(dc3);
            DataColumn dc4 = new DataColumn("M_DIA_CHI", typeof(string)); dc4.DefaultValue = JalroTra.Sys.Var.M_DIA_CHI; dtInfo.Columns.Add(dc4);
            DataColumn dc5 = new DataColumn("M_TK_NH", typeof(string)); dc5.DefaultValue = JalroTra.Sys.Option.M_TK_NH; dtInfo.Columns.Add(dc5);
            DataColumn dc6 = new DataColumn("M_CUC_THUE", typeof(string)); dc6.DefaultValue = JalroTra.Sys.Option.M_CUC_THUE; dtInfo.Columns.Add(dc6);
            DataRow dr = dtInfo.NewRow();
            dtInfo.Rows.Add(dr);
            return dtInfo;
        }

        /// <summary>
        /// Builds a one-row table with one string column per character of ma_so_thue, named m1, m2
        /// and so on, holding that character as its default. It then pads with empty columns up to
        /// m14. Example: a 10-character code gives m1..m10 with its characters and m11..m14 with
        /// "". A code longer than 14 characters gets one column per character and no padding. A
        /// null ma_so_thue throws at Length.
        /// </summary>
        public static DataTable CreateTableMST(string ma_so_thue, string tablename)
        {
            DataTable dtMST = new DataTable();
            dtMST.TableName = tablename;
            int arrayLength = ma_so_thue.Length;
            int i = -1;
            DataColumn dc = null;
            for (i = 0; i < arrayLength; i = ++i)
            {
                dc = new DataColumn("m" + (i + 1).ToString(), typeof(string));
                dc.DefaultValue = ma_so_thue.Substring(i, 1);
                dtMST.Columns.Add(dc);
            }

            // After the first loop, i equals the code length, which is the zero-based index of the
            // next column to add.
            while (i < 14)
            {
                dc = new DataColumn("m" + (i + 1).ToString(), typeof(string));
                dc.DefaultValue = "";
                dtMST.Columns.Add(dc);
                i = ++i;
            }
            DataRow dr = dtMST.NewRow();
            dtMST.Rows.Add(dr);
            return dtMST;
        }

        /// <summary>
        /// Refreshes grid layout and UI flags in a fixed order: currency-driven columns first, then
        /// the manual-amount and px_gia_dd flags, then the transaction-type handling from the
        /// master's ma_gd_hd. The checkbox states are copied to their flags last. Reading
        /// IsChecked.Value requires both checkboxes to hold true or false, not null.
        /// </summary>
        private void IsVisibilityFieldsXamDataGrid(string ma_nt)
        {
            IsVisibilityFieldsXamDataGridByMa_NT(ma_nt); //Mã nguyên tệ
            IsVisibilityFieldsXamDataGridBySua_Tien(); //Có nhập
            IsVisibilityFieldsXamDataGridByPx_gia_dd();
            Ma_gd_hd_Changed(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_gd_hd"].ToString().Trim(), ma_nt);
            IsCheckedSua_Thue.Value = ChkSua_thue.IsChecked.Value;
            IsCheckedSua_tkthue.Value = ChkSua_tkthue.IsChecked.Value;
            if (StartUp.M_AR_CK == 0)
                ChkTinh_ck.IsEnabled = false;
        }

        private void IsVisibilityFieldsXamDataGridByPx_gia_dd()
        {
            // The flag is true only when the master px_gia_dd, trimmed, is exactly "1".
            IsCheckedPx_gia_dd.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["px_gia_dd"].ToString().Trim() == "1";
        }

        /// <summary>
        /// LastFC holds the currency last applied. A call with the same ma_nt returns at once,
        /// which also skips UpdateMa_nt0, binding_ma_nt1 and ChangeLanguage at the end.
        /// </summary>
        public void IsVisibilityFieldsXamDataGridByMa_NT(string ma_nt)
        {
            if (LastFC == ma_nt)
                return;
            LastFC = ma_nt;
            UpdateVisibilityByMa_gd(GrdLayoutInv.txtMa_gd_hd.Text.Trim(), ma_nt);
            FieldCollection gr = GrdCt.FieldLayouts[0].Fields;
            FieldCollection gr_tt = GrdTT.FieldLayouts[0].Fields;
            FieldCollection gr_ctgopvt = grdctGopVt.GrdCt.FieldLayouts[0].Fields;
            // When the voucher currency is the base currency M_MA_NT0, the separate local-currency
            // columns (ck, gia2, tien2 and the summary totals) are collapsed and their
            // CellMaxWidth set to 0. Otherwise they are shown with CellMaxWidth reset to the
            // field's Width.
            if (ma_nt == JalroTra.Sys.Option.M_MA_NT0)
            {
                gr["ck"].Visibility = System.Windows.Visibility.Collapsed;
                gr["gia2"].Visibility = System.Windows.Visibility.Collapsed;
                gr["tien2"].Visibility = System.Windows.Visibility.Collapsed;
                gr["ck"].Settings.CellMaxWidth = 0.0;
                gr["gia2"].Settings.CellMaxWidth = 0.0;
                gr["tien2"].Settings.CellMaxWidth = 0.0;
                // The summary grid is changed only while its tab is visible. A hidden tab keeps
                // whatever column state it had.
                if (tabItemTT.Visibility == Visibility.Visible)
                {
                    gr_tt["t_tien2"].Visibility = System.Windows.Visibility.Collapsed;
                    gr_tt["t_tien2"].Settings.CellMaxWidth = 0.0;
                    gr_tt["t_ck"].Visibility = System.Windows.Visibility.Collapsed;
                    gr_tt["t_ck"].Settings.CellMaxWidth = 0.0;
                    gr_tt["t_tien_sau_ck"].Visibility = System.Windows.Visibility.Collapsed;
                    gr_tt["t_tien_sau_ck"].Settings.CellMaxWidth = 0.0;
                    gr_tt["t_thue"].Visibility = System.Windows.Visibility.Collapsed;
                    gr_tt["t_thue"].Settings.CellMaxWidth = 0.0;
                    gr_tt["t_tien_km"].Visibility = System.Windows.Visibility.Collapsed;
                    gr_tt["t_tien_km"].Settings.CellMaxWidth = 0.0;
                    gr_tt["tien_tc"].Visibility = System.Windows.Visibility.Collapsed;
                    gr_tt["tien_tc"].Settings.CellMaxWidth = 0.0;
                    gr_tt["t_tt_km"].Visibility = System.Windows.Visibility.Collapsed;
                    gr_tt["t_tt_km"].Settings.CellMaxWidth = 0.0;
                    gr_tt["t_thue_km"].Visibility = System.Windows.Visibility.Collapsed;
                    gr_tt["t_thue_km"].Settings.CellMaxWidth = 0.0;
                    gr_tt["t_tt"].Visibility = System.Windows.Visibility.Collapsed;
                    gr_tt["t_tt"].Settings.CellMaxWidth = 0.0;
                }
                gr_ctgopvt["gia2"].Visibility = System.Windows.Visibility.Collapsed;
                gr_ctgopvt["tien2"].Visibility = System.Windows.Visibility.Collapsed;
                gr_ctgopvt["ck"].Visibility = System.Windows.Visibility.Collapsed;
                gr_ctgopvt["gia2"].Settings.CellMaxWidth = 0;
                gr_ctgopvt["tien2"].Settings.CellMaxWidth = 0;
                gr_ctgopvt["ck"].Settings.CellMaxWidth = 0;
                FieldCollection gr_ctThongKe = grdctThongKe.GrdCt.FieldLayouts[0].Fields;
                gr_ctThongKe["gia2"].Visibility = System.Windows.Visibility.Collapsed;
                gr_ctThongKe["tien2"].Visibility = System.Windows.Visibility.Collapsed;
                gr_ctThongKe["gia2"].Settings.CellMaxWidth = 0;
                gr_ctThongKe["tien2"].Settings.CellMaxWidth = 0;
            }
            else
            {
                gr["gia2"].Visibility = System.Windows.Visibility.Visible;
                gr["tien2"].Visibility = System.Windows.Visibility.Visible;
                gr["gia2"].Settings.CellMaxWidth = gr["gia2"].Width.Value.Value;
                gr["tien2"].Settings.CellMaxWidth = gr["tien2"].Width.Value.Value;

                if (tabItemTT.Visibility == Visibility.Visible)
                {
                    gr_tt["t_tien2"].Visibility = System.Windows.Visibility.Visible;
                    gr_tt["t_tien2"].Settings.CellMaxWidth = gr_tt["t_tien2"].Width.Value.Value;
                    gr_tt["t_thue"].Visibility = System.Windows.Visibility.Visible;
                    gr_tt["t_thue"].Settings.CellMaxWidth = gr_tt["t_thue"].Width.Value.Value;
                    gr_tt["t_tien_km"].Visibility = System.Windows.Visibility.Visible;
                    gr_tt["t_tien_km"].Settings.CellMaxWidth = gr_tt["t_tien_km"].Width.Value.Value;
                    gr_tt["tien_tc"].Visibility = System.Windows.Visibility.Visible;
                    gr_tt["tien_tc"].Settings.CellMaxWidth = gr_tt["tien_tc"].Width.Value.Value;
                    gr_tt["t_tt_km"].Visibility = System.Windows.Visibility.Visible;
                    gr_tt["t_tt_km"].Settings.CellMaxWidth = gr_tt["t_tt_km"].Width.Value.Value;
                    gr_tt["t_thue_km"].Visibility = System.Windows.Visibility.Visible;
                    gr_tt["t_thue_km"].Settings.CellMaxWidth = gr_tt["t_thue_km"].Width.Value.Value;
                    gr_tt["t_tt"].Visibility = System.Windows.Visibility.Visible;
                    gr_tt["t_tt"].Settings.CellMaxWidth = gr_tt["t_tt"].Width.Value.Value;
                    // Discount columns are shown only when M_AR_CK is nonzero. With M_AR_CK 0 and
                    // a foreign currency they are not reset here and keep their previous state.
                    if (StartUp.M_AR_CK != 0)
                    {
                        gr_tt["t_ck"].Visibility = System.Windows.Visibility.Visible;
                        gr_tt["t_ck"].Settings.CellMaxWidth = gr_tt["t_ck"].Width.Value.Value;
                        gr_tt["t_tien_sau_ck"].Visibility = System.Windows.Visibility.Visible;
                        gr_tt["t_tien_sau_ck"].Settings.CellMaxWidth = gr_tt["t_tien_sau_ck"].Width.Value.Value;
                    }
                }
                if (StartUp.M_AR_CK != 0)
                {
                    gr["ck"].Visibility = System.Windows.Visibility.Visible;
                    gr["ck"].Settings.CellMaxWidth = gr["ck"].Width.Value.Value;
                    gr_ctgopvt["ck"].Visibility = System.Windows.Visibility.Visible;
                    gr_ctgopvt["ck"].Settings.CellMaxWidth = gr_ctgopvt["ck"].Width.Value.Value;
                }
                gr_ctgopvt["gia2"].Visibility = System.Windows.Visibility.Visible;
                gr_ctgopvt["tien2"].Visibility = System.Windows.Visibility.Visible;
                gr_ctgopvt["gia2"].Settings.CellMaxWidth = gr_ctgopvt["gia2"].Width.Value.Value;
                gr_ctgopvt["tien2"].Settings.CellMaxWidth = gr_ctgopvt["tien2"].Width.Value.Value;
                FieldCollection gr_ctThongKe = grdctThongKe.GrdCt.FieldLayouts[0].Fields;
                gr_ctThongKe["gia2"].Visibility = System.Windows.Visibility.Visible;
                gr_ctThongKe["tien2"].Visibility = System.Windows.Visibility.Visible;
                gr_ctThongKe["gia2"].Settings.CellMaxWidth = gr_ctThongKe["gia2"].Width.Value.Value;
                gr_ctThongKe["tien2"].Settings.CellMaxWidth = gr_ctThongKe["tien2"].Width.Value.Value;
            }
            // With multi-tax on, the local tax column follows the same base-currency rule as the
            // amounts. With it off, all per-line tax columns in both detail grids are set to
            // Hidden whatever the currency.
            if (StartUp.M_MUTI_TAX_HDDT == "1")
            {
                if (ma_nt == JalroTra.Sys.Option.M_MA_NT0)
                {
                    gr["thue"].Visibility = System.Windows.Visibility.Collapsed;
                    gr["thue"].Settings.CellMaxWidth = 0.0;
                    gr_ctgopvt["thue"].Visibility = System.Windows.Visibility.Collapsed;
                    gr_ctgopvt["thue"].Settings.CellMaxWidth = 0.0;
                }
                else
                {
                    gr["thue"].Visibility = System.Windows.Visibility.Visible;
                    gr["thue"].Settings.CellMaxWidth = gr["thue"].Width.Value.Value;
                    gr_ctgopvt["thue"].Visibility = System.Windows.Visibility.Visible;
                    gr_ctgopvt["thue"].Settings.CellMaxWidth = gr_ctgopvt["thue"].Width.Value.Value;
                }
            }
            else
            {
                gr["ma_thue_i"].Visibility = System.Windows.Visibility.Hidden;
                gr["thue_suati"].Visibility = System.Windows.Visibility.Hidden;
                gr["thue_nt"].Visibility = System.Windows.Visibility.Hidden;
                gr["thue"].Visibility = System.Windows.Visibility.Hidden;
                gr["tk_thue_i"].Visibility = System.Windows.Visibility.Hidden;
                gr_ctgopvt["ma_thue_i"].Visibility = System.Windows.Visibility.Hidden;
                gr_ctgopvt["thue_suati"].Visibility = System.Windows.Visibility.Hidden;
                gr_ctgopvt["thue_nt"].Visibility = System.Windows.Visibility.Hidden;
                gr_ctgopvt["thue"].Visibility = System.Windows.Visibility.Hidden;
            }
            // binding_ma_nt1 reads ma_nt from the master row, not the ma_nt argument.
            // ChangeLanguage runs last, after all visibility changes.
            UpdateMa_nt0();
            binding_ma_nt1(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim());
            base.ChangeLanguage();
        }
        private void IsVisibilityFieldsXamDataGridBySua_Tien()
        {
            IsCheckedSua_tien.Value = ChkSua_tien.IsChecked.Value;
        }

        /// <summary>
        /// Sets Voucher_Ma_nt1 from the base currency, the M_RELEASED_FC setting and the voucher
        /// currency. Base "VND" with the setting "1" gives true for any voucher currency. With
        /// another base currency and the setting "1", the flag is true only for a "VND" voucher, so
        /// base "USD" with voucher "VND" gives true and with "EUR" gives false. An empty or null
        /// ma_nt_ph skips that second test, which keeps Equals from being called on null.
        /// </summary>
        public void binding_ma_nt1(string ma_nt_ph)
        {
            if (string.IsNullOrEmpty(ma_nt_ph))
            {
                if (JalroTra.Sys.Option.M_MA_NT0.Equals("VND") && StartUp.M_RELEASED_FC.Equals("1"))
                    Voucher_Ma_nt1.Value = true;
                else
                    Voucher_Ma_nt1.Value = false;
            }
            else
            {
                if (JalroTra.Sys.Option.M_MA_NT0.Equals("VND") && StartUp.M_RELEASED_FC.Equals("1"))
                    Voucher_Ma_nt1.Value = true;
                else if (!JalroTra.Sys.Option.M_MA_NT0.Equals("VND") && StartUp.M_RELEASED_FC.Equals("1") && ma_nt_ph.Equals("VND"))
                    Voucher_Ma_nt1.Value = true;
                else
                    Voucher_Ma_nt1.Value = false;
            }
        }

        /// <summary>
        /// Fills the customer balance box from ArFuncLib.GetSdkh13 using the master's customer
        /// code, the ma_nx account and the voucher code.
        /// </summary>
        public void LoadDataDu13()
        {
            GrdLayoutInv.txtSoDuKH.Value = ArFuncLib.GetSdkh13(StartupBase.SysObj, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh"].ToString(), StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nx"].ToString(), StartUpTrans.Ma_ct);
        }

        /// <summary>
        /// Returns 1 only when the value's trimmed text is "1"; null and any other value give 0.
        /// </summary>
        public int GetSd_hddt_yn(object is_hddt)
        {
            if (is_hddt == null) return 0;
            if (is_hddt.ToString().Trim() == "1") return 1; else return 0;
        }

		/// <summary>
		/// Nothing runs in Delete or View mode. Ty_Gia_ValueChange records whether the rate box
		/// differs from its previous value. Local amounts are rebuilt only when the rate is
		/// nonzero, and only when amounts are not entered by hand (sua_tien 0) or the currency has
		/// just changed.
		/// </summary>
		public void Ty_gia_ValueChanged(bool IsMa_ntChanged)
        {
            if (currActionTask == ActionTask.Delete || currActionTask == ActionTask.View) return;
            System.Data.DataRowView drvMaster = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            Ty_Gia_ValueChange.Value = gbInv.txtTy_gia.OldValue != Convert.ToDecimal(gbInv.txtTy_gia.Value);
            decimal _ty_gia = JalroTra.Sys.Data.ToDec(drvMaster["ty_gia"]);
            int _sua_tien = ParseInt(drvMaster["sua_tien"], 0);
            decimal ty_le = JalroTra.Sys.Data.ToDec(drvMaster["thue_suat"]);
            if (_ty_gia != 0)
            {
                if (_sua_tien == 0 || IsMa_ntChanged)
                {//Khong nhap tay  thi lai tinh dua tren fc * Ty_gia
                    // Each pair converts foreign into local. Prices (gia2, gia) use the price
                    // rounding and amounts use the amount rounding.
                    UpdateTotal("ck", "ck_nt", false);
                    UpdateTotal("gia2", "gia_nt2", true);
                    UpdateTotal("tien2", "tien_nt2", false);
                    UpdateTotal("gia", "gia_nt", true);
                    UpdateTotal("tien", "tien_nt", false);

                    ChkTinh_ck_Click(null, null); //Phải luôn đồng bộ tiền trước và sau CK

                    // t_thue_km is tax on the free-of-charge total at the master rate, rounded
                    // with M_ROUND. Example: t_tien_km 200000 with thue_suat 10 gives 20000. It is
                    // written only when M_THUE_KM_CK is 1, so otherwise the earlier value stays.
                    decimal t_tien_km = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien2", 1);  //Cộng FOC
                    drvMaster["t_tien_km"] = t_tien_km;
                    if (StartUp.M_THUE_KM_CK == 1)
                        drvMaster["t_thue_km"] = LorlaNor.SysFunc.Round((t_tien_km * ty_le) / 100, StartUpTrans.M_ROUND);
                    drvMaster["t_tien2"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien2", 0);  //Cộng thuong mai và FOC
                    drvMaster["t_tien"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien", -1);
                    drvMaster["t_ck"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "ck", 0);
                }
            }
        }

		/// <summary>
		/// Converts one foreign column to its local column on every row in the detail DefaultView,
		/// so rows filtered out of the view are not changed. In the base currency the foreign value
		/// is copied as is. Otherwise local = round(foreign * ty_gia); for example, 12.5 at rate
		/// 24000 gives 300000. A result of 0 is not written, so the row keeps its old local value.
		/// </summary>
		private void UpdateTotal(string columnname, string columnname_nt, bool isPrice)
        {
            DataRowView drvMaster = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
			decimal ty_gia = JalroTra.Sys.Data.ToDec(drvMaster["ty_gia"]);
            for (int i = 0; i < StartUpTrans.DsTrans.Tables[1].DefaultView.Count; i++)
            {
                DataRowView dr = StartUpTrans.DsTrans.Tables[1].DefaultView[i];
                decimal _fc = JalroTra.Sys.Data.ToDec(dr[columnname_nt]);
                if (drvMaster["ma_nt"].ToString().Trim().Equals(JalroTra.Sys.Option.M_MA_NT0.Trim()))
					dr[columnname] = _fc;
                else
                {
                    decimal _lc = LorlaNor.SysFunc.Round(_fc * ty_gia, isPrice ? StartUpTrans.M_ROUND_GIA : StartUpTrans.M_ROUND);
                    if (_lc != 0) dr[columnname] = _lc;
                }
            }
        }



		/// <summary>
		/// In edit mode, leaving the tax account box after a lookup copies the lookup row's tk_cn
		/// into the master's tk_thue_co_cn. An empty box or no selected lookup row changes nothing.
		/// Trimming the text is queued at Background priority so it runs after this preview focus
		/// event has finished, not inside it.
		/// </summary>
		private void txtTk_thue_co_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (IsInEditMode.Value)
            {
				if (txtTk_thue_co.RowResult == null || string.IsNullOrEmpty(txtTk_thue_co.Text.Trim())) return;
                {
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tk_thue_co_cn"] = txtTk_thue_co.RowResult["tk_cn"];
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
						txtTk_thue_co.Text = txtTk_thue_co.Text.Trim();
                    }), DispatcherPriority.Background);
                }
            }
        }

		/// <summary>
		/// Outside edit mode the click is ignored. Recalculation happens only when the box ends up
		/// unchecked and the sender's type name is "CheckBox". Foreign amounts are rebuilt first,
		/// because Ty_gia_ValueChanged converts them to local. The flag is refreshed in every
		/// edit-mode case.
		/// </summary>
		private void ChkSua_tien_Click(object sender, RoutedEventArgs e)
        {
            if (!IsEditMode) return;
            if (ChkSua_tien.IsChecked == false && sender.GetType().Name.Equals("CheckBox"))
            {
                UpdateTotalChkSua_tien();
                Ty_gia_ValueChanged(false);
            }
            IsVisibilityFieldsXamDataGridBySua_Tien();
        }

        /// <summary>
        /// Rebuilds foreign line amounts from quantity times foreign price, skipping any row where
        /// either is 0. When tl_ck is nonzero it also recomputes the discount. Example: quantity 3
        /// at 12.50 gives tien_nt2 37.50; tl_ck 10 gives ck_nt 3.75; at rate 24000, ck is 90000. A
        /// local discount of 0 is not written.
        /// </summary>
        private void UpdateTotalChkSua_tien()
        {
            DataRowView drvMaster = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            int count = StartUpTrans.DsTrans.Tables[1].DefaultView.Count;
            decimal _so_luong, _gia2_nt, _tien_nt;
            if (count > 0)
            {
                decimal _ty_gia = JalroTra.Sys.Data.ToDec(drvMaster["ty_gia"]);
                for (int i = 0; i < count; i++)
                {
                    _so_luong = JalroTra.Sys.Data.ToDec(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["so_luong"]);
                    _gia2_nt = JalroTra.Sys.Data.ToDec(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["gia_nt2"]);
                    if (_so_luong != 0)
                    {
                        if (_gia2_nt != 0)
                        {
                            {
                                _tien_nt = LorlaNor.SysFunc.Round(_so_luong * _gia2_nt, StartUpTrans.M_ROUND_NT);
                                StartUpTrans.DsTrans.Tables[1].DefaultView[i]["tien_nt2"] = _tien_nt;
                                decimal _tl_ck = JalroTra.Sys.Data.ToDec(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["tl_ck"]);
                                if (_tl_ck != 0)
                                {
                                    decimal _ck_nt = LorlaNor.SysFunc.Round(_tien_nt * _tl_ck / 100, StartUpTrans.M_ROUND_NT);
                                    StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ck_nt"] = _ck_nt;
                                    decimal _ck = LorlaNor.SysFunc.Round(_ck_nt * _ty_gia, StartUpTrans.M_ROUND);
                                    if (_ck != 0)
                                        StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ck"] = _ck;
                                }
                            }
                        }
                    }
                }
                // Master totals are summed over all detail rows. With no detail rows the block is
                // skipped and the master totals keep their earlier values.
                drvMaster["t_tien_nt2"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien_nt2", 0);
                drvMaster["t_ck_nt"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "ck_nt", 0);
                drvMaster["t_ck"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "ck", 0);
            }
        }

		/// <summary>
		/// kind 1 returns the rate unchanged. Otherwise it returns the inverse rate, rounded to
		/// M_ROUND_TY_GIA decimals with midpoints away from zero. Example: 4 with 2 decimals gives
		/// 0.25, and 3 gives 0.33. The values 0 and 1 are returned as they are, which avoids
		/// dividing by zero and keeps 1 as its own inverse.
		/// </summary>
		public static decimal GetRate(decimal value, int kind)
        {
            if (kind == 1) return value;
            if (value == 0 || value == 1) return value;

            object cDetect = JalroTra.Sys.Var["M_ROUND_TY_GIA"];
            int M_ROUND_TY_GIA = Convert.ToInt16(JalroTra.Sys.Var["M_ROUND_TY_GIA"]);
            decimal result = Math.Round(1 / value, M_ROUND_TY_GIA, System.MidpointRounding.AwayFromZero);
            return result;
        }

    }
}
