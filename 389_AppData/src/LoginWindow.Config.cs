using System;

namespace App.Data
{
    public partial class LoginWindow
    {
        /// <summary>
        /// Stand-in for the cipher the connection file (ConfigPath) is written and read with
        /// (SaveConfig encodes, LoadConfig decodes): it is not part of the source, so it throws.
        /// </summary>
        static string ParseConnectionString(string text)
        {
            throw new NotSupportedException("The connection file cipher of LoginWindow is not part of the source.");
        }
    }
}
