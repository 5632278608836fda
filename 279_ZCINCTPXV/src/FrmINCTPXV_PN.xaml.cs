using System;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LorlaNor;
using JalroTra;
using SmVoucherLib;
using InvtLib;
using SmErrorLib;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using System.Windows.Interop;


namespace ZCINCTPXV
{
    /// <summary>
    /// Interaction logic for FrmINCTPXV_PN.xaml
    /// </summary>
    public partial class FrmINCTPXV_PN : Form
    {
        private CodeValueBindingObject Voucher_Ma_nt0;
        private CodeValueBindingObject Voucher_Lan0;
        private int indexRow = 0;
        public bool isOk = false;
        private string currentMa_nt;
        private DataRecord mainrecord = null;

        /// <summary>
        /// Preselects the receipt line already linked to this issue line through
        /// stt_rec_pn/stt_rec0pn, and otherwise the first row.
        /// </summary>
        public FrmINCTPXV_PN(DataTable tbSource, Record recordCT, CodeValueBindingObject VMa_nt0)
        {
            InitializeComponent();
            {
                DataRowView drVCT = (recordCT as DataRecord).DataItem as DataRowView;

                this.Title = Title = LorlaNor.SysFunc.Cat_Dau(SmVoucherLib.StartUpTrans.M_LAN.Equals("V") ? drVCT["ten_vt"].ToString() : drVCT["ten_vt2"].ToString());
                var rowsFound =
                from b in tbSource.AsEnumerable()
                where b.Field<string>("stt_rec").Equals(drVCT["stt_rec_pn"].ToString()) && b.Field<string>("stt_rec0").Equals(drVCT["stt_rec0pn"].ToString())
                select b;
                DataRow drow = rowsFound.ToArray().Count() > 0 ? rowsFound.ToArray()[0] : null;

                if (drow != null)
                    indexRow = tbSource.Rows.IndexOf(drow);
                else
                    indexRow = 0;
            }
            // Records follow DefaultView order, so the table row index matches the grid only while
            // the view is unsorted and unfiltered.
            GrdGia.DataSource = tbSource.DefaultView;
            this.Loaded += new RoutedEventHandler(FrmINCTPXV_PN_Loaded);
            if (indexRow < 0)
                indexRow = 0;
            mainrecord = recordCT as DataRecord;
            //Lay tham so ma_nt tu form xuat
            currentMa_nt = VMa_nt0.Text;
            // The lot column appears only when lot tracking is set to "1".
            if (StartUpTrans.M_QL_LOT_CK != "1") GrdGia.FieldLayouts[0].Fields["lot_nbr"].Visibility = Visibility.Collapsed;

        }
        void FrmINCTPXV_PN_Loaded(object sender, RoutedEventArgs e)
        {
            Voucher_Ma_nt0 = (CodeValueBindingObject)this.FindResource("Voucher_Ma_nt0");
            Voucher_Ma_nt0.Text = currentMa_nt;
            Voucher_Lan0 = (CodeValueBindingObject)this.FindResource("Voucher_Lan0");
            Voucher_Lan0.Value = StartUpTrans.M_LAN.Equals("V");
            if (GrdGia.Records.Count > 0)
            {
                GrdGia.ActiveRecord = GrdGia.Records[indexRow];
                GrdGia.Focus();
            }
        }
        /// <summary>
        /// Copies the chosen receipt price onto the issue line and recomputes amounts. When the
        /// voucher currency equals the base currency, gia_nt takes the local price. With gia 12.5
        /// and so_luong 4, tien is 50. Values that fail to parse count as 0.
        /// </summary>
        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {
            if (GrdGia.ActiveRecord != null)
            {
                DataRowView drPN = (GrdGia.ActiveRecord as DataRecord).DataItem as DataRowView;
                DataRowView drSUA = mainrecord.DataItem as DataRowView;
                decimal gia = 0, gia_nt = 0,so_luong=0;
                decimal.TryParse(drPN["gia"].ToString(), out gia);
                decimal.TryParse(drPN["gia_nt"].ToString(), out gia_nt);
                decimal.TryParse(mainrecord.Cells["so_luong"].Value.ToString(), out so_luong);

                drSUA["gia"] = gia;
                drSUA["gia_nt"] = StartupBase.M_MA_NT0.Trim().Equals(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim()) ? gia : gia_nt;
                drSUA["tien"] = LorlaNor.SysFunc.Round(gia * so_luong, StartUpTrans.M_ROUND);

                // Foreign amounts round with M_ROUND_NT; base-currency amounts round with M_ROUND.
                if (!StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim().Equals(StartupBase.M_MA_NT0.Trim()))
                {
                    drSUA["tien_nt"] = LorlaNor.SysFunc.Round(gia_nt * so_luong, StartUpTrans.M_ROUND_NT);
                }
                else
                {
                    drSUA["tien_nt"] = LorlaNor.SysFunc.Round(gia * so_luong, StartUpTrans.M_ROUND);
                }
                // Storing the link lets the next opening of this dialog preselect the same receipt
                // line.
                mainrecord.Cells["stt_rec_pn"].Value = drPN["stt_rec"];
                mainrecord.Cells["stt_rec0pn"].Value = drPN["stt_rec0"];
                isOk = true;
                Close();
            }
        }

        /// <summary>
        /// Escape closes with isOk still false, leaving the issue line unchanged.
        /// </summary>
        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    Close();
                    break;
                default:
                    break;
            }
        }
    }
}
