/*
 * Keeps static account state shared with the filter form and picks its default account code.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using SmReport.Classes;

using SmReport;
namespace GLSO1DA
{
    public class StartUp : StartUpGridReport
    {
        
        public DateTime NGAY_CHUNG_TU;
        public static String g_tk;
        public static String g_ten_tk, g_ten_tk2;

        public void initDefault()
        {
            // Only security id M5002 selects M_MA_TK_CO.
            if (StartUp.M_ID_SECURITY == "M5002")
                tk = StartUp.M_MA_TK_CO;
            else
                tk = StartUp.M_MA_TK_DU;
        }
    }
}
