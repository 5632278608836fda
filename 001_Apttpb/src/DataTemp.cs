namespace Apttpb
{
    /// <summary>
    /// As a struct, every assignment copies all four amounts, so setting a property on a copy
    /// leaves the original unchanged.
    /// </summary>
    struct DataTemp
    {
        public decimal Cl_tt_nt { get => this.clTtNt; set => this.clTtNt = value; }
        public decimal Tt_dn { get => this.ttDn; set => this.ttDn = value; }
        public decimal Tt_dn_nt { get => this.ttDnNt; set => this.ttDnNt = value; }
        public decimal Tt_qd { get => this.ttQd; set => this.ttQd = value; }

        /// <summary>
        /// Converts each untyped argument with PhanBo.ToDec into the property in the same position,
        /// so argument order must match the property order.
        /// </summary>
        public static DataTemp LoadFrom(object cl_tt_nt, object tt_dn, object tt_dn_nt, object tt_qd)
        {
            return new DataTemp { Cl_tt_nt = PhanBo.ToDec(cl_tt_nt), Tt_dn = PhanBo.ToDec(tt_dn), Tt_dn_nt = PhanBo.ToDec(tt_dn_nt), Tt_qd = PhanBo.ToDec(tt_qd) };
        }

        decimal clTtNt;
        decimal ttDn;
        decimal ttDnNt;
        decimal ttQd;
    }
}
