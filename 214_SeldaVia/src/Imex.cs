/*
 * Drives invoice import: a dialog gathers filter options into the shared Hddv.Loc state and a list
 * of files, and the code in ma_ct then picks which importer (ImexVT, ImexPNF, ImexDV, ImexHD5 or
 * ImexTM) receives stt_rec, the target DataSet and those files. ImportInv takes the files straight
 * from a FrmTCTLoc or FrmTCTLoc2 dialog. ImportHddv first runs a filter dialog and a FrmTCT_Ds
 * selection grid, then turns the picked rows into file names through Hddv.SynchroFile. The same
 * code groups recur in every switch: PNA, PNB, PNC, PNG, PN3 and PNF use FrmTCTLoc, and the other
 * listed codes use FrmTCTLoc2. Both entry points store the code in the static Ma_ct, show any
 * exception in a message box and then return null.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using System.Data;
using DalnoLio;
using TordaZo;
using static DalnoLio.Sys.Env;

namespace  SeldaVia
{
    public class Imex
    {
		/// <summary>
		/// Code lists built by splitting on ';', giving two entries here and three in
		/// Ma_cts_Gop_TTThue.
		/// </summary>
		internal static readonly string[] Ma_cts_PKT = @"PK1;PN9".Split(';');
        public static int M_AP_CK = 1, M_AR_CK = 1;
        public static bool HasFee = false;
        /// <summary>
        /// Holds the code of the import in progress; ImportInv and ImportHddv overwrite it on every
        /// call, so it is one value shared by all callers.
        /// </summary>
        public static string Ma_ct = "";
        /// <summary>
        /// Evaluated once, trimmed, during static initialisation of Imex, so the option is read on
        /// first use of the class.
        /// </summary>
        public static string M_THU_HO_NCT = StartupBase.SysObj.GetOption("M_THU_HO_NCT").ToString().Trim();
        internal static readonly string[] Ma_cts_Gop_TTThue = @"PNA;PNC;PNG".Split(';');
        //========================================================================
        public static DataSet ImportInv(string stt_rec, string ma_ct, DataSet ds)
        {
            // Set before the dialog, so Ma_ct reflects this call even when the import later
            // throws.
            Ma_ct = ma_ct;
            // Dmthue30 and Dmthue90 are reset to null on every ImportInv call, before any dialog
            // is shown.
            Dmthue.Dmthue30 = null;
            Dmthue.Dmthue90 = null;
            try
            {
                // Cancelling the dialog yields an empty array, which the chosen importer still
                // receives; a code outside the lists yields null, but it also matches no case
                // below and ends in return null.
                var filenames = GetDsXml(ma_ct);
                switch (ma_ct)
                {
                    case "PNA":
                    case "PNB":
                    case "PNC":
                    case "PNG":
                    case "PN3":
                        return ImexVT.Import(stt_rec, ma_ct, ds, filenames);

                    case "PNF":
                        return ImexPNF.Import(stt_rec, ma_ct, ds, filenames);

                    case "PN1":
                        return ImexDV.Import(stt_rec, ma_ct, ds, filenames);

                    case "HD5":
                        return ImexHD5.Import(stt_rec, ma_ct, ds, filenames);

                    case "BN1":
                    case "PC1":
                    case "PN2":
                    case "PK1":
                    case "PN9":
                        return ImexTM.Import(stt_rec, ma_ct, ds, filenames);
                }


            }
            catch (Exception ex)
            {
                // Any exception from the dialog or an importer is only shown to the user; control
                // then falls through to return null.
                MessageBox.Show(ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Shows the file-picking dialog that fits ma_ct, copies its option boxes into Hddv.Loc and
        /// returns the chosen files. Filter_Type is 1 on this path, while the GetDsHddv_loc paths
        /// set 2.
        /// </summary>
        public static string[] GetDsXml(string ma_ct)
        {
            string[] filenames;
            switch (ma_ct)
            {
                case "PNA":
                case "PNB":
                case "PNC":
                case "PNG":
                case "PN3":
                case "PNF":
                    Hddv.Loc.Filter_Type = 1;
                    var f1 = new FrmTCTLoc();
                    // ShowDialog returns a nullable bool, so anything but true, including null,
                    // counts as cancel and gives an empty array rather than null.
                    if (f1.ShowDialog() != true) return new string[0];
                    Hddv.Loc.Gop_tt_thue = f1.txtGop_tt_thue.Text.Trim();
                    filenames = f1.Filenames;
                    break;
                case "PN1":
                case "HD5":
                case "BN1":
                case "PC1":
                case "PN2":
                case "PK1":
                case "PN9":
                    Hddv.Loc.Filter_Type = 1;
                    var f2 = new FrmTCTLoc2();
                    if (f2.ShowDialog() != true) return new string[0];
                    // FrmTCTLoc2 carries three more options than FrmTCTLoc, so these codes also
                    // set Gop_ht, Gop_thue and Ma_ms.
                    Hddv.Loc.Gop_ht = f2.txtGop_ht.Text.Trim();
                    Hddv.Loc.Gop_tt_thue = f2.txtGop_tt_thue.Text.Trim();
                    Hddv.Loc.Gop_thue = f2.txtGop_thue.Text.Trim();
                    Hddv.Loc.Ma_ms = f2.txtMa_ms.Text.Trim();
                    filenames = f2.Filenames;
                    break;

                default:
                    // Null, not an empty array, marks an unsupported code.
                    filenames = null;
                    break;
            }

            return filenames;
        }


        //hddv
        public static DataSet ImportHddv(string stt_rec, string ma_ct, DataSet ds)
        {
            Ma_ct = ma_ct;
            try
            {
                // Null here means a dialog was cancelled, the query gave no data, or ma_ct is not
                // one of the listed codes.
                var dt = GetDsHddv(ma_ct);
                if (dt == null)
                    return null;
                // The result must have file_name and stt columns, which the next line reads; a
                // null or empty table ends the import.
                var tbl = Hddv.SynchroFile(dt);
                if (tbl == null || tbl.Rows.Count == 0)
                    return null;
                // Drops .pdf entries, orders by stt and removes repeated names. Example: rows (stt
                // 2, b.xml), (stt 1, a.xml), (stt 3, a.pdf), (stt 4, b.xml) give a.xml, b.xml.
                var filenames = (tbl.Rows.Cast<DataRow>().Where(row => Path.GetExtension(row["file_name"].ToString().Trim()) != ".pdf").OrderBy(row => row["stt"]).Select(row => row["file_name"].ToString().Trim()).Distinct()).ToArray();
                // Same code-to-importer routing as ImportInv.
                switch (ma_ct)
                {
                    case "PNA":
                    case "PNB":
                    case "PNC":
                    case "PNG":
                    case "PN3":
                        return ImexVT.Import(stt_rec, ma_ct, ds, filenames);

                    case "PNF":
                        return ImexPNF.Import(stt_rec, ma_ct, ds, filenames);

                    case "PN1":
                        return ImexDV.Import(stt_rec, ma_ct, ds, filenames);

                    case "HD5":
                        return ImexHD5.Import(stt_rec, ma_ct, ds, filenames);

                    case "BN1":
                    case "PC1":
                    case "PN2":
                    case "PK1":
                    case "PN9":
                        return ImexTM.Import(stt_rec, ma_ct, ds, filenames);
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Opens the filter dialog with mst_ncc and so_hd blank and both dates null.
        /// </summary>
        public static DataTable GetDsHddv(string ma_ct)
        {
            return GetDsHddv(ma_ct, "", null, null, "");
        }

        /// <summary>
        /// Routes to the FrmTCTLoc or FrmTCTLoc2 variant using the same code grouping as GetDsXml;
        /// other codes return null without showing a dialog. The arguments only pre-fill the
        /// dialog, and the user may change them.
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
            }

            return null;
        }
        /// <summary>
        /// Two-step selection: a filter dialog pre-filled from the arguments, then a grid of the
        /// rows Hddv.GetDsHddv returns. The result is the grid's tblSel, and cancelling either
        /// dialog returns null.
        /// </summary>
        public static DataTable GetDsHddv_loc(string mst_ncc, DateTime? ngay1, DateTime? ngay2, string so_hd)
        {
            Hddv.Loc.Filter_Type=2;
            var f = new FrmTCTLoc();
            f.txtMst_ncc.Text = mst_ncc;
            f.txtNgay_ct1.Value = ngay1;
            f.txtNgay_ct2.Value = ngay2;
            f.txtSo_ct.Text = so_hd;
            if (f.ShowDialog() != true) return null;
            // Both dates are cleared first, so a blank date box gives null instead of keeping the
            // caller's value; DBNull from a box also counts as blank.
            ngay2 = ngay1 = null;
            mst_ncc = f.txtMst_ncc.Text;
            if (f.txtNgay_ct1.Value != null && f.txtNgay_ct1.Value != DBNull.Value) ngay1 = (DateTime)f.txtNgay_ct1.Value;
            if (f.txtNgay_ct2.Value != null && f.txtNgay_ct2.Value != DBNull.Value) ngay2 = (DateTime)f.txtNgay_ct2.Value;
            so_hd = f.txtSo_ct.Text;
            // The edited filter values are stored in Hddv.Loc before the query runs.
            Hddv.Loc.Mst_inv=mst_ncc;
            Hddv.Loc.Ngay_ct1=ngay1;
            Hddv.Loc.Ngay_ct2=ngay2;
            Hddv.Loc.So_hd=so_hd;
            Hddv.Loc.Gop_tt_thue = f.txtGop_tt_thue.Text.Trim();
            {
                var ds = Hddv.GetDsHddv(mst_ncc, ngay1, ngay2,so_hd);
                if (ds == null)
                    return null;
                var f1 = new FrmTCT_Ds();
                // Only the first table of the query result is shown in the grid.
                f1.GrdCt.DataSource = ds.Tables[0].DefaultView;

                if (f1.ShowDialog() != true) return null;
            return f1.tblSel;}
        }
        /// <summary>
        /// Same flow as GetDsHddv_loc, but with FrmTCTLoc2, which also stores Gop_ht, Gop_thue and
        /// Ma_ms in Hddv.Loc.
        /// </summary>
        public static DataTable GetDsHddv_loc2(string mst_ncc, DateTime? ngay1, DateTime? ngay2, string so_hd)
        {
            Hddv.Loc.Filter_Type=2;
            var f = new FrmTCTLoc2();
            f.txtMst_ncc.Text = mst_ncc;
            f.txtNgay_ct1.Value = ngay1;
            f.txtNgay_ct2.Value = ngay2;
            f.txtSo_ct.Text = so_hd;
            if (f.ShowDialog() != true) return null;
            ngay2 = ngay1 = null;
            mst_ncc = f.txtMst_ncc.Text;
            if (f.txtNgay_ct1.Value != null && f.txtNgay_ct1.Value != DBNull.Value) ngay1 = (DateTime)f.txtNgay_ct1.Value;
            if (f.txtNgay_ct2.Value != null && f.txtNgay_ct2.Value != DBNull.Value) ngay2 = (DateTime)f.txtNgay_ct2.Value;
            so_hd = f.txtSo_ct.Text;
            Hddv.Loc.Mst_inv=mst_ncc;
            Hddv.Loc.Ngay_ct1=ngay1;
            Hddv.Loc.Ngay_ct2=ngay2;
            Hddv.Loc.So_hd=so_hd;
            Hddv.Loc.Gop_tt_thue = f.txtGop_tt_thue.Text.Trim();
            Hddv.Loc.Gop_ht  = f.txtGop_ht.Text.Trim();
            Hddv.Loc.Gop_thue  = f.txtGop_thue.Text.Trim();
            Hddv.Loc.Ma_ms  = f.txtMa_ms.Text.Trim();
            {
                var ds = Hddv.GetDsHddv(mst_ncc, ngay1, ngay2,so_hd);
                if (ds == null)
                    return null;
                var f1 = new FrmTCT_Ds();
                f1.GrdCt.DataSource = ds.Tables[0].DefaultView;

                if (f1.ShowDialog() != true) return null;
            return f1.tblSel;}
        }
    }
}
