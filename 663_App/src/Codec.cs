using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using System.Windows;

namespace App
{
    internal class Codec
    {
        //
        // 문 자 열 휘 발 성 비 교 화
        //

        const int CDEF_CRPT_LEVEL = 5;

        /// <summary>
        /// 문자열 데이터를 바이트 어레이로 변환한다.
        /// </summary>
        public static byte[] GetBytes(string sSrc)
        {
            System.Text.UTF8Encoding cod = new System.Text.UTF8Encoding();
            return cod.GetBytes(sSrc);
        }


        /// <summary>
        /// 바이트 어래이 데이터를 문자열열 변환한다.
        /// </summary>
        public static string GetString(byte[] arSrc)
        {
            string sRtn = "";
            System.Text.UTF8Encoding cod = new System.Text.UTF8Encoding();
            if (arSrc != null)
                sRtn = cod.GetString(arSrc);
            return sRtn;
        }


        /// <summary>
        /// 랜덤
        /// </summary>
        public static int RandomInt(int nval)
        {
            // A new generator is created on each call. The result is a sum of 30 to 79 draws taken
            // modulo nval, so it lies in 0..nval-1 for positive nval.
            Random Rnd = new Random();
            int vI = (Rnd.Next(50) + 30); // 30 ~ 79
            int vTot = 0;

            for (int i = 0; i < vI; i++)
                vTot = vTot + Rnd.Next(nval);

            return (vTot % nval);
        }

        public static byte[] ApplyKeyOffset(byte[] arSrc, byte[] seed, int direction)
        {
            // A positive direction adds the key and zero or negative subtracts it, so Encrypt
            // (passing 0) subtracts and Decrypt (passing 1) adds it back.
            direction = direction > 0 ? 1 : -1;
            byte[] dst = new byte[arSrc.Length];
            byte[] Key = new byte[seed.Length];
            Array.Copy(arSrc, dst, arSrc.Length);
            Array.Copy(seed, Key, seed.Length);

            byte seedchar;

            for (int i = 0; i < dst.Length; i++)
            {
                seedchar = Convert.ToByte(Key[i % Key.Length]);
                // Adding 256 before the modulo keeps the value non-negative. For example, byte 10
                // with key byte 20 becomes (256+10-20)%256 = 246 on encrypt and (256+246+20)%256 =
                // 10 on decrypt.
                dst[i] = Convert.ToByte((256 + dst[i] + direction * seedchar) % 256);
            }

            return dst;
        }

        public static byte[] EscapeBytes(byte[] arSrc, int cdefCrptLevel)
        {
            List<byte> arNot = new List<byte>();
            int i = 0;
            int vI = 0;
            byte j = 0;
            byte k = 0;

            // Input is read in pairs. A pair whose second byte is non-zero is copied and followed
            // by 1 + (j+k) % level random filler bytes in 32..255; j=3, k=4 at level 5 gives 1 +
            // 7%5 = 3 fillers. A lone trailing byte is copied with no filler.
            for (i = 0; i < arSrc.Length; i += 2)
            {
                j = arSrc[i];
                k = (i + 1 >= arSrc.Length) ? (byte)0 : arSrc[i + 1];
                if (k != 0)
                {
                    arNot.Add(j);
                    arNot.Add(k);
                    for (vI = 1; vI <= 1 + (j + k) % cdefCrptLevel; vI++)
                        arNot.Add((Byte)(32 + RandomInt(224)));
                }
                else arNot.Add(j);
            }

            return arNot.ToArray();
        }

        public static byte[] UnescapeBytes(byte[] arSrc, int cdefCrptLevel)
        {
            List<byte> arNot = new List<byte>();
            int i = 0;
            byte j = 0;
            byte k = 0;
            // The step is computed after the body from the pair just read, so it skips the fillers
            // EscapeBytes wrote. For j=3, k=4 at level 5, the next pair starts 2 + 1 + 2 = 5 bytes
            // later. A lone final byte gives k = 0 and is kept alone.
            for (i = 0; i < arSrc.Length; i = i + 2 + 1 + (j + k) % cdefCrptLevel)
            {
                j = arSrc[i];
                k = (i + 1 >= arSrc.Length) ? (byte)0 : arSrc[i + 1];
                arNot.Add(j);
                if (k != 0)
                    arNot.Add(k);
            }
            return arNot.ToArray();
        }

