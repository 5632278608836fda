namespace FABCTSTH2
{
    // GetTableShow, which CallReport, Ctrl+R and the footer read and the part does not hold: the
    // layout of the chosen template with only the grouping columns and the value columns, as the
    // fixed-asset twin FXBCCCTH2 (309_FXBCCCTH2 StartUp) builds it.
    public partial class StartUp
    {
        public static string GetTableShow(int KindReport, string group)
        {
            string strTableList = string.Empty;
            string M_LAN = SysObj.GetOption("M_LAN").ToString().ToUpper();
            switch (M_LAN)
            {
                case "V":
                    // A report style other than 0 or 1 leaves the column list empty.
                    switch (KindReport)
                    {
                        case 0:
                            strTableList = CommandInfo["Vbrowse1"].ToString();
                            break;
                        case 1:
                            strTableList = CommandInfo["Vbrowse2"].ToString();
                            break;
                    }
                    break;
                default:
                    switch (KindReport)
                    {
                        case 0:
                            strTableList = CommandInfo["Ebrowse1"].ToString();
                            break;
                        case 1:
                            strTableList = CommandInfo["Ebrowse2"].ToString();
                            break;
                    }
                    break;
            }
            // Entries are ';'-separated, with the field name before the first ':'; the group list
            // is ','-separated and compared exactly, case included.
            string[] arr1 = strTableList.Split(';');
            string[] arrgroup = group.Split(',');
            for (int j = 0; j < arr1.Length; j++)
            {
                bool found = false;
                for (int k = 0; k < arrgroup.Length; k++)
                {
                    string namecolIndex = arr1[j].Split(':')[0];
                    if (namecolIndex.Equals(arrgroup[k]))
                    {
                        found = true;
                    }
                }
                // The total caption goes on the entry just before ngia1, so ngia1 must never be
                // first, or j - 1 is out of range.
                if (arr1[j].StartsWith("ngia1"))
                {
                    switch (M_LAN)
                    {
                        case "V":
                            arr1[j - 1] += ":S=Tổng cộng&HC";
                            break;
                        default:
                            arr1[j - 1] += ":S=Total&HC";
                            break;
                    }
                }
                // Columns not in the group list are kept only if they are ngia1, gt_da_kh1, gt_cl1
                // or stt; others become the marker "aaa".
                if (!found && !arr1[j].StartsWith("ngia1") && !arr1[j].StartsWith("gt_da_kh1") && !arr1[j].StartsWith("gt_cl1") && !arr1[j].StartsWith("stt"))
                {
                    arr1[j] = "aaa";
                }
            }
            // Each marker is left out when the entries are joined, e.g. "a;aaa;ngia1" becomes
            // "a;ngia1", and "aaa;b" becomes "b".
            return string.Join(";", System.Array.FindAll(arr1, delegate(string s) { return s != "aaa"; }));
        }
    }
}
