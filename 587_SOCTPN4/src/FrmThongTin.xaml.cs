// Written for 587_SOCTPN4 from its caller FrmSOCTPN4.HeaderFieldEvents.cs:626 (the values it hands over, GridLayout12, ShowDialog).
using System.Windows;
using System.Windows.Input;
using JalroTra;

namespace SOCTPN4
{
    /// <summary>
    /// Shows the promotion totals of the voucher: quantity, amount and tax, formatted with the
    /// program's number options (M_IP_SL, M_IP_TIEN, M_IP_TIEN_NT).
    /// </summary>
    public partial class FrmThongTin : Form
    {
        public decimal so_luong_km { get; set; }
        public decimal t_tien_km_nt { get; set; }
        public decimal t_tien_km { get; set; }
        public decimal t_thue_km_nt { get; set; }
        public decimal t_thue_km { get; set; }

        public FrmThongTin()
        {
            InitializeComponent();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            string ip_sl = StartupBase.SysObj.GetOption("M_IP_SL").ToString();
            string ip_tien = StartupBase.SysObj.GetOption("M_IP_TIEN").ToString();
            string ip_tien_nt = StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString();
            txtso_luong_km.Text = so_luong_km.ToString(ip_sl);
            txtt_tien_km.Text = t_tien_km.ToString(ip_tien);
            txtt_thue_km.Text = t_thue_km.ToString(ip_tien);
            txtt_tien_km_nt.Text = t_tien_km_nt.ToString(ip_tien_nt);
            txtt_thue_km_nt.Text = t_thue_km_nt.ToString(ip_tien_nt);
            btnClose.Focus();
        }

        private void Form_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
