using System;

namespace INSOCTPN4
{
    /// <summary>
    /// The item's stock costing method (dmvt.gia_ton): 3 is first-in first-out (NTXT), whose
    /// lines may not carry a zero quantity (as the family's windows check it: gia_ton == 3).
    /// </summary>
    public static class GiaVT
    {
        public static bool IsNTXT(object gia_ton)
        {
            if (gia_ton == null || gia_ton == DBNull.Value) return false;
            int value;
            return int.TryParse(gia_ton.ToString().Trim(), out value) && value == 3;
        }
    }
}
