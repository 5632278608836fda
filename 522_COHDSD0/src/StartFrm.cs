/*
 * Modal dialog that collects the opening period date and the unit code before the list loads. On
 * load it copies StartUp.M_NGAY_KY1 and StartUp.M_MA_DVCS into the editors and shows the unit
 * name. OK writes both values back and hides the window, leaving isClose false. Cancel or closing
 * the window sets isClose, which StartUp.Run checks after ShowDialog so it stops before loading
 * anything.
 */
using System;
using System.Windows;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FormBrowse1;
using DalnoLio;
using ZalsaNex;
using SysObject = SysLib.SysObject;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using System.Diagnostics;
using System.Dynamic;

namespace COHDSD0
{
    public partial class StartFrm : Form
    {
        /// <summary>
        /// Only the OK path leaves this false, because both the Cancel handler and the Closed
        /// handler set it to true.
        /// </summary>
        public bool isClose = false;

        public StartFrm()
        {
            InitializeComponent();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            SysFunc.LoadIcon(this);
            BindingSysObj = DalnoLio.StartupBase.SysObj;
            txtNgayKy1.Value = StartUp.M_NGAY_KY1;
            txtMaDonVi.Text = StartUp.M_MA_DVCS;
            // SearchInit runs after Text is set, so RowResult matches the stored unit code; if no
            // row matches, the label keeps its current text.
            txtMaDonVi.SearchInit();
            if (txtMaDonVi.RowResult != null)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    lblTenDonVi.Text = txtMaDonVi.RowResult["ten_dvcs"].ToString();
                else
                    lblTenDonVi.Text = txtMaDonVi.RowResult["ten_dvcs2"].ToString();
            }
            txtNgayKy1.Focus();
        }

        #region Process Event of confirmGridView
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // A value that is not a DateTime, such as an empty editor, leaves the stored date
            // unchanged, while the unit code is always copied after trimming, even when it is
            // empty.
            if (txtNgayKy1.Value is DateTime) StartUp.M_NGAY_KY1 = (DateTime)txtNgayKy1.Value;
            StartUp.M_MA_DVCS = txtMaDonVi.Text.Trim();
            this.Hide();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            isClose = true;
            this.Close();
        }

        private void Form_Closed(object sender, EventArgs e)
        {
            // Any kind of close, including the title bar, counts as a cancel. Unless the process
            // has the host name checked here, the whole application is shut down.
            isClose = true;

            // Neu chay trong ZalnoVel thi khong shutdown
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// Refreshes the unit name whenever the code editor loses focus; when no row matches, the
        /// label is cleared.
        /// </summary>
        private void txtMaDonVi_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (txtMaDonVi.RowResult == null)
                lblTenDonVi.Text = "";
            else
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    lblTenDonVi.Text = txtMaDonVi.RowResult["ten_dvcs"].ToString();
                else
                    lblTenDonVi.Text = txtMaDonVi.RowResult["ten_dvcs2"].ToString();
            }
        }
        #endregion

    }
}
