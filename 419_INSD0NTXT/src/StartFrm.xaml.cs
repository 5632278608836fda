using System;
using System.Windows;
using System.Windows.Input;
using JalroTra;

namespace INSD0NTXT
{
    /// <summary>
    /// Start filter of the list: warehouse and item, in the opening year. OK puts the condition
    /// in StartUp.preFilter and the warehouse in StartUp.ma_kho (the edit window limits its
    /// warehouse lookup to it), then hides; Cancel, Esc or closing set isClosed, so StartUp loads
    /// nothing. Written after Arsd0's StartFrm, the family's opening-balance list.
    /// </summary>
    public partial class StartFrm : SmReport.FormFilter
    {
        public bool isClosed = false;

        public StartFrm()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            LorlaNor.SysFunc.LoadIcon(this);
            txtMaKho.IsFocus = true;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            StartUp.preFilter = " 1=1 ";
            if (!string.IsNullOrEmpty(txtMaKho.Text.Trim()))
                StartUp.preFilter += " AND ma_kho like '" + txtMaKho.Text.Trim().Replace("'", "''") + "%'";
            if (!string.IsNullOrEmpty(txtMaVT.Text.Trim()))
                StartUp.preFilter += " AND ma_vt like '" + txtMaVT.Text.Trim().Replace("'", "''") + "%'";
            // The year comes from the opening-period date, as 558_INSD0's startfrm.
            StartUp.preFilter += " and nam =" + LorlaNor.NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1);
            StartUp.ma_kho = txtMaKho.Text.Trim();
            // Hidden, not closed: Form_Closed marks a cancel.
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

        private void Form_Closed(object sender, EventArgs e)
        {
            isClosed = true;
        }

        private void txtMaKho_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            lbTenKho.Text = txtMaKho.RowResult == null ? "" : txtMaKho.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_kho" : "ten_kho2"].ToString();
        }

        private void txtMaVT_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            lbTenVT.Text = txtMaVT.RowResult == null ? "" : txtMaVT.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_vt" : "ten_vt2"].ToString();
        }
    }
}
