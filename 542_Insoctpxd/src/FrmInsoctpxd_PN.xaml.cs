/*
 * Shows the rows of tbSource in a grid so the user can pick one. OK copies the active row into
 * drvFrmINSOCTPXD_PN and closes the window, while Cancel closes it and leaves that field as it
 * was, so the caller reads the field after the window closes.
 */
using System;
using System.Data;
using System.Windows;
using JalroTra;
using SmVoucherLib;
using SysLib;

namespace Insoctpxd
{
    public partial class FrmInsoctpxd_Pn : Form
    {
        private CodeValueBindingObject Voucher_Ma_nt0;
        public DataRowView drvFrmINSOCTPXD_PN;

        public FrmInsoctpxd_Pn(DataTable tbSource, string ten_vt)
        {
            InitializeComponent();
            Loaded += FrmPoctpxf_PN_Loaded;
            Title = LorlaNor.SysFunc.Cat_Dau(ten_vt.ToString());
            GrdINSOCTPXD_PN.DataSource = tbSource.DefaultView;
            // Exactly one of the two name columns stays visible: "V" hides ten_ct2, and any other
            // value hides ten_ct.
            if (StartUpTrans.M_LAN.Equals("V"))
                GrdINSOCTPXD_PN.FieldLayouts[0].Fields["ten_ct2"].Visibility = Visibility.Collapsed;
            else
                GrdINSOCTPXD_PN.FieldLayouts[0].Fields["ten_ct"].Visibility = Visibility.Collapsed;

            if (StartUpTrans.M_QL_LOT_CK != "1") GrdINSOCTPXD_PN.FieldLayouts[0].Fields["lot_nbr"].Visibility = Visibility.Collapsed;
        }


        private void FrmPoctpxf_PN_Loaded(object sender, RoutedEventArgs e)
        {
            Voucher_Ma_nt0 = (CodeValueBindingObject)FindResource("Voucher_Ma_nt0");
            // This needs at least one row in the first table of DsTrans. Value is true only when
            // that row's ma_nt equals M_ma_nt0.
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString()
                .Equals(StartUpTrans.M_ma_nt0);
            if (GrdINSOCTPXD_PN.Records.Count <= 0) return;
            GrdINSOCTPXD_PN.Focus();
            GrdINSOCTPXD_PN.ActiveRecord = GrdINSOCTPXD_PN.Records[0];
        }


        #region ---Grid Event---

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (GrdINSOCTPXD_PN.ActiveRecord != null)
            {
                // If the active record is not a DataRecord, the field is set to null and the
                // window still closes.
                drvFrmINSOCTPXD_PN =
                    (GrdINSOCTPXD_PN.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord)?.DataItem as
                    DataRowView;
                Close();
            }
        }


        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion

    }
}
