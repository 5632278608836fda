/*
 * Lets the user choose a supplier code (ma_ncc) from the StartUp.tbncc table before the main list
 * is used. Loaded fills the combo box and queues the default selection and the focus on OK. OK
 * stores the choice in StartUp.ma_ncc and in the public filter string, then hides the window so
 * the caller can still read its fields. Cancel or closing the window sets isClose instead.
 */
using JalroTra;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using MessageBox = System.Windows.MessageBox;
using Application = System.Windows.Application;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Controls;
using System.Windows.Controls;
using LordeVik;
using LorlaNor;
using System.Windows.Threading;
using SmDefine;

namespace SOQS_HDDT
{
    /// <summary>
    /// Interaction logic for frmLoc.xaml
    /// </summary>
    public partial class frmLoc : SmReport.FormFilter
    {
        public frmLoc()
        {
            InitializeComponent();                       
            LorlaNor.SysFunc.LoadIcon(this);            
            this.BindingSysObj = StartupBase.SysObj;
        }

        /// <summary>
        /// Each row of StartUp.tbncc becomes one combo item whose value is ma_ncc; the shown text
        /// is ten_ncc when StartupBase.M_LAN is "V" and ten_ncc2 otherwise. With a single supplier
        /// the combo is disabled, as there is nothing to choose.
        /// </summary>
        private void FrmfrmLoc_Loaded(object sender, RoutedEventArgs e)
        {
            txtdich_vu_hddt.ItemsSource = StartUp.tbncc.DefaultView;
            txtdich_vu_hddt.ValuePath = "ma_ncc";
            if (StartUp.tbncc.DefaultView.Count == 1)
            {
                txtdich_vu_hddt.IsEnabled = false;
            }
            foreach (DataRow dr in StartUp.tbncc.Rows)
            {
                ExComboBoxDataItem cbi0 = new ExComboBoxDataItem();
                cbi0.DisplayText = StartupBase.M_LAN == "V" ? dr["ten_ncc"].ToString() : dr["ten_ncc2"].ToString();
                cbi0.Value = dr["ma_ncc"].ToString();
                txtdich_vu_hddt.ItemsProvider.Items.Add(cbi0);
            }

            // Both actions are queued at Background priority, so they run after the window's
            // pending higher-priority work rather than during Loaded.
            if (txtdich_vu_hddt.SelectedIndex == -1) 
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { txtdich_vu_hddt.SelectedIndex = 0; }));

            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
           {
               grd.pnlButton.btnOk.Focus();
           }));
        }

        /// <summary>
        /// The caller reads this to tell a cancelled or closed dialog from a confirmed one.
        /// </summary>
        public bool isClose = false;
        public string filter = string.Empty;

        /// <summary>
        /// With a combo value of "3" this appends "ma_ncc = 3" and sets StartUp.ma_ncc to 3;
        /// int.Parse throws if the value is not numeric text.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            filter += string.Format("ma_ncc = {0}", txtdich_vu_hddt.Value);
            StartUp.ma_ncc = int.Parse(txtdich_vu_hddt.Value.ToString()); 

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
            this.Close();
        }
    }
}
