/*
 * Keeps the header totals and customer tax details of this voucher form in line with its detail
 * rows, using the shared StartUp.DsTrans set (Tables[0] holds the header and Tables[1] the detail
 * lines). UpdateTotalHT sums detail amounts and taxes into the header total boxes. The check-box
 * handlers recompute line amounts or line taxes before calling it again. The tax-customer methods
 * copy values between three groups of header columns: the catalog copies (suffix _dmkh), the tax
 * copies (ten_kh_thue, dia_chi, ma_so_thue) and the displayed copies (suffix _ph, ten_kh,
 * ten_kh2). Other handlers cover invoice allocation, clickable linked-document numbers cached in
 * tbltt, Ctrl+arrow row moves and multi-row delete or copy, most of them keyed to the record at
 * iRow or DefaultView[0].
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Arttpb;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using JalroTra;
using Smdmdoc;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.SMFormMstInfo;
using SmVoucherLib;
using Sql = JalroTra.Sql;
using PbInfo = ARCTHD4.PbInfo;

namespace ARCTHD5
{
    /// <summary>
    /// Interaction logic for FrmArcthd5.xaml
    /// </summary>
    public partial class FrmArcthd5 : SmVoucherLib.FormTrans
    {
        #region HOTRO

        /// <summary>
        /// Recomputes the header amount, tax and grand-total boxes from the detail rows whose
        /// stt_rec matches the first header row in the view. It returns at once while a new voucher
        /// is being added. For example, lines of 100, 30 (ma_loai "90") and 20 in tien_nt2 give 100
        /// − 30 + 20 = 90, and with 9 of tax in thue_nt the total is 99.
        /// </summary>
        private void UpdateTotalHT()
        {
            try
            {
                if (currActionTask == SmDefine.ActionTask.Add)
                    return;
                // Commits detail-row edits first, which drops deleted rows from the table. Reading
                // a field of a row still in the Deleted state throws, so without this step the
                // sums below could fail.
                StartUp.DsTrans.Tables[1].AcceptChanges();
                decimal totalTien_nt = 0;
                // A null tien_nt2 counts as 0 through ParseDecimal, and lines whose trimmed
                // ma_loai is "90" are subtracted instead of added.
                totalTien_nt = StartUp.DsTrans.Tables[1].AsEnumerable().Where(b => b.Field<string>("stt_rec") == StartUp.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).Sum(x =>
                {
                    decimal tien2 = ParseDecimal(x.Field<decimal?>("tien_nt2"), 0);
                    string maloai = x["ma_loai"].ToString().Trim();
                    if (maloai == "90") return -tien2;
                    return tien2;
                });

                txtt_tien.Value = totalTien_nt;
                txtt_tien_nt.Value = totalTien_nt;

                decimal tempThue_nt = 0;

                // Null thue_nt values are skipped by the nullable Sum. The result goes through
                // text into tempThue_nt, which stays 0 if that parse fails.
                var temp = (StartUp.DsTrans.Tables[1].AsEnumerable().Where(b => b.Field<string>("stt_rec") == StartUp.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).Sum (x => x.Field<decimal? >("thue_nt")));
                if (temp != null)
                    decimal.TryParse(temp.ToString(), out tempThue_nt);

                // Both tax boxes get the foreign-currency tax first. They stay equal when the
                // voucher currency is the base currency; otherwise the branch below overwrites the
                // base-currency box.
                txtT_thue_nt.Value = txtT_thue.Value = tempThue_nt;
                txtT_tt.Value = totalTien_nt + tempThue_nt;
                txtT_tt_nt.Value = totalTien_nt + tempThue_nt;
                // This branch runs only when the voucher currency differs from the base currency
                // M_ma_nt0. The base-currency boxes then come from the tien2 and thue columns
                // instead of the _nt columns.
                if (!txtMa_nt.Text.Trim().Equals(StartUp.M_ma_nt0.Trim()))
                {
                    decimal tempThue = 0;
                    temp = (StartUp.DsTrans.Tables[1].AsEnumerable().Where(b => b.Field<string>("stt_rec") == StartUp.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).Sum (x => x.Field<decimal? >("thue")));
                    if (temp != null)
                        decimal.TryParse(temp.ToString(), out tempThue);

                    txtT_thue.Value = tempThue;

                    decimal totalTien = 0;
                    totalTien = StartUp.DsTrans.Tables[1].AsEnumerable().Where(b => b.Field<string>("stt_rec") == StartUp.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).Sum(x =>
                    {
                        decimal tien2 = ParseDecimal(x.Field<decimal?>("tien2"), 0);
                        string maloai = x["ma_loai"].ToString().Trim();
                        if (maloai == "90") return -tien2;
                        return tien2;
                    });

                    // Re-reads the base tax from the box just set, so the grand total uses the
                    // value the box actually holds.
                    tempThue = txtT_thue.Value != DBNull.Value ? Convert.ToDecimal(txtT_thue.nValue) : 0;

                    txtt_tien.Value = totalTien;
                    txtT_tt.Value = totalTien + tempThue;
                }
                else
                {
                    txtt_tien_nt.Value = totalTien_nt;
                    txtT_tt_nt.Value = totalTien_nt + tempThue_nt;
                }
            }
            catch (Exception ex)
            {
                // Any failure is only logged, so the boxes may be left partly updated.
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Derives header tax from the header amount and rate: tax = amount × thue_suat / 100. The
        /// foreign-currency amount is rounded to M_ROUND_NT and the base amount to M_ROUND, e.g.
        /// 1,000,000 at rate 10 gives 100,000. Values are read from DefaultView[0] but written to
        /// Rows[iRow], so both must point at the same record. Nothing is written unless sua_thue
        /// parses to 0, and a missing or unparsable sua_thue also gives 0.
        /// </summary>
        private void UpdateTongThue()
        {
            decimal thueSuat =
                ParseDecimal(StartUp.DsTrans.Tables[0].DefaultView[0]["thue_suat"], 0);

            int suathue = ParseInt(StartUp.DsTrans.Tables[0].DefaultView[0]["sua_thue"], 0);
            decimal thue_nt = 0, t_thue = 0;
            decimal tien_nt = ParseDecimal(StartUp.DsTrans.Tables[0].DefaultView[0]["t_tien_nt2"], 0),
                tien = ParseDecimal(StartUp.DsTrans.Tables[0].DefaultView[0]["t_tien2"], 0);
            thue_nt = SysFunc.Round(tien_nt * thueSuat / 100, StartUp.M_ROUND_NT);
            t_thue = SysFunc.Round(tien * thueSuat / 100, StartUp.M_ROUND);
            if (suathue == 0)
            {
                StartUp.DsTrans.Tables[0].Rows[iRow]["t_thue_nt"] = thue_nt;
                StartUp.DsTrans.Tables[0].Rows[iRow]["t_thue"] = t_thue;
            }
        }

        /// <summary>
        /// Returns defaultvalue only when obj is null. For text that does not parse, such as DBNull
        /// or "abc", int.TryParse sets the result to 0, whatever the default is.
        /// </summary>
        public int ParseInt(object obj, int defaultvalue)
        {
            int temp = defaultvalue;
            int.TryParse(obj != null ? obj.ToString() : defaultvalue.ToString(), out temp);
            return temp;
        }

        /// <summary>
        /// Raises the flag that lets the tax offset account be edited and moves focus into that
        /// box. txtTk_du_voi_Tk_thue_PreviewGotFocus checks this flag.
        /// </summary>
        private void Chksua_tk_thue_Checked(object sender, RoutedEventArgs e)
        {
            IsCheckedSua_HT_Thue.Value = true;
            txtTk_du_voi_Tk_thue.IsFocus = true;
        }

        /// <summary>
        /// Outside edit mode only the handler returns; in edit mode it clears the flag and
        /// recomputes tax for every detail line in the view before refreshing the header totals.
        /// </summary>
        private void Chksua_tk_thue_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!IsEditMode) return;
            IsCheckedSua_HT_Thue.Value = false;
            for (int i = 0; i < StartUp.DsTrans.Tables[1].DefaultView.Count; i++)
            {
                DataRowView dr = StartUp.DsTrans.Tables[1].DefaultView[i];
                // Skips the line when there is no exchange rate or the line's tien_nt2 is blank.
                if (txtTy_gia.Value != null && !string.IsNullOrEmpty(dr["tien_nt2"].ToString()))
                {
                    decimal tien_nt, ty_gia, tien, thue, thue_nt, thue_suat;
                    tien = thue = thue_nt = 0;
                    tien_nt = ParseDecimal(dr["tien_nt2"].ToString(), 0);
                    ty_gia = txtTy_gia.nValue;
                    thue_suat = ParseDecimal(dr["thue_suati"].ToString(), 0);
                    // The base amount and base tax are rebuilt from the rate only when manual
                    // amount editing is off or the voucher is in base currency. For example, 100 ×
                    // rate 23,000 gives tien2 = 2,300,000, and thue is then taken from TinhThue at
                    // the line's thue_suati.
                    if (!Chksua_tien.IsChecked.Value || txtMa_nt.Text.Trim().Equals(StartUp.M_ma_nt0.Trim()))
                    {
                        tien = SysFunc.Round(ty_gia * tien_nt, StartUp.M_ROUND);
                        // A product of zero or less leaves the old tien2 in place, while thue is
                        // still computed from that product.
                        if (tien > 0)
                        {
                            dr["tien2"] = tien;
                        }
                        thue = TinhThue(tien, thue_suat);
                        dr["thue"] = SysFunc.Round(thue, StartUp.M_ROUND);
                    }
                    thue_nt = TinhThue(tien_nt, thue_suat);

                    // Foreign tax uses base-currency rounding when the currency text equals
                    // M_ma_nt0; otherwise it uses M_ROUND_NT.
                    if (txtMa_nt.Text == StartUp.M_ma_nt0)
                        thue_nt = SysFunc.Round(thue_nt, StartUp.M_ROUND);
                    else
                        thue_nt = SysFunc.Round(thue_nt, StartUp.M_ROUND_NT);
                    dr["thue_nt"] = thue_nt;

                }
            }
            UpdateTotalHT();
        }

        private void Chksua_tien_Checked(object sender, RoutedEventArgs e)
        {
            IsCheckedSua_tien.Value = true;
        }

        /// <summary>
        /// In edit mode it clears the manual-amount flag. It recomputes line amounts and the rate
        /// only when the box is now unchecked and the event came from a control whose type name is
        /// exactly "CheckBox".
        /// </summary>
        private void Chksua_tien_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!IsEditMode) return;
            IsCheckedSua_tien.Value = false;
            if (this.Chksua_tien.IsChecked == false && sender.GetType().Name.Equals("CheckBox"))
            {
                UpdateTotalChkSua_tien();
                CalculateTyGia();
            }
        }

        /// <summary>
        /// Rebuilds each line's tien_nt2 as so_luong × gia_nt, rounded to M_ROUND_NT, e.g. 3 ×
        /// 12.50 = 37.50. Lines where either value is 0 keep their current amount. Header totals
        /// are refreshed only when the view has at least one line.
        /// </summary>
        private void UpdateTotalChkSua_tien()
        {
            int n = StartUp.DsTrans.Tables[1].DefaultView.Count;
            if (n > 0)
            {
                decimal soluong, gia_nt, ty_gia;
                decimal tien2;
                ty_gia = ParseDecimal(StartUp.DsTrans.Tables[0].DefaultView[0]["ty_gia"], 0);
                for (int i = 0; i < n; i++)
                {
                    soluong = ParseDecimal(StartUp.DsTrans.Tables[1].DefaultView[i]["so_luong"], 0);
                    gia_nt = ParseDecimal(StartUp.DsTrans.Tables[1].DefaultView[i]["gia_nt"], 0);
                    if (soluong != 0)
                    {
                        if (gia_nt != 0)
                        {
                            tien2 = SysFunc.Round(soluong * gia_nt, StartUp.M_ROUND_NT);
                            StartUp.DsTrans.Tables[1].DefaultView[i]["tien_nt2"] = tien2;
                        }
                    }
                }
                UpdateTotalHT();
            }
        }

        #endregion

        #region Translate

        /// <summary>
        /// Forwards text lookup to StartUp so the form uses the same translation source as the rest
        /// of the program.
        /// </summary>
        public override string GetLanguageString(string code, string language)
        {
            return StartUp.GetLanguageString(code, language);
        }

        #endregion

        /// <summary>
        /// After edit mode ends with a header row present, LoadDataDu13 runs for every exit except
        /// btnSave. Voucher_Ma_nt0 then gets the currency code as its text, and its Value is true
        /// only when that code equals M_ma_nt0.
        /// </summary>
        private void FormMain_EditModeEnded(object sender, string menuItemName, RoutedEventArgs e)
        {
            if (StartUp.DsTrans.Tables[0].DefaultView.Count > 0)
            {
                if (!menuItemName.Equals("btnSave"))
                    LoadDataDu13();
                Voucher_Ma_nt0.Text = StartUp.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                Voucher_Ma_nt0.Value = StartUp.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUp.M_ma_nt0);
            }
        }

        /// <summary>
        /// While the tax-account edit flag is off, entering this box makes a Return keystroke
        /// through Win32.SendKey, so the focus does not stay there for typing.
        /// </summary>
        private void txtTk_du_voi_Tk_thue_PreviewGotFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!IsCheckedSua_HT_Thue.Value)
                Win32.SendKey(ModifierKeys.None, Key.Return);
        }
        #region Custom sumdiv

        /// <summary>
        /// When editing a voucher whose grid holds exactly one line with an empty dien_giaii, that
        /// line takes the header dien_giai as soon as the grid gets keyboard focus.
        /// </summary>
        private void GrdCt_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (currActionTask == SmDefine.ActionTask.Edit)
            {
                if (StartUp.DsTrans.Tables[1].DefaultView.Count == 1
                    && StartUp.DsTrans.Tables[1].DefaultView[0]["dien_giaii"].ToString() == string.Empty)
                {
                    StartUp.DsTrans.Tables[1].DefaultView[0]["dien_giaii"] = StartUp.DsTrans.Tables[0].DefaultView[0].Row["dien_giai"];
                }
            }
        }
        #endregion

        #region Process 'Phân bổ cho hóa đơn'
        /// <summary>
        /// Allocation is refused while the voucher is being edited, and also when the record's
        /// status is not "2". Otherwise it runs the allocation routine for this stt_rec, with the
        /// voucher date as both ends of the period, and with the ';'-separated procedure names from
        /// CommandInfo["parameter"].
        /// </summary>
        private void btnPhanbo_Click(object sender, RoutedEventArgs e)
        {
            if (IsEditMode)
                ExMessageBox.Show(1140, "Phải lưu chứng từ rồi mới phân bổ cho các hóa đơn!",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
            else
                if (!StartUp.DsTrans.Tables[0].Rows[iRow]["status"].ToString().Equals("2"))
                ExMessageBox.Show(1145, "Phải ghi vào sổ cái rồi mới phân bổ cho hóa đơn!",
                    MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);
            else
            {
                string stt_rec = StartUp.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString();
                object ngayCT = StartUp.DsTrans.Tables[0].Rows[iRow]["ngay_ct"];
                PbInfo info = new PbInfo(ngayCT, ngayCT, "", "", JalroTra.StartupBase.SysObj.M_ma_dvcs);
                info.TitleView = "Phan bo";
                string[] arrPara = StartUp.CommandInfo["parameter"].ToString().Split(';');
                Arttpb.StartUp.Procedure = arrPara;
                new Arttpb.StartUp().Pb_tt(stt_rec, info);

                // Nếu có phân bổ, thì hiển thị lại [so_ct_tt] của hóa đơn
                Dispatcher.BeginInvoke
                    (new Action(
                () =>
                {
                    SqlCommand cmd =
                        new SqlCommand(
                            @"SELECT so_ct_tt FROM " + StartUp.DmctInfo["m_phdbf"] + " WHERE stt_rec = @stt_rec");
                    cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar, 50).Value = stt_rec;
                    DataSet ds = Sql.ExcuteReader(cmd);
                    if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                        lblSo_ct_tt.Text = ds.Tables[0].Rows[0][0].ToString();
                    else
                    {
                        lblSo_ct_tt.Text = "";
                    }
                }), DispatcherPriority.Background);
            }
        }
        #endregion

        #region Process PreviewLostFocus on 'txtma_bp'
        /// <summary>
        /// In edit mode, when M_BP_BH is "0", leaving the box only sends Return. Otherwise the
        /// department names are copied from the lookup's result row, or cleared when the lookup
        /// found nothing.
        /// </summary>
        private void txtma_bp_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (IsEditMode)
            {
                if (StartUp.M_BP_BH.Equals("0"))
                {
                    Win32.SendKey(ModifierKeys.None, Key.Return);
                }
                else
                {
                    if (txtma_bp.RowResult != null)
                    {
                        StartUp.DsTrans.Tables[0].DefaultView[0]["ten_bp"] = txtma_bp.RowResult["ten_bp"].ToString();
                        StartUp.DsTrans.Tables[0].DefaultView[0]["ten_bp2"] = txtma_bp.RowResult["ten_bp2"].ToString();
                    }
                    else
                    {
                        StartUp.DsTrans.Tables[0].DefaultView[0]["ten_bp"] = "";
                        StartUp.DsTrans.Tables[0].DefaultView[0]["ten_bp2"] = "";
                    }
                }
            }
        }
        #endregion

        #region Move up / down
        /// <summary>
        /// Only Ctrl with no other modifier moves the active grid line up or down, so
        /// Ctrl+Shift+arrow does nothing here. Outside edit mode all keys pass through.
        /// </summary>
        private void GrdCt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (IsInEditMode.Value == false) return;

            switch (e.Key)
            {
                case Key.Up:
                    if (Keyboard.Modifiers == ModifierKeys.Control)
                        MoveUp((DataRecord)GrdCt.ActiveRecord);
                    break;

                case Key.Down:
                    if (Keyboard.Modifiers == ModifierKeys.Control)
                        MoveDown((DataRecord)GrdCt.ActiveRecord);
                    break;
            }
        }
        #endregion
        #region So_ct_tt

        /// <summary>
        /// Turns the comma-separated numbers in the box into blue underlined text blocks, one per
        /// non-empty entry. Every entry except the last keeps a trailing comma, so "A01, A02" gives
        /// "A01," and "A02". It also clears the tbltt cache so the next click queries the links
        /// again. Nothing happens unless the panel exists and DrillDownType is "1".
        /// </summary>
        private void lblSo_ct_tt_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (pnlSo_ct_tt == null) return;
            if (BrowseHelper.DrillDownType != "1") return;

            pnlSo_ct_tt.Children.Clear();
            tbltt = null;

            TextBox lbl = sender as TextBox;
            if (lbl.Text.Trim() == "") return;

            string[] list = lbl.Text.Trim().Split(',');

            for (int i = 0; i < list.Length; i++)
            {
                string soct = list[i].Trim();
                if (soct == "") continue;

                if (i < list.Length - 1) soct += ",";

                TextBlock _lb = new TextBlock();
                _lb.Text = soct;
                _lb.Foreground = Brushes.Blue;
                _lb.Margin = new Thickness(0, 0, 5, 0);
                _lb.Cursor = Cursors.Hand;
                _lb.TextDecorations = TextDecorations.Underline;
                pnlSo_ct_tt.Children.Add(_lb);
            }
        }

        /// <summary>
        /// Loads the linked documents on first use and caches them in tbltt until
        /// lblSo_ct_tt_TextChanged resets it. The self-join returns the stt_rec, ma_ct and so_ct of
        /// each row b that the current record's rows a point to through stt_rec_tt.
        /// </summary>
        private DataTable TableTT
        {
            get
            {
                if (tbltt != null)
                    return tbltt;
                else
                {
                    string pl = @"SELECT b.stt_rec, b.ma_ct, b.so_ct FROM cttt20 a JOIN cttt20 b ON a.stt_rec_tt = b.stt_rec WHERE a.stt_rec = @stt_rec";
                    SqlCommand cmd = new SqlCommand(pl);
                    cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar, 50).Value = StartUp.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString();
                    tbltt = Sql.ExcuteReader(cmd).Tables[0];
                    return tbltt;
                }
            }
        }

        /// <summary>
        /// Strips the commas the link text carries and opens the first linked document whose
        /// trimmed so_ct matches it. A number with no match does nothing.
        /// </summary>
        private void pnlSo_ct_tt_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TextBlock lb = e.Source as TextBlock;

            string ctnumber = lb.Text.Trim(',');
            DataRow row = TableTT.Rows.Cast<DataRow>().FirstOrDefault(x => x["so_ct"].ToString().Trim() == ctnumber);
            if (row == null) return;

            string ctcode = row["ma_ct"].ToString();
            string sttrec = row["stt_rec"].ToString();

            SysFunc.EditVoucherFromBrowse(ctcode, sttrec, JalroTra.StartupBase.SysObj.M_ProcessName);
        }
        #endregion
        #region Thông tin khách hàng theo thuế
        /// <summary>
        /// Works only in edit mode. When the customer-info dialog closes with OK, the voucher is
        /// marked with sua_kh_thue = 1 and the tax name, address and tax code are shown in the _gc
        /// boxes.
        /// </summary>
        private void btnKH_Thue_Click(object sender, RoutedEventArgs e)
        {
            if (IsInEditMode.Value == true)
            {
                DataRowView dr = StartUp.DsTrans.Tables[0].DefaultView[0];

                FrmKHInfo frm = new FrmKHInfo();
                frm.ShowMode = 1;
                if (frm.ShowDialog() == true)
                {
                    dr["sua_kh_thue"] = 1;
                    txtTen_kh_gc.Text = dr["ten_kh_thue"].ToString().Trim();
                    txtDia_chi_gc.Text = dr["dia_chi"].ToString().Trim();
                    txtMa_so_thue_gc.Text = dr["ma_so_thue"].ToString().Trim();
                }
            }
        }

        /// <summary>
        /// Shows the header's tax name, address and tax code in the _gc boxes. btnCap_nhat_Click
        /// also calls it with null arguments.
        /// </summary>
        private void txtsua_kh_thue_Checked(object sender, RoutedEventArgs e)
        {

            DataRowView dr = StartUp.DsTrans.Tables[0].DefaultView[0];
            txtTen_kh_gc.Text = dr["ten_kh_thue"].ToString().Trim();
            txtDia_chi_gc.Text = dr["dia_chi"].ToString().Trim();
            txtMa_so_thue_gc.Text = dr["ma_so_thue"].ToString().Trim();


        }

        /// <summary>
        /// Blanks the three _gc boxes.
        /// </summary>
        private void txtsua_kh_thue_Unchecked(object sender, RoutedEventArgs e)
        {

            txtTen_kh_gc.Text = "";
            txtDia_chi_gc.Text = "";
            txtMa_so_thue_gc.Text = "";


        }
        #endregion

        #region Cập nhật thuế
        /// <summary>
        /// Works only outside edit mode. It reloads customer name, address and tax code from v_ph25
        /// into the catalog and displayed columns. The tax columns are overwritten only when
        /// sua_kh_thue is not "1". It then refreshes the _gc boxes and the displayed values, and
        /// last runs PostVATFromCust for this voucher type and record.
        /// </summary>
        private void btnCap_nhat_Click(object sender, RoutedEventArgs e)
        {
            if (IsInEditMode.Value == false)
            {
                DataRowView dr = StartUp.DsTrans.Tables[0].DefaultView[0];
                string sql = "SELECT * FROM v_ph25 WHERE stt_rec = @stt_rec";
                SqlCommand cmd = new SqlCommand(sql);
                cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar, 50).Value = dr["stt_rec"].ToString().Trim();
                DataSet tbl = Sql.ExcuteReader(cmd);
                if (tbl.Tables[0].Rows.Count > 0)
                {
                    DataRowView dr0 = tbl.Tables[0].DefaultView[0];
                    object obj;
                    dr["ten_kh"] = dr["ten_kh_dmkh"] = obj = dr0["ten_kh_dmkh"];
                    // ten_kh2 takes the catalog second name directly; ten_kh2_dmkh on the header
                    // is not updated here.
                    dr["ten_kh2"] = dr0["ten_kh2_dmkh"];
                    dr["dia_chi_ph"] = dr["dia_chi_dmkh"] = obj = dr0["dia_chi_dmkh"];
                    dr["ma_so_thue_ph"] = dr["ma_so_thue_dmkh"] = obj = dr0["ma_so_thue_dmkh"];
                    if (dr["sua_kh_thue"].ToString().Trim() != "1")
                    {
                        dr["ten_kh_thue"] = dr["ten_kh_dmkh"];
                        dr["dia_chi"] = dr["dia_chi_dmkh"];
                        dr["ma_so_thue"] = dr["ma_so_thue_dmkh"];
                    }
                }
                if (dr["sua_kh_thue"].ToString().Trim() == "1")
                    txtsua_kh_thue_Checked(null, null);
                else
                    txtsua_kh_thue_Unchecked(null, null);
                DisplayVATInfoInPh(StartUp.DsTrans.Tables[0].DefaultView[0]);

                sql = "EXEC PostVATFromCust @Ma_ct, @Stt_rec";
                cmd = new SqlCommand(sql);
                cmd.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = StartUp.Ma_ct;
                cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = dr["stt_rec"];
                Sql.ExcuteNonQuery(cmd);

            }
        }

        /// <summary>
        /// When sua_kh_thue is not "1", fills the displayed customer columns from the tax columns
        /// and falls back to the catalog columns for each tax field that is blank. For example, an
        /// empty ten_kh_thue makes ten_kh and ten_kh2 come from ten_kh_dmkh and ten_kh2_dmkh. With
        /// sua_kh_thue "1" the row is left unchanged.
        /// </summary>
        public static void DisplayVATInfoInPh(DataRowView r)
        {
            if (r["sua_kh_thue"].ToString().Trim() != "1")
            {
                r["ten_kh"] = r["ten_kh_thue"];
                r["ten_kh2"] = r["ten_kh_thue"];
                r["dia_chi_ph"] = r["dia_chi"];
                r["ma_so_thue_ph"] = r["ma_so_thue"];
                if (r["ten_kh_thue"].ToString().Trim() == "")
                {
                    r["ten_kh"] = r["ten_kh_dmkh"];
                    r["ten_kh2"] = r["ten_kh2_dmkh"];
                }
                if (r["dia_chi"].ToString().Trim() == "")
                    r["dia_chi_ph"] = r["dia_chi_dmkh"];
                if (r["ma_so_thue"].ToString().Trim() == "")
                    r["ma_so_thue_ph"] = r["ma_so_thue_dmkh"];
            }
        }
        /// <summary>
        /// Clears the manual tax-customer and no-post flags and the three tax fields. The displayed
        /// columns then show the catalog values again.
        /// </summary>
        private void CopyVATInfoInPh()
        {
            DataRowView dr = StartUp.DsTrans.Tables[0].DefaultView[0];
            dr["sua_kh_thue"] = 0;
            dr["khong_post_thue"] = 0;
            dr["ten_kh_thue"] = "";
            dr["dia_chi"] = "";
            dr["ma_so_thue"] = "";

            dr["ten_kh"] = dr["ten_kh_dmkh"];
            dr["ten_kh2"] = dr["ten_kh2_dmkh"];
            dr["dia_chi_ph"] = dr["dia_chi_dmkh"];
            dr["ma_so_thue_ph"] = dr["ma_so_thue_dmkh"];
        }

        /// <summary>
        /// Stores the chosen customer's trimmed name, second name, address and tax code in the
        /// header's catalog columns. With a non-null sender it also resets the tax fields through
        /// CopyVATInfoInPh; with null only the catalog copy changes.
        /// </summary>
        private void UpdateVATInfo(DataRow kh, object sender)
        {
            DataRowView r = StartUp.DsTrans.Tables[0].DefaultView[0];
            r["ten_kh_dmkh"] = kh["ten_kh"].ToString().Trim();
            r["ten_kh2_dmkh"] = kh["ten_kh2"].ToString().Trim();
            r["dia_chi_dmkh"] = kh["dia_chi"].ToString().Trim();

            r["ma_so_thue_dmkh"] = kh["ma_so_thue"].ToString().Trim();

            if (sender != null) CopyVATInfoInPh();
        }

        /// <summary>
        /// Fills each blank tax field from its catalog counterpart, so none of the three is left
        /// empty; fields that already hold text are kept.
        /// </summary>
        private void UpdateVAT2Post()
        {

            DataRowView r = StartUp.DsTrans.Tables[0].DefaultView[0];
            if (r["ten_kh_thue"].ToString().Trim() == "") r["ten_kh_thue"] = r["ten_kh_dmkh"].ToString();
            if (r["dia_chi"].ToString().Trim() == "") r["dia_chi"] = r["dia_chi_dmkh"].ToString();
            if (r["ma_so_thue"].ToString().Trim() == "") r["ma_so_thue"] = r["ma_so_thue_dmkh"].ToString();
        }

        /// <summary>
        /// Returns true at once when the catalog tax code is empty and is_show_vat is "1".
        /// Otherwise it shows the customer-info dialog. If the dialog reports an error and the
        /// entered tax code fails the checksum, it returns false with focus on the tax-code box,
        /// unless M_MST_CHECK is "1", which gives only a warning. An empty customer name (ten_kh
        /// for language "V", else ten_kh2) re-runs the customer lookup.
        /// </summary>
        private bool ShowFrmKHInfo()
        {

            DataRowView vch = StartUp.DsTrans.Tables[0].DefaultView[0];
            if (vch["ma_so_thue_dmkh"].ToString().Trim() == "" && vch["is_show_vat"].ToString().Trim() == "1")
                return true;

            FrmKHInfo frm = null;
            frm = new FrmKHInfo();
            frm.ShowDialog();

            string ma_thue = vch["ma_so_thue"].ToString().Trim();
            if ((frm).isError)
            {
                if (ma_thue != "" && !SysFunc.CheckSumMaSoThue(ma_thue))
                {
                    if (!StartUp.M_MST_CHECK.Equals("1"))
                    {
                        // 710 : Mã số thuế không hợp lệ, không lưu được
                        ExMessageBox.Show(710, "Mã số thuế không hợp lệ, không lưu được!",
                            MessageBoxButton.OK,
                            MessageBoxImage.Asterisk);
                        txtma_so_thue.Focus();
                        return false;
                    }
                    // 705 : Mã số thuế không hợp lệ!
                    ExMessageBox.Show(705, "Mã số thuế không hợp lệ!", MessageBoxButton.OK,
                        MessageBoxImage.Asterisk);
                }
            }

            string kh = vch[(StartUp.M_LAN.Equals("V")) ? "ten_kh" : "ten_kh2"].ToString().Trim();
            if (kh == "")
            {
                txtMa_kh.SearchInit();
                txtMa_kh_PreviewLostFocus(txtMa_kh, null);
            }

            return true;
        }

        #endregion

        /// <summary>
        /// Splits M_TOOLTIP_CHECK_MST on ';' and uses the first part for language "V" or when there
        /// is only one part; otherwise it uses the second. For example, "a;b" with another language
        /// gives "b".
        /// </summary>
        private void btn_mst_update_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            TextBlock tb = sender as TextBlock;
            string[] arrayTooltip = StartUp.M_TOOLTIP_CHECK_MST.Split(';');
            tb.ToolTip = StartUp.M_LAN.Equals("V") || arrayTooltip.Length < 2 ? arrayTooltip[0] : arrayTooltip[1];
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The cursor position is taken first so the info window can open where the click was
            // made.
            Point cursorpt = SysFunc.GetMousePosition();
            if (string.IsNullOrEmpty(txtma_so_thue.Text.Trim())) return;
            // An empty tax code returns before any lookup; a null result shows the not-found
            // message with the code in brackets.
            DataTable infoMst = SysFunc.getInfoMST(txtma_so_thue.Text.Trim());
            if (infoMst != null)
            {
                FrmMstInfo frm = new FrmMstInfo(cursorpt, txtma_so_thue.Text.Trim(), infoMst);
                frm.ShowDialog();
            }
            else
            {
                ExMessageBox.Show(1835, "Không tìm thấy thông tin mã số thuế [" + txtma_so_thue.Text.Trim() + "]",
                    MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Opens the attachment picker for this record and returns if it gives nothing back.
        /// Otherwise the new document ids and file names are joined onto the existing doc_ids and
        /// doc_files.
        /// </summary>
        private void btnDinhkem_Click(object sender, RoutedEventArgs e)
        {
            DataRowView dr = StartUp.DsTrans.Tables[0].DefaultView[0];
            string str_rec = dr["stt_rec"].ToString();
            Doc frm = Doc.GetFiles(str_rec, StartUp.Ma_ct);
            if (frm == null) return;

            string doc_ids = dr["doc_ids"].ToString().Trim();
            string doc_files = dr["doc_files"].ToString().Trim();
            doc_ids = Doc.Concat(doc_ids, frm.Doc_Ids);
            doc_files = Doc.Concat(doc_files, frm.Doc_FileNames);

            dr["doc_ids"] = doc_ids;
            dr["doc_files"] = doc_files;
        }

        /// <summary>
        /// Applies delete or copy to all selected grid records, using tk_no as the column passed to
        /// the helper. Other action names, or an empty selection, do nothing.
        /// </summary>
        protected override void OnMultiRecordAction(BasicGridView grd, string action)
        {
            if (grd == null) return;
            DataRecord[] drs = grd.GetSelectedRecords().Cast<DataRecord>().ToArray();
            if (drs.Length == 0) return;
            switch (action)
            {
                case "DEL":
                    DelMultiRecord(drs, grd as DataGridView, "tk_no");
                    break;
                case "COPY":
                    CopyMultiRecord(drs, grd as DataGridView, "tk_no");
                    break;
            }

        }
    }
}
