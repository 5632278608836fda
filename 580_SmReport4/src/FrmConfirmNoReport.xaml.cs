using System.Windows;
using DalnoLio;

namespace SmReport4
{
    /// <summary>
    /// Shown when the report group has no template (the v4 twin of SmReport.FrmConfirmNoReport).
    /// action tells the caller which button closed it: 1 for Đóng, also when the window is closed
    /// any other way, and 2 for Sửa (open the template list).
    /// </summary>
    public partial class FrmConfirmNoReport : Form
    {
        public int action = 1;

        public FrmConfirmNoReport()
        {
            InitializeComponent();
            if (StartupBase.SysObj != null)
                Title = StartupBase.SysObj.GetSysVar("M_FAST_VER").ToString();
            if (!StartupBase.IsVie)
            {
                lblMessage.Text = "There is no report form. Edit the report form list?";
                BtnEdit.Content = "Edit";
                BtnClose.Content = "Close";
            }
            BtnClose.Focus();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            action = 1;
            Close();
        }

        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            action = 2;
            Close();
        }
    }
}
