/*
 * Static entry points that turn supplier invoices into voucher data. A voucher code chooses both
 * the filter dialog and the importer: `ImportInv` uses files from `Ult.GetFiles`, while
 * `ImportHddv` first lets the user filter and pick invoices in two dialogs. Both store the code in
 * the shared static `Ma_ct`, which `FrmInvTM` and other code read afterwards, so an import must
 * run before those consumers. Failures are reported in a message box and, like cancelled dialogs
 * or unknown codes, end in a null result. The filter values the user confirms are also kept in
 * `Hddv.Loc`.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;

namespace TordaZo
{
    public class Imex
    {
        /// <summary>
        /// Voucher codes for which a customer is optional on `FrmInvTM`.
        /// </summary>
        internal static readonly string[] Ma_cts_PKT = new[] { "PK1", "PN9" };

        public static int M_AP_CK = 1;

        public static int M_AR_CK = 1;

        public static string Ma_ct = "";

        /// <summary>
        /// Read once when the type is first initialised, so the option is fetched from `SysObj`
        /// before any member of this class can be used.
        /// </summary>
        public static string M_THU_HO_NCT = JalroTra.StartupBase.SysObj.GetOption("M_THU_HO_NCT").ToString().Trim();

        /// <summary>
        /// Returns the dataset built by the importer chosen for `ma_ct`, or null for a code not in
        /// the switch or when an exception is caught.
        /// </summary>
        public static DataSet ImportInv(string stt_rec, string ma_ct, DataSet ds)
        {
            Ma_ct = ma_ct;
            // Both `Dmthue` tables are set to null before each import of this kind.
            Dmthue.Dmthue30 = null;
            Dmthue.Dmthue90 = null;
            DataSet resultDs;
            try
            {
                var files = Ult.GetFiles();
                switch (ma_ct)
                {
                    case "PNA":
                    case "PNB":
                    case "PNC":
                    case "PNG":
                        resultDs = ImexVT.Import(stt_rec, ma_ct, ds, files);
                        return resultDs;
                    case "PNF":
                        resultDs = ImexPNF.Import(stt_rec, ma_ct, ds, files);
                        return resultDs;
                    case "PN1":
                        resultDs = ImexDV.Import(stt_rec, ma_ct, ds, files);
                        return resultDs;
                    case "HD5":
                        resultDs = ImexHD5.Import(stt_rec, ma_ct, ds, files);
                        return resultDs;
                    case "BN1":
                    case "PC1":
                    case "PK1":
                    case "PN2":
                    case "PN9":
                        resultDs = ImexTM.Import(stt_rec, ma_ct, ds, files);
                        return resultDs;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return null;
        }

        public static DataSet ImportHddv(string stt_rec, string ma_ct, DataSet ds)
        {
            Ma_ct = ma_ct;
            try
            {
                // Returns null if either dialog is cancelled or the code has no filter dialog.
                var tmpTbl = GetDsHddv(ma_ct);
                if (tmpTbl == null) return null;

                var tbl = Hddv.SynchroFile(tmpTbl);
                // Stops when synchronisation yields no table or an empty one, so importers never
                // get an empty file list.
                if (tbl == null || tbl.Rows.Count == 0) return null;

                // Extensions are lower-cased before comparison, so "INV.PDF" counts as a PDF.
                var hasPdf = tbl.Rows.Cast<DataRow>().Any(row => Path.GetExtension(row["file_name"].ToString().Trim().ToLower()) == ".pdf");

                // A single PDF switches the whole batch to invoice ids. For example, rows "a.xml"
                // and "b.pdf" pass both rows' `id_hd`, while two XML rows pass their file names.
                // Either way, rows are ordered by `stt`.
                var files = (
                    hasPdf
                        ? tbl.Rows.Cast<DataRow>().OrderBy(row => row["stt"]).Select(row => row["id_hd"].ToString().Trim())
                        : tbl.Rows.Cast<DataRow>().OrderBy(row => row["stt"]).Select(row => row["file_name"].ToString().Trim())
                ).ToArray();

                switch (ma_ct)
                {
                    case "PNA":
                    case "PNB":
                    case "PNC":
                    case "PNG":
                        return ImexVT.Import(stt_rec, ma_ct, ds, files);
                    case "PNF":
                        return ImexPNF.Import(stt_rec, ma_ct, ds, files);
                    case "PN1":
                        return ImexDV.Import(stt_rec, ma_ct, ds, files);
                    case "HD5":
                        return ImexHD5.Import(stt_rec, ma_ct, ds, files);
                    case "BN1":
                    case "PC1":
                    case "PN2":
                    case "PK1":
                    case "PN9":
                        return ImexTM.Import(stt_rec, ma_ct, ds, files);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Opens the filter dialog with no tax code, no dates and no invoice number filled in.
        /// </summary>
        public static DataTable GetDsHddv(string ma_ct)
        {
            return GetDsHddv(ma_ct, "", null, null, "");
        }

        /// <summary>
        /// Purchase codes PNA, PNB, PNC, PNG, PN3 and PNF use the basic filter dialog; the other
        /// listed codes use the dialog with extra grouping options. Any other code returns null
        /// without showing a dialog.
        /// </summary>
        public static DataTable GetDsHddv(string ma_ct, string mst_ncc, DateTime? ngay1, DateTime? ngay2, string so_hd)
        {
            switch (ma_ct)
            {
                case "PNA":
                case "PNB":
                case "PNC":
                case "PNG":
                case "PN3":
                case "PNF":
                    return GetDsHddv_loc(mst_ncc, ngay1, ngay2, so_hd);
                case "PN1":
                case "HD5":
                case "BN1":
                case "PC1":
                case "PN2":
                case "PK1":
                case "PN9":
                    return GetDsHddv_loc2(mst_ncc, ngay1, ngay2, so_hd);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Two modal steps: the filter dialog, prefilled with the arguments, then a list of
        /// matching invoices from which the user selects. The selection (`tblSel`) is returned, or
        /// null on cancel or when the lookup returns no dataset.
        /// </summary>
        public static DataTable GetDsHddv_loc(string mst_ncc, DateTime? ngay1, DateTime? ngay2, string so_hd)
        {
            var frm0 = new FrmTCTLoc();
            frm0.txtMst_ncc.Text = mst_ncc;
            frm0.txtNgay_ct1.Value = ngay1;
            frm0.txtNgay_ct2.Value = ngay2;
            frm0.txtSo_ct.Text = so_hd;
            if (frm0.ShowDialog() != true) return null;
            // Reset so that a date cleared in the dialog becomes null instead of keeping the
            // caller's value. Both null and `DBNull` count as empty.
            ngay1 = ngay2 = null;

            mst_ncc = frm0.txtMst_ncc.Text;
            if (frm0.txtNgay_ct1.Value != null && frm0.txtNgay_ct1.Value != DBNull.Value)
            {
                ngay1 = (DateTime)frm0.txtNgay_ct1.Value;
            }
            if (frm0.txtNgay_ct2.Value != null && frm0.txtNgay_ct2.Value != DBNull.Value)
            {
                ngay2 = (DateTime)frm0.txtNgay_ct2.Value;
            }
            so_hd = frm0.txtSo_ct.Text;
            // The confirmed filter is stored in the static `Hddv.Loc` as well as passed to the
            // query.
            Hddv.Loc.Mst_inv = mst_ncc;
            Hddv.Loc.Ngay_ct1 = ngay1;
            Hddv.Loc.Ngay_ct2 = ngay2;
            Hddv.Loc.So_hd = so_hd;
            var ds = Hddv.GetDsHddv(mst_ncc, ngay1, ngay2, so_hd);
            if (ds == null) return null;
            var frm = new FrmTCT_Ds();
            frm.GrdCt.DataSource = ds.Tables[0].DefaultView;
            if (frm.ShowDialog() != true) return null;
            return frm.tblSel;
        }

        /// <summary>
        /// Same flow as `GetDsHddv_loc`, using the second filter dialog.
        /// </summary>
        public static DataTable GetDsHddv_loc2(string mst_ncc, DateTime? ngay1, DateTime? ngay2, string so_hd)
        {
            var frm0 = new FrmTCTLoc2();
            frm0.txtMst_ncc.Text = mst_ncc;
            frm0.txtNgay_ct1.Value = ngay1;
            frm0.txtNgay_ct2.Value = ngay2;
            frm0.txtSo_ct.Text = so_hd;
            if (frm0.ShowDialog() != true) return null;
            ngay1 = ngay2 = null;

            mst_ncc = frm0.txtMst_ncc.Text;
            if (frm0.txtNgay_ct1.Value != null && frm0.txtNgay_ct1.Value != DBNull.Value)
            {
                ngay1 = (DateTime)frm0.txtNgay_ct1.Value;
            }
            if (frm0.txtNgay_ct2.Value != null && frm0.txtNgay_ct2.Value != DBNull.Value)
            {
                ngay2 = (DateTime)frm0.txtNgay_ct2.Value;
            }
            so_hd = frm0.txtSo_ct.Text;
            Hddv.Loc.Mst_inv = mst_ncc;
            Hddv.Loc.Ngay_ct1 = ngay1;
            Hddv.Loc.Ngay_ct2 = ngay2;
            Hddv.Loc.So_hd = so_hd;
            // The four extra dialog fields are stored trimmed in `Hddv.Loc` only; the query call
            // takes the same four arguments as the basic path.
            Hddv.Loc.Gop_tt_thue = frm0.txtGop_tt_thue.Text.Trim();
            Hddv.Loc.Gop_ht = frm0.txtGop_ht.Text.Trim();
            Hddv.Loc.Gop_thue = frm0.txtGop_thue.Text.Trim();
            Hddv.Loc.Ma_ms = frm0.txtMa_ms.Text.Trim();
            var ds = Hddv.GetDsHddv(mst_ncc, ngay1, ngay2, so_hd);
            if (ds == null) return null;
            var frm = new FrmTCT_Ds();
            frm.GrdCt.DataSource = ds.Tables[0].DefaultView;
            if (frm.ShowDialog() != true) return null;
            return frm.tblSel;
        }
    }
}
