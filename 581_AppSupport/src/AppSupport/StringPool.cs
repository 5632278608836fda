/*
 * Reads one manifest resource, named as the assembly's simple name written twice, into a byte
 * array. GetString then takes length-prefixed UTF-16 strings out of that array by byte offset.
 */
using System.Reflection;
using System;
using System.IO;
using System.Text;

namespace AppSupport
{
    internal class StringPool
    {
        internal static readonly byte[] stringData = null;
        static StringPool()
        {
            if (stringData == null)
            {
                System.Reflection.Assembly executingAssembly = Assembly.GetExecutingAssembly();
                System.IO.Stream stream = executingAssembly.GetManifestResourceStream(executingAssembly.GetName().Name + executingAssembly.GetName().Name);
                using (MemoryStream buffer = new MemoryStream())
                {
                    stream.CopyTo(buffer);
                    stringData = buffer.ToArray();
                }
            }
        }

        public StringPool() { }
        internal static string GetString(int index)
        {
            int length = 0;
            // The top bits of the first byte set the prefix size: 0 gives a 1-byte, 7-bit length;
            // 10 gives 14 bits over 2 bytes; 11 gives 30 bits over 4 bytes. For example, bytes
            // 0x81 0x02 give (1 << 8) | 2 = 258.
            if ((stringData[index] & 128) == 0)
            {
                length = stringData[index]; index++;
            }
            else if ((stringData[index] & 64) == 0)
            { length = (stringData[index] & ~128) << 8; length |= stringData[index + 1]; index += 2; }
            else
            { length = (stringData[index] & ~192) << 24; length |= stringData[index + 1] << 16; length |= stringData[index + 2] << 8; length |= stringData[index + 3]; index += 4; }
            if (length < 1) return string.Empty;
            // The length counts bytes, not characters, and interning makes repeated lookups share
            // one instance.
            string value = Encoding.Unicode.GetString(stringData, index, length);
            return string.Intern(value);
        }
    }
}
