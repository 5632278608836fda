/*
 * A dialog that takes a set of selected invoice header rows and gathers shared settings for
 * processing them together. It checks every lookup field, then the selected headers, then their
 * detail rows, and closes with DialogResult true only if all checks pass. Detail rows come from
 * the browse grid reached through StartUp.obrowse. Lot codes are checked by a stored procedure.
 * Lookup handlers fill each name label from the matched row, using the first-language column when
 * IsVie is set and the "2" column otherwise. Items gives the caller the non-empty values as a
 * dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Data.SqlClient;
using DalnoLio;
using SOImexInv;
using SmReport4;
using LorlaNor;

namespace SOImexInv.Imex
{
    public partial class FrmNhieuHDA : FormFilter
    {
        /// <summary>
        /// Selected header rows, set only by the array constructor; CheckPh filters them directly
        /// and CheckCt uses their id_hd values to find detail rows.
        /// </summary>
        System.Data.DataRowView[] Rows;
        /// <summary>
        /// Leaves Rows unset, so only the array constructor supplies what the OK checks read.
        /// </summary>
        public FrmNhieuHDA()
        {
            InitializeComponent();
        }
        public FrmNhieuHDA(System.Data.DataRowView[] rows)
        {
            InitializeComponent();
            Rows = rows;
        }

        /// <summary>
        /// Sets up the warehouse lookup, shows the name for its starting value, then queues focus
        /// to the transaction code at Background priority so it runs after the window has finished
        /// loading and rendering.
        /// </summary>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtMa_kho.SearchInit();
            // The handler reads neither sender nor e, so passing nulls just refreshes txtTen_kho
            // from the current lookup result.
            txtMa_kho_PreviewLostFocus(null, null);
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                txtMa_gd.SetFocus();
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Runs the checks in a fixed order and stops at the first failure, showing a numbered
        /// message and focusing the field at fault while the dialog stays open.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!txtMa_gd.CheckLostFocus())
            {
                ExMessageBox.Show(1001, "Mã giao dịch không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMa_gd.SetFocus();
                return;
            }
            if (!txtMa_nx.CheckLostFocus())
            {
                ExMessageBox.Show(1002, "Tk nợ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMa_nx.SetFocus();
                return;
            }

            if (!txtMa_bp.CheckLostFocus())
            {
                ExMessageBox.Show(1003, "Mã nvbp không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMa_bp.SetFocus();
                return;
            }

            if (!txtMa_qs.CheckLostFocus())
            {
                ExMessageBox.Show(1004, "Quyển chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMa_qs.SetFocus();
                return;
            }

            // The px voucher book is required only when the transaction code is exactly "1"; for
            // other codes an empty value goes on to the CheckLostFocus test below.
            if (txtMa_gd.Text.Trim() == "1" && txtMa_qs_px.Text.Trim() == "")
            {
                ExMessageBox.Show(1601, "Chưa vào quyển chứng từ px!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMa_qs_px.SetFocus();
                return;
            }

            if (!txtMa_qs_px.CheckLostFocus())
            {
                ExMessageBox.Show(1604, "Quyển chứng từ px không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMa_qs_px.SetFocus();
                return;
            }

            if (!txtMa_kho.CheckLostFocus())
            {
                ExMessageBox.Show(1005, "Mã kho không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMa_kho.SetFocus();
                return;
            }

            if (!txtTk_dt.CheckLostFocus())
            {
                ExMessageBox.Show(1006, "Tk doanh thu không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTk_dt.SetFocus();
                return;
            }

            if (!txtTk_gv.CheckLostFocus())
            {
                ExMessageBox.Show(1007, "Tk gv không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTk_gv.SetFocus();
                return;
            }

            if (!txtTk_km.CheckLostFocus())
            {
                ExMessageBox.Show(1008, "Tk khuyến mãi không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTk_km.SetFocus();
                return;
            }

            if (!txtMa_thck.CheckLostFocus())
            {
                ExMessageBox.Show(1010, "Mã điều khoản thanh toán không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMa_thck.SetFocus();
                return;
            }

            // Field-level checks come first, so header and detail data are examined only once
            // every typed code is valid.
            if (!CheckPh())
                return;

            if (!CheckCt())
                return;

            // Setting DialogResult closes a window opened with ShowDialog and tells the caller to
            // go ahead.
            DialogResult = true;
        }

        /// <summary>
        /// Collects headers with an empty column and reports their distinct so_ct0 values in sorted
        /// order. For example, blank ma_kh on rows "B2", "A1", "B2" gives the message list "A1,
        /// B2". A customer code is always required, but the debit account and voucher book are
        /// checked per row only when the matching dialog field is blank.
        /// </summary>
        private bool CheckPh()
        {
            var mkh = Rows.Where(a => a["ma_kh"].ToString().Trim() == "").ToArray();
            if (mkh.Length > 0)
            {
                string list = string.Join(", ", mkh.Select(a => a["so_ct0"].ToString().Trim()).Distinct().OrderBy(b => b));
                ExMessageBox.Show(1201, string.Format("Hóa đơn [{0}] chưa vào mã khách hàng.", list), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }

            // A filled txtMa_nx skips this check, so rows with an empty ma_nx pass here.
            if (txtMa_nx.Text.Trim() == "")
            {
                var nxcheck = Rows.Where(a => a["ma_nx"].ToString().Trim() == "").ToArray();
                if (nxcheck.Length > 0)
                {
                    string list = string.Join(", ", nxcheck.Select(a => a["so_ct0"].ToString().Trim()).Distinct().OrderBy(b => b));
                    ExMessageBox.Show(1202, string.Format("Hóa đơn [{0}] chưa vào tk nợ.", list), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtMa_nx.SetFocus();
                    return false;
                }
            }

            // Same rule as the debit account: the per-row voucher book is checked only when
            // txtMa_qs is empty.
            if (txtMa_qs.Text.Trim() == "")
            {
                var qscheck = Rows.Where(a => a["ma_qs"].ToString().Trim() == "").ToArray();
                if (qscheck.Length > 0)
                {
                    string list = string.Join(", ", qscheck.Select(a => a["so_ct0"].ToString().Trim()).Distinct().OrderBy(b => b));
                    ExMessageBox.Show(1203, string.Format("Hóa đơn [{0}] chưa vào quyển chứng từ.", list), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtMa_qs.SetFocus();
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Checks the detail lines of the selected invoices, then asks the database about lot
        /// codes. Item code, tax code and inventory account must be set on every line. Warehouse,
        /// revenue account and cost account are checked only when their dialog fields are blank.
        /// </summary>
        private bool CheckCt()
        {
            // Uses the DataView's underlying Table rather than the view itself, so detail rows
            // outside the view's current filter are still included.
            System.Data.DataView dv = StartUp.obrowse.frmBrw.oBrowseCt.DataSource as System.Data.DataView;
            System.Data.DataTable dtpCT = dv.Table;
            // Matches detail to headers by comparing id_hd as strings; the nested Any costs detail
            // rows times selected rows comparisons.
            var dtCT = dtpCT.Rows.Cast<System.Data.DataRow>().Where(a => Rows.Any(b => a["id_hd"].ToString() == b["id_hd"].ToString())).ToArray();

            var mvt = dtCT.Where(a => a["ma_vt"].ToString().Trim() == "").ToArray();
            if (mvt.Length > 0)
            {
                string list = string.Join(", ", mvt.Select(a => a["so_ct0"].ToString().Trim()).Distinct().OrderBy(b => b));
                ExMessageBox.Show(4001, string.Format("Hóa đơn [{0}] chưa vào mã vật tư.", list), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }

            // A warehouse typed in the dialog lifts the per-line ma_kho_i requirement.
            if (txtMa_kho.Text.Trim() == "")
            {
                var khoi = dtCT.Where(a => a["ma_kho_i"].ToString().Trim() == "").ToArray();
                if (khoi.Length > 0)
                {
                    string list = string.Join(", ", khoi.Select(a => a["so_ct0"].ToString().Trim()).Distinct().OrderBy(b => b));
                    ExMessageBox.Show(4002, string.Format("Hóa đơn [{0}] chưa vào mã kho.", list), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
            }

            var thuei = dtCT.Where(a => a["ma_thue_i"].ToString().Trim() == "").ToArray();
            if (thuei.Length > 0)
            {
                string list = string.Join(", ", thuei.Select(a => a["so_ct0"].ToString().Trim()).Distinct().OrderBy(b => b));
                ExMessageBox.Show(4003, string.Format("Hóa đơn [{0}] chưa vào mã thuế.", list), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }

            // Revenue and cost accounts follow the same rule: the line values matter only when the
            // dialog field is empty.
            if (txtTk_dt.Text.Trim() == "")
            {
                var tkdt = dtCT.Where(a => a["tk_dt"].ToString().Trim() == "").ToArray();
                if (tkdt.Length > 0)
                {
                    string list = string.Join(", ", tkdt.Select(a => a["so_ct0"].ToString().Trim()).Distinct().OrderBy(b => b));
                    ExMessageBox.Show(4004, string.Format("Hóa đơn [{0}] chưa vào tk doanh thu.", list), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
            }

            if (txtTk_gv.Text.Trim() == "")
            {
                var tkgv = dtCT.Where(a => a["tk_gv"].ToString().Trim() == "").ToArray();
                if (tkgv.Length > 0)
                {
                    string list = string.Join(", ", tkgv.Select(a => a["so_ct0"].ToString().Trim()).Distinct().OrderBy(b => b));
                    ExMessageBox.Show(4005, string.Format("Hóa đơn [{0}] chưa vào tk giá vốn.", list), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
            }

            var tkvt = dtCT.Where(a => a["tk_vt"].ToString().Trim() == "").ToArray();
            if (tkvt.Length > 0)
            {
                string list = string.Join(", ", tkvt.Select(a => a["so_ct0"].ToString().Trim()).Distinct().OrderBy(b => b));
                ExMessageBox.Show(4006, string.Format("Hóa đơn [{0}] chưa vào tk kho.", list), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }

            // Sends all selected ids as one comma-joined varchar, e.g. ids 12 and 15 become
            // "12,15", with the code "HDA".
            string dsid = string.Join(",", Rows.Select(a => a["id_hd"].ToString()));
            SqlCommand msql = new SqlCommand("EXEC SOImexInv_Checklot @dsid, @Ma_ct");
            msql.Parameters.Add("@dsid", System.Data.SqlDbType.VarChar).Value = dsid;
            msql.Parameters.Add("@Ma_ct", System.Data.SqlDbType.VarChar).Value = "HDA";
            System.Data.DataSet ds = Sql.ExcuteReader(msql);
            // If there is no dataset or no table, the lot check passes; any row in the first table
            // makes it fail and lists that row's so_ct0.
            if (ds != null && ds.Tables.Count > 0)
            {
                var dtlot = ds.Tables[0];
                if (dtlot.Rows.Count > 0)
                {
                    string list = string.Join(", ", dtlot.Rows.Cast<System.Data.DataRow>().Select(a => a["so_ct0"].ToString().Trim()).Distinct().OrderBy(b => b));
                    ExMessageBox.Show(4007, string.Format("Hóa đơn [{0}] chưa vào mã lô.", list), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// When the lookup has no row, the handler returns early and the previous name text stays
        /// in place.
        /// </summary>
        private void txtMa_gd_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (txtMa_gd.RowResult == null) return;
            if (txtMa_gd.RowResult != null) txtten_gd.Text = txtMa_gd.RowResult[IsVie ? "ten_gd" : "ten_gd2"].ToString(); else txtten_gd.Text = "";
        }

        /// <summary>
        /// Debit account name comes from ten_tk or ten_tk2; it is left unchanged when nothing
        /// matched.
        /// </summary>
        private void txtMa_nx_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (txtMa_nx.RowResult == null) return;
            if (txtMa_nx.RowResult != null) txtTen_nx.Text = txtMa_nx.RowResult[IsVie ? "ten_tk" : "ten_tk2"].ToString(); else txtTen_nx.Text = "";
        }

        /// <summary>
        /// The revenue, promotion and cost account handlers below work the same way as the debit
        /// account handler.
        /// </summary>
        private void txtTk_dt_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (txtTk_dt.RowResult == null) return;
            if (txtTk_dt.RowResult != null) txtTen_tk_dt.Text = txtTk_dt.RowResult[IsVie ? "ten_tk" : "ten_tk2"].ToString(); else txtTen_tk_dt.Text = "";
        }

        private void txtTk_km_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (txtTk_km.RowResult == null) return;
            if (txtTk_km.RowResult != null) txtTen_tk_km.Text = txtTk_km.RowResult[IsVie ? "ten_tk" : "ten_tk2"].ToString(); else txtTen_tk_km.Text = "";
        }

        private void txtTk_gv_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (txtTk_gv.RowResult == null) return;
            if (txtTk_gv.RowResult != null) txtTen_tk_gv.Text = txtTk_gv.RowResult[IsVie ? "ten_tk" : "ten_tk2"].ToString(); else txtTen_tk_gv.Text = "";
        }

        /// <summary>
        /// Unlike the account handlers, this one clears the name label when the lookup has no
        /// match.
        /// </summary>
        public void txtMa_bp_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtMa_bp.RowResult == null)
                txtTen_bp.Text = "";
            else
                txtTen_bp.Text = txtMa_bp.RowResult[IsVie ? "ten_bp" : "ten_bp2"].ToString();
        }

        /// <summary>
        /// Public, and called from Form_Loaded with null arguments; clears the warehouse name when
        /// no row matched.
        /// </summary>
        public void txtMa_kho_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtMa_kho.RowResult == null)
                txtTen_kho.Text = "";
            else
                txtTen_kho.Text = txtMa_kho.RowResult[IsVie ? "ten_kho" : "ten_kho2"].ToString();
        }


        /// <summary>
        /// Builds a new dictionary on each read, adding a key only when its field holds non-blank
        /// text after trimming. For example, only Ma_gd "1" filled gives Ma_gd and Loai_dl. Keys
        /// never repeat because each is added once.
        /// </summary>
        public Dictionary<string, string> Items
        {
            get
            {
                Dictionary<string, string> item = new Dictionary<string, string>();
                if (txtMa_gd.Text.Trim() != "") item.Add("Ma_gd", txtMa_gd.Text.Trim());
                if (txtMa_nx.Text.Trim() != "") item.Add("Ma_nx", txtMa_nx.Text.Trim());
                if (txtMa_bp.Text.Trim() != "") item.Add("Ma_bp", txtMa_bp.Text.Trim());
                if (txtDien_giai.Text.Trim() != "") item.Add("Dien_giai", txtDien_giai.Text.Trim());
                if (txtMa_qs.Text.Trim() != "") item.Add("Ma_qs", txtMa_qs.Text.Trim());
                if (txtMa_qs_px.Text.Trim() != "") item.Add("Ma_qs_px", txtMa_qs_px.Text.Trim());
                if (txtMa_kho.Text.Trim() != "") item.Add("Ma_kho", txtMa_kho.Text.Trim());
                if (txtTk_dt.Text.Trim() != "") item.Add("Tk_dt", txtTk_dt.Text.Trim());
                if (txtTk_gv.Text.Trim() != "") item.Add("Tk_gv", txtTk_gv.Text.Trim());
                if (txtTk_km.Text.Trim() != "") item.Add("Tk_km", txtTk_km.Text.Trim());
                if (txtMa_thck.Text.Trim() != "") item.Add("Ma_thck", txtMa_thck.Text.Trim());
                // Loai_dl is added whatever its value, so every result holds at least this key; it
                // comes from the combo's Value converted to text.
                item.Add("Loai_dl", cbLoai_dl.Value.ToString());
                return item;
            }
        }

    }
}