        /// <summary>
        /// 파일 MD5 해시 얻기
        /// </summary>
        public static string ComputeFileMd5(string SrcFilePath)
        {
            // A missing file gives an empty string instead of a hash.
            if (!File.Exists(SrcFilePath)) return "";

            FileStream fs = new FileStream(SrcFilePath, FileMode.Open);

            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] retVal = md5.ComputeHash(fs);
            fs.Close();

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < retVal.Length; i++)
            {
                // Format "x3" writes each hash byte as three lowercase hex digits, so MD5's 16
                // bytes become a 48-character string.
                sb.Append(retVal[i].ToString("x3"));
            }
            return sb.ToString();
        }

        public static string ComputeMd5(byte[] SrcArray)
        {
            if (SrcArray == null) return "";

            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] retVal = md5.ComputeHash(SrcArray);

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < retVal.Length; i++)
            {
                sb.Append(retVal[i].ToString("x3"));
            }
            return sb.ToString();
        }

        public static byte[] Encrypt(byte[] arSrc, byte[] seed, int cdefCrptLevel)
        {
            // Empty input returns an empty array without escaping.
            if (arSrc.Length <= 0)
                return new byte[0];

            byte[] arNot = EscapeBytes(arSrc, cdefCrptLevel);

            byte[] pworking = ApplyKeyOffset(arNot, seed, 0);

            return pworking;
        }

        public static byte[] Decrypt(byte[] arSrc, byte[] seed, int cdefCrptLevel, int cdefSaftyLevel)
        {
            // Inputs shorter than three bytes give null rather than an empty array.
            if (arSrc.Length < 3)
                return null;
            
            // The key shift must be removed before unescaping, because the filler counts depend on
            // the original pair values.
            byte[] arTmp = ApplyKeyOffset(arSrc, seed, 1);
            byte[] result = UnescapeBytes(arTmp, cdefCrptLevel);

            return result;
        }


        /// <summary>
        /// 문자휘발성 암호화 2 
        /// </summary>
        public static void SaveEncryptedFile(string SrcPath, string TagPath, byte[] seed, int cdefSaftyLevel) 
        {
            try
            {
                // The whole source file is read as text, encoded as UTF-8 and encrypted with
                // CDEF_CRPT_LEVEL.
                string key = File.ReadAllText(SrcPath);
                
                byte[] arSrc = Encrypt(GetBytes(key), seed, CDEF_CRPT_LEVEL);

                FileStream fsw = new FileStream(TagPath, FileMode.Create, FileAccess.ReadWrite);
                BinaryWriter bwr = new BinaryWriter(fsw);
                bwr.Write(arSrc);
                bwr.Close();
            }
            catch (Exception ex)
            {
                // Any failure is shown in a message box and not rethrown.
                MessageBoxResult mbx = MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// 파일을 바이트 어레이로 읽는다.
        /// </summary>
        public static byte[] LoadEncryptedFile(string SrcPath) 
        {
            byte[] Buff = null;

            try
            {
                // The bytes are returned raw and still encrypted; on failure the error is shown
                // and null is returned.
                FileStream fsr = new FileStream(SrcPath, FileMode.Open, FileAccess.Read);
                BinaryReader brr = new BinaryReader(fsr);
                Buff = brr.ReadBytes((int)fsr.Length);
                brr.Close();
            }
            catch (Exception ex)
            {
                MessageBoxResult mbx = MessageBox.Show(ex.ToString());
            }

            return Buff;
        }




        public static DataTable DeserializeTable(byte[] arSrc)
        {
            DataTable data = new DataTable(); 
            MemoryStream stream = new MemoryStream(arSrc);
            stream.Position = 0;
            System.Runtime.Serialization.IFormatter formatter = new BinaryFormatter();
            // The stream must hold a DataTable serialized by BinaryFormatter, or deserialization
            // or the cast throws.
            data = (DataTable)formatter.Deserialize(stream);

            return data;
        }
        
        public static DataTable ParseXmlTable(string strSrc)
        {
            System.IO.StringReader sr = new System.IO.StringReader(strSrc);

            DataTable data = new DataTable();

            try
            {
                // Any XML read error gives a null result instead of an exception.
                data.ReadXml(sr);
            }
            catch (System.Exception)
            {
                data = null;
            }

            return data;
        }


        public static string EscapeString(string arSrc, int cdefCrptLevel)
        {
            string result = "";
            string k = "";
            int i = 0;
            int j = 0;
            int _j = 0;
            int _k = 0;

            for (i = 0; i < arSrc.Length; i += 2)
            {
                // Characters are cast to byte, so only the low 8 bits of each character set the
                // filler count.
                _j = (byte)arSrc.Substring(i, 1)[0];
                // SafeSubstring returns an empty string past the end, which makes _k zero for a
                // final odd character.
                _k = SafeSubstring(arSrc, i + 1, 1).Length <= 0 ? (byte)0 : (byte)SafeSubstring(arSrc, i + 1, 1)[0];

                k = "";
                if (_k != 0)
                {
                    for (j = 1; j <= 1 + (_j + _k) % cdefCrptLevel; j++)
                        k = k + (char)(32 + RandomInt(224));

                    // Fillers are characters 32..255, the range ShiftChars wraps within.
                    result = result + arSrc.Substring(i, 2) + k;
                }
                else result = result + SafeSubstring(arSrc, i, 1);
            }
            return result;
        }

        public static string UnescapeString(string arSrc, int cdefCrptLevel)
        {
            int i = 0;
            byte j = 0;
            byte k = 0;

            string result = "";

            // As in UnescapeBytes, the step uses the pair just read: two kept characters plus 1 +
            // (j + k) % level skipped fillers.
            for (i = 0; i < arSrc.Length; i = i + 2 + 1 + (j + k) % cdefCrptLevel)
            {
                result = result + SafeSubstring(arSrc, i, 2);

                j = (byte)arSrc.Substring(i, 1)[0];
                k = string.IsNullOrEmpty(SafeSubstring(arSrc, i + 1, 1)) ? (byte)0 : (byte)SafeSubstring(arSrc, i + 1, 1)[0];
            }
            return result;
        }

        //
        // 문 자 열 휘 발 성 비 교 화
        //
        public static string EncryptText(string arSrc, string seed, int cdefCrptLevel)
        {
            // Blank or whitespace-only text yields an empty string.
            if (string.IsNullOrEmpty(arSrc.Trim())) return "";

            string sExpo = ""; // Expand 덧수 
           
            // Two random leading characters in 65..124 are added, and DecryptText drops them by
            // position.
            sExpo = new string((char)(RandomInt(60) + 65), 1) + (char)(RandomInt(60) + 65); // 더문자가 더해진다

            string arNot = EscapeString(arSrc, cdefCrptLevel);

            // 'é' is put before the last escaped character as the marker DecryptText checks.
            string pworking = sExpo + arNot.Substring(0, arNot.Length - 1) + 'é' + arNot.Substring(arNot.Length - 1, 1);

            // Mode 0 makes ShiftChars add the key; DecryptText passes 1 to subtract it.
            string result = ShiftChars(pworking, seed, 0);
                        
            return result;         
        }

     
        /// <summary>
        /// 문자휘발성 복호화 2
        /// </summary>
        public static string DecryptText(string arSrc, string seed, int cdefCrptLevel, int CDEF_SAFTY_LEVEL)
        {
            arSrc = arSrc.Trim();
            string arNot;

            if (arSrc.Length < 3)
                return "";

            arNot = "";

            arNot = ShiftChars(arSrc, seed, 1);

            // If the second-to-last character after unshifting is not 'é', the fixed string
            // "@@@@@@@@@" is returned.
            if (arNot[arNot.Length - 2] == 'é')
            {
                // Removes the marker, then the two leading random characters, then the fillers,
                // undoing EncryptText in reverse order.
                arNot = arNot.Substring(0, arNot.Length - 2) + arNot.Substring(arNot.Length - 1, 1);
                arNot = arNot.Substring(2);
                arNot = UnescapeString(arNot, cdefCrptLevel);
            }

            else
                arNot = "@@@@@@@@@";

            return arNot;
        } 
        //
        // 버 츄 얼 문 자 화
        // sSrc - 대상문자열, sKey - 키, nVirtType - 0 이면 더하기, 그 외는 빼기
        //
        public static string ShiftChars(string sSrc, string sKey, int nVirtType)
        {
            // 0 maps to +1 and anything else to -1, the opposite of ApplyKeyOffset's direction
            // rule.
            nVirtType = nVirtType == 0 ? 1 : -1;

            string result = "";

            int t = 0;
            for (t = 0; t < sSrc.Length; t++)

            {
                char bt = sKey.Substring(t % sKey.Length, 1)[0];

                // Characters are treated as values in 32..255 and shifted modulo 224 by key value
                // minus 32. 'A' (65) with key 'B' (66) gives (33+34)%224+32 = 99 'c', and
                // subtracting maps 99 back to 65. The byte casts keep only the low 8 bits.
                result = result + (char)(((byte)(sSrc.Substring(t, 1)[0]) - 32 + nVirtType * ((byte)bt - 32) + 224) % 224 + 32);
            }

            return result;
        }
        /// <summary>
        /// 부분 문자열 (범위를 넘으면 잘라낸다)
        /// </summary>
        public static string SafeSubstring(string sSrc, int nStart, int nLen)
        {
            string rst = "";

            int start = nStart;
            // The length is clipped to what remains: "abc" with start 2 and length 5 gives length
            // 1 and "c", and a start equal to the length gives "".
            int len = (((nStart + nLen) > (sSrc.Length)) ? Math.Max(0, sSrc.Length - nStart) : nLen);
            rst = sSrc.Substring(start, len);

            return rst;
        }

        public static string SafeSubstring(string sSrc, int nStart)
        {
            // Passing the full string length as the count takes everything from nStart to the end
            // once clipped.
            return SafeSubstring(sSrc, nStart, sSrc.Length);
        }
    }
}
