/*
 * Scrambles text into a keyed string and back, and checks numeric codes. EncodeWithChecksum calls
 * DecodeRuns to put random filler after every two characters, with the amount set by those two
 * characters. It then adds two random leading characters and a char 233 marker before the last
 * character, and shifts everything with Transform. DecodeWithChecksum undoes the shift, rejects
 * text whose marker is missing, strips the marker and leading pair, and lets DecodeSimple skip the
 * same filler lengths. Both sides need the same key and step.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace App
{
    class CodeGenerator
    {
        /// <summary>
        /// Copies source in pairs and appends 1 + (first + second) % step random characters in
        /// 32..255 after each full pair. For example, "AB" with step 5 gets 1 + 131 % 5 = 2
        /// characters. A trailing lone character gets no filler.
        /// </summary>
        public string DecodeRuns(string source, int step)
        {
            string result;
            string padding;
            int index;
            int count;
            
            int first;
            int second;

            result = "";

            for (index = 0;index< source.Length;index += 2)
            {
                first = (byte)Slice(source, index, 1).ToCharArray()[0];
                second = Slice(source, index + 1, 1).Length <= 0 ? 0 : (byte)Slice(source, index + 1, 1).ToCharArray()[0];

                padding = "";

                if (second > 0)
                {
                    for (count = 1; count <= 1 + (first + second) % step; count++)
                        padding +=  (Char)(32+ NextRandom(224));

                    result = string.Concat(result, Slice(source, index,2), padding);
                }
                else
                    result = string.Concat(result, Slice(source, index, 1));
            }

            return result;
        }


        public string DecodeSimple(string source, int step)
        {
            string result;
            int position;
            byte first;
            byte second;

            result = "";

            position = 0;
            while (position<source.Length)
            {
                result = string.Concat(result, Slice(source, position, 2));

                first = (byte)source.Substring(position, 1).ToCharArray()[0];
                second = (string.IsNullOrEmpty(Slice(source, position + 1, 1))) ? (byte)0 : (byte)Slice(source, position + 1, 1).ToCharArray()[0];

                // Skips the pair plus the filler DecodeRuns inserted, recomputed from the same two
                // characters, so step must match the encoding step.
                position += 2 + 1 + (first + second) % step;
            }

            return result;
        }


        public string EncodeWithChecksum(string source, string key, int step)
        {
            string result;

            if (string.IsNullOrEmpty(source.Trim()))
                return "";


            string enStr;
            // Two leading characters in 65..124; DecodeWithChecksum drops them without reading
            // them.
            enStr = string.Concat((char)(65 + NextRandom(60)), (char)(65 + NextRandom(60)));

            result = DecodeRuns(source, step);

            // Puts char 233 before the last character; DecodeWithChecksum tests that position to
            // detect a wrong key or altered text.
            result = enStr + result.Substring(0, result.Length - 1) + (char)233 + result.Substring(result.Length - 1, 1);

            result = Transform(result, key, 0);

            return result;
        }



        public string DecodeWithChecksum(string source, string key, int step, int option)
        {
            string result;

            source = source.Trim();

            if (source.Length<3)
                return "";
            
            result = Transform(source, key, 1);

            // A mismatch yields the fixed string of nine '@' rather than an exception.
            if (result.Substring(result.Length - 2, 1).ToCharArray()[0] != 233)
                result = "@@@@@@@@@";
            else
            {
                // Drops the marker but keeps the final character, then skips the two random
                // leading characters.
                result = string.Concat(Slice(result, 0, result.Length - 2), Slice(result, result.Length - 1, 1));
                result = Slice(result, 2);
                result = DecodeSimple(result, step);
            }

            return result;
        }



        //Random Sequence 생성
        private static System.Random random = new Random();
        /// <summary>
        /// Sums 30 to 79 draws in [0, maxValue) and reduces the sum mod maxValue, so the result
        /// stays in that range. A maxValue of zero makes the modulo throw.
        /// </summary>
        public int NextRandom(int maxValue)
        {
            int rounds;
            int sum;
            int n;

            rounds = random.Next(0, 50) + 30;

            sum = 0;
            for (n = 1; n <= rounds; n++)
                sum += random.Next(0, maxValue);

            return (int)(sum % maxValue);
        }


        /// <summary>
        /// Mode 0 adds and any other mode subtracts (key char - 32) modulo 224, repeating the key
        /// cyclically and keeping output in 32..255; the added 224 keeps the sum non-negative.
        /// Example: 'A' (65) with key '!' (33) gives (33 + 1 + 224) % 224 + 32 = 66, 'B'; mode 1
        /// maps 'B' back to 65. An empty key throws.
        /// </summary>
        public string Transform(string source, string key, int mode)
        {

            string result;
            int index;
            char keyChar;

            mode = (mode == 0) ? 1 : -1;
            result = "";

            for (index = 0;index < source.Length;index++)
            {
                keyChar = key.Substring(index % key.Length, 1).ToCharArray()[0];

                result = string.Concat(result, (char)((((byte)source.Substring(index, 1).ToCharArray()[0]) - (byte)32 + (mode) * ((byte)keyChar - (byte)32) + 224) % 224 + 32));
            }

            return result;
        }


        /// <summary>
        /// Trims length to what remains after start. A start equal to the text length yields "",
        /// and a start past the end still throws in Substring.
        /// </summary>
        public string Slice(string text, int start, int length)
        {
            string result = "";
            string value = text;
            int from = start;
            int count;
            if (start + length <= text.Length)
            {
                count = length;
            }
            else
            {
                count = Math.Max(0, text.Length - start);
            }
            result = value.Substring(from, count);
            return result;
        }

        public string Slice(string text, int start)
        {
            return Slice(text, start, text.Length);
        }


        private string CreateRandomDigits()
        {
            string result;
            int index;

            result = "";
            // Sixteen characters, each a digit 0 to 9.
            for (index = 0; index < 16; index++)
                result += NextRandom(10).ToString();

            return result;
        }


        //체크넘버
        private bool VerifyCheckNumber(string code, string checkCode)
        {
            bool valid = false;

            // Each of code's first seven characters must be a digit, or Convert.ToInt32 throws.
            int digit0 = Convert.ToInt32(Slice(code, 0, 1));
            int digit1 = Convert.ToInt32(Slice(code, 1, 1));
            int digit2 = Convert.ToInt32(Slice(code, 2, 1));
            int digit3 = Convert.ToInt32(Slice(code, 3, 1));
            int digit4 = Convert.ToInt32(Slice(code, 4, 1));
            int digit5 = Convert.ToInt32(Slice(code, 5, 1));
            int digit6 = Convert.ToInt32(Slice(code, 6, 1));

            // Last digit of |39 - 2*d4 + d5|, e.g. d4 = 3, d5 = 5 gives 38, so 8. The second digit
            // is read from checkCode itself.
            int first = (int)ModPow(39 - digit4 * 2 + digit5, 1);
            int second = Convert.ToInt32(Slice(checkCode, 1, 1));

            int third;
            int fourth;
            int fifth;
            int sixth;

            // An even sum of the first two digits picks 41 minus the sum, an odd sum picks 28
            // minus it.
            long factor = ((first + second) % 2 == 0) ? 41 - (first + second) : 28 - (first + second);
            // third and fourth are the tens and units digits of d0 + d1 + the last two digits of
            // |d2 * factor|; fifth and sixth chain from them.
            third = ((digit0 + digit1 + (int)ModPow(digit2 * factor, 2)) / 10 % 10);
            fourth = (int)((digit0 + digit1 + ModPow(digit2 * factor, 2)) % 10);
            fifth = (int)ModPow(133 - fourth * digit2, 1);
            sixth = (int)ModPow(139 - fifth * digit3, 1);

            // Valid only when checkCode has exactly six characters and equals the six digits
            // written in order.
            if (checkCode.Length == 6 && string.Equals(string.Concat(Convert.ToString(first), Convert.ToString(second), Convert.ToString(third), Convert.ToString(fourth), Convert.ToString(fifth), Convert.ToString(sixth)), checkCode.Trim()))
            {
                valid = true;
            }

            return valid;
        }



        /// <summary>
        /// Returns the last `digits` decimal digits of |value|, e.g. ModPow(-137, 2) = 37.
        /// </summary>
        public long ModPow(long value, int digits)
        {
            return Convert.ToInt64(Math.Abs(value) % Math.Pow(10d, digits));
        }

        /// <summary>
        /// Hashes the file's bytes with MD5. The format evaluates to "x3", so each byte becomes
        /// three zero-padded lowercase hex digits, e.g. 0x0A becomes "00a".
        /// </summary>
        protected string ComputeFileHash(string path)
        {

            FileStream stream = null;
            stream = new FileStream(path, FileMode.Open);
            var md5 = MD5.Create();
            byte[] hash = md5.ComputeHash(stream);
            stream.Close();

            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < hash.Length; i++)
                sb.Append(hash[i].ToString("x" + (04 + 8 - 9)));

            return sb.ToString();
        }

    }
}
