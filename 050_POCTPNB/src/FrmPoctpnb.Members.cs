using System;
using System.Data;
using System.Linq;
using DalnoLio;
using SmVcLib4;

namespace POCTPNB
{
    /// <summary>
    /// The constructor and the fields of the voucher window that its code pieces read and that no
    /// piece declares: the binding objects of the XAML resources (taken in FormTrans_Loaded), the
    /// code lookup of pasted lines, the backup that Cancel restores, and the small state flags.
    /// </summary>
    public partial class FrmPoctpnb
    {
        // Read by BindingReadonly, which has no window at hand.
        public static CodeValueBindingObject IsInEditMode;
        private CodeValueBindingObject ChkAllSuaGia;
        private CodeValueBindingObject Voucher_Ma_nt0;
        private CodeValueBindingObject Voucher_Lan0;
        private CodeValueBindingObject IsCheckedSua_tien;
        private CodeValueBindingObject IsCheckedCo_ck;
        private CodeValueBindingObject SD_THUE_DB;
        private CodeValueBindingObject Sd2Dvt;
        private CodeValueBindingObject CustomerNameFieldEditable;
        private CodeValueBindingObject SuaThongtinOngBa;

        // Codes of pasted lines (dmvt, dmkh, v_dmthue30), loaded per paste.
        private CodeChecker dsdm = new CodeChecker();
        // Result of StartUp.CheckData at save time.
        private DataSet dsCheckData;
        // The voucher as it was when editing began; Cancel puts it back.
        private DataSet DsBackup;
        // The currency the grid columns were last set up for.
        private string LastFC;
        // Warehouse of the first line, carried to new lines.
        private string Old_ma_kho;
        private bool isDetail;
        private bool IsInternalSetSua_gia;
        private bool txtDiaChiFocusable;
        // Payment records linked to this receipt (see TablePB).
        private DataTable tblpb;
        private readonly HiddenValueChecker VcChecker = new HiddenValueChecker();

        public FrmPoctpnb()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Copies the current voucher (its header row and the rows of its detail and VAT tables)
        /// into DsBackup, in the shape V_Huy merges back.
        /// </summary>
        private void BackupVoucher()
        {
            string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
            var ds = new DataSet();
            for (int i = 0; i < 3; i++)
            {
                DataTable src = StartUpTrans.DsTrans.Tables[i];
                DataTable copy = src.Clone();
                foreach (DataRow r in src.Select("stt_rec = '" + stt_rec.Replace("'", "''") + "'"))
                    copy.ImportRow(r);
                ds.Tables.Add(copy);
            }
            DsBackup = ds;
        }

        /// <summary>
        /// Values the screen hides from the user. With discounts switched off (M_AP_CK = 0) the
        /// discount columns and totals are collapsed; the answer is whether the voucher's lines
        /// still carry a discount. The caller decides what follows.
        /// </summary>
        private sealed class HiddenValueChecker
        {
            public bool ContainsHiddenValues(bool discountShown)
            {
                if (discountShown) return false;
                return StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>()
                    .Any(r => Sys.Data.ToDec(r["ck_nt"]) != 0 || Sys.Data.ToDec(r["ck"]) != 0);
            }
        }
    }

    /// <summary>
    /// The stock valuation of an item, as the item list's gia_ton holds it.
    /// </summary>
    internal static class GiaVT
    {
        // 3 = first in, first out (NTXT), as the sibling vouchers test it.
        public static bool IsNTXT(object gia_ton)
        {
            return Sys.Data.ToInt(gia_ton) == 3;
        }
    }
}
