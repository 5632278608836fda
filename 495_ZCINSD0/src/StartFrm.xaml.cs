// Written for 495_ZCINSD0 (no part holds its StartFrm), after 089_Arsd0's: the opening-balance filter. OK builds
// StartUp.preFilter (warehouse, item and job prefixes, the year of M_NGAY_KY1), keeps the warehouse and job in
// StartUp.ma_kho / ma_vv, clears isClosed and hides the window so Run loads the browse; isClosed starts set, so
// Cancel, Esc and the X end the module.
using System.Windows;
using System.Windows.Input;
using LorlaNor;
using JalroTra;

namespace ZCINSD0
{
    public partial class StartFrm : SmReport.FormFilter
    {
        public bool isClosed = true;

        public StartFrm()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            SysFunc.LoadIcon(this);
            txtNgay_Ky1.Text = StartUp.M_NGAY_KY1.ToShortDateString();
            txtMaKho.IsFocus = true;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            StartUp.ma_kho = txtMaKho.Text.Trim();
            StartUp.ma_vv = txtMaVv.Text.Trim();
            StartUp.preFilter = " 1=1 ";
            if (StartUp.ma_kho != "")
                StartUp.preFilter += " AND ma_kho like '" + StartUp.ma_kho.Replace("'", "''") + "%'";
            if (txtMaVT.Text.Trim() != "")
                StartUp.preFilter += " AND ma_vt like '" + txtMaVT.Text.Trim().Replace("'", "''") + "%'";
            if (StartUp.ma_vv != "")
                StartUp.preFilter += " AND ma_vv like '" + StartUp.ma_vv.Replace("'", "''") + "%'";
            StartUp.preFilter += " AND nam = " + NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1);
            isClosed = false;
            this.Hide();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            isClosed = true;
            this.Close();
        }

        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape))
            {
                isClosed = true;
                this.Close();
            }
        }

        private void txtMaKho_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            lbTenKho.Text = txtMaKho.RowResult == null ? "" : txtMaKho.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_kho" : "ten_kho2"].ToString();
        }

        private void txtMaVT_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            lbTenVT.Text = txtMaVT.RowResult == null ? "" : txtMaVT.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_vt" : "ten_vt2"].ToString();
        }

        private void txtMaVv_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            lbTenVv.Text = txtMaVv.RowResult == null ? "" : txtMaVv.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_vv" : "ten_vv2"].ToString();
        }
    }
}
