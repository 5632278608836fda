/*
 * Lets the user pick a source row for a detail line: a grid lists the rows of tbSource,
 * preselected on the row whose stt_rec and stt_rec0 match the line's stt_rec_pn and stt_rec0pn.
 * Confirming copies the chosen row's gia and gia_nt into the detail record, recomputes tien and
 * tien_nt from so_luong, stores the link keys back, and sets isOk so the caller can tell a
 * confirmed pick from a plain close. The constructor captures the row index and currency; the
 * Loaded handler applies them to the grid and to the XAML resources.
 */
using System.Windows.Controls;
using INCTPXE.Properties;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using JalroTra;
using SmVoucherLib;
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using LordeVik;
using CheckBox = System.Windows.Controls.CheckBox;
using TextBox = System.Windows.Controls.TextBox;

namespace INCTPXE
{
    #region FrmINCTPXE_PN
    public partial class FrmINCTPXE_PN
    {
        private CodeValueBindingObject Voucher_Ma_nt0;
        private CodeValueBindingObject Voucher_Lan0;
        /// <summary>
        /// Position in tbSource of the row matching the detail line; stays 0 when none matches, so
        /// the first grid row is selected.
        /// </summary>
        private Int32 indexRow;
        private DataRecord mainrecord;
        private String currentMa_nt;
        /// <summary>
        /// Set only when a row was confirmed; closing with Escape leaves it false.
        /// </summary>
        public bool isOk;
        public FrmINCTPXE_PN(DataTable tbSource, Record recordCT, CodeValueBindingObject VMa_nt0)
        {
            InitializeComponent();
            LorlaNor.SysFunc.LoadIcon(this);
            Loaded += FrmINCTPXE_PN_Loaded;
            GrdGia.DataSource = tbSource.DefaultView;
            DataRowView drVCT = (recordCT as DataRecord).DataItem as DataRowView;
            Title = Title = LorlaNor.SysFunc.Cat_Dau(StartUpTrans.M_LAN.Equals("V") ? drVCT["ten_vt"].ToString() : drVCT["ten_vt2"].ToString());
            // Looks up the detail line's current link (stt_rec_pn, stt_rec0pn) among the source
            // rows; Take(1) keeps only the first match.
            var tk =
                tbSource.AsEnumerable().Where(
                    b => b.Field<String>("stt_rec").Equals(drVCT["stt_rec_pn"].ToString()) &&
                         b.Field<String>("stt_rec0").Equals(drVCT["stt_rec0pn"].ToString())).Select(c => c).Take(1);
            if (tk != null)
            {
                if (tk.ToArray().Count() > 0)
                    indexRow = tbSource.Rows.IndexOf(tk.ToArray()[0]);
            }
            if (indexRow < 0)
                indexRow = 0;
            mainrecord = recordCT as DataRecord;
            // Currency code kept until Loaded, where it is pushed into the Voucher_Ma_nt0 resource
            // that SetVisibleField reads.
            currentMa_nt = VMa_nt0.Text;
        }
        private void FrmINCTPXE_PN_Loaded(object sender, RoutedEventArgs e)
        {
            Voucher_Ma_nt0 = (CodeValueBindingObject)FindResource("Voucher_Ma_nt0");
            Voucher_Ma_nt0.Text = currentMa_nt;
            Voucher_Lan0 = (CodeValueBindingObject)FindResource("Voucher_Lan0");
            Voucher_Lan0.Value = StartUpTrans.M_LAN.Equals("V");
            // Indexing Records on an empty grid would throw, so the preselection is skipped when
            // there are no rows.
            if (GrdGia.Records.Count > 0)
            {
                GrdGia.ActiveRecord = GrdGia.Records[indexRow];
                GrdGia.Focus();
            }
            this.SetVisibleField();
        }
        /// <summary>
        /// Hides gia_nt when the form's currency equals the base currency M_ma_nt0; CellMaxWidth 0
        /// collapses the column's space, and showing it restores the limit from the field's own
        /// Width, which therefore has to be set in the layout.
        /// </summary>
        private void SetVisibleField()
        {
            if (Voucher_Ma_nt0.Text.Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
            {
                GrdGia.FieldLayouts[0].Fields["gia_nt"].Visibility = Visibility.Hidden;
                GrdGia.FieldLayouts[0].Fields["gia_nt"].Settings.CellMaxWidth = 0;
            }
            else
            {
                GrdGia.FieldLayouts[0].Fields["gia_nt"].Visibility = Visibility.Visible;
                GrdGia.FieldLayouts[0].Fields["gia_nt"].Settings.CellMaxWidth = GrdGia.FieldLayouts[0].Fields["gia_nt"].Width.Value.Value;
            }
        }
		
        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {
            if (GrdGia.ActiveRecord != null)
            {
                var source = (GrdGia.ActiveRecord as DataRecord).DataItem as DataRowView;
                decimal gia, gia_nt, so_luong;
                // A value that fails to parse leaves the variable at 0, so a blank price or
                // quantity gives 0 amounts instead of an error.
                Decimal.TryParse(source["gia"].ToString(),out gia);                
                Decimal.TryParse(source["gia_nt"].ToString(), out gia_nt);                
                Decimal.TryParse(mainrecord.Cells["so_luong"].Value.ToString(),out so_luong);                            
                mainrecord.Cells["gia"].Value = gia;
                // When the voucher's currency (first row of DsTrans table 0) is the base currency,
                // the foreign price is set to the base price gia.
                mainrecord.Cells["gia_nt"].Value = StartUpTrans.M_ma_nt0.Trim().Equals(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim())?gia:gia_nt;            
                                                                            
                // Example: gia 12.5 and so_luong 4 give tien 50, rounded with M_ROUND.
                mainrecord.Cells["tien"].Value = LorlaNor.SysFunc.Round((gia*so_luong), StartUpTrans.M_ROUND);
                // In a foreign-currency voucher tien_nt uses gia_nt and M_ROUND_NT; otherwise it
                // is computed exactly like tien.
                if (!StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                {
                    mainrecord.Cells["tien_nt"].Value = LorlaNor.SysFunc.Round((gia_nt * so_luong), StartUpTrans.M_ROUND_NT);
                }
                else
                {
                    mainrecord.Cells["tien_nt"].Value = LorlaNor.SysFunc.Round((gia * so_luong), StartUpTrans.M_ROUND);
                }
                // Records which source row was chosen, so reopening the form preselects it through
                // the constructor's lookup.
                mainrecord.Cells["stt_rec_pn"].Value = source["stt_rec"];
                mainrecord.Cells["stt_rec0pn"].Value = source["stt_rec0"];

                isOk = true;
                Close();
            }
        }
        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:                    
                    Close();
                    break;                
            }
        }
    }

    #endregion
}
