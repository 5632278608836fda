using System;
using System.Windows;
using JalroTra;
using LorlaNor;

namespace INSocthda
{
    /// <summary>
    /// Receipt to make from the invoice (btnTaoPT): kind 1 a cash receipt (PT1), 2 a bank credit
    /// note (BC1). The caller fills the proposed series, number, customer, payer, accounts, amount
    /// and currency; OK (isOk) hands the typed values back, Cancel drops the receipt.
    /// </summary>
    public partial class FrmTaoPT : Form
    {
        public int kind = 1;
        public bool isOk = false;
        public string Ma_nt_ht = string.Empty;
        public string so_hd = string.Empty;
        public string ngay_hd = string.Empty;
        public string filterma_qs = string.Empty;

        public FrmTaoPT()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtKind.Text = kind.ToString();
            txtMa_qs_pt.Filter = filterma_qs;
            if (tbl_ma_nt.Text.Trim() == "") tbl_ma_nt.Text = Ma_nt_ht;
            if (txtlydo_nop.Text.Trim() == "")
                txtlydo_nop.Text = (StartupBase.M_LAN.Equals("V") ? "Thu tiền hóa đơn số " : "Receipt of invoice ") + so_hd + " - " + ngay_hd;
            txtKind.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            decimal tien;
            if (txtKind.Text.Trim() != "1" && txtKind.Text.Trim() != "2")
            {
                txtKind.Focus();
                return;
            }
            if (txtso_ct_pt.Text.Trim() == "")
            {
                txtso_ct_pt.Focus();
                return;
            }
            if (!decimal.TryParse(txt_tien_tt.Text.Trim(), out tien))
            {
                txt_tien_tt.Focus();
                return;
            }
            isOk = true;
            Close();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            isOk = false;
            Close();
        }
    }
}
