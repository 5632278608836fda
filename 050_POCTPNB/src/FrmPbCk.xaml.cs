/*
 * Shows a dialog that spreads a voucher-level discount over the voucher's detail lines and writes
 * the result back into the shared transaction dataset. The constructor takes the header row live
 * from StartUpTrans.DsTrans table 0 and a detached, identically sorted copy of detail table 1,
 * then fills the working discount columns from the stored allocation columns. The user either lets
 * btnPb spread the amount by line value or by quantity, or chooses type "3" to type per-line
 * values, which the grid edit handler then recalculates. On OK, CheckValid requires the line
 * discounts to add up to the header amount (except type "3"), and then either UpdateData replaces
 * or AppendData adds to the detail rows' discounts.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using DalnoLio;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
using static DalnoLio.Sys;
using LorlaNor;
using SmVcLib4;
using Infragistics.Windows.DataPresenter.Events;

namespace POCTPNB {

    public partial class FrmPbCk : Form {
        /// <summary>
        /// Number format strings read from Option; they are applied to the amount editors in the
        /// constructor.
        /// </summary>
        private CodeValueBindingObject M_IP_SL;
        private CodeValueBindingObject M_IP_TIEN_NT;
        private CodeValueBindingObject M_IP_TIEN;
        CodeValueBindingObject IsInEditMode;
        CodeValueBindingObject Voucher_Ma_nt0;
        CodeValueBindingObject Voucher_Lan0;

        /// <summary>
        /// Header row of the live dataset, so assignments to it change the transaction directly.
        /// </summary>
        DataRowView ph = null;
        /// <summary>
        /// Detached copy of the detail view that the grid edits; nothing reaches the dataset's
        /// detail rows until OK runs UpdateData or AppendData.
        /// </summary>
        DataTable tblCt = null;
        private string Ma_nt = "";

        public FrmPbCk() {
            InitializeComponent();

            // IsInEditMode
            IsInEditMode = (CodeValueBindingObject)FindResource("IsInEditMode");
            // Voucher_Ma_nt0
            Voucher_Ma_nt0 = (CodeValueBindingObject)FindResource("Voucher_Ma_nt0");
            // Voucher_Lan0
            Voucher_Lan0 = (CodeValueBindingObject)FindResource("Voucher_Lan0");
            // Sets the language flag true only when the startup language code is "V".
            Voucher_Lan0.Value = StartupBase.M_LAN.Equals("V");

            M_IP_SL = (CodeValueBindingObject)FindResource("M_IP_SL");
            M_IP_TIEN_NT = (CodeValueBindingObject)FindResource("M_IP_TIEN_NT");
            M_IP_TIEN = (CodeValueBindingObject)FindResource("M_IP_TIEN");
            M_IP_SL.Text = Option.M_IP_SL;
            M_IP_TIEN_NT.Text = Option.M_IP_TIEN_NT;
            M_IP_TIEN.Text = Option.M_IP_TIEN;

            // Table 0's default view row 0 is taken as the single header row of the voucher.
            ph = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            // ToTable copies the rows in the view's current order, and copying the Sort keeps
            // tblCt's view in the same order, which the position-based loops in UpdateData and
            // AppendData rely on.
            tblCt = StartUpTrans.DsTrans.Tables[1].DefaultView.ToTable();
            tblCt.DefaultView.Sort = StartUpTrans.DsTrans.Tables[1].DefaultView.Sort;
            Ma_nt = ph["ma_nt"].ToString().Trim();
            Voucher_Ma_nt0.Text = Ma_nt;
            Voucher_Ma_nt0.Value = (Ma_nt.Equals(Option.M_MA_NT0));
            // For the base currency the base and foreign amounts are the same, so the base-amount
            // editor, its label and the grid's base-amount columns are hidden and the foreign
            // editor uses the base-amount format.
            if (Ma_nt == Option.M_MA_NT0) {
                M_IP_TIEN_NT.Text = M_IP_TIEN.Text;
                txtTien_nt.Format = M_IP_TIEN.Text;
                txtTien.Visibility = Visibility.Collapsed;
                lblTien.Visibility = Visibility.Collapsed;
                GrdCt.FieldLayouts[0].Fields["tien0"].Visibility = Visibility.Collapsed;
                GrdCt.FieldLayouts[0].Fields["ck"].Visibility = Visibility.Collapsed;
                GrdCt.FieldLayouts[0].Fields["tien_sau_ck"].Visibility = Visibility.Collapsed;
            } else {
                txtTien_nt.Format = M_IP_TIEN_NT.Text;
                txtTien.Format = M_IP_TIEN.Text;
            }
            // Numbers rows 1..n in view order and seeds the working discount columns from the
            // stored allocation, so reopening the dialog shows the previous allocation; for
            // example tien_nt0 100 with ck_pb_nt 3.33 gives tien_sau_ck_nt 96.67.
            if (!tblCt.Columns.Contains("stt")) tblCt.Columns.Add("stt", typeof(int));
            for (int i = 0; i < tblCt.DefaultView.Count; i++) {
                DataRowView r = tblCt.DefaultView[i];
                r["stt"] = (i + 1);
                r["tl_ck"] = r["tl_ck_pb"];
                r["ck_nt"] = r["ck_pb_nt"];
                r["ck"] = r["ck_pb"];
                r["tien_sau_ck_nt"] = r["tien_nt0"].ToDec() - r["ck_nt"].ToDec();
                r["tien_sau_ck"] = r["tien0"].ToDec() - r["ck"].ToDec();
            }
            txtKieu_pb.Text = ph["kieu_pb"].ToString().Trim();
            string kieu_cn = ph["kieu_cn"].ToString().Trim();
            txtTien_nt.Value = ph["tien_ck_pb_nt"];
            txtTien.Value = ph["tien_ck_pb"];

            // An empty allocation type defaults to "1", allocation by amount.
            if (txtKieu_pb.Text == "") txtKieu_pb.Text = "1";

            // kieu_cn "1" checks chkDon, which makes OK add to existing discounts instead of
            // replacing them.
            this.chkDon.IsChecked = (kieu_cn == "1");

            GrdCt.DataSource = tblCt.DefaultView;
        }

        /// <summary>
        /// Supplies values for the language placeholders: the currency code for M_MA_NT, or an
        /// empty string when the voucher is in the base currency; any other code is returned
        /// unchanged.
        /// </summary>
        public override string GetLanguageString(string code, string language) {
            switch (code) {
                case "M_MA_NT":
                    if (Ma_nt.Equals(Option.M_MA_NT0))
                        return "";
                    else
                        return Ma_nt;
                case "M_MA_NT0":
                    return Option.M_MA_NT0;
                default:
                    return code;
            }
        }

        private void Form_Loaded(object sender, RoutedEventArgs e) {
            txtTien_nt.Focus();
        }

        /// <summary>
        /// Validation comes first; the chosen write-back runs before DialogResult is set, so the
        /// dataset is updated before the dialog closes.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e) {
            if (!CheckValid()) return;

            if (chkDon.IsChecked.GetValueOrDefault())
                AppendData();
            else
                // Nếu phân bổ chiết khấu => gán số chiết khấu vào lại bảng chi tiết
                UpdateData();

            this.IsCancel = false;
            this.DialogResult = true;
        }

        private bool CheckValid() {
            if (txtKieu_pb.Text.Trim() == "3") return true;

            DataRowView[] rCt = tblCt.DefaultView.Cast<DataRowView>().ToArray();
            decimal tien_ck_nt = txtTien_nt.nValue;
            decimal tien_ck = txtTien.nValue;

            decimal ttien_ck_nt = 0;
            decimal ttien_ck = 0;
            if (rCt.Length > 0) {
                foreach (DataRowView r in rCt) {
                    decimal tl_ck = 0;
                    decimal ck_nt = 0;
                    decimal ck = 0;
                    if (r["tl_ck"] != DBNull.Value) tl_ck = (decimal)r["tl_ck"];
                    if (r["ck_nt"] != DBNull.Value) ck_nt = (decimal)r["ck_nt"];
                    if (r["ck"] != DBNull.Value) ck = (decimal)r["ck"];

                    ttien_ck_nt += ck_nt;
                    ttien_ck += ck;
                }
            }

            // In the base currency only the foreign figures are compared, because both sides are
            // overwritten with them.
            if (Ma_nt.Equals(Option.M_MA_NT0)) {
                ttien_ck = ttien_ck_nt;
                tien_ck = tien_ck_nt;
            }

            if (ttien_ck_nt != tien_ck_nt || ttien_ck != tien_ck) {
                ExMessageBox.Show(3611, "Tổng tiền ck phân bổ cho các vật tư phải bằng tổng số tiền chiết khấu cho hóa đơn!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Selects the whole content on focus so typing replaces it, but only while the editor is
        /// in edit mode.
        /// </summary>
        private void txtNum_GotFocus(object sender, RoutedEventArgs e) {
            NumericTextBox t = sender as NumericTextBox;
            if (t.IsInEditMode)
                t.SelectAll();
        }

        /// <summary>
        /// An emptied editor becomes 0; leaving the foreign-amount editor also recalculates the
        /// base amount.
        /// </summary>
        private void txtLostFocus(object sender, RoutedEventArgs e) {
            NumericTextBox t = sender as NumericTextBox;
            if (t.Value == null || t.Value is DBNull) t.Value = 0.0;
            if (txtTien_nt == sender) TinhTien();
        }

        /// <summary>
        /// Derives the base discount from the foreign one: with ty_gia 23000, a foreign amount of
        /// 10 gives 230000; in the base currency the value is copied unchanged.
        /// </summary>
        private void TinhTien() {
            decimal tien_nt = 0;
            decimal tien = 0;
            decimal ty_gia = 0;

            tien_nt = txtTien_nt.nValue;
            tien = txtTien.nValue;
            ty_gia = (decimal)ph["ty_gia"];
            if (Ma_nt.Equals(Option.M_MA_NT0))
                txtTien.Value = tien_nt;
            else
                txtTien.Value = tien_nt * ty_gia;
        }

        /// <summary>
        /// Type "1" spreads by line amount and "2" by quantity; any other type, including "3", does
        /// nothing here.
        /// </summary>
        private void btnPb_Click(object sender, RoutedEventArgs e) {
            string kieu_pb = txtKieu_pb.Text.Trim();
            switch (kieu_pb) {
                case "1": // theo tiền
                    Phanbo_theo_tien();
                    break;
                case "2": // theo số lượng
                    Phanbo_theo_sl();
                    break;
            }
        }

        /// <summary>
        /// Type "3" switches the grid into manual mode, which GrdCt_EditModeEnded and CheckValid
        /// both check. The null test covers the handler firing before btnChonHDB has been assigned.
        /// </summary>
        private void txtKieu_pb_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e) {
            IsInEditMode.Value = (txtKieu_pb.Text.Trim() == "3");
            if (btnChonHDB != null) btnChonHDB.IsTabStop = !(bool)IsInEditMode.Value;
        }

        /// <summary>
        /// Spreads the header discount in proportion to each line's foreign amount, rounding each
        /// share and then giving the rounding remainder to the first row so the totals match the
        /// header exactly.
        /// </summary>
        private void Phanbo_theo_tien() {
            DataRowView[] rCt = tblCt.DefaultView.Cast<DataRowView>().ToArray();
            // Nothing happens when there are no rows, when both discount inputs are 0 or when both
            // line totals are 0.
            if (rCt.Length == 0) return;

            decimal tien_nt = txtTien_nt.nValue;
            decimal tien = txtTien.nValue;
            if (tien_nt == 0 && tien == 0) return;

            decimal tl_ck = 0;
            decimal ck_nt = 0;
            decimal ck_nt2 = 0;
            decimal ck = 0;
            decimal ck2 = 0;
            decimal tien_nt0, tien0;

            decimal tt_tien_nt = rCt.Sum(x => x["tien_nt0"].ToDec());
            decimal t_tien = rCt.Sum(x => x["tien0"].ToDec());
            if (tt_tien_nt == 0 && t_tien == 0) return;

            // In the base currency the base discount is taken from the foreign input.
            if (Ma_nt.Equals(Option.M_MA_NT0)) tien = tien_nt;

            foreach (DataRowView r in rCt) {
                tl_ck = 0;
                ck_nt = 0;
                ck = 0;
                tien_nt0 = r["tien_nt0"].ToDec();
                tien0 = r["tien0"].ToDec();


                // Tính tỷ lệ ck
                if (tt_tien_nt != 0) tl_ck = tien_nt0 / tt_tien_nt;
                // Each line's share is a percentage of the foreign total, rounded to two places;
                // the base discount uses the same percentage. Example: three lines of 100 each
                // give 33.33, and a discount of 10 gives 3.333, rounded to 3.33 with two decimals.
                tl_ck = SysFunc.Round(tl_ck * 100, 2);

                // Tính ck nt
                if (tien_nt0 != 0 && tt_tien_nt != 0) ck_nt = (tien_nt * tl_ck) / 100;
                // Tính ck
                if (tien0 != 0 && t_tien != 0) ck = (tien * tl_ck) / 100;

                ck_nt = SysFunc.Round(ck_nt, StartUpTrans.M_ROUND_NT);
                ck = SysFunc.Round(ck, StartUpTrans.M_ROUND);
                // In the base currency the foreign value is rounded with the base precision and
                // copied to the base column, so both columns are the same.
                if (Ma_nt.Equals(Option.M_MA_NT0)) {
                    ck_nt = SysFunc.Round(ck_nt, StartUpTrans.M_ROUND);
                    ck = ck_nt;
                }

                r["ck_nt"] = ck_nt;
                r["ck"] = ck;
                r["tien_sau_ck_nt"] = tien_nt0 - ck_nt;
                r["tien_sau_ck"] = tien0 - ck;
                r["tl_ck"] = tl_ck;

                ck_nt2 += ck_nt;
                ck2 += ck;
            }

            // Adds the difference between the header amount and the sum of the rounded shares to
            // the first row: in the example 10 - 9.99 puts 0.01 on row one, making it 3.34 and the
            // total exactly 10.
            tien_nt0 = rCt[0]["tien_nt0"].ToDec();
            tien0 = rCt[0]["tien0"].ToDec();
            ck_nt = tblCt.DefaultView[0]["ck_nt"].ToDec();
            ck = tblCt.DefaultView[0]["ck"].ToDec();
            rCt[0]["ck_nt"] = ck_nt = ck_nt + (tien_nt - ck_nt2);
            rCt[0]["ck"] = ck = ck + (tien - ck2);
            rCt[0]["tien_sau_ck_nt"] = tien_nt0 - ck_nt;
            rCt[0]["tien_sau_ck"] = tien0 - ck;
        }

        /// <summary>
        /// Same as Phanbo_theo_tien, but shares come from each line's quantity over the total
        /// quantity; lines with quantity 0 get a zero discount and a zero rate.
        /// </summary>
        private void Phanbo_theo_sl() {
            DataRowView[] rCt = tblCt.DefaultView.Cast<DataRowView>().ToArray();
            if (rCt.Length == 0) return;

            decimal tien_nt = txtTien_nt.nValue;
            decimal tien = txtTien.nValue;
            if (tien_nt == 0 && tien == 0) return;

            decimal tl_ck = 0;
            decimal ck_nt = 0;
            decimal ck_nt2 = 0;
            decimal ck = 0;
            decimal ck2 = 0;
            decimal tien_nt0, tien0;

            decimal t_sl = rCt.Sum(x => x["so_luong"].ToDec());
            // A total quantity of 0 leaves the rows unchanged, which also prevents division by
            // zero.
            if (t_sl == 0) return;

            if (Ma_nt.Equals(Option.M_MA_NT0)) tien = tien_nt;

            decimal sl;
            foreach (DataRowView r in rCt) {
                tl_ck = 0;
                ck_nt = 0;
                ck = 0;
                sl = r["so_luong"].ToDec();
                tien_nt0 = r["tien_nt0"].ToDec();
                tien0 = r["tien0"].ToDec();

                // Tính tỷ lệ ck
                if (sl != 0 && t_sl != 0) {
                    // Example: quantities 1, 1 and 1 give 33.33 percent each, so a discount of 10
                    // gives 3.33 per line before the remainder step.
                    tl_ck = sl / t_sl;
                    tl_ck = SysFunc.Round(tl_ck * 100, 2);
                    // Tính ck nt
                    ck_nt = (tien_nt * tl_ck) / 100;
                    // Tính ck
                    ck = (tien * tl_ck) / 100;

                }

                ck_nt = SysFunc.Round(ck_nt, StartUpTrans.M_ROUND_NT);
                ck = SysFunc.Round(ck, StartUpTrans.M_ROUND);
                if (Ma_nt.Equals(Option.M_MA_NT0)) {
                    ck_nt = SysFunc.Round(ck_nt, StartUpTrans.M_ROUND);
                    ck = ck_nt;
                }

                r["ck_nt"] = ck_nt;
                r["ck"] = ck;
                r["tien_sau_ck_nt"] = tien_nt0 - ck_nt;
                r["tien_sau_ck"] = tien0 - ck;
                r["tl_ck"] = tl_ck;

                ck_nt2 += ck_nt;
                ck2 += ck;
            }

            // Gives the rounding remainder to the first row, as the amount-based allocation does.
            tien_nt0 = rCt[0]["tien_nt0"].ToDec();
            tien0 = rCt[0]["tien0"].ToDec();
            ck_nt = tblCt.DefaultView[0]["ck_nt"].ToDec();
            ck = tblCt.DefaultView[0]["ck"].ToDec();
            rCt[0]["ck_nt"] = ck_nt = ck_nt + (tien_nt - ck_nt2);
            rCt[0]["ck"] = ck = ck + (tien - ck2);
            rCt[0]["tien_sau_ck_nt"] = tien_nt0 - ck_nt;
            rCt[0]["tien_sau_ck"] = tien0 - ck;
        }

        /// <summary>
        /// chkDe and chkDon always hold opposite states. The null checks cover Checked events
        /// raised while the XAML loads, before the other box's field is set.
        /// </summary>
        private void chkDe_Checked(object sender, RoutedEventArgs e) {
            if (chkDon == null) return;

            chkDon.IsChecked = false;
        }

        private void chkDe_Unchecked(object sender, RoutedEventArgs e) {
            if (chkDon == null) return;

            chkDon.IsChecked = true;
        }

        private void chkDon_Checked(object sender, RoutedEventArgs e) {
            if (chkDe == null) return;

            chkDe.IsChecked = false;
        }

        private void chkDon_Unchecked(object sender, RoutedEventArgs e) {
            if (chkDe == null) return;

            chkDe.IsChecked = true;
        }

        /// <summary>
        /// Replaces the detail rows' discounts with the dialog's values and saves the type, amounts
        /// and kieu_cn on the header. Rows are paired by position with the dataset's detail view.
        /// </summary>
        private void UpdateData() {
            ph["kieu_pb"] = txtKieu_pb.Text;
            ph["tien_ck_pb_nt"] = txtTien_nt.Value;
            ph["tien_ck_pb"] = txtTien.Value;
            if (chkDon.IsChecked.GetValueOrDefault())
                ph["kieu_cn"] = "1";
            else
                ph["kieu_cn"] = "0";

            DataRowView r;
            DataRowView rPb;
            for (int i = 0; i < StartUpTrans.DsTrans.Tables[1].DefaultView.Count; i++) {
                r = tblCt.DefaultView[i];
                rPb = StartUpTrans.DsTrans.Tables[1].DefaultView[i];
                // The *_pb columns keep the allocation itself, so the constructor can show it
                // again later.
                rPb["tl_ck_pb"] = r["tl_ck"];
                rPb["ck_pb_nt"] = r["ck_nt"];
                rPb["ck_pb"] = r["ck"];

                decimal tien_nt0 = 0;
                decimal tien0 = 0;
                decimal tl_ck = 0;
                decimal ck_nt = 0;
                decimal ck = 0;

                if (r["tien_nt0"] != DBNull.Value) tien_nt0 = (decimal)r["tien_nt0"];
                if (r["tien0"] != DBNull.Value) tien0 = (decimal)r["tien0"];
                if (r["tl_ck"] != DBNull.Value) tl_ck = (decimal)r["tl_ck"];
                if (r["ck_nt"] != DBNull.Value) ck_nt = (decimal)r["ck_nt"];
                if (r["ck"] != DBNull.Value) ck = (decimal)r["ck"];
                rPb["tl_ck"] = tl_ck;
                rPb["ck_nt"] = ck_nt;
                rPb["ck"] = ck;
                rPb["tien_sau_ck_nt"] = tien_nt0 - ck_nt;
                rPb["tien_sau_ck"] = tien0 - ck;

                // Recomputes tl_ck as the discount's percentage of the line amount, replacing the
                // allocation share written above: ck_nt 3.34 on a line of 200 gives 1.67. When
                // tien_nt0 is 0 the share is kept.
                if (tien_nt0 != 0) rPb["tl_ck"] = SysFunc.Round((ck_nt / tien_nt0) * 100, 2);
            }
        }

        /// <summary>
        /// Like UpdateData, but the allocated discount is added to the discount already on each
        /// detail row instead of replacing it.
        /// </summary>
        private void AppendData() {
            ph["kieu_pb"] = txtKieu_pb.Text;
            ph["tien_ck_pb_nt"] = txtTien_nt.Value;
            ph["tien_ck_pb"] = txtTien.Value;
            if (chkDon.IsChecked.GetValueOrDefault())
                ph["kieu_cn"] = "1";
            else
                ph["kieu_cn"] = "0";

            DataRowView r;
            DataRowView rPb;
            for (int i = 0; i < StartUpTrans.DsTrans.Tables[1].DefaultView.Count; i++) {
                r = tblCt.DefaultView[i];
                rPb = StartUpTrans.DsTrans.Tables[1].DefaultView[i];
                rPb["tl_ck_pb"] = r["tl_ck"];
                rPb["ck_pb_nt"] = r["ck_nt"];
                rPb["ck_pb"] = r["ck"];

                decimal tl_ck = 0;
                decimal tien_nt0 = 0;
                decimal tien0 = 0;
                decimal ck_nt = 0;
                decimal ck = 0;
                decimal ck_nt_pb = 0;
                decimal ck_pb = 0;

                decimal ck_nt_new = 0;
                decimal ck_new = 0;

                if (r["tl_ck"] != DBNull.Value) tl_ck = (decimal)r["tl_ck"];
                if (r["tien_nt0"] != DBNull.Value) tien_nt0 = (decimal)r["tien_nt0"];
                if (r["tien0"] != DBNull.Value) tien0 = (decimal)r["tien0"];
                if (r["ck_nt"] != DBNull.Value) ck_nt = (decimal)r["ck_nt"];
                if (r["ck"] != DBNull.Value) ck = (decimal)r["ck"];
                if (rPb["ck_nt"] != DBNull.Value) ck_nt_pb = (decimal)rPb["ck_nt"];
                if (rPb["ck"] != DBNull.Value) ck_pb = (decimal)rPb["ck"];

                // Example: an existing ck_nt of 5 plus an allocated 3.33 gives 8.33, and on a line
                // of 100 tl_ck becomes 8.33.
                ck_nt_new = ck_nt + ck_nt_pb;
                ck_new = ck + ck_pb;

                if (tien_nt0 != 0) rPb["tl_ck"] = SysFunc.Round((ck_nt_new / tien_nt0) * 100, 2);
                rPb["ck_nt"] = ck_nt_new;
                rPb["ck"] = ck_new;
                rPb["tien_sau_ck_nt"] = tien_nt0 - ck_nt_new;
                rPb["tien_sau_ck"] = tien0 - ck_new;
            }
        }

        /// <summary>
        /// Recalculates the other discount cells of a grid row after one is edited, only in manual
        /// mode (type "3"). Any exception is swallowed, leaving the cells as they were.
        /// </summary>
        private void GrdCt_EditModeEnded(object sender, EditModeEndedEventArgs e) {
            try {
                if (!IsInEditMode.Value) return;
                DataRecord rec = e.Cell.Record as DataRecord;
                DataRowView father = rec.DataItem as DataRowView;
                if (GrdCt.ActiveCell != null && father.Row.RowState != DataRowState.Deleted) {
                    DataRowView r = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                    CellCollection cs = e.Cell.Record.Cells;
                    string ma_nt = r["ma_nt"].ToString().Trim();
                    decimal ty_gia = r["ty_gia"].ToDec();
                    decimal tien_nt = cs["tien_nt0"].Value.ToDec();
                    decimal tien = cs["tien0"].Value.ToDec();
                    switch (e.Cell.Field.Name) {
                        // A percentage is applied to the header's foreign discount: 25 percent of
                        // 10 gives 2.5. Outside the base currency the base discount is ck_nt times
                        // ty_gia, and if that rounds to 0 the cell's previous value is kept. An
                        // unchanged or zero percentage leaves the row as it is.
                        case "tl_ck":
                            if (e.Editor.Value == null) return;
                            if (!e.Cell.IsDataChanged) return;
                            decimal tl_ck = cs["tl_ck"].Value.ToDec();
                            if (tl_ck == 0) return;

                            decimal tien_ck_nt = txtTien_nt.nValue;
                            decimal tien_ck = txtTien.nValue;
                            decimal ck_nt = SysFunc.Round((tien_ck_nt * tl_ck) / 100, StartUpTrans.M_ROUND_NT);

                            cs["ck_nt"].Value = ck_nt;
                            cs["tien_sau_ck_nt"].Value = tien_nt - ck_nt;
                            if (ma_nt == StartupBase.M_MA_NT0) {
                                cs["ck"].Value = SysFunc.Round(ck_nt, StartUpTrans.M_ROUND);
                                cs["tien_sau_ck"].Value = SysFunc.Round(tien_nt - ck_nt, StartUpTrans.M_ROUND);
                            } else {
                                decimal ck = SysFunc.Round(ck_nt * ty_gia, StartUpTrans.M_ROUND);
                                if (ck == 0) ck = cs["ck"].Value.ToDec();
                                cs["ck"].Value = ck;
                                cs["tien_sau_ck"].Value = tien - ck;
                            }
                            break;
                        // A typed foreign discount updates the remaining amount and the base
                        // discount the same way as a percentage edit, but tl_ck is not
                        // recalculated.
                        case "ck_nt":
                            if (!e.Cell.IsDataChanged) return;
                            decimal ck_nt2 = (e.Editor as NumericTextBox).nValue;
                            cs["tien_sau_ck_nt"].Value = tien_nt - ck_nt2;
                            if (ma_nt == StartupBase.M_MA_NT0) {
                                cs["ck"].Value = SysFunc.Round(ck_nt2, StartUpTrans.M_ROUND);
                                cs["tien_sau_ck"].Value = SysFunc.Round(tien_nt - ck_nt2, StartUpTrans.M_ROUND);
                            } else {
                                decimal ck = SysFunc.Round(ck_nt2 * ty_gia, StartUpTrans.M_ROUND);
                                if (ck == 0) ck = cs["ck"].Value.ToDec();
                                cs["ck"].Value = ck;
                                cs["tien_sau_ck"].Value = tien - ck;
                            }
                            break;
                        // Editing the base discount only updates the base remaining amount; the
                        // foreign columns are left unchanged.
                        case "ck":
                            if (!e.Cell.IsDataChanged) return;
                            decimal ck2 = (e.Editor as NumericTextBox).nValue;
                            cs["tien_sau_ck"].Value = tien - ck2;
                            break;
                    }
                }
            } catch (Exception) {
                return;
            }
           
        }
    }
}
