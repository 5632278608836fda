using System;
using System.Windows;
using JalroTra;
using LorlaNor;

namespace ARCTHD7
{
    // Written for 015_ARCTHD7 from its caller FrmARCTHD7.xaml.cs (the receipt asked after saving), adapted
    // from 398_INSocthda's FrmTaoPT, with the two members this caller also uses: tbInfoPT (the receipt
    // already made for the invoice, whose type, book, number, transaction, currency, payer and reason are
    // shown again) and txtMa_nt (the receipt's currency).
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
        public System.Data.DataTable tbInfoPT = null;

        public FrmTaoPT()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtKind.Text = kind.ToString();
            txtMa_qs_pt.Filter = filterma_qs;
            if (tbInfoPT != null && tbInfoPT.Rows.Count == 1)
            {
                System.Data.DataRow pt = tbInfoPT.Rows[0];
                txtKind.Text = pt["ma_ct"].ToString().Trim().Equals("PT1") ? "1" : "2";
                txtMa_gd.Text = pt["ma_gd"].ToString().Trim();
                txtMa_qs_pt.Text = pt["ma_qs"].ToString().Trim();
                txtso_ct_pt.Text = pt["so_ct"].ToString().Trim();
                txtMa_nt.Text = pt["ma_nt"].ToString().Trim();
                txtnguoi_nop.Text = pt["ong_ba"].ToString().Trim();
                txtlydo_nop.Text = pt["dien_giai"].ToString().Trim();
            }
            if (txtMa_nt.Text.Trim() == "") txtMa_nt.Text = Ma_nt_ht;
            if (txtlydo_nop.Text.Trim() == "")
                txtlydo_nop.Text = (StartupBase.M_LAN.Equals("V") ? "Thu tiền hóa đơn số " : "Receipt of invoice ") + so_hd + " - " + ngay_hd;
            txtKind.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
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
            if (txtMa_nt.Text.Trim() == "")
            {
                txtMa_nt.Focus();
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
