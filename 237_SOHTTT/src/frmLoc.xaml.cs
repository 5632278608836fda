using System;
using System.Data;
using System.Windows;
using System.Windows.Threading;
using Infragistics.Windows.Editors;
using JalroTra;

namespace SOHTTT
{
    /// <summary>
    /// Picks the e-invoice provider whose payment methods the list shows (as SOQS_HDDT's frmLoc
    /// does for its invoice books). OK sets StartUp.ma_ncc and filter and hides the window;
    /// Cancel or closing sets isClose.
    /// </summary>
    public partial class frmLoc : SmReport.FormFilter
    {
        public bool isClose = false;
        public string filter = string.Empty;

        public frmLoc()
        {
            InitializeComponent();
            LorlaNor.SysFunc.LoadIcon(this);
            this.BindingSysObj = StartupBase.SysObj;
        }

        private void FrmLoc_Loaded(object sender, RoutedEventArgs e)
        {
            foreach (DataRow dr in StartUp.tbncc.Rows)
            {
                ComboBoxDataItem item = new ComboBoxDataItem();
                item.DisplayText = StartupBase.M_LAN == "V" ? dr["ten_ncc"].ToString() : dr["ten_ncc2"].ToString();
                item.Value = dr["ma_ncc"].ToString();
                txtdich_vu_hddt.ItemsProvider.Items.Add(item);
            }
            txtdich_vu_hddt.IsEnabled = StartUp.tbncc.Rows.Count != 1;
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                if (txtdich_vu_hddt.SelectedIndex == -1 && StartUp.tbncc.Rows.Count > 0) txtdich_vu_hddt.SelectedIndex = 0;
            }));
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (txtdich_vu_hddt.Value == null) return;
            StartUp.ma_ncc = int.Parse(txtdich_vu_hddt.Value.ToString());
            filter = "ma_ncc = @ma_ncc";
            this.Hide();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            isClose = true;
            this.Close();
        }

        private void FrmLoc_Closed(object sender, EventArgs e)
        {
            isClose = true;
        }
    }
}
