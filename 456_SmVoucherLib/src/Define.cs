namespace SmVoucherLib
{
    /// <summary>Values a voucher window hands to its StartUp.</summary>
    public static class Define
    {
        /// <summary>
        /// What StartUp.CheckData checks the voucher for: 0 a voucher already saved (the family's
        /// windows pass 0 outside Add), 1 a new one.
        /// </summary>
        public enum Check_Kind
        {
            Update = 0,
            Add = 1
        }
    }
}
