/*
 * Turns a value into a thue_suat by mapping it to a ma_thue and looking that up in the sorted
 * Dmthue30 view.
 */
using System.Data;
using JalroTra;

namespace TordaZo
{
    public class TCT
    {
        public static decimal GetThue_suat(string val)
        {
            var ma_thue = Mapping.GetMa_thue(val);
            DataRowView[] rv = Dmthue.Dmthue30.DefaultView.FindRows(ma_thue);
            if (rv.Length == 0)
            {
                // No matching row yields 0, which callers cannot tell apart from a stored zero.
                return 0;
            }

            return Sys.Data.ToDec(rv[0]["thue_suat"]);
        }
    }
}
