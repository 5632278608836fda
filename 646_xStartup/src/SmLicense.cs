/*
 * Checks a licence stored in SQL Server and, if the check fails, asks the user for an activation
 * code. SmChkVar reads the Serial0 and Serial1 rows of SmControl.dbo.SmVariable and decodes each
 * with its own key and modulus through kDecode. It then compares the decoded text with the server
 * name and with the server clock in seconds since midnight. On a mismatch SmNewSerial shows
 * frmSerial with a random 16-digit request code, checks the reply with SmCheckSerial, and either
 * writes newly kEncode'd values to both rows or shuts the application down. Encoding pads
 * character pairs with random filler (fRac) and shifts codes by a repeating key (XorStr).
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.IO;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace xStartup
{
    class SmLicense
    {
        Regex regex = new Regex("!#!");
        private const string regex_pattern = "!#!";
        /// <summary>
        /// SmChkVar sets these before it calls SmNewSerial. SmNewSerial reads nDbTime and
        /// SqlServerName to build the values it stores, so it must not run before SmChkVar has
        /// filled them.
        /// </summary>
        private DateTime DbTime;
        private double nDbTime;
        private string SqlServerName;

        public SmLicense()
        {

        }

        static Random rand = new Random();

        private string M_STRING_KENCODE1()
        {
            return "7voX640KacUJFUm3AQ3T3PfVDVYQhemBbSSZyfAsNXwhckiFVFNSrt5qAQteSua08mtlOnLM4mHNJYBOcvFncdoNy0sbcTueHoevj5zd5LFt0cQri14t6UnurrEoINEWJp689c3OrUZUlqGAlMlcdrQHnQ29s69OM5eT5es30kEB1wjaCrY8x4xL41Ugn3OAiCzFj98ap681MBDAfwdhfr1l9ScfLu1rB2aJY4EO69gQ9iYvfXFhb2Tn5ddafHMjGTMRMGKpTTxpO04XoYkt3pNDXPPw21affuJg1zscGwBWLep96ei7ozgUv6c0F6VAbyp1wisi52anovl416ETrBXiYBF3eIhljNoCKnOiZMYH8qo07l35ko6U74r9cBhk3f95mUeXIVh5vpe9QQbZJTckVfieoH9KptSPR207MSpWtEJvmHXp2ARtquwFySEX2ilwqkrjgldnLHdGivWcWZLEJYigDFqS3h3i60MCMZRFxKoGCa6OzHHsUnvhObElCNOB0xwR6C69S0wrhoTzu6xwJiKQkEM7nx8y4YxztwE1V1Ukts2CJ03g2lM1YY0sQtS5UuZ5BzmJ4hjRzJGpXYlh5qJRhZLZZYGwgYwsX0IpCP1cmFFJssQrrpv3G6PX65DnvgZh6tLNORcGkqOa6umc0L4xOfimR6XDBqpwccY8Ip8hM4oTxNIcFK";
        }

        private string M_STRING_KENCODE2()
        {
            return "jl9Jekunls3PUYeWA7eONsPeLam4vxe5icrh4XGWkow337TsgymYMeQIkX8T2gygtzWPSs6Mqv3V2hJBIskxq4nGRsAxF1T1eeoojt4504aKZ2kw42Jkpx0jxm4jbLTbiaMzZghPorCDaLelUaOCHjwuqZxaxq1Dg4ryi0TwH6C18YnkO8DmbTpnC9cdOqOrziJO8YLj237bIKU9galUQ0BJ9E1tzM8OkLm3vYrYRm9oYGIzsiLr7pb1fNZO0KC4bmozyftcxgD35WYSsCIwSAg3Gb8c3J9groaoSXiiIC9qtbQYqJ8wxQ9PnEmjdF6ODYSgGavVnNZ5z0PZQal3U7kwQ8VreEzz1yTHjOb0w4TJD6jUqBPqtQj17003EOci8JLNUnFACFDz4hdzB9JV2EhhHczhKHowid7k8QZIo1kZ30LSKz5AGoDy2bV5Dcq66ppg6ftNYMGBQLXkib53DRpLqHkAIJJvWRkoN6WNY9RnD67p22JrkIB0fAAG4jA24NekfKA6L6T0qEw2oLSTq7zSaLf2IkAYDMPOPFCNOcPqtHlQjYkzcVXnVj6I1KlxVB08J2jCssFAfbZSF0Ck6sz0g721HB1567Egpg0YuDDZJQYwSXuykWKoQk2nLdDWC05hWn5qHGHh77vLm078J3aV79CwZ2S0xXLPvsPPF1QI2XQqqbY2PkETJpW1zbfrgVFtDLC4ISm1ySYlTw5nfgcgE3iwN6uWw9AwYrfNdprrSlSb15fY5X6k6PP5qSXhJHwvxzvnnzjm3VIrP8HGn0LqmbyW5svR3qZbep52BlUqUqyDxCJdSafF710wR8 ";
        }
        /// <summary>
        /// A value must be decoded with the same modulus it was encoded with; otherwise fdRac skips
        /// the wrong number of filler characters.
        /// </summary>
        private int nMod1() { return 4; }
        private int nMod2() { return 5; }

        /// <summary>
        /// After each full pair of characters (codes n and n0, cut to a byte) this appends 1 + (n +
        /// n0) % nMod random characters in the range 32..255. A lone last character gets no filler.
        /// Example: "AB" with nMod 4 gives 131 % 4 = 3, so four filler characters follow the pair.
        /// </summary>
        public string fRac(string sCode0, int nMod)
        {
            string sdum, sr;
            int i;
            int m, n;
            int n0;

            sdum = "";
            sr = "";
            i = 0;
            m = 0;
            n = 0;
            n0 = 0;

            for (i = 0; i < sCode0.Length; i += 2)
            {
                n = (byte)SubStr(sCode0, i, 1).ToCharArray()[0];

                n0 = SubStr(sCode0, i + 1, 1).Length <= 0 ? 0 : (byte)SubStr(sCode0, i + 1, 1).ToCharArray()[0];

                sr = "";

                if (n0 != 0)
                {
                    for (m = 1; m <= (1 + ((n + n0) % nMod)); m++)
                    {
                        sr = sr + (char)(32 + mRand(224));
                    }
                    sdum = sdum + SubStr(sCode0, i, 2) + sr;
                }
                else sdum = sdum + SubStr(sCode0, i, 1);
            }
            return sdum;
        }

        /// <summary>
        /// Inverse of fRac: keeps each pair, then jumps 2 + 1 + (n0 + n1) % nMod ahead. For "AB"
        /// with nMod 4 the jump is 6, which lands on the next real pair. A trailing single
        /// character is kept, and the jump past it ends the loop.
        /// </summary>
        public string fdRac(string sCode0, int nMod)
        {
            string sdum;
            int i;
            int n0, n1;

            sdum = "";
            i = 0; n0 = 0; n1 = 0;

            while (i < sCode0.Length)
            {
                sdum = sdum + SubStr(sCode0, i, 2);
                n0 = (byte)sCode0.Substring(i, 1).ToCharArray()[0];
                n1 = string.IsNullOrEmpty(SubStr(sCode0, i + 1, 1)) ? (byte)0 : (byte)SubStr(sCode0, i + 1, 1).ToCharArray()[0];
                i = i + 2 + 1 + ((n0 + n1) % nMod);
            }
            return sdum;
        }

        /// <summary>
        /// Blank input gives an empty string. Otherwise two random characters in the range 65..124
        /// are put in front, fRac pads the text, the marker é goes before the last character, and
        /// XorStr shifts the whole string by the key.
        /// </summary>
        public string kEncode(string sCode0, string sCodeLoop, int nMod)
        {
            string sdum;
            string sTemp;

            sdum = "";
            sTemp = "";

            if (string.IsNullOrEmpty(sCode0.Trim()))
            {
                return "";
            }
            sTemp = (char)(65 + mRand(60)) + "";
            sTemp = sTemp + (char)(65 + mRand(60)) + "";
            sdum = fRac(sCode0, nMod);
            sdum = sTemp + sdum.Substring(0, sdum.Length - 1) + 'é' + sdum.Substring(sdum.Length - 1, 1);
            sdum = XorStr(sdum, sCodeLoop, 0);
            return sdum;
        }

        /// <summary>
        /// Undoes kEncode in reverse order. Input shorter than three characters after trimming
        /// gives an empty string. A missing é marker gives nine @ characters, which contain no !#!
        /// separator, so the check in SmChkVar fails either way.
        /// </summary>
        public string kDecode(string sCode0, string sCodeLoop, int nMod, int NotKill)
        {
            sCode0 = sCode0.Trim();
            if (sCode0.Length < 3)
            {
                return "";
            }

            string dum = "";
            dum = XorStr(sCode0, sCodeLoop, 1);
            if (dum.Substring(dum.Length - 2, 1).ToCharArray()[0] != 'é')
            {
                dum = "" + '@' + '@' + '@' + '@' + '@' + '@' + '@' + '@' + '@';
                return dum;
            }

            dum = SubStr(dum, 0, dum.Length - 2) + SubStr(dum, dum.Length - 1, 1);
            dum = SubStr(dum, 2);
            dum = fdRac(dum, nMod);
            return dum;
        }

        /// <summary>
        /// Sums between 30 and 79 draws of rand.Next(0, nSeed) and returns that sum mod nSeed, so
        /// the result lies in 0..nSeed-1. nSeed must be positive.
        /// </summary>
        public int mRand(int nSeed)
        {
            int n, i, d;

            n = rand.Next(0, 50) + 30;
            d = 0;

            for (i = 1; i <= n; i++)
            {
                d = d + rand.Next(0, nSeed);
            }
            return (d % nSeed);
        }

        /// <summary>
        /// Uses modular addition, not bitwise XOR. Each code is moved down by 32 into 0..223. The
        /// key code, reused cyclically, is added when sType is 0 and subtracted otherwise, and the
        /// result is wrapped mod 224 and moved back up by 32. Example: 'A' (33) with key 'B' (34)
        /// gives 67, which is 'c'; unshifting gives 67 - 34 = 33, which is 'A' again.
        /// </summary>
        public string XorStr(string sCode0, string stStr, int sType)
        {
            sType = sType == 0 ? 1 : -1;
            string sdum;
            int i;

            sdum = "";
            for (i = 0; i < sCode0.Length; i++)
            {
                // Adding 224 keeps the dividend non-negative for codes 32..255, because C# % keeps
                // the sign of the dividend. The byte casts mean only codes up to 255 survive a
                // round trip.
                sdum = sdum + (char)(((byte)sCode0.Substring(i, 1).ToCharArray()[0] - 32 + sType * ((byte)stStr.Substring(i % stStr.Length, 1).ToCharArray()[0] - 32) + 224) % 224 + 32);
            }
            return sdum;
        }
        /// <summary>
        /// Clamps the length to what remains. Reading past the end returns the shorter tail, and a
        /// StartPos equal to the length returns an empty string.
        /// </summary>
        public string SubStr(string str, int StartPos, int len)
        {
            string s;

            if (StartPos + len <= str.Length)
            {
                s = str.Substring(StartPos, len);
            }
            else
            {
                s = str.Substring(StartPos, Math.Max(0, str.Length - StartPos));
            }
            return s;
        }

        public string SubStr(string str, int StartPos)
        {
            return SubStr(str, StartPos, str.Length);
        }

        /// <summary>
        /// Row names match after trimming and upper-casing. A missing row leaves an empty string,
        /// which decodes to empty and so fails the check below.
        /// </summary>
        public void SmChkVar()
        {
            string sDataSrc = "";
            string sSerial1 = "";

            SqlCommand cmd = new SqlCommand("Select VarName, VarValue from SmControl.dbo.SmVariable");
			DataTable dt = Startup.loader.ExcuteReader(cmd).Tables[0];
            foreach (DataRow row in dt.Rows)
            {
                switch (row["VarName"].ToString().Trim().ToUpper())
                {
                    case "SERIAL0":
                        sDataSrc = (row["VarValue"].ToString().Trim()) ?? "";
                        break;
                    case "SERIAL1":
                        sSerial1 = (row["VarValue"].ToString().Trim()) ?? "";
                        break;
                }
            }

            cmd.CommandText = "Select GETDATE()";
            DataTable d = Startup.loader.ExcuteReader(cmd).Tables[0];
            DbTime = (DateTime)d.Rows[0]["Column1"];

            // Seconds since midnight; for example, 13:05:07 gives 13*3600 + 5*60 + 7 = 47107.
            nDbTime = DbTime.Hour * 3600 + DbTime.Minute * 60 + DbTime.Second;

            cmd.CommandText = "Select @@SERVERNAME as [Column 1]";
			SqlServerName = Startup.loader.ExcuteScalar(cmd).ToString() ?? "";

            string s1, s2;

            s1 = kDecode(sDataSrc, M_STRING_KENCODE1(), nMod1(), 1);
            s2 = kDecode(sSerial1, M_STRING_KENCODE2(), nMod2(), 1);

            string[] serial_dec = this.regex.Split(s1);

            // The licence is valid only when both rows decode to identical text, the part before
            // !#! equals the current server name, and the part after it equals the current seconds
            // value as text. Any other case asks for a new serial.
            if (s1 == s2 && serial_dec.Length >= 2)
            {
                string serial_time = serial_dec[1];
                if (serial_dec[0].Trim() != SqlServerName || nDbTime.ToString() != serial_time)
                {
                    SmNewSerial();
                    return;
                }
            }
            else
            {
                SmNewSerial();
                return;
            }
        }

        /// <summary>
        /// frmSerial receives a one-row table, and the reply is read from its Column1 after the
        /// dialog closes. Cancelling, a failed round trip of the request code, or a wrong reply
        /// shuts the application down. Exceptions are passed to SmErrorLib.ErrorLog.CatchMessage.
        /// </summary>
        private void SmNewSerial()
        {
            string sSerial0 = getSerial0();

            // This is encoded with modulus 6 only so the check below can confirm that kDecode
            // gives back the request code.
            string sSerial1 = kEncode(sSerial0, M_STRING_KENCODE2(), 6);
            DataTable dt = new DataTable();

            frmSerial frmSerial = new frmSerial();
            try
            {
                DataColumn dcAct = dt.Columns.Add("Column1");
                dt.Rows.Add(dt.NewRow());

                frmSerial.dtBind = dt;

                frmSerial.txtSerial0.Text = sSerial0;

                if (frmSerial.ShowDialog().Value)
                {
                    if (sSerial0 == kDecode(sSerial1, M_STRING_KENCODE2(), 6, 1))
                    {
                        if (SmCheckSerial(sSerial0, dt.DefaultView[0]["Column1"].ToString()))
                        {
                            string sDebugdat1, sDebugdat2;

                            // Both rows get the server name, !#! and the seconds value, each
                            // encoded with the key and modulus that SmChkVar decodes it with.
                            sDebugdat1 = kEncode(SqlServerName + "!#!" + nDbTime.ToString(), M_STRING_KENCODE1(), nMod1());
                            sDebugdat2 = kEncode(SqlServerName + "!#!" + nDbTime.ToString(), M_STRING_KENCODE2(), nMod2());
                            SqlCommand cmd = new SqlCommand(@"UPDATE        SmControl.dbo.SmVariable
															SET                   VarValue = @value
															WHERE        (VarName = @name)");
							cmd.Parameters.Add("@value", System.Data.SqlDbType.NVarChar).Value = sDebugdat1;
                            cmd.Parameters.Add("@name", System.Data.SqlDbType.NVarChar).Value = "Serial0";
							Startup.loader.ExcuteNonQuery(cmd);

                            cmd.Parameters["@value"].Value = sDebugdat2;
                            cmd.Parameters["@name"].Value = "Serial1";
							int anEffects = Startup.loader.ExcuteNonQuery(cmd);
                        }
                        else Application.Current.Shutdown();
                    }
                    else Application.Current.Shutdown();
                }
                else Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Each mRand(10) appends one digit from 0 to 9, so the result is a string of 16 decimal
        /// digits.
        /// </summary>
        private string getSerial0()
        {
            string sdata = "";
            for (int i = 0; i < 16; i++)
            {
                sdata += mRand(10);
            }
            return sdata;
        }

        /// <summary>
        /// Digits 1 to 6 of the request code and the second character of the reply feed fixed
        /// arithmetic. The expected reply is kRnd, then that second digit, then four derived
        /// digits. Example: request 123456..., reply digit 3: kRnd = |39 - 10 + 6| % 10 = 5; 5 + 3
        /// is even, so n = 41 - 8 = 33; 1 + 2 + 99 = 102 gives 0 and 2; then |133 - 6| % 10 = 7 and
        /// |139 - 28| % 10 = 1, so 530271 passes. A reply that is too short, or whose second
        /// character is not a digit, makes the parse throw.
        /// </summary>
        private bool SmCheckSerial(string sCode0, string sValue)
        {
            bool SmCheckSerial = false;

            int k1 = Convert.ToInt32(SubStr(sCode0, 0, 1));
            int k2 = Convert.ToInt32(SubStr(sCode0, 1, 1));
            int k3 = Convert.ToInt32(SubStr(sCode0, 2, 1));
            int k4 = Convert.ToInt32(SubStr(sCode0, 3, 1));
            int k5 = Convert.ToInt32(SubStr(sCode0, 4, 1));
            int k6 = Convert.ToInt32(SubStr(sCode0, 5, 1));
            int k7 = Convert.ToInt32(SubStr(sCode0, 6, 1));

            int kRnd = (int)KeepNumber(39 - k5 * 2 + k6, 1);
            int kSerial = Convert.ToInt32(SubStr(sValue, 1, 1));
            int n = ((kRnd + kSerial) % 2 == 0) ? 41 - (kRnd + kSerial) : 28 - (kRnd + kSerial);
            int ksno1 = (k1 + k2 + (int)KeepNumber(k3 * n, 2)) / 10 % 10;
            int ksno2 = (int)((k1 + k2 + KeepNumber((k3 * n), 2)) % 10);
            int ksno3 = (int)KeepNumber(133 - ksno2 * k3, 1);
            int ksno4 = (int)KeepNumber(139 - ksno3 * k4, 1);

            // The length is tested on the untrimmed reply, while the comparison uses the trimmed
            // one.
            if (sValue.Length == 6)
            {
                string v1 = Convert.ToString(kRnd) + Convert.ToString(kSerial) + Convert.ToString(ksno1) + Convert.ToString(ksno2) + Convert.ToString(ksno3) + Convert.ToString(ksno4);
                if (v1 == sValue.Trim())
                {
                    SmCheckSerial = true;
                }
            }
            return SmCheckSerial;
        }

        /// <summary>
        /// Keeps the last nLen digits of the absolute value; for example, KeepNumber(-127, 2) = 27.
        /// </summary>
        public long KeepNumber(long n, int nLen)
        {
            return Convert.ToInt64(Math.Abs(n) % (Math.Pow(10, nLen)));
        }

        /// <summary>
        /// Returns the file's MD5 digest as 32 lowercase hex characters. FileMode.Open throws if
        /// the file does not exist.
        /// </summary>
        protected string GetMD5HashFromFile(string fileName)
        {
            FileStream file = new System.IO.FileStream(fileName, System.IO.FileMode.Open);
            System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            byte[] retVal = md5.ComputeHash(file);
            file.Close();

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < retVal.Length; i++)
            {
                sb.Append(retVal[i].ToString("x2"));
            }
            return sb.ToString();
        }
    }
}
