/*
 * Shows the rows of a caller-supplied DataTable in a grid dialog and hands back the row the user
 * confirms. The constructor binds the table, sets the title and hides columns by language and lot
 * setting. On Loaded, the voucher currency is read from the first row of the shared transaction
 * data set, and isVisibleField shows or hides the foreign-currency price and discount columns to
 * match. OK stores the active row in drvFrmINSOCTPNF_PN and closes the dialog.
 */
using System;
using System.Windows;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
using SmVcLib4;
using DalnoLio;
using LorlaNor;
using System.Data;
using ZalsaNex;
using Smdmdoc;
using SmErrorLib;
using System.Windows.Controls;

namespace INSOCTPNF
{
    public partial class FrmINSOCTPNF_PN : DalnoLio.Form
    {
        /// <summary>
        /// Set only in Loaded from a window resource, so isVisibleField must not run before the
        /// window has loaded.
        /// </summary>
        CodeValueBindingObject Voucher_Ma_nt0;
        /// <summary>
        /// Stays null unless OK is pressed while a record is active.
        /// </summary>
        public DataRowView drvFrmINSOCTPNF_PN;

        public FrmINSOCTPNF_PN(DataTable tbSource, string ten_vt)
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(FrmINSOCTPNF_PN_Loaded);
            frmINSOCTPNF_PN.Title = SysFunc.Cat_Dau(ten_vt.ToString());
            GrdINSOCTPNF_PN.DataSource = tbSource.DefaultView;

            // Queued at background priority so it runs after pending layout work has built the
            // grid records; Loaded repeats the same first-row selection.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                new Action(() =>
                    {
                        if (this.GrdINSOCTPNF_PN.Records.Count > 0)
                            this.GrdINSOCTPNF_PN.ActiveRecord = this.GrdINSOCTPNF_PN.Records[0];
                    }));
            // With language "V", ten_ct shows and ten_ct2 is hidden; any other value does the
            // reverse.
            if (StartupBase.M_LAN.Equals("V"))
                GrdINSOCTPNF_PN.FieldLayouts[0].Fields["ten_ct2"].Visibility = System.Windows.Visibility.Hidden;
            else
                GrdINSOCTPNF_PN.FieldLayouts[0].Fields["ten_ct"].Visibility = System.Windows.Visibility.Hidden;
            if (StartUpTrans.M_QL_LOT_CK!="1")
                GrdINSOCTPNF_PN.FieldLayouts[0].Fields["lot_nbr"].Visibility = System.Windows.Visibility.Hidden;
        }

        void FrmINSOCTPNF_PN_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            Voucher_Ma_nt0 = (CodeValueBindingObject)frmINSOCTPNF_PN.FindResource("Voucher_Ma_nt0");
            // Needs at least one row in the default view of the first transaction table, or the
            // indexer throws.
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartupBase.M_MA_NT0);

            if (this.GrdINSOCTPNF_PN.Records.Count > 0)
                this.GrdINSOCTPNF_PN.ActiveRecord = this.GrdINSOCTPNF_PN.Records[0];

            GrdINSOCTPNF_PN.Focus();
            isVisibleField();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (GrdINSOCTPNF_PN.ActiveRecord != null)
            {
                drvFrmINSOCTPNF_PN = (GrdINSOCTPNF_PN.ActiveRecord as DataRecord).DataItem as DataRowView;
                Close();
            }
        }

        public void isVisibleField()
        {
            // If the voucher currency equals M_MA_NT0, gia_nt2 and ck_nt are collapsed with a max
            // width of 0; otherwise their max width is reset to each field's declared width.
            if (Voucher_Ma_nt0.Text.Trim().Equals(StartupBase.M_MA_NT0))
            {
                GrdINSOCTPNF_PN.FieldLayouts[0].Fields["gia_nt2"].Visibility = Visibility.Collapsed;
                GrdINSOCTPNF_PN.FieldLayouts[0].Fields["ck_nt"].Visibility = Visibility.Collapsed;
                GrdINSOCTPNF_PN.FieldLayouts[0].Fields["gia_nt2"].Settings.CellMaxWidth = 0;
                GrdINSOCTPNF_PN.FieldLayouts[0].Fields["ck_nt"].Settings.CellMaxWidth = 0;
            }
            else
            {
                GrdINSOCTPNF_PN.FieldLayouts[0].Fields["gia_nt2"].Visibility = Visibility.Visible;
                GrdINSOCTPNF_PN.FieldLayouts[0].Fields["ck_nt"].Visibility = Visibility.Visible;

                GrdINSOCTPNF_PN.FieldLayouts[0].Fields["gia_nt2"].Settings.CellMaxWidth = (double)GrdINSOCTPNF_PN.FieldLayouts[0].Fields["gia_nt2"].Width.Value.Value;
                GrdINSOCTPNF_PN.FieldLayouts[0].Fields["ck_nt"].Settings.CellMaxWidth = (double)GrdINSOCTPNF_PN.FieldLayouts[0].Fields["ck_nt"].Width.Value.Value;
            }
        }

    }
}
