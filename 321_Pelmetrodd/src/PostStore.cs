/*
 * Maps seven ma_ct codes to proc_post values from a table held by the shared startup object. The
 * constructor stores a reference to StartupBase.SysObj.DmctInfo, so SysObj must be set up before
 * any instance is created. Each property getter scans the rows for one whose trimmed ma_ct equals
 * its code and returns that row's trimmed proc_post. It falls back to a fixed bracketed name when
 * no row matches or the value is blank.
 */
using System.Data;
using System;
using System.Linq;

namespace Pelmetrodd
{
    public class PostStore
    {
        /// <summary>
        /// The table is read again on every property get, so edits to it show up in later results.
        /// If it is null, every getter throws.
        /// </summary>
        private DataTable dmct;
        public string HDA
        {
            get
            {
                string sReturn = string.Empty;
                // Select() with no filter returns all rows. The match is case-sensitive after
                // trimming, and with duplicate HDA rows the first one returned wins. A table
                // without an ma_ct or proc_post column makes the getter throw.
                DataRow dr = dmct.Select().Where(x => x["ma_ct"].ToString().Trim().Equals("HDA")).FirstOrDefault();
                if(dr!= null)
                {
                    sReturn = dr["proc_post"].ToString().Trim();
                }
                // This covers both a missing row and a blank proc_post, since DBNull also gives an
                // empty string; for example, a value of spaces trims to an empty string, so the
                // fallback is returned.
                if(string.IsNullOrEmpty(sReturn))
                {
                    sReturn = "[SOCTHDA-Post]";

                }    
                return sReturn;


            }     
        }    
        public string PXD
        {
            get
            {
                string sReturn = string.Empty;
                DataRow dr = dmct.Select().Where(x => x["ma_ct"].ToString().Trim().Equals("PXD")).FirstOrDefault();
                if (dr != null)
                {
                    sReturn = dr["proc_post"].ToString().Trim();
                }
                if (string.IsNullOrEmpty(sReturn))
                {
                    sReturn = "[INCTPXD-Post]";

                }
                return sReturn;


            }
        }    
        public string PXE
        {
            get
            {
                string sReturn = string.Empty;
                DataRow dr = dmct.Select().Where(x => x["ma_ct"].ToString().Trim().Equals("PXE")).FirstOrDefault();
                if (dr != null)
                {
                    sReturn = dr["proc_post"].ToString().Trim();
                }
                if (string.IsNullOrEmpty(sReturn))
                {
                    sReturn = "[INCTPXE-Post]";

                }
                return sReturn;


            }
        }    
        public string PNF
        {
            get
            {
                string sReturn = string.Empty;
                DataRow dr = dmct.Select().Where(x => x["ma_ct"].ToString().Trim().Equals("PNF")).FirstOrDefault();
                if (dr != null)
                {
                    sReturn = dr["proc_post"].ToString().Trim();
                }
                if (string.IsNullOrEmpty(sReturn))
                {
                    sReturn = "[SOCTPNF-Post]";

                }
                return sReturn;


            }
        }    
        public string HDX
        {
            get
            {
                string sReturn = string.Empty;
                DataRow dr = dmct.Select().Where(x => x["ma_ct"].ToString().Trim().Equals("HDX")).FirstOrDefault();
                if (dr != null)
                {
                    sReturn = dr["proc_post"].ToString().Trim();
                }
                if (string.IsNullOrEmpty(sReturn))
                {
                    sReturn = "[SOCTHDB-Post]";

                }
                return sReturn;


            }
        }    
        public string PND
        {
            get
            {
                string sReturn = string.Empty;
                DataRow dr = dmct.Select().Where(x => x["ma_ct"].ToString().Trim().Equals("PND")).FirstOrDefault();
                if (dr != null)
                {
                    sReturn = dr["proc_post"].ToString().Trim();
                }
                if (string.IsNullOrEmpty(sReturn))
                {
                    sReturn = "[INCTPND-Post]";

                }
                return sReturn;


            }
        }    
        public string PXF
        {
            get
            {
                string sReturn = string.Empty;
                DataRow dr = dmct.Select().Where(x => x["ma_ct"].ToString().Trim().Equals("PXF")).FirstOrDefault();
                if (dr != null)
                {
                    sReturn = dr["proc_post"].ToString().Trim();
                }
                if (string.IsNullOrEmpty(sReturn))
                {
                    sReturn = "[POCTPXF-Post]";

                }
                return sReturn;


            }
        }
        /// <summary>
        /// DmctInfo is read only here, so a table later assigned to SysObj needs a new PostStore.
        /// </summary>
        public PostStore()
        {
          dmct=  JalroTra.StartupBase.SysObj.DmctInfo;
        }
    }
}
