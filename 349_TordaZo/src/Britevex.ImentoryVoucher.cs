/*
 * Displays an imported voucher for review before it is accepted. It binds header fields to the
 * first row of table 0 and the detail grid to table 1 of the `DataSource` set. `DataSource` must
 * be assigned before the form loads; `Form_Loaded` returns early if table 0 has no rows.
 * `Form_Loaded` and the constructor both branch on the shared `Imex.Ma_ct`: the debit-account
 * fields appear only for PN2, BN1 and PC1, and the customer is optional for codes in
 * `Imex.Ma_cts_PKT`. On OK, `checkValid` must pass before `DialogResult` is set. Lookup results
 * from the customer and account boxes are copied into the bound rows when focus leaves them.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using JalroTra;

namespace TordaZo
{
    public partial class FrmInvTM
    {
        /// <summary>
        /// Backing field read by every handler; only the first row of `ds.Tables[0].DefaultView` is
        /// ever used as the header.
        /// </summary>
        private DataSet ds;

        /// <summary>
        ///     Dữ liệu hóa đơn hiển thị trên form
        /// </summary>
        public DataSet DataSource
        {
            set
            {
                ds = value;
            }
            get
            {
                return ds;
            }
        }

        CodeValueBindingObject Voucher_Lan0;
        CodeValueBindingObject Voucher_Ma_nt0;
        /// <summary>
        ///     Constructor
        /// </summary>
        public FrmInvTM()
        {
            InitializeComponent();
            // Both binding objects come from the form's resources, so `InitializeComponent` must
            // run first or `FindResource` has nothing to return.
            Voucher_Lan0 = (CodeValueBindingObject)FindResource("Voucher_Lan0");
            Voucher_Lan0.Value = JalroTra.StartupBase.M_LAN.Equals("V");
            Voucher_Ma_nt0 = (CodeValueBindingObject)FindResource("Voucher_Ma_nt0");
            if (!JalroTra.StartupBase.IsVie)
            {
                Title = "Invoice";
            }
            // For voucher codes in `Ma_cts_PKT` (PK1, PN9) the customer box may stay empty, which
            // matches `checkValid` skipping the customer check for them.
            if (Imex.Ma_cts_PKT.Any(x => x.Equals(Imex.Ma_ct)))
            {
                txtMa_kh.AllowEmty = true;
            }
            if (Imex.Ma_ct != "PN2" && Imex.Ma_ct != "BN1" && Imex.Ma_ct != "PC1")
            {
                lblTk_no.Visibility = Visibility.Collapsed;
                txtTk_no.Visibility = Visibility.Collapsed;
                lblTen_tk_no.Visibility = Visibility.Collapsed;
                // With the debit-account row collapsed, the first layout row shrinks to a fixed 65
                // so no blank space is left.
                gridLayout00.RowDefinitions[0].Height = new GridLength(65);
            }
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            if (ds.Tables[0].Rows.Count == 0) return;
            // When `ImexTM.Mst_count` is above 1, both branches blank the customer code and all
            // three names. PN2 additionally locks the customer box so it cannot be re-entered.
            if (Imex.Ma_ct == "PN2" && ImexTM.Mst_count > 1)
            {
                // Lấy thông tin cho hóa đơn thừa hợp nhất - Không lấy được thông tin
                txtMa_kh.IsReadOnly = true;
                ds.Tables[0].DefaultView[0]["ma_kh"] = "";
                ds.Tables[0].DefaultView[0]["ten_kh_inv"] = "";
                ds.Tables[0].DefaultView[0]["ten_kh"] = "";
                ds.Tables[0].DefaultView[0]["ten_kh2"] = "";
            }
            if (ImexTM.Mst_count > 1 && Imex.Ma_ct != "PN2")
            {
                // Lấy thông tin cho hóa đơn thừa hợp nhất - Không lấy được thông tin
                ds.Tables[0].DefaultView[0]["ma_kh"] = "";
                ds.Tables[0].DefaultView[0]["ten_kh_inv"] = "";
                ds.Tables[0].DefaultView[0]["ten_kh"] = "";
                ds.Tables[0].DefaultView[0]["ten_kh2"] = "";
            }
            // PK1 vouchers hide quantity and foreign-currency price in the detail grid.
            if (Imex.Ma_ct == "PK1")
            {
                HideColumns(new[] { "so_luong", "gia_nt" });
            }
            // Runs before binding, using `stt_rec` of the first header row together with tables 1
            // and 2.
            Ult.ReorderSttrec0(ds.Tables[0].DefaultView[0]["stt_rec"].ToString(), ds.Tables[1], ds.Tables[2]);
            var drv = ds.Tables[0].DefaultView[0];

            grdMain.DataContext = ds.Tables[0].DefaultView;
            GrdCt.DataSource = ds.Tables[1].DefaultView;
            // Detail rows are shown in `stt_rec0` order. `UpdateTkNo` walks this same view.
            ds.Tables[1].DefaultView.Sort = "stt_rec0";

            Voucher_Ma_nt0.Text = drv["ma_nt"].ToString();
            // The flag is true only when the voucher currency equals `M_MA_NT0`, e.g. "VND" vs
            // "VND" gives true and "USD" gives false.
            Voucher_Ma_nt0.Value = drv["ma_nt"].ToString().Equals(JalroTra.StartupBase.M_MA_NT0);

            // Background priority defers the focus request until pending higher-priority
            // dispatcher work such as layout has run, so the box can actually take focus.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                txtMa_kh.IsFocus = true;
            }), System.Windows.Threading.DispatcherPriority.Background);
        }


        /// <summary>
        /// Only fields of the first field layout are searched, and names are trimmed before
        /// comparison; unknown names are ignored.
        /// </summary>
        private void HideColumns(params string[] colNames)
        {
            var cols = GrdCt.FieldLayouts[0].Fields.Where(x => colNames.Contains(x.Name.ToString().Trim())).ToArray();
            foreach (var col in cols)
            {
                if (col != null)
                {
                    col.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!checkValid()) return;
            DialogResult = true;
        }

        /// <summary>
        /// PN2 and `Ma_cts_PKT` codes need no customer. Otherwise the text must be non-empty and
        /// must have matched a lookup row (`RowResult` not null), and focus returns to the box on
        /// failure.
        /// </summary>
        public bool checkValid()
        {
            if (Imex.Ma_ct == "PN2" || Imex.Ma_cts_PKT.Any(x => x.Equals(Imex.Ma_ct))) return true;
            if (string.IsNullOrEmpty(txtMa_kh.Text))
            {
                Ult.Msg.Show(2, "Chưa vào mã nhà cung cấp!");
                txtMa_kh.IsFocus = true;
                return false;
            }
            if (txtMa_kh.RowResult == null)
            {
                Ult.Msg.Show(3, "Mã nhà cung cấp không hợp lệ!");
                txtMa_kh.IsFocus = true;
                return false;
            }
            return true;
        }

        private void txtMa_kh_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // An unmatched code leaves the previously stored names untouched.
            if (txtMa_kh.RowResult == null) return;
            ds.Tables[0].DefaultView[0]["ten_kh"] = txtMa_kh.RowResult["ten_kh"].ToString().Trim();
            ds.Tables[0].DefaultView[0]["ten_kh2"] = txtMa_kh.RowResult["ten_kh2"].ToString().Trim();
        }

        private void txtTk_no_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtTk_no.RowResult == null) return;
            // The label shows the Vietnamese name (`ten_tk`) or the second-language name
            // (`ten_tk2`), according to `IsVie`.
            if (JalroTra.StartupBase.IsVie)
            {
                lblTen_tk_no.Text = txtTk_no.RowResult["ten_tk"].ToString().Trim();
            }
            else
            {
                lblTen_tk_no.Text = txtTk_no.RowResult["ten_tk2"].ToString().Trim();
            }
            UpdateTkNo();
        }

        /// <summary>
        /// For PN2 the chosen account goes into every detail row's `tk_vt`; for BN1 and PC1 it goes
        /// into `tk_i`. Both name columns are copied for all three codes.
        /// </summary>
        void UpdateTkNo()
        {
            if (Imex.Ma_ct != "PN2" && Imex.Ma_ct != "BN1" && Imex.Ma_ct != "PC1") return;
            // `RowResult` is checked again after `SearchInit`, because the loop needs a matched
            // row.
            txtTk_no.SearchInit();
            if (txtTk_no.RowResult == null) return;

            DataRow r = txtTk_no.RowResult;
            DataRowView d = null;
            for (int i = 0; i < ds.Tables[1].DefaultView.Count; i++)
            {
                d = ds.Tables[1].DefaultView[i];
                if (Imex.Ma_ct == "PN2")
                {
                    d["tk_vt"] = r["tk"];
                }
                else
                {
                    d["tk_i"] = r["tk"];
                }
                d["ten_tk"] = r["ten_tk"];
                d["ten_tk2"] = r["ten_tk2"];
            }
        }
    }
}
