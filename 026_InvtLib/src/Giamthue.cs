/*
 * Keeps an item's VAT-reduction setting and its VAT code in step. CheckTs finds a mismatch, asks
 * the user through a Yes/No warning dialog and returns the code to switch to. CheckGiamTs then
 * writes that code and the reduction value into the item's dmvt row.
 */
using System.Windows;

using System.Data;
using System.Data.SqlClient;

using JalroTra;
using static JalroTra.Sys;

namespace InvtLib
{
    public sealed class Giamthue
    {
        /// <summary>
        /// The update runs only when CheckTs returns a real code and ma_vt is non-empty. An empty
        /// result (already consistent) or "#NO" (user declined) leaves the row untouched, and the
        /// caller receives the same string.
        /// </summary>
        public static string CheckGiamTs(int giam_ck, string ma_thue, string ma_vt)
        {
            string giam_ts = CheckTs(giam_ck, ma_thue);
            if ((giam_ts != "") && (giam_ts != "#NO") && (!string.IsNullOrEmpty(ma_vt)))
            {
                SqlCommand cmd = new SqlCommand(
                        "UPDATE dmvt SET giam_thue = @Giam_thue, ma_thue = @Ma_thue" +
                        " WHERE ma_vt = @Ma_vt");
                // giam_ck is stored as its decimal text, so 1 becomes "1".
                cmd.Parameters.Add("@Giam_thue", SqlDbType.VarChar).Value = giam_ck.ToString();
                cmd.Parameters.Add("@Ma_thue", SqlDbType.VarChar).Value = giam_ts;
                cmd.Parameters.Add("@Ma_vt", SqlDbType.VarChar).Value = ma_vt;
                Sql.ExcuteNonQuery(cmd);
            }
            return giam_ts;
        }

        /// <summary>
        /// Four cases. giam_ck 0 with "08" asks and returns "10" on Yes. giam_ck 0 with any other
        /// code returns "" with no dialog. Nonzero giam_ck with "08" returns "". Nonzero with, say,
        /// "10" asks and returns "08". Any answer but Yes gives "#NO".
        /// </summary>
        public static string CheckTs(int giam_ck, string ma_thue)
        {
            string msg = "";
            string giam_ts = "";

            if (giam_ck == 0)
            {
                if (ma_thue != "08") return "";
                giam_ts = "10";
                msg = "Mã vật tư đang được chọn là Không giảm thuế gtgt theo NQ101/2023/QH15 \n" +
                    "nhưng t.suất thuế gtgt đang là 8%. \n" +
                    "Có cập nhật mã t.suất thuế gtgt ngầm định là 10% hay không?";

                // The English text replaces the Vietnamese whenever M_LAN is anything other than
                // "V".
                if (StartupBase.M_LAN != "V")
                    msg = "The selected material code is No VAT reduction according to NQ101/2023/QH15 but the VAT rate is 8%. \n" +
                        "Is the default VAT rate 10% updated?";
                
                if (Show(msg, 440, 50) != MessageBoxResult.Yes) return "#NO";
            }
            else
            {
                if (ma_thue == "08") return "";
                giam_ts = "08";
                msg = "Mã vật tư đang được chọn có giảm thuế gtgt theo NQ101/2023/QH15. \n" +
                    "Có cập nhật mã t.suất thuế gtgt ngầm định là 8% hay không?";
                
                if (StartupBase.M_LAN != "V")
                    msg = "Code of materials being selected has VAT reduction according to NQ101/2023/QH15. \n" +
                        "Is there a code to update the default VAT rate of 8%?";
                
                if (Show(msg, 400, 50) != MessageBoxResult.Yes) return "#NO";
            }
            return giam_ts;
        }

        /// <summary>
        /// ShowDialog blocks until the user presses a button, then ButtonResult reports which one.
        /// </summary>
        private static MessageBoxResult Show(string msg, double width, double height)
        {

            MsgDialog cl = new MsgDialog(msg, Var.M_FAST_VER);
            cl.SetMessageIcon(MessageBoxImage.Warning);
            cl.SetMessageButton(MessageBoxButton.YesNo, StartupBase.M_LAN);
            cl.SetMessageDefaultButton(MessageBoxResult.Yes);
            cl.SetSize(width, height);
            cl.ShowDialog();

            return cl.ButtonResult;
        }
    }
}
