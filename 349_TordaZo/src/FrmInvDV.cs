/*
 * Edits one invoice voucher held in a DataSet that the caller assigns through DataSource before
 * the window loads. Table 0 is the header, read and written through its first DefaultView row;
 * table 1 holds the detail lines shown in GrdCt; table 2 is only passed to the stt_rec0
 * renumbering. OK closes with DialogResult true only after the supplier code resolves to a record.
 * For voucher type "PN1" an account field is shown, and leaving it copies the chosen account onto
 * every detail line.
 */
using System;
using System.Data;
using JalroTra;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter.Events;

namespace TordaZo
{
    public partial class FrmInvDV : Form
    {
        CodeValueBindingObject Voucher_Lan0;
        CodeValueBindingObject Voucher_Ma_nt0;

        public FrmInvDV()
        {
            InitializeComponent();

            // FindResource throws if the key is not defined in the window's resources;
            // Voucher_Lan0.Value is true only when the current language code is "V".
            Voucher_Lan0 = (CodeValueBindingObject)this.FindResource("Voucher_Lan0");
            Voucher_Lan0.Value = StartupBase.M_LAN.Equals("V");

            Voucher_Ma_nt0 = (CodeValueBindingObject)this.FindResource("Voucher_Ma_nt0");

            if (!StartupBase.IsVie) this.Title = "Invoice";

            // For every type but PN1 the account row is hidden, and the first layout row is fixed
            // at 65 so the freed space closes up.
            if (Imex.Ma_ct != "PN1")
            {
                lblTk_no.Visibility = Visibility.Collapsed;
                txtTk_no.Visibility = Visibility.Collapsed;
                lblTen_tk_no.Visibility = Visibility.Collapsed;
                gridLayout00.RowDefinitions[0].Height = new GridLength(65);
            }
        }

        private DataSet ds;
        public DataSet DataSource { get { return ds; } set { ds = value; } }

        /// <summary>
        /// Định nghĩa lại stt_rec0 theo STT trong DS va khoi tạo stt_rec0
        /// </summary>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // With no header row nothing is bound and no renumbering happens, which leaves the
            // grids unbound; a null DataSource would throw here.
            if (ds.Tables[0].Rows.Count == 0) return;

            //Dinh nghia lai stt_rec0
            Ult.ReorderSttrec0(ds.Tables[0].DefaultView[0]["stt_rec"].ToString(), ds.Tables[1], ds.Tables[2]);

            this.grdMain.DataContext = ds.Tables[0].DefaultView;
            this.GrdCt.DataSource = ds.Tables[1].DefaultView;

            ds.Tables[1].DefaultView.Sort = "stt_rec0";

            //khoi tạo ma_nt
            Voucher_Ma_nt0.Text = ds.Tables[0].DefaultView[0]["ma_nt"].ToString();
            // True only when the voucher currency equals M_MA_NT0; Text keeps the currency code
            // itself.
            Voucher_Ma_nt0.Value = ds.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartupBase.M_MA_NT0);

            // Do focus sau khong can doi den tab layout khi object ve xong, vi DataContext gan sau , khi dkien *.IsFocus = true; se ko tac dung
            Dispatcher.BeginInvoke(new Action(() =>
            {
                txtMa_kh.IsFocus = true;
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Xác nhận cập nhật hóa đơn, đóng form
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!checkValid()) return;

            this.DialogResult = true;
        }
        
        /// <summary>
        /// Kiểm tra valid trước khi cập nhật.
        /// </summary>
        public bool checkValid()
        {
            if (string.IsNullOrEmpty(txtMa_kh.Text))
            {
                Ult.Msg.Show(2, "Chưa vào mã nhà cung cấp!");
                txtMa_kh.IsFocus = true;
                return false;
            }
            // Non-empty text with no RowResult means the typed code did not match a supplier
            // record, so it is rejected separately with message 3.
            if (txtMa_kh.RowResult == null)
            {
                Ult.Msg.Show(3, "Mã nhà cung cấp không hợp lệ!");
                txtMa_kh.IsFocus = true;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Update tên theo mã.
        /// </summary>
        private void txtMa_kh_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // When the code did not resolve, the header keeps its previous names rather than being
            // cleared.
            if (txtMa_kh.RowResult == null) return;
            ds.Tables[0].DefaultView[0]["ten_kh"] = txtMa_kh.RowResult["ten_kh"].ToString().Trim();
            ds.Tables[0].DefaultView[0]["ten_kh2"] = txtMa_kh.RowResult["ten_kh2"].ToString().Trim();
        }

        private void txtTk_no_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (txtTk_no.RowResult == null) return;
            if (StartupBase.IsVie)
                lblTen_tk_no.Text = txtTk_no.RowResult["ten_tk"].ToString().Trim();
            else
                lblTen_tk_no.Text = txtTk_no.RowResult["ten_tk2"].ToString().Trim();

            // Nhap truc tiep tk vat tu
            UpdateTkNo();
        }

        private void UpdateTkNo()
        {
            // Outside PN1 the detail lines keep their own accounts, even though the focus handler
            // has already filled the name label.
            if (Imex.Ma_ct != "PN1") return;

            // SearchInit runs before RowResult is read again, and a null result leaves the detail
            // lines unchanged.
            this.txtTk_no.SearchInit();
            if (this.txtTk_no.RowResult == null) return;

            DataRow row = this.txtTk_no.RowResult;

            DataRowView rowView = null;
            // Only rows visible through table 1's DefaultView are updated, and all three fields
            // are overwritten, so any per-line tk_vt set earlier is replaced.
            for (int i = 0; i < ds.Tables[1].DefaultView.Count; i++)
            {
                rowView = ds.Tables[1].DefaultView[i];
                rowView["tk_vt"] = row["tk"];
                rowView["ten_tk"] = row["ten_tk"];
                rowView["ten_tk2"] = row["ten_tk2"];
            }
        }
    }
}
