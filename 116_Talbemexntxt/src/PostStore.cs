/*
 * Resolves the name of the post procedure to run for each of eight voucher codes, reading the
 * voucher table held by the shared system object. Each property looks up its code in that table
 * and uses the trimmed proc_post value. It falls back to a fixed bracketed procedure name when no
 * row matches or the value is blank. Nothing changes after construction except what the shared
 * table itself holds.
 */
using System.Data;
using System.Linq;
using JalroTra;

namespace Talbemex_ntxt
{
    public class PostStore
    {
        /// <summary>
        /// Reference to the voucher table taken once, when the store is built. Later edits to rows
        /// of that same table are seen by every property, but a different table assigned to
        /// DmctInfo afterwards is not.
        /// </summary>
        DataTable dmct;

        public PostStore()
        {
            dmct = StartupBase.SysObj.DmctInfo;
        }

        public string PostProcedureHda
        {
            get
            {
                string s = string.Empty;
                // Matches on the trimmed ma_ct with case-sensitive Equals and takes the first hit,
                // so any later HDA rows are ignored. A DBNull cell turns into an empty string and
                // never matches.
                DataRow dr = dmct.Select().Where(x => x["ma_ct"].ToString().Trim().Equals("HDA")).FirstOrDefault();
                if (dr != null) s = dr["proc_post"].ToString().Trim();
                // Example: if there is no HDA row, or its proc_post is only spaces, the bracketed
                // default is returned. The remaining properties repeat this pattern with their own
                // code and default.
                if (string.IsNullOrEmpty(s)) s = "[SOCTHDA-Post]";
                return s;
            }
        }

        public string PostProcedurePxd
        {
            get
            {
                string s = string.Empty;
                DataRow dr = dmct.Select().Where(x => x["ma_ct"].ToString().Trim().Equals("PXD")).FirstOrDefault();
                if (dr != null) s = dr["proc_post"].ToString().Trim();
                if (string.IsNullOrEmpty(s)) s = "[INCTPXD-Post]";
                return s;
            }
        }

        public string PostProcedurePxe
        {
            get
            {
                string s = string.Empty;
                DataRow dr = dmct.Select().Where(x => x["ma_ct"].ToString().Trim().Equals("PXE")).FirstOrDefault();
                if (dr != null) s = dr["proc_post"].ToString().Trim();
                if (string.IsNullOrEmpty(s)) s = "[INCTPXE-Post]";
                return s;
            }
        }

        public string PostProcedurePxv
        {
            get
            {
                string s = string.Empty;
                DataRow dr = dmct.Select().Where(x => x["ma_ct"].ToString().Trim().Equals("PXV")).FirstOrDefault();
                if (dr != null) s = dr["proc_post"].ToString().Trim();
                if (string.IsNullOrEmpty(s)) s = "[ZCINCTPXV-Post]";
                return s;
            }
        }

        public string PostProcedurePnf
        {
            get
            {
                string s = string.Empty;
                // Codes here must equal the stored ma_ct values exactly. Surrounding spaces are
                // trimmed, but letter case is not folded.
                DataRow dr = dmct.Select().Where(x => x["ma_ct"].ToString().Trim().Equals("PNF")).FirstOrDefault();
                if (dr != null) s = dr["proc_post"].ToString().Trim();
                if (string.IsNullOrEmpty(s)) s = "[SOCTPNF-Post]";
                return s;
            }
        }

        public string PostProcedureHdx
        {
            get
            {
                string s = string.Empty;
                DataRow dr = dmct.Select().Where(x => x["ma_ct"].ToString().Trim().Equals("HDX")).FirstOrDefault();
                if (dr != null) s = dr["proc_post"].ToString().Trim();
                if (string.IsNullOrEmpty(s)) s = "[SOCTHDB-Post]";
                return s;
            }
        }

        public string PostProcedurePnd
        {
            get
            {
                string s = string.Empty;
                DataRow dr = dmct.Select().Where(x => x["ma_ct"].ToString().Trim().Equals("PND")).FirstOrDefault();
                if (dr != null) s = dr["proc_post"].ToString().Trim();
                if (string.IsNullOrEmpty(s)) s = "[INCTPND-Post]";
                return s;
            }
        }

        public string PostProcedurePxf
        {
            get
            {
                string s = string.Empty;
                DataRow dr = dmct.Select().Where(x => x["ma_ct"].ToString().Trim().Equals("PXF")).FirstOrDefault();
                if (dr != null) s = dr["proc_post"].ToString().Trim();
                if (string.IsNullOrEmpty(s)) s = "[POCTPXF-Post]";
                return s;
            }
        }
    }
}
