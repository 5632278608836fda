using System;
using System.Windows;
using System.Windows.Input;
using JalroTra;

namespace GLTHUECT20
{
    /// <summary>
    /// Start window of the output VAT invoice list, in the manner of GLTHUECT30's StartFrm: the
    /// period dates StartUp reads after it closes and the unit, which goes into StartUp.preFilter.
    /// isClosed stays true unless OK was accepted.
    /// </summary>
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
            LorlaNor.SysFunc.LoadIcon(this);
            TxtStartDateTime.Value = Convert.ToDateTime(BindingSysObj.GetSysVar("M_NGAY_CT1"));
            TxtEndDateTime.Value = Convert.ToDateTime(BindingSysObj.GetSysVar("M_NGAY_CT2"));
            txtMa_dvcs.Text = BindingSysObj.M_ma_dvcs;
            txtMa_dvcs.SearchInit();
            txtMa_dvcs_PreviewLostFocus(txtMa_dvcs, null);
            TxtStartDateTime.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (TxtStartDateTime.Value == null || TxtStartDateTime.Value.ToString() == "" || !TxtStartDateTime.IsValueValid)
            {
                ExMessageBox.Show(10, BindingSysObj, "Ngày lọc chứng từ không hợp lệ!");
                TxtStartDateTime.Focus();
                return;
            }
            if (TxtEndDateTime.Value == null || TxtEndDateTime.Value.ToString() == "" || !TxtEndDateTime.IsValueValid)
            {
                ExMessageBox.Show(15, BindingSysObj, "Ngày lọc chứng từ không hợp lệ!");
                TxtEndDateTime.Focus();
                return;
            }
            if (TxtStartDateTime.dValue > TxtEndDateTime.dValue)
            {
                ExMessageBox.Show(20, BindingSysObj, "Ngày lọc chứng từ không hợp lệ!");
                TxtStartDateTime.Focus();
                return;
            }
            if (txtMa_dvcs.Text.Trim() != "" && !txtMa_dvcs.CheckLostFocus())
            {
                ExMessageBox.Show(25, BindingSysObj, "Mã đơn vị không hợp lệ!");
                txtMa_dvcs.IsFocus = true;
                return;
            }

            StartUp.preFilter = "1=1 ";
            if (txtMa_dvcs.Text.Trim() != "")
                StartUp.preFilter += " AND ma_dvcs = '" + txtMa_dvcs.Text.Trim().Replace("'", "''") + "'";
            BindingSysObj.SetSysvar("M_NGAY_CT1", TxtStartDateTime.dValue);
            BindingSysObj.SetSysvar("M_NGAY_CT2", TxtEndDateTime.dValue);
            isClosed = false;
            Close();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            isClosed = true;
            Close();
        }

        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                isClosed = true;
                Close();
            }
        }

        private void txtMa_dvcs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtMa_dvcs.RowResult == null || txtMa_dvcs.Text.Trim() == "")
                txtTen_dvcs.Text = "";
            else
                txtTen_dvcs.Text = txtMa_dvcs.RowResult[StartupBase.M_LAN == "V" ? "ten_dvcs" : "ten_dvcs2"].ToString();
        }
    }
}
