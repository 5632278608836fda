/*
 * Lists the given rows in a grid titled from ten_vt; on OK the active row is exposed through
 * drvFrmINSOCTPND_PX and the window closes.
 */
using Infragistics.Windows.DataPresenter;
using System;
using System.Data;
using System.Windows;

namespace INSOCTPND
{
    /// <summary>
    /// Interaction logic for FrmINSOCTPND_PX.xaml
    /// </summary>
    public partial class FrmINSOCTPND_PX
    {
        JalroTra.CodeValueBindingObject Voucher_Ma_nt0;
        /// <summary>
        /// Stays null unless OK is pressed with an active record, so callers can tell a pick from a
        /// plain close.
        /// </summary>
        public DataRowView drvFrmINSOCTPND_PX;

        public FrmINSOCTPND_PX(DataTable tbSource, string ten_vt)
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(FrmINSOCTPND_PX_Loaded);
            frmINSOCTPND_PX.Title = LorlaNor.SysFunc.Cat_Dau(ten_vt.ToString());
            this.GrdINSOCTPND_PX.DataSource = tbSource.DefaultView;
        }

        private void FrmINSOCTPND_PX_Loaded(object sender, RoutedEventArgs e)
        {
            Voucher_Ma_nt0 = (JalroTra.CodeValueBindingObject)frmINSOCTPND_PX.FindResource("Voucher_Ma_nt0");
            Voucher_Ma_nt0.Text = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            // Value is true only when the voucher's ma_nt equals JalroTra.StartupBase.M_MA_NT0.
            Voucher_Ma_nt0.Value = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(JalroTra.StartupBase.M_MA_NT0);

            // Preselecting the first record lets OK work at once; with no records, OK does
            // nothing.
            if (GrdINSOCTPND_PX.Records.Count > 0)
                GrdINSOCTPND_PX.ActiveRecord = GrdINSOCTPND_PX.Records[0];

        }

        void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (GrdINSOCTPND_PX.ActiveRecord != null)
            {
                drvFrmINSOCTPND_PX = (GrdINSOCTPND_PX.ActiveRecord as DataRecord).DataItem as DataRowView;
                this.Close();
            }
        }
    }
}
