/*
 * Scrambles bytes and strings reversibly and offers file, hash and DataTable helpers. Encoding has
 * two stages: fRac inserts random filler after each pair of units, with the filler count derived
 * from the pair itself, then XorString or XorStr shifts every unit by a repeating key. Decoding
 * reverses the shift, and fdRac uses the recovered pair to skip the same filler. The byte and
 * string variants run in parallel, but the string kEncode also adds a random two-character prefix
 * and a marker that kDecode checks.
 */
using System;
using System.Data;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Collections.Generic;

namespace xStartup
{
    class SmEncrypt
    {
        public SmEncrypt()
        {
        }
        /// <summary>
        /// Row 0 holds the plain letters; row i, from 1, lists the letters that
        /// RemoveSign4VietnameseString replaces with row 0's character at index i - 1.
        /// </summary>
        private static readonly string[] VietnameseSigns = new string[]
        {
                "aAeEoOuUiIdDyY",
                "áàạảãâấầậẩẫăắằặẳẵ",
                "ÁÀẠẢÃÂẤẦẬẨẪĂẮẰẶẲẴ",
                "éèẹẻẽêếềệểễ",
                "ÉÈẸẺẼÊẾỀỆỂỄ",
                "óòọỏõôốồộổỗơớờợởỡ",
                "ÓÒỌỎÕÔỐỒỘỔỖƠỚỜỢỞỠ",
                "úùụủũưứừựửữ",
                "ÚÙỤỦŨƯỨỪỰỬỮ",
                "íìịỉĩ",
                "ÍÌỊỈĨ",
                "đ",
                "Đ",
                "ýỳỵỷỹ",
                "ÝỲỴỶỸ"
        };
        public static byte[] StrToByteArray(string str)
        {
            System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
            return encoding.GetBytes(str);
        }

        public static string ByteArrayToStr(byte[] arrByte)
        {
            string str;
            UTF8Encoding enc = new UTF8Encoding();
            str = enc.GetString(arrByte);
            return str;
        }

        /// <summary>
        /// Sums 30 to 79 draws of Next(nSeed) and reduces the sum modulo nSeed, so the result lies
        /// in 0..nSeed-1; nSeed must be positive.
        /// </summary>
        public static int mRand(int nSeed)
        {
            Random genTime = new Random();

            int itimes = genTime.Next(50) + 30;
            int result = 0;
            for (int i = 0; i < itimes; i++)
            {
                result = result + genTime.Next(nSeed);
            }

            return result % nSeed;
        }
        /// <summary>
        /// Shifts each byte by the key byte at i modulo the key length, adding when nType &gt; 0
        /// and subtracting otherwise, and wraps modulo 256: 10 minus 20 gives (10 + 256 - 20) % 256
        /// = 246. kEncode subtracts and kDecode adds. The key must not be empty.
        /// </summary>
        public static byte[] XorString(byte[] sCode0, byte[] strXor, int nType)
        {
            nType = nType > 0 ? 1 : -1;
            byte[] sResult = new byte[sCode0.Length];
            byte[] sCode = new byte[strXor.Length];
            Array.Copy(sCode0, sResult, sCode0.Length);
            Array.Copy(strXor, sCode, strXor.Length);

            byte c;
            for (int i = 0; i < sResult.Length; i++)
            {
                c = sCode[(i) % sCode.Length];
                sResult[i] =
                    (byte)((256 + (sResult[i] + 0x100 + nType * c) % 256));
            }
            return sResult;
        }
        /// <summary>
        /// Walks the input in pairs and writes c1 and c2 followed by 1 + (c1 + c2) % nMod filler
        /// bytes in the range 32..255. With c1 72, c2 105 and nMod 5, 177 % 5 is 2, so three filler
        /// bytes follow. When the second byte is missing or zero, only c1 is written and no filler
        /// follows.
        /// </summary>
        public static byte[] fRac(byte[] sCode0, int nMod)
        {
            List<byte> dBytes = new List<byte>();
            int i = 0;
            int j = 0;
            byte c1 = 0;
            byte c2 = 0;
            for (i = 0; i < sCode0.Length; i += 2)
            {
                c1 = sCode0[i];
                c2 = (i + 1 < sCode0.Length) ? sCode0[i + 1] : (byte)0;
                if (c2 != 0)
                {
                    dBytes.Add(c1);
                    dBytes.Add(c2);
                    for (j = 1; !(j > 1 + ((c1 + c2) % nMod)); j++)
                    {
                        dBytes.Add((byte)(32 + mRand(224)));
                    }

                }
                else dBytes.Add(c1);

            }

            return dBytes.ToArray();
        }


