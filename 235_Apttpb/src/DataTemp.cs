/*
 * Holds four decimal amounts in one value type; LoadFrom fills all of them at once, converting
 * each loosely typed input through PhanBo.ToDec.
 */
using System.Data.OleDb;

namespace Apttpb
{
    /// <summary>
    /// As a struct, each assignment copies all four amounts, so changing a copy leaves the original
    /// untouched.
    /// </summary>
    struct DataTemp
    {
        decimal cl_tt_nt;
        decimal tt_dn;
        decimal tt_dn_nt;
        decimal tt_qd;

        public decimal Cl_tt_nt
        {
            get { return cl_tt_nt; }
            set { cl_tt_nt = value; }
        }


        public decimal Tt_dn
        {
            get { return tt_dn; }
            set { tt_dn = value; }
        }

        public decimal Tt_dn_nt
        {
            get { return tt_dn_nt; }
            set { tt_dn_nt = value; }
        }

        public decimal Tt_qd
        {
            get { return tt_qd; }
            set { tt_qd = value; }
        }

        /// <summary>
        /// Takes plain objects so callers can pass untyped values without casting; arguments map to
        /// properties in parameter order.
        /// </summary>
        public static DataTemp LoadFrom(object cl_tt_nt, object tt_dn, 
            object tt_dn_nt, object tt_qd)
        {
            return new DataTemp()
            {
                Cl_tt_nt = PhanBo.ToDec(cl_tt_nt),
                Tt_dn = PhanBo.ToDec(tt_dn),
                Tt_dn_nt = PhanBo.ToDec(tt_dn_nt),
                Tt_qd = PhanBo.ToDec(tt_qd)
            };
        }
    }
}
