/*
 * A mutable struct holding four decimal amounts behind plain get/set properties, with a factory
 * that builds one from four untyped values.
 */
namespace Arttpb
{
    struct DataTemp
    {
        /// <summary>
        /// As struct fields, all four start at zero, so any property never set reads 0.
        /// </summary>
        decimal i;
        decimal j;
        decimal k;
        decimal l;

        public decimal Cl_tt_nt
        {
            get { return i; }
            set { i = value; }
        }
        public decimal Tt_dn
        {
            get { return j; }
            set { j = value; }
        }
        public decimal Tt_dn_nt
        {
            get { return k; }
            set { k = value; }
        }
        public decimal Tt_qd
        {
            get { return l; }
            set { l = value; }
        }
        /// <summary>
        /// The arguments map by position to Cl_tt_nt, Tt_dn, Tt_dn_nt and Tt_qd, each converted
        /// through PhanBo.ToDec.
        /// </summary>
        public static DataTemp LoadFrom(object cl_tt_nt, object tt_dn, object tt_dn_nt, object tt_qd)
        {
            return new DataTemp() { Cl_tt_nt = PhanBo.ToDec(cl_tt_nt), Tt_dn = PhanBo.ToDec(tt_dn), Tt_dn_nt = PhanBo.ToDec(tt_dn_nt), Tt_qd = PhanBo.ToDec(tt_qd) };
        }
    }
}
