using System.Windows;
using Infragistics.Windows.DataPresenter.Events;

namespace Insoctpng
{
    public partial class FrmInsoctpng
    {
        /// <summary>
        /// Bound in FormTrans_Loaded (ReadonlyBinding "GT;check1Thue"); when it turns true the single
        /// tax line is brought up to date from the header (OnTTT1HdChange).
        /// </summary>
        public static readonly DependencyProperty IsUpdateTTT1hdProperty =
            DependencyProperty.Register("IsUpdateTTT1hd", typeof(bool), typeof(FrmInsoctpng),
                new UIPropertyMetadata(false, OnTTT1HdChange));

        /// <summary>
        /// The voucher shown: its index in the header table (row 0 is the empty voucher the load
        /// procedure returns first) and the one shown before an edit or a new voucher.
        /// </summary>
        public static int iRow = 0;
        public static int OldiRow = 0;

        /// <summary>
        /// Set once the browse fields have been trimmed for M_AP_CK (V_Xem).
        /// </summary>
        public static bool HiddenFieldSetted = false;

        /// <summary>
        /// A new tax line (F4 in the tax grid, or a blank grid that needs its first line), as
        /// GrdCt_AddNewRecord does for the detail grid.
        /// </summary>
        private bool GrdCtgt_AddNewRecord(object sender, EditModeEndedEventArgs e)
        {
            NewRowCtGt();
            return true;
        }

        /// <summary>
        /// The result of get_tienTKKT: the accounts the entry account pairs with and the amount.
        /// </summary>
        private struct TT_Tkkt
        {
            public string dstk_no;
            public decimal tien;
        }
    }
}
