using System;
using System.Data;
using System.Windows;
using JalroTra;
using SmVoucherLib;

namespace INSocthda
{
    /// <summary>
    /// Pick of the receipt (phiếu nhập) an issued lot comes from: the receipts StartUp.GetPN found
    /// for the item are listed, OK keeps the active one in drvFrmSOCTPNF_PN, Cancel keeps none.
    /// </summary>
    public partial class FrmINSocthda_Pn : Form
    {
        public DataRowView drvFrmSOCTPNF_PN;

        public FrmINSocthda_Pn(DataTable tbSource, string ten_vt)
        {
            InitializeComponent();
            Loaded += FrmINSocthda_Pn_Loaded;
            Title = LorlaNor.SysFunc.Cat_Dau(ten_vt);
            GrdINSocthda_Pn.DataSource = tbSource.DefaultView;
        }

        private void FrmINSocthda_Pn_Loaded(object sender, RoutedEventArgs e)
        {
            if (GrdINSocthda_Pn.Records.Count <= 0) return;
            GrdINSocthda_Pn.Focus();
            GrdINSocthda_Pn.ActiveRecord = GrdINSocthda_Pn.Records[0];
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (GrdINSocthda_Pn.ActiveRecord != null)
            {
                drvFrmSOCTPNF_PN = (GrdINSocthda_Pn.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord)?.DataItem as DataRowView;
                Close();
            }
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
