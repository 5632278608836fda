using DevExpress.XtraReports.UI;
using Microsoft.Win32;
using System;
using System.Data.SqlClient;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Database
{
    public class Setting
    {
        public SqlConnectionStringBuilder Server { get; set; }
        public Setting()
        {
            Server = new SqlConnectionStringBuilder();
            Server.DataSource = @".\QuavaVio";
            Server.UserID = "fa11";
            Server.Password = "YOUR_PASSWORD";
        }

        /// <summary>
        /// Save stores the password shifted with mode 1. Load reverses it with mode 0, so the file
        /// never holds the plain password.
        /// </summary>
        public void Save()
        {
            Server.Password = DeEncode(Server.Password, 1);
            File.WriteAllText("ChangePassLogin.txt", Server.ConnectionString);
        }
        public void Load()
        {
            try
            {
                Server.ConnectionString = File.ReadAllText("ChangePassLogin.txt");
                Server.Password = DeEncode(Server.Password, 0);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Shifts each character within the range 32..255 by the matching character of
        /// "1234567890". Mode 0 adds, any other mode subtracts. Example: 'A' (65) with key '1' (49)
        /// gives (33+17)%224+32 = 82 'R', and mode 1 maps 82 back to 65.
        /// </summary>
        public static string DeEncode(string pass, int int_0)
        {
            string text = "1234567890";
            int_0 = ((int_0 == 0) ? 1 : (-1));
            string text2 = "";

            int i;
            for (i = 0; i < pass.Length; i++)
            {
                char c = text.Substring(i % text.Length, 1).ToCharArray()[0];
                text2 += ((char)(((byte)pass.Substring(i, 1).ToCharArray()[0] - 32 + int_0 * ((byte)c - 32) + 224) % 224 + 32)).ToString();
            }

            return text2;
        }
    }
}
