/*
 * Holds four decimal amounts, filled by LoadFrom, which converts each untyped input through
 * PhanBo.ToDec.
 */
namespace Arttpb
{
    struct DataTemp
    {
        public decimal Cl_tt_nt { get; set; }
        public decimal Tt_dn { get; set; }
        public decimal Tt_dn_nt { get; set; }
        public decimal Tt_qd { get; set; }

        /// <summary>
        /// All four parameters are object, so the compiler cannot catch swapped arguments; each
        /// maps by position to the property of the same name.
        /// </summary>
        public static DataTemp LoadFrom(object cl_tt_nt, object tt_dn, object tt_dn_nt, object tt_qd)
        {
            return new DataTemp
            {
                Cl_tt_nt = PhanBo.ToDec(cl_tt_nt),
                Tt_dn = PhanBo.ToDec(tt_dn),
                Tt_dn_nt = PhanBo.ToDec(tt_dn_nt),
                Tt_qd = PhanBo.ToDec(tt_qd),
            };
        }
    }
}
