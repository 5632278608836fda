namespace FAHSPBTK.Languages
{
    public class LAN_E : LAN_G
    {
        public LAN_E()
        {
            this.Load();
        }

        public void Load()
        {
            #region pro alert
            this.array[1001] = "You are convert year or period. Information on the voucher will not change !";
            this.array[1004] = "Errors of constructing voucher";
            this.array[1005] = "BÁO CÁO THẺ TÀI SẢN";
            #endregion

            #region txt value 
            #endregion

            #region mesage
            this.array[1010] = "REVISION VOUCHER";
            this.array[1011] = "NEW ITEM";
            this.array[1015] = "Are you sure you want to ignore the voucher ?";
            this.array[1016] = "Input code fixed assets";
            this.array[1027] = "No code fixed assets yet";
            this.array[1028] = "No card number yet";
            this.array[1029] = "Within the same fixed assets not overlap !";
            this.array[1030] = "Input account for consolidation !";
            this.array[1031] = "Select account IDs different !";
            this.array[1032] = "Invalid account !";
            this.array[1033] = "The accounts were designed by false !";
            this.array[1034] = "Are you sure you want to delete ?";
            this.array[1035] = "Select account IDs in tS card !";
            #endregion
        }
    }
}