        /// <summary>
        /// Mirrors fRac: it writes c1 and a non-zero c2, then advances 3 + (c1 + c2) % nMod
        /// positions. For the pair 72, 105 with nMod 5 that step is 5, which lands just past the
        /// three filler bytes.
        /// </summary>
        public static byte[] fdRac(byte[] sCode0, int nMod)
        {
            List<byte> dBytes = new List<byte>();
            int i = 0;

            byte c1 = 0;
            byte c2 = 0;
            i = 0;
            while (i < sCode0.Length)
            {
                c1 = sCode0[i];
                c2 = (i + 1) < sCode0.Length ? sCode0[i + 1] : (byte)0;
                dBytes.Add(c1);
                if (c2 != 0) dBytes.Add(c2);
                i = i + 2 + 1 + ((c1 + c2) % nMod);
            }

            return dBytes.ToArray();
        }


        /// <summary>
        /// Returns the MD5 of the file as 32 lowercase hex characters, two per hash byte via "x2".
        /// </summary>
        public static string GetMD5HashFromFile(string fileName)
        {
            FileStream file = new FileStream(fileName, System.IO.FileMode.Open);
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] retVal = md5.ComputeHash(file);
            file.Close();

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < retVal.Length; i++)
                sb.Append(retVal[i].ToString("x2"));
            return sb.ToString();
        }

        public static string GetMD5HashFromFile(byte[] Buffers)
        {
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] retVal = md5.ComputeHash(Buffers);

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < retVal.Length; i++)
                sb.Append(retVal[i].ToString("x2"));
            return sb.ToString();
        }
        /// <summary>
        /// Replaces marked letters row by row. For example, "Đà" becomes "Da": 'Đ' is in row 12 and
        /// maps to row 0's index 11, 'D', and 'à' is in row 1 and maps to 'a'.
        /// </summary>
        public static string RemoveSign4VietnameseString(string str)
        {
            for (int i = 1; i < VietnameseSigns.Length; i++)
            {
                for (int j = 0; j < VietnameseSigns[i].Length; j++)
                    str = str.Replace(VietnameseSigns[i][j], VietnameseSigns[0][i - 1]);
            }
            return str;
        }

        public static byte[] kEncode(byte[] sCode0, byte[] sCodeLoop, int nMod)
        {
            // Empty input returns an empty array; fewer than three bytes make kDecode return null
            // instead.
            if (sCode0.Length <= 0) return new byte[0];
            else
            {
                var sResult = new byte[0];

                byte[] tCode = fRac(sCode0, nMod);
                sResult = XorString(tCode, sCodeLoop, 0);
                return sResult;
            }
        }

        public static byte[] kDecode(byte[] sCode0, byte[] sCodeLoop, int nMod, int NotKill)
        {
            if (sCode0.Length < 3)
            {
                return null;
            }
            else
            {
                var sResult = new byte[0];

                byte[] tCode = XorString(sCode0, sCodeLoop, 1);
                sResult = fdRac(tCode, nMod);

                return sResult;
            }
        }

        public static void EncryptFile(string TextFilePathIn, string BinFilePathOut, byte[] M_Code_Encrypt, int nMode)
        {
            try
            {
                // Step 1: Read the content of the file
                string fileContent = File.ReadAllText(TextFilePathIn);
                // The filler modulus is fixed at 5, so this output decodes only with a modulus of
                // 5. BinaryWriter.Write(byte[]) adds no length prefix, so the file holds exactly
                // the encoded bytes.
                byte[] data = SmEncrypt.kEncode(SmEncrypt.StrToByteArray(fileContent), M_Code_Encrypt, 5);

                FileStream fileBin = new FileStream(BinFilePathOut, FileMode.Create, FileAccess.ReadWrite);
                BinaryWriter binWriter = new BinaryWriter(fileBin);
                binWriter.Write(data);
                binWriter.Close();
            }
            catch (Exception ex)
            {
                // Errors are shown in a message box and then swallowed, and an output file created
                // before the failure may be left partly written.
                MessageBoxResult rs = MessageBox.Show(ex.Message);
            }
        }

        public static byte[] ReadBinFileToBytes(string BinFilePathOut)
        {
            byte[] bresult = null;
            try
            {
                FileStream fileBin = new FileStream(BinFilePathOut, FileMode.Open, FileAccess.Read);
                BinaryReader binReader = new BinaryReader(fileBin);
                bresult = binReader.ReadBytes((int)fileBin.Length);
                binReader.Close();
            }
            catch (Exception ex)
            {
                MessageBoxResult rs = MessageBox.Show(ex.Message);
            }
            return bresult;
        }

        public static System.Data.DataTable BytesToDatatable(byte[] myData)
        {           
            System.Data.DataTable dt = new System.Data.DataTable();
            MemoryStream streamBlog = new MemoryStream(myData);
            streamBlog.Position = 0;
            BinaryFormatter serializer = new BinaryFormatter();
            // The binder limits which types the formatter may create. The root object is then cast
            // to DataTable, and that cast throws if the root is another permitted type.
            serializer.Binder = new DataTableBinder();
            dt = (System.Data.DataTable)serializer.Deserialize(streamBlog);
            return dt;
        }

        private sealed class DataTableBinder : System.Runtime.Serialization.SerializationBinder
        {
            /// <summary>
            /// Resolves the named type without throwing when it is absent, then raises
            /// SerializationException for any type that is missing or not accepted by IsAllowed.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type != null && IsAllowed(type))
                {
                    return type;
                }
                throw new System.Runtime.Serialization.SerializationException("Type is not allowed: " + typeName);
            }

            /// <summary>
            /// Arrays are judged by their element type and delegates are refused. Any type from the
            /// System.Data assembly is accepted; otherwise only primitives and the listed types
            /// pass.
            /// </summary>
            private static bool IsAllowed(Type type)
            {
                if (type.IsArray)
                {
                    return IsAllowed(type.GetElementType());
                }
                if (typeof(Delegate).IsAssignableFrom(type))
                {
                    return false;
                }
                if (type.Assembly == typeof(System.Data.DataTable).Assembly)
                {
                    return true;
                }
                return type.IsPrimitive
                       || type == typeof(string)
                       || type == typeof(decimal)
                       || type == typeof(DateTime)
                       || type == typeof(DateTimeOffset)
                       || type == typeof(TimeSpan)
                       || type == typeof(Guid)
                       || type == typeof(DBNull)
                       || type == typeof(System.Collections.BitArray)
                       || type.FullName == "System.UnitySerializationHolder";
            }
        }

        public static System.Data.DataTable StringXmlToDataTable(string str)
        {
            StringReader stream = new StringReader(str);
            System.Data.DataTable dt = new System.Data.DataTable();
            try
            {
                // Any ReadXml failure yields null rather than a partly filled table.
                XmlReadMode rm = dt.ReadXml(stream);
            }
            catch
            {
                dt = null;
            }
            return dt;
        }

        /// <summary>
        /// Character version of fRac: each character is cut to its low byte for c1 and c2, SubStr
        /// keeps reads inside the string, and filler characters have codes 32..255. "Hi" with nMod
        /// 5 becomes "Hi" followed by three random characters.
        /// </summary>
        public static string fRac(string sCode0, int nMod)
        {
            string sresult= "";
            string strRand = "";
            int i = 0;
            int j = 0;
            int c1 = 0;
            int c2 = 0;
            for (i = 0; i < sCode0.Length; i += 2)
            {
                c1 =(byte) SubStr(sCode0, i, 1).ToCharArray()[0];
                c2 =(SubStr(sCode0, i+1,1).Length>0)? (byte)SubStr(sCode0, i+1, 1).ToCharArray()[0]:0;
                strRand = "";
                if (c2 != 0)
                {                   
                    for (j = 1; !(j > 1 + ((c1 + c2) % nMod)); j++)
                    {
                        strRand = strRand + (char)(32 + mRand(224));
                    }

                    sresult = sresult + SubStr(sCode0, i, 2) + strRand;
                }
                else sresult += SubStr(sCode0, i, 1);

            }

            return sresult;
        }


        /// <summary>
        /// Appends the next two characters (one at the end), then skips 3 + (c1 + c2) % nMod
        /// positions, so "Hi" plus its three filler characters decodes back to "Hi".
        /// </summary>
        public static string fdRac(string sCode0, int nMod)
        {
            string sresult="";
            int i = 0;

            byte c1 = 0;
            byte c2 = 0;
            i = 0;
            while (i<sCode0.Length)
            {
                sresult += SubStr(sCode0, i, 2);
                c1 =(byte) sCode0.Substring(i, 1).ToCharArray()[0];                
                c2 = string.IsNullOrEmpty(SubStr(sCode0, i + 1, 1))? (byte)0 :(byte) SubStr(sCode0, i + 1, 1).ToCharArray()[0];
                i = i + 2 + 1 + ((c1 + c2) % nMod);               
            }

            return sresult ;
        }

        public static string kEncode(string sCode0, string sCodeLoop, int nMod)
        {
            string sResult = "";

            if (string.IsNullOrEmpty(sCode0.Trim())) {
                return "";
            }
            else
            {
                // Builds a two-character prefix with codes 65..124, which kDecode drops.
                string sSecurity = "" + (char)(65 + mRand(60)) + (char)(65 + mRand(60));
                 sResult = fRac(sCode0, nMod);

                // Puts 'é' before the last character as the marker that kDecode checks. For "Hi",
                // a fRac result of "HiXYZ" becomes "HiXYéZ", and with the prefix "AB" the string
                // is "ABHiXYéZ" before XorStr adds the key.
                sResult = sSecurity + sResult.Substring(0, sResult.Length - 1) + 'é' + sResult.Substring(sResult.Length - 1, 1);
                sResult = XorStr(sResult, sCodeLoop, 0);

                return sResult;
            }
        }

        public static string kDecode(string sCode0, string sCodeLoop, int nMod, int NotKill)
        {
            sCode0 = sCode0.Trim();

            if (sCode0.Length < 3)
            {
                return "";
            }
            else
            {

                string sResult = "";

                sResult = XorStr(sCode0, sCodeLoop, 1);

                // After the key is removed, the second-to-last character must have code 233, 'é';
                // if it does not, nine '@' characters are returned instead of text.
                if (( sResult.Substring(sResult.Length - 2, 1).ToCharArray()[0]) != 233)
                {
                    sResult = new string('@', 9);
                }
                else
                {
                    // Removes the marker and then the prefix, so "ABHiXYéZ" becomes "HiXYZ" for
                    // fdRac.
                    sResult = SubStr(sResult, 0, sResult.Length - 2) + SubStr(sResult, sResult.Length - 1, 1);
                    sResult = SubStr(sResult, 2);
                    sResult = fdRac(sResult, nMod);
                }

                return sResult;
            }
        }

        /// <summary>
        /// sType 0 adds the key and any other value subtracts it. Each low byte minus 32 is shifted
        /// modulo 224 and then raised by 32, so output codes stay in 32..255. For example, 'H' (72)
        /// with key 'A' (65) gives (40 + 33 + 224) % 224 + 32 = 105, and subtracting returns 72.
        /// Only codes 32..255 survive a round trip.
        /// </summary>
        public static string XorStr(string sCode0, string stStr, int sType)
        {
            sType = (sType == 0) ? 1 : -1;
            string sResult = "";

            int i = 0;
            for (i = 0; i < sCode0.Length; i++)
            {
                char c = stStr.Substring(i % stStr.Length, 1).ToCharArray()[0];

                sResult = sResult + (char)(((byte)(sCode0.Substring(i, 1).ToCharArray()[0]) - 32 + sType * ((byte)(c) - 32) + 224) % 224 + 32);
            }
            return sResult;
        }

        /// <summary>
        /// Clamps the length so the read never runs past the end: SubStr("abc", 2, 5) is "c". A
        /// start equal to the length gives "", but a start beyond it still throws.
        /// </summary>
        public static string SubStr(string str, int StartPos, int len)
        {
            string sResult = "";

            sResult = str.Substring(StartPos, (StartPos + len > str.Length) ? (Math.Max(0, (str.Length - StartPos))) : (len));

            return sResult;
        }

        /// <summary>
        /// Passing the full length as len returns everything from StartPos on.
        /// </summary>
        public static string SubStr(string str, int StartPos)
        {
            return SubStr(str, StartPos, str.Length);
        }

    }
}
