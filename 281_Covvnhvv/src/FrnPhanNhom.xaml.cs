/*
 * Dialog for picking a group. The txtNhvv lookup fills a name label when focus leaves it, and OK
 * or Cancel records the choice in IsNhan before the window closes.
 */
using System.Data.SqlClient;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using JalroTra;
using LordeVik;
using LorlaNor;
using SmReport;
using SmErrorLib;

namespace Covvnhvv
{
    /// <summary>
    /// Interaction logic for FrnPhanNhom.xaml
    /// </summary>
    public partial class FrnPhanNhom
    {

        /// <summary>
        /// Read by the caller after Close; it stays false unless OK was pressed.
        /// </summary>
        public bool IsNhan = false;
        public FrnPhanNhom()
        {
            InitializeComponent();
            BindingSysObj = JalroTra.StartupBase.SysObj;
            SysFunc.LoadIcon(this);
        }

        private void FormList_Loaded(object sender, RoutedEventArgs e)
        {
            BindingSysObj = StartupBase.SysObj;
            txtNhvv.IsFocus = true;
        }

        private void txtNhvv_LostFocus(object sender, RoutedEventArgs e)
        {
            // The name comes from ten_nh when M_LAN is "V" and from ten_nh2 otherwise; it is
            // cleared when the lookup has no row.
            if (txtNhvv != null)
                if (txtNhvv.RowResult != null)
                {
                    if (StartupBase.M_LAN == "V")
                        tblTen_nh.Text = txtNhvv.RowResult["ten_nh"].ToString();
                    else
                        tblTen_nh.Text = txtNhvv.RowResult["ten_nh2"].ToString();
                }
                else tblTen_nh.Text = "";
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            IsNhan = true;
            Close();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            IsNhan = false;
            Close();
        }
    }
}
