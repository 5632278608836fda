/*
 * A picker window that shows the given table in a grid and returns the row the user confirms. On
 * load it sets the title from the passed name, stores the first transaction row's currency code in
 * a bound resource, and selects the first record. It then shows or hides the foreign-price column;
 * OK stores the active record's row and closes.
 */
using System;
using System.Data;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using DalnoLio;
using LorlaNor;
using SmVcLib4;

namespace Poctpna
{
    /// <summary>
    /// Interaction logic for FrmPOCTPNA_PX.xaml
    /// </summary>
    public partial class FrmPoctpna_PX
    {
        private CodeValueBindingObject Voucher_Ma_nt0;
        /// <summary>
        /// Stays null if the window closes without OK on an active record; callers read it
        /// afterwards.
        /// </summary>
        public DataRowView selectedRow;
        private string tenVt= string.Empty;
        public FrmPoctpna_PX(DataTable tbSource, string ten_vt)
        {
            InitializeComponent();
            Loaded += FrmPoctpna_PX_Loaded;
            tenVt = ten_vt;
            GrdPOCTPNA_PX.DataSource = tbSource.DefaultView;
        }

        private void FrmPoctpna_PX_Loaded(object sender, RoutedEventArgs e)
        {
            frmPOCTPNA_PX.Title = SysFunc.Cat_Dau(tenVt.ToString());
            Voucher_Ma_nt0 = (CodeValueBindingObject)frmPOCTPNA_PX.FindResource("Voucher_Ma_nt0");
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartupBase.M_MA_NT0);

            if (GrdPOCTPNA_PX.Records.Count > 0) GrdPOCTPNA_PX.ActiveRecord = GrdPOCTPNA_PX.Records[0];
            // Must follow the Voucher_Ma_nt0 assignment, because IsVisibleField reads its Text.
            IsVisibleField();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (GrdPOCTPNA_PX.ActiveRecord == null) return;
            selectedRow = (GrdPOCTPNA_PX.ActiveRecord as DataRecord).DataItem as DataRowView;
            Close();
        }

        public void IsVisibleField()
        {
            if (Voucher_Ma_nt0.Text.Trim().Equals(StartupBase.M_MA_NT0))
            {
                GrdPOCTPNA_PX.FieldLayouts[0].Fields["gia_nt"].Visibility = Visibility.Hidden;
                // Hidden still reserves the column's space, so the max width of 0 collapses it.
                GrdPOCTPNA_PX.FieldLayouts[0].Fields["gia_nt"].Settings.CellMaxWidth = 0;
            }
            else
            {
                GrdPOCTPNA_PX.FieldLayouts[0].Fields["gia_nt"].Visibility = Visibility.Visible;
                GrdPOCTPNA_PX.FieldLayouts[0].Fields["gia_nt"].Settings.CellMaxWidth = GrdPOCTPNA_PX.FieldLayouts[0].Fields["gia_nt"].Width.Value.Value;
            }
        }

    }
}
